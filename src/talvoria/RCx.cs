/*
 * Turns host strings into IPAddress values. In U(), a null or empty host resolves through DNS to
 * the first address of the local machine. Any other host must be a literal IP address, or RCV is
 * thrown.
 */
using System.Net;
namespace talvoria{
internal sealed class RCx
{

	internal static byte[] lcj;
	internal static IPAddress U(string host)
	{
		if(host==null||host.Length==0)
		{
			host=Dns.GetHostName();
			return Dns.GetHostAddresses(host)[0];
		}
		return Parse(host, false);
	}
	/// <summary>
	/// Unlike U(), an empty host raises RCV instead of resolving the local machine.
	/// </summary>
	internal static IPAddress T(string host)
	{
		if(host.Length==0)
		{
			throw (new RCV());
		}
		return Parse(host,false);
	}
	private static IPAddress Parse(string host,bool lookup)
	{
		if(IPAddress.TryParse(host,out IPAddress address))
		{
			return address;
		}
		else
		{
			throw (new RCV());
		}
	}
	internal static IPAddress T()
	{
		return U("");
	}
	internal static byte[] p(IPAddress address)
	{
		return address.GetAddressBytes();
	}
}
}
