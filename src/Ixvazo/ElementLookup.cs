namespace Ixvazo
{
	/// <summary>
	/// Something whose elements can be looked up by name, such as a segment; the validation rules
	/// ask it whether an element is present.
	/// </summary>
	internal class ElementLookup : AtomBase
	{
		/// <summary>
		/// True when an element with this name is present and has a value; always false here, as
		/// there are no elements at this level.
		/// </summary>
		public virtual bool uz(string name)
		{
			return false;
		}
	}
}
