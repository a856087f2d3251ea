using System;
using System.IO;
using System.Linq;

namespace Security.Tests
{
	/// <summary>
	/// The OpenSSH server that .ci/servers/13-ssh.sh starts on loopback for the SSH tests: its
	/// port, test user, the client key pair it made and its host keys.
	/// </summary>
	static class SshPeer
	{
		public const string Host = "127.0.0.1";
		public const int Port = 10022;
		public const string User = "sshtest";
		public const string Password = "sshtest-pw";
		public const string Dir = "/tmp/security-ci/ssh";
		public static readonly string KeyFile = Path.Combine(Dir, "id_rsa");

		/// <summary>The test user's home directory, where SFTP and SCP paths are relative to.</summary>
		public static string Home()
		{
			return File.ReadAllLines("/etc/passwd").First(line => line.StartsWith(User + ":")).Split(':')[5];
		}

		/// <summary>The public key blob of the server's host key of the given type (ed25519, rsa, ecdsa).</summary>
		public static byte[] HostKeyBlob(string type)
		{
			return Convert.FromBase64String(File.ReadAllText(Path.Combine(Dir, "ssh_host_" + type + "_key.pub")).Split(' ')[1]);
		}

		public static string UniqueName(string prefix)
		{
			return prefix + "-" + Guid.NewGuid().ToString("N").Substring(0, 10);
		}
	}

	/// <summary>The host-key and prompt half of an SSH core's owner: accepts the offered host key.</summary>
	class HostKeyAcceptingWriter : Ixvazo.IBaseWriter
	{
		public void WriteBaseEntry(string p0, string p1, string p2, string[] p3, bool p4) { }
		public void WriteBaseName(string p0) { }
		public void WriteBaseLabel(int p0, string p1, string p2) { }
		public void WriteBaseSegment(byte[] p0, string p1, string p2, string p3, string p4, string p5, bool[] p6) { p6[0] = true; }
		public void WriteBaseList(string[] p0) { }
	}
}
