/*
 * Describes an SSPI buffer list: version, entry count, and a pointer to the first of cBuffers
 * SecBuffer entries.
 */
using System.Runtime.InteropServices;
using System.ComponentModel;
namespace nsoftware.Sys.Internal.Public {
	[StructLayout(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct SecBufferDesc {
		public uint ulVersion;
		public uint cBuffers;
		public unsafe SecBuffer* pBuffers;
	}
	
}
