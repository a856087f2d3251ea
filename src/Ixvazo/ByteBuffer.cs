/*
 * Holds a growable byte array plus a count of live bytes, so data can be built by assigning,
 * appending, removing and replacing in place, then searched or decoded. Add methods assign when
 * the buffer is empty and append otherwise. Every Append method goes through EnsureCapacity, which
 * grows storage to a quarter more than needed. Text uses the charset set by WithCharset, except
 * ToText, which uses the default encoding. The static helpers search and compare plain arrays, and
 * the instance finders reuse them with the live count as the end.
 */
using System;

namespace Ixvazo
{
    internal sealed class ByteBuffer
    {
        /// <summary>
        /// Backing storage whose length is the capacity, usually larger than the live count;
        /// EnsureCapacity replaces it with a new array rather than resizing it.
        /// </summary>
        private byte[] data;
        /// <summary>
        /// Number of live bytes at the front of data; appends write at this index and then advance
        /// it.
        /// </summary>
        private int length;
        /// <summary>
        /// Capacity that Reset restores, or -1 when none was given; only the int constructor sets
        /// it.
        /// </summary>
        private int fixedCapacity = -1;
        /// <summary>
        /// When true, EnsureCapacity forces a full garbage collection after each reallocation.
        /// </summary>
        private bool collectOnGrow;
        /// <summary>
        /// Charset name used by AssignText, AddText, GetText and GetTextRange; it starts as the
        /// default encoding's web name.
        /// </summary>
        private string charset = TextCodec.GetDefaultEncoding().WebName;

        public void SetCollectOnGrow(bool enabled) { collectOnGrow = enabled; }

        /// <summary>
        /// Starts with 256 bytes of capacity and no fixed capacity.
        /// </summary>
        internal ByteBuffer()
        {
            this.data = new byte[256];
        }

        /// <summary>
        /// Encodes with the default encoding, then copies through the array constructor.
        /// </summary>
        internal ByteBuffer(string text): this(TextCodec.GetBytes15(text))
        { }

        internal ByteBuffer(byte[] source): this(source, 0, source.Length)
        { }

        /// <summary>
        /// data is still null here, so Assign always allocates a clamped copy of the range, and
        /// capacity equals the copied count.
        /// </summary>
        internal ByteBuffer(byte[] source, int offset, int count)
        {
            this.fixedCapacity = -1;
            this.Assign(source, offset, count);
        }

        /// <summary>
        /// Records the capacity so Reset can shrink back to it after growth.
        /// </summary>
        internal ByteBuffer(int capacity)
        {
            this.data = new byte[capacity];
            this.fixedCapacity = capacity;
        }

        /// <summary>
        /// Returns this so it can be chained after construction; the name must be resolvable by
        /// Encoding.GetEncoding when text is later encoded or decoded.
        /// </summary>
        internal ByteBuffer WithCharset(string name)
        {
            this.charset = name;
            return this;
        }

        /// <summary>
        /// Only the count is cleared, not the bytes. With a fixed capacity, an array whose size
        /// differs from it is replaced by a fresh one of that size.
        /// </summary>
        internal void Reset()
        {
            length = 0;
            if (fixedCapacity != -1)
            {
                if (data.Length != fixedCapacity)
                { data = new byte[fixedCapacity]; }
            }
        }

        /// <summary>
        /// When the current array is strictly larger than count, the bytes are copied into it at
        /// index 0 and capacity is kept. Otherwise CopyRange makes a new array, clamping offset and
        /// count to the source. Example: with a 256-byte array, Assign(src, 0, 100) reuses it while
        /// Assign(src, 0, 256) allocates.
        /// </summary>
        internal ByteBuffer Assign(byte[] source, int offset, int count)
        {
            if (data != null && data.Length > count)
            { Clock.CopyArray(source, offset, data, 0, count); }
            else
            {data = TextCodec.CopyRange(source, offset, count); }
           length = count;
            return this;
        }

        internal ByteBuffer AssignFirst(byte[] source, int count)
        {
            return Assign(source, 0, count);
        }

        internal ByteBuffer AssignAll(byte[] source)
        {
            return this.AssignFirst(source, source.Length);
        }

        internal ByteBuffer AssignText(string text)
        {
            return this.AssignAll(TextCodec.GetBytes14(text, this.charset));
        }

