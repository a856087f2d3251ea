using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class SshServerSessionTests
	{
		/// <summary>
		/// A shell service built on SshServerSession's events: it accepts alice's password, a
		/// session channel with a terminal and a shell, greets with a "$ " prompt and answers
		/// each line it receives.
		/// </summary>
		class ShellService : IFieldWriter
		{
			public SshServerSession Server;
			public List<string> Requests = new List<string>();
			StringBuilder line = new StringBuilder();
			public void WriteFieldFlags(string p0, int p1, bool[] p2) { }
			public void WriteFieldText(string p0, int p1, string p2) { }
			public void WriteFieldValue(string p0, int p1, string p2) { }
			public void WriteFieldLabel(string p0, int p1, string p2) { }
			public void WriteFieldPair(string p0, string p1) { }
			public void WriteFieldBytes(string p0, string p1, byte[] p2)
			{
				line.Append(Encoding.ASCII.GetString(p2));
				int end = line.ToString().IndexOf('\n');
				if (end >= 0)
				{
					string command = line.ToString(0, end).TrimEnd('\r');
					line.Clear();
					Server.SendChannelBytes(p1, Encoding.ASCII.GetBytes("you said " + command + "\r\n$ "));
				}
			}
			public void WriteFieldKey(string p0, string p1) { }
			public void WriteFieldBlock(string p0, string p1, string p2, byte[] p3, bool[] p4) { p4[0] = p2 == "session"; }
			public void WriteFieldSegment(string p0, string p1, string p2, byte[] p3, bool[] p4)
			{
				Requests.Add(p2);
				p4[0] = p2 == "pty-req" || p2 == "shell";
				if (p2 == "shell")
				{
					Server.SendChannelBytes(p1, Encoding.ASCII.GetBytes("welcome\r\n$ "));
				}
			}
			public void WriteFieldData(string p0, string p1, string p2, byte[] p3) { }
			public void WriteFieldName(string p0, string p1) { }
			public void WriteFieldTitle(string p0, string p1) { }
			public void WriteFieldList(string p0, string p1, bool[] p2) { p2[0] = p1 == "ssh-userauth"; }
			public void WriteFieldTag(string p0, string p1) { }
			public void WriteFieldRecord(string p0, int p1, string p2, string p3) { }
			public void WriteFieldGroup(string p0, string p1, string p2, string p3, string p4, bool[] p5, bool[] p6, string[] p7, string p8)
			{
				p5[0] = p3 == "password" && p1 == "alice" && p4 == "secret";
			}
		}

		/// <summary>ShellChannel2's owner: accepts the host key and collects the shell's output.</summary>
		class Terminal : HostKeyAcceptingWriter, IBaseReaderB
		{
			public StringBuilder Output = new StringBuilder();
			public void ReadBaseCodeB(int p0, string p1) { }
			public void ReadBaseEntryB(string p0, int p1, string p2) { }
			public void ReadBaseValueB(int p0, string p1) { }
			public void ReadBaseLabelB(int p0, string p1) { }
			public void ReadBaseBufferB(byte[] p0) { }
			public void ReadBaseDataB(byte[] p0) { Output.Append(Encoding.ASCII.GetString(p0)); }
		}

		[Fact]
		public void ShellChannelTalksToAShellServedBySshServerSession()
		{
			ShellService service = new ShellService();
			Terminal terminal = new Terminal();
			using (RSA hostKey = RSA.Create(2048))
			using (SshServerSession server = new SshServerSession(service, service))
			{
				service.Server = server;
				server.SetLocalHost("127.0.0.1");
				((SecureTcpClient)server).SetLocalPort(0);
				server.SetServerCertificate2(new CertificateManager2(7, Encoding.ASCII.GetBytes(hostKey.ExportRSAPrivateKeyPem()), "", "*"));
				server.SetListening(true);
				using (ShellChannel2 shell = new ShellChannel2(terminal, terminal))
				{
					shell.SetUserName("alice");
					shell.SetPassword("secret");
					// ShellChannel2.ApplyConfig(string) sets the terminal type; settings go
					// through SecurityProvider's. Connecting opens the shell and waits for the prompt.
					((SecurityProvider)shell).ApplyConfig("ShellPrompt=$ ");
					shell.ConnectTo("127.0.0.1", server.GetLocalPort());
					Assert.Equal("welcome\r\n$ ", terminal.Output.ToString());
					Assert.Equal(new[] { "pty-req", "shell" }, service.Requests);

					// WriteText sends the line and waits until the prompt comes back.
					shell.WriteText("hello");
					Assert.Equal("welcome\r\n$ you said hello\r\n$ ", terminal.Output.ToString());
				}
				// Without the "none" probe the first request names no method; the one failure it
				// gets lists password, which then succeeds.
				using (ShellChannel2 shell = new ShellChannel2(terminal, terminal))
				{
					shell.SetUserName("alice");
					shell.SetPassword("secret");
					((SecurityProvider)shell).ApplyConfig("ShellPrompt=$ ");
					((SecurityProvider)shell).ApplyConfig("UseNone=false");
					shell.ConnectTo("127.0.0.1", server.GetLocalPort());
				}
			}
		}
	}
}
