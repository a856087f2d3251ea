/*
 * Produces a Salsa20 or XSalsa20 key stream and XORs it into caller buffers in place, so the same
 * call both encrypts and decrypts. Initialize builds the 16-word state from the key, the nonce and
 * a starting block counter. Each 64-byte key stream block comes from running the round function on
 * that state and adding the state back, after which the 64-bit counter in words 8 and 9 is
 * incremented. The key stream buffer and position carry over between ApplyKeyStream calls, so data
 * split across calls is processed as one continuous stream.
 */
using System;

namespace Ixvazo
{
    internal sealed class Salsa20Engine
    {
        public int GetMode()
        {
            return this.mode;
        }

        /// <summary>
        /// Changing the mode here does not rebuild the state; only Initialize applies a mode to the
        /// key setup.
        /// </summary>
        public void SetMode(int value)
        {
            this.mode = value;
        }

        /// <summary>
        /// counter sets the starting 64-bit block counter. The offset held in position is reset to
        /// 0.
        /// </summary>
        public void Initialize(byte[] key, byte[] nonce, ulong counter, int rounds, int mode)
        {
            Salsa20Engine.SetupState(this.state, key, nonce, counter, mode);
            this.mode = mode;
            this.rounds = rounds;
            this.position = 0;
        }

        /// <summary>
        /// position is kept modulo 64 so the next call resumes inside the current block. For
        /// example, at position 60 a 10-byte call uses key stream bytes 60-63, generates a new
        /// block for the other 6 bytes, and leaves position at 6.
        /// </summary>
        public void ApplyKeyStream(byte[] data)
        {
            Salsa20Engine.XorKeyStream(data, this.state, this.workingState, this.keyStream, this.position, this.rounds);
            this.position += data.Length;
            this.position &= 63;
        }

        public void Transform(byte[] data)
        {
            this.ApplyKeyStream(data);
        }

        private static void GenerateBlock(int rounds, uint[] input, uint[] x, byte[] output)
        {
            Array.Copy(input, 0, x, 0, 16);
            // Each pass performs a column round and a row round and subtracts 2, so an odd count
            // such as 7 still runs four passes, which is 8 rounds.
            for (int remainingRounds = rounds; remainingRounds > 0; remainingRounds -= 2)
            {
                x[4] ^= Salsa20Engine.RotateLeft(x[0] + x[12], 7);
                x[8] ^= Salsa20Engine.RotateLeft(x[4] + x[0], 9);
                x[12] ^= Salsa20Engine.RotateLeft(x[8] + x[4], 13);
                x[0] ^= Salsa20Engine.RotateLeft(x[12] + x[8], 18);
                x[9] ^= Salsa20Engine.RotateLeft(x[5] + x[1], 7);
                x[13] ^= Salsa20Engine.RotateLeft(x[9] + x[5], 9);
                x[1] ^= Salsa20Engine.RotateLeft(x[13] + x[9], 13);
                x[5] ^= Salsa20Engine.RotateLeft(x[1] + x[13], 18);
                x[14] ^= Salsa20Engine.RotateLeft(x[10] + x[6], 7);
                x[2] ^= Salsa20Engine.RotateLeft(x[14] + x[10], 9);
                x[6] ^= Salsa20Engine.RotateLeft(x[2] + x[14], 13);
                x[10] ^= Salsa20Engine.RotateLeft(x[6] + x[2], 18);
                x[3] ^= Salsa20Engine.RotateLeft(x[15] + x[11], 7);
                x[7] ^= Salsa20Engine.RotateLeft(x[3] + x[15], 9);
                x[11] ^= Salsa20Engine.RotateLeft(x[7] + x[3], 13);
                x[15] ^= Salsa20Engine.RotateLeft(x[11] + x[7], 18);
                x[1] ^= Salsa20Engine.RotateLeft(x[0] + x[3], 7);
                x[2] ^= Salsa20Engine.RotateLeft(x[1] + x[0], 9);
                x[3] ^= Salsa20Engine.RotateLeft(x[2] + x[1], 13);
                x[0] ^= Salsa20Engine.RotateLeft(x[3] + x[2], 18);
                x[6] ^= Salsa20Engine.RotateLeft(x[5] + x[4], 7);
                x[7] ^= Salsa20Engine.RotateLeft(x[6] + x[5], 9);
                x[4] ^= Salsa20Engine.RotateLeft(x[7] + x[6], 13);
                x[5] ^= Salsa20Engine.RotateLeft(x[4] + x[7], 18);
                x[11] ^= Salsa20Engine.RotateLeft(x[10] + x[9], 7);
                x[8] ^= Salsa20Engine.RotateLeft(x[11] + x[10], 9);
                x[9] ^= Salsa20Engine.RotateLeft(x[8] + x[11], 13);
                x[10] ^= Salsa20Engine.RotateLeft(x[9] + x[8], 18);
                x[12] ^= Salsa20Engine.RotateLeft(x[15] + x[14], 7);
                x[13] ^= Salsa20Engine.RotateLeft(x[12] + x[15], 9);
                x[14] ^= Salsa20Engine.RotateLeft(x[13] + x[12], 13);
                x[15] ^= Salsa20Engine.RotateLeft(x[14] + x[13], 18);
            }
            // Each input word is added to its mixed word before the 64 little-endian bytes are
            // written; SetupState subtracts the input words again to undo this step.
            for (int i2 = 0; i2 < 16; i2++)
            {
                x[i2] += input[i2];
                Salsa20Engine.WriteUInt32(x[i2], output, i2 * 4);
            }
        }

