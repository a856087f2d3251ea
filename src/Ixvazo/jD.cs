namespace Ixvazo
{
	/// <summary>
	/// Ed448 affine point (e, P).
	/// </summary>
	internal sealed class jD
	{
		public EdFieldVector e = new EdFieldVector();

		public EdFieldVector P = new EdFieldVector();

		public jD()
		{
		}
	}
}
