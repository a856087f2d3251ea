using System;
using System.Collections;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using nsoftware.Sys.Internal.Public;

namespace Ixvazo
{
	/// <summary>
	/// One network adapter as read from either IP helper list. Addresses are empty strings when the
	/// adapter has none of that family.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class AdapterInfo
	{
		internal int Index;
		internal string Name = "";
		internal string Description = "";
		internal string IpAddress = "";
		internal string IpV6Address = "";
		internal string DadState = "";
		internal string OperStatus = "";
	}

	/// <summary>
	/// The network parameters of the host, as filled by IpHelperMethods.GetNetworkParameters.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class NetworkParameters
	{
		internal string hostName;
		internal string domainName;
		internal int nodeType;
		internal string dnsServer;
		internal string otherDNSServers;
		internal string scopeId;
		internal bool routingEnabled;
		internal bool proxyEnabled;
		internal bool dnsEnabled;
	}

	/// <summary>
	/// The IP_ADAPTER_INFO structure. The parameterless constructor fills the whole list through
	/// GetAdaptersInfo; Next wraps pointers into that same buffer.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class LegacyAdapterInfo : ListFileVersions
	{
		internal static int NextOffset = 0;
		internal static int ComboIndexOffset = NextOffset + PTR_SIZE;
		internal static int AdapterNameOffset = ComboIndexOffset + 4;
		internal static int DescriptionOffset = AdapterNameOffset + 256 + 4;
		internal static int AddressLengthOffset = DescriptionOffset + 128 + 4;
		internal static int AddressOffset = AddressLengthOffset + 4;
		internal static int IndexOffset = AddressOffset + 8;
		internal static int TypeOffset = IndexOffset + 4;
		internal static int DhcpEnabledOffset = TypeOffset + 4;
		// The pointer that follows is aligned to the pointer width.
		internal static int CurrentIpAddressOffset = (DhcpEnabledOffset + 4 + PTR_SIZE - 1) / PTR_SIZE * PTR_SIZE;
		internal static int IpAddressListOffset = CurrentIpAddressOffset + PTR_SIZE;
		internal static int GatewayListOffset = IpAddressListOffset + ReadCreatedId.BlockSize;
		internal static int DhcpServerOffset = GatewayListOffset + ReadCreatedId.BlockSize;
		internal static int HaveWinsOffset = DhcpServerOffset + ReadCreatedId.BlockSize;
		internal static int PrimaryWinsServerOffset = (HaveWinsOffset + 4 + PTR_SIZE - 1) / PTR_SIZE * PTR_SIZE;
		internal static int SecondaryWinsServerOffset = PrimaryWinsServerOffset + ReadCreatedId.BlockSize;
		internal static int LeaseObtainedOffset = SecondaryWinsServerOffset + ReadCreatedId.BlockSize;
		internal static int StructSize = LeaseObtainedOffset + 8 + 8;

		protected override int Size
		{
			get { return StructSize; }
		}

		internal LegacyAdapterInfo()
		{
			int length = StructSize;
			int ret = IpHelperMethods.GetAdaptersInfo(p, ref length);
			// Same grow-and-retry pattern as AdapterAddresses.
			if (ret == 111)
			{
				ReAlloc(length);
				ret = IpHelperMethods.GetAdaptersInfo(p, ref length);
			}
			if (ret != 0)
				throw new CSystemException(ret);
		}

		internal LegacyAdapterInfo(bool owned, IntPtr ptr) : base(false, ptr)
		{
		}

		internal LegacyAdapterInfo Next
		{
			get
			{
				IntPtr next = ReadIntPtr(NextOffset);
				return next == IntPtr.Zero ? null : new LegacyAdapterInfo(false, next);
			}
		}
		internal string AdapterName
		{
			get { return ReadCString(AdapterNameOffset, DescriptionOffset - AdapterNameOffset, true); }
		}
		internal string Description
		{
			get { return ReadCString(DescriptionOffset, AddressLengthOffset - DescriptionOffset, true); }
		}
		internal int Index
		{
			get { return ReadInt32(IndexOffset); }
		}
		internal ReadCreatedId IpAddressList
		{
			get { return ReadBlob(IpAddressListOffset); }
		}
	}

	internal sealed partial class AdapterInfoConverter
	{
		private static AdapterInfo ConvertLegacy(LegacyAdapterInfo a)
		{
			AdapterInfo info = new AdapterInfo();
			info.Index = a.Index;
			info.Name = a.AdapterName;
			info.Description = a.Description;
			ReadCreatedId ip = a.IpAddressList;
			if (ip != null && ip.IpAddress != null)
				info.IpAddress = ip.IpAddress.Value;
			return info;
		}

		/// <summary>
		/// The first IPv4 and the first IPv6 unicast address are taken. DadState is that of the IPv4
		/// address.
		/// </summary>
		private static AdapterInfo ConvertAddresses(AdapterAddresses a)
		{
			AdapterInfo info = new AdapterInfo();
			info.Index = a.IfIndex != 0 ? a.IfIndex : a.Ipv6IfIndex;
			info.Name = a.AdapterName;
			info.Description = a.Description;
			info.OperStatus = OperStatusName(a.OperStatus);
			for (UnicastAddress u = a.FirstUnicastAddress; u != null; u = u.Next)
			{
				IPAddress ip = u.Address;
				if (ip == null)
					continue;
				if (ip.AddressFamily == AddressFamily.InterNetwork && info.IpAddress.Length == 0)
				{
					info.IpAddress = ip.ToString();
					info.DadState = DadStateName(u.DadState);
				}
				else if (ip.AddressFamily == AddressFamily.InterNetworkV6 && info.IpV6Address.Length == 0)
					info.IpV6Address = ip.ToString();
			}
			return info;
		}
	}

	internal sealed partial class IpHelperMethods
	{
		/// <summary>
		/// Adds an AdapterInfo for every adapter of the host to adapters, read through GetAdaptersInfo
		/// when legacy is true and through GetAdaptersAddresses otherwise.
		/// </summary>
		internal static void AdapterEnum(ArrayList adapters, bool legacy)
		{
			if (legacy)
			{
				LegacyAdapterInfo first = new LegacyAdapterInfo();
				try
				{
					for (LegacyAdapterInfo a = first; a != null; a = a.Next)
						adapters.Add(AdapterInfoConverter.GetAdapterInfo(a));
				}
				finally
				{
					first.Dispose();
				}
			}
			else
			{
				AdapterAddresses first = new AdapterAddresses();
				try
				{
					for (AdapterAddresses a = first; a != null; a = a.Next)
						adapters.Add(AdapterInfoConverter.GetAdapterInfo(a));
				}
				finally
				{
					first.Dispose();
				}
			}
		}
	}
}
