using System.Collections.Generic;

namespace Ixvazo
{
	/// <summary>
	/// Ordered list of the folders of an archive.
	/// </summary>
	internal sealed class FolderList
	{
		private List<Folder> items = new List<Folder>();

		internal int GetCount()
		{
			return items.Count;
		}

		internal void Clear()
		{
			items.Clear();
		}

		internal void Add(Folder item)
		{
			items.Add(item);
		}

		internal Folder Get(int index)
		{
			return items[index];
		}
	}
}
