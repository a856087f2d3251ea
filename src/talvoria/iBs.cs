/*
 * Implements both iPP t overloads as empty methods that discard every notification.
 */
namespace talvoria
{


	internal sealed class iBs : iPP
	{
		public void t(string message)
		{
		}

		public void t(byte[] data, string first, string second, string third, bool[] flags)
		{
		}
	}

}
