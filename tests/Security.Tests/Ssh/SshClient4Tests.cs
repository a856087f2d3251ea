using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class SshClient4Tests
	{
		/// <summary>Accepts the host key and collects the command's output streams.</summary>
		class Sink : ILogSink
		{
			public StringBuilder Stdout = new StringBuilder(), Stderr = new StringBuilder();
			public void LogCode(int code, string text) { }
			public void LogNamedEvent(string text, int code, string name) { }
			public void LogCount(int code, string text) { }
			public void LogStatus(int code, string text) { }
			public void LogTriple(int code, string text, string name) { }
			public void LogNames(string[] names) { }
			public void LogDetails(string text, string name, string value, string[] names, bool enabled) { }
			public void LogBlob(byte[] data, string text, string name, string value, string detail, string note, bool[] flags) { flags[0] = true; }
			public void LogMessage(string text) { }
			public void LogBytes(byte[] data) { Stderr.Append(Encoding.UTF8.GetString(data)); }
			public void LogPayload(byte[] data) { Stdout.Append(Encoding.UTF8.GetString(data)); }
		}

		[Fact]
		public void RunsARemoteCommandAndReadsItsOutput()
		{
			Sink sink = new Sink();
			using (SshClient4 ssh = new SshClient4(sink))
			{
				// SetSessionTag sets the user, SetBannerText the password, SetOption connects and
				// SetCommand runs the command and waits for it to exit.
				ssh.SetSessionTag(SshPeer.User);
				ssh.SetBannerText(SshPeer.Password);
				ssh.SetOption(SshPeer.Host, SshPeer.Port);
				ssh.SetCommand("echo out-$((6*7)) $(id -un); echo err-text 1>&2");
				Assert.Equal("out-42 " + SshPeer.User + "\n", sink.Stdout.ToString());
				Assert.Equal("err-text\n", sink.Stderr.ToString());
				Assert.Equal("True", ssh.Query("CommandHasExited"));
			}
		}
	}
}
