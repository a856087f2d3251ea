using System;
using System.IO;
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

		[Fact]
		public void ContentShorterThanOneCipherBlockIsEnvelopedWholeWhenReadByteByByte()
		{
			byte[] content = Encoding.ASCII.GetBytes("Hi");
			using (RSA key = RSA.Create(2048))
			using (X509Certificate2 certificate = new CertificateRequest("CN=Recipient", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
				.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1)))
			{
				// The encrypting stream that CmsEnvelope drains in blocks, read here a byte at a time.
				SmimeProcessor processor = new SmimeProcessor(new object());
				processor.ParseIntLenient("AESCBC128");
				processor.SetRecipients(new ObjectList { new CertificateManager2(certificate.RawData) });
				ByteStream2 output = processor.CreateOutputStream(new ByteStream2(new MemoryStream(content)), true, false, false, "", false, 0);
				MemoryStream enveloped = new MemoryStream();
				for (int b; (b = output.ReadByte()) != -1; )
				{
					enveloped.WriteByte((byte)b);
				}

				CmsEnvelopedData reference = new CmsEnvelopedData(enveloped.ToArray());
				RecipientInformation recipient = Assert.Single(reference.GetRecipientInfos().GetRecipients());
				Assert.Equal(content, recipient.GetContent(DotNetUtilities.GetRsaKeyPair(key).Private));
			}
		}

		[Fact]
		public void RecipientWithTheConfiguredSerialButAnotherIssuerIsDecryptedWhenNoOtherMatches()
		{
			byte[] content = Encoding.ASCII.GetBytes("CMS enveloped content");
			byte[] serial = { 0x2A, 0x17 };
			using (RSA key = RSA.Create(2048))
			using (RSA otherKey = RSA.Create(2048))
			using (X509Certificate2 issued = new CertificateRequest("CN=Recipient", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
				.Create(new X500DistinguishedName("CN=Recipient"), X509SignatureGenerator.CreateForRSA(key, RSASignaturePadding.Pkcs1), DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1), serial))
			using (X509Certificate2 certificate = issued.CopyWithPrivateKey(key))
			using (X509Certificate2 reissued = new CertificateRequest("CN=Recipient", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
				.Create(new X500DistinguishedName("CN=Other Authority"), X509SignatureGenerator.CreateForRSA(key, RSASignaturePadding.Pkcs1), DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1), serial))
			using (X509Certificate2 other = new CertificateRequest("CN=Other", otherKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
				.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1)))
			{
				byte[] enveloped;
				using (CmsEnvelope cms = new CmsEnvelope())
				{
					cms.AddCrlFromBytes(reissued.RawData);
					cms.AddCrlFromBytes(other.RawData);
					cms.SetFormatName("DER");
					cms.SetKeyBytes(content);
					cms.ProcessStageC();
					enveloped = cms.GetDigestBytes();
				}
				using (CmsEnvelope cms = new CmsEnvelope())
				{
					// RecipientCert names the certificate to match: the first recipient has its
					// serial number under another issuer, the second matches nothing.
					cms.AddCertEntryLeadingBytes(3, certificate.Export(X509ContentType.Pkcs12, "pw"), "pw", "*");
					cms.ComputeText("RecipientCert=" + Convert.ToBase64String(certificate.RawData));
					cms.SetKeyBytes(enveloped);
					cms.ProcessStageA();
					Assert.Equal(content, cms.GetDigestBytes());
				}
			}
		}

		[Fact]
		public void EncapsulatedSignatureAndCompressionReadWithBouncyCastle()
		{
			byte[] content = Encoding.ASCII.GetBytes("CMS signed and compressed content");
			using (CmsEnvelope cms = new CmsEnvelope())
			{
				// Store type 3 is a PFX blob; SetStrictMode turns on compression, done here before
				// signing, so the signed content is the compressed entity after its MIME headers.
				cms.AddCertEntryLeadingBytes(3, SmimeTestCertificates.Pfx(SmimeTestCertificates.Bob), SmimeTestCertificates.Password, "*");
				cms.SetFormatName("DER");
				cms.SetStrictMode(true);
				cms.ComputeText("CompressBeforeSign=true");
				cms.SetKeyBytes(content);
				cms.ProcessStageG();

				CmsSignedData signed = new CmsSignedData(cms.GetDigestBytes());
				SignerInformation signer = Assert.Single(signed.GetSignerInfos().GetSigners());
				Assert.True(signer.Verify(DotNetUtilities.FromX509Certificate(SmimeTestCertificates.Bob)));
				MemoryStream entity = new MemoryStream();
				signed.SignedContent.Write(entity);
				int body = Encoding.ASCII.GetString(entity.ToArray()).IndexOf("\r\n\r\n", StringComparison.Ordinal) + 4;
				Assert.Equal(content, new CmsCompressedData(entity.ToArray().AsSpan(body).ToArray()).GetContent());
			}
		}

		// ContentTypeOID sets the encapsulated content type; the signed content-type attribute
		// must carry the same type, which BouncyCastle checks when it verifies.
		[Fact]
		public void DetachedSignatureWithAnotherContentTypeVerifiesWithBouncyCastle()
		{
			byte[] content = Encoding.ASCII.GetBytes("CMS signed content");
			using (CmsEnvelope cms = new CmsEnvelope())
			{
				cms.AddCertEntryLeadingBytes(3, SmimeTestCertificates.Pfx(SmimeTestCertificates.Bob), SmimeTestCertificates.Password, "*");
				cms.SetFormatName("DER");
				cms.SetOptionA(true);
				cms.ComputeText("ContentTypeOID=1.2.840.113549.1.9.16.1.4");
				cms.SetKeyBytes(content);
				cms.ProcessStageG();

				CmsSignedData signed = new CmsSignedData(new CmsProcessableByteArray(content), cms.GetDigestBytes());
				Assert.Equal("1.2.840.113549.1.9.16.1.4", signed.SignedContentType.Id);
				SignerInformation signer = Assert.Single(signed.GetSignerInfos().GetSigners());
				Assert.True(signer.Verify(DotNetUtilities.FromX509Certificate(SmimeTestCertificates.Bob)));
			}
		}

		[Fact]
		public void SignatureWithoutCertificatesVerifiesWithTheSignerCertificateGiven()
		{
			byte[] content = Encoding.ASCII.GetBytes("CMS signed content");
			System.Security.Cryptography.Pkcs.SignedCms reference = new System.Security.Cryptography.Pkcs.SignedCms(new System.Security.Cryptography.Pkcs.ContentInfo(content));
			reference.ComputeSignature(new System.Security.Cryptography.Pkcs.CmsSigner(SmimeTestCertificates.Bob) { IncludeOption = X509IncludeOption.None });
			using (CmsEnvelope cms = new CmsEnvelope())
			{
				// SetContentBytes gives the signer certificate, which the message leaves out;
				// SetKeyBytes sets the input, ProcessStageI verifies and GetDigestBytes reads the
				// output.
				cms.SetContentBytes(SmimeTestCertificates.Bob.RawData);
				cms.SetKeyBytes(reference.Encode());
				cms.ProcessStageI();
				Assert.Equal(content, cms.GetDigestBytes());
			}
		}
	}
}
