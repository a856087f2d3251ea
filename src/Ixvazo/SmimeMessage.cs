/*
 * Wraps S/MIME message work (encrypting, signing, signing plus encrypting, decrypting, verifying
 * and unwrapping) behind one settings object. Callers configure it through setters or through
 * named config properties. Action methods such as EncryptMessage and VerifySignature call
 * RunAction. RunAction clears ResultData, picks input and output streams in PrepareStreams (caller
 * stream first, then file path, then in-memory bytes), dispatches to a stream method and finally
 * runs CleanupStreams, which captures in-memory output. Each of the six stream methods branches on
 * UsesCryptoApi: one branch hands the streams and header lists to a lazily created
 * TransformPipeline, the other builds an SmimeProcessor for outgoing data or an SmimeMessageFilter
 * for incoming data from the stored fields. The signer found by a verification is kept and joins
 * the certificate list used by the next verification.
 */
namespace Ixvazo {
	internal sealed class SmimeMessage:SecurityProvider {
		// --- CONSTANTS ---
		public const int ModeNone6 = 0;
		public const int ModeRead = 1;
		public const int ModeWrite = 2;
		public const int ModeVerify = 3;
		public const int ModeSign = 4;
		public const int ModeEncrypt = 5;
		public const int ModeDecrypt = 6;

		/// <summary>
		/// The Action codes match the cases in RunAction's switch and the literals the public
		/// action methods pass, e.g. SignMessage passes 3 (ActionSign). PrepareStreams and
		/// CleanupStreams treat 8 (ActionExport) specially.
		/// </summary>
		internal const int ActionReset = 0;
		internal const int ActionResetKeep = 1;
		internal const int ActionEncrypt = 2;
		internal const int ActionSign = 3;
		internal const int ActionEnvelope = 4;
		internal const int ActionDecrypt = 5;
		internal const int ActionVerify = 6;
		internal const int ActionUnwrap = 7;
		internal const int ActionExport = 8;
		internal const int ActionImport = 9;

		public const int ContentDefault = 0;
		public const int ContentAlternate = 1;
		
		public const int FormatBinary = 0;
		
		public const int FormatText = 1;

		// -- locals ---
		protected internal int CurrentAction;
		/// <summary>
		/// Bit length of the content-encryption key. ParseLong sets it from the algorithm name; it
		/// stays 0 for names it does not list, unless the resulting OID is one of the two that
		/// default to 128.
		/// </summary>
		protected internal int KeyBitLength;
		/// <summary>
		/// Kept as the inverse of ApplyBase64Encoding when set through the ApplyB64Encoding
		/// property. Outgoing processors receive it through SetOpaque.
		/// </summary>
		protected internal bool Base64Disabled;
		/// <summary>
		/// Selects the digest in ComputeHash, using codes 1 to 6. SignStream and EnvelopeStream
		/// reset it to 0, after which ComputeHash does nothing.
		/// </summary>
		protected internal int HashAlgorithmCode;
		/// <summary>
		/// True only when PrepareStreams built the stream itself instead of taking
		/// CustomInputStream. CleanupStreams and RunAction's error path use these flags to decide
		/// which streams get ou called on them.
		/// </summary>
		protected internal bool OwnsInputStream;
		protected internal bool OwnsOutputStream;

		/// <summary>
		/// Passed to SetSignDetached. In BuildMimeHeaders it also gates the file-extension type
		/// lookup. BoolToBit sets it and GetSyncLock reads it.
		/// </summary>
		protected internal bool SigningEnabled;

		protected internal bool UseCertChain;

		protected internal bool IncludeOriginator;

		protected internal bool IncludeHeaders;

		protected internal bool UseOaep;

		protected internal bool UsePss;
		protected internal bool RequireOaep;
		protected internal bool RequirePss;

		private bool useAlgorithmOids;
		private bool verifyCertChain;

		private bool normalizeMic;

		protected internal bool ApplyBase64Encoding = true;
		protected internal bool GenerateSignatureTimestamp = true;
		protected internal bool IncludeInternalHeaders = true;
		protected internal bool ParseInternalHeaders = true;
		protected internal bool UseRandomFilling = true;

		protected internal bool WrapDigestInfo = true;

		/// <summary>
		/// When false, PrepareStreams refuses an existing output file, but only when no
		/// CustomOutputStream is set.
		/// </summary>
		private bool overwriteAllowed = true;
		private string oaepHashAlgorithm = "sha256";
		private string oaepMgf1HashAlgorithm = "";
		private string oaepParameters = "";

		/// <summary>
		/// Recomputed by every BuildMimeHeaders call. The sign and envelope paths hand it to the
		/// processor's SetUseCustomAwtEventQueue.
		/// </summary>
		private bool preserveContentEncoding;
		private int signerInfoType;
		private int recipientInfoType;

		/// <summary>
		/// Handed to SetDecodeEncodings in DecryptStream and UnwrapStream.
		/// </summary>
		private bool processTransferEncodingForResult = true;

		/// <summary>
		/// Caller-supplied streams take priority over file paths and byte arrays in PrepareStreams
		/// and are never marked as owned.
		/// </summary>
		protected internal ByteStream2 CustomInputStream;
		protected internal ByteStream2 CustomOutputStream;
		protected internal MimeDocument CryptoSession;
		protected internal CertificateManager2 SigningIdentity;
		protected internal CertificateManager2 VerifiedSigner;
		protected internal CertificateManager2 DecryptionIdentity;
		protected internal CertificateManager2 EncryptionIdentity;

		/// <summary>
		/// Typed as object and created on first use by GetPipeline. The same TransformPipeline
		/// serves every later action, with Reset and Finish called around each one.
		/// </summary>
		private object pipeline;
		/// <summary>
		/// Non-null only when the constructor's eventSource implements IBlockWriter. It is passed
		/// to every filter and reader and used by WriteTokenCode.
		/// </summary>
		private IBlockWriter eventSink;

		/// <summary>
		/// Headers of the input message. ReadHeaderBlock fills them from the stream, incoming paths
		/// render them as text for the filter, and BuildMimeHeaders works on a clone of them.
		/// </summary>
		protected internal ObjectList MessageHeaders = new ObjectList();
		protected internal ObjectList ResultHeaders = new ObjectList();
		protected internal ObjectList EncryptionCertificates = new ObjectList();
		protected internal ObjectList VerifiedCertificates = new ObjectList();
		protected internal ObjectList AdditionalCertificates = new ObjectList();
		protected internal System.Collections.Hashtable OidNameMap = new System.Collections.Hashtable();

		protected internal string InputContentType = "";
		protected internal string InputContentTransferEncoding = "";
		protected internal string ExtraParameterOne = "";
		protected internal string ExtraParameterTwo = "";
		protected internal string ExtraParameterThree = "";
		protected internal string EncryptionAlgorithmOid = "";
		protected internal string DigestAlgorithmName = "";
		protected internal string MimeHeaderText = "";
		protected internal string CryptoProviderName = "";
		protected internal string RecipientCertificate = "";
		protected internal string RecipientCertificateFile = "";
		protected internal string SmimeCapabilities = "";
		protected internal string SignatureScheme = "";
		protected internal string EncryptionPaddingScheme = "";
		/// <summary>
		/// Cleared at the start of each RunAction. It holds a digest from ComputeHash, content from
		/// VerifyDetached or decoded bytes from SignDataWithOptions. GetResultData returns it
		/// Base64-encoded.
		/// </summary>
		protected internal byte[] ResultData = SecurityProvider.EmptyBytes;

		/// <summary>
		/// Second and third input sources in PrepareStreams, used only when CustomInputStream is
		/// null. A non-empty path wins over inputBytes.
		/// </summary>
		private string inputFilePath;
		private byte[] inputBytes;
		private string outputFilePath;
		private byte[] outputBytes;

		private ByteStream2 inputStream;
		private ByteStream2 outputStream;
		/// <summary>
		/// Set through the Close*StreamAfterProcess properties. They make CleanupStreams call ou on
		/// caller-supplied streams as well as owned ones.
		/// </summary>
		private bool closeInputStream;
		private bool closeOutputStream;
		/// <summary>
		/// Non-null only while VerifyStream's non-API branch runs, so that SetVerifiedSigner can
		/// push a new certificate list into the live filter.
		/// </summary>
		private SmimeMessageFilter activeVerifier;

		/// <summary>
		/// Only an eventSource that is an IBlockWriter is kept. ResetDefaults does not touch
		/// OidNameMap, so the entries added below survive later resets.
		/// </summary>
		public SmimeMessage(object eventSource, object context):base(context) {
			if (eventSource is IBlockWriter) {
				eventSink = (IBlockWriter)eventSource;
			}
			CryptoSession = new MimeDocument(null, context);
			ResetDefaults();
			DictionaryHelper.SetValue((System.Collections.IDictionary)OidNameMap, (object)"1.2.840.113549.1.9.1", (object)"E");
			DictionaryHelper.SetValue((System.Collections.IDictionary)OidNameMap, (object)"2.5.4.3", (object)"CN");
			DictionaryHelper.SetValue((System.Collections.IDictionary)OidNameMap, (object)"2.5.4.6", (object)"C");
			DictionaryHelper.SetValue((System.Collections.IDictionary)OidNameMap, (object)"2.5.4.7", (object)"L");
			DictionaryHelper.SetValue((System.Collections.IDictionary)OidNameMap, (object)"2.5.4.8", (object)"S");
			DictionaryHelper.SetValue((System.Collections.IDictionary)OidNameMap, (object)"2.5.4.9", (object)"STREET");
			DictionaryHelper.SetValue((System.Collections.IDictionary)OidNameMap, (object)"2.5.4.10", (object)"O");
			DictionaryHelper.SetValue((System.Collections.IDictionary)OidNameMap, (object)"2.5.4.11", (object)"OU");
			DictionaryHelper.SetValue((System.Collections.IDictionary)OidNameMap, (object)"2.5.4.12", (object)"T");
			DictionaryHelper.SetValue((System.Collections.IDictionary)OidNameMap, (object)"2.5.4.17", (object)"PostalCode");
		}

