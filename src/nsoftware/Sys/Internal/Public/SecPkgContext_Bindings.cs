/*
 * Gives the byte length of the block at Bindings, which begins with a SEC_CHANNEL_BINDINGS header.
 */
using System.Runtime.InteropServices;
using System.ComponentModel;
namespace nsoftware.Sys.Internal.Public {
	[StructLayout(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct SecPkgContext_Bindings {
		public uint BindingsLength;
		public unsafe SEC_CHANNEL_BINDINGS* Bindings;
	}

}
