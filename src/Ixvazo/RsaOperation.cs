/*
 * Performs RSA key generation, encryption and decryption, and signing and verifying of hashes
 * through one AsymmetricKeyWrapper. Keys live in three RsaKeyParameters slots, primary, recipient
 * and signer. Before each operation one slot, or its certificate when the slot is empty, is
 * imported into the wrapper. Input comes from a caller stream, a file or an in-memory buffer,
 * while a hash set directly lets Sign and Verify skip reading; each input setter clears the
 * competing sources. OpenStreams and CloseStreams wrap every pass over the data and track which
 * streams this object must close.
 */
using System;
using System.Security.Cryptography;

namespace Ixvazo
{
	internal sealed class RsaOperation : SecurityProvider
	{
		/// <summary>
		/// Rebuilt when UseFIPSCompliantAPI changes. LoadPrimaryKey and LoadRecipientOrSignerKey
		/// overwrite its key on every operation, so the RsaKeyParameters slots remain the source of
		/// keys.
		/// </summary>
		private AsymmetricKeyWrapper rsa;
		private RsaKeyParameters primaryKey = new RsaKeyParameters();
		private RsaKeyParameters recipientKey = new RsaKeyParameters();
		private RsaKeyParameters signerKey = new RsaKeyParameters();
		protected internal ByteBuffer3 ResultBuffer = new ByteBuffer3();
		private int hashAlgorithm;
		private CertificateManager2 keyCertificate;
		private CertificateManager2 signerCertificate;
		private CertificateManager2 recipientCertificate;
		private TextBuffer signature = new TextBuffer();
		private TextBuffer hashValue = new TextBuffer();
		private TextBuffer inputFile = new TextBuffer();
		private TextBuffer outputFile = new TextBuffer();
		private ByteBuffer3 dataBuffer = new ByteBuffer3();
		private TextBuffer outputData = new TextBuffer();
		private bool overwrite;
		private bool hexEncoding;
		private IOffsetReader progressListener;
		protected internal ByteStream2 InputStream;
		private ByteStream2 outputStream;
		/// <summary>
		/// totalBytes is the input length found by OpenStreams, or -1 when that length cannot be
		/// read; processedBytes grows in ReportProgress.
		/// </summary>
		private long totalBytes;
		private long processedBytes;
		private bool useOaep;
		private int keySize;
		private bool usePss;
		private bool checkDigestInfo;
		private TextBuffer oaepLabel = new TextBuffer();
		private TextBuffer mgf1HashAlgorithm = new TextBuffer();
		/// <summary>
		/// Whether the current operation must close its input and output; OpenStreams sets them and
		/// CloseStreams reads them.
		/// </summary>
		private bool closeInput;
		private bool closeOutput;
		/// <summary>
		/// Passed unchanged to SignValue and VerifyValue; it starts at -1 and changes only through
		/// the SaltLength property.
		/// </summary>
		private int saltLength;
		/// <summary>
		/// Apply only to streams the caller supplied; streams this object opens itself are always
		/// closed.
		/// </summary>
		private bool closeInputAfterProcessing;
		private bool closeOutputAfterProcessing;

		/// <summary>
		/// The wrapper must exist before ResetState runs, because ResetState calls rsa.GenerateKey.
		/// The listener is kept only when the first argument implements IOffsetReader; otherwise
		/// progress and token callbacks do nothing.
		/// </summary>
		public RsaOperation(object c, object f) : base(f)
		{
			if (c is IOffsetReader)
			{
				progressListener = (IOffsetReader)c;
			}
			keySize = 1024;
			rsa = new AsymmetricKeyWrapper(XmlSignatureHelper.LoadAsymmetricKey("rsa"), keySize);
			saltLength = -1;
			checkDigestInfo = true;
			closeInputAfterProcessing = true;
			closeOutputAfterProcessing = true;

			ResetState();

			mgf1HashAlgorithm.SetText("SHA256");
		}

		public byte[] GetSyncLock()
		{
			return hashValue.GetBytes();
		}

