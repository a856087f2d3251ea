/*
 * A power-of-two circular buffer, since indexes wrap with size - 1. Decoders write literals,
 * back-reference copies and stored bytes into it, and CopyOut drains the oldest unread bytes.
 * filled counts bytes written but not yet copied out, and writePos is the next write index, so
 * unread data starts at writePos - filled.
 */
namespace Ixvazo
{

	internal sealed class OutputWindow
	{
		public OutputWindow(int size)
		{
			this.mask = size - 1;
			this.size = size;
			this.buffer = new byte[size];
		}
		
		/// <summary>
		/// Does not check free space, so callers such as Bzip2Options keep within FreeSpace.
		/// </summary>
		public void WriteByte(int value)
		{
			this.filled++;
			this.buffer[this.writePos++] = (byte)value;
			this.writePos &= this.mask;
		}
		
		private void CopyWrapped(int source, int length, int distance)
		{
			for (int i = 0; i < length; i++)
			{
				this.buffer[this.writePos++] = this.buffer[source++];
				this.writePos &= this.mask;
				source &= this.mask;
			}
		}
		
		public void CopyMatch(int length, int distance)
		{
			this.filled += length;
			// E.g. size 32768, writePos 10 and distance 20 give source 32758, which takes the
			// wrapping copy.
			int source = this.writePos - distance & this.mask;
			int limit = this.size - length;
			// The fast paths apply only when neither source nor destination can pass the buffer
			// end.
			if (source > limit || this.writePos >= limit)
			{
				this.CopyWrapped(source, length, distance);
				return;
			}
			// Overlapping copies go byte by byte so a short distance repeats its pattern, e.g.
			// distance 1 and length 5 write one byte five times.
			if (length <= distance)
			{
				SystemUtils.CopyElements(this.buffer, source, this.buffer, this.writePos, length);
				this.writePos += length;
				return;
			}
			for (int i = 0; i < length; i++)
			{
				this.buffer[this.writePos++] = this.buffer[source++];
			}
		}
		
		/// <summary>
		/// Copies stored bytes, capped by free space and by input left, splitting at the buffer
		/// end. The second part is copied only if the first one arrived in full.
		/// </summary>
		public int FillFromInput(BitReader input, int length)
		{
			if (this.size - this.filled < length)
			{
				length = this.size - this.filled;
			}
			if (input.BytesRemaining() < length)
			{
				length = input.BytesRemaining();
			}
			int tail = this.size - this.writePos;
			int copied;
			if (length > tail)
			{
				copied = input.CopyStoredBytes(this.buffer, this.writePos, tail);
				if (copied == tail)
				{
					copied += input.CopyStoredBytes(this.buffer, 0, length - tail);
				}
			}
			else
			{
				copied = input.CopyStoredBytes(this.buffer, this.writePos, length);
			}
			this.writePos = (this.writePos + copied & this.mask);
			this.filled += copied;
			return copied;
		}
		
		public int FreeSpace()
		{
			return this.size - this.filled;
		}
		
		public int FilledCount()
		{
			return this.filled;
		}
		
		public int CopyOut(byte[] output, int offset, int length)
		{
			int copyEnd = this.writePos;
			if (length > this.filled)
			{
				length = this.filled;
			}
			else
			{
				// copyEnd is the index just past the last byte to copy. E.g. size 8, writePos 2,
				// filled 5 and length 3 give copyEnd 0, so tailLength 3 copies indexes 5 to 7.
				copyEnd = this.writePos - this.filled + length & this.mask;
			}
			int result = length;
			// A positive tailLength means the span wraps, so the part at the buffer end is copied
			// first.
			int tailLength = length - copyEnd;
			if (tailLength > 0)
			{
				SystemUtils.CopyElements(this.buffer, this.size - tailLength, output, offset, tailLength);
				offset += tailLength;
				length = copyEnd;
			}
			SystemUtils.CopyElements(this.buffer, copyEnd - length, output, offset, length);
			this.filled -= result;
			if (this.filled < 0)
			{
				throw new PgpException(199, "window not filled");
			}
			return result;
		}
		
		private int size;
		
		private int mask;
		
		private byte[] buffer;
		
		private int filled;
		
		private int writePos;
	
		// The names the inflater calls these by.
		public void D(int value) { WriteByte(value); }
		public void r(int length, int distance) { CopyMatch(length, distance); }
		public int r() { return FreeSpace(); }
		public int K() { return FilledCount(); }
		public int K(BitReader input, int length) { return FillFromInput(input, length); }
		public int a(byte[] output, int offset, int length) { return CopyOut(output, offset, length); }
	}
}
