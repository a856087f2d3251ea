using System;
using System.IO;
using System.Collections;
using Ixvazo;

namespace Ixvazo {

    /// <summary>
    /// Holds one XMPP session's state: four parsers, the negotiated stream features, the
    /// request/reply handshake flags, the roster, the pending outgoing message parts and the active
    /// file transfers. SyncLock is held around the wait loops, the message setters and every change
    /// to the transfer list.
    /// </summary>
    internal sealed class XmppAgent2 : FileTransfer, ICommandReceiver {
        /// <summary>
        /// The Error constants name the codes given to PgpException and WriteTokenCode. Most
        /// methods below pass the same numbers as literals (602, 606, 611 and so on), so changing a
        /// value here does not change what is raised.
        /// </summary>
        public const int ErrorProtocol = 600;

        public const int ErrorServerDisconnected = 601;

        public const int ErrorConnectionState = 602;

        public const int ErrorInvalidXml = 603;

        public const int ErrorInvalidSaslResponse = 604;

        public const int ErrorTlsRequired = 605;

        public const int ErrorSslRequired = 606;

        public const int ErrorAuthFailed = 607;

        public const int ErrorLocalFile = 610;

        public const int ErrorFileTransfer = 611;

        public const int ErrorUnknownSession = 612;

        public const int ErrorPayload = 613;

        /// <summary>
        /// Connection modes are compared with GetConnectionMode() as literals: 1 starts SSL as soon
        /// as the socket connects, 2 demands STARTTLS, 0 picks between those by port (5222 means
        /// STARTTLS), and with 3 a server that marks STARTTLS as required makes ParseFeatures throw
        /// 605.
        /// </summary>
        public const int SslModeAutomatic = 0;

        public const int SslModeImplicit = 1;

        public const int SslModeExplicit = 2;

        public const int SslModeNone = 3;

        /// <summary>
        /// Message types are indexes into MessageTypeNames. SendMessage uses messageType directly
        /// as that index, so only 0 to 4 are valid, and HandleMessage maps an unknown incoming type
        /// string to 0.
        /// </summary>
        public const int MessageTypeNormal = 0;

        public const int MessageTypeChat = 1;

        public const int MessageTypeGroupChat = 2;

        public const int MessageTypeHeadline = 3;

        public const int MessageTypeError = 4;

        /// <summary>
        /// Subscription states are indexes into SubscriptionNames; ParseRosterItem stores the
        /// matching index in the contact's Priority, and UpdateRoster treats SubscriptionRemove as
        /// a deletion.
        /// </summary>
        internal const int SubscriptionNone = 0;

        internal const int SubscriptionTo = 1;

        internal const int SubscriptionFrom = 2;

        internal const int SubscriptionBoth = 3;

        internal const int SubscriptionRemove = 4;

        /// <summary>
        /// Presence states index both PresenceShowValues and PresenceDescriptions. State 0 is also
        /// what HandlePresence reports for any presence stanza that carries a type attribute.
        /// </summary>
        private const int PresenceOffline = 0;

        private const int PresenceChat = 1;

        private const int PresenceAway = 2;

        private const int PresenceExtendedAway = 3;

        private const int PresenceDoNotDisturb = 4;

        /// <summary>
        /// streamVersion becomes 1 only when the server's header says version 1.0; ParseFeatures
        /// reads stream features only at that version.
        /// </summary>
        private const int StreamVersionLegacy = 0;

        private const int StreamVersion1 = 1;

        /// <summary>
        /// The namespace constants are used by IsNode checks, but many stanzas below embed the same
        /// URIs as literals, so a change has to be made in both places.
        /// </summary>
        private const string TlsNamespace = "urn:ietf:params:xml:ns:xmpp-tls";

        private const string SaslNamespace = "urn:ietf:params:xml:ns:xmpp-sasl";

        private const string BindNamespace = "urn:ietf:params:xml:ns:xmpp-bind";

        private const string SessionNamespace = "urn:ietf:params:xml:ns:xmpp-session";

        private const string StreamsNamespace = "http://etherx.jabber.org/streams";

        private const string AuthNamespace = "jabber:iq:auth";

        private const string RegisterNamespace = "jabber:iq:register";

        private const string RosterNamespace = "jabber:iq:roster";

        private const string DataFormsNamespace = "jabber:x:data";

        private const string CompressNamespace = "http://jabber.org/features/compress";

        private const string PingNamespace = "urn:xmpp:ping";

        private const string DiscoInfoNamespace = "http://jabber.org/protocol/disco#info";

        private const string SiNamespace = "http://jabber.org/protocol/si";

        private const string IbbNamespace = "http://jabber.org/protocol/ibb";

        private const string ReceiptsNamespace = "urn:xmpp:receipts";

        private const string DelayNamespace = "urn:xmpp:delay";

        /// <summary>
        /// Method names are "SASL/" plus the mechanism as advertised, or "AuthIQ/" for
        /// jabber:iq:auth. ParseFeatures fills serverAuthMethods in the same form, and Authenticate
        /// compares the two lists case-insensitively.
        /// </summary>
        private const string SaslDigestMd5 = "SASL/DIGEST-MD5";

        private const string SaslPlain = "SASL/PLAIN";

        private const string SaslNtlm = "SASL/NTLM";

        private const string SaslGssapi = "SASL/GSSAPI";

        private const string SaslFacebook = "SASL/X-FACEBOOK-PLATFORM";

        private const string SaslMessengerOAuth2 = "SASL/X-MESSENGER-OAUTH2";

        private const string SaslExternal = "SASL/EXTERNAL";

        private const string AuthIqDigest = "AuthIQ/Digest";

        private const string AuthIqPlaintext = "AuthIQ/Plaintext";

        /// <summary>
        /// Connect compares the port with the literal 5222 rather than this constant when choosing
        /// between immediate SSL and STARTTLS in automatic mode.
        /// </summary>
        private const int DefaultPort = 5222;

        private const int DefaultSslPort = 5223;

        /// <summary>
        /// RaiseListChanged replaces the lt, gt, amp, nbsp and quot entities with these control
        /// characters, so RaiseWarning and RaiseStateChanged can tell an escaped character from a
        /// literal one and write the entity back into the HTML output.
        /// </summary>
        private const char EntityLt = '\u0001';

        private const char EntityGt = '\u0002';

        private const char EntityAmp = '\u0003';

        private const char EntityNbsp = '\u0004';

        private const char EntityQuot = '\u0005';

        private static string StreamClose = "</stream:stream>";

        /// <summary>
        /// Precomputed bytes of the closing stream tag; CloseStreams itself sends the string form
        /// through WriteXml.
        /// </summary>
        private static byte[] StreamCloseBytes = StringHelper.GetBytes(StreamClose);

        /// <summary>
        /// Empty expectation arrays make OnStanza accept an iq whose id equals lastRequestId and
        /// whose type is result, or any stanza that is not an iq.
        /// </summary>
        private static string[] NoExpectedTags = new string[0];

        /// <summary>
        /// Each Tags array is parallel to its Namespaces array: OnStanza finds a position whose
        /// namespace matches and then compares the tag at that same position. For a SASL challenge
        /// against DigestResponseTags, position 0 matches the namespace but not "success", and
        /// position 1 matches both.
        /// </summary>
        private static string[] DigestResponseTags = new string[3]{"success", "challenge", "failure"};

        private static string[] DigestResponseNamespaces = new string[3]{"urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl"};

        private static string[] SaslResultTags = new string[2]{"success", "failure"};

        private static string[] SaslResultNamespaces = new string[2]{"urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl"};

        private static string[] NtlmResponseTags = new string[3]{"success", "challenge", "failure"};

        private static string[] NtlmResponseNamespaces = new string[3]{"urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl"};

        private static string[] GssapiResponseTags = new string[3]{"success", "challenge", "failure"};

        private static string[] GssapiResponseNamespaces = new string[3]{"urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl"};

        /// <summary>
        /// SendAndWait recognizes these two arrays by reference and then skips its disconnect
        /// check, which Unregister relies on because the server ends the stream after removing the
        /// account.
        /// </summary>
        private static string[] StreamErrorTags = new string[1]{"stream:error"};

        private static string[] StreamErrorNamespaces = new string[1]{"http://etherx.jabber.org/streams"};

        /// <summary>
        /// Used both ways: SendPresence writes PresenceShowValues[presence] as the show value, and
        /// HandlePresence searches it to turn an incoming show value into a state index.
        /// </summary>
        private static string[] PresenceShowValues = new string[5]{"offline", "chat", "away", "xa", "dnd"};

        private static string[] PresenceDescriptions = new string[5]
                                          {
                                              "Offline.", "Available for Chat.", "Away.", "Extended Away.",
                                              "Do Not Disturb."
                                          };

        /// <summary>
        /// The order here is the preference order: Authenticate walks authMethods in sequence, so
        /// with "*" DIGEST-MD5 wins over PLAIN whenever the server offers both. ParseAuthMethods
        /// returns this very array for "*", and GetAuthMethods detects that by reference.
        /// </summary>
        private static string[] AllAuthMethods = new string[9]
            {"SASL/DIGEST-MD5", "AuthIQ/Digest", "SASL/PLAIN", "AuthIQ/Plaintext", "SASL/NTLM", "SASL/GSSAPI", "SASL/X-FACEBOOK-PLATFORM", "SASL/X-MESSENGER-OAUTH2", "SASL/EXTERNAL"};

        internal static string[] SubscriptionNames = new string[5]{"none", "to", "from", "both", "remove"};

        private static string[] MessageTypeNames = new string[5]{"normal", "chat", "groupchat", "headline", "error"};

        /// <summary>
        /// Every outgoing string is written through this parser in WriteXml before it is sent; it
        /// has no event handler.
        /// </summary>
        private StreamRootParser outgoingStream;

        private StreamRootParser incomingStream;

        /// <summary>
        /// Builds a DOM for one stanza at a time; the handlers navigate it with ExpectXPath, and
        /// SendAndWait and the SASL code read the last reply from it after a wait ends.
        /// </summary>
        private XmlStreamParser stanzaParser;

        /// <summary>
        /// Parses message HTML in SetMessageHtml and reports it to the Raise* callbacks at the end
        /// of this class.
        /// </summary>
        private XmlStreamParser htmlParser;

        /// <summary>
        /// Set by OpenStreams and cleared by CloseStreams and ResetState; Disconnect only sends
        /// presence and the closing tag while it is true.
        /// </summary>
        private bool streamOpen;

        /// <summary>
        /// Set by OnStreamStart; OpenStreams waits for this and featuresReceived together.
        /// </summary>
        private bool streamHeaderReceived;

        private int streamVersion;

        private bool bindAvailable;

        private bool sessionAvailable;

        /// <summary>
        /// Only ever reset to false here; while false, ParseFeatures reads every SASL mechanism.
        /// </summary>
        private bool skipSaslMechanisms;

        /// <summary>
        /// When true, SetAvailable sends no presence stanzas but still records the flag.
        /// </summary>
        private bool ignorePresence;

        private bool useCompression;

        private bool tlsAvailable;

        /// <summary>
        /// True only while serverDomain was derived from the host name by SetServerName, so that a
        /// later host change clears it again without touching a domain set through ApplyConfig.
        /// </summary>
        private bool domainFromHost;

        private bool available;

        /// <summary>
        /// plainText and htmlText exist only for the duration of SetMessageHtml; the Append helpers
        /// ignore them when null.
        /// </summary>
        private TextBuffer2 plainText;

        private TextBuffer2 htmlText;

        private bool parseHtml;

        private bool preformatted;

        private int messageType;

        /// <summary>
        /// Reset by ResetState, so request ids start over with each new stream.
        /// </summary>
        private int requestCounter;

        /// <summary>
        /// Not reset with the stream; it can be read or preset through the MessageId config
        /// property.
        /// </summary>
        private int messageCounter;

        private bool featuresReceived;

        /// <summary>
        /// True from BeginExpect until OnStanza sees the awaited reply; SendAndWait loops on it.
        /// </summary>
        private bool waitingForResponse;

        private string[] expectedTags;

        private string[] expectedNamespaces;

        /// <summary>
        /// Non-null once StartCompression has switched the stream; WriteXml compresses and
        /// OnDataReceived decompresses through it until CloseStreams or OnDisconnectionComplete
        /// drops it.
        /// </summary>
        private DeflateCodec compressor;

        private IQueryHandler eventSink;

        private ByteStream2 sendStream;

        private ByteStream2 receiveStream;

        private bool overwrite;

        private bool deliveryReceipts;

        /// <summary>
        /// Set by Connect to 1 for immediate SSL and 0 otherwise; OnConnectionStateChanged advances
        /// it to decide which code-0 state events reach the sink.
        /// </summary>
        private int connectStage;

        private bool retrieveRoster = true;

        /// <summary>
        /// Node, domain and resource of this client; HandleIq replaces it with the JID the server
        /// assigns when a bind reply arrives.
        /// </summary>
        private Jid localJid = new Jid("", "", "");

        /// <summary>
        /// Passed as the authorization identity to the PLAIN and DIGEST-MD5 builders; exposed as
        /// GetLocalPath/SetEncoding and the AuthorizationIdentity property.
        /// </summary>
        private string authorizationIdentity = "";

        /// <summary>
        /// Three domain settings: domainOverride completes bare JIDs in ParseJid, serverDomain is
        /// the stream's 'to' (falling back to the host), and userDomain is preferred when building
        /// the login identity.
        /// </summary>
        private string domainOverride = "";

        private string serverDomain = "";

        private string userDomain = "";

        private string password = "";

        /// <summary>
        /// Taken from the second DIGEST-MD5 challenge; it is stored and not checked here.
        /// </summary>
        private string rspAuth = "";

        /// <summary>
        /// The id attribute of the server's stream header, mixed into ComputeDigest.
        /// </summary>
        private string streamId = "";

        /// <summary>
        /// Starts as 1 with the matching description, so the first presence after login is "chat".
        /// </summary>
        private int presence = 1;

        private string statusText = PresenceDescriptions[1];

        private string[] authMethods = AllAuthMethods;

        /// <summary>
        /// Only read and written through GetDefaultAuthMethods and SetDefaultAuthMethods here;
        /// Authenticate uses authMethods.
        /// </summary>
        private string[] defaultAuthMethods = new string[2]{"AuthIQ/Digest", "AuthIQ/Plaintext"};

        /// <summary>
        /// Filled by ParseFeatures (or by OnStreamStart for legacy streams) and emptied by
        /// ResetState, so it always describes the current stream.
        /// </summary>
        private ObjectList serverAuthMethods = new ObjectList();

        private ObjectList compressionMethods = new ObjectList();

        /// <summary>
        /// Maps field name to NameValuePair2; ParseRegistrationFields replaces it with the server's
        /// form and SubmitRegistration sends it back.
        /// </summary>
        private System.Collections.Hashtable registrationFields = new System.Collections.Hashtable();

        /// <summary>
        /// The roster in server order; slots may hold null, which EnsureBuddy replaces with an
        /// empty ContactInfo on first access.
        /// </summary>
        private ObjectList roster = new ObjectList();

        /// <summary>
        /// Parts of the next outgoing message; SendMessage uses them once and then clears them all.
        /// </summary>
        private TextBuffer2 messageOther = new TextBuffer2();

        private string messageThread = "";

        private string messageSubject = "";

        private string messageText = "";

        private string messageHtml = "";

        /// <summary>
        /// messageXml, deliveryReceiptId and messageDelayStamp are filled only while FireMessage
        /// runs and cleared right after.
        /// </summary>
        private string messageXml = "";

        private string messageDelayStamp = "";

        /// <summary>
        /// Stored as ",list," so HandleMessage can search for ",code," and match whole codes only:
        /// "404,503" becomes ",404,503,", which contains ",404," but not ",40,".
        /// </summary>
        private string fireAsMessageCodes = "";

