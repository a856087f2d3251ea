/*
 * Forwards listed items from a RemoteTreeSession to the target client and mutes base count, state
 * and chunk forwarding while that session is set but not transferring.
 */
namespace Ixvazo
{
internal sealed class TimedItemSink : ListingForwarder, IBlockWriterExt, IDataWriter, IBaseWriter2
{
	private RemoteTreeSession timeSource;

	public TimedItemSink(TransferClient4 target) : base(target)
	{
	}

	public void SetTimeSource(RemoteTreeSession session)
	{
		this.timeSource = session;
	}

	protected internal override bool IsSuppressed()
	{
		return (this.timeSource != null) && !this.timeSource.IsTransferring();
	}

	public void NotifyTransfer(string id, string name, string contentType, int entryType, string updated, long size, int generation, string etag, string storageClass, bool isLatest)
	{
		// Every item is added with its updated time; entry type 1 marks a folder.
		if (base.Target != null)
		{
			base.Target.AddRemoteItem(name, entryType == 1, size, updated, "");
		}
	}

	public void NotifyEntry(string id, string name, string bucket, string entity, int role, int index, string etag)
	{
	}
}
}
