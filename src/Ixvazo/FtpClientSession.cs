/*
 * Implements an FTP and FTPS client on top of the FileTransfer base. It keeps a command channel
 * that sends commands and reads numbered replies, plus a second FileTransferSession in dataChannel
 * that is opened for each transfer or listing, in passive (PASV/EPSV) or active (PORT/EPRT) mode.
 * Public methods store their arguments in fields such as remoteFile or renameTarget and call
 * StartAction, which runs PerformAction: it holds currentAction, autoconnects, sends the commands,
 * waits for the data channel, then closes streams and throws the collected error. Connecting runs
 * NegotiattorleLixion and then Login. Listing lines go through ParseListLine into dirEntries, and
 * events raised off the action thread are queued in deferredEvents and run on that thread.
 */
using System;
using System.Globalization;

namespace Ixvazo {
    // FTP client session: command channel, passive and active data connections
    // and parsing of directory listings.
    internal sealed class FtpClientSession : FileTransfer {
        // Regular expression definitions.
        private const string Whitespace = "\\s+";
        /// <summary>
        /// Building blocks of the listing expressions; the composite patterns below repeat them
        /// inline as literal text instead of concatenating these constants, so editing a building
        /// block alone does not change any matching.
        /// </summary>
        private const string AnyText = "(.*)";
        /// <summary>
        /// Matches a Unix mode string; the captured first character is d, l or -, and the three
        /// permission triplets that follow are matched but not captured.
        /// </summary>
        private const string UnixPermissions = "([dl\\-])(?:(?:[r\\-][w\\-][xst\\-]){3})";
        private const string DayOfMonth = "[ \\d]\\d";
        private const string MonthName = "[A-Z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff]";
        private const string ShortNumber = "\\d?\\d";
        private const string DayMonth = "[ \\d]\\d\\s+[A-Z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff]";
        private const string MonthDay = "[A-Z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff]\\s+[ \\d]\\d";
        private const string SuffixedMonthDay = "\\d?\\d\\w\\s+[ \\d]\\d\\w";
        /// <summary>
        /// Accepts three orders for day and month: day then a three-letter month name, month name
        /// then day, or two numbers each followed by one word character.
        /// </summary>
        private const string DateOfYear = "(?:(?:[ \\d]\\d\\s+[A-Z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff])|(?:[A-Z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff]\\s+[ \\d]\\d)|(?:\\d?\\d\\w\\s+[ \\d]\\d\\w))";
        private const string Year = "(?:\\d\\d\\d\\d\\w?)";
        private const string TimeOfDay = "(?:\\d{1,2}:\\d\\d(?:\\s+(?:AM|PM))?)";
        /// <summary>
        /// Captures the whole date part as one group: a day/month form followed either by a
        /// four-digit year with an optional trailing word character, or by a time of day with
        /// optional AM or PM.
        /// </summary>
        private const string UnixDateTime = "((?:(?:[ \\d]\\d\\s+[A-Z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff])|(?:[A-Z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff]\\s+[ \\d]\\d)|(?:\\d?\\d\\w\\s+[ \\d]\\d\\w))\\s+(?:(?:\\d\\d\\d\\d\\w?)|(?:\\d{1,2}:\\d\\d(?:\\s+(?:AM|PM))?)))";
        private const string LinkCount = "\\d*";
        /// <summary>
        /// Allows one to three whitespace-separated tokens before the size column, so listings with
        /// owner only, owner and group, or one extra field all line up.
        /// </summary>
        private const string OwnerGroup = "(?:\\S+\\s+){0,2}\\S+";
        private const string FileSizeGroup = "(\\d+)";
        /// <summary>
        /// Composite Unix pattern used by unixListMatcher; capture group 1 is the type character, 2
        /// the size, 3 the date text and 4 the name, the numbers ParseListLine reads.
        /// </summary>
        private const string UnixListPattern = "([dl\\-])(?:(?:[r\\-][w\\-][xst\\-]){3})\\s+\\d*\\s+(?:\\S+\\s+){0,2}\\S+\\s+(\\d+)\\s+((?:(?:[ \\d]\\d\\s+[A-Z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff])|(?:[A-Z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff]\\s+[ \\d]\\d)|(?:\\d?\\d\\w\\s+[ \\d]\\d\\w))\\s+(?:(?:\\d\\d\\d\\d\\w?)|(?:\\d{1,2}:\\d\\d(?:\\s+(?:AM|PM))?)))\\s+(.*)";
        /// <summary>
        /// Date as dd-dd-dd or dd-dd-dddd, then whitespace, then hh:mm with an optional AM or PM
        /// attached directly.
        /// </summary>
        private const string DosDateTime = "(\\d\\d-\\d\\d-\\d\\d(?:\\d\\d)?\\s+\\d\\d:\\d\\d(?:AM|PM)?)";
        private const string DosSizeOrDir = "(<DIR>|\\d+)";
        /// <summary>
        /// Composite DOS-style pattern: group 1 is date and time, group 2 either the literal
        /// &lt;DIR&gt; or the size digits, group 3 the name.
        /// </summary>
        private const string DosListPattern = "(\\d\\d-\\d\\d-\\d\\d(?:\\d\\d)?\\s+\\d\\d:\\d\\d(?:AM|PM)?)\\s+(<DIR>|\\d+)\\s+(.*)";
        /// <summary>
        /// Third built-in form: a ten-character flag field ending in -TCP or -FTP, the letter A,
        /// two more fields, then group 1 size, group 2 a month, day and time stamp, and group 3 the
        /// name.
        /// </summary>
        private const string AlternateListPattern = "[I-][AC-][R-][T-][E-][M-][U-][N-][P-]-(?:TCP|FTP)\\s+[A]\\s+[^\\s]+\\s+\\d+\\s+(\\d+)\\s+([A-Z][a-z][a-z]\\s?\\d\\d\\s+\\d\\d:\\d\\d)\\s+(.*)";
        /// <summary>
        /// Error codes carried by the PgpException values thrown in this class: 141 for protocol
        /// failures, 143 when an action is started while another runs, 145 and 146 for a missing
        /// local or remote file, 148 when a download would overwrite with Overwrite off.
        /// </summary>
        public const int FtpFileUnavailable = 141;
        public const int FtpStatusCode = 142;
        public const int ErrorBusy = 143;
        public const int ErrorNoConnection = 144;
        public const int ErrorLocalFileMissing = 145;
        public const int ErrorRemoteFileMissing = 146;
        public const int ErrorTransferFailed = 147;
        public const int ErrorLocalFileExists = 148;
        /// <summary>
        /// Action codes passed to StartAction and dispatched by PerformAction; 0 also serves as the
        /// idle value of currentAction, and ActionInterrupt and ActionAbort are the only codes
        /// accepted while another action is running.
        /// </summary>
        private const int ActionInterrupt = 0;
        private const int ActionAbort = 1;
        private const int ActionConnect = 2;
        private const int ActionLogoff = 3;
        private const int ActionDownload = 4;
        private const int ActionUpload = 5;
        private const int ActionDelete = 6;
        private const int ActionRename = 7;
        private const int ActionListNames = 8;
        private const int ActionListDirectory = 9;
        private const int ActionMakeDirectory = 10;
        private const int ActionRemoveDirectory = 11;
        private const int ActionAppend = 12;
        private const int ActionStoreUnique = 13;
        private const int ActionAsciiType = 14;
        private const int ActionBinaryType = 15;
        private const int ActionChangeDirectory = 16;
        private const int ActionCustomCommand = 17;
        private const int ActionSize = 18;
        private const int ActionModifiedTime = 19;
        private const int ActionModeZ = 20;
        private const int ActionModeStream = 21;
        private const int ActionCompressionLevel = 22;
        private const int ActionReserved = 23;
        private const int ActionReset = 24;
        /// <summary>
        /// Standard FTP reply codes; ReadResponse itself decides only by the first digit: 1
        /// preliminary, 2 and 3 success, 4 and 5 failure.
        /// </summary>
        public const int RestartMarker = 110;
        public const int ServiceReadyInMinutes = 120;
        public const int DataConnectionAlreadyOpen = 125;
        public const int FileStatusOk = 150;
        public const int CommandOk = 200;
        public const int CommandSuperfluous = 202;
        public const int SystemStatus = 211;
        public const int DirectoryStatus = 212;
        public const int FileStatus = 213;
        public const int HelpMessage = 214;
        public const int SystemType = 215;
        public const int ServiceReady = 220;
        public const int ServiceClosing = 221;
        public const int DataConnectionOpen = 225;
        public const int ClosingDataConnection = 226;
        public const int EnteringPassiveMode = 227;
        public const int EnteringLongPassiveMode = 228;
        public const int EnteringExtendedPassiveMode = 229;
        public const int UserLoggedIn = 230;
        public const int UserLoggedOut = 231;
        public const int LogoutAcknowledged = 232;
        public const int SecurityExchangeComplete = 234;
        public const int FileActionOk = 250;
        public const int PathnameCreated = 257;
        public const int UserNameOk = 331;
        public const int NeedAccount = 332;
        public const int FileActionPending = 350;
        public const int ServiceNotAvailable = 421;
        public const int CannotOpenDataConnection = 425;
        public const int ConnectionClosed = 426;
        public const int InvalidCredentials = 430;
        public const int HostUnavailable = 434;
        public const int FileActionNotTaken = 450;
        public const int LocalProcessingError = 451;
        public const int InsufficientStorage = 452;
        public const int SyntaxErrorInArguments = 501;
        public const int CommandNotImplemented = 502;
        public const int BadCommandSequence = 503;
        public const int ParameterNotImplemented = 504;
        public const int NotLoggedIn = 530;
        public const int NeedAccountForStoring = 532;
        public const int RequestDeniedForPolicy = 534;
        public const int FileUnavailable = 550;
        public const int PageTypeUnknown = 551;
        public const int ExceededStorageAllocation = 552;
        public const int FileNameNotAllowed = 553;
        public const int IntegrityProtectedReply = 631;
        public const int ConfidentialIntegrityProtectedReply = 632;
        public const int ConfidentialityProtectedReply = 633;
        public const int SocketConnectionReset = 10054;
        public const int SocketTimedOut = 10060;
        public const int SocketConnectionRefused = 10061;
        public const int SocketDirectoryNotEmpty = 10066;
        public const int SocketTooManyUsers = 10068;
        /// <summary>
        /// Values for SetTransferType: 1 sends TYPE A, 2 sends TYPE I, and 0 sends no TYPE command
        /// at all.
        /// </summary>
        public const int TransferTypeDefault = 0;
        public const int TransferTypeAscii = 1;
        public const int TransferTypeBinary = 2;
        /// <summary>
        /// Values for the FTPProxyType setting; Login acts only on 1, sending a second USER and
        /// PASS with the proxy credentials after the normal login.
        /// </summary>
        public const int ProxyTypeNone = 0;
        public const int ProxyTypeUser = 1;
        public const int ProxyTypeSite = 2;
        public const int ProxyTypeOpen = 3;
        public const int ProxyTypeUserPass = 4;
        public const int ProxyTypeTransparent = 5;
        public const int ProxyTypeCustom = 6;
        /// <summary>
        /// Values as returned by GetConnectionMode: for 0, NegotiattorleLixion picks 2 on port 21
        /// and 1 on any other port; 1 starts TLS before the greeting, 2 sends AUTH after it, and 3
        /// stays plain.
        /// </summary>
        public const int SslModeAutomatic = 0;
        public const int SslModeImplicit = 1;
        private const int SslModeExplicit = 2;
        private const int SslModeNone = 3;
        internal const int FtpPort = 21;
        internal const int FtpsPort = 990;

        // Clear channel options: the data channel and the command channel may
        // be left unencrypted once a secure connection is established.
        private bool useClearCommandChannel;
        /// <summary>
        /// When true the connect action sends PBSZ 0 and PROT C, negotiation skips PROT P, and
        /// OpenDataChannel gives the data channel mode 3 instead of copying the TLS settings.
        /// </summary>
        private bool useClearDataChannel;
        /// <summary>
        /// Chooses AUTH SSL over AUTH TLS; with AUTH SSL, login is left to the connect action and
        /// HOST is sent at the end of negotiation rather than right after AUTH.
        /// </summary>
        private bool useAuthSsl;
        /// <summary>
        /// When true and sslState is 3 at logoff, DetachSsl runs after QUIT and before the
        /// connection is closed.
        /// </summary>
        private bool stopSslBeforeDisconnecting;
        private bool disconnectDiWhenSslComplete;
        /// <summary>
        /// Second connection for transfers and listings; it shares SyncLock with this session and
        /// is replaced by a new instance whenever Initialize runs.
        /// </summary>
        private FileTransferSession dataChannel;
        /// <summary>
        /// Action in progress, 0 when idle; PerformAction sets it only after any autoconnect and
        /// restores 0 in its final cleanup, and SetCurrentDirectory refuses to run while it is
        /// non-zero.
        /// </summary>
        private int currentAction;
        /// <summary>
        /// One of the TransferType values; it is resent as a TYPE command on every connect.
        /// </summary>
        internal int transferType;
        /// <summary>
        /// When true, Login skips reply lines that do not start with a digit while waiting for the
        /// answer to USER.
        /// </summary>
        private bool multilineBanner;
        /// <summary>
        /// Chooses passive (true) or active (false) data connections in OpenDataChannel; it is read
        /// and written through SetBinaryMode and IsBinaryMode.
        /// </summary>
        private bool passiveMode;
        /// <summary>
        /// FTPProxyType setting; only the value 1 changes the login sequence.
        /// </summary>
        private int proxyType;

        // Login state.
        private bool loggedOn;
        /// <summary>
        /// Passed as acceptPreliminary for custom commands, so a 1xx reply is enough to finish
        /// them.
        /// </summary>
        private bool singleLineCommandResponse;

