using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Ixvazo;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Security;
using Xunit;

namespace Security.Tests
{
	public class CmsEnvelopeTests
	{
		[Fact]
		public void EnvelopedDataDecryptsWithBouncyCastle()
		{
			byte[] content = Encoding.ASCII.GetBytes("CMS enveloped content");
			using (RSA key = RSA.Create(2048))
			using (X509Certificate2 certificate = new CertificateRequest("CN=Recipient", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
				.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1)))
			using (CmsEnvelope cms = new CmsEnvelope())
			{
				// The Crl list holds the encryption recipients; SetKeyBytes sets the input,
				// ProcessStageC encrypts and GetDigestBytes reads the output.
				cms.AddCrlFromBytes(certificate.RawData);
				cms.SetFormatName("DER");
				cms.SetKeyBytes(content);
				cms.ProcessStageC();

				CmsEnvelopedData reference = new CmsEnvelopedData(cms.GetDigestBytes());
				RecipientInformation recipient = Assert.Single(reference.GetRecipientInfos().GetRecipients());
				Assert.Equal(content, recipient.GetContent(DotNetUtilities.GetRsaKeyPair(key).Private));
			}
		}
	}
}
