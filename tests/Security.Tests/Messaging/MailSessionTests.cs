using System;
using System.IO;
using System.Linq;
using Ixvazo;
using MimeKit;
using MimeKit.Cryptography;
using Xunit;

namespace Security.Tests
{
	public class MailSessionTests
	{
		[Fact]
		public void SendsSignedAndEncryptedHtmlMail()
		{
			string subject = "html " + Guid.NewGuid();
			using (MailSession session = new MailSession())
			{
				// The wrapper's names are shuffled against the core: SetBody is the mail server,
				// SetBodyFormat its port, SetLogPath the sender, SetKeywords the recipient,
				// SetCharset the subject, SetSender the plain text and SetReplyTo the HTML;
				// Start signs and encrypts, Quit sends.
				session.SetBody("127.0.0.1");
				session.SetBodyFormat(10025);
				session.SetLogPath("bob@localhost");
				session.SetKeywords("alice@localhost");
				session.SetCharset(subject);
				session.SetSender("Hello Alice.");
				session.SetReplyTo("<html><body><p>Hello <b>Alice</b>.</p></body></html>");
				session.SetSigningKeyBytesWithFile(3, SmimeTestCertificates.Pfx(SmimeTestCertificates.Bob), SmimeTestCertificates.Password, "*");
				session.SetRawData(SmimeTestCertificates.Alice.RawData);
				session.Start();
				session.Quit();
			}
			MimeMessage message = MailboxReader.Find("alice", subject);
			using (TemporarySecureMimeContext context = SmimeTestCertificates.Context())
			{
				MimeEntity decrypted = ((ApplicationPkcs7Mime)message.Body).Decrypt(context);
				MultipartSigned signed = Assert.IsType<MultipartSigned>(decrypted);
				IDigitalSignature signature = signed.Verify(context).Single();
				Assert.True(signature.Verify(true));
				Assert.Equal(SmimeTestCertificates.Bob.Thumbprint, ((SecureMimeDigitalSignature)signature).SignerCertificate.Fingerprint.ToUpperInvariant());
				MultipartAlternative alternative = Assert.IsType<MultipartAlternative>(signed[0]);
				Assert.Equal("Hello Alice.", alternative.TextBody.Trim());
				Assert.Contains("Hello <b>Alice</b>.", alternative.HtmlBody);
			}
		}
	}
}
