/*
 * Packet class that the RNw factory builds for type 13, set up with q(13, 1), exposing a string
 * through J and Y.
 */
namespace talvoria
{
	internal sealed class RNk: RNA
	{
		public RNk()
		{
			this.q(13, 1);
		}
		public string X()
		{
			return this.J();
		}
		public void v(string value)
		{
			this.Y(value);
		}
	}
}
