using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class FtpActivatorTests
	{
		// Upload, rename, list, download and delete through FtpActivator; returns the listed names.
		static string RunJobs(int port, string user, string password)
		{
			string dir = Directory.CreateTempSubdirectory().FullName;
			string upload = Path.Combine(dir, "up.txt");
			string download = Path.Combine(dir, "down.txt");
			File.WriteAllText(upload, "FTP upload content\r\nline 2\r\n");
			using (FtpActivator ftp = new FtpActivator())
			{
				ftp.SetRemoteHost("127.0.0.1");
				ftp.SetRemotePort(port);
				ftp.SetUserName(user);
				ftp.SetPassword(password);
				ftp.Connect();

				ftp.SetFileName(upload);
				ftp.SetRemoteFile("a.txt");
				ftp.UploadFile();
				// QueryLength renames the remote file to the name given.
				ftp.QueryLength("b.txt");
				// Receive lists the working directory; each entry's file name is its content type.
				ftp.SetRemoteFile("");
				ftp.Receive();
				string names = "";
				for (int i = 0; i < ftp.GetDirEntryCount(); i++)
				{
					names += ftp.GetDirEntryContentType(i) + ":" + ftp.GetDirEntrySize(i) + " ";
				}
				// QueryAbsoluteTimeout downloads the remote file to the local file name.
				ftp.SetRemoteFile("b.txt");
				ftp.SetFileName(download);
				ftp.QueryAbsoluteTimeout();
				Assert.Equal(File.ReadAllText(upload), File.ReadAllText(download));
				ftp.DeleteFile("b.txt");
				// The file is gone, so a second download gets the server's error.
				ftp.SetOverwriteEnabled(true);
				CryptoException error = Assert.Throws<CryptoException>(() => ftp.QueryAbsoluteTimeout());
				Assert.Matches("FTP protocol error: [45]50 ", error.Message);
				ftp.QueryLegacyPlatformSecurity();
				return names;
			}
		}

		[Fact]
		public void TransfersAgainstVsftpd()
		{
			// The .ci/servers/12-net.sh vsftpd on 127.0.0.1:10121, user sectest.
			Assert.Contains("b.txt:28 ", RunJobs(10121, "sectest", "sectest"));
		}

		[Fact]
		public void TransfersAgainstServerHostAndRefusesWrongPassword()
		{
			string root = Directory.CreateTempSubdirectory().FullName;
			File.WriteAllText(Path.Combine(root, "hello.txt"), "server file");
			using (KeyContainer2 server = StartServer(root))
			{
				int port = server.GetIterationCount();

				Assert.Equal("b.txt:28 hello.txt:11 ", RunJobs(port, "alice", "secret"));
				Assert.Equal(new[] { Path.Combine(root, "hello.txt") }, Directory.GetFiles(root));
				CryptoException error = Assert.Throws<CryptoException>(() => RunJobs(port, "alice", "wrong"));
				Assert.Contains("530", error.Message);
			}
		}

		// Sends one command on the control connection and returns the last line of the reply.
		static string Command(StreamReader reader, StreamWriter writer, string command)
		{
			if (command != null)
			{
				writer.Write(command + "\r\n");
				writer.Flush();
			}
			string line = reader.ReadLine();
			while (line.Length < 4 || line[3] != ' ')
			{
				line = reader.ReadLine();
			}
			return line;
		}

		// Starts the library's FTP server on loopback with user alice, whose home is root.
		static KeyContainer2 StartServer(string root)
		{
			KeyContainer2 server = new KeyContainer2();
			server.SetHashName("127.0.0.1");
			server.SetPassphrase(root);
			server.AddNamedRecord("alice", "secret", root, "/", 65535);
			server.SetCacheEnabled(true);
			return server;
		}

		// Connects to the server as alice and reads the replies up to the login.
		static TcpClient LogIn(KeyContainer2 server, out StreamReader reader, out StreamWriter writer)
		{
			TcpClient control = new TcpClient("127.0.0.1", server.GetIterationCount());
			reader = new StreamReader(control.GetStream());
			writer = new StreamWriter(control.GetStream());
			Command(reader, writer, null);
			Command(reader, writer, "USER alice");
			Assert.StartsWith("230", Command(reader, writer, "PASS secret"));
			return control;
		}

		[Fact]
		public void ServerHostOpensActiveDataOnlyToTheClientAndWhileAllowed()
		{
			string root = Directory.CreateTempSubdirectory().FullName;
			using (KeyContainer2 server = StartServer(root))
			{
				using (TcpClient control = LogIn(server, out StreamReader reader, out StreamWriter writer))
				{
					// 127.0.0.2 is loopback too, but it is not the address the client connected from.
					Assert.StartsWith("501", Command(reader, writer, "PORT 127,0,0,2,4,1"));
					server.FindRecordValue("AllowActiveMode=False");
					Assert.StartsWith("421", Command(reader, writer, "PORT 127,0,0,1,4,1"));
					Assert.StartsWith("421", Command(reader, writer, "EPRT |1|127.0.0.1|1025|"));
					server.FindRecordValue("AllowActiveMode=True");
					Assert.StartsWith("200", Command(reader, writer, "PORT 127,0,0,1,4,1"));
				}
			}
		}

		[Fact]
		public void ServerHostSendsPassiveDataOnlyToTheClient()
		{
			string root = Directory.CreateTempSubdirectory().FullName;
			File.WriteAllText(Path.Combine(root, "hello.txt"), "server file");
			using (KeyContainer2 server = StartServer(root))
			{
				using (TcpClient control = LogIn(server, out StreamReader reader, out StreamWriter writer))
				{
					string reply = Command(reader, writer, "EPSV");
					Assert.StartsWith("229", reply);
					int port = int.Parse(reply.Substring(reply.IndexOf("|||") + 3).TrimEnd(')', '|'));
					// Another host (127.0.0.2 is loopback too) connects to the data port first.
					using (TcpClient other = new TcpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0)))
					{
						other.Connect("127.0.0.1", port);
						other.ReceiveTimeout = 5000;
						Command(reader, writer, "TYPE I");
						writer.Write("RETR hello.txt\r\n");
						writer.Flush();
						Assert.Equal("", new StreamReader(other.GetStream()).ReadToEnd());
					}
					using (TcpClient data = new TcpClient("127.0.0.1", port))
					{
						Assert.Equal("server file", new StreamReader(data.GetStream()).ReadToEnd());
					}
					Assert.StartsWith("150", Command(reader, writer, null));
					Assert.StartsWith("226", Command(reader, writer, null));
				}
			}
		}

		// Counts the upload progress events; each one follows one read of the local file.
		class UploadCounter : DataSinkBase
		{
			public int Reads;
			public override void OnRawData(int direction, long offset, int length, byte[] data) { if (direction == 0) Reads++; }
		}

		[Fact]
		public void ModeZUploadReadsTheFileInFullBuffers()
		{
			string root = Directory.CreateTempSubdirectory().FullName;
			string upload = Path.Combine(Directory.CreateTempSubdirectory().FullName, "up.txt");
			// 4096 lines of 64 bytes: four reads of the default 64 KiB buffer.
			File.WriteAllText(upload, string.Concat(System.Linq.Enumerable.Repeat(new string('x', 62) + "\r\n", 4096)));
			UploadCounter counter = new UploadCounter();
			using (KeyContainer2 server = StartServer(root))
			using (FtpActivator ftp = new FtpActivator(counter))
			{
				ftp.SetRemoteHost("127.0.0.1");
				ftp.SetRemotePort(server.GetIterationCount());
				ftp.SetUserName("alice");
				ftp.SetPassword("secret");
				ftp.ApplyConfig("UseModeZ=True");
				ftp.Connect();
				ftp.SetFileName(upload);
				ftp.SetRemoteFile("up.txt");
				ftp.UploadFile();
				ftp.QueryLegacyPlatformSecurity();
			}
			Assert.Equal(File.ReadAllText(upload), File.ReadAllText(Path.Combine(root, "up.txt")));
			Assert.Equal(4, counter.Reads);
		}
	}
}
