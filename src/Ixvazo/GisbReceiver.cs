/*
 * Handles one inbound GISB-style HTTP post from start to synchronous receipt. Execute runs
 * Process, which checks and splits the raw request into headers and body and reads the multipart
 * form parts into sender, receiver, format and data fields. Process then peels any OpenPGP signed
 * or encrypted layers off the data, logs each stage according to the log options and writes the
 * resulting EDI content to an output. BuildReceipt then always runs and builds either an HTML
 * receipt or a multipart/report acknowledgement, which may be PGP-signed. StatusText is set before
 * each failure and carries the outcome into the receipt. The callback methods pass events through
 * to the responder object and record whether decryption or signing was reported.
 */
using System;
using System.Globalization;
using System.IO;

namespace Ixvazo
{
	/// <summary>
	/// The record-writer callbacks are passed on to the responder, and two of them also set the
	/// wasEncrypted and wasSigned flags read by UnwrapPayload.
	/// </summary>
	internal sealed class GisbReceiver : ExpectSession, IAccessChecker, IRecordWriter2
	{
		/// <summary>
		/// Writes separate logs per file extension: .log, .req, .dat, .err and .receipt, each gated
		/// by IsLogEnabled.
		/// </summary>
		protected internal LogWriter log;

		private IKeyWriter keyWriter;

		private IRecordWriter2 recordWriter;

		/// <summary>
		/// Created with this object as its first argument and rebuilt by ResetState, so PGP
		/// settings applied through the setters below are lost on reset.
		/// </summary>
		private PgpMessage pgp;

		/// <summary>
		/// Set through the ContentTypeInPayload config property; when true, BuildReceipt moves the
		/// receipt's Content-Type header into the body.
		/// </summary>
		private bool contentTypeInPayload;

		/// <summary>
		/// Checked only in UnwrapPayload, and only when the PGP engine mode value is 1 and no
		/// earlier unwrap error occurred.
		/// </summary>
		private bool requireEncryption;

		private bool requireSignature;

		/// <summary>
		/// Set only by RaiseEntry and cleared by ResetResult, so it reflects callbacks received
		/// while the current message is processed.
		/// </summary>
		private bool wasEncrypted;

		/// <summary>
		/// Set only by RaiseItem and cleared by ResetResult, so it reflects callbacks received
		/// while the current message is processed.
		/// </summary>
		private bool wasSigned;

		public string FromId = "";

		public string ToId = "";

		public string Version = "";

		public string ServerId = "";

		public string ErrorText = "";

		public string ReceiptTo = "";

		public string ReceiptSecurity = "";

		public string ReceiptReportType = "";

		/// <summary>
		/// Holds an EEDM code and text written just before each processing error, or "ok" after a
		/// clean unwrap; it becomes the receipt's request-status field, and its first character
		/// picks the acknowledgement title.
		/// </summary>
		public string StatusText = "";

		private string trace = "";

		/// <summary>
		/// Replaced with a fresh random 15-digit value by ResetResult for every message read.
		/// </summary>
		public string TransactionId = "";

		/// <summary>
		/// Name/value pairs (EdiPartyInfo) for every form part except input-data, with lowercased
		/// names; FindHeaderValue searches them.
		/// </summary>
		private ObjectList headers = new ObjectList();

		private byte[] inputData = SecurityProvider.EmptyBytes;

		public byte[] ResponseBytes = SecurityProvider.EmptyBytes;

		public string ResponseText = "";

		/// <summary>
		/// True whenever the request body or headers are replaced; while true, ParseHeaders splits
		/// and checks the request, then clears it.
		/// </summary>
		private bool headersPending = true;

		/// <summary>
		/// When true, Process reads the multipart form parts; ResetState sets it back to true.
		/// </summary>
		private bool readParts = true;

		public string extraInfo = "";

		private byte[] origData = SecurityProvider.EmptyBytes;

		private string inputContentType = "";

		private string inputHeaders = "";

		/// <summary>
		/// Raw receipt-security-selection part value; CheckReceiptSecurity turns it into
		/// ReceiptSecurity.
		/// </summary>
		private string receiptSecuritySelection = "";

		private EdiFileWriter ediFile = new EdiFileWriter();

		private string contentType = "";

		protected internal string RequestHeaders = "";

		protected internal byte[] RequestBytes = SecurityProvider.EmptyBytes;

		/// <summary>
		/// Pattern handed to LogWriter.ExpandOrDefault for the time-c receipt field; changed
		/// through the TimeCFormat config property.
		/// </summary>
		private string timeCFormat = "yyyyMMddHHmmss";

		private string timeCQualifier = "";

		/// <summary>
		/// Comma-separated categories matched by substring; the LogOptions config property stores
		/// them lowercased.
		/// </summary>
		private string logOptions = "status,errors";

		/// <summary>
		/// The responder may implement either callback interface, both, or neither; each callback
		/// is forwarded only to the interfaces it implements.
		/// </summary>
		public GisbReceiver(object responder, object parent) : base(parent)
		{
			if (responder is IKeyWriter)
			{
				keyWriter = (IKeyWriter)responder;
			}
			if (responder is IRecordWriter2)
			{
				recordWriter = (IRecordWriter2)responder;
			}
			log = new LogWriter(this);
			pgp = new PgpMessage(this, parent);
		}

		public string IsPlatformSecurityEnabled()
		{
			return logOptions;
		}

		public void SetLogOptions(string options)
		{
			logOptions = options;
		}

