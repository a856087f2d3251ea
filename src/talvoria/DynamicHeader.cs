/*
 * Reads the header of a Deflate dynamic Huffman block and can resume after running out of input.
 * Read moves state from the literal count, through the distance count and code-length count, to
 * the 3-bit code-length lengths and then the run-length coded literal and distance lengths.
 * Whenever bits run out it returns false, and a later call continues from the saved state and
 * index. Once it returns true, GetLiteralTree and GetDistanceTree build the two decoding trees.
 */
using System;
namespace talvoria
{
	internal sealed class DynamicHeader
	{
		private int literalCount;

		private int distanceCount;

		private byte[] literalLengths;

		private byte[] distanceLengths;

		private byte[] allLengths;

		private byte[] codeLengthLengths;

		private HuffmanTree codeLengthTree;

		internal int index;

		internal int symbol;

		internal byte currentByte;

		internal int state;

		private const int StateLiteralCount = 0;

		private const int StateDistanceCount = 1;

		private const int StateCodeLengthCount = 2;

		private const int StateCodeLengths = 3;

		private const int StateLengths = 4;

		private const int StateDone = 5;

		internal int symbolState;

		private const int SymbolRead = 6;

		private const int SymbolRepeat = 7;

		internal int codeLengthCount;

		/// <summary>
		/// Static, and reassigned by every constructor; it holds the order in which the code-length
		/// lengths are stored.
		/// </summary>
		private static int[] order = new int[19];

		public int[] GetCodeLengthOrder()
		{
			return new int[]
			{
				16, 17, 18, 0, 8, 7, 9, 6, 10, 5,
				11, 4, 12, 3, 13, 2, 14, 1, 15
			};
		}

		public DynamicHeader()
		{
			order = this.GetCodeLengthOrder();
			this.state = 0;
		}

		/// <summary>
		/// Fills lengths from index onward. symbolState lets a repeat code whose extra bits were
		/// missing be retried without decoding the symbol again.
		/// </summary>
		internal bool DecodeLengths(BitInput input, byte[] lengths, HuffmanTree tree)
		{
			while (index < lengths.Length)
			{
				if (symbolState == SymbolRead)
				{
					symbol = tree.DecodeSymbol(input);
					if (symbol == -1)
					{
						return false;
					}
					symbolState = SymbolRepeat;
				}
				switch (symbol)
				{
				case 16:
				{
					// Symbol 16 repeats the previous length 3 to 6 times.
					byte previous = lengths[index - 1];
					int count = 3 + input.ReadBits(2);
					// ReadBits returns -1 when out of input, so 3 + (-1) = 2 means the repeat must
					// wait for more input.
					if (count == 2)
					{
						return false;
					}
					symbolState = SymbolRead;
					for (int i = 0; i < count; i++)
					{
						lengths[index++] = previous;
					}
					break;
				}
				case 17:
				{
					// Symbol 17 writes 3 to 10 zeros; a count of 2 means the bits ran out.
					int count = 3 + input.ReadBits(3);
					if (count == 2)
					{
						return false;
					}
					symbolState = SymbolRead;
					for (int i = 0; i < count; i++)
					{
						lengths[index++] = 0;
					}
					break;
				}
				case 18:
				{
					// Symbol 18 writes 11 to 138 zeros; a count of 10 means the bits ran out.
					int count = 11 + input.ReadBits(7);
					if (count == 10)
					{
						return false;
					}
					symbolState = SymbolRead;
					for (int i = 0; i < count; i++)
					{
						lengths[index++] = 0;
					}
					break;
				}
				default:
				{
					// Symbols 0 to 15 are code lengths taken as they are.
					lengths[index++] = (byte)symbol;
					symbolState = SymbolRead;
					break;
				}
				}
			}
			return true;
		}

		public bool Read(BitInput input)
		{
			try
			{
				if (this.state == StateLiteralCount)
				{
					int value = input.GetBits(5);
					if (value == -1)
					{
						return false;
					}
					// Five bits give 257 to 288 literal/length codes.
					this.literalCount = value + 257;
					this.state = StateDistanceCount;
				}
				if (this.state == StateDistanceCount)
				{
					int value = input.GetBits(5);
					if (value == -1)
					{
						return false;
					}
					// Five bits give 1 to 32 distance codes.
					this.distanceCount = value + 1;
					this.state = StateCodeLengthCount;
					// Literal and distance lengths are decoded into one array, so a repeat may run
					// from one set into the other.
					this.allLengths = new byte[this.literalCount + this.distanceCount];
				}
				if (this.state == StateCodeLengthCount)
				{
					int value = input.GetBits(4);
					if (value == -1)
					{
						return false;
					}
					// Four bits give 4 to 19 code-length codes.
					this.codeLengthCount = value + 4;
					this.codeLengthLengths = new byte[19];
					this.index = 0;
					this.state = StateCodeLengths;
				}
				if (this.state == StateCodeLengths)
				{
					while (this.index < this.codeLengthCount)
					{
						int value = input.ReadBits(3);
						if (value == -1)
						{
							return false;
						}
						// Lengths are stored in the fixed order; entries that are not read stay
						// zero.
						this.codeLengthLengths[DynamicHeader.order[this.index]] = (byte)value;
						this.index++;
					}
					this.codeLengthTree = new HuffmanTree(this.codeLengthLengths);
					this.index = 0;
					this.state = StateLengths;
					this.symbolState = SymbolRead;
				}
				if (this.state == StateLengths)
				{
					if (!this.DecodeLengths(input, this.allLengths, this.codeLengthTree))
					{
						return false;
					}
					this.literalLengths = new byte[this.literalCount];
					this.distanceLengths = new byte[this.distanceCount];
					RBH.Y(this.allLengths, 0, this.literalLengths, 0, this.literalLengths.Length);
					RBH.Y(this.allLengths, this.literalLengths.Length, this.distanceLengths, 0, this.distanceLengths.Length);
				}
			}
			catch (Exception ex)
			{
				if (ex is RBi)
				{
					throw (RBi)ex;
				}
				// Any other exception, such as a repeat running past the end of the array, becomes
				// error 101.
				throw new RBi(101, "Error in file header");
			}
			return true;
		}

		public HuffmanTree GetLiteralTree()
		{
			return new HuffmanTree(this.literalLengths);
		}

		public HuffmanTree GetDistanceTree()
		{
			return new HuffmanTree(this.distanceLengths);
		}
	}
}
