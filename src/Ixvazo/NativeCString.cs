/*
 * Views a 16-byte inline string field and reads it as a C string bounded by those 16 bytes.
 */
using System;
using nsoftware.Sys.Internal.Public;

namespace Ixvazo
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class NativeCString : ListFileVersions
    {
        internal static int NameOffset = 0;

        /// <summary>
        /// Size and string bound are both 16, the record's full length.
        /// </summary>
        internal static int ValueOffset = NameOffset + 16;
        protected override int Size => NativeCString.ValueOffset;

        internal NativeCString(bool c, IntPtr d)
            : base(c, d)
        {
        }

        internal string Value => ReadCString(NativeCString.NameOffset, NativeCString.ValueOffset - NativeCString.NameOffset);
    }
}
