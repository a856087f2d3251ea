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

		// The Payload certificate signs; SetCipherMode takes the input XML and SetCipherPadding
		// the output file; FinalizeSecret signs.
		private static string Sign(X509Certificate2 certificate, string input, Action<CryptoFacade> configure)
		{
			string path = Path.Combine(Path.GetTempPath(), "w8-xmldsig-" + Guid.NewGuid().ToString("N") + ".xml");
			using (CryptoFacade xml = new CryptoFacade())
			{
				xml.SetBytesFirstPartsInput(3, certificate.Export(X509ContentType.Pkcs12, "pw"), "pw", "*");
				configure(xml);
				xml.SetCipherMode(input);
				xml.SetCipherPadding(path);
				try
				{
					xml.FinalizeSecret();
					return File.ReadAllText(path);
				}
				finally
				{
					File.Delete(path);
				}
			}
		}

		private static bool CheckWithSignedXml(string signed, X509Certificate2 certificate)
		{
			XmlDocument document = new XmlDocument { PreserveWhitespace = true };
			document.LoadXml(signed);
			SignedXml reference = new SignedXml(document);
			reference.LoadXml((XmlElement)document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
			return reference.CheckSignature(certificate, true);
		}

		// An enveloped signature of the whole document; a given canonicalization transform is
		// also the SignedInfo's canonicalization method.
		private static string SignWithSignedXml(RSA key, X509Certificate2 certificate, string input, Transform canonicalization)
		{
			XmlDocument document = new XmlDocument { PreserveWhitespace = true };
			document.LoadXml(input);
			SignedXml signer = new SignedXml(document) { SigningKey = key };
			Reference reference = new Reference("");
			reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
			if (canonicalization != null)
			{
				reference.AddTransform(canonicalization);
				signer.SignedInfo.CanonicalizationMethod = canonicalization.Algorithm;
			}
			signer.AddReference(reference);
			KeyInfo keyInfo = new KeyInfo();
			keyInfo.AddClause(new KeyInfoX509Data(certificate));
			signer.KeyInfo = keyInfo;
			signer.ComputeSignature();
			document.DocumentElement.AppendChild(document.ImportNode(signer.GetXml(), true));
			return document.OuterXml;
		}

		// CloseOperation verifies the signatures of the input XML.
		private static void Verify(string signed)
		{
			using (CryptoFacade xml = new CryptoFacade())
			{
				xml.SetCipherMode(signed);
				xml.CloseOperation();
			}
		}

		[Fact]
		public void SignedDocumentVerifiesWithSignedXml()
		{
			using (RSA key = RSA.Create(2048))
			using (X509Certificate2 certificate = CreateCertificate(key))
			{
				Assert.True(CheckWithSignedXml(Sign(certificate, "<order id=\"1\"><item>book</item></order>", xml => { }), certificate));
			}
		}

		// C14N keeps a non-Latin character of an attribute value (U+010A, whose low byte is a line feed).
		[Fact]
		public void TransformKeepsANonLatinCharacterOfAnAttributeValue()
		{
			using (CryptoFacade xml = new CryptoFacade())
			{
				xml.ResolveName("TransformOptions=C14N");
				Assert.Equal("<a b=\"\u010A\"></a>", xml.ResolveName("Transform=<a b=\"\u010A\"/>"));
			}
		}

		[Fact]
		public void DocumentSignedBySignedXmlVerifiesAndFailsOnceChanged()
		{
			using (RSA key = RSA.Create(2048))
			using (X509Certificate2 certificate = CreateCertificate(key))
			{
				string signed = SignWithSignedXml(key, certificate, "<order id=\"1\"><item>book</item></order>", null);
				Verify(signed);
				Assert.Throws<CryptoException>(() => Verify(signed.Replace("book", "boot")));
			}
		}

		// Exclusive C14N puts out only the namespaces that an element uses (not x here) and those
		// of the transform's PrefixList, where "#default" is the default namespace.
		[Fact]
		public void ExclusiveC14NSignaturesInteroperateWithSignedXml()
		{
			const string Document = "<o:order xmlns:o=\"urn:o\" xmlns:x=\"urn:x\" xmlns=\"urn:d\"><o:item>book</o:item></o:order>";
			using (RSA key = RSA.Create(2048))
			using (X509Certificate2 certificate = CreateCertificate(key))
			{
				// Mode 4 canonicalizes SignedInfo with EXC_C14N; the first entry is the reference,
				// its transforms set by name.
				string signed = Sign(certificate, Document, xml =>
				{
					xml.SetMode(4);
					xml.AddEmptyEntry();
					xml.SetEntryValue(0, "ENVELOPED,EXC_C14N");
				});
				Assert.Contains("<ds:CanonicalizationMethod Algorithm=\"" + SignedXml.XmlDsigExcC14NTransformUrl + "\">", signed);
				Assert.True(CheckWithSignedXml(signed, certificate));
				Verify(SignWithSignedXml(key, certificate, Document, new XmlDsigExcC14NTransform("#default")));
			}
		}

		// A PrefixList namespace is put out on the element that declares it even when that
		// element uses no namespace of its own (item's default namespace here).
		[Fact]
		public void ExclusiveC14NPutsOutAPrefixListNamespaceOfAnElementThatUsesNoOther()
		{
			using (RSA key = RSA.Create(2048))
			using (X509Certificate2 certificate = CreateCertificate(key))
			{
				Verify(SignWithSignedXml(key, certificate, "<o:order xmlns:o=\"urn:o\"><o:item xmlns=\"urn:d\">book</o:item></o:order>", new XmlDsigExcC14NTransform("#default")));
			}
		}
	}
}
