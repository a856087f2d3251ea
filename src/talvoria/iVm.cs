/*
 * Implements the client side of an IMAP mail session. Public methods mostly store an argument in a
 * field and call lE, which goes to RunAction. RunAction checks under the shared lock `r` that no
 * other action is running, connects first when needed, records the action in currentAction, and
 * builds the protocol command. SendCommand writes the tagged line and reads replies until the
 * matching tagged status. Untagged replies go to a parser chosen by currentAction; the parsers
 * fill the message, mailbox and header fields and raise events through eventSink. IDLE is the
 * exception: replies arrive asynchronously through GW until StopIdle sends DONE.
 */
using System;

namespace talvoria {

  /// <summary>
  /// Keeps the state of one session and of the most recently parsed message. Every action clears
  /// currentAction back to 0 when it ends, so only one action can run at a time.
  /// </summary>
  internal class iVm : iVf {
    /// <summary>
    /// Error numbers handed to RBi. G is thrown when the local file already exists, f when the
    /// message set is empty, and czf when the Gmail extensions are missing. The other constants
    /// carry the same numbers that several throws write out literally (311, 312, 314, 317, 630).
    /// </summary>
    public const int r = 311;
    public const int czc = 312;
    public const int czd = 313;
    public const int E = 314;
    public const int f = 315;
    public const int cze = 317;
    public const int G = 318;

    public const int w = 630;

    public const int czf = 635;
    /// <summary>
    /// Action codes kept in currentAction. RunAction's switch uses the raw numbers (for example
    /// case 4 is select), so a constant and its case label must change together. SubAction values
    /// go in subAction instead and only redirect how SendCommand treats untagged replies.
    /// </summary>
    private const int ActionNoop = 1;
    private const int ActionConnect = 2;
    private const int ActionLogout = 3;

    private const int ActionSelect = 4;

    private const int ActionExamine = 5;

    private const int ActionCreateMailbox = 6;

    private const int ActionDeleteMailbox = 7;

    private const int ActionRenameMailbox = 8;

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

    private const int ActionCustomCommand = 28;

    private const int SubActionFetchAfterSearch = 29;

    private const int SubActionSort = 30;

    private const int ActionGetAcl = 31;

    private const int ActionDeleteAcl = 32;

    private const int ActionSetAcl = 33;

    private const int ActionFetchPartMimeHeaders = 50;

    private const int ActionFetchMimeHeaders = 51;

    private const int ActionStartIdle = 52;

    private const int ActionIdling = 53;

    private const int ActionCapability = 54;

    private const int ActionStopIdle = 55;

    /// <summary>
    /// il (0) is the "no action running" value that RunAction compares currentAction against.
    /// </summary>
    public const int il = 0;

    public const int iz = 1;

    public const int cr = 2;

    public const int ci = 3;

    public const int cc = 4;

    public const int cE = 5;

    public const int cf = 6;

    public const int cX = 7;
    /// <summary>
    /// cb is the default value passed to hK in ResetState. During connect, when sx() gives 0 and
    /// Be() equals cb, the STARTTLS path is used.
    /// </summary>
    internal const int cb = 143;
    internal const int cu = 993;

    /// <summary>
    /// czj and czk are the bracket strings that SortMessageSet and AppendGmailSearchCriteria check
    /// for and add.
    /// </summary>
    internal const string czj = "(";

    internal const string czk = ")";

    /// <summary>
    /// 0 when idle, otherwise an Action constant. It is changed under the lock `r` in RunAction,
    /// but B, StopIdle and GW also set it directly while IDLE runs.
    /// </summary>
    private int currentAction;

    /// <summary>
    /// Set to SubActionFetchAfterSearch or SubActionSort while a search or sort runs, so
    /// SendCommand routes untagged lines to the right handler. RunAction resets it to 0 before and
    /// after each action.
    /// </summary>
    private int subAction;

    private int messageCount;

    /// <summary>
    /// messageSize and messageSizeLong are always assigned together from BODYSTRUCTURE or
    /// RFC822.SIZE. Only messageSizeLong can also be set through the MessageSizeLong config key.
    /// </summary>
    private long messageSize;

    private long messageSizeLong;

    /// <summary>
    /// A flat array of alias/charset pairs: even slots hold alias names, odd slots hold the charset
    /// each one maps to. Null means no aliases.
    /// </summary>
    private string[] charsetAliases;

    private int recentMessageCount;

    private bool enableIdle;

    /// <summary>
    /// True when IDLE opened the connection itself, so the connection is closed again when IDLE
    /// stops or fails to start.
    /// </summary>
    private bool disconnectAfterIdle;

    /// <summary>
    /// While true, D and i still store message infos and parts but raise no events. Set only around
    /// ParseFetchInfoResponse.
    /// </summary>
    private bool suppressMessageInfoEvents;

    private bool useUids;

    private bool peek;

    /// <summary>
    /// Holds the last untagged SEARCH or SORT line, for example "* SEARCH 4 7 9". The search case
    /// and SimpleSearch read ids from it after skipping its first two tokens.
    /// </summary>
    private string searchResponse;

    private bool mailboxSelected;
    private bool overwrite;

    private bool foldHeaders;

    private long fetchRangeStart;

    private long fetchRangeEnd;

    private bool ignoreEmptyHeaderFields;

    private bool autoDecodeText;

    private bool autoDecodeParts;

    private bool alwaysReturnUids;

    /// <summary>
    /// When true, a search only reports the matching ids as empty message infos and does not fetch
    /// each message. The FetchAfterSearch config key shows and sets the inverse.
    /// </summary>
    private bool skipFetchAfterSearch;

    /// <summary>
    /// Incremented before each command in SendCommand, so after a command it holds that command's
    /// tag number. B uses this to record the IDLE tag.
    /// </summary>
    private int commandTag;

    private iwH eventSink;

    private bool useAttachmentNameParam;

    private bool includeHeaders;

    private bool fetchTextAndHeaders;

    private bool sendIdCommand;

    private string aclUser = "";

    private string aclRights = "";

    private string customCommand = "";

    private string mailbox = "Inbox";

    private string mailboxFlags = "";

    private string contentEncoding = "";

    private string messageCharset = "";

    private string messageContentType = "";

    private string messageDate = "";

    private string messageInternalDate = "";

    private string messageFlags = "";

    private string messageFrom = "";

    /// <summary>
    /// headerLimit, like messagePartLimit, messageInfoLimit and mailboxLimit, uses -1 for no limit.
    /// For the three collection limits, 0 stores nothing but still raises events.
    /// </summary>
    private int headerLimit = -1;

    private RCi messageHeaders = new RCi();

    private string messageId = "";

    private string messageInReplyTo = "";

    private string messageNetId = "";

    private string messageReplyTo = "";

    private string messageSender = "";

    private string messageSet = "";

    private string parsedGmailMessageId = "";

    private string parsedGmailThreadId = "";

    private string parsedGmailLabels = "";

    private string messageSubject = "";

    private RBV messageText = new RBV();

    private string messageTextCharset = "";

    private string newMailboxName = "";
    private string fetchPartId = "";

    private string password = "";

    private string mimePartHeaders = "";
    private string searchCriteria = "";
    private string sortCriteria = "";
    private string serverCapabilities = "";
    private string lastFetchResponse = "";
    /// <summary>
    /// Item list for info fetches and for the fetch after a search. lN replaces it when the profile
    /// changes, so a custom FetchOption must be set after Profile.
    /// </summary>
    private string fetchOption = "(FLAGS INTERNALDATE RFC822.SIZE ENVELOPE BODYSTRUCTURE)";

    private string user = "";

    private bool autoDecodeHeaders = true;

    private string uidValidity = "";

    private string authorizationIdentity = "";

    private string partEncoding = "";

    private string partCharset = "";

    private int messagePartLimit = -1;

    private int messageInfoLimit = -1;

    private int mailboxLimit = -1;

    private RCi recipients = new RCi();

    private RCi messageParts = new RCi();

    private RCi messageInfos = new RCi();

    private RCi mailboxes = new RCi();

    private bool utf7MailboxNames = true;

    /// <summary>
    /// One encoder is shared by mailbox-name conversion and by DecodeContent. DecodeContent
    /// reconfigures it on every call.
    /// </summary>
    private ixQ encoder = new ixQ(null, new Object());

    private string appendDateTime = "";

    /// <summary>
    /// When dbs is non-empty, BuildStoreItems stores dbs with the parenthesized dbt instead of
    /// FLAGS with messageFlags. The Gmail label methods set these two fields only for the length of
    /// one call.
    /// </summary>
    protected internal string dbs = "";

    protected internal string dbt = "";
    private string profile = "";
    /// <summary>
    /// Tag string of the running IDLE command. GW matches it against incoming lines to find the end
    /// of IDLE.
    /// </summary>
    private string idleTag = "";
    private string gmailSearchString = "";
    private string gmailSearchId = "";
    private string gmailSearchThreadId = "";
    private string gmailSearchLabels = "";

    private string gmailMessageId = "";
    private string gmailMessageThreadId = "";
    private string gmailMessageLabels = "";

    /// <summary>
    /// The owner becomes the event sink only if it implements iwH. Otherwise events are dropped
    /// silently.
    /// </summary>
    public iVm(Object owner, Object context) : base(owner, context) {
      if (owner is iwH) {
        eventSink = (iwH)owner;
      }
      this.ResetState();
    }

    public override void tC() {
      this.ResetState();
    }

    /// <summary>
    /// Returns every setting and every parsed value to its default, including credentials, limits
    /// and collections. New collection objects are created, so references obtained earlier keep
    /// their old contents.
    /// </summary>
    private void ResetState() {
      aclUser = "";
      aclRights = "";
      currentAction = 0;
      subAction = 0;
      customCommand = "";
      mailbox = "Inbox";
      mailboxFlags = "";
      contentEncoding = "";
      messageCharset = "";
      messageContentType = "";
      messageCount = 0;
      messageDate = "";
      messageInternalDate = "";
      messageFlags = "";
      messageFrom = "";
      headerLimit = -1;
      messageHeaders = new RCi();
      messageId = "";
      messageInReplyTo = "";
      messageNetId = "";
      messageReplyTo = "";
      messageSender = "";
      messageSet = "";
      parsedGmailMessageId = "";
      parsedGmailThreadId = "";
      parsedGmailLabels = "";
      messageSize = 0L;
      messageSizeLong = 0L;
      messageSubject = "";
      messageText = new RBV();
      messageTextCharset = "";
      newMailboxName = "";
      fetchPartId = "";
      password = "";
      recentMessageCount = 0;
      mimePartHeaders = "";
      searchCriteria = "";
      sortCriteria = "";
      serverCapabilities = "";
      lastFetchResponse = "";
      fetchOption = "(FLAGS INTERNALDATE RFC822.SIZE ENVELOPE BODYSTRUCTURE)";
      enableIdle = false;
      useUids = false;
      peek = false;
      user = "";
      searchResponse = null;
      mailboxSelected = false;
      overwrite = false;
      foldHeaders = false;
      suppressMessageInfoEvents = false;
      fetchRangeStart = 0L;
      fetchRangeEnd = 0L;
      ignoreEmptyHeaderFields = false;
      autoDecodeParts = false;
      autoDecodeText = false;
      autoDecodeHeaders = true;
      alwaysReturnUids = false;
      uidValidity = "";
      skipFetchAfterSearch = false;
      authorizationIdentity = "";
      partEncoding = "";
      partCharset = "";
      commandTag = 0;
      messagePartLimit = -1;
      messageInfoLimit = -1;
      mailboxLimit = -1;
      recipients = new RCi();
      messageParts = new RCi();
      messageInfos = new RCi();
      mailboxes = new RCi();
      utf7MailboxNames = true;
      encoder = new ixQ(null, new Object());
      appendDateTime = "";
      useAttachmentNameParam = false;
      dbs = "";
      dbt = "";
      includeHeaders = false;
      fetchTextAndHeaders = false;
      sendIdCommand = false;
      hs(RHH.laf);
      encoder.vL(true);
      // The default port value cb goes through hK, the same call mq uses for its argument. Any RBi
      // is ignored so that a reset cannot fail at this step.
      try {
        hK(cb);
      }
      catch (RBi) {
      }
      ddb = cb;
    }

    public override void kV(Object owner) {
      if (owner is iwH) {
        eventSink = (iwH)owner;
      }
      base.kV(owner);
    }

    /// <summary>
    /// Value 6 also sets the y flag inherited through iVw, before the base class records the
    /// mechanism.
    /// </summary>
    public override void PV(int mechanism) {
      if (mechanism == 6) {
        ((iVw)this).y = true;
      }
      base.PV(mechanism);
    }

    public override void Pu(int mode) {
      base.Pu(mode);
      // Mode 0 clears the charset on u, and mode 1 sets it to ISO-2022-JP. Other modes only reach
      // the base class.
      if (mode == 0) {
        ((RHH)this).u.R(null);
      }
      else if (mode == 1) {
        ((RHH)this).u.R("ISO-2022-JP");
      }
    }

