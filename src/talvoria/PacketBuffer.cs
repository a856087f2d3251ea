using System;

namespace talvoria
{


    /// <summary>A growable buffer of bytes used to build and parse packets.</summary>
    internal class PacketBuffer
    {
        /// <summary>The number of valid bytes in the buffer.</summary>
        protected internal int size;

        /// <summary>The encoder used for multi-byte values.</summary>
        protected internal imi encoder;

        /// <summary>The index of the next byte to be read or written.</summary>
        protected internal int position;

        /// <summary><code>true</code> if this buffer grows by half again its size when enlarged.</summary>
        protected internal bool growable;

        /// <summary>
        /// The actual buffer of bytes that this <code>PacketBuffer</code>
        /// is buffering.
        /// </summary>
        protected internal byte[] buffer = RHH.kzw;

        /// <summary>Constructs a new empty <code>PacketBuffer</code>.</summary>
        internal PacketBuffer()
        {
            encoder = CreateEncoder();
        }

        /// <summary>
        /// Constructs a new <code>PacketBuffer</code> around the given part of an array of bytes.
        /// </summary>
        internal PacketBuffer(byte[] data, int offset, int length) : this()
        {
            SetBuffer(data, offset, length);
        }

        /// <summary>
        /// Constructs a new <code>PacketBuffer</code> around the specified array of
        /// bytes.
        /// </summary>
        /// <remarks>
        /// Constructs a new <code>PacketBuffer</code> around the specified array of
        /// bytes.
        /// </remarks>
        internal PacketBuffer(byte[] data) : this(data, 0, data.Length)
        {
        }

        /// <summary>
        /// Constructs a new empty <code>PacketBuffer</code> of the specified
        /// capacity.
        /// </summary>
        /// <remarks>
        /// Constructs a new empty <code>PacketBuffer</code> of the specified
        /// capacity.
        /// </remarks>
        internal PacketBuffer(int capacity) : this(new byte[capacity])
        {
            size = 0;
        }

        /// <summary>
        /// Constructs a new empty <code>PacketBuffer</code> of the specified capacity,
        /// growing by half again its size when enlarged if the specified
        /// flag is <code>true</code>.
        /// </summary>
        internal PacketBuffer(int capacity, bool grow) : this(capacity)
        {
            growable = grow;
        }

        /// <summary>Creates the encoder used for multi-byte values.</summary>
        protected internal virtual imi CreateEncoder()
        {
            return new BigEndianEncoder();
        }

        /// <summary>
        /// Modifies this buffer to remove data from the buffer at the specified
        /// position.
        /// </summary>
        /// <remarks>
        /// Modifies this buffer to remove data from the buffer at the specified
        /// position.
        /// </remarks>
        public void Remove(int offset, int count)
        {
            if (offset + count > buffer.Length)
            {
                throw new RBi("");
            }
            byte[] result = new byte[buffer.Length - count];
            if (offset > 0)
            {
                RBH.Y(buffer, 0, result, 0, offset);
            }
            RBH.Y(buffer, offset + count, result, offset, result.Length - offset);
            buffer = result;
            position = buffer.Length;
            size = buffer.Length;
        }

        /// <summary>
        /// Supplies a new array of bytes to this buffer to be used as the underlying
        /// buffer of data.
        /// </summary>
        /// <remarks>
        /// Supplies a new array of bytes to this buffer to be used as the underlying
        /// buffer of data. Sets the size to the length of the array.
        /// </remarks>
        public void SetBuffer(byte[] data)
        {
            buffer = data;
            size = data.Length;
        }

        /// <summary>Supplies a new array of bytes to this buffer to be used as the underlying storage of data.
        ///     </summary>
        /// <remarks>
        /// Supplies a new array of bytes to this buffer to be used as the underlying storage of data.
        /// The given part of the array is copied unless it spans the whole array.
        /// </remarks>
        public void SetBuffer(byte[] data, int offset, int length)
        {
            if (offset == 0 && length == data.Length)
            {
                SetBuffer(data);
                return;
            }
            SetBuffer(RHz.D(data, offset, length));
        }

        /// <summary>Stores the specified byte at the specified location.</summary>
        public void SetByte(int index, byte value)
        {
            buffer[index] = value;
        }

