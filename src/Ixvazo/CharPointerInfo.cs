/*
 * A length, two uint flags and a raw char pointer that the garbage collector neither tracks nor
 * pins.
 */
namespace Ixvazo
{
    using System;
    using System.Security;
    using nsoftware.Sys.Internal.Public;
    
    internal struct CharPointerInfo
    {
        public int Length;
        public uint Flags;
        public uint Reserved;
        public unsafe char *Text;
    }
}