        /// <summary>
        /// An empty buffer is assigned, so the array can be reused or replaced without a shift;
        /// both paths leave the same bytes.
        /// </summary>
        internal ByteBuffer Add(byte[] source)
        {
            if (length != 0)
            { return this.Append(source); }
            return this.AssignAll(source);
        }

        /// <summary>
        /// AppendRange takes an end index, hence offset + count.
        /// </summary>
        internal ByteBuffer AddRange(byte[] source, int offset, int count)
        {
            if (length != 0)
            { return this.AppendRange(source, offset, offset + count); }
            return this.Assign(source, offset, count);
        }

        /// <summary>
        /// Takes a copy of the other buffer's live bytes first, so adding a buffer to itself
        /// appends a fixed snapshot.
        /// </summary>
        internal ByteBuffer AddBuffer(ByteBuffer other)
        {
            Append(other.ToArray());
            return this;
        }

        internal ByteBuffer AddText(string text)
        {
            return this.Append(TextCodec.GetBytes14(text, this.charset));
        }

        internal ByteBuffer Append(byte[] source)
        {
            return this.AppendRange(source, 0, source.Length);
        }

        /// <summary>
        /// Copies source from start up to end (exclusive) after the live bytes; a null source
        /// leaves the buffer unchanged.
        /// </summary>
        internal ByteBuffer AppendRange(byte[] source, int start, int end)
        {
            if (source != null)
            {
                int count = end - start;
                this.EnsureCapacity(count);
                Clock.CopyArray(source, start, data, this.length, count);
                this.length += count;
            }
            return this;
        }

        /// <summary>
        /// Uses the least-significant-first minimal form, e.g. 0x1234 appends 34 12 and 0 appends a
        /// single zero byte.
        /// </summary>
        internal ByteBuffer AppendInt32(int value)
        {
            return this.Append(TextCodec.ToMinimalBytes(value));
        }

        /// <summary>
        /// Big-endian in size bytes, at most four, e.g. (0x0102, 3) appends 00 01 02.
        /// </summary>
        internal ByteBuffer AppendInt(int value, int size)
        {
            return this.Append(TextCodec.ToBytes(value, size));
        }

        /// <summary>
        /// Always eight bytes, most significant first.
        /// </summary>
        internal ByteBuffer AppendInt64(long value)
        {
            return this.Append(TextCodec.EncodeBigEndian(value, 8));
        }

        /// <summary>
        /// Values with the top bit set turn negative in the cast and so encode as four bytes.
        /// </summary>
        private ByteBuffer AppendUInt32(uint value)
        {
            return this.Append(TextCodec.ToMinimalBytes((int)value));
        }

        internal ByteBuffer AppendByte(byte value)
        {
            this.EnsureCapacity(1);
            data[length++] = value;
            return this;
        }

        /// <summary>
        /// Moves the bytes after end down to start and shrinks the count; end is exclusive, and
        /// empty, reversed or out-of-count ranges are ignored. Example: length 10 with
        /// RemoveRange(2, 5) moves bytes 5..9 to 2..6 and leaves length 7.
        /// </summary>
        internal ByteBuffer RemoveRange(int start, int end)
        {
            if (start >= 0 && start < end && end <= length)
            {
                Clock.CopyArray(data, end, data, start, length - end);
                length -= end - start;
            }
            return this;
        }

        /// <summary>
        /// Truncates at start; a start at or past the live count changes nothing.
        /// </summary>
        internal ByteBuffer RemoveFrom(int start)
        {
            return this.RemoveRange(start, length);
        }
        
        /// <summary>
        /// For each match at or after start, the tail is moved by the size difference and then the
        /// replacement is written. The search resumes just past the replacement, so replaced bytes
        /// are never matched again. Example: "aXb" with pattern "X" and replacement "YY" finds 1,
        /// moves the tail from 2 to 3 with delta 1, and yields "aYYb" with length 4. An empty
        /// pattern finds nothing.
        /// </summary>
        internal ByteBuffer ReplaceAll(byte[] pattern, byte[] replacement, int start)
        {
            if (start >= 0 && start < length)
            {
                while (true)
                {
                    int found = this.FindFrom(pattern, start);
                    if (found == -1)
                    {
                        break;
                    }
                    int tailFrom = found + pattern.Length;
                    int tailTo = found + replacement.Length;
                    int delta = tailTo - tailFrom;
                    // delta is negative for a shorter replacement; then nothing grows and the tail
                    // moves left.
                    this.EnsureCapacity(delta);
                    // The tail must move before the replacement is written, or a longer
                    // replacement would overwrite bytes not yet moved.
                    Clock.CopyArray(data, tailFrom, data, tailTo, length - tailFrom);
                    Clock.CopyArray(replacement, 0, data, found, replacement.Length);
                    start = found + replacement.Length;
                    // length is updated only after the tail copy, which sizes itself from the old
                    // count.
                    length += delta;
                }
            }
            return this;
        }

