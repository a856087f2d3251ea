/*
 * Three 32-bit values in native order, giving token type, alert type and alert number for a
 * Schannel alert.
 */
using System.Runtime.InteropServices;
using System.ComponentModel;
namespace nsoftware.Sys.Internal.Public {
	[StructLayout(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct SCHANNEL_ALERT_TOKEN {
		public uint dwTokenType;
		public uint dwAlertType;
		public uint dwAlertNumber;
	}
	
}
