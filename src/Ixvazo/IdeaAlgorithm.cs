/*
 * Configures IDEA with a fixed 128-bit key, a 64-bit block and feedback, CBC mode and no padding.
 * Decryptors come from IdeaModeTransform and encryptors from IdeaEcbTransform, both given the
 * current mode, padding and feedback size.
 */
using System.Security.Cryptography;

namespace Ixvazo {
internal class IdeaAlgorithm : SymmetricCipherBase {
	public IdeaAlgorithm ()
		{
		LegalKeySizesValue = new KeySizes[] {
			new KeySizes (128, 128, 0)
		};
		LegalBlockSizesValue = new KeySizes[] {
			new KeySizes (64, 64, 0)
		};
		BlockSizeValue = 64;
		FeedbackSizeValue = 64;
		KeySizeValue = 128;
		ModeValue = CipherMode.CBC;
		PaddingValue = PaddingMode.None;
		}

	public override ICryptoTransform CreateDecryptor (byte[] b, byte[] c)
		{
		return new IdeaModeTransform (b, c, ModeValue, PaddingValue, FeedbackSizeValue);
		}

    public override ICryptoTransform CreateEncryptor (byte[] b, byte[] c)
		{
		return new IdeaEcbTransform (b, c, ModeValue, PaddingValue, FeedbackSizeValue);
		}

	public override void GenerateKey ()
		{
		// 128 bits gives 16 random key bytes, and GenerateIV likewise draws 8 for the 64-bit
		// block.
		SetKeyBytes (CryptoUtilities.GenerateRandomBytes (KeySizeValue / 8));
		}

	public override void GenerateIV ()
		{
		SetIV (CryptoUtilities.GenerateRandomBytes (BlockSizeValue / 8));
		}
	
	public override void SetKeyBytes (byte[] b)
		{
		base.SetKeyBytes (b);
		}
	}
}
