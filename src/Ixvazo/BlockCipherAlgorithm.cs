/*
 * Sets up a symmetric block cipher whose keys and blocks may be 128, 192 or 256 bits. It defaults
 * to a 256-bit key, 128-bit blocks, CBC mode and no padding. Keys and IVs are random bytes sized
 * from the current settings, and both transform factories pass along the current mode, padding and
 * sizes.
 */
using System.Security.Cryptography;

namespace Ixvazo
{
    internal class BlockCipherAlgorithm : SymmetricCipherBase
    {
        public BlockCipherAlgorithm()
        {
            // KeySizes(128, 256, 64) admits 128, 192 and 256.
            LegalKeySizesValue = new KeySizes[]{ new KeySizes(128, 256, 64) };
            LegalBlockSizesValue = new KeySizes[]{ new KeySizes(128, 256, 64) };
            BlockSizeValue = 128;
            FeedbackSizeValue = 128;
            KeySizeValue = 256;
            ModeValue = CipherMode.CBC;
            PaddingValue = PaddingMode.None;
        }

        public override void GenerateKey()
        {
            // The default 256-bit key gives 32 random bytes.
            SetKeyBytes(CryptoUtilities.GenerateRandomBytes(KeySizeValue / 8));
        }

        public override void GenerateIV()
        {
            // The IV spans one block, so 128-bit blocks give 16 bytes.
            SetIV(CryptoUtilities.GenerateRandomBytes(BlockSizeValue / 8));
        }

        public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
        {
            // Block size goes in as bytes, while feedback size stays in bits as stored.
            return new RijndaelModeTransform(key, iv, ModeValue, PaddingValue, BlockSizeValue / 8, FeedbackSizeValue);
        }

        public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
        {
            return new RijndaelEcbTransform(key, iv, ModeValue, PaddingValue, BlockSizeValue / 8, FeedbackSizeValue);
        }
    }
}
