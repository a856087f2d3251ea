/*
 * Accepts an element with any tag: it skips the tag check and adopts the tag it read.
 */
namespace talvoria {
    internal sealed class iGi : iGs {
        public iGi() {
            this.P = false;
        }
        protected internal override void tt() {
            this.e();
        }
    }
}
