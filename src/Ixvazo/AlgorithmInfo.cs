/*
 * Interop-style value type grouping version and flag ints, a handle, an algorithm identifier and
 * an untyped parameter pointer; reordering fields changes its sequential layout.
 */
namespace Ixvazo
{
    using System;
    using System.Security;
    using nsoftware.Sys.Internal.Public;
    
    internal struct AlgorithmInfo
    {
        internal int Version;
        internal int Flags;
        internal IntPtr Reserved;
        internal CRYPT_ALGORITHM_IDENTIFIER Algorithm;
        internal unsafe void *Parameters;
        internal int ParamLength;
        internal int Padding;
    }
}
