using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class XmlSecurityContextTests
	{
		private const string Body = "<m:Order xmlns:m=\"urn:orders\"><m:Item>book</m:Item></m:Order>";

		// Accepts the UsernameToken when it carries alice's password.
		private class PasswordCheck : MessageHandler3
		{
			public override void OnFlagsReceived(string name, string[] values, string type, bool[] flags)
			{
				flags[0] = name == "alice" && values[0] == "secret";
			}
		}

		// The signature's references name their elements by wsu:Id.
		private class WsuSignedXml : SignedXml
		{
			public WsuSignedXml(XmlDocument document) : base(document) { }
			public override XmlElement GetIdElement(XmlDocument document, string idValue)
			{
				return (XmlElement)document.SelectSingleNode("//*[@*[local-name()='Id' and namespace-uri()='"
					+ "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd'] = '" + idValue + "']");
			}
		}

		// Password type 1 sends the password as text: the digest type needs the timestamp format
		// that stays in the hidden-string table. "EnableSendingSoap" writes the bare SOAP
		// envelope; ResetToFormatTwo encodes.
		private static string Encode(string password, byte[] signingPfx, int tokenFormat = 0)
		{
			MemoryOutputStream output = new MemoryOutputStream();
			using (XmlSecurityContext soap = new XmlSecurityContext())
			{
				soap.SetUsername("alice");
				soap.SetPassword(password);
				soap.SetPasswordType(1);
				if (signingPfx != null)
				{
					// The RecipientCert members hold the certificate that signs.
					soap.SetRecipientCert(3, signingPfx, "pw", "*");
				}
				soap.SetBodyText(Body);
				soap.SetOutputStream(output);
				soap.ApplyConfig("EnableSendingSoap=true");
				soap.ApplyConfig("SigningSecurityTokenFormat=" + tokenFormat);
				soap.ResetToFormatTwo();
			}
			return Encoding.UTF8.GetString(output.ToArray());
		}

		// ResetToFormatFive decodes: it checks the UsernameToken through the listener and verifies
		// the signature with the EncryptionCert certificate.
		private static string Decode(string message, byte[] signerCertificate)
		{
			using (XmlSecurityContext soap = new XmlSecurityContext(new PasswordCheck()))
			{
				if (signerCertificate != null)
				{
					soap.SetEncryptionCert(signerCertificate);
				}
				soap.SetInputStream(new ByteArrayDataSource(Encoding.UTF8.GetBytes(message)));
				soap.ResetToFormatFive();
				return soap.GetBodyText();
			}
		}

		// The message is signed with exclusive C14N (its SignedInfo and the Body reference carry
		// InclusiveNamespaces PrefixLists): .NET's SignedXml verifies it too.
		[Fact]
		public void SignedMessageWithUsernameTokenVerifiesHereAndWithSignedXmlAndFailsOnceChanged()
		{
			using (RSA key = RSA.Create(2048))
			using (X509Certificate2 certificate = new CertificateRequest("CN=Soap Signer", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
				.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1)))
			{
				string message = Encode("secret", certificate.Export(X509ContentType.Pkcs12, "pw"));
				Assert.Contains("<wsse:Username>alice</wsse:Username>", message);
				XmlDocument document = new XmlDocument { PreserveWhitespace = true };
				document.LoadXml(message);
				SignedXml reference = new WsuSignedXml(document);
				reference.LoadXml((XmlElement)document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
				Assert.Equal(SignedXml.XmlDsigExcC14NTransformUrl, reference.SignedInfo.CanonicalizationMethod);
				Assert.True(reference.CheckSignature(certificate, true));
				Assert.Equal(Body, Decode(message, certificate.RawData));
				Assert.Throws<CryptoException>(() => Decode(message.Replace("book", "boot"), certificate.RawData));
				// Format 3 sends the signer as a PKIPath token; a reference without ValueType goes by the token's.
				message = Encode("secret", certificate.Export(X509ContentType.Pkcs12, "pw"), 3);
				Assert.Equal(Body, Decode(message, certificate.RawData));
				message = message.Replace(" ValueType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509PKIPathv1\" />", " />");
				Assert.Equal(Body, Decode(message, certificate.RawData));
			}
		}

		// .NET EncryptedXml encrypts the Body content with AES-256 and wraps the key with RSA-OAEP
		// for the certificate that the decoder holds (the SigningCert members hold the decrypting one).
		[Fact]
		public void BodyEncryptedByEncryptedXmlDecodes()
		{
			using (RSA key = RSA.Create(2048))
			using (X509Certificate2 certificate = new CertificateRequest("CN=Soap Recipient", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
				.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1)))
			using (Aes aes = Aes.Create())
			{
				XmlDocument document = new XmlDocument { PreserveWhitespace = true };
				document.LoadXml("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Header><wsse:Security xmlns:wsse=\""
					+ "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\"/></s:Header><s:Body>" + Body + "</s:Body></s:Envelope>");
				XmlElement body = (XmlElement)document.DocumentElement.LastChild;
				aes.KeySize = 256;
				EncryptedKey encryptedKey = new EncryptedKey { EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncRSAOAEPUrl) };
				encryptedKey.CipherData.CipherValue = EncryptedXml.EncryptKey(aes.Key, certificate.GetRSAPublicKey(), true);
				encryptedKey.KeyInfo.AddClause(new KeyInfoX509Data(certificate));
				document.DocumentElement.FirstChild.FirstChild.AppendChild(document.ImportNode(encryptedKey.GetXml(), true));
				EncryptedData data = new EncryptedData { Type = EncryptedXml.XmlEncElementContentUrl, EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncAES256Url) };
				data.CipherData.CipherValue = new EncryptedXml().EncryptData(body, aes, true);
				EncryptedXml.ReplaceElement(body, data, true);
				using (XmlSecurityContext soap = new XmlSecurityContext())
				{
					soap.SetSigningCert(3, certificate.Export(X509ContentType.Pkcs12, "pw"), "pw", "*");
					soap.SetInputStream(new ByteArrayDataSource(Encoding.UTF8.GetBytes(document.OuterXml)));
					soap.ResetToFormatFive();
					Assert.Equal(Body, soap.GetBodyText());
				}
			}
		}

		[Fact]
		public void UsernameTokenIsAcceptedOnlyWithThePassword()
		{
			Assert.Equal(Body, Decode(Encode("secret", null), null));
			CryptoException error = Assert.Throws<CryptoException>(() => Decode(Encode("wrong", null), null));
			Assert.Contains("UsernameToken not accepted", error.Message);
		}

		[Fact]
		public void Sha1SignatureAlgorithmNameMapsToRsaSha1Uri()
		{
			using (XmlSecurityContext soap = new XmlSecurityContext())
			{
				soap.SetSignatureAlgorithm("SHA-1");
				Assert.Equal("http://www.w3.org/2000/09/xmldsig#rsa-sha1", soap.GetSignatureAlgorithm());
			}
		}
	}
}
