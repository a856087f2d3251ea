/*
 * Plain element that keeps every default of iGs, including tag 5.
 */
namespace talvoria {
    internal class iGR : iGs {
        public iGR() {
        }
    }
}
