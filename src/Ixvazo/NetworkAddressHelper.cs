/*
 * Lists the machine's local IPv4 or IPv6 addresses by sending the AddressListQuery control code to
 * a fresh socket and walking the reply by hand. The reply is copied into unmanaged memory, and a
 * 32-bit entry count is read from its start. For each entry an address pointer is read, and the
 * address bytes are read at fixed offsets from that pointer. The resulting IPAddress values are
 * returned in an ArrayList.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Collections;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Ixvazo {
	internal sealed class NetworkAddressHelper {
		private const Int32 AddressListQuery = 0x48000016;
		/// <summary>
		/// ipv6 picks both the socket family and the decoding: either 16 bytes from offset 8 plus a
		/// scope id from offset 24, or 4 bytes from offset 4.
		/// </summary>
		internal static System.Collections.ArrayList GetLocalAddresses(bool ipv6) {
			IntPtr buf = Marshal.AllocHGlobal(2048);
			ArrayList addrs = new ArrayList();
			Socket sock = null;
			if (ipv6 == true) {
				sock = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.IP);
			} else {
				sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
			}
			byte[] outValue = new byte[2048];
			sock.IOControl(AddressListQuery, new byte[0], outValue);
			Marshal.Copy(outValue, 0, buf, outValue.Length);
			int count = Marshal.ReadInt32(buf, 0);
			int off = 0;
			int laddr = IntPtr.Size;
			while (off < count) {
				// laddr starts one pointer width in and grows by two widths per entry, so in a
				// 64-bit process the pointers are read at offsets 8, 24, 40 and so on.
				IntPtr info = Marshal.ReadIntPtr(new IntPtr(buf.ToInt64() + laddr));
				IPAddress ip;
				if (ipv6 == true) {
					byte[] b = new byte[16];
					for (int i = 0; i < b.Length; i++) {
						b[i] = Marshal.ReadByte(info, 8 + i);
					}
					ip = new IPAddress(b);
					ip.ScopeId = Marshal.ReadInt32(info, 24);
				} else {
					byte[] b = new byte[4];
					for (int i = 0; i < b.Length; i++) {
						b[i] = Marshal.ReadByte(info, 4 + i);
					}
					ip = new IPAddress(b);
				}
				addrs.Add(ip);
				off++;
				laddr += IntPtr.Size * 2;
			}
			Marshal.FreeHGlobal(buf);
			return addrs;
		}
	}
}
