using System.Collections.Generic;

namespace Ixvazo
{
	/// <summary>
	/// Ordered list of 64-bit sizes and times.
	/// </summary>
	internal sealed class UInt64List
	{
		private List<long> items = new List<long>();

		internal int GetCount()
		{
			return items.Count;
		}

		internal void Clear()
		{
			items.Clear();
		}

		internal void Add(long item)
		{
			items.Add(item);
		}

		/// <summary>Whether the list is empty.</summary>
		internal bool IsEmpty()
		{
			return items.Count == 0;
		}

		internal long Get(int index)
		{
			return items[index];
		}

		/// <summary>Replaces the content with a copy of the other list.</summary>
		internal void CopyFrom(UInt64List other)
		{
			items = new List<long>(other.items);
		}
	}
}
