/*
 * Reads the header of a DEFLATE dynamic Huffman block: literal and distance code counts, the
 * code-length code lengths in their fixed order, then the run-length-coded lengths of both tables.
 * State and Phase record progress, so when input runs out ReadHeader returns false and a later
 * call with more bits resumes where it stopped. After it returns true, GetLiteralTree and
 * GetDistanceTree build tables from the split lengths.
 */
using System;

namespace Ixvazo
{

	internal sealed class DynamicHuffmanReader
	{
		public int[] CodeLengthOrder()
		{
			// The DEFLATE order in which the 19 code-length code lengths are stored.
			return new int[]
			{
				16,
				17,
				18,
				0,
				8,
				7,
				9,
				6,
				10,
				5,
				11,
				4,
				12,
				3,
				13,
				2,
				14,
				1,
				15
			};
		}
		
		public DynamicHuffmanReader()
		{
			codeLengthOrder = this.CodeLengthOrder();
			this.State = 0;
		}
		
		/// <summary>
		/// Decodes symbols 0 to 15 as literal lengths. Symbol 16 repeats the previous length 3 to 6
		/// times, 17 writes 3 to 10 zeros and 18 writes 11 to 138 zeros. Phase 6 decodes a new
		/// symbol. Phase 7 keeps CurrentSymbol while its extra bits are awaited, so a resumed call
		/// does not decode it again.
		/// </summary>
		internal bool ReadCodeLengths(BitReader input, byte[] lengths, HuffmanTable tree)
		{
			while (this.LengthIndex < lengths.Length)
			{
				if (this.Phase == 6)
				{
					this.CurrentSymbol = tree.DecodeSymbol(input);
					if (this.CurrentSymbol == -1)
					{
						return false;
					}
					this.Phase = 7;
				}
				int count;
				switch (this.CurrentSymbol)
				{
				
				case 16:
				{
					// A repeat of the previous length is invalid as the first entry.
					if (this.LengthIndex == 0)
					{
						throw new PgpException(101, "Error in file header");
					}
					byte previous = lengths[this.LengthIndex - 1];
					count = 3 + input.ReadBitsSafe(2);
					// A short read returns -1, so 3 + -1 = 2 means out of input. Phase stays 7 and
					// nothing is consumed.
					if (count == 2)
					{
						return false;
					}
					// A run may not run past the end of the array, e.g. 6 repeats with 4 slots
					// left is a header error.
					if (count > lengths.Length - this.LengthIndex)
					{
						throw new PgpException(101, "Error in file header");
					}
					this.Phase = 6;
					for (int i = 0; i < count; i++)
					{
						lengths[this.LengthIndex++] = previous;
					}
					break;
				}
				
				case 17:
					count = 3 + input.ReadBitsSafe(3);
					if (count == 2)
					{
						return false;
					}
					if (count > lengths.Length - this.LengthIndex)
					{
						throw new PgpException(101, "Error in file header");
					}
					this.Phase = 6;
					for (int i = 0; i < count; i++)
					{
						lengths[this.LengthIndex++] = 0;
					}
					break;
				
				case 18:
					count = 11 + input.ReadBitsSafe(7);
					// 11 + -1 = 10 is the out-of-input case for the 7-bit count.
					if (count == 10)
					{
						return false;
					}
					if (count > lengths.Length - this.LengthIndex)
					{
						throw new PgpException(101, "Error in file header");
					}
					this.Phase = 6;
					for (int i = 0; i < count; i++)
					{
						lengths[this.LengthIndex++] = 0;
					}
					break;
				
				default:
					lengths[this.LengthIndex++] = (byte)this.CurrentSymbol;
					this.Phase = 6;
					break;
				
				}
			}
			return true;
		}
		
		public bool ReadHeader(BitReader input)
		{
			try
			{
				int value;
				if (this.State == 0)
				{
					value = input.ReadBits(5);
					if (value == -1)
					{
						return false;
					}
					// E.g. a 5-bit value of 29 gives 286 literal/length codes.
					this.literalCount = value + 257;
					this.State = 1;
				}
				if (this.State == 1)
				{
					value = input.ReadBits(5);
					if (value == -1)
					{
						return false;
					}
					this.distanceCount = value + 1;
					this.State = 2;
					// One array holds both tables, because runs may cross from literal lengths
					// into distance lengths.
					this.allLengths = new byte[this.literalCount + this.distanceCount];
				}
				if (this.State == 2)
				{
					value = input.ReadBits(4);
					if (value == -1)
					{
						return false;
					}
					this.CodeLengthCount = value + 4;
					// Entries not read in state 3 stay 0, meaning unused symbols.
					this.codeLengthLengths = new byte[19];
					this.LengthIndex = 0;
					this.State = 3;
				}
				if (this.State == 3)
				{
					while (this.LengthIndex < this.CodeLengthCount)
					{
						value = input.ReadBitsSafe(3);
						if (value == -1)
						{
							return false;
						}
						this.codeLengthLengths[codeLengthOrder[this.LengthIndex]] = (byte)value;
						this.LengthIndex++;
					}
					this.codeLengthTree = new HuffmanTable(this.codeLengthLengths);
					this.LengthIndex = 0;
					this.State = 4;
					this.Phase = 6;
				}
				if (this.State == 4)
				{
					if (!this.ReadCodeLengths(input, this.allLengths, this.codeLengthTree))
					{
						return false;
					}
					this.literalLengths = new byte[this.literalCount];
					this.distanceLengths = new byte[this.distanceCount];
					SystemUtils.CopyElements(this.allLengths, 0, this.literalLengths, 0, this.literalLengths.Length);
					SystemUtils.CopyElements(this.allLengths, this.literalLengths.Length, this.distanceLengths, 0, this.distanceLengths.Length);
				}
			}
			catch (Exception ex)
			{
				// Any other exception is reported as header error 101.
				if (ex is PgpException)
				{
					throw ex;
				}
				throw new PgpException(101, "Error in file header");
			}
			return true;
		}
		
		public HuffmanTable GetLiteralTree()
		{
			return new HuffmanTable(this.literalLengths);
		}
		
		public HuffmanTable GetDistanceTree()
		{
			return new HuffmanTable(this.distanceLengths);
		}
		
		private int literalCount;
		
		private int distanceCount;
		
		private byte[] literalLengths;
		
		private byte[] distanceLengths;
		
		private byte[] allLengths;
		
		private byte[] codeLengthLengths;
		
		private HuffmanTable codeLengthTree;
		
		internal int LengthIndex;
		
		internal int CurrentSymbol;
		
		internal byte PendingByte;
		
		internal int State;
		
		private const int StateLiteralCount = 0;
		
		private const int StateDistanceCount = 1;
		
		private const int StateCodeLengthCount = 2;
		
		private const int StateCodeLengths = 3;
		
		private const int StateLengths = 4;
		
		private const int StateDone = 5;
		
		internal int Phase;
		
		private const int PhaseReadSymbol = 6;
		
		private const int PhaseRepeat = 7;
		
		internal int CodeLengthCount;
		
		private static int[] codeLengthOrder = new int[19];
	
		// The names the inflater calls these by.
		public bool a(BitReader input) { return ReadHeader(input); }
		public HuffmanTable j() { return GetLiteralTree(); }
		public HuffmanTable F() { return GetDistanceTree(); }
	}
}
