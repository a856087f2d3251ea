/*
 * Sets up a CipherProcessor with selector 6 and key size 2048, and exposes byte-array encrypt and
 * decrypt that pass false.
 */
namespace Ixvazo
{
	internal sealed class LargeKeyCipher : CipherProcessor
	{
		public LargeKeyCipher(object c, object n) : base(c, n, 6)
		{
			SetKeySize(2048);
		}

		public byte[] Encrypt(byte[] c)
		{
			return EncryptBytes(c, false);
		}

		public byte[] Decrypt(byte[] c)
		{
			return DecryptBytes(c, false);
		}
	}
}
