using System;
using System.Linq;
using Ixvazo;
using MimeKit;
using MimeKit.Cryptography;
using Xunit;

namespace Security.Tests
{
	public class MailClientTests
	{
		[Fact]
		public void SendsSignedAndEncryptedMail()
		{
			string subject = "smime " + Guid.NewGuid();
			MimeMessage message = Send(subject, "Hello Alice, this is S/MIME.");
			using (TemporarySecureMimeContext context = SmimeTestCertificates.Context())
			{
				MimeEntity decrypted = ((ApplicationPkcs7Mime)message.Body).Decrypt(context);
				MultipartSigned signed = Assert.IsType<MultipartSigned>(decrypted);
				IDigitalSignature signature = signed.Verify(context).Single();
				Assert.True(signature.Verify(true));
				Assert.Equal(SmimeTestCertificates.Bob.Thumbprint, ((SecureMimeDigitalSignature)signature).SignerCertificate.Fingerprint.ToUpperInvariant());
				Assert.Equal("Hello Alice, this is S/MIME.", ((TextPart)signed[0]).Text.Trim());
			}
		}

		/// <summary>
		/// Sends an S/MIME mail, signed by bob and encrypted for alice, as MailClient's caller does,
		/// and returns it once it is in alice's mailbox.
		/// </summary>
		internal static MimeMessage Send(string subject, string text)
		{
			using (MailClient client = new MailClient())
			{
				client.SetMailServer("127.0.0.1");
				client.SetMailPort(10025);
				client.SetFrom("bob@localhost");
				client.SetSendTo("alice@localhost");
				client.SetSubject(subject);
				client.SetMessageText(text);
				client.SetCertFromStoreBlob(3, SmimeTestCertificates.Pfx(SmimeTestCertificates.Bob), SmimeTestCertificates.Password, "*");
				client.SetData(SmimeTestCertificates.Alice.RawData);
				client.SignAndEncrypt();
				client.Send();
			}
			return MailboxReader.Find("alice", subject);
		}
	}
}