        /// <summary>
        /// The id OnStanza compares iq replies against; both NextRequestId and NextMessageId
        /// overwrite it.
        /// </summary>
        private string lastRequestId = "";

        private bool sendSubscriptionResponse = true;

        private string accessToken = "";

        private string clientId = "";

        /// <summary>
        /// When true, UpdateRosterItem escapes the display name, nickname and group names before
        /// inserting them into the roster request.
        /// </summary>
        private bool escapeNameAndGroup = true;

        /// <summary>
        /// A transfer reads from localFile or from sendStream; SetSendStream clears localFile so
        /// the stream is used.
        /// </summary>
        private string localFile = "";

        private string downloadPath = "";

        private string sendStreamName = "";

        /// <summary>
        /// Active transfers in both directions, searched by FindTransfer and emptied by
        /// CancelTransfers and CloseTransfer.
        /// </summary>
        private ObjectList transfers = new ObjectList();

        /// <summary>
        /// Bytes read per IBB data stanza and the block-size announced in the IBB open request.
        /// </summary>
        private int blockSize = 4096;

        private string deliveryReceiptId = "";

        /// <summary>
        /// Creates and configures the four parsers before SetDefaults runs, because SetDefaults
        /// ends in ResetState, which resets all three stream parsers.
        /// </summary>
        public XmppAgent2(object sink, object owner) : base(sink, owner) {
            if (sink is IQueryHandler) {
                eventSink = (IQueryHandler) sink;
            }
            // Sets UTF-8 as the charset Configuration uses; WriteXml and OnDataReceived convert
            // between text and bytes through Configuration.
            Configuration.SetCharset("utf-8");
            Configuration.SetCharset("utf-8");
            // Only the incoming stream parser and the HTML parser get this object as handler; the
            // other two are used for parsing and DOM access alone.
            outgoingStream = new StreamRootParser(null, owner);
            outgoingStream.SetStreaming(false);
            incomingStream = new StreamRootParser(this, owner);
            incomingStream.SetStreaming(false);
            stanzaParser = new XmlStreamParser(null, owner);
            stanzaParser.SetStreaming(false);
            htmlParser = new XmlStreamParser(this, owner);
            htmlParser.SetStreaming(false);
            // SetDefaults calls setters that throw PgpException when connected; any PgpException
            // is swallowed so construction always completes.
            try {
                SetDefaults();
            } catch (PgpException) {
            }
        }

        /// <summary>
        /// Turns a comma list into known method names: "*" returns AllAuthMethods itself; otherwise
        /// each token is compared case-insensitively with every known name, unknown tokens are
        /// dropped, the canonical spelling is kept and input order is kept. For "sasl/plain,Bogus"
        /// the result is {"SASL/PLAIN"}.
        /// </summary>
        public static string[] ParseAuthMethods(string list) {
            if (list.Equals("*")) {
                return AllAuthMethods;
            }
            string[] requested = StringHelper.Tokenize(list, ",", true);
            ObjectList result = new ObjectList();
            foreach (string method in requested) {
                for (int index = 0; index < AllAuthMethods.Length; index++) {
                    if (StringHelper.EqualsIgnoreCase(method, AllAuthMethods[index])) {
                        result.Add(AllAuthMethods[index]);
                    }
                }
            }
            return (string[]) result.ToArray(typeof(string));
        }

        #region Public Methods

        public override void Reset() {
            ResetState();
        }

        public override void AttachSink(object sink) {
            if (sink is IQueryHandler) {
                eventSink = (IQueryHandler) sink;
            }
            base.AttachSink(sink);
        }

        /// <summary>
        /// Disposes the four parsers before the base class releases its own resources.
        /// </summary>
        public override void DisposeManaged(bool disposing) {
            if (outgoingStream != null) {
                outgoingStream.Dispose();
            }
            if (incomingStream != null) {
                incomingStream.Dispose();
            }
            if (stanzaParser != null) {
                stanzaParser.Dispose();
            }
            if (htmlParser != null) {
                htmlParser.Dispose();
            }
            base.DisposeManaged(disposing);
        }

        /// <summary>
        /// Looks a field up by name and, when create is true, adds an empty one so the caller can
        /// fill it in; SubmitRegistration uses this for username and password.
        /// </summary>
        public NameValuePair2 GetRegistrationField(string name, bool create) {
            NameValuePair2 field = (NameValuePair2) DictionaryHelper.Get(registrationFields, name);
            if (field == null && create) {
                field = new NameValuePair2(name, "");
                DictionaryHelper.SetValue(registrationFields, name, field);
            }
            return field;
        }

        /// <summary>
        /// Returns the registration field table, not a lock object.
        /// </summary>
        public Hashtable GetSyncLock() {
            return registrationFields;
        }

        public string GetLocalPath() {
            return authorizationIdentity;
        }

        public void SetEncoding(string value) {
            authorizationIdentity = value;
        }

        public string StartTimeoutClock() {
            string text = localJid.Node;
            string domain = "";
            if (userDomain.Length > 0) {
                domain = userDomain;
            } else if (!StringHelper.EqualsIgnoreCase(domainOverride, GetCharsetModeValue())) {
                domain = domainOverride;
            } else if (!StringHelper.EqualsIgnoreCase(serverDomain, GetServerName())) {
                domain = serverDomain;
            }

            if (domain.Length > 0) {
                text = text + "@" + domain;
            }
            return text;
        }

        /// <summary>
        /// The node part of the local JID, used as the user name in iq:auth, DIGEST-MD5, NTLM and
        /// GSSAPI.
        /// </summary>
        public string GetRecordFile() {
            return localJid.Node;
        }

        /// <summary>
        /// Keeps the current resource and uses userDomain as the domain; throws 602 while connected
        /// because the JID is fixed once the stream is authenticated.
        /// </summary>
        public void SetUserName(string value) {
            if (IsConnected()) {
                throw new PgpException(602, "Cannot change User while connected.");
            }
            SetJid(value, AttachCurrentThread(), GetAbsoluteTimeout());
        }

        /// <summary>
        /// The domain used to complete bare JIDs in ParseJid: domainOverride when set, otherwise
        /// the local JID's domain.
        /// </summary>
        public string IsReady() {
            if (domainOverride.Length > 0) {
                return domainOverride;
            }
            return localJid.Domain;
        }

        public void SetThreadCulture(string value) {
            domainOverride = value == null ? "" : value;
        }

        /// <summary>
        /// The server domain used for the stream's 'to', the DIGEST-MD5 URI, NTLM and many 'to'
        /// attributes; it falls back to the host name when no domain is set.
        /// </summary>
        public string GetCharsetModeValue() {
            if (serverDomain.Length > 0) {
                return serverDomain;
            }
            return GetServerName();
        }

        /// <summary>
        /// An explicit domain clears domainFromHost, so a later SetServerName no longer resets it.
        /// </summary>
        public void ApplyConfig(string value) {
            serverDomain = value == null ? "" : value;
            domainFromHost = false;
        }

        public string AttachCurrentThread() {
            return userDomain;
        }

        public void SetUserDomain(string value) {
            userDomain = value == null ? "" : value;
        }

        public string IsLegacyPlatformSecurity() {
            return password;
        }

        public void SetPassword(string value) {
            password = value;
        }

        public string GetAbsoluteTimeout() {
            return localJid.Resource;
        }

        /// <summary>
        /// Rebuilds the JID from the current node and the domain from IsReady; throws 602 while
        /// connected.
        /// </summary>
        public void SetResource(string value) {
            if (IsConnected()) {
                throw new PgpException(602, "Cannot change Resource while connected.");
            }
            SetJid(GetRecordFile(), IsReady(), value);
        }

        /// <summary>
        /// Parses a JID string, using IsReady's domain when the string does not give one.
        /// </summary>
        public Jid ParseJid(string value) {
            return new Jid(value, IsReady());
        }

        /// <summary>
        /// The full local JID, used as the 'from' attribute on outgoing stanzas.
        /// </summary>
        public string UpdateDelayClock() {
            return localJid.FullJid;
        }

        /// <summary>
        /// Resets the JID before parsing so no part of the previous value is kept.
        /// </summary>
        public void SetJid(string user, string domain, string resource) {
            localJid.Reset();
            localJid.Parse(user, domain, resource);
        }

        public int GetPresence() {
            return presence;
        }

        /// <summary>
        /// Uses the state as an index into PresenceDescriptions, so values outside 0 to 4 raise
        /// IndexOutOfRangeException before anything is changed.
        /// </summary>
        public void SetPresence(int value) {
            SetPresenceStatus(value, PresenceDescriptions[value]);
        }

        public bool GetAvailable() {
            return available;
        }

        /// <summary>
        /// Going available sends a bare presence and then a second one with show and status; going
        /// unavailable sends only if the previous state was available. The flag is stored even
        /// while disconnected, and nothing is sent when IgnorePresence is on.
        /// </summary>
        public void SetAvailable(bool value) {
            if (IsConnected() && !ignorePresence) {
                if (value) {
                    WriteXml("<presence/>");
                    SetPresenceStatus(presence, statusText);
                } else if (available) {
                    WriteXml("<presence type='unavailable'/>");
                }
            }
            available = value;
        }

        public string GetStatus() {
            return statusText;
        }

        /// <summary>
        /// Keeps the current presence state and replaces only the status text, sending it at once
        /// when connected.
        /// </summary>
        public void PassThrough(string value) {
            SetPresenceStatus(presence, value);
        }

        /// <summary>
        /// Returns "*" only when authMethods is the shared AllAuthMethods array, which
        /// ParseAuthMethods returns for "*".
        /// </summary>
        public string GetAuthMethods() {
            if (authMethods == AllAuthMethods) {
                return "*";
            }
            return StringHelper.Join(authMethods, ",");
        }

        /// <summary>
        /// Throws error 202 when none of the listed names are known.
        /// </summary>
        public void SetAuthMethods(string value) {
            authMethods = ParseAuthMethods(value);
            if (authMethods.Length == 0) {
                throw new PgpException(202, "Invalid argument: authentication method list contained no recognizable methods.");
            }
        }

        public string GetDefaultAuthMethods() {
            return StringHelper.Join(defaultAuthMethods, ",");
        }

        public void SetDefaultAuthMethods(string value) {
            defaultAuthMethods = ParseAuthMethods(value);
        }

        public string GetServerName() {
            return GetRemoteHost();
        }

        /// <summary>
        /// Two hard-coded host names set the server domain to a fixed domain and mark it as
        /// derived; any other host clears that derived domain but leaves one set explicitly through
        /// ApplyConfig.
        /// </summary>
        public void SetServerName(string value) {
            SetRemoteHost(value);
            if (StringHelper.EqualsIgnoreCase(value, "talk.google.com") || StringHelper.EqualsIgnoreCase(value, "talkx.l.google.com")) {
                ApplyConfig("gmail.com");
                domainFromHost = true;
            } else if (domainFromHost) {
                ApplyConfig("");
                domainFromHost = false;
            }
        }

        public int GetServerPort() {
            return GetRemotePort();
        }

        public void SetServerPort(int value) {
            SetRemotePort(value);
        }

        public string GetMessageOtherData() {
            return messageOther.ToText();
        }

        /// <summary>
        /// Raw XML appended inside the next message element after the HTML; it is not escaped.
        /// </summary>
        public void SetMessageOtherData(string value) {
            lock (SyncLock) {
                messageOther.SetLength(0);
                messageOther.AppendText(value == null ? "" : value);
            }
        }

        public string GetMessageThread() {
            return messageThread;
        }

        public void SetMessageThread(string value) {
            lock (SyncLock) {
                messageThread = value;
            }
        }

        public string GetMessageSubject() {
            return messageSubject;
        }

        public void SetMessageSubject(string value) {
            lock (SyncLock) {
                messageSubject = value;
            }
        }

        public int GetMessageType() {
            return messageType;
        }

        public void SetMessageType(int value) {
            lock (SyncLock) {
                messageType = value;
            }
        }

        public string GetMessageText() {
            return messageText;
        }

        public void SetMessageText(string value) {
            messageText = value;
        }

        public string GetMessageHtml() {
            return messageHtml;
        }

        /// <summary>
        /// With ParseHTML on, the HTML is run through htmlParser into fresh buffers, and both
        /// messageHtml and messageText are replaced by what the Raise* callbacks collected.
        /// Otherwise the value is stored as given and messageText is left alone.
        /// </summary>
        public void SetMessageHtml(string value) {
            if (parseHtml) {
                htmlText = new TextBuffer2();
                plainText = new TextBuffer2();
                htmlParser.WriteText(value);
                messageHtml = htmlText.ToText();
                messageText = plainText.ToText();
            } else {
                messageHtml = value;
            }
        }

        public string GetMessageXml() {
            return messageXml;
        }

        public string GetMessageDelayStamp() {
            return messageDelayStamp;
        }

        public override string GetFileName() {
            return localFile;
        }

        public override void SetFileName(string value) {
            localFile = value;
        }

        public string GetDownloadPath() {
            return downloadPath;
        }

        public void SetDownloadPath(string value) {
            downloadPath = value;
        }

        /// <summary>
        /// Validates the index and fills an empty slot before returning, so callers never see null
        /// for an index in range.
        /// </summary>
        public ContactInfo GetBuddy(int index) {
            EnsureBuddy(index);
            return (ContactInfo) roster.Get(index);
        }

        private void SetBuddy(int index, ContactInfo buddy) {
            EnsureBuddy(index);
            roster.Set(buddy, index);
        }

        /// <summary>
        /// Indexes outside 0 to count minus 1 throw error 202.
        /// </summary>
        private void EnsureBuddy(int index) {
            if (index < 0 || index >= roster.GetCount()) {
                throw new PgpException(202, "Invalid XMPPBuddyIndex.");
            }
            if (roster.Get(index) == null) {
                roster.Set(new ContactInfo(this), index);
            }
        }

        public ObjectList GetBuddies() {
            return roster;
        }

        public int GetBuddyCount() {
            return roster.GetCount();
        }

        /// <summary>
        /// The contact's StatusText holds its roster groups as a comma list, so it is passed as the
        /// groups argument.
        /// </summary>
        public void SaveBuddy(ContactInfo buddy) {
            AddRosterItem(buddy.GetFullAddress(), buddy.GetDisplayName(), buddy.GetStatusText());
        }

        /// <summary>
        /// Passing empty groups makes RemoveRosterItem send a full roster removal instead of
        /// removing groups.
        /// </summary>
        public void RemoveBuddy(int index) {
            RemoveRosterItem(GetBuddy(index).GetFullAddress(), "", "");
        }

