/*
 * Builds an EDI transmission as a multipart/form-data POST, sends it or writes it to a file, and
 * then checks the receipt that comes back. Send first runs PrepareRequest, which checks the
 * inputs, loads the document and calls BuildPOSTData; BuildPOSTData in turn uses AddOpenPGPParams
 * to sign or encrypt the payload through the single pgp instance. After Post, the response headers
 * and body are stored in receiptContentType and payloadBytes, and ParseReceipt verifies them and
 * pulls out request-status and trans-id. HTTP callbacks pass to the owner's writers when the owner
 * implements them, and they are logged according to the substring options in logOptions.
 * ApplyConfigProperty maps named options onto fields, the base class or pgp.
 */
using System;
using System.IO;
using System.Globalization;

namespace Ixvazo
{
    /// <summary>
    /// Sends EDI data as a multipart/form-data POST with OpenPGP signing or encryption, then checks
    /// the signed receipt and reads its request-status and trans-id.
    /// </summary>
    internal sealed class GisbSender : HttpRequestClient, IAccessChecker, IRecordWriter2
    {
        /// <summary>
        /// Used as the receipt-security-selection form field only when a receipt is requested and
        /// the version is not 1.4.
        /// </summary>
        public const string SignatureProtocolDefault =
            "signed-receipt-protocol=optional, pgp-signature; " +
            "signed-receipt-micalg=optional, sha1, md5";

        /// <summary>
        /// Default value of receipt-report-type; that form field is only sent when
        /// receiptDispositionTo is set and the version is not 1.4.
        /// </summary>
        public const string AckReceiptDefault = "gisb-acknowledgement-receipt";

        /// <summary>
        /// ediVersion starts from this value and Reset restores it; every version other than "1.4"
        /// gets the version and receipt form fields and non-1.4 pgp calls.
        /// </summary>
        private const string DefaultVersion = "1.6";

        /// <summary>
        /// Read by AddOpenPGPParams to choose signing, and logged as on/off by
        /// WriteTransmissionHeader; IsLegacyPlatformSecurity and SetUseCustomAwtEventQueue also
        /// reach it.
        /// </summary>
        public bool SignatureEnabled;
        /// <summary>
        /// Read by AddOpenPGPParams to choose encryption; AttachCurrentThread and
        /// SetSynchronizeEvents also reach it.
        /// </summary>
        public bool EncryptionEnabled;
        /// <summary>
        /// Every log write names an extension: .log, .err, .req, .dat or .receipt, and HasLogOption
        /// decides which of them get written.
        /// </summary>
        protected internal LogWriter logger;

        /// <summary>
        /// Used in three places that must agree: pgp, the MIME document in BuildPOSTData, and the
        /// Content-Type request header.
        /// </summary>
        private bool dontQuoteBoundary;
        /// <summary>
        /// Stored here for reading back and passed on to pgp.SetWrapLines.
        /// </summary>
        private bool allowBlankLineBeforeHeaders;
        private bool dontFoldHeaders;
        /// <summary>
        /// When true, ForwardCount logs the parsed response in one piece and OnDataReceived skips
        /// its raw logging.
        /// </summary>
        private bool extractResponse;
        /// <summary>
        /// One instance serves both the outgoing payload and receipt verification; each use starts
        /// with SetContent and ParseLong before the pgp operation runs.
        /// </summary>
        private PgpMessage pgp;
        /// <summary>
        /// When true, ParseReceipt looks inside the payload for a Content-Type header block before
        /// it checks the signature.
        /// </summary>
        private bool contentTypeInReceiptPayload;
        /// <summary>
        /// Makes AddOpenPGPParams sign and encrypt in a single EncryptContent call for versions
        /// other than 1.4.
        /// </summary>
        private bool combineSignAndEncrypt;
        /// <summary>
        /// Null unless the owner implements IDirectoryWriter; every forwarding method checks for
        /// null first.
        /// </summary>
        private IDirectoryWriter directoryWriter;
        /// <summary>
        /// Null unless the owner implements IRecordWriter2; the Raise methods check it before
        /// forwarding.
        /// </summary>
        private IRecordWriter2 recordWriter;
        /// <summary>
        /// When not null, it receives the sent header bytes in ForwardLimit and each written chunk
        /// in OnBytesWritten.
        /// </summary>
        private ByteBuffer2 requestCapture;
        /// <summary>
        /// When not null, it receives each received chunk and, at end of data, the raw socket
        /// bytes.
        /// </summary>
        private ByteBuffer2 responseCapture;
        /// <summary>
        /// Paired by index with partValues; BuildPOSTData replaces both lists on each call and
        /// empties them between its two passes.
        /// </summary>
        private ObjectList partNames;
        private ObjectList partValues;
        /// <summary>
        /// The multipart body built by BuildPOSTData; Send and PostToFile both read it after
        /// PrepareRequest has run.
        /// </summary>
        protected internal byte[] postedData;

        /// <summary>
        /// Holds the payload bytes, content type, file name and an optional input source;
        /// PrepareRequest loads the bytes from the source or file when the content is empty.
        /// </summary>
        public EdiFileWriter ediDocument = new EdiFileWriter();
        /// <summary>
        /// Required: PrepareRequest throws error 651 while it is empty, and it is posted as the
        /// "from" field.
        /// </summary>
        public string dataFrom = "";
        /// <summary>
        /// Required like dataFrom and posted as the "to" field.
        /// </summary>
        public string dataTo = "";
        public string ediVersion = DefaultVersion;
        /// <summary>
        /// A non-empty value requests a receipt: it adds the receipt form fields, and ParseReceipt
        /// then insists on a signed receipt when a security selection is set.
        /// </summary>
        public string receiptDispositionTo = "";
        /// <summary>
        /// Stays in step with AckReceiptDefault; Reset restores the same value.
        /// </summary>
        public string receiptReportType = "gisb-acknowledgement-receipt";
        /// <summary>
        /// Has the same text as SignatureProtocolDefault; when empty, no receipt-security-selection
        /// part is sent and ParseReceipt accepts an unsigned receipt.
        /// </summary>
        public string receiptSecuritySelection = "signed-receipt-protocol=optional, pgp-signature; " +
            "signed-receipt-micalg=optional, sha1, md5";
        /// <summary>
        /// Only read and written through GetPostDataAfterNegotiate and PassThrough in this class.
        /// </summary>
        public string originalHeaders = "";
        /// <summary>
        /// Set to "application/pgp-signature" by ParseReceipt once a multipart/signed receipt has
        /// passed verification.
        /// </summary>
        public string receiptSignatureType = "";
        /// <summary>
        /// After Send it holds the raw response body; after ParseReceipt it holds the content
        /// headers followed by the body.
        /// </summary>
        public byte[] payloadBytes = SecurityProvider.EmptyBytes;
        /// <summary>
        /// Filled from the trans-id parameter of the receipt by ParseReceipt.
        /// </summary>
        public string transactionId = "";
        public string requestStatus = "";
        /// <summary>
        /// A free-text list searched by substring; the default turns on the .log and .err output
        /// only.
        /// </summary>
        private string logOptions = "status,errors";
        /// <summary>
        /// Send sets it from the response headers and LoadReceiptFile sets it from the file's
        /// header block; ParseReceipt may rewrite its Content-Type.
        /// </summary>
        public string receiptContentType = "";

