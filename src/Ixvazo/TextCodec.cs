/*
 * Static helpers shared across the library: charset encoding and decoding, big- and little-endian
 * integer packing, hex formatting, header and newline parsing, and small string and array
 * utilities. It derives from Constants, so CrLf, Space, Tab and the empty values are used
 * unqualified. With no charset given, encoding falls back to the runtime default encoding, while
 * DecodeBytes falls back to US-ASCII. The Substring helpers take start and end (exclusive) and
 * adapt .NET's start-and-length calls.
 */
using System;
using System.Globalization;
using System.Text;

namespace Ixvazo
{
    internal class TextCodec : Constants
    {
        internal static string Utf8CharsetName          = "UTF-8";
        internal static string EmptyCharset             = Constants.EmptyString;
        internal static string AsciiCharsetName         = "US-ASCII";
        internal static string Latin1CharsetName        = "ISO-8859-1";
        internal static string Iso2022JpCharsetName     = "ISO-2022-JP";
        internal static string ShiftJisCharsetName      = "SJIS";
        /// <summary>
        /// An empty name, which GetBytes14 and DecodeBytes treat as no charset given.
        /// </summary>
        internal static string DefaultCharset           = "";         
        /// <summary>
        /// Must stay below AsciiCharsetName because static initializers run in order; DecodeBytes
        /// uses it when the charset is null or empty.
        /// </summary>
        internal static string FallbackCharset          = AsciiCharsetName;

        /// <summary>
        /// PEM certificate markers as Latin-1 bytes, usable with the byte searches in ByteBuffer.
        /// </summary>
        internal static byte[] CertificateBeginBytes    = GetBytesLatin1("-----BEGIN CERTIFICATE-----");
        internal static byte[] CertificateEndBytes      = GetBytesLatin1("-----END CERTIFICATE-----");

        internal const int OptionNone                   = 0;
        internal const int OptionOne                    = 1;
        internal const int OptionTwo                    = 2;

        public static long GetUnixTimeSeconds()
        {
            // Division binds tighter than &, so whole seconds are taken first and then cut to
            // their low 32 bits, keeping the result between 0 and 4294967295.
            return Clock.GetUnixTimeMilliseconds() / 1000 & 0xffffffff;
        }

        public static string NullToEmpty(string value)
        {
            if (value != null)
            {
                return value;
            }
            return Constants.EmptyString;
        }

        /// <summary>
        /// null yields the shared EmptyBytes instance, not a new array.
        /// </summary>
        public static byte[] NullToEmpty(byte[] value)
        {
            if (value != null)
            {
                return value;
            }
            return Constants.EmptyBytes;
        }

        /// <summary>
        /// Same result as NullToEmpty(string).
        /// </summary>
        public static string NullToEmpty2(string value)
        {
            if (value != null)
            {
                return value;
            }
            return Constants.EmptyString;
        }

        /// <summary>
        /// null yields the shared empty array; otherwise a full copy.
        /// </summary>
        public static byte[] CopyBytes(byte[] source)
        {
            if (source != null)
            {
                return CopySegment(source, 0, source.Length);
            }
            return Constants.EmptyBytes;
        }

        /// <summary>
        /// Clamps instead of throwing: offset into 0..Length, then count into 0..remaining.
        /// Example: length 10 with offset 3 and count 20 copies 7 bytes, and offset 12 becomes 10
        /// and copies nothing. null gives the shared empty array.
        /// </summary>
        public static byte[] CopyRange(byte[] source, int offset, int count)
        {
            if (source == null)
            {
                return Constants.EmptyBytes;
            }
            if (offset < 0)
            {
                offset = 0;
            }
            else if (offset > source.Length)
            {
                offset = source.Length;
            }
            if (count < 0)
            {
                count = 0;
            }
            if (count > source.Length - offset)
            {
                count = source.Length - offset;
            }
            return CopySegment(source, offset, count);
        }

        private static byte[] CopySegment(byte[] source, int offset, int count)
        {
            byte[] result = new byte[count];
            Array.Copy(source, offset, result, 0, count);
            return result;
        }

        internal static byte[] ToBytesOrEmpty(string text)
        {
            if (text != null)
            {
                return GetBytes15(text);
            }
            return Constants.EmptyBytes;
        }