        internal ByteBuffer Replace(byte[] pattern, byte[] replacement)
        {
            return this.ReplaceAll(pattern, replacement, 0);
        }

        /// <summary>
        /// Example: length 256 plus 10 needs 266 and allocates 266 + 66 = 332, copying only the
        /// live bytes. Requests that already fit, including zero or negative extras, change
        /// nothing.
        /// </summary>
        private void EnsureCapacity(int extra)
        {
            int required = length + extra;
            if (data.Length < required)
            {
                byte[] grown = new byte[required + required / 4];
                Clock.CopyArray(data, 0, grown, 0, length);
                data = grown;
                if (collectOnGrow)
                {
                    GC.Collect();
                }
            }
        }

        /// <summary>
        /// An empty prefix always matches.
        /// </summary>
        internal static bool StartsWith(byte[] source, byte[] prefix)
        {
            if (source.Length < prefix.Length)
            {
                return false;
            }
            for (int f = 0; f < prefix.Length; f++)
            {
                if (source[f] != prefix[f])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// f counts from each end, so f = 1 compares the two final bytes.
        /// </summary>
        internal static bool EndsWith(byte[] source, byte[] suffix)
        {
            if (source.Length < suffix.Length)
            {
                return false;
            }
            for (int f = 1; f <= suffix.Length; f++)
            {
                if (source[source.Length - f] != suffix[suffix.Length - f])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The end passed here is source.Length; IndexOfRange keeps the whole pattern before it.
        /// </summary>
        internal static int IndexOfFrom(byte[] source, byte[] pattern, int start)
        {
            return ByteBuffer.IndexOfRange(source, pattern, start, source.Length);
        }

        /// <summary>
        /// The match must end before end (exclusive). limit is one past the last start where the
        /// pattern fits, e.g. end 5 and a 2-byte pattern give limit 4, so starts 0 to 3 are tried.
        /// A candidate is found by its first byte and then checked byte by byte. Returns the first
        /// match, or -1, which is also the result for an empty pattern.
        /// </summary>
        internal static int IndexOfRange(byte[] source, byte[] pattern, int start, int end)
        {
            int limit = end - pattern.Length + 1;
            if (pattern.Length == 0 || limit < 0)
            {
                return -1;
            }
            byte first = pattern[0];
            for (int pos = start; pos < limit; pos++)
            {
                if (source[pos] == first)
                {
                    int matched = 1;
                    for (; matched < pattern.Length; matched++)
                    {
                        if (source[pos + matched] != pattern[matched])
                        {
                            break;
                        }
                    }
                    if (matched == pattern.Length)
                    {
                        return pos;
                    }
                }
            }
            return -1;
        }

        internal static int IndexOf(byte[] source, byte[] pattern)
        {
            return ByteBuffer.IndexOfRange(source, pattern, 0, source.Length);
        }

        /// <summary>
        /// Bounded by the live count, so leftover bytes past it never match.
        /// </summary>
        internal int FindFrom(byte[] pattern, int start)
        {
            return ByteBuffer.IndexOfRange(data, pattern, start, this.length);
        }

        /// <summary>
        /// end is used as given, not capped at the live count.
        /// </summary>
        internal int FindInRange(byte[] pattern, int start, int end)
        {
            return IndexOfRange(data, pattern, start, end);
        }

        internal int Find(byte[] pattern)
        {
            return IndexOfRange(data, pattern, 0, this.length);
        }

        /// <summary>
        /// Finds the last match that ends at or before index start and begins above stop; pattern
        /// must be non-empty because its first byte is read. start first moves back to the last
        /// position where the whole pattern fits, e.g. start 4 with a 2-byte pattern scans from 3
        /// downward. A stop of -1 lets index 0 be tried.
        /// </summary>
        internal static int LastIndexOfRange(byte[] source, byte[] pattern, int start, int stop)
        {
            start -= pattern.Length - 1;
            if (start < 0)
            {
                return -1;
            }
            byte first = pattern[0];
            for (int pos = start; pos > stop; pos--)
            {
                if (source[pos] == first)
                {
                    int matched = 1;
                    for (; matched < pattern.Length; matched++)
                    {
                        if (source[pos + matched] != pattern[matched])
                        {
                            break;
                        }
                    }
                    if (matched == pattern.Length)
                    {
                        return pos;
                    }
                }
            }
            return -1;
        }

        internal static int LastIndexOf(byte[] source, byte[] pattern)
        {
            // The start passed here is the last index of the array, and LastIndexOfRange moves it
            // back so the whole pattern fits.
            return ByteBuffer.LastIndexOfRange(source, pattern, source.Length - 1, -1);
        }

        /// <summary>
        /// start is the last index a match may cover; the scan runs down to index 0.
        /// </summary>
        internal int LastIndexOfFrom(byte[] pattern, int start)
        {
            return ByteBuffer.LastIndexOfRange(data, pattern, start, -1);
        }

        /// <summary>
        /// Starts at the last live byte, so leftovers past the count are not searched.
        /// </summary>
        internal int FindLast(byte[] pattern)
        {
            return LastIndexOfRange(data, pattern, length - 1, -1);
        }

        /// <summary>
        /// Not checked against the live count; indexes past it read leftover bytes.
        /// </summary>
        internal byte GetByte(int index)
        {            
            return data[index];
        }

        /// <summary>
        /// A new array holding exactly the live bytes.
        /// </summary>
        internal byte[] ToArray()
        {
            byte[] result = new byte[length];
            Clock.CopyArray(data, 0, result, 0, length);
            return result;
        }

        /// <summary>
        /// end is exclusive and not checked against the live count.
        /// </summary>
        internal byte[] Slice(int start, int end)
        {
            byte[] result = new byte[end - start];
            Clock.CopyArray(data, start, result, 0, end - start);
            return result;
        }

        internal byte[] SliceFrom(int start)
        {
            return Slice(start, length);
        }

        internal int GetLength()
        {
            return length;
        }

        /// <summary>
        /// Returns the backing array itself. It is usually longer than GetLength and is replaced on
        /// growth, so a held reference can go stale.
        /// </summary>
        internal byte[] GetBuffer()
        {
            return data;
        }

        /// <summary>
        /// Two nulls compare unequal here, unlike TextCodec.ContentEquals.
        /// </summary>
        internal static bool ArrayEquals(byte[] first, byte[] second)
        {
            if (first == null || second == null || first.Length != second.Length)
            {
                return false;
            }
            for (int f = 0; f < first.Length; f++)
            {
                if (first[f] != second[f])
                {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Negative offsets count as 0. Both arrays must also have the same number of bytes from
        /// their offsets on before count bytes are compared, e.g. lengths 10 and 8 with offsets 2
        /// and 0 pass that test.
        /// </summary>
        internal static bool RegionEquals(byte[] first, int firstOffset, byte[] second, int secondOffset, int count)
        {
            if (first == null || second == null)
            {
                return false;
            }
            if (firstOffset < 0)
            {
                firstOffset = 0;
            }
            if (secondOffset < 0)
            {
                secondOffset = 0;
            }
            if (first.Length - firstOffset != second.Length - secondOffset)
            {
                return false;
            }
            for (int o = 0; o < count; o++)
            {
                if (first[firstOffset + o] != second[secondOffset + o])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Tests whole-array equality against each candidate in order and returns the first equal
        /// index, or -1.
        /// </summary>
        internal static int IndexOfMatch(byte[] source, byte[][] candidates)
        {
            for (int f = 0; f < candidates.Length; f++)
            {
                if (ArrayEquals(source, candidates[f]))
                {
                    return f;
                }
            }
            return -1;
        }

        /// <summary>
        /// Uses the default encoding and ignores the charset field.
        /// </summary>
        public string ToText()
        {
            return TextCodec.DecodeDefault(data, 0, length);
        }

        /// <summary>
        /// end is exclusive; decodes with the charset field.
        /// </summary>
        public string GetTextRange(int start, int end)
        {
            return TextCodec.DecodeBytes(data, start, end - start, this.charset);
        }

        public string GetText()
        {
            return TextCodec.DecodeBytes(data, 0, this.length, this.charset);
        }
    }
}
