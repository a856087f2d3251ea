/*
 * Wraps a FileCompressor instance behind a get/set style API and relays its callbacks to an
 * optional ISegmentWriter listener. Each accessor forwards to one m_impl method, and the mode
 * accessors translate codes to and from upper-case names. Setters and actions catch PgpException
 * from m_impl and rethrow it wrapped in CryptoException, while plain getters let exceptions pass
 * through unchanged. The constructor hands this wrapper to FileCompressor, and the ISpanReader
 * methods at the end forward each event to m_internalListener while it is non-null. After Dispose,
 * m_impl is null, so any later accessor call throws NullReferenceException.
 */
using System;
using System.IO;
namespace Ixvazo
{
	/// <summary>
	/// This is a wrapper class for the implementation class <see cref="FileCompressor"/>.
	/// </summary>
	internal class Compressor : ArchiveFileStream, ISpanReader, IDisposable
	{
		#region Inner Types
		#region enum CompressionScheme
		/// <summary>
		///     Compression scheme type.
		/// </summary>
		public const int Deflate = 0;
		/// <summary>
		/// Mode codes used by SetModeCode and GetMode: Deflate (0) maps to "DEFLATE" and LzCompress
		/// (1) maps to "LZCCOMPRESS".
		/// </summary>
		public const int LzCompress = 1;

		#endregion enum CompressionScheme
		#endregion Inner Types

		/// <summary>
		/// Backing object for every accessor. It is set in the constructor and cleared by Dispose.
		/// </summary>
		private FileCompressor m_impl;
		/// <summary>
		/// Receives forwarded ISpanReader events. When it is null, events are dropped. It can be
		/// replaced at any time through SetListener.
		/// </summary>
		private ISegmentWriter m_internalListener;
		
		#region Construction

		/// <summary>
		/// Default Construction
		/// </summary>
        public Compressor() : this((ISegmentWriter) null)
		{
		}

		/// <summary>
		/// Construction with listener
		/// </summary>
		/// <param name="listener">An instance of a class implementing the <see cref="ISegmentWriter"/> interface. </param>
        public Compressor(ISegmentWriter listener) : this(listener, (object) null)
		    {
		    }

