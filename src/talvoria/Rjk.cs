/*
 * Bind pair: H is matched against in-stream indices, f against out-stream indices.
 */
namespace talvoria
{
	internal sealed class Rjk
	{
		internal int H;
		internal int f;

		public Rjk()
		{
		}
	}
}
