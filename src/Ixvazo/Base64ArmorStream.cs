/*
 * Turns bytes read from a wrapped ByteStream2 into Base64 text, served a byte at a time. When the
 * output buffer is used up, ReadByte calls FillBuffer. FillBuffer reads a chunk from the source,
 * encodes each whole 3-byte group as four characters and carries the 0 to 2 leftover bytes in
 * remainder to the next fill. A CR LF pair follows every 76 characters, counted across fills by
 * lineLength.
 */
namespace Ixvazo
{
    internal sealed class Base64ArmorStream : ByteStream2
    {
        /// <summary>
        /// Standard Base64 digits, indexed by a 6-bit value.
        /// </summary>
        private static char[] alphabet;
        /// <summary>
        /// 0x50000 bytes covers one full fill: 196608 input bytes make at most 65536 groups, which
        /// is 262144 characters plus two break bytes per 76 characters.
        /// </summary>
        private byte[] output = new byte[0x50000];
        private int readPos;
        private int outputLength;
        /// <summary>
        /// Leftover bytes from the last fill that did not make a whole group; they are copied ahead
        /// of the next source read.
        /// </summary>
        private byte[] remainder = new byte[0x00];
        /// <summary>
        /// Kept between fills so that breaks fall every 76 characters of the whole output, not of
        /// each chunk.
        /// </summary>
        private int lineLength;
        private ByteStream2 source;

        static Base64ArmorStream()
        {
            alphabet = new char[0x40];
            int index = 0x00;
            alphabet[index++] = 'A';
            alphabet[index++] = 'B';
            alphabet[index++] = 'C';
            alphabet[index++] = 'D';
            alphabet[index++] = 'E';
            alphabet[index++] = 'F';
            alphabet[index++] = 'G';
            alphabet[index++] = 'H';
            alphabet[index++] = 'I';
            alphabet[index++] = 'J';
            alphabet[index++] = 'K';
            alphabet[index++] = 'L';
            alphabet[index++] = 'M';
            alphabet[index++] = 'N';
            alphabet[index++] = 'O';
            alphabet[index++] = 'P';
            alphabet[index++] = 'Q';
            alphabet[index++] = 'R';
            alphabet[index++] = 'S';
            alphabet[index++] = 'T';
            alphabet[index++] = 'U';
            alphabet[index++] = 'V';
            alphabet[index++] = 'W';
            alphabet[index++] = 'X';
            alphabet[index++] = 'Y';
            alphabet[index++] = 'Z';
            alphabet[index++] = 'a';
            alphabet[index++] = 'b';
            alphabet[index++] = 'c';
            alphabet[index++] = 'd';
            alphabet[index++] = 'e';
            alphabet[index++] = 'f';
            alphabet[index++] = 'g';
            alphabet[index++] = 'h';
            alphabet[index++] = 'i';
            alphabet[index++] = 'j';
            alphabet[index++] = 'k';
            alphabet[index++] = 'l';
            alphabet[index++] = 'm';
            alphabet[index++] = 'n';
            alphabet[index++] = 'o';
            alphabet[index++] = 'p';
            alphabet[index++] = 'q';
            alphabet[index++] = 'r';
            alphabet[index++] = 's';
            alphabet[index++] = 't';
            alphabet[index++] = 'u';
            alphabet[index++] = 'v';
            alphabet[index++] = 'w';
            alphabet[index++] = 'x';
            alphabet[index++] = 'y';
            alphabet[index++] = 'z';
            alphabet[index++] = '0';
            alphabet[index++] = '1';
            alphabet[index++] = '2';
            alphabet[index++] = '3';
            alphabet[index++] = '4';
            alphabet[index++] = '5';
            alphabet[index++] = '6';
            alphabet[index++] = '7';
            alphabet[index++] = '8';
            alphabet[index++] = '9';
            alphabet[index++] = '+';
            alphabet[index++] = '/';
        }

        public Base64ArmorStream(ByteStream2 inner)
        {
            source = inner;
        }

        /// <summary>
        /// One byte is read before count is checked, so -1 means the stream had already ended, and
        /// a count of 0 still stores one byte. An IOException after the first byte stops the loop,
        /// and the bytes read so far are returned.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int value = ReadByte();
            if (value == -0x01) return -0x01;
            buffer[offset] = (byte)value;
            int read = 0x01;
            try
            {
                for (; read < count; read++)
                {
                    value = ReadByte();
                    if (value == -0x01) break;
                    buffer[offset + read] = (byte)value;
                }
            }
            catch (System.IO.IOException)
            {
            }
            return read;
        }

