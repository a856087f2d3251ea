/*
 * Imports two RASAPI32 functions as ANSI. RasEnumConnections fills a caller-sized RasConn array
 * and reports the bytes needed in lpcb and the entries written. RasGetConnectStatus fills a
 * RasConnStatus for one handle.
 */
using System;
using System.Runtime.InteropServices;

using nsoftware.Sys.Internal.Public;


namespace nsoftware.Sys.Internal {
	internal partial class System32 {

		[DllImport("RASAPI32.dll", CharSet=CharSet.Ansi, SetLastError=true)]
		internal static extern uint RasEnumConnections(
			[Out] System32.RasConn[] lprasconn,
			ref uint lpcb,
			out uint lpcConnections);

		[DllImport("RASAPI32.dll", CharSet=CharSet.Ansi, SetLastError=true)]
		internal static extern uint RasGetConnectStatus(
			IntPtr hrasconn,
			ref RasConnStatus lprasconnstatus);

	}	
}
