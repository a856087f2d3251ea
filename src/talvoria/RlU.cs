/*
 * Consumes two bytes, then sets the needed count to zero.
 */
namespace talvoria {
    internal sealed class RlU : RlO {
        public RlU() : base() {
            a(2);
        }

        public override void QS(byte[] data, int offset, int count) {
            a(0);
        }
    }
}
