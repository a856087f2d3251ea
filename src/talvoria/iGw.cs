/*
 * Element with tag 12 that can wrap given bytes and encodes them unchanged through encoder.z.
 */
namespace talvoria {
    internal sealed class iGw : iGs {
        public iGw() {
            cgg = 12;
        }
        public iGw(byte[] data) {
            cgg = 12;
            this.i = data;
        }
        public override void kF(iGe encoder) {
            encoder.z(this.i, cgg);
        }
    }
}