		/// <summary>
		/// Construction with listener
		/// </summary>
		/// <param name="listener">An instance of a class implementing the <see cref="ISegmentWriter"/> interface. </param>
		/// <param name="userDefined">An optional user-defined parameter which is passed back to the listener. </param>
		public Compressor(ISegmentWriter listener, object userDefined)
		{
			// Stored outside the try block, so the listener is kept even if building m_impl fails.
			m_internalListener = listener;
			try
			{
				// This wrapper is passed as the first argument. It is also passed as the
				// user-defined value when none is given, so the second argument is never null.
				m_impl = new FileCompressor(this, userDefined == null ? this : userDefined);
				// Applies the defaults. The archive file is empty (GetPrefix reads it), the
				// compression level is 4 and the mode code is 0 (Deflate). Prefix path, hash
				// algorithm and thread culture are empty; SetTrailer, SetDictionaryName and
				// SetComment write these. A PgpException from any step is caught below and
				// discarded, so the later defaults are skipped. If the FileCompressor constructor
				// itself threw, m_impl stays null.
				m_impl.SetArchiveFile("");
				m_impl.SetCompressionLevel(4);
				m_impl.SetMode(0);
				m_impl.SetPrefixPath("");
				m_impl.SetHashAlgorithm("");
				m_impl.SetThreadCulture("");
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
		/// <param name="listener">An instance of a class implementing the <see cref="ISegmentWriter"/> interface. </param>
		/// <remarks>
		/// Pass <see langword="null"/> to listener to turn off events.
		/// </remarks>
		public void SetListener(ISegmentWriter listener)
		{
			m_internalListener = listener;
		}

		public string GetPrefix()
		{
			return m_impl.GetArchiveFile();
		}

		public void SetPrefix(string prefix)
		{
			try
			{
				m_impl.SetArchiveFile(prefix);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public int GetLevel()
		{
			// The level is read from m_impl.IsReady(), while SetLevel writes through
			// SetCompressionLevel.
			return m_impl.IsReady();
		}

		public void SetLevel(int level)
		{
			try
			{
				m_impl.SetCompressionLevel(level);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public int GetModeCode()
		{
			return m_impl.GetLastError();
		}

		public string GetMode()
		{
			try
			{
				// Example: after SetMode("lzccompress") the code is 1 and this returns
				// "LZCCOMPRESS". Any other code throws PgpException, which is caught below and
				// rethrown as CryptoException.
				int value = this.GetModeCode();
				switch(value)
				{
					case Deflate:
						return "DEFLATE";
					case LzCompress:
						return "LZCCOMPRESS";
					default:
						throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}	
		}

		public void SetModeCode(int modeCode)
		{
			try
			{
				m_impl.SetMode(modeCode);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		public void SetMode(string value)
		{
			try
			{
				// Null is rejected first because ToUpper would otherwise throw
				// NullReferenceException, which the PgpException handler does not wrap.
				if(value == null)
				{
					throw new PgpException ("The Enum string value can't be null.");
				}

				// Matching is case-insensitive through ToUpper, so "Deflate" and "DEFLATE" both
				// select code 0.
				switch(value.ToUpper())
				{
					case "DEFLATE":
						this.SetModeCode(Deflate);
						break;
					case "LZCCOMPRESS":
						this.SetModeCode(LzCompress);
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

		public string GetTrailer()
		{
			// The trailer is read from m_impl.GetDelay(), while SetTrailer writes through
			// SetPrefixPath.
			return m_impl.GetDelay();
		}

		public void SetTrailer(string value)
		{
			try
			{
				m_impl.SetPrefixPath(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public long GetInputSize()
		{
			return m_impl.GetArchiveSize();
		}

		public string GetDictionaryName()
		{
			return m_impl.GetSyncLock();
		}

		public void SetDictionaryName(string value)
		{
			try
			{
				m_impl.SetHashAlgorithm(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetComment()
		{
			return m_impl.GetFileName();
		}

		public void SetComment(string value)
		{
			try
			{
				m_impl.SetThreadCulture(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public long GetOutputSize()
		{
			return m_impl.IsStreamEnabled();
		}

		public byte[] GetBuffer()
		{
			return m_impl.IsLegacyPlatformSecurity();
		}

		public void SetBuffer(byte[] value)
		{
			try
			{
				m_impl.SetInputData(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetBufferRange(byte[] aBytes, int nOffset, int nByteCount)
		{
			try
			{
				// Only the range chosen by nOffset and nByteCount, taken through
				// StringHelper.CopyRange, reaches SetInputData. This is the same input path that
				// SetBuffer uses.
				byte[] bytes = StringHelper.CopyRange(aBytes, nOffset, nByteCount);
				m_impl.SetInputData(bytes);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetBufferText(string value)
		{
			try
			{
				// The text is encoded with the encoding name m_impl currently reports, so changing
				// that setting changes the bytes produced for the same string.
				m_impl.SetInputData(TextEncoder.GetBytes(value, m_impl.GetEncodingName()));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetInput(byte[] value)
		{
			try
			{
				// SetInput and its range and text variants feed m_impl.SetInputBuffer, which is a
				// separate path from the SetBuffer variants that feed SetInputData.
				m_impl.SetInputBuffer(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetInputRange(byte[] aBytes, int nOffset, int nByteCount)
		{
			try
			{
				byte[] bytes = StringHelper.CopyRange(aBytes, nOffset, nByteCount);
				m_impl.SetInputBuffer(bytes);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetInputText(string value)
		{
			try
			{
				m_impl.SetInputBuffer(TextEncoder.GetBytes(value, m_impl.GetEncodingName()));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		public bool IsFinished()
		{
			return m_impl.GetActiveThread();
		}

		public void Flush()
		{
			try
			{
				m_impl.RequestAbort();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void Finish()
		{
			try
			{
				m_impl.Append();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void Initialize()
		{
			try
			{
				// The value returned by GetAbsoluteTimeout is discarded; only its side effects and
				// any PgpException matter here.
				m_impl.GetAbsoluteTimeout();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string ProcessText(string xml)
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

		public void Complete()
		{
			try
			{
				m_impl.ExtractEntry();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void Start()
		{
			try
			{
				m_impl.OpenRecordFile();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void Suspend()
		{
			try
			{
				m_impl.Reset();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void Resume()
		{
			try
			{
				m_impl.PrepareStream();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		public void ReadFrom(Stream stream)
		{
			try
			{
				// The Stream is cast to ByteStream2. Any other stream type raises
				// InvalidCastException, which is not a PgpException and so escapes unwrapped. A
				// null stream casts to null and is passed on.
				m_impl.SetOutputStream((ByteStream2) stream);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void WriteTo(Stream stream)
		{
			try
			{
				m_impl.SetTargetStream((ByteStream2) stream);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void ConvertStream(Stream stream)
		{
			try
			{
				m_impl.SetInputStream((ByteStream2) stream);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		#endregion Methods
		#region ISpanReader Members

		/// <summary>
		/// Each ISpanReader callback forwards its arguments unchanged to one ISegmentWriter method
		/// (OnMarker, OnStatus, OnBlock, OnLines or OnChunk) and does nothing when no listener is
		/// set. Arrays such as pbRestartParser and pbAbort are references, so any values a listener
		/// writes into them are visible to the caller.
		/// </summary>
		public virtual void ReadSpanFlags(int i_nLevel, bool[] pbRestartParser)
		{
			if (m_internalListener != null)
			{
				m_internalListener.OnMarker(i_nLevel, pbRestartParser);
			}
		}

		public virtual void ReadSpanCode(int i_nParseState)
		{
			if (m_internalListener != null)
			{
				m_internalListener.OnStatus(i_nParseState);
			}
		}

		public virtual void ReadSpanEntry(string i_zName, int i_nType, int i_nValue, string i_zValue, bool[] pbAbort)
		{
			if (m_internalListener != null)
			{
				m_internalListener.OnBlock(i_zName, i_nType, i_nValue, i_zValue, pbAbort);
			}
		}

		public virtual void ReadSpanList(string[] pzPath, bool[] pbAbort)
		{
			if (m_internalListener != null)
			{
				m_internalListener.OnLines(pzPath, pbAbort);
			}
		}

		public virtual void ReadSpanBlock(byte[] pBuffer, string zKey, long offset, int nFlags)
		{
			if (m_internalListener != null)
			{
				m_internalListener.OnChunk(pBuffer, zKey, offset, nFlags);
			}
		}

		#endregion ISpanReader Members
	}
}
