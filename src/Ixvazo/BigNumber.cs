/*
 * Provides signed big integers stored as fixed-size arrays of 32-bit words, least significant word
 * first, with a separate sign flag, plus a byte-stream wrapper around a word generator. Arithmetic
 * is written as static methods that write into a caller-supplied result, so temporaries are made
 * up front and reused, and several methods need the result to be a different object from the
 * inputs. Shifts, add, subtract, multiply and bitwise remainder build up to ModPow. ModPow derives
 * a word inverse with ExtendedEuclid, puts the base into Montgomery form with Divide and Multiply,
 * then squares and multiplies through MontgomeryMultiply. The shared Zero instance supplies the
 * zero words that several methods copy in, and size checks compare against MaxWords.
 */
using System;
using System.Security.Cryptography;

namespace Ixvazo
{
    /// <summary>
    /// Turns the 32-bit values of its generator base into a byte stream, and feeds arbitrary byte
    /// arrays back in as seed words.
    /// </summary>
    sealed class BlockBuffer : IsaacRandom
    {
        /// <summary>
        /// Count of bytes of cachedBytes already handed out; between calls it is 0 to 3, and 0
        /// means no leftover bytes are pending.
        /// </summary>
        private int cachedOffset;
        /// <summary>
        /// Big-endian bytes of the most recently drawn word, so a request that ends mid-word leaves
        /// the rest for the next call.
        /// </summary>
        private byte[] cachedBytes = new byte[4];

        public BlockBuffer() { }

        /// <summary>
        /// Passes the seed words straight to the base constructor.
        /// </summary>
        public BlockBuffer(int[] seed) : base(seed) { }

        /// <summary>
        /// Fills the whole output array: first the leftover bytes of the cached word, then fresh
        /// words written big-endian, four bytes at a time. A null or empty array draws nothing and
        /// leaves the cache untouched.
        /// </summary>
        public void TransformBlocks(ref byte[] output)
        {
            if (output == null || output.Length == 0)
            {
                return;
            }
            int remaining = (((0))), written = (((0)));
            byte[] block = cachedBytes;
            if (cachedOffset > (((0))))
            {
                // Takes the smaller of the bytes still wanted and the bytes left in the cache;
                // with cachedOffset 3 and a 6-byte output this copies 1 byte.
                remaining = output.Length - written < (((4))) - cachedOffset ? output.Length - written : (((4))) - cachedOffset;
                Array.Copy(cachedBytes, cachedOffset, output, (((0))), remaining);
                cachedOffset += remaining;
                written += remaining;
            }
            int chunk = (((0)));
            remaining = output.Length - written;
            // This loop runs only once the cached bytes are used up, so cachedOffset is 0 or 4 on
            // entry and each drawn word starts a fresh block.
            while (remaining > (((0))))
            {
                // block refers to the same array as cachedBytes, so writing the new word here also
                // replaces the cache.
                WriteBigEndian(this.NextValue(), block, (((0))));
                chunk = remaining > (((4))) ? (((4))) : remaining;
                Array.Copy(block, (((0))), output, written, chunk);
                written += chunk;
                // cachedOffset keeps counting past 4 here; only its remainder mod 4 matters once
                // the loop ends.
                cachedOffset += chunk;
                remaining = output.Length - written;
            }
            cachedBytes = block;
            // Example: from offset 0, a 6-byte request draws two words and leaves 4 + 2 = 6, which
            // becomes 2, so the next call starts at byte 2 of the second word.
            cachedOffset %= (((4)));
        }

        /// <summary>
        /// Packs the bytes into big-endian 32-bit words, zero-padding the last one, and passes them
        /// to AddSeed; null or empty input is ignored.
        /// </summary>
        public void ProcessWords(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return;
            }
            // Rounds the length up to a multiple of four: 5 bytes give 8, with the last three
            // bytes zero.
            byte[] padded = new byte[((((data.Length) + (((3))))) / (((4))) * (((4))))];
            Array.Copy(data, (((0))), padded, (((0))), data.Length);
            int[] words = new int[((((data.Length) + (((3))))) / (((4))))];
            for (int index = (((0))); index < words.Length; index++)
            {
                // The word array starts at zero, so OR-ing here just stores the word; with 5 input
                // bytes the second word holds the fifth byte in its top eight bits.
                words[index] |= ReadBigEndian(padded, index * (((4))));
            }
            this.AddSeed(words);
        }

        /// <summary>
        /// Stores the value most significant byte first at offset through offset + 3.
        /// </summary>
        static void WriteBigEndian(int value, byte[] target, int offset)
        {
            target[offset] = (byte)(value >> (((24))));
            target[offset + (((1)))] = (byte)(value >> (((16))));
            target[offset + (((2)))] = (byte)(value >> (((8))));
            target[offset + (((3)))] = (byte)(value);
        }

