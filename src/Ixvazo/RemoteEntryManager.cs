/*
 * Maps slash paths to entry ids on the API client it extends, using a cache of paths and ids
 * seeded with root "/" as id "d:0". ResolveEntryId resolves an unknown path by first resolving its
 * parent, then paging through the parent's children and caching each one until the name matches.
 * The public methods resolve an id this way, issue the matching delete, download, list, create or
 * update request, and then add or drop cache entries so later lookups follow the change. Deleting
 * is raised only while SetThreadCulture resolves its path, letting the listing sink drop those
 * lookup pages.
 */
using System;
using System.Runtime.CompilerServices;
namespace Ixvazo
{
internal sealed class RemoteEntryManager : BoxApiClient
{
	public bool Deleting;

	/// <summary>
	/// Parallel to entryPaths: index i of each list belongs to the same entry, and both are pushed
	/// and discarded together.
	/// </summary>
	private ValueStack entryIds = new ValueStack();

	private ValueStack entryPaths = new ValueStack();

	public RemoteEntryManager(object owner, object context) : base(owner, context)
	{
		Deleting = false;
	}

	/// <summary>
	/// Reseeds the cache with only "/" mapped to "d:0", which ends the parent recursion in
	/// ResolveEntryId.
	/// </summary>
	private void ResetCache()
	{
		entryPaths.Clear();
		entryIds.Clear();
		entryPaths.PushString("/");
		entryIds.PushString("d:0");
	}

	/// <summary>
	/// The first id cached for a path wins; later ones are ignored.
	/// </summary>
	private void CacheEntry(string path, string id)
	{
		if (entryPaths.IndexOf(path) < 0)
		{
			entryPaths.PushString(path);
			entryIds.PushString(id);
		}
	}

	/// <summary>
	/// With withChildren, every cached path starting with path is removed, path itself included;
	/// without it only the exact path goes.
	/// </summary>
	private void RemoveCachedEntry(string path, bool withChildren)
	{
		TextBuffer cachedPath;
		int i;
		if (withChildren)
		{
			cachedPath = new TextBuffer();
			for (i = 0; i < entryPaths.Count(); i++)
			{
				cachedPath.SetText(entryPaths.ItemAsText(i));
				if (cachedPath.StartsWith(path))
				{
					entryPaths.Discard(i);
					entryIds.Discard(i);
					// Stepping i back re-checks the slot the next item slid into after the
					// discard.
					i--;
				}
			}

			return;
		}

		int index = entryPaths.IndexOf(path);
		if (index > -1)
		{
			entryPaths.Discard(index);
			entryIds.Discard(index);
		}
	}

	/// <summary>
	/// An empty path means the root. A miss leaves id untouched, so callers pass an empty buffer
	/// and test its length.
	/// </summary>
	private void LookupCachedId(string path, TextBuffer id)
	{
		if (((SecurityProvider)this).GetLength(path) == 0)
		{
			path = "/";
		}

		int index = entryPaths.IndexOf(path);
		if (index > -1)
		{
			id.SetText(entryIds.ItemAsText(index));
		}
	}

	/// <summary>
	/// Each child is cached as parent + "/" + its name, and the lookup succeeds when that text
	/// equals path; an unmatched name throws 604 with id cleared. Only the root entry ends the
	/// recursion, so every cached ancestor shortens it.
	/// </summary>
	private void ResolveEntryId(string path, TextBuffer id, bool resetCache)
	{
		if (resetCache || (entryPaths.Count() == 0))
		{
			ResetCache();
		}

		LookupCachedId(path, id);
		if (id.GetLength() == 0)
		{
			TextBuffer parent = new TextBuffer();
			TextBuffer name = new TextBuffer();
			TextBuffer candidate = new TextBuffer();
			TransferBase.SplitPath(path, parent, name, false);
			this.ResolveEntryId(parent.GetText(), id, false);
			if (id.GetLength() > 0)
			{
				bool found = false;
				do
				{
					ListResources(id.GetText());
					for (int i = 0; i < GetPostDataAfterNegotiate().GetCount(); i++)
					{
						ContactRecord entry = (ContactRecord)GetPostDataAfterNegotiate().Get(i);
						candidate.SetText(parent.GetText());
						candidate.Append('/');
						candidate.Add(entry.GetFax());
						// Every child seen is cached, not only the match, so later lookups of
						// siblings are hits.
						CacheEntry(candidate.GetText(), entry.GetZip());
						if (candidate.Equal(path))
						{
							id.SetText(entry.GetZip());
							found = true;
							break;
						}
					}
				} while (!found && ((SecurityProvider)this).GetLength(this.UpdateDelayClock()) > 0);
				// A match on an early page leaves the marker set; it is cleared so the next
				// listing of another folder starts at its first page.
				SetRangeSpec("");
				if (!found)
				{
					id.Clear();
					TextBuffer message = new TextBuffer();
					message.SetText("File not found: ");
					message.Add(path);
					throw new PgpException(604, message.GetText());
				}
			}
		}
	}

