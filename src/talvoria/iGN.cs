/*
 * An iGf variant that differs only in using tag 22.
 */
namespace talvoria {
    internal sealed class iGN : iGf {
        public iGN() {
            cgg = 22;
        }
    }
}
