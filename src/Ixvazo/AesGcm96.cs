/*
 * Configures a GCM variant with 128-bit blocks, 128- to 256-bit keys in 8-bit steps, and 96- to
 * 128-bit tags with a 96-bit default. Its nested encryptor and decryptor receive the key, nonce,
 * associated data, current tag length and feedback size.
 */
using System.Security.Cryptography;

namespace Ixvazo
{
    internal partial class AesGcm96 : AeadAlgorithm
    {
        public AesGcm96()
        {
            this.LegalBlockSizesValue = new KeySizes[]
            {
                new KeySizes(128, 128, 0)
            };
            this.LegalKeySizesValue = new KeySizes[]
            {
                new KeySizes(128, 256, 8)
            };
            this.TagSizes = new KeySizes[]
            {
                new KeySizes(96, 128, 8)
            };
            this.KeySizeValue = 256;
            this.BlockSizeValue = 128;
            this.FeedbackSizeValue = 128;
            this.SetTagLength(96);
        }

        public override void GenerateKey()
        {
            // Key length follows KeySizeValue, so the default of 256 bits gives 32 random bytes.
            this.SetKeyBytes(CryptoUtilities.GenerateRandomBytes(this.KeySizeValue / 8));
        }

        public override void GenerateIV()
        {
            // Always a 12-byte random nonce.
            this.SetIV(CryptoUtilities.GenerateRandomBytes(12));
        }

        public override ICryptoStream CreateGcmEncryptor(byte[] c, byte[] d, byte[] e)
        {
            return new AesGcm96.GcmEncryptor96(c, d, e, this.GetTagLength(), this.FeedbackSizeValue);
        }

        public override ICryptoStream CreateGcmDecryptor(byte[] c, byte[] d, byte[] e, byte[] f)
        {
            return new AesGcm96.GcmDecryptor96(c, d, e, f, this.GetTagLength(), this.FeedbackSizeValue);
        }
    }
}
