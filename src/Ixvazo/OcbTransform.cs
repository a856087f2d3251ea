/*
 * Implements an XTS-style tweaked AES transform with ciphertext stealing. The first half of the
 * key encrypts or decrypts data. The second half encrypts the nonce into a tweak, which is XORed
 * in before and after each block and then doubled. The nonce advances, and the tweak is rebuilt,
 * every RefreshInterval bytes of blocks. TransformFinalBlock also accepts a trailing partial block
 * if the input holds at least 16 bytes.
 */
using System;
using System.Security.Cryptography;

namespace Ixvazo
{
    internal sealed class OcbTransform : ICryptoTransform, IDisposable
    {
        private const int BlockSize = 16;
        private uint[] tweakSchedule;
        private byte[] tweak;
        private long nonce;
        private long blockIndex;
        private bool encrypting;
        protected byte[] BlockBuffer;
        private bool disposed;
        private uint[] dataSchedule = new uint[64];
        private int rounds = 10;
        /// <summary>
        /// The nonce advances every RefreshInterval/16 blocks, so the value must be 16 or more or
        /// the modulo divides by zero. 512 gives a new tweak every 32 blocks.
        /// </summary>
        public int RefreshInterval = 512;

        internal OcbTransform(byte[] key, bool encrypt)
        {
            this.encrypting = encrypt;
            // Both key halves have the same length, for example 16 bytes each from a 32-byte key.
            // The two output arrays are swapped by direction so that dataSchedule matches what
            // ProcessBlock does. The tweak schedule is always expanded the same way, because
            // tweaks are only encrypted.
            int half = key.Length / 2;
            this.tweakSchedule = new uint[64];
            uint[] scratch = new uint[64];
            this.BlockBuffer = new byte[16];
            if (encrypt) this.rounds = AesAlgorithm.ExpandKey(key, 0, half, this.dataSchedule, scratch);
            else this.rounds = AesAlgorithm.ExpandKey(key, 0, half, scratch, this.dataSchedule);
            AesAlgorithm.ExpandKey(key, half, half, this.tweakSchedule, scratch);
        }

        public bool CanReuseTransform => this.QueryCanReuse();
        public bool CanTransformMultipleBlocks => this.QueryCanTransformMultiple();
        public int InputBlockSize => this.QueryInputBlockSize();
        public int OutputBlockSize => this.QueryOutputBlockSize();

        public bool QueryCanReuse() => true;
        public bool QueryCanTransformMultiple() => true;
        public int QueryInputBlockSize() => 16;
        public int QueryOutputBlockSize() => 16;

        public int TransformBlock(byte[] inputBuffer, int inputOffset,
                                  int inputCount, byte[] outputBuffer, int outputOffset)
        {
            // Drops any trailing partial block and reports only the bytes processed.
            inputCount = inputCount / 16 * 16;
            this.Transform(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset, false);
            return inputCount;
        }

        public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset,
                                          int inputCount)
        {
            byte[] data = new byte[inputCount];
            this.Transform(inputBuffer, inputOffset, inputCount, data, 0, true);
            return data;
        }

        /// <summary>
        /// Read when the tweak is first built and at each refresh, so a change after the first
        /// transform takes effect only at the next refresh.
        /// </summary>
        public void SetNonce(long t) { this.nonce = t; }
        public void SetRefreshInterval(int d) { this.RefreshInterval = d; }

        private void UpdateTweak()
        {
            StringHelper.WriteLittleEndian(this.nonce, this.tweak, 0, 16);
            AesAlgorithm.EncryptBlock(this.tweak, this.tweakSchedule, this.rounds);
        }

        /// <summary>
        /// Shifts the tweak left by one bit with byte 0 least significant, carrying each byte's top
        /// bit into the next byte. A fixed constant is XORed into byte 0 when a bit leaves byte 15.
        /// </summary>
        private void MultiplyTweak()
        {
            byte d = 0;
            for (int i = 0; i < 16; i++)
            {
                byte b = (byte)(this.tweak[i] >> 7 & 1);
                this.tweak[i] = (byte)((this.tweak[i] << 1) + d & 255);
                d = b;
            }
            if (d != 0) this.tweak[0] ^= 135;
        }

