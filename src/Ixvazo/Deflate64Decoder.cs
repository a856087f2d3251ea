/*
 * Decodes Deflate64 streams by reusing the Inflater machinery with Deflate64's own length and
 * distance tables and a 64 KiB history window. The constructor fills the tables through the
 * overridden InitializeTables. It then zeroes the byte counters and block state and creates a new
 * bit reader and output window, so each instance starts decoding from the first block.
 */
namespace Ixvazo
{

	internal sealed class Deflate64Decoder : Inflater
	{
		public Deflate64Decoder(): base()
		{
			this.InitializeTables();
			this.bytesIn = 0;
			this.bytesOut = 0;
			this.bitReader = new BitReader();
			// The window holds 65536 bytes because the farthest distance the tables below can
			// express is 49153 plus 14 extra bits, that is 49153 + 16383 = 65536. A smaller window
			// could not reach the oldest bytes such a match refers to.
			this.window = new OutputWindow(65536);
			this.blockState = 0;
		}
		
		/// <summary>
		/// Fills this instance's tables with the Deflate64 values.
		/// </summary>
		protected internal override void InitializeTables()
		{
			// One index counter is reused and reset to 0 before each table, so every table fills
			// from its first slot in code order. LengthBase and LengthExtraBits get 29 entries
			// each, and the two distance tables get 32 each.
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
			// The last length code differs from plain Deflate: its base is 3 rather than 258, and
			// it pairs with the 16 extra bits set below, so it yields lengths from 3 through 3 +
			// 65535 = 65538.
			LengthBase[index++] = 3;
			index = 0;
			LengthExtraBits[index++] = 0;
			LengthExtraBits[index++] = 0;
			LengthExtraBits[index++] = 0;
			LengthExtraBits[index++] = 0;
			LengthExtraBits[index++] = 0;
			LengthExtraBits[index++] = 0;
			LengthExtraBits[index++] = 0;
			LengthExtraBits[index++] = 0;
			// Extra bits select an offset added to the base. For example, the ninth code has base
			// 11 and one extra bit, giving length 11 or 12, and the next base, 13, follows on
			// directly without a gap.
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
			LengthExtraBits[index++] = 16;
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
			// The last two distance codes, with bases 32769 and 49153, extend the table beyond
			// plain Deflate's 30 entries so that references can reach past 32 KiB into the 64 KiB
			// window.
			DistanceBase[index++] = 32769;
			DistanceBase[index++] = 49153;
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
			DistanceExtraBits[index++] = 14;
			DistanceExtraBits[index++] = 14;
		}
	}
}
