/*
 * Typed view over the inherited l, casting each fetched element to TempBackedStream.
 */
namespace Ixvazo
{
    internal sealed class CoderInfoList : IListSink
    {
        public TempBackedStream GetCoderInfo(int index)
        {
            return (TempBackedStream)this.l.Get(index);
        }
    }
}
