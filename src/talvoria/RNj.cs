namespace talvoria
{
    internal sealed class RNj : RNT
    {
        private const int SensitiveClass = 64;

        private const int DefaultClass = 128;

        private int keyClass;

        private int algorithm;

        private RBx fingerprint = new RBx();

        public RNj()
        {
            this.a(12, false);
            this.keyClass = 0;
            this.algorithm = 0;
        }

        public int c()
        {
            this.D();
            return this.keyClass;
        }

        public void a(int value)
        {
            if (this.keyClass != value)
            {
                this.keyClass = value;
                this.n();
            }
        }

        /// <summary>
        /// Any class with the 64 bit set counts as sensitive.
        /// </summary>
        public bool X()
        {
            return (this.c() & SensitiveClass) != 0;
        }

        /// <summary>
        /// Replaces the whole class byte, so any other bits set earlier through a(int) are lost;
        /// true gives 192 and false gives 128.
        /// </summary>
        public void I(bool sensitive)
        {
            this.a(sensitive ? (DefaultClass | SensitiveClass) : DefaultClass);
        }

        public int h()
        {
            this.D();
            return this.algorithm;
        }

        public void g(int value)
        {
            if (this.algorithm != value)
            {
                this.algorithm = value;
                this.n();
            }
        }

        public byte[] I()
        {
            this.D();
            return this.fingerprint.X();
        }

        public int f()
        {
            this.D();
            return this.fingerprint.n();
        }

        /// <summary>
        /// Always calls n(); unlike the int setters, it does not compare against the current
        /// fingerprint first.
        /// </summary>
        public void v(byte[] data, int length)
        {
            this.fingerprint.K(data, length);
            this.n();
        }

        protected internal override void xA(RBx output)
        {
            RNT.f(output, this.keyClass, 1);
            RNT.f(output, this.algorithm, 1);
            output.J(this.fingerprint.X(), this.fingerprint.n());
        }

        protected internal override void QA()
        {
            this.keyClass = this.p(1);
            this.algorithm = this.p(1);
            this.fingerprint.w();
            // Reads exactly 20 fingerprint bytes, while xA writes whatever length the fingerprint
            // holds.
            this.D(this.fingerprint, 20);
        }

        public override string ToString()
        {
            base.ToString();
            this.jgs.f("\r\n\t\t\tClass: ");
            this.jgs.o(this.c());
            this.jgs.f("\r\n\t\t\tPublic-key Algorithm: ");
            this.jgs.f(RwY.wJ(this.h()));
            this.jgs.f("\r\n\t\t\tFingerprint: ");
            RwY.NX(this.I(), this.f(), this.jgs);
            return this.jgs.f();
        }
    }
}
