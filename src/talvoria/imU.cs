/*
 * Drives an FTP client session: public calls store settings or map to numbered actions, and
 * PerformAction runs each action under the shared lock `((RHH)this).r`, logging on first when Ay()
 * is false. Commands go out through SendCommand and replies come back through ReadResponse, which
 * classifies each final reply by its first digit and collects multiline bodies. Transfers and
 * listings also use a separate data connection that OpenDataConnection sets up in passive
 * (PASV/EPSV) or active (PORT/EPRT) form; PerformAction then drains it, closes streams it opened,
 * and returns currentAction to ActionNone. Listing lines go through v, which tries MLSx facts, a
 * custom regex, dirEntryFormat and then the built-in Unix, Windows and VOS patterns, and hands
 * each entry to o. Settings are read and written by name through QZ, and events go to owner,
 * queued through eventQueue when raised away from cjn.
 */
using System;
using System.IO;
using System.Globalization;

namespace talvoria
{
    internal sealed class imU : iVf
    {
        /// <summary>
        /// These fragments are joined at compile time into the three listing patterns below.
        /// Whitespace separates columns, and Rest, always the last group, captures everything left
        /// on the line as the entry name.
        /// </summary>
        private const string Whitespace = "\\s+";
        private const string Rest = "(.*)";
        /// <summary>
        /// Capture group 1 is the single type character (d, l or -); the nine permission characters
        /// that follow are matched but not captured. v marks an entry as a directory only when
        /// group 1 is "d".
        /// </summary>
        private const string UnixPermissions = "([dl\\-])(?:(?:[r\\-][w\\-][xst\\-]){3})";
        private const string DayOfMonth = "[ \\d]\\d";
        /// <summary>
        /// Month names allow letters in the U+00C0–U+00FF range as well as ASCII, so three-letter
        /// month abbreviations with accented letters still match.
        /// </summary>
        private const string MonthName = "[A-Z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff]";
        private const string ShortNumber = "\\d?\\d";
        private const string DayMonth = DayOfMonth + Whitespace + MonthName;
        private const string MonthDay = MonthName + Whitespace + DayOfMonth;
        /// <summary>
        /// Matches one or two digits followed by one word character, then whitespace, a
        /// two-character day and one more word character.
        /// </summary>
        private const string NumberedDate = ShortNumber + "\\w" + Whitespace + DayOfMonth + "\\w";
        /// <summary>
        /// The three date forms are alternatives inside non-capturing groups, so the capture group
        /// numbers of the whole Unix pattern do not depend on which form matched.
        /// </summary>
        private const string DatePart = "(?:(?:" + DayMonth + ")|(?:" + MonthDay + ")|(?:" + NumberedDate + "))";
        private const string YearPart = "(?:\\d\\d\\d\\d\\w?)";
        private const string TimePart = "(?:\\d{1,2}:\\d\\d(?:" + Whitespace + "(?:AM|PM))?)";
        /// <summary>
        /// Capture group 3 of the Unix pattern: a date followed either by a four-digit year with an
        /// optional trailing word character, or by a time with an optional AM/PM suffix.
        /// </summary>
        private const string ModifiedPart = "(" + DatePart + Whitespace + "(?:" + YearPart + "|" + TimePart + "))";
        private const string LinkCount = "\\d*";
        /// <summary>
        /// Accepts one to three whitespace-separated tokens before the size, so listings with only
        /// an owner, with owner and group, or with one extra column all line up on the size group.
        /// </summary>
        private const string OwnerGroup = "(?:\\S+" + Whitespace + "){0,2}\\S+";
        private const string SizePart = "(\\d+)";
        /// <summary>
        /// Unix group numbering is 1 type, 2 size, 3 modified time, 4 name, and v reads exactly
        /// those indices. The link count is `\d*`, so it may be empty.
        /// </summary>
        private const string UnixListPattern = UnixPermissions + Whitespace + LinkCount + Whitespace + OwnerGroup + Whitespace + SizePart + Whitespace + ModifiedPart + Whitespace + Rest;
        /// <summary>
        /// Windows listing groups: 1 is the date and time (two-digit fields joined by '-', an
        /// optional four-digit year, and AM/PM written directly after the minutes), 2 is
        /// "&lt;DIR&gt;" or a size, 3 is the name.
        /// </summary>
        private const string WindowsDatePart = "(\\d\\d-\\d\\d-\\d\\d(?:\\d\\d)?" + Whitespace + "\\d\\d:\\d\\d(?:AM|PM)?)";
        private const string WindowsSizePart = "(<DIR>|\\d+)";
        private const string WindowsListPattern = WindowsDatePart + Whitespace + WindowsSizePart + Whitespace + Rest;
        /// <summary>
        /// VOS groups are 1 size (the second of the two numbers), 2 month, day and time, 3 name. v
        /// reads them in that order and never marks a VOS entry as a directory.
        /// </summary>
        private const string VosListPattern = "[I-][AC-][R-][T-][E-][M-][U-][N-][P-]-(?:TCP|FTP)" + Whitespace + "[A]" + Whitespace + "[^\\s]+" + Whitespace + "\\d+" + Whitespace + "(\\d+)" + Whitespace + "([A-Z][a-z][a-z]\\s?\\d\\d" + Whitespace + "\\d\\d:\\d\\d)" + Whitespace + Rest;

        /// <summary>
        /// Error codes used with RBi in this class: 141 for protocol errors and unexpected replies,
        /// 142 for file-time preservation warnings, 143 for busy, 145 for local-file problems, 146
        /// (O) for a missing remote file and 148 when the local file exists and Overwrite is off.
        /// </summary>
        public const int cpl = 141;
        public const int cpm = 142;
        public const int cpn = 143;
        public const int S = 144;
        public const int l = 145;
        public const int O = 146;
        public const int cpo = 147;
        public const int x = 148;

        /// <summary>
        /// Action ids stored in currentAction and dispatched by PerformAction. ActionNone (0) means
        /// idle; while any other action runs, only ActionAbort and ActionNone are accepted.
        /// </summary>
        private const int ActionNone = 0;
        private const int ActionAbort = 1;
        private const int ActionLogon = 2;
        private const int ActionLogoff = 3;
        private const int ActionDownload = 4;
        private const int ActionUpload = 5;
        private const int ActionDelete = 6;
        private const int ActionRename = 7;
        private const int ActionListDirectory = 8;
        private const int ActionListDirectoryLong = 9;
        private const int ActionMakeDirectory = 10;
        private const int ActionRemoveDirectory = 11;
        private const int ActionAppend = 12;
        private const int ActionStoreUnique = 13;
        private const int ActionTypeAscii = 14;
        private const int ActionTypeBinary = 15;
        private const int ActionChangeDirectory = 16;
        private const int ActionCommand = 17;
        private const int ActionGetFileSize = 18;
        private const int ActionGetFileTime = 19;
        private const int ActionModeZ = 20;
        private const int ActionModeStream = 21;
        private const int ActionCompressionLevel = 22;
        private const int ActionReset = 24;

        public const int Gx = 110;
        public const int GD = 120;
        public const int Ga = 125;
        public const int Gk = 150;
        public const int Gb = 200;
        /// <summary>
        /// GM (202) is the code thrown for invalid arguments: CR or LF in a command argument, an
        /// unparsable StartByte, and a bad directory-entry index in Nw.
        /// </summary>
        public const int GM = 202;
        public const int GT = 211;
        public const int Gn = 212;
        public const int Gi = 213;
        public const int Gy = 214;
        public const int GJ = 215;
        public const int GU = 220;
        public const int Gp = 221;
        public const int GW = 225;
        public const int GC = 226;
        public const int Gq = 227;
        public const int Gf = 228;
        public const int GR = 229;
        public const int GZ = 230;
        public const int eh = 231;
        public const int eG = 232;
        public const int ee = 234;
        public const int eS = 250;
        public const int el = 257;
        public const int eO = 331;
        public const int ev = 332;
        public const int ex = 350;
        public const int eD = 421;
        public const int ea = 425;
        public const int ek = 426;
        public const int eb = 430;
        public const int eM = 434;
        public const int eT = 450;
        public const int en = 451;
        public const int ei = 452;
        public const int ey = 501;
        public const int eJ = 502;
        public const int eU = 503;
        public const int ep = 504;
        public const int eW = 530;
        public const int eC = 532;
        public const int eq = 534;
        public const int ef = 550;
        public const int eR = 551;
        public const int eZ = 552;
        public const int Sh = 553;
        public const int SG = 631;
        public const int Se = 632;
        public const int SS = 633;
        public const int Sl = 10054;
        public const int SO = 10060;
        public const int Sv = 10061;
        public const int Sx = 10066;
        public const int SD = 10068;
        public const int Sa = 0;
        public const int Sk = 1;
        public const int Sb = 2;
        public const int SM = 0;
        public const int ST = 1;
        public const int Sn = 2;
        public const int Si = 3;
        public const int Sy = 4;
        public const int SJ = 5;
        public const int SU = 6;
        public const int Sp = 0;
        public const int SW = 1;
        /// <summary>
        /// Both values are passed to dataConnection.Jm. OpenDataConnection compares sx() with
        /// SslStartNone (3) to decide whether the data channel gets SSL at all.
        /// </summary>
        private const int SslStartExplicit = 2;
        private const int SslStartNone = 3;
        internal const int Sf = 21;
        internal const int SR = 990;

        private bool useClearCommandChannel;
        private bool useClearDataChannel;
        private bool authSsl;
        private bool stopSslBeforeDisconnecting;
        private bool disconnectDataWhenSslComplete;
        /// <summary>
        /// Data channel for listings and transfers. Initialize creates it and kt disposes it;
        /// OpenDataConnection configures it for each transfer, and ReadResponse and PerformAction
        /// drain and close it.
        /// </summary>
        private iml dataConnection;
        /// <summary>
        /// Set by PerformAction once the start checks pass, and reset to ActionNone in its last
        /// finally block. ui and the busy checks in PerformAction read it to refuse overlapping
        /// work.
        /// </summary>
        private int currentAction;
        internal int lh;
        /// <summary>
        /// When true, Login keeps reading lines after USER until it finds one that starts with a
        /// digit, skipping banner text that has no reply code.
        /// </summary>
        private bool multilineBanner;
        private bool passive;
        /// <summary>
        /// Only value 1 has an effect: after the main login, Login sends a second USER (and PASS if
        /// set) with the proxy credentials.
        /// </summary>
        private int proxyType;
        private bool loggedIn;
        /// <summary>
        /// Used as acceptPreliminary for custom commands, so a 1xx reply ends the read instead of
        /// waiting for a final reply.
        /// </summary>
        private bool singleLineCommandResponse;
        /// <summary>
        /// SendCommand sets it to false before writing, and ReadResponse (or Login, for a
        /// single-line USER reply) sets it to true. If it is still false near the end of
        /// PerformAction, the pending reply is read there.
        /// </summary>
        private bool responseRead;
        private bool appendToLocalFile;
        private bool useEpsv;
        private bool useEprt;
        private bool blockConnectOnPasv;
        private bool useRemoteHostAddressForPassive;
        /// <summary>
        /// Optional parsers that v tries before the built-in patterns: customListRegex first, then
        /// dirEntryFormat.
        /// </summary>
        private imA dirEntryFormat;
        private RBT customListRegex;
        /// <summary>
        /// Set only when kV receives an iwA; when it is null, every event and log call in this
        /// class is dropped.
        /// </summary>
        private iwA owner;
        /// <summary>
        /// Holds events raised while RBR.X() differs from cjn. kk delivers them and
        /// WaitForQueuedEvents blocks the raising side until the queue reports empty.
        /// </summary>
        private imD eventQueue;
        private bool preserveFileTime;
        private bool useModeZ;
        private bool useMlsd;
        private bool useMlst;
        private bool applyFileMaskLocally;
        /// <summary>
        /// Passed to dataConnection.dW before each data connection is opened; ResetProperties sets
        /// it back to 0.
        /// </summary>
        private int dataLocalPort;
        private bool useProtWhenImplicit = true;
        private bool reuseSslSessionInData = true;
        private bool reuseCommandSslSessionInData = true;
        private string command = "";
        /// <summary>
        /// Kept as text and parsed to a long at the start of each action. Any value other than "0"
        /// sends REST before RETR, STOR, APPE or STOU and moves the upload stream to that offset.
        /// </summary>
        private string startByte = "0";
        /// <summary>
        /// Listing lines whose lowercase form starts with any lowercase entry here are dropped in v
        /// before parsing, with no event.
        /// </summary>
        private string[] ignoreEntries = new string[0];
        /// <summary>
        /// Three-digit reply codes that ReadResponse does not throw for on 4xx/5xx replies.
        /// PerformAction clears the list at the end of every action, so a setting covers only the
        /// next action.
        /// </summary>
        private string[] ignorableErrors = new string[0];
        private string user = "";
        private string proxyUser = "";
        private string proxyPassword = "";
        private string password = "";
        private string account = "";
        private string remotePath = "";
        private string remoteFile = "";
        private string renameTo = "";
        private bool overwrite = true;
        private bool autoSelectDataIp = true;
        private string activeModePortAddress = "";
        /// <summary>
        /// -1 stores every entry; a positive value caps how many entries o stores; 0 or any other
        /// negative value stores none. Owner events are raised either way.
        /// </summary>
        private int maxDirEntries = -1;
        /// <summary>
        /// fd uses this to reformat MDTM replies through FormatFileTime; when it is empty, fd
        /// returns the raw reply text.
        /// </summary>
        private string fileTimeFormat = "M/d/yyyy hh:mm:ss tt";
        private string activeModeIp = "";
        private string dirEntryPattern = "";
        /// <summary>
        /// Capture group indices parsed by uc; -1 means that field is not read from a custom match,
        /// so it keeps its default.
        /// </summary>
        private int sizeGroup = -1;
        private int timeGroup = -1;
        private int nameGroup = -1;
        private int dirGroup = -1;
        /// <summary>
        /// Text that the custom dir group must equal exactly for the entry to count as a directory.
        /// </summary>
        private string dirGroupValue = "";
        private RBT unixListRegex = new RBT(UnixListPattern, 5);
        private RBT windowsListRegex = new RBT(WindowsListPattern, 5);
        private RBT vosListRegex = new RBT(VosListPattern, 5);
        /// <summary>
        /// When true, events raised while RBR.X() differs from cjn are queued and waited on instead
        /// of being delivered directly.
        /// </summary>
        private bool synchronizeEvents = true;
        /// <summary>
        /// Entries stored by o. The listing actions, ChangeToRemotePath and fj clear it, and Nw
        /// fills empty slots with blank entries.
        /// </summary>
        private RCi dirEntries = new RCi();
        private bool calculatePercentDone = true;
        private int compressionLevel = 7;
        /// <summary>
        /// When true, v skips any line starting with "total" in any letter case.
        /// </summary>
        private bool checkTotalEntry = true;
        /// <summary>
        /// Body of the latest multiline reply: the lines after the opening "xyz-" line, each ending
        /// with RHH.d. The MLST branch of the listing actions reads it.
        /// </summary>
        private string multilineResponse = "";
        private string virtualHostName = "";
        /// <summary>
        /// Returned by QZ for "RawDirListData"; starts as RHH.kzw.
        /// </summary>
        public byte[] crn = RHH.kzw;

