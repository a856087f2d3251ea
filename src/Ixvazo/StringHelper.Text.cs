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
		internal static bool DU(string a, string b)
		{
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}

		internal static bool EqualsIgnoreCase(string a, string b)
		{
			return DU(a, b);
		}

		internal static bool AreEqual(string a, string b)
		{
			return DU(a, b);
		}

		internal static bool eqIgnoreCase(string a, string b)
		{
			return DU(a, b);
		}

		internal static bool Ht(string text)
		{
			return text == null || text.Length == 0;
		}

		internal static bool IsNullOrEmpty(string text)
		{
			return Ht(text);
		}

		internal static bool IsEmpty(string text)
		{
			return Ht(text);
		}

		internal static bool IsBlank(string text)
		{
			return Ht(text);
		}

		/// <summary>
		/// The characters from start up to, not including, end.
		/// </summary>
		internal static string kD(string text, int start, int end)
		{
			return text.Substring(start, end - start);
		}

		internal static string Substring(string text, int start, int end)
		{
			return kD(text, start, end);
		}

		internal static string SubstringRange(string text, int start, int end)
		{
			return kD(text, start, end);
		}

		internal static string Slice(string text, int start, int end)
		{
			return kD(text, start, end);
		}

		internal static string DO(string text, int start)
		{
			return text.Substring(start);
		}

		internal static string Substring(string text, int start)
		{
			return DO(text, start);
		}

		internal static string SubstringFrom(string text, int start)
		{
			return DO(text, start);
		}

		internal static string SliceFrom(string text, int start)
		{
			return DO(text, start);
		}

		/// <summary>
		/// Splits at each occurrence of the whole separator; empty parts are kept.
		/// </summary>
		internal static string[] Dx(string text, string separator)
		{
			return text.Split(new string[] { separator }, StringSplitOptions.None);
		}

		internal static string[] Split(string text, string separator)
		{
			return Dx(text, separator);
		}

		internal static string[] SplitBy(string text, string separator)
		{
			return Dx(text, separator);
		}

		/// <summary>
		/// Splits at any of the delimiter characters, trimming each part when asked, and keeping
		/// empty parts only when asked.
		/// </summary>
		internal static string[] g(string text, string delimiters, bool trim, bool keepEmpty)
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
			return g(text, delimiters, trim, keepEmpty);
		}

		internal static string[] Tokenize(string text, string delimiters, bool trim)
		{
			return g(text, delimiters, trim, false);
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
		internal static string C(string separator, string[] items, int start, int end)
		{
			return string.Join(separator, items, start, end - start);
		}

		internal static string aD(string[] items, string separator)
		{
			return string.Join(separator, items);
		}

		internal static string Join(string[] items, string separator)
		{
			return aD(items, separator);
		}

		internal static string DJ(string separator, string[] items)
		{
			return aD(items, separator);
		}

		/// <summary>
		/// Whether the list holds the value (ordinal comparison).
		/// </summary>
		internal static bool DQ(object[] items, string value)
		{
			return items != null && Array.IndexOf(items, value) >= 0;
		}

		internal static bool Contains(object[] items, string value)
		{
			return DQ(items, value);
		}

		internal static int DG(string a, string b)
		{
			return string.CompareOrdinal(a, b);
		}

		internal static long wC(string text)
		{
			return long.Parse(text.Trim(), CultureInfo.InvariantCulture);
		}

		internal static long ParseLong(string text)
		{
			return wC(text);
		}

		internal static int wB(string text)
		{
			return int.Parse(text.Trim(), CultureInfo.InvariantCulture);
		}

		internal static int wI(string text)
		{
			return wB(text);
		}

		internal static long Db(string text, int radix)
		{
			return Convert.ToInt64(text.Trim(), radix);
		}

		/// <summary>
		/// The value of the leading hexadecimal digits (a chunk-size line may go on with
		/// extensions after them).
		/// </summary>
		internal static int HH(string text)
		{
			text = text.Trim();
			int end = 0;
			while (end < text.Length && Uri.IsHexDigit(text[end]))
			{
				end++;
			}
			return Convert.ToInt32(text.Substring(0, end), 16);
		}

		internal static long Hu(string text)
		{
			return Convert.ToInt64(text.Trim(), 16);
		}

		internal static string Hw(long value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The value in hexadecimal with two digits a byte of width.
		/// </summary>
		internal static string kk(long value, int width, bool upperCase)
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

		internal static string Ds(int value, int width)
		{
			return value.ToString(CultureInfo.InvariantCulture).PadLeft(width, '0');
		}

		/// <summary>
		/// The length rounded up to the next multiple of the block size.
		/// </summary>
		internal static int Dw(int length, int blockSize)
		{
			return length + (blockSize - length % blockSize) % blockSize;
		}

		internal static string H(string text)
		{
			return text == null ? "" : text;
		}

		internal static string NullToEmpty(string text)
		{
			return H(text);
		}

		internal static string NormalizePath(string text)
		{
			return H(text);
		}

		/// <summary>
		/// Header text with every line break made CR LF.
		/// </summary>
		internal static string O(string text)
		{
			if (text == null)
			{
				return "";
			}
			return text.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", "\r\n");
		}

		internal static string NormalizeHeaders(string text)
		{
			return O(text);
		}

		internal static string K()
		{
			return Guid.NewGuid().ToString("N");
		}

		internal static string NewUniqueId()
		{
			return K();
		}

		internal static string CreateUniqueString()
		{
			return K();
		}

		internal static string D(string first, string second)
		{
			return Path.Combine(first, second);
		}

		internal static string JoinPath(string first, string second)
		{
			return D(first, second);
		}

		/// <summary>
		/// Whether every character is 7-bit ASCII.
		/// </summary>
		internal static bool Hm(string text)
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
		internal static string wu(string name)
		{
			return new IdnMapping().GetAscii(name);
		}

		/// <summary>
		/// Percent-encodes the UTF-8 bytes of every character that may not stand in a URL as it is.
		/// </summary>
		internal static string wp(string url)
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
		internal static string Q(int code, string text)
		{
			return wx(U(code, wR(text)));
		}

		internal static string K(int code, string text)
		{
			return Q(code, text);
		}

		internal static string F(int code, string text)
		{
			return Q(code, text);
		}

		/// <summary>
		/// The text decoded by the numeric code, as text.
		/// </summary>
		internal static string H(int code, string text)
		{
			return wx(w(code, wR(text)));
		}

		internal static byte[] Pad(int code, string text)
		{
			return U(code, wR(text));
		}

		internal static string Clean(byte[] data)
		{
			return wq(data);
		}
	}
}
