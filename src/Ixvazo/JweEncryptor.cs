/*
 * Encrypts a payload into a compact JWE token, and parses or decrypts one. Input comes from a
 * caller stream, a file path or a byte buffer, and output goes to a stream, a file or memory.
 * Setters fill fields and the shared JweComponents, whose header carries the algorithm choices.
 * Encrypt, Decrypt and ParseHeader each open streams, do their work and close the streams in a
 * finally block. Encryption checks that the key material the chosen algorithm needs is set, then
 * branches to direct, RSA, AES key wrap or GCM wrap, PBES2 or ECDH-ES key management, and each of
 * these branches hands a content key to JweContentCipher. Decryption splits the token into five
 * segments, fills the header from the protected JSON header, takes the matching branch and writes
 * the plaintext to the output.
 */
using System;
using System.IO;

namespace Ixvazo
{
	/// <summary>
	/// One JweComponents instance is reused across calls, so header state from the last parse or
	/// setter carries into the next operation until ResetState clears it.
	/// </summary>
	internal class JweEncryptor : SecurityProvider
	{
		/// <summary>
		/// When false, OpenStreams refuses to write to an outputPath for which the existence check
		/// reports true.
		/// </summary>
		private bool overwrite;

		private CertificateManager2 certificate;

		/// <summary>
		/// Last value given to SetEncryptionAlgorithm; DecryptPayload compares the parsed header
		/// against it when strictValidation is on.
		/// </summary>
		private int encryptionAlgorithm;

		/// <summary>
		/// Last value given to SetState; checked against the parsed header the same way during
		/// strict validation.
		/// </summary>
		private int contentEncryptionAlgorithm;

		/// <summary>
		/// Per-operation decision made by OpenStreams on whether CloseStreams closes the input;
		/// reset on every OpenStreams call.
		/// </summary>
		private bool closeInput;

		private bool closeOutput;

		/// <summary>
		/// Caller-supplied input stream, or one OpenStreams created; CloseStreams sets it back to
		/// null only when it also closes it.
		/// </summary>
		private ByteStream2 inputStream;

		private ByteStream2 outputStream;

		/// <summary>
		/// Receives log events when the constructor's sink implements INameReader; null otherwise,
		/// and then the log methods do nothing.
		/// </summary>
		protected internal INameReader logSink;

		/// <summary>
		/// Holds the header, encrypted key, IV, ciphertext and tag that every encrypt, decrypt and
		/// parse path reads and writes.
		/// </summary>
		private JweComponents components = new JweComponents();

		/// <summary>
		/// Applies only to a caller-supplied input stream; streams opened from a path or from bytes
		/// are closed regardless.
		/// </summary>
		private bool closeInputAfterProcess;

		private TextBuffer inputData = new TextBuffer();

		private TextBuffer outputData = new TextBuffer();

		private TextBuffer inputPath = new TextBuffer();

		private TextBuffer outputPath = new TextBuffer();

		/// <summary>
		/// Key as set by the caller; every branch that uses it first passes it through
		/// XmlSignatureHelper.ConvertEncoding with keyEncoding into a new buffer.
		/// </summary>
		private ByteBuffer3 keyBytes = new ByteBuffer3();

		private bool closeOutputAfterProcess;

		/// <summary>
		/// Handed to ConvertEncoding each time keyBytes is used, on both encrypt and decrypt.
		/// </summary>
		private int keyEncoding;

		/// <summary>
		/// 0 selects compact serialization, the only form WriteSerialized writes; ParseSerialized
		/// overwrites it with the form it detected.
		/// </summary>
		private int serializationMethod;

		/// <summary>
		/// Salt length passed to EncryptPbes2; defaults to 16.
		/// </summary>
		private int pbes2SaltLength;

		/// <summary>
		/// Iteration count put into the header before PBES2 encryption; after a PBES2 decrypt it
		/// holds the value read from the token.
		/// </summary>
		private int pbes2Count;

		private bool strictValidation;

		/// <summary>
		/// When true, Encrypt uses keyBytes as the content key and skips the per-algorithm checks;
		/// decryption never consults it.
		/// </summary>
		private bool directKeyMode;

		/// <summary>
		/// PBES2 password; Encrypt requires it to be non-empty when the header selects PBES2.
		/// </summary>
		private TextBuffer keyPassword = new TextBuffer();
		
		/// <summary>
		/// Extra header entries from AddHeaderEntry or from parsing; ParseProtectedHeader clears
		/// it, and EncryptPayload copies it into the header.
		/// </summary>
		private ObjectList headers = new ObjectList();

		/// <summary>
		/// Only a sink implementing INameReader is kept; any other object is ignored. The defaults
		/// set after ResetFields cover fields that ResetFields does not touch, so ResetState leaves
		/// them as configured.
		/// </summary>
		public JweEncryptor(object sink, object syncRoot) : base(syncRoot)
		{
			if (sink is INameReader)
			{
				logSink = (INameReader)sink;
			}
			ResetFields();
			closeInputAfterProcess = true;
			closeOutputAfterProcess = true;
			serializationMethod = 0;
			keyEncoding = 0;
			pbes2SaltLength = 16;
			pbes2Count = 1000;
			strictValidation = false;
			directKeyMode = false;
		}

		public void SetInputBytes(byte[] value)
		{
			inputData.SetBytes(value);
		}

		public byte[] GetInputBytes()
		{
			return inputData.GetBytes();
		}

		public string GetInputPath()
		{
			return inputPath.GetText();
		}

		public void SetInputPath(string value)
		{
			inputPath.SetText(value);
		}

		public string GetOutputPath()
		{
			return outputPath.GetText();
		}

		public void SetOutputPath(string value)
		{
			outputPath.SetText(value);
		}

		public byte[] GetOutputBytes()
		{
			return outputData.GetBytes();
		}

		public string GetOutputText()
		{
			return outputData.GetText();
		}

		public string GetHeaderValue()
		{
			return ((JwsHeader2)components.Header).GetKeyId();
		}

		public void SetKeyIdentifier(string value)
		{
			components.Header.SetKeyId(value);
		}

		public int IsReady()
		{
			string name = components.Header.GetX5c();
			return CompressionFromName(name);
		}

		public void SetCompressionAlgorithm(int value)
		{
			string name = CompressionToName(value);
			components.Header.SetContentType(name);
		}

		public byte[] GetHeaderBytes()
		{
			return components.Header.GetApvBytes();
		}

		public void SetHeaderBytes(byte[] value)
		{
			components.Header.SetApvBytes(value);
		}

		public int IsLegacyPlatformSecurity()
		{
			return components.Header.GetEncAlgIndex();
		}

		public void SetState(int value)
		{
			contentEncryptionAlgorithm = value;
			components.Header.SetEncAlgIndex(value);
		}

		public int GetCharsetModeValue()
		{
			return components.Header.GetKeyId();
		}

