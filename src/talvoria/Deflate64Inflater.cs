/*
 * Sets up an inflater for Deflate64 with a 65536-byte output window and a new BitInput. It uses
 * length and distance tables that kG copies over the static tables in RAf.
 */
using System;
namespace talvoria
{
	internal sealed class Deflate64Inflater : RAf
	{
		public Deflate64Inflater()
		{
			this.kG();
			j = 0;
			kss = 0;
			ksq = new BitInput();
			t = new OutputWindow(65536);
			u = 0;
		}

		protected internal override void kG()
		{
			// The last length entry, base 3 with 16 extra bits, is the Deflate64 long-match code.
			// The largest distance is 49153 plus 14 extra bits, i.e. up to 65536.
			int[] lengthBase = new int[]
			{
				3, 4, 5, 6, 7, 8, 9, 10, 11, 13,
				15, 17, 19, 23, 27, 31, 35, 43, 51, 59,
				67, 83, 99, 115, 131, 163, 195, 227, 3
			};
			int[] lengthExtraBits = new int[]
			{
				0, 0, 0, 0, 0, 0, 0, 0, 1, 1,
				1, 1, 2, 2, 2, 2, 3, 3, 3, 3,
				4, 4, 4, 4, 5, 5, 5, 5, 16
			};
			int[] distanceBase = new int[]
			{
				1, 2, 3, 4, 5, 7, 9, 13, 17, 25,
				33, 49, 65, 97, 129, 193, 257, 385, 513, 769,
				1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577,
				32769, 49153
			};
			int[] distanceExtraBits = new int[]
			{
				0, 0, 0, 0, 1, 1, 2, 2, 3, 3,
				4, 4, 5, 5, 6, 6, 7, 7, 8, 8,
				9, 9, 10, 10, 11, 11, 12, 12, 13, 13,
				14, 14
			};
			// These copies overwrite static arrays, so they change the tables for every RAf
			// instance.
			Array.Copy(lengthBase, RAf.ksj, lengthBase.Length);
			Array.Copy(lengthExtraBits, RAf.ksk, lengthExtraBits.Length);
			Array.Copy(distanceBase, RAf.ksl, distanceBase.Length);
			Array.Copy(distanceExtraBits, RAf.ksm, distanceExtraBits.Length);
		}
	}
}
