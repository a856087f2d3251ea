/*
 * Computes a 16-byte Poly1305 authenticator. A 32-byte key supplies r, which is clamped, and the
 * pad, which is added at the end. Message bytes are taken in 16-byte blocks, each added to a
 * 130-bit accumulator held in five 32-bit words, which is then multiplied by r modulo 2^130 - 5.
 * Update and Write buffer any partial block; Finish pads the last partial block, fully reduces the
 * accumulator, adds the pad and stores the tag that GetTag returns. Calls must go SetKey, then any
 * number of Update or Write calls, then Finish; Reset clears the key along with all other state,
 * so SetKey is needed again after it.
 */
using System;

namespace Ixvazo
{
    internal sealed class Poly1305Authenticator
    {
        public Poly1305Authenticator()
        {
            Restart();
        }
        public void Reset()
        {
            this.bufferedCount = 0;
            int i = 0;
            i = 0;
            while (i < 16)
            {
                this.buffer[i] = 0;
                i++;
            }
            i = 0;
            while (i < 4)
            {
                this.padKey[i] = (this.rKey[i] = 0U);
                i++;
            }
            i = 0;
            while (i < 5)
            {
                this.accumulator[i] = 0U;
                i++;
            }
            // Until Finish runs, GetTag returns this empty array.
            this.tag = new byte[0];
        }

        public void Restart()
        {
            this.Reset();
        }

        /// <summary>
        /// The key must hold at least 32 bytes: bytes 0-15 become r and bytes 16-31 become the pad,
        /// each read as four little-endian words. The return value is always 0.
        /// </summary>
        public int SetKey(byte[] key)
        {
            this.ReadWords(key, 0, 16, this.rKey);
            this.ReadWords(key, 16, 16, this.padKey);
            this.ClampR();
            return 0;
        }

        public void Update(byte[] data, int offset, int length)
        {
            this.Absorb(data, offset, length, this);
        }

        public void Write(byte[] data, int length)
        {
            this.Update(data, 0, length);
        }
        public void Finish()
        {
            this.tag = this.ComputeTag(this);
        }
        public byte[] GetTag()
        {
            return this.tag;
        }

        private void Absorb(byte[] data, int offset, int length, Poly1305Authenticator state)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            if (length == 0)
            {
                return;
            }
            // A partly filled buffer is completed first. For example, with 10 bytes buffered and
            // 30 arriving, 6 bytes finish the buffered block, the next 16 are processed straight
            // from data, and the last 8 are buffered.
            if (state.bufferedCount > 0)
            {
                int value = 16 - state.bufferedCount;
                if (length >= value)
                {
                    Array.Copy(data, offset, state.buffer, state.bufferedCount, value);
                    this.ProcessBlocks(state.buffer, 16, 0, 1U, state);
                    offset += value;
                    length -= value;
                }
                else
                {
                    Array.Copy(data, offset, state.buffer, state.bufferedCount, length);
                    state.bufferedCount += length;
                    return;
                }
            }
            int remainder = length % 16;
            length -= remainder;
            if (length >= 16)
            {
                this.ProcessBlocks(data, length, offset, 1U, state);
                offset += length;
            }
            if (remainder > 0)
            {
                Array.Copy(data, offset, state.buffer, 0, remainder);
            }
            state.bufferedCount = remainder;
        }
        private byte[] ComputeTag(Poly1305Authenticator state)
        {
            uint[] reduced = new uint[5];
            // A final partial block gets a 1 byte after its data and zeros after that. It is
            // processed with hibit 0 because that 1 byte takes the place of the high bit that is
            // added to full blocks.
            if (state.bufferedCount > 0)
            {
                byte[] pending = state.buffer;
                int count = state.bufferedCount;
                state.bufferedCount = count + 1;
                pending[count] = 1;
                int i;
                for (i = state.bufferedCount; i < 16; i++)
                {
                    state.buffer[i] = 0;
                }
                this.ProcessBlocks(state.buffer, 16, 0, 0U, state);
            }
            ulong sum;
            // Adding 5 and then testing bit 130 shows whether the accumulator h is at least 2^130
            // - 5. num2 is all ones in that case and zero otherwise, so the masks below keep
            // either h + 5 - 2^130 or the original h without a branch.
            reduced[0] = (uint)(sum = ((ulong)state.accumulator[0] & 4294967295UL) + 5UL);
            reduced[1] = (uint)(sum = ((ulong)state.accumulator[1] & 4294967295UL) + (sum >> 32));
            reduced[2] = (uint)(sum = ((ulong)state.accumulator[2] & 4294967295UL) + (sum >> 32));
            reduced[3] = (uint)(sum = ((ulong)state.accumulator[3] & 4294967295UL) + (sum >> 32));
            reduced[4] = state.accumulator[4] + (uint)(sum >> 32);
            uint num2 = 0U - (reduced[4] >> 2);
            reduced[0] &= num2;
            reduced[1] &= num2;
            reduced[2] &= num2;
            reduced[3] &= num2;
            num2 = ~num2;
            // Finish changes the accumulator in place, so authenticating another message needs
            // Reset and SetKey first.
            state.accumulator[0] = ((state.accumulator[0] & num2) | reduced[0]);
            state.accumulator[1] = ((state.accumulator[1] & num2) | reduced[1]);
            state.accumulator[2] = ((state.accumulator[2] & num2) | reduced[2]);
            state.accumulator[3] = ((state.accumulator[3] & num2) | reduced[3]);
            // The pad is added modulo 2^128: word 4 and the carry out of word 3 are dropped.
            state.accumulator[0] = (uint)(sum = ((ulong)state.accumulator[0] & 4294967295UL) + ((ulong)state.padKey[0] & 4294967295UL));
            state.accumulator[1] = (uint)(sum = ((ulong)state.accumulator[1] & 4294967295UL) + (sum >> 32) + ((ulong)state.padKey[1] & 4294967295UL));
            state.accumulator[2] = (uint)(sum = ((ulong)state.accumulator[2] & 4294967295UL) + (sum >> 32) + ((ulong)state.padKey[2] & 4294967295UL));
            state.accumulator[3] = (uint)(sum = ((ulong)state.accumulator[3] & 4294967295UL) + (sum >> 32) + ((ulong)state.padKey[3] & 4294967295UL));
            state.tag = this.ToBytes(state.accumulator);
            return state.tag;
        }

