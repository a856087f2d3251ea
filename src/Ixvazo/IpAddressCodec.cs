using System;
using System.Net;

namespace Ixvazo
{
	/// <summary>
	/// Turns host names and address text into IP addresses and their network-order bytes.
	/// </summary>
	internal static class IpAddressCodec
	{
		/// <summary>
		/// The address written in the text, or else the first address the name resolves to.
		/// </summary>
		internal static IPAddress Resolve(string host)
		{
			IPAddress address;
			if (IPAddress.TryParse(host, out address))
			{
				return address;
			}
			try
			{
				IPAddress[] addresses = Dns.GetHostAddresses(host);
				if (addresses.Length > 0)
				{
					return addresses[0];
				}
			}
			catch (Exception)
			{
			}
			throw new IpAddressException("Unknown host: " + host);
		}

		internal static byte[] GetAddressBytes(IPAddress address)
		{
			return address.GetAddressBytes();
		}

		/// <summary>
		/// The loopback address.
		/// </summary>
		internal static IPAddress GetLoopback()
		{
			return IPAddress.Loopback;
		}
	}

	internal class IpAddressException : Exception
	{
		public IpAddressException(string message) : base(message)
		{
		}
	}
}
