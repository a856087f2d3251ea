/*
 * Reads a byte array as a little-endian bit stream for the decoders. Bytes are pulled into an int
 * bit buffer, low bits first, at most two at a time. Callers peek at a number of bits and drop
 * them once a code has matched. SetInput appends new data and keeps any unread bytes. After
 * SkipToByteBoundary aligns the stream, CopyBytes lets stored bytes bypass the bit buffer.
 */
namespace talvoria
{
	internal sealed class BitInput
	{
		private byte[] buffer;

		private int start;

		private int end;

		private int bitBuffer;

		private int bitCount;

		public int PeekBits(int count)
		{
			if (this.bitCount < count)
			{
				if (this.start == this.end)
				{
					return -1;
				}
				if (this.start == this.end - 1)
				{
					if (this.bitCount + 8 < count)
					{
						return -1;
					}
					this.bitBuffer |= (int)((this.buffer[this.start++] & 255) << this.bitCount);
					this.bitCount += 8;
				}
				else
				{
					this.bitBuffer |= (this.buffer[this.start++] & 255 | (this.buffer[this.start++] & 255) << 8) << this.bitCount;
					this.bitCount += 16;
				}
			}
			return this.bitBuffer & (1 << count) - 1;
		}

		public void DropBits(int count)
		{
			this.bitBuffer >>= count;
			this.bitCount -= count;
		}

		public int GetBits(int count)
		{
			int value = this.PeekBits(count);
			if (value != -1)
			{
				this.DropBits(count);
			}
			return value;
		}

		public int ReadBits(int count)
		{
			int value = this.PeekBits(count);
			if (value != -1)
			{
				this.DropBits(count);
			}
			return value;
		}

		public int AvailableBits()
		{
			return this.bitCount;
		}

		public int AvailableBytes()
		{
			// Whole bytes still sitting in the bit buffer count as well as unread array bytes.
			return this.end - this.start + (this.bitCount >> 3);
		}

		public void SkipToByteBoundary()
		{
			// Discards the 0 to 7 bits left over from a partly used byte, so the bit count becomes
			// a multiple of 8.
			this.bitBuffer >>= (this.bitCount & 7);
			this.bitCount &= -8;
		}

		public bool IsInputEmpty()
		{
			return this.start == this.end;
		}

		public int CopyBytes(byte[] output, int offset, int length)
		{
			int copied = 0;
			// Whole bytes already in the bit buffer come out first, lowest byte first.
			while (this.bitCount > 0 && length > 0)
			{
				output[offset++] = (byte)this.bitBuffer;
				this.bitBuffer >>= 8;
				this.bitCount -= 8;
				length--;
				copied++;
			}
			if (length == 0)
			{
				return copied;
			}
			int available = this.end - this.start;
			if (length > available)
			{
				length = available;
			}
			RBH.Y(this.buffer, this.start, output, offset, length);
			this.start += length;
			// Keeps the number of unread array bytes even, as SetInput does, by moving one odd
			// byte into the bit buffer.
			if ((this.start - this.end & 1) != 0)
			{
				int value = this.buffer[this.start++];
				this.bitBuffer = (int)(value & 255);
				this.bitCount = 8;
			}
			return copied + length;
		}

		public BitInput()
		{
		}

		public void Reset()
		{
			this.start = 0;
			this.end = 0;
			this.bitCount = 0;
			this.bitBuffer = 0;
		}

		public void SetInput(byte[] data, int offset, int length)
		{
			// Unread bytes from the previous input are kept by placing them ahead of the new data
			// in a fresh array.
			if (this.start < this.end)
			{
				byte[] combined = new byte[length + this.end - this.start];
				RBH.Y(this.buffer, this.start, combined, 0, this.end - this.start);
				RBH.Y(data, offset, combined, this.end - this.start, length);
				offset = 0;
				length = combined.Length;
				data = combined;
			}
			int limit = offset + length;
			if (offset < 0 || limit > data.Length || offset > limit)
			{
				throw new RBi(199, "Argument out of range");
			}
			// An odd length moves its first byte into the bit buffer, so an even number of bytes
			// stays in the array.
			if ((length & 1) != 0)
			{
				this.bitBuffer |= (int)((data[offset++] & 255) << this.bitCount);
				this.bitCount += 8;
			}
			this.buffer = data;
			this.start = offset;
			this.end = limit;
		}
	}
}
