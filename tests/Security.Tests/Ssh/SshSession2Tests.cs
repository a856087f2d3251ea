using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class SshSession2Tests
	{
		/// <summary>Accepts the host key and records opened channels and channel data.</summary>
		class Listener : IMessageWriter
		{
			public List<string> Opened = new List<string>();
			public StringBuilder Data = new StringBuilder();
			public void WriteMessageCode(int p0, string p1) { }
			public void WriteMessageNumbered(string p0, int p1, string p2) { }
			public void WriteMessageText(int p0, string p1) { }
			public void WriteMessageLabel(int p0, string p1) { }
			public void WriteMessagePair(int p0, string p1, string p2) { }
			public void WriteMessageRecord(string p0, int p1, int p2, int p3, int p4, int p5, int p6, int p7, bool[] p8) { }
			public void WriteMessageName(string p0) { }
			public void WriteMessageBytes(string p0, byte[] p1) { Data.Append(Encoding.ASCII.GetString(p1)); }
			public void WriteMessageKey(string p0) { Opened.Add(p0); }
			public void WriteMessageValue(string p0) { }
			public void WriteMessageDetail(string p0, string p1, string p2, int p3, string p4, int p5, bool[] p6) { }
			public void WriteMessageTag(string p0) { }
			public void WriteMessageBlock(string p0, string p1, byte[] p2, bool[] p3) { }
			public void WriteMessageData(string p0, string p1, byte[] p2) { }
			public void WriteMessageList(string[] p0) { }
			public void WriteMessageGroup(string p0, string p1, string p2, string[] p3, bool p4) { }
			public void WriteMessageSegment(byte[] p0, string p1, string p2, string p3, string p4, string p5, bool[] p6) { p6[0] = true; }
			public void WriteMessageTitle(string p0) { }
		}

		[Fact]
		public void ForwardedChannelReachesALocalServiceThroughTheSshServer()
		{
			TcpListener service = new TcpListener(IPAddress.Loopback, 0);
			service.Start();
			int port = ((IPEndPoint)service.LocalEndpoint).Port;
			Task<string> served = Task.Run(() =>
			{
				using (TcpClient client = service.AcceptTcpClient())
				{
					NetworkStream stream = client.GetStream();
					byte[] buffer = new byte[64];
					string received = Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
					byte[] reply = Encoding.ASCII.GetBytes("echo:" + received);
					stream.Write(reply, 0, reply.Length);
					return received;
				}
			});
			Listener listener = new Listener();
			try
			{
				using (SshSession2 ssh = new SshSession2(listener))
				{
					// SetSessionVersion sets the user, SetSessionCharset the password and
					// OpenChannel(host, port) connects; ForwardPort opens a direct-tcpip channel.
					ssh.SetSessionVersion(SshPeer.User);
					ssh.SetSessionCharset(SshPeer.Password);
					ssh.OpenChannel(SshPeer.Host, SshPeer.Port);
					ssh.ForwardPort("127.0.0.1", port, "127.0.0.1", 40000);
					string channel = Assert.Single(listener.Opened);
					ssh.SendData(channel, Encoding.ASCII.GetBytes("ping"));
					DateTime end = DateTime.Now.AddSeconds(20);
					while (listener.Data.Length < "echo:ping".Length && DateTime.Now < end)
					{
						ssh.Connect();
					}
					Assert.Equal("ping", served.Result);
					Assert.Equal("echo:ping", listener.Data.ToString());
				}
			}
			finally
			{
				service.Stop();
			}
		}
	}
}