        /// <summary>Gets the 8-bit byte at the given index.</summary>
        /// <remarks>Gets the 8-bit byte at the given index.</remarks>
        public byte GetByte(int index)
        {
            return buffer[index];
        }

        /// <summary>Sets the given index of the array to the given 16-bit value.</summary>
        /// <remarks>Sets the given index of the array to the given 16-bit value.</remarks>
        public void SetInt16(int index, long value)
        {
            encoder.yj(value, buffer, index, 2);
        }

        /// <summary>
        /// Gets the 16-bit short value starting at the given index and interpreting
        /// it as a signed quantity.
        /// </summary>
        /// <remarks>
        /// Gets the 16-bit short value starting at the given index and interpreting
        /// it as a signed quantity.
        /// </remarks>
        public int GetInt16(int index)
        {
            return (short)encoder.Et(buffer, index, 2);
        }

        /// <summary>
        /// Gets the 16-bit short value starting at the given index and interpreting
        /// it as an unsigned quantity.
        /// </summary>
        /// <remarks>
        /// Gets the 16-bit short value starting at the given index and interpreting
        /// it as an unsigned quantity.
        /// </remarks>
        public int GetUInt16(int index)
        {
            return (int)(encoder.Et(buffer, index, 2) & 0xffffL);
        }

        /// <summary>Sets the given index of the array to the given 32-bit value.</summary>
        /// <remarks>Sets the given index of the array to the given 32-bit value.</remarks>
        public void SetInt32(int index, long value)
        {
            encoder.yj(value, buffer, index, 4);
        }

        /// <summary>Gets the 32-bit int value starting at the given index.</summary>
        /// <remarks>Gets the 32-bit int value starting at the given index.</remarks>
        public int GetInt32(int index)
        {
            return (int)encoder.Et(buffer, index, 4);
        }

        /// <summary>Gets the 32-bit value starting at the given index as a long.</summary>
        public long GetUInt32(int index)
        {
            return encoder.Et(buffer, index, 4);
        }

        /// <summary>Sets the given index of the array to the given 24-bit value.</summary>
        public void SetInt24(int index, int value)
        {
            encoder.yj(value, buffer, index, 3);
        }

        /// <summary>Gets the 24-bit value starting at the given index.</summary>
        /// <remarks>Gets the 24-bit value starting at the given index.</remarks>
        public int GetInt24(int index)
        {
            return (int)encoder.Et(buffer, index, 3);
        }

        /// <summary>Sets the given index of the array to the given 64-bit value.</summary>
        /// <remarks>Sets the given index of the array to the given 64-bit value.</remarks>
        public void SetInt64(int index, long value)
        {
            encoder.yj(value, buffer, index, 8);
        }

        /// <summary>Gets the 64-bit long value starting at the given index.</summary>
        /// <remarks>Gets the 64-bit long value starting at the given index.</remarks>
        public long GetInt64(int index)
        {
            return encoder.Et(buffer, index, 8);
        }

        /// <summary>
        /// Replaces data in this packet.
        /// <p>A copy of each byte of <code>data</code> will be written to this packet at
        /// starting postion <code>index</code></p></summary>
        public void Replace(int index, byte[] data)
        {
            Replace(index, data, 0, data.Length);
        }

        /// <summary>
        /// Replaces data in this packet.
        /// <p>The subarray of <code>data</code> starting at <code>offset</code> and of
        /// length <code>length</code> will be copied to this buffer starting at
        /// <code>index</code>.</p>
        /// </summary>
        public void Replace(int index, byte[] data, int offset, int length)
        {
            RBH.Y(data, offset, buffer, index, length);
        }

        /// <summary>
        /// Gets <code>length</code> bytes of data starting at
        /// <code>offset</code> into a new byte array and returns the new
        /// array.
        /// </summary>
        public byte[] GetBytes(int offset, int length)
        {
            return RHz.D(buffer, offset, length);
        }

        /// <summary>Returns the number of valid bytes in the buffer.</summary>
        public virtual int Size()
        {
            return size;
        }