    /// <summary>
    /// Reads or writes a setting by name. When config.T() is true, the current value comes back as
    /// a string. Otherwise the value from config is stored and "" is returned. Some keys start
    /// protocol actions instead of storing anything, and names not matched here go to the base
    /// class.
    /// </summary>
    protected internal override string QZ(RHB config) {
      if (config.w("AlwaysReturnUIDs")) {
        if (config.T()) {
          return alwaysReturnUids.ToString();
        }
        alwaysReturnUids = config.U();
      }
      else if (config.w("PrivateSimpleSearch")) {
        if (config.T()) {
          // Runs a search that lists ids only and returns them without fetching. A set request for
          // this key does nothing.
          return SimpleSearch();
        }
      }
      else if (config.w("FetchOption")) {
        if (config.T()) {
          return fetchOption;
        }
        fetchOption = config.w();
      }
      else if (config.w("EnableIMAPIDLE")) {
        if (config.T()) {
          return enableIdle.ToString();
        }
        enableIdle = config.U();
      }
      else if (config.w("MessagePartLimit")) {
        if (config.T()) {
          return messagePartLimit.ToString();
        }
        messagePartLimit = config.D();
      }
      else if (config.w("MessageInfoLimit")) {
        if (config.T()) {
          return messageInfoLimit.ToString();
        }
        messageInfoLimit = config.D();
      }
      else if (config.w("MailboxLimit")) {
        if (config.T()) {
          return mailboxLimit.ToString();
        }
        mailboxLimit = config.D();
      }
      else if (config.w("HeaderLimit")) {
        if (config.T()) {
          return headerLimit.ToString();
        }
        headerLimit = config.D();
      }
      else if (config.w("IgnoreEmptyHeaderFields")) {
        if (config.T()) {
          return ignoreEmptyHeaderFields.ToString();
        }
        ignoreEmptyHeaderFields = config.U();
      }
      else if (config.w("AuthorizationIdentity")) {
        if (config.T()) {
          return authorizationIdentity ?? "";
        }
        authorizationIdentity = config.w();
      }
      else if (config.w("AutoDecodeText")) {
        if (config.T()) {
          return autoDecodeText.ToString();
        }
        autoDecodeText = config.U();
      }
      else if (config.w("AutoDecodeHeaders")) {
        if (config.T()) {
          return mL().ToString();
        }
        this.mO(config.U());
      }
      else if (config.w("FetchAfterSearch")) {
        if (config.T()) {
          // The stored flag means skip, so it is inverted both ways: true for FetchAfterSearch is
          // stored as false.
          return (!skipFetchAfterSearch).ToString();
        }
        skipFetchAfterSearch = !config.U();
      }
      else if (config.w("MessageSizeLong")) {
        if (config.T()) {
          return messageSizeLong.ToString();
        }
        messageSizeLong = config.Y();
      }
      else if (config.w("FetchMessageMIMEPartHeaders")) {
        if (config.T()) {
          // In set mode this key runs a MIME-header fetch for the given part id and returns the
          // headers it collected. In get mode it returns "".
          return "";
        }
        h(config.e());
        return mimePartHeaders;
      }
      else if (config.w("UTF7MailboxNames")) {
        if (config.T()) {
          return utf7MailboxNames.ToString();
        }
        utf7MailboxNames = config.U();
      }
      else if (config.w("AppendToMailboxDateTime")) {
        if (config.T()) {
          return appendDateTime;
        }
        appendDateTime = config.w();
      }
      else if (config.w("UseAttachmentNameParam")) {
        if (config.T()) {
          return useAttachmentNameParam.ToString();
        }
        useAttachmentNameParam = config.U();
      }
      else if (config.w("AuthMechanism")) {
        if (config.T()) {
          return base.X().ToString();
        }
        this.PV(config.D());
      }
      else if (config.w("IncludeHeaders")) {
        if (config.T()) {
          return includeHeaders.ToString();
        }
        includeHeaders = config.U();
      }
      else if (config.w("FetchTextAndHeaders")) {
        if (config.T()) {
          return fetchTextAndHeaders.ToString();
        }
        fetchTextAndHeaders = config.U();
      }
      else if (config.w("SendIDCommand")) {
        if (config.T()) {
          return sendIdCommand.ToString();
        }
        sendIdCommand = config.U();
      }
      else if (config.w("CharsetAlias")) {
        if (config.T()) {
          return this.GetCharsetAliases();
        }
        this.SetCharsetAliases(config.w());
      }
      else if (config.w("FetchMessageInfoResp")) {
        if (config.T()) {
          return GetLastFetchResponse();
        }
        this.ParseFetchInfoResponse(config.w());
      }
      else if (config.w("MessageHeadersStringFolded")) {
        if (config.T()) {
          if (!foldHeaders) {
            return "False";
          }
          return "True";
        }
        foldHeaders = config.U();
      }
      else if (config.w("IsIDLING") && config.T()) {
        // Reports True only while connected and either starting or inside IDLE.
        if (Ay()) {
          if (currentAction == ActionStartIdle || currentAction == ActionIdling) {
            return "True";
          }
        }
        return "False";
      }
      else if (config.w("Profile")) {
        if (config.T()) {
          return profile;
        }
        this.lN(config.e());
      }
      else if (config.w("GmailMessageLabels")) {
        if (config.T()) {
          return gmailMessageLabels;
        }
        gmailMessageLabels = config.e();
      }
      else if (config.w("GmailMessageId")) {
        if (config.T()) {
          return gmailMessageId;
        }
        gmailMessageId = config.e();
      }
      else if (config.w("GmailMessageThreadId")) {
        if (config.T()) {
          return gmailMessageThreadId;
        }
        gmailMessageThreadId = config.e();
      }
      else if (config.w("GmailSearchCriteriaString")) {
        if (config.T()) {
          return gmailSearchString;
        }
        gmailSearchString = config.e();
      }
      else if (config.w("GmailSearchCriteriaId")) {
        if (config.T()) {
          return gmailSearchId;
        }
        gmailSearchId = config.e();
      }
      else if (config.w("GmailSearchCriteriaThreadId")) {
        if (config.T()) {
          return gmailSearchThreadId;
        }
        gmailSearchThreadId = config.e();
      }
      else if (config.w("GmailSearchCriteriaLabels")) {
        if (config.T()) {
          return gmailSearchLabels;
        }
        gmailSearchLabels = config.e();
      }
      else if (config.w("GmailResetMessageLabels") && config.T()) {
        // GmailResetMessageLabels and GmailUnsetMessageLabels take effect on a get request, while
        // GmailAddMessageLabels needs a set request because it uses the label text passed in.
        oN();
      }
      else if (config.w("GmailAddMessageLabels") && !config.T()) {
        this.lA(config.e());
      }
      else if (config.w("GmailUnsetMessageLabels") && config.T()) {
        ot();
      }
      else if (config.w("GmailId") && config.T()) {
        // config.s() is used as the index into messageInfos. Entries come from ParseMessageInfo,
        // so they carry the Gmail ids only when the fetch asked for the X-GM items.
        return ((ixN)messageInfos.s(config.s())).K();
      }
      else if (config.w("GmailLabels") && config.T()) {
        return ((ixN)messageInfos.s(config.s())).g();
      }
      else if (config.w("GmailThreadId") && config.T()) {
        return ((ixN)messageInfos.s(config.s())).w();
      }
      else {
        return base.QZ(config);
      }
      return "";
    }

    /// <summary>
    /// Starts IDLE without blocking. It fails if another action is running or the server's
    /// capability line lacks IDLE. HasCapability and lE(4) connect and select the mailbox first
    /// when needed. After the untagged IDLE command is sent, replies arrive through GW and the
    /// session stays in ActionIdling until o or an event handler stops it.
    /// </summary>
    public void B() {
      if (currentAction != 0) {
        throw new RBi(312, "Busy performing current action.");
      }
      // Ay() reports an open connection, as RunAction's connect step relies on. If this call has
      // to connect, the connection is closed again when IDLE ends.
      disconnectAfterIdle = !Ay();
      try {
        if (!HasCapability("IDLE")) {
          throw new RBi(311, "The IMAP server does not support IDLE.");
        }
        lE(4);
        this.SendCommand("IDLE", null, null, null, false);
        dA(true);
        currentAction = ActionIdling;
        // SendCommand has just incremented commandTag, so this is the tag of the IDLE command
        // itself. GW waits for a line that starts with it.
        idleTag = RHz.Hy(commandTag);
      }
      finally {
        // If anything failed before idling began and the connection was opened here, it is closed
        // and any close error is ignored, so the original exception still propagates.
        if (currentAction != ActionIdling && Ay() && disconnectAfterIdle) {
          try {
            L(false, false);
          }
          catch (RBi) {
          }
        }
      }
    }

    /// <summary>
    /// Returns at once when nothing is running. Any action other than an established IDLE is
    /// refused. StopIdle(true) blocks until GW sees the tagged end of IDLE.
    /// </summary>
    public void o() {
      if (currentAction == 0) {
        return;
      }
      if (currentAction != ActionIdling) {
        throw new RBi(311, "IDLE has not yet started. Please wait and retry the action.");
      }
      this.StopIdle(true);
    }

    public void R() {
      lE(10);
    }

    public void h() {
      lE(12);
    }

    public void v() {
      lE(14);
    }

    /// <summary>
    /// Connects and logs in through action 2. When sendIdCommand is set and the server lists ID, an
    /// ID command is sent through mk. With a Gmail profile, a server without X-GM-EXT-1 is logged
    /// out and an exception is thrown, so no session stays open in that case.
    /// </summary>
    public void I() {
      lE(2);
      if (sendIdCommand && HasCapability("ID")) {
        String command = "ID (\"name\" \"IPWorksIMAP\")";
        this.mk(command);
      }
      if (profile.Contains("gmail") && !HasCapability("X-GM-EXT-1")) {
        WP();
        throw new RBi(czf, "Gmail extensions are not supported: Connection aborted.");
      }
    }

    public void L() {
      lE(ActionCopy);
    }

    public void X() {
      lE(6);
    }

    public void z() {
      lE(7);
    }

    public void ND() {
      lE(ActionMarkDeleted);
    }

    /// <summary>
    /// aclUser must be stored before the action runs, because RunAction builds the command from the
    /// field. L(user, rights) follows the same pattern.
    /// </summary>
    public void U(String aclUserName) {
      aclUser = aclUserName;
      lE(ActionDeleteAcl);
    }

    public void NN() {
      lE(ActionGetAcl);
    }

    public void L(String aclUserName, String rights) {
      aclUser = aclUserName;
      aclRights = rights;
      lE(ActionSetAcl);
    }

    /// <summary>
    /// Runs the search with skipFetchAfterSearch forced on, then returns the id part of the reply.
    /// For "* SEARCH 4 7 9" the two spaces are at 1 and 8, so RHz.IM receives position 9. A reply
    /// with fewer than two spaces gives "". The flag is restored in finally even when the search
    /// throws.
    /// </summary>
    private String SimpleSearch() {
      skipFetchAfterSearch = true;
      try {
        s(searchCriteria);
        int position = searchResponse.IndexOf(" ");
        if (position == -1) {
          return "";
        }
        position = searchResponse.IndexOf(" ", position + 1);
        if (position == -1) {
          return "";
        }
        return RHz.IM(searchResponse, position + 1);
      }
      finally {
        skipFetchAfterSearch = false;
      }
    }

    public override void WP() {
      lE(3);
    }

    public void Nm() {
      lE(5);
    }

    public void NB() {
      lE(13);
    }

    public void No() {
      lE(ActionFetchHeaders);
    }

    /// <summary>
    /// Clears both charsets first so a charset learned for an earlier message or part cannot apply
    /// to text fetched afterwards.
    /// </summary>
    public void NE() {
      messageCharset = "";
      partCharset = "";
      lE(ActionFetchInfo);
    }

    /// <summary>
    /// Fetches one body part. A LocalFile that already exists is refused unless overwrite is set.
    /// With autoDecodeParts, the part's MIME headers are fetched first so ParsePartMimeHeaders can
    /// fill partEncoding and partCharset for ProcessTextLine. When p() and includeHeaders both
    /// hold, the part's MIME headers are emitted through ParseHeaders before the body. base.f()
    /// runs however the fetch ends.
    /// </summary>
    public void T(String partId) {
      if (!overwrite && dcw.Length > 0 && new RBz(dcw).w()) {
        throw new RBi(G, "LocalFile already exists and Overwrite is False.");
      }
      mh(partId);
      if (autoDecodeParts) {
        partEncoding = "";
        partCharset = "";
        lE(ActionFetchPartMimeHeaders);
      }
      try {
        if (p() && includeHeaders) {
          try {
            if (dcw.Length != 0) {
              // J(0L) runs only when dcw (the local file name) is set. A failure is reported
              // through kZ and GP and does not stop the fetch.
              J(0L);
            }
          }
          catch (RBi ex) {
            kZ(ex);
            this.GP(ex);
          }
          RunAction(ActionFetchMimeHeaders, partId);
        }
        lE(ActionFetchPart);
      }
      finally {
        base.f();
      }
    }

    /// <summary>
    /// Fetches the message text, subject to the same overwrite rule as T. When includeHeaders
    /// applies, the headers are fetched separately first, except with fetchTextAndHeaders, where
    /// the single whole-message fetch already carries them.
    /// </summary>
    public void NS() {
      if (!overwrite && dcw.Length > 0 && new RBz(dcw).w()) {
        throw new RBi(G, "LocalFile already exists and Overwrite is False.");
      }
      try {
        if (p() && includeHeaders) {
          try {
            if (dcw.Length != 0) {
              J(0L);
            }
          }
          catch (RBi ex) {
            kZ(ex);
            this.GP(ex);
          }
          if (!fetchTextAndHeaders) {
            lE(ActionFetchHeaders);
          }
        }
        lE(ActionFetchText);
      }
      finally {
        base.f();
      }
    }

    public void NR() {
      lE(ActionList);
    }

    public void Ny() {
      lE(ActionListSubscribed);
    }

    public String p(String value) {
      return iGj.I(value);
    }

    public void Nh() {
      lE(ActionMove);
    }

    public void NF() {
      lE(ActionNoop);
    }

    public void v(String newName) {
      newMailboxName = newName;
      lE(ActionRenameMailbox);
    }

    public void Nk() {
      lE(ActionSetFlags);
    }

    /// <summary>
    /// A null criteria becomes "". The search case then uses "ALL" only if sort criteria are
    /// present.
    /// </summary>
    public void s(String criteria) {
      searchCriteria = ((criteria != null) ? criteria : "");
      lE(ActionSearch);
    }

    public void Nv() {
      lE(ActionSelect);
    }

    public void q(String flags) {
      messageFlags = flags;
      lE(ActionAddFlags);
    }

    public void NI() {
      lE(ActionSubscribe);
    }

    public void NP() {
      lE(ActionRemoveFlags);
    }

    public void Nj() {
      lE(ActionUnsubscribe);
    }

