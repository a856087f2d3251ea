using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;

namespace Ixvazo
{
	/// <summary>
	/// Native layout of one element of a simple chain (CERT_CHAIN_ELEMENT): the certificate, its
	/// trust status and the usage and revocation details.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct CertChainElement
	{
		public int Size;
		public CERT_CONTEXT* Certificate;
		public CERT_TRUST_STATUS TrustStatus;
		public void* RevocationInfo;
		public void* IssuanceUsage;
		public void* ApplicationUsage;
		public char* ExtendedErrorInfo;
	}
}
