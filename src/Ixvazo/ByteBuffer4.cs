using System;

namespace Ixvazo
{
/// <summary>
/// Growable byte buffer with a read/write position and a count of valid bytes; the byte order of
/// multi-byte values comes from the codec chosen by CreateCodec.
/// </summary>
internal class ByteBuffer4
{
    /** @brief number of valid bytes in the buffer */
    protected internal int Length = 0;
    /** @brief codec that reads and writes multi-byte values in a given byte order */
    protected internal ByteOrderCodec Codec;
    /** @brief the current read/write position in the buffer */
    protected internal int Position = 0;
    /** @brief whether to allocate half again as much extra room when the buffer
	has to grow */
    protected internal bool GrowByHalf = false;
    /** @brief the actual buffer */
    protected internal byte[] Data = SecurityProvider.EmptyBytes;

    internal ByteBuffer4() : base()
    {
        // Virtual call from the constructor, so a subclass override runs before the subclass
        // constructor body; overrides must not depend on subclass fields.
        Codec = CreateCodec();
    }

    /**
 * Removes a range of bytes from the buffer and moves the position to the end.
 * @param offset the position of the first byte to remove
 * @param count the number of bytes to remove
 */
    public void RemoveRange(int offset, int count)
    {
        // The bound check uses the array size, not Length, so bytes past the valid data can be
        // removed.
        if (offset + count > Data.Length)
            throw new PgpException("");
        // Allocate the shortened buffer
        byte[] remaining = new byte[Data.Length - count];
        if (offset > 0)
        {
            // copy the part of the buffer before the region we're removing
            SystemUtils.CopyElements(Data, 0, remaining, 0, offset);
        }
        // Copies the tail after the removed range; when offset + count equals the array size this
        // copies zero bytes.
        SystemUtils.CopyElements(Data, offset + count, remaining, offset, remaining.Length - offset);
        Data = remaining;
        // Length drops by the number of valid bytes removed, and Position moves to the new end of
        // the valid data.
        Length -= System.Math.Max(0, System.Math.Min(offset + count, Length) - offset);
        Position = Length;
    }

    /**
 * Constructs a buffer with the contents of the data.
 * @param data byte array of data to construct the buffer from
 * @param offset the position in data to begin copying
 * @param length the number of bytes to copy from data
 */
    internal ByteBuffer4(byte[] data, int offset, int length) : this()
    {
        // When the whole array is passed, SetBytes keeps a reference to it rather than copying.
        this.SetBytes(data, offset, length);
    }

    /**
 * Constructs a buffer with a reference to the data, not a copy.
 * The length of the buffer will be set to the length of the data.
 * @param data byte array of data to construct the buffer from
 */
    internal ByteBuffer4(byte[] data) : this(data, 0, data.Length)
    {
    }

    /**
 * Constructor allocates a byte array to store the buffer.
 * @param size the specified buffer size
 */
    internal ByteBuffer4(int size) : this(new byte[size])
    {
        // The array is zero-filled but holds no valid data, so Length is reset after the base
        // constructor set it to the size.
        this.Length = 0;
    }

    /**
 * Constructor allocates a byte array to store the buffer and
 * specifies whether to allocate extra room when the buffer grows.
 * @param size the specified buffer size
 */
    internal ByteBuffer4(int size, bool growByHalf) : this(size)
    {
        this.GrowByHalf = growByHalf;
    }

    /// <summary>
    /// Defaults to big-endian; subclasses override this to change byte order for every read and
    /// write.
    /// </summary>
    protected internal virtual ByteOrderCodec CreateCodec()
    {
        return new BigEndianCodec();
    }

    /**
* Sets the buffer to the specified data.  The buffer
* is not required to be resized.
* @param data byte array of data to buffer
*/
    public void SetData(byte[] data)
    {
        // Stores the caller's array by reference, so later changes by either side are shared.
        Data = data;
        Length = data.Length;
    }

