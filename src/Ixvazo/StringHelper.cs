using System;
using System.Text;

namespace Ixvazo
{
	/// <summary>
	/// Byte and array helpers: copies of array ranges, text to bytes and back, hex, base64 and
	/// PEM encodings, and integers to bytes and back. The pure string helpers live in the other
	/// part of this class.
	/// </summary>
	internal static partial class StringHelper
	{
		private static readonly byte[] NoBytes = new byte[0];

		private const string HexDigitsUpper = "0123456789ABCDEF";

		private const string HexDigitsLower = "0123456789abcdef";

		// ---- copies -----------------------------------------------------------------------

		/// <summary>
		/// Copies count bytes of source starting at offset into a new array. Null gives null.
		/// </summary>
		internal static byte[] CopyBytes(byte[] source, int offset, int count)
		{
			if (source == null)
			{
				return null;
			}
			byte[] result = new byte[count];
			Array.Copy(source, offset, result, 0, count);
			return result;
		}

		internal static byte[] CopyRange(byte[] source, int offset, int count)
		{
			return CopyBytes(source, offset, count);
		}

		internal static byte[] SubArray(byte[] source, int offset, int count)
		{
			return CopyRange(source, offset, count);
		}

		internal static byte[] Slice(byte[] source, int offset, int count)
		{
			return CopyRange(source, offset, count);
		}

		internal static byte[] CopyOfRange(byte[] source, int offset, int count)
		{
			return CopyRange(source, offset, count);
		}

		internal static byte[] CopyPart(byte[] source, int offset, int count)
		{
			return CopyRange(source, offset, count);
		}

		internal static byte[] CloneSubArray(byte[] source, int offset, int count)
		{
			return CopyRange(source, offset, count);
		}

		/// <summary>
		/// A copy of the whole array. Null gives null.
		/// </summary>
		internal static byte[] CopyArray(byte[] source)
		{
			if (source == null)
			{
				return null;
			}
			return (byte[])source.Clone();
		}

		internal static byte[] CloneBytes(byte[] source)
		{
			return Copy(source);
		}

		internal static byte[] CopyBytes(byte[] source)
		{
			return Copy(source);
		}

		internal static byte[] Copy(byte[] source)
		{
			return CopyArray(source);
		}

		/// <summary>
		/// Concatenates two arrays; a null part counts as empty.
		/// </summary>
		internal static byte[] ConcatArrays(byte[] first, byte[] second)
		{
			if (first == null)
			{
				first = NoBytes;
			}
			if (second == null)
			{
				second = NoBytes;
			}
			byte[] result = new byte[first.Length + second.Length];
			Array.Copy(first, 0, result, 0, first.Length);
			Array.Copy(second, 0, result, first.Length, second.Length);
			return result;
		}

		internal static byte[] Concat(byte[] first, byte[] second)
		{
			return ConcatArrays(first, second);
		}

		/// <summary>
		/// Reverses the array in place.
		/// </summary>
		internal static void ReverseBytes(byte[] data)
		{
			if (data != null)
			{
				Array.Reverse(data);
			}
		}

		/// <summary>
		/// Overwrites the array with zeros (used to wipe secrets).
		/// </summary>
		internal static void Wipe(byte[] data)
		{
			if (data != null)
			{
				Array.Clear(data, 0, data.Length);
			}
		}

		/// <summary>
		/// Drops leading zero bytes but keeps at least one byte.
		/// </summary>
		internal static byte[] TrimLeadingZeros(byte[] data)
		{
			if (data == null)
			{
				return null;
			}
			int start = 0;
			while (start < data.Length - 1 && data[start] == 0)
			{
				start++;
			}
			return CopyRange(data, start, data.Length - start);
		}

		// ---- comparisons ------------------------------------------------------------------

		/// <summary>
		/// True when both arrays are null, or both have the same length and content.
		/// </summary>
		internal static bool ArraysEqual(byte[] first, byte[] second)
		{
			if (first == null || second == null)
			{
				return first == second;
			}
			return first.AsSpan().SequenceEqual(second);
		}

		internal static bool BytesEqual(byte[] first, byte[] second)
		{
			return ArraysEqual(first, second);
		}

		internal static bool Da(byte[] first, byte[] second)
		{
			return BytesEqual(first, second);
		}

		// ---- text to bytes ----------------------------------------------------------------

		/// <summary>
		/// One byte per character (ISO-8859-1). Null gives null.
		/// </summary>
		internal static byte[] GetLatin1Bytes(string text)
		{
			if (text == null)
			{
				return null;
			}
			return Encoding.Latin1.GetBytes(text);
		}

		internal static byte[] ToBytes(string text)
		{
			return GetBytes(text);
		}

		internal static byte[] GetBytes(string text)
		{
			return GetLatin1Bytes(text);
		}

		internal static byte[] StringToBytes(string text)
		{
			return GetBytes(text);
		}

		internal static byte[] S2BArray(string text)
		{
			return GetBytes(text);
		}

		internal static byte[] Encode(string text)
		{
			return GetBytes(text);
		}

		internal static byte[] EncodeBytes(string text)
		{
			return GetBytes(text);
		}

		internal static byte[] EncodeDefault(string text)
		{
			return GetBytes(text);
		}

