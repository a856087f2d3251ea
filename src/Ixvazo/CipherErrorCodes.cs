/*
 * Holds numeric error codes for the init, update, final and reset steps of a cipher.
 */
namespace Ixvazo {
    internal sealed class CipherErrorCodes {
        internal const int ErrorCipherInit = 2800;
        internal const int ErrorCipherUpdate = 2801;
        internal const int ErrorCipherFinal = 2802;
        internal const int ErrorCipherReset = 2803;
        public CipherErrorCodes() {
        }
    }
}
