/*
 * Receives one AS2 message, unpacks and checks it, and builds the MDN receipt that answers it.
 * ParseRequest drives the work: ReadRequest loads the headers and ParseHeaders copies them into
 * the public fields. The body then goes to ProcessSecuredContent (S/MIME layers),
 * ReadCertExchangePayload with ProcessCertExchange (certificate exchange), or ReadPlainPayload,
 * each of which fills signatureInfo, fileName and receivedMic. After that, ValidateAndStore and
 * CheckDuplicate run, and CreateReceipt or FinishReceive turns the outcome into a multipart/report
 * receipt, signed when asked. The shared processingErrorFlags bit mask connects these steps:
 * errorProcessingFlags selects bits that are only recorded instead of thrown, and
 * errorReportingFlags selects bits left out of the receipt. SendAsyncMdn delivers a finished
 * receipt over HTTP or mail, and ApplyConfigProperty exposes most settings by name.
 */
using System;

namespace Ixvazo
{
	internal class AS2Receiver : ExpectSession, IEntrySink, IBaseWriter2, IAccessChecker, IHeaderWriter, IBlockWriter
	{
		/// <summary>
		/// One lock shared by every instance in the process. It is held from choosing a unique
		/// target name until the file move ends, so two receivers cannot both pick the same free
		/// name before either file exists.
		/// </summary>
		private static object fileLock = new object();

		/// <summary>
		/// Log category tags. ShouldLog looks for them as substrings of logOptions, and because
		/// logOptions starts as "all", every category is logged until LogOptions is set.
		/// </summary>
		protected internal static string AllTag = "all";

		protected internal static string StatusTag = "status";

		protected internal static string ErrorsTag = "errors";

		protected internal static string RequestTag = "request";

		protected internal static string PayloadTag = "payload";

		protected internal static string MdnTag = "mdn";

		/// <summary>
		/// Sent as the EDIINT-Features value in every receipt header block built by
		/// BuildReceiptHeaders, whatever features the sender announced.
		/// </summary>
		private static string ediintFeaturesValue = "CEM, multiple-attachments";

		/// <summary>
		/// Passed to the S/MIME filter's SetKeepDecodedContent when a secured message is processed.
		/// </summary>
		private bool decodeQuotedPrintable = true;

		/// <summary>
		/// When non-empty, the filter and the plain-payload stream write decoded output here
		/// instead of incomingDirectory, and ParseRequest then moves the file into
		/// incomingDirectory under a fresh unique name.
		/// </summary>
		private string decodeTempDirectory = "";

		private string encryptionAlgorithm = "";

		private string encryptionPaddingScheme = "";

		private string incomingDirectory = "";

		/// <summary>
		/// Warning text collected during parsing, such as the notice that the body looks like an
		/// asynchronous MDN; LogSummary appends it to the .log file.
		/// </summary>
		private string processingWarnings = "";

		/// <summary>
		/// The four require flags are checked by ValidateAndStore after the body is processed.
		/// requireSign and requireEncrypt also send every message down the secured path and are
		/// handed to the S/MIME filter.
		/// </summary>
		private bool requireSign = false;

		private bool requireEncrypt = false;

		private bool requireOaep = false;

		private bool requirePss = false;

		private bool useStatusCodeOnly = false;

		/// <summary>
		/// Kept without angle brackets; IsPlatformSecurityEnabled adds them back. A null value
		/// means BuildReceiptHeaders generates an id from the sender's AS2 name.
		/// </summary>
		private string mdnMessageId;

		/// <summary>
		/// When non-empty, ValidateAndStore rejects any message whose AS2-To differs from it.
		/// ApplyProfile fills it from the organization of a "self" profile.
		/// </summary>
		private string requiredAs2To = "";

		/// <summary>
		/// Directory for resumable uploads; each partial body is kept in a file named after the
		/// sanitized ETag.
		/// </summary>
		private string restartDirectory = "";

		/// <summary>
		/// Stream that ParseRequest reads the body from. Logging and InSitu recording replace it
		/// with RecordingStream or TeeStream wrappers around the previous stream.
		/// </summary>
		protected internal ByteStream2 requestStream = null;

		protected internal ByteStream2 FallbackRequest = null;

		protected internal bool requestHandled = false;

		private bool asyncMdnClientAuth = false;

		private string asyncUser = "";

		private string asyncPassword = "";

		private int authScheme = 0;

		protected internal bool autoRespond = true;

		protected internal bool assumeEncrypted = false;

		protected internal bool assumeSigned = false;

		/// <summary>
		/// When set, ParseRequest opens this file as the request stream and closes it afterwards. A
		/// restarted upload also points it at the completed restart file.
		/// </summary>
		protected internal string RequestFile = "";

		private string logOptions = AllTag;

		/// <summary>
		/// Values for MdnMicAlgorithm. GetMicAlgorithm maps them to a digest name: the fixed ones
		/// force an algorithm, and the "Requested" ones follow the sender's signed-receipt-micalg
		/// with an optional fallback.
		/// </summary>
		public const int MicAlgorithmRequested = 0;

		public const int MicAlgorithmRequestedOrSha1 = 1;

		public const int MicAlgorithmSha1 = 2;

		public const int MicAlgorithmMd5 = 3;

		public const int MicAlgorithmNone = 4;

		public const int MicAlgorithmSha256 = 5;

		public const int MicAlgorithmSha384 = 6;

		public const int MicAlgorithmSha512 = 7;

		public const int MicAlgorithmSha224 = 8;

		public const int MicAlgorithmRequestedOrSha256 = 9;

		public int MdnMicAlgorithm = 0;

		/// <summary>
		/// Values for ReceiptSigningProtocol, read by GetReceiptProtocol: 0 follows the sender's
		/// request, 1 always signs and 2 never signs.
		/// </summary>
		public const int SigningProtocolRequested = 0;

		public const int SigningProtocolPkcs7 = 1;

		public const int SigningProtocolNone = 2;

		public int ReceiptSigningProtocol = 0;

		/// <summary>
		/// Values for MdnSendingMode; BuildDisposition turns them into the action/sending prefix of
		/// the Disposition field.
		/// </summary>
		public const int SendingModeAutomatic = 0;

		public const int SendingModeManualAction = 1;

		public const int SendingModeManual = 2;

		public int MdnSendingMode = 0;

		/// <summary>
		/// CompressionFormat is reset to none for each message and set to 1 when the S/MIME filter
		/// reports a compressed layer.
		/// </summary>
		public const int CompressionNone = 0;

		public const int CompressionZlib = 1;

		public int CompressionFormat = 0;

		public string AS2Version = "1.2";

		public string SenderId = "";

		public string ReceiverId = "";

		/// <summary>
		/// AS2-Version as sent in the request. AS2Version above is the version this receiver writes
		/// into its receipts.
		/// </summary>
		public string IncomingVersion = "";

		/// <summary>
		/// Message id form used in log and duplicate-marker file names, built by
		/// WriteTransactionField; it becomes "NULL" when the request has no Message-Id.
		/// </summary>
		public string EncodedMessageId = "";

		public string MessageId = "";

		public string DispositionNotificationTo = "";

		public string ReceiptDeliveryOption = "";

		public string Subject = "";

		public string SignatureProtocol = "";

		public string MicAlgorithm = "";

		public string EdiintFeatures = "";

		public string SenderSignatureAlgorithm = "";

		public string SenderSignatureScheme = "";

		/// <summary>
		/// Base64 text, stored as bytes, of the digest computed over the received content. It can
		/// also come from a duplicate marker file or from the hex-encoded ReceivedFileHash setting,
		/// and GetReceivedContentMic decodes it to name the algorithm.
		/// </summary>
		private byte[] receivedMic = null;

		private bool isMultipartRelated = false;

		private bool isCertExchange = false;

		protected internal LogWriter Logger;

		protected internal DispositionReceipt OutgoingReceipt = null;

		/// <summary>
		/// Parallel lists: the name at index i belongs with the value at the same index, and
		/// BuildMdnFields emits each pair once.
		/// </summary>
		private ObjectList extraMdnFieldNames = new ObjectList();

		private ObjectList extraMdnFieldValues = new ObjectList();

		private string mdnWarning = "";

		private string mdnReportingUa = "";

		/// <summary>
		/// Bits set here turn the matching processing error into a recorded flag instead of a
		/// thrown exception, so parsing continues.
		/// </summary>
		private int errorProcessingFlags = 0;

		/// <summary>
		/// Bits set here are masked out of processingErrorFlags before the receipt text and
		/// Disposition are chosen, so those errors do not show in the MDN.
		/// </summary>
		private int errorReportingFlags = 0;

		/// <summary>
		/// When non-empty, used verbatim as the Disposition field instead of the value
		/// BuildDisposition computes.
		/// </summary>
		private string mdnDisposition = "";

		/// <summary>
		/// Holds the request's header list. GetRequestHeaders returns it, and ReadRequest only
		/// reads headers from the stream while it is empty.
		/// </summary>
		protected internal ObjectList MessageBody = new ObjectList();

		/// <summary>
		/// Request bytes given through SetRequestBytes; ParseRequest sets it back to the empty
		/// array once the body has been consumed.
		/// </summary>
		protected internal byte[] EmptyBody = SecurityProvider.EmptyBytes;

		/// <summary>
		/// Bit mask of what went wrong with the current message. 32768 on its own means no request
		/// has been parsed yet, and ParseRequest sets it to 0 right after the headers are read.
		/// </summary>
		private int processingErrorFlags = 32768;

		private bool processChunkedEncoding = false;

		private bool acceptAnySignerCert = false;

		/// <summary>
		/// Certificate slots. certificateType picks among certificate, certificateType1 and
		/// certificateType2, signerCertType picks between signerCert and signerCertType1, and
		/// sslAcceptServerCertType picks the SSL server slot.
		/// </summary>
		private CertificateManager2 rolloverCert = null;

		private CertificateManager2 certificate = null;

		private CertificateManager2 secondaryCert = null;

		private CertificateManager2 signerCert = null;

		private CertificateManager2 signerCertType1 = null;

		private CertificateManager2 certificateType1 = null;

		private CertificateManager2 certificateType2 = null;

		private CertificateManager2 sslCert = null;

		private CertificateManager2 sslAcceptServerCert = null;

		private CertificateManager2 sslAcceptServerCertType1 = null;

		/// <summary>
		/// 1 selects the signerCertType1 slot; every other value selects signerCert.
		/// </summary>
		private int signerCertType = 0;

		private bool acceptAnyServerCert = false;

		private bool signWithSecondary = false;

		private bool processMimeHeaders = true;

		/// <summary>
		/// 0, 1 and 2 select the matching slot in GetRecordFile and SetCertificate; any other value
		/// falls back to certificate.
		/// </summary>
		private int certificateType = 0;

		private int sslAcceptServerCertType = 0;

		/// <summary>
		/// When true, WriteTransactionField hashes the message id with As2Sender.HashMessageId for
		/// log and marker names.
		/// </summary>
		private bool hashLogNames = false;

		/// <summary>
		/// When true, the encoded message id is wrapped in braces, for example "{id}", wherever
		/// WriteTransactionField writes it.
		/// </summary>
		private bool quoteEncodedMessageId = true;

		private bool detectDuplicates = false;

		private bool warnOnMdnFailure = false;

		private string detectDuplicatesFolder = "";

		private string encryptionType = "";

		private string signatureType = "";

		/// <summary>
		/// Path or name of the received payload. It holds the decoded output path after processing
		/// and is replaced by the Content-Disposition file name in the non-related branch of
		/// ParseRequest.
		/// </summary>
		private string fileName = "";

		private string payloadFileName = "";

		private string dataDirectory = null;

		private HttpRequestClient httpClient;

		private HttpRequestContext requestContext;

		/// <summary>
		/// Created anew for each secured message by ProcessSecuredContent and stays null until
		/// then; the certificate setters only update it when it exists.
		/// </summary>
		private SmimeMessageFilter smimeFilter;

		private bool normalizeMic = false;

		private bool logHeadersToSeparateFile = false;

		/// <summary>
		/// Result holder for the main payload: data or file path, content type, name and charset.
		/// ResetState replaces it.
		/// </summary>
		private SignatureInfo signatureInfo = new SignatureInfo();

		private CertificateExchange certExchange = new CertificateExchange();

		private string contentType = "";

		private string responseSubject = "Message Disposition Notification";

		private string smtpServer = "";

		private string smtpFrom = "";

		private string debugInfo = "";

		/// <summary>
		/// InSitu test-harness settings. Setting InSitu-Request-Dir also creates inSituRunner,
		/// which makes ParseRequest look for a matching test case.
		/// </summary>
		private string inSituMyId = "";

		private string inSituRequestDir = "";

		private string inSituLogDir = "";

		private string inSituStatusDir = "";

		private string inSituArchiveDir = "";

		private string inSituPayloadDir = "";

		private IResourceWriter listener;

		private bool overwriteCemCerts = false;

		private int filenameSource = 0;

		private bool usePss = false;

		private bool useCryptoApi = false;

		/// <summary>
		/// 0 ignores file-name problems, 1 records an MDN warning, and 2 fails the message; see
		/// WriteHeaderFlags.
		/// </summary>
		private int invalidFilenameMdnAction = 0;

		/// <summary>
		/// 0 for an ordinary message, 1 after a certificate-exchange request, 2 after a
		/// certificate-exchange response.
		/// </summary>
		private int requestType = 0;

		private bool acceptAnyHashAlgorithm = false;

		protected TestCase inSituTestCase = null;

		protected XmlTestCaseRunner inSituRunner = null;

		/// <summary>
		/// Header names for the AS2 identity fields. An empty as2FromHeader stops ParseHeaders from
		/// reading them and BuildReceiptHeaders from writing them.
		/// </summary>
		protected internal string as2FromHeader = "AS2-From";

		protected internal string as2ToHeader = "AS2-To";

		protected internal string as2VersionHeader = "AS2-Version";

		protected internal string ediintFeaturesHeader = "EDIINT-Features";

		/// <summary>
		/// CA certificates as strings. IsTrustedSigner accepts a sender whose certificate any of
		/// them verifies, but only when no signer certificate is configured.
		/// </summary>
		private ObjectList signerCaCerts = new ObjectList();

		protected internal bool closeStreamAfterProcessing = true;

		protected internal bool bufferRequest = true;

		private FirewallSettings firewall = new FirewallSettings();

		private string cemCertDir = "";

		private string customData = "";

		private bool wrapDigestInfo = true;

		/// <summary>
		/// Semicolon-separated "charset:replacement" pairs, used to rename the payload charset; see
		/// ProcessSecuredContent.
		/// </summary>
		private string alternateCharsetNames = "";

		private string requiredSignatureAlgorithms = "";

		private bool usePrintWriter = true;

		/// <summary>
		/// Mismatch and error text collected for the InSitu evaluation report.
		/// </summary>
		private string inSituErrors = "";

		/// <summary>
		/// The logger, request context and HTTP client share syncLock with the base session. An
		/// event listener that does not implement IResourceWriter is ignored, and events then go
		/// nowhere.
		/// </summary>
		public AS2Receiver(object eventListener, object syncLock) : base(syncLock)
		{
			Logger = new LogWriter(this);
			requestContext = new HttpRequestContext(syncLock);
			httpClient = CreateHttpClient(this, syncLock);
			if (eventListener is IResourceWriter)
			{
				listener = (IResourceWriter)eventListener;
			}
		}

		public virtual void BindListener(object eventListener)
		{
			if (eventListener is IResourceWriter)
			{
				listener = (IResourceWriter)eventListener;
			}
		}

		public virtual void SetTarget(string target)
		{
			httpClient.SetLocalHost(target);
		}

		public virtual string GetTarget()
		{
			return httpClient.GetLocalHost();
		}

		public string IsPlatformSecurityEnabled()
		{
			return "<" + mdnMessageId + ">";
		}

		public void SetMdnMessageId(string value)
		{
			if (StringHelper.IsEmpty(value))
			{
				return;
			}
			if (value.StartsWith("<", StringComparison.Ordinal))
			{
				value = StringHelper.Substring(value, 1);
			}
			if (value.EndsWith(">", StringComparison.Ordinal))
			{
				value = StringHelper.Substring(value, 0, value.Length - 1);
			}
			if (value.StartsWith("@", StringComparison.Ordinal))
			{
				char[] specialChars = new char[16]
				{
					'"',
					'(',
					')',
					'<',
					'>',
					'[',
					']',
					':',
					';',
					'@',
					',',
					'.',
					' ',
					'\t',
					'\r',
					'\n'
				};
				for (int index = 0; index < specialChars.Length; index++)
				{
					value = value.Replace(specialChars[index], '_');
				}
				try
				{
					string prefix = StringHelper.NewUniqueId();
					mdnMessageId = prefix + "@" + StringHelper.Substring(value, 1);
					return;
				}
				catch (Exception)
				{
					mdnMessageId = null;
					return;
				}
			}
			mdnMessageId = value;
		}

		/// <summary>
		/// Returns the AS2-From value from ParseHeaders; the next two return AS2-To and the
		/// incoming AS2-Version.
		/// </summary>
		public string GetSynchronizeEvents()
		{
			return SenderId;
		}

		public string AttachCurrentThread()
		{
			return ReceiverId;
		}

		public string GetActiveThread()
		{
			return IncomingVersion;
		}

		public string IsReady()
		{
			return AS2Version;
		}

		public void SetEncoding(string value)
		{
			AS2Version = value;
		}

		public int IsWindowsPlatform()
		{
			return errorProcessingFlags;
		}

		public void SetErrorProcessingFlags(int value)
		{
			errorProcessingFlags = value;
		}

		public int GetAbsoluteTimeout()
		{
			return errorReportingFlags;
		}

		public void SetErrorReportingFlags(int value)
		{
			errorReportingFlags = value;
		}

		/// <summary>
		/// Returns the receipt signing certificate from the slot chosen by certificateType; unknown
		/// types use the default slot.
		/// </summary>
		public CertificateManager2 GetRecordFile()
		{
			if (certificateType == 0)
			{
				return certificate;
			}
			if (certificateType == 1)
			{
				return certificateType1;
			}
			if (certificateType == 2)
			{
				return certificateType2;
			}
			return certificate;
		}

		/// <summary>
		/// A non-null certificate must carry a private key because it signs receipts; null clears
		/// the slot. An existing filter is given the default-slot certificate, not necessarily the
		/// slot just written.
		/// </summary>
		public void SetCertificate(CertificateManager2 value)
		{
			if (value != null && !value.HasPrivateKey())
			{
				throw new PgpException(ErrorCodes.ErrorCode223, "Certificate must have a private key.");
			}
			if (certificateType == 0)
			{
				certificate = value;
			}
			else if (certificateType == 1)
			{
				certificateType1 = value;
			}
			else if (certificateType == 2)
			{
				certificateType2 = value;
			}
			else
			{
				certificate = value;
			}
			if (smimeFilter != null)
			{
				smimeFilter.SetSigningCertificate(certificate);
			}
		}

		public CertificateManager2 GetDelay()
		{
			return rolloverCert;
		}

		/// <summary>
		/// The rollover and secondary certificates must also carry private keys. The rollover one
		/// is passed to the filter as a second decryption candidate, and the secondary one signs
		/// receipts when SignWithSecondary is on.
		/// </summary>
		public void SetRolloverCertificate(CertificateManager2 value)
		{
			if (value != null && !value.HasPrivateKey())
			{
				throw new PgpException(ErrorCodes.ErrorCode223, "RolloverCertificate must have a private key.");
			}
			rolloverCert = value;
		}