        /// <summary>
        /// A valueless property reads a setting and any other value writes it, after which "" is
        /// returned. MessageXML, MessageDeliveryReceiptId and MessageDelayTimestamp can only be
        /// read, and unknown names go to the base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(ConfigProperty property) {
            if (property.IsNamed("MessageXML")) {
                if (property.IsValueless()) {
                    return GetMessageXml();
                }
            } else if (property.IsNamed("ParseHTML")) {
                if (property.IsValueless()) {
                    return parseHtml.ToString();
                }
                parseHtml = property.GetBooleanValue();
            } else if (property.IsNamed("AuthorizationIdentity")) {
                if (property.IsValueless()) {
                    return GetLocalPath();
                }
                SetEncoding(property.GetRawValue());
            } else if (property.IsNamed("DefaultAuthMethods")) {
                if (property.IsValueless()) {
                    return GetDefaultAuthMethods();
                }
                SetDefaultAuthMethods(property.GetRawValue());
            } else if (property.IsNamed("IgnorePresence")) {
                if (property.IsValueless()) {
                    return ignorePresence.ToString();
                }
                ignorePresence = property.GetBooleanValue();
            } else if (property.IsNamed("RetrieveRoster")) {
                if (property.IsValueless()) {
                    return retrieveRoster.ToString();
                }
                retrieveRoster = property.GetBooleanValue();
            } else if (property.IsNamed("UseCompression")) {
                if (property.IsValueless()) {
                    return useCompression.ToString();
                }
                useCompression = property.GetBooleanValue();
            } else if (property.IsNamed("SendSubscriptionResponse")) {
                if (property.IsValueless()) {
                    return sendSubscriptionResponse.ToString();
                }
                sendSubscriptionResponse = property.GetBooleanValue();
            } else if (property.IsNamed("FireAsMessage")) {
                if (property.IsValueless()) {
                    if (fireAsMessageCodes.Length <= 0) {
                        return fireAsMessageCodes;
                    }
                    return StringHelper.Substring(fireAsMessageCodes, 1, fireAsMessageCodes.Length - 1);
                }
                // Wrapped in commas so HandleMessage can match whole codes, as described at
                // fireAsMessageCodes.
                fireAsMessageCodes = "," + property.GetRawValue() + ",";
            } else if (property.IsNamed("FacebookAccessToken") || property.IsNamed("AccessToken")) {
                if (property.IsValueless()) {
                    return accessToken;
                }
                accessToken = property.GetRawValue();
            } else if (property.IsNamed("FacebookAppId") || property.IsNamed("ClientId")) {
                if (property.IsValueless()) {
                    return clientId;
                }
                clientId = property.GetRawValue();
            } else if (property.IsNamed("EscapeNameAndGroup")) {
                if (property.IsValueless()) {
                    return escapeNameAndGroup.ToString();
                }
                escapeNameAndGroup = property.GetBooleanValue();
            } else if (property.IsNamed("Overwrite")) {
                if (property.IsValueless()) {
                    return overwrite.ToString();
                }
                overwrite = property.GetBooleanValue();
            } else if (property.IsNamed("BlockSize")) {
                if (property.IsValueless()) {
                    return blockSize.ToString();
                }
                blockSize = property.GetIntValue();
            } else if (property.IsNamed("EnableMessageDeliveryReceipts")) {
                if (property.IsValueless()) {
                    return deliveryReceipts.ToString();
                }
                deliveryReceipts = property.GetBooleanValue();
            } else if (property.IsNamed("MessageDeliveryReceiptId")) {
                if (property.IsValueless()) {
                    return deliveryReceiptId;
                }
            } else if (property.IsNamed("MessageId")) {
                if (property.IsValueless()) {
                    return messageCounter.ToString();
                }
                messageCounter = property.GetIntValue();
            } else if (property.IsNamed("MessageDelayTimestamp")) {
                if (property.IsValueless()) {
                    return GetMessageDelayStamp();
                }
            } else {
                return base.ApplyConfigProperty(property);
            }
            return "";
        }

        /// <summary>
        /// Clears the stored domain so SetUserName rebuilds the JID with userDomain. If connecting
        /// fails, the connection is torn down before the exception is rethrown.
        /// </summary>
        public void Login(string user, string pass) {
            localJid.Domain = "";
            SetUserName(user);
            SetPassword(pass);
            ((ExpectSession) this).StartTimeoutClock();
            try {
                Connect();
            } catch (PgpException) {
                Disconnect();
                throw;
            }
        }

        /// <summary>
        /// True connects through Connect; false only disconnects through the base class when a
        /// connection exists.
        /// </summary>
        public override void ConnectInternal(bool connect) {
            if (connect) {
                Connect();
                return;
            }
            if (IsConnected()) {
                base.ConnectInternal(false);
            }
        }

        /// <summary>
        /// The login sequence; each step depends on the one before it, because TLS, SASL success
        /// and compression each restart the stream and features are reread from the new header.
        /// Holding SyncLock for the whole sequence keeps other senders out until login completes.
        /// </summary>
        public void Connect() {
            lock (SyncLock) {
                try {
                    ResetState();
                    sslState = 0;
                    // Immediate SSL applies in mode 1, or in automatic mode on any port other than
                    // 5222.
                    bool implicitSsl = GetConnectionMode() == 1 || GetConnectionMode() == 0 && GetRemotePort() != 5222;
                    OnReplyText(2, "Connecting to server.");
                    // Records whether SSL starts at once, so OnConnectionStateChanged can hold
                    // back the first code-0 state event in that case.
                    connectStage = implicitSsl ? 1 : 0;
                    SetConnected(true, true);
                    if (GetConnectionMode() == 1 || GetConnectionMode() == 0 && GetRemotePort() != 5222) {
                        StartSslDefault();
                    }
                    OnReplyText(2, "Opening XML streams.");
                    OpenStreams();
                    // STARTTLS is required in mode 2, or in automatic mode on port 5222; if the
                    // server did not offer it (or the mode left tlsAvailable unset), login fails
                    // with 606.
                    if (GetConnectionMode() == 2 || GetConnectionMode() == 0 && GetRemotePort() == 5222) {
                        if (tlsAvailable) {
                            StartTls();
                        } else {
                            throw new PgpException(606, "User requires SSL, but the server does not support it.");
                        }
                    }
                    // SASL success resets and reopens the stream, so the bind, session and
                    // compression flags read afterwards come from the new stream's features.
                    Authenticate();
                    // Compression is negotiated only after authentication and only when the server
                    // listed at least one method.
                    if (useCompression && compressionMethods.GetCount() > 0) {
                        StartCompression();
                    }
                    if (bindAvailable) {
                        OnReplyText(2, "Binding resource.");
                        BindResource();
                    }
                    if (sessionAvailable) {
                        OnReplyText(2, "Initiating IM session.");
                        StartSession();
                    }
                    if (retrieveRoster) {
                        RetrieveRosterList();
                    }
                    OnReplyText(2, "Setting status to 'available'.");
                    SetAvailable(true);
                    OnReplyText(2, "Login complete.");
                } finally {
                    RestorePreviousThread();
                }
            }
        }

        /// <summary>
        /// Only acts while a stream is open on a live connection. Transfers are dropped and
        /// unavailable presence and the closing tag are sent before the base class closes the
        /// socket, and the loop in the finally block runs until IsConnected reports false.
        /// </summary>
        public override void Disconnect() {
            lock (SyncLock) {
                if (streamOpen && IsConnected()) {
                    try {
                        ((ExpectSession) this).StartTimeoutClock();
                        CancelTransfers();
                        SetAvailable(false);
                        CloseStreams();
                    } finally {
                        base.Disconnect();
                        while (IsConnected()) {
                            ((ExpectSession) this).GetSyncLock();
                        }
                        ((ExpectSession) this).TimeoutStart = 0L;
                    }
                }
            }
        }

        /// <summary>
        /// Sends the header addressed to the server domain, then loops under SyncLock until
        /// OnStreamStart and the stream features have arrived. For a legacy stream without
        /// features, OnStreamStart sets featuresReceived itself.
        /// </summary>
        public void OpenStreams() {
            string header = "<?xml version='1.0'?><stream:stream to='" + GetCharsetModeValue() + "' xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' version='1.0'>";
            WriteXml(header);
            streamOpen = true;
            lock (SyncLock) {
                while (!streamHeaderReceived || !featuresReceived) {
                    ((ExpectSession) this).GetSyncLock();
                }
            }
        }

        /// <summary>
        /// Clears the nesting flag on both stream parsers before the closing tag is written through
        /// WriteXml. The codec is dropped only after that write, so the closing tag still goes out
        /// compressed.
        /// </summary>
        public void CloseStreams() {
            if (streamOpen) {
                outgoingStream.SetNestingFlag(false);
                incomingStream.SetNestingFlag(false);
                WriteXml(StreamClose);
                streamOpen = false;
                if (compressor != null) {
                    compressor.CloseStreams();
                    compressor = null;
                }
            }
        }

        /// <summary>
        /// Opens an unauthenticated stream when not already connected and closes it again
        /// afterwards. The reply is handled by HandleIq, which calls ParseRegistrationFields to
        /// fill registrationFields with the server's form.
        /// </summary>
        public void Register(string server) {
            lock (SyncLock) {
                bool connectHere = !IsConnected();
                if (connectHere) {
                    ResetState();
                    ((ExpectSession) this).StartTimeoutClock();
                    SetServerName(server);
                    SetConnected(true, true);
                    OpenStreams();
                }
                string request = "<iq type='get' id='" + NextRequestId();
                // The 'to' attribute is added only when a server domain was set explicitly.
                if (serverDomain != null && serverDomain.Length > 0) {
                    request = request + "' to='" + GetCharsetModeValue();
                }
                request += "'><query xmlns='jabber:iq:register'/></iq>";
                try {
                    SendAndExpect(request, "iq", "", false);
                } finally {
                    if (connectHere) {
                        Disconnect();
                    }
                }
            }
        }

        public void SetRegistrationField(string name, string value) {
            DictionaryHelper.SetValue(registrationFields, name, new NameValuePair2(name, value));
        }

        /// <summary>
        /// Username and password default to the current node and password when the form left them
        /// empty; only fields with non-empty values are sent, and names and values are inserted
        /// without escaping.
        /// </summary>
        public void SubmitRegistration(string server) {
            lock (SyncLock) {
                bool connectHere = !IsConnected();
                if (connectHere) {
                    ResetState();
                    ((ExpectSession) this).StartTimeoutClock();
                    SetServerName(server);
                    SetConnected(true, true);
                    OpenStreams();
                }
                NameValuePair2 userField = GetRegistrationField("username", true);
                if (userField.GetValue().Length == 0) {
                    userField.SetValue(localJid.Node);
                }
                NameValuePair2 passwordField = GetRegistrationField("password", true);
                if (passwordField.GetValue().Length == 0) {
                    passwordField.SetValue(password);
                }
                TextBuffer2 fields = new TextBuffer2();
                IEnumerator keys = DictionaryHelper.GetKeys(registrationFields);
                while (keys.MoveNext()) {
                    NameValuePair2 field = (NameValuePair2) DictionaryHelper.Get(registrationFields, keys.Current);
                    if (field.Value.Length > 0) {
                        fields.AppendText("<" + field.Key + ">" + field.Value + "</" + field.Key + ">");
                    }
                }
                string request = "<iq type='set' to='" + GetCharsetModeValue() + "' id='" + NextRequestId() + "'><query xmlns='jabber:iq:register'>" + fields.ToText() + "</query></iq>";
                try {
                    SendAndExpect(request, "iq", "", false);
                } finally {
                    if (connectHere) {
                        Disconnect();
                    }
                }
            }
        }

        /// <summary>
        /// Waits for the stream error that follows account removal; SendAndWait's disconnect check
        /// is skipped for these arrays, and the session is then torn down.
        /// </summary>
        public void Unregister() {
            string request = "<iq type='set' id='" + NextRequestId() + "'><query xmlns='jabber:iq:register'><remove/></query></iq>";
            SendAndWait(request, StreamErrorTags, StreamErrorNamespaces, true);
            Disconnect();
        }

        /// <summary>
        /// Legacy jabber:iq:auth login: it asks which fields the server wants, checks that an
        /// allowed method is offered, then answers every field the server listed. With only
        /// plaintext allowed (useDigest false) and only digest offered, the third check throws 607.
        /// </summary>
        public void AuthenticateIq(bool useDigest, bool usePlaintext) {
            string query = "<iq type='get' id='" + NextRequestId() + "'><query xmlns='jabber:iq:auth'><username>" + GetRecordFile() + "</username></query></iq>";
            SendRequest(query);
            // Positions the DOM on the query element of the reply so the HasNode checks and the
            // loop below look at its children.
            stanzaParser.ExpectXPath("/iq/query/");
            bool hasDigest = stanzaParser.HasNode("digest");
            bool hasPassword = stanzaParser.HasNode("password");
            if (!hasDigest && !hasPassword) {
                throw new PgpException(ErrorAuthFailed, "Cannot authenticate using known IQ authentication methods.");
            }
            if (!usePlaintext && !hasDigest) {
                throw new PgpException(ErrorAuthFailed, "Cannot authenticate using digest IQ authentication.");
            }
            if (!useDigest && !hasPassword) {
                throw new PgpException(ErrorAuthFailed, "Cannot authenticate using plaintext IQ authentication.");
            }
            int count = stanzaParser.GetChildNodes().GetCount();
            TextBuffer2 request = new TextBuffer2();
            request.AppendText("<iq type='set' id='" + NextRequestId() + "'>");
            request.AppendText("<query xmlns='jabber:iq:auth'>");
            // Children are 1-based; each is entered and left again with "..", so the loop stays on
            // the query element.
            for (int index = 1; index <= count; index++) {
                stanzaParser.ExpectXPath("[" + index.ToString() + "]");
                if (IsNode("resource")) {
                    if (GetAbsoluteTimeout().Length > 0) {
                        request.AppendText("<resource>" + GetAbsoluteTimeout() + "</resource>");
                    } else {
                        request.AppendText("<resource/>");
                    }
                } else if (IsNode("username")) {
                    request.AppendText("<username>" + GetRecordFile() + "</username>");
                } else if (IsNode("digest") && useDigest) {
                    request.AppendText("<digest>" + ComputeDigest() + "</digest>");
                } else if (IsNode("password") && !useDigest) {
                    request.AppendText("<password>" + IsLegacyPlatformSecurity() + "</password>");
                } else if (stanzaParser.GetDomText().Length > 0) {
                    string name = stanzaParser.GetValueText();
                    request.AppendText("<" + name + ">" + stanzaParser.GetDomText() + "</" + name + ">");
                }
                stanzaParser.ExpectXPath("..");
            }
            request.AppendText("</query>");
            request.AppendText("</iq>");
            SendRequest(request.ToText());
        }

        /// <summary>
        /// The server's reply reaches HandleIq, whose bind branch replaces localJid with the JID
        /// the server assigns.
        /// </summary>
        public void BindResource() {
            string start = "<iq type='set' id='" + NextRequestId() + "'>";
            string bind = "";
            string resource = GetAbsoluteTimeout();
            if (resource.Length > 0) {
                bind = "<bind xmlns='urn:ietf:params:xml:ns:xmpp-bind'><resource>" + resource + "</resource></bind>";
            } else {
                bind = "<bind xmlns='urn:ietf:params:xml:ns:xmpp-bind'/>";
            }
            SendRequest(start + bind + "</iq>");
        }

        public void StartSession() {
            SendRequest("<iq type='set' id ='" + NextRequestId() + "'><session xmlns='urn:ietf:params:xml:ns:xmpp-session'/></iq>");
        }

        /// <summary>
        /// The reply reaches HandleRoster with type result, which replaces the whole local roster.
        /// </summary>
        public void RetrieveRosterList() {
            OnReplyText(2, "Retrieving roster (buddy list).");
            SendRequest("<iq id='" + NextRequestId() + "' type='get'><query xmlns='jabber:iq:roster'/></iq>");
        }

