/*
 * CNG buffer descriptor in which cBuffers counts the BCryptBuffer entries that pBuffers points to,
 * and ulVersion tags the layout.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public {
    [EditorBrowsable(EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct NCryptBufferDesc {
        public uint ulVersion;
        public uint cBuffers;
        public BCryptBuffer* pBuffers;
    }
}
