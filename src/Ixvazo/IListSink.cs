namespace Ixvazo
{
	using System.Collections.Generic;

	/// <summary>
	/// Base of the typed lists of a folder's coder graph (coders, bindings, streams); each subclass
	/// adds a typed getter over <see cref="l"/>.
	/// </summary>
	internal abstract class IListSink
	{
		protected internal Items l = new Items();

		internal sealed class Items : List<object>
		{
			public object Get(int index)
			{
				return this[index];
			}
		}

		public int GetCount()
		{
			return l.Count;
		}

		public void Clear()
		{
			l.Clear();
		}

		public void AddItem(object item)
		{
			l.Add(item);
		}

		/// <summary>Replaces the item at index; the slot must exist (see D).</summary>
		public void Set(int index, object item)
		{
			l[index] = item;
		}

		/// <summary>Appends every item of the other list.</summary>
		public void AddRange(IListSink other)
		{
			l.AddRange(other.l);
		}

		/// <summary>Sets the count to size, padding with empty slots or cutting off the tail.</summary>
		public void SetCount(int size)
		{
			if (size < l.Count)
			{
				l.RemoveRange(size, l.Count - size);
			}
			while (l.Count < size)
			{
				l.Add(null);
			}
		}

		public void Insert(object item, int index)
		{
			l.Insert(index, item);
		}
	}
}
