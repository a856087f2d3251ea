namespace Ixvazo
{
	/// <summary>
	/// Ed448 point in extended coordinates: h = X, E = Y, N = Z, and y, K the two factors of T = X*Y/Z.
	/// </summary>
	internal sealed class Ed448Field
	{
		public EdFieldVector h = new EdFieldVector();

		public EdFieldVector E = new EdFieldVector();

		public EdFieldVector N = new EdFieldVector();

		public EdFieldVector y = new EdFieldVector();

		public EdFieldVector K = new EdFieldVector();

		public Ed448Field()
		{
		}
	}
}
