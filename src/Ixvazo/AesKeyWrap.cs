/*
 * Wraps and unwraps key material with AES in the key wrap pattern. An 8-byte integrity value and
 * the data, split into 8-byte semiblocks, are mixed over six passes of single-block ECB
 * encryptions. Each step folds a step counter into the integrity value. Unwrapping runs the passes
 * in reverse with ECB decryption and compares the recovered integrity value with the expected one.
 * A null or empty initial value selects the built-in default.
 */
using System;
using System.Security.Cryptography;

namespace Ixvazo
{
    internal sealed class AesKeyWrap
    {
        private const int SemiblockSize = 8;

        /// <summary>
        /// Writes a 64-bit value big-endian into eight bytes starting at offset c.
        /// </summary>
        private static void WriteUInt64(ulong a, byte[] b, int c)
        {
            for (int i = 7; i >= 0; i--)
            {
                b[c + i] = (byte)(a & 255UL);
                a >>= 8;
            }
        }

        public byte[] Wrap(byte[] a, byte[] b, int c, int d)
        {
            return this.Wrap(a, null, b, c, d);
        }

        public byte[] Wrap(byte[] a, byte[] b, byte[] c, int d, int e)
        {
            if (b == null || b.Length == 0)
            {
                b = AesKeyWrap.DefaultIv;
            }
            // Key data must be at least two semiblocks and a whole number of them, and the initial
            // value must be 8 bytes. For 16 bytes of key data the output is 24 bytes after 12
            // block encryptions.
            if (e < 16 || e % 8 != 0 || b.Length != 8)
            {
                throw new CryptoException2("Invalid length.");
            }
            AesAlgorithm aes = new AesAlgorithm { Padding = PaddingMode.None, Mode = CipherMode.ECB };
            aes.SetKeyBytes(a);
            ICryptoTransform bh = aes.CreateEncryptor();
            byte[] result = new byte[e + 8];
            byte[] block = new byte[16];
            int i = e / 8;
            Array.Copy(b, 0, result, 0, 8);
            Array.Copy(c, d, result, 8, e);
            for (int j = 0; j <= 5; j++)
            {
                for (int k = 1; k <= i; k++)
                {
                    Array.Copy(result, 0, block, 0, 8);
                    Array.Copy(result, k * 8, block, 8, 8);
                    bh.TransformBlock(block, 0, block.Length, block, 0);
                    // The step counter is k + n*j and runs from 1 to 6n, so for n = 2 the last
                    // step uses 12. It is written big-endian and XORed with the first half of the
                    // encryption to form the new integrity value.
                    AesKeyWrap.WriteUInt64((ulong)(k + i * j), result, 0);
                    for (int l = 0; l < 8; l++)
                    {
                        result[l] ^= block[l];
                    }
                    // The second half of the encryption replaces semiblock k.
                    Array.Copy(block, 8, result, k * 8, 8);
                }
            }
            return result;
        }

        public byte[] Unwrap(byte[] a, byte[] b, int c, int d)
        {
            return this.Unwrap(a, null, b, c, d);
        }

        public byte[] Unwrap(byte[] a, byte[] b, byte[] c, int d, int e)
        {
            if (b == null || b.Length == 0)
            {
                b = AesKeyWrap.DefaultIv;
            }
            if (e < 16 || e % 8 != 0 || b.Length != 8)
            {
                throw new CryptoException2("Invalid length.");
            }
            AesAlgorithm aes = new AesAlgorithm { Padding = PaddingMode.None, Mode = CipherMode.ECB };
            aes.SetKeyBytes(a);
            ICryptoTransform bh = aes.CreateDecryptor();
            byte[] keyData  = new byte[e - 8];
            byte[] integrityBlock = new byte[8];
            byte[] block = new byte[16];
            // Number of data semiblocks, one fewer than the wrapped semiblocks: a 24-byte input
            // gives 2.
            int j = e / 8 - 1;
            Array.Copy(c, d, integrityBlock, 0, 8);
            Array.Copy(c, d + 8, keyData, 0, keyData.Length);
            for (int i = 5; i >= 0; i--)
            {
                for (int k = j; k > 0; k--)
                {
                    // Uses the same step counter as Wrap, XORed into the integrity value before
                    // decryption. Passes and semiblocks are visited in reverse order.
                    AesKeyWrap.WriteUInt64((ulong)(k + j * i), block, 0);
                    for (int l = 0; l < 8; l++)
                    {
                        block[l] ^= integrityBlock[l];
                    }
                    Array.Copy(keyData, (k - 1) * 8, block, 8, 8);
                    bh.TransformBlock(block, 0, block.Length, block, 0);
                    Array.Copy(block, 0, integrityBlock, 0, 8);
                    Array.Copy(block, 8, keyData, (k - 1) * 8, 8);
                }
            }
            for (int m = 0; m < 8; m++)
            {
                // Any byte that differs from the expected initial value throws, so a mismatch
                // returns no key data.
                if (b[m] != integrityBlock[m])
                {
                    throw new CryptoException2("Integrity check failed.");
                }
            }
            return keyData;
        }

        public AesKeyWrap()
        {
        }

        private static byte[] DefaultIv = new byte[]
        {
            166,
            166,
            166,
            166,
            166,
            166,
            166,
            166
        };
    }
}
