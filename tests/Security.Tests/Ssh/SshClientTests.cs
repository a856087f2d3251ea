using System;
using System.Collections.Generic;
using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class SshClientTests
	{
		/// <summary>Records what SshClient reports: channel data, closed channels and the offered host key.</summary>
		class Listener : SessionEventHandler
		{
			public bool AcceptHostKey = true;
			public byte[] HostKey;
			public string HostKeyAlgorithm;
			public StringBuilder Data = new StringBuilder();
			public List<string> Closed = new List<string>();
			public override void ReadDocumentName(string p0) { Closed.Add(p0); }
			public override void ReadDocumentBytes(string p0, byte[] p1) { Data.Append(Encoding.UTF8.GetString(p1)); }
			public override void ReadDocumentSegment2(byte[] p0, string p1, string p2, string p3, string p4, string p5, bool[] p6)
			{
				HostKey = p0;
				HostKeyAlgorithm = p2;
				p6[0] = AcceptHostKey;
			}
		}

		/// <summary>Records the channel data packets instead of writing them to a connection.</summary>
		class PacketRecorder : SshClient2
		{
			public List<byte[]> Sent = new List<byte[]>();
			public PacketRecorder() : base(null, new object()) { }
			protected internal override void SendChannelDataPacket(SshChannel channel, byte[] data, int offset, int count)
			{
				Sent.Add(data.AsSpan(offset, count).ToArray());
				channel.ConsumeRemoteWindow(count);
			}
		}

		/// <summary>Opens a session channel, starts the service and pumps events until the server closes the channel.</summary>
		static string Run(SshClient ssh, Listener listener, string service, string argument, string input)
		{
			string channel = ssh.ComputeHash("session");
			ssh.Notify(channel, service, argument);
			if (input != null)
			{
				ssh.SendData(channel, Encoding.ASCII.GetBytes(input));
			}
			DateTime end = DateTime.Now.AddSeconds(20);
			while (!listener.Closed.Contains(channel) && DateTime.Now < end)
			{
				ssh.Shutdown();
			}
			Assert.Contains(channel, listener.Closed);
			return listener.Data.ToString();
		}

		[Fact]
		public void PasswordLoginRunsAShellAndSeesTheServersHostKey()
		{
			Listener listener = new Listener();
			using (SshClient ssh = new SshClient(listener))
			{
				// The wrapper's setter names are shuffled against the core: SetHostKeyAlgorithmList
				// sets the user, SetKexList the password and SetOption(host, port) connects.
				ssh.SetHostKeyAlgorithmList(SshPeer.User);
				ssh.SetKexList(SshPeer.Password);
				ssh.SetOption(SshPeer.Host, SshPeer.Port);
				Assert.True(ssh.IsConnected());
				Assert.Equal("ssh-ed25519", listener.HostKeyAlgorithm);
				Assert.Equal(SshPeer.HostKeyBlob("ed25519"), listener.HostKey);

				string output = Run(ssh, listener, "shell", "", "echo shell-$((6*7)) $(id -un); exit\n");
				Assert.Contains("shell-42 " + SshPeer.User, output);
			}
		}

		[Fact]
		public void KeyLoginRunsACommand()
		{
			Listener listener = new Listener();
			using (SshClient ssh = new SshClient(listener))
			{
				ssh.SetHostKeyAlgorithmList(SshPeer.User);
				// PEMKEY_FILE (6) with the private key the server has as authorized key; no password.
				ssh.SetAuthCredentials(6, SshPeer.KeyFile, "", "*");
				ssh.SetOption(SshPeer.Host, SshPeer.Port);
				Assert.Equal("key " + SshPeer.User + "\n", Run(ssh, listener, "exec", "echo key $(id -un)", null));
			}
		}

		[Fact]
		public void QueuedDataBeyondOnePacketKeepsItsRemainderPending()
		{
			// A remote packet size of 148 leaves 100 data bytes per packet (48 are held back).
			PacketRecorder ssh = new PacketRecorder();
			SshChannel channel = new SshChannel(ssh, "session", "");
			channel.SetRemoteLimits(0, 1000, 148);
			ssh.channels["1"] = channel;
			byte[] data = Encoding.ASCII.GetBytes(new string('a', 100) + new string('b', 50));
			ssh.QueueChannelData("1", data);
			Assert.Equal(data[..100], Assert.Single(ssh.Sent));
			Assert.Equal(data[100..], channel.GetData());
		}

		[Fact]
		public void WrongPasswordAndRejectedHostKeyAreRefused()
		{
			using (SshClient ssh = new SshClient(new Listener()))
			{
				ssh.SetHostKeyAlgorithmList(SshPeer.User);
				ssh.SetKexList("wrong-password");
				CryptoException refused = Assert.Throws<CryptoException>(() => ssh.SetOption(SshPeer.Host, SshPeer.Port));
				Assert.Equal(SshClient2.ErrorAuthentication, refused.ErrorCode);
				Assert.Contains("Password authentication failed", refused.Message);
				Assert.False(ssh.IsConnected());
			}
			using (SshClient ssh = new SshClient(new Listener { AcceptHostKey = false }))
			{
				ssh.SetHostKeyAlgorithmList(SshPeer.User);
				ssh.SetKexList(SshPeer.Password);
				CryptoException rejected = Assert.Throws<CryptoException>(() => ssh.SetOption(SshPeer.Host, SshPeer.Port));
				Assert.Equal(SshClient2.ErrorHostKeyRejected, rejected.ErrorCode);
			}
		}
	}
}
