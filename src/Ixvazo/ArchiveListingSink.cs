/*
 * Binds the filtered listing forwarder to the base identity, options and envelope types and adds
 * no behavior of its own.
 */
namespace Ixvazo
{
internal sealed class ArchiveListingSink : FilteredForwarder<ExchangeIdentity, TransferOptions, MessageEnvelope>, IBlockProcessor, IBlockRelay, IDataWriter, IBaseWriter2
{
	public ArchiveListingSink(TransferClient4 target) : base(target)
	{
	}
}
}
