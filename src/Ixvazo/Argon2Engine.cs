/*
 * Derives an 80-byte key from a password with a memory-hard scheme built on a BLAKE2b hash object.
 * The setters must supply the costs, salt and variant first; a null salt or a parallelism of zero
 * makes DeriveKey throw. DeriveKey hashes the parameters, password and salt into a seed and
 * expands it into the first two blocks of each lane. It then fills 1024-byte blocks in passes,
 * each compressed from its predecessor and a block chosen from a window of older ones, and hashes
 * the XOR of the lanes' last blocks into the key.
 */
using System;

namespace Ixvazo
{
    internal sealed class Argon2Engine
    {
        
        public Argon2Engine() { }
        
        private const int VariantArgon2d = 0;
        
        private const int VariantArgon2i = 1;

        
        private const int VariantArgon2id = 2;

        private int variant;

        /// <summary>
        /// Number of passes over memory; with 0 only the first two blocks of each lane are written
        /// and the last column stays zero.
        /// </summary>
        private int iterations;

        /// <summary>
        /// DeriveKey rounds this down to a multiple of 4 × parallelism: 1000 with 3 lanes gives
        /// 83-block segments and 996 blocks in all.
        /// </summary>
        private int memoryCost;

        private int parallelism;

        /// <summary>
        /// Nothing in the class changes this, so every derived key is 80 bytes.
        /// </summary>
        private int hashLength = 80;

        private byte[] salt;

        
        /// <summary>
        /// The setters store values unchecked; DeriveKey reads them only when it is called.
        /// </summary>
        public void SetVariant(int value)
        {
            variant = value;
        }

        
        public void SetIterations(int value)
        {
            iterations = value;
        }

        
        public void SetMemoryCost(int value)
        {
            memoryCost = value;
        }

        
        public void SetParallelism(int value)
        {
            parallelism = value;
        }

        
        public void SetSalt(byte[] value)
        {
            salt = value;
        }

        
        /// <summary>
        /// Matching ignores case; any other name leaves variant unchanged.
        /// </summary>
        public void SetVariantFromName(string name)
        {
            if (StringHelper.EqualsIgnoreCase(name, "Argon2d"))
            {
                variant = 0;
                return;
            }
            if (StringHelper.EqualsIgnoreCase(name, "Argon2i"))
            {
                variant = 1;
                return;
            }
            if (StringHelper.EqualsIgnoreCase(name, "Argon2id"))
            {
                variant = 2;
            }
        }

