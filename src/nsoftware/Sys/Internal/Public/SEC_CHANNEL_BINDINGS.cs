/*
 * Header of SSPI channel bindings. Each part (initiator, acceptor, application data) is given by a
 * type, a byte length and an offset counted from the start of this header.
 */
using System.Runtime.InteropServices;
using System.ComponentModel;
namespace nsoftware.Sys.Internal.Public {
	[StructLayout(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct SEC_CHANNEL_BINDINGS {
		public uint dwInitiatorAddrType;
		public uint cbInitiatorLength;
		public uint dwInitiatorOffset;
		public uint dwAcceptorAddrType;
		public uint cbAcceptorLength;
		public uint dwAcceptorOffset;
		public uint cbApplicationDataLength;
		public uint dwApplicationDataOffset;
	}
	
}