        private static void SetupState(uint[] s, byte[] key, byte[] nonce, ulong nonceValue, int mode)
        {
            bool isXSalsa = mode == 1;
            if (!isXSalsa && key.Length != 32 && key.Length != 16)
            {
                throw new CryptoException2("salsa20 requires a 128 or 256 bit key");
            }
            if (isXSalsa && key.Length != 32)
            {
                throw new CryptoException2("xsalsa20 requires a 256 bit key");
            }
            if (!isXSalsa && nonce.Length != 8)
            {
                throw new CryptoException2("salsa20 requires exactly 64 bit iv");
            }
            if (isXSalsa && nonce.Length != 24)
            {
                throw new CryptoException2("xsalsa20 requires exactly 192 bit iv");
            }
            // A 16-byte key fills both key slots with the same bytes and selects Tau for the
            // constants in words 0, 5, 10 and 15. A 32-byte key is split across words 1-4 and
            // 11-14 and uses Sigma.
            bool shortKey = key.Length == 16;
            for (int i = 0; i < 4; i++)
            {
                s[i * 5] = (shortKey ? Salsa20Engine.Tau[i] : Salsa20Engine.Sigma[i]);
            }
            s[1] = Salsa20Engine.ReadUInt32(key, 0);
            s[2] = Salsa20Engine.ReadUInt32(key, 4);
            s[3] = Salsa20Engine.ReadUInt32(key, 8);
            s[4] = Salsa20Engine.ReadUInt32(key, 12);
            s[11] = Salsa20Engine.ReadUInt32(key, shortKey ? 0 : 16);
            s[12] = Salsa20Engine.ReadUInt32(key, shortKey ? 4 : 20);
            s[13] = Salsa20Engine.ReadUInt32(key, shortKey ? 8 : 24);
            s[14] = Salsa20Engine.ReadUInt32(key, shortKey ? 12 : 28);
            s[6] = Salsa20Engine.ReadUInt32(nonce, 0);
            s[7] = Salsa20Engine.ReadUInt32(nonce, 4);
            // Words 8 and 9 hold the block counter, low half first; for Salsa20 the setup ends
            // here.
            s[8] = (uint)nonceValue;
            s[9] = (uint)(nonceValue >> 32);
            if (!isXSalsa)
            {
                return;
            }
            // XSalsa20 first mixes the key with nonce bytes 0-15 through 20 rounds. Subtracting
            // the input words undoes GenerateBlock's final addition, and the mixed words 0, 5, 10,
            // 15, 6, 7, 8 and 9 become the new key words. Nonce bytes 16-23 then take words 6 and
            // 7.
            s[8] = Salsa20Engine.ReadUInt32(nonce, 8);
            s[9] = Salsa20Engine.ReadUInt32(nonce, 12);
            uint[] mixed = new uint[16];
            Salsa20Engine.GenerateBlock(20, s, mixed, new byte[64]);
            s[1] = mixed[0] - s[0];
            s[2] = mixed[5] - s[5];
            s[3] = mixed[10] - s[10];
            s[4] = mixed[15] - s[15];
            s[11] = mixed[6] - s[6];
            s[12] = mixed[7] - s[7];
            s[13] = mixed[8] - s[8];
            s[14] = mixed[9] - s[9];
            s[6] = Salsa20Engine.ReadUInt32(nonce, 16);
            s[7] = Salsa20Engine.ReadUInt32(nonce, 20);
            s[8] = (uint)nonceValue;
            s[9] = (uint)(nonceValue >> 32);
        }

