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
			SetText(text);
		}

		public TextBuffer(byte[] bytes) : this()
		{
			SetBytes(bytes);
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
		public int ByteCount() { return length; }
		public int GetLength() { return ByteCount(); }
		public int Length() { return GetLength(); }

		/// <summary>Empties the buffer.</summary>
		public void ClearContent() { length = 0; }
		public void Clear() { ClearContent(); }
		public void Reset() { Clear(); }

		/// <summary>Truncates (or zero-extends) the content to the given length.</summary>
		public void Resize(int newLength)
		{
			if (newLength < 0) newLength = 0;
			if (newLength > length)
			{
				EnsureCapacity(newLength);
				Array.Clear(data, length, newLength - length);
			}
			length = newLength;
		}
		public void SetLength(int newLength) { Resize(newLength); }

		// ------------------------------------------------------------------ reading

		/// <summary>The content as text.</summary>
		public string ToText() { return TextEncoding.GetString(data, 0, length); }
		public string GetText() { return ToText(); }
		public string Str() { return GetText(); }
		public string GetString() { return GetText(); }
		public override string ToString() { return GetText(); }

		/// <summary>A copy of the content bytes.</summary>
		public byte[] ToByteArray()
		{
			byte[] copy = new byte[length];
			Buffer.BlockCopy(data, 0, copy, 0, length);
			return copy;
		}
		public byte[] GetBytes() { return ToByteArray(); }
		public byte[] ToArray() { return GetBytes(); }

		/// <summary>A copy of the bytes from the given position to the end.</summary>
		public byte[] CopyBytesFrom(int position)
		{
			position = Clamp(position);
			byte[] copy = new byte[length - position];
			Buffer.BlockCopy(data, position, copy, 0, copy.Length);
			return copy;
		}
		public byte[] BytesFrom(int position) { return GetBytesFrom(position); }
		public byte[] GetBytesFrom(int position) { return CopyBytesFrom(position); }

		/// <summary>The byte at the index as a character (0 when out of range).</summary>
		public char GetCharAt(int index)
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
		public string GetTextFrom(int start)
		{
			start = Clamp(start);
			return TextEncoding.GetString(data, start, length - start);
		}
		public string Substring(int start) { return GetTextFrom(start); }

		// ------------------------------------------------------------------ assigning

		/// <summary>Replaces the content with the text.</summary>
		public void SetContent(string text)
		{
			length = 0;
			Add(text);
		}
		public void m(TextBuffer other)
		{
			Assign(other);
		}
		public void SetText(string text) { SetContent(text); }
		public void SetText(TextBuffer other) { Assign(other); }
		public void Set(string text) { SetText(text); }
		public void Set(TextBuffer other) { Assign(other); }
		public void SetString(string text) { SetText(text); }

		/// <summary>Replaces the content with a copy of another buffer.</summary>
		public void SetContent(TextBuffer other)
		{
			if (other == null || ReferenceEquals(other, this))
			{
				if (other == null) length = 0;
				return;
			}
			length = 0;
			Append(other.data, other.length);
		}
		public void rY(string text) { SetText(text); }
		public void rY(byte[] bytes) { SetBytes(bytes); }

		/// <summary>Replaces the content with the bytes.</summary>
		public void SetContent(byte[] bytes)
		{
			length = 0;
			Append(bytes);
		}
		public void Assign(byte[] bytes) { SetBytes(bytes); }
		public void Assign(string text) { SetText(text); }
		public void Assign(TextBuffer other) { SetContent(other); }
		public void SetBytes(byte[] bytes) { SetContent(bytes); }
		public void Set(byte[] bytes) { SetBytes(bytes); }

		/// <summary>Replaces the content with the first count bytes of the array.</summary>
		public void SetContent(byte[] bytes, int count)
		{
			length = 0;
			Append(bytes, count);
		}
		public void Assign(byte[] bytes, int count) { SetContent(bytes, count); }
		public void Set(byte[] bytes, int count) { Assign(bytes, count); }

		// ------------------------------------------------------------------ appending

		/// <summary>Appends the text; returns the new length.</summary>
		public int Add(string text)
		{
			byte[] bytes = Encode(text);
			Append(bytes, bytes.Length);
			return length;
		}
		public int Add(TextBuffer other)
		{
			if (other != null) Append(other.data, other.length);
			return length;
		}
		public int Add(char c)
		{
			Append(c);
			return length;
		}
		public void Append(string text) { Add(text); }
		public void Append(TextBuffer other) { Add(other); }
		public void Append(char c) { AddChar(c); }
		public void Append(byte[] bytes) { AddBytes(bytes); }
		public void Append(byte[] bytes, int count) { AddBytes(bytes, count); }
		/// <summary>Appends the raw byte (without this, a byte would bind to Append(int) and be written as decimal text).</summary>
		public void Append(byte value) { AddByte(value); }
		public void Append(int value) { AddInt(value); }
		public void Append(long value) { AddNumber(value); }
		public void AppendText(string text) { Add(text); }
		public void AppendString(string text) { Add(text); }

		/// <summary>Appends a single character.</summary>
		public void AddChar(char c)
		{
			if (c < 0x80)
				Append((byte)c);
			else
				Add(c.ToString());
		}
		public void AppendChar(char c) { Append(c); }

		/// <summary>Appends a single byte.</summary>
		public void AddByte(byte b)
		{
			EnsureCapacity(length + 1);
			data[length++] = b;
		}
		public void AppendByte(byte b) { Append(b); }

		/// <summary>Appends all bytes of the array.</summary>
		public void AddBytes(byte[] bytes)
		{
			if (bytes != null) Append(bytes, bytes.Length);
		}
		public void AppendBytes(byte[] bytes) { Append(bytes); }

		/// <summary>Appends the first count bytes of the array.</summary>
		public void AddBytes(byte[] bytes, int count)
		{
			if (bytes == null || count <= 0) return;
			if (count > bytes.Length) count = bytes.Length;
			EnsureCapacity(length + count);
			Buffer.BlockCopy(bytes, 0, data, length, count);
			length += count;
		}
		public void w(byte[] bytes, int count) { Append(bytes, count); }
		public void AppendData(byte[] bytes, int count) { Append(bytes, count); }

		/// <summary>Appends the decimal form of the number.</summary>
		public void AddInt(int value) { Add(value.ToString(CultureInfo.InvariantCulture)); }
		public void AppendInt(int value) { Append(value); }
		public void AddNumber(long value) { Add(value.ToString(CultureInfo.InvariantCulture)); }
		public void AppendNumber(long value) { Append(value); }

		/// <summary>Appends the text URL-encoded (RFC 3986 unreserved characters kept).</summary>
		public void AddUrlEncoded(string text)
		{
			byte[] bytes = Encode(text);
			for (int i = 0; i < bytes.Length; i++)
			{
				byte b = bytes[i];
				if ((b >= 'A' && b <= 'Z') || (b >= 'a' && b <= 'z') || (b >= '0' && b <= '9') ||
					b == '-' || b == '_' || b == '.' || b == '~')
				{
					Append(b);
				}
				else
				{
					Append((byte)'%');
					Append((byte)"0123456789ABCDEF"[b >> 4]);
					Append((byte)"0123456789ABCDEF"[b & 15]);
				}
			}
		}
		public void AppendEncoded(string text) { AddUrlEncoded(text); }

		/// <summary>Appends a printf-style formatted text (%s, %d, %x, %%).</summary>
		public void AddFormatted(string format, params object[] args) { Add(Sprintf(format, args)); }
		public void AppendFormat(string format, params object[] args) { AddFormatted(format, args); }

		/// <summary>Replaces the content with a printf-style formatted text.</summary>
		public void SetFormatted(string format, params object[] args) { SetText(Sprintf(format, args)); }
		public void Format(string format, params object[] args) { SetFormatted(format, args); }

		// ------------------------------------------------------------------ removing / slicing

		/// <summary>Removes the first count bytes.</summary>
		public void RemoveFirst(int count)
		{
			count = Clamp(count);
			if (count == 0) return;
			Buffer.BlockCopy(data, count, data, 0, length - count);
			length -= count;
		}
		public void DropFirst(int count) { RemoveStart(count); }
		public void RemoveStart(int count) { RemoveFirst(count); }
		public void ra(int count) { RemoveStart(count); }
		public void RemoveFront(int count) { RemoveStart(count); }
		public void ConsumeBytes(int count) { RemoveStart(count); }

		/// <summary>Keeps only the bytes in [start, end).</summary>
		public void KeepOnly(int start, int end)
		{
			start = Clamp(start);
			end = Clamp(end);
			if (end < start) end = start;
			if (start > 0)
				Buffer.BlockCopy(data, start, data, 0, end - start);
			length = end - start;
		}
		public void Keep(int start, int end) { KeepRange(start, end); }
		public void KeepRange(int start, int end) { KeepOnly(start, end); }

		/// <summary>Removes leading and trailing white space.</summary>
		public void TrimWhiteSpace()
		{
			TrimEnd();
			TrimStart();
		}
		public void Trim() { TrimWhiteSpace(); }
		public void Normalize() { Trim(); }

		/// <summary>Removes trailing white space.</summary>
		public void TrimTrailingWhiteSpace()
		{
			while (length > 0 && IsSpace(data[length - 1]))
				length--;
		}
		public void TrimEnd() { TrimTrailingWhiteSpace(); }

		/// <summary>Removes leading white space.</summary>
		public void TrimLeadingWhiteSpace()
		{
			int i = 0;
			while (i < length && IsSpace(data[i]))
				i++;
			RemoveStart(i);
		}
		public void TrimStart() { TrimLeadingWhiteSpace(); }

		private static bool IsSpace(byte b)
		{
			return b == ' ' || b == '\t' || b == '\r' || b == '\n' || b == '\f' || b == '\v';
		}

		/// <summary>Replaces every occurrence of the old text by the new text.</summary>
		public void ReplaceAll(string oldText, string newText)
		{
			if (string.IsNullOrEmpty(oldText)) return;
			string text = GetText();
			if (text.IndexOf(oldText, StringComparison.Ordinal) < 0) return;
			SetText(text.Replace(oldText, newText ?? ""));
		}
		public void Replace(string oldText, string newText) { ReplaceAll(oldText, newText); }
		public void Replace(string oldText, TextBuffer newText) { ReplaceAll(oldText, newText == null ? "" : newText.GetText()); }

		/// <summary>Converts the content to upper case.</summary>
		public void ToUpper() { SetText(GetText().ToUpperInvariant()); }
		public void ToUpperCase() { ToUpper(); }

		// ------------------------------------------------------------------ searching

		/// <summary>Byte position of the text, or -1.</summary>
		public int IndexOfText(string text) { return IndexOfBytes(Encode(text), 0); }
		public int IndexOf(string text) { return IndexOfText(text); }
		public int IndexOf(TextBuffer text) { return text == null ? -1 : IndexOfBytes(text.GetBytes(), 0); }

		/// <summary>Byte position of the character, or -1.</summary>
		public int IndexOfChar(char c) { return IndexOfChar(c, 0); }
		public int IndexOf(char c) { return IndexOfChar(c); }

		/// <summary>Byte position of the character at or after the start, or -1.</summary>
		public int IndexOfChar(char c, int start)
		{
			if (c >= 0x80) return IndexOfBytes(Encode(c.ToString()), start);
			for (int i = Math.Max(0, start); i < length; i++)
				if (data[i] == c) return i;
			return -1;
		}

		/// <summary>Byte position of the text at or after the start, or -1.</summary>
		public int IndexOfText(string text, int start) { return IndexOfBytes(Encode(text), start); }
		public int IndexOfFrom(string text, int start) { return IndexOfText(text, start); }

		/// <summary>Last byte position of the character, or -1.</summary>
		public int LastIndexOf(char c)
		{
			if (c >= 0x80) return LastIndexOfBytes(Encode(c.ToString()));
			for (int i = length - 1; i >= 0; i--)
				if (data[i] == c) return i;
			return -1;
		}

		/// <summary>Last byte position of the text, or -1.</summary>
		public int LastIndexOf(string text) { return LastIndexOfBytes(Encode(text)); }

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
		public bool HasPrefix(string text) { return MatchAt(Encode(text), 0); }
		public bool StartsWith(string text) { return HasPrefix(text); }

		/// <summary>True when the content ends with the text.</summary>
		public bool HasSuffix(string text)
		{
			byte[] pattern = Encode(text);
			return MatchAt(pattern, length - pattern.Length);
		}
		public bool EndsWith(string text) { return HasSuffix(text); }

		/// <summary>True when the content contains the text.</summary>
		public bool ContainsText(string text) { return IndexOf(text) >= 0; }
		public bool Contains(string text) { return ContainsText(text); }
		public bool Contains(TextBuffer text) { return IndexOf(text) >= 0; }

		// ------------------------------------------------------------------ comparing

		/// <summary>True when the content equals the text.</summary>
		public bool EqualTo(string text) { return string.Equals(GetText(), text ?? "", StringComparison.Ordinal); }
		public bool EqualTo(TextBuffer other) { return other != null && Equal(other.data, other.length); }
		public bool EqualsText(string text) { return Equal(text); }
		public bool Equal(string text) { return EqualTo(text); }
		public bool Equal(byte[] bytes, int count) { return EqualTo(bytes, count); }
		public bool IsEqualTo(string text) { return Equal(text); }
		public bool IsEqual(string text) { return Equal(text); }
		public bool IsEqual(TextBuffer other) { return EqualTo(other); }

		/// <summary>True when the content equals the text, ignoring case.</summary>
		public bool EqualToIgnoreCase(string text) { return string.Equals(GetText(), text ?? "", StringComparison.OrdinalIgnoreCase); }
		public bool EqualsIgnoreCase(string text) { return EqualToIgnoreCase(text); }

		/// <summary>True when the content equals the first count bytes of the array.</summary>
		public bool EqualTo(byte[] bytes, int count)
		{
			if (bytes == null) return length == 0;
			if (count != length || count > bytes.Length) return false;
			for (int i = 0; i < count; i++)
				if (data[i] != bytes[i]) return false;
			return true;
		}
		public bool ContentEquals(byte[] bytes, int count) { return Equal(bytes, count); }

		/// <summary>Overwrites the byte at the index (ignored when out of range).</summary>
		public void SetCharAt(int index, char c)
		{
			if (index >= 0 && index < length) data[index] = (byte)c;
		}

		/// <summary>Overwrites the byte at the index (ignored when out of range).</summary>
		public void SetByteAt(int index, byte value)
		{
			if (index >= 0 && index < length) data[index] = value;
		}

		/// <summary>Ordinal comparison of two strings (null sorts first).</summary>
		public static int Compare(string a, string b) { return string.CompareOrdinal(a, b); }

		/// <summary>Ordinal comparison, ignoring case.</summary>
		public static int CompareIgnoreCase(string a, string b)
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
		public static string Sprintf(string format, params object[] args)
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
		public void AppendFirstChars(string text, int count)
		{
			if (text == null) return;
			if (count > text.Length) count = text.Length;
			if (count > 0) Add(text.Substring(0, count));
		}
		/// <summary>Appends the Base64 form of the first count characters of the text.</summary>
		public void AppendFirstCharsBase64(string text, int count) { TextBuffer raw = new TextBuffer(); raw.AppendFirstChars(text, count); AppendBase64(raw.data, raw.length); }

		/// <summary>Replaces the content with the first count characters of the text.</summary>
		public void SetFirstChars(string text, int count)
		{
			length = 0;
			AppendFirstChars(text, count);
		}

		/// <summary>Appends count bytes of the array starting at offset.</summary>
		public void AppendRange(byte[] bytes, int offset, int count)
		{
			if (bytes == null || count <= 0 || offset < 0 || offset >= bytes.Length) return;
			if (offset + count > bytes.Length) count = bytes.Length - offset;
			EnsureCapacity(length + count);
			Buffer.BlockCopy(bytes, offset, data, length, count);
			length += count;
		}

		/// <summary>Replaces the content with the decimal form of the number.</summary>
		public void SetNumber(long value)
		{
			length = 0;
			Append(value);
		}
		public void SetInt(int value)
		{
			length = 0;
			Append(value);
		}

		/// <summary>Appends the decimal form of the number.</summary>
		public void S(long value) { Append(value); }

		/// <summary>The content parsed as an integer (0 when it is not a number).</summary>
		public int ParseInt32()
		{
			int result;
			return int.TryParse(GetText().Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
		}
		public int ToInt() { return ParseInt32(); }

		/// <summary>The content parsed as a long integer (0 when it is not a number).</summary>
		public long ParseInt64()
		{
			long result;
			return long.TryParse(GetText().Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0L;
		}
		public long ToLong() { return ParseInt64(); }

		/// <summary>True when the buffer holds nothing.</summary>
		public bool a() { return length == 0; }
		/// <summary>Decodes the Base64 text held into its bytes, in place.</summary>
		public void DecodeBase64() { SetBytes(StringHelper.DecodeByCode(StringHelper.CodeBase64, data, 0, length)); }

		/// <summary>Removes trailing occurrences of the character.</summary>
		public void RemoveTrailing(char c)
		{
			while (length > 0 && data[length - 1] == c)
				length--;
		}
		public void TrimEnd(char c) { RemoveTrailing(c); }

		/// <summary>True when the content equals the bytes.</summary>
		public bool EqualTo(byte[] bytes) { return bytes == null ? length == 0 : Equal(bytes, bytes.Length); }
		public bool rP(TextBuffer other) { return IsEqual(other); }

		/// <summary>Byte position of the text ignoring case, or -1.</summary>
		public int IndexOfIgnoreCase(string text)
		{
			if (text == null) return -1;
			int index = GetText().IndexOf(text, StringComparison.OrdinalIgnoreCase);
			return index < 0 ? -1 : TextEncoding.GetByteCount(GetText().Substring(0, index));
		}

		/// <summary>Appends the text escaped for an XML attribute value.</summary>
		public void AppendXmlAttributeValue(string text)
		{
			if (text == null) return;
			Add(text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;"));
		}

		/// <summary>Appends the text escaped for XML element content.</summary>
		public void AppendXmlText(string text)
		{
			if (text == null) return;
			Add(text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;"));
		}

		/// <summary>Appends the bytes as lower-case hex digits.</summary>
		public void AppendHex(byte[] bytes)
		{
			if (bytes == null) return;
			for (int i = 0; i < bytes.Length; i++)
			{
				Append((byte)"0123456789abcdef"[bytes[i] >> 4]);
				Append((byte)"0123456789abcdef"[bytes[i] & 15]);
			}
		}

		/// <summary>Appends a hex dump of the bytes, 16 per line (offset, hex, printable text).</summary>
		public void AddHexDump(byte[] bytes)
		{
			if (bytes == null) return;
			for (int line = 0; line < bytes.Length; line += 16)
			{
				Add(line.ToString("x4", CultureInfo.InvariantCulture));
				Add("  ");
				for (int i = 0; i < 16; i++)
				{
					if (line + i < bytes.Length)
						Add(bytes[line + i].ToString("x2", CultureInfo.InvariantCulture) + " ");
					else
						Add("   ");
				}
				Add(" ");
				for (int i = 0; i < 16 && line + i < bytes.Length; i++)
				{
					byte b = bytes[line + i];
					Append(b >= 0x20 && b < 0x7f ? b : (byte)'.');
				}
				Add("\r\n");
			}
		}
		public void AppendHexDump(byte[] bytes) { AddHexDump(bytes); }

		/// <summary>Decodes %XX escapes and '+' (as space) in place.</summary>
		public void DecodeUrl()
		{
			byte[] source = GetBytes();
			length = 0;
			for (int i = 0; i < source.Length; i++)
			{
				byte b = source[i];
				if (b == '%' && i + 2 < source.Length && IsHex(source[i + 1]) && IsHex(source[i + 2]))
				{
					Append((byte)(HexValue(source[i + 1]) * 16 + HexValue(source[i + 2])));
					i += 2;
				}
				else if (b == '+')
					Append((byte)' ');
				else
					Append(b);
			}
		}
		public void UrlDecode() { DecodeUrl(); }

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
		public void ToLower() { SetText(GetText().ToLowerInvariant()); }

		/// <summary>Replaces the content with the UTF-8 decoding of the bytes.</summary>
		public void DecodeUtf8(byte[] bytes) { SetText(bytes == null ? "" : TextEncoding.GetString(bytes)); }

		/// <summary>Appends the value as two big-endian bytes.</summary>
		public void AppendUInt16(int value)
		{
			Append((byte)(value >> 8));
			Append((byte)value);
		}

		/// <summary>Appends the value as eight big-endian bytes.</summary>
		public void AppendInt64(long value)
		{
			for (int shift = 56; shift >= 0; shift -= 8)
				Append((byte)(value >> shift));
		}

		/// <summary>Appends the Base64 form of the first count bytes.</summary>
		public void AppendBase64(byte[] bytes, int count)
		{
			if (bytes == null || count <= 0) return;
			Add(Convert.ToBase64String(bytes, 0, Math.Min(count, bytes.Length)));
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
