/*
 * Wraps kernel32 and coredll calls for time conversion, raw memory copies, error text and OS
 * version queries, with each wrapper choosing its import from Environment.OSVersion.Platform and
 * throwing SystemException when no branch applies. FormatFileTime chains ToLocalFileTime and
 * ToSystemTime, then fills a caller-supplied format string using MonthNames. The version helpers
 * read the product type or version numbers through GetVersionEx, and GetWindowsVersion first tries
 * RtlGetVersion, resolved at run time with LoadLibrary and GetProcAddress, packing major and minor
 * into one int. Is64BitOperatingSystem combines pointer size with IsWow64Process.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;

namespace Ixvazo {
	/// <summary>
	/// Holds no instance state: every member is static or const.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class SystemInterop {
		#region Windows API Entry Points
		/// <summary>
		/// These three imports are public; GetWindowsVersion uses them to locate RtlGetVersion at
		/// run time instead of binding it statically.
		/// </summary>
		[DllImport(Kernel32Library, CallingConvention = CallingConvention.StdCall,
			EntryPoint = "LoadLibrary")]
		public static extern System.IntPtr LoadLibrary(string fileName);
		[DllImport(Kernel32Library, CallingConvention = CallingConvention.StdCall,
			EntryPoint = "GetProcAddress")]
		public static extern System.IntPtr GetProcAddress(System.IntPtr module, string procName);
		[DllImport(Kernel32Library, CallingConvention = CallingConvention.StdCall,
			EntryPoint = "FreeLibrary")]
		public static extern bool FreeLibrary(System.IntPtr module);
		#endregion
		
		// Kernel32 Imports
		const string Kernel32Library = "kernel32.dll";
		const string CoreDllLibrary = "coredll.dll";

		const int FormatMessageAllocateBuffer = 0x00000100;
		const int FormatMessageIgnoreInserts = 0x00000200;
		const int FormatMessageFromString = 0x00000400;
		const int FormatMessageFromHModule = 0x00000800;
		const int FormatMessageFromSystem = 0x00001000;
		const int FormatMessageArgumentArray = 0x00002000;
		const int FormatMessageMaxWidthMask = 0xff;

		/// <summary>
		/// ValueOne is the product type that IsNonWorkstation treats as a workstation.
		/// </summary>
		internal const byte ValueOne = 1;
		internal const byte ValueTwo = 2;
		internal const byte ValueThree = 3;

		/// <summary>
		/// Takes raw byte pointers, so callers must pin or stack-allocate both regions and
		/// guarantee that length bytes are valid in each.
		/// </summary>
		[DllImport(Kernel32Library, CallingConvention=CallingConvention.StdCall, EntryPoint="RtlMoveMemory")]
		private static unsafe extern int NativeMoveMemory(
			byte* destination, byte* source,
			int length
		);

		[DllImport(Kernel32Library, CallingConvention=CallingConvention.StdCall, EntryPoint="FileTimeToLocalFileTime")]
		private static unsafe extern bool NativeFileTimeToLocalFileTime(MYFILETIME* fileTime, MYFILETIME* localFileTime);

		[DllImport(CoreDllLibrary, CallingConvention=CallingConvention.StdCall, EntryPoint="FileTimeToLocalFileTime")]
		private static unsafe extern bool CeFileTimeToLocalFileTime(MYFILETIME* fileTime, MYFILETIME* localFileTime);

		[DllImport(Kernel32Library, CallingConvention=CallingConvention.StdCall, EntryPoint="FileTimeToSystemTime")]
		private static unsafe extern bool NativeFileTimeToSystemTime(
			MYFILETIME* fileTime,
			SYSTEMTIME* systemTime
		);
		[DllImport(CoreDllLibrary, CallingConvention=CallingConvention.StdCall, EntryPoint="FileTimeToSystemTime")]
		private static unsafe extern bool CeFileTimeToSystemTime(
			MYFILETIME* fileTime,
			SYSTEMTIME* systemTime
		); 
		[DllImport(Kernel32Library, CallingConvention=CallingConvention.StdCall, EntryPoint="GetSystemTime")]
		private static extern bool NativeGetSystemTime(ref SYSTEMTIME systemTime);

		[DllImport(CoreDllLibrary, CallingConvention=CallingConvention.StdCall, EntryPoint="GetSystemTime")]
		private static extern bool CeGetSystemTime(ref SYSTEMTIME systemTime);

		[DllImport(Kernel32Library, CallingConvention=CallingConvention.StdCall, EntryPoint="SystemTimeToFileTime")]
		private static extern bool NativeSystemTimeToFileTime(
			ref SYSTEMTIME systemTime,
			ref MYFILETIME fileTime
		);

		[DllImport(CoreDllLibrary, CallingConvention=CallingConvention.StdCall, EntryPoint="SystemTimeToFileTime")]
		private static extern bool CeSystemTimeToFileTime(
			ref SYSTEMTIME systemTime,
			ref MYFILETIME fileTime
		);

		[DllImport(Kernel32Library, CallingConvention=CallingConvention.StdCall, EntryPoint="GetLastError")]
		private static extern int NativeGetLastError();

		[DllImport(CoreDllLibrary, CallingConvention=CallingConvention.StdCall, EntryPoint="GetLastError")]
		private static extern int CeGetLastError();

		[DllImport(Kernel32Library, CallingConvention=CallingConvention.StdCall,
			CharSet=CharSet.Auto, EntryPoint="FormatMessage"
		)]
		private static extern int NativeFormatMessage(
			int flags,
			IntPtr lpSource,
			int messageId,
			int languageId,
			[MarshalAs(UnmanagedType.LPTStr)] ref string buffer,
			int size,
			IntPtr arguments
		);

		[DllImport(CoreDllLibrary, CallingConvention=CallingConvention.StdCall,
			CharSet=CharSet.Auto, EntryPoint="FormatMessage"
		)]
		private static extern int CeFormatMessage(
			int flags,
			IntPtr lpSource,
			int messageId,
			int languageId,
			[MarshalAs(UnmanagedType.LPTStr)] ref string buffer,
			int size,
			IntPtr arguments
		);

		// Additional headers
		internal static unsafe string FormatFileTime(MYFILETIME b, string fmt) {
			// b is a by-value copy, so &b points at this method's own copy. An empty string comes
			// back if either conversion fails.
			SYSTEMTIME systemTime;
			MYFILETIME localFileTime;
			if(ToLocalFileTime(&b, &localFileTime) == false) {
				return "";
			}
			if(ToSystemTime(&localFileTime, &systemTime) == false) {
				return "";
			}
			// Format arguments are, in order, {0} day, {1} month abbreviation, {2} year, {3} hour,
			// {4} minute and {5} second. wMonth of 1 to 12 indexes MonthNames directly.
			return String.Format(fmt, systemTime.wDay, MonthNames[(int)systemTime.wMonth],
				systemTime.wYear, systemTime.wHour, systemTime.wMinute, systemTime.wSecond
			);
		}
		
		internal static unsafe int MoveMemory(byte* destination, byte* source, int length) {
			// On Windows NT the copy goes through RtlMoveMemory and its return value is passed
			// back.
			if(Environment.OSVersion.Platform == PlatformID.Win32NT) {
				return NativeMoveMemory(destination, source, length);
			}
			else if(Environment.OSVersion.Platform == PlatformID.WinCE) {
				// CE has no RtlMoveMemory import here, so bytes are copied forward one at a time
				// and 0 is returned.
				for(int i = 0; i < length; i++)
					destination[i] = source[i];
				return 0;
			}
			else {
				throw new SystemException(String.Format(
					"RtlMoveMemory not supported on current operating system ({0}).",
					Environment.OSVersion.ToString()
				));
			}
		}
		
		internal static unsafe bool ToLocalFileTime(MYFILETIME* fileTime, MYFILETIME* localFileTime) {
			// Converts a UTC file time to local file time through the platform's
			// FileTimeToLocalFileTime import.
			if(System.Environment.OSVersion.Platform == System.PlatformID.Win32NT) {
				return NativeFileTimeToLocalFileTime(fileTime, localFileTime);
			} else if(System.Environment.OSVersion.Platform == System.PlatformID.WinCE) {
				return CeFileTimeToLocalFileTime(fileTime, localFileTime);
			} else {
				throw new SystemException(String.Format(
					"FileTimeToLocalFileTime not supported on current operating system ({0}).",
					Environment.OSVersion.ToString()
				));
			}
		}
		internal static unsafe bool ToSystemTime(MYFILETIME* fileTime, SYSTEMTIME* systemTime) {
			// Splits a file time into SYSTEMTIME fields through the platform's
			// FileTimeToSystemTime import.
			if(System.Environment.OSVersion.Platform == System.PlatformID.Win32NT) {
				return NativeFileTimeToSystemTime(fileTime, systemTime);
			} else if(System.Environment.OSVersion.Platform == System.PlatformID.WinCE) {
				return CeFileTimeToSystemTime(fileTime, systemTime);
			} else {
				throw new SystemException(String.Format(
					"FileTimeToSystemTime not supported on current operating system ({0}).",
					Environment.OSVersion.ToString()
				));
			}
		}
		internal static bool GetCurrentSystemTime(ref SYSTEMTIME systemTime) {
			// Fills systemTime with the current UTC time from the platform's GetSystemTime import.
			if(System.Environment.OSVersion.Platform == System.PlatformID.Win32NT) {
				return NativeGetSystemTime(ref systemTime);
			} else if(System.Environment.OSVersion.Platform == System.PlatformID.WinCE) {
				return CeGetSystemTime(ref systemTime);
			} else {
				throw new SystemException(String.Format(
					"GetSystemTime not supported on current operating system ({0}).",
					Environment.OSVersion.ToString()
				));
			}
		}
		internal static bool ToFileTime(ref SYSTEMTIME systemTime, ref MYFILETIME fileTime) {
			// Reverse of ToSystemTime: packs SYSTEMTIME fields into a file time.
			if(System.Environment.OSVersion.Platform == System.PlatformID.Win32NT) {
				return NativeSystemTimeToFileTime(ref systemTime, ref fileTime);
			} else if(System.Environment.OSVersion.Platform == System.PlatformID.WinCE) {
				return CeSystemTimeToFileTime(ref systemTime, ref fileTime);
			} else {
				throw new SystemException(String.Format(
					"SystemTimeToFileTime not supported on current operating system ({0}).",
					Environment.OSVersion.ToString()
				));
			}
		}
		
		internal static int GetLastErrorCode() {
			// Same platform dispatch as QosInterop.GetLastErrorCode, kept separately in this
			// class.
			if(System.Environment.OSVersion.Platform == System.PlatformID.Win32NT) {
				return NativeGetLastError();
			} else if(System.Environment.OSVersion.Platform == System.PlatformID.WinCE) {
				return CeGetLastError();
			} else {
				throw new SystemException(String.Format(
					"GetLastError not supported on current operating system ({0}).",
					Environment.OSVersion.ToString()
				));
			}
		}
		
		private static int FormatMessage(
			int flags, IntPtr lpSource, int messageId, int languageId, ref string buffer,
			int size, IntPtr arguments
		) {
			// Private; GetLastErrorMessage is its only caller.
			if(System.Environment.OSVersion.Platform == System.PlatformID.Win32NT) {
				return NativeFormatMessage(flags, lpSource, messageId, languageId, ref buffer, size, arguments);
			} else if(System.Environment.OSVersion.Platform == System.PlatformID.WinCE) {
				return CeFormatMessage(flags, lpSource, messageId, languageId, ref buffer, size, arguments);
			} else {
				throw new SystemException(String.Format(
					"FormatMessage not supported on current operating system ({0}).",
					Environment.OSVersion.ToString()
				));
			}
		}
		internal static string GetLastErrorMessage() {
			// The return value of FormatMessage is ignored. The method returns whatever text the
			// call leaves in buffer, without trimming line breaks or appending the code, unlike
			// QosInterop.FormatErrorMessage.
			System.Int32 flags = 4864; // FORMAT_MESSAGE_FROM_SYSTEM | FORMAT_MESSAGE_IGNORE_INSERTS | FORMAT_MESSAGE_ALLOCATE_BUFFER;
			string buffer = "";
			FormatMessage(flags, IntPtr.Zero, GetLastErrorCode(),
				0, ref buffer, 0, IntPtr.Zero);
			return buffer;
		}
		/// <summary>
		/// Sequential layout for GetVersionEx. StructSize must be set to Marshal.SizeOf of this
		/// struct before the call, and ServicePackName is stored inline as a fixed 128-character
		/// string.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct OsVersionInfoEx {
			public int StructSize;
			public int MajorVersion;
			public int MinorVersion;
			public int BuildNumber;
			public int PlatformId;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public string ServicePackName;
			public System.Int16 ServicePackMajor;
			public System.Int16 ServicePackMinor;
			public System.Int16 SuiteMask;
			public byte ProductType;
			public byte Reserved;
		}
		
		/// <summary>
		/// Has no coredll twin, and is called only inside Win32NT branches.
		/// </summary>
		[DllImport(Kernel32Library, CallingConvention=CallingConvention.StdCall, EntryPoint="GetVersionEx")]
		internal static extern bool GetVersionEx(ref OsVersionInfoEx versionInfo);

		internal static bool IsNonWorkstation() {
			// Returns false only when GetVersionEx succeeds and reports ProductType equal to
			// ValueOne. Any other product type, or a failed call, returns true. Non-NT platforms
			// throw.
			if(System.Environment.OSVersion.Platform == System.PlatformID.Win32NT) {
				OsVersionInfoEx tagOSVERSIONINFO = new OsVersionInfoEx();
				tagOSVERSIONINFO.StructSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(OsVersionInfoEx));
				if(GetVersionEx(ref tagOSVERSIONINFO) == true) {
					if(tagOSVERSIONINFO.ProductType == ValueOne) {
						return false;
					}
				}
				return true;
			} else {
				throw new SystemException(String.Format(
					"FormatMessage not supported on current operating system ({0}).",
					Environment.OSVersion.ToString()
				));
			}
		}

		internal static int GetWindowsVersion() {
			// Tries RtlGetVersion first and falls back to GetVersionEx if the module or function
			// cannot be found, the call returns non-zero, or anything throws. Both paths pack the
			// result the same way.
			if (System.Environment.OSVersion.Platform == System.PlatformID.Win32NT)
			{
				try
				{
					IntPtr lib = SystemInterop.LoadLibrary("");
					if (lib != IntPtr.Zero)
					{
						// RtlGetVersion is found by name in the loaded module and called through a
						// marshalled delegate; a status of 0 counts as success.
						IntPtr rtlGetVersion = SystemInterop.GetProcAddress(lib, "RtlGetVersion");
						if (rtlGetVersion != IntPtr.Zero)
						{
							RtlGetVersionDelegate getVersion = (RtlGetVersionDelegate)Marshal.GetDelegateForFunctionPointer(rtlGetVersion, typeof(RtlGetVersionDelegate));
							OsVersionInfo version = new OsVersionInfo();
							// Packs major into the upper 16 bits and minor into the lower 16 bits.
							// For example, version 6.1 gives (6 << 16) + 1 = 393217, so packed
							// values order the same way as version numbers.
							if (getVersion != null && getVersion(ref version) == 0)
								return (version.MajorVersion << 16) + (version.MinorVersion & 0xffff);

						}
						// Reached only when the RtlGetVersion path did not return a result.
						SystemInterop.FreeLibrary(lib);
					}
				}
				catch { /* fall back to GetVersionEx */ }

				// Fallback path, reached after any failure or exception in the block above.
				OsVersionInfoEx tagOSVERSIONINFO = new OsVersionInfoEx();
				tagOSVERSIONINFO.StructSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(OsVersionInfoEx));
				if (GetVersionEx(ref tagOSVERSIONINFO) == true)
					return (tagOSVERSIONINFO.MajorVersion << 16) + (tagOSVERSIONINFO.MinorVersion & 0xffff);

				// Both version sources failed on an NT system.
				throw new SystemException(String.Format(
					"Failed to get Win32NT version ({0})", Environment.OSVersion.ToString()));
			}

			// Every non-NT platform ends here.
			throw new SystemException(String.Format(
				"FormatMessage not supported on current operating system ({0}).",
				Environment.OSVersion.ToString()
			));
		}

		internal static bool Is64BitOperatingSystem()
		{
			// An 8-byte pointer means this is a 64-bit process, which can only run on a 64-bit OS.
			if (IntPtr.Size == 8)
				return true;	

			// && binds tighter than ||, so this reads (Major 5 and Minor at least 1) or Major 6
			// and above. Version 5.0 returns false, while 5.2 and 6.x go on to the WOW64 check.
			if (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor >= 1 || Environment.OSVersion.Version.Major >= 6)
			{
				// The Process object is disposed when the block ends, and its handle is used only
				// inside it.
				using (Process p = Process.GetCurrentProcess())
				{
					bool retVal;

					// A failed IsWow64Process call is reported as not 64-bit. On success retVal is
					// true only for a 32-bit process running under WOW64.
					if (!IsWow64Process(p.Handle, out retVal))
					{
						return false;
					}

					return retVal;
				}
			}
			else
			{
				return false;
			}
		}
		
		/// <summary>
		/// Shorter sequential layout passed to RtlGetVersion, with CsdVersion stored inline as a
		/// fixed 128-character string.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct OsVersionInfo
		{
			public Int32 StructSize;
			public Int32 MajorVersion;
			public Int32 MinorVersion;
			public Int32 BuildNumber;
			public Int32 PlatformId;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
			public string CsdVersion;
		}
		
		/// <summary>
		/// Winapi selects the platform's default convention. The int result is treated as success
		/// only when it is 0.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Winapi)]
		private delegate int RtlGetVersionDelegate(ref OsVersionInfo versionInfo);

		/// <summary>
		/// Sets lpSystemInfo through the out parameter; the bool return reports only whether the
		/// call itself worked.
		/// </summary>
		[DllImport(Kernel32Library, CallingConvention = CallingConvention.StdCall, EntryPoint = "IsWow64Process")]
		private static extern bool IsWow64Process([In] IntPtr hProcess, out bool lpSystemInfo);

		/// <summary>
		/// Index 0 is empty so that SYSTEMTIME month numbers 1 to 12 index the matching
		/// abbreviation without subtracting one.
		/// </summary>
		private static string[] MonthNames = {"", "Jan", "Feb", "Mar", "Apr", "May", "Jun",
			"Jul", "Aug", "Sep", "Oct", "Nov", "Dec"
		}; // used by FormatFileTime()
	}
}
