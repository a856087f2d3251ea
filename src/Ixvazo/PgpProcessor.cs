/*
 * Drives PGP message processing: encrypting, signing, clear-signing and detached signing on the
 * way out, and decrypting, verifying and listing recipients on the way in. Each public operation
 * calls Process with a state code; Process opens the input and output streams (a caller stream, a
 * file, an in-memory buffer or a progress-event adapter), runs an in-memory or streaming encoder
 * or decoder chosen by useMemoryMode, then closes the streams and returns to idle even on failure.
 * Encoding layers literal, signature, compression and encryption packets; decoding walks packet
 * tags recursively through encrypted and compressed containers and checks signatures against
 * hashes of the literal data. Log text, progress, passphrase requests and signature results go to
 * the owner when it implements IRecordWriter2.
 */
namespace Ixvazo
{
	/// <summary>
	/// An instance runs one operation at a time: Process refuses a new one while state is not idle.
	/// The instance is also handed to stream adapters, the armor reader and each key as a callback
	/// target, so those objects can reach back into this state during an operation.
	/// </summary>
	internal sealed class PgpProcessor : PgpHandlerBase, ITimestampSink, IEventRelay
	{
		/// <summary>
		/// Operation codes held in state while Process runs. StateIdle means nothing is running;
		/// any other value makes a second Process call fail with error 129.
		/// </summary>
		private const int StateIdle = 0;
		private const int StateReset = 1;
		private const int StateEncrypt = 2;
		private const int StateSign = 3;
		private const int StateSignAndEncrypt = 4;
		private const int StateDecrypt = 5;
		private const int StateVerify = 6;
		private const int StateDecryptAndVerify = 7;
		private const int StateListRecipients = 8;
		/// <summary>
		/// Packet-group codes for ReadPackets and ProcessPackets. A group is chosen by the tag of
		/// its first packet and stays chosen until the method returns to ParseNone.
		/// </summary>
		private const int ParseNone = 0;
		private const int ParseEncrypted = 1;
		private const int ParseSigned = 2;
		private const int ParseCompressed = 3;
		private const int ParseLiteral = 4;
		private const int ParseOnePassSigned = 5;
		/// <summary>
		/// Outcomes that VerifySignature hands to OnSignatureResult. SignatureValidKeyFlagged
		/// replaces SignatureValid when the signer's public key ring reports that key id as
		/// expired.
		/// </summary>
		private const int SignatureValid = 0;
		private const int SignatureInvalid = 1;
		private const int SignatureKeyNotFound = 2;
		private const int SignatureValidKeyFlagged = 3;
		/// <summary>
		/// Thresholds compared with logLevel. LogInfo needs 1 or more and LogVerbose 2 or more;
		/// LogDebug and the detailed packet dumps test the literal 3 instead of a named level.
		/// </summary>
		private const int LogLevelNone = 0;
		private const int LogLevelInfo = 1;
		private const int LogLevelVerbose = 2;
		/// <summary>
		/// Bits tested by ApplyFlags. For example, SetFlags(5) sets bits 1 and 4, which turns on
		/// autoCompression and autoHash and leaves autoEncryption off.
		/// </summary>
		private const int FlagAutoCompression = 1;
		private const int FlagAutoEncryption = 2;
		private const int FlagAutoHash = 4;
		private bool detached;
		private bool clearSigned;
		private bool armored;
		private bool overwrite;
		/// <summary>
		/// True when CloseStreams must close inputStream and set it to null. OpenStreams sets it
		/// for every stream it creates; for a caller-supplied stream it copies
		/// closeInputAfterProcess.
		/// </summary>
		private bool ownsInputStream;
		private bool ownsOutputStream;
		private bool useMemoryMode;
		private bool autoSelectDsaHash;
		private bool autoCompression;
		private bool autoEncryption;
		private bool autoHash;
		private bool readFromProgressEvent;
		private bool writeToProgressEvent;
		/// <summary>
		/// Passed to NotifyProgress through a one-element array by ReportReadProgress, and reset to
		/// false by InitializeDefaults and OpenStreams.
		/// </summary>
		private bool readFinished;
		private bool allowEmptyInput;
		private bool splitHeaders;
		/// <summary>
		/// Chooses whether literal data is parsed again as nested packets while decoding. Process
		/// sets it from recursiveDecryptMode 1 or 2; for mode 0 the decoders set it from the armor
		/// headers.
		/// </summary>
		private bool recursiveDecode;
		private bool allowOldPacketType;
		private bool forceV3Signature;
		/// <summary>
		/// Selects the integrity-protected data packet over the plain encrypted packet when
		/// encoding. SelectAlgorithms can set it to false, and only InitializeDefaults sets it back
		/// to true.
		/// </summary>
		private bool useIntegrityProtection;
		private bool requireIntegrityProtected;
		private bool deleteOutputOnError;
		/// <summary>
		/// Keys with secret material are used for signing, and FindDecryptionKey also searches this
		/// list for session-key decryption.
		/// </summary>
		private ObjectList signingKeys = new ObjectList();
		private ObjectList recipientKeys = new ObjectList();
		/// <summary>
		/// Searched by FindVerificationKey, which needs each candidate to have a public key ring.
		/// </summary>
		private ObjectList verificationKeys = new ObjectList();
		/// <summary>
		/// Armor header key/value pairs. Encoders copy them into the armor; decoders first clear
		/// the list and then refill it from the headers of the message read.
		/// </summary>
		private ObjectList headers = new ObjectList();
		private TextBuffer defaultHashAlgorithm = new TextBuffer();
		private TextBuffer passphrase = new TextBuffer();
		private TextBuffer defaultEncryptionAlgorithm = new TextBuffer();
		private TextBuffer defaultCompressionAlgorithm = new TextBuffer();
		private TextBuffer inputMessage = new TextBuffer();
		private TextBuffer outputMessage = new TextBuffer();
		private TextBuffer inputFile = new TextBuffer();
		private TextBuffer outputFile = new TextBuffer();
		/// <summary>
		/// Holds either a path to a file that the decoders read at decode time, or the signature
		/// bytes themselves. Base64 text is decoded by SetDetachedSignatureData. Verification
		/// clears it after use, so it serves a single operation.
		/// </summary>
		private TextBuffer detachedSignatureData = new TextBuffer();
		private TextBuffer publicKeyringFile = new TextBuffer();
		private TextBuffer secretKeyringFile = new TextBuffer();
		private TextBuffer signingHashAlgorithm = new TextBuffer();
		private TextBuffer encryptionAlgorithm = new TextBuffer();
		private TextBuffer compressionAlgorithm = new TextBuffer();
		private TextBuffer pgpZipDir = new TextBuffer();
		private TextBuffer fileName = new TextBuffer();
		/// <summary>
		/// A stream supplied by the caller and not owned stays here for the next operation. An
		/// owned stream is set back to null by CloseStreams.
		/// </summary>
		private ByteStream2 inputStream;
		private ByteStream2 outputStream;
		/// <summary>
		/// Set only when the constructor's owner implements IRecordWriter2. Every notification
		/// method does nothing while it is null.
		/// </summary>
		private IRecordWriter2 eventSink;
		/// <summary>
		/// Archives the pgpZipDir directory into the input before encoding, and extracts the
		/// decoded output into it after decoding.
		/// </summary>
		private DataSink pgpZip;
		private bool closeInputAfterProcess;
		private bool closeOutputAfterProcess;
		private int logLevel;
		private bool requireValidSignature;
		private int compressionLevel;
		private bool requireEncryption;
		private bool requireSignature;
		private bool signatureVerified;
		private bool messageDecrypted;
		/// <summary>
		/// Holds a State code while Process runs. The finally block in Process always returns it to
		/// StateIdle.
		/// </summary>
		private int state;
		/// <summary>
		/// Input size used for percentages. It is -1 when the stream throws while the size is being
		/// read, and UpdateProgress then reports -1 percent.
		/// </summary>
		private long totalBytes;
		private long processedBytes;
		/// <summary>
		/// Bytes counted since the last progress event. ThrottleProgress raises an event once this
		/// reaches progressThreshold and then resets it to 0.
		/// </summary>
		private long pendingProgressBytes;
		private int progressThreshold;
		private int flags;
		/// <summary>
		/// 0 lets the decoders decide from the armor headers, 1 forces recursive decoding of
		/// literal data, and 2 turns it off.
		/// </summary>
		private int recursiveDecryptMode;
		private int keySelectionMethod;
		/// <summary>
		/// Fields set here and not in InitializeDefaults keep their values across Reset: memory
		/// mode, old packet type, V3 signatures, the require flags, deleteOutputOnError,
		/// keySelectionMethod, stream closing, recursiveDecryptMode and progressThreshold.
		/// </summary>
		public PgpProcessor(object owner, object context) : base(context)
		{
			// An owner that does not implement IRecordWriter2 leaves eventSink null, so all events
			// and log text are dropped silently.
			if (owner is IRecordWriter2)
			{
				eventSink = (IRecordWriter2)owner;
			}
			pgpZip = new DataSink(owner, context);
			useMemoryMode = false;
			allowOldPacketType = false;
			forceV3Signature = false;
			recursiveDecode = false;
			requireEncryption = false;
			requireSignature = false;
			requireIntegrityProtected = false;
			deleteOutputOnError = false;
			keySelectionMethod = 2;
			closeInputAfterProcess = true;
			closeOutputAfterProcess = true;
			recursiveDecryptMode = 0;
			progressThreshold = 0;
			pendingProgressBytes = 0L;
			InitializeDefaults();
		}
		public bool IsArmored()
		{
			return armored;
		}
		public void SetArmored(bool value)
		{
			armored = value;
		}
		/// <summary>
		/// Returns the clear-signed flag stored by SetClearSigned.
		/// </summary>
		public bool GetSyncLock()
		{
			return clearSigned;
		}
		public void SetClearSigned(bool value)
		{
			clearSigned = value;
		}
		/// <summary>
		/// Returns the compression algorithm that SelectAlgorithms chose, falling back to the
		/// default when none is set. The field is empty after a reset and before the first encode.
		/// </summary>
		public string GetCompressionAlgorithm()
		{
			if (compressionAlgorithm.GetLength() > 0)
			{
				return compressionAlgorithm.GetText();
			}
			return GetDefaultCompressionAlgorithm();
		}
		public string GetDefaultCompressionAlgorithm()
		{
			return defaultCompressionAlgorithm.GetText();
		}
		public void SetDefaultCompressionAlgorithm(string value)
		{
			defaultCompressionAlgorithm.SetText(value);
		}
		/// <summary>
		/// Returns the detached-signature flag stored by SetDetached.
		/// </summary>
		public bool IsPlatformSecurityEnabled()
		{
			return detached;
		}
		public void SetDetached(bool value)
		{
			detached = value;
		}
		public string GetPassphrase()
		{
			return passphrase.GetText();
		}
		public void SetPassphrase(string value)
		{
			passphrase.SetText(value);
		}
		/// <summary>
		/// Returns the effective encryption algorithm name, falling back to the default when
		/// SelectAlgorithms has not set one. WriteSessionKeys, EncryptPackets and
		/// CreateSessionKeyPackets read the cipher through this method.
		/// </summary>
		public string IsWindowsPlatform()
		{
			if (encryptionAlgorithm.GetLength() > 0)
			{
				return encryptionAlgorithm.GetText();
			}
			return GetDefaultEncryptionAlgorithm();
		}
		public string GetDefaultEncryptionAlgorithm()
		{
			return defaultEncryptionAlgorithm.GetText();
		}
		public void SetDefaultEncryptionAlgorithm(string value)
		{
			defaultEncryptionAlgorithm.SetText(value);
		}
		public bool IsOverwrite()
		{
			return overwrite;
		}
		public void SetOverwrite(bool value)
		{
			overwrite = value;
		}
		/// <summary>
		/// Stores the raw bits and decodes them at once into the three auto-selection booleans that
		/// SelectAlgorithms reads.
		/// </summary>
		public void SetFlags(int value)
		{
			flags = value;
			ApplyFlags(flags);
		}
		public int GetConfiguration()
		{
			return flags;
		}
		public bool IsAllowOldPacketType()
		{
			return allowOldPacketType;
		}
		public void SetAllowOldPacketType(bool value)
		{
			allowOldPacketType = value;
		}
		public bool IsForceV3Signature()
		{
			return forceV3Signature;
		}
		public void SetForceV3Signature(bool value)
		{
			forceV3Signature = value;
		}
		public bool IsRequireIntegrityProtected()
		{
			return requireIntegrityProtected;
		}
		public void SetRequireIntegrityProtected(bool value)
		{
			requireIntegrityProtected = value;
		}
		public bool IsRequireEncryption()
		{
			return requireEncryption;
		}
		public void SetRequireEncryption(bool value)
		{
			requireEncryption = value;
		}
		public bool IsRequireSignature()
		{
			return requireSignature;
		}
		public void SetRequireSignature(bool value)
		{
			requireSignature = value;
		}
		public int GetKeySelectionMethod()
		{
			return keySelectionMethod;
		}
		public void SetKeySelectionMethod(int value)
		{
			keySelectionMethod = value;
		}
		public ObjectList GetSigningKeys()
		{
			return signingKeys;
		}
		public ObjectList GetHeaders()
		{
			return headers;
		}
		public ObjectList GetRecipientKeys()
		{
			return recipientKeys;
		}
		public ObjectList GetVerificationKeys()
		{
			return verificationKeys;
		}
		public byte[] GetInputMessage()
		{
			return inputMessage.GetBytes();
		}
		public void SetInputMessage(byte[] value)
		{
			inputMessage.SetBytes(value);
		}
		public byte[] GetOutputMessage()
		{
			return outputMessage.GetBytes();
		}
		public void SetOutputMessage(byte[] value)
		{
			outputMessage.SetBytes(value);
		}
		/// <summary>
		/// Returns the inputFile path. OpenStreams reads it as the message input, or writes it as
		/// the PGPZip archive when pgpZipDir is set for an encode.
		/// </summary>
		public string GetTempFilePath()
		{
			return inputFile.GetText();
		}
		public void SetTempFilePath(string value)
		{
			inputFile.SetText(value);
		}
		public string GetOutputFilePath()
		{
			return outputFile.GetText();
		}
		public void SetOutputFilePath(string value)
		{
			outputFile.SetText(value);
		}
		public string GetDefaultHashAlgorithm()
		{
			return defaultHashAlgorithm.GetText();
		}
		public void SetDefaultHashAlgorithm(string value)
		{
			defaultHashAlgorithm.SetText(value);
		}
		/// <summary>
		/// Returns the hash that SelectAlgorithms settled on, or the default when it has not run
		/// since the last reset.
		/// </summary>
		public string GetSigningHashAlgorithm()
		{
			if (signingHashAlgorithm.GetLength() > 0)
			{
				return signingHashAlgorithm.GetText();
			}
			return GetDefaultHashAlgorithm();
		}
		/// <summary>
		/// A value that starts with two letters or digits and that
		/// PgpCryptoHelper.IsValidPathFormat does not accept as a path is treated as base64 and
		/// replaced by its decoded bytes. Any other value is stored as given, for example a path
		/// that the decoders later read as a file.
		/// </summary>
		public void SetDetachedSignatureData(string value)
		{
			detachedSignatureData.SetText(value);
			if (detachedSignatureData.GetLength() >= 2 && PgpCryptoHelper.IsAlphanumeric(detachedSignatureData.GetCharAt(0))
				&& PgpCryptoHelper.IsAlphanumeric(detachedSignatureData.GetCharAt(1)) && !PgpCryptoHelper.IsValidPathFormat(detachedSignatureData.GetText()))
			{
				detachedSignatureData.Clear();
				PgpCryptoHelper.AppendBase64Decoded(value, detachedSignatureData);
			}
		}
		public int GetLogLevel()
		{
			return logLevel;
		}
		public void SetLogLevel(int value)
		{
			logLevel = value;
		}
		public void Decrypt()
		{
			// Runs StateDecrypt. Session keys are recovered, but signatures are not checked; a
			// signature packet only raises error 119 as an event, without throwing.
			Process(StateDecrypt);
		}
		public void DecryptAndVerify()
		{
			// Runs StateDecryptAndVerify, the only decoding state that both recovers session keys
			// and verifies signatures.
			Process(StateDecryptAndVerify);
		}
		public void Encrypt()
		{
			// Runs StateEncrypt. The encoders add signatures only in StateSign and
			// StateSignAndEncrypt, so this state only compresses and encrypts.
			Process(StateEncrypt);
		}
		/// <summary>
		/// Runs StateListRecipients. Each recipient is reported through OnRecipientInfo, and
		/// decoding goes no further than the first encrypted data packet without recovering a
		/// session key.
		/// </summary>
		public void DecryptSkipVerify()
		{
			Process(StateListRecipients);
		}
		/// <summary>
		/// Goes through Process, so a reset is refused while another operation runs. It restores
		/// defaults without opening or closing any stream.
		/// </summary>
		public void Reset()
		{
			Process(StateReset);
		}
		/// <summary>
		/// A stream set here takes priority over InputFile and InputMessage, but
		/// readFromProgressEvent overrides it. It is closed afterwards only when
		/// closeInputAfterProcess is true.
		/// </summary>
		public void SetInputStream(ByteStream2 value)
		{
			inputStream = value;
		}
		public void SetOutputStream(ByteStream2 value)
		{
			outputStream = value;
		}
		/// <summary>
		/// Runs StateSign. The encoders encrypt only in StateEncrypt and StateSignAndEncrypt, so
		/// this state signs without encrypting.
		/// </summary>
		public void EncryptAndSign()
		{
			Process(StateSign);
		}
		/// <summary>
		/// Runs StateSignAndEncrypt. When SetDetached(true) was called, the in-memory path writes
		/// only detached signatures and skips compression and encryption.
		/// </summary>
		public void SignDetached()
		{
			Process(StateSignAndEncrypt);
		}
		/// <summary>
		/// Runs StateVerify, which checks signatures without recovering any session key. When
		/// detachedSignatureData is set, it supplies the signature and the input is treated as the
		/// signed content.
		/// </summary>
		public void DecryptDetached()
		{
			Process(StateVerify);
		}
		public string ConfigureOption(ConfigProperty property)
		{
			return ApplyConfigProperty(property);
		}
		/// <summary>
		/// Each recognized name is a getter when the property has no value and returns the current
		/// setting as text, with booleans as True or False. Otherwise it is a setter and returns an
		/// empty string. Names not listed here go to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			// DetachedSignatureData can only be written. A valueless query of it matches none of
			// the names below and ends in the base class.
			if (property.IsNamed("DetachedSignatureData") && !property.IsValueless())
			{
				SetDetachedSignatureData(property.GetRawValue());
			}
			else if (property.IsNamed("VersionHeader"))
			{
				if (property.IsValueless())
				{
					return PgpCryptoHelper.GetProductInfo();
				}
				// The version header lives in PgpCryptoHelper's static state, so setting it here
				// changes it for every instance in the process.
				PgpCryptoHelper.SetProductInfo(property.GetRawValue());
			}
			else if (property.IsNamed("KeyIdLength"))
			{
				if (property.IsValueless())
				{
					string value = PgpCryptoHelper.paddingBlockFactor.ToString();
					return value == null ? "" : value;
				}
				// Only 8 is kept as given; any other number becomes 4. The value is static and
				// shared by every instance.
				PgpCryptoHelper.paddingBlockFactor = (property.GetIntValue() == 8) ? 8 : 4;
			}
			else if (property.IsNamed("CloseInputStreamAfterProcess") || property.IsNamed("CloseInputStreamAfterProcessing"))
			{
				if (property.IsValueless())
				{
					string value = closeInputAfterProcess.ToString();
					return value == null ? "" : value;
				}
				// When false, a caller-supplied input stream is not owned and is left open by
				// CloseStreams.
				closeInputAfterProcess = property.GetBooleanValue();
			}
			else if (property.IsNamed("CloseOutputStreamAfterProcess") || property.IsNamed("CloseOutputStreamAfterProcessing"))
			{
				if (property.IsValueless())
				{
					string value = closeOutputAfterProcess.ToString();
					return value == null ? "" : value;
				}
				closeOutputAfterProcess = property.GetBooleanValue();
			}
			else if (property.IsNamed("RequireValidSignature"))
			{
				if (property.IsValueless())
				{
					string value = requireValidSignature.ToString();
					return value == null ? "" : value;
				}
				requireValidSignature = property.GetBooleanValue();
			}
			else if (property.IsNamed(""))
			{
				if (property.IsValueless())
				{
					return GetPassphrase();
				}
				SetPassphrase(property.GetRawValue());
			}
			else if (property.IsNamed("LogLevel"))
			{
				if (property.IsValueless())
				{
					string value = logLevel.ToString();
					return value == null ? "" : value;
				}
				logLevel = property.GetIntValue();
			}
			else if (property.IsNamed("CompressionLevel"))
			{
				if (property.IsValueless())
				{
					string value = compressionLevel.ToString();
					return value == null ? "" : value;
				}
				// Passed to CompressedDataPacket.EnsureAvailable by both encoders.
				// InitializeDefaults sets it back to 4.
				compressionLevel = property.GetIntValue();
			}
			else if (property.IsNamed("UseMemoryMode"))
			{
				if (property.IsValueless())
				{
					string value = useMemoryMode.ToString();
					return value == null ? "" : value;
				}
				// Selects EncodeInMemory and DecodeInMemory over the streaming versions for every
				// later operation. Reset does not change it.
				useMemoryMode = property.GetBooleanValue();
			}
			else if (property.IsNamed("PublicKeyringFile"))
			{
				if (property.IsValueless())
				{
					return publicKeyringFile.GetText();
				}
				publicKeyringFile.SetText(property.GetRawValue());
			}
			else if (property.IsNamed("SecretKeyringFile"))
			{
				if (property.IsValueless())
				{
					return secretKeyringFile.GetText();
				}
				secretKeyringFile.SetText(property.GetRawValue());
			}
			else if (property.IsNamed("AutoSelectDSASignatureHashAlgorithm") || property.IsNamed("EnsureValidDSASignatureHashAlgorithm"))
			{
				if (property.IsValueless())
				{
					string value = autoSelectDsaHash.ToString();
					return value == null ? "" : value;
				}
				// Turns on the per-key SelectHashAlgorithm pass in SelectAlgorithms. It is true
				// after InitializeDefaults.
				autoSelectDsaHash = property.GetBooleanValue();
			}
			else if (property.IsNamed("PGPZipDir"))
			{
				if (property.IsValueless())
				{
					return pgpZipDir.GetText();
				}
				// When non-empty, encodes archive this directory first and decodes extract into it
				// after the output is closed.
				pgpZipDir.SetText(property.GetRawValue());
			}
			else if (property.IsNamed("ReadFromProgressEvent"))
			{
				if (property.IsValueless())
				{
					string value = readFromProgressEvent.ToString();
					return value == null ? "" : value;
				}
				// When true, OpenStreams replaces any input with a ReadStreamAdapter bound to this
				// instance, even a stream the caller supplied.
				readFromProgressEvent = property.GetBooleanValue();
			}
			else if (property.IsNamed("WriteToProgressEvent"))
			{
				if (property.IsValueless())
				{
					string value = writeToProgressEvent.ToString();
					return value == null ? "" : value;
				}
				// When true, OpenStreams replaces any output with a WriteStreamAdapter, and the
				// existing-output-file check is skipped.
				writeToProgressEvent = property.GetBooleanValue();
			}
			else if (property.IsNamed("ProgressEventThreshold"))
			{
				if (property.IsValueless())
				{
					string value = progressThreshold.ToString();
					return value == null ? "" : value;
				}
				// The initial 0 makes every progress call reach NotifyProgress. Larger values
				// batch events until that many bytes have been counted.
				progressThreshold = property.GetIntValue();
			}
			else if (property.IsNamed("AllowEmptyInput"))
			{
				if (property.IsValueless())
				{
					string value = allowEmptyInput.ToString();
					return value == null ? "" : value;
				}
				allowEmptyInput = property.GetBooleanValue();
			}
			else if (property.IsNamed("UseFipsCompliantAlgorithms"))
			{
				if (property.IsValueless())
				{
					string value = PgpCryptoHelper.IsFipsMode().ToString();
					return value == null ? "" : value;
				}
				// FIPS mode is static PgpCryptoHelper state, so this call changes it for every
				// instance.
				PgpCryptoHelper.SetFipsMode(property.GetBooleanValue());
			}
			else if (property.IsNamed("RecursiveDecryptMode"))
			{
				if (property.IsValueless())
				{
					string value = recursiveDecryptMode.ToString();
					return value == null ? "" : value;
				}
				// Read by Process at the start of each decode; see the field for the meaning of 0,
				// 1 and 2.
				recursiveDecryptMode = property.GetIntValue();
			}
			else if (property.IsNamed("SplitHeaders"))
			{
				if (property.IsValueless())
				{
					return splitHeaders.ToString() ?? "";
				}
				splitHeaders = property.GetBooleanValue();
			}
			else if (property.IsNamed("AllowOldPacketType"))
			{
				if (property.IsValueless())
				{
					string value = this.IsAllowOldPacketType().ToString();
					return value == null ? "" : value;
				}
				SetAllowOldPacketType(property.GetBooleanValue());
			}
			else if (property.IsNamed("ForceV3Signature"))
			{
				if (property.IsValueless())
				{
					string value = IsForceV3Signature().ToString();
					return value == null ? "" : value;
				}
				SetForceV3Signature(property.GetBooleanValue());
			}
			else if (property.IsNamed("RequireIntegrityProtectedPacket"))
			{
				if (property.IsValueless())
				{
					string value = IsRequireIntegrityProtected().ToString();
					return value == null ? "" : value;
				}
				SetRequireIntegrityProtected(property.GetBooleanValue());
			}
			else if (property.IsNamed("DeleteOutputFileOnError"))
			{
				if (property.IsValueless())
				{
					string value = deleteOutputOnError.ToString();
					return value == null ? "" : value;
				}
				// When true, a failed operation deletes an output file that OpenStreams opened
				// from outputFile.
				deleteOutputOnError = property.GetBooleanValue();
			}
			else if (property.IsNamed("RequireEncryption"))
			{
				if (property.IsValueless())
				{
					string value = IsRequireEncryption().ToString();
					return value == null ? "" : value;
				}
				SetRequireEncryption(property.GetBooleanValue());
			}
			else if (property.IsNamed("RequireSignature"))
			{
				if (property.IsValueless())
				{
					string value = IsRequireSignature().ToString();
					return value == null ? "" : value;
				}
				SetRequireSignature(property.GetBooleanValue());
			}
			else if (property.IsNamed("Filename"))
			{
				if (property.IsValueless())
				{
					string value = fileName.GetText();
					return value == null ? "" : value;
				}
				fileName.SetText(property.GetRawValue());
			}
			else if (property.IsNamed("KeySelectionMethod"))
			{
				if (property.IsValueless())
				{
					string value = GetKeySelectionMethod().ToString();
					return value == null ? "" : value;
				}
				// Passed unchanged to the key methods that build one-pass, signature and
				// session-key packets. The constructor sets it to 2, and Reset leaves it alone.
				SetKeySelectionMethod(property.GetIntValue());
			}
			else if (property.IsNamed("UsePlatformAES"))
			{
				if (property.IsValueless())
				{
					string value = PgpCryptoHelper.IsElGamalAllowed().ToString();
					return value == null ? "" : value;
				}
				// This name reads and writes PgpCryptoHelper's static ElGamal-allowed setting,
				// shared by every instance.
				PgpCryptoHelper.SetElGamalAllowed(property.GetBooleanValue());
			}
			else
			{
				return base.ApplyConfigProperty(property);
			}
			return "";
		}
		/// <summary>
		/// Steps always run in this order: mark the state, open streams unless resetting, dispatch,
		/// report any PgpException through OnError, close streams with the failure flag, return to
		/// idle, then rethrow. The streams and state are released even when encoding or decoding
		/// throws.
		/// </summary>
		private void Process(int operation)
		{
			// A call made from an event handler during an operation lands here and fails with 129,
			// so operations never nest on one instance.
			if (state != StateIdle)
			{
				throw new PgpException(129, PgpCryptoHelper.GetErrorDescription(129));
			}
			PgpException error = null;
			try
			{
				// State must be set before OpenStreams, because OpenStreams, SelectAlgorithms and
				// every encoder and decoder read it to decide between signing, encrypting,
				// verifying and decrypting.
				state = operation;
				if (state != StateIdle && state != StateReset)
				{
					OpenStreams();
				}
				switch (state)
				{
					case StateIdle:
						InitializeDefaults();
						break;

					case StateReset:
						InitializeDefaults();
						break;

					// The three encode cases share one body. What differs (sign, encrypt,
					// detached) is read back from state inside SelectAlgorithms and the encoders.
					case StateEncrypt:
						LogInfo("Starting PGP message encoding");
						SelectAlgorithms();
						if (useMemoryMode)
						{
							EncodeInMemory();
						}
						else
						{
							EncodeStreaming();
						}
						LogInfo("Finished PGP message encoding");
						break;

					case StateSign:
						LogInfo("Starting PGP message encoding");
						SelectAlgorithms();
						if (useMemoryMode)
						{
							EncodeInMemory();
						}
						else
						{
							EncodeStreaming();
						}
						LogInfo("Finished PGP message encoding");
						break;

					case StateSignAndEncrypt:
						LogInfo("Starting PGP message encoding");
						SelectAlgorithms();
						if (useMemoryMode)
						{
							EncodeInMemory();
						}
						else
						{
							EncodeStreaming();
						}
						LogInfo("Finished PGP message encoding");
						break;

					case StateDecrypt:
						LogInfo("Starting PGP message decoding");
						// Mode 2 forces recursive decoding off and mode 1 forces it on. Mode 0
						// leaves recursiveDecode unset here, and DecodeStreaming or DecodeInMemory
						// then sets it from the headers.
						if (recursiveDecryptMode == 2)
						{
							recursiveDecode = false;
						}
						else if (recursiveDecryptMode == 1)
						{
							recursiveDecode = true;
						}
						// Cleared before decoding so that CheckRequirements sees only what this
						// run achieved.
						signatureVerified = false;
						messageDecrypted = false;
						if (useMemoryMode)
						{
							DecodeInMemory();
						}
						else
						{
							DecodeStreaming();
						}
						CheckRequirements(state);
						LogInfo("Finished PGP message decoding");
						break;

					case StateVerify:
						LogInfo("Starting PGP message decoding");
						if (recursiveDecryptMode == 2)
						{
							recursiveDecode = false;
						}
						else if (recursiveDecryptMode == 1)
						{
							recursiveDecode = true;
						}
						signatureVerified = false;
						messageDecrypted = false;
						if (useMemoryMode)
						{
							DecodeInMemory();
						}
						else
						{
							DecodeStreaming();
						}
						CheckRequirements(state);
						LogInfo("Finished PGP message decoding");
						break;

					case StateDecryptAndVerify:
						LogInfo("Starting PGP message decoding");
						if (recursiveDecryptMode == 2)
						{
							recursiveDecode = false;
						}
						else if (recursiveDecryptMode == 1)
						{
							recursiveDecode = true;
						}
						signatureVerified = false;
						messageDecrypted = false;
						if (useMemoryMode)
						{
							DecodeInMemory();
						}
						else
						{
							DecodeStreaming();
						}
						CheckRequirements(state);
						LogInfo("Finished PGP message decoding");
						break;

					case StateListRecipients:
						LogInfo("Starting PGP message decoding");
						if (recursiveDecryptMode == 2)
						{
							recursiveDecode = false;
						}
						else if (recursiveDecryptMode == 1)
						{
							recursiveDecode = true;
						}
						signatureVerified = false;
						messageDecrypted = false;
						if (useMemoryMode)
						{
							DecodeInMemory();
						}
						else
						{
							DecodeStreaming();
						}
						CheckRequirements(state);
						LogInfo("Finished PGP message decoding");
						break;
				}
			}
			catch (PgpException ex)
			{
				error = ex;
			}
			finally
			{
				if (error != null)
				{
					OnError(error.GetErrorCode(), error.GetErrorMessage());
				}
				if (state != StateIdle && state != StateReset)
				{
					// The failure flag lets CloseStreams delete a partial output file when
					// deleteOutputOnError is set.
					CloseStreams(error != null);
				}
				state = StateIdle;
			}
			// Rethrown only after cleanup, so the caller sees the original error once the instance
			// is idle again.
			if (error != null)
			{
				throw error;
			}
		}
		/// <summary>
		/// Restores most settings, clears keys, headers and buffers, and sets the default algorithm
		/// names and keyring file names. It also runs on construction. Fields set only in the
		/// constructor, detachedSignatureData and the stream fields are left as they are.
		/// </summary>
		private void InitializeDefaults()
		{
			state = StateIdle;
			detached = false;
			clearSigned = false;
			defaultHashAlgorithm.SetText("SHA256");
			passphrase.Clear();
			defaultEncryptionAlgorithm.SetText("AES128");
			defaultCompressionAlgorithm.SetText("zip");
			inputMessage.Clear();
			outputMessage.Clear();
			inputFile.Clear();
			outputFile.Clear();
			publicKeyringFile.SetText("pubring.gpg");
			secretKeyringFile.SetText("secring.gpg");
			signingHashAlgorithm.Clear();
			encryptionAlgorithm.Clear();
			compressionAlgorithm.Clear();
			pgpZipDir.Clear();
			pgpZip.Reset();
			fileName.Clear();
			armored = false;
			overwrite = false;
			recipientKeys.Clear();
			signingKeys.Clear();
			verificationKeys.Clear();
			headers.Clear();
			ownsInputStream = false;
			ownsOutputStream = false;
			logLevel = LogLevelInfo;
			requireValidSignature = true;
			compressionLevel = 4;
			totalBytes = 0L;
			processedBytes = 0L;
			pendingProgressBytes = 0L;
			autoSelectDsaHash = true;
			flags = 0;
			autoCompression = false;
			autoEncryption = false;
			autoHash = false;
			readFromProgressEvent = false;
			writeToProgressEvent = false;
			readFinished = false;
			allowEmptyInput = false;
			splitHeaders = true;
			useIntegrityProtection = true;
			signatureVerified = false;
			messageDecrypted = false;
		}
		/// <summary>
		/// Resolves one input and one output, each in this order of priority: progress-event
		/// adapter, caller stream, file, then in-memory buffer. It records ownership for
		/// CloseStreams and resets the progress counters. For encodes with pgpZipDir, it first
		/// archives the directory into the input.
		/// </summary>
		private void OpenStreams()
		{
			TextBuffer message = new TextBuffer();
			totalBytes = processedBytes = 0L;
			pendingProgressBytes = 0L;
			readFinished = false;
			// PgpCryptoHelper.IsValidPathFormat serves here as the existing-file test. The check
			// applies only when output will go to outputFile, that is, with no progress-event
			// output, no caller stream and Overwrite false.
			if (!writeToProgressEvent && outputStream == null && outputFile.GetLength() > 0 && !overwrite && PgpCryptoHelper.IsValidPathFormat(outputFile.GetText()))
			{
				throw new PgpException(135, "OutputFile already exists and Overwrite is False.");
			}
			if (pgpZipDir.GetLength() > 0)
			{
				// Archiving happens only for the encode states. The archive goes to inputFile when
				// that is set, or else into inputMessage, which then becomes the message input
				// below.
				if (state == StateEncrypt || state == StateSign || state == StateSignAndEncrypt)
				{
					if (inputFile.GetLength() > 0 && !overwrite && PgpCryptoHelper.IsValidPathFormat(inputFile.GetText()))
					{
						throw new PgpException(135, "PGPZip temp file already exists and Overwrite is False.");
					}
					pgpZip.Reset();
					// The archive helper gets the same overwrite setting as the output file.
					pgpZip.SetStreamEnabled(overwrite);
					message.SetText("Starting to compress PGPZip files \"");
					message.Add(pgpZipDir.GetText());
					message.Add("\" to ");
					if (inputFile.GetLength() > 0)
					{
						pgpZip.SetArchiveFile(inputFile.GetText());
						message.Add("\"");
						message.Add(inputFile.GetText());
						message.Add("\"");
					}
					else
					{
						inputMessage.Clear();
						pgpZip.SetTarget(inputMessage);
						message.Add("memory");
					}
					LogInfo(message.GetText());
					pgpZip.ProcessPatterns(pgpZipDir.GetText());
					pgpZip.ValidateEntries();
					LogInfo("Finished compressing PGPZip files");
				}
			}
			// Both flags start false so that a failure while opening leaves nothing marked for
			// CloseStreams to close.
			ownsInputStream = (ownsOutputStream = false);
			if (readFromProgressEvent)
			{
				LogVerbose("Starting to read data from Progress event");
				inputStream = new ReadStreamAdapter(this);
				ownsInputStream = true;
			}
			else if (inputStream == null)
			{
				if (inputFile.GetLength() > 0)
				{
					try
					{
						LogInfo("Starting to read data from \"" + inputFile.GetText() + "\"");
						inputStream = new FileInputStream(inputFile.GetText());
					}
					catch (System.IO.FileNotFoundException ex)
					{
						string text = "An I/O exception has occurred: " + PgpException.GetMessage((System.Exception)ex);
						throw new PgpException(115, text);
					}
				}
				else
				{
					LogVerbose("Starting to read data from InputMessage property");
					inputStream = new ByteArrayDataSource(inputMessage.GetBytes());
				}
				ownsInputStream = true;
			}
			else
			{
				LogVerbose("Starting to read data from InputStream property");
				// A caller stream is closed afterwards only if closeInputAfterProcess allows it;
				// streams created here are always owned.
				ownsInputStream = closeInputAfterProcess;
			}
			try
			{
				// If this call throws, totalBytes becomes -1 and percentages are reported as -1
				// for the whole run.
				totalBytes = inputStream.op();
			}
			catch (System.Exception)
			{
				totalBytes = -1L;
			}
			if (writeToProgressEvent)
			{
				LogVerbose("Starting to write data to Progress event");
				// Any caller-supplied output stream is replaced for this run; the adapter sends
				// output through ReportWriteProgress.
				outputStream = new WriteStreamAdapter(this);
				ownsOutputStream = true;
			}
			else
			{
				if (outputStream == null)
				{
					if (outputFile.GetLength() > 0)
					{
						try
						{
							LogInfo("Starting to write data to \"" + outputFile.GetText() + "\"");
							outputStream = new FileOutputStream(outputFile.GetText());
						}
						catch (System.IO.FileNotFoundException ex)
						{
							string text = "An I/O exception has occurred: " + PgpException.GetMessage((System.Exception)ex);
							throw new PgpException(116, text);
						}
					}
					else
					{
						LogVerbose("Starting to write data to OutputMessage property");
						outputStream = new MemoryOutputStream();
					}
					ownsOutputStream = true;
					// Returns early because the shared caller-stream branch below applies only
					// when outputStream was already set.
					return;
				}
				LogVerbose("Starting to write data to OutputStream property");
				// A caller output stream is owned only when closeOutputAfterProcess is true.
				ownsOutputStream = closeOutputAfterProcess;
			}
		}
		/// <summary>
		/// Logs completion, closes the owned streams, copies in-memory output into outputMessage,
		/// optionally deletes the output file after a failure, and for decodes with pgpZipDir
		/// extracts the result into that directory.
		/// </summary>
		private void CloseStreams(bool failed)
		{
			TextBuffer message = new TextBuffer();
			if (inputFile.GetLength() > 0)
			{
				message.SetText("Finished reading data from file \"");
				message.Add(inputFile.GetText());
				message.Add("\"");
				LogInfo(message.GetText());
			}
			else
			{
				LogVerbose("Finished reading data");
			}
			if (outputFile.GetLength() > 0)
			{
				message.SetText("Finished writing data to file \"");
				message.Add(outputFile.GetText());
				message.Add("\"");
				LogInfo(message.GetText());
			}
			else
			{
				LogVerbose("Finished writing data");
			}
			try
			{
				// Streams not owned are left open and keep their field values, so a caller stream
				// can be reused by the next operation.
				if (ownsInputStream && inputStream != null)
				{
					LogDebug("Closing input stream");
					inputStream.ou();
					inputStream = null;
				}
				if (ownsOutputStream && outputStream != null)
				{
					LogDebug("Closing output stream");
					// The bytes must be copied out before the stream call below, so that
					// GetOutputMessage and the PGPZip extraction further down can read them.
					if (outputStream is MemoryOutputStream)
					{
						outputMessage.SetBytes(((MemoryOutputStream)outputStream).ToArray());
					}
					outputStream.ou();
					try
					{
						// The non-short-circuit & still needs all conditions. Only a file this
						// class opened from outputFile is deleted, and any exception from the
						// delete is ignored.
						if (deleteOutputOnError & failed && !writeToProgressEvent && outputStream is FileOutputStream && outputFile.GetLength() > 0)
						{
							PgpCryptoHelper.DeleteFileIfExists(outputFile.GetText());
						}
					}
					catch (System.Exception)
					{
					}
					outputStream = null;
				}
			}
			catch (System.IO.IOException)
			{
				throw new PgpException(116, "Error writing data.");
			}
			if (pgpZipDir.GetLength() > 0)
			{
				// Extraction runs only after decrypt or verify states. It reads from outputFile
				// when set, and otherwise from the outputMessage just filled.
				if (state == StateDecrypt || state == StateVerify || state == StateDecryptAndVerify)
				{
					pgpZip.Reset();
					pgpZip.SetStreamEnabled(overwrite);
					pgpZip.SetBaseDirectory(pgpZipDir.GetText());
					message.SetText("Starting to extract PGPZip files from ");
					if (outputFile.GetLength() > 0)
					{
						pgpZip.SetArchiveFile(outputFile.GetText());
						message.Add("\"");
						message.Add(outputFile.GetText());
						message.Add("\"");
					}
					else
					{
						pgpZip.LoadFromBytes(outputMessage.GetBytes());
						message.Add("memory");
					}
					message.Add(" to \"");
					message.Add(pgpZipDir.GetText());
					message.Add("\"");
					bool opened = false;
					// If BeginProcessing throws a PgpException, extraction is skipped quietly and
					// no error reaches the caller.
					try
					{
						pgpZip.BeginProcessing();
						opened = true;
					}
					catch (PgpException)
					{
					}
					if (opened)
					{
						LogInfo(message.GetText());
						pgpZip.Test();
						LogInfo("Finished extracting PGPZip files");
					}
				}
			}
		}
		/// <summary>
		/// Copies the default hash, compression and cipher names into the effective fields, then
		/// lets key preferences override them when the auto flags ask for it. Signing keys can
		/// choose the hash and compression; recipient keys can choose the cipher and compression.
		/// Each choice is logged.
		/// </summary>
		private void SelectAlgorithms()
		{
			signingHashAlgorithm.Assign(defaultHashAlgorithm);
			compressionAlgorithm.Assign(defaultCompressionAlgorithm);
			encryptionAlgorithm.Assign(defaultEncryptionAlgorithm);
			TextBuffer buffer = new TextBuffer();
			// The compression id starts from the default, so it stays the default unless a key
			// loop below replaces it.
			byte compression = PgpCryptoHelper.ParseCompressionAlgorithm(GetDefaultCompressionAlgorithm());
			bool sign = state == StateSign || state == StateSignAndEncrypt;
			bool encrypt = state == StateEncrypt || state == StateSignAndEncrypt;
			// A default cipher name that parses to 0 drops encryption from the selection, matching
			// what the encoders decide.
			if (encrypt && PgpCryptoHelper.ParseSymmetricAlgorithm(GetDefaultEncryptionAlgorithm()) == 0)
			{
				encrypt = false;
			}
			if (sign)
			{
				if (autoSelectDsaHash || autoHash || autoCompression)
				{
					byte hashId = 0;
					bool found = false;
					ObjectList keys = signingKeys;
					// Only keys with secret material count. When several qualify, the last one's
					// preference wins, because each one overwrites hashId and compression.
					for (int i = 0; i < keys.GetCount(); i++)
					{
						PgpKeyManager key = (PgpKeyManager)keys.Get(i);
						if (key.HasSecretKey())
						{
							found = true;
							if (autoHash)
							{
								buffer.Clear();
								key.WriteRevocation(buffer);
								// With autoHash, the first character the key writes into buffer
								// through WriteRevocation is taken as the hash id.
								hashId = (byte)buffer.GetCharAt(0);
							}
							// When encrypting, the recipient loop below picks compression instead,
							// so signing keys influence compression only for sign-only operations.
							if (!encrypt && autoCompression)
							{
								buffer.Clear();
								key.WriteExpiration(buffer);
								compression = (byte)buffer.GetCharAt(0);
							}
							if (autoSelectDsaHash)
							{
								// A hash id of 0 here means autoHash did not supply one, so the
								// default hash id becomes the input to SelectHashAlgorithm.
								if (hashId == 0)
								{
									hashId = PgpCryptoHelper.ParseHashAlgorithmId(GetDefaultHashAlgorithm());
								}
								hashId = PgpCryptoHelper.SelectHashAlgorithm(key.GetUserIdsText(), key.GetSubkeyCount(), hashId);
							}
						}
					}
					// The hash name is replaced only if at least one signing key had secret
					// material; otherwise the default copied in at the start stays.
					if ((autoSelectDsaHash || autoHash) & found)
					{
						signingHashAlgorithm.SetText(PgpCryptoHelper.GetHashAlgorithmName(hashId));
						buffer.SetText("Automatically selected signature hash algorithm: \"");
						buffer.Add(signingHashAlgorithm.GetText());
						buffer.Add("\"");
						LogInfo(buffer.GetText());
					}
				}
			}
			if (encrypt)
			{
				byte cipher = 0;
				ObjectList keys = recipientKeys;
				for (int i = 0; i < keys.GetCount(); i++)
				{
					PgpKeyManager key = (PgpKeyManager)keys.Get(i);
					if (key.HasPublicKey() || key.HasSecretKey())
					{
						// With autoEncryption, the first character the key writes through
						// WriteOwnerTrust becomes the cipher id. As with signing, the last
						// qualifying recipient wins.
						if (autoEncryption)
						{
							buffer.Clear();
							key.WriteOwnerTrust(buffer);
							cipher = (byte)buffer.GetCharAt(0);
						}
						if (autoCompression)
						{
							buffer.Clear();
							key.WriteExpiration(buffer);
							compression = (byte)buffer.GetCharAt(0);
						}
						// With allowOldPacketType, one recipient whose GetEncryptionCount is 0
						// turns off integrity protection for this and every later encode until a
						// reset.
						if (allowOldPacketType && key.GetEncryptionCount() == 0)
						{
							useIntegrityProtection = false;
						}
					}
				}
				if (autoEncryption)
				{
					encryptionAlgorithm.SetText(PgpCryptoHelper.GetSymmetricAlgorithmName(cipher));
					buffer.SetText("Automatically selected encryption algorithm: \"");
					buffer.Add(encryptionAlgorithm.GetText());
					buffer.Add("\"");
					LogInfo(buffer.GetText());
				}
			}
			if (autoCompression)
			{
				compressionAlgorithm.SetText(PgpCryptoHelper.GetCompressionAlgorithmName(compression));
				buffer.SetText("Automatically selected compression method: \"");
				buffer.Add(compressionAlgorithm.GetText());
				buffer.Add("\"");
				LogInfo(buffer.GetText());
			}
		}
		/// <summary>
		/// Verifies a detached signature against the streamed input when one is set; otherwise it
		/// opens the input as armor and reads its headers. It then decides on recursive decoding,
		/// handles clear-signed text, and passes everything else to ReadPackets, with flags derived
		/// from state.
		/// </summary>
		private void DecodeStreaming()
		{
			bool detachedSignature = false;
			bool clearSignedMessage = false;
			ArmoredStream armor = new ArmoredStream();
			headers.Clear();
			if (detachedSignatureData != null && detachedSignatureData.GetLength() > 0)
			{
				// Detached signature data applies only to the verifying states. Decrypt and
				// list-recipient runs ignore it and leave it set.
				if (state == StateVerify || state == StateDecryptAndVerify)
				{
					detachedSignature = true;
					LogInfo("Detached signature specified.");
					// A value accepted as a path is replaced by that file's contents before the
					// armor check below.
					if (PgpCryptoHelper.IsValidPathFormat(detachedSignatureData.GetText()))
					{
						TextBuffer fileData = new TextBuffer();
						fileData.SetText("Read deatched signature data from: \"");
						fileData.SetFirstChars(detachedSignatureData.GetText(), detachedSignatureData.GetLength());
						fileData.Add("\"");
						LogInfo(fileData.GetText());
						fileData.Clear();
						PgpCryptoHelper.ReadFileInto(detachedSignatureData.GetText(), fileData);
						detachedSignatureData.Assign(fileData);
					}
					LogVerbose("Checking if detached signature is ASCII armored or not");
					// A first byte for which IsOneOctetLength is true marks the signature as ASCII
					// armor; otherwise the bytes are parsed as binary packets.
					if (PgpCryptoHelper.IsOneOctetLength(detachedSignatureData.GetBytes()[0]))
					{
						LogVerbose("Detached signature is ASCII armored, starting to decode");
						armor.DecodeLines(detachedSignatureData, false);
						LogVerbose("ASCII armored decoding complete");
						// Armored detached data must decode to kind 5, the same kind
						// EncodeInMemory writes for detached signatures; anything else fails with
						// 119.
						if (armor.GetKind() != 5)
						{
							throw new PgpException(119, "Not a signature message.");
						}
						VerifyDetachedSignature(armor.GetPayloadBytes(), armor.GetPayloadLength());
					}
					else
					{
						LogVerbose("Detached signature is not ASCII armored");
						VerifyDetachedSignature(detachedSignatureData.GetBytes(), detachedSignatureData.GetLength());
					}
					// Cleared so that the next operation does not reuse this signature.
					detachedSignatureData.Clear();
				}
			}
			if (!detachedSignature)
			{
				armor.SetProgressListener(this);
				// BeginRead is skipped for detached signatures because VerifyDetachedSignature has
				// already consumed inputStream.
				armor.BeginRead(inputStream, allowEmptyInput);
			}
			// Kind 99 is the value EncodeStreaming sets for unarmored output, so headers are read
			// only from armored input.
			if (armor.GetKind() != 99)
			{
				LogVerbose("Starting to read message headers");
				for (int i = 0; i < armor.HeaderCount(); i++)
				{
					string key = armor.HeaderKey(i);
					string text = armor.HeaderValue(i);
					headers.Add((object)new TextAccumulator(key, text));
				}
				LogVerbose("Finished reading message headers");
			}
			// In mode 0, any header value containing "PGP Command Line" turns on recursive
			// decoding, and without such a header it stays off.
			if (this.recursiveDecryptMode == 0)
			{
				recursiveDecode = false;
				int count = armor.HeaderCount();
				for (int i = 0; i < count; i++)
				{
					TextBuffer header = new TextBuffer();
					header.SetText(armor.HeaderValue(i));
					if (header.IndexOf("PGP Command Line") >= 0)
					{
						recursiveDecode = true;
						LogVerbose("Found special version header, will recursive decode the message.");
						break;
					}
				}
			}
			if (!detachedSignature && armor.GetKind() != 99)
			{
				LogVerbose("Message is ASCII armored, starting to decode");
				// Kind 6 is the kind the clear-sign encoders set; the cleartext is verified and
				// written directly, and packet reading is skipped.
				if (armor.GetKind() == 6)
				{
					clearSignedMessage = true;
					VerifyClearSignedStream(armor);
				}
				else if (armor.GetKind() == 5)
				{
					LogInfo("Warning: Not a signed message.");
				}
			}
			if (!detachedSignature && !clearSignedMessage)
			{
				KeyringState keyring = new KeyringState();
				LogInfo("Starting to read packets");
				ReadPackets((IReadCounter)armor, state == StateListRecipients, state == StateDecrypt || state == StateDecryptAndVerify, state == StateVerify || state == StateDecryptAndVerify, keyring);
				LogInfo("Finished reading packets");
			}
		}
		/// <summary>
		/// Reads packets from source one at a time and acts on each as it arrives. Encrypted and
		/// compressed packets recurse into this method with their decrypted or decompressed
		/// contents. One-pass and signature packets set up hashes in keyring, and literal data is
		/// streamed to outputStream while being hashed. For example, one-pass, literal, signature:
		/// the one-pass packet adds a hash and sets keyring.Mode to 1, the literal is hashed, and
		/// the signature lowers Mode to 0 and is verified.
		/// </summary>
		private void ReadPackets(IReadCounter source, bool listRecipientsOnly, bool decrypt, bool verify, KeyringState keyring)
		{
			int parseState = ParseNone;
			ObjectList packets = new ObjectList();
			ObjectList pendingSignatures = new ObjectList();
			// A 131072-byte chunk buffer reused for every literal read in this call.
			byte[] buffer = new byte[131072];
			int previousCount = 0;
			while (true)
			{
				previousCount = packets.GetCount();
				LogVerbose("Reading next packet");
				// Each call appends to packets, so the packet just read is at index previousCount;
				// when the count does not grow, the source is exhausted.
				PacketStream2.ReadPacketsFromStream(source, packets);
				if (packets.GetCount() <= previousCount)
				{
					LogVerbose("No more packets");
					break;
				}
				Packet packet = (Packet)packets.Get(previousCount);
				LogPacket(packet);
				// Only ParseNone picks a new group from the tag. Other states stay in force for
				// following packets, so session-key packets and the data packet after them are all
				// handled as ParseEncrypted.
				if (parseState == ParseNone)
				{
					if (packet.GetTag() == 1 || packet.GetTag() == 3
						|| packet.GetTag() == 9 || packet.GetTag() == 18)
					{
						parseState = ParseEncrypted;
						LogInfo("Found encrypted packet");
					}
					else if (packet.GetTag() == 2)
					{
						parseState = ParseSigned;
						LogInfo("Found signed packet");
					}
					else if (packet.GetTag() == 4)
					{
						parseState = ParseOnePassSigned;
						LogInfo("Found one-pass signature packet");
					}
					else if (packet.GetTag() == 8)
					{
						parseState = ParseCompressed;
						LogInfo("Found compressed packet");
					}
					else if (packet.GetTag() == 11)
					{
						parseState = ParseLiteral;
						LogInfo("Found literal packet");
					}
					else if (packet.GetTag() == 10)
					{
						LogInfo("Skip marker packet");
					}
					else
					{
						throw new PgpException(123, "Unknown PGP message type");
					}
				}
				switch (parseState)
				{
					case ParseEncrypted:
						{
							TextBuffer keyId = new TextBuffer();
							// Tag 1 is cast to a public-key session packet; its 8-byte key id is
							// hex-encoded and reported before any decryption is attempted.
							if (packet.GetTag() == 1)
							{
								PublicKeyEncryptedSessionKeyPacket sessionPacket = (PublicKeyEncryptedSessionKeyPacket)packet;
								keyId.Clear();
								PgpCryptoHelper.AppendHexEncoded(sessionPacket.EnsureParsed(), 8, keyId);
								OnRecipientInfo(keyId.GetText(), PgpCryptoHelper.GetPublicKeyAlgorithmName(sessionPacket.GetPublicKeyAlgorithm()));
							}
							else if (packet.GetTag() == 9 || packet.GetTag() == 18)
							{
								// Listing stops at the first encrypted data packet, after the
								// session packets before it have been reported.
								if (listRecipientsOnly)
								{
									return;
								}
								// packets holds every session packet read so far, so
								// DecryptStreaming can search them all for a usable key.
								DecryptStreaming(packet, packets, listRecipientsOnly, decrypt, verify, keyring);
							}
							break;
						}
					case ParseSigned:
					case ParseLiteral:
						if (packet.GetTag() == 11)
						{
							LogInfo("Starting to output message");
							LiteralDataPacket literal = (LiteralDataPacket)packet;
							// A failure of the nested attempt is logged and swallowed, and the
							// literal is still read and written by the loop below.
							if (recursiveDecode)
							{
								try
								{
									LogInfo("trying to recursive decode.");
									KeyringState nestedKeyring = new KeyringState();
									ReadPackets((IReadCounter)literal, listRecipientsOnly, decrypt, verify, nestedKeyring);
								}
								catch (System.Exception)
								{
									LogInfo("Recursive decode fail, rolling back.");
									literal.IsCritical();
								}
							}
							try
							{
								int read;
								// The loop ends only when Read returns a negative count. A zero
								// count produces no output and reads again.
								do
								{
									read = literal.Read(buffer, 131072);
									if (read > 0)
									{
										if (verify)
										{
											// With no one-pass or preceding signature to name a
											// hash, the data is hashed with all seven preferred
											// algorithms so that a later signature packet with any
											// of them can be matched.
											if (keyring.Keys.GetCount() <= 0)
											{
												for (int i = 0; i < 7; i++)
												{
													keyring.Buffer.Append(PgpConstants.PreferredHashAlgorithms[i]);
													System.Security.Cryptography.HashAlgorithm hash = PgpCryptoHelper.CreateHashAlgorithm((int)PgpConstants.PreferredHashAlgorithms[i]);
													keyring.Keys.Add((object)hash);
												}
											}
											try
											{
												for (int i = 0; i < keyring.Keys.GetCount(); i++)
												{
													PgpCryptoHelper.HashUpdateRange((System.Security.Cryptography.HashAlgorithm)keyring.Keys.Get(i), buffer, 0, read);
												}
											}
											catch (CryptoException2 ex)
											{
												throw new PgpException(ex);
											}
										}
										// Data reaches the output only after it has been hashed,
										// so output and hash cover the same bytes.
										outputStream.bJ(buffer, 0, read);
									}
								}
								while (read >= 0);
							}
							catch (System.IO.IOException ex)
							{
								throw new PgpException(ex, 116, "Error writing data.");
							}
							fileName.SetText(literal.GetFileName());
							LogInfo("Finished outputting message");
							// Signature packets that came before the literal (tag 2 at the start
							// of the group) are checked only now, once their hashes have covered
							// all the data.
							for (int i = 0; i < pendingSignatures.GetCount(); i++)
							{
								LogInfo("Starting to verify message");
								SignaturePacket signature = (SignaturePacket)pendingSignatures.Get(i);
								VerifyWithHashes(signature, keyring.Buffer, keyring.Keys);
								LogInfo("Finished verifying message");
							}
							pendingSignatures.Clear();
						}
						else if (packet.GetTag() == 2)
						{
							if (verify)
							{
								// With no open one-pass packet, the signature precedes its data:
								// it is queued, and a hash for its algorithm is added at the same
								// index in keyring.Buffer and keyring.Keys.
								if (keyring.Mode <= 0)
								{
									int hashId = ((SignaturePacket)packet).IsNeedingDecode();
									pendingSignatures.Add((object)packet);
									keyring.Buffer.Append((byte)(hashId & 255));
									System.Security.Cryptography.HashAlgorithm hash = PgpCryptoHelper.CreateHashAlgorithm(hashId);
									keyring.Keys.Add((object)hash);
								}
								else
								{
									LogInfo("Starting to verify message");
									// Each trailing signature closes one open one-pass packet, and
									// VerifyWithHashes finds the hash by matching ids.
									keyring.Mode--;
									SignaturePacket signature = (SignaturePacket)packet;
									VerifyWithHashes(signature, keyring.Buffer, keyring.Keys);
									LogInfo("Finished verifying message");
								}
							}
							else
							{
								// Without verification a signature only raises error 119 through
								// OnError; decoding continues.
								OnError(119, "A signature was detected, but not verified.");
							}
						}
						break;
					case ParseCompressed:
						if (packet.GetTag() == 8)
						{
							LogInfo("Starting to decompress message");
							ReadPackets((IReadCounter)(CompressedDataPacket)packet, listRecipientsOnly, decrypt, verify, keyring);
							LogInfo("Finished decompressing message");
						}
						break;
					case ParseOnePassSigned:
						LogInfo("Found One-pass signature, starting to compute hash");
						if (verify)
						{
							// The value returned by GetBodyLength is used as the hash id.
							// parseState returns to ParseNone so the following packet starts a new
							// group.
							keyring.Mode++;
							OnePassSignaturePacket onePass = (OnePassSignaturePacket)packet;
							keyring.Buffer.Append((byte)(onePass.GetBodyLength() & 255));
							System.Security.Cryptography.HashAlgorithm hash = PgpCryptoHelper.CreateHashAlgorithm(onePass.GetBodyLength());
							keyring.Keys.Add((object)hash);
						}
						parseState = ParseNone;
						break;
				}
			}
			// An open one-pass packet without its signature, or a queued signature never followed
			// by literal data, fails with 134.
			if (keyring.Mode > 0 || pendingSignatures.GetCount() > 0)
			{
				throw new PgpException(134, "Unsupported signature structure.");
			}
		}
		/// <summary>
		/// Recovers the session key from the session packets read so far, checks the cipher, then
		/// decrypts the data packet and reads its contents through ReadPackets with the same
		/// keyring. The first pass accepts only exact key-id matches or a passphrase-protected
		/// packet; the second also tries wildcard keys.
		/// </summary>
		private void DecryptStreaming(Packet encryptedPacket, ObjectList packets, bool listRecipientsOnly, bool decrypt, bool verify, KeyringState keyring)
		{
			TextBuffer keyId = new TextBuffer();
			TextBuffer sessionKey = new TextBuffer();
			byte algorithm = 0;
			int index = 0;
			// The loop stops at the first packet that yields a non-empty sessionKey, so earlier
			// packets take priority.
			while (sessionKey.GetLength() <= 0 && index < packets.GetCount())
			{
				Packet packet = (Packet)packets.Get(index);
				if (packet.GetTag() == 1)
				{
					PublicKeyEncryptedSessionKeyPacket sessionPacket = (PublicKeyEncryptedSessionKeyPacket)packet;
					keyId.Clear();
					PgpCryptoHelper.AppendHexEncoded(sessionPacket.EnsureParsed(), 8, keyId);
					PgpKeyManager key = null;
					key = FindDecryptionKey(keyId.GetText(), false);
					if (key != null)
					{
						key.SetPassphraseProvider(this);
						key.SignWithInfo(sessionPacket);
						sessionKey.Assign(sessionPacket.GetTag(), sessionPacket.MarkClean());
						algorithm = sessionPacket.MarkNeedsDecode();
					}
				}
				else if (packet.GetTag() == 3 && !PgpCryptoHelper.IsNullOrEmptyText(GetPassphrase()))
				{
					SymmetricKeyEncryptedSessionKeyPacket symmetricPacket = (SymmetricKeyEncryptedSessionKeyPacket)packet;
					symmetricPacket.DecryptSessionKey(GetPassphrase(), sessionKey);
					algorithm = symmetricPacket.Algorithm();
				}
				index++;
			}
			TextBuffer message = new TextBuffer();
			message.SetText("Symmetric algorithm is: ");
			message.Add(PgpCryptoHelper.GetSymmetricAlgorithmName(algorithm));
			LogInfo(message.GetText());
			index = 0;
			// The wildcard pass runs only when the exact pass recovered nothing.
			while (sessionKey.GetLength() <= 0 && index < packets.GetCount())
			{
				Packet packet = (Packet)packets.Get(index);
				if (packet.GetTag() == 1)
				{
					PublicKeyEncryptedSessionKeyPacket sessionPacket = (PublicKeyEncryptedSessionKeyPacket)packet;
					keyId.Clear();
					PgpCryptoHelper.AppendHexEncoded(sessionPacket.EnsureParsed(), 8, keyId);
					PgpKeyManager key = null;
					key = FindDecryptionKey(keyId.GetText(), true);
					if (key != null)
					{
						key.SetPassphraseProvider(this);
						key.SignWithInfo(sessionPacket);
						sessionKey.Assign(sessionPacket.GetTag(), sessionPacket.MarkClean());
					}
				}
				index++;
			}
			if (sessionKey.GetLength() <= 0)
			{
				throw new PgpException(130, "The required decryption key was not specified.");
			}
			// The cipher id must be one of the eight entries in PreferredSymmetricCiphers;
			// otherwise decoding fails with 125.
			if (!PgpCryptoHelper.ContainsByte(PgpConstants.PreferredSymmetricCiphers, 8, algorithm))
			{
				TextBuffer error = new TextBuffer();
				error.SetText("Unsupported symmetric algorithm: ");
				error.Add(PgpCryptoHelper.GetSymmetricAlgorithmName(algorithm));
				error.Add(".");
				throw new PgpException(125, error.GetText());
			}
			LogVerbose("Decrypted packets:");
			if (encryptedPacket.GetTag() == 9)
			{
				// The unprotected tag 9 data packet is refused with 146 when integrity protection
				// is required.
				if (requireIntegrityProtected)
				{
					throw new PgpException(146, "Found data that is not encrypted with Symmetrically Encrypted Integrity Protected Data packet.");
				}
				EncryptedDataPacket dataPacket = (EncryptedDataPacket)encryptedPacket;
				dataPacket.InitDecryption(sessionKey.GetBytes(), sessionKey.GetLength(), algorithm);
				ReadPackets((IReadCounter)dataPacket, listRecipientsOnly, decrypt, verify, keyring);
			}
			else if (encryptedPacket.GetTag() == 18)
			{
				IntegrityProtectedDataPacket protectedPacket = (IntegrityProtectedDataPacket)encryptedPacket;
				protectedPacket.InitDecryption(sessionKey.GetBytes(), sessionKey.GetLength(), algorithm);
				ReadPackets((IReadCounter)protectedPacket, listRecipientsOnly, decrypt, verify, keyring);
				// The integrity check runs only after all inner packets have been read and
				// written, so output is produced before a failure is detected.
				protectedPacket.VerifyIntegrity();
			}
			// Marked only after successful decryption; CheckRequirements reads this for
			// requireEncryption.
			messageDecrypted = true;
		}
		/// <summary>
		/// Hashes the clear-signed text as it streams through, using the algorithms named in the
		/// armor's hash list or all seven preferred ones when the list is empty. It then reads the
		/// trailing signature block and checks each signature against these hashes.
		/// </summary>
		private void VerifyClearSignedStream(ArmoredStream armor)
		{
			TextBuffer message = new TextBuffer();
			TextBuffer hashNames = new TextBuffer();
			hashNames.SetText(armor.GetHashes());
			ObjectList hashes = new ObjectList();
			TextBuffer hashIds = new TextBuffer();
			// Each comma-separated piece adds one id to hashIds and one hash object to hashes at
			// the same index, which is what VerifyWithHashes relies on.
			if (hashNames.GetLength() > 0)
			{
				int end = 0;
				int begin = 0;
				TextBuffer hashName = new TextBuffer();
				do
				{
					begin = end;
					end = hashNames.IndexOfFrom(",", begin);
					end = ((end >= 0) ? end : hashNames.GetLength());
					hashName.AppendFirstChars(hashNames.Substring(begin), end - begin);
					hashName.TrimEnd();
					hashIds.Append(PgpCryptoHelper.ParseHashAlgorithmId(hashName.GetText()));
					System.Security.Cryptography.HashAlgorithm hash = PgpCryptoHelper.CreateHashAlgorithm((int)PgpCryptoHelper.ParseHashAlgorithmId(hashName.GetText()));
					hashes.Add((object)hash);
					end++;
				}
				while (end <= hashNames.GetLength());
			}
			else
			{
				for (int i = 0; i < 7; i++)
				{
					hashIds.Append(PgpConstants.PreferredHashAlgorithms[i]);
					System.Security.Cryptography.HashAlgorithm hash = PgpCryptoHelper.CreateHashAlgorithm((int)PgpConstants.PreferredHashAlgorithms[i]);
					hashes.Add((object)hash);
				}
			}
			byte[] buffer = new byte[131072];
			TextBuffer canonical = new TextBuffer();
			TextBuffer pending = new TextBuffer();
			int read = 0;
			do
			{
				try
				{
					// The true argument reads the cleartext section; the later loop passes false
					// to read the signature block that follows.
					read = armor.ReadBytes(buffer, 131072, true);
					if (read > 0)
					{
						canonical.Clear();
						// The hashes are fed a canonical form of the text; pending carries an
						// incomplete line into the next chunk.
						PgpCryptoHelper.DearmorLines(buffer, read, false, canonical, pending);
						for (int i = 0; i < hashes.GetCount(); i++)
						{
							PgpCryptoHelper.HashUpdateRange((System.Security.Cryptography.HashAlgorithm)hashes.Get(i), canonical.GetBytes(), 0, canonical.GetLength());
						}
						// The output gets the raw chunk, not the canonical form that was hashed.
						outputStream.bJ(buffer, 0, read);
					}
					else
					{
						// At the end of the text, whatever line is still pending is canonicalized
						// and hashed once.
						TextBuffer tail = new TextBuffer();
						PgpCryptoHelper.DearmorBuffer(pending, tail);
						if (tail.GetLength() > 0)
						{
							for (int i = 0; i < hashes.GetCount(); i++)
							{
								PgpCryptoHelper.HashUpdateFromStart((System.Security.Cryptography.HashAlgorithm)hashes.Get(i), tail.GetBytes(), tail.GetLength());
							}
						}
					}
				}
				catch (System.IO.IOException ex)
				{
					throw new PgpException(ex, 116, "Error writing data.");
				}
				catch (CryptoException2 ex)
				{
					throw new PgpException(ex);
				}
			}
			while (read >= 0);
			TextBuffer signatureData = new TextBuffer();
			do
			{
				read = armor.ReadBytes(buffer, 131072, false);
				if (read > 0)
				{
					signatureData.Append(buffer, read);
				}
			}
			while (read >= 0);
			ObjectList packets = new ObjectList();
			PacketStream2.ReadPackets(packets, signatureData.GetBytes(), signatureData.GetLength());
			message.SetText("Packets in clear signature: count = ");
			message.Append(packets.GetCount());
			LogVerbose(message.GetText());
			LogPackets(packets);
			for (int i = 0; i < packets.GetCount(); i++)
			{
				Packet packet = (Packet)packets.Get(i);
				if (packet.GetTag() == 2)
				{
					SignaturePacket signature = (SignaturePacket)packet;
					VerifyWithHashes(signature, hashIds, hashes);
				}
			}
		}
		/// <summary>
		/// Reports the signer and algorithms, finds a matching verification key, and computes a
		/// result code. With requireValidSignature, a missing key throws 114 and a bad signature
		/// throws 119; otherwise every outcome is reported through OnSignatureResult without
		/// throwing.
		/// </summary>
		private void VerifySignature(SignaturePacket signature, System.Security.Cryptography.HashAlgorithm hash)
		{
			TextBuffer keyId = new TextBuffer();
			PgpCryptoHelper.AppendHexEncoded(signature.GetIssuerKeyId(), 8, keyId);
			OnSignatureInfo(keyId.GetText(), PgpCryptoHelper.GetHashAlgorithmName(signature.IsNeedingDecode()), PgpCryptoHelper.GetPublicKeyAlgorithmName(signature.GetBody()));
			int result = SignatureKeyNotFound;
			PgpKeyManager key = null;
			key = FindVerificationKey(keyId.GetText());
			if (key != null)
			{
				bool valid = key.VerifySignature(signature, keyId.GetText(), hash);
				result = (valid ? SignatureValid : SignatureInvalid);
				// A valid signature whose key id the public key ring reports as expired is
				// downgraded to SignatureValidKeyFlagged.
				if (valid && key.GetPublicKeyRing().IsKeyExpired(keyId.GetText()))
				{
					result = SignatureValidKeyFlagged;
				}
			}
			if (requireValidSignature)
			{
				if (result == SignatureKeyNotFound)
				{
					throw new PgpException(114, "The required signer key could not be found.");
				}
				if (result == SignatureInvalid)
				{
					throw new PgpException(119, "The signature could not be verified.");
				}
			}
			OnSignatureResult(keyId.GetText(), result);
		}
		/// <summary>
		/// Parses the detached signature packets, creates one hash per signature packet in packet
		/// order, streams inputStream through all of them while copying it to the output, then
		/// pairs each signature with its hash by that same order.
		/// </summary>
		private void VerifyDetachedSignature(byte[] data, int length)
		{
			ObjectList packets = new ObjectList();
			TextBuffer message = new TextBuffer();
			PacketStream2.ReadPackets(packets, data, length);
			message.SetText("Packets in detached signature: count = ");
			message.Append(packets.GetCount());
			LogVerbose(message.GetText());
			LogPackets(packets);
			ObjectList hashes = new ObjectList();
			for (int i = 0; i < packets.GetCount(); i++)
			{
				Packet packet = (Packet)packets.Get(i);
				if (packet.GetTag() == 2)
				{
					System.Security.Cryptography.HashAlgorithm hash = PgpCryptoHelper.CreateHashAlgorithm(((SignaturePacket)packet).IsNeedingDecode());
					hashes.Add((object)hash);
				}
			}
			try
			{
				byte[] buffer = new byte[131072];
				bool hasData = false;
				int read = 0;
				// The loop reads while inputStream.qk returns a positive count, and each chunk is
				// counted for progress.
				while ((read = inputStream.qk(buffer)) > 0)
				{
					if (!hasData)
					{
						hasData = true;
					}
					for (int i = 0; i < hashes.GetCount(); i++)
					{
						PgpCryptoHelper.HashUpdateRange((System.Security.Cryptography.HashAlgorithm)hashes.Get(i), buffer, 0, read);
					}
					outputStream.bJ(buffer, 0, read);
					AdvanceReadProgress(read);
				}
				// Input that is entirely empty fails with 141 unless allowEmptyInput is set.
				if (!allowEmptyInput && !hasData)
				{
					throw new PgpException(141, PgpCryptoHelper.GetErrorDescription(141));
				}
			}
			catch (System.IO.IOException ex)
			{
				string text = "An I/O exception has occurred: " + PgpException.GetMessage((System.Exception)ex);
				throw new PgpException(115, text);
			}
			catch (CryptoException2 ex)
			{
				throw new PgpException(ex);
			}
			int hashIndex = 0;
			for (int i = 0; i < packets.GetCount(); i++)
			{
				Packet packet = (Packet)packets.Get(i);
				if (packet.GetTag() == 2)
				{
					SignaturePacket signature = (SignaturePacket)packet;
					// hashIndex counts only signature packets, so the Nth signature gets the Nth
					// hash created above.
					System.Security.Cryptography.HashAlgorithm hash = (System.Security.Cryptography.HashAlgorithm)hashes.Get(hashIndex++);
					VerifySignature(signature, hash);
				}
			}
		}
		/// <summary>
		/// Loads the whole message, or the detached signature when one applies, into memory. It
		/// decodes armor and copies its headers, handles clear-signed and armored detached cases
		/// directly, then parses the packets and passes them to ProcessPackets with flags derived
		/// from state.
		/// </summary>
		private void DecodeInMemory()
		{
			TextBuffer data = new TextBuffer();
			bool detachedSignature = false;
			if (detachedSignatureData != null && detachedSignatureData.GetLength() > 0)
			{
				if (state == StateVerify || state == StateDecryptAndVerify)
				{
					detachedSignature = true;
					LogInfo("Detached signature specified, starting to verify detached signature");
					if (PgpCryptoHelper.IsValidPathFormat(detachedSignatureData.GetText()))
					{
						TextBuffer fileData = new TextBuffer();
						fileData.SetText("Read deatched signature data from: \"");
						fileData.SetFirstChars(detachedSignatureData.GetText(), detachedSignatureData.GetLength());
						fileData.Add("\"");
						LogInfo(fileData.GetText());
						fileData.Clear();
						PgpCryptoHelper.ReadFileInto(detachedSignatureData.GetText(), fileData);
						detachedSignatureData.Assign(fileData);
					}
					// For detached verification, data holds the signature; the signed content is
					// read from inputStream later by VerifyDetachedSignature.
					data.Assign(detachedSignatureData);
					detachedSignatureData.Clear();
				}
			}
			if (!detachedSignature)
			{
				ReadAll(inputStream, data);
				if (!allowEmptyInput && data.GetLength() <= 0)
				{
					throw new PgpException(141, PgpCryptoHelper.GetErrorDescription(141));
				}
			}
			// Empty data returns without output; with allowEmptyInput this is how an empty message
			// ends quietly.
			if (data.GetLength() <= 0)
			{
				return;
			}
			headers.Clear();
			// A first byte for which IsOneOctetLength is true is treated as ASCII armor; otherwise
			// data is taken as binary packets.
			if (PgpCryptoHelper.IsOneOctetLength(data.GetBytes()[0]))
			{
				ArmoredStream armor = new ArmoredStream();
				LogInfo("Message is ASCII armored, starting to decode ASCII armor");
				armor.DecodeLines(data, false);
				data.Assign(armor.GetPayloadBytes(), armor.GetPayloadLength());
				for (int i = 0; i < armor.HeaderCount(); i++)
				{
					string key = armor.HeaderKey(i);
					string text = armor.HeaderValue(i);
					headers.Add((object)new TextAccumulator(key, text));
				}
				// Kind 6 marks clear-signed text; the cleartext is written and verified, and no
				// packet processing follows.
				if (armor.GetKind() == 6)
				{
					VerifyClearSigned(armor.GetCleartext(), armor.GetPayloadBytes(), armor.GetPayloadLength());
					return;
				}
				if (armor.GetKind() == 5)
				{
					if (detachedSignature)
					{
						VerifyDetachedSignature(armor.GetPayloadBytes(), armor.GetPayloadLength());
						return;
					}
					LogInfo("Warning: Not a signed message.");
				}
				// Same rule as the streaming decoder: in mode 0, a header value containing "PGP
				// Command Line" turns on recursive decoding.
				if (recursiveDecryptMode == 0)
				{
					recursiveDecode = false;
					int count = armor.HeaderCount();
					for (int i = 0; i < count; i++)
					{
						TextBuffer header = new TextBuffer();
						header.SetText(armor.HeaderValue(i));
						if (header.IndexOf("PGP Command Line") >= 0)
						{
							recursiveDecode = true;
							LogVerbose("Found special Version header, will recursive decode the message.");
							break;
						}
					}
				}
			}
			else if (detachedSignature)
			{
				VerifyDetachedSignature(data.GetBytes(), data.GetLength());
			}
			ObjectList packets = new ObjectList();
			PacketStream2.ReadPackets(packets, data.GetBytes(), data.GetLength());
			LogInfo("Starting to decode packets");
			LogPackets(packets);
			ProcessPackets(packets, state == StateListRecipients, state == StateDecrypt || state == StateDecryptAndVerify, state == StateVerify || state == StateDecryptAndVerify);
			LogInfo("Finished decoding packets");
		}
		/// <summary>
		/// Walks a packet list that it edits in place. Encrypted groups are replaced by their
		/// decrypted packets, compressed packets by their contents, and verified signature packets
		/// are removed, each time stepping back so that the new packets are processed too. Literal
		/// packets are written to the output, or decoded again as packets when recursiveDecode is
		/// set.
		/// </summary>
		private void ProcessPackets(ObjectList packets, bool listRecipientsOnly, bool decrypt, bool verify)
		{
			if (packets == null || packets.GetCount() <= 0)
			{
				return;
			}
			int parseState = ParseNone;
			int start = 0;
			TextBuffer message = new TextBuffer();
			// The loop runs one step past the end with a null packet, so a group that reaches the
			// end of the list still gets processed.
			for (int i = 0; i <= packets.GetCount(); i++)
			{
				Packet packet = i < packets.GetCount() ? (Packet)packets.Get(i) : null;
				switch (parseState)
				{
					case ParseNone:
						if (packet == null)
						{
							return;
						}
						if (packet.GetTag() == 1 || packet.GetTag() == 3
							|| packet.GetTag() == 9 || packet.GetTag() == 18)
						{
							parseState = ParseEncrypted;
							LogInfo("Found encrypted packet");
						}
						else if (packet.GetTag() == 2 || packet.GetTag() == 4)
						{
							parseState = ParseSigned;
							LogInfo("Found signed packet");
						}
						else if (packet.GetTag() == 8)
						{
							parseState = ParseCompressed;
							LogInfo("Found compressed packet");
						}
						else if (packet.GetTag() == 11)
						{
							parseState = ParseLiteral;
							LogInfo("Found literal packet");
						}
						else if (packet.GetTag() == 10)
						{
							LogInfo("Skip marker packet");
						}
						else
						{
							throw new PgpException(123, "Unknown PGP message type");
						}
						// When a group starts, i steps back so the same packet is processed again
						// under the new state, and start remembers where the group began.
						if (parseState != ParseNone)
						{
							start = i;
							i--;
						}
						break;
					// Consecutive session and data packets are collected; the group ends at the
					// first other packet or at the end of the list.
					case ParseEncrypted:
						if (packet != null && (packet.GetTag() == 1 || packet.GetTag() == 3
							|| packet.GetTag() == 9 || packet.GetTag() == 18))
						{
							break;
						}
						// For verify-only runs the encrypted packets are left in the list and
						// skipped, and the packet that ended the group is processed next.
						if (listRecipientsOnly | decrypt)
						{
							ObjectList decrypted = new ObjectList();
							LogInfo("Starting to decrypt message");
							DecryptPackets(packets, start, i, listRecipientsOnly, decrypted);
							// This removes the group's packets one by one and leaves i equal to
							// start, so the decrypted packets are inserted where the group was.
							// For example, with start 0 and i 2, two removals bring i to 0 and the
							// new packets go in at index 0.
							for (; i > start; i--)
							{
								packets.RemoveIndex(start);
							}
							for (int j = 0; j < decrypted.GetCount(); j++)
							{
								packets.InsertAt(decrypted.Get(j), i + j);
							}
							LogInfo("Finished decrypting message");
						}
						parseState = ParseNone;
						// Stepping back makes the next loop pass process the first inserted
						// packet.
						i--;
						break;
					case ParseSigned:
						if (packet == null)
						{
							break;
						}
						LogInfo("Starting to verify message");
						if (packet.GetTag() == 4)
						{
							if (verify)
							{
								LiteralDataPacket literal = null;
								int depth = 0;
								int end = i;
								// Scans forward to find the signature that closes this one-pass
								// packet: one-pass packets add one to the depth and signatures
								// subtract one, and the last literal seen is the signed data. For
								// example, [4, 11, 2] starting at 0: depth 1, literal at 1, and
								// the signature at 2 brings depth to 0.
								for (end = i; end < packets.GetCount(); end++)
								{
									Packet current = (Packet)packets.Get(end);
									if (current.GetTag() == 4)
									{
										depth++;
									}
									else if (current.GetTag() == 11)
									{
										literal = (LiteralDataPacket)current;
									}
									else if (current.GetTag() == 2)
									{
										depth--;
										if (depth == 0)
										{
											break;
										}
									}
								}
								// A missing literal or no closing signature fails with 134.
								if (literal == null || end >= packets.GetCount())
								{
									throw new PgpException(134, "Unsupported signature structure.");
								}
								VerifyLiteral((SignaturePacket)packets.Get(end), literal);
								// The signature at end is removed before the one-pass packet at i;
								// since end is greater than i, removing it first keeps index i
								// pointing at the one-pass packet.
								packets.RemoveIndex(end);
								packets.RemoveIndex(i);
								parseState = ParseNone;
								i--;
							}
							else
							{
								// Without verification a one-pass packet is dropped from
								// processing and the next packet is handled in ParseNone.
								parseState = ParseNone;
							}
						}
						else if (packet.GetTag() == 2)
						{
							if (verify)
							{
								// A signature directly followed by a literal is checked against
								// that literal, then removed, so the literal is processed next and
								// written out.
								if (i + 1 < packets.GetCount())
								{
									Packet next = (Packet)packets.Get(i + 1);
									if (next.GetTag() == 11)
									{
										LiteralDataPacket literal = (LiteralDataPacket)next;
										VerifyLiteral((SignaturePacket)packet, literal);
										packets.RemoveIndex(i);
										parseState = ParseNone;
										i--;
									}
								}
							}
							else
							{
								// Unverified signatures only raise error 119 through OnError;
								// processing continues.
								OnError(119, "A signature was detected, but not verified.");
								parseState = ParseNone;
							}
						}
						LogInfo("Finished verifying message");
						break;
					case ParseCompressed:
						{
							if (packet == null || packet.GetTag() != 8)
							{
								break;
							}
							ObjectList decompressedPackets = new ObjectList();
							TextBuffer decompressed = new TextBuffer();
							LogInfo("Starting to decompress message");
							((CompressedDataPacket)packet).Decompress(decompressed);
							PacketStream2.ReadPackets(decompressedPackets, decompressed.GetBytes(), decompressed.GetLength());
							message.SetText("Decompressed packets: count = ");
							message.Append(decompressedPackets.GetCount());
							LogVerbose(message.GetText());
							LogPackets(decompressedPackets);
							// The compressed packet is replaced by its decompressed packets at the
							// same position, and the step back makes the first of them the next
							// packet processed.
							packets.RemoveIndex(i);
							for (int j = 0; j < decompressedPackets.GetCount(); j++)
							{
								packets.InsertAt(decompressedPackets.Get(j), i + j);
							}
							parseState = ParseNone;
							i--;
							LogInfo("Finished decompressing message");
							break;
						}
					case ParseLiteral:
						if (packet != null && packet.GetTag() == 11)
						{
							LogInfo("Starting to output message");
							LiteralDataPacket literal = (LiteralDataPacket)packet;
							bool decodedRecursively = false;
							// Recursive decoding parses the literal's data as packets and
							// processes them with the same flags. If this throws, the literal is
							// written out as plain data instead.
							if (recursiveDecode)
							{
								try
								{
									LogInfo("trying to recursive decode.");
									ObjectList nestedPackets = new ObjectList();
									PacketStream2.ReadPackets(nestedPackets, literal.IsSubpacket(), literal.GetDataLength());
									LogInfo("Starting to decode packets");
									LogPackets(packets);
									ProcessPackets(nestedPackets, listRecipientsOnly, decrypt, verify);
									decodedRecursively = true;
								}
								catch (System.Exception)
								{
									LogInfo("Recursive decode finished.");
								}
							}
							if (!decodedRecursively)
							{
								try
								{
									outputStream.bJ(literal.IsSubpacket(), 0, literal.GetDataLength());
								}
								catch (System.IO.IOException ex)
								{
									throw new PgpException(ex, 116, "Error writing data.");
								}
								fileName.SetText(literal.GetFileName());
								LogInfo("Finished outputing message");
							}
						}
						break;
				}
			}
		}
		/// <summary>
		/// Finds the first position where the stored hash id equals the signature's hash id and
		/// verifies with the hash at that same position. For example, if the signature's id matches
		/// the second stored id, hashes[1] is used. The extra pass past the end throws 119 when no
		/// id matches.
		/// </summary>
		private void VerifyWithHashes(SignaturePacket signature, TextBuffer hashIds, ObjectList hashes)
		{
			for (int i = 0; i <= hashIds.GetLength(); i++)
			{
				if (i >= hashIds.GetLength())
				{
					throw new PgpException(119, "Cannot find hash value.");
				}
				if (signature.IsNeedingDecode() == (hashIds.GetCharAt(i) & 255))
				{
					System.Security.Cryptography.HashAlgorithm hash = PgpCryptoHelper.UnwrapHashAlgorithm((System.Security.Cryptography.HashAlgorithm)hashes.Get(i));
					VerifySignature(signature, hash);
					break;
				}
			}
		}
		/// <summary>
		/// Hashes the literal's data with a new hash of the signature's algorithm and verifies with
		/// it. It covers only the data, so each call starts from an empty hash.
		/// </summary>
		private void VerifyLiteral(SignaturePacket signature, LiteralDataPacket literal)
		{
			System.Security.Cryptography.HashAlgorithm hashAlgorithm = PgpCryptoHelper.CreateHashAlgorithm(signature.IsNeedingDecode());
			try
			{
				PgpCryptoHelper.HashUpdateFromStart(hashAlgorithm, literal.IsSubpacket(), literal.GetDataLength());
			}
			catch (CryptoException2 ex)
			{
				throw new PgpException(ex);
			}
			VerifySignature(signature, hashAlgorithm);
		}
		/// <summary>
		/// Writes the cleartext to the output, then builds a literal packet from its canonical form
		/// and checks every signature packet in the block against it.
		/// </summary>
		private void VerifyClearSigned(string cleartext, byte[] data, int length)
		{
			TextBuffer text = new TextBuffer();
			TextBuffer message = new TextBuffer();
			PgpCryptoHelper.AppendStringBytes(text, cleartext);
			try
			{
				outputStream.bJ(text.GetBytes(), 0, text.GetLength());
			}
			catch (System.IO.IOException ex)
			{
				throw new PgpException(ex, 116, "Error writing data.");
			}
			ObjectList packets = new ObjectList();
			PacketStream2.ReadPackets(packets, data, length);
			message.SetText("Packets in clear signature: count = ");
			message.Append(packets.GetCount());
			LogVerbose(message.GetText());
			LogPackets(packets);
			TextBuffer canonical = new TextBuffer();
			LiteralDataPacket literal = new LiteralDataPacket();
			// The signed form is the canonicalized text, not the raw text that was written out,
			// and it is wrapped in a literal with format 116 as ClearSignInMemory does when
			// signing.
			PgpCryptoHelper.DearmorBuffer(text, canonical);
			literal.ReadChunk(canonical.GetBytes(), canonical.GetLength());
			literal.SetFormat(116);
			for (int i = 0; i < packets.GetCount(); i++)
			{
				Packet packet = (Packet)packets.Get(i);
				if (packet.GetTag() == 2)
				{
					SignaturePacket signature = (SignaturePacket)packet;
					VerifyLiteral(signature, literal);
				}
			}
		}
		/// <summary>
		/// Reports every recipient in packets start to end-1, returns early when only listing, then
		/// recovers the session key as DecryptStreaming does. It decrypts each data packet in the
		/// range and appends the packets parsed from the plaintext to output, so several data
		/// packets all contribute.
		/// </summary>
		private void DecryptPackets(ObjectList packets, int start, int end, bool listRecipientsOnly, ObjectList output)
		{
			TextBuffer keyId = new TextBuffer();
			for (int i = start; i < end; i++)
			{
				Packet packet = (Packet)packets.Get(i);
				if (packet.GetTag() == 1)
				{
					PublicKeyEncryptedSessionKeyPacket sessionPacket = (PublicKeyEncryptedSessionKeyPacket)packet;
					keyId.Clear();
					PgpCryptoHelper.AppendHexEncoded(sessionPacket.EnsureParsed(), 8, keyId);
					OnRecipientInfo(keyId.GetText(), PgpCryptoHelper.GetPublicKeyAlgorithmName(sessionPacket.GetPublicKeyAlgorithm()));
				}
			}
			// Listing leaves output empty, so ProcessPackets removes the encrypted group without
			// inserting anything.
			if (listRecipientsOnly)
			{
				return;
			}
			TextBuffer sessionKey = new TextBuffer();
			byte algorithm = 0;
			int index = start;
			while (sessionKey.GetLength() <= 0 && index < end)
			{
				Packet packet = (Packet)packets.Get(index);
				if (packet.GetTag() == 1)
				{
					PublicKeyEncryptedSessionKeyPacket sessionPacket = (PublicKeyEncryptedSessionKeyPacket)packet;
					keyId.Clear();
					PgpCryptoHelper.AppendHexEncoded(sessionPacket.EnsureParsed(), 8, keyId);
					PgpKeyManager key = null;
					key = FindDecryptionKey(keyId.GetText(), false);
					if (key != null)
					{
						key.SetPassphraseProvider(this);
						key.SignWithInfo(sessionPacket);
						sessionKey.Assign(sessionPacket.GetTag(), sessionPacket.MarkClean());
						algorithm = sessionPacket.MarkNeedsDecode();
					}
				}
				else if (packet.GetTag() == 3 && !PgpCryptoHelper.IsNullOrEmptyText(GetPassphrase()))
				{
					SymmetricKeyEncryptedSessionKeyPacket symmetricPacket = (SymmetricKeyEncryptedSessionKeyPacket)packet;
					symmetricPacket.DecryptSessionKey(GetPassphrase(), sessionKey);
					algorithm = symmetricPacket.Algorithm();
				}
				index++;
			}
			TextBuffer message = new TextBuffer();
			message.SetText("Symmetric algorithm is: ");
			message.Add(PgpCryptoHelper.GetSymmetricAlgorithmName(algorithm));
			LogInfo(message.GetText());
			index = start;
			while (sessionKey.GetLength() <= 0 && index < end)
			{
				Packet packet = (Packet)packets.Get(index);
				if (packet.GetTag() == 1)
				{
					PublicKeyEncryptedSessionKeyPacket sessionPacket = (PublicKeyEncryptedSessionKeyPacket)packet;
					keyId.Clear();
					PgpCryptoHelper.AppendHexEncoded(sessionPacket.EnsureParsed(), 8, keyId);
					PgpKeyManager key = null;
					key = FindDecryptionKey(keyId.GetText(), true);
					if (key != null)
					{
						key.SetPassphraseProvider(this);
						key.SignWithInfo(sessionPacket);
						sessionKey.Assign(sessionPacket.GetTag(), sessionPacket.MarkClean());
					}
				}
				index++;
			}
			if (sessionKey.GetLength() <= 0)
			{
				throw new PgpException(130, "The required decryption key was not specified.");
			}
			if (!PgpCryptoHelper.ContainsByte(PgpConstants.PreferredSymmetricCiphers, 8, algorithm))
			{
				TextBuffer error = new TextBuffer();
				error.SetText("Unsupported symmetric algorithm: ");
				error.Add(PgpCryptoHelper.GetSymmetricAlgorithmName(algorithm));
				error.Add(".");
				throw new PgpException(125, error.GetText());
			}
			LogVerbose("Decrypted packets:");
			TextBuffer decrypted = new TextBuffer();
			for (int i = start; i < end; i++)
			{
				Packet packet = (Packet)packets.Get(i);
				decrypted.Clear();
				// Tag 9 is refused when integrity protection is required; tag 18 is
				// integrity-checked immediately after decryption, before its packets are parsed.
				if (packet.GetTag() == 9)
				{
					if (requireIntegrityProtected)
					{
						throw new PgpException(146, "Found data that is not encrypted with Symmetrically Encrypted Integrity Protected Data packet.");
					}
					EncryptedDataPacket dataPacket = (EncryptedDataPacket)packet;
					dataPacket.DecryptInto(sessionKey.GetBytes(), sessionKey.GetLength(), algorithm, decrypted);
				}
				else if (packet.GetTag() == 18)
				{
					IntegrityProtectedDataPacket protectedPacket = (IntegrityProtectedDataPacket)packet;
					protectedPacket.DecryptInto(sessionKey.GetBytes(), sessionKey.GetLength(), (int)algorithm, decrypted);
					protectedPacket.VerifyIntegrity();
				}
				if (decrypted.GetLength() > 0)
				{
					PacketStream2.ReadPackets(output, decrypted.GetBytes(), decrypted.GetLength());
				}
			}
			messageDecrypted = true;
			LogPackets(output);
		}
		/// <summary>
		/// Builds a chain of writers from the outside in: armor, then the encrypted or
		/// integrity-protected packet, then the compressed packet. Each layer sends its output to
		/// the one before it. One-pass packets, the streamed literal and the final signatures are
		/// written to the innermost layer. Clear-signed and detached requests go elsewhere.
		/// </summary>
		private void EncodeStreaming()
		{
			bool sign = state == StateSign || state == StateSignAndEncrypt;
			if (sign && clearSigned)
			{
				LogInfo("Clear signature selected, encryption and compression will be ignored");
				ClearSignStreaming();
				return;
			}
			// Detached signatures are built by EncodeInMemory, which still streams the input
			// through the hashes without buffering it.
			if (sign && detached)
			{
				EncodeInMemory();
				return;
			}
			ArmoredStream armor = new ArmoredStream();
			CopyHeaders(armor);
			armor.SetWrapHeaders(splitHeaders);
			// Kind 99 turns off armoring, which the decoders check for when deciding whether to
			// read headers.
			armor.SetKind(IsArmored() ? 0 : 99);
			armor.BeginWrite(outputStream);
			// Compression follows the effective algorithm; encryption is dropped when the default
			// cipher name parses to 0.
			bool compress = PgpCryptoHelper.ParseCompressionAlgorithm(GetCompressionAlgorithm()) != 0;
			bool encrypt = state == StateEncrypt || state == StateSignAndEncrypt;
			if (encrypt && PgpCryptoHelper.ParseSymmetricAlgorithm(GetDefaultEncryptionAlgorithm()) == 0)
			{
				encrypt = false;
			}
			IChunkWriter writer = armor;
			TextBuffer message = new TextBuffer();
			EncryptedDataPacket encryptedPacket = new EncryptedDataPacket();
			IntegrityProtectedDataPacket protectedPacket = new IntegrityProtectedDataPacket();
			CompressedDataPacket compressedPacket = new CompressedDataPacket();
			if (encrypt)
			{
				message.SetText("Starting to encrypt, encryption algorithm is ");
				message.Add(IsWindowsPlatform());
				LogInfo(message.GetText());
				if (useIntegrityProtection)
				{
					protectedPacket.SetOutputSink(writer);
					// Session-key packets go to the outer writer before the cipher becomes the
					// current writer, so they appear unencrypted ahead of the data packet.
					WriteSessionKeys(writer, protectedPacket);
					writer = protectedPacket;
				}
				else
				{
					encryptedPacket.SetOutputSink(writer);
					WriteSessionKeys(writer, encryptedPacket);
					writer = encryptedPacket;
				}
			}
			if (compress)
			{
				message.SetText("Starting to compress, compression algorithm is ");
				message.Add(GetCompressionAlgorithm());
				LogInfo(message.GetText());
				compressedPacket.SetOutputSink(writer);
				compressedPacket.EnsureAvailable(compressionLevel);
				compressedPacket.SetAlgorithm(PgpCryptoHelper.ParseCompressionAlgorithm(GetCompressionAlgorithm()));
				LogPacket(compressedPacket);
				writer = compressedPacket;
			}
			ObjectList keys = signingKeys;
			System.Security.Cryptography.HashAlgorithm hashAlgorithm = null;
			if (sign)
			{
				message.SetText("Starting one pass signature, signing algorithm is ");
				message.Add(GetSigningHashAlgorithm());
				LogInfo(message.GetText());
				byte hashId = PgpCryptoHelper.ParseHashAlgorithmId(GetSigningHashAlgorithm());
				// The signing hash must be one of the seven preferred algorithms; otherwise
				// encoding fails with 126.
				if (!PgpCryptoHelper.ContainsByte(PgpConstants.PreferredHashAlgorithms, 7, hashId))
				{
					TextBuffer error = new TextBuffer();
					error.SetText("Unsupported signing algorithm: ");
					error.Add(GetSigningHashAlgorithm());
					error.Add(".");
					throw new PgpException(126, error.GetText());
				}
				TextBuffer encoded = new TextBuffer();
				ObjectList onePassPackets = new ObjectList();
				hashAlgorithm = PgpCryptoHelper.CreateHashAlgorithm((int)hashId);
				// One hash object is shared by all signing keys, and its one-pass packets are
				// written before the literal so a reader can hash while streaming.
				CreateSignaturePackets(hashAlgorithm, keys, onePassPackets, true, false);
				LogPackets(onePassPackets);
				PacketStream2.WritePackets(onePassPackets, encoded);
				writer.Write(encoded.GetBytes(), encoded.GetLength());
			}
			LogInfo("Starting to write PGPLiteralDataPacket");
			LiteralDataPacket literal = new LiteralDataPacket();
			// The literal's file name comes from the Filename setting, or else from inputFile; the
			// second case also stores that name in fileName.
			if (fileName.GetLength() > 0)
			{
				literal.SetFileName(fileName.GetText());
			}
			else if (inputFile.GetLength() > 0)
			{
				PgpCryptoHelper.AppendFileName(inputFile.GetText(), fileName);
				literal.SetFileName(fileName.GetText());
			}
			literal.SetOutputSink(writer);
			LogPacket(literal);
			int read = 0;
			byte[] buffer = new byte[131072];
			bool hasData = false;
			// Reading ends only when Read returns a negative count. Each positive chunk goes both
			// to the literal and to the signing hash.
			do
			{
				try
				{
					read = inputStream.Read(buffer, 0, 131072);
				}
				catch (System.IO.IOException ex)
				{
					string text = "An I/O exception has occurred: " + PgpException.GetMessage((System.Exception)ex);
					throw new PgpException(115, text);
				}
				if (read > 0)
				{
					if (!hasData)
					{
						hasData = true;
					}
					literal.Write(buffer, read);
					if (sign)
					{
						try
						{
							PgpCryptoHelper.HashUpdateFromStart(hashAlgorithm, buffer, read);
						}
						catch (CryptoException2 ex)
						{
							throw new PgpException(ex);
						}
					}
				}
				AdvanceReadProgress(read);
			}
			while (read >= 0);
			if (!allowEmptyInput && !hasData)
			{
				throw new PgpException(141, PgpCryptoHelper.GetErrorDescription(141));
			}
			// Only the literal is ended here; the writer chain stays open so the signature packets
			// can follow inside the same compression and encryption layers.
			literal.Close(false);
			LogInfo("Finished writing PGPLiteralDataPacket");
			if (sign)
			{
				message.SetText("Starting signing, signing algorithm is ");
				message.Add(GetSigningHashAlgorithm());
				LogInfo(message.GetText());
				TextBuffer encoded = new TextBuffer();
				ObjectList signatures = new ObjectList();
				CreateSignaturePackets(hashAlgorithm, keys, signatures, false, true);
				LogPackets(signatures);
				PacketStream2.WritePackets(signatures, encoded);
				writer.Write(encoded.GetBytes(), encoded.GetLength());
				LogInfo("Finished signing");
			}
			// Closing the innermost writer finishes every layer out to the armor.
			writer.Close(true);
			if (compress)
			{
				LogInfo("Finished compressing data");
			}
			if (encrypt)
			{
				LogInfo("Finished encrypting data");
			}
		}
		/// <summary>
		/// Checks the effective cipher, builds session-key packets and a session key, writes the
		/// packets to writer, and initializes the cipher packet with that key. A cipher name that
		/// parses to 0 writes nothing.
		/// </summary>
		private void WriteSessionKeys(IChunkWriter writer, PacketStream cipher)
		{
			byte algorithm = PgpCryptoHelper.ParseSymmetricAlgorithm(IsWindowsPlatform());
			if (algorithm != 0)
			{
				if (!PgpCryptoHelper.ContainsByte(PgpConstants.PreferredSymmetricCiphers, 8, algorithm))
				{
					TextBuffer error = new TextBuffer();
					error.SetText("Unsupported symmetric algorithm: ");
					error.Add(IsWindowsPlatform());
					error.Add(".");
					throw new PgpException(125, error.GetText());
				}
				TextBuffer sessionKey = new TextBuffer();
				ObjectList packets = new ObjectList();
				CreateSessionKeyPackets(packets, sessionKey);
				LogPackets(packets);
				TextBuffer encoded = new TextBuffer();
				PacketStream2.WritePackets(packets, encoded);
				writer.Write(encoded.GetBytes(), encoded.GetLength());
				if (useIntegrityProtection)
				{
					((IntegrityProtectedDataPacket)cipher).InitEncryption(sessionKey.GetBytes(), sessionKey.GetLength(), algorithm);
				}
				else
				{
					((EncryptedDataPacket)cipher).InitEncryption(sessionKey.GetBytes(), sessionKey.GetLength(), algorithm);
				}
			}
		}
		/// <summary>
		/// Writes the raw input as clear-signed armor while hashing its canonical form chunk by
		/// chunk, then appends one signature packet per signing key in the armor's signature block.
		/// The hash list is set to the signing hash name.
		/// </summary>
		private void ClearSignStreaming()
		{
			byte hashId = PgpCryptoHelper.ParseHashAlgorithmId(GetSigningHashAlgorithm());
			if (!PgpCryptoHelper.ContainsByte(PgpConstants.PreferredHashAlgorithms, 7, hashId))
			{
				TextBuffer error = new TextBuffer();
				error.SetText("Unsupported signing algorithm: ");
				error.Add(GetSigningHashAlgorithm());
				error.Add(".");
				throw new PgpException(126, error.GetText());
			}
			ArmoredStream armor = new ArmoredStream();
			CopyHeaders(armor);
			armor.SetKind(6);
			armor.SetHashes(GetSigningHashAlgorithm());
			System.Security.Cryptography.HashAlgorithm hashAlgorithm = PgpCryptoHelper.CreateHashAlgorithm((int)hashId);
			armor.BeginWrite(outputStream);
			LogInfo("Starting to write message");
			int read = 0;
			byte[] buffer = new byte[131072];
			bool hasData = false;
			TextBuffer canonical = new TextBuffer();
			TextBuffer lines = new TextBuffer();
			TextBuffer pending = new TextBuffer();
			do
			{
				try
				{
					read = inputStream.Read(buffer, 0, 131072);
				}
				catch (System.IO.IOException ex)
				{
					string text = "An I/O exception has occurred: " + PgpException.GetMessage((System.Exception)ex);
					throw new PgpException(115, text);
				}
				if (read > 0)
				{
					if (!hasData)
					{
						hasData = true;
					}
					armor.WriteBytes(buffer, read, true);
					try
					{
						canonical.Clear();
						lines.Clear();
						// Each chunk gets CRLF line endings before canonicalization; pending
						// carries an incomplete line from one chunk to the next.
						PgpCryptoHelper.AppendWithCrLf(buffer, read, lines);
						PgpCryptoHelper.DearmorLines(lines.GetBytes(), lines.GetLength(), false, canonical, pending);
						PgpCryptoHelper.HashUpdateFromStart(hashAlgorithm, canonical.GetBytes(), canonical.GetLength());
					}
					catch (CryptoException2 ex)
					{
						throw new PgpException(ex);
					}
				}
				else
				{
					// When the input is exhausted, the pending partial line gets the same
					// treatment and is hashed last.
					TextBuffer tail = new TextBuffer();
					lines.Clear();
					PgpCryptoHelper.AppendWithCrLf(pending.GetBytes(), pending.GetLength(), lines);
					PgpCryptoHelper.DearmorBuffer(lines, tail);
					if (tail.GetLength() > 0)
					{
						try
						{
							PgpCryptoHelper.HashUpdateFromStart(hashAlgorithm, tail.GetBytes(), tail.GetLength());
						}
						catch (CryptoException2 ex)
						{
							throw new PgpException(ex);
						}
					}
				}
				AdvanceReadProgress(read);
			}
			while (read >= 0);
			if (!allowEmptyInput && !hasData)
			{
				throw new PgpException(141, PgpCryptoHelper.GetErrorDescription(141));
			}
			LogInfo("Finished writing message");
			TextBuffer message = new TextBuffer();
			message.SetText("Starting signing, signing algorithm is ");
			message.Add(GetSigningHashAlgorithm());
			LogInfo(message.GetText());
			ObjectList keys = signingKeys;
			ObjectList signatures = new ObjectList();
			CreateSignaturePackets(hashAlgorithm, keys, signatures, false, true);
			LogInfo("Finished signing");
			TextBuffer encoded = new TextBuffer();
			PacketStream2.WritePackets(signatures, encoded);
			armor.Write(encoded.GetBytes(), encoded.GetLength());
			armor.Close(true);
		}
		/// <summary>
		/// Produces either one-pass packets or final signature packets for every signing key with
		/// secret material, never both in one call. Calling with both flags false does nothing, and
		/// both true fails with 508. Without any usable key it fails with 120.
		/// </summary>
		private void CreateSignaturePackets(System.Security.Cryptography.HashAlgorithm hash, ObjectList keys, ObjectList output, bool onePass, bool signatures)
		{
			if (!onePass && !signatures)
			{
				return;
			}
			if (onePass & signatures)
			{
				throw new PgpException(508, "Should not happen!");
			}
			byte hashId = PgpCryptoHelper.ParseHashAlgorithmId(GetSigningHashAlgorithm());
			int count = 0;
			for (int i = 0; i < keys.GetCount(); i++)
			{
				PgpKeyManager key = (PgpKeyManager)keys.Get(i);
				if (key.HasSecretKey())
				{
					count++;
					if (onePass)
					{
						// Before each new one-pass packet is added, every one already in output is
						// marked nested. With two keys, the first packet ends up nested and the
						// second does not.
						for (int j = 0; j < output.GetCount(); j++)
						{
							Packet packet = (Packet)output.Get(j);
							if (packet.GetTag() == 4)
							{
								((OnePassSignaturePacket)packet).SetNested(true);
							}
						}
						OnePassSignaturePacket onePassPacket = new OnePassSignaturePacket();
						key.AddSignature(hashId, onePassPacket, keySelectionMethod);
						output.Add((object)onePassPacket);
					}
					if (signatures)
					{
						SignaturePacket signature = new SignaturePacket();
						// Every key signs from the same hash object, so all signatures cover the
						// same data.
						System.Security.Cryptography.HashAlgorithm keyHash = PgpCryptoHelper.UnwrapHashAlgorithm(hash);
						key.SetPassphraseProvider(this);
						key.SignKey(keyHash, hashId, signature, keySelectionMethod, forceV3Signature);
						output.Add((object)signature);
					}
				}
			}
			if (count == 0)
			{
				throw new PgpException(120, "A signing key was not specified.");
			}
		}
		/// <summary>
		/// Builds the whole message as a packet list (literal, signing, compression, encryption),
		/// serializes it once, optionally wraps it in armor, and writes it to the output in one
		/// call. Clear-signed requests go to ClearSignInMemory; detached ones produce signature
		/// packets only.
		/// </summary>
		private void EncodeInMemory()
		{
			bool sign = state == StateSign || state == StateSignAndEncrypt;
			if (sign && clearSigned)
			{
				LogInfo("Clear signature selected, encryption and compression will be ignored");
				ClearSignInMemory();
				return;
			}
			ObjectList packets = new ObjectList();
			if (sign && detached)
			{
				LogInfo("Detached signature selected, encryption and compression will be ignored");
				CreateDetachedSignatures(packets);
			}
			else
			{
				bool compress = PgpCryptoHelper.ParseCompressionAlgorithm(GetCompressionAlgorithm()) != 0;
				bool encrypt = state == StateEncrypt || state == StateSignAndEncrypt;
				if (encrypt && PgpCryptoHelper.ParseSymmetricAlgorithm(GetDefaultEncryptionAlgorithm()) == 0)
				{
					encrypt = false;
				}
				LiteralDataPacket literal = new LiteralDataPacket();
				TextBuffer data = new TextBuffer();
				LogInfo("Starting to build PGPLiteralDataPacket");
				// The whole input is buffered, so memory use grows with the message size.
				ReadAll(inputStream, data);
				if (!allowEmptyInput && data.GetLength() <= 0)
				{
					throw new PgpException(141, PgpCryptoHelper.GetErrorDescription(141));
				}
				if (fileName.GetLength() > 0)
				{
					literal.SetFileName(fileName.GetText());
				}
				else if (inputFile.GetLength() > 0)
				{
					PgpCryptoHelper.AppendFileName(inputFile.GetText(), fileName);
					literal.SetFileName(fileName.GetText());
				}
				literal.ReadChunk(data.GetBytes(), data.GetLength());
				LogPacket(literal);
				LogInfo("Finished building PGPLiteralDataPacket");
				TextBuffer message = new TextBuffer();
				if (sign)
				{
					message.SetText("Starting signing, signing algorithm is ");
					message.Add(GetSigningHashAlgorithm());
					LogInfo(message.GetText());
					packets.Clear();
					// SignLiteral places one-pass packets before the literal and signatures after
					// it.
					SignLiteral(literal, packets);
					LogPackets(packets);
					LogInfo("Finished signing");
				}
				else
				{
					packets.Add((object)literal);
				}
				if (compress)
				{
					message.SetText("Starting to compress, compression algorithm is ");
					message.Add(GetCompressionAlgorithm());
					LogInfo(message.GetText());
					CompressedDataPacket compressedPacket = new CompressedDataPacket();
					TextBuffer encoded = new TextBuffer();
					compressedPacket.EnsureAvailable(compressionLevel);
					compressedPacket.SetAlgorithm(PgpCryptoHelper.ParseCompressionAlgorithm(GetCompressionAlgorithm()));
					PacketStream2.WritePackets(packets, encoded);
					// All packets built so far are serialized and compressed into one packet,
					// which replaces them.
					compressedPacket.Compress(encoded.GetBytes(), encoded.GetLength());
					packets.Clear();
					packets.Add((object)compressedPacket);
					LogPackets(packets);
					LogInfo("Finished compressing data");
				}
				if (encrypt)
				{
					message.SetText("Starting to encrypt, encryption algorithm is ");
					message.Add(IsWindowsPlatform());
					LogInfo(message.GetText());
					// Compression comes before encryption, so the compressed packet is what gets
					// encrypted.
					EncryptPackets(packets);
					LogPackets(packets);
					LogInfo("Finished encrypting data");
				}
			}
			LogInfo("Starting to write output");
			LogPackets(packets);
			TextBuffer output = new TextBuffer();
			PacketStream2.WritePackets(packets, output);
			packets.Clear();
			if (IsArmored())
			{
				ArmoredStream armor = new ArmoredStream();
				CopyHeaders(armor);
				armor.SetWrapHeaders(splitHeaders);
				// Kind 5 marks a detached signature block, which the decoders require for detached
				// data; every other message uses kind 0.
				armor.SetKind(sign && detached ? 5 : 0);
				armor.SetPayload(output.GetBytes(), output.GetLength());
				output.Clear();
				armor.WriteBlock(output);
			}
			try
			{
				outputStream.bJ(output.GetBytes(), 0, output.GetLength());
			}
			catch (System.IO.IOException ex)
			{
				TextBuffer error = new TextBuffer();
				error.SetText("An I/O exception has occurred: ");
				error.Add(PgpException.GetMessage((System.Exception)ex));
				throw new PgpException(116, error.GetText());
			}
			LogInfo("Finished writing output");
		}
		/// <summary>
		/// Copies each stored header into the armor unless a header with that key is already
		/// present, so the first value for a key wins.
		/// </summary>
		private void CopyHeaders(ArmoredStream armor)
		{
			for (int i = 0; i < headers.GetCount(); i++)
			{
				TextAccumulator header = (TextAccumulator)headers.Get(i);
				string key = header.GetPrefix();
				string value = header.GetContent();
				if (armor.FindHeader(key) < 0)
				{
					int count = armor.HeaderCount();
					armor.ResizeHeaders(count + 1);
					armor.SetHeaderKey(count, key);
					armor.SetHeaderValue(count, value);
				}
			}
		}
		/// <summary>
		/// Streams inputStream through one hash per signing key and then creates one signature per
		/// key with secret material, without buffering the data. An unsupported hash gives 126, and
		/// no usable key gives 120.
		/// </summary>
		private void CreateDetachedSignatures(ObjectList output)
		{
			byte hashId = PgpCryptoHelper.ParseHashAlgorithmId(GetSigningHashAlgorithm());
			if (!PgpCryptoHelper.ContainsByte(PgpConstants.PreferredHashAlgorithms, 7, hashId))
			{
				TextBuffer error = new TextBuffer();
				error.SetText("Unsupported signing algorithm: ");
				error.Add(GetSigningHashAlgorithm());
				error.Add(".");
				throw new PgpException(126, error.GetText());
			}
			ObjectList keys = signingKeys;
			int count = 0;
			ObjectList hashes = new ObjectList();
			TextBuffer enabled = new TextBuffer();
			// hashes and enabled get one entry per key, with null and 0 for keys without secret
			// material, so index i still matches keys[i] in the signing loop below.
			for (int i = 0; i < keys.GetCount(); i++)
			{
				if (((PgpKeyManager)keys.Get(i)).HasSecretKey())
				{
					System.Security.Cryptography.HashAlgorithm hash = PgpCryptoHelper.CreateHashAlgorithm((int)hashId);
					enabled.Append((byte)1);
					hashes.Add((object)hash);
					count++;
				}
				else
				{
					hashes.Add((object)null);
					enabled.Append((byte)0);
				}
			}
			if (count == 0)
			{
				throw new PgpException(120, "A signing key was not specified.");
			}
			try
			{
				byte[] buffer = new byte[131072];
				bool hasData = false;
				int read = 0;
				while ((read = inputStream.qk(buffer)) > 0)
				{
					if (!hasData)
					{
						hasData = true;
					}
					for (int i = 0; i < hashes.GetCount(); i++)
					{
						if (enabled.GetCharAt(i) != 0 && hashes.Get(i) != null)
						{
							PgpCryptoHelper.HashUpdateRange((System.Security.Cryptography.HashAlgorithm)hashes.Get(i), buffer, 0, read);
						}
					}
					AdvanceReadProgress(read);
				}
				if (!allowEmptyInput && !hasData)
				{
					throw new PgpException(141, PgpCryptoHelper.GetErrorDescription(141));
				}
			}
			catch (System.IO.IOException ex)
			{
				string text = "An I/O exception has occurred: " + PgpException.GetMessage((System.Exception)ex);
				throw new PgpException(115, text);
			}
			catch (CryptoException2 ex)
			{
				throw new PgpException(ex);
			}
			// Each signing key uses its own hash, looked up by the key's index in the list.
			for (int i = 0; i < keys.GetCount(); i++)
			{
				PgpKeyManager key = (PgpKeyManager)keys.Get(i);
				if (key.HasSecretKey())
				{
					SignaturePacket signature = new SignaturePacket();
					key.SetPassphraseProvider(this);
					key.SignKey((System.Security.Cryptography.HashAlgorithm)hashes.Get(i), hashId, signature, keySelectionMethod, forceV3Signature);
					output.Add((object)signature);
				}
			}
		}
		/// <summary>
		/// Signs the buffered input as clear-signed text: CRLF and canonical forms are hashed
		/// through a format-116 literal, only the resulting signature packets are kept, and the
		/// armor carries the original text as cleartext with those signatures in its block.
		/// </summary>
		private void ClearSignInMemory()
		{
			TextBuffer data = new TextBuffer();
			TextBuffer canonical = new TextBuffer();
			TextBuffer lines = new TextBuffer();
			LiteralDataPacket literal = new LiteralDataPacket();
			ReadAll(inputStream, data);
			PgpCryptoHelper.AppendWithCrLf(data.GetBytes(), data.GetLength(), lines);
			PgpCryptoHelper.DearmorBuffer(lines, canonical);
			// Emptiness is judged on the canonical form, after line-ending conversion.
			if (!allowEmptyInput && canonical.GetLength() <= 0)
			{
				throw new PgpException(141, PgpCryptoHelper.GetErrorDescription(141));
			}
			literal.ReadChunk(canonical.GetBytes(), canonical.GetLength());
			literal.SetFormat(116);
			ObjectList signatures = new ObjectList();
			ObjectList packets = new ObjectList();
			SignLiteral(literal, packets);
			// SignLiteral returns one-pass and literal packets too; a clear signature block
			// carries only the signatures.
			for (int i = 0; i < packets.GetCount(); i++)
			{
				Packet packet = (Packet)packets.Get(i);
				if (packet.GetTag() == 2)
				{
					signatures.Add((object)packet);
				}
			}
			ArmoredStream armor = new ArmoredStream();
			TextBuffer cleartext = new TextBuffer();
			TextBuffer output = new TextBuffer();
			CopyHeaders(armor);
			armor.SetKind(6);
			PgpCryptoHelper.AppendEncodedBytes(cleartext, data.GetBytes(), 0, data.GetLength());
			armor.SetCleartext(cleartext.GetText());
			armor.SetHashes(GetSigningHashAlgorithm());
			lines.Clear();
			PacketStream2.WritePackets(signatures, lines);
			armor.SetPayload(lines.GetBytes(), lines.GetLength());
			armor.WriteBlock(output);
			try
			{
				outputStream.bJ(output.GetBytes(), 0, output.GetLength());
			}
			catch (System.IO.IOException ex)
			{
				TextBuffer error = new TextBuffer();
				error.SetText("An I/O exception has occurred: ");
				error.Add(PgpException.GetMessage((System.Exception)ex));
				throw new PgpException(ex, 116, error.GetText());
			}
		}
		/// <summary>
		/// Builds the signed structure around literal in output. For each key with secret material
		/// it hashes the literal afresh, signs, and inserts its one-pass packet just before the
		/// literal and its signature just after it. For keys A then B this gives one-pass A,
		/// one-pass B, literal, signature B, signature A.
		/// </summary>
		private void SignLiteral(LiteralDataPacket literal, ObjectList output)
		{
			byte hashId = PgpCryptoHelper.ParseHashAlgorithmId(GetSigningHashAlgorithm());
			if (!PgpCryptoHelper.ContainsByte(PgpConstants.PreferredHashAlgorithms, 7, hashId))
			{
				TextBuffer error = new TextBuffer();
				error.SetText("Unsupported signing algorithm: ");
				error.Add(GetSigningHashAlgorithm());
				error.Add(".");
				throw new PgpException(126, error.GetText());
			}
			ObjectList keys = signingKeys;
			int count = 0;
			output.Add((object)literal);
			for (int i = 0; i < keys.GetCount(); i++)
			{
				PgpKeyManager key = (PgpKeyManager)keys.Get(i);
				if (key.HasSecretKey())
				{
					OnePassSignaturePacket onePassPacket = new OnePassSignaturePacket();
					key.AddSignature(hashId, onePassPacket, keySelectionMethod);
					System.Security.Cryptography.HashAlgorithm hashAlgorithm = PgpCryptoHelper.CreateHashAlgorithm((int)hashId);
					try
					{
						PgpCryptoHelper.HashUpdateFromStart(hashAlgorithm, literal.IsSubpacket(), literal.GetDataLength());
					}
					catch (CryptoException2 ex)
					{
						throw new PgpException(ex);
					}
					SignaturePacket signature = new SignaturePacket();
					key.SetPassphraseProvider(this);
					key.SignKey(hashAlgorithm, hashId, signature, keySelectionMethod, forceV3Signature);
					count++;
					// Earlier one-pass packets are marked nested before the new pair is inserted
					// around the literal, so the newest one-pass packet sits nearest the literal
					// and stays unmarked.
					for (int j = 0; j < output.GetCount(); j++)
					{
						Packet packet = (Packet)output.Get(j);
						if (packet.GetTag() == 4)
						{
							((OnePassSignaturePacket)packet).SetNested(true);
						}
						else if (packet.GetTag() == 11)
						{
							output.InsertAt(signature, j + 1);
							output.InsertAt(onePassPacket, j);
							break;
						}
					}
				}
			}
			if (count == 0)
			{
				throw new PgpException(120, "A signing key was not specified.");
			}
		}
		/// <summary>
		/// Replaces the packet list with session-key packets followed by one data packet that holds
		/// the serialized original packets. A cipher name that parses to 0 leaves the list
		/// unencrypted.
		/// </summary>
		private void EncryptPackets(ObjectList packets)
		{
			byte algorithm = PgpCryptoHelper.ParseSymmetricAlgorithm(IsWindowsPlatform());
			if (algorithm != 0)
			{
				if (!PgpCryptoHelper.ContainsByte(PgpConstants.PreferredSymmetricCiphers, 8, algorithm))
				{
					TextBuffer error = new TextBuffer();
					error.SetText("Unsupported symmetric algorithm: ");
					error.Add(IsWindowsPlatform());
					error.Add(".");
					throw new PgpException(125, error.GetText());
				}
				TextBuffer plain = new TextBuffer();
				PacketStream2.WritePackets(packets, plain);
				packets.Clear();
				TextBuffer sessionKey = new TextBuffer();
				CreateSessionKeyPackets(packets, sessionKey);
				if (useIntegrityProtection)
				{
					IntegrityProtectedDataPacket protectedPacket = new IntegrityProtectedDataPacket();
					protectedPacket.EncryptAndAppend(sessionKey.GetBytes(), sessionKey.GetLength(), algorithm, plain.GetBytes(), plain.GetLength());
					packets.Add((object)protectedPacket);
				}
				else
				{
					EncryptedDataPacket encryptedPacket = new EncryptedDataPacket();
					encryptedPacket.EncryptAndAppend(sessionKey.GetBytes(), sessionKey.GetLength(), (int)algorithm, plain.GetBytes(), plain.GetLength());
					packets.Add((object)encryptedPacket);
				}
			}
		}
		/// <summary>
		/// With a passphrase, a single symmetric session packet fills sessionKey and recipients are
		/// ignored. Otherwise sessionKey is filled for the cipher's key length and one public-key
		/// session packet is made per recipient with a public or secret key. With no usable
		/// recipient, encoding fails with 123.
		/// </summary>
		private void CreateSessionKeyPackets(ObjectList output, TextBuffer sessionKey)
		{
			byte algorithm = PgpCryptoHelper.ParseSymmetricAlgorithm(IsWindowsPlatform());
			if (!PgpCryptoHelper.IsNullOrEmptyText(GetPassphrase()))
			{
				SymmetricKeyEncryptedSessionKeyPacket symmetricPacket = new SymmetricKeyEncryptedSessionKeyPacket();
				symmetricPacket.SetAlgorithm(algorithm);
				symmetricPacket.DecryptSessionKey(GetPassphrase(), sessionKey);
				output.Add((object)symmetricPacket);
				return;
			}
			// The key length in bytes is the cipher's bit size divided by 8; for example, 256 bits
			// gives 32.
			int keyLength = PgpCryptoHelper.GetSymmetricKeySizeBits(algorithm) / 8;
			sessionKey.Clear();
			PgpCryptoHelper.AppendFingerprintAlgorithm(sessionKey, keyLength);
			ObjectList keys = recipientKeys;
			int count = 0;
			for (int i = 0; i < keys.GetCount(); i++)
			{
				PgpKeyManager key = (PgpKeyManager)keys.Get(i);
				if (key.HasPublicKey() || key.HasSecretKey())
				{
					count++;
					PublicKeyEncryptedSessionKeyPacket sessionPacket = new PublicKeyEncryptedSessionKeyPacket();
					sessionPacket.SetSymmetricAlgorithm(algorithm);
					sessionPacket.SetSessionKey(sessionKey.GetBytes(), sessionKey.GetLength());
					key.EncryptWithInfo(sessionPacket, keySelectionMethod);
					output.Add((object)sessionPacket);
				}
			}
			if (count == 0)
			{
				throw new PgpException(123, "An encryption key was not specified.");
			}
		}
		/// <summary>
		/// Prefers a key that directly holds this key id and has a public key ring. Only if none is
		/// found does it ask keys whose default user id is "*" to look the id up themselves.
		/// </summary>
		private PgpKeyManager FindVerificationKey(string keyId)
		{
			ObjectList keys = verificationKeys;
			for (int i = 0; i < keys.GetCount(); i++)
			{
				PgpKeyManager key = (PgpKeyManager)keys.Get(i);
				if (key.HasUserId(keyId) && key.GetPublicKeyRing() != null)
				{
					return key;
				}
			}
			TextBuffer userId = new TextBuffer();
			for (int i = 0; i < keys.GetCount(); i++)
			{
				PgpKeyManager key = (PgpKeyManager)keys.Get(i);
				userId.SetText(key.GetDefaultUserId());
				if (userId.Equal("*"))
				{
					key = key.FindUserIdKey(keyId);
					if (key != null && key.GetPublicKeyRing() != null)
					{
						return key;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Searches signingKeys for a key holding this id with secret material. The wildcard pass,
		/// used only when asked, lets keys whose default user id is "*" find the id themselves.
		/// </summary>
		private PgpKeyManager FindDecryptionKey(string keyId, bool useWildcards)
		{
			ObjectList keys = signingKeys;
			for (int i = 0; i < keys.GetCount(); i++)
			{
				PgpKeyManager key = (PgpKeyManager)keys.Get(i);
				if (key.HasUserId(keyId) && key.HasSecretKey())
				{
					return key;
				}
			}
			if (!useWildcards)
			{
				return null;
			}
			TextBuffer userId = new TextBuffer();
			for (int i = 0; i < keys.GetCount(); i++)
			{
				PgpKeyManager key = (PgpKeyManager)keys.Get(i);
				userId.SetText(key.GetDefaultUserId());
				if (userId.Equal("*"))
				{
					key = key.FindUserIdKey(keyId);
					if (key != null && key.HasSecretKey())
					{
						return key;
					}
				}
			}
			return null;
		}
		private void LogInfo(string text)
		{
			if (logLevel >= LogLevelInfo)
			{
				NotifyMessage(text);
			}
		}
		private void LogVerbose(string text)
		{
			if (logLevel >= LogLevelVerbose)
			{
				NotifyMessage(text);
			}
		}
		private void LogDebug(string text)
		{
			if (logLevel >= 3)
			{
				NotifyMessage(text);
			}
		}
		/// <summary>
		/// Packet dumps appear from level 2; level 3 adds full detail.
		/// </summary>
		private void LogPackets(ObjectList packets)
		{
			if (logLevel >= LogLevelVerbose)
			{
				TextBuffer text = new TextBuffer();
				Packet.WritePackets(text, packets, logLevel >= 3);
				NotifyMessage(text.GetText());
			}
		}
		private void LogPacket(Packet packet)
		{
			if (logLevel >= LogLevelVerbose)
			{
				NotifyMessage((logLevel >= 3) ? packet.ToString() : packet.Describe());
			}
		}
		/// <summary>
		/// Adds count to the processed total and returns a percentage capped at 100, or -1 when the
		/// size is unknown or 0. For example, 50 processed of 200 gives 25.
		/// </summary>
		private int UpdateProgress(long count)
		{
			processedBytes += count;
			int percent = -1;
			if (totalBytes > 0L)
			{
				percent = (int)(processedBytes * 100L / totalBytes);
				if (percent > 100)
				{
					percent = 100;
				}
			}
			return percent;
		}
		private void ApplyFlags(int value)
		{
			autoCompression = (value & FlagAutoCompression) == FlagAutoCompression;
			autoEncryption = (value & FlagAutoEncryption) == FlagAutoEncryption;
			autoHash = (value & FlagAutoHash) == FlagAutoHash;
		}
		/// <summary>
		/// Enforces requireEncryption after the decrypting states and requireSignature after the
		/// verifying states, using the flags that decoding set. It runs after the output has been
		/// written.
		/// </summary>
		private void CheckRequirements(int operation)
		{
			if (operation == StateDecrypt || operation == StateDecryptAndVerify)
			{
				if (requireEncryption && !messageDecrypted)
				{
					throw new PgpException(143, "The message is not encrypted.");
				}
			}
			if (operation == StateVerify || operation == StateDecryptAndVerify)
			{
				if (requireSignature && !signatureVerified)
				{
					throw new PgpException(142, "The message is not signed.");
				}
			}
		}
		/// <summary>
		/// Called with the key's user id, key id and passphrase array; it goes straight to
		/// TryPassphrase.
		/// </summary>
		public override void ReadSubpackets(string userId, string keyId, string[] passphrases)
		{
			TryPassphrase(userId, keyId, passphrases);
		}
		/// <summary>
		/// Serves the read adapter: it raises a kind-1 progress event, then moves whatever
		/// inputMessage holds after the event into target and empties inputMessage. Calling it when
		/// readFromProgressEvent is false fails with 508.
		/// </summary>
		public void ReportReadProgress(TextBuffer target)
		{
			if (readFinished)
			{
				return;
			}
			if (!readFromProgressEvent)
			{
				throw new PgpException(508, "ReadFromProgressEvent is false, should not happen");
			}
			bool[] done = new bool[] { readFinished };
			int percent = UpdateProgress(0L);
			NotifyProgress(processedBytes, percent, 1, done);
			target.Assign(inputMessage);
			inputMessage.Clear();
		}
		/// <summary>
		/// Serves the write adapter: each chunk is appended to outputMessage, and an empty chunk
		/// marks the end. When ThrottleProgress raises a kind-2 event, outputMessage is cleared so
		/// each event carries only the bytes since the last one.
		/// </summary>
		public void ReportWriteProgress(TextBuffer data)
		{
			if (!writeToProgressEvent)
			{
				throw new PgpException(508, "WriteToProgressEvent is false, should not happen");
			}
			outputMessage.Append(data.GetBytes(), data.GetLength());
			bool[] done = new bool[] { data.GetLength() <= 0 };
			int percent = UpdateProgress(0L);
			if (ThrottleProgress((long)outputMessage.GetLength(), processedBytes, percent, 2, done))
			{
				outputMessage.Clear();
			}
		}
		/// <summary>
		/// Appends chunks to target while source.qk returns a positive count; an IOException
		/// becomes error 115.
		/// </summary>
		private static void ReadAll(ByteStream2 source, TextBuffer target)
		{
			int read = 0;
			byte[] buffer = new byte[131072];
			try
			{
				while ((read = source.qk(buffer)) > 0)
				{
					target.Append(buffer, read);
				}
			}
			catch (System.IO.IOException ex)
			{
				string text = "An I/O exception has occurred: " + PgpException.GetMessage((System.Exception)ex);
				throw new PgpException(115, text);
			}
		}
		/// <summary>
		/// Logs the request, passes the key id through PgpCryptoHelper.TrimBufferToLimit, and
		/// forwards the user id, key id and passphrase array to the owner through
		/// RequestPassphrase.
		/// </summary>
		public void TryPassphrase(string userId, string keyId, string[] passphrases)
		{
			TextBuffer id = new TextBuffer();
			TextBuffer message = new TextBuffer();
			message.SetText("Trying passphrase for key(");
			message.Add(userId);
			message.Add(", id=");
			message.Add(keyId);
			message.Add(")");
			LogVerbose(message.GetText());
			id.SetText(keyId);
			PgpCryptoHelper.TrimBufferToLimit(id);
			RequestPassphrase(userId, id.GetText(), passphrases);
		}
		/// <summary>
		/// Logs the recipient with its full key id but reports it to the owner after
		/// TrimBufferToLimit has been applied.
		/// </summary>
		public void OnRecipientInfo(string keyId, string publicKeyAlgorithm)
		{
			TextBuffer id = new TextBuffer();
			TextBuffer message = new TextBuffer();
			message.SetText("Found recipient info. Key id is \"");
			message.Add(keyId);
			message.Add("\", public key algorithm is \"");
			message.Add(publicKeyAlgorithm);
			message.Add("\"");
			LogVerbose(message.GetText());
			id.SetText(keyId);
			PgpCryptoHelper.TrimBufferToLimit(id);
			OnRecipientKey(id.GetText(), publicKeyAlgorithm);
		}
		public void OnSignatureInfo(string keyId, string hashAlgorithm, string publicKeyAlgorithm)
		{
			TextBuffer id = new TextBuffer();
			TextBuffer message = new TextBuffer();
			message.SetText("Found signature info. Key id is \"");
			message.Add(keyId);
			message.Add("\", signing algorithm is \"");
			message.Add(hashAlgorithm);
			message.Add("\", public key algorithm is \"");
			message.Add(publicKeyAlgorithm);
			message.Add("\"");
			LogVerbose(message.GetText());
			id.SetText(keyId);
			PgpCryptoHelper.TrimBufferToLimit(id);
			OnSignatureKey(id.GetText(), hashAlgorithm, publicKeyAlgorithm);
		}
		/// <summary>
		/// Only SignatureValid sets signatureVerified, which CheckRequirements reads for
		/// requireSignature; every result is still reported to the owner.
		/// </summary>
		public void OnSignatureResult(string keyId, int result)
		{
			TextBuffer id = new TextBuffer();
			TextBuffer message = new TextBuffer();
			message.SetText("The signature of key(id=");
			message.Add(keyId);
			message.Add(") ");
			switch (result)
			{
				case SignatureValid:
					message.Add("verification succeeded");
					signatureVerified = true;
					break;
				case SignatureInvalid:
					message.Add("verification failed");
					break;
				case SignatureKeyNotFound:
					message.Add("required key could not be found");
					break;
			}
			LogVerbose(message.GetText());
			id.SetText(keyId);
			PgpCryptoHelper.TrimBufferToLimit(id);
			OnSignatureStatus(id.GetText(), result);
		}
		/// <summary>
		/// Logs the error at info level and passes the code and text to the owner; it does not
		/// throw, so decoding can continue after error 119.
		/// </summary>
		public void OnError(int code, string description)
		{
			TextBuffer message = new TextBuffer();
			message.SetText("Error[");
			message.Append(code);
			message.Add("]: ");
			message.Add(description);
			LogInfo(message.GetText());
			WriteTokenCode(code, description);
		}
		/// <summary>
		/// Adds count to pendingProgressBytes and raises the event when the threshold is reached,
		/// at 100 percent, or when done is set. For example, with a threshold of 65536 and
		/// 131072-byte chunks, every chunk raises one.
		/// </summary>
		private bool ThrottleProgress(long count, long processed, int percent, int kind, bool[] done)
		{
			pendingProgressBytes += count;
			if (pendingProgressBytes >= progressThreshold || percent >= 100 || done[0])
			{
				NotifyProgress(processed, percent, kind, done);
				pendingProgressBytes = 0L;
				return true;
			}
			return false;
		}
		/// <summary>
		/// Zero or negative counts, such as the end-of-input read, are ignored. Other counts update
		/// the percentage and may raise a kind-0 event.
		/// </summary>
		public void AdvanceReadProgress(long count)
		{
			if (count <= 0L)
			{
				return;
			}
			bool[] done = new bool[1];
			int percent = UpdateProgress(count);
			ThrottleProgress(count, processedBytes, percent, 0, done);
		}
		/// <summary>
		/// This method and the ones that follow forward to eventSink when the owner implements
		/// IRecordWriter2, and otherwise do nothing.
		/// </summary>
		public override void WriteTokenCode(int code, string description)
		{
			if (eventSink != null)
			{
				eventSink.WriteTokenCode(code, description);
			}
		}
		public void RequestPassphrase(string userId, string keyId, string[] passphrases)
		{
			if (eventSink != null)
			{
				eventSink.RaiseFiles(userId, keyId, passphrases);
			}
		}
		public void OnRecipientKey(string keyId, string publicKeyAlgorithm)
		{
			if (eventSink != null)
			{
				eventSink.RaiseEntry(keyId, publicKeyAlgorithm);
			}
		}
		public void OnSignatureKey(string keyId, string hashAlgorithm, string publicKeyAlgorithm)
		{
			if (eventSink != null)
			{
				eventSink.RaiseItem(keyId, hashAlgorithm, publicKeyAlgorithm);
			}
		}
		public void OnSignatureStatus(string keyId, int result)
		{
			if (eventSink != null)
			{
				eventSink.RaiseWarning(keyId, result);
			}
		}
		public void NotifyMessage(string text)
		{
			if (eventSink != null)
			{
				eventSink.RaiseError(text);
			}
		}
		public void NotifyProgress(long processed, int percent, int kind, bool[] done)
		{
			if (eventSink != null)
			{
				eventSink.RaiseBytes(processed, percent, kind, done);
			}
		}
	}
}
