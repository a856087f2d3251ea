/*
 * Sets up a cipher with a 64-bit block, a single 128-bit key size, CBC mode and no padding, plus a
 * feedback-bit count that is passed to its transforms beside the standard feedback size.
 */
using System.Security.Cryptography;

namespace Ixvazo
{
	internal class Block64Cipher : SymmetricCipherBase
	{
		/// <summary>
		/// Starts at 64 and changes only through SetFeedbackBits, which stores any value as given.
		/// </summary>
		private int feedbackBits;

		public Block64Cipher()
		{
			this.LegalKeySizesValue = new KeySizes[]
			{
				new KeySizes(128, 128, 0)
			};
			this.LegalBlockSizesValue = new KeySizes[]
			{
				new KeySizes(64, 64, 0)
			};
			this.feedbackBits = 64;
			this.BlockSizeValue = 64;
			this.FeedbackSizeValue = 64;
			this.KeySizeValue = 128;
			this.ModeValue = CipherMode.CBC;
			this.PaddingValue = PaddingMode.None;
		}

		public override void GenerateKey()
		{
			this.SetKeyBytes(CryptoUtilities.GenerateRandomBytes(this.KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			this.SetIV(CryptoUtilities.GenerateRandomBytes(this.BlockSizeValue / 8));
		}

		public void SetFeedbackBits(int bits)
		{
			this.feedbackBits = bits;
		}

		public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
		{
			// Each transform gets feedbackBits as it stands when it is created, so SetFeedbackBits
			// must be called before CreateDecryptor or CreateEncryptor to affect it.
			return new VariableRoundModeTransform(key, iv, this.ModeValue, this.PaddingValue, this.feedbackBits, this.FeedbackSizeValue);
		}

		public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
		{
			return new VariableRoundEcbTransform(key, iv, this.ModeValue, this.PaddingValue, this.feedbackBits, this.FeedbackSizeValue);
		}
	}
}
