/*
 * Holds shared constants: integer codes, strings, and byte arrays. The block from M to jS runs
 * from 100 to 146 in steps of one, and I, D and u from it are passed as codes to RBi by RfB, RfH,
 * Rfz, RfQ and Rfj. The public static arrays U, T and jfq are written by RfH when a user ID has no
 * self-signature, and RfH.f also reads U[0]. Static arrays can be changed by any caller, so these
 * change the values seen by every user.
 */
namespace talvoria
{
using System;

    internal sealed class RfY
    {
        public const int M = 100;

        public const int j = 101;

        public const int t = 102;

        public const int x = 103;

        public const int C = 104;

        /// <summary>
        /// u (105) is the code Rfj uses when it has no owner to refill from, and D (106) is the
        /// code RfQ uses when it has no owner to flush to.
        /// </summary>
        public const int u = 105;

        public const int D = 106;

        public const int L = 107;

        public const int e = 108;

        public const int y = 109;

        public const int B = 110;

        public const int v = 111;

        public const int G = 112;

        public const int R = 113;

        public const int n = 114;

        public const int H = 115;

        public const int K = 116;

        public const int A = 117;

        public const int Q = 118;

        public const int I = 119;

        public const int S = 120;

        public const int o = 121;

        public const int f = 122;

        public const int P = 123;

        public const int w = 124;

        public const int z = 125;

        public const int jM = 126;

        public const int jj = 127;

        public const int jt = 128;

        public const int jx = 129;

        public const int jC = 130;

        public const int ju = 131;

        public const int jD = 132;

        public const int jL = 133;

        public const int je = 134;

        public const int jy = 135;

        public const int jB = 136;

        public const int jv = 137;

        public const int jG = 138;

        public const int jR = 139;

        public const int jn = 140;

        public const int jH = 141;

        public const int jK = 142;

        public const int jA = 143;

        public const int jQ = 144;

        public const int jI = 145;

        public const int jS = 146;

        /// <summary>
        /// Constant text value; it is not used in the shown code.
        /// </summary>
        public const String jez = "IPWorks OpenPGP 2020";

        public const int jo = 0;

        /// <summary>
        /// This is a .NET custom date and time format: two-digit day, abbreviated month name,
        /// four-digit year and 24-hour time with seconds.
        /// </summary>
        public const String jfa = "dd-MMM-yyyy HH:mm:ss";

        public const String jfb = "*";

        /// <summary>
        /// Two file name constants: V and jfc.
        /// </summary>
        public const String V = "pubring.gpg";

        public const String jfc = "secring.gpg";

        /// <summary>
        /// These run from 0 to 14 and then skip to 17 through 20, so there is no constant with the
        /// value 15 or 16 in this group.
        /// </summary>
        public const int jf = 0;

        public const int jP = 1;

        public const int jw = 2;

        public const int jz = 3;

        public const int tM = 4;

        public const int tj = 5;

        public const int tt = 6;

        public const int tx = 7;

        public const int tC = 8;

        public const int tu = 9;

        public const int tD = 10;

        public const int tL = 11;

        public const int te = 12;

        public const int ty = 13;

        public const int tB = 14;

        public const int tv = 17;

        public const int tG = 18;

        public const int tR = 19;

        public const int tn = 20;

        /// <summary>
        /// This group skips 1 and 8: the values go 0, 2 to 7, 9 to 12, 16, and 20 to 33.
        /// </summary>
        public const int tH = 0;

        public const int tK = 2;

        public const int tA = 3;

        public const int tQ = 4;

        public const int tI = 5;

        public const int tS = 6;

        public const int to = 7;

        public const int tf = 9;

        public const int tP = 10;

        public const int tw = 11;

        public const int tz = 12;

        public const int xM = 16;

        public const int xj = 20;

        public const int xt = 21;

        public const int xx = 22;

        public const int xC = 23;

        public const int xu = 24;

        public const int xD = 25;

        public const int xL = 26;

        public const int xe = 27;

        public const int xy = 28;

        public const int xB = 29;

        public const int xv = 30;

        public const int xG = 31;

        public const int xR = 32;

        public const int xn = 33;

        public const int xH = 0;

        public const int xK = 1;

        public const int xA = 2;

        public const int xQ = 16;

        public const int xI = 17;

        public const int xS = 18;

        public const int xo = 19;

        public const int xf = 24;

        public const int xP = 25;

        public const int xw = 31;

        public const int xz = 32;

        public const int CM = 40;

        public const int Cj = 48;

        public const int Ct = 64;

        public const int Cx = 80;

