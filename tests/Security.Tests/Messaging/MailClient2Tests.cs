using System;
using System.Collections.Generic;
using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class MailClient2Tests
	{
		[Fact]
		public void FetchesDecryptsAndVerifiesSmimeMail()
		{
			string subject = "imap " + Guid.NewGuid();
			MailClientTests.Send(subject, "Hello Alice over IMAP.");
			using (MailClient2 client = Create("alice-pw"))
			{
				// The wrapper's names are shuffled against ImapSession: Login connects and logs in,
				// Idle lists the mailboxes named by SetInboxName, Copy selects, Move searches and
				// fetches each hit's envelope, Expunge fetches the text and Close decrypts and
				// verifies it with the certificate of SetCertificateBlobStore.
				client.Login();
				client.SetInboxName("*");
				client.Idle();
				List<string> mailboxes = new List<string>();
				for (int i = 0; i < client.GetHeaderCount(); i++)
					mailboxes.Add(client.GetHeaderValue(i));
				Assert.Contains("INBOX", mailboxes);
				client.SetInboxName("INBOX");
				client.Copy();
				client.Move("SUBJECT \"" + subject + "\"");
				Assert.Equal(subject, client.GetRawHeaders());
				client.SetCommandTag(client.GetMessageId());
				client.Examine();
				client.Expunge();
				client.SetCertificateBlobStore(3, SmimeTestCertificates.Pfx(SmimeTestCertificates.Alice), SmimeTestCertificates.Password, "*");
				client.Close();
				Assert.Equal("Hello Alice over IMAP.", Encoding.ASCII.GetString(client.GetSignature()).Trim());
				Assert.Equal(SmimeTestCertificates.Bob.RawData, client.GetBodyRawBytes());
				client.Flush();
			}
		}

		[Fact]
		public void WrongPasswordGetsTheServerError()
		{
			using (MailClient2 client = Create("wrong"))
			{
				CryptoException error = Assert.Throws<CryptoException>(() => client.Login());
				Assert.Contains("[AUTHENTICATIONFAILED] Authentication failed.", error.Message);
			}
		}

		private static MailClient2 Create(string password)
		{
			MailClient2 client = new MailClient2();
			client.SetCharset("127.0.0.1");
			client.SetAuthFlags(10143);
			client.SetServerName("alice");
			client.SetResultText(password);
			return client;
		}
	}
}
