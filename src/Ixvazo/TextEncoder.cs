using System;
using System.Text;

namespace Ixvazo
{
	/// <summary>
	/// Converts between text and bytes in a named charset. An empty or null charset name means
	/// UTF-8; a null text or byte array converts to an empty one.
	/// </summary>
	internal static class TextEncoder
	{
		static TextEncoder()
		{
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		}

		public static Encoding GetEncoding(string charset)
		{
			if (charset == null || charset.Trim().Length == 0)
			{
				return new UTF8Encoding(false);
			}
			try
			{
				Encoding encoding = Encoding.GetEncoding(charset.Trim());
				if (encoding is UTF8Encoding)
				{
					return new UTF8Encoding(false);
				}
				return encoding;
			}
			catch (ArgumentException)
			{
				throw new PgpException(202, "Unsupported charset \"" + charset + "\".");
			}
		}

		public static byte[] Encode(string text, string charset)
		{
			if (text == null || text.Length == 0)
			{
				return new byte[0];
			}
			return GetEncoding(charset).GetBytes(text);
		}

		public static byte[] GetBytes(string text, string charset)
		{
			return Encode(text, charset);
		}

		public static byte[] w(string text, string charset)
		{
			return GetBytes(text, charset);
		}

		public static string Decode(byte[] data, string charset)
		{
			if (data == null || data.Length == 0)
			{
				return "";
			}
			return GetEncoding(charset).GetString(data);
		}

		public static string GetString(byte[] data, string charset)
		{
			return Decode(data, charset);
		}

		public static string X(byte[] data, string charset)
		{
			return GetString(data, charset);
		}
	}
}
