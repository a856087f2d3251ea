using System;
using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// MD4 message digest (RFC 1320).
	/// </summary>
	internal sealed class Md4Algorithm : HashAlgorithm
	{
		private uint[] state = new uint[4];
		private byte[] buffer = new byte[64];
		private int bufferCount;
		private ulong length;

		public Md4Algorithm()
		{
			HashSizeValue = 128;
			Initialize();
		}

		public override void Initialize()
		{
			state[0] = 0x67452301;
			state[1] = 0xEFCDAB89;
			state[2] = 0x98BADCFE;
			state[3] = 0x10325476;
			bufferCount = 0;
			length = 0;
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
			byte[] result = new byte[16];
			for (int i = 0; i < 16; i++)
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

		private void Compress()
		{
			uint[] x = new uint[16];
			for (int i = 0; i < 16; i++)
			{
				x[i] = (uint)(buffer[4 * i] | buffer[4 * i + 1] << 8 | buffer[4 * i + 2] << 16 | buffer[4 * i + 3] << 24);
			}
			uint a = state[0];
			uint b = state[1];
			uint c = state[2];
			uint d = state[3];
			int[] s1 = { 3, 7, 11, 19 };
			for (int i = 0; i < 16; i++)
			{
				uint f = (b & c) | (~b & d);
				uint t = Rotate(a + f + x[i], s1[i % 4]);
				a = d;
				d = c;
				c = b;
				b = t;
			}
			int[] s2 = { 3, 5, 9, 13 };
			int[] order2 = { 0, 4, 8, 12, 1, 5, 9, 13, 2, 6, 10, 14, 3, 7, 11, 15 };
			for (int i = 0; i < 16; i++)
			{
				uint g = (b & c) | (b & d) | (c & d);
				uint t = Rotate(a + g + x[order2[i]] + 0x5A827999, s2[i % 4]);
				a = d;
				d = c;
				c = b;
				b = t;
			}
			int[] s3 = { 3, 9, 11, 15 };
			int[] order3 = { 0, 8, 4, 12, 2, 10, 6, 14, 1, 9, 5, 13, 3, 11, 7, 15 };
			for (int i = 0; i < 16; i++)
			{
				uint h = b ^ c ^ d;
				uint t = Rotate(a + h + x[order3[i]] + 0x6ED9EBA1, s3[i % 4]);
				a = d;
				d = c;
				c = b;
				b = t;
			}
			state[0] += a;
			state[1] += b;
			state[2] += c;
			state[3] += d;
		}
	}
}
