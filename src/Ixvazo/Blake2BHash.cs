using System;
using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// Unkeyed BLAKE2b. The digest length is 64 bytes unless D sets another one (1 to 64).
	/// </summary>
	internal sealed class Blake2BHash : HashAlgorithm
	{
		private static readonly ulong[] IV = new ulong[]
		{
			0x6A09E667F3BCC908UL, 0xBB67AE8584CAA73BUL, 0x3C6EF372FE94F82BUL, 0xA54FF53A5F1D36F1UL,
			0x510E527FADE682D1UL, 0x9B05688C2B3E6C1FUL, 0x1F83D9ABFB41BD6BUL, 0x5BE0CD19137E2179UL
		};

		private static readonly byte[,] Sigma = new byte[,]
		{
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

		private const int BlockSize = 128;
		private int outputLength = 64;
		private ulong[] h = new ulong[8];
		private ulong[] v = new ulong[16];
		private ulong[] m = new ulong[16];
		private byte[] block = new byte[BlockSize];
		private int blockFill;
		private ulong counterLow;
		private ulong counterHigh;

		internal Blake2BHash()
		{
			HashSizeValue = outputLength * 8;
			Initialize();
		}

		/// <summary>
		/// Sets the digest length in bytes and starts a new hash.
		/// </summary>
		internal void D(int length)
		{
			if (length < 1 || length > 64)
			{
				throw new ArgumentOutOfRangeException("length");
			}
			outputLength = length;
			HashSizeValue = length * 8;
			Initialize();
		}

		public override void Initialize()
		{
			for (int i = 0; i < 8; i++)
			{
				h[i] = IV[i];
			}
			h[0] ^= 0x01010000UL ^ (ulong)outputLength;
			blockFill = 0;
			counterLow = 0;
			counterHigh = 0;
			Array.Clear(block, 0, BlockSize);
		}

		protected override void HashCore(byte[] array, int ibStart, int cbSize)
		{
			while (cbSize > 0)
			{
				// A full block is compressed only once more data follows, since the last block
				// must be compressed with the final flag.
				if (blockFill == BlockSize)
				{
					AddCounter(BlockSize);
					Compress(block, 0, false);
					blockFill = 0;
				}
				int take = Math.Min(BlockSize - blockFill, cbSize);
				Buffer.BlockCopy(array, ibStart, block, blockFill, take);
				blockFill += take;
				ibStart += take;
				cbSize -= take;
			}
		}

		protected override byte[] HashFinal()
		{
			AddCounter(blockFill);
			Array.Clear(block, blockFill, BlockSize - blockFill);
			Compress(block, 0, true);
			byte[] full = new byte[64];
			for (int i = 0; i < 8; i++)
			{
				ulong word = h[i];
				for (int j = 0; j < 8; j++)
				{
					full[i * 8 + j] = (byte)(word >> (8 * j));
				}
			}
			byte[] result = new byte[outputLength];
			Buffer.BlockCopy(full, 0, result, 0, outputLength);
			return result;
		}

		private void AddCounter(int count)
		{
			ulong before = counterLow;
			counterLow += (ulong)count;
			if (counterLow < before)
			{
				counterHigh++;
			}
		}

		private static ulong RotateRight(ulong x, int n)
		{
			return (x >> n) | (x << (64 - n));
		}

		private void Mix(int a, int b, int c, int d, ulong x, ulong y)
		{
			v[a] = v[a] + v[b] + x;
			v[d] = RotateRight(v[d] ^ v[a], 32);
			v[c] = v[c] + v[d];
			v[b] = RotateRight(v[b] ^ v[c], 24);
			v[a] = v[a] + v[b] + y;
			v[d] = RotateRight(v[d] ^ v[a], 16);
			v[c] = v[c] + v[d];
			v[b] = RotateRight(v[b] ^ v[c], 63);
		}

		private void Compress(byte[] data, int offset, bool last)
		{
			for (int i = 0; i < 16; i++)
			{
				m[i] = BitConverter.ToUInt64(data, offset + i * 8);
				if (!BitConverter.IsLittleEndian)
				{
					m[i] = System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(m[i]);
				}
			}
			for (int i = 0; i < 8; i++)
			{
				v[i] = h[i];
				v[i + 8] = IV[i];
			}
			v[12] ^= counterLow;
			v[13] ^= counterHigh;
			if (last)
			{
				v[14] = ~v[14];
			}
			for (int round = 0; round < 12; round++)
			{
				int s = round % 10;
				Mix(0, 4, 8, 12, m[Sigma[s, 0]], m[Sigma[s, 1]]);
				Mix(1, 5, 9, 13, m[Sigma[s, 2]], m[Sigma[s, 3]]);
				Mix(2, 6, 10, 14, m[Sigma[s, 4]], m[Sigma[s, 5]]);
				Mix(3, 7, 11, 15, m[Sigma[s, 6]], m[Sigma[s, 7]]);
				Mix(0, 5, 10, 15, m[Sigma[s, 8]], m[Sigma[s, 9]]);
				Mix(1, 6, 11, 12, m[Sigma[s, 10]], m[Sigma[s, 11]]);
				Mix(2, 7, 8, 13, m[Sigma[s, 12]], m[Sigma[s, 13]]);
				Mix(3, 4, 9, 14, m[Sigma[s, 14]], m[Sigma[s, 15]]);
			}
			for (int i = 0; i < 8; i++)
			{
				h[i] ^= v[i] ^ v[i + 8];
			}
		}
	}
}
