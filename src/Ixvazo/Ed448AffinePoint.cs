namespace Ixvazo
{
	/// <summary>
	/// Ed448 affine point (e, P).
	/// </summary>
	internal sealed class Ed448AffinePoint
	{
		public EdFieldVector X = new EdFieldVector();

		public EdFieldVector Y = new EdFieldVector();

		public Ed448AffinePoint()
		{
		}
	}
}
