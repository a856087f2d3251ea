/*
 * A service entry: ANSI string pointers for name and protocol, with an int aliases field and a
 * 16-bit port.
 */
using System.Runtime.InteropServices;
using System.ComponentModel;
namespace nsoftware.Sys.Internal.Public {
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct servent {
		public string name;
		public int aliases;
		public short port;
		public string protocol;
	} 	
}
