/*
 * Holds the certificate, content bytes and text fields for one signing. The strings default to
 * empty and Content to SecurityProvider.EmptyBytes.
 */
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Ixvazo
{
	internal sealed class SigningOptions
	{
		public SigningOptions()
		{
		}

		public CertificateManager2 Certificate;

		public byte[] Content = Ixvazo.SecurityProvider.EmptyBytes;

		public string Reason = "";

		public string Location = "";

		public string ContactInfo = "";

		public string Title = "";
	}
}
