using System.Collections.Generic;

namespace Ixvazo
{
	/// <summary>
	/// Ordered list of 64-bit sizes and times.
	/// </summary>
	internal sealed class UInt64List
	{
		private List<long> items = new List<long>();

		internal int a()
		{
			return items.Count;
		}

		internal void H()
		{
			items.Clear();
		}

		internal void H(long item)
		{
			items.Add(item);
		}

		/// <summary>Whether the list is empty.</summary>
		internal bool D()
		{
			return items.Count == 0;
		}

		internal long D(int index)
		{
			return items[index];
		}

		/// <summary>Replaces the content with a copy of the other list.</summary>
		internal void a(UInt64List other)
		{
			items = new List<long>(other.items);
		}
	}
}