        /// <summary>
        /// Holds EdiPartyInfo items; BuildPOSTData posts each one as a form field, with the
        /// identifier as the name and the qualifier as the value.
        /// </summary>
        private ObjectList extraHeaders = new ObjectList();
        /// <summary>
        /// Paired by index with customHeaderValues; CheckCustomHeaders searches this list by name.
        /// </summary>
        private ObjectList customHeaderNames = new ObjectList();
        private ObjectList customHeaderValues = new ObjectList();

        public string v3SignatureMode = "";
        /// <summary>
        /// Send and PostToFile add one "[GISBSender] ERROR:" line to it for each failure they
        /// catch.
        /// </summary>
        protected internal string errorLog = "";
        /// <summary>
        /// When non-empty, it overrides the Content-Type that AddOpenPGPParams gives the payload.
        /// </summary>
        private string contentType = "";
        /// <summary>
        /// When false, PostToFile writes only the body to the file and stores the request headers
        /// in messageHeaders.
        /// </summary>
        private bool includeHeaders = true;
        /// <summary>
        /// Filled only by PostToFile when includeHeaders is false, and read through the
        /// MessageHeaders option.
        /// </summary>
        private string messageHeaders = "";

        public GisbSender(object owner, object context)
            : base(owner, context)
        {
            // Each interface is checked on its own, so the owner may act as either writer, both,
            // or neither.
            if (owner is IDirectoryWriter)
                directoryWriter = (IDirectoryWriter)owner;
            if (owner is IRecordWriter2)
                recordWriter = (IRecordWriter2)owner;
            pgp = new PgpMessage(this, context);
            // Requests are sent as HTTP/1.1.
            SetHttpVersion(Version11String);
            this.SetUserAgent("IPWorks EDI GISBSender Component - www.vendor.example");

            logger = new LogWriter(this);
            // Default log file name pattern; the LogFilename option or SetLogFilename replaces it.
            logger.SetFileNamePattern("%Timestamp%-sent");
        }

        public override void Reset()
        {
            // The base session is cleaned before any fields are reset.
            CleanSession();
            ediDocument = new EdiFileWriter();
            // After Reset the new document is marked X12, so AddOpenPGPParams picks
            // application/edi-x12 unless ContentType is set.
            ediDocument.SetContentType("X12");
            dataFrom = "";
            dataTo = "";
            ediVersion = DefaultVersion;
            receiptDispositionTo = "";
            receiptSecuritySelection = "signed-receipt-protocol=optional, pgp-signature; " +
                "signed-receipt-micalg=optional, sha1, md5";
            receiptReportType = "gisb-acknowledgement-receipt";
            originalHeaders = "";
            payloadBytes = new byte[0];
            receiptSignatureType = "";
            receiptContentType = "";
            SignatureEnabled = false;
            EncryptionEnabled = false;
            transactionId = "";
            v3SignatureMode = "";
            logOptions = "status,errors";

            // Clear empties the list objects in place, so a list that was handed in through
            // SetExtraHeaders is emptied as well.
            extraHeaders.Clear();
            customHeaderNames.Clear();
            customHeaderValues.Clear();
        }