		public void SetEncryptionAlgorithm(int value)
		{
			encryptionAlgorithm = value;
			components.Header.SetKeyAlgIndex(value);
		}

		/// <summary>
		/// The header keeps the length in bytes: 256 bits becomes 32, and integer division drops a
		/// remainder, so 100 becomes 12.
		/// </summary>
		public void SetKeySizeBits(int value)
		{
			components.Header.SetKeyLength(value / 8);
		}

		public string GetConfiguration()
		{
			return keyPassword.GetText();
		}

		public void SetKeyPassword(string value)
		{
			keyPassword.SetText(value);
		}

		public byte[] GetKeyBytes()
		{
			return keyBytes.GetBytes();
		}

		public void SetKeyBytes(byte[] value)
		{
			keyBytes.SetData(value);
		}

		public bool IsOverwrite()
		{
			return overwrite;
		}

		public void SetOverwrite(bool value)
		{
			overwrite = value;
		}

		public int GetKeyEncoding()
		{
			return keyEncoding;
		}

		public void SetKeyEncoding(int value)
		{
			keyEncoding = value;
		}

		public int GetSerializationMethod()
		{
			return serializationMethod;
		}

		public void SetSerializationMethod(int value)
		{
			serializationMethod = value;
		}

		/// <summary>
		/// Returns the list itself, so changes the caller makes to it are what the next Encrypt
		/// copies into the header.
		/// </summary>
		public ObjectList GetHeaders()
		{
			return headers;
		}

		public void SetKeyHandle(EcKeyPair value)
		{
			components.Header.SetEphemeralKey(value);
		}

		public void SetEncryptedKey(byte[] value)
		{
			components.InitVector.SetBytes(value);
		}

		public void SetDirectKeyMode(bool value)
		{
			directKeyMode = value;
		}

		public void SetCertificate(CertificateManager2 value)
		{
			certificate = value;
		}

		public CertificateManager2 GetCertificate()
		{
			return certificate;
		}

		/// <summary>
		/// Clears data, paths, keys, headers, certificate and algorithm choices; PBES2 settings,
		/// close flags, strict validation, direct mode, key encoding and any caller-set streams are
		/// kept.
		/// </summary>
		public void ResetState()
		{
			ResetFields();
		}

		public void Encrypt()
		{
			EncryptCore();
		}

		public void Decrypt()
		{
			DecryptCore();
		}

		public void ParseHeader()
		{
			ParseHeaderCore();
		}

		/// <summary>
		/// Adds to the same list GetHeaders returns; parsing a token clears that list.
		/// </summary>
		public void AddHeaderEntry(string name, string value, int type)
		{
			JwsHeader2.AddHeader(headers, name, value, type);
		}

		public void SetInputSource(ByteStream2 value)
		{
			inputStream = value;
		}

		public void SetOutputSink(ByteStream2 value)
		{
			outputStream = value;
		}

		/// <summary>
		/// Works only when the header passes IsEcdhEsAlg, otherwise throws 104; result receives the
		/// Concat KDF output for the current header.
		/// </summary>
		public void DeriveSharedKey(EcKeyPair privateKey, EcKeyPair publicKey, TextBuffer result)
		{
			if (!components.Header.IsEcdhEsAlg())
			{
				throw new PgpException(104, "Unsupported EncryptionAlgorithm.");
			}
			DeriveConcatKdf(privateKey, publicKey, components, result);
		}

		/// <summary>
		/// Each known property follows one pattern: with no value it returns the current setting as
		/// text, otherwise it stores the new value and the method returns an empty string. Example:
		/// a valueless PBES2Count returns "1000" by default.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			if (property.IsNamed("SerializationMethod"))
			{
				if (property.IsValueless())
				{
					return serializationMethod.ToString();
				}
				serializationMethod = property.GetIntValue();
			}
			else if (property.IsNamed("PBES2Count"))
			{
				if (property.IsValueless())
				{
					return pbes2Count.ToString();
				}
				pbes2Count = property.GetIntValue();
			}
			else if (property.IsNamed("PBES2SaltLength"))
			{
				if (property.IsValueless())
				{
					return pbes2SaltLength.ToString();
				}
				pbes2SaltLength = property.GetIntValue();
			}
			else if (property.IsNamed("CloseInputStreamAfterProcess"))
			{
				if (property.IsValueless())
				{
					return closeInputAfterProcess.ToString();
				}
				closeInputAfterProcess = property.GetBooleanValue();
			}
			else if (property.IsNamed("CloseOutputStreamAfterProcess"))
			{
				if (property.IsValueless())
				{
					return closeOutputAfterProcess.ToString();
				}
				closeOutputAfterProcess = property.GetBooleanValue();
			}
			else if (property.IsNamed("CompressionAlgorithm"))
			{
				if (property.IsValueless())
				{
					return IsReady().ToString();
				}
				SetCompressionAlgorithm(property.GetIntValue());
			}
			else if (property.IsNamed("PartyUInfo"))
			{
				if (property.IsValueless())
				{
					return components.Header.GetIv();
				}
				components.Header.SetApu(property.GetRawValue());
			}
			else if (property.IsNamed("PartyVInfo"))
			{
				if (property.IsValueless())
				{
					return components.Header.GetApv();
				}
				components.Header.SetApv(property.GetRawValue());
			}
			else if (property.IsNamed("StrictValidation"))
			{
				if (property.IsValueless())
				{
					return strictValidation.ToString();
				}
				strictValidation = property.GetBooleanValue();
			}
			else if (property.IsNamed("KeyEncoding"))
			{
				if (property.IsValueless())
				{
					return keyEncoding.ToString();
				}
				keyEncoding = property.GetIntValue();
			}
			else
			{
				// RawHeader is answered here only in its valueless form; with a value it falls
				// through to the base class like any unknown name.
				if (property.IsNamed("RawHeader") && property.IsValueless())
				{
					return components.Header.ToString();
				}
				return base.ApplyConfigProperty(property);
			}
			return "";
		}

		/// <summary>
		/// Clears the per-operation data; the config values set in the constructor are not touched.
		/// </summary>
		private void ResetFields()
		{
			components.ClearComponents();
			inputData.Clear();
			outputData.Clear();
			inputPath.Clear();
			outputPath.Clear();
			keyBytes.Clear();
			keyPassword.Clear();
			headers.Clear();
			overwrite = false;
			closeInput = false;
			closeOutput = false;
			certificate = null;
			contentEncryptionAlgorithm = 0;
			encryptionAlgorithm = 0;
		}

