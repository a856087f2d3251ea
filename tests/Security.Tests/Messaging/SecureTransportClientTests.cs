using System;
using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class SecureTransportClientTests
	{
		[Fact]
		public void RetrievesDecryptsAndVerifiesSmimeMail()
		{
			string subject = "pop3 " + Guid.NewGuid();
			MailClientTests.Send(subject, "Hello Alice over POP3.");
			using (SecureTransportClient client = new SecureTransportClient())
			{
				// The wrapper's names are shuffled against Pop3Session: SetConnectionCharset is the
				// host, SetConnectionTimeout the port, SendCommand the user, SetTransferMode the
				// password; Connect logs in (STAT), SetConnectionRetries picks a message, Cancel
				// fetches its headers (TOP n 0), Abort retrieves it (RETR), Rtorlelix decrypts and
				// verifies it and Login quits.
				client.SetConnectionCharset("127.0.0.1");
				client.SetConnectionTimeout(10110);
				client.SendCommand("alice");
				client.SetTransferMode("alice-pw");
				client.Connect();
				int index = client.GetConnectionPort();
				for (; index > 0; index--)
				{
					client.SetConnectionRetries(index);
					client.Cancel();
					if (client.GetTransferName() == subject)
						break;
				}
				Assert.True(index > 0, "message not found");
				client.Abort();
				client.SetSecretBlobText(3, SmimeTestCertificates.Pfx(SmimeTestCertificates.Alice), SmimeTestCertificates.Password, "*");
				client.Rtorlelix();
				Assert.Equal("Hello Alice over POP3.", Encoding.ASCII.GetString(client.GetConnectionBlob()).Trim());
				Assert.Equal(SmimeTestCertificates.Bob.RawData, client.GetPeerKeyBytes());
				client.Login();
			}
		}
	}
}