        /// <summary>
        /// bytesExpected is the stream position at entry. A new block is generated whenever the
        /// position reaches a multiple of 64, so a call starting at 0 generates one at once, and
        /// the first block uses the initial counter before it is incremented.
        /// </summary>
        internal static void XorKeyStream(byte[] b, uint[] s, uint[] x, byte[] z, int bytesExpected, int rounds)
        {
            int blockOffset;
            for (int i = 0; i < b.Length; i++)
            {
                blockOffset = (i + bytesExpected) % 64;
                if (blockOffset == 0)
                {
                    Salsa20Engine.GenerateBlock(rounds, s, x, z);
                    Salsa20Engine.IncrementCounter(s);
                }
                b[i] = (byte)(z[blockOffset] ^ b[i]);
            }
        }

        private static uint ReadUInt32(byte[] source, int offset)
        {
            return (uint)(source[offset] & 255 | source[offset + 1] << 8 & 65280 | source[offset + 2] << 16 & 16711680) | (uint)source[offset + 3] << 24 & 4278190080u;
        }

        private static void WriteUInt32(uint value, byte[] target, int offset)
        {
            target[offset++] = (byte)value;
            target[offset++] = (byte)(value >> 8);
            target[offset++] = (byte)(value >> 16);
            target[offset] = (byte)(value >> 24);
        }

        private static uint RotateLeft(uint value, int count)
        {
            // C# masks a uint shift count to its low five bits, so >> -count shifts right by 32 -
            // count; for count 7 that is 25.
            return value << count | value >> -count;
        }

        /// <summary>
        /// The high word 9 is incremented only when the low word 8 wraps to 0, so together they
        /// count as one 64-bit value.
        /// </summary>
        private static void IncrementCounter(uint[] s)
        {
            s[8] += 1U;
            if (s[8] == 0U)
            {
                s[9] += 1U;
            }
        }

        private uint[] state = new uint[16];

        private uint[] workingState = new uint[16];

        /// <summary>
        /// Holds the most recent key stream block, reused across calls until position wraps back to
        /// 0.
        /// </summary>
        private byte[] keyStream = new byte[64];

        private int position;

        private int rounds = 20;

        /// <summary>
        /// Defaults to 1, matching ModeXSalsa20, until Initialize or SetMode changes it.
        /// </summary>
        private int mode = 1;

        /// <summary>
        /// Four constant words placed in state words 0, 5, 10 and 15 for 32-byte keys; Tau below
        /// serves 16-byte keys.
        /// </summary>
        private static uint[] Sigma = new uint[]
        {
            1634760805U,
            857760878U,
            2036477234U,
            1797285236U
        };

        private static uint[] Tau = new uint[]
        {
            1634760805U,
            824206446U,
            2036477238U,
            1797285236U
        };

        public const int DefaultRounds = 20;

        public const int BlockBytes = 16;

        public const int ModeSalsa20 = 0;

        public const int ModeXSalsa20 = 1;
    }
}
