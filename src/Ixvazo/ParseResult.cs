using System;
using System.Text.RegularExpressions;
using System.Text;
using System.Collections.Generic;
namespace Ixvazo
{
	/// <summary>
	/// Charset settings of a component: the charset name used to turn text into bytes and back,
	/// and the charset mode (0 by default, 1 on systems whose default code page is 932).
	/// </summary>
	internal class ParseResult
	{
		public const string DefaultCharset = "UTF-8";

		private string charset;

		private int charsetMode;

		private bool strict;

		/// <summary>
		/// With strict set, an unknown charset name is refused when it is set.
		/// </summary>
		public ParseResult(bool strict)
		{
			this.strict = strict;
			charset = DefaultCharset;
			charsetMode = 0;
		}

		/// <summary>
		/// Sets the charset name; null or empty restores the default.
		/// </summary>
		public void SetCharsetName(string value)
		{
			if (value == null || value.Trim().Length == 0)
			{
				charset = DefaultCharset;
				return;
			}
			if (strict)
			{
				TextEncoder.GetEncoding(value);
			}
			charset = value.Trim();
		}

		public void SetCharset(string value)
		{
			SetCharsetName(value);
		}

		public void I(string value)
		{
			SetCharset(value);
		}

		public string GetCharsetName()
		{
			return charset;
		}

		public string GetCharset()
		{
			return GetCharsetName();
		}

		public string U()
		{
			return GetCharset();
		}

		public string N()
		{
			return GetCharset();
		}

		/// <summary>
		/// The text as bytes in the charset.
		/// </summary>
		public byte[] EncodeString(string text)
		{
			return TextEncoder.GetBytes(text, charset);
		}

		public byte[] EncodeText(string text)
		{
			return GetBytes(text);
		}

		public byte[] GetBytes(string text)
		{
			return EncodeString(text);
		}

		/// <summary>
		/// The bytes read as text in the charset.
		/// </summary>
		public string GetString(byte[] data)
		{
			return TextEncoder.GetString(data, charset);
		}

		public string D(byte[] data)
		{
			return Decode(data);
		}

		public string Decode(byte[] data)
		{
			return GetString(data);
		}

		public string GetString(byte[] data, int offset, int count)
		{
			if (data == null || count <= 0)
			{
				return "";
			}
			return TextEncoder.GetEncoding(charset).GetString(data, offset, count);
		}

		public string a(byte[] data, int offset, int count)
		{
			return GetString(data, offset, count);
		}

		public void X(string value)
		{
			SetCharset(value);
		}

		/// <summary>
		/// Header bytes as text, with their encoded words decoded.
		/// </summary>
		public string DecodeHeaders(byte[] data)
		{
			return DecodeWords(Decode(data));
		}

		public string DecodeValue(string value)
		{
			return DecodeWords(value);
		}

		/// <summary>
		/// Replaces every MIME encoded word (=?charset?B?...?= or =?charset?Q?...?=) with its text;
		/// white space between two encoded words is dropped.
		/// </summary>
		public string DecodeWords(string text)
		{
			if (text == null || text.IndexOf("=?", StringComparison.Ordinal) < 0)
			{
				return text;
			}
			return EncodedWordPattern.Replace(EncodedWordGap.Replace(text, "$1$2"), delegate (Match match)
			{
				try
				{
					string data = match.Groups[3].Value;
					byte[] bytes;
					if (match.Groups[2].Value.ToUpperInvariant() == "B")
					{
						bytes = Convert.FromBase64String(data);
					}
					else
					{
						bytes = DecodeQuoted(data.Replace('_', ' '));
					}
					return TextEncoder.GetString(bytes, match.Groups[1].Value);
				}
				catch (Exception)
				{
					return match.Value;
				}
			});
		}

		private static readonly Regex EncodedWordPattern = new Regex(@"=\?([^?]+)\?([BbQq])\?([^?]*)\?=");

		private static readonly Regex EncodedWordGap = new Regex(@"(=\?[^?]+\?[BbQq]\?[^?]*\?=)\s+(?==\?[^?]+\?[BbQq]\?[^?]*\?=)(\s*)");

		private static byte[] DecodeQuoted(string text)
		{
			List<byte> bytes = new List<byte>();
			for (int i = 0; i < text.Length; i++)
			{
				if (text[i] == '=' && i + 2 < text.Length && Uri.IsHexDigit(text[i + 1]) && Uri.IsHexDigit(text[i + 2]))
				{
					bytes.Add(Convert.ToByte(text.Substring(i + 1, 2), 16));
					i += 2;
				}
				else
				{
					bytes.Add((byte)text[i]);
				}
			}
			return bytes.ToArray();
		}

		public string FoldHeader(string prefix, string content, int maxLength)
		{
			return FoldHeader(prefix + content, maxLength);
		}

		/// <summary>
		/// The header name followed by its value, folded as FoldHeader does. A value with non-ASCII
		/// characters is written as MIME encoded words (=?charset?B?...?=), each at most 75
		/// characters long and holding whole characters.
		/// </summary>
		public string EncodeHeader(string name, string value, int maxLength)
		{
			value = value ?? "";
			bool ascii = true;
			foreach (char c in value)
			{
				if (c > 127)
				{
					ascii = false;
					break;
				}
			}
			if (ascii)
			{
				return FoldHeader(name + value, maxLength);
			}
			string start = "=?" + charset + "?B?";
			int maxData = (75 - start.Length - 2) / 4 * 3;
			StringBuilder words = new StringBuilder();
			int from = 0;
			while (from < value.Length)
			{
				int end = from;
				while (end < value.Length)
				{
					int next = end + (char.IsHighSurrogate(value[end]) && end + 1 < value.Length ? 2 : 1);
					if (next - from > 1 && GetBytes(value.Substring(from, next - from)).Length > maxData)
					{
						break;
					}
					end = next;
				}
				if (words.Length > 0)
				{
					words.Append(' ');
				}
				words.Append(start).Append(Convert.ToBase64String(GetBytes(value.Substring(from, end - from)))).Append("?=");
				from = end;
			}
			return FoldHeader(name + words, maxLength);
		}

		/// <summary>
		/// Breaks a header line before white space so that no line is longer than maxLength where
		/// that can be done; continuation lines start with the white space they were broken at.
		/// </summary>
		public string FoldHeader(string header, int maxLength)
		{
			if (header == null || header.Length <= maxLength)
			{
				return header;
			}
			StringBuilder result = new StringBuilder();
			int lineStart = 0;
			int lastSpace = -1;
			for (int i = 0; i < header.Length; i++)
			{
				if ((header[i] == ' ' || header[i] == '\t') && i > lineStart)
				{
					lastSpace = i;
				}
				if (i - lineStart >= maxLength && lastSpace > lineStart)
				{
					result.Append(header, lineStart, lastSpace - lineStart).Append("\r\n");
					lineStart = lastSpace;
					lastSpace = -1;
				}
			}
			result.Append(header, lineStart, header.Length - lineStart);
			return result.ToString();
		}

		public void SetCharsetMode(int mode)
		{
			charsetMode = mode;
		}

		public int GetCharsetMode()
		{
			return charsetMode;
		}
	}
}
