/*
 * Packet class that the RNw factory builds for type 17; it only sets that type through U.
 */
namespace talvoria
{
	internal sealed class RNf: RNT
	{
		public RNf()
		{
			this.U(17);
		}
	}
}
