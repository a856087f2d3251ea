/*
 * Sets up a cipher with a fixed 128-bit block and keys of 128 to 256 bits in 8-bit steps. It
 * defaults to a 256-bit key, CBC mode and no padding, and its transforms receive the caller's key
 * and IV along with the current mode, padding and feedback size.
 */
using System.Security.Cryptography;

namespace Ixvazo
{
	internal class Block128Cipher : SymmetricCipherBase
	{
		public Block128Cipher()
		{
			this.LegalKeySizesValue = new KeySizes[]
			{
				new KeySizes(128, 256, 8)
			};
			this.LegalBlockSizesValue = new KeySizes[]
			{
				new KeySizes(128, 128, 0)
			};
			this.BlockSizeValue = 128;
			this.FeedbackSizeValue = 128;
			this.KeySizeValue = 256;
			this.ModeValue = CipherMode.CBC;
			this.PaddingValue = PaddingMode.None;
		}

		public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
		{
			return new Block16ModeTransform(key, iv, this.ModeValue, this.PaddingValue, this.FeedbackSizeValue);
		}

		public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
		{
			return new Block16EcbTransform(key, iv, this.ModeValue, this.PaddingValue, this.FeedbackSizeValue);
		}

		public override void GenerateKey()
		{
			// Sizes are kept in bits, so the 256-bit default gives 32 random key bytes, and
			// GenerateIV gets 16.
			this.SetKeyBytes(CryptoUtilities.GenerateRandomBytes(this.KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			this.SetIV(CryptoUtilities.GenerateRandomBytes(this.BlockSizeValue / 8));
		}

		public override void SetKeyBytes(byte[] key)
		{
			base.SetKeyBytes(key);
		}
	}
}
