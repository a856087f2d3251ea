/*
 * Adds each entry reported by a ChunkedUploadClient to the target client and mutes base count,
 * state and chunk forwarding while that client is set but not transferring.
 */
namespace Ixvazo
{
internal sealed class SymlinkSink : ListingForwarder, IMetaWriter, IDataWriter, IBaseWriter2
{
	private ChunkedUploadClient symlinkSource;

	public SymlinkSink(TransferClient4 target) : base(target)
	{
	}

	public void SetSymlinkSource(ChunkedUploadClient client)
	{
		symlinkSource = client;
	}

	protected internal override bool IsSuppressed()
	{
		return (symlinkSource != null) && !symlinkSource.IsTransferring();
	}

	public void OnConnectionInfo(string id, string name, string path, int entryType, string createdTime, string modifiedTime)
	{
	}

	public void OnAuthenticationEvent(string id, string name, string path, string parentId, int entryType, string createdTime, string modifiedTime, long size, string hash, bool isShared)
	{
		// No filtering here: every entry is added with modifiedTime as its time, entry type 1
		// marking a folder.
		if (this.Target != null)
		{
			this.Target.AddRemoteItem(name, entryType == 1, size, modifiedTime, "");
		}
	}
}
}
