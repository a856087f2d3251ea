/*
 * Wraps a PlainSegmentCollection engine behind a cipher-style API: each getter and setter forwards
 * to one engine accessor, and every PgpException the engine raises is rethrown as a
 * CryptoException carrying its error code. Modes and paddings are int codes, with string names
 * converted by switch tables. The engine is given this object as its callback target, and the
 * ReadDate callbacks relay its events to an optional IPairWriter listener. Configure through the
 * setters before calling the processing methods, and call none of them after Dispose.
 */
namespace Ixvazo
{
	internal class SymmetricCipher : DateReaderBase, IDateReader, System.IDisposable
	{
		#region Public constants

		/// <summary>
		/// Mode codes 0 to 9; GetModeName and SetModeName map them to names in this same order.
		/// </summary>
		public const int CbcMode = 0;
		public const int EcbMode = 1;
		public const int OfbMode = 2;
		public const int CfbMode = 3;
		public const int CtsMode = 4;
		public const int Ofb8Mode = 5;
		public const int GcmMode = 6;
		public const int Cfb8Mode = 7;
		public const int CtrMode = 8;
		public const int XtsMode = 9;

		/// <summary>
		/// Padding codes 0 to 4, mapped the same way by GetPaddingName and SetPaddingName.
		/// </summary>
		public const int PaddingPkcs7 = 0;
		public const int PaddingZeros = 1;
		public const int PaddingNone = 2;
		public const int PaddingAnsiX923 = 3;
		public const int PaddingIso10126 = 4;

		#endregion

		#region Fields

		private PlainSegmentCollection engine;

		/// <summary>
		/// May be null; the ReadDate callbacks then drop their events.
		/// </summary>
		private IPairWriter listener;

		/// <summary>
		/// Static, so one array is shared by every instance.
		/// </summary>
		internal static byte[] ScratchBytes;

		#endregion

		public SymmetricCipher() : this((IPairWriter)null)
		{
		}

		public SymmetricCipher(IPairWriter l) : this(l, (object)null)
		{
		}

		/// <summary>
		/// Applies defaults of mode 0 (CBC), padding 0 (PKCS7), empty strings and byte arrays, and
		/// both flags false; o, when null, is replaced by this. A PgpException is swallowed, so if
		/// one setter throws, the later defaults are skipped with no error raised.
		/// </summary>
		public SymmetricCipher(IPairWriter l, object o)
		{
			listener = l;
			try
			{
				this.engine = new PlainSegmentCollection(this, o == null ? this : o);
				this.engine.SetCipherMode(0);
				this.engine.SetInputFileName("");
				this.engine.SetSalt(new byte[0]);
				this.engine.SetIv(new byte[0]);
				this.engine.SetKey(new byte[0]);
				this.engine.SetKeyPasswordString("");
				this.engine.SetOutputFileName("");
				this.engine.SetOverwriteOutput(false);
				this.engine.SetPaddingMode(0);
				this.engine.SetUseArmor(false);
			}
			catch (PgpException)
			{
			}
		}

		/// <summary>
		/// A second call does nothing because engine is set to null; after it, the other members
		/// throw NullReferenceException on the null engine.
		/// </summary>
		public void Dispose()
		{
			if(engine != null)
			{
				this.engine.Dispose();
				this.engine = null;
			}
		}

		public void SetListener(IPairWriter l)
		{
			listener = l;
		}

		#region Getters & Setters

		/// <summary>
		/// The mode code is read from the engine's IsReady().
		/// </summary>
		public int GetMode()
		{
			return this.engine.IsReady();
		}

