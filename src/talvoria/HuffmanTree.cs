/*
 * Decoding table for canonical Huffman codes of up to 15 bits, built from a list of code lengths.
 * Build counts codes per length, checks that they add up, and fills a 512-entry table indexed by
 * the next 9 input bits. Longer codes go to sub-tables placed after those 512 entries. Each entry
 * packs symbol << 4 | length, or for a sub-table a negative pointer and its bit width.
 * DecodeSymbol peeks bits from a BitInput, looks the code up and drops only the matched length.
 */
namespace talvoria
{
	internal sealed class HuffmanTree
	{
		public const int MaxBits = 15;

		private short[] table;

		internal static HuffmanTree CreateFixedLiteralTree()
		{
			try
			{
				// Fixed Deflate literal/length lengths: 8, 9, 7 and 8 bits over the four symbol
				// ranges.
				byte[] lengths = new byte[288];
				for (int i = 0; i < 144; i++)
				{
					lengths[i] = 8;
				}
				for (int i = 144; i < 256; i++)
				{
					lengths[i] = 9;
				}
				for (int i = 256; i < 280; i++)
				{
					lengths[i] = 7;
				}
				for (int i = 280; i < 288; i++)
				{
					lengths[i] = 8;
				}
				return new HuffmanTree(lengths);
			}
			catch (RBi ex)
			{
				// A 101 error (lengths that don't add up) yields null instead of throwing.
				if (ex.U() == 101)
				{
					return null;
				}
				throw ex;
			}
		}

		internal static HuffmanTree CreateFixedDistanceTree()
		{
			try
			{
				byte[] lengths = new byte[32];
				for (int i = 0; i < 32; i++)
				{
					lengths[i] = 5;
				}
				return new HuffmanTree(lengths);
			}
			catch (RBi ex)
			{
				if (ex.U() == 101)
				{
					return null;
				}
				throw ex;
			}
		}

		internal HuffmanTree(byte[] lengths)
		{
			this.Build(lengths);
		}

		private void Build(byte[] lengths)
		{
			int[] lengthCounts = new int[16];
			for (int i = 0; i < 16; i++)
			{
				lengthCounts[i] = 0;
			}
			int[] nextCode = new int[16];
			for (int i = 0; i < 16; i++)
			{
				nextCode[i] = 0;
			}
			for (int i = 0; i < lengths.Length; i++)
			{
				if (lengths[i] > 0)
				{
					lengthCounts[(int)lengths[i]]++;
				}
			}
			int code = 0;
			int treeSize = 512;
			for (int bits = 1; bits <= 15; bits++)
			{
				nextCode[bits] = code;
				// code stays left-aligned in 16 bits, so a complete set sums to 1 << 16; e.g. two
				// 1-bit codes add 32768 each.
				code += lengthCounts[bits] << 16 - bits;
				// Codes of 10 or more bits need sub-tables, and treeSize grows to make room for
				// them.
				if (bits >= 10)
				{
					int startCode = nextCode[bits] & 130944;
					int endCode = code & 130944;
					treeSize += (endCode - startCode >> 16 - bits);
				}
			}
			if ((code & 32767) != 0)
			{
				throw new RBi(101, "Code lengths don't add up ");
			}
			this.table = new short[treeSize];
			int treePointer = 512;
			for (int bits = 15; bits >= 10; bits--)
			{
				int endCode = code & 130944;
				code -= lengthCounts[bits] << 16 - bits;
				int startCode = code & 130944;
				while (startCode < endCode)
				{
					this.table[(int)RQG.v(startCode)] = (short)(-treePointer << 4 | bits);
					treePointer += 1 << bits - 9;
					startCode += 128;
				}
			}
			for (int i = 0; i < lengths.Length; i++)
			{
				int bits = lengths[i];
				if (bits != 0)
				{
					code = nextCode[bits];
					int reversed = RQG.v(code);
					// Short codes fill every slot that shares their low bits, stepping by 1 <<
					// bits; e.g. a 7-bit code fills 4 of the 512 slots.
					if (bits <= 9)
					{
						do
						{
							this.table[reversed] = (short)(i << 4 | bits);
							reversed += 1 << bits;
						}
						while (reversed < 512);
					}
					else
					{
						// Long codes go into the sub-table referenced by the slot for their low 9
						// bits, indexed there by the bits above those.
						int subTree = (int)this.table[reversed & 511];
						int subTreeLength = 1 << (subTree & 15);
						subTree = -(subTree >> 4);
						do
						{
							this.table[subTree | reversed >> 9] = (short)(i << 4 | bits);
							reversed += 1 << bits;
						}
						while (reversed < subTreeLength);
					}
					nextCode[bits] = code + (1 << 16 - bits);
				}
			}
		}

		public int DecodeSymbol(BitInput input)
		{
			int lookahead = input.PeekBits(9);
			if (lookahead >= 0)
			{
				int entry = (int)this.table[lookahead];
				// A non-negative entry is a code of at most 9 bits and is decoded directly.
				if (entry >= 0)
				{
					input.DropBits(entry & 15);
					return entry >> 4;
				}
				int subTree = -(entry >> 4);
				int bitLength = entry & 15;
				lookahead = input.PeekBits(bitLength);
				if (lookahead >= 0)
				{
					entry = (int)this.table[subTree | lookahead >> 9];
					input.DropBits(entry & 15);
					return entry >> 4;
				}
				// Near the end of input, the sub-table is tried with whatever bits remain, and -1
				// is returned if the code is longer than that.
				int available = input.AvailableBits();
				lookahead = input.PeekBits(available);
				entry = (int)this.table[subTree | lookahead >> 9];
				if ((entry & 15) > available)
				{
					return -1;
				}
				input.DropBits(entry & 15);
				return entry >> 4;
			}
			else
			{
				// With fewer than 9 bits left, the lookup uses the bits present and succeeds only
				// if the code fits in them.
				int available = input.AvailableBits();
				lookahead = input.PeekBits(available);
				int entry = (int)this.table[lookahead];
				if (entry >= 0 && (entry & 15) <= available)
				{
					input.DropBits(entry & 15);
					return entry >> 4;
				}
				return -1;
			}
		}
	}
}