    /**
 * Sets the buffer to the specified data.
 * @param data byte array of data to buffer
 * @param offset offset in data to start copy
 * @param length amount of data to copy
 */
    public void SetBytes(byte[] data, int offset, int length)
    {
        // Only an exact whole-array request keeps the reference; any sub-range goes through a copy
        // helper.
        if (offset == 0 && length == data.Length)
        {
            // trivial
            this.SetData(data);
        }
        else
        {
            this.SetData(StringHelper.CopyRange(data, offset, length));
        }
    }

    public void SetByteAt(int offset, byte value)
    {
        this.Data[offset] = value;
    }

    public byte GetByteAt(int offset)
    {
        return Data[offset];
    }

    /** @brief Places the specified integer into the buffer as a short (16 bits)*/
    public void WriteInt16At(int offset, long value)
    {
        this.Codec.Write(value, Data, offset, 2);
    }

    /** @brief returns the short int at a given position */
    public int ReadInt16At(int offset)
    {
        // Casting to short sign-extends, so bytes 0xFFFF read as -1.
        return (short) this.Codec.Read(Data, offset, 2);
    }

    public int ReadUInt16At(int offset)
    {
        // Masking to 16 bits gives 0 to 65535, so bytes 0xFFFF read as 65535.
        return (int) (this.Codec.Read(Data, offset, 2) & 0xFFFFL);
    }

    /** @brief Places the specified integer into the buffer as an int (32 bits) */
    public void WriteInt32At(int offset, long value)
    {
        this.Codec.Write(value, Data, offset, 4);
    }

    /** @brief returns the int at the given position */
    public int ReadInt32At(int offset)
    {
        // Truncates to 32 bits, so a stored 0xFFFFFFFF reads as -1 here but as 4294967295 from
        // ReadUInt32At.
        return (int) (this.Codec.Read(Data, offset, 4));
    }

    public long ReadUInt32At(int offset)
    {
        return this.Codec.Read(Data, offset, 4);
    }

    /** @brief Places the specified integer into the data as a 3-byte int (24 bits).
 * Because an int is always 32 bits wide (4 bytes) one byte has to
 * be ignored. By default, the MSB is ignored, e.g. 0x00AABBCC is encoded as
 * 0xAABBCC.
 */
    public void WriteInt24At(int offset, int value)
    {
        this.Codec.Write(value, Data, offset, 3);
    }

    /** @brief gets the 3-byte int at the given position */
    public int ReadInt24At(int offset)
    {
        return (int) this.Codec.Read(Data, offset, 3);
    }

    /** Place the specified long into the buffer as an eight byte int */
    public void WriteInt64At(int offset, long value)
    {
        this.Codec.Write(value, Data, offset, 8);
    }

    /** @brief gets the 8-byte value at a given offset */
    public long ReadInt64At(int offset)
    {
        return this.Codec.Read(Data, offset, 8);
    }

    /** @brief Inserts the given data into the buffer */
    public void WriteArrayAt(int offset, byte[] data)
    {
        this.WriteSegmentAt(offset, data, 0, data.Length);
    }

    /** @brief Inserts the specified bytes into the buffer at the beginning offset from data array
 *  at the beginning
 * @param offset position in the buffer to place the data
 * @param data data to insert into the buffer
 * @param begin beginning offset within data to start copy
 * @param length LENGTH of data to copy from data
 */
    public void WriteSegmentAt(int offset, byte[] data, int begin, int length)
    {
        // Writes in place without EnsureCapacity and without changing Length or Position; the
        // target range must already lie within the array.
        SystemUtils.CopyElements(data, begin, Data, offset, length);
    }

    /** @brief returns an array of bytes from the buffer requested
 * @param offset beginning to start copy
 * @param length amount of data to copy
 * */
    public byte[] ExtractBytes(int offset, int length)
    {
        return StringHelper.CopyRange(Data, offset, length);
    }

