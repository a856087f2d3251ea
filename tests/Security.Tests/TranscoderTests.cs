using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class TranscoderTests
	{
		[Fact]
		public void Base32FollowsTheRfc4648VectorBothWays()
		{
			using (Transcoder transcoder = new Transcoder())
			{
				transcoder.SetCodingIndex(Transcoder.Base32);
				// Flush encodes the plain bytes, Reset decodes the encoded ones.
				transcoder.WriteBytes(Encoding.ASCII.GetBytes("foobar"));
				transcoder.Flush();
				Assert.Equal("MZXW6YTBOI======", Encoding.ASCII.GetString(transcoder.GetEncodedBytes()));

				transcoder.WriteBytes(new byte[0]);
				transcoder.WriteRawText("MZXW6YTBOI======");
				transcoder.Reset();
				Assert.Equal("foobar", Encoding.ASCII.GetString(transcoder.GetOutputBytes()));
			}
		}
	}
}