        /// <summary>
        /// Builds and sends one message and returns its id. When not connected, it connects first
        /// and disconnects after writing. The message fields are cleared before connecting, so the
        /// next message never carries them over.
        /// </summary>
        public string SendMessage(string to) {
            string result;
            lock (SyncLock) {
                bool connectHere = !IsConnected();
                string toAttribute = " to='" + ParseJid(to).FullJid + "'";
                string fromAttribute = " from='" + UpdateDelayClock() + "'";
                // messageType indexes MessageTypeNames directly and must lie in 0 to 4.
                string typeAttribute = " type='" + MessageTypeNames[messageType] + "'";
                // NextMessageId also overwrites lastRequestId, the id OnStanza matches iq replies
                // against.
                string id = "XMPPMessage" + NextMessageId();
                string thread = "";
                string subject = "";
                string body = "";
                string receipt = "";
                // Thread, subject, HTML and other data are inserted verbatim, so callers supply
                // them as valid XML; only the plain text body is escaped.
                if (messageThread.Length > 0) {
                    thread = "<thread>" + messageThread + "</thread>";
                }
                if (messageSubject.Length > 0) {
                    subject = "<subject>" + messageSubject + "</subject>";
                }
                if (messageText.Length > 0) {
                    body = "<body>" + EscapeXml(messageText) + "</body>";
                } else if (messageHtml.Length > 0) {
                    body = "<body/>";
                }
                if (deliveryReceipts) {
                    receipt = "<request xmlns='urn:xmpp:receipts'/>";
                }
                string message = "<message" + toAttribute + fromAttribute + typeAttribute + " id='" + id + "'>" + thread + subject + body + messageHtml + messageOther.ToText() + receipt + "</message>";
                messageThread = "";
                messageSubject = "";
                messageHtml = "";
                messageText = "";
                messageOther.SetLength(0);
                if (connectHere) {
                    Connect();
                }
                WriteXml(message);
                if (connectHere) {
                    ((ExpectSession) this).GetSyncLock();
                    Disconnect();
                }
                result = id;
            }
            return result;
        }

        public void SendXml(string xml) {
            WriteXml(xml);
        }

        /// <summary>
        /// After approving, a directed presence is sent so the new contact receives this client's
        /// status.
        /// </summary>
        public void ApproveSubscription(string jid) {
            jid = ParseJid(jid).BareJid;
            WriteXml("<presence to='" + jid + "' type='subscribed'/>");
            WriteXml("<presence to='" + jid + "'/>");
        }

        public void DenySubscription(string jid) {
            WriteXml("<presence to='" + ParseJid(jid).BareJid + "' type='unsubscribed'/>");
        }

        public void Subscribe(string jid) {
            WriteXml("<presence to='" + ParseJid(jid).BareJid + "' type='subscribe'/>");
        }

        public void Unsubscribe(string jid) {
            WriteXml("<presence to='" + ParseJid(jid).BareJid + "' type='unsubscribe'/>");
        }

        /// <summary>
        /// Writes a roster set from a contact: StatusText is the comma list of groups, DisplayName
        /// becomes the name attribute and Group the nickname attribute, and empty values are left
        /// out.
        /// </summary>
        public void UpdateRosterItem(ContactInfo buddy) {
            TextBuffer2 groups = new TextBuffer2();
            if (buddy.StatusText.Length > 0) {
                PathQuery tokens = new PathQuery(buddy.StatusText, ",");
                while (tokens.HasMoreTokens()) {
                    string group = tokens.NextToken();
                    if (escapeNameAndGroup) {
                        group = EscapeXml(group);
                    }
                    groups.AppendText("<group>" + group + "</group>");
                }
            }
            string nameAttribute = buddy.DisplayName.Length > 0 ? " name='" + (escapeNameAndGroup ? EscapeXml(buddy.DisplayName) : buddy.DisplayName) + "'" : "";
            string nicknameAttribute = buddy.Group.Length > 0 ? " nickname='" + (escapeNameAndGroup ? EscapeXml(buddy.Group) : buddy.Group) + "'" : "";
            string request = "<iq from='" + UpdateDelayClock() + "' type='set' id='" + NextRequestId() + "'><query xmlns='jabber:iq:roster'><item jid='" + buddy.Address.BareJid + "'" + nameAttribute + nicknameAttribute + ">" + groups.ToText() + "</item></query></iq>";
            SendRequest(request);
        }

        /// <summary>
        /// Merges new groups into those of a known contact, or starts a new contact. Duplicates are
        /// dropped in first-seen order: "Friends,Work" plus "Work,Family" gives
        /// "Friends,Work,Family". The local roster is not changed here; it is updated when the
        /// server pushes the change back.
        /// </summary>
        public void AddRosterItem(string jid, string name, string groups) {
            Jid target = ParseJid(jid);
            ContactInfo buddy = FindBuddy(target);
            if (buddy == null) {
                buddy = new ContactInfo(this);
                buddy.Address = target;
                buddy.DisplayName = name;
            }
            string[] current = StringHelper.Split(buddy.GetStatusText(), ",");
            string[] added = StringHelper.Split(groups, ",");
            ObjectList merged = new ObjectList();
            foreach (string group in current) {
                if (merged.IndexOf(group) < 0) {
                    merged.Add(group);
                }
            }
            foreach (string group in added) {
                if (merged.IndexOf(group) < 0) {
                    merged.Add(group);
                }
            }
            buddy.StatusText = StringHelper.Join((string[]) merged.ToArray(typeof(string)), ",");
            UpdateRosterItem(buddy);
        }

        /// <summary>
        /// Unknown JIDs are ignored. Empty groups remove the whole roster item; otherwise the
        /// listed groups are taken off the contact, so removing "Work" from "Friends,Work" leaves
        /// "Friends".
        /// </summary>
        public void RemoveRosterItem(string jid, string name, string groups) {
            Jid target = ParseJid(jid);
            ContactInfo buddy = FindBuddy(target);
            if (buddy == null) {
                return;
            }
            if (groups == null || groups.Length == 0) {
                SendRequest("<iq from ='" + UpdateDelayClock() + "' type='set' id='" + NextRequestId() + "'><query xmlns='jabber:iq:roster'><item jid='" + target.BareJid + "' subscription='remove'/></query></iq>");
                return;
            }
            string[] current = StringHelper.Split(buddy.GetStatusText(), ",");
            string[] removed = StringHelper.Split(groups, ",");
            ObjectList remaining = new ObjectList();
            foreach (string group in current) {
                if (remaining.IndexOf(group) < 0) {
                    remaining.Add(group);
                }
            }
            foreach (string group in removed) {
                remaining.Remove(group);
            }
            buddy.StatusText = StringHelper.Join((string[]) remaining.ToArray(typeof(string)), ",");
            UpdateRosterItem(buddy);
        }

        public void ChangePassword(string newPassword) {
            SendRequest("<iq from='" + UpdateDelayClock() + "' type='set' id='" + NextRequestId() + "'><query xmlns='jabber:iq:register'><username>" + localJid.Node + "</username><password>" + newPassword + "</password></query></iq>");
        }

        /// <summary>
        /// Stores the state and text even when disconnected; they are sent on the next
        /// SetAvailable(true).
        /// </summary>
        public void SetPresenceStatus(int value, string status) {
            presence = value;
            statusText = status;
            if (IsConnected()) {
                SendPresence();
            }
        }

        public void ProbePresence(string jid) {
            WriteXml("<presence type='probe' to='" + ParseJid(jid).FullJid + "'/>");
        }

        /// <summary>
        /// Offers a file to a peer by stream initiation. ContentType holds the id of the iq in
        /// flight and Label the session id. The peer's result reaches HandleStreamInitiation, which
        /// sends the IBB open; each later result makes HandleIq send the next block.
        /// </summary>
        public override void ConnectFromFile(string to) {
            if (localFile == null || localFile.Length <= 0) {
                if (sendStream == null) {
                    throw new PgpException(610, "LocalFile and SendStream cannot both empty.");
                }
            }
            string toAttribute = " to='" + ParseJid(to).FullJid + "'";
            string fromAttribute = " from='" + UpdateDelayClock() + "'";
            TransferStream transfer = new TransferStream(0);
            transfer.ContentType = NextRequestId();
            transfer.Label = NextRequestId();
            try {
                transfer.OpenInput(localFile, sendStream, sendStreamName);
            } catch (IOException ex) {
                transfer.FlushQuietly(closeStreamAfterTransfer);
                throw new PgpException(611, "Cannot send file: " + ex.Message);
            }
            // One-element arrays act as out parameters: the sink may reject the transfer or rename
            // the file.
            bool[] accept = new bool[1]{true};
            string[] fileName = new string[1]{transfer.FileName};
            FireFileTransfer(transfer.ChunkSize, transfer.Label, to, fileName, transfer.LastModified, transfer.Total, accept);
            transfer.FileName = fileName[0];

            // A rejected or unnamed transfer is closed without a close stanza; only the empty name
            // is an error.
            if (!accept[0] || transfer.FileName == null || transfer.FileName.Length <= 0) {
                CloseTransfer(transfer, null, false, false);
                if (transfer.FileName == null || transfer.FileName.Length <= 0) {
                    throw new PgpException(611, "Cannot send file: filename cannot be empty.");
                }
                return;
            }

            string fileElement = "<file xmlns='http://jabber.org/protocol/si/profile/file-transfer'";
            fileElement = fileElement + " name='" + EscapeXml(transfer.FileName) + "'";
            if (transfer.LastModified != null && transfer.LastModified.Length > 0) {
                fileElement = fileElement + " date='" + transfer.LastModified + "'";
            }
            fileElement = fileElement + " size='" + transfer.Total.ToString() + "'/>";

            // Only in-band bytestreams are offered as the stream method, and
            // HandleStreamInitiation accepts only that choice in the reply.
            string offer = "<iq type='set' id='" + transfer.ContentType + "'" + toAttribute + fromAttribute + "><si xmlns='http://jabber.org/protocol/si' id='" + transfer.Label +
                           "' profile='http://jabber.org/protocol/si/profile/file-transfer'>" + fileElement +
                           "<feature xmlns='http://jabber.org/protocol/feature-neg'><x xmlns='jabber:x:data' type='form'><field var='stream-method' type='list-single'><option><value>http://jabber.org/protocol/ibb</value></option></field></x></feature></si></iq>";
            // The transfer is listed only after the offer was written, so a failed write leaves
            // nothing behind for HandleStreamInitiation to find.
            try {
                WriteXml(offer);
                lock (SyncLock) {
                    transfers.Add(transfer);
                }
            } catch (PgpException) {
                CloseTransfer(transfer, null, false, false);
                throw;
            }
        }

        /// <summary>
        /// A non-null stream replaces the local file as the source.
        /// </summary>
        public void SetSendStream(ByteStream2 stream, string name) {
            sendStream = stream;
            sendStreamName = name;
            if (sendStream != null) {
                localFile = "";
            }
        }

        /// <summary>
        /// Incoming transfers are written to this stream when set; it is passed to OpenOutput in
        /// HandleIbb.
        /// </summary>
        public override void SetMessageSink(ByteStream2 stream) {
            receiveStream = stream;
        }

