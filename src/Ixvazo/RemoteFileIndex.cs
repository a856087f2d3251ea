/*
 * Resolves slash-separated paths to drive file ids and keeps a cache of path/id pairs in two
 * parallel stacks, where index i of paths matches index i of ids. A lookup missing from the cache
 * resolves the parent first, then lists the parent's children page by page and caches every child
 * it sees. Each public operation resolves its path, calls one base drive operation on the id, and
 * then adds or drops cache entries to match. The resolveMissing flag records that resolution
 * failed because a name was not found.
 */
namespace Ixvazo
{
	internal sealed class RemoteFileIndex : GoogleDriveClient
	{
		private TransferClient4 client;
		/// <summary>
		/// True only while SyncBatch is resolving its path; a finally block resets it to false.
		/// </summary>
		public bool isBatching;
		private ValueStack ids = new ValueStack();
		private ValueStack paths = new ValueStack();
		private bool resolveMissing;

		public RemoteFileIndex(object owner, object context, TransferClient4 transferClient)
			: base(owner, context)
		{
			client = transferClient;
			isBatching = false;
		}

		/// <summary>
		/// Forwards each item to the transfer client's SetLocalFileSpec, and does nothing when no
		/// client was given.
		/// </summary>
		protected internal override void ProcessItem(StringCell item)
		{
			if (client != null)
			{
				client.SetLocalFileSpec(item);
			}
		}

		/// <summary>
		/// Starts the cache over with a single entry that maps "/" to the id fetched for "root".
		/// </summary>
		private void ResetCache()
		{
			ids.Clear();
			paths.Clear();
			FileResource root = new FileResource();
			FetchFileFields("root", "id", root);
			ids.PushString(root.GetId());
			paths.PushString("/");
		}

		/// <summary>
		/// Keeps the first id stored for a path and ignores later additions for the same path, so
		/// the two stacks stay aligned.
		/// </summary>
		private void AddCacheEntry(string path, string id)
		{
			if (paths.IndexOf(path) < 0)
			{
				paths.PushString(path);
				ids.PushString(id);
			}
		}

		/// <summary>
		/// The recursive form drops every cached path starting with the given text; stepping i back
		/// after a Discard re-checks the entry that has shifted into slot i.
		/// </summary>
		private void RemoveCacheEntry(string path, bool recursive)
		{
			if (recursive)
			{
				TextBuffer buffer = new TextBuffer();
				for (int i = 0; i < paths.Count(); i++)
				{
					buffer.SetText(paths.ItemAsText(i));
					if (buffer.StartsWith(path))
					{
						paths.Discard(i);
						ids.Discard(i);
						i--;
					}
				}
				return;
			}
			int index = paths.IndexOf(path);
			if (index > -1)
			{
				paths.Discard(index);
				ids.Discard(index);
			}
		}

		private void LookupCachedId(string path, TextBuffer id)
		{
			// An empty path is looked up as "/", so a parent with no text left after splitting
			// maps to the root entry.
			if (((SecurityProvider)this).GetLength(path) == 0)
			{
				path = "/";
			}
			int index = paths.IndexOf(path);
			if (index > -1)
			{
				id.SetText(ids.ItemAsText(index));
			}
		}

		/// <summary>
		/// Example for "/a/b" on a cold cache: the cache is rebuilt with "/", "/a/b" is missing, so
		/// "/a" is resolved the same way back down to "/". The children of "/a" are then listed and
		/// cached as "/a/" plus each name, and the id whose built path equals "/a/b" is returned.
		/// </summary>
		private void ResolveId(string path, TextBuffer id, bool refresh)
		{
			if (refresh || paths.Count() == 0)
			{
				ResetCache();
			}
			LookupCachedId(path, id);
			if (id.GetLength() == 0)
			{
				TextBuffer parent = new TextBuffer();
				TextBuffer name = new TextBuffer();
				TextBuffer childPath = new TextBuffer();
				TransferBase.SplitPath(path, parent, name, false);
				ResolveId(parent.GetText(), id, false);
				// If the parent gave no id without throwing, id stays empty and no error is raised
				// here.
				if (id.GetLength() > 0)
				{
					TextBuffer query = new TextBuffer();
					// Earlier query clauses are cleared so only this parent's "in parents" filter
					// applies to the listing.
					GetExtraQueryClauses().Clear();
					query.Append('\'');
					query.Add(id.GetText());
					query.Add("' in parents");
					AddExtraQuery("q", query.GetText());
					bool found = false;
					do
					{
						ListFiles();
						for (int i = 0; i < GetResources().GetCount(); i++)
						{
							FileResource item = (FileResource)(GetResources().Get(i));
							childPath.SetText(parent.GetText());
							childPath.Append('/');
							childPath.Add(item.GetName());
							AddCacheEntry(childPath.GetText(), item.GetId());
							if (childPath.Equal(path))
							{
								id.SetText(item.GetId());
								found = true;
								break;
							}
						}
					}
					while (((SecurityProvider)this).GetLength(GetDrivePageToken()) > 0);
					// Sets resolveMissing before throwing 604, so TryResolve can tell a missing
					// name apart from other failures.
					if (!found)
					{
						id.Clear();
						TextBuffer message = new TextBuffer();
						message.SetText("File not found: ");
						message.Add(path);
						resolveMissing = true;
						throw new PgpException(604, message.GetText());
					}
				}
			}
		}