		internal static byte[] DecodeBytes(string text)
		{
			return GetBytes(text);
		}

		internal static byte[] Decode(string text)
		{
			return GetBytes(text);
		}

		internal static byte[] ToUtf8Bytes(string text)
		{
			return ToByteArray(text);
		}

		/// <summary>
		/// ASCII text to bytes, one byte per character (ISO-8859-1 for anything above 127).
		/// Null gives null.
		/// </summary>
		internal static byte[] GetAsciiBytes(string text)
		{
			if (text == null)
			{
				return null;
			}
			return Encoding.Latin1.GetBytes(text);
		}

		internal static byte[] ToAscii(string text)
		{
			return FromHexString(text);
		}

		internal static byte[] ToAsciiBytes(string text)
		{
			return FromHexString(text);
		}

		internal static byte[] EscapeNoEOL(string text)
		{
			return FromHexString(text);
		}

		internal static byte[] FromHexString(string text)
		{
			return GetAsciiBytes(text);
		}

		/// <summary>
		/// UTF-8 bytes of the text. Null gives null.
		/// </summary>
		internal static byte[] EncodeUtf8(string text)
		{
			if (text == null)
			{
				return null;
			}
			return Encoding.UTF8.GetBytes(text);
		}

		internal static byte[] GetUtf8Bytes(string text)
		{
			return ToByteArray(text);
		}

		internal static byte[] ToByteArray(string text)
		{
			return EncodeUtf8(text);
		}

		/// <summary>
		/// Bytes of the text in the named charset; a null or empty name uses ISO-8859-1.
		/// </summary>
		internal static byte[] GetCharsetBytes(string text, string charset)
		{
			if (text == null)
			{
				return null;
			}
			return GetEncoding(charset).GetBytes(text);
		}

		internal static byte[] Encode(string text, string charset)
		{
			return GetBytes(text, charset);
		}

		internal static byte[] ToBytes(string text, string charset)
		{
			return GetBytes(text, charset);
		}

		internal static byte[] GetBytes(string text, string charset)
		{
			return GetCharsetBytes(text, charset);
		}

		/// <summary>
		/// The platform default encoding.
		/// </summary>
		internal static Encoding GetDefaultEncoding()
		{
			return Encoding.Default;
		}

		private static readonly bool CodePagesRegistered = RegisterCodePages();

		private static bool RegisterCodePages()
		{
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
			return true;
		}

		/// <summary>
		/// The encoding of a charset name (code page encodings included); a null or empty name
		/// gives ISO-8859-1.
		/// </summary>
		private static Encoding GetEncoding(string charset)
		{
			if (charset == null || charset.Trim().Length == 0 || !CodePagesRegistered)
			{
				return Encoding.Latin1;
			}
			return Encoding.GetEncoding(charset.Trim());
		}

		// ---- bytes to text ----------------------------------------------------------------

		/// <summary>
		/// One character per byte (ISO-8859-1). Null gives null.
		/// </summary>
		internal static string GetLatin1String(byte[] data)
		{
			if (data == null)
			{
				return null;
			}
			return Encoding.Latin1.GetString(data);
		}

		internal static string GetString(byte[] data)
		{
			return GetLatin1String(data);
		}

		internal static string BytesToString(byte[] data)
		{
			return GetString(data);
		}

		internal static string Decode(byte[] data)
		{
			return GetString(data);
		}

		internal static string BytesToText(byte[] data)
		{
			return GetString(data);
		}

		internal static string Bytes2string(byte[] data)
		{
			return GetString(data);
		}

		internal static string DecodeDefault(byte[] data)
		{
			return GetString(data);
		}

		/// <summary>
		/// ASCII bytes to text, one character per byte (ISO-8859-1 above 127). Null gives null.
		/// </summary>
		internal static string GetAsciiString(byte[] data)
		{
			if (data == null)
			{
				return null;
			}
			return Encoding.Latin1.GetString(data);
		}

		internal static string FromBytes(byte[] data)
		{
			return ToText(data);
		}

		internal static string DecodeString(byte[] data)
		{
			return ToText(data);
		}

		internal static string ToText(byte[] data)
		{
			return GetAsciiString(data);
		}

		internal static string ToAsciiString(byte[] data)
		{
			return ToText(data);
		}

		internal static string ToHexString(byte[] data)
		{
			return ToText(data);
		}

		internal static string NormalizeValue(byte[] data)
		{
			return ToText(data);
		}

		internal static string wd(byte[] data)
		{
			return ToText(data);
		}

		/// <summary>
		/// UTF-8 bytes to text. Null gives null.
		/// </summary>
		internal static string GetUtf8String(byte[] data)
		{
			if (data == null)
			{
				return null;
			}
			return Encoding.UTF8.GetString(data);
		}

		internal static string DecodeUtf8(byte[] data)
		{
			return GetUtf8String(data);
		}

		/// <summary>
		/// Text of count bytes from offset, one character per byte (ISO-8859-1).
		/// </summary>
		internal static string GetLatin1String(byte[] data, int offset, int count)
		{
			if (data == null)
			{
				return null;
			}
			return Encoding.Latin1.GetString(data, offset, count);
		}

		internal static string GetString(byte[] data, int offset, int count)
		{
			return ToText(data, offset, count);
		}

