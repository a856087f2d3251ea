/*
 * CryptoAPI RSA public key header that follows BLOBHEADER: a magic marker, the modulus length in
 * bits and the public exponent.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public {
    [EditorBrowsable(EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential)]
    internal struct RSAPUBKEY {
        public int magic;
        public int bitlen;
        public int pubexp;
    }
}
