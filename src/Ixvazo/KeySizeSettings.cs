namespace Ixvazo
{
	/// <summary>
	/// Cipher processor whose algorithm is chosen after construction, by the CipherProcessor
	/// numbers (0 AES, 1 Blowfish, 2 CAST5, 3 DES ... 9 Twofish). Used to encrypt and decrypt
	/// transferred files.
	/// </summary>
	internal sealed class KeySizeSettings : CipherProcessor
	{
		public KeySizeSettings(object owner, object syncLock) : base(owner, syncLock, Aes)
		{
		}

		/// <summary>Selects the algorithm; input, output and key settings made before are kept.</summary>
		public void SetKeySize2(int algorithm)
		{
			SetAlgorithm(algorithm);
			SelectAlgorithm();
		}
	}
}
