using System;
using System.Text;

namespace Ixvazo
{
    /// <summary>
    /// Growable byte buffer. Ranges given as two ints are (start, end), end exclusive, unless a
    /// member says otherwise. Text is converted with the platform default encoding.
    /// </summary>
    internal class ByteBuffer2
    {
        private byte[] buffer;
        private int length;

        internal ByteBuffer2(): this(64)
        { }

        internal ByteBuffer2(int capacity)
        {
            buffer = new byte[capacity > 0 ? capacity : 16];
        }

        internal ByteBuffer2(byte[] data): this(data, 0, data == null ? 0 : data.Length)
        { }

        /// <summary>
        /// Copies count bytes of data from offset.
        /// </summary>
        internal ByteBuffer2(byte[] data, int offset, int count): this(count)
        {
            WriteRange(data, offset, count);
        }

        private Encoding charset;

        private Encoding TextEncoding
        {
            get { return charset != null ? charset : Encoding.GetEncoding(0); }
        }

        /// <summary>
        /// Sets the charset used by the text members from here on. A blank or unknown name selects
        /// the platform default encoding.
        /// </summary>
        internal void SetCharset(string charsetName)
        {
            charset = null;
            if (charsetName == null || charsetName.Length == 0)
            {
                return;
            }
            try
            {
                charset = Encoding.GetEncoding(charsetName);
            }
            catch (ArgumentException)
            {
            }
        }

        private void EnsureCapacity(int needed)
        {
            if (needed <= buffer.Length)
            {
                return;
            }
            int size = buffer.Length * 2;
            if (size < needed)
            {
                size = needed;
            }
            byte[] grown = new byte[size];
            Buffer.BlockCopy(buffer, 0, grown, 0, length);
            buffer = grown;
        }

        // Length

        internal int a()
        {
            return length;
        }

        internal int GetLength()
        {
            return length;
        }

        internal int Size()
        {
            return length;
        }

        internal int GetSize()
        {
            return length;
        }

        // Clearing

        internal void ClearContent()
        {
            length = 0;
        }

        internal void Clear()
        {
            ClearContent();
        }

        // Contents

        /// <summary>
        /// Returns a copy of the contents.
        /// </summary>
        internal byte[] CopyContents()
        {
            byte[] result = new byte[length];
            Buffer.BlockCopy(buffer, 0, result, 0, length);
            return result;
        }

        internal byte[] ToArray()
        {
            return ToByteArray();
        }

        internal byte[] ToByteArray()
        {
            return CopyContents();
        }

        /// <summary>
        /// The backing array itself; only the first a() bytes are contents.
        /// </summary>
        internal byte[] Y()
        {
            return buffer;
        }

        internal byte[] GetBuffer()
        {
            return buffer;
        }

        internal string GetText()
        {
            return TextEncoding.GetString(buffer, 0, length);
        }

        internal string ToText()
        {
            return GetText();
        }

        internal string w()
        {
            return ToText();
        }

        internal string GetText(int start, int end) { return TextEncoding.GetString(buffer, start, end - start); }

        /// <summary>
        /// Replaces the contents with a copy of data.
        /// </summary>
        internal ByteBuffer2 SetContent(byte[] data)
        {
            Clear();
            return Append(data);
        }

        internal ByteBuffer2 Load(byte[] data)
        {
            return SetContent(data);
        }

        // Appending

        internal ByteBuffer2 AddBytes(byte[] data)
        {
            if (data == null)
            {
                return this;
            }
            return WriteRange(data, 0, data.Length);
        }

        internal ByteBuffer2 Append(byte[] data)
        {
            return AddBytes(data);
        }

        internal ByteBuffer2 Write(byte[] data)
        {
            return Append(data);
        }

        internal ByteBuffer2 C(byte[] data)
        {
            return Append(data);
        }

        internal ByteBuffer2 AppendBytes(byte[] data)
        {
            return Append(data);
        }

        internal ByteBuffer2 AppendTerminator(byte[] data)
        {
            return Append(data);
        }

        /// <summary>
        /// Appends data[start..end).
        /// </summary>
        internal ByteBuffer2 AppendBetween(byte[] data, int start, int end)
        {
            return WriteRange(data, start, end - start);
        }