		/// <summary>
		/// Dropping the stream, buffer and file path makes PrepareHash use this hash as given
		/// instead of recomputing it.
		/// </summary>
		public void SetHashValue(byte[] c)
		{
			InputStream = null;
			dataBuffer.Clear();
			inputFile.Clear();
			hashValue.SetBytes(c);
		}

		public byte[] GetSignature()
		{
			return signature.GetBytes();
		}

		public void SetSignature(byte[] c)
		{
			signature.SetBytes(c);
		}

		public int GetHashAlgorithmId()
		{
			return hashAlgorithm;
		}

		public void SetHashAlgorithmId(int c)
		{
			hashAlgorithm = c;
		}

		public bool GetLastError()
		{
			return useOaep;
		}

		public void SetUseOaep(bool c)
		{
			useOaep = c;
		}

		public bool IsLegacyPlatformSecurity()
		{
			return usePss;
		}

		public void SetUsePss(bool c)
		{
			usePss = c;
		}

		public byte[] GetDataBuffer()
		{
			return dataBuffer.GetBytes();
		}

		/// <summary>
		/// With the stored hash cleared, an empty buffer leads PrepareHash to error 113 rather than
		/// to reuse of an earlier hash.
		/// </summary>
		public void SetDataBuffer(byte[] c)
		{
			hashValue.Clear();
			dataBuffer.SetData(c);
		}

		public byte[] GetResultData()
		{
			return outputData.GetBytes();
		}

		public string GetInputFile()
		{
			return inputFile.GetText();
		}

		public void SetInputFile(string c)
		{
			hashValue.Clear();
			inputFile.SetText(c);
		}

		public string GetOutputFile()
		{
			return outputFile.GetText();
		}

		public void SetOutputFile(string c)
		{
			outputFile.SetText(c);
		}

		public bool GetOverwriteOutput()
		{
			return overwrite;
		}

		public void SetOverwriteOutput(bool c)
		{
			overwrite = c;
		}

		public bool GetUseDigest()
		{
			return hexEncoding;
		}

		/// <summary>
		/// Switches hex text mode. EncryptData hex-decodes its input, DecryptData encodes its
		/// output, and PrepareHash, SignHash and VerifyHash keep the hash and signature as encoded
		/// text.
		/// </summary>
		public void BoolToBit(bool c)
		{
			hexEncoding = c;
		}

		public string GetMgf1HashAlgorithm()
		{
			return mgf1HashAlgorithm.GetText();
		}

		public void SetMgf1HashAlgorithm(string c)
		{
			mgf1HashAlgorithm.SetText(c);
		}

		public string GetOaepLabel()
		{
			return oaepLabel.GetText();
		}

		public void SetOaepLabel(string c)
		{
			oaepLabel.SetText(c);
		}

		public void SetKeyCertificate(CertificateManager2 c)
		{
			keyCertificate = c;
		}

		public CertificateManager2 GetKeyCertificate()
		{
			return keyCertificate;
		}

		public void SetSignerCertificate(CertificateManager2 c)
		{
			signerCertificate = c;
		}

		public CertificateManager2 GetSignerCertificate()
		{
			return signerCertificate;
		}

		public void SetRecipientCertificate(CertificateManager2 c)
		{
			recipientCertificate = c;
		}

		public CertificateManager2 GetRecipientCertificate()
		{
			return recipientCertificate;
		}

		public RsaKeyParameters GetPrimaryKey()
		{
			return primaryKey;
		}

		public void SetPrimaryKey(RsaKeyParameters c)
		{
			primaryKey = c;
		}

		public RsaKeyParameters GetSignerKey()
		{
			return signerKey;
		}

		public void SetSignerKey(RsaKeyParameters c)
		{
			signerKey = c;
		}

		public RsaKeyParameters GetRecipientKey()
		{
			return recipientKey;
		}

		public void SetRecipientKey(RsaKeyParameters c)
		{
			recipientKey = c;
		}

