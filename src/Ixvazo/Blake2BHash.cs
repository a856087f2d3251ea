using System;
using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// BLAKE2b (RFC 7693) without a key. D sets the digest length in bytes (1 to 64, 64 by
	/// default) and restarts the hash.
	/// </summary>
	internal sealed class Blake2BHash : HashAlgorithm
	{
		private static readonly ulong[] InitialVector = {
			0x6A09E667F3BCC908UL, 0xBB67AE8584CAA73BUL, 0x3C6EF372FE94F82BUL, 0xA54FF53A5F1D36F1UL,
			0x510E527FADE682D1UL, 0x9B05688C2B3E6C1FUL, 0x1F83D9ABFB41BD6BUL, 0x5BE0CD19137E2179UL
		};

		private static readonly byte[,] Sigma = {
			{ 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 },
			{ 14, 10, 4, 8, 9, 15, 13, 6, 1, 12, 0, 2, 11, 7, 5, 3 },
			{ 11, 8, 12, 0, 5, 2, 15, 13, 10, 14, 3, 6, 7, 1, 9, 4 },
			{ 7, 9, 3, 1, 13, 12, 11, 14, 2, 6, 5, 10, 4, 0, 15, 8 },
			{ 9, 0, 5, 7, 2, 4, 10, 15, 14, 1, 11, 12, 6, 8, 3, 13 },
			{ 2, 12, 6, 10, 0, 11, 8, 3, 4, 13, 7, 5, 15, 14, 1, 9 },
			{ 12, 5, 1, 15, 14, 13, 4, 10, 0, 7, 6, 3, 9, 2, 8, 11 },
			{ 13, 11, 7, 14, 12, 1, 3, 9, 5, 0, 15, 4, 8, 6, 2, 10 },
			{ 6, 15, 14, 9, 11, 3, 0, 8, 12, 2, 13, 7, 1, 4, 10, 5 },
			{ 10, 2, 8, 4, 7, 6, 1, 5, 15, 11, 9, 14, 3, 12, 13, 0 }
		};

		private ulong[] state = new ulong[8];
		private byte[] buffer = new byte[128];
		private int bufferCount;
		private ulong counterLow;
		private ulong counterHigh;
		private int digestLength = 64;

		public Blake2BHash()
		{
			HashSizeValue = 512;
			Initialize();
		}

		/// <summary>
		/// Sets the digest length in bytes and restarts the hash.
		/// </summary>
		public void SetDigestLength(int length)
		{
			if (length < 1 || length > 64)
			{
				throw new CryptoException2("Invalid digest length.");
			}
			digestLength = length;
			HashSizeValue = length * 8;
			Initialize();
		}

		public override void Initialize()
		{
			Array.Copy(InitialVector, state, 8);
			state[0] ^= 0x01010000UL ^ (ulong)digestLength;
			bufferCount = 0;
			counterLow = 0;
			counterHigh = 0;
			Array.Clear(buffer, 0, buffer.Length);
		}

		protected override void HashCore(byte[] array, int offset, int count)
		{
			while (count > 0)
			{
				// A full buffer is compressed only once more data arrives, because the last
				// block must be compressed with the final flag.
				if (bufferCount == 128)
				{
					AddCounter(128);
					Compress(false);
					bufferCount = 0;
				}
				int chunk = Math.Min(count, 128 - bufferCount);
				Array.Copy(array, offset, buffer, bufferCount, chunk);
				bufferCount += chunk;
				offset += chunk;
				count -= chunk;
			}
		}

		protected override byte[] HashFinal()
		{
			AddCounter((ulong)bufferCount);
			Array.Clear(buffer, bufferCount, 128 - bufferCount);
			Compress(true);
			byte[] result = new byte[digestLength];
			for (int i = 0; i < digestLength; i++)
			{
				result[i] = (byte)(state[i / 8] >> (8 * (i % 8)));
			}
			Initialize();
			return result;
		}

		private void AddCounter(ulong value)
		{
			counterLow += value;
			if (counterLow < value)
			{
				counterHigh++;
			}
		}

		private static ulong Rotate(ulong x, int n)
		{
			return (x >> n) | (x << (64 - n));
		}

		private static void Mix(ulong[] v, int a, int b, int c, int d, ulong x, ulong y)
		{
			v[a] = v[a] + v[b] + x;
			v[d] = Rotate(v[d] ^ v[a], 32);
			v[c] = v[c] + v[d];
			v[b] = Rotate(v[b] ^ v[c], 24);
			v[a] = v[a] + v[b] + y;
			v[d] = Rotate(v[d] ^ v[a], 16);
			v[c] = v[c] + v[d];
			v[b] = Rotate(v[b] ^ v[c], 63);
		}

		private void Compress(bool last)
		{
			ulong[] m = new ulong[16];
			for (int i = 0; i < 16; i++)
			{
				m[i] = BitConverter.ToUInt64(buffer, i * 8);
				if (!BitConverter.IsLittleEndian)
				{
					m[i] = System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(m[i]);
				}
			}
			ulong[] v = new ulong[16];
			Array.Copy(state, 0, v, 0, 8);
			Array.Copy(InitialVector, 0, v, 8, 8);
			v[12] ^= counterLow;
			v[13] ^= counterHigh;
			if (last)
			{
				v[14] = ~v[14];
			}
			for (int round = 0; round < 12; round++)
			{
				int r = round % 10;
				Mix(v, 0, 4, 8, 12, m[Sigma[r, 0]], m[Sigma[r, 1]]);
				Mix(v, 1, 5, 9, 13, m[Sigma[r, 2]], m[Sigma[r, 3]]);
				Mix(v, 2, 6, 10, 14, m[Sigma[r, 4]], m[Sigma[r, 5]]);
				Mix(v, 3, 7, 11, 15, m[Sigma[r, 6]], m[Sigma[r, 7]]);
				Mix(v, 0, 5, 10, 15, m[Sigma[r, 8]], m[Sigma[r, 9]]);
				Mix(v, 1, 6, 11, 12, m[Sigma[r, 10]], m[Sigma[r, 11]]);
				Mix(v, 2, 7, 8, 13, m[Sigma[r, 12]], m[Sigma[r, 13]]);
				Mix(v, 3, 4, 9, 14, m[Sigma[r, 14]], m[Sigma[r, 15]]);
			}
			for (int i = 0; i < 8; i++)
			{
				state[i] ^= v[i] ^ v[i + 8];
			}
		}
	}
}
