/*
 * Turns a tree's code lengths into the run-length symbols of a deflate dynamic block header. It
 * then writes those symbols, or counts them, through a second tree that encodes them.
 * BuildRunLengths fills Symbols, ExtraBits and ExtraBitLengths as parallel arrays, and Write and
 * CountFrequencies read only the first Count entries.
 */
namespace Ixvazo {
	internal sealed class CodeLengthTree : HuffmanTree {
		internal byte[] Symbols;

		internal int[] ExtraBits;

		internal int[] ExtraBitLengths;

		internal int Count;

		public CodeLengthTree(int symbolCount, int maxBits) : base(symbolCount, maxBits) {
			Count = 0;
		}

		/// <summary>
		/// Counts the entries from start that equal value, stopping at limit or at the end of the
		/// array.
		/// </summary>
		private int CountRun(int value, int start, int limit) {
			int run = 0;
			while (start < CodeLengths.Length && run < limit && CodeLengths[start++] == value) {
				run++;
			}
			return run;
		}

		/// <summary>
		/// Runs of 3 to 10 zeros become 17 with 3 extra bits, and 11 to 138 zeros become 18 with 7
		/// extra bits. A nonzero length is written once; if four or more in a row share it, a 16
		/// with 2 extra bits covers the copies. E.g. five 8s give 8, then 16 with extra value 1.
		/// </summary>
		public void BuildRunLengths() {
			int i = 0;
			Count = 0;
			Symbols = new byte[CodeLengths.Length];
			ExtraBits = new int[CodeLengths.Length];
			ExtraBitLengths = new int[CodeLengths.Length];
			while (i < CodeLengths.Length) {
				if (CodeLengths[i] == 0) {
					int zeroRun = 1 + CountRun(0, i + 1, 137);
					// Trailing zeros are dropped; if every length is zero, a single 0 is kept so
					// the output is not empty.
					if (i + zeroRun == CodeLengths.Length) {
						if (Count == 0) {
							Symbols[Count++] = 0;
						}
						break;
					}
					if (zeroRun >= 11) {
						ExtraBitLengths[Count] = 7;
						ExtraBits[Count] = zeroRun - 11;
						Symbols[Count++] = 18;
						i += zeroRun;
					} else if (zeroRun >= 3) {
						ExtraBitLengths[Count] = 3;
						ExtraBits[Count] = zeroRun - 3;
						Symbols[Count++] = 17;
						i += zeroRun;
					} else {
						Symbols[Count++] = 0;
						i++;
					}
				} else {
					int repeatRun = 1 + CountRun(CodeLengths[i], i + 1, 6);
					Symbols[Count++] = CodeLengths[i];
					i++;
					if (repeatRun >= 4) {
						ExtraBits[Count] = (byte)(repeatRun - 4);
						ExtraBitLengths[Count] = 2;
						Symbols[Count++] = 16;
						i += repeatRun - 1;
					}
				}
			}
		}

		public void Write(BitBuffer2 writer, HuffmanTree tree) {
			tree.SetBitWriter(writer);
			for (int i = 0; i < Count; i++) {
				tree.WriteSymbol(Symbols[i]);
				// Only symbols 16 to 18 carry extra bits.
				if (Symbols[i] > 15) {
					writer.WriteBits(ExtraBits[i], ExtraBitLengths[i]);
				}
			}
		}

		public void CountFrequencies(HuffmanTree tree) {
			for (int i = 0; i < Count; i++) {
				tree.Frequencies[Symbols[i]]++;
			}
		}
	}
}
