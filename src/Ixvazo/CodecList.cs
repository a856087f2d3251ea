/*
 * Typed view over the inherited l, casting each fetched element to StreamBinding.
 */
namespace Ixvazo
{
    internal sealed class CodecList : IListSink
    {
        public StreamBinding GetCodec(int index)
        {
            return (StreamBinding)this.l.Get(index);
        }
    }
}
