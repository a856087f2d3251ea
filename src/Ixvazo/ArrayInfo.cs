/*
 * Three int counters beside a pointer to an array of untyped pointers, so reading Items needs
 * unsafe code.
 */
namespace Ixvazo
{
    using System.Drawing;
    using System.Security;
    using nsoftware.Sys.Internal.Public;
    
    internal struct ArrayInfo
    {
        internal int Count;
        internal int Size;
        internal int Capacity;
        internal unsafe void **Items;
    }
}
