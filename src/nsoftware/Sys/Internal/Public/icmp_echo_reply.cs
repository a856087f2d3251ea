using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
namespace nsoftware.Sys.Internal.Public {
	/// <summary>
	/// Pack=4 puts Data at offset 16 and Options at 20 on 32-bit (28 bytes in all), or at 24 on
	/// 64-bit (40 bytes in all).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack=4, CharSet=CharSet.Ansi)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct icmp_echo_reply {
		/// <summary>
		/// IPv4 address as a 32-bit value in network byte order.
		/// </summary>
		public int Address;     /* Replying address */
		public int Status;      /* Reply IP_STATUS */
		public int RoundTripTime;  /* RTT in milliseconds */
		public short DataSize;     /* Reply data size */
		public short Reserved;     /* Reserved size */
		public IntPtr Data;        /* Reply data - IntPtr to managed or unmanaged buffer allocated by caller */
		public ip_option_information Options;  /* Reply options */
	}
	 
}
