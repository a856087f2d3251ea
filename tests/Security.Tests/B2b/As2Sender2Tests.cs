using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class As2Sender2Tests
	{
		internal static X509Certificate2 MakeCertificate(string subject)
		{
			using (RSA key = RSA.Create(2048))
			{
				return new CertificateRequest(subject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
					.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
			}
		}

		// The receiving side as a user's web server runs it: the posted headers and body go to
		// CertificateStore3 (core AS2Receiver), which decrypts, verifies and builds the MDN.
		private static byte[] Receive(X509Certificate2 receiver, X509Certificate2 trustedSigner, string headers, byte[] body, out string responseHeaders, out string error, out byte[] payload, string config = null)
		{
			using (CertificateStore3 store = new CertificateStore3())
			{
				store.CreateCertificateFromBytesPair(3, receiver.Export(X509ContentType.Pfx, "pw"), "pw", "*");
				store.CreateSecondaryBytes(trustedSigner.RawData);
				if (config != null)
				{
					store.LookupCertificate(config);
				}
				store.SetDefaultKeyText(headers);
				store.SetDefaultRaw(body);
				error = null;
				try
				{
					store.SaveHandle();
				}
				catch (CryptoException ex)
				{
					error = ex.Message;
				}
				payload = store.ArchiveBytes();
				responseHeaders = store.DefaultPath();
				return store.DefaultBytes();
			}
		}

		private static As2Sender2 MakeSender(string url, X509Certificate2 senderCert, X509Certificate2 receiverCert)
		{
			As2Sender2 sender = new As2Sender2();
			sender.SetLocalName("SENDER");
			sender.SetPartnerName("RECEIVER");
			sender.SetUrl(url);
			sender.SetSigningCert(3, senderCert.Export(X509ContentType.Pfx, "pw"), "pw", "*");
			sender.AddRecipientCert(receiverCert.RawData);
			sender.SetReceiptSignerCert(receiverCert.RawData);
			// SetLogFile sets the MDN-To address: a synchronous MDN is requested.
			sender.SetLogFile("sender@example.com");
			sender.SetPayload(Encoding.ASCII.GetBytes(Edi), "application/edi-x12");
			return sender;
		}

		private const string Edi = "ISA*00*          *00*          *ZZ*SENDER*ZZ*RECEIVER~";

		[Fact]
		public void SignedEncryptedMessageGetsASignedMdnThatTheSenderVerifies()
		{
			X509Certificate2 senderCert = MakeCertificate("CN=AS2 Sender");
			X509Certificate2 receiverCert = MakeCertificate("CN=AS2 Receiver");
			string receiverError = "";
			byte[] received = null;
			using (B2bHttpHost host = new B2bHttpHost((string headers, byte[] body, out string responseHeaders) =>
				Receive(receiverCert, senderCert, headers, body, out responseHeaders, out receiverError, out received)))
			using (As2Sender2 sender = MakeSender(host.Url, senderCert, receiverCert))
			{
				// Send verifies the MDN's signature with the receipt signer certificate and its MIC.
				sender.Send();
				Assert.Null(host.Error);
				Assert.Null(receiverError);
				Assert.Equal(Edi, Encoding.ASCII.GetString(received));
				Assert.EndsWith("automatic-action/MDN-sent-automatically; processed", sender.GetMdnReceiptNotification().Split('\n').First(l => l.StartsWith("Disposition:")).Trim());
			}
		}

		[Fact]
		public void MdnMicAlgorithm9FallsBackToSha256WhenNoneIsRequested()
		{
			X509Certificate2 senderCert = MakeCertificate("CN=AS2 Sender");
			X509Certificate2 receiverCert = MakeCertificate("CN=AS2 Receiver");
			string receiverError = "";
			byte[] received = null;
			using (B2bHttpHost host = new B2bHttpHost((string headers, byte[] body, out string responseHeaders) =>
				Receive(receiverCert, senderCert, headers, body, out responseHeaders, out receiverError, out received, "MDNMICAlgorithm=9")))
			using (As2Sender2 sender = MakeSender(host.Url, senderCert, receiverCert))
			{
				// SetProxyAuthScheme sets the MDN options: a signed receipt with no micalg.
				sender.SetProxyAuthScheme("signed-receipt-protocol=optional, pkcs7-signature");
				sender.Send();
				Assert.Null(receiverError);
				Assert.EndsWith(", sha-256", sender.GetMdnReceiptNotification().Split('\n').First(l => l.StartsWith("Received-Content-MIC:")).Trim());
			}
		}

		[Fact]
		public void MessageSignedWithAnUntrustedCertificateGetsANegativeMdn()
		{
			X509Certificate2 senderCert = MakeCertificate("CN=AS2 Sender");
			X509Certificate2 receiverCert = MakeCertificate("CN=AS2 Receiver");
			X509Certificate2 trusted = MakeCertificate("CN=AS2 Partner");
			string receiverError = "";
			byte[] received = null;
			using (B2bHttpHost host = new B2bHttpHost((string headers, byte[] body, out string responseHeaders) =>
				Receive(receiverCert, trusted, headers, body, out responseHeaders, out receiverError, out received)))
			using (As2Sender2 sender = MakeSender(host.Url, senderCert, receiverCert))
			{
				CryptoException error = Assert.Throws<CryptoException>(() => sender.Send());
				Assert.Contains("authenticate", receiverError);
				Assert.Contains("processed/Error: authentication-failed", sender.GetMdnReceiptNotification());
				Assert.Equal("MDN Error: Authentication failed.", error.Message);
			}
		}

		// A CEM response carries the request ID it answers as an XML attribute; the receiver
		// reads it back as sent (CEMRequestId), quotes and angle brackets and all.
		[Fact]
		public void CemResponseCarriesTheRequestIdAsGiven()
		{
			X509Certificate2 senderCert = MakeCertificate("CN=AS2 Sender");
			X509Certificate2 receiverCert = MakeCertificate("CN=AS2 Receiver");
			string receiverError = "";
			string requestId = null;
			using (B2bHttpHost host = new B2bHttpHost((string headers, byte[] body, out string responseHeaders) =>
			{
				using (CertificateStore3 store = new CertificateStore3())
				{
					store.CreateCertificateFromBytesPair(3, receiverCert.Export(X509ContentType.Pfx, "pw"), "pw", "*");
					store.CreateSecondaryBytes(senderCert.RawData);
					store.SetDefaultKeyText(headers);
					store.SetDefaultRaw(body);
					receiverError = null;
					try
					{
						store.SaveHandle();
					}
					catch (CryptoException ex)
					{
						receiverError = ex.Message;
					}
					requestId = store.LookupCertificate("CEMRequestId");
					responseHeaders = store.DefaultPath();
					return store.DefaultBytes();
				}
			}))
			using (As2Sender2 sender = MakeSender(host.Url, senderCert, receiverCert))
			{
				sender.SendCemResponse("<\"cem 1\"@example.com>");
				Assert.Null(receiverError);
				Assert.Equal("<\"cem 1\"@example.com>", requestId);
			}
		}
	}
}
