namespace Ixvazo
{
	/// <summary>
	/// Rijndael block primitive for 16, 24 and 32-byte blocks and 16, 24 and 32-byte keys. A
	/// schedule holds the expanded key as big-endian words, blockSize / 4 words per round key;
	/// encryption and decryption use the same expanded key, decryption walking it backwards.
	/// </summary>
	internal sealed class RijndaelCore : BlockCipherAlgorithm
	{
		private static readonly byte[] SBox = new byte[256];
		private static readonly byte[] InverseSBox = new byte[256];

		static RijndaelCore()
		{
			// The S-box is the multiplicative inverse in GF(2^8) followed by the affine map.
			for (int x = 0; x < 256; x++)
			{
				byte inverse = x == 0 ? (byte)0 : Power((byte)x, 254);
				int s = inverse;
				int result = inverse;
				for (int i = 0; i < 4; i++)
				{
					s = ((s << 1) | (s >> 7)) & 0xFF;
					result ^= s;
				}
				result ^= 0x63;
				SBox[x] = (byte)result;
				InverseSBox[result] = (byte)x;
			}
		}

		private static byte Multiply(byte a, byte b)
		{
			int result = 0;
			int aa = a;
			int bb = b;
			while (bb != 0)
			{
				if ((bb & 1) != 0)
				{
					result ^= aa;
				}
				aa <<= 1;
				if ((aa & 0x100) != 0)
				{
					aa ^= 0x11B;
				}
				bb >>= 1;
			}
			return (byte)result;
		}

		private static byte Power(byte a, int exponent)
		{
			byte result = 1;
			byte b = a;
			while (exponent > 0)
			{
				if ((exponent & 1) != 0)
				{
					result = Multiply(result, b);
				}
				b = Multiply(b, b);
				exponent >>= 1;
			}
			return result;
		}

		private static uint SubWord(uint word)
		{
			return (uint)(SBox[word >> 24] << 24 | SBox[(word >> 16) & 0xFF] << 16 | SBox[(word >> 8) & 0xFF] << 8 | SBox[word & 0xFF]);
		}

		/// <summary>
		/// Expands key for blocks of blockSize bytes into both schedules and returns the round
		/// count (the larger of key and block words, plus 6).
		/// </summary>
		internal static int ExpandKey(byte[] key, int blockSize, uint[] encryptSchedule, uint[] decryptSchedule)
		{
			int nk = key.Length / 4;
			int nb = blockSize / 4;
			if ((nk != 4 && nk != 6 && nk != 8) || key.Length % 4 != 0)
			{
				throw new CryptoException2("Invalid key size.");
			}
			if (nb != 4 && nb != 6 && nb != 8)
			{
				throw new CryptoException2("Invalid block size.");
			}
			int rounds = (nk > nb ? nk : nb) + 6;
			int total = nb * (rounds + 1);
			uint[] w = new uint[total];
			for (int i = 0; i < nk; i++)
			{
				w[i] = (uint)(key[4 * i] << 24 | key[4 * i + 1] << 16 | key[4 * i + 2] << 8 | key[4 * i + 3]);
			}
			byte rcon = 1;
			for (int i = nk; i < total; i++)
			{
				uint temp = w[i - 1];
				if (i % nk == 0)
				{
					temp = SubWord((temp << 8) | (temp >> 24)) ^ ((uint)rcon << 24);
					rcon = Multiply(rcon, 2);
				}
				else if (nk > 6 && i % nk == 4)
				{
					temp = SubWord(temp);
				}
				w[i] = w[i - nk] ^ temp;
			}
			System.Array.Copy(w, 0, encryptSchedule, 0, total);
			System.Array.Copy(w, 0, decryptSchedule, 0, total);
			return rounds;
		}

		private static void AddRoundKey(byte[] block, uint[] schedule, int round, int nb)
		{
			for (int c = 0; c < nb; c++)
			{
				uint word = schedule[round * nb + c];
				block[4 * c] ^= (byte)(word >> 24);
				block[4 * c + 1] ^= (byte)(word >> 16);
				block[4 * c + 2] ^= (byte)(word >> 8);
				block[4 * c + 3] ^= (byte)word;
			}
		}