    /// <summary>
    /// Routes output to the given stream through a. When base.l is non-null afterwards, dcw is
    /// cleared so the local-file checks in T, NS and ParseTextResponse no longer apply.
    /// </summary>
    public void Y(RCD stream) {
      a(stream);
      if (base.l != null) {
        dcw = "";
      }
    }

    public void h(String partId) {
      RunAction(ActionFetchMimeHeaders, partId);
    }

    public bool NC() {
      return peek;
    }

    public void mU(bool value) {
      peek = value;
    }

    public String NA() {
      return authorizationIdentity;
    }

    public void mm(String value) {
      authorizationIdentity = value;
    }

    public int NL() {
      return currentAction;
    }

    public void mT(long value) {
      fetchRangeStart = value;
    }

    public long NG() {
      return fetchRangeStart;
    }

    public void ml(long value) {
      fetchRangeEnd = value;
    }

    public long NX() {
      return fetchRangeEnd;
    }

    public void mE(String value) {
      dbs = value;
    }

    public void mb(String value) {
      dbt = value;
    }

    /// <summary>
    /// Sends free-form command text. When enableIdle is set and RHz.It matches the text against
    /// IDLE, it runs as ActionStartIdle. RunAction then blocks in that command until some later
    /// action call sends DONE.
    /// </summary>
    public void mk(String command) {
      customCommand = ((command != null) ? command : "");
      if (enableIdle && RHz.It(command, "IDLE")) {
        lE(ActionStartIdle);
        return;
      }
      lE(ActionCustomCommand);
    }

    public String Nu() {
      return mailbox;
    }

    public void mj(String value) {
      mailbox = ((value != null) ? value : "");
    }

    public String NW() {
      return mailboxFlags;
    }

    public ixP mp(int index) {
      mW(index);
      return ((ixP)recipients.v(index));
    }

    /// <summary>
    /// Rejects indexes outside 0 to count-1 and replaces a null slot with an empty ixP, so mp never
    /// returns null.
    /// </summary>
    internal void mW(int index) {
      if (index < 0 || index >= recipients.T()) {
        throw new RBi(202, "Invalid RecipientIndex.");
      }
      if (recipients.v(index) == null) {
        recipients.Y(new ixP(), index);
      }
    }

    public RCi NQ() {
      return recipients;
    }

    public String Nz() {
      return iNO.a(recipients, 0);
    }

    public String tD() {
      return iNO.a(recipients, 1);
    }

    public int tB() {
      return recipients.T();
    }

    /// <summary>
    /// Resizes the recipient list. A smaller count goes to recipients.U, and a larger one appends
    /// empty ixP entries (for example 2 to 5 adds three). A negative count is ignored. mx does the
    /// same for mailboxes.
    /// </summary>
    public void mv(int count) {
      if (count >= 0) {
        if (count <= recipients.T()) {
          recipients.U(count);
          return;
        }
        for (int index = recipients.T(); index < count; index++) {
          recipients.Add(new ixP());
        }
      }
    }

    public RCi to() {
      return messageInfos;
    }

    public int tR() {
      return messageInfos.T();
    }

    public RCi th() {
      return messageParts;
    }

    public int tv() {
      return messageParts.T();
    }

    public ixf mr(int index) {
      ms(index);
      return ((ixf)mailboxes.v(index));
    }

    internal void ms(int index) {
      if (index < 0 || index >= mailboxes.T()) {
        throw new RBi(202, "Invalid MailboxIndex.");
      }
      if (mailboxes.v(index) == null) {
        mailboxes.Y(new ixf(), index);
      }
    }

    public RCi tI() {
      return mailboxes;
    }

    public int tL() {
      return mailboxes.T();
    }

    public void mx(int count) {
      if (count >= 0) {
        if (count <= mailboxes.T()) {
          mailboxes.U(count);
          return;
        }
        for (int index = mailboxes.T(); index < count; index++) {
          mailboxes.Add(new ixf());
        }
      }
    }

    public int tX() {
      return Be();
    }

    public void mq(int port) {
      hK(port);
    }

    public String tz() {
      return base.Bu();
    }

    public void mA(String host) {
      ku(host);
    }

    public String mD() {
      return contentEncoding;
    }

    public String mN() {
      return messageContentType;
    }

    public int mt() {
      return messageCount;
    }

    public String mm() {
      return messageDate;
    }

    public String mB() {
      return messageInternalDate;
    }

    public String mo() {
      return messageFlags;
    }

    public void mN(String value) {
      messageFlags = ((value != null) ? value : "");
    }

    public String mE() {
      return messageFrom;
    }

    public RCi mS() {
      return messageHeaders;
    }

    public String mR() {
      return lW(foldHeaders);
    }

    public void md(String headers) {
      ifT.U(messageHeaders, headers);
    }

    public String my() {
      return messageId;
    }

    public String mh() {
      return messageInReplyTo;
    }

    public String mF() {
      return messageNetId;
    }

    public String mk() {
      return messageReplyTo;
    }

    public String mv() {
      return messageSender;
    }

    public String mI() {
      return messageSet;
    }

    /// <summary>
    /// Changing the set, or passing null, clears contentEncoding and partEncoding so decoding does
    /// not reuse the encoding of a different message. SortMessageSet also reaches this path when it
    /// rewrites the set.
    /// </summary>
    public void mF(String value) {
      if (value == null || !value.Equals(messageSet)) {
        contentEncoding = partEncoding = "";
      }
      messageSet = ((value != null) ? value : "");
    }

    public long mP() {
      return messageSize;
    }

    public String mj() {
      return messageSubject;
    }

    /// <summary>
    /// Decodes the stored text bytes with messageTextCharset, after alias lookup, when a charset is
    /// known. Otherwise u's default conversion is used. If decoding throws, the error is reported
    /// through FG and the bytes are converted by RHz.IN with a null charset, so the getter itself
    /// does not throw.
    /// </summary>
    public String mC() {
      try {
        if (messageTextCharset.Length > 0) {
          return RHz.IN(messageText.h(), ResolveCharsetAlias(messageTextCharset));
        }
        else {
          return ((RHH)this).u.X(messageText.h());
        }
      }
      catch (Exception ex) {
        RBi error = new RBi(ex);
        FG(error.U(), error.T());
        return RHz.IN(messageText.h(), null);
      }
    }

    /// <summary>
    /// The text is stored as bytes encoded by u, so the charset captured from a fetch no longer
    /// applies and is cleared.
    /// </summary>
    public void mi(String value) {
      String text = ((value != null) ? value : "");
      messageText.I(((RHH)this).u.c(text));
      messageTextCharset = "";
    }

    /// <summary>
    /// Sets both flags together. ProcessTextLine decodes message text only when both are true and
    /// decodes parts whenever autoDecodeParts is true.
    /// </summary>
    public void mG(bool value) {
      autoDecodeParts = value;
      autoDecodeText = value;
    }

    public bool mA() {
      return autoDecodeParts;
    }

    public void mO(bool value) {
      autoDecodeHeaders = value;
    }

    public bool mL() {
      return autoDecodeHeaders;
    }
    public bool mG() {
      return overwrite;
    }

    public void mY(bool value) {
      overwrite = value;
    }

    public bool mX() {
      return foldHeaders;
    }

    public void mC(bool value) {
      foldHeaders = value;
    }

    public String mu() {
      return fetchPartId;
    }

    public void mh(String value) {
      fetchPartId = ((value != null) ? value : "");
    }

    public String mW() {
      return password;
    }

    public void mZ(String value) {
      password = ((value != null) ? value : "");
    }

    public int mQ() {
      return recentMessageCount;
    }

    public String mz() {
      return sortCriteria;
    }

    /// <summary>
    /// Strips surrounding parentheses, since SortMessageSet adds one pair itself. Each pass hands
    /// RHz.Nv the span starting at index 1 and ending at the length, or one less when the last
    /// character is ')'. The loop repeats while the result still starts with '('.
    /// </summary>
    public void TU(String criteria) {
      if (criteria == null) {
        criteria = "";
      }
      while (criteria.StartsWith("(")) {
        int end = criteria.Length;
        if (criteria[end - 1] == ')') {
          end--;
        }
        criteria = RHz.Nv(criteria, 1, end);
      }
      sortCriteria = criteria;
    }

    public bool BD() {
      return useUids;
    }

    public String BN() {
      return uidValidity;
    }

    public void Tm(bool value) {
      useUids = value;
    }

    public String Bt() {
      return user;
    }

    public void TT(String value) {
      user = ((value != null) ? value : "");
    }

    public String Bm() {
      return gmailMessageId;
    }

    public void Tl(String value) {
      gmailMessageId = value;
    }

    public String BB() {
      return gmailMessageLabels;
    }

    public void TE(String value) {
      gmailMessageLabels = value;
    }

    public String Bo() {
      return gmailMessageThreadId;
    }

    public void Tb(String value) {
      gmailMessageThreadId = value;
    }

    public String BE() {
      return gmailSearchId;
    }

    public void Tk(String value) {
      gmailSearchId = value;
    }

    public String BS() {
      return gmailSearchString;
    }

    public void Tj(String value) {
      gmailSearchString = value;
    }

    public String BR() {
      return gmailSearchThreadId;
    }

    public void Tp(String value) {
      gmailSearchThreadId = value;
    }

    public String By() {
      return gmailSearchLabels;
    }

    public void TW(String value) {
      gmailSearchLabels = value;
    }

    // Methods

    protected internal override int Wd() {
      return 0;
    }

    /// <summary>
    /// Reads the next server reply into dcu. For text and part fetches it reads a single line and
    /// leaves literals to ParseTextResponse. Otherwise a line ending in {n} announces an n-byte
    /// literal. The literal is read in chunks of at most Bi() bytes, added inline, and followed by
    /// the next line, until a line no longer ends in '}'. For example, a line ending {342} yields
    /// that line, the separator RHz.d, 342 bytes, then the closing ")" line, all in one dcu.
    /// </summary>
    internal override void WS() {
      try {
        ded.GF(true);
        if (currentAction == ActionFetchText || currentAction == ActionFetchPart) {
          base.WS();
          return;
        }
        RCU response = new RCU();
        while (true) {
          base.WS();
          response.bO(dcu);
          if (!dcu.EndsWith("}")) {
            break;
          }
          int start = dcu.LastIndexOf("{") + 1;
          int literalLength = int.Parse(RHz.Nv(dcu, start, (dcu.Length) - 1));
          response.bO(RHH.d);
          // Sizes the receive-transfer slot to the literal so El can report progress against it.
          // For info fetches no start, progress or end events are raised, because those literals
          // are envelope data rather than content.
          dda[1].n = literalLength;
          if (literalLength > 0) {
            if (currentAction != ActionFetchInfo) {
              CE(1);
            }
            hs(RHH.kzw);
            lock (((RHH)this).r) {
              int received = 0;
              int taken;
              String text;
              while (received < literalLength) {
                int chunk = literalLength - received;
                chunk = Math.Min(chunk, Bi());
                // The chunk size is recorded through ded.GC. GW lowers that count as data arrives
                // and calls dA(false) once it reaches zero.
                ded.GC(chunk);
                dA(true);
                ((iGH)this).p();
                // Only bytes already in base.N count, and at most the current chunk is taken. The
                // loop repeats until exactly literalLength bytes have been consumed, leaving later
                // bytes in the buffer for the next read.
                if (base.N.T() > 0) {
                  taken = Math.Min(chunk, base.N.T());
                  received += taken;
                  text = RHz.HD(base.N.f(0, taken));
                  base.N.L(0, taken);
                  if (currentAction != ActionFetchInfo) {
                    El(1, received, text);
                  }
                  response.bO(text);
                }
              }

              dA(false);
            }
            if (currentAction != ActionFetchInfo) {
              Cr(1);
            }
            ded.GC(0);
            hs(RHH.laf);
          }
        }

        dcu = response.p();
      }
      finally {
        ded.GF(false);
      }
    }

    // Support Methods

    internal static int Tv(String value) {
      // Tv and Tr turn any parse failure, including null or overflow, into 0 instead of throwing.
      try {
        return int.Parse(value);
      }
      catch (Exception) {
        return 0;
      }
    }

    internal static long Tr(String value) {
      try {
        return long.Parse(value);
      }
      catch (Exception) {
        return 0;
      }
    }

    /// <summary>
    /// Walks a parenthesized list of alternating names and values, such as ("CHARSET" "UTF-8"
    /// "NAME" "a.txt"). It returns the header-decoded value of the first name that RHz.It matches.
    /// A trailing name without a value, or no match, gives "".
    /// </summary>
    private String GetParameter(byte[] parameters, String name) {
      iVk reader = new iVk(parameters, true);
      while (reader.p()) {
        String key = BytesToString(reader.v());
        if (!reader.p()) {
          return "";
        }
        String value = BytesToString(reader.v());
        if (RHz.It(key, name)) {
          return DecodeHeaderValue(value);
        }
      }
      return "";
    }

    /// <summary>
    /// In a multipart body structure the child parts come first, each starting with '(' (byte 40),
    /// followed by the subtype string. The loop skips items until it reaches the first item not
    /// starting with '(' and copies that item through iVk.X.
    /// </summary>
    private String GetMultipartSubtype(byte[] structure) {
      byte[] item = null;
      RBV subtype = new RBV();
      for (iVk reader = new iVk(structure, true); reader.p() && (item == null || item[0] == 40); item = reader.B(false)) {
      }
      if (item != null) {
        iVk.X(item, 0, subtype);
      }
      return subtype.K();
    }

    /// <summary>
    /// Uses u.J when u.o() returns a non-empty string and RHz.HD otherwise, so every token read
    /// from a reply is converted the same way.
    /// </summary>
    private String BytesToString(byte[] data) {
      if (((RHH)this).u.o().Length > 0) {
        return ((RHH)this).u.J(data, 0, data.Length);
      }
      return RHz.HD(data);
    }

