using System.IO;
using SharpCompress.Compressors.LZMA;

namespace Ixvazo {
	/// <summary>
	/// LZMA2 chunk stream decoder; SharpCompress does the decoding.
	/// </summary>
	internal sealed class Lzma2InputStream {
		private readonly Stream lzma;

		public Lzma2InputStream(ByteStream2 input, int dictionarySize) {
			// LZMA2 takes the one-byte dictionary property, the distance slot of size - 1 less 23.
			byte[] properties = new byte[] { (byte)(BitMath.GetDistanceSlot(dictionarySize - 1) - 23) };
			lzma = new LzmaStream(properties, input, -1, -1, null, true);
		}

		/// <summary>
		/// Returns 0 at the end of the stream.
		/// </summary>
		public int Read(byte[] buffer, int offset, int count) {
			return lzma.Read(buffer, offset, count);
		}
	}
}
