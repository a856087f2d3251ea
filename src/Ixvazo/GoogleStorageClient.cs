/*
 * Maps path-based file operations onto a bucket-and-object storage client. Each method splits the
 * path into a bucket part and an object-name part. The bucket is selected through SetEncryptionIV,
 * and then one object, listing or bucket call is made. Folder-like names get a trailing "/" before
 * they are created, listed or deleted. Listings page on GetListMarker, and the listing settings
 * are reset in a finally block so they do not leak into the next call.
 */
namespace Ixvazo
{
	internal sealed class GoogleStorageClient : GcsStorageClassConfig
	{
		private TransferClient4 client;

		public GoogleStorageClient(object owner, object context, TransferClient4 transferClient) : base(owner, context)
		{
			client = transferClient;
		}

		/// <summary>
		/// Treats any PgpException from GetObjectInfo as "not present", so errors other than a
		/// missing object also give false.
		/// </summary>
		private bool ObjectExists(string name)
		{
			try
			{
				GetObjectInfo(name);
				return true;
			}
			catch (PgpException)
			{
			}
			return false;
		}

		/// <summary>
		/// Throws error 604 when the path carries no bucket; otherwise it selects the bucket for
		/// the calls that follow.
		/// </summary>
		private void RequireBucket(TextBuffer bucket)
		{
			if (bucket.GetLength() == 0)
			{
				throw new PgpException(604, "RemotePath must be specified.");
			}
			SetEncryptionIV(bucket.GetText());
		}

		public void SetEncryptionKey(string path)
		{
			TextBuffer bucket = new TextBuffer();
			TextBuffer name = new TextBuffer();
			TransferBase.SplitPath(path, bucket, name, true);
			RequireBucket(bucket);
			DeleteObject(name.GetText());
		}

		public void SetEncoding(string path)
		{
			TextBuffer bucket = new TextBuffer();
			TextBuffer name = new TextBuffer();
			TransferBase.SplitPath(path, bucket, name, true);
			RequireBucket(bucket);
			DownloadObject(name.GetText());
		}

		public void RemoveDirectory(string path, bool recursive)
		{
			TextBuffer bucket = new TextBuffer();
			TextBuffer name = new TextBuffer();
			TransferBase.SplitPath(path, bucket, name, true);
			// A path with no bucket lists the buckets instead of objects and returns before any
			// listing state is set.
			if (bucket.GetLength() == 0)
			{
				ValidateAndListBuckets();
				return;
			}
			SetEncryptionIV(bucket.GetText());
			// Setting "/" here limits a non-recursive listing; a recursive one leaves it unset.
			if (!recursive)
			{
				base.SetEncoding("/");
			}
			if (name.GetLength() > 0)
			{
				// Adds a trailing slash so "docs" is listed as the prefix "docs/" and does not
				// match an object such as "docs2".
				if (!name.EndsWith("/"))
				{
					name.Add("/");
				}
				SetEncodingType(name.GetText());
				SetStorePrefixList(true);
			}
			try
			{
				do
				{
					ListObjects();
				}
				while (((SecurityProvider)this).GetLength(GetListMarker()) > 0);
			}
			finally
			{
				// These resets run even when ListObjects throws, so the next call starts with no
				// delimiter, prefix, marker or prefix-list flag.
				base.SetEncoding("");
				SetEncodingType("");
				PassThrough("");
				SetStorePrefixList(false);
			}
		}

		public void CreateDirectory(string path)
		{
			TextBuffer bucket = new TextBuffer();
			TextBuffer name = new TextBuffer();
			TransferBase.SplitPath(path, bucket, name, true);
			RequireBucket(bucket);
			// A bucket-only path creates the bucket itself; any other path is stored as a
			// zero-name folder object ending in "/".
			if (name.GetLength() == 0)
			{
				CreateBucket();
				return;
			}
			if (!name.EndsWith("/"))
			{
				name.Add("/");
			}
			PutObject(name.GetText());
		}

		public void ApplyConfig(string path)
		{
			TextBuffer bucket = new TextBuffer();
			TextBuffer name = new TextBuffer();
			TransferBase.SplitPath(path, bucket, name, true);
			RequireBucket(bucket);
			// A bucket-only path empties and then deletes the bucket; a longer path deletes just
			// the folder object "name/".
			if (name.GetLength() == 0)
			{
				// A bucket has to be emptied before it can be deleted; every listing page is
				// deleted here.
				try
				{
					do
					{
						// Each pass lists from the start, so pages accumulated before are not
						// deleted twice.
						PassThrough("");
						ListObjects();
						for (int i = 0; i < GetObjectItems().GetCount(); i++)
						{
							DeleteObject(((TransferOptions)GetObjectItems().Get(i)).GetSecondLabel());
						}
					}
					while (((SecurityProvider)this).GetLength(GetListMarker()) > 0);
				}
				finally
				{
					PassThrough("");
				}
				DeleteBucket();
				return;
			}
			if (!name.EndsWith("/"))
			{
				name.Add("/");
			}
			DeleteObject(name.GetText());
		}

		public void RenameFile(string path, string newName)
		{
			throw new PgpException(601, "RenameFile is not supported for GoogleStorage.");
		}

		public void MoveFile(string path, bool overwrite)
		{
			TextBuffer bucket = new TextBuffer();
			TextBuffer name = new TextBuffer();
			TransferBase.SplitPath(path, bucket, name, true);
			RequireBucket(bucket);
			// The existence check runs only when overwrite is false; a found object raises
			// AlreadyExistsError before anything is written.
			if (!overwrite && ObjectExists(name.GetText()))
			{
				throw new PgpException(TransferBase.AlreadyExistsError, "Item with the same name already exists.");
			}
			PutObject(name.GetText());
		}
	}
}