        // State flags.
        private bool responseRead;
        /// <summary>
        /// For downloads this opens the local file in append mode and requires it to exist; it also
        /// lets a download proceed over an existing file when Overwrite is false.
        /// </summary>
        private bool appendToLocalFile;
        /// <summary>
        /// EPSV instead of PASV and EPRT instead of PORT; OpenDataChannel turns both on whenever
        /// IPv6 is in use.
        /// </summary>
        private bool useEpsv;
        private bool useEprt;
        /// <summary>
        /// When true, passive mode waits until the data channel reports connected before the
        /// transfer command is sent.
        /// </summary>
        private bool blockConnectOnPasv;
        /// <summary>
        /// Consulted only when autoSelectDataIp is false: connect the passive data channel to the
        /// command channel host rather than to the address in the PASV reply.
        /// </summary>
        private bool useRemoteHostAddressForPassive;
        /// <summary>
        /// Parser built from the DirEntryFormat setting; ParseListLine uses it for lines the custom
        /// pattern did not match, and then skips the built-in patterns.
        /// </summary>
        private FileMetadata dirEntryFormat;
        /// <summary>
        /// Built by SetDirEntryPattern; null when no custom pattern is set, which also makes the
        /// group index fields irrelevant.
        /// </summary>
        private PatternMatcher dirEntryMatcher;
        /// <summary>
        /// Receiver of the events this class forwards; set by AttachSink when the sink implements
        /// IEntryNotifier, and while it is null the forwarders do nothing.
        /// </summary>
        private IEntryNotifier entryNotifier;
        /// <summary>
        /// Queue for events raised on a thread other than ActiveThread; WaitForTimeout drains it on
        /// the action thread while the raising thread blocks in WaitForSynchronizedEvents.
        /// </summary>
        private DeferredCall2 deferredEvents;
        /// <summary>
        /// After a download the MDTM time is copied onto the local file; after an upload the local
        /// file time is sent with MFMT.
        /// </summary>
        private bool preserveFileTime;
        private bool useModeZ;
        /// <summary>
        /// MLSD lists over the data channel; MLST is used only when useMlst is set and useMlsd is
        /// not, and reads its entry from the control reply instead.
        /// </summary>
        private bool useMlsd;
        private bool useMlst;
        /// <summary>
        /// When true the listing command is sent with no argument and remoteFile is used as a
        /// wildcard mask against each parsed name.
        /// </summary>
        private bool applyFileMaskLocally;
        /// <summary>
        /// Passed to dataChannel.SetLocalPort before each data connection.
        /// </summary>
        private int diLocalPort;
        /// <summary>
        /// When neither clear data nor explicit mode applies, sends PBSZ 0 and PROT P at connect if
        /// the mode is 1, or 0 with a port other than 21.
        /// </summary>
        private bool useProtWhenImplicit = true;
        private bool reuseSslSessionInDi = true;
        /// <summary>
        /// Read through GetCharsetModeValue in OpenDataChannel to decide whether the command
        /// channel host name is passed to a TLS data channel.
        /// </summary>
        private bool reusePiSslSessionInDi = true;
        private string customCommand = "";
        /// <summary>
        /// Resume offset kept as text; PerformAction parses it as a long, and when it is not "0"
        /// sends REST with this text and resumes the local side at the same offset.
        /// </summary>
        private string startByte = "0";
        private string[] ignoreEntries = new string[0];
        /// <summary>
        /// Three-digit reply codes that ReadResponse does not turn into an exception; PerformAction
        /// clears the list at the end of every action, so it applies to one action only.
        /// </summary>
        private string[] ignorableErrors = new string[0];
        private string userName = "";
        private string proxyUser = "";
        private string proxyPassword = "";
        private string password = "";
        private string account = "";
        private string workingDirectory = "";
        private string remoteFile = "";
        private string renameTarget = "";
        private bool overwrite = true;
        /// <summary>
        /// When true, a private address in a PASV reply is replaced by the command channel host;
        /// see SelectPassiveHost.
        /// </summary>
        private bool autoSelectDataIp = true;
        /// <summary>
        /// Complete PORT or EPRT argument sent in place of one built from the data channel's local
        /// address and port.
        /// </summary>
        private string activeModePortAddress = "";
        /// <summary>
        /// Cap on stored directory entries: -1 stores all, 0 stores none, and a positive value
        /// stores at most that many.
        /// </summary>
        private int maxDirEntries = -1;

        // Format used for file times.
        private string fileTimeFormat = "M/d/yyyy hh:mm:ss tt";
        /// <summary>
        /// Host placed in a generated PORT or EPRT argument instead of the data channel's local
        /// host.
        /// </summary>
        private string activeModeIp = "";

        // Used to handle the custom DirEntryPattern format.
        private string dirEntryPattern = "";
        /// <summary>
        /// Capture group numbers used with dirEntryMatcher; -1 means that value is not extracted.
        /// </summary>
        private int sizeIndex = -1;
        private int dateIndex = -1;
        private int nameIndex = -1;
        private int isDirIndex = -1;
        /// <summary>
        /// Text the isDir group must equal for an entry to count as a directory.
        /// </summary>
        private string dirValue = "";
        /// <summary>
        /// Matchers for the built-in listing forms, tried in this order when neither a custom
        /// pattern nor DirEntryFormat applies.
        /// </summary>
        private PatternMatcher unixListMatcher = new PatternMatcher(UnixListPattern, 5);
        private PatternMatcher dosListMatcher = new PatternMatcher(DosListPattern, 5);
        private PatternMatcher alternateListMatcher = new PatternMatcher(AlternateListPattern, 5);
        /// <summary>
        /// When true, events raised outside ActiveThread are queued and run on it instead of being
        /// delivered directly.
        /// </summary>
        private bool synchronizeDiEvents = true;
        /// <summary>
        /// Entries gathered by AddDirEntry; cleared before each listing, on each directory change
        /// and after TryListEntries.
        /// </summary>
        private ObjectList dirEntries = new ObjectList();
        private bool calculatePercentDone = true;
        /// <summary>
        /// ModeZ level sent with OPTS MODE Z LEVEL at connect and by SetCompressionLevel.
        /// </summary>
        private int compressionLevel = 7;
        /// <summary>
        /// When true, listing lines starting with "total" in any letter case are dropped.
        /// </summary>
        private bool checkTotalEntry = true;
        /// <summary>
        /// Body lines of the last multi-line reply, each ending in CRLF, without the opening and
        /// closing code lines; MLST reads its entry from here.
        /// </summary>
        private string multilineResponse = "";
        private string virtualHostName = "";
        /// <summary>
        /// Only read within this class, as hex through the RawDirListData setting.
        /// </summary>
        public byte[] rawDirListData = SecurityProvider.EmptyBytes;

        /// <summary>
        /// AttachSink runs before Initialize so entryNotifier is already set when the owner
        /// implements IEntryNotifier.
        /// </summary>
        public FtpClientSession(object owner, object context) : base(owner, context) {
            this.AttachSink(owner);
            Initialize();
        }

        /// <summary>
        /// Keeps a typed reference for the event forwarders below and still registers the sink with
        /// the base class.
        /// </summary>
        public override void AttachSink(object sink) {
            if (sink is IEntryNotifier) {
                entryNotifier = (IEntryNotifier)sink;
            }
            base.AttachSink(sink);
        }

        // Common constructor code.
        private void Initialize() {
            // The deferred queue and the new data channel both use this session's SyncLock, so
            // waits on either side go through one lock.
            deferredEvents = new DeferredCall2(this, SyncLock);
            // On Reset the old data channel still exists and is disposed before a fresh one
            // replaces it; during construction the field is still null.
            if (dataChannel != null) {
                dataChannel.DisposeManaged(true);
                dataChannel = null;
            }
            dataChannel = new FileTransferSession(this, SyncLock);
            // Starts at port 21; a URL passed to SetRemoteHost can later set 990 or an explicit
            // port.
            this.SetRemotePort(FtpPort);
            SetRawSocketData(SecurityProvider.CrLfBytes);
            SetSingleLineMode(true);
            currentAction = 0;
            transferType = 0;
            passiveMode = false;
            overwrite = true;
            useAuthSsl = false;
            useProtWhenImplicit = true;
            useEpsv = useEprt = false;
            blockConnectOnPasv = false;
            autoSelectDataIp = true;
            useRemoteHostAddressForPassive = false;
            loggedOn = false;
            singleLineCommandResponse = false;
            // InitializeProperties runs before SetRemoteHost(""), which goes through ParseUrl; an
            // empty host fails the scheme check there and changes nothing.
            InitializeProperties();
            SetRemoteHost("");
        }

        /// <summary>
        /// The data channel is disposed before the base class releases the command connection.
        /// </summary>
        public override void DisposeManaged(bool disposing) {
            if (dataChannel != null) {
                dataChannel.Dispose();
            }
            base.DisposeManaged(disposing);
        }

        private string DecodeUrlPart(string text) {
            // Null or empty text returns "" without decoding; otherwise the component is
            // URL-decoded through a TextBuffer.
            if (StringHelper.IsEmpty(text)) {
                return "";
            }
            TextBuffer buffer = new TextBuffer();
            buffer.SetText(text);
            buffer.UrlDecode();
            return buffer.GetText();
        }

        // Parses the Url for component values.
        private bool ParseUrl(string url) {
            bool useSsl = false;
            bool isIPv6 = false;
            string user = "";
            string pass = "";
            string host = "";
            int port = FtpPort;
            string directory = "";
            string file = "";
            string typeCode = "";
            int index = 0;
            int bracketIndex = 0;
            try {
                url = url.Trim();
                if (url.StartsWith("ftp://", StringComparison.Ordinal)) { // parse only FTP URIs
                    url = StringHelper.Substring(url, "ftp://".Length);
                    port = FtpPort;
                }
                else if (url.StartsWith("ftps://", StringComparison.Ordinal)) {
                    url = StringHelper.Substring(url, "ftps://".Length);
                    useSsl = true;
                    port = FtpsPort;
                }
                else {
                    return false;
                }
                // Credentials end at the first @, so an @ inside the user name or password must be
                // percent-encoded; more than one colon in the credentials rejects the whole URL.
                if (url.Contains("@")) {
                    index = url.IndexOf("@", StringComparison.Ordinal);
                    string credentials = StringHelper.Substring(url, 0, index);
                    url = StringHelper.Substring(url, index + 1).Trim();
                    string[] parts = StringHelper.Split(credentials, ":");
                    if (parts.Length != 2 && parts.Length != 1) {
                        return false;
                    }
                    user = parts[0];
                    pass = parts.Length > 1 ? parts[1] : "";
                }
                // The host part runs up to the first slash, or to the end when there is no path.
                index = url.IndexOf("/", StringComparison.Ordinal);
                if (index < 0) {
                    index = url.Length;
                }
                string hostPart = StringHelper.Substring(url, 0, index);
                url = StringHelper.Substring(url, index);
                // A colon is a port separator only when it comes after the last ], so colons
                // inside a bracketed IPv6 address are left alone; a non-numeric port throws and is
                // caught below as a parse failure.
                index = hostPart.LastIndexOf(":", StringComparison.Ordinal);
                bracketIndex = hostPart.LastIndexOf("]", StringComparison.Ordinal);
                if (index > 0 && index > bracketIndex) {
                    string portText = StringHelper.Substring(hostPart, index + 1);
                    hostPart = StringHelper.Substring(hostPart, 0, index);
                    port = int.Parse(portText);
                }
                hostPart = hostPart.Trim();
                // Brackets are stripped and mark the host as IPv6, which OpenDataChannel later
                // turns into EPSV and EPRT.
                if (hostPart.StartsWith("[", StringComparison.Ordinal) && hostPart.EndsWith("]", StringComparison.Ordinal)) {
                    host = StringHelper.Substring(hostPart, 1, hostPart.Length - 1);
                    isIPv6 = true;
                }
                else {
                    // Grab the hostname
                    host = hostPart;
                }
                // The suffix must read type=, with spaces allowed around type and =; anything
                // after a + is dropped, the code is lowercased, and only i changes the transfer
                // type.
                if (url.Contains(";")) {
                    index = url.LastIndexOf(";", StringComparison.Ordinal);
                    typeCode = StringHelper.Substring(url, index + 1).Trim();
                    url = StringHelper.Substring(url, 0, index).Trim();
                    if (typeCode.StartsWith("type", StringComparison.Ordinal)) {
                        typeCode = StringHelper.Substring(typeCode, 4).Trim();
                    }
                    else {
                        return false;
                    }
                    if (typeCode.StartsWith("=", StringComparison.Ordinal)) {
                        typeCode = StringHelper.Substring(typeCode, 1).Trim();
                    }
                    else {
                        return false;
                    }
                    index = typeCode.IndexOf("+", StringComparison.Ordinal);
                    if (index >= 0) {
                        typeCode = StringHelper.Substring(typeCode, 0, index);
                    }
                    typeCode = typeCode.ToLower(CultureInfo.InvariantCulture);
                }

                // A slash only at the start makes the directory the root; with no slash at all
                // both directory and file stay empty.
                index = url.LastIndexOf("/", StringComparison.Ordinal);
                if (index == 0) {
                    directory = "/";
                    file = StringHelper.Substring(url, 1);
                }
                else if (index > 0) {
                    directory = StringHelper.Substring(url, 0, index);
                    file = StringHelper.Substring(url, index + 1);
                }
            }
            catch (Exception) {
                return false;
            }

            // Settings are applied only after the whole URL parsed, so a failure part-way leaves
            // every setting as it was.
            SetUseIPv6(isIPv6);
            this.SetConnectionModeEnabled(useSsl);

            // Empty user or password values do not overwrite credentials set earlier.
            if (!StringHelper.IsEmpty(DecodeUrlPart(user))) { // don't allow empty
                this.SetUserName(DecodeUrlPart(user));
            }
            if (!StringHelper.IsEmpty(DecodeUrlPart(pass))) { // don't allow empty
                SetPassword(DecodeUrlPart(pass));
            }
            // base.SetRemoteHost is used so the decoded host does not pass through the overriding
            // SetRemoteHost and ParseUrl again.
            base.SetRemoteHost(DecodeUrlPart(host));
            this.SetRemotePort(port);
            // SetCurrentDirectory throws when an action is running and sends CWD at once when
            // already connected.
            this.SetCurrentDirectory(DecodeUrlPart(directory));
            this.SetRemoteFile(DecodeUrlPart(file));
            if (typeCode.Equals("i")) {
                SetTransferType(2);
            }
            return true;
        }

        /// <summary>
        /// Every host value is also tried as a URL; a plain host name fails ParseUrl and stays
        /// exactly as the base call set it.
        /// </summary>
        public override void SetRemoteHost(string host) {
            base.SetRemoteHost(host);
            ParseUrl(host);
        }

        // ------------------- U S E   C L E A R   C H A N N E L -----------------------
        // Allows clear text command channel once secure.
        public void SetFlagBit(bool value) {
            // Read at connect time: when true the connect action sends CCC and calls DetachSsl
            // after login, and enabling it also sets GracefullyShutDownSSL in the base
            // configuration.
            useClearCommandChannel = value;
            if (value) {
                base.ApplyConfig("GracefullyShutDownSSL=true");
            }
        }