        /// <summary>
        /// Block (lane m, index x) starts at byte (m + parallelism · x) · 1024, so the blocks of
        /// all lanes for one index sit together. Every BLAKE2b call reuses one hash object,
        /// restarted by PrepareHash.
        /// </summary>
        public byte[] DeriveKey(byte[] password, int offset, int length)
        {
            // Seed input, with integers as 4-byte little-endian: parallelism, hashLength,
            // memoryCost, iterations, the constant 19, variant, password length and bytes, salt
            // length and bytes, then two zero lengths.
            Blake2BHash hash = (Blake2BHash)CryptoUtilities.CreateHashAlgorithm("blake2B");
            hash.TransformBlock(ToBytes(parallelism), 0, 4, null, 0);
            hash.TransformBlock(ToBytes(hashLength), 0, 4, null, 0);
            hash.TransformBlock(ToBytes(memoryCost), 0, 4, null, 0);
            hash.TransformBlock(ToBytes(iterations), 0, 4, null, 0);
            hash.TransformBlock(ToBytes(19), 0, 4, null, 0);
            hash.TransformBlock(ToBytes(variant), 0, 4, null, 0);
            hash.TransformBlock(ToBytes(length), 0, 4, null, 0);
            hash.TransformBlock(password, offset, length, null, 0);
            hash.TransformBlock(ToBytes(salt.Length), 0, 4, null, 0);
            hash.TransformBlock(salt, 0, salt.Length, null, 0);
            hash.TransformBlock(ToBytes(0), 0, 4, null, 0);
            hash.TransformFinalBlock(ToBytes(0), 0, 4);
            byte[] initialHash = CryptoUtilities.GetHashValue(hash);
            // Example: memoryCost 4096 and parallelism 2 give segmentLength 512, laneLength 2048,
            // blockCount 4096 and a 4,194,304-byte array.
            int segmentLength = memoryCost / (4 * parallelism);
            int laneLength = 4 * segmentLength;
            int blockCount = laneLength * parallelism;
            byte[] blocks = new byte[blockCount * 1024];
            // Index 0 of lane i expands the seed's first 64 bytes, a 0 word and i to 1024 bytes;
            // the next loop builds index 1 the same way with a 1 word.
            for (int i = 0; i < parallelism; i++)
            {
                hash = PrepareHash(hash, 1024);
                hash.TransformBlock(initialHash, 0, 64, null, 0);
                hash.TransformBlock(ToBytes(0), 0, 4, null, 0);
                hash.TransformFinalBlock(ToBytes(i), 0, 4);
                ExpandHash(hash, 1024, blocks, i * 1024);
            }
            for (int j = 0; j < parallelism; j++)
            {
                hash = PrepareHash(hash, 1024);
                hash.TransformBlock(initialHash, 0, 64, null, 0);
                hash.TransformBlock(ToBytes(1), 0, 4, null, 0);
                hash.TransformFinalBlock(ToBytes(j), 0, 4);
                ExpandHash(hash, 1024, blocks, (j + parallelism) * 1024);
            }
            // Indices 0 and 1 are already filled, so only the first segment of pass 0 starts at 2.
            int startIndex = 2;
            // True means j1 and j2 are the first two words of the previous block; false means they
            // come from generated address blocks. Variant 0 is true throughout, variant 1 false
            // throughout, and variant 2 turns true at slice 2 of pass 0 and stays true.
            bool dataIndependent = variant == 0;
            // Regenerated at each segment's first index and every 128 indices after that, because
            // one block holds 128 pairs of 32-bit values.
            byte[] addressBlock = new byte[1024];
            for (int k = 0; k < iterations; k++)
            {
                for (int l = 0; l < 4; l++)
                {
                    if (k == 0 && l == 2 && variant == 2)
                    {
                        dataIndependent = true;
                    }
                    for (int m = 0; m < parallelism; m++)
                    {
                        for (int n = startIndex; n < segmentLength; n++)
                        {
                            // The wrap to the lane's last block only happens from pass 1 on,
                            // because pass 0 starts at index 2.
                            int currentIndex = l * segmentLength + n;
                            int previousIndex = ((currentIndex == 0) ? (laneLength - 1) : (currentIndex - 1));
                            int j1 = 0;
                            int j2 = 0;
                            if (dataIndependent)
                            {
                                j1 = ReadInt32(blocks, (m + parallelism * previousIndex) * 1024);
                                j2 = ReadInt32(blocks, (m + parallelism * previousIndex) * 1024 + 4);
                            }
                            else
                            {
                                // Input words, 64-bit little-endian: pass, lane, slice,
                                // blockCount, iterations, variant and a counter; the input is
                                // compressed against a zero block twice. Example: n = 130 uses
                                // counter 2 (130 / 128 + 1) and the pair at byte 16 (8 · (130 %
                                // 128)).
                                if (n == startIndex || n % 128 == 0)
                                {
                                    byte[] addressInput = new byte[1024];
                                    WriteInt64(addressInput, 0, k);
                                    WriteInt64(addressInput, 8, m);
                                    WriteInt64(addressInput, 16, l);
                                    WriteInt64(addressInput, 24, blockCount);
                                    WriteInt64(addressInput, 32, iterations);
                                    WriteInt64(addressInput, 40, variant);
                                    WriteInt64(addressInput, 48, n / 128 + 1);
                                    byte[] s = new byte[1024];
                                    CompressBlock(s, 0, s, 0, addressInput, 0);
                                    addressBlock = new byte[1024];
                                    CompressBlock(addressBlock, 0, addressBlock, 0, s, 0);
                                }
                                j1 = ReadInt32(addressBlock, 8 * (n % 128));
                                j2 = ReadInt32(addressBlock, 8 * (n % 128) + 4);
                            }
                            // Pass 0, slice 0 stays in its own lane; otherwise j2 read as unsigned
                            // picks the lane, e.g. j2 = -1 with 4 lanes gives 4294967295 % 4 = 3.
                            int refLane = ((k == 0 && l == 0) ? m : (int)((j2 & 4294967295L) % parallelism));
                            // Later passes start the window at the next slice, wrapping around, so
                            // slice 3 starts it at index 0.
                            int windowStart = ((k == 0) ? 0 : ((l + 1) % 4 * segmentLength));
                            int windowEnd;
                            // In the own lane the window runs up to the previous block. In another
                            // lane it runs up to the start of the current slice, less one block
                            // with wrap-around when n is 0.
                            if (refLane == m)
                            {
                                windowEnd = previousIndex;
                            }
                            else
                            {
                                windowEnd = segmentLength * l;
                                if (n == 0)
                                {
                                    windowEnd = (windowEnd + laneLength - 1) % laneLength;
                                }
                            }
                            int windowSize = (windowEnd + laneLength - windowStart) % laneLength;
                            // Keeping the top 32 bits of j1 squared, then of windowSize times
                            // that, gives scaledOffset in [0, windowSize), skewed toward small
                            // values, so references cluster near windowEnd. Example, pass 0, slice
                            // 0, n = 2: window 0 to 1, size 1, offset 0, refIndex 0.
                            int j1Squared = (int)((j1 & 4294967295L) * (j1 & 4294967295L) >> 32);
                            int scaledOffset = (int)((windowSize & 4294967295L) * (j1Squared & 4294967295L) >> 32);
                            int relativePosition = windowSize - 1 - scaledOffset;
                            int refIndex = (windowStart + relativePosition) % laneLength;
                            // CompressBlock XORs into the destination, so pass 0 writes into
                            // zeroed memory and later passes mix with the block's old contents.
                            CompressBlock(blocks, (m + parallelism * currentIndex) * 1024, blocks, (m + parallelism * previousIndex) * 1024, blocks, (refLane + parallelism * refIndex) * 1024);
                        }
                    }
                    startIndex = 0;
                }
            }
            // The last blocks of all lanes are XORed together and hashed to hashLength bytes with
            // the same length prefix.
            byte[] finalBlock = new byte[1024];
            Array.Copy(blocks, parallelism * (laneLength - 1) * 1024, finalBlock, 0, 1024);
            for (int lane = 1; lane < parallelism; lane++)
            {
                XorBlocks(finalBlock, 0, finalBlock, 0, blocks, (lane + parallelism * (laneLength - 1)) * 1024, 1024);
            }
            byte[] derivedKey = new byte[hashLength];
            hash = PrepareHash(hash, hashLength);
            hash.TransformFinalBlock(finalBlock, 0, 1024);
            ExpandHash(hash, hashLength, derivedKey, 0);
            return derivedKey;
        }