		/// <summary>
		/// Sources are chosen in priority order: a caller stream, then a file path, then the
		/// in-memory bytes. Output likewise goes to a caller stream, a file path or a memory
		/// stream. Streams created here are always marked for closing, while caller streams follow
		/// the CloseInputStreamAfterProcess and CloseOutputStreamAfterProcess settings.
		/// </summary>
		private void OpenStreams()
		{
			// The existing-file check applies only when output will go to outputPath, and it runs
			// before any stream is opened.
			if (outputStream == null && outputPath.GetLength() > 0 && !overwrite && XmlSignatureHelper.ParseBoolean(outputPath.GetText()))
			{
				throw new PgpException(107, "OutputFile already exists and Overwrite is False.");
			}
			// Both flags are reset first so a previous call's decision never carries over.
			closeInput = (closeOutput = false);
			if (inputStream == null)
			{
				closeInput = true;
				if (inputPath.GetLength() > 0)
				{
					try
					{
						inputStream = new FileInputStream(inputPath.GetText());
					}
					catch (FileNotFoundException ex)
					{
						// Only FileNotFoundException is mapped, to 305 for input and 306 for
						// output; other exceptions pass through unchanged.
						throw new PgpException(305, "An I/O exception has occurred: " + PgpException.GetMessage(ex));
					}
				}
				else
				{
					inputStream = new ByteArrayDataSource(inputData.GetBytes());
				}
			}
			else
			{
				closeInput = closeInputAfterProcess;
			}
			if (outputStream == null)
			{
				closeOutput = true;
				if (outputPath.GetLength() > 0)
				{
					try
					{
						outputStream = new FileOutputStream(outputPath.GetText());
					}
					catch (FileNotFoundException outputEx)
					{
						throw new PgpException(306, "An I/O exception has occurred: " + PgpException.GetMessage(outputEx));
					}
				}
				else
				{
					outputStream = new MemoryOutputStream();
				}
			}
			else
			{
				closeOutput = closeOutputAfterProcess;
			}
		}

		/// <summary>
		/// Any IOException raised while closing is reported as 304.
		/// </summary>
		private void CloseStreams()
		{
			try
			{
				if (closeInput && inputStream != null)
				{
					inputStream.ou();
					// Dropping the reference makes the next call reopen from the path or bytes
					// instead of reusing a closed stream.
					inputStream = null;
				}
				if (closeOutput && outputStream != null)
				{
					// A memory stream's contents are copied into outputData before it is closed
					// and dropped, which is what GetOutputBytes and GetOutputText later return.
					if (outputStream is MemoryOutputStream)
					{
						outputData.SetBytes(((MemoryOutputStream)outputStream).ToArray());
					}
					outputStream.ou();
					outputStream = null;
				}
			}
			catch (IOException)
			{
				throw new PgpException(304, "Error writing data.");
			}
		}

		/// <summary>
		/// All key checks run before OpenStreams, so a missing key, certificate or password fails
		/// with 108, 109 or 110 before any output file is created.
		/// </summary>
		private void EncryptCore()
		{
			// Direct mode needs only keyBytes; the algorithm-specific checks below are skipped.
			if (directKeyMode)
			{
				if (keyBytes.GetLength() <= 0)
				{
					throw new PgpException(109, "Key must be set.");
				}
			}
			else
			{
				if (components.Header.IsRsaAlg() || components.Header.IsEcdhEsAlg())
				{
					if (!HasCertificate())
					{
						throw new PgpException(110, "Certificate (or RecipientCert) must be set for the selected algorithm.");
					}
				}
				if ((components.Header.GetTag() || components.Header.IsAesGcmKwAlg() || components.Header.IsAesKwAlg()) && keyBytes.GetLength() <= 0)
				{
					throw new PgpException(109, "Key must be set for the selected algorithm.");
				}
				if (components.Header.IsPbes2Alg() && keyPassword.GetLength() <= 0)
				{
					throw new PgpException(108, "KeyPassword must be set for the selected algorithm.");
				}
			}
			// CloseStreams runs in finally, so memory output is still copied to outputData and
			// owned streams are closed whether or not encryption throws.
			OpenStreams();
			try
			{
				EncryptPayload(components);
				WriteSerialized(components);
				// Clearing the IV after the token is written keeps it from staying in components
				// for the next call.
				components.InitVector.Clear();
			}
			finally
			{
				CloseStreams();
			}
		}

		/// <summary>
		/// Reads the whole input as text, parses it into components, then decrypts to the output
		/// stream.
		/// </summary>
		private void DecryptCore()
		{
			OpenStreams();
			try
			{
				TextBuffer serialized = new TextBuffer();
				JwsUtil.CopyStream(inputStream, serialized);
				ParseSerialized(serialized.GetText(), components);
				DecryptPayload(components);
			}
			finally
			{
				CloseStreams();
			}
		}

		/// <summary>
		/// Reads and parses like Decrypt but stops before decryption, leaving the header fields and
		/// the headers list filled for inspection.
		/// </summary>
		private void ParseHeaderCore()
		{
			OpenStreams();
			try
			{
				TextBuffer serialized = new TextBuffer();
				JwsUtil.CopyStream(inputStream, serialized);
				ParseSerialized(serialized.GetText(), components);
			}
			finally
			{
				CloseStreams();
			}
		}

		/// <summary>
		/// Reads the entire input into memory before encrypting. Branch order matters: direct mode
		/// or a header reporting GetTag comes first, then RSA, AES key wrap or GCM wrap, PBES2 and
		/// finally ECDH-ES, and any other algorithm throws 104.
		/// </summary>
		private void EncryptPayload(JweComponents jwe)
		{
			TextBuffer payload = new TextBuffer();
			JwsUtil.CopyStream(inputStream, payload);
			// User-added entries are copied into the header before the key-management step adds
			// its own fields.
			components.Header.SetHeaderEntries(headers);
			if (directKeyMode || jwe.Header.GetTag())
			{
				ByteBuffer3 key = new ByteBuffer3();
				XmlSignatureHelper.ConvertEncoding(keyBytes, keyEncoding, key);
				EncryptDirect(key.GetBytes(), payload.GetBytes(), jwe);
			}
			else if (jwe.Header.IsRsaAlg())
			{
				EncryptRsa(certificate, payload.GetBytes(), jwe);
			}
			else if (jwe.Header.IsAesKwAlg() || jwe.Header.IsAesGcmKwAlg())
			{
				ByteBuffer3 key = new ByteBuffer3();
				XmlSignatureHelper.ConvertEncoding(keyBytes, keyEncoding, key);
				EncryptAesKw(key.GetBytes(), payload.GetBytes(), jwe);
			}
			else if (jwe.Header.IsPbes2Alg())
			{
				jwe.Header.SetPbes2Count(pbes2Count);
				EncryptPbes2(keyPassword.GetText(), pbes2SaltLength, payload.GetBytes(), jwe);
			}
			else
			{
				if (!jwe.Header.IsEcdhEsAlg())
				{
					throw new PgpException(104, "Unsupported EncryptionAlgorithm.");
				}
				EncryptEcdh(certificate, payload.GetBytes(), jwe);
			}
		}

