using System;
using System.Globalization;
using System.Text;

namespace Ixvazo
{
	/// <summary>
	/// Growable byte buffer that is also used as a mutable string. The content is kept as raw
	/// bytes; text goes in and comes out as UTF-8. Short obfuscated names and the descriptive
	/// names used by newer callers refer to the same operations (the latter forward to the former).
	/// </summary>
	internal class TextBuffer
	{
		private static readonly Encoding TextEncoding = new UTF8Encoding(false, false);

		private byte[] data;
		private int length;

		public TextBuffer()
		{
			data = new byte[16];
			length = 0;
		}

		public TextBuffer(string text) : this()
		{
			m(text);
		}

		public TextBuffer(byte[] bytes) : this()
		{
			O(bytes);
		}

		// ------------------------------------------------------------------ storage

		private void EnsureCapacity(int needed)
		{
			if (needed <= data.Length)
				return;
			int size = Math.Max(needed, data.Length * 2 + 16);
			byte[] grown = new byte[size];
			Buffer.BlockCopy(data, 0, grown, 0, length);
			data = grown;
		}

		private static byte[] Encode(string text)
		{
			return text == null ? new byte[0] : TextEncoding.GetBytes(text);
		}

		private int Clamp(int value)
		{
			if (value < 0) return 0;
			if (value > length) return length;
			return value;
		}

		// ------------------------------------------------------------------ length / clear

		/// <summary>Number of bytes held.</summary>
		public int N() { return length; }
		public int GetLength() { return N(); }
		public int Length() { return N(); }

		/// <summary>Empties the buffer.</summary>
		public void B() { length = 0; }
		public void Clear() { B(); }
		public void Reset() { B(); }

		/// <summary>Truncates (or zero-extends) the content to the given length.</summary>
		public void rq(int newLength)
		{
			if (newLength < 0) newLength = 0;
			if (newLength > length)
			{
				EnsureCapacity(newLength);
				Array.Clear(data, length, newLength - length);
			}
			length = newLength;
		}
		public void SetLength(int newLength) { rq(newLength); }

		// ------------------------------------------------------------------ reading

		/// <summary>The content as text.</summary>
		public string H() { return TextEncoding.GetString(data, 0, length); }
		public string GetText() { return H(); }
		public string Str() { return H(); }
		public string GetString() { return H(); }
		public override string ToString() { return H(); }

		/// <summary>A copy of the content bytes.</summary>
		public byte[] I()
		{
			byte[] copy = new byte[length];
			Buffer.BlockCopy(data, 0, copy, 0, length);
			return copy;
		}
		public byte[] GetBytes() { return I(); }
		public byte[] ToArray() { return I(); }

		/// <summary>A copy of the bytes from the given position to the end.</summary>
		public byte[] re(int position)
		{
			position = Clamp(position);
			byte[] copy = new byte[length - position];
			Buffer.BlockCopy(data, position, copy, 0, copy.Length);
			return copy;
		}
		public byte[] BytesFrom(int position) { return re(position); }
		public byte[] GetBytesFrom(int position) { return re(position); }

		/// <summary>The byte at the index as a character (0 when out of range).</summary>
		public char rC(int index)
		{
			if (index < 0 || index >= length) return '\0';
			return (char)data[index];
		}
		public byte GetByteAt(int index)
		{
			if (index < 0 || index >= length) return 0;
			return data[index];
		}

		/// <summary>Text from the given position to the end.</summary>
		public string rO(int start)
		{
			start = Clamp(start);
			return TextEncoding.GetString(data, start, length - start);
		}
		public string Substring(int start) { return rO(start); }

		// ------------------------------------------------------------------ assigning

		/// <summary>Replaces the content with the text.</summary>
		public void m(string text)
		{
			length = 0;
			r(text);
		}
		public void m(TextBuffer other)
		{
			rY(other);
		}
		public void SetText(string text) { m(text); }
		public void SetText(TextBuffer other) { m(other); }
		public void Set(string text) { m(text); }
		public void Set(TextBuffer other) { m(other); }
		public void SetString(string text) { m(text); }

		/// <summary>Replaces the content with a copy of another buffer.</summary>
		public void rY(TextBuffer other)
		{
			if (other == null || ReferenceEquals(other, this))
			{
				if (other == null) length = 0;
				return;
			}
			length = 0;
			E(other.data, other.length);
		}
		public void rY(string text) { m(text); }
		public void rY(byte[] bytes) { O(bytes); }

