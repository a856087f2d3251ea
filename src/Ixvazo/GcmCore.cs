/*
 * Implements AES-GCM hashing and counter-mode encryption as static steps over a shared HashState,
 * whose Length field tracks the phase. Initialize clears the buffers and builds a 16-entry
 * multiplication table from the hash subkey. UpdateAad then collects nonce bytes, and
 * AbsorbCiphertext derives the initial counter block on its first call and hashes associated data.
 * ProcessBlocks encrypts or decrypts while hashing the ciphertext, and FinalizeTag writes the tag
 * and returns the state to phase 0. Each step throws when called in the wrong phase.
 */
using System;

namespace Ixvazo
{
    /// <summary>
    /// Inherits AesGcm96's configuration, so the instance CreateDefault returns uses 96- to 128-bit
    /// tags.
    /// </summary>
    internal sealed class GcmCore : AesGcm96
    {
        public const int FirstAlgorithmId = 0;
        public const int SecondAlgorithmId = 1;
        public const int ThirdAlgorithmId = 2;

        public GcmCore()
        {
        }

        /// <summary>
        /// Schedule and Rounds must already be set, because BuildTables encrypts with them. Counter
        /// is the byte position in the current partial block. Length is the phase: 0 for the nonce,
        /// 1 for associated data, 2 for payload. LowWord counts nonce bits and then associated-data
        /// bits, and HighWord counts payload bits. IncrementCounter throws only when Index has been
        /// counted down to exactly zero.
        /// </summary>
        internal static void Initialize(HashState c)
        {
            c.Input = new byte[16];
            c.Output = new byte[16];
            c.Key = new byte[16];
            c.Iv = new byte[16];
            c.Counter = 0;
            c.Length = 0;
            c.Initialized = true;
            c.LowWord = 0UL;
            c.HighWord = 0UL;
            c.WordsA = new ulong[16];
            c.WordsB = new ulong[16];
            c.Tail = null;
            c.Index = -1;
            GcmCore.BuildTables(c);
        }

        /// <summary>
        /// Derives the hash subkey H by encrypting a zero block, then loads it as two big-endian
        /// 64-bit halves: high in WordsB and low in WordsA.
        /// </summary>
        private static void BuildTables(HashState c)
        {
            byte[] hashKey = new byte[16];
            AesAlgorithm.EncryptBlock(hashKey, c.Schedule, c.Rounds);
            ulong upperHalf = GcmCore.ReadUInt32(hashKey, 0);
            ulong lowerHalf = GcmCore.ReadUInt32(hashKey, 4);
            ulong high = (upperHalf << 32) | lowerHalf;
            upperHalf = GcmCore.ReadUInt32(hashKey, 8);
            lowerHalf = GcmCore.ReadUInt32(hashKey, 12);
            ulong low = (upperHalf << 32) | lowerHalf;
            // Entry 8 is H itself. The loop fills entries 4, 2 and 1 by one-bit shifts toward the
            // low end, folding a fixed constant into the top 32 bits whenever a set bit falls off.
            c.WordsA[8] = low;
            c.WordsB[8] = high;
            for (int i = 4; i > 0; i >>= 1)
            {
                ulong reduction = (low & 1UL) * 3774873600UL;
                low = (high << 63) | (low >> 1);
                high = (high >> 1 ^ reduction << 32);
                c.WordsA[i] = low;
                c.WordsB[i] = high;
            }
            // Fills the remaining entries by XOR, with entry i+j equal to entry i ^ entry j: for
            // example 12 = 8 ^ 4 and 7 = 4 ^ 3. Entry n therefore combines the H multiples for the
            // set bits of n, and entry 0 stays zero.
            for (int i = 2; i <= 8; i *= 2)
            {
                low = c.WordsA[i];
                high = c.WordsB[i];
                for (int j = 0; j < i; j++)
                {
                    c.WordsA[i + j] = low ^ c.WordsA[j];
                    c.WordsB[i + j] = high ^ c.WordsB[j];
                }
            }
        }

