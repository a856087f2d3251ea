namespace Ixvazo
{
	/// <summary>
	/// Ed448 affine point (e, P).
	/// </summary>
	internal sealed class jD
	{
		public EdFieldVector X = new EdFieldVector();

		public EdFieldVector Y = new EdFieldVector();

		public jD()
		{
		}
	}
}
