using System;
using System.Collections;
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
				// it, DetachSessionEntry fetches one and the Trailer* members read it. The Header/
				// TrailerTag members set and read the user id, which the broker checks against the
				// logged-in user.
				session.SetFetchMode(1);
				session.SetSessionSetting("127.0.0.1", 10672);
				session.RemoveSessionEntry("session");
				session.InsertSessionEntry("session", "sender", queue);
				session.AddSessionEntry("session", "receiver", queue);
				session.SetHeaderTypeCode(17);
				session.SetHeaderKeyword("Hello over AMQP 1.0");
				session.SetHeaderCategory("group-1");
				session.SetHeaderTag("guest");
				Assert.Equal("guest", session.GetHeaderTag());
				session.ReleaseSessionEntry("sender");
				session.DetachSessionEntry("receiver");
				Assert.Equal(17, session.GetTrailerType());
				Assert.Equal("Hello over AMQP 1.0", session.GetTrailerKeyword());
				Assert.Equal("group-1", session.GetTrailerCategory());
				Assert.Equal("guest", session.GetTrailerTag());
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

		[Fact]
		public void AmqpValuesSurviveJsonAndTheWire()
		{
			// NextIncomingId encodes a value and Deserialize reads it back. The list holds a byte
			// and a short with the sign bit set, an array of booleans and a map of one entry
			// whose value needs the four-byte size header.
			AmqpValue array = new AmqpValue();
			array.SetType(AmqpValue.TypeArray8);
			array.SetElement(AmqpValue.GetModifiedAnnotations(true), 0);
			array.SetElement(AmqpValue.GetModifiedAnnotations(false), 1);
			Hashtable entries = new Hashtable();
			entries["k"] = new string('v', 300);
			AmqpValue list = new AmqpValue();
			list.SetType(AmqpValue.TypeList8);
			list.SetElement(AmqpValue.CreateByte(0xff), 0);
			list.SetElement(AmqpValue.CreateShort(-2), 1);
			list.SetElement(array, 2);
			list.SetElement(AmqpValue.CreateMap(entries), 3);
			string json = list.ToJson(false);

			AmqpValue decoded = new AmqpValue();
			decoded.Deserialize(new ByteBuffer4(list.NextIncomingId()));
			Assert.Equal(json, decoded.ToJson(false));
			AmqpValue parsed = new AmqpValue();
			parsed.FromJson(json);
			Assert.Equal(json, parsed.ToJson(false));
			// A char is UTF-32 in network byte order.
			Assert.Equal(new byte[] { 0x73, 0, 0, 0, 0x41 }, AmqpValue.CreateChar('A').NextIncomingId());
		}

		[Fact]
		public void ABinaryBodyOfAMessageWithoutASessionReadsAsHex()
		{
			// Body type 16 is binary, set and read as hex text.
			AmqpMessage message = new AmqpMessage();
			message.SetBodyType(16);
			message.SetBodyValueText("414243");
			Assert.Equal("414243", message.GetBodyValueText());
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
