/*
 * Reads bit fields least-significant-bit first from a byte range given to SetInput, holding them
 * in an int buffer that refills two bytes at a time. Callers peek, then drop what they used, and
 * ReadBits does both. SetInput and CopyStoredBytes each move one byte into the bit buffer when an
 * odd count of array bytes would otherwise remain, so refills mostly take byte pairs. AlignToByte
 * and CopyStoredBytes let byte-aligned stored data skip the bit buffer.
 */
namespace Ixvazo
{

	internal sealed class BitReader
	{
		/// <summary>
		/// Returns the low count bits without consuming them, or -1 when input cannot supply them.
		/// Bytes already loaded stay buffered after a failed peek. Example: with 3 bits buffered
		/// and count 9, two bytes are loaded, giving 19 bits, and the low 9 are returned.
		/// </summary>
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
					// With only one byte left, the peek fails without loading it if that byte
					// would still leave too few bits.
					if (this.bitCount + 8 < count)
					{
						return -1;
					}
					this.bitBuffer |= ((int)this.buffer[this.start++] & 255) << this.bitCount;
					this.bitCount += 8;
				}
				else
				{
					this.bitBuffer |= ((int)this.buffer[this.start++] & 255 | ((int)this.buffer[this.start++] & 255) << 8) << this.bitCount;
					this.bitCount += 16;
				}
			}
			// The mask keeps count bits, e.g. count 5 gives mask 31.
			return this.bitBuffer & (1 << count) - 1;
		}
		
		public void DropBits(int count)
		{
			this.bitBuffer >>= count;
			this.bitCount -= count;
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
		
		/// <summary>
		/// Behaves the same as ReadBits: -1 on short input, with nothing consumed.
		/// </summary>
		public int ReadBitsSafe(int count)
		{
			int value = this.PeekBits(count);
			if (value != -1)
			{
				this.DropBits(count);
			}
			return value;
		}
		
		public int BitsBuffered()
		{
			return this.bitCount;
		}
		
		public int BytesRemaining()
		{
			// Unread array bytes plus whole bytes still held in the bit buffer.
			return this.end - this.start + (this.bitCount >> 3);
		}
		
		public void AlignToByte()
		{
			// Drops the partial byte so the count becomes a multiple of 8, e.g. 13 buffered bits
			// shift out 5 and leave 8.
			this.bitBuffer >>= (this.bitCount & 7);
			this.bitCount &= 65528;
		}
		
		public bool IsEndOfInput()
		{
			return this.start == this.end;
		}
		
		/// <summary>
		/// Copies up to length bytes: first whole bytes from the bit buffer, which relies on
		/// AlignToByte having run, then straight from the array. Returns fewer than length when
		/// input runs short.
		/// </summary>
		public int CopyStoredBytes(byte[] output, int offset, int length)
		{
			int copied = 0;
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
			SystemUtils.CopyElements(this.buffer, this.start, output, offset, length);
			this.start += length;
			// If an odd number of array bytes remains, one is pulled into the bit buffer.
			if ((this.start - this.end & 1) != 0)
			{
				this.bitBuffer = ((int)this.buffer[this.start++] & 255);
				this.bitCount = 8;
			}
			return copied + length;
		}
		
		public BitReader()
		{
		}
		
		public void Reset()
		{
			this.start = 0;
			this.end = 0;
			this.bitCount = 0;
			this.bitBuffer = 0;
		}
		
		public void SetInput(byte[] input, int offset, int length)
		{
			// Unread bytes from the previous input are placed ahead of the new bytes in a fresh
			// array, so nothing is lost across calls.
			if (this.start < this.end)
			{
				byte[] combined = new byte[length + this.end - this.start];
				SystemUtils.CopyElements(this.buffer, this.start, combined, 0, this.end - this.start);
				SystemUtils.CopyElements(input, offset, combined, this.end - this.start, length);
				offset = 0;
				length = combined.Length;
				input = combined;
			}
			int limit = offset + length;
			if (offset < 0 || limit > input.Length || offset > limit)
			{
				throw new PgpException(199, "Argument out of range");
			}
			// An odd byte count moves the first byte into the bit buffer, leaving an even number
			// in the array.
			if ((length & 1) != 0)
			{
				this.bitBuffer |= ((int)input[offset++] & 255) << this.bitCount;
				this.bitCount += 8;
			}
			this.buffer = input;
			this.start = offset;
			this.end = limit;
		}
		
		private byte[] buffer;
		
		private int start;
		
		private int end;
		
		private int bitBuffer;
		
		private int bitCount;
	
		// The names the inflater calls these by.
		public int F(int count) { return ReadBits(count); }
		public void F() { AlignToByte(); }
		public int w(int count) { return PeekBits(count); }
		public int w(byte[] output, int offset, int length) { return CopyStoredBytes(output, offset, length); }
		public void X(int count) { DropBits(count); }
		public int X() { return BytesRemaining(); }
		public void X(byte[] input, int offset, int length) { SetInput(input, offset, length); }
		public bool B() { return IsEndOfInput(); }
	}
}
