/*
 * Wraps one LargeKeyCipher, giving callers named getters and setters that each forward to a single
 * cipher member, plus operations that run the cipher on byte arrays or on the configured streams.
 * Setters and operations turn any PgpException into a CryptoException, while getters pass the
 * cipher's results and exceptions through unchanged. The instance passes itself to the cipher at
 * construction and, through IDateReader, relays stage and progress reports to an optional
 * IStatusWriter3 listener that can be replaced at any time. Dispose disposes the cipher and sets
 * the field to null, so it belongs after every call that uses the cipher.
 */
using System;
using System.IO;

namespace Ixvazo
{
	internal class CipherOptions : CipherBase, IDateReader, IDisposable
	{
		/// <summary>
		/// Created in the constructor and set to null by Dispose; the getters, setters and
		/// operations all dereference it.
		/// </summary>
		private LargeKeyCipher cipher;

		/// <summary>
		/// May be null; the report relays then do nothing.
		/// </summary>
		private IStatusWriter3 listener;

		public CipherOptions()
			: this((IStatusWriter3)null)
		{
		}

		public CipherOptions(IStatusWriter3 listener)
			: this(listener, (object)null)
		{
		}

		/// <summary>
		/// When owner is null the cipher receives this instance as both arguments. The setup writes
		/// empty or false defaults one after another; a PgpException at any step silently stops the
		/// remaining steps, and if the LargeKeyCipher constructor itself throws, cipher stays null.
		/// </summary>
		public CipherOptions(IStatusWriter3 listener, object owner)
		{
			this.listener = listener;
			try
			{
				cipher = new LargeKeyCipher(this, ((owner == null) ? ((object)this) : owner));
				cipher.SetInputFileName("");
				cipher.SetSalt(new byte[0]);
				cipher.SetIv(new byte[0]);
				cipher.SetKey(new byte[0]);
				cipher.SetKeyPasswordString("");
				cipher.SetOutputFileName("");
				cipher.SetOverwriteOutput(false);
				cipher.SetUseArmor(false);
			}
			catch (PgpException)
			{
			}
		}

		/// <summary>
		/// Checks for null, so a second call does nothing.
		/// </summary>
		public void Dispose()
		{
			if (cipher != null)
			{
				cipher.Dispose();
				cipher = null;
			}
		}

		public void SetListener(IStatusWriter3 value)
		{
			listener = value;
		}

		public string GetPassphrase()
		{
			return cipher.GetInputFileName();
		}

		public void SetPassphrase(string value)
		{
			try
			{
				cipher.SetInputFileName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public byte[] GetKeyBytes()
		{
			return cipher.GetSalt();
		}

		public void SetKeyBytes(byte[] value)
		{
			try
			{
				cipher.SetSalt(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The slice selected by offset and length goes through StringHelper.CopyRange before the
		/// cipher's SetSalt receives it.
		/// </summary>
		public void SetKeyBytesRange(byte[] value, int offset, int length)
		{
			try
			{
				cipher.SetSalt(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Text is turned into bytes with the encoding name the cipher reports, so changing that
		/// encoding changes the bytes stored for the same text.
		/// </summary>
		public void SetKeyText(string value)
		{
			try
			{
				cipher.SetSalt(TextEncoder.GetBytes(value, cipher.GetEncodingName()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public byte[] GetIv()
		{
			return cipher.GetIv();
		}

		public void SetIv(byte[] value)
		{
			try
			{
				cipher.SetIv(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetIvRange(byte[] value, int offset, int length)
		{
			try
			{
				cipher.SetIv(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetIvText(string value)
		{
			try
			{
				cipher.SetIv(TextEncoder.GetBytes(value, cipher.GetEncodingName()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public byte[] GetSalt()
		{
			return cipher.GetLastError();
		}

		public void SetSalt(byte[] value)
		{
			try
			{
				cipher.SetKey(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSaltRange(byte[] value, int offset, int length)
		{
			try
			{
				cipher.SetKey(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSaltText(string value)
		{
			try
			{
				cipher.SetKey(TextEncoder.GetBytes(value, cipher.GetEncodingName()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetAlgorithmName()
		{
			return cipher.GetKeyPasswordString();
		}

		public void SetAlgorithmNameText(string value)
		{
			try
			{
				cipher.SetKeyPasswordString(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetContainerName()
		{
			return cipher.GetOutputFileName();
		}

		public void SetContainerName(string value)
		{
			try
			{
				cipher.SetOutputFileName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public byte[] GetHeader()
		{
			return cipher.GetCipherOutput();
		}

		public bool IsSigned()
		{
			return cipher.GetOverwriteOutput();
		}

		public void SetSigned(bool value)
		{
			try
			{
				cipher.SetOverwriteOutput(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public bool IsTimestamped()
		{
			return cipher.GetUseArmor();
		}

		public void SetTimestamped(bool value)
		{
			try
			{
				cipher.SetUseArmor(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string ConvertText(string value)
		{
			try
			{
				return cipher.ApplyConfig(value);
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
				cipher.DecryptStream();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public byte[] Encrypt(byte[] data)
		{
			try
			{
				return cipher.Decrypt(data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void Verify()
		{
			try
			{
				cipher.EncryptStream();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public byte[] Decrypt(byte[] data)
		{
			try
			{
				return cipher.Encrypt(data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void Clear()
		{
			try
			{
				cipher.ResetState();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The stream must be a ByteStream2: the cast sits inside the try, but a failed cast throws
		/// InvalidCastException, which is not a PgpException and so leaves unwrapped.
		/// </summary>
		public void ReadFrom(Stream stream)
		{
			try
			{
				cipher.SetInputSource((ByteStream2)stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Same cast rule as ReadFrom, for the stream the cipher writes to.
		/// </summary>
		public void WriteTo(Stream stream)
		{
			try
			{
				cipher.SetOutputSink((ByteStream2)stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// IDateReader callback: forwards the stage code and message to the listener, or drops them
		/// when none is set.
		/// </summary>
		public virtual void ReadDateText(int code, string message)
		{
			if (listener != null)
			{
				listener.ReportStage(code, message);
			}
		}

		/// <summary>
		/// Forwards byte count and percentage unchanged; nothing happens without a listener.
		/// </summary>
		public virtual void ReadDateValue(long bytes, int percent)
		{
			if (listener != null)
			{
				listener.ReportProgress(bytes, percent);
			}
		}
	}
}
