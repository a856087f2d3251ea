using System;
using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// RIPEMD-160 message digest; D() copies a running digest.
	/// </summary>
	internal sealed class LegacyHashWrapper : HashAlgorithm
	{
		private static readonly int[] LeftWords = {
			0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15,
			7, 4, 13, 1, 10, 6, 15, 3, 12, 0, 9, 5, 2, 14, 11, 8,
			3, 10, 14, 4, 9, 15, 8, 1, 2, 7, 0, 6, 13, 11, 5, 12,
			1, 9, 11, 10, 0, 8, 12, 4, 13, 3, 7, 15, 14, 5, 6, 2,
			4, 0, 5, 9, 7, 12, 2, 10, 14, 1, 3, 8, 11, 6, 15, 13
		};

		private static readonly int[] RightWords = {
			5, 14, 7, 0, 9, 2, 11, 4, 13, 6, 15, 8, 1, 10, 3, 12,
			6, 11, 3, 7, 0, 13, 5, 10, 14, 15, 8, 12, 4, 9, 1, 2,
			15, 5, 1, 3, 7, 14, 6, 9, 11, 8, 12, 2, 10, 0, 4, 13,
			8, 6, 4, 1, 3, 11, 15, 0, 5, 12, 2, 13, 9, 7, 10, 14,
			12, 15, 10, 4, 1, 5, 8, 7, 6, 2, 13, 14, 0, 3, 9, 11
		};

		private static readonly int[] LeftShifts = {
			11, 14, 15, 12, 5, 8, 7, 9, 11, 13, 14, 15, 6, 7, 9, 8,
			7, 6, 8, 13, 11, 9, 7, 15, 7, 12, 15, 9, 11, 7, 13, 12,
			11, 13, 6, 7, 14, 9, 13, 15, 14, 8, 13, 6, 5, 12, 7, 5,
			11, 12, 14, 15, 14, 15, 9, 8, 9, 14, 5, 6, 8, 6, 5, 12,
			9, 15, 5, 11, 6, 8, 13, 12, 5, 12, 13, 14, 11, 8, 5, 6
		};

		private static readonly int[] RightShifts = {
			8, 9, 9, 11, 13, 15, 15, 5, 7, 7, 8, 11, 14, 14, 12, 6,
			9, 13, 15, 7, 12, 8, 9, 11, 7, 7, 12, 7, 6, 15, 13, 11,
			9, 7, 15, 11, 8, 6, 6, 14, 12, 13, 5, 14, 13, 13, 7, 5,
			15, 5, 8, 11, 14, 14, 6, 14, 6, 9, 12, 9, 12, 5, 15, 8,
			8, 5, 12, 9, 12, 5, 14, 6, 8, 13, 6, 5, 15, 13, 11, 11
		};

		private static readonly uint[] LeftConstants = { 0x00000000, 0x5A827999, 0x6ED9EBA1, 0x8F1BBCDC, 0xA953FD4E };
		private static readonly uint[] RightConstants = { 0x50A28BE6, 0x5C4DD124, 0x6D703EF3, 0x7A6D76E9, 0x00000000 };

		private uint[] state = new uint[5];
		private byte[] buffer = new byte[64];
		private int bufferCount;
		private ulong length;

		public LegacyHashWrapper()
		{
			HashSizeValue = 160;
			Initialize();
		}

		public override void Initialize()
		{
			state[0] = 0x67452301;
			state[1] = 0xEFCDAB89;
			state[2] = 0x98BADCFE;
			state[3] = 0x10325476;
			state[4] = 0xC3D2E1F0;
			bufferCount = 0;
			length = 0;
		}

		/// <summary>
		/// Returns an independent copy carrying the data hashed so far.
		/// </summary>
		public object Clone()
		{
			LegacyHashWrapper copy = new LegacyHashWrapper();
			Array.Copy(state, copy.state, 5);
			Array.Copy(buffer, copy.buffer, 64);
			copy.bufferCount = bufferCount;
			copy.length = length;
			return copy;
		}

		protected override void HashCore(byte[] array, int offset, int count)
		{
			length += (ulong)count;
			while (count > 0)
			{
				int chunk = Math.Min(count, 64 - bufferCount);
				Array.Copy(array, offset, buffer, bufferCount, chunk);
				bufferCount += chunk;
				offset += chunk;
				count -= chunk;
				if (bufferCount == 64)
				{
					Compress();
					bufferCount = 0;
				}
			}
		}

		protected override byte[] HashFinal()
		{
			ulong bits = length * 8;
			byte[] padding = new byte[(bufferCount < 56 ? 56 : 120) - bufferCount];
			padding[0] = 0x80;
			HashCore(padding, 0, padding.Length);
			byte[] lengthBytes = new byte[8];
			for (int i = 0; i < 8; i++)
			{
				lengthBytes[i] = (byte)(bits >> (8 * i));
			}
			HashCore(lengthBytes, 0, 8);
			byte[] result = new byte[20];
			for (int i = 0; i < 20; i++)
			{
				result[i] = (byte)(state[i / 4] >> (8 * (i % 4)));
			}
			Initialize();
			return result;
		}

		private static uint Rotate(uint x, int n)
		{
			return (x << n) | (x >> (32 - n));
		}

		private static uint RoundFunction(int round, uint x, uint y, uint z)
		{
			switch (round)
			{
				case 0:
					return x ^ y ^ z;
				case 1:
					return (x & y) | (~x & z);
				case 2:
					return (x | ~y) ^ z;
				case 3:
					return (x & z) | (y & ~z);
				default:
					return x ^ (y | ~z);
			}
		}

		private void Compress()
		{
			uint[] x = new uint[16];
			for (int i = 0; i < 16; i++)
			{
				x[i] = (uint)(buffer[4 * i] | buffer[4 * i + 1] << 8 | buffer[4 * i + 2] << 16 | buffer[4 * i + 3] << 24);
			}
			uint al = state[0], bl = state[1], cl = state[2], dl = state[3], el = state[4];
			uint ar = al, br = bl, cr = cl, dr = dl, er = el;
			for (int j = 0; j < 80; j++)
			{
				int round = j / 16;
				uint t = Rotate(al + RoundFunction(round, bl, cl, dl) + x[LeftWords[j]] + LeftConstants[round], LeftShifts[j]) + el;
				al = el;
				el = dl;
				dl = Rotate(cl, 10);
				cl = bl;
				bl = t;
				t = Rotate(ar + RoundFunction(4 - round, br, cr, dr) + x[RightWords[j]] + RightConstants[round], RightShifts[j]) + er;
				ar = er;
				er = dr;
				dr = Rotate(cr, 10);
				cr = br;
				br = t;
			}
			uint temp = state[1] + cl + dr;
			state[1] = state[2] + dl + er;
			state[2] = state[3] + el + ar;
			state[3] = state[4] + al + br;
			state[4] = state[0] + bl + cr;
			state[0] = temp;
		}
	}
}
