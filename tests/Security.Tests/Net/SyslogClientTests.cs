using System;
using System.Threading;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class SyslogClientTests
	{
		class Sink : IRecordWriter3
		{
			public string Received;
			public string Packet;
			public ManualResetEventSlim Arrived = new ManualResetEventSlim();

			public void RelayMessageDetails(int facility, string facilityName, int severity, string severityName, string timestamp, string host, string message, bool conforms, byte[] packet, string source, int port)
			{
				Received = facilityName + "|" + severityName + "|" + message + "|" + conforms + "|" + source;
				Packet = System.Text.Encoding.ASCII.GetString(packet);
				Arrived.Set();
			}
			public void RelayStatusChanged(int code, string text) { }
			public void RelayPacketReceived(string host, int port, int length, string text) { }
			public void RelayPacketDropped(string host, int port, int length, string text) { }
			public void RelayNotify(string name, int code, string text) { }
			public void RelayRecordBatchAlt(string name, int index, byte[] data, string type, string encoding, string text, bool[] flags) { }
			public void RelayRecordBatch(string name, int index, byte[] data, string type, string encoding, string text, bool[] flags) { }
			public void RelayTextEvent(string name, int index, string text) { }
		}

		[Fact]
		public void MessageSentOverUdpIsReceivedAndParsed()
		{
			Sink sink = new Sink();
			using (SyslogClient receiver = new SyslogClient(sink, new object()))
			using (SyslogClient sender = new SyslogClient(null, new object()))
			{
				receiver.SetLocalHost("127.0.0.1");
				receiver.SetLocalPort(0);
				receiver.SetActive(true);
				sender.SetLocalHost("127.0.0.1");
				sender.SetLocalPort(0);
				sender.SetRemoteHost("127.0.0.1");
				sender.SetRemotePort(receiver.GetLocalPort());
				sender.SetActive(true);

				// Facility 4 (security/authorization), severity 3 (error).
				sender.SendMessage(4, 3, "syslog test message");
				Assert.True(sink.Arrived.Wait(10000));
				Assert.Equal("Security/authorization|Error Condition|syslog test message|True|127.0.0.1", sink.Received);
			}
		}

		[Fact]
		public void TcpMessageAfterAnEmptyLineIsReceived()
		{
			Sink sink = new Sink();
			using (SyslogClient receiver = new SyslogClient(sink, new object()))
			using (System.Net.Sockets.TcpClient peer = new System.Net.Sockets.TcpClient())
			{
				receiver.SetSynchronizeEvents(true); // UseTCP
				receiver.SetLocalHost("127.0.0.1");
				receiver.SetLocalPort(0);
				receiver.SetActive(true);
				peer.Connect("127.0.0.1", receiver.GetLocalPort());
				byte[] data = System.Text.Encoding.ASCII.GetBytes("\r\n<35>after empty line\n");
				peer.GetStream().Write(data, 0, data.Length);
				Assert.True(sink.Arrived.Wait(10000));
				Assert.Equal("<35>after empty line", sink.Packet);
			}
		}

		[Fact]
		public void VersionOneClientKeepsItsFormatAfterReceivingALegacyMessage()
		{
			Sink first = new Sink(), second = new Sink();
			using (SyslogClient client = new SyslogClient(first, new object()))
			using (SyslogClient peer = new SyslogClient(second, new object()))
			{
				client.ApplyConfig("Version=1");
				client.SetLocalHost("127.0.0.1");
				client.SetLocalPort(0);
				client.SetActive(true);
				peer.SetLocalHost("127.0.0.1");
				peer.SetLocalPort(0);
				peer.SetRemoteHost("127.0.0.1");
				peer.SetRemotePort(client.GetLocalPort());
				peer.SetActive(true);
				client.SetRemoteHost("127.0.0.1");
				client.SetRemotePort(peer.GetLocalPort());

				// The peer sends the legacy format, the client answers in version 1.
				peer.SendMessage(4, 3, "legacy");
				Assert.True(first.Arrived.Wait(10000));
				client.SendMessage(4, 3, "reply");
				Assert.True(second.Arrived.Wait(10000));
				Assert.StartsWith("<35>1 ", second.Packet);
			}
		}
	}
}
