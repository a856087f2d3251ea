/*
 * Typed view over the inherited l, casting each fetched element to CoderBase.
 */
namespace Ixvazo
{
    internal sealed class CoderMethodList : IListSink
    {
        public CoderBase GetMethod(int index)
        {
            return (CoderBase)this.l.Get(index);
        }
    }
}