        /// <summary>
        /// Returns the clear command channel flag set by SetFlagBit.
        /// </summary>
        public bool GetDelay() {
            return useClearCommandChannel;
        }

        // -------------------- U S E   C L E A R   D A T A   --------------------------
        public void SetUseClearDataChannel(bool value) {
            useClearDataChannel = value;
        }

        public bool AttachCurrentThread() {
            return useClearDataChannel;
        }

        // ------------------------------ A U T H   S S L -----------------------------
        public void SetUseClearCommandChannel(bool value) {
            // Sets the AUTH SSL choice in useAuthSsl, not the clear command channel flag.
            useAuthSsl = value;
        }

        /// <summary>
        /// Returns the AUTH SSL flag.
        /// </summary>
        public bool ThrowPendingErrors() {
            return useAuthSsl;
        }

        // ------------------------------ S H U T D O W N  S S L ----------------------
        public bool IsDisconnectWhenSslComplete() {
            return disconnectDiWhenSslComplete;
        }

        public void SetDisconnectWhenSslComplete(bool value) {
            disconnectDiWhenSslComplete = value;
        }

        // ------------------------------ R E U S E   S S L  D I ----------------------
        public bool IsReuseSslSessionInDi() {
            return reuseSslSessionInDi;
        }

        public void SetReuseSslSessionInDi(bool value) {
            reuseSslSessionInDi = value;
        }

        // ------------------------------ R E U S E   P I  S S L  I N  D I ------------
        public bool GetCharsetModeValue() {
            // Returns the flag set by SetReusePiSslSessionInDi.
            return reusePiSslSessionInDi;
        }

        public void SetReusePiSslSessionInDi(bool value) {
            reusePiSslSessionInDi = value;
        }

        // ============================= P U B L I C  M E T H O D S  ============================
        public override void Reset() {
            // Allowed only while disconnected; Initialize then restores every default and builds a
            // new data channel.
            StartAction(ActionReset);
        }

        public void GetSynchronizeEvents() {
            // Starts ActionAbort, which only has an effect while another action is running.
            StartAction(ActionAbort);
        }

        public void GetLocalPath() {
            // Appends the local file or data stream to remoteFile with APPE.
            StartAction(ActionAppend);
        }

        public void DeleteFile(string file) {
            // The path stays in remoteFile after the call, so later actions that use remoteFile
            // see it.
            this.SetRemoteFile(file);
            StartAction(ActionDelete);
        }

        public void GetAbsoluteTimeout() {
            // Downloads remoteFile into FileName, or into LocalStream when no file name is set.
            StartAction(ActionDownload);
        }

        public override void Interrupt() {
            // Routes through RaiseInterrupt, which starts ActionInterrupt.
            this.RaiseInterrupt();
        }

        public void GetActiveThread() {
            // Runs NLST, MLSD or MLST and fills dirEntries with one entry per returned line.
            StartAction(ActionListNames);
        }

        public void ListDirectory() {
            // Runs LIST, MLSD or MLST and parses each returned line into dirEntries.
            StartAction(ActionListDirectory);
        }

        public void IsLegacyPlatformSecurity() {
            // Sends QUIT and closes both connections; nothing is sent when already disconnected.
            StartAction(ActionLogoff);
        }

        public void Connect() {
            // Full connect sequence; other actions call it automatically when disconnected.
            StartAction(ActionConnect);
        }

        public void MakeDirectory(string directory) {
            // The directory name travels in remoteFile, replacing whatever file was set there.
            this.SetRemoteFile(directory);
            StartAction(ActionMakeDirectory);
        }

        public void RemoveDirectory(string directory) {
            this.SetRemoteFile(directory);
            StartAction(ActionRemoveDirectory);
        }

        public void GetLength(string newName) {
            // Renames remoteFile to newName with RNFR followed by RNTO.
            this.renameTarget = newName;
            StartAction(ActionRename);
        }

        public void UploadUnique() {
            // STOU is the only upload allowed without remoteFile; an empty name is sent as the
            // bare command.
            StartAction(ActionStoreUnique);
        }

        public void UploadFile() {
            // Stores the local file or data stream as remoteFile with STOR.
            StartAction(ActionUpload);
        }

        public void SetLocalStream2(ByteStream2 stream) {
            // The stream is passed to SetDataStream, which uploads read from, and FileName is
            // cleared so the stream rather than an earlier local file is used.
            SetDataStream(stream);
            if (stream != null) {
                FileName = "";
            }
        }

        public void SetLocalBytes(byte[] data) {
            // Wraps the byte array as an upload source through SetLocalStream2.
            this.SetLocalStream2(new ByteArrayDataSource(data));
        }

        public void SetUploadStream(ByteStream2 stream) {
            // Passes the stream to SetLocalStream; downloads write into LocalStream only when
            // FileName is empty, which is why FileName is cleared here.
            this.SetLocalStream(stream);
            if (stream != null) {
                FileName = "";
            }
        }

        protected internal override string ApplyConfigProperty(ConfigProperty property) {
            // Each named setting has the same shape: with no value the current setting is returned
            // as text, otherwise the value is stored and "" returned; names not handled here go to
            // the base class.
            if (property.IsNamed("BlockConnectOnPASV") || property.IsNamed("ConnectDIFirst")) {
                if (property.IsValueless()) {
                    return GetBlockConnectOnPasv().ToString();
                }
                this.SetBlockConnectOnPasv(property.GetBooleanValue());
            }
            else if (property.IsNamed("MultilineBanner")) {
                if (property.IsValueless()) {
                    return multilineBanner.ToString();
                }
                multilineBanner = property.GetBooleanValue();
            }
            else if (property.IsNamed("FTPProxyType")) {
                // Stored as given; Login reacts only to the value 1.
                if (property.IsValueless()) {
                    return proxyType.ToString();
                }
                proxyType = property.GetIntValue();
            }
            else if (property.IsNamed("FTPProxyUser")) {
                if (property.IsValueless()) {
                    return proxyUser;
                }
                proxyUser = property.GetRawValue();
            }
            else if (property.IsNamed("FTPProxyPassword")) {
                if (property.IsValueless()) {
                    return proxyPassword;
                }
                proxyPassword = property.GetRawValue();
            }
            else if (property.IsNamed("PortRange")) {
                if (property.IsValueless()) {
                    return dataChannel.GetLastError();
                }
                dataChannel.SetPortSpec(property.GetRawValue());
            }
            else if (property.IsNamed("PortRangeLastPort")) {
                if (property.IsValueless()) {
                    return dataChannel.IsLegacyPlatformSecurity().ToString();
                }
                dataChannel.SetBoundPort(property.GetIntValue());
            }
            else if (property.IsNamed("UseRemoteHostAddressForPassive")) {
                if (property.IsValueless()) {
                    return useRemoteHostAddressForPassive.ToString();
                }
                useRemoteHostAddressForPassive = property.GetBooleanValue();
            }
            else if (property.IsNamed("ActiveModePORTAddress")) {
                if (property.IsValueless()) {
                    return activeModePortAddress ?? "";
                }
                activeModePortAddress = property.GetRawValue();
            }
            else if (property.IsNamed("MaxDirEntries")) {
                if (property.IsValueless()) {
                    return maxDirEntries.ToString();
                }
                maxDirEntries = property.GetIntValue();
            }
            else if (property.IsNamed("UseClearChannel") || property.IsNamed("UseClearCommandChannel")) {
                // Both names control the same flag through SetFlagBit, so enabling either also
                // enables graceful TLS shutdown.
                if (property.IsValueless()) {
                    return this.GetDelay().ToString();
                }
                SetFlagBit(property.GetBooleanValue());
            }
            else if (property.IsNamed("UseClearDataChannel")) {
                if (property.IsValueless()) {
                    return AttachCurrentThread().ToString();
                }
                this.SetUseClearDataChannel(property.GetBooleanValue());
            }
            else if (property.IsNamed("IgnorableErrors")) {
                // Joined and split on commas; the list is cleared after every action, so it must
                // be set again before each action that should tolerate those codes.
                if (property.IsValueless()) {
                    return StringHelper.Join(ignorableErrors, ",");
                }
                ignorableErrors = StringHelper.Split(property.GetRawValue(), ",");
            }
            else if (property.IsNamed("IgnoreDISSLHandshakeErrors")) {
                if (property.IsValueless()) {
                    return false.ToString();
                }
            }
            else if (property.IsNamed("StopSSLBeforeDisconnecting")) {
                if (property.IsValueless()) {
                    return stopSslBeforeDisconnecting.ToString();
                }
                stopSslBeforeDisconnecting = property.GetBooleanValue();
            }
            else if (property.IsNamed("")) {
                if (property.IsValueless()) {
                    return ThrowPendingErrors().ToString();
                }
                this.SetUseClearCommandChannel(property.GetBooleanValue());
            }
            else if (property.IsNamed("DisconnectDIWhenSSLComplete")) {
                if (property.IsValueless()) {
                    return IsDisconnectWhenSslComplete().ToString();
                }
                SetDisconnectWhenSslComplete(property.GetBooleanValue());
            }
            else if (property.IsNamed("ReuseSSLSessionInDI")) {
                if (property.IsValueless()) {
                    return IsReuseSslSessionInDi().ToString();
                }
                SetReuseSslSessionInDi(property.GetBooleanValue());
            }
            else if (property.IsNamed("ReusePISSLSessionInDI")) {
                if (property.IsValueless()) {
                    return this.GetCharsetModeValue().ToString();
                }
                this.SetReusePiSslSessionInDi(property.GetBooleanValue());
            }
            else if (property.IsNamed("UseProtWhenImplicit")) {
                if (property.IsValueless()) {
                    return useProtWhenImplicit.ToString();
                }
                useProtWhenImplicit = property.GetBooleanValue();
            }
            else if (property.IsNamed("UseEPSV")) {
                if (property.IsValueless()) {
                    return useEpsv.ToString();
                }
                useEpsv = property.GetBooleanValue();
            }
            else if (property.IsNamed("UseEPRT")) {
                if (property.IsValueless()) {
                    return useEprt.ToString();
                }
                useEprt = property.GetBooleanValue();
            }
            else if (property.IsNamed("SingleLineCommandResponse")) {
                if (property.IsValueless()) {
                    return singleLineCommandResponse.ToString();
                }
                singleLineCommandResponse = property.GetBooleanValue();
            }
            else if (property.IsNamed("DirEntryFormat")) {
                if (property.IsValueless()) {
                    if (dirEntryFormat == null) {
                        return "";
                    }
                    return dirEntryFormat.GetSource();
                }
                // A new FileMetadata is built from the raw text on every set; ParseListLine
                // consults it only when the custom DirEntryPattern did not match.
                dirEntryFormat = new FileMetadata(property.GetRawValue());
            }
            else if (property.IsNamed("DirEntryPattern")) {
                if (property.IsValueless()) {
                    return this.GetDirEntryPattern();
                }
                // SetDirEntryPattern parses the text right away, so a malformed pattern throws at
                // configuration time.
                this.SetDirEntryPattern(property.GetRawValue());
            }
            else if (property.IsNamed("IgnoreEntries")) {
                if (property.IsValueless()) {
                    return StringHelper.Join(ignoreEntries, ",");
                }
                // Each prefix in the comma-separated list drops listing lines starting with it,
                // compared case-insensitively.
                ignoreEntries = StringHelper.Split(property.GetRawValue(), ",", true, false);
            }
            else if (property.IsNamed("CheckTotalEntry")) {
                if (property.IsValueless()) {
                    // Returned as the literal True or False, the same text bool.ToString produces
                    // for the other flags.
                    if (!checkTotalEntry) {
                        return "False";
                    }
                    return "True";
                }
                checkTotalEntry = property.GetBooleanValue();
            }
            else if (property.IsNamed("SynchronizeDIEvents")) {
                if (property.IsValueless()) {
                    return synchronizeDiEvents.ToString();
                }
                synchronizeDiEvents = property.GetBooleanValue();
            }
            else if (property.IsNamed("CalculatePercentDone")) {
                if (property.IsValueless()) {
                    return this.IsCalculatePercentDone().ToString();
                }
                this.SetCalculatePercentDone(property.GetBooleanValue());
            }
            else if (property.IsNamed("PreserveFileTime")) {
                if (property.IsValueless()) {
                    return IsPreserveFileTime().ToString();
                }
                this.SetPreserveFileTime(property.GetBooleanValue());
            }
            else if (property.IsNamed("FileTimeFormat")) {
                if (property.IsValueless()) {
                    return fileTimeFormat;
                }
                // An empty format makes FetchModifiedDate return the raw MDTM text instead of a
                // formatted local time.
                fileTimeFormat = property.GetRawValue();
            }
            else if (property.IsNamed("UseModeZ")) {
                if (property.IsValueless()) {
                    return IsModeZ().ToString();
                }
                // SetModeZ also sends MODE Z or MODE S right away when connected.
                this.SetModeZ(property.GetBooleanValue());
            }
            else if (property.IsNamed("ModeZCompressionLevel")) {
                if (property.IsValueless()) {
                    return GetCompressionLevel().ToString();
                }
                // SetCompressionLevel stores the level first and then sends it with OPTS when
                // connected.
                SetCompressionLevel(property.GetIntValue());
            }
            else if (property.IsNamed("DILinger")) {
                if (property.IsValueless()) {
                    return dataChannel.GetLinger().ToString();
                }
                dataChannel.SetLinger(property.GetBooleanValue());
            }
            else if (property.IsNamed("DILingerTime")) {
                if (property.IsValueless()) {
                    return dataChannel.GetLingerTime().ToString();
                }
                dataChannel.SetLingerTime(property.GetIntValue());
            }
            else if (property.IsNamed("DIMaxLineLength")) {
                if (property.IsValueless()) {
                    return dataChannel.GetMaxLineLength().ToString();
                }
                dataChannel.SetMaxLineLength(property.GetIntValue());
            }
            else if (property.IsNamed("RealTimeUpload")) {
                if (property.IsValueless()) {
                    return dataChannel.GetSharePort().ToString();
                }
                dataChannel.SetCleanSession(property.GetBooleanValue());
            }
            else if (property.IsNamed("RealTimeUploadAgeLimit")) {
                if (property.IsValueless()) {
                    return dataChannel.GetLocalPath().ToString();
                }
                dataChannel.SetWeight(property.GetIntValue());
            }
            else if (property.IsNamed("MaxTransferRate")) {
                if (property.IsValueless()) {
                    return dataChannel.GetMaxTransferRate().ToString();
                }
                // Read as a long, unlike the int-valued data channel settings around it.
                dataChannel.SetMaxTransferRate(property.GetLongValue());
            }
            else if (property.IsNamed("AppendToLocalFile")) {
                if (property.IsValueless()) {
                    if (!appendToLocalFile) {
                        return "False";
                    }
                    return "True";
                }
                appendToLocalFile = property.GetBooleanValue();
            }
            else if (property.IsNamed("UseMLSD")) {
                if (property.IsValueless()) {
                    if (!useMlsd) {
                        return "False";
                    }
                    return "True";
                }
                useMlsd = property.GetBooleanValue();
            }
            else if (property.IsNamed("UseMLST")) {
                if (property.IsValueless()) {
                    if (!useMlst) {
                        return "False";
                    }
                    return "True";
                }
                useMlst = property.GetBooleanValue();
            }
            else if (property.IsNamed("ActiveModeIP")) {
                if (property.IsValueless()) {
                    return activeModeIp ?? "";
                }
                // Replaces only the host in a generated PORT or EPRT argument;
                // ActiveModePORTAddress replaces the whole argument and takes precedence.
                activeModeIp = property.GetRawValue();
            }
            else if (property.IsNamed("DILocalPort")) {
                if (property.IsValueless()) {
                    return diLocalPort.ToString();
                }
                diLocalPort = property.GetIntValue();
            }
            else if (property.IsNamed("VirtualHostName")) {
                if (property.IsValueless()) {
                    return virtualHostName;
                }
                virtualHostName = property.GetRawValue();
            }
            else if (property.IsNamed("AutoSelectDataIP")) {
                if (property.IsValueless()) {
                    if (!autoSelectDataIp) {
                        return "False";
                    }
                    return "True";
                }
                autoSelectDataIp = property.GetBooleanValue();
            }
            else if (property.IsNamed("RawDirListData") && property.IsValueless()) {
                return StringHelper.ToHex(rawDirListData);
            }
            else if (property.IsNamed("ApplyFileMaskLocally")) {
                if (property.IsValueless()) {
                    if (!applyFileMaskLocally) {
                        return "False";
                    }
                    return "True";
                }
                // When on, listing commands are sent without an argument and names are filtered
                // locally against remoteFile.
                applyFileMaskLocally = property.GetBooleanValue();
            }
            else {
                return base.ApplyConfigProperty(property);
            }
            return "";
        }

