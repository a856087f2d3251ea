/*
 * A resumable deflate decoder. AddInput hands bytes to a BitReader, and Inflate alternates between
 * copying decoded bytes out of a 32 KiB OutputWindow and calling DecodeStep. DecodeStep advances a
 * state machine through block headers, stored blocks, and fixed or dynamic Huffman blocks. When
 * input runs out mid-item, it returns false with its place saved in blockState, huffmanState and
 * the copy fields, so the next call resumes there. The length and distance tables are per-instance
 * and filled by the overridable InitializeTables.
 */
using System;

namespace Ixvazo {
	internal class Inflater {
		/// <summary>
		/// The values are 0 for the block header, 1 to 3 for the stored length, its complement and
		/// the copy, 6 for the dynamic table header, 8 for Huffman data and 7 for done.
		/// </summary>
		protected internal int blockState;
		protected internal const int StateHeader = 0;
		protected internal const int StateStored = 1;
		protected internal const int StateStoredLength = 2;
		protected internal const int StateStoredCopy = 3;
		private const int StateDynamicHeader = 6;
		protected internal const int StateDone = 7;
		private const int StateHuffman = 8;
		/// <summary>
		/// Records which part of a length/distance pair is pending: 10 is a literal or length code,
		/// 11 length extra bits, 12 the distance code, 13 distance extra bits plus the copy.
		/// </summary>
		internal int huffmanState;
		private const int HuffmanLiteral = 10;
		private const int HuffmanLengthExtra = 11;
		private const int HuffmanDistance = 12;
		private const int HuffmanDistanceExtra = 13;
		internal int extraBits;
		internal int copyLength;
		internal int copyDistance;
		internal int storedLength;
		protected internal BitReader bitReader;
		private bool lastBlock;
		protected internal OutputWindow window;
		protected internal int bytesIn;
		protected internal int bytesOut;
		private DynamicHuffmanReader dynamicReader;
		private HuffmanTable literalTable;
		private HuffmanTable distanceTable;
		/// <summary>
		/// Each instance fills its own tables, so a Deflate64 decoder leaves the deflate ones as
		/// they are.
		/// </summary>
		protected internal int[] LengthBase = new int[29];
		protected internal int[] LengthExtraBits = new int[29];
		protected internal int[] DistanceBase = new int[32];
		protected internal int[] DistanceExtraBits = new int[32];