        /// <summary>
        /// Gets the specified portion of data in this buffer and copies it
        /// to the passed byte array.
        /// </summary>
        /// <remarks>
        /// Gets the specified portion of data in this buffer and copies it
        /// to the passed byte array.
        /// </remarks>
        public virtual void CopyTo(int offset, int length, byte[] target, int targetOffset)
        {
            length = System.Math.Min(size - offset, length);
            length = System.Math.Min(target.Length - targetOffset, length);
            RBH.Y(buffer, offset, target, targetOffset, length);
        }

        /// <summary>
        /// Returns the current position in this buffer, which is the
        /// index of the next data item to be read or written.
        /// </summary>
        /// <remarks>
        /// Returns the current position in this buffer, which is the
        /// index of the next data item to be read or written.
        /// </remarks>
        public int Position()
        {
            return position;
        }

        /// <summary>
        /// Sets the current position in the buffer, which is the index
        /// at which the next data item will be read or written.
        /// </summary>
        /// <remarks>
        /// Sets the current position in the buffer, which is the index
        /// at which the next data item will be read or written.
        /// </remarks>
        public void SetPosition(int value)
        {
            position = value;
        }

        /// <summary>
        /// Increments the current position in the buffer by the specified amount,
        /// which causes the next data item to be read from or written to
        /// <code>increment</code> data items after the current position.
        /// </summary>
        /// <remarks>
        /// Increments the current position in the buffer by the specified amount,
        /// which causes the next data item to be read from or written to
        /// <code>increment</code> data items after the current position.
        /// </remarks>
        public void Skip(int increment)
        {
            position += increment;
        }

        /// <summary>
        /// Resets the <code>PacketBuffer</code> object so that it contains no
        /// data values.
        /// </summary>
        /// <remarks>
        /// Resets the <code>PacketBuffer</code> object so that it contains no
        /// data values.
        /// </remarks>
        public void Reset()
        {
            buffer = RHH.kzw;
            position = size = 0;
        }

        /// <summary>Sets position to zero.</summary>
        /// <remarks>Sets position to zero.</remarks>
        public void Rewind()
        {
            position = 0;
        }

        /// <summary>Returns the number of bytes between the current position and the size.</summary>
        /// <remarks>Returns the number of bytes between the current position and the size.</remarks>
        public int Remaining()
        {
            return Size() - Position();
        }

        /// <summary>Returns the array of bytes that this buffer contains (the buffered data).</summary>
        /// <remarks>Returns the array of bytes that this buffer contains (the buffered data).</remarks>
        public virtual byte[] ToArray()
        {
            if (size == buffer.Length)
            {
                return buffer;
            }
            return RHz.D(buffer, 0, size);
        }

        /// <summary>
        /// Returns the underlying array of bytes that this buffer is buffering,
        /// without doing a copy.
        /// </summary>
        /// <remarks>
        /// Returns the underlying array of bytes that this buffer is buffering,
        /// without doing a copy.
        /// </remarks>
        public byte[] GetBuffer()
        {
            return buffer;
        }

        /// <summary>Returns a copy of everything in the buffer from index till the end of the valid data.</summary>
        public byte[] GetBytesFrom(int index)
        {
            return RHz.D(buffer, index, size - index);
        }

        /// <summary>
        /// Enlarges a buffer when necessary, to accommodate the number
        /// of bytes about to be added.
        /// </summary>
        /// <remarks>
        /// Enlarges a buffer when necessary, to accommodate the number
        /// of bytes about to be added.
        /// </remarks>
        protected internal void EnsureCapacity(int count)
        {
            int missing = position + count - buffer.Length;
            if (missing > 0)
            {
                byte[] grown;
                if (growable)
                {
                    grown = new byte[buffer.Length + missing + (buffer.Length + missing) / 2];
                    RBH.Y(buffer, 0, grown, 0, position);
                    buffer = grown;
                    return;
                }
                byte[] exact = new byte[buffer.Length + missing];
                RBH.Y(buffer, 0, exact, 0, position);
                buffer = exact;
            }
        }

        /// <summary>Adds the passed array of bytes to the buffer.</summary>
        /// <remarks>Adds the passed array of bytes to the buffer.</remarks>
        public void Append(byte[] data)
        {
            Append(data, 0, data.Length);
        }