    /**
     * Returns the number of valid bytes in the buffer.
     *
     * @return the length of the data in the buffer
     */

    public virtual int GetLength()
    {
        return this.Length;
    }

    /**
 * Gets data from 'offset' in the buffer up to the requested
 * length.  If the length specified is greater than the length
 * of the buffer, then as much data will be returned as will
 * fit in the buffer passed.
 * @param offset the position in the buffer to begin the get
 * @param length the amount of data requested to be gotten
 * @param data the data buffer passed to hold the data returned
 * @param dataOffset the offset in the data buffer passed to place data
 */
    public virtual void CopyTo(int offset, int length, byte[] data, int dataOffset)
    {
        // Clamps to the valid bytes after offset, then to the room in the destination, so an
        // oversized request copies less instead of failing.
        length = System.Math.Min(Length - offset, length);
        length = System.Math.Min(data.Length - dataOffset, length);
        SystemUtils.CopyElements(Data, offset, data, dataOffset, length);
    }

    /**
 * Gets the current position in the buffer that the next
 * read will try to take data from.
 * @return the position in the buffer of the "next" data
 */
    public int GetPosition()
    {
        return this.Position;
    }

    /**
 * Sets the current position in the buffer - makes sense in
 * conjunction with the read calls.
 * @param position the position in the buffer to set the current position to
 */
    public void SetPosition(int position)
    {
        this.Position = position;
    }

    public void Advance(int count)
    {
        this.Position += count;
    }

    /**
 * Resets the buffer reference to an empty array, length and current
 * pointer to zero.
 */
    public void Reset()
    {
        this.Data = SecurityProvider.EmptyBytes;
        this.Length = this.Position = 0;
    }

    /**
 * Resets the current position to 0 so that the buffer can be
 * reused without creating a new object.
 */
    public void ResetPosition()
    {
        this.Position = 0;
    }

    /**
 * Returns the number of bytes between the current position and the
 * end of the buffer.  This is the number of bytes that can safely
 * be read from this buffer.
 * @return the number of remaining bytes
 */
    public int GetRemaining()
    {
        // Counts against Length, not the array size, so spare capacity is never reported as
        // readable.
        return this.GetLength() - this.GetPosition();
    }

    /**
* Returns the valid data of the buffer as an array of bytes.  If the
* buffer is exactly filled, the buffer itself is returned; otherwise
* a copy of the valid data.
* @return the data in the buffer
*/
    public virtual byte[] ToArray()
    {
        // Returns the internal array when it is exactly full, so the caller then shares it with
        // the buffer.
        if (Length == Data.Length)
            return this.Data;
        else
            return StringHelper.CopyRange(Data, 0, Length);
    }

    /**
	 * Returns the buffer itself.
 * Only use this when you know you will no longer modify the data in this
 * buffer and DO NOT modify the returned value.
 * @return a reference to the data in the buffer
 */

    public byte[] GetData()
    {
        return this.Data;
    }

    public byte[] CopyFrom(int offset)
    {
        return StringHelper.CopyRange(Data, offset, Length - offset);
    }

    protected internal void EnsureCapacity(int count)
    {
/* If there isn't enough room in the buffer, it is always expanded */

        int missing = Position + count - Data.Length;

        // Example with GrowByHalf: size 10, Position 10, count 6 gives missing 6 and a new size of
        // 16 + 8 = 24.
        if (missing > 0)
        {
            byte[] grown;

            if (GrowByHalf)
            {
                // Expand it by 50% - some extra to reduce chance of multiple expansions
                grown = new byte[Data.Length + missing + ((Data.Length + missing) / 2)];
                // Only bytes before Position survive the resize; valid bytes beyond Position are
                // dropped.
                SystemUtils.CopyElements(Data, 0, grown, 0, Position);
                Data = grown;
                return;
            }
            else
            {
                grown = new byte[Data.Length + missing];
                SystemUtils.CopyElements(Data, 0, grown, 0, Position);
                Data = grown;
            }
        }
    }