		/// <summary>Replaces the content with the bytes.</summary>
		public void O(byte[] bytes)
		{
			length = 0;
			K(bytes);
		}
		public void Assign(byte[] bytes) { O(bytes); }
		public void Assign(string text) { m(text); }
		public void Assign(TextBuffer other) { rY(other); }
		public void SetBytes(byte[] bytes) { O(bytes); }
		public void Set(byte[] bytes) { O(bytes); }

		/// <summary>Replaces the content with the first count bytes of the array.</summary>
		public void Q(byte[] bytes, int count)
		{
			length = 0;
			E(bytes, count);
		}
		public void Assign(byte[] bytes, int count) { Q(bytes, count); }
		public void Set(byte[] bytes, int count) { Q(bytes, count); }

		// ------------------------------------------------------------------ appending

		/// <summary>Appends the text; returns the new length.</summary>
		public int r(string text)
		{
			byte[] bytes = Encode(text);
			E(bytes, bytes.Length);
			return length;
		}
		public int r(TextBuffer other)
		{
			if (other != null) E(other.data, other.length);
			return length;
		}
		public int r(char c)
		{
			a(c);
			return length;
		}
		public void Append(string text) { r(text); }
		public void Append(TextBuffer other) { r(other); }
		public void Append(char c) { a(c); }
		public void Append(byte[] bytes) { K(bytes); }
		public void Append(byte[] bytes, int count) { E(bytes, count); }
		/// <summary>Appends the raw byte (without this, a byte would bind to Append(int) and be written as decimal text).</summary>
		public void Append(byte value) { Z(value); }
		public void Append(int value) { X(value); }
		public void Append(long value) { N(value); }
		public void AppendText(string text) { r(text); }
		public void AppendString(string text) { r(text); }

		/// <summary>Appends a single character.</summary>
		public void a(char c)
		{
			if (c < 0x80)
				Z((byte)c);
			else
				r(c.ToString());
		}
		public void AppendChar(char c) { a(c); }

		/// <summary>Appends a single byte.</summary>
		public void Z(byte b)
		{
			EnsureCapacity(length + 1);
			data[length++] = b;
		}
		public void AppendByte(byte b) { Z(b); }

		/// <summary>Appends all bytes of the array.</summary>
		public void K(byte[] bytes)
		{
			if (bytes != null) E(bytes, bytes.Length);
		}
		public void AppendBytes(byte[] bytes) { K(bytes); }

		/// <summary>Appends the first count bytes of the array.</summary>
		public void E(byte[] bytes, int count)
		{
			if (bytes == null || count <= 0) return;
			if (count > bytes.Length) count = bytes.Length;
			EnsureCapacity(length + count);
			Buffer.BlockCopy(bytes, 0, data, length, count);
			length += count;
		}
		public void w(byte[] bytes, int count) { E(bytes, count); }
		public void AppendData(byte[] bytes, int count) { E(bytes, count); }

		/// <summary>Appends the decimal form of the number.</summary>
		public void X(int value) { r(value.ToString(CultureInfo.InvariantCulture)); }
		public void AppendInt(int value) { X(value); }
		public void N(long value) { r(value.ToString(CultureInfo.InvariantCulture)); }
		public void AppendNumber(long value) { N(value); }

		/// <summary>Appends the text URL-encoded (RFC 3986 unreserved characters kept).</summary>
		public void KI(string text)
		{
			byte[] bytes = Encode(text);
			for (int i = 0; i < bytes.Length; i++)
			{
				byte b = bytes[i];
				if ((b >= 'A' && b <= 'Z') || (b >= 'a' && b <= 'z') || (b >= '0' && b <= '9') ||
					b == '-' || b == '_' || b == '.' || b == '~')
				{
					Z(b);
				}
				else
				{
					Z((byte)'%');
					Z((byte)"0123456789ABCDEF"[b >> 4]);
					Z((byte)"0123456789ABCDEF"[b & 15]);
				}
			}
		}
		public void AppendEncoded(string text) { KI(text); }

		/// <summary>Appends a printf-style formatted text (%s, %d, %x, %%).</summary>
		public void P(string format, params object[] args) { r(Ub(format, args)); }
		public void AppendFormat(string format, params object[] args) { P(format, args); }

