/*
 * Resolves slash paths of the form bucket/name into calls on the bucket API client it extends.
 * Each public method normalizes the path and splits off the first segment as the bucket; where an
 * id is needed, the bucket name is swapped for its id before the upload, list or delete call.
 * Bucket names and ids are cached in two parallel lists, so later lookups of a cached name skip
 * the bucket listing. Deleting is raised only while RemoveTree resolves a bucket id, letting the
 * listing sink drop the bucket list that resolution fetches.
 */
using System;
namespace Ixvazo
{
internal sealed class RemoteBucketManager : B2ApiClient
{
	/// <summary>
	/// Read by the listing sink to drop items; set only around the id lookup in RemoveTree and
	/// cleared in a finally block.
	/// </summary>
	public bool Deleting;

	private TextBuffer pathBuffer = new TextBuffer();

	private DateTimeFormatter dateFormatter = new DateTimeFormatter();

	private TextBuffer timestampBuffer = new TextBuffer();

	/// <summary>
	/// Parallel to bucketNames: index i of each list belongs to the same bucket, and both are
	/// pushed and discarded together.
	/// </summary>
	private ValueStack bucketIds = new ValueStack();

	private ValueStack bucketNames = new ValueStack();

	public RemoteBucketManager(object owner, object context) : base(owner, context)
	{
		Deleting = false;
	}

	/// <summary>
	/// Returns an empty string for 0; otherwise formats the Unix time as a UTC string, falling back
	/// to the plain number if formatting throws.
	/// </summary>
	public string FormatTimestamp(long timestamp)
	{
		timestampBuffer.Clear();
		if (timestamp == 0L)
		{
			return timestampBuffer.GetText();
		}

		try
		{
			dateFormatter.SetFromUnixTime(timestamp);
			dateFormatter.Format(timestampBuffer, "yyyy-MM-ddTHH:mm:ss.xxx'Z'");
		}
		catch (System.Exception)
		{
			timestampBuffer.SetNumber(timestamp);
		}

		return timestampBuffer.GetText();
	}

	/// <summary>
	/// Strips one leading and one trailing slash: "/bkt/dir/" becomes "bkt/dir", and "//x" becomes
	/// "/x".
	/// </summary>
	private string NormalizePath(string path)
	{
		pathBuffer.SetText(path);
		if (pathBuffer.StartsWith("/"))
		{
			pathBuffer.RemoveStart(1);
		}

		if (pathBuffer.EndsWith("/"))
		{
			pathBuffer.KeepRange(0, pathBuffer.GetLength() - 1);
		}

		return pathBuffer.GetText();
	}

	private void CacheBucket(string name, string id)
	{
		// Empty names and "/" are never cached.
		if ((((SecurityProvider)this).GetLength(name) == 0) || (((SecurityProvider)this).CompareOrdinal("/", name) == 0))
		{
			return;
		}

		name = this.NormalizePath(name);
		// A name already cached keeps its first id; duplicates are ignored.
		if (bucketNames.IndexOf(name) < 0)
		{
			bucketNames.PushString(name);
			bucketIds.PushString(id);
		}
	}

	/// <summary>
	/// Matches on id, not name, so callers must pass the bucket id.
	/// </summary>
	private void ForgetBucket(string id)
	{
		int index = bucketIds.IndexOf(id);
		if (index > -1)
		{
			bucketNames.Discard(index);
			bucketIds.Discard(index);
		}
	}

	/// <summary>
	/// Returns false for empty or "/" names and for names not cached; on a hit writes the id into
	/// the caller's buffer.
	/// </summary>
	private bool TryGetCachedBucketId(string name, TextBuffer id)
	{
		if ((((SecurityProvider)this).GetLength(name) == 0) || (((SecurityProvider)this).CompareOrdinal("/", name) == 0))
		{
			return false;
		}

		name = this.NormalizePath(name);
		int index = bucketNames.IndexOf(name);
		if (index > -1)
		{
			id.SetText(bucketIds.ItemAsText(index));
			return true;
		}

		return false;
	}

	/// <summary>
	/// Fills id with the bucket id for the first segment of path, or clears it and throws 604 when
	/// no bucket matches. On a cache miss the buckets are listed and each is cached up to the
	/// match, so later lookups of those names are hits.
	/// </summary>
	private void ResolveBucketId(string path, TextBuffer id)
	{
		TextBuffer normalized = new TextBuffer();
		normalized.SetText(this.NormalizePath(path));
		if (!TryGetCachedBucketId(normalized.GetText(), id))
		{
			TextBuffer bucketName = new TextBuffer();
			TextBuffer rest = new TextBuffer();
			TransferBase.SplitPath(normalized.GetText(), bucketName, rest, true);
			this.ListBuckets();
			bool found = false;
			for (int i = 0; i < this.GetBuckets().GetCount(); i++)
			{
				Contact bucket = (Contact)this.GetBuckets().Get(i);
				// Phone() is used as the bucket name and Name() as its id, both in the cache and
				// in the match below.
				CacheBucket(bucket.Phone(), bucket.Name());
				if (bucketName.Equal(bucket.Phone()))
				{
					id.SetText(bucket.Name());
					found = true;
					break;
				}
			}

			if (!found)
			{
				id.Clear();
				TextBuffer message = new TextBuffer();
				message.SetText("Bucket not found: ");
				message.Add(bucketName.GetText());
				throw new PgpException(604, message.GetText());
			}
		}
	}

