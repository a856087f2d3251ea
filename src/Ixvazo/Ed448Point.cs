namespace Ixvazo
{
	/// <summary>
	/// Ed448 point in projective coordinates: y = X, D = Y, i = Z, and g, p the two factors of T.
	/// </summary>
	internal sealed class Ed448Point
	{
		public EdFieldVector X = new EdFieldVector();

		public EdFieldVector Y = new EdFieldVector();

		public EdFieldVector Z = new EdFieldVector();

		public EdFieldVector Ta = new EdFieldVector();

		public EdFieldVector Tb = new EdFieldVector();

		public Ed448Point()
		{
		}
	}
}
