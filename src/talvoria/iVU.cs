/*
 * Nesting frame: kind B, item count J and state h, which is 3 for kind 1 and 1 otherwise.
 */
namespace talvoria {
    internal sealed class iVU {
        public int B;
        public int J;
        public int h = 1;

        public iVU(int kind) {
            B = kind;
            if (kind == 1) {
                h = 3;
            }
        }
    }
}
