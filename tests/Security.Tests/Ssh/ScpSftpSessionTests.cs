using System.IO;
using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class ScpSftpSessionTests
	{
		/// <summary>ScpSftpSession's owner: accepts the host key and collects exec output.</summary>
		class Owner : HostKeyAcceptingWriter, IRecordWriter
		{
			public StringBuilder Output = new StringBuilder();
			public void WriteRecordCode(int p0, string p1) { }
			public void WriteRecordEntry(string p0, int p1, string p2) { }
			public void WriteRecordValue(int p0, string p1) { }
			public void WriteRecordDetail(string p0, int p1, string p2, string p3, string p4) { }
			public void WriteRecordBytes(string p0, byte[] p1) { }
			// Regular channel data goes through CommandChannel.OnStderr to NotifyStderr, which
			// reports it here.
			public void WriteRecordData(string p0, byte[] p1) { Output.Append(Encoding.UTF8.GetString(p1)); }
			public void WriteRecordHeader(string p0, string p1, string p2, bool p3, long p4, string p5, bool p6) { }
			public void WriteRecordPair(string p0, int p1, string p2, string p3, string p4) { }
			public void WriteRecordList(string p0, int p1, string p2, string p3, string p4, string[] p5) { }
			public void WriteRecordSegment(string p0, int p1, string p2, string p3, string p4, long p5, int p6, byte[] p7, bool[] p8) { }
			public void WriteRecordNumber(string p0, int p1, string p2, int p3) { }
			public void WriteRecordField(string p0, int p1, string p2, string p3, string p4, string p5) { }
			public void WriteRecordItem(string p0, int p1, string p2, string p3, string p4, string p5) { }
			public void WriteRecordTitle(string p0, int p1, string p2, string p3, string p4, string p5) { }
			public void WriteRecordTag(string p0, int p1, string p2, string p3, string p4) { }
			public void WriteRecordName(string p0, int p1, string p2, string p3, string p4) { }
			public void WriteRecordKey(string p0, int p1, string p2, string p3) { }
			public void WriteRecordRange(string p0, int p1, string p2, string p3) { }
			public void WriteRecordMark(string p0, int p1, string p2, string p3, string p4) { }
			public void WriteRecordStamp(string p0, int p1, string p2, string p3, string p4, string p5) { }
			public void WriteRecordNote(string p0, int p1, string p2, string p3, string p4) { }
		}

		[Fact]
		public void SftpAndExecChannelsShareOneSession()
		{
			Owner owner = new Owner();
			string name = SshPeer.UniqueName("multi") + ".txt";
			string local = Path.GetTempFileName();
			try
			{
				File.WriteAllText(local, "multi-channel content\n");
				using (ScpSftpSession session = new ScpSftpSession(owner, owner))
				{
					session.SetUserName(SshPeer.User);
					session.SetPassword(SshPeer.Password);
					session.ConnectTo(SshPeer.Host, SshPeer.Port);
					// Channel type 3 is SFTP: ParseInt names the remote file, GetLength the local one.
					session.SetGssapiMechanisms(3);
					session.ParseInt(name);
					session.GetLength(local);
					session.UploadFile();
					Assert.Equal("multi-channel content\n", File.ReadAllText(Path.Combine(SshPeer.Home(), name)));

					// Channel type 1 is exec, on the same connection.
					session.SetGssapiMechanisms(1);
					session.RunCommand("cat " + name + "; rm " + name);
					Assert.Equal("multi-channel content\n", owner.Output.ToString());
					Assert.False(File.Exists(Path.Combine(SshPeer.Home(), name)));
					Assert.True(session.IsConnected());
				}
			}
			finally
			{
				File.Delete(local);
			}
		}

		[Fact]
		public void ScpUploadsAfterAnInterruptAndOfAnEmptyFile()
		{
			Owner owner = new Owner();
			string name = SshPeer.UniqueName("scpint") + ".txt";
			string local = Path.GetTempFileName();
			try
			{
				File.WriteAllText(local, "after interrupt\n");
				using (ScpSftpSession session = new ScpSftpSession(owner, owner))
				{
					session.SetUserName(SshPeer.User);
					session.SetPassword(SshPeer.Password);
					session.ConnectTo(SshPeer.Host, SshPeer.Port);
					// Channel type 2 is SCP. An interrupt belongs to the operation it was called in,
					// so the next upload still runs.
					session.SetGssapiMechanisms(2);
					session.Interrupt();
					session.ParseInt(name);
					session.GetLength(local);
					session.UploadFile();
					Assert.Equal("after interrupt\n", File.ReadAllText(Path.Combine(SshPeer.Home(), name)));

					// An empty source ends at once and must still finish its entry.
					File.WriteAllText(local, "");
					session.UploadFile();
					Assert.Equal("", File.ReadAllText(Path.Combine(SshPeer.Home(), name)));
				}
			}
			finally
			{
				File.Delete(local);
				File.Delete(Path.Combine(SshPeer.Home(), name));
			}
		}

		[Fact]
		public void StripAnsiFilterRemovesCharsetDesignationsAndQuotedTitles()
		{
			// StripANSI puts an EscapeSequenceFilter on the shell channel. "ESC ( B" (as tput sgr0
			// writes) ends after its designator byte, and a window title ends at the bell even with
			// a quote in its text, so the text after each comes through.
			EscapeSequenceFilter filter = new EscapeSequenceFilter();
			byte[] output = filter.Filter(Encoding.ASCII.GetBytes("a\u001b(Bb\u001b[mc\u001b]0;it\"s\u0007 after"));
			Assert.Equal("abc after", Encoding.ASCII.GetString(output));
		}
	}
}
