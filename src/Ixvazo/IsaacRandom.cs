/*
 * Generates 32-bit pseudo-random integers from a 256-word internal memory. Initialize scrambles
 * eight mixing words and, when seeded, folds the seed into memory over two passes, and Generate
 * refills all 256 results while rewriting memory. NextValue hands results out from the last index
 * down to the first and calls Generate when the batch is used up. AddSeed XORs extra words into
 * memory and refills at once. No outside entropy is drawn, so instances built with the same seed,
 * or with the parameterless constructor, produce the same sequence.
 */
using System;

namespace Ixvazo
{
    internal class IsaacRandom
    {
        protected const int ShiftBits = 8;
        protected const int StateSize = 256;
        /// <summary>
        /// Number of results not yet handed out from the current batch; NextValue reads
        /// results[remaining] after decrementing it.
        /// </summary>
        private int remaining;
        /// <summary>
        /// Output batch, which also serves as the seed input for Initialize(true).
        /// </summary>
        private int[] results;
        /// <summary>
        /// Internal state, rewritten by Generate and indexed by bits of its own words.
        /// </summary>
        private int[] memory;
        /// <summary>
        /// Running value reshaped by shifts and memory words at every Generate step.
        /// </summary>
        private int accumulator;
        /// <summary>
        /// Most recent output, fed into the next memory word; each Generate call also adds counter
        /// to it first.
        /// </summary>
        private int lastResult;
        /// <summary>
        /// Incremented once per Generate call.
        /// </summary>
        private int counter;
        public IsaacRandom()
        {
            memory = new int[256];
            results = new int[256];
            Initialize(false);
        }

        /// <summary>
        /// Seed words beyond 256 are ignored, and a shorter seed leaves the rest of results at zero
        /// before mixing.
        /// </summary>
        public IsaacRandom(int[] a)
        {
            memory = new int[256];
            results = new int[256];
            Array.Copy(a, 0, results, 0, ((results.Length < a.Length) ? results.Length : a.Length));
            Initialize(true);
        }
        /// <summary>
        /// After construction remaining is 256, so the first call returns results[255] and the
        /// 256th returns results[0]; the next call finds 0, regenerates and returns results[255] of
        /// the new batch.
        /// </summary>
        public int NextValue()
        {
            if (remaining-- == 0) {
                Generate();
                remaining = 255;
            }
            return results[remaining];
        }

