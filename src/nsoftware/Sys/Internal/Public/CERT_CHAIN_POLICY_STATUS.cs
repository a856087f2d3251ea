/*
 * Native chain-policy result, in which cbSize must hold this struct's size, dwError carries the
 * outcome and the two indexes locate the failing chain element.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public {
    [EditorBrowsable(EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct CERT_CHAIN_POLICY_STATUS {
        public int cbSize;
        public uint dwError;
        public uint lChainIndex;
        public uint lElementIndex;
        public void* pvExtraPolicyStatus;
    }
}
