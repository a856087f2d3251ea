/*
 * Binds the filtered listing forwarder to the base identity, options and envelope types and adds
 * nothing beyond its constructor.
 */
namespace Ixvazo
{
internal sealed class LinkListingSink : FilteredForwarder<ExchangeIdentity, TransferOptions, MessageEnvelope>, IBlockHandler, IBlockRelay, IDataWriter, IBaseWriter2
{
	public LinkListingSink(TransferClient4 target) : base(target)
	{
	}
}
}
