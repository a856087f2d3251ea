using System.Collections.Generic;

namespace Ixvazo
{
	/// <summary>
	/// Ordered list of the folders of an archive.
	/// </summary>
	internal sealed class FolderList
	{
		private List<Folder> items = new List<Folder>();

		internal int a()
		{
			return items.Count;
		}

		internal void H()
		{
			items.Clear();
		}

		internal void H(Folder item)
		{
			items.Add(item);
		}

		internal Folder Q(int index)
		{
			return items[index];
		}
	}
}
