/*
 * Wraps one FeedbackCipher and exposes its settings and operations as get and set methods, adding
 * upper-case names for the integer codes of algorithm, mode and padding. Each setter and operation
 * forwards a single call to the cipher and rewraps a PgpException as a CryptoException, while
 * plain getters forward without a try block. The constructor builds the cipher and applies
 * defaults, and Dispose releases it. Callbacks arriving through IDateReader are relayed to an
 * optional CipherEventSink that SetListener can replace at any time.
 */
using System;
using System.IO;

namespace Ixvazo
{
	internal class CipherSettings : CipherBase2, IDateReader, System.IDisposable
	{
		public const int AlgorithmXxtea = 0;
		public const int AlgorithmXtea = 1;
		public const int AlgorithmTea = 2;


		/// <summary>
		/// Mode codes skip 6, so GetModeName throws for a stored 6 and SetModeName never produces
		/// it; 8CFB is 7.
		/// </summary>
		public const int ModeCbc = 0;
		public const int ModeEcb = 1;
		public const int ModeOfb = 2;
		public const int ModeCfb = 3;
		public const int ModeCts = 4;
		public const int Mode8Ofb = 5;
		public const int Mode8Cfb = 7;


		/// <summary>
		/// Padding codes 0 to 4, matched by name in GetPaddingName and SetPaddingName.
		/// </summary>
		public const int PaddingPkcs7 = 0;
		public const int PaddingZeros = 1;
		public const int PaddingNone = 2;
		public const int PaddingAnsiX923 = 3;
		public const int PaddingIso10126 = 4;

		/// <summary>
		/// Every accessor dereferences this field, so it must be non-null. It is null after
		/// Dispose, or if the FeedbackCipher constructor threw, and any call then fails with a
		/// NullReferenceException.
		/// </summary>
		private FeedbackCipher cipher;

		/// <summary>
		/// May be null; each relay method checks it and drops the event when it is.
		/// </summary>
		private CipherEventSink listener;
		#region Constructors

		public CipherSettings()
			: this((CipherEventSink)null, (object)null)
		{
		}

		public CipherSettings(CipherEventSink clb)
			: this(clb, (object)null)
		{
		}


		/// <summary>
		/// A null objParent makes this instance its own parent in the FeedbackCipher constructor;
		/// the cipher also receives this instance as its first argument, so it holds a reference
		/// back to this wrapper.
		/// </summary>
		public CipherSettings(CipherEventSink clb, object objParent)
		{
			listener = clb;

			// A PgpException from any default below is swallowed, so construction still succeeds,
			// but the defaults after the failing call are not applied.
			try
			{
				cipher = new FeedbackCipher(this, (objParent == null)? (object)this : objParent);

				// Through the routes SetAlgorithm and SetMode use, these two calls select
				// algorithm 0 (XXTEA) and mode 0 (CBC); the cast call further down is the route
				// SetPadding uses and selects padding 0 (PKCS7). The remaining calls start the
				// file names, salt, IV, key and password empty.
				cipher.SetPaddingMode(0);
				cipher.SetCipherMode(0);
				cipher.SetInputFileName("");
				cipher.SetSalt(new byte[0]);
				cipher.SetIv(new byte[0]);
				cipher.SetKey(new byte[0]);
				cipher.SetKeyPasswordString("");
				cipher.SetOutputFileName("");
				cipher.SetOverwriteOutput(false);
				((CipherProcessor)cipher).SetPaddingMode(0);
				cipher.SetUseArmor(false);
			}
			catch (PgpException)
			{
			}
		}

		#endregion // Constructors

		#region IDisposable implementation

		public void Dispose()
		{
			// Clearing the field after disposing makes a repeated Dispose do nothing.
			if (cipher != null)
			{
				cipher.Dispose();
				cipher = null;
			}
		}

		#endregion //IDisposable implementation

		#region Client callbacks

		/// <summary>
		/// Passing null silences events from then on.
		/// </summary>
		public void SetListener(CipherEventSink clb)
		{
			listener = clb;
		}

		#endregion // Client callbacks

		#region Propeties

		/// <summary>
		/// The code comes from the cipher's IsPlatformSecurityEnabled with no range check;
		/// GetAlgorithmName does the checking.
		/// </summary>
		public int GetAlgorithm()
		{
			return cipher.IsPlatformSecurityEnabled();
		}