        /// <summary>
        /// Phase 0 only: takes nonce bytes, hashing whole 16-byte groups straight into Input and
        /// collecting partial bytes in Iv.
        /// </summary>
        public static void UpdateAad(HashState c, byte[] d)
        {
            if (c.Length != 0)
            {
                throw new CryptoException2("Invalid call.");
            }
            if (c.Counter < 0 || c.Counter >= 16)
            {
                throw new CryptoException2("Invalid arguments.");
            }
            if (d == null)
            {
                d = new byte[0];
            }
            // Initialized stays true only while the nonce totals at most 12 bytes. This lets
            // AbsorbCiphertext take the direct path for a nonce of exactly 12 bytes.
            if (d.Length + c.Counter > 12)
            {
                c.Initialized = false;
            }
            int i = 0;
            int j = 0;
            if (c.Counter == 0)
            {
                i = 0;
                // The fast path runs only when no partial block is pending. d.Length & -16 rounds
                // down to a multiple of 16, for example 20 to 16.
                while (i < (d.Length & -16))
                {
                    for (int k = 0; k < 16; k++)
                    {
                        c.Input[k] ^= d[i + k];
                    }
                    GcmCore.MultiplyH(c, c.Input);
                    c.LowWord += 128UL;
                    i += 16;
                }
                j += i;
            }
            while (i < d.Length)
            {
                c.Iv[c.Counter] = d[j];
                j++;
                c.Counter++;
                if (c.Counter == 16)
                {
                    for (int l = 0; l < 16; l++)
                    {
                        c.Input[l] ^= c.Iv[l];
                    }
                    GcmCore.MultiplyH(c, c.Input);
                    c.Counter = 0;
                    c.LowWord += 128UL;
                }
                i++;
            }
        }

        /// <summary>
        /// The first call turns the collected nonce into the initial counter block and moves to
        /// phase 1. Every call then XORs associated data into the hash and multiplies by H once per
        /// full block, with LowWord counting the bits.
        /// </summary>
        public static void AbsorbCiphertext(HashState c, byte[] d)
        {
            if (c.Counter > 16 || c.Counter < 0)
            {
                throw new CryptoException2("Invalid arguments.");
            }
            if (c.Length == 0)
            {
                // A 12-byte nonce becomes the counter block directly, followed by a big-endian
                // 32-bit 1: bytes n0..n11 give n0..n11 00 00 00 01.
                if (c.Initialized && c.Counter == 12)
                {
                    Array.Copy(c.Iv, 0, c.Output, 0, 12);
                    c.Output[12] = 0;
                    c.Output[13] = 0;
                    c.Output[14] = 0;
                    c.Output[15] = 1;
                }
                else
                {
                    // Any other nonce length is hashed. Pending bytes are flushed first. Then a
                    // block of eight zero bytes followed by the 64-bit nonce bit length is hashed,
                    // and the result becomes the counter block.
                    for (int i = 0; i < c.Counter; i++)
                    {
                        c.Input[i] ^= c.Iv[i];
                    }
                    if (c.Counter > 0)
                    {
                        c.LowWord += c.Counter * 8u;
                        GcmCore.MultiplyH(c, c.Input);
                    }
                    for (int j = 0; j < 8; j++)
                    {
                        c.Iv[j] = 0;
                    }
                    GcmCore.WriteUInt32((uint)(c.LowWord >> 32), c.Iv, 8);
                    GcmCore.WriteUInt32((uint)c.LowWord, c.Iv, 12);
                    for (int k = 0; k < 16; k++)
                    {
                        c.Input[k] ^= c.Iv[k];
                    }
                    GcmCore.MultiplyH(c, c.Input);
                    Array.Copy(c.Input, 0, c.Output, 0, 16);
                    c.Input = new byte[16];
                }
                // Key keeps the initial counter block for FinalizeTag, while Output is later
                // incremented once per block. Iv, Counter and LowWord are reset so they can serve
                // associated data.
                Array.Copy(c.Output, 0, c.Key, 0, 16);
                c.Iv = new byte[16];
                c.Counter = 0;
                c.LowWord = 0UL;
                c.Length = 1;
            }
            if (c.Length != 1 || c.Counter >= 16)
            {
                throw new CryptoException2("Invalid arguments.");
            }
            if (d == null)
            {
                d = new byte[0];
            }
            int len = 0;
            int index = 0;
            if (c.Counter == 0)
            {
                len = 0;
                while (len < (d.Length & -16))
                {
                    for (int dst = 0; dst < 16; dst++)
                    {
                        c.Input[dst] ^= d[len + dst];
                    }
                    GcmCore.MultiplyH(c, c.Input);
                    c.LowWord += 128UL;
                    len += 16;
                }
                index += len;
            }
            while (len < d.Length)
            {
                // Associated-data bytes are XORed directly into Input, so a pending partial block
                // needs no separate buffer.
                c.Input[c.Counter] ^= d[index];
                index++;
                c.Counter++;
                if (c.Counter == 16)
                {
                    GcmCore.MultiplyH(c, c.Input);
                    c.Counter = 0;
                    c.LowWord += 128UL;
                }
                len++;
            }
        }

