using System;
using System.Numerics;
using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// Blowfish: 64-bit block, 32 to 448-bit key, CBC with no padding by default. The initial
	/// P-array and S-boxes are the hexadecimal digits of pi after the point, computed once. F is
	/// the bcrypt hash of a 64-byte password hash and a 64-byte salt hash into 32 bytes.
	/// </summary>
	internal sealed class BlowfishAlgorithm : SymmetricCipherBase
	{
		private static readonly uint[] InitialState = ComputePiWords(18 + 1024);

		public BlowfishAlgorithm()
		{
			LegalKeySizesValue = new KeySizes[] { new KeySizes(32, 448, 8) };
			LegalBlockSizesValue = new KeySizes[] { new KeySizes(64, 64, 0) };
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

		public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
		{
			return new BlowfishDecryptor(key, iv, ModeValue, PaddingValue, FeedbackSizeValue);
		}

		public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
		{
			return new BlowfishEncryptor(key, iv, ModeValue, PaddingValue, FeedbackSizeValue);
		}

		/// <summary>
		/// The first count 32-bit words of the fraction of pi, by Machin's formula in fixed point.
		/// </summary>
		private static uint[] ComputePiWords(int count)
		{
			int bits = count * 32 + 64;
			BigInteger one = BigInteger.One << bits;
			BigInteger pi = 16 * ArcTangentInverse(5, one) - 4 * ArcTangentInverse(239, one);
			BigInteger fraction = pi - (3 * one);
			fraction >>= 64;
			uint[] words = new uint[count];
			for (int i = count - 1; i >= 0; i--)
			{
				words[i] = (uint)(fraction & 0xFFFFFFFF);
				fraction >>= 32;
			}
			return words;
		}

		private static BigInteger ArcTangentInverse(int x, BigInteger one)
		{
			BigInteger power = one / x;
			BigInteger sum = power;
			BigInteger square = x * x;
			int n = 1;
			bool subtract = true;
			while (!power.IsZero)
			{
				power /= square;
				n += 2;
				BigInteger term = power / n;
				sum = subtract ? sum - term : sum + term;
				subtract = !subtract;
			}
			return sum;
		}

		/// <summary>
		/// Fresh state: 18 P entries followed by the four 256-entry S-boxes.
		/// </summary>
		internal static uint[] CreateState()
		{
			return (uint[])InitialState.Clone();
		}

		private static uint Round(uint[] state, uint x)
		{
			return ((state[18 + (int)(x >> 24)] + state[274 + (int)((x >> 16) & 0xFF)]) ^ state[530 + (int)((x >> 8) & 0xFF)]) + state[786 + (int)(x & 0xFF)];
		}

		private static void Encipher(uint[] state, ref uint left, ref uint right)
		{
			uint l = left;
			uint r = right;
			for (int i = 0; i < 16; i += 2)
			{
				l ^= state[i];
				r ^= Round(state, l);
				r ^= state[i + 1];
				l ^= Round(state, r);
			}
			l ^= state[16];
			r ^= state[17];
			left = r;
			right = l;
		}

		private static void Decipher(uint[] state, ref uint left, ref uint right)
		{
			uint l = left;
			uint r = right;
			for (int i = 16; i > 0; i -= 2)
			{
				l ^= state[i + 1];
				r ^= Round(state, l);
				r ^= state[i];
				l ^= Round(state, r);
			}
			l ^= state[1];
			r ^= state[0];
			left = r;
			right = l;
		}

		private static uint StreamWord(byte[] data, ref int position)
		{
			uint word = 0;
			for (int i = 0; i < 4; i++)
			{
				if (position >= data.Length)
				{
					position = 0;
				}
				word = (word << 8) | data[position++];
			}
			return word;
		}

		/// <summary>
		/// Key schedule; with data, the data stream is also mixed into every encryption
		/// (the expensive variant used by bcrypt).
		/// </summary>
		internal static void ExpandState(uint[] state, byte[] data, byte[] key)
		{
			int position = 0;
			for (int i = 0; i < 18; i++)
			{
				state[i] ^= StreamWord(key, ref position);
			}
			position = 0;
			uint left = 0;
			uint right = 0;
			for (int i = 0; i < state.Length; i += 2)
			{
				if (data != null)
				{
					left ^= StreamWord(data, ref position);
					right ^= StreamWord(data, ref position);
				}
				Encipher(state, ref left, ref right);
				state[i] = left;
				state[i + 1] = right;
			}
		}

		internal static uint[] ExpandKey(byte[] key)
		{
			if (key == null || key.Length < 1 || key.Length > 56)
			{
				throw new CryptoException2("Invalid key size.");
			}
			uint[] state = CreateState();
			ExpandState(state, null, key);
			return state;
		}

		internal static void EncryptBlock(byte[] block, uint[] state)
		{
			uint left = (uint)(block[0] << 24 | block[1] << 16 | block[2] << 8 | block[3]);
			uint right = (uint)(block[4] << 24 | block[5] << 16 | block[6] << 8 | block[7]);
			Encipher(state, ref left, ref right);
			WriteBlock(block, left, right);
		}

		internal static void DecryptBlock(byte[] block, uint[] state)
		{
			uint left = (uint)(block[0] << 24 | block[1] << 16 | block[2] << 8 | block[3]);
			uint right = (uint)(block[4] << 24 | block[5] << 16 | block[6] << 8 | block[7]);
			Decipher(state, ref left, ref right);
			WriteBlock(block, left, right);
		}

		private static void WriteBlock(byte[] block, uint left, uint right)
		{
			block[0] = (byte)(left >> 24);
			block[1] = (byte)(left >> 16);
			block[2] = (byte)(left >> 8);
			block[3] = (byte)left;
			block[4] = (byte)(right >> 24);
			block[5] = (byte)(right >> 16);
			block[6] = (byte)(right >> 8);
			block[7] = (byte)right;
		}

		/// <summary>
		/// bcrypt hash: 64 rounds of alternating salt and password key schedules, then the
		/// 32-byte text "OxychromaticBlowfishSwatDynamite" encrypted 64 times; each output word is
		/// written little-endian.
		/// </summary>
		internal static void BcryptHash(byte[] passwordHash, byte[] saltHash, byte[] output)
		{
			uint[] state = CreateState();
			ExpandState(state, saltHash, passwordHash);
			for (int i = 0; i < 64; i++)
			{
				ExpandState(state, null, saltHash);
				ExpandState(state, null, passwordHash);
			}
			byte[] text = System.Text.Encoding.ASCII.GetBytes("OxychromaticBlowfishSwatDynamite");
			uint[] words = new uint[8];
			int position = 0;
			for (int i = 0; i < 8; i++)
			{
				words[i] = StreamWord(text, ref position);
			}
			for (int round = 0; round < 64; round++)
			{
				for (int i = 0; i < 8; i += 2)
				{
					Encipher(state, ref words[i], ref words[i + 1]);
				}
			}
			for (int i = 0; i < 8; i++)
			{
				output[4 * i + 3] = (byte)(words[i] >> 24);
				output[4 * i + 2] = (byte)(words[i] >> 16);
				output[4 * i + 1] = (byte)(words[i] >> 8);
				output[4 * i] = (byte)words[i];
			}
			Array.Clear(state, 0, state.Length);
		}
	}
}