		internal static string ToText(byte[] data, int offset, int count)
		{
			return GetLatin1String(data, offset, count);
		}

		internal static string DecodeRange(byte[] data, int offset, int count)
		{
			return ToText(data, offset, count);
		}

		internal static string GetAsciiString(byte[] data, int offset, int count)
		{
			return ToText(data, offset, count);
		}

		/// <summary>
		/// UTF-8 text of count bytes from offset.
		/// </summary>
		internal static string GetUtf8String(byte[] data, int offset, int count)
		{
			if (data == null)
			{
				return null;
			}
			return Encoding.UTF8.GetString(data, offset, count);
		}

		/// <summary>
		/// Text of the bytes in the named charset; a null or empty name uses ISO-8859-1.
		/// </summary>
		internal static string GetCharsetString(byte[] data, string charset)
		{
			if (data == null)
			{
				return null;
			}
			return GetEncoding(charset).GetString(data);
		}

		internal static string Decode(byte[] data, string charset)
		{
			return GetCharsetString(data, charset);
		}

		internal static string DecodeString(byte[] data, string charset)
		{
			return Decode(data, charset);
		}

		internal static string FromBytes(byte[] data, string charset)
		{
			return Decode(data, charset);
		}

		// ---- hex --------------------------------------------------------------------------

		/// <summary>
		/// Lowercase hex digits of the bytes. Null gives null.
		/// </summary>
		internal static string ToLowerHex(byte[] data)
		{
			if (data == null)
			{
				return null;
			}
			return Convert.ToHexString(data).ToLowerInvariant();
		}

		/// <summary>
		/// Bytes of a hex string. Whitespace, ':' and '-' separators are skipped; an odd number
		/// of digits reads as if a leading 0 were there. Null gives null.
		/// </summary>
		internal static byte[] DecodeHex(string hex)
		{
			if (hex == null)
			{
				return null;
			}
			StringBuilder digits = new StringBuilder(hex.Length);
			foreach (char c in hex)
			{
				if (Uri.IsHexDigit(c))
				{
					digits.Append(c);
				}
				else if (!char.IsWhiteSpace(c) && c != ':' && c != '-')
				{
					throw new FormatException("Invalid hex character '" + c + "'.");
				}
			}
			if (digits.Length % 2 != 0)
			{
				digits.Insert(0, '0');
			}
			return Convert.FromHexString(digits.ToString());
		}

		internal static byte[] HexToBytes(string hex)
		{
			return DecodeHex(hex);
		}


		/// <summary>
		/// Hex digits of the bytes as ASCII bytes (uppercase when upper is true).
		/// </summary>
		internal static byte[] HexEncode(byte[] data, int offset, int count, bool upper)
		{
			string digits = upper ? HexDigitsUpper : HexDigitsLower;
			byte[] result = new byte[count * 2];
			for (int i = 0; i < count; i++)
			{
				int b = data[offset + i];
				result[2 * i] = (byte)digits[b >> 4];
				result[2 * i + 1] = (byte)digits[b & 0x0F];
			}
			return result;
		}

		// ---- base64 -----------------------------------------------------------------------

		/// <summary>
		/// Base64 of count bytes from offset as ASCII bytes; with lineBreaks a CRLF follows every
		/// 76 characters.
		/// </summary>
		internal static byte[] EncodeBase64(byte[] data, int offset, int count, bool lineBreaks)
		{
			if (data == null)
			{
				return null;
			}
			string text = Convert.ToBase64String(data, offset, count,
				lineBreaks ? Base64FormattingOptions.InsertLineBreaks : Base64FormattingOptions.None);
			return Encoding.ASCII.GetBytes(text);
		}

		internal static byte[] ToBase64Bytes(byte[] data, bool lineBreaks)
		{
			if (data == null)
			{
				return null;
			}
			return EncodeBase64(data, 0, data.Length, lineBreaks);
		}

		/// <summary>
		/// Base64 with line breaks, as ASCII bytes.
		/// </summary>
		internal static byte[] a(byte[] data)
		{
			return EncodeBase64(data, true);
		}

		internal static byte[] EncodeBytes(byte[] data)
		{
			return EncodeBase64(data, true);
		}

		internal static byte[] EncodeBase64(byte[] data)
		{
			return ToBase64Bytes(data, true);
		}

		internal static byte[] EncodeBase64(byte[] data, bool lineBreaks)
		{
			return ToBase64Bytes(data, lineBreaks);
		}

		/// <summary>
		/// Base64 text of the bytes, without line breaks.
		/// </summary>
		internal static string Base64Encode(byte[] data, bool lineBreaks)
		{
			return ToText(EncodeBase64(data, lineBreaks));
		}

		internal static string ToBase64(byte[] data)
		{
			return Base64Encode(data, false);
		}

		internal static string ToBase64String(byte[] data)
		{
			return Base64Encode(data, false);
		}

		/// <summary>
		/// Decodes base64 text; characters outside the base64 alphabet (line breaks, spaces) are
		/// skipped and missing '=' padding is tolerated. Null gives null.
		/// </summary>
		internal static byte[] Base64Decode(string text)
		{
			if (text == null)
			{
				return null;
			}
			StringBuilder clean = new StringBuilder(text.Length);
			foreach (char c in text)
			{
				if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '+' || c == '/')
				{
					clean.Append(c);
				}
			}
			int rest = clean.Length % 4;
			if (rest == 1)
			{
				clean.Length--;
			}
			else if (rest > 1)
			{
				clean.Append('=', 4 - rest);
			}
			return Convert.FromBase64String(clean.ToString());
		}

