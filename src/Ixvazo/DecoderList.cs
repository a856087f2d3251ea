/*
 * Typed view over the inherited l, casting each fetched element to IReadableStream.
 */
namespace Ixvazo
{
    internal sealed class DecoderList : IListSink
    {
        public IReadableStream GetDecoder(int index)
        {
            return (IReadableStream)this.l.Get(index);
        }
    }
}
