using System;
using System.Collections;

namespace Ixvazo
{
	/// <summary>
	/// Walks the elements of a list once. Without a list, HasMoreElements is false and
	/// NextElement throws.
	/// </summary>
	internal class TokenEnumerator
	{
		private int index;
		private ArrayList items;

		internal TokenEnumerator()
		{
			index = 0;
			items = null;
		}

		internal TokenEnumerator(ArrayList list)
		{
			index = 0;
			items = list;
		}

		public virtual object NextElement()
		{
			if (items == null || index >= items.Count)
			{
				throw new InvalidOperationException("No more elements.");
			}
			return items[index++];
		}

		public virtual bool HasMoreElements()
		{
			return items != null && index < items.Count;
		}
	}
}