		internal static byte[] DecodeBase64(string text)
		{
			return Base64Decode(text);
		}

		internal static byte[] FromBase64(string text)
		{
			return DecodeBase64(text);
		}

		/// <summary>
		/// Decodes base64 held as ASCII bytes.
		/// </summary>
		internal static byte[] DecodeBase64(byte[] data)
		{
			if (data == null)
			{
				return null;
			}
			return Base64Decode(Encoding.Latin1.GetString(data));
		}

		internal static byte[] DecodeBase64Bytes(byte[] data)
		{
			return DecodeBase64(data);
		}

		/// <summary>
		/// Base64url text (RFC 4648 section 5) without padding.
		/// </summary>
		internal static string ToBase64Url(byte[] data)
		{
			if (data == null)
			{
				return null;
			}
			return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}

		/// <summary>
		/// Decodes base64url text (padding optional).
		/// </summary>
		internal static byte[] FromBase64Url(string text)
		{
			if (text == null)
			{
				return null;
			}
			return DecodeBase64(text.Replace('-', '+').Replace('_', '/'));
		}

		// ---- PEM --------------------------------------------------------------------------

		/// <summary>
		/// Armors data: a BEGIN line made of dashCount dashes around "BEGIN label", the optional
		/// header text, the base64 body in lines of lineWidth characters, and the END line, all
		/// with CRLF line ends. The result is ASCII bytes.
		/// </summary>
		internal static byte[] EncodeArmored(byte[] data, string label, int dashCount, int lineWidth, string header)
		{
			string dashes = new string('-', dashCount);
			string separator = dashCount == 5 ? "" : " ";
			StringBuilder text = new StringBuilder();
			text.Append(dashes).Append(separator).Append("BEGIN ").Append(label).Append(separator).Append(dashes).Append("\r\n");
			if (!string.IsNullOrEmpty(header))
			{
				text.Append(header);
				if (!header.EndsWith("\n", StringComparison.Ordinal))
				{
					text.Append("\r\n");
				}
			}
			string body = Convert.ToBase64String(data ?? NoBytes);
			if (lineWidth <= 0)
			{
				lineWidth = 64;
			}
			for (int i = 0; i < body.Length; i += lineWidth)
			{
				text.Append(body, i, Math.Min(lineWidth, body.Length - i)).Append("\r\n");
			}
			text.Append(dashes).Append(separator).Append("END ").Append(label).Append(separator).Append(dashes).Append("\r\n");
			return Encoding.ASCII.GetBytes(text.ToString());
		}

		/// <summary>
		/// Armors data with dashCount dashes and 64-character lines, without headers.
		/// </summary>
		internal static byte[] EncodeArmored(byte[] data, string label, int dashCount)
		{
			return EncodeArmored(data, label, dashCount, 64, null);
		}

		/// <summary>
		/// PEM: "-----BEGIN label-----", base64 in 64-character lines, "-----END label-----".
		/// </summary>
		internal static byte[] EncodeArmored(byte[] data, string label)
		{
			return EncodeArmored(data, label, 5, 64, null);
		}

		internal static byte[] PemEncode(byte[] data, string label)
		{
			return EncodeArmored(data, label);
		}

		internal static byte[] EncodePem(byte[] data, string label)
		{
			return PemEncode(data, label);
		}

		internal static byte[] ToPem(byte[] data, string label)
		{
			return PemEncode(data, label);
		}

		/// <summary>
		/// Reads the body of the first "BEGIN label" block in PEM text held as bytes: header lines
		/// (those with ':' before the first blank line) are skipped and the base64 body is decoded.
		/// When the text has no such block the input is returned unchanged.
		/// </summary>
		internal static byte[] DecodePem(byte[] pem, string label)
		{
			if (pem == null)
			{
				return null;
			}
			string text = Encoding.Latin1.GetString(pem);
			string begin = "BEGIN " + label;
			int start = text.IndexOf(begin, StringComparison.Ordinal);
			if (start < 0)
			{
				return pem;
			}
			int bodyStart = text.IndexOf('\n', start);
			if (bodyStart < 0)
			{
				return NoBytes;
			}
			bodyStart++;
			int end = text.IndexOf("END " + label, bodyStart, StringComparison.Ordinal);
			if (end < 0)
			{
				end = text.Length;
			}
			else
			{
				end = text.LastIndexOf('\n', end) + 1;
				if (end < bodyStart)
				{
					end = bodyStart;
				}
			}
			string[] lines = text.Substring(bodyStart, end - bodyStart).Split('\n');
			StringBuilder body = new StringBuilder();
			bool inHeaders = true;
			foreach (string raw in lines)
			{
				string line = raw.Trim();
				if (inHeaders)
				{
					if (line.IndexOf(':') >= 0)
					{
						continue;
					}
					if (line.Length == 0)
					{
						continue;
					}
					inHeaders = false;
				}
				body.Append(line);
			}
			return DecodeBase64(body.ToString());
		}