        /// <summary>
        /// Seed word i goes to memory[i % 256], so a 300-word seed XORs words 256 to 299 a second
        /// time into slots 0 to 43.
        /// </summary>
        public void AddSeed(int[] a)
        {
            for (int i = 0; i < a.Length; i++) {
                memory[i % 256] ^= a[i];
            }
            Generate();
            remaining = 255;
        }
        private void Initialize(bool a)
        {
            // All eight mixing words start from this same constant.
            int mixH = -1640531527;
            int mixG = mixH;
            int mixF = mixH;
            int mixE = mixH;
            int mixD = mixH;
            int mixC = mixH;
            int mixB = mixH;
            int mixA = mixH;
            int index = 0;
            // Four rounds of shift-and-add mixing scramble the equal starting words before any
            // seed or memory is touched.
            while (index < 4) {
                mixA ^= mixB << 11;
                mixD += mixA;
                mixB += mixC;
                mixB ^= mixC >> 2;
                mixE += mixB;
                mixC += mixD;
                mixC ^= mixD << 8;
                mixF += mixC;
                mixD += mixE;
                mixD ^= mixE >> 16;
                mixG += mixD;
                mixE += mixF;
                mixE ^= mixF << 10;
                mixH += mixE;
                mixF += mixG;
                mixF ^= mixG >> 4;
                mixA += mixF;
                mixG += mixH;
                mixG ^= mixH << 8;
                mixB += mixG;
                mixH += mixA;
                mixH ^= mixA >> 9;
                mixC += mixH;
                mixA += mixB;
                index++;
            }
            // Seeded case: the first pass adds the seed words eight at a time into the mixers and
            // stores them in memory, and the second pass repeats over memory, so every memory word
            // depends on the whole seed.
            if (a) {
                index = 0;
                while (index < 256) {
                    mixA += results[index];
                    mixB += results[index + 1];
                    mixC += results[index + 2];
                    mixD += results[index + 3];
                    mixE += results[index + 4];
                    mixF += results[index + 5];
                    mixG += results[index + 6];
                    mixH += results[index + 7];
                    mixA ^= mixB << 11;
                    mixD += mixA;
                    mixB += mixC;
                    mixB ^= mixC >> 2;
                    mixE += mixB;
                    mixC += mixD;
                    mixC ^= mixD << 8;
                    mixF += mixC;
                    mixD += mixE;
                    mixD ^= mixE >> 16;
                    mixG += mixD;
                    mixE += mixF;
                    mixE ^= mixF << 10;
                    mixH += mixE;
                    mixF += mixG;
                    mixF ^= mixG >> 4;
                    mixA += mixF;
                    mixG += mixH;
                    mixG ^= mixH << 8;
                    mixB += mixG;
                    mixH += mixA;
                    mixH ^= mixA >> 9;
                    mixC += mixH;
                    mixA += mixB;
                    memory[index] = mixA;
                    memory[index + 1] = mixB;
                    memory[index + 2] = mixC;
                    memory[index + 3] = mixD;
                    memory[index + 4] = mixE;
                    memory[index + 5] = mixF;
                    memory[index + 6] = mixG;
                    memory[index + 7] = mixH;
                    index += 8;
                }
                index = 0;
                while (index < 256) {
                    mixA += memory[index];
                    mixB += memory[index + 1];
                    mixC += memory[index + 2];
                    mixD += memory[index + 3];
                    mixE += memory[index + 4];
                    mixF += memory[index + 5];
                    mixG += memory[index + 6];
                    mixH += memory[index + 7];
                    mixA ^= mixB << 11;
                    mixD += mixA;
                    mixB += mixC;
                    mixB ^= mixC >> 2;
                    mixE += mixB;
                    mixC += mixD;
                    mixC ^= mixD << 8;
                    mixF += mixC;
                    mixD += mixE;
                    mixD ^= mixE >> 16;
                    mixG += mixD;
                    mixE += mixF;
                    mixE ^= mixF << 10;
                    mixH += mixE;
                    mixF += mixG;
                    mixF ^= mixG >> 4;
                    mixA += mixF;
                    mixG += mixH;
                    mixG ^= mixH << 8;
                    mixB += mixG;
                    mixH += mixA;
                    mixH ^= mixA >> 9;
                    mixC += mixH;
                    mixA += mixB;
                    memory[index] = mixA;
                    memory[index + 1] = mixB;
                    memory[index + 2] = mixC;
                    memory[index + 3] = mixD;
                    memory[index + 4] = mixE;
                    memory[index + 5] = mixF;
                    memory[index + 6] = mixG;
                    memory[index + 7] = mixH;
                    index += 8;
                }
            } else {
                // Unseeded case: memory comes from the mixers alone, so it is the same for every
                // instance.
                index = 0;
                while (index < 256) {
                    mixA ^= mixB << 11;
                    mixD += mixA;
                    mixB += mixC;
                    mixB ^= mixC >> 2;
                    mixE += mixB;
                    mixC += mixD;
                    mixC ^= mixD << 8;
                    mixF += mixC;
                    mixD += mixE;
                    mixD ^= mixE >> 16;
                    mixG += mixD;
                    mixE += mixF;
                    mixE ^= mixF << 10;
                    mixH += mixE;
                    mixF += mixG;
                    mixF ^= mixG >> 4;
                    mixA += mixF;
                    mixG += mixH;
                    mixG ^= mixH << 8;
                    mixB += mixG;
                    mixH += mixA;
                    mixH ^= mixA >> 9;
                    mixC += mixH;
                    mixA += mixB;
                    memory[index] = mixA;
                    memory[index + 1] = mixB;
                    memory[index + 2] = mixC;
                    memory[index + 3] = mixD;
                    memory[index + 4] = mixE;
                    memory[index + 5] = mixF;
                    memory[index + 6] = mixG;
                    memory[index + 7] = mixH;
                    index += 8;
                }
            }
            // A first batch is produced immediately, and remaining = 256 makes NextValue start at
            // its last entry.
            Generate();
            remaining = 256;
        }

