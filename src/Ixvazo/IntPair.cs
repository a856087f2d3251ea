/*
 * Two ints as one value type; a default instance holds zero in both.
 */
namespace Ixvazo
{
    using System.Security;
    using nsoftware.Sys.Internal.Public;
    
    internal struct IntPair
    {
        internal int First;
        internal int Second;
    }
}