		/// <summary>Replaces the content with a printf-style formatted text.</summary>
		public void C(string format, params object[] args) { m(Ub(format, args)); }
		public void Format(string format, params object[] args) { C(format, args); }

		// ------------------------------------------------------------------ removing / slicing

		/// <summary>Removes the first count bytes.</summary>
		public void rl(int count)
		{
			count = Clamp(count);
			if (count == 0) return;
			Buffer.BlockCopy(data, count, data, 0, length - count);
			length -= count;
		}
		public void DropFirst(int count) { rl(count); }
		public void RemoveStart(int count) { rl(count); }
		public void ra(int count) { rl(count); }
		public void RemoveFront(int count) { rl(count); }
		public void ConsumeBytes(int count) { rl(count); }

		/// <summary>Keeps only the bytes in [start, end).</summary>
		public void N(int start, int end)
		{
			start = Clamp(start);
			end = Clamp(end);
			if (end < start) end = start;
			if (start > 0)
				Buffer.BlockCopy(data, start, data, 0, end - start);
			length = end - start;
		}
		public void Keep(int start, int end) { N(start, end); }
		public void KeepRange(int start, int end) { N(start, end); }

		/// <summary>Removes leading and trailing white space.</summary>
		public void O()
		{
			F();
			C();
		}
		public void Trim() { O(); }
		public void Normalize() { O(); }

		/// <summary>Removes trailing white space.</summary>
		public void F()
		{
			while (length > 0 && IsSpace(data[length - 1]))
				length--;
		}
		public void TrimEnd() { F(); }

		/// <summary>Removes leading white space.</summary>
		public void C()
		{
			int i = 0;
			while (i < length && IsSpace(data[i]))
				i++;
			rl(i);
		}
		public void TrimStart() { C(); }

		private static bool IsSpace(byte b)
		{
			return b == ' ' || b == '\t' || b == '\r' || b == '\n' || b == '\f' || b == '\v';
		}

		/// <summary>Replaces every occurrence of the old text by the new text.</summary>
		public void xQ(string oldText, string newText)
		{
			if (string.IsNullOrEmpty(oldText)) return;
			string text = H();
			if (text.IndexOf(oldText, StringComparison.Ordinal) < 0) return;
			m(text.Replace(oldText, newText ?? ""));
		}
		public void Replace(string oldText, string newText) { xQ(oldText, newText); }
		public void Replace(string oldText, TextBuffer newText) { xQ(oldText, newText == null ? "" : newText.H()); }

		/// <summary>Converts the content to upper case.</summary>
		public void m() { m(H().ToUpperInvariant()); }
		public void ToUpperCase() { m(); }

		// ------------------------------------------------------------------ searching

		/// <summary>Byte position of the text, or -1.</summary>
		public int rS(string text) { return IndexOfBytes(Encode(text), 0); }
		public int IndexOf(string text) { return rS(text); }
		public int IndexOf(TextBuffer text) { return text == null ? -1 : IndexOfBytes(text.I(), 0); }

		/// <summary>Byte position of the character, or -1.</summary>
		public int rf(char c) { return xU(c, 0); }
		public int IndexOf(char c) { return rf(c); }

		/// <summary>Byte position of the character at or after the start, or -1.</summary>
		public int xU(char c, int start)
		{
			if (c >= 0x80) return IndexOfBytes(Encode(c.ToString()), start);
			for (int i = Math.Max(0, start); i < length; i++)
				if (data[i] == c) return i;
			return -1;
		}

		/// <summary>Byte position of the text at or after the start, or -1.</summary>
		public int T(string text, int start) { return IndexOfBytes(Encode(text), start); }
		public int IndexOfFrom(string text, int start) { return T(text, start); }

		/// <summary>Last byte position of the character, or -1.</summary>
		public int rb(char c)
		{
			if (c >= 0x80) return LastIndexOfBytes(Encode(c.ToString()));
			for (int i = length - 1; i >= 0; i--)
				if (data[i] == c) return i;
			return -1;
		}

		/// <summary>Last byte position of the text, or -1.</summary>
		public int rG(string text) { return LastIndexOfBytes(Encode(text)); }

