/*
 * Views a linked-list node holding a next pointer, two 16-byte inline strings and a PTR_SIZE-wide
 * count; with PTR_SIZE of 8 that is 8 + 16 + 16 + 8 = 48 bytes.
 */
using System;
using nsoftware.Sys.Internal.Public;

namespace Ixvazo
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class ReadCreatedId : ListFileVersions
    {
        internal static int NextOffset = 0;

        internal static int NameFieldOffset = NextOffset + StructBase.PTR_SIZE;

        internal static int ValueFieldOffset = NameFieldOffset + NativeCString.ValueOffset;

        internal static int TicksOffset = ValueFieldOffset + NativeCString.ValueOffset;

        internal static int BlockSize = TicksOffset + StructBase.PTR_SIZE;
        protected override int Size => ReadCreatedId.BlockSize;
        
        internal ReadCreatedId(bool b, IntPtr c) : base(b, c)
        {
        }

        /// <summary>
        /// Null at the end of the list, where the next pointer is zero.
        /// </summary>
        internal ReadCreatedId Next => WrapBlob(ReadIntPtr(ReadCreatedId.NextOffset));

        internal NativeCString NameString => ReadCString2(ReadCreatedId.NameFieldOffset);

        /// <summary>
        /// Another name for NameString; both return a view of the same field.
        /// </summary>
        internal NativeCString IpAddress => NameString;

        internal NativeCString Value => ReadCString2(ReadCreatedId.ValueFieldOffset);

        internal long Ticks => ReadLong(ReadCreatedId.TicksOffset, StructBase.PTR_SIZE);
    }
}
