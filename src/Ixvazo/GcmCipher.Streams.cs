namespace Ixvazo
{
	internal sealed partial class GcmCipher
	{
		/// <summary>
		/// counter is the block counter of the one-time MAC key; verifyOnly selects the raw tag
		/// layout (associated data then ciphertext, unpadded).
		/// </summary>
		internal sealed class GcmEncryptor : ChaChaPolyStream
		{
			internal GcmEncryptor(byte[] key, byte[] iv, byte[] associatedData, int tagLength, long counter, bool verifyOnly)
				: base(key, iv, associatedData, null, tagLength, counter, verifyOnly, true)
			{
			}
		}

		internal sealed class GcmDecryptor : ChaChaPolyStream
		{
			internal GcmDecryptor(byte[] key, byte[] iv, byte[] associatedData, byte[] tag, long counter, bool verifyOnly)
				: base(key, iv, associatedData, tag, tag == null || tag.Length == 0 ? 128 : tag.Length * 8, counter, verifyOnly, false)
			{
			}
		}
	}
}
