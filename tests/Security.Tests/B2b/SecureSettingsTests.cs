using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class SecureSettingsTests
	{
		private const string Content = "<Pip3A4PurchaseOrderRequest><PurchaseOrder>PO-1</PurchaseOrder></Pip3A4PurchaseOrderRequest>";
		private const string Reply = "<Pip3A4PurchaseOrderConfirmation><PurchaseOrder>PO-1</PurchaseOrder></Pip3A4PurchaseOrderConfirmation>";

		// The receiving web server hands the post to CryptoSessionWrapper (core RnifHttpReceiver),
		// which writes its reply to a file; the server answers with that file's head and body.
		private static B2bHttpHost Receiver(X509Certificate2 trusted, X509Certificate2 receiverCert, string[] result)
		{
			return new B2bHttpHost((string headers, byte[] body, out string responseHeaders) =>
			{
				string responseFile = Path.Combine(Path.GetTempPath(), "rnif-" + Guid.NewGuid().ToString("N"));
				using (CryptoSessionWrapper receiver = new CryptoSessionWrapper())
				{
					receiver.SetContentType(headers);
					receiver.SetPayload(body);
					// ValidateSession reads the x-RN headers (and clears the certificates of an
					// earlier message); ResetSession verifies the signature and parses the message.
					receiver.ValidateSession();
					receiver.AddAttachmentFromBytes(trusted.RawData);
					receiver.SetKeyInfoBytesFirst(3, receiverCert.Export(X509ContentType.Pfx, "pw"), "pw", "*");
					receiver.ResetSession();
					result[0] = receiver.GetUserAgent();
					receiver.SetUserAgent(Reply);
					receiver.ResolvePath("responseToFile=" + responseFile);
					receiver.CloseSession();
				}
				string reply = Encoding.GetEncoding("ISO-8859-1").GetString(File.ReadAllBytes(responseFile));
				File.Delete(responseFile);
				int split = reply.IndexOf("\r\n\r\n", StringComparison.Ordinal);
				responseHeaders = reply.Substring(0, split);
				return Encoding.GetEncoding("ISO-8859-1").GetBytes(reply.Substring(split + 4));
			});
		}

		private static SecureSettings MakeSender(string url, X509Certificate2 senderCert, X509Certificate2 receiverCert)
		{
			SecureSettings sender = new SecureSettings();
			sender.SetUrl(url);
			sender.SetAddress(Content);
			sender.SetSignerCertFromStore(3, senderCert.Export(X509ContentType.Pfx, "pw"), "pw", "*");
			sender.SetCredentialsBytes(receiverCert.RawData);
			sender.ApplyConfig("RequireSignature=true");
			return sender;
		}

		[Fact]
		public void SignedRequestGetsASignedSyncReply()
		{
			X509Certificate2 senderCert = As2Sender2Tests.MakeCertificate("CN=RNIF Sender");
			X509Certificate2 receiverCert = As2Sender2Tests.MakeCertificate("CN=RNIF Receiver");
			string[] result = new string[1];
			using (B2bHttpHost host = Receiver(senderCert, receiverCert, result))
			using (SecureSettings sender = MakeSender(host.Url, senderCert, receiverCert))
			{
				// PrepareSend posts the message, then verifies and parses the synchronous reply.
				sender.PrepareSend();
				Assert.Null(host.Error);
				Assert.Equal(Content, result[0]);
				Assert.Contains("type=\"multipart/signed\"", sender.GetRequestHeaderText());
				Assert.Contains(Reply, Encoding.UTF8.GetString(sender.GetRequestBodyBytes()));
			}
		}

		[Fact]
		public void RequestSignedByAnUntrustedCertificateIsRejected()
		{
			X509Certificate2 senderCert = As2Sender2Tests.MakeCertificate("CN=RNIF Sender");
			X509Certificate2 receiverCert = As2Sender2Tests.MakeCertificate("CN=RNIF Receiver");
			string[] result = new string[1];
			using (B2bHttpHost host = Receiver(As2Sender2Tests.MakeCertificate("CN=RNIF Partner"), receiverCert, result))
			using (SecureSettings sender = MakeSender(host.Url, senderCert, receiverCert))
			{
				// The receiver's error becomes the web server's 500 answer.
				CryptoException error = Assert.Throws<CryptoException>(() => sender.PrepareSend());
				Assert.StartsWith("The certificate was not found in the specified store.", host.Error.Message);
				Assert.Null(result[0]);
				Assert.Equal("HTTP protocol error. HTTP/1.1 500 Internal Server Error", error.Message);
			}
		}
	}
}