        /// <summary>
        /// Each branch returns the current value when the property has no value, and otherwise
        /// applies it and returns an empty string; unknown names fall through to the base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(ConfigProperty property)
        {
            // Names are tested in order, and the first match handles the property.
            if (property.IsNamed("DontQuoteBoundary"))
            {
                if (property.IsValueless()) return dontQuoteBoundary.ToString();
                dontQuoteBoundary = property.GetBooleanValue();
                // Kept in the field as well, because BuildPOSTData reads it for the MIME document
                // and the request header.
                pgp.SetUnquotedBoundary(dontQuoteBoundary);
            }
            else if (property.IsNamed("AllowBlankLineBeforeHeaders"))
            {
                if (property.IsValueless()) return allowBlankLineBeforeHeaders.ToString();
                allowBlankLineBeforeHeaders = property.GetBooleanValue();
                pgp.SetWrapLines(allowBlankLineBeforeHeaders);
            }
            else if (property.IsNamed("DontFoldHeaders"))
            {
                if (property.IsValueless()) return dontFoldHeaders.ToString();
                dontFoldHeaders = property.GetBooleanValue();
            }
            else if (property.IsNamed("ExtractResponse"))
            {
                if (property.IsValueless()) return extractResponse.ToString();
                extractResponse = property.GetBooleanValue();
            }
            else if (property.IsNamed("ContentType"))
            {
                if (property.IsValueless()) return contentType;
                // The raw value is stored as given, with no format check.
                contentType = property.GetRawValue();
            }
            else if (property.IsNamed("EncryptHeaders"))
            {
                // The getter and setter of several names here call differently named pgp members;
                // keep each pair as it stands when adding options.
                if (property.IsValueless()) return pgp.IsWindowsPlatform().ToString();
                pgp.SetPreserveHeader(property.GetBooleanValue());
            }
            else if (property.IsNamed("AuthScheme"))
            {
                // The scheme is read and written as an integer code of the base class.
                if (property.IsValueless()) return GetAuthScheme().ToString();
                SetAuthScheme(property.GetIntValue());
            }
            else if (property.IsNamed("Password"))
            {
                if (property.IsValueless()) return GetPassword();
                this.SetPassword(property.GetRawValue());
            }
            else if (property.IsNamed("User"))
            {
                if (property.IsValueless()) return GetUserName();
                this.SetUserName(property.GetRawValue());
            }
            else if (property.IsNamed("LogFilename"))
            {
                if (property.IsValueless()) return GetLogFilename();
                SetLogFilename(property.GetRawValue());
            }
            else if (property.IsNamed("ContentTypeInReceiptPayload"))
            {
                if (property.IsValueless()) return contentTypeInReceiptPayload.ToString();
                contentTypeInReceiptPayload = property.GetBooleanValue();
            }
            else if (property.IsNamed("SignHeaders"))
            {
                if (property.IsValueless()) return pgp.IsLegacyPlatformSecurity().ToString();
                pgp.SetHeaderIncluded(property.GetBooleanValue());
            }
            else if (property.IsNamed("VerifyHeaders"))
            {
                if (property.IsValueless()) return pgp.IsReady().ToString();
                pgp.SetVerifyWithHeader(property.GetBooleanValue());
            }
            else if (property.IsNamed("PGPProvider"))
            {
                // GetRecordFile and ParseLong in this class pass on to pgp.GetStatusMessage and
                // pgp.SetUnsupportedValue.
                if (property.IsValueless()) return GetRecordFile();
                this.ParseLong(property.GetRawValue());
            }
            else if (property.IsNamed("PGPProviderType"))
            {
                if (property.IsValueless()) return pgp.GetCharsetModeValue().ToString();
                // The value is an integer handed to pgp.SetEngineMode.
                pgp.SetEngineMode(property.GetIntValue());
            }
            else if (property.IsNamed("PGPCombineSignAndEncrypt"))
            {
                if (property.IsValueless()) return combineSignAndEncrypt.ToString();
                combineSignAndEncrypt = property.GetBooleanValue();
            }
            else if (property.IsNamed("ValidatePGPParams"))
            {
                if (property.IsValueless()) return pgp.IsStrictParameters().ToString();
                pgp.SetStrictParameters(property.GetBooleanValue());
            }
            else if (property.IsNamed("LogLevel"))
            {
                // GetLogLevel3 and SetLogLevel3 pass on to pgp.GetConfiguration and
                // pgp.SetOutputFormat.
                if (property.IsValueless()) return GetLogLevel3().ToString();
                this.SetLogLevel3(property.GetIntValue());
            }
            else if (property.IsNamed("AllowOldPacketType"))
            {
                if (property.IsValueless()) return pgp.IsEncryptEnabled().ToString();
                pgp.SetEncryptEnabled(property.GetBooleanValue());
            }
            else if (property.IsNamed("ForceV3Signature"))
            {
                if (property.IsValueless()) return pgp.IsAutoTrust().ToString();
                pgp.SetAutoTrust(property.GetBooleanValue());
            }
            else if (property.IsNamed("PostToFile"))
            {
                // An action only: reading it returns "", and setting it builds the request and
                // writes it to the named file, throwing on failure.
                if (property.IsValueless()) return "";
                PostToFile(property.GetRawValue());
            }
            else if (property.IsNamed("LogOptions"))
            {
                // Values are stored lowercased, because HasLogOption matches with an ordinal,
                // case-sensitive search.
                if (property.IsValueless()) return GetSyncLock();
                // The getter goes through GetSyncLock and the setter through SetEncoding, which
                // both use logOptions.
                SetEncoding(property.GetRawValue().ToLower(CultureInfo.InvariantCulture));
            }
            else if (property.IsNamed("IncludeHeaders"))
            {
                // The literals have the same casing as bool.ToString in the other branches.
                if (property.IsValueless()) return includeHeaders ? "True" : "False";
                includeHeaders = property.GetBooleanValue();
            }
            else if (property.IsNamed("MessageHeaders") && property.IsValueless())
            {
                return messageHeaders;
            }
            else if (property.IsNamed("ProcessReceiptFile"))
            {
                // Loads headers and body from the file, then runs the same receipt checks Send
                // runs, so a bad status or signature throws here too.
                if (property.IsValueless()) return "";
                this.LoadReceiptFile(property.GetRawValue());
                ParseReceipt();
            }
            else if (property.IsNamed("IncludeMIMEHeadersForPayload"))
            {
                if (property.IsValueless()) return pgp.IsUseContentHeader().ToString();
                pgp.SetUseContentHeader(property.GetBooleanValue());
            }
            else
            {
                // Options not handled here are answered by the base class, and its result is
                // returned unchanged.
                return base.ApplyConfigProperty(property);
            }
            // Every set that is handled here ends by returning an empty string.
            return "";
        }

        /// <summary>
        /// Returns logOptions as stored, so it is lowercased only when it was set through the
        /// LogOptions option.
        /// </summary>
        public string GetSyncLock()
        {
            return logOptions;
        }

        /// <summary>
        /// Stores the value without lowercasing; a mixed-case value set here will not match the
        /// lowercase keys in HasLogOption.
        /// </summary>
        public void SetEncoding(string value)
        {
            logOptions = value;
        }

        // Determines whether to log the specified level.
        protected internal bool HasLogOption(string level)
        {
            // A plain substring test, so "all" anywhere in the option list turns on every level,
            // and a level also matches inside a longer word.
            return logOptions.IndexOf(LogAll, StringComparison.Ordinal) != -1 || logOptions.IndexOf(level, StringComparison.Ordinal) != -1;
        }

        /// <summary>
        /// Getter and setter for dataFrom; WriteTransmissionHeader logs it through this getter as
        /// the originator.
        /// </summary>
        public string GetLocalPath()
        {
            return dataFrom;
        }

        public void SetTerminalModes(string value)
        {
            dataFrom = value;
        }

        /// <summary>
        /// Returns dataTo; WriteTransmissionHeader logs it as the recipient.
        /// </summary>
        public string StartTimeoutClock()
        {
            return dataTo;
        }

        public void SetDataTo(string value)
        {
            dataTo = value;
        }

        public string GetRecordFile()
        {
            return pgp.GetStatusMessage();
        }

        public void ParseLong(string value)
        {
            pgp.SetUnsupportedValue(value);
        }

        /// <summary>
        /// Passes the text straight to pgp.ParseInt.
        /// </summary>
        public void ParseInt(string value)
        {
            pgp.ParseInt(value);
        }

        /// <summary>
        /// Returns ediVersion.
        /// </summary>
        public string IsReady()
        {
            return ediVersion;
        }

        public void SetEdiVersion(string value)
        {
            ediVersion = value;
        }

        /// <summary>
        /// Returns the document object itself.
        /// </summary>
        public EdiFileWriter GetCharsetModeValue()
        {
            return ediDocument;
        }

        public void SetEdiDocument(EdiFileWriter value)
        {
            ediDocument = value;
        }

        /// <summary>
        /// Copies length bytes starting at offset into a new array and gives that array to the
        /// document, so the caller's buffer is not kept; for example, offset 2 and length 3 of a
        /// 10-byte buffer give a 3-byte document.
        /// </summary>
        public void AppendEdiData(byte[] buffer, int offset, int length)
        {
            byte[] chunk = new byte[length];
            SystemUtils.CopyElements(buffer, offset, chunk, 0, length);
            ediDocument.SetContent(chunk);
        }

        public bool AttachCurrentThread()
        {
            return EncryptionEnabled;
        }

        public void SetSynchronizeEvents(bool value)
        {
            EncryptionEnabled = value;
        }

        public bool IsLegacyPlatformSecurity()
        {
            return SignatureEnabled;
        }

        public void SetUseCustomAwtEventQueue(bool value)
        {
            SignatureEnabled = value;
        }

        /// <summary>
        /// Path of the current log, taken from the logger.
        /// </summary>
        public string GetAbsoluteTimeout()
        {
            return logger.GetPath();
        }