		/// <summary>
		/// With strictValidation on, the parsed algorithm values must equal those given to
		/// SetEncryptionAlgorithm and SetState, or 115 is thrown before any key is used.
		/// </summary>
		private void DecryptPayload(JweComponents jwe)
		{
			byte[] plainText = null;
			if (strictValidation)
			{
				if (jwe.Header.GetKeyId() != encryptionAlgorithm)
				{
					throw new PgpException(115, "Error decrypting: Invalid EncryptionAlgorithm.");
				}
				if (jwe.Header.GetEncAlgIndex() != contentEncryptionAlgorithm)
				{
					throw new PgpException(115, "Error decrypting: Invalid ContentEncryptionAlgorithm.");
				}
			}
			// Unlike encryption, RSA is tested before the GetTag case and directKeyMode is not
			// consulted; the token's header alone decides the branch.
			if (jwe.Header.IsRsaAlg())
			{
				plainText = DecryptRsa(certificate, jwe);
			}
			else if (jwe.Header.GetTag())
			{
				ByteBuffer3 key = new ByteBuffer3();
				XmlSignatureHelper.ConvertEncoding(keyBytes, keyEncoding, key);
				plainText = DecryptDirect(key.GetBytes(), jwe);
			}
			else if (jwe.Header.IsAesKwAlg() || jwe.Header.IsAesGcmKwAlg())
			{
				ByteBuffer3 key = new ByteBuffer3();
				XmlSignatureHelper.ConvertEncoding(keyBytes, keyEncoding, key);
				plainText = DecryptAesKw(key.GetBytes(), jwe);
			}
			else if (jwe.Header.IsPbes2Alg())
			{
				plainText = DecryptPbes2(keyPassword.GetText(), jwe);
				// pbes2Count takes the value DecryptPbes2 used as its iteration count, so a
				// valueless PBES2Count property then reports the token's count.
				pbes2Count = jwe.Header.GetContentType();
			}
			else
			{
				if (!jwe.Header.IsEcdhEsAlg())
				{
					throw new PgpException(104, "Unsupported EncryptionAlgorithm.");
				}
				plainText = DecryptEcdh(certificate, jwe);
			}
			try
			{
				// Nothing is written when a branch returned null; write failures become 112.
				if (plainText != null)
				{
					outputStream.bJ(plainText, 0, plainText.Length);
				}
			}
			catch (IOException ex)
			{
				throw new PgpException(ex, 112, "Error writing data.");
			}
		}

		/// <summary>
		/// Only compact form (0) is written, and any other method throws 116. The output joins
		/// header, encrypted key, IV, ciphertext and tag with dots. An empty key, IV or tag leaves
		/// its segment empty but keeps its dot, so a token with no encrypted key looks like
		/// header..iv.ciphertext.tag.
		/// </summary>
		private void WriteSerialized(JweComponents jwe)
		{
			TextBuffer serialized = new TextBuffer();
			if (serializationMethod == 0)
			{
				jwe.Header.AppendEncodedHeader(serialized);
				serialized.Append('.');
				if (jwe.EncryptedKey.GetLength() > 0)
				{
					XmlSignatureHelper.DecompressBytes(jwe.EncryptedKey.GetBytes(), 0, jwe.EncryptedKey.GetLength(), serialized);
				}
				serialized.Append('.');
				if (jwe.InitVector.GetLength() > 0)
				{
					XmlSignatureHelper.DecompressBytes(jwe.InitVector.GetBytes(), 0, jwe.InitVector.GetLength(), serialized);
				}
				serialized.Append('.');
				XmlSignatureHelper.DecompressBytes(jwe.CipherText.GetBytes(), 0, jwe.CipherText.GetLength(), serialized);
				serialized.Append('.');
				if (jwe.AuthTag.GetLength() > 0)
				{
					XmlSignatureHelper.DecompressBytes(jwe.AuthTag.GetBytes(), 0, jwe.AuthTag.GetLength(), serialized);
				}
			}
			else
			{
				throw new PgpException(116, "JSON Serialization is not supported.");
			}
			try
			{
				outputStream.bJ(serialized.GetBytes(), 0, serialized.GetLength());
			}
			catch (IOException ex)
			{
				throw new PgpException(ex, 112, "Error writing data.");
			}
		}

		/// <summary>
		/// Exactly five dot-separated segments are read as compact form: segment 0 is the protected
		/// header, and segments 1 to 4 are base64url-decoded into the encrypted key, IV, ciphertext
		/// and tag. Each buffer is cleared first so old bytes are not mixed in. Any other count is
		/// tried as JSON, which throws 101 if it fails to parse and 116 if it parses, so only
		/// compact tokens get through.
		/// </summary>
		private void ParseSerialized(string text, JweComponents jwe)
		{
			if (GetLength(text) <= 0)
			{
				throw new PgpException(116, "No data to parse.");
			}
			ValueStack parts = new ValueStack();
			JwsUtil.SplitSegments(text, parts);
			if (parts.Count() == 5)
			{
				serializationMethod = 0;
				ParseProtectedHeader(parts.ItemAsText(0), jwe.Header);
				jwe.EncryptedKey.Clear();
				XmlSignatureHelper.DecodeBase64UrlString(parts.ItemAsText(1), jwe.EncryptedKey);
				jwe.InitVector.Clear();
				XmlSignatureHelper.DecodeBase64UrlString(parts.ItemAsText(2), jwe.InitVector);
				jwe.CipherText.Clear();
				XmlSignatureHelper.DecodeBase64UrlString(parts.ItemAsText(3), jwe.CipherText);
				jwe.AuthTag.Clear();
				XmlSignatureHelper.DecodeBase64UrlString(parts.ItemAsText(4), jwe.AuthTag);
			}
			else
			{
				JsonWriter json = new JsonWriter(this, this);
				json.SetInputText(text);
				json.SetUseMasterThread(true);
				try
				{
					json.ProcessInput();
				}
				catch (PgpException)
				{
					throw new PgpException(101, "Invalid JSON serialized JWE value.");
				}
				serializationMethod = 1;
				throw new PgpException(116, "JSON deserialize is not supported.");
			}
			// Runs after the header is filled; a parameter listed as critical but absent raises
			// 111.
			if (!jwe.Header.CheckCriticalHeaders())
			{
				throw new PgpException(111, "A header parameter defined as critical is not present.");
			}
		}