        public override int Read(byte[] buffer)
        {
            return ReadBytes(buffer, 0x00, buffer.Length);
        }

        /// <summary>
        /// -1 comes only when a refill encoded nothing, which means the source gave no bytes and no
        /// remainder was pending.
        /// </summary>
        public override int ReadByte()
        {
            if (readPos >= outputLength)
            {
                FillBuffer();
                if (outputLength == 0x00)
                    return -0x01;
            }
            return output[readPos++];
        }

        public override void Flush()
        {
            source.Flush();
        }

        private void FillBuffer()
        {
            // 196608 is a multiple of 3, and the read is limited to the space after the carried
            // remainder, so total never exceeds the input size.
            byte[] input = new byte[0x8000 * 0x06];
            SystemUtils.CopyElements(remainder, 0x00, input, 0x00, remainder.Length);
            int read = source.ReadBytes(input, remainder.Length, input.Length - remainder.Length);
            int total = (read < 0x00 ? 0x00 : read) + remainder.Length;
            readPos = 0x00;
            outputLength = 0x00;
            int triples = total / 0x03;
            // For example, a total of 10 gives 3 groups and a 1-byte remainder copied from
            // input[9].
            remainder = new byte[total % 0x03];
            SystemUtils.CopyElements(input, total - remainder.Length, remainder, 0x00, remainder.Length);
            for (int i = 0x00; i < triples; i++)
            {
                int k = i * 0x03;
                // For 0x4D 0x61 0x6E, the four 6-bit indexes are 19, 22, 5 and 46, which gives
                // 'TWFu'.
                output[outputLength++] = (byte)alphabet[(input[k + 0x00] >> 0x02) & 0x3F];
                output[outputLength++] = (byte)alphabet[((input[k + 0x00] << 0x04) & 0x30) + ((input[k + 0x01] >> 0x04) & 0x0F)];
                output[outputLength++] = (byte)alphabet[((input[k + 0x01] << 0x02) & 0x3C) + ((input[k + 0x02] >> 0x06) & 0x03)];
                output[outputLength++] = (byte)alphabet[input[k + 0x02] & 0x3F];
                lineLength += 0x04;
                // Each group adds 4, so the count reaches exactly 76 after 19 groups.
                if (lineLength == 0x4C)
                {
                    output[outputLength++] = SecurityProvider.CarriageReturnBytes[0x00];
                    output[outputLength++] = SecurityProvider.LineFeedBytes[0x00];
                    lineLength = 0x00;
                }
            }
            // Padding happens only when the whole fill has fewer than three bytes; a remainder
            // from a larger fill waits for the next read.
            if (total < 0x03 && remainder.Length != 0x00)
            {
                if (remainder.Length == 0x01)
                {
                    output[outputLength++] = (byte)alphabet[(remainder[0x00] >> 0x02) & 0x3F];
                    output[outputLength++] = (byte)alphabet[(remainder[0x00] << 0x04) & 0x30];
                    // 0x3D is ASCII '='. One leftover byte gives two characters and two pads, and
                    // two leftover bytes give three characters and one pad.
                    output[outputLength++] = 0x3D;
                    output[outputLength++] = 0x3D;
                }
                else if (remainder.Length == 0x02)
                {
                    output[outputLength++] = (byte)alphabet[(remainder[0x00] >> 0x02) & 0x3F];
                    output[outputLength++] = (byte)alphabet[((remainder[0x00] << 0x04) & 0x30) + ((remainder[0x01] >> 0x04) & 0x0F)];
                    output[outputLength++] = (byte)alphabet[(remainder[0x01] << 0x02) & 0x3C];
                    output[outputLength++] = 0x3D;
                }
                // Emptied so the padded group is not encoded again.
                remainder = new byte[0x00];
                lineLength += 0x04;
                if (lineLength == 0x4C)
                {
                    output[outputLength++] = SecurityProvider.CarriageReturnBytes[0x00];
                    output[outputLength++] = SecurityProvider.LineFeedBytes[0x00];
                    lineLength = 0x00;
                }
            }
        }
    }
}
