/*
 * Decodes Base64 text incrementally. Each call to c turns a chunk into bytes and keeps an
 * unfinished group of four 6-bit values in quantum for the next call. A static table maps input
 * bytes below 128 to values: a negative entry means the byte is skipped, and 99 is the value that
 * shortens a group's output. RPD creates one of these per message when the headers declare base64
 * transfer encoding.
 */
namespace talvoria
{
    internal sealed class RPl
	{
		/// <summary>
		/// Indexed by input byte value. It is filled once in the static constructor with 128
		/// entries in byte order.
		/// </summary>
		private static sbyte[] DecodeTable;
		private static int DecodeTableLength;

		static RPl()
		{
			DecodeTable = new sbyte[128];
			DecodeTableLength = DecodeTable.Length;
			int index = 0;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = 62;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = 63;
			DecodeTable[index++] = 52;
			DecodeTable[index++] = 53;
			DecodeTable[index++] = 54;
			DecodeTable[index++] = 55;
			DecodeTable[index++] = 56;
			DecodeTable[index++] = 57;
			DecodeTable[index++] = 58;
			DecodeTable[index++] = 59;
			DecodeTable[index++] = 60;
			DecodeTable[index++] = 61;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = 99;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = 0;
			DecodeTable[index++] = 1;
			DecodeTable[index++] = 2;
			DecodeTable[index++] = 3;
			DecodeTable[index++] = 4;
			DecodeTable[index++] = 5;
			DecodeTable[index++] = 6;
			DecodeTable[index++] = 7;
			DecodeTable[index++] = 8;
			DecodeTable[index++] = 9;
			DecodeTable[index++] = 10;
			DecodeTable[index++] = 11;
			DecodeTable[index++] = 12;
			DecodeTable[index++] = 13;
			DecodeTable[index++] = 14;
			DecodeTable[index++] = 15;
			DecodeTable[index++] = 16;
			DecodeTable[index++] = 17;
			DecodeTable[index++] = 18;
			DecodeTable[index++] = 19;
			DecodeTable[index++] = 20;
			DecodeTable[index++] = 21;
			DecodeTable[index++] = 22;
			DecodeTable[index++] = 23;
			DecodeTable[index++] = 24;
			DecodeTable[index++] = 25;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = -1;
			DecodeTable[index++] = 26;
			DecodeTable[index++] = 27;
			DecodeTable[index++] = 28;
			DecodeTable[index++] = 29;
			DecodeTable[index++] = 30;
			DecodeTable[index++] = 31;
			DecodeTable[index++] = 32;
			DecodeTable[index++] = 33;
			DecodeTable[index++] = 34;
			DecodeTable[index++] = 35;
			DecodeTable[index++] = 36;
			DecodeTable[index++] = 37;
			DecodeTable[index++] = 38;
			DecodeTable[index++] = 39;
			DecodeTable[index++] = 40;
			DecodeTable[index++] = 41;
			DecodeTable[index++] = 42;
			DecodeTable[index++] = 43;
			DecodeTable[index++] = 44;
			DecodeTable[index++] = 45;
			DecodeTable[index++] = 46;
			DecodeTable[index++] = 47;
			DecodeTable[index++] = 48;
			DecodeTable[index++] = 49;
			DecodeTable[index++] = 50;
			DecodeTable[index++] = 51;
		}
		/// <summary>
		/// Values collected toward the current group of four. They are kept across calls, so a
		/// group split between chunks completes on the next call.
		/// </summary>
		private sbyte[] quantum = new sbyte[4];
		private int quantumLength = 0;

		/// <summary>
		/// Returns only the bytes of groups completed during this call. A chunk that ends mid-group
		/// returns early with quantumLength kept.
		/// </summary>
		public byte[] c(byte[] data, int offset, int count)
		{
			int end = count + offset;
			RBV result = new RBV();
			int position = offset;
			while (position < end)
			{
				while (quantumLength < 4)
				{
					if (position >= end)
					{
						return result.h();
					}
					// Bytes of 128 or more, and bytes whose table entry is negative, are passed
					// over without error.
					if ((data[position] < DecodeTableLength) && (DecodeTable[data[position]] >= 0))
					{
						quantum[quantumLength++] = DecodeTable[data[position]];
					}
					position++;
				}
				if (quantumLength < 4)
				{
					return result.h();
				}
				// Two trailing 99 values give one byte, one trailing 99 gives two, and otherwise
				// three. For example, values 19, 22, 5 and 46 give (76|1)=77, (352|1)&0xFF=97 and
				// (320|46)&0xFF=110.
				switch (quantum[3] == 99 ? (quantum[2] == 99 ? 1 : 2) : 3)
				{
					case 1:
						result.p((byte)((quantum[0] << 2 | quantum[1] >> 4) & 0xFF));
						break;
					case 2:
						result.p((byte)((quantum[0] << 2 | quantum[1] >> 4) & 0xFF));
						result.p((byte)((quantum[1] << 4 | quantum[2] >> 2) & 0xFF));
						break;
					case 3:
						result.p((byte)((quantum[0] << 2 | quantum[1] >> 4) & 0xFF));
						result.p((byte)((quantum[1] << 4 | quantum[2] >> 2) & 0xFF));
						result.p((byte)((quantum[2] << 6 | quantum[3]) & 0xFF));
						break;
				}
				quantumLength = 0;
			}
			return result.h();
		}
	}
}
