using System;

namespace Ixvazo
{
    /// <summary>
    /// Growable byte array. The array returned by D() is always exactly j() bytes long.
    /// </summary>
    internal class ByteBuffer3
    {
        private byte[] data = new byte[0];

        internal ByteBuffer3()
        { }

        /// <summary>
        /// Empties the buffer.
        /// </summary>
        internal void ClearContent()
        {
            data = new byte[0];
        }

        internal void Reset()
        {
            Clear();
        }

        internal void Clear()
        {
            ClearContent();
        }

        internal byte[] D()
        {
            return data;
        }

        internal byte[] GetBytes()
        {
            return data;
        }

        internal byte[] T()
        {
            return data;
        }

        internal int ByteCount()
        {
            return data.Length;
        }

        internal int Length()
        {
            return GetLength();
        }

        internal int GetLength()
        {
            return ByteCount();
        }

        /// <summary>
        /// Replaces the contents; the array is kept, not copied. null empties the buffer.
        /// </summary>
        internal void SetContent(byte[] value)
        {
            data = value == null ? new byte[0] : value;
        }

        internal void SetBytes(byte[] value)
        {
            SetData(value);
        }

        internal void AddBytes(byte[] value)
        {
            if (value != null)
            {
                AppendBytes(value, value.Length);
            }
        }

        /// <summary>
        /// Appends the first count bytes of value.
        /// </summary>
        internal void AddBytes(byte[] value, int count)
        {
            if (value == null || count <= 0)
            {
                return;
            }
            byte[] joined = new byte[data.Length + count];
            Buffer.BlockCopy(data, 0, joined, 0, data.Length);
            Buffer.BlockCopy(value, 0, joined, data.Length, count);
            data = joined;
        }

        internal void nb(byte[] value, int count)
        {
            AppendBytes(value, count);
        }

        internal void AppendBytes(byte[] value, int count)
        {
            AddBytes(value, count);
        }

        /// <summary>
        /// Appends the text, one byte per character (low 8 bits).
        /// </summary>
        internal void AddLatin1Text(string text)
        {
            if (text == null)
            {
                return;
            }
            byte[] bytes = new byte[text.Length];
            for (int i = 0; i < text.Length; i++)
            {
                bytes[i] = (byte)text[i];
            }
            AddBytes(bytes);
        }

        internal void AddText(string text)
        {
            AddLatin1Text(text);
        }

        internal void SetString(string text)
        {
            Clear();
            AddText(text);
        }

        internal void SetRange(byte[] value, int count)
        {
            Clear();
            AppendBytes(value, count);
        }

        internal byte[] GetData()
        {
            return GetBytes();
        }

        internal void SetData(byte[] value)
        {
            SetContent(value);
        }

        /// <summary>
        /// Decodes the contents as base64 in place.
        /// </summary>
        internal void Decode()
        {
            DecodeBase64();
        }

        internal void DecodeBase64()
        {
            char[] chars = new char[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                chars[i] = (char)data[i];
            }
            data = Convert.FromBase64CharArray(chars, 0, chars.Length);
        }

        /// <summary>
        /// Returns a copy of the first count bytes.
        /// </summary>
        internal byte[] GetFirstBytes(int count)
        {
            if (count > data.Length)
            {
                count = data.Length;
            }
            byte[] head = new byte[count];
            Buffer.BlockCopy(data, 0, head, 0, count);
            return head;
        }

        // EnsureSlotValue consumes a prefix under these names: the length, clearing when all of it
        // was consumed, and dropping the consumed bytes otherwise.
        internal int GetCurrent()
        {
            return GetLength();
        }

        internal void Advance()
        {
            Clear();
        }

        internal void SetCurrent(int count)
        {
            RemoveFirst(count);
        }

        /// <summary>
        /// Drops the first count bytes.
        /// </summary>
        internal void RemoveFirst(int count)
        {
            if (count >= data.Length)
            {
                data = new byte[0];
                return;
            }
            byte[] rest = new byte[data.Length - count];
            Buffer.BlockCopy(data, count, rest, 0, rest.Length);
            data = rest;
        }
    }
}