		/// <summary>
		/// Codes outside 0 to 9 raise a PgpException that is rewrapped as CryptoException; for
		/// example 6 yields "GCM" and 10 throws.
		/// </summary>
		public string GetModeName()
		{
			try
			{
				int mode = GetMode();
				switch (mode)
				{
					case 0:
						return "CBC";
					case 1:
						return "ECB";
					case 2:
						return "OFB";
					case 3:
						return "CFB";
					case 4:
						return "CTS";
					case 5:
						return "8OFB";
					case 6:
						return "GCM";
					case 7:
						return "8CFB";
					case 8:
						return "CTR";
					case 9:
						return "XTS";
					default :
						throw new PgpException("The Enum value '" + mode.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetMode(int value)
		{
			try
			{
				this.engine.SetCipherMode(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Matching is case-insensitive through ToUpper, so "gcm" selects 6; null or unknown names
		/// throw CryptoException, and a CryptoException from SetMode passes through unwrapped
		/// because only PgpException is caught.
		/// </summary>
		public void SetModeName(string value)
		{
			try
			{
				if (value == null)
					throw new PgpException("The Enum string value can't be null.");
				switch (value.ToUpper())
				{
					case "CBC":
						SetMode(0);
						break;
					case "ECB":
						SetMode(1);
						break;
					case "OFB":
						SetMode(2);
						break;
					case "CFB":
						SetMode(3);
						break;
					case "CTS":
						SetMode(4);
						break;
					case "8OFB":
						SetMode(5);
						break;
					case "GCM":
						SetMode(6);
						break;
					case "8CFB":
						SetMode(7);
						break;
					case "CTR":
						SetMode(8);
						break;
					case "XTS":
						SetMode(9);
						break;
					default :
						throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The passphrase is kept in the engine's input file name slot.
		/// </summary>
		public string GetPassphrase()
		{
			return this.engine.GetInputFileName();
		}

		public void SetPassphrase(string value)
		{
			try
			{
				this.engine.SetInputFileName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// GetKey and the SetKey overloads use the engine's salt accessors, whereas GetSalt reads
		/// GetLastError and the SetSalt overloads write through the engine's SetKey.
		/// </summary>
		public byte[] GetKey()
		{
			return this.engine.GetSalt();
		}

		public void SetKey(byte[] value)
		{
			try
			{
				this.engine.SetSalt(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Passes the engine the length bytes of value starting at offset, taken through
		/// StringHelper.CopyRange.
		/// </summary>
		public void SetKey(byte[] value, int offset, int length)
		{
			try
			{
				this.engine.SetSalt(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetKey(string value)
		{
			try
			{
				// The string is turned into bytes by the engine's GetEncodingName() setting.
				this.engine.SetSalt(TextEncoder.GetBytes(value, this.engine.GetEncodingName()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public byte[] GetIV()
		{
			return this.engine.GetIv();
		}

		public void SetIV(byte[] value)
		{
			try
			{
				this.engine.SetIv(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetIV(byte[] value, int offset, int length)
		{
			try
			{
				this.engine.SetIv(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Converts the text with the engine's encoding name, as SetKey(string) does.
		/// </summary>
		public void SetIV(string value)
		{
			try
			{
				this.engine.SetIv(TextEncoder.GetBytes(value, this.engine.GetEncodingName()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public byte[] GetSalt()
		{
			return this.engine.GetLastError();
		}

		public void SetSalt(byte[] value)
		{
			try
			{
				this.engine.SetKey(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSalt(byte[] value, int offset, int length)
		{
			try
			{
				this.engine.SetKey(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSalt(string value)
		{
			try
			{
				this.engine.SetKey(TextEncoder.GetBytes(value, this.engine.GetEncodingName()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the value SetContextLabel stores; GetContextLabel instead returns what SetTag
		/// stores, and GetTag reads the engine's cipher output, not that string.
		/// </summary>
		public string GetContextString()
		{
			return this.engine.GetKeyPasswordString();
		}

		public void SetContextLabel(string value)
		{
			try
			{
				this.engine.SetKeyPasswordString(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetContextLabel()
		{
			return this.engine.GetOutputFileName();
		}

		public void SetTag(string value)
		{
			try
			{
				this.engine.SetOutputFileName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public byte[] GetTag()
		{
			return this.engine.GetCipherOutput();
		}

		/// <summary>
		/// The A flag maps to the engine's overwrite-output setting, and the B flag below to its
		/// armor setting.
		/// </summary>
		public bool IsEnabledA()
		{
			return this.engine.GetOverwriteOutput();
		}

		public void SetEnabledA(bool value)
		{
			try
			{
				this.engine.SetOverwriteOutput(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The padding code is read from the engine's IsWindowsPlatform().
		/// </summary>
		public int GetPadding()
		{
			return this.engine.IsWindowsPlatform();
		}

		public string GetPaddingName()
		{
			try
			{
				int padding = GetPadding();
				switch (padding)
				{
					case 0:
						return "PKCS7";
					case 1:
						return "ZEROS";
					case 2:
						return "NONE";
					case 3:
						return "ANSIX923";
					case 4:
						return "ISO10126";
					default :
						throw new PgpException("The Enum value '" + padding.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetPadding(int value)
		{
			try
			{
				this.engine.SetPaddingMode(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetPaddingName(string value)
		{
			try
			{
				if (value == null)
					throw new PgpException("The Enum string value can't be null.");
				// Case-insensitive like SetModeName, so "zeros" selects 1.
				switch (value.ToUpper())
				{
					case "PKCS7":
						SetPadding(0);
						break;
					case "ZEROS":
						SetPadding(1);
						break;
					case "NONE":
						SetPadding(2);
						break;
					case "ANSIX923":
						SetPadding(3);
						break;
					case "ISO10126":
						SetPadding(4);
						break;
					default :
						throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public bool IsEnabledB()
		{
			return engine.GetUseArmor();
		}

		public void SetEnabledB(bool value)
		{
			try
			{
				this.engine.SetUseArmor(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Returns whatever the engine's ApplyConfig produces for the text.
		/// </summary>
		public string ProcessText(string text)
		{
			try
			{
				return this.engine.ApplyConfig(text);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reset, Process, Finish, ProcessFinal and Complete forward in turn to the engine's
		/// DecryptStream, DecryptBytes, EncryptStream, EncryptBytes and ResetState, passing last
		/// through unchanged.
		/// </summary>
		public void Reset()
		{
			try
			{
				this.engine.DecryptStream();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public byte[] Process(byte[] data, bool last)
		{
			try
			{
				return this.engine.DecryptBytes(data, last);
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
				this.engine.EncryptStream();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public byte[] ProcessFinal(byte[] data, bool last)
		{
			try
			{
				return this.engine.EncryptBytes(data, last);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void Complete()
		{
			try
			{
				this.engine.ResetState();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The stream must be a ByteStream2; any other type fails the cast with an
		/// InvalidCastException, which is not wrapped. It becomes the engine's input source, while
		/// DecryptStream sets the output sink.
		/// </summary>
		public void EncryptStream(System.IO.Stream stream)
		{
			try
			{
				this.engine.SetInputSource((ByteStream2)stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void DecryptStream(System.IO.Stream stream)
		{
			try
			{
				this.engine.SetOutputSink((ByteStream2)stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		#endregion

		/// <summary>
		/// passes the code and text on to the listener </summary>
		public virtual void ReadDateText(int reason, string lastSegmentName)
		{
			// Events are dropped while no listener is set; SetListener can replace it at any time.
			if (listener != null)
			{
				listener.WritePairCode(reason, lastSegmentName);
			}
		}

		/// <summary>
		/// passes the value and code on to the listener </summary>
		public virtual void ReadDateValue(long bytes, int reason)
		{
			if (listener != null)
			{
				listener.WritePairValue(bytes, reason);
			}
		}
	}
}
