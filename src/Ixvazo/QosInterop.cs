/*
 * Wraps Win32 and Windows CE system calls behind static methods, each of which picks the
 * kernel32.dll or coredll.dll import by checking Environment.OSVersion.Platform and throws
 * SystemException on any other platform, except the performance counter readers, which return
 * false. The memory helpers allocate zero-filled LocalAlloc blocks and copy byte arrays into and
 * out of them, turning native failures into CSystemException built from the thread's last error
 * code. The qWave wrappers refuse to run below Windows NT 6, and ApplySocketQos chains them: it
 * creates a QoS handle once, drops any previous flow, adds the socket to a new flow and can set an
 * outgoing DSCP value. The caller owns the handle and the flow id and passes both by ref, so they
 * persist between calls.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;

namespace Ixvazo {
	/// <summary>
	/// Holds no instance state: every member is static or const. EditorBrowsable Never keeps the
	/// class out of IntelliSense.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class QosInterop {
		
		// Kernel32 Imports
		const string Kernel32Library = "Kernel32.dll";
		/// <summary>
		/// Windows CE counterpart of kernel32.dll. Each kernel32 import below has a Ce twin bound
		/// to the same entry point in this library, and the wrappers choose between them at run
		/// time.
		/// </summary>
		const string CoreDllLibrary = "coredll.dll";
		[DllImport(Kernel32Library, CallingConvention=CallingConvention.StdCall, EntryPoint="LocalAlloc")]
		private static extern IntPtr NativeLocalAlloc(int uFlags, int uBytes);

		[DllImport(CoreDllLibrary, CallingConvention=CallingConvention.StdCall, EntryPoint="LocalAlloc")]
		private static extern IntPtr CeLocalAlloc(int uFlags, int uBytes);

		[DllImport(Kernel32Library, CallingConvention=CallingConvention.StdCall, EntryPoint="LocalFree")]
		private static extern IntPtr NativeLocalFree(IntPtr hMem);

		[DllImport(CoreDllLibrary, CallingConvention=CallingConvention.StdCall, EntryPoint="LocalFree")]
		private static extern IntPtr CeLocalFree(IntPtr hMem);

		[DllImport(Kernel32Library, CallingConvention=CallingConvention.StdCall, EntryPoint="QueryPerformanceCounter")]
		private static extern bool NativeQueryPerformanceCounter(ref long lpPerformanceCount);

		[DllImport(CoreDllLibrary, CallingConvention=CallingConvention.StdCall, EntryPoint="QueryPerformanceCounter")]
		private static extern bool CeQueryPerformanceCounter(ref long lpPerformanceCount);

		[DllImport(Kernel32Library, CallingConvention=CallingConvention.StdCall, EntryPoint="QueryPerformanceFrequency")]
		private static extern bool NativeQueryPerformanceFrequency(ref long lpFrequency);

		[DllImport(CoreDllLibrary, CallingConvention=CallingConvention.StdCall, EntryPoint="QueryPerformanceFrequency")]
		private static extern bool CeQueryPerformanceFrequency(ref long lpFrequency);

		[DllImport(Kernel32Library, CallingConvention=CallingConvention.StdCall, EntryPoint="GetLastError")]
		private static extern int NativeGetLastError();

		[DllImport(CoreDllLibrary, CallingConvention=CallingConvention.StdCall, EntryPoint="GetLastError")]
		private static extern int CeGetLastError();

		[DllImport(Kernel32Library, CallingConvention=CallingConvention.StdCall, EntryPoint="SetLastError")]
		private static extern void NativeSetLastError(int dwErrorCode);

		[DllImport(CoreDllLibrary, CallingConvention=CallingConvention.StdCall, EntryPoint="SetLastError")]
		private static extern void CeSetLastError(int dwErrorCode);

		/// <summary>
		/// CharSet.Auto resolves to the Unicode FormatMessageW on Windows NT, and the LPTStr buffer
		/// is marshalled to match that width.
		/// </summary>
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

		// qWave Imports (vista+ only)
		const string User32Library = "user32.dll";
		/// <summary>
		/// P/Invoke binds qwave.dll only on the first call into it, so the OS version checks in the
		/// Qos wrappers make older systems fail with a SystemException before the library is ever
		/// loaded.
		/// </summary>
		const string QwaveLibrary = "qwave.dll";

		[DllImport(QwaveLibrary, CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto, EntryPoint="QOSCreateHandle")]
		private static extern bool NativeQosCreateHandle(ref QosVersion QOSVersion, ref IntPtr QOSHandle);

		[DllImport(QwaveLibrary, CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto, EntryPoint="QOSCloseHandle")]
		private static extern bool NativeQosCloseHandle(IntPtr QOSHandle);

		[DllImport(QwaveLibrary, CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto, EntryPoint="QOSAddSocketToFlow")]
		private static extern bool NativeQosAddSocketToFlow(IntPtr QOSHandle, IntPtr hSocket, byte[] lpAddress, Int16 nAddrLen, Int32 DSCPValue, ref Int32 lpQOSFlowID);

		[DllImport(QwaveLibrary, CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto, EntryPoint="QOSRemoveSocketFromFlow")]
		private static extern bool NativeQosRemoveSocketFromFlow(IntPtr QOSHandle, IntPtr hSocket, Int32 QOSFlowId, Int32 Reserved);

		[DllImport(QwaveLibrary, CharSet=CharSet.Auto, EntryPoint="QOSSetFlow")]
		private static extern bool NativeQosSetFlow(IntPtr QOSHandle, Int32 QOSFlowId, Int32 Operation, Int64 Size, byte[] Buffer, Int32 Flags, IntPtr Overlapped);

		/// <summary>
		/// These two user32 imports are internal and are called directly, with no platform branch
		/// or wrapper in this class.
		/// </summary>
		[DllImport(User32Library, CharSet=CharSet.Auto, EntryPoint="RegisterWindowMessage")]
		internal static extern int RegisterWindowMessage(string message);

		[DllImport(User32Library, CharSet = CharSet.Auto, EntryPoint = "PostMessage")]
		internal static extern bool PostMessage(IntPtr handle, int message, IntPtr wParam, IntPtr lParam);

		// Constants
		const int LocalMemFixed = 0x0;
		const int LocalMemMoveable = 0x00000002;
		const int LocalMemZeroInit = 0x00000040;
		/// <summary>
		/// This is the flag actually passed to LocalAlloc, so every block from AllocHLocal comes
		/// back zero-filled. It has the same value as LocalMemZeroInit.
		/// </summary>
		const int LocalPointerFlags = 0x00000040; // LMEM_ZEROINIT
		const int FormatMessageAllocateBuffer = 0x00000100;
		const int FormatMessageIgnoreInserts = 0x00000200;
		const int FormatMessageFromString = 0x00000400;
		const int FormatMessageFromHModule = 0x00000800;
		const int FormatMessageFromSystem = 0x00001000;
		const int FormatMessageArgumentArray = 0x00002000;
		const int FormatMessageMaxWidthMask = 0xff; // (0x100-1) (FORMAT_MESSAGE_MAX_WIDTH_MASK)
		/// <summary>
		/// ApplySocketQos passes this value into AddSocketToQosFlow on every flow it adds.
		/// </summary>
		const int QosTrafficTypeExcellentEffort = 2;
		/// <summary>
		/// Operation code that ApplySocketQos hands to SetQosFlow when an explicit DSCP value is
		/// requested.
		/// </summary>
		const int QosSetOutgoingDscpValue = 2;

		// Implementation
		internal static IntPtr AllocHLocal(int cbSize) {
			// Returns a zero-filled block of cbSize bytes. A null result from LocalAlloc is turned
			// into a CSystemException carrying GetLastError, so callers never receive IntPtr.Zero.
			// The block must be released with FreeHLocal.
			IntPtr hAddr = System.IntPtr.Zero;
			
			if(System.Environment.OSVersion.Platform == System.PlatformID.Win32NT) {
				hAddr = NativeLocalAlloc(LocalPointerFlags, cbSize);
			} else if(System.Environment.OSVersion.Platform == System.PlatformID.WinCE) {
				hAddr = CeLocalAlloc(LocalPointerFlags, cbSize);
			} else {
				throw new SystemException(String.Format(
					"AllocHLocal not supported on current operating system ({0}).",
					Environment.OSVersion.ToString()
				));
			}

			if(hAddr == IntPtr.Zero) {
				throw new CSystemException(GetLastErrorCode());
			}

			return hAddr;
		}
		
		/// <summary>
		/// LocalFree returns NULL on success and the original handle on failure. Writing its result
		/// back into hRef therefore leaves zero after a successful free, which also tells the
		/// caller the block is gone. A non-zero result falls through to the CSystemException below.
		/// A handle that is already zero is skipped and raises no error.
		/// </summary>
		internal static void FreeHLocal(ref IntPtr hRef) {
			if(hRef != IntPtr.Zero) {
				if(System.Environment.OSVersion.Platform == System.PlatformID.Win32NT) {
					hRef = NativeLocalFree(hRef);
				} else if(System.Environment.OSVersion.Platform == System.PlatformID.WinCE) {
					hRef = CeLocalFree(hRef);
				} else {
					throw new SystemException(String.Format(
						"FreeHLocal not supported on current operating system ({0}).",
						Environment.OSVersion.ToString()
					));
				}
			}
			
			if(hRef != IntPtr.Zero) {
				throw new CSystemException(GetLastErrorCode());
			}
		}
		
		/// <summary>
		/// Unlike the other wrappers, this one returns false on unsupported platforms instead of
		/// throwing, so GetMillisecondTimestamp can fall back to the clock.
		/// </summary>
		internal static bool ReadPerformanceCounter(ref long counter) {
			if(System.Environment.OSVersion.Platform == System.PlatformID.Win32NT) {
				return NativeQueryPerformanceCounter(ref counter);
			} else if(System.Environment.OSVersion.Platform == System.PlatformID.WinCE) {
				return CeQueryPerformanceCounter(ref counter);
			} else {
				return false;
			}
		}
		
		internal static bool ReadPerformanceFrequency(ref long frequency) {
			if(System.Environment.OSVersion.Platform == System.PlatformID.Win32NT) {
				return NativeQueryPerformanceFrequency(ref frequency);
			} else if(System.Environment.OSVersion.Platform == System.PlatformID.WinCE) {
				return CeQueryPerformanceFrequency(ref frequency);
			} else {
				return false;
			}
		}
		
		/// <summary>
		/// Only Win32NT uses the high-resolution counter. CE, any other platform, or a failed
		/// counter or frequency query falls back to DateTime.Now.Ticks / 10000, which converts 100
		/// ns ticks into milliseconds. The two sources count from different starting points, so
		/// timestamps are only comparable with others taken by the same path.
		/// </summary>
		internal static long GetMillisecondTimestamp() {
			if(System.Environment.OSVersion.Platform == System.PlatformID.Win32NT) {
				long counter = 0;
				long frequency = 0;
				if(ReadPerformanceFrequency(ref frequency) == true && ReadPerformanceCounter(ref counter) == true) {
					// The frequency is reduced to counts per millisecond before dividing. For
					// example, a frequency of 10,000,000 gives 10,000 counts per ms, so a counter
					// of 50,000,000 yields 5000.
					return (counter / (frequency / 1000));
				}
			}
			return (DateTime.Now.Ticks / 10000);
		}

		// Read error information
		internal static int GetLastErrorCode() {
			// Reads the thread's error value by calling GetLastError itself through the matching
			// import.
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
		
		internal static void SetLastErrorCode(int errorCode) {
			if(System.Environment.OSVersion.Platform == System.PlatformID.Win32NT) {
				NativeSetLastError(errorCode);
			} else if(System.Environment.OSVersion.Platform == System.PlatformID.WinCE) {
				CeSetLastError(errorCode);
			} else {
				throw new SystemException(String.Format(
					"SetLastError not supported on current operating system ({0}).",
					Environment.OSVersion.ToString()
				));
			}
		}
		
		// Clear error information
		internal static void ClearLastError() {
			// Writes only when a non-zero error is pending, which saves a second native call in
			// the common case.
			if(GetLastErrorCode() != 0) {
				SetLastErrorCode(0);
			}
		}
		
		// Get a descriptive error message string
		internal static int FormatSystemMessage(
			int flags, IntPtr lpSource, int messageId, int languageId, ref string buffer,
			int size, IntPtr arguments
		) {
			// Pass-through to FormatMessage that adds only the platform choice. FormatErrorMessage
			// is the caller in this class.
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
			// Formats whatever error code is current for the thread at the moment of the call, so
			// it must run before any other native call can overwrite that code.
			return FormatErrorMessage(GetLastErrorCode());
		}
		
		internal static string FormatErrorMessage(int errorCode) {
			int dwFlags = 0x1000 | 0x0200 | 0x0100; // FORMAT_MESSAGE_FROM_SYSTEM | FORMAT_MESSAGE_IGNORE_INSERTS | FORMAT_MESSAGE_ALLOCATE_BUFFER;
			string message = "";
			// rc is the number of characters FormatMessage wrote, or 0 on failure. A failure, or a
			// null buffer, produces "Unknown error." instead of the system text.
			int rc = FormatSystemMessage(dwFlags, IntPtr.Zero, errorCode,
				0, ref message, 0, IntPtr.Zero);

			// System messages end with a line break. The loop walks rc back over trailing CR and
			// LF characters, so "text\r\n" with rc 6 becomes "text" with rc 4.
			if(message != null && rc > 0)
			{
				while((message[rc-1] == '\r') || (message[rc-1] == '\n')) rc--;
				message = message.Substring(0, rc);
			}
			else message = "Unknown error.";
			
			// The code is appended in hex after the text. Error 5 prints as "(0x5)", and a
			// negative HRESULT-style int such as -2147024891 prints as "(0x80070005)".
			return String.Format("{0} (0x{1:X})",
				message, errorCode
			);
		}

		internal static bool CreateQosHandle(ref QosVersion QOSVersion, ref IntPtr QOSHandle)
		{
			// qWave calls are allowed only on Windows NT with a major version of 6 or higher;
			// anything else throws before the import is touched.
			if(Environment.OSVersion.Version.Major < 6 || System.Environment.OSVersion.Platform != System.PlatformID.Win32NT) {
				throw new SystemException(String.Format(
					"QOSCreateHandle not supported on current operating system ({0}).",
					Environment.OSVersion.ToString()
				));
			}
			return NativeQosCreateHandle(ref QOSVersion, ref QOSHandle);
		}

		internal static bool CloseQosHandle(IntPtr QOSHandle)
		{
			if(Environment.OSVersion.Version.Major < 6 || System.Environment.OSVersion.Platform != System.PlatformID.Win32NT) {
				throw new SystemException(String.Format(
					"QOSCloseHandle not supported on current operating system ({0}).",
					Environment.OSVersion.ToString()
				));
			}
			return NativeQosCloseHandle(QOSHandle);
		}

		internal static bool AddSocketToQosFlow(IntPtr QOSHandle, System.Net.Sockets.Socket hSocket, System.Net.SocketAddress lpAddress, Int16 nAddrLen, Int32 DSCPValue, ref Int32 lpQOSFlowID)
		{
			if(Environment.OSVersion.Version.Major < 6 || System.Environment.OSVersion.Platform != System.PlatformID.Win32NT) {
				throw new SystemException(String.Format(
					"QOSAddSocketToFlow not supported on current operating system ({0}).",
					Environment.OSVersion.ToString()
				));
			}
			// SocketAddress exposes its bytes only through an indexer, so they are copied into a
			// plain array of lpAddress.Size bytes for marshalling.
			byte[] bytes = new byte[lpAddress.Size];
			for(int x = 0; x < bytes.Length; x++)
				bytes[x] = lpAddress[x];
			// hSocket.Handle supplies the operating system socket handle that qWave expects.
			return NativeQosAddSocketToFlow(QOSHandle, hSocket.Handle, bytes, nAddrLen, DSCPValue, ref lpQOSFlowID);
		}

		internal static bool RemoveSocketFromQosFlow(IntPtr QOSHandle, System.Net.Sockets.Socket hSocket, Int32 QOSFlowId, Int32 Reserved)
		{
			if(Environment.OSVersion.Version.Major < 6 || System.Environment.OSVersion.Platform != System.PlatformID.Win32NT) {
				throw new SystemException(String.Format(
					"QOSRemoveSocketFromFlow not supported on current operating system ({0}).",
					Environment.OSVersion.ToString()
				));
			}
			return NativeQosRemoveSocketFromFlow(QOSHandle, hSocket.Handle, QOSFlowId, Reserved);
		}

		internal static bool SetQosFlow(IntPtr QOSHandle, Int32 QOSFlowId, Int32 Operation, byte[] Buffer)
		{
			if(Environment.OSVersion.Version.Major < 6 || System.Environment.OSVersion.Platform != System.PlatformID.Win32NT) {
				throw new SystemException(String.Format(
					"QOSSetFlow not supported on current operating system ({0}).",
					Environment.OSVersion.ToString()
				));
			}
			// The buffer length is sent as the size argument, Flags is 0, and no OVERLAPPED
			// pointer is passed.
			return NativeQosSetFlow(QOSHandle, QOSFlowId, Operation, Buffer.Length, Buffer, 0, IntPtr.Zero);
		}

		internal static void ConfigureSocketQos(System.Net.Sockets.Socket socketSend, System.Net.Sockets.Socket socketRecv, ref IntPtr h, Int16 dscp, ref Int32 flowid)
		{
			// Passes a null endpoint, so ApplySocketQos uses socketRecv's remote endpoint as the
			// flow destination.
			ConfigureSocketQosEndPoint(socketSend, socketRecv, null, ref h, dscp, ref flowid);
		}

		internal static void ConfigureSocketQosEndPoint(System.Net.Sockets.Socket socketSend, System.Net.Sockets.Socket socketRecv, System.Net.EndPoint ep, ref IntPtr h, Int16 dscp, ref Int32 flowid)
		{
			// Always passes a dscpvalue of 0, so flows set up through this entry point never reach
			// the SetQosFlow step.
			ApplySocketQos(socketSend, socketRecv, ep, ref h, dscp, ref flowid, 0);
		}

		internal static void ApplySocketQos(System.Net.Sockets.Socket socketSend, System.Net.Sockets.Socket socketRecv, System.Net.EndPoint ep, ref IntPtr h, Int16 dscp, ref Int32 flowid, int dscpvalue)
		{
			// Nothing is done when both dscp and dscpvalue are zero. Either one being non-zero is
			// enough to continue.
			if(dscp == 0 && dscpvalue == 0) return;

			// Create qWave handle if we don't already have one
			if(h == IntPtr.Zero) {
				// The handle is created once with version 1.0 and then reused across calls through
				// the ref parameter. CloseQosHandle is the only code here that releases it.
				QosVersion qosver = new QosVersion();
				qosver.MajorVersion = 1;
				qosver.MinorVersion = 0;
				if(!CreateQosHandle(ref qosver, ref h)) {
					throw new Exception("Could not initialize the QOS/QWave subsystem (error " + GetLastErrorCode() + ").");
				}
			}

			// Remove old flow id (if it exists)
			if(socketSend != null && flowid != 0) {
				// The removal result is ignored, and flowid is reset either way, so later steps
				// start from a clean id.
				RemoveSocketFromQosFlow(h, socketSend, flowid, 0);
				flowid = 0;
			}

			// No socket to add?  Just quit
			if(socketRecv == null) return;

			// Add new QOS flow
			if(!AddSocketToQosFlow(h, socketRecv, ep != null ? ep.Serialize() : socketRecv.RemoteEndPoint.Serialize(), dscp, QosTrafficTypeExcellentEffort, ref flowid)) {
				// The destination passed above is ep serialized when it is given, or otherwise
				// socketRecv.RemoteEndPoint. On failure flowid is zeroed so the next call does not
				// try to remove a flow that was never added.
				flowid = 0;
				throw new Exception("Could not set QOS parameters on socket (error " + GetLastErrorCode() + ").");
			}

			if(dscpvalue > 0) {
				// The int is sent as the 4 bytes from BitConverter in machine byte order. For
				// example, a dscpvalue of 46 becomes a 4-byte buffer with Size 4.
				if(!SetQosFlow(h, flowid, QosSetOutgoingDscpValue, BitConverter.GetBytes(dscpvalue))) {
					throw new Exception("Could not set QOS DSCP Value on socket (error " + GetLastErrorCode() + ").");
				}
			}
		}

		/// <summary>
		/// Returns null for a zero pointer. Otherwise it copies exactly length bytes, which the
		/// caller must ensure are readable at hraw.
		/// </summary>
		internal static byte[] CopyBytesFromPointer(IntPtr hraw, int length) {
			if (hraw == IntPtr.Zero)
				return null;
			byte[] result = new byte[length];
			Marshal.Copy(hraw, result, 0, length);
			return result;
		}
      
		internal static IntPtr BytesToHLocal(byte[] bytes) {
			// Allocates a block the size of the whole array and copies it in. The result must be
			// freed with FreeHLocal.
			return AllocBytesToHLocal(bytes, 0, bytes.Length);
		}

		internal static IntPtr AllocBytesToHLocal(byte[] bytes, int offset, int byteCount)
		{
			// A null array yields IntPtr.Zero rather than an allocation. Otherwise the entire
			// array, starting at index 0, is copied into a fresh zero-filled block from
			// AllocHLocal.
			if (bytes == null) return IntPtr.Zero;
			IntPtr rv = AllocHLocal(bytes.Length);
			Marshal.Copy(bytes, 0, rv, bytes.Length);
			return rv;
		}
		
		/// <summary>
		/// Two sequential ushorts form the 4-byte version structure that QOSCreateHandle reads;
		/// ApplySocketQos fills it as 1.0.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct QosVersion
		{
			public ushort MajorVersion;
			public ushort MinorVersion;
		};
	}
}
