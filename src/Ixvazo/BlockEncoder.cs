using System;

namespace Ixvazo {
	/// <summary>
	/// Feeds input bytes to a bzip2 compressor and forwards each produced chunk to the registered
	/// sink. Encode always returns 0, because output goes through WriteChunk rather than the output
	/// array.
	/// </summary>
	internal sealed class BlockEncoder : EncoderBase, IChunkCopier, IChunkSink {
		private Bzip2DeflateStream matchFinder;
		private IChunkSink sink;
		private int blockSize = 16;
		public BlockEncoder (int blockSize) {
			this.blockSize = blockSize;
			state = 0;
			bitBuffer = new BitBuffer2 ();
			Reset ();
		}

		public override int Encode (byte[] output, int offset, int length) {
			try {
				switch (state) {
				case 0:
				case 3:
					if (state == 0) {
						state = 3;
						// The compressor is created lazily on the first call. A non-positive
						// length falls back to a 4096 buffer.
						matchFinder = new Bzip2DeflateStream (null, blockSize, this, length > 0 ? length : 4096);
					}
					if (!IsInputConsumed()) {
						int value;
						while ((value = ReadByte()) != -1) {
							matchFinder.WriteByte (value);
						}
					}
					break;
				case 1:
					if (matchFinder == null) {
						matchFinder = new Bzip2DeflateStream (null, blockSize, this, length);
					}
					matchFinder.Close ();
					state = 2;
					break;
				}
				return 0;
			} catch (System.Exception) {
				// Every failure is reported under a single code, so the original exception is
				// lost.
				throw new PgpException (104, "Error encoding data.");
			}
		}

		public void CopyChunks (IChunkSink target) {
			sink = target;
		}

		/// <summary>
		/// Sink failures propagate to the caller, and those bytes do not count toward totalProcessed.
		/// </summary>
		public void WriteChunk (byte[] data, int offset, int count) {
			if (sink != null) {
				sink.WriteChunk (data, offset, count);
			}
			totalProcessed += count;
		}
	}
}
