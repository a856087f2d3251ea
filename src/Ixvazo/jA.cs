namespace Ixvazo
{
	/// <summary>
	/// Ed448 affine table point (a, W).
	/// </summary>
	internal sealed class jA
	{
		public EdFieldVector a = new EdFieldVector();

		public EdFieldVector W = new EdFieldVector();

		public jA()
		{
		}
	}
}
