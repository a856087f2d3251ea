namespace Ixvazo
{
	/// <summary>
	/// Root of a component wrapper. The wrapper keeps its own core and listener, so this base holds
	/// no state of its own.
	/// </summary>
	internal abstract class EdiBase
	{
		protected EdiBase()
		{
		}
	}
}
