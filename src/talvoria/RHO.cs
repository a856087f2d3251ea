/*
 * Exposes an RHP ZIP writer through RHN, forwarding each call unchanged. One constructor writes
 * into an RBQ store via RHe, which supports restore points. The other writes to an RCD via RHD
 * with no listener.
 */
namespace talvoria
{
    internal sealed class RHO : RHN
    {
        private RHP A;

        public void h(RHR[] items)
        {
            this.A.L(items);
        }

        public void iZ(bool value)
        {
            this.A.D(value);
        }

        public void bW(long size)
        {
            this.A.e(size);
        }

        public void bF(int value)
        {
            this.A.f(value);
        }

        /// <summary>
        /// Reaches the sink held by RHP and sets whether it closes or commits its target when the
        /// archive is closed.
        /// </summary>
        public void bl(bool value)
        {
            ((RlY)this.A).h().bA(value);
        }

        public RHO(RBQ store, RlA compressor, string encoding)
        {
            this.A = new RHP(new RHe(store), compressor, encoding);
        }

        public RHO(RCD output, RlA compressor, string encoding)
        {
            this.A = new RHP(new RHD(output,null), compressor, encoding);
        }

        public void bC(RHR entry)
        {
            this.A.v(entry);
        }

        public void c()
        {
            this.A.e();
        }

        public void Py()
        {
            this.A.p();
        }

        public void EN(byte[] buffer, int offset, int count)
        {
            this.A.QG(buffer, offset, count);
        }

        /// <summary>
        /// Sends one byte through EN, so it is counted and compressed like any other data.
        /// </summary>
        public void PC(int value)
        {
            byte[] b = new byte[1];

            b[0] = (byte)value;
            this.EN(b, 0, 1);
        }

        public void Pr()
        {
            this.A.kd();
        }

        public void tG()
        {
            this.A.kS();
        }

        public void bt(string comment)
        {
            this.A.M(comment);
        }

        public void f()
        {
            this.A.s();
        }

        public void X()
        {
            this.A.h();
        }
    }
}