        /// <summary>
        /// Strips every trailing CR and LF and adds exactly one CRLF, e.g. "abc\n\n" becomes
        /// "abc\r\n". Null, empty or newline-only text gives "" with no line break.
        /// </summary>
        internal static string EnsureTrailingNewLine(string text)
        {
            if (text == null || text.Length == 0)
            {
                return Constants.EmptyString;
            }
            for (int i = text.Length - 1; i >= 0; i--)
            {
                if (text[i] != '\r' && text[i] != '\n')
                {
                    return Substring(text, 0, i + 1) + Constants.CrLf;
                }
            }
            return Constants.EmptyString;
        }

        /// <summary>
        /// Returns a header's value from CRLF-separated text, joining folded continuation lines.
        /// Only headers is lower-cased, so name must already be lowercase. A match must start the
        /// text or follow a CRLF, and name must be followed by ": ".
        /// </summary>
        internal static string GetHeaderValue(string headers, string name)
        {
            string lower = headers.ToLower();
            name += Constants.ColonString + Constants.Space;
            int readLength = lower.StartsWith(name) ? 0 : lower.IndexOf(CrLf + name) + 2;
            // IndexOf's -1 plus 2 gives 1, so 1 means no match.
            if (readLength == -1 || readLength == 1)
            {
                return Constants.EmptyString;
            }
            readLength += name.Length;
            TextBuilder buffer = new TextBuilder();
            int pos = readLength;
            // Each pass copies up to the next CRLF; a following line that starts with a space or
            // tab is read too, keeping its leading whitespace and dropping the CRLF. Example: "a:
            // 1\r\nhost: x\r\n y\r\n" with "host" reads "x" from 12 to 13, then " y" from 15 to
            // 17, giving "x y".
            do {
                pos = lower.IndexOf(CrLf, readLength);
                buffer.Append(pos == -1 ? SubstringFrom(headers, readLength) : Substring(headers, readLength, pos));
                readLength = pos + 2;
            } while (pos != -1 && pos + 2 < headers.Length && (headers[pos + 2] == Space || headers[pos + 2] == Tab));
            return buffer.ToString();
        }

        /// <summary>
        /// Any parse failure, including null, bad format or overflow, returns 0, so a failure
        /// cannot be told apart from "0".
        /// </summary>
        internal static int ParseIntOrZero(String text)
        {
            try
            {
                return int.Parse(text);
            }
            catch (Exception) { }
            return 0;
        }

        /// <summary>
        /// Little-endian shifts byte j left by 8*j; big-endian shifts the running value left and
        /// ORs in each byte. Example: bytes 01 02 give 0x0102 big-endian and 0x0201 little-endian.
        /// </summary>
        internal static int ReadInt(byte[] data, int offset, int count, bool littleEndian)
        {
            int value = 0;
            if (littleEndian)
            {
                for (int j = 0; j < count; j++)
                {
                    value |= (data[(offset++)] & 0xFF) <<  8 * j;
                }
            }
            else
            {
                while (count-- > 0)
                {
                    value = value << 8 | data[(offset++)] & 0xFF;
                }
            }
            return value;
        }

        internal static int ReadBigEndian(byte[] data, int offset, int count)
        {
            return ReadInt(data, offset, count, false);
        }

        /// <summary>
        /// Same big-endian accumulation as ReadInt, but into a long so up to eight bytes fit.
        /// </summary>
        internal static long ReadBigEndianLong(byte[] data, int offset, int count)
        {
            long value = 0L;
            while (count-- > 0)
            {
                value = value << 8 | data[(offset++)] & 0xFF;
            }
            return value;
        }

        /// <summary>
        /// Accepts zero and above. A negative value, or any parse failure, throws a plain
        /// Exception; for a parse failure it carries the parse error's message.
        /// </summary>
        internal static int ParsePositiveInt(String text)
        {
            int readLength;
            String message = "Invalid argument: could parse a positive integer value from \"" + text + "\".";
            try
            {
                readLength = int.Parse(text);
                if (readLength >= 0) {
                    return readLength;
                }
            }
            catch (Exception exception)
            {
                message = "Error parsing positive integer: " + exception.Message;
            }
            throw (new Exception(message));
        }
        
        /// <summary>
        /// Trims whitespace first; unlike ParseIntOrZero, failures propagate.
        /// </summary>
        internal static int ParseIntTrimmed(String text)
        {
            return int.Parse(text.Trim());
        }
        