        /// <summary>
        /// Abandons all transfers before the base class interrupts the connection.
        /// </summary>
        public override void Interrupt() {
            CancelTransfers();
            base.Interrupt();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Initial settings: resource, linger, a 20-second timeout, default connection mode 2, no
        /// host, mode 3 and port 5222, then a fresh stream state.
        /// </summary>
        private void SetDefaults() {
            SetResource("IPWorks XMPP Agent");
            this.SetLinger(true);
            SetTimeoutSeconds(20);
            defaultConnectionMode = 2;
            SetServerName("");
            SetConnectionMode(3);
            SetServerPort(5222);
            ResetState();
        }

        /// <summary>
        /// Prepares for a new XML stream; it runs before every stream start (connect, after TLS,
        /// after SASL success, after compression). Every feature flag, the request counter and the
        /// awaited reply are cleared, while credentials, roster and message fields are kept.
        /// </summary>
        private void ResetState() {
            incomingStream.CloseOpenElement();
            incomingStream.SetBuildDom(false);
            incomingStream.SetNestingFlag(true);
            outgoingStream.CloseOpenElement();
            outgoingStream.SetBuildDom(false);
            outgoingStream.SetNestingFlag(true);
            stanzaParser.CloseOpenElement();
            stanzaParser.SetCacheContent(true);
            stanzaParser.SetBuildDom(true);
            streamId = "";
            streamVersion = 0;
            bindAvailable = false;
            sessionAvailable = false;
            tlsAvailable = false;
            skipSaslMechanisms = false;
            featuresReceived = false;
            requestCounter = 0;
            lastRequestId = "";
            base.ResponseText = "";
            waitingForResponse = false;
            streamOpen = false;
            streamHeaderReceived = false;
            serverAuthMethods.SetCount(0);
            compressionMethods.SetCount(0);
        }

        /// <summary>
        /// Replaces the field table with the children of the query element, skipping instructions
        /// and any data form; any parse error becomes error 603.
        /// </summary>
        private void ParseRegistrationFields() {
            try {
                registrationFields.Clear();
                stanzaParser.ExpectXPath("/iq/query");
                int count = stanzaParser.GetChildNodes().GetCount();
                for (int index = 1; index <= count; index++) {
                    stanzaParser.ExpectXPath("/iq/query/[" + index.ToString() + "]");
                    string name = stanzaParser.GetValueText();
                    if (!StringHelper.EqualsIgnoreCase(name, "instructions") && !IsNode("x", DataFormsNamespace)) {
                        DictionaryHelper.SetValue(registrationFields, name, new NameValuePair2(name, stanzaParser.GetDomText()));
                    }
                }
            } catch (PgpException ex) {
                throw new PgpException(603, "XML data is invalid: " + PgpException.GetMessage(ex));
            }
        }

        /// <summary>
        /// Runs one SASL exchange. Each branch ends with the server's final reply in stanzaParser,
        /// which the checks after the branches inspect.
        /// </summary>
        private void AuthenticateSasl(string method) {
            OnReplyText(2, "Authenticating using " + method + ".");
            if (StringHelper.EqualsIgnoreCase(method, "SASL/PLAIN")) {
                PlainAuthHeaderBuilder plain = new PlainAuthHeaderBuilder();
                // The PLAIN header from the identity, password and authorization identity is
                // encoded with StringHelper.EncodeTextByCode before it is sent.
                string credentials = StringHelper.EncodeTextByCode(1, plain.BuildHeader(StartTimeoutClock(), IsLegacyPlatformSecurity(), authorizationIdentity));
                SendAndWait("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='PLAIN'>" + credentials + "</auth>", SaslResultTags, SaslResultNamespaces, false);
            } else if (StringHelper.EqualsIgnoreCase(method, "SASL/DIGEST-MD5")) {
                SendAndExpect("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='DIGEST-MD5'/>", "challenge", "urn:ietf:params:xml:ns:xmpp-sasl", false);
                DigestAuthHeaderBuilder digest = new DigestAuthHeaderBuilder();
                digest.SetVersion(1);
                // The digest URI names the server domain, not the host, so it has to match the
                // domain the server knows itself by.
                digest.SetDigestUri("xmpp/" + GetCharsetModeValue());
                digest.ProcessChallenge(stanzaParser.GetDomText());
                string response = digest.BuildHeader(GetRecordFile(), IsLegacyPlatformSecurity(), authorizationIdentity);
                // Line breaks from the header builder are removed because the response travels as
                // element text.
                SendAndWait("<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl'>" + response.Replace("\r\n", "") + "</response>", DigestResponseTags, DigestResponseNamespaces, false);
                // A second challenge carries the server's rspauth value; it is answered with an
                // empty response and the final success or failure is awaited.
                if (IsNode("challenge", "urn:ietf:params:xml:ns:xmpp-sasl")) {
                    digest.ProcessChallenge(stanzaParser.GetDomText());
                    rspAuth = digest.GetRspAuth();
                    SendAndWait("<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl'/>", SaslResultTags, SaslResultNamespaces, false);
                }
            } else if (StringHelper.EqualsIgnoreCase(method, "SASL/NTLM")) {
                SendAndExpect("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='NTLM'/>", "challenge", "urn:ietf:params:xml:ns:xmpp-sasl", false);
                // NTLM can take several rounds; each challenge is answered until the server sends
                // success or failure, and a challenge of "=" is treated as empty.
                while (IsNode("challenge", "urn:ietf:params:xml:ns:xmpp-sasl")) {
                    string challenge = stanzaParser.GetDomText();
                    if (challenge.Equals("=")) {
                        challenge = "";
                    }
                    string response = this.BuildAuthToken("NTLM", GetRecordFile(), IsLegacyPlatformSecurity(), GetCharsetModeValue(), challenge);
                    SendAndWait("<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl'>" + response + "</response>", NtlmResponseTags, NtlmResponseNamespaces, false);
                }
            } else if (StringHelper.EqualsIgnoreCase(method, SaslGssapi)) {
                // Without a configured SPN, "XMPP/" plus the host name is used.
                string spn = GetKerberosSpn();
                if (spn == null || spn.Length == 0) {
                    spn = "XMPP/" + GetRemoteHost();
                }
                string token = this.BuildAuthToken("Kerberos", GetRecordFile(), IsLegacyPlatformSecurity(), spn, "");
                SendAndExpect("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='GSSAPI'>" + token + "</auth>", "challenge", "urn:ietf:params:xml:ns:xmpp-sasl", false);
                // The first challenge gets the "=" response, and a second one is answered with a
                // token built from its text.
                if (IsNode("challenge", "urn:ietf:params:xml:ns:xmpp-sasl")) {
                    SendAndWait("<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl'>=</response>", GssapiResponseTags, GssapiResponseNamespaces, false);
                    if (IsNode("challenge", "urn:ietf:params:xml:ns:xmpp-sasl")) {
                        token = AddRequestHeader(stanzaParser.GetDomText(), GetRecordFile());
                        SendAndWait("<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl'>" + token + "</response>", GssapiResponseTags, GssapiResponseNamespaces, false);
                    }
                }
            } else if (StringHelper.EqualsIgnoreCase(method, SaslFacebook)) {
                // For the access-token mechanism, the challenge text is converted with
                // StringHelper.K, a trailing '&' is trimmed, access_token and api_key are
                // appended, and the whole query is converted with StringHelper.F before sending.
                SendAndExpect("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='X-FACEBOOK-PLATFORM'/>", "challenge", "urn:ietf:params:xml:ns:xmpp-sasl", false);
                TextBuffer query = new TextBuffer();
                query.SetText(StringHelper.K(1, stanzaParser.GetDomText()));
                query.TrimEnd('&');
                query.Append('&');
                query.Add("access_token=");
                query.Add(StringHelper.F(3, accessToken));
                query.Append('&');
                query.Add("api_key=");
                query.Add(StringHelper.F(3, clientId));
                SendAndWait("<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl'>" + StringHelper.F(1, query.GetText()) + "</response>", SaslResultTags, SaslResultNamespaces, false);
            } else if (StringHelper.EqualsIgnoreCase(method, SaslMessengerOAuth2)) {
                // The access token itself is the initial response, with no challenge round.
                SendAndWait("<auth xmlns=\"urn:ietf:params:xml:ns:xmpp-sasl\" mechanism=\"X-MESSENGER-OAUTH2\">" + accessToken + "</auth>", SaslResultTags, SaslResultNamespaces, false);
            } else if (StringHelper.EqualsIgnoreCase(method, SaslExternal)) {
                // The identity from StartTimeoutClock is sent as the authorization identity.
                SendAndWait("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='EXTERNAL'>" + StringHelper.EncodeTextByCode(1, StartTimeoutClock()) + "</auth>", SaslResultTags, SaslResultNamespaces, false);
            }
            // Failure gives 607, success resets and reopens the stream as SASL requires, and any
            // other final reply gives 604.
            if (IsNode("failure", "urn:ietf:params:xml:ns:xmpp-sasl")) {
                throw new PgpException(ErrorAuthFailed, "SASL authentication failed.");
            }
            if (IsNode("success", "urn:ietf:params:xml:ns:xmpp-sasl")) {
                OnReplyText(2, "SASL authentication succeeded. Reopening XML streams.");
                ResetState();
                OpenStreams();
                return;
            }
            throw new PgpException(604, "Invalid server response during SASL authentication.");
        }

        /// <summary>
        /// Uses the first method in client order that the server also advertises; the server's
        /// order does not matter. With "*" and a server offering PLAIN and DIGEST-MD5, DIGEST-MD5
        /// is used. A failed method is not followed by another.
        /// </summary>
        private void Authenticate() {
            for (int methodIndex = 0; methodIndex < authMethods.Length; methodIndex++) {
                string method = authMethods[methodIndex];
                for (int serverIndex = 0; serverIndex < serverAuthMethods.GetCount(); serverIndex++) {
                    if (!StringHelper.EqualsIgnoreCase(method, (string) serverAuthMethods.Get(serverIndex))) {
                        continue;
                    }
                    if (StringHelper.EqualsIgnoreCase(method, SaslDigestMd5) || StringHelper.EqualsIgnoreCase(method, SaslPlain) || StringHelper.EqualsIgnoreCase(method, SaslNtlm) ||
                        StringHelper.EqualsIgnoreCase(method, SaslGssapi) || StringHelper.EqualsIgnoreCase(method, SaslFacebook) || StringHelper.EqualsIgnoreCase(method, SaslMessengerOAuth2) ||
                        StringHelper.EqualsIgnoreCase(method, SaslExternal)) {
                        AuthenticateSasl(method);
                        return;
                    }
                    if (StringHelper.EqualsIgnoreCase(method, AuthIqDigest) || StringHelper.EqualsIgnoreCase(method, AuthIqPlaintext)) {
                        AuthenticateIq(StringHelper.EqualsIgnoreCase(method, AuthIqDigest), StringHelper.EqualsIgnoreCase(method, AuthIqPlaintext));
                    }
                    return;
                }
            }
            // Reached when no advertised method matched: iq:auth is tried anyway if the client
            // list allows either form, otherwise error 607.
            bool digest = false;
            bool plaintext = false;
            foreach (string method in authMethods) {
                if (StringHelper.EqualsIgnoreCase(method, AuthIqDigest)) {
                    digest = true;
                } else if (StringHelper.EqualsIgnoreCase(method, AuthIqPlaintext)) {
                    plaintext = true;
                }
            }
            if (!digest && !plaintext) {
                throw new PgpException(ErrorAuthFailed, "Cannot authenticate using current AuthMethods.");
            }
            AuthenticateIq(digest, plaintext);
        }

        /// <summary>
        /// Sends the zlib request and waits for any non-iq reply, then creates the codec and
        /// restarts the stream, so all later traffic is compressed.
        /// </summary>
        private void StartCompression() {
            for (int index = 0; index < compressionMethods.GetCount(); index++) {
                if (StringHelper.EqualsIgnoreCase("zlib", (string) compressionMethods.Get(index))) {
                    SendRequest("<compress xmlns='http://jabber.org/protocol/compress'><method>zlib</method></compress>");
                    compressor = new DeflateCodec();
                    ResetState();
                    OpenStreams();
                }
            }
        }

        /// <summary>
        /// Linear search using ContactInfo.Equals against the JID; null when no contact matches.
        /// </summary>
        private ContactInfo FindBuddy(Jid jid) {
            for (int index = 0; index < GetBuddyCount(); index++) {
                if (GetBuddy(index).Equals(jid)) {
                    return GetBuddy(index);
                }
            }
            return null;
        }

        /// <summary>
        /// Drops every transfer without sending IBB close stanzas or completion events.
        /// </summary>
        private void CancelTransfers() {
            for (int index = 0; index < transfers.GetCount(); index++) {
                ((TransferStream) transfers.Get(index)).FlushQuietly(closeStreamAfterTransfer);
            }
            transfers.Clear();
        }

        /// <summary>
        /// Arms the reply match before the request is written, so a fast reply arriving during the
        /// write is still recognized.
        /// </summary>
        private void BeginExpect(string[] tags, string[] namespaces) {
            expectedTags = tags;
            expectedNamespaces = namespaces;
            waitingForResponse = true;
            ((ExpectSession) this).StartTimeoutClock();
        }

        /// <summary>
        /// Only an iq of type error raises an exception; results and other stanzas pass.
        /// </summary>
        private void CheckIqError() {
            stanzaParser.ExpectXPath("/");
            if (IsNode("iq")) {
                string type = stanzaParser.GetAttribute("type");
                if (StringHelper.EqualsIgnoreCase(type, "result")) {
                    return;
                }
                if (StringHelper.EqualsIgnoreCase(type, "error")) {
                    ThrowIqError();
                }
            }
        }

        /// <summary>
        /// Each stream numbers its requests from 1 (ResetState zeroes the counter); the encoded
        /// counter is also kept as lastRequestId, which OnStanza uses to recognize the reply to the
        /// latest request.
        /// </summary>
        private string NextRequestId() {
            requestCounter++;
            byte[] counter = StringHelper.wN(requestCounter);
            return lastRequestId = StringHelper.GetString(StringHelper.Encode(8, counter));
        }

        /// <summary>
        /// The same id form as NextRequestId but on a separate counter; it too overwrites
        /// lastRequestId.
        /// </summary>
        private string NextMessageId() {
            messageCounter++;
            byte[] counter = StringHelper.wN(messageCounter);
            return lastRequestId = StringHelper.GetString(StringHelper.Encode(8, counter));
        }

        private void SendAndExpect(string xml, string tag, string ns, bool rtorlelix) {
            SendAndWait(xml, new string[]{tag}, new string[]{ns}, rtorlelix);
        }

        /// <summary>
        /// Writes and then loops under SyncLock while the reply is pending and the connection is
        /// up. If the connection dropped, the last stanza is checked for a stream or iq error
        /// first; then, unless the rtorlelix flag is set, error 601 is thrown. With the flag set
        /// the stream state is reset instead.
        /// </summary>
        private void SendAndWait(string xml, string[] tags, string[] namespaces, bool rtorlelix) {
            lock (SyncLock) {
                BeginExpect(tags, namespaces);
                WriteXml(xml);
                while (waitingForResponse && IsConnected()) {
                    ((ExpectSession) this).GetSyncLock();
                }
            }
            if (!IsConnected() && tags != StreamErrorTags && namespaces != StreamErrorNamespaces) {
                stanzaParser.ExpectXPath("/");
                if (IsNode("stream:error")) {
                    HandleStreamError(true);
                } else {
                    CheckIqError();
                }
                if (rtorlelix) {
                    ResetState();
                } else {
                    throw new PgpException(601, "Server disconnected.");
                }
            }
            ((ExpectSession) this).TimeoutStart = 0L;
        }

        /// <summary>
        /// Sends a request and waits for the iq result whose id equals lastRequestId, or for any
        /// non-iq stanza.
        /// </summary>
        private void SendRequest(string xml) {
            SendAndWait(xml, NoExpectedTags, NoExpectedTags, false);
        }

        /// <summary>
        /// Pending errors are raised first, so a failure recorded on the receive path surfaces on
        /// the next write. The text always passes through outgoingStream, but bytes are sent only
        /// when connected; the closing of any open element in the finally block keeps the parser
        /// usable after bad XML.
        /// </summary>
        private void WriteXml(string xml) {
            ThrowPendingErrors();
            lock (SyncLock) {
                try {
                    outgoingStream.WriteText(xml);
                } finally {
                    outgoingStream.CloseOpenElement();
                }
                if (IsConnected()) {
                    // Logs the outgoing text and clears the last received stanza text.
                    OnReplyText(0, xml);
                    base.ResponseText = "";
                    if (compressor != null) {
                        SendBytesChecked(compressor.Compress(Configuration.GetBytes(xml)));
                    } else {
                        SendBytesChecked(Configuration.GetBytes(xml));
                    }
                }
            }
        }

        /// <summary>
        /// The status text goes into the stanza unescaped.
        /// </summary>
        private void SendPresence() {
            WriteXml("<presence><show>" + PresenceShowValues[presence] + "</show><status>" + statusText + "</status></presence>");
        }

        /// <summary>
        /// Builds the message from the first child's name (the error condition) and appends the
        /// text element if present, so a conflict condition with text "Replaced" gives "conflict:
        /// Replaced". The error is stored and reported, and thrown only when asked.
        /// </summary>
        private void HandleStreamError(bool throwPending) {
            int code = 600;
            string errorMessage = "XMPP protocol error.";
            stanzaParser.ExpectXPath("/");
            if (stanzaParser.GetChildNodes().GetCount() > 0) {
                stanzaParser.ExpectXPath("[1]");
                errorMessage = stanzaParser.GetValueText();
                stanzaParser.ExpectXPath("..");
            }
            if (stanzaParser.HasNode("str:text")) {
                stanzaParser.ExpectXPath("str:text");
                errorMessage = (errorMessage.Length > 0 ? errorMessage + ": " : "") + stanzaParser.GetDomText();
                stanzaParser.ExpectXPath("..");
            }
            SetLastException(new PgpException(code, errorMessage));
            ReportError(((SecurityProvider) this).LastError);
            if (throwPending) {
                ThrowPendingErrors();
            }
        }

        private void ThrowIqError() {
            HandleIqError(true);
        }

        /// <summary>
        /// Builds "XMPP protocol error" with either the legacy code attribute or, for a cancel-type
        /// error, the condition name, then the text. A code of 404 with text "Not found" gives
        /// "XMPP protocol error (404): Not found" as error 600; a parse failure becomes 603.
        /// </summary>
        private void HandleIqError(bool throwError) {
            string message = "XMPP protocol error";
            PgpException error = null;
            try {
                stanzaParser.ExpectXPath("error");
                string code = stanzaParser.GetAttribute("code");
                string type = stanzaParser.GetAttribute("type");
                if (code.Length > 0) {
                    message = message + " (" + code + ")";
                } else if (type.Equals("cancel") && stanzaParser.GetNodeIndex() == 1) {
                    XmlNode condition = (XmlNode) stanzaParser.GetChildNodes().Get(0);
                    message = message + " (" + condition.GetLocalName() + ")";
                }

                // Moves into the text element when there is one, so GetDomText below reads its
                // content instead of the whole error element.
                if (stanzaParser.HasNode("text")) {
                    stanzaParser.ExpectXPath("text");
                }

                string text = stanzaParser.GetDomText();
                if (text.Length > 0) {
                    message = message + ": " + text;
                } else {
                    message = message + ".";
                }
                error = new PgpException(600, message);
            } catch (PgpException ex) {
                message = "XML data is invalid: " + PgpException.GetMessage(ex);
                error = new PgpException(ex, 603, message);
            }

            if (throwError) {
                throw error;
            }

            ReportError(error);
        }

        /// <summary>
        /// Reads the features of a version 1.0 stream into the flags and lists that Connect checks.
        /// featuresReceived is set in every case, which releases the wait in OpenStreams.
        /// </summary>
        private void ParseFeatures() {
            if (streamVersion >= 1) {
                for (int index = 1; index <= stanzaParser.GetChildNodes().GetCount(); index++) {
                    stanzaParser.ExpectXPath("[" + index.ToString() + "]");
                    if (IsNode("mechanisms", "urn:ietf:params:xml:ns:xmpp-sasl")) {
                        for (int mechanism = 1; mechanism <= stanzaParser.GetChildNodes().GetCount() && !skipSaslMechanisms; mechanism++) {
                            stanzaParser.ExpectXPath("mechanism[" + mechanism.ToString() + "]");
                            // Mechanisms are stored with the "SASL/" prefix so they compare
                            // directly with AllAuthMethods.
                            serverAuthMethods.Add("SASL/" + stanzaParser.GetDomText());
                            stanzaParser.ExpectXPath("..");
                        }
                    } else if (IsNode("auth", "jabber:iq:auth")) {
                        serverAuthMethods.Add(AuthIqPlaintext);
                        serverAuthMethods.Add(AuthIqDigest);
                    } else if (IsNode("bind", "urn:ietf:params:xml:ns:xmpp-bind")) {
                        bindAvailable = true;
                    } else if (IsNode("session", "urn:ietf:params:xml:ns:xmpp-session")) {
                        sessionAvailable = true;
                    } else if (IsNode("starttls", "urn:ietf:params:xml:ns:xmpp-tls")) {
                        // A server that requires TLS fails login at once when the connection mode
                        // is unset or is 3.
                        if (stanzaParser.HasNode("required")) {
                            if (!IsConnectionModeSet()) {
                                throw new PgpException(605, "TLS required but component is operating in plaintext mode.");
                            }
                            if (GetConnectionMode() == 3) {
                                throw new PgpException(605, "TLS required but SSL has been disabled.");
                            }
                        }
                        // tlsAvailable is set only when a connection mode is set, so an unset mode
                        // makes Connect's STARTTLS step fail with 606.
                        if (IsConnectionModeSet()) {
                            tlsAvailable = true;
                        }
                    } else if (IsNode("compression", "http://jabber.org/features/compress")) {
                        for (int method = 1; method <= stanzaParser.GetChildNodes().GetCount(); method++) {
                            stanzaParser.ExpectXPath("method[" + method.ToString() + "]");
                            compressionMethods.Add(stanzaParser.GetDomText());
                            stanzaParser.ExpectXPath("..");
                        }
                    }
                    stanzaParser.ExpectXPath("..");
                }
            }
            featuresReceived = true;
        }

        private bool IsNode(string name) {
            return IsNode(name, "");
        }

        /// <summary>
        /// GetLocalName holds the namespace and GetValueText the element name here; an empty
        /// namespace skips the namespace check.
        /// </summary>
        private bool IsNode(string name, string ns) {
            if (ns.Length > 0 && !stanzaParser.GetLocalName().Equals(ns)) {
                return false;
            }
            return stanzaParser.GetValueText().Equals(name);
        }

        private bool HasNamespace(string ns) {
            return stanzaParser.GetLocalName().Equals(ns);
        }

        /// <summary>
        /// Waits for proceed, upgrades the connection with StartSecurtorleLixion, then starts a new
        /// stream over it as STARTTLS requires.
        /// </summary>
        private void StartTls() {
            SendAndExpect("<starttls xmlns='urn:ietf:params:xml:ns:xmpp-tls'/>", "proceed", "urn:ietf:params:xml:ns:xmpp-tls", false);
            OnReplyText(2, "Starting TLS negotiation.");
            StartSecurtorleLixion();
            OnReplyText(2, "TLS negotiation succeeded. Reopening XML streams.");
            ResetState();
            OpenStreams();
        }

        internal override void ApplyTimeout() {
            // Sets activtorleLixionMode to 3.
            activtorleLixionMode = 3;
        }

        /// <summary>
        /// Turns an incoming presence into a FirePresence event; error presences are reported
        /// without throwing. Subscription requests are answered here only when
        /// SendSubscriptionResponse is on.
        /// </summary>
        private void HandlePresence() {
            string stanzaFrom = stanzaParser.GetAttribute("from");
            stanzaParser.GetAttribute("to");
            string stanzaType = stanzaParser.GetAttribute("type");
            if (StringHelper.EqualsIgnoreCase(stanzaType, "error")) {
                HandleIqError(false);
                return;
            }
            if (StringHelper.EqualsIgnoreCase(stanzaType, "subscribe") && sendSubscriptionResponse) {
                // The answer defaults to false, so without a sink, or when the sink leaves it
                // unset, the request is denied.
                bool[] accept = new bool[1];
                FireSubscriptionRequest(stanzaFrom, accept);
                if (accept[0]) {
                    ApproveSubscription(stanzaFrom);
                } else {
                    DenySubscription(stanzaFrom);
                }
                return;
            }
            // Any type attribute (for example unavailable) means state 0; no type means 1. A show
            // child then overrides it: show "away" gives state 2.
            int state = stanzaType.Length > 0 ? 0 : 1;
            string status = "";
            int count = stanzaParser.GetChildNodes().GetCount();
            for (int index = 1; index <= count; index++) {
                stanzaParser.ExpectXPath("[" + index.ToString() + "]");
                string nodeName = stanzaParser.GetValueText();
                if (StringHelper.EqualsIgnoreCase(nodeName, "show")) {
                    string nodeValue = stanzaParser.GetDomText();
                    for (int show = 0; show < PresenceShowValues.Length; show++) {
                        if (StringHelper.EqualsIgnoreCase(nodeValue, PresenceShowValues[show])) {
                            state = show;
                            // A status element always wins over the show description, whichever
                            // comes first.
                            if (status.Length == 0) {
                                status = PresenceDescriptions[show];
                            }
                        }
                    }
                } else if (StringHelper.EqualsIgnoreCase(nodeName, "status")) {
                    status = stanzaParser.GetDomText();
                }
                stanzaParser.ExpectXPath("..");
            }
            if (status.Length == 0) {
                status = PresenceDescriptions[state];
            }
            FirePresence(stanzaFrom, state, status);
        }

        /// <summary>
        /// Parses an incoming message and raises FireMessage. Error messages are reported through
        /// WriteTokenCode and raised as messages only when their code is in FireAsMessage.
        /// </summary>
        private void HandleMessage() {
            string stanzaFrom = stanzaParser.GetAttribute("from");
            string stanzaTo = stanzaParser.GetAttribute("to");
            string stanzaId = stanzaParser.GetAttribute("id");
            string stanzaType = stanzaParser.GetAttribute("type");
            // parse type
            int type = 0;
            for (int index = 0; index < MessageTypeNames.Length; index++) {
                if (StringHelper.EqualsIgnoreCase(stanzaType, MessageTypeNames[index])) {
                    type = index;
                    break;
                }
            }

            string errorCodes = "";
            if (type == 4) {
                stanzaParser.ExpectXPath("error");
                // 700 is used when the code attribute does not parse as a number.
                int errorCode = 700;
                try {
                    errorCode = int.Parse(stanzaParser.GetAttribute("code"));
                } catch (FormatException) {
                }
                WriteTokenCode(errorCode, stanzaParser.GetContentText());
                errorCodes = "," + errorCode.ToString() + ",";
            }

            if (type != 4 || errorCodes.Length > 0 && fireAsMessageCodes.IndexOf(errorCodes, StringComparison.Ordinal) >= 0) {
                string subject = "";
                string thread = "";
                string body = "";
                string html = "";
                TextBuffer2 other = new TextBuffer2();
                int count = stanzaParser.GetChildNodes().GetCount();
                for (int index = 1; index <= count; index++) {
                    // Absolute paths are used, so the move into the error element above does not
                    // affect the loop.
                    stanzaParser.ExpectXPath("/message/[" + index.ToString() + "]");
                    string nodeName = stanzaParser.GetValueText();
                    if (StringHelper.EqualsIgnoreCase(nodeName, "body")) {
                        body = stanzaParser.GetDomText();
                    } else if (StringHelper.EqualsIgnoreCase(nodeName, "thread")) {
                        thread = stanzaParser.GetDomText();
                    } else if (StringHelper.EqualsIgnoreCase(nodeName, "html")) {
                        // The html child is kept as markup (GetPrefixText), while body, thread and
                        // subject give their text.
                        html = stanzaParser.GetPrefixText();
                    } else if (StringHelper.EqualsIgnoreCase(nodeName, "subject")) {
                        subject = stanzaParser.GetDomText();
                    } else if (deliveryReceipts && IsNode("received", "urn:xmpp:receipts")) {
                        deliveryReceiptId = stanzaParser.GetAttribute("id");
                    } else if (deliveryReceipts && IsNode("request", "urn:xmpp:receipts")) {
                        // With receipts enabled, a receipt request is answered at once, swapping
                        // the stanza's to and from.
                        WriteXml("<message from='" + stanzaTo + "' to='" + stanzaFrom + "' id='XMPPMessage" + NextMessageId() + "'><received xmlns='urn:xmpp:receipts' id='" + stanzaId + "'/></message>");
                    } else if (IsNode("delay", "urn:xmpp:delay")) {
                        messageDelayStamp = stanzaParser.GetAttribute("stamp");
                    } else {
                        // Children not recognized above are collected as raw markup for the
                        // other-data argument.
                        other.AppendText(stanzaParser.GetPrefixText());
                    }
                }

                // The raw stanza is exposed as MessageXML only while the event runs; the receipt
                // id and delay stamp are cleared afterwards too, so none of them leaks into the
                // next message.
                lock (SyncLock) {
                    messageXml = base.ResponseText;
                    FireMessage(stanzaId, stanzaFrom, type, subject, thread, body, html, other.ToText());
                    messageXml = "";
                    deliveryReceiptId = "";
                    messageDelayStamp = "";
                }
            }
        }

        /// <summary>
        /// The sink sees every iq first and may claim it. Otherwise errors close any transfer
        /// waiting on that id and are thrown; children are dispatched by element and namespace.
        /// Sets that got no specific reply are acknowledged with an empty result.
        /// </summary>
        private void HandleIq() {
            string id = stanzaParser.GetAttribute("id");
            string type = stanzaParser.GetAttribute("type");
            string from = stanzaParser.GetAttribute("from");

            bool[] handled = new bool[1];
            FireIq(base.ResponseText, id, from, type, handled);
            if (handled[0]) {
                return;
            }
            if (StringHelper.EqualsIgnoreCase(type, "error")) {
                // The transfer is closed without sending a close stanza; the exception from
                // ThrowIqError then reaches OnStanza, which stores or reports it.
                CloseTransfer(FindTransfer(id, false, -1), from, false, false, false);
                ThrowIqError();
            }

            bool replied = false;
            try {
                if (stanzaParser.GetChildNodes().GetCount() > 0) {
                    stanzaParser.ExpectXPath("[1]");
                    // Only the first child decides the handler; replied marks branches that
                    // already answered the iq.
                    if (IsNode("query", "jabber:iq:roster")) {
                        HandleRoster(type);
                    } else if (IsNode("query", "jabber:iq:register")) {
                        ParseRegistrationFields();
                    } else if (IsNode("bind", "urn:ietf:params:xml:ns:xmpp-bind")) {
                        stanzaParser.ExpectXPath("jid");
                        SetJid(stanzaParser.GetDomText(), "", "");
                    } else if (IsNode("query", DiscoInfoNamespace)) {
                        HandleDiscoInfo(id, type, from);
                    } else if (IsNode("ping", "urn:xmpp:ping")) {
                        replied = true;
                        // Pings get an empty result at once, addressed to the sender or, without
                        // one, to the server.
                        WriteXml("<iq from='" + UpdateDelayClock() + "' to='" + (from.Length > 0 ? from : GetCharsetModeValue()) + "' id='" + id + "' type='result'/>");
                    } else if (IsNode("si", "http://jabber.org/protocol/si")) {
                        replied = true;
                        HandleStreamInitiation(id, type, from);
                    } else if (HasNamespace("http://jabber.org/protocol/ibb")) {
                        replied = true;
                        HandleIbb(id, from);
                    }
                }
            } catch (Exception) {
                // send back an error if we haven't responded to a non-result request
                if (StringHelper.EqualsIgnoreCase(type, "set") && id.Length > 0) {
                    WriteXml("<iq from='" + UpdateDelayClock() + "' to='" + GetCharsetModeValue() + "' id='" + id + "' type='error'/>");
                }
                return;
            }

            // A result with no handled child is taken as the peer's ack of an IBB open or data
            // block, which triggers the next block of that outgoing transfer.
            if (StringHelper.EqualsIgnoreCase(type, "result")) {
                // request data if file transfer session has been accepted
                if (!replied) {
                    TransferStream transfer = FindTransfer(id, false, 0);
                    if (transfer != null) {
                        SendNextBlock(transfer, from);
                    }
                }
                return;
            }
            if (!replied && StringHelper.EqualsIgnoreCase(type, "set") && id.Length > 0) {
                WriteXml("<iq from='" + UpdateDelayClock() + "' to='" + GetCharsetModeValue() + "' id='" + id + "' type='result'/>");
            }
        }

        /// <summary>
        /// Sends one IBB data block. The sink may cancel before it is sent; each block gets a fresh
        /// iq id, so its result finds the transfer again through FindTransfer. A read of zero bytes
        /// ends the transfer successfully.
        /// </summary>
        private void SendNextBlock(TransferStream transfer, string to) {
            byte[] buffer = new byte[blockSize];
            try {
                int read = transfer.ReadData(buffer);
                if (read > 0) {
                    bool[] cancel = new bool[1];
                    FireTransferProgress(transfer.ChunkSize, transfer.Label, transfer.FileName, transfer.BytesTransferred, transfer.GetBytesTransferred(), SecurityProvider.EmptyBytes, cancel);
                    if (cancel[0]) {
                        CloseTransfer(transfer, to, false, true);
                        return;
                    }
                    transfer.ContentType = NextRequestId();
                    string xml = "<iq from='" + UpdateDelayClock() + "' to='" + (to.Length > 0 ? to : GetCharsetModeValue()) + "' id='" + transfer.ContentType + "' type='set'><data xmlns='http://jabber.org/protocol/ibb' sid='" + transfer.Label + "' seq='" + transfer.Sequence.ToString() + "'>" + StringHelper.GetString(StringHelper.EncodeBase64(buffer, 0, read, false)) + "</data></iq>";
                    // The sequence number is taken for this block before it is incremented for the
                    // next one.
                    transfer.Sequence++;
                    WriteXml(xml);
                } else {
                    CloseTransfer(transfer, to, true, true);
                }
            } catch (IOException ex) {
                // A read failure closes the transfer and reports 611 without throwing.
                CloseTransfer(transfer, to, false, true);
                WriteTokenCode(611, "Read file error: " + PgpException.GetMessage(ex));
            }
        }

        // handle IBB transfer
        private void HandleIbb(string id, string from) {
            // Reads the IBB session id from the current child (open, data or close) and looks it
            // up among incoming transfers. Every path that keeps the transfer ends with an empty
            // result ack.
            if (from == null || from.Length <= 0) {
                from = GetCharsetModeValue();
            }

            // Unknown sessions are reported as 612 and refused with item-not-found.
            TransferStream transfer = FindTransfer(stanzaParser.GetAttribute("sid"), true, 1);
            if (transfer == null) {
                WriteTokenCode(612, "XMPP file transfer protocol error: Unknown file transfer session.");
                SendIqError(id, from, "item-not-found");
                return;
            }
            if (IsNode("open")) {
                // start the incoming transfer
                try {
                    // Output goes to downloadPath, or to the stream set by SetMessageSink; a
                    // failure refuses with not-acceptable and closes the transfer.
                    transfer.OpenOutput(downloadPath, receiveStream, overwrite);
                } catch (PgpException ex) {
                    SendIqError(id, from, "not-acceptable");
                    CloseTransfer(transfer, from, false, false);
                    WriteTokenCode(ex.GetErrorCode(), ex.GetErrorMessage());
                    return;
                }
            } else if (IsNode("data")) {
                // decode the incoming data and write to file
                byte[] data = StringHelper.DecodeBase64(stanzaParser.GetDomText());
                bool[] cancel = new bool[1];
                // The received bytes are passed to the event only when there is no output stream;
                // otherwise an empty array is passed.
                FireTransferProgress(transfer.ChunkSize, transfer.Label, transfer.FileName, transfer.BytesTransferred + data.Length, transfer.ComputePercent(transfer.BytesTransferred + data.Length), transfer.OutputStream == null ? data : SecurityProvider.EmptyBytes, cancel);
                if (cancel[0]) {
                    SendIqError(id, from, "not-acceptable");
                    CloseTransfer(transfer, from, false, false);
                    return;
                }
                try {
                    transfer.WriteData(data);
                } catch (IOException ex) {
                    SendIqError(id, from, "not-acceptable");
                    CloseTransfer(transfer, from, false, false);
                    WriteTokenCode(611, "Write file error: " + PgpException.GetMessage(ex));
                    return;
                }
            } else if (IsNode("close")) {
                // A close from the peer finishes the transfer as successful, subject to the byte
                // count check in CloseTransfer.
                CloseTransfer(transfer, from, true, true);
            }
            WriteXml("<iq from='" + UpdateDelayClock() + "' to='" + from + "' id='" + id + "' type='result'/>");
        }

        private void CloseTransfer(TransferStream transfer, string to, bool success, bool throwOnError) {
            CloseTransfer(transfer, to, success, throwOnError, true);
        }

        /// <summary>
        /// Releases a transfer; null is ignored. An IBB close is sent only when the transfer has an
        /// open session and send is true, and a failure to send it is swallowed. The completion
        /// event reports success only if all bytes arrived: with Total 10000 and 8192 transferred,
        /// it reports false even when success was passed as true.
        /// </summary>
        private void CloseTransfer(TransferStream transfer, string to, bool success, bool throwOnError, bool send) {
            if (transfer == null) {
                return;
            }
            try {
                if (transfer.IsPaused) {
                    transfer.IsPaused = false;
                    transfer.ContentType = NextRequestId();
                    if (send) {
                        string xml = "<iq from='" + UpdateDelayClock() + "' to='" + (to.Length > 0 ? to : GetCharsetModeValue()) + "' id='" + transfer.ContentType +
                                     "' type='set'><close xmlns='http://jabber.org/protocol/ibb' sid='" + transfer.Label + "'/></iq>";
                        WriteXml(xml);
                    }
                }
            } catch (PgpException) {
            }

            // close the file
            try {
                // A flush failure turns the result into failure and is rethrown only when
                // throwOnError is set; the event and list removal happen in either case.
                transfer.Flush(closeStreamAfterTransfer);
            } catch (IOException ex) {
                success = false;
                if (throwOnError) {
                    throw new PgpException(ex);
                }
            } finally {
                FireTransferComplete(transfer.ChunkSize, transfer.Label, transfer.FileName, success && !(transfer.BytesTransferred < transfer.Total));
                lock (SyncLock) {
                    if (transfers.Contains(transfer)) {
                        transfers.RemoveFirstMatch(transfer);
                    }
                }
            }
        }

        /// <summary>
        /// Searches by iq id (ContentType) or session id (Label), and compares ChunkSize with
        /// direction: 0 for transfers offered by ConnectFromFile, 1 for those accepted in
        /// HandleStreamInitiation, -1 for either.
        /// </summary>
        private TransferStream FindTransfer(string key, bool bySession, int direction) {
            for (int index = 0; index < transfers.GetCount(); index++) {
                TransferStream transfer = (TransferStream) transfers.Get(index);
                if (!bySession && transfer.ContentType.Equals(key)) {
                    if (direction == -1 || transfer.ChunkSize == direction) {
                        return transfer;
                    }
                }
                if (bySession && transfer.Label.Equals(key)) {
                    if (direction == -1 || transfer.ChunkSize == direction) {
                        return transfer;
                    }
                }
            }
            return null;
        }

        // handle file transfer
        private void HandleStreamInitiation(string id, string type, string from) {
            if (from == null || from.Length <= 0) {
                from = GetCharsetModeValue();
            }
            TransferStream transfer = null;
            string xml = "";

            if (StringHelper.EqualsIgnoreCase(type, "set")) {
                transfer = new TransferStream(1);
                // The DOM is positioned on the si element here, so this is the session id, not the
                // iq id.
                transfer.Label = stanzaParser.GetAttribute("id");

                if (!stanzaParser.SelectNode("/iq/si/file")) {
                    SendIqError(id, from, "");
                    return;
                }

                stanzaParser.HasNode("/iq/si/file/range");

                // save transfer parameters
                transfer.FileName = GetBareFileName(stanzaParser.GetAttribute("name"));
                transfer.LastModified = stanzaParser.GetAttribute("date");
                transfer.ContentType = id;
                transfer.Total = StringHelper.ParseLong(stanzaParser.GetAttribute("size"));

                if (!stanzaParser.SelectNode("/iq/si/feature/x/field")) {
                    WriteTokenCode(611, "XMPP file transfer protocol error: Miss field element.");
                    SendIqError(id, from, "");
                    return;
                }

                // The stream-method field must list in-band bytestreams, the only method this
                // class uses.
                if (stanzaParser.GetPrefixText().IndexOf("http://jabber.org/protocol/ibb", StringComparison.Ordinal) < 0) {
                    WriteTokenCode(611, "XMPP file transfer protocol error: Cannot found IBB protocol.");
                    SendIqError(id, from, "service-unavailable");
                    return;
                }

                string[] name = new string[1]{transfer.FileName};
                bool[] accept = new bool[1]{true};
                // The sink may reject or rename the file; a rejection is answered with
                // not-acceptable.
                FireFileTransfer(transfer.ChunkSize, transfer.Label, from, name, transfer.LastModified, transfer.Total, accept);
                transfer.FileName = name[0];
                if (!accept[0] || transfer.FileName == null || transfer.FileName.Length <= 0) {
                    SendIqError(id, from, "not-acceptable");
                    CloseTransfer(transfer, from, false, false);
                    if (transfer.FileName == null || transfer.FileName.Length <= 0) {
                        throw new PgpException(611, "Cannot send file: filename cannot be empty.");
                    }
                    return;
                }

                // send positive reply
                xml = "<iq type='result' id='" + id + "'"
                      + " to='" + from + "'"
                      + " from='" + UpdateDelayClock() + "'>"
                      + "<si xmlns='http://jabber.org/protocol/si'>"
                      + "<feature xmlns='http://jabber.org/protocol/feature-neg'>"
                      + "<x xmlns='jabber:x:data' type='submit'>"
                      + "<field var='stream-method'><value>http://jabber.org/protocol/ibb</value></field>"
                      + "</x></feature></si></iq>";

                WriteXml(xml);

                // The transfer is listed only after the acceptance was sent; the peer's IBB open
                // then finds it by session id in HandleIbb.
                lock (SyncLock) {
                    transfers.Add(transfer);
                }

            } else if (StringHelper.EqualsIgnoreCase(type, "result")) {
                // other side reported that is ready for file transfer
                transfer = FindTransfer(id, false, 0);
                if (transfer == null) {
                    WriteTokenCode(612, "XMPP file transfer protocol error: Unknown file transfer session.");
                    SendIqError(id, from, "item-not-found");
                    return;
                }

                // The peer must have chosen in-band bytestreams; otherwise it is refused and the
                // transfer is closed with error 611 reported.
                if (!stanzaParser.SelectNode("/iq/si/feature/x/field") || stanzaParser.GetPrefixText().IndexOf("http://jabber.org/protocol/ibb", StringComparison.Ordinal) < 0) {
                    SendIqError(id, from, "service-unavailable");
                    WriteTokenCode(611, "Unsupported file transfer protocol.");
                    CloseTransfer(transfer, from, false, true);
                    return;
                }

                // start IBB transfer session
                transfer.ContentType = NextRequestId();

                // A fresh iq id lets the open's result reach SendNextBlock through FindTransfer.
                xml = "<iq type='set' id='" + transfer.ContentType + "'" + " to='" + from + "'" + " from='" + UpdateDelayClock() + "'><open xmlns='http://jabber.org/protocol/ibb' sid='" + transfer.Label + "' block-size='" + blockSize.ToString() + "'/></iq>";
                WriteXml(xml);

                // IsPaused marks an open IBB session, which makes CloseTransfer send a close
                // stanza later.
                transfer.IsPaused = true;
            }
        }

        /// <summary>
        /// With a condition name, a cancel-type error element in the stanzas namespace is added; an
        /// empty condition gives a bare error iq.
        /// </summary>
        private void SendIqError(string id, string to, string error) {
            string xml = "<iq from='" + UpdateDelayClock() + "'" + " to='" + to + "'" + " id='" + id + "'" + " type='error'>";
            if (error != null && error.Length > 0) {
                xml += "<error type='cancel'><";
                xml += error;
                xml += " xmlns='urn:ietf:params:xml:ns:xmpp-stanzas'/></error>";
            }
            xml += "</iq>";
            WriteXml(xml);
        }

        // process disco#info
        private void HandleDiscoInfo(string id, string type, string from) {
            // Only get requests are answered; the feature list grows by receipts when
            // EnableMessageDeliveryReceipts is on.
            if (StringHelper.EqualsIgnoreCase(type, "get")) {
                string xml = "<iq type='result' id='" + id + "'" + " to='" + (from.Length > 0 ? from : GetCharsetModeValue()) + "'"
                             + " from='" + UpdateDelayClock() + "'>"
                             + "<query xmlns='http://jabber.org/protocol/disco#info'>"
                             + "<feature var='http://jabber.org/protocol/disco#info'/>"
                             + "<feature var='http://jabber.org/protocol/si/profile/file-transfer'/>"
                             + "<feature var='http://jabber.org/protocol/ibb'/>"
                             + "<feature var='urn:xmpp:jingle:1'/>";
                if (deliveryReceipts) {
                    xml += "<feature var='urn:xmpp:receipts'/>";
                }
                xml += "</query></iq>";
                WriteXml(xml);
            }
        }

        /// <summary>
        /// A result replaces the whole roster; a set from the server is applied item by item
        /// through UpdateRoster. The sink gets one notification after all items either way.
        /// </summary>
        private void HandleRoster(string type) {
            int count = stanzaParser.GetChildNodes().GetCount();

            if (StringHelper.EqualsIgnoreCase(type, "result")) {
                roster.Clear();
            }

            for (int index = 0; index < count; index++) {
                ContactInfo buddy = ParseRosterItem(index);
                if (StringHelper.EqualsIgnoreCase(type, "result")) {
                    roster.Add(buddy);
                } else if (StringHelper.EqualsIgnoreCase(type, "set")) {
                    UpdateRoster(buddy);
                }
            }

            NotifyRosterLoaded();
        }

        /// <summary>
        /// Parses the item at 0-based index into a contact and returns with the DOM back on the
        /// query element. Groups are joined into StatusText: an item with subscription "both" and
        /// groups A and B gives Priority 3 and groups "A,B". A child that is not an item or group
        /// raises 603.
        /// </summary>
        private ContactInfo ParseRosterItem(int index) {
            ContactInfo buddy = new ContactInfo(this);

            stanzaParser.ExpectXPath("[" + (index + 1).ToString() + "]");
            if (!IsNode("item")) {
                throw new PgpException(603, "XML data is invalid: expected \"item\" tag but found \"" + stanzaParser.GetValueText() + "\".");
            }

            buddy.Address = ParseJid(stanzaParser.GetAttribute("jid"));
            buddy.DisplayName = stanzaParser.GetAttribute("name");
            buddy.Notes = stanzaParser.GetAttribute("ask");
            buddy.Group = stanzaParser.GetAttribute("nickname");
            string subscription = stanzaParser.GetAttribute("subscription");
            for (int item = 0; item < SubscriptionNames.Length; item++) {
                if (StringHelper.EqualsIgnoreCase(subscription, SubscriptionNames[item])) {
                    buddy.Priority = item;
                }
            }

            // iterate through group items
            int groupCount = stanzaParser.GetChildNodes().GetCount();
            for (int group = 1; group <= groupCount; group++) {
                stanzaParser.ExpectXPath("[" + group.ToString() + "]");
                if (!IsNode("group")) {
                    throw new PgpException(603, "XML data is invalid: expected \"group\" tag but found \"" + stanzaParser.GetValueText() + "\".");
                }
                buddy.StatusText = buddy.StatusText + (group > 1 ? "," : "") + stanzaParser.GetDomText();
                stanzaParser.ExpectXPath("..");
            }
            stanzaParser.ExpectXPath("..");
            return buddy;
        }

        /// <summary>
        /// Finds the contact by Equals. A normal push replaces or appends it; a remove push for an
        /// unknown contact is ignored. A remove for a known one stores the pushed item and notifies
        /// the sink before deleting it, so the sink still sees it at that index.
        /// </summary>
        private void UpdateRoster(ContactInfo buddy) {
            int index = 0;
            while (index < GetBuddyCount()) {
                if (GetBuddy(index).Equals(buddy)) {
                    break;
                }
                index++;
            }
            if (buddy.Priority != SubscriptionRemove) {
                if (index == GetBuddyCount()) {
                    roster.Add(new ContactInfo(this));
                }
                SetBuddy(index, buddy);
                NotifyBuddyChanged(index);
                return;
            }
            if (index == roster.GetCount()) {
                return;
            }
            SetBuddy(index, buddy);
            NotifyBuddyChanged(index);
            roster.RemoveIndex(index);
        }

        /// <summary>
        /// Joins the stream id and password and passes the bytes through StringHelper.Encode modes
        /// 7 and 8; the stream id comes from the current header, so this only works after
        /// OnStreamStart.
        /// </summary>
        private string ComputeDigest() {
            byte[] hash = StringHelper.GetBytes(streamId + password);
            hash = StringHelper.Encode(7, hash);
            hash = StringHelper.Encode(8, hash);
            return StringHelper.GetString(hash);
        }

        #endregion

        #region Stream Events

        /// <summary>
        /// Decompresses when compression is on, decodes the bytes and feeds the text to
        /// incomingStream, which calls back for complete stanzas. Failures are stored with
        /// SetLastException instead of being thrown on the receive path.
        /// </summary>
        public override void OnDataReceived(byte[] data, bool last) {
            try {
                if (compressor != null) {
                    data = compressor.Decompress(data, 0, data.Length);
                }
                incomingStream.WriteText(Configuration.Decode(data));
            } catch (PgpException ex) {
                SetLastException(ex);
            }
        }

        // The stream parser reports the stream start, stream end and each stanza under these names.
        public void @as(string data) { OnStreamStart(data); }

        public void aF(string data) { OnStreamEnd(data); }

        public void aY(string data) { OnStanza(data); }

        /// <summary>
        /// Records the stream id. A header without version 1.0 is legacy: no features will follow,
        /// so both iq:auth methods are assumed and featuresReceived is set to end the wait in
        /// OpenStreams.
        /// </summary>
        public void OnStreamStart(string data) {
            OnReplyText(1, data);
            streamId = incomingStream.GetAttribute("id");
            if (incomingStream.GetAttribute("version").Equals("1.0")) {
                streamVersion = 1;
            } else {
                serverAuthMethods.Add(AuthIqPlaintext);
                serverAuthMethods.Add(AuthIqDigest);
                featuresReceived = true;
            }
            streamHeaderReceived = true;
        }

        /// <summary>
        /// The server closed its stream, so this side closes its own.
        /// </summary>
        public void OnStreamEnd(string data) {
            OnReplyText(1, data);
            CloseStreams();
        }

        /// <summary>
        /// Handles one complete stanza: stores its raw text for MessageXML and FireIq, parses it,
        /// decides whether it is the reply a waiter expects, dispatches it and then ends the wait.
        /// </summary>
        public void OnStanza(string data) {
            base.ResponseText = data;
            OnReplyText(1, data);

            stanzaParser.Parse(data, true);
            string tagName = stanzaParser.GetValueText();
            string rootName = stanzaParser.GetTextContent();
            string tagNamespace = stanzaParser.GetLocalName();

            bool isResult = false;
            if (waitingForResponse) {
                // With expected tags, a stanza matches on namespace and tag at the same position;
                // without them, an iq matches only as a result with lastRequestId, so an iq error
                // reply does not count, and any non-iq stanza counts.
                if (expectedTags != null && expectedTags.Length != 0 || expectedNamespaces != null && expectedNamespaces.Length != 0) {
                    for (int index = 0; index < expectedNamespaces.Length && !isResult; index++) {
                        if (StringHelper.EqualsIgnoreCase(tagNamespace, expectedNamespaces[index])) {
                            isResult = StringHelper.EqualsIgnoreCase(tagName, expectedTags[index]);
                        }
                    }
                } else {
                    stanzaParser.ExpectXPath("/");
                    if (IsNode("iq")) {
                        string id = stanzaParser.GetAttribute("id");
                        string type = stanzaParser.GetAttribute("type");
                        isResult = StringHelper.EqualsIgnoreCase(id, lastRequestId) && StringHelper.EqualsIgnoreCase(type, "result");
                    } else {
                        isResult = true;
                    }
                }
            }
            try {
                // parse incoming stanzas
                if (StringHelper.EqualsIgnoreCase(tagName, "stream:features")) {
                    ParseFeatures();
                } else if (StringHelper.EqualsIgnoreCase(tagName, "presence")) {
                    HandlePresence();
                } else if (StringHelper.EqualsIgnoreCase(tagName, "message")) {
                    HandleMessage();
                } else if (StringHelper.EqualsIgnoreCase(tagName, "iq")) {
                    HandleIq();
                } else if (StringHelper.EqualsIgnoreCase(tagName, "stream:error") && !isResult) {
                    HandleStreamError(false);
                } else if (StringHelper.EqualsIgnoreCase(rootName, "stream:stream")) {
                    string error = "XML data is invalid: encountered unknown root element tag \"" + stanzaParser.GetValueText() + "\".";
                    SetLastException(new PgpException(603, error));
                }
            } catch (PgpException ex) {
                // An error while handling the awaited reply is stored for the waiter; any other is
                // reported as an error event.
                if (isResult) {
                    SetLastException(ex);
                } else {
                    ReportError(ex);
                }
            }
            // The wait ends only after dispatch, so handlers such as ParseFeatures or
            // ParseRegistrationFields have finished before the waiting thread reads their results.
            if (waitingForResponse && isResult) {
                expectedTags = null;
                expectedNamespaces = null;
                waitingForResponse = false;
            }
            DictionaryHelper.Commit(SyncLock);
        }

        #endregion

        #region Events

        /// <summary>
        /// Each notifier below forwards to one IQueryHandler member whose name differs from the
        /// event, and does nothing without a sink; here a roster change goes to OnConnected with
        /// the contact's index.
        /// </summary>
        public void NotifyBuddyChanged(int index) {
            if (eventSink != null) {
                eventSink.OnConnected(index);
            }
        }

        public override void OnConnectionMessage(string host, int port, string text, string extra) {
            if (eventSink != null) {
                eventSink.OnMessage(host, port, text);
            }
        }

        /// <summary>
        /// Code-0 state events are filtered by connectStage: stage 0 or 2 moves to 3 and forwards
        /// the event, stage 1 moves to 2 without forwarding, and stage 3 forwards nothing. So with
        /// immediate SSL the first code-0 event is held back and the second is forwarded; without
        /// it the first is forwarded. Other codes always reach the sink.
        /// </summary>
        public override void OnConnectionStateChanged(int code, string description) {
            if (code == 0) {
                switch (connectStage) {
                    case 0: connectStage = 3; break;
                    case 2: connectStage = 3; break;
                    case 1: connectStage = 2; return;
                    case 3: return;
                }
            }
            if (eventSink != null) {
                eventSink.OnError(code, description);
            }
        }

        /// <summary>
        /// Dropping the codec makes a later connection start uncompressed.
        /// </summary>
        public override void OnDisconnectionComplete(int code, string description) {
            if (compressor != null) {
                compressor.CloseStreams();
                compressor = null;
            }
            if (eventSink != null) {
                eventSink.OnPresence(code, description);
            }
        }

        public override void OnRequestComplete() {
            if (eventSink != null) {
                eventSink.OnReady();
            }
        }

        /// <summary>
        /// Reports non-fatal protocol and transfer errors to the sink's OnSubscriptionRequest
        /// without throwing.
        /// </summary>
        public override void WriteTokenCode(int code, string description) {
            if (eventSink != null) {
                eventSink.OnSubscriptionRequest(code, description);
            }
        }

        /// <summary>
        /// Splits the sender JID into node, domain and resource for the sink.
        /// </summary>
        public void FireMessage(string id, string from, int type, string subject, string thread, string body, string html, string other) {
            if (eventSink != null) {
                Jid sender = new Jid(from);
                eventSink.OnVCardReceived(id, sender.Node, sender.Domain, sender.Resource, type, subject, thread, body, html, other);
            }
        }

        /// <summary>
        /// Direction 0 is outgoing XML, 1 incoming XML and 2 a status line, as the callers pass
        /// them.
        /// </summary>
        public override void OnReplyText(int direction, string text) {
            if (eventSink != null) {
                eventSink.OnRegistered(direction, text);
            }
        }

        public void FireIq(string iq, string id, string from, string type, bool[] handled) {
            if (eventSink != null) {
                eventSink.OnIqReceived(iq, id, from, type, handled);
            }
        }

        public void NotifyRosterLoaded() {
            if (eventSink != null) {
                eventSink.OnStreamEnd();
            }
        }

        public void FirePresence(string from, int state, string status) {
            if (eventSink != null) {
                Jid sender = new Jid(from);
                eventSink.OnStreamError(sender.Node, sender.Domain, sender.Resource, state, status);
            }
        }

        public void FireSubscriptionRequest(string from, bool[] accept) {
            if (eventSink != null) {
                Jid sender = new Jid(from);
                eventSink.OnServiceDiscovered(sender.Node, sender.Domain, accept);
            }
        }

        public void FireFileTransfer(int direction, string transferId, string jid, string[] fileName, string date, long size, bool[] accept) {
            if (eventSink != null) {
                Jid peer = new Jid(jid);
                eventSink.OnFileTransferred(direction, transferId, peer.Node, peer.Domain, peer.Resource, fileName, date, size, accept);
            }
        }

        public void FireTransferProgress(int direction, string transferId, string fileName, long bytes, int percent, byte[] data, bool[] cancel) {
            if (eventSink != null) {
                eventSink.OnDataReceived(direction, transferId, fileName, bytes, percent, data, cancel);
            }
        }

        public void FireTransferComplete(int direction, string transferId, string fileName, bool success) {
            if (eventSink != null) {
                eventSink.OnRosterUpdate(direction, transferId, fileName, success);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Escapes the five XML special characters: "a&lt;b &amp; 'c'" becomes "a&amp;lt;b
        /// &amp;amp; &amp;apos;c&amp;apos;".
        /// </summary>
        private string EscapeXml(string text) {
            TextBuffer2 escaped = new TextBuffer2();
            for (int index = 0; index < text.Length; index++) {
                char ch = text[index];
                switch (ch) {
                    case '<': escaped.AppendText("&lt;"); break;
                    case '>': escaped.AppendText("&gt;"); break;
                    case '\'': escaped.AppendText("&apos;"); break;
                    case '"': escaped.AppendText("&quot;"); break;
                    case '&': escaped.AppendText("&amp;"); break;
                    default: escaped.AppendChar(ch); break;
                }
            }
            return escaped.ToText();
        }

        /// <summary>
        /// Keeps only the text after the last '/', '\\' or ':', so "C:\\docs\\a.txt" gives "a.txt"
        /// and "../x" gives "x"; null is returned unchanged.
        /// </summary>
        private static string GetBareFileName(string name) {
            if (name == null) {
                return name;
            }
            int index = name.LastIndexOfAny(new char[]{'/', '\\', ':'});
            return index >= 0 ? name.Substring(index + 1) : name;
        }

        /// <summary>
        /// Both helpers ignore a null buffer, as htmlText and plainText are null outside
        /// SetMessageHtml.
        /// </summary>
        private static void Append(TextBuffer2 buffer, string text) {
            if (buffer != null) {
                buffer.AppendText(text);
            }
        }

        private static void Append(TextBuffer2 buffer, char ch) {
            if (buffer != null) {
                buffer.AppendChar(ch);
            }
        }

        #endregion

        #region HTML Handler

        /// <summary>
        /// Text callback of the HTML parser: placeholders become the literal character in plain
        /// text and the entity in HTML. Outside PRE, runs of whitespace collapse to one space in
        /// plain text while the HTML keeps them, so "a \n b" gives "a b".
        /// </summary>
        public void RaiseWarning(string text) {
            bool lastWasSpace = false;
            // The space state starts from the last character of messageText, which still holds the
            // previous value while parsing runs.
            if (messageText.Length > 0) {
                char last = messageText[messageText.Length - 1];
                if (last == ' ' || last == '\n') {
                    lastWasSpace = true;
                }
            }
            for (int index = 0; index < text.Length; index++) {
                char ch = text[index];
                switch (ch) {
                    case '\u0001':
                        Append(plainText, '<');
                        lastWasSpace = false;
                        Append(htmlText, "&lt;");
                        continue;
                    case '\u0002':
                        Append(plainText, '>');
                        lastWasSpace = false;
                        Append(htmlText, "&gt;");
                        continue;
                    case '\u0003':
                        Append(plainText, '&');
                        lastWasSpace = false;
                        Append(htmlText, "&amp;");
                        continue;
                    case '\u0004':
                        Append(plainText, ' ');
                        // A non-breaking space counts as a space, so a following whitespace run
                        // adds nothing more.
                        lastWasSpace = true;
                        Append(htmlText, "&nbsp;");
                        continue;
                    case '\u0005':
                        Append(plainText, '"');
                        lastWasSpace = false;
                        Append(htmlText, "&quot;");
                        continue;
                    case '\t':
                    case '\n':
                    case '\r':
                    case ' ':
                        Append(htmlText, ch);
                        if (preformatted) {
                            Append(plainText, ch);
                        } else {
                            if (lastWasSpace) {
                                continue;
                            }
                            Append(plainText, ' ');
                        }
                        lastWasSpace = true;
                        continue;
                }
                Append(plainText, ch);
                lastWasSpace = false;
                Append(htmlText, ch);
            }
        }

        public void RaiseReset(string name, string value) {
        }

        public void RaiseDebug(string text) {
        }

        /// <summary>
        /// The text is appended to the HTML unchanged; plain text gets a separating space unless
        /// messageText ends in a space or newline.
        /// </summary>
        public void RaiseClosed(string text) {
            if (messageText.Length > 0) {
                char last = messageText[messageText.Length - 1];
                if (last != ' ' && last != '\n') {
                    Append(plainText, ' ');
                }
            }
            Append(htmlText, text);
        }

        /// <summary>
        /// Entity resolver for the HTML parser: the five known entities become placeholder
        /// characters through the out array, so their escaped form survives into RaiseWarning and
        /// RaiseStateChanged. Other entities are left to the parser.
        /// </summary>
        public void RaiseListChanged(string entity, string[] value) {
            if (StringHelper.EqualsIgnoreCase(entity, "lt")) {
                value[0] = "\u0001";
            } else if (StringHelper.EqualsIgnoreCase(entity, "gt")) {
                value[0] = "\u0002";
            } else if (StringHelper.EqualsIgnoreCase(entity, "amp")) {
                value[0] = "\u0003";
            } else if (StringHelper.EqualsIgnoreCase(entity, "nbsp")) {
                value[0] = "\u0004";
            } else if (StringHelper.EqualsIgnoreCase(entity, "quot")) {
                value[0] = "\u0005";
            }
        }

        /// <summary>
        /// Rewrites a start tag into the HTML buffer and adds layout to the plain text: P gives a
        /// blank line, block tags and BR give a line break, and cells and list items add two
        /// spaces. PRE turns on preformatted text until its end tag.
        /// </summary>
        public void RaiseStateChanged(string namespaceUri, string localName, string tagName, bool isEmpty) {
            Append(htmlText, "<" + tagName);
            if (StringHelper.EqualsIgnoreCase(tagName, "PRE")) {
                preformatted = true;
            }
            for (int index = 0; index < htmlParser.attributeList.GetCount(); index++) {
                XmlAttribute attribute = (XmlAttribute) htmlParser.attributeList.Get(index);
                string name = attribute.GetLocalName();
                string value = attribute.GetValue();
                Append(htmlText, " " + name);
                if (value.Length > 0) {
                    // A value containing a double quote is wrapped in single quotes: title with He
                    // said "hi" becomes title='He said "hi"'.
                    char quote = value.IndexOf("\"", StringComparison.Ordinal) >= 0 ? '\'' : '"';
                    Append(htmlText, "=" + quote);
                    char[] chars = value.ToCharArray();
                    for (int c = 0; c < chars.Length; c++) {
                        switch (chars[c]) {
                            case '\u0001': Append(htmlText, "&lt;"); break;
                            case '\u0002': Append(htmlText, "&gt;"); break;
                            case '\u0003': Append(htmlText, "&amp;"); break;
                            case '\u0004': Append(htmlText, "&nbsp;"); break;
                            case '\u0005': Append(htmlText, "&quot;"); break;
                            default: Append(htmlText, chars[c]); break;
                        }
                    }
                    Append(htmlText, quote);
                }
            }
            Append(htmlText, ">");
            if (StringHelper.EqualsIgnoreCase(tagName, "P")) {
                Append(plainText, "\r\n\r\n");
            } else if (StringHelper.EqualsIgnoreCase(tagName, "BR") || StringHelper.EqualsIgnoreCase(tagName, "LI") || StringHelper.EqualsIgnoreCase(tagName, "DT") ||
                       StringHelper.EqualsIgnoreCase(tagName, "DD") || StringHelper.EqualsIgnoreCase(tagName, "UL") || StringHelper.EqualsIgnoreCase(tagName, "H1") ||
                       StringHelper.EqualsIgnoreCase(tagName, "H2") || StringHelper.EqualsIgnoreCase(tagName, "H3") || StringHelper.EqualsIgnoreCase(tagName, "H4") ||
                       StringHelper.EqualsIgnoreCase(tagName, "H5") || StringHelper.EqualsIgnoreCase(tagName, "H6") || StringHelper.EqualsIgnoreCase(tagName, "H7") ||
                       StringHelper.EqualsIgnoreCase(tagName, "H8") || StringHelper.EqualsIgnoreCase(tagName, "H9") || StringHelper.EqualsIgnoreCase(tagName, "DIV") ||
                       StringHelper.EqualsIgnoreCase(tagName, "OL") || StringHelper.EqualsIgnoreCase(tagName, "TR")) {
                Append(plainText, "\r\n");
            }
            if (StringHelper.EqualsIgnoreCase(tagName, "TD") || StringHelper.EqualsIgnoreCase(tagName, "TH") || StringHelper.EqualsIgnoreCase(tagName, "LI") ||
                StringHelper.EqualsIgnoreCase(tagName, "DT") || StringHelper.EqualsIgnoreCase(tagName, "DD")) {
                Append(plainText, "  ");
            }
        }

        /// <summary>
        /// Ends preformatted mode at the PRE end tag and writes the end tag into the HTML.
        /// </summary>
        public void RaiseProgress(string namespaceUri, string localName, string tagName, bool isEmpty) {
            if (StringHelper.EqualsIgnoreCase(tagName, "PRE")) {
                preformatted = false;
            }
            Append(htmlText, "</" + tagName + ">");
        }

        /// <summary>
        /// Processing instructions, comments, marked sections and declarations are copied back into
        /// the HTML only and add nothing to the plain text.
        /// </summary>
        public void RaiseLoaded(string data) {
            Append(htmlText, "<?" + data + ">");
        }

        public void RaiseNotice(string data) {
            Append(htmlText, "<!--" + data + "-->");
        }

        public void RaiseSaved(string name, string text) {
            Append(htmlText, "<![ " + name + " [" + text + "]]>");
        }

        public void RaiseOpened(string data) {
            Append(htmlText, "<!" + data + ">");
        }

        #endregion
    }
}
