using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class SslConfigurationTests
	{
		// Carries SslConfiguration's records over a socket and collects the plain text it decrypts.
		class Sink : IChunkSender, IBaseWriter2
		{
			public Socket Socket;
			public string Subject;
			public BlockingCollection<string> Plain = new BlockingCollection<string>();
			public ManualResetEventSlim Ready = new ManualResetEventSlim();

			public void SendChunk(byte[] data, int offset, int count) { Socket.Send(data, offset, count, SocketFlags.None); }
			public void ReceiveChunk(byte[] data, int offset, int count) { Plain.Add(Encoding.ASCII.GetString(data, offset, count)); }
			public void Begin() { Ready.Set(); }
			public void End() { }
			public void ReportStatus(int code, string message) { }
			public void ReportEnvelope(byte[] data, string name, string type, string source, bool[] accept) { }
			public void NotifyStatus(string name, int code, string message) { }
			public void NotifyTextPair(string name, string value) { }
			public void ForwardBlob(byte[] certificate, string subject, string issuer, string status, bool[] accept)
			{
				Subject = subject;
				accept[0] = true;
			}
			public void ForwardMessage(string message) { }
		}

		[Fact]
		public void ClientTalksTls12WithDotNetSslStream()
		{
			using (RSA key = RSA.Create(2048))
			using (X509Certificate2 certificate = X509CertificateLoader.LoadPkcs12(new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
				.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1)).Export(X509ContentType.Pfx), null))
			using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
			{
				TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
				listener.Start();
				string serverGot = null;
				Task server = Task.Run(() =>
				{
					using (TcpClient connection = listener.AcceptTcpClient())
					using (SslStream tls = new SslStream(connection.GetStream()))
					{
						tls.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
						byte[] buffer = new byte[100];
						serverGot = Encoding.ASCII.GetString(buffer, 0, tls.Read(buffer, 0, buffer.Length));
						tls.Write(Encoding.ASCII.GetBytes("reply to " + serverGot));
						tls.Flush();
						tls.Read(buffer, 0, buffer.Length);
					}
				});
				socket.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
				Sink sink = new Sink { Socket = socket };
				using (SslConfiguration ssl = new SslConfiguration(sink, new object()))
				{
					// SendData takes the bytes read from the network; SendRecord the plain text to send.
					Thread reader = new Thread(() =>
					{
						byte[] buffer = new byte[16384];
						int count;
						try
						{
							while ((count = socket.Receive(buffer)) > 0)
							{
								ssl.SendData(buffer, 0, count);
							}
						}
						catch (Exception) { }
					}) { IsBackground = true };
					reader.Start();
					ssl.StartSsl();
					Assert.True(sink.Ready.Wait(10000));
					byte[] message = Encoding.ASCII.GetBytes("hello tls");
					ssl.SendRecord(message, 0, message.Length, 0);
					Assert.Equal("reply to hello tls", sink.Plain.Take(new CancellationTokenSource(10000).Token));
				}
				socket.Shutdown(SocketShutdown.Both);
				Assert.True(server.Wait(10000));
				listener.Stop();
				Assert.Equal("hello tls", serverGot);
				Assert.Equal("CN=localhost", sink.Subject);
			}
		}
	}
}