		public CertificateManager2 GetCharsetModeValue()
		{
			return secondaryCert;
		}

		public void SetSecondaryCertificate(CertificateManager2 value)
		{
			if (value != null && !value.HasPrivateKey())
			{
				throw new PgpException(ErrorCodes.ErrorCode223, "SecondaryCertificate must have a private key.");
			}
			secondaryCert = value;
		}

		public CertificateManager2 StartTimeoutClock()
		{
			return sslCert;
		}

		public void SetSslCert(CertificateManager2 value)
		{
			if (value != null && !value.HasPrivateKey())
			{
				throw new PgpException(ErrorCodes.ErrorCode223, "SSLCert must have a private key.");
			}
			sslCert = value;
		}

		public int UpdateDelayClock()
		{
			return CompressionFormat;
		}

		public bool GetSyncLock()
		{
			return detectDuplicates;
		}

		public void SetUseCustomAwtEventQueue(bool value)
		{
			detectDuplicates = value;
		}

		public SignatureInfo OpenRecordFile()
		{
			return signatureInfo;
		}

		public void SetSignatureInfo(SignatureInfo value)
		{
			signatureInfo = value;
		}

		public string CloseRecordFile()
		{
			return encryptionType;
		}

		public string GetEncryptionAlgorithm()
		{
			return encryptionAlgorithm;
		}

		public string GetEncryptionPaddingScheme()
		{
			return encryptionPaddingScheme;
		}

		public string GetLogPath()
		{
			return Logger.GetPath();
		}

		public string GetLogDirectory()
		{
			return Logger.GetDirectory();
		}

		public void SetLogDirectory(string value)
		{
			Logger.SetDirectoryPattern(value);
		}

		public string GetLogOptions()
		{
			return logOptions;
		}

		public void PassThrough(string value)
		{
			logOptions = value;
		}

		/// <summary>
		/// Substring test on logOptions. For example, "status,errors" enables those two categories,
		/// and "all" anywhere in the value enables every category.
		/// </summary>
		protected internal bool ShouldLog(string tag)
		{
			return logOptions.IndexOf(AllTag, StringComparison.Ordinal) != -1 || logOptions.IndexOf(tag, StringComparison.Ordinal) != -1;
		}

		public string GetIncomingDirectory()
		{
			return incomingDirectory;
		}

		public void SetIncomingDirectory(string value)
		{
			incomingDirectory = value;
		}

		public string GetCemCertDir()
		{
			return cemCertDir;
		}

		public void SetCemCertDir(string value)
		{
			cemCertDir = value;
		}

		public int GetMdnMicAlgorithm()
		{
			return MdnMicAlgorithm;
		}

		public void SetMdnMicAlgorithm(int value)
		{
			MdnMicAlgorithm = value;
		}

		/// <summary>
		/// receivedMic holds base64 text, so decoding it gives the raw digest, and its length names
		/// the algorithm: 16 md5, 20 sha1, 28 sha-224, 32 sha-256, 48 sha-384, 64 sha-512. A
		/// 44-character value decodes to 32 bytes and yields "value, sha-256\r\n". Other lengths
		/// use GetMicAlgorithm if it names a known digest, otherwise "sha1".
		/// </summary>
		public string GetReceivedContentMic()
		{
			if (receivedMic == null || receivedMic.Length == 0)
			{
				return "";
			}
			string text = StringHelper.GetString(receivedMic) + ", ";
			switch (StringHelper.DecodeBase64Bytes(receivedMic).Length)
			{
			case 16:
				text += "md5";
				break;
			case 20:
				text += "sha1";
				break;
			case 28:
				text += "sha-224";
				break;
			case 32:
				text += "sha-256";
				break;
			case 48:
				text += "sha-384";
				break;
			case 64:
				text += "sha-512";
				break;
			default:
			{
				string micAlgorithm = GetMicAlgorithm();
				text = ((!StringHelper.EqualsIgnoreCase(micAlgorithm, "sha1") && !StringHelper.EqualsIgnoreCase(micAlgorithm, "md5") && !StringHelper.EqualsIgnoreCase(micAlgorithm, "sha-256") && !StringHelper.EqualsIgnoreCase(micAlgorithm, "sha-384") && !StringHelper.EqualsIgnoreCase(micAlgorithm, "sha-512") && !StringHelper.EqualsIgnoreCase(micAlgorithm, "sha-224")) ? (text + "sha1") : (text + micAlgorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture)));
				break;
			}
			}
			// The trailing CRLF lets BuildMicHeader place the result directly as a complete header
			// line.
			return text + "\r\n";
		}

		public DispositionReceipt GetReceipt()
		{
			return OutgoingReceipt;
		}

		public void SetReceipt(DispositionReceipt value)
		{
			OutgoingReceipt = value;
		}

		public string GetMdnReportingUa()
		{
			return mdnReportingUa;
		}

		public void SetMdnReportingUa(string value)
		{
			mdnReportingUa = value;
		}

		public int GetMdnSendingMode()
		{
			return MdnSendingMode;
		}

		public void SetMdnSendingMode(int value)
		{
			MdnSendingMode = value;
		}

		public string GetDispositionNotificationTo()
		{
			return DispositionNotificationTo;
		}

		public string GetMdnWarning()
		{
			return mdnWarning;
		}

		public void SetMdnWarning(string value)
		{
			mdnWarning = value;
		}

		public string GetMessageId()
		{
			return MessageId;
		}

		public string GetReceiptDeliveryOption()
		{
			return ReceiptDeliveryOption;
		}

		public void SetSenderSignatureAlgorithm(string value)
		{
			SenderSignatureAlgorithm = value;
		}

		public string GetSenderSignatureAlgorithm()
		{
			return SenderSignatureAlgorithm;
		}

		public string GetSenderSignatureScheme()
		{
			return SenderSignatureScheme;
		}

		public CertificateManager2 GetSignerCert()
		{
			if (signerCertType == 1)
			{
				return signerCertType1;
			}
			return signerCert;
		}

		/// <summary>
		/// Stores the certificate in the slot chosen by signerCertType. The filter, if any, then
		/// receives both signer slots, so a signature made with either one is accepted.
		/// </summary>
		public void SetSignerCert(CertificateManager2 value)
		{
			if (signerCertType == 1)
			{
				signerCertType1 = value;
			}
			else
			{
				signerCert = value;
			}
			if (smimeFilter != null)
			{
				ObjectList certs = new ObjectList();
				if (signerCert != null)
				{
					certs.Add(signerCert);
				}
				if (signerCertType1 != null)
				{
					certs.Add(signerCertType1);
				}
				smimeFilter.SetRecipientCertificates(certs);
			}
		}

		public bool GetAcceptAnySignerCert()
		{
			return acceptAnySignerCert;
		}

		public void SetAcceptAnySignerCert(bool value)
		{
			acceptAnySignerCert = value;
		}

		public int GetReceiptSigningProtocol()
		{
			return ReceiptSigningProtocol;
		}

		public void SetReceiptSigningProtocol(int value)
		{
			ReceiptSigningProtocol = value;
		}

		public byte[] GetRequestBytes()
		{
			return EmptyBody;
		}

		public void SetRequestRange(byte[] data, int offset, int length)
		{
			SetRequestBytes(StringHelper.CopyRange(data, offset, length));
		}

		/// <summary>
		/// Starts a fresh request from a byte array: the error flags return to "nothing processed"
		/// and any earlier stream is dropped. Null or empty data leaves requestStream null, and
		/// ReadRequest will then refuse to run.
		/// </summary>
		public void SetRequestBytes(byte[] data)
		{
			processingErrorFlags = 32768;
			requestStream = null;
			EmptyBody = ((data == null) ? SecurityProvider.EmptyBytes : data);
			if (EmptyBody.Length != 0)
			{
				requestStream = new ByteArrayDataSource(data);
			}
		}

		public ObjectList GetRequestHeaders()
		{
			return MessageBody;
		}

		/// <summary>
		/// Replacing the header list re-reads every header-derived field right away.
		/// </summary>
		public void SetRequestHeaders(ObjectList headers)
		{
			MessageBody = headers;
			ParseHeaders();
		}

		public string GetRequestHeaderText()
		{
			return HeaderBlock.Serialize(MessageBody);
		}

		/// <summary>
		/// The processing flags return to "nothing processed" before the header fields are
		/// refreshed from the new text.
		/// </summary>
		public void SetRequestHeaderText(string text)
		{
			HeaderBlock.ParseInto(MessageBody, text);
			processingErrorFlags = 32768;
			ParseHeaders();
		}

		public string GetRequestedMicAlgorithms()
		{
			return MicAlgorithm;
		}

		public string GetSignatureProtocol()
		{
			return SignatureProtocol;
		}

		public int GetProcessingErrorFlags()
		{
			return processingErrorFlags;
		}

		public string GetSignatureType()
		{
			return signatureType;
		}

		public ObjectList GetMessageParts()
		{
			return requestContext.GetParts();
		}

		public ObjectList GetReceivedMessages()
		{
			return certExchange.GetTrustItems();
		}

		public void SetFirewall(FirewallSettings value)
		{
			firewall = value;
		}

		public FirewallSettings GetFirewall()
		{
			return firewall;
		}

		public void SetProxy(ProxySettings value)
		{
			httpClient.SetProxySettings(value);
		}

		public ProxySettings GetProxy()
		{
			return httpClient.GetProxySettings2();
		}

		public string GetLogFileName()
		{
			return Logger.GetFileNamePattern();
		}

		public void SetLogFileName(string value)
		{
			Logger.SetFileNamePattern(value);
		}

		public bool GetUsePss()
		{
			return usePss;
		}

		public void SetUsePss(bool value)
		{
			usePss = value;
		}

		protected internal virtual bool IsOpen()
		{
			return false;
		}

		/// <summary>
		/// Fills one placeholder of a log or marker file name. For MessageId, "&lt;abc&gt;" loses
		/// its brackets before encoding or hashing, and with quoting on it is written as
		/// "{encoded}". Unknown fields return false so the caller can handle them, and
		/// CheckDuplicate depends on a true result to build its marker path.
		/// </summary>
		public virtual bool WriteTransactionField(TextBuffer2 buffer, string field)
		{
			if (StringHelper.EqualsIgnoreCase(field, "AS2From"))
			{
				buffer.AppendText(SenderId);
			}
			else if (StringHelper.EqualsIgnoreCase(field, "MessageId"))
			{
				string text = MessageId;
				if (text == null || text.Length == 0)
				{
					EncodedMessageId = "NULL";
				}
				else
				{
					int idStart = 0;
					if (text.Length > 0 && text[0] == '<')
					{
						idStart++;
					}
					int idEnd = text.Length;
					if (text[idEnd - 1] == '>')
					{
						idEnd--;
					}
					text = StringHelper.Substring(text, idStart, idEnd);
					EncodedMessageId = ((!hashLogNames) ? ProfileStore.GetLength(text) : As2Sender.HashMessageId(text));
				}
				if (quoteEncodedMessageId)
				{
					buffer.AppendText("{" + EncodedMessageId + "}");
				}
				else
				{
					buffer.AppendText(EncodedMessageId);
				}
			}
			else
			{
				if (!StringHelper.EqualsIgnoreCase(field, "CustomData"))
				{
					return false;
				}
				buffer.AppendText(customData);
			}
			return true;
		}

		/// <summary>
		/// Does nothing unless a log directory is configured. IsOpen is false in this class, so a
		/// new log file is created; a subclass returning true makes the existing log be reset
		/// instead.
		/// </summary>
		private void OpenLog()
		{
			if (!Logger.IsDirectoryEmpty())
			{
				if (!IsOpen())
				{
					Logger.CreateLogFile();
				}
				else
				{
					Logger.Reset();
				}
				if (ShouldLog(StatusTag))
				{
					Logger.WriteText(".log", As2Sender.GetRequestHeaderCount());
				}
			}
		}

		/// <summary>
		/// Writes one status summary per message, covering signature, encryption, compression,
		/// payload name and attachment count, followed by any processing warnings.
		/// </summary>
		private void LogSummary()
		{
			if (!ShouldLog(StatusTag))
			{
				return;
			}
			if (signatureType != null && signatureType.Length > 0)
			{
				Logger.WriteText(".log", "\r\nSignature: " + signatureType + "\r\n");
			}
			if (encryptionType != null && encryptionType.Length > 0)
			{
				Logger.WriteText(".log", "\r\nEncryption: " + encryptionType + "\r\n");
			}
			if (CompressionFormat == 1)
			{
				Logger.WriteText(".log", "\r\nCompression: Zlib\r\n");
			}
			if (fileName != null && fileName.Length > 0)
			{
				Logger.WriteText(".log", "\r\nFilename: " + fileName + "\r\n");
			}
			if (requestContext.GetParts().GetCount() > 0)
			{
				Logger.WriteText(".log", "\r\n\tWith " + requestContext.GetParts().GetCount() + " attachments.\r\n");
			}
			Logger.WriteText(".log", processingWarnings);
		}

		/// <summary>
		/// The same error goes to the .err file and the .log file, each only when its own category
		/// is enabled.
		/// </summary>
		private void LogError(string message)
		{
			if (ShouldLog(ErrorsTag))
			{
				Logger.WriteText(".err", "\r\nERROR: " + message + "\r\n");
			}
			if (ShouldLog(StatusTag))
			{
				Logger.WriteText(".log", "\r\nERROR: " + message + "\r\n");
			}
		}

		/// <summary>
		/// Needs OutgoingReceipt to exist, so CreateReceipt must run first. The .mdn file gets the
		/// receipt headers, a blank CRLF and then the body bytes.
		/// </summary>
		public void WriteMdnLog()
		{
			if (ShouldLog(MdnTag))
			{
				Logger.WriteText(".mdn", OutgoingReceipt.GetContent());
				Logger.WriteBytes(".mdn", SecurityProvider.CrLfBytes);
				Logger.WriteBytes(".mdn", OutgoingReceipt.GetData());
			}
		}

		public void SetRequestStream(ByteStream2 stream)
		{
			requestStream = stream;
		}

		/// <summary>
		/// This class has no HTTP context, so it always throws; ReadRequest calls it when no
		/// request stream exists, and a subclass can override it to supply one.
		/// </summary>
		public virtual void ThrowNoRequest()
		{
			throw new PgpException(704, "There is not a current HTTP Context.");
		}

		private string GetHeader(string name)
		{
			return SmimeMessage.FormatHeaderCollection(MessageBody, name);
		}

		private bool HasHeader(string name)
		{
			return HeaderBlock.ContainsHeader(MessageBody, name);
		}

		/// <summary>
		/// Copies header values into the public fields. Disposition-Notification-Options is split
		/// by ExtractParameter: "signed-receipt-protocol=optional, pkcs7-signature;
		/// signed-receipt-micalg=optional, sha-256" gives SignatureProtocol "optional,
		/// pkcs7-signature" and MicAlgorithm "optional, sha-256".
		/// </summary>
		protected internal void ParseHeaders()
		{
			string text = GetHeader("Message-Id");
			if (!as2FromHeader.Equals(""))
			{
				SenderId = As2Sender.UnquoteHeaderValue(GetHeader(as2FromHeader));
				ReceiverId = As2Sender.UnquoteHeaderValue(GetHeader(as2ToHeader));
				IncomingVersion = GetHeader(as2VersionHeader);
			}
			MessageId = text;
			DispositionNotificationTo = GetHeader("Disposition-Notification-To");
			ReceiptDeliveryOption = GetHeader("Receipt-delivery-option");
			Subject = GetHeader("Subject");
			contentType = GetHeader("Content-Type");
			string options = GetHeader("Disposition-Notification-Options");
			SignatureProtocol = ExtractParameter(options, 0, "signed-receipt-protocol=", ";\r");
			MicAlgorithm = ExtractParameter(options, 0, "signed-receipt-micalg=", ";\r");
			EdiintFeatures = GetHeader("EDIINT-Features");
		}

