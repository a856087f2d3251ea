/*
 * Holds what every encoder shares: an input range set by SetInput and consumed by ReadByte, a
 * BitBuffer2 collecting output, a state value and a processed-byte count. StartEncoding sets state
 * 1 and FinishEncoding sets state 3; subclasses' Encode reacts to these. IsInputConsumed,
 * IsFlushed and IsIdle each combine a condition with an empty bit buffer to tell a driver when to
 * stop calling Encode.
 */
namespace Ixvazo {
	internal abstract class EncoderBase {
		internal const int StateIdle = 0;
		internal const int StateStarted = 1;
		internal const int StateFinishing = 2;
		internal const int StateFinished = 3;
		internal const int BufferSize = 65535;
		internal const int FirstLengthCode = 257;
		public const int ChunkSize = 1000;
		internal byte[] scratchBuffer;
		internal int phase;
		internal int isReady;
		internal byte[] inputData;
		internal int inputOffset;
		internal int inputEnd;
		internal long totalProcessed;
		internal BitBuffer2 bitBuffer;
		internal int state;
		internal static short Unset = -1;
		public abstract int Encode (byte[] output, int offset, int length);

		public virtual void Reset () {
			state = 0;
			totalProcessed = 0L;
			bitBuffer.Reset ();
			phase = 1;
			isReady = 1;
		}

		public long GetTotalProcessed () {
			return totalProcessed;
		}

		public bool IsInputConsumed () {
			return inputOffset == inputEnd && bitBuffer.IsEmpty ();
		}

		public bool IsFlushed () {
			return state == 2 && bitBuffer.IsEmpty ();
		}

		public bool IsIdle () {
			return state == 0 && bitBuffer.IsEmpty ();
		}

		public int CopyOutput (byte[] output, int offset, int length) {
			int count = bitBuffer.Read (output, offset, length);
			totalProcessed += count;
			return count;
		}

		/// <summary>
		/// When bits are pending, this writes three zero bits, pads to a byte, then 0 and 65535 as
		/// 16-bit values, which is an empty stored deflate block that byte-aligns the output.
		/// Unlike CopyOutput, it does not add to totalProcessed.
		/// </summary>
		public int FlushOutput (byte[] output, int offset, int length) {
			if (bitBuffer.bitCount > 0) {
				bitBuffer.WriteBits (0, 3);
				bitBuffer.FlushBits ();
				bitBuffer.WriteBits (0, 16);
				bitBuffer.WriteBits (65535, 16);
			}
			return bitBuffer.Read (output, offset, length);
		}

		public void SetInput (byte[] data) {
			SetInput (data, 0, data.Length);
		}

		public void SetInput (byte[] data, int offset, int length) {
			inputData = data;
			inputOffset = offset;
			inputEnd = offset + length;
		}

		public void StartEncoding () {
			state = 1;
		}

		public void FinishEncoding () {
			state = 3;
		}

		internal int ReadByte () {
			if (inputOffset < inputEnd) {
				// Masking with 255 yields 0–255, so -1 stays distinct as the end-of-input value.
				return inputData[inputOffset++] & 255;
			}
			return -1;
		}
	}
}
