using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Ixvazo
{
	/// <summary>
	/// The text members of StringHelper: comparisons, substrings, splitting and joining, number
	/// parsing and formatting. Names that callers use for the same operation forward to one.
	/// </summary>
	internal static partial class StringHelper
	{
		/// <summary>
		/// Case-insensitive equality; two nulls are equal, a null never equals a string.
		/// </summary>
		internal static bool EqualsIgnoringCase(string a, string b)
		{
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}

		internal static bool EqualsIgnoreCase(string a, string b)
		{
			return EqualsIgnoringCase(a, b);
		}

		internal static bool AreEqual(string a, string b)
		{
			return EqualsIgnoreCase(a, b);
		}

		internal static bool eqIgnoreCase(string a, string b)
		{
			return EqualsIgnoreCase(a, b);
		}

		internal static bool IsEmptyOrNull(string text)
		{
			return text == null || text.Length == 0;
		}

		internal static bool IsNullOrEmpty(string text)
		{
			return IsEmpty(text);
		}

		internal static bool IsEmpty(string text)
		{
			return IsEmptyOrNull(text);
		}

		internal static bool IsBlank(string text)
		{
			return IsEmpty(text);
		}

		/// <summary>
		/// The characters from start up to, not including, end.
		/// </summary>
		internal static string SubstringBetween(string text, int start, int end)
		{
			return text.Substring(start, end - start);
		}

		internal static string Substring(string text, int start, int end)
		{
			return SubstringBetween(text, start, end);
		}

		internal static string SubstringRange(string text, int start, int end)
		{
			return Substring(text, start, end);
		}

		internal static string Slice(string text, int start, int end)
		{
			return Substring(text, start, end);
		}

		internal static string SubstringStartingAt(string text, int start)
		{
			return text.Substring(start);
		}

		internal static string Substring(string text, int start)
		{
			return SubstringStartingAt(text, start);
		}

		internal static string SubstringFrom(string text, int start)
		{
			return Substring(text, start);
		}

		internal static string SliceFrom(string text, int start)
		{
			return Substring(text, start);
		}

		/// <summary>
		/// Splits at each occurrence of the whole separator; empty parts are kept.
		/// </summary>
		internal static string[] SplitBySeparator(string text, string separator)
		{
			return text.Split(new string[] { separator }, StringSplitOptions.None);
		}

		internal static string[] Split(string text, string separator)
		{
			return SplitBySeparator(text, separator);
		}

		internal static string[] SplitBy(string text, string separator)
		{
			return Split(text, separator);
		}

		/// <summary>
		/// Splits at any of the delimiter characters, trimming each part when asked, and keeping
		/// empty parts only when asked.
		/// </summary>
		internal static string[] SplitOnAny(string text, string delimiters, bool trim, bool keepEmpty)
		{
			List<string> parts = new List<string>();
			foreach (string part in text.Split(delimiters.ToCharArray()))
			{
				string value = trim ? part.Trim() : part;
				if (keepEmpty || value.Length > 0)
				{
					parts.Add(value);
				}
			}
			return parts.ToArray();
		}

		internal static string[] Split(string text, string delimiters, bool trim, bool keepEmpty)
		{
			return SplitOnAny(text, delimiters, trim, keepEmpty);
		}

		internal static string[] Tokenize(string text, string delimiters, bool trim)
		{
			return Split(text, delimiters, trim, false);
		}

		internal static string[] Split(string text, string delimiters, bool trim)
		{
			return Tokenize(text, delimiters, trim);
		}

		internal static string[] Z(string text, string delimiters, bool trim)
		{
			return Tokenize(text, delimiters, trim);
		}

		/// <summary>
		/// The items from start up to, not including, end, joined by the separator.
		/// </summary>
		internal static string JoinRange(string separator, string[] items, int start, int end)
		{
			return string.Join(separator, items, start, end - start);
		}

		internal static string JoinItems(string[] items, string separator)
		{
			return string.Join(separator, items);
		}

		internal static string Join(string[] items, string separator)
		{
			return JoinItems(items, separator);
		}

		internal static string Join(string separator, string[] items)
		{
			return JoinItems(items, separator);
		}

		/// <summary>
		/// Whether the list holds the value (ordinal comparison).
		/// </summary>
		internal static bool ContainsValue(object[] items, string value)
		{
			return items != null && Array.IndexOf(items, value) >= 0;
		}

		internal static bool Contains(object[] items, string value)
		{
			return ContainsValue(items, value);
		}

		internal static int CompareOrdinal(string a, string b)
		{
			return string.CompareOrdinal(a, b);
		}

		internal static long ParseInt64(string text)
		{
			return long.Parse(text.Trim(), CultureInfo.InvariantCulture);
		}

		internal static long ParseLong(string text)
		{
			return ParseInt64(text);
		}

		internal static int ParseInt32(string text)
		{
			return int.Parse(text.Trim(), CultureInfo.InvariantCulture);
		}

		internal static int wI(string text)
		{
			return ParseInt32(text);
		}

		internal static long ParseInt64(string text, int radix)
		{
			return Convert.ToInt64(text.Trim(), radix);
		}

		/// <summary>
		/// The value of the leading hexadecimal digits (a chunk-size line may go on with
		/// extensions after them).
		/// </summary>
		internal static int ParseLeadingHex(string text)
		{
			text = text.Trim();
			int end = 0;
			while (end < text.Length && Uri.IsHexDigit(text[end]))
			{
				end++;
			}
			return Convert.ToInt32(text.Substring(0, end), 16);
		}

		internal static long ParseHexInt64(string text)
		{
			return Convert.ToInt64(text.Trim(), 16);
		}

		internal static string ToInvariantString(long value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The value in hexadecimal with two digits a byte of width.
		/// </summary>
		internal static string FormatHex(long value, int width, bool upperCase)
		{
			string text = value.ToString(upperCase ? "X" : "x", CultureInfo.InvariantCulture).PadLeft(width * 2, '0');
			return text.Length > width * 2 && width < 8 ? text.Substring(text.Length - width * 2) : text;
		}

		internal static string ToHex(long value)
		{
			return value.ToString("X", CultureInfo.InvariantCulture);
		}

		internal static string ToHexString(long value)
		{
			return ToHex(value);
		}

		internal static string ToHex(long value, int digits)
		{
			return ToHex(value).PadLeft(digits, '0');
		}

		/// <summary>
		/// The current time in seconds since 1970 (UTC).
		/// </summary>
		internal static long U()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}

		internal static string ZeroPad(int value, int width)
		{
			return value.ToString(CultureInfo.InvariantCulture).PadLeft(width, '0');
		}

		/// <summary>
		/// The length rounded up to the next multiple of the block size.
		/// </summary>
		internal static int RoundUpToMultiple(int length, int blockSize)
		{
			return length + (blockSize - length % blockSize) % blockSize;
		}

		internal static string EmptyIfNull(string text)
		{
			return text == null ? "" : text;
		}

		internal static string NullToEmpty(string text)
		{
			return NormalizePath(text);
		}

		internal static string NormalizePath(string text)
		{
			return EmptyIfNull(text);
		}

		/// <summary>
		/// Header text with every line break made CR LF.
		/// </summary>
		internal static string NormalizeLineBreaks(string text)
		{
			if (text == null)
			{
				return "";
			}
			return text.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", "\r\n");
		}

		internal static string NormalizeHeaders(string text)
		{
			return NormalizeLineBreaks(text);
		}

		internal static string NewGuidString()
		{
			return Guid.NewGuid().ToString("N");
		}

		internal static string NewUniqueId()
		{
			return NewGuidString();
		}

		internal static string CreateUniqueString()
		{
			return NewUniqueId();
		}

		internal static string CombinePath(string first, string second)
		{
			return Path.Combine(first, second);
		}

		internal static string JoinPath(string first, string second)
		{
			return CombinePath(first, second);
		}

		/// <summary>
		/// Whether every character is 7-bit ASCII.
		/// </summary>
		internal static bool IsAscii(string text)
		{
			foreach (char c in text)
			{
				if (c > 127)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// A host name in its ASCII (IDNA) form.
		/// </summary>
		internal static string ToAsciiHostName(string name)
		{
			return new IdnMapping().GetAscii(name);
		}

		/// <summary>
		/// Percent-encodes the UTF-8 bytes of every character that may not stand in a URL as it is.
		/// </summary>
		internal static string EscapeUrl(string url)
		{
			StringBuilder result = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(url))
			{
				char c = (char)b;
				if (b < 128 && (char.IsLetterOrDigit(c) || "-._~:/?#[]@!$&'()*+,;=%".IndexOf(c) >= 0))
				{
					result.Append(c);
				}
				else
				{
					result.Append('%').Append(b.ToString("X2", CultureInfo.InvariantCulture));
				}
			}
			return result.ToString();
		}

		/// <summary>
		/// The text encoded by the numeric code (1 base64, 3 URL, 8 hex, ...), as text.
		/// </summary>
		internal static string EncodeTextByCode(int code, string text)
		{
			return GetString(Encode(code, GetBytes(text)));
		}

		internal static string K(int code, string text)
		{
			return EncodeTextByCode(code, text);
		}

		internal static string F(int code, string text)
		{
			return EncodeTextByCode(code, text);
		}

		/// <summary>
		/// The text decoded by the numeric code, as text.
		/// </summary>
		internal static string DecodeTextByCode(int code, string text)
		{
			return GetString(DecodeText(code, GetBytes(text)));
		}

		internal static byte[] Pad(int code, string text)
		{
			return Encode(code, GetBytes(text));
		}

		internal static string Clean(byte[] data)
		{
			return ToText(data);
		}
	}
}