		private int IndexOfBytes(byte[] pattern, int start)
		{
			if (start < 0) start = 0;
			for (int i = start; i + pattern.Length <= length; i++)
			{
				if (MatchAt(pattern, i)) return i;
			}
			return -1;
		}

		private int LastIndexOfBytes(byte[] pattern)
		{
			for (int i = length - pattern.Length; i >= 0; i--)
			{
				if (MatchAt(pattern, i)) return i;
			}
			return -1;
		}

		private bool MatchAt(byte[] pattern, int position)
		{
			if (position < 0 || position + pattern.Length > length) return false;
			for (int j = 0; j < pattern.Length; j++)
				if (data[position + j] != pattern[j]) return false;
			return true;
		}

		/// <summary>True when the content begins with the text.</summary>
		public bool rX(string text) { return MatchAt(Encode(text), 0); }
		public bool StartsWith(string text) { return rX(text); }

		/// <summary>True when the content ends with the text.</summary>
		public bool rI(string text)
		{
			byte[] pattern = Encode(text);
			return MatchAt(pattern, length - pattern.Length);
		}
		public bool EndsWith(string text) { return rI(text); }

		/// <summary>True when the content contains the text.</summary>
		public bool rD(string text) { return rS(text) >= 0; }
		public bool Contains(string text) { return rD(text); }
		public bool Contains(TextBuffer text) { return IndexOf(text) >= 0; }

		// ------------------------------------------------------------------ comparing

		/// <summary>True when the content equals the text.</summary>
		public bool rr(string text) { return string.Equals(H(), text ?? "", StringComparison.Ordinal); }
		public bool rr(TextBuffer other) { return other != null && V(other.data, other.length); }
		public bool EqualsText(string text) { return rr(text); }
		public bool Equal(string text) { return rr(text); }
		public bool Equal(byte[] bytes, int count) { return V(bytes, count); }
		public bool IsEqualTo(string text) { return rr(text); }
		public bool IsEqual(string text) { return rr(text); }
		public bool IsEqual(TextBuffer other) { return rr(other); }

		/// <summary>True when the content equals the text, ignoring case.</summary>
		public bool rK(string text) { return string.Equals(H(), text ?? "", StringComparison.OrdinalIgnoreCase); }
		public bool EqualsIgnoreCase(string text) { return rK(text); }

		/// <summary>True when the content equals the first count bytes of the array.</summary>
		public bool V(byte[] bytes, int count)
		{
			if (bytes == null) return length == 0;
			if (count != length || count > bytes.Length) return false;
			for (int i = 0; i < count; i++)
				if (data[i] != bytes[i]) return false;
			return true;
		}
		public bool ContentEquals(byte[] bytes, int count) { return V(bytes, count); }

		/// <summary>Overwrites the byte at the index (ignored when out of range).</summary>
		public void Y(int index, char c)
		{
			if (index >= 0 && index < length) data[index] = (byte)c;
		}

		/// <summary>Overwrites the byte at the index (ignored when out of range).</summary>
		public void j(int index, byte value)
		{
			if (index >= 0 && index < length) data[index] = value;
		}

		/// <summary>Ordinal comparison of two strings (null sorts first).</summary>
		public static int Compare(string a, string b) { return string.CompareOrdinal(a, b); }