        /// <summary>
        /// Encodes least significant byte first, in as few bytes as needed but at least one; the
        /// loop drops a byte for each zero high byte, testing masks from the top down. Example:
        /// 0x1234 finds FF000000 and 00FF0000 zero and stops at 0000FF00, giving size 2 and bytes
        /// 34 12. Negative values keep four bytes, since their sign-extended top byte is never
        /// zero.
        /// </summary>
        internal static byte[] ToMinimalBytes(int value)
        {
            int size = 4;
            uint mask;
            for (mask = 4278190080u; (size > 1) && 
                (value & mask) == 0; size--, mask = mask >> 8) 
            {}
            byte[] result = new byte[size];
            int k = 0;
            while (k < size) 
            {
                result[k] = ((byte)value);
                k++; 
                value = value >> 8;
            }
            return result;
        }

        /// <summary>
        /// Fills from the last index back, e.g. (0x0102, 3) gives 00 01 02 and (0x010203, 2) keeps
        /// the low bytes 02 03.
        /// </summary>
        internal static byte[] ToBytes(int value, int size)
        {
            // at most four bytes
            size = Math.Min(size, 4);
            byte[] result = new byte[size];
            int i = 0;
            while (i < size)
            {
                result[(size - i++ - 1)] = ((byte)(value & 0xFF));
                value = value >> 8;
            }
            return result;
        }
        
        /// <summary>
        /// Reads at most four bytes and never past the array, e.g. a 6-byte array at offset 4 with
        /// count 4 reads only 2 bytes.
        /// </summary>
        internal static int ReadBigEndianBounded(byte[] data, int offset, int count)
        {
            count = Math.Min(count, 4);
            count = Math.Min(count, data.Length - offset);
            int value = 0;
            for (int j = offset; j < offset + count; j++)
            {
                value = value << 8 | data[j] & 0xFF;
            }
            return value;
        }
        
        /// <summary>
        /// Formats two uppercase hex digits: 0x5 gives "05". Longer results keep their first two
        /// digits, so 0x1AB gives "1A" and -1, printed as FFFFFFFF, gives "FF". Any failure is
        /// rethrown as a generic Exception.
        /// </summary>
        internal static String ToHexByte(int value)
        {
            try
            {
                String hex = ToHex(value).ToUpper();
                if (hex.Length > 2)
                {
                    return Substring(hex, 0, 2);
                }
                if (hex.Length < 2)
                {
                    return "0" + hex;
                }
                return hex;
            }
            catch (Exception) { }
            throw new Exception("Invalid argument.");
        }
        
        internal static String ToHexString(byte[] data)
        {
            return ToHexString(data, " ");
        }

        /// <summary>
        /// separator goes between bytes, not after the last, e.g. "0A FF"; null gives an empty
        /// string.
        /// </summary>
        internal static String ToHexString(byte[] data, String separator)
        {
            if (data == null)
            {
                return Constants.EmptyString;
            }
            TextBuilder buffer = new TextBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                buffer.Append(ToHexByte(data[i]));
                if (i < data.Length - 1)
                {
                    buffer.Append(separator);
                }
            }
            return buffer.ToString();
        }
        
