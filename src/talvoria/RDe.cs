/*
 * Encodes (h) and decodes (e) the Unix compress LZW format, reporting each output chunk to an
 * optional RAs with a percentage of total. Codes start at 9 bits and grow to at most 16. In block
 * mode, code 256 clears the table. hashKeys and hashCodes are static and shared by all calls, and
 * h refills hashKeys with -1 at the start of each call.
 */
namespace talvoria
{
	internal sealed class RDe
	{
		
		private static int[] hashKeys = new int[69019]; 
		private static int[] hashCodes = new int[69019];
		private const int FirstFreeCode = 257;
		private const int HashSize = 69019;
		private const int MaxBits = 16;

		public static void h(RCD input, 
			RCD output, 
			RAs progress, 
			long total)
		{
			// Writes magic bytes 0x1f 0x9d and flag byte 144, which e reads as block mode (0x80)
			// with a 16-bit limit (low five bits).
			output.PC(31);
			output.PC(157);
			output.PC(144);
			
			for(int i=0;i<HashSize;i++)
				hashKeys[i] = -1;
		
		
			int bits = 9;
			int maxCode = 1<<bits;
			int nextCode = FirstFreeCode;
			bool tableFull = false;
			long bytesRead = 0;
			long shifted = 0;
			long bitBuffer = 0;
			int bitCount = 0;
			int prefix = 0;
			int next;
		
			while((next = input.tm()) != -1)
			{
				short current = (short) (next & 0xff);
				bytesRead++;
			
				if(bytesRead <= 1)
					prefix = (int) current;
				else
				{
					// Widens the code size once nextCode passes maxCode. At 16 bits maxCode
					// becomes 65535, and after that the table counts as full and no codes are
					// added.
					if(!tableFull && nextCode > maxCode)
					{
						if(bits < MaxBits)
						{
							if(++bits >= MaxBits)
								maxCode = (1 << bits) - 1;
							else
								maxCode = 1 << bits;
						}else
							tableFull = true;
					}
				
					// Both prefix and current<<8 are below 65536, so their XOR fits in HashSize,
					// and key packs the pair without loss.
					int index = ((int)current << 8) ^ prefix;
					int key = (((int)current << MaxBits) | prefix);
					int entry = hashKeys[index];
					if(entry != -1 && entry != key)
					{
						// On a collision, stepping back by HashSize - index - 1 with wrap-around
						// moves forward index + 1 slots each time: from 100, probes go to 201 and
						// then 302.
						int step = HashSize - index - 1;
						int probe;
						do{
							if((index = index - step) < 0)
								index = index + HashSize;
						
							probe = hashKeys[index];
							entry = probe;
						}while ( (entry = probe) != key && entry != -1);
					}

					// A miss emits the prefix code, records the new string as nextCode while there
					// is room, and starts a new prefix from the byte; a hit extends the prefix to
					// the stored code.
					if(entry == -1)
					{
						shifted = ((long) prefix) << bitCount;
						bitBuffer |= shifted;
						bitCount += bits;
						// Bits are packed low first and written as 4-byte little-endian words once
						// more than 32 are pending.
						if(bitCount > 32)
						{
							byte[] word = toBytes(bitBuffer);
							if(progress != null)
							{
								int percent = 0;
								if(total!=0)
									percent = (int) ((100 * bytesRead) / total);
								progress.CP(word, "",bytesRead,percent);
							}
							output.EN(word, 0, word.Length);

							bitBuffer >>= 32;
							bitCount -= 32;	
						}
						if(!tableFull)
						{
							hashKeys[index] = key;
							hashCodes[index] = nextCode++;
						}
						prefix = current;
					}else
						prefix = hashCodes[index];
				}
			}
			if(bytesRead > 0)
			{

				shifted = ((long) prefix) << bitCount;
				bitBuffer |= shifted;
				bitCount += bits;
				if(bitCount > 32){
					byte[] word = toBytes(bitBuffer);
					if(progress != null)
					{
						int percent = 0;
						if(total!=0)
							percent = (int) ((100 * bytesRead) / total);
						progress.CP(word, "",bytesRead,percent);
					}
					output.EN(word, 0, word.Length);
					bitBuffer >>= 32;
					bitCount -= 32;
				}
				for(int i = 0;(bitCount > 0) && (i < 4 );bitCount -= 8,i++)
				{
					byte last = (byte) (bitBuffer & 0xff);
					if(progress != null)
					{
						int percent = 0;
						if(total!=0)
							percent = (int) ((100 * bytesRead) / total);
						progress.CP((new byte[]{last}), "",bytesRead,percent);
					}
					output.PC(last);
					bitBuffer >>= 8;
				}
			}
		}
		
		
		private static byte[] toBytes(long value)
		{
			byte[] result = new byte[4];
			for(int i=0;i < 4;i++)
			{
				byte current = (byte) (value & 0xff);
				result[i] = current;
				value >>= 8;
			}
			return result;
		}
		
		
		public static void e(
			RCD input,
			RCD output,
			RAs progress, long total)
		{
			long position = 1;
			
			int value = input.tm();
			if (value < 0)
				throw new RBi(102, "Unable to read magic number");
					
			position++;
			int magic = ((value & 0xFF) << 8);
			value = input.tm();
			if (value < 0)
				throw new RBi(102, "Unable to read magic number");
			
			// The two bytes must make 0x1f9d; header failures raise code 102.
			if ((magic + (value & 0xFF)) != 0x1f9d)
			{
				throw new RBi(102, "Invalid input magic number.");
			}
			position++;
			
			int header = input.tm();

			if (header < 0)
				throw new RBi(102, "Unable to read header");
			bool blockMode = (header & 0x80) > 0;
			int maxBits = header & 0x1f;
			if (maxBits > MaxBits)
			{
				throw new RBi(102, "Data compressed with " + maxBits + " but can only handle " + MaxBits + "."); 
			
			}
			if ((header & 0x20) > 0)
			{
				throw new RBi(102, "Header extension bit set");
			}

			if ((header & 0x40) > 0)
			{
				throw new RBi(102, "Header bit 6 set");
			}


			int bits = 9;
			int maxCode = (1 << bits) - 1;
			bool more = true;
			byte[] previous = null;
			byte[][] table = new byte[1<<maxBits][];
			int nextCode;

			nextCode = blockMode ? FirstFreeCode : 256;

			RDU bitReader = new RDU();
			while (more || bitReader.g() >= bits)
			{
				// Before widening, T skips c to the end of the current group of codes, and maxCode
				// grows from 511 to 1023 and so on.
				if (nextCode > maxCode && bits < maxBits)
				{
					bitReader.T(bits);
					bitReader.M();
					bits++;
					maxCode = ((1 + maxCode) * 2) - 1;
				}
				if (more && bitReader.Y(bits)) 
				{
					int read = bitReader.a(input);
					position = position + (read > 0?read:0);
					more = read > 0;
				}

				if (!more && bitReader.g() < bits) 
				{
					break;
				}
				int code = bitReader.I(bits);
					
				if (blockMode && code == 256)
				{
					bitReader.T(bits);
					bitReader.M();
					table = new byte[1<<maxBits][];
					nextCode = FirstFreeCode;
					bits = 9;
					maxCode = (1 << bits) - 1;
					previous = null;
				}
				else
				{
					byte[] entry = null;

					if ( code > 0xff && table[code] != null && table[code].Length != 0)
						entry = table[code];
					else
					{ 
						// A code not yet in the table is the one being defined, so its string is
						// the previous string plus the previous string's first byte.
						if (previous != null && code > 0xff)
						{ 
							if (table[code] == null || table[code].Length == 0)
							{
								entry = append(previous, previous[0]);
							}
						}
						else
						{ 

							entry = new byte[]{(byte) code};
						}
					}


					if(progress != null)
					{
						int percent = 0;
						if(total!=0)
							percent = (int) ((100 * position) / total);
						progress.CP(entry, "",position,percent);
					}
					if (output != null)
					{
						output.PC(entry);
					}
					// Each string after the first adds the previous string plus its own first byte
					// as the next code, until all 1<<maxBits slots are used.
					if (previous != null && nextCode < table.Length)
					{
						table[nextCode++] = append(previous, entry[0]);
					}

					previous = entry;
				}
			}
		}
	
		private static byte[] append(byte[] data, byte value)
		{
			byte[] result = new byte[data.Length + 1];
			for(int i=0;i < data.Length;i++)
				result[i] = data[i];
			result[data.Length] = value;
			return result;
		}
		
	}
}
