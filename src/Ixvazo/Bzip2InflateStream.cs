/*
 * A decoding stream for bzip2 data that registers itself with its Bzip2Options codec at
 * construction and exposes the protected buffer refill as TryFill.
 */
using System.IO;

namespace Ixvazo
{

	internal sealed class Bzip2InflateStream : DecodingStream2
	{
		public Bzip2InflateStream(ByteStream2 source, Bzip2Options decoder, int bufferSize, int expectedCrc, bool checkCrc) : base(source, decoder, bufferSize, expectedCrc, checkCrc)
		{
			decoder.SetWindow(this);
		}

		public void TryFill()
		{
			this.FillBuffer();
		}
	}
}