		/// <summary>
		/// Clears both the headers list and the header, keeps the encoded form as the raw header,
		/// then walks the decoded JSON object member by member. Each member is added to headers and
		/// logged. Known names go to their header setters, binary ones after base64url decoding,
		/// and unknown names are kept through AddHeaderEntry.
		/// </summary>
		private void ParseProtectedHeader(string encodedHeader, JweHeader header)
		{
			TextBuffer decoded = new TextBuffer();
			headers.Clear();
			header.Reset();
			header.SetRawHeader(encodedHeader);
			XmlSignatureHelper.DecodeBase64UrlString(encodedHeader, decoded);
			int index = 1;
			TextBuffer path = new TextBuffer();
			TextBuffer bytes = new TextBuffer();
			JsonWriter json = new JsonWriter(null, new object());
			json.SetInputText(decoded.GetText());
			json.SetUseMasterThread(true);
			json.SetStringProcessingOptions(1);
			json.SetShowXText(true);
			json.ProcessInput();
			// The first member is addressed absolutely as /json/[1]; later ones are reached
			// relative to it, as ../[2], ../[3] and so on, until IsKnownName reports no such
			// member.
			path.SetText("/json/[1]");
			bool found = json.IsKnownName(path.GetText());
			while (found)
			{
				TextBuffer name = new TextBuffer();
				name.SetText(json.GetAbsoluteTimeout());
				string value = json.GetErrorMessage();
				int type = json.OpenRecordFile();
				JwsHeader2.AddHeader(headers, name.GetText(), value, type);
				LogParameter(name.GetText(), value, type);
				// An alg or enc value the header does not recognise stops parsing with 104 or 103,
				// so such tokens never reach decryption.
				if (name.Equal("alg"))
				{
					header.SetKeyAlgName(value);
					if (header.IsUnknownKeyAlg())
					{
						TextBuffer message = new TextBuffer();
						message.Add("Unsupported JWE key encryption algorithm ");
						message.Add(value);
						throw new PgpException(104, message.GetText());
					}
				}
				else if (name.Equal("enc"))
				{
					header.SetEncAlgName(value);
					if (header.IsUnknownEnc())
					{
						TextBuffer message = new TextBuffer();
						message.Add("Unsupported JWE ContentEncryptionAlgorithm.");
						message.Add(value);
						throw new PgpException(103, message.GetText());
					}
				}
				else if (name.Equal("zip"))
				{
					header.SetContentType(value);
				}
				else if (name.Equal("cty"))
				{
					((JwsHeader2)header).SetContentType(value);
				}
				else if (name.Equal("crit"))
				{
					header.SetCritical(value);
				}
				else if (name.Equal("jwk"))
				{
					header.SetJwk(value);
				}
				else if (name.Equal("jku"))
				{
					header.SetJku(value);
				}
				else if (name.Equal("kid"))
				{
					header.SetKeyId(value);
				}
				else if (name.Equal("typ"))
				{
					header.SetHeaderType(value);
				}
				else if (name.Equal("x5c"))
				{
					((JwsHeader2)header).SetX5c(value);
				}
				else if (name.Equal("x5t"))
				{
					header.SetX5t(value);
				}
				else if (name.Equal("x5t#S256"))
				{
					header.SetX5tS256(value);
				}
				else if (name.Equal("x5u"))
				{
					((JwsHeader2)header).SetX5u(value);
				}
				else if (name.Equal("p2s"))
				{
					bytes.Clear();
					XmlSignatureHelper.DecodeBase64UrlString(value, bytes);
					header.SetSalt(bytes.GetBytes());
				}
				else if (name.Equal("p2c"))
				{
					// p2c must parse as an int or 101 is thrown; its range is checked later in
					// DecryptPbes2.
					int count;
					if (!int.TryParse(value, out count))
					{
						throw new PgpException(101, "Invalid p2c header value.");
					}
					header.SetPbes2Count(count);
				}
				else if (name.Equal("iv"))
				{
					bytes.Clear();
					XmlSignatureHelper.DecodeBase64UrlString(value, bytes);
					header.SetIv(bytes.GetBytes());
				}
				else if (name.Equal("tag"))
				{
					bytes.Clear();
					XmlSignatureHelper.DecodeBase64UrlString(value, bytes);
					header.SetTag(bytes.GetBytes());
				}
				else if (name.Equal("apu"))
				{
					bytes.Clear();
					XmlSignatureHelper.DecodeBase64UrlString(value, bytes);
					header.SetApuBytes(bytes.GetBytes());
				}
				else if (name.Equal("apv"))
				{
					bytes.Clear();
					XmlSignatureHelper.DecodeBase64UrlString(value, bytes);
					header.SetApvBytes(bytes.GetBytes());
				}
				else if (name.Equal("epk"))
				{
					header.ReadEphemeralKey(json);
				}
				else
				{
					header.AddHeaderEntry(name.GetText(), value, type);
				}
				index++;
				path.SetText("../[");
				path.Append(index);
				path.Append(']');
				found = json.IsKnownName(path.GetText());
			}
			// Logs the key id and alg once all members are processed.
			LogMessage(((JwsHeader2)header).GetKeyId(), header.GetKeyAlgName());
		}

		/// <summary>
		/// 0 means no compression and maps to an empty name, 1 maps to DEF, and every other value
		/// throws 102.
		/// </summary>
		private string CompressionToName(int algorithm)
		{
			if (algorithm == 0)
			{
				return "";
			}
			if (algorithm == 1)
			{
				return "DEF";
			}
			throw new PgpException(102, "Unsupported compression algorithm.");
		}

		/// <summary>
		/// Inverse of CompressionToName: empty text gives 0, DEF gives 1, and anything else throws
		/// 102.
		/// </summary>
		private int CompressionFromName(string name)
		{
			TextBuffer buffer = new TextBuffer();
			buffer.SetText(name);
			if (buffer.GetLength() <= 0)
			{
				return 0;
			}
			if (buffer.Equal("DEF"))
			{
				return 1;
			}
			throw new PgpException(102, "Unsupported compression algorithm.");
		}

		private bool HasCertificate()
		{
			return certificate != null;
		}

		/// <summary>
		/// Maps the algorithm index to padding: 0 uses no OAEP, 1 uses OAEP with hash id 0 and SHA1
		/// MGF1, and 2 uses OAEP with hash id 2 and SHA256 MGF1. Any other index throws 104 before
		/// the operation is used.
		/// </summary>
		private static void ConfigureRsa(RsaOperation operation, int algorithm)
		{
			if (algorithm == 0)
			{
				operation.SetUseOaep(false);
			}
			else if (algorithm == 1)
			{
				operation.SetUseOaep(true);
				operation.SetHashAlgorithmId(0);
				operation.SetMgf1HashAlgorithm("SHA1");
			}
			else
			{
				if (algorithm != 2)
				{
					throw new PgpException(104, "Invalid EncryptionAlgorithm.");
				}
				operation.SetUseOaep(true);
				operation.SetHashAlgorithmId(2);
				operation.SetMgf1HashAlgorithm("SHA256");
			}
			operation.BoolToBit(false);
		}

		/// <summary>
		/// A content key sized by the header key length is built and processed with the recipient
		/// certificate using the padding from ConfigureRsa; the result is stored as the encrypted
		/// key, and the content key itself then encrypts the payload.
		/// </summary>
		private static void EncryptRsa(CertificateManager2 cert, byte[] payload, JweComponents jwe)
		{
			TextBuffer contentKey = new TextBuffer();
			XmlSignatureHelper.AppendInt(contentKey, jwe.Header.GetKeyLength());
			RsaOperation rsa = new RsaOperation(null, new object());
			rsa.SetRecipientCertificate(cert);
			ConfigureRsa(rsa, jwe.Header.GetKeyId());
			rsa.SetDataBuffer(contentKey.GetBytes());
			rsa.DecryptData();
			jwe.EncryptedKey.SetBytes(rsa.GetResultData());
			JweContentCipher cipher = new JweContentCipher();
			cipher.EncryptContent(contentKey.GetBytes(), payload, jwe);
		}

