namespace Ixvazo
{
	/// <summary>
	/// Twofish block primitive behind Block128Cipher. ExpandKey fills the 40 round keys and the
	/// four key-dependent S-boxes, each already multiplied by its MDS column (256 words per
	/// byte position), so g is four lookups. Keys shorter than 16, 24 or 32 bytes are zero-padded
	/// to the next of these sizes.
	/// </summary>
	internal sealed class Block16Core : Block128Cipher
	{
		private static readonly byte[,] Q0Tables = {
			{ 0x8, 0x1, 0x7, 0xD, 0x6, 0xF, 0x3, 0x2, 0x0, 0xB, 0x5, 0x9, 0xE, 0xC, 0xA, 0x4 },
			{ 0xE, 0xC, 0xB, 0x8, 0x1, 0x2, 0x3, 0x5, 0xF, 0x4, 0xA, 0x6, 0x7, 0x0, 0x9, 0xD },
			{ 0xB, 0xA, 0x5, 0xE, 0x6, 0xD, 0x9, 0x0, 0xC, 0x8, 0xF, 0x3, 0x2, 0x4, 0x7, 0x1 },
			{ 0xD, 0x7, 0xF, 0x4, 0x1, 0x2, 0x6, 0xE, 0x9, 0xB, 0x3, 0x0, 0x8, 0x5, 0xC, 0xA }
		};

		private static readonly byte[,] Q1Tables = {
			{ 0x2, 0x8, 0xB, 0xD, 0xF, 0x7, 0x6, 0xE, 0x3, 0x1, 0x9, 0x4, 0x0, 0xA, 0xC, 0x5 },
			{ 0x1, 0xE, 0x2, 0xB, 0x4, 0xC, 0x3, 0x7, 0x6, 0xD, 0xA, 0x5, 0xF, 0x9, 0x0, 0x8 },
			{ 0x4, 0xC, 0x7, 0x5, 0x1, 0x6, 0x9, 0xA, 0x0, 0xE, 0xD, 0x8, 0x2, 0xB, 0x3, 0xF },
			{ 0xB, 0x9, 0x5, 0x1, 0xC, 0x3, 0xD, 0xE, 0x6, 0x4, 0x7, 0xF, 0x2, 0x0, 0x8, 0xA }
		};

		private static readonly byte[,] Mds = {
			{ 0x01, 0xEF, 0x5B, 0x5B },
			{ 0x5B, 0xEF, 0xEF, 0x01 },
			{ 0xEF, 0x5B, 0x01, 0xEF },
			{ 0xEF, 0x01, 0xEF, 0x5B }
		};

		private static readonly byte[,] Rs = {
			{ 0x01, 0xA4, 0x55, 0x87, 0x5A, 0x58, 0xDB, 0x9E },
			{ 0xA4, 0x56, 0x82, 0xF3, 0x1E, 0xC6, 0x68, 0xE5 },
			{ 0x02, 0xA1, 0xFC, 0xC1, 0x47, 0xAE, 0x3D, 0x19 },
			{ 0xA4, 0x55, 0x87, 0x5A, 0x58, 0xDB, 0x9E, 0x03 }
		};

		private static readonly byte[] Q0 = BuildPermutation(Q0Tables);
		private static readonly byte[] Q1 = BuildPermutation(Q1Tables);

		private static byte[] BuildPermutation(byte[,] t)
		{
			byte[] q = new byte[256];
			for (int x = 0; x < 256; x++)
			{
				int a0 = x >> 4;
				int b0 = x & 15;
				int a1 = a0 ^ b0;
				int b1 = (a0 ^ ((b0 >> 1) | (b0 << 3)) ^ (8 * a0)) & 15;
				int a2 = t[0, a1];
				int b2 = t[1, b1];
				int a3 = a2 ^ b2;
				int b3 = (a2 ^ ((b2 >> 1) | (b2 << 3)) ^ (8 * a2)) & 15;
				int a4 = t[2, a3];
				int b4 = t[3, b3];
				q[x] = (byte)(16 * b4 + a4);
			}
			return q;
		}

		private static byte Multiply(int a, int b, int polynomial)
		{
			int result = 0;
			while (b != 0)
			{
				if ((b & 1) != 0)
				{
					result ^= a;
				}
				a <<= 1;
				if ((a & 0x100) != 0)
				{
					a ^= polynomial;
				}
				b >>= 1;
			}
			return (byte)result;
		}

		private static uint MdsColumn(int column, byte value)
		{
			uint result = 0;
			for (int row = 0; row < 4; row++)
			{
				result |= (uint)Multiply(Mds[row, column], value, 0x169) << (8 * row);
			}
			return result;
		}

		private static byte Key(uint[] words, int index, int position)
		{
			return (byte)(words[index] >> (8 * position));
		}

		/// <summary>
		/// The q-box chain of h for one byte position, keyed by the word list (k words).
		/// </summary>
		private static byte Chain(int position, byte y, uint[] list, int k)
		{
			if (k == 4)
			{
				y = (byte)((position == 0 || position == 3 ? Q1[y] : Q0[y]) ^ Key(list, 3, position));
			}
			if (k >= 3)
			{
				y = (byte)((position <= 1 ? Q1[y] : Q0[y]) ^ Key(list, 2, position));
			}
			switch (position)
			{
				case 0:
					return Q1[Q0[Q0[y] ^ Key(list, 1, 0)] ^ Key(list, 0, 0)];
				case 1:
					return Q0[Q0[Q1[y] ^ Key(list, 1, 1)] ^ Key(list, 0, 1)];
				case 2:
					return Q1[Q1[Q0[y] ^ Key(list, 1, 2)] ^ Key(list, 0, 2)];
				default:
					return Q0[Q1[Q1[y] ^ Key(list, 1, 3)] ^ Key(list, 0, 3)];
			}
		}

