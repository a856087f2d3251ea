/*
 * Tag 2 element that decodes up to four content bytes into the signed int s.
 */
namespace talvoria {
    internal class iGT : iGs {
        private const int MaxLength = 4;
        internal int s;
        public iGT() {
            cgg = 2;
        }
        public override void kF(iGe encoder) {
            encoder.B(this.s, cgg);
        }
        protected internal override void tt() {
            if (cgi > MaxLength) {
                throw new RBi(446, "Error decoding.");
            }
            // Starting from -1 when the first byte's top bit is set sign-extends the result, e.g.
            // FF 38 gives -200.
            this.s = (this.i[0] & 128) != 0 ? -1 : 0;
            for (int index = 0; index < cgi; index++) {
                this.s = this.s << 8 | this.i[index] & 255;
            }
        }
    }
}
