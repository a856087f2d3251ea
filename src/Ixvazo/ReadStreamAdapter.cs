/*
 * Presents an IEventRelay as a ByteStream2 through a BufferedReadStream4.
 */
namespace Ixvazo
{
    internal sealed class ReadStreamAdapter : ByteStream2
    {
        public ReadStreamAdapter(IEventRelay relay)
            : base(new BufferedReadStream4(relay))
        {
        }
    }
}
