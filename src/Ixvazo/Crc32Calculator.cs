namespace Ixvazo
{
	/// <summary>
	/// Running CRC-32 (polynomial 0xEDB88320, pre- and post-inverted), as used by zip and 7z.
	/// </summary>
	internal sealed class Crc32Calculator
	{
		private static readonly uint[] Table = CreateTable();
		private uint crc = 0xFFFFFFFFu;

		private static uint[] CreateTable()
		{
			uint[] table = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint value = i;
				for (int bit = 0; bit < 8; bit++)
				{
					value = (value & 1) != 0 ? (value >> 1) ^ 0xEDB88320u : value >> 1;
				}
				table[i] = value;
			}
			return table;
		}

		internal void Reset()
		{
			crc = 0xFFFFFFFFu;
		}

		internal void Add(byte value)
		{
			crc = Table[(crc ^ value) & 0xFF] ^ (crc >> 8);
		}
		internal void Update(byte value) { Add(value); }

		internal void Add(byte[] buffer, uint offset, uint length)
		{
			uint end = offset + length;
			for (uint i = offset; i < end; i++)
			{
				crc = Table[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
			}
		}
		internal void Update(byte[] buffer, uint offset, uint length) { Add(buffer, offset, length); }

		/// <summary>The checksum of the bytes added since the last reset.</summary>
		internal uint GetChecksum()
		{
			return crc ^ 0xFFFFFFFFu;
		}
		internal uint GetValue() { return GetChecksum(); }
	}
}
