/*
 * Reports directory listing entries to the target client and mutes base count, state and chunk
 * forwarding while a RemoteFolderManager is attached but not transferring. Entries raised while
 * that manager is probing for a file are dropped, so existence checks do not appear as listing
 * items.
 */
namespace Ixvazo
{
internal sealed class FolderFilterSink : ListingForwarder, IChannelWriter, IDataWriter, IBaseWriter2
{
	private RemoteFolderManager folderManager;

	public FolderFilterSink(TransferClient4 target) : base(target)
	{
	}

	public void SetFolderManager(RemoteFolderManager manager)
	{
		this.folderManager = manager;
	}

	protected internal override bool IsSuppressed()
	{
		return (this.folderManager != null) && !this.folderManager.IsTransferring();
	}

	public void RaiseEntryInfo(string name, string path, string etag, int entryType, string lastModified, long size, string properties)
	{
		// With no manager set entries always pass; otherwise they pass only when it is not
		// probing. Entry type 1 marks a folder.
		if ((base.Target != null) && ((this.folderManager == null) || !this.folderManager.Probing))
		{
			base.Target.AddRemoteItem(name, entryType == 1, size, "", "");
		}
	}

	public void RaiseListingEntry(string name, string path, string etag, int entryType)
	{
		// Listing entries are always reported as folders with size 0 and no time, whatever
		// entryType says.
		if ((base.Target != null) && ((this.folderManager == null) || !this.folderManager.Probing))
		{
			base.Target.AddRemoteItem(name, true, 0L, "", "");
		}
	}
}
}
