namespace Ixvazo
{
	/// <summary>
	/// XTEA block primitive. Key and block words are big-endian; rounds counts Feistel rounds, so
	/// the usual 64 gives 32 cycles. The selector argument is carried for the transforms; every
	/// value runs the same XTEA schedule.
	/// </summary>
	internal sealed class TeaCore : XteaTransform
	{
		private const uint Delta = 0x9E3779B9;

		private static uint ReadWord(byte[] buffer, int offset)
		{
			return (uint)(buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3]);
		}

		private static void WriteWord(uint value, byte[] buffer, int offset)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}

		internal static void LoadKey(byte[] key, uint[] words)
		{
			for (int i = 0; i < 4; i++)
			{
				words[i] = ReadWord(key, i * 4);
			}
		}

		private static int Cycles(int rounds)
		{
			return rounds <= 0 ? 32 : (rounds + 1) / 2;
		}

		internal static void EncryptBlock(byte[] block, uint[] key, int variant, int rounds)
		{
			uint v0 = ReadWord(block, 0);
			uint v1 = ReadWord(block, 4);
			uint sum = 0;
			int cycles = Cycles(rounds);
			for (int i = 0; i < cycles; i++)
			{
				v0 += (((v1 << 4) ^ (v1 >> 5)) + v1) ^ (sum + key[sum & 3]);
				sum += Delta;
				v1 += (((v0 << 4) ^ (v0 >> 5)) + v0) ^ (sum + key[(sum >> 11) & 3]);
			}
			WriteWord(v0, block, 0);
			WriteWord(v1, block, 4);
		}

		internal static void DecryptBlock(byte[] block, uint[] key, int variant, int rounds)
		{
			uint v0 = ReadWord(block, 0);
			uint v1 = ReadWord(block, 4);
			int cycles = Cycles(rounds);
			uint sum = unchecked(Delta * (uint)cycles);
			for (int i = 0; i < cycles; i++)
			{
				v1 -= (((v0 << 4) ^ (v0 >> 5)) + v0) ^ (sum + key[(sum >> 11) & 3]);
				sum -= Delta;
				v0 -= (((v1 << 4) ^ (v1 >> 5)) + v1) ^ (sum + key[sum & 3]);
			}
			WriteWord(v0, block, 0);
			WriteWord(v1, block, 4);
		}
	}
}