		/// <summary>
		/// A property with no value is a query and returns the current setting as text, so bool
		/// fields give "True" or "False". With a value it updates the setting and returns empty
		/// text. Names not matched here go to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty c)
		{
			if (c.IsNamed("UseOAEP"))
			{
				if (c.IsValueless())
				{
					var res = useOaep + "";
					return res ?? "";
				}
				useOaep = c.GetBooleanValue();
			}
			else if (c.IsNamed("UsePSS"))
			{
				if (c.IsValueless())
				{
					var res2 = usePss + "";
					return res2 ?? "";
				}
				usePss = c.GetBooleanValue();
			}
			else if (c.IsNamed("SaltLength"))
			{
				if (c.IsValueless())
				{
					var res3 = saltLength + "";
					return res3 ?? "";
				}
				saltLength = c.GetIntValue();
			}
			else if (c.IsNamed("KeySize"))
			{
				if (c.IsValueless())
				{
					var res4 = keySize + "";
					return res4 ?? "";
				}
				keySize = c.GetIntValue();
			}
			else
			{
				// ExchangeAlgorithm and SignatureAlgorithm only answer queries with fixed text;
				// given a value they fall through to the base class.
				if (c.IsNamed("ExchangeAlgorithm") && c.IsValueless())
				{
					return "RSA-PKCS1-KeyEx";
				}
				if (c.IsNamed("SignatureAlgorithm") && c.IsValueless())
				{
					return "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
				}
				if (c.IsNamed("CloseInputStreamAfterProcessing"))
				{
					if (c.IsValueless())
					{
						var res5 = closeInputAfterProcessing + "";
						return res5 ?? "";
					}
					closeInputAfterProcessing = c.GetBooleanValue();
				}
				else if (c.IsNamed("CloseOutputStreamAfterProcessing"))
				{
					if (c.IsValueless())
					{
						var res6 = closeOutputAfterProcessing + "";
						return res6 ?? "";
					}
					closeOutputAfterProcessing = c.GetBooleanValue();
				}
				else if (c.IsNamed("KeyFormat"))
				{
					if (c.IsValueless())
					{
						var res7 = primaryKey.GetKeyFormat() + "";
						return res7 ?? "";
					}
					// The format goes to all three key slots so every export uses it; a query
					// reads it from primaryKey only.
					int i = c.GetIntValue();
					primaryKey.SetKeyFormat(i);
					signerKey.SetKeyFormat(i);
					recipientKey.SetKeyFormat(i);
				}
				else if (c.IsNamed("UseFIPSCompliantAPI"))
				{
					if (c.IsValueless())
					{
						return base.ApplyConfigProperty(c);
					}
					// Only a value that differs from SecurityProvider.FipsCompliantEnabled reaches
					// the base class and rebuilds the wrapper; an unchanged value has no effect.
					if (SecurityProvider.FipsCompliantEnabled != c.GetBooleanValue())
					{
						base.ApplyConfigProperty(c);
						// recreate the RSA wrapper when UseFIPSCompliantAPI has changed
						rsa = new AsymmetricKeyWrapper(XmlSignatureHelper.LoadAsymmetricKey("rsa"), keySize);
					}
				}
				else if (c.IsNamed("MGF1HashAlgorithm"))
				{
					if (c.IsValueless())
					{
						var res8 = GetMgf1HashAlgorithm() + "";
						return res8 ?? "";
					}
					SetMgf1HashAlgorithm(c.GetRawValue());
				}
				else if (c.IsNamed("OAEPparams"))
				{
					if (c.IsValueless())
					{
						var res9 = GetOaepLabel() + "";
						return res9 ?? "";
					}
					SetOaepLabel(c.GetRawValue());
				}
				else if (c.IsNamed("CheckDigestInfo"))
				{
					if (c.IsValueless())
					{
						var res10 = checkDigestInfo + "";
						return res10 ?? "";
					}
					checkDigestInfo = c.GetBooleanValue();
				}
				else
				{
					return base.ApplyConfigProperty(c);
				}
			}
			return "";
		}

		/// <summary>
		/// Pushes keySize to the provider, clears its keys and exports new parameters into
		/// primaryKey, replacing every part. Provider errors come back as PgpException.
		/// </summary>
		public void GenerateKey()
		{
			try
			{
				SetRsaKeySize(keySize);
				rsa.GenerateKey();
				System.Security.Cryptography.RSAParameters i = rsa.ExportParametersCore(true, false);
				primaryKey.SetParameters(i);
			}
			catch (CryptoException2 n)
			{
				throw new PgpException(n);
			}
		}

