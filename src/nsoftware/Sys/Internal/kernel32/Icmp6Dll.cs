/*
 * Declares two small import classes. k32 exposes kernel32 CloseHandle. psapi exposes
 * process-status functions that list a process's modules, read a module's base name, map an
 * address to a file name, and read working-set entries.
 */
using System;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;

namespace nsoftware.Sys.Internal.kernel32 {
	internal class k32 {
		[DllImport("kernel32.dll", SetLastError=true)]
		internal static extern bool CloseHandle(IntPtr hHandle);

	}
}


namespace nsoftware.Sys.Internal.psapi {
	internal class psapi {
		/// <summary>
		/// cb is the byte size of lpImageBase, not its element count. lpcbNeeded reports the bytes
		/// needed for all modules.
		/// </summary>
		[DllImport("psapi.dll", SetLastError=true)][System.Security.SuppressUnmanagedCodeSecurity]
		internal static extern bool EnumProcessModules(IntPtr hProcess, [Out] IntPtr[] lpImageBase, int cb, out int lpcbNeeded);

	    /// <summary>
	    /// nSize gives the capacity of lpBaseName in characters, so the StringBuilder must be at
	    /// least that large.
	    /// </summary>
	    [DllImport("psapi.dll")][System.Security.SuppressUnmanagedCodeSecurity]     
		internal static extern int GetModuleBaseName(IntPtr hProcess,IntPtr hModule,[Out] System.Text.StringBuilder lpBaseName,int nSize);

	    [DllImport("psapi.dll")][System.Security.SuppressUnmanagedCodeSecurity]
        internal static extern uint GetMappedFileName([In] IntPtr hProcess,[In] IntPtr lpv, [Out] System.Text.StringBuilder lpFilename,[In] uint nSize);
 
	    /// <summary>
	    /// cb is the byte size of pv, which is filled in place.
	    /// </summary>
	    [DllImport("psapi.dll")][System.Security.SuppressUnmanagedCodeSecurity]
        internal static extern bool QueryWorkingSet(IntPtr hProcess, [In, Out] uint[] pv, uint cb);
	}
}
