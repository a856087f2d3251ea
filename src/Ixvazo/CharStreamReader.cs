/*
 * Reads a string as a byte source, one UTF-16 character per byte; a null string reads as empty.
 */
using System;

namespace Ixvazo
{
    internal sealed class CharStreamReader
    {
        private char[] chars;
        private int position;

        public CharStreamReader(string text)
        {
            chars = text != null ? text.ToCharArray() : new char[0];
        }

        public int GetLength()
        {
            return chars.Length;
        }

        /// <summary>
        /// Clamps count to what remains and returns -1 once the end has been reached.
        /// </summary>
        private int ReadChars(char[] target, int offset, int count)
        {
            if (position >= chars.Length)
            {
                return -1;
            }
            if (position + count > chars.Length)
            {
                count = chars.Length - position;
            }
            Array.Copy(chars, position, target, offset, count);
            position += count;
            return count;
        }

        /// <summary>
        /// Each character is cut to its low byte, so U+0141 becomes 0x41; returns -1 at the end.
        /// </summary>
        public int Read(byte[] target, int offset, int count)
        {
            char[] buffer = new char[count];
            count = ReadChars(buffer, 0, count);
            if (count == -1)
            {
                return -1;
            }
            for (int i = 0; i < count; i++)
            {
                target[offset + i] = (byte)buffer[i];
            }
            return count;
        }

        public int ReadByte()
        {
            if (position < chars.Length)
            {
                // Masks to the low byte, matching Read, and returns -1 at the end.
                return chars[position++] & 0xFF;
            }
            return -1;
        }
    }
}
