using System.Runtime.InteropServices;

namespace Ixvazo
{
	/// <summary>
	/// Native layout of the chain policy parameters (CERT_CHAIN_POLICY_PARA): size, flags and the
	/// policy's extra parameters.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct ChainPolicyRequest
	{
		public int y;
		public int k;
		public void* bii;
	}
}