        /// <summary>
        /// Stores the owner through kV first, then builds the event queue and data connection and
        /// resets every property in Initialize.
        /// </summary>
        public imU(object aa, object ab) : base(aa, ab)
        {
            kV(aa);
            Initialize();
        }

        /// <summary>
        /// A non-iwA object goes only to the base class and leaves owner unchanged.
        /// </summary>
        public override void kV(object aa)
        {
            if (aa is iwA)
            {
                owner = (iwA)aa;
            }
            base.kV(aa);
        }

        //Initializes an imU object.
        private void Initialize()
        {
            // The queue and the new data connection both get the shared sync object r, so their
            // work is serialised with PerformAction's lock sections.
            eventQueue = new imD(this, ((RHH)this).r);
            // When Initialize runs again through ActionReset, the previous data connection is
            // released with kt(true) before it is replaced.
            if (dataConnection != null)
            {
                dataConnection.kt(true);
                dataConnection = null;
            }
            dataConnection = new iml(this, ((RHH)this).r);
            hK(Sf);
            hs(RHH.laf);
            Jq(true);
            currentAction = ActionNone;
            lh = 0;
            passive = false;
            overwrite = true;
            authSsl = false;
            useProtWhenImplicit = true;
            useEpsv = useEprt = false;
            blockConnectOnPasv = false;
            autoSelectDataIp = true;
            useRemoteHostAddressForPassive = false;
            loggedIn = false;
            singleLineCommandResponse = false;
            // Session flags are set directly above; ResetProperties restores every other setting
            // to its default.
            ResetProperties();
            // Runs through the ku override; ParseUrl("") returns false at the scheme check, so
            // only base.ku("") takes effect.
            ku("");
        }

        /// <summary>
        /// Disposes the data connection before the base connection, since the data channel belongs
        /// to this object.
        /// </summary>
        public override void kt(bool aa)
        {
            if (dataConnection != null)
            {
                dataConnection.Dispose();
            }
            base.kt(aa);
        }

        /// <summary>
        /// Returns "" whenever RHz.Lx accepts the input, so null or empty URL parts never reach the
        /// RBx decoder.
        /// </summary>
        private string UrlDecode(string value)
        {
            if (RHz.Lx(value))
            {
                return "";
            }
            RBx decoder = new RBx();
            decoder.q(value);
            decoder.@if();
            return decoder.f();
        }

        //Parses a URL-formatted string.
        private bool ParseUrl(string url)
        {
            // The parsed parts stay in locals and are applied only after the whole URL has been
            // read, so a URL rejected with false changes no property here. Any exception, such as
            // int.Parse on a non-numeric port, also returns false.
            bool implicitSsl = false;
            bool ipv6 = false;
            string urlUser = "";
            string urlPassword = "";
            string host = "";
            int port = Sf;
            string path = "";
            string file = "";
            string type = "";
            int index = 0;
            int bracket = 0;
            try
            {
                url = url.Trim();
                if (url.StartsWith("ftp://", StringComparison.Ordinal))
                {
                    url = RHz.IM(url, "ftp://".Length);
                    port = Sf;
                }
                else if (url.StartsWith("ftps://", StringComparison.Ordinal))
                {
                    url = RHz.IM(url, "ftps://".Length);
                    implicitSsl = true;
                    port = SR;
                }
                else
                {
                    return false;
                }
                // Credentials are the text before the first '@', split on ':'. "u:p@host" gives
                // user u and password p, "u@host" gives only a user, and more than one ':' returns
                // false.
                if (url.Contains("@"))
                {
                    index = url.IndexOf("@", StringComparison.Ordinal);
                    string credentials = RHz.Nv(url, 0, index);
                    url = RHz.IM(url, index + 1).Trim();
                    string[] parts = RHz.IJ(credentials, ":");
                    if (parts.Length != 2 && parts.Length != 1)
                    {
                        return false;
                    }
                    urlUser = parts[0];
                    urlPassword = parts.Length > 1 ? parts[1] : "";
                }
                // The host part ends at the first '/' or at the end of the text; the rest,
                // including its leading '/', is kept as the path and file.
                index = url.IndexOf("/", StringComparison.Ordinal);
                if (index < 0)
                {
                    index = url.Length;
                }
                string hostPart = RHz.Nv(url, 0, index);
                url = RHz.IM(url, index);
                // A port is taken from the last ':' only when it comes after any ']'. "[::1]:2121"
                // yields host ::1 and port 2121, while "[::1]" keeps the default port because its
                // colons sit inside the brackets.
                index = hostPart.LastIndexOf(":", StringComparison.Ordinal);
                bracket = hostPart.LastIndexOf("]", StringComparison.Ordinal);
                if (index > 0 && index > bracket)
                {
                    string portText = RHz.IM(hostPart, index + 1);
                    hostPart = RHz.Nv(hostPart, 0, index);
                    port = int.Parse(portText);
                }
                hostPart = hostPart.Trim();
                // Square brackets mark an IPv6 literal; they are removed and the ipv6 flag is
                // passed to Ji later.
                if (hostPart.StartsWith("[", StringComparison.Ordinal) && hostPart.EndsWith("]", StringComparison.Ordinal))
                {
                    host = RHz.Nv(hostPart, 1, hostPart.Length - 1);
                    ipv6 = true;
                }
                else
                {
                    host = hostPart;
                }
                // A ";type=" suffix is optional, but once ';' is present the rest must be "type"
                // then "=", or the URL is rejected. Text after '+' is dropped and the result is
                // lowercased, so ";type=I" becomes "i".
                if (url.Contains(";"))
                {
                    index = url.LastIndexOf(";", StringComparison.Ordinal);
                    type = RHz.IM(url, index + 1).Trim();
                    url = RHz.Nv(url, 0, index).Trim();
                    if (type.StartsWith("type", StringComparison.Ordinal))
                    {
                        type = RHz.IM(type, 4).Trim();
                    }
                    else
                    {
                        return false;
                    }
                    if (type.StartsWith("=", StringComparison.Ordinal))
                    {
                        type = RHz.IM(type, 1).Trim();
                    }
                    else
                    {
                        return false;
                    }
                    index = type.IndexOf("+", StringComparison.Ordinal);
                    if (index >= 0)
                    {
                        type = RHz.Nv(type, 0, index);
                    }
                    type = type.ToLower(CultureInfo.InvariantCulture);
                }
                // Splits at the last '/': "/f.txt" gives path "/" and file "f.txt", "/a/b/f.txt"
                // gives "/a/b" and "f.txt", and a URL with no path leaves both empty.
                index = url.LastIndexOf("/", StringComparison.Ordinal);
                if (index == 0)
                {
                    path = "/";
                    file = RHz.IM(url, 1);
                }
                else if (index > 0)
                {
                    path = RHz.Nv(url, 0, index);
                    file = RHz.IM(url, index + 1);
                }
            }
            catch (Exception)
            {
                return false;
            }
            Ji(ipv6);
            Jo(implicitSsl);
            // User and password are replaced only when their decoded value is non-empty, so a URL
            // without credentials keeps the ones set earlier.
            if (!RHz.Lx(UrlDecode(urlUser)))
            {
                uA(UrlDecode(urlUser));
            }
            if (!RHz.Lx(UrlDecode(urlPassword)))
            {
                uR(UrlDecode(urlPassword));
            }
            // base.ku is called directly so the host assignment does not run ParseUrl again
            // through the override.
            base.ku(UrlDecode(host));
            hK(port);
            // ui throws 143 while an action is running, and when Ay() holds it also sends CWD
            // right away; the exception escapes ParseUrl because it is outside the try block.
            ui(UrlDecode(path));
            uH(UrlDecode(file));
            if (type.Equals("i"))
            {
                ux(2);
            }
            return true;
        }

        /// <summary>
        /// The raw string is stored first, then parsed as a URL. A plain host name fails the scheme
        /// test, so only the stored value counts.
        /// </summary>
        public override void ku(string aa)
        {
            base.ku(aa);
            ParseUrl(aa);
        }

        /// <summary>
        /// Turning the clear command channel on also sets GracefullyShutDownSSL=true through M;
        /// turning it off leaves that setting as it was.
        /// </summary>
        public void w(bool value)
        {
            useClearCommandChannel = value;
            if (value)
            {
                M("GracefullyShutDownSSL=true");
            }
        }

        public bool B()
        {
            return useClearCommandChannel;
        }

        public void c(bool value)
        {
            useClearDataChannel = value;
        }

        public bool o()
        {
            return useClearDataChannel;
        }

        public void D(bool value)
        {
            authSsl = value;
        }

        public bool I()
        {
            return authSsl;
        }

        public bool c()
        {
            return disconnectDataWhenSslComplete;
        }

        public void R(bool value)
        {
            disconnectDataWhenSslComplete = value;
        }

        public bool X()
        {
            return reuseSslSessionInData;
        }

        public void o(bool value)
        {
            reuseSslSessionInData = value;
        }

        public bool a()
        {
            return reuseCommandSslSessionInData;
        }

        public void M(bool value)
        {
            reuseCommandSslSessionInData = value;
        }

        /// <summary>
        /// Maps to ActionReset, which PerformAction refuses with 143 while Ay() holds and otherwise
        /// handles by running Initialize.
        /// </summary>
        public override void tC()
        {
            PerformAction(ActionReset);
        }

        /// <summary>
        /// Has an effect only while another action is running; when idle, PerformAction returns at
        /// once.
        /// </summary>
        public void q()
        {
            PerformAction(ActionAbort);
        }

        public void U()
        {
            PerformAction(ActionAppend);
        }

        /// <summary>
        /// The name is stored as remoteFile before the action runs, so it stays set afterwards. MKD
        /// and RMD below work the same way.
        /// </summary>
        public void J(string file)
        {
            uH(file);
            PerformAction(ActionDelete);
        }

        public void w()
        {
            PerformAction(ActionDownload);
        }

        /// <summary>
        /// Goes through tk to ActionNone, which interrupts a running action with base.tk and closes
        /// the data link, and does nothing when idle.
        /// </summary>
        public override void tQ()
        {
            tk();
        }

        /// <summary>
        /// NLST listing, or MLSD/MLST when those settings are on; entries arrive through v and o.
        /// </summary>
        public void e()
        {
            PerformAction(ActionListDirectory);
        }

        public void g()
        {
            PerformAction(ActionListDirectoryLong);
        }

