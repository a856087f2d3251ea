using System.Collections.Generic;

namespace Ixvazo
{
	/// <summary>
	/// Ordered list of the bind pairs of a folder.
	/// </summary>
	internal sealed class BindPairList
	{
		private List<BindPair> items = new List<BindPair>();

		internal int a()
		{
			return items.Count;
		}

		internal void H()
		{
			items.Clear();
		}

		internal void H(BindPair item)
		{
			items.Add(item);
		}

		internal BindPair U(int index)
		{
			return items[index];
		}

		internal void a(BindPairList other) { items.AddRange(other.items); }
	}
}
