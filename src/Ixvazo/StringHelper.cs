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
		internal static byte[] a(byte[] source, int offset, int count)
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
			return a(source, offset, count);
		}

		internal static byte[] SubArray(byte[] source, int offset, int count)
		{
			return a(source, offset, count);
		}

		internal static byte[] Slice(byte[] source, int offset, int count)
		{
			return a(source, offset, count);
		}

		internal static byte[] CopyOfRange(byte[] source, int offset, int count)
		{
			return a(source, offset, count);
		}

		internal static byte[] CopyPart(byte[] source, int offset, int count)
		{
			return a(source, offset, count);
		}

		internal static byte[] CloneSubArray(byte[] source, int offset, int count)
		{
			return a(source, offset, count);
		}

		/// <summary>
		/// A copy of the whole array. Null gives null.
		/// </summary>
		internal static byte[] N(byte[] source)
		{
			if (source == null)
			{
				return null;
			}
			return (byte[])source.Clone();
		}

		internal static byte[] CloneBytes(byte[] source)
		{
			return N(source);
		}

		internal static byte[] CopyBytes(byte[] source)
		{
			return N(source);
		}

		internal static byte[] Copy(byte[] source)
		{
			return N(source);
		}

		/// <summary>
		/// Concatenates two arrays; a null part counts as empty.
		/// </summary>
		internal static byte[] aa(byte[] first, byte[] second)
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
			return aa(first, second);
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
		internal static void Hl(byte[] data)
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
			return a(data, start, data.Length - start);
		}

		// ---- comparisons ------------------------------------------------------------------

		/// <summary>
		/// True when both arrays are null, or both have the same length and content.
		/// </summary>
		internal static bool DH(byte[] first, byte[] second)
		{
			if (first == null || second == null)
			{
				return first == second;
			}
			return first.AsSpan().SequenceEqual(second);
		}

		internal static bool BytesEqual(byte[] first, byte[] second)
		{
			return DH(first, second);
		}

		internal static bool Da(byte[] first, byte[] second)
		{
			return DH(first, second);
		}

		// ---- text to bytes ----------------------------------------------------------------

		/// <summary>
		/// One byte per character (ISO-8859-1). Null gives null.
		/// </summary>
		internal static byte[] wR(string text)
		{
			if (text == null)
			{
				return null;
			}
			return Encoding.Latin1.GetBytes(text);
		}

		internal static byte[] ToBytes(string text)
		{
			return wR(text);
		}

		internal static byte[] GetBytes(string text)
		{
			return wR(text);
		}

		internal static byte[] StringToBytes(string text)
		{
			return wR(text);
		}

		internal static byte[] S2BArray(string text)
		{
			return wR(text);
		}

		internal static byte[] Encode(string text)
		{
			return wR(text);
		}

		internal static byte[] EncodeBytes(string text)
		{
			return wR(text);
		}

		internal static byte[] EncodeDefault(string text)
		{
			return wR(text);
		}

		internal static byte[] DecodeBytes(string text)
		{
			return wR(text);
		}

		internal static byte[] ToUtf8Bytes(string text)
		{
			return Hv(text);
		}

		/// <summary>
		/// ASCII text to bytes, one byte per character (ISO-8859-1 for anything above 127).
		/// Null gives null.
		/// </summary>
		internal static byte[] wZ(string text)
		{
			if (text == null)
			{
				return null;
			}
			return Encoding.Latin1.GetBytes(text);
		}

		internal static byte[] ToAscii(string text)
		{
			return wZ(text);
		}

		internal static byte[] ToAsciiBytes(string text)
		{
			return wZ(text);
		}

		internal static byte[] EscapeNoEOL(string text)
		{
			return wZ(text);
		}

		/// <summary>
		/// UTF-8 bytes of the text. Null gives null.
		/// </summary>
		internal static byte[] Hv(string text)
		{
			if (text == null)
			{
				return null;
			}
			return Encoding.UTF8.GetBytes(text);
		}

		internal static byte[] GetUtf8Bytes(string text)
		{
			return Hv(text);
		}

		internal static byte[] ToByteArray(string text)
		{
			return Hv(text);
		}

		/// <summary>
		/// Bytes of the text in the named charset; a null or empty name uses ISO-8859-1.
		/// </summary>
		internal static byte[] Dt(string text, string charset)
		{
			if (text == null)
			{
				return null;
			}
			return GetEncoding(charset).GetBytes(text);
		}

		internal static byte[] Encode(string text, string charset)
		{
			return Dt(text, charset);
		}

		internal static byte[] ToBytes(string text, string charset)
		{
			return Dt(text, charset);
		}

		internal static byte[] GetBytes(string text, string charset)
		{
			return Dt(text, charset);
		}

		/// <summary>
		/// The platform default encoding.
		/// </summary>
		internal static Encoding E()
		{
			return Encoding.Default;
		}

		private static Encoding GetEncoding(string charset)
		{
			if (charset == null || charset.Trim().Length == 0)
			{
				return Encoding.Latin1;
			}
			return Encoding.GetEncoding(charset.Trim());
		}

		// ---- bytes to text ----------------------------------------------------------------

		/// <summary>
		/// One character per byte (ISO-8859-1). Null gives null.
		/// </summary>
		internal static string wx(byte[] data)
		{
			if (data == null)
			{
				return null;
			}
			return Encoding.Latin1.GetString(data);
		}

		internal static string GetString(byte[] data)
		{
			return wx(data);
		}

		internal static string BytesToString(byte[] data)
		{
			return wx(data);
		}

		internal static string Decode(byte[] data)
		{
			return wx(data);
		}

		internal static string BytesToText(byte[] data)
		{
			return wx(data);
		}

		internal static string Bytes2string(byte[] data)
		{
			return wx(data);
		}

		internal static string DecodeDefault(byte[] data)
		{
			return wx(data);
		}

		/// <summary>
		/// ASCII bytes to text, one character per byte (ISO-8859-1 above 127). Null gives null.
		/// </summary>
		internal static string wq(byte[] data)
		{
			if (data == null)
			{
				return null;
			}
			return Encoding.Latin1.GetString(data);
		}

		internal static string FromBytes(byte[] data)
		{
			return wq(data);
		}

		internal static string DecodeString(byte[] data)
		{
			return wq(data);
		}

		internal static string ToText(byte[] data)
		{
			return wq(data);
		}

		internal static string ToAsciiString(byte[] data)
		{
			return wq(data);
		}

		/// <summary>
		/// UTF-8 bytes to text. Null gives null.
		/// </summary>
		internal static string wa(byte[] data)
		{
			if (data == null)
			{
				return null;
			}
			return Encoding.UTF8.GetString(data);
		}

		internal static string DecodeUtf8(byte[] data)
		{
			return wa(data);
		}

		/// <summary>
		/// Text of count bytes from offset, one character per byte (ISO-8859-1).
		/// </summary>
		internal static string kg(byte[] data, int offset, int count)
		{
			if (data == null)
			{
				return null;
			}
			return Encoding.Latin1.GetString(data, offset, count);
		}

		internal static string GetString(byte[] data, int offset, int count)
		{
			return kg(data, offset, count);
		}

		internal static string ToText(byte[] data, int offset, int count)
		{
			return kg(data, offset, count);
		}

		internal static string DecodeRange(byte[] data, int offset, int count)
		{
			return kg(data, offset, count);
		}

		internal static string GetAsciiString(byte[] data, int offset, int count)
		{
			return kg(data, offset, count);
		}

		/// <summary>
		/// UTF-8 text of count bytes from offset.
		/// </summary>
		internal static string kT(byte[] data, int offset, int count)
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
		internal static string Di(byte[] data, string charset)
		{
			if (data == null)
			{
				return null;
			}
			return GetEncoding(charset).GetString(data);
		}

		internal static string Decode(byte[] data, string charset)
		{
			return Di(data, charset);
		}

		internal static string DecodeString(byte[] data, string charset)
		{
			return Di(data, charset);
		}

		internal static string FromBytes(byte[] data, string charset)
		{
			return Di(data, charset);
		}

		// ---- hex --------------------------------------------------------------------------

		/// <summary>
		/// Lowercase hex digits of the bytes. Null gives null.
		/// </summary>
		internal static string wy(byte[] data)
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
		internal static byte[] wS(string hex)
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
			return wS(hex);
		}

		internal static byte[] FromHexString(string hex)
		{
			return wS(hex);
		}

		/// <summary>
		/// Hex digits of the bytes as ASCII bytes (uppercase when upper is true).
		/// </summary>
		private static byte[] HexEncode(byte[] data, int offset, int count, bool upper)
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
		internal static byte[] w(byte[] data, int offset, int count, bool lineBreaks)
		{
			if (data == null)
			{
				return null;
			}
			string text = Convert.ToBase64String(data, offset, count,
				lineBreaks ? Base64FormattingOptions.InsertLineBreaks : Base64FormattingOptions.None);
			return Encoding.ASCII.GetBytes(text);
		}

		internal static byte[] a(byte[] data, bool lineBreaks)
		{
			if (data == null)
			{
				return null;
			}
			return w(data, 0, data.Length, lineBreaks);
		}

		/// <summary>
		/// Base64 with line breaks, as ASCII bytes.
		/// </summary>
		internal static byte[] a(byte[] data)
		{
			return a(data, true);
		}

		internal static byte[] EncodeBytes(byte[] data)
		{
			return a(data, true);
		}

		internal static byte[] EncodeBase64(byte[] data)
		{
			return a(data, true);
		}

		internal static byte[] EncodeBase64(byte[] data, bool lineBreaks)
		{
			return a(data, lineBreaks);
		}

		/// <summary>
		/// Base64 text of the bytes, without line breaks.
		/// </summary>
		internal static string Base64Encode(byte[] data, bool lineBreaks)
		{
			return wq(a(data, lineBreaks));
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
		internal static byte[] E(string text)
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
			return E(text);
		}

		internal static byte[] FromBase64(string text)
		{
			return E(text);
		}

		/// <summary>
		/// Decodes base64 held as ASCII bytes.
		/// </summary>
		internal static byte[] C(byte[] data)
		{
			if (data == null)
			{
				return null;
			}
			return E(Encoding.Latin1.GetString(data));
		}

		internal static byte[] DecodeBase64Bytes(byte[] data)
		{
			return C(data);
		}

		/// <summary>
		/// Base64url text (RFC 4648 section 5) without padding.
		/// </summary>
		internal static string wv(byte[] data)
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
		internal static byte[] ww(string text)
		{
			if (text == null)
			{
				return null;
			}
			return E(text.Replace('-', '+').Replace('_', '/'));
		}

		// ---- PEM --------------------------------------------------------------------------

		/// <summary>
		/// Armors data: a BEGIN line made of dashCount dashes around "BEGIN label", the optional
		/// header text, the base64 body in lines of lineWidth characters, and the END line, all
		/// with CRLF line ends. The result is ASCII bytes.
		/// </summary>
		internal static byte[] D(byte[] data, string label, int dashCount, int lineWidth, string header)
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
			return D(data, label, dashCount, 64, null);
		}

		/// <summary>
		/// PEM: "-----BEGIN label-----", base64 in 64-character lines, "-----END label-----".
		/// </summary>
		internal static byte[] Dl(byte[] data, string label)
		{
			return D(data, label, 5, 64, null);
		}

		internal static byte[] PemEncode(byte[] data, string label)
		{
			return Dl(data, label);
		}

		internal static byte[] EncodePem(byte[] data, string label)
		{
			return Dl(data, label);
		}

		internal static byte[] ToPem(byte[] data, string label)
		{
			return Dl(data, label);
		}

		/// <summary>
		/// Reads the body of the first "BEGIN label" block in PEM text held as bytes: header lines
		/// (those with ':' before the first blank line) are skipped and the base64 body is decoded.
		/// When the text has no such block the input is returned unchanged.
		/// </summary>
		internal static byte[] DD(byte[] pem, string label)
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
			return E(body.ToString());
		}

		// ---- integers and bytes -----------------------------------------------------------

		/// <summary>
		/// Big-endian integer of count bytes (at most 4 matter) from offset.
		/// </summary>
		internal static int m(byte[] data, int offset, int count)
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
			return m(data, offset, count);
		}

		internal static int ReadInt(byte[] data, int offset, int count)
		{
			return m(data, offset, count);
		}

		internal static int ReadNumber(byte[] data, int offset, int count)
		{
			return m(data, offset, count);
		}

		internal static int ToInt32(byte[] data, int offset, int count)
		{
			return m(data, offset, count);
		}

		/// <summary>
		/// Big-endian 32-bit integer at offset.
		/// </summary>
		internal static int Dm(byte[] data, int offset)
		{
			return m(data, offset, 4);
		}

		internal static int ReadInt32BigEndian(byte[] data, int offset)
		{
			return Dm(data, offset);
		}

		/// <summary>
		/// Big-endian value of count bytes (at most 8 matter) from offset.
		/// </summary>
		internal static long O(byte[] data, int offset, int count)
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
		internal static long kP(byte[] data, int offset, int count)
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
		internal static void Q(long value, byte[] target, int offset, int count)
		{
			for (int i = offset + count - 1; i >= offset; i--)
			{
				target[i] = (byte)value;
				value >>= 8;
			}
		}

		internal static void PutBytes(long value, byte[] target, int offset, int count)
		{
			Q(value, target, offset, count);
		}

		/// <summary>
		/// Writes the low count bytes of value into target at offset, least significant first.
		/// </summary>
		internal static void H(long value, byte[] target, int offset, int count)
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
		internal static byte[] DZ(long value, int size)
		{
			byte[] result = new byte[size];
			Q(value, result, 0, size);
			return result;
		}

		internal static byte[] m(long value, int size)
		{
			return DZ(value, size);
		}

		internal static byte[] IntToBytes(long value, int size)
		{
			return DZ(value, size);
		}

		internal static byte[] ToBigEndian(long value, int size)
		{
			return DZ(value, size);
		}

		internal static byte[] LongToBigEndian(long value, int size)
		{
			return DZ(value, size);
		}

		internal static byte[] GetBytes(long value, int size)
		{
			return DZ(value, size);
		}

		/// <summary>
		/// The low size bytes of value, least significant first.
		/// </summary>
		internal static byte[] ToLittleEndian(long value, int size)
		{
			byte[] result = new byte[size];
			H(value, result, 0, size);
			return result;
		}

		/// <summary>
		/// Four bytes, big-endian.
		/// </summary>
		internal static byte[] Hd(long value)
		{
			return DZ(value, 4);
		}

		internal static byte[] wN(long value)
		{
			return DZ(value, 4);
		}

		/// <summary>
		/// Eight bytes, big-endian.
		/// </summary>
		internal static byte[] HO(long value)
		{
			return DZ(value, 8);
		}
	}
}
