using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// XTEA cipher: 64-bit block, 128-bit key, CBC with no padding by default. The round count
	/// (a) and the algorithm selector (D) are handed unchanged to the transforms.
	/// </summary>
	internal class XteaTransform : SymmetricCipherBase
	{
		private int rounds;
		private int variant;

		public XteaTransform()
		{
			LegalKeySizesValue = new KeySizes[] { new KeySizes(128, 128, 0) };
			LegalBlockSizesValue = new KeySizes[] { new KeySizes(64, 64, 0) };
			BlockSizeValue = 64;
			FeedbackSizeValue = 64;
			KeySizeValue = 128;
			ModeValue = CipherMode.CBC;
			PaddingValue = PaddingMode.None;
			rounds = 64;
			variant = 0;
		}

		public override void GenerateKey()
		{
			SetKeyBytes(CryptoUtilities.GenerateRandomBytes(KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			SetIV(CryptoUtilities.GenerateRandomBytes(BlockSizeValue / 8));
		}

		/// <summary>
		/// Sets the number of rounds.
		/// </summary>
		public void SetRounds(int value)
		{
			rounds = value;
		}

		/// <summary>
		/// Sets the algorithm selector.
		/// </summary>
		public void SetVariant(int value)
		{
			variant = value;
		}

		public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
		{
			return new XteaModeTransform(key, iv, ModeValue, PaddingValue, variant, rounds, FeedbackSizeValue);
		}

		public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
		{
			return new XteaEcbTransform(key, iv, ModeValue, PaddingValue, variant, rounds, FeedbackSizeValue);
		}
	}
}