		// ---- integers and bytes -----------------------------------------------------------

		/// <summary>
		/// Big-endian integer of count bytes (at most 4 matter) from offset.
		/// </summary>
		internal static int ReadIntBigEndian(byte[] data, int offset, int count)
		{
			int value = 0;
			for (int i = 0; i < count; i++)
			{
				value = (value << 8) | data[offset + i];
			}
			return value;
		}

		internal static int BytesToInt(byte[] data, int offset, int count)
		{
			return ToInt32(data, offset, count);
		}

		internal static int ReadInt(byte[] data, int offset, int count)
		{
			return ToInt32(data, offset, count);
		}

		internal static int ReadNumber(byte[] data, int offset, int count)
		{
			return ToInt32(data, offset, count);
		}

		internal static int ToInt32(byte[] data, int offset, int count)
		{
			return ReadIntBigEndian(data, offset, count);
		}

		/// <summary>
		/// Big-endian 32-bit integer at offset.
		/// </summary>
		internal static int ReadIntBigEndian(byte[] data, int offset)
		{
			return ToInt32(data, offset, 4);
		}

		internal static int ReadInt32BigEndian(byte[] data, int offset)
		{
			return ReadIntBigEndian(data, offset);
		}

		/// <summary>
		/// Big-endian integer of count bytes (at most 4 matter) from offset.
		/// </summary>
		internal static int O(byte[] data, int offset, int count)
		{
			return ToInt32(data, offset, count);
		}

		/// <summary>
		/// Big-endian value of count bytes (at most 8 matter) from offset.
		/// </summary>
		private static long ReadLong(byte[] data, int offset, int count)
		{
			long value = 0;
			for (int i = 0; i < count; i++)
			{
				value = (value << 8) | data[offset + i];
			}
			return value;
		}

		/// <summary>
		/// Little-endian value of count bytes from offset (data[offset] is the lowest byte).
		/// </summary>
		internal static long ReadLongLittleEndian(byte[] data, int offset, int count)
		{
			long value = 0;
			for (int i = count - 1; i >= 0; i--)
			{
				value = (value << 8) | data[offset + i];
			}
			return value;
		}

		/// <summary>
		/// Writes the low count bytes of value into target at offset, most significant first.
		/// </summary>
		internal static void WriteBigEndian(long value, byte[] target, int offset, int count)
		{
			for (int i = offset + count - 1; i >= offset; i--)
			{
				target[i] = (byte)value;
				value >>= 8;
			}
		}

		internal static void PutBytes(long value, byte[] target, int offset, int count)
		{
			WriteBigEndian(value, target, offset, count);
		}

		/// <summary>
		/// Writes the low count bytes of value into target at offset, least significant first.
		/// </summary>
		internal static void WriteLittleEndian(long value, byte[] target, int offset, int count)
		{
			for (int i = offset; i < offset + count; i++)
			{
				target[i] = (byte)value;
				value >>= 8;
			}
		}

		/// <summary>
		/// The low size bytes of value, most significant first.
		/// </summary>
		internal static byte[] ToBigEndianBytes(long value, int size)
		{
			byte[] result = new byte[size];
			PutBytes(value, result, 0, size);
			return result;
		}

		internal static byte[] m(long value, int size)
		{
			return ToBigEndian(value, size);
		}

		internal static byte[] ToBigEndian(long value, int size)
		{
			return ToBigEndianBytes(value, size);
		}

		internal static byte[] LongToBigEndian(long value, int size)
		{
			return ToBigEndian(value, size);
		}

		/// <summary>
		/// The low size bytes of value, least significant first.
		/// </summary>
		internal static byte[] ToLittleEndian(long value, int size)
		{
			byte[] result = new byte[size];
			WriteLittleEndian(value, result, 0, size);
			return result;
		}

		internal static byte[] IntToBytes(long value, int size)
		{
			return ToLittleEndian(value, size);
		}

		internal static byte[] GetBytes(long value, int size)
		{
			return ToLittleEndian(value, size);
		}

		/// <summary>
		/// Four bytes, big-endian.
		/// </summary>
		internal static byte[] ToBigEndian32(long value)
		{
			return ToBigEndian(value, 4);
		}

		internal static byte[] wN(long value)
		{
			return ToBigEndian(value, 4);
		}

		/// <summary>
		/// Eight bytes, big-endian.
		/// </summary>
		internal static byte[] ToBigEndian64(long value)
		{
			return ToBigEndian(value, 8);
		}

		internal static byte[] EncodeLength(int length)
		{
			return new byte[] { (byte)length };
		}

		internal static long ReadLongBigEndian(byte[] data)
		{
			return ReadLong(data, 0, data.Length);
		}

		internal static int ToHexString(byte[] data, int offset, int count)
		{
			return ToInt32(data, offset, count);
		}

		internal static long ReadLongBigEndian(byte[] data, int offset, int count)
		{
			return ReadLong(data, offset, count);
		}

		internal static long ke(byte[] data, int offset, int count)
		{
			return ReadLong(data, offset, count);
		}

		/// <summary>
		/// Little-endian value of count bytes from offset, as an int.
		/// </summary>
		internal static int HashBytes(byte[] data, int offset, int count)
		{
			return (int)ReadLongLittleEndian(data, offset, count);
		}

