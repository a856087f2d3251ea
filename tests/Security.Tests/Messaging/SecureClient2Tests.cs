using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class SecureClient2Tests
	{
		/// <summary>Keeps the messages that SecureClient2 reports as received (topic, QoS, payload).</summary>
		private sealed class Received : ExtendedCallbackBase
		{
			public readonly List<Tuple<string, int, string>> Messages = new List<Tuple<string, int, string>>();
			public override void NotifyKeyBlob(int index, string name, int length, byte[] data, bool encrypted, bool final) { Messages.Add(Tuple.Create(name, length, Encoding.UTF8.GetString(data))); }
		}

		[Fact]
		public void PublishesAndReceivesAtEachQos()
		{
			string topic = "security/tests/" + Guid.NewGuid();
			Received received = new Received();
			using (SecureClient2 client = new SecureClient2(received))
			{
				// SetHostName is the client id, ConnectTo connects, Connect(topic, qos) subscribes,
				// SendText publishes and ResetSession lets the received messages be reported.
				client.SetHostName("client-" + Guid.NewGuid().ToString("N").Substring(0, 8));
				client.ConnectTo("127.0.0.1", 10883);
				Assert.True(client.IsSecureMode());
				client.Connect(topic + "/#", 2);
				for (int qos = 0; qos <= 2; qos++)
					client.SendText(topic + "/" + qos, qos, "payload at QoS " + qos);
				Stopwatch clock = Stopwatch.StartNew();
				while (received.Messages.Count < 3 && clock.Elapsed < TimeSpan.FromSeconds(30))
					client.ResetSession();
				client.Disconnect();
			}
			Assert.Equal(3, received.Messages.Count);
			for (int qos = 0; qos <= 2; qos++)
				Assert.Contains(Tuple.Create(topic + "/" + qos, qos, "payload at QoS " + qos), received.Messages);
		}
	
		[Fact]
		public void PublishRefusesWildcardTopicsAndUnknownQos()
		{
			using (SecureClient2 client = new SecureClient2())
			{
				client.SetHostName("client-" + Guid.NewGuid().ToString("N").Substring(0, 8));
				client.ConnectTo("127.0.0.1", 10883);
				CryptoException wildcard = Assert.Throws<CryptoException>(() => client.SendText("security/tests/#", 0, "x"));
				Assert.Contains("wildcard", wildcard.Message);
				CryptoException qos = Assert.Throws<CryptoException>(() => client.SendText("security/tests/qos", 3, "x"));
				Assert.Contains("Invalid QoS", qos.Message);
				client.Disconnect();
			}
		}
	}
}
