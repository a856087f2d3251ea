using System;
using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// MD2 message digest (RFC 1319).
	/// </summary>
	internal sealed class Md2Algorithm : HashAlgorithm
	{
		private static readonly byte[] Substitution = {
			41, 46, 67, 201, 162, 216, 124, 1, 61, 54, 84, 161, 236, 240, 6, 19,
			98, 167, 5, 243, 192, 199, 115, 140, 152, 147, 43, 217, 188, 76, 130, 202,
			30, 155, 87, 60, 253, 212, 224, 22, 103, 66, 111, 24, 138, 23, 229, 18,
			190, 78, 196, 214, 218, 158, 222, 73, 160, 251, 245, 142, 187, 47, 238, 122,
			169, 104, 121, 145, 21, 178, 7, 63, 148, 194, 16, 137, 11, 34, 95, 33,
			128, 127, 93, 154, 90, 144, 50, 39, 53, 62, 204, 231, 191, 247, 151, 3,
			255, 25, 48, 179, 72, 165, 181, 209, 215, 94, 146, 42, 172, 86, 170, 198,
			79, 184, 56, 210, 150, 164, 125, 182, 118, 252, 107, 226, 156, 116, 4, 241,
			69, 157, 112, 89, 100, 113, 135, 32, 134, 91, 207, 101, 230, 45, 168, 2,
			27, 96, 37, 173, 174, 176, 185, 246, 28, 70, 97, 105, 52, 64, 126, 15,
			85, 71, 163, 35, 221, 81, 175, 58, 195, 92, 249, 206, 186, 197, 234, 38,
			44, 83, 13, 110, 133, 40, 132, 9, 211, 223, 205, 244, 65, 129, 77, 82,
			106, 220, 55, 200, 108, 193, 171, 250, 36, 225, 123, 8, 12, 189, 177, 74,
			120, 136, 149, 139, 227, 99, 232, 109, 233, 203, 213, 254, 59, 0, 29, 57,
			242, 239, 183, 14, 102, 88, 208, 228, 166, 119, 114, 248, 235, 117, 75, 10,
			49, 68, 80, 180, 143, 237, 31, 26, 219, 153, 141, 51, 159, 17, 131, 20
		};

		private byte[] state = new byte[48];
		private byte[] checksum = new byte[16];
		private byte[] buffer = new byte[16];
		private int bufferCount;

		public Md2Algorithm()
		{
			HashSizeValue = 128;
			Initialize();
		}

		public override void Initialize()
		{
			Array.Clear(state, 0, state.Length);
			Array.Clear(checksum, 0, checksum.Length);
			Array.Clear(buffer, 0, buffer.Length);
			bufferCount = 0;
		}

		protected override void HashCore(byte[] array, int offset, int count)
		{
			while (count > 0)
			{
				int chunk = Math.Min(count, 16 - bufferCount);
				Array.Copy(array, offset, buffer, bufferCount, chunk);
				bufferCount += chunk;
				offset += chunk;
				count -= chunk;
				if (bufferCount == 16)
				{
					Compress(buffer);
					bufferCount = 0;
				}
			}
		}

		protected override byte[] HashFinal()
		{
			int padLength = 16 - bufferCount;
			byte[] padding = new byte[padLength];
			for (int i = 0; i < padLength; i++)
			{
				padding[i] = (byte)padLength;
			}
			HashCore(padding, 0, padLength);
			byte[] sum = (byte[])checksum.Clone();
			Compress(sum);
			byte[] result = new byte[16];
			Array.Copy(state, 0, result, 0, 16);
			Initialize();
			return result;
		}

		/// <summary>
		/// Mixes one 16-byte block into the state and the running checksum.
		/// </summary>
		private void Compress(byte[] block)
		{
			int last = checksum[15];
			for (int i = 0; i < 16; i++)
			{
				checksum[i] ^= Substitution[block[i] ^ last];
				last = checksum[i];
			}
			for (int i = 0; i < 16; i++)
			{
				state[16 + i] = block[i];
				state[32 + i] = (byte)(state[16 + i] ^ state[i]);
			}
			int t = 0;
			for (int round = 0; round < 18; round++)
			{
				for (int j = 0; j < 48; j++)
				{
					state[j] ^= Substitution[t];
					t = state[j];
				}
				t = (t + round) & 0xFF;
			}
		}
	}
}