        /// <summary>
        /// A non-empty directory pattern makes PrepareRequest create a new log file; an empty one
        /// resets the logger instead.
        /// </summary>
        public string UpdateDelayClock()
        {
            return logger.GetDirectoryPattern();
        }

        public void SetRangeSpec(string value)
        {
            logger.SetDirectoryPattern(value);
        }

        public string GetPostDataAfterNegotiate()
        {
            return originalHeaders;
        }

        public void PassThrough(string value)
        {
            originalHeaders = value;
        }

        public string GetResponseState()
        {
            return receiptSecuritySelection;
        }

        public void SetReceiptSecuritySelection(string value)
        {
            receiptSecuritySelection = value;
        }

        public string GetReceiptDispositionTo()
        {
            return receiptDispositionTo;
        }

        public void SetReceiptDispositionTo(string value)
        {
            receiptDispositionTo = value;
        }

        public string GetReceiptReportType()
        {
            return receiptReportType;
        }

        public void SetReceiptReportType(string value)
        {
            receiptReportType = value;
        }

        public string GetTransactionId()
        {
            return transactionId;
        }

        public string GetReceiptSignatureType()
        {
            return receiptSignatureType;
        }

        /// <summary>
        /// Returns the field's array itself, so a change the caller makes to it shows up here too.
        /// </summary>
        public byte[] GetPayloadBytes()
        {
            return payloadBytes;
        }

        public string GetReceiptContentType()
        {
            return receiptContentType;
        }

        public string GetRequestStatus()
        {
            return requestStatus;
        }

        public string GetV3SignatureMode()
        {
            return v3SignatureMode;
        }

        public void SetV3SignatureMode(string value)
        {
            v3SignatureMode = value;
        }

        /// <summary>
        /// The list is shared by reference in both directions, with no copy made.
        /// </summary>
        public ObjectList GetExtraHeaders()
        {
            return extraHeaders;
        }

        public void SetExtraHeaders(ObjectList value)
        {
            extraHeaders = value;
        }

        public string GetLogFilename()
        {
            return logger.GetFileNamePattern();
        }

        public void SetLogFilename(string value)
        {
            logger.SetFileNamePattern(value);
        }

        public int GetLogLevel3()
        {
            return pgp.GetConfiguration();
        }

        public void SetLogLevel3(int value)
        {
            pgp.SetOutputFormat(value);
        }

        /// <summary>
        /// Getter and setter for the pgp key data.
        /// </summary>
        public byte[] GetPgpEncryptedData()
        {
            return pgp.GetKeyData();
        }

        public void SetPgpSignedData(byte[] value)
        {
            pgp.SetKeyData(value);
        }

        /// <summary>
        /// Getter and setter for the pgp signer key.
        /// </summary>
        public byte[] GetPgpOutput()
        {
            return pgp.GetSignerKey();
        }

        public void SetPgpOutput(byte[] value)
        {
            pgp.SetSignerKey(value);
        }

        /// <summary>
        /// Stores a named parameter on pgp.
        /// </summary>
        public void AddCookie(string name, string value)
        {
            pgp.SetPgpParameter(name, value);
        }

        /// <summary>
        /// Connection events go to the owner's directory writer and are dropped when there is none.
        /// </summary>
        public override void OnConnectionStateChanged(int code, string description)
        {
            if (directoryWriter != null)
                directoryWriter.WriteDirectoryCode(code, description);
        }

        public override void OnDisconnectionComplete(int code, string description)
        {
            if (directoryWriter != null)
                directoryWriter.WriteDirectoryText(code, description);
        }

        public override void WriteTokenCode(int code, string description)
        {
            if (directoryWriter != null)
                directoryWriter.WriteDirectoryLabel(code, description);
        }

        public override void ReportPair(string name, string value)
        {
            if (directoryWriter != null)
                directoryWriter.WriteDirectoryPair(name, value);
        }

        public override void ForwardMessage(string message)
        {
            // The cast requires the owner's directory writer to also implement IBaseWriter2.
            if (directoryWriter != null)
                ((IBaseWriter2)directoryWriter).ForwardMessage(message);
        }

        public override void ForwardBlob(byte[] data, string first, string second, string third, bool[] cancel)
        {
            if (directoryWriter != null)
                ((IBaseWriter2)directoryWriter).ForwardBlob(data, first, second, third, cancel);
        }