        static int ReadBigEndian(byte[] source, int offset)
        {
            // Each byte is promoted to int before shifting, so the first byte ends up in the sign
            // bit of the result.
            return ((source[offset] << (((24)))) | source[offset + (((1)))] << (((16)))) | source[offset + (((2)))] << (((8))) | source[offset + (((3)))];
        }
    }

    /// <summary>
    /// Holds a magnitude in Words, least significant word first, where only the first WordCount
    /// words count, with the sign kept apart in IsPositive. Each constructor allocates MaxWords
    /// words.
    /// </summary>
    sealed class BigNumber
    {
        /// <summary>
        /// Number of significant words; after Normalize the top counted word is nonzero unless the
        /// value is zero.
        /// </summary>
        public int WordCount;
        /// <summary>
        /// Words at and above WordCount are scratch and can hold stale values, for instance after a
        /// right shift.
        /// </summary>
        public uint[] Words;
        /// <summary>
        /// Zero can carry either flag value; IsEqualTo treats both as equal.
        /// </summary>
        public bool IsPositive;

        /// <summary>
        /// A new number made without an argument holds one, not zero; ExtendedEuclid relies on this
        /// for its starting coefficient.
        /// </summary>
        public BigNumber() : this(1)
        {
        }

        /// <summary>
        /// Single-word number equal to value, marked positive.
        /// </summary>
        public BigNumber(uint value)
        {
            Words = new uint[(int)MaxWords];
            Words[(((0)))] = value;
            WordCount = (((1)));
            IsPositive = (((true)));
        }

        public void Reset()
        {
            SetToOne(this);
        }

        /// <summary>
        /// Sets the value to +1 and clears words 1 and up by copying from the shared Zero, which
        /// therefore has to stay zero.
        /// </summary>
        public static void SetToOne(BigNumber number)
        {
            number.WordCount = (((1)));
            number.Words[(((0)))] = (((1)));
            Array.Copy(Zero.Words, (((1))), number.Words, (((1))), MaxWords - (((1))));
            number.IsPositive = (((true)));
        }

        /// <summary>
        /// Fills the lowest wordCount words with random data drawn four bytes at a time, marks the
        /// number positive and clears the rest. WordCount is set to wordCount without trimming,
        /// even if the top word comes out zero.
        /// </summary>
        public static void Randomize(BigNumber number, int wordCount)
        {
            if (wordCount >= MaxWords)
            {
                throw new CryptoException2(OverflowMessage);
            }
            // A new generator is created on each call.
            RandomNumberGenerator generator = CryptoUtilities.CreateRandomNumberGenerator();
            byte[] buffer = new byte[(((4)))];
            for (int i = (((0))); i < wordCount; i++)
            {
                CryptoUtilities.FillRandomBytesFrom(generator, buffer);
                number.Words[i] = (uint)StringHelper.ReadLongBigEndian(buffer);
            }
            number.WordCount = wordCount;
            number.IsPositive = (((true)));
            // Clears every word from wordCount up, so later shifts and compares past the count see
            // zeros.
            Array.Copy(Zero.Words, (((0))), number.Words, number.WordCount, MaxWords - number.WordCount);
        }

        /// <summary>
        /// Copies the magnitude into a most-significant-first int array for a BigIntegerValue; Sign
        /// becomes 1 for positive and 0 otherwise.
        /// </summary>
        public static BigIntegerValue ToSignedArray(BigNumber number)
        {
            int count = number.WordCount;
            int[] words = new int[count];
            for (int index = (((0))); index < count; index++)
            {
                // Reverses word order: with WordCount 2, Words[1] goes to index 0 and Words[0] to
                // index 1. Words are reinterpreted as int, so words with the top bit set become
                // negative entries.
                words[index] = (int)number.Words[(count - (((1)))) - index];
            }
            return new BigIntegerValue(new byte[((((1))))])
            {
                MagnitudeWords = words,
                Sign = (number.IsPositive ? ((((1))))
                : ((((0)))))
            };
        }

        /// <summary>
        /// Reverses the most-significant-first words back into Words and treats any non-negative
        /// Sign as positive. Words at and above the new count are left as they were.
        /// </summary>
        public static void FromSignedArray(BigIntegerValue value, BigNumber result)
        {
            int count = value.MagnitudeWords.Length;
            result.WordCount = count;
            for (int index = (((0))); index < count; index++)
            {
                result.Words[count - 1 - index] = (uint)value.MagnitudeWords[index];
            }
            result.IsPositive = (value.Sign >= 0);
        }

        /// <summary>
        /// Reads the whole array as a big-endian unsigned value; the sign flag of result is not
        /// touched.
        /// </summary>
        public static void FromBytes(byte[] data, BigNumber result)
        {
            ReadBytes(data, (((0))), data.Length, result);
        }

        /// <summary>
        /// Converts length bytes from offset, read big-endian, into little-endian words: whole
        /// 4-byte groups are taken from the end backwards, any 1 to 3 leading bytes form the top
        /// word, and leading zero words are trimmed down to one.
        /// </summary>
        public static void ReadBytes(byte[] data, int offset, int length, BigNumber result)
        {
            if (length >> (((2))) > MaxWords)
            {
                throw new CryptoException2(OverflowMessage);
            }
            // length >> 2 is the number of whole words; 6 bytes give 1.
            result.WordCount = length >> (((2)));
            int position = length;
            for (int index = (((0))); index < result.WordCount; index++)
            {
                // position counts down from the end, so the first word built is the last four
                // bytes, which are the least significant.
                result.Words[index] = (data[(offset + position) - (((4)))] & 255u) << 24 | (data[(offset + position) - (((3)))] & 255u) << 16 | (data[(offset + position) - (((2)))] & 255u) << 8 | data[(offset + position) - (((1)))] & 255u;
                position -= (((4)));
            }
            // Leftover bytes at the front go into one extra top word; for 6 bytes b0 to b5,
            // Words[0] is b2b3b4b5 and Words[1] is b0 << 8 | b1.
            if (position > (((0))))
            {
                result.WordCount++;
                result.Words[result.WordCount - (((1)))] = (((0)));
                for (int shift = (((0))); position > (((0))); position--, shift += (((8))))
                {
                    // shift grows by 8 as position walks back toward offset, so the byte nearest
                    // the whole words lands lowest.
                    result.Words[result.WordCount - (((1)))] |= result.Words[result.WordCount - (((1)))] | (data[offset + position - (((1)))] & 255u) << shift;
                }
            }
            // Drops zero top words produced by leading zero bytes, keeping at least one word.
            while (result.Words[result.WordCount - (((1)))] == (((0))) && result.WordCount > (((1))))
            {
                result.WordCount--;
            }
        }

        /// <summary>
        /// Bit index is 1-based here: index 1 is the lowest bit. Divide and ModPow both count bits
        /// this way.
        /// </summary>
        public static int GetBit(BigNumber number, int index)
        {
            return (int)((number.Words[(index - (((1)))) >> (((5)))] >> ((index - (((1)))) & (((31))))) & (((1))));
        }

        /// <summary>
        /// Sets or clears the 0-based bit index and raises WordCount to cover that bit's word; it
        /// never lowers the count, even when clearing the top bit.
        /// </summary>
        public static void SetBit(BigNumber number, int index, bool value)
        {
            if (number.WordCount > MaxWords || index >> (((5))) >= MaxWords)
            {
                throw new CryptoException2(OverflowMessage);
            }
            if (value)
            {
                number.Words[index >> (((5)))] = number.Words[index >> (((5)))] | (1u << (index & (((31)))));
            }
            else
            {
                number.Words[index >> (((5)))] = number.Words[index >> (((5)))] & ~(1u << (index & (((31)))));
            }
            // Example: setting bit 40 in a one-word number writes word 1 and makes WordCount 2.
            if (index >> (((5))) >= number.WordCount)
            {
                number.WordCount = (index >> (((5)))) + (((1)));
            }
        }

        /// <summary>
        /// Adds one in place; the operand is also the result, which Add handles when it restores
        /// sign flags.
        /// </summary>
        public static void Increment(BigNumber number)
        {
            Add(number, One, number);
        }

        /// <summary>
        /// Doubles the magnitude in place, growing by a word if the top bit carries out. It writes
        /// Words[WordCount], so WordCount has to be below MaxWords.
        /// </summary>
        public static void ShiftLeftOne(BigNumber number)
        {
            if (number.WordCount >= MaxWords)
            {
                throw new CryptoException2(OverflowMessage);
            }
            // Clears the spare word above the count first so a stale value cannot leak into the
            // carry check.
            number.Words[number.WordCount] = (((0)));
            for (int index = number.WordCount; index >= (((1))); index--)
            {
                number.Words[index] = number.Words[index] << (((1))) | (number.Words[index - (((1)))] >> (((31))));
            }
            number.Words[(((0)))] <<= (((1)));
            // Only a nonzero spill word means a bit crossed into a new word.
            if (number.Words[number.WordCount] != (((0))))
            {
                number.WordCount++;
            }
        }

        /// <summary>
        /// Shifts the magnitude left in place, splitting the shift into whole words and 0 to 31
        /// remaining bits. Example: bits 40 gives wordShift 1 and bitShift 8.
        /// </summary>
        public static void ShiftLeft(BigNumber number, int bits)
        {
            if (bits == (((0))))
            {
                return;
            }
            int wordShift = bits >> (((5)));
            int bitShift = bits & (((31)));
            if (number.WordCount + wordShift >= MaxWords)
            {
                throw new CryptoException2(OverflowMessage);
            }
            int index;
            if (bitShift == (((0))))
            {
                // Words move from the top down so no source word is overwritten before it is read.
                for (index = number.WordCount - (((1))); index >= (((0))); index--)
                {
                    number.Words[index + wordShift] = number.Words[index];
                }
                for (index = wordShift - (((1))); index >= (((0))); index--)
                {
                    number.Words[index] = (((0)));
                }
                number.WordCount += wordShift;
                return;
            }
            // The top bitShift bits of the highest word spill into a new word above; the count
            // grows by that word only if the spill is nonzero.
            number.Words[number.WordCount + wordShift] = number.Words[number.WordCount - (((1)))] >> ((((32)) - bitShift));
            for (index = number.WordCount - (((1))); index >= (((1))); index--)
            {
                number.Words[index + wordShift] = number.Words[index] << bitShift | (number.Words[index - (((1)))] >> ((((32)) - bitShift)));
            }
            // The lowest source word only shifts up; the freed low words below wordShift are
            // cleared next.
            number.Words[wordShift] = number.Words[(((0)))] << bitShift;
            for (index = wordShift - (((1))); index >= (((0))); index--)
            {
                number.Words[index] = (((0)));
            }
            if (number.Words[number.WordCount + wordShift] > (((0))))
            {
                number.WordCount = number.WordCount + wordShift + (((1)));
            }
            else
            {
                number.WordCount += wordShift;
            }
        }

        /// <summary>
        /// Writes source shifted left by bits into result, leaving source unchanged, one bit at a
        /// time: a copy of source is shifted right until zero, and each low bit taken is ORed into
        /// result at its old position plus bits.
        /// </summary>
        public static void ShiftAndFill(BigNumber source, int bits, BigNumber result)
        {
            int wordShift = bits >> (((5)));
            int bitShift = bits % (((32)));
            if (wordShift + source.WordCount + (((1))) > MaxWords)
            {
                throw new CryptoException2(OverflowMessage);
            }
            BigNumber copy = new BigNumber();
            CopyFrom(ref copy, source);
            uint position, wordIndex;
            int bitValue, bitIndex;
            for (position = (((0))); position < wordShift + source.WordCount + (((1))); position++)
            {
                // Clears result up to one word beyond the largest possible shifted size so only
                // copied bits end up set.
                result.Words[(int)position] = (((0)));
            }
            for (position = (((0))); !IsZero(copy); position++)
            {
                bitValue = ((int)(copy.Words[(((0)))] & (((1)))));
                // wordIndex is one above the target word. With bits 35 (wordShift 1, bitShift 3)
                // and position 30, bitIndex 33 wraps to 1 and wordIndex becomes 3, so the bit
                // lands in Words[2] at bit 1, absolute bit 65 = 30 + 35.
                wordIndex = (uint)((position >> (((5)))) + wordShift + (((1))));
                bitIndex = ((int)((position % (((32)))) + bitShift));
                if (bitIndex >= (((32))))
                {
                    bitIndex -= (((32)));
                    wordIndex++;
                }
                result.Words[(int)wordIndex - (((1)))] = result.Words[(int)wordIndex - (((1)))] | (uint)(bitValue << bitIndex);
                ShiftRightOne(copy);
            }
            // The count is set to the largest possible size and then trimmed; the sign flag of
            // result is not set here.
            result.WordCount = source.WordCount + wordShift + (((1)));
            Normalize(result);
        }

        /// <summary>
        /// Halves the magnitude in place, pulling each word's new top bit from the word above.
        /// </summary>
        public static void ShiftRightOne(BigNumber number)
        {
            if (number.WordCount > MaxWords)
            {
                throw new CryptoException2(OverflowMessage);
            }
            // Zeroing the word above the count makes the top word receive a 0 bit rather than
            // stale data.
            number.Words[number.WordCount] = (((0)));
            for (int index = (((0))); index < number.WordCount; index++)
            {
                number.Words[index] = number.Words[index] >> (((1))) | (number.Words[index + (((1)))] << (((31))));
            }
            // A shift by one can empty at most the top word, so a single decrement is enough.
            if (number.Words[number.WordCount - (((1)))] == (((0))) && number.WordCount > (((1))))
            {
                number.WordCount--;
            }
        }

        /// <summary>
        /// Shifts the magnitude right in place, dropping the low bits. Words above the new count
        /// are not cleared.
        /// </summary>
        public static void ShiftRight(BigNumber number, int bits)
        {
            if (bits == (((0))))
            {
                return;
            }
            if (number.WordCount > MaxWords)
            {
                throw new CryptoException2(OverflowMessage);
            }
            int wordShift = (bits >> (((5))));
            int bitShift = (bits & (((31))));
            // A shift of at least all the words makes the result zero.
            if (wordShift >= number.WordCount)
            {
                number.WordCount = (((1)));
                number.Words[(((0)))] = (((0)));
                return;
            }
            int index;
            if (bitShift == (((0))))
            {
                for (index = (((0))); index < number.WordCount - wordShift; index++)
                {
                    number.Words[index] = number.Words[index + wordShift];
                }
                number.WordCount = number.WordCount - wordShift;
                return;
            }
            // Works from the bottom up, each result word combining the low bits of the next higher
            // source word with the high bits of its own source word; reading ahead of the write
            // keeps the in-place move correct.
            for (index = (((0))); index < number.WordCount - wordShift - (((1))); index++)
            {
                number.Words[index] = number.Words[index + wordShift + (((1)))] << ((((32)) - bitShift)) | (number.Words[index + wordShift] >> bitShift);
            }
            // The top source word alone supplies the new top word; if it shifts to zero, the count
            // drops by one more.
            number.Words[number.WordCount - wordShift - (((1)))] = number.Words[number.WordCount - (((1)))] >> bitShift;
            if (number.Words[number.WordCount - wordShift - (((1)))] == (((0))))
            {
                number.WordCount = number.WordCount - wordShift - (((1)));
            }
            else
            {
                number.WordCount -= wordShift;
            }
        }

        /// <summary>
        /// Adds one unsigned word to the magnitude, writing to result with the input's count. On a
        /// carry it walks up through words equal to uint.MaxValue, turning them to zero, and adds a
        /// new top word of 1 if every counted word overflowed.
        /// </summary>
        public static void AddWord(BigNumber number, uint value, BigNumber result)
        {
            if (number.WordCount > MaxWords)
            {
                throw new CryptoException2(OverflowMessage);
            }
            result.WordCount = number.WordCount;
            if (number.WordCount == (((0))))
            {
                return;
            }
            // Tests for overflow before adding: word0 + value exceeds 32 bits exactly when word0 >
            // 0xFFFFFFFF - value. Example: 0xFFFFFFFF plus 1 carries.
            if ((number.Words[(((0)))] & 0xFFFFFFFFUL) > (0xFFFFFFFFUL - (value & 0xFFFFFFFFUL)))
            {
                result.Words[(((0)))] = number.Words[(((0)))] + value;
                int index = (((1)));
                while (index < number.WordCount && number.Words[index] == uint.MaxValue)
                {
                    result.Words[index] = (((0)));
                    index++;
                }
                // The first word that is not all ones absorbs the carry.
                if (index < number.WordCount)
                {
                    result.Words[index] = number.Words[index] + (((1)));
                }
                else
                {
                    if (result.WordCount >= MaxWords)
                    {
                        throw new CryptoException2(OverflowMessage);
                    }
                    result.Words[index] = (((1)));
                    result.WordCount++;
                }
                return;
            }
            result.Words[(((0)))] = number.Words[(((0)))] + value;
            for (int i = (((1))); i < number.WordCount; i++)
            {
                result.Words[i] = number.Words[i];
            }
        }

        /// <summary>
        /// Signed addition into result. When signs differ it marks the negative operand positive
        /// for the call, subtracts, then restores the flag unless that operand is also the result,
        /// whose sign Subtract just set. Same-sign inputs go to AddMagnitudes with the longer
        /// operand first.
        /// </summary>
        public static void Add(BigNumber left, BigNumber right, BigNumber result)
        {
            if (left.WordCount > MaxWords || right.WordCount > MaxWords)
            {
                throw new CryptoException2(OverflowMessage);
            }
            if (left.IsPositive && !right.IsPositive)
            {
                right.IsPositive = (((true)));
                Subtract(left, right, result);
                if (right != result)
                {
                    right.IsPositive = (((false)));
                }
                return;
            }
            if (!left.IsPositive && right.IsPositive)
            {
                left.IsPositive = (((true)));
                Subtract(right, left, result);
                if (left != result)
                {
                    left.IsPositive = (((false)));
                }
                return;
            }
            BigNumber target = result;
            if (left.WordCount < right.WordCount)
            {
                AddMagnitudes(right, left, target);
                return;
            }
            AddMagnitudes(left, right, target);
        }

        /// <summary>
        /// Adds two magnitudes of equal sign, longer.WordCount &gt;= shorter.WordCount, into result
        /// and gives result the shared sign. Each index is read before it is written, so result may
        /// be one of the inputs.
        /// </summary>
        static void AddMagnitudes(BigNumber longer, BigNumber shorter, BigNumber result)
        {
            result.IsPositive = longer.IsPositive || shorter.IsPositive;
            uint[] longerWords = longer.Words;
            uint[] shorterWords = shorter.Words;
            uint[] target = result.Words;
            int longerCount = longer.WordCount;
            int shorterCount = shorter.WordCount;
            long sum = (((0)));
            int index;
            for (index = (((0))); index < shorterCount; index++)
            {
                // Both words are zero-extended into a long, so the sum plus the previous carry
                // fits in 33 bits and sum >> 32 is a carry of 0 or 1.
                sum = (longerWords[index] & WordMask) + (shorterWords[index] & WordMask) + (sum >> (((32))));
                target[index] = (uint)(sum);
            }
            // Once the shorter operand runs out, the carry ripples only while longer's words wrap
            // to zero: 0xFFFFFFFF + 1 gives 0 and keeps carrying.
            bool carry = (sum >> (((32))) != (((0))));
            for (; index < longerCount & carry; index++)
            {
                carry = ((target[index] = longerWords[index] + (((1)))) == (((0))));
            }
            // Any remaining words are copied unchanged.
            for (; index < longerCount; index++)
            {
                target[index] = longerWords[index];
            }
            if (carry)
            {
                result.Words[longerCount] = (((1)));
                result.WordCount = longerCount + (((1)));
            }
            else
            {
                result.WordCount = longerCount;
            }
            // Two negative inputs give a negative sum; the OR at the top already made every other
            // case positive.
            if (!longer.IsPositive && !shorter.IsPositive)
            {
                result.IsPositive = (((false)));
            }
        }

        /// <summary>
        /// Signed subtraction into result. Negative minus positive and positive minus negative
        /// become additions of magnitudes with the sign set afterwards, and two positives compare
        /// magnitudes and subtract the smaller from the larger.
        /// </summary>
        public static void Subtract(BigNumber left, BigNumber right, BigNumber result)
        {
            if (!left.IsPositive && right.IsPositive)
            {
                left.IsPositive = (((true)));
                Add(left, right, result);
                left.IsPositive = (((false)));
                result.IsPositive = (((false)));
                return;
            }
            if (left.IsPositive && !right.IsPositive)
            {
                right.IsPositive = (((true)));
                Add(left, right, result);
                right.IsPositive = (((false)));
                result.IsPositive = (((true)));
                return;
            }
            // -a - (-b) equals b - a; flags are restored afterwards except on an operand that is
            // also the result.
            if (!left.IsPositive && !right.IsPositive)
            {
                left.IsPositive = (((true)));
                right.IsPositive = (((true)));
                Subtract(right, left, result);
                if (right != result)
                {
                    right.IsPositive = (((false)));
                }
                if (left != result)
                {
                    left.IsPositive = (((false)));
                }
                return;
            }
            // IsGreaterThan compares magnitudes only; when right is larger the difference is taken
            // as right - left and then marked negative.
            if (IsGreaterThan(right, left))
            {
                SubtractMagnitudes(right, left, result);
                result.IsPositive = (((false)));
            }
            else
            {
                SubtractMagnitudes(left, right, result);
            }
            if (!left.IsPositive && !right.IsPositive)
            {
                result.IsPositive = !result.IsPositive;
            }
        }

        /// <summary>
        /// Subtracts magnitudes assuming larger is at least smaller, then trims the result. Equal
        /// inputs short-cut to zero through SetToZero.
        /// </summary>
        static void SubtractMagnitudes(BigNumber larger, BigNumber smaller, BigNumber result)
        {
            if (IsEqualTo(larger, smaller))
            {
                SetToZero(result);
                return;
            }
            int largerCount = larger.WordCount;
            int smallerCount = smaller.WordCount;
            uint[] target = result.Words;
            uint[] largerWords = larger.Words;
            uint[] smallerWords = smaller.Words;
            long difference = (((0)));
            int index;
            for (index = (((0))); index < smallerCount; index++)
            {
                // The long difference goes negative on a borrow, and the arithmetic shift
                // difference >> 32 then gives -1, which the next word adds. Example: 0 - 1 stores
                // 0xFFFFFFFF and passes -1 upward.
                difference = (largerWords[index] & WordMask) - (smallerWords[index] & WordMask) + (difference >> (((32))));
                target[index] = (uint)(difference);
            }

            // The borrow then ripples through larger's words: a word of 0 minus 1 wraps to
            // uint.MaxValue and keeps borrowing.
            for (bool borrow = (difference >> (((32))) != (((0)))); index < largerCount & borrow; index++)
            {
                borrow = ((target[index] = largerWords[index] - (((1)))) == uint.MaxValue);
            }

            for (; index < largerCount; index++)
            {
                target[index] = largerWords[index];
            }
            result.WordCount = largerCount;
            // Trims zero top words so comparisons by WordCount stay valid, keeping at least one
            // word.
            while (result.Words[result.WordCount - (((1)))] == (((0))) && result.WordCount > (((1))))
            {
                result.WordCount--;
            }
            result.IsPositive = (((true)));
        }

        /// <summary>
        /// Adds multiplier times the top count words of number into target from offset upward and
        /// returns the final carry word, which the caller places.
        /// </summary>
        static uint MultiplyAccumulate(uint[] target, BigNumber number, int offset, int count, uint multiplier)
        {
            long factor = multiplier & WordMask;
            long carry = (((0)));
            uint[] words = number.Words;
            int wordCount = number.WordCount;
            int index = wordCount - count;
            for (; index < wordCount; index++)
            {
                // The sum can pass long's positive range, but its 64-bit two's-complement pattern
                // stays exact, and masking after the shift keeps only bits 32 to 63, so the carry
                // is still right.
                long product = (words[index] & WordMask) * factor + (target[offset] & WordMask) + carry;
                target[offset++] = (uint)(product);
                carry = product >> (((32))) & WordMask;
            }
            return (uint)carry;
        }

        /// <summary>
        /// Adds value into words[offset + count] and on overflow increments up to count more words
        /// above it; returns 1 if the carry runs out past them, otherwise 0.
        /// </summary>
        static int PropagateCarry(uint[] words, int offset, int count, uint value)
        {
            offset = count + offset;
            long sum = (words[offset] & WordMask) + (value & WordMask);
            words[offset] = (uint)sum;
            if ((sum >> (((32)))) != (((0))))
            {
                while ((count = count - (((1)))) >= (((0))))
                {
                    offset++;
                    words[offset]++;
                    if (words[offset] != (((0))))
                    {
                        return (((0)));
                    }
                }
                return (((1)));
            }
            return (((0)));
        }

        /// <summary>
        /// Shifts the counted words left by bits, expected to be 1 to 31, without growing
        /// WordCount, so bits leaving the top word are lost.
        /// </summary>
        static void ShiftLeftInPlace(BigNumber number, int bits)
        {
            if (number.WordCount == (((0))) || bits == (((0))))
            {
                return;
            }
            int backShift = (((32))) - bits;
            uint high, low = number.Words[number.WordCount - (((1)))];
            for (int index = number.WordCount - (((1))); index >= (((1))); index--)
            {
                high = low;
                low = number.Words[index - (((1)))];
                number.Words[index] = ((high << bits | low >> backShift));
            }
            number.Words[(((0)))] <<= bits;
        }

        /// <summary>
        /// Squares the magnitude into result, which has to be a different object. Each word's
        /// square is stored pre-shifted right by one bit, every cross product w[p]*w[j] with p &lt;
        /// j is added once at word p+j, and a one-bit left shift then doubles the lot. The sign of
        /// result is not set.
        /// </summary>
        public static void Square(BigNumber number, ref BigNumber result)
        {
            // The square of an n-word number fits in 2n words.
            int count = number.WordCount << (((1)));
            if (count > MaxWords)
            {
                throw new CryptoException2(OverflowMessage);
            }
            result.WordCount = count;
            uint[] source = number.Words, target = result.Words;
            int carry = (((0)));
            UInt64 square;
            int position = count - (((1)));
            int index = number.WordCount - (((1)));
            while (index >= (((0))))
            {
                UInt64 word = source[index] & 0xFFFFFFFFUL;
                square = word * word;
                // Words are done from the top down; carry holds the low 32 bits of the next higher
                // word's square, and its lowest bit becomes bit 31 here, carrying the one-bit
                // right shift across word boundaries.
                target[position--] = (uint)((carry << (((31)))) | (int)(square >> (((33)))));
                target[position--] = (uint)(square >> (((1))));
                carry = (int)square;
                index--;
            }
            position = (((0)));
            index = (((1)));
            // Row p adds w[p] times w[p+1] to w[n-1] at offset 2p+1, so each product lands at word
            // p+j; PropagateCarry then adds the row's carry at word n+p.
            while (position < number.WordCount)
            {
                uint multiplier = source[position];
                multiplier = MultiplyAccumulate(target, number, index, number.WordCount - position - (((1))), multiplier);
                PropagateCarry(target, index - (((1))), number.WordCount - position, multiplier);
                position++;
                index += (((2)));
            }
            // Doubling restores the diagonal squares and counts each cross product twice; no bit
            // is lost, since the halved total is below 2^(64n-1).
            ShiftLeftInPlace(result, (((1))));
            // The pre-shift dropped bit 0 of w[0]^2, which equals bit 0 of w[0] because a square
            // is odd exactly when its root is odd.
            target[(((0)))] |= source[(((0)))] & (((1)));
            Normalize(result);
        }

        /// <summary>
        /// Schoolbook signed product into result, which has to be a different object because result
        /// words are overwritten while both operands are still being read. A zero operand gives
        /// zero at once.
        /// </summary>
        public static void Multiply(BigNumber left, BigNumber right, ref BigNumber result)
        {
            if (left.WordCount > MaxWords || right.WordCount > MaxWords)
            {
                throw new CryptoException2(OverflowMessage);
            }
            if (IsZero(left) || IsZero(right))
            {
                SetToZero(result);
                return;
            }
            long carry = (((0))), product;
            int leftCount = left.WordCount;
            int rightCount = right.WordCount;
            uint[] leftWords = left.Words, rightWords = right.Words, target = result.Words;
            int rightIndex = (((0))), targetIndex = (((0)));
            for (; rightIndex < rightCount; rightIndex++)
            {
                // The first row stores left word 0 times each right word with nothing earlier to
                // add.
                product = (rightWords[rightIndex] & WordMask) * (leftWords[(((0)))] & WordMask) + carry;
                target[targetIndex++] = (uint)(product);
                carry = product >> (((32))) & WordMask;
            }
            target[targetIndex++] = (uint)(carry);
            // Each later row adds left word leftIndex times right into target from word leftIndex,
            // and stores its final carry at word rightCount + leftIndex, which no earlier row has
            // reached.
            for (int leftIndex = (((1))); leftIndex < leftCount; leftIndex++)
            {
                carry = (((0)));
                targetIndex = leftIndex;
                rightIndex = (((0)));
                while (rightIndex < rightCount)
                {
                    // As in MultiplyAccumulate, the long may pass its positive range, but masking
                    // after the shift still gives the exact high word.
                    product = (rightWords[rightIndex] & WordMask) * (leftWords[leftIndex] & WordMask) + (target[targetIndex] & WordMask) + carry;
                    target[targetIndex++] = (uint)(product);
                    carry = product >> (((32))) & WordMask;
                    rightIndex++;
                }
                target[rightCount + leftIndex] = (uint)(carry);
            }
            result.WordCount = leftCount + rightCount;
            // Signs combine by XOR: different signs give a negative product.
            if (left.IsPositive ^ right.IsPositive)
            {
                result.IsPositive = (((false)));
            }
            else
            {
                result.IsPositive = (((true)));
            }
            Normalize(result);
        }

        /// <summary>
        /// Lowers WordCount past zero top words, stopping at one word.
        /// </summary>
        public static void Normalize(BigNumber number)
        {
            if (number.WordCount > MaxWords)
            {
                throw new CryptoException2(OverflowMessage);
            }
            int index;
            for (index = number.WordCount - (((1))); index > (((0))) && number.Words[index] == (((0))); index--) ;

            number.WordCount = index + (((1)));
        }

        /// <summary>
        /// Swaps the objects held in two one-element arrays, so callers exchange working numbers by
        /// reference instead of copying words.
        /// </summary>
        public static void SwapFirstElements(BigNumber[] first, BigNumber[] second)
        {
            BigNumber held = first[(((0)))];
            first[(((0)))] = second[(((0)))];
            second[(((0)))] = held;
        }

        /// <summary>
        /// Tests the magnitude for zero regardless of sign; counts below one also read as zero, and
        /// unnormalized numbers are scanned word by word.
        /// </summary>
        public static bool IsZero(BigNumber number)
        {
            if (number.WordCount < (((1))) || (number.WordCount == (((1))) && number.Words[(((0)))] == (((0)))))
            {
                return (((true)));
            }
            for (int index = (((0))); index < number.WordCount; index++)
            {
                if (number.Words[index] != (((0))))
                {
                    return (((false)));
                }
            }
            return (((true)));
        }

        /// <summary>
        /// Unlike GetBit, index here is 0-based; negative indexes give false.
        /// </summary>
        public static bool TestBit(BigNumber number, int index)
        {
            if (index < (((0))))
            {
                return (((false)));
            }
            return (number.Words[index >> (((5)))] & (1u << (index & (((31)))))) != (((0)));
        }

        /// <summary>
        /// Compares magnitudes only, ignoring signs, and assumes both are normalized: a larger
        /// WordCount alone decides, and equal counts are compared from the top word down.
        /// </summary>
        public static bool IsGreaterThan(BigNumber left, BigNumber right)
        {
            int leftCount = left.WordCount, rightCount = right.WordCount;
            if (leftCount == rightCount)
            {
                int index = leftCount - (((1)));
                for (; index > (((0))) && left.Words[index] == right.Words[index]; index--) ;
                return left.Words[index] > right.Words[index];
            }
            return leftCount > rightCount;
        }

        /// <summary>
        /// Equal when counts and words match; differing sign flags match only when both values are
        /// zero.
        /// </summary>
        public static bool IsEqualTo(BigNumber left, BigNumber right)
        {
            if (left.WordCount != right.WordCount)
            {
                return (((false)));
            }
            if (left.IsPositive ^ right.IsPositive)
            {
                if (!IsZero(left) || !IsZero(right))
                {
                    return (((false)));
                }
            }
            for (int index = (((0))); index < left.WordCount; index++)
            {
                if (left.Words[index] != right.Words[index])
                {
                    return (((false)));
                }
            }
            return (((true)));
        }

        /// <summary>
        /// Looks only at the lowest bit, so the sign does not matter.
        /// </summary>
        public static bool IsEven(BigNumber number)
        {
            if ((number.Words[(((0)))] & (((1)))) == (((0))))
            {
                return (((true)));
            }
            return (((false)));
        }

        /// <summary>
        /// Clears all MaxWords words from the shared Zero and sets the count to one; the sign flag
        /// is left as it was.
        /// </summary>
        public static void SetToZero(BigNumber number)
        {
            Array.Copy(Zero.Words, (((0))), number.Words, (((0))), (int)MaxWords);
            number.WordCount = (((1)));
        }

        /// <summary>
        /// Copies all MaxWords words, scratch words above the count included, plus count and sign;
        /// target keeps its own array.
        /// </summary>
        public static void CopyFrom(ref BigNumber target, BigNumber source)
        {
            Array.Copy(source.Words, (((0))), target.Words, (((0))), (int)MaxWords);
            target.WordCount = source.WordCount;
            target.IsPositive = source.IsPositive;
        }

        /// <summary>
        /// Number of significant bits: the index of the top nonzero word times 32 plus the bit
        /// width of that word. Example: Words[1] = 5 with WordCount 2 gives 32 + 3 = 35; zero gives
        /// 0.
        /// </summary>
        public static int BitLength(BigNumber number)
        {
            int index = number.WordCount - (((1)));
            for (; index > (((1))) && number.Words[index] == (((0))); index--) ;

            uint top = number.Words[index];
            index <<= (((5)));
            while (top > (((0))))
            {
                top >>= (((1)));
                index++;
            }
            return index;
        }

        /// <summary>
        /// Multiplies the magnitude by 2^(32*count) by moving words up count places and
        /// zero-filling below.
        /// </summary>
        public static void PrependWords(BigNumber number, int count)
        {
            if (number.WordCount + count > MaxWords)
            {
                throw new CryptoException2(OverflowMessage);
            }
            if (count == (((0))))
            {
                return;
            }
            int index;
            // Moves from the top down so no word is overwritten before being read.
            for (index = number.WordCount - (((1))); index >= (((0))); index--)
            {
                number.Words[count + index] = number.Words[index];
            }
            for (index = (((0))); index < count; index++)
            {
                number.Words[index] = (((0)));
            }
            number.WordCount += count;
        }

        /// <summary>
        /// Computes only dividend mod divisor, by binary long division over the magnitudes, into
        /// remainder, which has to differ from both inputs since it is cleared first. No quotient
        /// is produced.
        /// </summary>
        public static void Divide(BigNumber dividend, BigNumber divisor, ref BigNumber remainder)
        {
            if (dividend.WordCount > MaxWords || divisor.WordCount > MaxWords || divisor.WordCount > MaxWords)
            {
                throw new CryptoException2(OverflowMessage);
            }
            if (IsZero(divisor))
            {
                throw new CryptoException2(DivideByZeroMessage);
            }
            int bit;
            BigNumber difference = new BigNumber();
            SetToZero(remainder);
            // Bits come top-down with GetBit's 1-based indexing. Example 13 mod 5, bits 1101:
            // remainder 1, then 3, then 6 - 5 = 1, then 3.
            for (bit = BitLength(dividend); bit >= (((1))); bit--)
            {
                ShiftLeftOne(remainder);
                remainder.Words[(((0)))] |= (uint)GetBit(dividend, bit);
                // Before each step remainder is below divisor, so after doubling and adding a bit
                // it is below twice the divisor and one subtraction is enough.
                if (IsGreaterThan(remainder, divisor))
                {
                    Subtract(remainder, divisor, difference);
                    CopyFrom(ref remainder, difference);
                }
                else if (IsEqualTo(remainder, divisor))
                {
                    SetToZero(remainder);
                }
            }
        }

        /// <summary>
        /// Multiplies the magnitude by one word into result, adding a top word for a nonzero final
        /// carry and trimming zeros; the sign of result is not set.
        /// </summary>
        public static void MultiplyByWord(BigNumber number, uint multiplier, BigNumber result)
        {
            if (number.WordCount > MaxWords)
            {
                throw new CryptoException2(OverflowMessage);
            }
            int index, count = number.WordCount;
            uint[] source = number.Words, target = result.Words;
            long factor = multiplier & WordMask, carry = (((0)));
            for (index = (((0))); index < count; index++)
            {
                long product = (source[index] & WordMask) * factor + carry;
                target[index] = (uint)(product);
                carry = product >> (((32))) & WordMask;
            }
            if (carry != (((0))))
            {
                if (count >= MaxWords)
                {
                    throw new CryptoException2(OverflowMessage);
                }
                target[count] = (uint)(carry);
                result.WordCount = count + (((1)));
            }
            else
            {
                result.WordCount = count;
            }
            for (index = result.WordCount - (((1))); index > (((0))) && target[index] == (((0))); index--) ;

            result.WordCount = index + (((1)));
        }

        /// <summary>
        /// Montgomery exponentiation: result = value^exponent mod modulus for an odd modulus of n
        /// words, with R = 2^(32n). An even modulus returns at once and leaves result untouched,
        /// since the word inverse below needs gcd(modulus, 2^32) = 1.
        /// </summary>
        public static void ModPow(BigNumber value, BigNumber exponent, BigNumber modulus, ref BigNumber result)
        {
            if (value.WordCount > MaxWords || exponent.WordCount > MaxWords || modulus.WordCount > MaxWords)
            {
                throw new CryptoException2(OverflowMessage);
            }
            if (IsZero(modulus))
            {
                throw new CryptoException2(DivideByZeroMessage);
            }
            if (IsEven(modulus))
            {
                return;
            }
            BigNumber[] current = new BigNumber[(((1)))], scratch = new BigNumber[(((1)))];
            BigNumber radix = new BigNumber();
            current[(((0)))] = new BigNumber();
            scratch[(((0)))] = new BigNumber();
            BigNumber montgomeryValue = new BigNumber();
            radix.WordCount = (((2)));
            radix.Words[(((0)))] = (((0)));
            radix.Words[(((1)))] = (((1)));
            // current[0] is a fresh one with count 1, so setting word 0 makes it the lowest
            // modulus word m0; radix holds 2^32 as words [0, 1].
            current[(((0)))].Words[(((0)))] = modulus.Words[(((0)))];
            ExtendedEuclid(current[(((0)))], radix, ref montgomeryValue, ref scratch[(((0)))]);
            // ExtendedEuclid gives the inverse of m0 modulo 2^32 as a positive coefficient;
            // subtracting it from 2^32 in wrapping uint arithmetic gives -m0^-1 mod 2^32, the
            // factor that clears one low word per Montgomery step.
            uint inverse = uint.MaxValue - scratch[(((0)))].Words[(((0)))] + (((1)));
            int index;
            int wordCount = modulus.WordCount;
            // radix is rebuilt as R = 2^(32n): n zero words with a 1 above them.
            radix.WordCount = wordCount + (((1)));
            radix.Words[radix.WordCount - (((1)))] = (((1)));
            for (index = (((0))); index < wordCount; index++)
            {
                radix.Words[index] = (((0)));
            }
            // Zero-fills value's storage up to n words; its value is unchanged.
            for (index = value.WordCount; index < wordCount; index++)
            {
                value.Words[index] = (((0)));
            }
            // Puts the base into Montgomery form: R mod m, times value, reduced mod m gives
            // value*R mod m.
            Divide(radix, modulus, ref current[(((0)))]);
            Multiply(current[(((0)))], value, ref scratch[(((0)))]);
            Divide(scratch[(((0)))], modulus, ref montgomeryValue);
            // MontgomeryMultiply reads exactly n words of each operand, so the Montgomery base is
            // zero-padded and its count fixed at n.
            for (index = montgomeryValue.WordCount; index < wordCount; index++)
            {
                montgomeryValue.Words[index] = (((0)));
            }
            montgomeryValue.WordCount = wordCount;
            CopyFrom(ref current[(((0)))], montgomeryValue);
            // Left-to-right square and multiply. The accumulator starts as the base, covering the
            // top exponent bit, and GetBit's 1-based index makes the loop visit 0-based bits
            // BitLength-2 down to 0. Example exponent 5 (101): bit 1 is 0, giving x^2; bit 0 is 1,
            // giving x^4 then x^5.
            for (index = BitLength(exponent) - (((1))); index >= (((1))); index--)
            {
                // Squares into scratch; a 1 bit then multiplies by the Montgomery base back into
                // current.
                MontgomeryMultiply(current[(((0)))], current[(((0)))], modulus, inverse, wordCount, ref scratch[(((0)))]);
                if (GetBit(exponent, index) == (((1))))
                {
                    MontgomeryMultiply(scratch[(((0)))], montgomeryValue, modulus, inverse, wordCount, ref current[(((0)))]);
                }
                else
                {
                    // A 0 bit needs only the square, so the holders swap and current points at it.
                    SwapFirstElements(current, scratch);
                }
            }
            // Multiplying by a plain 1, padded to n words, divides by R and leaves the ordinary
            // value^exponent mod modulus.
            scratch[(((0)))].WordCount = (((1)));
            scratch[(((0)))].Words[(((0)))] = (((1)));
            for (index = (((1))); index < wordCount; index++)
            {
                scratch[(((0)))].Words[index] = (((0)));
            }
            MontgomeryMultiply(current[(((0)))], scratch[(((0)))], modulus, inverse, wordCount, ref result);
            Normalize(result);
        }

        /// <summary>
        /// Binary extended GCD of two nonzero numbers. Shared factors of two go into a power-of-two
        /// factor; the reduced pair is then halved and subtracted while two coefficient pairs track
        /// it. gcd receives the odd part times that factor, and coefficient receives D, raised by
        /// right until positive.
        /// </summary>
        public static void ExtendedEuclid(BigNumber left, BigNumber right, ref BigNumber gcd, ref BigNumber coefficient)
        {
            if (right.WordCount > MaxWords || left.WordCount > MaxWords)
            {
                throw new CryptoException2(OverflowMessage);
            }
            if (IsZero(right) || IsZero(left))
            {
                throw new CryptoException2(DivideByZeroMessage);
            }
            BigNumber rightCopy = new BigNumber(), leftCopy = new BigNumber(), reducedRight = new BigNumber(), reducedLeft = new BigNumber(), gcdValue = new BigNumber(), coefficientValue = new BigNumber();
            BigNumber[] temp = new BigNumber[(((1)))], coeffA = new BigNumber[(((1)))], coeffB = new BigNumber[(((1)))], coeffC = new BigNumber[(((1)))], coeffD = new BigNumber[(((1)))], gcdHolder = new BigNumber[(((1)))];
            temp[(((0)))] = new BigNumber();
            // coeffA starts at one because a fresh BigNumber holds one; with coeffB = 0, coeffC =
            // 0 and coeffD = 1 this makes A*x + B*y = u and C*x + D*y = v, where x and y are the
            // shifted copies of right and left and u and v the reduced pair.
            coeffA[(((0)))] = new BigNumber();
            coeffB[(((0)))] = new BigNumber();
            coeffC[(((0)))] = new BigNumber();
            coeffD[(((0)))] = coefficientValue;
            CopyFrom(ref rightCopy, right);
            CopyFrom(ref leftCopy, left);
            gcdHolder[(((0)))] = gcdValue;
            gcdHolder[(((0)))].WordCount = (((1)));
            gcdHolder[(((0)))].Words[(((0)))] = (((1)));
            // Removes shared factors of two from both numbers, doubling the gcd factor each time;
            // the copies then stay fixed for the coefficient updates.
            while (IsEven(rightCopy) && IsEven(leftCopy))
            {
                ShiftRightOne(rightCopy);
                ShiftRightOne(leftCopy);
                ShiftLeftOne(gcdHolder[(((0)))]);
            }
            CopyFrom(ref reducedRight, rightCopy);
            CopyFrom(ref reducedLeft, leftCopy);
            SetToZero(coeffB[(((0)))]);
            SetToZero(coeffC[(((0)))]);
            coeffD[(((0)))].WordCount = (((1)));
            coeffD[(((0)))].Words[(((0)))] = (((1)));
            do
            {
                while (IsEven(reducedRight))
                {
                    ShiftRightOne(reducedRight);
                    // When u is halved, A and B are halved too if both are even; otherwise adding
                    // y to A and subtracting x from B keeps A*x + B*y unchanged and makes both
                    // even, so the halving stays exact.
                    if (IsEven(coeffA[(((0)))]) && IsEven(coeffB[(((0)))]))
                    {
                        ShiftRightOne(coeffA[(((0)))]);
                        ShiftRightOne(coeffB[(((0)))]);
                    }
                    else
                    {
                        Add(coeffA[(((0)))], leftCopy, temp[(((0)))]);
                        SwapFirstElements(coeffA, temp);
                        ShiftRightOne(coeffA[(((0)))]);
                        Subtract(coeffB[(((0)))], rightCopy, temp[(((0)))]);
                        SwapFirstElements(coeffB, temp);
                        ShiftRightOne(coeffB[(((0)))]);
                    }
                }

                // Same step for v with the C and D pair.
                while (IsEven(reducedLeft))
                {
                    ShiftRightOne(reducedLeft);
                    if (IsEven(coeffC[(((0)))]) && IsEven(coeffD[(((0)))]))
                    {
                        ShiftRightOne(coeffC[(((0)))]);
                        ShiftRightOne(coeffD[(((0)))]);
                    }
                    else
                    {
                        Add(coeffC[(((0)))], leftCopy, temp[(((0)))]);
                        SwapFirstElements(coeffC, temp);
                        ShiftRightOne(coeffC[(((0)))]);
                        Subtract(coeffD[(((0)))], rightCopy, temp[(((0)))]);
                        SwapFirstElements(coeffD, temp);
                        ShiftRightOne(coeffD[(((0)))]);
                    }
                }

                // The larger of u and v is replaced by their difference and its coefficient pair
                // by the pair difference, keeping both identities; the loop ends when u reaches
                // zero and v holds the odd part of the gcd.
                if (IsGreaterThan(reducedRight, reducedLeft) || IsEqualTo(reducedRight, reducedLeft))
                {
                    Subtract(reducedRight, reducedLeft, reducedRight);
                    Subtract(coeffA[(((0)))], coeffC[(((0)))], temp[(((0)))]);
                    SwapFirstElements(coeffA, temp);
                    Subtract(coeffB[(((0)))], coeffD[(((0)))], temp[(((0)))]);
                    SwapFirstElements(coeffB, temp);
                }
                else
                {
                    Subtract(reducedLeft, reducedRight, reducedLeft);
                    Subtract(coeffC[(((0)))], coeffA[(((0)))], temp[(((0)))]);
                    SwapFirstElements(coeffC, temp);
                    Subtract(coeffD[(((0)))], coeffB[(((0)))], temp[(((0)))]);
                    SwapFirstElements(coeffD, temp);
                }
            } while (!IsZero(reducedRight));

            // gcd is the power-of-two factor times v; after the swap gcdValue is re-pointed at the
            // holder's current object.
            Multiply(gcdHolder[(((0)))], reducedLeft, ref temp[(((0)))]);
            SwapFirstElements(gcdHolder, temp);
            if (gcdHolder[(((0)))] != gcdValue)
            {
                gcdValue = gcdHolder[(((0)))];
            }
            // D may be negative; adding right until it is positive keeps it congruent modulo
            // right, so in ModPow it stays the inverse of m0 modulo 2^32.
            for (; !coeffD[(((0)))].IsPositive;)
            {
                Add(coeffD[(((0)))], right, temp[(((0)))]);
                SwapFirstElements(temp, coeffD);
            }
            if (coefficientValue != coeffD[(((0)))])
            {
                coefficientValue = coeffD[(((0)))];
            }
            // Results are copied into the caller's objects rather than replacing them.
            CopyFrom(ref gcd, gcdValue);
            CopyFrom(ref coefficient, coefficientValue);
        }

        /// <summary>
        /// Word-by-word Montgomery product: result = left * right * R^-1 mod modulus with R =
        /// 2^(32*wordCount), given inverse = -modulus^-1 mod 2^32. Operands are read for exactly
        /// wordCount words, so they need zero padding to that size, and result has to be a separate
        /// object because it is cleared first.
        /// </summary>
        public static void MontgomeryMultiply(BigNumber left, BigNumber right, BigNumber modulus, uint inverse, int wordCount, ref BigNumber result)
        {
            if (left.WordCount > MaxWords || right.WordCount > MaxWords || modulus.WordCount > MaxWords || wordCount >= MaxWords)
            {
                throw new CryptoException2(OverflowMessage);
            }
            if (IsZero(modulus))
            {
                throw new CryptoException2(DivideByZeroMessage);
            }
            // Clears wordCount + 1 words: the running total plus its overflow word.
            for (int index = (((0))); index < wordCount + (((1))); index++)
            {
                result.Words[index] = (((0)));
            }
            uint carryHigh, factor, carryLow, word;
            for (uint wordIndex = (((0))); wordIndex < wordCount; wordIndex++)
            {
                word = left.Words[(int)wordIndex];
                // uint arithmetic wraps modulo 2^32, so factor makes result[0] + word*right[0] +
                // factor*m0 divisible by 2^32; that lowest word is dropped, dividing the total by
                // 2^32 each round.
                factor = (result.Words[(((0)))] + word * right.Words[(((0)))]) * inverse;
                carryHigh = (((0)));
                carryLow = (((0)));
                // The low word of the first column is zero by choice of factor and is not stored;
                // only its carry goes on.
                UInt64 leftProduct = (word & 0xFFFFFFFFUL) * (right.Words[(((0)))] & 0xFFFFFFFFUL), modulusProduct = (factor & 0xFFFFFFFFUL) * (modulus.Words[(((0)))] & 0xFFFFFFFFUL), sum = (leftProduct & 0xFFFFFFFFUL) + (modulusProduct & 0xFFFFFFFFUL) + (result.Words[(((0)))] & 0xFFFFFFFFUL) + (carryLow & 0xFFFFFFFFUL);
                // The carry gathers the high halves of two products plus earlier carries and can
                // pass 32 bits, so it is kept as carryLow and carryHigh.
                sum = (sum >> (((32)))) + (leftProduct >> (((32)))) + (modulusProduct >> (((32)))) + (carryHigh & 0xFFFFFFFFUL);
                carryLow = (uint)(sum);
                carryHigh = (uint)(sum >> (((32))));
                for (int index = (((1))); index < wordCount; index++)
                {
                    leftProduct = (word & 0xFFFFFFFFUL) * (right.Words[index] & 0xFFFFFFFFUL); modulusProduct = (factor & 0xFFFFFFFFUL) * (modulus.Words[index] & 0xFFFFFFFFUL);
                    sum = (leftProduct & 0xFFFFFFFFUL) + (modulusProduct & 0xFFFFFFFFUL) + (result.Words[index] & 0xFFFFFFFFUL) + (carryLow & 0xFFFFFFFFUL);
                    // Each column is stored one word lower than its source, doing the division by
                    // 2^32 as it goes.
                    result.Words[index - (((1)))] = (uint)(sum);
                    sum = (sum >> (((32)))) + (leftProduct >> (((32)))) + (modulusProduct >> (((32)))) + (carryHigh & 0xFFFFFFFFUL);
                    carryLow = (uint)(sum);
                    carryHigh = (uint)(sum >> (((32))));
                }
                // The old top word plus the carry fill the top two words of the shifted total.
                sum = (result.Words[wordCount] & 0xFFFFFFFFUL) + (carryLow & 0xFFFFFFFFUL);
                result.Words[wordCount - (((1)))] = (uint)(sum);
                sum = (sum >> (((32)))) + (carryHigh & 0xFFFFFFFFUL);
                result.Words[wordCount] = (uint)(sum);
            }
            result.WordCount = wordCount + (((1)));
            Normalize(result);
            // One conditional subtraction is the whole final reduction here.
            if (IsGreaterThan(result, modulus))
            {
                Subtract(result, modulus, result);
            }
            // The count is forced back to wordCount so the result can serve as a padded operand in
            // the next call.
            result.WordCount = wordCount;
        }

        /// <summary>
        /// Mask for the low 32 bits when words are widened to long.
        /// </summary>
        public static long WordMask = 0xffffffff;
        /// <summary>
        /// MaxWords caps each number at 768 words, 24576 bits; static fields initialize in textual
        /// order, so it is set before Zero and One allocate their arrays.
        /// </summary>
        public static short MaxWords = (((768))); public static string OverflowMessage = "Number too large", DivideByZeroMessage = "Division by zero";
        /// <summary>
        /// Shared zero whose words SetToZero, SetToOne and Randomize copy from; changing it would
        /// corrupt those methods.
        /// </summary>
        public static BigNumber Zero = new BigNumber((uint)(((0))));
        /// <summary>
        /// Shared one added by Increment.
        /// </summary>
        public static BigNumber One = new BigNumber((uint)(((1))));
    }

    /// <summary>
    /// Base for transforms that take a byte array and a length and return a byte array.
    /// </summary>
    abstract class ByteTransform
    {
        public abstract byte[] Transform(byte[] data, int length);
    }
}
