using System;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public {
  /// <summary>
  /// Native IPv6 socket address (28 bytes): family, port and flow information in network order,
  /// the 16 address bytes, and the scope id.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal struct sockaddr_in6 {
    public short sin6_family;
    public ushort sin6_port;
    public uint sin6_flowinfo;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public byte[] sin6_addr;
    public uint sin6_scope_id;
  }
}