        private byte[] ToBytes(int value)
        {
            return new byte[]
            {
                (byte)(value & 255),
                (byte)(value >> 8 & 255),
                (byte)(value >> 16 & 255),
                (byte)(value >> 24 & 255)
            };
        }

        /// <summary>
        /// Works 16 bytes at a time; a length that is not a multiple of 16 writes nothing. The
        /// output may alias the first input.
        /// </summary>
        private void XorBlocks(byte[] b, int c, byte[] d, int e, byte[] f, int g, int i)
        {
            if ((i & 15) != 0)
            {
                return;
            }
            while (i >= 16)
            {
                i -= 16;
                for (int j = 0; j < 16; j++)
                {
                    b[c++] = (byte)(d[e++] ^ f[g++]);
                }
            }
        }

        private int ReadInt32(byte[] b, int c)
        {
            return (int)b[c] | (int)b[c + 1] << 8 | (int)b[c + 2] << 16 | (int)b[c + 3] << 24;
        }

        private void WriteInt32(byte[] b, int c, int d)
        {
            b[c] = (byte)d;
            b[c + 1] = (byte)(d >> 8);
            b[c + 2] = (byte)(d >> 16);
            b[c + 3] = (byte)(d >> 24);
        }

        private void WriteInt64(byte[] b, int c, long d)
        {
            b[c] = (byte)d;
            b[c + 1] = (byte)(d >> 8);
            b[c + 2] = (byte)(d >> 16);
            b[c + 3] = (byte)(d >> 24);
            b[c + 4] = (byte)(d >> 32);
            b[c + 5] = (byte)(d >> 40);
            b[c + 6] = (byte)(d >> 48);
            b[c + 7] = (byte)(d >> 56);
        }

        /// <summary>
        /// The digest size is min(length, 64), and length goes in as a 4-byte prefix; the caller
        /// adds the input and finishes the hash.
        /// </summary>
        private Blake2BHash PrepareHash(Blake2BHash hash, int length)
        {
            hash.Initialize();
            hash.SetDigestLength((length > 64) ? 64 : length);
            hash.TransformBlock(ToBytes(length), 0, 4, null, 0);
            return hash;
        }

