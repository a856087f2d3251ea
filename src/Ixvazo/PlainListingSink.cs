/*
 * Binds the filtered listing forwarder to the base identity, options and envelope types and adds
 * no behavior of its own.
 */
namespace Ixvazo
{
internal sealed class PlainListingSink : FilteredForwarder<ExchangeIdentity, TransferOptions, MessageEnvelope>, IBufferSink2, IBlockRelay, IDataWriter, IBaseWriter2
{
	public PlainListingSink(TransferClient4 target) : base(target)
	{
	}
}
}