    /// <summary>
    /// Handles one untagged line of SELECT, EXAMINE, NOOP or IDLE, such as "* FLAGS (...)", "* 12
    /// EXISTS", "* 3 RECENT" or "* OK [UIDVALIDITY 42] ...". The first token is always "*". Which
    /// of the next two tokens is the keyword depends on the line type, so both are tested.
    /// </summary>
    private void ParseSelectResponse() {
      iVk reader = new iVk(RHz.Ho(dcu));
      reader.v();
      String first = BytesToString(reader.v());
      String second = BytesToString(reader.v());
      if (RHz.It(first, "FLAGS")) {
        mailboxFlags = second;
        return;
      }
      if (RHz.It(second, "EXISTS")) {
        messageCount = iVm.Tv(first);
        return;
      }
      if (RHz.It(second, "RECENT")) {
        recentMessageCount = iVm.Tv(first);
        return;
      }
      if (RHz.It(first, "OK")) {
        // The search ignores case. Everything from the end of the keyword to the next ']' is
        // trimmed and kept, so "[UIDVALIDITY 42]" gives "42". Without a ']' the value stays
        // unchanged.
        int start = dcu.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("uidvalidity", StringComparison.Ordinal);
        if (start == -1) {
          return;
        }
        start += "uidvalidity".Length;
        int end = dcu.IndexOf("]", start);
        if (end == -1) {
          return;
        }
        uidValidity = RHz.Nv(dcu, start, end).Trim();
      }
    }

    /// <summary>
    /// Parses "* LIST (flags) delimiter name" into one mailbox entry. EXISTS, RECENT and EXPUNGE
    /// lines that arrive during a listing are consumed by IsUntaggedStatus instead.
    /// </summary>
    private void ParseListResponse() {
      if (IsUntaggedStatus()) {
        return;
      }
      iVk reader = new iVk(RHz.Ho(dcu));
      reader.v();
      reader.v();
      String flags = BytesToString(reader.v());
      String delimiter = BytesToString(reader.v());
      String name = DecodeMailboxName(BytesToString(reader.v()));
      D(name, delimiter, flags);
    }

    /// <summary>
    /// Parses "alias=charset,alias=charset" into the flat pair array, so "a=b,c=d" becomes [a, b,
    /// c, d]. A value for which RHz.Lx holds, or one with no '=', removes all aliases.
    /// </summary>
    private void SetCharsetAliases(String value) {
      if (RHz.Lx(value) || !value.Contains("=")) {
        charsetAliases = null;
        return;
      }
      String[] pairs = RHz.w(value, ",", true, false);
      charsetAliases = new String[pairs.Length * 2];
      for (int index = 0; index < pairs.Length; index++) {
        String[] pair = RHz.w(pairs[index], "=", true, false);
        if (pair.Length == 2 || pair.Length == 1 && !RHz.Lx(pair[0])) {
          charsetAliases[index * 2] = pair[0];
          charsetAliases[index * 2 + 1] = pair[1];
        }
      }
    }

    /// <summary>
    /// Rebuilds the comma-separated alias=charset text from the pair array. It returns "" when
    /// there is no complete pair.
    /// </summary>
    private String GetCharsetAliases() {
      if (charsetAliases == null || charsetAliases.Length < 2) {
        return "";
      }
      String result = "";
      for (int index = 0; index < charsetAliases.Length - 1; index += 2) {
        if (result.Length > 0) {
          result += ",";
        }
        if (!RHz.Lx(charsetAliases[index])) {
          result += charsetAliases[index];
          result += "=";
          result += charsetAliases[index + 1];
        }
      }
      return result;
    }

    /// <summary>
    /// Parses a fetch line supplied from outside through the FetchMessageInfoResp key. It updates
    /// the message fields and collections without raising message or part events, and the flag is
    /// cleared again even on failure.
    /// </summary>
    private void ParseFetchInfoResponse(String response) {
      suppressMessageInfoEvents = true;
      try {
        ParseFetchResponse(response);
      }
      finally {
        suppressMessageInfoEvents = false;
      }
    }

    private String GetLastFetchResponse() {
      return lastFetchResponse;
    }

    /// <summary>
    /// Matching uses String.Equals, so it is exact and case-sensitive, and the first matching alias
    /// wins. An unknown charset, or a missing table, returns the input unchanged.
    /// </summary>
    private String ResolveCharsetAlias(String charset) {
      if (charsetAliases == null || charsetAliases.Length < 2 || charset == null) {
        return charset;
      }
      for (int index = 0; index < charsetAliases.Length - 1; index += 2) {
        if (charset.Equals(charsetAliases[index])) {
          return charsetAliases[index + 1];
        }
      }
      return charset;
    }

    /// <summary>
    /// An envelope address is (name route mailbox host). The name is header-decoded, the route is
    /// skipped, and the email is built as mailbox@host.
    /// </summary>
    private ixP ParseAddress(byte[] address) {
      iVk reader = new iVk(address, true);
      String rawName = BytesToString(reader.v());
      String name = DecodeHeaderValue(rawName);
      reader.v();
      String email = BytesToString(reader.v()) + "@" + BytesToString(reader.v());
      return new ixP(name, email, "", 0);
    }

    /// <summary>
    /// NIL and "()" both give "". Otherwise each address from ParseAddress is rendered by e() and
    /// joined with ", ". Reading stops at the first empty item that iVk.B returns.
    /// </summary>
    private String ParseAddressListString(byte[] list) {
      list = NilToEmptyBytes(list);
      if (list.Length == 0 || list.Length == 2 && list[0] == 40 && list[1] == 41) {
        return "";
      }
      iVk reader = new iVk(list, true);
      byte[] address = reader.B(false);
      RCU result = new RCU(ParseAddress(address).e());
      while ((address = reader.B(false)).Length != 0) {
        result.bO(", ").bO((ParseAddress(address).e()));
      }
      return result.p();
    }

    private RCi ParseAddressList(byte[] list) {
      RCi result = new RCi();
      list = NilToEmptyBytes(list);
      if (list.Length == 0 || list.Length == 2 && list[0] == 40 && list[1] == 41) {
        return result;
      }
      iVk reader = new iVk(list, true);
      byte[] address = reader.B(false);
      result.T(ParseAddress(address));
      while ((address = reader.B(false)).Length != 0) {
        result.T(ParseAddress(address));
      }
      return result;
    }

    /// <summary>
    /// Envelope fields come in a fixed order: date, subject, from, sender, reply-to, to, cc, bcc,
    /// in-reply-to, message-id. Each is read in turn, so skipping one read would shift every later
    /// field.
    /// </summary>
    private void ParseEnvelope(byte[] envelope) {
      iVk reader = new iVk(envelope, true);
      messageDate = NilToEmpty(BytesToString(reader.v()));
      messageSubject = DecodeHeaderValue(BytesToString(reader.v()));
      messageFrom = ParseAddressListString(reader.B(false));
      messageSender = ParseAddressListString(reader.B(false));
      messageReplyTo = ParseAddressListString(reader.B(false));
      RCi toList = ParseAddressList(reader.B(false));
      RCi ccList, bccList;

      for (int index = 0; index < toList.T(); index++) {
        ixP recipient = ((ixP)toList.v(index));
        // To, Cc and Bcc recipients are tagged 0, 1 and 2 through p and appended to recipients.
        // ClearMessageInfo replaces that list before each message, so addresses do not pile up
        // across messages.
        recipient.p(0);
        recipients.Add(recipient);
      }

      ccList = ParseAddressList(reader.B(false));
      for (int index = 0; index < ccList.T(); index++) {
        ixP recipient = ((ixP)ccList.v(index));
        recipient.p(1);
        recipients.Add(recipient);
      }

      bccList = ParseAddressList(reader.B(false));
      for (int index = 0; index < bccList.T(); index++) {
        ixP recipient = ((ixP)bccList.v(index));
        recipient.p(2);
        recipients.Add(recipient);
      }

      messageInReplyTo = NilToEmpty(BytesToString(reader.v()));
      messageNetId = NilToEmpty(BytesToString(reader.v()));
    }

    private bool IsUntaggedStatus() {
      return IsUntaggedStatus("");
    }