		/// <summary>
		/// Gets or sets a setting by name. A valueless option returns the current value as text
		/// (booleans as "True" or "False"), and a valued one stores it and returns "". Read-only
		/// names given a value do not match their test, fall through the rest of the chain and
		/// reach the base class, as any unknown name does.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty option)
		{
			if (option.IsNamed("AcceptAnySignerCert"))
			{
				if (option.IsValueless())
				{
					return GetAcceptAnySignerCert().ToString() ?? "";
				}
				SetAcceptAnySignerCert(option.GetBooleanValue());
			}
			else if (option.IsNamed("AcceptAnySSLServerCert") || option.IsNamed("AcceptAnyServerCert"))
			{
				if (option.IsValueless())
				{
					return acceptAnyServerCert.ToString() ?? "";
				}
				acceptAnyServerCert = option.GetBooleanValue();
			}
			else if (option.IsNamed("AssumeEncrypted"))
			{
				if (option.IsValueless())
				{
					return assumeEncrypted.ToString() ?? "";
				}
				assumeEncrypted = option.GetBooleanValue();
			}
			else if (option.IsNamed("AssumeSigned"))
			{
				if (option.IsValueless())
				{
					return assumeSigned.ToString() ?? "";
				}
				assumeSigned = option.GetBooleanValue();
			}
			else if (option.IsNamed("AsyncMDNClientAuth"))
			{
				if (option.IsValueless())
				{
					return asyncMdnClientAuth.ToString() ?? "";
				}
				asyncMdnClientAuth = option.GetBooleanValue();
			}
			else if (option.IsNamed("User"))
			{
				if (option.IsValueless())
				{
					return asyncUser;
				}
				asyncUser = option.GetRawValue();
			}
			else if (option.IsNamed("Password"))
			{
				if (option.IsValueless())
				{
					return asyncPassword;
				}
				asyncPassword = option.GetRawValue();
			}
			else if (option.IsNamed("AuthScheme"))
			{
				if (option.IsValueless())
				{
					return authScheme.ToString() ?? "";
				}
				authScheme = option.GetIntValue();
			}
			else if (option.IsNamed("MaxParts"))
			{
				if (option.IsValueless())
				{
					return requestContext.GetConfiguration().ToString() ?? "";
				}
				requestContext.SetMaxParts(option.GetIntValue());
			}
			else if (option.IsNamed("AS2Version") || option.IsNamed("AS2VersionOutgoing"))
			{
				if (option.IsValueless())
				{
					return IsReady();
				}
				SetEncoding(option.GetRawValue());
			}
			else
			{
				if (option.IsNamed("AS2VersionIncoming") && option.IsValueless())
				{
					return GetActiveThread();
				}
				// data-dir can only be written; debuginfo returns the collected debug text whether
				// or not a value is given.
				if (option.IsNamed("data-dir"))
				{
					dataDirectory = option.GetRawValue();
				}
				else
				{
					if (option.IsNamed("debuginfo"))
					{
						return debugInfo;
					}
					if (option.IsNamed("DecodeQuotedPrintable"))
					{
						if (option.IsValueless())
						{
							return decodeQuotedPrintable.ToString() ?? "";
						}
						decodeQuotedPrintable = option.GetBooleanValue();
					}
					else
					{
						if (option.IsNamed("EncryptionAlgorithm") && option.IsValueless())
						{
							return AlgorithmOidMap.OidToName(GetEncryptionAlgorithm());
						}
						if (option.IsNamed("EncryptionPaddingScheme") && option.IsValueless())
						{
							return GetEncryptionPaddingScheme();
						}
						if (option.IsNamed("EncryptionType") && option.IsValueless())
						{
							return CloseRecordFile();
						}
						if (option.IsNamed("ErrorProcessingFlags"))
						{
							if (option.IsValueless())
							{
								return IsWindowsPlatform().ToString() ?? "";
							}
							SetErrorProcessingFlags(option.GetIntValue());
						}
						else if (option.IsNamed("ErrorReportingFlags"))
						{
							if (option.IsValueless())
							{
								return GetAbsoluteTimeout().ToString() ?? "";
							}
							SetErrorReportingFlags(option.GetIntValue());
						}
						else
						{
							if (option.IsNamed("FileName") && option.IsValueless())
							{
								return fileName;
							}
							if (option.IsNamed("InSitu-Archive-Dir"))
							{
								inSituArchiveDir = option.GetRawValue();
							}
							else if (option.IsNamed("InSitu-Log-Dir"))
							{
								inSituLogDir = option.GetRawValue();
							}
							else if (option.IsNamed("InSitu-MyId"))
							{
								inSituMyId = option.GetRawValue();
							}
							else if (option.IsNamed("InSitu-Payload-Dir"))
							{
								inSituPayloadDir = option.GetRawValue();
							}
							else if (option.IsNamed("InSitu-Request-Dir"))
							{
								inSituRequestDir = option.GetRawValue();
								inSituRunner = new XmlTestCaseRunner();
							}
							else if (option.IsNamed("InSitu-Status-Dir"))
							{
								inSituStatusDir = option.GetRawValue();
							}
							else if (option.IsNamed("LogOptions"))
							{
								if (option.IsValueless())
								{
									return GetLogOptions();
								}
								// Stored in lower case so the case-sensitive substring test in
								// ShouldLog matches the lower-case tags.
								PassThrough(option.GetRawValue().ToLower(System.Globalization.CultureInfo.InvariantCulture));
							}
							else if (option.IsNamed("MDNMessageId"))
							{
								if (option.IsValueless())
								{
									return IsPlatformSecurityEnabled();
								}
								SetMdnMessageId(option.GetRawValue());
							}
							else if (option.IsNamed("MDNMICAlgorithm"))
							{
								if (option.IsValueless())
								{
									return GetMdnMicAlgorithm().ToString() ?? "";
								}
								SetMdnMicAlgorithm(option.GetIntValue());
							}
							else if (option.IsNamed("MDNReportingUA"))
							{
								if (option.IsValueless())
								{
									return GetMdnReportingUa();
								}
								SetMdnReportingUa(option.GetRawValue());
							}
							else if (option.IsNamed("MDNSendingMode"))
							{
								if (option.IsValueless())
								{
									return GetMdnSendingMode().ToString() ?? "";
								}
								SetMdnSendingMode(option.GetIntValue());
							}
							else if (option.IsNamed("MDNWarning"))
							{
								if (option.IsValueless())
								{
									return GetMdnWarning();
								}
								SetMdnWarning(option.GetRawValue());
							}
							else if (option.IsNamed("ProcessingError"))
							{
								if (option.IsValueless())
								{
									return (processingErrorFlags != 0).ToString() ?? "";
								}
								if (option.GetBooleanValue())
								{
									processingErrorFlags |= 128;
								}
								else
								{
									processingErrorFlags = 0;
								}
							}
							else if (option.IsNamed("ProcessMIMEHeaders"))
							{
								if (option.IsValueless())
								{
									return processMimeHeaders.ToString() ?? "";
								}
								processMimeHeaders = option.GetBooleanValue();
							}
							else if (option.IsNamed("RequireAS2To"))
							{
								if (option.IsValueless())
								{
									return requiredAs2To;
								}
								requiredAs2To = option.GetRawValue();
							}
							else if (option.IsNamed("ReceiptSigningProtocol"))
							{
								if (option.IsValueless())
								{
									return GetReceiptSigningProtocol().ToString() ?? "";
								}
								SetReceiptSigningProtocol(option.GetIntValue());
							}
							else if (option.IsNamed("RequestFile"))
							{
								if (option.IsValueless())
								{
									return RequestFile ?? "";
								}
								RequestFile = option.GetRawValue();
							}
							else
							{
								if (option.IsNamed("RequestedMICAlgorithms") && option.IsValueless())
								{
									return GetRequestedMicAlgorithms();
								}
								if (option.IsNamed("RequestedSignatureProtocol") && option.IsValueless())
								{
									return GetSignatureProtocol();
								}
								if (option.IsNamed("RequireEncrypt"))
								{
									if (option.IsValueless())
									{
										return requireEncrypt.ToString() ?? "";
									}
									requireEncrypt = option.GetBooleanValue();
								}
								else if (option.IsNamed("RequireSign"))
								{
									if (option.IsValueless())
									{
										return requireSign.ToString() ?? "";
									}
									requireSign = option.GetBooleanValue();
								}
								else if (option.IsNamed("RequireOAEP"))
								{
									if (option.IsValueless())
									{
										return requireOaep.ToString() ?? "";
									}
									requireOaep = option.GetBooleanValue();
								}
								else if (option.IsNamed("RequirePSS"))
								{
									if (option.IsValueless())
									{
										return requirePss.ToString() ?? "";
									}
									requirePss = option.GetBooleanValue();
								}
								else if (option.IsNamed("SenderSignatureAlgorithm"))
								{
									if (option.IsValueless())
									{
										return GetSenderSignatureAlgorithm();
									}
									SetSenderSignatureAlgorithm(option.GetRawValue());
								}
								else
								{
									if (option.IsNamed("SenderSignatureScheme") && option.IsValueless())
									{
										return GetSenderSignatureScheme();
									}
									if (option.IsNamed("SignatureType") && option.IsValueless())
									{
										return GetSignatureType();
									}
									if (option.IsNamed("SignWithSecondary"))
									{
										if (option.IsValueless())
										{
											return signWithSecondary.ToString() ?? "";
										}
										signWithSecondary = option.GetBooleanValue();
									}
									else if (option.IsNamed("SMTPFrom"))
									{
										if (option.IsValueless())
										{
											return smtpFrom;
										}
										smtpFrom = option.GetRawValue();
									}
									else if (option.IsNamed("SMTPServer"))
									{
										if (option.IsValueless())
										{
											return smtpServer;
										}
										smtpServer = option.GetRawValue();
									}
									else if (option.IsNamed("SMTPSubject") || option.IsNamed("ResponseSubject"))
									{
										if (option.IsValueless())
										{
											return responseSubject;
										}
										responseSubject = option.GetRawValue();
									}
									else if (option.IsNamed("UseCryptoAPI"))
									{
										if (option.IsValueless())
										{
											return useCryptoApi.ToString() ?? "";
										}
										useCryptoApi = option.GetBooleanValue();
									}
									else if (option.IsNamed("UseStatusCodeOnly"))
									{
										if (option.IsValueless())
										{
											return useStatusCodeOnly.ToString() ?? "";
										}
										useStatusCodeOnly = option.GetBooleanValue();
									}
									else if (option.IsNamed("DecodeTempDirectory"))
									{
										if (option.IsValueless())
										{
											return decodeTempDirectory;
										}
										decodeTempDirectory = option.GetRawValue();
									}
									else if (option.IsNamed("CloseStreamAfterProcessing"))
									{
										if (option.IsValueless())
										{
											return closeStreamAfterProcessing.ToString() ?? "";
										}
										closeStreamAfterProcessing = option.GetBooleanValue();
									}
									else if (option.IsNamed("BufferRequest"))
									{
										if (option.IsValueless())
										{
											return bufferRequest.ToString() ?? "";
										}
										bufferRequest = option.GetBooleanValue();
									}
									else if (option.IsNamed("EncodedMessageId"))
									{
										if (option.IsValueless())
										{
											return EncodedMessageId ?? "";
										}
										EncodedMessageId = option.GetRawValue();
									}
									else if (option.IsNamed("HashLogNames"))
									{
										if (option.IsValueless())
										{
											return hashLogNames.ToString() ?? "";
										}
										hashLogNames = option.GetBooleanValue();
									}
									else if (option.IsNamed("QuoteEncodedMessageId"))
									{
										if (option.IsValueless())
										{
											return quoteEncodedMessageId.ToString() ?? "";
										}
										quoteEncodedMessageId = option.GetBooleanValue();
									}
									else if (option.IsNamed("DetectDuplicates"))
									{
										if (option.IsValueless())
										{
											return detectDuplicates.ToString() ?? "";
										}
										detectDuplicates = option.GetBooleanValue();
									}
									else if (option.IsNamed("DetectDuplicatesFolder"))
									{
										if (option.IsValueless())
										{
											return detectDuplicatesFolder;
										}
										detectDuplicatesFolder = option.GetRawValue();
									}
									else if (option.IsNamed("WarnOnMDNFailure"))
									{
										if (option.IsValueless())
										{
											return warnOnMdnFailure.ToString() ?? "";
										}
										warnOnMdnFailure = option.GetBooleanValue();
									}
									else if (option.IsNamed("NormalizeMIC"))
									{
										if (option.IsValueless())
										{
											return normalizeMic.ToString() ?? "";
										}
										normalizeMic = option.GetBooleanValue();
									}
									else if (option.IsNamed("LogDebug"))
									{
										if (option.IsValueless())
										{
											return Logger.GetEnabled().ToString() ?? "";
										}
										Logger.SetEnabled(option.GetBooleanValue());
									}
									else if (option.IsNamed("LogHeadersToSeparateFile"))
									{
										if (option.IsValueless())
										{
											return logHeadersToSeparateFile.ToString() ?? "";
										}
										logHeadersToSeparateFile = option.GetBooleanValue();
									}
									else if (option.IsNamed("LogFilename"))
									{
										if (option.IsValueless())
										{
											return GetLogFileName();
										}
										SetLogFileName(option.GetRawValue());
									}
									else
									{
										if (option.IsNamed("ETag") && option.IsValueless())
										{
											string text = GetETag();
											if (text != null)
											{
												return text;
											}
											return "";
										}
										if (option.IsNamed("CEMCertDir"))
										{
											if (option.IsValueless())
											{
												return GetCemCertDir();
											}
											SetCemCertDir(option.GetRawValue());
										}
										else if (option.IsNamed("InvalidFilenameMDNAction"))
										{
											if (option.IsValueless())
											{
												return invalidFilenameMdnAction.ToString() ?? "";
											}
											invalidFilenameMdnAction = option.GetIntValue();
										}
										else if (option.IsNamed("SignerCertType"))
										{
											if (option.IsValueless())
											{
												return signerCertType.ToString() ?? "";
											}
											signerCertType = option.GetIntValue();
										}
										else if (option.IsNamed("CertificateType"))
										{
											if (option.IsValueless())
											{
												return certificateType.ToString() ?? "";
											}
											certificateType = option.GetIntValue();
										}
										else if (option.IsNamed("SSLAcceptServerCertType"))
										{
											if (option.IsValueless())
											{
												return sslAcceptServerCertType.ToString() ?? "";
											}
											sslAcceptServerCertType = option.GetIntValue();
										}
										else
										{
											if (option.IsNamed("RequestType") && option.IsValueless())
											{
												return requestType.ToString() ?? "";
											}
											if (option.IsNamed("CEMRequestId") && option.IsValueless())
											{
												return certExchange.GetRequestId();
											}
											if (option.IsNamed("CustomData"))
											{
												if (option.IsValueless())
												{
													return customData;
												}
												customData = option.GetRawValue();
											}
											else if (option.IsNamed("OverwriteCEMCerts"))
											{
												if (option.IsValueless())
												{
													return overwriteCemCerts.ToString() ?? "";
												}
												overwriteCemCerts = option.GetBooleanValue();
											}
											else if (option.IsNamed("MDNDisposition"))
											{
												if (option.IsValueless())
												{
													return mdnDisposition;
												}
												mdnDisposition = option.GetRawValue();
											}
											else if (option.IsNamed("FilenameSource"))
											{
												if (option.IsValueless())
												{
													return filenameSource.ToString() ?? "";
												}
												filenameSource = option.GetIntValue();
											}
											else if (option.IsNamed("ProxyAuthorization") || option.IsNamed("ProxyAuthScheme") || option.IsNamed("ProxyPassword") || option.IsNamed("ProxyPort") || option.IsNamed("ProxyServer") || option.IsNamed("ProxySSL") || option.IsNamed("ProxyUser") || option.IsNamed("FirewallData") || option.IsNamed("InBufferSize") || option.IsNamed("OutBufferSize") || option.IsNamed("SSLEnabledProtocols") || option.IsNamed("UseIPv6") || option.IsNamed("FollowRedirects") || option.IsNamed("UserAgent") || option.IsNamed("UsePlatformHTTPClient") || option.IsNamed("HttpVersion") || option.IsNamed("ReuseSSLSession") || option.IsNamed("SSLCipherStrength") || option.IsNamed("SSLIncludeCertChain") || option.IsNamed("SSLSecurityFlags") || option.IsNamed("SSLEnabledCipherSuites") || option.IsNamed("TLS12SignatureAlgorithms") || option.IsNamed("TLS12SupportedGroups") || option.IsNamed("TLS13SupportedGroups") || option.IsNamed("TLS13KeyShareGroups") || option.IsNamed("TLS13SignatureAlgorithms"))
											{
												httpClient.ApplyConfigProperty(option);
											}
											else if (option.IsNamed("AsyncMDNTimeout"))
											{
												if (option.IsValueless())
												{
													return httpClient.GetTimeoutSeconds().ToString() ?? "";
												}
												httpClient.SetTimeoutSeconds(option.GetIntValue());
											}
											else if (option.IsNamed("From"))
											{
												if (option.IsValueless())
												{
													return httpClient.GetFrom();
												}
												httpClient.SetFrom(option.GetRawValue());
											}
											else if (option.IsNamed("WrapDigestInfo"))
											{
												if (option.IsValueless())
												{
													return wrapDigestInfo.ToString() ?? "";
												}
												wrapDigestInfo = option.GetBooleanValue();
											}
											else if (option.IsNamed("UsePSS"))
											{
												if (option.IsValueless())
												{
													return usePss.ToString() ?? "";
												}
												usePss = option.GetBooleanValue();
											}
											else if (option.IsNamed("AlternateCharsetNames"))
											{
												if (option.IsValueless())
												{
													return alternateCharsetNames ?? "";
												}
												alternateCharsetNames = option.GetRawValue();
											}
											else if (option.IsNamed("UsePrintWriter"))
											{
												if (option.IsValueless())
												{
													return usePrintWriter.ToString() ?? "";
												}
												usePrintWriter = option.GetBooleanValue();
											}
											else if (option.IsNamed("AcceptAnyHashAlgorithm"))
											{
												if (option.IsValueless())
												{
													return acceptAnyHashAlgorithm.ToString() ?? "";
												}
												acceptAnyHashAlgorithm = option.GetBooleanValue();
											}
											else if (option.IsNamed("RequiredSignatureAlgorithms"))
											{
												if (option.IsValueless())
												{
													return requiredSignatureAlgorithms ?? "";
												}
												requiredSignatureAlgorithms = option.GetRawValue();
											}
											else if (option.IsNamed("ProcessChunkedEncoding"))
											{
												if (option.IsValueless())
												{
													return processChunkedEncoding.ToString() ?? "";
												}
												processChunkedEncoding = option.GetBooleanValue();
											}
											else if (option.IsNamed("ReceivedFileHash"))
											{
												if (option.IsValueless())
												{
													return StringHelper.ToText(receivedMic);
												}
												receivedMic = StringHelper.FromHexString(option.GetRawValue());
											}
											else if (option.IsNamed("SignerCACert"))
											{
												if (option.IsValueless())
												{
													return "";
												}
												string caCert = option.GetRawValue();
												if (caCert.StartsWith("+", StringComparison.Ordinal))
												{
													signerCaCerts.Add(StringHelper.Substring(caCert, 1));
												}
												else
												{
													signerCaCerts.Clear();
													signerCaCerts.Add(caCert);
												}
											}
											else
											{
												// This branch returns on its own after setting the
												// value, so the shared empty return below is not
												// reached.
												if (option.IsNamed("LazyCreateLogFile"))
												{
													if (option.IsValueless())
													{
														return Logger.GetCreateOnOpen().ToString() ?? "";
													}
													Logger.SetCreateOnOpen(option.GetBooleanValue());
													return "";
												}
												return base.ApplyConfigProperty(option);
											}
										}
									}
								}
							}
						}
					}
				}
			}
			return "";
		}

		/// <summary>
		/// Stores the HTTPS server certificate accepted for asynchronous MDN posts in the slot
		/// chosen by sslAcceptServerCertType. ForwardBlob checks both slots; SendAsyncMdn gives the
		/// client only the default slot.
		/// </summary>
		public void SetRolloverCert(CertificateManager2 value)
		{
			if (sslAcceptServerCertType == 1)
			{
				sslAcceptServerCertType1 = value;
			}
			else
			{
				sslAcceptServerCert = value;
			}
		}

		public CertificateManager2 GetRolloverCert()
		{
			if (sslAcceptServerCertType == 1)
			{
				return sslAcceptServerCertType1;
			}
			return sslAcceptServerCert;
		}

		/// <summary>
		/// One-line forwarders that give other names to the certificate, receipt, firewall and
		/// header accessors above.
		/// </summary>
		public void w(CertificateManager2 value) { SetCertificate(value); }
		public void Q(CertificateManager2 value) { SetRolloverCertificate(value); }
		public void DQ(CertificateManager2 value) { SetSignerCert(value); }
		public CertificateManager2 wG() { return GetSignerCert(); }
		public void Y(CertificateManager2 value) { SetSslCert(value); }
		public DispositionReceipt wO() { return GetReceipt(); }
		public FirewallSettings HI() { return GetFirewall(); }
		public ObjectList wa() { return GetRequestHeaders(); }
		public void SetSigningCert(CertificateManager2 value) { SetCertificate(value); }
		public void SetReceiptCertificate(CertificateManager2 value) { SetSignerCert(value); }
		public CertificateManager2 GetReceiptCertificate() { return GetSignerCert(); }
		public ObjectList GetHeaderList() { return GetRequestHeaders(); }

		public string GetRestartDirectory()
		{
			return restartDirectory;
		}

		public void SetRestartDirectory(string value)
		{
			restartDirectory = value;
		}

		/// <summary>
		/// Loads partner or self settings through ProfileStore and copies the relevant ones onto
		/// this receiver; see ApplyProfile.
		/// </summary>
		public void LoadProfile(string path)
		{
			ProfileStore profile = new ProfileStore(null, this);
			profile.LoadAggregate(path);
			ApplyProfile(profile);
		}

		/// <summary>
		/// Progress, message, warning and count notifications from helper components are
		/// deliberately ignored.
		/// </summary>
		public void OnProgress(int code, string message)
		{
		}

		public void OnMessage(string text, int code, string message)
		{
		}

		public void OnWarning(int code, string message)
		{
		}

		public void ForwardCount(int count)
		{
		}

		public override void WriteTokenCode(int code, string message)
		{
			if (listener != null)
			{
				listener.WriteResourceCode(code, message);
			}
		}

		/// <summary>
		/// Certificate-exchange requests and responses are reported to the listener with the
		/// request id and the sender's AS2 name.
		/// </summary>
		public void OnCemRequest(string requestId, string sender)
		{
			if (listener != null)
			{
				listener.WriteResourcePair(requestId, sender);
			}
		}

