using System;
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class WebSocketClientTests
	{
		class Sink : IDataWriter2
		{
			public BlockingCollection<string> Messages = new BlockingCollection<string>();

			public void ReportData(int opcode, byte[] data, bool final)
			{
				Messages.Add(opcode + ":" + Encoding.UTF8.GetString(data));
			}
			public Action Connected;

			public void ReportStatus(int code, string text)
			{
				Connected?.Invoke();
			}
			public void ReportEntry(string name, int index, string text) { }
			public void ReportCode(int code, string text) { }
			public void ReportWarning(int code, string text) { }
			public void ReportPair(string name, string value) { }
			public void ReportEnd() { }
			public void ReportFlags(string name, bool[] flags) { }
			public void ReportRecord(string url, string status, string type, string location, string text, bool redirected) { }
			public void ReportTriple(int code, string name, string value) { }
			public void ForwardMessage(string message) { }
			public void ForwardBlob(byte[] data, string subject, string issuer, string status, bool[] accept) { }
		}

		[Fact]
		public void TextFramesBothWaysWithHttpListenerEndpoint()
		{
			string serverGot = null;
			WebSocketReceiveResult closing = null;
			ManualResetEventSlim served = new ManualResetEventSlim();
			// The endpoint echoes one text frame, sends one of its own, then answers the client's close.
			using (LoopbackHttpServer http = new LoopbackHttpServer(context => Task.Run(async () =>
			{
				WebSocket ws = (await context.AcceptWebSocketAsync(null)).WebSocket;
				byte[] buffer = new byte[4096];
				WebSocketReceiveResult received = await ws.ReceiveAsync(buffer, CancellationToken.None);
				serverGot = received.MessageType + ":" + Encoding.UTF8.GetString(buffer, 0, received.Count);
				await ws.SendAsync(Encoding.UTF8.GetBytes("echo: " + Encoding.UTF8.GetString(buffer, 0, received.Count)), WebSocketMessageType.Text, true, CancellationToken.None);
				await ws.SendAsync(Encoding.UTF8.GetBytes("from server"), WebSocketMessageType.Text, true, CancellationToken.None);
				closing = await ws.ReceiveAsync(buffer, CancellationToken.None);
				await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
				served.Set();
			})))
			{
				Sink sink = new Sink();
				using (WebSocketClient client = new WebSocketClient(sink, new object()))
				{
					client.ConnectTo(http.Url("/ws/").Replace("http:", "ws:"));
					// SetServerCaKey sends the text as one text frame.
					client.SetServerCaKey("hello server");
					Assert.Equal("1:echo: hello server", sink.Messages.Take(new CancellationTokenSource(20000).Token));
					Assert.Equal("1:from server", sink.Messages.Take(new CancellationTokenSource(20000).Token));
					client.Disconnect();
				}
				Assert.True(served.Wait(20000));
				Assert.Equal("Text:hello server", serverGot);
				Assert.Equal(WebSocketCloseStatus.NormalClosure, closing.CloseStatus);
			}
		}

		[Fact]
		public void SendFromTheConnectedEventReachesTheServer()
		{
			using (LoopbackHttpServer http = new LoopbackHttpServer(context => Task.Run(async () =>
			{
				WebSocket ws = (await context.AcceptWebSocketAsync(null)).WebSocket;
				byte[] buffer = new byte[4096];
				WebSocketReceiveResult received = await ws.ReceiveAsync(buffer, CancellationToken.None);
				await ws.SendAsync(Encoding.UTF8.GetBytes("echo: " + Encoding.UTF8.GetString(buffer, 0, received.Count)), WebSocketMessageType.Text, true, CancellationToken.None);
				await ws.ReceiveAsync(buffer, CancellationToken.None);
				await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
			})))
			{
				Sink sink = new Sink();
				using (WebSocketClient client = new WebSocketClient(sink, new object()))
				{
					// The connected event (ReportStatus) is where a listener sends its first message.
					sink.Connected = () => client.SetServerCaKey("hello on connect");
					client.ConnectTo(http.Url("/ws/").Replace("http:", "ws:"));
					Assert.Equal("1:echo: hello on connect", sink.Messages.Take(new CancellationTokenSource(20000).Token));
					client.Disconnect();
				}
			}
		}
	}
}
