using System.Collections.Generic;

namespace Ixvazo
{
	/// <summary>
	/// Ordered list of flags.
	/// </summary>
	internal sealed class BoolList
	{
		private List<bool> items = new List<bool>();

		internal int GetCount()
		{
			return items.Count;
		}

		internal void Clear()
		{
			items.Clear();
		}

		internal void Add(bool item)
		{
			items.Add(item);
		}

		/// <summary>Whether the list is empty.</summary>
		internal bool IsEmpty()
		{
			return items.Count == 0;
		}

		internal bool Get(int index)
		{
			return items[index];
		}

		internal void Set(int index, bool value)
		{
			items[index] = value;
		}
	}
}
