using System.Collections.Generic;

namespace Ixvazo
{
	/// <summary>
	/// Ordered list of the bind pairs of a folder.
	/// </summary>
	internal sealed class BindPairList
	{
		private List<BindPair> items = new List<BindPair>();

		internal int GetCount()
		{
			return items.Count;
		}

		internal void Clear()
		{
			items.Clear();
		}

		internal void AddItem(BindPair item)
		{
			items.Add(item);
		}

		internal BindPair Get(int index)
		{
			return items[index];
		}

		internal void AddRange(BindPairList other) { items.AddRange(other.items); }
	}
}
