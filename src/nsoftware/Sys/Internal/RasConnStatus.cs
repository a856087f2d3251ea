/*
 * The status record that System32.RasGetConnectStatus fills through a ref parameter. It holds the
 * state, an error code, and inline ANSI strings of 17, 128 and 260 characters. Pack=1 removes
 * padding, so field order and sizes give the exact byte layout.
 */
using System.Runtime.InteropServices;
using System.ComponentModel;
using nsoftware.Sys.Internal.Public;

namespace nsoftware.Sys.Internal {
	internal partial class System32 {
		[StructLayout(LayoutKind.Sequential, Pack=1, CharSet=CharSet.Ansi)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		internal struct RasConnStatus {
			public int dwSize;
			public int rasconnstate;
			public int dwError;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=17)]
			public string szDeviceType;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
			public string szDeviceName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)]
			public string szPhoneNumber;
		}
	}
}
