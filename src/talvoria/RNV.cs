/*
 * Packet class that the RNw factory builds for type 10; it only sets that type through U.
 */
namespace talvoria
{
	internal sealed class RNV: RNT
	{
		public RNV()
		{
			this.U(10);
		}
	}
}
