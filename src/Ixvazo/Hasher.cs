/*
 * Wraps a HashCalculator instance behind a get/set style API and relays its IPositionReader
 * callbacks to an optional IOffsetWriter2 listener. Algorithms are held as integer codes 0..22,
 * and GetAlgorithm and SetAlgorithm translate them to and from upper-case names. Key material and
 * data each have three entry points: raw bytes, a byte range, or text encoded with m_impl's
 * encoding name. Each group funnels into one HashCalculator setter: SetHashValue for the key and
 * SetKey for the data. Setters and actions rethrow PgpException as CryptoException, while plain
 * getters pass exceptions through.
 */
using System;
using System.IO;

namespace Ixvazo
{
	/// <summary>
	/// This is a wrapper class for the implementation class <see cref="HashCalculator"/>.
	/// </summary>
	internal class Hasher : IPositionReader, IDisposable
	{
		#region Inner Types
		/// <summary>
		/// THE ALGORITHM.
		/// </summary>
		public const int Sha1 = 0;

		/// <summary>
		/// Each name in the switches is the constant name upper-cased. The SHA3_ and SHA512_
		/// variants keep their underscore, for example Sha3_224 becomes "SHA3_224".
		/// </summary>
		public const int Sha224 = 1;

		public const int Sha256 = 2;

		public const int Sha384 = 3;

		public const int Sha512 = 4;

		public const int Md2 = 5;

		public const int Md4 = 6;

		public const int Md5 = 7;

		public const int Ripemd160 = 8;

		public const int Md5Sha1 = 9;

		public const int HmacMd5 = 10;

		public const int HmacSha1 = 11;

		public const int HmacSha224 = 12;

		public const int HmacSha256 = 13;

		public const int HmacSha384 = 14;

		public const int HmacSha512 = 15;

		public const int HmacRipemd160 = 16;

		public const int Sha3_224 = 17;

		public const int Sha3_256 = 18;

		public const int Sha3_384 = 19;

		public const int Sha3_512 = 20;

		public const int Sha512_224 = 21;

		public const int Sha512_256 = 22;

		#endregion Inner Types

		/// <summary>
		/// Backing object for every accessor. It is set in the constructor and cleared by Dispose,
		/// after which accessor calls throw NullReferenceException.
		/// </summary>
		private HashCalculator m_impl;
		/// <summary>
		/// Receives forwarded IPositionReader events. When it is null, events are dropped. It can
		/// be replaced at any time through SetListener.
		/// </summary>
		private IOffsetWriter2 m_internalListener;

		#region Construction

		/// <summary>
		/// Default construction.
		/// </summary>
		public Hasher() : this((IOffsetWriter2) null)
		{
		}

		/// <summary>
		/// Construction with listener.
		/// </summary>
		/// <param name="listener">listener An instance of a class implementing the <see cref="IOffsetWriter2"/> interface. </param>
        public Hasher(IOffsetWriter2 listener) : this(listener, (object) null)
		{
		}

		/// <summary>
		/// Construction with listener.
		/// </summary>
		/// <param name="listener">listener An instance of a class implementing the <see cref="IOffsetWriter2"/> interface. </param>
		/// <param name="userDefined">userDefined An optional user-defined parameter which is passed back to the listener. </param>
		public Hasher(IOffsetWriter2 listener, object userDefined)
		{
			// Stored outside the try block, so the listener is kept even if building m_impl fails.
			m_internalListener = listener;
			try
			{
				// This wrapper is the first argument and also the user-defined value when none is
				// given, so the second argument is never null.
				m_impl = new HashCalculator(this, userDefined == null ? this : userDefined);
				// Code 2 is Sha256 in the constants above.
				m_impl.SetHashId(2); // AlgorithmType
				// True is the value IsUppercase reads back through GetRawOutput.
				m_impl.SetRawOutput(true);
				// Sets empty key text, key bytes and data. SetHashValue is the key setter and
				// SetKey the data setter, matching SetKey and AppendData on this class. A
				// PgpException from any step is discarded below, so the steps after it are
				// skipped.
				m_impl.SetFilePath("");
				m_impl.SetHashValue(new byte[0]);
				m_impl.SetKey(new byte[0]);
			}
			catch (PgpException)
			{
			}
		}

		#endregion Construction


		#region Implementation of IDisposable

