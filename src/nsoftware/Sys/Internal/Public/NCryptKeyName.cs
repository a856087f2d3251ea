/*
 * Managed view of the CNG key-name record; both names marshal as UTF-16 string pointers, followed
 * by the legacy key spec and flag words.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public {
    [EditorBrowsable(EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential)]
    internal struct NCryptKeyName {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pszName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pszAlgid;
        public uint dwLegacyKeySpec;
        public uint dwFlags;
    }
}