	/// <summary>
	/// Deletes the resolved resource and drops only the exact path from the cache, unlike
	/// ParseIntLenient, which drops children too.
	/// </summary>
	public void SetEncoding(string path)
	{
		TextBuffer id = new TextBuffer();
		this.ResolveEntryId(path, id, false);
		if (id.GetLength() > 0)
		{
			DeleteResource(id.GetText());
			this.RemoveCachedEntry(path, false);
		}
	}

	/// <summary>
	/// A missing path throws 604 from the resolve before DownloadFile is reached.
	/// </summary>
	public void PurgeEntry(string path)
	{
		TextBuffer id = new TextBuffer();
		this.ResolveEntryId(path, id, false);
		if (id.GetLength() > 0)
		{
			DownloadFile(id.GetText());
		}
	}

	public bool EntryExists(string path)
	{
		TextBuffer id = new TextBuffer();
		try
		{
			this.ResolveEntryId(path, id, false);
		}
		catch (PgpException ex)
		{
			// A failed resolve counts as absent only when the last status line carries 404 or 200;
			// an empty status line or any other code rethrows.
			if ((((SecurityProvider)this).GetLength(GetStatusLine()) == 0) || ((((SecurityProvider)this).CompareOrdinal(GetStatusCode(GetStatusLine()), "404") != 0) && (((SecurityProvider)this).CompareOrdinal(GetStatusCode(GetStatusLine()), "200") != 0)))
			{
				throw ex;
			}
		}

		return id.GetLength() > 0;
	}

	/// <summary>
	/// Resolves the path with Deleting raised, then lists every page of its children until
	/// UpdateDelayClock returns empty.
	/// </summary>
	public void SetThreadCulture(string path)
	{
		TextBuffer id = new TextBuffer();
		try
		{
			Deleting = true;
			this.ResolveEntryId(path, id, false);
		}
		finally
		{
			Deleting = false;
		}

		if (id.GetLength() > 0)
		{
			do
			{
				ListResources(id.GetText());
			} while (((SecurityProvider)this).GetLength(this.UpdateDelayClock()) > 0);
		}
	}

	public void CopyEntryTo(string path, string destination)
	{
		TextBuffer id = new TextBuffer();
		this.ResolveEntryId(path, id, false);
		if (id.GetLength() > 0)
		{
			string response;
			ContactRecord entry = new ContactRecord();
			TextBuffer copiedPath = new TextBuffer();
			// CreateFolder gets destination and the resolved id; its response is parsed into a
			// record whose name and id are then cached.
			response = CreateFolder(destination, id.GetText());
			this.FetchResource(response, entry);
			copiedPath.SetText(path);
			copiedPath.Append('/');
			copiedPath.Add(entry.GetFax());
			CacheEntry(copiedPath.GetText(), entry.GetZip());
		}
	}

	/// <summary>
	/// Deletes the resource and drops path together with every cached path beneath it.
	/// </summary>
	public void ParseIntLenient(string path)
	{
		TextBuffer id = new TextBuffer();
		this.ResolveEntryId(path, id, false);
		if (id.GetLength() > 0)
		{
			DeleteResource(id.GetText());
			this.RemoveCachedEntry(path, true);
		}
	}

	public void SetEntryTime(string path, string newName)
	{
		TextBuffer id = new TextBuffer();
		this.ResolveEntryId(path, id, false);
		if (id.GetLength() > 0)
		{
			// Fetches the record, replaces its name with newName and sends it as the update body.
			ContactRecord entry = new ContactRecord();
			TextBuffer parent = new TextBuffer();
			TextBuffer name = new TextBuffer();
			this.FetchResource(id.GetText(), entry);
			entry.SetFax(newName);
			// The post list is cleared first so the update carries only this record.
			GetPostDataAfterNegotiate().Clear();
			GetPostDataAfterNegotiate().Add((object)entry);
			UpdateResource(entry.GetZip());
			// The old path and its cached children are dropped; parent plus the new name is
			// cached under the same id.
			this.RemoveCachedEntry(path, true);
			TransferBase.SplitPath(path, parent, name, false);
			parent.Append('/');
			parent.Add(entry.GetFax());
			CacheEntry(parent.GetText(), entry.GetZip());
		}
	}

	public void SetEntryValue(string path, string name)
	{
		TextBuffer id = new TextBuffer();
		this.ResolveEntryId(path, id, false);
		if (id.GetLength() > 0)
		{
			string newId;
			TextBuffer newPath = new TextBuffer();
			// CompareIgnoreCase gets the new name and the resolved id and returns the id cached
			// for path + "/" + name.
			newId = CompareIgnoreCase(name, id.GetText());
			newPath.SetText(path);
			newPath.Add("/");
			newPath.Add(name);
			CacheEntry(newPath.GetText(), newId);
		}
	}

	public void ClearFolderEntries(string path)
	{
		TextBuffer id = new TextBuffer();
		this.ResolveEntryId(path, id, false);
		if (id.GetLength() > 0)
		{
			// Refetches the record and sends it back unchanged as the only item of the update.
			ContactRecord entry = new ContactRecord();
			this.FetchResource(id.GetText(), entry);
			GetPostDataAfterNegotiate().Clear();
			GetPostDataAfterNegotiate().Add((object)entry);
			UpdateResource(id.GetText());
		}
	}
}
}
