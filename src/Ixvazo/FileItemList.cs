using System.Collections.Generic;

namespace Ixvazo
{
	/// <summary>
	/// Ordered list of the file entries of an archive.
	/// </summary>
	internal sealed class FileItemList
	{
		private List<FileEntryState> items = new List<FileEntryState>();

		internal int a()
		{
			return items.Count;
		}

		internal void H()
		{
			items.Clear();
		}

		internal void H(FileEntryState item)
		{
			items.Add(item);
		}

		internal FileEntryState w(int index)
		{
			return items[index];
		}
		internal FileEntryState GetItem(int index) { return w(index); }
		internal int GetCount() { return a(); }
	}
}
