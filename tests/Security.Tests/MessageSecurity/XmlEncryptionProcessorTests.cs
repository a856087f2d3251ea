using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class XmlEncryptionProcessorTests
	{
		private const string Document = "<order id=\"1\"><card>4111</card><item>book</item></order>";

		private static X509Certificate2 CreateCertificate(RSA key)
		{
			return new CertificateRequest("CN=Xml Recipient", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
				.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
		}

		// SetBufferedOutput takes the input XML; the elements list names what to encrypt;
		// SetIsEncrypted wraps the key with RSA-OAEP, whose SHA1 hash goes through
		// XmlCryptoUtilities.DigestNameToIndex.
		private static string Encrypt(X509Certificate2 recipient)
		{
			XmlEncryptionProcessor encryptor = new XmlEncryptionProcessor(null, new object());
			encryptor.SetIsEncrypted(true);
			encryptor.SetRecipientCertificate(new CertificateManager2(recipient.RawData));
			encryptor.IsLegacyPlatformSecurity().Add(new EncryptedElementInfo("", "/order/card", 0));
			encryptor.SetBufferedOutput(Document);
			MemoryOutputStream output = new MemoryOutputStream();
			encryptor.SetOutputStream(output);
			encryptor.PopDepth();
			return Encoding.UTF8.GetString(output.ToArray());
		}

		private static string Decrypt(X509Certificate2 certificate, string encrypted)
		{
			XmlEncryptionProcessor decryptor = new XmlEncryptionProcessor(null, new object());
			decryptor.SetDecryptionKey(new CertificateManager2(3, certificate.Export(X509ContentType.Pkcs12, "pw"), "pw", "*"));
			decryptor.SetBufferedOutput(encrypted);
			MemoryOutputStream output = new MemoryOutputStream();
			decryptor.SetOutputStream(output);
			decryptor.GetIgnoreBadAttributePrefixes();
			return Encoding.UTF8.GetString(output.ToArray());
		}

		[Fact]
		public void EncryptedElementDecryptsBackAndWithEncryptedXml()
		{
			using (RSA key = RSA.Create(2048))
			using (X509Certificate2 certificate = CreateCertificate(key))
			{
				string encrypted = Encrypt(certificate);
				Assert.DoesNotContain("4111", encrypted);
				Assert.Contains(EncryptedXml.XmlEncRSAOAEPUrl, encrypted);
				Assert.Equal(Document, Decrypt(certificate, encrypted));

				XmlDocument document = new XmlDocument { PreserveWhitespace = true };
				document.LoadXml(encrypted);
				XmlElement element = (XmlElement)document.GetElementsByTagName("EncryptedData", EncryptedXml.XmlEncNamespaceUrl)[0];
				EncryptedData data = new EncryptedData();
				data.LoadXml(element);
				EncryptedKey wrapped = data.KeyInfo.OfType<KeyInfoEncryptedKey>().Single().EncryptedKey;
				using (TripleDES cipher = TripleDES.Create())
				{
					cipher.Key = EncryptedXml.DecryptKey(wrapped.CipherData.CipherValue, key, true);
					EncryptedXml reference = new EncryptedXml(document);
					reference.ReplaceData(element, reference.DecryptData(data, cipher));
				}
				Assert.Equal("4111", document.DocumentElement["card"].InnerText);
			}
		}

		[Fact]
		public void OtherKeyDoesNotDecrypt()
		{
			using (RSA key = RSA.Create(2048))
			using (RSA otherKey = RSA.Create(2048))
			using (X509Certificate2 certificate = CreateCertificate(key))
			using (X509Certificate2 other = CreateCertificate(otherKey))
			{
				Assert.Throws<PgpException>(() => Decrypt(other, Encrypt(certificate)));
			}
		}
	}
}
