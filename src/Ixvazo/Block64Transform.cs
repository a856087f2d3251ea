/*
 * Runs a three-key chain over one 8-byte block in place. The block is read as two 32-bit words,
 * DesCore encrypts with key1, decrypts with key2 and encrypts with key3, and the words are written
 * back in the same byte order. DecryptBlock64 walks the chain backwards.
 */
namespace Ixvazo
{
	internal sealed class Block64Transform : VariableKeyBlock64Cipher
	{
		internal static void EncryptBlock64(byte[] block, uint[] key1, uint[] key2, uint[] key3)
		{
			uint[] words = new uint[2];
			int i = 0;
			int position = 0;
			while (i < 2)
			{
				// Bytes are read least significant first, so 01 02 03 04 becomes 0x04030201; the
				// masks keep each shifted byte in its own lane.
				words[i] = ((uint)block[position++] | ((uint)block[position++] << 8 & 65280u) | ((uint)block[position++] << 16 & 16711680u) | ((uint)block[position++] << 24 & 4278190080u));
				i++;
			}
			DesCore.EncryptWords(words, key1);
			DesCore.DecryptWords(words, key2);
			DesCore.EncryptWords(words, key3);
			i = 0;
			position = 0;
			while (i < 2)
			{
				block[position++] = (byte)words[i];
				block[position++] = (byte)(words[i] >> 8);
				block[position++] = (byte)(words[i] >> 16);
				block[position++] = (byte)(words[i] >> 24);
				i++;
			}
		}

		internal static void DecryptBlock64(byte[] block, uint[] key1, uint[] key2, uint[] key3)
		{
			uint[] words = new uint[2];
			int i = 0;
			int position = 0;
			while (i < 2)
			{
				words[i] = ((uint)block[position++] | ((uint)block[position++] << 8 & 65280u) | ((uint)block[position++] << 16 & 16711680u) | ((uint)block[position++] << 24 & 4278190080u));
				i++;
			}
			// Mirrors EncryptBlock64 step by step: key3 comes first and key1 last, each with the
			// opposite DesCore call.
			DesCore.DecryptWords(words, key3);
			DesCore.EncryptWords(words, key2);
			DesCore.DecryptWords(words, key1);
			i = 0;
			position = 0;
			while (i < 2)
			{
				block[position++] = (byte)words[i];
				block[position++] = (byte)(words[i] >> 8);
				block[position++] = (byte)(words[i] >> 16);
				block[position++] = (byte)(words[i] >> 24);
				i++;
			}
		}
	}
}
