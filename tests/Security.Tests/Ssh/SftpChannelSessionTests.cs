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
	}
}
