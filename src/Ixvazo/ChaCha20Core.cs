/*
 * Produces a 20-round ChaCha keystream and XORs it into byte arrays in place. Initialize loads
 * key, nonce and counter into the 16-word state through SetupState. ProcessBytes and ProcessInput
 * behave the same and pass the data to XorKeyStream, which makes a new 64-byte block at each block
 * boundary and increments state word 12. position carries the offset between calls, so data split
 * across calls gets the same keystream as one call.
 */
using System;

namespace Ixvazo
{
    internal sealed class ChaCha20Core
    {
        
        public ChaCha20Core()
        {
            Reset();
        }

        
        public void Reset()
        {
            for (int i = 0; i < 16; i++)
            {
                state[i] = workingState[i] = 0u;
            }
            for (int j = 0; j < 64; j++)
            {
                keyStream[j] = 0;
            }
            position = 0;
            counter = 0UL;
        }

        
        /// <summary>
        /// Leaves the keystream buffer alone; position 0 makes the next byte start a new block.
        /// </summary>
        public void Initialize(byte[] key, byte[] nonce, long initialCounter)
        {
            SetupState(state, key, nonce, initialCounter);
            position = 0;
        }

        
        public void ProcessBytes(byte[] data)
        {
            // Example with 10 then 60 bytes: the first call makes a block and leaves position at
            // 10. The second uses offsets 10–63 of that block, then a new block for its last 6
            // bytes, leaving position at 6.
            XorKeyStream(data, state, workingState, keyStream, position);
            position += data.Length;
            position %= 64;
        }

        
        public void ProcessInput(byte[] data)
        {
            XorKeyStream(data, state, workingState, keyStream, position);
            position += data.Length;
            position %= 64;
        }

        
        /// <summary>
        /// Only SetCounter changes this value; generating blocks does not.
        /// </summary>
        public ulong GetCounter()
        {
            return counter;
        }

        
        /// <summary>
        /// A value over 32 bits puts its high half in word 12 and its low half in word 13;
        /// otherwise only word 12 changes. Returns 0.
        /// </summary>
        public int SetCounter(ulong value)
        {
            uint high = (uint)(value >> 32);
            uint low = (uint)value;
            if (value > 0UL && high > 0U)
            {
                state[12] = high;
                state[13] = low;
            }
            else
            {
                state[12] = low;
            }
            counter = value;
            return 0;
        }

        /// <summary>
        /// Runs rounds/2 double rounds, each four column then four diagonal quarter-rounds, on a
        /// copy in d. It then adds input back word by word and writes 16 little-endian words to
        /// output.
        /// </summary>
        private static void GenerateBlock(int rounds, uint[] input, uint[] d, byte[] output)
        {
            Array.Copy(input, 0, d, 0, 16);
            for (int i = rounds; i > 0; i -= 2)
            {
                d[0] += d[4];
                d[12] = RotateLeft(d[12] ^ d[0], 16);
                d[8] += d[12];
                d[4] = RotateLeft(d[4] ^ d[8], 12);
                d[0] += d[4];
                d[12] = RotateLeft(d[12] ^ d[0], 8);
                d[8] += d[12];
                d[4] = RotateLeft(d[4] ^ d[8], 7);
                d[1] += d[5];
                d[13] = RotateLeft(d[13] ^ d[1], 16);
                d[9] += d[13];
                d[5] = RotateLeft(d[5] ^ d[9], 12);
                d[1] += d[5];
                d[13] = RotateLeft(d[13] ^ d[1], 8);
                d[9] += d[13];
                d[5] = RotateLeft(d[5] ^ d[9], 7);
                d[2] += d[6];
                d[14] = RotateLeft(d[14] ^ d[2], 16);
                d[10] += d[14];
                d[6] = RotateLeft(d[6] ^ d[10], 12);
                d[2] += d[6];
                d[14] = RotateLeft(d[14] ^ d[2], 8);
                d[10] += d[14];
                d[6] = RotateLeft(d[6] ^ d[10], 7);
                d[3] += d[7];
                d[15] = RotateLeft(d[15] ^ d[3], 16);
                d[11] += d[15];
                d[7] = RotateLeft(d[7] ^ d[11], 12);
                d[3] += d[7];
                d[15] = RotateLeft(d[15] ^ d[3], 8);
                d[11] += d[15];
                d[7] = RotateLeft(d[7] ^ d[11], 7);
                d[0] += d[5];
                d[15] = RotateLeft(d[15] ^ d[0], 16);
                d[10] += d[15];
                d[5] = RotateLeft(d[5] ^ d[10], 12);
                d[0] += d[5];
                d[15] = RotateLeft(d[15] ^ d[0], 8);
                d[10] += d[15];
                d[5] = RotateLeft(d[5] ^ d[10], 7);
                d[1] += d[6];
                d[12] = RotateLeft(d[12] ^ d[1], 16);
                d[11] += d[12];
                d[6] = RotateLeft(d[6] ^ d[11], 12);
                d[1] += d[6];
                d[12] = RotateLeft(d[12] ^ d[1], 8);
                d[11] += d[12];
                d[6] = RotateLeft(d[6] ^ d[11], 7);
                d[2] += d[7];
                d[13] = RotateLeft(d[13] ^ d[2], 16);
                d[8] += d[13];
                d[7] = RotateLeft(d[7] ^ d[8], 12);
                d[2] += d[7];
                d[13] = RotateLeft(d[13] ^ d[2], 8);
                d[8] += d[13];
                d[7] = RotateLeft(d[7] ^ d[8], 7);
                d[3] += d[4];
                d[14] = RotateLeft(d[14] ^ d[3], 16);
                d[9] += d[14];
                d[4] = RotateLeft(d[4] ^ d[9], 12);
                d[3] += d[4];
                d[14] = RotateLeft(d[14] ^ d[3], 8);
                d[9] += d[14];
                d[4] = RotateLeft(d[4] ^ d[9], 7);
            }
            for (int j = 0; j < 16; j++)
            {
                WriteUInt32(d[j] + input[j], output, j * 4);
            }
        }