        // A local file replaces a previously set data stream.
        public override void SetFileName(string fileName) {
            base.SetFileName(fileName);
            // An empty name leaves any data stream in place; a non-empty one makes the local file
            // the upload and download side.
            if (FileName.Length != 0) {
                DataStream = null;
            }
        }

        public bool IsCalculatePercentDone() {
            return calculatePercentDone;
        }

        public void SetCalculatePercentDone(bool value) {
            calculatePercentDone = value;
        }

        // ------------------------ P R E S E R V E   F I L E  T I M E ------------
        public bool IsPreserveFileTime() {
            return preserveFileTime;
        }

        public void SetPreserveFileTime(bool value) {
            preserveFileTime = value;
        }

        private bool GetBlockConnectOnPasv() {
            return blockConnectOnPasv;
        }

        private void SetBlockConnectOnPasv(bool value) {
            blockConnectOnPasv = value;
        }

        public override void SetTimeoutSeconds(int seconds) {
            // The data channel gets the same timeout under SyncLock; it is skipped while still
            // null.
            lock (SyncLock) {
                if (dataChannel != null) {
                    dataChannel.SetTimeoutSeconds(seconds);
                }
                base.SetTimeoutSeconds(seconds);
            }
        }

        /// <summary>
        /// Unlike SetTimeoutSeconds this has no null check, so the data channel must already exist.
        /// </summary>
        public override void SetTimeoutValue(int value) {
            lock (SyncLock) {
                base.SetTimeoutValue(value);
                dataChannel.SetTimeoutValue(value);
            }
        }

        public override void SetRetryValue(int value) {
            lock (SyncLock) {
                base.SetRetryValue(value);
                dataChannel.SetRetryValue(value);
            }
        }

        // Initializes property values.
        private void InitializeProperties() {
            // Resets every user-visible setting; dirEntries and the three built-in matchers are
            // replaced with new instances rather than cleared.
            userName = password = this.account = FileName = this.workingDirectory = this.remoteFile = "";
            calculatePercentDone = true;
            preserveFileTime = false;
            useClearCommandChannel = false;
            useClearDataChannel = false;
            stopSslBeforeDisconnecting = false;
            disconnectDiWhenSslComplete = false;
            reuseSslSessionInDi = true;
            reusePiSslSessionInDi = true;
            customCommand = "";
            startByte = "0";
            ignoreEntries = new string[0];
            ignorableErrors = new string[0];
            multilineBanner = false;
            proxyUser = "";
            proxyPassword = "";
            proxyType = 0;
            this.renameTarget = "";
            responseRead = false;
            appendToLocalFile = false;
            activeModePortAddress = "";
            maxDirEntries = -1;
            fileTimeFormat = "M/d/yyyy hh:mm:ss tt";
            activeModeIp = "";
            dirEntryFormat = null;
            dirEntryMatcher = null;
            this.dirEntryPattern = "";
            sizeIndex = -1;
            dateIndex = -1;
            nameIndex = -1;
            isDirIndex = -1;
            dirValue = "";
            unixListMatcher = new PatternMatcher(UnixListPattern, 5);
            dosListMatcher = new PatternMatcher(DosListPattern, 5);
            alternateListMatcher = new PatternMatcher(AlternateListPattern, 5);
            synchronizeDiEvents = true;
            dirEntries = new ObjectList();
            useModeZ = false;
            compressionLevel = 7;
            useMlsd = false;
            useMlst = false;
            checkTotalEntry = true;
            multilineResponse = "";
            this.virtualHostName = "";
            diLocalPort = 0;
            applyFileMaskLocally = false;
        }

        public void SetOverwriteEnabled(bool value) {
            // Checked only by downloads to a local file, and AppendToLocalFile bypasses it.
            overwrite = value;
        }

        public bool IsOverwriteEnabled() {
            return overwrite;
        }

        public string GetDirEntryPattern() {
            return this.dirEntryPattern;
        }

        // The pattern starts with "name,size,date,isDir[=value]|" followed by the
        // regular expression applied to each listing line.
        public void SetDirEntryPattern(string pattern) {
            // Null or empty removes the custom matcher but leaves the old group indexes, which
            // ParseListLine reads only while a matcher exists.
            if (pattern == null || pattern.Length == 0) {
                dirEntryMatcher = null;
            }
            else {
                // Example: 4,2,3,1=d|^(\S)\S*\s+(\d+)\s+(\S+)\s+(.*)$ sets nameIndex 4, sizeIndex
                // 2, dateIndex 3, isDirIndex 1 and dirValue d, so a line whose group 1 is d
                // becomes a directory.
                int separator = pattern.IndexOf("|", StringComparison.Ordinal);
                string[] indexes = StringHelper.Tokenize(StringHelper.Substring(pattern, 0, separator), ",", true);
                nameIndex = int.Parse(indexes[0]);
                sizeIndex = int.Parse(indexes[1]);
                dateIndex = int.Parse(indexes[2]);
                string[] dirSpec = StringHelper.Tokenize(indexes[3], "=", true);
                // The isDir field may carry =value; without it dirValue is empty, so only an empty
                // captured group marks a directory.
                isDirIndex = int.Parse(dirSpec[0]);
                dirValue = "";
                if (dirSpec.Length > 1) {
                    dirValue = dirSpec[1];
                }
                // The expression is everything after the first |, so it may itself contain further
                // | characters.
                dirEntryMatcher = new PatternMatcher(StringHelper.Substring(pattern, separator + 1), 5);
            }
            // The raw text is kept for GetDirEntryPattern even when empty text has disabled
            // matching.
            this.dirEntryPattern = pattern;
        }

        public bool ListPath(string path) {
            // Lists one path without disturbing remoteFile: the previous value is restored in
            // finally even if listing throws.
            string previous = this.GetRemoteFile();
            this.SetRemoteFile(path);
            try {
                return TryListEntries();
            }
            finally {
                this.SetRemoteFile(previous);
            }
        }

        public bool TryListEntries() {
            // Connecting happens outside the try, so a connect failure here propagates to the
            // caller.
            if (!IsConnected()) {
                this.Connect();
            }
            // The cap is lifted for the duration so a MaxDirEntries of 0 cannot hide existing
            // entries from the count, then restored in finally.
            int savedMaxDirEntries = maxDirEntries;
            maxDirEntries = -1;
            try {
                ((ExpectSession)this).GetSyncLock();
                // Runs the names-only listing; the result is true when at least one line produced
                // a stored entry.
                this.GetActiveThread();
                return dirEntries.GetCount() > 0;
            }
            catch (Exception) {
            }
            finally {
                // Errors are swallowed and the entries cleared, so the method only reports whether
                // something exists and leaves no listing behind.
                SetLastException(null);
                dirEntries.Clear();
                maxDirEntries = savedMaxDirEntries;
            }
            return false;
        }

        // Wrappers for SendFtpCommand.
        private void SendFtpCommand(string command) {
            // Waits for a final reply; 1xx replies are read past.
            this.SendFtpCommand(command, null, false, true);
        }

        private void SendFtpCommand(string command, string argument) {
            this.SendFtpCommand(command, argument, false, true);
        }

        /// <summary>
        /// acceptPreliminary lets a 1xx reply end the wait.
        /// </summary>
        private void SendFtpCommand(string command, string argument, bool acceptPreliminary) {
            this.SendFtpCommand(command, argument, acceptPreliminary, true);
        }

        // Sends commands to the FTP server.  Will throw an error if a problem is
        // encountered.
        private void SendFtpCommand(string command, string argument, bool acceptPreliminary, bool readResponse) {
            // The argument is added after one space only when non-empty, so an empty remoteFile
            // sends the bare command.
            string line = command;
            if (argument != null && argument.Length > 0) {
                line = line + " " + argument;
            }

            string logged = line;
            // Only the logged copy is masked, one asterisk per character, so PASS abc is logged as
            // PASS ***, while the real text is sent.
            if (command.Equals("PASS") && argument != null) {
                logged = command + " ";
                for (int i = 0; i < argument.Length; i++) {
                    logged += "*";
                }
            }
            OnReplyText(0, logged);
            // Cleared before sending so PerformAction can see, through responseRead, that a reply
            // to a command sent without reading is still pending.
            responseRead = false;
            SendLine2(line + "\r\n");
            if (readResponse) {
                this.ReadResponse(acceptPreliminary);
            }
        }

        protected internal override string DecodeText(byte[] data, int offset, int count) {
            // Received bytes are converted with ByteEncoding.
            return ByteEncoding.GetString(data, offset, count);
        }

        private void ReadResponse(bool acceptPreliminary) {
            // Throws on a 4xx or 5xx reply unless the code is listed in ignorableErrors.
            ReadResponse(acceptPreliminary, true);
        }

        // Waits for a response from the FTP server.  An error is thrown if an
        // invalid response is received.
        private void ReadResponse(bool acceptPreliminary, bool throwOnError) {
            // While a multi-line reply is open, code holds its three digits and a space; code[0]
            // == 0 means none is open.
            char[] code = new char[5];
            bool done = false;
            PgpException error = null;

            while (!done) {
                // Each pass reads one line; empty lines are skipped without changing state.
                WaitForResponse();
                OnReplyText(1, ResponseText);
                if (ResponseText.Length == 0) {
                    continue;
                }
                else if (code[0] == 0) {
                    // A first line such as 250-text opens a multi-line reply: its code plus a
                    // space becomes the terminator to wait for, and multilineResponse starts
                    // empty.
                    if (ResponseText.Length > 3 && ResponseText[3] == '-') {
                        code[0] = ResponseText[0];
                        code[1] = ResponseText[1];
                        code[2] = ResponseText[2];
                        code[3] = ' ';
                        code[4] = '\0';
                        multilineResponse = "";
                        continue;
                    }
                }
                else if (ResponseText.Length < 3 || code[0] != ResponseText[0] || code[1] != ResponseText[1] || code[2] != ResponseText[2]
                    || (ResponseText.Length > 3 && code[3] != ResponseText[3])) {
                    // Lines not starting with the saved code and a space are body lines. Example:
                    // 250-start, then " type=file; a.txt", then 250 end leaves " type=file; a.txt"
                    // plus CRLF here, and 250 end goes on to the switch.
                    multilineResponse = multilineResponse + ResponseText + "\r\n";
                    continue;
                }
                else {
                    // The closing line ends the multi-line state and is then judged like a
                    // single-line reply.
                    code[0] = '\0';
                }
                switch (ResponseText[0]) {
                    case '1':
                        // A 1xx reply calls dataChannel.GetSynchronizeEvents; unless preliminary
                        // replies are accepted the loop keeps reading for the final one.
                        dataChannel.GetSynchronizeEvents();
                        if (acceptPreliminary) {
                            done = true;
                        }
                        break;
                    case '2':
                    case '3':
                        done = true;
                        break;
                    case '4':
                    case '5':
                        // On failure the data channel is waited for while still connecting, then
                        // disconnected and set to mode 0 so no transfer is left waiting after a
                        // refused command.
                        while (dataChannel.IsConnecting()) {
                            ((ExpectSession)dataChannel).GetSyncLock();
                        }
                        dataChannel.SetConnected(false, false);
                        if (!dataChannel.IsConnected()) {
                            dataChannel.ApplyMode(0);
                        }
                        // Codes in ignorableErrors end the wait without an exception; the reply
                        // text stays in ResponseText for the caller.
                        string replyCode = StringHelper.Substring(ResponseText, 0, 3);
                        object[] ignored = ignorableErrors;
                        if (StringHelper.Contains(ignored, replyCode)) {
                            throwOnError = false;
                        }
                        if (throwOnError) {
                            // The exception is built here and thrown only after the loop, once
                            // responseRead has been set.
                            error = new PgpException(141, "FTP protocol error: " + ResponseText);
                        }
                        done = true;
                        break;
                    default:
                        // A first character other than 1 to 5, such as a text line outside a
                        // multi-line reply, also fails the command when throwOnError is set.
                        if (throwOnError) {
                            error = new PgpException(141, "Unexpected server response: " + ResponseText);
                        }
                        done = true;
                        break;
                }
            }
            // The reply counts as consumed even when an error is about to be thrown.
            responseRead = true;
            if (throwOnError && error != null) {
                throw error;
            }
        }

