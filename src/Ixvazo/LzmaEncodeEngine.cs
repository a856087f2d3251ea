using System.IO;
using SharpCompress.Compressors.LZMA;

namespace Ixvazo {
	/// <summary>
	/// Raw LZMA encoder for 7z coders (no end marker, as the sizes are stored by 7z); SharpCompress
	/// does the encoding.
	/// </summary>
	internal sealed class LzmaEncodeEngine {
		private int dictionarySize = 1 << 22;
		private int fastBytes = 32;
		private byte[] properties;

		/// <summary>
		/// Name sets the dictionary size and Usage the number of fast bytes.
		/// </summary>
		public void SetCoderProperties(ItemKind[] kinds, object[] values) {
			for (int i = 0; i < kinds.Length; i++) {
				if (kinds[i] == ItemKind.Name) {
					dictionarySize = (int)values[i];
				} else if (kinds[i] == ItemKind.Usage) {
					fastBytes = (int)values[i];
				}
			}
		}

		public void Encode(ByteStream2 input, ByteStream2 output, long inSize, long outSize, object progress) {
			LzmaStream lzma = new LzmaStream(new LzmaEncoderProperties(false, dictionarySize, fastBytes), false, output);
			((Stream)input).CopyTo(lzma);
			properties = lzma.Properties;
			lzma.Dispose();
		}

		/// <summary>
		/// Writes the 5 properties bytes the decoder needs.
		/// </summary>
		public void WriteCoderProperties(ByteStream2 output) {
			output.Write(properties);
		}
	}
}
