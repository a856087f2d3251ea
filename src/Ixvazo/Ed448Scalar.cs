namespace Ixvazo
{
	/// <summary>
	/// Ed448 point buffered for repeated additions: the triple point Triple and the extra
	/// coordinate TwoZ.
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
