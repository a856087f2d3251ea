/*
 * Builds a canonical Huffman decoding table from per-symbol code lengths and decodes symbols by
 * peeking bits from a BitReader. The first 512 entries are indexed by the next 9 input bits, with
 * codes stored bit-reversed because input arrives least-significant bit first. Each entry packs
 * symbol << 4 | length. A negative entry instead points to a subtable that resolves 10- to 15-bit
 * codes using the bits above the first 9. The two factories build the fixed DEFLATE literal and
 * distance tables, and return null if construction reports error 101.
 */
namespace Ixvazo
{

	internal sealed class HuffmanTable
	{
		internal static HuffmanTable CreateFixedLiteralTree()
		{
			try
			{
				byte[] lengths = new byte[288];
				int i;
				for (i = 0; i < 144; i++)
				{
					lengths[i] = 8;
				}
				i = 144;
				while (i < 256)
				{
					lengths[i] = 9;
					i++;
				}
				i = 256;
				while (i < 280)
				{
					lengths[i] = 7;
					i++;
				}
				i = 280;
				while (i < 288)
				{
					lengths[i] = 8;
					i++;
				}
				return new HuffmanTable(lengths);
			}
			catch (PgpException ex)
			{
				if (ex.GetErrorCode() == 101)
				{
					return null;
				}
				throw ex;
			}
		}
		
		internal static HuffmanTable CreateFixedDistanceTree()
		{
			try
			{
				byte[] lengths = new byte[32];
				for (int i = 0; i < 32; i++)
				{
					lengths[i] = 5;
				}
				return new HuffmanTable(lengths);
			}
			catch (PgpException ex)
			{
				if (ex.GetErrorCode() == 101)
				{
					return null;
				}
				throw ex;
			}
		}
		
		internal HuffmanTable(byte[] lengths)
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
			int tableSize = 512;
			// Codes are summed left-justified in 16 bits, so each length-b code adds 1 << (16 -
			// b).
			for (int bits = 1; bits <= MaxCodeLength; bits++)
			{
				nextCode[bits] = code;
				code += lengthCounts[bits] << 16 - bits;
				if (bits >= 10)
				{
					// Masking with 130944 keeps bits 7 through 16, the 9-bit prefix of a
					// left-justified code. Each prefix spanned by these lengths adds a subtable of
					// 1 << (bits - 9) entries.
					int start = nextCode[bits] & 130944;
					int end = code & 130944;
					tableSize += end - start >> 16 - bits;
				}
			}
			// Lengths whose total leaves low bits set are rejected, e.g. three length-2 codes
			// total 49152, and 49152 & 32767 = 16384.
			if ((code & 32767) != 0)
			{
				throw new PgpException(101, "Code lengths don't add up ");
			}
			this.table = new short[tableSize];
			int subTablePointer = 512;
			// Longest lengths go first, so each prefix's subtable is sized for the longest code
			// under it. Prefixes step by 128, one 9-bit prefix each.
			for (int bits = MaxCodeLength; bits >= 10; bits--)
			{
				int end = code & 130944;
				code -= lengthCounts[bits] << 16 - bits;
				for (int start = code & 130944; start < end; start += 128)
				{
					this.table[(int)HuffmanTree.ReverseBits(start)] = (short)(-subTablePointer << 4 | bits);
					subTablePointer += 1 << bits - 9;
				}
			}
			for (int symbol = 0; symbol < lengths.Length; symbol++)
			{
				int bits = (int)lengths[symbol];
				if (bits != 0)
				{
					code = nextCode[bits];
					int reversed = HuffmanTree.ReverseBits(code);
					// A code shorter than 9 bits fills every slot whose low bits match it, e.g. a
					// 7-bit code fills 4 of the 512 slots.
					if (bits <= 9)
					{
						do
						{
							this.table[reversed] = (short)(symbol << 4 | bits);
							reversed += 1 << bits;
						}
						while (reversed < 512);
					}
					else
					{
						// The primary entry gives the subtable base and its size as 1 << (entry &
						// 15).
						int subTable = (int)this.table[reversed & 511];
						int subTableLimit = 1 << (subTable & 15);
						subTable = -(subTable >> 4);
						do
						{
							this.table[subTable | reversed >> 9] = (short)(symbol << 4 | bits);
							reversed += 1 << bits;
						}
						while (reversed < subTableLimit);
					}
					nextCode[bits] = code + (1 << 16 - bits);
				}
			}
		}
		
		/// <summary>
		/// With 9 bits available it decodes through the primary table and, for long codes, the
		/// subtable. Near end of input it decodes from the bits that remain and returns -1,
		/// consuming nothing, when the code is longer than those bits.
		/// </summary>
		public int DecodeSymbol(BitReader input)
		{
			int lookahead = input.PeekBits(9);
			if (lookahead >= 0)
			{
				int entry = (int)this.table[lookahead];
				if (entry >= 0)
				{
					input.DropBits(entry & 15);
					return entry >> 4;
				}
				int subTable = -(entry >> 4);
				int subBits = entry & 15;
				lookahead = input.PeekBits(subBits);
				if (lookahead >= 0)
				{
					entry = (int)this.table[subTable | lookahead >> 9];
					input.DropBits(entry & 15);
					return entry >> 4;
				}
				int available = input.BitsBuffered();
				lookahead = input.PeekBits(available);
				entry = (int)this.table[subTable | lookahead >> 9];
				if ((entry & 15) > available)
				{
					return -1;
				}
				input.DropBits(entry & 15);
				return entry >> 4;
			}
			else
			{
				int available = input.BitsBuffered();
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
		
		private short[] table;
		
		public const int MaxCodeLength = 15;
	
		// The names the inflater calls these by.
		internal static HuffmanTable qf() { return CreateFixedLiteralTree(); }
		internal static HuffmanTable qc() { return CreateFixedDistanceTree(); }
		public int a(BitReader input) { return DecodeSymbol(input); }
	}
}