		public void OnCemResponse(string requestId, string sender)
		{
			if (listener != null)
			{
				listener.WriteResourceName(requestId, sender);
			}
		}

		/// <summary>
		/// The listener may change the duplicate verdict through a one-element array. With action
		/// 1, only the first of duplicate, illegal and empty becomes an MDN warning. With action 2,
		/// the first matching case sets bit 256, 512 or 1024 and throws, unless
		/// errorProcessingFlags lets processing continue. Certificate-exchange messages skip these
		/// checks.
		/// </summary>
		public void WriteHeaderFlags(string name, string path, bool isEmpty, bool isIllegal, bool isDuplicate)
		{
			bool[] array = new bool[1] { isDuplicate };
			CheckFileName(name, path, array);
			isDuplicate = array[0];
			if (!isCertExchange && invalidFilenameMdnAction != 0)
			{
				if (invalidFilenameMdnAction == 1)
				{
					if (isDuplicate)
					{
						SetMdnWarning("Duplicate-filename-encountered, unique filename generated");
						if (ShouldLog(StatusTag))
						{
							Logger.WriteText(".log", "Duplicate document detected, unique filename generated.\r\n");
						}
					}
					else if (isIllegal)
					{
						SetMdnWarning("Illegal filename, unique filename generated");
						if (ShouldLog(StatusTag))
						{
							Logger.WriteText(".log", "Illegal filename, unique filename generated.\r\n");
						}
					}
					else if (isEmpty)
					{
						SetMdnWarning("Filename for payload not provided, unique filename generated");
						if (ShouldLog(StatusTag))
						{
							Logger.WriteText(".log", "Filename for payload not provided, unique filename generated.\r\n");
						}
					}
				}
				else if (invalidFilenameMdnAction == 2 && isDuplicate)
				{
					processingErrorFlags |= 256;
					if ((errorProcessingFlags & 0x100) == 0)
					{
						throw new SmimeFailure(776, "Duplicate filename.");
					}
				}
				else if (invalidFilenameMdnAction == 2 && isIllegal)
				{
					processingErrorFlags |= 512;
					if ((errorProcessingFlags & 0x200) == 0)
					{
						throw new SmimeFailure(777, "Do not accept illegal filename.");
					}
				}
				else if (invalidFilenameMdnAction == 2 && isEmpty)
				{
					processingErrorFlags |= 1024;
					if ((errorProcessingFlags & 0x400) == 0)
					{
						throw new SmimeFailure(778, "Do not accept empty filename.");
					}
				}
			}
		}

		/// <summary>
		/// The one-element array acts as an in-out flag that the listener may set.
		/// </summary>
		public void CheckFileName(string name, string path, bool[] duplicate)
		{
			if (listener != null)
			{
				listener.WriteResourceFlags(name, path, duplicate);
			}
		}

		public void WriteBlockEntry(string name, string value, string type, string extra)
		{
			if (listener != null)
			{
				listener.WriteResourceEntry(name, value, type, extra);
			}
		}

		/// <summary>
		/// After the listener handles a buffer, the filter's accepted signer certificates are
		/// refreshed because the listener may have set one. UpdateSignerCerts needs smimeFilter to
		/// exist.
		/// </summary>
		public void WriteBlockBuffer(string name, string value, string type, byte[] data)
		{
			if (listener != null)
			{
				listener.WriteResourceBuffer(name, value, type, data);
				UpdateSignerCerts();
			}
		}

		public void OnNameResolved(string name, string address)
		{
		}

		public void OnFileTransferred(int code, string name, string path)
		{
		}

		public void OnPermissionsChanged(string name, bool[] flags)
		{
		}

		public void OnHandshakeCompleted(string protocol, string cipher, string hash, string exchange, string certificateText, bool accepted)
		{
		}

		public void ForwardLimit(int limit)
		{
		}

		public void OnDirectoryListed(string directory, int count, string entry)
		{
		}

		public void ForwardChunk(int direction, long position, int length, byte[] data)
		{
		}

		public void ForwardMessage(string message)
		{
			if (listener != null)
			{
				((IBaseWriter2)listener).ForwardMessage(message);
			}
		}

		/// <summary>
		/// accept[0] becomes true when the presented certificate's bytes equal the public bytes of
		/// either stored SSL server certificate. The listener still sees the array afterwards and
		/// can change the decision.
		/// </summary>
		public void ForwardBlob(byte[] certBytes, string subject, string issuer, string status, bool[] accept)
		{
			if (sslAcceptServerCert != null && StringHelper.BytesEqual(certBytes, sslAcceptServerCert.GetPublicBytes()))
			{
				accept[0] = true;
			}
			if (!accept[0] && sslAcceptServerCertType1 != null && StringHelper.BytesEqual(certBytes, sslAcceptServerCertType1.GetPublicBytes()))
			{
				accept[0] = true;
			}
			if (listener != null)
			{
				((IBaseWriter2)listener).ForwardBlob(certBytes, subject, issuer, status, accept);
			}
		}

		public virtual void OnData(string type, byte[] data)
		{
			if (listener != null)
			{
				listener.WriteResourceBytes(type, data);
			}
		}

		/// <summary>
		/// Delivers a finished receipt to the sender's Receipt-Delivery-Option URL. The http check
		/// ignores case and covers https; "mailto:" must be in lower case. Any other scheme throws,
		/// naming ReceiptDeliveryOption rather than the url argument. Missing url, receipt or
		/// headers throw 772.
		/// </summary>
		public void SendAsyncMdn(string url, byte[] receipt, string headers)
		{
			if (url == null)
			{
				throw new PgpException(772, "Could not send Async MDN: you must specify the URL.");
			}
			if (receipt == null || receipt.Length == 0)
			{
				throw new PgpException(772, "Could not send Async MDN: you must specify the receipt to be sent.");
			}
			if (headers == null || headers.Length == 0)
			{
				throw new PgpException(772, "Could not send Async MDN: you must specify the receipt headers to be sent.");
			}
			if (url.ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith("http", StringComparison.Ordinal))
			{
				try
				{
					if (httpClient == null)
					{
						httpClient = CreateHttpClient(this, SyncLock);
					}
					// Copies this component's RecordToFile setting onto the HTTP client so the
					// outgoing post is recorded the same way.
					httpClient.ApplyConfig("RecordToFile=" + ApplyConfig("RecordToFile"));
					// Credentials are applied only when a user name is configured, so an empty
					// User means an unauthenticated post.
					if (asyncUser != null && !StringHelper.EqualsIgnoreCase(asyncUser, ""))
					{
						httpClient.SetAuthScheme(authScheme);
						httpClient.SetUserName(asyncUser);
						httpClient.SetPassword(asyncPassword);
					}
					httpClient.SetAcceptAnyServerCert(acceptAnyServerCert);
					httpClient.SetTrustedCertificate(sslAcceptServerCert);
					httpClient.SetServerCertificate(sslCert);
					httpClient.SetProxySettings(firewall);
					// A failure while building the Date header is ignored, and the receipt is then
					// posted without one.
					try
					{
						headers = headers + "Date: " + As2Sender.GetMethodOverride() + "\r\n";
					}
					catch (Exception)
					{
					}
					httpClient.SetOtherHeaders(headers);
					httpClient.SetPostData(receipt);
				}
				catch (Exception ex)
				{
					string text = "Could not configure asynchronous post: " + PgpException.GetMessage(ex);
					throw new PgpException(762, text);
				}
				try
				{
					// A URL containing "%" is decoded before use.
					if (url.Contains("%"))
					{
						url = StringHelper.DecodeTextByCode(3, url);
					}
					httpClient.ParseIntLenient(url);
					return;
				}
				catch (Exception ex2)
				{
					string postError = "Unable to post asynchronous receipt: " + PgpException.GetMessage(ex2);
					throw new PgpException(762, postError);
				}
			}
			if (url.StartsWith("mailto:", StringComparison.Ordinal))
			{
				if (smtpServer.Equals(""))
				{
					throw new PgpException(761, "Could not mail asynchronous receipt: you must specify a mail server.");
				}
				if (smtpFrom.Equals(""))
				{
					throw new PgpException(761, "Could not mail asynchronous receipt: you must specify smtpFrom.");
				}
				try
				{
					// Removes the seven-character "mailto:" prefix, leaving the recipient address.
					string toAddress = StringHelper.Substring(url, 7);
					MailSender mailSender = new MailSender(null, this);
					mailSender.SetRemoteHost(smtpServer);
					mailSender.SetSender(smtpFrom);
					mailSender.SetExtraHeaders(headers);
					mailSender.SetMessageBytes(receipt);
					mailSender.SetToAddresses(toAddress);
					mailSender.Send();
					return;
				}
				catch (PgpException ex3)
				{
					string mailError = "Could not mail asynchronous receipt: " + ex3.GetErrorMessage();
					throw new PgpException(761, mailError);
				}
			}
			string message = "Unrecognized value for ReceiptDeliveryOption: " + ReceiptDeliveryOption;
			throw new PgpException(SecurityProvider.PlatformUnavailableError, message);
		}

		public virtual void ThrowNoResponse()
		{
			throw new PgpException(721, "There is no HTTP environment in which to send a response.");
		}

		/// <summary>
		/// Searches for the parameter name without regard to case, then reads the original text
		/// from just after the name to the nearest of any terminator characters, or to the end. For
		/// example, "a; MICALG=sha1;x" with name "micalg=" and terminators ";\r" returns "sha1". A
		/// missing name returns "".
		/// </summary>
		private static string ExtractParameter(string text, int start, string name, string terminators)
		{
			int nameIndex = text.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf(name.ToLower(System.Globalization.CultureInfo.InvariantCulture), start, StringComparison.Ordinal);
			if (nameIndex == -1)
			{
				return "";
			}
			int valueStart = nameIndex + name.Length;
			int valueEnd = text.Length;
			for (int termIndex = 0; termIndex < terminators.Length; termIndex++)
			{
				int termPosition = text.IndexOf(terminators[termIndex], valueStart);
				if (termPosition != -1 && valueEnd > termPosition)
				{
					valueEnd = termPosition;
				}
			}
			return StringHelper.Substring(text, valueStart, valueEnd);
		}

		/// <summary>
		/// Always throws in this class, so Process cannot resume an upload without an HTTP
		/// environment supplied elsewhere.
		/// </summary>
		private void SendRestartResponse(long length)
		{
			throw new PgpException(721, "There is no HTTP environment in which to send a response.");
		}

		/// <summary>
		/// Returns per-message state and settings to their defaults and rebuilds the request
		/// context and HTTP client, which drops proxy and TLS options set earlier. Fields not
		/// listed, such as certificateType, signerCertType, rolloverCert, invalidFilenameMdnAction
		/// and customData, keep their values.
		/// </summary>
		public virtual void ResetState()
		{
			requireSign = false;
			requireEncrypt = false;
			requirePss = false;
			requireOaep = false;
			useStatusCodeOnly = false;
			decodeQuotedPrintable = true;
			decodeTempDirectory = "";
			encryptionAlgorithm = "";
			encryptionPaddingScheme = "";
			incomingDirectory = "";
			processingWarnings = "";
			mdnMessageId = null;
			requiredAs2To = "";
			restartDirectory = "";
			requestStream = null;
			FallbackRequest = null;
			requestHandled = false;
			asyncMdnClientAuth = false;
			asyncUser = "";
			asyncPassword = "";
			authScheme = 0;
			autoRespond = true;
			assumeEncrypted = false;
			assumeSigned = false;
			RequestFile = "";
			logOptions = AllTag;
			MdnMicAlgorithm = 0;
			ReceiptSigningProtocol = 0;
			MdnSendingMode = 0;
			CompressionFormat = 0;
			receivedMic = null;
			isMultipartRelated = false;
			AS2Version = "1.2";
			SenderId = "";
			ReceiverId = "";
			IncomingVersion = "";
			EncodedMessageId = "";
			MessageId = "";
			DispositionNotificationTo = "";
			ReceiptDeliveryOption = "";
			Subject = "";
			SignatureProtocol = "";
			MicAlgorithm = "";
			SenderSignatureAlgorithm = "";
			SenderSignatureScheme = "";
			Logger.Reset();
			Logger.SetDirectoryPattern("");
			Logger.SetResolvedDirectory("");
			OutgoingReceipt = null;
			extraMdnFieldNames = new ObjectList();
			extraMdnFieldValues = new ObjectList();
			mdnWarning = "";
			mdnReportingUa = "";
			errorProcessingFlags = 0;
			errorReportingFlags = 0;
			processingErrorFlags = 32768;
			acceptAnySignerCert = false;
			certificate = null;
			certificateType1 = null;
			certificateType2 = null;
			secondaryCert = null;
			signerCert = null;
			signerCertType1 = null;
			sslCert = null;
			sslAcceptServerCert = null;
			sslAcceptServerCertType1 = null;
			acceptAnyServerCert = false;
			signWithSecondary = false;
			processMimeHeaders = true;
			hashLogNames = false;
			detectDuplicates = false;
			warnOnMdnFailure = false;
			encryptionType = "";
			signatureType = "";
			fileName = "";
			payloadFileName = "";
			signatureInfo = new SignatureInfo();
			dataDirectory = null;
			contentType = "";
			responseSubject = "Message Disposition Notification";
			smtpServer = "";
			smtpFrom = "";
			debugInfo = "";
			inSituMyId = "";
			inSituRequestDir = "";
			inSituLogDir = "";
			inSituStatusDir = "";
			inSituArchiveDir = "";
			inSituPayloadDir = "";
			MessageBody = new ObjectList();
			EmptyBody = SecurityProvider.EmptyBytes;
			useCryptoApi = false;
			as2FromHeader = "AS2-From";
			as2ToHeader = "AS2-To";
			as2VersionHeader = "AS2-Version";
			ediintFeaturesHeader = "EDIINT-Features";
			closeStreamAfterProcessing = true;
			bufferRequest = true;
			firewall = new FirewallSettings();
			httpClient = null;
			requestContext = null;
			smimeFilter = null;
			normalizeMic = false;
			requestContext = new HttpRequestContext(SyncLock);
			httpClient = CreateHttpClient(this, SyncLock);
			signerCaCerts.Clear();
		}

		/// <summary>
		/// Returns quietly only when an MDN was requested and no asynchronous delivery option was
		/// given, meaning a synchronous receipt was asked for; every other case throws 721.
		/// </summary>
		public void CheckResponse()
		{
			if (DispositionNotificationTo != null && DispositionNotificationTo.Length > 0 && ReceiptDeliveryOption.Equals(""))
			{
				return;
			}
			throw new PgpException(721, "There is no HTTP environment in which to send a response.");
		}

		private void UpdateSignerCerts()
		{
			ObjectList certs = new ObjectList();
			if (signerCert != null)
			{
				certs.Add(signerCert);
			}
			if (signerCertType1 != null)
			{
				certs.Add(signerCertType1);
			}
			smimeFilter.SetRecipientCertificates(certs);
		}

