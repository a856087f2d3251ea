using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class SshSessionWrapperTests
	{
		/// <summary>The server application: accepts one user's password and records the attempts.</summary>
		class Accounts : SshEventSinkBase
		{
			public List<string> Attempts = new List<string>();
			public override void OnConfigure(string id, string user, string service, string method, string data, bool[] accept, bool[] partial, string[] available, string[] prompts, string message)
			{
				Attempts.Add(user + " " + method);
				accept[0] = method == "password" && user == "alice" && data == "secret";
			}
		}

		/// <summary>Records the host key the client is offered.</summary>
		class ClientListener : SecureShellClientTests.Listener
		{
			public byte[] HostKey;
			public override void CloseBlob(byte[] data, string text, string name, string value, string detail, string note, bool[] flags)
			{
				HostKey = data;
				flags[0] = true;
			}
		}

		/// <summary>An SFTP server of the library on an ephemeral loopback port, serving root with an RSA host key.</summary>
		static SshSessionWrapper Start(Accounts accounts, RSA hostKey, string root)
		{
			SshSessionWrapper server = new SshSessionWrapper(accounts);
			// SetKeyPath is the local host, SetDelay the local port, SetBanner the root
			// directory and SetEnabled starts listening; store type 7 is a PEM key blob.
			server.SetKeyPath("127.0.0.1");
			server.SetDelay(0);
			server.SetKeyDataFromBlobHead(7, Encoding.ASCII.GetBytes(hostKey.ExportRSAPrivateKeyPem()), "", "*");
			server.SetBanner(root);
			server.SetEnabled(true);
			return server;
		}

		static byte[] SshRsaBlob(RSAParameters key)
		{
			MemoryStream blob = new MemoryStream();
			foreach (byte[] field in new[] { Encoding.ASCII.GetBytes("ssh-rsa"), Mpint(key.Exponent), Mpint(key.Modulus) })
			{
				blob.Write(new[] { (byte)(field.Length >> 24), (byte)(field.Length >> 16), (byte)(field.Length >> 8), (byte)field.Length });
				blob.Write(field);
			}
			return blob.ToArray();
		}

		static byte[] Mpint(byte[] value)
		{
			return value[0] >= 0x80 ? new byte[] { 0 }.Concat(value).ToArray() : value;
		}

		[Fact]
		public void LibrarySftpClientUploadsListsAndDownloads()
		{
			string root = Directory.CreateTempSubdirectory("w13-sftp-root").FullName;
			string local = Path.GetTempFileName();
			string copy = Path.GetTempFileName();
			File.Delete(copy);
			Accounts accounts = new Accounts();
			ClientListener listener = new ClientListener();
			try
			{
				File.WriteAllText(local, "to the library's SFTP server\n");
				using (RSA hostKey = RSA.Create(2048))
				using (SshSessionWrapper server = Start(accounts, hostKey, root))
				using (SecureShellClient sftp = SecureShellClientTests.Connect(listener, "alice", "secret", server.GetDelay()))
				{
					Assert.Equal(SshRsaBlob(hostKey.ExportParameters(false)), listener.HostKey);
					Assert.Contains("alice password", accounts.Attempts);
					sftp.SetHostName(local);
					sftp.SetAuthMethods("up.txt");
					sftp.Abort();
					Assert.Equal("to the library's SFTP server\n", File.ReadAllText(Path.Combine(root, "up.txt")));
					Assert.Equal(new[] { "up.txt" }, SecureShellClientTests.List(sftp));

					sftp.SetHostName(copy);
					sftp.ResetCache();
					Assert.Equal("to the library's SFTP server\n", File.ReadAllText(copy));
				}
			}
			finally
			{
				Directory.Delete(root, true);
				File.Delete(local);
				File.Delete(copy);
			}
		}

		[Fact]
		public void ServerRefusesAPasswordItsApplicationRejects()
		{
			string root = Directory.CreateTempSubdirectory("w13-sftp-root").FullName;
			Accounts accounts = new Accounts();
			try
			{
				using (RSA hostKey = RSA.Create(2048))
				using (SshSessionWrapper server = Start(accounts, hostKey, root))
				{
					CryptoException refused = Assert.Throws<CryptoException>(() => SecureShellClientTests.Connect(new SecureShellClientTests.Listener(), "alice", "wrong", server.GetDelay()));
					Assert.Equal(SshClient2.ErrorAuthentication, refused.ErrorCode);
					Assert.Contains("alice password", accounts.Attempts);
				}
			}
			finally
			{
				Directory.Delete(root, true);
			}
		}
	}
}
