using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public {
    /// <summary>
    /// The owner window is an int, not an IntPtr, so on 64-bit the struct size differs from a
    /// pointer-sized layout; dwSize must match what native code expects.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential)]
    internal struct MY_RASDIALDLG {
        public int dwSize;
        public int hwndOwnder;
        public int dwFlags;
        public int xDlg;
        public int yDlg;
        public int dwSubEntry;
        public int dwError;
        public IntPtr reserved1;
        public IntPtr reserved2;
    }
}