        /// <summary>
        /// Byte-typed codes; the gaps between values, such as 3 to 8, are part of the set, and CC
        /// gives 7 as an int next to them.
        /// </summary>
        public const byte r = 1;

        public const byte i = 2;

        public const byte c = 3;

        public const byte E = 8;

        public const byte jfd = 9;

        public const byte X = 10;

        public const byte jfe = 11;

        public const int CC = 7;

        public const byte jff = 1;

        public const byte jfg = 2;

        public const byte Y = 3;

        public const byte b = 16;

        public const byte jfh = 17;

        public const byte jfi = 18;

        public const byte jfj = 19;

        public const byte s = 22;

        public const byte jfk = 255;

        public const int Cu = 5;

        public const byte jfl = 0;

        public const byte J = 1;

        public const byte d = 2;

        public const byte jfm = 3;

        public const byte jfn = 4;

        public const byte jfo = 7;

        public const byte k = 8;

        public const byte O = 9;

        public const byte l = 10;

        public const int CD = 8;

        public const byte jfp = 0;

        public const byte ir = 1;

        public const byte ii = 2;

        public const byte ic = 3;

        public const int CL = 4;

        public const int Ce = 8;

        public const int Cy = 5;

        public const int CB = 5;

        public const int Cv = 5;

        public const int CG = 9;

        public const int CR = 10;

        public const String jfv = "1.3.6.1.4.1.11591.15.1";

        public const String jfw = "1.3.6.1.4.1.3029.1.5.1";

        /// <summary>
        /// Cn to CS are powers of two that can be combined as bit flags; CQ is 12, which equals CK
        /// | CA (4 | 8), and Co is 128.
        /// </summary>
        public const int Cn = 1;

        public const int CH = 2;

        public const int CK = 4;

        public const int CA = 8;

        public const int CQ = 12;

        public const int CI = 16;

        public const int CS = 32;

        public const int Co = 128;

        public const int Cf = 98;

        public const int CP = 116;

        public const int Cw = 117;

        public const int Cz = 108;

        public const int uM = 4;

        public const int uj = 8;

        public const int ut = 20;

        /// <summary>
        /// ux and uD are both 131072, the same size as the buffers in RfQ and Rfj and the read
        /// length in RfA.QF, which use the literal; uC is 12 times that value.
        /// </summary>
        public const int ux = 131072;

        public const int uC = 1572864;

        public const int uu = 17;

        public const int uD = 131072;

        public const int uL = 0;

        public const int ue = 1;

        public const int uy = 2;

        public const int uB = 3;

        public const int uv = 4;

        /// <summary>
        /// This value is not used in the shown code.
        /// </summary>
        public const int uG = 11994318;

        public const int uR = 0;

        public const int un = 1;

        public const int uH = 0;

        public const int uK = 1;

        public const int uA = 2;

        public const int uQ = 3;

        public const int uI = 0;

        public const int uS = 1;

        public const int uo = 2;

        public const int uf = 3;

        public const int uP = 32;

        public const int uw = 0;

        public const int uz = 1;

        public const int DM = 2;

        public const int Dj = 3;

        public const int Dt = 0;

        public const int Dx = 1;

        public const int DC = 2;

        public const int Du = 0;

        public const int DD = 1;

        public const int DL = 2;

        public const int De = 99;

        public RfY()
        {
        }

        /// <summary>
        /// U has 7 entries, matching the 7 bytes RfH.M writes, and its first entry is the value
        /// RfH.f passes to c.
        /// </summary>
        public static byte[] U =
                {
                        2, 8, 9, 10, 11, 1, 3
                };

        public static byte[] m = new byte[]
                {
                        1, 16, 17, 19, 22
                };

        /// <summary>
        /// T has 8 entries and jfq has 4, matching the counts used by RfH.J and RfH.Y.
        /// </summary>
        public static byte[] T =
                {
                        3, 2, 9, 8, 7, 4, 10, 1
                };

        public static byte[] jfq =
                {
                        1, 2, 3, 0
                };

        /// <summary>
        /// These arrays are fixed byte sequences that are not referenced in the shown code.
        /// </summary>
        public static byte[] jfr =
                {
                        42, 134, 72, 206, 61, 3, 1, 7
                };

        public static byte[] jfs =
                {
                        43, 129, 4, 0, 34
                };

        public static byte[] jft =
                {
                        43, 129, 4, 0, 35
                };

        public static byte[] jfu =
                {
                        43, 129, 4, 0, 10
                };

        public static byte[] p =
                {
                        43, 6, 1, 4, 1, 218, 71, 15, 1
                };

        public static byte[] W =
                {
                        43, 6, 1, 4, 1, 151, 85, 1, 5, 1
                };
    }
}