		/// <summary>
		/// Maps 0, 1 and 2 to XXTEA, XTEA and TEA. Any other code raises a PgpException that the
		/// catch turns into a CryptoException, so a stored 3 yields an exception rather than a
		/// name.
		/// </summary>
		public string GetAlgorithmName()
		{
			try
			{
				int _val = GetAlgorithm();
				switch (_val)
				{
					case 0: 
					return "XXTEA";
					case 1: 
					return "XTEA";
					case 2: 
					return "TEA";
					default:
						throw new PgpException("The Enum value '" + _val.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		/// <summary>
		/// No range check here; the cipher's SetPaddingMode receives the raw code and any
		/// PgpException it throws is rewrapped.
		/// </summary>
		public void SetAlgorithm(int intValue)
		{
			try
			{
				cipher.SetPaddingMode(intValue);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		/// <summary>
		/// ToUpper makes the match case-insensitive, so "xtea" selects 1. A null and an unknown
		/// name both end as a CryptoException.
		/// </summary>
		public void SetAlgorithmName(string strValue)
		{
			try
			{
				if (strValue == null)
					throw new PgpException("The Enum string value can't be null.");

				switch (strValue.ToUpper())
				{
					case "XXTEA":
						SetAlgorithm(0);
						break;
					case "XTEA":
						SetAlgorithm(1);
						break;
					case "TEA":
						SetAlgorithm(2);
						break;
					default:
						throw new PgpException("The Enum string value '" + strValue + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The mode code is read through the cipher's IsReady and returned unchecked.
		/// </summary>
		public int GetMode()
		{
			return cipher.IsReady();
		}


		/// <summary>
		/// For a stored 5 this returns "8OFB"; 6 has no case and ends as a CryptoException.
		/// </summary>
		public string GetModeName()
		{
			try
			{
				int _val = GetMode();
				switch (_val)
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
					case 7: 
					return "8CFB";
					default:
						throw new PgpException("The Enum value '" + _val.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		/// <summary>
		/// Forwards to SetCipherMode, the same call the constructor uses to select CBC.
		/// </summary>
		public void SetMode(int intValue)
		{
			try
			{
				cipher.SetCipherMode(intValue);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		/// <summary>
		/// "8cfb" upper-cases to "8CFB" and selects 7; ToUpper leaves digits alone, so the leading
		/// 8 must be present.
		/// </summary>
		public void SetModeName(string strValue)
		{
			try
			{
				if (strValue == null)
					throw new PgpException("The Enum string value can't be null.");

				switch (strValue.ToUpper())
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
					case "8CFB":
						SetMode(7);
						break;
					default:
						throw new PgpException("The Enum string value '" + strValue + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The key string is stored as the cipher's input file name, which SetKey writes and the
		/// constructor starts empty.
		/// </summary>
		public string GetKey()
		{
			return cipher.GetInputFileName();
		}


		public void SetKey(string newName)
		{
			try
			{
				cipher.SetInputFileName(newName);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Key bytes live in the cipher's salt property, which SetKeyBytes, SetKeyBytesRange and
		/// SetKeyText all write.
		/// </summary>
		public byte[] GetKeyBytes()
		{
			return cipher.GetSalt();
		}


		public void SetKeyBytes(byte[] data)
		{
			try
			{
				cipher.SetSalt(data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		/// <summary>
		/// Hands SetSalt the result of StringHelper.CopyRange over data, offset and size instead of
		/// the whole array.
		/// </summary>
		public void SetKeyBytesRange(byte[] data, int offset, int size)
		{
			try
			{
				cipher.SetSalt(StringHelper.CopyRange(data, offset, size));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		/// <summary>
		/// The text becomes bytes using the encoding named by the cipher's GetEncodingName at call
		/// time, so changing that encoding first changes the stored bytes.
		/// </summary>
		public void SetKeyText(string strText)
		{
			try
			{
				cipher.SetSalt(TextEncoder.GetBytes(strText, cipher.GetEncodingName()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The IV is read and written through the cipher's IV property. As for the key, the Bytes,
		/// Range and Text setters differ only in how the array is produced.
		/// </summary>
		public byte[] GetIvBytes()
		{
			return cipher.GetIv();
		}


		public void SetIvBytes(byte[] data)
		{
			try
			{
				cipher.SetIv(data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		public void SetIvBytesRange(byte[] data, int offset, int size)
		{
			try
			{
				cipher.SetIv(StringHelper.CopyRange(data, offset, size));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		public void SetIvText(string strText)
		{
			try
			{
				cipher.SetIv(TextEncoder.GetBytes(strText, cipher.GetEncodingName()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Salt bytes are written through the cipher's SetKey and read back through its
		/// GetLastError.
		/// </summary>
		public byte[] GetSaltBytes()
		{
			return cipher.GetLastError();
		}


		public void SetSaltBytes(byte[] data)
		{
			try
			{
				cipher.SetKey(data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		public void SetSaltBytesRange(byte[] data, int offset, int size)
		{
			try
			{
				cipher.SetKey(StringHelper.CopyRange(data, offset, size));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		public void SetSaltText(string strText)
		{
			try
			{
				cipher.SetKey(TextEncoder.GetBytes(strText, cipher.GetEncodingName()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The label is the cipher's key password string, empty after construction.
		/// </summary>
		public string GetLabel()
		{
			return cipher.GetKeyPasswordString();
		}


		public void SetLabel(string newName)
		{
			try
			{
				cipher.SetKeyPasswordString(newName);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The name is the cipher's output file name, empty after construction.
		/// </summary>
		public string GetName()
		{
			return cipher.GetOutputFileName();
		}


		public void SetName(string newType)
		{
			try
			{
				cipher.SetOutputFileName(newType);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the cipher's output as GetCipherOutput reports it; there is no setter.
		/// </summary>
		public byte[] GetData()
		{
			return cipher.GetCipherOutput();
		}

		/// <summary>
		/// The flag is the cipher's overwrite-output setting, false after construction.
		/// </summary>
		public bool IsFlagOn()
		{
			return cipher.GetOverwriteOutput();
		}


		public void SetFlagOn(bool newValue)
		{
			try
			{
				cipher.SetOverwriteOutput(newValue);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The padding code comes from IsWindowsPlatform unchecked; GetPaddingName maps it, so 3
		/// gives "ANSIX923".
		/// </summary>
		public int GetPadding()
		{
			return cipher.IsWindowsPlatform();
		}


		public string GetPaddingName()
		{
			try
			{
				int _val = this.GetPadding();
				switch (_val)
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
					default:
						throw new PgpException("The Enum value '" + _val.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		/// <summary>
		/// The cast makes the compiler resolve SetPaddingMode against CipherProcessor rather than
		/// FeedbackCipher. This is the same route the constructor uses for the default PKCS7, while
		/// SetAlgorithm calls the member without a cast.
		/// </summary>
		public void SetPadding(int intValue)
		{
			try
			{
				((CipherProcessor)cipher).SetPaddingMode(intValue);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		/// <summary>
		/// "zeros" upper-cases to "ZEROS" and selects 1; a null or unlisted name ends as a
		/// CryptoException.
		/// </summary>
		public void SetPaddingName(string strValue)
		{
			try
			{
				if (strValue == null)
					throw new PgpException("The Enum string value can't be null.");

				switch (strValue.ToUpper())
				{
					case "PKCS7":
						this.SetPadding(0);
						break;
					case "ZEROS":
						this.SetPadding(1);
						break;
					case "NONE":
						this.SetPadding(2);
						break;
					case "ANSIX923":
						this.SetPadding(3);
						break;
					case "ISO10126":
						this.SetPadding(4);
						break;
					default:
						throw new PgpException("The Enum string value '" + strValue + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Enabled is the cipher's armor setting, off after construction.
		/// </summary>
		public bool IsEnabled()
		{
			return cipher.GetUseArmor();
		}


		public void SetEnabled(bool newValue)
		{
			try
			{
				cipher.SetUseArmor(newValue);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		#endregion // Propeties

		#region Methods
		public string ProcessText(string strText)
		{
			try
			{
				return cipher.ApplyConfig(strText);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		/// <summary>
		/// Begin, Encrypt, Complete and Decrypt forward to DecryptStream, DecryptBytes,
		/// EncryptStream and EncryptBytes respectively.
		/// </summary>
		public void Begin()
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


		/// <summary>
		/// Both arguments pass through unchanged, and the cipher's returned array is handed back as
		/// is.
		/// </summary>
		public byte[] Encrypt(byte[] data, bool last)
		{
			try
			{
				return cipher.DecryptBytes(data, last);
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
				cipher.EncryptStream();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		public byte[] Decrypt(byte[] data, bool last)
		{
			try
			{
				return cipher.EncryptBytes(data, last);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		public void ClearState()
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
		/// The Stream is cast to ByteStream2 before SetInputSource. Only a PgpException is
		/// rewrapped, so any other exception, including one from the cast, reaches the caller
		/// unchanged.
		/// </summary>
		public void EncryptToStream(System.IO.Stream inputstream)
		{
			try
			{
				cipher.SetInputSource((ByteStream2)inputstream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		/// <summary>
		/// Casts as in EncryptToStream, but hands the stream to SetOutputSink.
		/// </summary>
		public void DecryptFromStream(System.IO.Stream outputstream)
		{
			try
			{
				cipher.SetOutputSink((ByteStream2)outputstream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		#endregion // Methods

		#region Messages

		#region MessageHandler methods
		/// <summary>
		/// Relays the code and text to OnCodeText when a listener is set; with no listener the
		/// event is dropped.
		/// </summary>
		public virtual void ReadDateText(int nErrorCode, string strHText)
		{
			if (listener != null)
				listener.OnCodeText(nErrorCode, strHText);
		}


		#endregion //MessageHandler methods

		#region NotifyHandler methods
		/// <summary>
		/// Relays both counts to OnCountValue in the same order.
		/// </summary>
		public virtual void ReadDateValue(long nBytes, int nTotalBytes)
		{
			if (listener != null)
				listener.OnCountValue(nBytes, nTotalBytes);
		}


		#endregion // NotifyHandler methods

		#endregion // Messages
	}

} // end namespace
