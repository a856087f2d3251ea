/*
 * Binds the filtered listing forwarder to the base identity, options and envelope types; all
 * listing callbacks come from the base class.
 */
namespace Ixvazo
{
internal sealed class HiddenListingSink : FilteredForwarder<ExchangeIdentity, TransferOptions, MessageEnvelope>, IBlockStream, IBlockRelay, IDataWriter, IBaseWriter2
{
	public HiddenListingSink(TransferClient4 target) : base(target)
	{
	}
}
}
