/*
 * Turns blob, container and prefix listing callbacks from a RemoteFileManager into remote items on
 * the target client. SetSource must run before blob or prefix callbacks, which read the manager's
 * Probing flag and prefix; while Probing is set those callbacks are dropped, so existence checks
 * and folder-removal listings do not appear as items. Container callbacks pass through regardless,
 * and base count, state and chunk forwarding are muted while the manager is set but not
 * transferring.
 */
using System.Runtime.CompilerServices;
namespace Ixvazo
{
internal sealed class RemoteScanSink : ListingForwarder, IChannelReader, IDataWriter, IBaseWriter2
{
	private RemoteFileManager source;

	public RemoteScanSink(TransferClient4 target) : base(target)
	{
	}

	public void SetSource(RemoteFileManager manager)
	{
		this.source = manager;
	}

	protected internal override bool IsSuppressed()
	{
		return (this.source != null) && !this.source.IsTransferring();
	}

	public void OnSessionStarted(string name, string snapshot, int blobType, string contentType, long size, string etag, string contentEncoding, string lastModified, string leaseState, bool isDeleted, bool isSnapshot, int index)
	{
		if ((base.Target != null) && !this.source.Probing)
		{
			TextBuffer prefix = new TextBuffer();
			// The manager's prefix is stripped: with prefix "dir/", blob "dir/a.txt" is added as
			// "a.txt" and the blob named "dir/" itself is skipped.
			prefix.SetText(this.source.GetPrefix());
			if (prefix.Equal(name))
			{
				return;
			}

			// A trailing slash marks a folder and is trimmed before the prefix check.
			bool isFolder = name.EndsWith("/", System.StringComparison.Ordinal);
			if (isFolder)
			{
				name = StringHelper.Substring(name, 0, name.Length - 1);
			}

			if ((prefix.GetLength() > 0) && name.StartsWith(prefix.GetText(), System.StringComparison.Ordinal))
			{
				name = StringHelper.Substring(name, prefix.GetLength());
			}

			base.Target.AddRemoteItem(name, isFolder, size, lastModified, "");
		}
	}

	public void OnDataReceived(string name, int offset, int length)
	{
	}

	/// <summary>
	/// Containers are always added as folders of size 0 with their last-modified time.
	/// </summary>
	public void OnAuthenticated(string name, string lastModified, string etag, bool isPublic, int leaseState)
	{
		if (base.Target != null)
		{
			base.Target.AddRemoteItem(name, true, 0L, lastModified, "");
		}
	}

	public void OnCertificateReceived(string container, string blob, string leaseId, string leaseState, string leaseDuration)
	{
	}

	/// <summary>
	/// Prefix entries follow the same skip, trim and strip rules as blobs but carry no size or
	/// time.
	/// </summary>
	public void OnMessage(string name)
	{
		if ((base.Target != null) && !this.source.Probing)
		{
			TextBuffer prefix = new TextBuffer();
			prefix.SetText(this.source.GetPrefix());
			if (prefix.Equal(name))
			{
				return;
			}

			bool isFolder = name.EndsWith("/", System.StringComparison.Ordinal);
			if (isFolder)
			{
				name = StringHelper.Substring(name, 0, name.Length - 1);
			}

			if ((prefix.GetLength() > 0) && name.StartsWith(prefix.GetText(), System.StringComparison.Ordinal))
			{
				name = StringHelper.Substring(name, prefix.GetLength());
			}

			base.Target.AddRemoteItem(name, isFolder, 0L, "", "");
		}
	}
}
}
