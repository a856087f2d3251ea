/*
 * Builds length-limited canonical Huffman codes from symbol frequencies and writes symbols through
 * a BitBuffer2. BuildCodes builds a tree with a MinHeap to get raw depths. LimitCodeLengths clamps
 * those depths to MaxBits, RebalanceLengths spreads the excess, and AssignCodes hands out codes
 * per length. When fewer than two symbols occur, the heap throws error 132 and SetSingleCode gives
 * one symbol length 1 instead. SetBitWriter must be called before WriteSymbol.
 */
namespace Ixvazo {
	internal class HuffmanTree {
		private const int OverflowRange = 100;

		public short[] Frequencies;

		public short[] Codes;

		public byte[] CodeLengths;

		public byte MaxBits = 15;

		private BitBuffer2 bitWriter;

		/// <summary>
		/// Each 4-bit value with its bits reversed; e.g. 1 (0001) maps to 8 (1000).
		/// </summary>
		private static byte[] reversedNibbles;

		static HuffmanTree() {
			reversedNibbles = new byte[16];
			reversedNibbles[0] = 0;
			reversedNibbles[1] = 8;
			reversedNibbles[2] = 4;
			reversedNibbles[3] = 12;
			// Entries 4+i, 8+i and 12+i add 2, 1 and 3 (the reversed 4, 8 and 12) to entry i.
			for (int i = 0; i < 4; i++) {
				reversedNibbles[4 + i] = (byte)(reversedNibbles[i] + 2 & 15);
				reversedNibbles[8 + i] = (byte)(reversedNibbles[i] + 1 & 15);
				reversedNibbles[12 + i] = (byte)(reversedNibbles[i] + 3 & 15);
			}
		}

		/// <summary>
		/// Reverses all 16 bits by reversing each nibble and swapping nibble positions; e.g. 0x0001
		/// becomes 0x8000.
		/// </summary>
		public static short ReverseBits(int value) {
			return (short)(reversedNibbles[value & 15] << 12 | reversedNibbles[value >> 4 & 15] << 8 | reversedNibbles[value >> 8 & 15] << 4 | reversedNibbles[value >> 12] & 15);
		}

		public HuffmanTree(int symbolCount, int maxBits) {
			MaxBits = (byte)maxBits;
			Frequencies = new short[symbolCount];
			Codes = new short[symbolCount];
			CodeLengths = new byte[symbolCount];
			for (int i = 0; i < symbolCount; i++) {
				Frequencies[i] = 0;
				Codes[i] = 0;
				CodeLengths[i] = 0;
			}
		}

		public void BuildCodes() {
			try {
				BuildTree(Frequencies).AssignCodeLengths(CodeLengths, 0);
				short[] lengthCounts = LimitCodeLengths(CodeLengths);
				AssignCodes(CodeLengths, lengthCounts);
			}
			catch (PgpException ex) {
				if (ex.GetErrorCode() == 132) {
					SetSingleCode();
				} else {
					throw ex;
				}
			}
		}

		public void SetBitWriter(BitBuffer2 writer) {
			bitWriter = writer;
		}

		public void WriteSymbol(int symbol) {
			bitWriter.WriteBits(Codes[symbol], CodeLengths[symbol]);
		}

		/// <summary>
		/// One past the last nonzero code length, and never less than 1.
		/// </summary>
		public int CountUsedSymbols() {
			int last = CodeLengths.Length - 1;
			for (; CodeLengths[last] == 0 && last > 0; last--) {
			}
			return last + 1;
		}

		/// <summary>
		/// Joins the two lightest nodes until only the root remains.
		/// </summary>
		private HuffmanNode BuildTree(short[] frequencies) {
			MinHeap heap = new MinHeap(frequencies, frequencies.Length);
			while (heap.Count > 1) {
				HuffmanNode first = heap.ExtractMin();
				HuffmanNode second = heap.ExtractMin();
				heap.Insert(new HuffmanNode(first, second));
			}
			return heap.ExtractMin();
		}