		// ---- more text and bytes ----------------------------------------------------------

		/// <summary>
		/// Text of count bytes from offset, one character per byte (ISO-8859-1).
		/// </summary>
		internal static string kj(byte[] data, int offset, int count)
		{
			return ToText(data, offset, count);
		}

		internal static string DR(byte[] data, string charset)
		{
			return Decode(data, charset);
		}

		/// <summary>
		/// Two lowercase hex digits of the byte.
		/// </summary>
		internal static string ByteToHex(byte value)
		{
			return value.ToString("x2");
		}

		/// <summary>
		/// The text without any of the given characters at its end. Null gives null.
		/// </summary>
		internal static string TrimTrailing(string text, char[] trailing)
		{
			if (text == null)
			{
				return null;
			}
			return text.TrimEnd(trailing);
		}

		/// <summary>
		/// The character at index of the buffer's text.
		/// </summary>
		internal static char CharAt(TextBuffer2 buffer, int index)
		{
			return buffer.ToText()[index];
		}

		/// <summary>
		/// Standard base64 text of the bytes, without line breaks. Null gives null.
		/// </summary>
		internal static string Z(byte[] data)
		{
			if (data == null)
			{
				return null;
			}
			return Convert.ToBase64String(data);
		}

		internal static string EncodeFileSafe(byte[] data)
		{
			return ToBase64(data);
		}

		/// <summary>
		/// Base64 of count bytes from offset as ASCII bytes; with lineBreaks a CRLF follows every
		/// lineLength characters (and ends the last line).
		/// </summary>
		internal static byte[] EncodeBase64(byte[] data, int offset, int count, bool lineBreaks, int lineLength)
		{
			if (data == null)
			{
				return null;
			}
			string body = Convert.ToBase64String(data, offset, count);
			if (!lineBreaks || lineLength <= 0 || body.Length == 0)
			{
				return Encoding.ASCII.GetBytes(body);
			}
			StringBuilder text = new StringBuilder(body.Length + (body.Length / lineLength + 1) * 2);
			for (int i = 0; i < body.Length; i += lineLength)
			{
				text.Append(body, i, Math.Min(lineLength, body.Length - i)).Append("\r\n");
			}
			return Encoding.ASCII.GetBytes(text.ToString());
		}

		/// <summary>
		/// Hex digits of the bytes (lowercase). Null gives null.
		/// </summary>
		internal static string ToHex(byte[] data)
		{
			return ToLowerHex(data);
		}

		/// <summary>
		/// The GUID text ("xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx") of 16 bytes in the mixed-endian
		/// layout (first three groups little-endian).
		/// </summary>
		internal static string FormatGuid(byte[] data)
		{
			return new Guid(CopyRange(data, 0, 16)).ToString("D");
		}

		/// <summary>
		/// The 16 bytes of a GUID text, in the same layout FormatGuid reads.
		/// </summary>
		internal static byte[] ParseGuid(string text)
		{
			return Guid.Parse(text.Trim()).ToByteArray();
		}

		/// <summary>
		/// A hex dump: per line of 16 bytes the offset, the hex bytes and the printable characters.
		/// </summary>
		internal static string Dump(byte[] data)
		{
			if (data == null)
			{
				return "";
			}
			StringBuilder text = new StringBuilder();
			for (int line = 0; line < data.Length; line += 16)
			{
				text.Append(line.ToString("X8")).Append("  ");
				for (int i = 0; i < 16; i++)
				{
					if (line + i < data.Length)
					{
						text.Append(data[line + i].ToString("X2")).Append(' ');
					}
					else
					{
						text.Append("   ");
					}
				}
				text.Append(' ');
				for (int i = 0; i < 16 && line + i < data.Length; i++)
				{
					byte b = data[line + i];
					text.Append(b >= 0x20 && b < 0x7F ? (char)b : '.');
				}
				text.Append("\r\n");
			}
			return text.ToString();
		}

		// ---- content tests ----------------------------------------------------------------

		/// <summary>
		/// True when the data holds a byte that does not occur in plain ASCII text (a control
		/// byte other than tab, CR and LF, or a byte of 127 or more).
		/// </summary>
		internal static bool IsBinary(byte[] data)
		{
			if (data == null)
			{
				return false;
			}
			foreach (byte b in data)
			{
				if ((b < 0x20 && b != 0x09 && b != 0x0A && b != 0x0D) || b >= 0x7F)
				{
					return true;
				}
			}
			return false;
		}

		internal static bool IsBinaryEncoding(byte[] data)
		{
			return IsBinary(data);
		}

		/// <summary>
		/// True when the data is a non-empty run of hex digit pairs (whitespace allowed).
		/// </summary>
		internal static bool IsHexText(byte[] data)
		{
			if (data == null)
			{
				return false;
			}
			int digits = 0;
			foreach (byte b in data)
			{
				if (Uri.IsHexDigit((char)b))
				{
					digits++;
				}
				else if (b != 0x20 && b != 0x09 && b != 0x0A && b != 0x0D)
				{
					return false;
				}
			}
			return digits > 0 && digits % 2 == 0;
		}

