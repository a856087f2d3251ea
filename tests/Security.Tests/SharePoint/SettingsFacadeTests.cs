using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class SettingsFacadeTests
	{
		private sealed class Listener : ITokenClientListener
		{
			public readonly List<string> Events = new List<string>();
			public void OnTokenReceived(string token) { Events.Add("received"); }
			public void OnTokenValidated(string token) { Events.Add("validated"); }
			public void OnCredentialsChanged(string user, string password, string domain, bool persist) { }
			public void OnErrorRaised(int code, string message) { }
			public void OnMessageSent(string message) { Events.Add("sent"); }
			public void ForwardBlob(byte[] data, string name, string type, string source, bool[] accept) { }
			public void ForwardMessage(string message) { }
			public void OnSessionUpdated(string id, string user, string state, bool active) { }
		}

		private static X509Certificate2 CreateCertificate(RSA key, string name)
		{
			return new CertificateRequest("CN=" + name, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
				.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
		}

		private static SettingsFacade Open(Listener listener, int samlVersion, int authType)
		{
			SettingsFacade client = new SettingsFacade(listener);
			client.SetEndpoint(SharePointSite.Url + "sts");
			client.SetSamlVersion(samlVersion);
			client.SetAuthType(authType);
			client.SetIdentityProvider("urn:test:idp");
			client.SetServiceProvider("urn:test:app");
			// Initialize names the user of the request's assertion.
			client.Initialize(SharePointSite.User);
			return client;
		}

		/// <summary>SignedXml that also finds a SAML 1.1 assertion by its AssertionID.</summary>
		private sealed class SamlSignedXml : SignedXml
		{
			public SamlSignedXml(XmlDocument document) : base(document) { }
			public override XmlElement GetIdElement(XmlDocument document, string id)
			{
				return base.GetIdElement(document, id) ?? (document.DocumentElement.GetAttribute("AssertionID") == id ? document.DocumentElement : null);
			}
		}

		/// <summary>The signed assertion of the request that was sent, checked with .NET's SignedXml.</summary>
		private static XmlElement SentAssertion(SettingsFacade client, X509Certificate2 certificate)
		{
			XmlDocument request = new XmlDocument { PreserveWhitespace = true };
			request.LoadXml(client.GetDocumentText());
			XmlElement assertion = (XmlElement)request.GetElementsByTagName("Assertion", "*")[0];
			XmlDocument document = new XmlDocument { PreserveWhitespace = true };
			document.AppendChild(document.ImportNode(assertion, true));
			SignedXml reference = new SamlSignedXml(document);
			reference.LoadXml((XmlElement)document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
			Assert.True(reference.CheckSignature(certificate, true));
			return document.DocumentElement;
		}

		[Fact]
		public void RequestsASaml2TokenWithASignedAssertion()
		{
			Listener listener = new Listener();
			using (RSA key = RSA.Create(2048))
			using (X509Certificate2 certificate = CreateCertificate(key, "Token client"))
			using (SettingsFacade client = Open(listener, SettingsFacade.SamlVersion20, SettingsFacade.Adfs))
			{
				client.SetCertificate(3, certificate.Export(X509ContentType.Pkcs12, "pw"), "pw", "*");
				client.CommitConfiguration();

				XmlElement sent = SentAssertion(client, certificate);
				Assert.Equal("alice", sent.GetElementsByTagName("NameID", "*")[0].InnerText);
				Assert.Contains("ws-sx/ws-trust/200512/RST/Issue", client.GetDocumentText());

				Assert.Equal("alice", client.GetNameId());
				Assert.Equal("urn:test:app", client.GetAudience());
				Assert.Equal("urn:stand-in:sts", client.GetIssuer());
				Assert.Equal("urn:test:app", client.GetDestination());
				Assert.StartsWith("_", client.GetSessionIndex());
				Assert.Equal(client.GetAssertionId(), client.GetTokenId());
				Assert.StartsWith("<saml:Assertion", client.GetTokenText());
				Assert.True(DateTime.Parse(client.GetTokenExpiry()).ToUniversalTime() > DateTime.UtcNow);
				Assert.Equal(1, client.GetEntryCount());
				Assert.EndsWith("/claims/name", client.GetEntryName(0));
				Assert.Equal("alice", client.GetEntryValue(0));
				Assert.Equal(new[] { "sent", "received" }, listener.Events);
			}
		}

		[Fact]
		public void RequestsASaml11TokenOverWsTrust2005()
		{
			using (RSA key = RSA.Create(2048))
			using (X509Certificate2 certificate = CreateCertificate(key, "Token client"))
			using (SettingsFacade client = Open(new Listener(), SettingsFacade.SamlVersion11, SettingsFacade.SharePointOnline))
			{
				client.SetCertificate(3, certificate.Export(X509ContentType.Pkcs12, "pw"), "pw", "*");
				client.CommitConfiguration();
				// SAML 1.1 references its assertion by AssertionID.
				XmlElement sent = SentAssertion(client, certificate);
				Assert.Equal("#" + sent.GetAttribute("AssertionID"), sent.GetElementsByTagName("Reference", SignedXml.XmlDsigNamespaceUrl)[0].Attributes["URI"].Value);
				Assert.Contains("ws/2005/02/trust/RST/Issue", client.GetDocumentText());
				Assert.Equal("alice", client.GetNameId());
				Assert.Equal("urn:stand-in:sts", client.GetIssuer());
				Assert.Equal("name", client.GetEntryName(0));
				Assert.Equal("http://schemas.xmlsoap.org/ws/2005/05/identity/claims", client.GetEntryNamespace(0));
			}
		}

		[Fact]
		public void AnUnsignedRequestGetsTheServiceFault()
		{
			using (SettingsFacade client = Open(new Listener(), SettingsFacade.SamlVersion20, SettingsFacade.Adfs))
			{
				CryptoException error = Assert.Throws<CryptoException>(() => client.CommitConfiguration());
				Assert.Equal(HttpRequestClient.ProtocolError, error.GetErrorCode());
				Assert.Contains("Authentication Failure", error.Message);
				Assert.Equal("", client.GetTokenText());
			}
		}

		[Fact]
		public void VerifiesTheSignatureOfAGivenAssertionWithTheTokenCertificate()
		{
			using (RSA key = RSA.Create(2048))
			using (X509Certificate2 certificate = CreateCertificate(key, "Token service"))
			{
				XmlDocument document = new XmlDocument { PreserveWhitespace = true };
				document.LoadXml("<saml:Assertion xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\" ID=\"_t1\" Version=\"2.0\" IssueInstant=\"2024-01-01T00:00:00Z\">"
					+ "<saml:Issuer>urn:test:sts</saml:Issuer><saml:Subject><saml:NameID>bob</saml:NameID></saml:Subject></saml:Assertion>");
				SignedXml signer = new SignedXml(document) { SigningKey = key };
				Reference reference = new Reference("#_t1");
				reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
				reference.AddTransform(new XmlDsigC14NTransform());
				signer.AddReference(reference);
				signer.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigC14NTransformUrl;
				signer.ComputeSignature();
				System.Xml.XmlNode issuer = document.DocumentElement.FirstChild;
				document.DocumentElement.InsertAfter(document.ImportNode(signer.GetXml(), true), issuer);
				string signed = document.OuterXml;

				Listener listener = new Listener();
				using (SettingsFacade client = new SettingsFacade(listener))
				{
					client.SetCertificateSecondary(3, certificate.Export(X509ContentType.Pkcs12, "pw"), "pw", "*");
					client.ProcessText(signed);
					Assert.Equal("bob", client.GetNameId());
					Assert.Equal(new[] { "validated" }, listener.Events);
					Assert.Throws<CryptoException>(() => client.ProcessText(signed.Replace(">bob<", ">eve<")));
				}
			}
		}
	}
}
