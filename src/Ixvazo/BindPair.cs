/*
 * Holds one InIndex/OutIndex pair; ReadFolder fills it, and Folder searches pairs by either index.
 */
namespace Ixvazo
{
    internal sealed class BindPair
    {
        internal int InIndex;
        internal int OutIndex;
        public BindPair()
        {
        }
    }
}