    /**
* Copies the data from the byte array into the buffer.  If the size
* will make the data stored in the buffer larger that the buffer can
* hold, the buffer will be expanded to hold all the data - i.e. we
* can continue to add things to the end until the VM runs out of
* memory to allocate.
* @param data byte array of data to put into the packet
*/
    public void AppendBytes(byte[] data)
    {
        this.AppendSegment(data, 0, data.Length);
    }

    /**
 * Copies the data from the byte array into the buffer.  If the size
 * will make the data stored in the buffer larger that the buffer can
 * hold, the buffer will be expanded to hold all the data - i.e. we
 * can continue to add things to the end until the VM runs out of
 * memory to allocate.
 * @param data byte array of data to put into the packet
 * @param offset the offset in data to start copying from
 * @param length the amount of data to copy from data array
 */
    public void AppendSegment(byte[] data, int offset, int length)
    {
        EnsureCapacity(length);

        SystemUtils.CopyElements(data, offset, Data, Position, length);
        // Position and Length advance together, which assumes appends happen at the end of the
        // valid data.
        Position += length;
        Length += length;
    }

    public void AppendCString(string text)
    {
        byte[] bytes = StringHelper.GetBytes(text);
        int end = 0;
        // Stops at the first zero byte, so text with an embedded zero is cut there.
        while (end < bytes.Length && bytes[end] != 0)
            end++;
        AppendSegment(bytes, 0, end);
        // Adds a terminator only when none was found; if the text had a zero byte, the cut is
        // written with no terminator.
        if (end == bytes.Length)
            AppendByteInt(0);
    }

    public void AppendBool(bool value)
    {
        this.AppendByte((byte) (value ? 1 : 0));
    }

    public void AppendByteInt(int value)
    {
        this.AppendByte((byte) value);
    }

    public void AppendByte(byte value)
    {
        this.EnsureCapacity(1);
        this.Data[this.Position++] = value;
        this.Length++;
    }

    public void AppendUInt16(int value)
    {
        this.AppendValue(value, 2);
    }

    public void AppendInt16(short value)
    {
        this.AppendValue(value, 2);
    }

    public void AppendInt16Wide(long value)
    {
        this.AppendValue(value, 2);
    }

    public void AppendInt24(int value)
    {
        this.AppendValue(value, 3);
    }

    public void AppendInt32(int value)
    {
        this.AppendValue(value, 4);
    }

    public void AppendInt32Wide(long value)
    {
        this.AppendValue(value, 4);
    }

    public void AppendInt64(long value)
    {
        this.AppendValue(value, 8);
    }

    private void AppendValue(long value, int size)
    {
        EnsureCapacity(size);
        this.Codec.Write(value, this.Data, this.Position, size);
        this.Position += size;
        this.Length += size;
    }

    public void AppendEncoded(string text, int offset, int length)
    {
        byte[] bytes = StringHelper.GetBytes(StringHelper.Substring(text, offset, length));
        AppendPrefixed(bytes);
    }

    /** @brief Appends a length-prefixed string in the given encoding to the buffer */
    public void AppendNamedString(string text, string encoding)
    {
        AppendPrefixed(StringHelper.GetBytes(text, encoding));
    }

    /** @brief Appends a length-prefixed UTF8 encoded string to the buffer */
    public void AppendString(string text)
    {
        AppendPrefixed(StringHelper.GetBytes(text));
    }

    public virtual void AppendPrefixed(byte[] data)
    {
        this.AppendLengthPrefixed(data, 0, data.Length);
    }

    public void AppendLengthPrefixed(byte[] data, int offset, int length)
    {
        // Reserves room for the 4-byte length prefix and the data at once, so AppendInt32 and
        // AppendSegment don't grow separately.
        EnsureCapacity(length + 4);
        this.AppendInt32(length);
        this.AppendSegment(data, offset, length);
    }

