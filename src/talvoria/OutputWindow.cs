/*
 * Circular byte buffer of decoded output. Write, Repeat and CopyStored append at end, and
 * CopyOutput removes the oldest filled bytes. size must be a power of two so that mask wraps
 * positions. filled counts the bytes not yet taken out.
 */
namespace talvoria
{
	internal sealed class OutputWindow
	{
		private int size;

		private int mask;

		private byte[] window;

		private int filled;

		private int end;

		public OutputWindow(int size)
		{
			this.size = size;
			this.mask = size - 1;
			this.window = new byte[size];
		}

		public void Write(int value)
		{
			this.filled++;
			this.window[this.end++] = (byte)value;
			this.end &= this.mask;
		}

		private void SlowRepeat(int start, int length, int distance)
		{
			for (int i = 0; i < length; i++)
			{
				this.window[this.end++] = this.window[start++];
				this.end &= this.mask;
				start &= this.mask;
			}
		}

		public void Repeat(int length, int distance)
		{
			this.filled += length;
			// Back-references are resolved against the whole window, so distance may reach over
			// bytes already handed out.
			int start = this.end - distance & this.mask;
			int limit = this.size - length;
			// If the source or destination range would pass the end of the array, bytes are copied
			// one at a time with wrapping.
			if (start > limit || this.end >= limit)
			{
				this.SlowRepeat(start, length, distance);
				return;
			}
			// Non-overlapping copies go in one block. Overlapping ones copy forward byte by byte
			// to repeat the pattern; e.g. distance 1 and length 4 repeat one byte four times.
			if (length <= distance)
			{
				RBH.Y(this.window, start, this.window, this.end, length);
				this.end += length;
				return;
			}
			for (int i = 0; i < length; i++)
			{
				this.window[this.end++] = this.window[start++];
			}
		}

		public int CopyStored(BitInput input, int length)
		{
			// The copy is capped by free space and by the input bytes available.
			if (this.size - this.filled < length)
			{
				length = this.size - this.filled;
			}
			if (input.AvailableBytes() < length)
			{
				length = input.AvailableBytes();
			}
			int tailLength = this.size - this.end;
			int copied;
			// The copy is split at the array end; the second part is copied only if the first was
			// copied in full.
			if (length > tailLength)
			{
				copied = input.CopyBytes(this.window, this.end, tailLength);
				if (copied == tailLength)
				{
					copied += input.CopyBytes(this.window, 0, length - tailLength);
				}
			}
			else
			{
				copied = input.CopyBytes(this.window, this.end, length);
			}
			this.end = (this.end + copied & this.mask);
			this.filled += copied;
			return copied;
		}

		public int GetFreeSpace()
		{
			return this.size - this.filled;
		}

		public int GetAvailable()
		{
			return this.filled;
		}

		public int CopyOutput(byte[] output, int offset, int length)
		{
			int copyEnd = this.end;
			if (length > this.filled)
			{
				length = this.filled;
			}
			else
			{
				// When only part is taken, copyEnd marks where the oldest length bytes end; e.g.
				// size 8, end 6, filled 5, length 3 gives copyEnd = 4.
				copyEnd = this.end - this.filled + length & this.mask;
			}
			int result = length;
			// A positive tail means the range wraps, so the bytes at the array's end go out first.
			int tailLength = length - copyEnd;
			if (tailLength > 0)
			{
				RBH.Y(this.window, this.size - tailLength, output, offset, tailLength);
				offset += tailLength;
				length = copyEnd;
			}
			RBH.Y(this.window, copyEnd - length, output, offset, length);
			this.filled -= result;
			if (this.filled < 0)
			{
				throw new RBi(199, "window not filled");
			}
			return result;
		}
	}
}
