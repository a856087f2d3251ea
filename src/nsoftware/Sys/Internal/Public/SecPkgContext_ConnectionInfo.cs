/*
 * Connection details in sequential order: protocol, then cipher, hash and key-exchange
 * identifiers, each followed by its strength. Field widths and order set the offsets that are
 * read.
 */
using System.Runtime.InteropServices;
using System.ComponentModel;
namespace nsoftware.Sys.Internal.Public {
	[StructLayout(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct SecPkgContext_ConnectionInfo {
		public uint dwProtocol;
		public ushort aiCipher;
		public uint dwCipherStrength;
		public ushort aiHash;
		public uint dwHashStrength;
		public ushort aiExch;
		public uint dwExchStrength;
	}
}