        public void p()
        {
            PerformAction(ActionLogoff);
        }

        public void R()
        {
            PerformAction(ActionLogon);
        }

        public void z(string directory)
        {
            uH(directory);
            PerformAction(ActionMakeDirectory);
        }

        public void uv(string directory)
        {
            uH(directory);
            PerformAction(ActionRemoveDirectory);
        }

        /// <summary>
        /// Renames the current remoteFile: RNFR uses remoteFile and RNTO uses newName.
        /// </summary>
        public void uu(string newName)
        {
            renameTo = newName;
            PerformAction(ActionRename);
        }

        public void v()
        {
            PerformAction(ActionStoreUnique);
        }

        public void n()
        {
            PerformAction(ActionUpload);
        }

        /// <summary>
        /// A non-null stream clears dcw, the path that PerformAction turns into localFile, so the
        /// stream is used and no local file is opened.
        /// </summary>
        public void uN(RCD stream)
        {
            g(stream);
            if (stream != null)
            {
                dcw = "";
            }
        }

        /// <summary>
        /// Wraps the bytes in an RCj and takes the same path as uN.
        /// </summary>
        public void ue(byte[] data)
        {
            uN(new RCj(data));
        }

        public void ut(RCD stream)
        {
            a(stream);
            if (stream != null)
            {
                dcw = "";
            }
        }

        /// <summary>
        /// Each named branch returns the current value as text when setting.T() holds; otherwise it
        /// stores the value from the setting and the method returns "". Names that match no branch
        /// go to base.QZ.
        /// </summary>
        protected internal override string QZ(RHB setting)
        {
            // "BlockConnectOnPASV" and "ConnectDIFirst" are two names for the same flag, as are
            // "UseClearChannel" and "UseClearCommandChannel" below.
            if (setting.w("BlockConnectOnPASV") || setting.w("ConnectDIFirst"))
            {
                if (setting.T())
                {
                    return BlockConnectOnPasv().ToString() ?? "";
                }
                SetBlockConnectOnPasv(setting.U());
            }
            else if (setting.w("MultilineBanner"))
            {
                if (setting.T())
                {
                    return multilineBanner.ToString() ?? "";
                }
                multilineBanner = setting.U();
            }
            else if (setting.w("FTPProxyType"))
            {
                if (setting.T())
                {
                    return proxyType.ToString() ?? "";
                }
                proxyType = setting.D();
            }
            else if (setting.w("FTPProxyUser"))
            {
                if (setting.T())
                {
                    return proxyUser;
                }
                proxyUser = setting.e();
            }
            else if (setting.w("FTPProxyPassword"))
            {
                if (setting.T())
                {
                    return proxyPassword;
                }
                proxyPassword = setting.e();
            }
            else if (setting.w("PortRange"))
            {
                if (setting.T())
                {
                    return ((ixx)dataConnection).R() ?? "";
                }
                dataConnection.a(setting.e());
            }
            else if (setting.w("PortRangeLastPort"))
            {
                if (setting.T())
                {
                    return ((ixx)dataConnection).M().ToString() ?? "";
                }
                dataConnection.U(setting.D());
            }
            else if (setting.w("UseRemoteHostAddressForPassive"))
            {
                if (setting.T())
                {
                    return useRemoteHostAddressForPassive.ToString() ?? "";
                }
                useRemoteHostAddressForPassive = setting.U();
            }
            else if (setting.w("ActiveModePORTAddress"))
            {
                if (setting.T())
                {
                    return activeModePortAddress ?? "";
                }
                activeModePortAddress = setting.w();
            }
            else if (setting.w("MaxDirEntries"))
            {
                if (setting.T())
                {
                    return maxDirEntries.ToString() ?? "";
                }
                maxDirEntries = setting.D();
            }
            else if (setting.w("UseClearChannel") || setting.w("UseClearCommandChannel"))
            {
                if (setting.T())
                {
                    return B().ToString() ?? "";
                }
                w(setting.U());
            }
            else if (setting.w("UseClearDataChannel"))
            {
                if (setting.T())
                {
                    return o().ToString() ?? "";
                }
                c(setting.U());
            }
            else if (setting.w("IgnorableErrors"))
            {
                if (setting.T())
                {
                    return RHz.wP(ignorableErrors, ",");
                }
                ignorableErrors = RHz.IJ(setting.w(), ",");
            }
            else if (setting.w("IgnoreDISSLHandshakeErrors"))
            {
                // Reading this setting always reports False, and a write stores nothing.
                if (setting.T())
                {
                    return false.ToString() ?? "";
                }
            }
            else if (setting.w("StopSSLBeforeDisconnecting"))
            {
                if (setting.T())
                {
                    return stopSslBeforeDisconnecting.ToString() ?? "";
                }
                stopSslBeforeDisconnecting = setting.U();
            }
            else if (setting.w("SynchronizeDIShutdown"))
            {
                if (setting.T())
                {
                    return I().ToString() ?? "";
                }
                D(setting.U());
            }
            else if (setting.w("DisconnectDIWhenSSLComplete"))
            {
                if (setting.T())
                {
                    return c().ToString() ?? "";
                }
                R(setting.U());
            }
            else if (setting.w("ReuseSSLSessionInDI"))
            {
                if (setting.T())
                {
                    return X().ToString() ?? "";
                }
                o(setting.U());
            }
            else if (setting.w("ReusePISSLSessionInDI"))
            {
                if (setting.T())
                {
                    return a().ToString() ?? "";
                }
                M(setting.U());
            }
            else if (setting.w("UseProtWhenImplicit"))
            {
                if (setting.T())
                {
                    return useProtWhenImplicit.ToString() ?? "";
                }
                useProtWhenImplicit = setting.U();
            }
            else if (setting.w("UseEPSV"))
            {
                if (setting.T())
                {
                    return useEpsv.ToString() ?? "";
                }
                useEpsv = setting.U();
            }
            else if (setting.w("UseEPRT"))
            {
                if (setting.T())
                {
                    return useEprt.ToString() ?? "";
                }
                useEprt = setting.U();
            }
            else if (setting.w("SingleLineCommandResponse"))
            {
                if (setting.T())
                {
                    return singleLineCommandResponse.ToString() ?? "";
                }
                singleLineCommandResponse = setting.U();
            }
            else if (setting.w("DirEntryFormat"))
            {
                if (setting.T())
                {
                    if (dirEntryFormat == null)
                    {
                        return "";
                    }
                    return dirEntryFormat.Y();
                }
                dirEntryFormat = new imA(setting.w());
            }
            else if (setting.w("DirEntryPattern"))
            {
                if (setting.T())
                {
                    return fI();
                }
                uc(setting.w());
            }
            else if (setting.w("IgnoreEntries"))
            {
                if (setting.T())
                {
                    return RHz.wP(ignoreEntries, ",");
                }
                ignoreEntries = RHz.w(setting.w(), ",", true, false);
            }
            else if (setting.w("CheckTotalEntry"))
            {
                if (setting.T())
                {
                    if (!checkTotalEntry)
                    {
                        return "False";
                    }
                    return "True";
                }
                checkTotalEntry = setting.U();
            }
            else if (setting.w("SynchronizeDIEvents"))
            {
                if (setting.T())
                {
                    return synchronizeEvents.ToString() ?? "";
                }
                synchronizeEvents = setting.U();
            }
            else if (setting.w("CalculatePercentDone"))
            {
                if (setting.T())
                {
                    return z().ToString() ?? "";
                }
                uF(setting.U());
            }
            else if (setting.w("PreserveFileTime"))
            {
                if (setting.T())
                {
                    return ft().ToString() ?? "";
                }
                uQ(setting.U());
            }
            else if (setting.w("FileTimeFormat"))
            {
                if (setting.T())
                {
                    return fileTimeFormat;
                }
                fileTimeFormat = setting.w();
            }
            else if (setting.w("UseModeZ"))
            {
                if (setting.T())
                {
                    return fy().ToString() ?? "";
                }
                uG(setting.U());
            }
            else if (setting.w("ModeZCompressionLevel"))
            {
                if (setting.T())
                {
                    return fp().ToString() ?? "";
                }
                uM(setting.D());
            }
            else if (setting.w("DILinger"))
            {
                if (setting.T())
                {
                    return dataConnection.BP().ToString() ?? "";
                }
                dataConnection.hR(setting.U());
            }
            else if (setting.w("DILingerTime"))
            {
                if (setting.T())
                {
                    return dataConnection.BH().ToString() ?? "";
                }
                dataConnection.hE(setting.D());
            }
            else if (setting.w("DIMaxLineLength"))
            {
                if (setting.T())
                {
                    return dataConnection.Bi().ToString() ?? "";
                }
                dataConnection.hp(setting.D());
            }
            else if (setting.w("RealTimeUpload"))
            {
                if (setting.T())
                {
                    return dataConnection.c().ToString() ?? "";
                }
                dataConnection.s(setting.U());
            }
            else if (setting.w("RealTimeUploadAgeLimit"))
            {
                if (setting.T())
                {
                    return dataConnection.R().ToString() ?? "";
                }
                dataConnection.q(setting.D());
            }
            else if (setting.w("MaxTransferRate"))
            {
                if (setting.T())
                {
                    return dataConnection.FT().ToString() ?? "";
                }
                dataConnection.hy(setting.Y());
            }
            else if (setting.w("AppendToLocalFile"))
            {
                if (setting.T())
                {
                    if (!appendToLocalFile)
                    {
                        return "False";
                    }
                    return "True";
                }
                appendToLocalFile = setting.U();
            }
            else if (setting.w("UseMLSD"))
            {
                if (setting.T())
                {
                    if (!useMlsd)
                    {
                        return "False";
                    }
                    return "True";
                }
                useMlsd = setting.U();
            }
            else if (setting.w("UseMLST"))
            {
                if (setting.T())
                {
                    if (!useMlst)
                    {
                        return "False";
                    }
                    return "True";
                }
                useMlst = setting.U();
            }
            else if (setting.w("ActiveModeIP"))
            {
                if (setting.T())
                {
                    return activeModeIp ?? "";
                }
                activeModeIp = setting.w();
            }
            else if (setting.w("DILocalPort"))
            {
                if (setting.T())
                {
                    return dataLocalPort.ToString() ?? "";
                }
                dataLocalPort = setting.D();
            }
            else if (setting.w("VirtualHostName"))
            {
                if (setting.T())
                {
                    return virtualHostName;
                }
                virtualHostName = setting.w();
            }
            else if (setting.w("AutoSelectDataIP"))
            {
                if (setting.T())
                {
                    if (!autoSelectDataIp)
                    {
                        return "False";
                    }
                    return "True";
                }
                autoSelectDataIp = setting.U();
            }
            else if (setting.w("RawDirListData") && setting.T())
            {
                return RHz.Hg(crn);
            }
            else if (setting.w("ApplyFileMaskLocally"))
            {
                if (setting.T())
                {
                    if (!applyFileMaskLocally)
                    {
                        return "False";
                    }
                    return "True";
                }
                applyFileMaskLocally = setting.U();
            }
            else
            {
                return base.QZ(setting);
            }
            // Every matched write, and the ignored write above, returns "".
            return "";
        }

        /// <summary>
        /// After the base stores the local file path, a non-empty dcw clears dcv. Setting a path
        /// therefore replaces an upload stream, the mirror of uN.
        /// </summary>
        public override void kx(string aa)
        {
            base.kx(aa);
            if (dcw.Length != 0)
            {
                dcv = null;
            }
        }

        public bool z()
        {
            return calculatePercentDone;
        }

        public void uF(bool value)
        {
            calculatePercentDone = value;
        }

        public bool ft()
        {
            return preserveFileTime;
        }

        public void uQ(bool value)
        {
            preserveFileTime = value;
        }

        private bool BlockConnectOnPasv()
        {
            return blockConnectOnPasv;
        }

        private void SetBlockConnectOnPasv(bool value)
        {
            blockConnectOnPasv = value;
        }

        /// <summary>
        /// Timeout-style values are set under the shared lock on the data connection and the
        /// control connection, so a transfer in progress sees both change together; kO skips the
        /// data connection when it is null.
        /// </summary>
        public override void kO(int aa)
        {
            lock (((RHH)this).r)
            {
                if (dataConnection != null)
                {
                    dataConnection.kO(aa);
                }
                base.kO(aa);
            }
        }

        /// <summary>
        /// Unlike kO, ki and kb call the data connection without a null check; Initialize always
        /// creates it first.
        /// </summary>
        public override void ki(int aa)
        {
            lock (((RHH)this).r)
            {
                base.ki(aa);
                dataConnection.ki(aa);
            }
        }

        public override void kb(int aa)
        {
            lock (((RHH)this).r)
            {
                base.kb(aa);
                dataConnection.kb(aa);
            }
        }

