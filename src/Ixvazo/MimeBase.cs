namespace Ixvazo
{
	/// <summary>
	/// Root of the MIME part classes. MimePart keeps its own state, so this base holds none.
	/// </summary>
	internal abstract class MimeBase
	{
		protected MimeBase()
		{
		}
	}
}
