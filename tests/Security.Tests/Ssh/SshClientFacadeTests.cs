using System.IO;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class SshClientFacadeTests
	{
		/// <summary>Accepts the host key.</summary>
		class Sink : EventSinkBase11
		{
			public override void StatusBlob(byte[] data, string text, string name, string value, string detail, string note, bool[] flags) { flags[0] = true; }
		}

		/// <summary>
		/// The SCP wrapper's names are shuffled against ScpTransfer: SetSessionTarget sets the
		/// user, SetSessionLabel the password, ConnectSession connects, SetCompressionOption is the
		/// local file, SetHostKeyList the remote file, DisconnectSession uploads and StopSession
		/// downloads.
		/// </summary>
		static SshClientFacade Connect(Sink sink)
		{
			SshClientFacade scp = new SshClientFacade(sink);
			scp.SetSessionTarget(SshPeer.User);
			scp.SetSessionLabel(SshPeer.Password);
			scp.ConnectSession(SshPeer.Host, SshPeer.Port);
			return scp;
		}

		[Fact]
		public void UploadAndDownload()
		{
			string name = SshPeer.UniqueName("scp") + ".txt";
			string remote = Path.Combine(SshPeer.Home(), name);
			string local = Path.GetTempFileName();
			string copy = Path.GetTempFileName();
			File.Delete(copy);
			try
			{
				File.WriteAllText(local, "scp upload content\n");
				using (SshClientFacade scp = Connect(new Sink()))
				{
					scp.SetCompressionOption(local);
					scp.SetHostKeyList(name);
					scp.DisconnectSession();
					Assert.Equal("scp upload content\n", File.ReadAllText(remote));

					scp.SetCompressionOption(copy);
					scp.StopSession();
					Assert.Equal("scp upload content\n", File.ReadAllText(copy));
				}
			}
			finally
			{
				File.Delete(local);
				File.Delete(copy);
			}
		}

		[Fact]
		public void WildcardUploadKeepsSpacesInRemoteNames()
		{
			// A wildcard local path uploads into the remote folder under the names the C header
			// carries, so a name with a space must arrive as it is, without quote characters.
			string name = SshPeer.UniqueName("scp space") + ".txt";
			string remote = Path.Combine(SshPeer.Home(), name);
			string folder = Path.Combine(Path.GetTempPath(), SshPeer.UniqueName("scpdir"));
			Directory.CreateDirectory(folder);
			try
			{
				File.WriteAllText(Path.Combine(folder, name), "spaced name\n");
				using (SshClientFacade scp = Connect(new Sink()))
				{
					scp.SetCompressionOption(Path.Combine(folder, "*.txt"));
					scp.SetHostKeyList(Path.Combine(SshPeer.Home(), "unused"));
					scp.DisconnectSession();
					Assert.Equal("spaced name\n", File.ReadAllText(remote));
				}
			}
			finally
			{
				Directory.Delete(folder, true);
				File.Delete(remote);
			}
		}

		[Fact]
		public void MissingRemoteFileIsReportedByTheServer()
		{
			string copy = Path.GetTempFileName();
			File.Delete(copy);
			Sink sink = new Sink();
			using (SshClientFacade scp = Connect(sink))
			{
				scp.SetCompressionOption(copy);
				scp.SetHostKeyList(SshPeer.UniqueName("missing"));
				CryptoException error = Assert.Throws<CryptoException>(() => scp.StopSession());
				Assert.Equal(ScpTransfer.ErrorRemote, error.ErrorCode);
				Assert.Contains("No such file", error.Message);
				Assert.False(File.Exists(copy));
			}
		}

		/// <summary>Interrupts the transfer at its first progress event.</summary>
		class InterruptingSink : Sink
		{
			public SshClientFacade Scp;
			public override void StatusPayload(int code, string first, string second, string third, long size, int count, byte[] data)
			{
				if (Scp != null)
				{
					Scp.OpenSessionChannel();
					Scp = null;
				}
			}
		}

		[Fact]
		public void DownloadInterruptedWhileDataArrivesEndsWithTheInterrupt()
		{
			// OpenSessionChannel interrupts; called from the progress event of a download, the
			// download must end with the interrupt (301) instead of waiting for the next header.
			string name = SshPeer.UniqueName("scpstop") + ".txt";
			string remote = Path.Combine(SshPeer.Home(), name);
			string copy = Path.GetTempFileName();
			File.Delete(copy);
			InterruptingSink sink = new InterruptingSink();
			try
			{
				File.WriteAllText(remote, "download to interrupt\n");
				using (SshClientFacade scp = Connect(sink))
				{
					// SetSessionWindowSize is the timeout in seconds.
					scp.SetSessionWindowSize(10);
					scp.SetCompressionOption(copy);
					scp.SetHostKeyList(name);
					sink.Scp = scp;
					CryptoException error = Assert.Throws<CryptoException>(() => scp.StopSession());
					Assert.Equal(301, error.ErrorCode);
				}
			}
			finally
			{
				File.Delete(remote);
				File.Delete(copy);
			}
		}
	}
}
