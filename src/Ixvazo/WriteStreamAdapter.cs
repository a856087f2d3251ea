/*
 * Presents an IEventRelay as a ByteStream2 through a BufferedWriteStream.
 */
namespace Ixvazo
{
    internal sealed class WriteStreamAdapter : ByteStream2
    {
        public WriteStreamAdapter(IEventRelay relay)
            : base(new BufferedWriteStream(relay))
        {
        }
    }
}
