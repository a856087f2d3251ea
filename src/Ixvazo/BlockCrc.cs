namespace Ixvazo
{
	/// <summary>
	/// Running CRC-32 of a bzip2 block: polynomial 0x04C11DB7, most significant bit first,
	/// pre- and post-inverted.
	/// </summary>
	internal sealed class BlockCrc
	{
		private static readonly int[] Table = CreateTable();
		private int crc = -1;

		private static int[] CreateTable()
		{
			int[] table = new int[256];
			for (int i = 0; i < 256; i++)
			{
				uint value = (uint)i << 24;
				for (int bit = 0; bit < 8; bit++)
				{
					value = (value & 0x80000000u) != 0 ? (value << 1) ^ 0x04C11DB7u : value << 1;
				}
				table[i] = (int)value;
			}
			return table;
		}

		internal void Reset()
		{
			crc = -1;
		}

		/// <summary>Adds the low eight bits of value.</summary>
		internal void Update(int value)
		{
			crc = (crc << 8) ^ Table[((crc >> 24) ^ value) & 0xFF];
		}

		internal int GetFinalCrc()
		{
			return ~crc;
		}
	}
}