		/// <summary>
		/// Public entry to the name-based dispatch below: a valueless property reads, and one with
		/// a value writes.
		/// </summary>
		public string ReadSetting(ConfigProperty property) {
			return this.ApplyConfigProperty(property);
		}

		/// <summary>
		/// Each branch either returns the current value as text when the property is valueless, or
		/// stores the new value and returns an empty string. Names not matched here, and matched
		/// branches that do not return, fall through to the base call at the end. Booleans come
		/// back in the "True"/"False" form of bool.ToString.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty property) {
			if (property.IsNamed("GenerateSignatureTimestamp")) {
				// The timestamp option is refused when base.IsReady() is false, the same condition
				// under which UsesCryptoApi returns true.
				if (!base.IsReady()) {
					throw new PgpException(ErrorCodes.ErrorCode204, "Generating timestamps is not configurable when using the Crypto API.");
				}
				if (!property.IsValueless()) {
					GenerateSignatureTimestamp = property.GetBooleanValue();
					return "";
				}
				else {
					return GenerateSignatureTimestamp.ToString() ?? "";
				}
			}
			else if (property.IsNamed("IncludeHeaders")) {
				if (!property.IsValueless()) {
					IncludeHeaders = property.GetBooleanValue();
					return "";
				}
				else {
					return IncludeHeaders.ToString() ?? "";
				}
			}
			else if (property.IsNamed("UseRandomFilling")) {
				if (!property.IsValueless()) {
					UseRandomFilling = property.GetBooleanValue();
					return "";
				}
				else {
					return UseRandomFilling.ToString() ?? "";
				}
			}
			else if (property.IsNamed("RecipientCert")) {
				if (!property.IsValueless()) {
					RecipientCertificate = property.GetRawValue();
					return "";
				}
				else {
					return RecipientCertificate;
				}
			}
			else if (property.IsNamed("RecipientCertFile")) {
				if (!property.IsValueless()) {
					RecipientCertificateFile = property.GetRawValue();
					return "";
				}
				else {
					return RecipientCertificateFile;
				}
			}
			else if (property.IsNamed("ApplyB64Encoding")) {
				if (!property.IsValueless()) {
					ApplyBase64Encoding = property.GetBooleanValue();
					// Both fields are updated together so that Base64Disabled, which the outgoing
					// processors read, follows the new setting.
					Base64Disabled = !ApplyBase64Encoding;
					return "";
				}
				else {
					return ApplyBase64Encoding.ToString() ?? "";
				}
			}
			else if (property.IsNamed("ParseInternalHeaders")) {
				if (!property.IsValueless()) {
					ParseInternalHeaders = property.GetBooleanValue();
					return "";
				}
				else {
					return ParseInternalHeaders.ToString() ?? "";
				}
			}
			else if (property.IsNamed("IncludeInternalHeaders")) {
				if (!property.IsValueless()) {
					IncludeInternalHeaders = property.GetBooleanValue();
					return "";
				}
				else {
					return IncludeInternalHeaders.ToString() ?? "";
				}
			}
			else if (property.IsNamed("InputMessageSigned")) {
				// Read-only: a value supplied for this name skips the branch and reaches the base
				// call. The result comes from scanning MessageHeaders in IsSignedInput.
				if (property.IsValueless()) {
					return this.IsSignedInput().ToString() ?? "";
				}
			}
			else if (property.IsNamed("InputMessageEncrypted")) {
				if (property.IsValueless()) {
					return this.IsEncryptedInput().ToString() ?? "";
				}
			}
			else if (property.IsNamed("useOAEP")) {
				if (!property.IsValueless()) {
					UseOaep = property.GetBooleanValue();
					return "";
				}
				else {
					return UseOaep.ToString() ?? "";
				}
			}
			else if (property.IsNamed("OAEPRSAHashAlgorithm")) {
				if (property.IsValueless()) {
					return this.GetOaepHashAlgorithm() ?? "";
				}
				// After storing, no return follows, so control also reaches
				// base.ApplyConfigProperty at the end. The same holds for the MGF1 and OAEPParams
				// branches.
				this.SetOaepHashAlgorithm(property.GetRawValue());
			}
			else if (property.IsNamed("OAEPMGF1HashAlgorithm")) {
				if (property.IsValueless()) {
					return this.GetOaepMgf1HashAlgorithm() ?? "";
				}
				this.SetOaepMgf1HashAlgorithm(property.GetRawValue());
			}
			else if (property.IsNamed("OAEPParams")) {
				if (property.IsValueless()) {
					return this.GetOaepParameters() ?? "";
				}
				this.SetOaepParameters(property.GetRawValue());
			}
			else if (property.IsNamed("NormalizeMIC")) {
				if (property.IsValueless()) {
					return this.normalizeMic.ToString() ?? "";
				}
				this.normalizeMic = property.GetBooleanValue();
				return "";
			}
			else if (property.IsNamed("UsePSS")) {
				if (!property.IsValueless()) {
					UsePss = property.GetBooleanValue();
					return "";
				}
				else {
					return UsePss.ToString() ?? "";
				}
			}
			else if (property.IsNamed("RequireOAEP")) {
				if (!property.IsValueless()) {
					RequireOaep = property.GetBooleanValue();
					return "";
				}
				else {
					return RequireOaep.ToString() ?? "";
				}
			}
			else if (property.IsNamed("RequirePSS")) {
				if (!property.IsValueless()) {
					RequirePss = property.GetBooleanValue();
					return "";
				}
				else {
					return RequirePss.ToString() ?? "";
				}
			}
			else if (property.IsNamed("WrapDigestInfo")) {
				if (property.IsValueless()) {
					return this.GetWrapDigestInfo().ToString() ?? "";
				} else {
					this.SetWrapDigestInfo(property.GetBooleanValue());
					return "";
				}
			}
			else if (property.IsNamed("CloseInputStreamAfterProcess")) {
				if (property.IsValueless()) {
					return closeInputStream.ToString() ?? "";
				}
				this.closeInputStream = property.GetBooleanValue();
				return "";
			}
			else if (property.IsNamed("CloseOutputStreamAfterProcess")) {
				if (property.IsValueless()) {
					return closeOutputStream.ToString() ?? "";
				}
				this.closeOutputStream = property.GetBooleanValue();
				return "";
			}
			else if (property.IsNamed("SMIMECapabilities")) {
				if (property.IsValueless()) {
					return this.SmimeCapabilities;
				}
				SmimeCapabilities = property.GetRawValue();
				return "";
			}
			else if (property.IsNamed("SignatureScheme")) {
				// SignatureScheme and EncryptionPaddingScheme are read-only here. VerifyDetached
				// and DecryptStream fill them.
				if (property.IsValueless()) {
					return SignatureScheme;
				}
			}
			else if (property.IsNamed("EncryptionPaddingScheme")) {
				if (property.IsValueless()) {
					return EncryptionPaddingScheme;
				}
			}
			else if (property.IsNamed("InputContentType")) {
				if (property.IsValueless()) {
					return InputContentType;
				}
				InputContentType = property.GetRawValue();
				return "";
			}
			else if (property.IsNamed("InputContentTransferEncoding")) {
				if (property.IsValueless()) {
					return InputContentTransferEncoding;
				}
				InputContentTransferEncoding = property.GetRawValue();
				return "";
			}
			else if (property.IsNamed("RecipientInfoType")) {
				if (property.IsValueless()) {
					return recipientInfoType.ToString() ?? "";
				}
				recipientInfoType = property.GetIntValue();
				return "";
			}
			else if (property.IsNamed("SignerInfoType")) {
				if (property.IsValueless()) {
					return signerInfoType.ToString() ?? "";
				}
				signerInfoType = property.GetIntValue();
				return "";
			}
			else if (property.IsNamed("UseAlgorithmOIDS")) {
				if (property.IsValueless()) {
					return useAlgorithmOids.ToString() ?? "";
				}
				useAlgorithmOids = property.GetBooleanValue();
				return "";
			}
			else if (property.IsNamed("VerifyCertChain")) {
				if (property.IsValueless()) {
					return verifyCertChain.ToString() ?? "";
				}
				verifyCertChain = property.GetBooleanValue();
				return "";
			}
			else if (property.IsNamed("VerifyMessageSignature")) {
				if (!property.IsValueless()) {
					// The value must be two Base64 strings joined by a comma, signature first;
					// e.g. "QUJD,REVG" yields two parts. Any other part count throws before
					// anything is decoded.
					string[] parts = StringHelper.Tokenize(property.GetRawValue(), ",", true);
					if (parts.Length != 2) {
						throw new PgpException(0, "Invalid input parameters.");
					}
					byte[] signature = StringHelper.DecodeBase64(parts[0]);
					byte[] content = StringHelper.DecodeBase64(parts[1]);
					this.VerifyDetached(signature, content);
					return "";
				}
			}
			else if (property.IsNamed("SignerCertsThumbprint")) {
				// A supplied value is decoded as a signature and answered with the CRLF-separated
				// list from GetSignerThumbprints instead of an empty string.
				if (!property.IsValueless()) {
					byte[] signature = StringHelper.DecodeBase64(property.GetRawValue());
					return this.GetSignerThumbprints(signature);
				}
			}
			else if (property.IsNamed("ProcessTransferEncodingForResult")) {
				if (property.IsValueless()) {
					return processTransferEncodingForResult.ToString() ?? "";
				}
				processTransferEncodingForResult = property.GetBooleanValue();
				return "";
			}
			else if (property.IsNamed("UseNewErrorCodes")) {
				// Goes through static ErrorCodes members rather than a field of this instance.
				if (property.IsValueless()) {
					return ErrorCodes.IsOffsetApplied().ToString() ?? "";
				}
				ErrorCodes.SetOffsetApplied(property.GetBooleanValue());
				return "";
			}
			else if (property.IsNamed("UseCryptoAPI")) {
				if (!property.IsValueless()) {
					// UseCryptoAPI and UseInternalSecurityAPI both write through SetFlagBit with
					// opposite polarity. Their getters report base.IsReady() inverted and as is.
					this.SetFlagBit(!property.GetBooleanValue());
					return "";
				}
				else {
					return (!base.IsReady()).ToString() ?? "";
				}
			}
			else if (property.IsNamed("CSP")) {
				// The provider name is only available on the crypto API path, that is, when
				// base.IsReady() is false.
				if (base.IsReady()) {
					throw new PgpException(ErrorCodes.ErrorCode204, "Getting the CSP is not available when not using the Crypto API.");
				}
				if (!property.IsValueless()) {
					this.SetCryptoProviderName(property.GetRawValue());
					return "";
				}
				else {
					return this.GetCryptoProviderName();
				}
			}
			else if (property.IsNamed("UseInternalSecurityAPI")) {
				if (!property.IsValueless()) {
					this.SetFlagBit(property.GetBooleanValue());
					return "";
				}
				else {
					return base.IsReady().ToString() ?? "";
				}
			}
			else if (property.IsNamed("UseFIPSCompliantAPI")) {
				if (!property.IsValueless()) {
					// Setting FIPS mode is left to the base class; reading comes from the static
					// SecurityProvider.FipsCompliantEnabled.
					return base.ApplyConfigProperty(property);
				}
				else {
					return SecurityProvider.FipsCompliantEnabled.ToString() ?? "";
				}
			}
			return base.ApplyConfigProperty(property);
		}