		/// <summary>
		/// Decrypts, decompresses and verifies the body through a new S/MIME filter, writing the
		/// decoded payload to output or to a file. Each failure becomes a flag bit and possibly an
		/// exception, but the layer information is still recorded before that exception is thrown.
		/// The signer-trust decision and the MIC are handled afterwards.
		/// </summary>
		private void ProcessSecuredContent(ByteStream2 output)
		{
			smimeFilter = new SmimeMessageFilter((IBlockWriter)this, SyncLock, output, true, requireEncrypt, requireSign);
			smimeFilter.SetDisposeFlag(HasPendingWork());
			string text = GetMicAlgorithm();
			bool hasMicAlgorithm = !text.Equals("");
			smimeFilter.SetPendingContentOutput(true);
			// The digest code is 0 when no MIC algorithm applies; for example, MdnMicAlgorithm 4
			// gives "" and therefore 0.
			smimeFilter.SetDigestAlgorithm(hasMicAlgorithm ? GetDigestAlgorithmCode(text) : 0);
			smimeFilter.SetSigningCertificate(certificate);
			smimeFilter.SetRolloverCertificate(rolloverCert);
			UpdateSignerCerts();
			smimeFilter.SetKeepDecodedContent(decodeQuotedPrintable);
			// The filter writes decoded output to the temporary decode directory when one is set,
			// otherwise straight into incomingDirectory.
			smimeFilter.SetOutputFileName((decodeTempDirectory.Length > 0) ? decodeTempDirectory : incomingDirectory);
			smimeFilter.SetStrictChain(normalizeMic);
			smimeFilter.SetMaxOutputSize(filenameSource);
			smimeFilter.SetLogger((IStreamBuffer)(ShouldLog(PayloadTag) ? Logger : null));
			smimeFilter.SetSynchronizeEvents(acceptAnyHashAlgorithm);
			smimeFilter.ApplyConfig(requiredSignatureAlgorithms);
			smimeFilter.SetDecodeChunked(processChunkedEncoding);
			PgpException error = null;
			try
			{
				smimeFilter.ProcessMessage(GetRequestHeaderText(), requestStream);
				if (closeStreamAfterProcessing)
				{
					smimeFilter.FlushOutput();
				}
				// The type is checked in the filter's inner headers, which only exist once the
				// outer layers are removed.
				isCertExchange = smimeFilter.GetCurrentHeaders().IndexOf("application/ediint-cert-exchange+xml", StringComparison.Ordinal) >= 0;
				if (!isCertExchange)
				{
					payloadFileName = (fileName = smimeFilter.UpdateDelayClock());
					signatureInfo.SetData(smimeFilter.IsReady());
					signatureInfo.SetContentType(smimeFilter.GetContentName());
					signatureInfo.SetName(smimeFilter.StartTimeoutClock());
					signatureInfo.SetContentId(payloadFileName);
					signatureInfo.SetFilePath(fileName);
					// Renames the payload charset. With alternateCharsetNames
					// "utf8:utf-8;latin1:iso-8859-1" and a received charset "UTF8", the
					// lower-cased pair "utf8:utf-8" matches and the charset becomes "utf-8".
					// Everything is lower-cased first, so replacements are stored in lower case.
					if (!StringHelper.IsEmpty(alternateCharsetNames) && !StringHelper.IsEmpty(signatureInfo.GetCharset()))
					{
						string charsetAliases = alternateCharsetNames.ToLower(System.Globalization.CultureInfo.InvariantCulture);
						string charset = signatureInfo.GetCharset().ToLower(System.Globalization.CultureInfo.InvariantCulture);
						if (charsetAliases.Contains(charset))
						{
							string[] aliases = StringHelper.Tokenize(charsetAliases, ";", true);
							foreach (string alias in aliases)
							{
								if (alias.StartsWith(charset + ":", StringComparison.Ordinal))
								{
									signatureInfo.SetCharset(alias.Substring(charset.Length + 1));
									break;
								}
							}
						}
					}
				}
			}
			catch (PgpException ex)
			{
				// Reads the rest of a recorded request after a failure so that the request log
				// still holds the whole body.
				if (requestStream is RecordingStream)
				{
					try
					{
						byte[] drainBuffer = new byte[SecurityProvider.FlagMedium];
						while (requestStream.qk(drainBuffer) > 0)
						{
						}
					}
					catch (Exception)
					{
					}
				}
				try
				{
					smimeFilter.FlushOutput();
				}
				catch (Exception)
				{
				}
				// Deletes any partly written output file so that a failed message leaves no
				// payload behind.
				if (decodeTempDirectory.Length > 0 || incomingDirectory.Length > 0)
				{
					if (smimeFilter.UpdateDelayClock().Length > 0)
					{
						new FilePath(smimeFilter.UpdateDelayClock()).Delete();
					}
				}
				string message = ex.GetErrorMessage();
				int code = ex.GetErrorCode();
				// Maps the failure type to a flag bit: 1 decryption, 2 decompression, 8
				// authentication, 4 integrity, 2048 file write, 128 anything else. Code 447 is
				// reported as missing data, and its flags can be suppressed through
				// errorProcessingFlags. A non-447 decryption or decompression error always becomes
				// an exception.
				if (ex is EncodingException)
				{
					if (code == 447)
					{
						processingErrorFlags |= 1;
						if ((errorProcessingFlags & 1) == 0)
						{
							error = new PgpException(ex, 712, "Unable to decrypt data: Missing data (check content-length).");
						}
					}
					else
					{
						processingErrorFlags |= 1;
						error = new PgpException(ex, 712, message);
					}
				}
				else if (ex is DecodingException)
				{
					processingErrorFlags |= 2;
					error = new PgpException(ex, 712, message);
				}
				else if (ex is ValidationException)
				{
					if (code == ErrorCodes.ErrorCode201)
					{
						processingErrorFlags |= 8;
						if ((errorProcessingFlags & 8) == 0)
						{
							error = new PgpException(ex, 731, "Unable to authenticate signature: " + message);
						}
					}
					else if (code == 447)
					{
						processingErrorFlags |= 4;
						if ((errorProcessingFlags & 4) == 0)
						{
							error = new PgpException(ex, 732, "Unable to verify content integrity: Missing data (check content-length).");
						}
					}
					else if (code == 304)
					{
						processingErrorFlags |= 2048;
						if ((errorProcessingFlags & 0x800) == 0)
						{
							error = new PgpException(ex, 304, "Unable to write incoming file: " + message);
						}
					}
					else
					{
						processingErrorFlags |= 4;
						if ((errorProcessingFlags & 4) == 0)
						{
							error = new PgpException(ex, 732, "Unable to verify content integrity: " + message);
						}
					}
				}
				else if (ex is SmimeFailure)
				{
					// A file-name rejection from WriteHeaderFlags already has its flag set, so it
					// passes through unchanged.
					error = ex;
				}
				else
				{
					processingErrorFlags |= 128;
					error = new PgpException(ex);
				}
			}
			// Encryption, compression and signature details are read even after a failure, so
			// logs, InSitu reports and the receipt describe the layers found.
			if (smimeFilter.GetEncryptedHeaders().Length > 0)
			{
				encryptionAlgorithm = smimeFilter.GetCharsetModeValue();
				encryptionPaddingScheme = smimeFilter.IsLegacyPlatformSecurity();
				encryptionType = "application/pkcs7-mime";
			}
			if (smimeFilter.GetDelay().Length > 0)
			{
				CompressionFormat = 1;
			}
			string outerHeaders = smimeFilter.ThrowPendingErrors();
			if (outerHeaders.Length > 0)
			{
				SenderSignatureAlgorithm = smimeFilter.GetSignatureAlgorithm();
				SenderSignatureScheme = smimeFilter.GetSignatureDigestAlgorithm();
				int signedIndex = outerHeaders.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("multipart/signed", StringComparison.Ordinal);
				// The search must find "multipart/signed" past the first character of the header
				// text; a match at index 0 counts as unsigned.
				if (signedIndex > 0)
				{
					signatureType = ExtractParameter(outerHeaders, signedIndex, "protocol=\"", "\"");
					// Without a configured signer certificate, the signer's own certificate is
					// adopted when AcceptAnySignerCert is on, or when one of signerCaCerts
					// verifies it. Otherwise flag 128 is set and error 731 is raised, unless an
					// earlier error is already pending.
					if (signerCert == null && signerCertType1 == null && acceptAnySignerCert)
					{
						signerCert = smimeFilter.GetVerifierSigningCertificate();
					}
					else if (signerCert == null && signerCertType1 == null && !acceptAnySignerCert)
					{
						if (IsTrustedSigner(smimeFilter.GetVerifierSigningCertificate()))
						{
							signerCert = smimeFilter.GetVerifierSigningCertificate();
						}
						else
						{
							processingErrorFlags |= 128;
							if (error == null)
							{
								string message2 = "Unable to authenticate signature: a signature was found in the request and SignerCert was not specified.";
								error = new PgpException(731, message2);
							}
						}
					}
				}
			}
			// The error is thrown only after the layer details above have been recorded.
			if (error != null)
			{
				throw error;
			}
			receivedMic = smimeFilter.IsWindowsPlatform();
			ObjectList headers = new ObjectList();
			HeaderBlock.ParseInto(headers, smimeFilter.GetCurrentHeaders());
			string innerContentType = SmimeMessage.FormatHeaderCollection(headers, "Content-Type");
			// A multipart/related inner body makes ParseRequest split it into a main payload and
			// attachments.
			if (innerContentType.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("multipart/related", StringComparison.Ordinal) != -1)
			{
				isMultipartRelated = true;
			}
			if (innerContentType.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("disposition-notification", StringComparison.Ordinal) != -1)
			{
				processingWarnings += "WARNING!!! This looks like an AsyncMDN, please ensure your partner is posting to the correct URL.";
			}
			if (isCertExchange)
			{
				ProcessCertExchange(smimeFilter.IsReady(), smimeFilter.GetCurrentHeaders());
			}
		}

		/// <summary>
		/// Returns true when any configured CA certificate verifies the signer certificate's
		/// signature. An entry that fails to load or verify is skipped, and null input returns
		/// false.
		/// </summary>
		private bool IsTrustedSigner(CertificateManager2 signer)
		{
			if (signerCaCerts == null || signer == null)
			{
				return false;
			}
			for (int i = 0; i < signerCaCerts.GetCount(); i++)
			{
				string text = (string)signerCaCerts.Get(i);
				CertificateManager2 caCert = new CertificateManager2(7, text, "", "*");
				try
				{
					if (CertificateEncoding.VerifyCertificateSignature(signer.GetRawCertBytes(), caCert.GetRawCertBytes()))
					{
						return true;
					}
				}
				catch (Exception)
				{
				}
			}
			return false;
		}

		/// <summary>
		/// Maps a MIC name to the filter's digest code: sha1 1, md5 2, sha-224 3, sha-256 4,
		/// sha-384 5, sha-512 6; any other name is 0. Names must use the hyphenated forms
		/// GetMicAlgorithm returns.
		/// </summary>
		private int GetDigestAlgorithmCode(string algorithm)
		{
			if (algorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("sha1"))
			{
				return 1;
			}
			if (algorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("md5"))
			{
				return 2;
			}
			if (algorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("sha-256"))
			{
				return 4;
			}
			if (algorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("sha-384"))
			{
				return 5;
			}
			if (algorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("sha-512"))
			{
				return 6;
			}
			if (algorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("sha-224"))
			{
				return 3;
			}
			return 0;
		}

		/// <summary>
		/// Loads the request headers from the stream if none were supplied. Bytes are gathered
		/// until a CRLF directly follows another CRLF. For "A: b\r\n\r\n", the first CRLF sets
		/// afterLineBreak and the second ends the loop, so the blank line is read and the stream is
		/// left at the body.
		/// </summary>
		protected internal void ReadRequest()
		{
			if (requestStream == null)
			{
				ThrowNoRequest();
			}
			if (requestStream == null)
			{
				throw new PgpException(704, "No request present.");
			}
			if (MessageBody.GetCount() == 0)
			{
				ByteBuffer2 buffer = new ByteBuffer2();
				try
				{
					bool afterLineBreak = false;
					while (true)
					{
						int nextByte = requestStream.ReadByte();
						// End of stream, or more than 5000 header bytes gathered, counts as a
						// request without headers.
						if (nextByte == -1 || buffer.GetLength() > 5000)
						{
							throw new PgpException(SecurityProvider.PlatformUnavailableError, "Invalid headers: no message headers.");
						}
						buffer.AppendByte(nextByte);
						if (nextByte == 13)
						{
							nextByte = requestStream.ReadByte();
							buffer.AppendByte(nextByte);
							if (nextByte == 10)
							{
								if (afterLineBreak)
								{
									break;
								}
								afterLineBreak = true;
								continue;
							}
						}
						// Any byte other than a CR-LF pair clears the flag, so only two CRLF pairs
						// in a row end the headers; lines ending in a bare LF never do.
						afterLineBreak = false;
					}
				}
				catch (System.IO.IOException ex)
				{
					string text = "Cannot read request stream: " + PgpException.GetMessage(ex);
					throw new PgpException(703, text);
				}
				SetRequestHeaderText(buffer.ToText());
			}
			// Headers supplied earlier may not have been parsed yet; an empty MessageId triggers
			// parsing.
			if (StringHelper.IsEmpty(MessageId))
			{
				ParseHeaders();
			}
		}

		/// <summary>
		/// Removes the "-duplicate-N" marker that MakeUniquePath adds: "order-duplicate-3.edi"
		/// becomes "order.edi". This lets a temporary file receive a fresh unique name in its final
		/// directory.
		/// </summary>
		private string StripDuplicateSuffix(string name)
		{
			int markerIndex = name.IndexOf("-duplicate-", StringComparison.Ordinal);
			if (markerIndex >= 0)
			{
				int digitsStart = markerIndex + GetLength("-duplicate-");
				int digitCount = 0;
				while (digitsStart + digitCount < GetLength(name) && char.IsDigit(name[digitsStart + digitCount]))
				{
					digitCount++;
				}
				return StringHelper.Substring(name, 0, markerIndex) + StringHelper.Substring(name, digitsStart + digitCount);
			}
			return name;
		}

		/// <summary>
		/// Builds a collision-free path in directory. The name is cut to its last path component,
		/// and defaultName is used when nothing usable remains. The name is split at its first dot
		/// after position 0: "order.tar.gz" gives base "order" and extension ".tar.gz", while
		/// ".hidden" keeps no extension. If "in/order.edi" exists, the result is
		/// "in/order-duplicate-1.edi", then "-duplicate-2", and so on.
		/// </summary>
		public static string GetUniqueFileName(string directory, string name, string defaultName)
		{
			string text = "";
			string extension = "";
			if (StringHelper.IsEmpty(name))
			{
				name = defaultName;
			}
			name = GetBaseFileName(name);
			if (StringHelper.IsEmpty(name) || name.Trim('.', ' ').Length == 0)
			{
				name = defaultName;
			}
			int dotIndex = name.IndexOf(".", 1, StringComparison.Ordinal);
			if (dotIndex > -1)
			{
				text = System.IO.Path.Combine(directory, StringHelper.Substring(name, 0, dotIndex));
				extension = StringHelper.Substring(name, dotIndex);
			}
			else
			{
				text = System.IO.Path.Combine(directory, name);
				extension = "";
			}
			string uniquePath = text + extension;
			// If probing for existing files fails, the unmodified path is returned.
			try
			{
				uniquePath = MakeUniquePath(text, extension);
			}
			catch (Exception)
			{
			}
			return uniquePath;
		}

		/// <summary>
		/// Keeps only the text after the last "/", "\" or ":", so a sender-supplied name like
		/// "..\x\a.edi" or "C:a.edi" cannot point outside the target directory. Null is returned
		/// unchanged.
		/// </summary>
		private static string GetBaseFileName(string name)
		{
			if (name == null)
			{
				return name;
			}
			int separatorIndex = Math.Max(name.LastIndexOf('/'), Math.Max(name.LastIndexOf('\\'), name.LastIndexOf(':')));
			return name.Substring(separatorIndex + 1);
		}

		private static string MakeUniquePath(string basePath, string extension)
		{
			string text = basePath + extension;
			FilePath file = new FilePath(text);
			for (int i = 1; file.Exists() && i <= int.MaxValue; i++)
			{
				text = basePath + "-duplicate-" + i.ToString() + extension;
				file = new FilePath(text);
			}
			return text;
		}

		/// <summary>
		/// Enforces the acceptance rules in order: AS2-To, signature, encryption, PSS, OAEP. Each
		/// failure throws 773, and all but the AS2-To check set the insufficient-security bit 64.
		/// When an incoming directory is set, it then moves every attachment part there under a
		/// unique name. Any part that fails to move makes the whole call throw 774.
		/// </summary>
		private void ValidateAndStore()
		{
			if (!requiredAs2To.Equals("") && !ReceiverId.Equals(requiredAs2To))
			{
				string text = "Post to unkown trading partner " + ReceiverId + ". Post was from " + SenderId + ".";
				throw new PgpException(773, text);
			}
			if (requireSign && GetSignatureType().Equals(""))
			{
				processingErrorFlags |= 64;
				string message = "A signature was expected and not provided.";
				throw new PgpException(773, message);
			}
			if (requireEncrypt && CloseRecordFile().Equals(""))
			{
				processingErrorFlags |= 64;
				string message2 = "Encryption was expected, and an unencrypted message was received.";
				throw new PgpException(773, message2);
			}
			if (requirePss && !"RSASSA-PSS".Equals(SenderSignatureScheme))
			{
				processingErrorFlags |= 64;
				// For example, requirePss with no signature gives "...expected, and an unsigned
				// message was received."
				string message3 = "RSASSA-PSS signature scheme was expected, and an " + (StringHelper.IsEmpty(SenderSignatureScheme) ? "unsigned" : (SenderSignatureScheme + " scheme")) + " message was received.";
				throw new PgpException(773, message3);
			}
			if (requireOaep && !"RSAES-OAEP".Equals(encryptionPaddingScheme))
			{
				processingErrorFlags |= 64;
				string message4 = "RSAES-OAEP encryption padding scheme was expected, and an " + (StringHelper.IsEmpty(encryptionPaddingScheme) ? "unencrypted" : (encryptionPaddingScheme + " scheme")) + " message was received.";
				throw new PgpException(773, message4);
			}
			if (incomingDirectory.Equals(""))
			{
				return;
			}
			int movedCount = 0;
			signatureInfo.GetFilePath();
			try
			{
				ObjectList parts = requestContext.GetParts();
				for (int i = 0; i < parts.GetCount(); i++)
				{
					MimePart2 part = (MimePart2)parts.Get(i);
					string sourcePath = part.GetTextContent();
					string partName = part.GetFileName();
					try
					{
						// The name choice and the move happen under one lock so that concurrent
						// receivers cannot choose the same free name.
						lock (fileLock)
						{
							string text = GetUniqueFileName(incomingDirectory, partName, "_attachment.dat");
							FilePath sourceFile = new FilePath(sourcePath);
							FilePath targetFile = new FilePath(text);
							part.SetFileName(targetFile.GetName());
							DictionaryHelper.MoveFile(sourceFile, targetFile);
						}
						movedCount++;
					}
					catch (Exception)
					{
					}
				}
			}
			catch (Exception ex)
			{
				string writeError = "Unable to write the incoming data to the directory specified in partner profile:" + PgpException.GetMessage(ex);
				throw new PgpException(ex, 774, writeError);
			}
			if (movedCount != requestContext.GetParts().GetCount())
			{
				string countError = "Unable to write incoming data.";
				throw new PgpException(774, countError);
			}
			new FilePath(fileName).Delete();
		}

		/// <summary>
		/// A profile named "self" only supplies this receiver's own certificate and the required
		/// AS2-To. A partner profile supplies the signer and SSL server certificates, falling back
		/// to the encryption certificate, unless an InSitu request directory is set, which accepts
		/// any server certificate instead. It also supplies a "Received" log subdirectory and the
		/// incoming path. The require flags can be switched on here but never off.
		/// </summary>
		private void ApplyProfile(ProfileStore profile)
		{
			if (profile.GetPartnerName().Equals("self"))
			{
				if (profile.GetEncryptionCert() != null)
				{
					SetCertificate(profile.GetEncryptionCert());
				}
				if (profile.GetOrganization() != null)
				{
					requiredAs2To = profile.GetOrganization();
				}
				return;
			}
			if (!StringHelper.IsEmpty(inSituRequestDir))
			{
				acceptAnyServerCert = true;
			}
			else
			{
				if (profile.GetSigningCert() != null)
				{
					SetSignerCert(profile.GetSigningCert());
				}
				else if (profile.GetEncryptionCert() != null)
				{
					SetSignerCert(profile.GetEncryptionCert());
				}
				if (profile.GetSslCert() != null)
				{
					SetRolloverCert(profile.GetSslCert());
				}
				else if (profile.GetEncryptionCert() != null)
				{
					SetRolloverCert(profile.GetEncryptionCert());
				}
			}
			if (profile.IsLegacyPlatformSecurity() != null)
			{
				try
				{
					FilePath logDirectory = new FilePath(profile.IsLegacyPlatformSecurity(), "Received");
					if (!logDirectory.Exists())
					{
						logDirectory.CreateDirectories();
					}
					if (logDirectory.Exists() && logDirectory.IsDirectory())
					{
						SetLogDirectory(logDirectory.GetAbsolutePath());
					}
				}
				catch (System.IO.IOException)
				{
					string message = "Uanble to access the log directory " + profile.IsLegacyPlatformSecurity() + FilePath.SeparatorString + "Received.";
					throw new PgpException(701, message);
				}
			}
			if (profile.GetRequireEncrypt())
			{
				requireEncrypt = true;
			}
			if (profile.GetRequireSign())
			{
				requireSign = true;
			}
			if (profile.GetIncomingPath() != null)
			{
				incomingDirectory = profile.GetIncomingPath();
			}
		}

		/// <summary>
		/// Reads the headers and opens the log. With an ETag present, it measures the saved restart
		/// file and calls SendRestartResponse, which in this class always throws.
		/// </summary>
		public void Process()
		{
			ReadRequest();
			OpenLog();
			string text = GetETag();
			if (text.Length > 0)
			{
				FilePath restartFile = new FilePath(System.IO.Path.Combine(restartDirectory, SanitizeName(text, false)));
				long length = 0L;
				if (restartFile.Exists())
				{
					length = restartFile.SizeInBytes;
				}
				SendRestartResponse(length);
			}
		}

		/// <summary>
		/// The ETag value is unquoted and then loses one leading "&lt;" and one trailing "&gt;", so
		/// "&lt;abc&gt;" becomes abc.
		/// </summary>
		private string GetETag()
		{
			string text = As2Sender.UnquoteHeaderValue(GetHeader("Etag"));
			if (text.StartsWith("<", StringComparison.Ordinal))
			{
				text = StringHelper.Substring(text, 1);
			}
			if (text.EndsWith(">", StringComparison.Ordinal))
			{
				text = StringHelper.Substring(text, 0, text.Length - 1);
			}
			return text;
		}

