using System.Collections.Generic;

namespace Ixvazo
{
	/// <summary>
	/// Ordered list of the file entries of an archive.
	/// </summary>
	internal sealed class FileItemList
	{
		private List<FileEntryState> items = new List<FileEntryState>();

		internal int ElementCount()
		{
			return items.Count;
		}

		internal void Clear()
		{
			items.Clear();
		}

		internal void Add(FileEntryState item)
		{
			items.Add(item);
		}

		internal FileEntryState Get(int index)
		{
			return items[index];
		}
		internal FileEntryState GetItem(int index) { return Get(index); }
		internal int GetCount() { return ElementCount(); }
	}
}