		/// <summary>
		/// Deletes the resolved item and removes only its own cache entry.
		/// </summary>
		public void SyncPath(string path)
		{
			TextBuffer id = new TextBuffer();
			ResolveId(path, id, false);
			if (id.GetLength() > 0)
			{
				DeleteFile(id.GetText());
				RemoveCacheEntry(path, false);
			}
		}

		public void Fetch(string path)
		{
			TextBuffer id = new TextBuffer();
			ResolveId(path, id, false);
			if (id.GetLength() > 0)
			{
				base.CompareOrdinal(id.GetText(), "");
			}
		}

		/// <summary>
		/// Returns false for a missing path but rethrows any PgpException not marked as not-found,
		/// including errors raised while the cache is rebuilt.
		/// </summary>
		public bool TryResolve(string path)
		{
			TextBuffer id = new TextBuffer();
			resolveMissing = false;
			try
			{
				ResolveId(path, id, false);
			}
			catch (PgpException)
			{
				if (!resolveMissing)
				{
					throw;
				}
			}
			return id.GetLength() > 0;
		}

		/// <summary>
		/// Lists every page of the resolved folder's children; the isBatching flag covers only the
		/// resolve step, not this listing.
		/// </summary>
		public void SyncBatch(string path)
		{
			TextBuffer id = new TextBuffer();
			try
			{
				isBatching = true;
				ResolveId(path, id, false);
			}
			finally
			{
				isBatching = false;
			}
			if (id.GetLength() > 0)
			{
				TextBuffer query = new TextBuffer();
				GetExtraQueryClauses().Clear();
				query.Append('\'');
				query.Add(id.GetText());
				query.Add("' in parents");
				AddExtraQuery("q", query.GetText());
				do
				{
					ListFiles();
				}
				while (((SecurityProvider)this).GetLength(GetDrivePageToken()) > 0);
			}
		}

		/// <summary>
		/// Caches the item returned by WriteElement under path joined by "/" with that item's name.
		/// </summary>
		public void Relocate(string path, string destination)
		{
			TextBuffer id = new TextBuffer();
			ResolveId(path, id, false);
			if (id.GetLength() > 0)
			{
				string newId;
				FileResource item = new FileResource();
				TextBuffer childPath = new TextBuffer();
				newId = WriteElement(destination, id.GetText());
				FetchFileFields(newId, "*", item);
				childPath.SetText(path);
				childPath.Append('/');
				childPath.Add(item.GetName());
				AddCacheEntry(childPath.GetText(), item.GetId());
			}
		}

		/// <summary>
		/// Deletes the item and then drops every cached path that starts with this path.
		/// </summary>
		public void PurgePath(string path)
		{
			TextBuffer id = new TextBuffer();
			ResolveId(path, id, false);
			if (id.GetLength() > 0)
			{
				DeleteFile(id.GetText());
				RemoveCacheEntry(path, true);
			}
		}

		/// <summary>
		/// Renames by fetching all fields, setting the new name and sending the item as the only
		/// resource. The old cache key is then replaced by the parent path joined with the item's
		/// name.
		/// </summary>
		public void UploadFile(string path, string newName)
		{
			TextBuffer id = new TextBuffer();
			ResolveId(path, id, false);
			if (id.GetLength() > 0)
			{
				FileResource item = new FileResource();
				TextBuffer parent = new TextBuffer();
				TextBuffer name = new TextBuffer();
				FetchFileFields(id.GetText(), "*", item);
				item.SetName(newName);
				GetResources().Clear();
				GetResources().Add(item);
				RefreshResource(item.GetId());
				RemoveCacheEntry(path, false);
				TransferBase.SplitPath(path, parent, name, false);
				parent.Append('/');
				parent.Add(item.GetName());
				AddCacheEntry(parent.GetText(), item.GetId());
			}
		}

		/// <summary>
		/// Sends a resource whose parent ids are the resolved id, uploads it to destination, and
		/// caches the resulting copy under path joined with its name.
		/// </summary>
		public void ExistsAt(string path, string destination)
		{
			TextBuffer id = new TextBuffer();
			ResolveId(path, id, false);
			if (id.GetLength() > 0)
			{
				string newId;
				FileResource source = new FileResource();
				FileResource copy = new FileResource();
				TextBuffer childPath = new TextBuffer();
				GetResources().Clear();
				source.SetParentIds(id.GetText());
				GetResources().Add(source);
				newId = base.UploadFile(destination, "");
				GetResources().Clear();
				FetchFileFields(newId, "*", copy);
				childPath.SetText(path);
				childPath.Append('/');
				childPath.Add(copy.GetName());
				AddCacheEntry(childPath.GetText(), copy.GetId());
			}
		}
	}
}
