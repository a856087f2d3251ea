namespace Ixvazo
{
	/// <summary>
	/// Ed448 point buffered for repeated additions: the triple w and the extra coordinate buf.
	/// </summary>
	internal sealed class Ed448Scalar
	{
		public TriplePoint Triple = new TriplePoint();

		public EdFieldVector TwoZ = new EdFieldVector();

		public Ed448Scalar()
		{
		}
	}
}
