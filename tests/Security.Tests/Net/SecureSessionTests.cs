using System;
using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class SecureSessionTests
	{
		// Echoes every received chunk back to the connection it came from.
		class EchoSink : NotificationSinkBase
		{
			public KeyStoreWrapper Server;

			public override void OnBytesBool(string connectionId, byte[] data, bool endOfLine)
			{
				Server.PutBytes(connectionId, data);
			}
		}

		// Accepts the server certificate only when told to, and records its subject.
		class ClientSink : ProgressSinkBase
		{
			public bool Accept;
			public string Subject;

			public override void OnBlobPack(byte[] certificate, string subject, string issuer, string status, bool[] accept)
			{
				Subject = subject;
				accept[0] = Accept;
			}
		}

		static void Echo(bool tls, ClientSink clientSink)
		{
			EchoSink sink = new EchoSink();
			using (KeyStoreFacade store = new KeyStoreFacade())
			using (KeyStoreWrapper server = new KeyStoreWrapper(sink))
			using (SecureSession client = new SecureSession(clientSink))
			{
				sink.Server = server;
				server.SetTag("127.0.0.1");
				if (tls)
				{
					store.SetSerializedType(KeyStoreFacade.PfxBlob);
					store.SetNamedValue("CN=127.0.0.1", 1);
					server.SetAttributeBlobFirst(99, store.GetSerializedKeys(), "", "*");
					server.SetPadding(SecureSession.ImplicitMode);
					client.SetStatus(SecureSession.ImplicitMode);
				}
				server.SetActive(true);
				client.SetLabel("127.0.0.1");
				client.SetTimeout(server.GetOption());
				// Lines end in CRLF; data is held back until ReadText asks for it.
				client.SetInputText("\r\n");
				client.SetBlocking(false);
				client.SetAsync(true);

				client.SendText("hello\r\n");
				Assert.Equal("hello", client.ReadText());
				client.SendBytes(new byte[] { 1, 2, 3, 13, 10 });
				Assert.Equal("\u0001\u0002\u0003", client.ReadText());
			}
		}

		[Fact]
		public void TextAndBytesEchoOverPlainTcp()
		{
			Echo(false, new ClientSink());
		}

		[Fact]
		public void TextAndBytesEchoOverTls()
		{
			ClientSink sink = new ClientSink { Accept = true };
			Echo(true, sink);
			Assert.Equal("CN=127.0.0.1", sink.Subject);
		}

		[Fact]
		public void UntrustedServerCertificateIsRefused()
		{
			ClientSink sink = new ClientSink { Accept = false };
			Assert.Throws<CryptoException>(() => Echo(true, sink));
			Assert.Equal("CN=127.0.0.1", sink.Subject);
		}

		[Fact]
		public void AlertCodesMatchTheirNames()
		{
			Assert.Equal("CLOSE_NOTIFY", TlsUtilities.AlertName(TlsUtilities.AlertCloseNotifyCode, false));
			Assert.Equal("INTERNAL_ERROR", TlsUtilities.AlertName(TlsUtilities.AlertInternalErrorCode, false));
		}
	}
}