		/// <summary>
		/// For index 0, an exception from the RSA step is swallowed, and if no key came out, a new
		/// content key of the header's key length is made instead. Decryption then goes on with
		/// that key rather than stopping at the key step; for other indices the exception is
		/// rethrown.
		/// </summary>
		private static byte[] DecryptRsa(CertificateManager2 cert, JweComponents jwe)
		{
			TextBuffer contentKey = new TextBuffer();
			int algorithm = jwe.Header.GetKeyId();
			RsaOperation rsa = new RsaOperation(null, new object());
			rsa.SetKeyCertificate(cert);
			ConfigureRsa(rsa, algorithm);
			rsa.SetDataBuffer(jwe.EncryptedKey.GetBytes());
			try
			{
				rsa.EncryptData();
				contentKey.SetBytes(rsa.GetResultData());
			}
			catch (PgpException ex)
			{
				if (algorithm != 0)
				{
					throw ex;
				}
			}
			if (algorithm == 0 && contentKey.GetLength() == 0)
			{
				XmlSignatureHelper.AppendInt(contentKey, jwe.Header.GetKeyLength());
			}
			JweContentCipher cipher = new JweContentCipher();
			return cipher.DecryptContent(contentKey.GetBytes(), jwe);
		}

		/// <summary>
		/// Builds the Concat KDF inputs: algorithm id, PartyUInfo and PartyVInfo are each a 4-byte
		/// big-endian length followed by the bytes, and SuppPubInfo is the key length in bits.
		/// Index 7 takes its length from the header, 8, 9 and 10 fix it at 16, 24 and 32 bytes, and
		/// any other index leaves it 0. Example: index 9 gives 24 bytes, so SuppPubInfo is 192,
		/// written 00 00 00 C0.
		/// </summary>
		private static void DeriveConcatKdf(EcKeyPair privateKey, EcKeyPair publicKey, JweComponents jwe, TextBuffer result)
		{
			int keyLength = 0;
			TextBuffer algorithmId = new TextBuffer();
			int algorithm = jwe.Header.GetKeyId();
			switch (algorithm)
			{
			case 7:
				keyLength = jwe.Header.GetKeyLength();
				algorithmId.SetText(jwe.Header.GetX5u());
				break;
			case 8:
				keyLength = 16;
				algorithmId.SetText(jwe.Header.GetKeyAlgName());
				break;
			case 9:
				keyLength = 24;
				algorithmId.SetText(jwe.Header.GetKeyAlgName());
				break;
			case 10:
				keyLength = 32;
				algorithmId.SetText(jwe.Header.GetKeyAlgName());
				break;
			default:
				algorithmId.SetText(jwe.Header.GetKeyAlgName());
				break;
			}
			ByteBuffer3 algorithmInfo = new ByteBuffer3();
			byte[] lengthBytes = new byte[4];
			WriteUInt32((uint)algorithmId.GetLength(), lengthBytes, 0);
			algorithmInfo.AddBytes(lengthBytes);
			algorithmInfo.AppendBytes(algorithmId.GetBytes(), algorithmId.GetLength());
			byte[] partyU = jwe.Header.GetApuBytes();
			byte[] partyV = jwe.Header.GetApvBytes();
			ByteBuffer3 partyUInfo = new ByteBuffer3();
			lengthBytes = new byte[4];
			WriteUInt32((uint)partyU.Length, lengthBytes, 0);
			partyUInfo.AddBytes(lengthBytes);
			partyUInfo.AddBytes(partyU);
			ByteBuffer3 partyVInfo = new ByteBuffer3();
			WriteUInt32((uint)partyV.Length, lengthBytes, 0);
			partyVInfo.AddBytes(lengthBytes);
			partyVInfo.AddBytes(partyV);
			lengthBytes = new byte[4];
			WriteUInt32((uint)(keyLength * 8), lengthBytes, 0);
			EccTransform ecc = new EccTransform(null, new object());
			ecc.SetConcatAlgorithmId(algorithmInfo.GetBytes());
			ecc.SetConcatPartyUInfo(partyUInfo.GetBytes());
			ecc.SetConcatPartyVInfo(partyVInfo.GetBytes());
			ecc.SetConcatSuppPubInfo(lengthBytes);
			ecc.SetConcatSuppPrivInfo(null);
			ecc.SetOperationMode(13);
			ecc.SetKeyParams(privateKey);
			ecc.SetRecipientKeyParams(publicKey);
			ecc.ComputeKeyEncryption();
			byte[] derived = ecc.GetOutputData();
			// Only the first keyLength bytes of the KDF output are kept.
			result.Assign(derived, keyLength);
		}

		/// <summary>
		/// Any PgpException from reading the certificate becomes 110; when publicOnly is false, the
		/// key must also pass the IsPublicKeyMissing check.
		/// </summary>
		private static EcKeyPair LoadEcKey(CertificateManager2 cert, bool publicOnly)
		{
			EcKeyPair key = null;
			try
			{
				key = JwsUtil.ReadCertificate(cert);
			}
			catch (PgpException)
			{
				throw new PgpException(110, "Missing or invalid certificate.");
			}
			if (!publicOnly && key.IsPublicKeyMissing())
			{
				throw new PgpException(110, "Certificate must have private key.");
			}
			return key;
		}

		/// <summary>
		/// The ephemeral pair is generated from the recipient key's GetVersion value, and only its
		/// public part goes into the header as epk. With index 7, the derived key is the content
		/// key and the encrypted-key segment is empty. Otherwise a new content key of the header
		/// length is wrapped with AES key wrap under the derived key.
		/// </summary>
		private static void EncryptEcdh(CertificateManager2 cert, byte[] payload, JweComponents jwe)
		{
			EcKeyPair recipientKey = LoadEcKey(cert, true);
			EccTransform ecc = new EccTransform(null, new object());
			ecc.GenerateKeyForCurve(recipientKey.GetVersion());
			EcKeyPair ephemeralKey = ecc.GetKeyParams();
			EcKeyPair ephemeralPublic = new EcKeyPair();
			ephemeralPublic.CopyPublicPartFrom(ephemeralKey);
			TextBuffer sharedKey = new TextBuffer();
			DeriveConcatKdf(ephemeralKey, recipientKey, jwe, sharedKey);
			TextBuffer contentKey = new TextBuffer();
			if (jwe.Header.GetKeyId() == 7)
			{
				contentKey.Assign(sharedKey);
				jwe.EncryptedKey.Clear();
			}
			else
			{
				TextBuffer wrapKey = new TextBuffer();
				XmlSignatureHelper.AppendInt(contentKey, jwe.Header.GetKeyLength());
				wrapKey.Assign(sharedKey);
				AesKeyWrap keyWrap = new AesKeyWrap();
				byte[] wrapped;
				try
				{
					wrapped = keyWrap.Wrap(wrapKey.GetBytes(), contentKey.GetBytes(), 0, contentKey.GetLength());
				}
				catch (Exception ex)
				{
					throw new PgpException(ex, 114, "Error encrypting: Failed to wrap AES key");
				}
				jwe.EncryptedKey.SetBytes(wrapped);
			}
			jwe.Header.SetEphemeralKey(ephemeralPublic);
			JweContentCipher cipher = new JweContentCipher();
			cipher.EncryptContent(contentKey.GetBytes(), payload, jwe);
		}