		/// <summary>
		/// Processes one received message from start to finish. Per-message results are cleared
		/// first, and the request can come from RequestFile. A resumable upload is first assembled
		/// into its restart file, and a duplicate is stopped early. The body then passes the
		/// protocol and MIC checks and one of three body paths. Errors are held back until the
		/// streams are closed, InSitu reports are written and the summary is logged, and only then
		/// thrown.
		/// </summary>
		public void ParseRequest()
		{
			signWithSecondary = false;
			encryptionType = "";
			signatureType = "";
			CompressionFormat = 0;
			mdnMessageId = null;
			requestType = 0;
			// With CryptoAPI in use, a sender signature algorithm set beforehand is kept.
			if (!useCryptoApi)
			{
				SenderSignatureAlgorithm = "";
			}
			SenderSignatureScheme = "";
			bool ownsRequestStream = false;
			if (!StringHelper.IsEmpty(RequestFile))
			{
				try
				{
					requestStream = new FileInputStream(RequestFile);
					ownsRequestStream = true;
				}
				catch (System.IO.IOException ex)
				{
					throw new PgpException(751, PgpException.GetMessage(ex));
				}
			}
			ReadRequest();
			// Clearing the "nothing processed" state here means every flag set later belongs to
			// this message.
			processingErrorFlags = 0;
			OpenLog();
			bool needsRequestLog = true;
			string text = GetRequestHeaderText();
			// Resumable upload: only when reading from the live stream, a restart directory is set
			// and an ETag header is present. The body is added to a file named after the sanitized
			// ETag, and that file then becomes the request body.
			if (StringHelper.IsEmpty(RequestFile) && restartDirectory.Length > 0 && HasHeader("etag"))
			{
				string eTag = GetETag();
				string contentRange = GetHeader("Content-Range");
				long restartOffset = 0L;
				if (contentRange.Length > 0)
				{
					// For "Content-Range: bytes 100-199/500", the text between "bytes" and the
					// last "-" gives restartOffset 100, so writing resumes at byte 100 of the
					// restart file.
					int rangeStart = contentRange.IndexOf("bytes", StringComparison.Ordinal) + "bytes".Length;
					int dashIndex = contentRange.LastIndexOf("-", StringComparison.Ordinal);
					int slashIndex = contentRange.IndexOf("/", StringComparison.Ordinal);
					restartOffset = StringHelper.ParseLong(StringHelper.Substring(contentRange, rangeStart, dashIndex).Trim());
					StringHelper.ParseLong(StringHelper.Substring(contentRange, dashIndex + 1, slashIndex).Trim());
					StringHelper.ParseLong(StringHelper.Substring(contentRange, slashIndex + 1).Trim());
				}
				FilePath restartFile = new FilePath(System.IO.Path.Combine(restartDirectory, SanitizeName(eTag, false)));
				FileAccessor fileAccessor = null;
				try
				{
					FilePath directory = new FilePath(restartDirectory);
					if (!directory.Exists())
					{
						directory.CreateDirectories();
					}
					// The request log is started before copying so that it records the bytes as
					// received. needsRequestLog then stops a second log wrapper from being added
					// later.
					if (ShouldLog(RequestTag))
					{
						StartRequestLogging(ownsRequestStream);
					}
					needsRequestLog = false;
					try
					{
						fileAccessor = new FileAccessor(restartFile, "rw");
						if (contentRange.Length > 0 && restartOffset > 0)
						{
							fileAccessor.SeekTo(restartOffset);
						}
					}
					catch (System.IO.IOException ex2)
					{
						string openError = "Unable to open restart log file " + restartFile.GetName() + ": " + PgpException.GetMessage(ex2);
						throw new PgpException(775, openError);
					}
					int count = 0;
					byte[] copyBuffer = new byte[SecurityProvider.FlagWide];
					while ((count = requestStream.Read(copyBuffer, 0, copyBuffer.Length)) > 0)
					{
						fileAccessor.WriteRange(copyBuffer, 0, count);
					}
				}
				catch (System.IO.IOException ex3)
				{
					string logError = "Unable to write log file " + restartFile.GetName() + ": " + PgpException.GetMessage(ex3);
					throw new PgpException(701, logError);
				}
				finally
				{
					// The source stream is closed when this method opened it or when a recording
					// wrapper must be closed to finish its log.
					if (ownsRequestStream || requestStream is RecordingStream)
					{
						try
						{
							requestStream.ou();
						}
						catch (Exception)
						{
							throw new PgpException(304, "Logging file failed to close.");
						}
					}
					if (fileAccessor != null)
					{
						try
						{
							fileAccessor.Close();
						}
						catch (Exception)
						{
						}
					}
				}
				RequestFile = restartFile.GetPath();
				try
				{
					requestStream = new FileInputStream(RequestFile);
					ownsRequestStream = true;
				}
				catch (System.IO.IOException ex4)
				{
					throw new PgpException(751, PgpException.GetMessage(ex4));
				}
			}
			else if (detectDuplicates && CheckDuplicate(false) == 1)
			{
				SetMdnWarning("duplicate-document");
				if (ShouldLog(StatusTag))
				{
					Logger.WriteText(".log", "Duplicate document detected.\r\n");
				}
				return;
			}
			PgpException error = null;
			try
			{
				if (inSituRunner != null)
				{
					inSituRunner.SetReceiveDirectory(inSituRequestDir);
					inSituRunner.SetPayloadDirectory(inSituPayloadDir);
					inSituRunner.SetStagingDirectory(inSituStatusDir);
					inSituRunner.SetArchiveDirectory(inSituArchiveDir);
					inSituRunner.SetResultDirectory(inSituLogDir);
					inSituRunner.SetParticipantId(inSituMyId);
					// The newest test case matching this sender and receiver, if any, starts
					// recording the request and may supply the signer certificate.
					inSituTestCase = GetInSituFile();
					if (inSituTestCase != null)
					{
						StartInSituRecording(ownsRequestStream);
						if (inSituTestCase.SigningCertFile != null && inSituTestCase.SigningCertFile != "")
						{
							signerCert = new CertificateManager2(System.IO.Path.Combine(inSituRequestDir, inSituTestCase.SigningCertFile));
						}
					}
				}
				// Any requested receipt protocol that does not mention pkcs7-signature sets bit 16
				// and throws 733, unless errorProcessingFlags lets processing continue.
				if (!StringHelper.IsEmpty(SignatureProtocol) && SignatureProtocol.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("pkcs7-signature", StringComparison.Ordinal) == -1)
				{
					processingErrorFlags |= 16;
					if ((errorProcessingFlags & 0x10) == 0)
					{
						string protocolError = "Unsupported signature protocol " + SignatureProtocol + " requested.";
						throw new PgpException(733, protocolError);
					}
				}
				// The requested MIC list must mention at least one known digest, with or without a
				// hyphen. "optional, sha-256" passes, while "optional, md2" sets bit 32 and throws
				// 734 unless that bit is allowed to continue.
				if (!StringHelper.IsEmpty(MicAlgorithm) && MicAlgorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("sha1", StringComparison.Ordinal) == -1 && MicAlgorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("sha-1", StringComparison.Ordinal) == -1 && MicAlgorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("md5", StringComparison.Ordinal) == -1 && MicAlgorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("sha-256", StringComparison.Ordinal) == -1 && MicAlgorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("sha256", StringComparison.Ordinal) == -1 && MicAlgorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("sha-384", StringComparison.Ordinal) == -1 && MicAlgorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("sha384", StringComparison.Ordinal) == -1 && MicAlgorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("sha-512", StringComparison.Ordinal) == -1 && MicAlgorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("sha512", StringComparison.Ordinal) == -1 && MicAlgorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("sha-224", StringComparison.Ordinal) == -1 && MicAlgorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("sha224", StringComparison.Ordinal) == -1)
				{
					processingErrorFlags |= 32;
					if ((errorProcessingFlags & 0x20) == 0)
					{
						string micError = "Unsupported MIC algorithm(s) requested.";
						throw new PgpException(734, micError);
					}
				}
				string lowerContentType = contentType.ToLower(System.Globalization.CultureInfo.InvariantCulture);
				if (needsRequestLog && ShouldLog(RequestTag))
				{
					StartRequestLogging(ownsRequestStream);
				}
				// multipart/encrypted is refused outright, since only S/MIME encryption is
				// handled.
				if (lowerContentType.StartsWith("multipart/encrypted", StringComparison.Ordinal))
				{
					string encryptionError = "The AS2 message was encrypted with an unknown protocol.";
					throw new PgpException(711, encryptionError);
				}
				// Signed or pkcs7-mime bodies, or any body when signing or encryption is required,
				// go through the S/MIME filter. text then holds the filter's inner headers, so
				// later lookups see the decrypted payload's headers.
				if (lowerContentType.StartsWith("multipart/signed", StringComparison.Ordinal) || lowerContentType.StartsWith("application/pkcs7-mime", StringComparison.Ordinal) || requireEncrypt || requireSign)
				{
					ProcessSecuredContent(signatureInfo.GetOutputStream());
					text = smimeFilter.GetCurrentHeaders();
				}
				else
				{
					if (lowerContentType.IndexOf("multipart/related", StringComparison.Ordinal) != -1)
					{
						isMultipartRelated = true;
					}
					isCertExchange = lowerContentType.IndexOf("application/ediint-cert-exchange+xml", StringComparison.Ordinal) >= 0;
					// A certificate-exchange body is read into memory only when it is also
					// multipart/related. Every other body goes through the plain payload reader.
					if (isMultipartRelated && isCertExchange)
					{
						byte[] certPayload = ReadCertExchangePayload(requestStream);
						ProcessCertExchange(certPayload, GetRequestHeaderText());
					}
					else
					{
						if (lowerContentType.IndexOf("disposition-notification", StringComparison.Ordinal) != -1)
						{
							processingWarnings += "WARNING!!! This looks like an AsyncMDN, please ensure your partner is posting to the correct URL.";
						}
						ReadPlainPayload();
					}
				}
				// The body has been consumed, so request bytes from SetRequestBytes are dropped.
				EmptyBody = SecurityProvider.EmptyBytes;
				if (!isCertExchange)
				{
					requestContext.OpenRecordFile();
					// A multipart/related payload is split into parts unless the caller supplied
					// an output stream. The first part becomes the main payload and is removed
					// from the list, so the remaining parts are the attachments ValidateAndStore
					// moves later.
					if (processMimeHeaders && isMultipartRelated && signatureInfo.GetOutputStream() == null)
					{
						requestContext.SetCurrentName(text);
						// When the payload went to a file, that file is renamed with a ".mime"
						// suffix and parsed from disk; otherwise the in-memory data is parsed.
						if (payloadFileName.Length > 0)
						{
							FilePath sourceFile = new FilePath(fileName);
							FilePath mimeFile = new FilePath(fileName + ".mime");
							DictionaryHelper.MoveFile(sourceFile, mimeFile);
							fileName = mimeFile.GetPath();
							requestContext.SetBody(StringHelper.FromHexString(fileName));
							requestContext.ParseFile();
						}
						else
						{
							requestContext.SetBody(signatureInfo.GetData());
							requestContext.IsLegacyPlatformSecurity();
						}
						ObjectList parts = requestContext.GetParts();
						if (parts.GetCount() > 0)
						{
							MimeAttachment attachment = (MimeAttachment)parts.Get(0);
							parts.RemoveIndex(0);
							signatureInfo.SetContentType(attachment.GetMediaType());
							payloadFileName = System.IO.Path.Combine(incomingDirectory, GetBaseFileName(attachment.GetFileName()));
							signatureInfo.SetFileName(payloadFileName);
							signatureInfo.SetContentId(payloadFileName);
							if (signatureInfo.GetOutputStream() != null)
							{
								attachment.SaveTo(signatureInfo.GetOutputStream());
							}
							else if (incomingDirectory.Length > 0)
							{
								try
								{
									string sourcePath = attachment.GetTextContent();
									string attachmentName = attachment.GetFileName();
									// The main part is moved into the incoming directory under a
									// unique name, with "edi.data" when the part has no name. A
									// failed move is raised as 774.
									lock (fileLock)
									{
										string targetPath = GetUniqueFileName(incomingDirectory, attachmentName, "edi.data");
										FilePath attachmentSource = new FilePath(sourcePath);
										FilePath attachmentTarget = new FilePath(targetPath);
										signatureInfo.SetFileName(targetPath);
										if (!DictionaryHelper.MoveFile(attachmentSource, attachmentTarget))
										{
											throw new System.IO.IOException("Unable to move " + sourcePath + " to " + targetPath);
										}
									}
								}
								catch (Exception ex6)
								{
									string moveError = "Unable to write the incoming data to the directory specified in partner profile:" + PgpException.GetMessage(ex6);
									throw new PgpException(ex6, 774, moveError);
								}
							}
							else
							{
								signatureInfo.SetData(attachment.GetData());
								signatureInfo.SetCharset(attachment.hp());
							}
						}
					}
					else
					{
						// Payload decoded into a separate temporary directory is moved into the
						// incoming directory. Its duplicate suffix is removed first so the final
						// name is chosen among the files already there.
						if (decodeTempDirectory.Length > 0 && !decodeTempDirectory.Equals(incomingDirectory))
						{
							lock (fileLock)
							{
								FilePath decodedFile = new FilePath(fileName);
								if (!StringHelper.IsEmpty(fileName))
								{
									string baseName = StripDuplicateSuffix(decodedFile.GetName());
									FilePath incomingFile = new FilePath(GetUniqueFileName(incomingDirectory, baseName, "edi.data"));
									signatureInfo.SetFileName(incomingFile.GetPath());
									DictionaryHelper.MoveFile(decodedFile, incomingFile);
								}
							}
						}
						// fileName is replaced by the name given in the Content-Disposition header
						// found in text.
						fileName = GetDispositionFileName(ByteEncoding.DecodeWords(StringHelper.JoinPath(text, "content-disposition")));
						payloadFileName = fileName;
					}
				}
			}
			catch (PgpException ex7)
			{
				LogError(PgpException.GetMessage(ex7));
				error = ex7;
			}
			finally
			{
				if (inSituTestCase != null)
				{
					WriteInSituReport(error);
				}
				else
				{
					debugInfo += "[AS2Receiver] Finished with ParseRequest. ";
				}
				// A close failure only becomes an exception when another error already exists, and
				// it then replaces that error with 304.
				if (ownsRequestStream || requestStream is RecordingStream)
				{
					try
					{
						requestStream.ou();
					}
					catch (Exception)
					{
						if (error != null)
						{
							throw new PgpException(304, "Logging file failed to close.");
						}
					}
				}
				LogSummary();
			}
			if (error != null)
			{
				throw error;
			}
			// Certificate-exchange messages skip storage and duplicate recording. Storage is also
			// skipped while an InSitu participant id is set.
			if (!isCertExchange)
			{
				if (inSituMyId.Equals(""))
				{
					ValidateAndStore();
				}
				if (detectDuplicates)
				{
					CheckDuplicate(true);
				}
			}
		}

		/// <summary>
		/// Duplicate marker check keyed on the encoded message id. The marker lives in the
		/// duplicates folder, or else the log directory, as "dir" + separator + "{id}" with default
		/// quoting. It returns 1 when the marker exists, loading its stored MIC into receivedMic.
		/// It returns 0 after creating a new marker when record is true. It returns 2 otherwise,
		/// which includes any failure and the case of no marker without recording.
		/// </summary>
		private int CheckDuplicate(bool record)
		{
			try
			{
				string text = GetLogDirectory().Trim();
				if (!StringHelper.IsEmpty(detectDuplicatesFolder))
				{
					text = detectDuplicatesFolder;
				}
				// A trailing slash or backslash is removed so that adding the separator never
				// produces a doubled one.
				if (text.EndsWith("\\", StringComparison.Ordinal) || text.EndsWith("/", StringComparison.Ordinal))
				{
					text = StringHelper.Substring(text, 0, text.Length - 1);
				}
				TextBuffer2 pathBuffer = new TextBuffer2();
				pathBuffer.AppendText(text + FilePath.SeparatorString);
				if (WriteTransactionField(pathBuffer, "MessageId"))
				{
					FilePath markerFile = new FilePath(pathBuffer.ToText());
					if (markerFile.Exists())
					{
						ByteStream2 input = null;
						try
						{
							input = new FileInputStream(markerFile);
							byte[] chunk = new byte[256];
							ByteBuffer2 buffer = new ByteBuffer2();
							for (int bytesRead = input.Read(chunk, 0, chunk.Length); bytesRead > 0; bytesRead = input.Read(chunk, 0, chunk.Length))
							{
								buffer.Append(chunk, 0, bytesRead);
							}
							receivedMic = buffer.ToByteArray();
							input.ou();
							input = null;
						}
						catch (Exception)
						{
							if (input != null)
							{
								input.ou();
							}
							markerFile.Delete();
							return 2;
						}
						return 1;
					}
					// CreateNewFile fails when another receiver created the marker first, and the
					// method then returns 2. The new marker stays empty unless a MIC is available.
					if (record && markerFile.CreateNewFile())
					{
						ByteStream2 output = null;
						try
						{
							if (receivedMic != null && receivedMic.Length != 0)
							{
								output = new FileOutputStream(markerFile);
								output.kG(receivedMic);
								output.hA();
								output.ou();
								output = null;
							}
						}
						catch (Exception)
						{
							if (output != null)
							{
								output.ou();
							}
							markerFile.Delete();
							return 2;
						}
						return 0;
					}
				}
			}
			catch (Exception)
			{
			}
			return 2;
		}

		/// <summary>
		/// Pads the header text with CRLFs until it ends in a blank line: "A: b" becomes "A:
		/// b\r\n\r\n". The headers go to a ".headers" file or, by default, become the start of the
		/// ".req" log that the wrapped stream continues with the body.
		/// </summary>
		private void StartRequestLogging(bool closeSource)
		{
			string headers;
			for (headers = GetRequestHeaderText(); !headers.EndsWith("\r\n\r\n", StringComparison.Ordinal); headers += "\r\n")
			{
			}
			if (logHeadersToSeparateFile)
			{
				Logger.WriteText(".headers", headers);
			}
			requestStream = new RecordingStream(requestStream, Logger, ".req", logHeadersToSeparateFile ? null : headers, closeSource);
		}

		/// <summary>
		/// Drops the disposition type before the first ";" and returns the filename parameter:
		/// "attachment; filename=order.edi" gives "order.edi". A header that starts with ";" is
		/// parsed as it is.
		/// </summary>
		private string GetDispositionFileName(string disposition)
		{
			int semicolonIndex = disposition.IndexOf(";", StringComparison.Ordinal);
			if (semicolonIndex > 0)
			{
				disposition = StringHelper.Substring(disposition, semicolonIndex + 1);
			}
			return MimeParameter.GetParameterValue(MimeParameter.ParseParameters(disposition), "filename");
		}

		/// <summary>
		/// Reads an unsecured body through a MIME part stream, optionally copied to a ".dat" log,
		/// while hashing every byte for the MIC. With no MIC algorithm chosen, sha1 is used, but
		/// BuildMicHeader still leaves the MIC out of the receipt. Write errors (304) set bit 2048;
		/// other errors set 128 only when no flag is set yet.
		/// </summary>
		private void ReadPlainPayload()
		{
			try
			{
				ByteStream2 payloadLog = null;
				if (ShouldLog(PayloadTag))
				{
					payloadLog = new TeeStream2(null, Logger, ".dat");
				}
				MimePartStream partStream = new MimePartStream((decodeTempDirectory.Length > 0) ? decodeTempDirectory : incomingDirectory, GetRequestHeaderText(), false, payloadLog, signatureInfo.GetOutputStream(), (IBlockWriter)this);
				HashingWriter hashingWriter = null;
				string text = GetMicAlgorithm();
				if (StringHelper.IsEmpty(text))
				{
					text = "sha1";
				}
				try
				{
					hashingWriter = new HashingWriter(text, (ByteStream2)partStream);
					int bytesRead = 0;
					byte[] chunk = new byte[4096];
					while ((bytesRead = requestStream.qk(chunk)) > 0)
					{
						hashingWriter.Write(chunk, 0, bytesRead);
					}
					hashingWriter.Close();
				}
				catch (Exception ex)
				{
					string micError = "Cannot calculate MIC: " + PgpException.GetMessage(ex);
					throw new PgpException(ex, 751, micError);
				}
				receivedMic = StringHelper.EncodeBase64(hashingWriter.GetHash(), false);
				fileName = partStream.GetUniquePath();
				payloadFileName = fileName;
				signatureInfo.SetData(partStream.GetResultBytes());
				signatureInfo.SetContentType(partStream.GetContentType());
				signatureInfo.SetName(partStream.GetFileName());
				signatureInfo.SetContentId(payloadFileName);
				signatureInfo.SetFilePath(fileName);
			}
			catch (Exception ex2)
			{
				if (ex2 is PgpException && ((PgpException)ex2).GetErrorCode() == 304)
				{
					processingErrorFlags |= 2048;
				}
				else if (processingErrorFlags == 0)
				{
					processingErrorFlags |= 128;
				}
				throw new PgpException(ex2, PgpException.GetMessage(ex2));
			}
		}

