/*
 * Sequential interop mirror of the CNG BCryptBuffer: a byte count, a buffer type code and a
 * pointer to the bytes.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public {
    [EditorBrowsable(EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential)]
    internal struct BCryptBuffer {
        public uint cbBuffer;
        public uint BufferType;
        public IntPtr pvBuffer;
    }
}
