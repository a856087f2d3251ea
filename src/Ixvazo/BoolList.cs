using System.Collections.Generic;

namespace Ixvazo
{
	/// <summary>
	/// Ordered list of flags.
	/// </summary>
	internal sealed class BoolList
	{
		private List<bool> items = new List<bool>();

		internal int a()
		{
			return items.Count;
		}

		internal void H()
		{
			items.Clear();
		}

		internal void H(bool item)
		{
			items.Add(item);
		}

		/// <summary>Whether the list is empty.</summary>
		internal bool D()
		{
			return items.Count == 0;
		}

		internal bool w(int index)
		{
			return items[index];
		}

		internal void H(int index, bool value)
		{
			items[index] = value;
		}
	}
}
