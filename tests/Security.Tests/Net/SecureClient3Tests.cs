using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class SecureClient3Tests
	{
		// OFTP server side: accepts the SSID password "clientpw", stores incoming files in Folder and,
		// when it gets the turn, sends Outgoing once and then hands the turn back.
		class ServerSink : IBatchSender
		{
			public KeyStoreWrapper3 Server;
			public string Folder;
			public string Outgoing;

			public void OnFormFields(string id, string ssid, string password, int version, int[] results, bool[] accept, int[] codes, string[] texts)
			{
				if (password != "clientpw")
				{
					accept[0] = false;
					codes[0] = 4;
					texts[0] = "Invalid password";
				}
			}
			public void OnFormRecord(string id, string virtualFile, string date, string destination, string originator, bool[] accept, string[] fileNames, bool[] overwrite, int[] codes, string[] texts)
			{
				fileNames[0] = Path.Combine(Folder, virtualFile);
			}
			// Ready to send: the session waits for replies on the connection's own thread, so sends run apart.
			public void OnText(string id)
			{
				string file = Outgoing;
				Outgoing = null;
				Task.Run(() =>
				{
					if (file != null)
					{
						Server.ImportEngineEntry(id, "CLIENT", file, "FROMSRV");
					}
					else
					{
						Server.SetEngineName(id);
					}
				});
			}
			public void OnNameCount(string name, string value, int count) { }
			public void OnIndexedText(string name, int index, string text) { }
			public void OnIndexedFlags(string name, int index, bool[] flags) { }
			public void OnIndexedValue(string name, int index, string value) { }
			public void OnEnvelope(string from, string to, string subject, string date, string type, string id, int size, string text, string[] headers, string body, int flags) { }
			public void OnRecord(string name, int id, string from, string to, string subject, string date, string type, int size, string text, long length, string body, bool[] flags) { }
			public void OnIndexedLabel(string name, int index, string label) { }
			public void OnChunk(string name, int index, byte[] data, int length, string text) { }
			public void OnBlob(string name, byte[] data, string type, string encoding, string text, bool[] flags) { }
			public void OnFullRecord(string name, string value, string text, int[] codes, string[] keys, string[] values, string[] labels) { }
			public void OnPair(string name, string value) { }
			public void OnBatch(string name, int count, string[] items, string from, string to, string subject, string text) { }
			public void OnSummary(string name, int id, string from, string to, string subject, string date, string text, long size, byte[] data) { }
		}

		// Records the end-to-end receipts (EERP) the client gets: virtual file name and reason code.
		class ClientSink : ProtocolListener
		{
			public ConcurrentQueue<string> Receipts = new ConcurrentQueue<string>();

			public override void OnEnvelope(string virtualFile, string date, string destination, string originator, string creator, int code, string text, string[] headers, string signature, int status)
			{
				Receipts.Enqueue(virtualFile + ":" + code);
			}
		}

		static void Session(string folder, string password, ClientSink clientSink, ServerSink serverSink)
		{
			using (KeyStoreWrapper3 server = new KeyStoreWrapper3(serverSink))
			using (SecureClient3 client = new SecureClient3(clientSink))
			{
				serverSink.Server = server;
				server.SetStoreName("127.0.0.1");
				server.SetStoreUrl("SERVER");
				server.SetStoreOwner("srvpw");
				server.SetStoreLocation("SERVER");
				server.SetStoreFlag(true);
				client.SetSessionKeyHint("127.0.0.1");
				client.SetSessionIndex(server.GetStoreVersion());
				// Own SSID and password, the server's SSID and password, destination, expected SFID.
				client.SetSessionUser("CLIENT");
				client.SetSessionKey(password);
				client.SetSessionRegion("SERVER");
				client.SetSessionAlias("srvpw");
				client.SetSessionPath("SERVER");
				client.SetSessionTag("SERVER");
				client.SetSessionName(Path.Combine(folder, "client"));

				client.StartSession();
				client.CompareOrdinal(Path.Combine(folder, "c.txt"), "FROMCLI");
				// Hands the turn to the server and takes its files until it hands the turn back.
				client.RunSessionLoop();
				client.FinishSession();
			}
		}

		[Fact]
		public void FileEachWayWithEndToEndReceipts()
		{
			string folder = Directory.CreateTempSubdirectory().FullName;
			Directory.CreateDirectory(Path.Combine(folder, "client"));
			Directory.CreateDirectory(Path.Combine(folder, "server"));
			File.WriteAllText(Path.Combine(folder, "c.txt"), "from client\r\n");
			File.WriteAllText(Path.Combine(folder, "s.txt"), "from server\r\n");
			ClientSink client = new ClientSink();
			Session(folder, "clientpw", client, new ServerSink { Folder = Path.Combine(folder, "server"), Outgoing = Path.Combine(folder, "s.txt") });

			Assert.Equal("from client\r\n", File.ReadAllText(Path.Combine(folder, "server", "FROMCLI")));
			Assert.Equal("from server\r\n", File.ReadAllText(Path.Combine(folder, "client", "FROMSRV")));
			Assert.Equal(new[] { "FROMCLI:0", "FROMSRV:0" }, client.Receipts.ToArray());
		}

		[Fact]
		public void WrongSsidPasswordIsRefused()
		{
			string folder = Directory.CreateTempSubdirectory().FullName;
			CryptoException error = Assert.Throws<CryptoException>(() => Session(folder, "wrong", new ClientSink(), new ServerSink { Folder = folder }));
			Assert.Equal("Invalid client password. (Invalid password)", error.Message);
		}

		[Fact]
		public void FileDateInTheDefaultFormatAfterACustomOne()
		{
			FileHeader header = new FileHeader();
			header.SetFileDate("240305");
			header.SetFileTime("123045");
			Assert.Equal("2024-03-05", header.GetFormattedDate("yyyy-MM-dd"));
			Assert.Equal("03/05/2024 12:30:45", header.GetFormattedDate("MM/dd/yyyy HH:mm:ss"));
		}

		[Fact]
		public void PacketReadsNullTerminatedStringsOneAfterAnother()
		{
			PacketBuffer packet = new PacketBuffer(false);
			packet.SetData(System.Text.Encoding.UTF8.GetBytes("ODETTE\0FTP\0\u0007"));
			Assert.Equal("ODETTE", packet.ReadString());
			Assert.Equal("FTP", packet.ReadString());
			// The last byte has no terminator after it, so it is no string.
			Assert.Throws<PgpException>(() => packet.ReadString());
			Assert.Equal(7, packet.ReadByte());
		}
	}
}
