using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class CryptoFacadeTests
	{
		private static X509Certificate2 CreateCertificate(RSA key)
		{
			return new CertificateRequest("CN=Xml Signer", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
				.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
		}

		[Fact]
		public void SignedDocumentVerifiesWithSignedXml()
		{
			string path = Path.Combine(Path.GetTempPath(), "w8-xmldsig-" + Guid.NewGuid().ToString("N") + ".xml");
			using (RSA key = RSA.Create(2048))
			using (X509Certificate2 certificate = CreateCertificate(key))
			using (CryptoFacade xml = new CryptoFacade())
			{
				// The Payload certificate signs; SetCipherMode takes the input XML and
				// SetCipherPadding the output file; FinalizeSecret signs.
				xml.SetBytesFirstPartsInput(3, certificate.Export(X509ContentType.Pkcs12, "pw"), "pw", "*");
				xml.SetCipherMode("<order id=\"1\"><item>book</item></order>");
				xml.SetCipherPadding(path);
				string signed;
				try
				{
					xml.FinalizeSecret();
					signed = File.ReadAllText(path);
				}
				finally
				{
					File.Delete(path);
				}
				XmlDocument document = new XmlDocument { PreserveWhitespace = true };
				document.LoadXml(signed);
				SignedXml reference = new SignedXml(document);
				reference.LoadXml((XmlElement)document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
				Assert.True(reference.CheckSignature(certificate, true));
			}
		}

		[Fact]
		public void DocumentSignedBySignedXmlVerifiesAndFailsOnceChanged()
		{
			using (RSA key = RSA.Create(2048))
			using (X509Certificate2 certificate = CreateCertificate(key))
			{
				XmlDocument document = new XmlDocument { PreserveWhitespace = true };
				document.LoadXml("<order id=\"1\"><item>book</item></order>");
				SignedXml signer = new SignedXml(document) { SigningKey = key };
				Reference reference = new Reference("");
				reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
				signer.AddReference(reference);
				KeyInfo keyInfo = new KeyInfo();
				keyInfo.AddClause(new KeyInfoX509Data(certificate));
				signer.KeyInfo = keyInfo;
				signer.ComputeSignature();
				document.DocumentElement.AppendChild(document.ImportNode(signer.GetXml(), true));
				string signed = document.OuterXml;

				using (CryptoFacade xml = new CryptoFacade())
				{
					// CloseOperation verifies the signatures of the input XML.
					xml.SetCipherMode(signed);
					xml.CloseOperation();
				}
				using (CryptoFacade xml = new CryptoFacade())
				{
					xml.SetCipherMode(signed.Replace("book", "boot"));
					Assert.Throws<CryptoException>(() => xml.CloseOperation());
				}
			}
		}
	}
}
