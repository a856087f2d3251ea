namespace Ixvazo
{
	/// <summary>
	/// Ed448 point precomputed as the triple (l, q, y) used by the addition formulas.
	/// </summary>
	internal sealed class TriplePoint
	{
		public EdFieldVector l = new EdFieldVector();

		public EdFieldVector q = new EdFieldVector();

		public EdFieldVector y = new EdFieldVector();

		public TriplePoint()
		{
		}
	}
}