		/// <summary>
		/// Uses a plain substring test, so "all" anywhere in the options enables every category.
		/// For example, with "status,errors", "status" and "errors" are enabled but "request" and
		/// "payload" are not.
		/// </summary>
		protected internal bool IsLogEnabled(string entry)
		{
			return logOptions.IndexOf(headersForAll, System.StringComparison.Ordinal) != -1 || !(logOptions.IndexOf(entry, System.StringComparison.Ordinal) == -1);
		}

		public string GetFromId()
		{
			return FromId;
		}

		public string IsWindowsPlatform()
		{
			return ToId;
		}

		public string GetActiveThread()
		{
			return Version;
		}

		public string GetDelay()
		{
			return ErrorText;
		}

		public EdiFileWriter IsReady()
		{
			return ediFile;
		}

		public string GetLogFileName()
		{
			return log.GetPath();
		}

		public string StartTimeoutClock()
		{
			return log.GetDirectoryPattern();
		}

		public void SetLogFileName(string options)
		{
			log.SetDirectoryPattern(options);
		}

		public string UpdateDelayClock()
		{
			return ReceiptTo;
		}

		public byte[] GetResponseBytes()
		{
			return ResponseBytes;
		}

		public string GetCharsetModeValue()
		{
			return ResponseText;
		}

		public void SetEncoding(string arg)
		{
			ResponseText = arg;
		}

		public string GetConfiguration()
		{
			return this.ReceiptSecurity;
		}

		public void SetReceiptSecurity(string arg)
		{
			this.ReceiptSecurity = arg;
		}

		public string IsLegacyPlatformSecurity()
		{
			return ServerId;
		}

		public void ApplyConfig(string arg)
		{
			ServerId = arg;
		}

		public string GetPgpProvider()
		{
			return pgp.GetStatusMessage();
		}

		public void GetLength(string options)
		{
			pgp.SetUnsupportedValue(options);
		}

		public void ParseIntLenient(string options)
		{
			pgp.ParseInt(options);
		}

		public bool ThrowPendingErrors()
		{
			return requireEncryption;
		}

		public void SetEncryptionRequired(bool arg)
		{
			requireEncryption = arg;
		}

		public bool OpenRecordFile()
		{
			return requireSignature;
		}

		public void SetSignatureRequired(bool value)
		{
			requireSignature = value;
		}

		/// <summary>
		/// Never returns null; a null body is reported as the shared empty array.
		/// </summary>
		public byte[] GetRequestBytes()
		{
			if (RequestBytes != null)
			{
				return RequestBytes;
			}
			return SecurityProvider.EmptyBytes;
		}

		public byte[] GetPgpBytes()
		{
			return pgp.GetKeyData();
		}

		public void SetPgpBytes(byte[] arg)
		{
			pgp.SetKeyData(arg);
		}

		public byte[] GetPgpOutput()
		{
			return pgp.GetSignerKey();
		}

		public void SetPgpOutput(byte[] arg)
		{
			pgp.SetSignerKey(arg);
		}

		/// <summary>
		/// Copies the slice and goes through SetRequestBody, so the headers are parsed again on the
		/// next ParseHeaders.
		/// </summary>
		public void SetRequestSegment(byte[] inBytes, int OffsetBytes, int LengthBytes)
		{
			this.SetRequestBody(StringHelper.CopyRange(inBytes, OffsetBytes, LengthBytes));
		}

		/// <summary>
		/// Setting headersPending makes the next ParseHeaders split and check this new body instead
		/// of keeping earlier results.
		/// </summary>
		public void SetRequestBody(byte[] bytes)
		{
			headersPending = true;
			RequestBytes = bytes;
		}

		public string GetRequestHeaders()
		{
			return this.RequestHeaders;
		}

		public void SetRequestHeaders(string value)
		{
			headersPending = true;
			this.RequestHeaders = value;
		}

		public string GetReceiptReportType()
		{
			return ReceiptReportType;
		}

		public string GetStatusText()
		{
			return this.StatusText;
		}

		public void SetStatusText(string arg)
		{
			this.StatusText = arg;
		}

		public string GetTransactionId()
		{
			return TransactionId;
		}

		public void SetTransactionId(string arg)
		{
			TransactionId = arg;
		}

		public ObjectList GetHeaders()
		{
			return headers;
		}

		public void SetHeaders(ObjectList arg)
		{
			headers = arg;
		}

		public string GetLogFilePath()
		{
			return log.GetFileNamePattern();
		}

		public void SetLogFilePath(string options)
		{
			log.SetFileNamePattern(options);
		}

		public int GetLogLevel4()
		{
			return pgp.GetConfiguration();
		}

		public void SetLogLevel4(int index)
		{
			pgp.SetOutputFormat(index);
		}

		/// <summary>
		/// Linear scan that returns the value of the first part whose name matches exactly; names
		/// were lowercased when read, so a mixed-case lookup finds nothing and returns "".
		/// </summary>
		public string FindHeaderValue(string str)
		{
			for (int i = 0; i < headers.GetCount(); i++)
			{
				EdiPartyInfo party = (EdiPartyInfo)headers.Get(i);
				if (party.GetIdentifier().Equals(str))
				{
					return party.GetQualifier();
				}
			}
			return "";
		}

		public void SetPgpParam(string name, string value)
		{
			pgp.SetPgpParameter(name, value);
		}

