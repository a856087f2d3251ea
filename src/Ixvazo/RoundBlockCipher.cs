/*
 * Encrypts and decrypts one 8-byte block in place, using a 128-bit key held as four big-endian
 * words and a round count chosen by the caller. Each round adds a running sum to a mix of shifts,
 * key words and the other half, updating left and then right. Decryption starts from the final sum
 * and undoes the rounds in reverse order.
 */
namespace Ixvazo
{
	internal sealed class RoundBlockCipher : Block64Cipher
	{
		private static uint ReadUInt32BE(byte[] buffer, int offset)
		{
			// Bytes 12 34 56 78 read as 0x12345678; WriteUInt32BE performs the inverse.
			return (uint)((int)buffer[offset] << 24 & -16777216 | (int)buffer[offset + 1] << 16 & 16711680 | (int)buffer[offset + 2] << 8 & 65280 | (int)buffer[offset + 3] & 255);
		}

		private static void WriteUInt32BE(uint value, byte[] buffer, int offset)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}

		internal static void LoadKeyWords(byte[] key, uint[] words)
		{
			for (int i = 0; i < 4; i++)
			{
				words[i] = RoundBlockCipher.ReadUInt32BE(key, i * 4);
			}
		}

		internal static void EncryptBlock(byte[] block, uint[] key, int rounds)
		{
			uint delta = 2654435769u;
			uint sum = 0u;
			uint left = RoundBlockCipher.ReadUInt32BE(block, 0);
			uint right = RoundBlockCipher.ReadUInt32BE(block, 4);
			for (int i = 0; i < rounds; i++)
			{
				sum += delta;
				left += (right << 4) + key[0] ^ right + sum ^ (right >> 5) + key[1];
				right += (left << 4) + key[2] ^ left + sum ^ (left >> 5) + key[3];
			}
			RoundBlockCipher.WriteUInt32BE(left, block, 0);
			RoundBlockCipher.WriteUInt32BE(right, block, 4);
		}

		internal static void DecryptBlock(byte[] block, uint[] key, int rounds)
		{
			uint delta = 2654435769u;
			// For 32 rounds the constant equals delta*32 wrapped to 32 bits, so both branches
			// start from the sum that the last encryption round reached.
			uint sum = (rounds == 32) ? 3337565984u : (delta * (uint)rounds);
			uint left = RoundBlockCipher.ReadUInt32BE(block, 0);
			uint right = RoundBlockCipher.ReadUInt32BE(block, 4);
			for (int i = 0; i < rounds; i++)
			{
				right -= (left << 4) + key[2] ^ left + sum ^ (left >> 5) + key[3];
				left -= (right << 4) + key[0] ^ right + sum ^ (right >> 5) + key[1];
				sum -= delta;
			}
			RoundBlockCipher.WriteUInt32BE(left, block, 0);
			RoundBlockCipher.WriteUInt32BE(right, block, 4);
		}
	}
}
