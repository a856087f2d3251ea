namespace Ixvazo
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Native union: every member starts at offset 0, and the tag of the enclosing TaggedValue
    /// says which one holds the value.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct ValueUnion
    {
        [FieldOffset(0)]
        public int Int32Value;
        [FieldOffset(0)]
        public long Int64Value;
        [FieldOffset(0)]
        public double DoubleValue;
        [FieldOffset(0)]
        public IntPtr Pointer;
    }
}