        /// <summary>
        /// Needs a finished hash. While more than 64 bytes remain, it keeps 32 digest bytes and
        /// rehashes the full 64-byte digest; the last digest fills the rest. For 1024 bytes that is
        /// 30 rounds (960 bytes) plus 64; for 80 bytes it is one round plus 48.
        /// </summary>
        private Blake2BHash ExpandHash(Blake2BHash hash, int length, byte[] output, int offset)
        {
            int position = offset;
            byte[] digest = null;
            while (length > 64)
            {
                digest = CryptoUtilities.GetHashValue(hash);
                Array.Copy(digest, 0, output, position, 32);
                position += 32;
                length -= 32;
                hash.Initialize();
                hash.SetDigestLength((length > 64) ? 64 : length);
                hash.TransformFinalBlock(digest, 0, 64);
            }
            digest = CryptoUtilities.GetHashValue(hash);
            Array.Copy(digest, 0, output, position, length);
            return hash;
        }

        /// <summary>
        /// Unsigned high 32 bits of b·c, assembled from 16-bit halves; MultiplyLow gives the low 32
        /// bits, which int wraparound keeps.
        /// </summary>
        private int MultiplyHigh(int b, int c)
        {
            int bHigh = b >> 16 & 65535;
            int bLow = b & 65535;
            int cHigh = c >> 16 & 65535;
            int cLow = c & 65535;
            int carry = (bHigh * cLow + bLow * cHigh & 65535) + (bLow * cLow >> 16 & 65535) >> 16;
            return ((int)((long)bHigh * (long)cLow + (long)bLow * (long)cHigh >> 16) & 1048575) + bHigh * cHigh + carry;
        }

        private int MultiplyLow(int b, int c)
        {
            int bHigh = b >> 16 & 65535;
            int bLow = b & 65535;
            int cHigh = c >> 16 & 65535;
            int cLow = c & 65535;
            return ((bHigh * cLow + bLow * cHigh & 65535) << 16) + bLow * cLow;
        }

        /// <summary>
        /// A 64-bit word is two ints, high first. Four steps each set a = a + b + 2·lo(a)·lo(b) mod
        /// 2^64, where lo is the low 32 bits. Each step then XORs another word with the result and
        /// rotates it right by 32, 24, 16 and 63 in turn; the rotation by 32 is the high/low swap.
        /// </summary>
        private void MixG(int[] b, int c, int d, int e, int f)
        {
            int high = 0;
            int low = 0;
            long sum = 0L;
            high = MultiplyHigh(b[c + 1], b[d + 1]);
            low = MultiplyLow(b[c + 1], b[d + 1]);
            high = (high << 1) + ((low >> 24 & 255) >> 7);
            low <<= 1;
            // The unsigned 64-bit sum carries past bit 31 into the high word.
            sum = (b[c + 1] & 4294967295L) + (b[d + 1] & 4294967295L) + (low & 4294967295L);
            b[c] += b[d] + high + (int)(sum >> 32);
            b[c + 1] = (int)(sum & 4294967295L);
            high = b[f] ^ b[c];
            low = b[f + 1] ^ b[c + 1];
            b[f] = low;
            b[f + 1] = high;
            high = MultiplyHigh(b[e + 1], b[f + 1]);
            low = MultiplyLow(b[e + 1], b[f + 1]);
            high = (high << 1) + ((low >> 24 & 255) >> 7);
            low <<= 1;
            sum = (b[e + 1] & 4294967295L) + (b[f + 1] & 4294967295L) + (low & 4294967295L);
            b[e] += b[f] + high + (int)(sum >> 32);
            b[e + 1] = (int)(sum & 4294967295L);
            high = b[d] ^ b[e];
            low = (b[d + 1] ^ b[e + 1]);
            b[d] = (low << 8 | (high >> 24 & 255));
            b[d + 1] = (high << 8 | (low >> 24 & 255));
            high = MultiplyHigh(b[c + 1], b[d + 1]);
            low = MultiplyLow(b[c + 1], b[d + 1]);
            high = (high << 1) + ((low >> 24 & 255) >> 7);
            low <<= 1;
            sum = (b[c + 1] & 4294967295L) + (b[d + 1] & 4294967295L) + (low & 4294967295L);
            b[c] += b[d] + high + (int)(sum >> 32);
            b[c + 1] = (int)(sum & 4294967295L);
            high = b[f] ^ b[c];
            low = (b[f + 1] ^ b[c + 1]);
            b[f] = (low << 16 ^ (high >> 16 & 65535));
            b[f + 1] = (high << 16 ^ (low >> 16 & 65535));
            high = MultiplyHigh(b[e + 1], b[f + 1]);
            low = MultiplyLow(b[e + 1], b[f + 1]);
            high = (high << 1) + ((low >> 24 & 255) >> 7);
            low <<= 1;
            sum = (b[e + 1] & 4294967295L) + (b[f + 1] & 4294967295L) + (low & 4294967295L);
            b[e] += b[f] + high + (int)(sum >> 32);
            b[e + 1] = (int)(sum & 4294967295L);
            high = b[d] ^ b[e];
            low = (b[d + 1] ^ b[e + 1]);
            b[d] = (high << 1 ^ (low >> 24 & 255) >> 7);
            b[d + 1] = (low << 1 ^ (high >> 24 & 255) >> 7);
        }

