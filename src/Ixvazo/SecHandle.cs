using System;
using System.Runtime.InteropServices;

namespace Ixvazo
{
	/// <summary>
	/// Credential or security context handle as the security support provider interface passes it:
	/// two pointer-sized words. A class, so that a missing handle can be null and the native side
	/// fills in the instance passed to it.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal sealed class SecHandle
	{
		
		public IntPtr dwLower;
		
		public IntPtr dwUpper;

		public SecHandle()
		{
			dwLower = IntPtr.Zero;
			dwUpper = IntPtr.Zero;
		}
	}
}
