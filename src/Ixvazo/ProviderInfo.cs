using System;
using System.Runtime.InteropServices;

namespace Ixvazo
{
	/// <summary>
	/// Native layout of a certificate's key provider record (CRYPT_KEY_PROV_INFO): container name,
	/// provider name, provider type, flags, provider parameters and key spec.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct ProviderInfo
	{
		public char* l;
		public char* r;
		public uint x;
		public uint bia;
		public uint ParamCount;
		public IntPtr Params;
		public uint e;
	}
}
