/*
 * Tag 2 element kept as raw bytes and encoded through encoder.jk; B wraps the bytes with 1 in an
 * isV.
 */
namespace talvoria {
    internal class iGm : iGs {
        public isV B() {
            return new isV(1, this.i);
        }
        public iGm() {
            cgg = 2;
        }
        public override void kF(iGe encoder) {
            encoder.jk(this.i, cgg);
        }
    }
}
