using System;
using System.IO;
using SharpCompress.Compressors.PPMd;

namespace Ixvazo {
	/// <summary>
	/// PPMd variant I revision 1 (zip method 98), coded by SharpCompress. The properties are the
	/// same two header bytes the zip stream carries. The encoder codes whatever input it is handed
	/// and the end marker when finished; the decoder gathers the coded bytes until all have come
	/// in, then decodes into the window as space allows.
	/// </summary>
	internal sealed class PpmdModel {
		private readonly PpmdProperties properties;
		private readonly byte[] buffer = new byte[4096];
		private long inputLength;
		private bool inputEnded;
		private MemoryStream coded;
		private PpmdStream stream;

		public PpmdModel(int order, int memorySize) {
			int header = (order - 1) | ((memorySize - 1) << 4);
			properties = new PpmdProperties(new byte[] { (byte)header, (byte)(header >> 8) });
		}

		/// <summary>
		/// Readies the model; the decoder passes the count of coded bytes after the header, 0 or
		/// less when unknown. SharpCompress allocates the model memory when coding starts.
		/// </summary>
		public bool Initialize(long inputLength) {
			this.inputLength = inputLength;
			coded = new MemoryStream();
			return true;
		}

		/// <summary>
		/// Encodes the pending input of the encoder, or with an encoder without source ends the
		/// stream and returns 1. Coded bytes go to output.
		/// </summary>
		public int Encode(RangeEncoder encoder, BitBuffer2 output) {
			if (stream == null) {
				stream = new PpmdStream(properties, coded, true);
			}
			int result = 0;
			EncoderBase source = encoder.source;
			if (source != null) {
				stream.Write(source.inputData, source.inputOffset, source.inputEnd - source.inputOffset);
				source.inputOffset = source.inputEnd;
			} else {
				stream.Dispose();
				result = 1;
			}
			foreach (byte b in coded.ToArray()) {
				output.WriteBits(b, 8);
			}
			if (result == 1) {
				output.FlushBits();
			} else {
				coded.SetLength(0);
			}
			return result;
		}

		/// <summary>
		/// Marks the end of the coded input.
		/// </summary>
		public void EndInput(int value) {
			inputEnded = true;
		}

		/// <summary>
		/// Returns 0 while waiting for input, 2 when the window is full and 1 at the end.
		/// </summary>
		public int Decode(BitReader input, OutputWindow window) {
			if (stream == null) {
				int available = input.BytesRemaining();
				if (available > 0) {
					byte[] bytes = new byte[available];
					input.AlignToByte();
					input.CopyStoredBytes(bytes, 0, available);
					coded.Write(bytes, 0, available);
				}
				if (!inputEnded && (inputLength <= 0 || coded.Length < inputLength)) {
					return 0;
				}
				coded.Position = 0;
				stream = new PpmdStream(properties, coded, false);
			}
			for (int free = window.FreeSpace(); free > 0; free = window.FreeSpace()) {
				int read = stream.Read(buffer, 0, Math.Min(free, buffer.Length));
				if (read <= 0) {
					return 1;
				}
				for (int i = 0; i < read; i++) {
					window.WriteByte(buffer[i]);
				}
			}
			return 2;
		}

		internal sealed class RangeEncoder {
			internal readonly EncoderBase source;

			public RangeEncoder() {
			}

			public RangeEncoder(EncoderBase source) {
				this.source = source;
			}
		}
	}
}