		public void Reset()
		{
			ResetState();
		}

		/// <summary>
		/// Uses the primary key, or keyCertificate when primaryKey is empty. It reads the whole
		/// input into memory and hex-decodes it in hex mode. It then passes the bytes, the OAEP
		/// flag, the label bytes, the hash name and the MGF1 name to the wrapper's DecryptData and
		/// writes the result to the output.
		/// </summary>
		public void EncryptData()
		{
			TextBuffer c = new TextBuffer();
			TextBuffer f = new TextBuffer();
			string n = XmlSignatureHelper.GetHashAlgorithmName(hashAlgorithm);
			TextBuffer p = new TextBuffer();
			// The label is hex-decoded only when OAEP is on and a label is set; otherwise p stays
			// empty.
			if (useOaep && (oaepLabel.GetLength() > 0))
			{
				XmlSignatureHelper.DecodeHex(oaepLabel.GetText(), p);
			}
			LoadPrimaryKey();
			OpenStreams();
			try
			{
				ReadInput(c);
				if (hexEncoding)
				{
					XmlSignatureHelper.DecodeHex(c.GetText(), f);
					c.Assign(f.GetBytes(), f.GetLength());
					f.Clear();
				}
				f.Append(rsa.DecryptData(c.GetBytes(), useOaep, p.GetBytes(), n, mgf1HashAlgorithm.GetText()));
				outputStream.kG(f.GetBytes());
			}
			catch (System.IO.IOException o)
			{
				throw new PgpException(104, "An I/O exception has occurred: " + PgpException.GetMessage(o));
			}
			catch (CryptoException2 ab)
			{
				throw new PgpException(ab);
			}
			finally
			{
				// Runs on success and on failure, closing only the streams this call owns and
				// capturing memory output into outputData.
				CloseStreams();
			}
		}

		/// <summary>
		/// Mirrors EncryptData but uses the recipient key or recipientCertificate and calls the
		/// wrapper's EncryptData. In hex mode the result is encoded after encryption rather than
		/// the input being decoded.
		/// </summary>
		public void DecryptData()
		{
			TextBuffer c = new TextBuffer();
			TextBuffer f = new TextBuffer();
			string n = XmlSignatureHelper.GetHashAlgorithmName(hashAlgorithm);
			TextBuffer p = new TextBuffer();
			if (useOaep && (oaepLabel.GetLength() > 0))
			{
				XmlSignatureHelper.DecodeHex(oaepLabel.GetText(), p);
			}
			LoadRecipientOrSignerKey(true);
			OpenStreams();
			try
			{
				ReadInput(c);
				f.Append(rsa.EncryptData(c.GetBytes(), useOaep, p.GetBytes(), n, mgf1HashAlgorithm.GetText()));
				if (hexEncoding)
				{
					c.Assign(f.GetBytes(), f.GetLength());
					f.Clear();
					XmlSignatureHelper.EncodeHashBytes(c.GetBytes(), c.GetLength(), f);
				}
				outputStream.kG(f.GetBytes());
			}
			catch (System.IO.IOException o)
			{
				throw new PgpException(104, "An I/O exception has occurred: " + PgpException.GetMessage(o));
			}
			catch (CryptoException2 ab)
			{
				throw new PgpException(ab);
			}
			finally
			{
				CloseStreams();
			}
		}

		/// <summary>
		/// Hashes the input when a source is set, otherwise uses the stored hash, then signs with
		/// the primary key.
		/// </summary>
		public void Sign()
		{
			PrepareHash();
			SignHash();
		}

		/// <summary>
		/// Uses the same hash step as Sign, then checks the stored signature against the signer
		/// key.
		/// </summary>
		public bool Verify()
		{
			PrepareHash();
			return VerifyHash();
		}

		public void SetInputStream(ByteStream2 c)
		{
			hashValue.Clear();
			InputStream = c;
		}

		public void SetOutputStream(ByteStream2 c)
		{
			outputStream = c;
		}

