namespace Ixvazo
{
	/// <summary>
	/// Ed448 point in projective coordinates: y = X, D = Y, i = Z, and g, p the two factors of T.
	/// </summary>
	internal sealed class Ed448Point
	{
		public EdFieldVector y = new EdFieldVector();

		public EdFieldVector D = new EdFieldVector();

		public EdFieldVector i = new EdFieldVector();

		public EdFieldVector g = new EdFieldVector();

		public EdFieldVector p = new EdFieldVector();

		public Ed448Point()
		{
		}
	}
}