        /// <summary>
        /// Gathers 16 words from e (pairs at word f, stride g) into b (at word c, stride d), then
        /// mixes four columns and four diagonals. With c = 16j and d = 2 this is row j; with c = 2k
        /// and d = 16 it is words 2k and 2k+1 of every row.
        /// </summary>
        private void PermuteRound(int[] b, int c, int d, int[] e, int f, int g)
        {
            for (int i = 0; i < 8; i++)
            {
                b[(c + i * d) * 2] = e[(f + i * g) * 2];
                b[(c + i * d) * 2 + 1] = e[(f + i * g) * 2 + 1];
                b[(c + i * d) * 2 + 2] = e[(f + i * g) * 2 + 2];
                b[(c + i * d) * 2 + 3] = e[(f + i * g) * 2 + 3];
            }
            MixG(b, c * 2, (c + 2 * d) * 2, (c + 4 * d) * 2, (c + 6 * d) * 2);
            MixG(b, (c + 1) * 2, (c + 2 * d + 1) * 2, (c + 4 * d + 1) * 2, (c + 6 * d + 1) * 2);
            MixG(b, (c + d) * 2, (c + 3 * d) * 2, (c + 5 * d) * 2, (c + 7 * d) * 2);
            MixG(b, (c + d + 1) * 2, (c + 3 * d + 1) * 2, (c + 5 * d + 1) * 2, (c + 7 * d + 1) * 2);
            MixG(b, c * 2, (c + 2 * d + 1) * 2, (c + 5 * d) * 2, (c + 7 * d + 1) * 2);
            MixG(b, (c + 1) * 2, (c + 3 * d) * 2, (c + 5 * d + 1) * 2, (c + 6 * d) * 2);
            MixG(b, (c + d) * 2, (c + 3 * d + 1) * 2, (c + 4 * d) * 2, (c + 6 * d + 1) * 2);
            MixG(b, (c + d + 1) * 2, (c + 2 * d) * 2, (c + 4 * d + 1) * 2, (c + 7 * d) * 2);
        }

        /// <summary>
        /// R = d-block XOR f-block. The rows and then the column groups pass through PermuteRound,
        /// and R and the result are XORed into the b-block. b may alias d because R is built before
        /// any write.
        /// </summary>
        private void CompressBlock(byte[] b, int c, byte[] d, int e, byte[] f, int g)
        {
            int[] xored = new int[256];
            int[] rowPass = new int[256];
            int[] columnPass = new int[256];
            for (int i = 0; i < 256; i += 2)
            {
                // The low half of each 8-byte word goes to the odd index.
                xored[i + 1] = (ReadInt32(d, e + 4 * i) ^ ReadInt32(f, g + 4 * i));
                xored[i] = (ReadInt32(d, e + 4 * i + 4) ^ ReadInt32(f, g + 4 * i + 4));
            }
            for (int j = 0; j < 8; j++)
            {
                PermuteRound(rowPass, 16 * j, 2, xored, 16 * j, 2);
            }
            for (int k = 0; k < 8; k++)
            {
                PermuteRound(columnPass, 2 * k, 16, rowPass, 2 * k, 16);
            }
            for (int l = 0; l < 256; l += 2)
            {
                WriteInt32(b, c + 4 * l, ReadInt32(b, c + 4 * l) ^ xored[l + 1] ^ columnPass[l + 1]);
                WriteInt32(b, c + 4 * l + 4, ReadInt32(b, c + 4 * l + 4) ^ xored[l] ^ columnPass[l]);
            }
        }
    }
}
