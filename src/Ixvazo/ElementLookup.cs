namespace Ixvazo
{
	/// <summary>
	/// Something whose elements can be looked up by name, such as a segment; the validation rules
	/// ask it whether an element is present.
	/// </summary>
	internal class ElementLookup : AtomBase
	{
		/// <summary>
		/// True when an element (or component) with this name is present and has a value. Both
		/// names are one operation: uz passes on to HasNonEmptyComponent, which is false here, as
		/// there are no elements at this level.
		/// </summary>
		public virtual bool uz(string name)
		{
			return HasNonEmptyComponent(name);
		}

		public virtual bool HasNonEmptyComponent(string name)
		{
			return false;
		}
	}
}
