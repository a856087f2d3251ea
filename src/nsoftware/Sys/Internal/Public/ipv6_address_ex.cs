/*
 * An IPv6 socket address packed with no padding: 2 + 4 + 16 + 4 = 26 bytes. Address is marshaled
 * inline as 16 bytes.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
namespace nsoftware.Sys.Internal.Public {
	[StructLayout(LayoutKind.Sequential, Pack=1, CharSet=CharSet.Ansi)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct ipv6_address_ex {
		public Int16 Port;		//u_short
		public Int32 FlowInfo;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst=16)]
		public byte[] Address;	//tIN6_ADDR
		public uint ScopeID;
	}	
}