        /// <summary>
        /// In phase 2, f true encrypts d into e and f false decrypts e into d. In both cases the
        /// hash absorbs e, the ciphertext, and HighWord counts its bits. Iv holds the current
        /// keystream block and Counter the number of its bytes already used.
        /// </summary>
        public static void ProcessBlocks(HashState c, byte[] d, byte[] e, bool f)
        {
            if (c.Counter > 16 || c.Counter < 0)
            {
                throw new CryptoException2("Invalid arguments.");
            }
            // First call only: flushes any partial associated-data block, then advances and
            // encrypts the counter block to get the first keystream block.
            if (c.Length == 1)
            {
                if (c.Counter > 0)
                {
                    c.LowWord += c.Counter * 8u;
                    GcmCore.MultiplyH(c, c.Input);
                }
                GcmCore.IncrementCounter(c);
                Array.Copy(c.Output, 0, c.Iv, 0, 16);
                AesAlgorithm.EncryptBlock(c.Iv, c.Schedule, c.Rounds);
                c.Counter = 0;
                c.Length = 2;
            }
            if (c.Length != 2)
            {
                throw new CryptoException2("Invalid arguments.");
            }
            if (d == null)
            {
                d = new byte[0];
            }
            int len = 0;
            if (c.Counter == 0)
            {
                if (f)
                {
                    len = 0;
                    // Each whole 16-byte block is XORed with the keystream and hashed, and the
                    // next keystream block is then prepared ahead.
                    while (len < (d.Length & -16))
                    {
                        for (int i = 0; i < 16; i++)
                        {
                            e[len + i] = (byte)(d[len + i] ^ c.Iv[i]);
                            c.Input[i] ^= e[len + i];
                        }
                        c.HighWord += 128UL;
                        GcmCore.MultiplyH(c, c.Input);
                        GcmCore.IncrementCounter(c);
                        Array.Copy(c.Output, 0, c.Iv, 0, 16);
                        AesAlgorithm.EncryptBlock(c.Iv, c.Schedule, c.Rounds);
                        len += 16;
                    }
                }
                else
                {
                    len = 0;
                    while (len < (d.Length & -16))
                    {
                        for (int j = 0; j < 16; j++)
                        {
                            c.Input[j] ^= e[len + j];
                            d[len + j] = (byte)(e[len + j] ^ c.Iv[j]);
                        }
                        c.HighWord += 128UL;
                        GcmCore.MultiplyH(c, c.Input);
                        GcmCore.IncrementCounter(c);
                        Array.Copy(c.Output, 0, c.Iv, 0, 16);
                        AesAlgorithm.EncryptBlock(c.Iv, c.Schedule, c.Rounds);
                        len += 16;
                    }
                }
            }
            while (len < d.Length)
            {
                // A block finished on an earlier byte leaves Counter at 16. It is hashed and a new
                // keystream block is made only when another byte arrives, or in FinalizeTag if
                // none does.
                if (c.Counter == 16)
                {
                    c.HighWord += 128UL;
                    GcmCore.MultiplyH(c, c.Input);
                    GcmCore.IncrementCounter(c);
                    Array.Copy(c.Output, 0, c.Iv, 0, 16);
                    AesAlgorithm.EncryptBlock(c.Iv, c.Schedule, c.Rounds);
                    c.Counter = 0;
                }
                byte b;
                if (f)
                {
                    e[len] = (byte)(d[len] ^ c.Iv[c.Counter]);
                    b = e[len];
                }
                else
                {
                    b = e[len];
                    d[len] = (byte)(e[len] ^ c.Iv[c.Counter]);
                }
                c.Input[c.Counter] ^= b;
                c.Counter++;
                len++;
            }
        }

