namespace Ixvazo
{

	/// <summary>
	/// Deflate64 variant of the inflater. It uses a 64 KB window, lets the last length code carry
	/// 16 extra bits, and adds two distance codes that reach up to 65536.
	/// </summary>
	internal sealed class Deflate64Decoder : Inflater
	{
		public Deflate64Decoder(): base()
		{
			this.InitializeTables();
			this.bytesIn = 0;
			this.bytesOut = 0;
			this.bitReader = new BitReader();
			// The window must hold the farthest distance, 49153 + (2^14 - 1) = 65536. OutputWindow
			// masks with size - 1, so the size must be a power of two.
			this.window = new OutputWindow(65536);
			this.blockState = 0;
		}
		
		/// <summary>
		/// These tables are static on Inflater, so this writes values shared by every Inflater
		/// instance.
		/// </summary>
		protected internal override void InitializeTables()
		{
			int index = 0;
			// Each base plus its extra-bit range meets the next base. For example, 11 with 1 extra
			// bit covers 11..12, and 227 with 5 extra bits covers 227..258.
			Inflater.LengthBase[index++] = 3;
			Inflater.LengthBase[index++] = 4;
			Inflater.LengthBase[index++] = 5;
			Inflater.LengthBase[index++] = 6;
			Inflater.LengthBase[index++] = 7;
			Inflater.LengthBase[index++] = 8;
			Inflater.LengthBase[index++] = 9;
			Inflater.LengthBase[index++] = 10;
			Inflater.LengthBase[index++] = 11;
			Inflater.LengthBase[index++] = 13;
			Inflater.LengthBase[index++] = 15;
			Inflater.LengthBase[index++] = 17;
			Inflater.LengthBase[index++] = 19;
			Inflater.LengthBase[index++] = 23;
			Inflater.LengthBase[index++] = 27;
			Inflater.LengthBase[index++] = 31;
			Inflater.LengthBase[index++] = 35;
			Inflater.LengthBase[index++] = 43;
			Inflater.LengthBase[index++] = 51;
			Inflater.LengthBase[index++] = 59;
			Inflater.LengthBase[index++] = 67;
			Inflater.LengthBase[index++] = 83;
			Inflater.LengthBase[index++] = 99;
			Inflater.LengthBase[index++] = 115;
			Inflater.LengthBase[index++] = 131;
			Inflater.LengthBase[index++] = 163;
			Inflater.LengthBase[index++] = 195;
			Inflater.LengthBase[index++] = 227;
			// The last length code restarts at 3 and takes the 16 extra bits set below, so one
			// code covers lengths 3..65538.
			Inflater.LengthBase[index++] = 3;
			index = 0;
			Inflater.LengthExtraBits[index++] = 0;
			Inflater.LengthExtraBits[index++] = 0;
			Inflater.LengthExtraBits[index++] = 0;
			Inflater.LengthExtraBits[index++] = 0;
			Inflater.LengthExtraBits[index++] = 0;
			Inflater.LengthExtraBits[index++] = 0;
			Inflater.LengthExtraBits[index++] = 0;
			Inflater.LengthExtraBits[index++] = 0;
			Inflater.LengthExtraBits[index++] = 1;
			Inflater.LengthExtraBits[index++] = 1;
			Inflater.LengthExtraBits[index++] = 1;
			Inflater.LengthExtraBits[index++] = 1;
			Inflater.LengthExtraBits[index++] = 2;
			Inflater.LengthExtraBits[index++] = 2;
			Inflater.LengthExtraBits[index++] = 2;
			Inflater.LengthExtraBits[index++] = 2;
			Inflater.LengthExtraBits[index++] = 3;
			Inflater.LengthExtraBits[index++] = 3;
			Inflater.LengthExtraBits[index++] = 3;
			Inflater.LengthExtraBits[index++] = 3;
			Inflater.LengthExtraBits[index++] = 4;
			Inflater.LengthExtraBits[index++] = 4;
			Inflater.LengthExtraBits[index++] = 4;
			Inflater.LengthExtraBits[index++] = 4;
			Inflater.LengthExtraBits[index++] = 5;
			Inflater.LengthExtraBits[index++] = 5;
			Inflater.LengthExtraBits[index++] = 5;
			Inflater.LengthExtraBits[index++] = 5;
			Inflater.LengthExtraBits[index++] = 16;
			index = 0;
			// There are 32 distance codes. The last two (32769 and 49153, with 14 extra bits each)
			// only fit in the 64 KB window.
			Inflater.DistanceBase[index++] = 1;
			Inflater.DistanceBase[index++] = 2;
			Inflater.DistanceBase[index++] = 3;
			Inflater.DistanceBase[index++] = 4;
			Inflater.DistanceBase[index++] = 5;
			Inflater.DistanceBase[index++] = 7;
			Inflater.DistanceBase[index++] = 9;
			Inflater.DistanceBase[index++] = 13;
			Inflater.DistanceBase[index++] = 17;
			Inflater.DistanceBase[index++] = 25;
			Inflater.DistanceBase[index++] = 33;
			Inflater.DistanceBase[index++] = 49;
			Inflater.DistanceBase[index++] = 65;
			Inflater.DistanceBase[index++] = 97;
			Inflater.DistanceBase[index++] = 129;
			Inflater.DistanceBase[index++] = 193;
			Inflater.DistanceBase[index++] = 257;
			Inflater.DistanceBase[index++] = 385;
			Inflater.DistanceBase[index++] = 513;
			Inflater.DistanceBase[index++] = 769;
			Inflater.DistanceBase[index++] = 1025;
			Inflater.DistanceBase[index++] = 1537;
			Inflater.DistanceBase[index++] = 2049;
			Inflater.DistanceBase[index++] = 3073;
			Inflater.DistanceBase[index++] = 4097;
			Inflater.DistanceBase[index++] = 6145;
			Inflater.DistanceBase[index++] = 8193;
			Inflater.DistanceBase[index++] = 12289;
			Inflater.DistanceBase[index++] = 16385;
			Inflater.DistanceBase[index++] = 24577;
			Inflater.DistanceBase[index++] = 32769;
			Inflater.DistanceBase[index++] = 49153;
			index = 0;
			Inflater.DistanceExtraBits[index++] = 0;
			Inflater.DistanceExtraBits[index++] = 0;
			Inflater.DistanceExtraBits[index++] = 0;
			Inflater.DistanceExtraBits[index++] = 0;
			Inflater.DistanceExtraBits[index++] = 1;
			Inflater.DistanceExtraBits[index++] = 1;
			Inflater.DistanceExtraBits[index++] = 2;
			Inflater.DistanceExtraBits[index++] = 2;
			Inflater.DistanceExtraBits[index++] = 3;
			Inflater.DistanceExtraBits[index++] = 3;
			Inflater.DistanceExtraBits[index++] = 4;
			Inflater.DistanceExtraBits[index++] = 4;
			Inflater.DistanceExtraBits[index++] = 5;
			Inflater.DistanceExtraBits[index++] = 5;
			Inflater.DistanceExtraBits[index++] = 6;
			Inflater.DistanceExtraBits[index++] = 6;
			Inflater.DistanceExtraBits[index++] = 7;
			Inflater.DistanceExtraBits[index++] = 7;
			Inflater.DistanceExtraBits[index++] = 8;
			Inflater.DistanceExtraBits[index++] = 8;
			Inflater.DistanceExtraBits[index++] = 9;
			Inflater.DistanceExtraBits[index++] = 9;
			Inflater.DistanceExtraBits[index++] = 10;
			Inflater.DistanceExtraBits[index++] = 10;
			Inflater.DistanceExtraBits[index++] = 11;
			Inflater.DistanceExtraBits[index++] = 11;
			Inflater.DistanceExtraBits[index++] = 12;
			Inflater.DistanceExtraBits[index++] = 12;
			Inflater.DistanceExtraBits[index++] = 13;
			Inflater.DistanceExtraBits[index++] = 13;
			Inflater.DistanceExtraBits[index++] = 14;
			Inflater.DistanceExtraBits[index++] = 14;
		}
	}
}