		/// <summary>
		/// A stream set here is used for every later action. Unless CloseInputStreamAfterProcess is
		/// on, cleanup does not call ou on it.
		/// </summary>
		public void SetInputStream(ByteStream2 stream) {
			this.CustomInputStream = stream;
		}

		public void SetOutputStream(ByteStream2 stream) {
			this.CustomOutputStream = stream;
		}

		/// <summary>
		/// Each call appends and duplicates are not filtered. RequireEncryptionCertificate later
		/// counts only entries with non-empty public bytes.
		/// </summary>
		public void AddEncryptionCertificate(byte[] certificateData) {
			CertificateManager2 certificate = new CertificateManager2(certificateData);
			this.EncryptionCertificates.Add((object)certificate);
		}

		/// <summary>
		/// Each public action method passes the Action code that RunAction dispatches, here 2 for
		/// ActionEncrypt.
		/// </summary>
		public void EncryptMessage() {
			this.RunAction(2);
		}

		public void SignMessage() {
			this.RunAction(3);
		}

		public void EnvelopeMessage() {
			this.RunAction(4);
		}

		public void DecryptMessage() {
			this.RunAction(5);
		}

		public void VerifySignature() {
			this.RunAction(6);
		}

		public void UnwrapMessage() {
			this.RunAction(7);
		}

		/// <summary>
		/// Passes 1, which RunAction handles by calling ResetDefaults without preparing any
		/// streams.
		/// </summary>
		public void ResetState() {
			this.RunAction(1);
		}

		public void SetHashAlgorithm(int algorithm) {
			this.HashAlgorithmCode = algorithm;
		}

		public void SetSigningIdentity(CertificateManager2 identity) {
			// A null identity is accepted and clears the signer. An identity from the special
			// store type is refused with PlatformUnavailableError.
			if (identity != null && identity.IsSpecialStore()) {
				throw new PgpException(SecurityProvider.PlatformUnavailableError, "The SecurityKey store type is not supported for this operation.");
			}
			this.SigningIdentity = identity;
		}

		public CertificateManager2 GetSigningIdentity() {
			return this.SigningIdentity;
		}

		public void SetEncryptionIdentity(CertificateManager2 identity) {
			this.EncryptionIdentity = identity;
		}

		/// <summary>
		/// Returns EncryptionIdentity as set by SetEncryptionIdentity. It is unrelated to
		/// base.IsReady(), which the crypto-API checks in this class call.
		/// </summary>
		public CertificateManager2 IsReady() {
			return this.EncryptionIdentity;
		}

		public void SetDecryptionIdentity(CertificateManager2 identity) {
			this.DecryptionIdentity = identity;
		}

		/// <summary>
		/// VerifiedSigner also feeds GetVerificationCertificates. While VerifyStream is running,
		/// the live filter therefore receives the rebuilt list at once.
		/// </summary>
		public void SetVerifiedSigner(CertificateManager2 signer) {
			this.VerifiedSigner = signer;
			if (this.activeVerifier != null) {
				this.activeVerifier.SetRecipientCertificates(this.GetVerificationCertificates());
			}
		}

		public CertificateManager2 GetVerifiedSigner() {
			return this.VerifiedSigner;
		}

		public ObjectList GetAdditionalCertificates() {
			return this.AdditionalCertificates;
		}

		public void SetBase64Disabled(bool value) {
			this.Base64Disabled = value;
		}

		public bool GetCharsetModeValue() {
			return this.Base64Disabled;
		}

		public void BoolToBit(bool value) {
			this.SigningEnabled = value;
		}

		public bool GetSyncLock() {
			return this.SigningEnabled;
		}

		public void SetWrapDigestInfo(bool value) {
			this.WrapDigestInfo = value;
		}

		public bool GetWrapDigestInfo() {
			return this.WrapDigestInfo;
		}

		/// <summary>
		/// Uppercases and normalizes the name, takes a key length from the names it knows, then
		/// converts the name to an OID. For example, "aescbc192" becomes "AESCBC192" with
		/// KeyBitLength 192, while ResetDefaults' "3DES" matches no branch and gets 0 unless its
		/// OID is one of the two checked below.
		/// </summary>
		public void ParseLong(string algorithm) {
			algorithm = algorithm.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			this.EncryptionAlgorithmOid = StringHelper.NormalizePath(algorithm);
			if (this.EncryptionAlgorithmOid.Equals("RC2CBC40")) {
				this.KeyBitLength = 40;
			}
			else if (this.EncryptionAlgorithmOid.Equals("RC2CBC64")) {
				this.KeyBitLength = 64;
			}
			else if (this.EncryptionAlgorithmOid.Equals("RC2CBC128")) {
				this.KeyBitLength = 128;
			}
			else if (this.EncryptionAlgorithmOid.Equals("AESCBC128")) {
				this.KeyBitLength = 128;
			}
			else if (this.EncryptionAlgorithmOid.Equals("AESCBC192")) {
				this.KeyBitLength = 192;
			}
			else if (this.EncryptionAlgorithmOid.Equals("AESCBC256")) {
				this.KeyBitLength = 256;
			}
			else {
				this.KeyBitLength = 0;
			}
			// The check below runs on the converted OID. A length of 0 for either listed OID
			// becomes 128, while a length already set by the name branches is kept.
			this.EncryptionAlgorithmOid = AlgorithmOidMap.NameToOid(this.EncryptionAlgorithmOid);
			if (this.EncryptionAlgorithmOid.Equals("1.2.840.113549.3.2") || this.EncryptionAlgorithmOid.Equals("2.16.840.1.101.3.4.1.2")) {
				if (this.KeyBitLength == 0) {
					this.KeyBitLength = 128;
				}
			}
		}

		public string GetEncryptionAlgorithm() {
			return this.EncryptionAlgorithmOid;
		}

		public void SetUseCertChain(bool value) {
			this.UseCertChain = value;
		}

		public bool GetUseCertChain() {
			return this.UseCertChain;
		}

		/// <summary>
		/// BuildMimeHeaders overwrites MimeHeaderText at the start of the non-API encrypt, sign and
		/// envelope paths, so a value set here is replaced there. EncryptContent uses it as set.
		/// </summary>
		public void SetMimeHeaderText(string text) {
			this.MimeHeaderText = StringHelper.NormalizePath(text);
		}

		public string GetMimeHeaderText() {
			return this.MimeHeaderText;
		}

		public void SetIncludeOriginator(bool value) {
			this.IncludeOriginator = value;
		}

		public bool GetIncludeOriginator() {
			return this.IncludeOriginator;
		}

		public void SetIncludeHeaders(bool value) {
			this.IncludeHeaders = value;
		}

		public bool GetIncludeHeaders() {
			return this.IncludeHeaders;
		}

		public void SetOverwriteAllowed(bool value) {
			this.overwriteAllowed = value;
		}

		public bool GetOverwriteAllowed() {
			return this.overwriteAllowed;
		}

		public ObjectList GetInputHeaders() {
			return this.MessageHeaders;
		}

		public string GetInputHeaderText() {
			return this.FormatHeaders(this.MessageHeaders);
		}

		public void SetInputHeaders(ObjectList headers) {
			this.MessageHeaders = headers;
		}

		/// <summary>
		/// Parses into the existing MessageHeaders list instead of replacing it; SetInputHeaders
		/// swaps the list object instead.
		/// </summary>
		public void SetInputHeaderText(string text) {
			HeaderBlock.ParseInto(this.MessageHeaders, text);
		}

		public ObjectList GetResultHeaders() {
			return this.ResultHeaders;
		}

		/// <summary>
		/// Writes "Name:", then a space, the content and CRLF, so ("Subject","Hi") gives "Subject:
		/// Hi\r\n". An entry with an empty prefix gives " Hi\r\n", a leading-space continuation
		/// line.
		/// </summary>
		public string FormatHeaders(ObjectList headers) {
			string result = "";
			for (int index = 0; index < headers.GetCount(); index++) {
				if (((TextAccumulator)headers.Get(index)).GetPrefix().Length > 0) {
					result = result + ((TextAccumulator)headers.Get(index)).GetPrefix() + ":";
				}
				result = result + " " + ((TextAccumulator)headers.Get(index)).GetContent() + "\r\n";
			}
			return result;
		}

