namespace Ixvazo
{
	/// <summary>
	/// Ed448 affine table point (a, W).
	/// </summary>
	internal sealed class Ed448PrecomputedPoint
	{
		public EdFieldVector X = new EdFieldVector();

		public EdFieldVector Y = new EdFieldVector();

		public Ed448PrecomputedPoint()
		{
		}
	}
}
