using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
namespace nsoftware.Sys.Internal.Public {
	/// <summary>
	/// Pack=1 leaves no padding: Address takes 26 bytes, so Status is at offset 26 and
	/// RoundTripTime at 30.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack=1, CharSet=CharSet.Ansi)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct icmp6_echo_reply {
		public ipv6_address_ex Address;
		public uint Status;        /* Reply IP_STATUS */
		public uint RoundTripTime;  /* RTT in milliseconds */
		public IntPtr Data;         /* reply data - IntPtr to managed or unmanaged buffer allocated by caller */
		//IP6_OPTION_INFORMATION not used
	}
	 
}
