using System;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class MailSenderTests
	{
		[Fact]
		public void SendsPlainMailOverSmtp()
		{
			string subject = "plain " + Guid.NewGuid();
			MailSender sender = Create("alice@localhost");
			sender.SetSubject(subject);
			sender.SetMessageText("Hello Alice.\r\n.dot line\r\n");
			sender.Send();
			MimeKit.MimeMessage message = MailboxReader.Find("alice", subject);
			// The line that starts with a dot arrives whole (dot stuffing), and the Date header is RFC 5322.
			Assert.Equal("Hello Alice.\n.dot line", message.TextBody.Replace("\r\n", "\n").TrimEnd('\n'));
			Assert.InRange((DateTimeOffset.Now - message.Date).TotalMinutes, -5, 5);
		}

		[Fact]
		public void RefusedRecipientGivesTheServerReply()
		{
			MailSender sender = Create("carol@elsewhere.test");
			sender.SetSubject("refused");
			sender.SetMessageText("Not relayed.");
			PgpException error = Assert.Throws<PgpException>(() => sender.Send());
			Assert.Equal(MailSender.ProtocolErrorCode, error.GetCode());
			Assert.Contains("550 relay not permitted", error.Message);
		}

		[Fact]
		public void ExplicitTlsSendsStartTls()
		{
			// Connection mode 2 is explicit TLS; the test server offers no TLS and names the command.
			MailSender sender = Create("alice@localhost");
			sender.SetConnectionMode(2);
			sender.SetSubject("starttls");
			sender.SetMessageText("Not sent.");
			PgpException error = Assert.Throws<PgpException>(() => sender.Send());
			Assert.Contains("STARTTLS", error.Message);
		}

		[Fact]
		public void MessageIdTakesTheDomainOfABracketedSender()
		{
			MailSender sender = Create("alice@localhost");
			sender.SetSender("<bob@example.test>");
			sender.SetMessageId("id1");
			Assert.Equal("<id1@example.test>", sender.GetMessageId());
		}

		private static MailSender Create(string to)
		{
			MailSender sender = new MailSender(null, new object());
			sender.SetRemoteHost("127.0.0.1");
			sender.SetRemotePort(10025);
			sender.SetSender("bob@localhost");
			sender.SetToAddresses(to);
			return sender;
		}
	}
}
