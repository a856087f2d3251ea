/*
 * Holds a single string value and exposes it as-is or as byte arrays through the RHz helpers.
 * Setting it through M, L or h never stores null. Every setter and h returns 0, p appends, and T
 * copies another holder's value.
 */
using System.Security.Cryptography;

namespace talvoria
{
    sealed class RBO
    {
        public int s()
        {
            return value.Length;
        }

        public int h()
        {
            value = "";
            return 0;
        }

        public string p()
        {
            return value;
        }

        public byte[] e()
        {
            return RHz.Ho(value);
        }

        public string f()
        {
            return value;
        }

        public byte[] D()
        {
            return RHz.Hr(value);
        }

        public string J()
        {
            return value;
        }

        public byte[] B()
        {
            return RHz.Hf(value);
        }

        public int M(string text)
        {
            // A null argument stores the empty string, so s never dereferences null from this
            // path.
            value = (text == null) ? "" : text;
            return 0;
        }
        public int g(byte[] data)
        {
            value = RHz.HD(data);
            return 0;
        }

        public int L(string text)
        {
            value = (text == null) ? "" : text;
            return 0;
        }

        public int f(byte[] data)
        {
            value = RHz.HB(data);
            return 0;
        }

        public int T(RBO other)
        {
            value = other.J();
            return 0;
        }
        public int p(string text)
        {
            // Appending null leaves the value unchanged, because C# concatenation treats null as
            // empty.
            value += text;
            return 0;
        }

        string value="";
    }
}
