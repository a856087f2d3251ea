namespace Ixvazo
{
	/// <summary>
	/// Root of the cipher wrappers. The wrapper keeps its own core and listener, so this base holds
	/// no state of its own.
	/// </summary>
	internal abstract class CipherBase
	{
		protected CipherBase()
		{
		}
	}
}