		/// <summary>
		/// Moves codes to the next longer length, each move lowering overflow by 2^(MaxBits-bits),
		/// until overflow reaches zero or below. A negative remainder is moved from MaxBits to
		/// MaxBits-1. The lengths are then handed out again from a fresh heap: the lightest symbols
		/// take the longest lengths first.
		/// </summary>
		private void RebalanceLengths(byte[] lengths, short[] lengthCounts, int overflow) {
			int bits = MaxBits;
			while (true) {
				if (lengthCounts[bits = bits - 1] != 0) {
					do {
						lengthCounts[bits]--;
						lengthCounts[bits + 1]++;
						overflow -= 1 << MaxBits - bits;
						bits++;
					} while (overflow > 0 && bits < MaxBits);
					if (overflow <= 0) {
						break;
					}
				}
			}
			if (overflow < 0) {
				lengthCounts[MaxBits] += (short)(overflow / 2);
				lengthCounts[MaxBits - 1] -= (short)(overflow / 2);
			}
			try {
				MinHeap heap = new MinHeap(Frequencies, Frequencies.Length);
				for (int length = MaxBits; length >= 1; length--) {
					for (int j = 0; j < lengthCounts[length]; j++) {
						lengths[heap.ExtractMin().Symbol] = (byte)length;
					}
				}
			}
			catch (PgpException ex) {
				if (ex.GetErrorCode() == 132) {
					throw new PgpException(199, "Unexpected trivial heap.");
				}
				throw ex;
			}
		}

		/// <summary>
		/// Walks the overflowing lengths from the longest down, halving the carry at each level (it
		/// must be even). Each level adds its own count plus the carry to the total; e.g. two codes
		/// at MaxBits+2 give 2 + 1 = 3.
		/// </summary>
		private int CountOverflow(byte[] overflowCounts) {
			int total = 0;
			int carry = 0;
			for (int length = MaxBits + 100 - 1; length >= MaxBits + 1; length--) {
				if (carry % 2 != 0) {
					throw new PgpException(199, "Uneven overflow.");
				}
				carry /= 2;
				total += overflowCounts[length] + carry;
				carry += overflowCounts[length];
			}
			return total;
		}

		/// <summary>
		/// Clamps lengths above MaxBits, counting how many sat at each overflowing length, and
		/// tallies codes per length, where index 0 counts unused symbols. Rebalancing runs only
		/// when something was clamped.
		/// </summary>
		private short[] LimitCodeLengths(byte[] lengths) {
			byte[] overflowCounts = new byte[MaxBits + 100];
			for (int i = 0; i < MaxBits + 100; i++) {
				overflowCounts[i] = 0;
			}
			bool overflowed = false;
			short[] lengthCounts = new short[MaxBits + 1];
			for (int i = 0; i <= MaxBits; i++) {
				lengthCounts[i] = 0;
			}
			for (int i = 0; i < lengths.Length; i++) {
				if (lengths[i] > MaxBits) {
					overflowCounts[lengths[i]]++;
					lengths[i] = MaxBits;
					overflowed = true;
				}
				lengthCounts[lengths[i]]++;
			}
			if (overflowed) {
				RebalanceLengths(lengths, lengthCounts, CountOverflow(overflowCounts));
			}
			return lengthCounts;
		}

		/// <summary>
		/// Canonical codes in a 16-bit space, where a code of length b takes 2^(16-b) slots; the
		/// lengths must fill exactly 65536. Symbols of the same length get consecutive codes in
		/// index order, stored bit-reversed. E.g. lengths 1, 2, 2 give codes 0, 1, 3.
		/// </summary>
		private void AssignCodes(byte[] lengths, short[] lengthCounts) {
			int code = 0;
			lengthCounts[0] = 0;
			int[] nextCode = new int[MaxBits + 1];
			for (int bits = 1; bits <= MaxBits; bits++) {
				nextCode[bits] = code;
				code += lengthCounts[bits] << 16 - bits;
			}
			if (code != 65536) {
				throw new PgpException(199, "Codes do not add up");
			}
			for (int i = 0; i < lengths.Length; i++) {
				if (lengths[i] != 0) {
					Codes[i] = ReverseBits(nextCode[lengths[i]]);
					nextCode[lengths[i]] += 1 << 16 - lengths[i];
				}
			}
		}

		/// <summary>
		/// The first symbol with a nonzero frequency, or symbol 0 if there is none, gets length 1.
		/// </summary>
		private void SetSingleCode() {
			int i = 0;
			for (; i < Frequencies.Length && Frequencies[i] == 0; i++) {
			}
			if (i != Frequencies.Length) {
				CodeLengths[i] = 1;
			} else {
				CodeLengths[0] = 1;
			}
		}
	}
}