		private static int Shift(int row, int nb)
		{
			if (nb == 8 && row >= 2)
			{
				return row + 1;
			}
			return row;
		}

		private static void ShiftRows(byte[] block, int nb, bool inverse)
		{
			byte[] copy = (byte[])block.Clone();
			for (int r = 1; r < 4; r++)
			{
				int shift = Shift(r, nb);
				for (int c = 0; c < nb; c++)
				{
					if (inverse)
					{
						block[r + 4 * ((c + shift) % nb)] = copy[r + 4 * c];
					}
					else
					{
						block[r + 4 * c] = copy[r + 4 * ((c + shift) % nb)];
					}
				}
			}
		}

		private static void MixColumns(byte[] block, int nb, bool inverse)
		{
			for (int c = 0; c < nb; c++)
			{
				byte a0 = block[4 * c];
				byte a1 = block[4 * c + 1];
				byte a2 = block[4 * c + 2];
				byte a3 = block[4 * c + 3];
				if (inverse)
				{
					block[4 * c] = (byte)(Multiply(a0, 14) ^ Multiply(a1, 11) ^ Multiply(a2, 13) ^ Multiply(a3, 9));
					block[4 * c + 1] = (byte)(Multiply(a0, 9) ^ Multiply(a1, 14) ^ Multiply(a2, 11) ^ Multiply(a3, 13));
					block[4 * c + 2] = (byte)(Multiply(a0, 13) ^ Multiply(a1, 9) ^ Multiply(a2, 14) ^ Multiply(a3, 11));
					block[4 * c + 3] = (byte)(Multiply(a0, 11) ^ Multiply(a1, 13) ^ Multiply(a2, 9) ^ Multiply(a3, 14));
				}
				else
				{
					block[4 * c] = (byte)(Multiply(a0, 2) ^ Multiply(a1, 3) ^ a2 ^ a3);
					block[4 * c + 1] = (byte)(a0 ^ Multiply(a1, 2) ^ Multiply(a2, 3) ^ a3);
					block[4 * c + 2] = (byte)(a0 ^ a1 ^ Multiply(a2, 2) ^ Multiply(a3, 3));
					block[4 * c + 3] = (byte)(Multiply(a0, 3) ^ a1 ^ a2 ^ Multiply(a3, 2));
				}
			}
		}

		private static void SubBytes(byte[] block, int length, byte[] box)
		{
			for (int i = 0; i < length; i++)
			{
				block[i] = box[block[i]];
			}
		}

		/// <summary>
		/// Encrypts the first blockSize bytes of block in place.
		/// </summary>
		internal static void EncryptBlock(byte[] block, uint[] schedule, int rounds, int blockSize)
		{
			int nb = blockSize / 4;
			byte[] state = new byte[blockSize];
			System.Array.Copy(block, 0, state, 0, blockSize);
			AddRoundKey(state, schedule, 0, nb);
			for (int round = 1; round <= rounds; round++)
			{
				SubBytes(state, blockSize, SBox);
				ShiftRows(state, nb, false);
				if (round != rounds)
				{
					MixColumns(state, nb, false);
				}
				AddRoundKey(state, schedule, round, nb);
			}
			System.Array.Copy(state, 0, block, 0, blockSize);
		}

		/// <summary>
		/// Decrypts the first blockSize bytes of block in place.
		/// </summary>
		internal static void DecryptBlock(byte[] block, uint[] schedule, int rounds, int blockSize)
		{
			int nb = blockSize / 4;
			byte[] state = new byte[blockSize];
			System.Array.Copy(block, 0, state, 0, blockSize);
			AddRoundKey(state, schedule, rounds, nb);
			for (int round = rounds - 1; round >= 0; round--)
			{
				ShiftRows(state, nb, true);
				SubBytes(state, blockSize, InverseSBox);
				AddRoundKey(state, schedule, round, nb);
				if (round != 0)
				{
					MixColumns(state, nb, true);
				}
			}
			System.Array.Copy(state, 0, block, 0, blockSize);
		}
	}
}
