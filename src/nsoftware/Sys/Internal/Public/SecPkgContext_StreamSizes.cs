/*
 * Five 32-bit sizes in native order: header, trailer, largest message, buffer count and block
 * size.
 */
using System.Runtime.InteropServices;
using System.ComponentModel;
namespace nsoftware.Sys.Internal.Public {
	[StructLayout(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct SecPkgContext_StreamSizes {
		public int cbHeader;
		public int cbTrailer;
		public int cbMaximumMessage;
		public int cBuffers;
		public int cbBlockSize;
	}
	
}
