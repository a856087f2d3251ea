/*
 * Binds the filtered listing forwarder to the default identity, options and envelope types; every
 * listing callback comes from the base class.
 */
namespace Ixvazo
{
internal sealed class BufferedListingSink : FilteredForwarder<DefaultExchangeIdentity, DefaultTransferOptions, DefaultMessageEnvelope>, IBlockReader, IBlockRelay, IDataWriter, IBaseWriter2
{
	public BufferedListingSink(TransferClient4 target) : base(target)
	{
	}
}
}
