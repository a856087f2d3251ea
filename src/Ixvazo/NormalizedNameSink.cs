/*
 * Turns file listing callbacks from a RemoteFileIndex into remote items that carry a normalized
 * file name. SetNameSource must run before names are forwarded, since ForwardNormalizedName reads
 * the index's batching flag and resources, and IsSuppressed mutes base count, state and chunk
 * forwarding while the index is set but not transferring.
 */
using System.Runtime.CompilerServices;
namespace Ixvazo
{
internal sealed class NormalizedNameSink : ListingForwarder, IBatchWriter, IDataWriter, IBaseWriter2
{
	private RemoteFileIndex nameSource;

	public NormalizedNameSink(TransferClient4 target) : base(target)
	{
	}

	public void SetNameSource(RemoteFileIndex index)
	{
		nameSource = index;
	}

	protected internal override bool IsSuppressed()
	{
		return (nameSource != null) && !nameSource.IsTransferring();
	}

	public void OnSessionOpened(string id, string name, bool isDefault, string kind, int index)
	{
	}

	public void OnTransferStarted(string id, int role, int permissionType, string emailAddress, string domain, bool allowDiscovery)
	{
	}

	public void ForwardNormalizedName(string id, string name, string mimeType, string description, int entryType, string createdTime, string parents, string modifiedTime, long size, bool isTrashed)
	{
		// Entries are skipped while the index is batching.
		if ((base.Target != null) && !nameSource.isBatching)
		{
			// The normalized name is read by config key for the last resource: with 5 resources
			// the key is "NormalizedFileName[4]", so the value belongs to the most recently added
			// one.
			string normalizedName = ((SecurityProvider)nameSource).ApplyConfig("NormalizedFileName[" + (nameSource.GetResources().GetCount() - 1).ToString() + "]");
			base.Target.AddRemoteItem(name, entryType == 1, size, modifiedTime, normalizedName);
		}
	}

	public void OnFileListed(string id, string name, string kind, bool hidden, int first, int second)
	{
	}
}
}
