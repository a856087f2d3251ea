/*
 * Puts an AuthEncodingStream behind a flat get and set surface for transforming data in a format
 * chosen by index or by name. The constructor seeds the stream first. Callers then feed data
 * through SetInput (the WriteBytes and WriteText family) or through LoadEncoded (the WriteRaw
 * family), pick the coding, and run the stream's operations through Reset, Flush, Finish and
 * Commit. A PgpException from a setter or an action surfaces as a CryptoException, while getters
 * return the stream's values untouched. Messages and codes leave through an optional IIndexWriter3
 * sink.
 */
using System;
using System.IO;

namespace Ixvazo
{
	internal class Transcoder : IOffsetWriter, IDisposable
	{
		/// <summary>
		/// These indexes match the GetCodingName table: UuEncoding 0 is "UUENCODE", Base64 1 is
		/// "BASE_64", QuotedPrintable 2 is "QP", and so on up to Punycode 16 as "PUNYCODE".
		/// </summary>
		public const int UuEncoding = 0;
		public const int Base64 = 1;
		public const int QuotedPrintable = 2;
		public const int Url = 3;
		public const int Jis = 4;
		public const int YEncoding = 5;
		public const int Md5Hash = 6;
		public const int Sha1Hash = 7;
		public const int Hex = 8;
		public const int Html = 9;
		public const int Hmac = 10;
		public const int Utf8 = 11;
		public const int Utf7 = 12;
		public const int Base32 = 13;
		public const int Base64Url = 14;
		public const int Sha256Hash = 15;
		public const int Punycode = 16;
		/// <summary>
		/// Owned by this instance: it is built in the constructor and disposed and set to null in
		/// Dispose. After that, every member except Dispose, SetSink, RaiseMessage and RaiseCode
		/// fails with NullReferenceException.
		/// </summary>
		private AuthEncodingStream encoder;
		private IIndexWriter3 sink;
		/// <summary>
		/// Both shorter constructors chain to the three-argument one; a missing sink or owner
		/// arrives there as null.
		/// </summary>
		public Transcoder() : this((IIndexWriter3)null)
		{
		}
		public Transcoder(IIndexWriter3 target) : this(target, null)
		{
		}
		public Transcoder(IIndexWriter3 target, object owner)
		{
			sink = target;
			// A PgpException during seeding is swallowed, which skips the remaining steps. If the
			// AuthEncodingStream constructor itself throws, encoder stays null.
			try
			{
				// The stream gets this transcoder as its first argument. Its second argument is
				// the given owner, or this transcoder when owner is null.
				encoder = new AuthEncodingStream(this, ((owner == null) ? this : owner));
				encoder.SetDecodedFile("");
				encoder.SetEncodedFile("");
				encoder.SetFileName("");
				// Mode 0 is the same index SetCodingName would pass for "UUENCODE".
				encoder.SetMode(0);
				// The file mode is a string such as "0755". SetPermissions replaces it unchanged
				// and GetSecret returns it.
				encoder.SetFileMode("0755");
				encoder.SetOverwrite(false);
				encoder.SetProgressStep(1);
			}
			catch (PgpException)
			{
			}
		}
		public void Dispose()
		{
			if (encoder != null)
			{
				encoder.Dispose();
				encoder = null;
			}
		}
		public void SetSink(IIndexWriter3 target)
		{
			sink = target;
		}
		public byte[] GetOutputBytes()
		{
			return encoder.GetDecoded();
		}
		public void WriteBytes(byte[] data)
		{
			try
			{
				encoder.SetInput(data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void WriteBytesRange(byte[] data, int offset, int length)
		{
			try
			{
				// The stream sees the array that StringHelper.CopyRange builds from data, offset
				// and length, never data itself.
				encoder.SetInput(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void WriteText(string text)
		{
			try
			{
				// Text is converted with the charset that encoder.GetCharset() reports at call
				// time. WriteRawText uses the same conversion before calling LoadEncoded.
				encoder.SetInput(TextEncoder.GetBytes(text, encoder.GetCharset()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string ReadText()
		{
			return encoder.GetDecodedFile();
		}
		public void SetHeaderText(string value)
		{
			try
			{
				encoder.SetDecodedFile(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public byte[] GetEncodedBytes()
		{
			return encoder.GetEncoded();
		}
		/// <summary>
		/// The WriteRaw methods mirror WriteBytes, WriteBytesRange and WriteText, but hand their
		/// bytes to LoadEncoded instead of SetInput.
		/// </summary>
		public void WriteRawBytes(byte[] data)
		{
			try
			{
				encoder.LoadEncoded(data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void WriteRawBytesRange(byte[] data, int offset, int length)
		{
			try
			{
				encoder.LoadEncoded(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void WriteRawText(string text)
		{
			try
			{
				encoder.LoadEncoded(TextEncoder.GetBytes(text, encoder.GetCharset()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string ReadString()
		{
			return encoder.GetEncodedFile();
		}
		public void SetName(string value)
		{
			try
			{
				encoder.SetEncodedFile(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public int GetLength()
		{
			return encoder.GetResultLength();
		}
		public string GetLabel()
		{
			return encoder.GetFileName();
		}
		public void SetDelimiter(string value)
		{
			try
			{
				encoder.SetFileName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public int GetCodingIndex()
		{
			return encoder.GetFormat();
		}
		public string GetCodingName()
		{
			try
			{
				int index = this.GetCodingIndex();
				// Example: index 14 gives "BASE_64URL". An index of 17 or more, or below 0, throws
				// a PgpException that the catch turns into a CryptoException. The names differ
				// from the constant names; for example, QuotedPrintable maps to "QP".
				switch (index)
				{
				case 0:
					return "UUENCODE";
				case 1:
					return "BASE_64";
				case 2:
					return "QP";
				case 3:
					return "URL";
				case 4:
					return "JIS";
				case 5:
					return "YENCODE";
				case 6:
					return "MD5HASH";
				case 7:
					return "SHA1HASH";
				case 8:
					return "HEX";
				case 9:
					return "HTML";
				case 10:
					return "HMAC";
				case 11:
					return "UTF8";
				case 12:
					return "UTF7";
				case 13:
					return "BASE_32";
				case 14:
					return "BASE_64URL";
				case 15:
					return "SHA256HASH";
				case 16:
					return "PUNYCODE";
				default:
					throw new PgpException("The Enum value '" + index.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void SetCodingIndex(int index)
		{
			try
			{
				// The index goes to encoder.SetMode unchecked here. SetCodingName only ever passes
				// 0 to 16.
				encoder.SetMode(index);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void SetCodingName(string name)
		{
			try
			{
				// Null is rejected first, because ToUpper on null would throw outside the
				// PgpException path.
				if (name == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				// Case-insensitive: "sha256hash" becomes "SHA256HASH" and sets index 15, the
				// Sha256Hash constant. Unknown names throw, and this table must stay in step with
				// the one in GetCodingName.
				switch (name.ToUpper())
				{
				case "UUENCODE":
					SetCodingIndex(0);
					break;
				case "BASE_64":
					SetCodingIndex(1);
					break;
				case "QP":
					SetCodingIndex(2);
					break;
				case "URL":
					SetCodingIndex(3);
					break;
				case "JIS":
					SetCodingIndex(4);
					break;
				case "YENCODE":
					SetCodingIndex(5);
					break;
				case "MD5HASH":
					SetCodingIndex(6);
					break;
				case "SHA1HASH":
					SetCodingIndex(7);
					break;
				case "HEX":
					SetCodingIndex(8);
					break;
				case "HTML":
					SetCodingIndex(9);
					break;
				case "HMAC":
					SetCodingIndex(10);
					break;
				case "UTF8":
					SetCodingIndex(11);
					break;
				case "UTF7":
					SetCodingIndex(12);
					break;
				case "BASE_32":
					SetCodingIndex(13);
					break;
				case "BASE_64URL":
					SetCodingIndex(14);
					break;
				case "SHA256HASH":
					SetCodingIndex(15);
					break;
				case "PUNYCODE":
					SetCodingIndex(16);
					break;
				default:
					throw new PgpException("The Enum string value '" + name + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string GetSecret()
		{
			return encoder.GetFileMode();
		}
		public void SetPermissions(string value)
		{
			try
			{
				encoder.SetFileMode(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public bool IsEnabled()
		{
			return encoder.GetOverwrite();
		}
		public void SetEnabled(bool value)
		{
			try
			{
				encoder.SetOverwrite(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public int GetPosition()
		{
			return encoder.GetProgressStep();
		}
		public void SetLevel(int value)
		{
			try
			{
				encoder.SetProgressStep(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string Resolve(string value)
		{
			try
			{
				return encoder.Config(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Reset, Flush, Finish and Commit call the stream's DecodeAll, EncodeAll, Interrupt and
		/// Reset in that order of pairing, each converting a PgpException to a CryptoException.
		/// </summary>
		public void Reset()
		{
			try
			{
				encoder.DecodeAll();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void Flush()
		{
			try
			{
				encoder.EncodeAll();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void Finish()
		{
			try
			{
				encoder.Interrupt();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void Commit()
		{
			try
			{
				encoder.Reset();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void LoadStream(Stream stream)
		{
			try
			{
				// The cast requires the caller to pass a ByteStream2. Any other Stream throws
				// InvalidCastException, which is not a PgpException and so escapes unwrapped.
				encoder.SetInputStream((ByteStream2)stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void SaveStream(Stream stream)
		{
			try
			{
				// The same ByteStream2 cast applies here, so a plain Stream raises
				// InvalidCastException.
				encoder.SetOutputStream((ByteStream2)stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Both Raise methods are virtual and forward to the sink only when one is set; with no
		/// sink the call does nothing.
		/// </summary>
		public virtual void RaiseMessage(int code, string message)
		{
			if (sink != null)
			{
				sink.OnMessage(code, message);
			}
		}
		public virtual void RaiseCode(int code)
		{
			if (sink != null)
			{
				sink.OnCode(code);
			}
		}
	}
}
