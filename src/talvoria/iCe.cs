/*
 * Holds a byte array, a flag and nine strings, each with its own getter and setter and no checks.
 * Some getters and setters share a name as overloads (w, R, Y), and no setter touches any field
 * other than its own.
 */
namespace talvoria
{
    internal sealed class iCe : RBk
    {
        /// <summary>
        /// All eleven fields keep their defaults, null or false, until a setter runs, so every
        /// getter can return null.
        /// </summary>
        private byte[] data;
        private string value1;
        private string value2;
        private bool flag;
        private string value3;
        private string value4;
        private string value5;
        private string value6;
        private string value7;
        private string value8;
        private string value9;

        public byte[] I()
        {
            return data;
        }

        public void s(byte[] value)
        {
            data = value;
        }

        /// <summary>
        /// Sets the byte field from RHz.D applied to source, offset and length, going through s so
        /// that any earlier array is replaced.
        /// </summary>
        public void K(byte[] source, int offset, int length)
        {
            s(RHz.D(source, offset, length));
        }

        public string g()
        {
            return value1;
        }

        public void R(string value)
        {
            value1 = value;
        }

        public string p()
        {
            return this.value2;
        }

        public void T(string value)
        {
            this.value2 = value;
        }

        public bool Y()
        {
            return flag;
        }

        public void f(bool value)
        {
            flag = value;
        }

        public string w()
        {
            return value3;
        }

        public void w(string value)
        {
            value3 = value;
        }

        public string q()
        {
            return value4;
        }

        public void e(string value)
        {
            value4 = value;
        }

        public string R()
        {
            return value5;
        }

        public void U(string value)
        {
            value5 = value;
        }

        public string v()
        {
            return value6;
        }

        public void D(string value)
        {
            value6 = value;
        }

        public string c()
        {
            return value7;
        }

        public void Y(string value)
        {
            value7 = value;
        }

        public string o()
        {
            return value8;
        }

        public void B(string value)
        {
            value8 = value;
        }

        public string L()
        {
            return value9;
        }

        public void z(string value)
        {
            value9 = value;
        }
    }
}