    /// <summary>
    /// Consumes untagged lines that only update state: EXISTS and RECENT refresh the counters, and
    /// EXPUNGE is ignored. With extraKeywords, for example "FETCH" during a search, a keyword found
    /// as a substring of that text is also treated as handled. A true result tells the caller to
    /// skip the line.
    /// </summary>
    private bool IsUntaggedStatus(String extraKeywords) {
      iVk reader = new iVk(RHz.Ho(dcu));
      reader.v();
      String number = BytesToString(reader.v());
      String keyword = BytesToString(reader.v());
      if (RHz.It(keyword, "EXISTS")) {
        messageCount = iVm.Tv(number);
        return true;
      }
      if (RHz.It(keyword, "RECENT")) {
        recentMessageCount = iVm.Tv(number);
        return true;
      }
      if (RHz.It(keyword, "EXPUNGE")) {
        return true;
      }
      if (!RHz.Lx(extraKeywords) && extraKeywords.IndexOf(keyword, StringComparison.Ordinal) >= 0) {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Rebuilds messageParts from BODY or BODYSTRUCTURE. A multipart body records
    /// "multipart/subtype" and numbers the top-level children "1", "2" and so on. A single-part
    /// body only fills the content type, charset, encoding and size fields and adds no part
    /// entries.
    /// </summary>
    private void ParseBodyStructure(byte[] structure) {
      iVk reader = new iVk(structure, true);
      messageParts.Clear();
      byte[] first = reader.B(false);
      if (first.Length != 0 && (first[0]) == 40) {
        String subtype = GetMultipartSubtype(structure);
        messageContentType = "multipart/" + subtype;
        for (int index = 1; first.Length != 0 && (first[0]) == 40; first = reader.B(false)) {
          ParseBodyPart(first, index.ToString(), subtype);
          index++;
        }
        return;
      }
      messageContentType = BytesToString(first) + "/" + BytesToString(reader.v());
      messageCharset = GetParameter(reader.v(), "CHARSET");
      reader.v();
      reader.v();
      contentEncoding = BytesToString(reader.v());
      first = reader.v();
      messageSize = messageSizeLong = Tr(BytesToString(first));
    }

    /// <summary>
    /// Records one part, recursing into nested multiparts. Children of part "2" become "2.1",
    /// "2.2", and a top-level multipart child passed "1" gives "1.1". The multipartType argument
    /// carries the subtype of the enclosing multipart to each leaf.
    /// </summary>
    private void ParseBodyPart(byte[] structure, String partId, String multipartType) {
      iVk reader = new iVk(structure, true);
      byte[] first = reader.B(false);
      String childId;
      if (first.Length != 0 && (first[0]) == 40) {
        String subtype = GetMultipartSubtype(structure);
        for (int index = 1; first.Length != 0 && (first[0]) == 40; first = reader.B(false)) {
          childId = partId.Length != 0 ? partId + "." : partId;
          int number = index++;
          ParseBodyPart(first, childId + number.ToString(), subtype);
        }
        return;
      }
      String contentType = BytesToString(first).ToLower(System.Globalization.CultureInfo.InvariantCulture) + "/" + BytesToString(reader.v()).ToLower(System.Globalization.CultureInfo.InvariantCulture);
      byte[] parameters = reader.v();
      String parametersText = BytesToString(parameters);
      String contentId = NilToEmpty(BytesToString(reader.v()));
      reader.v();
      String encoding = BytesToString(reader.v());
      long size = Tr(BytesToString(reader.v()));
      byte[] disposition = RHH.kzw;
      // message/rfc822 parts carry an envelope, a nested body structure and a line count before
      // the optional MD5 and disposition. The part is recorded first, then the nested body is
      // parsed.
      if (RHz.It(contentType, "message/rfc822")) {
        reader.v();
        byte[] body = reader.B(false);
        reader.v();
        if (reader.p()) {
          reader.v();
        }
        if (reader.p()) {
          disposition = NilToEmptyBytes(reader.v());
        }
        i(partId, size, contentType, "", encoding, parametersText, multipartType, contentId, BytesToString(disposition));
        if (body.Length == 0) {
          return;
        }
        // If the nested body is single-part (its second byte is not '('), it is numbered partId.1.
        // If it is a multipart, the recursion reuses partId, so its children become partId.1,
        // partId.2 and so on.
        if (body.Length > 1 && body[1] != 40) {
          childId = partId + ".1";
        }
        else {
          childId = partId;
        }
        ParseBodyPart(body, childId, "");
        return;
      }
      // Drops the first and last byte of the parameter list, which are its enclosing parentheses,
      // so GetParameter sees the name/value pairs directly. A list shorter than two bytes gives an
      // empty array.
      byte[] innerParameters = RHH.kzw;
      if (parameters.Length - 2 >= 0) {
        innerParameters = new byte[parameters.Length - 2];
        Array.Copy(parameters, 1, innerParameters, 0, parameters.Length - 2);
      }
      // Text parts carry an extra line-count field that must be skipped to reach MD5 and
      // disposition.
      if (contentType.StartsWith("text/", StringComparison.Ordinal)) {
        reader.v();
      }
      if (reader.p()) {
        reader.v();
      }
      if (reader.p()) {
        disposition = NilToEmptyBytes(reader.v());
      }
      String fileName = GetParameter(innerParameters, "NAME");

      // With useAttachmentNameParam off, a filename found in the disposition replaces NAME. With
      // it on, the disposition is read only when NAME is empty and a disposition exists. The first
      // pass looks for FILENAME, and only if that finds nothing does a second pass try FILENAME*.
      // Only a value from that second pass is decoded, and only when autoDecodeHeaders is set.
      if (!useAttachmentNameParam || (fileName.Length == 0 && disposition.Length != 0)) {
        String dispositionName = "";
        bool extended = false;

        do {
          // Each item of the disposition, such as "attachment" followed by its parameter list, is
          // tried as a parameter list in turn until one yields a value.
          iVk dispositionReader = new iVk(disposition, true);
          while (dispositionReader.p() && dispositionName.Length == 0) {
            String suffix = (extended ? "*" : "");
            dispositionName = GetParameter(dispositionReader.v(), "FILENAME" + suffix);
          }
          if (dispositionName.Length > 0) {
            if (!extended || !autoDecodeHeaders) {
              break;
            }
            dispositionName = DecodeExtendedValue(dispositionName);
            break;
          }
          if (extended) {
            break;
          }
          extended = true;
        } while (true);
        if (dispositionName.Length > 0) {
          fileName = dispositionName;
        }
      }
      i(partId, size, contentType, fileName, encoding, parametersText, multipartType, contentId, BytesToString(disposition));
    }

    /// <summary>
    /// Decodes the charset'language'percent-encoded form. For UTF-8''a%20b.txt the text before the
    /// first quote becomes the charset, and a%20b.txt keeps its bytes except that %20 becomes the
    /// low byte of RHz.Hs applied to "20". The collected bytes are then converted with that
    /// charset. Without two distinct quotes the whole value is decoded and the charset stays "".
    /// </summary>
    private String DecodeExtendedValue(String value) {
      if (RHz.Lx(value)) {
        return value;
      }
      int firstQuote = value.IndexOf("'");
      int lastQuote = value.LastIndexOf("'");
      String charset = "";
      if (firstQuote != lastQuote && firstQuote != -1 && lastQuote != -1) {
        charset = RHz.Nv(value, 0, firstQuote);
        value = RHz.IM(value, lastQuote + 1);
      }
      if (RHz.Lx(value)) {
        return value;
      }
      byte[] encoded = RHz.Id(value, ((RHH)this).u.o());
      RBV decoded = new RBV();
      for (int index = 0; index < encoded.Length; index++) {
        byte current = encoded[index];
        if (current == 37 && index + 2 < encoded.Length) {
          decoded.p((byte)(RHz.Hs(((RHH)this).u.J(encoded, index + 1, 2)) & 255));
          index += 2;
        }
        else {
          decoded.p(current);
        }
      }
      return RHz.IN(decoded.h(), charset);
    }

    private void ParseCurrentFetchResponse() {
      ParseFetchResponse(dcu);
    }

    /// <summary>
    /// Parses "* n FETCH (items)" after state-only lines are filtered out. It stores the raw line
    /// for the FetchMessageInfoResp getter. During a part-MIME-header fetch the items only feed
    /// part encoding and charset. Otherwise, if the fetch asked for BODY items but this reply has
    /// none (such as an unsolicited flag update), the line is ignored.
    /// </summary>
    private void ParseFetchResponse(String response) {
      if (IsUntaggedStatus()) {
        return;
      }
      lastFetchResponse = response;
      iVk reader = new iVk(RHz.Ho(response), false);
      reader.v();
      String messageNumber = BytesToString(reader.v());
      reader.v();
      iVk items = new iVk(reader.B(false), true);
      if (currentAction != ActionFetchPartMimeHeaders) {
        if (fetchOption.Contains("BODY") && !response.Contains("BODY")) {
          return;
        }
        ParseMessageInfo(messageNumber, items);
        return;
      }
      ParsePartMimeHeaders(items);
    }

    /// <summary>
    /// Acts only when autoDecodeParts is set and the item name is BODY[&lt;fetchPartId&gt;.MIME].
    /// It then takes Content-Transfer-Encoding as partEncoding and the charset attribute of
    /// Content-Type as partCharset. Other items are read and skipped.
    /// </summary>
    private void ParsePartMimeHeaders(iVk items) {
      String name;
      while ((name = BytesToString(items.v())).Length > 0) {
        String value = BytesToString(items.B(false));
        if (autoDecodeParts && RHz.It(name, "BODY[" + fetchPartId + ".MIME]")) {
          ifT headers = new ifT(value);
          for (int index = 0; index < headers.n(); index++) {
            String headerName = headers.s(index);
            if (RHz.It(headerName, "Content-Transfer-Encoding")) {
              partEncoding = headers.J(index);
            }
            else if (RHz.It(headerName, "Content-Type")) {
              RCi attributes = iki.f(headers.J(index));
              for (int attributeIndex = 0; attributeIndex < attributes.T(); attributeIndex++) {
                iki attribute = (iki)attributes.v(attributeIndex);
                if (attribute.o("charset")) {
                  partCharset = attribute.g();
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Clears messageHeaders, then takes the first item whose name starts with BODY as the part's
    /// MIME headers. It keeps the trimmed text in mimePartHeaders and parses it into
    /// messageHeaders, which can also write the headers to output when includeHeaders applies.
    /// </summary>
    private void ParseMimeHeadersResponse() {
      messageHeaders.Clear();
      String item, headers;
      iVk reader = new iVk(RHz.Ho(dcu));
      reader.v();
      BytesToString(reader.v());
      reader.v();
      iVk items = new iVk(reader.B(false), true);
      while ((item = BytesToString(items.v())).Length > 0) {
        if (item.StartsWith("BODY")) {
          headers = BytesToString(items.B(false));
          mimePartHeaders = headers.Trim();
          ParseHeaders(mimePartHeaders);
          return;
        }
      }
    }

    /// <summary>
    /// recipients gets a new list rather than being cleared, so a collection obtained earlier
    /// through NQ keeps the previous message's addresses.
    /// </summary>
    private void ClearMessageInfo() {
      messageId = "";
      messageSubject = "";
      messageContentType = "";
      contentEncoding = "";
      messageInReplyTo = "";
      messageNetId = "";
      messageFlags = "";
      messageFrom = "";
      messageSender = "";
      messageReplyTo = "";
      messageDate = "";
      messageInternalDate = "";
      messageText = new RBV();
      messageTextCharset = "";
      parsedGmailMessageId = "";
      parsedGmailThreadId = "";
      parsedGmailLabels = "";
      messageHeaders.Clear();
      messageSize = 0L;
      recipients = new RCi();
      messageParts.Clear();
    }

    /// <summary>
    /// Resets every per-message field, then fills them from the FETCH items. The sequence number
    /// serves as the id unless a UID item follows. D is called once at the end, so each FETCH line
    /// produces exactly one message info and one event.
    /// </summary>
    private void ParseMessageInfo(String messageNumber, iVk items) {
      ClearMessageInfo();
      messageId = messageNumber;
      String name;
      while ((name = BytesToString(items.v())).Length > 0) {
        String value;
        byte[] data = items.B(false);
        value = BytesToString(data);
        if (RHz.It(name, "UID")) {
          messageId = value;
        }
        else if (RHz.It(name, "FLAGS")) {
          messageFlags = NilToEmpty(value);
        }
        else if (RHz.It(name, "INTERNALDATE")) {
          messageInternalDate = NilToEmpty(value);
        }
        else if (RHz.It(name, "RFC822.SIZE")) {
          messageSize = messageSizeLong = iVm.Tr(value);
        }
        else if (RHz.It(name, "ENVELOPE")) {
          ParseEnvelope(data);
        }
        else if (RHz.It(name, "BODY") || RHz.It(name, "BODYSTRUCTURE")) {
          ParseBodyStructure(data);
        }
        else if (RHz.It(name, "X-GM-THRID")) {
          parsedGmailThreadId = NilToEmpty(value);
        }
        else if (RHz.It(name, "X-GM-MSGID")) {
          parsedGmailMessageId = NilToEmpty(value);
        }
        else if (RHz.It(name, "X-GM-LABELS")) {
          parsedGmailLabels = DecodeMailboxName(NilToEmpty(value));
        }
      }
      D(messageId, messageSubject, messageDate, messageFrom, messageFlags, messageSize, parsedGmailMessageId, parsedGmailThreadId, parsedGmailLabels);
    }

    /// <summary>
    /// Parses a header fetch: skips "*", the number and "FETCH", then reads the item list. Names
    /// are upper-cased, so UID replaces messageId, and any BODY… or RFC822… item is parsed as
    /// header text.
    /// </summary>
    private void ParseHeadersResponse() {
      if (IsUntaggedStatus()) {
        return;
      }
      messageHeaders.Clear();
      iVk reader = new iVk(RHz.Ho(dcu), false);
      reader.v();
      reader.v();
      reader.v();
      reader = new iVk(reader.B(false), true);
      String name;
      while ((name = BytesToString(reader.v()).ToUpper(System.Globalization.CultureInfo.InvariantCulture)).Length > 0) {
        String value = BytesToString(reader.B(false));
        if (name.Equals("UID")) {
          messageId = value;
        }
        else if (name.StartsWith("BODY") || name.StartsWith("RFC822")) {
          ParseHeaders(value.Trim());
        }
      }
    }

    /// <summary>
    /// Turns raw header text into messageHeaders entries and header events. NIL or blank text does
    /// nothing. When includeHeaders and p() hold, each line is also written out with a line break,
    /// progress counts each line's length plus 2, and a final empty line closes the block. The
    /// transfer size is announced as the text length plus 4.
    /// </summary>
    private void ParseHeaders(String headers) {
      if (headers == null || headers.Trim().Length == 0 || (headers.Trim()).Equals("NIL")) {
        return;
      }
      int transferred = 0;
      if (includeHeaders && p()) {
        dda[1].n = headers.Length + 4;
        CE(1);
      }
      String[] lines = RHz.IJ(RHz.f(headers), RHH.d);
      for (int index = 0; index < lines.Length; index++) {
        if (includeHeaders && p()) {
          try {
            a(RHz.Id(lines[index], ((RHH)this).u.o()), RHH.laf);
          }
          catch (RBi ex) {
            kZ(ex);
            GP(ex);
          }
          transferred += lines[index].Length + 2;
          El(1, transferred, lines[index] + RHH.d);
        }
        String field = "";
        String value = lines[index];
        // A line starting with whitespace, or one without a colon, keeps the empty field name, and
        // AddHeader appends it to the previous header. A line starting with ':' becomes a field of
        // its own only when ignoreEmptyHeaderFields is set; its name is the trimmed text after the
        // colon and its value is empty.
        if (!Char.IsWhiteSpace(lines[index][0])) {
          int colon = lines[index].IndexOf(":");

          if (colon > 0) {
            field = RHz.Nv(value, 0, colon);
            value = RHz.IM(value, colon + 1);
          }
          else if (colon == 0 && ignoreEmptyHeaderFields) {
            field = RHz.IM(value, colon + 1).Trim();
            value = "";
          }
        }
        String decoded = DecodeHeaderValue(value);
        // The last argument tells AddHeader whether decoding left the trimmed value unchanged.
        AddHeader(field, decoded, decoded.Equals(value.Trim()));
      }
      if (includeHeaders && p()) {
        try {
          a(RHH.kzw, RHH.laf);
        }
        catch (RBi ex) {
          kZ(ex);
          this.GP(ex);
        }
        transferred += 2;
        El(1, transferred, RHH.d);
        Cr(1);
      }
    }

    /// <summary>
    /// Encoding 1 (base64) goes to RHz.v directly. Other codes, such as 2 for quoted-printable, are
    /// run through the shared encoder, and an encoder failure returns an empty array instead of
    /// throwing.
    /// </summary>
    private byte[] DecodeContent(int encoding, String text) {
      if (encoding == 1) {
        return RHz.v(text);
      }
      encoder.M(false);
      encoder.L(((RHH)this).u.c(text));
      encoder.c(encoding);
      try {
        encoder.R();
      }
      catch (RBi) {
        return RHH.kzw;
      }
      return encoder.X();
    }

    /// <summary>
    /// Decodes one fetched line and sends it on. Text fetches decode with contentEncoding only when
    /// autoDecodeParts and autoDecodeText are both set. Part fetches decode with partEncoding
    /// whenever autoDecodeParts is set. The bytes go to output when p() holds and are otherwise
    /// added to messageText, and each line raises a progress event.
    /// </summary>
    private void ProcessTextLine(String line, int transferred) {
      byte[] data = null;
      bool appendLineBreak = true;
      try {
        String encoding = "";
        if (autoDecodeParts) {
          encoding = ((currentAction == ActionFetchText) ? (autoDecodeText ? contentEncoding : "") : partEncoding);
        }
        if (encoding != null && encoding.Length > 0) {
          if (RHz.It(encoding, "quoted-printable")) {
            data = DecodeContent(2, line);
            // A quoted-printable line ending in '=' is a soft break, so no line break is added.
            // Base64 lines never get one, so the decoded bytes of consecutive lines join up.
            appendLineBreak = !line.EndsWith("=");
          }
          else if (RHz.It(encoding, "base64")) {
            data = DecodeContent(1, line);
            appendLineBreak = false;
          }
          else if (!RHz.It(encoding, "7bit") && !RHz.It(encoding, "8bit") && !RHz.It(encoding, "binary")) {
            // An unrecognized encoding only raises a warning through FG, and the line is then kept
            // undecoded.
            FG(317, "Unknown content encoding \"" + encoding + "\".");
          }
        }
      }
      catch (RBi ex) {
        GP(ex);
        kZ(ex);
        return;
      }
      // Without a decoding step the line is encoded to bytes through u.c.
      if (data == null) {
        data = ((RHH)this).u.c(line);
      }
      if (appendLineBreak) {
        byte[] withLineBreak = new byte[data.Length + 2];
        Array.Copy(data, 0, withLineBreak, 0, data.Length);
        Array.Copy(RHH.laf, 0, withLineBreak, data.Length, 2);
        data = withLineBreak;
        line += RHH.d;
      }
      if (p()) {
        try {
          a(data, RHH.kzw);
        }
        catch (RBi ex) {
          kZ(ex);
          GP(ex);
        }
      }
      else {
        messageText.X(data);
      }
      El(1, transferred, line);
    }

    /// <summary>
    /// Reads message or part content in one of two forms. A trailing {n} means n bytes follow on
    /// later lines. Otherwise the content is quoted on this same line. Afterwards
    /// messageTextCharset is set from the message charset for text fetches, from partCharset when
    /// parts are auto-decoded, or cleared.
    /// </summary>
    private void ParseTextResponse() {
      if (IsUntaggedStatus()) {
        return;
      }
      int literalLength = -1;
      int transferred = 0;
      if (dcu.EndsWith("}")) {
        literalLength = int.Parse(RHz.Nv(dcu, dcu.LastIndexOf("{") + 1, (dcu.Length) - 1));
      }
      else {
        // Counts parentheses outside quoted strings, skipping backslash-escaped characters inside
        // them. A depth of 0 means the whole reply is on this line. Its last item then replaces
        // dcu only if it was quoted; otherwise the line carries no content and is ignored.
        int depth = 0;
        bool inQuotes = false;

        for (int index = 0; index < dcu.Length; index++) {
          char current = dcu[index];
          if (current == '"') {
            inQuotes = !inQuotes;
          }
          else if (inQuotes && current == '\\') {
            index++;
          }
          else if (current == '(') {
            depth++;
          }
          else if (current == ')') {
            depth--;
          }
        }
        iVk reader = new iVk(RHz.Ho(dcu));
        String lastItem = BytesToString(reader.B());
        if (depth == 0) {
          if (RHz.Lx(lastItem)) {
            return;
          }
          int position = dcu.LastIndexOf(lastItem, StringComparison.Ordinal);
          if (position > 0 && dcu[position - 1] == '"') {
            dcu = lastItem;
          }
          else {
            return;
          }
        }
      }
      messageText = new RBV();
      // This is the same J(0L) step that T and NS run when includeHeaders is set, here applied
      // when headers are not being written.
      if (p() && !includeHeaders) {
        try {
          if (dcw.Length != 0) {
            J(0L);
          }
        }
        catch (RBi ex) {
          kZ(ex);
          this.GP(ex);
        }
      }
      dda[1].n = literalLength;
      CE(1);
      // With fetchTextAndHeaders and without includeHeaders, the reply holds a whole message.
      // Everything up to the first blank line is parsed into messageHeaders, and only the rest is
      // treated as text.
      bool splitHeaders = fetchTextAndHeaders && !includeHeaders;
      if (literalLength < 0) {
        if (splitHeaders && dcu.Contains("\r\n\r\n")) {
          int headerEnd = dcu.IndexOf("\r\n\r\n");
          ParseHeaders(RHz.Nv(dcu, 0, headerEnd));
          dcu = RHz.IM(dcu, headerEnd + 4);
        }
        ProcessTextLine(dcu, transferred);
      }
      else {
        System.Text.StringBuilder buffer = splitHeaders ? new System.Text.StringBuilder() : null;
        // Each line counts as its length plus 2 for the removed line break. A line that would pass
        // the literal size is cut short. For a 7-byte literal, "abc" brings the count to 5;
        // "defgh" would reach 10, so it is cut to "de" and the count ends at 9, which stops the
        // loop.
        while (transferred < literalLength) {
          WS();
          if (transferred + dcu.Length > literalLength) {
            dcu = RHz.Nv(dcu, 0, literalLength - transferred);
          }
          transferred += dcu.Length + 2;
          // Lines are buffered until a blank line appears. The header part is then parsed and only
          // the text after it continues, on this same pass if any remains.
          if (splitHeaders) {
            buffer.Append(dcu + RHH.d);
            int headerEnd = buffer.ToString().IndexOf("\r\n\r\n");
            if (headerEnd < 0) {
              continue;
            }
            dcu = buffer.ToString();
            ParseHeaders(RHz.Nv(dcu, 0, headerEnd));
            dcu = RHz.IM(dcu, headerEnd + 4);
            splitHeaders = false;
            if (dcu.Length <= 0) {
              continue;
            }
          }
          ProcessTextLine(dcu, transferred);
        }
      }
      Cr(1);
      if (currentAction == ActionFetchText && messageCharset.Length > 0) {
        messageTextCharset = messageCharset;
      }
      else if (autoDecodeParts && partCharset.Length > 0) {
        messageTextCharset = partCharset;
      }
      else {
        messageTextCharset = "";
      }
    }

    /// <summary>
    /// Parses "* ACL mailbox user rights user rights ..." and raises one event for each user/rights
    /// pair.
    /// </summary>
    private void ParseAclResponse() {
      if (IsUntaggedStatus()) {
        return;
      }
      iVk reader = new iVk(RHz.Ho(dcu));
      reader.v();
      reader.v();
      String mailboxName = DecodeMailboxName(BytesToString(reader.v()));
      String aclUserName = "";
      String rights = "";
      while (reader.p()) {
        aclUserName = BytesToString(reader.v());
        rights = BytesToString(reader.v());
        T(mailboxName, aclUserName, rights);
      }
    }

    /// <summary>
    /// Logs the outgoing text and the reply held in dcu after base.e. With checkStatus, anything
    /// other than "&lt;commandTag&gt; OK " throws, so only the final step of an exchange sets it.
    /// </summary>
    private void SendAuthResponse(String response, bool checkStatus) {
      WA(0, response);
      base.e(response, RHH.d);
      WA(1, dcu);
      if (checkStatus && !dcu.StartsWith(commandTag.ToString() + " OK ")) {
        throw new RBi(311, "IMAP protocol error. " + dcu + ".");
      }
    }

    /// <summary>
    /// Writes one tagged command: the tag, the command, then the arguments, with an empty argument
    /// sent as "". A literal is announced as {byte count} and its bytes are sent after the server's
    /// first reply. When waitResponse is set, replies are read until the tagged one: OK returns and
    /// anything else throws with the server's text.
    /// </summary>
    private void SendCommand(String command, String argument, String secondArgument, String literal, bool waitResponse) {
      RCU line = new RCU();
      RCU maskedLine = new RCU();
      String tag = RHz.Hy(++commandTag);
      line.bO(tag).bO(' ');
      line.bO(command);
      if (argument != null) {
        line.bO(" ").bO(argument.Length > 0 ? argument : "\"\"");
      }
      if (secondArgument != null) {
        line.bO(" ");
        // For LOGIN with Wi() set, the logged copy masks the password with one '*' per character
        // (two for an empty one), while the real text goes on the wire.
        if (command.Equals("LOGIN") && Wi()) {
          maskedLine.bO(line.p());
          for (int count = secondArgument.Length > 0 ? secondArgument.Length : 2, index = 0; index < count; index++) {
            maskedLine.bO('*');
          }
        }
        line.bO(secondArgument.Length > 0 ? secondArgument : "\"\"");
      }
      if (literal != null) {
        int literalLength = ((RHH)this).u.c(literal).Length;
        line.bO(" {").bO(literalLength).bO("}");
      }
      String text = line.p();
      if (command.Equals("LOGIN") && Wi()) {
        WA(0, maskedLine.p());
      }
      else {
        WA(0, text);
      }
      X(text + RHH.d);
      if (waitResponse) {
        WS();
      }
      if (literal != null) {
        WA(1, dcu);
        WA(0, literal);
        X(literal);
        s(RHH.laf);
      }
      while (waitResponse) {
        WA(1, dcu);
        if (dcu.StartsWith("*")) {
          // During a sort, a search keeps the raw line. Any other action turns "* SORT 5 3 9" into
          // messageSet "5,3,9" through mF; a line that is not a SORT line empties the set.
          if (subAction == SubActionSort) {
            if (currentAction == ActionSearch) {
              searchResponse = dcu;
            }
            else {
              mF((dcu.StartsWith("* SORT ") ? RHz.IM(dcu, 7).Replace(' ', ',') : ""));
            }
          }
          else {
            switch (currentAction) {
              case ActionNoop:
              case ActionSelect:
              case ActionExamine:
              case ActionStartIdle:
                ParseSelectResponse();
                break;
              case ActionSearch:
                // After a search, each fetch reply is parsed as message info. Untagged FETCH lines
                // that arrive during the search itself are skipped, so they do not overwrite
                // searchResponse.
                if (subAction == SubActionFetchAfterSearch) {
                  ParseCurrentFetchResponse();
                  break;
                }
                if (IsUntaggedStatus("FETCH")) {
                  break;
                }
                searchResponse = dcu;
                break;
              case ActionList:
              case ActionListSubscribed:
                ParseListResponse();
                break;
              case ActionFetchInfo:
              case ActionFetchPartMimeHeaders:
                ParseCurrentFetchResponse();
                break;
              case ActionFetchHeaders:
                ParseHeadersResponse();
                break;
              case ActionFetchText:
              case ActionFetchPart:
                ParseTextResponse();
                break;
              case ActionGetAcl:
                ParseAclResponse();
                break;
              case ActionFetchMimeHeaders:
                ParseMimeHeadersResponse();
                break;
              case ActionCapability:
                serverCapabilities = dcu;
                break;
              default:
                break;
            }
          }
        }
        else if (dcu.StartsWith("+")) {
          // A "+" continuation ends the exchange only during connect, where the caller answers the
          // authentication challenge itself. For other actions the line is skipped.
          if (currentAction == 2) {
            return;
          }
        }
        else if (dcu.StartsWith(tag)) {
          if (dcu.StartsWith(tag + " OK ")) {
            return;
          }
          throw new RBi(311, "IMAP protocol error. " + dcu + ".");
        }
        WS();
      }
    }

    private void Execute(String command) {
      Execute(command, null, null, null);
    }

    private void Execute(String command, String argument) {
      Execute(command, argument, null, null);
    }

    private void Execute(String command, String argument, String secondArgument) {
      Execute(command, argument, secondArgument, null);
    }

    private void Execute(String command, String argument, String secondArgument, String literal) {
      SendCommand(command, argument, secondArgument, literal, true);
    }

    /// <summary>
    /// Sends DONE and marks the session as stopping. GW clears currentAction when the IDLE tag's
    /// status arrives. With wait, this call loops on p() until then and closes a connection that
    /// IDLE opened itself. Without wait, as when called from GW, it returns at once.
    /// </summary>
    private void StopIdle(bool wait) {
      dA(false);
      currentAction = ActionStopIdle;
      X("DONE\r\n");
      WA(0, "DONE");
      dA(true);
      while (currentAction != 0 & wait) {
        ((iGH)this).p();
      }
      if (disconnectAfterIdle & wait) {
        try {
          L(false, false);
        }
        catch (RBi) {
        }
      }
    }

    /// <summary>
    /// mailboxSelected becomes true only after SELECT or EXAMINE succeeds and is cleared whenever a
    /// new connection is opened.
    /// </summary>
    internal void BX() {
      if (!mailboxSelected) {
        throw new RBi(314, "Please select a mailbox first.");
      }
    }

    /// <summary>
    /// Sorting comes first because it can replace messageSet. The emptiness check therefore applies
    /// to the sorted set.
    /// </summary>
    private void CheckMessageSet() {
      SortMessageSet();
      if (messageSet.Length == 0) {
        throw new RBi(f, "MessageSet cannot be empty for this Action.");
      }
    }

    /// <summary>
    /// Only a leading '(' counts: "\\Seen" becomes "(\\Seen)", while "(\\Seen)" is left as is.
    /// </summary>
    private String Parenthesize(String value) {
      if (value.StartsWith("(")) {
        return value;
      }
      return "(" + value + ")";
    }

    /// <summary>
    /// When alwaysReturnUids is set and the item list lacks UID, UID is added inside the closing
    /// bracket. "(FLAGS INTERNALDATE)" becomes "(FLAGS INTERNALDATE UID)".
    /// </summary>
    private String GetFetchInfoItems() {
      if (!alwaysReturnUids) {
        return fetchOption;
      }
      if (fetchOption.IndexOf("UID") != -1) {
        return fetchOption;
      }
      String items = fetchOption;
      if (items.EndsWith(")")) {
        items = RHz.Nv(items, 0, items.Length - 1);
      }
      items += " UID)";
      return items;
    }

    public bool BQ() {
      return currentAction == 0;
    }

    public void lE(int action) {
      RunAction(action);
    }

    internal override void Wl() {
      Hc = 3;
    }

    private void RunAction(int action) {
      RunAction(action, "");
    }

    /// <summary>
    /// Runs one action from start to end. The lock covers only the busy check and the claim on
    /// currentAction, so the protocol exchange runs outside it. During ActionStartIdle any call
    /// just sends DONE and returns, which makes the blocked IDLE command finish. Actions other than
    /// connect and logout first connect when no connection is open. The finally block always clears
    /// currentAction and subAction under the lock.
    /// </summary>
    private void RunAction(int action, String mimePartId) {
      // Action 0 runs no protocol command and only calls tk().
      if (action == 0) {
        tk();
        return;
      }
      Object syncRoot = ((RHH)this).r;
      bool lockTaken = false;
      try {
        System.Threading.Monitor.Enter(syncRoot, ref lockTaken);
        if (currentAction != il && action != 0 && currentAction != ActionStartIdle) {
          throw new RBi(312, "Busy performing current action.");
        }
        if (currentAction == ActionStartIdle) {
          X("DONE\r\n");
          WA(0, "DONE");
          return;
        }
        tE();
        if (!Ay() && action != 2 && action != 3) {
          RunAction(2);
        }
        currentAction = action;
        subAction = 0;
      }
      finally {
        if (lockTaken) {
          System.Threading.Monitor.Exit(syncRoot);
        }
      }
      try {
        iVk reader;
        String messageNumber = "";
        String fetchItems, command, criteria, appendMessage, appendFlags;
        int timeout;
        System.Threading.Thread idleThread;
        bool greetingRead;

        switch (action) {
          case 1:
            Execute("NOOP");
            break;
          case ActionStartIdle:
            // The timeout is set to 0 while IDLE blocks and restored afterwards, together with the
            // saved thread, even if the command fails.
            timeout = tO();
            kO(0);
            idleThread = cjn;
            tr();
            try {
              Execute("IDLE");
            }
            finally {
              kO(timeout);
              L(idleThread);
            }
            return;
          case 2:
            if (!Ay()) {
              WA(2, "Connecting to IMAP server.");
              serverCapabilities = "";
              mailboxSelected = false;
              WG();
              greetingRead = false;
              // Modes 0 and 1 call sP before the greeting. Mode 2 reads the greeting, sends
              // STARTTLS, then calls sP. Mode 3 calls neither. Mode 0 on the default port is
              // switched to mode 2.
              int sslMode = sx();
              if (sslMode == 0 && Be() == cb) {
                sslMode = 2;
              }
              switch (sslMode) {
                case 0:
                  sP();
                  break;
                case 2:
                  WS();
                  greetingRead = true;
                  WA(1, dcu);
                  Execute("STARTTLS");
                  sP();
                  break;
                case 1:
                  sP();
                  break;
                case 3:
                  break;
              }
              if (!greetingRead) {
                WS();
                WA(1, dcu);
              }
            }
            // Authentication follows the connection block, so it runs whether or not a new
            // connection was just opened. The mechanism comes from base.Q, and unlisted values
            // skip login.
            switch (base.Q) {
              default:
                return;
              case 0:
                Execute("LOGIN", iVk.U(user, true), iVk.U(password, false));
                return;
              case 1:
                Execute("AUTHENTICATE CRAM-MD5");
                // The challenge is the text after the first space of the "+ …" continuation that
                // ended Execute.
                String challenge = RHz.IM(dcu, dcu.IndexOf(" ") + 1);
                String cramResponse = RHz.HD(v(RHz.Hf(challenge), user, password));
                SendAuthResponse(cramResponse, true);
                return;
              case 2:
                Execute("AUTHENTICATE NTLM");
                SendAuthResponse(v("NTLM", user, password, base.Bu(), ""), false);
                SendAuthResponse(v("NTLM", user, password, base.Bu(), RHz.IM(dcu, dcu.IndexOf(" "))), true);
                return;
              case 3:
              case 4:
                Execute("AUTHENTICATE PLAIN");
                ifP plain = new ifP();
                plain.L(1);
                SendAuthResponse(plain.Ed(user, password, authorizationIdentity), true);
                return;
              case 7:
                ifO oauth = new ifO();
                oauth.L(1);
                // The XOAUTH2 response is sent as the command argument. A "+ " reply means the
                // server rejected it: its payload is decoded into the error text, and an empty
                // line is sent to end the exchange before throwing.
                Execute("AUTHENTICATE XOAUTH2", oauth.Ed(user, password, authorizationIdentity));
                if (dcu.StartsWith("+ ")) {
                  String errorDetails = RHz.IM(dcu, 2);
                  errorDetails = errorDetails.Trim();
                  errorDetails = RHz.HD(RHz.v(errorDetails));
                  SendAuthResponse(RHH.d, false);
                  throw new RBi(311, "IMAP protocol error.  Invalid SASL XOAUTH2 credentials. " + errorDetails + ".");
                }
                break;
              case 5:
                ife digest = new ife();
                digest.L(1);
                // The digest uses "imap/" plus the host as its service name. The final empty
                // response acknowledges the server's second challenge and carries the status
                // check.
                digest.g("imap/" + tz());
                Execute("AUTHENTICATE DIGEST-MD5");
                digest.e(RHz.IM(dcu, dcu.IndexOf(" ") + 1));
                String digestResponse = digest.Ed(user, password, authorizationIdentity);
                SendAuthResponse(digestResponse.Replace(RHH.d, ""), false);
                SendAuthResponse("", true);
                return;
              case 6:
                {
                  Execute("AUTHENTICATE GSSAPI");
                  // An empty service principal from WH() falls back to "IMAP4/" plus the host.
                  String servicePrincipal = WH();
                  if (servicePrincipal == null || servicePrincipal.Length == 0) {
                    servicePrincipal = "IMAP4/" + tz();
                  }
                  SendAuthResponse(v("Kerberos", user, password, servicePrincipal, ""), false);
                  SendAuthResponse(q(RHz.IM(dcu, dcu.IndexOf(" ") + 1), user), true);
                  return;
                }
            }
            return;
          case 3:
            if (Ay()) {
              Execute("LOGOUT");
              WA(2, "Forcing disconnection from IMAP server.");
              kH(false);
            }
            return;
          case 4:
            // The counters are cleared first so the untagged replies of this SELECT fill them with
            // fresh values.
            mailboxFlags = "";
            recentMessageCount = messageCount = 0;
            uidValidity = "";
            Execute("SELECT", EncodeMailboxName(mailbox));
            mailboxSelected = true;
            return;
          case 5:
            mailboxFlags = "";
            recentMessageCount = messageCount = 0;
            Execute("EXAMINE", EncodeMailboxName(mailbox));
            mailboxSelected = true;
            return;
          case 6:
            Execute("CREATE", EncodeMailboxName(mailbox));
            return;
          case 7:
            Execute("DELETE", EncodeMailboxName(mailbox));
            return;
          case 8:
            Execute("RENAME", EncodeMailboxName(mailbox), EncodeMailboxName(newMailboxName));
            return;
          case 9:
            {
              BX();
              searchResponse = "";
              messageInfos.Clear();
              command = "";
              criteria = searchCriteria;
              // With sort criteria the command becomes "SORT (criteria) charset", using UTF-8 when
              // Ad() is empty and ALL when no search criteria were given. Gmail criteria are added
              // only to plain SEARCH. UID mode applies when either UID flag is set.
              if (sortCriteria.Length > 0) {
                String charset = Ad();
                if (charset.Length == 0) {
                  charset = "UTF-8";
                }
                command = "SORT (" + sortCriteria + ") " + charset;
                if (criteria.Length == 0) {
                  criteria = "ALL";
                }
              }
              else {
                command = "SEARCH";
                criteria = AppendGmailSearchCriteria(criteria);
              }
              if (useUids || alwaysReturnUids) {
                command = "UID " + command;
              }
              Execute(command, criteria);
              // In id-only mode every per-message field is cleared, and each id in the reply
              // raises a message info with empty fields. messageId is left empty afterwards.
              if (skipFetchAfterSearch) {
                messageSubject = messageContentType = contentEncoding = messageId = messageInReplyTo = messageNetId = messageFlags = messageFrom = messageSender = messageReplyTo = messageDate = messageInternalDate = parsedGmailMessageId = parsedGmailThreadId = parsedGmailLabels = "";
                mi("");
                messageSize = 0L;
                messageHeaders.Clear();
                recipients.Clear();
                reader = new iVk(RHz.Ho(searchResponse));
                reader.v();
                reader.v();
                while ((messageNumber = BytesToString(reader.v())).Length > 0) {
                  messageId = messageNumber;
                  D(messageId, "", "", "", "", 0, "", "", "");
                }
                messageId = "";
                return;
              }
              // Otherwise each id is fetched on its own with fetchOption. subAction makes
              // SendCommand treat those replies as message info.
              reader = new iVk(RHz.Ho(searchResponse));
              reader.v();
              reader.v();
              subAction = SubActionFetchAfterSearch;
              String fetchCommand = useUids || alwaysReturnUids ? "UID FETCH" : "FETCH";
              while ((messageNumber = BytesToString(reader.v())).Length > 0) {
                Execute(fetchCommand, messageNumber, fetchOption);
              }
              break;
            }
          case 10:
            {
              BX();
              // The appended message is the folded headers, a blank line, then the text. Flags are
              // parenthesized, and a date is added after them in quotes unless it is already
              // quoted, giving for example (\Seen) "<date>".
              appendMessage = (messageHeaders.T() > 0 ? lW(true) + RHH.d : "") + mC();
              appendFlags = null;
              if (messageFlags != null && messageFlags.Length > 0) {
                appendFlags = Parenthesize(messageFlags);
              }
              if (appendDateTime != null && appendDateTime.Length > 0) {
                if (appendFlags != null && appendFlags.Length > 0) {
                  appendFlags += " ";
                }
                else {
                  appendFlags = "";
                }
                if (!appendDateTime.StartsWith("\"")) {
                  appendFlags += "\"";
                }
                appendFlags += appendDateTime;
                if (!appendDateTime.EndsWith("\"")) {
                  appendFlags += "\"";
                }
              }
              Execute("APPEND", EncodeMailboxName(mailbox), appendFlags, appendMessage);
              return;
            }
          case 11:
            {
              BX();
              this.CheckMessageSet();
              this.Execute((useUids ? "UID COPY" : "COPY"), messageSet, EncodeMailboxName(mailbox));
              break;
            }
          case 26:
            {
              BX();
              this.CheckMessageSet();
              // A Gmail profile without UIDs uses MOVE. Otherwise the move is COPY followed by
              // marking the source messages \Deleted. No EXPUNGE is sent, so the originals remain
              // until one is issued.
              if (this.profile.Contains("gmail") && !useUids) {
                this.Execute("MOVE", messageSet, this.EncodeMailboxName(mailbox));
              }
              else {
                this.Execute((useUids ? "UID COPY" : "COPY"), messageSet, this.EncodeMailboxName(mailbox));
                this.Execute((useUids ? "UID STORE" : "STORE"), messageSet, "+FLAGS (\\Deleted)");
              }
              break;
            }
          case 27:
            {
              BX();
              this.CheckMessageSet();
              this.Execute((useUids ? "UID STORE" : "STORE"), messageSet, "+FLAGS (\\Deleted)");
              break;
            }
          case 12:
            BX();
            Execute("CHECK");
            break;
          case 13:
            BX();
            Execute("EXPUNGE");
            break;
          case 14:
            BX();
            Execute("CLOSE");
            break;
          case 15:
            mailboxes.Clear();
            Execute("LIST \"\"", EncodeMailboxName(mailbox));
            break;
          case 16:
            Execute("LSUB \"\"", EncodeMailboxName(mailbox));
            break;
          case 17:
            Execute("SUBSCRIBE", EncodeMailboxName(mailbox));
            break;
          case 18:
            Execute("UNSUBSCRIBE", EncodeMailboxName(mailbox));
            break;
          case 19:
            {
              messageInfos.Clear();
              this.ClearMessageInfo();
              this.BX();
              this.CheckMessageSet();
              fetchItems = this.GetFetchInfoItems();
              this.Execute((useUids ? "UID FETCH" : "FETCH"), messageSet, fetchItems);
              break;
            }
          case 20:
            {
              BX();
              CheckMessageSet();
              fetchItems = peek ? "BODY.PEEK[HEADER]" : "RFC822.HEADER";
              if (alwaysReturnUids) {
                fetchItems = "(" + fetchItems + " UID)";
              }
              Execute((useUids ? "UID FETCH" : "FETCH"), messageSet, fetchItems);
              break;
            }
          case 21:
            {
              BX();
              CheckMessageSet();
              // A range uses 1-based inclusive positions turned into a 0-based start and a length:
              // start 11 and end 20 give BODY.PEEK[]<10.10>, and start 0 with end 100 gives
              // <0.101>. Range fetches always use PEEK, whatever peek is set to.
              if (fetchRangeStart > 0 || fetchRangeEnd > 0) {
                fetchItems = "BODY.PEEK[]<" + (fetchRangeStart == 0L ? 0L : fetchRangeStart - 1L).ToString() + "." + (fetchRangeEnd > 0L ? fetchRangeEnd - fetchRangeStart + 1L : 0L).ToString() + ">";
              }
              else if (fetchTextAndHeaders) {
                fetchItems = peek ? "BODY.PEEK[]" : "RFC822";
              }
              else {
                fetchItems = peek ? "BODY.PEEK[TEXT]" : "RFC822.TEXT";
              }
              if (alwaysReturnUids) {
                fetchItems = "(" + fetchItems + " UID)";
              }
              Execute((useUids ? "UID FETCH" : "FETCH"), messageSet, fetchItems);
              break;
            }
          case 50:
            {
              BX();
              // A start above the end is refused, including a start given while the end stays 0.
              if (fetchPartId.Length == 0 || fetchRangeEnd < fetchRangeStart) {
                throw new RBi(315, "A valid PartId is required for this Action.");
              }
              fetchItems = "BODY" + (peek ? ".PEEK" : "") + "[" + fetchPartId + ".MIME]";
              Execute((useUids ? "UID FETCH" : "FETCH"), messageSet, fetchItems);
              break;
            }
          case 22:
            {
              BX();
              if (fetchPartId.Length == 0 || fetchRangeEnd < fetchRangeStart) {
                throw new RBi(315, "A valid PartId is required for this Action.");
              }
              fetchItems = "BODY" + (peek ? ".PEEK" : "") + "[" + fetchPartId + "]";
              if (fetchRangeStart > 0 || fetchRangeEnd > 0) {
                fetchItems = fetchItems + "<" + (fetchRangeStart == 0L ? 0L : fetchRangeStart - 1L).ToString() + "." + (fetchRangeEnd > 0L ? fetchRangeEnd - fetchRangeStart + 1L : 0L).ToString() + ">";
              }
              Execute((useUids ? "UID FETCH" : "FETCH"), messageSet, fetchItems);
              break;
            }
          case 23:
            BX();
            CheckMessageSet();
            Execute((useUids ? "UID STORE" : "STORE"), messageSet, BuildStoreItems(ActionSetFlags));
            break;
          case 24:
            BX();
            CheckMessageSet();
            Execute((useUids ? "UID STORE" : "STORE"), messageSet, BuildStoreItems(ActionAddFlags));
            break;
          case 25:
            BX();
            CheckMessageSet();
            Execute((useUids ? "UID STORE" : "STORE"), messageSet, BuildStoreItems(ActionRemoveFlags));
            break;
          case 31:
            Execute("GETACL", EncodeMailboxName(mailbox));
            break;
          case 32:
            Execute("DELETEACL", EncodeMailboxName(mailbox), aclUser);
            break;
          case 33:
            Execute("SETACL", EncodeMailboxName(mailbox), aclUser + " " + aclRights);
            break;
          case 51:
            {
              BX();
              CheckMessageSet();
              mimePartHeaders = "";
              fetchItems = "BODY" + (peek ? ".PEEK" : "") + "[" + mimePartId + ".MIME]";
              Execute((useUids ? "UID FETCH" : "FETCH"), messageSet, fetchItems);
              break;
            }
          case 28:
            Execute(customCommand);
            break;
          case 54:
            Execute("CAPABILITY");
            break;
        }
      }
      finally {
        // The lock is taken again for cleanup. When lan reports 201, the connection is closed and
        // errors are ignored, and c() runs whenever lan is set. Text and part fetches also call
        // base.f() here.
        syncRoot = ((RHH)this).r;
        lockTaken = false;
        try {
          System.Threading.Monitor.Enter(syncRoot, ref lockTaken);
          currentAction = 0;
          tr();
          subAction = 0;
          if (lan != null) {
            if (lan.U() == 201) {
              try {
                L(false, false);
              }
              catch (RBi) {
              }
            }
            ((RHH)this).c();
          }
          if (action == ActionFetchText || action == ActionFetchPart) {
            base.f();
          }
        }
        finally {
          if (lockTaken) {
            System.Threading.Monitor.Exit(syncRoot);
          }
        }
      }
    }

    /// <summary>
    /// Add gives "+", remove gives "-", and set has no prefix. The result is "+FLAGS (\\Seen)", or
    /// "+X-GM-LABELS (labels)" while the Gmail label methods have dbs set.
    /// </summary>
    private String BuildStoreItems(int action) {
      String items = "";
      if (action == ActionAddFlags) {
        items += "+";
      }
      else if (action == ActionRemoveFlags) {
        items += "-";
      }
      if (dbs.Length == 0) {
        items = items + "FLAGS " + Parenthesize(messageFlags);
      }
      else {
        items = items + dbs + " " + Parenthesize(dbt);
      }
      return items;
    }

    /// <summary>
    /// The name is first quoted through iVk.U, then converted by encoder.MM when utf7MailboxNames
    /// is set. IO errors are rethrown as RBi. DecodeMailboxName reverses the conversion through
    /// encoder.Mv for names the server sends.
    /// </summary>
    private String EncodeMailboxName(String name) {
      name = iVk.U(name, true);
      if (utf7MailboxNames) {
        try {
          name = encoder.MM(name);
        }
        catch (System.IO.IOException ex) {
          throw new RBi(ex);
        }
      }
      return name;
    }

    private String DecodeMailboxName(String name) {
      if (utf7MailboxNames) {
        try {
          name = encoder.Mv(name);
        }
        catch (System.IO.IOException ex) {
          throw new RBi(ex);
        }
      }
      return name;
    }

    /// <summary>
    /// Runs only when sort criteria exist. It sorts the current messageSet, or the search criteria,
    /// or ALL, in that order of preference. The reply replaces messageSet through SendCommand, so
    /// "1:5" sorted by REVERSE DATE could become "4,2,5,1,3".
    /// </summary>
    private void SortMessageSet() {
      if (sortCriteria.Length > 0) {
        BX();
        searchResponse = "";
        String criteria = (mz().StartsWith(czj) ? "" : czj) + sortCriteria + (mz().EndsWith(czk) ? "" : czk);
        String charset = Ad().Length > 0 ? Ad() : "UTF-8";
        String selection = mI().Length > 0 ? messageSet : searchCriteria.Length > 0 ? searchCriteria : "ALL";
        subAction = SubActionSort;
        Execute((useUids ? "UID SORT" : "SORT"), criteria + " " + charset + " " + selection);
        subAction = 0;
      }
    }

    /// <summary>
    /// Serializes messageHeaders as "Name: value" lines, each followed by the separator RHz.d. With
    /// fold set, each header is folded by u.n at width 72.
    /// </summary>
    internal String lW(bool fold) {
      String result = "";
      for (int index = 0; index < messageHeaders.T(); index++) {
        iks header = ((iks)messageHeaders.v(index));
        if (fold) {
          result = result + ((RHH)this).u.n(header.U() + ": ", header.T(), 72) + RHH.d;
        }
        else {
          result = result + header.U() + ": " + header.T() + RHH.d;
        }
      }
      return result;
    }

    /// <summary>
    /// NIL and empty values become "". With autoDecodeHeaders, the value goes through u.g and
    /// ifT.U; otherwise it is returned as received.
    /// </summary>
    private String DecodeHeaderValue(String value) {
      value = NilToEmpty(value);
      if (value.Length <= 0) {
        return "";
      }
      if (autoDecodeHeaders) {
        return ifT.U(((RHH)this).u.g(value));
      }
      return value;
    }

    public void lr(byte[] data) {
      c(data, true);
    }

    public void c(byte[] data, bool resetCharset) {
      messageText.I(data);
      if (resetCharset) {
        messageTextCharset = "";
      }
    }

    public byte[] oD() {
      return messageText.h();
    }

    /// <summary>
    /// Handles data as it arrives. While idling, each complete line is raised through K, and a
    /// handler that sets stop[0] ends IDLE without waiting. While stopping, the line carrying the
    /// IDLE tag logs the status, reports a non-OK status through kZ, and returns the session to
    /// idle. Any other line is still raised.
    /// </summary>
    public override void GW(byte[] data, bool final) {
      base.GW(data, final);
      if (currentAction == ActionIdling) {
        if (dcu != null) {
          bool[] stop = new bool[1];
          try {
            K(dcu, stop);
          }
          finally {
            dcu = null;
            if (stop[0]) {
              StopIdle(false);
            }
            else {
              dA(true);
            }
          }
        }
      }
      else if (currentAction == ActionStopIdle) {
        if (dcu != null) {
          if (dcu.StartsWith(idleTag + " ")) {
            WA(1, dcu);
            if (!dcu.StartsWith(idleTag + " OK ")) {
              kZ(new RBi(311, "IMAP protocol error. " + dcu + "."));
            }
            idleTag = "";
            currentAction = 0;
          }
          else {
            bool[] stop = new bool[1];
            K(dcu, stop);
            dA(true);
          }
          dcu = null;
        }
      }
      // Lowers the literal byte count that WS set through ded.GC, and calls dA(false) once all
      // expected bytes have arrived.
      if (ded.ym() > 0) {
        ded.GC(ded.ym() - data.Length);
        if (ded.ym() == 0) {
          dA(false);
        }
      }
    }

    //// Events

    public virtual void K(String message, bool[] cancel) {
      if (eventSink != null) {
        eventSink.Qr(message, cancel);
      }
    }

    /// <summary>
    /// Only the description, code and details reach the sink; extra is not forwarded.
    /// </summary>
    public override void yH(String description, int code, String details, String extra) {
      if (eventSink != null) {
        eventSink.NH(description, code, details);
      }
    }

    public override void CE(int direction) {
      if (eventSink != null) {
        eventSink.Nd(direction);
      }
    }

    public override void Cr(int direction) {
      if (eventSink != null) {
        eventSink.NP(direction);
      }
    }

    public virtual void Y(String field, String value) {
      if (eventSink != null) {
        eventSink.Qy(field, value);
      }
    }

    /// <summary>
    /// An empty field name continues the last stored header when one exists; it is ignored when
    /// none exists. With headerLimit n, new headers are added while fewer than n exist, and
    /// continuations while at most n exist. The header event is raised even for lines the limit
    /// drops.
    /// </summary>
    private void AddHeader(String field, String value, bool unchanged) {
      if ((field.Length == 0 && messageHeaders.T() > 0) && (headerLimit == -1 || messageHeaders.T() <= headerLimit)) {
        ((iks)messageHeaders.c()).U(value, unchanged);
      }
      else if (field.Length > 0) {
        if (headerLimit == -1 || messageHeaders.T() < headerLimit) {
          messageHeaders.T(new iks(field, value));
        }
      }
      Y(field, value);
    }

    /// <summary>
    /// kQ(0) runs before each log event, even when no sink is attached.
    /// </summary>
    public override void WA(int direction, String text) {
      kQ(0);
      if (eventSink != null) {
        eventSink.QO(direction, text);
      }
    }

    public void T(String mailboxName, String aclUserName, String rights) {
      if (eventSink != null) {
        eventSink.Nj(mailboxName, aclUserName, rights);
      }
    }

    /// <summary>
    /// mailboxLimit -1 stores every mailbox and 0 stores none, but the event is raised in every
    /// case.
    /// </summary>
    public virtual void D(String name, String delimiter, String flags) {
      if (mailboxLimit == -1 || mailboxLimit > 0 && tL() < mailboxLimit) {
        ixf entry = new ixf(name, delimiter, flags);
        mailboxes.T(entry);
      }
      if (eventSink != null) {
        eventSink.NZ(name, delimiter, flags);
      }
    }

    /// <summary>
    /// The Gmail properties always reflect the last message reported, even when messageInfoLimit
    /// keeps it out of messageInfos.
    /// </summary>
    public virtual void D(String id, String subject, String date, String from, String flags, long size, String gmailId, String gmailThreadId, String gmailLabels) {
      gmailMessageId = gmailId;
      gmailMessageThreadId = gmailThreadId;
      gmailMessageLabels = gmailLabels;
      if (messageInfoLimit == -1 || messageInfoLimit > 0 && tR() < messageInfoLimit) {
        ixN info = new ixN(id, subject, date, from, flags, size, gmailId, gmailThreadId, gmailLabels);
        messageInfos.T(info);
      }
      if (eventSink != null && !suppressMessageInfoEvents) {
        eventSink.FW(id, subject, date, from, flags, size);
      }
    }

    public virtual void i(String partId, long size, String contentType, String fileName, String encoding, String parameters, String multipartMode, String contentId, String disposition) {
      if (messagePartLimit == -1 || messagePartLimit > 0 && tv() < messagePartLimit) {
        ixw part = new ixw(partId, size, contentType, fileName, encoding, parameters, multipartMode, contentId, disposition);
        messageParts.T(part);
      }
      if (eventSink != null && !suppressMessageInfoEvents) {
        eventSink.O(partId, size, contentType, fileName, encoding, parameters, multipartMode, contentId, disposition);
      }
    }

    public virtual void El(int direction, int bytesTransferred, String text) {
      if (eventSink != null) {
        eventSink.AF(direction, bytesTransferred, dda[direction].T(bytesTransferred), text);
      }
    }

    /// <summary>
    /// Returns the empty array for data that converts to NIL or to nothing; otherwise returns the
    /// input array unchanged.
    /// </summary>
    private byte[] NilToEmptyBytes(byte[] data) {
      if (!NilToEmpty(BytesToString(data)).Equals("")) {
        return data;
      }
      return RHH.kzw;
    }

    private String NilToEmpty(String value) {
      if (value != null && !RHz.It(value, "NIL")) {
        return value;
      }
      return "";
    }

    /// <summary>
    /// The first call runs CAPABILITY, which also connects when needed. The name must be followed
    /// by a space or end the line, so "IDLE" matches "… IDLE" and "… IDLE UNSELECT" but not "…
    /// IDLEX".
    /// </summary>
    private bool HasCapability(String capability) {
      if (serverCapabilities.Length == 0) {
        lE(ActionCapability);
      }
      return serverCapabilities.Contains(" " + capability + " ") || 
                    serverCapabilities.EndsWith(" " + capability);
    }

    /// <summary>
    /// Adds Gmail labels through the flag-adding path. dbs and dbt switch the STORE item to
    /// X-GM-LABELS, messageFlags is passed back unchanged, and both fields are cleared even if the
    /// command fails. oN and ot use the same pattern with set and remove.
    /// </summary>
    public void lA(String labels) {
      if (((RHH)this).T(labels) == 0) {
        throw new RBi(630, "Labels should not be empty.");
      }
      gmailMessageLabels = labels;
      dbs = "X-GM-LABELS";
      dbt = gmailMessageLabels;
      try {
        q(this.mo());
      }
      finally {
        dbs = "";
        dbt = "";
      }
    }

    public void oN() {
      dbs = "X-GM-LABELS";
      dbt = gmailMessageLabels;
      try {
        Nk();
      }
      finally {
        dbs = "";
        dbt = "";
      }
    }

    public void ot() {
      dbs = "X-GM-LABELS";
      dbt = gmailMessageLabels;
      try {
        NP();
      }
      finally {
        dbs = "";
        dbt = "";
      }
    }

    /// <summary>
    /// Any profile containing "gmail" adds the X-GM message id, thread id and label items to
    /// fetchOption, and an empty profile restores the default list. Any other value throws and
    /// leaves fetchOption unchanged, although profile has already been changed.
    /// </summary>
    public void lN(String value) {
      profile = value;
      if (profile.Contains("gmail")) {
        fetchOption = "(FLAGS INTERNALDATE RFC822.SIZE ENVELOPE BODYSTRUCTURE X-GM-MSGID X-GM-THRID X-GM-LABELS)";
      }
      else if (RHz.Lx(profile)) {
        fetchOption = "(FLAGS INTERNALDATE RFC822.SIZE ENVELOPE BODYSTRUCTURE)";
      }
      else {
        throw new RBi(202, ("Invalid Profile value: " + value));
      }
    }

    /// <summary>
    /// Extends SEARCH criteria for a Gmail profile, adding a space before each addition when
    /// needed. In the raw query, backslashes and quotes are escaped, so has:"x" becomes X-GM-RAW
    /// "has:\"x\"". One outer bracket pair is removed from the labels. For example "UNSEEN" with id
    /// 123 gives "UNSEEN X-GM-MSGID 123".
    /// </summary>
    private String AppendGmailSearchCriteria(String criteria) {
      if (profile.Contains("gmail")) {
        if (gmailSearchString.Length > 0) {
          String quoted = gmailSearchString.Replace("\\", "\\\\").Replace("\"", "\\\"");
          criteria = criteria + ((criteria.Length > 0 && !criteria.EndsWith(" ") ? " " : "")) + "X-GM-RAW \"" + quoted + "\"";
        }
        if (gmailSearchId.Length > 0) {
          criteria = criteria + ((criteria.Length > 0 && !criteria.EndsWith(" ") ? " " : "")) + "X-GM-MSGID " + gmailSearchId;
        }
        if (gmailSearchThreadId.Length > 0) {
          criteria = criteria + ((criteria.Length > 0 && !criteria.EndsWith(" ") ? " " : "")) + "X-GM-THRID " + gmailSearchThreadId;
        }
        String labels = gmailSearchLabels;
        if (labels.StartsWith(czj)) {
          labels = RHz.IM(labels, 1);
        }
        if (labels.EndsWith(czk)) {
          labels = RHz.Nv(labels, 0, (labels.Length - 1));
        }
        if (labels.Length > 0) {
          criteria = criteria + ((criteria.Length > 0 && !criteria.EndsWith(" ") ? " " : "")) + "X-GM-LABELS " + labels;
        }
      }
      return criteria;
    }
  }
}