        /// <summary>
        /// Restores defaults for everything except the session flags Initialize sets itself
        /// (passive, overwrite, lh and the like). The listing regexes and the entry collection are
        /// rebuilt, so earlier entries are dropped.
        /// </summary>
        private void ResetProperties()
        {
            user = password = account = dcw = remotePath = remoteFile = "";
            calculatePercentDone = true;
            preserveFileTime = false;
            useClearCommandChannel = false;
            useClearDataChannel = false;
            stopSslBeforeDisconnecting = false;
            disconnectDataWhenSslComplete = false;
            reuseSslSessionInData = true;
            reuseCommandSslSessionInData = true;
            command = "";
            startByte = "0";
            ignoreEntries = new string[0];
            ignorableErrors = new string[0];
            multilineBanner = false;
            proxyUser = "";
            proxyPassword = "";
            proxyType = 0;
            renameTo = "";
            responseRead = false;
            appendToLocalFile = false;
            activeModePortAddress = "";
            maxDirEntries = -1;
            fileTimeFormat = "M/d/yyyy hh:mm:ss tt";
            activeModeIp = "";
            dirEntryFormat = null;
            customListRegex = null;
            dirEntryPattern = "";
            sizeGroup = -1;
            timeGroup = -1;
            nameGroup = -1;
            dirGroup = -1;
            dirGroupValue = "";
            unixListRegex = new RBT(UnixListPattern, 5);
            windowsListRegex = new RBT(WindowsListPattern, 5);
            vosListRegex = new RBT(VosListPattern, 5);
            synchronizeEvents = true;
            dirEntries = new RCi();
            useModeZ = false;
            compressionLevel = 7;
            useMlsd = false;
            useMlst = false;
            checkTotalEntry = true;
            multilineResponse = "";
            virtualHostName = "";
            dataLocalPort = 0;
            applyFileMaskLocally = false;
        }

        public void uw(bool value)
        {
            overwrite = value;
        }

        public bool fo()
        {
            return overwrite;
        }

        public string fI()
        {
            return dirEntryPattern;
        }

        /// <summary>
        /// The pattern is "name,size,time,dir[=value]|regex". For example
        /// "4,2,3,1=d|(\S)\s+(\d+)\s+(\S+)\s+(.*)" reads the name from group 4 and the size from
        /// group 2, and marks a directory when group 1 equals "d". Null or empty removes the custom
        /// regex.
        /// </summary>
        public void uc(string pattern)
        {
            if (pattern == null || pattern.Length == 0)
            {
                customListRegex = null;
            }
            else
            {
                int separator = pattern.IndexOf("|", StringComparison.Ordinal);
                // A missing field or a non-number throws here; group fields already assigned keep
                // their new values, and dirEntryPattern is left as it was.
                string[] groups = RHz.NB(RHz.Nv(pattern, 0, separator), ",", true);
                nameGroup = int.Parse(groups[0]);
                sizeGroup = int.Parse(groups[1]);
                timeGroup = int.Parse(groups[2]);
                string[] dirSpec = RHz.NB(groups[3], "=", true);
                dirGroup = int.Parse(dirSpec[0]);
                dirGroupValue = "";
                if (dirSpec.Length > 1)
                {
                    dirGroupValue = dirSpec[1];
                }
                // The regex is the text after the first '|', so further '|' characters belong to
                // the expression.
                customListRegex = new RBT(RHz.IM(pattern, separator + 1), 5);
            }
            dirEntryPattern = pattern;
        }

        /// <summary>
        /// Swaps remoteFile for the probed name and puts the previous name back in finally, even
        /// when fj fails.
        /// </summary>
        public bool uS(string file)
        {
            string previousFile = fa();
            uH(file);
            try
            {
                return fj();
            }
            finally
            {
                uH(previousFile);
            }
        }

        /// <summary>
        /// Reports whether a listing of remoteFile returns any entry. It logs on when Ay() is false
        /// and lifts the maxDirEntries cap so that a cap of 0 cannot hide a match. Any exception
        /// gives false.
        /// </summary>
        public bool fj()
        {
            if (!Ay())
            {
                R();
            }
            // The cap is restored in finally, together with an empty entry list, so calling this
            // discards the caller's previous listing.
            int previousMax = maxDirEntries;
            maxDirEntries = -1;
            try
            {
                ((iGH)this).p();
                e();
                return dirEntries.T() > 0;
            }
            catch (Exception)
            {
            }
            finally
            {
                // kZ(null) runs before returning so a failed probe leaves no error behind.
                kZ(null);
                dirEntries.Clear();
                maxDirEntries = previousMax;
            }
            return false;
        }

        //Writes a command to the server.
        private void SendCommand(string name)
        {
            // The overloads default to acceptPreliminary false and readResponse true, so each
            // returns only after a final 2xx–5xx reply has been read.
            SendCommand(name, null, false, true);
        }

        private void SendCommand(string name, string argument)
        {
            SendCommand(name, argument, false, true);
        }

        private void SendCommand(string name, string argument, bool acceptPreliminary)
        {
            SendCommand(name, argument, acceptPreliminary, true);
        }

        private void SendCommand(string name, string argument, bool acceptPreliminary, bool readResponse)
        {
            // CR or LF in the argument would end the command line early and send the rest as
            // another command, so both are rejected with GM before anything is written.
            if (argument != null && (argument.IndexOf('\r') >= 0 || argument.IndexOf('\n') >= 0))
            {
                throw new RBi(GM, "Invalid character in command argument.");
            }
            string line = name;
            if (argument != null && argument.Length > 0)
            {
                line = line + " " + argument;
            }
            // When Wi() holds, a PASS command is logged with one '*' per password character, so
            // the trace shows the length but not the text.
            string trace = line;
            if (Wi() && name.Equals("PASS"))
            {
                trace = name + " ";
                for (int i = 0; i < argument.Length; i++)
                {
                    trace += "*";
                }
            }
            WA(0, trace);
            // Cleared before writing, so if readResponse is false the reply is still marked as
            // pending and PerformAction reads it during cleanup.
            responseRead = false;
            X(line + RHH.d);
            if (readResponse)
            {
                ReadResponse(acceptPreliminary);
            }
        }

        protected internal override string EA(byte[] aa, int ab, int ac)
        {
            return ((RHH)this).u.J(aa, ab, ac);
        }

        //Reads the server response.
        private void ReadResponse(bool acceptPreliminary)
        {
            ReadResponse(acceptPreliminary, true);
        }

        /// <summary>
        /// Reads reply lines until one ends the reply, and throws the resulting RBi only if
        /// throwOnError still holds at the end.
        /// </summary>
        private void ReadResponse(bool acceptPreliminary, bool throwOnError)
        {
            char[] multilineCode = new char[5];
            bool done = false;
            RBi error = null;
            while (!done)
            {
                WS();
                WA(1, dcu);
                // Empty lines are skipped, which also keeps the dcu[0] and dcu[3] reads below off
                // blank input.
                if (dcu.Length == 0)
                {
                    continue;
                }
                // An "xyz-" line opens a multiline reply: multilineCode keeps its three digits and
                // the loop goes on. Later lines without that same code followed by a space are
                // appended to multilineResponse. For "211-Features", " MDTM", "211 End", the body
                // is " MDTM" plus RHH.d, and "211 End" is classified.
                if (multilineCode[0] == 0)
                {
                    if (dcu.Length > 3 && dcu[3] == '-')
                    {
                        multilineCode[0] = dcu[0];
                        multilineCode[1] = dcu[1];
                        multilineCode[2] = dcu[2];
                        multilineCode[3] = ' ';
                        multilineCode[4] = '\0';
                        multilineResponse = "";
                        continue;
                    }
                }
                else if (multilineCode[0] != dcu[0] || multilineCode[1] != dcu[1] || multilineCode[2] != dcu[2] || dcu[3] != 0 && multilineCode[3] != dcu[3])
                {
                    // Body lines are stored with RHH.d terminators; the MLST branch of the listing
                    // actions removes the last one.
                    multilineResponse = multilineResponse + dcu + RHH.d;
                    continue;
                }
                else
                {
                    // The closing line of a block resets multilineCode and falls through, so the
                    // switch classifies it like a single-line reply.
                    multilineCode[0] = '\0';
                }
                switch (dcu[0])
                {
                    // 1xx is preliminary: dataConnection.I() is called and, unless
                    // acceptPreliminary is set, the loop goes on to the final reply.
                    case '1':
                        dataConnection.I();
                        if (acceptPreliminary)
                        {
                            done = true;
                        }
                        break;
                    case '2':
                    case '3':
                        done = true;
                        break;
                    // On 4xx or 5xx the data connection is drained while BO() holds and then
                    // closed, so a failed transfer leaves no open data link. v(0) runs only when
                    // the data connection's Ay() is false.
                    case '4':
                    case '5':
                        while (dataConnection.BO())
                        {
                            ((iGH)dataConnection).p();
                        }
                        dataConnection.L(false, false);
                        if (!dataConnection.Ay())
                        {
                            dataConnection.v(0);
                        }
                        // A listed code such as "550" in ignorableErrors sets throwOnError to
                        // false, so that failure neither throws here nor later.
                        string code = RHz.Nv(dcu, 0, 3);
                        object[] ignorable = ignorableErrors;
                        if (RHz.Iy(ignorable, code))
                        {
                            throwOnError = false;
                        }
                        if (throwOnError)
                        {
                            error = new RBi(141, "FTP protocol error: " + dcu);
                        }
                        done = true;
                        break;
                    // Any other first character, including a letter in a malformed reply, ends the
                    // read with an "Unexpected server response" error.
                    default:
                        if (throwOnError)
                        {
                            error = new RBi(141, "Unexpected server response: " + dcu);
                        }
                        done = true;
                        break;
                }
            }
            // Marked as read before throwing, so PerformAction's cleanup does not try to read this
            // reply a second time.
            responseRead = true;
            if (throwOnError && error != null)
            {
                throw error;
            }
        }

        //Sets the FTP username to use to login.
        public void uA(string value)
        {
            user = value != null ? value : "";
        }

        public string fc()
        {
            return user;
        }

        //Sets the FTP password to use to login.
        public void uR(string value)
        {
            password = value != null ? value : "";
        }

        public string fS()
        {
            return password;
        }

        //Sets the FTP account to use to login.
        public void ub(string value)
        {
            account = value != null ? value : "";
        }

        public string fk()
        {
            return account;
        }

        //Sets the remote directory to change to when connected to the server.
        public void ui(string value)
        {
            // Refused with 143 while an action is running, because setting a path can send CWD
            // right away.
            if (currentAction != ActionNone)
            {
                throw new RBi(143, "Busy performing current action.");
            }
            if (value == null)
            {
                value = "";
            }
            remotePath = value;
            // When Ay() holds, the change is sent at once through ActionChangeDirectory, which
            // uses CDUP for ".." and clears the stored entries; otherwise it happens at the next
            // logon.
            if (Ay())
            {
                PerformAction(ActionChangeDirectory);
            }
        }

        /// <summary>
        /// When Ay() holds, sends PWD and keeps the text between the first two double quotes of the
        /// reply; a reply like 257 "/pub" is current gives "/pub". Otherwise returns the path last
        /// set.
        /// </summary>
        public string fX()
        {
            if (Ay())
            {
                remotePath = "";
                SendCommand("PWD");
                int start = 0;
                // The first loop leaves start just after the first quote, or at the end when there
                // is none; the second stops at the next quote or the end.
                while (start < dcu.Length)
                {
                    if (dcu[start++] == '"')
                    {
                        break;
                    }
                }
                int end = start;
                for (; end < dcu.Length; end++)
                {
                    if (dcu[end] == '"')
                    {
                        break;
                    }
                }
                remotePath = RHz.Nv(dcu, start, end);
            }
            return remotePath;
        }

        public void uH(string value)
        {
            remoteFile = value != null ? value : "";
        }

        public string fa()
        {
            return remoteFile;
        }

        /// <summary>
        /// Expects an MDTM time of 14 digits, optionally followed by '.' and a fraction, which
        /// RHz.Hw turns into milliseconds. If that conversion fails, milliseconds stays 0.
        /// </summary>
        private string FormatFileTime(string value)
        {
            int milliseconds = 0;
            int dot = value.IndexOf('.');
            DateTime time;
            if (dot > 0)
            {
                string fraction = RHz.IM(value, dot + 1);
                try
                {
                    milliseconds = (int)RHz.Hw(fraction);
                }
                catch (Exception)
                {
                }
                value = RHz.Nv(value, 0, dot);
            }
            // Fixed offsets: year 0–3, month 4–5, day 6–7, hour 8–9, minute 10–11, and seconds
            // from 12 to the end. Shorter or non-numeric text throws, which fq turns into "".
            time = new DateTime(int.Parse(value.Substring(0, 4)), int.Parse(value.Substring(4, 2)), int.Parse(value.Substring(6, 2)), int.Parse(value.Substring(8, 2)), int.Parse(value.Substring(10, 2)), int.Parse(value.Substring(12)), milliseconds);
            // The new DateTime has Kind Unspecified, which ToLocalTime treats as UTC, so the reply
            // is read as a UTC time and shown in local time.
            return iGj.B(time.ToLocalTime(), fileTimeFormat);
        }

