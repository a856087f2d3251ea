/*
 * Growable byte buffer for building and parsing packets: each write copies at Position and
 * advances both Position and DataLength, while reads move Position forward and check it against
 * DataLength. Text fields are written fixed-width, numbers big-endian and counted data behind a
 * four-byte length. A buffer made with reserveHeader starts with four placeholder bytes that
 * WriteLengthHeader later fills with the total length. Rng is shared by all instances and used
 * only by WriteRandomBytes.
 */
namespace Ixvazo
{
    using System;
    using System.Security.Cryptography;

    internal sealed class PacketBuffer
    {
        /// <summary>
        /// Stays null when creating the generator throws, because the static constructor swallows
        /// the exception.
        /// </summary>
        protected internal static RandomNumberGenerator Rng = null;
        protected internal const int LengthSize = 4;
        protected internal int DataLength;
        protected internal int Position;

        protected internal byte[] Data = SecurityProvider.EmptyBytes;

        /// <summary>
        /// Example: 1 and 44 give 300; the masks keep each input within 0 to 255.
        /// </summary>
        public static int JoinBytes(byte high, byte low) =>
            // Return the two bytes concatenated into an int.
            ((high & 255) << 8) | (low & 255);

        static PacketBuffer()
        {
            try
            {
                Rng = CryptoUtilities.CreateRandomNumberGenerator();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The four zero bytes are placeholders that WriteLengthHeader overwrites once the packet
        /// is complete; PayloadLength subtracts them.
        /// </summary>
        internal PacketBuffer(bool reserveHeader)
        {
            if (reserveHeader)
            {
                WriteBytes(new byte[LengthSize]);
            }
            else
            {
                Data = SecurityProvider.EmptyBytes;
            }
        }

        public byte[] GetData() => Data;

        internal void Reset()
        {
            Position = 0;
            DataLength = 0;
            Data = SecurityProvider.EmptyBytes;
        }

        public void SetData(byte[] data)
        {
            Data = data;
            DataLength = data.Length;
        }

        public int PayloadLength() => DataLength - LengthSize;

        /// <summary>
        /// Returns the backing array itself when it has no unused tail, so the caller then shares
        /// it; otherwise a copy of the first DataLength bytes.
        /// </summary>
        public byte[] ToArray()
        {
            if (DataLength == Data.Length)
            {
                return Data;
            }
            return StringHelper.CopyRange(Data, 0, DataLength);
        }

        public byte[] Slice(int start, int end) => StringHelper.CopyRange(Data, start, end);

        public int GetPosition() => Position;

        /// <summary>
        /// Overwrites the first four bytes with a marker byte and the low 24 bits of the whole
        /// array length, header included, big-endian: a 300-byte array ends the header with 0, 1
        /// and 44.
        /// </summary>
        public void WriteLengthHeader()
        {
            byte[] header = new byte[] { 16, (byte)((Data.Length & 16711680L) >> 16), (byte)((Data.Length & 65280L) >> 8), (byte)(Data.Length & 255L) };
            for (int index = 0; index < header.Length; index++)
            {
                Data[index] = header[index];
            }
        }

        /// <summary>
        /// Grows to exactly DataLength + count with no slack: DataLength 10 in a 12-byte array
        /// asking for 5 more gives a 15-byte array. Only the first DataLength bytes are carried
        /// over.
        /// </summary>
        protected internal void EnsureCapacity(int count)
        {
            int missing = ((DataLength + count) - Data.Length);
            if (missing > 0)
            {
                byte[] grown = new byte[DataLength + missing];
                SystemUtils.CopyElements(Data, 0, grown, 0, DataLength);
                Data = grown;
            }
        }

        public void WriteBytes(byte[] bytes) => WriteRange(bytes, 0, bytes.Length);

        public void WriteRange(byte[] bytes, int offset, int count)
        {
            EnsureCapacity(count);
            SystemUtils.CopyElements(bytes, offset, Data, Position, count);
            Position += count;
            DataLength += count;
        }

        public void WriteString(string text)
        {
            byte[] bytes = StringHelper.GetBytes(text);
            EnsureCapacity(bytes.Length);
            WriteBytes(bytes);
        }

        /// <summary>
        /// Pads on the right with spaces, so AB at width 4 becomes "AB  "; a value with more
        /// characters than width throws PgpException 202 naming the field instead of being
        /// truncated.
        /// </summary>
        public void WriteFixedString(string value, int width, string fieldName)
        {
            if (value.Length > width)
            {
                throw new PgpException(202, fieldName + " is too long.  Must be no larger than " + width.ToString() + " characters.");
            }
            while (value.Length < width)
            {
                value += " ";
            }
            WriteString(value);
        }

        /// <summary>
        /// Pads on the left with zeros, so 42 at width 5 becomes 00042; more digits than width
        /// throws PgpException 202.
        /// </summary>
        public void WriteFixedNumber(long value, int width, string fieldName)
        {
            string text = value.ToString() ?? "";
            if (text.Length > width)
            {
                throw new PgpException(202, fieldName + " value is too large.");
            }
            while (text.Length < width)
            {
                text = "0" + text;
            }
            WriteString(text);
        }

        public void WriteBool(bool value) => WriteByte((byte)(value ? 1 : 0));

        public void WriteUnsignedByte(int value) => WriteByte((byte)value);

        public void WriteByte(byte value)
        {
            EnsureCapacity(1);
            Data[Position++] = value;
            DataLength++;
        }

        public void WriteUInt16(int value) => WriteNumber(value, 2);

        public void WriteInt16(short value) => WriteNumber(value, 2);

        public void WriteInt32(int value) => WriteNumber(value, 4);

        public void WriteInt64(long value) => WriteNumber(value, 8);

        private void WriteNumber(long value, int size)
        {
            EnsureCapacity(size);
            PutBigEndian(value, Data, Position, size);
            Position += size;
            DataLength += size;
        }

        /// <summary>
        /// Writes the low byte at the last position and shifts right, so 300 with size 2 becomes 1,
        /// 44; bits beyond size bytes are dropped.
        /// </summary>
        public static void PutBigEndian(long value, byte[] target, int offset, int size)
        {
            int index = offset + (size - 1);
            while (index >= offset)
            {
                target[index] = (byte)(value & 255L);
                index--;
                value >>= 8;
            }
        }

        public void WriteCountedString(string text) => WriteBuffer(StringHelper.GetBytes(text));

        public void WriteBuffer(byte[] bytes) => WriteLengthPrefixedRange(bytes, 0, bytes.Length);

        /// <summary>
        /// Writes a four-byte big-endian count and then the bytes, the form ReadCountedBytes reads
        /// back.
        /// </summary>
        public void WriteLengthPrefixedRange(byte[] bytes, int offset, int count)
        {
            EnsureCapacity(count + 4);
            WriteInt32(count);
            WriteRange(bytes, offset, count);
        }

        /// <summary>
        /// Each zero byte is replaced by its index masked to a byte, so a zero remains only where
        /// index &amp; 255 is itself zero.
        /// </summary>
        public void WriteRandomBytes(int count)
        {
            EnsureCapacity(count);
            byte[] random = new byte[count];
            // Rng is null if its creation failed in the static constructor, and this call then
            // throws.
            Rng.GetBytes(random);
            for (int index = 0; index < random.Length; index++)
            {
                if (random[index] == 0)
                {
                    random[index] = (byte)(index & 255);
                }
            }
            SystemUtils.CopyElements(random, 0, Data, Position, count);
            Position += count;
            DataLength += count;
        }

        protected internal void EnsureAvailable(int count)
        {
            if ((Position + count) > DataLength)
            {
                throw new PgpException(0, "Packet too short.");
            }
        }

        public byte[] ReadBytes(int count)
        {
            EnsureAvailable(count);
            byte[] result = new byte[count];
            ReadInto(result, 0, count);
            return result;
        }

        /// <summary>
        /// Copies at most what remains after Position and returns the number copied, which can be
        /// less than asked; ReadBytes checks availability first, so its array is always filled.
        /// </summary>
        public int ReadInto(byte[] target, int offset, int count)
        {
            count = Math.Min((DataLength - Position), count);
            SystemUtils.CopyElements(Data, Position, target, offset, count);
            Position += count;
            return count;
        }

        /// <summary>
        /// Decodes UTF-8 up to a zero byte and steps past the terminator; with no zero before
        /// DataLength it throws and Position is unchanged.
        /// </summary>
        public string ReadString()
        {
            int end = 0;
            end = Position;
            while (end < DataLength && Data[end] != 0)
            {
                end++;
            }
            if (end >= DataLength)
            {
                string message = "Could not find null terminator for string.";
                throw new PgpException(0, message);
            }
            string result = StringHelper.GetUtf8String(Data, Position, end - Position);
            Position = end + 1;
            return result;
        }

        public bool ReadBool() => ReadByte() != 0;

        public byte ReadByte()
        {
            EnsureAvailable(1);
            return Data[Position++];
        }

        /// <summary>
        /// Indexes the array directly, ignoring Position and DataLength.
        /// </summary>
        public byte PeekByte(int index) => Data[index];

        private long ReadNumber(int size)
        {
            EnsureAvailable(size);
            long value = StringHelper.BytesToInt(Data, Position, size);
            Position += size;
            return value;
        }

        public short ReadInt16() => (short)ReadNumber(2);

        public int ReadInt32() => (int)ReadNumber(4);

        public long ReadInt64() => ReadNumber(8);

        public byte[] ReadCountedBytes() => ReadBytes(ReadInt32());

        public string ReadCountedString() => StringHelper.GetString(ReadCountedBytes());

        public string ReadRemainingText() => StringHelper.ToText(Data);

        /// <summary>
        /// Deletes the bytes from start up to end within the part before Position by shifting the
        /// rest down; DataLength is not reduced. An invalid or empty range does nothing, and this
        /// is returned for chaining.
        /// </summary>
        internal PacketBuffer RemoveRange(int start, int end)
        {
            if (0 <= start && start < end && end <= Position)
            {
                SystemUtils.CopyElements(Data, end, Data, start, (Position - end));
                Position -= (end - start);
            }
            return this;
        }
    }
}