        /// <summary>
        /// Adds the passed subarray of an array of bytes, starting at the specified
        /// offset and for the specified length, to this buffer.
        /// </summary>
        /// <remarks>
        /// Adds the passed subarray of an array of bytes, starting at the specified
        /// offset and for the specified length, to this buffer.
        /// </remarks>
        public void Append(byte[] data, int offset, int length)
        {
            EnsureCapacity(length);
            RBH.Y(data, offset, buffer, position, length);
            position += length;
            size += length;
        }

        /// <summary>Adds the passed string to the buffer, ending it with a null byte.</summary>
        /// <remarks>
        /// Adds the passed string to the buffer up to its first null byte; a null byte
        /// is appended if the string holds none.
        /// </remarks>
        public void AppendCString(string value)
        {
            byte[] data = RHz.Hf(value);
            int length = 0;
            for (; length < data.Length && data[length] != 0; length++)
            {
            }
            Append(data, 0, length);
            if (length == data.Length)
            {
                AppendInt8(0);
            }
        }

        /// <summary>
        /// Adds the passed boolean to the underlying array as single, byte, value
        /// of one if the boolean is <code>true</code> and zero if the boolean is
        /// <code>false</code>.
        /// </summary>
        /// <remarks>
        /// Adds the passed boolean to the underlying array as single, byte, value
        /// of one if the boolean is <code>true</code> and zero if the boolean is
        /// <code>false</code>.
        /// </remarks>
        public void AppendBoolean(bool value)
        {
            AppendByte((byte)(value != false ? 1 : 0));
        }

        /// <summary>
        /// Adds the single byte presentation of the passed int, taken from the
        /// int's least-significant byte, to the buffer.
        /// </summary>
        /// <remarks>
        /// Adds the single byte presentation of the passed int, taken from the
        /// int's least-significant byte, to the buffer.
        /// </remarks>
        public void AppendInt8(int value)
        {
            AppendByte((byte)value);
        }

        /// <summary>Adds the passed 8-bit unsigned byte value to the underlying array.</summary>
        /// <remarks>Adds the passed 8-bit unsigned byte value to the underlying array.</remarks>
        public void AppendByte(byte value)
        {
            EnsureCapacity(1);
            buffer[position++] = value;
            size++;
        }

        /// <summary>Adds the passed, signed, 16-bit short value to the buffer.</summary>
        /// <remarks>Adds the passed, signed, 16-bit short value to the buffer.</remarks>
        public void AppendInt16(int value)
        {
            AppendValue((long)value, 2);
        }

        /// <summary>Adds the passed 16-bit short value to the buffer.</summary>
        public void AppendShort(short value)
        {
            AppendValue((long)value, 2);
        }

        /// <summary>
        /// Put a 2 byte, unsigned value into the buffer that is in the lowest 16
        /// bits in the specified value.
        /// </summary>
        /// <remarks>
        /// Put a 2 byte, unsigned value into the buffer that is in the lowest 16
        /// bits in the specified value.
        /// </remarks>
        public void AppendUInt16(long value)
        {
            AppendValue(value, 2);
        }

        /// <summary>
        /// Adds the passed, unsigned, 24-bit, int value, which is stored in the
        /// low three bytes of the int, to the buffer.
        /// </summary>
        /// <remarks>
        /// Adds the passed, unsigned, 24-bit, int value, which is stored in the
        /// low three bytes of the int, to the buffer.
        /// </remarks>
        public void AppendInt24(int value)
        {
            AppendValue((long)value, 3);
        }

        /// <summary>Adds the passed 32-bit, signed int value to the buffer.</summary>
        /// <remarks>Adds the passed 32-bit, signed int value to the buffer.</remarks>
        public void AppendInt32(int value)
        {
            AppendValue((long)value, 4);
        }

        /// <summary>Adds the passed 32-bit, unsigned int value to the buffer.</summary>
        /// <remarks>Adds the passed 32-bit, unsigned int value to the buffer.</remarks>
        public void AppendUInt32(long value)
        {
            AppendValue(value, 4);
        }

        /// <summary>Adds the passed 64-bit long value to the buffer.</summary>
        /// <remarks>Adds the passed 64-bit long value to the buffer.</remarks>
        public void AppendInt64(long value)
        {
            AppendValue(value, 8);
        }

