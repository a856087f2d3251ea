/*
 * Native GUID layout of a 4-byte Data1, two 2-byte fields and eight trailing bytes, 16 bytes in
 * all in sequential order.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public {
    [EditorBrowsable(EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential)]
    internal struct GUID {
        public int Data1;
        public short Data2;
        public short Data3;
        public GUIDData Data8;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential)]
    internal struct GUIDData {
        public byte head;
        public byte byte1;
        public byte byte2;
        public byte byte3;
        public byte byte4;
        public byte byte5;
        public byte byte6;
        public byte byte7;
    }
}