        // Sets the user name.
        public void SetUserName(string value) {
            // Null becomes ""; an empty name makes Login skip USER entirely.
            userName = value != null ? value : "";
        }

        public string GetUserName() {
            return userName;
        }

        // Sets the password for the user name.
        public void SetPassword(string value) {
            // A non-empty password is sent even when the server did not ask for it with 331.
            password = value != null ? value : "";
        }

        public string GetPassword() {
            return password;
        }

        // Sets the account for the user name.
        public void SetAccount(string value) {
            // A non-empty account is sent with ACCT after login.
            this.account = value != null ? value : "";
        }

        public string GetAccount() {
            return this.account;
        }

        // ------------------- D I R E C T O R Y -----------------------------------
        // Sets the working directory to the specified directory.
        public void SetCurrentDirectory(string directory) {
            // Refused while an action runs; otherwise the directory is stored and changed at once
            // when connected, or applied by the next connect.
            if (this.currentAction != 0) {
                throw new PgpException(143, "Busy performing current action.");
            }
            if (directory == null) {
                directory = "";
            }
            this.workingDirectory = directory;
            if (IsConnected()) {
                StartAction(ActionChangeDirectory);
            }
        }

        // Returns the current working directory.
        public string GetWorkingDirectory() {
            if (IsConnected()) {
                // The cached value is cleared first, so if PWD throws it stays empty.
                this.workingDirectory = "";
                this.SendFtpCommand("PWD");
                // Takes the text between the first two double quotes of the reply: 257 "/pub" is
                // current yields /pub; with no quotes both indexes reach the end and the result is
                // empty.
                int start = 0;
                while (start < ResponseText.Length) {
                    if (ResponseText[start++] == '"') {
                        break;
                    }
                }
                int end = start;
                while (end < ResponseText.Length) {
                    if (ResponseText[end] == '"') {
                        break;
                    }
                    end++;
                }
                this.workingDirectory = StringHelper.Substring(ResponseText, start, end);
            }
            // While disconnected this is whatever was last set or read.
            return this.workingDirectory;
        }

        public void SetRemoteFile(string file) {
            // Null is stored as "" so callers can test Length without a null check.
            this.remoteFile = file != null ? file : "";
        }

        public string GetRemoteFile() {
            return this.remoteFile;
        }

        private string FormatModifiedDate(string value) {
            // Expects YYYYMMDDhhmmss with an optional .fraction; the fraction digits are read as a
            // whole number of milliseconds, and 0 is used when they do not parse.
            int milliseconds = 0;
            int dot = value.IndexOf('.');
            if (dot > 0) {
                string fraction = StringHelper.Substring(value, dot + 1);
                try {
                    milliseconds = (int)StringHelper.ParseLong(fraction);
                }
                catch (Exception) { }
                value = StringHelper.Substring(value, 0, dot);
            }
            // The fixed offsets 0, 4, 6, 8, 10 and 12 need at least 14 digits before any dot;
            // shorter text throws, and a fraction above 999 is rejected by the DateTime
            // constructor.
            DateTime time = new DateTime(int.Parse(value.Substring(0, 4)), int.Parse(value.Substring(4, 2)), int.Parse(value.Substring(6, 2)),
                int.Parse(value.Substring(8, 2)), int.Parse(value.Substring(10, 2)), int.Parse(value.Substring(12)), milliseconds);
            // The DateTime has unspecified kind, which ToLocalTime treats as UTC, so the server
            // time is shown in local time using fileTimeFormat.
            return SyndicationDate.FormatDate(time.ToLocalTime(), fileTimeFormat);
        }

        public string GetModifiedDate() {
            // Returns "" instead of throwing when the command fails or the value cannot be parsed.
            try {
                return this.FetchModifiedDate();
            }
            catch (Exception) {
                return "";
            }
        }

        public string FetchModifiedDate() {
            // After the action ResponseText holds the MDTM reply; skipping four characters removes
            // the code and its space.
            StartAction(ActionModifiedTime);
            string value = StringHelper.Substring(ResponseText, 4);
            // With no format the raw timestamp text is returned.
            if (fileTimeFormat != null && fileTimeFormat.Length > 0) {
                return FormatModifiedDate(value);
            }
            return value;
        }

        public long GetFileSize() {
            // Returns 0 on any failure, which callers cannot tell apart from an empty file.
            try {
                return this.FetchFileSize();
            }
            catch (Exception) {
                return 0;
            }
        }

        public long FetchFileSize() {
            StartAction(ActionSize);
            // Everything after the code and space is parsed as a long; a non-numeric reply throws
            // FormatException.
            return long.Parse(StringHelper.Substring(ResponseText, 4));
        }

        // ------------------------ P A S S I V E   M O D E ---------------------------
        public void SetBinaryMode(bool value) {
            // Sets passiveMode, which OpenDataChannel uses to choose between passive and active
            // data connections.
            passiveMode = value;
        }

        public bool IsBinaryMode() {
            return passiveMode;
        }

        // Changes the transfer type to ASCII or Binary.
        public void SetTransferType(int type) {
            // Only 1 and 2 send TYPE, and only while connected; the value is stored after the
            // command, so a failing command keeps the old type, and while disconnected the next
            // connect sends it.
            if (IsConnected()) {
                if (type == 1) {
                    StartAction(ActionAsciiType);
                }
                else if (type == 2) {
                    StartAction(ActionBinaryType);
                }
            }
            transferType = type;
        }

        public int GetTransferType() {
            return transferType;
        }

        // Changes the transfer mode to compressed or stream.
        public void SetModeZ(bool value) {
            // The command runs first and the flag changes only if it did not throw, the same order
            // as SetTransferType.
            if (IsConnected()) {
                StartAction(value ? ActionModeZ : ActionModeStream);
            }
            useModeZ = value;
        }

        public bool IsModeZ() {
            return useModeZ;
        }

        public void SetCompressionLevel(int level) {
            // Stored before the action because ActionCompressionLevel reads compressionLevel to
            // build its command.
            compressionLevel = level;
            if (IsConnected()) {
                StartAction(ActionCompressionLevel);
            }
        }

        public int GetCompressionLevel() {
            return compressionLevel;
        }

        // -------------- S T A R T    B Y T E ------------
        // Specifies where to resume transfers.
        public string GetStartByte() {
            return startByte;
        }

        public void SetStartByte(string value) {
            // Null or empty becomes "0", which PerformAction treats as no resume; other text is
            // not validated until the next action parses it.
            startByte = value == null || value.Length == 0 ? "0" : value;
        }

        // Names the data channel record file after the session record file and the data port.
        private void SetDataRecordFile(int port, string address, bool extended) {
            // Nothing happens unless the session has a record file configured.
            if (GetRecordFile().Length > 0) {
                // Active mode passes the PORT or EPRT argument so the port is read from it;
                // passive mode passes the port directly and no address.
                if (!StringHelper.IsEmpty(address)) {
                    if (extended) {
                        string[] parts = StringHelper.Split(address, "|", true, true);
                        if (parts.Length < 4) {
                            return;
                        }
                        try {
                            port = int.Parse(parts[3]);
                        }
                        catch (FormatException) {
                            return;
                        }
                    }
                    else {
                        string[] parts = StringHelper.Tokenize(address, ",", true);
                        if (parts.Length < 6) {
                            return;
                        }
                        try {
                            // PORT form h1,h2,h3,h4,p1,p2: the port is p1*256+p2, so
                            // 10,0,0,2,19,137 gives 19*256+137 = 5001.
                            for (int i = 0; i < 2; i++) {
                                port *= 256;
                                port += int.Parse(parts[4 + i]);
                            }
                        }
                        catch (FormatException) {
                            return;
                        }
                    }
                }
                // Port and current Unix milliseconds go before the extension: session.log with
                // port 5001 becomes session_5001_<millis>.log; a name without a dot after its
                // first character gets them appended.
                int dot = GetRecordFile().LastIndexOf(".", StringComparison.Ordinal);
                if (dot > 0) {
                    dataChannel.SetRecordFile(StringHelper.Substring(GetRecordFile(), 0, dot) + "_" + port + "_" + SystemUtils.GetUnixTimeMillis() + StringHelper.Substring(GetRecordFile(), dot));
                }
                else {
                    dataChannel.SetRecordFile(GetRecordFile() + "_" + port + "_" + SystemUtils.GetUnixTimeMillis());
                }
            }
        }

        // Opens the data connection, passive or active.
        private void OpenDataChannel() {
            // Any previous data connection is closed and waited on in 20 ms steps before the
            // session is reset, so the settings below never apply to a connection still in use.
            dataChannel.SetProxyPrincipal("");
            dataChannel.SetConnected(false, false);
            while (!dataChannel.IsDisconnected()) {
                ((ExpectSession)this).GetSyncLock();
                dataChannel.WaitForTimeout(20);
            }
            dataChannel.ResetSession();
            // The data channel stays plain when the command channel mode is 3 or clear data was
            // requested; otherwise it takes mode 2 and a copy of the command channel's TLS
            // settings, including SSL options read from the base configuration as name=value
            // pairs.
            if (this.GetConnectionMode() == 3 || useClearDataChannel) {
                dataChannel.SetConnectionMode(3);
            }
            else {
                dataChannel.SetConnectionMode(2);
                dataChannel.SetSslProviderName(this.GetSslProviderName());
                dataChannel.SetSslCipherStrength(GetSslCipherStrength());
                dataChannel.SetSslEnabledProtocols(this.GetSslEnabledProtocols());
                dataChannel.SetTrustedCertificate(this.GetRemoteCertificate());
                dataChannel.SetAcceptAnyServerCert(GetAcceptAnyServerCert());
                dataChannel.SetServerCertificate(GetServerCertificate());
                dataChannel.CopyCertChainSettings(this);
                // Set SSL options.
                dataChannel.ApplyConfig("SSLSecurityFlags=" + base.ApplyConfig("SSLSecurityFlags"));
                dataChannel.ApplyConfig("SSLAlgorithmList=" + base.ApplyConfig("SSLAlgorithmList"));
                dataChannel.ParseLong(((SecureTcpClient)this).GetDelay());
                dataChannel.ParseIntLenient(((SecureTcpClient)this).GetAbsoluteTimeout());
                dataChannel.SetAlpnExtension(this.GetAlpnExtension());
                dataChannel.SetAllowWeakDhKeys(GetAllowWeakDhKeys());
                dataChannel.SetDhKeySize(GetDhKeySize());
                ((SecureTcpClient)dataChannel).SetCleanSession(((SecureTcpClient)this).GetLocalPath());
            }
            dataChannel.SetSslClientMode(true);
            dataChannel.SetRequirePss(((SecureTcpClient)this).Address());
            bool extendedPassive = useEpsv;
            bool extendedPort = useEprt;
            // IPv6 forces EPSV and EPRT because the PASV and PORT forms handled here carry only
            // four-part addresses.
            if (GetUseIPv6()) {
                extendedPassive = extendedPort = true;
                dataChannel.SetUseIPv6(true);
            }
            // A configured local host binds the data channel to the same interface.
            if (!StringHelper.IsEmpty(localHost)) {
                dataChannel.SetLocalHost(this.GetLocalHost());
            }
            // Compression, local port and timeout are set before connecting so they apply to this
            // data connection.
            dataChannel.ConfigureDecoder(useModeZ, compressionLevel);
            dataChannel.SetLocalPort(diLocalPort);
            dataChannel.SetTimeoutSeconds(GetTimeoutSeconds());
            try {
                if (passiveMode) {
                    if (extendedPassive) {
                        SendFtpCommand("EPSV");
                    }
                    else {
                        SendFtpCommand("PASV");
                    }
                    // Any 22x reply is accepted, covering 227, 228 and 229; other replies are
                    // logged and no data connection is opened.
                    if (ResponseText[0] == '2' && ResponseText[1] == '2') {
                        // Proxy settings are cloned from the command channel; if cloning fails the
                        // data channel keeps its current settings.
                        if (firewall == null) {
                            dataChannel.SetProxySettings(null);
                        }
                        else {
                            try {
                                dataChannel.SetProxySettings((FirewallSettings)firewall.Clone());
                            }
                            catch (Exception) { }
                        }
                        // start is one past the opening parenthesis, or 0 when there is none; end
                        // is the closing parenthesis or -1.
                        int start = ResponseText.IndexOf("(", StringComparison.Ordinal) + 1;
                        int end = ResponseText.IndexOf(")", start, StringComparison.Ordinal);
                        // PASV replies may lack parentheses, so parsing then starts after the code
                        // at index 4 and the range is trimmed to the first and last digit: 227
                        // Entering Passive Mode 10,0,0,5,19,137. yields 10,0,0,5,19,137.
                        if (!extendedPassive) {
                            if (start == 0) {
                                start = 4;
                            }
                            if (end == -1) {
                                end = ResponseText.Length;
                            }
                            while (start < ResponseText.Length) {
                                if (char.IsDigit(ResponseText[start])) {
                                    break;
                                }
                                start++;
                            }
                            while (end > start) {
                                if (char.IsDigit(ResponseText[end - 1])) {
                                    break;
                                }
                                end--;
                            }
                        }
                        string reply = StringHelper.Substring(ResponseText, start, end);
                        int port = 0;
                        string host = "";
                        if (extendedPassive) { // EPSV.

                            // Get the port number from the EPSV response.
                            string[] parts = StringHelper.Split(reply, "|", true, true);
                            // Splitting the EPSV body |||5001| on | puts the port in parts[3]; a
                            // non-empty parts[1] means the reply names a host in parts[2],
                            // otherwise the command channel host is used.
                            if (parts.Length < 4) {
                                string message = "FTP protocol error: invalid server response to EPSV command.";
                                throw new PgpException(141, message);
                            }
                            if (parts[1].Length > 0) {
                                host = parts[2];
                            }
                            else {
                                host = GetRemoteHost();
                            }
                            try {
                                port = int.Parse(parts[3]);
                            }
                            catch (FormatException ex) {
                                string message = "FTP protocol error: cannot parse port (" + PgpException.GetMessage(ex) + ").";
                                throw new PgpException(141, message);
                            }
                        }
                        else { // PASV.
                            string[] parts = StringHelper.Tokenize(reply, ",", true);
                            if (parts.Length < 6) {
                                string message = "FTP protocol error: invalid server response to PASV command.";
                                throw new PgpException(141, message);
                            }
                            // Forming PASV port
                            try {
                                // The port is p1*256+p2 from the last two fields: 19,137 gives
                                // 4864+137 = 5001.
                                for (int i = 0; i < 2; i++) {
                                    port *= 256;
                                    port += int.Parse(parts[4 + i]);
                                }
                            }
                            catch (FormatException ex) {
                                string message = "FTP protocol error: cannot parse port (" + PgpException.GetMessage(ex) + ").";
                                throw new PgpException(141, message);
                            }
                            // Forming PASV host
                            if (autoSelectDataIp) {
                                host = SelectPassiveHost(GetRemoteHost(), StringHelper.JoinRange(".", parts, 0, 4));
                            }
                            else if (useRemoteHostAddressForPassive) {
                                host = GetRemoteHost();
                            }
                            else {
                                host = StringHelper.JoinRange(".", parts, 0, 4);
                            }
                        }

                        // When the data channel uses TLS, reusePiSslSessionInDi is on, and the
                        // passive host equals the command channel IP while the configured host is
                        // a name, that name is handed to the data channel through
                        // SetProxyPrincipal.
                        if (dataChannel.IsConnectionModeSet() && this.GetCharsetModeValue() && host.Equals(GetRemoteHostIp()) && !GetRemoteHost().Equals(GetRemoteHostIp())) {
                            dataChannel.SetProxyPrincipal(GetRemoteHost());
                        }
                        dataChannel.SetRemoteHost(host);
                        dataChannel.SetRemotePort(port);
                        // In passive mode the record file is named after the server's data port.
                        SetDataRecordFile(port, null, false);

                        // If connecting from the configured local host fails, the connection is
                        // retried once with the local host cleared; a second failure propagates.
                        try {
                            dataChannel.Start();
                        }
                        catch (PgpException ex) {
                            WriteTokenCode(ex.GetErrorCode(), "Could not open a connection bound to a specific interface, trying INADDR_ANY.");
                            dataChannel.SetLocalHost("");
                            dataChannel.Start();
                        }

                        // Wait for the connection to complete before continuing.
                        if (blockConnectOnPasv) {
                            // Without BlockConnectOnPASV the method returns, and the transfer
                            // command is sent, without waiting for this connection to finish.
                            while (!dataChannel.IsConnected()) {
                                ((ExpectSession)this).GetSyncLock();
                            }
                        }
                    }
                    else {
                        WriteTokenCode(141, "Unexpected server reply.");
                    }
                }
                else {
                    // Active mode: the data channel listens and the server is told where to
                    // connect.
                    dataChannel.SetListening(true);
                    string address = activeModePortAddress;
                    // ActiveModePORTAddress, when set, is sent as is and bypasses the address
                    // built from activeModeIp or the listener's local host.
                    if (address == null || address.Length == 0) {
                        int localPort = dataChannel.GetLocalPort();
                        string localHost = StringHelper.IsEmpty(activeModeIp) ? dataChannel.GetLocalHost() : activeModeIp;
                        if (extendedPort) {
                            int family = 1;
                            if (GetUseIPv6()) {
                                family = 2;
                                // An IPv6 scope suffix is removed from the host, so fe80::1%3
                                // becomes fe80::1; the EPRT family field is 1 for IPv4 and 2 for
                                // IPv6.
                                int scope = localHost.IndexOf("%", StringComparison.Ordinal);
                                if (scope > -1) {
                                    localHost = StringHelper.Substring(localHost, 0, scope);
                                }
                            }
                            address = "|" + family + "|" + localHost + "|" + localPort + "|";
                        }
                        else {
                            string[] octets = StringHelper.Tokenize(localHost, ".", true);
                            address = StringHelper.Join(",", octets) + "," + (localPort / 256) + "," + (localPort % 256);
                        }
                    }
                    // The record file is named from the argument about to be sent, reading the
                    // port back out of it.
                    SetDataRecordFile(0, address, extendedPort);
                    if (extendedPort) {
                        SendFtpCommand("EPRT", address);
                    }
                    else {
                        SendFtpCommand("PORT", address);
                    }
                }
            }
            catch (Exception ex) {
                // Any failure sets the data channel back to mode 0 and is rethrown wrapped in
                // PgpException.
                dataChannel.ApplyMode(0);
                throw new PgpException(ex);
            }
        }

