using System.IO;

namespace Ixvazo
{
    /// <summary>
    /// Thin wrapper over a Stream. The implicit conversions pass null through, and converting back
    /// from a Stream wraps it again instead of returning the original wrapper.
    /// </summary>
    internal class StreamWrapper
    {
        protected internal Stream stream;
        internal StreamWrapper(Stream source)
        {
            stream = source;
        }

        internal StreamWrapper(): this(new MemoryStream())
        { }

        internal StreamWrapper(int capacity): this(new MemoryStream(capacity))
        { }

        internal StreamWrapper(string text) : this(new MemoryStream())
        {
            Write(text);
        }

        internal StreamWrapper(byte[] data): this(new MemoryStream())
        {
            Write(data);
        }

        public static implicit operator Stream(StreamWrapper wrapper)
        {
            if (wrapper == null)
            {
                return null;
            }
            return wrapper.stream;
        }

        public static implicit operator StreamWrapper(Stream source)
        {
            if (source != null)
            {
                return new StreamWrapper(source);
            }
            return null;
        }

        public virtual bool IsSeekable()
        {
            return stream.CanSeek;
        }

        public virtual int GetRemaining()
        {
            // Masked to 28 bits so the cast to int is never negative; remainders of 256 MB or more
            // wrap around.
            return (int)(stream.Length - stream.Position & 0x0fffffff);
        }

        public virtual long SeekRelative(long offset)
        {   
            long start = stream.Position;
            return stream.Seek (offset, SeekOrigin.Current) - start;
        }

        public virtual int ReadByte()
        {
            return stream.ReadByte();
        }

        public virtual int Read(byte[] buffer)
        {
            return this.ReadRange(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Returns -1 at end of stream, not 0, in the Java style that callers check for.
        /// </summary>
        public virtual int ReadRange(byte[] buffer, int offset, int count)
        {
            int readLength = stream.Read(buffer, offset, count);
            if (readLength != 0)
            {
                return readLength;
            }
            return -1;
        }

        public virtual void Write(string text)
        {
            this.Write(TextCodec.GetBytes15(text));
        }

        /// <summary>
        /// Only the low 8 bits are written.
        /// </summary>
        public virtual void WriteByte(int value)
        {
            stream.WriteByte((byte)value);
        }

        public virtual void WriteByte(long value)
        {
            stream.WriteByte((byte)value);
        }

        public virtual void WriteByte(char value)
        {
            stream.WriteByte((byte)value);
        }

        public virtual void WriteRange(byte[] buffer, int offset, int count)
        {
            stream.Write(buffer, offset, count);
        }

        public virtual void Write(byte[] buffer)
        {
            WriteRange(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Returns null for non-memory streams, so callers must check before use.
        /// </summary>
        public virtual byte[] ToArray2()
        {
            if (! (stream is MemoryStream))
            { return null; }
            return ((MemoryStream)stream).ToArray();
        }

        public virtual void Close()
        {
            if (stream != null)
            {
                stream.Close();
            }
        }

        public virtual void Flush()
        {
            stream.Flush();
        }
    }
}