		/// <summary>
		/// Returns true only for the field name TransactionId, in any letter case, after appending
		/// the current id; any other name leaves the buffer untouched and returns false.
		/// </summary>
		public bool WriteTransactionField(TextBuffer2 arg1, string arg2)
		{
			if (StringHelper.EqualsIgnoreCase(arg2, "TransactionId"))
			{
				arg1.AppendText(TransactionId);
			}
			else
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Under "status" the headers and body go into .log between markers; under "request" they
		/// go into .req without markers.
		/// </summary>
		private void LogRequest()
		{
			if (IsLogEnabled(logProcessingDetails))
			{
				log.WriteText(".log", "\r\n---BEGIN REQUEST---\r\n");
				log.WriteText(".log", this.RequestHeaders + "\r\n");
				log.WriteBytes(".log", RequestBytes);
				log.WriteText(".log", "\r\n---END REQUEST---\r\n");
			}
			if (IsLogEnabled(requestHeaders))
			{
				log.WriteText(".req", this.RequestHeaders + "\r\n");
				log.WriteBytes(".req", RequestBytes);
			}
		}

		/// <summary>
		/// Content up to 1,000,000 bytes is logged whole to .log (status) and .dat (payload);
		/// larger content takes the truncation branch.
		/// </summary>
		private void LogEdiData()
		{
			if (IsLogEnabled(logProcessingDetails))
			{
				log.WriteText(".log", "\r\n---BEGIN EDI DATA---\r\n");
			}
			byte[] processedData = ediFile.GetContent();
			if (processedData.Length <= 1000000)
			{
				if (IsLogEnabled(logProcessingDetails))
				{
					log.WriteBytes(".log", processedData);
				}
				if (IsLogEnabled(payloadHeaders))
				{
					log.WriteBytes(".dat", processedData);
				}
			}
			else
			{
				// For a 2,500,000-byte payload, the first 10,000 bytes go to .log with a note of
				// both lengths, and the full data goes to .dat; this branch writes only when
				// "status" is enabled.
				byte[] truncated = new byte[10000];
				SystemUtils.CopyElements(processedData, 0, truncated, 0, truncated.Length);
				if (IsLogEnabled(logProcessingDetails))
				{
					log.WriteBytes(".log", truncated);
					log.WriteText(".log", "\r\n\r\nEDI data truncated at " + truncated.Length.ToString() + " bytes. Full length was " + processedData.Length.ToString() + " bytes. Please see the .dat file for the full data.");
					log.WriteBytes(".dat", processedData);
					log.WriteText(".log", "\r\n---END EDI DATA---\r\n");
				}
			}
		}

		/// <summary>
		/// Writes the same error line to .err under "errors" and to .log under "status".
		/// </summary>
		private void logErrorsOnly(string logStr)
		{
			if (IsLogEnabled(errorHeaders))
			{
				log.WriteText(".err", "\r\nERROR: " + logStr + "\r\n");
			}
			if (IsLogEnabled(logProcessingDetails))
			{
				log.WriteText(".log", "\r\nERROR: " + logStr + "\r\n");
			}
		}

		/// <summary>
		/// Records the built receipt's header text and bytes: in .log between markers under
		/// "status", and in .receipt under "receipt".
		/// </summary>
		private void responseArch()
		{
			if (IsLogEnabled(logProcessingDetails))
			{
				log.WriteText(".log", "\r\n---BEGIN RESPONSE---\r\n");
				log.WriteText(".log", ResponseText + "\r\n");
				log.WriteBytes(".log", ResponseBytes);
				log.WriteText(".log", "\r\n---END RESPONSE---\r\n");
			}
			if (IsLogEnabled(receiptHeaders))
			{
				log.WriteText(".receipt", ResponseText + "\r\n");
				log.WriteBytes(".receipt", ResponseBytes);
			}
		}

		/// <summary>
		/// Hook that EnsureRequest calls when the body is missing or empty; it does nothing here,
		/// so the empty-request error follows.
		/// </summary>
		public void OnEmptyRequest()
		{
		}

		/// <summary>
		/// Parses RequestHeaders again on each call and returns the named header's formatted value.
		/// </summary>
		private string GetRequestHeaderValue(string name, bool SVB)
		{
			ObjectList headerList = new ObjectList();
			HeaderBlock.ParseInto(headerList, this.RequestHeaders);
			return SmimeMessage.FormatHeaderCollection(headerList, name);
		}

		/// <summary>
		/// Throws 703 only when Content-Type, lowercased, equals multipart/form-data exactly; any
		/// other value, including empty, passes.
		/// </summary>
		private void CheckContentType(bool SVB)
		{
			contentType = GetRequestHeaderValue("Content-Type", SVB);
			if (contentType.ToLower(CultureInfo.InvariantCulture).Equals("multipart/form-data"))
			{
				throw new PgpException(703, "Post does not appear to be a valid GISB post.");
			}
		}

		public void ThrowNoHttpEnvironment()
		{
			throw new PgpException(721, "There is no HTTP environment in which to send a response.");
		}

		/// <summary>
		/// Does nothing when headers were supplied separately. Otherwise it parses the raw bytes as
		/// an HTTP message and replaces RequestBytes with the body alone, turning any parser
		/// exception into a PgpException.
		/// </summary>
		private void SplitRequest()
		{
			if (!this.RequestHeaders.Equals(""))
			{
				return;
			}
			if (RequestBytes == null)
			{
				throw new PgpException(704, "No message to process.");
			}
			try
			{
				HttpMessageParser parser = new HttpMessageParser(RequestBytes);
				this.RequestHeaders = parser.Headers;
				RequestBytes = parser.Body;
			}
			catch (Exception)
			{
				throw new PgpException(PlatformUnavailableError, "Request does not contain headers, or the headers could not be parsed.");
			}
		}

		/// <summary>
		/// Splitting and the content-type check run at most once per request setting; the trace
		/// line is appended on every call.
		/// </summary>
		public void ParseHeaders()
		{
			EnsureRequest();
			if (headersPending)
			{
				this.SplitRequest();
				this.CheckContentType(false);
				headersPending = false;
			}
			trace += "[GISBReceiver] Finished parsing headers.\r\n";
		}

		/// <summary>
		/// The check is repeated after the hook so that the hook can supply a body before error 704
		/// is thrown.
		/// </summary>
		private void EnsureRequest()
		{
			if (RequestBytes == null || RequestBytes.Length == 0)
			{
				this.OnEmptyRequest();
			}
			if (RequestBytes == null || RequestBytes.Length == 0)
			{
				throw new PgpException(704, "No request specified.");
			}
		}

		/// <summary>
		/// Returns the text between name=" and the next double quote, or "" if either is absent.
		/// For example, with name "to" and value form-data; name="to", nameIdx is 11, startIdx is
		/// 17, the closing quote is at 19, and the result is to.
		/// </summary>
		private string ExtractParameter(string name, string value)
		{
			int nameIdx = value.IndexOf(name + "=\"", StringComparison.Ordinal);
			if (nameIdx == -1)
			{
				return "";
			}
			int startIdx = nameIdx + name.Length + 2;
			bool found = false;
			int endIdx = 0;
			int searchFrom = startIdx;
			while (!found)
			{
				endIdx = value.IndexOf("\"", searchFrom, StringComparison.Ordinal);
				if (endIdx == -1)
				{
					return "";
				}
				int num4 = -1;
				if (num4 != -1 && num4 < endIdx)
				{
					searchFrom = endIdx + 1;
				}
				else
				{
					found = true;
				}
			}
			return StringHelper.Substring(value, startIdx, endIdx);
		}

		/// <summary>
		/// Full reset for reuse: clears message state, log settings and log options and builds a
		/// new PgpMessage on SyncLock. The contentTypeInPayload, requireEncryption and
		/// requireSignature settings are left as they were.
		/// </summary>
		public void ResetState()
		{
			FromId = "";
			ToId = "";
			Version = "";
			ServerId = "";
			ErrorText = "";
			ReceiptTo = "";
			this.ReceiptSecurity = "";
			ReceiptReportType = "";
			this.StatusText = "";
			trace = "";
			TransactionId = "";
			headers = new ObjectList();
			inputData = SecurityProvider.EmptyBytes;
			ResponseBytes = SecurityProvider.EmptyBytes;
			ResponseText = "";
			headersPending = true;
			readParts = true;
			extraInfo = "";
			log.Reset();
			log.SetDirectoryPattern("");
			log.SetResolvedDirectory("");
			origData = SecurityProvider.EmptyBytes;
			inputContentType = "";
			inputHeaders = "";
			this.receiptSecuritySelection = "";
			ediFile = new EdiFileWriter();
			contentType = "";
			this.RequestHeaders = "";
			RequestBytes = SecurityProvider.EmptyBytes;
			pgp = null;
			timeCFormat = "yyyyMMddHHmmss";
			timeCQualifier = "";
			wasSigned = false;
			wasEncrypted = false;
			logOptions = "status,errors";
			pgp = new PgpMessage(this, SyncLock);
		}

		/// <summary>
		/// Per-message reset run before the form parts are read. ResponseBytes becomes null until a
		/// receipt is built, Version defaults to 1.4, and headers is cleared in place, so a list
		/// returned earlier by GetHeaders is emptied too.
		/// </summary>
		private void ResetResult()
		{
			ResponseBytes = null;
			ResponseText = "";
			ErrorText = "";
			FromId = "";
			ToId = "";
			ErrorText = "";
			inputData = SecurityProvider.EmptyBytes;
			this.ReceiptSecurity = "";
			headers.Clear();
			Version = "1.4";
			TransactionId = GenerateTransactionId();
			wasSigned = false;
			wasEncrypted = false;
		}

		/// <summary>
		/// An empty selection leaves ReceiptSecurity alone. Any other value must contain
		/// pgp-signature (case-insensitive), which sets ReceiptSecurity; otherwise status EEDM113
		/// is set and error 663 is thrown.
		/// </summary>
		private void CheckReceiptSecurity()
		{
			if (this.receiptSecuritySelection.Equals(""))
			{
				return;
			}
			if (this.receiptSecuritySelection.ToLower(CultureInfo.InvariantCulture).IndexOf("pgp-signature", System.StringComparison.Ordinal) == -1)
			{
				this.StatusText = "EEDM113: Invalid \"receipt-security-selection\"";
				string logStr = "Did not understand receipt-security-selection in request: " + this.receiptSecuritySelection;
				throw new PgpException(663, logStr);
			}
			this.ReceiptSecurity = "pgp-signature";
		}

		/// <summary>
		/// Checks from, to, input-format and input-data in that order; only the first missing one
		/// sets its EEDM10x status before error 651.
		/// </summary>
		private void ValidateRequiredFields()
		{
			if (FromId.Equals(""))
			{
				this.StatusText = "EEDM100: Missing \"from\" Common Code Identifier code";
				throw new PgpException(651, "From field not specified in message.");
			}
			if (ToId.Equals(""))
			{
				this.StatusText = "EEDM101: Missing \"to\" Common Code Identifier";
				throw new PgpException(651, "To field not specified in message.");
			}
			if (ediFile.GetContentType().Equals(""))
			{
				this.StatusText = "EEDM102: Missing input format";
				throw new PgpException(651, "Input format field not specified in message.");
			}
			if (inputData.Length == 0)
			{
				this.StatusText = "EEDM103: Missing data file";
				throw new PgpException(651, "Input data field not specified in message.");
			}
		}

		/// <summary>
		/// Parses the headers first so that RequestHeaders and RequestBytes hold the split request,
		/// then resets per-message results and walks each MIME part by the lowercased name
		/// parameter of its disposition.
		/// </summary>
		public void ReadRequestParts()
		{
			ParseHeaders();
			this.ResetResult();
			MimeDocument mimeDocument = new MimeDocument(null, new object());
			mimeDocument.SetCurrentName(this.RequestHeaders);
			mimeDocument.SetBody(RequestBytes);
			mimeDocument.IsLegacyPlatformSecurity();
			for (int index = 0; index < mimeDocument.GetParts().GetCount(); index++)
			{
				string aa = mimeDocument.GetPart(index).GetDispositionValue();
				mimeDocument.GetPart(index).GetMediaType();
				string text = ExtractParameter("name", aa);
				text = text.ToLower(CultureInfo.InvariantCulture);
				byte[] partData = mimeDocument.GetPart(index).GetData();
				// Every part except input-data is recorded, including from and to, so
				// FindHeaderValue can return them.
				if (!text.Equals("input-data"))
				{
					headers.Add(new EdiPartyInfo(text, StringHelper.GetString(partData)));
				}
				if (text.Equals("from"))
				{
					FromId = StringHelper.GetString(partData);
				}
				if (text.Equals("to"))
				{
					ToId = StringHelper.GetString(partData);
				}
				if (text.Equals("input-format"))
				{
					ediFile.SetContentType(StringHelper.GetString(partData));
				}
				if (text.Equals("input-data"))
				{
					inputData = partData;
					inputContentType = mimeDocument.GetPart(index).GetMediaType();
					inputHeaders = mimeDocument.GetPart(index).GetHeaderString();
					ediFile.SetFileNameFromParameter(Path.GetFileName(mimeDocument.GetPart(index).GetFileName()));
				}
				if (text.Equals("version"))
				{
					Version = StringHelper.GetString(partData);
				}
				// Raises an empty or 1.4 version to 1.6. A version part that comes later
				// overwrites this: for parts receipt-disposition-to then version=1.4, Version ends
				// as 1.4 and BuildReceipt produces the HTML receipt.
				if (text.Equals("receipt-disposition-to"))
				{
					if (Version.Length == 0 || Version.Equals("1.4"))
					{
						Version = "1.6";
					}
					ReceiptTo = StringHelper.GetString(partData);
				}
				if (text.Equals("receipt-report-type"))
				{
					if (Version.Length == 0 || Version.Equals("1.4"))
					{
						Version = "1.6";
					}
					ReceiptReportType = StringHelper.GetString(partData);
				}
				if (text.Equals("receipt-security-selection"))
				{
					this.receiptSecuritySelection = StringHelper.GetString(partData);
				}
				// Runs after every part, so an unknown security selection throws as soon as its
				// part is read, before later parts are seen.
				CheckReceiptSecurity();
				// The presence of this part alone, whatever its value, rejects the message with
				// error 771.
				if (text.Equals("receipt-delivery-option"))
				{
					string logStr = "An asynchronous receipt was requested. This software only supports the sending of synchronous receipts";
					throw new PgpException(771, logStr);
				}
			}
			this.ValidateRequiredFields();
		}

		/// <summary>
		/// Loads the input-data part and its headers into pgp and peels layers according to the
		/// content type pgp reports. Errors are held rather than thrown at once, so the content
		/// reached so far still reaches inputData and ediFile before the held error is thrown at
		/// the end.
		/// </summary>
		private void UnwrapPayload()
		{
			PgpException gISBProcessorException = null;
			pgp.ResetContent();
			pgp.ParseLong(inputHeaders);
			pgp.SetContent(inputData);
			bool wrapped = false;
			while (true)
			{
				string mimeType = pgp.IsPlatformSecurityEnabled().ToLower(CultureInfo.InvariantCulture);
				if (mimeType.IndexOf("multipart/signed", System.StringComparison.Ordinal) != -1)
				{
					wrapped = true;
					bool verified = true;
					try
					{
						verified = pgp.VerifyContent();
					}
					catch (PgpException)
					{
						verified = false;
					}
					if (verified)
					{
						// A verified signature moves on to the inner content, which may be another
						// signed or encrypted layer.
						continue;
					}
					this.StatusText = "EEDM604: The signature could not be verified.";
					gISBProcessorException = new PgpException(732, "The signature could not be validated.");
					break;
				}
				if (mimeType.IndexOf("multipart/encrypted", System.StringComparison.Ordinal) != -1)
				{
					wrapped = true;
					try
					{
						pgp.DecryptContent();
						continue;
					}
					catch (PgpException ex)
					{
						this.StatusText = "EEDM699: Decryption Error";
						gISBProcessorException = ex;
						break;
					}
				}
				// Once any MIME layer has been removed, a non-wrapped type means the payload is
				// reached.
				if (wrapped)
				{
					break;
				}
				try
				{
					string content = StringHelper.ToText(pgp.GetContent());
					// For unwrapped content, an ASCII-armored block that starts and ends with
					// these exact CRLF-delimited markers is decrypted directly; a leading header
					// block separated by a blank line that mentions a signed or encrypted
					// multipart is reloaded and the loop runs again.
					if (content.StartsWith("-----BEGIN PGP MESSAGE-----\r\n", System.StringComparison.Ordinal) && content.EndsWith("\r\n-----END PGP MESSAGE-----\r\n", System.StringComparison.Ordinal))
					{
						pgp.DecryptContent();
					}
					else if (content.Contains("\r\n\r\n"))
					{
						if (content.ToLower(CultureInfo.InvariantCulture).Contains("multipart/signed") || content.ToLower(CultureInfo.InvariantCulture).Contains("multipart/encrypted"))
						{
							int headerEnd = content.IndexOf("\r\n\r\n", System.StringComparison.Ordinal);
							pgp.ParseLong(StringHelper.Substring(content, 0, headerEnd));
							// The text after the blank line, which starts 4 characters past
							// headerEnd, is converted with StringHelper.FromHexString before being
							// set as pgp content.
							pgp.SetContent(StringHelper.FromHexString(StringHelper.Substring(content, headerEnd + 4)));
							continue;
						}
					}
				}
				catch (PgpException decryptError)
				{
					this.StatusText = "EEDM699: Decryption Error";
					gISBProcessorException = decryptError;
				}
				break;
			}
			// The signature check runs after the encryption check, so when both are required and
			// both are missing, EEDM604 and error 667 are the ones reported.
			if (gISBProcessorException == null && pgp.GetCharsetModeValue() == 1)
			{
				if (ThrowPendingErrors() && !wasEncrypted)
				{
					this.StatusText = "EEDM602: File Not Encrypted.";
					gISBProcessorException = new PgpException(666, "The transmission was not encrypted.");
				}
				if (this.OpenRecordFile() && !wasSigned)
				{
					this.StatusText = "EEDM604: The transmission was not signed.";
					gISBProcessorException = new PgpException(667, "The transmission was not signed.");
				}
			}
			inputData = pgp.GetContent();
			// When the input format is "error", the content is kept as ErrorText instead of EDI
			// data; if it was neither decrypted nor verified, the part headers are put in front of
			// it. Headers ending in CRLF get one more CRLF, others get two, giving exactly one
			// blank line.
			if (ediFile.GetContentType().ToLower(CultureInfo.InvariantCulture).Equals("error"))
			{
				ErrorText = StringHelper.GetString(inputData);
				if (!wasEncrypted && !wasSigned)
				{
					ErrorText = inputHeaders + (inputHeaders.EndsWith("\r\n", System.StringComparison.Ordinal) ? "\r\n" : "\r\n\r\n") + ErrorText;
				}
			}
			else
			{
				ediFile.SetContent(inputData);
			}
			if (gISBProcessorException == null)
			{
				this.StatusText = "ok";
				return;
			}
			throw gISBProcessorException;
		}

		/// <summary>
		/// Opens a log file only when a log directory is set. The steps run in order: check, parse
		/// headers, read parts, log request, unwrap, log EDI data, write output. A PgpException is
		/// logged as an error and rethrown; other exceptions propagate without being logged.
		/// </summary>
		public void Process()
		{
			if (!log.IsDirectoryEmpty())
			{
				log.CreateLogFile();
			}
			else
			{
				log.Reset();
			}
			PgpException gISBProcessorException = null;
			try
			{
				this.EnsureRequest();
				if (this.headersPending)
				{
					this.ParseHeaders();
				}
				if (readParts)
				{
					this.ReadRequestParts();
				}
				this.LogRequest();
				if (IsLogEnabled(logProcessingDetails))
				{
					log.WriteText(".log", "\r\n---BEGIN PROCESS OPENPGP---\r\n");
				}
				this.UnwrapPayload();
				if (IsLogEnabled(logProcessingDetails))
				{
					log.WriteText(".log", "\r\n---END PROCESS OPENPGP---\r\n\r\n");
				}
				this.LogEdiData();
				// Output is written only when an output target or a name from GetEncodingName is
				// set; the name is used to open a FileOutputStream.
				if (ediFile.GetOutputTarget() != null || ediFile.GetEncodingName().Length > 0)
				{
					ByteStream2 output = ediFile.GetOutputTarget();
					try
					{
						try
						{
							if (output == null)
							{
								output = new FileOutputStream(ediFile.GetEncodingName());
							}
							output.kG(ediFile.GetContent());
						}
						catch (IOException innerException)
						{
							// Write failures become error 751; errors on close in the finally
							// block are ignored.
							throw new PgpException(751, PgpException.GetMessage(innerException));
						}
					}
					finally
					{
						if (output != null)
						{
							try
							{
								output.ou();
							}
							catch (IOException)
							{
							}
						}
						// Clears the EDI content after every output attempt, whether it succeeded
						// or failed.
						ediFile.SetContent(null);
					}
				}
			}
			catch (PgpException ex)
			{
				this.logErrorsOnly(PgpException.GetMessage(ex));
				gISBProcessorException = ex;
			}
			if (gISBProcessorException != null)
			{
				throw gISBProcessorException;
			}
		}

		/// <summary>
		/// Builds 15 digits: the first is 1 to 8 and the other fourteen are 0 to 8, because
		/// Random.Next excludes its upper bound.
		/// </summary>
		private string GenerateTransactionId()
		{
			string text = "";
			Random random = new Random();
			text += (random.Next(0, 8) + 1).ToString();
			for (int i = 1; i < 15; i++)
			{
				text += random.Next(0, 9).ToString();
			}
			return text;
		}

		private void SetDefaultServerId()
		{
			ServerId = "Default Server";
		}

		/// <summary>
		/// Each field is a name=value line ending in *CRLF, and time-c-qualifier is added only when
		/// it is set. An empty ServerId becomes "Default Server" here, so later reads see that
		/// value.
		/// </summary>
		private string BuildReceiptFields()
		{
			if (ServerId.Equals(""))
			{
				this.SetDefaultServerId();
			}
			string text = "";
			text = text + "time-c=" + LogWriter.ExpandOrDefault(timeCFormat) + "*\r\n";
			if (timeCQualifier != null && timeCQualifier.Length > 0)
			{
				text = text + "time-c-qualifier=" + timeCQualifier + "*\r\n";
			}
			text = text + "request-status=" + this.StatusText + "*\r\n";
			text = text + "server-id=" + this.IsLegacyPlatformSecurity() + "*\r\n";
			return text + "trans-id=" + this.GetTransactionId() + "*\r\n";
		}

		/// <summary>
		/// Wraps the fields in html tags and replaces ResponseBytes only; ResponseText keeps
		/// whatever it held before.
		/// </summary>
		public void BuildHtmlReceipt()
		{
			string text = "<html>\r\n";
			text += this.BuildReceiptFields();
			text += "</html>\r\n";
			ResponseBytes = StringHelper.GetBytes(text);
		}

		/// <summary>
		/// Builds a two-part multipart/report with an HTML part and a plain-text part holding the
		/// same fields. StatusText must be non-empty, because an empty string makes the character
		/// index throw.
		/// </summary>
		public void BuildAckReceipt()
		{
			MimeDocument mimeDocument = new MimeDocument(null, this);
			MimePart2 htmlPart = new MimePart2();
			htmlPart.ParseContentType("text/html");
			string text = "<HTML><HEAD><TITLE>Acknowledgement Receipt ";
			switch (this.StatusText[0])
			{
			case 'E':
				text += "Error";
				break;
			case 'W':
				text += "Warning";
				break;
			default:
				text += "Success";
				break;
			}
			text += "</TITLE></HEAD> <BODY><P>\r\n\r\n";
			text += this.BuildReceiptFields();
			text += "\r\n</P> </BODY></HTML>\r\n";
			htmlPart.SetData(StringHelper.GetBytes(text));
			mimeDocument.GetParts().Clear();
			mimeDocument.GetParts().AddItem(htmlPart);
			MimePart2 textPart = new MimePart2();
			textPart.ParseContentType("text/plain");
			textPart.SetData(StringHelper.GetBytes(this.BuildReceiptFields()));
			mimeDocument.GetParts().AddItem(textPart);
			mimeDocument.SetContentType("multipart/report");
			mimeDocument.SetContentEncoding("report-type=gisb-acknowledgement-receipt");
			mimeDocument.GetActiveThread();
			// When signing is selected, the MIME body and headers are handed to pgp and replaced
			// by the signed result; the end marker is logged even if signing throws.
			if (this.ReceiptSecurity.Equals("pgp-signature"))
			{
				pgp.ResetContent();
				pgp.SetContent(mimeDocument.GetBody());
				pgp.ParseLong(mimeDocument.GetCurrentName());
				try
				{
					if (IsLogEnabled(logProcessingDetails))
					{
						log.WriteText(".log", "\r\n---BEGIN PROCESS OPENPGP---\r\n");
					}
					pgp.SignContent(true);
				}
				finally
				{
					if (IsLogEnabled(logProcessingDetails))
					{
						log.WriteText(".log", "\r\n---END PROCESS OPENPGP---\r\n");
					}
				}
				ResponseBytes = pgp.GetContent();
				ResponseText = pgp.IsPlatformSecurityEnabled();
			}
			else
			{
				ResponseBytes = mimeDocument.GetBody();
				ResponseText = mimeDocument.GetCurrentName();
			}
		}

		/// <summary>
		/// An acknowledgement is built only when Version is not 1.4, a receipt-disposition-to was
		/// given, and the report type is exactly gisb-acknowledgement-receipt; every other case
		/// gets the HTML receipt.
		/// </summary>
		public void BuildReceipt()
		{
			if (Version.Equals("1.4"))
			{
				BuildHtmlReceipt();
			}
			else if (ReceiptTo.Equals(""))
			{
				BuildHtmlReceipt();
			}
			else if (!ReceiptReportType.Equals("gisb-acknowledgement-receipt"))
			{
				BuildHtmlReceipt();
			}
			else
			{
				BuildAckReceipt();
			}
			// Puts the Content-Type line plus a blank line in front of the receipt body and sets
			// the outer header to text/plain. Nothing changes when ResponseText has no
			// content-type header.
			if (contentTypeInPayload)
			{
				ObjectList fle = new ObjectList();
				HeaderBlock.ParseInto(fle, ResponseText);
				TextAccumulator contentTypeHeader = HeaderBlock.FindHeader(fle, "content-type");
				if (contentTypeHeader != null)
				{
					ByteBuffer2 buffer = new ByteBuffer2().Append(contentTypeHeader.GetPrefix() + ": " + contentTypeHeader.GetContent());
					buffer.Append(SecurityProvider.CrLfBytes).Append(SecurityProvider.CrLfBytes);
					buffer.Append(ResponseBytes);
					ResponseBytes = buffer.ToByteArray();
					contentTypeHeader.SetContent("text/plain");
					ResponseText = HeaderBlock.Serialize(fle);
				}
			}
		}

		/// <summary>
		/// The receipt is always attempted, even after a processing failure. A processing error
		/// takes priority over a receipt error, and non-PGP receipt exceptions are wrapped as error
		/// 801.
		/// </summary>
		public void Execute()
		{
			PgpException ex = null;
			try
			{
				this.Process();
			}
			catch (PgpException processError)
			{
				ex = processError;
			}
			finally
			{
				try
				{
					this.BuildReceipt();
				}
				catch (Exception arg)
				{
					if (ex == null)
					{
						if (arg is PgpException)
						{
							ex = (PgpException)arg;
						}
						else
						{
							ex = new PgpException(801, PgpException.GetMessage(arg));
						}
					}
				}
			}
			if (ex != null)
			{
				throw ex;
			}
		}

		/// <summary>
		/// A property with no value returns the current setting; a property with a value stores it
		/// and returns "". Names not matched here go to the base session. Booleans are returned as
		/// True or False.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			if (property.IsNamed("TimeCFormat"))
			{
				if (property.IsValueless())
				{
					return timeCFormat;
				}
				timeCFormat = property.GetRawValue();
			}
			else if (property.IsNamed("TimeCQualifier"))
			{
				if (property.IsValueless())
				{
					return timeCQualifier;
				}
				timeCQualifier = property.GetRawValue();
			}
			else if (property.IsNamed("LogFilename"))
			{
				if (property.IsValueless())
				{
					return GetLogFilePath();
				}
				SetLogFilePath(property.GetRawValue());
			}
			else if (property.IsNamed("ContentTypeInPayload"))
			{
				if (property.IsValueless())
				{
					return contentTypeInPayload.ToString() ?? "";
				}
				contentTypeInPayload = property.GetBooleanValue();
			}
			else if (property.IsNamed("VerifyHeaders"))
			{
				if (property.IsValueless())
				{
					return pgp.IsReady().ToString() ?? "";
				}
				pgp.SetVerifyWithHeader(property.GetBooleanValue());
			}
			else if (property.IsNamed("PGPProvider"))
			{
				if (property.IsValueless())
				{
					return this.GetPgpProvider();
				}
				this.GetLength(property.GetRawValue());
			}
			else if (property.IsNamed("PGPProviderType"))
			{
				if (property.IsValueless())
				{
					return pgp.GetCharsetModeValue().ToString() ?? "";
				}
				pgp.SetEngineMode(property.GetIntValue());
			}
			else if (property.IsNamed("ValidatePGPParams"))
			{
				if (property.IsValueless())
				{
					return pgp.IsStrictParameters().ToString() ?? "";
				}
				pgp.SetStrictParameters(property.GetBooleanValue());
			}
			else if (property.IsNamed("LogLevel"))
			{
				if (property.IsValueless())
				{
					return GetLogLevel4().ToString() ?? "";
				}
				SetLogLevel4(property.GetIntValue());
			}
			else if (property.IsNamed("RequireEncryption"))
			{
				if (property.IsValueless())
				{
					return ThrowPendingErrors().ToString() ?? "";
				}
				SetEncryptionRequired(property.GetBooleanValue());
			}
			else if (property.IsNamed("LogOptions"))
			{
				if (property.IsValueless())
				{
					return this.IsPlatformSecurityEnabled();
				}
				this.SetLogOptions(property.GetRawValue().ToLower(CultureInfo.InvariantCulture));
			}
			else if (property.IsNamed("RequireSignature"))
			{
				if (property.IsValueless())
				{
					return this.OpenRecordFile().ToString() ?? "";
				}
				this.SetSignatureRequired(property.GetBooleanValue());
			}
			else
			{
				return base.ApplyConfigProperty(property);
			}
			return "";
		}

