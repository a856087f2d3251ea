/*
 * Element with tag 3 that can wrap given bytes and encodes them through encoder.jY.
 */
namespace talvoria {
    internal sealed class iGP : iGs {
        public iGP() {
            cgg = 3;
        }
        public iGP(byte[] data) {
            cgg = 3;
            this.i = data;
        }
        public override void kF(iGe encoder) {
            encoder.jY(this.i, cgg);
        }
    }
}