        /// <summary>
        /// Each word is written least significant byte first, so a word of 0x04030201 becomes the
        /// bytes 01 02 03 04.
        /// </summary>
        private byte[] ToBytes(uint[] words)
        {
            byte[] bytes = new byte[16];
            uint wordIndex = 0U;
            uint byteIndex = 0U;
            while (byteIndex < 16U)
            {
                bytes[(int)byteIndex++] = (byte)(words[(int)wordIndex] & 255U);
                bytes[(int)byteIndex++] = (byte)(words[(int)wordIndex] >> 8 & 255U);
                bytes[(int)byteIndex++] = (byte)(words[(int)wordIndex] >> 16 & 255U);
                bytes[(int)byteIndex++] = (byte)(words[(int)wordIndex] >> 24 & 255U);
                wordIndex += 1U;
            }
            return bytes;
        }

        /// <summary>
        /// count is a byte count that is turned into an end index; each group of 4 bytes fills one
        /// little-endian word.
        /// </summary>
        private void ReadWords(byte[] source, int offset, int count, uint[] words)
        {
            count += offset;
            int wordIndex = 0;
            int j = offset;
            while (j < count)
            {
                words[wordIndex] = (uint)(source[j++] & 255 | source[j++] << 8 & 65280 | source[j++] << 16 & 16711680) | (uint)source[j++] << 24 & 4278190080U;
                wordIndex++;
            }
        }
        private void ClampR()
        {
            // Clamping clears the top four bits of every r word and the low two bits of words 1-3.
            // Because those low bits are clear, s1-s3 in ProcessBlocks can be computed exactly.
            this.rKey[0] &= 268435455U;
            this.rKey[1] &= 268435452U;
            this.rKey[2] &= 268435452U;
            this.rKey[3] &= 268435452U;
        }

