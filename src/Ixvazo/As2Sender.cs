/*
 * Sends payloads over HTTP as AS2 messages and checks the Message Disposition Notification (MDN)
 * receipts that come back. Setters and ApplyConfigProperty fill the fields. SendMessage,
 * SendCemRequest, SendCemResponse and the PostToFile setting all go through PrepareOutgoingData,
 * which picks the payload source, builds a multipart or CEM body when needed, wraps it through
 * CmsEngine and builds OutgoingHeaders; Transmit then posts it and passes the reply to VerifyMdn.
 * ExpectedMic and micAlgorithm carry the MIC from preparation to the receipt check, and for
 * asynchronous receipts GetResponseBytes reloads them from an XML info file. ResumeSend saves a
 * prepared request under RestartDataDir and finishes it later with a HEAD probe and a
 * Content-Range post.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Ixvazo
{
	internal class As2Sender : HttpRequestClient, IAccessChecker, IHeaderWriter, IBlockWriter
	{
		/// <summary>
		/// Tokens that ShouldLog looks for in logOptions. "all" turns on every kind of output; the
		/// others turn on one each: status writes the .log file, errors the .err file, request the
		/// .req or .headers recording, payload the .dat recording and the CMS engine log, mdn the
		/// .mdn dump, and etag the .etag file written by ResumeSend.
		/// </summary>
		protected internal static string LogAllLevel = "all";
		protected internal static string LogStatusLevel = "status";
		protected internal static string LogErrorsLevel = "errors";
		protected internal static string LogRequestLevel = "request";
		protected internal static string LogPayloadLevel = "payload";
		protected internal static string LogMdnLevel = "mdn";
		protected internal static string LogEtagLevel = "etag";

		public const int ModeOff = 0;
		public const int ModeOn = 1;
		public const int StateNone = 0;
		public const int StateActive = 1;
		public const int StateDone = 2;
		public const string DefaultAs2Version = "1.2";
		/// <summary>
		/// MIC of the outgoing content, paired with micAlgorithm. It is usually the bytes of a text
		/// value that GetExpectedMic and CheckDisposition read back as a string. Null means no MIC
		/// is known, and CheckDisposition then rejects any MIC the MDN reports with error 524.
		/// </summary>
		protected internal byte[] ExpectedMic;
		/// <summary>
		/// The MDN being checked. Transmit sets it from the HTTP reply and ParseMdn sets it for a
		/// receipt that arrives separately; GetResponseBytes and GetResponseHeaders refuse to run
		/// while it is null.
		/// </summary>
		protected internal DispositionReceipt ReceivedMdn;
		/// <summary>
		/// When true, the request headers are written to a separate .headers log instead of being
		/// put in front of the body in the .req recording.
		/// </summary>
		private bool logHeadersSeparately;
		protected internal LogWriter messageLog;
		/// <summary>
		/// 0 means no compression and 1 means compress. SetCompressionFormat rejects any other
		/// value, and PrepareOutgoingData turns compression on only for 1.
		/// </summary>
		public int CompressionFormat;
		/// <summary>
		/// PrimarySignerCert and secondarySignerCert are the certificates used to check MDN
		/// signatures. receiptSignerCertType == 1 sends the receipt-signer accessors to the
		/// secondary slot; any other value sends them to the primary slot.
		/// </summary>
		public CertificateManager2 PrimarySignerCert;
		private CertificateManager2 secondarySignerCert;
		private int receiptSignerCertType;
		/// <summary>
		/// When true, message ids used to name log, info and restart-related files are replaced by
		/// the HashMessageId form.
		/// </summary>
		private bool hashLogNames;
		/// <summary>
		/// True only after SetMessageId has stored a caller-supplied id verbatim.
		/// GenerateMessageId, RegenerateMessageIdPrefix, Reset and the other SetMessageId cases all
		/// clear it.
		/// </summary>
		protected internal bool fromIsSimple;
		/// <summary>
		/// When true, PrepareOutgoingData calls CmsEngine.SetOpaque(true) before it builds a
		/// signed, encrypted or compressed stream.
		/// </summary>
		private bool binarySignature;
		/// <summary>
		/// Selects base64 part encoding in multipart bodies, picks the base64 MIME wrapping path
		/// when no S/MIME layer is used, and is passed to CmsEngine.CreateOutputStream otherwise.
		/// </summary>
		protected internal bool ApplyB64Encoding;
		/// <summary>
		/// Lets VerifyMdn accept a signed receipt when no receipt signer certificate is configured
		/// and the signature filter reports no verifier certificate.
		/// </summary>
		private bool acceptAnySignerCert;
		/// <summary>
		/// A value of 1 sends SetSslCertificate and GetSslCertificate to caCertificate; any other
		/// value sends them to the SSL client certificate.
		/// </summary>
		private int sslAcceptServerCertType;
		/// <summary>
		/// Reused document that BuildMultipartPayload fills with the payload part and the
		/// attachment parts to produce a multipart/related body.
		/// </summary>
		private MimeDocument mimeDocument;
		/// <summary>
		/// Holds the signing, rollover and encryption settings and wraps the outgoing stream. Its
		/// GetRecordFile list holds the partner encryption certificates; a non-empty list, together
		/// with a non-empty cipher spec, makes PrepareOutgoingData encrypt.
		/// </summary>
		protected internal SmimeProcessor CmsEngine;
		/// <summary>
		/// Both are set by BufferStream. tempFile is the spool file behind the buffered body and
		/// stays null when buffering happens in memory; tempFileLength is the number of bytes
		/// copied. Transmit and PostToFile delete the file when they finish.
		/// </summary>
		private FilePath tempFile;
		private long tempFileLength;
		/// <summary>
		/// 0 for a normal payload, 1 while a CEM request is built and 2 for a CEM response.
		/// SendCemRequest, SendCemResponse and the PostToFile setting set it and put it back to 0
		/// in a finally block.
		/// </summary>
		private int cemMode;
		/// <summary>
		/// When false, CheckDisposition turns a processed/warning disposition into an error. The
		/// duplicate-document warning is the one exception.
		/// </summary>
		private bool allowMdnWarnings;
		private bool normalizeMic;
		private bool acceptAnyHashAlgorithm;
		private IEventWriter eventWriter;
		/// <summary>
		/// Hash code for the MIC: 0 none, 1 sha1, 2 md5, 3 sha-224, 4 sha-256, 5 sha-384, 6
		/// sha-512. SetExpectedMic, GetExpectedMic, UpdateMicAlgorithm and CheckDisposition all use
		/// this same mapping.
		/// </summary>
		private int micAlgorithm;
		/// <summary>
		/// ReceivedDataBuffer collects the bytes passed to OnBytesWritten, and SentDataBuffer
		/// collects the bytes passed to OnDataReceived. WriteInSituFile uploads the first one for
		/// the send rule and the second one for the MDN rule. Transmit creates ReceivedDataBuffer
		/// only while a test case is active, but creates SentDataBuffer on every send.
		/// </summary>
		protected internal ByteBuffer2 ReceivedDataBuffer;
		protected internal ByteBuffer2 SentDataBuffer;
		/// <summary>
		/// The current test case and the runner that found it. While InSituTestRequest is non-null,
		/// sending and receipt checking write status and upload files for it through
		/// WriteInSituFile.
		/// </summary>
		protected TestCase InSituTestRequest;
		protected XmlTestCaseRunner InSituSettings;
		/// <summary>
		/// True only while VerifyMdn runs for an asynchronous receipt. WriteInSituFile uses it to
		/// choose which MDN bytes to upload.
		/// </summary>
		private bool verifyingAsyncReceipt;
		/// <summary>
		/// Source of the payload. PrepareOutgoingData tries its input stream first, then its file
		/// path, then its byte array.
		/// </summary>
		public SignatureInfo Payload = new SignatureInfo();
		private CertificateExchange certificateExchange = new CertificateExchange();
		/// <summary>
		/// Names of the self and partner profiles. ApplyProfiles does nothing until both have been
		/// set.
		/// </summary>
		private string selfProfile = "";
		private string partnerProfile = "";
		protected internal bool AllowUnsignedPayload = true;
		public string As2From = "";
		public string As2To = "";
		public string As2Version = "1.2";
		public string MdnTo = "";
		/// <summary>
		/// Default Disposition-Notification-Options asking for an optional pkcs7 signed receipt
		/// with a sha-256 or sha1 MIC. Because sha-256 appears first, DetectHashAlgorithm picks
		/// sha-256 from this string.
		/// </summary>
		public string MdnOptions = "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha-256, sha1";
		/// <summary>
		/// URL for an asynchronous MDN. When it is empty and MdnTo is set, the MDN is expected in
		/// the HTTP reply itself.
		/// </summary>
		public string ReceiptDeliveryOption = "";
		/// <summary>
		/// Set by BuildMultipartPayload. When it is non-empty, it replaces the payload's own
		/// content type in the headers that PrepareOutgoingData writes.
		/// </summary>
		public string MultipartContentType = "";
		/// <summary>
		/// Placeholder that ResetRequestKind returns before any MDN has been received.
		/// </summary>
		protected internal DispositionReceipt DefaultMimeMessage = new DispositionReceipt();
		private string logOptions = LogAllLevel;
		public string SigningAlgorithm = "";
		public string AsyncMdnInfoDir = "";
		public string RestartDataDir = "";
		private ObjectList attachments = new ObjectList();
		/// <summary>
		/// Message id used by the previous PrepareOutgoingData call. If the current id is the same,
		/// it gets a fresh local part, so two preparations in a row do not reuse one id.
		/// </summary>
		private string lastMessageId = "";
		/// <summary>
		/// Form of the message id used in file names: the raw id, its hash, or the
		/// ProfileStore.GetLength result, depending on the caller.
		/// </summary>
		public string EncodedMessageId = "";
		public string MessageId = "";
		/// <summary>
		/// When true, WriteTransactionField wraps the encoded message id in braces.
		/// </summary>
		private bool quoteEncodedMessageId = true;
		/// <summary>
		/// Parallel lists: a custom header's name and its value sit at the same index, and
		/// AddCustomHeader keeps the two lists in step.
		/// </summary>
		private ObjectList customHeaderNames = new ObjectList();
		private ObjectList customHeaderValues = new ObjectList();
		public string Subject = "";
		/// <summary>
		/// Trace text that grows during sends and checks; the DebugInfo setting returns it.
		/// </summary>
		protected internal string DebugLog = "";
		/// <summary>
		/// Header names are fields so they can be changed. An empty As2ToHeaderName drops the whole
		/// AS2 identity block in GetCookies, and an empty name also removes the matching "must be
		/// set" check in PrepareOutgoingData. InitStandardHeaders copies these names when it runs,
		/// so later changes do not reach standardHeaders.
		/// </summary>
		protected internal string As2FromHeaderName = "AS2-From";
		protected internal string As2ToHeaderName = "AS2-To";
		protected internal string As2VersionHeaderName = "AS2-Version";
		protected internal string EdiintFeaturesHeaderName = "EDIINT-Features";
		protected internal string EdiintFeatures = "CEM, multiple-attachments, AS2-Reliability";
		/// <summary>
		/// Header names that GetCookies writes itself or that ApplyCustomStandardHeaders maps to
		/// client setters. Custom headers with these names are never emitted as raw headers.
		/// InitStandardHeaders fills all 16 slots.
		/// </summary>
		private string[] standardHeaders = new string[16];
		/// <summary>
		/// Request headers built by PrepareOutgoingData, then extended with content or S/MIME
		/// headers, and finally passed to SetOtherHeaders before the POST.
		/// </summary>
		protected internal string OutgoingHeaders = "";
		/// <summary>
		/// Base name of the saved restart files: the file-safe encoding of As2To, an underscore,
		/// and the hex form of ExpectedMic. It is also sent as the Etag value.
		/// </summary>
		private string restartFileName = "";
		/// <summary>
		/// When set, BufferStream spools the body to a temp file in this directory instead of
		/// holding it in memory.
		/// </summary>
		private string encodeTempDir = "";
		/// <summary>
		/// Adds a Content-Transfer-Encoding: binary header to the inner MIME headers of a single
		/// payload that is signed, encrypted or compressed.
		/// </summary>
		private bool sendContentTransferEncoding = true;
		/// <summary>
		/// When true, PostToFile writes the HTTP request line and headers before the body; when
		/// false it writes only the body and saves the head in messageHeaders.
		/// </summary>
		private bool includeHeaders = true;
		private string messageHeaders = "";
		/// <summary>
		/// Caller data that is stored in restart info files, passed to CmsEngine.SetEncoderParts,
		/// restored from async info files, and written out by WriteTransactionField.
		/// </summary>
		private string customData = "";
		/// <summary>
		/// When true, header parameter values are put in double quotes. When false, the quotes are
		/// left out, and any quotes in the S/MIME headers are removed.
		/// </summary>
		private bool useQuotesInHeaders = true;
		/// <summary>
		/// Passed to the signature filter's ApplyConfig when a signed receipt is checked.
		/// </summary>
		private string requiredSignatureAlgorithms = "";
		/// <summary>
		/// rsaHashAlgorithm, mgfHashAlgorithm and oaepParams are handed to CmsEngine.SetDigestName,
		/// SetEncoding and PassThrough on every preparation.
		/// </summary>
		private string rsaHashAlgorithm = "sha256";
		private string mgfHashAlgorithm = "";
		private string oaepParams = "";
		protected internal string InSituMyId = "";
		protected internal string DataDirectory = "";
		protected internal string InSituRequestDir = "";
		protected internal string InSituLogDir = "";
		protected internal string InSituStatusDir = "";
		protected internal string InSituArchiveDir = "";
		protected internal string InSituPayloadDir = "";

		/// <summary>
		/// Uses the owner as the event sink when it implements IEventWriter. Creates the log
		/// writer, MIME document and CMS engine on the shared sync object, gives the sender a fresh
		/// message id and sets default HTTP settings. MessageId must exist before
		/// RegenerateMessageIdPrefix can keep its domain part.
		/// </summary>
		public As2Sender(object owner, object syncObject) : base(owner, syncObject)
		{
			if (owner is IEventWriter)
			{
				eventWriter = (IEventWriter) owner;
			}
			messageLog = new LogWriter(this);
			mimeDocument = new MimeDocument(null, syncObject);
			CmsEngine = new SmimeProcessor(syncObject);
			this.GenerateMessageId();
			InitStandardHeaders();
			SetHttpVersion(HttpRequestClient.Version11String);
			this.SetUserAgent("IPWorks EDI AS2Sender Component - www.nsoftware.com");
			this.SetRetryValue(SecurityProvider.FlagMedium);
			messageLog.SetFileNamePattern("%Timestamp%-sent");
		}

		/// <summary>
		/// Fills the 16 slots in a fixed order. Adding a standard header means growing the array at
		/// its declaration, because IsStandardHeader scans every slot.
		/// </summary>
		protected internal virtual void InitStandardHeaders()
		{
			int index = 0;
			standardHeaders[index++] = "Accept";
			standardHeaders[index++] = "From";
			standardHeaders[index++] = "Referer";
			standardHeaders[index++] = "Pragma";
			standardHeaders[index++] = "Date";
			standardHeaders[index++] = As2ToHeaderName;
			standardHeaders[index++] = this.As2FromHeaderName;
			standardHeaders[index++] = As2VersionHeaderName;
			standardHeaders[index++] = this.EdiintFeaturesHeaderName;
			standardHeaders[index++] = "Subject";
			standardHeaders[index++] = "Message-Id";
			standardHeaders[index++] = "Disposition-Notification-To";
			standardHeaders[index++] = "Disposition-Notification-Options";
			standardHeaders[index++] = "Receipt-Delivery-Option";
			standardHeaders[index++] = "Host";
			standardHeaders[index++] = "Content-Length";
		}

		/// <summary>
		/// Returns send settings to their defaults and draws a new message id. Signer and SSL
		/// certificates, attachments, logOptions and most boolean flags are not touched, so they
		/// survive a Reset.
		/// </summary>
		public override void Reset()
		{
			base.CleanSession();
			InSituTestRequest = null;
			ExpectedMic = null;
			Payload = new SignatureInfo();
			As2From = "";
			As2To = "";
			As2Version = "1.2";
			MdnTo = "";
			MdnOptions = "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha-256, sha1";
			this.ReceiptDeliveryOption = "";
			CompressionFormat = 0;
			ReceivedMdn = null;
			lastMessageId = "";
			SigningAlgorithm = "";
			MessageId = "";
			fromIsSimple = false;
			this.Subject = "";
			restartFileName = "";
			this.encodeTempDir = "";
			SetContentType(null);
			selfProfile = "";
			partnerProfile = "";
			customHeaderNames = new ObjectList();
			customHeaderValues = new ObjectList();
			mimeDocument.OpenRecordFile();
			sendContentTransferEncoding = false;
			includeHeaders = true;
			this.messageHeaders = "";
			// MessageId was cleared just above, so GenerateMessageId builds both the local part
			// and the domain part fresh instead of keeping an old domain.
			this.GenerateMessageId();
			messageLog.SetFileNamePattern("%Timestamp%-sent");
			CmsEngine.GetSyncLock();
		}

		/// <summary>
		/// Returns As2From. PrepareOutgoingData requires it to be non-empty whenever
		/// As2FromHeaderName is non-empty.
		/// </summary>
		public string GetConfiguration()
		{
			return As2From;
		}

		public void SetAs2From(string value)
		{
			As2From = value;
		}

		/// <summary>
		/// Returns As2To. It must be non-empty before posting, and it also forms the prefix of
		/// restart file names.
		/// </summary>
		public string UpdateDelayClock()
		{
			return As2To;
		}

		public void SetAs2To(string value)
		{
			As2To = value;
		}

		/// <summary>
		/// Returns As2Version, which goes verbatim into the AS2-Version header. A valueless
		/// AS2Version setting reads it through this method.
		/// </summary>
		public string GetRecordFile()
		{
			return As2Version;
		}

		public void SetAs2Version(string value)
		{
			As2Version = value;
		}

		/// <summary>
		/// Returns CompressionFormat. PrepareOutgoingData treats a value of 1 as compression on.
		/// </summary>
		public int GetDataStream()
		{
			return CompressionFormat;
		}

		/// <summary>
		/// Only 0 and 1 are accepted. For example, 2 throws error 511 and keeps the old value.
		/// </summary>
		public void SetCompressionFormat(int format)
		{
			if ((format != 0) && (format != 1))
			{
				throw new PgpException(511, "Unsupported compression format.");
			}
			CompressionFormat = format;
		}

		public SignatureInfo IsPlatformSecurityEnabled()
		{
			return Payload;
		}

		public void SetPayload(SignatureInfo payload)
		{
			Payload = payload;
		}

		/// <summary>
		/// Returns the CMS engine's cipher spec. When it is empty, PrepareOutgoingData does not
		/// encrypt, even if encryption certificates are present.
		/// </summary>
		public string GetPostDataAfterNegotiate()
		{
			return CmsEngine.GetCipherSpec();
		}

		/// <summary>
		/// ApplyProfiles calls this with "3DES" when the partner wants encryption and with an empty
		/// string when it does not.
		/// </summary>
		public void SetEncryptionAlgorithm(string algorithm)
		{
			CmsEngine.ParseIntLenient(algorithm);
		}

		public string IsWindowsPlatform()
		{
			return messageLog.GetPath();
		}

		public string GetCharsetModeValue()
		{
			return messageLog.GetDirectory();
		}

		/// <summary>
		/// ApplyProfiles points this at the partner's Sent folder when the partner profile supplies
		/// one.
		/// </summary>
		public void SetLogDirectory(string directory)
		{
			messageLog.SetDirectoryPattern(directory);
		}

		public string CleanSession()
		{
			return logOptions;
		}

		/// <summary>
		/// Stored as given. The LogOptions setting lower-cases the value first, which matters
		/// because ShouldLog matches the lower-case tokens with ordinal comparison.
		/// </summary>
		public void SetLogOptions(string options)
		{
			logOptions = options;
		}

		/// <summary>
		/// Plain substring test: "all" anywhere in the options turns on every level; otherwise the
		/// level's own token must appear. Example: with "status,errors", ShouldLog("errors") is
		/// true and ShouldLog("mdn") is false.
		/// </summary>
		protected internal bool ShouldLog(string level)
		{
			return ((logOptions.IndexOf(LogAllLevel, StringComparison.Ordinal) != -1) || (!(logOptions.IndexOf(level, StringComparison.Ordinal) == -1)));
		}

		public string IsLegacyPlatformSecurity()
		{
			return AsyncMdnInfoDir;
		}

		/// <summary>
		/// An empty argument leaves the field empty, which turns off async info lookups. Otherwise
		/// the path is made absolute, given a trailing separator so that message-id file names can
		/// be joined to it, and created if it does not exist. Any failure is rethrown as error 614.
		/// </summary>
		public void SetAsyncMdnInfoDir(string directory)
		{
			AsyncMdnInfoDir = "";
			if (directory.Equals(""))
			{
				return;
			}
			try
			{
				AsyncMdnInfoDir = new FilePath(directory).GetAbsolutePath();
				if (!AsyncMdnInfoDir.EndsWith(Convert.ToString(FilePath.SeparatorChar), StringComparison.Ordinal))
				{
					AsyncMdnInfoDir += FilePath.SeparatorChar;
				}
				if (!new FilePath(AsyncMdnInfoDir).Exists())
				{
					new FilePath(AsyncMdnInfoDir).CreateDirectories();
				}
			}
			catch (Exception ex)
			{
				throw new PgpException(614, PgpException.DescribeError(ex));
			}
		}

		public string IsReady()
		{
			return this.ReceiptDeliveryOption;
		}

		/// <summary>
		/// Setting a URL asks for an asynchronous MDN. Transmit then does not expect a receipt in
		/// the HTTP reply, and GetCookies sends this value as Receipt-delivery-option.
		/// </summary>
		public void SetAsyncMdnUrl(string url)
		{
			this.ReceiptDeliveryOption = url;
		}

		public string GetMdnOptions()
		{
			return MdnOptions;
		}

		/// <summary>
		/// A bare hash name (sha1, sha-1, md5, sha-256, sha-384, sha-512 or sha-224, in any case)
		/// is expanded into a full options string asking for an optional signed receipt with that
		/// MIC algorithm. Any other text, including an empty string or "sha256" without the hyphen,
		/// is stored unchanged. Example: "SHA-256" becomes the string ending in
		/// "signed-receipt-micalg=optional, sha-256".
		/// </summary>
		public void SetMdnOptions(string options)
		{
			if (options.ToLower(CultureInfo.InvariantCulture).Equals("sha1") || options.ToLower(CultureInfo.InvariantCulture).Equals("sha-1"))
			{
				options = "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha1";
			}
			else if (options.ToLower(CultureInfo.InvariantCulture).Equals("md5"))
			{
				options = "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, md5";
			}
			else if (options.ToLower(CultureInfo.InvariantCulture).Equals("sha-256"))
			{
				options = "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha-256";
			}
			else if (options.ToLower(CultureInfo.InvariantCulture).Equals("sha-384"))
			{
				options = "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha-384";
			}
			else if (options.ToLower(CultureInfo.InvariantCulture).Equals("sha-512"))
			{
				options = "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha-512";
			}
			else if (options.ToLower(CultureInfo.InvariantCulture).Equals("sha-224"))
			{
				options = "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha-224";
			}
			MdnOptions = options;
		}

		public string GetResponseState()
		{
			return MdnTo;
		}

		/// <summary>
		/// A non-empty MdnTo is what asks for an MDN at all. It controls the
		/// Disposition-Notification headers, MIC computation when signing is off, and whether
		/// VerifyMdn expects a receipt.
		/// </summary>
		public void SetMdnTo(string value)
		{
			MdnTo = value;
		}

		public virtual string IsContentLengthZero()
		{
			return MessageId;
		}

		public void SetMessageId(string messageId)
		{
			fromIsSimple = false;
			if (messageId.Equals(""))
			{
				RegenerateMessageIdPrefix();
				return;
			}
			if (messageId.StartsWith("@", StringComparison.Ordinal))
			{
				messageId = StringHelper.Substring(messageId, 1);
				char[] invalidChars = new char[]{'"', '(', ')', '<', '>', '[', ']', ':', ';', '@', ',', '.', ' ', '\t', '\r', '\n'};
				for (int i = 0; i < invalidChars.Length; i++)
				{
					messageId = messageId.Replace(invalidChars[i], '_');
				}
				MessageId = "x" + "@" + messageId;
				RegenerateMessageIdPrefix();
				return;
			}
			MessageId = messageId;
			fromIsSimple = true;
		}

		/// <summary>
		/// Takes one or more CRLF-separated lines of the form "value, algorithm", as GetExpectedMic
		/// writes them. Each line overwrites the one before, so the last line wins. The suffix test
		/// is case-sensitive, so ", SHA1" throws error 524. Example: "abc=, sha-256" sets
		/// micAlgorithm to 4 and ExpectedMic to the bytes of "abc=". An empty string clears
		/// ExpectedMic but leaves micAlgorithm unchanged.
		/// </summary>
		public void SetExpectedMic(string mic)
		{
			if (mic.Equals(""))
			{
				ExpectedMic = null;
				return;
			}
			PathQuery tokenizer = new PathQuery(mic, "\r\n");
			while (tokenizer.HasMoreTokens())
			{
				string line = tokenizer.NextToken();
				if (line.EndsWith(", sha1", StringComparison.Ordinal))
				{
					micAlgorithm = 1;
					ExpectedMic = StringHelper.GetBytes(StringHelper.Substring(line, 0, line.ToLower(CultureInfo.InvariantCulture).IndexOf(", sha1", StringComparison.Ordinal)));
				}
				else if (line.EndsWith(", sha-1", StringComparison.Ordinal))
				{
					micAlgorithm = 1;
					ExpectedMic = StringHelper.GetBytes(StringHelper.Substring(line, 0, line.ToLower(CultureInfo.InvariantCulture).IndexOf(", sha-1", StringComparison.Ordinal)));
				}
				else if (line.EndsWith(", md5", StringComparison.Ordinal))
				{
					micAlgorithm = 2;
					ExpectedMic = StringHelper.GetBytes(StringHelper.Substring(line, 0, line.ToLower(CultureInfo.InvariantCulture).IndexOf(", md5", StringComparison.Ordinal)));
				}
				else if (line.EndsWith(", sha-256", StringComparison.Ordinal))
				{
					micAlgorithm = 4;
					ExpectedMic = StringHelper.GetBytes(StringHelper.Substring(line, 0, line.ToLower(CultureInfo.InvariantCulture).IndexOf(", sha-256", StringComparison.Ordinal)));
				}
				else if (line.EndsWith(", sha-384", StringComparison.Ordinal))
				{
					micAlgorithm = 5;
					ExpectedMic = StringHelper.GetBytes(StringHelper.Substring(line, 0, line.ToLower(CultureInfo.InvariantCulture).IndexOf(", sha-384", StringComparison.Ordinal)));
				}
				else if (line.EndsWith(", sha-512", StringComparison.Ordinal))
				{
					micAlgorithm = 6;
					ExpectedMic = StringHelper.GetBytes(StringHelper.Substring(line, 0, line.ToLower(CultureInfo.InvariantCulture).IndexOf(", sha-512", StringComparison.Ordinal)));
				}
				else if (line.EndsWith(", sha-224", StringComparison.Ordinal))
				{
					micAlgorithm = 3;
					ExpectedMic = StringHelper.GetBytes(StringHelper.Substring(line, 0, line.ToLower(CultureInfo.InvariantCulture).IndexOf(", sha-224", StringComparison.Ordinal)));
				}
				else
				{
					string message = "Unrecognized or absent hashing algorithm name in MIC value " + line;
					throw new PgpException(524, message);
				}
			}
		}

		/// <summary>
		/// Inverse of SetExpectedMic: the value, a comma and space, the algorithm name and a CRLF.
		/// It returns an empty string when there is no MIC, and the bare value without a suffix
		/// when micAlgorithm is 0 or not in the mapping.
		/// </summary>
		public string GetExpectedMic()
		{
			string mic = "";
			if (ExpectedMic != null)
			{
				mic += StringHelper.GetString(ExpectedMic);
				if (micAlgorithm == 2)
				{
					mic += ", md5\r\n";
				}
				else if (micAlgorithm == 1)
				{
					mic += ", sha1\r\n";
				}
				else if (micAlgorithm == 4)
				{
					mic += ", sha-256\r\n";
				}
				else if (micAlgorithm == 5)
				{
					mic += ", sha-384\r\n";
				}
				else if (micAlgorithm == 6)
				{
					mic += ", sha-512\r\n";
				}
				else if (micAlgorithm == 3)
				{
					mic += ", sha-224\r\n";
				}
			}
			return mic;
		}

		/// <summary>
		/// receiptSignerCertType chooses which of the two signer slots this getter and the matching
		/// setter use.
		/// </summary>
		public CertificateManager2 GetReceiptSignerCertificate()
		{
			if (receiptSignerCertType == 1)
			{
				return secondarySignerCert;
			}
			return PrimarySignerCert;
		}

		public void SetReceiptSignerCertificate(CertificateManager2 certificate)
		{
			if (receiptSignerCertType == 1)
			{
				secondarySignerCert = certificate;
				return;
			}
			PrimarySignerCert = certificate;
		}

		/// <summary>
		/// A partner SSL certificate from ApplyProfiles also comes through here, so
		/// sslAcceptServerCertType decides whether it becomes the CA certificate or the client
		/// certificate.
		/// </summary>
		public void SetSslCertificate(CertificateManager2 certificate)
		{
			if (sslAcceptServerCertType == 1)
			{
				caCertificate = certificate;
				return;
			}
			this.SetSslClientCertificate(certificate);
		}

		public CertificateManager2 GetSslCertificate()
		{
			if (sslAcceptServerCertType == 1)
			{
				return caCertificate;
			}
			return this.GetSslClientCertificate();
		}

		/// <summary>
		/// Falls back to the placeholder receipt, so callers get an object instead of null before
		/// any MDN arrives.
		/// </summary>
		public DispositionReceipt ResetRequestKind()
		{
			if (ReceivedMdn != null)
			{
				return ReceivedMdn;
			}
			return DefaultMimeMessage;
		}

		/// <summary>
		/// Adopts an MDN that arrived outside Transmit, for example an asynchronous receipt or one
		/// read by LoadMdnFile. Parse errors and a missing original message id are both logged and
		/// rethrown as error 611. The log file is created lazily first, but only when a log
		/// directory is set and no file is open yet.
		/// </summary>
		public void ParseMdn(DispositionReceipt mdn)
		{
			ReceivedMdn = mdn;
			try
			{
				ObjectList headers = new ObjectList();
				HeaderBlock.ParseInto(headers, ReceivedMdn.GetContent());
				// The receipt travels in the opposite direction, so its AS2-From header becomes
				// As2To and its AS2-To header becomes As2From. Example: an MDN from PARTNER to ME
				// sets As2To to PARTNER and As2From to ME.
				As2To = UnquoteHeaderValue(SmimeMessage.FormatHeaderCollection(headers, this.As2FromHeaderName));
				As2From = UnquoteHeaderValue(SmimeMessage.FormatHeaderCollection(headers, As2ToHeaderName));
				// Must come after the swap above, because LoadInSituTest looks up the test case
				// using As2To and As2From.
				if ((InSituMyId != null) && (InSituMyId.Length > 0))
				{
					LoadInSituTest();
				}
				MessageId = ReceivedMdn.GetOriginalMessageId();
				if (hashLogNames)
				{
					EncodedMessageId = HashMessageId(MessageId);
				}
			}
			catch (Exception ex)
			{
				if ((!messageLog.IsDirectoryEmpty()) && (!messageLog.HasPath()))
				{
					messageLog.CreateLogFile();
				}
				string message = "Could not parse incoming message as an MDN: " + PgpException.DescribeError(ex);
				if (this.ShouldLog(LogStatusLevel))
				{
					messageLog.WriteText(".log", message);
				}
				if (this.ShouldLog(LogErrorsLevel))
				{
					messageLog.WriteText(".err", message);
				}
				if (this.ShouldLog(LogMdnLevel))
				{
					// The .mdn log gets the MDN header text followed by a CRLF, and then the raw
					// body bytes.
					messageLog.WriteBytes(".mdn", StringHelper.EncodeBytes(ReceivedMdn.GetContent() + "\r\n"));
					messageLog.WriteBytes(".mdn", ReceivedMdn.GetData());
				}
				string error = "Message was not a valid Message Disposition Notification.";
				throw new PgpException(611, error);
			}
			// Reached after a successful parse that produced a null or empty original message id.
			if ((MessageId == null) || (MessageId.Equals("")))
			{
				string message = "Could not parse Message Id in MDN.";
				if ((!messageLog.IsDirectoryEmpty()) && (!messageLog.HasPath()))
				{
					messageLog.CreateLogFile();
				}
				if (this.ShouldLog(LogStatusLevel))
				{
					messageLog.WriteText(".log", message);
				}
				if (this.ShouldLog(LogErrorsLevel))
				{
					messageLog.WriteText(".err", message);
				}
				if (this.ShouldLog(LogMdnLevel))
				{
					messageLog.WriteBytes(".mdn", StringHelper.EncodeBytes(ReceivedMdn.GetContent() + "\r\n"));
					messageLog.WriteBytes(".mdn", ReceivedMdn.GetData());
				}
				string error = "Was not able to find a MessageId.";
				throw new PgpException(611, error);
			}
		}

		/// <summary>
		/// Returns the encryption certificate list. A non-empty list is the first of the two
		/// conditions for encryption in PrepareOutgoingData.
		/// </summary>
		public ObjectList IsIdle()
		{
			return CmsEngine.GetRecordFile();
		}

		public string GetRequestUrl()
		{
			return SigningAlgorithm;
		}

		/// <summary>
		/// Any normalization failure becomes error 601. A non-empty result is also fed to
		/// SetMdnOptions, so choosing a signing algorithm replaces custom MDN options: with the
		/// expanded string when it is a name SetMdnOptions knows, or with the normalized name
		/// itself otherwise.
		/// </summary>
		public void SetSigningAlgorithm(string algorithm)
		{
			try
			{
				SigningAlgorithm = Hl7Utilities.NormalizeHashAlgorithm(algorithm);
			}
			catch (PgpException)
			{
				throw new PgpException(601, "Unsupported signature algorithm.");
			}
			if (SigningAlgorithm.Length > 0)
			{
				SetMdnOptions(SigningAlgorithm);
			}
		}

		/// <summary>
		/// A non-null result turns signing on in PrepareOutgoingData and makes UpdateMicAlgorithm
		/// compute a MIC code.
		/// </summary>
		public CertificateManager2 GetHost()
		{
			return CmsEngine.IsReady();
		}

		public CertificateManager2 GetPath()
		{
			return CmsEngine.GetCharsetModeValue();
		}

		/// <summary>
		/// Null is accepted and passed on. A certificate without a private key is rejected, because
		/// it could not sign.
		/// </summary>
		public void SetSigningCertificate(CertificateManager2 certificate)
		{
			if ((certificate != null) && (!certificate.HasPrivateKey()))
			{
				throw new PgpException(ErrorCodes.ErrorCode223, "SigningCert must have a private key.");
			}
			CmsEngine.SetFirstCertificate(certificate);
		}

		/// <summary>
		/// Same private-key rule as the primary signing certificate; the certificate goes to the
		/// CMS engine's second slot.
		/// </summary>
		public void SetRolloverSigningCertificate(CertificateManager2 certificate)
		{
			if ((certificate != null) && (!certificate.HasPrivateKey()))
			{
				throw new PgpException(ErrorCodes.ErrorCode223, "RolloverSigningCert must have a private key.");
			}
			CmsEngine.SetSecondCertificate(certificate);
		}

		public bool GetPostData()
		{
			return acceptAnySignerCert;
		}

		/// <summary>
		/// Read by VerifyMdn only when no receipt signer certificate is configured and the filter
		/// finds no verifier certificate.
		/// </summary>
		public void SetAcceptAnySignerCert(bool value)
		{
			acceptAnySignerCert = value;
		}

		public bool IsRequestRecording()
		{
			return CmsEngine.IsCanonicalized();
		}

		public void SetUsePss(bool value)
		{
			CmsEngine.SetCanonicalized(value);
		}

		public bool GetRequestRecordingText()
		{
			return CmsEngine.IsPaddingEnabled();
		}

		public void SetUseOaep(bool value)
		{
			CmsEngine.SetPaddingEnabled(value);
		}

		public string GetAllowCompression()
		{
			return this.Subject;
		}

		public void SetSubject(string subject)
		{
			this.Subject = subject;
		}

		public ObjectList GetEncodeUrl()
		{
			return attachments;
		}

		public ObjectList GetAuthScheme()
		{
			return certificateExchange.GetTrustItems();
		}

		/// <summary>
		/// A non-empty list makes PrepareOutgoingData wrap the payload and these attachments in a
		/// multipart/related body.
		/// </summary>
		public void SetAttachments(ObjectList value)
		{
			attachments = value;
		}

		public string GetAccept()
		{
			return restartFileName;
		}

		/// <summary>
		/// An empty name makes ResumeSend prepare and save a new request; a non-empty name selects
		/// saved files to resume.
		/// </summary>
		public void SetRestartFileName(string fileName)
		{
			restartFileName = fileName;
		}

		public string GetFrom()
		{
			return RestartDataDir;
		}

		/// <summary>
		/// A non-empty directory sends SendMessage down the ResumeSend path instead of a plain
		/// POST.
		/// </summary>
		public void SetRestartDataDir(string directory)
		{
			RestartDataDir = directory;
		}

		public string GetUserAgent()
		{
			return messageLog.GetFileNamePattern();
		}

		public void SetLogFileName(string pattern)
		{
			messageLog.SetFileNamePattern(pattern);
		}

		public bool GetIfModifiedSince()
		{
			return normalizeMic;
		}

		/// <summary>
		/// Passed to the signature filter's SetStrictChain when a signed receipt is checked.
		/// </summary>
		public void SetNormalizeMic(bool value)
		{
			normalizeMic = value;
		}

		public void SetRsaHashAlgorithm(string algorithm)
		{
			rsaHashAlgorithm = algorithm;
		}

		public string GetReferer()
		{
			return rsaHashAlgorithm;
		}

		public string GetPragma()
		{
			return mgfHashAlgorithm;
		}

		public void SetMgfHashAlgorithm(string algorithm)
		{
			mgfHashAlgorithm = algorithm;
		}

		public void SetOaepParams(string value)
		{
			this.oaepParams = value;
		}

		public string GetStatusLine()
		{
			return this.oaepParams;
		}

		/// <summary>
		/// Loads the named profile only to see whether its partner name is "self", which decides
		/// which slot the name fills. Each call then reapplies both profiles from scratch, and
		/// nothing changes until both slots are set.
		/// </summary>
		public void ApplyPartnerProfile(string profileName)
		{
			ProfileStore profile = new ProfileStore(null, this);
			profile.LoadAggregate(profileName);
			if (profile.GetPartnerName().Equals("self"))
			{
				selfProfile = profileName;
			}
			else
			{
				partnerProfile = profileName;
			}
			this.ApplyProfiles();
		}

		/// <summary>
		/// Both parts are fresh unique ids, so the result has the form local@domain that
		/// RegenerateMessageIdPrefix later relies on.
		/// </summary>
		private void GenerateMessageId()
		{
			string localPart = StringHelper.NewUniqueId();
			string domainPart = StringHelper.NewUniqueId();
			MessageId = localPart + "@" + domainPart;
			fromIsSimple = false;
		}

		/// <summary>
		/// Keeps everything from the first "@" on and replaces only the local part. If that step
		/// throws, for example for an id without "@", a whole new id is generated instead.
		/// </summary>
		private void RegenerateMessageIdPrefix()
		{
			try
			{
				string localPart = StringHelper.NewUniqueId();
				MessageId = localPart + StringHelper.Substring(MessageId, MessageId.IndexOf('@'));
				fromIsSimple = false;
			}
			catch (Exception)
			{
				this.GenerateMessageId();
			}
		}

		/// <summary>
		/// These overrides pass client events on to the owner's IEventWriter, and do nothing when
		/// the owner does not implement it.
		/// </summary>
		public override void OnConnectionStateChanged(int code, string description)
		{
			if (eventWriter != null)
			{
				eventWriter.WriteEventCode(code, description);
			}
		}

		public override void OnDisconnectionComplete(int code, string description)
		{
			if (eventWriter != null)
			{
				eventWriter.WriteEventText(code, description);
			}
		}

		public override void WriteTokenCode(int code, string text)
		{
			if (eventWriter != null)
			{
				eventWriter.WriteEventLabel(code, text);
			}
		}

		public override void ReportPair(string name, string value)
		{
			if (eventWriter != null)
			{
				eventWriter.WriteEventPair(name, value);
			}
		}

		public override void ForwardLimit(int value)
		{
			if (eventWriter != null)
			{
				eventWriter.WriteEventCount(value);
			}
		}

		public override void ForwardCount(int value)
		{
			if (eventWriter != null)
			{
				eventWriter.WriteEventFlag(value);
			}
		}

		public override void ForwardChunk(int direction, long bytesTransferred, int percentDone, byte[] text)
		{
			if (eventWriter != null)
			{
				eventWriter.WriteEventBuffer(direction, bytesTransferred, percentDone, text);
			}
		}

		public virtual void OnData(string name, byte[] data)
		{
			if (eventWriter != null)
			{
				eventWriter.WriteEventBytes(name, data);
			}
		}

		/// <summary>
		/// After base handling, copies the part of the message that starts at "Negotiated SSL
		/// parameters" into the .log file. This happens only on ActiveThread and only when status
		/// logging is on.
		/// </summary>
		public override void ForwardMessage(string message)
		{
			base.ForwardMessage(message);
			if ((ActiveThread != null) && (DictionaryHelper.CurrentThread() == ActiveThread) && (this.ShouldLog(LogStatusLevel)) && (message.Contains("Negotiated SSL parameters")))
			{
				int start = message.IndexOf("Negotiated SSL parameters", StringComparison.Ordinal);
				message = StringHelper.Substring(message, start);
				messageLog.WriteText(".log", "\r\n" + message + "\r\n");
			}
		}

		/// <summary>
		/// The interface's header and block callbacks are accepted and ignored.
		/// </summary>
		public void WriteHeaderFlags(string name, string value, bool first, bool second, bool third)
		{
		}

		public void WriteBlockEntry(string first, string second, string third, string fourth)
		{
		}

		public void WriteBlockBuffer(string first, string second, string third, byte[] data)
		{
		}

		/// <summary>
		/// Copies every received chunk into SentDataBuffer while it exists; on the last chunk it
		/// also adds GetRawSocketData, so the buffer holds the complete reply.
		/// </summary>
		public override void OnDataReceived(byte[] data, bool last)
		{
			if (SentDataBuffer != null)
			{
				SentDataBuffer.Append(data);
				if (last)
				{
					SentDataBuffer.Append(GetRawSocketData());
				}
			}
			base.OnDataReceived(data, last);
		}

		/// <summary>
		/// Copies written bytes into ReceivedDataBuffer. That buffer exists only while a test case
		/// is active, so outside tests nothing is kept.
		/// </summary>
		public override void OnBytesWritten(int count, byte[] data)
		{
			if (ReceivedDataBuffer != null)
			{
				ReceivedDataBuffer.Append(data);
			}
			base.OnBytesWritten(count, data);
		}

		/// <summary>
		/// Case-insensitive search that returns the first matching index, or -1 when the name is
		/// not a custom header.
		/// </summary>
		public int FindCustomHeaderIndex(string name)
		{
			for (int i = 0; i < customHeaderNames.Size(); i++)
			{
				if (StringHelper.EqualsIgnoreCase(name, (string) customHeaderNames.Get(i)))
				{
					return i;
				}
			}
			return -1;
		}

		private bool IsStandardHeader(string name)
		{
			for (int i = 0; i < standardHeaders.Length; i++)
			{
				if (StringHelper.EqualsIgnoreCase(name, standardHeaders[i]))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Merges the self and partner profiles into the sender settings. The partner profile
		/// decides what is wanted (MDN, signing, encryption, compression, URL), and the self
		/// profile supplies the local identity, email, async URL and keys. Missing required pieces
		/// throw error 618.
		/// </summary>
		private void ApplyProfiles()
		{
			ProfileStore selfStore = new ProfileStore(null, this);
			ProfileStore partnerStore = new ProfileStore(null, this);
			if ((selfProfile.Equals("")) || (partnerProfile.Equals("")))
			{
				return;
			}
			selfStore.LoadAggregate(selfProfile);
			partnerStore.LoadAggregate(partnerProfile);
			// Each profile's organization becomes the AS2 identity for its side.
			if (selfStore.GetOrganization() != null)
			{
				SetAs2From(selfStore.GetOrganization());
			}
			if (partnerStore.GetOrganization() != null)
			{
				SetAs2To(partnerStore.GetOrganization());
			}
			CertificateManager2 encryptionCert;
			// A self SSL certificate needs a password entry in the profile; the certificate itself
			// is installed through SetServerCertificate.
			if (selfStore.GetSslCert() != null)
			{
				if (selfStore.GetSslCertPassword() == null)
				{
					string message = "SSL cert specified, but SSL cert password omitted.";
					throw new PgpException(618, message);
				}
				SetServerCertificate(selfStore.GetSslCert());
			}
			// When the partner profile names a folder, a Sent subfolder is created in it and used
			// as the log directory. Any failure here is ignored, so the previous log directory
			// stays in use.
			if (partnerStore.IsLegacyPlatformSecurity() != null)
			{
				try
				{
					FilePath sentDirectory = new FilePath(partnerStore.IsLegacyPlatformSecurity(), "Sent");
					if (!sentDirectory.Exists())
					{
						sentDirectory.CreateDirectories();
					}
					if ((sentDirectory.Exists()) && (sentDirectory.IsDirectory()))
					{
						SetLogDirectory(sentDirectory.GetAbsolutePath());
					}
				}
				catch (Exception)
				{
				}
			}
			// Asking for an MDN needs a Disposition-Notification-To value. When the self profile
			// has no email, a fixed placeholder address is used.
			if (partnerStore.GetRequestMdn())
			{
				if ((selfStore.GetEmail() != null) && (!selfStore.GetEmail().Equals("")))
				{
					this.SetMdnTo(selfStore.GetEmail());
				}
				else
				{
					this.SetMdnTo("request-mdn@none.org");
				}
			}
			// An unsigned MDN clears MdnOptions, so the request no longer asks for a signed
			// receipt. An asynchronous MDN needs a return URL from the self profile.
			if (!MdnTo.Equals(""))
			{
				if (!partnerStore.GetRequestMdnSigned())
				{
					MdnOptions = "";
				}
				if (!partnerStore.GetRequestMdnSynchronous())
				{
					if (selfStore.GetAsyncMdnUrl() == null)
					{
						string message = "Async MDN requested, but url for Async MDN not specified.";
						throw new PgpException(618, message);
					}
					this.SetAsyncMdnUrl(selfStore.GetAsyncMdnUrl());
				}
			}
			// A partner encryption certificate replaces the whole encryption list with that single
			// certificate.
			encryptionCert = partnerStore.GetEncryptionCert();
			if (encryptionCert != null)
			{
				CmsEngine.GetRecordFile().Clear();
				CmsEngine.GetRecordFile().Add(encryptionCert);
			}
			// Encryption can be preferred only when a partner encryption certificate exists;
			// without the preference, the algorithm is set to empty.
			if (partnerStore.GetOptionEncrypt())
			{
				if (encryptionCert == null)
				{
					string message = "Encryption preferred, but partner's encryption cert not specified.";
					throw new PgpException(618, message);
				}
				SetEncryptionAlgorithm("3DES");
			}
			else
			{
				SetEncryptionAlgorithm("");
			}
			// A signed MDN is checked with the partner's signing certificate, or with its
			// encryption certificate when no signing certificate is given.
			if (partnerStore.GetRequestMdnSigned())
			{
				CertificateManager2 partnerSigningCert = partnerStore.GetSigningCert();
				if (partnerSigningCert != null)
				{
					this.SetReceiptSignerCertificate(partnerSigningCert);
				}
				else if (encryptionCert != null)
				{
					this.SetReceiptSignerCertificate(encryptionCert);
				}
				else
				{
					string message = "Requesting signed MDN, but partner's signing cert unknown.";
					throw new PgpException(618, message);
				}
			}
			// Outgoing data is signed with the self signing certificate, or with the self
			// encryption certificate as a fallback.
			if (partnerStore.GetOptionSign())
			{
				CertificateManager2 signingCert = selfStore.GetSigningCert();
				CertificateManager2 selfEncryptionCert = selfStore.GetEncryptionCert();
				if (signingCert != null)
				{
					this.SetSigningCertificate(signingCert);
				}
				else if (selfEncryptionCert != null)
				{
					this.SetSigningCertificate(selfEncryptionCert);
				}
				else
				{
					string message = "Preference to sign outgoing data, but neither signing nor encryption cert(is also used for signing if a separate signing cert is not configured) is specified.";
					throw new PgpException(618, message);
				}
			}
			if (partnerStore.GetSslCert() != null)
			{
				SetSslCertificate(partnerStore.GetSslCert());
			}
			// Compression is only switched on here. A profile without the option leaves the
			// current setting as it is.
			if (partnerStore.GetOptionCompress())
			{
				SetCompressionFormat(1);
			}
			if (partnerStore.GetUrl() != null)
			{
				SetUrl(partnerStore.GetUrl());
			}
			// SetAsyncMdnInfoDir also creates the folder when it is missing.
			if (partnerStore.GetPendingInfoPath() != null)
			{
				SetAsyncMdnInfoDir(partnerStore.GetPendingInfoPath());
			}
		}

		private void ApplyCustomStandardHeaders()
		{
			int index;
			if ((index = FindCustomHeaderIndex("Accept")) != -1)
			{
				this.SetAccept((string) customHeaderValues.Get(index));
			}
			if ((index = FindCustomHeaderIndex("From")) != -1)
			{
				SetFrom((string) customHeaderValues.Get(index));
			}
			if ((index = FindCustomHeaderIndex("Referer")) != -1)
			{
				this.SetReferer((string) customHeaderValues.Get(index));
			}
			if ((index = FindCustomHeaderIndex("Pragma")) != -1)
			{
				this.SetPragma((string) customHeaderValues.Get(index));
			}
		}

		/// <summary>
		/// Builds the AS2 header block: quoted identities, version, features, a Date header (the
		/// custom Date value if one was given, otherwise the current time), Subject and Message-Id
		/// in angle brackets. Disposition-Notification-To is passed even when MdnTo is empty, while
		/// the options and delivery headers follow only when it is set. Custom headers follow in
		/// insertion order, except those with a standard name such as Subject or Host, which are
		/// never emitted.
		/// </summary>
		public string GetCookies()
		{
			string headers = "";
			if (!As2ToHeaderName.Equals(""))
			{
				headers += SmimeMessage.FormatHeader(As2ToHeaderName, QuoteHeaderValue(As2To));
				headers += SmimeMessage.FormatHeader(this.As2FromHeaderName, QuoteHeaderValue(As2From));
				headers += SmimeMessage.FormatHeader(As2VersionHeaderName, As2Version);
				headers += SmimeMessage.FormatHeader(this.EdiintFeaturesHeaderName, EdiintFeatures);
				int dateIndex = FindCustomHeaderIndex("Date");
				if (dateIndex == -1)
				{
					headers += SmimeMessage.FormatHeader("Date", GetMethodOverride());
				}
				else
				{
					headers += SmimeMessage.FormatHeader("Date", (string) customHeaderValues.Get(dateIndex));
				}
				headers += SmimeMessage.FormatHeader("Subject", this.Subject);
				headers += SmimeMessage.FormatHeader("Message-Id", "<" + MessageId + ">");
			}
			headers += SmimeMessage.FormatHeader("Disposition-Notification-To", MdnTo);
			if (!MdnTo.Equals(""))
			{
				headers += SmimeMessage.FormatHeader("Disposition-Notification-Options", MdnOptions);
				headers += SmimeMessage.FormatHeader("Receipt-delivery-option", this.ReceiptDeliveryOption);
			}
			for (int i = 0; i < customHeaderNames.Size(); i++)
			{
				if (!IsStandardHeader((string) customHeaderNames.Get(i)))
				{
					headers += SmimeMessage.FormatHeader((string) (customHeaderNames.Get(i)), (string) customHeaderValues.Get(i));
				}
			}
			return headers;
		}

		/// <summary>
		/// When no signing algorithm was chosen, it takes the first hash named in MdnOptions, or
		/// sha-256 when MdnOptions is empty. The result is lower-cased because UpdateMicAlgorithm
		/// compares with ordinal equality.
		/// </summary>
		private void EnsureSigningAlgorithm()
		{
			if (SigningAlgorithm.Equals(""))
			{
				SigningAlgorithm = DetectHashAlgorithm(MdnOptions, "sha-256");
			}
			SigningAlgorithm = SigningAlgorithm.ToLower(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Returns the hash whose name appears earliest in options, in its canonical spelling.
		/// Example: the default MdnOptions has "sha-256" before "sha1", so the result is "sha-256";
		/// "md5, sha1" gives "md5". When no known name appears, first stays int.MaxValue, matches
		/// no index, and the default is returned.
		/// </summary>
		public static string DetectHashAlgorithm(string options, string defaultAlgorithm)
		{
			if ((options == null) || (options.Length <= 0))
			{
				return defaultAlgorithm;
			}
			options = options.ToLower(CultureInfo.InvariantCulture);
			int sha1Index = options.IndexOf("sha1", StringComparison.Ordinal);
			if (sha1Index < 0)
			{
				sha1Index = options.IndexOf("sha-1", StringComparison.Ordinal);
			}
			int md5Index = options.IndexOf("md5", StringComparison.Ordinal);
			int sha256Index = options.IndexOf("sha-256", StringComparison.Ordinal);
			if (sha256Index == -1)
			{
				sha256Index = options.IndexOf("sha256", StringComparison.Ordinal);
			}
			int sha384Index = options.IndexOf("sha-384", StringComparison.Ordinal);
			if (sha384Index == -1)
			{
				sha384Index = options.IndexOf("sha384", StringComparison.Ordinal);
			}
			int sha512Index = options.IndexOf("sha-512", StringComparison.Ordinal);
			if (sha512Index == -1)
			{
				sha512Index = options.IndexOf("sha512", StringComparison.Ordinal);
			}
			int sha224Index = options.IndexOf("sha-224", StringComparison.Ordinal);
			if (sha224Index == -1)
			{
				sha224Index = options.IndexOf("sha224", StringComparison.Ordinal);
			}
			int first = sha1Index;
			if (first == -1)
			{
				first = int.MaxValue;
			}
			if (md5Index != -1)
			{
				first = Math.Min(first, md5Index);
			}
			if (sha256Index != -1)
			{
				first = Math.Min(first, sha256Index);
			}
			if (sha384Index != -1)
			{
				first = Math.Min(first, sha384Index);
			}
			if (sha512Index != -1)
			{
				first = Math.Min(first, sha512Index);
			}
			if (sha224Index != -1)
			{
				first = Math.Min(first, sha224Index);
			}
			if (first == -1)
			{
				return defaultAlgorithm;
			}
			if (first == sha1Index)
			{
				return "sha1";
			}
			if (first == md5Index)
			{
				return "md5";
			}
			if (first == sha256Index)
			{
				return "sha-256";
			}
			if (first == sha384Index)
			{
				return "sha-384";
			}
			if (first == sha512Index)
			{
				return "sha-512";
			}
			if (first == sha224Index)
			{
				return "sha-224";
			}
			return defaultAlgorithm;
		}

		/// <summary>
		/// Starts from 0 and sets a code only when signing is on, or when an MDN is requested with
		/// non-empty options. A signing algorithm outside the six known names leaves 0. The code is
		/// later passed to CreateOutputStream.
		/// </summary>
		private void UpdateMicAlgorithm()
		{
			micAlgorithm = 0;
			if ((GetHost() != null) || ((!MdnTo.Equals("")) && (!MdnOptions.Equals(""))))
			{
				string algorithm = SigningAlgorithm.ToLower(CultureInfo.InvariantCulture);
				if (algorithm.Equals("sha1"))
				{
					micAlgorithm = 1;
					return;
				}
				if (algorithm.Equals("md5"))
				{
					micAlgorithm = 2;
					return;
				}
				if (algorithm.Equals("sha-256"))
				{
					micAlgorithm = 4;
					return;
				}
				if (algorithm.Equals("sha-384"))
				{
					micAlgorithm = 5;
					return;
				}
				if (algorithm.Equals("sha-512"))
				{
					micAlgorithm = 6;
					return;
				}
				if (algorithm.Equals("sha-224"))
				{
					micAlgorithm = 3;
					return;
				}
			}
		}

		/// <summary>
		/// Separator line for the MDN log that shows the formatted current time together with Unix
		/// milliseconds.
		/// </summary>
		internal static string GetRequestHeaderCount()
		{
			string stamp = "";
			stamp = (((stamp + "---TIMESTAMP ") + SyndicationDate.FormatNow("")) + " [") + (SystemUtils.GetUnixTimeMillis().ToString() + "]---");
			stamp += "\r\n";
			return stamp;
		}

		/// <summary>
		/// Current UTC time in the "r" (RFC 1123) pattern with invariant culture, so the Date
		/// header does not depend on the machine's locale.
		/// </summary>
		internal static string GetMethodOverride()
		{
			return DateTime.UtcNow.ToString("r", System.Globalization.DateTimeFormatInfo.InvariantInfo);
		}

		/// <summary>
		/// Parses the machine-readable disposition part. Failed, error and failure dispositions are
		/// rejected first, and a disposition that never mentions "processed" cannot be parsed. Then
		/// the MIC and the original message id are compared when asked, and warnings are checked
		/// last. The raw disposition is stored on the MDN before any check, so the MDNDisposition
		/// setting can report it even when this method throws.
		/// </summary>
		private void CheckDisposition(bool checkMic, bool checkMessageId)
		{
			ObjectList headers = new ObjectList();
			HeaderBlock.ParseInto(headers, ReceivedMdn.GetDispositionNotification());
			string disposition = SmimeMessage.FormatHeaderCollection(headers, "Disposition");
			ReceivedMdn.SetSourceLabel(disposition);
			string lowerDisposition = disposition.ToLower(CultureInfo.InvariantCulture);
			int failedIndex = lowerDisposition.IndexOf("failed/", StringComparison.Ordinal);
			int errorIndex, failureIndex;
			if (failedIndex != -1)
			{
				// "failed/" is 7 characters, so the detail starts right after the slash and runs
				// to the end of the string. Example: "...; failed/Failure: unsupported format"
				// gives "Failure: unsupported format" and error 600. Any trailing text breaks the
				// exact match and falls back to error 602.
				string detail = StringHelper.Substring(disposition, failedIndex + 7);
				if (StringHelper.EqualsIgnoreCase(detail, "Failure: unsupported format"))
				{
					throw new PgpException(600, "MDN Error: Unsupported signing protocol");
				}
				if (StringHelper.EqualsIgnoreCase(detail, "Failure: unsupported MIC-algorithms"))
				{
					throw new PgpException(601, "MDN Error: Unsupported MIC algorithms");
				}
				throw new PgpException(602, "MDN Error: " + detail);
			}
			errorIndex = lowerDisposition.IndexOf("processed/error", StringComparison.Ordinal);
			if (errorIndex != -1)
			{
				// Adding 10 skips "processed/", so "processed/error: decryption-failed" gives
				// "error: decryption-failed", which matches case-insensitively and throws error
				// 611. Other error texts become error 615.
				string errorDetail = StringHelper.Substring(disposition, errorIndex + 10);
				if (StringHelper.EqualsIgnoreCase(errorDetail, "Error: decryption-failed"))
				{
					throw new PgpException(611, "MDN Error: Decryption failed.");
				}
				if (StringHelper.EqualsIgnoreCase(errorDetail, "Error: authentication-failed"))
				{
					throw new PgpException(612, "MDN Error: Authentication failed.");
				}
				if (StringHelper.EqualsIgnoreCase(errorDetail, "Error: integrity-check-failed"))
				{
					throw new PgpException(613, "MDN Error: Could not verify content integrity.");
				}
				if (StringHelper.EqualsIgnoreCase(errorDetail, "Error: unexpected-processing-error"))
				{
					throw new PgpException(614, "MDN Error: Unexpected processing error.");
				}
				throw new PgpException(615, "MDN Error: " + errorDetail);
			}
			failureIndex = lowerDisposition.IndexOf("processed/failure", StringComparison.Ordinal);
			if (failureIndex != -1)
			{
				string failureDetail = StringHelper.Substring(disposition, failureIndex + 10);
				throw new PgpException(602, "MDN Error: " + failureDetail);
			}
			if (lowerDisposition.IndexOf("processed", StringComparison.Ordinal) == -1)
			{
				throw new PgpException(611, "Unable to parse MDN. Disposition: " + disposition);
			}
			if (checkMic)
			{
				// Received-Content-MIC has the form "value, algorithm" and is split at the first
				// comma. Example: "abc=, sha-256" gives micValue "abc=" and algorithm "sha-256".
				string receivedMic = SmimeMessage.FormatHeaderCollection(headers, "Received-Content-MIC");
				int commaIndex;
				string algorithm, micValue, expected;
				if (receivedMic.Equals(""))
				{
					string message = "A Message Integrity Check was requested, but not provided in the MDN.";
					throw new PgpException(521, message);
				}
				commaIndex = receivedMic.IndexOf(',');
				if (commaIndex == -1)
				{
					throw new PgpException(523, "Unable to parse Message Integrity Check.");
				}
				algorithm = StringHelper.Substring(receivedMic, commaIndex + 1).Trim();
				algorithm = algorithm.ToLower(CultureInfo.InvariantCulture);
				micValue = StringHelper.Substring(receivedMic, 0, commaIndex).Trim();
				expected = "<not calculated for this algorithm>";
				// Eight-character names in the sha2_ form are rewritten to the dash form; for
				// example, "sha2_384" becomes "sha-384".
				if ((algorithm.Length == 8) && (algorithm.StartsWith("sha2_", StringComparison.Ordinal)))
				{
					algorithm = algorithm.Replace("sha2_", "sha-");
				}
				// Each branch requires that the MIC computed at send time used the same algorithm.
				// A mismatch is error 524, which is reported before any comparison of values.
				if (StringHelper.EqualsIgnoreCase(algorithm, "sha1") || StringHelper.EqualsIgnoreCase(algorithm, "sha-1"))
				{
					if ((ExpectedMic == null) || (micAlgorithm != 1))
					{
						string message = "Unexpected SHA1 hashing algorithm used. (Check MDNOptions.)";
						throw new PgpException(524, message);
					}
					expected = StringHelper.GetString(ExpectedMic);
				}
				else if (StringHelper.EqualsIgnoreCase(algorithm, "md5"))
				{
					if ((ExpectedMic == null) || (micAlgorithm != 2))
					{
						string message = "Unexpected MD5 hashing algorithm used. (Check MDNOptions.)";
						throw new PgpException(524, message);
					}
					expected = StringHelper.GetString(ExpectedMic);
				}
				else if (StringHelper.EqualsIgnoreCase(algorithm, "sha-256") || StringHelper.EqualsIgnoreCase(algorithm, "sha256"))
				{
					if ((ExpectedMic == null) || (micAlgorithm != 4))
					{
						string message = "Unexpected SHA-256 hashing algorithm used. (Check MDNOptions.)";
						throw new PgpException(524, message);
					}
					expected = StringHelper.GetString(ExpectedMic);
				}
				else if (StringHelper.EqualsIgnoreCase(algorithm, "sha-384") || StringHelper.EqualsIgnoreCase(algorithm, "sha384"))
				{
					if ((ExpectedMic == null) || (micAlgorithm != 5))
					{
						string message = "Unexpected SHA-384 hashing algorithm used. (Check MDNOptions.)";
						throw new PgpException(524, message);
					}
					expected = StringHelper.GetString(ExpectedMic);
				}
				else if (StringHelper.EqualsIgnoreCase(algorithm, "sha-512") || StringHelper.EqualsIgnoreCase(algorithm, "sha512"))
				{
					if ((ExpectedMic == null) || (micAlgorithm != 6))
					{
						string message = "Unexpected SHA-512 hashing algorithm used. (Check MDNOptions.)";
						throw new PgpException(524, message);
					}
					expected = StringHelper.GetString(ExpectedMic);
				}
				else if (StringHelper.EqualsIgnoreCase(algorithm, "sha-224") || StringHelper.EqualsIgnoreCase(algorithm, "sha224"))
				{
					if ((ExpectedMic == null) || (micAlgorithm != 3))
					{
						string message = "Unexpected SHA-224 hashing algorithm used. (Check MDNOptions.)";
						throw new PgpException(524, message);
					}
					expected = StringHelper.GetString(ExpectedMic);
				}
				else
				{
					string message = "Unsupported " + algorithm + " hashing algorithm used.";
					throw new PgpException(524, message);
				}
				// Exact, case-sensitive comparison of the trimmed value with the text of
				// ExpectedMic; a difference is error 522.
				if (!expected.Equals(micValue))
				{
					string message = "The Message Integrity Check returned by the server is incorrect. Expected: " + expected + "; Received : " + micValue;
					throw new PgpException(522, message);
				}
			}
			// One leading "<" and one trailing ">" are removed before the exact comparison with
			// MessageId.
			if (checkMessageId)
			{
				string originalId = SmimeMessage.FormatHeaderCollection(headers, "Original-Message-ID");
				if (originalId.StartsWith("<", StringComparison.Ordinal))
				{
					originalId = StringHelper.Substring(originalId, 1);
				}
				if (originalId.EndsWith(">", StringComparison.Ordinal))
				{
					originalId = StringHelper.Substring(originalId, 0, originalId.Length - 1);
				}
				if (!originalId.Equals(MessageId))
				{
					string message = "The Message ID returned by the server does not match. Expected: " + MessageId + "; Received: " + originalId;
					throw new PgpException(522, message);
				}
			}
			if (!allowMdnWarnings)
			{
				// The duplicate-document warning passes. The authentication warning becomes error
				// 621, and any other warning becomes error 622. The 10-character "processed/"
				// prefix is skipped as above.
				int warningIndex = lowerDisposition.IndexOf("processed/warning", StringComparison.Ordinal);
				if (warningIndex != -1)
				{
					string warning = StringHelper.Substring(disposition, warningIndex + 10);
					if (!StringHelper.EqualsIgnoreCase(warning, "Warning: duplicate-document"))
					{
						if (StringHelper.EqualsIgnoreCase(warning, "Warning: authentication-failed, processing continued"))
						{
							string message = "MDN Warning: Authentication failed, processing continued by receiver.";
							throw new PgpException(621, message);
						}
						throw new PgpException(622, "MDN Warning: " + warning);
					}
				}
			}
		}

		/// <summary>
		/// Reads the whole file, splits it at the first CRLFCRLF into header text and body, and
		/// passes the result to ParseMdn. A file with no separator, or one whose separator is at
		/// offset 0, is error 305. Read failures that are not already a PgpException are also
		/// wrapped as error 305.
		/// </summary>
		private void LoadMdnFile(string fileName)
		{
			ByteStream2 input = null;
			ByteBuffer2 buffer = new ByteBuffer2();
			int separatorIndex;
			try
			{
				input = new FileInputStream(fileName);
				byte[] chunk = new byte[4096];
				int count = input.Read(chunk);
				while (count > 0)
				{
					buffer.Append(chunk, 0, count);
					count = input.Read(chunk);
				}
			}
			catch (PgpException ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				throw new PgpException(305, "Failed to process MDN file (" + PgpException.DescribeError(ex) + ").");
			}
			finally
			{
				if (input != null)
				{
					try
					{
						input.Close();
						input = null;
					}
					catch (Exception)
					{
					}
				}
			}
			separatorIndex = buffer.IndexOf(SecurityProvider.DoubleCrLfBytes);
			if (separatorIndex > 0)
			{
				string headers = StringHelper.DecodeString(buffer.Slice(0, separatorIndex));
				byte[] body = buffer.SliceFrom(separatorIndex + SecurityProvider.DoubleCrLfBytes.Length);
				ParseMdn(new DispositionReceipt(headers, body, false));
				return;
			}
			throw new PgpException(305, "Cannot find headers separator(CRLFCRLF) of MDN file.");
		}

		/// <summary>
		/// The MIC check stays on here; only GetResponseHeaders skips it.
		/// </summary>
		private void VerifyReceiptInternal(bool asyncReceipt)
		{
			VerifyMdn(asyncReceipt, false);
		}

		/// <summary>
		/// Errors are collected instead of thrown at once, so the test status files can record the
		/// error text before it is rethrown at the end. An unsupported signature protocol is the
		/// one case that throws immediately.
		/// </summary>
		private void VerifyMdn(bool asyncReceipt, bool skipMicCheck)
		{
			PgpException error = null;
			verifyingAsyncReceipt = asyncReceipt;
			if (this.ShouldLog(LogMdnLevel))
			{
				messageLog.WriteText(".log", GetRequestHeaderCount());
				messageLog.WriteBytes(".mdn", StringHelper.EncodeBytes(ReceivedMdn.GetContent() + "\r\n"));
				messageLog.WriteBytes(".mdn", ReceivedMdn.GetData());
			}
			// An MDN is expected for every asynchronous check, and for a synchronous send only
			// when MdnTo is set and no async URL is set. Example: with MdnTo set and a delivery
			// URL, a reply without an MDN is fine. A signature is expected when the options
			// mention signed-receipt-protocol, and the MIC is checked only when the receipt is
			// signed and the options also mention signed-receipt-micalg.
			bool mdnExpected = ((asyncReceipt) || (!MdnTo.Equals("") && this.ReceiptDeliveryOption.Equals("")));
			bool signatureExpected = (mdnExpected && !(MdnOptions.ToLower(CultureInfo.InvariantCulture).IndexOf("signed-receipt-protocol", StringComparison.Ordinal) == -1));
			bool checkMic = ((!skipMicCheck && ReceivedMdn.IsMultipartSigned())) && signatureExpected && !(MdnOptions.ToLower(CultureInfo.InvariantCulture).IndexOf("signed-receipt-micalg", StringComparison.Ordinal) == -1);
			string errorText;
			if (ReceivedMdn.IsMultipartSigned())
			{
				string protocol = ReceivedMdn.GetProtocolName();
				if (!StringHelper.EqualsIgnoreCase(protocol, "application/pkcs7-signature") && !StringHelper.EqualsIgnoreCase(protocol, "application/x-pkcs7-signature"))
				{
					string message = "The receipt is signed with an unsupported signature format: " + ReceivedMdn.GetProtocolName();
					throw new PgpException(502, message);
				}
				try
				{
					// The filter checks the signature on the multipart/signed receipt using the
					// configured hash and chain options and the certificates collected below.
					SmimeMessageFilter filter = new SmimeMessageFilter(this, SyncLock, new MemoryOutputStream(), true);
					filter.SetDisposeFlag(this.HasPendingWork());
					filter.SetStrictChain(normalizeMic);
					filter.SetSynchronizeEvents(acceptAnyHashAlgorithm);
					filter.ApplyConfig(requiredSignatureAlgorithms);
					ObjectList certificates = new ObjectList();
					// Verification certificates are the configured receipt signers. When none are
					// configured, the first partner encryption certificate is used.
					if (PrimarySignerCert != null || secondarySignerCert != null)
					{
						if (PrimarySignerCert != null)
						{
							certificates.Add(PrimarySignerCert);
						}
						if (secondarySignerCert != null)
						{
							certificates.Add(secondarySignerCert);
						}
					}
					else if (CmsEngine.GetRecordFile().Size() > 0)
					{
						certificates.Add(CmsEngine.GetRecordFile().GetAt(0));
					}
					filter.SetRecipientCertificates(certificates);
					filter.ProcessMessage(ReceivedMdn.GetContent(), new ByteArrayDataSource(ReceivedMdn.GetData()));
					// With no configured signer and no verifier certificate from the filter, the
					// signature may check out mathematically but is still error 532, unless
					// acceptAnySignerCert is set.
					if (PrimarySignerCert == null && secondarySignerCert == null && filter.GetVerifierSigningCertificate() == null && !acceptAnySignerCert)
					{
						string message = "Signature could be verified using the certificate included in the response, but authenticity could not be established.";
						error = new PgpException(532, message);
					}
					// The verifier certificate, which may be null, replaces PrimarySignerCert even
					// when an error was just recorded.
					PrimarySignerCert = filter.GetVerifierSigningCertificate();
				}
				catch (PgpException ex)
				{
					string message = "The receipt signature could not be verified: " + ex.GetErrorText();
					error = new PgpException(ex, 532, message);
				}
			}
			else if (signatureExpected)
			{
				string message = "The receipt was unsigned, and a signed receipt was expected.";
				error = new PgpException(531, message);
			}
			if (error == null)
			{
				// The disposition is checked only when no earlier error occurred, and only when an
				// MDN was requested or the check is asynchronous.
				if (ReceivedMdn.GetDispositionNotification().Length > 0)
				{
					if ((!MdnTo.Equals("")) || (asyncReceipt))
					{
						try
						{
							CheckDisposition(checkMic, true);
						}
						catch (PgpException ex)
						{
							error = ex;
						}
					}
				}
				else if (mdnExpected)
				{
					string message = "An MDN was expected in the HTTP reply, but was not returned.";
					error = new PgpException(533, message);
				}
			}
			DebugLog = DebugLog + "[AS2Sender] Doing InSitu? " + (InSituTestRequest == null).ToString() + "\r\n";
			errorText = (error == null) ? "" : error.GetErrorText();
			if (InSituTestRequest != null & mdnExpected)
			{
				WriteInSituFile(errorText, InSituTestRequest.ReceiveMdnRule.ReportRule, true);
				WriteInSituFile(errorText, InSituTestRequest.ReceiveMdnRule.TransportUpload, true);
				if (InSituTestRequest.ReceiveMdnRule.SignatureRule != null)
				{
					WriteInSituFile(errorText, InSituTestRequest.ReceiveMdnRule.SignatureRule, false);
				}
			}
			// The evaluate rule runs and the test case is archived once the exchange is complete:
			// for an asynchronous receipt, for a synchronous MDN with no delivery URL, or when no
			// MDN options were sent.
			if (InSituTestRequest != null)
			{
				if ((((asyncReceipt) || (this.ReceiptDeliveryOption.Equals(""))) || (MdnOptions.Equals(""))))
				{
					WriteInSituFile(errorText, InSituTestRequest.EvaluateRule, false);
					DebugLog = DebugLog + "[AS2Sender, InSitu] Results of moving file: " + InSituSettings.ArchiveTestCase(InSituTestRequest);
				}
			}
			// Cleared before rethrowing, so later WriteInSituFile calls treat the MDN as
			// synchronous.
			verifyingAsyncReceipt = false;
			if (error != null)
			{
				throw error;
			}
		}

		/// <summary>
		/// Replaces the value when ObjectList.IndexOf finds the name; otherwise appends the name
		/// and value at the same index in the two lists.
		/// </summary>
		public void AddCustomHeader(string name, string value)
		{
			int index = customHeaderNames.IndexOf(name);
			if (index == -1)
			{
				customHeaderNames.Add(name);
				customHeaderValues.Add(value);
				return;
			}
			customHeaderValues.Set(value, index);
		}

		/// <summary>
		/// Prefix check on full paths with a trailing separator. For example, a base of /data/info
		/// does not accept /data/info2/x. Path.GetFullPath resolves ".." segments before the
		/// comparison, and the ordinal comparison makes case differences count.
		/// </summary>
		private static bool IsInsideDirectory(string directory, string path)
		{
			string basePath = Path.GetFullPath(directory);
			if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
			{
				basePath += Path.DirectorySeparatorChar;
			}
			string fullPath = Path.GetFullPath(path);
			return fullPath.StartsWith(basePath, StringComparison.Ordinal);
		}

		/// <summary>
		/// Checks an asynchronous MDN set earlier by ParseMdn or the MDNFile setting. When
		/// AsyncMdnInfoDir is set, the info file named after the original message id (hashed when
		/// hashLogNames is set) must exist inside that folder; its custom data, MIC and MDN options
		/// then replace the current values. Every failure is logged, but only PgpExceptions are
		/// rethrown.
		/// </summary>
		public void GetResponseBytes()
		{
			if (ReceivedMdn == null)
			{
				throw new PgpException(533, "No MDN was specified.");
			}
			if (!AsyncMdnInfoDir.Equals(""))
			{
				try
				{
					EncodedMessageId = ReceivedMdn.GetOriginalMessageId();
					if (hashLogNames)
					{
						EncodedMessageId = HashMessageId(EncodedMessageId);
					}
					FilePath infoFile = new FilePath(AsyncMdnInfoDir, EncodedMessageId);
					if (IsInsideDirectory(AsyncMdnInfoDir, infoFile.GetAbsolutePath()) && infoFile.Exists())
					{
						XmlStreamParser parser = new XmlStreamParser(null, this);
						parser.SetBuildDom(true);
						parser.ReadFromFile(infoFile.GetAbsolutePath());
						if (parser.SelectNode("/AsyncMDNVerificationData/CustomData"))
						{
							customData = parser.GetDomText();
						}
						// OriginalContentMIC and OriginalMDNOptions are applied only when the DOM
						// returns text, so missing nodes keep the current values.
						parser.ExpectXPath("/AsyncMDNVerificationData/OriginalContentMIC");
						string mic = parser.GetDomText();
						if (mic != null)
						{
							SetExpectedMic(mic);
						}
						parser.ExpectXPath("/AsyncMDNVerificationData/OriginalMDNOptions");
						string options = parser.GetDomText();
						if (options != null)
						{
							SetMdnOptions(options);
						}
					}
					else
					{
						// This 615 error is thrown inside the try block, so the catch below
						// rethrows it as error 614 with its description.
						string message = "The AysncMDNInfoDir was set, but the file corresponding to the incoming message could not be found. Please set the OriginalContentMIC and OriginalMDNOptions and try again.";
						throw new PgpException(615, message);
					}
				}
				catch (Exception ex)
				{
					throw new PgpException(614, PgpException.DescribeError(ex));
				}
			}
			DebugLog += "[AS2Sender] VerifyReceipt called.\r\n";
			DebugLog = DebugLog + "[AS2Sender] AS2From: " + As2From + "\r\n";
			DebugLog = DebugLog + "[AS2Sender] AS2To: " + As2To + "\r\n";
			if (InSituTestRequest != null)
			{
				DebugLog += "[AS2Sender, InSitu] There is a current InSitu test. \r\n";
			}
			else
			{
				DebugLog += "[AS2Sender] There is not a current InSitu test.\r\n";
			}
			if ((!messageLog.IsDirectoryEmpty()) && (!messageLog.HasPath()))
			{
				messageLog.CreateLogFile();
			}
			if (this.ShouldLog(LogStatusLevel))
			{
				messageLog.WriteText(".log", "MDN verification requested.\r\n");
				messageLog.WriteText(".log", "Original message Id: " + ReceivedMdn.GetOriginalMessageId() + "\r\n");
				if (GetExpectedMic() != null && !GetExpectedMic().Equals(""))
				{
					messageLog.WriteText(".log", "Original message MIC: " + GetExpectedMic() + "\r\n");
				}
				messageLog.WriteText(".log", "MDN Options: " + MdnOptions + "\r\n");
			}
			try
			{
				VerifyReceiptInternal(true);
				if (this.ShouldLog(LogStatusLevel))
				{
					messageLog.WriteText(".log", "The receipt was successfully verified.");
				}
			}
			catch (Exception ex)
			{
				if (this.ShouldLog(LogErrorsLevel))
				{
					messageLog.WriteText(".err", "FAILURE: " + PgpException.DescribeError(ex));
				}
				if (this.ShouldLog(LogStatusLevel))
				{
					messageLog.WriteText(".log", "FAILURE: " + PgpException.DescribeError(ex));
				}
				if (ex is PgpException)
				{
					throw (PgpException) (ex);
				}
			}
		}

		/// <summary>
		/// Every trust item must carry certificate data before the request is built. cemMode 1
		/// makes PrepareOutgoingData build a CEM request body with a certificate part for each
		/// item, and the finally block puts the mode back even if sending fails.
		/// </summary>
		public void SendCemRequest(string requestId)
		{
			cemMode = 1;
			try
			{
				certificateExchange.SetRequestId(requestId);
				ObjectList trustItems = certificateExchange.GetTrustItems();
				for (int i = 0; i < trustItems.Size(); i++)
				{
					if (!((CertificateTrustInfo) trustItems.GetAt(i)).HasCertificateData())
					{
						throw new PgpException(0, "Missing certificate information for the CEMDetail object at index " + i.ToString() + ".");
					}
				}
				ByteStream2 data = PrepareRequest();
				Transmit(data);
			}
			finally
			{
				cemMode = 0;
			}
		}

		/// <summary>
		/// Needs a non-empty request id, and every trust item must carry certificate identity.
		/// cemMode 2 builds a response body with only the XML part.
		/// </summary>
		public void SendCemResponse(string requestId)
		{
			if (StringHelper.IsNullOrEmpty(requestId))
			{
				throw new PgpException(619, "Invalid request id.");
			}
			cemMode = 2;
			try
			{
				certificateExchange.SetRequestId(requestId);
				ObjectList trustItems = certificateExchange.GetTrustItems();
				for (int i = 0; i < trustItems.Size(); i++)
				{
					if (!((CertificateTrustInfo) trustItems.GetAt(i)).HasCertificateIdentity())
					{
						throw new PgpException(0, "Missing certificate information for the CEMDetail object at index " + i.ToString() + ".");
					}
				}
				ByteStream2 data = PrepareRequest();
				Transmit(data);
			}
			finally
			{
				cemMode = 0;
			}
		}

		/// <summary>
		/// Loads the async info and checks the receipt in the same way as GetResponseBytes, but
		/// with the MIC comparison skipped. It then parses the disposition into RequestHeaders and
		/// returns the value the MDN reports in Received-Content-MIC. Example: "abc=, sha-256"
		/// returns "abc=".
		/// </summary>
		internal string GetResponseHeaders()
		{
			if (ReceivedMdn == null)
			{
				throw new PgpException(533, "No MDN was specified.");
			}
			int commaIndex;
			if (!AsyncMdnInfoDir.Equals(""))
			{
				try
				{
					EncodedMessageId = ReceivedMdn.GetOriginalMessageId();
					if (hashLogNames)
					{
						EncodedMessageId = HashMessageId(EncodedMessageId);
					}
					FilePath infoFile = new FilePath(AsyncMdnInfoDir, EncodedMessageId);
					if (IsInsideDirectory(AsyncMdnInfoDir, infoFile.GetAbsolutePath()) && infoFile.Exists())
					{
						XmlStreamParser parser = new XmlStreamParser(null, this);
						parser.SetBuildDom(true);
						parser.ReadFromFile(infoFile.GetAbsolutePath());
						if (parser.SelectNode("/AsyncMDNVerificationData/CustomData"))
						{
							customData = parser.GetDomText();
						}
						parser.ExpectXPath("/AsyncMDNVerificationData/OriginalContentMIC");
						string mic = parser.GetDomText();
						if (mic != null)
						{
							SetExpectedMic(mic);
						}
						parser.ExpectXPath("/AsyncMDNVerificationData/OriginalMDNOptions");
						string options = parser.GetDomText();
						if (options != null)
						{
							SetMdnOptions(options);
						}
					}
					else
					{
						string message = "The AysncMDNInfoDir was set, but the file corresponding to the incoming message could not be found. Please set the OriginalContentMIC and OriginalMDNOptions and try again.";
						throw new PgpException(615, message);
					}
				}
				catch (Exception ex)
				{
					throw new PgpException(614, PgpException.DescribeError(ex));
				}
			}
			DebugLog += "[AS2Sender] VerifyReceipt called.\r\n";
			DebugLog = DebugLog + "[AS2Sender] AS2From: " + As2From + "\r\n";
			DebugLog = DebugLog + "[AS2Sender] AS2To: " + As2To + "\r\n";
			if (InSituTestRequest != null)
			{
				DebugLog += "[AS2Sender, InSitu] There is a current InSitu test. \r\n";
			}
			else
			{
				DebugLog += "[AS2Sender] There is not a current InSitu test.\r\n";
			}
			if ((!messageLog.IsDirectoryEmpty()) && (!messageLog.HasPath()))
			{
				messageLog.CreateLogFile();
			}
			if (this.ShouldLog(LogStatusLevel))
			{
				messageLog.WriteText(".log", "MDN verification requested.\r\n");
				messageLog.WriteText(".log", "Original message Id: " + ReceivedMdn.GetOriginalMessageId() + "\r\n");
				if (GetExpectedMic() != null && !GetExpectedMic().Equals(""))
				{
					messageLog.WriteText(".log", "Original message MIC: " + GetExpectedMic() + "\r\n");
				}
				messageLog.WriteText(".log", "MDN Options: " + MdnOptions + "\r\n");
			}
			try
			{
				VerifyMdn(true, true);
				if (this.ShouldLog(LogStatusLevel))
				{
					messageLog.WriteText(".log", "The receipt was successfully verified.");
				}
			}
			catch (Exception ex)
			{
				if (this.ShouldLog(LogErrorsLevel))
				{
					messageLog.WriteText(".err", "FAILURE: " + PgpException.DescribeError(ex));
				}
				if (this.ShouldLog(LogStatusLevel))
				{
					messageLog.WriteText(".log", "FAILURE: " + PgpException.DescribeError(ex));
				}
				if (ex is PgpException)
				{
					throw (PgpException) (ex);
				}
			}
			HeaderBlock.ParseInto(RequestHeaders, ReceivedMdn.GetDispositionNotification());
			string receivedMic = SmimeMessage.FormatHeaderCollection(RequestHeaders, "Received-Content-MIC");
			if (receivedMic.Equals(""))
			{
				string message = "A Message Integrity Check was requested, but not provided in the MDN.";
				throw new PgpException(521, message);
			}
			commaIndex = receivedMic.IndexOf(',');
			if (commaIndex == -1)
			{
				throw new PgpException(523, "Unable to parse Message Integrity Check.");
			}
			StringHelper.Substring(receivedMic, commaIndex + 1).Trim().ToLower(CultureInfo.InvariantCulture);
			return StringHelper.Substring(receivedMic, 0, commaIndex).Trim();
		}

		/// <summary>
		/// Passes As2To as the originator and As2From as the recipient; after ParseMdn's swap,
		/// these are the MDN's sender and its receiver.
		/// </summary>
		protected internal virtual TestCase ResetResponseBuffers()
		{
			return this.CompareOrdinal(As2To, As2From);
		}

		internal TestCase CompareOrdinal(string originator, string recipient)
		{
			return AS2Receiver.LocateInSituFile(originator, recipient, false, InSituSettings, ref DebugLog);
		}

		/// <summary>
		/// Configures a new runner from the InSitu folder fields and looks up the matching test.
		/// When the test names an MDN signing certificate file, that file is loaded from the
		/// request folder as PrimarySignerCert, so the receipt is checked against it.
		/// </summary>
		private void LoadInSituTest()
		{
			InSituSettings = new XmlTestCaseRunner();
			InSituSettings.SetSendDirectory(this.DataDirectory);
			InSituSettings.SetReceiveDirectory(this.InSituRequestDir);
			InSituSettings.SetPayloadDirectory(this.InSituPayloadDir);
			InSituSettings.SetStagingDirectory(InSituStatusDir);
			InSituSettings.SetArchiveDirectory(InSituArchiveDir);
			InSituSettings.SetResultDirectory(InSituLogDir);
			InSituSettings.SetParticipantId(InSituMyId);
			InSituTestRequest = this.ResetResponseBuffers();
			if (InSituTestRequest != null)
			{
				DebugLog += "[AS2Sender, InSitu] Found an InSitu test request.\r\n";
				if (InSituTestRequest.MdnSigningCertFile != null && InSituTestRequest.MdnSigningCertFile != "")
				{
					PrimarySignerCert = new CertificateManager2(Path.Combine(this.InSituRequestDir, InSituTestRequest.MdnSigningCertFile));
				}
			}
		}

		public virtual void OnSendCompleted()
		{
		}

		public static string SendFormatted(string text, string oldValue, string newValue)
		{
			return text.Replace(oldValue, newValue);
		}

		/// <summary>
		/// Joins folded header lines by removing a CRLF that is followed by a space or tab.
		/// Example: "a;\r\n b" becomes "a; b".
		/// </summary>
		public static string UnfoldHeader(string header)
		{
			return SendFormatted(SendFormatted(header, "\r\n ", " "), "\r\n\t", "\t");
		}

		/// <summary>
		/// A value with no space, backslash or double quote is returned unchanged. Otherwise
		/// backslashes are doubled before quotes are escaped, so the new escape backslashes are not
		/// doubled again, and the result is wrapped in quotes. Example: My Org becomes "My Org",
		/// and a"b becomes "a\"b".
		/// </summary>
		public static string QuoteHeaderValue(string value)
		{
			if (value == null || value.Length == 0)
			{
				return value;
			}
			int spaceIndex = value.IndexOf(" ", StringComparison.Ordinal);
			int backslashIndex = value.IndexOf("\\", StringComparison.Ordinal);
			int quoteIndex = value.IndexOf("\"", StringComparison.Ordinal);
			if (spaceIndex == -1 && backslashIndex == -1 && quoteIndex == -1)
			{
				return value;
			}
			string quoted = SendFormatted(value, "\\", "\\\\");
			quoted = SendFormatted(quoted, "\"", "\\\"");
			return "\"" + quoted + "\"";
		}

		/// <summary>
		/// Only a value that starts with a double quote is changed: the surrounding quotes are
		/// removed, then \" and \\ escapes are undone, in that order. Example: "My Org" in quotes
		/// becomes My Org.
		/// </summary>
		public static string UnquoteHeaderValue(string value)
		{
			if (value == null || value.Length == 0)
			{
				return value;
			}
			if (value[0] != '"')
			{
				return value;
			}
			string result = value.Trim();
			if (value[value.Length - 1] == '"')
			{
				result = StringHelper.Substring(result, 1, result.Length - 1);
			}
			else
			{
				result = StringHelper.Substring(result, 1, result.Length);
			}
			result = SendFormatted(result, "\\\"", "\"");
			result = SendFormatted(result, "\\\\", "\\");
			return result;
		}

		/// <summary>
		/// PrepareOutgoingData writes these two names into the .log file as the originator and
		/// recipient.
		/// </summary>
		protected internal virtual string GetOriginatorName()
		{
			return As2From;
		}

		protected internal virtual string GetRecipientName()
		{
			return As2To;
		}

		/// <summary>
		/// Handles named settings. A valueless property is a query that returns the current value,
		/// and a property with a value sets it. Unknown names go to the base class. Names tested
		/// together with IsValueless have no setter, so a valued property with such a name reaches
		/// the base class. Most setters end at the shared empty-string return.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			if (property.IsNamed("AS2Version"))
			{
				if (property.IsValueless())
				{
					return this.GetRecordFile();
				}
				SetAs2Version(property.GetRawValue());
			}
			else if (property.IsNamed("AuthScheme"))
			{
				if (property.IsValueless())
				{
					return Convert.ToString(base.GetAuthScheme());
				}
				SetAuthScheme(property.GetIntValue());
			}
			else if (property.IsNamed("BinarySignature"))
			{
				if (property.IsValueless())
				{
					return Convert.ToString(binarySignature);
				}
				binarySignature = property.GetBooleanValue();
			}
			else if (property.IsNamed("Data-Dir"))
			{
				// The Data-Dir and InSitu folder settings have no query form and always assign the
				// raw value.
				this.DataDirectory = property.GetRawValue();
			}
			else if (property.IsNamed("DebugInfo"))
			{
				return DebugLog;
			}
			else if (property.IsNamed("AcceptAnySignerCert"))
			{
				if (property.IsValueless())
				{
					return Convert.ToString(GetPostData());
				}
				this.SetAcceptAnySignerCert(property.GetBooleanValue());
			}
			else if (property.IsNamed("FollowRedirects"))
			{
				if (property.IsValueless())
				{
					return Convert.ToString(base.GetFollowRedirects());
				}
				SetFollowRedirects(property.GetIntValue());
			}
			else if (property.IsNamed("From"))
			{
				if (property.IsValueless())
				{
					return base.GetFrom();
				}
				SetFrom(property.GetRawValue());
			}
			else if (property.IsNamed("GetSSLUrl"))
			{
				if (property.IsValueless())
				{
					return "";
				}
				this.Get(property.GetRawValue());
			}
			else if (property.IsNamed("InSitu-Archive-Dir"))
			{
				InSituArchiveDir = property.GetRawValue();
			}
			else if (property.IsNamed("InSitu-File"))
			{
				// Builds the runner from the folder and id fields as they are now, so the InSitu
				// folder settings and InSitu-MyId must be applied before InSitu-File.
				InSituSettings = new XmlTestCaseRunner();
				InSituSettings.SetParticipantId(InSituMyId);
				InSituSettings.SetSendDirectory(this.DataDirectory);
				InSituSettings.SetReceiveDirectory(this.InSituRequestDir);
				InSituSettings.SetPayloadDirectory(this.InSituPayloadDir);
				InSituSettings.SetStagingDirectory(InSituStatusDir);
				InSituSettings.SetArchiveDirectory(InSituArchiveDir);
				InSituSettings.SetResultDirectory(InSituLogDir);
				InSituSettings.LoadTestCase(property.GetRawValue());
				DebugLog = DebugLog + "[AS2Sender, InSitu] -- InSitu log info from parsing test: \r\n" + InSituSettings.DebugLog;
			}
			else if (property.IsNamed("InSitu-Log-Dir"))
			{
				InSituLogDir = property.GetRawValue();
			}
			else if (property.IsNamed("InSitu-MyId"))
			{
				InSituMyId = property.GetRawValue();
			}
			else if (property.IsNamed("InSitu-Originator"))
			{
				return InSituSettings.GetAs2From();
			}
			else if (property.IsNamed("InSitu-Payload-Dir"))
			{
				this.InSituPayloadDir = property.GetRawValue();
			}
			else if (property.IsNamed("InSitu-Recipient"))
			{
				return InSituSettings.GetAs2To();
			}
			else if (property.IsNamed("InSitu-Request-Dir"))
			{
				this.InSituRequestDir = property.GetRawValue();
			}
			else if (property.IsNamed("InSitu-Start"))
			{
				DebugLog += "[AS2Sender, InSitu] Starting InSitu test.";
				if (InSituSettings == null)
				{
					throw new PgpException(0, "InSituInfo is null.");
				}
				return InSituSettings.ExecuteTestCase(this);
			}
			else if (property.IsNamed("InSitu-Status-Dir"))
			{
				InSituStatusDir = property.GetRawValue();
			}
			else if (property.IsNamed("LogOptions"))
			{
				if (property.IsValueless())
				{
					return CleanSession();
				}
				SetLogOptions(property.GetRawValue().ToLower(CultureInfo.InvariantCulture));
			}
			else if (property.IsNamed("Password"))
			{
				if (property.IsValueless())
				{
					return GetPassword();
				}
				this.SetPassword(property.GetRawValue());
			}
			else if (property.IsNamed("PostToFile"))
			{
				if (property.IsValueless())
				{
					return "";
				}
				// The value is "path" or "path;mode". Mode cemreq or cemres builds a CEM request
				// or response for this one write. Example: "out.bin;cemreq" writes a CEM request
				// to out.bin. A semicolon at position 0 is not treated as a separator.
				string target = property.GetRawValue();
				string mode = "";
				int separator = target.IndexOf(";", StringComparison.Ordinal);
				if (separator > 0)
				{
					mode = StringHelper.Substring(target, separator + 1);
					target = StringHelper.Substring(target, 0, separator);
				}
				if (StringHelper.EqualsIgnoreCase(mode, "cemreq"))
				{
					cemMode = 1;
				}
				else if (StringHelper.EqualsIgnoreCase(mode, "cemres"))
				{
					cemMode = 2;
				}
				try
				{
					PostToFile(target);
				}
				finally
				{
					cemMode = 0;
				}
			}
			else if (property.IsNamed("IncludeHeaders"))
			{
				if (property.IsValueless())
				{
					if (!includeHeaders)
					{
						return "False";
					}
					return "True";
				}
				includeHeaders = property.GetBooleanValue();
			}
			else if (property.IsNamed("MDNFile"))
			{
				if (property.IsValueless())
				{
					return "";
				}
				LoadMdnFile(property.GetRawValue());
			}
			else if (property.IsNamed("MessageHeaders") && property.IsValueless())
			{
				return this.messageHeaders;
			}
			else if (property.IsNamed("Subject"))
			{
				if (property.IsValueless())
				{
					return GetAllowCompression();
				}
				SetSubject(property.GetRawValue());
			}
			else if (property.IsNamed("User"))
			{
				if (property.IsValueless())
				{
					return GetUserName();
				}
				this.SetUserName(property.GetRawValue());
			}
			else if (property.IsNamed("UserAgent"))
			{
				if (property.IsValueless())
				{
					return base.GetUserAgent();
				}
				this.SetUserAgent(property.GetRawValue());
			}
			else if (property.IsNamed("EncodedMessageId"))
			{
				if (property.IsValueless())
				{
					return EncodedMessageId;
				}
				EncodedMessageId = property.GetRawValue();
			}
			else if (property.IsNamed("HashLogNames"))
			{
				if (property.IsValueless())
				{
					return Convert.ToString(hashLogNames);
				}
				hashLogNames = property.GetBooleanValue();
			}
			else if (property.IsNamed("QuoteEncodedMessageId"))
			{
				if (property.IsValueless())
				{
					return Convert.ToString(quoteEncodedMessageId);
				}
				quoteEncodedMessageId = property.GetBooleanValue();
			}
			else if (property.IsNamed("EncodeToTempDir"))
			{
				if (property.IsValueless())
				{
					return this.encodeTempDir;
				}
				this.encodeTempDir = property.GetRawValue();
			}
			else if (property.IsNamed("LogFilename"))
			{
				if (property.IsValueless())
				{
					return GetUserAgent();
				}
				SetLogFileName(property.GetRawValue());
			}
			else if (property.IsNamed("SendContentTransferEncoding"))
			{
				if (property.IsValueless())
				{
					return Convert.ToString(sendContentTransferEncoding);
				}
				sendContentTransferEncoding = property.GetBooleanValue();
			}
			else if (property.IsNamed("CompressFirst"))
			{
				if (property.IsValueless())
				{
					return Convert.ToString(CmsEngine.IsCompressFirst());
				}
				CmsEngine.SetCompressFirst(property.GetBooleanValue());
			}
			else if (property.IsNamed("UsePSS"))
			{
				if (property.IsValueless())
				{
					return Convert.ToString(CmsEngine.IsCanonicalized());
				}
				CmsEngine.SetCanonicalized(property.GetBooleanValue());
			}
			else if (property.IsNamed("LogDebug"))
			{
				if (property.IsValueless())
				{
					return Convert.ToString(messageLog.GetEnabled());
				}
				messageLog.SetEnabled(property.GetBooleanValue());
			}
			else if (property.IsNamed("LogHeadersToSeparateFile"))
			{
				if (property.IsValueless())
				{
					return Convert.ToString(logHeadersSeparately);
				}
				logHeadersSeparately = property.GetBooleanValue();
			}
			else if (property.IsNamed("CEMRequestId") && property.IsValueless())
			{
				return certificateExchange.GetRequestId();
			}
			else if (property.IsNamed("CEMNormalizeIssuer"))
			{
				if (property.IsValueless())
				{
					return Convert.ToString(certificateExchange.IsIncludeTrust());
				}
				certificateExchange.SetIncludeTrust(property.GetBooleanValue());
			}
			else if (property.IsNamed("SSLAcceptServerCertType"))
			{
				if (property.IsValueless())
				{
					return Convert.ToString(sslAcceptServerCertType);
				}
				sslAcceptServerCertType = property.GetIntValue();
			}
			else if (property.IsNamed("ReceiptSignerCertType"))
			{
				if (property.IsValueless())
				{
					return Convert.ToString(receiptSignerCertType);
				}
				receiptSignerCertType = property.GetIntValue();
			}
			else if (property.IsNamed("CustomData"))
			{
				if (property.IsValueless())
				{
					return customData;
				}
				customData = property.GetRawValue();
			}
			else if (property.IsNamed("MDNDisposition") && property.IsValueless())
			{
				if (ReceivedMdn != null)
				{
					return ReceivedMdn.GetSourceLabel();
				}
				return "";
			}
			else if (property.IsNamed("AllowMDNWarnings"))
			{
				if (property.IsValueless())
				{
					return Convert.ToString(allowMdnWarnings);
				}
				allowMdnWarnings = property.GetBooleanValue();
			}
			else if (property.IsNamed("WrapDigestInfo"))
			{
				if (property.IsValueless())
				{
					return Convert.ToString(CmsEngine.IsStreaming());
				}
				CmsEngine.SetStreaming(property.GetBooleanValue());
			}
			else if (property.IsNamed("UseOAEP"))
			{
				if (property.IsValueless())
				{
					return Convert.ToString(CmsEngine.IsPaddingEnabled());
				}
				CmsEngine.SetPaddingEnabled(property.GetBooleanValue());
			}
			else if (property.IsNamed("NormalizeMIC"))
			{
				if (property.IsValueless())
				{
					return Convert.ToString(normalizeMic);
				}
				normalizeMic = property.GetBooleanValue();
			}
			else if (property.IsNamed("RSAHashAlgorithm") || property.IsNamed("OAEPRSAHashAlgorithm"))
			{
				if (property.IsValueless())
				{
					return GetReferer() ?? "";
				}
				SetRsaHashAlgorithm(property.GetRawValue());
			}
			else if (property.IsNamed("MGF1HashAlgorithm") || property.IsNamed("OAEPMGF1HashAlgorithm"))
			{
				if (property.IsValueless())
				{
					return GetPragma() ?? "";
				}
				SetMgfHashAlgorithm(property.GetRawValue());
			}
			else if (property.IsNamed("OAEPParams"))
			{
				if (property.IsValueless())
				{
					return GetStatusLine() ?? "";
				}
				SetOaepParams(property.GetRawValue());
			}
			else if (property.IsNamed("ApplyB64Encoding"))
			{
				if (property.IsValueless())
				{
					return Convert.ToString(ApplyB64Encoding);
				}
				ApplyB64Encoding = property.GetBooleanValue();
			}
			else if (property.IsNamed("AcceptAnyHashAlgorithm"))
			{
				if (property.IsValueless())
				{
					return Convert.ToString(acceptAnyHashAlgorithm);
				}
				acceptAnyHashAlgorithm = property.GetBooleanValue();
			}
			else if (property.IsNamed("RequiredSignatureAlgorithms"))
			{
				if (property.IsValueless())
				{
					return requiredSignatureAlgorithms;
				}
				requiredSignatureAlgorithms = property.GetRawValue();
			}
			else if (property.IsNamed("UseQuotesInHeaders"))
			{
				if (property.IsValueless())
				{
					return Convert.ToString(useQuotesInHeaders);
				}
				useQuotesInHeaders = property.GetBooleanValue();
			}
			else if (property.IsNamed("UseNewSMIMEErrorCodes"))
			{
				if (property.IsValueless())
				{
					return Convert.ToString(ErrorCodes.IsOffsetApplied());
				}
				ErrorCodes.SetOffsetApplied(property.GetBooleanValue());
				return "";
			}
			else if (property.IsNamed("LazyCreateLogFile"))
			{
				if (property.IsValueless())
				{
					return Convert.ToString(messageLog.GetCreateOnOpen());
				}
				messageLog.SetCreateOnOpen(property.GetBooleanValue());
				return "";
			}
			else
			{
				return base.ApplyConfigProperty(property);
			}
			return "";
		}

		/// <summary>
		/// Reads the input to the end so that its length is known. Without encodeTempDir the bytes
		/// stay in memory; otherwise they go to a new temp file in that folder, which is then
		/// reopened for reading. tempFileLength holds the byte count in both cases, the input is
		/// always closed, and IOExceptions become error 751.
		/// </summary>
		private ByteStream2 BufferStream(ByteStream2 input)
		{
			tempFile = null;
			ByteStream2 output = null;
			int count = 0;
			tempFileLength = 0L;
			try
			{
				if (this.encodeTempDir == null || this.encodeTempDir.Length == 0)
				{
					ByteBuffer2 buffer = new ByteBuffer2();
					byte[] chunk = new byte[SecurityProvider.FlagWide];
					while ((count = input.Read(chunk, 0, chunk.Length)) > 0)
					{
						buffer.Append(chunk, 0, count);
						tempFileLength += (long) count;
					}
					return new ByteArrayDataSource(buffer.GetBuffer(), 0, buffer.GetLength());
				}
				tempFile = FilePath.CreateTempFile(this.encodeTempDir);
				output = new FileOutputStream(tempFile, false);
				byte[] block = new byte[4096];
				while ((count = input.Read(block, 0, block.Length)) > 0)
				{
					output.Write(block, 0, count);
					tempFileLength += (long) count;
				}
				output.Flush();
				output.Close();
				return new FileInputStream(tempFile);
			}
			catch (IOException ex)
			{
				throw new PgpException(751, PgpException.DescribeError(ex));
			}
			finally
			{
				if (output != null)
				{
					try
					{
						output.Close();
						output = null;
					}
					catch (IOException)
					{
					}
				}
				if (input != null)
				{
					try
					{
						input.Close();
						input = null;
					}
					catch (IOException)
					{
					}
				}
			}
		}

		/// <summary>
		/// The payload becomes the first part, with an attachment disposition carrying Payload's
		/// name and its content type (application/octet-stream when none is set). Each attachment
		/// follows as its own part. Every part gets Content-ID &lt;mime-part-N&gt; by position, and
		/// base64 or encoding index 4. MultipartContentType records the boundary, the start id and
		/// the type. The input is closed even when building fails.
		/// </summary>
		private ByteStream2 BuildMultipartPayload(ByteStream2 input)
		{
			if (input == null)
			{
				throw new PgpException(613, "EDI Data not specified.");
			}
			byte[] body = null;
			try
			{
				MimePart2 mainPart = new MimePart2(input);
				if (useQuotesInHeaders)
				{
					mainPart.ParseDisposition("attachment; name=\"" + Payload.GetName() + "\"; filename=\"" + Payload.GetName() + "\"");
				}
				else
				{
					mainPart.ParseDisposition("attachment; name=" + Payload.GetName() + "; filename=" + Payload.GetName());
				}
				if (Payload.GetContentType() != null && !Payload.GetContentType().Equals(""))
				{
					mainPart.ParseContentType(Payload.GetContentType());
				}
				else
				{
					mainPart.ParseContentType("application/octet-stream");
				}
				ObjectList parts = mimeDocument.GetParts();
				parts.Clear();
				parts.AddElement(mainPart);
				for (int i = 0; i < attachments.Size(); i++)
				{
					MimeAttachment attachment = (MimeAttachment) attachments.Get(i);
					MimePart2 part = new MimePart2();
					// Attachments with content-type parameters are fed through SetSink and also
					// get the file name and an attachment disposition; the others go through
					// SetTextContent with the file name.
					if (attachment.GetContentTypeParams() != null)
					{
						part.SetSink(attachment.GetContentTypeParams());
						part.SetFileName(attachment.GetFileName());
						part.ParseDisposition("attachment");
					}
					else
					{
						part.SetTextContent(attachment.GetFileName());
					}
					// A field name also serves as the file name when the part has none yet.
					if (!StringHelper.IsNullOrEmpty(attachment.GetFieldName()))
					{
						part.SetFieldName(attachment.GetFieldName());
						if (StringHelper.IsNullOrEmpty(part.GetFileName()))
						{
							part.SetFileName(attachment.GetFieldName());
						}
					}
					string contentType = attachment.GetMediaType();
					if (contentType != null && contentType.Length > 0)
					{
						part.ParseContentType(attachment.GetMediaType());
					}
					parts.AddElement(part);
				}
				for (int j = 0; j < parts.Size(); j++)
				{
					MimePart2 part = (MimePart2) parts.Get(j);
					part.ParseContentTypeParams("");
					part.SetContentId("<mime-part-" + j.ToString() + ">");
					if (ApplyB64Encoding)
					{
						part.SetEncodingIndex(MimePart2.EncodingBase64);
					}
					else
					{
						part.SetEncodingIndex(4);
					}
				}
				mimeDocument.GetActiveThread();
				if (useQuotesInHeaders)
				{
					MultipartContentType = "multipart/related;  boundary=\"" + mimeDocument.GetBoundary() + "\";  start=\"" + mainPart.GetContentId() + "\";  type=\"" + mainPart.GetMediaType() + "\"";
				}
				else
				{
					MultipartContentType = "multipart/related;  boundary=" + mimeDocument.GetBoundary() + ";  start=" + mainPart.GetContentId() + ";  type=" + mainPart.GetMediaType();
				}
				body = mimeDocument.GetBody();
			}
			finally
			{
				try
				{
					input.Close();
				}
				catch (IOException)
				{
				}
				mimeDocument.IsReady();
			}
			int offset = 0;
			// A leading CRLF produced by the document is dropped from the returned body.
			if (body[0] == 13 && body[1] == 10)
			{
				offset = 2;
			}
			return new ByteArrayDataSource(body, offset, body.Length - offset);
		}

		/// <summary>
		/// boundary is a one-element out array; the caller reads boundary[0] to build the multipart
		/// Content-Type header. The first part is the CEM XML, a request or a response according to
		/// cemMode, with As2From as the partner name. Only a request adds a certs-only part for
		/// each trust item.
		/// </summary>
		private ByteStream2 BuildCemPayload(string[] boundary)
		{
			bool isRequest = cemMode == 1;
			ObjectList trustItems = certificateExchange.GetTrustItems();
			certificateExchange.SetPartnerName(As2From);
			string xml = isRequest ? certificateExchange.BuildRequestXml() : certificateExchange.BuildResponseXml();
			MimeDocument document = new MimeDocument(null, new Object());
			ObjectList parts = document.GetParts();
			document.SetEmitLeadingNewline(false);
			MimePart2 xmlPart = new MimePart2();
			xmlPart.SetData(StringHelper.GetUtf8Bytes(xml));
			xmlPart.ParseContentType("application/ediint-cert-exchange+xml");
			xmlPart.SetContentId("<" + CertificateExchange.CreateRequestId() + ".xml>");
			xmlPart.ParseTransferEncoding("");
			parts.Add(xmlPart);
			for (int i = 0; (isRequest && (i < trustItems.Size())); i++)
			{
				CertificateTrustInfo trustItem = (CertificateTrustInfo) trustItems.GetAt(i);
				MimePart2 certificatePart = new MimePart2();
				certificatePart.SetData(trustItem.GetCertificateData());
				certificatePart.ParseContentType("application/pkcs7-mime; smime-type=certs-only");
				certificatePart.SetContentId("<" + trustItem.GetCertificateContentId() + ">");
				certificatePart.ParseTransferEncoding("");
				parts.Add(certificatePart);
			}
			document.GetActiveThread();
			boundary[0] = document.GetBoundary();
			return new ByteArrayDataSource(document.GetBody());
		}

		/// <summary>
		/// Appends the value of a named field and returns true, or returns false for any other name
		/// so the caller can handle it. For MessageId, one pair of angle brackets is removed and
		/// the rest is hashed or passed to ProfileStore.GetLength; an empty id becomes NULL.
		/// Example: "&lt;a@b&gt;" becomes "a@b" before encoding, and by default the result is
		/// written in braces.
		/// </summary>
		public virtual bool WriteTransactionField(TextBuffer2 output, string field)
		{
			if (StringHelper.EqualsIgnoreCase(field, "AS2To"))
			{
				output.Append(As2To);
			}
			else if (StringHelper.EqualsIgnoreCase(field, "MessageId"))
			{
				string id = MessageId;
				if (id == null || id.Length == 0)
				{
					EncodedMessageId = "NULL";
				}
				else
				{
					int start = 0;
					if ((id.Length > 0) && (id[0] == '<'))
					{
						start++;
					}
					int end = id.Length;
					if (id[end - 1] == '>')
					{
						end--;
					}
					id = StringHelper.Substring(id, start, end);
					if (hashLogNames)
					{
						EncodedMessageId = HashMessageId(id);
					}
					else
					{
						EncodedMessageId = ProfileStore.GetLength(id);
					}
				}
				if (quoteEncodedMessageId)
				{
					output.Append("{" + EncodedMessageId + "}");
				}
				else
				{
					output.Append(EncodedMessageId);
				}
			}
			else if (StringHelper.EqualsIgnoreCase(field, "CustomData"))
			{
				output.Append(customData);
			}
			else
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// SHA-1 of the id's bytes, encoded with StringHelper.EncodeWithMode(8) and turned back
		/// into text. The same id always gives the same name, which is how the async info file is
		/// found again later. Any failure is wrapped in a PgpException.
		/// </summary>
		public static string HashMessageId(string value)
		{
			try
			{
				byte[] hash = CryptoUtilities.CreateHashAlgorithm("sha1").ComputeHash(StringHelper.GetBytes(value));
				value = StringHelper.DecodeString(StringHelper.EncodeWithMode(8, hash));
			}
			catch (Exception ex)
			{
				throw new PgpException(ex);
			}
			return value;
		}

		public ByteStream2 PrepareRequest()
		{
			return PrepareOutgoingData(true);
		}

		/// <summary>
		/// Produces the body stream to post and sets OutgoingHeaders and the MIC state. The steps
		/// run in this order: clear the MIC and content type, check identities, choose the payload,
		/// fix the signing algorithm and MIC code, refresh a repeated message id, build the
		/// headers, wrap the stream and add content headers, and finally add the request recording
		/// so it sees the final bytes.
		/// </summary>
		private ByteStream2 PrepareOutgoingData(bool recordRequest)
		{
			ExpectedMic = null;
			SetContentType(null);
			DebugLog += "[ --- CAS2Sender --- ]\r\n";
			DebugLog = DebugLog + " AS2From = " + As2From + "\r\n";
			DebugLog = DebugLog + " AS2To = " + As2To + "\r\n";
			DebugLog = DebugLog + " URL: " + base.GetRequestUrl() + "\r\n";
			// With a log directory a log file is created for this message; without one the log
			// writer is reset.
			if (!messageLog.IsDirectoryEmpty())
			{
				messageLog.CreateLogFile();
			}
			else
			{
				messageLog.Reset();
			}
			if (!this.As2FromHeaderName.Equals("") && As2From.Equals(""))
			{
				throw new PgpException(651, "You must set AS2From before posting.");
			}
			if (!As2ToHeaderName.Equals("") && As2To.Equals(""))
			{
				throw new PgpException(651, "You must set AS2To before posting.");
			}
			// Before sending, each payload upload rule of the active test writes its file with an
			// empty error text.
			if (InSituTestRequest != null && InSituTestRequest.SendPayloadRule.PayloadUploads != null)
			{
				for (int i = 0; i < InSituTestRequest.SendPayloadRule.PayloadUploads.Count; i++)
				{
					UploadInstruction upload = (UploadInstruction) InSituTestRequest.SendPayloadRule.PayloadUploads[i];
					WriteInSituFile("", upload, false);
				}
			}
			ByteStream2 data = null;
			string[] boundary = new string[] {""};
			if (cemMode == 0)
			{
				data = Payload.GetInputStream();
				if (data == null)
				{
					if (Payload.GetFilePath() != null && Payload.GetFilePath().Length > 0)
					{
						try
						{
							data = new FileInputStream(Payload.GetFilePath());
						}
						catch (IOException ex)
						{
							string message = "Could not open EDI data file: " + PgpException.DescribeError(ex);
							throw new PgpException(ex, 303, message);
						}
					}
					else if (Payload.GetData() != null)
					{
						data = new ByteArrayDataSource(Payload.GetData());
					}
				}
				// With attachments, a missing payload stream reaches BuildMultipartPayload and
				// becomes error 613.
				if (attachments.Size() > 0)
				{
					data = BuildMultipartPayload(data);
				}
			}
			else
			{
				// In CEM mode the payload is ignored and the XML exchange body is built; its
				// boundary comes back in boundary[0].
				data = BuildCemPayload(boundary);
			}
			EnsureSigningAlgorithm();
			UpdateMicAlgorithm();
			SetPostData(null);
			this.SetTransferLimit(0L);
			// The check runs before the headers are built, so Message-Id and the id stored with
			// async data agree.
			if (lastMessageId.Equals(MessageId))
			{
				RegenerateMessageIdPrefix();
			}
			lastMessageId = MessageId;
			ApplyCustomStandardHeaders();
			this.OutgoingHeaders = this.GetCookies();
			// Encryption needs both a certificate and a non-empty cipher. Signing needs a
			// certificate from GetHost, and compression needs format 1.
			bool encrypt = IsIdle().Size() > 0 && !GetPostDataAfterNegotiate().Equals("");
			bool sign = GetHost() != null;
			bool compress = GetDataStream() == 1;
			DebugLog = DebugLog + "[AS2Sender] Sign: " + sign.ToString() + " Encrypt: " + encrypt.ToString() + " Compress: " + compress.ToString() + "\r\n";
			if (this.ShouldLog(LogStatusLevel))
			{
				if (!base.GetRequestUrl().Equals(""))
				{
					messageLog.WriteText(".log", "OUTGOING TRANSMISSION TO " + base.GetRequestUrl() + "\r\n");
				}
				messageLog.WriteText(".log", "Originator: " + this.GetOriginatorName() + "\r\n");
				messageLog.WriteText(".log", "Recipient: " + this.GetRecipientName() + "\r\n");
				messageLog.WriteText(".log", "Signature: " + (sign ? "on (" + GetRequestUrl() + ")" : "off") + "\r\n");
				messageLog.WriteText(".log", "Encryption: " + (encrypt ? "on (" + GetPostDataAfterNegotiate() + ")" : "off") + "\r\n");
				messageLog.WriteText(".log", "Compression: " + (compress ? "on" : "off") + "\r\n");
				messageLog.WriteText(".log", "Filename: " + Payload.GetName() + "\r\n");
				messageLog.WriteText(".log", "MDN Requested: ");
				if ((!MdnTo.Equals("")) && (this.ReceiptDeliveryOption.Equals("")))
				{
					messageLog.WriteText(".log", "Synchronous\r\n");
				}
				else if (!MdnTo.Equals(""))
				{
					messageLog.WriteText(".log", "Asynchronous: " + this.ReceiptDeliveryOption + "\r\n");
				}
				else
				{
					messageLog.WriteText(".log", "None\r\n");
				}
				if (!MdnTo.Equals(""))
				{
					messageLog.WriteText(".log", "MDN Signature: " + ((MdnOptions.ToLower(CultureInfo.InvariantCulture).IndexOf("signed-receipt-protocol", StringComparison.Ordinal) != -1) ? "on" : "off"));
				}
			}
			CmsEngine.SetDebugLog(this.ShouldLog(LogPayloadLevel) ? messageLog : null);
			CmsEngine.SetDigestName(GetReferer());
			CmsEngine.SetEncoding(GetPragma());
			CmsEngine.PassThrough(GetStatusLine());
			if (this.ShouldLog(LogPayloadLevel))
			{
				// The .dat recording wraps the stream before any encoding layer, so it captures
				// the plain payload.
				data = new RecordingStream(data, messageLog, ".dat");
			}
			// With no S/MIME layer and ApplyB64Encoding on, the payload is base64-wrapped in one
			// MIME part while a MicCalculatingStream hashes it. The MIC is then stored as base64
			// with micAlgorithm 1, whatever SigningAlgorithm is, and the text from
			// document.GetCurrentName() is appended to OutgoingHeaders.
			if (!sign && !encrypt && !compress)
			{
				if (ApplyB64Encoding)
				{
					MicCalculatingStream micStream = new MicCalculatingStream(data, "", 1);
					MemoryOutputStream buffer = new MemoryOutputStream();
					MimeDocument document = new MimeDocument(null, SyncLock);
					MimePart2 part = new MimePart2();
					part.SetEncodingIndex(MimePart2.EncodingBase64);
					if (MultipartContentType.Equals(""))
					{
						part.ParseContentType(Payload.GetContentType());
					}
					else
					{
						part.ParseContentType(MultipartContentType);
					}
					part.SetSink(micStream);
					document.GetParts().AddElement(part);
					document.WriteToStream(buffer);
					this.OutgoingHeaders += document.GetCurrentName();
					micAlgorithm = 1;
					ExpectedMic = StringHelper.EncodeBase64(micStream.GetDigest(), false);
					data = ToStream(buffer);
				}
				else
				{
					// The stream still goes through CreateOutputStream, with every layer off and
					// the current micAlgorithm. Content-Disposition and Content-Type become HTTP
					// headers; a CEM body gets a multipart/related type carrying the CEM boundary.
					data = CmsEngine.CreateOutputStream(data, false, false, false, "", false, micAlgorithm);
					if (cemMode == 0)
					{
						if (!Payload.GetName().Equals(""))
						{
							if (useQuotesInHeaders)
							{
								this.OutgoingHeaders += SmimeMessage.FormatHeader("Content-Disposition", "Attachment; filename=\"" + Payload.GetName() + "\"");
							}
							else
							{
								this.OutgoingHeaders += SmimeMessage.FormatHeader("Content-Disposition", "Attachment; filename=" + Payload.GetName());
							}
						}
						if (MultipartContentType.Equals(""))
						{
							this.OutgoingHeaders += SmimeMessage.FormatHeader("Content-Type", Payload.GetContentType());
						}
						else
						{
							this.OutgoingHeaders += SmimeMessage.FormatHeader("Content-Type", MultipartContentType);
						}
					}
					else if (useQuotesInHeaders)
					{
						this.OutgoingHeaders += SmimeMessage.FormatHeader("Content-Type", "multipart/related; type=\"application/ediint-cert-exchange+xml\"; boundary=\"" + boundary[0] + "\"");
					}
					else
					{
						this.OutgoingHeaders += SmimeMessage.FormatHeader("Content-Type", "multipart/related; type=application/ediint-cert-exchange+xml; boundary=" + boundary[0]);
					}
				}
			}
			else
			{
				// With any layer on, the inner headers (content type, optional binary transfer
				// encoding and disposition, or the multipart or CEM type) are passed to
				// CreateOutputStream as mimeHeaders. The S/MIME headers it reports through
				// GetMimeHeaders are unfolded and appended to OutgoingHeaders.
				string mimeHeaders = "";
				if (cemMode == 0)
				{
					if (MultipartContentType.Equals(""))
					{
						if (useQuotesInHeaders)
						{
							mimeHeaders = SmimeMessage.FormatHeader("Content-Type", Payload.GetContentType()) + (sendContentTransferEncoding ? SmimeMessage.FormatHeader("Content-Transfer-Encoding", "binary") : "") + SmimeMessage.FormatHeader("Content-Disposition", "Attachment; filename=\"" + Payload.GetName() + "\"");
						}
						else
						{
							mimeHeaders = SmimeMessage.FormatHeader("Content-Type", Payload.GetContentType()) + (sendContentTransferEncoding ? SmimeMessage.FormatHeader("Content-Transfer-Encoding", "binary") : "") + SmimeMessage.FormatHeader("Content-Disposition", "Attachment; filename=" + Payload.GetName());
						}
					}
					else
					{
						mimeHeaders = SmimeMessage.FormatHeader("Content-Type", MultipartContentType) + "\r\n";
					}
				}
				else if (useQuotesInHeaders)
				{
					mimeHeaders += SmimeMessage.FormatHeader("Content-Type", "multipart/related; type=\"application/ediint-cert-exchange+xml\"; boundary=\"" + boundary[0] + "\"");
				}
				else
				{
					mimeHeaders += SmimeMessage.FormatHeader("Content-Type", "multipart/related; type=application/ediint-cert-exchange+xml; boundary=" + boundary[0]);
				}
				if (binarySignature)
				{
					CmsEngine.SetOpaque(true);
				}
				CmsEngine.SetHashName(SigningAlgorithm);
				data = CmsEngine.CreateOutputStream(data, encrypt, compress, sign, mimeHeaders, ApplyB64Encoding, micAlgorithm);
				string smimeHeaders = CmsEngine.GetMimeHeaders();
				if (!useQuotesInHeaders)
				{
					smimeHeaders = smimeHeaders.Replace("\"", "");
				}
				this.OutgoingHeaders += UnfoldHeader(smimeHeaders);
			}
			// For an asynchronous MDN with an info folder, the engine gets the folder, the MDN
			// options, the file name id and customData. The id is hashed by the same rule
			// GetResponseBytes applies to the MDN's original message id.
			if ((!this.IsLegacyPlatformSecurity().Equals("")) && (!this.IsReady().Equals("")))
			{
				EncodedMessageId = MessageId;
				if (hashLogNames)
				{
					EncodedMessageId = HashMessageId(EncodedMessageId);
				}
				CmsEngine.SetEncoderParts(this.IsLegacyPlatformSecurity(), this.GetMdnOptions(), EncodedMessageId, customData);
			}
			// CRLFs are added until the headers end in a blank line, so the recorded request head
			// is complete. Example: "X: y\r\n" becomes "X: y\r\n\r\n".
			if ((recordRequest) && this.ShouldLog(LogRequestLevel))
			{
				string recordedHeaders = this.OutgoingHeaders;
				for (; !(recordedHeaders.EndsWith("\r\n\r\n", StringComparison.Ordinal)); )
				{
					recordedHeaders = recordedHeaders + "\r\n";
				}
				if (logHeadersSeparately)
				{
					messageLog.WriteText(".headers", recordedHeaders);
				}
				data = new RecordingStream(data, messageLog, ".req", logHeadersSeparately ? null : recordedHeaders, true);
			}
			return data;
		}

		/// <summary>
		/// Writes the prepared request to a file instead of sending it. With includeHeaders, the
		/// body is buffered first to learn Content-Length, then the request head from
		/// GetRequestBytes("POST") and the body are written. Without it, only the body is written,
		/// and the head that would have been sent is kept in messageHeaders. Errors become 614.
		/// </summary>
		private void PostToFile(string fileName)
		{
			ByteStream2 data = PrepareRequest();
			FileOutputStream output = null;
			try
			{
				output = new FileOutputStream(new FilePath(fileName));
				if (includeHeaders)
				{
					data = BufferStream(data);
					this.SetOtherHeaders("Content-Length: " + tempFileLength.ToString() + "\r\n" + this.OutgoingHeaders);
					output.Write(GetRequestBytes("POST"));
					byte[] chunk = new byte[4096];
					int count = 0;
					while ((count = data.Read(chunk, 0, chunk.Length)) > 0)
					{
						output.Write(chunk, 0, count);
					}
				}
				else
				{
					byte[] chunk = new byte[4096];
					int count = 0;
					long total = 0L;
					while ((count = data.Read(chunk, 0, chunk.Length)) > 0)
					{
						output.Write(chunk, 0, count);
						total += count;
					}
					this.SetOtherHeaders("Content-Length: " + total.ToString() + "\r\n" + this.OutgoingHeaders);
					this.messageHeaders = GetRequestText("POST");
				}
			}
			catch (Exception ex)
			{
				throw new PgpException(614, PgpException.DescribeError(ex));
			}
			finally
			{
				try
				{
					// Runs after the body has been read. When no MIC was set during preparation,
					// the engine's GetEncoderHeader value is used.
					if (ExpectedMic == null)
					{
						ExpectedMic = CmsEngine.GetEncoderHeader();
					}
					data.Close();
					if (tempFile != null)
					{
						try
						{
							tempFile.Delete();
							tempFile = null;
						}
						catch (Exception)
						{
						}
					}
				}
				catch (IOException)
				{
				}
				try
				{
					if (output != null)
					{
						output.Close();
					}
				}
				catch (IOException)
				{
				}
			}
		}

		/// <summary>
		/// With a restart folder, any previous restart name is dropped so ResumeSend prepares and
		/// saves a new request before sending it.
		/// </summary>
		public void SendMessage()
		{
			if (RestartDataDir.Length > 0)
			{
				restartFileName = "";
				this.ResumeSend();
				return;
			}
			ByteStream2 data = PrepareRequest();
			Transmit(data);
		}

		/// <summary>
		/// Two lower-case hex digits per byte; for example, bytes 0x0a and 0xff give "0aff".
		/// </summary>
		private string ToHex(byte[] bytes)
		{
			StringBuilder builder = new StringBuilder(bytes.Length * 2);
			foreach (byte value in bytes)
			{
				builder.AppendFormat("{0:x2}", value);
			}

			return builder.ToString();
		}

		/// <summary>
		/// Works in two phases, keyed by restartFileName. When it is empty, the request is prepared
		/// once and saved as .url, .headers, .body and .info files; the shared base name also
		/// becomes the Etag. When it is set, the MIC, options, MdnTo, message id, headers and URL
		/// are reloaded from those files. Both phases then send a HEAD with the Etag, use the
		/// reply's Content-Length as the resume offset, post the rest of .body with a Content-Range
		/// header, and return the restart name.
		/// </summary>
		public string ResumeSend()
		{
			string headers = "";
			bool allowCompression;
			long rangeStart;
			string contentLength;
			if (restartFileName.Length == 0)
			{
				FilePath restartDirectory = new FilePath(RestartDataDir);
				if (!restartDirectory.Exists())
				{
					restartDirectory.CreateDirectories();
				}
				// The files are first written to temp names and moved to their final names in the
				// finally block.
				FilePath urlTemp = FilePath.CreateTempFile(RestartDataDir);
				FilePath headersTemp = FilePath.CreateTempFile(RestartDataDir);
				FilePath bodyTemp = FilePath.CreateTempFile(RestartDataDir);
				FilePath infoTemp = FilePath.CreateTempFile(RestartDataDir);
				// No request recording is added here, because the stored body is recorded later
				// when it is actually sent.
				ByteStream2 data = PrepareOutgoingData(false);
				FileOutputStream bodyOut = null;
				FileOutputStream headersOut = null;
				FileOutputStream urlOut = null;
				FileOutputStream infoOut = null;
				try
				{
					bodyOut = new FileOutputStream(bodyTemp);
					byte[] chunk = new byte[4096];
					int count = 0;
					while ((count = data.Read(chunk, 0, chunk.Length)) > 0)
					{
						bodyOut.Write(chunk, 0, count);
					}
					headersOut = new FileOutputStream(headersTemp);
					headers = this.OutgoingHeaders;
					headersOut.Write(StringHelper.GetBytes(headers));
					urlOut = new FileOutputStream(urlTemp);
					urlOut.Write(StringHelper.GetBytes(base.GetRequestUrl()));
					if (ExpectedMic == null)
					{
						ExpectedMic = CmsEngine.GetEncoderHeader();
					}
					TextBuffer2 info = new TextBuffer2();
					info.Append("<RestartMDNVerificationData>\n");
					info.Append("<MessageId>" + MessageId + "</MessageId>\n");
					info.Append("<MDNTo>" + MdnTo + "</MDNTo>\n");
					info.Append("<OriginalContentMIC>" + GetExpectedMic() + "</OriginalContentMIC>\n");
					info.Append("<OriginalMDNOptions>" + this.GetMdnOptions() + "</OriginalMDNOptions>\n");
					if (!StringHelper.IsNullOrEmpty(customData))
					{
						info.Append("<CustomData>" + customData + "</CustomData>\n");
					}
					info.Append("</RestartMDNVerificationData>\n");
					infoOut = new FileOutputStream(infoTemp);
					infoOut.Write(StringHelper.EncodeBytes(info.ToText()));
				}
				catch (Exception ex)
				{
					headersTemp.Delete();
					bodyTemp.Delete();
					urlTemp.Delete();
					infoTemp.Delete();
					throw new PgpException(614, PgpException.DescribeError(ex));
				}
				finally
				{
					// When neither preparation nor the engine gave a MIC, a SHA-1 of a fresh
					// unique id is used so that a restart name can still be formed.
					if (ExpectedMic == null)
					{
						ExpectedMic = CmsEngine.GetEncoderHeader();
						if (ExpectedMic == null)
						{
							string seed = StringHelper.NewUniqueId();
							ExpectedMic = HashComputer.ComputeSha1(StringHelper.EncodeBytes(seed));
						}
					}
					try
					{
						if (data != null)
						{
							data.Close();
						}
					}
					catch (IOException)
					{
					}
					try
					{
						if (urlOut != null)
						{
							urlOut.Close();
						}
					}
					catch (IOException)
					{
					}
					try
					{
						if (bodyOut != null)
						{
							bodyOut.Close();
						}
					}
					catch (IOException)
					{
					}
					try
					{
						if (headersOut != null)
						{
							headersOut.Close();
						}
					}
					catch (IOException)
					{
					}
					try
					{
						if (infoOut != null)
						{
							infoOut.Close();
						}
					}
					catch (IOException)
					{
					}
					// Example: when ExpectedMic holds the bytes of "ab", the name ends in "_6162"
					// after the encoded As2To.
					restartFileName = StringHelper.EncodeFileSafe(StringHelper.GetBytes(As2To)) + "_" + ToHex(ExpectedMic);
					if (this.ShouldLog(LogEtagLevel))
					{
						messageLog.WriteBytes(".etag", StringHelper.GetBytes(restartFileName));
					}
					string basePath = Path.Combine(RestartDataDir, restartFileName);
					FilePath urlFile = new FilePath(basePath + ".url");
					// Each existing target is deleted first, so MoveFile is given a free name.
					if (urlFile.Exists())
					{
						urlFile.Delete();
					}
					DictionaryHelper.MoveFile(urlTemp, urlFile);
					FilePath headersFile = new FilePath(basePath + ".headers");
					if (headersFile.Exists())
					{
						headersFile.Delete();
					}
					DictionaryHelper.MoveFile(headersTemp, headersFile);
					FilePath bodyFile = new FilePath(basePath + ".body");
					if (bodyFile.Exists())
					{
						bodyFile.Delete();
					}
					DictionaryHelper.MoveFile(bodyTemp, bodyFile);
					FilePath infoFile = new FilePath(basePath + ".info");
					if (infoFile.Exists())
					{
						infoFile.Delete();
					}
					DictionaryHelper.MoveFile(infoTemp, infoFile);
				}
			}
			else
			{
				// Errors while reading the saved info file are ignored, and the current settings
				// are kept.
				FilePath savedInfo = new FilePath(Path.Combine(RestartDataDir, restartFileName + ".info"));
				try
				{
					if (savedInfo.Exists())
					{
						XmlStreamParser parser = new XmlStreamParser(null, this);
						parser.SetBuildDom(true);
						parser.ReadFromFile(savedInfo.GetAbsolutePath());
						if (parser.SelectNode("/RestartMDNVerificationData/CustomData"))
						{
							customData = parser.GetDomText();
						}
						parser.ExpectXPath("/RestartMDNVerificationData/OriginalContentMIC");
						string mic = parser.GetDomText();
						if (mic != null)
						{
							SetExpectedMic(mic);
						}
						parser.ExpectXPath("/RestartMDNVerificationData/OriginalMDNOptions");
						string options = parser.GetDomText();
						if (options != null)
						{
							SetMdnOptions(options);
						}
						parser.ExpectXPath("/RestartMDNVerificationData/MDNTo");
						string mdnTo = parser.GetDomText();
						if (mdnTo != null)
						{
							this.SetMdnTo(mdnTo);
						}
						parser.ExpectXPath("/RestartMDNVerificationData/MessageId");
						string savedMessageId = parser.GetDomText();
						if (savedMessageId != null)
						{
							SetMessageId(savedMessageId);
						}
					}
				}
				catch (Exception)
				{
				}
				if (!messageLog.IsDirectoryEmpty())
				{
					messageLog.CreateLogFile();
				}
				else
				{
					messageLog.Reset();
				}
				FileInputStream headersIn = null;
				FileInputStream urlIn = null;
				try
				{
					headersIn = new FileInputStream(Path.Combine(RestartDataDir, restartFileName + ".headers"));
					ByteBuffer2 buffer = new ByteBuffer2();
					byte[] chunk = new byte[4096];
					int count = 0;
					while ((count = headersIn.Read(chunk)) > 0)
					{
						buffer.Append(chunk, 0, count);
					}
					headers = buffer.ToText();
					// The saved URL is used only when no URL has been set since.
					if (base.GetRequestUrl().Length == 0)
					{
						urlIn = new FileInputStream(Path.Combine(RestartDataDir, restartFileName + ".url"));
						buffer.Clear();
						while ((count = urlIn.Read(chunk)) > 0)
						{
							buffer.Append(chunk, 0, count);
						}
						SetUrl(buffer.ToText());
					}
				}
				catch (Exception ex)
				{
					throw new PgpException(303, PgpException.DescribeError(ex));
				}
				finally
				{
					try
					{
						if (headersIn != null)
						{
							headersIn.Close();
						}
					}
					catch (IOException)
					{
					}
					try
					{
						if (urlIn != null)
						{
							urlIn.Close();
						}
					}
					catch (IOException)
					{
					}
				}
			}
			// The quoted restart name goes first as the Etag header, so the server can match the
			// HEAD and the later POST to the same transfer.
			headers = SmimeMessage.FormatHeader("Etag", "\"" + restartFileName + "\"") + headers;
			this.SetOtherHeaders(headers);
			// Compression is switched off for the HEAD probe and restored afterwards, even when
			// the probe throws.
			allowCompression = base.GetAllowCompression();
			SetAllowCompression(false);
			try
			{
				Head(base.GetRequestUrl());
			}
			finally
			{
				SetAllowCompression(allowCompression);
			}
			ObjectList responseHeaders = new ObjectList();
			HeaderBlock.ParseInto(responseHeaders, base.GetResponseHeaders());
			// A missing Content-Length means the body is sent from the start, and a negative value
			// is raised to 0.
			rangeStart = 0L;
			contentLength = SmimeMessage.FormatHeaderCollection(responseHeaders, "Content-Length");
			if (contentLength != null && !contentLength.Equals(""))
			{
				rangeStart = StringHelper.ParseLong(contentLength);
			}
			if (rangeStart < 0L)
			{
				rangeStart = 0L;
			}
			ByteStream2 body = null;
			try
			{
				// Example: with a 1000-byte body and a reported 400, the header is "bytes
				// 400-999/1000" and the first 400 bytes are skipped. A reported 1000 or more sends
				// only the last byte, as "999-999/1000"; an empty body gives "0-0/0".
				FilePath bodyFile = new FilePath(Path.Combine(RestartDataDir, restartFileName + ".body"));
				long length = bodyFile.Length;
				long rangeEnd = (length - 1L);
				if (rangeStart >= length)
				{
					rangeStart = rangeEnd;
				}
				if (length == 0L)
				{
					rangeStart = 0L;
					rangeEnd = 0L;
				}
				body = new FileInputStream(bodyFile);
				headers = SmimeMessage.FormatHeader("Content-Range", "bytes " + rangeStart.ToString() + "-" + rangeEnd.ToString() + "/" + length.ToString()) + headers;
				if (rangeStart > 0L)
				{
					body.Skip(rangeStart);
				}
				this.OutgoingHeaders = headers;
				if (this.ShouldLog(LogRequestLevel))
				{
					if (logHeadersSeparately)
					{
						messageLog.WriteText(".headers", this.OutgoingHeaders);
					}
					body = new RecordingStream(body, messageLog, ".req", logHeadersSeparately ? null : this.OutgoingHeaders, true);
				}
				Transmit(body);
			}
			catch (PgpException ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				throw new PgpException(303, PgpException.DescribeError(ex));
			}
			finally
			{
				try
				{
					body.Close();
				}
				catch (Exception)
				{
				}
			}
			return restartFileName;
		}

		/// <summary>
		/// Posts the data and checks the synchronous reply. With chunked encoding the stream is
		/// sent as it is; otherwise it is buffered first so its length is known. The reply headers
		/// and body become ReceivedMdn and are checked with the MIC comparison on. Any exception,
		/// or a LastError left by the client, is logged, reported to the test and rethrown after
		/// cleanup.
		/// </summary>
		private void Transmit(ByteStream2 data)
		{
			bool resultsWritten = false;
			if (InSituTestRequest != null)
			{
				ReceivedDataBuffer = new ByteBuffer2();
			}
			SentDataBuffer = new ByteBuffer2();
			PgpException error = null;
			try
			{
				if (GetUseChunkedEncoding())
				{
					SetDataStream(data);
				}
				else
				{
					data = BufferStream(data);
					SetDataStream(data);
				}
				this.SetOtherHeaders(this.OutgoingHeaders);
				Post(base.GetRequestUrl());
				// Normal sends and CEM messages take the engine's MIC here when none was set.
				// Restart sends skip this step, because ResumeSend already fixed the MIC before it
				// named its files.
				if (RestartDataDir.Length == 0 || cemMode == 1 || cemMode == 2)
				{
					if (ExpectedMic == null)
					{
						ExpectedMic = CmsEngine.GetEncoderHeader();
					}
				}
				if (this.ShouldLog(LogStatusLevel))
				{
					messageLog.WriteText(".log", "\r\nTransmission was successful.\r\n");
				}
				// Success files for the send rule are written before the MDN is checked, and
				// resultsWritten stops the failure path from writing them again.
				if (InSituTestRequest != null)
				{
					resultsWritten = true;
					WriteInSituFile("", InSituTestRequest.SendPayloadRule.ReportRule, false);
					if (InSituTestRequest.SendPayloadRule.TransportUpload != null)
					{
						WriteInSituFile("", InSituTestRequest.SendPayloadRule.TransportUpload, false);
					}
				}
				ReceivedMdn = new DispositionReceipt(base.GetResponseHeaders(), base.GetResponseBytes(), false);
				VerifyReceiptInternal(false);
				if (this.ShouldLog(LogStatusLevel))
				{
					if ((!MdnTo.Equals("")) && (this.ReceiptDeliveryOption.Equals("")))
					{
						if (MdnOptions.ToLower(CultureInfo.InvariantCulture).IndexOf("signed-receipt-protocol", StringComparison.Ordinal) != -1)
						{
							messageLog.WriteText(".log", "The MDN was signed and was successfully verified.");
						}
						else
						{
							messageLog.WriteText(".log", "The MDN was successfully verified.");
						}
					}
					else if (!this.ReceiptDeliveryOption.Equals(""))
					{
						messageLog.WriteText(".log", "Verification of receipt is pending an asynchronous MDN.");
					}
				}
			}
			catch (Exception ex)
			{
				error = new PgpException(ex);
			}
			finally
			{
				SetDataStream(null);
				if (data != null)
				{
					try
					{
						data.Close();
						data = null;
					}
					catch (IOException)
					{
					}
				}
				if (tempFile != null)
				{
					try
					{
						tempFile.Delete();
						tempFile = null;
					}
					catch (Exception)
					{
					}
				}
				// A LastError from the HTTP client replaces any exception caught here.
				if (LastError != null)
				{
					error = LastError;
				}
				if (error != null)
				{
					string message = error.GetErrorText();
					DebugLog = DebugLog + "[AS2Sender] ERROR: " + message + "\r\n";
					if (this.ShouldLog(LogStatusLevel))
					{
						messageLog.WriteText(".log", "\r\n\r\nFAILURE: " + message);
					}
					if (this.ShouldLog(LogErrorsLevel))
					{
						messageLog.WriteText(".err", "FAILURE: " + message);
					}
					// Failure files and archiving happen only when the success files for the send
					// were not written yet; MDN failures after that are reported by VerifyMdn.
					if (InSituTestRequest != null && !resultsWritten)
					{
						if (InSituTestRequest.SendPayloadRule.PayloadUploads != null)
						{
							for (int i = 0; i < InSituTestRequest.SendPayloadRule.PayloadUploads.Count; i++)
							{
								UploadInstruction upload = (UploadInstruction) InSituTestRequest.SendPayloadRule.PayloadUploads[i];
								WriteInSituFile(message, upload, false);
							}
						}
						if (InSituTestRequest.SendPayloadRule.TransportUpload != null)
						{
							WriteInSituFile(message, InSituTestRequest.SendPayloadRule.TransportUpload, false);
						}
						WriteInSituFile(message, InSituTestRequest.EvaluateRule, false);
						DebugLog = DebugLog + "[AS2Sender, InSitu] Results of moving file: " + InSituSettings.ArchiveTestCase(InSituTestRequest);
					}
				}
				if (error != null)
				{
					throw error;
				}
			}
		}

		/// <summary>
		/// Flushes the buffer and wraps a copy of its bytes as a readable stream; IOExceptions
		/// become error 751.
		/// </summary>
		public ByteStream2 ToStream(MemoryOutputStream buffer)
		{
			try
			{
				buffer.Flush();
				return new ByteArrayDataSource(buffer.ToByteArray());
			}
			catch (IOException ex)
			{
				throw new PgpException(ex, 751, "Error reading stream.");
			}
		}

		/// <summary>
		/// Returns false without writing anything when the data or the encoding is empty, or when
		/// the encoding names neither gzip nor deflate. For gzip it checks the ID bytes and the
		/// deflate method byte, rejects reserved flag bits, and skips the fixed header fields and
		/// the optional fields marked by the flags before inflating the rest into output.
		/// </summary>
		public static bool DecompressInto(byte[] data, string encoding, MemoryOutputStream output)
		{
			if (data == null || data.Length == 0 || StringHelper.IsNullOrEmpty(encoding))
			{
				return false;
			}
			encoding = encoding.ToLower(CultureInfo.InvariantCulture);
			if (!encoding.Contains("gzip") && !encoding.Contains("deflate"))
			{
				return false;
			}
			int offset = 0;
			if (encoding.Contains("gzip"))
			{
				byte[] header = data;
				if (header[offset++] != 31 || header[offset++] != 139 || header[offset++] != 8)
				{
					throw new PgpException(102, "The GZIP header is invalid.");
				}
				int flags = header[offset++];
				if ((flags & 224) != 0)
				{
					throw new PgpException(102, "The GZIP header is invalid.");
				}
				// Skips the four-byte modification time, then the extra-flags byte and the OS
				// byte.
				offset += 4;
				offset++;
				offset++;
				if ((flags & 4) != 0)
				{
					byte lowByte = header[offset++];
					if (lowByte == -1)
					{
						throw new PgpException(102, "The GZIP header is invalid.");
					}
					byte low = (byte)((int)lowByte & 255);
					byte highByte = header[offset++];
					if (highByte == -1)
					{
						throw new PgpException(102, "The GZIP header is invalid.");
					}
					int high = (byte)((int)highByte & 255);
					// The extra field's length is stored little-endian. Example: bytes 0x10 and
					// 0x01 give 16 + 256 = 272 bytes to skip.
					for (int extraLength = (int)low + (high << 8), i = 0; i < extraLength; i++)
					{
						offset++;
					}
				}
				// The file name and the comment are zero-terminated. Each loop moves past the
				// terminating zero, or stops at the end of the data.
				if ((flags & 8) != 0)
				{
					byte[] source;
					int position;
					do
					{
						if (offset >= header.Length)
						{
							break;
						}
						source = header;
						position = offset;
						offset = position + 1;
					}
					while (source[position] != 0);
				}
				if ((flags & 16) != 0)
				{
					byte[] source;
					int position;
					do
					{
						if (offset >= header.Length)
						{
							break;
						}
						source = header;
						position = offset;
						offset = position + 1;
					}
					while (source[position] != 0);
				}
				// A header CRC16 is present when flag bit 2 is set, and its two bytes are skipped.
				if ((flags & 2) != 0)
				{
					offset++;
					offset++;
				}
			}
			Inflater inflater = new Inflater();
			byte[] chunk = new byte[SecurityProvider.FlagWide];
			inflater.AddInput(data, offset, data.Length - offset);
			int count = 0;
			do
			{
				count = inflater.Inflate(chunk, 0, chunk.Length);
				output.Write(chunk, 0, count);
			}
			while (inflater.AvailableOutput() > 0);
			return true;
		}

		public void SetInSituTest(TestCase testCase)
		{
			InSituTestRequest = testCase;
		}

		public void SetInSituInfo(XmlTestCaseRunner runner)
		{
			InSituSettings = runner;
		}

		/// <summary>
		/// Writes one result file into the runner's staging folder. The name is the rule's
		/// ResponseId, plus "_send" when As2From equals As2To, plus ".uld" for upload rules, ".sts"
		/// for MDN status, or "_P.sts" or "_N.sts" for pass or fail. A rule required only on
		/// failure is skipped when errorText is empty, and nothing is written when the chosen
		/// content is null.
		/// </summary>
		protected void WriteInSituFile(string errorText, ResponseRule rule, bool isResponse)
		{
			string path = InSituSettings.GetStagingDirectory();
			if (rule.Requirement == RequirementFormatConstants.WhenFailedRequirement && errorText.Equals(""))
			{
				return;
			}
			path += rule.ResponseId;
			if (As2From.Equals(As2To) && !As2From.Equals(""))
			{
				path += "_send";
			}
			if (rule is UploadInstruction)
			{
				path += ".uld";
			}
			else if (isResponse)
			{
				path += ".sts";
			}
			else
			{
				path += errorText.Equals("") ? "_P.sts" : "_N.sts";
			}
			byte[] content;
			// On the send side, a transport upload takes the bytes that were written. Otherwise it
			// takes the payload, from the multipart file list, from Payload's bytes or from
			// Payload's file.
			if (rule is UploadInstruction && !isResponse)
			{
				if (((UploadInstruction) rule).Format == RequirementFormatConstants.TransportFormat)
				{
					content = ReceivedDataBuffer.ToArray();
				}
				else if (InSituTestRequest.PayloadFileNames.Count > 1)
				{
					try
					{
						// MultipartIndex counts from 1. Any read error, including a bad index,
						// leaves content null, so no file is written.
						int index = ((UploadInstruction) rule).MultipartIndex - 1;
						string fileName = (string) InSituTestRequest.PayloadFileNames[index];
						FileStream stream = new FileStream(Path.Combine(this.InSituPayloadDir, fileName), FileMode.Open, FileAccess.Read);
						content = new byte[stream.Length];
						stream.Read(content, 0, (int) stream.Length);
						stream.Close();
					}
					catch
					{
						content = null;
					}
				}
				else if (Payload.GetData() != null && Payload.GetData().Length != 0)
				{
					content = Payload.GetData();
				}
				else if (Payload.GetFilePath() != null)
				{
					FileStream stream = new FileStream(Payload.GetFilePath(), FileMode.Open, FileAccess.Read);
					content = new byte[stream.Length];
					stream.Read(content, 0, (int) stream.Length);
					stream.Close();
				}
				else
				{
					content = null;
				}
			}
			else if (rule is UploadInstruction & isResponse && !verifyingAsyncReceipt)
			{
				// For a synchronous MDN, a transport upload takes the reply bytes and any other
				// upload takes the disposition notification text.
				if (((UploadInstruction) rule).Format == RequirementFormatConstants.TransportFormat)
				{
					content = SentDataBuffer.ToArray();
				}
				else
				{
					content = StringHelper.EncodeBytes(ReceivedMdn.GetDispositionNotification());
				}
			}
			else if (rule is UploadInstruction & isResponse && verifyingAsyncReceipt)
			{
				// For an asynchronous MDN, a transport upload takes the MDN headers plus the body,
				// and any other upload takes the body alone.
				ByteBuffer2 buffer = new ByteBuffer2();
				if (((UploadInstruction) rule).Format == RequirementFormatConstants.TransportFormat)
				{
					buffer.Append(StringHelper.EncodeBytes(ReceivedMdn.GetContent() + "\r\n"));
				}
				buffer.Append(ReceivedMdn.GetData());
				content = buffer.ToArray();
			}
			else
			{
				// Status files, as opposed to uploads, contain just the error text, which is empty
				// on success.
				content = StringHelper.EncodeBytes(errorText);
			}
			if (content != null)
			{
				FileStream output = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
				output.Write(content, 0, content.Length);
				output.Close();
			}
		}
	}
}