		/// <summary>
		/// Lengths are indexed by symbol − 257, distances by distance code. Symbol 265 maps to
		/// index 8, base 11 with 1 extra bit, giving lengths 11–12. Distance code 4 is base 5 with
		/// 1 extra bit, giving distances 5–6.
		/// </summary>
		protected internal virtual void InitializeTables () {
			int index = 0;
			LengthBase[index++] = 3;
			LengthBase[index++] = 4;
			LengthBase[index++] = 5;
			LengthBase[index++] = 6;
			LengthBase[index++] = 7;
			LengthBase[index++] = 8;
			LengthBase[index++] = 9;
			LengthBase[index++] = 10;
			LengthBase[index++] = 11;
			LengthBase[index++] = 13;
			LengthBase[index++] = 15;
			LengthBase[index++] = 17;
			LengthBase[index++] = 19;
			LengthBase[index++] = 23;
			LengthBase[index++] = 27;
			LengthBase[index++] = 31;
			LengthBase[index++] = 35;
			LengthBase[index++] = 43;
			LengthBase[index++] = 51;
			LengthBase[index++] = 59;
			LengthBase[index++] = 67;
			LengthBase[index++] = 83;
			LengthBase[index++] = 99;
			LengthBase[index++] = 115;
			LengthBase[index++] = 131;
			LengthBase[index++] = 163;
			LengthBase[index++] = 195;
			LengthBase[index++] = 227;
			LengthBase[index++] = 258;
			index = 0;
			LengthExtraBits[index++] = 0;
			LengthExtraBits[index++] = 0;
			LengthExtraBits[index++] = 0;
			LengthExtraBits[index++] = 0;
			LengthExtraBits[index++] = 0;
			LengthExtraBits[index++] = 0;
			LengthExtraBits[index++] = 0;
			LengthExtraBits[index++] = 0;
			LengthExtraBits[index++] = 1;
			LengthExtraBits[index++] = 1;
			LengthExtraBits[index++] = 1;
			LengthExtraBits[index++] = 1;
			LengthExtraBits[index++] = 2;
			LengthExtraBits[index++] = 2;
			LengthExtraBits[index++] = 2;
			LengthExtraBits[index++] = 2;
			LengthExtraBits[index++] = 3;
			LengthExtraBits[index++] = 3;
			LengthExtraBits[index++] = 3;
			LengthExtraBits[index++] = 3;
			LengthExtraBits[index++] = 4;
			LengthExtraBits[index++] = 4;
			LengthExtraBits[index++] = 4;
			LengthExtraBits[index++] = 4;
			LengthExtraBits[index++] = 5;
			LengthExtraBits[index++] = 5;
			LengthExtraBits[index++] = 5;
			LengthExtraBits[index++] = 5;
			LengthExtraBits[index++] = 0;
			index = 0;
			DistanceBase[index++] = 1;
			DistanceBase[index++] = 2;
			DistanceBase[index++] = 3;
			DistanceBase[index++] = 4;
			DistanceBase[index++] = 5;
			DistanceBase[index++] = 7;
			DistanceBase[index++] = 9;
			DistanceBase[index++] = 13;
			DistanceBase[index++] = 17;
			DistanceBase[index++] = 25;
			DistanceBase[index++] = 33;
			DistanceBase[index++] = 49;
			DistanceBase[index++] = 65;
			DistanceBase[index++] = 97;
			DistanceBase[index++] = 129;
			DistanceBase[index++] = 193;
			DistanceBase[index++] = 257;
			DistanceBase[index++] = 385;
			DistanceBase[index++] = 513;
			DistanceBase[index++] = 769;
			DistanceBase[index++] = 1025;
			DistanceBase[index++] = 1537;
			DistanceBase[index++] = 2049;
			DistanceBase[index++] = 3073;
			DistanceBase[index++] = 4097;
			DistanceBase[index++] = 6145;
			DistanceBase[index++] = 8193;
			DistanceBase[index++] = 12289;
			DistanceBase[index++] = 16385;
			DistanceBase[index++] = 24577;
			index = 0;
			DistanceExtraBits[index++] = 0;
			DistanceExtraBits[index++] = 0;
			DistanceExtraBits[index++] = 0;
			DistanceExtraBits[index++] = 0;
			DistanceExtraBits[index++] = 1;
			DistanceExtraBits[index++] = 1;
			DistanceExtraBits[index++] = 2;
			DistanceExtraBits[index++] = 2;
			DistanceExtraBits[index++] = 3;
			DistanceExtraBits[index++] = 3;
			DistanceExtraBits[index++] = 4;
			DistanceExtraBits[index++] = 4;
			DistanceExtraBits[index++] = 5;
			DistanceExtraBits[index++] = 5;
			DistanceExtraBits[index++] = 6;
			DistanceExtraBits[index++] = 6;
			DistanceExtraBits[index++] = 7;
			DistanceExtraBits[index++] = 7;
			DistanceExtraBits[index++] = 8;
			DistanceExtraBits[index++] = 8;
			DistanceExtraBits[index++] = 9;
			DistanceExtraBits[index++] = 9;
			DistanceExtraBits[index++] = 10;
			DistanceExtraBits[index++] = 10;
			DistanceExtraBits[index++] = 11;
			DistanceExtraBits[index++] = 11;
			DistanceExtraBits[index++] = 12;
			DistanceExtraBits[index++] = 12;
			DistanceExtraBits[index++] = 13;
			DistanceExtraBits[index++] = 13;
		}

