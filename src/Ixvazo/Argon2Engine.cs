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

        private int iterations;

        private int memoryCost;

        private int parallelism;

        private int hashLength = 80;

        private byte[] salt;

        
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

        
        public void SetVariantFromName(string name)
        {
            if (StringHelper.EqualsIgnoringCase(name, "Argon2d"))
            {
                variant = 0;
                return;
            }
            if (StringHelper.EqualsIgnoringCase(name, "Argon2i"))
            {
                variant = 1;
                return;
            }
            if (StringHelper.EqualsIgnoringCase(name, "Argon2id"))
            {
                variant = 2;
            }
        }

        public byte[] DeriveKey(byte[] password, int offset, int length)
        {
            // The initial hash takes parallelism, output length, memory cost, iterations, the
            // constant 19, the variant, then the length-prefixed password and salt, and two
            // zero-length fields. Every field is 4 bytes little-endian, so this order fixes the
            // output, and changing it changes every derived key.
            Blake2BHash hash = (Blake2BHash)CryptoUtilities.CreateHashAlgorithm("blake2B");
            hash.TransformBlock(ToBytes(parallelism), 0, 4, null, 0);
            hash.TransformBlock(ToBytes(hashLength), 0, 4, null, 0);
            hash.TransformBlock(ToBytes(memoryCost), 0, 4, null, 0);
            hash.TransformBlock(ToBytes(iterations), 0, 4, null, 0);
            hash.TransformBlock(ToBytes(19), 0, 4, null, 0);
            hash.TransformBlock(ToBytes(variant), 0, 4, null, 0);
            // The password prefix is the length argument, not password.Length, so only
            // password[offset..offset+length) is hashed.
            hash.TransformBlock(ToBytes(length), 0, 4, null, 0);
            hash.TransformBlock(password, offset, length, null, 0);
            hash.TransformBlock(ToBytes(salt.Length), 0, 4, null, 0);
            hash.TransformBlock(salt, 0, salt.Length, null, 0);
            hash.TransformBlock(ToBytes(0), 0, 4, null, 0);
            hash.TransformFinalBlock(ToBytes(0), 0, 4);
            byte[] array = CryptoUtilities.GetHashValue(hash);
            // Each lane gets num blocks per segment and there are four segments, so memoryCost is
            // rounded down to a multiple of 4*parallelism. For example memoryCost 4096 with
            // parallelism 4 gives num 256, num2 1024 and num3 4096 blocks of 1024 bytes.
            // parallelism must be non-zero or this divides by zero.
            int num = memoryCost / (4 * parallelism);
            int num2 = 4 * num;
            int num3 = num2 * parallelism;
            byte[] array2 = new byte[num3 * 1024];
            // Before any mixing, block 0 of each lane is filled here and block 1 in the next loop.
            // The first pass therefore starts at index 2 (num4), which keeps it from reading
            // blocks that are still zero.
            for (int i = 0; i < parallelism; i++)
            {
                hash = PrepareHash(hash, 1024);
                hash.TransformBlock(array, 0, 64, null, 0);
                hash.TransformBlock(ToBytes(0), 0, 4, null, 0);
                hash.TransformFinalBlock(ToBytes(i), 0, 4);
                ExpandHash(hash, 1024, array2, i * 1024);
            }
            for (int j = 0; j < parallelism; j++)
            {
                hash = PrepareHash(hash, 1024);
                hash.TransformBlock(array, 0, 64, null, 0);
                hash.TransformBlock(ToBytes(1), 0, 4, null, 0);
                hash.TransformFinalBlock(ToBytes(j), 0, 4);
                ExpandHash(hash, 1024, array2, (j + parallelism) * 1024);
            }
            // num4 is reset to 0 after the first segment, so only segment 0 of pass 0 skips blocks
            // 0 and 1.
            int num4 = 2;
            bool flag = variant == 0;
            byte[] array3 = new byte[1024];
            for (int k = 0; k < iterations; k++)
            {
                for (int l = 0; l < 4; l++)
                {
                    // The id variant uses input-independent addressing only for the first half of
                    // the first pass. From segment 2 of pass 0 onward, flag stays true for every
                    // later pass.
                    if (k == 0 && l == 2 && variant == 2)
                    {
                        flag = true;
                    }
                    for (int m = 0; m < parallelism; m++)
                    {
                        for (int n = num4; n < num; n++)
                        {
                            int num5 = l * num + n;
                            int num6 = ((num5 == 0) ? (num2 - 1) : (num5 - 1));
                            int num7 = 0;
                            int num8 = 0;
                            if (flag)
                            {
                                num7 = ReadInt32(array2, (m + parallelism * num6) * 1024);
                                num8 = ReadInt32(array2, (m + parallelism * num6) * 1024 + 4);
                            }
                            else
                            {
                                // An address block holds 128 pairs of 32-bit values, one for each
                                // block index n. It is regenerated at the start of the segment and
                                // every 128 blocks. n/128+1 is the address counter, so the first
                                // address block uses counter 1.
                                if (n == num4 || n % 128 == 0)
                                {
                                    byte[] array4 = new byte[1024];
                                    WriteInt64(array4, 0, k);
                                    WriteInt64(array4, 8, m);
                                    WriteInt64(array4, 16, l);
                                    WriteInt64(array4, 24, num3);
                                    WriteInt64(array4, 32, iterations);
                                    WriteInt64(array4, 40, variant);
                                    WriteInt64(array4, 48, n / 128 + 1);
                                    byte[] s = new byte[1024];
                                    CompressBlock(s, 0, s, 0, array4, 0);
                                    array3 = new byte[1024];
                                    CompressBlock(array3, 0, array3, 0, s, 0);
                                }
                                num7 = ReadInt32(array3, 8 * (n % 128));
                                num8 = ReadInt32(array3, 8 * (n % 128) + 4);
                            }
                            // In pass 0, segment 0, references stay inside the lane itself,
                            // because other lanes have nothing computed yet.
                            int num9 = ((k == 0 && l == 0) ? m : (int)((num8 & 4294967295L) % parallelism));
                            // num10 is where the reference window starts. Pass 0 starts at block
                            // 0, and later passes start at the segment after the current one,
                            // wrapping mod num2.
                            int num10 = ((k == 0) ? 0 : ((l + 1) % 4 * num));
                            int num11;
                            if (num9 == m)
                            {
                                num11 = num6;
                            }
                            else
                            {
                                num11 = num * l;
                                if (n == 0)
                                {
                                    num11 = (num11 + num2 - 1) % num2;
                                }
                            }
                            // num12 is the size of the reference window. The next lines map the
                            // 32-bit J1 (num7) onto it non-uniformly: J1²>>32 is scaled by the
                            // window size, then taken from the far end, which biases references
                            // toward recent blocks.
                            int num12 = (num11 + num2 - num10) % num2;
                            int num13 = (int)((num7 & 4294967295L) * (num7 & 4294967295L) >> 32);
                            int num14 = (int)((num12 & 4294967295L) * (num13 & 4294967295L) >> 32);
                            int num15 = num12 - 1 - num14;
                            int num16 = (num10 + num15) % num2;
                            // The current block is overwritten with the compression of the
                            // previous block and the reference block, so it holds their combined
                            // result in place.
                            CompressBlock(array2, (m + parallelism * num5) * 1024, array2, (m + parallelism * num6) * 1024, array2, (num9 + parallelism * num16) * 1024);
                        }
                    }
                    num4 = 0;
                }
            }
            byte[] array5 = new byte[1024];
            // The final block is the XOR of the last column across all lanes.
            Array.Copy(array2, parallelism * (num2 - 1) * 1024, array5, 0, 1024);
            for (int num17 = 1; num17 < parallelism; num17++)
            {
                XorBlocks(array5, 0, array5, 0, array2, (num17 + parallelism * (num2 - 1)) * 1024, 1024);
            }
            byte[] array6 = new byte[hashLength];
            // A hashLength above 64 is expanded in 32-byte steps by ExpandHash. With the default
            // of 80, that gives 32 bytes plus one final 48-byte digest.
            hash = PrepareHash(hash, hashLength);
            hash.TransformFinalBlock(array5, 0, 1024);
            ExpandHash(hash, hashLength, array6, 0);
            return array6;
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
        /// Lengths that are not a multiple of 16 return without writing anything. Every caller here
        /// uses 1024.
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

        private Blake2BHash PrepareHash(Blake2BHash hash, int length)
        {
            hash.Initialize();
            // The digest size is capped at 64 bytes, and the full requested length is still hashed
            // as a 4-byte little-endian prefix.
            hash.SetDigestLength((length > 64) ? 64 : length);
            hash.TransformBlock(ToBytes(length), 0, 4, null, 0);
            return hash;
        }

        /// <summary>
        /// While more than 64 bytes remain, only the first 32 bytes of each 64-byte digest go to
        /// output, and the whole digest seeds the next hash. The last digest supplies all the
        /// remaining bytes.
        /// </summary>
        private Blake2BHash ExpandHash(Blake2BHash hash, int length, byte[] output, int offset)
        {
            int num = offset;
            byte[] array = null;
            while (length > 64)
            {
                array = CryptoUtilities.GetHashValue(hash);
                Array.Copy(array, 0, output, num, 32);
                num += 32;
                length -= 32;
                hash.Initialize();
                hash.SetDigestLength((length > 64) ? 64 : length);
                hash.TransformFinalBlock(array, 0, 64);
            }
            array = CryptoUtilities.GetHashValue(hash);
            Array.Copy(array, 0, output, num, length);
            return hash;
        }

        /// <summary>
        /// These two helpers build the high and low 32-bit words of a 32x32 product from 16-bit
        /// halves. In MixG, a 64-bit word is held as a pair of ints (high at c, low at c+1).
        /// </summary>
        private int MultiplyHigh(int b, int c)
        {
            int num = b >> 16 & 65535;
            int num2 = b & 65535;
            int num3 = c >> 16 & 65535;
            int num4 = c & 65535;
            int num5 = (num * num4 + num2 * num3 & 65535) + (num2 * num4 >> 16 & 65535) >> 16;
            return ((int)((long)num * (long)num4 + (long)num2 * (long)num3 >> 16) & 1048575) + num * num3 + num5;
        }

        private int MultiplyLow(int b, int c)
        {
            int num = b >> 16 & 65535;
            int num2 = b & 65535;
            int num3 = c >> 16 & 65535;
            int num4 = c & 65535;
            return ((num * num4 + num2 * num3 & 65535) << 16) + num2 * num4;
        }

        /// <summary>
        /// This is the BlaMka G step. a += b + 2*lo(a)*lo(b) at 64-bit width, with the rotations
        /// 32, 24, 16 and 63 done by swapping and shifting the int halves. The carry from the
        /// low-word sum is added into the high word.
        /// </summary>
        private void MixG(int[] b, int c, int d, int e, int f)
        {
            int num = 0;
            int num2 = 0;
            long num3 = 0L;
            num = MultiplyHigh(b[c + 1], b[d + 1]);
            num2 = MultiplyLow(b[c + 1], b[d + 1]);
            num = (num << 1) + ((num2 >> 24 & 255) >> 7);
            num2 <<= 1;
            num3 = (b[c + 1] & 4294967295L) + (b[d + 1] & 4294967295L) + (num2 & 4294967295L);
            b[c] += b[d] + num + (int)(num3 >> 32);
            b[c + 1] = (int)(num3 & 4294967295L);
            num = b[f] ^ b[c];
            num2 = b[f + 1] ^ b[c + 1];
            b[f] = num2;
            b[f + 1] = num;
            num = MultiplyHigh(b[e + 1], b[f + 1]);
            num2 = MultiplyLow(b[e + 1], b[f + 1]);
            num = (num << 1) + ((num2 >> 24 & 255) >> 7);
            num2 <<= 1;
            num3 = (b[e + 1] & 4294967295L) + (b[f + 1] & 4294967295L) + (num2 & 4294967295L);
            b[e] += b[f] + num + (int)(num3 >> 32);
            b[e + 1] = (int)(num3 & 4294967295L);
            num = b[d] ^ b[e];
            num2 = (b[d + 1] ^ b[e + 1]);
            b[d] = (num2 << 8 | (num >> 24 & 255));
            b[d + 1] = (num << 8 | (num2 >> 24 & 255));
            num = MultiplyHigh(b[c + 1], b[d + 1]);
            num2 = MultiplyLow(b[c + 1], b[d + 1]);
            num = (num << 1) + ((num2 >> 24 & 255) >> 7);
            num2 <<= 1;
            num3 = (b[c + 1] & 4294967295L) + (b[d + 1] & 4294967295L) + (num2 & 4294967295L);
            b[c] += b[d] + num + (int)(num3 >> 32);
            b[c + 1] = (int)(num3 & 4294967295L);
            num = b[f] ^ b[c];
            num2 = (b[f + 1] ^ b[c + 1]);
            b[f] = (num2 << 16 ^ (num >> 16 & 65535));
            b[f + 1] = (num << 16 ^ (num2 >> 16 & 65535));
            num = MultiplyHigh(b[e + 1], b[f + 1]);
            num2 = MultiplyLow(b[e + 1], b[f + 1]);
            num = (num << 1) + ((num2 >> 24 & 255) >> 7);
            num2 <<= 1;
            num3 = (b[e + 1] & 4294967295L) + (b[f + 1] & 4294967295L) + (num2 & 4294967295L);
            b[e] += b[f] + num + (int)(num3 >> 32);
            b[e + 1] = (int)(num3 & 4294967295L);
            num = b[d] ^ b[e];
            num2 = (b[d + 1] ^ b[e + 1]);
            b[d] = (num << 1 ^ (num2 >> 24 & 255) >> 7);
            b[d + 1] = (num2 << 1 ^ (num >> 24 & 255) >> 7);
        }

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
        /// This computes R = X xor Y, permutes the rows and then the columns, and XORs R and the
        /// result into the destination. The destination's old contents are kept, so XOR (not
        /// overwrite) semantics hold within a pass.
        /// </summary>
        private void CompressBlock(byte[] b, int c, byte[] d, int e, byte[] f, int g)
        {
            int[] array = new int[256];
            int[] array2 = new int[256];
            int[] b2 = new int[256];
            for (int i = 0; i < 256; i += 2)
            {
                // Each 8-byte little-endian word is stored with its high half first, which is the
                // layout MixG expects.
                array[i + 1] = (ReadInt32(d, e + 4 * i) ^ ReadInt32(f, g + 4 * i));
                array[i] = (ReadInt32(d, e + 4 * i + 4) ^ ReadInt32(f, g + 4 * i + 4));
            }
            for (int j = 0; j < 8; j++)
            {
                PermuteRound(array2, 16 * j, 2, array, 16 * j, 2);
            }
            for (int k = 0; k < 8; k++)
            {
                PermuteRound(b2, 2 * k, 16, array2, 2 * k, 16);
            }
            for (int l = 0; l < 256; l += 2)
            {
                WriteInt32(b, c + 4 * l, ReadInt32(b, c + 4 * l) ^ array[l + 1] ^ b2[l + 1]);
                WriteInt32(b, c + 4 * l + 4, ReadInt32(b, c + 4 * l + 4) ^ array[l] ^ b2[l]);
            }
        }
    }
}
