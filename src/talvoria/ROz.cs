/*
 * A fixed-capacity FIFO of ints stored in an array. U appends at the tail, and T(value) removes
 * the head only when it equals the given value. An integer state value sits beside the queue but
 * is not used by any queue method.
 */
using System;

namespace talvoria
{
	sealed class ROz
	{
		int[] items;
		int count;
		int state;

		public ReV jux;

		int capacity = 128;

		internal ROz()
		{
			items = new int [capacity];
		}

		/// <summary>
		/// Returns 0 after storing the value, or 1 when count has reached capacity and the value is
		/// dropped.
		/// </summary>
		public int U(int value)
		{
			if (count < capacity)
			{
				items[count] = value;
				count ++;
				return 0;
			}
			return 1;
		}

		public int T(int value)
		{
			// Removing the head moves every later item down one slot. With items 5,7,9 and value
			// 5, the result is 7,9 and count 2.
			if (count > 0 && items[0] == value)
			{
				for (int i = 1; i < count; i ++)
				{
					items[i - 1] = items[i];
				}
				count --;
				return 0;
			}
			return 1;
		}

		internal int s()
		{
			if (count <= 0)
			{
				// -1 signals an empty queue, so a stored -1 cannot be told apart from empty.
				return - 1;
			}
			return items[0];
		}

		internal bool R()
		{
			return count == capacity;
		}

		internal int T()
		{
			return count;
		}

		internal int f()
		{
			return state;
		}

		internal int p(int value)
		{
			state = value;
			return 0;
		}

		internal int v(int value)
		{
			capacity = value;
			// The array only ever grows, so lowering capacity leaves the extra slots allocated.
			if (value > items.Length)
			{
				Array.Resize(ref items, value);
			}
			return 0;
		}
		internal int w()
		{
			return capacity;
		}
	}
}
