/*
 * Buffers literals and back-references for one deflate block and writes them with dynamic Huffman
 * codes. AddLiteral and AddMatch append to the parallel arrays, update frequencies and report when
 * the buffer is full. WriteBlock then builds the three trees, writes the header and code tables,
 * and replays the buffer as codes. Reset clears the state for the next block.
 */
namespace Ixvazo {
	internal sealed class DeflateEncoder {
		public const int BufferSize = 16384;

		internal CodeLengthTree LiteralTree;

		internal CodeLengthTree DistanceTree;

		internal HuffmanTree BitLengthTree;

		/// <summary>
		/// Each entry holds a literal byte or a match length minus 3. A Distances value of 0 marks
		/// a literal, which is how WriteBlock tells the two apart.
		/// </summary>
		internal byte[] Literals;

		internal short[] Distances;

		internal int BufferCount;

		/// <summary>
		/// Order in which the code-length code lengths are written, as the deflate format
		/// specifies.
		/// </summary>
		internal byte[] CodeLengthOrder = new byte[19];

		public DeflateEncoder() {
			CodeLengthOrder[0] = 16;
			CodeLengthOrder[1] = 17;
			CodeLengthOrder[2] = 18;
			CodeLengthOrder[3] = 0;
			CodeLengthOrder[4] = 8;
			CodeLengthOrder[5] = 7;
			CodeLengthOrder[6] = 9;
			CodeLengthOrder[7] = 6;
			CodeLengthOrder[8] = 10;
			CodeLengthOrder[9] = 5;
			CodeLengthOrder[10] = 11;
			CodeLengthOrder[11] = 4;
			CodeLengthOrder[12] = 12;
			CodeLengthOrder[13] = 3;
			CodeLengthOrder[14] = 13;
			CodeLengthOrder[15] = 2;
			CodeLengthOrder[16] = 14;
			CodeLengthOrder[17] = 1;
			CodeLengthOrder[18] = 15;
			LiteralTree = new CodeLengthTree(286, 15);
			DistanceTree = new CodeLengthTree(30, 15);
			BitLengthTree = new HuffmanTree(19, 7);
			Literals = new byte[16384];
			Distances = new short[16384];
			BufferCount = 0;
		}

		public void Reset() {
			LiteralTree = new CodeLengthTree(286, 15);
			DistanceTree = new CodeLengthTree(30, 15);
			BitLengthTree = new HuffmanTree(19, 7);
			for (int i = 0; i < 16384; i++) {
				Literals[i] = 0;
				Distances[i] = 0;
			}
			BufferCount = 0;
		}

		/// <summary>
		/// Takes length-3 (0 to 255). Each halving while the value is 8 or more adds four codes;
		/// e.g. 20 halves to 10 and then 5, giving 257+8+5 = 270. 255 maps straight to 285.
		/// </summary>
		private int GetLengthCode(int length) {
			if (length == 255) {
				return 285;
			}
			int code = 257;
			while (length >= 8) {
				code += 4;
				length >>= 1;
			}
			return code + length;
		}

		/// <summary>
		/// Shifts distance-1 down in stages, adding to the code at each stage. E.g. for distance
		/// 100, 99 &gt; 31 gives code 8 and value 6, then 6 &gt; 3 gives code 10 and value 3, so
		/// the code is 13.
		/// </summary>
		private int GetDistanceCode(int distance) {
			distance--;
			int code = 0;
			if (distance > 511) {
				code += 16;
				distance >>= 8;
			}
			if (distance > 31) {
				code += 8;
				distance >>= 4;
			}
			if (distance > 7) {
				code += 4;
				distance >>= 2;
			}
			if (distance > 3) {
				code += 2;
				distance >>= 1;
			}
			return code + distance;
		}

		public bool AddLiteral(int literal) {
			Literals[BufferCount] = (byte)literal;
			Distances[BufferCount] = 0;
			BufferCount++;
			LiteralTree.Frequencies[literal]++;
			// Returns true once 16384 entries are held; another add before Reset would index past
			// the arrays.
			return BufferCount == 16384;
		}

		public bool AddMatch(int length, int distance) {
			Literals[BufferCount] = (byte)(length - 3);
			Distances[BufferCount] = (short)distance;
			BufferCount++;
			LiteralTree.Frequencies[GetLengthCode(length - 3)]++;
			DistanceTree.Frequencies[GetDistanceCode(distance)]++;
			return BufferCount == 16384;
		}

		public void WriteBlock(BitBuffer2 writer, bool isFinal) {
			// End-of-block symbol 256 is counted before the trees are built so that it gets a
			// code.
			LiteralTree.Frequencies[256]++;
			LiteralTree.BuildCodes();
			DistanceTree.BuildCodes();
			LiteralTree.BuildRunLengths();
			DistanceTree.BuildRunLengths();
			LiteralTree.CountFrequencies(BitLengthTree);
			DistanceTree.CountFrequencies(BitLengthTree);
			BitLengthTree.BuildCodes();
			// Keeps at least 4 code-length entries and stops at the last entry in CodeLengthOrder
			// whose length is nonzero.
			int codeLengthCount = 4;
			for (int i = 18; i > codeLengthCount; i--) {
				if (BitLengthTree.CodeLengths[CodeLengthOrder[i]] != 0) {
					codeLengthCount = i + 1;
				}
			}
			// Block header: the final flag, type 2, then the counts of literal/length codes,
			// distance codes and code-length codes.
			writer.WriteBits(isFinal ? 1 : 0, 1);
			writer.WriteBits(2, 2);
			writer.WriteBits(LiteralTree.CountUsedSymbols() - 257, 5);
			writer.WriteBits(DistanceTree.CountUsedSymbols() - 1, 5);
			writer.WriteBits(codeLengthCount - 4, 4);
			for (int j = 0; j < codeLengthCount; j++) {
				writer.WriteBits(BitLengthTree.CodeLengths[CodeLengthOrder[j]], 3);
			}
			LiteralTree.Write(writer, BitLengthTree);
			DistanceTree.Write(writer, BitLengthTree);
			LiteralTree.SetBitWriter(writer);
			DistanceTree.SetBitWriter(writer);
			for (int k = 0; k < BufferCount; k++) {
				if (Distances[k] == 0) {
					LiteralTree.WriteSymbol(Literals[k] & 255);
					continue;
				}
				int length = Literals[k] & 255;
				int distance = Distances[k] & 65535;
				int lengthCode = GetLengthCode(length);
				int distanceCode = GetDistanceCode(distance);
				LiteralTree.WriteSymbol(lengthCode);
				// Length codes 261 to 284 take (code-261)/4 extra bits from the stored length;
				// e.g. code 270 takes 2 bits, and 20 & 3 = 0.
				if (lengthCode >= 261 && lengthCode <= 284) {
					int lengthExtraBits = (lengthCode - 261) / 4;
					writer.WriteBits(length & ((1 << lengthExtraBits) - 1), lengthExtraBits);
				}
				DistanceTree.WriteSymbol(distanceCode);
				// Codes 4 and up take (code-2)/2 extra bits from distance-1; e.g. distance 100
				// with code 13 takes 5 bits, and 99 & 31 = 3.
				if (distanceCode >= 4) {
					int distanceExtraBits = (distanceCode - 2) / 2;
					writer.WriteBits((distance - 1) & ((1 << distanceExtraBits) - 1), distanceExtraBits);
				}
			}
			LiteralTree.WriteSymbol(256);
		}
	}
}