		public Inflater () {
			InitializeTables ();
			bytesIn = 0;
			bytesOut = 0;
			bitReader = new BitReader ();
			// 32768 matches the farthest distance the tables allow: base 24577 plus the largest
			// 13-bit extra value, 8191, gives 32768.
			window = new OutputWindow (32768);
			blockState = 0;
		}

		/// <summary>
		/// Finished requires both the final state and an empty window, so no decoded bytes are left
		/// uncollected.
		/// </summary>
		public bool IsFinished () {
			return blockState == 7 && window.FilledCount () == 0;
		}

		public int AvailableOutput () {
			return window.FilledCount ();
		}

		public bool NeedsInput () {
			return bitReader.IsEndOfInput ();
		}

		/// <summary>
		/// Each symbol is decoded only while at least 258 bytes are free, the longest match length,
		/// so a match copy cannot overrun the window. It returns true when the caller should drain
		/// the window or the block ended, and false when input ran out.
		/// </summary>
		private bool DecodeHuffman () {
			int free = window.FreeSpace ();
			while (free >= 258) {
				int symbol;
				if (huffmanState == HuffmanLiteral) {
					// The mask is zero only for literals 0–255. End-of-block 256, length codes 257
					// and above, and -1 for missing input all leave the loop.
					while (((symbol = literalTable.DecodeSymbol (bitReader)) & -256) == 0) {
						window.WriteByte (symbol);
						if ((free = free - 1) < 258) {
							return true;
						}
					}
					if (symbol == -1) {
						return false;
					}
					if (symbol == 256) {
						blockState = 0;
						return true;
					}
					copyLength = LengthBase[symbol - 257];
					extraBits = LengthExtraBits[symbol - 257];
					huffmanState = HuffmanLengthExtra;
				}
				if (huffmanState == HuffmanLengthExtra) {
					if (extraBits > 0) {
						// Bits are dropped only after PeekBits has them all. On a negative result,
						// the reader is untouched and huffmanState stays at 11 for the retry.
						int extra = bitReader.PeekBits (extraBits);
						if (extra < 0) {
							return false;
						}
						copyLength += extra;
						bitReader.DropBits (extraBits);
					}
					huffmanState = HuffmanDistance;
				}
				if (huffmanState == HuffmanDistance) {
					symbol = distanceTable.DecodeSymbol (bitReader);
					if (symbol == -1) {
						return false;
					}
					copyDistance = DistanceBase[symbol];
					extraBits = DistanceExtraBits[symbol];
					huffmanState = HuffmanDistanceExtra;
				}
				if (huffmanState == HuffmanDistanceExtra) {
					// A match longer than the free space waits in state 13 until Inflate has
					// drained the window.
					if (copyLength > free) {
						return true;
					}
					if (extraBits > 0) {
						int extra = bitReader.PeekBits (extraBits);
						if (extra < 0) {
							return false;
						}
						copyDistance += extra;
						bitReader.DropBits (extraBits);
					}
					window.CopyMatch (copyLength, copyDistance);
					free -= copyLength;
					huffmanState = HuffmanLiteral;
				}
			}
			return true;
		}