		public void SetResultHeaders(ObjectList headers) {
			this.ResultHeaders = headers;
		}

		public void SetResultHeaderText(string text) {
			HeaderBlock.ParseInto(this.ResultHeaders, text);
		}

		public string GetResultHeaderText() {
			return this.FormatHeaders(this.ResultHeaders);
		}

		/// <summary>
		/// Lowercases the rendered result headers and looks for any of three markers anywhere in
		/// the text, including inside parameter values.
		/// </summary>
		public bool IsSignedResult() {
			string text = this.FormatHeaders(this.ResultHeaders).ToLower(System.Globalization.CultureInfo.InvariantCulture);
			if (text.IndexOf("application/pkcs7-signature", System.StringComparison.Ordinal) != -1) {
				return true;
			}
			if (text.IndexOf("application/x-pkcs7-signature", System.StringComparison.Ordinal) != -1) {
				return true;
			}
			if (text.IndexOf("signed-data", System.StringComparison.Ordinal) != -1) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Only the enveloped-data marker counts here; a pkcs7-mime content type alone does not.
		/// </summary>
		public bool IsEnvelopedResult() {
			if (this.FormatHeaders(this.ResultHeaders).ToLower(System.Globalization.CultureInfo.InvariantCulture).ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("enveloped-data", System.StringComparison.Ordinal) != -1) {
				return true;
			}
			return false;
		}

		public bool IsSignedInput() {
			string text = this.FormatHeaders(this.MessageHeaders).ToLower(System.Globalization.CultureInfo.InvariantCulture);
			if (text.IndexOf("application/pkcs7-signature", System.StringComparison.Ordinal) != -1) {
				return true;
			}
			if (text.IndexOf("application/x-pkcs7-signature", System.StringComparison.Ordinal) != -1) {
				return true;
			}
			if (text.IndexOf("signed-data", System.StringComparison.Ordinal) != -1) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Any pkcs7-mime content type matches here. A header with application/pkcs7-mime;
		/// smime-type=signed-data therefore counts as encrypted and also, through the signed-data
		/// marker, as signed.
		/// </summary>
		public bool IsEncryptedInput() {
			string text = this.FormatHeaders(this.MessageHeaders).ToLower(System.Globalization.CultureInfo.InvariantCulture);
			if (text.IndexOf("application/pkcs7-mime", System.StringComparison.Ordinal) != -1) {
				return true;
			}
			if (text.IndexOf("application/x-pkcs7-mime", System.StringComparison.Ordinal) != -1) {
				return true;
			}
			if (text.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("enveloped-data", System.StringComparison.Ordinal) != -1) {
				return true;
			}
			return false;
		}

		public void SetEncryptionCertificates(ObjectList certificates) {
			this.EncryptionCertificates = certificates;
		}

		public ObjectList GetEncryptionCertificates() {
			return this.EncryptionCertificates;
		}

		public ObjectList GetVerifiedCertificates() {
			return this.VerifiedCertificates;
		}

		public string GetDigestAlgorithmName() {
			return this.DigestAlgorithmName;
		}

		public void SetDigestAlgorithmName(string algorithm) {
			algorithm = algorithm.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			this.DigestAlgorithmName = AlgorithmOidMap.NameToOid(StringHelper.NormalizePath(algorithm));
		}

		public string GetExtraParameterOne() {
			return this.ExtraParameterOne;
		}

		public void SetExtraParameterOne(string value) {
			this.ExtraParameterOne = value;
		}

		public string GetExtraParameterTwo() {
			return this.ExtraParameterTwo;
		}

		public void SetExtraParameterTwo(string value) {
			this.ExtraParameterTwo = value;
		}

		public string GetExtraParameterThree() {
			return this.ExtraParameterThree;
		}

		public void SetExtraParameterThree(string value) {
			this.ExtraParameterThree = value;
		}

		/// <summary>
		/// Returns ResultData Base64-encoded rather than as raw bytes, and null if the encoding
		/// throws.
		/// </summary>
		public byte[] GetResultData() {
			try {
				return StringHelper.EncodeBase64(this.ResultData, false);
			} catch (System.Exception) {
				return null;
			}
		}

		public bool IsApplyBase64Encoding() {
			return this.ApplyBase64Encoding;
		}

		public void SetApplyBase64Encoding(bool value) {
			this.ApplyBase64Encoding = value;
		}

		/// <summary>
		/// Forwards to CryptoSession.SetDontFoldHeaders.
		/// </summary>
		public void SetSessionFlag(bool value) {
			this.CryptoSession.SetDontFoldHeaders(value);
		}

		protected internal string GetCryptoProviderName() {
			return this.CryptoProviderName;
		}

		protected internal void SetCryptoProviderName(string name) {
			this.CryptoProviderName = name;
		}

		/// <summary>
		/// Same layout as FormatHeaders for named headers, but an entry with an empty prefix is
		/// written without a leading space, e.g. "Hi\r\n".
		/// </summary>
		public string FormatHeadersWithSpace(ObjectList headers) {
			string result = "";
			for (int index = 0; index < headers.GetCount(); index++) {
				TextAccumulator header = (TextAccumulator)headers.Get(index);
				if (header.GetPrefix().Length > 0) {
					result = result + header.GetPrefix() + ": ";
				}
				result = result + header.GetContent() + "\r\n";
			}
			return result;
		}

		public string GetResultHeadersFormatted() {
			return this.FormatHeadersWithSpace(this.ResultHeaders);
		}

		public bool GetUsePss() {
			return this.UsePss;
		}

		public void SetUsePss(bool value) {
			this.UsePss = value;
		}

		public bool GetUseOaep() {
			return this.UseOaep;
		}

		public void SetUseOaep(bool value) {
			this.UseOaep = value;
		}

		public void SetOaepHashAlgorithm(string algorithm) {
			this.oaepHashAlgorithm = algorithm;
		}

		public string GetOaepHashAlgorithm() {
			return this.oaepHashAlgorithm;
		}

		public string GetOaepMgf1HashAlgorithm() {
			return this.oaepMgf1HashAlgorithm;
		}

		public void SetOaepMgf1HashAlgorithm(string algorithm) {
			this.oaepMgf1HashAlgorithm = algorithm;
		}

		public void SetOaepParameters(string parameters) {
			this.oaepParameters = parameters;
		}

		public string GetOaepParameters() {
			return this.oaepParameters;
		}

		/// <summary>
		/// Creates the pipeline once, passing this instance, and keeps it in the object-typed field
		/// for later calls.
		/// </summary>
		private TransformPipeline GetPipeline() {
			if (this.pipeline == null) {
				this.pipeline = new TransformPipeline(this);
			}
			return (TransformPipeline)this.pipeline;
		}

		/// <summary>
		/// Maps HashAlgorithmCode to a digest name: 1 sha1, 2 md5, 3 sha-224, 4 sha-256, 5 sha-384,
		/// 6 sha-512. Any other code returns at once and leaves ResultData as it was. Crypto
		/// failures surface as PgpException.
		/// </summary>
		protected internal void ComputeHash(byte[] data) {
			string algorithm = "";
			if (this.HashAlgorithmCode == 2) {
				algorithm = "md5";
			}
			else if (this.HashAlgorithmCode == 1) {
				algorithm = "sha1";
			}
			else if (this.HashAlgorithmCode == 4) {
				algorithm = "sha-256";
			}
			else if (this.HashAlgorithmCode == 5) {
				algorithm = "sha-384";
			}
			else if (this.HashAlgorithmCode == 6) {
				algorithm = "sha-512";
			}
			else if (this.HashAlgorithmCode == 3) {
				algorithm = "sha-224";
			}
			else {
				return;
			}
			try {
				this.ResultData = HashComputer.ComputeHash2(algorithm, data);
			} catch (CryptoException2 ex) {
				throw new PgpException((System.Exception)ex);
			}
		}

		internal void ClearResultData() {
			this.ResultData = SecurityProvider.EmptyBytes;
		}

		/// <summary>
		/// Restores action state, input and output sources, header lists, recipients and the
		/// algorithm defaults (3DES content encryption, SHA256 digest, a text/plain MIME header).
		/// Fields not listed, such as SigningIdentity, CustomInputStream and the OAEP settings,
		/// keep their values.
		/// </summary>
		public void ResetDefaults() {
			this.CurrentAction = 0;
			this.UseCertChain = true;
			this.SigningEnabled = true;
			this.inputBytes = SecurityProvider.EmptyBytes;
			this.outputBytes = SecurityProvider.EmptyBytes;
			this.MessageHeaders.Clear();
			this.ResultHeaders.Clear();
			this.EncryptionCertificates.Clear();
			// The same call that UseInternalSecurityAPI=true makes.
			this.SetFlagBit(true);
			this.ParseLong("3DES");
			this.SetDigestAlgorithmName("SHA256");
			this.MimeHeaderText = "Content-Type: text/plain\r\n";
			this.inputFilePath = "";
			this.outputFilePath = "";
			this.closeInputStream = false;
			this.closeOutputStream = false;
			this.UseRandomFilling = true;
			this.InputContentType = "";
			this.InputContentTransferEncoding = "";
			this.VerifiedSigner = null;
			this.overwriteAllowed = true;
			this.IncludeHeaders = false;
		}

		/// <summary>
		/// ResultData is cleared and CurrentAction set before streams are prepared, because
		/// PrepareStreams and CleanupStreams check CurrentAction for code 8. Actions 0 and 1 only
		/// reset and return, without touching streams.
		/// </summary>
		internal void RunAction(int action) {
			this.ClearResultData();
			this.CurrentAction = action;
			if (action != 0 && action != 1) {
				this.PrepareStreams();
			}
			try {
				switch (action) {
					// initialize
					case 0:
					case 1:
						this.ResetDefaults();
						return;
					// encrypt
					case 2:
						this.EncryptStream();
						break;
					case 3:
						this.SignStream();
						break;
					case 4:
						this.EnvelopeStream();
						break;
					// decrypt
					case 5:
						this.DecryptStream();
						break;
					// verify
					case 6:
						this.VerifyStream();
						break;
					// decrypt and verify
					case 7:
						this.UnwrapStream();
						break;
					case 8:
						this.WriteCertificateBundle();
						break;
					case 9:
						this.ParseEnvelopeHeaders();
						break;
				}
			} catch (PgpException ex) {
				if (this.UsesCryptoApi()) {
					this.GetPipeline().Finish();
				}
				else {
					try {
						if (this.OwnsInputStream) {
							this.inputStream.ou();
							this.inputStream = null;
						}
						if (this.OwnsOutputStream) {
							this.outputStream.ou();
							this.outputStream = null;
						}
					} catch (System.Exception) {
					}
				}
				throw ex;
			}
			// Reached only on success. CurrentAction goes back to 0 afterwards, so later direct
			// calls to PrepareStreams see no special action.
			this.CleanupStreams();
			this.CurrentAction = 0;
		}

		public void ExportCertificates() {
			this.RunAction(8);
		}

		public void ExtractContent() {
			this.RunAction(9);
		}

		/// <summary>
		/// Runs as action 8, so PrepareStreams skips the pipeline reset and CleanupStreams neither
		/// finishes the pipeline nor captures outputBytes. The reader gets inputStream and
		/// eventSink but not outputStream.
		/// </summary>
		public void WriteCertificateBundle() {
			CmsMessageReader reader = new CmsMessageReader(this.eventSink);
			reader.SetUnwrapKeys(this.useAlgorithmOids);
			reader.Decrypt(this.FormatHeadersWithSpace(this.MessageHeaders), this.inputStream);
		}

		public void ParseEnvelopeHeaders() {
			// IncludeHeaders is tested first, so when it is true DetectSignedContent never runs
			// and inputStream is not re-wrapped. Otherwise the header block is read only when the
			// first chunk looks like one. The other incoming paths use the same test.
			if (this.IncludeHeaders || this.DetectSignedContent()) {
				this.ReadHeaderBlock();
			}
			SmimeMessageFilter filter = new SmimeMessageFilter(this.eventSink, SyncLock, this.outputStream);
			// Signed mode and BoolToBit(true) are forced on the filter. Output goes to
			// outputStream and no result headers are stored.
			filter.SetIsSigned(true);
			filter.BoolToBit(true);
			filter.ProcessMessage(this.GetInputHeaderText(), this.inputStream);
		}

		public void EncryptStream() {
			if (this.UsesCryptoApi()) {
				// The API path for encryption. Each stream method calls a different pipeline
				// method with the same four arguments.
				this.GetPipeline().Prepare(this.inputStream, this.outputStream, this.MessageHeaders, this.ResultHeaders);
			}
			else {
				// BuildMimeHeaders(2) fills MimeHeaderText before the processor reads it.
				// RequireEncryptionCertificate then fails before any output is written.
				this.BuildMimeHeaders(2);
				this.RequireEncryptionCertificate();
				SmimeProcessor processor = new SmimeProcessor(SyncLock);
				processor.ParseIntLenient(EncryptionAlgorithmOid);
				processor.SetRecipients(EncryptionCertificates);
				processor.SetPaddingEnabled(UseOaep);
				processor.SetDigestName(GetOaepHashAlgorithm());
				processor.SetEncoding(GetOaepMgf1HashAlgorithm());
				processor.PassThrough(GetOaepParameters());
				processor.SetEncryptionFlags(recipientInfoType);
				// Arguments two to four are true, false, false here, false/false/true for sign and
				// true/false/true for envelope. EncryptContent fills these positions from its
				// encrypt, flag and sign parameters. The inner MIME header text is passed only
				// when IncludeInternalHeaders is on.
				ByteStream2 encoded = processor.CreateOutputStream(this.inputStream, true, false, false, IncludeInternalHeaders ? this.MimeHeaderText : "", ApplyBase64Encoding, 0);
				try {
					// With IncludeHeaders, the processor's outer MIME headers go to the output
					// ahead of the body; otherwise they are kept in ResultHeaders for the caller.
					if (this.IncludeHeaders) {
						this.outputStream.kG(StringHelper.GetBytes(processor.GetMimeHeaders()));
					}
					else {
						this.SetResultHeaderText(processor.GetMimeHeaders());
					}
					int count = 0;
					byte[] buffer = new byte[FlagWide];
					// Repeats while qk reports a positive count, passing the buffer and that count
					// to bJ.
					while ((count = encoded.qk(buffer)) > 0) {
						this.outputStream.bJ(buffer, 0, count);
					}
				} catch (System.IO.IOException ex) {
					throw new PgpException(ErrorCodes.ErrorCode220, "Unable to encrypt stream (" + PgpException.Describe((System.Exception)ex, true) + ").");
				}
			}
		}

		public void SignStream() {
			if (this.UsesCryptoApi()) {
				this.GetPipeline().Execute(this.inputStream, this.outputStream, this.MessageHeaders, this.ResultHeaders);
			}
			else {
				this.BuildMimeHeaders(3);
				this.RequireSigningIdentity();
				// Clearing HashAlgorithmCode means a ComputeHash call after signing leaves
				// ResultData untouched.
				this.HashAlgorithmCode = 0;
				SmimeProcessor processor = new SmimeProcessor(SyncLock);
				// What ties each config property to its effect is the pairing of field to
				// processor setter, not the setter name. For example, UsePSS reaches
				// SetCanonicalized, WrapDigestInfo reaches SetStreaming and SMIMECapabilities
				// reaches SetSignerName.
				processor.SetOpaque(Base64Disabled);
				processor.SetFirstCertificate(SigningIdentity);
				processor.SetSignerVersion(signerInfoType);
				processor.SetSecondCertificate(EncryptionIdentity);
				processor.SetSignDetached(SigningEnabled);
				processor.SetIncludeCerts(GenerateSignatureTimestamp);
				processor.SetHashName(DigestAlgorithmName);
				processor.SetIncludeChain(UseCertChain);
				processor.SetOmitCerts(IncludeOriginator);
				processor.SetStreaming(WrapDigestInfo);
				processor.SetCanonicalized(UsePss);
				processor.SetUseCustomAwtEventQueue(preserveContentEncoding);
				processor.SetSignerName(SmimeCapabilities);
				ByteStream2 encoded = processor.CreateOutputStream(this.inputStream, false, false, true, IncludeInternalHeaders ? this.MimeHeaderText : "", ApplyBase64Encoding, 0);
				try {
					if (this.IncludeHeaders) {
						this.outputStream.kG(StringHelper.GetBytes(processor.GetMimeHeaders()));
					}
					else {
						this.SetResultHeaderText(processor.GetMimeHeaders());
					}
					int count = 0;
					byte[] buffer = new byte[FlagWide];
					while ((count = encoded.qk(buffer)) > 0) {
						this.outputStream.bJ(buffer, 0, count);
					}
				} catch (System.IO.IOException ex) {
					throw new PgpException(ErrorCodes.ErrorCode220, "Unable to encrypt stream (" + PgpException.Describe((System.Exception)ex, true) + ").");
				}
			}
		}

		public void EnvelopeStream() {
			if (this.UsesCryptoApi()) {
				this.GetPipeline().Validate(this.inputStream, this.outputStream, this.MessageHeaders, this.ResultHeaders);
			}
			else {
				this.BuildMimeHeaders(4);
				this.RequireEncryptionCertificate();
				this.HashAlgorithmCode = 0;
				SmimeProcessor processor = new SmimeProcessor(SyncLock);
				processor.SetOpaque(this.Base64Disabled);
				processor.SetFirstCertificate(this.SigningIdentity);
				processor.SetSecondCertificate(this.EncryptionIdentity);
				processor.SetSignDetached(this.SigningEnabled);
				processor.ParseIntLenient(this.EncryptionAlgorithmOid);
				processor.SetIncludeCerts(this.GenerateSignatureTimestamp);
				processor.SetHashName(this.DigestAlgorithmName);
				processor.SetIncludeChain(this.UseCertChain);
				processor.SetOmitCerts(this.IncludeOriginator);
				processor.SetRecipients(this.EncryptionCertificates);
				processor.SetPaddingEnabled(this.UseOaep);
				processor.SetDigestName(this.GetOaepHashAlgorithm());
				processor.SetEncoding(this.GetOaepMgf1HashAlgorithm());
				processor.PassThrough(this.GetOaepParameters());
				processor.SetStreaming(this.WrapDigestInfo);
				processor.SetCanonicalized(this.UsePss);
				processor.SetUseCustomAwtEventQueue(this.preserveContentEncoding);
				processor.SetEncryptionFlags(this.recipientInfoType);
				processor.SetSignerVersion(this.signerInfoType);
				processor.SetSignerName(SmimeCapabilities);
				// Unlike the encrypt and sign paths, MimeHeaderText is passed here whether or not
				// IncludeInternalHeaders is set.
				ByteStream2 encoded = processor.CreateOutputStream(this.inputStream, true, false, true, this.MimeHeaderText, this.ApplyBase64Encoding, 0);
				try {
					if (this.IncludeHeaders) {
						this.outputStream.kG(StringHelper.GetBytes(processor.GetMimeHeaders()));
					}
					else {
						this.SetResultHeaderText(processor.GetMimeHeaders());
					}
					int count = 0;
					byte[] buffer = new byte[FlagWide];
					while ((count = encoded.qk(buffer)) > 0) {
						this.outputStream.bJ(buffer, 0, count);
					}
				} catch (System.IO.IOException ex) {
					throw new PgpException(ErrorCodes.ErrorCode220, "Unable to encrypt stream (" + PgpException.Describe((System.Exception)ex, true) + ").");
				}
			}
		}

		public void DecryptStream() {
			if (this.IncludeHeaders || this.DetectSignedContent()) {
				this.ReadHeaderBlock();
			}
			if (this.UsesCryptoApi()) {
				this.GetPipeline().Transform(this.inputStream, this.outputStream, this.MessageHeaders, this.ResultHeaders);
			}
			else {
				SmimeMessageFilter filter = new SmimeMessageFilter(this.eventSink, SyncLock, this.outputStream);
				// Config properties reach the filter under other setter names: UseRandomFilling
				// feeds SetUseStrongKeys, RequireOAEP feeds SetPreferStrongCipher and RequirePSS
				// feeds SetIncludeCertsOnly.
				filter.SetUseStrongKeys(UseRandomFilling);
				filter.SetEncrypted(true);
				filter.SetPreferStrongCipher(RequireOaep);
				filter.SetIncludeCertsOnly(RequirePss);
				// SigningIdentity becomes the filter's signing certificate and DecryptionIdentity
				// its rollover certificate.
				filter.SetSigningCertificate(this.SigningIdentity);
				filter.SetRolloverCertificate(this.DecryptionIdentity);
				filter.SetRecipientCert(this.RecipientCertificate);
				filter.PassThrough(this.RecipientCertificateFile);
				filter.SetDecodeEncodings(this.processTransferEncodingForResult);
				filter.SetAutoFlushInput(this.ParseInternalHeaders);
				filter.ProcessMessage(GetInputHeaderText(), this.inputStream);
				this.SetResultHeaderText(filter.GetCurrentHeaders());
				// The filter's reported algorithm name goes through ParseLong.
				// EncryptionAlgorithmOid and KeyBitLength then describe the processed message
				// instead of the caller's earlier setting.
				this.ParseLong(filter.GetCharsetModeValue());
				this.EncryptionPaddingScheme = filter.IsLegacyPlatformSecurity();
				// This check comes after the output has been written. A true result from
				// HasValidEncryption raises error 192.
				if (filter.HasValidEncryption()) {
					throw new PgpException(ErrorCodes.ErrorCode192, "Unable to decrypt message.");
				}
			}
		}

		public void VerifyStream() {
			// Same header peek as DecryptStream. It must run before the filter reads inputStream,
			// since DetectSignedContent may replace that stream.
			if (this.IncludeHeaders || this.DetectSignedContent()) {
				this.ReadHeaderBlock();
			}
			if (this.UsesCryptoApi()) {
				this.GetPipeline().Complete(this.inputStream, this.outputStream, this.MessageHeaders, this.ResultHeaders);
			}
			else {
				try {
					// Held in a field instead of a local so that SetVerifiedSigner can update this
					// filter while ProcessMessage runs. The finally block clears it.
					this.activeVerifier = new SmimeMessageFilter(this.eventSink, SyncLock, this.outputStream);
					this.activeVerifier.SetIsSigned(true);
					this.activeVerifier.SetPreferStrongCipher(RequireOaep);
					this.activeVerifier.SetIncludeCertsOnly(RequirePss);
					this.activeVerifier.SetRecipientCertificates(this.GetVerificationCertificates());
					this.activeVerifier.SetAutoFlushInput(ParseInternalHeaders);
					this.activeVerifier.SetSkipRevocationCheck(verifyCertChain);
					this.activeVerifier.SetStrictChain(normalizeMic);
					this.activeVerifier.ProcessMessage(GetInputHeaderText(), this.inputStream);
					this.SetResultHeaderText(this.activeVerifier.GetCurrentHeaders());
					// VerifiedSigner is overwritten with the signer found, and
					// GetVerificationCertificates includes it in the next verification's candidate
					// list.
					this.VerifiedSigner = this.activeVerifier.GetVerifierSigningCertificate();
					this.VerifiedCertificates = this.activeVerifier.GetSignerCertificateList();
					// SmimeCapabilities is overwritten with the value the verifier reports,
					// replacing any value set for outgoing messages.
					this.SmimeCapabilities = this.activeVerifier.OpenRecordFile();
					return;
				} catch (System.Exception ex) {
					// Code 201 is kept and every other code becomes 196. For example, a
					// PgpException with 192 is rethrown as a ValidationException with 196;
					// exceptions of other types get 196 directly.
					if (ex is PgpException) {
						int code = ((PgpException)(object)ex).GetErrorCode();
						if (code != ErrorCodes.ErrorCode201) {
							code = ErrorCodes.ErrorCode196;
						}
						throw new ValidationException(ex, code, "Unable to verify signature: " + PgpException.GetMessage(ex));
					}
					throw new ValidationException(ex, ErrorCodes.ErrorCode196, "Unable to verify signature: " + PgpException.GetMessage(ex));
				} finally {
					this.activeVerifier = null;
				}
			}
		}

		/// <summary> Verifies a detached message signature.</summary>
		/// <param name="signature">the signature</param>
		/// <param name="content">the detached content</param>
		public void VerifyDetached(byte[] signature, byte[] content) {
			// Unlike VerifyStream, this works only on the byte arrays and never touches the
			// streams or RunAction.
			try {
				SignedMessageVerifier verifier = new SignedMessageVerifier(null, null, this.GetVerificationCertificates(), "");
				verifier.SetRequirePss(RequirePss);
				SigningOptions options = verifier.VerifyDetached(signature, content);
				// A new list replaces VerifiedCertificates instead of clearing the old one, so
				// lists handed out earlier keep their contents.
				this.VerifiedCertificates = new ObjectList();
				this.VerifiedCertificates.AddAll((System.Collections.ICollection)verifier.GetChainCertificates());
				this.VerifiedSigner = options.Certificate;
				// The options fields are stored as follows: Reason becomes the digest name
				// (uppercased and turned into an OID), Content goes to ResultData, Location to
				// SmimeCapabilities and ContactInfo to SignatureScheme.
				SetDigestAlgorithmName(options.Reason);
				this.ResultData = options.Content;
				this.SmimeCapabilities = options.Location;
				this.SignatureScheme = options.ContactInfo;
			}
			catch (System.Exception ex) {
				if (ex is PgpException) {
					int code = ((PgpException)(object)ex).GetErrorCode();
					if (code != ErrorCodes.ErrorCode201) {
						code = ErrorCodes.ErrorCode196;
					}
					throw new ValidationException(ex, code, "Unable to verify signature: " + PgpException.GetMessage(ex));
				}
				else {
					throw new ValidationException(ex, ErrorCodes.ErrorCode196, "Unable to verify signature: " + PgpException.GetMessage(ex));
				}
			}
		}

		/// <summary> Gets the thumbprints for the certificates that were used to create a signature.</summary>
		/// <param name="signature">the signature</param>
		/// <returns>the thumbprints</returns>
		public string GetSignerThumbprints(byte[] signature) {
			ContentInfo contentInfo = new ContentInfo();
			contentInfo.DecodeComplete(signature);
			SignedDataContent signedData = (SignedDataContent)(object)(contentInfo.Body.Value);
			TextBuffer2 builder = new TextBuffer2();
			// Each entry is read as a plain certificate or, failing that, as an extended
			// certificate's body; entries with neither are skipped. The GetIssuerHash values are
			// joined by CRLF with no trailing separator, so two certificates give "h1\r\nh2".
			for (int index = 0; index < signedData.Certificates.Size(); index++) {
				CertificateChoice choice = (CertificateChoice)(object)(signedData.Certificates.GetItem(index));
				CertificateManager2 certificate = null;
				if (choice.Certificate != null) {
					certificate = new CertificateManager2(choice.Certificate.GetEncoded());
				}
				else if (choice.ExtendedCertificate != null) {
					certificate = new CertificateManager2(choice.ExtendedCertificate.CertificateEntry.CertificateBody.GetEncoded());
				}
				if (certificate != null) {
					if (builder.Length > 0) {
						builder.AppendText("\r\n");
					}
					builder.AppendText(certificate.GetIssuerHash());
				}
			}
			return builder.ToText();
		}

		/// <summary>
		/// Builds a fresh list on each call: AdditionalCertificates first, then VerifiedSigner if
		/// set. With neither, the list is empty.
		/// </summary>
		private ObjectList GetVerificationCertificates() {
			ObjectList certificates = new ObjectList();
			if (this.AdditionalCertificates != null && this.AdditionalCertificates.GetCount() > 0) {
				certificates.AddAll((System.Collections.ICollection)this.AdditionalCertificates);
			}
			if (this.VerifiedSigner != null) {
				certificates.Add((object)this.VerifiedSigner);
			}
			return certificates;
		}

		/// <summary>Decrypts and verifies a message.</summary>
		public void UnwrapStream() {
			if (this.IncludeHeaders || this.DetectSignedContent()) {
				this.ReadHeaderBlock();
			}
			if (this.UsesCryptoApi()) {
				this.GetPipeline().Run(this.inputStream, this.outputStream, this.MessageHeaders, this.ResultHeaders);
			}
			else {
				// A signing identity with a private key is required before any filter is built. It
				// is passed to the filter as the signing certificate.
				this.RequireSigningIdentity();
				SmimeMessageFilter filter = new SmimeMessageFilter(this.eventSink, SyncLock, this.outputStream);
				filter.SetUseStrongKeys(UseRandomFilling);
				filter.SetEncrypted(true);
				filter.SetIsSigned(true);
				filter.SetDecodeEncodings(this.processTransferEncodingForResult);
				filter.SetPreferStrongCipher(RequireOaep);
				filter.SetIncludeCertsOnly(RequirePss);
				filter.SetSigningCertificate(this.SigningIdentity);
				filter.SetRecipientCert(this.RecipientCertificate);
				filter.PassThrough(this.RecipientCertificateFile);
				filter.SetRecipientCertificates(this.GetVerificationCertificates());
				filter.SetSkipRevocationCheck(verifyCertChain);
				// Input headers are rendered with FormatHeadersWithSpace here, so continuation
				// entries have no leading space, unlike in DecryptStream and VerifyStream.
				filter.ProcessMessage(this.FormatHeadersWithSpace(this.MessageHeaders), this.inputStream);
				this.SetResultHeaderText(filter.GetCurrentHeaders());
				this.VerifiedSigner = filter.GetVerifierSigningCertificate();
				this.VerifiedCertificates = filter.GetSignerCertificateList();
				if (filter.HasValidEncryption()) {
					throw new PgpException(ErrorCodes.ErrorCode192, "Unable to decrypt message.");
				}
			}
		}

		/// <summary>
		/// Peeks at a single Read of up to 8192 bytes. It returns true when a CRLF CRLF occurs and
		/// the bytes before it pass IsValidHeaderBlock. inputStream is then replaced by the
		/// buffering reader so that later reads see the whole input. Only the bytes from that one
		/// Read are examined.
		/// </summary>
		public bool DetectSignedContent() {
			try {
				bool found = false;
				BufferedReadStream reader = new BufferedReadStream(this.inputStream);
				byte[] buffer = new byte[8192];
				int count = reader.Read(buffer);
				if (count > 0) {
					ByteBuffer2 data = new ByteBuffer2(buffer, 0, count);
					int headerEnd = data.IndexOf(SecurityProvider.DoubleCrLfBytes);
					if (headerEnd >= 0 && SmimeMessageFilter.IsValidHeaderBlock(data.Slice(0, headerEnd), true)) {
						found = true;
					}
					// Unread runs whether or not a header was found, so the peek never consumes
					// input.
					reader.Unread(data.ToByteArray());
				}
				this.inputStream = reader;
				return found;
			} catch (System.IO.IOException ex) {
				throw new PgpException(0, "Error reading data:" + PgpException.GetMessage((System.Exception)ex));
			}
		}

		/// <summary>
		/// Consumes bytes up to and including the first blank line, which is either LF LF or LF CR
		/// LF. For example, "A: b\r\n\r\nbody" stops after the second LF and leaves "body" in the
		/// stream. The collected bytes, terminator included, are parsed into MessageHeaders.
		/// </summary>
		public void ReadHeaderBlock() {
			try {
				ByteBuffer2 buffer = new ByteBuffer2();
				int value = 0;
				while ((value = this.inputStream.ReadByte()) > -1) {
					buffer.AppendByte((byte)value);
					if (value == 10) {
						value = this.inputStream.ReadByte();
						buffer.AppendByte((byte)value);
						// After LF then CR, a byte other than LF is kept and scanning continues.
						if (value == 13) {
							value = this.inputStream.ReadByte();
							buffer.AppendByte((byte)value);
							if (value != 10) {
								continue;
							}
							break;
						}
						else if (value == 10) {
							break;
						}
					}
				}
				this.SetInputHeaderText(buffer.ToText());
			}
			catch (System.IO.IOException ex) {
				throw new PgpException(0, "Error reading data:" + PgpException.GetMessage((System.Exception)ex));
			}
		}

		/// <summary>
		/// True exactly when base.IsReady() is false. Every stream method, and the pipeline calls
		/// in PrepareStreams and CleanupStreams, branch on it.
		/// </summary>
		private bool UsesCryptoApi() {
			if (!base.IsReady()) {
				return true;
			}
			return false;
		}

		protected internal void PrepareStreams() {
			// Action 8 skips the pipeline reset here, matching the skipped Finish in
			// CleanupStreams.
			if (this.UsesCryptoApi() && this.CurrentAction != 8) {
				this.GetPipeline().Reset();
			}
			// The overwrite check applies only to a path-based output. A caller-supplied output
			// stream bypasses it.
			if (this.CustomOutputStream == null && this.outputFilePath.Length > 0 && !this.overwriteAllowed) {
				if (new FilePath(this.outputFilePath).Exists()) {
					throw new PgpException(10289, "OutputFile already exists and Overwrite is False.");
				}
			}
			// Both ownership flags start false and are set only for streams built below, so
			// caller-supplied streams are left to the caller unless the close flags say otherwise.
			this.OwnsInputStream = this.OwnsOutputStream = false;
			this.inputStream = this.CustomInputStream;
			if (this.inputStream == null) {
				if (!StringHelper.IsEmpty(this.inputFilePath)) {
					try {
						this.inputStream = (ByteStream2)(System.IO.Stream)new DecodingStream((System.IO.Stream)(ByteStream2)new FileInputStream(this.inputFilePath));
					} catch (System.IO.FileNotFoundException ex) {
						throw new PgpException((System.Exception)ex);
					}
				}
				else {
					// With neither a stream nor a path, inputBytes is read. ResetDefaults sets it
					// to an empty array.
					this.inputStream = new ByteArrayDataSource(this.inputBytes);
				}
				this.OwnsInputStream = true;
			}
			this.outputStream = this.CustomOutputStream;
			if (this.outputStream == null) {
				if (!StringHelper.IsEmpty(this.outputFilePath)) {
					try {
						this.outputStream = (ByteStream2)(System.IO.Stream)new BufferedStream((System.IO.Stream)(ByteStream2)new FileOutputStream(this.outputFilePath));
					} catch (System.IO.FileNotFoundException ex) {
						throw new PgpException((System.Exception)ex);
					}
				}
				else {
					// Without a stream or a path, output goes to memory; CleanupStreams copies it
					// to outputBytes.
					this.outputStream = new MemoryOutputStream();
				}
				this.OwnsOutputStream = true;
			}
		}

		/// <summary>
		/// Input gets ou called on it when owned or when CloseInputStreamAfterProcess is on. Output
		/// bytes are captured first, only for owned streams and not for action 8, and output then
		/// gets the same treatment as input. An IOException becomes PgpException code 0.
		/// </summary>
		protected internal void CleanupStreams() {
			if (this.UsesCryptoApi() && this.CurrentAction != 8) {
				this.GetPipeline().Finish();
			}
			try {
				if (this.OwnsInputStream || this.closeInputStream) {
					this.inputStream.ou();
					this.inputStream = null;
				}
				if (this.OwnsOutputStream && this.CurrentAction != 8) {
					if (this.outputStream != null) {
						System.IO.Stream stream = this.outputStream.BaseStream;
						// There are two capture routes: a ByteStream2 whose BaseStream is a
						// MemoryStream, or a MemoryOutputStream itself. If both apply, the second
						// assignment wins.
						if (stream is System.IO.MemoryStream) {
							this.outputBytes = ((System.IO.MemoryStream)(object)stream).ToArray();
						}
					}
					if (this.outputStream is MemoryOutputStream) {
						this.outputBytes = ((MemoryOutputStream)(object)this.outputStream).ToArray();
					}
				}
				if (this.OwnsOutputStream || this.closeOutputStream) {
					this.outputStream.ou();
					this.outputStream = null;
				}
			} catch (System.IO.IOException ex) {
				throw new PgpException(0, "Error writing data (" + PgpException.Describe((System.Exception)ex, true) + ").");
			}
		}

		/// <summary>
		/// A missing identity and one without a private key both give error 222.
		/// </summary>
		protected internal void RequireSigningIdentity() {
			if (this.SigningIdentity == null || !this.SigningIdentity.HasPrivateKey()) {
				throw new PgpException(ErrorCodes.ErrorCode222, "No digital id was specified.");
			}
		}

		/// <summary>
		/// Runs outside RunAction: it prepares streams itself and skips BuildMimeHeaders, so
		/// MimeHeaderText is used as set. Cleanup always runs in the finally block. CurrentAction
		/// is not set, so cleanup sees whatever value remains, normally 0.
		/// </summary>
		public void EncryptContent(bool flag, bool sign, bool encrypt, int options) {
			this.PrepareStreams();
			try {
				SmimeProcessor processor = new SmimeProcessor(SyncLock);
				processor.SetOpaque(this.Base64Disabled);
				processor.SetFirstCertificate(this.SigningIdentity);
				processor.SetSecondCertificate(this.EncryptionIdentity);
				processor.SetSignDetached(this.SigningEnabled);
				processor.ParseIntLenient(this.EncryptionAlgorithmOid);
				processor.SetHashName(this.DigestAlgorithmName);
				processor.SetRecipients(this.EncryptionCertificates);
				processor.SetPaddingEnabled(this.UseOaep);
				processor.SetDigestName(this.GetOaepHashAlgorithm());
				processor.SetEncoding(this.GetOaepMgf1HashAlgorithm());
				processor.PassThrough(this.GetOaepParameters());
				processor.SetStreaming(this.WrapDigestInfo);
				processor.SetCanonicalized(this.UsePss);
				ByteStream2 encoded = processor.CreateOutputStream(this.inputStream, encrypt, flag, sign, this.MimeHeaderText, this.ApplyBase64Encoding, options);
				try {
					int count = 0;
					byte[] buffer = new byte[FlagWide];
					while ((count = encoded.qk(buffer)) > 0) {
						this.outputStream.bJ(buffer, 0, count);
					}
					// ou is called on the encoded and output streams before the result headers are
					// stored; CleanupStreams in the finally block runs after that.
					encoded.ou();
					this.outputStream.ou();
					this.SetResultHeaderText(processor.GetMimeHeaders());
					return;
				} catch (System.IO.IOException ex) {
					throw new PgpException(ErrorCodes.ErrorCode220, "Unable to encrypt stream(" + PgpException.Describe((System.Exception)ex, true) + ").");
				}
			} finally {
				this.CleanupStreams();
			}
		}

		/// <summary>
		/// In-memory variant: configures a processor from the same fields and returns
		/// processor.SignData(data) directly, with no streams, headers or cleanup.
		/// </summary>
		public byte[] EncryptData(byte[] data) {
			SmimeProcessor processor = new SmimeProcessor(SyncLock);
			processor.SetOpaque(this.Base64Disabled);
			processor.SetFirstCertificate(this.SigningIdentity);
			processor.SetSecondCertificate(this.EncryptionIdentity);
			processor.SetSignDetached(this.SigningEnabled);
			processor.ParseIntLenient(this.EncryptionAlgorithmOid);
			processor.SetHashName(this.DigestAlgorithmName);
			processor.SetRecipients(this.EncryptionCertificates);
			processor.SetStreaming(this.WrapDigestInfo);
			processor.SetCanonicalized(this.UsePss);
			return processor.SignData(data);
		}

		/// <summary>
		/// Delegates with both extra filter options set to false.
		/// </summary>
		public void SignData(bool isEncrypted, bool isSigned) {
			this.SignDataWithOptions(isEncrypted, isSigned, false, false);
		}

		/// <summary>
		/// Runs outside RunAction, like EncryptContent. firstOption and secondOption go straight to
		/// the filter constructor. Afterwards the result headers, signer, certificate list and
		/// ResultData (Base64-decoded from GetActiveThread) are taken from the filter.
		/// </summary>
		public void SignDataWithOptions(bool isEncrypted, bool isSigned, bool firstOption, bool secondOption) {
			this.PrepareStreams();
			try {
				SmimeMessageFilter filter = new SmimeMessageFilter(this.eventSink, SyncLock, this.outputStream, false, firstOption, secondOption);
				filter.SetEncrypted(isEncrypted);
				filter.SetIsSigned(isSigned);
				filter.SetPreferStrongCipher(this.RequireOaep);
				filter.SetIncludeCertsOnly(this.RequirePss);
				filter.SetSigningCertificate(this.SigningIdentity);
				filter.SetRecipientCertificates(this.GetVerificationCertificates());
				filter.ProcessMessage(this.FormatHeadersWithSpace(this.MessageHeaders), this.inputStream);
				this.SetResultHeaderText(filter.GetCurrentHeaders());
				this.VerifiedSigner = filter.GetVerifierSigningCertificate();
				this.VerifiedCertificates = filter.GetSignerCertificateList();
				this.ResultData = StringHelper.DecodeBase64Bytes(filter.GetActiveThread());
			} finally {
				this.CleanupStreams();
			}
		}

		/// <summary>
		/// Counts recipients with non-empty public bytes. Two entries with one of them empty still
		/// pass with a count of 1, while an empty list throws error 199.
		/// </summary>
		protected internal void RequireEncryptionCertificate() {
			int count = 0;
			for (int index = 0; index < this.EncryptionCertificates.GetCount(); index++) {
				if (((CertificateManager2)this.EncryptionCertificates.Get(index)).GetPublicBytes().Length != 0) {
					count++;
				}
			}
			if (count == 0) {
				throw new PgpException(ErrorCodes.ErrorCode199, "An encryption certificate was not specified.");
			}
		}

		/// <summary>
		/// Splits normalized text on CRLF. A line without a colon, or one starting with a space or
		/// tab, is appended with CRLF to the previous header. Example: "Content-Type:
		/// text/plain;\r\n charset=x" gives one entry whose content is "text/plain;\r\n charset=x",
		/// the first value having been trimmed.
		/// </summary>
		private ObjectList ParseHeaderText(string text) {
			ObjectList headers = new ObjectList();
			string[] lines = StringHelper.Split(StringHelper.NormalizeHeaders(text), "\r\n");
			for (int index = 0; index < lines.Length; index++) {
				int colon = lines[index].IndexOf(":",System.StringComparison.Ordinal);
				// The colon test comes first, so an empty line short-circuits to the continuation
				// branch before its first character is read.
				if (colon == -1 || lines[index][0] == ' ' || lines[index][0] == '\t') {
					TextAccumulator last = (TextAccumulator)headers.GetLast();
					last.SetContent(last.GetContent() + "\r\n" + lines[index]);
				}
				else {
					string name = lines[index].Substring(0,colon);
					string value = lines[index].Substring(colon + 1);
					headers.Add((object)new TextAccumulator(name, value.Trim()));
				}
			}
			return headers;
		}

		/// <summary>
		/// Events are forwarded only when an IBlockWriter was given to the constructor; otherwise
		/// they are dropped.
		/// </summary>
		public override void WriteTokenCode(int code, string text) {
			if (this.eventSink != null) {
				this.eventSink.WriteTokenCode(code, text);
			}
		}

		/// <summary>
		/// Returns an empty string when either the name or the value is empty. Otherwise the header
		/// is encoded with "name: " as prefix, limited by maxLength, and ended with CRLF.
		/// </summary>
		public static string FormatHeaderLine(string name, string value, int maxLength) {
			if (!value.Equals("") && !name.Equals("")) {
				return new ParseResult(false).EncodeHeader(name + ": ", value, maxLength) + "\r\n";
			}
			return "";
		}

		/// <summary>
		/// Uses int.MaxValue as the limit.
		/// </summary>
		public static string FormatHeader(string name, string value) {
			return SmimeMessage.FormatHeaderLine(name, value, int.MaxValue);
		}

		/// <summary>
		/// Looks up the named header, unfolds its continuation lines and decodes encoded words in
		/// the value.
		/// </summary>
		public static string FormatHeaderCollection(ObjectList headers, string name) {
			return new ParseResult(false).DecodeWords(HeaderBlock.Unfold(HeaderBlock.GetHeaderValue(headers, name)));
		}

		public void SetInputFilePath(string path) {
			this.inputFilePath = path;
		}

		public string GetInputFilePath() {
			return this.inputFilePath;
		}

		public void SetInputBytes(byte[] data) {
			this.inputBytes = data;
		}

		public byte[] GetInputBytes() {
			return this.inputBytes;
		}

		public void SetOutputFilePath(string path) {
			this.outputFilePath = path;
		}

		public string GetOutputFilePath() {
			return this.outputFilePath;
		}

		public void SetOutputBytes(byte[] data) {
			this.outputBytes = data;
		}

		public byte[] GetOutputBytes() {
			return this.outputBytes;
		}

		/// <summary>
		/// Works on a clone so that MessageHeaders stays unchanged, and writes the result to
		/// MimeHeaderText. Actions other than 2, 3 and 4 just render the cloned headers.
		/// </summary>
		private void BuildMimeHeaders(int action) {
			this.preserveContentEncoding = false;
			ObjectList headers = (ObjectList)this.MessageHeaders.Clone();
			switch (action) {
				case 2:
					// For encryption, defaults are added only when there are no headers at all.
					if (headers.GetCount() == 0) {
						headers.Add((object)new TextAccumulator("Content-Type", "text/plain; charset=\"iso-8859-1\""));
						headers.Add((object)new TextAccumulator("Content-Transfer-Encoding", "8bit"));
					}
					break;
				case 3:
				case 4: {
						string[] types = null;
						// The file-extension lookup needs SigningEnabled, no custom input stream
						// and an input path. types[0] is used as the Content-Type and types[1] as
						// the transfer encoding.
						if (SigningEnabled && this.CustomInputStream == null && !StringHelper.IsEmpty(this.inputFilePath)) {
							types = MimePart2.LookupExtensionType(this.inputFilePath);
						}
						if (SigningEnabled) {
							// preserveContentEncoding turns on when a type was found, an explicit
							// InputContentTransferEncoding is set, or the headers already carry a
							// Content-Transfer-Encoding.
							if (types != null || !StringHelper.IsEmpty(this.InputContentTransferEncoding) || this.FindHeaderIndex(headers, "Content-Transfer-Encoding") >= 0) {
								this.preserveContentEncoding = true;
							}
						}
						// With no headers, no file and nothing set, this yields text/plain with
						// iso-8859-1 and 7bit. With a lone Subject header, the missing transfer
						// encoding is filled as 8bit instead.
						if (headers.GetCount() == 0) {
							headers.Add((object)new TextAccumulator("Content-Type", types == null ? "text/plain; charset=\"iso-8859-1\"" : types[0]));
							headers.Add((object)new TextAccumulator("Content-Transfer-Encoding", types == null ? "7bit" : types[1]));
						}
						else {
							if (this.FindHeaderIndex(headers, "Content-Transfer-Encoding") < 0) {
								headers.Add((object)new TextAccumulator("Content-Transfer-Encoding", types == null ? "8bit" : types[1]));
							}
							if (types != null && this.FindHeaderIndex(headers, "Content-Type") < 0) {
								headers.Add((object)new TextAccumulator("Content-Type", types[0]));
							}
						}
						// Explicit InputContentType and InputContentTransferEncoding are applied
						// last and override any earlier value, whether from the input or from the
						// defaults above.
						if (!StringHelper.IsEmpty(this.InputContentType)) {
							int index = this.FindHeaderIndex(headers, "Content-Type");
							if (index < 0) {
								headers.Add((object)new TextAccumulator("Content-Type", InputContentType));
							}
							else {
								((TextAccumulator)headers.Get(index)).SetContent(this.InputContentType);
							}
						}
						if (!StringHelper.IsEmpty(this.InputContentTransferEncoding)) {
							int index = this.FindHeaderIndex(headers, "Content-Transfer-Encoding");
							if (index < 0) {
								headers.Add((object)new TextAccumulator("Content-Transfer-Encoding", this.InputContentTransferEncoding));
							}
							else {
								((TextAccumulator)headers.Get(index)).SetContent(this.InputContentTransferEncoding);
							}
						}
						break;
					}
			}
			this.MimeHeaderText = this.FormatHeadersWithSpace(headers);
		}

		/// <summary>
		/// Compares names case-insensitively by lowercasing both with the invariant culture. It
		/// returns the first match, skips null entries and gives -1 when nothing matches.
		/// </summary>
		private int FindHeaderIndex(ObjectList headers, string name) {
			for (int index = 0; index < headers.GetCount(); index++) {
				TextAccumulator header = (TextAccumulator)headers.Get(index);
				if (header != null && StringHelper.CompareOrdinal(header.GetPrefix().ToLower(System.Globalization.CultureInfo.InvariantCulture), name.ToLower(System.Globalization.CultureInfo.InvariantCulture)) == 0) {
					return index;
				}
			}
			return -1;
		}
	}
}