	public void ParseIntLenient(string path)
	{
		TextBuffer bucket = new TextBuffer();
		TextBuffer name = new TextBuffer();
		path = this.NormalizePath(path);
		TransferBase.SplitPath(path, bucket, name, true);
		// bucket doubles as the id buffer: ResolveBucketId reads the name from it and overwrites
		// it with the id.
		this.ResolveBucketId(bucket.GetText(), bucket);
		CompareIgnoreCase(bucket.GetText(), name.GetText());
	}

	/// <summary>
	/// Passes the bucket name itself to DownloadFileByName, so no id lookup happens here.
	/// </summary>
	public void GetLength(string path)
	{
		TextBuffer bucket = new TextBuffer();
		TextBuffer name = new TextBuffer();
		path = this.NormalizePath(path);
		TransferBase.SplitPath(path, bucket, name, true);
		DownloadFileByName(bucket.GetText(), name.GetText());
	}

	/// <summary>
	/// Lists the contents under path page by page, or only the bucket list when path has no bucket
	/// segment.
	/// </summary>
	public void RemoveTree(string path, bool recursive)
	{
		TextBuffer bucket = new TextBuffer();
		TextBuffer prefix = new TextBuffer();
		path = this.NormalizePath(path);
		TransferBase.SplitPath(path, bucket, prefix, true);
		if (bucket.GetLength() == 0)
		{
			this.ListBuckets();
			return;
		}

		try
		{
			// Deleting is raised only around the id lookup so the bucket list it fetches is not
			// forwarded as items; finally clears it even when 604 is thrown.
			Deleting = true;
			this.ResolveBucketId(bucket.GetText(), bucket);
		}
		finally
		{
			Deleting = false;
		}

		// Non-recursive listings use "/" as delimiter; recursive ones leave it empty.
		if (!recursive)
		{
			SetDelimiter("/");
		}

		// The prefix always ends in a slash: "bkt/docs" lists with prefix "docs/".
		if (prefix.GetLength() > 0)
		{
			if (!prefix.EndsWith("/"))
			{
				prefix.Add("/");
			}

			this.SetNamePrefix(prefix.GetText());
		}

		try
		{
			// Pages are fetched until GetStartFileName comes back empty.
			do
			{
				ListFileNames2(bucket.GetText());
			} while (((SecurityProvider)this).GetLength(this.GetStartFileName()) > 0);
		}
		finally
		{
			// Delimiter, prefix and start name are reset even on failure so the next call does not
			// inherit them.
			SetDelimiter("");
			this.SetNamePrefix("");
			SetStartFileName("");
		}
	}

	/// <summary>
	/// With only a bucket segment a bucket is created and its returned id cached; otherwise
	/// UploadFile runs for name with a trailing slash added, under the resolved id.
	/// </summary>
	public void SetEncoding(string path)
	{
		TextBuffer bucket = new TextBuffer();
		TextBuffer name = new TextBuffer();
		path = this.NormalizePath(path);
		TransferBase.SplitPath(path, bucket, name, true);
		if (name.GetLength() == 0)
		{
			string bucketId = CreateBucket(bucket.GetText(), "");
			CacheBucket(bucket.GetText(), bucketId);
			return;
		}

		if (!name.EndsWith("/"))
		{
			name.Add("/");
		}

		this.ResolveBucketId(bucket.GetText(), bucket);
		UploadFile(bucket.GetText(), name.GetText());
	}

	public void SetRawHeaders(string path)
	{
		TextBuffer bucket = new TextBuffer();
		TextBuffer name = new TextBuffer();
		path = this.NormalizePath(path);
		TransferBase.SplitPath(path, bucket, name, true);
		this.ResolveBucketId(bucket.GetText(), bucket);
		// With only a bucket segment, every version is listed page by page and removed from last
		// to first, then the bucket is deleted and dropped from the cache.
		if (name.GetLength() == 0)
		{
			do
			{
				ListFileVersions2(bucket.GetText());
			} while (((SecurityProvider)this).GetLength(GetNextFileName()) > 0);
			BookRecord version = null;
			for (int i = this.GetFiles().GetCount() - 1; i >= 0; i--)
			{
				version = (BookRecord)this.GetFiles().Get(i);
				// Versions whose Summary() is "start" go through CancelLargeFile; all others
				// through DeleteFileVersion, both keyed by Genre().
				if (((SecurityProvider)this).CompareOrdinal("start", version.Summary()) == 0)
				{
					this.CancelLargeFile(version.Genre());
				}
				else
				{
					this.DeleteFileVersion(version.Genre());
				}
			}

			DeleteBucket(bucket.GetText());
			// bucket holds the id after the resolve above, which is what ForgetBucket matches on.
			ForgetBucket(bucket.GetText());
			return;
		}

		if (!name.EndsWith("/"))
		{
			name.Add("/");
		}

		CompareIgnoreCase(bucket.GetText(), name.GetText());
	}

	public void CreateEntry(string path, bool overwrite)
	{
		TextBuffer bucket = new TextBuffer();
		TextBuffer name = new TextBuffer();
		path = this.NormalizePath(path);
		TransferBase.SplitPath(path, bucket, name, true);
		// Unless overwrite is set, an existing name throws AlreadyExistsError before any id
		// lookup; the check uses the bucket name, not its id.
		if (!overwrite && FileExists(bucket.GetText(), name.GetText()))
		{
			throw new PgpException(AlreadyExistsError, "Item with the same name already exists.");
		}

		this.ResolveBucketId(bucket.GetText(), bucket);
		UploadFile(bucket.GetText(), name.GetText());
	}
}
}