        /// <summary>Adds the given number of bytes of the value to the buffer using the encoder.</summary>
        private void AppendValue(long value, int byteCount)
        {
            EnsureCapacity(byteCount);
            encoder.yj(value, buffer, position, byteCount);
            position += byteCount;
            size += byteCount;
        }

        /// <summary>
        /// Adds to the buffer the length-prefixed encoding of the given part of a string.
        /// </summary>
        public void AppendString(string value, int offset, int length)
        {
            AppendLengthPrefixed(RHz.Hf(RHz.Nv(value, offset, length)));
        }

        /// <summary>
        /// Adds to the buffer the length-prefixed encoding of the given string,
        /// encoded as specified by the second argument.
        /// </summary>
        public void AppendEncodedString(string value, string encoding)
        {
            AppendLengthPrefixed(RHz.Id(value, encoding));
        }

        /// <summary>
        /// Adds the byte-encoded version of the given ASCII-encoded string to the
        /// buffer.
        /// </summary>
        /// <remarks>
        /// Adds the byte-encoded version of the given ASCII-encoded string to the
        /// buffer.
        /// </remarks>
        public void AppendString(string value)
        {
            AppendLengthPrefixed(RHz.Hf(value));
        }

        /// <summary>
        /// Adds an array of bytes to the packet, which includes encoding the length
        /// of the string and then including all of the characters of the string in
        /// the packet.
        /// </summary>
        /// <remarks>
        /// Adds an array of bytes to the packet, which includes encoding the length
        /// of the string and then including all of the characters of the string in
        /// the packet.
        /// </remarks>
        public virtual void AppendLengthPrefixed(byte[] data)
        {
            this.AppendLengthPrefixed(data, 0, data.Length);
        }

        /// <summary>
        /// Adds a subset of a supplied array of bytes to the packet, which
        /// includes encoding the length of the string and then including all of the
        /// characters of the string in the packet.
        /// </summary>
        /// <remarks>
        /// Adds a subset of a supplied array of bytes starting at a given offset to
        /// the packet, which includes encoding the length of the specified string
        /// and then including all of its specified characters in the packet.
        /// </remarks>
        public void AppendLengthPrefixed(byte[] data, int offset, int length)
        {
            EnsureCapacity(length + 4);
            AppendInt32(length);
            Append(data, offset, length);
        }

        /// <summary>
        /// Adds an array of bytes of the specified length to this buffer, all
        /// initialized to zeroes.
        /// </summary>
        /// <remarks>
        /// Adds an array of bytes of the specified length to this buffer, all
        /// initialized to zeroes.
        /// </remarks>
        public void AppendZeros(int count)
        {
            EnsureCapacity(count);
            Yx.B(buffer, position, count);
            position += count;
            size += count;
        }

        /// <summary>
        /// Adds an array of bytes to the packet with its length encoded, as a
        /// positive number.
        /// </summary>
        /// <remarks>
        /// If the first byte has its high bit set, a zero byte is put in front of
        /// the data and counted in the length, so that the value reads as positive.
        /// </remarks>
        public void AppendMpint(byte[] data, int offset, int length)
        {
            if ((data[offset] & 255) < 128)
            {
                this.AppendLengthPrefixed(data, offset, length);
                return;
            }
            EnsureCapacity(length + 1);
            AppendInt32(length + 1);
            AppendInt8(0);
            Append(data, offset, length);
        }

        /// <summary>
        /// The internal method for making sure that the Packet being parsed has at
        /// least a certain amount of data remaining in the buffer.
        /// </summary>
        /// <remarks>
        /// The internal method for making sure that the Packet being parsed has at
        /// least a certain amount of data remaining in the buffer.
        /// </remarks>
        protected internal void EnsureAvailable(int count)
        {
            if (position + count > size)
            {
                throw new RBi(0, "Packet too short.");
            }
        }

        /// <summary>
        /// Copies the specified amount of bytes into an array at the specified
        /// offset in that array.
        /// </summary>
        /// <remarks>
        /// Copies the specified amount of bytes into an array at the specified
        /// offset in that array.
        /// </remarks>
        public int Read(byte[] target, int offset, int length)
        {
            length = System.Math.Min(size - position, length);
            RBH.Y(buffer, position, target, offset, length);
            position += length;
            return length;
        }