        private void ProcessBlocks(byte[] data, int length, int offset, uint hibit, Poly1305Authenticator state)
        {
            // s1-s3 are 5/4 of r1-r3, which is exact because their low two bits are clear.
            // Products that land at 2^128 or above are folded back using 2^130 ≡ 5 modulo 2^130 -
            // 5, so they use these values instead of r.
            uint s1 = state.rKey[1] + (state.rKey[1] >> 2);
            uint s2 = state.rKey[2] + (state.rKey[2] >> 2);
            uint s3 = state.rKey[3] + (state.rKey[3] >> 2);
            while (length >= 16)
            {
                uint word = (uint)(data[offset++] & 255 | data[offset++] << 8 & 65280 | data[offset++] << 16 & 16711680) | (uint)data[offset++] << 24 & 4278190080U;
                ulong d0;
                state.accumulator[0] = (uint)(d0 = ((ulong)state.accumulator[0] & 4294967295UL) + ((ulong)word & 4294967295UL));
                word = (uint)(data[offset++] & 255 | data[offset++] << 8 & 65280 | data[offset++] << 16 & 16711680) | (uint)data[offset++] << 24 & 4278190080U;
                ulong d1;
                state.accumulator[1] = (uint)(d1 = ((ulong)state.accumulator[1] & 4294967295UL) + (d0 >> 32) + ((ulong)word & 4294967295UL));
                word = (uint)(data[offset++] & 255 | data[offset++] << 8 & 65280 | data[offset++] << 16 & 16711680) | (uint)data[offset++] << 24 & 4278190080U;
                ulong d2;
                state.accumulator[2] = (uint)(d2 = ((ulong)state.accumulator[2] & 4294967295UL) + (d1 >> 32) + ((ulong)word & 4294967295UL));
                word = (uint)(data[offset++] & 255 | data[offset++] << 8 & 65280 | data[offset++] << 16 & 16711680) | (uint)data[offset++] << 24 & 4278190080U;
                ulong d3;
                state.accumulator[3] = (uint)(d3 = ((ulong)state.accumulator[3] & 4294967295UL) + (d2 >> 32) + ((ulong)word & 4294967295UL));
                // hibit is 1 for full blocks, which adds 2^128 to the block's value; ComputeTag
                // passes 0 for its padded final block.
                state.accumulator[4] += (uint)(d3 >> 32) + hibit;
                d0 = ((ulong)state.accumulator[0] & 4294967295UL) * (ulong)state.rKey[0] + ((ulong)state.accumulator[1] & 4294967295UL) * (ulong)s3 + ((ulong)state.accumulator[2] & 4294967295UL) * (ulong)s2 + ((ulong)state.accumulator[3] & 4294967295UL) * (ulong)s1;
                d1 = ((ulong)state.accumulator[0] & 4294967295UL) * (ulong)state.rKey[1] + ((ulong)state.accumulator[1] & 4294967295UL) * (ulong)state.rKey[0] + ((ulong)state.accumulator[2] & 4294967295UL) * (ulong)s3 + ((ulong)state.accumulator[3] & 4294967295UL) * (ulong)s2 + (ulong)state.accumulator[4] * (ulong)s1;
                d2 = ((ulong)state.accumulator[0] & 4294967295UL) * (ulong)state.rKey[2] + ((ulong)state.accumulator[1] & 4294967295UL) * (ulong)state.rKey[1] + ((ulong)state.accumulator[2] & 4294967295UL) * (ulong)state.rKey[0] + ((ulong)state.accumulator[3] & 4294967295UL) * (ulong)s3 + (ulong)state.accumulator[4] * (ulong)s2;
                d3 = ((ulong)state.accumulator[0] & 4294967295UL) * (ulong)state.rKey[3] + ((ulong)state.accumulator[1] & 4294967295UL) * (ulong)state.rKey[2] + ((ulong)state.accumulator[2] & 4294967295UL) * (ulong)state.rKey[1] + ((ulong)state.accumulator[3] & 4294967295UL) * (ulong)state.rKey[0] + (ulong)state.accumulator[4] * (ulong)s3;
                // h4 * r0 is the only product at weight 2^128; it is kept in word 4 before the
                // carry from d3 is added.
                state.accumulator[4] *= state.rKey[0];
                state.accumulator[0] = (uint)d0;
                state.accumulator[1] = (uint)(d1 += d0 >> 32);
                state.accumulator[2] = (uint)(d2 += d1 >> 32);
                state.accumulator[3] = (uint)(d3 += d2 >> 32);
                state.accumulator[4] += (uint)(d3 >> 32);
                // Bits of word 4 from 2^130 upward are folded back. (h4 >> 2) + (h4 & ~3) equals 5
                // * (h4 >> 2), because 2^130 is 5 modulo 2^130 - 5, and word 4 keeps only two
                // bits. For h4 = 13, the carry is 3 + 12 = 15 and word 4 keeps 1.
                uint carry = (state.accumulator[4] >> 2) + (state.accumulator[4] & 4294967292U);
                state.accumulator[4] &= 3U;
                state.accumulator[0] += carry;
                // After each addition, this expression gives 1 when the new word is smaller than
                // the value just added, meaning the addition overflowed, and 0 otherwise. The
                // result is taken from the top bit instead of by a comparison.
                carry = (state.accumulator[0] ^ (state.accumulator[0] ^ carry | state.accumulator[0] - carry ^ carry)) >> CarryShift;
                state.accumulator[1] += carry;
                carry = (state.accumulator[1] ^ (state.accumulator[1] ^ carry | state.accumulator[1] - carry ^ carry)) >> CarryShift;
                state.accumulator[2] += carry;
                carry = (state.accumulator[2] ^ (state.accumulator[2] ^ carry | state.accumulator[2] - carry ^ carry)) >> CarryShift;
                state.accumulator[3] += carry;
                carry = (state.accumulator[3] ^ (state.accumulator[3] ^ carry | state.accumulator[3] - carry ^ carry)) >> CarryShift;
                state.accumulator[4] += carry;
                length -= 16;
            }
        }
        /// <summary>
        /// Number of bytes waiting in buffer; ComputeTag raises it by one for the padding byte and
        /// does not clear it.
        /// </summary>
        private int bufferedCount;
        private uint[] padKey = new uint[4];
        private uint[] rKey = new uint[4];
        /// <summary>
        /// Five words hold the 130-bit accumulator, least significant first; word 4 carries bits
        /// 128 and up.
        /// </summary>
        private uint[] accumulator = new uint[5];
        private byte[] buffer = new byte[16];
        private byte[] tag = new byte[0];
        public const int BlockSize = 16;
        public const int KeyLength = 128;
        private const int CarryShift = 31;
    }
}