        //Retrieves the last modification time of a file on the FTP server.
        public string fq()
        {
            // The non-throwing variant: any failure in fd returns "".
            try
            {
                return fd();
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Runs MDTM on remoteFile and removes the first four characters of the reply, its code and
        /// a space, before formatting.
        /// </summary>
        public string fd()
        {
            PerformAction(ActionGetFileTime);
            string time = RHz.IM(dcu, 4);
            if (fileTimeFormat != null && fileTimeFormat.Length > 0)
            {
                return FormatFileTime(time);
            }
            return time;
        }

        /// <summary>
        /// Returns 0 whenever fw fails, so 0 can mean an empty file or a failure.
        /// </summary>
        public long fU()
        {
            try
            {
                return fw();
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Sends SIZE on remoteFile and parses the reply after its four-character code prefix; a
        /// non-numeric reply throws.
        /// </summary>
        public long fw()
        {
            PerformAction(ActionGetFileSize);
            return long.Parse(RHz.IM(dcu, 4));
        }

        public void uk(bool value)
        {
            passive = value;
        }

        public bool fe()
        {
            return passive;
        }

        //Sets the mode in which to perform the upload or download.
        public void ux(int mode)
        {
            if (Ay())
            {
                if (mode == 1)
                {
                    PerformAction(ActionTypeAscii);
                }
                else if (mode == 2)
                {
                    PerformAction(ActionTypeBinary);
                }
            }
            lh = mode;
        }

        public int fg()
        {
            return lh;
        }

        /// <summary>
        /// When Ay() holds, MODE Z or MODE S is sent at once; the flag is stored after, so a failed
        /// command throws and leaves the old value.
        /// </summary>
        public void uG(bool value)
        {
            if (Ay())
            {
                PerformAction(value ? ActionModeZ : ActionModeStream);
            }
            useModeZ = value;
        }

        public bool fy()
        {
            return useModeZ;
        }

        //Sets the compression level to use in the Z mode.
        public void uM(int value)
        {
            // Stored before the command is sent, because ActionCompressionLevel reads
            // compressionLevel for its argument.
            compressionLevel = value;
            if (Ay())
            {
                PerformAction(ActionCompressionLevel);
            }
        }

        public int fp()
        {
            return compressionLevel;
        }

        public string fR()
        {
            return startByte;
        }

        //Sets the offset from the beginning of the remote file at which to begin the next upload or download.
        public void uJ(string value)
        {
            // Null or empty is stored as "0", so PerformAction's parse always has a number to read
            // and sends no REST.
            startByte = value == null || value.Length == 0 ? "0" : value;
        }

        /// <summary>
        /// Active only when base.q() is non-empty. It derives the data port and names the data
        /// connection's log file after it. In passive mode the port comes in directly; in active
        /// mode it is parsed from the EPRT or PORT argument, and a malformed argument returns
        /// without naming any file.
        /// </summary>
        private void SetDataLogFile(int port, string portArgument, bool extended)
        {
            if (base.q().Length > 0)
            {
                if (!RHz.Lx(portArgument))
                {
                    // For EPRT, the fourth '|'-separated field is the port, as in "|1|addr|5001|".
                    if (extended)
                    {
                        string[] parts = RHz.w(portArgument, "|", true, true);
                        if (parts.Length < 4)
                        {
                            return;
                        }
                        try
                        {
                            port = int.Parse(parts[3]);
                        }
                        catch (FormatException)
                        {
                            return;
                        }
                    }
                    else
                    {
                        // For PORT "h1,h2,h3,h4,p1,p2" the port is p1*256+p2, starting from the 0
                        // the active caller passes: p1=19 and p2=137 give 19*256+137=5001.
                        string[] parts = RHz.NB(portArgument, ",", true);
                        if (parts.Length < 6)
                        {
                            return;
                        }
                        try
                        {
                            for (int i = 0; i < 2; i++)
                            {
                                port *= 256;
                                port += int.Parse(parts[4 + i]);
                            }
                        }
                        catch (FormatException)
                        {
                            return;
                        }
                    }
                }
                int dot = base.q().LastIndexOf(".", StringComparison.Ordinal);
                if (dot > 0)
                {
                    ((iGH)dataConnection).R(RHz.Nv(base.q(), 0, dot) + "_" + port.ToString() + "_" + RBH.B().ToString() + RHz.IM(base.q(), dot));
                    return;
                }
                ((iGH)dataConnection).R(base.q() + "_" + port.ToString() + "_" + RBH.B().ToString());
            }
        }

        /// <summary>
        /// Callers set the data connection mode with v before calling. The method resets the data
        /// link, copies SSL and network settings from the control connection, then negotiates
        /// passive or active mode. Any failure sets mode 0 and is rethrown wrapped in RBi.
        /// </summary>
        private void OpenDataConnection()
        {
            // The previous data link is closed and the loop then waits until Bj() holds, pumping
            // this connection with p() and kk(20) in between.
            dataConnection.hN("");
            dataConnection.L(false, false);
            while (!dataConnection.Bj())
            {
                ((iGH)this).p();
                dataConnection.kk(20);
            }
            dataConnection.tE();
            // The data channel gets no SSL when sx() equals SslStartNone or the clear data channel
            // is requested. Otherwise it starts SSL explicitly with the control connection's
            // certificates, flags and algorithm list, so both channels negotiate alike.
            if (sx() == SslStartNone || useClearDataChannel)
            {
                dataConnection.Jm(SslStartNone);
            }
            else
            {
                dataConnection.Jm(SslStartExplicit);
                dataConnection.Ju(sY());
                dataConnection.dl(AF());
                dataConnection.dC(At());
                dataConnection.Jy(BL());
                dataConnection.JZ(sz());
                dataConnection.Pj(this.Al());
                dataConnection.Jf(this);
                dataConnection.M("SSLSecurityFlags=" + M("SSLSecurityFlags"));
                dataConnection.M("SSLAlgorithmList=" + M("SSLAlgorithmList"));
                dataConnection.f(((iVw)this).K());
                dataConnection.p(Y());
                dataConnection.JJ(sF());
                dataConnection.Jh(sT());
                dataConnection.JT(sV());
                dataConnection.T(this.T());
            }
            dataConnection.JR(true);
            dataConnection.K(((iVw)this).M());
            // EPSV/EPRT come from the settings but are forced on when sn() holds, which also sets
            // Ji(true) on the data connection and selects protocol 2 with a zone-free address in
            // EPRT.
            bool extendedPassive = useEpsv;
            bool extendedActive = useEprt;
            if (sn())
            {
                extendedPassive = extendedActive = true;
                dataConnection.Ji(true);
            }
            // When dea is non-empty, the data connection binds to the same local address as the
            // control connection.
            if (!RHz.Lx(dea))
            {
                dataConnection.dt(this.AA());
            }
            // The Mode Z flag and level, the local port and the kO value are copied on every open,
            // so changes made between transfers take effect.
            dataConnection.M(useModeZ, compressionLevel);
            dataConnection.dW(dataLocalPort);
            dataConnection.kO(tO());
            try
            {
                // Passive mode: the server picks the address, and this side connects after parsing
                // the 22x reply.
                if (passive)
                {
                    if (extendedPassive)
                    {
                        SendCommand("EPSV");
                    }
                    else
                    {
                        SendCommand("PASV");
                    }
                    // Only a reply starting "22" is parsed; any other 2xx or 3xx reply produces an
                    // FG warning and no connection, without throwing. ReadResponse has already
                    // thrown on 4xx and 5xx.
                    if (dcu[0] == '2' && dcu[1] == '2')
                    {
                        // dei is cloned so the data connection gets its own copy; if cloning
                        // throws, the data connection keeps whatever it had.
                        if (dei == null)
                        {
                            dataConnection.hi(null);
                        }
                        else
                        {
                            try
                            {
                                dataConnection.hi((ime)dei.Clone());
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // The address text is taken between '(' and ')'. PASV replies without
                        // parentheses start after the four-character code and are trimmed to the
                        // outermost digits, so "227 =h1,h2,h3,h4,p1,p2" still yields the six
                        // numbers.
                        int start = dcu.IndexOf("(", StringComparison.Ordinal) + 1;
                        int end = dcu.IndexOf(")", start, StringComparison.Ordinal);
                        if (!extendedPassive)
                        {
                            if (start == 0)
                            {
                                start = 4;
                            }
                            if (end == -1)
                            {
                                end = dcu.Length;
                            }
                            while (start < dcu.Length && !char.IsDigit(dcu[start]))
                            {
                                start++;
                            }
                            while (end > start && !char.IsDigit(dcu[end - 1]))
                            {
                                end--;
                            }
                        }
                        string reply = RHz.Nv(dcu, start, end);
                        int port = 0;
                        string host = "";
                        // EPSV replies look like "(|||6446|)": the fourth field is the port, and
                        // the control host from Bu() is used unless the second field is non-empty,
                        // in which case the third field is the host.
                        if (extendedPassive)
                        {
                            string[] parts = RHz.w(reply, "|", true, true);
                            if (parts.Length < 4)
                            {
                                throw new RBi(141, "FTP protocol error: invalid server response to EPSV command.");
                            }
                            if (parts[1].Length > 0)
                            {
                                host = parts[2];
                            }
                            else
                            {
                                host = Bu();
                            }
                            try
                            {
                                port = int.Parse(parts[3]);
                            }
                            catch (FormatException ex)
                            {
                                throw new RBi(141, "FTP protocol error: cannot parse port (" + RBi.U(ex) + ").");
                            }
                        }
                        else
                        {
                            // PASV needs at least six comma-separated numbers; the first four form
                            // the host and the last two the port, as in SetDataLogFile.
                            string[] parts = RHz.NB(reply, ",", true);
                            if (parts.Length < 6)
                            {
                                throw new RBi(141, "FTP protocol error: invalid server response to PASV command.");
                            }
                            try
                            {
                                for (int i = 0; i < 2; i++)
                                {
                                    port *= 256;
                                    port += int.Parse(parts[4 + i]);
                                }
                            }
                            catch (FormatException ex)
                            {
                                throw new RBi(141, "FTP protocol error: cannot parse port (" + RBi.U(ex) + ").");
                            }
                            // autoSelectDataIp takes precedence: it replaces private PASV
                            // addresses with the control host. useRemoteHostAddressForPassive
                            // matters only when it is off, and forces the control host in all
                            // cases.
                            if (autoSelectDataIp)
                            {
                                host = SelectPassiveAddress(Bu(), RHz.g(".", parts, 0, 4));
                            }
                            else if (useRemoteHostAddressForPassive)
                            {
                                host = Bu();
                            }
                            else
                            {
                                host = RHz.g(".", parts, 0, 4);
                            }
                        }
                        // hN is set to Bu() only when sK() and the session-reuse setting hold and
                        // the chosen host equals Bn() while Bu() differs from Bn().
                        if (dataConnection.sK() && a() && host.Equals(Bn()) && !Bu().Equals(Bn()))
                        {
                            dataConnection.hN(Bu());
                        }
                        dataConnection.ku(host);
                        dataConnection.hK(port);
                        SetDataLogFile(port, null, false);
                        // If connecting with a bound local interface fails, a warning is raised
                        // and the connection is retried unbound after dt(""); a second failure
                        // reaches the outer catch.
                        try
                        {
                            dataConnection.X();
                        }
                        catch (RBi ex)
                        {
                            FG(ex.U(), "Could not open a connection bound to a specific interface, trying INADDR_ANY.");
                            dataConnection.dt("");
                            dataConnection.X();
                        }
                        // With blockConnectOnPasv the method waits until the data connection's
                        // Ay() holds, so the transfer command goes out only after the data link is
                        // up.
                        if (blockConnectOnPasv)
                        {
                            while (!dataConnection.Ay())
                            {
                                ((iGH)this).p();
                            }
                        }
                    }
                    else
                    {
                        FG(141, "Unexpected server reply.");
                    }
                }
                else
                {
                    // Active mode: the data connection listens, and the server is told where to
                    // connect with PORT or EPRT.
                    dataConnection.kj(true);
                    // A configured ActiveModePORTAddress is sent exactly as given. Otherwise the
                    // argument is built from the listener's local port and either activeModeIp or
                    // the bound local address.
                    string portArgument = activeModePortAddress;
                    if (portArgument == null || portArgument.Length == 0)
                    {
                        int localPort = dataConnection.AN();
                        string localAddress = RHz.Lx(activeModeIp) ? dataConnection.AA() : activeModeIp;
                        // EPRT takes "|proto|address|port|", with protocol 1 or, when sn() holds,
                        // protocol 2 and any "%zone" suffix removed from the address.
                        if (extendedActive)
                        {
                            int protocol = 1;
                            if (sn())
                            {
                                protocol = 2;
                                int zone = localAddress.IndexOf("%", StringComparison.Ordinal);
                                if (zone > -1)
                                {
                                    localAddress = RHz.Nv(localAddress, 0, zone);
                                }
                            }
                            portArgument = "|" + protocol.ToString() + "|" + localAddress + "|" + localPort.ToString() + "|";
                        }
                        else
                        {
                            // PORT takes the address octets joined by commas plus port/256 and
                            // port%256: port 5001 on a.b.c.d becomes "a,b,c,d,19,137".
                            string[] octets = RHz.NB(localAddress, ".", true);
                            portArgument = RHz.Iu(",", octets) + "," + (localPort / 256).ToString() + "," + (localPort % 256).ToString();
                        }
                    }
                    // Called with port 0 because SetDataLogFile works out the port from the
                    // argument itself.
                    SetDataLogFile(0, portArgument, extendedActive);
                    if (extendedActive)
                    {
                        SendCommand("EPRT", portArgument);
                    }
                    else
                    {
                        SendCommand("PORT", portArgument);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any negotiation failure sets the data connection back to mode 0 before the error
                // is rethrown, so no half-configured transfer stays active.
                dataConnection.v(0);
                throw new RBi(ex);
            }
        }

        /// <summary>
        /// After the base step, when called on cjn with events waiting, the queued events are
        /// delivered with L(). This is what releases threads blocked in WaitForQueuedEvents.
        /// </summary>
        internal override void kk(int aa)
        {
            try
            {
                base.kk(aa);
            }
            finally
            {
                // Runs in finally, so queued events are still delivered when base.kk throws.
                if ((object)RBR.X() == (object)cjn && !eventQueue.J())
                {
                    eventQueue.L();
                }
            }
        }

        /// <summary>
        /// Blocks a thread other than cjn until eventQueue.J() holds, calling RBR.f on the shared
        /// object r in steps of 20 and calling RBR.s before and after the loop.
        /// </summary>
        private void WaitForQueuedEvents()
        {
            lock (((RHH)this).r)
            {
                RBR.s(((RHH)this).r);
                while (!eventQueue.J())
                {
                    RBR.f(((RHH)this).r, 20);
                }
                RBR.s(((RHH)this).r);
            }
        }

        //Converts the address returned by PASV to the control connection address when it is a private one.
        private string SelectPassiveAddress(string controlAddress, string passiveAddress)
        {
            // The same address, or a PASV address in 10.x, 172.16–172.31 or 192.168.x, is replaced
            // with the control host. A first octet of 172 with second 20 is replaced; with second
            // 32 it is kept.
            if (controlAddress.Equals(passiveAddress))
            {
                return controlAddress;
            }
            // Assumes a dotted address with at least two parts, since octets[0] and octets[1] are
            // read without a length check.
            string[] octets = RHz.NB(passiveAddress, ".", true);
            int first = RHz.xs(octets[0]);
            int second = RHz.xs(octets[1]);
            if (first == 10 || (first == 172 && second > 15 && second < 32 || first == 192 && second == 168))
            {
                return controlAddress;
            }
            return passiveAddress;
        }

        internal override void Wl()
        {
            Hc = 3;
        }

        /// <summary>
        /// Opens the session in the order sx() requires, after WG(). SSL starts before the greeting
        /// for modes 1 and 0 on a port other than Sf, or after the greeting with AUTH for mode 2
        /// and for mode 0 on port Sf. The greeting is read exactly once, and HOST is sent at most
        /// once.
        /// </summary>
        private void StartSession()
        {
            WG();
            bool greetingRead = false;
            bool hostSent = false;
            switch (sx())
            {
                // Mode 0 on port Sf is handled like mode 2, sending AUTH after the greeting; on
                // any other port sP() runs immediately, before the greeting is read.
                case 0:
                    if (Be() == Sf)
                    {
                        goto case 2;
                    }
                    sP();
                    break;
                // AUTH TLS (or AUTH SSL when authSsl is set) follows the greeting. With TLS, HOST
                // and Login run right after sP(), and PBSZ 0/PROT P protect the data channel
                // unless it is meant to stay clear.
                case 2:
                    ReadResponse(false);
                    greetingRead = true;
                    SendCommand("AUTH", authSsl ? "SSL" : "TLS");
                    sP();
                    // With AUTH SSL, no login happens here; loggedIn stays false and the logon
                    // step calls Login afterwards.
                    if (!authSsl)
                    {
                        if (!RHz.Lx(virtualHostName))
                        {
                            SendCommand("HOST", virtualHostName);
                            hostSent = true;
                        }
                        Login();
                        if (!useClearDataChannel)
                        {
                            SendCommand("PBSZ 0");
                            SendCommand("PROT P");
                        }
                    }
                    break;
                // Mode 1 calls sP() before reading the greeting; mode 3 does nothing extra.
                case 1:
                    sP();
                    break;
                case 3:
                    break;
            }
            // Modes 0, 1 and 3 read the greeting here, after any SSL start.
            if (!greetingRead)
            {
                ReadResponse(false);
            }
            // HOST is sent here only if the AUTH TLS path has not already sent it.
            if (!hostSent && !RHz.Lx(virtualHostName))
            {
                SendCommand("HOST", virtualHostName);
            }
        }

        /// <summary>
        /// Sends USER and reads its reply without ReadResponse, so Login can handle a leftover
        /// banner itself. It then sends PASS, the proxy credentials when proxyType is 1, and ACCT,
        /// and finally marks the session logged in.
        /// </summary>
        private void Login()
        {
            if (user.Length > 0)
            {
                // readResponse is false, so the loop below reads the USER reply.
                SendCommand("USER", user, false, false);
                // Blank lines are skipped; with multilineBanner, so are lines that do not start
                // with a digit.
                do
                {
                    WS();
                    dA(false);
                    WA(1, dcu);
                } while (dcu.Length == 0 || (multilineBanner && !char.IsDigit(dcu[0])));
                // A "220-" line here is still the greeting, not the USER reply. USER is sent again
                // with the proxy user, or the part of user before '@': "u@host" is sent as "USER
                // u".
                if (dcu.StartsWith("220-", StringComparison.Ordinal))
                {
                    string loginUser = proxyUser;
                    if (loginUser.Length == 0)
                    {
                        int at = user.IndexOf("@", StringComparison.Ordinal);
                        if (at > -1)
                        {
                            loginUser = RHz.Nv(user, 0, at);
                        }
                        else
                        {
                            loginUser = user;
                        }
                    }
                    SendCommand("USER", loginUser, false, true);
                }
                else if (dcu[3] == '-')
                {
                    // A multiline USER reply is consumed up to its closing line by ReadResponse.
                    ReadResponse(false);
                }
                else
                {
                    // A single-line USER reply has been fully read, so it is marked as read for
                    // PerformAction.
                    responseRead = true;
                }
            }
            // PASS is sent when a password is set, or, with an empty argument, when the USER reply
            // was 331.
            if (password.Length > 0 || dcu.StartsWith("331", StringComparison.Ordinal))
            {
                SendCommand("PASS", password);
            }
            // With proxyType 1, a second USER/PASS pair with the proxy credentials follows the
            // main login.
            if (proxyType == 1 && proxyUser.Length > 0)
            {
                SendCommand("USER", proxyUser, false, true);
                if (proxyPassword.Length > 0)
                {
                    SendCommand("PASS", proxyPassword);
                }
            }
            // ACCT is sent only for a non-empty account; any 4xx/5xx reply throws from SendCommand
            // before loggedIn is set.
            if (account.Length > 0)
            {
                SendCommand("ACCT", account);
            }
            loggedIn = true;
        }

        /// <summary>
        /// A true argument connects and starts the session only when Ay() is false, so a second
        /// call does nothing; a false argument disconnects through the base and closes the data
        /// link.
        /// </summary>
        public override void kH(bool aa)
        {
            if (aa)
            {
                if (!Ay())
                {
                    WA(2, "Connecting to FTP server at " + Bu() + ":" + Be().ToString() + ".");
                    Py(true);
                    StartSession();
                }
            }
            else
            {
                base.kH(aa);
                dataConnection.L(false, false);
            }
        }

        /// <summary>
        /// A null command is stored as "", so ActionCommand just reads one pending reply.
        /// </summary>
        public void uy(string value)
        {
            command = value != null ? value : "";
            PerformAction(ActionCommand);
        }

        /// <summary>
        /// Runs ActionNone, which interrupts a running action and does nothing when idle.
        /// </summary>
        internal override void tk()
        {
            PerformAction(ActionNone);
        }

        //Returns true if there is no action running.
        public bool fn()
        {
            return currentAction == ActionNone;
        }

        public int fz()
        {
            return currentAction;
        }

        /// <summary>
        /// Any id can be passed; an id with no switch case still gets the auto-logon step and the
        /// full cleanup.
        /// </summary>
        public void uz(int action)
        {
            PerformAction(action);
        }

        /// <summary>
        /// ".." becomes CDUP; any other path is sent with CWD.
        /// </summary>
        private void ChangeToRemotePath()
        {
            if (remotePath.Equals(".."))
            {
                SendCommand("CDUP");
            }
            else
            {
                SendCommand("CWD", remotePath);
            }
            // Cleared only after the directory change succeeded, because a failing reply throws
            // first and keeps the old entries.
            dirEntries.Clear();
        }

        /// <summary>
        /// Runs in phases: start checks under the lock, auto-logon, option parsing, the command
        /// sequence under the lock, then cleanup. Cleanup drains the data connection, closes owned
        /// streams, may preserve file times, reads a pending reply and always returns currentAction
        /// to ActionNone. The collected error goes to kZ at the end.
        /// </summary>
        private void PerformAction(int action)
        {
            object syncRoot = ((RHH)this).r;
            bool lockTaken = false;
            try
            {
                // Monitor.Enter with lockTaken releases the lock only if it was acquired, even
                // when Enter itself throws.
                System.Threading.Monitor.Enter(syncRoot, ref lockTaken);
                // An action is already running: only abort and interrupt are accepted; any other
                // request throws 143.
                if (currentAction != ActionNone)
                {
                    if (action != ActionAbort && action != ActionNone)
                    {
                        throw new RBi(143, "Busy performing current action.");
                    }
                    // Only a real abort waits for the running action to finish; an interrupt
                    // returns right away.
                    bool waitForIdle = action == ActionAbort;
                    bool abortSent = false;
                    // The byte sequence goes out through hv after ha(true), then ABOR is written
                    // without reading its reply. If sending fails, the abort becomes a plain
                    // interrupt.
                    if (action == ActionAbort)
                    {
                        try
                        {
                            byte[] interrupt = new byte[] { 255, 244, 255, 242 };
                            ha(true);
                            hv(interrupt);
                            SendCommand("ABOR", null, false, false);
                            abortSent = true;
                        }
                        catch (RBi ex)
                        {
                            FG(141, "Failed to send ABOR command: " + RBi.U(ex));
                            action = ActionNone;
                        }
                    }
                    // An interrupt, or a failed abort, stops the running action through base.tk
                    // and closes the data link.
                    if (action == ActionNone)
                    {
                        base.tk();
                        dataConnection.L(false, false);
                    }
                    // The running PerformAction sets currentAction back to ActionNone in its final
                    // finally; this loop waits for that, calling RBR.f in steps of 20.
                    if (waitForIdle)
                    {
                        RBR.s(((RHH)this).r);
                        // The deadline is C*F when C is positive (C=30 and F=1000 give 30000), and
                        // 10000 otherwise; missing it throws 201 "Timeout.".
                        iGj deadline = new iGj().sG(base.C > 0 ? base.C * base.F : 10000);
                        while (currentAction != ActionNone)
                        {
                            if (deadline.sw(iGj.f()) < 0)
                            {
                                throw new RBi(201, "Timeout.");
                            }
                            RBR.f(((RHH)this).r, 20);
                        }
                    }
                    // The ABOR reply is read only after the interrupted action has finished
                    // reading its own replies, so each reply goes to the right command.
                    if (abortSent)
                    {
                        ReadResponse(false);
                    }
                    return;
                }
                // With no action running, interrupt and abort do nothing.
                if (action == ActionNone || action == ActionAbort)
                {
                    return;
                }
                // Reset is refused with 143 while Ay() holds; otherwise Initialize rebuilds the
                // data connection and restores every default.
                if (action == ActionReset)
                {
                    if (Ay())
                    {
                        throw new RBi(143, "Busy performing current action.");
                    }
                    Initialize();
                    return;
                }
                // tE() runs under the lock before currentAction is set.
                tE();
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(syncRoot);
                }
            }
            // Any action other than logon and logoff logs on first. The nested call runs to the
            // end, including its cleanup, before this action sets currentAction.
            if (!Ay() && action != ActionLogon && action != ActionLogoff)
            {
                PerformAction(ActionLogon);
            }
            // Set outside the lock; from here on the busy checks in other calls see this action as
            // running.
            currentAction = action;
            RCD uploadStream = null;
            RCD downloadStream = null;
            RBz localFile = null;
            // localFile exists only when a local path is set; otherwise downloads use base.l and
            // uploads use dcv.
            if (dcw.Length > 0)
            {
                localFile = new RBz(dcw);
            }
            // Starts as det; it becomes true when this method opens file streams itself, so
            // cleanup closes only those.
            bool ownsStreams = det;
            long offset = 0;
            try
            {
                // A non-numeric StartByte such as "abc" throws GM here, before any command is
                // sent.
                if (startByte != null && startByte.Length > 0)
                {
                    offset = long.Parse(startByte);
                }
            }
            catch (FormatException ex)
            {
                throw new RBi(GM, "Invalid StartByte: " + RBi.U(ex));
            }
            // The data connection gets the same offset that REST and the upload stream use.
            dataConnection.p(offset);
            RBi error = null;
            try
            {
                syncRoot = ((RHH)this).r;
                lockTaken = false;
                try
                {
                    // The whole command sequence runs under the shared lock, so setters that lock
                    // r wait until it ends.
                    System.Threading.Monitor.Enter(syncRoot, ref lockTaken);
                    switch (action)
                    {
                        // Connects and runs StartSession through kH(true); Login runs here only if
                        // StartSession did not already log in, as with AUTH SSL or no AUTH.
                        case ActionLogon:
                            loggedIn = false;
                            kH(true);
                            if (!loggedIn)
                            {
                                Login();
                            }
                            // PROT C when the data channel should be clear; otherwise PROT P for
                            // the implicit-SSL cases (sx() 1, or 0 on a port other than Sf),
                            // because those skipped the AUTH path that sends it.
                            if (useClearDataChannel)
                            {
                                SendCommand("PBSZ 0");
                                SendCommand("PROT C");
                            }
                            else if (useProtWhenImplicit)
                            {
                                if (sx() == 1 || (sx() == 0 && Be() != Sf))
                                {
                                    SendCommand("PBSZ 0");
                                    SendCommand("PROT P");
                                }
                            }
                            // CCC turns the command channel back to clear text, then sG() shuts
                            // down SSL locally.
                            if (useClearCommandChannel)
                            {
                                SendCommand("CCC");
                                sG();
                            }
                            // The saved transfer type, Mode Z with its level, and the remote
                            // directory are applied again on each logon.
                            if (lh == 1)
                            {
                                SendCommand("TYPE", "A");
                            }
                            else if (lh == 2)
                            {
                                SendCommand("TYPE", "I");
                            }
                            if (useModeZ)
                            {
                                SendCommand("MODE", "Z");
                                SendCommand("OPTS MODE Z LEVEL", compressionLevel.ToString() ?? "");
                            }
                            if (remotePath.Length != 0)
                            {
                                ChangeToRemotePath();
                            }
                            break;
                        case ActionChangeDirectory:
                            ChangeToRemotePath();
                            break;
                        // QUIT is sent only when Ay() holds. An RBi is kept with kZ, and code 301
                        // is logged as a forced disconnect. kH(false) always disconnects in
                        // finally, after sG() when stopSslBeforeDisconnecting is set and Ht is 3.
                        case ActionLogoff:
                            if (Ay())
                            {
                                try
                                {
                                    SendCommand("QUIT");
                                }
                                catch (RBi ex)
                                {
                                    if (ex.U() == 301)
                                    {
                                        WA(2, "Forcing disconnection from FTP server.");
                                    }
                                    kZ(ex);
                                }
                                finally
                                {
                                    if (stopSslBeforeDisconnecting && Ht == 3)
                                    {
                                        sG();
                                    }
                                    kH(false);
                                }
                            }
                            break;
                        case ActionDownload:
                            // An existing local file is refused with 148 unless Overwrite is on or
                            // the download appends to it.
                            if (!overwrite && localFile != null && localFile.w() && !appendToLocalFile)
                            {
                                throw new RBi(148, "LocalFile already exists and Overwrite is False.");
                            }
                            if (remoteFile == null || remoteFile.Length == 0)
                            {
                                throw new RBi(O, "Please specify a remote file for download.");
                            }
                            if (localFile != null)
                            {
                                // Resuming with StartByte > 0, or appending, needs an existing
                                // local file; both cases throw 145 otherwise.
                                if (offset > 0 && !localFile.w())
                                {
                                    throw new RBi(145, "Local file does not exist and StartByte > 0");
                                }
                                if (appendToLocalFile && !localFile.w())
                                {
                                    throw new RBi(145, "Local file does not exist and AppendToLocalFile=True");
                                }
                                // The file is opened for appending when resuming or appending, so
                                // new bytes go after what is already there; this method owns the
                                // stream and closes it in cleanup.
                                downloadStream = (RCD)(Stream)new RCP(new RCB(localFile, offset > 0 || appendToLocalFile));
                                ownsStreams = true;
                            }
                            else
                            {
                                // Without a local file the download goes to base.l, which this
                                // method does not own unless det was set.
                                downloadStream = base.l;
                            }
                            // dda[1] holds the download total for percent-done. A failed SIZE is
                            // ignored and leaves 0.
                            dda[1].n = 0;
                            if (calculatePercentDone)
                            {
                                try
                                {
                                    SendCommand("SIZE", remoteFile);
                                    dda[1].n = long.Parse(RHz.IM(dcu, 4));
                                }
                                catch (RBi)
                                {
                                }
                            }
                            // Data mode 3 when there is a target stream, 1 when there is not.
                            dataConnection.v(downloadStream != null ? 3 : 1);
                            OpenDataConnection();
                            dataConnection.T(downloadStream);
                            // REST is sent only after the data connection is ready and only for a
                            // non-zero StartByte, immediately before RETR.
                            if (startByte.Length > 0 && !startByte.Equals("0"))
                            {
                                SendCommand("REST", startByte);
                            }
                            SendCommand("RETR", remoteFile);
                            // RETR's final reply has already been read; this waits for the data
                            // connection's M() to reach 0, pumping the control connection with
                            // p().
                            while (dataConnection.M() != 0)
                            {
                                ((iGH)this).p();
                            }
                            break;
                        case ActionUpload:
                        case ActionAppend:
                        case ActionStoreUnique:
                            // STOU can run without a remote name; STOR and APPE throw 146 without
                            // one.
                            if (action != ActionStoreUnique && (remoteFile == null || remoteFile.Length == 0))
                            {
                                throw new RBi(O, "Please specify a remote file for upload.");
                            }
                            // dcv, a caller-supplied stream, takes precedence; the local file is
                            // opened only when no stream is set.
                            if (localFile == null && dcv == null)
                            {
                                throw new RBi(145, "Please specify a local file for upload.");
                            }
                            uploadStream = dcv;
                            dda[0].n = 0;
                            if (uploadStream == null)
                            {
                                uploadStream = (RCD)(Stream)new RCw(new RCH(localFile));
                                ownsStreams = true;
                                if (calculatePercentDone)
                                {
                                    dda[0].n = localFile.t;
                                }
                            }
                            else if (calculatePercentDone)
                            {
                                try
                                {
                                    dda[0].n = dcv.tS();
                                }
                                catch (IOException)
                                {
                                }
                            }
                            // A non-zero offset moves the upload stream with dP so the bytes sent
                            // match the REST position.
                            if (offset != 0)
                            {
                                uploadStream.dP(offset);
                            }
                            dataConnection.v(2);
                            OpenDataConnection();
                            dataConnection.U(uploadStream);
                            if (startByte.Length > 0 && !startByte.Equals("0"))
                            {
                                SendCommand("REST", startByte);
                            }
                            // The upload type chooses the command: STOR replaces, APPE appends,
                            // STOU asks the server for a unique name.
                            switch (action)
                            {
                                case ActionUpload:
                                    SendCommand("STOR", remoteFile);
                                    break;
                                case ActionAppend:
                                    SendCommand("APPE", remoteFile);
                                    break;
                                case ActionStoreUnique:
                                    SendCommand("STOU", remoteFile);
                                    break;
                            }
                            while (dataConnection.M() != 0)
                            {
                                ((iGH)this).p();
                            }
                            break;
                        case ActionDelete:
                            SendCommand("DELE", remoteFile);
                            break;
                        // RNFR is checked first; if it fails, the throw means RNTO is never sent.
                        case ActionRename:
                            SendCommand("RNFR", remoteFile);
                            SendCommand("RNTO", renameTo);
                            break;
                        case ActionListDirectory:
                            dirEntries.Clear();
                            // MLST alone uses the control channel. Its multiline body starts with
                            // a space, and that text, without the space and the final RHH.d, goes
                            // to v as format 6.
                            if (useMlst && !useMlsd)
                            {
                                SendCommand("MLST", applyFileMaskLocally ? "" : remoteFile);
                                if (multilineResponse.Length > 3 && multilineResponse[0] == ' ')
                                {
                                    v(RHz.Nv(multilineResponse, 1, multilineResponse.Length - RHH.d.Length), 6);
                                }
                            }
                            else
                            {
                                // NLST (mode 4) or MLSD (mode 6) go over the data channel. With
                                // applyFileMaskLocally the command gets an empty argument, and v
                                // filters the names against remoteFile.
                                dataConnection.v(useMlsd ? 6 : 4);
                                OpenDataConnection();
                                SendCommand(useMlsd ? "MLSD" : "NLST", applyFileMaskLocally ? "" : remoteFile);
                                while (dataConnection.M() != 0)
                                {
                                    ((iGH)this).p();
                                }
                            }
                            break;
                        // Same as the short listing except that the data-channel form uses LIST
                        // with mode 5, so v runs the full line parsers.
                        case ActionListDirectoryLong:
                            dirEntries.Clear();
                            if (useMlst && !useMlsd)
                            {
                                SendCommand("MLST", applyFileMaskLocally ? "" : remoteFile);
                                if (multilineResponse.Length > 3 && multilineResponse[0] == ' ')
                                {
                                    v(RHz.Nv(multilineResponse, 1, multilineResponse.Length - RHH.d.Length), 6);
                                }
                            }
                            else
                            {
                                dataConnection.v(useMlsd ? 6 : 5);
                                OpenDataConnection();
                                SendCommand(useMlsd ? "MLSD" : "LIST", applyFileMaskLocally ? "" : remoteFile);
                                while (dataConnection.M() != 0)
                                {
                                    ((iGH)this).p();
                                }
                            }
                            break;
                        case ActionMakeDirectory:
                            SendCommand("MKD", remoteFile);
                            break;
                        case ActionRemoveDirectory:
                            SendCommand("RMD", remoteFile);
                            break;
                        // lh changes only after the server accepts TYPE, since a failing reply
                        // throws first.
                        case ActionTypeAscii:
                            SendCommand("TYPE", "A");
                            lh = 1;
                            break;
                        case ActionTypeBinary:
                            SendCommand("TYPE", "I");
                            lh = 2;
                            break;
                        case ActionGetFileSize:
                            SendCommand("SIZE", remoteFile);
                            break;
                        case ActionGetFileTime:
                            SendCommand("MDTM", remoteFile);
                            break;
                        case ActionModeZ:
                            SendCommand("MODE", "Z");
                            break;
                        case ActionModeStream:
                            SendCommand("MODE", "S");
                            break;
                        case ActionCompressionLevel:
                            SendCommand("OPTS MODE Z LEVEL", compressionLevel.ToString() ?? "");
                            break;
                        // A custom command reads its reply with singleLineCommandResponse as
                        // acceptPreliminary; an empty command just reads one pending reply.
                        case ActionCommand:
                            if (command != null && command.Length > 0)
                            {
                                SendCommand(command, null, singleLineCommandResponse);
                            }
                            else
                            {
                                ReadResponse(singleLineCommandResponse);
                            }
                            break;
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        System.Threading.Monitor.Exit(syncRoot);
                    }
                }
            }
            catch (IOException ex)
            {
                // Errors are wrapped instead of rethrown so cleanup runs: local I/O failures
                // become 303, RBi keeps its code, and anything else gets code 0.
                error = new RBi(303, "Could not open LocalFile: " + RBi.U(ex));
            }
            catch (RBi ex)
            {
                error = new RBi((Exception)ex);
            }
            catch (Exception ex)
            {
                error = new RBi(ex, 0, "Unknown error: " + RBi.U(ex));
            }
            // With no error from the steps above, ((RHH)this).M() supplies the error value.
            if (error == null)
            {
                error = ((RHH)this).M();
            }
            // kZ(null) runs before cleanup, so cleanup starts with nothing recorded.
            kZ(null);
            try
            {
                syncRoot = ((RHH)this).r;
                lockTaken = false;
                try
                {
                    // Cleanup drains the data connection while BO() holds, closes it, calls K(),
                    // and waits for M() to reach 0. A failure here is kept only if there was no
                    // earlier error.
                    System.Threading.Monitor.Enter(syncRoot, ref lockTaken);
                    while (dataConnection.BO())
                    {
                        ((iGH)this).p();
                    }
                    dataConnection.L(false, false);
                    dataConnection.K();
                    while (dataConnection.M() != 0)
                    {
                        ((iGH)this).p();
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        System.Threading.Monitor.Exit(syncRoot);
                    }
                }
            }
            catch (Exception ex)
            {
                if (error == null)
                {
                    error = new RBi(ex);
                }
            }
            finally
            {
                // Streams are closed only when this method owns them. A close error on the
                // download is ignored and any exception on the upload is swallowed, so cleanup
                // continues.
                if (downloadStream != null & ownsStreams)
                {
                    try
                    {
                        downloadStream.tG();
                    }
                    catch (IOException)
                    {
                    }
                    downloadStream = null;
                }
                try
                {
                    if (uploadStream != null & ownsStreams)
                    {
                        uploadStream.tG();
                    }
                    uploadStream = null;
                }
                catch (Exception)
                {
                }
                try
                {
                    // Sets the downloaded file's time from MDTM in milliseconds since the Unix
                    // epoch, adding any fraction after '.'. Times that are not 14 digits leave the
                    // file's time unchanged.
                    if (action == ActionDownload && localFile != null && preserveFileTime)
                    {
                        SendCommand("MDTM", remoteFile);
                        string time = RHz.IM(dcu, 4);
                        int dot = time.IndexOf(".", StringComparison.Ordinal);
                        int milliseconds = 0;
                        if (dot > 0)
                        {
                            milliseconds = int.Parse(RHz.IM(time, dot + 1));
                            time = RHz.Nv(time, 0, dot);
                        }
                        if (time.Length == 14)
                        {
                            DateTime modified = DateTime.ParseExact(time, "yyyyMMddHHmmss", null);
                            localFile.p((long)(modified.Subtract(new DateTime(1970, 1, 1, 0, 0, 0)).TotalMilliseconds + milliseconds));
                        }
                    }
                    // After an upload, MFMT sends the local file's time formatted by iGj.o(""),
                    // and a 1xx reply is accepted as final.
                    if (action == ActionUpload && localFile != null && preserveFileTime)
                    {
                        iGj localTime = new iGj(localFile.v());
                        string formatted = localTime.o("");
                        SendCommand("MFMT", formatted + " " + remoteFile, true, true);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure to preserve the time only raises a 142 warning; it does not fail
                    // the action.
                    FG(142, "Failed to preserve file time. Error: " + RBi.U(ex));
                }
            }
            if (error != null)
            {
                // A failed download that left a zero-length local file deletes that file.
                if (action == ActionDownload && localFile != null && localFile.t == 0)
                {
                    localFile.q();
                }
                // Code 301 is renamed "Interrupted." when Ay() still holds and "Timeout." when it
                // does not.
                if (error.U() == 301)
                {
                    string message = Ay() ? "Interrupted." : "Timeout.";
                    error = new RBi((Exception)error, error.U(), message);
                }
            }
            if (error == null)
            {
                error = ((RHH)this).M();
            }
            kZ(null);
            try
            {
                // A reply still pending (responseRead false) is read here. It throws only when
                // there is no earlier error, so a later failure never replaces the first.
                if (!responseRead && Ay())
                {
                    ReadResponse(false, error == null);
                }
            }
            catch (Exception ex)
            {
                if (error == null)
                {
                    error = new RBi(ex);
                }
            }
            finally
            {
                // Always runs: clearing ignorableErrors limits them to one action, the data mode
                // goes back to 0, and currentAction returns to ActionNone so the next action can
                // start.
                tr();
                ignorableErrors = new string[0];
                dataConnection.v(0);
                currentAction = ActionNone;
            }
            // A failed logon that still left Ay() true is disconnected, so the next action starts
            // a fresh session.
            if (error != null && action == ActionLogon && Ay())
            {
                kH(false);
            }
            kZ(error);
            ((RHH)this).c();
        }

        public RCi Bt()
        {
            return dirEntries;
        }

        public int Bf()
        {
            return dirEntries.T();
        }

        /// <summary>
        /// Nw runs first, so the index is checked and the slot filled, and the returned entry is
        /// never null.
        /// </summary>
        public imk Ne(int index)
        {
            Nw(index);
            return (imk)dirEntries.v(index);
        }

        /// <summary>
        /// Indexes outside 0..count-1 throw GM. An empty slot in range gets a blank imk.
        /// </summary>
        internal void Nw(int index)
        {
            if (index < 0 || index >= dirEntries.T())
            {
                throw new RBi(GM, "Invalid DirEntry index.");
            }
            if (dirEntries.v(index) == null)
            {
                dirEntries.Y(new imk(), index);
            }
        }

        // This is called for every line in the LIST response; format tells how the line is parsed.
        public void v(string line, int format)
        {
            // Prefix matching ignores letter case on both sides, so "Total" in ignoreEntries also
            // drops "TOTAL 12".
            for (int i = 0; i < ignoreEntries.Length; i++)
            {
                if (line.ToLower(CultureInfo.InvariantCulture).StartsWith(ignoreEntries[i].ToLower(CultureInfo.InvariantCulture), StringComparison.Ordinal))
                {
                    return;
                }
            }
            try
            {
                // With checkTotalEntry set, "total" summary lines are skipped.
                if (line.ToLower(CultureInfo.InvariantCulture).StartsWith("total", StringComparison.Ordinal) && checkTotalEntry)
                {
                    return;
                }
                string name = "";
                string time = "";
                long size = 0;
                bool isDirectory = false;
                RBm match = null;
                // Format 4 (NLST) carries bare names, so the whole line is the name.
                if (format == 4)
                {
                    name = line;
                }
                else if (format == 6)
                {
                    string facts = line;
                    int separator = -1;
                    do
                    {
                        separator = facts.IndexOf(";", StringComparison.Ordinal);
                        if (separator < 0 || facts[0] == ' ')
                        {
                            name = RHz.IM(facts, 1);
                            break;
                        }
                        string fact = RHz.Nv(facts, 0, separator);
                        facts = RHz.IM(facts, separator + 1);
                        int equals = fact.IndexOf("=", StringComparison.Ordinal);
                        if (equals > 0)
                        {
                            string factName = RHz.Nv(fact, 0, equals);
                            string factValue = RHz.IM(fact, equals + 1);
                            factName = factName.ToLower(CultureInfo.InvariantCulture);
                            factValue = factValue.ToLower(CultureInfo.InvariantCulture);
                            // Only type "dir" marks a directory; names and values are lowercased
                            // before comparing, and "modify" is kept as text.
                            if (factName.Equals("type"))
                            {
                                isDirectory = factValue.Equals("dir");
                            }
                            else if (factName.Equals("modify"))
                            {
                                time = factValue;
                            }
                            else if (factName.Equals("size"))
                            {
                                size = long.Parse(factValue);
                            }
                        }
                    } while (separator >= 0);
                }
                else if (customListRegex != null && (match = customListRegex.s(line)).s())
                {
                    // The custom regex is tried first; each field is read only if uc gave it a
                    // group index other than -1.
                    if (dirGroup != -1)
                    {
                        isDirectory = match.f(dirGroup).Equals(dirGroupValue);
                    }
                    if (sizeGroup != -1)
                    {
                        string sizeText = match.f(sizeGroup);
                        if (sizeText != null && sizeText.Length > 0)
                        {
                            size = long.Parse(RBT.h(sizeText, ",", ""));
                        }
                    }
                    if (timeGroup != -1)
                    {
                        time = match.f(timeGroup);
                    }
                    if (nameGroup != -1)
                    {
                        name = match.f(nameGroup);
                    }
                }
                else if (dirEntryFormat != null)
                {
                    // dirEntryFormat runs only when there is no custom regex or it did not match.
                    dirEntryFormat.B(line);
                    isDirectory = dirEntryFormat.h();
                    size = dirEntryFormat.U();
                    time = dirEntryFormat.g();
                    name = dirEntryFormat.e();
                }
                else if ((match = unixListRegex.s(line)).s())
                {
                    // In Unix listings only "d" counts as a directory, so "l" links are reported
                    // as files.
                    isDirectory = RHz.It(match.f(1), "d");
                    size = long.Parse(match.f(2));
                    time = match.f(3);
                    name = match.f(4);
                }
                else if ((match = windowsListRegex.s(line)).s())
                {
                    // In Windows listings "<DIR>" marks a directory and no size is parsed for it.
                    time = match.f(1);
                    isDirectory = RHz.It(match.f(2), "<DIR>");
                    if (!isDirectory)
                    {
                        size = long.Parse(RBT.h(match.f(2), ",", ""));
                    }
                    name = match.f(3);
                }
                else if ((match = vosListRegex.s(line)).s())
                {
                    // VOS entries are always files.
                    name = match.f(3);
                    string sizeText = match.f(1);
                    if (sizeText != null && sizeText.Length > 0)
                    {
                        size = long.Parse(RBT.h(sizeText, ",", ""));
                    }
                    time = match.f(2);
                    isDirectory = false;
                }
                // The remote name acts as a local mask, since the listing command was sent without
                // it. A line that no parser matched keeps an empty name, which is tested and
                // reported like any other.
                if (applyFileMaskLocally && !RBU.f(name, remoteFile, true))
                {
                    return;
                }
                o(line, name, isDirectory, size, time);
            }
            catch (Exception)
            {
                // When parsing throws, the whole line becomes the name, with no directory flag,
                // size 0 and no time, so the line is still reported.
                o(line, line, false, 0, "");
            }
        }

        /// <summary>
        /// Only the first three arguments reach the owner; nothing is delivered when owner is null.
        /// </summary>
        public override void yH(string aa, int ab, string ac, string ad)
        {
            if (owner != null)
            {
                owner.FF(aa, ab, ac);
            }
        }

        /// <summary>
        /// When synchronizeEvents is set, cjn is non-null and RBR.X() differs from cjn, the event
        /// is queued and the caller blocks until it has been delivered; otherwise it goes straight
        /// to owner.
        /// </summary>
        public override void CE(int aa)
        {
            if (synchronizeEvents && cjn != null && (object)RBR.X() != (object)cjn)
            {
                eventQueue.v(aa);
                WaitForQueuedEvents();
                return;
            }
            if (owner != null)
            {
                owner.CE(aa);
            }
        }

        /// <summary>
        /// aa selects the dda counter, which PerformAction fills with the upload total in dda[0]
        /// and the download total in dda[1]; the percent is 0 when calculatePercentDone is off.
        /// </summary>
        public override void El(int aa, long ab, byte[] ac)
        {
            if (synchronizeEvents && cjn != null && (object)RBR.X() != (object)cjn)
            {
                eventQueue.Y(aa, ab, ac);
                WaitForQueuedEvents();
                return;
            }
            if (owner != null)
            {
                owner.CA(aa, ab, calculatePercentDone ? dda[aa].T(ab) : 0, ac);
            }
        }

        /// <summary>
        /// Same queue-then-wait handling as CE, so events keep their order across threads.
        /// </summary>
        public override void Cr(int aa)
        {
            if (synchronizeEvents && cjn != null && (object)RBR.X() != (object)cjn)
            {
                eventQueue.M(aa);
                WaitForQueuedEvents();
                return;
            }
            if (owner != null)
            {
                owner.Cr(aa);
            }
        }

        /// <summary>
        /// Warnings are forwarded only when there is an owner.
        /// </summary>
        public override void FG(int aa, string ab)
        {
            if (owner != null)
            {
                owner.FG(aa, ab);
            }
        }

        public override void WA(int aa, string ab)
        {
            if (owner != null)
            {
                owner.WA(aa, ab);
            }
        }

        /// <summary>
        /// Stores and reports one parsed listing entry, first moving to the cjn side through the
        /// queue when required.
        /// </summary>
        public void o(string line, string name, bool isDirectory, long size, string time)
        {
            // The entry goes to the queue and is processed again on the cjn side, so storage and
            // events happen there.
            if (synchronizeEvents && cjn != null && (object)RBR.X() != (object)cjn)
            {
                eventQueue.M(line, name, isDirectory, size, time);
                WaitForQueuedEvents();
                return;
            }
            // With a cap of 2, the third entry is not stored but is still reported to the owner.
            if (maxDirEntries == -1 || (maxDirEntries > 0 && dirEntries.T() < maxDirEntries))
            {
                imk entry = new imk(line, name, isDirectory, false, size, time);
                dirEntries.T(entry);
            }
            // Owners receive every entry, including ones not stored because of the cap.
            if (owner != null)
            {
                owner.CA(line, name, isDirectory, size, time);
            }
        }
    }
}
