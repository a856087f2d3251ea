/*
 * Typed view over the inherited l, casting each fetched element to IWritableStream.
 */
namespace Ixvazo
{
    internal sealed class OutStreamList : IListSink
    {
        public IWritableStream GetOutStream(int index)
        {
            return (IWritableStream)this.l.Get(index);
        }
    }
}
