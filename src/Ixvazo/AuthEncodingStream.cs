using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Ixvazo
{
	/// <summary>
	/// Encoder and decoder for the coding formats listed in Transcoder (0 UUencode, 1 Base64, 2
	/// quoted-printable, 3 URL, 4 JIS, 5 yEnc, 6 MD5, 7 SHA1, 8 hex, 9 HTML, 10 HMAC, 11 UTF-8,
	/// 12 UTF-7, 13 Base32, 14 base64url, 15 SHA256, 16 Punycode). Plain data is fed with H or U,
	/// encoded data with N or E; j encodes the plain data into O, g decodes the encoded data into X.
	/// When an input stream is set with a, j and g read it instead, and write to the output stream
	/// set with r when there is one; otherwise a file named with F (plain) or X(string) (encoded)
	/// is read or written instead of the in-memory data. Hash formats only encode, and give the
	/// raw digest; HMAC takes its key from the HMACKey config setting (w).
	/// </summary>
	internal sealed class AuthEncodingStream : IDisposable
	{
		private int format;
		private int lineLength = 76;
		private bool lineBreaks = true;
		private bool padding = true;
		private bool upperHex = true;
		private bool ignoreInvalidQP = true;
		private string fileName = "";
		private string fileMode = "0644";
		private byte[] hmacKey = new byte[0];
		private byte[] decoded = new byte[0];
		private byte[] encoded = new byte[0];
		private string decodedFile = "";
		private string encodedFile = "";
		private bool overwrite;
		private int progressStep = 1;
		private string charset = "UTF-8";
		private int resultLength;
		private bool interrupted;
		private IOffsetWriter events;
		public ByteStream2 Input;
		public ByteStream2 Output;

		static AuthEncodingStream()
		{
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		}

		/// <summary>Callers lock the instance themselves; syncLock is not used. events (may be null)
		/// gets progress 0 and 100 around each operation.</summary>
		public AuthEncodingStream(IOffsetWriter events, object syncLock)
		{
			this.events = events;
		}

		public void Dispose()
		{
			decoded = encoded = new byte[0];
			Input = Output = null;
		}

		public void SetFormat(int value) { format = value; }
		public int GetFormat() { return format; }
		/// <summary>File holding the plain data: read by j, written by g.</summary>
		public void SetDecodedFile(string value) { decodedFile = value ?? ""; }
		public string GetDecodedFile() { return decodedFile; }
		/// <summary>File holding the encoded data: written by j, read by g.</summary>
		public void SetEncodedFile(string value) { encodedFile = value ?? ""; }
		public string GetEncodedFile() { return encodedFile; }
		/// <summary>File name in the UUencode and yEnc header (ReadUuencodeHeader sets it too).</summary>
		public void SetFileName(string value) { fileName = value ?? ""; }
		public string GetFileName() { return fileName; }
		/// <summary>Permissions in the UUencode "begin" line.</summary>
		public void SetFileMode(string value) { fileMode = value ?? ""; }
		public string GetFileMode() { return fileMode; }
		/// <summary>Whether j and g may replace an existing output file.</summary>
		public void SetOverwrite(bool value) { overwrite = value; }
		public bool GetOverwrite() { return overwrite; }
		/// <summary>Progress step in percent.</summary>
		public void SetProgressStep(int value) { progressStep = value; }
		public int GetProgressStep() { return progressStep; }
		/// <summary>Charset used for text given to the coder.</summary>
		public string GetCharset() { return charset; }
		/// <summary>Length in bytes of the last result of j or g.</summary>
		public int GetResultLength() { return resultLength; }
		/// <summary>Stops a running j or g (from a progress event); it fails with an error.</summary>
		public void Interrupt() { interrupted = true; }

		/// <summary>Back to the defaults, dropping data, files, streams and the HMAC key.</summary>
		public void Reset()
		{
			decoded = encoded = hmacKey = new byte[0];
			decodedFile = encodedFile = fileName = "";
			fileMode = "0644";
			format = resultLength = 0;
			overwrite = interrupted = false;
			progressStep = 1;
			charset = "UTF-8";
			Input = Output = null;
		}

		/// <summary>
		/// Config: "name=value" sets, "name" reads. Names: charset (or encoding), HMACKey (text in
		/// the charset).
		/// </summary>
		public string Config(string setting)
		{
			ConfigProperty property = new ConfigProperty(setting);
			if (property.IsNamed("charset") || property.IsNamed("encoding"))
			{
				if (property.IsValueless()) return charset;
				charset = property.GetRawValue();
			}
			else if (property.IsNamed("HMACKey"))
			{
				if (property.IsValueless()) return TextEncoder.GetString(hmacKey, charset);
				hmacKey = TextEncoder.GetBytes(property.GetRawValue(), charset);
			}
			else
			{
				throw new PgpException(202, "Unknown config property name \"" + property.GetName() + "\".");
			}
			return "";
		}
		public void SetMode(int value) { SetFormat(value); }
		/// <summary>Line length of the encoded output (Base64, Base32, QP, yEnc).</summary>
		public void SetLineLength(int value) { lineLength = value; }
		/// <summary>Whether encoded output is broken into lines of SetLineLength characters.</summary>
		public void EnableLineBreaks(bool value) { lineBreaks = value; }
		public void SetLineBreaks(bool value) { SetLineWrapping(value); }
		public void SetLineWrapping(bool value) { EnableLineBreaks(value); }
		/// <summary>Whether base64url output keeps its '=' padding (JOSE wants it off).</summary>
		public void SetPadding(bool value) { padding = value; }
		/// <summary>Upper-case (true, the default) or lower-case hex digits.</summary>
		public void SetUpperHex(bool value) { upperHex = value; }

		public void SetDecoded(byte[] data) { decoded = data ?? new byte[0]; }
		public void SetInput(byte[] data) { SetDecoded(data); }
		public void LoadPlain(byte[] data) { SetInput(data); }
		public void SetDecoded(byte[] data, int offset, int length) { SetInput(StringHelper.CopyRange(data, offset, length)); }
		public void SetEncoded(byte[] data) { encoded = data ?? new byte[0]; }
		public void LoadEncoded(byte[] data) { SetEncoded(data); }
		public void SetEncoded(byte[] data, int offset, int length) { LoadEncoded(StringHelper.CopyRange(data, offset, length)); }
		public byte[] GetDecodedBytes() { return decoded; }
		public byte[] GetDecoded() { return GetDecodedBytes(); }
		public byte[] GetEncodedBytes() { return encoded; }
		public byte[] GetOutput() { return GetEncoded(); }
		public byte[] GetEncoded() { return GetEncodedBytes(); }
		public void SetInputStream(ByteStream2 input) { Input = input; }
		public void SetOutputStream(ByteStream2 output) { Output = output; }

		/// <summary>1 decodes, 2 encodes.</summary>
		public void Process(int operation)
		{
			if (operation == 1) DecodeAll();
			else if (operation == 2) EncodeAll();
		}
		public void Encode(int operation) { Process(operation); }

		public void EncodeData()
		{
			Begin();
			byte[] result = EncodeBytes(Input != null ? ReadAll(Input) : (decodedFile.Length > 0 ? File.ReadAllBytes(decodedFile) : decoded));
			if (Output != null) { Output.Write(result); Output.Flush(); }
			else if (encodedFile.Length > 0) WriteFile(encodedFile, result);
			else encoded = result;
			End(result);
		}
		public void EncodeAll() { EncodeData(); }

		public void DecodeData()
		{
			Begin();
			byte[] result = DecodeBytes(Input != null ? ReadAll(Input) : (encodedFile.Length > 0 ? File.ReadAllBytes(encodedFile) : encoded));
			if (Output != null) { Output.Write(result); Output.Flush(); }
			else if (decodedFile.Length > 0) WriteFile(decodedFile, result);
			else decoded = result;
			End(result);
		}

		private void Begin()
		{
			interrupted = false;
			if (events != null) events.RaiseCode(0);
		}

		private void End(byte[] result)
		{
			resultLength = result.Length;
			if (events != null) events.RaiseCode(100);
		}

		private void WriteFile(string path, byte[] data)
		{
			if (!overwrite && File.Exists(path)) throw new PgpException("File exists: " + path);
			File.WriteAllBytes(path, data);
		}
		public void DecodeAll() { DecodeData(); }

		public void EncodeBase64() { SetMode(1); EncodeAll(); }
		public void DecodeBase64() { SetMode(1); DecodeAll(); }
		public void EncodeQuotedPrintable() { SetMode(2); EncodeAll(); }
		public void DecodeQuotedPrintable(bool ignoreInvalid) { ignoreInvalidQP = ignoreInvalid; SetMode(2); DecodeAll(); }
		public void DecodeUuencode() { SetMode(0); DecodeAll(); }
		/// <summary>With false, invalid encoded input makes decoding throw instead of being kept.</summary>
		public void SetIgnoreInvalid(bool ignoreInvalid) { ignoreInvalidQP = ignoreInvalid; }
		/// <summary>Selects the IMAP variant of UTF-7 (RFC 3501 5.1.3) for EncodeUtf7 and DecodeUtf7.</summary>
		public void SetImapUtf7(bool value) { imapUtf7 = value; }
		private bool imapUtf7;

		/// <summary>
		/// The text as UTF-7. In the IMAP variant "&amp;" starts a shifted run, "&amp;-" stands for
		/// "&amp;", and the base64 of the UTF-16 run uses "," for "/".
		/// </summary>
		public string EncodeUtf7(string text)
		{
			if (!imapUtf7) return Encoding.ASCII.GetString(new UTF7Encoding().GetBytes(text));
			StringBuilder result = new StringBuilder();
			for (int i = 0; i < text.Length; )
			{
				if (text[i] >= 0x20 && text[i] <= 0x7e)
				{
					result.Append(text[i] == '&' ? "&-" : text[i].ToString());
					i++;
					continue;
				}
				int start = i;
				while (i < text.Length && (text[i] < 0x20 || text[i] > 0x7e)) i++;
				string run = Convert.ToBase64String(Encoding.BigEndianUnicode.GetBytes(text.Substring(start, i - start)));
				result.Append('&').Append(run.TrimEnd('=').Replace('/', ',')).Append('-');
			}
			return result.ToString();
		}

		/// <summary>The UTF-7 text decoded; the reverse of EncodeUtf7.</summary>
		public string DecodeUtf7(string text)
		{
			if (!imapUtf7) return new UTF7Encoding().GetString(Encoding.ASCII.GetBytes(text));
			StringBuilder result = new StringBuilder();
			for (int i = 0; i < text.Length; i++)
			{
				int end = text[i] == '&' ? text.IndexOf('-', i + 1) : -1;
				if (end < 0)
				{
					result.Append(text[i]);
					continue;
				}
				string run = text.Substring(i + 1, end - i - 1).Replace(',', '/');
				if (run.Length == 0) result.Append('&');
				else result.Append(Encoding.BigEndianUnicode.GetString(Convert.FromBase64String(run.PadRight((run.Length + 3) / 4 * 4, '='))));
				i = end;
			}
			return result.ToString();
		}

		/// <summary>
		/// Reads lines from Input up to and including the "begin MODE NAME" line, and keeps the mode
		/// and the file name. The body after it is left for DecodeUuencode.
		/// </summary>
		public void ReadUuencodeHeader()
		{
			while (true)
			{
				StringBuilder line = new StringBuilder();
				int c;
				while ((c = Input.ReadByte()) >= 0 && c != '\n') if (c != '\r') line.Append((char)c);
				string text = line.ToString();
				if (text.StartsWith("begin ", StringComparison.Ordinal))
				{
					string[] parts = text.Split(new char[] { ' ' }, 3);
					fileMode = parts[1];
					fileName = parts.Length > 2 ? parts[2] : "";
					return;
				}
				if (c < 0) throw new PgpException("No uuencode begin line found.");
			}
		}

		/// <summary>Value of the two hex digits at data[position].</summary>
		public static byte ParseHexByte(byte[] data, int position)
		{
			return (byte)(HexDigit(data[position]) << 4 | HexDigit(data[position + 1]));
		}

		/// <summary>Hex text of data, upper- or lower-case.</summary>
		public static byte[] HexEncode(byte[] data, bool upper)
		{
			return StringHelper.HexEncode(data, 0, data.Length, upper);
		}

		/// <summary>Hex text of the MD5 digest of data.</summary>
		public static byte[] Digest(byte[] data, bool upper)
		{
			return HexEncode(MD5.HashData(data), upper);
		}

		private static int HexDigit(int c)
		{
			return c <= '9' ? c - '0' : (c | 0x20) - 'a' + 10;
		}

		private byte[] ReadAll(ByteStream2 input)
		{
			MemoryStream all = new MemoryStream();
			byte[] chunk = new byte[4096];
			int count;
			while ((count = input.Read(chunk)) > 0)
			{
				if (interrupted) throw new PgpException("Interrupted.");
				all.Write(chunk, 0, count);
			}
			return all.ToArray();
		}

		private byte[] EncodeBytes(byte[] data)
		{
			switch (format)
			{
			case 0: return EncodeUu(data);
			case 1: return Ascii(Wrap(Convert.ToBase64String(data)));
			case 2: return EncodeQp(data);
			case 3: return Ascii(WebUtility.UrlEncode(Encoding.UTF8.GetString(data)));
			case 4: return Encoding.GetEncoding(50220).GetBytes(Encoding.UTF8.GetString(data));
			case 5: return EncodeYenc(data);
			case 6: return MD5.HashData(data);
			case 7: return SHA1.HashData(data);
			case 8: return HexEncode(data, upperHex);
			case 9: return Ascii(HtmlEncode(Encoding.UTF8.GetString(data)));
			case 10: return HMACSHA1.HashData(hmacKey, data);
			case 11: return Encoding.UTF8.GetBytes(Encoding.Latin1.GetString(data));
			case 12: return new UTF7Encoding().GetBytes(Encoding.UTF8.GetString(data));
			case 13: return Ascii(Wrap(Base32(data)));
			case 14:
				string text = Convert.ToBase64String(data).Replace('+', '-').Replace('/', '_');
				return Ascii(Wrap(padding ? text : text.TrimEnd('=')));
			case 15: return SHA256.HashData(data);
			case 16: return Ascii(new IdnMapping().GetAscii(Encoding.UTF8.GetString(data)));
			}
			throw new PgpException("The Enum value '" + format.ToString() + "' is invalid.");
		}

		private byte[] DecodeBytes(byte[] data)
		{
			try
			{
				switch (format)
				{
				case 0: return DecodeUu(data);
				case 1: return FromBase64(Encoding.Latin1.GetString(data));
				case 2: return DecodeQp(data);
				case 3: return Encoding.UTF8.GetBytes(WebUtility.UrlDecode(Encoding.Latin1.GetString(data)));
				case 4: return Encoding.UTF8.GetBytes(Encoding.GetEncoding(50220).GetString(data));
				case 5: return DecodeYenc(data);
				case 8: return FromHex(data);
				case 9: return Encoding.UTF8.GetBytes(WebUtility.HtmlDecode(Encoding.UTF8.GetString(data)));
				case 11: return Encoding.Latin1.GetBytes(Encoding.UTF8.GetString(data));
				case 12: return Encoding.UTF8.GetBytes(new UTF7Encoding().GetString(data));
				case 13: return FromBase32(Encoding.Latin1.GetString(data));
				case 14: return FromBase64(Encoding.Latin1.GetString(data).Replace('-', '+').Replace('_', '/'));
				case 16: return Encoding.UTF8.GetBytes(new IdnMapping().GetUnicode(Encoding.Latin1.GetString(data)));
				}
			}
			catch (FormatException ex)
			{
				throw new PgpException(ex);
			}
			catch (ArgumentException ex)
			{
				throw new PgpException(ex);
			}
			throw new PgpException("Cannot decode in coding format " + format.ToString() + ".");
		}

		private static byte[] Ascii(string text) { return Encoding.ASCII.GetBytes(text); }

		private string Wrap(string text)
		{
			if (!lineBreaks || lineLength <= 0 || text.Length <= lineLength) return text;
			StringBuilder result = new StringBuilder();
			for (int i = 0; i < text.Length; i += lineLength)
			{
				if (i > 0) result.Append("\r\n");
				result.Append(text, i, Math.Min(lineLength, text.Length - i));
			}
			return result.ToString();
		}

		private static byte[] FromBase64(string text)
		{
			StringBuilder clean = new StringBuilder();
			foreach (char c in text) if (!char.IsWhiteSpace(c) && c != '=') clean.Append(c);
			while (clean.Length % 4 != 0) clean.Append('=');
			return Convert.FromBase64String(clean.ToString());
		}

		private static byte[] FromHex(byte[] data)
		{
			MemoryStream result = new MemoryStream();
			int high = -1;
			foreach (byte b in data)
			{
				if (b == ' ' || b == '\t' || b == '\r' || b == '\n') continue;
				if (!Uri.IsHexDigit((char)b)) throw new PgpException("Invalid hex character.");
				if (high < 0) high = HexDigit(b);
				else { result.WriteByte((byte)(high << 4 | HexDigit(b))); high = -1; }
			}
			if (high >= 0) throw new PgpException("Odd number of hex digits.");
			return result.ToArray();
		}

		private const string Base32Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

		private static string Base32(byte[] data)
		{
			StringBuilder result = new StringBuilder();
			int buffer = 0, bits = 0;
			foreach (byte b in data)
			{
				buffer = buffer << 8 | b;
				bits += 8;
				while (bits >= 5) { result.Append(Base32Alphabet[buffer >> (bits - 5) & 31]); bits -= 5; }
			}
			if (bits > 0) result.Append(Base32Alphabet[buffer << (5 - bits) & 31]);
			while (result.Length % 8 != 0) result.Append('=');
			return result.ToString();
		}

		private static byte[] FromBase32(string text)
		{
			MemoryStream result = new MemoryStream();
			int buffer = 0, bits = 0;
			foreach (char c in text.ToUpperInvariant())
			{
				if (c == '=' || char.IsWhiteSpace(c)) continue;
				int value = Base32Alphabet.IndexOf(c);
				if (value < 0) throw new PgpException("Invalid base32 character.");
				buffer = buffer << 5 | value;
				bits += 5;
				if (bits >= 8) { result.WriteByte((byte)(buffer >> (bits - 8))); bits -= 8; }
			}
			return result.ToArray();
		}

		private byte[] EncodeQp(byte[] data)
		{
			StringBuilder result = new StringBuilder();
			int column = 0;
			for (int i = 0; i < data.Length; i++)
			{
				byte b = data[i];
				if (b == '\r' && i + 1 < data.Length && data[i + 1] == '\n')
				{
					result.Append("\r\n");
					column = 0;
					i++;
					continue;
				}
				bool last = i + 1 == data.Length || data[i + 1] == '\r';
				string piece = (b >= 33 && b <= 126 && b != '=') || ((b == ' ' || b == '\t') && !last)
					? ((char)b).ToString() : "=" + ((int)b).ToString("X2");
				if (column + piece.Length > 75)
				{
					result.Append("=\r\n");
					column = 0;
				}
				result.Append(piece);
				column += piece.Length;
			}
			return Ascii(result.ToString());
		}

		private byte[] DecodeQp(byte[] data)
		{
			MemoryStream result = new MemoryStream();
			for (int i = 0; i < data.Length; i++)
			{
				byte b = data[i];
				if (b != '=')
				{
					result.WriteByte(b);
					continue;
				}
				if (i + 1 < data.Length && data[i + 1] == '\n') { i++; continue; }
				if (i + 2 < data.Length && data[i + 1] == '\r' && data[i + 2] == '\n') { i += 2; continue; }
				if (i + 2 < data.Length && Uri.IsHexDigit((char)data[i + 1]) && Uri.IsHexDigit((char)data[i + 2]))
				{
					result.WriteByte(ParseHexByte(data, i + 1));
					i += 2;
					continue;
				}
				if (!ignoreInvalidQP) throw new PgpException("Invalid quoted-printable encoding.");
				result.WriteByte(b);
			}
			return result.ToArray();
		}

		private static char UuChar(int value) { return (value & 63) == 0 ? '`' : (char)((value & 63) + 32); }

		private byte[] EncodeUu(byte[] data)
		{
			StringBuilder result = new StringBuilder("begin " + fileMode + " " + fileName + "\r\n");
			for (int start = 0; start < data.Length; start += 45)
			{
				int count = Math.Min(45, data.Length - start);
				result.Append(UuChar(count));
				for (int i = start; i < start + count; i += 3)
				{
					int b0 = data[i], b1 = i + 1 < data.Length ? data[i + 1] : 0, b2 = i + 2 < data.Length ? data[i + 2] : 0;
					result.Append(UuChar(b0 >> 2)).Append(UuChar(b0 << 4 | b1 >> 4)).Append(UuChar(b1 << 2 | b2 >> 6)).Append(UuChar(b2));
				}
				result.Append("\r\n");
			}
			result.Append("`\r\nend\r\n");
			return Ascii(result.ToString());
		}

		private byte[] DecodeUu(byte[] data)
		{
			MemoryStream result = new MemoryStream();
			foreach (string raw in Encoding.Latin1.GetString(data).Split('\n'))
			{
				string line = raw.TrimEnd('\r');
				if (line.StartsWith("begin ", StringComparison.Ordinal) || line.Length == 0) continue;
				if (line == "end") break;
				int count = line[0] - 32 & 63;
				for (int i = 1, done = 0; done < count; i += 4)
				{
					int[] v = new int[4];
					for (int k = 0; k < 4; k++) v[k] = i + k < line.Length ? line[i + k] - 32 & 63 : 0;
					int[] bytes = { v[0] << 2 | v[1] >> 4, v[1] << 4 | v[2] >> 2, v[2] << 6 | v[3] };
					for (int k = 0; k < 3 && done < count; k++, done++) result.WriteByte((byte)bytes[k]);
				}
			}
			return result.ToArray();
		}

		private byte[] EncodeYenc(byte[] data)
		{
			int width = lineLength > 0 ? lineLength : 128;
			MemoryStream result = new MemoryStream();
			byte[] head = Ascii("=ybegin line=" + width.ToString() + " size=" + data.Length.ToString() + " name=" + fileName + "\r\n");
			result.Write(head, 0, head.Length);
			int column = 0;
			foreach (byte b in data)
			{
				byte c = (byte)(b + 42);
				if (c == 0 || c == '\n' || c == '\r' || c == '=')
				{
					result.WriteByte((byte)'=');
					c = (byte)(c + 64);
					column++;
				}
				result.WriteByte(c);
				if (++column >= width)
				{
					result.WriteByte((byte)'\r');
					result.WriteByte((byte)'\n');
					column = 0;
				}
			}
			byte[] tail = Ascii((column > 0 ? "\r\n" : "") + "=yend size=" + data.Length.ToString() + "\r\n");
			result.Write(tail, 0, tail.Length);
			return result.ToArray();
		}

		private static byte[] DecodeYenc(byte[] data)
		{
			MemoryStream result = new MemoryStream();
			bool lineStart = true;
			for (int i = 0; i < data.Length; i++)
			{
				byte b = data[i];
				if (lineStart && b == '=' && i + 1 < data.Length && data[i + 1] == 'y')
				{
					while (i < data.Length && data[i] != '\n') i++;
					continue;
				}
				lineStart = b == '\n';
				if (b == '\r' || b == '\n') continue;
				if (b == '=' && i + 1 < data.Length) b = (byte)(data[++i] - 64);
				result.WriteByte((byte)(b - 42));
			}
			return result.ToArray();
		}

		private static string HtmlEncode(string text)
		{
			StringBuilder result = new StringBuilder();
			foreach (char c in WebUtility.HtmlEncode(text))
			{
				if (c < 128) result.Append(c);
				else result.Append("&#").Append(((int)c).ToString()).Append(';');
			}
			return result.ToString();
		}
	}
}