        /// <summary>
        /// Direction 0 is the outgoing side; the sent headers are written before the body bytes
        /// that OnBytesWritten logs.
        /// </summary>
        public override void ForwardLimit(int direction)
        {
            // The base class handles the event first; logging follows.
            base.ForwardLimit(direction);
            if (direction == 0)
            {
                // Any exception from logging or capture is caught and dropped, so the transfer
                // carries on.
                try
                {
                    if (HasLogOption(LogStatus))
                    {
                        logger.WriteText(".log", "---BEGIN REQUEST---\r\n");
                        logger.WriteBytes(".log", SentHeaderBytes);
                    }
                    if (requestCapture != null)
                        requestCapture.Append(SentHeaderBytes);
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// Runs only under status logging; direction 0 closes the request section of the log and
        /// opens the response section.
        /// </summary>
        public override void ForwardCount(int direction)
        {
            if (!HasLogOption(LogStatus))
                return;

            try
            {
                if (direction == 0)
                    logger.WriteText(".log", "\r\n---END REQUEST---\r\n---BEGIN RESPONSE---\r\n");
                else
                {
                    // With ExtractResponse on, the response is logged whole after parsing;
                    // otherwise OnDataReceived logs raw chunks as they arrive, so it is never
                    // logged twice.
                    if (extractResponse)
                    {
                        logger.WriteText(".log", GetStatusLine());
                        logger.WriteText(".log", "\r\n");
                        logger.WriteText(".log", this.GetResponseHeaders());
                        logger.WriteText(".log", "\r\n");
                        logger.WriteBytes(".log", this.GetResponseBytes());
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Chunk progress is forwarded to the owner with its transmission id, status code and byte
        /// count.
        /// </summary>
        public override void ForwardChunk(int transmissionId, long statusCode, int bytesTransferred, byte[] buffer)
        {
            if (directoryWriter != null)
                directoryWriter.WriteDirectoryBuffer(transmissionId, statusCode, bytesTransferred, buffer);
        }

        /// <summary>
        /// At end of data, the raw socket bytes are captured and logged after the last chunk; the
        /// base class runs last, after capture and logging.
        /// </summary>
        public override void OnDataReceived(byte[] pData, bool eof)
        {
            if (responseCapture != null)
            {
                responseCapture.Append(pData);
                if (eof)
                    responseCapture.Append(GetRawSocketData());
            }
            if (!extractResponse && HasLogOption(LogStatus))
            {
                try
                {
                    logger.WriteBytes(".log", pData);
                    if (eof)
                        logger.WriteBytes(".log", GetRawSocketData());
                }
                catch (Exception)
                { }
            }

            base.OnDataReceived(pData, eof);
        }

        /// <summary>
        /// Each body chunk that is written is captured and logged between the BEGIN and END REQUEST
        /// markers, and then passed to the base class.
        /// </summary>
        public override void OnBytesWritten(int statusCode, byte[] pData)
        {
            if (requestCapture != null)
                requestCapture.Append(pData);
            if (HasLogOption(LogStatus))
            {
                try
                {
                    logger.WriteBytes(".log", pData);
                }
                catch (Exception)
                { }
            }

            base.OnBytesWritten(statusCode, pData);
        }

        /// <summary>
        /// Named data blocks are forwarded to the owner's directory writer when there is one.
        /// </summary>
        public void OnData(string name, byte[] data)
        {
            if (directoryWriter != null)
                directoryWriter.WriteDirectoryBytes(name, data);
        }

        /// <summary>
        /// Unlike the other Raise methods, errors are also written to .log when status logging is
        /// on.
        /// </summary>
        public void RaiseError(string logMessage)
        {
            if (recordWriter != null)
                recordWriter.RaiseError(logMessage);
            if (HasLogOption(LogStatus))
                logger.WriteText(".log", logMessage + SecurityProvider.NewLineString);
        }

        /// <summary>
        /// The other Raise methods forward to the owner's record writer and otherwise do nothing.
        /// </summary>
        public void RaiseFiles(string name, string value, string[] files)
        {
            if (recordWriter != null)
                recordWriter.RaiseFiles(name, value, files);
        }

        public void RaiseEntry(string name, string value)
        {
            if (recordWriter != null)
                recordWriter.RaiseEntry(name, value);
        }

        public void RaiseItem(string first, string second, string third)
        {
            if (recordWriter != null)
                recordWriter.RaiseItem(first, second, third);
        }

        public void RaiseWarning(string message, int code)
        {
            if (recordWriter != null)
                recordWriter.RaiseWarning(message, code);
        }

        public void RaiseBytes(long bytesTransferred, int percentDone, int transferType, bool[] cancel)
        {
            if (recordWriter != null)
                recordWriter.RaiseBytes(bytesTransferred, percentDone, transferType, cancel);
        }

        /// <summary>
        /// Returns the index of the first custom header whose name matches, or -1 when none does.
        /// </summary>
        public int FindRequestHeader(string s)
        {
            // The compare ignores case, so "accept" finds a header stored as "Accept".
            for (int i = 0; i < customHeaderNames.GetCount(); i++)
                if (StringHelper.EqualsIgnoreCase(s, (string)customHeaderNames.Get(i)))
                    return i;
            return -1;
        }

        /// <summary>
        /// Copies only the custom headers that have dedicated HTTP setters; other custom names are
        /// not applied here.
        /// </summary>
        void CheckCustomHeaders()
        {
            int hInd;
            // The index is assigned inside the condition so it can be used to read the value from
            // the parallel list.
            if ((hInd = FindRequestHeader("Accept")) != -1)
                this.SetAccept((string)customHeaderValues.Get(hInd));
            if ((hInd = FindRequestHeader("From")) != -1)
                SetFrom((string)customHeaderValues.Get(hInd));
            if ((hInd = FindRequestHeader("Referer")) != -1)
                this.SetReferer((string)customHeaderValues.Get(hInd));
            if ((hInd = FindRequestHeader("Pragma")) != -1)
                this.SetPragma((string)customHeaderValues.Get(hInd));
        }

        /// <summary>
        /// Handles only the field name "TransactionId", in any case: it appends transactionId and
        /// returns true; any other name returns false and leaves pkt as it was.
        /// </summary>
        public bool WriteTransactionField(TextBuffer2 pkt, string HeaderField)
        {
            if (StringHelper.EqualsIgnoreCase(HeaderField, "TransactionId"))
                pkt.AppendText(transactionId);
            else
                return false;
            return true;
        }

        void WriteTransmissionHeader()
        {
            // The destination line is written only when a request URL is set.
            if (!GetRequestUrl().Equals(""))
                logger.WriteText(".log", "OUTGOING TRANSMISSION TO " + GetRequestUrl() + "\r\n");

            logger.WriteText(".log", "Originator: " + GetLocalPath() + "\r\n");
            logger.WriteText(".log", "Recipient: " + this.StartTimeoutClock() + "\r\n");
            logger.WriteText(".log", "Signature: " + (SignatureEnabled ? "on" : "off") + "\r\n");
            logger.WriteText(".log", "Encryption: " + (EncryptionEnabled ? "on" : "off") + "\r\n");

            if (!receiptDispositionTo.Equals(""))
                logger.WriteText(".log", "Receipt Requested to " + receiptDispositionTo);
        }

        /// <summary>
        /// Logs ediDocument's own content, the bytes loaded before any signing or encryption, not
        /// the posted part.
        /// </summary>
        void QuotedWriteEDIData()
        {
            logger.WriteText(".log", "\r\n---BEGIN EDI DATA---\r\n");

            byte[] printData = ediDocument.GetContent();

            // Data up to 1,000,000 bytes is logged whole; anything larger is cut to the first
            // 10,000 bytes, so a 2,000,000-byte file logs 10,000 bytes and a note with both sizes.
            if (printData.Length <= 1000000)
            {
                logger.WriteBytes(".log", printData);
            }
            else
            {
                byte[] dataSubSet = new byte[10000];
                SystemUtils.CopyElements(printData, 0, dataSubSet, 0, dataSubSet.Length);
                logger.WriteBytes(".log", dataSubSet);
                logger.WriteText(".log", "\r\n\r\nEDI data truncated at " +
                    dataSubSet.Length.ToString() + " bytes. Full length was " +
                    printData.Length.ToString() + " bytes.");
            }
            logger.WriteText(".log", "\r\n---END EDI DATA---\r\n\r\n");
        }

        /// <summary>
        /// Called only after ParseReceipt has returned without throwing.
        /// </summary>
        void LogSuccess()
        { if (HasLogOption(LogStatus)) { logger.WriteText(".log", "\r\nTransmission was successful.\r\n"); } }

        /// <summary>
        /// Reads a stream- or file-backed document fully into memory in 4096-byte blocks, since
        /// later steps need the bytes in one array.
        /// </summary>
        public void ExpandEdiDocument()
        {
            try
            {
                ByteBuffer2 oData = new ByteBuffer2();

                byte[] hlByte = new byte[4096];
                int bytesRead = 0;

                // An input source is read first; only when there is none is the file named by
                // GetEncodingName opened.
                ByteStream2 lobjStrmRd = ediDocument.GetInputSource();
                if (lobjStrmRd == null)
                    lobjStrmRd = new FileInputStream(ediDocument.GetEncodingName());

                // Reading stops at the first call that returns zero or less.
                while ((bytesRead = lobjStrmRd.qk(hlByte)) > 0)
                    oData.Append(hlByte, 0, bytesRead);

                ediDocument.SetContent(oData.ToByteArray());
                // The stream is closed when it was opened here from the file name.
                if (ediDocument.GetInputSource() == null || closeStreamAfterTransfer)
                    lobjStrmRd.ou();
            }
            catch (IOException e) { throw new PgpException(751, PgpException.GetMessage(e)); }
        }

        /// <summary>
        /// Adds the name and value at the same index of the two parallel lists.
        /// </summary>
        void AddFormField(string key, string value)
        {
            partNames.Add(key);
            partValues.Add(value);
        }

        /// <summary>
        /// Content type precedence: the ContentType option, then application/edi-x12 for X12 input,
        /// else application/octet-stream.
        /// </summary>
        void AddOpenPGPParams()
        {
            string format = "application/octet-stream";
            if (contentType.Length > 0)
                format = contentType;
            else if (ediDocument.GetContentType().Equals("X12"))
                format = "application/edi-x12";

            // The payload and its Content-Type header line are given to pgp before any signing or
            // encryption.
            pgp.SetContent(ediDocument.GetContent());
            pgp.ParseLong("Content-Type: " + format + "\r\n");

            if (SignatureEnabled && EncryptionEnabled)
            {
                // Version 1.4 always signs and encrypts in one pass; other versions do so only
                // with PGPCombineSignAndEncrypt set, and otherwise sign first and then encrypt the
                // signed result.
                if (combineSignAndEncrypt || ediVersion.Equals("1.4"))
                {
                    // The first argument is false only for version 1.4.
                    pgp.EncryptContent(!ediVersion.Equals("1.4"), true);
                    return;
                }
            }
            // With only one flag set, only that step runs; with neither set, no pgp operation
            // runs.
            if (SignatureEnabled)
                pgp.SignContent(!ediVersion.Equals("1.4"));
            if (EncryptionEnabled)
                pgp.EncryptContent(!ediVersion.Equals("1.4"), false);
        }

        /// <summary>
        /// Part order matters: the form fields, then input-data, then receipt-security-selection
        /// and the extra headers, each added as its own part.
        /// </summary>
        void BuildPOSTData()
        {
            // Part headers are built here by hand as Content-Disposition lines, and each value is
            // stored as bytes.
            MimeDocument mpm = new MimeDocument(null, new object());

            mpm.SetEmitLeadingNewline(false);
            mpm.SetDontQuoteBoundary(dontQuoteBoundary);
            mpm.SetDontFoldHeaders(dontFoldHeaders);

            // New lists on every call, so a repeated build never carries fields over from the last
            // one.
            partNames = new ObjectList();
            partValues = new ObjectList();

            // For example, version 1.6 with a receipt address gives six parts before input-data:
            // from, to, version, receipt-disposition-to, receipt-report-type and input-format;
            // version 1.4 gives only from, to and input-format.
            AddFormField("from", dataFrom);
            AddFormField("to", dataTo);
            // Version 1.4 sends neither a version field nor the receipt fields.
            if (!ediVersion.Equals("1.4"))
                AddFormField("version", ediVersion);
            if (!ediVersion.Equals("1.4") && !receiptDispositionTo.Equals(""))
            {
                AddFormField("receipt-disposition-to", receiptDispositionTo);
                AddFormField("receipt-report-type", receiptReportType);
            }
            AddFormField("input-format", ediDocument.GetContentType());

            // The count is taken after all the leading fields have been added.
            int lhIdx = partNames.GetCount();

            for (int i = 0; i < lhIdx; i++)
            {
                string name = "Content-Disposition: form-data; name=\"" + (string)partNames.Get(i) + "\"\r\n";
                byte[] lkB = StringHelper.GetBytes((string)partValues.Get(i));
                MimePart2 pb = new MimePart2(name, 0, lkB);
                mpm.GetParts().AddItem(pb);
            }

            // The lists are emptied so that the second loop emits only the fields added after
            // input-data.
            partNames.Clear();
            partValues.Clear();

            // Must run before the input-data part is built, because that part's headers and body
            // come from pgp's state afterwards.
            AddOpenPGPParams();

            string ccl = ediDocument.GetFileName();
            // A document with no file name is posted as edi.dat.
            string cc2 = (ccl.Length > 0) ? ccl : "edi.dat";

            // The text from pgp.IsPlatformSecurityEnabled() follows the disposition line as
            // further headers of the part, and its body is pgp's content.
            string name2 = "Content-Disposition: form-data; name=\"input-data\"; filename=\"" + cc2 + "\"\r\n" + pgp.IsPlatformSecurityEnabled();
            byte[] value2 = pgp.GetContent();
            MimePart2 pb2 = new MimePart2(name2, 0, value2);
            mpm.GetParts().AddItem(pb2);

            // Uses the same conditions as the receipt fields above, and also needs a non-empty
            // selection.
            if (!ediVersion.Equals("1.4") && !receiptDispositionTo.Equals("") && receiptSecuritySelection.Length > 0)
                AddFormField("receipt-security-selection", receiptSecuritySelection);

            // Extra headers are posted in list order, after receipt-security-selection.
            for (int i = 0; i < extraHeaders.GetCount(); i++)
            {
                EdiPartyInfo pUd = (EdiPartyInfo)extraHeaders.Get(i);
                AddFormField(pUd.GetIdentifier(), pUd.GetQualifier());
            }

            lhIdx = partNames.GetCount();

            for (int i = 0; i < lhIdx; i++)
            {
                string name = "Content-Disposition: form-data; name=\"" + (string)partNames.Get(i) + "\"\r\n";
                byte[] lkB = StringHelper.GetBytes((string)partValues.Get(i));
                MimePart2 pb = new MimePart2(name, 0, lkB);
                mpm.GetParts().AddItem(pb);
            }

            // Called before the body and the boundary are read from the document.
            mpm.GetActiveThread();
            postedData = mpm.GetBody();

            // Quoting of the boundary in the request header has to match the DontQuoteBoundary
            // option that was passed to the MIME document.
            if (dontQuoteBoundary)
                this.SetOtherHeaders("Content-Type: multipart/form-data; boundary=" +
                    mpm.GetBoundary());
            else
                this.SetOtherHeaders("Content-Type: multipart/form-data; boundary=\"" +
                    mpm.GetBoundary() + "\"");
        }

        /// <summary>
        /// Checks the inputs and builds postedData and the Content-Type header; Send and PostToFile
        /// both rely on this having run.
        /// </summary>
        public void PrepareRequest()
        {
            // The log is set up first, before any checks run.
            if (!this.UpdateDelayClock().Equals(""))
                logger.CreateLogFile();
            else
                logger.Reset();

            // Checked in order: dataFrom, dataTo, then the payload; each failure uses code 651.
            if (dataFrom.Equals(""))
                throw new PgpException(651, "You must set DataFrom before posting.");
            if (dataTo.Equals(""))
                throw new PgpException(651, "You must set DataTo before posting.");
            // Only a document with no bytes but with a stream or file name is loaded here; after
            // that, empty data is an error.
            if ((ediDocument.GetContent().Length == 0) && ((ediDocument.GetInputSource() != null) || !ediDocument.GetEncodingName().Equals("")))
                ExpandEdiDocument();
            if (ediDocument.GetContent().Length == 0)
                throw new PgpException(651, "You must set GISBData before posting.");

            // The .dat log holds the payload before pgp processing.
            if (HasLogOption(LogPayload) && (ediDocument.GetContent().Length != 0))
                logger.WriteBytes(".dat", ediDocument.GetContent());

            // Setup the control, set required Http post transmission variables
            SetPostData(null);
            // A limit of 0 is set before every request.
            this.SetTransferLimit(0L);

            // Custom headers are applied before the body is built.
            CheckCustomHeaders();

            if (HasLogOption(LogStatus))
            {
                WriteTransmissionHeader();
                logger.WriteText(".log", "\r\n---BEGIN PROCESS OPENPGP---\r\n");
            }

            BuildPOSTData();

            if (HasLogOption(LogStatus))
            {
                logger.WriteText(".log", "\r\n---END PROCESS OPENPGP---\r\n\r\n");
                QuotedWriteEDIData();
            }
        }

        /// <summary>
        /// Returns the text between "key=" and the next '*', matched without regard to case; it
        /// returns "" when either one is missing. For "request-status=ok*", key "request-status"
        /// gives "ok".
        /// </summary>
        string GetParameterValue(string s, string key)
        {
            // The search runs on a lowercased copy, but the value is cut from the original s, so
            // its case is kept.
            string sTemp = s.ToLower(CultureInfo.InvariantCulture);
            int pos = sTemp.IndexOf(key.ToLower(CultureInfo.InvariantCulture) + "=", StringComparison.Ordinal);
            if (pos == -1)
                return "";
            // The '*' search starts from the key position, so a '*' earlier in the text is
            // ignored.
            int pos2 = sTemp.IndexOf("*", pos, StringComparison.Ordinal);
            if (pos2 == -1)
                return "";
            // Traced for "request-status=ok*": pos 0, key length 14, start 0+1+14=15, pos2 17, and
            // positions 15 to 16 give "ok".
            return StringHelper.Substring(s, pos + 1 + key.ToLower(CultureInfo.InvariantCulture).Length, pos2);
        }

        /// <summary>
        /// Throws on a non-PGP signature, a failed check, a requested signed receipt that was not
        /// signed, or any request-status other than ok.
        /// </summary>
        public void ParseReceipt()
        {
            // Skips header blocks in the payload, each ended by CRLFCRLF, until one starts with
            // Content-Type; that value goes into receiptContentType and the rest becomes the
            // payload.
            if (contentTypeInReceiptPayload)
            {
                // The loop condition is pos > 0, so a block that begins with CRLFCRLF at position
                // 0 stops the search.
                ByteBuffer2 variant = new ByteBuffer2(payloadBytes);
                int pos = variant.IndexOf(SecurityProvider.DoubleCrLfBytes);
                while (pos > 0)
                {
                    string headerLine = variant.GetText(0, pos);
                    // Only the name of the block's first header is checked.
                    string headerName = HeaderBlock.ExtractName(headerLine);
                    headerName = headerName.ToLower(CultureInfo.InvariantCulture);

                    if (headerName.Equals("content-type"))
                    {
                        string c = HeaderBlock.Unfold(HeaderBlock.ExtractValue(headerLine));

                        ObjectList headersList = new ObjectList();
                        // The Content-Type in receiptContentType is replaced, or added when
                        // missing, and the headers are written back out.
                        HeaderBlock.ParseInto(headersList, receiptContentType);
                        TextAccumulator cs = HeaderBlock.FindHeader(headersList, "content-type");
                        if (cs != null)
                            cs.SetContent(c);
                        else
                            headersList.Add(new TextAccumulator(headerName, c));
                        receiptContentType = HeaderBlock.Serialize(headersList);

                        payloadBytes = variant.SliceFrom(pos + SecurityProvider.DoubleCrLfBytes.Length);
                        break;
                    }

                    // A block that is not a Content-Type block is dropped and the search goes on
                    // in the remaining bytes; if no such block is found, payloadBytes is left as
                    // it was.
                    variant = new ByteBuffer2(variant.SliceFrom(pos + SecurityProvider.DoubleCrLfBytes.Length));
                    pos = variant.IndexOf(SecurityProvider.DoubleCrLfBytes);
                }
            }

            string CE = receiptContentType;
            string CEant = receiptContentType.ToLower(CultureInfo.InvariantCulture);
            // The test uses a lowercased copy, so "Multipart/Signed" also matches.
            if (CEant.IndexOf("multipart/signed", StringComparison.Ordinal) != -1)
            {
                if (CEant.IndexOf("pgp-signature", StringComparison.Ordinal) == -1)
                {
                    string ect = "The receipt was signed with a protocol other than PGP.";
                    throw new PgpException(733, ect);
                }

                receiptSignatureType = "application/pgp-signature";
                // pgp gets the receipt body and the receipt headers before verification.
                pgp.SetContent(payloadBytes);
                pgp.ParseLong(receiptContentType);

                try
                {
                    if (HasLogOption(LogStatus))
                        logger.WriteText(".log", "\r\n---BEGIN PROCESS OPENPGP---\r\n");

                    if (!pgp.VerifyContent())
                        throw new PgpException(732, "The signature could not be validated.");
                }
                finally
                {
                    // The end marker is written even when verification throws.
                    if (HasLogOption(LogStatus))
                        logger.WriteText(".log", "\r\n---END PROCESS OPENPGP---\r\n");
                }

                // After verification, both the payload and the header text CE come from pgp.
                payloadBytes = pgp.GetContent();
                CE = pgp.IsPlatformSecurityEnabled();
            }
            else if (!receiptDispositionTo.Equals("") && (!receiptSecuritySelection.Equals("")))
            {
                throw new PgpException(0, "A signed receipt was requested, but not provided.");
            }

            // Status fields are read from the body before the content headers are put back in
            // front of it.
            string payField = StringHelper.GetString(payloadBytes);

            // After this the payload holds the headers followed by the body, and that is what
            // GetPayloadBytes returns.
            byte[] hlend = new ByteBuffer2().Append(StringHelper.GetBytes(CE)).Append(payloadBytes).ToByteArray();
            payloadBytes = hlend;

            // For the body "request-status=ok*trans-id=123*", requestStatus is "ok" and
            // transactionId is "123": the value starts at 18+1+8=27 and the '*' is at 30.
            requestStatus = GetParameterValue(payField, "request-status");
            transactionId = GetParameterValue(payField, "trans-id");

            // Case is ignored, so "OK" passes; a missing field gives "" and throws 662.
            if (!requestStatus.ToLower(CultureInfo.InvariantCulture).Equals("ok"))
            {
                throw new PgpException(662, "Bad request status reported by server: " + requestStatus);
            }
        }

        public void Send()
        {
            // Runs outside the try, so errors from PrepareRequest such as 651 are not added to
            // errorLog or the logs.
            PrepareRequest();
            try
            {
                SetPostData(postedData);
                // Log this request
                if (HasLogOption(LogRequest))
                {
                    // The .req log holds the request headers and then the multipart body.
                    logger.WriteBytes(".req", GetRequestBytes("POST"));
                    logger.WriteBytes(".req", postedData);
                }

                try
                {
                    // The finally block stores the response headers and body even when Post
                    // throws.
                    Post(GetRequestUrl());
                }
                finally
                {
                    // Log this response
                    receiptContentType = this.GetResponseHeaders();
                    payloadBytes = this.GetResponseBytes();
                    // The receipt is logged only when a header or body came back.
                    if ((!StringHelper.IsEmpty(receiptContentType)) || (payloadBytes != null && payloadBytes.Length != 0))
                    {
                        if (HasLogOption(LogReceipt))
                        {
                            logger.WriteText(".receipt", GetStatusLine());
                            logger.WriteText(".receipt", "\r\n\r\n");
                            logger.WriteText(".receipt", receiptContentType);
                            logger.WriteText(".receipt", "\r\n");
                            logger.WriteBytes(".receipt", payloadBytes);
                        }
                    }
                }

                if (HasLogOption(LogStatus))
                    logger.WriteText(".log", "\r\n---END RESPONSE---\r\n");

                // A receipt with a bad status or signature throws here, and the catch below logs
                // it.
                ParseReceipt();
                LogSuccess();
            }
            catch (PgpException e)
            {
                // Only PgpException is caught; other exception types pass up without being logged.
                errorLog = errorLog + "[GISBSender] ERROR: " + e.GetErrorMessage() + "\r\n";

                if (HasLogOption(LogStatus))
                    logger.WriteText(".log", "\r\n\r\nFAILURE: " + e.GetErrorMessage() + "\r\n");
                if (HasLogOption(LogErrors))
                    logger.WriteText(".err", "FAILURE: " + e.GetErrorMessage() + "\r\n");
                // Rethrown once the failure has been appended to errorLog and written to the logs.
                throw e;
            }
        }

        /// <summary>
        /// Writes the request to a file instead of sending it; when IncludeHeaders is false, the
        /// headers go to MessageHeaders in place of the file.
        /// </summary>
        void PostToFile(string localFile)
        {
            // Runs outside the try, so its validation errors keep their own codes.
            PrepareRequest();

            FileOutputStream hlHttp = null;
            try
            {
                hlHttp = new FileOutputStream(new FilePath(localFile));

                // With headers included, the file holds the request headers and then the body.
                if (includeHeaders)
                    hlHttp.kG(GetRequestBytes("POST"));
                else
                    messageHeaders = GetRequestText("POST");

                hlHttp.bJ(postedData, 0, postedData.Length);
            }
            catch (Exception e)
            {
                errorLog = errorLog + "[GISBSender] ERROR: " + PgpException.GetMessage(e) + "\r\n";

                if (HasLogOption(LogStatus))
                    logger.WriteText(".log", "\r\n\r\nFAILURE: " + PgpException.GetMessage(e) + "\r\n");
                if (HasLogOption(LogErrors))
                    logger.WriteText(".err", "FAILURE: " + PgpException.GetMessage(e) + "\r\n");
                // Every failure while writing is wrapped as PgpException 1224 with the same
                // message.
                throw new PgpException(1224, PgpException.GetMessage(e));
            }
            finally
            {
                // Errors while closing the file are ignored, so they do not hide the first
                // failure.
                try
                {
                    if (hlHttp != null)
                        hlHttp.ou();
                }
                catch (IOException) { }
            }
        }

        /// <summary>
        /// The file needs a header block, then CRLFCRLF, then the body; without the separator it
        /// throws error 305.
        /// </summary>
        private void LoadReceiptFile(string fileName)
        {
            ByteStream2 input = null;
            ByteBuffer2 fileData = new ByteBuffer2();
            try
            {
                input = new FileInputStream(fileName);
                byte[] buffer = new byte[4096];
                int bytesRead = input.qk(buffer);
                while (bytesRead > 0)
                {
                    fileData.Append(buffer, 0, bytesRead);
                    bytesRead = input.qk(buffer);
                }
            }
            catch (PgpException)
            {
                // A PgpException passes through as it is; any other failure becomes error 305.
                throw;
            }
            catch (Exception e)
            {
                throw new PgpException(305, "Failed to process Receipt file (" + PgpException.GetMessage(e) + ").");
            }
            finally
            {
                if (input != null)
                {
                    try
                    {
                        input.ou();
                        input = null;
                    }
                    catch (Exception)
                    { }
                }
            }

            // The first CRLFCRLF splits the file: the bytes before it become receiptContentType,
            // and those after it become payloadBytes.
            int separator = fileData.IndexOf(SecurityProvider.DoubleCrLfBytes);
            if (separator >= 0)
            {
                receiptContentType = StringHelper.ToText(fileData.Slice(0, separator));
                payloadBytes = fileData.SliceFrom(separator + SecurityProvider.DoubleCrLfBytes.Length);
                return;
            }
            throw new PgpException(305, "Cannot find headers separator(CRLFCRLF) of Receipt file.");
        }

        /// <summary>
        /// The log option keys are lowercase and matched as substrings of logOptions; "all" turns
        /// on every kind of output.
        /// </summary>
        private static string LogAll = "all";
        /// <summary>
        /// Turns on the .log progress output and the logging of request and response traffic.
        /// </summary>
        private static string LogStatus = "status";
        /// <summary>
        /// Turns on the .err failure lines in Send and PostToFile.
        /// </summary>
        private static string LogErrors = "errors";
        /// <summary>
        /// Turns on the .req copy of the request that Send writes.
        /// </summary>
        private static string LogRequest = "request";
        /// <summary>
        /// Turns on the .dat copy of the payload that PrepareRequest writes.
        /// </summary>
        private static string LogPayload = "payload";
        /// <summary>
        /// Turns on the .receipt copy of the response that Send writes.
        /// </summary>
        private static string LogReceipt = "receipt";
    }
}