		/// <summary>Ordinal comparison, ignoring case.</summary>
		public static int xT(string a, string b)
		{
			return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>Ordinal, case-sensitive comparison.</summary>
		public static int xV(string a, string b) { return string.CompareOrdinal(a, b); }

		// ------------------------------------------------------------------ formatting

		/// <summary>
		/// printf-style formatting: %s, %d, %i, %u, %ld, %lld, %x, %X, %c and %% (flags and width
		/// digits are accepted; width pads with spaces, or zeros after a 0 flag).
		/// </summary>
		public static string Ub(string format, params object[] args)
		{
			if (format == null) return "";
			StringBuilder sb = new StringBuilder();
			int argIndex = 0;
			for (int i = 0; i < format.Length; i++)
			{
				char c = format[i];
				if (c != '%' || i + 1 >= format.Length)
				{
					sb.Append(c);
					continue;
				}
				i++;
				if (format[i] == '%')
				{
					sb.Append('%');
					continue;
				}
				bool zeroPad = false, leftAlign = false;
				while (i < format.Length && (format[i] == '0' || format[i] == '-' || format[i] == '+' || format[i] == ' '))
				{
					if (format[i] == '0') zeroPad = true;
					if (format[i] == '-') leftAlign = true;
					i++;
				}
				int width = 0;
				while (i < format.Length && char.IsDigit(format[i]))
					width = width * 10 + (format[i++] - '0');
				while (i < format.Length && (format[i] == 'l' || format[i] == 'h'))
					i++;
				if (i >= format.Length) break;
				char spec = format[i];
				object arg = (args != null && argIndex < args.Length) ? args[argIndex++] : null;
				string text;
				switch (spec)
				{
					case 'd':
					case 'i':
					case 'u':
						text = arg == null ? "0" : Convert.ToInt64(arg, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
						break;
					case 'x':
						text = arg == null ? "0" : Convert.ToInt64(arg, CultureInfo.InvariantCulture).ToString("x", CultureInfo.InvariantCulture);
						break;
					case 'X':
						text = arg == null ? "0" : Convert.ToInt64(arg, CultureInfo.InvariantCulture).ToString("X", CultureInfo.InvariantCulture);
						break;
					case 'c':
						text = arg == null ? "" : Convert.ToChar(arg, CultureInfo.InvariantCulture).ToString();
						break;
					default:
						text = arg == null ? "" : Convert.ToString(arg, CultureInfo.InvariantCulture);
						break;
				}
				if (text.Length < width)
				{
					if (leftAlign) text = text.PadRight(width);
					else text = text.PadLeft(width, zeroPad && spec != 's' ? '0' : ' ');
				}
				sb.Append(text);
			}
			return sb.ToString();
		}

		// ------------------------------------------------------------------ more helpers

		/// <summary>The internal array (valid up to N()); not a copy.</summary>
		public byte[] GetBuffer() { return data; }

		/// <summary>Appends the first count characters of the text.</summary>
		public void w(string text, int count)
		{
			if (text == null) return;
			if (count > text.Length) count = text.Length;
			if (count > 0) r(text.Substring(0, count));
		}
		/// <summary>Appends the Base64 form of the first count characters of the text.</summary>
		public void xY(string text, int count) { TextBuffer raw = new TextBuffer(); raw.w(text, count); AppendBase64(raw.data, raw.length); }

		/// <summary>Replaces the content with the first count characters of the text.</summary>
		public void U(string text, int count)
		{
			length = 0;
			w(text, count);
		}

		/// <summary>Appends count bytes of the array starting at offset.</summary>
		public void j(byte[] bytes, int offset, int count)
		{
			if (bytes == null || count <= 0 || offset < 0 || offset >= bytes.Length) return;
			if (offset + count > bytes.Length) count = bytes.Length - offset;
			EnsureCapacity(length + count);
			Buffer.BlockCopy(bytes, offset, data, length, count);
			length += count;
		}

		/// <summary>Replaces the content with the decimal form of the number.</summary>
		public void D(long value)
		{
			length = 0;
			N(value);
		}
		public void SetInt(int value)
		{
			length = 0;
			X(value);
		}

		/// <summary>Appends the decimal form of the number.</summary>
		public void S(long value) { N(value); }

		/// <summary>The content parsed as an integer (0 when it is not a number).</summary>
		public int S()
		{
			int result;
			return int.TryParse(H().Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
		}
		public int ToInt() { return S(); }

		/// <summary>The content parsed as a long integer (0 when it is not a number).</summary>
		public long E()
		{
			long result;
			return long.TryParse(H().Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0L;
		}
		public long ToLong() { return E(); }

		/// <summary>True when the buffer holds nothing.</summary>
		public bool a() { return length == 0; }
		/// <summary>Decodes the Base64 text held into its bytes, in place.</summary>
		public void DecodeBase64() { O(StringHelper.j(StringHelper.CodeBase64, data, 0, length)); }

		/// <summary>Removes trailing occurrences of the character.</summary>
		public void rv(char c)
		{
			while (length > 0 && data[length - 1] == c)
				length--;
		}
		public void rN(char c) { rv(c); }

		/// <summary>True when the content equals the bytes.</summary>
		public bool rP(byte[] bytes) { return bytes == null ? length == 0 : V(bytes, bytes.Length); }
		public bool rP(TextBuffer other) { return rr(other); }

		/// <summary>Byte position of the text ignoring case, or -1.</summary>
		public int rW(string text)
		{
			if (text == null) return -1;
			int index = H().IndexOf(text, StringComparison.OrdinalIgnoreCase);
			return index < 0 ? -1 : TextEncoding.GetByteCount(H().Substring(0, index));
		}

		/// <summary>Appends the text escaped for an XML attribute value.</summary>
		public void rh(string text)
		{
			if (text == null) return;
			r(text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;"));
		}

		/// <summary>Appends the text escaped for XML element content.</summary>
		public void Kl(string text)
		{
			if (text == null) return;
			r(text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;"));
		}

		/// <summary>Appends the bytes as lower-case hex digits.</summary>
		public void KP(byte[] bytes)
		{
			if (bytes == null) return;
			for (int i = 0; i < bytes.Length; i++)
			{
				Z((byte)"0123456789abcdef"[bytes[i] >> 4]);
				Z((byte)"0123456789abcdef"[bytes[i] & 15]);
			}
		}

		/// <summary>Appends a hex dump of the bytes, 16 per line (offset, hex, printable text).</summary>
		public void KX(byte[] bytes)
		{
			if (bytes == null) return;
			for (int line = 0; line < bytes.Length; line += 16)
			{
				r(line.ToString("x4", CultureInfo.InvariantCulture));
				r("  ");
				for (int i = 0; i < 16; i++)
				{
					if (line + i < bytes.Length)
						r(bytes[line + i].ToString("x2", CultureInfo.InvariantCulture) + " ");
					else
						r("   ");
				}
				r(" ");
				for (int i = 0; i < 16 && line + i < bytes.Length; i++)
				{
					byte b = bytes[line + i];
					Z(b >= 0x20 && b < 0x7f ? b : (byte)'.');
				}
				r("\r\n");
			}
		}
		public void AppendHexDump(byte[] bytes) { KX(bytes); }

		/// <summary>Decodes %XX escapes and '+' (as space) in place.</summary>
		public void Z()
		{
			byte[] source = I();
			length = 0;
			for (int i = 0; i < source.Length; i++)
			{
				byte b = source[i];
				if (b == '%' && i + 2 < source.Length && IsHex(source[i + 1]) && IsHex(source[i + 2]))
				{
					Z((byte)(HexValue(source[i + 1]) * 16 + HexValue(source[i + 2])));
					i += 2;
				}
				else if (b == '+')
					Z((byte)' ');
				else
					Z(b);
			}
		}
		public void UrlDecode() { Z(); }

		private static bool IsHex(byte b)
		{
			return (b >= '0' && b <= '9') || (b >= 'a' && b <= 'f') || (b >= 'A' && b <= 'F');
		}

		private static int HexValue(byte b)
		{
			if (b <= '9') return b - '0';
			if (b <= 'F') return b - 'A' + 10;
			return b - 'a' + 10;
		}

		/// <summary>Converts the content to lower case.</summary>
		public void ToLower() { m(H().ToLowerInvariant()); }

		/// <summary>Replaces the content with the UTF-8 decoding of the bytes.</summary>
		public void DecodeUtf8(byte[] bytes) { m(bytes == null ? "" : TextEncoding.GetString(bytes)); }

		/// <summary>Appends the value as two big-endian bytes.</summary>
		public void AppendUInt16(int value)
		{
			Z((byte)(value >> 8));
			Z((byte)value);
		}

		/// <summary>Appends the value as eight big-endian bytes.</summary>
		public void AppendInt64(long value)
		{
			for (int shift = 56; shift >= 0; shift -= 8)
				Z((byte)(value >> shift));
		}

		/// <summary>Appends the Base64 form of the first count bytes.</summary>
		public void AppendBase64(byte[] bytes, int count)
		{
			if (bytes == null || count <= 0) return;
			r(Convert.ToBase64String(bytes, 0, Math.Min(count, bytes.Length)));
		}

		/// <summary>Inserts the text at the byte position.</summary>
		public void InsertString(int position, string text)
		{
			position = Clamp(position);
			byte[] bytes = Encode(text);
			if (bytes.Length == 0) return;
			EnsureCapacity(length + bytes.Length);
			Buffer.BlockCopy(data, position, data, position + bytes.Length, length - position);
			Buffer.BlockCopy(bytes, 0, data, position, bytes.Length);
			length += bytes.Length;
		}
	}
}
