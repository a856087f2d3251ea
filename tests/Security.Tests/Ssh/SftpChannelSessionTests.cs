using System.IO;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class SftpChannelSessionTests
	{
		[Fact]
		public void APacketLengthBeyondTheSftpMaximumIsAProtocolError()
		{
			// The four bytes ahead of an SFTP packet give its length; 0x7fffffff is far beyond
			// what any SFTP packet takes.
			SftpChannelSession session = new SftpChannelSession(null, null, "sftp");
			PgpException error = Assert.Throws<PgpException>(() => session.ParseStream(new byte[] { 0x7f, 0xff, 0xff, 0xff }));
			Assert.Contains("invalid SFTP packet length", error.Message);
		}

		[Fact]
		public void AnExclusiveOpenOfAnExistingFileFailsAndKeepsItsData()
		{
			// Version 3 open flags: write 2, create 8, truncate 16, exclusive 32; 11 is
			// "file already exists".
			string path = Path.GetTempFileName();
			try
			{
				File.WriteAllText(path, "kept");
				OpenFileHandle handle = new OpenFileHandle(path, false);
				handle.SetBasePath(path);
				Assert.Equal(11, handle.Execute(0, 2 | 8 | 16 | 32, new SftpFileAttributes(), 3));
				Assert.Equal("kept", File.ReadAllText(path));
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}
