/*
 * Turns bucket and file listing callbacks from a RemoteBucketManager into remote items on the
 * target client. SetBucketManager must run before ForwardBucket or ForwardObject, because both
 * read the manager's Deleting flag, and ForwardObject also reads its name prefix and timestamp
 * formatter. While Deleting is set, bucket and object callbacks are dropped, so the bucket list
 * fetched while resolving a bucket for removal does not show up as listing entries.
 */
namespace Ixvazo
{
internal sealed class EntryFilterSink : ListingForwarder, IStreamSender, IDataWriter, IBaseWriter2
{
	private RemoteBucketManager bucketManager;

	public EntryFilterSink(TransferClient4 target) : base(target)
	{
	}

	public void SetBucketManager(RemoteBucketManager manager)
	{
		this.bucketManager = manager;
	}

	/// <summary>
	/// Count, operation-state and chunk forwarding in the base class are muted while a manager is
	/// attached but not transferring; with no manager set nothing is muted.
	/// </summary>
	protected internal override bool IsSuppressed()
	{
		return (this.bucketManager != null) && !this.bucketManager.IsTransferring();
	}

	public void ReportBucketEvent(string bucketId, string bucketName, string bucketType, string bucketInfo, string lifecycleRules, long revision)
	{
	}

	/// <summary>
	/// Buckets are always added as folders of size 0 with no time.
	/// </summary>
	public void ForwardBucket(string bucketId, string bucketName, string bucketType, long revision)
	{
		if ((base.Target != null) && !this.bucketManager.Deleting)
		{
			base.Target.AddRemoteItem(bucketName, true, 0L, "", "");
		}
	}

	public void ForwardObject(string fileId, string fileName, string contentType, long size, string contentSha1, long uploadTimestamp, long contentLength, string action, string fileInfo)
	{
		if ((base.Target != null) && !this.bucketManager.Deleting)
		{
			TextBuffer prefix = new TextBuffer();
			// An object whose name equals the active name prefix is skipped and never reported.
			prefix.SetText(this.bucketManager.GetNamePrefix());
			if (prefix.Equal(fileName))
			{
				return;
			}

			// Only entries whose action is "folder" count as folders, and only those lose a
			// trailing slash, so "docs/a/" becomes "docs/a".
			bool isFolder = action.Equals("folder");
			if (isFolder && fileName.EndsWith("/", System.StringComparison.Ordinal))
			{
				fileName = StringHelper.Substring(fileName, 0, fileName.Length - 1);
			}

			// Names are made relative to the prefix: with prefix "docs/" the object "docs/a.txt"
			// is added as "a.txt"; an empty prefix leaves names as they are.
			if ((prefix.GetLength() > 0) && fileName.StartsWith(prefix.GetText(), System.StringComparison.Ordinal))
			{
				fileName = StringHelper.Substring(fileName, prefix.GetLength());
			}

			// The upload time goes through the manager's formatter, which turns 0 into an empty
			// string.
			base.Target.AddRemoteItem(fileName, isFolder, size, this.bucketManager.FormatTimestamp(uploadTimestamp), "");
		}
	}

	public void ReportObjectEvent(string fileId, string fileName, string first, string second)
	{
	}

	public void ReportDeletion(int index, string fileId, long size, long timestamp, string fileName)
	{
	}
}
}