        /// <summary>
        /// Requires phase 2. Flushes a partial final block, then hashes the 64-bit associated-data
        /// and payload bit lengths. The stored initial counter block is encrypted and XORed with
        /// the hash to give the tag.
        /// </summary>
        public static void FinalizeTag(HashState c, byte[] d)
        {
            if (c.Counter > 16 || c.Counter < 0)
            {
                throw new CryptoException2("Invalid arguments.");
            }
            if (c.Length != 2)
            {
                throw new CryptoException2("Invalid arguments.");
            }
            if (c.Counter > 0)
            {
                c.HighWord += c.Counter * 8u;
                GcmCore.MultiplyH(c, c.Input);
            }
            GcmCore.WriteUInt32((uint)(c.LowWord >> 32), c.Iv, 0);
            GcmCore.WriteUInt32((uint)c.LowWord, c.Iv, 4);
            GcmCore.WriteUInt32((uint)(c.HighWord >> 32), c.Iv, 8);
            GcmCore.WriteUInt32((uint)c.HighWord, c.Iv, 12);
            for (int i = 0; i < 16; i++)
            {
                c.Input[i] ^= c.Iv[i];
            }
            GcmCore.MultiplyH(c, c.Input);
            Array.Copy(c.Key, 0, c.Iv, 0, 16);
            AesAlgorithm.EncryptBlock(c.Iv, c.Schedule, c.Rounds);
            // Writes only the first d.Length bytes, at most 16, so a 12-byte d receives a
            // truncated tag. The state then returns to phase 0.
            for (int j = 0; j < 16 && j < d.Length; j++)
            {
                d[j] = (byte)(c.Iv[j] ^ c.Input[j]);
            }
            c.Length = 0;
        }

        private static ulong ReadUInt32(byte[] c, int d)
        {
            return (ulong)(c[d] << 24) & 4278190080UL | (ulong)(c[d + 1] << 16) & 16711680UL | (ulong)(c[d + 2] << 8) & 65280UL | c[d + 3] & 255UL;
        }

        private static void WriteUInt32(uint c, byte[] d, int e)
        {
            d[e] = (byte)(c >> 24);
            d[e + 1] = (byte)(c >> 16);
            d[e + 2] = (byte)(c >> 8);
            d[e + 3] = (byte)c;
        }

        /// <summary>
        /// Multiplies the 16-byte block d by H in place using the nibble table. It works from the
        /// last byte backward, low nibble before high, and writes the result back big-endian.
        /// </summary>
        private static void MultiplyH(HashState c, byte[] d)
        {
            byte b = (byte)(d[15] & 15);
            ulong low = c.WordsA[b];
            ulong high = c.WordsB[b];
            int droppedNibble;
            for (int i = 15; i >= 0; i--)
            {
                b = (byte)(d[i] & 15);
                byte highNibble = (byte)((d[i] & 255) >> 4);
                if (i != 15)
                {
                    // Each step shifts the 128-bit accumulator four bits toward the low end. The
                    // four dropped bits come back in through ReductionTable, shifted into the top
                    // 16 bits, before the table entry for the next nibble is added.
                    droppedNibble = (int)(low & 15UL);
                    low  = ((high << 60) | (low >> 4));
                    high = high >> 4;
                    high = high ^ GcmCore.ReductionTable[droppedNibble] << 48;
                    low  = low ^ c.WordsA[b];
                    high = high ^ c.WordsB[b];
                }
                droppedNibble  = (int)(low & 15UL);
                low  = ((high << 60) | (low >> 4));
                high = high >> 4;
                high = high ^ GcmCore.ReductionTable[droppedNibble] << 48;
                low  = low ^ c.WordsA[highNibble];
                high = high ^ c.WordsB[highNibble];
            }
            GcmCore.WriteUInt32((uint)(high >> 32), d, 0);
            GcmCore.WriteUInt32((uint)high, d, 4);
            GcmCore.WriteUInt32((uint)(low >> 32), d, 8);
            GcmCore.WriteUInt32((uint)low, d, 12);
        }

        /// <summary>
        /// Adds one to the last four bytes of Output as a big-endian 32-bit counter that wraps
        /// without carrying into byte 11: ...00 00 00 FF becomes ...00 00 01 00.
        /// </summary>
        private static void IncrementCounter(HashState c)
        {
            if (c.Index == 0)
            {
                throw new CryptoException2("Too many blocks.");
            }
            c.Index--;
            for (int i = 15; i >= 12; i--)
            {
                byte b = (byte)(c.Output[i] + 1);
                c.Output[i] = b;
                if ((b & 255) != 0)
                {
                    break;
                }
            }
        }

        private static ulong[] ReductionTable = new ulong[]
        {
            0UL,
            7200UL,
            14400UL,
            9312UL,
            28800UL,
            27808UL,
            18624UL,
            21728UL,
            57600UL,
            64800UL,
            55616UL,
            50528UL,
            37248UL,
            36256UL,
            43456UL,
            46560UL
        };
    }
}
