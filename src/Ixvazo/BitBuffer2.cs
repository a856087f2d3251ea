/*
 * Packs bit fields least-significant-bit first into a growable byte array. WriteBits collects
 * values in bitAccum and moves two bytes into the array once 16 bits are held. FlushBits writes
 * out a partial accumulator, and Read drains the written range between readPos and writePos to a
 * caller. Once everything is drained, both positions return to zero so the array is reused from
 * its start.
 */
namespace Ixvazo {
	internal sealed class BitBuffer2 {
		public const int WindowSize = 33068;
		protected internal byte[] buffer;
		internal int readPos;
		internal int writePos;
		internal int bitAccum;
		internal int bitCount;
		internal int flushThreshold;

		public BitBuffer2 () {
			buffer = new byte[WindowSize];
			// This is 20 bytes below WindowSize, the same margin Grow keeps, so WriteBits doubles
			// the array before a two-byte spill can reach its end.
			flushThreshold = 33048;
		}

		public void Reset () {
			readPos = 0;
			writePos = 0;
			bitCount = 0;
		}

		public void Grow () {
			byte[] grown = new byte[buffer.Length * 2];
			SystemUtils.CopyElements (buffer, 0, grown, 0, buffer.Length);
			buffer = grown;
			flushThreshold = buffer.Length - 20;
		}

		public void FlushBits () {
			if (writePos == buffer.Length) {
				Grow ();
			}
			if (bitCount > 0) {
				buffer[writePos++] = (byte) bitAccum;
			}
			if (bitCount > 8) {
				buffer[writePos++] = (byte) (bitAccum >> 8);
			}
			bitAccum = 0;
			bitCount = 0;
		}

		public void WriteBits (int value, int count) {
			// The value is shifted above the bits already held. For example, with 3 bits held,
			// WriteBits(5, 3) ORs in 5 << 3 and bitCount becomes 6.
			bitAccum |= value << bitCount;
			bitCount += count;
			if (bitCount >= 16) {
				if (writePos > flushThreshold) {
					Grow ();
				}
				buffer[writePos++] = (byte) bitAccum;
				buffer[writePos++] = (byte) (bitAccum >> 8);
				bitAccum >>= 16;
				bitCount -= 16;
			}
		}

		public bool IsEmpty () {
			return writePos == 0;
		}

		public int Read (byte[] output, int offset, int count) {
			if (bitCount >= 8) {
				// Only one whole byte is spilled here. Fewer than 8 pending bits stay in the
				// accumulator and are not returned until FlushBits runs.
				buffer[writePos++] = (byte) bitAccum;
				bitAccum >>= 8;
				bitCount -= 8;
			}
			count = System.Math.Min (count, writePos - readPos);
			SystemUtils.CopyElements (buffer, readPos, output, offset, count);
			readPos += count;
			if (readPos == writePos) {
				readPos = writePos = 0;
			}
			return count;
		}
	}
}
