/*
 * Sets up a 64-bit-block cipher whose keys are 128 or 192 bits, that is two or three 8-byte parts,
 * and whose transforms receive the key, IV, mode, padding and feedback size.
 */
using System.Security.Cryptography;

namespace Ixvazo
{
	internal class VariableKeyBlock64Cipher : WeakKeyDes
	{
		public VariableKeyBlock64Cipher()
		{
			this.LegalKeySizesValue = new KeySizes[]
			{
				new KeySizes(128, 192, 64)
			};
			this.KeySizeValue = 128;
			this.BlockSizeValue = 64;
			this.FeedbackSizeValue = 64;
		}

		public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
		{
			return new TripleDesModeTransform(key, iv, this.ModeValue, this.PaddingValue, this.FeedbackSizeValue);
		}

		public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
		{
			return new TripleDesEcbTransform(key, iv, this.ModeValue, this.PaddingValue, this.FeedbackSizeValue);
		}

		public override void SetKeyBytes(byte[] key)
		{
			base.SetKeyBytes(key);
			// After the key is stored, each 8-byte part goes through WeakKeyDes.ValidateKey; a
			// third part exists only for a 24-byte key.
			WeakKeyDes.ValidateKey(this.KeyValue, 0);
			WeakKeyDes.ValidateKey(this.KeyValue, 8);
			if (this.KeyValue.Length == 24)
			{
				WeakKeyDes.ValidateKey(this.KeyValue, 16);
			}
		}
	}
}
