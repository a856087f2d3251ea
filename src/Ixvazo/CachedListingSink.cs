/*
 * Binds the filtered listing forwarder to config entry and record types and adds no behavior of
 * its own.
 */
namespace Ixvazo
{
internal sealed class CachedListingSink : FilteredForwarder<ConfigEntry, ConfigRecord, MessageEnvelope>, ICachedSink, IBlockRelay, IDataWriter, IBaseWriter2
{
	public CachedListingSink(TransferClient4 target) : base(target)
	{
	}
}
}
