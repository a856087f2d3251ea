namespace Ixvazo
{
	/// <summary>
	/// Read side of an ordered list of components; X12ComponentList holds the items.
	/// </summary>
	internal abstract class ComponentList : AtomBase
	{
		public abstract int GetCount();

		public abstract Component2 GetAt(int index);

		internal int H()
		{
			return GetCount();
		}

		internal Component2 N(int index)
		{
			return GetAt(index);
		}
	}
}
