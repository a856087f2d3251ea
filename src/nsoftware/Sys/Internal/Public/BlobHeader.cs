/*
 * Sequential mirror of the CryptoAPI BLOBHEADER that opens key blobs: blob type, version, a
 * reserved word and the key algorithm ID.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;

namespace nsoftware.Sys.Internal.Public {
    [EditorBrowsable(EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential)]
    internal struct BLOBHEADER {
        internal byte bType;
        internal byte bVersion;
        internal short reserved;
        internal int aiKeyAlg;
    }
}
