/*
 * Runs an IMAP client session over the FileTransfer transport. Public methods store their inputs
 * in fields and call RunAction with an action code. ExecuteAction allows one action at a time
 * under SyncLock, connects and logs in first when needed, and builds the command text.
 * SendCommandLine sends each tagged command and passes untagged "*" lines to a parser chosen by
 * currentAction and responseMode. The parsers fill per-message fields and the headers, recipients,
 * parts, mailboxes and message-info lists, and raise events through eventSink. WaitForResponse
 * joins {n} literals into one ResponseText, and IDLE runs outside ExecuteAction: OnDataReceived
 * handles its lines until DONE is answered.
 */
namespace Ixvazo
{
	using Ixvazo;
	using System.IO;
	using System.Text;
	using System;
	using System.Globalization;
	using System.Threading;

	internal class ImapSession : FileTransfer
	{
		/// <summary>
		/// Error codes reported through PgpException by this class. Several throw sites below pass
		/// the number as a literal instead of through these names, so search for the literal too
		/// when changing a value.
		/// </summary>
		public const int ErrorBusy = 311;

		public const int ErrorNotSelected = 312;

		public const int ErrorInvalidArgument = 313;

		public const int ErrorMailboxRequired = 314;

		public const int ErrorMessageSetEmpty = 315;

		public const int ErrorUnknownEncoding = 317;

		public const int ErrorFileExists = 318;

		public const int ErrorGmailExtensionsMissing = 630;

		public const int ErrorGmailLabelsEmpty = 635;

		/// <summary>
		/// Action codes kept in currentAction while an action runs; 0 means no action is in
		/// progress. SendCommandLine picks the response parser from this value, and some public
		/// methods pass the number as a literal, for example RunAction(4) for SELECT.
		/// </summary>
		private const int ActionNone = 0;

		private const int ActionNoop = 1;

		private const int ActionConnect = 2;

		private const int ActionLogout = 3;

		private const int ActionSelect = 4;

		private const int ActionExamine = 5;

		private const int ActionCreate = 6;

		private const int ActionDelete = 7;

		private const int ActionRename = 8;

		private const int ActionSearch = 9;

		private const int ActionAppend = 10;

		private const int ActionCopy = 11;

		private const int ActionCheck = 12;

		private const int ActionExpunge = 13;

		private const int ActionClose = 14;

		private const int ActionList = 15;

		private const int ActionListSubscribed = 16;

		private const int ActionSubscribe = 17;

		private const int ActionUnsubscribe = 18;

		private const int ActionFetchInfo = 19;

		private const int ActionFetchHeaders = 20;

		private const int ActionFetchText = 21;

		private const int ActionFetchPart = 22;

		private const int ActionSetFlags = 23;

		private const int ActionAddFlags = 24;

		private const int ActionRemoveFlags = 25;

		private const int ActionMove = 26;

		private const int ActionMarkDeleted = 27;

		private const int ActionRawCommand = 28;

		/// <summary>
		/// Values for responseMode, not currentAction. ModeFetchAfterSearch sends untagged lines to
		/// ParseFetchResponse during the FETCH commands that follow a SEARCH. ModeSort turns a SORT
		/// reply into the search result or the message set.
		/// </summary>
		private const int ModeFetchAfterSearch = 29;

		private const int ModeSort = 30;

		private const int ActionGetAcl = 31;

		private const int ActionDeleteAcl = 32;

		private const int ActionSetAcl = 33;

		private const int ActionReserved = 34;

		/// <summary>
		/// ActionFetchPartMime reads a part's MIME headers to learn its encoding and charset before
		/// SaveToFile fetches the part. ActionFetchMimeHeaders reads them into the header list and
		/// partHeaders.
		/// </summary>
		private const int ActionFetchPartMime = 50;

		private const int ActionFetchMimeHeaders = 51;

		/// <summary>
		/// ActionIdleCommand is a raw IDLE run through ExecuteAction, which blocks until the tagged
		/// reply. ActionIdling is set by StartIdle and has no waiting call. ActionIdleDone means
		/// DONE has been sent and the tagged reply to IDLE is still expected.
		/// </summary>
		private const int ActionIdleCommand = 52;

		private const int ActionIdling = 53;

		private const int ActionCapability = 54;

		private const int ActionIdleDone = 55;

		/// <summary>
		/// Authentication mechanisms compared with State3 in the connect branch of ExecuteAction.
		/// AuthPlainAlt and AuthSaslPlain both send AUTHENTICATE PLAIN, and SendAuthResponse masks
		/// the logged reply for both.
		/// </summary>
		public const int AuthLogin = 0;

		public const int AuthCramMd5 = 1;

		public const int AuthNtlm = 2;

		public const int AuthPlainAlt = 3;

		public const int AuthSaslPlain = 4;

		public const int AuthDigestMd5 = 5;

		public const int AuthKerberos = 6;

		public const int AuthXoauth2 = 7;

		/// <summary>
		/// Values returned by GetConnectionMode. With SslAutomatic on port 143 the connect branch
		/// switches to SslExplicit and upgrades the plain connection with STARTTLS. On any other
		/// port it starts TLS at once.
		/// </summary>
		private const int SslAutomatic = 0;

		private const int SslImplicit = 1;

		private const int SslExplicit = 2;

		private const int SslNone = 3;

		internal const int DefaultPort = 143;

		internal const int DefaultSslPort = 993;

		internal const string OpenParen = "(";

		internal const string CloseParen = ")";

		/// <summary>
		/// Written under SyncLock in ExecuteAction and directly by the IDLE code. It is read
		/// without the lock by OnDataReceived, WaitForResponse and the parsers.
		/// </summary>
		private int currentAction;

		private int responseMode;

		/// <summary>
		/// Updated from any untagged "n EXISTS" line seen by ParseSelectResponse or
		/// IsUntaggedUpdate, so it can change during actions other than SELECT.
		/// </summary>
		private int existsCount;

		/// <summary>
		/// messageSize and messageSizeLong are assigned together from RFC822.SIZE or from a
		/// single-part BODYSTRUCTURE size. ClearMessageInfo resets only messageSize, and only
		/// messageSizeLong can also be written through the MessageSizeLong property.
		/// </summary>
		private long messageSize;

		private long messageSizeLong;

		/// <summary>
		/// Flat array of pairs: even slots hold an alias, odd slots the charset it maps to. It is
		/// null when no aliases are set, and slots of rejected pairs stay null.
		/// </summary>
		private string[] charsetAliases;

		private int recentCount;

		private bool enableIdle;

		/// <summary>
		/// True when StartIdle found the session disconnected, so ending or failing the IDLE also
		/// closes the connection it opened.
		/// </summary>
		private bool disconnectAfterIdle;

		/// <summary>
		/// Set only while ParseStoredFetchResponse runs, so re-parsing a stored FETCH line fills
		/// the fields without raising message or part events.
		/// </summary>
		private bool suppressEvents;

		private bool useUid;

		private bool peek;

		/// <summary>
		/// Raw untagged SEARCH or SORT line from the last search. SimpleSearch and the search
		/// branch tokenize it, and it is null until the first search.
		/// </summary>
		private string searchResponse;

		/// <summary>
		/// Set only after a SELECT or EXAMINE gets its tagged OK, and cleared at connect.
		/// EnsureMailboxSelected throws for most message actions while it is false.
		/// </summary>
		private bool mailboxSelected;

		private bool overwrite;

		private bool foldHeaders;

		/// <summary>
		/// partOffset and partEnd form a byte range for partial fetches: partOffset is 1-based and
		/// partEnd is inclusive. For example offset 1 and end 100 become &lt;0.100&gt;, and both at
		/// 0 fetch the whole item.
		/// </summary>
		private long partOffset;

		private long partEnd;

		private bool ignoreEmptyHeaderFields;

		private bool autoDecodeText;

		private bool fetchParts;

		private bool alwaysReturnUids;

		private bool skipFetchAfterSearch;

		/// <summary>
		/// Incremented before each tagged command. Its decimal text is the tag that SendCommandLine
		/// and SendAuthResponse compare against the server's completion line.
		/// </summary>
		private int commandTag;

		private string aclUser;

		private string aclRights;

		private string rawCommand;

		private string mailbox;

		private string mailboxFlags;

		private string transferEncoding;

		private string bodyCharset;

		private string contentType;

		private string envelopeDate;

		private string internalDate;

		private string messageFlags;

		private string fromList;

		/// <summary>
		/// headerLimit, messagePartLimit, messageInfoLimit and mailboxLimit cap the stored list
		/// sizes; -1 means unlimited. Events still fire for items beyond the limit.
		/// </summary>
		private int headerLimit;

		private ObjectList headers;

		private string messageUid;

		private string inReplyTo;

		private string envelopeMessageId;

		private string replyToList;

		private string senderList;

		private string messageSet;

		private string fetchedGmailId;

		private string fetchedGmailThreadId;

		private string fetchedGmailLabels;

		private string envelopeSubject;

		/// <summary>
		/// Body bytes gathered by WriteBodyLine when output is not written through WriteChunk, and
		/// the text sent by APPEND. GetMessageData decodes it with messageCharset.
		/// </summary>
		private ByteBuffer2 messageData;

		/// <summary>
		/// Charset for decoding messageData, chosen at the end of ParseBodyResponse. An empty value
		/// makes GetMessageData use the Configuration charset.
		/// </summary>
		private string messageCharset;

		private string newMailboxName;

		private string partId;

		private string password;

		private string partHeaders;

		private string searchCriteria;

		private string sortCriteria;

		private string capabilities;

		private string lastFetchResponse;

		/// <summary>
		/// Item list sent by FETCH for FetchMessageInfo and after a search. SetProfile replaces it,
		/// and ParseFetchResponse checks it for "BODY".
		/// </summary>
		private string fetchItems;

		private string user;

		private bool decodeHeaders;

		private string uidValidity;

		private string authorizationIdentity;

		private string partTransferEncoding;

		private string partCharset;

		private int messagePartLimit;

		private int messageInfoLimit;

		private int mailboxLimit;

		/// <summary>
		/// Envelope To, Cc and Bcc addresses appended by ParseEnvelope with kinds 0, 1 and 2.
		/// ClearMessageInfo replaces the list object, so a reference taken earlier keeps the old
		/// contents.
		/// </summary>
		private ObjectList recipients;

		private ObjectList messageParts;

		private ObjectList messageInfos;

		private ObjectList mailboxes;

		private bool utf7MailboxNames;

		/// <summary>
		/// Receiver of all events. It stays null when neither the constructor listener nor
		/// AttachSink supplied an IRemoteWriter, and every On* method then only updates local
		/// state.
		/// </summary>
		private IRemoteWriter eventSink;

		/// <summary>
		/// Codec shared by mailbox-name UTF-7 conversion and by DecodeLine for quoted-printable.
		/// Its settings are changed on each use, so calls are not independent while another decode
		/// runs.
		/// </summary>
		private AuthEncodingStream codec;

		private string appendDateTime;

		/// <summary>
		/// When gmailUpdateKey is non-empty, BuildStoreArguments stores gmailUpdateValue under this
		/// key instead of FLAGS. The label methods set both around one STORE and clear them in
		/// finally.
		/// </summary>
		protected internal string gmailUpdateKey;

		protected internal string gmailUpdateValue;

		private bool useAttachmentNameParam;

		private string profile = "";

		/// <summary>
		/// Tag of the IDLE command sent by StartIdle. OnDataReceived matches it to recognize the
		/// completion that follows DONE.
		/// </summary>
		private string idleTag;

		private string gmailSearchString = "";

		private string gmailSearchId = "";

		private string gmailSearchThreadId = "";

		private string gmailSearchLabels = "";

		/// <summary>
		/// Overwritten by OnMessageInfo for each reported message, so after a fetch or search these
		/// hold the last message's values. ResetGmailLabels and RemoveGmailLabels send them.
		/// </summary>
		private string gmailMessageId = "";

		private string gmailMessageThreadId = "";

		private string gmailMessageLabels = "";

		private bool includeHeaders;

		private bool fetchTextAndHeaders;

		private bool sendIdCommand;

		public ImapSession(object listener, object owner) : base(listener, owner)
		{
			// Only a listener that implements IRemoteWriter becomes the event sink; any other
			// object is still passed to the base class.
			if (listener is IRemoteWriter) 
			{
				eventSink = (IRemoteWriter) listener;
			}
			InitializeState();
		}

		public override void Reset() {
			InitializeState();
		}

		/// <summary>
		/// Restores every field to its default, as the constructor and Reset both need. Defaults
		/// include mailbox "Inbox", the standard FETCH item list, header decoding and UTF-7 mailbox
		/// names on, and port 143.
		/// </summary>
		private void InitializeState()
		{
			aclUser = "";
			aclRights = "";
			currentAction = 0;
			responseMode = 0;
			rawCommand = "";
			mailbox = "Inbox";
			mailboxFlags = "";
			transferEncoding = "";
			bodyCharset = "";
			contentType = "";
			existsCount = 0;
			envelopeDate = "";
			internalDate = "";
			messageFlags = "";
			fromList = "";
			headerLimit = -1;
			headers = new ObjectList();
			messageUid = "";
			inReplyTo = "";
			envelopeMessageId = "";
			replyToList = "";
			senderList = "";
			messageSet = "";
			fetchedGmailId = "";
			fetchedGmailThreadId = "";
			fetchedGmailLabels = "";
			messageSize = 0;
			messageSizeLong = 0;
			envelopeSubject = "";
			messageData = new ByteBuffer2();
			messageCharset = "";
			newMailboxName = "";
			partId = "";
			password = "";
			recentCount = 0;
			partHeaders = "";
			searchCriteria = "";
			sortCriteria = "";
			capabilities = "";
			lastFetchResponse = "";
			fetchItems = "(FLAGS INTERNALDATE RFC822.SIZE ENVELOPE BODYSTRUCTURE)";
			enableIdle = false;
			useUid = false;
			peek = false;
			user = "";
			searchResponse = null;
			mailboxSelected = false;
			overwrite = false;
			foldHeaders = false;
			suppressEvents = false;
			partOffset = 0;
			partEnd = 0;
			ignoreEmptyHeaderFields = false;
			fetchParts = false;
			autoDecodeText = false;
			decodeHeaders = true;
			alwaysReturnUids = false;
			uidValidity = "";
			skipFetchAfterSearch = false;
			authorizationIdentity = "";
			partTransferEncoding = "";
			partCharset = "";
			commandTag = 0;
			messagePartLimit = -1;
			messageInfoLimit = -1;
			mailboxLimit = -1;
			recipients = new ObjectList();
			messageParts = new ObjectList();
			messageInfos = new ObjectList();
			mailboxes = new ObjectList();
			utf7MailboxNames = true;
			codec = new AuthEncodingStream(null, new object());
			appendDateTime = "";
			gmailUpdateKey = "";
			gmailUpdateValue = "";
			useAttachmentNameParam = false;
			includeHeaders = false;
			fetchTextAndHeaders = false;
			sendIdCommand = false;
			// Restores CRLF as the line framing. WaitForResponse switches this to empty bytes
			// while it reads literal data and sets CRLF back afterwards.
			SetRawSocketData(SecurityProvider.CrLfBytes);
			codec.SetImapUtf7(true);
			// A failure to set the port is swallowed, so resetting the state never throws for that
			// reason.
			try
			{
				SetRemotePort(DefaultPort);
			}
			catch (PgpException)
			{
			}
			base.Mode = DefaultPort;
		}

		public override void AttachSink(object sink) {
			if (sink is IRemoteWriter) 
			{
				eventSink = (IRemoteWriter) sink;
			}
			base.AttachSink(sink);
		}

		public override void SetState2(int value) {
			// 6 equals AuthKerberos, which also turns on the base class's useSystemSspi flag
			// before the mechanism is stored.
			if (value == 6) 
			{
				useSystemSspi = true;
			}
			base.SetState2(value);
		}

		public override void SetCharsetMode(int mode) {
			base.SetCharsetMode(mode);
			// Mode 0 clears the configured charset and mode 1 selects ISO-2022-JP; any other mode
			// leaves the charset as it was.
			if (mode == 0) 
			{
				Configuration.SetCharset(null);
			}
			else
			{
				if (mode == 1) 
				{
					Configuration.SetCharset("ISO-2022-JP");
				}
			}
		}

