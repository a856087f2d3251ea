/*
 * Wraps a StringBuilder behind a chainable API whose ranges mostly use start and end (exclusive)
 * instead of start and length, converting bytes with the default encoding. Append, Insert and
 * Remove return this, while Reverse returns a new builder.
 */
using System;
using System.Text;

namespace Ixvazo
{
    internal class TextBuilder
    {
        private StringBuilder builder;

        public int Length
        {
            get { return builder.Length; }
            set { builder.Length = value; }
        }

        public char this[int index]
        {
            get { return builder[index]; }
        }

        public TextBuilder(byte[] value): this()
        {
            Append(value);
        }
        
        public TextBuilder(string value): this()
        {
            Append(value);
        }

        public TextBuilder()
        {
            builder = new StringBuilder();
        }

        public TextBuilder(int capacity)
        {
            builder = new StringBuilder(capacity);
        }

        public void SetLength(int length)
        {
            this.Length = length;
        }

        /// <summary>
        /// StringBuilder.Append(byte) writes decimal digits, not a character: 65 appends "65".
        /// </summary>
        public virtual TextBuilder Append(byte value)            
        {
            builder.Append(value);
            return this;
        }

        /// <summary>
        /// value must not be null.
        /// </summary>
        public virtual TextBuilder Append(object value)
        {
            return Append(value.ToString());
        }

        public virtual TextBuilder Append(TextBuilder value)
        {
            return Append(value.ToString());
        }

        public virtual TextBuilder Append(byte[] value)
        {
            return Append(value, 0, value.Length);
        }

        /// <summary>
        /// Decodes the byte range with the default encoding; here offset and count are a length
        /// pair, unlike the string overload.
        /// </summary>
        public virtual TextBuilder Append(byte[] value, int offset, int count)
        {
            builder.Append (TextCodec.GetDefaultEncoding().GetChars(value, offset, count));
            return this;
        }

        /// <summary>
        /// end is exclusive: Append("abcdef", 1, 4) appends "bcd".
        /// </summary>
        public virtual TextBuilder Append(string value, int start, int end)
        {
            builder.Append (value, start, end - start);
            return this;
        }

        public virtual TextBuilder Append(string value)
        {
            builder.Append(value); 
            return this;
        }

        public virtual TextBuilder Append(char value)
        {
            builder.Append(value);
            return this;
        }

        public virtual TextBuilder Insert(int index, string value)
        {
            builder.Insert (index, value);
            return this;
        }

        public virtual TextBuilder Insert(int index, char value)
        {
            builder.Insert (index, value);
            return this;
        }

        /// <summary>
        /// end is exclusive, so Remove(2, 5) deletes three characters.
        /// </summary>
        public virtual TextBuilder Remove(int start, int end)
        {
            builder.Remove (start, end - start);
            return this;
        }

        /// <summary>
        /// Takes offset and count, not an end index.
        /// </summary>
        public virtual TextBuilder Append(char[] value, int offset, int count)
        {
            builder.Append (value, offset, count);
            return this;
        }

        public char GetChar(int index)
        {
            return builder[index];
        }

        public void SetChar(int index, char value)
        {
            builder [index] = value;
        }

        public virtual byte[] ToBytes()
        {
            return TextCodec.GetBytes15(ToString());
        }

        public override string ToString()
        {
            return builder.ToString();
        }

        /// <summary>
        /// Reverses UTF-16 code units into a new builder and leaves this one unchanged; surrogate
        /// pairs come out swapped.
        /// </summary>
        public TextBuilder Reverse()
        {
            char[] characters = builder.ToString().ToCharArray();
            Array.Reverse(characters);
            return new TextBuilder(new String(characters));
        }

        /// <summary>
        /// Takes start and count, unlike Remove and Replace.
        /// </summary>
        public string Substring(int start, int count)
        {
            return builder.ToString(start, count);
        }

        /// <summary>
        /// Each search first builds the whole string.
        /// </summary>
        public int IndexOf2(string value)
        {
            return builder.ToString().IndexOf(value);
        }

        public int LastIndexOf2(string value)
        {
            return builder.ToString().LastIndexOf(value);
        }

        public int IndexOf3(string value, int start)
        {
            return builder.ToString().IndexOf(value, start);
        }

        /// <summary>
        /// Replaces start up to end (exclusive) with value; an empty, reversed or out-of-range span
        /// leaves the text unchanged.
        /// </summary>
        public TextBuilder Replace(int start, int end, string value)
        {
            if (start >= 0 && start < end && end <= builder.Length)
            {
                builder.Remove (start, end - start);
                builder.Insert (start, value);
            }
            return this;
        }

        public int GetCapacity()
        {
            return builder.Capacity;
        }
    }
}
