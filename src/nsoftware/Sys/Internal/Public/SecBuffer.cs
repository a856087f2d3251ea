/*
 * One SSPI buffer: its byte length, a type code and a raw pointer to memory the caller keeps
 * alive.
 */
using System.Runtime.InteropServices;
using System.ComponentModel;
namespace nsoftware.Sys.Internal.Public {
	[StructLayout(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct SecBuffer {
		public int cbBuffer;
		public uint BufferType;
		public unsafe byte* pvBuffer;
	}
	
}