        internal ByteBuffer2 Append(byte[] data, int start, int end)
        {
            return AppendBetween(data, start, end);
        }

        internal ByteBuffer2 Write(byte[] data, int start, int end)
        {
            return Append(data, start, end);
        }

        /// <summary>
        /// Appends count bytes of data from offset.
        /// </summary>
        internal ByteBuffer2 H(byte[] data, int offset, int count)
        {
            return WriteRange(data, offset, count);
        }

        internal ByteBuffer2 WriteRange(byte[] data, int offset, int count)
        {
            return AppendRange(data, offset, count);
        }

        /// <summary>
        /// Appends count bytes of data from offset.
        /// </summary>
        internal ByteBuffer2 AppendRange(byte[] data, int offset, int count)
        {
            if (data == null || count <= 0)
            {
                return this;
            }
            EnsureCapacity(length + count);
            Buffer.BlockCopy(data, offset, buffer, length, count);
            length += count;
            return this;
        }

        internal ByteBuffer2 Add(string text)
        {
            if (text == null)
            {
                return this;
            }
            return Append(TextEncoding.GetBytes(text));
        }

        internal ByteBuffer2 Append(string text)
        {
            return Add(text);
        }

        /// <summary>
        /// Replaces the contents with text.
        /// </summary>
        internal ByteBuffer2 SetContent(string text)
        {
            Clear();
            return Append(text);
        }

        /// <summary>
        /// Appends the low 8 bits of value.
        /// </summary>
        internal ByteBuffer2 AddByte(int value)
        {
            EnsureCapacity(length + 1);
            buffer[length++] = (byte)value;
            return this;
        }

        internal ByteBuffer2 AppendByte(int value)
        {
            return Append(value);
        }

        internal ByteBuffer2 E(int value)
        {
            return Append(value);
        }

        internal ByteBuffer2 Append(int value)
        {
            return AddByte(value);
        }

        internal ByteBuffer2 Write(int value)
        {
            return Append(value);
        }

        internal ByteBuffer2 WriteByte(int value)
        {
            return Append(value);
        }

        /// <summary>
        /// Appends the low count bytes of the value, most significant first.
        /// </summary>
        internal ByteBuffer2 AppendByte(int value, int count)
        {
            for (int shift = (count - 1) * 8; shift >= 0; shift -= 8)
            {
                Append(value >> shift);
            }
            return this;
        }

        internal ByteBuffer2 WriteString(string text)
        {
            return Append(text);
        }

