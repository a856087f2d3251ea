/*
 * An int tag stored beside a ValueUnion, in that order.
 */
namespace Ixvazo
{
    using System.Security;
    using nsoftware.Sys.Internal.Public;
    
    internal struct TaggedValue
    {
        public int Tag;
        public ValueUnion Value;
    }
}
