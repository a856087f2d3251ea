/*
 * Computes a CBC-MAC. Input is gathered into a one-block buffer, and each full block is encrypted
 * through a CBC encryptor whose chaining state carries the running MAC. The newest block is always
 * held back until more data arrives, so HashFinal passes the last full or partial block through
 * TransformFinalBlock with the chosen padding, then trims the result. HashFinal calls Initialize
 * itself to clear the buffer and get a fresh or reusable encryptor for the next message.
 */
namespace Ixvazo {
    internal sealed class CbcMacHash : System.Security.Cryptography.HashAlgorithm {
        private SymmetricCipherBase cipher;
        private System.Security.Cryptography.ICryptoTransform transform;
        private byte[] key;
        private byte[] iv;
        private byte[] buffer;
        private int bufferOffset;
        private CbcMacHash() {
        }
        /// <summary>
        /// Defaults to a 16-byte zero IV, zero padding and a MAC of half the block size; for a
        /// 128-bit block the MAC is 64 bits, or 8 bytes.
        /// </summary>
        public CbcMacHash(SymmetricCipherBase cipher, byte[] key) : this(cipher, key, new byte[16], cipher.GetBlockSize() / 2, System.Security.Cryptography.PaddingMode.Zeros) {
        }
        public CbcMacHash(SymmetricCipherBase cipher, byte[] key, byte[] iv, int hashSize, System.Security.Cryptography.PaddingMode padding) {
            HashSizeValue = hashSize;
            this.cipher = cipher;
            this.cipher.Mode = System.Security.Cryptography.CipherMode.CBC;
            this.cipher.Padding = padding;
            this.key = key;
            this.iv = iv;
            buffer = new byte[cipher.GetBlockSize() / 8];
            Initialize();
        }
        public override void Initialize() {
            bufferOffset = 0;
            for (int i = 0; i < buffer.Length; i++) {
                buffer[i] = 0;
            }
            // A transform that cannot be reused still holds chaining state from the last message,
            // so a new one is created.
            if (transform == null || !transform.CanReuseTransform) {
                transform = cipher.CreateEncryptor(key, iv);
            }
        }
        public void HashByte(byte input) {
            // A full buffer is encrypted only once another byte arrives, so the last block is
            // always left for HashFinal.
            if (bufferOffset == buffer.Length) {
                try {
                    transform.TransformBlock(buffer, 0, buffer.Length, buffer, 0);
                } catch (System.Exception e) {
                    throw new CryptoException2(e.ToString());
                }
                bufferOffset = 0;
            }
            buffer[bufferOffset++] = input;
        }
        protected override void HashCore(byte[] array, int offset, int count) {
            int blockSize = buffer.Length;
            int free = blockSize - bufferOffset;
            if (count > free) {
                System.Array.Copy(array, offset, buffer, bufferOffset, free);
                try {
                    transform.TransformBlock(buffer, 0, blockSize, buffer, 0);
                } catch (System.Exception e) {
                    throw new CryptoException2(e.ToString());
                }
                bufferOffset = 0;
                count -= free;
                offset += free;
                // The strict comparison keeps a full block buffered. With a 16-byte block, an
                // empty buffer and 32 bytes of input, one block is encrypted above and the other
                // 16 bytes stay in buffer.
                while (count > blockSize) {
                    try {
                        transform.TransformBlock(array, offset, blockSize, buffer, 0);
                    } catch (System.Exception e) {
                        throw new CryptoException2(e.ToString());
                    }
                    count -= blockSize;
                    offset += blockSize;
                }
            }
            System.Array.Copy(array, offset, buffer, bufferOffset, count);
            bufferOffset += count;
        }
        protected override byte[] HashFinal() {
            byte[] result;
            try {
                result = transform.TransformFinalBlock(buffer, 0, bufferOffset);
            } catch (System.Exception e) {
                throw new CryptoException2(e.ToString());
            }
            // When the last block was full, only the first block of output is kept, which drops
            // any extra block a padding mode adds.
            if (bufferOffset == cipher.GetBlockSize() / 8) {
                byte[] block = new byte[cipher.GetBlockSize() / 8];
                System.Array.Copy(result, 0, block, 0, block.Length);
                result = block;
            }
            // Truncates to HashSizeValue bits; for 64 bits, the first 8 bytes are kept.
            if (result.Length > HashSizeValue / 8) {
                byte[] mac = new byte[HashSizeValue / 8];
                System.Array.Copy(result, 0, mac, 0, mac.Length);
                result = mac;
            }
            Initialize();
            return result;
        }
    }
}