		/// <summary>
		/// Clears keys, buffers, paths, owned streams and progress counters, and restores
		/// hashAlgorithm 2 with OAEP, PSS, overwrite and hex mode off. keySize, saltLength,
		/// checkDigestInfo, the MGF1 name, the OAEP label, the certificates and the
		/// close-after-processing flags are kept.
		/// </summary>
		protected internal void ResetState()
		{
			rsa.GenerateKey();
			ResultBuffer.Clear();
			primaryKey.Clear();
			recipientKey.Clear();
			signerKey.Clear();
			hashValue.Clear();
			signature.Clear();
			dataBuffer.Clear();
			outputData.Clear();
			inputFile.Clear();
			outputFile.Clear();
			CloseStreams();
			hashAlgorithm = 2;
			useOaep = false;
			overwrite = false;
			hexEncoding = false;
			usePss = false;
			totalBytes = 0L;
			processedBytes = 0L;
		}

		private void LoadPrimaryKey()
		{
			// A non-empty primaryKey takes precedence; keyCertificate is used only when the slot
			// is empty, and error 102 is raised when neither is present.
			bool c = keyCertificate != null;
			if (primaryKey.IsEmpty() && (!c))
			{
				throw new PgpException(102, "No Key specified.");
			}
			System.Security.Cryptography.RSAParameters f = new System.Security.Cryptography.RSAParameters();
			if (c && primaryKey.IsEmpty())
			{
				f = GetCertificateParameters(keyCertificate, false);
			}
			else
			{
				primaryKey.FillParameters(ref f);
			}
			try
			{
				rsa.ImportParameters(f);
			}
			catch (CryptoException2 n)
			{
				throw new PgpException(n);
			}
			// keySize follows the imported key, so a later GenerateKey uses the size of the last
			// loaded key unless KeySize is set again.
			keySize = rsa.GetKeySize();
		}

		/// <summary>
		/// c true selects the recipient slot and certificate, and false the signer ones; as with
		/// the primary key, a non-empty slot wins over its certificate.
		/// </summary>
		private void LoadRecipientOrSignerKey(bool c)
		{
			bool f = signerCertificate != null;
			bool n = recipientCertificate != null;
			if (c && recipientKey.IsEmpty() && (!n))
			{
				throw new PgpException(102, "No RecipientKey specified.");
			}
			if ((!c) && signerKey.IsEmpty() && (!f))
			{
				throw new PgpException(102, "No SignerKey specified.");
			}
			System.Security.Cryptography.RSAParameters p = new System.Security.Cryptography.RSAParameters();
			if (c)
			{
				if (n && recipientKey.IsEmpty())
				{
					p = GetCertificateParameters(recipientCertificate, true);
				}
				else
				{
					recipientKey.FillParameters(ref p);
				}
			}
			else if (f && signerKey.IsEmpty())
			{
				p = GetCertificateParameters(signerCertificate, true);
			}
			else
			{
				signerKey.FillParameters(ref p);
			}
			try
			{
				rsa.ImportParameters(p);
			}
			catch (CryptoException2 t)
			{
				throw new PgpException(t);
			}
			keySize = rsa.GetKeySize();
		}

		private void PrepareHash()
		{
			// Any input source means the hash is recomputed and overwrites hashValue. In hex mode
			// it is then stored as encoded text, which SignHash and VerifyHash decode back to
			// bytes.
			if ((inputFile.GetLength() > 0) || (dataBuffer.GetLength() > 0) || (InputStream != null))
			{
				ComputeHash(hashValue);
				if (hexEncoding)
				{
					TextBuffer c = new TextBuffer();
					XmlSignatureHelper.EncodeHashBytes(hashValue.GetBytes(), hashValue.GetLength(), c);
					hashValue.Assign(c.GetBytes(), c.GetLength());
				}
			}
			else if (hashValue.GetLength() <= 0)
			{
				throw new PgpException(113, "Input data or HashValue must be specified.");
			}
		}

		private System.Security.Cryptography.RSAParameters GetCertificateParameters(CertificateManager2 c, bool f)
		{
			try
			{
				// Every failure, including the unboxing cast when the result is not RSAParameters,
				// becomes error 121.
				var res = (System.Security.Cryptography.RSAParameters)(CertificateEncoding.ToRsaParametersObject(c, f));
				CryptoUtilities.NormalizeRsaParameters(ref res);
				return res;
			}
			catch (Exception)
			{
				throw new PgpException(121, "The specified certificate is not suitable for this operation.");
			}
		}

