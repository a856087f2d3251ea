using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// XXTEA (corrected block TEA): the block is the whole IV length, any multiple of 32 bits from
	/// 64 up; key and data words are big-endian and the round count is 6 + 52 / words.
	/// </summary>
	internal sealed class VariableBlockCore : SymmetricCipherBase
	{
		private const uint Delta = 0x9E3779B9;

		public VariableBlockCore()
		{
			LegalKeySizesValue = new KeySizes[] { new KeySizes(128, 128, 0) };
			LegalBlockSizesValue = new KeySizes[] { new KeySizes(64, 65536, 32) };
			BlockSizeValue = 64;
			FeedbackSizeValue = 64;
			KeySizeValue = 128;
			ModeValue = CipherMode.CBC;
			PaddingValue = PaddingMode.None;
		}

		public override void GenerateKey()
		{
			SetKeyBytes(CryptoUtilities.GenerateRandomBytes(KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			SetIV(CryptoUtilities.GenerateRandomBytes(BlockSizeValue / 8));
		}

		/// <summary>
		/// The IV length sets the block size, so a missing IV gets a zero one of BlockSize bits.
		/// </summary>
		public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
		{
			return new VariableBlockModeTransform(key, iv ?? new byte[BlockSizeValue / 8], ModeValue, PaddingValue, FeedbackSizeValue);
		}

		public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
		{
			return new VariableBlockEcbTransform(key, iv ?? new byte[BlockSizeValue / 8], ModeValue, PaddingValue, FeedbackSizeValue);
		}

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

		private static uint[] ReadWords(byte[] block)
		{
			uint[] v = new uint[block.Length / 4];
			for (int i = 0; i < v.Length; i++)
			{
				v[i] = ReadWord(block, i * 4);
			}
			return v;
		}

		private static void WriteWords(uint[] v, byte[] block)
		{
			for (int i = 0; i < v.Length; i++)
			{
				WriteWord(v[i], block, i * 4);
			}
		}

		private static uint Mix(uint y, uint z, uint sum, uint[] key, int p, uint e)
		{
			return (((z >> 5) ^ (y << 2)) + ((y >> 3) ^ (z << 4))) ^ ((sum ^ y) + (key[(p & 3) ^ (int)e] ^ z));
		}

		internal static void EncryptBlock(byte[] block, uint[] key)
		{
			uint[] v = ReadWords(block);
			int n = v.Length;
			int rounds = 6 + 52 / n;
			uint sum = 0;
			uint z = v[n - 1];
			while (rounds-- > 0)
			{
				sum += Delta;
				uint e = (sum >> 2) & 3;
				int p;
				for (p = 0; p < n - 1; p++)
				{
					z = v[p] += Mix(v[p + 1], z, sum, key, p, e);
				}
				z = v[n - 1] += Mix(v[0], z, sum, key, p, e);
			}
			WriteWords(v, block);
		}

		internal static void DecryptBlock(byte[] block, uint[] key)
		{
			uint[] v = ReadWords(block);
			int n = v.Length;
			int rounds = 6 + 52 / n;
			uint sum = unchecked((uint)rounds * Delta);
			uint y = v[0];
			while (rounds-- > 0)
			{
				uint e = (sum >> 2) & 3;
				int p;
				for (p = n - 1; p > 0; p--)
				{
					y = v[p] -= Mix(y, v[p - 1], sum, key, p, e);
				}
				y = v[0] -= Mix(y, v[n - 1], sum, key, p, e);
				sum -= Delta;
			}
			WriteWords(v, block);
		}
	}
}
