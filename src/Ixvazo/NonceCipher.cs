using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// AES-GCM on the platform CNG provider: 128 to 256-bit keys, 96-bit nonces by default, tags of 96 to 128
	/// bits (128 by default).
	/// </summary>
	internal sealed class NonceCipher : AuthenticatedCipherBase
	{
		public NonceCipher()
		{
			LegalBlockSizesValue = new KeySizes[] { new KeySizes(128, 128, 0) };
			LegalKeySizesValue = new KeySizes[] { new KeySizes(128, 256, 64) };
			TagSizes = new KeySizes[] { new KeySizes(96, 128, 8) };
			KeySizeValue = 256;
			BlockSizeValue = 128;
			FeedbackSizeValue = 128;
			chainingMode = AuthenticatedCore.BCRYPT_CHAIN_MODE_GCM;
			SetTagLength(128);
		}

		public override void GenerateKey()
		{
			SetKeyBytes(CryptoUtilities.GenerateRandomBytes(KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			SetIV(CryptoUtilities.GenerateRandomBytes(12));
		}
	}
}
