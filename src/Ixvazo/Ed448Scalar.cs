namespace Ixvazo
{
	/// <summary>
	/// Ed448 point buffered for repeated additions: the triple w and the extra coordinate buf.
	/// </summary>
	internal sealed class Ed448Scalar
	{
		public TriplePoint w = new TriplePoint();

		public EdFieldVector buf = new EdFieldVector();

		public Ed448Scalar()
		{
		}
	}
}
