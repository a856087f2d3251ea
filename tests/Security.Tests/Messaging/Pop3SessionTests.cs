using System;
using System.Collections.Generic;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class Pop3SessionTests
	{
		/// <summary>Collects the UIDL and LIST lines that Pop3Session reports.</summary>
		private sealed class Pop3Probe : Pop3Session
		{
			public readonly Dictionary<int, string> UniqueIds = new Dictionary<int, string>();
			public readonly Dictionary<int, int> Sizes = new Dictionary<int, int>();

			public Pop3Probe(string password) : base(null, new object())
			{
				SetHost("127.0.0.1");
				SetTimeout(10110);
				GetLength("bob");
				ParseLong(password);
			}

			public override void NotifyStatus(int messageNumber, string id) { UniqueIds[messageNumber] = id; }
			public override void NotifyCode(int messageNumber, int size) { Sizes[messageNumber] = size; }
			public readonly List<string> Sent = new List<string>();
			public override void OnReplyText(int code, string text) { if (code == 0) Sent.Add(text); }
		}

		[Fact]
		public void ListsRetrievesAndDeletesMail()
		{
			string subject = "pop3 plain " + Guid.NewGuid();
			MailSender sender = new MailSender(null, new object());
			sender.SetRemoteHost("127.0.0.1");
			sender.SetRemotePort(10025);
			sender.SetSender("alice@localhost");
			sender.SetToAddresses("bob@localhost");
			sender.SetSubject(subject);
			sender.SetMessageText("Hello Bob.");
			sender.Send();
			MailboxReader.Find("bob", subject);

			string uniqueId;
			Pop3Probe session = new Pop3Probe("bob-pw");
			// GetConfiguration logs in and asks STAT, ListUniqueIds sends UIDL, IsPlatformSecurityEnabled
			// LIST, GetDataStream TOP n 0, GetRecordFile RETR n, UpdateDelayClock DELE n, Disconnect QUIT.
			session.GetConfiguration();
			session.ListUniqueIds();
			session.IsPlatformSecurityEnabled();
			Assert.Equal(session.GetMessageCount(), session.UniqueIds.Count);
			Assert.Equal(session.GetMessageCount(), session.Sizes.Count);
			int index = session.GetMessageCount();
			for (; index > 0; index--)
			{
				session.SetMessageIndex(index);
				session.GetDataStream();
				if (session.GetSubject() == subject)
					break;
			}
			Assert.True(index > 0, "message not found");
			session.GetRecordFile();
			Assert.Equal("Hello Bob.", session.GetMessageBody().Trim());
			Assert.Equal(session.Sizes[index], session.GetMessageSize());
			uniqueId = session.GetUniqueId();
			Assert.Equal(session.UniqueIds[index], uniqueId);
			session.UpdateDelayClock();
			session.Disconnect();

			Pop3Probe again = new Pop3Probe("bob-pw");
			again.GetConfiguration();
			again.ListUniqueIds();
			again.Disconnect();
			Assert.DoesNotContain(uniqueId, again.UniqueIds.Values);
		}

		[Fact]
		public void PlainSignInIsMaskedInTheCommandLog()
		{
			Pop3Probe session = new Pop3Probe("bob-pw");
			// SetState2 selects the sign-in mechanism; 4 is SASL PLAIN.
			session.SetState2(4);
			session.GetConfiguration();
			session.Disconnect();
			Assert.Contains("AUTH PLAIN ********", session.Sent);
		}

		[Fact]
		public void WrongPasswordGetsTheServerError()
		{
			Pop3Probe session = new Pop3Probe("wrong");
			PgpException error = Assert.Throws<PgpException>(() => session.GetConfiguration());
			Assert.Contains("-ERR [AUTH] Authentication failed.", error.Message);
		}
	}
}
