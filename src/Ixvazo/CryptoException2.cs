/*
 * Exception that CbcMacHash throws, carrying the text of the underlying failure.
 */
namespace Ixvazo {
    internal sealed class CryptoException2 : System.Exception {
        public CryptoException2() {
        }
        public CryptoException2(string message) : base(message) {
        }
    }
}
