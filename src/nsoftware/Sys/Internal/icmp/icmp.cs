/*
 * Declares IP Helper imports for IPv6 echo requests. A handle from Icmp6CreateFile is used by
 * Icmp6SendEcho2 and released with Icmp6CloseHandle. Addresses pass by value as ipv6_address_ex,
 * and the reply goes into caller-owned memory of ReplySize bytes. SuppressUnmanagedCodeSecurity
 * skips the per-call security stack walk.
 */
using System;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;

namespace nsoftware.Sys.Internal.icmp {
	internal class icmp {
		[DllImport("iphlpapi.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true)][System.Security.SuppressUnmanagedCodeSecurity]
		internal static extern IntPtr Icmp6CreateFile();
		[DllImport("iphlpapi.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true)][System.Security.SuppressUnmanagedCodeSecurity]
		internal static extern bool Icmp6CloseHandle(IntPtr icmphandle);	 

		[DllImport("iphlpapi.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true)][System.Security.SuppressUnmanagedCodeSecurity]
		internal static extern uint Icmp6SendEcho2(IntPtr icmphandle, IntPtr hEvent, IntPtr ApcRoutine, IntPtr ApcContext, ipv6_address_ex SourceAddress, ipv6_address_ex DestinationAddress, byte[] RequestData, int RequestSize, IntPtr options, IntPtr ReplyBuffer, uint ReplySize, uint timeout);	 

		/// <summary>
		/// The adapter list is written into caller-owned memory at AdapterAddresses. Size is passed
		/// as a raw pointer to the buffer length.
		/// </summary>
		[DllImport("iphlpapi.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true)][System.Security.SuppressUnmanagedCodeSecurity]
		internal static extern bool GetAdaptersAddresses(int Family, int Flags, IntPtr Reserved, IntPtr AdapterAddresses, IntPtr Size);
	}
}