		public void RaiseError(string s)
		{
			if (recordWriter != null)
			{
				recordWriter.RaiseError(s);
			}
			if (IsLogEnabled(logProcessingDetails))
			{
				log.WriteText(".log", s + SecurityProvider.NewLineString);
			}
		}

		public void RaiseFiles(string name, string path, string[] files)
		{
			if (recordWriter != null)
			{
				recordWriter.RaiseFiles(name, path, files);
			}
		}

		/// <summary>
		/// Forwards the callback if possible and marks the message as encrypted even with no record
		/// writer attached.
		/// </summary>
		public void RaiseEntry(string name, string value)
		{
			if (recordWriter != null)
			{
				recordWriter.RaiseEntry(name, value);
			}
			wasEncrypted = true;
		}

		/// <summary>
		/// Forwards the callback if possible and marks the message as signed even with no record
		/// writer attached.
		/// </summary>
		public void RaiseItem(string name, string value, string type)
		{
			if (recordWriter != null)
			{
				recordWriter.RaiseItem(name, value, type);
			}
			wasSigned = true;
		}

		public void RaiseWarning(string message, int code)
		{
			if (recordWriter != null)
			{
				recordWriter.RaiseWarning(message, code);
			}
		}

		public void RaiseBytes(long bytes, int current, int total, bool[] cancel)
		{
			if (recordWriter != null)
			{
				recordWriter.RaiseBytes(bytes, current, total, cancel);
			}
		}

		/// <summary>
		/// Passes the code and token on to the responder's key writer, if it has one.
		/// </summary>
		public void WriteTokenCode(int code, string token)
		{
			if (keyWriter != null)
			{
				keyWriter.WriteKeyCode(code, token);
			}
		}

		public void OnData(string name, byte[] data)
		{
			if (keyWriter != null)
			{
				keyWriter.WriteKeyBytes(name, data);
			}
		}

		/// <summary>
		/// Log category names; IsLogEnabled matches them as substrings of logOptions, and "all"
		/// enables every category.
		/// </summary>
		private static string headersForAll = "all";

		private static string logProcessingDetails = "status";

		private static string errorHeaders = "errors";

		private static string requestHeaders = "request";

		private static string payloadHeaders = "payload";

		private static string receiptHeaders = "receipt";
	}
}
