namespace Ixvazo
{

	/// <summary>
	/// Reversible x86 filter that rewrites the 32-bit operand after E8/E9 opcode bytes between
	/// relative and absolute form, so repeated call targets compress better.
	/// </summary>
	internal sealed class BcjX86Filter : IBufferStream
	{

		/// <summary>
		/// Stream offset of the next unfiltered byte; it advances only by the count Filter returns.
		/// </summary>
		internal int Position = 0;
		internal int PrevMask = 0;

		public void ResetBuffer()
		{
			this.PrevMask = 0;
		}

		/// <summary>
		/// May filter fewer than length bytes; the caller must keep the unfiltered tail and pass it
		/// again at the start of the next call.
		/// </summary>
		public int ReadBufferPart(byte[] buffer, int length, bool encoding)
		{
			int filtered = Filter(buffer, length, Position, this.PrevMask, encoding);
			Position += filtered;
			return filtered;
		}

		public byte[] ToBufferArray()
		{
			return new byte[0];
		}


		public void WriteBufferArray(byte[] properties)
		{
			// nothing to do
		}

		/// <summary>
		/// True when the byte is 0x00 or 0xFF, the top byte of a near displacement in either
		/// direction.
		/// </summary>
		private static bool Test86MSByte(int value)
		{
			value = value & 0xFF;
			return value == 0 || value == 0xFF;
		}

		/// <summary>
		/// Converts the x86 call and jump targets in the buffer. </summary>
		/// <param name="buffer"> the array to filter </param>
		/// <param name="length"> the number of bytes to filter </param>
		/// <param name="position"> the stream position of the buffer start </param>
		/// <param name="prevMask"> the state of the filter </param>
		/// <param name="encoding"> whether we are encoding or not </param>
		/// <returns>  the number of filtered bytes, may be less than {@code length} if the
		///          buffer is not big enough. </returns>
		private int Filter(byte[] buffer, int length, int position, int prevMask, bool encoding)
		{
			// Both tables are indexed by the 3-bit mask of recent E8/E9 bytes seen within the last
			// three positions.
			byte[] maskToAllowed = new byte[] {1, 1, 1, 0, 1, 0, 0, 0};
			byte[] maskToBitNumber = new byte[] {0, 1, 2, 2, 3, 3, 3, 3};
			int bufferPos = 0;
			int prevPos;
			int mask = prevMask & 7;
			// An opcode plus its 4-byte operand needs five bytes, so a shorter buffer is left
			// untouched.
			if (length < 5)
			{
				return 0;
			}
			// The target is relative to the end of the 5-byte instruction, hence the bias of 5.
			position += 5;
			prevPos = -1;
			while (true)
			{
				int index = bufferPos;
				// The scan stops 4 bytes early so the operand of a match always lies inside the
				// buffer.
				int end = length - 4;
				for (; index < end; index++)
				{
					if ((buffer[index] & 0xFE) == 0xE8)
					{
						break;
					}
				}
				bufferPos = index;
				if (index >= end)
				{
					break;
				}
				// Distance from the previous opcode; a distance above 3 means the earlier operand
				// cannot overlap this one.
				prevPos = bufferPos - prevPos;
				if (prevPos > 3)
				{
					mask = 0;
				}
				else
				{
					mask = (mask << (prevPos - 1)) & 7;
					if (mask != 0)
					{
						byte value = buffer[index + 4 - maskToBitNumber[mask]];
						if (maskToAllowed[mask] == 0 || Test86MSByte(value))
						{
							prevPos = bufferPos;
							mask = ((mask << 1) & 7) | 1;
							bufferPos++;
							continue;
						}
					}
				}
				prevPos = bufferPos;
				if (Test86MSByte(buffer[index + 4]))
				{
					// Little-endian operand read; the long mask keeps bit 31 from sign-extending
					// before the int cast.
					int src = (int)((buffer[index + 4] << 24) & 0xFF000000L | (buffer[index + 3] << 16) & 0x00FF0000 | (buffer[index + 2] << 8) & 0x0000FF00 | (buffer[index + 1]) & 0x000000FF);
					int dest;
					while (true)
					{
						if (encoding)
						{
							// Example: at stream offset 100 with src 0x20, encoding stores 100 + 5
							// + 0x20 = 0x89.
							dest = position + bufferPos + src;
						}
						else
						{
							dest = src - (position + bufferPos);
						}
						if (mask == 0)
						{
							break;
						}
						int shift = maskToBitNumber[mask] * 8;
						if (!Test86MSByte((dest >> (24 - shift)) & 0xFF))
						{
							break;
						}
						// Repeats the conversion while the overlapping byte would still look like
						// a displacement, so decoding takes the same path.
						src = dest ^ ((1 << (32 - shift)) - 1);
					}
					// The top byte is written as 0x00 or 0xFF from bit 24 alone, which keeps the
					// operand's sign form.
					buffer[index + 4] = (byte)(~(((dest >> 24) & 1) - 1) & 0xFF);
					buffer[index + 3] = (byte)(dest >> 16);
					buffer[index + 2] = (byte)(dest >> 8);
					buffer[index + 1] = (byte)(dest);
					bufferPos += 5;
				}
				else
				{
					mask = ((mask << 1) & 7) | 1;
					bufferPos++;
				}
			}
			prevPos = bufferPos - prevPos;
			// Keeps the mask for the next call so overlap across the buffer boundary is judged the
			// same way.
			this.PrevMask = prevPos > 3 ? 0 : (mask << (prevPos - 1)) & 7;
			return bufferPos;
		}
	}

}