		/// <summary>
		/// Input is taken from the caller stream first, then inputFile, then dataBuffer. Streams
		/// created here are marked for closing; a caller stream is closed only when its
		/// close-after-processing flag is set.
		/// </summary>
		private void OpenStreams()
		{
			totalBytes = processedBytes = 0L;
			// Refuses with error 111 before opening anything when output goes to a path, Overwrite
			// is off and the check on that path returns true.
			if ((outputStream == null) && (outputFile.GetLength() > 0) && (!overwrite) && XmlSignatureHelper.ParseBoolean(outputFile.GetText()))
			{
				throw new PgpException(111, "OutputFile already exists and Overwrite is False.");
			}
			closeInput = closeOutput = false;
			if (InputStream == null)
			{
				closeInput = true;
				if (inputFile.GetLength() > 0)
				{
					try
					{
						InputStream = new FileInputStream(inputFile.GetText());
					}
					catch (System.IO.FileNotFoundException i)
					{
						throw new PgpException(305, "An I/O exception has occurred: " + PgpException.GetMessage(i));
					}
				}
				else
				{
					InputStream = new ByteArrayDataSource(dataBuffer.GetBytes());
				}
			}
			else
			{
				closeInput = closeInputAfterProcessing;
			}
			try
			{
				// A length that cannot be read becomes -1, so ReportProgress then reports -1 as
				// the percentage.
				totalBytes = InputStream.op();
			}
			catch (Exception)
			{
				totalBytes = -1L;
			}
			if (outputStream == null)
			{
				closeOutput = true;
				if (outputFile.GetLength() > 0)
				{
					try
					{
						outputStream = new FileOutputStream(outputFile.GetText());
					}
					catch (System.IO.FileNotFoundException i2)
					{
						throw new PgpException(306, "An I/O exception has occurred: " + PgpException.GetMessage(i2));
					}
				}
				else
				{
					// With no stream and no path, output collects in memory and CloseStreams
					// copies it into outputData.
					outputStream = new MemoryOutputStream();
				}
			}
			else
			{
				closeOutput = closeOutputAfterProcessing;
			}
		}

		/// <summary>
		/// Nulling a closed stream makes the next operation reopen from inputFile or dataBuffer,
		/// while a caller stream that is not closed stays attached. I/O failures while closing
		/// become error 304.
		/// </summary>
		private void CloseStreams()
		{
			try
			{
				if (closeInput && (InputStream != null))
				{
					InputStream.ou();
					InputStream = null;
				}
				if (closeOutput && (outputStream != null))
				{
					if (outputStream is MemoryOutputStream)
					{
						// The memory contents are copied before the reference is dropped, since
						// outputData is where GetResultData reads them.
						outputData.SetBytes(((MemoryOutputStream)outputStream).ToArray());
					}
					outputStream.ou();
					outputStream = null;
				}
			}
			catch (System.IO.IOException)
			{
				throw new PgpException(304, "Error writing data.");
			}
		}

		/// <summary>
		/// Reads FlagMedium-sized chunks until a read returns zero or less, hashing each filled
		/// part and reporting progress. A final zero-length call with the finishing flag leaves the
		/// digest in c. I/O errors map to 104 and crypto errors to 106.
		/// </summary>
		private void ComputeHash(TextBuffer c)
		{
			string f = XmlSignatureHelper.GetHashAlgorithmName(hashAlgorithm);
			byte[] n = new byte[FlagMedium];
			int p = 0;
			OpenStreams();
			try
			{
				System.Security.Cryptography.HashAlgorithm t = CryptoUtilities.CreateHashAlgorithm(f);
				do
				{
					p = InputStream.qk(n);
					if (p > 0)
					{
						XmlSignatureHelper.HashBlock(t, n, p, false, c);
					}
					ReportProgress(p);
				}
				while (p > 0);
				XmlSignatureHelper.HashBlock(t, EmptyBytes, 0, true, c);
			}
			catch (System.IO.IOException aa)
			{
				throw new PgpException(104, "An I/O exception has occurred: " + PgpException.GetMessage(aa));
			}
			catch (CryptoException2 ab)
			{
				throw new PgpException(106, PgpException.GetMessage(ab));
			}
			finally
			{
				CloseStreams();
			}
		}

