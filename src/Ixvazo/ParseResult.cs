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
		public void K(string value)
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
			K(value);
		}

		public void I(string value)
		{
			K(value);
		}

		public string F()
		{
			return charset;
		}

		public string GetCharset()
		{
			return F();
		}

		public string U()
		{
			return F();
		}

		public string N()
		{
			return F();
		}

		/// <summary>
		/// The text as bytes in the charset.
		/// </summary>
		public byte[] N(string text)
		{
			return TextEncoder.Encode(text, charset);
		}

		public byte[] EncodeText(string text)
		{
			return N(text);
		}

		public byte[] GetBytes(string text)
		{
			return N(text);
		}

		/// <summary>
		/// The bytes read as text in the charset.
		/// </summary>
		public string GetString(byte[] data)
		{
			return TextEncoder.Decode(data, charset);
		}

		public string D(byte[] data)
		{
			return GetString(data);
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

		public void r(int mode)
		{
			charsetMode = mode;
		}

		public int w()
		{
			return charsetMode;
		}
	}
}
