/*
 * Packet class that the RNw factory builds for type 19; its constructor passes 19 and 4 to the
 * inherited q.
 */
namespace talvoria
{
	internal sealed class RNN: RNA
	{
		public RNN()
		{
			this.q(19, 4);
		}
	}
}