        internal override void WaitForTimeout(int milliseconds) {
            try {
                // Every wait on the action thread drains queued events afterwards, which is how
                // work scheduled by ForwardLimit, OnDataBlock, ForwardCount and AddDirEntry from
                // another thread gets run.
                base.WaitForTimeout(milliseconds);
            }
            finally {
                // Queued events are executed only on ActiveThread, and only when something is
                // queued.
                if (DictionaryHelper.CurrentThread() == ActiveThread && !deferredEvents.IsIdle()) {
                    deferredEvents.Execute();
                }
            }
        }

        private void WaitForSynchronizedEvents() {
            // wait until the deferred event has been fired before continuing.
            lock (SyncLock) {
                // Blocks the calling thread in 20 ms waits until the action thread has executed
                // the queued events.
                DictionaryHelper.Commit(SyncLock);
                while (!deferredEvents.IsIdle()) {
                    DictionaryHelper.Wait(SyncLock, 20);
                }
                DictionaryHelper.Commit(SyncLock);
            }
        }

        // When using PASV and the server responds with a private IP address,
        // return the remote host address for connectivity purposes.
        private string SelectPassiveHost(string remoteHost, string passiveHost) {
            // Identical text is returned without checking the address ranges.
            if (remoteHost.Equals(passiveHost)) {
                return remoteHost;
            }
            string[] octets = StringHelper.Tokenize(passiveHost, ".", true);
            int first = StringHelper.ParseInt32(octets[0]);
            int second = StringHelper.ParseInt32(octets[1]);
            if (first == 10 || (first == 172 && second > 15 && second < 32)
                || (first == 192 && second == 168)) {
                return remoteHost;
            }
            return passiveHost;
        }

        internal override void ApplyTimeout() {
            activtorleLixionMode = 3;
        }

        // Send the requisite handshake to negotiate a secure FTP connection.
        private void NegotiattorleLixion() {
            // Greeting, security handshake and any HOST command are handled in an order that
            // depends on the resolved mode.
            EndReceive();
            bool greetingRead = false;
            bool hostSent = false;

            int connectionMode = this.GetConnectionMode();
            // Mode 0 resolves to 2, AUTH after a plain greeting, on port 21, and to 1, TLS from
            // the first byte, on any other port such as 990.
            if (connectionMode == 0) {
                connectionMode = GetRemotePort() == FtpPort ? 2 : 1;
            }
            switch (connectionMode) {
                case 2:
                    // In mode 2 the greeting is read in clear text before AUTH, and
                    // StartSslDefault then upgrades the connection.
                    this.ReadResponse(false);
                    greetingRead = true;
                    SendFtpCommand("AUTH", useAuthSsl ? "SSL" : "TLS");
                    StartSslDefault();
                    // With AUTH TLS the HOST command, login and PBSZ 0 / PROT P all run here over
                    // the new TLS channel, and Login sets loggedOn so the connect action does not
                    // log in again.
                    if (!useAuthSsl) {
                        if (!StringHelper.IsEmpty(this.virtualHostName)) {
                            SendFtpCommand("HOST", this.virtualHostName);
                            hostSent = true;
                        }
                        Login();
                        if (!useClearDataChannel) {
                            this.SendFtpCommand("PBSZ 0");
                            this.SendFtpCommand("PROT P");
                        }
                    }
                    break;
                case 1:
                    // In mode 1 TLS starts before anything is read, so the greeting read below
                    // arrives encrypted.
                    StartSslDefault();
                    break;
                case 3:
                    break;
            }
            // Modes 1 and 3 read the greeting here.
            if (!greetingRead) {
                this.ReadResponse(false);
            }
            // HOST is sent once: before login in mode 2 with AUTH TLS, otherwise here.
            if (!hostSent && !StringHelper.IsEmpty(this.virtualHostName)) {
                SendFtpCommand("HOST", this.virtualHostName);
            }
        }

        // Manage login scenarios (simple login, proxy login and using an account
        // after PASS).  If login is not successful, an error is thrown.
        private void Login() {
            // USER is sent without reading so the loop below can skip empty lines and, with
            // MultilineBanner, text lines that carry no code.
            if (userName.Length > 0) {
                this.SendFtpCommand("USER", userName, false, false);
                do {
                    WaitForResponse();
                    this.SetSendEnabled(false);
                    OnReplyText(1, ResponseText);
                } while (ResponseText.Length == 0 || (multilineBanner && !char.IsDigit(ResponseText[0])));
                // A 220- reply means the server answered USER with a new greeting; USER is then
                // sent again with FTPProxyUser, or with the part of the user name before @, so
                // name@host becomes name.
                if (ResponseText.StartsWith("220-", StringComparison.Ordinal)) {
                    // Ready for new user.
                    string user = proxyUser;
                    if (user.Length == 0) { // parse out user name
                        int at = userName.IndexOf("@", StringComparison.Ordinal);
                        if (at > -1) {
                            user = StringHelper.Substring(userName, 0, at);
                        }
                        else {
                            user = userName;
                        }
                    }
                    this.SendFtpCommand("USER", user, false, true);
                }
                else if (ResponseText[3] == '-') {
                    // Multiline banner, wait for the real answer.
                    this.ReadResponse(false);
                }
                else {
                    // The single-line reply was already read above and is only marked consumed;
                    // its code is not checked here.
                    responseRead = true;
                }
            }
            // Need password.
            if (password.Length > 0 || ResponseText.StartsWith("331", StringComparison.Ordinal)) {
                // PASS follows when a password is set or the server asked with 331; with an empty
                // password the bare command is sent.
                SendFtpCommand("PASS", password);
            }

            // Proxy login.
            if (proxyType == 1 && proxyUser.Length > 0) {
                // Proxy type 1 logs in to the proxy with its own USER and PASS after the target
                // login.
                this.SendFtpCommand("USER", proxyUser, false, true);
                if (proxyPassword.Length > 0) {
                    SendFtpCommand("PASS", proxyPassword);
                }
            }

            // Need account.
            if (this.account.Length > 0) {
                SendFtpCommand("ACCT", this.account);
            }

            // Set even when no USER was sent, which makes the connect action skip its own Login
            // call.
            this.loggedOn = true; // mark us logged on.
        }

        public override void ConnectInternal(bool connect) {
            if (connect) {
                // Negotiation runs only when not yet connected; calling this on a live session
                // does nothing.
                if (!IsConnected()) {
                    OnReplyText(2, "Connecting to FTP server at " + GetRemoteHost() + ":" + GetRemotePort() + ".");
                    SetTcpKeepAlive(true);
                    this.NegotiattorleLixion();
                }
            }
            else {
                // The command connection is closed first, then the data channel.
                base.ConnectInternal(connect); // disconnect remote host
                dataChannel.SetConnected(false, false); // disconnect data channel
            }
        }

        // Sends a custom command to the server.
        public void SetCustomCommand(string command) {
            // The text is sent as typed, with no argument split; an empty command sends nothing
            // and just reads the next reply.
            customCommand = command != null ? command : "";
            StartAction(ActionCustomCommand);
        }

        internal override void RaiseInterrupt() {
            // Goes through StartAction so the interrupt reaches PerformAction's busy branch when
            // an action is running.
            StartAction(ActionInterrupt);
        }

        // Returns TRUE when nothing is being processed and ready to accept request.
        public bool IsIdle() {
            return this.currentAction == 0;
        }

        public int GetActionState() {
            return this.currentAction;
        }

        public void StartAction(int action) {
            // Entry point for every action; PerformAction returns only after the action and its
            // cleanup have finished, then throws any collected error.
            PerformAction(action);
        }

        private void SendChangeDirectory() {
            // The literal ".." maps to CDUP; the cached listing is cleared because it belongs to
            // the previous directory.
            if (this.workingDirectory.Equals("..")) {
                this.SendFtpCommand("CDUP");
            }
            else {
                SendFtpCommand("CWD", this.workingDirectory);
            }
            dirEntries.Clear();
        }

