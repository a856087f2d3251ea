using System;

namespace talvoria {

  internal sealed class ROY {
    public const Int32 A = 10000;
    public static int u = 143;
    public static int L = 191;
    public static int C = 192;
    public static int V = 193;
    public static int M = 194;
    public static int I = 195;
    public static int k = 196;
    public static int g = 197;
    public static int R = 198;
    public static int H = 199;
    public static int B = 201;
    public static int Q = 202;
    public static int J = 202;
    public static int N = 203;
    public static int D = 204;
    public static int y = 220;
    public static int w = 221;
    public static int o = 222;
    public static int x = 223;
    public static int E = 228;
    public static int f = 432;
    public static int p = 501;
    public static int s = 614;

    public static Boolean jsa = false;

    public const Int32 T = 10273;
    public const Int32 z = 10274;
    public const Int32 Lu = 10275;
    public const Int32 LL = 10276;
    public const Int32 LC = 10283;
    public const Int32 LV = 10284;
    public const Int32 LM = 10279;
    public const Int32 LI = 10280;
    public const Int32 Lk = 10281;
    public const Int32 Lg = 10280;
    public const Int32 LR = 10281;
    public const Int32 LH = 10282;
    public const Int32 LB = 10282;
    public const Int32 LQ = 10285;
    public const Int32 LJ = 10286;
    public const Int32 LN = 10287;
    public const Int32 LD = 10288;
    public const Int32 Ly = 10289;

    /// <summary>   Gets the Boolean value.</summary>
    /// <returns>   The Boolean value.</returns>

    public static Boolean X() {
      return (jsa);
    }


    /// <summary>   Sets a value.</summary>
    /// <param name="value">   The first argument.</param>
    /// <see cref="ROY.X()" />

    public static void U(Boolean value) {
      // Repeating the current setting returns early, so the codes are never shifted twice.
      if (value == jsa)
        return;

      // The flag is updated before the shift, so X() reports the new mode even while the codes are
      // being changed.
      jsa = value;

      // Turning the flag on adds A to every code, e.g. 143 becomes 10143. Turning it off subtracts
      // A, restoring 143.
      if (jsa) {
        u += A;
        L += A;
        C += A;
        V += A;
        M += A;
        I += A;
        k += A;
        g += A;
        R += A;
        H += A;
        B += A;
        Q += A;
        J += A;
        N += A;
        D += A;
        y += A;
        w += A;
        o += A;
        x += A;
        E += A;
        f += A;
        p += A;
        s += A;
      }
      else {
        u -= A;
        L -= A;
        C -= A;
        V -= A;
        M -= A;
        I -= A;
        k -= A;
        g -= A;
        R -= A;
        H -= A;
        B -= A;
        Q -= A;
        J -= A;
        N -= A;
        D -= A;
        y -= A;
        w -= A;
        o -= A;
        x -= A;
        E -= A;
        f -= A;
        p -= A;
        s -= A;
      } // ends if (jsa)
    }

  } // ends ROY
} // ends Namespace
