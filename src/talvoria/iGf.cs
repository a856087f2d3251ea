/*
 * Element with tag 4 by default that carries raw bytes and encodes them unchanged through
 * encoder.z.
 */
namespace talvoria {
    internal class iGf : iGs {
        internal static byte[] p;
        public iGf() {
            cgg = 4;
        }
        public iGf(byte[] data) {
            cgg = 4;
            this.i = data;
        }
        public override void kF(iGe encoder) {
            encoder.z(this.i, cgg);
        }
    }
}
