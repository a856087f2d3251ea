/*
 * Defines a DES cipher that fixes key and block sizes at 64 bits, defaults to CBC with no padding,
 * and refuses keys found in its weak and semi-weak tables. Keys reach the base class only through
 * SetKeyBytes, which validates them first, and GenerateKey goes through the same path. Creating an
 * encryptor or decryptor requires SecurityProvider.WeakAlgorithmsAllowed, and each transform
 * receives the key, the IV and the current mode, padding and feedback size. The static lookup
 * helpers compare eight bytes exactly against each table row.
 */
using System.Security.Cryptography;

namespace Ixvazo
{
    // Implements the Data Encryption Standard (DES) with 64-bit blocks and a
    // 64-bit key, rejecting weak and semi-weak keys.
    internal class WeakKeyDes : SymmetricCipherBase
    {
        // Key length, in bytes.
        protected const int WeakKeyLength = 8;
        // Weak keys.
        private static byte[][] weakKeys = new[] { new byte[] {1, 1, 1, 1, 1, 1, 1, 1},
                new byte[] {0xFE, 0xFE, 0xFE, 0xFE, 0xFE, 0xFE, 0xFE, 0xFE},
                new byte[] {0x1F, 0x1F, 0x1F, 0x1F, 0x0E, 0x0E, 0x0E, 0x0E},
                new byte[] {0xE0, 0xE0, 0xE0, 0xE0, 0xF1, 0xF1, 0xF1, 0xF1}
        };
        // Semi-weak keys.
        private static byte[][] semiWeakKeys = new[] { new byte[] {0x01, 0xFE, 0x01, 0xFE, 0x01, 0xFE, 0x01, 0xFE},
                new byte[] {0xFE, 0x01, 0xFE, 0x01, 0xFE, 0x01, 0xFE, 0x01},
                new byte[] {0x1F, 0xE0, 0x1F, 0xE0, 0x0E, 0xF1, 0x0E, 0xF1},
                new byte[] {0xE0, 0x1F, 0xE0, 0x1F, 0xF1, 0x0E, 0xF1, 0x0E},
                new byte[] {0x01, 0xE0, 0x01, 0xE0, 0x01, 0xF1, 0x01, 0xF1},
                new byte[] {0xE0, 0x01, 0xE0, 0x01, 0xF1, 0x01, 0xF1, 0x01},
                new byte[] {0x1F, 0xFE, 0x1F, 0xFE, 0x0E, 0xFE, 0x0E, 0xFE},
                new byte[] {0xFE, 0x1F, 0xFE, 0x1F, 0xFE, 0x0E, 0xFE, 0x0E},
                new byte[] {0x01, 0x1F, 0x01, 0x1F, 0x01, 0x0E, 0x01, 0x0E},
                new byte[] {0x1F, 0x01, 0x1F, 0x01, 0x0E, 0x01, 0x0E, 0x01},
                new byte[] {0xE0, 0xFE, 0xE0, 0xFE, 0xF1, 0xFE, 0xF1, 0xFE},
                new byte[] {0xFE, 0xE0, 0xFE, 0xE0, 0xFE, 0xF1, 0xFE, 0xF1}
        };

        public WeakKeyDes()
        {
            // Each KeySizes range allows exactly 64 bits with a zero skip, so 64 is the only legal
            // key and block size.
            LegalKeySizesValue = new KeySizes[] { new KeySizes(64, 64, 0) };
            LegalBlockSizesValue = new KeySizes[] { new KeySizes(64, 64, 0) };
            BlockSizeValue = 64;
            FeedbackSizeValue = 64;
            KeySizeValue = 64;
            ModeValue = System.Security.Cryptography.CipherMode.CBC;
            PaddingValue = System.Security.Cryptography.PaddingMode.None;
        }

        public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
        {
            // The flag is read on every call, so changing WeakAlgorithmsAllowed affects any
            // transform requested afterwards.
            if (!SecurityProvider.WeakAlgorithmsAllowed)
            {
                throw new CryptoException2("DES is deprecated.");
            }
            return new DesModeTransform(key, iv, ModeValue, PaddingValue, FeedbackSizeValue);
        }

        public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
        {
            if (!SecurityProvider.WeakAlgorithmsAllowed)
            {
                throw new CryptoException2("DES is deprecated.");
            }
            return new DesEcbTransform(key, iv, ModeValue, PaddingValue, FeedbackSizeValue);
        }

        public override void GenerateKey()
        {
            // 8 random bytes, checked against the weak tables by SetKey, which throws on a match
            // rather than retrying.
            SetKeyBytes(CryptoUtilities.GenerateRandomBytes(KeySizeValue / 8));
        }

        public override void GenerateIV()
        {
            // 64 / 8 gives 8 random IV bytes, one DES block.
            SetIV(CryptoUtilities.GenerateRandomBytes(BlockSizeValue / 8));
        }

        public override void SetKeyBytes(byte[] key)
        {
            // Validation runs before base.SetKeyBytes, so a rejected key throws without being
            // passed on.
            ValidateKey(key, 0);
            base.SetKeyBytes(key);
        }

        protected static void ValidateKey(byte[] key, int offset)
        {
            // Only the first eight bytes are examined; a key matching any of the four weak rows or
            // twelve semi-weak rows throws.
            if (HasWeakKeyAt(key, 0) || HasSemiWeakKeyAt(key, 0))
            {
                throw new CryptoException2("Invalid key: too weak.");
            }
        }

        // Checks for semi-weak keys.
        public static bool IsSemiWeakKey(byte[] key)
        {
            return HasSemiWeakKeyAt(key, 0);
        }

        /// <summary>
        /// Scans each of the twelve rows; the inner loop breaks at the first differing byte, so
        /// column reaches 8 only when all eight bytes match. The key needs at least offset + 8
        /// bytes or indexing can throw IndexOutOfRangeException, and a null key throws
        /// NullReferenceException.
        /// </summary>
        public static bool HasSemiWeakKeyAt(byte[] key, int offset)
        {
            int row = 0;
            int column = 0;
            for (; row < semiWeakKeys.Length; row++)
            {
                column = 0;
                for (; column < 8; column++)
                {
                    if (semiWeakKeys[row][column] != key[column + offset])
                    {
                        break;
                    }
                }

                if (column == 8)
                {
                    return true;
                }
            }
            return false;
        }

        // Checks for weak keys.
        public static bool IsWeakKey(byte[] key)
        {
            return HasWeakKeyAt(key, 0);
        }

        /// <summary>
        /// Runs the same scan over the four weak rows; a key that differs from a row in its first
        /// byte moves to the next row after one comparison.
        /// </summary>
        public static bool HasWeakKeyAt(byte[] key, int offset)
        {
            int row = 0;
            int column = 0;
            for (; row < weakKeys.Length; row++)
            {
                column = 0;
                for (; column < 8; column++)
                {
                    if (weakKeys[row][column] != key[column + offset])
                    {
                        break;
                    }
                }

                if (column == 8)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
