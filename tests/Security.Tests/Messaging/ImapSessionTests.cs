using System;
using System.Collections.Generic;
using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class ImapSessionTests
	{
		private sealed class ImapProbe : ImapSession
		{
			public readonly List<string> Sent = new List<string>();
			public ImapProbe() : base(null, new object()) { }
			public override void OnReplyText(int aa, string ab) { if (aa == 0) Sent.Add(ab); base.OnReplyText(aa, ab); }
		}

		[Fact]
		public void PlainSignInIsMaskedInTheCommandLog()
		{
			ImapProbe session = new ImapProbe();
			session.SetHost("127.0.0.1");
			session.SetPort(10143);
			session.SetUser("bob");
			session.SetPassword("bob-pw");
			// SetState2 selects the sign-in mechanism; 4 is SASL PLAIN.
			session.SetState2(ImapSession.AuthSaslPlain);
			session.ConnectAndLogin();
			session.Disconnect();
			Assert.Contains("AUTHENTICATE PLAIN", string.Join("\n", session.Sent));
			Assert.DoesNotContain(Convert.ToBase64String(Encoding.ASCII.GetBytes("\0bob\0bob-pw")), string.Join("\n", session.Sent));
		}

		[Fact]
		public void CreatesAppendsFetchesAndDeletesMailbox()
		{
			string mailbox = "Tests-" + Guid.NewGuid().ToString("N");
			ImapSession session = new ImapSession(null, new object());
			// ImapSession's names are shuffled against its actions: SetLastResponse is the host,
			// SetMessageCount the port, SetMessageInfoLabels the user, SetUidValidity the password;
			// GetAbsoluteTimeout logs in, GetDelay creates the mailbox named by PassThrough,
			// ListSubscribed selects it, GetActiveThread appends, SearchMessages searches and
			// fetches envelopes, FetchToFile fetches the text, GetCharsetModeValue deletes and
			// AppendMessage lists.
			session.SetHost("127.0.0.1");
			session.SetPort(10143);
			session.SetUser("bob");
			session.SetPassword("bob-pw");
			session.ConnectAndLogin();
			session.SetCurrentMailbox(mailbox);
			session.CreateMailbox();
			session.SelectMailbox();
			session.SetEnvelopeHeaders("From: alice@localhost\r\nTo: bob@localhost\r\nSubject: appended\r\n");
			session.SetMessageData("Appended over IMAP.\r\n");
			session.AppendToMailbox();
			session.SearchMessages("SUBJECT appended");
			Assert.Equal("appended", session.GetSubject());
			session.SetMessageSet(session.GetMessageUid());
			session.FetchToFile();
			Assert.Equal("Appended over IMAP.", Encoding.ASCII.GetString(session.GetMessageBytes()).Trim());

			session.SetCurrentMailbox("INBOX");
			session.SelectMailbox();
			session.SetCurrentMailbox(mailbox);
			session.DeleteMailbox();
			session.SetCurrentMailbox("*");
			session.ListAllMailboxes();
			List<string> mailboxes = new List<string>();
			for (int i = 0; i < session.GetMailboxCount(); i++)
				mailboxes.Add(session.GetMailbox(i).GetPrimary());
			Assert.Contains("INBOX", mailboxes);
			Assert.DoesNotContain(mailbox, mailboxes);
			session.Disconnect();
		}
	}
}
