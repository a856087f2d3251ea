using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Ixvazo;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Collections;
using Xunit;

namespace Security.Tests
{
	public class SmimeComponentTests
	{
		private static X509Certificate2 CreateCertificate(RSA key, string name)
		{
			return new CertificateRequest(name, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
				.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
		}

		// Unwrap decrypts with the signing certificate's key and verifies the inner signature.
		private static SmimeComponent Unwrap(byte[] pfx, string headers, byte[] message)
		{
			SmimeComponent reader = new SmimeComponent();
			reader.SetSigningCertificate(3, pfx, "pw", "*");
			reader.SetInputHeaderText(headers);
			reader.SetInputBytes(message);
			reader.Unwrap();
			return reader;
		}

		[Fact]
		public void SignedAndEncryptedMessageDecryptsAndVerifies()
		{
			using (RSA key = RSA.Create(2048))
			using (X509Certificate2 certificate = CreateCertificate(key, "CN=Smime User"))
			{
				byte[] pfx = certificate.Export(X509ContentType.Pkcs12, "pw");
				byte[] message;
				string headers;
				using (SmimeComponent writer = new SmimeComponent())
				{
					// Envelope signs with the signing certificate, then encrypts to the encryption
					// certificates.
					writer.SetSigningCertificate(3, pfx, "pw", "*");
					writer.AddEncryptionCert(certificate.RawData);
					writer.SetInputText("Hello S/MIME");
					writer.Envelope();
					message = writer.GetOutputBytes();
					headers = writer.GetResultHeaderText();
				}
				Assert.Contains("smime-type=enveloped-data", headers);
				// BouncyCastle decrypts it to the signed MIME entity.
				CmsEnvelopedData enveloped = new CmsEnvelopedData(Convert.FromBase64String(Encoding.ASCII.GetString(message)));
				RecipientInformation recipient = enveloped.GetRecipientInfos().GetRecipients().Single();
				string inner = Encoding.ASCII.GetString(recipient.GetContent(DotNetUtilities.GetRsaKeyPair(key).Private));
				Assert.Contains("multipart/signed", inner);
				Assert.Contains("Hello S/MIME", inner);

				using (SmimeComponent reader = Unwrap(pfx, headers, message))
				{
					Assert.Equal("Hello S/MIME", Encoding.ASCII.GetString(reader.GetOutputBytes()));
					Assert.Equal(certificate.RawData, reader.GetVerifiedSignerData());
				}
				using (RSA otherKey = RSA.Create(2048))
				using (X509Certificate2 other = CreateCertificate(otherKey, "CN=Other User"))
				{
					Assert.Throws<Ixvazo.CryptoException>(() => Unwrap(other.Export(X509ContentType.Pkcs12, "pw"), headers, message).Dispose());
				}
			}
		}

		[Fact]
		public void MessageSignedAndEncryptedByBouncyCastleIsRead()
		{
			using (RSA key = RSA.Create(2048))
			using (X509Certificate2 certificate = CreateCertificate(key, "CN=Bc Sender"))
			{
				Org.BouncyCastle.X509.X509Certificate bcCertificate = DotNetUtilities.FromX509Certificate(certificate);
				AsymmetricKeyParameter privateKey = DotNetUtilities.GetRsaKeyPair(key).Private;
				CmsSignedDataGenerator signer = new CmsSignedDataGenerator();
				signer.AddSigner(privateKey, bcCertificate, CmsSignedGenerator.DigestSha256);
				signer.AddCertificates(CollectionUtilities.CreateStore(new[] { bcCertificate }));
				byte[] signed = signer.Generate(new CmsProcessableByteArray(Encoding.ASCII.GetBytes("Content-Type: text/plain\r\n\r\nHello from BouncyCastle")), true).GetEncoded();
				string signedEntity = "Content-Type: application/pkcs7-mime; smime-type=signed-data; name=\"smime.p7m\"\r\n"
					+ "Content-Transfer-Encoding: base64\r\n\r\n" + Convert.ToBase64String(signed, Base64FormattingOptions.InsertLineBreaks) + "\r\n";
				CmsEnvelopedDataGenerator encryptor = new CmsEnvelopedDataGenerator();
				encryptor.AddKeyTransRecipient(bcCertificate);
				byte[] enveloped = encryptor.Generate(new CmsProcessableByteArray(Encoding.ASCII.GetBytes(signedEntity)), CmsEnvelopedGenerator.Aes128Cbc).GetEncoded();
				string headers = "Content-Type: application/pkcs7-mime; smime-type=enveloped-data; name=\"smime.p7m\"\r\nContent-Transfer-Encoding: base64\r\n";

				using (SmimeComponent reader = Unwrap(certificate.Export(X509ContentType.Pkcs12, "pw"), headers, Encoding.ASCII.GetBytes(Convert.ToBase64String(enveloped, Base64FormattingOptions.InsertLineBreaks))))
				{
					Assert.Equal("Hello from BouncyCastle", Encoding.ASCII.GetString(reader.GetOutputBytes()));
					Assert.Equal(certificate.RawData, reader.GetVerifiedSignerData());
				}
			}
		}

		[Fact]
		public void SignatureOfAnEcKeyCertifiedByAnRsaAuthorityVerifies()
		{
			using (RSA caKey = RSA.Create(2048))
			using (X509Certificate2 ca = CreateCertificate(caKey, "CN=Rsa Authority"))
			using (ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256))
			using (X509Certificate2 issued = new CertificateRequest("CN=Ec Signer", key, HashAlgorithmName.SHA256)
				.Create(ca.SubjectName, X509SignatureGenerator.CreateForRSA(caKey, RSASignaturePadding.Pkcs1), DateTimeOffset.UtcNow.AddHours(-1), DateTimeOffset.UtcNow.AddHours(1), new byte[] { 1, 2, 3, 4 }))
			using (X509Certificate2 certificate = issued.CopyWithPrivateKey(key))
			{
				byte[] pfx = certificate.Export(X509ContentType.Pkcs12, "pw");
				byte[] message;
				string headers;
				using (SmimeComponent writer = new SmimeComponent())
				{
					writer.SetSigningCertificate(3, pfx, "pw", "*");
					writer.SetInputText("Signed by an EC key");
					writer.Sign();
					message = writer.GetOutputBytes();
					headers = writer.GetResultHeaderText();
				}
				using (SmimeComponent reader = new SmimeComponent())
				{
					reader.SetInputHeaderText(headers);
					reader.SetInputBytes(message);
					reader.Verify();
					Assert.Equal(certificate.RawData, reader.GetVerifiedSignerData());
				}
			}
		}
	}
}