		/// <summary>
		/// Reads a certificate-exchange body fully into memory, without writing a file, while
		/// hashing it with SHA1 for the receipt MIC.
		/// </summary>
		private byte[] ReadCertExchangePayload(ByteStream2 input)
		{
			ByteStream2 payloadLog = null;
			if (ShouldLog(PayloadTag))
			{
				payloadLog = new TeeStream2(null, Logger, ".dat");
			}
			MimePartStream partStream = new MimePartStream("", GetRequestHeaderText(), false, payloadLog, (ByteStream2)null, (IBlockWriter)this);
			HashingWriter hashingWriter = null;
			try
			{
				hashingWriter = new HashingWriter("SHA1", (ByteStream2)partStream);
				int bytesRead = 0;
				byte[] chunk = new byte[4096];
				while ((bytesRead = input.qk(chunk)) > 0)
				{
					hashingWriter.Write(chunk, 0, bytesRead);
				}
				hashingWriter.Close();
			}
			catch (Exception ex)
			{
				string text = "Cannot calculate MIC: " + PgpException.GetMessage(ex);
				throw new PgpException(ex, 751, text);
			}
			receivedMic = StringHelper.EncodeBase64(hashingWriter.GetHash(), false);
			return partStream.GetResultBytes();
		}

		/// <summary>
		/// Parses a certificate-exchange message. The first cert-exchange XML part decides whether
		/// it is a request (1) or a response (2). Each pkcs7-mime "certs-only" part is stored as a
		/// trust item, and saved to a file when cemCertDir is set. The listener is then told the
		/// request id and the sender.
		/// </summary>
		private void ProcessCertExchange(byte[] body, string headers)
		{
			requestContext.OpenRecordFile();
			requestContext.SetCurrentName(headers);
			requestContext.SetBody(body);
			requestContext.IsLegacyPlatformSecurity();
			ObjectList parts = requestContext.GetParts();
			int parseResult = 0;
			for (int i = 0; i < parts.GetCount(); i++)
			{
				MimeAttachment part = (MimeAttachment)parts.Get(i);
				if (part.GetMediaType().IndexOf("application/ediint-cert-exchange+xml", StringComparison.Ordinal) >= 0)
				{
					parseResult = certExchange.ParseMessage(StringHelper.ToText(part.GetData()));
					break;
				}
			}
			for (int k = 0; k < parts.GetCount(); k++)
			{
				MimeAttachment certPart = (MimeAttachment)parts.Get(k);
				if (certPart.GetMediaType().IndexOf("application/pkcs7-mime", StringComparison.Ordinal) < 0 || ((MimePart2)certPart).GetContentTypeParams().IndexOf("certs-only", StringComparison.Ordinal) < 0)
				{
					continue;
				}
				string text = "";
				if (cemCertDir.Length > 0)
				{
					// For request id "R1" and content id "<c1.p>", sanitizing stops at the dot and
					// gives "R1_c1.cer".
					string certFileName = SanitizeName(certExchange.GetRequestId() + "_" + certPart.GetContentId(), true) + ".cer";
					text = System.IO.Path.Combine(cemCertDir, certFileName);
					try
					{
						FilePath certFile = new FilePath(text);
						try
						{
							text = certFile.GetPath();
						}
						catch (Exception)
						{
						}
						// An existing file is kept unless OverwriteCEMCerts is on. A 306 notice is
						// raised and the path cleared, so the certificate is stored without a
						// file.
						if (certFile.Exists())
						{
							if (!overwriteCemCerts)
							{
								WriteTokenCode(306, "Failed to create local certificate file \"" + text + "\": It already exists.");
								text = "";
							}
						}
						else if (!certFile.CreateNewFile())
						{
							WriteTokenCode(306, "Failed to create local certificate file \"" + text + "\".");
							text = "";
						}
					}
					catch (System.IO.IOException ex)
					{
						WriteTokenCode(306, "Failed to create local certificate file \"" + text + "\": " + PgpException.GetMessage(ex));
						text = "";
					}
				}
				try
				{
					certExchange.SetTrustItemContent(certPart.GetContentId(), certPart.GetData(), text);
				}
				catch (PgpException ex2)
				{
					if (text.Length > 0)
					{
						try
						{
							new FilePath(text).Delete();
						}
						catch (Exception)
						{
						}
					}
					throw ex2;
				}
			}
			if (parseResult == 1)
			{
				requestType = 1;
				OnCemRequest(certExchange.GetRequestId(), SenderId);
			}
			else if (parseResult == 2)
			{
				requestType = 2;
				OnCemResponse(certExchange.GetRequestId(), SenderId);
			}
		}

