using System;
using System.Runtime.InteropServices;

namespace Ixvazo
{
	/// <summary>
	/// The names attribute of a security context or credential: one pointer to an ANSI user
	/// name, which the caller frees with FreeContextBuffer.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct AnsiNameAttributes
	{
		internal IntPtr w;
	}
}
