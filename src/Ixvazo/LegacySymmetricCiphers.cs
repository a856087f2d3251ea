/*
 * Defines two SymmetricCipherBase configurations. Each sets the legal and default key and block
 * sizes, then hands the key, IV, mode, padding and, for the block cipher, the feedback size to
 * separate transform classes. Generated keys and IVs are random bytes sized from the current
 * KeySizeValue and BlockSizeValue, and they are stored as copies through SetKeyBytes and SetIV.
 */
using System.Security.Cryptography;

namespace Ixvazo
{
    internal class LegacyBlockCipher : SymmetricCipherBase
    {
        public LegacyBlockCipher()
        {
            // The smallest legal key is 8 bits when SecurityProvider.DefaultSecurityFlag is set
            // and 112 bits otherwise; legal keys grow in 8-bit steps up to 128.
            LegalKeySizesValue = new[] {
               new KeySizes(SecurityProvider.DefaultSecurityFlag ? 8 : 112, 128, 8)
            };
            // Equal bounds with a skip of 0 allow exactly one block size, 64 bits.
            LegalBlockSizesValue = new[] {
               new KeySizes(64,64, 0)
            };
            BlockSizeValue = 64;
            FeedbackSizeValue = 64;
            KeySizeValue = 64;
            ModeValue = CipherMode.CBC;
            PaddingValue = PaddingMode.None;
        }

        public override void GenerateKey()
        {
            // KeySizeValue is in bits, so the default of 64 gives an 8-byte random key.
            SetKeyBytes(CryptoUtilities.GenerateRandomBytes(KeySizeValue / 8));
        }

        public override void GenerateIV()
        {
            SetIV(CryptoUtilities.GenerateRandomBytes(BlockSizeValue / 8));
        }

        public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
        {
            // The key and IV come from the arguments, while mode, padding and feedback size come
            // from this instance's current settings.
            return new KeyedModeTransform(key, iv, ModeValue, PaddingValue, FeedbackSizeValue);
        }

        public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
        {
            return new KeyedEcbTransform(key, iv, ModeValue, PaddingValue, FeedbackSizeValue);
        }
    }

    internal class Rc4Cipher : SymmetricCipherBase
    {
        public Rc4Cipher()
        {
            // Keys range from 8 or 112 bits, depending on SecurityProvider.DefaultSecurityFlag, up
            // to 2048 bits in 8-bit steps.
            LegalKeySizesValue = new[] {
               new KeySizes (SecurityProvider.DefaultSecurityFlag ? 8 : 112, 2048, 8)
            };
            LegalBlockSizesValue = new[] {
               new KeySizes (8, 2048, 8)
            };
            BlockSizeValue = 64;
            FeedbackSizeValue = 64;
            KeySizeValue = 128;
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
            // SecurityProvider.WeakAlgorithmsAllowed is checked on every call, so a change to it
            // affects the next transform requested.
            if (!SecurityProvider.WeakAlgorithmsAllowed) throw new CryptoException2("RC4 is deprecated.");
            return new LegacyModeTransform(key, iv, ModeValue, PaddingValue);
        }

        public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
        {
            if (!SecurityProvider.WeakAlgorithmsAllowed) throw new CryptoException2("RC4 is deprecated.");
            return new LegacyEcbTransform(key, iv, ModeValue, PaddingValue);
        }
    }
}
