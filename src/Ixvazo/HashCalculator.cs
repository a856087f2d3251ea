using System.IO;

namespace Ixvazo
{
	/// <summary>
	/// Computes a hash or HMAC (ids 0 to 22, see Hasher) of bytes, a file or a caller stream, or
	/// incrementally through TransformData. With raw output off the result is the digest bytes;
	/// with it on (the default) the result is the digest in lowercase hex.
	/// </summary>
	internal sealed class HashCalculator : SecurityProvider
	{
		private static readonly string[] AlgorithmNames = {
			"SHA1", "SHA224", "SHA256", "SHA384", "SHA512", "MD2", "MD4", "MD5", "RIPEMD160", "MD5SHA1",
			"HMACMD5", "HMACSHA1", "HMACSHA224", "HMACSHA256", "HMACSHA384", "HMACSHA512", "HMACRIPEMD160",
			"SHA3_224", "SHA3_256", "SHA3_384", "SHA3_512", "SHA512/224", "SHA512/256"
		};

		private IPositionReader listener;
		private int hashId;
		private bool rawOutput;
		private bool usePlatformHash;
		private bool closeInputStreamAfterProcessing;
		private ByteStream2 dataSource;
		private TextBuffer inputFile = new TextBuffer();
		private ByteBuffer3 inputBytes = new ByteBuffer3();
		private ByteBuffer3 key = new ByteBuffer3();
		private TextBuffer result = new TextBuffer();
		private System.Security.Cryptography.HashAlgorithm running;
		private long totalBytes;
		private long processedBytes;

		public HashCalculator(object listener, object owner) : base(owner)
		{
			this.listener = listener as IPositionReader;
			ResetHash();
		}

		public int GetLastError()
		{
			return hashId;
		}

		public void SetHashId(int id)
		{
			hashId = id;
			running = null;
		}

		public bool GetRawOutput()
		{
			return rawOutput;
		}

		public void SetRawOutput(bool value)
		{
			rawOutput = value;
		}

		public void SetUsePlatformHash(bool value)
		{
			usePlatformHash = value;
		}

		public string GetFilePath()
		{
			return inputFile.GetText();
		}

		public void SetFilePath(string path)
		{
			inputFile.SetText(path);
		}

		public new byte[] GetSyncLock()
		{
			return inputBytes.GetBytes();
		}

		/// <summary>Sets the input bytes to hash.</summary>
		public void SetHashValue(byte[] data)
		{
			inputBytes.SetData(data);
		}

		public new byte[] IsLegacyPlatformSecurity()
		{
			return key.GetBytes();
		}

		/// <summary>Sets the HMAC key (ignored by the plain hashes).</summary>
		public void SetKey(byte[] value)
		{
			key.SetData(value);
		}

		public void SetInputSource(ByteStream2 source)
		{
			dataSource = source;
		}

		public byte[] GetFinalResult()
		{
			return result.GetBytes();
		}

		public void ResetHash()
		{
			hashId = 2;
			rawOutput = true;
			closeInputStreamAfterProcessing = true;
			dataSource = null;
			inputFile.Clear();
			inputBytes.Clear();
			key.Clear();
			result.Clear();
			running = null;
		}

		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			if (property.IsNamed("CloseInputStreamAfterProcessing"))
			{
				if (property.IsValueless())
				{
					return closeInputStreamAfterProcessing.ToString();
				}
				closeInputStreamAfterProcessing = property.GetBooleanValue();
				return "";
			}
			return base.ApplyConfigProperty(property);
		}

		/// <summary>
		/// Hashes the caller stream if set, else the file if set, else the input bytes.
		/// </summary>
		public void ProcessInput()
		{
			System.Security.Cryptography.HashAlgorithm algorithm = CreateAlgorithm();
			bool closeSource = dataSource == null || closeInputStreamAfterProcessing;
			ByteStream2 source = dataSource;
			byte[] buf = new byte[FlagMedium];
			int bytesRead;
			try
			{
				if (source == null)
				{
					source = inputFile.GetLength() > 0 ? new FileInputStream(inputFile.GetText()) : new ByteArrayDataSource(inputBytes.GetBytes());
				}
				try
				{
					totalBytes = source.op();
				}
				catch (System.Exception)
				{
					totalBytes = -1L;
				}
				processedBytes = 0L;
				while ((bytesRead = source.qk(buf)) > 0)
				{
					algorithm.TransformBlock(buf, 0, bytesRead, null, 0);
					ReportBytes(bytesRead);
				}
				algorithm.TransformFinalBlock(EmptyBytes, 0, 0);
				SetResult(algorithm.Hash);
			}
			catch (IOException ex)
			{
				throw new PgpException(104, "An I/O exception has occurred: " + PgpException.GetMessage(ex));
			}
			catch (CryptoException2 e)
			{
				throw new PgpException(106, PgpException.GetMessage(e));
			}
			finally
			{
				if (closeSource && source != null)
				{
					try
					{
						source.ou();
					}
					catch (IOException)
					{
					}
					if (source == dataSource)
					{
						dataSource = null;
					}
				}
			}
		}

		/// <summary>
		/// Adds data to a running hash; with final set the hash is finished, stored as the result
		/// and returned, and the next call starts a new hash.
		/// </summary>
		public byte[] TransformData(byte[] data, bool final)
		{
			try
			{
				if (running == null)
				{
					running = CreateAlgorithm();
				}
				if (!final)
				{
					running.TransformBlock(data, 0, data.Length, null, 0);
					return EmptyBytes;
				}
				running.TransformFinalBlock(data, 0, data.Length);
				SetResult(running.Hash);
				running = null;
				return result.GetBytes();
			}
			catch (CryptoException2 e)
			{
				throw new PgpException(106, PgpException.GetMessage(e));
			}
		}

		private System.Security.Cryptography.HashAlgorithm CreateAlgorithm()
		{
			try
			{
				if (hashId < 0 || hashId >= AlgorithmNames.Length)
				{
					throw new CryptoException2("Hash algorithm " + hashId + " is not supported.");
				}
				string name = AlgorithmNames[hashId];
				if (hashId >= 10 && hashId <= 16)
				{
					System.Security.Cryptography.KeyedHashAlgorithm hmac = CryptoUtilities.CreateKeyedHashAlgorithm(name);
					CryptoUtilities.SetHmacKey(hmac, key.GetBytes());
					return hmac;
				}
				return usePlatformHash ? CryptoUtilities.CreateHashAlgorithmOfSize(name, 3) : CryptoUtilities.CreateHashAlgorithm(name);
			}
			catch (CryptoException2 e)
			{
				throw new PgpException(106, PgpException.GetMessage(e));
			}
		}

		private void SetResult(byte[] digest)
		{
			result.SetBytes(rawOutput ? StringHelper.EncodeByCode(StringHelper.CodeHex, digest, false) : digest);
		}

		private void ReportBytes(long count)
		{
			processedBytes += count;
			int percent = -1;
			if (totalBytes > 0L)
			{
				percent = (int)System.Math.Min(100L, processedBytes * 100 / totalBytes);
			}
			if (listener != null)
			{
				listener.ReadPositionValue(processedBytes, percent);
			}
		}

		public override void WriteTokenCode(int code, string text)
		{
			if (listener != null)
			{
				listener.ReadPositionText(code, text);
			}
		}
	}
}