		/// <summary>
		/// Release all resources (e.g. memory) associated with this instance.
		/// </summary>
		/// <remarks>
		/// This method should be called after an instance of this class is no longer needed.
		/// </remarks>
		public void Dispose()
		{
            if (m_impl != null)
            { 
				// Clearing the field afterwards turns a second Dispose call into a no-op.
				m_impl.Dispose();
				m_impl = null;
            }
		}
		#endregion Implementation of IDisposable

		#region Methods
		/// <summary>
		///     Set a new listener for processing events.
		/// </summary>
		/// <param name="listener">An instance of a class implementing the <see cref="IOffsetWriter2"/> interface. </param>
		/// <remarks>
		/// Pass <see langword="null"/> to listener to turn off events.
		/// </remarks>
		public void SetListener(IOffsetWriter2 listener)
		{
			m_internalListener = listener;
		}


		public int GetAlgorithmCode()
		{
			// The code comes from m_impl.GetLastError(), while SetAlgorithmCode writes through
			// SetHashId.
			return m_impl.GetLastError();
		}

		public string GetAlgorithm()
		{
			try
			{
				// Example: code 13 returns "HMACSHA256". Code 23 or any negative value throws
				// PgpException, which is rewrapped below as CryptoException.
				int value = GetAlgorithmCode();
				switch(value)
				{
					case Sha1:
						return "SHA1";
					case Sha224:
						return "SHA224";
					case Sha256:
						return "SHA256";
					case Sha384:
						return "SHA384";
					case Sha512:
						return "SHA512";
					case Md2:
						return "MD2";
					case Md4:
						return "MD4";
					case Md5:
						return "MD5";
					case Ripemd160:
						return "RIPEMD160";
					case Md5Sha1:
						return "MD5SHA1";
					case HmacMd5:
						return "HMACMD5";
					case HmacSha1:
						return "HMACSHA1";
					case HmacSha224:
						return "HMACSHA224";
					case HmacSha256:
						return "HMACSHA256";
					case HmacSha384:
						return "HMACSHA384";
					case HmacSha512:
						return "HMACSHA512";
					case HmacRipemd160:
						return "HMACRIPEMD160";
					case Sha3_224:
						return "SHA3_224";
					case Sha3_256:
						return "SHA3_256";
					case Sha3_384:
						return "SHA3_384";
					case Sha3_512:
						return "SHA3_512";
					case Sha512_224:
						return "SHA512_224";
					case Sha512_256:
						return "SHA512_256";
					default:
						throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}	
		}

		public void SetAlgorithmCode(int value)
		{
			try
			{
				m_impl.SetHashId(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetAlgorithm(string value)
		{
			try
			{
				// Null is rejected first because ToUpper would otherwise throw
				// NullReferenceException, which the PgpException handler does not wrap.
				if(value == null)
				{
					throw new PgpException ("The Enum string value can't be null.");
				}

				// Case-insensitive, so "sha3_256" selects code 18. A name without the underscore,
				// such as "SHA3256", reaches the default branch and is rejected.
				switch(value.ToUpper())
				{
					case "SHA1":
						this.SetAlgorithmCode(Sha1);
						break;
					case "SHA224":
						this.SetAlgorithmCode(Sha224);
						break;
					case "SHA256":
						this.SetAlgorithmCode(Sha256);
						break;
					case "SHA384":
						this.SetAlgorithmCode(Sha384);
						break;
					case "SHA512":
						this.SetAlgorithmCode(Sha512);
						break;
					case "MD2":
						this.SetAlgorithmCode(Md2);
						break;
					case "MD4":
						this.SetAlgorithmCode(Md4);
						break;
					case "MD5":
						this.SetAlgorithmCode(Md5);
						break;
					case "RIPEMD160":
						this.SetAlgorithmCode(Ripemd160);
						break;
					case "MD5SHA1":
						this.SetAlgorithmCode(Md5Sha1);
						break;
					case "HMACMD5":
						this.SetAlgorithmCode(HmacMd5);
						break;
					case "HMACSHA1":
						this.SetAlgorithmCode(HmacSha1);
						break;
					case "HMACSHA224":
						this.SetAlgorithmCode(HmacSha224);
						break;
					case "HMACSHA256":
						this.SetAlgorithmCode(HmacSha256);
						break;
					case "HMACSHA384":
						this.SetAlgorithmCode(HmacSha384);
						break;
					case "HMACSHA512":
						this.SetAlgorithmCode(HmacSha512);
						break;
					case "HMACRIPEMD160":
						this.SetAlgorithmCode(HmacRipemd160);
						break;
					case "SHA3_224":
						this.SetAlgorithmCode(Sha3_224);
						break;
					case "SHA3_256":
						this.SetAlgorithmCode(Sha3_256);
						break;
					case "SHA3_384":
						this.SetAlgorithmCode(Sha3_384);
						break;
					case "SHA3_512":
						this.SetAlgorithmCode(Sha3_512);
						break;
					case "SHA512_224":
						this.SetAlgorithmCode(Sha512_224);
						break;
					case "SHA512_256":
						this.SetAlgorithmCode(Sha512_256);
						break;
					default:
						throw new PgpException ("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		public bool IsUppercase()
		{
			// The flag is read through GetRawOutput and written by SetUppercase through
			// SetRawOutput.
			return m_impl.GetRawOutput();
		}

		public void SetUppercase(bool value)
		{
			try
			{
				m_impl.SetRawOutput(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public byte[] GetHash()
		{
			// Result bytes come from m_impl.GetFinalResult().
			return m_impl.GetFinalResult();
		}

		public string GetKeyText()
		{
			return m_impl.GetFilePath();
		}

		public void SetKeyText(string value)
		{
			try
			{
				m_impl.SetFilePath(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public byte[] GetKey()
		{
			// Key bytes are read through GetSyncLock. They are written through SetHashValue by
			// SetKey and its range and text variants.
			return m_impl.GetSyncLock();
		}

		public void SetKey(byte[] value)
		{
			try
			{
				m_impl.SetHashValue(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetKeyRange(byte[] aBytes, int nOffset, int nByteCount)
		{
			try
			{
				// Only the range chosen by nOffset and nByteCount, taken through
				// StringHelper.CopyRange, reaches SetHashValue.
				byte[] bytes = StringHelper.CopyRange(aBytes, nOffset, nByteCount);
				m_impl.SetHashValue(bytes);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetKeyFromText(string value)
		{
			try
			{
				// Key text is encoded with the encoding name m_impl currently reports, so the same
				// string can yield different key bytes under another encoding.
				m_impl.SetHashValue(TextEncoder.GetBytes(value, m_impl.GetEncodingName()));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public byte[] GetData()
		{
			return m_impl.IsLegacyPlatformSecurity();
		}

		public void AppendData(byte[] value)
		{
			try
			{
				// AppendData and its range and text variants all pass bytes to m_impl.SetKey,
				// while key material goes through SetHashValue instead.
				m_impl.SetKey(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void AppendDataRange(byte[] aBytes, int nOffset, int nByteCount)
		{
			try
			{
				byte[] bytes = StringHelper.CopyRange(aBytes, nOffset, nByteCount);
				m_impl.SetKey(bytes);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void AppendText(string value)
		{
			try
			{
				// Encodes with m_impl's current encoding name, as SetKeyFromText does.
				m_impl.SetKey(TextEncoder.GetBytes(value, m_impl.GetEncodingName()));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void CompleteHash()
		{
			try
			{
				// CompleteHash triggers m_impl.ProcessInput.
				m_impl.ProcessInput();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string HashText(string xml)
		{
			try
			{
				return m_impl.ApplyConfig(xml);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public byte[] ComputeHash(byte[] baData, bool bFinal)
		{
			try
			{
				// Passes baData and the bFinal flag to TransformData and returns its output as is.
				return m_impl.TransformData(baData, bFinal);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void Reset()
		{
			try
			{
				// Reset maps to m_impl.ResetHash.
				m_impl.ResetHash();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		public void AppendStream(Stream stream)
		{
			try
			{
				// The stream is cast to ByteStream2. Any other type raises InvalidCastException,
				// which escapes unwrapped, while null is passed on.
				m_impl.SetInputSource((ByteStream2) stream);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		#endregion Methods
		#region IPositionReader Members

		/// <summary>
		/// ReadPositionText forwards to OnHashText and ReadPositionValue forwards to OnHashLength,
		/// unchanged and only while a listener is set. Both are virtual, so a subclass can
		/// intercept them.
		/// </summary>
		public virtual void ReadPositionText(int nCodeType, string i_zCodeValue)
		{
			if (m_internalListener != null)
			{
				m_internalListener.OnHashText(nCodeType, i_zCodeValue);
			}
		}

		public virtual void ReadPositionValue(long nElapsedTime, int nOption)
		{
			if (m_internalListener != null)
			{
				m_internalListener.OnHashLength(nElapsedTime, nOption);
			}
		}

		#endregion IPositionReader Members
	}
}