        /// <summary>Returns an array of bytes of the specified length.</summary>
        /// <remarks>Returns an array of bytes of the specified length.</remarks>
        public byte[] ReadBytes(int length)
        {
            EnsureAvailable(length);
            byte[] result = new byte[length];
            Read(result, 0, length);
            return result;
        }

        /// <summary>Returns an array of the bytes up to the end of the valid data.</summary>
        public byte[] ReadRemaining()
        {
            return ReadBytes(size - position);
        }

        /// <summary>
        /// Pulls a zero-terminated ASCII-encoded String from the packet and
        /// returns it.
        /// </summary>
        /// <remarks>
        /// Pulls a zero-terminated ASCII-encoded String from the packet and
        /// returns it.
        /// </remarks>
        public string ReadCString()
        {
            int end = 0;
            end = position;
            for (; end < size && buffer[end] != 0; end++)
            {
            }
            if (end >= size)
            {
                string message = "Could not find null terminator for string.";
                throw new RBi(0, message);
            }
            string result = RHz.NI(buffer, position, end - position);
            position = end + 1;
            return result;
        }

        /// <summary>Returns the next byte in this buffer as a boolean.</summary>
        /// <remarks>Returns the next byte in this buffer as a boolean.</remarks>
        public bool ReadBoolean()
        {
            return ReadByte() != 0;
        }

        /// <summary>Returns the next byte in this buffer as an 8-bit unsigned quantity.</summary>
        /// <remarks>Returns the next byte in this buffer as an 8-bit unsigned quantity.</remarks>
        public byte ReadByte()
        {
            EnsureAvailable(1);
            return buffer[position++];
        }

        /// <summary>
        /// Builds an int, short, or 24-bit int, depending on the value of the
        /// byteCount, which is the number of bytes used to make the int.
        /// </summary>
        /// <remarks>
        /// Builds an int, short, or 24-bit int, depending on the value of the
        /// byteCount, which is the number of bytes used to make the int.
        /// </remarks>
        public long ReadValue(int byteCount)
        {
            EnsureAvailable(byteCount);
            long result = encoder.Et(buffer, position, byteCount);
            position += byteCount;
            return result;
        }

        /// <summary>Returns the integer value encoded in the next two bytes in the buffer.</summary>
        /// <remarks>Returns the integer value encoded in the next two bytes in the buffer.</remarks>
        public short ReadInt16()
        {
            return (short)ReadValue(2);
        }

        /// <summary>Returns the integer value encoded in the next three bytes in the buffer.</summary>
        /// <remarks>Returns the integer value encoded in the next three bytes in the buffer.</remarks>
        public int ReadInt24()
        {
            return (int)ReadValue(3);
        }

        /// <summary>Returns the integer value encoded in the next four bytes in the buffer.</summary>
        /// <remarks>Returns the integer value encoded in the next four bytes in the buffer.</remarks>
        public int ReadInt32()
        {
            return (int)ReadValue(4);
        }

        /// <summary>Returns the integer value encoded in the next eight bytes in the buffer.</summary>
        public long ReadInt64()
        {
            return ReadValue(8);
        }

        /// <summary>Reads length-prefixed bytes and decodes them as specified by the argument.</summary>
        public string ReadLengthPrefixedString(string encoding)
        {
            return RHz.IN(ReadLengthPrefixed(), encoding);
        }

        /// <summary>Reads length-prefixed bytes and decodes them as a string.</summary>
        public string ReadLengthPrefixedString()
        {
            return RHz.HB(ReadLengthPrefixed());
        }

        /// <summary>Reads an array of bytes preceded by its 32-bit length.</summary>
        public virtual byte[] ReadLengthPrefixed()
        {
            return ReadBytes(ReadInt32());
        }

        /// <summary>Reads an array of bytes preceded by its 32-bit length in bits.</summary>
        public virtual byte[] ReadBitLengthPrefixed()
        {
            return ReadBytes((ReadInt32() + 7) / 8);
        }
    }
}
