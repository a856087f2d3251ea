using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public {
    /// <summary>
    /// The owner window is an IntPtr, so the layout matches the native pointer-sized handle
    /// on both 32-bit and 64-bit; dwSize must match what native code expects.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential)]
    internal struct MY_RASDIALDLG {
        public int dwSize;
        public IntPtr hwndOwnder;
        public int dwFlags;
        public int xDlg;
        public int yDlg;
        public int dwSubEntry;
        public int dwError;
        public IntPtr reserved1;
        public IntPtr reserved2;
    }
}
