namespace Ixvazo
{
    /// <summary>
    /// Input stream that reads length-prefixed blocks. This class only
    /// supports reading - writing is not supported.
    /// </summary>
    internal sealed class FramedReadStream : ByteStream2
    {
        /// <summary>
        /// State constant for expecting the beginning of the header.
        /// </summary>
        public const int Header = 0;

        /// <summary>
        /// State constant for reading the body.
        /// </summary>
        public const int Body = 1;

        /// <summary>
        /// Current state.
        /// </summary>
        private int state;

        /// <summary>
        /// Inputstream.
        /// </summary>
        private ByteStream2 input;

        /// <summary>
        /// Body length, filled out in the header.
        /// </summary>
        private long length;

        /// <summary>
        /// Indicates how may bytes have been read yet.
        /// </summary>
        private long position;

        /// <summary>
        /// Set once the end of the stream has been reached.
        /// </summary>
        private bool endOfStream;

        /// <summary>
        /// The buffer we are reading from.
        /// </summary>
        private byte[] buffer;

        /// <summary>
        /// Creates a block reading input stream wrapping another
        /// input stream.
        /// </summary>
        /// <param name="input">input stream</param>
        public FramedReadStream(ByteStream2 input)
        {
            this.input = input;
        }

        /// <summary>
        /// Returns the next byte to use.
        /// </summary>
        private int NextByte()
        {
            // The prefetched block is served first; once it is used up it is dropped, and the rest
            // of the body comes straight from the input.
            if (buffer != null && position < buffer.Length)
            {
                // The position counts bytes within the current body, so it doubles as the index
                // into the prefetched block.
                return buffer[(int)position] & 255;
            }

            buffer = null;
            return input.ReadByte();
        }

        /// <summary>
        /// Reads and returns a byte.
        /// </summary>
        /// <returns>data read</returns>
        /// <exception cref="IOException">if an I/O error has occured.</exception>
        public override int ReadByte()
        {
            // After the first end or framing error every later read returns -1 at once, even if
            // the input has more data.
            if (endOfStream)
            {
                //End of stream
                return -1;
            }

            while (true)
            {
                if (state == Header)
                {
                    //Look for the start
                    string line = "";
                    while (true)
                    {
                        // A header is the text of one line ending in CR LF, with LF characters
                        // dropped; the length is parsed from that text.
                        int value = NextByte();
                        if (value == -1)
                        {
                            //Error in stream
                            endOfStream = true;
                            return -1;
                        }

                        if (value == 13)
                        {
                            // The byte after CR is consumed without being checked, on the
                            // assumption that it is LF.
                            NextByte();

                            //Got the beginning
                            length = StringHelper.ParseLeadingHex(line);
                            // A zero, negative or oversized length stops the stream; a block
                            // length must fit in an int so it can size the buffer.
                            if (length <= 0 || length > int.MaxValue)
                            {
                                //Error in stream
                                endOfStream = true;
                                buffer = null;
                                return -1;
                            }

                            position = 0;
                            //Bytes beyond the prefetched part are read directly from the input
                            buffer = new byte[(int)System.Math.Min(length, 4096L)];
                            //Read in the block
                            int count = input.Read(buffer);
                            // If the read returns nothing, the buffer is dropped so that NextByte
                            // falls back to the input.
                            if (count <= 0)
                            {
                                buffer = null;
                            }
                            else if (count != buffer.Length)
                            {
                                // A short read is trimmed so that the buffer length gives the
                                // exact number of prefetched bytes.
                                buffer = StringHelper.CopyRange(buffer, 0, count);
                            }

                            state = Body;
                            //Continue on to next state
                            break;
                        }
                        else if (value != 10)
                        {
                            line = line + (char)value;
                        }
                    }
                }
                else if (state == Body)
                {
                    // Staying in Body until the position reaches the length means exactly the
                    // header's count of bytes is returned for each block.
                    if (position < length)
                    {
                        //Reading real data, - don't change state
                        break;
                    }
                    // The two bytes after each body (the block terminator) are skipped before the
                    // next header is read.
                    buffer = null;
                    //Skip the last 2 bytes
                    NextByte();
                    NextByte();
                    state = Header;
                }
                else
                {
                    //Got invalid state
                    return -1;
                }
            }

            //Return the read character
            int result = NextByte();
            if (result < 0)
            {
                endOfStream = true;
                return result;
            }

            // The position only advances on a byte that was actually returned, which keeps the
            // body count exact.
            position++;
            return result;
        }

        /// <summary>
        /// Close the input stream.
        /// </summary>
        /// <exception cref="IOException">if an I/O error has occured.</exception>
        public override void Close()
        {
            buffer = null;
            input.Close();
        }

        /// <summary>
        /// Returns an estimate of the number of bytes remaining.
        /// </summary>
        /// <returns>availabel bytes</returns>
        /// <exception cref="IOException">if an I/O error has occured.</exception>
        public override int Available()
        {
            if (endOfStream)
            {
                return 0;
            }

            // This passes on the raw input's count, which includes framing bytes, so it is only an
            // estimate.
            return input.Available();
        }

        /// <summary>
        /// Reads up to and entire buffer of data.
        /// </summary>
        /// <param name="data">buffer for data</param>
        /// <returns>number of bytes read.</returns>
        public override int Read(byte[] data)
        {
            // Reads byte by byte so that block boundaries and headers are handled; it returns a
            // short count at end of stream, and 0 rather than -1.
            for (int index = 0; index < data.Length; index++)
            {
                int value = ReadByte();
                if (value < 0)
                {
                    return index;
                }

                data[index] = (byte)(255 & value);
            }

            return data.Length;
        }
    }
}