    public void AppendZeros(int count)
    {
        EnsureCapacity(count);
        // Despite the name, the new bytes are filled by FillRandomRange, not with zeros.
        CryptoUtilities.FillRandomRange(Data, Position, count);
        Position += count;
        Length += count;
    }

    public void AppendSizedBytes(byte[] data, int offset, int length)
    {
        // When the first byte has its top bit set, a zero byte is put in front and counted in the
        // prefix. For example, 2 bytes 0x80 0x01 are written as length 3, then 00 80 01. This
        // keeps the value from reading as negative in a signed big-endian integer. Requires length
        // of at least 1, since data[offset] is always read.
        if ((data[offset] & 0xff) < 0x80)
        {
            this.AppendLengthPrefixed(data, offset, length);
        }
        else
        {
            // Reserves only length + 1 bytes, but 4 + 1 + length are written; the later appends
            // grow the buffer as needed.
            EnsureCapacity(length + 1);
            this.AppendInt32(length + 1);
            this.AppendByteInt(0);
            this.AppendSegment(data, offset, length);
        }
    }

    protected internal void EnsureReadable(int count)
    {
        // Reads are bounded by Length, not the array size; failure raises the packet-too-short
        // error.
        if (this.Position + count > this.Length)
            throw new PgpException(0, "Packet too short.");
    }

    public int ReadInto(byte[] data, int offset, int length)
    {
        // Never fails; copies at most the remaining valid bytes and returns how many were copied.
        length = System.Math.Min(this.Length - this.Position, length);
        SystemUtils.CopyElements(this.Data, this.Position, data, offset, length);
        this.Position += length;
        return length;
    }

    public byte[] ReadBytes(int count)
    {
        // Checks up front, so a ReadBytes call either gets all count bytes or throws without
        // moving Position.
        this.EnsureReadable(count);
        byte[] data = new byte[count];
        this.ReadInto(data, 0, count);
        return data;
    }

    public byte[] ReadRemaining()
    {
        return ReadBytes(Length - Position);
    }

    public string ReadCString()
    {
        int end = 0;
        for (end = this.Position; end < this.Length && this.Data[end] != 0; end++)
        {
        }
        // The loop stops at Length at the latest; reaching Length means no terminator was found.
        if (end >= this.Length)
        {
            string message = "Could not find null terminator for string.";
            throw new PgpException(0, message);
        }
        string text = StringHelper.GetUtf8String(this.Data, this.Position, end - this.Position);
        // Skips the terminator byte.
        this.Position = end + 1;
        return text;
    }

    public bool ReadBool()
    {
        return (this.ReadByte() != 0);
    }

    public byte ReadByte()
    {
        this.EnsureReadable(1);
        return this.Data[this.Position++];
    }

    public long ReadValue(int size)
    {
        this.EnsureReadable(size);
        long value = this.Codec.Read(this.Data, this.Position, size);
        this.Position += size;
        return value;
    }

    public short ReadInt16()
    {
        return (short) this.ReadValue(2);
    }

    public int ReadInt24()
    {
        return (int) this.ReadValue(3);
    }

    public int ReadInt32()
    {
        return (int) this.ReadValue(4);
    }

    public long ReadInt64()
    {
        return this.ReadValue(8);
    }

    public string ReadEncoded(string encoding)
    {
        return StringHelper.Decode(this.ReadLengthPrefixed(), encoding);
    }

    public string ReadString()
    {
        return StringHelper.GetString(this.ReadLengthPrefixed());
    }

    public virtual byte[] ReadLengthPrefixed()
    {
        // The 32-bit length is read as signed; a negative value makes the bounds check pass and
        // the array allocation fail.
        return this.ReadBytes(this.ReadInt32());
    }

    public virtual byte[] ReadBitPrefixed()
    {
        // The prefix is a bit count rounded up to whole bytes; for example 9 bits reads 2 bytes.
        return this.ReadBytes((this.ReadInt32() + 7) / 8);
    }
}
}
