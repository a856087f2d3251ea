using System.Collections.Generic;

namespace Ixvazo
{
	/// <summary>
	/// Stack of ints. Pop and Peek on an empty stack throw.
	/// </summary>
	internal sealed class IntStack
	{
		private List<int> items = new List<int>();

		internal void Push(int value)
		{
			items.Add(value);
		}

		internal int Pop()
		{
			int value = Peek();
			items.RemoveAt(items.Count - 1);
			return value;
		}

		internal int Peek()
		{
			if (items.Count == 0)
			{
				throw new System.InvalidOperationException();
			}
			return items[items.Count - 1];
		}

		internal int Count()
		{
			return items.Count;
		}

		internal void Reset()
		{
			items.Clear();
		}
	}
}