        /// <summary>
        /// Each of the 256 steps updates accumulator by a shift XOR (left 13, right 6, left 2,
        /// right 16 in turn) plus the word half the array away. It sets memory[i] to an indirectly
        /// chosen memory word plus accumulator plus lastResult, and outputs another indirect word
        /// plus the old memory[i]. The first loop covers indices 0 to 127, pairing them with 128 to
        /// 255.
        /// </summary>
        private void Generate()
        {
            counter++;
            lastResult += counter;
            int num1 = 0;
            int index1 = 128;
            while (num1 < 128) {
                int num2 = memory[num1];
                accumulator ^= accumulator << 13;
                accumulator += memory[index1];
                ++index1;
                // (x & 1020) >> 2 takes bits 2 to 9 of x as an index from 0 to 255, e.g. 0x1234
                // gives 141.
                int num3 = memory[(num2 & 1020) >> 2] + accumulator + lastResult;
                memory[num1] = num3;
                // The output index uses bits 10 to 17 of the new word, through the shift by 8
                // before the same mask.
                lastResult = memory[((num3 >> 8) & 1020) >> 2] + num2;
                results[num1] = lastResult;
                int num4 = num1 + 1;
                int num5 = memory[num4];
                // Right shifts go through uint so the sign bit is not copied in.
                accumulator ^= (int)((uint)accumulator >> 6);
                accumulator += memory[index1];
                ++index1;
                int num6 = memory[(num5 & 1020) >> 2] + accumulator + lastResult;
                memory[num4] = num6;
                lastResult = memory[((num6 >> 8) & 1020) >> 2] + num5;
                results[num4] = lastResult;
                int num7 = num4 + 1;
                int num8 = memory[num7];
                accumulator ^= accumulator << 2;
                accumulator += memory[index1];
                ++index1;
                int num9 = memory[(num8 & 1020) >> 2] + accumulator + lastResult;
                memory[num7] = num9;
                lastResult = memory[((num9 >> 8) & 1020) >> 2] + num8;
                results[num7] = lastResult;
                int index2 = num7 + 1;
                int num10 = memory[index2];
                accumulator ^= (int)((uint)accumulator >> 16);
                accumulator += memory[index1];
                ++index1;
                int num11 = memory[(num10 & 1020) >> 2] + accumulator + lastResult;
                memory[index2] = num11;
                lastResult = memory[((num11 >> 8) & 1020) >> 2] + num10;
                results[index2] = lastResult;
                num1 = index2 + 1;
            }
            // Second half: num1 continues from 128 while index runs over the first half, so
            // indices 128 to 255 pair with 0 to 127.
            int index = 0;
            while (index < 128) {
                int num2 = memory[num1];
                accumulator ^= accumulator << 13;
                accumulator += memory[index];
                ++index;
                int num3 = memory[(num2 & 1020) >> 2] + accumulator + lastResult;
                memory[num1] = num3;
                lastResult = memory[((num3 >> 8) & 1020) >> 2] + num2;
                results[num1] = lastResult;
                int num4 = num1 + 1;
                int num5 = memory[num4];
                accumulator ^= (int)((uint)accumulator >> 6);
                accumulator += memory[index];
                ++index;
                int num6 = memory[(num5 & 1020) >> 2] + accumulator + lastResult;
                memory[num4] = num6;
                lastResult = memory[((num6 >> 8) & 1020) >> 2] + num5;
                results[num4] = lastResult;
                int num7 = num4 + 1;
                int num8 = memory[num7];
                accumulator ^= accumulator << 2;
                accumulator += memory[index];
                ++index;
                int num9 = memory[(num8 & 1020) >> 2] + accumulator + lastResult;
                memory[num7] = num9;
                lastResult = memory[((num9 >> 8) & 1020) >> 2] + num8;
                results[num7] = lastResult;
                int num10 = num7 + 1;
                int num11 = memory[num10];
                accumulator ^= (int)((uint)accumulator >> 16);
                accumulator += memory[index];
                ++index;
                int num12 = memory[(num11 & 1020) >> 2] + accumulator + lastResult;
                memory[num10] = num12;
                lastResult = memory[((num12 >> 8) & 1020) >> 2] + num11;
                results[num10] = lastResult;
                num1 = num10 + 1;
            }
        }
    }
}