        private void ProcessBlock()
        {
            if (this.encrypting) AesAlgorithm.EncryptBlock(this.BlockBuffer, this.dataSchedule, this.rounds);
            else AesAlgorithm.DecryptBlock(this.BlockBuffer, this.dataSchedule, this.rounds);
        }

        private void Transform(byte[] b, int i, int q, byte[] a, int j, bool s)
        {
            if (q == 0) return;
            if (q < 16) throw new CryptoException2("Invalid Input.");
            int blockCount = q / 16;
            int tailLength = q % 16;
            if (!s && tailLength > 0) throw new CryptoException2("Invalid Input.");
            // With a tail, the last full block is held back for stealing. For example, 40 bytes
            // give 2 blocks and an 8-byte tail: one block goes through the loop and bytes 16..39
            // go through stealing.
            int plainBlocks = (tailLength == 0) ? blockCount : (blockCount - 1);
            if (this.tweak == null) { this.tweak = new byte[16]; this.UpdateTweak(); }
            int remaining = q;
            int blocksDone = 0;
            while (blocksDone < plainBlocks && remaining > 0)
            {
                Array.Copy(b, i, this.BlockBuffer, 0, 16);
                i += 16;
                // The refresh happens before the block whose index is a nonzero multiple of the
                // interval.
                if (this.blockIndex % (this.RefreshInterval / 16) == 0 && this.blockIndex != 0) { this.nonce += 1L; this.UpdateTweak(); }
                for (int x = 0; x < 16; x++) this.BlockBuffer[x] ^= this.tweak[x];
                this.ProcessBlock();
                for (int x = 0; x < 16; x++) this.BlockBuffer[x] ^= this.tweak[x];
                this.MultiplyTweak();
                Array.Copy(this.BlockBuffer, 0, a, j, 16);
                j += 16;
                remaining -= 16;
                blocksDone++;
                this.blockIndex++;
            }
            if (tailLength > 0 && this.blockIndex % (this.RefreshInterval / 16) == 0 && this.blockIndex != 0) { this.nonce += 1L; this.UpdateTweak(); }
            if (tailLength > 0)
            {
                byte[] savedTweak = new byte[16];
                // Encryption uses the current tweak here and the next one for the combined block.
                // Decryption does the reverse, saving the current tweak and restoring it
                // afterward.
                if (!this.encrypting) { Array.Copy(this.tweak, 0, savedTweak, 0, 16); this.MultiplyTweak(); }
                Array.Copy(b, i, this.BlockBuffer, 0, 16);
                i += 16;
                for (int x = 0; x < 16; x++) this.BlockBuffer[x] ^= this.tweak[x];
                this.ProcessBlock();
                for (int x = 0; x < 16; x++) this.BlockBuffer[x] ^= this.tweak[x];
                if (this.encrypting) this.MultiplyTweak();
                byte[] partialBlock = new byte[tailLength];
                Array.Copy(this.BlockBuffer, 0, partialBlock, 0, tailLength);
                // The tail bytes overwrite the start of the processed block and keep its remaining
                // bytes. That combined block is processed and written first, and the stolen bytes
                // are written after it.
                Array.Copy(b, i, this.BlockBuffer, 0, tailLength);
                if (!this.encrypting) Array.Copy(savedTweak, 0, this.tweak, 0, 16);
                for (int x = 0; x < 16; x++) this.BlockBuffer[x] ^= this.tweak[x];
                this.ProcessBlock();
                for (int x = 0; x < 16; x++) this.BlockBuffer[x] ^= this.tweak[x];
                Array.Copy(this.BlockBuffer, 0, a, j, 16);
                j += 16;
                Array.Copy(partialBlock, 0, a, j, tailLength);
            }
        }

        protected void DisposeCore(bool b)
        {
            // Only sets the flag, and any later call returns at once.
            if (this.disposed) return;
            this.disposed = true;
        }

        ~OcbTransform() { this.DisposeCore(false); }
        public void Dispose() { this.DisposeCore(true); }
    }
}
