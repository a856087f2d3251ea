/*
 * Decodes Base64 text one chunk at a time. A static table is built once and maps each 7-bit input
 * byte to one of three things: a six-bit value, -1 for a byte to skip, or 99 for a marker that
 * ends a group early. Decode gathers four usable values at a time and turns each full group into
 * one to three output bytes. The group buffer and its count live on the instance, so a group split
 * across two Decode calls is completed by the second call. One instance must therefore serve one
 * encoded stream, fed in order.
 */
namespace Ixvazo
{
    /// <summary>
    /// Each instance keeps its own partial group, so it can decode exactly one stream.
    /// </summary>
    internal sealed class Base64Decoder {
        /// <summary>
        /// Up to four six-bit values of the group being assembled, filled from index 0 in input
        /// order.
        /// </summary>
        private sbyte[] quad;
        /// <summary>
        /// Number of values held in quad, from 0 to 4. It is reset to 0 after each group is emitted
        /// and is otherwise kept between calls.
        /// </summary>
        private int quadCount;
        /// <summary>
        /// Indexed by the raw input byte. It has only 128 entries, so Decode checks the bound
        /// before every lookup. Entries holding 0 to 63 are data, -1 means skip, and 99 shortens
        /// the final group.
        /// </summary>
        private static sbyte[] DecodeTable;
        /// <summary>
        /// Cached table length, used as the exclusive upper bound for input byte values.
        /// </summary>
        private static int TableLength;
        /// <summary>
        /// Runs once, before the first use of the class. Entries are written in ascending order, so
        /// each entry's position is the input byte value it serves.
        /// </summary>
        static Base64Decoder() {
            DecodeTable = new sbyte[128];
            TableLength = DecodeTable.Length;

            int index = 0;
            // Entries set to -1 make Decode drop that input byte without counting it toward the
            // current group.
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = 62;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = 63;
            DecodeTable[index++] = 52;
            DecodeTable[index++] = 53;
            DecodeTable[index++] = 54;
            DecodeTable[index++] = 55;
            DecodeTable[index++] = 56;
            DecodeTable[index++] = 57;
            DecodeTable[index++] = 58;
            DecodeTable[index++] = 59;
            DecodeTable[index++] = 60;
            DecodeTable[index++] = 61;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            // The value 99 is the only non-data marker Decode reacts to. When it fills the last
            // one or two slots of a group, fewer bytes are produced.
            DecodeTable[index++] = 99;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = 0;
            DecodeTable[index++] = 1;
            DecodeTable[index++] = 2;
            DecodeTable[index++] = 3;
            DecodeTable[index++] = 4;
            DecodeTable[index++] = 5;
            DecodeTable[index++] = 6;
            DecodeTable[index++] = 7;
            DecodeTable[index++] = 8;
            DecodeTable[index++] = 9;
            DecodeTable[index++] = 10;
            DecodeTable[index++] = 11;
            DecodeTable[index++] = 12;
            DecodeTable[index++] = 13;
            DecodeTable[index++] = 14;
            DecodeTable[index++] = 15;
            DecodeTable[index++] = 16;
            DecodeTable[index++] = 17;
            DecodeTable[index++] = 18;
            DecodeTable[index++] = 19;
            DecodeTable[index++] = 20;
            DecodeTable[index++] = 21;
            DecodeTable[index++] = 22;
            DecodeTable[index++] = 23;
            DecodeTable[index++] = 24;
            DecodeTable[index++] = 25;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = -1;
            DecodeTable[index++] = 26;
            DecodeTable[index++] = 27;
            DecodeTable[index++] = 28;
            DecodeTable[index++] = 29;
            DecodeTable[index++] = 30;
            DecodeTable[index++] = 31;
            DecodeTable[index++] = 32;
            DecodeTable[index++] = 33;
            DecodeTable[index++] = 34;
            DecodeTable[index++] = 35;
            DecodeTable[index++] = 36;
            DecodeTable[index++] = 37;
            DecodeTable[index++] = 38;
            DecodeTable[index++] = 39;
            DecodeTable[index++] = 40;
            DecodeTable[index++] = 41;
            DecodeTable[index++] = 42;
            DecodeTable[index++] = 43;
            DecodeTable[index++] = 44;
            DecodeTable[index++] = 45;
            DecodeTable[index++] = 46;
            DecodeTable[index++] = 47;
            DecodeTable[index++] = 48;
            DecodeTable[index++] = 49;
            DecodeTable[index++] = 50;
            DecodeTable[index++] = 51;
        }
        /// <summary>
        /// Allocates the four-slot group buffer; quadCount starts at 0 by default.
        /// </summary>
        public Base64Decoder() {
            quad = new sbyte[4];
        }
        /// <summary>
        /// Decodes count bytes starting at offset and returns only the bytes of groups completed
        /// during this call. Leftover values stay in quad for the next call. An empty range returns
        /// an empty array.
        /// </summary>
        public byte[] Decode(byte[] data, int offset, int count) {
            // Exclusive end of the input range.
            int end = count + offset;
            ByteBuffer2 result = new ByteBuffer2();

            for (int position = offset; position < end; ) {
                // Collects values until four are held, skipping ignored bytes. Running out of
                // input returns what has been decoded so far and keeps the partial group.
                while (quadCount < 4) {
                    if (position >= end) {
                        return result.ToByteArray();
                    }

                    // The bound check comes first so that bytes of 128 and above never index past
                    // the table. Because byte is unsigned, a negative index cannot occur.
                    if (data[position] < TableLength && DecodeTable[data[position]] >= 0) {
                        quad[quadCount++] = DecodeTable[data[position]];
                    }

                    position++;
                }
                if (quadCount < 4) {
                    return result.ToByteArray();
                }

                // Picks how many bytes the group yields. A 99 in both slot 2 and slot 3 gives one
                // byte, a 99 only in slot 3 gives two, and anything else gives three.
                switch ((quad[3] == 99 ? (quad[2] == 99 ? 1 : 2) : 3)) {
                    case 1:
                        result.Append((byte) (((quad[0] << 2) | (quad[1] >> 4)) & 255));
                        break;
                    case 2:
                        result.Append((byte) (((quad[0] << 2) | (quad[1] >> 4)) & 255));
                        result.Append((byte) (((quad[1] << 4) | (quad[2] >> 2)) & 255));
                        break;
                    case 3:
                        // Four values hold 24 bits, which are rebuilt here as three bytes; the
                        // mask keeps the low eight bits of each shifted sum. Example: values 19,
                        // 22, 5, 46 give 76|1=77, then 352|1=353 masked to 97, then 320|46=366
                        // masked to 110.
                        result.Append((byte) (((quad[0] << 2) | (quad[1] >> 4)) & 255));
                        result.Append((byte) (((quad[1] << 4) | (quad[2] >> 2)) & 255));
                        result.Append((byte) (((quad[2] << 6) | quad[3]) & 255));
                        break;
                }
                // Required: position only advances inside the inner loop, so without this reset
                // the outer loop would emit the same group forever.
                quadCount = 0;
            }
            // Reached when the input ends exactly after a completed group.
            return result.ToByteArray();
        }
    }
}
