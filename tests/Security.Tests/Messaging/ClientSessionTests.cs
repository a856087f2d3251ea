using System;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class ClientSessionTests
	{
		[Fact]
		public void SendsAndReceivesOverSessionAndLinks()
		{
			string queue = "/queue/security-tests-" + Guid.NewGuid().ToString("N");
			using (ClientSession session = Create("guest"))
			{
				// The wrapper's names are shuffled against AmqpConnection: SetFetchMode(1) makes
				// receiver links fetch on demand, SetSessionSetting connects, RemoveSessionEntry
				// opens a session, InsertSessionEntry a sender link and AddSessionEntry a receiver
				// link; the Header* members edit the outgoing message, ReleaseSessionEntry sends
				// it, DetachSessionEntry fetches one and the Trailer* members read it.
				session.SetFetchMode(1);
				session.SetSessionSetting("127.0.0.1", 10672);
				session.RemoveSessionEntry("session");
				session.InsertSessionEntry("session", "sender", queue);
				session.AddSessionEntry("session", "receiver", queue);
				session.SetHeaderTypeCode(17);
				session.SetHeaderKeyword("Hello over AMQP 1.0");
				session.SetHeaderCategory("group-1");
				session.ReleaseSessionEntry("sender");
				session.DetachSessionEntry("receiver");
				Assert.Equal(17, session.GetTrailerType());
				Assert.Equal("Hello over AMQP 1.0", session.GetTrailerKeyword());
				Assert.Equal("group-1", session.GetTrailerCategory());
				session.ResetSession();
			}
		}

		[Fact]
		public void WrongPasswordGetsTheServerError()
		{
			using (ClientSession session = Create("wrong"))
			{
				CryptoException error = Assert.Throws<CryptoException>(() => session.SetSessionSetting("127.0.0.1", 10672));
				// The broker answers SASL outcome 1 (auth), which the client reports as its text.
				Assert.Contains("Connection authentication failed", error.Message);
			}
		}

		private static ClientSession Create(string password)
		{
			ClientSession session = new ClientSession();
			// SASL PLAIN (2); SetDefaultSessionName is the user and SetSessionName the password.
			session.SetSaslMechanismCode(2);
			session.SetDefaultSessionName("guest");
			session.SetSessionName(password);
			session.SetSaslUserName("security-tests");
			return session;
		}
	}
}