        // Private management of communication actions.
        private void PerformAction(int action) {
            ByteStream2 uploadStream;
            ByteStream2 downloadStream;
            FilePath localFile;
            bool closeStreams;
            long startOffset;
            PgpException error;
            lock (SyncLock) {
                // While busy, only abort and interrupt get through, and they act on the running
                // action instead of starting a new one.
                if (this.currentAction != 0) {
                    if (action != ActionAbort && action != ActionInterrupt) {
                        throw new PgpException(143, "Busy performing current action.");
                    }
                    bool waitForCompletion = action == ActionAbort;
                    bool abortSent = false;
                    if (action == ActionAbort) {
                        try {
                            // This byte sequence is sent as urgent data, then ABOR is sent without
                            // reading; its reply is read once the running action has ended.
                            byte[] interruptSequence = new byte[] { 0xff, 0xf4, 0xff, 0xf2 };
                            SetOutOfBandInline(true);
                            this.SendUrgentData(interruptSequence);
                            this.SendFtpCommand("ABOR", null, false, false);
                            abortSent = true;
                        }
                        catch (PgpException ex) {
                            WriteTokenCode(141, "Failed to send ABOR command: " + PgpException.GetMessage(ex));
                            // If ABOR cannot be sent, the abort becomes an interrupt.
                            action = ActionInterrupt;
                        }
                    }
                    if (action == ActionInterrupt) {
                        // An interrupt stops the base session and disconnects the data channel
                        // without waiting for the running action.
                        base.RaiseInterrupt();
                        dataChannel.SetConnected(false, false);
                    }
                    if (waitForCompletion) {
                        DictionaryHelper.Commit(SyncLock);
                        // The limit is TimeoutSeconds times TimeoutInMilliseconds, or 10000 ms
                        // when the timeout is 0; exceeding it throws error code 201.
                        SyndicationDate deadline = new SyndicationDate().AddMilliseconds(TimeoutSeconds > 0 ? TimeoutSeconds * TimeoutInMilliseconds : 10000);
                        while (this.currentAction != 0) {
                            if (deadline.CompareTo2(SyndicationDate.CreateNow()) < 0) {
                                throw new PgpException(201, "Timeout.");
                            }
                            DictionaryHelper.Wait(SyncLock, 20);
                        }
                    }
                    // The ABOR reply is read only after the running action has gone idle.
                    if (abortSent) {
                        this.ReadResponse(false);
                    }
                    return;
                }
                // With nothing running, abort and interrupt do nothing.
                if (action == ActionInterrupt || action == ActionAbort) {
                    return;
                }
                if (action == ActionReset) {
                    // Reset is refused while connected; disconnected, Initialize rebuilds the data
                    // channel and all defaults.
                    if (IsConnected()) {
                        throw new PgpException(143, "Busy performing current action.");
                    }
                    Initialize();
                    return;
                }
                ResetSession();
            }

            // Autoconnect to FTP server.
            if (!IsConnected() && action != ActionConnect && action != ActionLogoff) {
                StartAction(ActionConnect);
            }
            this.currentAction = action;
            uploadStream = null;
            downloadStream = null;
            localFile = null;
            // A non-empty FileName becomes the local file; downloads then ignore LocalStream,
            // while uploads still prefer DataStream when it is set.
            if (FileName.Length > 0) {
                localFile = new FilePath(FileName);
            }
            // Caller streams are closed only if closeStreamAfterTransfer says so; streams opened
            // here on a local file force closing.
            closeStreams = closeStreamAfterTransfer;
            startOffset = 0;
            try {
                // An unparseable StartByte fails before anything is sent and clears the busy
                // state, because the cleanup below is not reached.
                if (startByte != null && startByte.Length > 0) {
                    startOffset = long.Parse(startByte);
                }
            }
            catch (FormatException ex) {
                this.currentAction = 0;
                string message = "Invalid StartByte: " + PgpException.GetMessage(ex);
                throw new PgpException(202, message);
            }
            // The data channel is given the resume offset before any connection is opened.
            dataChannel.SetPosition(startOffset);
            error = null;

            try {
                lock (SyncLock) {
                    switch (action) {
                        case ActionConnect:
                            // loggedOn is cleared so Login runs here unless negotiation already
                            // logged in.
                            this.loggedOn = false;
                            ConnectInternal(true);
                            if (!this.loggedOn) {
                                Login(); // Handles any login scenarios.
                            }

                            // Handle settings for secure connections.
                            if (useClearDataChannel) {
                                // Clear data asks for PBSZ 0 and PROT C; otherwise PROT P is sent
                                // here for the implicit case, which negotiation did not cover.
                                this.SendFtpCommand("PBSZ 0");
                                this.SendFtpCommand("PROT C");
                            }
                            else if (useProtWhenImplicit) {
                                // Mode 1, or mode 0 on a port other than 21, is the implicit case;
                                // mode 2 with AUTH TLS already sent PROT P during negotiation.
                                if (this.GetConnectionMode() == 1 || (this.GetConnectionMode() == 0 && GetRemotePort() != FtpPort)) {
                                    this.SendFtpCommand("PBSZ 0");
                                    this.SendFtpCommand("PROT P");
                                }
                            }
                            // CCC drops TLS on the command channel after login and the protection
                            // commands.
                            if (useClearCommandChannel) {
                                this.SendFtpCommand("CCC");
                                DetachSsl();
                            }
                            // Session settings are replayed on every connect: transfer type, ModeZ
                            // with its level, then the working directory.
                            if (transferType == 1) {
                                SendFtpCommand("TYPE", "A");
                            }
                            else if (transferType == 2) {
                                SendFtpCommand("TYPE", "I");
                            }
                            if (useModeZ) {
                                SendFtpCommand("MODE", "Z");
                                SendFtpCommand("OPTS MODE Z LEVEL", compressionLevel.ToString());
                            }
                            if (this.workingDirectory.Length != 0) {
                                SendChangeDirectory();
                            }
                            break;

                        case ActionChangeDirectory:
                            SendChangeDirectory();
                            break;

                        case ActionLogoff:
                            if (IsConnected()) {
                                try {
                                    // A failing QUIT is recorded, not thrown; the processing error
                                    // code also gets a log line.
                                    try {
                                        this.SendFtpCommand("QUIT");
                                    }
                                    catch (PgpException ex) {
                                        if (ex.GetErrorCode() == SecurityProvider.ProcessingError) {
                                            OnReplyText(2, "Forcing disconnection from FTP server.");
                                        }
                                        SetLastException(ex);
                                    }
                                }
                                finally {
                                    // Disconnection always runs after QUIT, with TLS detached
                                    // first when StopSSLBeforeDisconnecting is on and sslState is
                                    // 3.
                                    if (stopSslBeforeDisconnecting && sslState == 3) {
                                        DetachSsl();
                                    }
                                    ConnectInternal(false);
                                }
                            }
                            break;

                        case ActionDownload:
                            // An existing local file is not overwritten when Overwrite is off,
                            // unless AppendToLocalFile is on.
                            if (!overwrite && localFile != null && localFile.Exists() && !appendToLocalFile) {
                                throw new PgpException(148, "LocalFile already exists and Overwrite is False.");
                            }
                            if (this.remoteFile == null || this.remoteFile.Length == 0) {
                                throw new PgpException(146, "Please specify a remote file for download.");
                            }
                            if (localFile != null) {
                                // Resuming or appending needs an existing local file, which is
                                // then opened for append so received bytes follow its current
                                // content.
                                if (startOffset > 0 && !localFile.Exists()) {
                                    throw new PgpException(145, "Local file does not exist and StartByte > 0");
                                }
                                if (appendToLocalFile && !localFile.Exists()) {
                                    throw new PgpException(145, "Local file does not exist and AppendToLocalFile=True");
                                }
                                downloadStream = new BufferedStream(new FileOutputStream(localFile, startOffset > 0 || appendToLocalFile));
                                closeStreams = true;
                            }
                            else {
                                // Without a local file the download goes to LocalStream.
                                downloadStream = LocalStream;
                            }

                            ProgressTrackers[1].Total = 0;
                            // SIZE only feeds the download progress total; if it fails the total
                            // stays 0 and the download continues.
                            if (calculatePercentDone) {
                                try {
                                    SendFtpCommand("SIZE", this.remoteFile);
                                    ProgressTrackers[1].Total = long.Parse(StringHelper.Substring(ResponseText, 4));
                                }
                                catch (PgpException) {
                                }
                            }

                            // Mode 3 is used when there is a stream to write into, 1 otherwise.
                            dataChannel.ApplyMode(downloadStream != null ? 3 : 1);
                            // The data connection is set up before REST and RETR so the server
                            // knows where to send; the sink is attached once it is open.
                            this.OpenDataChannel();
                            dataChannel.SetSink(downloadStream);
                            // If a start byte > 0 was specified, then specify it.
                            if (startByte.Length > 0 && !startByte.Equals("0")) {
                                SendFtpCommand("REST", startByte);
                            }
                            SendFtpCommand("RETR", this.remoteFile);
                            // Polls until dataChannel.GetActiveThread() returns 0, calling
                            // GetSyncLock on each pass.
                            while (dataChannel.GetActiveThread() != 0) {
                                ((ExpectSession)this).GetSyncLock();
                            }
                            break;

                        case ActionUpload:
                        case ActionAppend:
                        case ActionStoreUnique:
                            // STOR and APPE need a remote name; STOU may run without one.
                            if (action != ActionStoreUnique && (this.remoteFile == null || this.remoteFile.Length == 0)) {
                                throw new PgpException(146, "Please specify a remote file for upload.");
                            }
                            // Either a local file or a DataStream must be present.
                            if (localFile == null && DataStream == null) {
                                throw new PgpException(145, "Please specify a local file for upload.");
                            }
                            uploadStream = DataStream;
                            ProgressTrackers[1].Total = 0;
                            // A local file is read through a new stream that this method closes,
                            // and its size becomes the upload total; for a caller stream the total
                            // comes from DataStream.op(), and an IOException leaves it unset.
                            if (uploadStream == null) {
                                uploadStream = new DecodingStream(new FileInputStream(localFile));
                                closeStreams = true;
                                if (calculatePercentDone) {
                                    ProgressTrackers[0].Total = localFile.SizeInBytes;
                                }
                            }
                            else if (calculatePercentDone) {
                                try {
                                    ProgressTrackers[0].Total = DataStream.op();
                                }
                                catch (System.IO.IOException) { }
                            }
                            // Set the location to resume writing.
                            if (startOffset != 0) {
                                // The source is advanced by startOffset so the bytes sent line up
                                // with the REST position.
                                uploadStream.SeekRelative(startOffset);
                            }
                            dataChannel.ApplyMode(2); // Direction is to server.
                            this.OpenDataChannel();
                            dataChannel.SetSource(uploadStream);
                            // If a start byte > 0 was specified, then specify it.
                            if (startByte.Length > 0 && !startByte.Equals("0")) {
                                SendFtpCommand("REST", startByte);
                            }
                            // STOR, APPE and STOU share the same data channel setup; only the
                            // command differs.
                            switch (action) {
                                case ActionUpload:
                                    SendFtpCommand("STOR", this.remoteFile);
                                    break;
                                case ActionAppend:
                                    SendFtpCommand("APPE", this.remoteFile);
                                    break;
                                case ActionStoreUnique:
                                    SendFtpCommand("STOU", this.remoteFile);
                                    break;
                            }
                            while (dataChannel.GetActiveThread() != 0) {
                                ((ExpectSession)this).GetSyncLock();
                            }
                            break;

                        case ActionDelete:
                            SendFtpCommand("DELE", this.remoteFile);
                            break;

                        case ActionRename:
                            // A refused RNFR throws, so RNTO is never sent after it.
                            SendFtpCommand("RNFR", this.remoteFile);
                            SendFtpCommand("RNTO", this.renameTarget);
                            break;

                        case ActionListNames: // Get a list of the file names.
                            // The previous listing is discarded before the command is sent.
                            dirEntries.Clear();
                            // MLST returns its entry inside the multi-line control reply, so no
                            // data connection is opened; the leading space and trailing CRLF are
                            // removed and the line is parsed as facts, format 6.
                            if (useMlst && !useMlsd) {
                                SendFtpCommand("MLST", applyFileMaskLocally ? "" : this.remoteFile);
                                if (multilineResponse.Length > 3 && multilineResponse[0] == ' ') {
                                    ParseListLine(StringHelper.Substring(multilineResponse, 1, multilineResponse.Length - "\r\n".Length), 6);
                                }
                            }
                            else {
                                // Data channel mode 6 for MLSD and 4 for NLST are the same numbers
                                // ParseListLine uses for fact lines and bare names.
                                dataChannel.ApplyMode(useMlsd ? 6 : 4);
                                this.OpenDataChannel();
                                // With ApplyFileMaskLocally the server lists everything and
                                // remoteFile is applied later as a wildcard.
                                SendFtpCommand(useMlsd ? "MLSD" : "NLST", applyFileMaskLocally ? "" : this.remoteFile);
                                while (dataChannel.GetActiveThread() != 0) {
                                    ((ExpectSession)this).GetSyncLock();
                                }
                            }
                            break;

                        case ActionListDirectory: // Get a detailed list of files.
                            dirEntries.Clear();
                            if (useMlst && !useMlsd) {
                                SendFtpCommand("MLST", applyFileMaskLocally ? "" : this.remoteFile);
                                if (multilineResponse.Length > 3 && multilineResponse[0] == ' ') {
                                    ParseListLine(StringHelper.Substring(multilineResponse, 1, multilineResponse.Length - "\r\n".Length), 6);
                                }
                            }
                            else {
                                // LIST uses mode 5, which ParseListLine handles with the custom,
                                // DirEntryFormat, Unix, DOS and alternate patterns.
                                dataChannel.ApplyMode(useMlsd ? 6 : 5);
                                this.OpenDataChannel();
                                SendFtpCommand(useMlsd ? "MLSD" : "LIST", applyFileMaskLocally ? "" : this.remoteFile);
                                while (dataChannel.GetActiveThread() != 0) {
                                    ((ExpectSession)this).GetSyncLock();
                                }
                            }
                            break;

                        case ActionMakeDirectory:
                            SendFtpCommand("MKD", this.remoteFile);
                            break;

                        case ActionRemoveDirectory:
                            SendFtpCommand("RMD", this.remoteFile);
                            break;

                        case ActionAsciiType:
                            SendFtpCommand("TYPE", "A");
                            // transferType changes only after TYPE has been accepted.
                            transferType = 1;
                            break;

                        case ActionBinaryType:
                            SendFtpCommand("TYPE", "I");
                            transferType = 2;
                            break;

                        case ActionSize:
                            SendFtpCommand("SIZE", this.remoteFile);
                            // The reply stays in ResponseText for FetchFileSize to parse.
                            break;

                        case ActionModifiedTime:
                            // The reply stays in ResponseText for FetchModifiedDate to parse.
                            SendFtpCommand("MDTM", this.remoteFile);
                            break;

                        case ActionModeZ:
                            SendFtpCommand("MODE", "Z");
                            break;

                        case ActionModeStream:
                            SendFtpCommand("MODE", "S");
                            break;

                        case ActionCompressionLevel:
                            SendFtpCommand("OPTS MODE Z LEVEL", compressionLevel.ToString());
                            break;

                        case ActionCustomCommand:
                            if (customCommand != null && customCommand.Length > 0) {
                                // singleLineCommandResponse decides whether a 1xx reply ends the
                                // command.
                                SendFtpCommand(customCommand, null, singleLineCommandResponse);
                            }
                            else {
                                this.ReadResponse(singleLineCommandResponse);
                            }
                            break;
                    }
                }
            }
            catch (System.IO.IOException ex) {
                // An IOException here comes from opening or reading local files and is reported
                // with error code 303.
                string message = "Could not open LocalFile: " + PgpException.GetMessage(ex);
                error = new PgpException(303, message);
            }
            catch (PgpException ex) {
                // Errors are wrapped but not thrown yet, so the cleanup below always runs.
                error = new PgpException(ex);
            }
            catch (Exception ex) {
                string message = "Unknown error: " + PgpException.GetMessage(ex);
                error = new PgpException(ex, 0, message);
            }

            // An error stored elsewhere in the session is picked up when nothing was thrown here.
            if (error == null) {
                error = GetLastError();
            }
            SetLastException(null);
            try {
                lock (SyncLock) {
                    // The data channel may finish connecting, then it is closed and waited on
                    // until its worker has stopped.
                    while (dataChannel.IsConnecting()) {
                        ((ExpectSession)this).GetSyncLock();
                    }
                    dataChannel.SetConnected(false, false); // Don't force data channel disconnect.
                    ((ListenerBase)dataChannel).GetActiveThread();
                    while (dataChannel.GetActiveThread() != 0) {
                        ((ExpectSession)this).GetSyncLock();
                    }
                }
            }
            catch (Exception ex) {
                if (error == null) {
                    error = new PgpException(ex);
                }
            }
            finally {
                // Close the files.
                if (downloadStream != null & closeStreams) {
                    // Streams are closed only when closeStreams is set, and IOException on close
                    // is ignored.
                    try {
                        downloadStream.ou();
                    }
                    catch (System.IO.IOException) { }
                    downloadStream = null;
                }

                try {
                    if (uploadStream != null & closeStreams) {
                        uploadStream.ou();
                    }
                    uploadStream = null;
                }
                catch (Exception) { }

                try {
                    // After a download to a local file, the MDTM value, exactly 14 digits as
                    // yyyyMMddHHmmss, becomes milliseconds since the Unix epoch, plus the digits
                    // after the dot read as milliseconds.
                    if (action == ActionDownload && localFile != null && preserveFileTime) {
                        SendFtpCommand("MDTM", this.remoteFile);

                        string value = StringHelper.Substring(ResponseText, 4);
                        int dot = value.IndexOf(".", StringComparison.Ordinal);
                        int milliseconds = 0;
                        if (dot > 0) {
                            milliseconds = int.Parse(StringHelper.Substring(value, dot + 1));
                            value = StringHelper.Substring(value, 0, dot);
                        }

                        // Values that are not exactly 14 characters before the dot leave the file
                        // time unchanged.
                        if (value.Length == 14) {
                            DateTime time = DateTime.ParseExact(value, "yyyyMMddHHmmss", null);
                            localFile.SetLastModified((long)(time.Subtract(new DateTime(1970, 1, 1, 0, 0, 0)).TotalMilliseconds + milliseconds));
                        }
                    }

                    // After an upload the local file time is sent with MFMT as UTC text before the
                    // remote name, and a 1xx reply is accepted.
                    if (action == ActionUpload && localFile != null && preserveFileTime) {
                        SyndicationDate fileTime = new SyndicationDate(localFile.LastModified());
                        string formatted = fileTime.FormatUtc("");
                        this.SendFtpCommand("MFMT", formatted + " " + this.remoteFile, true, true);
                    }
                }
                catch (Exception ex) {
                    // Failures in time preservation are only logged with code 142 and do not fail
                    // the action.
                    WriteTokenCode(142, "Failed to preserve file time. Error: " + PgpException.GetMessage(ex));
                }
            }

            if (error != null) {
                // A failed download to a local file that ended up empty deletes that file.
                if (action == ActionDownload && localFile != null && localFile.SizeInBytes == 0) {
                    localFile.Delete();
                }
                // The processing error code is reworded as Interrupted. while still connected and
                // as Timeout. otherwise.
                if (error.GetErrorCode() == SecurityProvider.ProcessingError) {
                    string message = IsConnected() ? "Interrupted." : "Timeout.";
                    error = new PgpException(error, error.GetErrorCode(), message);
                }
            }
            // Need to obtain any exceptions before disconnect.
            if (error == null) {
                error = GetLastError();
            }
            SetLastException(null);
            try {
                // A reply not yet consumed, for example when an exception cut a command short, is
                // read now; it can raise an error only when none was recorded before.
                if (!responseRead && IsConnected()) {
                    ReadResponse(false, error == null);
                }
            }
            catch (Exception ex) {
                if (error == null) {
                    error = new PgpException(ex);
                }
            }
            finally {
                // Always runs: the previous thread is restored, IgnorableErrors is cleared, the
                // data channel goes back to mode 0, and the session becomes idle.
                this.RestorePreviousThread();
                ignorableErrors = new string[0];
                dataChannel.ApplyMode(0);
                this.currentAction = 0;
            }
            // A connect that failed part-way is torn down so the command connection is not left
            // open.
            if (error != null && action == ActionConnect && IsConnected()) {
                ConnectInternal(false);
            }
            // The collected error is stored and thrown through the base class after the session is
            // already idle.
            SetLastException(error);
            base.ThrowPendingErrors();
        }

