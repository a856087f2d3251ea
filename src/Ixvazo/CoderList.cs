using System.Collections.Generic;

namespace Ixvazo
{
	/// <summary>
	/// Ordered list of the coders of a folder.
	/// </summary>
	internal sealed class CoderList
	{
		private List<CoderInfo> items = new List<CoderInfo>();

		internal int GetCount()
		{
			return items.Count;
		}

		internal void Clear()
		{
			items.Clear();
		}

		internal void Add(CoderInfo item)
		{
			items.Add(item);
		}

		internal CoderInfo Get(int index)
		{
			return items[index];
		}
	}
}
