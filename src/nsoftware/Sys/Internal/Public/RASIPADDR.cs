using System.ComponentModel;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public {
    [EditorBrowsable(EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential)]
    internal struct RASIPADDR {
        public byte FirstOctet;
        public byte SecondOctet;
        public byte ThirdOctet;
        public byte FourthOctet;
    }
}
