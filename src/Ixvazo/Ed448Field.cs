namespace Ixvazo
{
	/// <summary>
	/// Ed448 point in extended coordinates: h = X, E = Y, N = Z, and y, K the two factors of T = X*Y/Z.
	/// </summary>
	internal sealed class Ed448Field
	{
		public EdFieldVector X = new EdFieldVector();

		public EdFieldVector Y = new EdFieldVector();

		public EdFieldVector Z = new EdFieldVector();

		public EdFieldVector T1 = new EdFieldVector();

		public EdFieldVector T2 = new EdFieldVector();

		public Ed448Field()
		{
		}
	}
}
