/*
 * Gives managed access to Windows IP Helper data held in native memory. Each structure class
 * derives from ListFileVersions, lays out its fields as static byte offsets chained from PTR_SIZE
 * and fixed widths, and reads each field on demand through a typed getter. AdapterAddresses,
 * FixedNetworkInfo and InterfaceInfo fill their own buffers by calling IpHelperMethods entry
 * points, re-allocate and retry once on a given result code, and throw CSystemException on any
 * other nonzero result. Linked records expose Next properties, so callers walk adapter, address
 * and DNS lists by following them. IpHelperMethods then uses these wrappers to release or renew an
 * adapter address, resolve a host's hardware address and read DNS settings.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using nsoftware.Sys.Internal.Public;

namespace Ixvazo
{
  #region Adapter info structures

  /// <summary>
  /// The IP_ADAPTER_ADDRESSES structure.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  internal sealed class AdapterAddresses : ListFileVersions
  {
    /// <summary>
    /// Equals the 130-byte span that the offset chain below reserves between ExtraDataOffset and
    /// ExtraDataEndOffset.
    /// </summary>
    internal const int DefaultBufferSize = 130;

    /// <summary>
    /// Checked once per instance: true only when the OS major version is above 5 and the platform
    /// is not WinCE. Every getter from TransmitLinkSpeed onward returns 0, null or a default value
    /// while this is false, instead of reading past FirstPrefixOffset.
    /// </summary>
    private bool hasExtendedFields = Environment.OSVersion.Version.Major > 5 && !(Environment.OSVersion.Platform == PlatformID.WinCE);

    protected override int Size
    {
      get { return StructSize; }
    }

    /// <summary>
    /// The first GetAdaptersAddresses call gets StructSize as its length. On a 111 result, ReAlloc
    /// grows the buffer to the length value the call wrote back, and the call is made a second
    /// time. Any nonzero result after that, including a second 111, becomes a CSystemException, so
    /// a constructed instance always holds a successful result.
    /// </summary>
    internal AdapterAddresses()
    {
      uint length = (uint)StructSize;
      int ret = (int)IpHelperMethods.GetAdaptersAddresses(0u, 208u, IntPtr.Zero, p, ref length);
      if (ret == 111)
      {
        ReAlloc((int)length);
        ret = (int)IpHelperMethods.GetAdaptersAddresses(0u, 208u, IntPtr.Zero, p, ref length);
      }
      if (ret != 0)
        throw new CSystemException(ret);
    }

    internal AdapterAddresses(bool owned, IntPtr ptr) : base(false, ptr)
    {
    }

    #region Fields
    internal int Length
    {
      get { return ReadInt32(LengthOffset); }
    }
    internal int IfIndex
    {
      get { return ReadInt32(IfIndexOffset); }
    }
    /// <summary>
    /// Reads the pointer stored at NextOffset and wraps it with WrapSecondaryRecord. Callers walk
    /// the adapter chain by reading Next repeatedly.
    /// </summary>
    internal AdapterAddresses Next
    {
      get { return WrapSecondaryRecord(ReadIntPtr(NextOffset)); }
    }
    /// <summary>
    /// Uses ReadPCHARString. DnsSuffix, Description and FriendlyName use ReadPWCHARString, matching
    /// the narrow name pointer and wide text pointers of the native record.
    /// </summary>
    internal string AdapterName
    {
      get { return ReadPCHARString(AdapterNameOffset); }
    }
    internal UnicastAddress FirstUnicastAddress
    {
      get { return WrapNodeRecord(ReadIntPtr(UnicastOffset)); }
    }
    internal AnycastAddress FirstAnycastAddress
    {
      get { return WrapEntry(ReadIntPtr(AnycastOffset)); }
    }
    internal MulticastAddress FirstMulticastAddress
    {
      get { return WrapExtension(ReadIntPtr(MulticastOffset)); }
    }
    internal DnsServerAddress FirstDnsServerAddress
    {
      get { return WrapAttribute(ReadIntPtr(DnsServerOffset)); }
    }
    internal string DnsSuffix
    {
      get { return ReadPWCHARString(DnsSuffixOffset); }
    }
    internal string Description
    {
      get { return ReadPWCHARString(DescriptionOffset); }
    }
    internal string FriendlyName
    {
      get { return ReadPWCHARString(FriendlyNameOffset); }
    }
    /// <summary>
    /// Always returns the full 8-byte slot. Trimming it to PhysicalAddressLength is left to the
    /// caller.
    /// </summary>
    internal byte[] PhysicalAddress
    {
      get { return ReadBString(PhysicalAddressOffset, 8); }
    }
    internal int PhysicalAddressLength
    {
      get { return ReadInt32(PhysicalAddressLengthOffset); }
    }
    internal int Flags
    {
      get { return ReadInt32(FlagsOffset); }
    }
    internal int Mtu
    {
      get { return ReadInt32(MtuOffset); }
    }
    internal int IfType
    {
      get { return ReadInt32(IfTypeOffset); }
    }
    internal AuthMode OperStatus
    {
      get { return (AuthMode)ReadInt32(OperStatusOffset); }
    }
    internal int Ipv6IfIndex
    {
      get { return ReadInt32(Ipv6IfIndexOffset); }
    }
    /// <summary>
    /// Reads 16 Int32 values at 4-byte steps, which fills exactly the 64 bytes reserved between
    /// ZoneIndicesOffset and FirstPrefixOffset. A new array is built on every read.
    /// </summary>
    internal int[] ZoneIndices
    {
      get
      {
        int[] indices = new int[16];
        for (int x = 0; x < 16; x++)
          indices[x] = ReadInt32(ZoneIndicesOffset + x * 4);
        return indices;
      }
    }
    internal PrefixAddress FirstPrefix
    {
      get { return WrapPolicy(ReadIntPtr(FirstPrefixOffset)); }
    }
    /// <summary>
    /// Reads an 8-byte value. A result of 0 can come either from the record or from
    /// hasExtendedFields being false.
    /// </summary>
    internal long TransmitLinkSpeed
    {
      get
      {
        if (hasExtendedFields)
          return ReadLong(TransmitSpeedOffset, 8);
        return 0L;
      }
    }
    internal long ReceiveLinkSpeed
    {
      get
      {
        if (hasExtendedFields)
          return ReadLong(ReceiveSpeedOffset, 8);
        return 0L;
      }
    }
    /// <summary>
    /// Wrapped with the same DnsServerAddress type and WrapAttribute helper as
    /// FirstDnsServerAddress. FirstGatewayAddress below does the same.
    /// </summary>
    internal DnsServerAddress FirstWinsServerAddress
    {
      get
      {
        if (hasExtendedFields)
          return WrapAttribute(ReadIntPtr(WinsServerOffset));
        return null;
      }
    }
    internal DnsServerAddress FirstGatewayAddress
    {
      get
      {
        if (hasExtendedFields)
          return WrapAttribute(ReadIntPtr(GatewayOffset));
        return null;
      }
    }
    internal int Ipv4Metric
    {
      get
      {
        if (hasExtendedFields)
          return ReadInt32(Ipv4MetricOffset);
        return 0;
      }
    }
    internal int Ipv6Metric
    {
      get
      {
        if (hasExtendedFields)
          return ReadInt32(Ipv6MetricOffset);
        return 0;
      }
    }
    /// <summary>
    /// Reads only the first 4 bytes of the 8-byte slot that LuidOffset reserves.
    /// </summary>
    internal int Luid
    {
      get
      {
        if (hasExtendedFields)
          return ReadInt32(LuidOffset);
        return 0;
      }
    }
    /// <summary>
    /// The value is read by ReadIpAddress from a slot two pointers wide.
    /// </summary>
    internal IPAddress Dhcpv4Server
    {
      get
      {
        if (hasExtendedFields)
          return ReadIpAddress(Dhcpv4ServerOffset);
        return null;
      }
    }
    internal int CompartmentId
    {
      get
      {
        if (hasExtendedFields)
          return ReadInt32(CompartmentOffset);
        return 0;
      }
    }
    internal int NetworkIndex
    {
      get
      {
        if (hasExtendedFields)
          return ReadInt32(NetworkIndexOffset);
        return 0;
      }
    }
    /// <summary>
    /// When the extended fields are absent, this returns the zero value of ConnectionState.
    /// </summary>
    internal ConnectionState ConnectionType
    {
      get
      {
        if (hasExtendedFields)
          return (ConnectionState)ReadInt32(ConnectionTypeOffset);
        return default(ConnectionState);
      }
    }
    internal int DnsFlags
    {
      get
      {
        if (hasExtendedFields)
          return ReadInt32(DnsFlagsOffset);
        return 0;
      }
    }
    #endregion

    /// <summary>
    /// Each offset is the previous offset plus that field's width, so inserting or resizing a field
    /// shifts every later offset and StructSize. With PTR_SIZE 8: AdapterNameOffset is 16,
    /// PhysicalAddressOffset 80, ZoneIndicesOffset 112 and FirstPrefixOffset 176.
    /// </summary>
    internal static int LengthOffset = 0;
    internal static int IfIndexOffset = LengthOffset + 4;
    internal static int NextOffset = IfIndexOffset + 4;
    internal static int AdapterNameOffset = NextOffset + PTR_SIZE;
    internal static int UnicastOffset = AdapterNameOffset + PTR_SIZE;
    internal static int AnycastOffset = UnicastOffset + PTR_SIZE;
    internal static int MulticastOffset = AnycastOffset + PTR_SIZE;
    internal static int DnsServerOffset = MulticastOffset + PTR_SIZE;
    internal static int DnsSuffixOffset = DnsServerOffset + PTR_SIZE;
    internal static int DescriptionOffset = DnsSuffixOffset + PTR_SIZE;
    internal static int FriendlyNameOffset = DescriptionOffset + PTR_SIZE;
    internal static int PhysicalAddressOffset = FriendlyNameOffset + PTR_SIZE;
    internal static int PhysicalAddressLengthOffset = PhysicalAddressOffset + 8;
    internal static int FlagsOffset = PhysicalAddressLengthOffset + 4;
    internal static int MtuOffset = FlagsOffset + 4;
    internal static int IfTypeOffset = MtuOffset + 4;
    internal static int OperStatusOffset = IfTypeOffset + 4;
    internal static int Ipv6IfIndexOffset = OperStatusOffset + 4;
    internal static int ZoneIndicesOffset = Ipv6IfIndexOffset + 4;
    /// <summary>
    /// 64 bytes hold the 16 Int32 zone indices that ZoneIndices reads.
    /// </summary>
    internal static int FirstPrefixOffset = ZoneIndicesOffset + 64;
    internal static int TransmitSpeedOffset = FirstPrefixOffset + PTR_SIZE;
    internal static int ReceiveSpeedOffset = TransmitSpeedOffset + 8;
    internal static int WinsServerOffset = ReceiveSpeedOffset + 8;
    internal static int GatewayOffset = WinsServerOffset + PTR_SIZE;
    internal static int Ipv4MetricOffset = GatewayOffset + PTR_SIZE;
    internal static int Ipv6MetricOffset = Ipv4MetricOffset + 4;
    internal static int LuidOffset = Ipv6MetricOffset + 4;
    /// <summary>
    /// The Luid slot is 8 bytes wide even though the Luid getter reads 4 of them.
    /// </summary>
    internal static int Dhcpv4ServerOffset = LuidOffset + 8;
    /// <summary>
    /// Dhcpv4Server takes two pointer-sized slots, like the address entries in the record types
    /// below.
    /// </summary>
    internal static int CompartmentOffset = Dhcpv4ServerOffset + PTR_SIZE + PTR_SIZE;
    internal static int NetworkIndexOffset = CompartmentOffset + PTR_SIZE;
    internal static int ConnectionTypeOffset = NetworkIndexOffset + PTR_SIZE;
    internal static int DnsFlagsOffset = ConnectionTypeOffset + 4;
    internal static int FirstDnsSuffixOffset = DnsFlagsOffset + PTR_SIZE;
    internal static int DnsSuffixCountOffset = FirstDnsSuffixOffset + 4;
    internal static int ExtraDataOffset = DnsSuffixCountOffset + PTR_SIZE + 4;
    internal static int ExtraDataEndOffset = ExtraDataOffset + 130;
    internal static int ReservedFlagOffset = ExtraDataEndOffset + 4;
    internal static int ReservedPointerOffset = ReservedFlagOffset + 4;
    /// <summary>
    /// StructSize is both what Size reports and the initial length the constructor passes to
    /// GetAdaptersAddresses.
    /// </summary>
    internal static int StructSize = ReservedPointerOffset + PTR_SIZE;
  }

  /// <summary>
  /// The IP_ADAPTER_UNICAST_ADDRESS structure.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  internal sealed class UnicastAddress : ListFileVersions
  {
    protected override int Size
    {
      get { return StructSize; }
    }

    internal UnicastAddress(bool owned, IntPtr ptr) : base(owned, ptr)
    {
    }

    internal int Length
    {
      get { return ReadInt32(LengthOffset); }
    }
    internal int Flags
    {
      get { return ReadInt32(FlagsOffset); }
    }
    internal UnicastAddress Next
    {
      get { return WrapNodeRecord(ReadIntPtr(NextOffset)); }
    }
    /// <summary>
    /// The address entry at AddressOffset spans two pointer-sized slots. That is why
    /// PrefixOriginOffset adds PTR_SIZE twice.
    /// </summary>
    internal IPAddress Address
    {
      get { return ReadIpAddress(AddressOffset); }
    }
    internal CacheMode PrefixOrigin
    {
      get { return (CacheMode)ReadInt32(PrefixOriginOffset); }
    }
    internal LogLevel SuffixOrigin
    {
      get { return (LogLevel)ReadInt32(SuffixOriginOffset); }
    }
    internal DisplayMode DadState
    {
      get { return (DisplayMode)ReadInt32(DadStateOffset); }
    }
    /// <summary>
    /// Each lifetime has a 4-byte slot (the offsets step by 4), so ReadLong is asked for 4 bytes
    /// and the result is cast to ulong. PreferredLifetime and LeaseLifetime follow the same
    /// pattern.
    /// </summary>
    internal ulong ValidLifetime
    {
      get { return (ulong)ReadLong(ValidLifetimeOffset, 4); }
    }
    internal ulong PreferredLifetime
    {
      get { return (ulong)ReadLong(PreferredLifetimeOffset, 4); }
    }
    internal ulong LeaseLifetime
    {
      get { return (ulong)ReadLong(LeaseLifetimeOffset, 4); }
    }
    /// <summary>
    /// Reads a single byte from a 4-byte slot, so the value is 0 to 255. For example, a /24 prefix
    /// reads as 24.
    /// </summary>
    internal uint OnLinkPrefixLength
    {
      get { return ReadByte(OnLinkPrefixLengthOffset); }
    }

    /// <summary>
    /// With PTR_SIZE 8, the layout gives Next 8, Address 16, PrefixOrigin 32, DadState 40,
    /// ValidLifetime 44, OnLinkPrefixLength 56, and StructSize 60.
    /// </summary>
    internal static int LengthOffset = 0;
    internal static int FlagsOffset = LengthOffset + 4;
    internal static int NextOffset = FlagsOffset + 4;
    internal static int AddressOffset = NextOffset + PTR_SIZE;
    internal static int PrefixOriginOffset = AddressOffset + PTR_SIZE + PTR_SIZE;
    internal static int SuffixOriginOffset = PrefixOriginOffset + 4;
    internal static int DadStateOffset = SuffixOriginOffset + 4;
    internal static int ValidLifetimeOffset = DadStateOffset + 4;
    internal static int PreferredLifetimeOffset = ValidLifetimeOffset + 4;
    internal static int LeaseLifetimeOffset = PreferredLifetimeOffset + 4;
    internal static int OnLinkPrefixLengthOffset = LeaseLifetimeOffset + 4;
    internal static int StructSize = OnLinkPrefixLengthOffset + 4;
  }

  /// <summary>
  /// The IP_ADAPTER_ANYCAST_ADDRESS structure.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  internal sealed class AnycastAddress : ListFileVersions
  {
    protected override int Size
    {
      get { return StructSize; }
    }

    internal AnycastAddress(bool owned, IntPtr ptr) : base(owned, ptr)
    {
    }

    /// <summary>
    /// Reads 8 bytes from offset 0, which covers both the Length field and the Flags field at
    /// offset 4. Length below reads only the first 4 of them.
    /// </summary>
    internal long LengthLong
    {
      get { return ReadLong(LengthOffset, 8); }
    }
    internal int Length
    {
      get { return ReadInt32(LengthOffset); }
    }
    /// <summary>
    /// Following WrapEntry pointers walks the anycast list, starting from
    /// AdapterAddresses.FirstAnycastAddress.
    /// </summary>
    internal AnycastAddress Next
    {
      get { return WrapEntry(ReadIntPtr(NextOffset)); }
    }
    internal IPAddress Address
    {
      get { return ReadIpAddress(AddressOffset); }
    }

    /// <summary>
    /// All list record types share the header Length 0, Flags 4, Next 8, then the address at 8 +
    /// PTR_SIZE. StructSize adds two pointer slots for the address, giving 32 bytes with PTR_SIZE 8
    /// and 20 bytes with PTR_SIZE 4.
    /// </summary>
    internal static int LengthOffset = 0;
    internal static int FlagsOffset = LengthOffset + 4;
    internal static int NextOffset = FlagsOffset + 4;
    internal static int AddressOffset = NextOffset + PTR_SIZE;
    internal static int StructSize = AddressOffset + PTR_SIZE + PTR_SIZE;
  }

  /// <summary>
  /// The IP_ADAPTER_MULTICAST_ADDRESS structure.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  internal sealed class MulticastAddress : ListFileVersions
  {
    protected override int Size
    {
      get { return StructSize; }
    }

    internal MulticastAddress(bool owned, IntPtr ptr) : base(owned, ptr)
    {
    }

    /// <summary>
    /// Same 8-byte read across Length and Flags as in AnycastAddress.
    /// </summary>
    internal long LengthLong
    {
      get { return ReadLong(LengthOffset, 8); }
    }
    internal int Length
    {
      get { return ReadInt32(LengthOffset); }
    }
    /// <summary>
    /// Uses WrapExtension, the same helper AdapterAddresses.FirstMulticastAddress uses for the list
    /// head.
    /// </summary>
    internal MulticastAddress Next
    {
      get { return WrapExtension(ReadIntPtr(NextOffset)); }
    }
    internal IPAddress Address
    {
      get { return ReadIpAddress(AddressOffset); }
    }

    internal static int LengthOffset = 0;
    internal static int FlagsOffset = LengthOffset + 4;
    internal static int NextOffset = FlagsOffset + 4;
    internal static int AddressOffset = NextOffset + PTR_SIZE;
    internal static int StructSize = AddressOffset + PTR_SIZE + PTR_SIZE;
  }

  /// <summary>
  /// The IP_ADAPTER_DNS_SERVER_ADDRESS structure.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  internal sealed class DnsServerAddress : ListFileVersions
  {
    protected override int Size
    {
      get { return StructSize; }
    }

    internal DnsServerAddress(bool owned, IntPtr ptr) : base(owned, ptr)
    {
    }

    internal long LengthLong
    {
      get { return ReadLong(LengthOffset, 8); }
    }
    internal int Length
    {
      get { return ReadInt32(LengthOffset); }
    }
    /// <summary>
    /// WrapAttribute also wraps the DNS, WINS and gateway list heads in AdapterAddresses, so every
    /// one of those chains is walked with this property.
    /// </summary>
    internal DnsServerAddress Next
    {
      get { return WrapAttribute(ReadIntPtr(NextOffset)); }
    }
    internal IPAddress Address
    {
      get { return ReadIpAddress(AddressOffset); }
    }

    internal static int LengthOffset = 0;
    internal static int FlagsOffset = LengthOffset + 4;
    internal static int NextOffset = FlagsOffset + 4;
    internal static int AddressOffset = NextOffset + PTR_SIZE;
    internal static int StructSize = AddressOffset + PTR_SIZE + PTR_SIZE;
  }

  /// <summary>
  /// The IP_ADAPTER_PREFIX structure.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  internal sealed class PrefixAddress : ListFileVersions
  {
    protected override int Size
    {
      get { return StructSize; }
    }

    internal PrefixAddress(bool owned, IntPtr ptr) : base(owned, ptr)
    {
    }

    internal long LengthLong
    {
      get { return ReadLong(LengthOffset, 8); }
    }
    internal int Length
    {
      get { return ReadInt32(LengthOffset); }
    }
    internal PrefixAddress Next
    {
      get { return WrapPolicy(ReadIntPtr(NextOffset)); }
    }
    internal IPAddress Address
    {
      get { return ReadIpAddress(AddressOffset); }
    }
    /// <summary>
    /// The Int32 after the two-slot address. With PTR_SIZE 8 it sits at offset 32, so StructSize is
    /// 36.
    /// </summary>
    internal int PrefixLength
    {
      get { return ReadInt32(PrefixLengthOffset); }
    }

    internal static int LengthOffset = 0;
    internal static int FlagsOffset = LengthOffset + 4;
    internal static int NextOffset = FlagsOffset + 4;
    internal static int AddressOffset = NextOffset + PTR_SIZE;
    internal static int PrefixLengthOffset = AddressOffset + PTR_SIZE + PTR_SIZE;
    internal static int StructSize = PrefixLengthOffset + 4;
  }

  /// <summary>
  /// The IP_ADAPTER_DNS_SUFFIX structure.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  internal sealed class DnsSuffixEntry : ListFileVersions
  {
    protected override int Size
    {
      get { return StructSize; }
    }

    internal DnsSuffixEntry(bool owned, IntPtr ptr) : base(owned, ptr)
    {
    }

    /// <summary>
    /// This record has no Length/Flags header, so Next is at offset 0.
    /// </summary>
    internal DnsSuffixEntry Next
    {
      get { return WrapUsage(ReadIntPtr(NextOffset)); }
    }
    internal string Suffix
    {
      // The suffix is read from a fixed 256-byte area, which makes StructSize PTR_SIZE + 256.
      get { return ReadCString(SuffixOffset, 256); }
    }

    internal static int NextOffset = 0;
    internal static int SuffixOffset = NextOffset + PTR_SIZE;
    internal static int StructSize = SuffixOffset + 256;
  }

  /// <summary>
  /// The FIXED_INFO structure.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  internal sealed class FixedNetworkInfo : ListFileVersions
  {
    /// <summary>
    /// HostName and DomainName each take 128 + 4 bytes, so DomainNameOffset is 132 and
    /// CurrentDnsServerOffset is 264.
    /// </summary>
    internal static int HostNameOffset = 0;
    internal static int DomainNameOffset = HostNameOffset + 128 + 4;
    internal static int CurrentDnsServerOffset = DomainNameOffset + 128 + 4;
    internal static int DnsServerListOffset = CurrentDnsServerOffset + PTR_SIZE;
    /// <summary>
    /// The DNS server list is embedded inline, not referenced by a pointer, so its full
    /// ReadCreatedId size is skipped here. This is why DnsServerList uses ReadBlob while
    /// CurrentDnsServer follows a pointer.
    /// </summary>
    internal static int NodeTypeOffset = DnsServerListOffset + ReadCreatedId.BlockSize;
    internal static int ScopeIdOffset = NodeTypeOffset + 4;
    /// <summary>
    /// The scope id area is 256 + 4 bytes, so ScopeId reads up to 260 bytes.
    /// </summary>
    internal static int RoutingEnabledOffset = ScopeIdOffset + 256 + 4;
    internal static int ProxyEnabledOffset = RoutingEnabledOffset + 4;
    internal static int DnsEnabledOffset = ProxyEnabledOffset + 4;
    internal static int StructSize = DnsEnabledOffset + 4;

    protected override int Size
    {
      get { return StructSize; }
    }

    /// <summary>
    /// Uses the same pattern as the AdapterAddresses constructor: a retry after ReAlloc on 111, and
    /// a CSystemException for any other nonzero result.
    /// </summary>
    internal FixedNetworkInfo()
    {
      int length = StructSize;
      int ret = IpHelperMethods.GetNetworkParams(p, ref length);
      if (ret == 111)
      {
        ReAlloc(length);
        ret = IpHelperMethods.GetNetworkParams(p, ref length);
      }
      if (ret != 0)
        throw new CSystemException(ret);
    }

    #region Fields
    internal string HostName
    {
      // The read length is the slot width, which is 132 for HostName. DomainName and ScopeId also
      // take their widths from the next offset.
      get { return ReadCString(HostNameOffset, DomainNameOffset - HostNameOffset); }
    }
    internal string DomainName
    {
      get { return ReadCString(DomainNameOffset, CurrentDnsServerOffset - DomainNameOffset); }
    }
    internal ReadCreatedId CurrentDnsServer
    {
      // Follows the pointer stored at CurrentDnsServerOffset through WrapBlob. DnsServerList
      // instead reads the record held inline at its own offset.
      get { return WrapBlob(ReadIntPtr(CurrentDnsServerOffset)); }
    }
    internal ReadCreatedId DnsServerList
    {
      get { return ReadBlob(DnsServerListOffset); }
    }
    internal int NodeType
    {
      get { return ReadInt32(NodeTypeOffset); }
    }
    internal string ScopeId
    {
      get { return ReadCString(ScopeIdOffset, RoutingEnabledOffset - ScopeIdOffset); }
    }
    /// <summary>
    /// Any nonzero Int32 counts as enabled. EnableProxy and EnableDns use the same rule.
    /// </summary>
    internal bool EnableRouting
    {
      get { return ReadInt32(RoutingEnabledOffset) != 0; }
    }
    internal bool EnableProxy
    {
      get { return ReadInt32(ProxyEnabledOffset) != 0; }
    }
    internal bool EnableDns
    {
      get { return ReadInt32(DnsEnabledOffset) != 0; }
    }
    #endregion
  }

  /// <summary>
  /// The IP_ADAPTER_INDEX_MAP structure.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  internal sealed class AdapterIndexMap : ListFileVersions
  {
    protected override int Size
    {
      get { return StructSize; }
    }

    internal AdapterIndexMap(bool owned, IntPtr ptr) : base(owned, ptr)
    {
    }

    internal int Index
    {
      get { return ReadInt32(IndexOffset); }
    }
    internal string Name
    {
      // The name area fills the rest of the record, 256 bytes after the 4-byte Index.
      get { return ReadCString(NameOffset, StructSize - NameOffset, false); }
    }

    internal static int IndexOffset = 0;
    internal static int NameOffset = IndexOffset + 4;
    /// <summary>
    /// Each map entry is 260 bytes, and InterfaceInfo steps through its array by this size.
    /// </summary>
    internal static int StructSize = NameOffset + 256;
  }

  /// <summary>
  /// The IP_INTERFACE_INFO structure.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  internal sealed class InterfaceInfo : ListFileVersions
  {
    /// <summary>
    /// Replaced in the constructor. AdapterCount and Adapters both read this array, so they always
    /// agree.
    /// </summary>
    private AdapterIndexMap[] adapterMaps = new AdapterIndexMap[0];

    /// <summary>
    /// The retry here is triggered by 122, not 111 as in the other constructors. ReAlloc then takes
    /// the length value the call wrote back, and any remaining nonzero result is thrown.
    /// </summary>
    internal InterfaceInfo()
    {
      int length = StructSize;
      int ret = IpHelperMethods.GetInterfaceInfo(p, ref length);
      if (ret == 122)
      {
        ReAlloc(length);
        ret = IpHelperMethods.GetInterfaceInfo(p, ref length);
      }
      if (ret != 0)
        throw new CSystemException(ret);
      // The Int32 at offset 0 sets the entry count. A count of 0 gives an empty array, and the
      // loop does not run.
      adapterMaps = new AdapterIndexMap[ReadInt32(CountOffset)];
      // Entries sit back to back after the count. For example, with a count of 2 they start at
      // byte 4 and byte 264 of the filled block.
      long start = p.ToInt64() + AdaptersOffset;
      for (int x = 0; x < adapterMaps.Length; x++)
      {
        IntPtr ptr = new IntPtr(start + x * AdapterIndexMap.StructSize);
        // Constructed with false and a pointer into the block filled above, not with separate
        // memory.
        adapterMaps[x] = new AdapterIndexMap(false, ptr);
        // Reads each Name once during construction and discards the value. Any exception from that
        // read makes construction fail.
        _ = adapterMaps[x].Name;
      }
    }

    protected override int Size
    {
      get { return StructSize; }
    }

    internal int AdapterCount
    {
      get { return adapterMaps.Length; }
    }
    internal AdapterIndexMap[] Adapters
    {
      get { return adapterMaps; }
    }

    internal static int CountOffset = 0;
    internal static int AdaptersOffset = CountOffset + 4;
    /// <summary>
    /// 4 + 260 = 264 bytes, enough for the count and one entry. This is the first length tried.
    /// </summary>
    internal static int StructSize = AdaptersOffset + AdapterIndexMap.StructSize;
  }

  /// <summary>
  /// The SOCKADDR_IN structure.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  internal sealed class SockAddrV4 : ListFileVersions
  {
    /// <summary>
    /// Family 2 bytes, Port 2, Address 4, padding 8: 16 bytes in all.
    /// </summary>
    internal static int FamilyOffset = 0;
    internal static int PortOffset = FamilyOffset + 2;
    internal static int AddressOffset = PortOffset + 2;
    internal static int PaddingOffset = AddressOffset + 4;
    internal static int StructSize = PaddingOffset + 8;

    internal SockAddrV4(IntPtr ptr) : base(false, ptr)
    {
    }

    protected override int Size
    {
      get { return StructSize; }
    }

    internal AddressFamily Family
    {
      get { return (AddressFamily)ReadInt16(FamilyOffset); }
    }

    internal int Port
    {
      // A raw 16-bit read with no byte-order conversion.
      get { return ReadInt16(PortOffset); }
    }

    internal long AddressBits
    {
      get { return ReadInt32(AddressOffset); }
    }

    internal IPAddress Address
    {
      // The cast through uint keeps the value between 0 and 4294967295, the range the
      // IPAddress(long) constructor accepts. An Int32 of -1, for example, becomes 4294967295
      // rather than a negative long, which that constructor would reject.
      get { return new IPAddress((uint)AddressBits); }
      set
      {
        // Writes at most 4 bytes, so an IPv6 value would lose all but its first 4 bytes. The
        // family field is not touched here; SocketAddress2.Address writes it.
        byte[] b = value.GetAddressBytes();
        WriteBString(AddressOffset, b, Math.Min(b.Length, 4));
      }
    }
  }

  /// <summary>
  /// The SOCKADDR_IN6_LH structure.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  internal sealed class SockAddrV6 : ListFileVersions
  {
    /// <summary>
    /// 2 + 2 + 4 + 16 + 4 = 28 bytes. SocketAddress2 uses this as its size.
    /// </summary>
    internal static int FamilyOffset = 0;
    internal static int PortOffset = FamilyOffset + 2;
    internal static int FlowInfoOffset = PortOffset + 2;
    internal static int AddressOffset = FlowInfoOffset + 4;
    internal static int ScopeIdOffset = AddressOffset + 16;
    internal static int StructSize = ScopeIdOffset + 4;

    internal SockAddrV6(IntPtr ptr) : base(false, ptr)
    {
    }

    protected override int Size
    {
      get { return StructSize; }
    }

    internal AddressFamily Family
    {
      get { return (AddressFamily)ReadInt16(FamilyOffset); }
    }

    internal int Port
    {
      get { return ReadInt16(PortOffset); }
    }

    internal int FlowInfo
    {
      get { return ReadInt32(FlowInfoOffset); }
    }

    internal byte[] AddressBytes
    {
      get { return ReadBString(AddressOffset, 16); }
    }

    internal int ScopeId
    {
      get { return ReadInt32(ScopeIdOffset); }
    }

    internal IPAddress Address
    {
      get { return new IPAddress(AddressBytes, ScopeId); }
      set
      {
        // Writes at most 16 address bytes, then the scope id. SocketAddress2 only calls this for
        // InterNetworkV6 values. An IPv4 value here would make value.ScopeId throw.
        byte[] b = value.GetAddressBytes();
        WriteBString(AddressOffset, b, Math.Min(b.Length, 16));
        WriteInt32(ScopeIdOffset, (int)value.ScopeId);
      }
    }
  }

  /// <summary>
  /// The SOCKADDR_INET union.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  internal sealed class SocketAddress2 : ListFileVersions
  {
    /// <summary>
    /// This is a union, so family, IPv4 view and IPv6 view all start at offset 0. The size is that
    /// of the larger view, 28 bytes.
    /// </summary>
    internal static int FamilyOffset = 0;
    internal static int V4Offset = 0;
    internal static int V6Offset = 0;
    internal static int StructSize = SockAddrV6.StructSize;

    internal SocketAddress2(IntPtr ptr) : base(false, ptr)
    {
    }

    protected override int Size
    {
      get { return StructSize; }
    }

    internal AddressFamily Family
    {
      get { return (AddressFamily)ReadInt16(FamilyOffset); }
    }

    internal SockAddrV4 V4Address
    {
      get { return new SockAddrV4(ReadStruct(V4Offset, SockAddrV4.StructSize)); }
    }

    internal SockAddrV6 V6Address
    {
      get { return new SockAddrV6(ReadStruct(V6Offset, SockAddrV6.StructSize)); }
    }

    // must blit into unmanaged memory
    internal IPAddress Address
    {
      get
      {
        // The family at offset 0 picks which view to decode. Any family other than the two handled
        // gives null.
        switch (Family)
        {
          case AddressFamily.InterNetwork:
            return V4Address.Address;
          case AddressFamily.InterNetworkV6:
            return V6Address.Address;
          default:
            return null;
        }
      }
      set
      {
        // The family is written before the address bytes, so a later Family read selects the
        // matching view. For other families, only the family field is written.
        WriteInt16(FamilyOffset, (short)value.AddressFamily);
        switch (value.AddressFamily)
        {
          case AddressFamily.InterNetwork:
            V4Address.Address = value;
            break;
          case AddressFamily.InterNetworkV6:
            V6Address.Address = value;
            break;
        }
      }
    }
  }

  /// <summary>
  /// The MIB_IPNET_ROW2 structure.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  internal sealed class NeighborRow : ListFileVersions
  {
    /// <summary>
    /// After the 28-byte address come InterfaceIndex at 28, InterfaceLuid at 32, a 32-byte hardware
    /// address at 40 and its length at 72. StructSize comes to 86.
    /// </summary>
    internal static int AddressOffset = 0;
    internal static int InterfaceIndexOffset = AddressOffset + SocketAddress2.StructSize;
    internal static int InterfaceLuidOffset = InterfaceIndexOffset + 4;
    internal static int PhysicalAddressOffset = InterfaceLuidOffset + 8;
    internal static int PhysicalAddressLengthOffset = PhysicalAddressOffset + 32;
    internal static int StateOffset = PhysicalAddressLengthOffset + 4;
    internal static int FlagsOffset = StateOffset + 4;
    internal static int ReachabilityOffset = FlagsOffset + 2;
    internal static int StructSize = ReachabilityOffset + 4;

    protected override int Size
    {
      get { return StructSize; }
    }

    internal SocketAddress2 Address
    {
      get { return new SocketAddress2(ReadStruct(AddressOffset, SocketAddress2.StructSize)); }
    }

    /// <summary>
    /// Each get or set builds a new SocketAddress2 over AddressOffset and goes through its Address
    /// property.
    /// </summary>
    internal IPAddress IpAddress
    {
      get { return Address.Address; }
      set { Address.Address = value; }
    }

    internal int InterfaceIndex
    {
      get { return ReadInt32(InterfaceIndexOffset); }
      set { WriteInt32(InterfaceIndexOffset, value); }
    }

    internal long InterfaceLuid
    {
      get { return ReadInt64(InterfaceLuidOffset); }
      set { WriteInt64(InterfaceLuidOffset, value); }
    }

    internal byte[] PhysicalAddress
    {
      // Returns exactly PhysicalAddressLength bytes, for example 6 bytes when the length field
      // holds 6.
      get { return ReadBString(PhysicalAddressOffset, PhysicalAddressLength); }
    }

    internal int PhysicalAddressLength
    {
      get { return ReadInt32(PhysicalAddressLengthOffset); }
    }
  }

  #endregion // Adapter info structures


  #region ARP

  /// <summary>
  /// The IP helper API class.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  internal sealed partial class IpHelperMethods
  {
    /// <summary>
    /// Entry points into IPHlpAPI.dll. The callers here treat a 0 result as success and pass any
    /// other value to CSystemException.
    /// </summary>
    [DllImport("IPHlpAPI.dll", EntryPoint = "GetNetworkParams", CharSet = CharSet.Auto)]
    internal static extern int GetNetworkParams(IntPtr pFixedInfo, ref int pOutBufLen);

    [DllImport("IPHlpAPI.dll", EntryPoint = "GetAdaptersInfo", CharSet = CharSet.Auto)]
    internal static extern int GetAdaptersInfo(IntPtr pAdapterInfo, ref int pOutBufLen);

    [DllImport("IPHlpAPI.dll", EntryPoint = "GetAdaptersAddresses", CharSet = CharSet.Auto)]
    internal static extern uint GetAdaptersAddresses(uint family, uint flags, IntPtr reserved, IntPtr pAdapterAddresses, ref uint pOutBufLen);

    [DllImport("IPHlpAPI.dll", EntryPoint = "ConvertLengthToIpv4Mask", CharSet = CharSet.Auto)]
    internal static extern uint ConvertLengthToIpv4Mask(uint maskLength, ref int mask);

    [DllImport("IPHlpAPI.dll", EntryPoint = "GetAdapterIndex", CharSet = CharSet.Auto)]
    internal static extern int GetAdapterIndex(string adapterName, ref long ifIndex);

    [DllImport("IPHlpAPI.dll", EntryPoint = "IpReleaseAddress", CharSet = CharSet.Auto)]
    internal static extern int IpReleaseAddress(IntPtr adapterInfo);

    [DllImport("IPHlpAPI.dll", EntryPoint = "GetPerAdapterInfo", CharSet = CharSet.Auto)]
    internal static extern int GetPerAdapterInfo(int ifIndex, IntPtr pPerAdapterInfo, ref int pOutBufLen);

    [DllImport("IPHlpAPI.dll", EntryPoint = "IpRenewAddress", CharSet = CharSet.Auto)]
    internal static extern int IpRenewAddress(IntPtr adapterInfo);

    [DllImport("IPHlpAPI.dll", EntryPoint = "SendARP", CharSet = CharSet.Auto)]
    internal static extern int SendARP(int destIP, int srcIP, byte[] macAddr, ref int physAddrLen);

    [DllImport("IPHlpAPI.dll", EntryPoint = "ResolveIpNetEntry2", CharSet = CharSet.Auto)]
    internal static extern int ResolveIpNetEntry2(IntPtr row, IntPtr sourceAddress);

    [DllImport("IPHlpAPI.dll", EntryPoint = "GetInterfaceInfo", CharSet = CharSet.Auto)]
    internal static extern int GetInterfaceInfo(IntPtr pIfTable, ref int dwOutBufLen);

    [DllImport("IPHlpAPI.dll", EntryPoint = "GetNumberOfInterfaces", CharSet = CharSet.Auto)]
    internal static extern int GetNumberOfInterfaces(ref int pdwNumIf);

    #region ARP

	/// <summary>
	/// Releases or renews the DHCP address of the first adapter whose name contains the given text.
	/// </summary>
	/// <param name="name">Part of the adapter name.</param>
	/// <param name="release">True to release the address, false to renew it.</param>
	internal static void ReleaseOrRenewAdapter(string name, bool release)
	{
		// A new InterfaceInfo is built on every call, and its constructor throws if the interface
		// list cannot be read.
		InterfaceInfo info = new InterfaceInfo();
		// Both sides are upper-cased before an ordinal search, so the match ignores case. For
		// example, "eth" becomes "ETH" and matches a name containing "Eth".
		name = name.ToUpper();
		for (int x = 0; x < info.AdapterCount; x++)
		{
			// The first adapter whose name contains the text wins. An empty name matches the first
			// adapter, because IndexOf of "" is 0.
			if (info.Adapters[x].Name.ToUpper().IndexOf(name, StringComparison.Ordinal) >= 0)
			{
				int err = 0;
				if (release)
					err = IpReleaseAddress((IntPtr)info.Adapters[x]);
				else
					err = IpRenewAddress((IntPtr)info.Adapters[x]);
				if (err != 0)
					throw new CSystemException(err);
				// Returns after the first match, so at most one adapter is released or renewed per
				// call.
				return;
			}
		}
		throw new Exception("Could not find an adapter matching the given name.");
	}

	/// <summary>
	/// Resolves the hardware (MAC) address of a host.
	/// </summary>
	/// <param name="hostIP">The IP address or name of the host to resolve.</param>
	/// <param name="targetIP">The local IP address to resolve from.</param>
	/// <returns>The hardware address as dash-separated hex bytes.</returns>
	internal static string GetMacAddress(string hostIP, string targetIP)  // "" == "Any"
	{
		IPAddress hostAddress;
		// A host that is not an address literal is left null here and resolved through DNS below.
		if (!IPAddress.TryParse(hostIP, out hostAddress))
			hostAddress = null;
		IPAddress inAddress;
		// A null, empty or unparseable targetIP leaves inAddress null, and the lookup then runs
		// without a source address.
		if ((targetIP != null) && (targetIP.Length != 0) &&
			(IPAddress.TryParse(targetIP, out inAddress)))
		{
			// OK
		}
		else
			inAddress = null;

		IPHostEntry ipHostEntry = null;
		if (hostAddress == null)
		{
			// Uses the first resolved address. If that address is IPv6 and the OS major version is
			// 5 or lower, the call ends in the exception below.
			ipHostEntry = System.Net.Dns.Resolve(hostIP);
			if (ipHostEntry.AddressList.Length == 0)
				throw new Exception("Cannot resolve IP address \"" + hostIP + "\".");
			hostAddress = ipHostEntry.AddressList[0];
		}
		// The 32-byte buffer has room for the largest hardware address NeighborRow can hold.
		// addressLength is then overwritten with the real length on either path.
		int addressLength = 32;
		byte[] macAddr = new byte[addressLength];// MAC address buffer
		int ret = 0;
		if (System.Environment.OSVersion.Version.Major > 5) // Vista
		{
			NeighborRow v = new NeighborRow();
			ArrayList adapters = new ArrayList();
			AdapterEnum(adapters, false);
			// Takes the first adapter whose IpAddress or IpV6Address string equals inAddress, or
			// the first adapter of any kind when inAddress is null. If no adapter matches,
			// InterfaceIndex is not set.
			foreach (AdapterInfo adapter in adapters)
			{
				if (inAddress != null)
				{
					if (inAddress.AddressFamily == AddressFamily.InterNetwork)
					{
						if (!adapter.IpAddress.Equals(inAddress.ToString()))
							continue;
					}
					else
					{
						if (!adapter.IpV6Address.Equals(inAddress.ToString()))
							continue;
					}
				}
				v.InterfaceIndex = (short)adapter.Index;
				break;
			}
			v.IpAddress = hostAddress;
			IntPtr lpInAddress = IntPtr.Zero;
			// The native source address exists only for the duration of the call and is freed with
			// Marshal.FreeHGlobal right after. IntPtr.Zero is passed when there is no source.
			if (inAddress != null)
				lpInAddress = ListFileVersions.ToNativeIpAddress(inAddress);
			ret = ResolveIpNetEntry2(v.p, lpInAddress);
			if (lpInAddress != IntPtr.Zero)
				Marshal.FreeHGlobal(lpInAddress);
			if (ret == 0)
			{
				// Copies only the length reported in the row into the 32-byte buffer.
				addressLength = v.PhysicalAddressLength;
				Array.Copy(v.PhysicalAddress, macAddr, addressLength);
			}
		}
		else
		{
			if (hostAddress.AddressFamily == AddressFamily.InterNetwork)
			{
				// Only the IPv4 form is sent. srcIP stays 0 when no source address was given.
				int destIP = (int)hostAddress.Address;
				int srcIP = 0;
				if (inAddress != null)
					srcIP = (int)inAddress.Address;
				ret = SendARP(destIP, srcIP, macAddr, ref addressLength);
			}
			else
			{
				throw new Exception("IPv6 MAC address resolution is only supported in Windows 6 (Vista) and higher.");
			}
		}
		// A nonzero result from either path becomes a CSystemException before any formatting.
		if (ret != 0)
			throw new CSystemException(ret);
		StringBuilder macAddress = new StringBuilder();
		// Convert the mac address to a human readable string
		if (addressLength > 0)
		{
			// Each byte becomes two upper-case hex digits, with a dash between bytes. For example,
			// bytes 0x00, 0x1A, 0xFF give "00-1A-FF", because 0x00 is below 0x10 and so gets a
			// leading "0". A length of 0 returns "".
			macAddress.Append(String.Format("{0}{1:X}", (macAddr[0] < 0x10 ? "0" : ""), macAddr[0]));
			for (int i = 1; i < addressLength; i++)
				macAddress.Append(String.Format("-{0}{1:X}", (macAddr[i] < 0x10 ? "0" : ""), macAddr[i]));
		}
		return macAddress.ToString();
	}

	#endregion // ARP

	#region DNS

	/// <summary>
	/// DNS helper function. Returns the address of the DNS server
	/// given by the network parameters structure.
	/// </summary>
	/// <returns>The DNS server being used.</returns>
	internal static string GetPrimaryDnsServer()
	{
		// Prefers CurrentDnsServer, then the first entry of the inline DnsServerList, and returns
		// null only when both are null.
		FixedNetworkInfo info = new FixedNetworkInfo();
		if (info.CurrentDnsServer != null)		// global, in use
			return info.CurrentDnsServer.IpAddress.Value;
		if (info.DnsServerList != null)			// first on adapter list
			return info.DnsServerList.IpAddress.Value;
		return null;
	}

	/// <summary>
	/// DNS helper function. Returns the network parameters of the host.
	/// </summary>
	/// <returns>The network parameters.</returns>
	internal static NetworkParameters GetNetworkParameters()
	{
		FixedNetworkInfo info = new FixedNetworkInfo();
		NetworkParameters np = new NetworkParameters();
		np.hostName		 = info.HostName;
		np.domainName	 = info.DomainName;
		np.nodeType		 = info.NodeType;
		// When a current server exists, it becomes dnsServer and the whole inline list goes to
		// otherDNSServers. Otherwise the list's first entry becomes dnsServer and the list from
		// its Next onward is used.
		ReadCreatedId static_ips = info.CurrentDnsServer;
		if (static_ips != null)
		{
			np.dnsServer = static_ips.IpAddress.Value;
			static_ips = info.DnsServerList;
		}
		else
		{
			static_ips = info.DnsServerList;
			if (static_ips != null)
				np.dnsServer = static_ips.IpAddress.Value;
			static_ips = static_ips.Next;
		}
		np.otherDNSServers = GetDnsServerList(static_ips);

		np.scopeId		= info.ScopeId;
		np.routingEnabled = info.EnableRouting;
		np.proxyEnabled = info.EnableProxy;
		np.dnsEnabled	= info.EnableDns;
		return np;
	}

	/// <summary>
	/// DNS helper function. Returns the DNS server addresses.
	/// </summary>
	/// <param name="ips">An IP_ADDR_STRING structure.</param>
	/// <returns>A string of DNS server addresses</returns>
	internal static string GetDnsServerList(ReadCreatedId ips)
	{
		return JoinIpAddresses(ips, true);
	}

	/// <summary>
	/// DNS helper function. Returns the addresses of an IP_ADDR_STRING list.
	/// </summary>
	/// <param name="ips">An IP_ADDR_STRING structure.</param>
	/// <param name="includeFirst">Whether to include the address of the first entry. If false, only the following entries are returned.</param>
	/// <returns>The addresses, space delimited.</returns>
	internal static string JoinIpAddresses(ReadCreatedId ips, bool includeFirst)
	{
		// A null list, or one whose p is IntPtr.Zero, gives "" rather than null.
		if (ips == null || ips.p == IntPtr.Zero)
			return "";
		StringBuilder dnsServers = new StringBuilder();
		if (includeFirst && ips.IpAddress != null)
			dnsServers.Append(ips.IpAddress.Value);
		// The loop stops when Next is null or when Next's p equals the current entry's p, so an
		// entry linking to itself cannot loop forever.
		while (ips.Next != null && ips.Next.p != ips.p)
		{
			ips = ips.Next;
			if (ips.IpAddress != null)
			{
				// The space is added only when text is already present, so skipping the first
				// entry or a null address never leaves a leading space. For example, entries A, B,
				// C give "A B C" with includeFirst true and "B C" with it false.
				if (dnsServers.Length > 0)
					dnsServers.Append(" ");	// space delimited
				dnsServers.Append(ips.IpAddress.Value);
			}
		}
		return dnsServers.ToString();
	}

	#endregion // DNS

  }

  #endregion
}
