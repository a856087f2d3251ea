/*
 * FILETIME split in two halves; the 64-bit count is ((ulong)dwHighDateTime << 32) | dwLowDateTime.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public {
    [EditorBrowsable(EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential)]
    internal struct MYFILETIME {
        public uint dwLowDateTime;
        public uint dwHighDateTime;
    }
}
