/*
 * Maps share/name paths onto the file share client it extends: the first segment picks the share
 * and the rest names a file or directory. Operations that need a share throw 604 when it is
 * missing, except ApplyConfig, which lists all shares instead. Probing is raised only during the
 * existence check in UploadFile, so FolderFilterSink drops entries raised during that check.
 */
namespace Ixvazo
{
internal sealed class RemoteFolderManager : IFileShareOperations
{
	public bool Probing;

	public RemoteFolderManager(object owner, object context) : base(owner, context)
	{
		Probing = false;
	}

	/// <summary>
	/// Any PgpException from GetFileProperties is read as the file being absent.
	/// </summary>
	private bool FileExists(string name)
	{
		bool exists = false;
		Probing = true;
		try
		{
			this.GetFileProperties(name);
			exists = true;
		}
		catch (PgpException)
		{
		}

		Probing = false;
		return exists;
	}

	private void SelectShare(TextBuffer share)
	{
		if (share.GetLength() == 0)
		{
			throw new PgpException(604, "RemotePath must be specified.");
		}

		base.SetShareName(share.GetText());
	}

	public void SetAuthorizationString(string path)
	{
		TextBuffer share = new TextBuffer();
		TextBuffer name = new TextBuffer();
		TransferBase.SplitPath(path, share, name, true);
		SelectShare(share);
		if (name.GetLength() == 0)
		{
			throw new PgpException(604, "Invalid file name.");
		}

		DeleteFile(name.GetText());
	}

	public void SetThreadCulture(string path)
	{
		TextBuffer share = new TextBuffer();
		TextBuffer name = new TextBuffer();
		TransferBase.SplitPath(path, share, name, true);
		SelectShare(share);
		if (name.GetLength() == 0)
		{
			throw new PgpException(604, "Invalid file name.");
		}

		this.DownloadFile(name.GetText());
	}

	/// <summary>
	/// With no share, pages through all shares while GetShareMarker is non-empty; otherwise lists
	/// the named directory page by page until GetMarker is empty.
	/// </summary>
	public void ApplyConfig(string path)
	{
		TextBuffer share = new TextBuffer();
		TextBuffer name = new TextBuffer();
		TransferBase.SplitPath(path, share, name, true);
		if (share.GetLength() == 0)
		{
			do
			{
				this.ListShares();
			} while (((SecurityProvider)this).GetLength(GetShareMarker()) > 0);
			return;
		}

		base.SetShareName(share.GetText());
		do
		{
			this.ListDirectory(name.GetText());
		} while (((SecurityProvider)this).GetLength(this.GetMarker()) > 0);
	}

	/// <summary>
	/// Creates the share when only it is given; otherwise passes the name to SetServerCaKey.
	/// </summary>
	public void SetRangeSpec(string path)
	{
		TextBuffer share = new TextBuffer();
		TextBuffer name = new TextBuffer();
		TransferBase.SplitPath(path, share, name, true);
		SelectShare(share);
		if (name.GetLength() == 0)
		{
			CreateShare();
			return;
		}

		this.SetServerCaKey(name.GetText());
	}

	/// <summary>
	/// Deletes the share when only it is given; otherwise passes the name to PassThrough.
	/// </summary>
	public void SetEncryptionIV(string path)
	{
		TextBuffer share = new TextBuffer();
		TextBuffer name = new TextBuffer();
		TransferBase.SplitPath(path, share, name, true);
		SelectShare(share);
		if (name.GetLength() == 0)
		{
			DeleteShare();
			return;
		}

		this.PassThrough(name.GetText());
	}

	public void UploadFile(string path)
	{
		TextBuffer share = new TextBuffer();
		TextBuffer name = new TextBuffer();
		TransferBase.SplitPath(path, share, name, true);
		SelectShare(share);
		if (name.GetLength() == 0)
		{
			throw new PgpException(604, "Cannot upload files to the root of an AzureFile account.");
		}

		// An existing file is deleted first when Overwrite is set; otherwise AlreadyExistsError is
		// thrown before any upload.
		if (FileExists(name.GetText()))
		{
			if (Overwrite)
			{
				DeleteFile(name.GetText());
			}
			else
			{
				throw new PgpException(AlreadyExistsError, "Item with the same name already exists.");
			}
		}

		// The base call reaches the client's own upload; without base it would call this method
		// again.
		base.UploadFile(name.GetText());
	}
}
}