		private void SignHash()
		{
			string c = XmlSignatureHelper.GetHashAlgorithmName(hashAlgorithm);
			LoadPrimaryKey();
			// Cleared first so a failed signing leaves no old signature behind.
			signature.Clear();
			try
			{
				// In hex mode hashValue holds encoded text, so it is decoded before signing and
				// the signature is stored encoded as well.
				if (hexEncoding)
				{
					TextBuffer f = new TextBuffer();
					TextBuffer n = new TextBuffer();
					XmlSignatureHelper.DecodeHex(hashValue.GetText(), n);
					f.SetBytes(rsa.SignValue(n.GetBytes(), c, usePss, saltLength));
					XmlSignatureHelper.EncodeHashBytes(f.GetBytes(), f.GetLength(), signature);
				}
				else
				{
					signature.SetBytes(rsa.SignValue(hashValue.GetBytes(), c, usePss, saltLength));
				}
			}
			catch (CryptoException2 p)
			{
				throw new PgpException(p);
			}
		}

		private bool VerifyHash()
		{
			string c = XmlSignatureHelper.GetHashAlgorithmName(hashAlgorithm);
			TextBuffer f = new TextBuffer();
			TextBuffer n = new TextBuffer();
			// The key loads before the signature check, so a missing signer key reports 102 even
			// when the signature is also missing.
			LoadRecipientOrSignerKey(false);
			if (signature.GetLength() <= 0)
			{
				throw new PgpException(124, "HashSignature must be specified.");
			}
			if (hexEncoding)
			{
				XmlSignatureHelper.DecodeHex(signature.GetText(), n);
				XmlSignatureHelper.DecodeHex(hashValue.GetText(), f);
			}
			else
			{
				f.Assign(hashValue.GetBytes(), hashValue.GetLength());
				n.Assign(signature.GetBytes(), signature.GetLength());
			}
			try
			{
				// The PSS flag, salt length and checkDigestInfo pass through; the returned bool is
				// the verification result, and provider errors become PgpException.
				return rsa.VerifyValue(f.GetBytes(), c, n.GetBytes(), usePss, saltLength, checkDigestInfo);
			}
			catch (CryptoException2 t)
			{
				throw new PgpException(t);
			}
		}

		/// <summary>
		/// Appends the whole stream to c with no size limit, stopping at the first read of zero or
		/// less.
		/// </summary>
		private void ReadInput(TextBuffer c)
		{
			byte[] f = new byte[FlagMedium];
			int n = 0;
			do
			{
				n = InputStream.qk(f);
				if (n > 0)
				{
					c.Append(f, n);
				}
			}
			while (n > 0);
		}

		private int GetRsaKeySize()
		{
			return rsa.GetKeySize();
		}

		private void SetRsaKeySize(int c)
		{
			rsa.SetKeySize(c);
		}

		/// <summary>
		/// Example: with totalBytes 4000 and 1000 bytes processed, the percentage is 25. If more
		/// bytes arrive than the reported length, it is held at 100, and with an unknown length it
		/// stays -1. Counts of zero or less, such as the final read, are ignored.
		/// </summary>
		public void ReportProgress(long c)
		{
			if (c <= 0L)
			{
				return;
			}
			processedBytes += c;
			int f = -1;
			if (totalBytes > 0L)
			{
				f = (int)(processedBytes * 100L / totalBytes);
				if (f > 100)
				{
					f = 100;
				}
			}
			NotifyProgress(processedBytes, f);
		}

		/// <summary>
		/// Forwarded to the listener when one was given; otherwise ignored.
		/// </summary>
		public override void WriteTokenCode(int c, string f)
		{
			if (progressListener != null)
			{
				progressListener.ReadOffsetText(c, f);
			}
		}

		public void NotifyProgress(long c, int f)
		{
			if (progressListener != null)
			{
				progressListener.ReadOffsetValue(c, f);
			}
		}
	}
}