        /// <summary>
        /// Unlike ByteBuffer.ArrayEquals, two nulls compare equal here.
        /// </summary>
        internal static bool ContentEquals(byte[] first, byte[] second)
        {
            if (first == null && second == null)
            {
                return true;
            }
            if (first == null || second == null || first.Length != second.Length) {
                return false;
            }
            for (int i = 0; i < first.Length; i++)
            {
                if (first[i] != second[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Turns each lone CR or LF into CRLF; CRLF or LFCR stays a single CRLF because the second
        /// character is skipped after its partner. A run of spaces and tabs becomes one space after
        /// an ordinary character. Such a run is dropped at the start of the text or after a line
        /// break, where previous is a newline or '\0'. Example: "a \t b\nc" gives "a b\r\nc".
        /// </summary>
        internal static string NormalizeNewLines(string text)
        {
            TextBuilder buffer = new TextBuilder();
            char previous = '\0';
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                switch (ch)
                {
                    case '\n':
                        if (previous == '\r')
                        {
                            // Reset so a further CR or LF starts a new break instead of pairing
                            // again, e.g. "\r\n\n" gives two breaks.
                            previous = '\0';
                            continue;
                        }
                        buffer.Append("\r\n");
                        break;
                    case '\r':
                        if (previous == '\n')
                        {
                            previous = '\0';
                            continue;
                        }
                        buffer.Append("\r\n");
                        break;
                    case ' ':
                    case '\t':
                        switch (previous)
                        {
                            case '\n':
                                break;
                            case '\r':
                                break;
                            default:
                                if (previous != 0)
                                {
                                    buffer.Append(Constants.Space);
                                }
                                break;
                        }
                        // previous is reset instead of set to ch, so later whitespace in the same
                        // run adds nothing.
                        previous = '\0';
                        continue;
                    default:
                        buffer.Append(ch);
                        break;
                }
                previous = ch;
            }
            return buffer.ToString();
        }

        /// <summary>
        /// Always adds at least one step: (10, 4) gives 12, and (8, 4) also gives 12 since the
        /// remainder 0 adds a whole 4. multiple must not be 0.
        /// </summary>
        public static int RoundUpToMultiple(int value, int multiple)
        {
            return value + (multiple - value % multiple);
        }

        /// <summary>
        /// Puts separator between items; a null array gives an empty string.
        /// </summary>
        public static string Join(string separator, string[] items)
        {
            return JoinRange(separator, items, 0, items != null ? items.Length : 0);
        }

        public static string JoinRange(string separator, string[] items, int offset, int count)
        {
            if (items == null)
            {
                return Constants.EmptyString;
            }
            count = Math.Min(count, items.Length - offset);

            TextBuilder buffer = new TextBuilder();
            int start = offset;
            for (; offset < count; offset++)
            {
                if (offset != start)
                {
                    buffer.Append(separator);
                }
                buffer.Append(items[offset]);
            }
            return buffer.ToString();
        }

        /// <summary>
        /// Splits on any one of the characters in delimiterChars. A field before a delimiter is
        /// trimmed if asked and kept only if non-empty or allowEmptyValue is set. Text after the
        /// last delimiter is added only when some remains. Example: ("a, b,,c", ",", true) yields
        /// "a", "b", "c", dropping the empty field between the commas. Null or empty text gives an
        /// empty array.
        /// </summary>
        public static string[] Split(string text, string delimiterChars, bool trimWhitespace, bool allowEmptyValue)
        {
            if (text == null || text.Length == 0)
            {
                return new String[0];
            }
            char[] arrayOfChar = text.ToCharArray();
            char[] delimiters = delimiterChars.ToCharArray();
            ObjectList list = new ObjectList();
            // Start index of the field being collected.
            int Value = 0;
            for (int i = 0; i < arrayOfChar.Length; i++)
            {
                for (int j = 0; j < delimiters.Length; j++)
                {
                    if (arrayOfChar[i] == delimiters[j])
                    {
                        int chin = Value;
                        int chout = i;
                        if (trimWhitespace)
                        {
                            while (chin < chout && char.IsWhiteSpace(arrayOfChar[chin])) chin++;
                            while (chin < chout && char.IsWhiteSpace(arrayOfChar[chout - 1])) chout--;
                        }
                        if ((chin != chout) || allowEmptyValue)
                        {
                            list.Add(Substring(text, chin, chout));
                        }
                        Value = i + 1;
                        // One delimiter match per character is enough; the inner loop stops.
                        break;
                    }
                }
            }
            if (Value < text.Length)
            {
                list.Add(SubstringFrom(text, Value));
            }
            return (String[])list.ToArray(typeof(string));
        }

        public static string[] Split(string text, string delimiterChars, bool trimWhitespace)
        {
            return Split(text, delimiterChars, trimWhitespace, false);
        }

        public static string[] Split(string text, string delimiterChars)
        {
            return Split(text, delimiterChars, false);
        }

        /// <summary>
        /// Uses item.Equals, so item must not be null; elements may be.
        /// </summary>
        public static int IndexOf(object[] items, object item)
        {
            for (int i = 0; i < items.Length; i++)
            {
                if (item.Equals(items[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        public static bool Contains(object[] items, object item)
        {
            return IndexOf(items, item) >= 0;
        }

        public static bool ContainsInBoth(object[] first, object[] second, object item)
        {
            return ((Contains(first, item)) && (Contains(second, item)));
        }

        /// <summary>
        /// text must have at least one character; only that first character is upper-cased.
        /// </summary>
        public static string Capitalize(string text)
        {
            return Substring(text, 0, 1).ToUpper() + SubstringFrom(text, 1);
        }

        public static long ParseInt64(string text)
        {
            return ParseInt64WithBase(text, 10);
        }
        
        /// <summary>
        /// Only base 16 switches to hex digits, which take no "0x" prefix; any other base is parsed
        /// as decimal.
        /// </summary>
        public static long ParseInt64WithBase(string text, int numberBase)
        {
            return long.Parse(text, (numberBase == 16 ? 
                NumberStyles.HexNumber : NumberStyles.Integer));
        }

        public static char CharAt(TextBuilder builder, int index)
        {
            return builder.GetChar(index);
        }

        public static string SubstringOf(TextBuilder builder, int start, int end)
        {
            return builder.Substring(start, end - start);
        }

        public static string SubstringFrom(TextBuilder builder, int start)
        {
            return SubstringOf(builder, start, builder.Length);
        }

        public static string SubstringFrom(string s, int start)
        {
            return s.Substring(start);
        }

        /// <summary>
        /// Adapts .NET's start-and-length Substring to start and end (exclusive):
        /// Substring("abcdef", 1, 4) is "bcd".
        /// </summary>
        public static string Substring(string s, int start, int end)
        {
            return s.Substring(start, end - start);
        }

        public static bool EqualsIgnoreCase(string first, string second)
        {
            return CompareIgnoreCase(first, second) == 0;
        }

        public static int CompareOrdinal(string first, string second)
        {
            return String.CompareOrdinal(first, second);
        }

        /// <summary>
        /// Ordinal, culture-independent comparison with case ignored.
        /// </summary>
        public static int CompareIgnoreCase(string first, string second)
        {
            return String.Compare(first, second, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A null or empty charset falls back to US-ASCII; an unknown name makes
        /// Encoding.GetEncoding throw.
        /// </summary>
        internal static string DecodeBytes(byte[] data, int offset, int count, string charset)
        {
            if (charset == null || charset.Length == 0) {
                charset = FallbackCharset;
            }
            return System.Text.Encoding.GetEncoding(charset).GetString(data, offset, count);
        }

        internal static string DecodeBytes(byte[] data, string charset)
        {
            return DecodeBytes(data, 0, data.Length, charset);
        }

        internal static string DecodeDefault(byte[] data)
        {
            return DecodeDefault(data, 0, data.Length);
        }

        /// <summary>
        /// Code page 0 asks the runtime for its default encoding, so the result depends on the
        /// platform.
        /// </summary>
        internal static Encoding GetDefaultEncoding()
        {
            return System.Text.Encoding.GetEncoding(0);
        }

        internal static string DecodeDefault(byte[] data, int offset, int count)
        {
            return GetDefaultEncoding().GetString(data, offset, count);
        }

        internal static String DecodeLatin1(byte[] data)
        {
            return DecodeLatin1(data, 0, data.Length);
        }

        internal static string DecodeLatin1(byte[] data, int offset, int count)
        {
            return DecodeBytes(data, offset, count, Latin1CharsetName);
        }

        /// <summary>
        /// Drops one trailing zero byte, such as a C-style terminator, before decoding as UTF-8.
        /// </summary>
        internal static string DecodeUtf8Trimmed(byte[] data)
        {
            if (data != null && data.Length != 0 && data[data.Length - 1] == 0)
            {
                return DecodeUtf8(data, 0, data.Length - 1);
            }
            return DecodeUtf8(data, 0, data.Length);
        }

        internal static string DecodeUtf8(byte[] data, int offset, int count)
        {
            return System.Text.Encoding.UTF8.GetString(data, offset, count);
        }

        /// <summary>
        /// A null or empty charset uses the default encoding instead of a named one.
        /// </summary>
        internal static byte[] GetBytes14(string text, string charset)
        {
            if (charset == null || charset.Length == 0)
            {
                return GetBytes15(text);
            }
            return System.Text.Encoding.GetEncoding(charset).GetBytes(text);
        }

        internal static byte[] GetBytes15(string text)
        {
            return GetDefaultEncoding().GetBytes(text);
        }

        internal static byte[] GetBytesLatin1(string text)
        {
            return GetBytes14(text, Latin1CharsetName);
        }

        internal static byte[] GetBytesUtf8(string text)
        {
            return System.Text.Encoding.UTF8.GetBytes(text);
        }

        internal static string ToHex(int value)
        {
            return value.ToString("X");
        }

        /// <summary>
        /// Parses into an int before widening, so "FFFFFFFF" gives -1 and values needing more than
        /// 32 bits overflow; ParseHexLong keeps the full 64-bit range.
        /// </summary>
        internal static long ParseHexInt(string text)
        {
            return int.Parse(text, NumberStyles.HexNumber);
        }

        internal static long ParseHexLong(string text)
        {
            return long.Parse(text, NumberStyles.HexNumber);
        }

        /// <summary>
        /// Appends one '\0' so the array carries a C-style terminator.
        /// </summary>
        internal static char[] ToCharArrayNullTerminated(string text)
        {
            return (text + '\0').ToCharArray();
        }

        /// <summary>
        /// The 16-bit big-endian value is cut to a short, e.g. FF FE gives -2.
        /// </summary>
        public static short ReadInt16(byte[] data, int offset)
        {
            return (short)ReadBigEndianValue(data, offset, 2);
        }

        public static short ReadInt16(byte[] data)
        {
            return ReadInt16(data, 0);
        }

        public static int ReadInt32(byte[] data, int offset)
        {
            return (int)ReadBigEndianValue(data, offset, 4);
        }

        public static int ReadInt32(byte[] data)
        {
            return ReadInt32(data, 0);
        }

        public static long ReadInt64(byte[] data, int offset)
        {
            return ReadBigEndianValue(data, offset, 8);
        }

        public static long ReadInt64(byte[] data)
        {
            return ReadInt64(data, 0);
        }

        /// <summary>
        /// Reads most significant byte first and stops early at the array end, e.g. a 3-byte array
        /// at offset 1 with count 4 reads only 2 bytes.
        /// </summary>
        public static long ReadBigEndianValue(byte[] data, int offset, int count)
        {
            long value = 0L;
            while ((count > 0) && (offset < data.Length))
            {
                value = value << 8 | data[(offset++)] & 0xFF;
                count--;
            }
            return value;
        }

        /// <summary>
        /// Walks from the highest index down so the byte at offset ends up least significant, e.g.
        /// 01 02 gives 0x0201. A range past the array end never starts the loop and returns 0.
        /// </summary>
        public static long ReadLittleEndianValue(byte[] data, int offset, int count)
        {
            long value = 0L;
            while ((count > 0) && (offset + count <= data.Length))
            {
                value = value << 8 | data[(offset + --count)] & 0xFF;
            }
            return value;
        }

        public static byte[] GetInt16Bytes(short value)
        {
            return EncodeBigEndian(value, 2);
        }

        public static byte[] GetInt32Bytes(int value)
        {
            return EncodeBigEndian(value, 4);
        }

        public static byte[] GetInt64Bytes(long value)
        {
            return EncodeBigEndian(value, 8);
        }

        public static byte[] EncodeBigEndian(long value, int size)
        {
            byte[] result = new byte[size];
            WriteBigEndian(value, result, 0, size);
            return result;
        }

        public static byte[] EncodeLittleEndian(long value, int size)
        {
            byte[] result = new byte[size];
            WriteLittleEndian(value, result, 0, size);
            return result;
        }

        public static void WriteInt16(short value, byte[] target, int offset)
        {
            WriteBigEndian(value, target, offset, 2);
        }

        public static void WriteInt32(int value, byte[] target, int offset)
        {
            WriteBigEndian(value, target, offset, 4);
        }

        public static void WriteInt64(long value, byte[] target, int offset)
        {
            WriteBigEndian(value, target, offset, 8);
        }

        /// <summary>
        /// Writes from the last index back, so the most significant byte lands at offset, e.g.
        /// 0x0102 with count 2 writes 01 02. Counts above 8 fill the leading bytes with the sign,
        /// since &gt;&gt;= on a long is arithmetic.
        /// </summary>
        public static void WriteBigEndian(long value, byte[] target, int offset, int count)
        {
            int i = offset + count - 1;
            while (i >= offset)
            {
                target[i] = ((byte)(int)(value & 0xFF));
                i--;
                value >>= 8;
            }
        }

        /// <summary>
        /// Same bytes in reverse order, least significant at offset.
        /// </summary>
        public static void WriteLittleEndian(long value, byte[] target, int offset, int count)
        {
            int i = offset;
            int j = offset + count - 1;
            while (i <= j)
            {
                target[i] = ((byte)(int)(value & 0xFF));
                i++;
                value >>= 8;
            }
        }

        /// <summary>
        /// separator goes between items only; the array must not be null, while a null item appends
        /// as empty.
        /// </summary>
        public static String JoinStrings(string[] items, String separator)
        {
            TextBuilder buffer = new TextBuilder();
            for (int i = 0; i < items.Length; i++)
            {
                buffer.Append(items[i] + (i < items.Length - 1 ? separator : ""));
            }
            return buffer.ToString();
        }
    }
}
