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
	public class DnsMxQueryTests
	{
		/// <summary>An MX answer to the query in the given request, naming the given exchanger.</summary>
		static byte[] MxReply(byte[] request, string exchanger)
		{
			List<byte> reply = new List<byte>();
			reply.AddRange(new byte[] { request[0], request[1], 0x81, 0x80, 0, 1, 0, 1, 0, 0, 0, 0 });
			for (int i = 12; i < request.Length; i++)
			{
				reply.Add(request[i]);
			}
			List<byte> name = new List<byte>();
			foreach (string label in exchanger.Split('.'))
			{
				name.Add((byte)label.Length);
				name.AddRange(Encoding.ASCII.GetBytes(label));
			}
			name.Add(0);
			reply.AddRange(new byte[] { 0xc0, 12, 0, 15, 0, 1, 0, 0, 0x0e, 0x10, 0, (byte)(name.Count + 2), 0, 10 });
			reply.AddRange(name);
			return reply.ToArray();
		}

		[Fact]
		public void OnlyTheConfiguredServerAnswers()
		{
			// The test plays the DNS server on one loopback port; another host (here another
			// port) answers the query first with the same request id.
			using (Socket server = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
			using (Socket other = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
			using (DnsMxQuery dns = new DnsMxQuery(null, new object()))
			{
				server.Bind(new IPEndPoint(IPAddress.Loopback, 0));
				other.Bind(new IPEndPoint(IPAddress.Loopback, 0));
				server.ReceiveTimeout = 5000;
				dns.SetReplyName("127.0.0.1");
				dns.SetDelay(((IPEndPoint)server.LocalEndPoint).Port);
				dns.SetTimeoutSeconds(5);
				Task<string> query = Task.Run(() => { dns.ApplyConfig("security.test"); return dns.GetCharsetModeValue(); });

				byte[] buffer = new byte[512];
				EndPoint client = new IPEndPoint(IPAddress.Any, 0);
				int length = server.ReceiveFrom(buffer, ref client);
				byte[] request = new byte[length];
				Array.Copy(buffer, request, length);
				other.SendTo(MxReply(request, "other.example"), client);
				System.Threading.Thread.Sleep(500);
				server.SendTo(MxReply(request, "mail.security.test"), client);

				Assert.Equal("mail.security.test", query.Result);
			}
		}
	}
}