        /// <summary>
        /// Appends the number as decimal text.
        /// </summary>
        internal ByteBuffer2 AppendNumber(long value)
        {
            return Append(value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        // Reading

        internal byte GetByteAt(int index)
        {
            if (index < 0 || index >= length)
            {
                throw new IndexOutOfRangeException();
            }
            return buffer[index];
        }

        internal byte ByteAt(int index)
        {
            return GetByte(index);
        }

        internal byte GetByte(int index)
        {
            return GetByteAt(index);
        }

        /// <summary>
        /// Returns a copy of bytes [start..end).
        /// </summary>
        internal byte[] CopyRange(int start, int end)
        {
            if (end > length)
            {
                end = length;
            }
            if (start < 0)
            {
                start = 0;
            }
            if (end <= start)
            {
                return new byte[0];
            }
            byte[] result = new byte[end - start];
            Buffer.BlockCopy(buffer, start, result, 0, result.Length);
            return result;
        }

        internal byte[] ExtractBytes(int start, int end)
        {
            return Slice(start, end);
        }

        internal byte[] Slice(int start, int end)
        {
            return CopyRange(start, end);
        }

        internal byte[] SubArray(int start, int end)
        {
            return Slice(start, end);
        }

        /// <summary>
        /// Returns a copy of the bytes from start to the end.
        /// </summary>
        internal byte[] bO(int start)
        {
            return Slice(start, length);
        }

        internal byte[] GetTail(int start)
        {
            return Slice(start, length);
        }

        internal byte[] SliceFrom(int start)
        {
            return Slice(start, length);
        }

        // Removing

        /// <summary>
        /// Removes bytes [start..end).
        /// </summary>
        internal ByteBuffer2 RemoveBetween(int start, int end)
        {
            if (end > length)
            {
                end = length;
            }
            if (start < 0)
            {
                start = 0;
            }
            if (end <= start)
            {
                return this;
            }
            Buffer.BlockCopy(buffer, end, buffer, start, length - end);
            length -= end - start;
            return this;
        }

        internal ByteBuffer2 Remove(int start, int end)
        {
            return RemoveBetween(start, end);
        }

        internal ByteBuffer2 RemoveRange(int start, int end)
        {
            return Remove(start, end);
        }

        /// <summary>
        /// Drops the last count bytes.
        /// </summary>
        internal void RemoveLast(int count)
        {
            length = count >= length ? 0 : length - count;
        }

        /// <summary>
        /// Replaces every occurrence of pattern, scanning left to right, with replacement.
        /// </summary>
        internal ByteBuffer2 ReplaceAll(byte[] pattern, byte[] replacement)
        {
            if (pattern == null || pattern.Length == 0)
            {
                return this;
            }
            byte[] source = ToByteArray();
            length = 0;
            int from = 0;
            for (int at; (at = IndexOf(source, pattern, from, source.Length)) >= 0; from = at + pattern.Length)
            {
                WriteRange(source, from, at - from).Append(replacement);
            }
            return WriteRange(source, from, source.Length - from);
        }

        // Searching

        internal int IndexOfBytes(byte[] pattern)
        {
            return IndexOf(buffer, pattern, 0, length);
        }

        internal int IndexOf(byte[] pattern)
        {
            return IndexOfBytes(pattern);
        }

        internal bool HasPrefix(byte[] prefix)
        {
            if (prefix == null || prefix.Length > length)
            {
                return false;
            }
            for (int i = 0; i < prefix.Length; i++)
            {
                if (buffer[i] != prefix[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Index of pattern in data[start..end), or -1.
        /// </summary>
        internal static int IndexOf(byte[] data, byte[] pattern, int start, int end)
        {
            if (data == null || pattern == null)
            {
                return -1;
            }
            if (end > data.Length)
            {
                end = data.Length;
            }
            for (int i = start < 0 ? 0 : start; i + pattern.Length <= end; i++)
            {
                int k = 0;
                while (k < pattern.Length && data[i + k] == pattern[k])
                {
                    k++;
                }
                if (k == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        internal static int IndexOf(byte[] data, byte[] pattern)
        {
            return IndexOf(data, pattern, 0, data == null ? 0 : data.Length);
        }

        internal static int C(byte[] data, byte[] pattern)
        {
            return IndexOf(data, pattern);
        }

        /// <summary>
        /// True if data begins with prefix.
        /// </summary>
        internal static bool StartsWith(byte[] data, byte[] prefix)
        {
            if (data == null || prefix == null || prefix.Length > data.Length)
            {
                return false;
            }
            for (int i = 0; i < prefix.Length; i++)
            {
                if (data[i] != prefix[i])
                {
                    return false;
                }
            }
            return true;
        }

        internal static bool U(byte[] data, byte[] prefix)
        {
            return StartsWith(data, prefix);
        }

        /// <summary>
        /// Byte-wise equality; two nulls are equal.
        /// </summary>
        /// <summary>
        /// Whether count bytes of first from firstOffset equal those of second from secondOffset.
        /// </summary>
        internal static bool RegionMatches(byte[] first, int firstOffset, byte[] second, int secondOffset, int count)
        {
            if (firstOffset < 0 || secondOffset < 0 || firstOffset + count > first.Length || secondOffset + count > second.Length)
            {
                return false;
            }
            for (int i = 0; i < count; i++)
            {
                if (first[firstOffset + i] != second[secondOffset + i])
                {
                    return false;
                }
            }
            return true;
        }

        internal static bool AreEqual(byte[] first, byte[] second)
        {
            if (first == null || second == null)
            {
                return first == second;
            }
            if (first.Length != second.Length)
            {
                return false;
            }
            for (int i = 0; i < first.Length; i++)
            {
                if (first[i] != second[i])
                {
                    return false;
                }
            }
            return true;
        }

        internal static bool Z(byte[] first, byte[] second)
        {
            return AreEqual(first, second);
        }
    }
}