        private static uint ReadUInt32(byte[] b, int c)
        {
            return (uint)b[c] & 255U | (uint)b[c + 1] << 8 & 65280U | (uint)b[c + 2] << 16 & 16711680U | (uint)b[c + 3] << 24 & 4278190080U;
        }

        public static void WriteUInt32(uint b, byte[] c, int d)
        {
            c[d++] = (byte)b;
            c[d++] = (byte)(b >> 8);
            c[d++] = (byte)(b >> 16);
            c[d++] = (byte)(b >> 24);
        }

        /// <summary>
        /// C# masks a uint shift count to 5 bits, so &gt;&gt; -c shifts by 32 - c, e.g. by 20 when
        /// c is 12.
        /// </summary>
        private static uint RotateLeft(uint b, int c)
        {
            return b << c | b >> -c;
        }

        /// <summary>
        /// Words 0–3 take Sigma and words 4–11 the 32-byte key, little-endian. A 12-byte nonce puts
        /// the counter's low 32 bits in word 12 and the nonce in words 13–15. An 8-byte nonce puts
        /// the counter's high and low halves in words 12 and 13 and the nonce in words 14–15. Other
        /// nonce lengths leave words 12–15 unchanged.
        /// </summary>
        public static void SetupState(uint[] b, byte[] c, byte[] d, long e)
        {
            Array.Copy(Sigma, 0, b, 0, 4);
            b[4] = ReadUInt32(c, 0);
            b[5] = ReadUInt32(c, 4);
            b[6] = ReadUInt32(c, 8);
            b[7] = ReadUInt32(c, 12);
            b[8] = ReadUInt32(c, 16);
            b[9] = ReadUInt32(c, 20);
            b[10] = ReadUInt32(c, 24);
            b[11] = ReadUInt32(c, 28);
            if (d.Length == 12)
            {
                b[12] = (uint)e;
                b[13] = ReadUInt32(d, 0);
                b[14] = ReadUInt32(d, 4);
                b[15] = ReadUInt32(d, 8);
                return;
            }
            if (d.Length == 8)
            {
                b[12] = (uint)(e >> 32);
                b[13] = (uint)e;
                b[14] = ReadUInt32(d, 0);
                b[15] = ReadUInt32(d, 4);
            }
        }

        /// <summary>
        /// f is where b starts within the cached block e. Each block is made before word 12 is
        /// incremented, so the first block uses the counter passed to Initialize. If the increment
        /// wraps to 0 it throws before any byte of that block is used; only word 12 is ever
        /// incremented.
        /// </summary>
        internal static void XorKeyStream(byte[] b, uint[] c, uint[] d, byte[] e, int f)
        {
            int index = 0;
            int blockOffset;
            while (index < b.Length)
            {
                blockOffset = (index + f) % 64;
                if (blockOffset == 0)
                {
                    GenerateBlock(20, c, d, e);
                    uint nextCounter = c[12] + 1u;
                    c[12] = nextCounter;
                    if (nextCounter == 0U)
                    {
                        throw new CryptoException2("The ChaCha counter overflow.");
                    }
                }
                b[index] = (byte)(e[blockOffset] ^ b[index]);
                index++;
            }
        }

        /// <summary>
        /// Constant words for state words 0–3.
        /// </summary>
        private static readonly uint[] Sigma = new uint[]
        {
            1634760805U,
            857760878U,
            2036477234U,
            1797285236U
        };

        public const int StateWordCount = 16;

        private const int Rounds = 20;

        /// <summary>
        /// Offset 0–63 of the next unused byte in keyStream.
        /// </summary>
        private int position;

        private ulong counter;

        private uint[] state = new uint[16];

        /// <summary>
        /// Scratch copy used during the rounds.
        /// </summary>
        private uint[] workingState = new uint[16];

        /// <summary>
        /// Current keystream block, used across calls until position wraps to 0.
        /// </summary>
        private byte[] keyStream = new byte[64];
    }
}
