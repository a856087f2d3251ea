namespace Ixvazo
{
    /// <summary>
    /// Output stream that writes data to an underlying stream and copies
    /// it to a debugging buffer.
    /// </summary>
    internal sealed class TeeStream2 : ByteStream2
    {
        /// <summary>
        /// Buffer for debugging output.
        /// </summary>
        private IStreamBuffer debugBuffer;
        /// <summary>
        /// Identifier used for the debugging output.
        /// </summary>
        private string name;
        /// <summary>
        /// Output stream.
        /// </summary>
        private ByteStream2 output;
        /// <summary>
        /// Convenience buffer.
        /// </summary>
        private byte[] singleByte = new byte[1];

        /// <summary>
        /// Creates an output stream based on an underlying output
        /// stream, a debugging buffer and a name for the copied data.
        /// </summary>
        /// <param name="output">the underlying output stream</param>
        /// <param name="debugBuffer">the buffer receiving the copied data</param>
        /// <param name="name">the name of the copied data</param>
        public TeeStream2(ByteStream2 output, IStreamBuffer debugBuffer, string name)
        {
            // Either the output stream or the debug buffer may be null; every write and flush
            // checks each one separately, so a tee can act as a pure sink or a pure logger.
            this.debugBuffer = debugBuffer;
            this.name = name;
            this.output = output;
        }

        /// <summary>
        /// Writes a single byte.
        /// </summary>
        /// <param name="value">byte to be written</param>
        public override void WriteByte(int value)
        {
            // The underlying stream gets the byte before the debug copy, so a failing write leaves
            // nothing in the debug buffer.
            if (output != null)
            {
                output.WriteByte(value);
            }
            if (debugBuffer != null)
            {
                // Only the low eight bits are kept, so for example 0x1FF is recorded as 0xFF; the
                // shared one-byte array is reused on each call.
                singleByte[0] = (byte)(value & 0xff);
                debugBuffer.WriteRaw(name, singleByte, 0, 1);
            }
        }

        /// <summary>
        /// Writes an array of bytes to the underlying stream and to
        /// the debugging buffer. <list type="bullet">
        /// <item><description>No size will be written.</description></item>
        /// </list>
        /// </summary>
        /// <param name="data">bytes to be written</param>
        /// <exception cref="IOException">if an I/O error occured.</exception>
        public override void Write(byte[] data)
        {
            // A null array fails here on its Length before either target is touched.
            Write(data, 0, data.Length);
        }

        /// <summary>
        /// Writes a sequence of bytes to both the output stream and the
        /// debugging buffer. No size will be written.
        /// </summary>
        /// <param name="data">the bytes to be written</param>
        /// <param name="offset">position to be used</param>
        /// <param name="count">length to be written.</param>
        /// <exception cref="IOException">if an I/O error occured</exception>
        public override void Write(byte[] data, int offset, int count)
        {
            if (output != null)
            {
                output.Write(data, offset, count);
            }
            if (debugBuffer != null)
            {
                // The same slice of the caller's array is passed on unchanged, with no length
                // prefix added.
                debugBuffer.WriteRaw(name, data, offset, count);
            }
        }

        /// <summary>
        /// Flush all underlying streams.
        /// </summary>
        public override void Flush()
        {
            // Only the output stream is flushed or closed; the debug buffer is left alone.
            if (output != null)
            {
                output.Flush();
            }
        }

        /// <summary>
        /// Close all underlying streams.
        /// </summary>
        public override void Close()
        {
            if (output != null)
            {
                output.Close();
            }
        }
    }
}