		/// <summary>
		/// True when the data is well-formed UTF-8.
		/// </summary>
		internal static bool IsUtf8(byte[] data)
		{
			if (data == null)
			{
				return false;
			}
			return System.Text.Unicode.Utf8.IsValid(data);
		}

		/// <summary>
		/// True when the data is well-formed UTF-8 without control characters other than tab, CR
		/// and LF.
		/// </summary>
		internal static bool IsText(byte[] data)
		{
			if (!IsUtf8(data))
			{
				return false;
			}
			foreach (byte b in data)
			{
				if ((b < 0x20 && b != 0x09 && b != 0x0A && b != 0x0D) || b == 0x7F)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// The charset name the data looks like: US-ASCII for 7-bit data, UTF-8 for well-formed
		/// UTF-8, ISO-8859-1 otherwise.
		/// </summary>
		internal static string DetectCharset(byte[] data)
		{
			if (data == null || data.Length == 0)
			{
				return "";
			}
			bool ascii = true;
			foreach (byte b in data)
			{
				if (b >= 0x80)
				{
					ascii = false;
					break;
				}
			}
			if (ascii)
			{
				return "US-ASCII";
			}
			return IsUtf8(data) ? "UTF-8" : "ISO-8859-1";
		}

		/// <summary>
		/// DER bytes of a certificate: binary data is copied, PEM or base64 text is decoded.
		/// </summary>
		internal static byte[] CertificateToDer(byte[] data)
		{
			if (data == null)
			{
				return null;
			}
			if (data.Length == 0 || IsBinaryEncoding(data))
			{
				return Copy(data);
			}
			string text = Encoding.Latin1.GetString(data);
			int begin = text.IndexOf("-----BEGIN ", StringComparison.Ordinal);
			if (begin >= 0)
			{
				int labelEnd = text.IndexOf("-----", begin + 11, StringComparison.Ordinal);
				if (labelEnd > begin)
				{
					return DecodePem(data, text.Substring(begin + 11, labelEnd - begin - 11));
				}
			}
			return DecodeBase64(text);
		}

		// ---- encodings by code ------------------------------------------------------------

		/// <summary>Encoding code: base64.</summary>
		internal const int CodeBase64 = 1;

		/// <summary>Encoding code: quoted-printable.</summary>
		internal const int CodeQuotedPrintable = 2;

		/// <summary>Encoding code: URL (percent) encoding.</summary>
		internal const int CodeUrl = 3;

		/// <summary>Encoding code: MD5 digest (encode only).</summary>
		internal const int CodeMd5 = 6;

		/// <summary>Encoding code: SHA-1 digest (encode only).</summary>
		internal const int CodeSha1 = 7;

		/// <summary>Encoding code: hex digits.</summary>
		internal const int CodeHex = 8;

		/// <summary>Encoding code: base64url without padding.</summary>
		internal const int CodeBase64Url = 14;

		/// <summary>Encoding code: SHA-256 digest (encode only).</summary>
		internal const int CodeSha256 = 15;

		/// <summary>
		/// Encodes count bytes from offset with the given code (see the Code constants). option
		/// asks for uppercase hex digits, or for base64 with CRLF after every 76 characters.
		/// </summary>
		internal static byte[] EncodeByCode(int code, byte[] data, int offset, int count, bool option)
		{
			if (data == null)
			{
				return null;
			}
			switch (code)
			{
				case CodeBase64:
					return EncodeBase64(data, offset, count, option);
				case CodeQuotedPrintable:
					return QuotedPrintableEncode(data, offset, count);
				case CodeUrl:
					return UrlEncode(data, offset, count);
				case CodeMd5:
					return System.Security.Cryptography.MD5.HashData(new ReadOnlySpan<byte>(data, offset, count));
				case CodeSha1:
					return System.Security.Cryptography.SHA1.HashData(new ReadOnlySpan<byte>(data, offset, count));
				case CodeHex:
					return HexEncode(data, offset, count, option);
				case CodeBase64Url:
					return Encoding.ASCII.GetBytes(ToBase64Url(CopyRange(data, offset, count)));
				case CodeSha256:
					return System.Security.Cryptography.SHA256.HashData(new ReadOnlySpan<byte>(data, offset, count));
				default:
					throw new ArgumentException("Unsupported encoding code " + code + ".");
			}
		}

		internal static byte[] EncodeByCode(int code, byte[] data, bool option)
		{
			if (data == null)
			{
				return null;
			}
			return EncodeByCode(code, data, 0, data.Length, option);
		}

		internal static byte[] EncodeByCode(int code, byte[] data, int offset, int count)
		{
			return EncodeByCode(code, data, offset, count, false);
		}

		/// <summary>
		/// Encodes the bytes with the given code (lowercase hex, base64 without line breaks).
		/// </summary>
		internal static byte[] EncodeByCode(int code, byte[] data)
		{
			return EncodeByCode(code, data, false);
		}

		internal static byte[] Encode(int code, byte[] data)
		{
			return EncodeByCode(code, data);
		}

		internal static byte[] EncodeWithMode(int code, byte[] data)
		{
			return Encode(code, data);
		}

		internal static byte[] TrimToLength(int code, byte[] data)
		{
			return Encode(code, data);
		}

		/// <summary>
		/// Decodes count bytes from offset that were encoded with the given code (base64,
		/// quoted-printable, URL, hex or base64url; digests cannot be decoded).
		/// </summary>
		internal static byte[] DecodeByCode(int code, byte[] data, int offset, int count)
		{
			if (data == null)
			{
				return null;
			}
			switch (code)
			{
				case CodeBase64:
					return DecodeBase64(Encoding.Latin1.GetString(data, offset, count));
				case CodeQuotedPrintable:
					return QuotedPrintableDecode(data, offset, count);
				case CodeUrl:
					return UrlDecode(data, offset, count);
				case CodeHex:
					return HexToBytes(Encoding.Latin1.GetString(data, offset, count));
				case CodeBase64Url:
					return FromBase64Url(Encoding.Latin1.GetString(data, offset, count));
				default:
					throw new ArgumentException("Unsupported decoding code " + code + ".");
			}
		}

		internal static byte[] DecodeByCode(int code, byte[] data)
		{
			if (data == null)
			{
				return null;
			}
			return DecodeByCode(code, data, 0, data.Length);
		}

		internal static byte[] DecodeText(int code, byte[] data)
		{
			return DecodeByCode(code, data);
		}

		internal static byte[] PadToLength(int code, byte[] data)
		{
			return DecodeText(code, data);
		}

		private static byte[] UrlEncode(byte[] data, int offset, int count)
		{
			StringBuilder text = new StringBuilder(count * 3);
			for (int i = offset; i < offset + count; i++)
			{
				byte b = data[i];
				if ((b >= 'A' && b <= 'Z') || (b >= 'a' && b <= 'z') || (b >= '0' && b <= '9') ||
					b == '-' || b == '_' || b == '.' || b == '~')
				{
					text.Append((char)b);
				}
				else
				{
					text.Append('%').Append(HexDigitsUpper[b >> 4]).Append(HexDigitsUpper[b & 0x0F]);
				}
			}
			return Encoding.ASCII.GetBytes(text.ToString());
		}

		private static byte[] UrlDecode(byte[] data, int offset, int count)
		{
			System.IO.MemoryStream output = new System.IO.MemoryStream(count);
			for (int i = offset; i < offset + count; i++)
			{
				byte b = data[i];
				if (b == '%' && i + 2 < offset + count && Uri.IsHexDigit((char)data[i + 1]) && Uri.IsHexDigit((char)data[i + 2]))
				{
					output.WriteByte((byte)((HexValue(data[i + 1]) << 4) | HexValue(data[i + 2])));
					i += 2;
				}
				else if (b == '+')
				{
					output.WriteByte((byte)' ');
				}
				else
				{
					output.WriteByte(b);
				}
			}
			return output.ToArray();
		}

		/// <summary>
		/// Quoted-printable (RFC 2045): CRLF line breaks are kept, lines are soft-wrapped at 76
		/// characters, and space or tab before a line break is escaped.
		/// </summary>
		private static byte[] QuotedPrintableEncode(byte[] data, int offset, int count)
		{
			StringBuilder text = new StringBuilder(count * 2);
			int lineLength = 0;
			int end = offset + count;
			for (int i = offset; i < end; i++)
			{
				byte b = data[i];
				if (b == '\r' && i + 1 < end && data[i + 1] == '\n')
				{
					text.Append("\r\n");
					lineLength = 0;
					i++;
					continue;
				}
				bool atLineEnd = i + 1 == end || (data[i + 1] == '\r' && i + 2 < end && data[i + 2] == '\n');
				string piece;
				if ((b >= 33 && b <= 126 && b != '=') || ((b == ' ' || b == '\t') && !atLineEnd))
				{
					piece = ((char)b).ToString();
				}
				else
				{
					piece = "=" + HexDigitsUpper[b >> 4] + HexDigitsUpper[b & 0x0F];
				}
				if (lineLength + piece.Length > 75)
				{
					text.Append("=\r\n");
					lineLength = 0;
				}
				text.Append(piece);
				lineLength += piece.Length;
			}
			return Encoding.ASCII.GetBytes(text.ToString());
		}

		private static byte[] QuotedPrintableDecode(byte[] data, int offset, int count)
		{
			System.IO.MemoryStream output = new System.IO.MemoryStream(count);
			int end = offset + count;
			for (int i = offset; i < end; i++)
			{
				byte b = data[i];
				if (b != '=')
				{
					output.WriteByte(b);
					continue;
				}
				if (i + 2 < end && Uri.IsHexDigit((char)data[i + 1]) && Uri.IsHexDigit((char)data[i + 2]))
				{
					output.WriteByte((byte)((HexValue(data[i + 1]) << 4) | HexValue(data[i + 2])));
					i += 2;
				}
				else if (i + 2 < end && data[i + 1] == '\r' && data[i + 2] == '\n')
				{
					i += 2;
				}
				else if (i + 1 < end && data[i + 1] == '\n')
				{
					i += 1;
				}
				else
				{
					output.WriteByte(b);
				}
			}
			return output.ToArray();
		}

		private static int HexValue(byte digit)
		{
			if (digit >= '0' && digit <= '9')
			{
				return digit - '0';
			}
			if (digit >= 'a' && digit <= 'f')
			{
				return digit - 'a' + 10;
			}
			return digit - 'A' + 10;
		}
	}
}
