using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace Ixvazo {
	/// <summary>
	/// Writes LZMA2 chunks. Each 64 KiB of input becomes one chunk that resets the dictionary and
	/// is coded by a fresh SharpCompress LZMA encoder, or is stored when that does not shrink it.
	/// </summary>
	internal sealed class LzmaEncoderStream {
		private const int ChunkSize = 65536;
		private readonly Stream output;
		private readonly EncoderSettings options;
		private readonly byte[] chunk = new byte[ChunkSize];
		private int chunkLength;

		public LzmaEncoderStream(Stream output, EncoderSettings options) {
			this.output = output;
			this.options = options;
		}

		public void Write(byte[] buffer, int offset, int count) {
			while (count > 0) {
				int take = Math.Min(count, ChunkSize - chunkLength);
				Buffer.BlockCopy(buffer, offset, chunk, chunkLength, take);
				chunkLength += take;
				offset += take;
				count -= take;
				if (chunkLength == ChunkSize) {
					WriteChunk();
				}
			}
		}

		/// <summary>
		/// Writes the last chunk and the end marker byte 0.
		/// </summary>
		public void Finish() {
			if (chunkLength > 0) {
				WriteChunk();
			}
			output.WriteByte(0);
			output.Flush();
		}

		private void WriteChunk() {
			int u = chunkLength - 1;
			byte[] packed = null;
			if (options.GetMode() != 0) {
				MemoryStream ms = new MemoryStream();
				LzmaStream lzma = new LzmaStream(new LzmaEncoderProperties(false, Math.Max(options.GetDictionarySize(), 4096)), false, ms);
				lzma.Write(chunk, 0, chunkLength);
				byte[] props = lzma.Properties;
				lzma.Dispose();
				if (ms.Length < chunkLength) {
					packed = ms.ToArray();
					// Control: LZMA, dictionary and state reset with new properties, then the high
					// bits of the unpacked size, both sizes less one, and the lc/lp/pb byte.
					output.WriteByte((byte)(0xE0 | (u >> 16)));
					output.WriteByte((byte)(u >> 8));
					output.WriteByte((byte)u);
					output.WriteByte((byte)((packed.Length - 1) >> 8));
					output.WriteByte((byte)(packed.Length - 1));
					output.WriteByte(props[0]);
					output.Write(packed, 0, packed.Length);
				}
			}
			if (packed == null) {
				// Stored chunk that resets the dictionary.
				output.WriteByte(1);
				output.WriteByte((byte)(u >> 8));
				output.WriteByte((byte)u);
				output.Write(chunk, 0, chunkLength);
			}
			chunkLength = 0;
		}
	}
}
