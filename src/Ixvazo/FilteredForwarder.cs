/*
 * Shared listing sink for S3ClientBase clients: it turns link, entry and folder callbacks into
 * remote items on the target client. SetFilter must run before entries or folders arrive, because
 * both read the client's GetEncodingType value and use it as the prefix to skip and strip. Links
 * need no client and are passed on as folders. Base count, state and chunk forwarding are muted
 * while a client is set but not transferring.
 */
using System.Runtime.CompilerServices;
namespace Ixvazo
{
internal abstract class FilteredForwarder<TIdentity, TOptions, TEnvelope> : ListingForwarder where TIdentity : ExchangeIdentity where TOptions : TransferOptions where TEnvelope : MessageEnvelope
{
	private S3ClientBase<TIdentity, TOptions, TEnvelope> s3Client;

	public FilteredForwarder(TransferClient4 target) : base(target)
	{
	}

	public void SetFilter(S3ClientBase<TIdentity, TOptions, TEnvelope> client)
	{
		s3Client = client;
	}

	protected internal override bool IsSuppressed()
	{
		return (s3Client != null) && !s3Client.IsTransferring();
	}

	/// <summary>
	/// Links are always reported as folders of size 0 with their last-modified time.
	/// </summary>
	public void ForwardLink(string name, string lastModified, string owner, string region)
	{
		if (base.Target != null)
		{
			base.Target.AddRemoteItem(name, true, 0L, lastModified, "");
		}
	}

	public void ReportIgnored(string key, string reason)
	{
	}

	public void ForwardEntry(string key, string lastModified, long size, string etag, string ownerId, string ownerName, string storageClass, string versionId, bool isLatest, bool isDeleteMarker)
	{
		if (base.Target != null)
		{
			TextBuffer prefix = new TextBuffer();
			// A key equal to the GetEncodingType value is skipped; keys that start with it are
			// shortened by it below.
			prefix.SetText(s3Client.GetEncodingType());
			if (prefix.Equal(key))
			{
				return;
			}

			// A trailing slash alone marks a folder here, and it is trimmed: "a/b/" becomes folder
			// "a/b".
			bool isFolder = key.EndsWith("/", System.StringComparison.Ordinal);
			if (isFolder)
			{
				key = StringHelper.Substring(key, 0, key.Length - 1);
			}

			// The slash is trimmed before this check, so with prefix "a/" the key "a/x.txt" is
			// added as "x.txt" and an empty prefix changes nothing.
			if ((prefix.GetLength() > 0) && key.StartsWith(prefix.GetText(), System.StringComparison.Ordinal))
			{
				key = StringHelper.Substring(key, prefix.GetLength());
			}

			base.Target.AddRemoteItem(key, isFolder, size, lastModified, "");
		}
	}

	public void ReportMetadata(int index, string name, string value, long size, string first, string second, string third)
	{
	}

	/// <summary>
	/// Same skip, trim and strip rules as ForwardEntry, but the item always has size 0 and no time.
	/// </summary>
	public void ForwardFolder(string folder)
	{
		if (base.Target != null)
		{
			TextBuffer prefix = new TextBuffer();
			prefix.SetText(s3Client.GetEncodingType());
			if (prefix.Equal(folder))
			{
				return;
			}

			bool isFolder = folder.EndsWith("/", System.StringComparison.Ordinal);
			if (isFolder)
			{
				folder = StringHelper.Substring(folder, 0, folder.Length - 1);
			}

			if ((prefix.GetLength() > 0) && folder.StartsWith(prefix.GetText(), System.StringComparison.Ordinal))
			{
				folder = StringHelper.Substring(folder, prefix.GetLength());
			}

			base.Target.AddRemoteItem(folder, isFolder, 0L, "", "");
		}
	}
}
}
