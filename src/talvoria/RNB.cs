/*
 * Stores a subpacket with tag 31: a public-key algorithm byte, a hash algorithm byte and the hash
 * bytes after them. Getters call D() first. Setters call n() only when the value changes, except
 * Y, which always calls it. xA and QA write and read the three fields in the same order.
 */
namespace talvoria
{
    internal sealed class RNB : RNT
    {
        private int publicKeyAlgorithm;

        private int hashAlgorithm;

        private RBx hashData = new RBx();

        public RNB()
        {
            this.a(31, false);
            this.publicKeyAlgorithm = 0;
            this.hashAlgorithm = 0;
        }

        public int a()
        {
            this.D();
            return this.publicKeyAlgorithm;
        }

        public void U(int value)
        {
            if (this.publicKeyAlgorithm != value)
            {
                this.publicKeyAlgorithm = value;
                this.n();
            }
        }

        public int e()
        {
            this.D();
            return this.hashAlgorithm;
        }

        public void T(int value)
        {
            if (this.hashAlgorithm != value)
            {
                this.hashAlgorithm = value;
                this.n();
            }
        }

        public byte[] L()
        {
            this.D();
            return this.hashData.X();
        }

        public int v()
        {
            this.D();
            return this.hashData.n();
        }

        /// <summary>
        /// There is no equality check here, so storing the same bytes again still calls n().
        /// </summary>
        public void Y(byte[] data, int length)
        {
            this.hashData.K(data, length);
            this.n();
        }

        protected internal override void xA(RBx output)
        {
            RNT.f(output, this.publicKeyAlgorithm, 1);
            RNT.f(output, this.hashAlgorithm, 1);
            // The hash is written with no length in front, so it fills whatever remains of the
            // subpacket body.
            output.J(this.hashData.X(), this.hashData.n());
        }

        protected internal override void QA()
        {
            this.publicKeyAlgorithm = this.p(1);
            this.hashAlgorithm = this.p(1);
            this.hashData.w();
            // Passes -1 where RNj passes a fixed 20, to match the write in xA, which puts no
            // length before the hash.
            this.D(this.hashData, -1);
        }

        public override string ToString()
        {
            base.ToString();
            this.jgs.f("\r\n\t\t\tPublic-key Algorithm: ");
            this.jgs.f(RwY.wJ(this.a()));
            this.jgs.f("\r\n\t\t\tHash Algorithm: ");
            this.jgs.f(RwY.wu(this.e()));
            this.jgs.f("\r\n\t\t\tHash: ");
            RwY.NX(this.L(), this.v(), this.jgs);
            return this.jgs.f();
        }
    }
}