		/// <summary>
		/// Writes a caller-supplied MDN field once. The used array records which entries have been
		/// written; IndexOf finds only the first entry with a name, so a repeated name is written
		/// later in BuildMdnFields' loop for unused fields.
		/// </summary>
		private bool AppendMdnField(string name, TextBuffer2 buffer, bool[] used)
		{
			int fieldIndex = extraMdnFieldNames.IndexOf(name);
			if (fieldIndex != -1 && !used[fieldIndex])
			{
				buffer.AppendText(name + ": " + (string)extraMdnFieldValues.Get(fieldIndex) + "\r\n");
				used[fieldIndex] = true;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Keeps letters, digits, "_" and "-". With stopAtDot, it also stops at the first ".".
		/// "&lt;a/b..c&gt;" gives "abc" without stopAtDot and "ab" with it, so ETags and content
		/// ids cannot add path separators to file names.
		/// </summary>
		private static string SanitizeName(string name, bool stopAtDot)
		{
			string text = "";
			for (int i = 0; i < name.Length; i++)
			{
				char c = name[i];
				if (c == '.' && stopAtDot)
				{
					break;
				}
				if (c == '_' || c == '-' || char.IsLetterOrDigit(c))
				{
					text += c;
				}
			}
			return text;
		}

		/// <summary>
		/// Picks the receipt MIC digest. The fixed MdnMicAlgorithm values (2, 3, 5 to 8) force
		/// their algorithm and 4 gives "". Otherwise, whatever As2Sender.DetectHashAlgorithm finds
		/// in the sender's micalg list is used. When it finds nothing, value 1 falls back to sha1,
		/// 9 to sha-256, and 0 gives "".
		/// </summary>
		private string GetMicAlgorithm()
		{
			string text = null;
			if (!MicAlgorithm.Equals(""))
			{
				text = As2Sender.DetectHashAlgorithm(MicAlgorithm, null);
			}
			if (MdnMicAlgorithm == 3)
			{
				return "md5";
			}
			if (MdnMicAlgorithm == 2)
			{
				return "sha1";
			}
			if (MdnMicAlgorithm == 5)
			{
				return "sha-256";
			}
			if (MdnMicAlgorithm == 6)
			{
				return "sha-384";
			}
			if (MdnMicAlgorithm == 7)
			{
				return "sha-512";
			}
			if (MdnMicAlgorithm == 8)
			{
				return "sha-224";
			}
			if (MdnMicAlgorithm == 4)
			{
				return "";
			}
			if (text != null)
			{
				return text;
			}
			if (MdnMicAlgorithm == 1)
			{
				return "sha1";
			}
			if (MdnMicAlgorithm == 9)
			{
				return "sha-256";
			}
			return "";
		}

		/// <summary>
		/// Returns "pkcs7-signature" when the receipt must be signed, otherwise "". Setting 0
		/// follows the sender's requested protocol.
		/// </summary>
		private string GetReceiptProtocol()
		{
			int signatureKind = 0;
			if (SignatureProtocol.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("pkcs7-signature", StringComparison.Ordinal) != -1)
			{
				signatureKind = 1;
			}
			if (ReceiptSigningProtocol == 1)
			{
				return "pkcs7-signature";
			}
			if (ReceiptSigningProtocol == 2)
			{
				return "";
			}
			if (signatureKind == 1)
			{
				return "pkcs7-signature";
			}
			return "";
		}

		/// <summary>
		/// Explains the outcome in the receipt's human-readable part. Reportable errors are the
		/// processing flags minus errorReportingFlags. For example, flags 0x24 with reporting flags
		/// 0x20 leave 4, and the text lists only the integrity failure. 32768 alone means nothing
		/// was parsed. Bits with no sentence of their own, such as 0x40, still produce the "NOT
		/// processed" heading.
		/// </summary>
		private string BuildReceiptText()
		{
			long reportedErrors = processingErrorFlags & ~errorReportingFlags;
			string text = "";
			if (reportedErrors == 0)
			{
				text = "The incoming message from " + GetSenderId() + " to " + GetReceiverId() + " with Id " + MessageId + " was received successfully. This is not a guarantee that the message has been processed by the receiving translator.\r\n";
				if (!mdnWarning.Equals(""))
				{
					text = text + "\r\nA warning has occurred: " + mdnWarning;
				}
				return text;
			}
			if (reportedErrors == 32768)
			{
				return "No EDI data has been processed.";
			}
			text = "The incoming message from " + SenderId + " to " + ReceiverId + " with Id " + MessageId + " was NOT processed successfully. The following error(s) have occurred:\r\n";
			if ((reportedErrors & 0x10) != 0)
			{
				text += "\r\nAn unsupported signature protocol was requested.";
			}
			if ((reportedErrors & 0x20) != 0)
			{
				text += "\r\nUnsupported MIC algorithms were requested.";
			}
			if ((reportedErrors & 1) != 0)
			{
				text += "\r\nThe message could not be decrypted.";
			}
			if ((reportedErrors & 8) != 0)
			{
				text += "\r\nThe sender could not be authenticated.";
			}
			if ((reportedErrors & 4) != 0)
			{
				text += "\r\nThe message integrity check failed.";
			}
			if ((reportedErrors & 2) != 0)
			{
				text += "\r\nThe message could not be decompressed.";
			}
			if ((reportedErrors & 0x800) != 0)
			{
				text += "\r\nUnable to write incoming file.";
			}
			if ((reportedErrors & 0x80) != 0)
			{
				text += "\r\nUnexpected processing error.";
			}
			return text + "\r\n";
		}

		/// <summary>
		/// Builds the Disposition field: an action prefix from MdnSendingMode (none for values
		/// above 2), then one result. With no errors it is "processed", or "processed/Warning:
		/// text" when a warning exists. Otherwise the first set bit in the order checked below
		/// decides, so flags 0x0C report authentication-failed, not integrity-check-failed.
		/// Unmatched bits such as 32768 fall to unexpected-processing-error.
		/// </summary>
		private string BuildDisposition()
		{
			string text = "";
			if (MdnSendingMode == 0)
			{
				text += "automatic-action/MDN-sent-automatically; ";
			}
			else if (MdnSendingMode == 1)
			{
				text += "manual-action/MDN-sent-automatically; ";
			}
			else if (MdnSendingMode == 2)
			{
				text += "manual-action/MDN-sent-manually; ";
			}
			long reportedErrors = processingErrorFlags & ~errorReportingFlags;
			if (reportedErrors == 0 && StringHelper.IsEmpty(mdnWarning))
			{
				return text + "processed";
			}
			if (reportedErrors == 0)
			{
				return text + "processed/Warning: " + mdnWarning;
			}
			if ((reportedErrors & 0x10) != 0)
			{
				return text + "failed/Failure: unsupported format";
			}
			if ((reportedErrors & 0x20) != 0)
			{
				return text + "failed/Failure: unsupported MIC-algorithms";
			}
			if ((reportedErrors & 1) != 0)
			{
				return text + "processed/Error: decryption-failed";
			}
			if ((reportedErrors & 8) != 0)
			{
				return text + "processed/Error: authentication-failed";
			}
			if ((reportedErrors & 4) != 0)
			{
				return text + "processed/Error: integrity-check-failed";
			}
			if ((reportedErrors & 2) != 0)
			{
				return text + "processed/Error: decompression-failed";
			}
			if ((reportedErrors & 0x40) != 0)
			{
				return text + "processed/Error: insufficient-message-security";
			}
			if ((reportedErrors & 0x80) != 0)
			{
				return text + "processed/Error: unexpected-processing-error";
			}
			if ((reportedErrors & 0x100) != 0)
			{
				return text + "failed/Failure: Duplicate-filename-encountered, payload rejected";
			}
			if ((reportedErrors & 0x200) != 0)
			{
				return text + "failed/Failure: Illegal filename, payload rejected";
			}
			if ((reportedErrors & 0x400) != 0)
			{
				return text + "failed/Failure: Filename for payload not provided, payload rejected";
			}
			if ((reportedErrors & 0x800) != 0)
			{
				return text + "failed/Failure: Unable to write incoming file";
			}
			return text + "processed/Error: unexpected-processing-error";
		}

		/// <summary>
		/// The MIC field is omitted when no MIC algorithm applies or no MIC was computed. The value
		/// already ends with CRLF.
		/// </summary>
		private string BuildMicHeader()
		{
			if (GetMicAlgorithm().Equals(""))
			{
				return "";
			}
			string text = GetReceivedContentMic();
			if (!StringHelper.IsEmpty(text))
			{
				return "Received-Content-MIC: " + text;
			}
			return "";
		}

		protected internal virtual string GetSenderId()
		{
			return SenderId;
		}

		protected internal virtual string GetReceiverId()
		{
			return ReceiverId;
		}

		/// <summary>
		/// Builds the machine-readable part of the MDN in a fixed field order. Each field prefers
		/// the caller's extra value and otherwise gets a computed default: recipient fields from
		/// this receiver's AS2 name, Original-Message-ID from the request, Disposition and MIC from
		/// the processing result. Extra fields that were not used are added at the end.
		/// </summary>
		private string BuildMdnFields()
		{
			TextBuffer2 buffer = new TextBuffer2();
			bool[] usedFields = new bool[extraMdnFieldNames.GetCount()];
			for (int i = 0; i < usedFields.Length; i++)
			{
				usedFields[i] = false;
			}
			if (!AppendMdnField("Reporting-UA", buffer, usedFields) && mdnReportingUa != null && !mdnReportingUa.Equals(""))
			{
				buffer.AppendText("Reporting-UA: " + mdnReportingUa + "\r\n");
			}
			AppendMdnField("Reporting-UA", buffer, usedFields);
			AppendMdnField("MDN-Gateway", buffer, usedFields);
			if (!AppendMdnField("Original-Recipient", buffer, usedFields))
			{
				buffer.AppendText("Original-Recipient: rfc822;" + As2Sender.QuoteHeaderValue(GetReceiverId()) + "\r\n");
			}
			if (!AppendMdnField("Final-Recipient", buffer, usedFields))
			{
				buffer.AppendText("Final-Recipient: rfc822;" + As2Sender.QuoteHeaderValue(GetReceiverId()) + "\r\n");
			}
			if (!AppendMdnField("Original-Message-ID", buffer, usedFields))
			{
				buffer.AppendText("Original-Message-ID: " + MessageId + "\r\n");
			}
			if (!AppendMdnField("Disposition", buffer, usedFields))
			{
				buffer.AppendText("Disposition: " + (StringHelper.IsEmpty(mdnDisposition) ? BuildDisposition() : mdnDisposition) + "\r\n");
			}
			if (!AppendMdnField("Received-Content-MIC", buffer, usedFields))
			{
				buffer.AppendText(BuildMicHeader());
			}
			for (int k = 0; k < usedFields.Length; k++)
			{
				if (!usedFields[k])
				{
					buffer.AppendText(extraMdnFieldNames.Get(k) + ": " + extraMdnFieldValues.Get(k) + "\r\n");
				}
			}
			return buffer.ToText();
		}

		/// <summary>
		/// The identity headers are swapped for the reply: AS2-From carries this receiver's id and
		/// AS2-To the original sender's. Without an AS2-From header name, no AS2 headers are
		/// written at all.
		/// </summary>
		private string BuildReceiptHeaders()
		{
			string text = "";
			if (as2FromHeader != null && as2FromHeader.Length > 0)
			{
				text = text + as2FromHeader + ": " + As2Sender.QuoteHeaderValue(ReceiverId) + "\r\n";
				text = text + as2ToHeader + ": " + As2Sender.QuoteHeaderValue(SenderId) + "\r\n";
				text = text + as2VersionHeader + ": " + AS2Version + "\r\n";
				text = text + ediintFeaturesHeader + ": " + ediintFeaturesValue + "\r\n";
				text = text + "Subject: " + responseSubject + "\r\n";
				text += "Content-Description: MIME Message\r\n";
				// The first receipt generates "<unique>@sender" from the sender's AS2 name. The
				// stored id is then reused and normalized again on later calls.
				if (mdnMessageId == null)
				{
					SetMdnMessageId("@" + SenderId);
				}
				else
				{
					SetMdnMessageId(mdnMessageId);
				}
				text = text + "Message-ID: " + IsPlatformSecurityEnabled() + "\r\n";
			}
			return text;
		}

		/// <summary>
		/// Builds the MDN and stores it in OutgoingReceipt. Fields starting with "@" are used
		/// verbatim after the "@" is removed; otherwise the generated fields come first with any
		/// given fields appended. An empty text is replaced by the generated explanation. The body
		/// is a multipart/report with a text part and a disposition part, signed when
		/// GetReceiptProtocol asks for it and a certificate exists.
		/// </summary>
		public virtual void CreateReceipt(string headers, string fields, string text)
		{
			if (fields != null && fields.StartsWith("@", StringComparison.Ordinal))
			{
				fields = StringHelper.Substring(fields, 1);
			}
			else
			{
				string mdnFields = BuildMdnFields();
				if (fields != null && fields.Length > 0)
				{
					mdnFields += fields;
				}
				fields = mdnFields;
			}
			if (text == null || text.Length == 0)
			{
				text = BuildReceiptText();
			}
			if (headers == null)
			{
				headers = "";
			}
			MimeDocument document = new MimeDocument(null, SyncLock);
			document.SetDontFoldHeaders(true);
			document.GetParts().AddItem(new MimePart2("Content-Type: text/plain", StringHelper.GetBytes(text)));
			document.GetParts().AddItem(new MimePart2("Content-Type: message/disposition-notification", StringHelper.GetBytes(fields)));
			document.SetBoundary("MDNBoundary");
			document.GetActiveThread();
			string contentTypeHeader = "Content-Type: multipart/report; report-type=disposition-notification; boundary=\"" + document.GetBoundary() + "\"\r\n";
			string receiptProtocol = GetReceiptProtocol();
			byte[] receiptBody = SecurityProvider.EmptyBytes;
			if (StringHelper.EqualsIgnoreCase(receiptProtocol, "pkcs7-signature") && (certificate != null || certificateType1 != null))
			{
				SmimeMessage smime = new SmimeMessage(null, SyncLock);
				if (useCryptoApi)
				{
					smime.ApplyConfig("UseCryptoAPI=true");
				}
				smime.SetUsePss(usePss);
				// certificateType1 is preferred over certificate as the signing identity, and
				// certificateType2 over rolloverCert as the other identity. SignWithSecondary
				// replaces both with the secondary certificate.
				if (!signWithSecondary)
				{
					if (certificateType1 == null)
					{
						smime.SetSigningIdentity(certificate);
					}
					else
					{
						smime.SetSigningIdentity(certificateType1);
					}
					if (certificateType2 == null)
					{
						smime.SetEncryptionIdentity(rolloverCert);
					}
					else
					{
						smime.SetEncryptionIdentity(certificateType2);
					}
				}
				else
				{
					smime.SetSigningIdentity(secondaryCert);
				}
				smime.SetInputBytes(document.GetBody());
				smime.SetInputHeaderText(contentTypeHeader);
				// The digest name is the upper-case MIC algorithm, so signatures follow the same
				// choice as Received-Content-MIC.
				smime.SetDigestAlgorithmName(GetMicAlgorithm().ToUpper(System.Globalization.CultureInfo.InvariantCulture));
				smime.SetWrapDigestInfo(wrapDigestInfo);
				smime.SignMessage();
				contentTypeHeader = smime.GetResultHeaderText();
				receiptBody = smime.GetOutputBytes();
			}
			else
			{
				receiptBody = document.GetBody();
			}
			// Final header order: AS2 identity headers, then the Content-Type or signed-message
			// headers, then any headers supplied by the caller.
			headers = BuildReceiptHeaders() + contentTypeHeader + headers;
			string referenceId = "";
			if (receivedMic != null && receivedMic.Length != 0)
			{
				referenceId = StringHelper.GetString(receivedMic);
			}
			OutgoingReceipt = new DispositionReceipt(As2Sender.UnfoldHeader(headers), receiptBody, fields, text, referenceId);
			// The receipt has already been stored unsigned before this error is thrown, so a
			// caller catching 741 can still read an unsigned MDN.
			if (StringHelper.EqualsIgnoreCase(GetReceiptProtocol(), "pkcs7-signature") && certificate == null && certificateType1 == null)
			{
				string missingCertError = "The control has been configured to create a signed receipt, but a cert was not specified, or was not found.";
				throw new PgpException(741, missingCertError);
			}
		}

		/// <summary>
		/// Always attempts to build a receipt, even when parsing fails, so failures are reported to
		/// the sender. Both errors are recorded with SetLastException, a non-PgpException becomes
		/// 801, and ThrowPendingErrors runs last.
		/// </summary>
		public virtual void FinishReceive()
		{
			try
			{
				ParseRequest();
			}
			catch (PgpException ex)
			{
				SetLastException(ex);
			}
			try
			{
				CreateReceipt("", "", "");
			}
			catch (Exception ex2)
			{
				if (ex2 is PgpException)
				{
					SetLastException(ex2);
				}
				else
				{
					SetLastException(new PgpException(801, PgpException.GetMessage(ex2)));
				}
			}
			ThrowPendingErrors();
		}

		/// <summary>
		/// Every client this class creates uses HTTP/1.1 and a fixed User-Agent header, whether
		/// built in the constructor, in ResetState or in SendAsyncMdn.
		/// </summary>
		private static HttpRequestClient CreateHttpClient(AS2Receiver receiver, object syncLock)
		{
			HttpRequestClient client = new HttpRequestClient(receiver, syncLock);
			client.SetHttpVersion("1.1");
			client.SetUserAgent("IPWorks EDI AS2Receiver Component - www.vendor.example");
			return client;
		}

		protected internal virtual TestCase GetInSituFile()
		{
			return FindInSituFile(SenderId, ReceiverId);
		}

		internal TestCase FindInSituFile(string sender, string receiver)
		{
			return LocateInSituFile(sender, receiver, true, inSituRunner, ref debugInfo);
		}

		/// <summary>
		/// Picks the newest test case in the receive directory for this pair. A file matches when
		/// sender contains its As2From and receiver contains its As2To, or the reverse fields when
		/// incoming is false. Unreadable files are logged and skipped. The chosen file is copied to
		/// the archive directory, which must end with a separator, and then deleted.
		/// </summary>
		internal static TestCase LocateInSituFile(string sender, string receiver, bool incoming, XmlTestCaseRunner runner, ref string log)
		{
			log = log + "[AS2Receiver, InSitu] Looking for InSitu File from " + sender + ".\r\n";
			System.IO.FileInfo[] files = new System.IO.DirectoryInfo(runner.GetReceiveDirectory()).GetFiles("*.xml");
			long latestTicks = 0L;
			int latestIndex = -1;
			TestCase result = null;
			for (int i = 0; i < files.Length; i++)
			{
				System.IO.FileInfo fileInfo = files[i];
				try
				{
					log = log + "[AS2Receiver, InSitu] Examining file in directory : " + fileInfo.FullName + "\r\n";
					TestCase testCase = runner.ParseTestCaseXml(fileInfo.FullName);
					string text = incoming ? testCase.As2From : testCase.As2To;
					string fileReceiver = incoming ? testCase.As2To : testCase.As2From;
					log = log + "[AS2Receiver, InSitu] Looking for " + sender + "; this file from " + text + " to " + fileReceiver + ".\r\n";
					if (sender.IndexOf(text, StringComparison.Ordinal) <= -1 || receiver.IndexOf(fileReceiver, StringComparison.Ordinal) <= -1)
					{
						continue;
					}
					DateTime lastWriteTime = fileInfo.LastWriteTime;
					log = log + "[AS2Receiver, InSitu] Timestamp is " + lastWriteTime.ToString("r", System.Globalization.DateTimeFormatInfo.InvariantInfo) + ".\r\n";
					long ticks = fileInfo.LastWriteTime.Ticks;
					if (ticks > latestTicks)
					{
						latestTicks = ticks;
						latestIndex = i;
						result = testCase;
					}
				}
				catch (Exception ex)
				{
					log = log + "[AS2Receiver, InSitu] An InSitu error has occured. " + ex.Message + "\r\n\r\nDebug info: \r\n" + runner.DebugLog;
				}
			}
			if (latestIndex == -1)
			{
				return null;
			}
			System.IO.FileInfo fileInfo2 = files[latestIndex];
			log = log + "[AS2Receiver, InSitu] Returning the file " + fileInfo2.FullName + ".\r\n";
			System.IO.File.Copy(fileInfo2.FullName, runner.GetArchiveDirectory() + fileInfo2.Name, overwrite: true);
			System.IO.File.Delete(fileInfo2.FullName);
			return result;
		}

		private void WriteTextFile(string path, string text)
		{
			WriteBytesFile(path, StringHelper.GetBytes(text));
		}

		/// <summary>
		/// FileMode.Create replaces any existing file at the path.
		/// </summary>
		private void WriteBytesFile(string path, byte[] data)
		{
			System.IO.FileStream fileStream = new System.IO.FileStream(path, System.IO.FileMode.Create);
			fileStream.Write(data, 0, data.Length);
			fileStream.Close();
		}

		/// <summary>
		/// A null rule writes nothing, and a rule marked "when failed" writes nothing after a
		/// success.
		/// </summary>
		private bool ShouldWriteStatus(ResponseRule rule, bool succeeded)
		{
			if (rule == null)
			{
				return false;
			}
			if (succeeded && rule.Requirement == RequirementFormatConstants.WhenFailedRequirement)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Saves the request headers and a blank line to the transport upload file, then wraps the
		/// request stream so the body is copied there while it is read.
		/// </summary>
		private void StartInSituRecording(bool closeSource)
		{
			string stagingDirectory = inSituRunner.GetStagingDirectory();
			ReceiveInstructions instructions = inSituTestCase.ReceivePayloadRule;
			System.IO.FileStream fileStream = new System.IO.FileStream(stagingDirectory + instructions.TransportUpload.ResponseId + ".uld", System.IO.FileMode.Create);
			byte[] headerBytes = StringHelper.GetBytes(GetRequestHeaderText());
			fileStream.Write(headerBytes, 0, headerBytes.Length);
			fileStream.Write(SecurityProvider.CrLfBytes, 0, 2);
			requestStream = new TeeStream(requestStream, (ByteStream2)(System.IO.Stream)fileStream, closeSource);
		}

		/// <summary>
		/// Writes the InSitu status files for a received message. Each file is named by a rule's
		/// response id, with "_P" for pass or "_N" for fail and the error text as content. There is
		/// one per checked feature: payload, attachments, encryption, signature, compression and
		/// file names. The first payload upload entry must exist.
		/// </summary>
		private void WriteInSituReport(PgpException error)
		{
			string text = "";
			if (error != null)
			{
				text = error.GetErrorMessage();
				inSituErrors = text;
			}
			debugInfo = debugInfo + "[AS2Receiver, InSitu] After-parse report. Message: " + text + "\r\n";
			ReceiveInstructions instructions = inSituTestCase.ReceivePayloadRule;
			if (instructions == null)
			{
				return;
			}
			string stagingDirectory = inSituRunner.GetStagingDirectory();
			// The report rule is checked as if the message succeeded, so it is skipped only when
			// it is marked "when failed", whatever the outcome.
			if (ShouldWriteStatus(instructions.ReportRule, true))
			{
				string reportPath = stagingDirectory + instructions.ReportRule.ResponseId + ".sts";
				WriteTextFile(reportPath, "");
			}
			bool succeeded = error == null;
			UploadInstruction firstUpload = (UploadInstruction)instructions.PayloadUploads[0];
			if (ShouldWriteStatus((ResponseRule)firstUpload, succeeded))
			{
				string path = stagingDirectory + firstUpload.ResponseId + ".uld";
				string tempPath = stagingDirectory + firstUpload.ResponseId + ".wip";
				// An in-memory payload is written to a ".wip" file and renamed into place; a
				// payload on disk is moved from the incoming directory instead.
				if (signatureInfo != null)
				{
					byte[] payload = signatureInfo.GetData();
					if (payload != null && payload.Length != 0)
					{
						WriteBytesFile(tempPath, signatureInfo.GetData());
						System.IO.File.Move(tempPath, path);
					}
					else if (signatureInfo.GetFilePath().Length > 0)
					{
						System.IO.File.Move(System.IO.Path.Combine(incomingDirectory, signatureInfo.GetFilePath()), path);
					}
				}
			}
			// Attachment uploads run only when the attachment count equals the number of upload
			// rules after the first, so each rule pairs with one part.
			if (instructions.PayloadUploads.Count > 1 && requestContext.GetParts().GetCount() == instructions.PayloadUploads.Count - 1)
			{
				for (int i = 1; i < instructions.PayloadUploads.Count; i++)
				{
					UploadInstruction upload = (UploadInstruction)instructions.PayloadUploads[i];
					if (ShouldWriteStatus((ResponseRule)upload, succeeded))
					{
						string targetPath = stagingDirectory + upload.ResponseId + ".uld";
						System.IO.File.Move(((MimeAttachment)requestContext.GetParts().Get(i - 1)).GetTextContent(), targetPath);
					}
				}
			}
			if (ShouldWriteStatus(instructions.EncryptionRule, succeeded) && !encryptionType.Equals(""))
			{
				bool decrypted = (processingErrorFlags & 1) == 0;
				string path2 = stagingDirectory + instructions.EncryptionRule.ResponseId + (decrypted ? "_P" : "_N") + ".sts";
				WriteTextFile(path2, decrypted ? "" : text);
			}
			if (ShouldWriteStatus(instructions.SignatureRule, succeeded) && !signatureType.Equals(""))
			{
				// The signature passes only when neither the integrity bit 4 nor the
				// authentication bit 8 is set.
				bool signatureVerified = (processingErrorFlags & 0xC) == 0;
				string path3 = stagingDirectory + instructions.SignatureRule.ResponseId + (signatureVerified ? "_P" : "_N") + ".sts";
				WriteTextFile(path3, signatureVerified ? "" : text);
			}
			if (ShouldWriteStatus(instructions.CompressionRule, succeeded) && CompressionFormat != 0)
			{
				bool decompressed = (processingErrorFlags & 2) == 0;
				string path4 = stagingDirectory + instructions.CompressionRule.ResponseId + (decompressed ? "_P" : "_N") + ".sts";
				WriteTextFile(path4, decompressed ? "" : text);
			}
			for (int j = 0; j < instructions.ContentDispositionRules.Count; j++)
			{
				ResponseRule rule = (ResponseRule)instructions.ContentDispositionRules[j];
				if (ShouldWriteStatus(rule, succeeded))
				{
					string expectedName = (string)inSituTestCase.PayloadFileNames[j];
					// Entry 0 is compared with the main payload name and later entries with
					// attachment names, all with quotes and spaces trimmed.
					string received = ((j == 0) ? payloadFileName.ToString().Trim(new char[2] { '"', ' ' }) : ((MimeAttachment)requestContext.GetParts().Get(j - 1)).GetFileName().Trim(new char[2] { '"', ' ' }));
					bool nameMatches = expectedName.Equals(received);
					string path5 = stagingDirectory + rule.ResponseId + (nameMatches ? "_P" : "_N") + ".sts";
					WriteTextFile(path5, nameMatches ? "" : ("Expected " + expectedName + "; received " + received));
				}
			}
		}

		/// <summary>
		/// Compares the features the test case expects with those found: encryption, signature,
		/// compression, MDN requested and signed, and for AS2 also sync versus async and HTTPS
		/// delivery, plus payload file names. Every mismatch is added to inSituErrors, and the
		/// result is false if any occurred.
		/// </summary>
		private bool CheckInSituExpectations()
		{
			bool result = true;
			if (inSituTestCase.IsEncrypted != !encryptionType.Equals(""))
			{
				result = false;
				inSituErrors = inSituErrors + "\r\nEncryption mismatch. Expected: " + inSituTestCase.IsEncrypted + "; Received: " + (!encryptionType.Equals("")).ToString();
			}
			if (inSituTestCase.IsSigned != !signatureType.Equals(""))
			{
				result = false;
				inSituErrors = inSituErrors + "\r\nSignature mismatch. Expected: " + inSituTestCase.IsSigned + "; Received: " + (!signatureType.Equals("")).ToString();
			}
			if (inSituTestCase.UseCompression != CompressionFormat.Equals(1))
			{
				result = false;
				inSituErrors = inSituErrors + "\r\nCompression mismatch. Expected: " + inSituTestCase.UseCompression + "; Received: " + CompressionFormat.Equals(1).ToString();
			}
			if (inSituTestCase.MdnEnabled != !DispositionNotificationTo.Equals(""))
			{
				result = false;
				inSituErrors = inSituErrors + "\r\nMDN request mismatch. Expected: " + inSituTestCase.MdnEnabled + "; Received: " + (!DispositionNotificationTo.Equals("")).ToString();
			}
			if (inSituTestCase.MdnSigned != !SignatureProtocol.Equals(""))
			{
				result = false;
				inSituErrors = inSituErrors + "\r\nMDN signature request mismatch. Expected: " + inSituTestCase.MdnSigned + "; Received: " + (!SignatureProtocol.Equals("")).ToString();
			}
			if (inSituTestCase.Protocol == "AS2")
			{
				if (inSituTestCase.MdnSync != ReceiptDeliveryOption.Equals(""))
				{
					result = false;
					inSituErrors = inSituErrors + "\r\nMDN sync request mismatch. Expected: " + inSituTestCase.MdnSync + "; Received: " + ReceiptDeliveryOption.Equals("").ToString();
				}
				if (!inSituTestCase.MdnSync && inSituTestCase.AsyncMdnUseHttps != (ReceiptDeliveryOption.ToLower().IndexOf("https", StringComparison.Ordinal) != -1))
				{
					result = false;
					inSituErrors = inSituErrors + "\r\nMDN async SSL request mismatch. Expected: " + inSituTestCase.AsyncMdnUseHttps + "; Received: " + ReceiptDeliveryOption;
				}
			}
			if (inSituTestCase.ReceivePayloadRule != null && inSituTestCase.ReceivePayloadRule.ContentDispositionRules.Count > 0)
			{
				for (int i = 0; i < inSituTestCase.PayloadFileNames.Count; i++)
				{
					string expected = (string)inSituTestCase.PayloadFileNames[i];
					string received = ((i == 0) ? payloadFileName.ToString().Trim(new char[2] { '"', ' ' }) : ((MimeAttachment)requestContext.GetParts().Get(i - 1)).GetFileName().Trim(new char[2] { '"', ' ' }));
					if (!expected.Equals(received))
					{
						result = false;
						inSituErrors = inSituErrors + "\r\nExpected " + expected + "; received " + received;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Writes the InSitu files for the MDN step and the overall verdict. Expectations are
		/// checked only when the message had no processing flags. The transport upload gets the
		/// receipt headers, a CRLF and the body; payload uploads get the body alone.
		/// OutgoingReceipt must already exist.
		/// </summary>
		protected void WriteInSituResult(PgpException error)
		{
			bool noError = error == null;
			string message = (noError ? "" : error.GetErrorMessage());
			bool expectationsMet = processingErrorFlags == 0;
			if (expectationsMet)
			{
				expectationsMet = CheckInSituExpectations();
			}
			string stagingDirectory = inSituRunner.GetStagingDirectory();
			SendInstructions instructions = inSituTestCase.SendMdnRule;
			ResponseRule evaluateRule = inSituTestCase.EvaluateRule;
			if (instructions != null)
			{
				if (instructions.ReportRule != null && (instructions.ReportRule.Requirement != RequirementFormatConstants.WhenFailedRequirement || error != null))
				{
					string path = stagingDirectory + instructions.ReportRule.ResponseId + (noError ? "_P" : "_N") + ".sts";
					WriteTextFile(path, noError ? "" : message);
				}
				if (instructions.TransportUpload != null && (instructions.TransportUpload.Requirement != RequirementFormatConstants.WhenFailedRequirement || error != null))
				{
					System.IO.FileStream fileStream = new System.IO.FileStream(stagingDirectory + instructions.TransportUpload.ResponseId + ".uld", System.IO.FileMode.Create);
					byte[] receiptBytes = StringHelper.GetBytes(OutgoingReceipt.GetContent() + "\r\n");
					fileStream.Write(receiptBytes, 0, receiptBytes.Length);
					receiptBytes = OutgoingReceipt.GetData();
					fileStream.Write(receiptBytes, 0, receiptBytes.Length);
					fileStream.Close();
				}
				if (instructions.PayloadUploads != null)
				{
					for (int i = 0; i < instructions.PayloadUploads.Count; i++)
					{
						UploadInstruction upload = (UploadInstruction)instructions.PayloadUploads[i];
						if (upload.Requirement != RequirementFormatConstants.WhenFailedRequirement || error != null)
						{
							string path2 = stagingDirectory + upload.ResponseId + ".uld";
							WriteBytesFile(path2, OutgoingReceipt.GetData());
						}
					}
				}
			}
			// The evaluation passes only when sending produced no error and the receive
			// expectations held; otherwise both reasons are written into the "_N" file.
			if (evaluateRule != null)
			{
				bool passed = noError && expectationsMet;
				string text = "";
				if (!passed)
				{
					if (!expectationsMet)
					{
						text = text + "Receive failed: " + inSituErrors + "\r\n";
					}
					if (!noError)
					{
						text = text + "Send MDN failed: " + message + "\r\n";
					}
				}
				string path3 = stagingDirectory + evaluateRule.ResponseId + (passed ? "_P" : "_N") + ".sts";
				WriteTextFile(path3, passed ? "" : text);
			}
		}
	}
}
