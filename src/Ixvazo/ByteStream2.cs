using System.IO;

namespace Ixvazo
{
    /// <summary>
    /// Thin wrapper over a Stream. The implicit conversions pass null through, and converting back
    /// from a Stream wraps it again instead of returning the original wrapper.
    /// </summary>
    internal class ByteStream2
    {
        protected internal Stream stream;

        /// <summary>
        /// The wrapped stream, under the names callers use.
        /// </summary>
        internal Stream l { get { return stream; } set { stream = value; } }
        internal Stream BaseStream { get { return stream; } set { stream = value; } }
        internal Stream InnerStream { get { return stream; } set { stream = value; } }

        internal ByteStream2(Stream source)
        {
            stream = source;
        }

        internal ByteStream2(): this(new MemoryStream())
        { }

        internal ByteStream2(int capacity): this(new MemoryStream(capacity))
        { }

        internal ByteStream2(string text) : this(new MemoryStream())
        {
            Write(text);
        }

        internal ByteStream2(byte[] data): this(new MemoryStream())
        {
            Write(data);
        }

        public static implicit operator Stream(ByteStream2 wrapper)
        {
            if (wrapper == null)
            {
                return null;
            }
            return wrapper.stream;
        }

        public static implicit operator ByteStream2(Stream source)
        {
            if (source != null)
            {
                return new ByteStream2(source);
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
            return this.Read(buffer, 0, buffer.Length);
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
            // Platform default encoding, as TextCodec.GetBytes15.
            this.Write(System.Text.Encoding.GetEncoding(0).GetBytes(text));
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
            Write(buffer, 0, buffer.Length);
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

        // Alternate names for the members above, as callers use them.

        public virtual bool CanSeek() { return IsSeekable(); }

        public virtual int Available() { return GetRemaining(); }
        public virtual int op() { return Available(); }
        public virtual int GetAvailable() { return Available(); }
        public virtual int GetAvailableBytes() { return Available(); }

        public virtual long Skip(long offset) { return SeekRelative(offset); }
        public virtual long Seek(long offset) { return SeekRelative(offset); }
        public virtual long tk(long offset) { return SeekRelative(offset); }

        public virtual int os() { return ReadByte(); }
        public virtual int ReadSingleByte() { return ReadByte(); }

        public virtual int qk(byte[] buffer) { return Read(buffer); }

        // Subclasses override either ReadRange/WriteRange or Read/Write; the aliases go through
        // Read and Write so both reach them.
        public virtual int Read(byte[] buffer, int offset, int count) { return ReadRange(buffer, offset, count); }
        public virtual int bv(byte[] buffer, int offset, int count) { return Read(buffer, offset, count); }
        public virtual int ReadBlock(byte[] buffer, int offset, int count) { return Read(buffer, offset, count); }
        public virtual int ReadBytes(byte[] buffer, int offset, int count) { return Read(buffer, offset, count); }

        public virtual void Write(byte[] buffer, int offset, int count) { WriteRange(buffer, offset, count); }
        public virtual void bJ(byte[] buffer, int offset, int count) { Write(buffer, offset, count); }
        public virtual void WriteStreamData(byte[] buffer, int offset, int count) { Write(buffer, offset, count); }
        public virtual void WriteBlock(byte[] buffer, int offset, int count) { Write(buffer, offset, count); }
        public virtual void WriteBytes(byte[] buffer, int offset, int count) { Write(buffer, offset, count); }

        public virtual void WriteByte(byte[] buffer) { Write(buffer); }
        public virtual int ReadBytes(byte[] buffer) { return ReadBytes(buffer, 0, buffer.Length); }
        public virtual void Write(int value) { WriteByte(value); }
        public virtual void Write(long value) { WriteByte(value); }
        public virtual void Write(char value) { WriteByte(value); }

        public virtual void kG(string text) { Write(text); }
        public virtual void kG(int value) { WriteByte(value); }
        public virtual void kG(long value) { WriteByte(value); }
        public virtual void kG(char value) { WriteByte(value); }
        public virtual void kG(byte[] buffer) { Write(buffer); }

        public virtual void WriteBytes(byte[] buffer) { Write(buffer); }
        public virtual void WriteAll(byte[] buffer) { Write(buffer); }
        public virtual void WriteAllBytes(byte[] buffer) { Write(buffer); }

        public virtual void ou() { Close(); }
        public virtual void Dispose() { Close(); }
        public virtual void CloseStream() { Close(); }

        public virtual void hA() { Flush(); }
        public virtual void FlushStream() { Flush(); }
    }
}
