using System;
using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class SessionFacadeTests
	{
		// Keeps the last connection and message; refuses the next message when Refuse is set.
		class ServerSink : ValueListenerBase
		{
			public KeyStoreWrapper2 Server;
			public string ConnectionId;
			public string Received;
			public bool Refuse;

			public override void NotifyIntString(string connectionId, int code, string text)
			{
				ConnectionId = connectionId;
			}

			public override void NotifyName(string connectionId)
			{
				Received = Server.GetNameValue(connectionId);
			}

			public override void NotifyBoolArray(string connectionId, bool[] accept)
			{
				accept[0] = !Refuse;
			}
		}

		[Fact]
		public void Hl7MessageAndAckAreFramedAndCommitted()
		{
			ServerSink sink = new ServerSink();
			using (KeyStoreWrapper2 server = new KeyStoreWrapper2(sink))
			using (SessionFacade client = new SessionFacade())
			{
				sink.Server = server;
				server.SetLabel("127.0.0.1");
				server.SetFlagZ(true);
				client.SetUserAgent("127.0.0.1");
				client.SetMaxPacketSize(server.GetIndex());
				client.SetCompression(true);

				// Connect sends the framed message and returns once the server's commit ACK is in.
				string message = "MSH|^~\\&|LAB|HOSP|EHR|HOSP|20240101120000||ORU^R01|MSG00001|P|2.5\rPID|1||12345^^^HOSP||DOE^JOHN\r";
				client.WriteText(message);
				client.Connect();
				Assert.Equal(message, sink.Received);

				string ack = "MSH|^~\\&|EHR|HOSP|LAB|HOSP|20240101120001||ACK^R01|ACK00001|P|2.5\rMSA|AA|MSG00001\r";
				server.SetTextBytes(sink.ConnectionId, ack);
				server.SetFilter(sink.ConnectionId);
				Assert.Equal(ack, Encoding.ASCII.GetString(client.ReadBytes()));

				// A message the server refuses comes back as a NAK, which the client raises.
				sink.Refuse = true;
				CryptoException error = Assert.Throws<CryptoException>(() => client.Connect());
				Assert.Contains("NAK", error.Message);
			}
		}
	}
}
