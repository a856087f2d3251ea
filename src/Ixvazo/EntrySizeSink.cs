/*
 * Adds each entry listed by a RemoteEntryManager to the target client and mutes base count, state
 * and chunk forwarding while that manager is attached but idle. SetEntryManager must run before
 * entries arrive, since ForwardEntryItem reads its Deleting flag.
 */
namespace Ixvazo
{
internal sealed class EntrySizeSink : ListingForwarder, IStampedWriter, IDataWriter, IBaseWriter2
{
	private RemoteEntryManager entryManager;

	public EntrySizeSink(TransferClient4 target) : base(target)
	{
	}

	public void SetEntryManager(RemoteEntryManager manager)
	{
		this.entryManager = manager;
	}

	protected internal override bool IsSuppressed()
	{
		return (this.entryManager != null) && !this.entryManager.IsTransferring();
	}

	public void ReportEntryEvent(string id, string name, int entryType, string createdTime, string modifiedTime, string description)
	{
	}

	public void ForwardEntryItem(string id, string name, string description, int entryType, string createdTime, string modifiedTime, long size, string etag, string sha1, string parentId, bool isShared, string ownerId)
	{
		// Entries arriving while the manager resolves a path with Deleting raised are dropped;
		// entry type 1 marks a folder and modifiedTime becomes the item's time.
		if ((base.Target != null) && !this.entryManager.Deleting)
		{
			base.Target.AddRemoteItem(name, entryType == 1, size, modifiedTime, "");
		}
	}
}
}
