/*
 * Wraps an RHP ZIP writer as an RCD so entry data can be written like a stream, with every call
 * forwarded to B. Its constructors write through RHD with an optional listener, with or without a
 * compressor.
 */
namespace talvoria
{
    internal sealed class RHU : RCD, RHN
    {
        protected internal RHP B;

        /// <summary>
        /// Leaves B unset; the forwarding methods need B to be assigned first.
        /// </summary>
        public RHU() { }

        public void bW(long size)
        {
            B.e(size);
        }

        public RHU(RCD output, RlA compressor, string encoding, RAT listener)
            : base()
        {
            this.B = new RHP(new RHD(output, listener), compressor, encoding);
        }

        public RHU(RCD output, string encoding, RAT listener)
        {
            this.B = new RHP(new RHD(output, listener), encoding);
        }

        public void iZ(bool value)
        {
            this.B.D(value);
        }

        public void bF(int value)
        {
            this.B.f(value);
        }

        public void bl(bool value)
        {
            ((RlY)this.B).h().bA(value);
        }

        public void bC(RHR entry)
        {
            this.B.v(entry);
        }

        public void Py()
        {
            this.B.p();
        }

        public override void EN(byte[] buffer, int offset, int count)
        {
            this.B.QG(buffer, offset, count);
        }

        /// <summary>
        /// Wraps the byte in a one-element array and sends it through EN.
        /// </summary>
        public override void PC(int value)
        {
            byte[] b = new byte[1];

            b[0] = (byte)value;
            this.EN(b, 0, 1);
        }

        public void Pr()
        {
            this.B.kd();
        }

        public override void tG()
        {
            this.B.kS();
        }

        public void bt(string comment)
        {
            this.B.M(comment);
        }
    }
}
