/*
 * Native LUID as low and high 32-bit halves, both private with no accessors declared.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;

namespace nsoftware.Sys.Internal.Public {
    [EditorBrowsable(EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential)]
    internal struct LUID {
        private int LowPart;
        private int HighPart;
    }
}