		private static uint H(uint x, uint[] list, int k)
		{
			uint result = 0;
			for (int position = 0; position < 4; position++)
			{
				result ^= MdsColumn(position, Chain(position, (byte)(x >> (8 * position)), list, k));
			}
			return result;
		}

		private static uint RotateLeft(uint x, int n)
		{
			return (x << n) | (x >> (32 - n));
		}

		internal static void ExpandKey(byte[] key, uint[] roundKeys, uint[] sBoxes)
		{
			int length = key.Length <= 16 ? 16 : key.Length <= 24 ? 24 : 32;
			byte[] padded = new byte[length];
			System.Array.Copy(key, padded, System.Math.Min(key.Length, 32));
			int k = length / 8;
			uint[] even = new uint[k];
			uint[] odd = new uint[k];
			uint[] sKey = new uint[k];
			for (int i = 0; i < k; i++)
			{
				even[i] = (uint)(padded[8 * i] | padded[8 * i + 1] << 8 | padded[8 * i + 2] << 16 | padded[8 * i + 3] << 24);
				odd[i] = (uint)(padded[8 * i + 4] | padded[8 * i + 5] << 8 | padded[8 * i + 6] << 16 | padded[8 * i + 7] << 24);
				uint s = 0;
				for (int row = 0; row < 4; row++)
				{
					int sum = 0;
					for (int column = 0; column < 8; column++)
					{
						sum ^= Multiply(Rs[row, column], padded[8 * i + column], 0x14D);
					}
					s |= (uint)sum << (8 * row);
				}
				sKey[k - 1 - i] = s;
			}
			const uint rho = 0x01010101;
			for (int i = 0; i < 20; i++)
			{
				uint a = H((uint)(2 * i) * rho, even, k);
				uint b = RotateLeft(H((uint)(2 * i + 1) * rho, odd, k), 8);
				roundKeys[2 * i] = a + b;
				roundKeys[2 * i + 1] = RotateLeft(a + 2 * b, 9);
			}
			for (int position = 0; position < 4; position++)
			{
				for (int x = 0; x < 256; x++)
				{
					sBoxes[256 * position + x] = MdsColumn(position, Chain(position, (byte)x, sKey, k));
				}
			}
		}

		private static uint G(uint x, uint[] sBoxes)
		{
			return sBoxes[x & 0xFF] ^ sBoxes[256 + ((x >> 8) & 0xFF)] ^ sBoxes[512 + ((x >> 16) & 0xFF)] ^ sBoxes[768 + (x >> 24)];
		}

		private static uint ReadWord(byte[] block, int offset)
		{
			return (uint)(block[offset] | block[offset + 1] << 8 | block[offset + 2] << 16 | block[offset + 3] << 24);
		}

		private static void WriteWord(uint value, byte[] block, int offset)
		{
			block[offset] = (byte)value;
			block[offset + 1] = (byte)(value >> 8);
			block[offset + 2] = (byte)(value >> 16);
			block[offset + 3] = (byte)(value >> 24);
		}

		internal static void EncryptBlock(byte[] block, uint[] roundKeys, uint[] sBoxes)
		{
			uint r0 = ReadWord(block, 0) ^ roundKeys[0];
			uint r1 = ReadWord(block, 4) ^ roundKeys[1];
			uint r2 = ReadWord(block, 8) ^ roundKeys[2];
			uint r3 = ReadWord(block, 12) ^ roundKeys[3];
			for (int round = 0; round < 16; round++)
			{
				uint t0 = G(r0, sBoxes);
				uint t1 = G(RotateLeft(r1, 8), sBoxes);
				uint f0 = t0 + t1 + roundKeys[2 * round + 8];
				uint f1 = t0 + 2 * t1 + roundKeys[2 * round + 9];
				uint n2 = RotateLeft(r2 ^ f0, 31);
				uint n3 = RotateLeft(r3, 1) ^ f1;
				r2 = r0;
				r3 = r1;
				r0 = n2;
				r1 = n3;
			}
			WriteWord(r2 ^ roundKeys[4], block, 0);
			WriteWord(r3 ^ roundKeys[5], block, 4);
			WriteWord(r0 ^ roundKeys[6], block, 8);
			WriteWord(r1 ^ roundKeys[7], block, 12);
		}

		internal static void DecryptBlock(byte[] block, uint[] roundKeys, uint[] sBoxes)
		{
			uint r2 = ReadWord(block, 0) ^ roundKeys[4];
			uint r3 = ReadWord(block, 4) ^ roundKeys[5];
			uint r0 = ReadWord(block, 8) ^ roundKeys[6];
			uint r1 = ReadWord(block, 12) ^ roundKeys[7];
			for (int round = 15; round >= 0; round--)
			{
				uint n2 = r0;
				uint n3 = r1;
				r0 = r2;
				r1 = r3;
				uint t0 = G(r0, sBoxes);
				uint t1 = G(RotateLeft(r1, 8), sBoxes);
				uint f0 = t0 + t1 + roundKeys[2 * round + 8];
				uint f1 = t0 + 2 * t1 + roundKeys[2 * round + 9];
				r2 = RotateLeft(n2, 1) ^ f0;
				r3 = RotateLeft(n3 ^ f1, 31);
			}
			WriteWord(r0 ^ roundKeys[0], block, 0);
			WriteWord(r1 ^ roundKeys[1], block, 4);
			WriteWord(r2 ^ roundKeys[2], block, 8);
			WriteWord(r3 ^ roundKeys[3], block, 12);
		}
	}
}
