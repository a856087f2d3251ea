/*
 * Implements the shared ebMS 3.0 messaging core over HTTP: it builds the eb3:Messaging header,
 * payload parts and signals for outgoing messages, and reads, checks and unpacks incoming ones.
 * Incoming data goes through ReadMessage, where _OAEP reads the MIME parts and
 * ParseMessagingHeader fills the fields. ParseRequest then runs security processing and policy
 * checks, and WriteParts extracts the payloads and builds a receipt. _state records progress (1
 * read, 2 parsed, 3 receipt created) and stops ParseRequest and CreateReceipt from running twice.
 * Outgoing messages come from BuildMessage, which writes UserMessage and signal XML into a
 * separately configured SoapSecurityMessage. Failures are queued in _errors by RecordError and
 * later sent as an Error signal or thrown by ThrowReceiveErrors.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;

namespace Ixvazo {
	/// <summary>
	/// Abstract base shared by the concrete ebMS components. WriteTokenPair and WriteTokenList are
	/// empty virtual hooks, so Log and OnData output reaches a listener only through a subclass
	/// override. Many accessors carry names unrelated to the field they expose; ApplyConfigProperty
	/// shows which setting each one serves.
	/// </summary>
	internal abstract class EbmsComponent : HttpRequestClient, IAccessChecker, ITokenWriter
	{
		#region Constants

		public const int PO_OFF = 0;
		public const int PO_MESSAGEID = 1;
		public const int PO_FROM = 2;

		/// <summary>
		/// PL_DISABLED and PL_ENABLED are the bounds SetLogLevel2 accepts, so the log level is
		/// always 0, 1 or 2. Log compares message levels against it, and GetLogLevelName labels the
		/// levels 0 ERROR, 1 INFO and 2 DEBUG.
		/// </summary>
		public const int PL_ENABLED = 2;
		public const int PL_DEBUG = 1;
		public const int PL_DISABLED = 0;

		public const int MT_ANY = 0;
		public const int MT_USER = 1;
		public const int MT_RECEIPT = 2;
		public const int MT_PULL_REQUEST = 3;
		public const int MT_ERROR = 4;
		public const int MT_STATUS = 5;

		/// <summary>
		/// COT_GZIP_DATA is the value BuildUserMessage checks through GetRequestUrl before it adds
		/// a CompressionType property of application/gzip and marks the payload for compression.
		/// SetProfile selects it for both 4C profiles.
		/// </summary>
		public const int COT_NONE = 0;
		public const int COT_GZIP_DATA = 1;

		/// <summary>
		/// SetProfile accepts only these three values and throws error 1219 for any other. PROF_4C1
		/// also changes BuildUserMessage: RefToMessageId is left out, ConversationId is written
		/// empty, and every payload goes into its own MIME part.
		/// </summary>
		public const int PROF_NONE = 0;
		public const int PROF_4C1 = 1;
		public const int PROF_4C2 = 2;

		/// <summary>
		/// Default prefix for eb elements. ParseMessagingHeader falls back to it when the incoming
		/// Messaging element gives an empty value, and ResetTransferState restores it.
		/// </summary>
		public const string EbPrefix = "eb3";
		public const string EbmsNamespace = "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/";
		public const string EbbpPrefix = "ebbp";
		public const string EbbpSignalsNamespace = "http://docs.oasis-open.org/ebxml-bp/ebbp-signals-2.0";

		public const int RM_NONE = 0;
		public const int RM_STANDARD = 1;
		public const int RM_ASYNCMSH = 2;
		public const int RM_EXTENDED = 4;
		public const int RM_FAILURES_ONLY = 8;

		#endregion

		#region Fields

		private int _compressionType;
		/// <summary>
		/// DetectDuplicates flag. When it is set, ParseRequest requires a log directory and checks
		/// for id marker files, and WriteParts creates those files. SetProfile(PROF_4C1) turns it
		/// on.
		/// </summary>
		private bool _dupMessage;
		/// <summary>
		/// Set true by ParseRequest when a marker file for a received id already exists. The
		/// duplicate is only logged and processing continues; callers read the result through
		/// GetPragma.
		/// </summary>
		private bool _dupMessageChecked;
		/// <summary>
		/// Package message type. Value 2 makes ReadMessage tolerate a failure while reading parts
		/// and stops WriteParts from creating a receipt. Value 1 tolerates the failure only when
		/// the root content is empty or reads "200 OK".
		/// </summary>
		protected internal int _PackageMessageType;
		protected internal int _Profile;
		/// <summary>
		/// True only after SetMessageId. BuildUserMessage keeps _messageId as it is only when this
		/// is set and otherwise generates a new id. UpdateMessageId also skips renaming log files
		/// while it is set, and parsing an incoming MessageInfo clears it.
		/// </summary>
		protected internal bool _messageIdSet;
		/// <summary>
		/// When true, the failure path of ReadMessage and the finally block of ParseRequest close
		/// _inputStream and then clear both the stream and this flag.
		/// </summary>
		protected internal bool parsedStream;
		private CertificateManager2 _recipientCert;
		private CertificateManager2 _signingCert;
		private CertificateManager2 _encryptionCert;
		/// <summary>
		/// Set by ProcessUserMessage. WriteParts extracts payloads and creates a receipt only while
		/// it is true, and ClearState resets it before each new Messaging header is parsed.
		/// </summary>
		private bool _parsed;
		protected internal LogWriter JLogger;
		/// <summary>
		/// Raw incoming bytes. SetMessageBuffer sets this field and leaves it null for empty input,
		/// and ReadMessage hands it to _OAEP.
		/// </summary>
		protected internal ByteStream2 _inputStream;
		protected internal bool _UseStatusCodeOnly;
		protected internal bool _WarnOnReceiptFailure;
		private bool _requireEncryption;
		private bool _requireSignature;
		private int _passwordType;
		/// <summary>
		/// Bit mask of the received content, ORed in while parsing: 1 PullRequest, 2 UserMessage, 4
		/// Receipt, 8 Error. ClearState leaves it alone; only ResetTransferState sets it back to 0.
		/// </summary>
		private int _ReceivedMessageType;
		private bool _allowWarnings;
		/// <summary>
		/// Progress marker: 1 after ReadMessage, 2 after ParseRequest has passed its policy checks,
		/// 3 after CreateReceipt. ResetTransferState sets it back to 0.
		/// </summary>
		protected internal int _state;
		/// <summary>
		/// Security message for the incoming message and for the receipt source. The constructor
		/// creates it, and ReadMessage resets it for each read. BuildMessage uses a separate
		/// instance for outgoing messages.
		/// </summary>
		protected internal SoapSecurityMessage _OAEP;
		/// <summary>
		/// Holds a 1201 error raised by ParseMessagingHeader during ReadMessage, so that reading
		/// can finish. ParseRequest parses the header again after security processing and clears
		/// this field once that parse succeeds.
		/// </summary>
		protected internal PgpException _soap11StyleIncomingFault;
		private int _signingTokenFormat;
		private int _encryptionTokenFormat;
		private bool _verifySigningCertChain;
		private int _ttl;
		private bool _signTtl;
		private bool _EnableSendingSoap;
		private bool _writeDebug;
		private bool _EnableTokenReferenceTokenType;
		/// <summary>
		/// Prefixed in brackets to every message Log passes to WriteTokenPair.
		/// </summary>
		private string _componentVersion = "";
		/// <summary>
		/// Directory where sent messages are stored as "&lt;MessageId&gt;.msg", so that
		/// VerifyReceipt can find the original when an asynchronous receipt arrives.
		/// </summary>
		private string _asyncReceiptInfoDir = "";
		private string _tempDir = "";
		private bool _compressXmlPayloads = true;
		/// <summary>
		/// These algorithm defaults are restored by ResetTransferState. The two 4C profiles set the
		/// hash algorithms to the same SHA256 values explicitly.
		/// </summary>
		private string _encryptionAlgorithm = "AES128GCM";
		private string _keyEncryptionAlgorithm = "http://www.w3.org/2009/xmlenc11#rsa-oaep";
		private string _RSAHashAlgorithm = "SHA256";
		private string _referenceHashAlgorithm = "SHA256";
		private string _MGF1HashAlgorithm = "SHA256";
		private string _OAEPParams = "";
		/// <summary>
		/// Right-hand part of every generated id: NewMessageId and HandleUri both return
		/// "&lt;unique&gt;@" followed by this value. It is set through the IdRight config setting
		/// and is not reset per transfer.
		/// </summary>
		private string _msgIdRight = "nsoftware";
		private string _SOAPPrefix = "soapenv";
		/// <summary>
		/// Prefix written on every eb element that this class emits. ParseMessagingHeader
		/// overwrites it with the value taken from the incoming Messaging node, so a reply can use
		/// the peer's prefix.
		/// </summary>
		private string _EBPrefix = EbPrefix;
		protected internal string _messageId = "";
		protected internal string _receivedMessageId = "";
		protected internal string _timestamp = "";
		protected internal string _refToMessageId = "";
		protected internal string _pullMessageId = "";
		protected internal string _pullTimestamp = "";
		protected internal string _PullRefToMessageId = "";
		protected internal string _PullConversationId = "";
		protected internal string _PullAgreementRef = "";
		protected internal string _PullService = "";
		protected internal string _PullServiceType = "";
		protected internal string _PullAction = "";
		protected internal string _receiptMessageId = "";
		protected internal string _receiptTimestamp = "";
		protected internal string _errorMessageId = "";
		protected internal string _errorTimestamp = "";
		protected internal string _originalMessage = "";
		protected internal string _originalMessageId = "";
		/// <summary>
		/// Party ids held as pairs: each key is a PartyId text, each value is its type attribute,
		/// and the namespace URI slot holds the Role. BuildUserMessage requires at least one pair
		/// and a Role for both parties.
		/// </summary>
		protected internal NamespacedPairs _FromPartyId = new NamespacedPairs(true);
		protected internal NamespacedPairs _ToPartyId = new NamespacedPairs(false);
		protected internal string _AgreementRef = "";
		protected internal string _AgreementRefType = "";
		protected internal string _AgreementRefPMode = "";
		protected internal string _Service = "";
		protected internal string _ServiceType = "";
		protected internal string _Action = "";
		protected internal string _ConversationId = "";
		protected internal string _mpc = "";
		/// <summary>
		/// _Properties holds NamedProperty entries, _Attachments holds EdiMessage payloads, and
		/// _errors holds ErrorDetail entries that are queued by RecordError or received in Error
		/// signals.
		/// </summary>
		protected internal ObjectList _Properties = new ObjectList();
		protected internal ObjectList _Attachments = new ObjectList();
		protected internal ObjectList _errors = new ObjectList();
		/// <summary>
		/// Receipt as a key/value pair: the key is the RefToMessageId being acknowledged and the
		/// value is the receipt XML. CreateReceiptRequest replaces it, and VerifyReceipt takes a
		/// pair of the same shape.
		/// </summary>
		protected internal KeyValue2 _Receipt = new KeyValue2();
		protected internal KeyValue2 _SignalMessage = new KeyValue2();
		private string _signatureHashAlgorithm = "SHA256";
		private ObjectList _encryptionCerts = new ObjectList();
		private bool _closeStreamAfterProcessing = true;
		private string _logOptions = "all";
		private int _logLevel = 1;
		private byte[] _BinaryCalculatedDigestValue = SecurityProvider.EmptyBytes;
		/// <summary>
		/// Header lines for the incoming message. SetHeadersText parses them from text and
		/// GetHeadersText serializes them, which ReadMessage loads into _OAEP. ClearPayloadFields
		/// empties the list.
		/// </summary>
		protected internal ObjectList _headers = new ObjectList();
		protected internal bool _BufferRequest = true;
		/// <summary>
		/// Set through the TempPath config setting. It is passed to _OAEP and to new security
		/// messages as the boundary id, and to payload MIME parts as their source.
		/// </summary>
		protected internal string _tempPath = "";
		private string _password = "";
		private string _user = "";
		private bool _UseNonce = true;
		/// <summary>
		/// Name of the PartProperties Property that carries a payload's file name, used both when
		/// reading and when writing. When it is empty, BuildUserMessage writes no file-name
		/// property.
		/// </summary>
		private string _filenameProperty = "";
		private bool _attachXmlFiles = true;
		private bool _BuildInclusiveNamespaces = true;
		private bool _TransformReceipt = true;
		private bool _normalizeIssuerSubject = true;
		private bool _forceSigningCert = true;
		private bool _quoteFilename = true;
		/// <summary>
		/// XPath strings of extra headers to sign. BuildMessage copies them into the outgoing
		/// security message, and ParseRequest replaces them with the signed headers found in the
		/// incoming message.
		/// </summary>
		private ObjectList _WsseHeaderPayloadNodes = new ObjectList();
		/// <summary>
		/// Encoding mode passed to payload MIME parts and to the root part of outgoing messages.
		/// ContentTransferEncoding changes it, and ResetTransferState does not.
		/// </summary>
		private int _contentTransferEncoding = 4;
		/// <summary>
		/// CA certificates for checking the signer, built by the SignerCACert config setting and
		/// passed to _OAEP in ParseRequest.
		/// </summary>
		private ObjectList _SignerCaCerts = new ObjectList();
		/// <summary>
		/// Entries of the form "DebugSymmetricKey=&lt;value&gt;". ReadMessage applies each one to
		/// _OAEP as a config line, and ResetTransferState clears the list.
		/// </summary>
		private ObjectList _DebugSymmetricKeys = new ObjectList();

		#endregion

		/// <summary>
		/// Wires the logger into _OAEP before any other call can log, sets HTTP 1.1 and a user
		/// agent built from the version string, and starts with no profile and the default
		/// prefixes.
		/// </summary>
		public EbmsComponent(string componentVersion, object streamBase, object tag) : base(streamBase, tag) {
			this._componentVersion = componentVersion;
			this.JLogger = new LogWriter(this);
			this._OAEP = new SoapSecurityMessage(this, tag);
			this._OAEP.SetDiagnosticLog(this.JLogger);

			SetHttpVersion(HttpRequestClient.Version11String);
			SetUserAgent("IPWorks EDI " + componentVersion + " Component - www.nsoftware.com");
			this._Profile = PROF_NONE;
			this._EBPrefix = EbPrefix;
			this._SOAPPrefix = "soapenv";
			this._EnableSendingSoap = false;
		}

		#region Properties

		/// <summary>
		/// Returns the EnableTokenReferenceTokenType flag, which BuildMessage passes to
		/// SetRequiredFlag. CloseListener is its setter.
		/// </summary>
		public bool GetConfiguration() {
			return this._EnableTokenReferenceTokenType;
		}

		public void CloseListener(bool value) {
			this._EnableTokenReferenceTokenType = value;
		}

		/// <summary>
		/// Returns the ContentTransferEncoding value used by BuildMessage and BuildUserMessage.
		/// SetContentTransferEncoding is its setter.
		/// </summary>
		public int UpdateDelayClock() {
			return _contentTransferEncoding;
		}

		public void SetContentTransferEncoding(int value) {
			_contentTransferEncoding = value;
		}

		/// <summary>
		/// Getter for PullRefToMessageId. BuildMessage writes it as the PullRequest RefToMessageId,
		/// and ParsePullRequestElement fills it from incoming pulls.
		/// </summary>
		public string GetRecordFile() {
			return _PullRefToMessageId;
		}

		public void SetPullRefToMessageId(string value) {
			_PullRefToMessageId = value;
		}

		/// <summary>
		/// Getter for PullConversationId, written as the PullRequest ConversationId when it is not
		/// empty.
		/// </summary>
		public string GetDataStream() {
			return _PullConversationId;
		}

		public void SetPullConversationId(string value) {
			_PullConversationId = value;
		}

		/// <summary>
		/// Getter for PullAgreementRef, written as the PullRequest AgreementRef when it is not
		/// empty.
		/// </summary>
		public string IsPlatformSecurityEnabled() {
			return _PullAgreementRef;
		}

		public void SetPullAgreementRef(string value) {
			_PullAgreementRef = value;
		}

		/// <summary>
		/// Getter for PullService. ParseIntLenient below is its setter, even though it parses
		/// nothing.
		/// </summary>
		public string GetPostDataAfterNegotiate() {
			return _PullService;
		}

		public void ParseIntLenient(string value) {
			_PullService = value;
		}

		/// <summary>
		/// Getter for PullServiceType, written as the type attribute of the PullRequest Service.
		/// WriteMessage below is its setter.
		/// </summary>
		public string IsWindowsPlatform() {
			return _PullServiceType;
		}

		public void WriteMessage(string value) {
			_PullServiceType = value;
		}

		/// <summary>
		/// Getter for PullAction, written as the PullRequest Action when it is not empty.
		/// </summary>
		public string GetCharsetModeValue() {
			return _PullAction;
		}

		public void SetPullAction(string value) {
			_PullAction = value;
		}

		/// <summary>
		/// Returns the number of signed-header XPaths. BuildMessage uses it as the loop bound when
		/// it copies them.
		/// </summary>
		public int CleanSession() {
			return _WsseHeaderPayloadNodes.GetCount();
		}

		public void SetWsseHeaderPayloadNodesCount(int value) {
			_WsseHeaderPayloadNodes.SetCount(value);
		}

		/// <summary>
		/// An out-of-range index returns "" instead of throwing.
		/// </summary>
		public string GetWsseHeaderPayloadNode(int index) {
			if (index >= 0 && index < _WsseHeaderPayloadNodes.GetCount()) {
				return (string) _WsseHeaderPayloadNodes.Get(index);
			}
			return "";
		}

		/// <summary>
		/// An out-of-range index is ignored without an error, so the count must be raised with
		/// SetWsseHeaderPayloadNodesCount before a node can be stored.
		/// </summary>
		public void SetWsseHeaderPayloadNode(int index, string xpath) {
			if (index >= 0 && index < _WsseHeaderPayloadNodes.GetCount()) {
				_WsseHeaderPayloadNodes.Set(xpath, index);
			}
		}

		/// <summary>
		/// Setter for QuoteFilename, which BuildUserMessage passes to SetQuoteNames on each
		/// non-body payload part. IsLegacyPlatformSecurity below is its getter.
		/// </summary>
		public void BoolToBit(bool value) {
			_quoteFilename = value;
		}

		public bool IsLegacyPlatformSecurity() {
			return _quoteFilename;
		}

		/// <summary>
		/// Returns the normalizeIssuerSubject flag, which BuildMessage passes to
		/// SetNormalizeIssuerSubject. SetFollowLinks is its setter.
		/// </summary>
		public bool IsReady() {
			return _normalizeIssuerSubject;
		}

		public void SetFollowLinks(bool value) {
			_normalizeIssuerSubject = value;
		}

		/// <summary>
		/// When true, receipts are built from exclusive-c14n output and incoming receipt content is
		/// stored in canonical form. When false, the raw source range of the element is used
		/// instead.
		/// </summary>
		public bool GetTransformReceipt() {
			return _TransformReceipt;
		}

		public void SetTransformReceipt(bool value) {
			_TransformReceipt = value;
		}

		/// <summary>
		/// Returns the BuildInclusiveNamespaces flag handed to the outgoing security message.
		/// </summary>
		public bool GetResponseState() {
			return _BuildInclusiveNamespaces;
		}

		public void SetBuildInclusiveNamespaces(bool value) {
			_BuildInclusiveNamespaces = value;
		}

		/// <summary>
		/// Returns the signing security token format. PROF_4C2 sets both token formats to 1.
		/// </summary>
		public int IsContentLengthZero() {
			return this._signingTokenFormat;
		}

		public void SetSigningSecurityTokenFormat(int value) {
			this._signingTokenFormat = value;
		}

		public int GetEncryptionSecurityTokenFormat() {
			return this._encryptionTokenFormat;
		}

		public void SetEncryptionSecurityTokenFormat(int value) {
			this._encryptionTokenFormat = value;
		}

		public string GetLogOptions() {
			return this._logOptions;
		}

		/// <summary>
		/// The options also go to _OAEP as debug targets. Log writes to the .log file only when
		/// _OAEP reports the "log" target as enabled. The LogOptions config path lowercases the
		/// value before it reaches this setter.
		/// </summary>
		public void SetLogOptions(string value) {
			this._logOptions = value;
			if (_OAEP != null) {
				_OAEP.SetDebugTargets(value);
			}
		}

		/// <summary>
		/// UpdateMessageId and UpdateLogFileForParty search this pattern for %messageid% and
		/// %as4from% to decide whether log files must be renamed.
		/// </summary>
		public string GetLogFile() {
			return JLogger.GetFileNamePattern();
		}

		public void SetLogFile(string value) {
			JLogger.SetFileNamePattern(value);
		}

		public void SetAsyncReceiptInfoDir(string value) {
			_asyncReceiptInfoDir = value;
		}

		public string ResetRequestKind() {
			return _asyncReceiptInfoDir;
		}

		/// <summary>
		/// When set before a UserMessage is parsed, ProcessUserMessage compares it with the
		/// incoming mpc attribute, ignoring case, and adopts the incoming value on a mismatch.
		/// BuildMessage writes it on UserMessage and PullRequest.
		/// </summary>
		public void SetMpc(string value) {
			_mpc = value;
		}

		public string IsIdle() {
			return _mpc;
		}

		/// <summary>
		/// Returns the compression type. BuildUserMessage compares it with COT_GZIP_DATA.
		/// </summary>
		public int GetRequestUrl() {
			return this._compressionType;
		}

		public void SetCompressionType(int value) {
			this._compressionType = value;
		}

		/// <summary>
		/// Returns the data encryption algorithm handed to the outgoing security message.
		/// </summary>
		public string GetHost() {
			return _encryptionAlgorithm;
		}

		public void SetEncryptionAlgorithm(string value) {
			_encryptionAlgorithm = value;
		}

		public void SetRsaHashAlgorithm(string value) {
			_RSAHashAlgorithm = value;
		}

		/// <summary>
		/// Returns the RSA hash algorithm, passed to SetKeyDigestAlgorithm in BuildMessage.
		/// </summary>
		public string GetPath() {
			return _RSAHashAlgorithm;
		}

		/// <summary>
		/// Returns the MGF1 hash algorithm, passed to SetMgfAlgorithm in BuildMessage.
		/// </summary>
		public string GetPostData() {
			return _MGF1HashAlgorithm;
		}

		public void SetMgf1HashAlgorithm(string value) {
			_MGF1HashAlgorithm = value;
		}

		public void SetOaepParams(string value) {
			_OAEPParams = value;
		}

		/// <summary>
		/// Returns the OAEP parameters string, passed to SetOaepParams in BuildMessage.
		/// </summary>
		public string IsRequestRecording() {
			return _OAEPParams;
		}

		/// <summary>
		/// Returns the live list of extra encryption certificates, so callers can add to it.
		/// BuildMessage hands it on when it is not empty, and its count decides the SetSigned flag
		/// on each payload part.
		/// </summary>
		public ObjectList GetRequestRecordingText() {
			return _encryptionCerts;
		}

		/// <summary>
		/// Returns the recipient certificate handed to the outgoing security message.
		/// </summary>
		public CertificateManager2 GetAllowCompression() {
			return _recipientCert;
		}

		public void SetRecipientCert(CertificateManager2 value) {
			_recipientCert = value;
		}

		/// <summary>
		/// Returns the stored original outgoing message used by VerifyReceipt.
		/// </summary>
		public string GetEncodeUrl() {
			return this._originalMessage;
		}

		/// <summary>
		/// Stores the original message and extracts its UserMessage MessageId into
		/// _originalMessageId. When that element is absent, the previous id is kept, so the two
		/// values can disagree.
		/// </summary>
		public void SetMessageXml(string value) {
			this._originalMessage = value;

			XmlStreamParser doc = new XmlStreamParser(null, GetSyncLock());
			doc.SetBuildDom(true);
			doc.WriteText(this._originalMessage);
			if (doc.HasNode("/Envelope/Header/Messaging/UserMessage/MessageInfo/MessageId")) {
				doc.ExpectXPath("/Envelope/Header/Messaging/UserMessage/MessageInfo/MessageId");
				this.SetOriginalMessageId(doc.GetDomText());
			}
		}

		/// <summary>
		/// Returns the original message id that VerifyReceipt compares with the receipt's
		/// RefToMessageId.
		/// </summary>
		public string GetAuthScheme() {
			return _originalMessageId;
		}

		public void SetOriginalMessageId(string value) {
			_originalMessageId = value;
		}

		/// <summary>
		/// Returns the package message type that ReadMessage and WriteParts use to decide about
		/// tolerance and receipts.
		/// </summary>
		public int GetAccept() {
			return _PackageMessageType;
		}

		public void SetPackageMessageType(int value) {
			_PackageMessageType = value;
		}

		/// <summary>
		/// Returns the From party pairs. The FromId, FromIdType and FromIdCount settings edit this
		/// same object.
		/// </summary>
		public NamespacedPairs GetFrom() {
			return _FromPartyId;
		}

		public void SetFromParty(NamespacedPairs value) {
			_FromPartyId = value;
		}

		/// <summary>
		/// Returns the To party pairs. The ToId, ToIdType and ToIdCount settings edit this same
		/// object.
		/// </summary>
		public NamespacedPairs GetUserAgent() {
			return _ToPartyId;
		}

		public void SetToParty(NamespacedPairs value) {
			_ToPartyId = value;
		}

		/// <summary>
		/// Returns the signing certificate, handed to both the outgoing and the incoming security
		/// messages.
		/// </summary>
		public CertificateManager2 GetIfModifiedSince() {
			return _signingCert;
		}

		public void SetSigningCert(CertificateManager2 value) {
			_signingCert = value;
		}

		/// <summary>
		/// Returns the ConversationId. When it is empty, BuildUserMessage writes the message id in
		/// its place.
		/// </summary>
		public string GetReferer() {
			return this._ConversationId;
		}

		public void SetConversationId(string value) {
			this._ConversationId = value;
		}

		/// <summary>
		/// Returns whether ParseRequest found an existing duplicate marker during the last parse.
		/// </summary>
		public bool GetPragma() {
			return _dupMessageChecked;
		}

		/// <summary>
		/// Stores the profile and applies its preset settings. PROF_4C1 turns on gzip, attached XML
		/// files and duplicate detection, which later makes ParseRequest demand a log directory.
		/// PROF_4C2 adds required encryption and signature and token format 1. PROF_NONE changes
		/// nothing else, so settings left by an earlier profile stay in place until
		/// ResetTransferState.
		/// </summary>
		public void SetProfile(int value) {
			if (value != PROF_NONE && value != PROF_4C1 && value != PROF_4C2) {
				throw new PgpException(1219, "Invalid profile value: " + value.ToString());
			}

			this._Profile = value;

			if (value == PROF_4C1) {
				SetCompressionType(COT_GZIP_DATA);
				SetAttachXmlFiles(true);
				SetEncryptionAlgorithm("AES128GCM");
				_dupMessage = true;
				SetSignatureHashAlgorithm("SHA256");
				SetRsaHashAlgorithm("SHA256");
				SetReferenceHashAlgorithm("SHA256");
				SetMgf1HashAlgorithm("SHA256");
			}

			if (value == PROF_4C2) {
				SetCompressionType(COT_GZIP_DATA);
				SetAttachXmlFiles(true);
				SetEncryptionAlgorithm("AES128GCM");
				SetRequireEncryption(true);
				SetRequireSignature(true);
				SetSignatureHashAlgorithm("SHA256");
				SetRsaHashAlgorithm("SHA256");
				SetReferenceHashAlgorithm("SHA256");
				SetMgf1HashAlgorithm("SHA256");
				SetEncryptionSecurityTokenFormat(1);
				SetSigningSecurityTokenFormat(1);
			}
		}

		/// <summary>
		/// Returns the current profile value.
		/// </summary>
		public int GetStatusLine() {
			return this._Profile;
		}

		/// <summary>
		/// Returns the live attachment list. The EDIDataPartId setting indexes into it.
		/// </summary>
		public ObjectList GetUsePlatformHttpClient() {
			return this._Attachments;
		}

		/// <summary>
		/// Returns the live error list shared by RecordError, signal parsing and BuildMessage.
		/// </summary>
		public ObjectList GetHttpVersion() {
			return this._errors;
		}

		/// <summary>
		/// Returns the current message id. RecordError uses it as refToMessageInError for most
		/// error codes.
		/// </summary>
		public string GetFollowRedirects() {
			return _messageId;
		}

		/// <summary>
		/// Marks the id as explicitly chosen, so BuildUserMessage sends it unchanged and
		/// UpdateMessageId does not rename log files for it.
		/// </summary>
		public void SetMessageId(string value) {
			_messageId = value;
			_messageIdSet = true;
		}

		/// <summary>
		/// Returns the RefToMessageId parsed from an incoming UserMessage.
		/// </summary>
		public string GetTransferLimit() {
			return _refToMessageId;
		}

		public void SetRefToMessageId(string value) {
			_refToMessageId = value;
		}

		/// <summary>
		/// Returns the live message property list, written as MessageProperties by
		/// BuildUserMessage.
		/// </summary>
		public ObjectList GetCookies() {
			return this._Properties;
		}

		/// <summary>
		/// Returns the last signal pair created by CreateExchange for an incoming Receipt.
		/// </summary>
		public KeyValue2 GetCookieCount() {
			return this._SignalMessage;
		}

		/// <summary>
		/// Returns the receipt pair built by CreateReceiptRequest.
		/// </summary>
		public KeyValue2 GetRequestHeaders() {
			return this._Receipt;
		}

		public void SetReceipt(KeyValue2 value) {
			this._Receipt = value;
		}

		/// <summary>
		/// Returns the Service value. BuildUserMessage throws 1210 when it is empty.
		/// </summary>
		public string GetRequestHeaderCount() {
			return this._Service;
		}

		public void SetService(string value) {
			this._Service = value;
		}

		/// <summary>
		/// Returns the Service type attribute.
		/// </summary>
		public string GetMethodOverride() {
			return this._ServiceType;
		}

		public void SetServiceType(string value) {
			this._ServiceType = value;
		}

		/// <summary>
		/// Returns the Action value. BuildUserMessage throws 1210 when it is empty.
		/// </summary>
		public string GetResponseBytes() {
			return this._Action;
		}

		public void SetAction(string value) {
			this._Action = value;
		}

		/// <summary>
		/// Returns the AgreementRef text. The AgreementRef element is written only when this is not
		/// empty.
		/// </summary>
		public string GetResponseHeaders() {
			return this._AgreementRef;
		}

		public void SetAgreementRef(string value) {
			this._AgreementRef = value;
		}

		/// <summary>
		/// Returns the AgreementRef pmode attribute.
		/// </summary>
		public string ResetResponseBuffers() {
			return this._AgreementRefPMode;
		}

		public void SetAgreementRefPMode(string value) {
			this._AgreementRefPMode = value;
		}

		public string GetAgreementRefType() {
			return this._AgreementRefType;
		}

		public void SetAgreementRefType(string value) {
			this._AgreementRefType = value;
		}

		public string GetSignatureHashAlgorithm() {
			return this._signatureHashAlgorithm;
		}

		/// <summary>
		/// Normalizes the name before storing it. Input is lowercased with the invariant culture
		/// and matched against spellings with and without a hyphen and some dotted identifiers; the
		/// first matching branch decides. For example, "SHA-256" becomes "sha-256" and is stored as
		/// "SHA256". Null or empty input stores "", and anything unmatched throws 601 and leaves
		/// the old value in place.
		/// </summary>
		public void SetSignatureHashAlgorithm(string value) {
			if (value == null) {
				value = "";
			}

			value = value.ToLower(CultureInfo.InvariantCulture);

			if (value.Equals("")) {
				this._signatureHashAlgorithm = "";
			} else if (value.Equals("sha1") || value.Equals("sha-1") || value.Equals("1.3.14.3.2.26")) {
				this._signatureHashAlgorithm = "SHA1";
			} else if (value.Equals("md5") || value.Equals("1.2.840.113549.2.5")) {
				this._signatureHashAlgorithm = "MD5";
			} else if (value.Equals("sha-256") || value.Equals("sha256") || value.Equals("1.3.14.3.2.26")) {
				this._signatureHashAlgorithm = "SHA256";
			} else if (value.Equals("sha-384") || value.Equals("sha384") || value.Equals("1.3.14.3.2.26")) {
				this._signatureHashAlgorithm = "SHA384";
			} else if (value.Equals("sha-512") || value.Equals("sha512") || value.Equals("1.3.14.3.2.26")) {
				this._signatureHashAlgorithm = "SHA512";
			} else if (value.Equals("sha-224") || value.Equals("sha224") || value.Equals("1.3.14.3.2.26")) {
				this._signatureHashAlgorithm = "SHA224";
			} else {
				throw new PgpException(601, "Unsupported signature algorithm.");
			}
		}

		public void SetEncryptionCert(CertificateManager2 value) {
			_encryptionCert = value;
		}

		public CertificateManager2 GetEncryptionCert() {
			return _encryptionCert;
		}

		/// <summary>
		/// Returns the digest bytes. ResetTransferState sets them back to an empty array.
		/// </summary>
		public byte[] GetBinaryCalculatedDigestValue() {
			return this._BinaryCalculatedDigestValue;
		}

		/// <summary>
		/// Copies the given range first, so later changes to the caller's array do not reach the
		/// stream.
		/// </summary>
		public void SetMessageBuffer(byte[] value, int startPos, int len) {
			SetMessageBuffer(StringHelper.CopyRange(value, startPos, len));
		}

		/// <summary>
		/// Null or empty input leaves _inputStream null, so ReadMessage then hands _OAEP no body
		/// stream.
		/// </summary>
		public void SetMessageBuffer(byte[] value) {
			_inputStream = null;
			value = (value != null) ? value : SecurityProvider.EmptyBytes;

			if (value.Length != 0) {
				_inputStream = new ByteArrayDataSource(value);
			}
		}

		public string GetHeadersText() {
			return HeaderBlock.Serialize(_headers);
		}

		public void SetHeadersText(string value) {
			HeaderBlock.ParseInto(_headers, value);
		}

		/// <summary>
		/// Returns the bit mask of received content: 1 pull, 2 user message, 4 receipt, 8 error.
		/// </summary>
		public int GetReceivedMessageType() {
			return this._ReceivedMessageType;
		}

		public bool GetAttachXmlFiles() {
			return _attachXmlFiles;
		}

		public void SetAttachXmlFiles(bool value) {
			_attachXmlFiles = value;
		}

		/// <summary>
		/// When true, ThrowReceiveErrors leaves warnings (severity 0) out of the exception text.
		/// </summary>
		public bool GetAllowWarnings() {
			return _allowWarnings;
		}

		public void SetAllowWarnings(bool value) {
			_allowWarnings = value;
		}

		public bool GetForceSigningCert() {
			return _forceSigningCert;
		}

		public void SetForceSigningCert(bool value) {
			_forceSigningCert = value;
		}

		/// <summary>
		/// Unlike the signature hash, the reference hash is stored as given, without normalization.
		/// </summary>
		public string GetReferenceHashAlgorithm() {
			return _referenceHashAlgorithm;
		}

		public void SetReferenceHashAlgorithm(string value) {
			_referenceHashAlgorithm = value;
		}

		public string GetKeyEncryptionAlgorithm() {
			return _keyEncryptionAlgorithm;
		}

		/// <summary>
		/// Maps three short names, ignoring case, to their XML Encryption URIs. For example,
		/// "rsa-oaep" becomes the xmlenc#rsa-oaep-mgf1p URI. Any other value, including a full URI,
		/// is stored unchanged.
		/// </summary>
		public void SetKeyEncryptionAlgorithm(string value) {
			if (StringHelper.EqualsIgnoreCase(value, "RSA-v1.5")) {
				value = "http://www.w3.org/2001/04/xmlenc#rsa-1_5";
			} else if (StringHelper.EqualsIgnoreCase(value, "RSA-OAEP")) {
				value = "http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p";
			} else if (StringHelper.EqualsIgnoreCase(value, "RSA-OAEP-XMLENC11")) {
				value = "http://www.w3.org/2009/xmlenc11#rsa-oaep";
			}
			_keyEncryptionAlgorithm = value;
		}

		/// <summary>
		/// Reset does only the per-transfer reset below.
		/// </summary>
		public override void Reset() {
			ResetTransferState();
		}

		#endregion

		/// <summary>
		/// Passes an empty security path, so CreateReceiptRequest looks for
		/// /Envelope/Header/Security on its own.
		/// </summary>
		public void CreateReceipt(string messageId, string originalMessage) {
			CreateReceipt(messageId, originalMessage, "");
		}

		/// <summary>
		/// Once _state reaches 3, later calls only log and return, so a transfer yields one receipt
		/// until ResetTransferState sets _state back to 0.
		/// </summary>
		public void CreateReceipt(string messageId, string originalMessage, string securityPath) {
			if (_state >= 3) {
				Log(2, "The receipt is already created and will not be re-created.");
				return;
			}

			Log(1, "Creating receipt.");
			CreateReceiptRequest(messageId, originalMessage, securityPath);
			_state = 3;
			Log(1, "Finished creating receipt.");
		}

		/// <summary>
		/// Checks an incoming receipt, given as a pair of RefToMessageId and receipt XML, against
		/// the original outgoing message. An empty value means there is nothing to check. Every
		/// failure records error 1214 (InvalidReceipt) and throws. On success the stored async copy
		/// of the original is deleted.
		/// </summary>
		protected internal void VerifyReceipt(KeyValue2 parameters) {
			if (StringHelper.IsEmpty(parameters.GetValue())) {
				return;
			}

			if (StringHelper.IsEmpty(parameters.GetKey())) {
				RecordError(1214);
				throw new PgpException(1214, "RefToMessageId of the receipt is empty.");
			}

			// When the original is not in memory, it is loaded from AsyncReceiptInfoDir under the
			// name "<RefToMessageId>.msg" and its MessageId is taken from the stored UserMessage.
			if (StringHelper.IsEmpty(_originalMessageId) || StringHelper.IsEmpty(_originalMessage)) {
				if (!StringHelper.IsEmpty(_asyncReceiptInfoDir)) {
					string messageId = parameters.GetKey();
					if (!StringHelper.IsEmpty(messageId)) {
						// Only a bare file name is used to build the path. "abc@host" passes,
						// while "dir/abc" fails because GetFileName returns "abc", and a rooted
						// value also fails. Both failures end in the not-found error below.
						bool plainName = messageId.Equals(Path.GetFileName(messageId)) && !Path.IsPathRooted(messageId);
						_originalMessage = plainName ? this.ReadAsyncReceiptInfo(messageId) : "";
						if (StringHelper.IsEmpty(_originalMessage)) {
							Log(0, "Original message was not found in the AsyncReceiptInfoDir: " + ResetRequestKind());
							RecordError(1214);
							throw new PgpException(1214, "Original message was not found in the AsyncReceiptInfoDir.");
						}

						XmlStreamParser tempDoc = new XmlStreamParser(null, new object());
						tempDoc.SetBuildDom(true);
						tempDoc.WriteText(_originalMessage);
						string key = "/Envelope/Header/Messaging/UserMessage";
						if (tempDoc.HasNode(key)) {
							XmlNode packageNode = tempDoc.ResolvePath(key);
							_originalMessageId = WsSecurityUtil.FindSingleNodeText(packageNode, "MessageId", EbmsNamespace);
						}
					}
				}

				// Raised both when no async directory is set and when the stored file held no
				// UserMessage MessageId.
				if (StringHelper.IsEmpty(_originalMessageId) || StringHelper.IsEmpty(_originalMessage)) {
					RecordError(1214);
					throw new PgpException(1214, "OriginalSOAPMessage is empty.");
				}
			}

			// Ordinal, case-sensitive comparison. A receipt for another message is rejected before
			// any content is compared.
			if (!_originalMessageId.Equals(parameters.GetKey())) {
				RecordError(1214);
				throw new PgpException(1214, "The message Id in the receipt does not match the original message Id.");
			}

			XmlStreamParser d0 = new XmlStreamParser(this, SyncLock);
			d0.SetBuildDom(true);
			d0.WriteText(parameters.GetValue());

			XmlStreamParser tempNode = new XmlStreamParser(this, SyncLock);
			tempNode.SetBuildDom(true);
			tempNode.WriteText(_originalMessage);

			// Signed originals: every Reference in the original SignedInfo needs a
			// MessagePartNRInformation whose Reference has the same URI and the same DigestValue
			// text. A missing entry is reported with the same message as a digest mismatch.
			if (d0.HasNode("/Receipt/NonRepudiationInformation")) {
				XmlNode d1 = d0.ResolvePath("/Receipt/NonRepudiationInformation");

				XmlNode tempChild = tempNode.ResolvePath("/Envelope/Header/Security/Signature/SignedInfo");

				// A receipt that carries NonRepudiationInformation is rejected when the original
				// has no signature to compare it with.
				if (tempChild == null) {
					RecordError(1214);
					throw new PgpException(1214, "The original message was not signed, but the receipt is signed.");
				}

				for (int n = 0; n < tempChild.CountChildren(); n++) {
					XmlNode d2 = tempChild.ChildAt(n);

					if (d2.MatchesName("Reference")) {
						string ds0 = GetAttributeValue(d2, "URI", true);

						bool rFound = false;

						for (int i = 0; i < d1.CountChildren(); i++) {
							XmlNode d3 = d1.ChildAt(i);

							if (d3.MatchesName("MessagePartNRInformation")) {
								XmlNode d4 = FindElement(d3, "Reference", true);

								string ds1 = GetAttributeValue(d4, "URI", true);

								// Every receipt entry with a matching URI is checked, so a second
								// entry with the same URI and a different digest also fails.
								if (ds0.Equals(ds1)) {
									rFound = true;

									if (!GetElementText(d2, "DigestValue", true).Equals(GetElementText(d4, "DigestValue", true))) {
										RecordError(1214);
										throw new PgpException(1214, "Receipt digest does not match (part " + ds0 + ").");
									}
								}
							}
						}

						if (!rFound) {
							RecordError(1214);
							throw new PgpException(1214, "Receipt digest does not match (part " + ds0 + ").");
						}
					}
				}
			} else {
				// Unsigned originals: the receipt's UserMessage copy is compared in stages that
				// grow more lenient. First its exclusive c14n is compared with the raw source
				// range of the original, then with that range after CRLF becomes LF, then with the
				// c14n of the original. Last, both are canonicalized with CanonicalizeXml and
				// compared again, also with XmlStringsEqual. The error is raised only when all
				// stages differ.
				XmlNode tempChild = FindElement(tempNode.ResolvePath("/Envelope/Header/Messaging"), "UserMessage", true);

				string ds0 = WsSecurityUtil.CanonicalizeXmlDefault(parameters.GetValue(),
					"/Receipt/UserMessage", "http://www.w3.org/2001/10/xml-exc-c14n#", "");

				string ds1 = tempNode.GetRange(tempChild.line, tempChild.column);

				if (!ds0.Equals(ds1) && !ds0.Equals(ds1.Replace("\r\n", "\n"))) {
					string originalUserMessageXml = WsSecurityUtil.CanonicalizeXmlDefault(_originalMessage, "/Envelope/Header/Messaging/UserMessage", "http://www.w3.org/2001/10/xml-exc-c14n#", "");

					if (!ds0.Equals(originalUserMessageXml)) {
						ds0 = WsSecurityUtil.CanonicalizeXml(parameters.GetValue(), "/Receipt/UserMessage", "http://www.w3.org/2001/10/xml-exc-c14n#",
							"", false, false);
						originalUserMessageXml = WsSecurityUtil.CanonicalizeXml(_originalMessage, "/Envelope/Header/Messaging/UserMessage",
							"http://www.w3.org/2001/10/xml-exc-c14n#", "", false, false);

						if (!ds0.Equals(originalUserMessageXml) && !WsSecurityUtil.XmlStringsEqual(originalUserMessageXml, ds0)) {
							RecordError(1214);
							throw new PgpException(1214,
								"The UserMessage in the receipt " +
								"does not match the original message.");
						}
					}
				}
			}

			// Reached only after every check has passed, because each failure throws, so a stored
			// original stays available after a failed verification.
			RemoveAsyncReceiptInfo(_originalMessageId);
		}

		/// <summary>
		/// Each recognized name works two ways: a valueless property returns the current value as a
		/// string, and a property with a value stores it and the method returns "". Names not
		/// matched here go to the base class. Names are matched through IsNamed, so their spelling,
		/// as with agreementRefPMode, is the spelling callers must use.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty property) {
			if (property.IsNamed("BufferRequest")) {
				if (property.IsValueless()) {
					return _BufferRequest.ToString();
				}
				_BufferRequest = property.GetBooleanValue();
			} else if (property.IsNamed("UseStatusCodeOnly")) {
				if (property.IsValueless()) {
					return _UseStatusCodeOnly.ToString();
				}
				_UseStatusCodeOnly = property.GetBooleanValue();
			} else if (property.IsNamed("WarnOnReceiptFailure")) {
				if (property.IsValueless()) {
					return _WarnOnReceiptFailure.ToString();
				}
				_WarnOnReceiptFailure = property.GetBooleanValue();
			} else if (property.IsNamed("TempPath")) {
				if (property.IsValueless()) {
					return _tempPath ?? "";
				}
				_tempPath = property.GetRawValue();
			} else if (property.IsNamed("LogOptions")) {
				if (property.IsValueless()) {
					return GetLogOptions();
				}
				// The value is lowercased before it is stored and passed to _OAEP as debug
				// targets.
				SetLogOptions(property.GetRawValue().ToLower(CultureInfo.InvariantCulture));
			} else if (property.IsNamed("PullMessageId")) {
				if (property.IsValueless()) {
					return GetPullMessageId();
				}
			} else if (property.IsNamed("CompressXmlPayloads")) {
				if (property.IsValueless()) {
					return GetCompressXmlPayloads().ToString();
				}
				SetCompressXmlPayloads(property.GetBooleanValue());
			} else if (property.IsNamed("DetectDuplicates")) {
				if (property.IsValueless()) {
					return _dupMessage.ToString();
				}
				_dupMessage = property.GetBooleanValue();
			} else if (property.IsNamed("CloseStreamAfterProcessing")) {
				if (property.IsValueless()) {
					return _closeStreamAfterProcessing.ToString();
				}
				_closeStreamAfterProcessing = property.GetBooleanValue();
			} else if (property.IsNamed("IdRight")) {
				if (property.IsValueless()) {
					return _msgIdRight ?? "";
				}
				_msgIdRight = property.GetRawValue();
			} else if (property.IsNamed("LogLevel")) {
				if (property.IsValueless()) {
					return _logLevel.ToString();
				}
				// Goes through SetLogLevel2, so values outside 0 to 2 throw 1223.
				SetLogLevel2(property.GetIntValue());
			} else if (property.IsNamed("RequireEncryption")) {
				if (property.IsValueless()) {
					return _requireEncryption.ToString();
				}
				SetRequireEncryption(property.GetBooleanValue());
			} else if (property.IsNamed("RequireSignature")) {
				if (property.IsValueless()) {
					return _requireSignature.ToString();
				}
				SetRequireSignature(property.GetBooleanValue());
			} else if (property.IsNamed("UseNonce")) {
				if (property.IsValueless()) {
					return _UseNonce.ToString();
				}
				SetUseNonce(property.GetBooleanValue());
			} else if (property.IsNamed("FilenameProperty")) {
				if (property.IsValueless()) {
					return _filenameProperty ?? "";
				}
				_filenameProperty = property.GetRawValue();
			} else if (property.IsNamed("MessageType")) {
				if (property.IsValueless()) {
					return _ReceivedMessageType.ToString();
				}
			} else if (property.IsNamed("AttachXMLFiles")) {
				if (property.IsValueless()) {
					return GetAttachXmlFiles().ToString();
				}
				SetAttachXmlFiles(property.GetBooleanValue());
			} else if (property.IsNamed("AllowWarnings")) {
				if (property.IsValueless()) {
					return GetAllowWarnings().ToString();
				}
				SetAllowWarnings(property.GetBooleanValue());
			} else if (property.IsNamed("FromIdCount")) {
				if (property.IsValueless()) {
					return GetFrom().GetCount().ToString();
				}
				GetFrom().SetCount(property.GetIntValue());
			} else if (property.IsNamed("FromId")) {
				// The indexed forms address one pair: FromId is the key (PartyId text) at the
				// index and FromIdType is the value (type) at the same index.
				int i = property.GetIndex();
				if (property.IsValueless()) {
					return GetFrom().GetKeyAt(i) ?? "";
				}
				GetFrom().SetKeyAt(i, property.GetRawValue());
			} else if (property.IsNamed("FromIdType")) {
				int i = property.GetIndex();
				if (property.IsValueless()) {
					return GetFrom().GetValueAt(i) ?? "";
				}
				GetFrom().SetValueAt(i, property.GetRawValue());
			} else if (property.IsNamed("ToIdCount")) {
				if (property.IsValueless()) {
					return GetUserAgent().GetCount().ToString();
				}
				GetUserAgent().SetCount(property.GetIntValue());
			} else if (property.IsNamed("ToId")) {
				int i = property.GetIndex();
				if (property.IsValueless()) {
					return GetUserAgent().GetKeyAt(i) ?? "";
				}
				GetUserAgent().SetKeyAt(i, property.GetRawValue());
			} else if (property.IsNamed("ToIdType")) {
				int i = property.GetIndex();
				if (property.IsValueless()) {
					return GetUserAgent().GetValueAt(i) ?? "";
				}
				GetUserAgent().SetValueAt(i, property.GetRawValue());
			} else if (property.IsNamed("agreementRefPMode")) {
				if (property.IsValueless()) {
					return ResetResponseBuffers() ?? "";
				}
				SetAgreementRefPMode(property.GetRawValue());
			} else if (property.IsNamed("agreementRefType")) {
				if (property.IsValueless()) {
					return GetAgreementRefType() ?? "";
				}
				SetAgreementRefType(property.GetRawValue());
			} else if (property.IsNamed("RSAHashAlgorithm") || property.IsNamed("OAEPRSAHashAlgorithm")) {
				if (property.IsValueless()) {
					return GetPath() ?? "";
				}
				SetRsaHashAlgorithm(property.GetRawValue());
			} else if (property.IsNamed("MGF1HashAlgorithm") || property.IsNamed("OAEPMGF1HashAlgorithm")) {
				if (property.IsValueless()) {
					return GetPostData() ?? "";
				}
				SetMgf1HashAlgorithm(property.GetRawValue());
			} else if (property.IsNamed("OAEPParams")) {
				if (property.IsValueless()) {
					return IsRequestRecording() ?? "";
				}
				SetOaepParams(property.GetRawValue());
			} else if (property.IsNamed("SigningSecurityTokenFormat")) {
				if (property.IsValueless()) {
					return IsContentLengthZero().ToString();
				}
				SetSigningSecurityTokenFormat(property.GetIntValue());
			} else if (property.IsNamed("EncryptionSecurityTokenFormat")) {
				if (property.IsValueless()) {
					return GetEncryptionSecurityTokenFormat().ToString();
				}
				SetEncryptionSecurityTokenFormat(property.GetIntValue());
			} else if (property.IsNamed("BuildInclusiveNamespaces")) {
				if (property.IsValueless()) {
					return GetResponseState().ToString();
				}
				SetBuildInclusiveNamespaces(property.GetBooleanValue());
			} else if (property.IsNamed("TransformReceipt")) {
				if (property.IsValueless()) {
					return GetTransformReceipt().ToString();
				}
				SetTransformReceipt(property.GetBooleanValue());
			} else if (property.IsNamed("EBPrefix")) {
				if (property.IsValueless()) {
					return GetEbPrefix() ?? "";
				}
				SetEbPrefix(property.GetRawValue());
			} else if (property.IsNamed("SOAPPrefix")) {
				if (property.IsValueless()) {
					return GetSoapPrefix() ?? "";
				}
				SetSoapPrefix(property.GetRawValue());
			} else if (property.IsNamed("normalizeIssuerSubject")) {
				if (property.IsValueless()) {
					return IsReady().ToString();
				}
				SetFollowLinks(property.GetBooleanValue());
			} else if (property.IsNamed("EDIDataPartId")) {
				int i = property.GetIndex();
				// The index selects an attachment from the current list, which is filled by
				// parsing or by the caller. When no attachment is found, nothing happens and "" is
				// returned.
				EdiMessage pMP = (EdiMessage) _Attachments.Get(i);

				if (pMP != null) {
					if (property.IsValueless()) {
						return pMP.GetContentId();
					}
					pMP.SetContentId(property.GetRawValue());
				}
			} else if (property.IsNamed("ForceSigningCert")) {
				if (property.IsValueless()) {
					return GetForceSigningCert().ToString();
				}
				SetForceSigningCert(property.GetBooleanValue());
			} else if (property.IsNamed("ReferenceHashAlgorithm")) {
				if (property.IsValueless()) {
					return GetReferenceHashAlgorithm() ?? "";
				}
				SetReferenceHashAlgorithm(property.GetRawValue());
			} else if (property.IsNamed("KeyEncryptionAlgorithm")) {
				if (property.IsValueless()) {
					return GetKeyEncryptionAlgorithm() ?? "";
				}
				SetKeyEncryptionAlgorithm(property.GetRawValue());
			} else if (property.IsNamed("QuoteFilename")) {
				if (property.IsValueless()) {
					return IsLegacyPlatformSecurity().ToString();
				}
				BoolToBit(property.GetBooleanValue());
			} else if (property.IsNamed("WsseHeaderPayloadNodesCount")) {
				if (property.IsValueless()) {
					return CleanSession().ToString();
				}
				SetWsseHeaderPayloadNodesCount(property.GetIntValue());
			} else if (property.IsNamed("WsseHeaderPayloadNode")) {
				int i = property.GetIndex();
				if (property.IsValueless()) {
					return GetWsseHeaderPayloadNode(i) ?? "";
				}
				SetWsseHeaderPayloadNode(i, property.GetRawValue());
			} else if (property.IsNamed("PullRefToMessageId")) {
				if (property.IsValueless()) {
					return GetRecordFile() ?? "";
				}
				SetPullRefToMessageId(property.GetRawValue());
			} else if (property.IsNamed("PullConversationId")) {
				if (property.IsValueless()) {
					return GetDataStream() ?? "";
				}
				SetPullConversationId(property.GetRawValue());
			} else if (property.IsNamed("PullAgreementRef")) {
				if (property.IsValueless()) {
					return IsPlatformSecurityEnabled() ?? "";
				}
				SetPullAgreementRef(property.GetRawValue());
			} else if (property.IsNamed("PullService")) {
				if (property.IsValueless()) {
					return GetPostDataAfterNegotiate() ?? "";
				}
				ParseIntLenient(property.GetRawValue());
			} else if (property.IsNamed("PullServiceType")) {
				if (property.IsValueless()) {
					return IsWindowsPlatform() ?? "";
				}
				WriteMessage(property.GetRawValue());
			} else if (property.IsNamed("PullAction")) {
				if (property.IsValueless()) {
					return GetCharsetModeValue() ?? "";
				}
				SetPullAction(property.GetRawValue());
			} else if (property.IsNamed("ContentTransferEncoding")) {
				if (property.IsValueless()) {
					return UpdateDelayClock().ToString();
				}
				SetContentTransferEncoding(property.GetIntValue());
			} else if (property.IsNamed("SignerCACert")) {
				// Write-only. Reading always returns "". A value starting with "+" is appended
				// without the "+", and any other value replaces the whole list. For example,
				// "certA" then "+certB" gives [certA, certB], and "certC" afterwards gives
				// [certC].
				if (property.IsValueless()) {
					return "";
				}

				string signerCACert = property.GetRawValue();

				if (signerCACert.StartsWith("+", StringComparison.Ordinal)) {
					_SignerCaCerts.Add(StringHelper.Substring(signerCACert, 1));
				} else {
					_SignerCaCerts.Clear();
					_SignerCaCerts.Add(signerCACert);
				}
			} else if (property.IsNamed("VerifySignerCertChain")) {
				if (property.IsValueless()) {
					return _verifySigningCertChain.ToString();
				}
				_verifySigningCertChain = property.GetBooleanValue();
			} else if (property.IsNamed("TTL")) {
				if (property.IsValueless()) {
					return _ttl.ToString();
				}
				_ttl = property.GetIntValue();
			} else if (property.IsNamed("signTTL")) {
				if (property.IsValueless()) {
					return _signTtl.ToString();
				}
				_signTtl = property.GetBooleanValue();
			} else if (property.IsNamed("DebugSymmetricKey")) {
				// Every value is appended, including repeats, and the list is only cleared by
				// ResetTransferState. There is no read form.
				_DebugSymmetricKeys.Add("DebugSymmetricKey=" + property.GetRawValue());
			} else if (property.IsNamed("EnableSendingSoap")) {
				if (property.IsValueless()) {
					return _EnableSendingSoap.ToString();
				}
				_EnableSendingSoap = property.GetBooleanValue();
			} else if (property.IsNamed("EnableTokenReferenceTokenType")) {
				if (property.IsValueless()) {
					return _EnableTokenReferenceTokenType.ToString();
				}
				_EnableTokenReferenceTokenType = property.GetBooleanValue();
			} else if (property.IsNamed("FireEDILogInEvent") || property.IsNamed("WriteLogFilesToEvent")) {
				if (property.IsValueless()) {
					return _writeDebug.ToString();
				}
				_writeDebug = property.GetBooleanValue();
			} else {
				return base.ApplyConfigProperty(property);
			}

			return "";
		}

		/// <summary>
		/// Error 1220 maps to EBMS:0303 DecompressionFailure when RecordError later records it.
		/// </summary>
		private void BadCompression() {
			string compressionException = "Bad GZIP format.";
			Log(0, compressionException);
			throw new PgpException(1220, compressionException);
		}

		/// <summary>
		/// Copies each parsed attachment to a sink: its existing secondary stream, or else a new
		/// file with a unique name in TempDir, or else a memory buffer whose bytes become the
		/// attachment's data. It then writes duplicate-detection markers, creates a receipt if none
		/// exists, and logs every queued error.
		/// </summary>
		protected internal virtual void WriteParts() {
			for (int i = 0; _parsed && (i < _Attachments.GetCount()); i++) {
				EdiMessage pMP = (EdiMessage) _Attachments.Get(i);

				// The dirty flag is captured here and written back after the copy, so
				// SetContentNameRaw and SetData leave the flag as ProcessUserMessage set it.
				bool isEDI = pMP.IsDirty();
				bool ownsFile = false;
				ByteStream2 pFile = pMP.GetSecondaryStream();

				try {
					if (pFile == null && !StringHelper.IsEmpty(GetTempDir())) {
						FilePath directory = new FilePath(_tempDir);
						directory.CreateDirectories();
						// GetUniqueFileName is given the payload's file name and "edi.data", and
						// the chosen path is also stored as the attachment's content name.
						string fPath = AS2Receiver.GetUniqueFileName(_tempDir, pMP.GetFileName(), "edi.data");
						pMP.SetContentNameRaw(fPath);
						pFile = new FileOutputStream(fPath);
						ownsFile = true;
					}

					bool isEDIData = false;

					// Without a secondary stream or a temp directory, the payload is buffered in
					// memory and stored on the attachment through SetData after the copy.
					if (pFile == null) {
						pFile = new MemoryOutputStream();

						ownsFile = true;
						isEDIData = true;
					}

					string href = pMP.GetContentId();

					// An empty href or one starting with "#" means the payload is the SOAP body,
					// so the body bytes are written directly.
					if (StringHelper.IsEmpty(href) || href.StartsWith("#", StringComparison.Ordinal)) {
						byte[] tmpBuf = _OAEP.GetBodyBytes();
						pFile.kG(tmpBuf);
					} else {
						string href2 = href;

						// A "cid:" prefix is removed before the lookup, so "cid:p1@host" is looked
						// up as "p1@host".
						if (href.StartsWith("cid:", StringComparison.Ordinal)) {
							href2 = StringHelper.Substring(href, 4);
						}

						MimePart pHP = _OAEP.FindOrLoadPart(href2);
						if (pHP == null) {
							throw new PgpException(1204, "Cannot find part href: " + href);
						}

						ChannelStreams v0 = pHP.GetCurrentStream();
						// The part stream is rewound first, so reading starts at the beginning
						// even if the part was read before.
						v0.Rewind();

						ByteStream2 pSource = v0.CreateReadStream();

						if (!StringHelper.IsEmpty(pMP.GetLabel())) {
							// application/gzip is the only compression label accepted. It also
							// needs the MimeType property, which ProcessUserMessage copies into
							// the attachment's origin. Any other label throws 1220.
							if (StringHelper.EqualsIgnoreCase(pMP.GetLabel(), "application/gzip")) {
								if (StringHelper.IsEmpty(pMP.GetOrigin())) {
									throw new PgpException(1245, "MIME type of the payload is required.");
								}
								try {
									GZipDecodingStream gzipInputStream = new GZipDecodingStream(pSource);
									gzipInputStream.ReadHeader("");
									pSource = gzipInputStream;
								} catch (Exception) {
									BadCompression();
								}
							} else {
								throw new PgpException(1220, "Unsupported compression type: " + pMP.GetLabel());
							}
						}

						// Copies in 4096-byte chunks until a read returns 0 or less. Error codes
						// 101 and 102 raised while reading are reported as a GZIP format failure,
						// and other errors pass through unchanged.
						byte[] buf = new byte[4096];

						while (true) {
							int bytesRead = 0;
							try {
								bytesRead = pSource.qk(buf);
							} catch (PgpException yfe) {
								if (yfe.GetErrorCode() == 102 || yfe.GetErrorCode() == 101) {
									BadCompression();
								} else {
									throw yfe;
								}
							}

							if (bytesRead <= 0) {
								break;
							}
							pFile.bJ(buf, 0, bytesRead);
						}
					}

					if (isEDIData) {
						pMP.SetData(((MemoryOutputStream) pFile).ToArray());
					}
					pMP.SetDirty(isEDI);
				} catch (IOException e) {
					Log(0, "Error writing to stream: " + PgpException.GetMessage(e));
					throw new PgpException(774, "Error writing to stream: " + PgpException.GetMessage(e));
				} finally {
					// Only sinks opened here are closed. A caller-supplied secondary stream stays
					// open.
					if (ownsFile && pFile != null) {
						try {
							pFile.ou();
						} catch (IOException e) {
							Log(0, "Error closing stream: " + PgpException.GetMessage(e));
						}
					}
				}
			}

			// Each non-empty id gets a marker file through Exists with createFile set. Any result
			// other than 0 (created), including an already existing marker, is only logged.
			if (_dupMessage) {
				if (!StringHelper.IsEmpty(_messageId) && Exists(true, "messageId", _OAEP.GetRootSoapContent()) != 0) {
					Log(0, "Creation of message id file failed for: " + _messageId);
				}

				if (!StringHelper.IsEmpty(_pullMessageId) && Exists(true, "pullMessageId", _OAEP.GetRootSoapContent()) != 0) {
					Log(0, "Creation of message id file failed for: " + _pullMessageId);
				}

				if (!StringHelper.IsEmpty(_receiptMessageId) && Exists(true, "receiptMessageId", _OAEP.GetRootSoapContent()) != 0) {
					Log(0, "Creation of message id file failed for: " + _receiptMessageId);
				}
			}

			// No receipt is made for package type 2 or when one already exists. The security paths
			// of _OAEP go to CreateReceipt, so a signed message gets a NonRepudiationInformation
			// receipt.
			if (_parsed && _PackageMessageType != 2) {
				if (_Receipt == null || _Receipt.IsEmpty()) {
					string messageDoc = _OAEP.GetRootSoapContent();

					TextBuffer pOutputStream = new TextBuffer();
					_OAEP.CopySecurityPaths(pOutputStream);
					CreateReceipt(_messageId, messageDoc, pOutputStream.GetText());
				}
			}

			for (int i = 0; i < _errors.GetCount(); i++) {
				Log(0, _errors.Get(i).ToString());
			}
		}

		/// <summary>
		/// Resets the signal data and the _parsed flag before a new Messaging header is read. The
		/// UserMessage fields are cleared separately by ClearPayloadFields, and
		/// _ReceivedMessageType is not touched here.
		/// </summary>
		protected internal virtual void ClearState() {
			_receiptMessageId = "";
			_receiptTimestamp = "";
			_errorMessageId = "";
			_errorTimestamp = "";
			_errors.Clear();
			_Receipt.Clear();
			_SignalMessage.Clear();
			_parsed = false;
		}

		/// <summary>
		/// Reports every queued error through WriteTokenCode and the log. An error goes into the
		/// thrown message when receiptId is empty, when it matches the error's reference, or when
		/// it is the only error; warnings are skipped when AllowWarnings is set. For example,
		/// errors referencing A and B with receiptId A throw only A's text, and texts are joined
		/// with CRLF.
		/// </summary>
		protected internal void ThrowReceiveErrors(string receiptId) {
			if (_errors != null && _errors.GetCount() > 0) {
				string errors = "";
				for (int i = 0; i < _errors.GetCount(); i++) {
					ErrorDetail p2 = (ErrorDetail) _errors.Get(i);

					string errorStr = p2.ToString();

					WriteTokenCode(1213, errorStr);

					Log(0, "Receive error: " + errorStr);

					if (StringHelper.IsEmpty(receiptId) || receiptId.Equals(p2.GetReference()) || _errors.GetCount() == 1) {
						if (!_allowWarnings || p2.GetSeverity() != 0) {
							if (!StringHelper.IsEmpty(errors)) {
								errors += "\r\n";
							}
							errors += errorStr;
						}
					}
				}

				if (!StringHelper.IsEmpty(errors)) {
					throw new PgpException(1213, errors);
				}
			}
		}

		/// <summary>
		/// Returns per-transfer data and most settings to their constructor defaults and resets
		/// _OAEP. Certificates, the signature hash algorithm, OAEP params, TTL settings, the id
		/// right-hand part, log options and the signed-header list are left untouched, so they
		/// carry over to the next transfer.
		/// </summary>
		protected internal override void ResetTransferState() {
			base.ResetTransferState();

			_state = 0;
			_inputStream = null;
			_BinaryCalculatedDigestValue = SecurityProvider.EmptyBytes;
			_messageId = "";
			_receivedMessageId = "";
			_messageIdSet = false;
			_timestamp = "";
			_refToMessageId = "";
			_FromPartyId.ClearAll();
			_ToPartyId.ClearAll();
			_AgreementRef = "";
			_AgreementRefType = "";
			_AgreementRefPMode = "";
			_Service = "";
			_ServiceType = "";
			_Action = "";
			_ConversationId = "";
			_Properties.Clear();
			_Attachments.Clear();
			_pullMessageId = "";
			_pullTimestamp = "";
			_PullRefToMessageId = "";
			_PullConversationId = "";
			_PullAgreementRef = "";
			_PullService = "";
			_PullServiceType = "";
			_PullAction = "";
			_receiptMessageId = "";
			_receiptTimestamp = "";
			_errorMessageId = "";
			_errorTimestamp = "";
			_tempPath = "";
			_Profile = PROF_NONE;
			_errors.Clear();
			_Receipt.Clear();
			_SignalMessage.Clear();
			_OAEP.ResetState();
			_PackageMessageType = 0;
			_compressionType = 0;
			_encryptionAlgorithm = "AES128GCM";
			_keyEncryptionAlgorithm = "http://www.w3.org/2009/xmlenc11#rsa-oaep";
			_RSAHashAlgorithm = "SHA256";
			_referenceHashAlgorithm = "SHA256";
			_MGF1HashAlgorithm = "SHA256";
			_originalMessage = "";
			_originalMessageId = "";
			_mpc = "";
			_asyncReceiptInfoDir = "";
			_tempDir = "";
			_compressXmlPayloads = true;
			_dupMessage = false;
			_dupMessageChecked = false;
			_closeStreamAfterProcessing = true;
			_logLevel = 1;
			_requireEncryption = false;
			_requireSignature = false;
			_password = "";
			_passwordType = 0;
			_user = "";
			_UseNonce = true;
			_filenameProperty = "";
			_ReceivedMessageType = 0;
			_attachXmlFiles = true;
			_allowWarnings = false;
			_EBPrefix = EbPrefix;
			_SOAPPrefix = "soapenv";
			_signingTokenFormat = 0;
			_encryptionTokenFormat = 0;
			_BuildInclusiveNamespaces = true;
			_TransformReceipt = true;
			_normalizeIssuerSubject = true;
			_forceSigningCert = true;
			_DebugSymmetricKeys.Clear();
		}

		/// <summary>
		/// Builds the eb3:Messaging header as one string handed to the returned security message as
		/// its signed info. Element order is fixed: UserMessage, then the receipt signal, then the
		/// PullRequest signal, then the error signal. The wsu:Id written on Messaging is registered
		/// with SetHeaderPayloadId so the header is covered by the signature.
		/// </summary>
		protected internal SoapSecurityMessage BuildMessage(string refToMessageId, string receiptRefToMessageId,
			string receiptContent, bool buildPullRequest, bool buildUserMessage) {

			// Writes the header on a single line, with no newline characters, into a writer that
			// is finished and read back as bytes at the end.
			XmlStreamWriter msg = new XmlStreamWriter(this, SyncLock);

			msg.SetNewLine("");
			msg.SetRecordFile("");
			msg.WriteStartElement(_EBPrefix + ":Messaging", EbmsNamespace);

			// The same Id is written as wsu:Id here and registered with SetHeaderPayloadId at the
			// end. Both uses must refer to this one value.
			string Id = WsSecurityUtil.CreateUniqueId();

			msg.WriteAttributeString("wsu:Id", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd", Id);

			// An empty prefix would produce an attribute named ":mustUnderstand", so the default
			// prefix is restored first.
			if (StringHelper.IsEmpty(_SOAPPrefix)) {
				SetSoapPrefix("soapenv");
			}

			// SOAP version 2 and the SOAP 1.2 envelope namespace are fixed here, whatever version
			// the incoming message used.
			int soapVersion = 2;

			string mustUnderstand = "http://www.w3.org/2003/05/soap-envelope";

			msg.WriteAttributeString(_SOAPPrefix + ":mustUnderstand", mustUnderstand, "true");

			// The outgoing security message receives all the component's security settings.
			// GetAllowCompression supplies the recipient cert, GetIfModifiedSince the signing
			// cert, GetHost the encryption algorithm, GetPath the RSA hash, GetPostData the MGF1
			// hash, IsRequestRecording the OAEP params, IsContentLengthZero the signing format,
			// GetResponseState the inclusive-namespace flag and IsReady the issuer normalization
			// flag.
			SoapSecurityMessage wi = new SoapSecurityMessage(this, SyncLock);

			wi.SetInclusivePrefixes(_EBPrefix);
			wi.SetSecurityRole("ebms");
			wi.SetDiagnosticLog(JLogger);

			wi.SetDebugTargets(GetLogOptions());
			wi.SetDebugLevel(GetLogLevel2());
			wi.SetBoundaryId(_tempPath);

			wi.SetSoapPrefix(_SOAPPrefix);
			wi.SetSoapVersion(soapVersion);

			wi.SetRecipientCert(GetAllowCompression());
			wi.SetSignatureAlgorithm(GetSignatureHashAlgorithm());
			wi.SetSigningCert(GetIfModifiedSince());
			wi.SetEncryptionCert(GetEncryptionCert());

			wi.SetEncryptionAlgorithm(GetHost());
			wi.SetKeyEncryptionUri(GetKeyEncryptionAlgorithm());

			wi.SetKeyDigestAlgorithm(GetPath());
			wi.SetDigestAlgorithm(GetReferenceHashAlgorithm());
			wi.SetMgfAlgorithm(GetPostData());
			wi.SetOaepParams(IsRequestRecording());

			wi.SetEncryptionFormat(GetEncryptionSecurityTokenFormat());
			wi.SetSigningFormat(IsContentLengthZero());

			wi.SetInclusiveNamespaces(GetResponseState());
			wi.SetNormalizeIssuerSubject(IsReady());
			wi.SetUseSignerCert(GetForceSigningCert());

			if (_encryptionCerts != null && _encryptionCerts.GetCount() > 0) {
				wi.SetEncryptionCerts(_encryptionCerts);
			}

			// A username token is requested only when a user name is set. The password, its type
			// and the nonce flag are passed along in every case.
			wi.SetUseUsernameToken(!StringHelper.IsEmpty(GetUser()));

			wi.SetUsernameValue(GetUser());
			wi.SetPasswordValue(GetPassword());
			wi.SetPasswordType(GetPasswordType());
			wi.SetUsePasswordNonce(GetUseNonce());
			wi.SetSignedHeaderCount(CleanSession());

			for (int i = 0; i < CleanSession(); i++) {
				wi.SetSignedHeader(i, GetWsseHeaderPayloadNode(i));
			}

			wi.SetRootPartEncoding(UpdateDelayClock());
			wi.SetTimestampTtl(_ttl);
			wi.SetSignTtl(_signTtl);
			wi.SetSendingEnabled(_EnableSendingSoap);
			wi.SetRequiredFlag(_EnableTokenReferenceTokenType);

			// Any failure, including the 1210 checks for missing parties, Service or Action, is
			// logged and rethrown as 1206 with the original text attached.
			if (buildUserMessage) {
				try {
					BuildUserMessage(msg, wi, refToMessageId);
				} catch (Exception e) {
					string exception = "Could not build user message: " + PgpException.GetMessage(e);
					Log(0, exception);

					throw new PgpException(1206, exception);
				}
			}

			// The receipt signal gets a new id and timestamp, and they are kept in
			// _receiptMessageId and _receiptTimestamp.
			if (!StringHelper.IsEmpty(receiptContent)) {
				_receiptMessageId = NewMessageId();
				_receiptTimestamp = GetTimestamp();

				CreateSignalMessage(msg, receiptContent, _receiptMessageId, _receiptTimestamp, receiptRefToMessageId, false);
			}

			// The PullRequest is written by its own writer into a memory buffer and then embedded
			// as signal content. Its optional children follow a fixed order: RefToMessageId,
			// ConversationId, AgreementRef, Service (with its type) and Action. Each is written
			// only when its value is not empty.
			if (buildPullRequest) {
				XmlStreamWriter pullRequest = new XmlStreamWriter(null, new object());

				pullRequest.SetRecordFile("");
				pullRequest.SetNewLine("");

				MemoryOutputStream output = new MemoryOutputStream();
				pullRequest.SetBaseStream(output);
				pullRequest.WriteStartElement(_EBPrefix + ":PullRequest", EbmsNamespace);

				if (!StringHelper.IsEmpty(_mpc)) {
					pullRequest.WriteAttributeString("mpc", "", _mpc);
				}

				if (!StringHelper.IsEmpty(_PullRefToMessageId)) {
					pullRequest.WriteStartElement(_EBPrefix + ":RefToMessageId", EbmsNamespace);
					pullRequest.WriteString(_PullRefToMessageId);
					pullRequest.GetAbsoluteTimeout(); // close RefToMessageId element
				}

				if (!StringHelper.IsEmpty(_PullConversationId)) {
					pullRequest.WriteStartElement(_EBPrefix + ":ConversationId", EbmsNamespace);
					pullRequest.WriteString(_PullConversationId);
					pullRequest.GetAbsoluteTimeout(); // close ConversationId
				}

				if (!StringHelper.IsEmpty(_PullAgreementRef)) {
					pullRequest.WriteStartElement(_EBPrefix + ":AgreementRef", EbmsNamespace);
					pullRequest.WriteString(_PullAgreementRef);
					pullRequest.GetAbsoluteTimeout();
				}

				if (!StringHelper.IsEmpty(_PullService)) {
					pullRequest.WriteStartElement(_EBPrefix + ":Service", EbmsNamespace);

					if (!StringHelper.IsEmpty(_PullServiceType)) {
						pullRequest.WriteAttributeString("type", "", _PullServiceType);
					}

					pullRequest.WriteString(_PullService);
					pullRequest.GetAbsoluteTimeout();
				}

				if (!StringHelper.IsEmpty(_PullAction)) {
					pullRequest.WriteStartElement(_EBPrefix + ":Action", EbmsNamespace);
					pullRequest.WriteString(_PullAction);
					pullRequest.GetAbsoluteTimeout();
				}

				pullRequest.GetAbsoluteTimeout(); // close PullRequest
				pullRequest.GetDelay();
				pullRequest.IsReady();

				_pullMessageId = NewMessageId();
				_pullTimestamp = GetTimestamp();

				string pullString = StringHelper.GetString(output.ToArray());
				CreateSignalMessage(msg, pullString, _pullMessageId, _pullTimestamp, "", false);
			}

			// Errors already written or received are disabled and dropped here, so each queued
			// error is sent at most once and errors received from the peer are not echoed back.
			RemoveSentErrors();

			if (_errors.GetCount() > 0) {
				_errorMessageId = NewMessageId();
				_errorTimestamp = GetTimestamp();

				// The Error signal references a message only when every error shares the same
				// non-empty reference. [A, A] gives A, while [A, B] and [A, ""] give "". A single
				// error gives its own reference.
				string s = ((ErrorDetail) _errors.Get(0)).GetReference();

				for (int i = 1; i < _errors.GetCount(); i++) {
					string rid = ((ErrorDetail) _errors.Get(i)).GetReference();

					if (StringHelper.IsEmpty(rid) || !rid.Equals(s)) {
						s = "";
						break;
					}
				}

				CreateSignalMessage(msg, "", _errorMessageId, _errorTimestamp, s, true);
			}

			msg.IsReady();

			// The finished header bytes are decoded as UTF-8 and become the signed info of the
			// returned security message.
			string soapMsg = StringHelper.DecodeUtf8(msg.StartTimeoutClock());

			wi.SetSignedInfo(soapMsg);
			wi.SetHeaderPayloadId(Id);

			return wi;
		}

		/// <summary>
		/// Prepares _OAEP for one incoming message, reads its parts and parses the Messaging
		/// header, leaving _state at 1. ParseRequest must run next to process security and extract
		/// payloads.
		/// </summary>
		protected internal void ReadMessage() {
			_OAEP.ResetState();
			_OAEP.SetBoundaryId(_tempPath);
			_OAEP.SetSecurityRole("ebms");

			_OAEP.SetDebugTargets(GetLogOptions());
			_OAEP.SetDebugLevel(GetLogLevel2());

			// Each stored debug key line is applied to the fresh _OAEP after its reset, so the
			// keys apply to this read.
			if (_DebugSymmetricKeys.GetCount() > 0) {
				for (int i = 0; i < _DebugSymmetricKeys.GetCount(); i++) {
					string value = _DebugSymmetricKeys.Get(i).ToString();
					_OAEP.ApplyConfig(value);
				}
			}

			_OAEP.LoadRawContent(GetHeadersText());

			_OAEP.SetInputStream(_inputStream);

			Log(2, "Csoapsa: Starting to read message.");

			try {
				_OAEP.ReadMessageParts();
			} catch (Exception e) {
				// After a read failure, a stream marked by parsedStream is closed and dropped, and
				// a failure while closing it is ignored.
				if (parsedStream && _inputStream != null) {
					try {
						_inputStream.ou();
					} catch (Exception) { }

					_inputStream = null;
					parsedStream = false;
				}

				// Decides whether a read failure is fatal. Package type 2 always continues. Type 1
				// continues when the root content is empty or equals "200 OK", ignoring case.
				// Every other type fails with 1201, as does type 1 with other content.
				bool invalidResponse = true;

				if (_PackageMessageType == 2) {
					invalidResponse = false;
				} else if (_PackageMessageType == 1) {
					invalidResponse = _OAEP.GetRootSoapContent().Length > 0 && !StringHelper.EqualsIgnoreCase(_OAEP.GetRootSoapContent(), "200 OK");
				}

				if (invalidResponse) {
					Log(0, "Invalid eb message (Unexpected data). " + PgpException.GetMessage(e));
					RecordError(1201);
					throw new PgpException(1201, "Invalid eb message (Unexpected data). " + PgpException.GetMessage(e));
				}
			}

			try {
				ParseMessagingHeader();
				_state = 1;
			} catch (PgpException ex) {
				// A 1201 from header parsing is stored for ParseRequest to retry after security
				// processing, and _state still becomes 1. A duplicate From or To (1246, 1247)
				// becomes 1201, and other errors propagate.
				if (ex.GetErrorCode() == 1201) {
					_state = 1;
					_soap11StyleIncomingFault = ex;
				} else if (ex.GetErrorCode() == 1246 || ex.GetErrorCode() == 1247) {
					throw new PgpException(1201, ex.GetErrorMessage());
				} else {
					throw ex;
				}
			}
		}

		/// <summary>
		/// Wraps the Messaging header text in a &lt;Header&gt; element so the fragment parses, and
		/// falls back to the full root SOAP content when no Messaging child appears. It then
		/// dispatches each UserMessage and SignalMessage child. Empty header text leaves all state
		/// untouched.
		/// </summary>
		private void ParseMessagingHeader() {
			SetSoapPrefix(_OAEP.GetSoapPrefix());

			string ebms = _OAEP.GetHeaderPayloadText();

			if (ebms.Length > 0) {
				ClearState();

				XmlStreamParser messagingDocument = new XmlStreamParser(this, SyncLock);

				messagingDocument.SetBuildDom(true);
				messagingDocument.WriteText("<Header>" + ebms + "</Header>");

				if (!messagingDocument.HasNode("/Header/Messaging")) {
					messagingDocument.CloseOpenElement();

					messagingDocument.WriteText(_OAEP.GetRootSoapContent());

					if (messagingDocument.HasNode("/Envelope/Header/Messaging")) {
						messagingDocument.ExpectXPath("/Envelope/Header/Messaging");
					} else {
						throw new PgpException(1201, "There is no ebXML Messaging element.");
					}
				} else {
					messagingDocument.ExpectXPath("/Header/Messaging");
				}

				// The value GetTextContent returns for the Messaging node becomes _EBPrefix, with
				// eb3 used when it is empty, so later outgoing elements use it.
				_EBPrefix = messagingDocument.GetTextContent();

				if (StringHelper.IsEmpty(_EBPrefix)) {
					_EBPrefix = EbPrefix;
				}

				// Messages may contain multiple UserMessages and SignalMessages
				ObjectList nodeset = messagingDocument.GetChildNodes();

				// Counts SignalMessage elements only, starting at 1, because CreateExchange builds
				// the XPath SignalMessage[n]. For UserMessage, SignalMessage, SignalMessage the
				// signals receive 1 and 2.
				int packageNo = 0;

				for (int i = 0; i < nodeset.GetCount(); i++) {
					XmlNode node = (XmlNode) nodeset.Get(i);

					if (node.MatchesName("UserMessage")) {
						ProcessUserMessage(messagingDocument, node);
					} else if (node.MatchesName("SignalMessage")) {
						packageNo += 1;
						ProcessSignalMessage(messagingDocument, node, packageNo);
					}
				}
			}
		}

		/// <summary>
		/// Runs at most once per transfer, since _state 2 or higher returns early. It checks
		/// duplicates, processes the security header, retries a deferred header parse and enforces
		/// the signature and encryption requirements. It then sets _state to 2 and extracts
		/// payloads through WriteParts.
		/// </summary>
		protected internal void ParseRequest() {
			if (_state >= 2) {
				Log(2, "The request is already parsed and will not be re-parsed.");
				return;
			}

			_dupMessageChecked = false;

			// Marker checks here only read (createFile false) and use the ids set by ReadMessage's
			// header parse. A duplicate is logged and flagged, and processing continues.
			if (_dupMessage) {
				// Check if the logDir/MessageId file exists, if it does there was already a message received with the same MessageId
				if (StringHelper.IsEmpty(GetLogDirectory())) {
					string logText = "LogDirectory must be set if DetectDuplicates is enabled.";
					Log(0, logText);
					RecordError(1218);
					throw new PgpException(1218, logText);
				}

				if (!StringHelper.IsEmpty(_messageId) && Exists(false, "messageId", _OAEP.GetRootSoapContent()) == 1) {
					_dupMessageChecked = true;
					string logText = "Duplicate message detected with Id: " + _messageId;
					Log(0, logText);
				}

				if (!StringHelper.IsEmpty(_pullMessageId) && Exists(false, "pullMessageId", _OAEP.GetRootSoapContent()) == 1) {
					_dupMessageChecked = true;
					string logText = "Duplicate message detected with Id: " + _pullMessageId;
					Log(0, logText);
				}

				if (!StringHelper.IsEmpty(_receiptMessageId) && Exists(false, "receiptMessageId", _OAEP.GetRootSoapContent()) == 1) {
					_dupMessageChecked = true;
					string logText = "Duplicate message detected with Id: " + _receiptMessageId;
					Log(0, logText);
				}
			}

			Log(1, "Parsing eb message.");

			_OAEP.SetBoundaryId(_tempPath);

			_OAEP.SetSigningCert(GetIfModifiedSince());
			_OAEP.SetEncryptionCert(GetEncryptionCert());

			_OAEP.SetSignerCaCerts(_SignerCaCerts);
			_OAEP.SetCheckSignerChain(_verifySigningCertChain);
			_OAEP.SetRequiredElement("/Envelope/Header/Messaging");

			try {
				_OAEP.ProcessSecurityHeader();

				// The signed-header list is replaced with the one found in the incoming message,
				// and the count is set first so that each index can be stored.
				SetWsseHeaderPayloadNodesCount(_OAEP.GetSignedHeaderCount());

				for (int i = 0; i < CleanSession(); i++) {
					SetWsseHeaderPayloadNode(i, _OAEP.GetSignedHeader(i));
				}

				// The header parse deferred by ReadMessage is retried here. If it throws again,
				// the catch below records the error and rethrows it.
				if (_soap11StyleIncomingFault != null) {
					ParseMessagingHeader();
					_soap11StyleIncomingFault = null;
				}
			} catch (PgpException ex) {
				// Every PgpException from security processing is recorded in _errors under its
				// ebMS mapping before it is rethrown, so a later error signal can report it.
				RecordError(ex.GetErrorCode());
				throw ex;
			} finally {
				if (parsedStream && _inputStream != null) {
					try {
						_inputStream.ou();
					} catch (Exception) { }

					_inputStream = null;
					parsedStream = false;
				}

				// When no encryption certificate was configured, the one _OAEP holds after
				// processing is adopted.
				if (GetEncryptionCert() == null) {
					SetEncryptionCert(_OAEP.GetEncryptionCert());
				}
			}

			// The policy checks apply only when a UserMessage was received. A message carrying
			// only signals passes even with RequireSignature or RequireEncryption set.
			if ((GetReceivedMessageType() & 2) == 2) {
				if (_requireSignature && !_OAEP.GetSignatureFound()) {
					string logText = "RequireSignature is set to 'True', but the message is not signed.";
					Log(0, logText);
					RecordError(1239);
					throw new PgpException(1239, logText);
				}

				if (_requireEncryption && !_OAEP.GetDecryptedFlag()) {
					string logText = "RequireEncryption is set to 'True', but the message is not encrypted.";
					Log(0, logText);
					RecordError(1240);
					throw new PgpException(1240, logText);
				}
			}

			// _state becomes 2 before WriteParts, so a failure while writing payloads does not
			// allow a second parse.
			_state = 2;

			try {
				WriteParts();
			} catch (PgpException ex) {
				RecordError(ex.GetErrorCode());
				throw ex;
			}

			Log(1, "Finished parsing eb message.");
		}

		/// <summary>
		/// With a log directory, the logger opens a log file and is enabled. Without one, it is
		/// enabled only when event output (_writeDebug) is on. In both enabled cases _OAEP receives
		/// the current log options and level.
		/// </summary>
		protected internal void PrepareLogging() {
			JLogger.Reset();

			if (!JLogger.IsDirectoryEmpty()) {
				JLogger.CreateLogFile();
				JLogger.SetEnabled(true);
				_OAEP.SetDebugTargets(GetLogOptions());
				_OAEP.SetDebugLevel(GetLogLevel2());
				return;
			}

			JLogger.Reset();
			if (_writeDebug) {
				JLogger.SetEnabled(true);
				_OAEP.SetDebugTargets(GetLogOptions());
				_OAEP.SetDebugLevel(GetLogLevel2());
			}
		}

		/// <summary>
		/// Replaces the payload fields with the content of one UserMessage and flags bit 2.
		/// MessageInfo, PartyInfo and CollaborationInfo must each appear exactly once, and a
		/// missing or repeated one records 1201 and throws. Unknown top-level children are only
		/// logged.
		/// </summary>
		private void ProcessUserMessage(XmlStreamParser doc, XmlNode packageNode) {
			if (packageNode == null) {
				return;
			}

			ClearPayloadFields();
			_parsed = true;

			Log(2, "Found UserMessage element.");

			_ReceivedMessageType |= 2;

			// An mpc mismatch is not fatal: it is logged and the incoming value replaces the
			// expected one.
			if (!StringHelper.IsEmpty(_mpc)) {
				string mpcValue = GetAttributeValue(packageNode, "mpc", true);
				if (!StringHelper.EqualsIgnoreCase(_mpc, mpcValue)) {
					string error = "The MPC in the response does not match the MPC in the request: " + "expected: " + _mpc + ", but was: " + mpcValue;
					Log(0, error);
					SetMpc(mpcValue);
				}
			}

			XmlNode partyInfoNode = null;
			XmlNode messageInfoNode = null;
			XmlNode collaborationInfoNode = null;

			for (int i = 0; i < packageNode.CountChildren(); i++) {
				XmlNode childNode = packageNode.ChildAt(i);
				if (childNode.MatchesName("MessageInfo")) {
					Log(2, "Found MessageInfo element.");

					if (messageInfoNode != null) {
						string error = "Invalid eb message (MessageInfo element can only occur once).";
						Log(0, error);
						RecordError(1201);
						throw new PgpException(1201, error);
					}

					messageInfoNode = childNode;

					string mid = GetElementText(childNode, "MessageId", true);
					// The flag is cleared first, so an incoming id can trigger the %messageid% log
					// file rename in UpdateMessageId.
					_messageIdSet = false;
					UpdateMessageId(mid);

					_receivedMessageId = mid;
					_timestamp = GetElementText(childNode, "Timestamp", true);
					_refToMessageId = GetElementText(childNode, "RefToMessageId", false);
					Log(2, "\tMessageId: " + _messageId + ", Timestamp: " + _timestamp);
					if (!StringHelper.IsEmpty(_refToMessageId)) {
						Log(2, "\tRefToMessageId: " + _refToMessageId);
					}
				} else if (childNode.MatchesName("PartyInfo")) {
					Log(2, "Found PartyInfo element.");

					if (partyInfoNode != null) {
						string error = "Invalid eb message (PartyInfo element can " + "only occur once).";
						Log(0, error);
						RecordError(1201);
						throw new PgpException(1201, error);
					}

					partyInfoNode = childNode;

					XmlNode fromPartyNode = null;
					XmlNode toPartyNode = null;

					for (int j = 0; j < partyInfoNode.CountChildren(); j++) {
						XmlNode child2Node = partyInfoNode.ChildAt(j);
						if (child2Node.MatchesName("From")) {
							if (fromPartyNode != null) {
								string error = "Invalid eb message (From element can only occur once).";
								Log(0, error);
								RecordError(1201);
								// The error is recorded as 1201 but thrown as 1246 (1247 for To),
								// which ReadMessage converts back to 1201.
								throw new PgpException(1246, error);
							}
							fromPartyNode = child2Node;

							Log(2, "Found From element in PartyInfo.");

							// The required Role goes into the namespace URI slot, and each PartyId
							// adds a pair of text and type.
							_FromPartyId.SetNamespaceUri(GetElementText(fromPartyNode, "Role", true));

							for (int k = 0; k < fromPartyNode.CountChildren(); k++) {
								XmlNode party2Node = fromPartyNode.ChildAt(k);
								if (party2Node.MatchesName("PartyId")) {
									_FromPartyId.AddPair(party2Node.GetAnnotation(), GetAttributeValue(party2Node, "type", false));
								}
							}

							Log(2, "\tPartyId: " + _FromPartyId.GetFirstKey() + ", Role: " + _FromPartyId.GetNamespaceUri() + ", @type: " + _FromPartyId.GetFirstValue());
						} else if (child2Node.MatchesName("To")) {
							if (toPartyNode != null) {
								string error = "Invalid eb message (To element can only occur once).";
								Log(0, error);
								RecordError(1201);
								throw new PgpException(1247, error);
							}

							toPartyNode = child2Node;

							Log(2, "Found To element in PartyInfo.");
							_ToPartyId.SetNamespaceUri(GetElementText(toPartyNode, "Role", true));

							for (int k = 0; k < toPartyNode.CountChildren(); k++) {
								XmlNode party2Node = toPartyNode.ChildAt(k);
								if (party2Node.MatchesName("PartyId")) {
									_ToPartyId.AddPair(party2Node.GetAnnotation(), GetAttributeValue(party2Node, "type", false));
								}
							}

							Log(2, "\tPartyId: " + _ToPartyId.GetFirstKey() + ", Role: " + _ToPartyId.GetNamespaceUri() + ", @type: " + _ToPartyId.GetFirstValue());
						} else {
							// Inside PartyInfo, any element other than From or To is fatal, unlike
							// unknown elements at the UserMessage level.
							string error = "Invalid eb message (unexpected element: " + child2Node.GetLocalName() + ").";
							Log(0, error);
							RecordError(1201);
							throw new PgpException(1201, error);
						}
					}

					if (fromPartyNode == null) {
						string error = "Invalid eb message (Cannot find From element).";
						Log(0, error);
						RecordError(1201);
						throw new PgpException(1201, error);
					}

					if (toPartyNode == null) {
						string error = "Invalid eb message (Cannot find To element).";
						Log(0, error);
						RecordError(1201);
						throw new PgpException(1201, error);
					}

					// Renames the log files when their pattern contains %as4from%, now that the
					// From party is known.
					UpdateLogFileForParty();
				} else if (childNode.MatchesName("CollaborationInfo")) {
					Log(2, "Found CollaborationInfo element.");

					if (collaborationInfoNode != null) {
						string error = "Invalid eb message (CollaborationInfo element can only occur once).";
						Log(0, error);
						RecordError(1201);
						throw new PgpException(1201, error);
					}

					collaborationInfoNode = childNode;

					// AgreementRef is optional
					XmlNode agreermentRefNode = FindElement(collaborationInfoNode, "AgreementRef", false);

					if (agreermentRefNode != null) {
						Log(2, "Found AgreementRef element.");

						_AgreementRef = agreermentRefNode.GetAnnotation();
						_AgreementRefType = GetAttributeValue(agreermentRefNode, "type", false);
						_AgreementRefPMode = GetAttributeValue(agreermentRefNode, "pmode", false);

						Log(2, "\tAgreementRef: " + _AgreementRef + ", @type: " + _AgreementRefType + ", @pmode: " + _AgreementRefPMode);
					}

					XmlNode serviceNode = FindElement(childNode, "Service", true);

					Log(2, "Found Service element.");

					_Service = serviceNode.GetAnnotation();
					_ServiceType = GetAttributeValue(serviceNode, "type", false);

					Log(2, "\tService: " + _Service + ", @type: " + _ServiceType);

					_Action = GetElementText(childNode, "Action", true);
					Log(2, "Found Action element.");
					Log(2, "\tAction: " + _Action);

					_ConversationId = GetElementText(childNode, "ConversationId", true);
					Log(2, "Found ConversationId element.");
					Log(2, "\tConversationId: " + _ConversationId);
				} else if (childNode.MatchesName("MessageProperties")) {
					Log(2, "Found MessageProperties element.");

					for (int j = 0; j < childNode.CountChildren(); j++) {
						XmlNode child2Node = childNode.ChildAt(j);
						if (child2Node.MatchesName("Property")) {
							Log(2, "Found Property element.");
							// The third argument holds the type attribute, which BuildUserMessage
							// reads back through GetPrefix.
							NamedProperty xvv = new NamedProperty(GetAttributeValue(child2Node, "name", true), child2Node.GetAnnotation(), GetAttributeValue(child2Node, "type", false));
							_Properties.Add(xvv);

							Log(2, "\tName: " + xvv.GetName() + ", Value: " + xvv.GetValue() + ", @type: " + xvv.GetPrefix());
						}
					}
				} else if (childNode.MatchesName("PayloadInfo")) {
					Log(2, "Found PayloadInfo element.");

					for (int j = 0; j < childNode.CountChildren(); j++) {
						XmlNode child2Node = childNode.ChildAt(j);
						if (child2Node.MatchesName("PartInfo")) {
							Log(2, "Found PartInfo element.");

							// Each PartInfo becomes an EdiMessage whose content id is the raw
							// href, still carrying any "cid:" prefix, which WriteParts strips
							// later.
							EdiMessage xvuCopy = new EdiMessage();

							string href = GetAttributeValue(child2Node, "href", false);
							xvuCopy.SetContentId(href);

							_Attachments.Add(xvuCopy);

							bool hasType = false;
							bool hasLTS = false;

							XmlNode propertiesNode = FindElement(child2Node, "PartProperties", false);

							if (propertiesNode != null) {
								Log(2, "Found PartProperties element.");

								for (int k = 0; k < propertiesNode.CountChildren(); k++) {
									XmlNode propertyNode = propertiesNode.ChildAt(k);

									if (propertyNode.MatchesName("Property")) {
										Log(2, "Found Property element.");

										string name = GetAttributeValue(propertyNode, "name", true);
										string value = propertyNode.GetAnnotation();

										Log(2, "\tName: " + name + ", Value: " + value);

										// Known names go to dedicated fields. MimeType becomes the
										// content type and origin (the origin is needed later for
										// gzip), CompressionType becomes the label, and the
										// configured file-name property becomes the name. Any
										// other property is kept as a part property.
										if (Hl7Utilities.EqualsOrdinal(name, "MimeType")) {
											xvuCopy.SetContentType(value);

											xvuCopy.SetOrigin(value);
											hasType = true;
										} else if (Hl7Utilities.EqualsOrdinal(name, "CompressionType")) {
											xvuCopy.SetLabel(value);
										} else if (Hl7Utilities.EqualsOrdinal(name, _filenameProperty)) {
											xvuCopy.SetContentName(value);
											xvuCopy.SetAnnotation(value);
											hasLTS = true;
										} else {
											NamedProperty xvv = new NamedProperty(name, value);
											xvuCopy.AddPart(xvv);
										}
									}
								}
							}

							MimePart _hp = null;

							// Finds the MIME part behind the href: empty or "#..." means the
							// current (body) part, and "cid:x" means part x. Any other scheme
							// finds nothing, so no defaults are taken from MIME headers.
							if (StringHelper.IsEmpty(href) || href.StartsWith("#", StringComparison.Ordinal)) {
								_hp = _OAEP.GetCurrentPart();
							} else if (xvuCopy.GetContentId().StartsWith("cid:", StringComparison.Ordinal)) {
								_hp = _OAEP.FindOrLoadPart(xvuCopy.GetContentId().Substring(4));
							}

							// Values missing from PartProperties are filled from the MIME part
							// headers. The content type comes from its Content-Type, and the name
							// comes from the content name or else the file name; the file name is
							// also stored as annotation and raw content name.
							if (_hp != null) {
								// Transfer the payload attributes to the part structure, so they can be used when re-packaging.
								if (!hasType) {
									TextBuffer stringVar = new TextBuffer();
									_hp.CopyContentTypeTo(stringVar);

									if (stringVar.GetLength() > 0) {
										xvuCopy.SetContentType(stringVar.GetText());
									}
								}

								if (!hasLTS) {
									TextBuffer lTSVar = new TextBuffer();
									_hp.CopyContentNameTo(lTSVar);

									TextBuffer fVar = new TextBuffer();
									_hp.CopyFileNameTo(fVar);

									if (lTSVar.GetLength() <= 0) {
										lTSVar = fVar;
									}

									if (lTSVar.GetLength() > 0) {
										xvuCopy.SetFileName(lTSVar.GetText());
										xvuCopy.SetAnnotation(fVar.GetText());
										xvuCopy.SetContentNameRaw(fVar.GetText());
									}
								}
							}
							// Parsed attachments are marked not dirty. BuildUserMessage sends only
							// dirty attachments, so received payloads are not resent unless they
							// are marked dirty again.
							xvuCopy.SetDirty(false);
						}
					}
				} else {
					Log(2, "Unknown element " + childNode.GetLocalName());
				}
			}

			// Checked after the loop, so child order does not matter. A UserMessage without any of
			// the three sections is rejected.
			if (partyInfoNode == null) {
				string error = "Invalid eb message (Cannot find PartyInfo element).";
				Log(0, error);
				RecordError(1201);
				throw new PgpException(1201, error);
			}

			if (messageInfoNode == null) {
				string error = "Invalid eb message (Cannot find MessageInfo element).";
				Log(0, error);
				RecordError(1201);
				throw new PgpException(1201, error);
			}

			if (collaborationInfoNode == null) {
				string error = "Invalid eb message (Cannot find CollaborationInfo element).";
				Log(0, error);
				RecordError(1201);
				throw new PgpException(1201, error);
			}
		}

		/// <summary>
		/// Fills the Pull fields from an incoming PullRequest. mpc is always overwritten, even with
		/// an empty value, while the other fields change only when their element is present.
		/// </summary>
		private void ParsePullRequestElement(XmlStreamParser xmlDoc, XmlNode pullElement) {
			_mpc = WsSecurityUtil.GetAttributeValue(pullElement, "mpc");

			for (int k = 0; k < pullElement.CountChildren(); k++) {
				XmlNode child2Node = pullElement.ChildAt(k);

				if (child2Node.MatchesName("RefToMessageId")) {
					_PullRefToMessageId = child2Node.GetAnnotation();
				} else if (child2Node.MatchesName("ConversationId")) {
					_PullConversationId = child2Node.GetAnnotation();
				} else if (child2Node.MatchesName("AgreementRef")) {
					_PullAgreementRef = child2Node.GetAnnotation();
				} else if (child2Node.MatchesName("Service")) {
					_PullService = child2Node.GetAnnotation();
					_PullServiceType = WsSecurityUtil.GetAttributeValue(child2Node, "type");
				} else if (child2Node.MatchesName("Action")) {
					_PullAction = child2Node.GetAnnotation();
				}
			}
		}

		/// <summary>
		/// Builds a new pair for one incoming Receipt. With TransformReceipt, the value is the
		/// exclusive c14n of the XPath built from 1-based indexes; for example, packageNo 2 and
		/// receiptNo 1 select SignalMessage[2]/Receipt[1]. Otherwise it is the raw source range.
		/// ProcessSignalMessage sets the key afterwards.
		/// </summary>
		protected internal virtual KeyValue2 CreateExchange(XmlStreamParser doc, XmlNode parametersNode, int packageNo, int receiptNo) {
			_SignalMessage = new KeyValue2();

			if (GetTransformReceipt()) {
				string doc2 = WsSecurityUtil.CanonicalizeXmlDefault(_OAEP.GetRootSoapContent(),
					"/Envelope/Header/Messaging/SignalMessage[" + packageNo.ToString() + "]/Receipt[" + receiptNo.ToString() + "]", "http://www.w3.org/2001/10/xml-exc-c14n#", "");
				_SignalMessage.SetValue(doc2);
			} else {
				_SignalMessage.SetValue(doc.GetRange(parametersNode.line, parametersNode.column));
			}
			return _SignalMessage;
		}

		/// <summary>
		/// errorCode and severity are required and throw 1201 when absent. The other attributes and
		/// elements default to "". Severity text is turned into 0 or 1 by ParseSeverity.
		/// </summary>
		private ErrorDetail MakeErrorFromNode(XmlNode node) {
			ErrorDetail error = new ErrorDetail();
			error.SetProtocol(GetAttributeValue(node, "origin", false));
			error.SetCategory(GetAttributeValue(node, "category", false));
			error.SetErrorCode(GetAttributeValue(node, "errorCode", true));
			error.SetSeverity(ParseSeverity(GetAttributeValue(node, "severity", true)));
			error.SetReference(GetAttributeValue(node, "refToMessageInError", false));
			error.SetDescription(GetElementText(node, "Description", false));
			error.SetLocation(GetElementText(node, "ErrorDetail", false));
			error.SetShortDescription(GetAttributeValue(node, "shortDescription", false));
			return error;
		}

		/// <summary>
		/// Turns an internal error code into a queued ebMS error. Every entry gets severity 1
		/// (failure) and an empty detail, and refers to the current message id, except 1242, which
		/// refers to the pull message id. For example, 1214 gives EBMS:0302 InvalidReceipt in
		/// category Communication, and unlisted codes give EBMS:0004 Other in category Content.
		/// </summary>
		private void RecordError(int code) {
			string errorCode = "";
			string errorDetail = "";
			string shortDescription = "";

			string refToMessageId = "";

			string category = "Communication";

			int severity = 1;

			switch (code) {
				case 1225:
				case 1201:
				case 1226:
				case 1231:
				case 1232:
					errorCode = "EBMS:0009";
					shortDescription = "InvalidHeader";
					category = "Unpackaging";
					refToMessageId = GetFollowRedirects();
					break;
				case 1242:
					errorCode = "EBMS:0101";
					shortDescription = "FailedAuthentication";
					category = "Processing";
					refToMessageId = GetPullMessageId();
					break;
				case 1230:
				case 1227:
				case 1229:
					errorCode = "EBMS:0101";
					shortDescription = "FailedAuthentication";
					category = "Processing";
					refToMessageId = GetFollowRedirects();
					break;
				case 1238:
				case 1236:
					errorCode = "EBMS:0102";
					shortDescription = "FailedDecryption";
					category = "Processing";
					refToMessageId = GetFollowRedirects();
					break;
				case 1220:
					errorCode = "EBMS:0303";
					shortDescription = "DecompressionFailure";
					category = "Communication";
					refToMessageId = GetFollowRedirects();
					break;
				case 1239:
				case 1240:
					errorCode = "EBMS:0103";
					shortDescription = "PolicyNoncompliance";
					category = "Processing";
					refToMessageId = GetFollowRedirects();
					break;
				case 1214:
					errorCode = "EBMS:0302";
					shortDescription = "InvalidReceipt";
					category = "Communication";
					refToMessageId = GetFollowRedirects();
					break;
				case 1204:
					errorCode = "EBMS:0011";
					shortDescription = "ExternalPayloadError";
					category = "Content";
					refToMessageId = GetFollowRedirects();
					break;
				default:
					errorCode = "EBMS:0004";
					shortDescription = "Other";
					category = "Content";
					refToMessageId = GetFollowRedirects();
					break;
			}

			ErrorDetail xvoCopy = new ErrorDetail(errorCode, severity, errorDetail, shortDescription);
			xvoCopy.SetReference(refToMessageId);
			xvoCopy.SetCategory(category);

			_errors.Add(xvoCopy);
		}

		/// <summary>
		/// errorCode and severity are always written, while the optional attributes and child
		/// elements appear only when they are not empty. The error is then disabled, so
		/// RemoveSentErrors drops it after this message.
		/// </summary>
		private void AddError(XmlStreamWriter xmlDoc, ErrorDetail error) {
			xmlDoc.WriteStartElement(_EBPrefix + ":Error", EbmsNamespace);
			xmlDoc.WriteAttributeString("errorCode", "", error.GetErrorCode());
			xmlDoc.WriteAttributeString("severity", "", FormatSeverity(error.GetSeverity()));

			if (!StringHelper.IsEmpty(error.GetProtocol())) {
				xmlDoc.WriteAttributeString("origin", "", error.GetProtocol());
			}

			if (!StringHelper.IsEmpty(error.GetCategory())) {
				xmlDoc.WriteAttributeString("category", "", error.GetCategory());
			}

			if (!StringHelper.IsEmpty(error.GetReference())) {
				xmlDoc.WriteAttributeString("refToMessageInError", "", error.GetReference());
			}

			if (!StringHelper.IsEmpty(error.GetShortDescription())) {
				xmlDoc.WriteAttributeString("shortDescription", "", error.GetShortDescription());
			}

			if (!StringHelper.IsEmpty(error.GetDescription())) {
				xmlDoc.WriteElementString(_EBPrefix + ":Description", EbmsNamespace, error.GetDescription());
			}

			if (!StringHelper.IsEmpty(error.GetLocation())) {
				xmlDoc.WriteElementString(_EBPrefix + ":ErrorDetail", EbmsNamespace, error.GetLocation());
			}

			error.SetEnabled(false);
			xmlDoc.GetAbsoluteTimeout();
		}

		/// <summary>
		/// Writes MessageInfo (Timestamp, MessageId, optional RefToMessageId) and then either every
		/// queued error or the prepared signal XML, which is handed to the writer through
		/// ParseIntLenient.
		/// </summary>
		private void CreateSignalMessage(XmlStreamWriter xmlDoc, string signalContent, string signalMessageId, string timestamp, string reftoMessageId, bool addErrors) {
			if (StringHelper.IsEmpty(signalContent) && _errors.GetCount() == 0) {
				// do not add signal message element if we don't have errors or signal content
				return;
			}

			xmlDoc.WriteStartElement(_EBPrefix + ":SignalMessage", EbmsNamespace);
			xmlDoc.WriteStartElement(_EBPrefix + ":MessageInfo", EbmsNamespace);

			xmlDoc.WriteElementString(_EBPrefix + ":Timestamp", EbmsNamespace, timestamp);
			xmlDoc.WriteElementString(_EBPrefix + ":MessageId", EbmsNamespace, signalMessageId);

			if (!StringHelper.IsEmpty(reftoMessageId)) {
				xmlDoc.WriteElementString(_EBPrefix + ":RefToMessageId", EbmsNamespace, reftoMessageId);
			}

			xmlDoc.GetAbsoluteTimeout(); // close MessageInfo

			if (addErrors) {
				for (int i = 0; i < _errors.GetCount(); i++) {
					AddError(xmlDoc, (ErrorDetail) _errors.Get(i));
				}
			} else {
				xmlDoc.ParseIntLenient(signalContent);
			}

			xmlDoc.GetAbsoluteTimeout(); // close SignalMessage
		}

		/// <summary>
		/// Writes the UserMessage header in a first pass over the attachments and builds their MIME
		/// parts in a second pass. With no attachments it writes nothing. It requires both parties
		/// with a Role, a Service and an Action, and throws 1210 when one is missing.
		/// </summary>
		private void BuildUserMessage(XmlStreamWriter xmlDoc, SoapSecurityMessage oai2, string id) {
			Log(1, "Started building user message.");
			if (_Attachments == null || _Attachments.GetCount() <= 0) {
				// No data to send
				return;
			}

			if (_FromPartyId == null || _FromPartyId.GetCount() == 0 || StringHelper.IsEmpty(_FromPartyId.GetNamespaceUri())) {
				throw new PgpException(1210, "Id and Role of AS4From are required.");
			}

			if (_ToPartyId == null || _ToPartyId.GetCount() == 0 || StringHelper.IsEmpty(_ToPartyId.GetNamespaceUri())) {
				throw new PgpException(1210, "Id and Role of AS4To are required.");
			}

			if (StringHelper.IsEmpty(_Service)) {
				throw new PgpException(1210, "Service is required.");
			}

			if (StringHelper.IsEmpty(_Action)) {
				throw new PgpException(1210, "ServiceAction is required.");
			}

			xmlDoc.WriteStartElement(_EBPrefix + ":UserMessage", EbmsNamespace);

			if (!StringHelper.IsEmpty(_mpc)) {
				xmlDoc.WriteAttributeString("mpc", "", _mpc);
			}

			// Without an id set through SetMessageId, a new id is generated, so an id left from
			// parsing an incoming message is not reused.
			if (StringHelper.IsEmpty(_messageId) || !_messageIdSet) {
				string anId = NewMessageId();
				UpdateMessageId(anId);
			}

			Log(2, "Building UserMessage at id: " + _messageId);
			Log(2, "Building MessageInfo element.");

			xmlDoc.WriteStartElement(_EBPrefix + ":MessageInfo", EbmsNamespace);
			xmlDoc.WriteElementString(_EBPrefix + ":Timestamp", EbmsNamespace, GetTimestamp());
			xmlDoc.WriteElementString(_EBPrefix + ":MessageId", EbmsNamespace, _messageId);

			// PROF_4C1 never writes RefToMessageId, even when an id is passed in.
			if (_Profile != PROF_4C1 && !StringHelper.IsEmpty(id)) {
				xmlDoc.WriteElementString(_EBPrefix + ":RefToMessageId", EbmsNamespace, id);
			}

			Log(2, "Building UserMessage with RefToMessageId: " + id);

			xmlDoc.GetAbsoluteTimeout();

			Log(2, "Building PartyInfo element.");

			xmlDoc.WriteStartElement(_EBPrefix + ":PartyInfo", EbmsNamespace);
			xmlDoc.WriteStartElement(_EBPrefix + ":From", EbmsNamespace);

			for (int i = 0; i < _FromPartyId.GetCount(); i++) {
				xmlDoc.WriteStartElement(_EBPrefix + ":PartyId", EbmsNamespace);

				if (!StringHelper.IsEmpty(_FromPartyId.GetValueAt(i))) {
					xmlDoc.WriteAttributeString("type", "", _FromPartyId.GetValueAt(i));
				}

				xmlDoc.WriteString(_FromPartyId.GetKeyAt(i));
				xmlDoc.GetAbsoluteTimeout();
			}

			xmlDoc.WriteElementString(_EBPrefix + ":Role", EbmsNamespace, _FromPartyId.GetNamespaceUri());
			xmlDoc.GetAbsoluteTimeout();

			xmlDoc.WriteStartElement(_EBPrefix + ":To", EbmsNamespace);

			for (int i = 0; i < _ToPartyId.GetCount(); i++) {
				xmlDoc.WriteStartElement(_EBPrefix + ":PartyId", EbmsNamespace);

				if (!StringHelper.IsEmpty(_ToPartyId.GetValueAt(i))) {
					xmlDoc.WriteAttributeString("type", "", _ToPartyId.GetValueAt(i));
				}
				xmlDoc.WriteString(_ToPartyId.GetKeyAt(i));
				xmlDoc.GetAbsoluteTimeout();
			}

			xmlDoc.WriteElementString(_EBPrefix + ":Role", EbmsNamespace, _ToPartyId.GetNamespaceUri());
			xmlDoc.GetAbsoluteTimeout();
			xmlDoc.GetAbsoluteTimeout(); // close PartyInfo
			UpdateLogFileForParty();

			Log(2, "Building CollaborationInfo element.");

			xmlDoc.WriteStartElement(_EBPrefix + ":CollaborationInfo", EbmsNamespace);

			if (!StringHelper.IsEmpty(_AgreementRef)) {
				xmlDoc.WriteStartElement(_EBPrefix + ":AgreementRef", EbmsNamespace);

				if (!StringHelper.IsEmpty(_AgreementRefType)) {
					xmlDoc.WriteAttributeString("type", "", _AgreementRefType);
				}

				if (!StringHelper.IsEmpty(_AgreementRefPMode)) {
					xmlDoc.WriteAttributeString("pmode", "", _AgreementRefPMode);
				}

				xmlDoc.WriteString(_AgreementRef);
				xmlDoc.GetAbsoluteTimeout(); // close AgreementRef
			}

			xmlDoc.WriteStartElement(_EBPrefix + ":Service", EbmsNamespace);

			if (!StringHelper.IsEmpty(_ServiceType)) {
				xmlDoc.WriteAttributeString("type", "", _ServiceType);
			}

			xmlDoc.WriteString(_Service);
			xmlDoc.GetAbsoluteTimeout(); // close Service

			xmlDoc.WriteElementString(_EBPrefix + ":Action", EbmsNamespace, _Action);

			// PROF_4C1 writes an empty ConversationId. Otherwise the configured value is used, or
			// the message id when none is set; for example, with no ConversationId and id "m1@x",
			// "m1@x" is written.
			if (_Profile == PROF_4C1) {
				xmlDoc.WriteElementString(_EBPrefix + ":ConversationId", EbmsNamespace, "");
			} else {
				xmlDoc.WriteElementString(_EBPrefix + ":ConversationId", EbmsNamespace, StringHelper.IsEmpty(_ConversationId) ? _messageId : _ConversationId);
			}

			xmlDoc.GetAbsoluteTimeout(); // close CollaborationInfo

			// Add optional MessageProperties element
			if (_Properties != null && _Properties.GetCount() > 0) {
				Log(2, "Building MessageProperties element.");

				xmlDoc.WriteStartElement(_EBPrefix + ":MessageProperties", EbmsNamespace);
				for (int i = 0; i < _Properties.GetCount(); i++) {
					NamedProperty xvv = (NamedProperty) _Properties.Get(i);

					xmlDoc.WriteStartElement(_EBPrefix + ":Property", EbmsNamespace);
					xmlDoc.WriteAttributeString("name", "", xvv.GetName());
					if (!StringHelper.IsEmpty(xvv.GetPrefix())) {
						xmlDoc.WriteAttributeString("type", "", xvv.GetPrefix());
					}

					xmlDoc.WriteString(xvv.GetValue());
					xmlDoc.GetAbsoluteTimeout();
				}
				xmlDoc.GetAbsoluteTimeout();
			}

			Log(2, "Building PayloadInfo element.");

			xmlDoc.WriteStartElement(_EBPrefix + ":PayloadInfo", EbmsNamespace);

			// add PartInfo elements
			EdiMessage optionalEdiDataPayload = null;
			// Without attached XML files and outside PROF_4C1, the first dirty text or XML
			// attachment with no content id goes into the SOAP body, with an empty id and no href.
			// Every other attachment without an id gets a generated "<unique>@<IdRight>" content
			// id.
			bool sendMultiMimeWithManifest = _attachXmlFiles || _Profile == PROF_4C1;

			for (int i = 0; i < _Attachments.GetCount(); i++) {
				EdiMessage xvu = (EdiMessage) _Attachments.Get(i);

				if (xvu.IsDirty()) {
					// The first XML payload without href goes into the SOAP body.
					if (StringHelper.IsEmpty(xvu.GetContentId())) {
						if (!sendMultiMimeWithManifest && optionalEdiDataPayload == null && MimePart.IsTextOrXml(xvu.GetContentType())) {
							xvu.SetContentId("");
							optionalEdiDataPayload = xvu;
						} else {
							xvu.SetContentId(HandleUri());
						}
					}

					xmlDoc.WriteStartElement(_EBPrefix + ":PartInfo", EbmsNamespace);

					if (!StringHelper.IsEmpty(xvu.GetContentId())) {
						xmlDoc.WriteAttributeString("href", "", "cid:" + xvu.GetContentId());
					}

					xmlDoc.WriteStartElement(_EBPrefix + ":PartProperties", EbmsNamespace);

					ObjectList xvvFLE = new ObjectList();

					// With gzip selected, text and XML payloads are compressed only when
					// CompressXmlPayloads is on. A compressed payload is marked prepared and
					// labelled application/gzip for the second pass.
					if (GetRequestUrl() == COT_GZIP_DATA) {
						if (!MimePart.IsTextOrXml(xvu.GetContentType()) || _compressXmlPayloads) {
							xvvFLE.Add(new NamedProperty("CompressionType", "application/gzip"));
							xvu.SetPrepared(true);
							xvu.SetLabel("application/gzip");
						}
					}

					if (!StringHelper.IsEmpty(xvu.GetContentType())) {
						xvvFLE.Add(new NamedProperty("MimeType", xvu.GetContentType()));
					}

					// Properties are written in a fixed order: CompressionType, MimeType, then the
					// attachment's own part properties, and last the file-name property, which is
					// written even when the file name is empty.
					if (xvu.GetPartCount() > 0) {
						xvvFLE.AddAll((ICollection) xvu.GetParts());
					}

					for (int j = 0; j < xvvFLE.GetCount(); j++) {
						NamedProperty xvv = (NamedProperty) xvvFLE.Get(j);
						xmlDoc.WriteStartElement(_EBPrefix + ":Property", EbmsNamespace);
						xmlDoc.WriteAttributeString("name", "", xvv.GetName());
						xmlDoc.WriteString(xvv.GetValue());
						xmlDoc.GetAbsoluteTimeout();
					}

					if (!StringHelper.IsEmpty(_filenameProperty)) {
						xmlDoc.WriteStartElement(_EBPrefix + ":Property", EbmsNamespace);
						xmlDoc.WriteAttributeString("name", "", _filenameProperty);
						xmlDoc.WriteString(xvu.GetFileName());
						xmlDoc.GetAbsoluteTimeout();
					}

					// Closes PartProperties and then PartInfo.
					xmlDoc.GetAbsoluteTimeout();
					xmlDoc.GetAbsoluteTimeout();
				}
			}
			// end PayloadInfo
			xmlDoc.GetAbsoluteTimeout();

			// end UserMessage
			xmlDoc.GetAbsoluteTimeout();

			Log(2, "UserMessage XML is ready. Starting to build SOAP message");

			// Add payloads
			for (int i = 0; i < _Attachments.GetCount(); i++) {
				EdiMessage xvu = (EdiMessage) _Attachments.Get(i);

				if (xvu.IsDirty()) {
					MimePart oai2Payload = null;
					ByteStream2 fin = null;
					bool finOwned = false;

					// A payload with a content name is read from that path. A prepared
					// (compressed) one opens the file as a stream owned here, and a missing file
					// throws 1221. Otherwise the payload comes from the attachment's stream or
					// from its bytes, and a failure to set the bytes throws 1224.
					if (!StringHelper.IsEmpty(xvu.GetContentName())) {
						if (xvu.IsPrepared()) {
							oai2Payload = new MimePart();
							oai2Payload.SetSource(_tempPath);
							oai2Payload.SetEncodingMode(UpdateDelayClock());

							finOwned = true;
							try {
								fin = new FileInputStream(xvu.GetContentName());
							} catch (FileNotFoundException) {
								Log(0, "Error opening file to compress.");
								throw new PgpException(1221, "Input file not found: " + xvu.GetContentName());
							}
						} else {
							oai2Payload = new MimePart(xvu.GetContentName());
							oai2Payload.SetSource(_tempPath);
							oai2Payload.SetEncodingMode(UpdateDelayClock());
							string href = xvu.GetContentId();
							if (StringHelper.IsEmpty(href)) {
								href = WsSecurityUtil.CreateUniqueId();
							}
							oai2Payload.SetMimeType(href);
						}
					} else {
						oai2Payload = new MimePart();
						oai2Payload.SetSource(_tempPath);
						oai2Payload.SetEncodingMode(UpdateDelayClock());

						fin = xvu.GetContentStream();

						if (fin != null) {
							oai2Payload.SetInputStream(fin);
						} else {
							try {
								oai2Payload.SetContentBytes(xvu.GetData());
							} catch (PgpException) {
								throw new PgpException(1224, "Error setting content for data at index " + i.ToString() + " .");
							}
						}
					}

					oai2Payload.SetRetained(_closeStreamAfterProcessing);
					oai2Payload.SetMimeType(xvu.GetContentId());
					oai2Payload.SetContentType(xvu.GetContentType());
					oai2Payload.SetSigned(_encryptionCerts.GetCount() > 0);

					// The body payload is written out to bytes and set as the SOAP body instead of
					// being added as a MIME part. Its stream is closed when it was opened here or
					// when CloseStreamAfterProcessing is set.
					if (xvu == optionalEdiDataPayload) {
						ByteBuffer2 byteArrayOutputStream = new ByteBuffer2();
						oai2Payload.WriteContentTo(byteArrayOutputStream);
						oai2.SetBodyBytes(byteArrayOutputStream.ToByteArray());

						if ((finOwned || _closeStreamAfterProcessing) && fin != null) {
							try {
								fin.ou();
							} catch (IOException) {
								Log(0, "Error closing file stream.");
							}
						}
					} else {
						oai2Payload.SetQuoteNames(IsLegacyPlatformSecurity());
						oai2Payload.SetContentName(xvu.GetFileName());
						oai2Payload.SetFileName(xvu.GetFileName());

						// Compression reads the source (an opened file or the data bytes) in
						// 4096-byte chunks into a gzip writer on a temporary channel stream. That
						// stream is then rewound and installed as the part's content, and the
						// content type becomes the label application/gzip. An IOException throws
						// 1222.
						if (xvu.IsPrepared()) {
							ChannelStreams fiv = new ChannelStreams(_tempPath, "");

							if (fin == null) {
								fin = new ByteArrayDataSource(xvu.GetData());
							}

							GZipOutputStream fos = new GZipOutputStream(fiv.CreateWriteStream());

							try {
								byte[] buffer2 = new byte[4096];

								while (true) {
									int read = fin.qk(buffer2);
									if (read <= 0) {
										fos.Close();
										break;
									}
									fos.Write(buffer2, 0, read);
								}
							} catch (IOException) {
								Log(0, "Error compressing file.");
								throw new PgpException(1222, "Error compressing file.");
							} finally {
								if (finOwned && fin != null) {
									try {
										fin.ou();
									} catch (IOException) {
										Log(0, "Error closing file stream.");
									}
								}
							}

							fiv.Rewind();
							// With CloseStreamAfterProcessing the part's input is closed;
							// otherwise the input stream is only detached, so the caller's stream
							// stays open.
							if (_closeStreamAfterProcessing) {
								oai2Payload.CloseInput();
							} else {
								oai2Payload.SetInputStream(null);
							}

							oai2Payload.SetCurrentStream(fiv);
							oai2Payload.SetContentType(xvu.GetLabel());
						}

						// Only non-body payloads are added to the outgoing message's MIME part
						// list.
						oai2.GetMimePartsAlias().Add(oai2Payload);
					}
				}
			}
			Log(1, "Finished building user message.");
		}

		/// <summary>
		/// Builds the receipt XML, keyed by the acknowledged id. A signed original gets
		/// NonRepudiationInformation with every Reference from its SignedInfo, and any other
		/// original gets a copy of its UserMessage. Both use canonical or raw form according to
		/// TransformReceipt, and a message with neither a signature reference nor a UserMessage
		/// throws 1205.
		/// </summary>
		private void CreateReceiptRequest(string id, string originalMessage, string securityPath) {
			_Receipt = new KeyValue2();
			_Receipt.SetKey(id);

			XmlStreamWriter msg = new XmlStreamWriter(this, SyncLock);

			msg.SetNewLine("");
			msg.SetRecordFile("");
			msg.WriteStartElement(_EBPrefix + ":Receipt", EbmsNamespace);

			XmlStreamParser messageDoc = new XmlStreamParser(this, SyncLock);
			messageDoc.SetBuildDom(true);
			messageDoc.WriteText(originalMessage);

			// When no security path is supplied, the standard header location is used if the
			// message has one.
			if (StringHelper.IsEmpty(securityPath) && messageDoc.HasNode("/Envelope/Header/Security")) {
				securityPath = "/Envelope/Header/Security";
			}

			string sigRefXPath = securityPath + "/Signature/SignedInfo/Reference";

			if (!StringHelper.IsEmpty(securityPath) && messageDoc.HasNode(sigRefXPath)) {
				XmlNode sigRef = messageDoc.ResolvePath(sigRefXPath);

				msg.WriteStartElement(EbbpPrefix + ":NonRepudiationInformation", EbbpSignalsNamespace);

				XmlNode children = sigRef.GetParent();

				// The counter moves only on Reference siblings, so the 1-based XPath index
				// matches. With children CanonicalizationMethod, SignatureMethod, Reference,
				// Reference, the two references get [1] and [2].
				int i = 0;

				for (int j = 0; j < children.CountChildren(); j++) {
					sigRef = children.ChildAt(j);

					if (sigRef.MatchesName("Reference")) {
						i++;
						msg.WriteStartElement(EbbpPrefix + ":MessagePartNRInformation", EbbpSignalsNamespace);

						if (GetTransformReceipt()) {
							msg.ParseIntLenient(WsSecurityUtil.CanonicalizeXml(originalMessage, sigRefXPath + "[" + i.ToString() + "]",
								"http://www.w3.org/2001/10/xml-exc-c14n#", "", true, false));
						} else {
							msg.ParseIntLenient(messageDoc.GetRange(sigRef.line, sigRef.column));
						}

						msg.GetAbsoluteTimeout();
					}
				}

				msg.GetAbsoluteTimeout(); // close NonRepudiationInformation
			} else {
				XmlNode node = messageDoc.ResolvePath("/Envelope/Header/Messaging/UserMessage");

				if (node == null) {
					Log(0, "Unknown orginal message.");
					throw new PgpException(1205, "Unknown original message.");
				}

				if (GetTransformReceipt()) {
					msg.ParseIntLenient(WsSecurityUtil.CanonicalizeXmlDefault(originalMessage, node.GetFullPath(), "http://www.w3.org/2001/10/xml-exc-c14n#", ""));
				} else {
					msg.ParseIntLenient(messageDoc.GetRange(node.line, node.column));
				}
			}

			msg.IsReady(); // close receipt
			_Receipt.SetValue(StringHelper.DecodeUtf8(msg.StartTimeoutClock()));
		}

		// Returns 1 if the id file exists, 0 if it was created, 2 otherwise.
		private int Exists(bool createFile, string prefix, string soapMsg) {
			try {
				// A trailing separator is removed before one is appended, so "logs/" and "logs"
				// both produce the same "logs" + separator + name path.
				string s_path = GetLogDirectory().Trim();

				if (s_path.EndsWith("\\", StringComparison.Ordinal) || s_path.EndsWith("/", StringComparison.Ordinal)) {
					s_path = StringHelper.Substring(s_path, 0, s_path.Length - 1);
				}

				TextBuffer2 fileStreamFactory = new TextBuffer2();
				fileStreamFactory.AppendText(s_path + FilePath.SeparatorString);

				// WriteTransactionField appends the file name for the given prefix. For a name it
				// does not handle, it returns false and Exists returns 2.
				if (WriteTransactionField(fileStreamFactory, prefix)) {
					FilePath dirPath = new FilePath(fileStreamFactory.ToText());

					if (dirPath.Exists()) {
						return 1;
					}

					// A new marker file is made only when createFile is set and CreateNewFile
					// succeeds. If writing it fails, the file is deleted and 2 is returned.
					if (createFile && dirPath.CreateNewFile()) {
						ByteStream2 fos = null;

						try {
							// The file is only created when SOAP content exists. With empty
							// content, CreateFileIfAbsent() alone decides and nothing is written.
							if (soapMsg != null && soapMsg.Length > 0) {
								fos = new FileOutputStream(dirPath);

								fos.kG(StringHelper.ToByteArray(dirPath.GetName()));
								fos.hA();

								fos.ou();
								fos = null;
							}
						} catch (Exception) {
							if (fos != null) {
								fos.ou();
							}

							dirPath.Delete();
							return 2;
						}

						return 0;
					}
				}
			} catch (Exception e) {
				// Any exception, including a missing log directory, is logged at debug level and
				// gives the result 2.
				Log(2, PgpException.GetMessage(e));
			}
			return 2;
		}

		/// <summary>
		/// Content ids share the message-id format "&lt;unique&gt;@&lt;IdRight&gt;".
		/// </summary>
		private string HandleUri() {
			// return a Content ID used to reference the payload.
			return WsSecurityUtil.CreateUniqueId() + "@" + GetIdRight();
		}

		private string NewMessageId() {
			return WsSecurityUtil.CreateUniqueId() + "@" + GetIdRight();
		}

		private string GetTimestamp() {
			return WsSecurityUtil.CurrentTimestamp();
		}

		/// <summary>
		/// Stores a new id and renames the log files when the directory or file pattern contains
		/// %messageid%, ignoring case, unless the id was set explicitly. A repeated id returns
		/// early without any change.
		/// </summary>
		private void UpdateMessageId(string value) {
			if (value.Equals(_messageId) || JLogger == null) {
				return;
			}

			_messageId = value;

			if (!JLogger.GetDirectoryPattern().ToLower(CultureInfo.InvariantCulture).Contains("%messageid%") &&
				!GetLogFile().ToLower(CultureInfo.InvariantCulture).Contains("%messageid%")) {
				return;
			}

			if (_messageIdSet) {
				return;
			}

			RenameLogFiles();
		}

		/// <summary>
		/// Recreates the log file under the current patterns. If the path changed, every file in
		/// the old directory is moved to the new base name, keeping the suffix from its first '.';
		/// for example "tmp1.in.xml" keeps ".in.xml". An existing target is deleted first, and the
		/// old directory is deleted when the directory itself changed.
		/// </summary>
		private void RenameLogFiles() {
			string logDir = GetLogDirectory();
			string logPath = GetLogPath();

			JLogger.Reset();
			JLogger.CreateLogFile();

			if (!logPath.Equals(GetLogPath())) {
				FilePath doc = new FilePath(GetLogPath());
				string receipt = doc.GetName();
				FilePath log = new FilePath(logDir);
				FilePath[] dir = log.ListFilePaths();

				for (int i = 0; i < dir.Length; i++) {
					string filename = dir[i].GetName();
					string suffix = StringHelper.Substring(filename, filename.IndexOf('.'));
					FilePath snap = new FilePath(GetLogDirectory(), receipt + suffix);

					if (!snap.GetName().Equals(filename)) {
						if (snap.Exists()) {
							snap.Delete();
						}

						DictionaryHelper.MoveFile(dir[i], snap);
					}
				}

				if (!GetLogDirectory().Equals(logDir)) {
					log.Delete();
				}
			}
		}

		/// <summary>
		/// Log files are renamed only when the directory or file pattern contains %as4from%,
		/// ignoring case.
		/// </summary>
		private void UpdateLogFileForParty() {
			if (!JLogger.GetDirectoryPattern().ToLower(CultureInfo.InvariantCulture).Contains("%as4from%") &&
				!GetLogFile().ToLower(CultureInfo.InvariantCulture).Contains("%as4from%")) {
				return;
			}

			RenameLogFiles();
		}

		/// <summary>
		/// Reads one SignalMessage. Errors are queued and disabled, a PullRequest fills the Pull
		/// fields, and each Receipt becomes a signal pair. The ids are stored by priority: error
		/// first, then pull, then receipt, and only a receipt gets RefToMessageId as its key.
		/// </summary>
		private void ProcessSignalMessage(XmlStreamParser xmlDoc, XmlNode packageNode, int n) {
			if (packageNode == null) {
				return;
			}

			Log(2, "Found SignalMessage element.");

			string messageId = "";
			string timestamp = "";
			string refMessageId = "";
			bool isError = false;
			bool isPull = false;
			int countReceipts = 0;
			KeyValue2 receipt = null;

			for (int i = 0; i < packageNode.CountChildren(); i++) {
				XmlNode childNode = packageNode.ChildAt(i);
				if (childNode.MatchesName("MessageInfo")) {
					Log(2, "Found MessageInfo element.");
					messageId = GetElementText(childNode, "MessageId", true);
					timestamp = GetElementText(childNode, "Timestamp", true);
					refMessageId = GetElementText(childNode, "RefToMessageId", false);
					Log(2, "\tMessageId: " + messageId + ", Timestamp: " + timestamp);
					if (!StringHelper.IsEmpty(refMessageId)) {
						Log(2, "\tRefToMessageId: " + refMessageId);
					}
				} else if (childNode.MatchesName("Error")) {
					_ReceivedMessageType |= 8;
					isError = true;

					Log(2, "Found Error element.");

					ErrorDetail error = MakeErrorFromNode(childNode);
					// The default reference is the RefToMessageId read so far, so it applies only
					// when MessageInfo comes before the Error. An explicit refToMessageInError
					// attribute overrides it.
					error.SetReference(refMessageId);

					string id_ = GetAttributeValue(childNode, "refToMessageInError", false);

					if (!StringHelper.IsEmpty(id_)) {
						error.SetReference(id_);
					}

					_errors.Add(error);

					error.SetEnabled(false);
					Log(2, "\t@errorCode: " + error.GetErrorCode() + ", @severity: " + FormatSeverity(error.GetSeverity()) + ", Description: " + error.GetDescription());
				} else if (childNode.MatchesName("PullRequest")) {
					_ReceivedMessageType |= 1;
					isPull = true;
					ParsePullRequestElement(xmlDoc, childNode);
				} else if (childNode.MatchesName("Receipt")) {
					countReceipts += 1;

					_ReceivedMessageType |= 4;
					receipt = CreateExchange(xmlDoc, childNode, n, countReceipts);
				} else {
					Log(2, "Unknown element " + childNode.GetLocalName());
				}
			}

			if (isError) {
				_errorMessageId = messageId;
				_errorTimestamp = timestamp;
				return;
			}

			if (isPull) {
				_pullMessageId = messageId;
				_pullTimestamp = timestamp;
				return;
			}

			_receiptMessageId = messageId;
			_receiptTimestamp = timestamp;

			if (receipt != null) {
				receipt.SetKey(refMessageId);
			}
		}

		/// <summary>
		/// Clears only the UserMessage fields and the header list. Signal fields are handled by
		/// ClearState.
		/// </summary>
		private void ClearPayloadFields() {
			_messageId = "";
			_receivedMessageId = "";
			_timestamp = "";
			_refToMessageId = "";
			_FromPartyId.ClearAll();
			_ToPartyId.ClearAll();
			_AgreementRef = "";
			_AgreementRefType = "";
			_AgreementRefPMode = "";
			_Service = "";
			_ServiceType = "";
			_Action = "";
			_ConversationId = "";
			_Properties.Clear();
			_Attachments.Clear();
			_headers.Clear();
		}

		/// <summary>
		/// Creates the directory when it is missing and overwrites any existing file of the same
		/// name. Failures throw 1215.
		/// </summary>
		private void WriteAsyncReceiptInfo(string fileName, string content) {
			if (StringHelper.IsEmpty(_asyncReceiptInfoDir)) {
				return;
			}

			FilePath directory = new FilePath(_asyncReceiptInfoDir);
			if (!directory.IsDirectory()) {
				directory.CreateDirectories();
			}

			FilePath file = new FilePath(directory.GetAbsolutePath(), fileName);
			FileOutputStream output = null;

			try {
				output = new FileOutputStream(file, false);
				output.kG(StringHelper.ToByteArray(content));
				output.hA();
				output.ou();
			} catch (FileNotFoundException) {
				Log(0, "Error saving data to AsyncReceiptInfoDir (File not found).");
				throw new PgpException(1215, "Error saving data to AsyncReceiptInfoDir (File not found).");
			} catch (IOException) {
				Log(0, "Error saving data to AsyncReceiptInfoDir.");
				throw new PgpException(1215, "Error saving data to AsyncReceiptInfoDir.");
			} finally {
				if (output != null) {
					try {
						output.ou();
					} catch (IOException) { }
				}
			}
		}

		/// <summary>
		/// A missing directory or file returns "", which VerifyReceipt turns into error 1214.
		/// Content is read in 4096-byte chunks and stops on a read of 0 or less. Read failures
		/// throw 1216.
		/// </summary>
		private string ReadAsyncReceiptFile(string fileName) {
			if (StringHelper.IsEmpty(_asyncReceiptInfoDir)) {
				return "";
			}

			FilePath directory = new FilePath(_asyncReceiptInfoDir);
			if (!directory.IsDirectory()) {
				return "";
			}

			FilePath file = new FilePath(directory.GetAbsolutePath(), fileName);
			if (!file.IsFile()) {
				return "";
			}

			FileInputStream input = null;

			try {
				input = new FileInputStream(file);
				byte[] buffer = new byte[4096];
				TextBuffer content = new TextBuffer();

				while (input.op() > 0) {
					int read = input.qk(buffer);
					if (read <= 0) {
						break;
					}
					content.Append(buffer, read);
				}

				return content.GetText();
			} catch (FileNotFoundException) {
				Log(0, "Error reading data from AsyncReceiptInfoDir (File not found).");
				throw new PgpException(1216, "Error reading data from AsyncReceiptInfoDir (File not found).");
			} catch (IOException) {
				Log(0, "Error reading data from AsyncReceiptInfoDir.");
				throw new PgpException(1216, "Error reading data from AsyncReceiptInfoDir.");
			} finally {
				if (input != null) {
					try {
						input.ou();
					} catch (IOException) { }
				}
			}
		}

		private string ReadAsyncReceiptInfo(string messageId) {
			return ReadAsyncReceiptFile(messageId + ".msg");
		}

		/// <summary>
		/// A missing directory or file is not an error, and the call does nothing.
		/// </summary>
		private void RemoveAsyncReceiptInfo(string messageId) {
			string fileName = messageId + ".msg";

			if (StringHelper.IsEmpty(_asyncReceiptInfoDir)) {
				return;
			}

			FilePath directory = new FilePath(_asyncReceiptInfoDir);
			if (!directory.IsDirectory()) {
				return;
			}

			FilePath file = new FilePath(directory.GetAbsolutePath(), fileName);
			if (!file.IsFile()) {
				return;
			}

			file.Delete();
		}

		/// <summary>
		/// Walks backwards, so RemoveAt does not shift entries that have not been visited yet.
		/// </summary>
		protected internal void RemoveSentErrors() {
			for (int i = _errors.GetCount() - 1; i >= 0; i--) {
				if (!((ErrorDetail) _errors.Get(i)).IsEnabled()) {
					_errors.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Stores an outgoing message only when an async directory is set and the message has a
		/// UserMessage, naming the file after its MessageId.
		/// </summary>
		protected internal void SaveAsyncReceiptInfo(string message) {
			if (!StringHelper.IsEmpty(ResetRequestKind())) {
				XmlStreamParser doc = new XmlStreamParser(null, new object());
				doc.SetBuildDom(true);
				doc.WriteText(message);
				string key = "/Envelope/Header/Messaging/UserMessage";
				if (doc.HasNode(key)) {
					string s = WsSecurityUtil.FindSingleNodeText(doc.ResolvePath(key), "MessageId", EbmsNamespace);
					WriteAsyncReceiptInfo(s + ".msg", message);
				}
			}
		}

		/// <summary>
		/// A message passes when its level is at most the configured one. With LogLevel 1, ERROR
		/// and INFO pass and DEBUG is dropped, and level 0 passes only errors. A passing message
		/// goes to the .log file when the "log" target is enabled, and always goes to
		/// WriteTokenPair.
		/// </summary>
		protected internal void Log(int logLevel, string message) {
			if (logLevel <= GetLogLevel2()) {
				if (JLogger != null && _OAEP.IsDebugTargetEnabled("log")) {
					JLogger.WriteText(".log", "[" + GetLogLevelName(logLevel) + "]" + message + "\r\n");
				}
				WriteTokenPair(GetLogLevelName(logLevel), "[" + _componentVersion + "]" + message);
			}
		}

		/// <summary>
		/// A missing optional element gives "", and a missing required one throws 1201 from
		/// FindElement.
		/// </summary>
		protected internal string GetElementText(XmlNode node, string name, bool required) {
			XmlNode child = FindElement(node, name, required);
			if (child == null) {
				return "";
			}

			return child.GetAnnotation();
		}

		/// <summary>
		/// Error 1201 maps to EBMS:0009 InvalidHeader when RecordError records it.
		/// </summary>
		protected internal XmlNode FindElement(XmlNode node, string name, bool required) {
			XmlNode child = node.FindChild(name);

			if (child == null && required) {
				throw new PgpException(1201, "The " + name + " element is REQUIRED.");
			}

			return child;
		}

		/// <summary>
		/// Uses the first attribute whose name matches. A missing optional attribute gives "", and
		/// a missing required one throws 1201.
		/// </summary>
		protected internal string GetAttributeValue(XmlNode node, string name, bool required) {
			XmlAttribute foundAttribute = null;

			for (int index = 0; index < node.attributes.GetCount(); index++) {
				if (((XmlAttribute) node.attributes.Get(index)).MatchesName(name)) {
					foundAttribute = (XmlAttribute) node.attributes.Get(index);
					break;
				}
			}

			if (foundAttribute == null && required) {
				throw new PgpException(1201, "The " + name + " attribute is REQUIRED.");
			}

			if (foundAttribute == null) {
				return "";
			}

			return foundAttribute.GetValue();
		}

		public static string GetLogLevelName(int iLevel) {
			switch (iLevel) {
				case 2:
					return "DEBUG";
				case 1:
					return "INFO";
				case 0:
					return "ERROR";
				default:
					return "";
			}
		}

		/// <summary>
		/// Exact, case-sensitive comparison: only "failure" gives 1, and every other value,
		/// including "Failure" or an empty string, gives 0 (warning).
		/// </summary>
		public static int ParseSeverity(string severity) {
			if (Hl7Utilities.EqualsOrdinal(severity, "warning")) {
				return 0;
			}
			if (Hl7Utilities.EqualsOrdinal(severity, "failure")) {
				return 1;
			}
			return 0;
		}

		public static string FormatSeverity(int severity) {
			switch (severity) {
				case 0:
					return "warning";
				case 1:
					return "failure";
				default:
					return "";
			}
		}

		/// <summary>
		/// Reads bytes up to LF or CR. After a CR one more byte is consumed, so "AB\r\nC" returns
		/// "AB" and leaves the stream at "C". Each byte becomes one char directly, and end of
		/// stream returns what was read so far.
		/// </summary>
		protected internal static string ReadLine(ByteStream2 inputStream) {
			StringBuilder sb = new StringBuilder();

			for (int i = inputStream.ReadByte(); i >= 0; i = inputStream.ReadByte()) {
				if (i == 13) {
					inputStream.ReadByte();
					break;
				}
				if (i == 10) {
					break;
				}
				sb.Append((char) i);
			}

			return sb.ToString();
		}

		public virtual void WriteTokenPair(string eventType, string message) { }

		/// <summary>
		/// Payload bytes are forwarded as hex only while event output (_writeDebug) is on.
		/// </summary>
		public void OnData(string eventType, byte[] message) {
			if (_writeDebug) {
				WriteTokenPair(eventType, StringHelper.ToHex(message));
			}
		}

		/// <summary>
		/// Ignores its arguments and copies the current signing certificate into _OAEP.
		/// </summary>
		public virtual void WriteTokenEntry(string partyId, string partyType, string partyRole, string packageId) {
			_OAEP.SetSigningCert(GetIfModifiedSince());
		}

		/// <summary>
		/// Ignores its arguments and copies the current encryption certificate into _OAEP.
		/// </summary>
		public virtual void WriteTokenData(string certName, string secHeader, string keyInfoType, byte[] symEncKey) {
			_OAEP.SetEncryptionCert(GetEncryptionCert());
		}

		public virtual void WriteTokenList(string className, string[] method, string msg, bool[] writeToEventLog) { }

		public void SetEbPrefix(string value) {
			_EBPrefix = value;
		}

		public string GetEbPrefix() {
			return _EBPrefix;
		}

		public void SetSoapPrefix(string value) {
			_SOAPPrefix = value;
		}

		public string GetSoapPrefix() {
			return _SOAPPrefix;
		}

		/// <summary>
		/// Sets the directory pattern. GetLogDirectory reads JLogger.GetDirectory rather than the
		/// pattern.
		/// </summary>
		public void SetLogDirectory(string value) {
			JLogger.SetDirectoryPattern(value);
		}

		public string GetLogDirectory() {
			return JLogger.GetDirectory();
		}

		public string GetLogPath() {
			return JLogger.GetPath();
		}

		/// <summary>
		/// Appends a name part for Exists and returns whether it handled the name. Names match
		/// ignoring case. AS4From gives the first PartyId with ':' turned into '_', or a random id
		/// when there is none. MessageId creates an id if none exists, which changes _messageId.
		/// Ids are trimmed of a leading '&lt;' and a trailing '&gt;' before ProfileStore.GetLength
		/// builds the braced text, and an empty id returns false.
		/// </summary>
		public virtual bool WriteTransactionField(TextBuffer2 buffer, string name) {
			string idValue;

			if (StringHelper.EqualsIgnoreCase(name, "AS4From")) {
				if (_FromPartyId.GetCount() > 0) {
					string partyId = _FromPartyId.GetKeyAt(0);
					partyId = partyId.Replace(":", "_");
					buffer.AppendText(partyId);
				} else {
					buffer.AppendText(WsSecurityUtil.CreateUniqueId());
				}
				return true;
			}

			idValue = null;
			if (StringHelper.EqualsIgnoreCase(name, "MessageId")) {
				if (StringHelper.IsEmpty(_messageId)) {
					_messageId = NewMessageId();
				}

				idValue = _messageId;
			}

			if (StringHelper.EqualsIgnoreCase(name, "receiptMessageId")) {
				idValue = _receiptMessageId;
			}

			if (!StringHelper.IsEmpty(idValue)) {
				int ws1 = 0;
				if (idValue.Length > 0 && idValue[0] == '<') {
					ws1++;
				}

				int ws2 = idValue.Length;

				if (idValue[ws2 - 1] == '>') {
					ws2--;
				}

				idValue = StringHelper.Substring(idValue, ws1, ws2);
				buffer.AppendText("{" + ProfileStore.GetLength(idValue) + "}");
				return true;
			}
			return false;
		}

		public string GetTempDir() {
			return _tempDir;
		}

		public void SetTempDir(string value) {
			_tempDir = value;
		}

		public string GetPullMessageId() {
			return _pullMessageId;
		}

		public void SetPullMessageId(string value) {
			_pullMessageId = value;
		}

		public bool GetCompressXmlPayloads() {
			return _compressXmlPayloads;
		}

		public void SetCompressXmlPayloads(bool value) {
			_compressXmlPayloads = value;
		}

		public bool GetCloseStreamAfterProcessing() {
			return _closeStreamAfterProcessing;
		}

		public void SetCloseStreamAfterProcessing(bool value) {
			_closeStreamAfterProcessing = value;
		}

		public string GetIdRight() {
			return _msgIdRight;
		}

		public void SetIdRight(string value) {
			_msgIdRight = value;
		}

		public int GetLogLevel2() {
			return _logLevel;
		}

		/// <summary>
		/// Values outside 0 to 2 throw 1223 before anything is stored. A valid level is also pushed
		/// to _OAEP.
		/// </summary>
		public void SetLogLevel2(int value) {
			if (value < PL_DISABLED || value > PL_ENABLED) {
				throw new PgpException(1223, "Only 0, 1 or 2 is valid for log level.");
			}

			_logLevel = value;

			if (_OAEP != null) {
				_OAEP.SetDebugLevel(value);
			}
		}

		public bool GetRequireEncryption() {
			return _requireEncryption;
		}

		/// <summary>
		/// ParseRequest enforces this only when a UserMessage was received. PROF_4C2 turns it on
		/// together with RequireSignature.
		/// </summary>
		public void SetRequireEncryption(bool value) {
			_requireEncryption = value;
		}

		public bool GetRequireSignature() {
			return _requireSignature;
		}

		public void SetRequireSignature(bool value) {
			_requireSignature = value;
		}

		/// <summary>
		/// The user, password, password type and nonce flag feed the username token that
		/// BuildMessage requests when the user is not empty.
		/// </summary>
		public void SetPassword(string value) {
			_password = value;
		}

		public string GetPassword() {
			return _password;
		}

		public void SetPasswordType(int value) {
			_passwordType = value;
		}

		public int GetPasswordType() {
			return _passwordType;
		}

		public void SetUser(string value) {
			_user = value;
		}

		public string GetUser() {
			return _user;
		}

		public bool GetUseNonce() {
			return _UseNonce;
		}

		public void SetUseNonce(bool value) {
			_UseNonce = value;
		}
	}
}
