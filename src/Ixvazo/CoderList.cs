using System.Collections.Generic;

namespace Ixvazo
{
	/// <summary>
	/// Ordered list of the coders of a folder.
	/// </summary>
	internal sealed class CoderList
	{
		private List<CoderInfo> items = new List<CoderInfo>();

		internal int a()
		{
			return items.Count;
		}

		internal void H()
		{
			items.Clear();
		}

		internal void H(CoderInfo item)
		{
			items.Add(item);
		}

		internal CoderInfo a(int index)
		{
			return items[index];
		}
	}
}
