namespace Ixvazo
{
	/// <summary>
	/// Ed448 point buffered for repeated additions: the triple w and the extra coordinate buf.
	/// </summary>
	internal sealed class Ed448Scalar
	{
		public jU w = new jU();

		public EdFieldVector buf = new EdFieldVector();

		public Ed448Scalar()
		{
		}
	}
}
