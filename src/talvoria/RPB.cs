/*
 * A mutable holder for an iTs, a byte array starting as RHH.kzw, and four strings starting empty.
 */
using System.Net.Sockets;

namespace talvoria
{
	internal sealed class RPB {
		public iTs T;
		public byte[] K = RHH.kzw;
		public string D = "";
		public string N = "";
		public string t = "";
		public string m = "";
	}
}
