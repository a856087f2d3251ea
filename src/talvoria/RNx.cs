/*
 * Packet class that the RNw factory builds for type 12; its constructor passes 12 and 4 to the
 * inherited q.
 */
namespace talvoria
{
	internal sealed class RNx: RNA
	{
		public RNx()
		{
			this.q(12, 4);
		}
	}
}