		/// <summary>
		/// Needs an epk header and a certificate whose private key has the same GetVersion value as
		/// the ephemeral key, else 115 or 110. The KDF pairs the recipient private key with the
		/// sender's ephemeral public key, mirroring EncryptEcdh. Index 7 uses the derived key
		/// directly, and other indices unwrap the encrypted key with it.
		/// </summary>
		private static byte[] DecryptEcdh(CertificateManager2 cert, JweComponents jwe)
		{
			EcKeyPair ephemeralKey = jwe.Header.GetEphemeralKey();
			if (ephemeralKey.IsKeyEmpty())
			{
				throw new PgpException(115, "Error decrypting: The \"epk\" header parameter is not present.");
			}
			TextBuffer sharedKey = new TextBuffer();
			EcKeyPair privateKey = LoadEcKey(cert, false);
			if (privateKey.GetVersion() != ephemeralKey.GetVersion())
			{
				throw new PgpException(110, "Invalid certificate.");
			}
			DeriveConcatKdf(privateKey, ephemeralKey, jwe, sharedKey);
			TextBuffer contentKey = new TextBuffer();
			if (jwe.Header.GetKeyId() == 7)
			{
				contentKey.Assign(sharedKey);
			}
			else
			{
				AesKeyWrap keyWrap = new AesKeyWrap();
				try
				{
					contentKey.SetBytes(keyWrap.Unwrap(sharedKey.GetBytes(), jwe.EncryptedKey.GetBytes(), 0, jwe.EncryptedKey.GetLength()));
				}
				catch (Exception ex)
				{
					throw new PgpException(ex, 115, "Error decrypting: Failed to unwrap AES key.");
				}
			}
			JweContentCipher cipher = new JweContentCipher();
			return cipher.DecryptContent(contentKey.GetBytes(), jwe);
		}

		/// <summary>
		/// The caller's key is the content key; there is no key-management step and no encrypted
		/// key.
		/// </summary>
		private static void EncryptDirect(byte[] key, byte[] payload, JweComponents jwe)
		{
			JweContentCipher cipher = new JweContentCipher();
			cipher.EncryptContent(key, payload, jwe);
		}

		private static byte[] DecryptDirect(byte[] key, JweComponents jwe)
		{
			JweContentCipher cipher = new JweContentCipher();
			return cipher.DecryptContent(key, jwe);
		}

		/// <summary>
		/// The wrapping key size is checked first. For GCM wrap, the content key is encrypted under
		/// the caller key with a 128-bit tag, and the IV and tag are stored in the header's iv and
		/// tag fields; otherwise AES key wrap is used. Either way, the content key itself then
		/// encrypts the payload.
		/// </summary>
		private static void EncryptAesKw(byte[] key, byte[] payload, JweComponents jwe)
		{
			TextBuffer contentKey = new TextBuffer();
			CheckKeySize(key, jwe);
			XmlSignatureHelper.AppendInt(contentKey, jwe.Header.GetKeyLength());
			if (jwe.Header.IsAesGcmKwAlg())
			{
				TextBuffer iv = new TextBuffer();
				XmlSignatureHelper.AppendInt(iv, 12);
				PlainSegmentCollection gcm = new PlainSegmentCollection(null, new object());
				gcm.SetCipherMode(6);
				gcm.SetKey(key);
				gcm.SetIv(iv.GetBytes());
				gcm.SetAdditionalAuthData(null);
				gcm.SetAuthTagLength(128);
				gcm.SetSalt(contentKey.GetBytes());
				gcm.EncryptStream();
				jwe.Header.SetIv(iv.GetBytes());
				jwe.Header.SetTag(gcm.GetAuthTagBytes());
				jwe.EncryptedKey.SetBytes(gcm.GetCipherOutput());
			}
			else
			{
				AesKeyWrap keyWrap = new AesKeyWrap();
				try
				{
					jwe.EncryptedKey.SetBytes(keyWrap.Wrap(key, contentKey.GetBytes(), 0, contentKey.GetLength()));
				}
				catch (Exception ex)
				{
					throw new PgpException(ex, 114, "Error encrypting: Failed to wrap AES key");
				}
			}
			JweContentCipher cipher = new JweContentCipher();
			cipher.EncryptContent(contentKey.GetBytes(), payload, jwe);
		}

		/// <summary>
		/// Mirror of EncryptAesKw: for GCM wrap, the iv and tag headers must be present or 105 is
		/// thrown, and a failed decrypt is rethrown as 115 carrying the cause's message.
		/// </summary>
		private static byte[] DecryptAesKw(byte[] key, JweComponents jwe)
		{
			CheckKeySize(key, jwe);
			TextBuffer contentKey = new TextBuffer();
			if (jwe.Header.IsAesGcmKwAlg())
			{
				byte[] iv = ((JwsHeader2)jwe.Header).GetIv();
				if (iv == null || iv.Length == 0)
				{
					throw new PgpException(105, "Error decrypting: The IV header is not present.");
				}
				byte[] tag = ((JwsHeader2)jwe.Header).GetTag();
				if (tag == null || tag.Length == 0)
				{
					throw new PgpException(105, "Error decrypting: The tag header is not present.");
				}
				PlainSegmentCollection gcm = new PlainSegmentCollection(null, new object());
				gcm.SetCipherMode(6);
				gcm.SetKey(key);
				gcm.SetIv(iv);
				gcm.SetAuthTagBytes(tag);
				gcm.SetAdditionalAuthData(null);
				gcm.SetAuthTagLength(128);
				gcm.SetSalt(jwe.EncryptedKey.GetBytes());
				try
				{
					gcm.DecryptStream();
					contentKey.SetBytes(gcm.GetCipherOutput());
				}
				catch (PgpException ex)
				{
					TextBuffer message = new TextBuffer();
					message.Add("Error decrypting: ");
					message.Add(PgpException.GetMessage(ex));
					throw new PgpException(115, message.GetText());
				}
			}
			else
			{
				AesKeyWrap keyWrap = new AesKeyWrap();
				try
				{
					contentKey.SetBytes(keyWrap.Unwrap(key, jwe.EncryptedKey.GetBytes(), 0, jwe.EncryptedKey.GetLength()));
				}
				catch (Exception unwrapEx)
				{
					throw new PgpException(unwrapEx, 115, "Error decrypting: Failed to unwrap AES key.");
				}
			}
			JweContentCipher cipher = new JweContentCipher();
			return cipher.DecryptContent(contentKey.GetBytes(), jwe);
		}

