/*
 * Pack stream record: stream offset T, length J and digest G.
 */
namespace talvoria
{
	internal sealed class Rjm
	{
		internal long T;
		internal long J;
		internal int G;

		public Rjm()
		{
		}
	}
}