		protected internal virtual bool DecodeStep () {
			try {
				int header;
				int blockType;
				switch (blockState) {
				case 7:
					return false;
				case 0:
					// lastBlock comes from the previous block's header, so once that block ends,
					// decoding moves to done without reading further.
					if (lastBlock) {
						blockState = 7;
						return false;
					}
					header = bitReader.ReadBits (3);
					if (header == -1) {
						return false;
					}
					// Bit 0 is the final-block flag and bits 1–2 are the type. A header of 5
					// (binary 101) is a final dynamic block; type 3 is rejected.
					lastBlock = (header & 1) == 1;
					blockType = header >> 1;
					switch (blockType) {
					case 0:
						// Stored data starts on a byte boundary, so the rest of the current byte
						// is discarded.
						bitReader.AlignToByte ();
						blockState = 1;
						break;
					case 1:
						literalTable = HuffmanTable.CreateFixedLiteralTree ();
						distanceTable = HuffmanTable.CreateFixedDistanceTree ();
						huffmanState = HuffmanLiteral;
						blockState = 8;
						break;
					case 2:
						blockState = 6;
						dynamicReader = new DynamicHuffmanReader ();
						break;
					default:
						throw new PgpException (101, "Unknown block type.");
					}
					return true;
				case 1:
				case 2:
				case 3:
					if (blockState == 1) {
						storedLength = bitReader.ReadBits (16);
						if (storedLength == -1) {
							return false;
						}
						blockState = 2;
					}
					if (blockState == 2) {
						int complement = bitReader.ReadBits (16);
						if (complement == -1) {
							return false;
						}
						// The complement must mirror the length; a length of 5 requires 65530.
						if (complement != (storedLength ^ 65535)) {
							throw new PgpException (101, "Bad length.");
						}
						blockState = 3;
					}
					// Copies as much as input and window space allow, and storedLength carries the
					// rest into later calls.
					int copied = window.FillFromInput (bitReader, storedLength);
					storedLength -= copied;
					if (storedLength == 0) {
						blockState = 0;
						return true;
					}
					// True keeps stepping while input remains; false asks for more input.
					return !bitReader.IsEndOfInput ();
				case 6:
				case 8:
					if (blockState == 6) {
						// An incomplete table header keeps state 6 and the same dynamicReader, so
						// parsing resumes on the next call.
						if (!dynamicReader.ReadHeader (bitReader)) {
							return false;
						}
						literalTable = dynamicReader.GetLiteralTree ();
						distanceTable = dynamicReader.GetDistanceTree ();
						blockState = 8;
						huffmanState = HuffmanLiteral;
					}
					return DecodeHuffman ();
				default:
					throw new PgpException (199, "End of case statement!");
				}
			} catch (System.Exception) {
				throw new PgpException (101, "Error decoding compressed data.");
			}
		}

		public void SetInput (byte[] data) {
			AddInput (data, 0, data.Length);
		}

		public void AddInput (byte[] data, int offset, int count) {
			bitReader.SetInput (data, offset, count);
			bytesIn += count;
		}

		/// <summary>
		/// The result can fall short of length when input runs out; 0 means either more input is
		/// needed or the stream is finished, which NeedsInput and IsFinished tell apart.
		/// </summary>
		public int Inflate (byte[] output, int offset, int length) {
			if (length <= 0) {
				throw new PgpException (199, "Can't inflate <= 0 bytes of input!");
			}
			int total = 0;
			do {
				int count = window.CopyOut (output, offset, length);
				offset += count;
				total += count;
				bytesOut += count;
				length -= count;
				if (length == 0) {
					// After filling the caller's buffer, decoding continues until the window has
					// bytes or a step makes no progress, so AvailableOutput and IsFinished reflect
					// what is actually decodable.
					while (window.FilledCount () <= 0) {
						if (!DecodeStep ()) {
							break;
						}
					}
					return total;
				}
			} while (DecodeStep () || window.FilledCount () > 0);
			return total;
		}

		public int AvailableInput () {
			return bitReader.BytesRemaining ();
		}

		/// <summary>
		/// Returns the bytes the BitReader still holds, after aligning to a byte boundary.
		/// GZipDecodingStream.Reset pushes these back onto its source.
		/// </summary>
		public byte[] ReadRemaining () {
			byte[] remaining = new byte[bitReader.BytesRemaining ()];
			bitReader.AlignToByte ();
			bitReader.CopyStoredBytes (remaining, 0, remaining.Length);
			return remaining;
		}

		public byte[] ReadBytes (int count) {
			// The count is clamped to the available input, so the returned array can be shorter
			// than requested.
			if (count > AvailableInput ()) {
				count = AvailableInput ();
			}
			byte[] result = new byte[count];
			bitReader.AlignToByte ();
			bitReader.CopyStoredBytes (result, 0, result.Length);
			return result;
		}

		public virtual void ThrowEndedEarly () {
			throw new PgpException (150, "Deflated stream ends early.");
		}
	}
}
