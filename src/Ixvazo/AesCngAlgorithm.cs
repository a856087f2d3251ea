using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// AES on the platform CNG provider through StreamingCipherTransform; CBC with no padding by default.
	/// </summary>
	internal sealed class AesCngAlgorithm : SymmetricCipherBase
	{
		public AesCngAlgorithm()
		{
			LegalKeySizesValue = new KeySizes[] { new KeySizes(128, 256, 64) };
			LegalBlockSizesValue = new KeySizes[] { new KeySizes(128, 128, 0) };
			BlockSizeValue = 128;
			FeedbackSizeValue = 128;
			KeySizeValue = 256;
			ModeValue = CipherMode.CBC;
			PaddingValue = PaddingMode.None;
		}

		public override void GenerateKey()
		{
			SetKeyBytes(CryptoUtilities.GenerateRandomBytes(KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			SetIV(CryptoUtilities.GenerateRandomBytes(BlockSizeValue / 8));
		}

		public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
		{
			return new StreamingCipherTransform(key, iv, false, ModeValue, PaddingValue, FeedbackSizeValue);
		}

		public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
		{
			return new StreamingCipherTransform(key, iv, true, ModeValue, PaddingValue, FeedbackSizeValue);
		}
	}
}
