using System.IO;
using SharpCompress.Compressors.LZMA;

namespace Ixvazo {
	/// <summary>
	/// Raw LZMA decoder for 7z coders; SharpCompress does the decoding.
	/// </summary>
	internal sealed class LzmaDecodeEngine {
		private byte[] properties;

		/// <summary>
		/// Takes the 5-byte coder properties (lc/lp/pb byte and dictionary size).
		/// </summary>
		public void SetProperties(byte[] properties) {
			this.properties = properties;
		}

		/// <summary>
		/// Decodes input to output; an output size of -1 means the stream ends with an end marker.
		/// </summary>
		public void Decode(ByteStream2 input, ByteStream2 output, long inSize, long outSize, object progress) {
			Stream lzma = new LzmaStream(properties, input, inSize, outSize);
			lzma.CopyTo(output);
		}
	}
}