		protected internal override string ApplyConfigProperty(ConfigProperty property) {
			// Each branch reads when the property has no value and writes otherwise. After a write
			// it falls through and returns "". Names not matched here go to the base class.
			if (property.IsNamed("AlwaysReturnUIDs")) 
			{
				if (property.IsValueless()) 
				{
					return "" + alwaysReturnUids;
				}
				alwaysReturnUids = property.GetBooleanValue();
			}
			else if (property.IsNamed("PrivateSimpleSearch")) 
			{
				// Reading this property runs a search with the current searchCriteria and no
				// follow-up FETCH, and returns the numbers SimpleSearch extracts.
				if (property.IsValueless()) 
				{
					return SimpleSearch();
				}
			}
			else if (property.IsNamed("FetchOption")) 
			{
				if (property.IsValueless()) 
				{
					return fetchItems;
				}
				fetchItems = property.GetRawValue();
			}
			else if (property.IsNamed("EnableIMAPIDLE")) 
			{
				if (property.IsValueless()) 
				{
					return "" + enableIdle;
				}
				enableIdle = property.GetBooleanValue();
			}
			else if (property.IsNamed("MessagePartLimit")) 
			{
				if (property.IsValueless()) 
				{
					return "" + messagePartLimit;
				}
				messagePartLimit = property.GetIntValue();
			}
			else if (property.IsNamed("MessageInfoLimit")) 
			{
				if (property.IsValueless()) 
				{
					return "" + messageInfoLimit;
				}
				messageInfoLimit = property.GetIntValue();
			}
			else if (property.IsNamed("MailboxLimit")) 
			{
				if (property.IsValueless()) 
				{
					return "" + mailboxLimit;
				}
				mailboxLimit = property.GetIntValue();
			}
			else if (property.IsNamed("HeaderLimit")) 
			{
				if (property.IsValueless()) 
				{
					return "" + headerLimit;
				}
				headerLimit = property.GetIntValue();
			}
			else if (property.IsNamed("IgnoreEmptyHeaderFields")) 
			{
				if (property.IsValueless()) 
				{
					return "" + ignoreEmptyHeaderFields;
				}
				ignoreEmptyHeaderFields = property.GetBooleanValue();
			}
			else if (property.IsNamed("AuthorizationIdentity")) 
			{
				if (property.IsValueless()) 
				{
					return (authorizationIdentity==null?"":authorizationIdentity);
				}
				authorizationIdentity = property.GetRawValue();
			}
			else if (property.IsNamed("AutoDecodeText")) 
			{
				if (property.IsValueless()) 
				{
					return "" + autoDecodeText;
				}
				autoDecodeText = property.GetBooleanValue();
			}
			else if (property.IsNamed("AutoDecodeHeaders")) 
			{
				if (property.IsValueless()) 
				{
					return "" + GetDecodeHeaders();
				}
				SetDecodeHeaders(property.GetBooleanValue());
			}
			else if (property.IsNamed("FetchAfterSearch")) 
			{
				// The stored flag is the inverse of the property, so setting FetchAfterSearch to
				// False makes searches report bare numbers without fetching.
				if (property.IsValueless()) 
				{
					return "" + !skipFetchAfterSearch;
				}
				skipFetchAfterSearch = !property.GetBooleanValue();
			}
			else if (property.IsNamed("MessageSizeLong")) 
			{
				if (property.IsValueless()) 
				{
					return "" + messageSizeLong;
				}
				messageSizeLong = property.GetLongValue();
			}
			else if (property.IsNamed("FetchMessageMIMEPartHeaders")) 
			{
				// Setting this property with a part number runs a fetch of that part's MIME
				// headers and returns them, instead of storing a value.
				if (property.IsValueless()) 
				{
					return "";
				}
				FetchPartHeaders(property.GetRawValue());
				return "" + partHeaders;
			}
			else if (property.IsNamed("UTF7MailboxNames")) 
			{
				if (property.IsValueless()) 
				{
					return "" + utf7MailboxNames;
				}
				utf7MailboxNames = property.GetBooleanValue();
			}
			else if (property.IsNamed("AppendToMailboxDateTime")) 
			{
				if (property.IsValueless()) 
				{
					return appendDateTime;
				}
				appendDateTime = property.GetRawValue();
			}
			else if (property.IsNamed("UseAttachmentNameParam")) 
			{
				if (property.IsValueless()) 
				{
					return "" + useAttachmentNameParam;
				}
				useAttachmentNameParam = property.GetBooleanValue();
			}
			else if (property.IsNamed("AuthMechanism")) 
			{
				// The mechanism goes through SetState2, so Kerberos also turns on useSystemSspi.
				if (property.IsValueless()) 
				{
					return "" + GetState();
				}
				SetState2(property.GetIntValue());
			}
			else if (property.IsNamed("IncludeHeaders")) 
			{
				if (property.IsValueless()) 
				{
					return "" + includeHeaders;
				}
				includeHeaders = property.GetBooleanValue();
			}
			else if (property.IsNamed("FetchTextAndHeaders")) 
			{
				if (property.IsValueless()) 
				{
					return "" + fetchTextAndHeaders;
				}
				fetchTextAndHeaders = property.GetBooleanValue();
			}
			else if (property.IsNamed("SendIDCommand")) 
			{
				if (property.IsValueless()) 
				{
					return "" + sendIdCommand;
				}
				sendIdCommand = property.GetBooleanValue();
			}
			else if (property.IsNamed("CharsetAlias")) 
			{
				if (property.IsValueless()) 
				{
					return GetCharsetAliases();
				}
				SetCharsetAliases(property.GetRawValue());
			}
			else if (property.IsNamed("FetchMessageInfoResp")) 
			{
				// Setting this property parses the given text as an untagged FETCH line, which
				// fills the message fields and lists without raising events.
				if (property.IsValueless()) 
				{
					return GetLastFetchResponse();
				}
				ParseStoredFetchResponse(property.GetRawValue());
			}
			else if (property.IsNamed("MessageHeadersStringFolded")) 
			{
				if (property.IsValueless()) 
				{
					if (!foldHeaders)
					{
						return "False";
					}

					return "True";
				}
				foldHeaders = property.GetBooleanValue();
			}
			else if (property.IsNamed("IsIDLING") && property.IsValueless())
			{
				if (IsConnected()) 
				{
					if (this.currentAction == ActionIdleCommand || this.currentAction == ActionIdling) 
					{
						return "True";
					}
				}
				return "False";
			}
			else if (property.IsNamed("Profile")) 
			{
				if (property.IsValueless()) 
				{
					return profile;
				}
				SetProfile(property.GetRawValue());
			}
			else if (property.IsNamed("GmailMessageLabels")) 
			{
				if (property.IsValueless()) 
				{
					return gmailMessageLabels;
				}
				gmailMessageLabels = property.GetRawValue();
			}
			else if (property.IsNamed("GmailMessageId")) 
			{
				if (property.IsValueless()) 
				{
					return gmailMessageId;
				}
				gmailMessageId = property.GetRawValue();
			}
			else if (property.IsNamed("GmailMessageThreadId")) 
			{
				if (property.IsValueless()) 
				{
					return gmailMessageThreadId;
				}
				gmailMessageThreadId = property.GetRawValue();
			}
			else if (property.IsNamed("GmailSearchCriteriaString")) 
			{
				if (property.IsValueless()) 
				{
					return gmailSearchString;
				}
				gmailSearchString = property.GetRawValue();
			}
			else if (property.IsNamed("GmailSearchCriteriaId")) 
			{
				if (property.IsValueless()) 
				{
					return gmailSearchId;
				}
				gmailSearchId = property.GetRawValue();
			}
			else if (property.IsNamed("GmailSearchCriteriaThreadId")) 
			{
				if (property.IsValueless()) 
				{
					return gmailSearchThreadId;
				}
				gmailSearchThreadId = property.GetRawValue();
			}
			else if (property.IsNamed("GmailSearchCriteriaLabels")) 
			{
				if (property.IsValueless()) 
				{
					return gmailSearchLabels;
				}
				gmailSearchLabels = property.GetRawValue();
			}
			else if (property.IsNamed("GmailResetMessageLabels") && property.IsValueless()) 
			{
				ResetGmailLabels();
			}
			else if (property.IsNamed("GmailAddMessageLabels") && !property.IsValueless()) 
			{
				AddGmailLabels(property.GetRawValue());
			}
			else if (property.IsNamed("GmailUnsetMessageLabels") && property.IsValueless()) 
			{
				RemoveGmailLabels();
			}
			else
			{
				// These read one field of a stored message record at the property's index. The
				// index must be valid for messageInfos, which is filled by fetches and searches.
				if (property.IsNamed("GmailId") && property.IsValueless()) 
				{
					return ((RecordInfo) messageInfos.Get(property.GetIndex())).GetDetailA();
				}
				if (property.IsNamed("GmailLabels") && property.IsValueless()) 
				{
					return ((RecordInfo) messageInfos.Get(property.GetIndex())).GetDetailC();
				}
				if (property.IsNamed("GmailThreadId") && property.IsValueless()) 
				{
					return ((RecordInfo) messageInfos.Get(property.GetIndex())).GetDetailB();
				}
				return base.ApplyConfigProperty(property);
			}
			return "";
		}