        // Returns the collected directory entries.
        public ObjectList GetDirEntries() {
            // Returns the live list, not a copy; the next listing or directory change clears it.
            return dirEntries;
        }

        public int GetDirEntryCount() {
            return dirEntries.GetCount();
        }

        public DavFileInfo GetDirEntry(int index) {
            // The index is validated and a null slot filled before the cast.
            this.EnsureDirEntry(index);
            return (DavFileInfo)dirEntries.Get(index);
        }

        internal void EnsureDirEntry(int index) {
            // Out-of-range indexes throw error code 202; a null slot becomes an empty DavFileInfo
            // so callers always receive an object.
            if (index < 0 || index >= dirEntries.GetCount()) {
                throw new PgpException(202, "Invalid DirEntry index.");
            }
            if (dirEntries.Get(index) == null) {
                dirEntries.Set(new DavFileInfo(), index);
            }
        }

        /// <summary>
        /// Generates DirEntry data for a line of a directory listing.
        /// </summary>
        /// <param name="line">Text of the listing line.</param>
        /// <param name="format">Listing format; 4 for names only, 6 for MLST/MLSD facts.</param>
        public void ParseListLine(string line, int format) {
            // Filter out ignored entries.
            for (int i = 0; i < ignoreEntries.Length; i++) {
                // Both the line and each IgnoreEntries prefix are lowercased with the invariant
                // culture before the prefix test.
                if (line.ToLower(CultureInfo.InvariantCulture).StartsWith(ignoreEntries[i].ToLower(CultureInfo.InvariantCulture), StringComparison.Ordinal)) {
                    return;
                }
            }

            // Exceptions from here on are caught below and turn the line into a plain file entry
            // named after the whole line, with size 0 and no date, skipping the local mask check.
            try {
                // Ignore "total number of entries" at top of listing.
                if (line.ToLower(CultureInfo.InvariantCulture).StartsWith("total", StringComparison.Ordinal) && checkTotalEntry) {
                    return;
                }

                string name = "";
                string modified = "";
                long size = 0;
                bool isDirectory = false;
                MatchResult match = null;
                if (format == 4) {
                    // Format 4 takes the whole line as the name, with no size, date or directory
                    // flag.
                    name = line;
                }
                else if (format == 6) {
                    string rest = line;
                    int separator = -1;
                    // Facts are consumed up to each ; until a segment starts with a space or no ;
                    // remains, and that segment minus its first character is the name. Example:
                    // type=dir;size=0; docs gives a directory named docs with size 0.
                    do {
                        separator = rest.IndexOf(";", StringComparison.Ordinal);
                        if (separator < 0 || rest[0] == ' ') {
                            name = StringHelper.Substring(rest, 1);
                            break;
                        }
                        string fact = StringHelper.Substring(rest, 0, separator);
                        rest = StringHelper.Substring(rest, separator + 1);
                        int equals = fact.IndexOf("=", StringComparison.Ordinal);
                        if (equals > 0) {
                            string key = StringHelper.Substring(fact, 0, equals);
                            string value = StringHelper.Substring(fact, equals + 1);
                            // Keys and values are lowercased, so type values match in any case and
                            // the modify text is stored lowercased.
                            key = key.ToLower(CultureInfo.InvariantCulture);
                            value = value.ToLower(CultureInfo.InvariantCulture);
                            // get the DirEntry type
                            if (key.Equals("type")) {
                                isDirectory = value.Equals("dir");
                            }
                            else if (key.Equals("modify")) {
                                modified = value;
                            }
                            else if (key.Equals("size")) {
                                // A non-numeric size throws, and the catch below stores the whole
                                // line as a file.
                                size = long.Parse(value);
                            }
                        }
                    } while (separator >= 0);
                }
                else {
                    // custom dir entry parsing
                    bool matched = false;
                    // A custom DirEntryPattern is tried first; any group index of -1 leaves that
                    // value at its default.
                    if (dirEntryMatcher != null) {
                        if ((match = dirEntryMatcher.Match(line)).HasMatch()) {
                            matched = true;
                            if (isDirIndex != -1) {
                                isDirectory = match.GetGroup(isDirIndex).Equals(dirValue);
                            }
                            if (sizeIndex != -1) {
                                string sizeText = match.GetGroup(sizeIndex);
                                if (sizeText != null && sizeText.Length > 0) {
                                    // Commas are removed before parsing, so 1,024 gives 1024.
                                    size = long.Parse(PatternMatcher.Replace(sizeText, ",", ""));
                                }
                            }
                            if (dateIndex != -1) {
                                modified = match.GetGroup(dateIndex);
                            }
                            if (nameIndex != -1) {
                                name = match.GetGroup(nameIndex);
                            }
                        }
                    }
                    // Without a custom match, DirEntryFormat takes over when set and the built-in
                    // patterns are not tried.
                    if (!matched) {
                        if (dirEntryFormat != null) {
                            dirEntryFormat.ParseValues(line);
                            isDirectory = dirEntryFormat.IsMarked();
                            size = dirEntryFormat.GetFileSize();
                            modified = dirEntryFormat.GetFileTime();
                            name = dirEntryFormat.GetFileName();
                        }
                        else if ((match = unixListMatcher.Match(line)).HasMatch()) {
                            // Only a type character of d marks a directory, so links (l) and plain
                            // files both count as files.
                            isDirectory = StringHelper.EqualsIgnoreCase(match.GetGroup(1), "d");
                            size = long.Parse(match.GetGroup(2));
                            modified = match.GetGroup(3);
                            name = match.GetGroup(4);
                        }
                        else if ((match = dosListMatcher.Match(line)).HasMatch()) {
                            modified = match.GetGroup(1);
                            // <DIR> marks a directory and leaves size at 0.
                            isDirectory = StringHelper.EqualsIgnoreCase(match.GetGroup(2), "<DIR>");
                            if (!isDirectory) {
                                size = long.Parse(PatternMatcher.Replace(match.GetGroup(2), ",", ""));
                            }
                            name = match.GetGroup(3);
                        }
                        else if ((match = alternateListMatcher.Match(line)).HasMatch()) {
                            name = match.GetGroup(3);
                            string sizeText = match.GetGroup(1);
                            if (sizeText != null && sizeText.Length > 0) {
                                size = long.Parse(PatternMatcher.Replace(sizeText, ",", ""));
                            }
                            modified = match.GetGroup(2);
                            // Entries in the alternate format always count as files.
                            isDirectory = false;
                        }
                    }
                }
                // DirEntry filtering code.
                if (applyFileMaskLocally && !WildcardMatcher.MatchesWithCase(name, this.remoteFile, true)) {
                    return;
                }
                // Reached only when the local mask, if enabled, matched the name; a line that fit
                // no pattern arrives with an empty name and size 0.
                AddDirEntry(line, name, isDirectory, size, modified);
            }
            catch (Exception) {
                // Just handle this as a file.
                AddDirEntry(line, line, false, 0, "");
            }
        }

        public override void OnConnectionMessage(string host, int code, string text, string extra) {
            // Host, code and text go to the notifier when one is attached.
            if (entryNotifier != null) {
                entryNotifier.OnMessage(host, code, text);
            }
        }

        public override void ForwardLimit(int value) {
            // Called from a thread other than ActiveThread with SynchronizeDIEvents on, the value
            // is queued and the caller blocks until WaitForTimeout on the action thread has run
            // it; otherwise it goes straight to the notifier.
            if (synchronizeDiEvents && ActiveThread != null && DictionaryHelper.CurrentThread() != ActiveThread) {
                // Only synchronize events if invoked from another thread.
                deferredEvents.ScheduleGb(value);
                WaitForSynchronizedEvents();
                return;
            }
            if (entryNotifier != null) {
                entryNotifier.ForwardLimit(value);
            }
        }

        public override void OnDataBlock(int index, long position, byte[] data) {
            // Same thread handoff as ForwardLimit; on the action thread the block is forwarded
            // with a percentage from ProgressTrackers[index] when CalculatePercentDone is on, else
            // 0.
            if (synchronizeDiEvents && ActiveThread != null && DictionaryHelper.CurrentThread() != ActiveThread) {
                // Only synchronize events if invoked from another thread.
                deferredEvents.ScheduleWrite(index, position, data);
                WaitForSynchronizedEvents();
                return;
            }
            if (entryNotifier != null) {
                entryNotifier.ForwardChunk(index, position, calculatePercentDone ? ProgressTrackers[index].ComputePercent(position) : 0, data);
            }
        }

        public override void ForwardCount(int value) {
            // Same thread handoff for count notifications.
            if (synchronizeDiEvents && ActiveThread != null && DictionaryHelper.CurrentThread() != ActiveThread) {
                // Only synchronize events if invoked from another thread.
                deferredEvents.ScheduleFlush(value);
                WaitForSynchronizedEvents();
                return;
            }
            if (entryNotifier != null) {
                entryNotifier.ForwardCount(value);
            }
        }

        public override void WriteTokenCode(int code, string text) {
            // Status texts such as the passive retry notice and time preservation failures go to
            // the notifier; without one they are dropped.
            if (entryNotifier != null) {
                entryNotifier.WriteTokenCode(code, text);
            }
        }

        public override void OnReplyText(int level, string text) {
            // In this class level 0 carries sent commands with PASS masked, 1 server replies and 2
            // connection notes.
            if (entryNotifier != null) {
                entryNotifier.OnReplyText(level, text);
            }
        }

        // Stores a directory entry and forwards it to the notifier.
        public void AddDirEntry(string line, string name, bool isDirectory, long size, string modified) {
            // From another thread the entry is queued and the caller waits, so while
            // synchronization is on dirEntries changes only on ActiveThread.
            if (synchronizeDiEvents && ActiveThread != null && DictionaryHelper.CurrentThread() != ActiveThread) {
                // Only synchronize events if invoked from another thread.
                deferredEvents.ScheduleSend(line, name, isDirectory, size, modified);
                WaitForSynchronizedEvents();
                return;
            }
            // MaxDirEntries -1 keeps all, 0 keeps none, and n keeps the first n; with 2, a third
            // entry is not stored.
            if (maxDirEntries == -1 || (maxDirEntries > 0 && dirEntries.GetCount() < maxDirEntries)) {
                DavFileInfo entry = new DavFileInfo(line, name, isDirectory, false, size, modified);
                dirEntries.AddItem(entry);
            }
            // On this path the notifier is called even for entries past the cap.
            if (entryNotifier != null) {
                entryNotifier.NotifyTransfer(line, name, isDirectory, size, modified);
            }
        }
    }
}
