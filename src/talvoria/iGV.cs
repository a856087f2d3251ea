/*
 * Tag 19 element holding text h, turned into bytes by RHz.Hf for encoding and back by RHz.HB after
 * decoding.
 */
namespace talvoria {
    internal sealed class iGV : iGs {
        internal string h = "";
        public iGV() {
            cgg = 19;
        }
        public iGV(string text) {
            cgg = 19;
            h = text;
        }
        public override void kF(iGe encoder) {
            encoder.z(RHz.Hf(h), cgg);
        }
        protected internal override void tt() {
            h = RHz.HB(this.i);
        }
    }
}
