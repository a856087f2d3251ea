/*
 * Configures a GCM variant that allows 128-, 192- and 256-bit keys (step 64) and tags from 8 to
 * 128 bits with a 128-bit default. It generates 11-byte random nonces. Its nested encryptor and
 * decryptor receive the key, nonce, associated data, tag length and feedback size.
 */
using System.Security.Cryptography;

namespace Ixvazo
{
    internal partial class AesGcmWide : AeadAlgorithm
    {
        public AesGcmWide()
        {
            this.LegalBlockSizesValue = new KeySizes[]
            {
                new KeySizes(128, 128, 0)
            };
            this.LegalKeySizesValue = new KeySizes[]
            {
                new KeySizes(128, 256, 64)
            };
            this.TagSizes = new KeySizes[]
            {
                new KeySizes(8, 128, 8)
            };
            this.KeySizeValue = 256;
            this.BlockSizeValue = 128;
            this.FeedbackSizeValue = 128;
            // Must follow the TagSizes assignment above, because the range check reads it.
            this.SetTagLength(128);
        }

        public override ICryptoStream CreateGcmEncryptor(byte[] c, byte[] d, byte[] e)
        {
            return new AesGcmWide.GcmEncryptorWide(c, d, e, this.GetTagLength(), this.FeedbackSizeValue);
        }

        public override ICryptoStream CreateGcmDecryptor(byte[] c, byte[] d, byte[] e, byte[] f)
        {
            return new AesGcmWide.GcmDecryptorWide(c, d, e, f, this.GetTagLength(), this.FeedbackSizeValue);
        }

        public override void GenerateKey()
        {
            this.SetKeyBytes(CryptoUtilities.GenerateRandomBytes(this.KeySizeValue / 8));
        }

        public override void GenerateIV()
        {
            this.SetIV(CryptoUtilities.GenerateRandomBytes(11));
        }

        /// <summary>
        /// Holds a key, nonce, associated data and tag together, along with a nonce length that
        /// defaults to 12.
        /// </summary>
        internal sealed class GcmSavedState
        {
            public byte[] Key;

            public byte[] Nonce;

            public byte[] AssociatedData;

            public byte[] Tag;

            public int DefaultNonceLength = 12;
        }
    }
}
