/*
 * One entry of the list that System32.RasEnumConnections writes into a RasConn array. It holds a
 * handle, three inline ANSI strings of 256, 17 and 128 characters, and a pointer-sized field.
 * Pack=1 removes padding, so the entry size depends on the pointer width.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using nsoftware.Sys.Internal.Public;

namespace nsoftware.Sys.Internal {
	internal partial class System32 {
		[StructLayout(LayoutKind.Sequential, Pack=1, CharSet=CharSet.Ansi)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		internal struct RasConn {
			public int dwParams;
			public IntPtr hRasConn;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
			public string szEntryName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=17)]
			public string szDeviceType;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
			public string szDeviceString;
			public IntPtr hdlTerminate;
		}
	}
}