		/// <summary>
		/// Starts IDLE without blocking. It selects the current mailbox, sends IDLE without
		/// waiting, and leaves currentAction at ActionIdling. Any later ExecuteAction then throws
		/// busy until StopIdle or an event handler ends the IDLE.
		/// </summary>
		public void StartIdle()
		{
			if (currentAction != 0) 
			{
				throw new PgpException(312, "Busy performing current action.");
			}
			// Recorded before RunAction(4), which connects on its own when needed, so EndIdle and
			// the finally block know whether to drop the connection.
			disconnectAfterIdle = !IsConnected();
			try
			{
				// HasCapability can run CAPABILITY, and therefore connect, when no capability list
				// has been cached yet.
				if (!HasCapability("IDLE"))
				{
					throw new PgpException(311, "The IMAP server does not support IDLE.");
				}
				RunAction(4);
				SendCommandLine("IDLE", null, null, null, false);
				SetSendEnabled(true);
				currentAction = ActionIdling;
				idleTag = StringHelper.ToInvariantString(commandTag);
			}
			finally
			{
				// Reached on both success and failure. Only when an exception left currentAction
				// short of ActionIdling is a connection opened for this IDLE closed again.
				if (currentAction != ActionIdling) 
				{
					if (IsConnected()) 
					{
						if (disconnectAfterIdle) 
						{
							try
							{
								SetConnected(false, false);
							}
							catch(PgpException)
							{
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns quietly when nothing is running. It throws while any other action, including an
		/// IDLE not yet fully started, holds currentAction, and otherwise sends DONE and waits for
		/// the tagged reply.
		/// </summary>
		public void StopIdle()
		{
			if (currentAction == 0)
				return;
			if (currentAction != ActionIdling)
				throw new PgpException(311, "IDLE has not yet started. Please wait and retry the action.");
			EndIdle(true);
		}

		public void AppendToMailbox()
		{
			RunAction(10);
		}

		public void CheckMailbox()
		{
			RunAction(ActionCheck);
		}

		public void CloseMailbox()
		{
			RunAction(14);
		}

		/// <summary>
		/// Connects and authenticates, then optionally identifies the client with an ID command
		/// sent as a raw command. A session whose profile contains "gmail" is disconnected with
		/// error 635 when the server lacks X-GM-EXT-1.
		/// </summary>
		public void ConnectAndLogin()
		{
			RunAction(2);
			if (sendIdCommand && HasCapability("ID"))
			{
				string aa = "ID (\"name\" \"IPWorksIMAP\")";
				SetRawCommand(aa);
			}
			if (profile.Contains("gmail") && !HasCapability("X-GM-EXT-1"))
			{
				Disconnect();
				throw new PgpException(635, "Gmail extensions are not supported: Connection aborted.");
			}
		}

		public void CopyToMailbox()
		{
			RunAction(11);
		}

		public void CreateMailbox()
		{
			RunAction(6);
		}

		public void DeleteMailbox()
		{
			RunAction(7);
		}

		public void MarkDeleted()
		{
			RunAction(ActionMarkDeleted);
		}

		public void DeleteAcl(string userName)
		{
			aclUser = userName;
			RunAction(ActionDeleteAcl);
		}

		public void GetAcl()
		{
			RunAction(ActionGetAcl);
		}

		public void SetAcl(string userName, string rights)
		{
			aclUser = userName;
			aclRights = rights;
			RunAction(ActionSetAcl);
		}

		/// <summary>
		/// Runs a search with fetching turned off and returns the text after the second space of
		/// the untagged reply. For example "* SEARCH 2 5 9" gives "2 5 9", and "* SEARCH" gives "".
		/// The finally block turns fetching back on.
		/// </summary>
		private string SimpleSearch()
		{
			skipFetchAfterSearch = true;
			try
			{
				SearchMessages(searchCriteria);
				int aa = searchResponse.IndexOf(" ", StringComparison.Ordinal);
				if (aa == - 1)
				{
					return "";
				}
				aa = searchResponse.IndexOf(" ", aa + 1, StringComparison.Ordinal);
				if (aa == - 1)
				{
					return "";
				}
				return StringHelper.Substring(searchResponse, aa + 1);
			}
			finally
			{
				skipFetchAfterSearch = false;
			}
		}

		/// <summary>
		/// Runs LOGOUT and then drops the connection. When not connected the action sends nothing.
		/// </summary>
		public override void Disconnect()
		{
			RunAction(3);
		}

		public void ExamineMailbox()
		{
			RunAction(5);
		}

		public void Expunge()
		{
			RunAction(13);
		}

		public void FetchHeaders()
		{
			RunAction(ActionFetchHeaders);
		}

		public void FetchMessageInfo()
		{
			// Charsets left over from an earlier message are cleared, so ParseBodyResponse does
			// not pick a stale one for a later body fetch.
			bodyCharset = "";
			partCharset = "";
			RunAction(ActionFetchInfo);
		}

		/// <summary>
		/// Fetches one body part into the local file, stream or messageData. With fetchParts set it
		/// first reads the part's MIME headers, so WriteBodyLine knows the encoding and
		/// ParseBodyResponse the charset.
		/// </summary>
		public void SaveToFile(string partNumber)
		{
			// The check applies only when a file name is set, and it runs before any server
			// command.
			if (!overwrite && base.FileName.Length > 0 && (new FilePath(base.FileName)).Exists())
			{
				throw new PgpException(318, "LocalFile already exists and Overwrite is False.");
			}
			SetPartId(partNumber);
			if (fetchParts) 
			{
				partTransferEncoding = "";
				partCharset = "";
				RunAction(ActionFetchPartMime);
			}
			try
			{
				// With includeHeaders the part's MIME headers are written first. The file is
				// opened here and not in ParseBodyResponse, so the body follows the headers in the
				// same file.
				if (CleanSession() && includeHeaders) 
				{
					try
					{
						if (base.FileName.Length != 0) 
						{
							OpenFileForWrite(0);
						}
					}
					catch (PgpException x)
					{
						// An open failure is recorded and reported but not thrown, so the fetch
						// still runs.
						SetLastException(x);
						ReportError(x);
					}
					ExecuteAction(ActionFetchMimeHeaders, partNumber);
				}
				RunAction(ActionFetchPart);
			}
			finally
			{
				// Closes the local file even when a fetch throws. ExecuteAction also closes it
				// after each part or text fetch.
				base.CloseLocalFile();
			}
		}

		/// <summary>
		/// Fetches the message text into the local file, stream or messageData. With includeHeaders
		/// the headers are fetched first and written ahead of the text, unless fetchTextAndHeaders
		/// makes one fetch return the whole message.
		/// </summary>
		public void FetchToFile()
		{
			if (!overwrite && base.FileName.Length > 0 && (new FilePath(base.FileName)).Exists())
			{
				throw new PgpException(318, "LocalFile already exists and Overwrite is False.");
			}
			try
			{
				if (CleanSession() && includeHeaders) 
				{
					try
					{
						if (base.FileName.Length != 0) 
						{
							OpenFileForWrite(0);
						}
					}
					catch (PgpException x)
					{
						SetLastException(x);
						ReportError(x);
					}
					if (!fetchTextAndHeaders) 
					{
						RunAction(ActionFetchHeaders);
					}
				}
				RunAction(ActionFetchText);
			}
			finally
			{
				base.CloseLocalFile();
			}
		}

		public void ListAllMailboxes()
		{
			RunAction(ActionList);
		}

		public void ListSubscribedMailboxes()
		{
			RunAction(ActionListSubscribed);
		}

		public string NormalizeDate(string date)
		{
			return SyndicationDate.NormalizeToLocal(date);
		}

		public void MoveToMailbox()
		{
			RunAction(ActionMove);
		}

		public void Noop()
		{
			RunAction(1);
		}

		public void RenameMailbox(string newName)
		{
			newMailboxName = newName;
			RunAction(8);
		}

		public void ReplaceFlags()
		{
			RunAction(ActionSetFlags);
		}

		public void SearchMessages(string criteria)
		{
			// A null criteria becomes an empty string, which the search branch sends as an empty
			// quoted argument or, for SORT, as "ALL".
			searchCriteria = (criteria != null ? criteria : "") + "";
			RunAction(9);
		}

		public void SelectMailbox()
		{
			RunAction(4);
		}

		public void AddFlags(string flags)
		{
			messageFlags = flags;
			RunAction(ActionAddFlags);
		}

		public void Subscribe()
		{
			RunAction(ActionSubscribe);
		}

		public void RemoveFlags()
		{
			RunAction(ActionRemoveFlags);
		}

		public void Unsubscribe()
		{
			RunAction(ActionUnsubscribe);
		}

		public void ApplyRequest(ByteStream2 stream)
		{
			// With a stream attached, FileName is cleared so later fetches write to the stream and
			// the overwrite checks are skipped.
			SetLocalStream(stream);
			if (LocalStream != null) 
			{
				base.FileName = "";
			}
		}

		public void FetchPartHeaders(string partNumber)
		{
			ExecuteAction(ActionFetchMimeHeaders, partNumber);
		}

		public bool IsPeekEnabled()
		{
			return peek;
		}

		public void SetPeekEnabled(bool enabled)
		{
			peek = enabled;
		}

		public string GetAuthorizationIdentity()
		{
			return authorizationIdentity;
		}

		public void SetAuthorizationIdentity(string identity)
		{
			authorizationIdentity = identity;
		}

		public int GetCommandState()
		{
			return currentAction;
		}

		public void SetPartOffset(long offset)
		{
			partOffset = offset;
		}

		public long GetPartOffset()
		{
			return partOffset;
		}

		public void SetPartEnd(long endOffset)
		{
			partEnd = endOffset;
		}

		public long GetPartEnd()
		{
			return partEnd;
		}

		public void SetGmailUpdateKey(string key)
		{
			gmailUpdateKey = key;
		}

		public void SetGmailUpdateValue(string value)
		{
			gmailUpdateValue = value;
		}

		public void SetRawCommand(string command)
		{
			rawCommand = (command != null ? command : "") + "";
			// With enableIdle a raw IDLE becomes ActionIdleCommand. That call blocks with no
			// timeout until IDLE completes, and a second action call from another thread sends
			// DONE instead of running.
			if (enableIdle && StringHelper.EqualsIgnoreCase(command, "IDLE")) 
			{
				RunAction(ActionIdleCommand);
			}
			else
			{
				RunAction(ActionRawCommand);
			}
		}

		public string GetCurrentMailbox()
		{
			return mailbox;
		}

		public void SetCurrentMailbox(string mailboxName)
		{
			// Null becomes an empty string; any other value is kept unchanged.
			mailbox = mailboxName != null ? mailboxName : "" + "";
		}

		public string GetMailboxFlags()
		{
			return mailboxFlags;
		}

		public NamedReference GetRecipient(int index) {
			EnsureRecipient(index);
			return (NamedReference) recipients.Get(index);
		}

		/// <summary>
		/// Throws for an index outside the list and lazily fills a null slot with an empty
		/// NamedReference, so GetRecipient never returns null.
		/// </summary>
		internal void EnsureRecipient(int index) {
			if (index < 0 || index >= recipients.GetCount()) 
			{
				throw new PgpException(202, "Invalid RecipientIndex.");
			}
			if (recipients.Get(index) == null) 
			{
				recipients.Set(new NamedReference(), index);
			}
		}

		public ObjectList GetRecipients() {
			return recipients;
		}

		/// <summary>
		/// Joins only the recipients of kind 0 (envelope To); the next method joins kind 1 (Cc).
		/// </summary>
		public string GetRecipientListPrimary() {
			return ListTokenizer.JoinValues(recipients, 0);
		}

		public string GetRecipientListSecondary() {
			return ListTokenizer.JoinValues(recipients, 1);
		}

		public int GetRecipientCount() {
			return recipients.GetCount();
		}

		/// <summary>
		/// Negative counts are ignored. A smaller count truncates the list, and a larger one
		/// appends empty NamedReference entries.
		/// </summary>
		public void SetRecipientCount(int count) {
			if (count >= 0) 
			{
				if (count <= recipients.GetCount()) 
				{
					recipients.SetCount(count);
					return;
				}
				for (int ab = recipients.GetCount(); ab < count; ab++) 
				{
					recipients.Add(new NamedReference());
				}
			}
		}

		public ObjectList GetGmailMessages() {
			return messageInfos;
		}

		public int GetGmailMessageCount() {
			return messageInfos.GetCount();
		}

		public ObjectList GetAttachmentParts() {
			return messageParts;
		}

		public int GetAttachmentPartCount() {
			return messageParts.GetCount();
		}

		public TriPartValue GetMailbox(int index) {
			EnsureMailbox(index);
			return (TriPartValue) mailboxes.Get(index);
		}

		/// <summary>
		/// Same bounds check and lazy fill as EnsureRecipient, for the mailbox list.
		/// </summary>
		internal void EnsureMailbox(int index) {
			if (index < 0 || index >= mailboxes.GetCount()) 
			{
				throw new PgpException(202, "Invalid MailboxIndex.");
			}
			if (mailboxes.Get(index) == null) 
			{
				mailboxes.Set(new TriPartValue(), index);
			}
		}

		public ObjectList GetMailboxes() {
			return mailboxes;
		}

		public int GetMailboxCount() {
			return mailboxes.GetCount();
		}

		public void SetMailboxCount(int count) {
			if (count >= 0) 
			{
				if (count <= mailboxes.GetCount()) 
				{
					mailboxes.SetCount(count);
					return;
				}
				for (int ab = mailboxes.GetCount(); ab < count; ab++) 
				{
					mailboxes.Add(new TriPartValue());
				}
			}
		}

		public int GetPort()
		{
			return GetRemotePort();
		}

		public void SetPort(int port)
		{
			SetRemotePort(port);
		}

		public string GetHost()
		{
			return GetRemoteHost();
		}

		public void SetHost(string host)
		{
			SetRemoteHost(host);
		}

		public string GetTransferEncoding()
		{
			return transferEncoding;
		}

		public string GetContentTypeName()
		{
			return contentType;
		}

		public int GetExists()
		{
			return existsCount;
		}

		public string GetEnvelopeDate()
		{
			return envelopeDate;
		}

		public string GetInternalDate()
		{
			return internalDate;
		}

		public string GetMessageFlags()
		{
			return messageFlags;
		}

		public void SetMessageFlags(string flags)
		{
			messageFlags = flags != null ? flags : "" + "";
		}

		public string GetFromList()
		{
			return fromList;
		}

		public ObjectList GetHeaderFields()
		{
			return headers;
		}

		public string GetHeaders()
		{
			return FormatHeaders(foldHeaders);
		}

		public void SetEnvelopeHeaders(string headerText)
		{
			HeaderBlock.ParseInto(headers, headerText);
		}

		public string GetMessageUid()
		{
			return messageUid;
		}

		public string GetInReplyTo()
		{
			return inReplyTo;
		}

		public string GetEnvelopeMessageIdValue()
		{
			return envelopeMessageId;
		}

		public string GetReplyToList()
		{
			return replyToList;
		}

		public string GetSenderList()
		{
			return senderList;
		}

		public string GetMessageSet()
		{
			return messageSet;
		}

		/// <summary>
		/// A new or null message set clears both transfer encodings, because they describe the
		/// previously fetched message. The same set keeps them. Null is stored as an empty string.
		/// </summary>
		public void SetMessageSet(string sequenceSet)
		{
			if (sequenceSet == null || !sequenceSet.Equals(messageSet)) 
			{
				transferEncoding = partTransferEncoding = "";
			}
			messageSet = sequenceSet != null ? sequenceSet : "" + "";
		}

		public long GetMessageSize()
		{
			return messageSize;
		}

		public string GetSubject()
		{
			return envelopeSubject;
		}

		/// <summary>
		/// Decodes the body with messageCharset after alias mapping, or with the Configuration
		/// charset when none was found. On any decode failure it reports the error through
		/// WriteTokenCode and decodes with a null charset.
		/// </summary>
		public string GetMessageData()
		{
			try
			{
				if (!messageCharset.Equals(""))
				{
					return StringHelper.Decode(messageData.ToByteArray(), ResolveCharsetAlias(messageCharset));
				}
				return Configuration.Decode(messageData.ToByteArray());
			} catch (Exception ex) {
				PgpException fVE = new PgpException(ex);
				WriteTokenCode(fVE.GetErrorCode(), fVE.GetErrorMessage());
				return StringHelper.Decode(messageData.ToByteArray(), null);
			}
		}

		/// <summary>
		/// The text is encoded with the Configuration charset and messageCharset is cleared, so
		/// GetMessageData decodes it back with the same charset.
		/// </summary>
		public void SetMessageData(string data)
		{
			string text = (data != null ? data : "" + "");
			messageData.Load(Configuration.GetBytes(text));
			messageCharset = "";
		}

		/// <summary>
		/// Turning part fetching on or off also sets automatic decoding of the message text to the
		/// same value.
		/// </summary>
		public void SetFetchParts(bool enabled)
		{
			fetchParts = enabled;
			autoDecodeText = enabled;
		}

		public bool IsFetchPartsEnabled()
		{
			return fetchParts;
		}

		public void SetDecodeHeaders(bool enabled)
		{
			decodeHeaders = enabled;
		}

		public bool GetDecodeHeaders()
		{
			return decodeHeaders;
		}

		public bool IsOverwriteEnabled()
		{
			return overwrite;
		}

		public void SetOverwrite(bool enabled)
		{
			overwrite = enabled;
		}

		public bool IsHeaderFolding()
		{
			return foldHeaders;
		}

		public void SetHeaderFolding(bool enabled)
		{
			foldHeaders = enabled;
		}

		public string GetPartId()
		{
			return partId;
		}

		public void SetPartId(string partNumber)
		{
			partId = partNumber != null ? partNumber : "" + "";
		}

		public string GetPassword()
		{
			return password;
		}

		public void SetPassword(string value)
		{
			password = value != null ? value : "" + "";
		}

		public int GetRecentCount()
		{
			return recentCount;
		}

		public string GetSortCriteria()
		{
			return sortCriteria;
		}

		/// <summary>
		/// Strips enclosing parentheses repeatedly, since ExecuteAction and ApplySort add their
		/// own. "((DATE))" becomes "(DATE)" and then "DATE". An opening parenthesis without a
		/// closing one is dropped alone, so "(DATE" gives "DATE" and "()" gives "".
		/// </summary>
		public void SetSortCriteria(string criteria)
		{
			if (criteria == null)
			{
				criteria = "";
			}
			while (criteria.StartsWith("(", StringComparison.Ordinal))
			{
				int endIndex = criteria.Length;
				if (criteria[endIndex - 1] == ')')
				{
					endIndex--;
				}
				criteria = StringHelper.Substring(criteria, 1, endIndex);
			}
			sortCriteria = criteria;
		}

		public bool IsUseUid()
		{
			return useUid;
		}

		public string GetUidValidity()
		{
			return uidValidity;
		}

		public void SetUseUid(bool enabled)
		{
			useUid = enabled;
		}

		public string GetUser()
		{
			return user;
		}

		public void SetUser(string value)
		{
			user = value != null ? value : "" + "";
		}

		public string GetGmailMessageId()
		{
			return gmailMessageId;
		}

		public void SetGmailMessageId(string messageId)
		{
			gmailMessageId = messageId;
		}

		public string GetGmailMessageLabels()
		{
			return gmailMessageLabels;
		}

		public void SetGmailMessageLabels(string labels)
		{
			gmailMessageLabels = labels;
		}

		public string GetGmailMessageThreadId()
		{
			return gmailMessageThreadId;
		}

		public void SetGmailMessageThreadId(string threadId)
		{
			gmailMessageThreadId = threadId;
		}

		public string GetGmailSearchCriteriaId()
		{
			return gmailSearchId;
		}

		public void SetGmailSearchCriteriaId(string messageId)
		{
			gmailSearchId = messageId;
		}

		public string GetGmailSearchCriteriaString()
		{
			return gmailSearchString;
		}

		public void SetGmailSearchCriteriaString(string criteria)
		{
			gmailSearchString = criteria;
		}

		public string GetGmailSearchCriteriaThreadId()
		{
			return gmailSearchThreadId;
		}

		public void SetGmailSearchCriteriaThreadId(string threadId)
		{
			gmailSearchThreadId = threadId;
		}

		public string GetGmailSearchCriteriaLabels()
		{
			return gmailSearchLabels;
		}

		public void SetGmailSearchCriteriaLabels(string labels)
		{
			gmailSearchLabels = labels;
		}

		protected internal override int GetCharsetMode() {
			return 0;
		}

		/// <summary>
		/// Reads one complete server response into ResponseText. For text and part fetches it reads
		/// a single line, because ParseBodyResponse reads the literal lines itself. Otherwise each
		/// line ending in "{n}" is followed by n literal bytes and then more of the response, all
		/// joined with CRLF after the announcing line.
		/// </summary>
		internal override void WaitForResponse()
		{
			try
			{
				// Marks a read in progress on the transport; the finally block clears it even when
				// reading throws.
				Transport.SetConnectPending(true);
				if (currentAction == ActionFetchText || currentAction == ActionFetchPart) 
				{
					base.WaitForResponse();
					return;
				}
				TextBuffer2 fZw = new TextBuffer2();
				while (true)
				{
					base.WaitForResponse();
					fZw.AppendText(ResponseText);
					if (!ResponseText.EndsWith("}", StringComparison.Ordinal)) 
					{
						break;
					}
					// The digits between the last "{" and the closing "}" give the literal size.
					// For "* 1 FETCH (BODY[HEADER] {342}" that is 342; int.Parse throws when the
					// braces hold anything but a number.
					int lengthStart = ResponseText.LastIndexOf("{", StringComparison.Ordinal) + 1;
					int literalLength = int.Parse(ResponseText.Substring(lengthStart, ResponseText.Length - 1 - lengthStart));
					fZw.AppendText("\r\n");
					// Fetch-info responses skip the count and total events, so large BODYSTRUCTURE
					// literals do not raise transfer progress.
					ProgressTrackers[1].Total = literalLength;
					if (literalLength > 0) 
					{
						if (currentAction != ActionFetchInfo) 
						{
							ForwardLimit(1);
						}
						// Raw literal bytes may contain CRLF, so line framing is switched off
						// while reading them and restored afterwards.
						SetRawSocketData(SecurityProvider.EmptyBytes);
						lock (SyncLock)
						{
							int received = 0;
							while (received < literalLength)
							{
								int toRead = literalLength - received;
								// Each read asks for at most the remaining literal bytes, capped
								// by GetMaxLineLength(). For example, 342 bytes left with a cap of 256 reads 256
								// and then 86.
								toRead = Math.Min(toRead, GetMaxLineLength());
								// The receive limit makes OnDataReceived count incoming bytes down
								// and stop receiving once this chunk has arrived.
								Transport.SetReceiveLimit(toRead);
								SetSendEnabled(true);
								GetSyncLock();
								// When the wait returns with an empty buffer the loop simply tries
								// again; only received bytes advance the count.
								if (ReceiveBuffer.GetLength() > 0) 
								{
									int chunkLength = Math.Min(toRead, ReceiveBuffer.GetLength());
									received += chunkLength;
									string text = StringHelper.ToText(ReceiveBuffer.Slice(0, chunkLength));
									ReceiveBuffer.Remove(0, chunkLength);
									if (currentAction != ActionFetchInfo) 
									{
										OnTransferProgress(1, received, text);
									}
									fZw.AppendText(text);
								}
							}
							SetSendEnabled(false);
						}
						if (currentAction != ActionFetchInfo) 
						{
							ForwardCount(1);
						}
						Transport.SetReceiveLimit(0);
						SetRawSocketData(SecurityProvider.CrLfBytes);
					}
				}
				ResponseText = fZw.ToText();
			}
			finally
			{
				Transport.SetConnectPending(false);
			}
		}

		/// <summary>
		/// Any parse failure, including null, non-digit text or overflow, yields 0; ParseLong2
		/// below behaves the same.
		/// </summary>
		internal static int ParseInt2(string text)
		{
			try
			{
				return int.Parse(text);
			} catch (Exception) {
				return 0;
			}
		}

		internal static long ParseLong2(string text)
		{
			try
			{
				return long.Parse(text);
			} catch (Exception) {
				return 0;
			}
		}

		/// <summary>
		/// Scans a body parameter list of alternating name and value tokens and returns the decoded
		/// value for a case-insensitive name match. For ("CHARSET" "utf-8" "NAME" "a.txt") and
		/// "NAME" it returns "a.txt"; no match or a trailing name without a value gives "".
		/// </summary>
		private string GetBodyParameter(byte[] parameterList, string name)
		{
			TokenReader2 xNA = new TokenReader2(parameterList, true);
			while (xNA.HasMore())
			{
				string text = DecodeText(xNA.ReadValue());
				if (!xNA.HasMore()) 
				{
					return "";
				}
				string paramValue = DecodeText(xNA.ReadValue());
				if (StringHelper.EqualsIgnoreCase(text, name)) 
				{
					return DecodeHeaderValue(paramValue);
				}
			}
			return "";
		}

		/// <summary>
		/// Skips the leading child-part tokens, which start with '(' (byte 40), and returns the
		/// first other token unescaped. In a multipart body structure this is the subtype, such as
		/// "mixed".
		/// </summary>
		private string GetMultipartSubtype(byte[] body)
		{
			byte[] token = null;
			ByteBuffer2 fVC = new ByteBuffer2();
			TokenReader2 xNA = new TokenReader2(body, true);
			while (xNA.HasMore() && (token == null || token[0] == 40))
			{
				token = xNA.ReadToken(false);
			}
			if (token != null) 
			{
				TokenReader2.CopyUnescaped(token, 0, fVC);
			}
			return fVC.ToText();
		}

		/// <summary>
		/// Uses the Configuration charset when one is set, and StringHelper.ToText otherwise.
		/// </summary>
		private string DecodeText(byte[] data)
		{
			if (Configuration.GetCharset().Length > 0)
			{
				return Configuration.GetString(data, 0, data.Length);
			}
			else
			{
				return StringHelper.ToText(data);
			}
		}

		/// <summary>
		/// Handles untagged SELECT, EXAMINE, NOOP and IDLE lines: "* FLAGS (...)" sets the mailbox
		/// flags, "* 23 EXISTS" and "* 5 RECENT" the counters. "* OK [UIDVALIDITY 123] ..." stores
		/// the text between the keyword and "]", here "123".
		/// </summary>
		private void ParseSelectResponse()
		{
			TokenReader2 xNA = new TokenReader2(StringHelper.FromHexString(ResponseText));
			xNA.ReadValue();
			string text = DecodeText(xNA.ReadValue());
			string secondToken = DecodeText(xNA.ReadValue());
			if (StringHelper.EqualsIgnoreCase(text, "FLAGS")) 
			{
				mailboxFlags = secondToken;
			}
			else
			{
				if (StringHelper.EqualsIgnoreCase(secondToken, "EXISTS")) 
				{
					existsCount = ParseInt2(text);
				}
				else
				{
					if (StringHelper.EqualsIgnoreCase(secondToken, "RECENT")) 
					{
						recentCount = ParseInt2(text);
					}
					else
					{
						if (StringHelper.EqualsIgnoreCase(text, "OK")) 
						{
							// The keyword is found case-insensitively in a lowered copy, and its
							// index is then applied to the original text.
							int valueStart = ResponseText.ToLower(CultureInfo.InvariantCulture).IndexOf("uidvalidity", StringComparison.Ordinal);
							if (valueStart == - 1) 
							{
								return;
							}
							valueStart += "uidvalidity".Length;
							int valueEnd = ResponseText.IndexOf("]", valueStart, StringComparison.Ordinal);
							if (valueEnd == - 1) 
							{
								return;
							}
							uidValidity = ResponseText.Substring(valueStart, valueEnd - valueStart).Trim();
						}
					}
				}
			}
		}

		/// <summary>
		/// Each untagged "* LIST (attributes) delimiter name" line is reported through
		/// OnMailboxListed, with the name converted from UTF-7 when enabled. Count updates such as
		/// EXISTS are skipped.
		/// </summary>
		private void ParseListResponse()
		{
			if (IsUntaggedUpdate()) 
			{
				return;
			}
			TokenReader2 xNA = new TokenReader2(StringHelper.FromHexString(ResponseText));
			xNA.ReadValue();
			xNA.ReadValue();
			string text = DecodeText(xNA.ReadValue());
			string aa = DecodeText(xNA.ReadValue());
			string ab = DecodeMailboxName(DecodeText(xNA.ReadValue()));
			OnMailboxListed(ab, aa, text);
		}

		/// <summary>
		/// Parses "a=b,c=d" into the flat pair array [a, b, c, d]. An entry without "=" maps its
		/// non-empty name to "". Empty input or input without any "=" clears all aliases.
		/// </summary>
		private void SetCharsetAliases(string aliases)
		{
			if (StringHelper.IsEmpty(aliases) || aliases.IndexOf("=", StringComparison.Ordinal) == - 1)
			{
				charsetAliases = null;
				return;
			}
			string[] pairs = StringHelper.Split(aliases, ",", true, false);
			charsetAliases = new string[pairs.Length * 2];
			for (int ab = 0; ab < pairs.Length; ab++)
			{
				string[] parts = StringHelper.Split(pairs[ab], "=", true, false);
				if (parts.Length == 2 || parts.Length == 1 && !StringHelper.IsEmpty(parts[0]))
				{
					charsetAliases[ab * 2] = parts[0];
					charsetAliases[ab * 2 + 1] = parts.Length > 1 ? parts[1] : "";
				}
			}
		}

		/// <summary>
		/// Rebuilds the "alias=target" list from the pair array; entries with an empty alias add no
		/// pair.
		/// </summary>
		private string GetCharsetAliases()
		{
			if (charsetAliases == null || charsetAliases.Length < 2)
			{
				return "";
			}
			string text = "";
			for (int aa = 0; aa < charsetAliases.Length - 1; aa += 2)
			{
				if (text.Length > 0)
				{
					text += ",";
				}
				if (!StringHelper.IsEmpty(charsetAliases[aa]))
				{
					text += charsetAliases[aa];
					text += "=";
					text += charsetAliases[aa + 1];
				}
			}
			return text;
		}

		/// <summary>
		/// Parses a caller-supplied FETCH line with events switched off, as the
		/// FetchMessageInfoResp property needs. The finally block restores events even when parsing
		/// throws. Lists such as messageInfos still grow.
		/// </summary>
		private void ParseStoredFetchResponse(string response)
		{
			suppressEvents = true;
			try
			{
				ParseFetchResponse(response);
			}
			finally
			{
				suppressEvents = false;
			}
		}

		private string GetLastFetchResponse()
		{
			return lastFetchResponse;
		}

		/// <summary>
		/// Exact, case-sensitive match on alias names; the first matching pair wins, and an
		/// unmatched or null charset is returned unchanged.
		/// </summary>
		private string ResolveCharsetAlias(string charset)
		{
			if (charsetAliases == null || charsetAliases.Length < 2 || charset == null)
			{
				return charset;
			}
			for (int ab = 0; ab < charsetAliases.Length - 1; ab += 2)
			{
				if (charset.Equals(charsetAliases[ab]))
				{
					return charsetAliases[ab + 1];
				}
			}
			return charset;
		}

		/// <summary>
		/// An IMAP address is (name route mailbox host). The route is skipped and the address is
		/// built as mailbox@host, with the display name decoded like a header value.
		/// </summary>
		private NamedReference ParseAddress(byte[] address)
		{
			TokenReader2 xNA = new TokenReader2(address, true);
			string text = DecodeText(xNA.ReadValue());
			string aa2 = DecodeHeaderValue(text);
			xNA.ReadValue();
			string ab = DecodeText(xNA.ReadValue()) + "@" + DecodeText(xNA.ReadValue());
			return new NamedReference(aa2, ab, "", 0);
		}

		/// <summary>
		/// Formats each address in a list and joins them with ", ". NIL and "()" both give "", and
		/// reading stops at the first empty token.
		/// </summary>
		private string FormatAddressList(byte[] addressList)
		{
			addressList = EmptyIfNil(addressList);
			if (addressList.Length == 0 || (addressList.Length == 2 && addressList[0] == 40 && addressList[1] == 41))
			{
				return "";
			}
			TokenReader2 xNA = new TokenReader2(addressList, true);
			byte[] address = xNA.ReadToken(false);
			TextBuffer2 fZw = new TextBuffer2(ParseAddress(address).Format());
			while ((address = xNA.ReadToken(false)).Length != 0)
			{
				fZw.AppendText(", ").AppendText(ParseAddress(address).Format());
			}
			return fZw.ToText();
		}

		/// <summary>
		/// Same walk as FormatAddressList, but it returns the NamedReference objects for the
		/// recipient list.
		/// </summary>
		private ObjectList ParseAddressList(byte[] addressList)
		{
			ObjectList fLE = new ObjectList();
			addressList = EmptyIfNil(addressList);
			if (addressList.Length == 0 || (addressList.Length == 2 && addressList[0] == 40 && addressList[1] == 41))
			{
				return fLE;
			}
			TokenReader2 xNA = new TokenReader2(addressList, true);
			byte[] address = xNA.ReadToken(false);
			fLE.AddItem(ParseAddress(address));
			while ((address = xNA.ReadToken(false)).Length != 0)
			{
				fLE.AddItem(ParseAddress(address));
			}
			return fLE;
		}

		/// <summary>
		/// Reads the envelope fields in the standard order: date, subject, from, sender, reply-to,
		/// to, cc, bcc, in-reply-to and message-id. To, Cc and Bcc are appended to recipients as
		/// kinds 0, 1 and 2, while the other address lists become formatted strings.
		/// </summary>
		private void ParseEnvelope(byte[] envelope)
		{
			TokenReader2 xNA = new TokenReader2(envelope, true);
			envelopeDate = EmptyIfNil(DecodeText(xNA.ReadValue()));
			envelopeSubject = DecodeHeaderValue(DecodeText(xNA.ReadValue()));
			fromList = FormatAddressList(xNA.ReadToken(false));
			senderList = FormatAddressList(xNA.ReadToken(false));
			replyToList = FormatAddressList(xNA.ReadToken(false));
			ObjectList fLE = ParseAddressList(xNA.ReadToken(false));
			for (int i = 0; i < fLE.GetCount(); i++)
			{
				NamedReference xhV = (NamedReference) fLE.Get(i);
				xhV.SetKind(0);
				recipients.Add(xhV);
			}
			ObjectList fLE2 = ParseAddressList(xNA.ReadToken(false));
			for (int j = 0; j < fLE2.GetCount(); j++)
			{
				NamedReference xhV2 = (NamedReference) fLE2.Get(j);
				xhV2.SetKind(1);
				recipients.Add(xhV2);
			}
			ObjectList fLE3 = ParseAddressList(xNA.ReadToken(false));
			for (int k = 0; k < fLE3.GetCount(); k++)
			{
				NamedReference xhV3 = (NamedReference) fLE3.Get(k);
				xhV3.SetKind(2);
				recipients.Add(xhV3);
			}
			inReplyTo = EmptyIfNil(DecodeText(xNA.ReadValue()));
			envelopeMessageId = EmptyIfNil(DecodeText(xNA.ReadValue()));
		}

		private bool IsUntaggedUpdate()
		{
			return IsUntaggedUpdate("");
		}

		/// <summary>
		/// Reports whether the current line is a count update rather than data. EXISTS and RECENT
		/// also update their counters. Those two and EXPUNGE match case-insensitively, while
		/// extraKeywords uses a case-sensitive substring test, so "FETCH" matches "* 3 FETCH (FLAGS
		/// ...)".
		/// </summary>
		private bool IsUntaggedUpdate(string extraKeywords)
		{
			TokenReader2 xNA = new TokenReader2(StringHelper.FromHexString(ResponseText));
			xNA.ReadValue();
			string text = DecodeText(xNA.ReadValue());
			string keyword = DecodeText(xNA.ReadValue());
			if (StringHelper.EqualsIgnoreCase(keyword, "EXISTS"))
			{
				existsCount = ParseInt2(text);
				return true;
			}
			else
			{
				if (StringHelper.EqualsIgnoreCase(keyword, "RECENT"))
				{
					recentCount = ParseInt2(text);
					return true;
				}
				else
				{
					if (StringHelper.EqualsIgnoreCase(keyword, "EXPUNGE"))
					{
						return true;
					}
					if (!StringHelper.IsEmpty(extraKeywords) && extraKeywords.IndexOf(keyword, StringComparison.Ordinal) >= 0)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Rebuilds messageParts from a BODY or BODYSTRUCTURE value. A multipart body numbers its
		/// top-level parts 1, 2, and so on. A single-part body fills contentType, bodyCharset,
		/// transferEncoding and the sizes from type, subtype, parameters, id, description, encoding
		/// and size.
		/// </summary>
		private void ParseBodyStructure(byte[] body)
		{
			TokenReader2 xNA = new TokenReader2(body, true);
			messageParts.Clear();
			byte[] token = xNA.ReadToken(false);
			if (token.Length != 0 && token[0] == 40)
			{
				string text = GetMultipartSubtype(body);
				contentType = "multipart/" + text;
				int i = 1;
				while (token.Length != 0 && token[0] == 40)
				{
					ParseBodyPart(token, "" + i++, text);
					token = xNA.ReadToken(false);
				}
			}
			else
			{
				contentType = DecodeText(token) + "/" + DecodeText(xNA.ReadValue());
				bodyCharset = GetBodyParameter(xNA.ReadValue(), "CHARSET");
				xNA.ReadValue();
				xNA.ReadValue();
				transferEncoding = DecodeText(xNA.ReadValue());
				token = xNA.ReadValue();
				// When the server lists BODYSTRUCTURE after RFC822.SIZE, a single-part message
				// ends up with the body size from BODYSTRUCTURE in messageSize.
				messageSize = (messageSizeLong = ParseLong2(DecodeText(token)));
			}
		}

		/// <summary>
		/// Reports one body part and recurses into nested ones, numbering children of "2" as "2.1",
		/// "2.2", and so on. Multipart containers report no part of their own, only their children.
		/// </summary>
		private void ParseBodyPart(byte[] body, string partNumber, string parentSubtype) {
			TokenReader2 xNA = new TokenReader2(body, true);
			byte[] token = xNA.ReadToken(false);
			if (token.Length != 0 && token[0] == 40)
			{
				string text = GetMultipartSubtype(body);
				int childIndex = 1;
				while (token.Length != 0 && token[0] == 40)
				{
					// Top-level containers pass an empty number, so their children are numbered
					// "1", "2" and not ".1".
					string aa2 = ((partNumber.Length != 0) ? (partNumber + ".") : partNumber);
					ParseBodyPart(token, aa2 + childIndex++, text);
					token = xNA.ReadToken(false);
				}
				return;
			}
			string mediaType = DecodeText(token).ToLower(CultureInfo.InvariantCulture) + "/" + DecodeText(xNA.ReadValue()).ToLower(CultureInfo.InvariantCulture);
			byte[] paramList = xNA.ReadValue();
			string aa3 = DecodeText(paramList);
			string contentId = EmptyIfNil(DecodeText(xNA.ReadValue()));
			xNA.ReadValue();
			string encoding = DecodeText(xNA.ReadValue());
			long size = ParseLong2(DecodeText(xNA.ReadValue()));
			byte[] disposition = SecurityProvider.EmptyBytes;
			// For an embedded message the inner body structure follows the envelope. If that inner
			// structure is not multipart, its sole part is numbered partNumber + ".1"; otherwise its
			// children take partNumber as their prefix.
			if (StringHelper.EqualsIgnoreCase(mediaType, "message/rfc822"))
			{
				// Skips the embedded envelope, keeps the inner body structure, skips the line
				// count and, when present, the MD5 field before reading the disposition.
				xNA.ReadValue();
				byte[] bytes = xNA.ReadToken(false);
				xNA.ReadValue();
				if (xNA.HasMore()) 
				{
					xNA.ReadValue();
				}
				if (xNA.HasMore()) 
				{
					disposition = EmptyIfNil(xNA.ReadValue());
				}
				OnMessagePart(partNumber, size, mediaType, "", encoding, aa3, parentSubtype, contentId, DecodeText(disposition));
				if (bytes.Length != 0)
				{
					string childPartNumber;
					// Byte 40 is '('. A second '(' right after the opening one marks a multipart
					// inner body.
					if (bytes.Length > 1 && bytes[1] != 40)
					{
						childPartNumber = partNumber + ".1";
					}
					else
					{
						childPartNumber = partNumber;
					}
					ParseBodyPart(bytes, childPartNumber, "");
				}
				return;
			}

			// Strips the outer parentheses from the parameter list so GetBodyParameter sees bare
			// name and value tokens. For a NIL parameter list the result has one byte.
			byte[] paramContents = SecurityProvider.EmptyBytes;
			if (paramList.Length - 2 >= 0)
			{
				paramContents = new byte[paramList.Length - 2];
				SystemUtils.CopyElements(paramList, 1, paramContents, 0, (paramList.Length - 2));
			}
			// Text parts have an extra line-count field, which is skipped before the optional MD5
			// and disposition fields.
			if (mediaType.StartsWith("text/", StringComparison.Ordinal)) 
			{
				xNA.ReadValue();
			}
			if (xNA.HasMore()) 
			{
				xNA.ReadValue();
			}
			if (xNA.HasMore()) 
			{
				disposition = EmptyIfNil(xNA.ReadValue());
			}
			string fileName = GetBodyParameter(paramContents, "NAME");
			// Without useAttachmentNameParam, a disposition filename always replaces the NAME
			// parameter. With it, the disposition is searched only when NAME is empty and a
			// disposition exists.
			if (!useAttachmentNameParam || (fileName.Length == 0 && disposition.Length != 0))
			{
				string dispositionFileName = "";
				bool extended = false;
				// Runs at most twice: first for a plain FILENAME, then for the extended FILENAME*
				// form. The extended value is decoded only when header decoding is on.
				while (true)
				{
					TokenReader2 xNA2 = new TokenReader2(disposition, true);
					while (xNA2.HasMore() && dispositionFileName.Length == 0)
					{
						dispositionFileName = GetBodyParameter(xNA2.ReadValue(), "FILENAME" + (extended ? "*" : ""));
					}
					if (dispositionFileName.Length > 0)
					{
						if (!extended || !decodeHeaders)
						{
							break;
						}
						dispositionFileName = DecodeExtendedParameter(dispositionFileName);
						break;
					}
					if (extended) 
					{
						break;
					}
					extended = true;
				}
				if (dispositionFileName.Length > 0) 
				{
					fileName = dispositionFileName;
				}
			}
			OnMessagePart(partNumber, size, mediaType, fileName, encoding, aa3, parentSubtype, contentId, DecodeText(disposition));
		}

		/// <summary>
		/// Decodes a charset'language'percent-encoded parameter value. "utf-8''a%20b.txt" takes
		/// charset "utf-8", keeps "a%20b.txt" and decodes it to "a b.txt". Without two distinct
		/// quotes the whole value is percent-decoded with an empty charset.
		/// </summary>
		private string DecodeExtendedParameter(string value)
		{
			if (StringHelper.IsEmpty(value))
			{
				return value;
			}
			int firstQuote = value.IndexOf("'", StringComparison.Ordinal);
			int lastQuote = value.LastIndexOf("'", StringComparison.Ordinal);
			string aa2 = "";
			if (firstQuote != lastQuote && firstQuote != - 1 && lastQuote != - 1)
			{
				aa2 = value.Substring(0, firstQuote);
				value = value.Substring(lastQuote + 1);
			}
			if (StringHelper.IsEmpty(value))
			{
				return value;
			}
			byte[] bytes = StringHelper.GetBytes(value, Configuration.GetCharset());
			ByteBuffer2 fVC = new ByteBuffer2();
			for (int i = 0; i < bytes.Length; i++)
			{
				byte b = bytes[i];
				// Byte 37 is '%'. It is decoded only when two more bytes follow, so a trailing "%"
				// or "%2" is copied literally.
				if (b == 37 && i + 2 < bytes.Length)
				{
					fVC.Append((byte) (StringHelper.ParseLeadingHex(Configuration.GetString(bytes, i + 1, 2)) & 255));
					i += 2;
				}
				else
				{
					fVC.Append(b);
				}
			}
			return StringHelper.Decode(fVC.ToByteArray(), aa2);
		}

		private void ParseFetchResponse()
		{
			ParseFetchResponse(ResponseText);
		}

		/// <summary>
		/// Handles one "* n FETCH (items)" line and keeps it for the FetchMessageInfoResp property.
		/// Part-MIME fetches go to ParsePartMimeHeaders; all others go to ParseFetchItems.
		/// </summary>
		private void ParseFetchResponse(string response)
		{
			if (IsUntaggedUpdate())
			{
				return;
			}
			lastFetchResponse = response;
			TokenReader2 xNA = new TokenReader2(StringHelper.FromHexString(response), false);
			xNA.ReadValue();
			string aa2 = DecodeText(xNA.ReadValue());
			xNA.ReadValue();
			TokenReader2 xNA2 = new TokenReader2(xNA.ReadToken(false), true);
			if (currentAction != ActionFetchPartMime)
			{
				// When the requested items include BODY, a FETCH line without BODY is taken as an
				// unsolicited update, such as a flags change, and ignored.
				if (fetchItems.IndexOf("BODY", StringComparison.Ordinal) != - 1 && response.IndexOf("BODY", StringComparison.Ordinal) == - 1)
				{
					return;
				}
				ParseFetchItems(aa2, xNA2);
			}
			else
			{
				ParsePartMimeHeaders(xNA2);
			}
		}

		/// <summary>
		/// Reads Content-Transfer-Encoding and the charset parameter of Content-Type from the
		/// BODY[partId.MIME] item into the part fields that WriteBodyLine and ParseBodyResponse
		/// use. It acts only when fetchParts is on.
		/// </summary>
		private void ParsePartMimeHeaders(TokenReader2 reader)
		{
			string ab;
			while ((ab = DecodeText(reader.ReadValue())).Length > 0)
			{
				string text = DecodeText(reader.ReadToken(false));
				if (fetchParts && StringHelper.EqualsIgnoreCase(ab, "BODY[" + partId + ".MIME]"))
				{
					HeaderBlock xrG = new HeaderBlock(text);
					for (int i = 0; i < xrG.Count(); i++)
					{
						string headerName = xrG.GetName(i);
						if (StringHelper.EqualsIgnoreCase(headerName, "Content-Transfer-Encoding"))
						{
							partTransferEncoding = xrG.GetValue(i);
						}
						else
						{
							if (!StringHelper.EqualsIgnoreCase(headerName, "Content-Type"))
							{
								continue;
							}
							ObjectList fLE = MimeParameter.ParseParameters(xrG.GetValue(i));
							for (int j = 0; j < fLE.GetCount(); j++)
							{
								MimeParameter xqE = (MimeParameter) fLE.Get(j);
								if (xqE.MatchesName("charset"))
								{
									partCharset = xqE.GetValue();
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Takes the first item whose name starts with BODY as the MIME header block of the
		/// requested part. It keeps the trimmed text in partHeaders and rebuilds the header list
		/// from it, writing it to the output when includeHeaders applies.
		/// </summary>
		private void ParseMimeHeadersResponse()
		{
			headers.Clear();
			TokenReader2 xNA = new TokenReader2(StringHelper.FromHexString(ResponseText));
			xNA.ReadValue();
			DecodeText(xNA.ReadValue());
			xNA.ReadValue();
			TokenReader2 xNA2 = new TokenReader2(xNA.ReadToken(false), true);
			string aa;
			string text;
			while ((aa = DecodeText(xNA2.ReadValue())).Length > 0)
			{
				if (aa.StartsWith("BODY", StringComparison.Ordinal))
				{
					text = DecodeText(xNA2.ReadToken(false));
					partHeaders = text.Trim();
					ProcessHeaderText(partHeaders);
					break;
				}
			}
		}

		/// <summary>
		/// Clears the single-message fields before a new FETCH line is parsed. recipients gets a
		/// new list object while messageParts is cleared in place.
		/// </summary>
		private void ClearMessageInfo()
		{
			messageUid = "";
			envelopeSubject = "";
			contentType = "";
			transferEncoding = "";
			inReplyTo = "";
			envelopeMessageId = "";
			messageFlags = "";
			fromList = "";
			senderList = "";
			replyToList = "";
			envelopeDate = "";
			internalDate = "";
			messageData = new ByteBuffer2();
			messageCharset = "";
			fetchedGmailId = "";
			fetchedGmailThreadId = "";
			fetchedGmailLabels = "";
			headers.Clear();
			messageSize = 0;
			recipients = new ObjectList();
			messageParts.Clear();
		}

		/// <summary>
		/// The sequence number is used as the id unless the line carries a UID item. Items not
		/// listed here are read and ignored. One OnMessageInfo call follows each parsed line.
		/// </summary>
		private void ParseFetchItems(string sequenceNumber, TokenReader2 reader)
		{
			ClearMessageInfo();
			messageUid = sequenceNumber;
			string aa2;
			while ((aa2 = DecodeText(reader.ReadValue())).Length > 0)
			{
				byte[] rawValue = reader.ReadToken(false);
				string aa3 = DecodeText(rawValue);
				if (StringHelper.EqualsIgnoreCase(aa2, "UID"))
				{
					messageUid = aa3;
					continue;
				}
				if (StringHelper.EqualsIgnoreCase(aa2, "FLAGS"))
				{
					messageFlags = EmptyIfNil(aa3);
					continue;
				}
				if (StringHelper.EqualsIgnoreCase(aa2, "INTERNALDATE"))
				{
					internalDate = EmptyIfNil(aa3);
					continue;
				}
				if (StringHelper.EqualsIgnoreCase(aa2, "RFC822.SIZE"))
				{
					messageSize = (messageSizeLong = ParseLong2(aa3));
					continue;
				}
				if (StringHelper.EqualsIgnoreCase(aa2, "ENVELOPE"))
				{
					ParseEnvelope(rawValue);
					continue;
				}
				if (StringHelper.EqualsIgnoreCase(aa2, "BODY") || StringHelper.EqualsIgnoreCase(aa2, "BODYSTRUCTURE"))
				{
					ParseBodyStructure(rawValue);
					continue;
				}
				if (StringHelper.EqualsIgnoreCase(aa2, "X-GM-THRID"))
				{
					fetchedGmailThreadId = EmptyIfNil(aa3);
					continue;
				}
				if (StringHelper.EqualsIgnoreCase(aa2, "X-GM-MSGID"))
				{
					fetchedGmailId = EmptyIfNil(aa3);
					continue;
				}
				if (StringHelper.EqualsIgnoreCase(aa2, "X-GM-LABELS"))
				{
					fetchedGmailLabels = DecodeMailboxName(EmptyIfNil(aa3));
					continue;
				}
			}
			OnMessageInfo(messageUid, envelopeSubject, envelopeDate, fromList, messageFlags, messageSize, fetchedGmailId, fetchedGmailThreadId, fetchedGmailLabels);
		}

		/// <summary>
		/// Parses a header fetch line. The list is cleared per line, so when the set covers several
		/// messages only the last one's headers remain. Item names are upper-cased before matching
		/// BODY[HEADER] or RFC822.HEADER.
		/// </summary>
		private void ParseHeadersResponse()
		{
			if (IsUntaggedUpdate()) 
			{
				return;
			}
			headers.Clear();
			TokenReader2 xNA = new TokenReader2(StringHelper.FromHexString(ResponseText), false);
			xNA.ReadValue();
			xNA.ReadValue();
			xNA.ReadValue();
			xNA = new TokenReader2(xNA.ReadToken(false), true);
			string text;
			while ((text = DecodeText(xNA.ReadValue()).ToUpper(CultureInfo.InvariantCulture)).Length > 0) 
			{
				string itemValue = DecodeText(xNA.ReadToken(false));
				if (text.Equals("UID")) 
				{
					messageUid = itemValue;
				}
				else
				{
					if (text.StartsWith("BODY", StringComparison.Ordinal) || text.StartsWith("RFC822", StringComparison.Ordinal)) 
					{
						ProcessHeaderText(itemValue.Trim());
					}
				}
			}
		}

		/// <summary>
		/// Splits a header block into lines and adds each to the header list. When includeHeaders
		/// and CleanSession() are both true it first writes every line plus CRLF to the output with
		/// progress events. The progress total is the text length plus 4.
		/// </summary>
		private void ProcessHeaderText(string headerText)
		{
			if (headerText == null || headerText.Trim().Length == 0 || headerText.Trim().Equals("NIL"))
			{
				return;
			}
			int bytesWritten = 0;
			if (includeHeaders && CleanSession())
			{
				ProgressTrackers[1].Total = headerText.Length + 4;
				ForwardLimit(1);
			}
			string[] lines = StringHelper.Split(StringHelper.NormalizeHeaders(headerText), "\r\n");
			for (int i = 0; i < lines.Length; i++)
			{
				if (includeHeaders && CleanSession()) 
				{
					try
					{
						WriteChunk(StringHelper.GetBytes(lines[i], Configuration.GetCharset()), SecurityProvider.CrLfBytes);
					}
					catch (PgpException x)
					{
						SetLastException(x);
						ReportError(x);
					}
					bytesWritten += lines[i].Length + 2;
					OnTransferProgress(1, bytesWritten, lines[i] + "\r\n");
				}
				string aa2 = "";
				string text = lines[i];
				// A line starting with whitespace continues the previous header and gets an empty
				// name. A "Name: value" line splits at its first colon, and a line without a colon
				// is also treated as a continuation.
				if (!char.IsWhiteSpace(lines[i][0]))
				{
					int colonIndex = lines[i].IndexOf(":", StringComparison.Ordinal);
					if (colonIndex > 0) 
					{
						aa2 = StringHelper.Substring(text, 0, colonIndex);
						text = StringHelper.Substring(text, colonIndex + 1);
					}
					else
					{
						// A line that begins with ":" is kept only with ignoreEmptyHeaderFields;
						// the text after the colon becomes the name and the value is empty.
						if (colonIndex == 0 && ignoreEmptyHeaderFields) 
						{
							aa2 = StringHelper.Substring(text, colonIndex + 1).Trim();
							text = "";
						}
					}
				}
				string decodedValue = DecodeHeaderValue(text);
				// The last argument is true when decoding left the trimmed value unchanged, and is
				// passed on to how a continuation is appended.
				AddHeaderLine(aa2, decodedValue, decodedValue.Equals(text.Trim()));
			}
			if (includeHeaders && CleanSession()) 
			{
				try
				{
					// An empty line plus CRLF ends the written header block, so the body written
					// afterwards starts after a blank line.
					WriteChunk(SecurityProvider.EmptyBytes, SecurityProvider.CrLfBytes);
				}
				catch (PgpException x2)
				{
					SetLastException(x2);
					ReportError(x2);
				}
				bytesWritten += 2;
				OnTransferProgress(1, bytesWritten, "\r\n");
				ForwardCount(1);
			}
		}

		/// <summary>
		/// Format 1 is base64, handled by StringHelper. Other formats go through codec in that
		/// mode, with 2 used for quoted-printable. A codec decode error yields an empty array and
		/// is not thrown.
		/// </summary>
		private byte[] DecodeLine(int format, string line)
		{
			if (format == 1)
			{
				return StringHelper.DecodeBase64(line);
			}
			codec.SetIgnoreInvalid(false);
			codec.LoadEncoded(Configuration.GetBytes(line));
			codec.SetMode(format);
			try
			{
				codec.DecodeAll();
			} catch (PgpException) {
				return SecurityProvider.EmptyBytes;
			}
			return codec.GetDecoded();
		}

		/// <summary>
		/// Writes one body line to the output or messageData and raises progress with the raw line.
		/// Lines are decoded only with fetchParts on: text fetches use the message encoding when
		/// autoDecodeText is set, and part fetches use the part encoding from its MIME headers.
		/// </summary>
		private void WriteBodyLine(string line, int bytesTransferred)
		{
			byte[] data = null;
			bool appendCrLf = true;
			try
			{
				string text = "";
				if (fetchParts)
				{
					if (currentAction == ActionFetchText)
					{
						if (autoDecodeText)
						{
							text = transferEncoding;
						}
					}
					else
					{
						text = partTransferEncoding;
					}
				}
				if (text != null && text.Length > 0)
				{
					if (StringHelper.EqualsIgnoreCase(text, "quoted-printable"))
					{
						data = DecodeLine(2, line);
						// A quoted-printable line ending in "=" is a soft break, so no CRLF is
						// added and the next line continues it. "caf=C3=A9=" yields the bytes of
						// "café" with no line end.
						appendCrLf = !line.EndsWith("=", StringComparison.Ordinal);
					}
					else if (StringHelper.EqualsIgnoreCase(text, "base64"))
					{
						data = DecodeLine(1, line);
						// Base64 lines decode to raw bytes, so line ends from the encoded text are
						// not added.
						appendCrLf = false;
					}
					else if (!StringHelper.EqualsIgnoreCase(text, "7bit") && !StringHelper.EqualsIgnoreCase(text, "8bit") && !StringHelper.EqualsIgnoreCase(text, "binary"))
					{
						// An unknown encoding is reported with code 317 and the line is written
						// undecoded.
						WriteTokenCode(317, "Unknown content encoding \"" + text + "\".");
					}
				}
			} catch (PgpException x) {
				ReportError(x);
				SetLastException(x);
				return;
			}
			if (data == null) 
			{
				data = Configuration.GetBytes(line);
			}
			if (appendCrLf)
			{
				byte[] withCrLf = new byte[data.Length + 2];
				SystemUtils.CopyElements(data, 0, withCrLf, 0, data.Length);
				SystemUtils.CopyElements(SecurityProvider.CrLfBytes, 0, withCrLf, data.Length, 2);
				data = withCrLf;
				line += "\r\n";
			}
			if (CleanSession())
			{
				try
				{
					WriteChunk(data, SecurityProvider.EmptyBytes);
				}
				catch (PgpException x2)
				{
					SetLastException(x2);
					ReportError(x2);
				}
			}
			else
			{
				messageData.Append(data);
			}
			OnTransferProgress(1, bytesTransferred, line);
		}

		/// <summary>
		/// Handles each untagged line of a text or part fetch. Data announced as a {n} literal is
		/// read line by line. A quoted string or whole unbalanced line is used as the body
		/// directly. Afterwards messageCharset is chosen for GetMessageData.
		/// </summary>
		private void ParseBodyResponse()
		{
			if (IsUntaggedUpdate()) 
			{
				return;
			}
			int literalLength = -1;
			int bytesConsumed = 0;
			if (ResponseText.EndsWith("}", StringComparison.Ordinal))
			{
				literalLength = int.Parse(ResponseText.Substring(ResponseText.LastIndexOf("{", StringComparison.Ordinal) + 1, ResponseText.Length - 1 - (ResponseText.LastIndexOf("{", StringComparison.Ordinal) + 1)));
			}
			else
			{
				// Counts parentheses outside quoted strings, skipping backslash escapes. When they
				// do not balance, the whole line is kept below as body text.
				int depth = 0;
				bool inQuotes = false;
				for (int i = 0; i < ResponseText.Length; i++)
				{
					char c = ResponseText[i];
					if (c == '"')
					{
						inQuotes = !inQuotes;
					}
					else if (inQuotes && c == '\\')
					{
						i++;
					}
					else if (c == '(')
					{
						depth++;
					}
					else if (c == ')')
					{
						depth--;
					}
				}
				TokenReader2 xNA = new TokenReader2(StringHelper.FromHexString(ResponseText));
				string text = DecodeText(xNA.ReadQuotedTail());
				if (depth == 0)
				{
					if (StringHelper.IsEmpty(text))
					{
						return;
					}
					// The quoted body is used only when it appears at the end of the line right
					// after a quote; otherwise the line carries no body and is ignored.
					int textIndex = ResponseText.LastIndexOf(text, StringComparison.Ordinal);
					if (textIndex > 0 && ResponseText[textIndex - 1] == '"')
					{
						ResponseText = text;
					}
					else
					{
						return;
					}
				}
			}
			messageData = new ByteBuffer2();
			// Without includeHeaders nothing opened the file earlier, so it is opened here just
			// before the first body byte.
			if (CleanSession() && !includeHeaders)
			{
				try
				{
					if (base.FileName.Length != 0) 
					{
						OpenFileForWrite(0);
					}
				} catch (PgpException x) {
					SetLastException(x);
					ReportError(x);
				}
			}
			ProgressTrackers[1].Total = literalLength;
			ForwardLimit(1);
			// When the whole message was fetched for text without header output, headers are split
			// off at the first blank line into the header list, and only the rest is written as
			// body.
			bool splitHeaders = fetchTextAndHeaders && !includeHeaders;
			if (literalLength < 0)
			{
				if (splitHeaders && ResponseText.IndexOf("\r\n\r\n", StringComparison.Ordinal) >= 0)
				{
					int separatorIndex = ResponseText.IndexOf("\r\n\r\n", StringComparison.Ordinal);
					ProcessHeaderText(StringHelper.Substring(ResponseText, 0, separatorIndex));
					ResponseText = StringHelper.Substring(ResponseText, separatorIndex + 4);
				}
				WriteBodyLine(ResponseText, bytesConsumed);
			}
			else
			{
				StringBuilder stringBuilder = (splitHeaders ? new StringBuilder() : null);
				while (bytesConsumed < literalLength)
				{
					WaitForResponse();
					// Each line counts its length plus 2 for the CRLF removed by line reading.
					// With literal 10 and lines "abcd" and "efghij)", the first consumes 6, and
					// the second is cut to "efgh" and brings the count to 12, which ends the loop.
					if (bytesConsumed + ResponseText.Length > literalLength) 
					{
						ResponseText = StringHelper.Substring(ResponseText, 0, literalLength - bytesConsumed);
					}
					bytesConsumed += ResponseText.Length + 2;
					if (splitHeaders)
					{
						stringBuilder.Append(ResponseText + "\r\n");
						int headerEnd = stringBuilder.ToString().IndexOf("\r\n\r\n", StringComparison.Ordinal);
						if (headerEnd < 0)
						{
							continue;
						}
						ResponseText = stringBuilder.ToString();
						ProcessHeaderText(StringHelper.Substring(ResponseText, 0, headerEnd));
						ResponseText = StringHelper.Substring(ResponseText, headerEnd + 4);
						splitHeaders = false;
						if (ResponseText.Length <= 0)
						{
							continue;
						}
					}
					WriteBodyLine(ResponseText, bytesConsumed);
				}
			}
			ForwardCount(1);
			// Text fetches prefer the charset from BODYSTRUCTURE and then the part charset when
			// fetchParts is on. Part fetches use only the part charset, and no match leaves the
			// Configuration charset in effect.
			if (currentAction == ActionFetchText)
			{
				if (bodyCharset.Length > 0)
				{
					messageCharset = bodyCharset;
				}
				else
				{
					if (fetchParts)
					{
						if (partCharset.Length > 0)
						{
							messageCharset = partCharset;
						}
						else 
						{
							messageCharset = "";
						}
					}
					else 
					{
						messageCharset = "";
					}
				}
			}
			else
			{
				if (fetchParts)
				{
					if (partCharset.Length > 0)
					{
						messageCharset = partCharset;
					}
					else 
					{
						messageCharset = "";
					}
				}
				else 
				{
					messageCharset = "";
				}
			}
		}

		/// <summary>
		/// Reads "* ACL mailbox id rights id rights ..." and raises one OnAclEntry per identifier
		/// and rights pair.
		/// </summary>
		private void ParseAclResponse()
		{
			if (IsUntaggedUpdate()) 
			{
				return;
			}
			TokenReader2 xNA = new TokenReader2(StringHelper.FromHexString(ResponseText));
			xNA.ReadValue();
			xNA.ReadValue();
			string text = DecodeMailboxName(DecodeText(xNA.ReadValue()));
			string identifier = "";
			string rights = "";
			while (xNA.HasMore())
			{
				identifier = DecodeText(xNA.ReadValue());
				rights = DecodeText(xNA.ReadValue());
				OnAclEntry(text, identifier, rights);
			}
		}

		/// <summary>
		/// Sends one line of an authentication exchange and logs it, masked for PLAIN. With
		/// requireOk anything but "&lt;tag&gt; OK " fails with 311.
		/// </summary>
		private void SendAuthResponse(string response, bool requireOk)
		{
			OnReplyText(0, (State3 == AuthPlainAlt || State3 == AuthSaslPlain) ? "********" : response);
			base.SendCommand(response, "\r\n");
			OnReplyText(1, ResponseText);
			if (requireOk && !ResponseText.StartsWith(commandTag + " OK ", StringComparison.Ordinal))
			{
				throw new PgpException(311, "IMAP protocol error. " + ResponseText + ".");
			}
		}

		/// <summary>
		/// Sends "tag command arg1 arg2 {len}" and, when waitForReply is set, reads responses until
		/// its own tagged completion. Untagged lines go to the parser for currentAction. An empty
		/// argument is sent as "". A null argument is left out.
		/// </summary>
		private void SendCommandLine(string command, string firstArgument, string secondArgument, string literal, bool waitForReply) {
			TextBuffer2 fZw = new TextBuffer2();
			TextBuffer2 fZw2 = new TextBuffer2();
			string aa2 = StringHelper.ToInvariantString(++commandTag);
			fZw.AppendText(aa2).AppendChar(' ');
			fZw.AppendText(command);
			if (firstArgument != null)
			{
				fZw.AppendText(" ").AppendText((firstArgument.Length > 0) ? firstArgument : "\"\"");
			}
			if (secondArgument != null)
			{
				fZw.AppendText(" ");
				// For LOGIN the logged copy replaces the password with one asterisk per character,
				// or two for an empty one, so the secret never reaches the reply-text event.
				if (command.Equals("LOGIN"))
				{
					fZw2.AppendText(fZw.ToText());
					int maskLength = ((secondArgument.Length > 0) ? secondArgument.Length : 2);
					for (int i = 0; i < maskLength; i++)
					{
						fZw2.AppendChar('*');
					}
				}
				fZw.AppendText((secondArgument.Length > 0) ? secondArgument : "\"\"");
			}
			if (literal != null)
			{
				// The literal size counts bytes in the configured charset, not characters, so
				// non-ASCII text can announce more bytes than its length.
				int length = Configuration.GetBytes(literal).Length;
				fZw.AppendText(" {").AppendText(length.ToString()).AppendText("}");
			}
			string text = fZw.ToText();
			if (command.Equals("LOGIN")) 
			{
				OnReplyText(0, fZw2.ToText());
			}
			else if (command.Equals("AUTHENTICATE XOAUTH2"))
			{
				OnReplyText(0, aa2 + " " + command + " ********");
			}
			else
			{
				OnReplyText(0, text);
			}
			SendLine2(text + "\r\n");
			if (waitForReply)
			{
				WaitForResponse();
			}
			// After the server's continuation line the literal and a final CRLF are sent. The
			// reply then read is handled by the loop below like any other response.
			if (literal != null)
			{
				OnReplyText(1, ResponseText);
				OnReplyText(0, literal);
				SendLine2(literal);
				SendAndWait(SecurityProvider.CrLfBytes);
			}
			while (waitForReply)
			{
				OnReplyText(1, ResponseText);
				if (ResponseText.StartsWith("*", StringComparison.Ordinal))
				{
					// In sort mode a "* SORT 5 3 9" reply becomes the message set "5,3,9" outside
					// a search. Any other untagged line here clears the set.
					if (responseMode == ModeSort)
					{
						if (currentAction == ActionSearch)
						{
							searchResponse = ResponseText;
						}
						else
						{
							SetMessageSet((ResponseText.StartsWith("* SORT ", StringComparison.Ordinal)) ? StringHelper.Substring(ResponseText, 7).Replace(' ', ',') : "");
						}
					}
					else
					{
						switch (currentAction)
						{
						case ActionNoop:
						case ActionSelect:
						case ActionExamine:
						case ActionIdleCommand:
							ParseSelectResponse();
							break;
						case ActionSearch:
							if (responseMode == ModeFetchAfterSearch)
							{
								ParseFetchResponse();
							}
							else
							{
								if (IsUntaggedUpdate("FETCH"))
									break;
								searchResponse = ResponseText;
							}
							break;
						case ActionList:
						case ActionListSubscribed:
							ParseListResponse();
							break;
						case ActionFetchInfo:
						case ActionFetchPartMime:
							ParseFetchResponse();
							break;
						case ActionFetchHeaders:
							ParseHeadersResponse();
							break;
						case ActionFetchText:
						case ActionFetchPart:
							ParseBodyResponse();
							break;
						case ActionGetAcl:
							ParseAclResponse();
							break;
						case ActionFetchMimeHeaders:
							ParseMimeHeadersResponse();
							break;
						case ActionCapability:
							capabilities = ResponseText;
							break;
						}
					}
				}
				else
				{
					// A "+" continuation during connect returns with the challenge left in
					// ResponseText for the authentication code. In other actions it is skipped and
					// the next line read.
					if (ResponseText.StartsWith("+", StringComparison.Ordinal))
					{
						if (currentAction == ActionConnect)
						{
							return;
						}
					}
					else
					{
						// Only a line with this command's own tag ends the loop. A reply without "
						// OK " throws 311 with the full server text.
						if (ResponseText.StartsWith(aa2, StringComparison.Ordinal))
						{
							if (ResponseText.StartsWith(aa2 + " OK ", StringComparison.Ordinal))
							{
								return;
							}
							throw new PgpException(311, "IMAP protocol error. " + ResponseText + ".");
						}
					}
				}
				WaitForResponse();
			}
		}

		private void IssueCommand(string command) {
			IssueCommand(command, null, null, null);
		}

		private void IssueCommand(string command, string firstArgument) {
			IssueCommand(command, firstArgument, null, null);
		}

		private void IssueCommand(string command, string firstArgument, string secondArgument) {
			IssueCommand(command, firstArgument, secondArgument, null);
		}

		private void IssueCommand(string command, string firstArgument, string secondArgument, string literal) {
			SendCommandLine(command, firstArgument, secondArgument, literal, true);
		}

		/// <summary>
		/// Sends DONE and marks the IDLE as ending. With wait set it blocks until OnDataReceived
		/// sees the tagged reply and clears currentAction, then drops a connection that StartIdle
		/// opened. Without wait it returns at once, as event handlers need.
		/// </summary>
		private void EndIdle(bool wait)
		{
			SetSendEnabled(false);
			currentAction = ActionIdleDone;
			SendLine2("DONE\r\n");
			OnReplyText(0, "DONE");
			SetSendEnabled(true);
			while (currentAction != 0 & wait)
			{
				GetSyncLock();
			}
			if (disconnectAfterIdle & wait)
			{
				try
				{
					SetConnected(false, false);
				} catch (PgpException) {
				}
			}
		}

		internal void EnsureMailboxSelected()
		{
			if (!mailboxSelected)
			{
				throw new PgpException(314, "Please select a mailbox first.");
			}
		}

		/// <summary>
		/// Runs ApplySort first, which can replace messageSet with the sorted result, and then
		/// requires a non-empty set.
		/// </summary>
		private void EnsureMessageSet()
		{
			ApplySort();
			if (messageSet.Length == 0)
			{
				throw new PgpException(ErrorMessageSetEmpty, "MessageSet cannot be empty for this Action.");
			}
		}

		/// <summary>
		/// Wraps text in parentheses unless it already starts with one: "\\Seen" becomes
		/// "(\\Seen)", and "" becomes "()".
		/// </summary>
		private string Parenthesize(string text)
		{
			if (text.StartsWith("(", StringComparison.Ordinal)) 
			{
				return text;
			}
			return "(" + text + ")";
		}

		/// <summary>
		/// With alwaysReturnUids, UID is added to the item list unless "UID" already occurs in it.
		/// "(FLAGS ENVELOPE)" becomes "(FLAGS ENVELOPE UID)".
		/// </summary>
		private string GetFetchItems()
		{
			if (!alwaysReturnUids) 
			{
				return fetchItems;
			}
			if (fetchItems.IndexOf("UID", StringComparison.Ordinal) != - 1)
			{
				return fetchItems;
			}
			string text = fetchItems;
			if (text.EndsWith(")", StringComparison.Ordinal))
			{
				text = text.Substring(0, text.Length - 1);
			}
			text += " UID)";
			return text;
		}

		/// <summary>
		/// True when no action is running; any IDLE state counts as busy.
		/// </summary>
		public bool IsIdle() {
			return currentAction == 0;
		}

		public void RunAction(int action) {
			ExecuteAction(action);
		}

		internal override void ApplyTimeout() {
			activtorleLixionMode = 3;
		}

		private void ExecuteAction(int action) {
			ExecuteAction(action, "");
		}

		/// <summary>
		/// Runs one action. Action 0 interrupts the current one. Under SyncLock it rejects a second
		/// action, resets the session, and connects first when needed. The finally block clears
		/// currentAction, rethrows pending errors and closes the local file after text and part
		/// fetches.
		/// </summary>
		private void ExecuteAction(int action, string partNumber)
		{
			if (action == 0)
			{
				RaiseInterrupt();
				return;
			}
			lock (SyncLock)
			{
				if (currentAction != 0 && action != 0 && currentAction != ActionIdleCommand)
				{
					throw new PgpException(312, "Busy performing current action.");
				}
				// While a raw IDLE is running, any new action only sends DONE and returns. The
				// requested action is not run, and the thread waiting in IssueCommand gets the
				// tagged reply.
				if (currentAction == ActionIdleCommand)
				{
					SendLine2("DONE\r\n");
					OnReplyText(0, "DONE");
					return;
				}
				ResetSession();
				if (!IsConnected() && action != ActionConnect && action != ActionLogout)
				{
					// Connecting runs as a nested action. Its finally block resets currentAction
					// to 0 before this call sets its own, and SyncLock is re-entrant for the same
					// thread.
					ExecuteAction(2);
				}
				currentAction = action;
				responseMode = 0;
			}
			try
			{
				int savedTimeout = 0;
				switch (action)
				{
				case ActionNoop:
					IssueCommand("NOOP");
					break;
				case ActionIdleCommand:
				{
					// The timeout is set to 0 while IDLE waits and restored afterwards, along with
					// the active thread, even when the command throws.
					savedTimeout = GetTimeoutSeconds();
					SetTimeoutSeconds(0);
					Thread thread = ActiveThread;
					RestorePreviousThread();
					try
					{
						IssueCommand("IDLE");
						return;
					} finally {
						SetTimeoutSeconds(savedTimeout);
						SetActiveThread(thread);
					}
				}
				case ActionConnect:
				{
					if (!IsConnected())
					{
						OnReplyText(2, "Connecting to IMAP server.");
						// Cached capabilities and the selected state belong to the old connection
						// and are cleared before connecting.
						capabilities = "";
						mailboxSelected = false;
						EndReceive();
						bool greetingRead = false;
						int connectionMode = GetConnectionMode();
						if (connectionMode == SslAutomatic && GetRemotePort() == DefaultPort)
						{
							connectionMode = SslExplicit;
						}
						// Explicit TLS reads the plaintext greeting before STARTTLS. Implicit and
						// automatic modes start TLS first and read the greeting over it, and
						// SslNone reads it in clear.
						switch (connectionMode)
						{
						case SslAutomatic:
							StartSslDefault();
							break;
						case SslNone:
							break;
						case SslExplicit:
							WaitForResponse();
							greetingRead = true;
							OnReplyText(1, ResponseText);
							IssueCommand("STARTTLS");
							StartSslDefault();
							break;
						case SslImplicit:
							StartSslDefault();
							break;
						}
						if (!greetingRead)
						{
							WaitForResponse();
							OnReplyText(1, ResponseText);
						}
					}
					// Authentication runs in this branch even when the session was already
					// connected.
					switch (State3)
					{
					case AuthLogin:
						IssueCommand("LOGIN", TokenReader2.EscapeAndQuote(user, true), TokenReader2.EscapeAndQuote(password, false));
						break;
					case AuthCramMd5:
					{
						IssueCommand("AUTHENTICATE CRAM-MD5");
						// The challenge is the text after the first space of the "+ ..."
						// continuation, and the HMAC reply is sent as text.
						string challenge = StringHelper.Substring(ResponseText, ResponseText.IndexOf(" ", StringComparison.Ordinal) + 1);
						string response = StringHelper.ToText(ComputeHmac(StringHelper.GetBytes(challenge), user, password));
						SendAuthResponse(response, true);
						break;
					}
					case AuthNtlm:
						IssueCommand("AUTHENTICATE NTLM");
						SendAuthResponse(BuildAuthToken("NTLM", user, password, GetRemoteHost(), ""), false);
						SendAuthResponse(BuildAuthToken("NTLM", user, password, GetRemoteHost(), StringHelper.Substring(ResponseText, ResponseText.IndexOf(" ", StringComparison.Ordinal))), true);
						break;
					case AuthPlainAlt:
					case AuthSaslPlain:
					{
						IssueCommand("AUTHENTICATE PLAIN");
						PlainAuthHeaderBuilder plainBuilder = new PlainAuthHeaderBuilder();
						plainBuilder.SetVersion(1);
						SendAuthResponse(plainBuilder.BuildHeader(user, password, authorizationIdentity), true);
						break;
					}
					case AuthXoauth2:
					{
						BearerAuthHeaderBuilder bearerBuilder = new BearerAuthHeaderBuilder();
						bearerBuilder.SetVersion(1);
						IssueCommand("AUTHENTICATE XOAUTH2", bearerBuilder.BuildHeader(user, password, authorizationIdentity));
						// A "+ " reply here carries a base64 error description. The client answers
						// with an empty line to end the exchange and then throws 311 with the
						// decoded text.
						if (ResponseText.StartsWith("+ ", StringComparison.Ordinal))
						{
							string errorText = StringHelper.Substring(ResponseText, 2);
							errorText = errorText.Trim();
							errorText = StringHelper.ToText(StringHelper.DecodeBase64(errorText));
							SendAuthResponse("\r\n", false);
							throw new PgpException(311, "IMAP protocol error.  Invalid SASL XOAUTH2 credentials. " + errorText + ".");
						}
						break;
					}
					case AuthDigestMd5:
					{
						DigestAuthHeaderBuilder digestBuilder = new DigestAuthHeaderBuilder();
						digestBuilder.SetVersion(1);
						digestBuilder.SetDigestUri("imap/" + GetHost());
						IssueCommand("AUTHENTICATE DIGEST-MD5");
						digestBuilder.ProcessChallenge(StringHelper.Substring(ResponseText, ResponseText.IndexOf(" ", StringComparison.Ordinal) + 1));
						string digestResponse = digestBuilder.BuildHeader(user, password, authorizationIdentity);
						SendAuthResponse(digestResponse.Replace("\r\n", ""), false);
						SendAuthResponse("", true);
						break;
					}
					case AuthKerberos:
					{
						IssueCommand("AUTHENTICATE GSSAPI");
						string spn = GetKerberosSpn();
						// Without a configured service name the default "IMAP4/<host>" is used.
						if (spn == null || spn.Length == 0)
						{
							spn = "IMAP4/" + GetRemoteHost();
						}
						SendAuthResponse(BuildAuthToken("Kerberos", user, password, spn, ""), false);
						SendAuthResponse(AddRequestHeader(StringHelper.Substring(ResponseText, ResponseText.IndexOf(" ", StringComparison.Ordinal) + 1), user), true);
						break;
					}
					}
					break;
				}
				case ActionCapability:
					IssueCommand("CAPABILITY");
					break;
				case ActionLogout:
					if (IsConnected())
					{
						IssueCommand("LOGOUT");
						OnReplyText(2, "Forcing disconnection from IMAP server.");
						// After LOGOUT the connection is closed locally whatever the server does
						// next.
						ConnectInternal(false);
					}
					break;
				case ActionSelect:
					mailboxFlags = "";
					mailboxSelected = false;
					// Counters and UIDVALIDITY are cleared before SELECT, so only values reported
					// by this mailbox remain. mailboxSelected becomes true only when IssueCommand
					// returns without throwing.
					recentCount = (existsCount = 0);
					uidValidity = "";
					IssueCommand("SELECT", EncodeMailboxName(mailbox));
					mailboxSelected = true;
					break;
				case ActionExamine:
					mailboxFlags = "";
					mailboxSelected = false;
					// EXAMINE resets the counters but leaves the previous UIDVALIDITY in place.
					existsCount = (recentCount = 0);
					IssueCommand("EXAMINE", EncodeMailboxName(mailbox));
					mailboxSelected = true;
					break;
				case ActionCreate:
				{
					string aa2 = EncodeMailboxName(mailbox);
					IssueCommand("CREATE", aa2);
					break;
				}
				case ActionDelete:
				{
					string aa2 = EncodeMailboxName(mailbox);
					IssueCommand("DELETE", aa2);
					break;
				}
				case ActionRename:
				{
					string aa2 = EncodeMailboxName(mailbox);
					string ac = EncodeMailboxName(newMailboxName);
					IssueCommand("RENAME", aa2, ac);
					break;
				}
				case ActionSearch:
				{
					EnsureMailboxSelected();
					searchResponse = "";
					messageInfos.Clear();
					string text = "";
					string searchArgs = searchCriteria;
					// With sort criteria the search is sent as "SORT (criteria) charset args",
					// with UTF-8 when no encoding is set and "ALL" when there are no args. Gmail
					// criteria are appended only to plain SEARCH.
					if (sortCriteria.Length > 0)
					{
						string sortCharset = GetEncodingName();
						if (sortCharset.Length == 0)
						{
							sortCharset = "UTF-8";
						}
						text = "SORT (" + sortCriteria + ") " + sortCharset;
						if (searchArgs.Length == 0)
						{
							searchArgs = "ALL";
						}
					}
					else
					{
						text = "SEARCH";
						searchArgs = AppendGmailSearchCriteria(searchArgs);
					}
					if (useUid || alwaysReturnUids)
					{
						text = "UID " + text;
					}
					IssueCommand(text, searchArgs);
					// Without fetching, every per-message field is cleared and each number from
					// the reply is reported as a message with empty details. The first two tokens,
					// "*" and the command word, are skipped.
					if (skipFetchAfterSearch)
					{
						envelopeSubject = (contentType = (transferEncoding = (messageUid = (inReplyTo = (envelopeMessageId = (messageFlags = (fromList = (senderList = (replyToList = (envelopeDate = (internalDate = (fetchedGmailId = (fetchedGmailThreadId = (fetchedGmailLabels = ""))))))))))))));
						SetMessageData("");
						messageSize = 0;
						headers.Clear();
						recipients.Clear();
						TokenReader2 xNA = new TokenReader2(StringHelper.FromHexString(searchResponse));
						xNA.ReadValue();
						xNA.ReadValue();
						string messageNumber;
						while ((messageNumber = DecodeText(xNA.ReadValue())).Length > 0)
						{
							messageUid = messageNumber;
							OnMessageInfo(messageUid, "", "", "", "", 0, "", "", "");
						}
						messageUid = "";
					}
					else
					{
						TokenReader2 xNA2 = new TokenReader2(StringHelper.FromHexString(searchResponse));
						xNA2.ReadValue();
						xNA2.ReadValue();
						// Each number gets its own FETCH command, whose untagged replies reach
						// ParseFetchResponse through this response mode. It sends fetchItems
						// directly, so alwaysReturnUids adds UID to the command but not to the
						// item list.
						responseMode = ModeFetchAfterSearch;
						string aa3;
						while ((aa3 = DecodeText(xNA2.ReadValue())).Length > 0)
						{
							string ac2 = ((!useUid && !alwaysReturnUids) ? "FETCH" : "UID FETCH");
							IssueCommand(ac2, aa3, fetchItems);
						}
					}
					break;
				}
				case ActionAppend:
				{
					EnsureMailboxSelected();
					// The appended text is the folded headers, a blank line and the body. It
					// travels as a literal, with flags and a quoted date placed before it.
					string aa4 = ((headers.GetCount() > 0) ? (FormatHeaders(true) + "\r\n") : "") + GetMessageData();
					string appendOptions = null;
					if (messageFlags != null && messageFlags.Length > 0)
					{
						appendOptions = Parenthesize(messageFlags);
					}
					if (appendDateTime != null && appendDateTime.Length > 0)
					{
						if (appendOptions != null && appendOptions.Length > 0)
						{
							appendOptions += " ";
						}
						else
						{
							appendOptions = "";
						}
						// Quotes are added only where missing, so "01-Jan-2000 10:00:00 +0000" and
						// its quoted form give the same argument.
						if (!appendDateTime.StartsWith("\"", StringComparison.Ordinal))
						{
							appendOptions += "\"";
						}
						appendOptions += appendDateTime;
						if (!appendDateTime.EndsWith("\"", StringComparison.Ordinal))
						{
							appendOptions += "\"";
						}
					}
					IssueCommand("APPEND", EncodeMailboxName(mailbox), appendOptions, aa4);
					break;
				}
				case ActionCopy:
				{
					EnsureMailboxSelected();
					EnsureMessageSet();
					string ac3 = EncodeMailboxName(mailbox);
					IssueCommand(useUid ? "UID COPY" : "COPY", messageSet, ac3);
					break;
				}
				case ActionMove:
				{
					EnsureMailboxSelected();
					EnsureMessageSet();
					string aa2 = EncodeMailboxName(mailbox);
					// Sequence-number moves under the gmail profile use MOVE. Otherwise the
					// messages are copied and then marked \Deleted, and they stay in the source
					// mailbox until an expunge.
					if (profile.Contains("gmail") && !useUid)
					{
						IssueCommand("MOVE", messageSet, aa2);
						return;
					}
					IssueCommand((useUid ? "UID COPY" : "COPY"), messageSet, aa2);
					IssueCommand((useUid ? "UID STORE" : "STORE"), messageSet, "+FLAGS (\\Deleted)");
					break;
				}
				case ActionMarkDeleted:
					EnsureMailboxSelected();
					EnsureMessageSet();
					IssueCommand((useUid ? "UID STORE" : "STORE"), messageSet, "+FLAGS (\\Deleted)");
					break;
				case ActionCheck:
					EnsureMailboxSelected();
					IssueCommand("CHECK");
					break;
				case ActionExpunge:
					EnsureMailboxSelected();
					IssueCommand("EXPUNGE");
					break;
				case ActionClose:
					EnsureMailboxSelected();
					IssueCommand("CLOSE");
					break;
				case ActionList:
					mailboxes.Clear();
					// The mailbox field is used as the LIST pattern with an empty reference. Only
					// LIST clears the stored mailbox list; LSUB appends to it.
					IssueCommand("LIST \"\"", EncodeMailboxName(mailbox));
					break;
				case ActionListSubscribed:
					IssueCommand("LSUB \"\"", EncodeMailboxName(mailbox));
					break;
				case ActionSubscribe:
				{
					string aa2 = EncodeMailboxName(mailbox);
					IssueCommand("SUBSCRIBE", aa2);
					break;
				}
				case ActionUnsubscribe:
				{
					string aa2 = EncodeMailboxName(mailbox);
					IssueCommand("UNSUBSCRIBE", aa2);
					break;
				}
				case ActionFetchInfo:
					// Earlier message records and fields are cleared before the checks run, so a
					// failed check still leaves them empty.
					messageInfos.Clear();
					ClearMessageInfo();
					EnsureMailboxSelected();
					EnsureMessageSet();
					IssueCommand((useUid ? "UID FETCH" : "FETCH"), messageSet, GetFetchItems());
					break;
				case ActionFetchHeaders:
					EnsureMailboxSelected();
					EnsureMessageSet();
					IssueCommand((useUid ? "UID FETCH" : "FETCH"), messageSet, alwaysReturnUids ? (peek ? "(BODY.PEEK[HEADER] UID)" : "(RFC822.HEADER UID)") : (peek ? "BODY.PEEK[HEADER]" : "RFC822.HEADER"));
					break;
				case ActionFetchText:
				{
					EnsureMailboxSelected();
					EnsureMessageSet();
					string ac3;
					if (partOffset > 0L || partEnd > 0L)
					{
						// A byte range always uses BODY.PEEK. With partOffset 1 and partEnd 100
						// the item is BODY.PEEK[]<0.100>.
						ac3 = "BODY.PEEK[]<" + ((partOffset == 0L) ? 0L : (partOffset - 1L)) + "." + ((partEnd > 0L) ? (partEnd - partOffset + 1L) : 0L) + ">";
					}
					else
					{
						if (fetchTextAndHeaders) 
						{
							ac3 = (peek ? "BODY.PEEK[]" : "RFC822");
						}
						else
						{
							ac3 = (peek ? "BODY.PEEK[TEXT]" : "RFC822.TEXT");
						}
					}
					IssueCommand((useUid ? "UID FETCH" : "FETCH"), messageSet, alwaysReturnUids ? ("(" + ac3 + " UID)") : ac3);
					break;
				}
				case ActionFetchPartMime:
					EnsureMailboxSelected();
					// partEnd below partOffset fails, so setting only partOffset with partEnd 0
					// makes this action throw.
					if (partId.Length == 0 || partEnd < partOffset)
					{
						throw new PgpException(ErrorMessageSetEmpty, "A valid PartId is required for this Action.");
					}
					IssueCommand((useUid ? "UID FETCH" : "FETCH"), messageSet, "BODY" + (peek ? ".PEEK" : "") + "[" + partId + ".MIME]");
					break;
				case ActionFetchPart:
				{
					EnsureMailboxSelected();
					string text;
					if (partId.Length == 0 || partEnd < partOffset)
					{
						throw new PgpException(ErrorMessageSetEmpty, "A valid PartId is required for this Action.");
					}
					text = "BODY" + (peek ? ".PEEK" : "") + "[" + partId + "]";
					if (partOffset > 0L || partEnd > 0L)
					{
						// With partId "2.1", partOffset 11 and partEnd 20 the item is
						// BODY[2.1]<10.10>.
						text = text + "<" + ((partOffset == 0L) ? 0L : (partOffset - 1L)) + "." + ((partEnd > 0L) ? (partEnd - partOffset + 1L) : 0L) + ">";
					}
					IssueCommand((useUid ? "UID FETCH" : "FETCH"), messageSet, text);
					break;
				}
				case ActionSetFlags:
					EnsureMailboxSelected();
					EnsureMessageSet();
					IssueCommand((useUid ? "UID STORE" : "STORE"), messageSet, BuildStoreArguments(ActionSetFlags));
					break;
				case ActionAddFlags:
					EnsureMailboxSelected();
					EnsureMessageSet();
					IssueCommand((useUid ? "UID STORE" : "STORE"), messageSet, BuildStoreArguments(ActionAddFlags));
					break;
				case ActionRemoveFlags:
					EnsureMailboxSelected();
					EnsureMessageSet();
					IssueCommand((useUid ? "UID STORE" : "STORE"), messageSet, BuildStoreArguments(ActionRemoveFlags));
					break;
				case ActionGetAcl:
				{
					string aa2 = EncodeMailboxName(mailbox);
					IssueCommand("GETACL", aa2);
					break;
				}
				case ActionDeleteAcl:
				{
					string aa2 = EncodeMailboxName(mailbox);
					string ac4 = aclUser;
					IssueCommand("DELETEACL", aa2, ac4);
					break;
				}
				case ActionSetAcl:
				{
					string aa2 = EncodeMailboxName(mailbox);
					string ac4 = aclUser;
					string bc = aclRights;
					// The user and rights are joined with one space and sent as a single argument.
					IssueCommand("SETACL", aa2, ac4 + " " + bc);
					break;
				}
				case ActionFetchMimeHeaders:
					EnsureMailboxSelected();
					EnsureMessageSet();
					partHeaders = "";
					// Uses the part number passed by the caller, not the partId field.
					IssueCommand((useUid ? "UID FETCH" : "FETCH"), messageSet, "BODY" + (peek ? ".PEEK" : "") + "[" + partNumber + ".MIME]");
					break;
				case ActionRawCommand:
					// The raw text is sent as the whole command. With ActionRawCommand no untagged
					// parser runs, but the lines are still logged.
					IssueCommand(rawCommand);
					break;
				}
			}
			finally
			{
				lock (SyncLock)
				{
					currentAction = ActionNone;
					RestorePreviousThread();
					responseMode = 0;
					if (LastError != null)
					{
						// After an error with code 201 the connection is dropped before pending
						// errors are rethrown.
						if (LastError.GetErrorCode() == 201)
						{
							try
							{
								SetConnected(false, false);
							}
							catch (PgpException)
							{
							}
						}
						ThrowPendingErrors();
					}
					if (action == ActionFetchText || action == ActionFetchPart)
					{
						base.CloseLocalFile();
					}
				}
			}
		}

		/// <summary>
		/// Builds the STORE data item: "+" adds, "-" removes and no sign replaces. Flags "\\Seen"
		/// give "+FLAGS (\\Seen)". With a Gmail update key set, labels "Work" give "+X-GM-LABELS
		/// (Work)".
		/// </summary>
		private string BuildStoreArguments(int action)
		{
			string text = "";
			if (action == ActionAddFlags)
			{
				text += "+";
			}
			else
			{
				if (action == ActionRemoveFlags)
				{
					text += "-";
				}
			}
			if (gmailUpdateKey.Length == 0) 
			{
				text = text + "FLAGS " + (Parenthesize(messageFlags));
			}
			else
			{
				text = text + (gmailUpdateKey + " " + (Parenthesize(gmailUpdateValue)));
			}
			return text;
		}

		/// <summary>
		/// The name is escaped and quoted first, and the quoted text is then converted to modified
		/// UTF-7 when that is on. IO errors are rethrown as PgpException.
		/// </summary>
		private string EncodeMailboxName(string name) {
			name = TokenReader2.EscapeAndQuote(name, true);
			if (utf7MailboxNames) 
			{
				try
				{
					name = codec.EncodeUtf7(name);
				}
				catch (IOException x)
				{
					throw new PgpException(x);
				}
			}
			return name;
		}

		private string DecodeMailboxName(string name)
		{
			if (utf7MailboxNames) 
			{
				try
				{
					name = codec.DecodeUtf7(name);
				}
				catch (IOException x)
				{
					throw new PgpException(x);
				}
			}
			return name;
		}

		/// <summary>
		/// With sort criteria set, it sends SORT over the message set, or else over the search
		/// criteria or ALL, and the untagged reply replaces messageSet. Set "1:10" with criteria
		/// "DATE" sends "SORT (DATE) UTF-8 1:10", and a reply "* SORT 3 1 2" gives "3,1,2".
		/// </summary>
		private void ApplySort()
		{
			if (sortCriteria.Length > 0)
			{
				EnsureMailboxSelected();
				searchResponse = "";
				string aa = ((GetSortCriteria().StartsWith("(", StringComparison.Ordinal)) ? "" : "(") + sortCriteria + (GetSortCriteria().EndsWith(")", StringComparison.Ordinal) ? "" : ")");
				string text = ((GetEncodingName().Length > 0) ? GetEncodingName() : "UTF-8");
				string aa2 = ((GetMessageSet().Length > 0) ? messageSet : ((searchCriteria.Length > 0) ? searchCriteria : "ALL"));
				responseMode = ModeSort;
				IssueCommand(((useUid) ? "UID SORT" : "SORT"), aa + " " + text + " " + aa2);
				responseMode = 0;
			}
		}

		/// <summary>
		/// Each header becomes one "Name: value" line ending in CRLF; with fold set, EncodeHeader
		/// wraps it at 72 columns.
		/// </summary>
		internal string FormatHeaders(bool fold)
		{
			string text = "";
			for (int i = 0; i < headers.GetCount(); i++)
			{
				TextAccumulator xqS = (TextAccumulator) headers.Get(i);
				if (fold)
				{
					text = text + (Configuration.EncodeHeader(xqS.GetPrefix() + ": ", xqS.GetContent(), 72)) + "\r\n";
				}
				else
				{
					text = text + (xqS.GetPrefix()) + ": " + (xqS.GetContent()) + "\r\n";
				}
			}
			return text;
		}

		/// <summary>
		/// NIL and null become "". With header decoding on, encoded words are decoded and folded
		/// lines joined; otherwise the value is returned as is.
		/// </summary>
		private string DecodeHeaderValue(string value)
		{
			value = EmptyIfNil(value);
			if (value.Length <= 0)
			{
				return "";
			}
			if (decodeHeaders)
			{
				return HeaderBlock.Unfold(Configuration.DecodeWords(value));
			}
			return value;
		}

		public void SetMessageBytes(byte[] data) {
			SetMessageBytes(data, true);
		}

		/// <summary>
		/// Loads raw body bytes. With resetCharset the charset is cleared so GetMessageData uses
		/// the Configuration charset; otherwise the fetched charset stays.
		/// </summary>
		public void SetMessageBytes(byte[] data, bool resetCharset) {
			messageData.Load(data);
			if (resetCharset) 
			{
				messageCharset = "";
			}
		}

		public byte[] GetMessageBytes() {
			return messageData.ToByteArray();
		}

		public override void OnDataReceived(byte[] data, bool endOfLine)
		{
			base.OnDataReceived(data, endOfLine);
			// During IDLE each complete line goes to OnIdleInfo. A handler that sets endIdle[0]
			// triggers DONE without waiting. Otherwise receiving is re-enabled for the next line.
			if (currentAction == ActionIdling)
			{
				if (ResponseText != null)
				{
					bool[] endIdle = new bool[1];
					try
					{
						OnIdleInfo(ResponseText, endIdle);
					}
					finally
					{
						ResponseText = null;
						if (endIdle[0])
						{
							EndIdle(false);
						}
						else
						{
							SetSendEnabled(true);
						}
					}
				}
			}
			else
			{
				if (currentAction == ActionIdleDone && ResponseText != null)
				{
					// After DONE, only the line carrying the IDLE tag completes it. A reply
					// without OK is stored as the last exception, and currentAction returns to 0,
					// which releases EndIdle's wait.
					if (ResponseText.StartsWith(idleTag + " ", StringComparison.Ordinal))
					{
						OnReplyText(1, ResponseText);
						if (!ResponseText.StartsWith(idleTag + " OK ", StringComparison.Ordinal))
						{
							SetLastException(new PgpException(311, "IMAP protocol error. " + ResponseText + "."));
						}
						idleTag = "";
						currentAction = 0;
					}
					else
					{
						// Untagged lines that arrive after DONE still reach the handler, but any
						// request to end the IDLE again is ignored.
						bool[] ignoredEndIdle = new bool[1];
						OnIdleInfo(ResponseText, ignoredEndIdle);
						SetSendEnabled(true);
					}
					ResponseText = null;
				}
			}
			// Counts down the limit set by WaitForResponse for a literal chunk and stops receiving
			// once it reaches zero.
			if (Transport.GetReceiveLimit() > 0)
			{
				Transport.SetReceiveLimit(Transport.GetReceiveLimit() - data.Length);
				if (Transport.GetReceiveLimit() == 0) 
				{
					SetSendEnabled(false);
				}
			}
		}

		public virtual void OnIdleInfo(string line, bool[] endIdle)
		{
			if (eventSink != null) 
			{
				eventSink.NotifyFlags(line, endIdle);
			}
		}

		public override void OnConnectionMessage(string message, int code, string description, string extra) {
			if (eventSink != null) 
			{
				eventSink.NotifyStatus(message, code, description);
			}
		}

		public override void ForwardLimit(int value) {
			if (eventSink != null) 
			{
				eventSink.NotifyCount(value);
			}
		}

		public override void ForwardCount(int value) {
			if (eventSink != null) 
			{
				eventSink.NotifyCode(value);
			}
		}

		public virtual void OnHeader(string name, string value) {
			if (eventSink != null) 
			{
				eventSink.NotifyTextPair(name, value);
			}
		}

		/// <summary>
		/// A continuation line is appended to the last stored header, and a named line adds a
		/// header while fewer than headerLimit are stored. With a limit of 2 and two headers
		/// stored, a continuation still joins the second header but a new header is dropped.
		/// OnHeader fires either way.
		/// </summary>
		private void AddHeaderLine(string name, string value, bool appendSeparator)
		{
			if (name.Length == 0 && headers.GetCount() > 0)
			{
				if (headerLimit == -1 || headers.GetCount() <= headerLimit)
				{
					((TextAccumulator) headers.GetLast()).AppendText(value, appendSeparator);
				}
			}
			else
			{
				if (name.Length > 0)
				{
					if (headerLimit == -1 || headers.GetCount() < headerLimit)
					{
						headers.AddItem(new TextAccumulator(name, value));
					}
				}
			}
			OnHeader(name, value);
		}

		/// <summary>
		/// Code 0 marks text sent, 1 text received and 2 a status message.
		/// </summary>
		public override void OnReplyText(int code, string text) {
			OnDataReceived(0);
			if (eventSink != null) 
			{
				eventSink.NotifyIndexedText(code, text);
			}
		}

		public void OnAclEntry(string mailboxName, string identifier, string rights) {
			if (eventSink != null) 
			{
				eventSink.NotifyTriple(mailboxName, identifier, rights);
			}
		}

		/// <summary>
		/// The mailbox is stored when the limit is -1 or the list is below a positive limit, so a
		/// limit of 0 stores none. The event fires regardless.
		/// </summary>
		public virtual void OnMailboxListed(string mailboxName, string delimiter, string attributes)
		{
			if (mailboxLimit == -1 || (mailboxLimit > 0 && GetMailboxCount() < mailboxLimit))
			{
				TriPartValue xhU = new TriPartValue(mailboxName, delimiter, attributes);
				mailboxes.AddItem(xhU);
			}
			if (eventSink != null) 
			{
				eventSink.NotifyDetails(mailboxName, delimiter, attributes);
			}
		}

		/// <summary>
		/// The Gmail fields always take the reported message's values, so they hold the last
		/// message's id, thread and labels afterwards. The record is stored under messageInfoLimit,
		/// and the event is skipped while events are suppressed.
		/// </summary>
		public virtual void OnMessageInfo(string uid, string subject, string date, string fromAddress, string flags, long size, string gmailId, string gmailThreadId, string gmailLabels)
		{
			gmailMessageId = gmailId;
			gmailMessageThreadId = gmailThreadId;
			gmailMessageLabels = gmailLabels;
			if (messageInfoLimit == -1 || (messageInfoLimit > 0 && GetGmailMessageCount() < messageInfoLimit))
			{
				RecordInfo xho = new RecordInfo(uid, subject, date, fromAddress, flags, size, gmailId, gmailThreadId, gmailLabels);
				messageInfos.AddItem(xho);
			}
			if (eventSink != null && !suppressEvents) 
			{
				eventSink.NotifyFullMessage(uid, subject, date, fromAddress, flags, size);
			}
		}

		/// <summary>
		/// Stores the part under messagePartLimit, with -1 unlimited and 0 none, and raises the
		/// part event unless events are suppressed.
		/// </summary>
		public virtual void OnMessagePart(string partNumber, long size, string mediaType, string fileName, string encoding, string parameters, string parentSubtype, string contentId, string disposition)
		{
			if (messagePartLimit == -1 || (messagePartLimit > 0 && GetAttachmentPartCount() < messagePartLimit))
			{
				EntryInfo xhj = new EntryInfo(partNumber, size, mediaType, fileName, encoding, parameters, parentSubtype, contentId, disposition);
				messageParts.AddItem(xhj);
			}
			if (eventSink != null && !suppressEvents) 
			{
				eventSink.NotifyEnvelope(partNumber, size, mediaType, fileName, encoding, parameters, parentSubtype, contentId, disposition);
			}
		}

		public virtual void OnTransferProgress(int trackerIndex, int bytesTransferred, string text) {
			if (eventSink != null) 
			{
				eventSink.NotifyProgress(trackerIndex, bytesTransferred, ProgressTrackers[trackerIndex].ComputePercent(bytesTransferred), text);
			}
		}

		/// <summary>
		/// Returns an empty array when the token decodes to NIL or to empty text; any other bytes
		/// are returned unchanged.
		/// </summary>
		private byte[] EmptyIfNil(byte[] data)
		{
			if (!EmptyIfNil(DecodeText(data)).Equals(""))
			{
				return data;
			}
			return SecurityProvider.EmptyBytes;
		}

		private string EmptyIfNil(string value)
		{
			if (value != null && !StringHelper.EqualsIgnoreCase(value, "NIL"))
			{
				return value;
			}
			return "";
		}

		/// <summary>
		/// The CAPABILITY reply is cached until the next connect, and the first check sends
		/// CAPABILITY, connecting if needed. A name must appear between spaces or at the end, so "*
		/// CAPABILITY IMAP4rev1 IDLE" matches "IDLE" but not "IDL".
		/// </summary>
		private bool HasCapability(string capability)
		{
			if (capabilities.Length == 0)
			{
				RunAction(ActionCapability);
			}
			return capabilities.IndexOf(" " + capability + " ", StringComparison.Ordinal) != - 1 || capabilities.EndsWith(" " + capability, StringComparison.Ordinal);
		}

		/// <summary>
		/// Adds labels through a STORE on the current message set by routing the flag update to
		/// X-GM-LABELS. The key and value are cleared in finally, so later flag calls use FLAGS
		/// again. Empty labels fail with 630 before anything is sent.
		/// </summary>
		public void AddGmailLabels(string labels)
		{
			if (GetLength(labels) == 0)
			{
				throw new PgpException(630, "Labels should not be empty.");
			}
			gmailMessageLabels = labels;
			gmailUpdateKey = "X-GM-LABELS";
			gmailUpdateValue = gmailMessageLabels;
			try
			{
				AddFlags(GetMessageFlags());
			}
			finally
			{
				gmailUpdateKey = "";
				gmailUpdateValue = "";
			}
		}

		/// <summary>
		/// Replaces the labels of the message set with gmailMessageLabels. That holds the last
		/// value set or the labels of the last reported message.
		/// </summary>
		public void ResetGmailLabels()
		{
			gmailUpdateKey = "X-GM-LABELS";
			gmailUpdateValue = gmailMessageLabels;
			try
			{
				ReplaceFlags();
			}
			finally
			{
				gmailUpdateKey = "";
				gmailUpdateValue = "";
			}
		}

		public void RemoveGmailLabels()
		{
			gmailUpdateKey = "X-GM-LABELS";
			gmailUpdateValue = gmailMessageLabels;
			try
			{
				RemoveFlags();
			}
			finally
			{
				gmailUpdateKey = "";
				gmailUpdateValue = "";
			}
		}

		/// <summary>
		/// Accepts a name containing "gmail", which adds the X-GM id, thread and label items to
		/// FETCH, or an empty name, which restores the standard list. Any other value throws 202
		/// after the profile field is already set.
		/// </summary>
		public void SetProfile(string profileName)
		{
			profile = profileName;
			if (profile.Contains("gmail"))
			{
				fetchItems = "(FLAGS INTERNALDATE RFC822.SIZE ENVELOPE BODYSTRUCTURE X-GM-MSGID X-GM-THRID X-GM-LABELS)";
			}
			else
			{
				if (StringHelper.IsEmpty(profile))
				{
					fetchItems = "(FLAGS INTERNALDATE RFC822.SIZE ENVELOPE BODYSTRUCTURE)";
				}
				else
				{
					throw new PgpException(202, "Invalid Profile value: " + profileName);
				}
			}
		}

		/// <summary>
		/// Appends the Gmail search keys to the criteria, with one space between parts. "UNSEEN"
		/// with raw text "has:attachment" and labels "(Work)" becomes "UNSEEN X-GM-RAW
		/// \"has:attachment\" X-GM-LABELS Work"; only one outer parenthesis on each side is removed
		/// from the labels.
		/// </summary>
		private string AppendGmailSearchCriteria(string criteria)
		{
			if (profile.Contains("gmail"))
			{
				if (gmailSearchString.Length > 0) 
				{
					criteria = criteria + ((criteria.Length > 0 && !criteria.EndsWith(" ", StringComparison.Ordinal)) ? " " : "") + "X-GM-RAW \"" + gmailSearchString + "\"";
				}
				if (gmailSearchId.Length > 0) 
				{
					criteria = criteria + ((criteria.Length > 0 && !criteria.EndsWith(" ", StringComparison.Ordinal)) ? " " : "") + "X-GM-MSGID " + gmailSearchId;
				}
				if (gmailSearchThreadId.Length > 0) 
				{
					criteria = criteria + ((criteria.Length > 0 && !criteria.EndsWith(" ", StringComparison.Ordinal)) ? " " : "") + "X-GM-THRID " + gmailSearchThreadId;
				}
				string text = gmailSearchLabels;
				if (text.StartsWith("(", StringComparison.Ordinal)) 
				{
					text = text.Substring(1);
				}
				if (text.EndsWith(")", StringComparison.Ordinal)) 
				{
					text = text.Substring(0, text.Length - 1);
				}
				if (text.Length > 0) 
				{
					criteria = criteria + ((criteria.Length > 0 && !criteria.EndsWith(" ", StringComparison.Ordinal)) ? " " : "") + "X-GM-LABELS " + text;
				}
			}
			return criteria;
		}
	}
}