		/// <summary>
		/// Required key length by algorithm index: 3 or 11 need 16 bytes, 4 or 12 need 24, and
		/// every other index needs 32. A null key or any other length throws 106; for example, a
		/// 24-byte key with index 3 fails.
		/// </summary>
		private static void CheckKeySize(byte[] key, JweComponents jwe)
		{
			int algorithm = jwe.Header.GetKeyId();
			int keyBits;
			if (algorithm == 3 || algorithm == 11)
			{
				keyBits = 128;
			}
			else if (algorithm == 4 || algorithm == 12)
			{
				keyBits = 192;
			}
			else
			{
				keyBits = 256;
			}
			if (key == null || key.Length != keyBits / 8)
			{
				throw new PgpException(106, "Invalid key size.");
			}
		}

		/// <summary>
		/// The salt buffer is filled by AppendInt with saltLength (16 by default). The derived key
		/// wraps a new content key of the header length, and the salt is stored in the header as
		/// p2s.
		/// </summary>
		private static void EncryptPbes2(string password, int saltLength, byte[] payload, JweComponents jwe)
		{
			TextBuffer salt = new TextBuffer();
			TextBuffer derivedKey = new TextBuffer();
			TextBuffer contentKey = new TextBuffer();
			XmlSignatureHelper.AppendInt(salt, saltLength);
			DerivePbes2Key(password, salt.GetBytes(), jwe.Header.GetContentType(), jwe, derivedKey);
			jwe.Header.SetSalt(salt.GetBytes());
			XmlSignatureHelper.AppendInt(contentKey, jwe.Header.GetKeyLength());
			AesKeyWrap keyWrap = new AesKeyWrap();
			try
			{
				jwe.EncryptedKey.SetBytes(keyWrap.Wrap(derivedKey.GetBytes(), contentKey.GetBytes(), 0, contentKey.GetLength()));
			}
			catch (Exception ex)
			{
				throw new PgpException(ex, 114, "Error encrypting: Failed to wrap key with AESKeyWrap.");
			}
			JweContentCipher cipher = new JweContentCipher();
			cipher.EncryptContent(contentKey.GetBytes(), payload, jwe);
		}

		/// <summary>
		/// Both p2c and p2s must be in the header; a count of zero or less, or an empty salt,
		/// throws 105.
		/// </summary>
		private static byte[] DecryptPbes2(string password, JweComponents jwe)
		{
			int iterations = jwe.Header.GetContentType();
			if (iterations <= 0)
			{
				throw new PgpException(105, "Error decrypting: The p2c header is not present.");
			}
			// p2c comes from the token itself, so it is capped well above the counts that senders use
			// (RFC 7518 asks for at least 1000) to keep an untrusted header from tying up PBKDF2.
			if (iterations > 1000000)
			{
				throw new PgpException(105, "Error decrypting: The p2c header value is too large.");
			}
			byte[] salt = jwe.Header.GetSalt();
			if (salt == null || salt.Length == 0)
			{
				throw new PgpException(105, "Error decrypting: The p2s header is not present.");
			}
			TextBuffer derivedKey = new TextBuffer();
			DerivePbes2Key(password, salt, iterations, jwe, derivedKey);
			byte[] contentKey;
			AesKeyWrap keyWrap = new AesKeyWrap();
			try
			{
				contentKey = keyWrap.Unwrap(derivedKey.GetBytes(), jwe.EncryptedKey.GetBytes(), 0, jwe.EncryptedKey.GetLength());
			}
			catch (Exception ex)
			{
				throw new PgpException(ex, 115, "Error decrypting: Failed to unwrap key with AESKeyWrap");
			}
			JweContentCipher cipher = new JweContentCipher();
			return cipher.DecryptContent(contentKey, jwe);
		}

		/// <summary>
		/// The PBKDF2 salt is the alg name bytes, then a zero byte, then the p2s salt. Index 14
		/// uses HMAC-SHA256 for a 16-byte key, 15 uses HMAC-SHA384 for 24 bytes, and any other
		/// index uses HMAC-SHA512 for 32 bytes. A CryptoException2 becomes 114.
		/// </summary>
		private static void DerivePbes2Key(string password, byte[] salt, int iterations, JweComponents jwe, TextBuffer result)
		{
			TextBuffer fullSalt = new TextBuffer();
			string algorithmName = jwe.Header.GetKeyAlgName();
			fullSalt.Append(StringHelper.ToByteArray(algorithmName));
			fullSalt.Append((byte)0);
			fullSalt.Append(salt, salt.Length);
			int algorithm = jwe.Header.GetKeyId();
			string hmacName;
			int keyBits;
			if (algorithm == 14)
			{
				hmacName = "hmacsha256";
				keyBits = 128;
			}
			else if (algorithm == 15)
			{
				hmacName = "hmacsha384";
				keyBits = 192;
			}
			else
			{
				hmacName = "hmacsha512";
				keyBits = 256;
			}
			try
			{
				result.SetBytes(CryptoUtilities.DeriveKeyFromHex(iterations, hmacName, password, fullSalt.GetBytes(), keyBits / 8));
			}
			catch (CryptoException2 ex)
			{
				throw new PgpException(ex, 114, "Error encrypting: Failed to generate password with PBKDF2");
			}
		}

		/// <summary>
		/// Most significant byte first: 128 becomes 00 00 00 80, and 256 becomes 00 00 01 00.
		/// </summary>
		private static void WriteUInt32(uint value, byte[] buffer, int offset)
		{
			buffer[offset] = (byte)(value >> 24 & 255);
			buffer[offset + 1] = (byte)(value >> 16 & 255);
			buffer[offset + 2] = (byte)(value >> 8 & 255);
			buffer[offset + 3] = (byte)(value & 255);
		}

		/// <summary>
		/// Forwards to logSink; this and the two log methods below do nothing when no INameReader
		/// was given to the constructor.
		/// </summary>
		public override void WriteTokenCode(int code, string text)
		{
			if (logSink != null)
			{
				logSink.ReadNameCode(code, text);
			}
		}

		public virtual void LogMessage(string name, string value)
		{
			if (logSink != null)
			{
				logSink.ReadNamePair(name, value);
			}
		}

		/// <summary>
		/// Called once for each protected header member while parsing.
		/// </summary>
		public virtual void LogParameter(string name, string value, int type)
		{
			if (logSink != null)
			{
				logSink.ReadNameEntry(name, value, type);
			}
		}
	}
}
