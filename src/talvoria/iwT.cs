/*
 * Implements an XMPP client on top of the base connection class: it builds stream, authentication,
 * presence, message, roster, registration and in-band file transfer stanzas as strings and handles
 * the server's replies through parser callbacks. All outgoing text goes through Send, which writes
 * it (zlib-compressed once negotiated) only while connected. Blocking operations record the reply
 * they expect in ExpectResponse and pump base.p() until BB, which loads each complete incoming
 * stanza into stanzaDoc and dispatches it, sees a matching stanza and clears waitingForResponse.
 * The reply handlers then read the stanza that BB loaded last, so stanzaDoc is shared state that
 * must be read before the next stanza arrives. Events go to the owner only when it is an iPz, and
 * HTML message bodies run through a second parser whose callbacks fill plainText and htmlText.
 */
namespace talvoria
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Text.RegularExpressions;

    internal sealed class iwT : iVf, iPB
    {
        /// <summary>
        /// Error codes used with RBi below: u for stream and stanza errors, eoz when the server
        /// disconnects during a wait, F for changing the user or resource while connected, V for
        /// invalid XML, epa for an unexpected SASL reply, epb and epc for TLS mismatches, P for
        /// authentication failures, N when no file source is set, epd for file transfer errors and
        /// i for an unknown transfer session.
        /// </summary>
        public const int u = 600;
        public const int eoz = 601;
        public const int F = 602;
        public const int V = 603;
        public const int epa = 604;
        public const int epb = 605;
        public const int epc = 606;
        public const int P = 607;
        public const int N = 610;
        public const int epd = 611;
        public const int i = 612;
        public const int x = 613;
        public const int r = 0;
        public const int O = 1;
        public const int y = 2;
        public const int d = 3;
        private iwk outgoingParser;
        private iwk incomingParser;
        private iNz stanzaDoc;
        private iNz htmlParser;
        private bool streamOpened;
        private bool serverStreamOpened;
        private const string NsTls = "urn:ietf:params:xml:ns:xmpp-tls";
        private const string NsSasl = "urn:ietf:params:xml:ns:xmpp-sasl";
        private const string NsBind = "urn:ietf:params:xml:ns:xmpp-bind";
        private const string NsSession = "urn:ietf:params:xml:ns:xmpp-session";
        private const string NsStreams = "http://etherx.jabber.org/streams";
        private const string NsIqAuth = "jabber:iq:auth";
        private const string NsIqRegister = "jabber:iq:register";
        private const string NsRoster = "jabber:iq:roster";
        private const string NsXData = "jabber:x:data";
        private const string NsCompressFeature = "http://jabber.org/features/compress";
        private const string NsPing = "urn:xmpp:ping";
        private const string NsDiscoInfo = "http://jabber.org/protocol/disco#info";
        private const string NsSi = "http://jabber.org/protocol/si";
        private const string NsIbb = "http://jabber.org/protocol/ibb";
        private const string NsReceipts = "urn:xmpp:receipts";
        private const string NsDelay = "urn:xmpp:delay";
        private const int StreamVersionLegacy = 0;
        private const int StreamVersion1 = 1;
        private const int ShowOffline = 0;
        private const int ShowChat = 1;
        private const int ShowAway = 2;
        private const int ShowExtendedAway = 3;
        private const int ShowDoNotDisturb = 4;
        private const string SaslDigestMd5 = "SASL/DIGEST-MD5";
        private const string SaslPlain = "SASL/PLAIN";
        private const string SaslNtlm = "SASL/NTLM";
        private const string SaslGssapi = "SASL/GSSAPI";
        private const string SaslFacebook = "SASL/X-FACEBOOK-PLATFORM";
        private const string SaslMessengerOAuth2 = "SASL/X-MESSENGER-OAUTH2";
        private const string SaslExternal = "SASL/EXTERNAL";
        private const string IqAuthDigest = "AuthIQ/Digest";
        private const string IqAuthPlaintext = "AuthIQ/Plaintext";
        private const int DefaultPort = 5222;
        private const int DefaultSslPort = 5223;
        internal const int JJ = 0;
        internal const int JF = 1;
        internal const int JV = 2;
        internal const int JT = 3;
        internal const int Ja = 4;
        /// <summary>
        /// Placeholder characters that Sb hands back to the HTML parser for the five entities it
        /// knows. EF and yP can then tell an escaped character from a literal one: an escaped one
        /// goes to plain text as the real character and to HTML as the entity again.
        /// </summary>
        private const char EntityLt = '\u0001';
        private const char EntityGt = '\u0002';
        private const char EntityAmp = '\u0003';
        private const char EntityNbsp = '\u0004';
        private const char EntityQuot = '\u0005';
        public const int Jc = 0;
        public const int JP = 1;
        public const int JN = 2;
        public const int JB = 3;
        public const int Ji = 4;
        private static string closeStreamTag = "</stream:stream>";
        private static byte[] closeStreamBytes = RHz.Hf(closeStreamTag);
        private static string[] noNames = new string[0];
        /// <summary>
        /// Reply sets for SendAndWaitAny, paired by index: the name at position k counts as a match
        /// only when the stanza's namespace equals the namespace at the same position. The
        /// DIGEST-MD5, NTLM and GSSAPI sets also accept a further challenge, while saslResultNames
        /// only ends on success or failure.
        /// </summary>
        private static string[] digestNames = new string[] {"success", "challenge", "failure"};
        private static string[] digestNamespaces = new string[] {"urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl"};
        private static string[] saslResultNames = new string[] {"success", "failure"};
        private static string[] saslResultNamespaces = new string[] {"urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl"};
        private static string[] ntlmNames = new string[] {"success", "challenge", "failure"};
        private static string[] ntlmNamespaces = new string[] {"urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl"};
        private static string[] gssapiNames = new string[] {"success", "challenge", "failure"};
        private static string[] gssapiNamespaces = new string[] {"urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl"};
        /// <summary>
        /// YT passes these two arrays, and SendAndWaitAny recognises them by reference to skip its
        /// disconnect handling, because the server is expected to close the stream after an
        /// unregister.
        /// </summary>
        private static string[] streamErrorNames = new string[] {"stream:error"};
        private static string[] streamErrorNamespaces = new string[] {"http://etherx.jabber.org/streams"};
        /// <summary>
        /// Indexed by the show value 0..4; showDescriptions holds the default status text for the
        /// same index, so show 2 sends "away" and reports "Away.".
        /// </summary>
        private static string[] showValues = new string[] {"offline", "chat", "away", "xa", "dnd"};
        private static string[] showDescriptions = new string[] {"Offline.", "Available for Chat.", "Away.", "Extended Away.", "Do Not Disturb."};
        /// <summary>
        /// Also the client's order of preference when the method list is "*", since Authenticate
        /// walks authMethods in order and takes the first one the server offers.
        /// </summary>
        private static string[] allAuthMethods = new string[] {"SASL/DIGEST-MD5", "AuthIQ/Digest", "SASL/PLAIN", "AuthIQ/Plaintext", "SASL/NTLM", "SASL/GSSAPI", "SASL/X-FACEBOOK-PLATFORM", "SASL/X-MESSENGER-OAUTH2", "SASL/EXTERNAL"};
        /// <summary>
        /// Subscription values indexed into a buddy's h field by ParseRosterItem; index 4,
        /// "remove", is the value UpdateRosterItem treats as a deletion.
        /// </summary>
        internal static string[] ern = new string[] {"none", "to", "from", "both", "remove"};
        /// <summary>
        /// Indexed by messageType when sending. ParseMessage maps an unknown or missing type to 0,
        /// and treats the last entry, "error", as an error message.
        /// </summary>
        private static string[] messageTypes = new string[] {"normal", "chat", "groupchat", "headline", "error"};

        /// <summary>
        /// Converts the given auth method string into its primitive string(s).
        /// If the given string is "*", then a String array of all primitive methods is returned.
        /// </summary>
        /// <param name="methodString">The comma-delimited string containing the method(s).</param>
        /// <returns>A string array of the primitive methods constituting the given method
        /// string.</returns>
        public static string[] o(string methodString)
        {
            // For "*" the shared static array itself is returned rather than a copy; WY relies on
            // this reference to report the setting back as "*".
            if (methodString.Equals("*"))
            {
                // Return a String array containing all primitive methods.
                return iwT.allAuthMethods;
            }
            // Each token is kept only when it equals a known method exactly, so matching is
            // case-sensitive and unknown tokens are dropped. Order is preserved and a repeated
            // token is added twice. Example: "SASL/PLAIN,foo,AuthIQ/Digest" yields {"SASL/PLAIN",
            // "AuthIQ/Digest"}.
            string[] authMethods = RHz.NB(methodString, ",", true);
            RCi tempAuthMethods = new RCi();

            // For each string in the given authMethods, if it references a primitive method,
            // then add that method to the tempAuthMethods list.
            for (int i = 0; i < authMethods.Length; i++)
            {
                string methodToken = authMethods[i];
                for (int j = 0; j < iwT.allAuthMethods.Length; j++)
                {
                    if (methodToken.Equals(iwT.allAuthMethods[j])){
                        tempAuthMethods.Add(iwT.allAuthMethods[j]);
                    }
                }
            }
            return (string[]) tempAuthMethods.ToArray(typeof (string));
        }
        /// <summary>
        /// Set to StreamVersion1 by By when the server's header carries version "1.0";
        /// ParseFeatures reads features only in that case.
        /// </summary>
        private int streamVersion;
        private bool bindOffered;
        private bool sessionOffered;
        private bool skipSaslMechanisms;
        private bool ignorePresence;
        private bool useCompression;
        private bool tlsOffered;
        private bool serverDomainFromHost;
        /// <summary>
        /// The presence state the caller asked for. z records it even while disconnected, and uses
        /// the old value to decide whether an unavailable presence is needed.
        /// </summary>
        private bool available;
        /// <summary>
        /// Output buffers for yz's HTML parse. They stay null until yz creates them, so the HTML
        /// callbacks write nothing outside that parse.
        /// </summary>
        private RCU plainText;
        private RCU htmlText;
        private bool parseHtml;
        /// <summary>
        /// True between a PRE start tag and its end tag; whitespace in plain text is then copied as
        /// is instead of collapsed.
        /// </summary>
        private bool inPre;
        private int messageType;
        private int iqIdCounter;
        private int messageIdCounter;
        /// <summary>
        /// The two flags Ys waits on. They are set by By and ParseFeatures and cleared by
        /// ResetConnectionState before each stream is opened.
        /// </summary>
        private bool featuresReceived;
        private bool waitingForResponse;
        /// <summary>
        /// The reply a blocking call waits for, set by ExpectResponse and cleared by BB when it
        /// matches. Null or empty means any non-iq stanza, or the iq result whose id is lastIqId.
        /// </summary>
        private string[] expectedNames;
        private string[] expectedNamespaces;
        /// <summary>
        /// Non-null once zlib has been negotiated: Send compresses through it, GW decompresses
        /// through it, and YC and mZ release it.
        /// </summary>
        private RDN compressor;
        /// <summary>
        /// Receiver of every event; stays null when the sender or new holder is not an iPz, and
        /// then events are dropped.
        /// </summary>
        private iPz owner;
        private RCD sendStream;
        private RCD receiveStream;
        private bool overwrite;
        private bool deliveryReceipts;
        /// <summary>
        /// Tracks status-0 reports for mj: 0 at connect without implicit TLS, 1 with it, then 2 and
        /// 3 as reports arrive.
        /// </summary>
        private int sslState;
        private bool retrieveRoster = true;
        private iwm jid = new iwm("", "", "");
        private string authorizationIdentity = "";
        private string domain = "";
        private string serverDomain = "";
        private string realm = "";
        private string password = "";
        private string digestRspAuth = "";
        /// <summary>
        /// The id attribute of the server's stream header, taken in By and used by ComputeDigest,
        /// so the IQ digest is tied to the current stream.
        /// </summary>
        private string streamId = "";
        private int show = 1;
        private string status = iwT.showDescriptions[1];
        /// <summary>
        /// Methods the client may use, in order of preference; set through yB and matched against
        /// offeredAuthMethods by Authenticate.
        /// </summary>
        private string[] authMethods = iwT.allAuthMethods;
        private string[] defaultAuthMethods = new string[] {IqAuthDigest, IqAuthPlaintext};
        /// <summary>
        /// Methods the server offered on the current stream, as "SASL/&lt;mechanism&gt;" or the two
        /// AuthIQ names; emptied by ResetConnectionState so each new stream's features replace the
        /// old ones.
        /// </summary>
        private RCi offeredAuthMethods = new RCi();
        private RCi compressionMethods = new RCi();
        /// <summary>
        /// Registration fields keyed by element name, filled by ParseRegistrationFields from the
        /// server's form and sent back by oq.
        /// </summary>
        private Hashtable registrationFields = new Hashtable();
        private RCi roster = new RCi();
        /// <summary>
        /// Extra raw XML for the next outgoing message; oh appends it as is and then empties it.
        /// </summary>
        private RCU messageOtherData = new RCU();
        private string messageThread = "";
        private string messageSubject = "";
        private string messageText = "";
        private string messageHtml = "";
        /// <summary>
        /// Raw text of the stanza being reported, filled only while ParseMessage fires the message
        /// event and read through the MessageXML setting.
        /// </summary>
        private string lastMessageXml = "";
        private string messageDelayStamp = "";
        /// <summary>
        /// Stored wrapped in commas, e.g. ",404,503,", so ParseMessage can search for ",code," and
        /// match whole codes only.
        /// </summary>
        private string fireAsMessageCodes = "";
        /// <summary>
        /// Id of the most recently generated request; BB uses it to recognise the iq result that a
        /// SendAndWaitResult call is waiting for.
        /// </summary>
        private string lastIqId = "";
        /// <summary>
        /// When true, ParsePresence answers subscribe requests itself after asking the owner.
        /// </summary>
        private bool sendSubscriptionResponse = true;
        private string accessToken = "";
        private string clientId = "";
        private bool escapeNameAndGroup = true;
        private string localFile = "";
        private string downloadDirectory = "";
        private string sendStreamName = "";
        /// <summary>
        /// Active file transfers; adds and removes are made while holding base.r.
        /// </summary>
        private RCi transfers = new RCi();
        /// <summary>
        /// Bytes read per IBB data stanza by SendNextBlock; it is also the block-size advertised in
        /// the open request.
        /// </summary>
        private int blockSize = 4096;
        private string deliveryReceiptId = "";

        public iwT(Object sender, Object container) : base(sender, container)
        {
            if (sender is iPz)
            {
                this.owner = (iPz)sender;
            }
            // Both encodings on base.u are set to UTF-8; Send encodes outgoing text through
            // base.u.c and GW decodes incoming bytes through base.u.X.
            base.u.R("utf-8");
            base.u.L("utf-8");

            // outgoingParser has no handler and only checks text in Send. incomingParser and
            // htmlParser report to this instance, and stanzaDoc is loaded with one stanza at a
            // time by BB for the helpers to navigate.
            this.outgoingParser = new iwk(null, container);
            this.outgoingParser.n(false);
            this.incomingParser = new iwk(this, container);
            this.incomingParser.n(false);

            this.stanzaDoc = new iNz(null, container);
            this.stanzaDoc.n(false);
            this.htmlParser = new iNz(this, container);
            this.htmlParser.n(false);
            // An RBi from InitDefaults is swallowed, so construction always completes even if a
            // default cannot be applied.
            try
            {
                InitDefaults();
            }
            catch (RBi)
            {
            }
        }

        public override void tC()
        {
            // Clears the stream and negotiation state without touching user settings.
            ResetConnectionState();
        }

        public override void kV(Object newHolder)
        {
            // The owner is replaced only by an iPz; any other holder leaves the previous owner in
            // place while the base still records it.
            if (newHolder is iPz)
            {
                this.owner = (iPz)newHolder;
            }
            base.kV(newHolder);
        }

        public override void kt(bool FreeThreaded)
        {
            // All four parsers are disposed before the base releases its own resources.
            if (this.outgoingParser != null)        {
                this.outgoingParser.Dispose();
            }

            if (this.incomingParser != null)        {
                this.incomingParser.Dispose();
            }

            if (this.stanzaDoc != null)        {
                this.stanzaDoc.Dispose();
            }

            if (this.htmlParser != null)        {
                this.htmlParser.Dispose();
            }
            base.kt(FreeThreaded);
        }

        // --- METHODS --- //

        public iwf h(string s, bool b)
        {
            // Looks a field up by name. With b true a missing field is created empty and stored,
            // so later calls return that same instance; with b false a missing field gives null.
            iwf field =(iwf) this.registrationFields[s];
            if (field == null && b) {
                field = new iwf(s, "");
                this.registrationFields[s] = field;
            }

            return field;
        }

        public Hashtable Y()
        {
            return this.registrationFields;
        }

        protected internal override string QZ(RHB setting)
        {
            // Each branch is picked by setting.w(name). When setting.T() is true the current value
            // is returned; otherwise the value carried by setting is stored and "" is returned.
            // MessageXML, MessageDeliveryReceiptId and MessageDelayTimestamp have no store branch,
            // so writes to them are ignored.
            if (setting.w("MessageXML"))
            {
                if (setting.T())
                {
                    return We();
                }
            }
            else if (setting.w("ParseHTML"))
            {
                if (setting.T())
                {
                    return parseHtml.ToString();
                }
                parseHtml = setting.U();
            }
            else if (setting.w("AuthorizationIdentity"))
            {
                if (setting.T())
                {
                    return X();
                }
                B(setting.w());
            }
            else if (setting.w("DefaultAuthMethods"))
            {
                if (setting.T())
                {
                    return WX();
                }
                yp(setting.w());
            }
            else if (setting.w("IgnorePresence"))
            {
                if (setting.T())
                {
                    return ignorePresence.ToString();
                }
                ignorePresence = setting.U();
            }
            else if (setting.w("RetrieveRoster"))
            {
                if (setting.T())
                {
                    return retrieveRoster.ToString();
                }
                retrieveRoster = setting.U();
            }
            else if (setting.w("UseCompression"))
            {
                if (setting.T())
                {
                    return useCompression.ToString();
                }
                useCompression = setting.U();
            }
            else if (setting.w("SendSubscriptionResponse"))
            {
                if (setting.T())
                {
                    return sendSubscriptionResponse.ToString();
                }
                sendSubscriptionResponse = setting.U();
            }
            else if (setting.w("FireAsMessage"))
            {
                if (setting.T())
                {
                    if (fireAsMessageCodes.Length <= 0)
                    {
                        return fireAsMessageCodes;
                    }
                    // The value comes back through RHz.Nv with bounds 1 and length-1, around the
                    // commas that the store branch adds.
                    return RHz.Nv(fireAsMessageCodes, 1, fireAsMessageCodes.Length - 1);
                }
                // Wrapping in commas lets ParseMessage find ",503," inside ",404,503," without
                // also matching a code such as 50.
                fireAsMessageCodes = "," + setting.w() + ",";
            }
            else if (setting.w("FacebookAccessToken") || setting.w("AccessToken"))
            {
                if (setting.T())
                {
                    return accessToken;
                }
                accessToken = setting.w();
            }
            else if (setting.w("FacebookAppId") || setting.w("ClientId"))
            {
                if (setting.T())
                {
                    return clientId;
                }
                clientId = setting.w();
            }
            else if (setting.w("EscapeNameAndGroup"))
            {
                if (setting.T())
                {
                    return escapeNameAndGroup.ToString();
                }
                escapeNameAndGroup = setting.U();
            }
            else if (setting.w("Overwrite"))
            {
                if (setting.T())
                {
                    return overwrite.ToString();
                }
                overwrite = setting.U();
            }
            else if (setting.w("BlockSize"))
            {
                if (setting.T())
                {
                    return blockSize.ToString();
                }
                blockSize = setting.D();
            }
            else if (setting.w("EnableMessageDeliveryReceipts"))
            {
                if (setting.T())
                {
                    return deliveryReceipts.ToString();
                }
                deliveryReceipts = setting.U();
            }
            else if (setting.w("MessageDeliveryReceiptId"))
            {
                if (setting.T())
                {
                    return deliveryReceiptId;
                }
            }
            else if (setting.w("MessageId"))
            {
                if (setting.T())
                {
                    return messageIdCounter.ToString();
                }
                messageIdCounter = setting.D();
            }
            else if (setting.w("MessageDelayTimestamp"))
            {
                if (setting.T())
                {
                    return WM();
                }
            }
            else
            {
                // Any other name is handed to the base class unchanged.
                return base.QZ(setting);
            }
            return "";
        }

        /// <summary>
        /// Sets the user and password and then connects and logs in.
        /// </summary>
        public void v(string user, string newPassword)
        {
            // The JID's domain part is cleared first, so a domain from an earlier user does not
            // carry over to the new one.
            this.jid.H = "";
            p(user);
            v(newPassword);
            base.e();
            try
            {
                YD();
            }
            catch (RBi)
            {
                // If login fails, WP runs before the exception is rethrown, so a partly opened
                // stream is closed as well as it can be.
                WP();
                throw;
            }
        }

        /// <summary>
        /// Sets the default settings.
        /// </summary>
        private void InitDefaults()
        {
            // Sets the default resource name, an empty server address and port DefaultPort plus
            // several base settings, then clears connection state. yq("") also drops a server
            // domain that was derived from a host name.
            w("IPWorks XMPP Agent");
            hR(true);
            kO(20);
            qx = 2;
            yq("");
            Jm(3);
            yT(DefaultPort);
            ResetConnectionState();
        }

        /// <summary>
        /// Resets the connection specific settings to their original state.
        /// </summary>
        private void ResetConnectionState()
        {

            // Runs before every stream (re)open because the server sends a new header and features
            // after TLS, SASL success and compression. Without it old feature flags would survive
            // and offeredAuthMethods would collect each method again.
            this.incomingParser.Nd();
            this.incomingParser.fn(false);
            this.incomingParser.fz(true);

            this.outgoingParser.Nd();
            this.outgoingParser.fn(false);
            this.outgoingParser.fz(true);

            this.stanzaDoc.Nd();
            this.stanzaDoc.fw(true);
            this.stanzaDoc.fn(true);

            streamId = "";
            streamVersion = StreamVersionLegacy;
            bindOffered = false;
            sessionOffered = false;
            tlsOffered = false;
            skipSaslMechanisms = false;
            featuresReceived = false;
            // The IQ id counter restarts, so ids repeat from one stream to the next.
            iqIdCounter = 0;
            lastIqId = "";
            dcu = "";
            waitingForResponse = false;
            streamOpened = false;
            serverStreamOpened = false;
            this.offeredAuthMethods.U(0);
            this.compressionMethods.U(0);
        }

        /// <summary>
        /// Connects and logs in to a XMPP server if true, otherwise disconnects.
        /// </summary>
        /// <param name="value"></param>
        public override void kH(bool value)
        {
            // True connects and logs in; false disconnects only while Ay() is true, so turning off
            // an idle component does nothing.
            if (value)
            {
                YD();
            }
            else  if (Ay())
            {
                base.kH(false);
            }
        }

        /// <summary>
        /// Connects and logs in to the XMPP server.
        /// </summary>
        public void YD()
        {
            lock (base.r)
            {
                try
                {
                    ResetConnectionState();
                    Ht = 0;
                    // Chooses between TLS at connect time and STARTTLS. sx() equal to 1, or 0 on a
                    // port other than DefaultPort, calls sP() right after L(true, true). sx()
                    // equal to 2, or 0 on DefaultPort, requires the server to offer STARTTLS.
                    // Example: sx() 0 with port 5223 takes the first path and with port 5222 the
                    // second; sx() 3 takes neither.
                    bool doTLS = (sx() == 1 || (sx() == 0 && Be() != DefaultPort));

                    WA(2, "Connecting to server.");
                    // Lets mj tell which status-0 reports belong to the TLS setup.
                    sslState = doTLS ? 1 : 0;
                    L(true, true);

                    if (sx() == 1 || (sx() == 0 && Be() != DefaultPort))
                    {
                        sP();
                    }

                    WA(2, "Opening XML streams.");
                    // Waits until the server's header and features arrive, so tlsOffered and
                    // offeredAuthMethods are filled before they are checked below.
                    Ys();

                    if (sx() == 2 || (sx() == 0 && Be() == DefaultPort))
                    {
                        if (tlsOffered)
                        {
                            StartTls();
                        }
                        else
                        {
                            // The STARTTLS path treats a server without TLS as an error instead of
                            // going on in plaintext.
                            throw new RBi(epc, "User requires SSL, but the server does not support it.");
                        }
                    }

                    // Login steps must keep this order: each of TLS, SASL success and compression
                    // reopens the stream, and bind and session are read from the features of the
                    // last stream opened.
                    Authenticate();

                    if (useCompression && compressionMethods.T() > 0)
                    {
                        NegotiateCompression();
                    }

                    if (bindOffered)
                    {
                        WA(2, "Binding resource.");
                        YO();
                    }

                    if (sessionOffered)
                    {
                        WA(2, "Initiating IM session.");
                        Yv();
                    }

                    if (retrieveRoster)
                    {
                        Yp();
                    }
                    WA(2, "Setting status to 'available'.");
                    // Sends the initial presence only after the roster request, so roster and
                    // presence setup come before "Login complete." is logged.
                    this.z(true);
                    WA(2, "Login complete.");
                }
                finally
                {
                    // tr() runs whether login succeeds or throws.
                    tr();
                }
            }
        }

        /// <summary>
        /// Closes the connection to the XMPP server.
        /// </summary>
        public override void WP()
        {
            lock (base.r)
            {
                // Only a stream this client opened on a live connection is closed; otherwise the
                // call does nothing.
                if (streamOpened && Ay())
                {
                    // Note: We attempt to do a clean disconnect, but we don't bother waiting for
                    // a response from the server once we've sent our closing tag.
                    try{
                        // Pending transfers are cancelled and an unavailable presence and the
                        // closing tag are sent before the connection goes down, but no reply is
                        // awaited.
                        base.e();
                        CancelTransfers();
                        this.z(false);
                        YC();
                    }
                    finally{
                        base.WP();

                        // Keeps pumping base.p() until Ay() turns false, so the disconnect has
                        // finished when WP returns.
                        while (Ay())
                        {
                            base.p();
                        }
                        t = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Sends the initial opening stream tag and waits until the server replies with its own stream tag and features.
        /// </summary>
        public void Ys()
        {
            // The to attribute is v(): the server domain when one is set, otherwise the server
            // address.
            string openTag = "<?xml version='1.0'?><stream:stream to='" + v() +
                "' xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' version='1.0'>";

            Send(openTag);
            // Set before the wait, so YC and WP send a closing tag even if the server never
            // answers.
            streamOpened = true;

            lock(base.r){
                // Returns only once By has seen the server's header and either By (legacy server)
                // or ParseFeatures has set featuresReceived.
                while (!(serverStreamOpened && featuresReceived))
                {
                    base.p();
                }
            }
        }

        public void YC()
        {
            if (streamOpened)
            {
                outgoingParser.fz(false);
                incomingParser.fz(false);
                // The closing tag is sent before the compressor is released, so on a compressed
                // stream it still goes out compressed.
                Send(iwT.closeStreamTag);
                streamOpened = false;
                if (compressor != null)
                {
                    compressor.c();
                    compressor = null;
                }
            }
        }

        /// <summary>
        /// Requests the registration fields from the server, connecting first if necessary.
        /// </summary>
        /// <param name="server"></param>
        public void op(string server)
        {
            lock (base.r)
            {
                // Without a live connection a temporary one is opened with no login, only a
                // stream, and closed in the finally block, so the state of an existing session is
                // kept.
                bool doLogout = (!Ay());
                if (doLogout)
                {
                    ResetConnectionState();
                    base.e();

                    yq(server);
                    L(true, true);
                    Ys();
                }
                string requestXML = "<iq type='get' id='" + NextIqId();
                // The to attribute is added only when an explicit server domain is set.
                if (serverDomain != null && serverDomain.Length > 0)
                {
                    requestXML = requestXML + "' to='" + v();
                }
                requestXML = requestXML + "'><query xmlns='jabber:iq:register'/></iq>";

                try{
                    // The reply is an iq with a jabber:iq:register query, which ParseIq passes to
                    // ParseRegistrationFields to fill registrationFields.
                    SendAndWait(requestXML, "iq", "", false);
                }
                finally{
                    if (doLogout)
                    {
                        WP();
                    }
                }
            }
        }

        private void ParseRegistrationFields()
        {
            try
            {
                // The previous form is discarded, so only fields from this reply remain.
                this.registrationFields.Clear();
                this.stanzaDoc.Bj("/iq/query");
                int fieldCount = this.stanzaDoc.bY().T();

                // Children are addressed by 1-based index. Instructions text and a data form (x in
                // jabber:x:data) are skipped; every other child is stored by element name with its
                // text as the value.
                for (int i = 1; i <= fieldCount; i++)
                {
                    this.stanzaDoc.Bj("/iq/query/[" + i.ToString() + "]");
                    string name = this.stanzaDoc.bT();
                    if (!name.Equals("instructions") && !IsElement("x", "jabber:x:data"))
                    {
                        this.registrationFields[name] = new iwf(name, this.stanzaDoc.FY());
                    }
                }

            }
            catch (RBi exc)
            {
                // Any parse error is turned into a V error carrying the underlying message.
                string mess = "XML data is invalid: " + RBi.U(exc);
                throw new RBi(V, mess);
            }
        }

        public void D(string name, string data)
        {
            this.registrationFields[name] = new iwf(name, jid.E);
        }

        /// <summary>
        /// Helper function for registering with the XMPP server.
        /// </summary>
        /// <param name="server"></param>
        public void oq(string server)
        {
            lock (base.r)
            {
                // As in op, a temporary unauthenticated connection is opened when none is live and
                // closed again in the finally block.
                bool doLogout = (!Ay());
                if (doLogout)
                {
                    ResetConnectionState();
                    base.e();

                    yq(server);
                    L(true, true);
                    Ys();
                }
                
                // If no username field is set, use the user name.
                iwf n = h("username", true);
                if (n.D().Equals(""))
                {
                    n.p(jid.a);
                }

                // If no password field is set, use the password.
                iwf p = h("password", true);
                if (p.D().Equals(""))
                {
                    p.p(password);
                }

                RCU fields = new RCU();

                IEnumerator ie = Y().Keys.GetEnumerator();
                while (ie.MoveNext())
                {
                    iwf fl = (iwf)this.registrationFields[ie.Current];
                    if (fl.I.Length > 0)
                    {
                        fields.bO("<" + fl.P + ">" + fl.I + "</" + fl.P + ">");
                    }
                }

                // Build an IQ-set stanza.
                string registerXML = "<iq type='set' to='" + v() + "' id='" + NextIqId() +
                    "'><query xmlns='jabber:iq:register'>" + fields.p() + "</query></iq>";

                try{
                    SendAndWait(registerXML, "iq", "", false);
                }
                finally{
                    if (doLogout)
                    {
                        WP();
                    }
                }
            }
        }

        /// <summary>
        /// Cancels the registration with the XMPP server and disconnects.
        /// </summary>
        public void YT()
        {
            // Build an IQ-set stanza.
            string unregisterXML = "<iq type='set' id='" + NextIqId() +
                "'><query xmlns='jabber:iq:register'><remove/></query></iq>";

            // Waits for a stream error rather than an iq result, with resetOnDisconnect true, so
            // the server closing the connection after the removal counts as completion and not as
            // an error.
            SendAndWaitAny(unregisterXML, streamErrorNames, streamErrorNamespaces, true);
            WP();
        }

        /// <summary>
        /// Helper function for logging into the XMPP server using the IQ authentication method.
        /// </summary>
        /// <param name="digestIqAuth">Whether or not to use digest IQ authentication.</param>
        /// <param name="plaintextIqAuth">Whether or not plaintext IQ authentication is allowed.</param>
        public void a(bool digestIqAuth, bool plaintextIqAuth)
        {
            // Retrieve the legal fields for IQ authentication.
            string getFieldsXML = "<iq type='get' id='" + NextIqId() +
                "'><query xmlns='jabber:iq:auth'><username>" + s() + "</username></query></iq>";
            // First asks for the field list for this username; the reply then sits in stanzaDoc
            // for the checks below.
            SendAndWaitResult(getFieldsXML);

            this.stanzaDoc.Bj("/iq/query/");
            // A digest or password child in the reply means the server accepts that credential
            // type.
            bool canDigest = this.stanzaDoc.Bo("digest");
            bool canPlaintext = this.stanzaDoc.Bo("password");

            // Three refusals: the server offers neither type; the caller rules out plaintext and
            // the server has no digest; or the caller rules out digest and the server has no
            // password. Example: a(true, false) against a server offering only password fails at
            // the second check.
            if ((!canDigest) && (!canPlaintext)){
                string mess = "Cannot authenticate using known IQ authentication methods.";
                throw new RBi(P, mess);
            }
            if ((!plaintextIqAuth) && (!canDigest)){
                string mess = "Cannot authenticate using digest IQ authentication.";
                throw new RBi(P, mess);
            }
            if ((!digestIqAuth) && (!canPlaintext)){
                string mess = "Cannot authenticate using plaintext IQ authentication.";
                throw new RBi(P, mess);
            }

            // The number of child nodes in the fields response.
            int fieldCount = this.stanzaDoc.bY().T();

            // Build the request string.
            RCU requestSB = new RCU();
            requestSB.bO("<iq type='set' id='" + NextIqId() + "'>");
            requestSB.bO("<query xmlns='jabber:iq:auth'>");

            // Each field from the server is echoed in order: resource and username from the local
            // JID, the digest only in digest mode, the password only otherwise. Any other field
            // with text is copied back unchanged.
            for (int i = 1; i <= fieldCount; i++){
                this.stanzaDoc.Bj("[" + i.ToString() + "]");
                if (IsTag("resource")){
                    if (q().Length > 0){
                        requestSB.bO("<resource>" + q() + "</resource>");
                    }
                    else{
                        requestSB.bO("<resource/>");
                    }
                }
                else if (IsTag("username")){
                    requestSB.bO("<username>" + this.s() + "</username>");
                }
                else if (IsTag("digest") && digestIqAuth){
                    requestSB.bO("<digest>" + this.ComputeDigest() + "</digest>");
                }
                else if (IsTag("password") && (!digestIqAuth)){
                    requestSB.bO("<password>" + g() + "</password>");
                }
                else if (this.stanzaDoc.FY().Length > 0)
                {
                    string tempName = this.stanzaDoc.bT();
                    requestSB.bO("<" + tempName + ">" + this.stanzaDoc.FY() + "</" + tempName + ">");
                }
                // Moves back from the child to the query element, so the next relative "[i]"
                // resolves under the query.
                this.stanzaDoc.Bj("..");
            }

            requestSB.bO("</query>");
            requestSB.bO("</iq>");

            string authenticateXML = requestSB.p();

            // Waits for the iq result with this id; the credentials are accepted only once it
            // arrives.
            SendAndWaitResult(authenticateXML);
        }

        /// <summary>
        /// Helper function for logging into the XMPP server using SASL authentication.
        /// </summary>
        /// <param name="saslMethod"></param>
        private void AuthenticateSasl(string saslMethod)
        {
            WA(2, "Authenticating using " + saslMethod + ".");
            if (saslMethod.Equals(iwT.SaslPlain))
            {
                // PLAIN sends the authentication identity from D(), the password and
                // authorizationIdentity in a single auth element, converted by RHz.v(1, …), and
                // waits directly for success or failure.
                ifP plain = new ifP();
                string response = plain.Ed(D(), g(), authorizationIdentity);
                response = RHz.v(1, response);
                SendAndWaitAny("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='PLAIN'>" +
                    response + "</auth>", iwT.saslResultNames, iwT.saslResultNamespaces, false);
            }
            else if (saslMethod.Equals(iwT.SaslDigestMd5))
            {
                // DIGEST-MD5 starts with an empty auth and needs the server's challenge, whose
                // text md5.e takes in below.
                this.SendAndWait("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='DIGEST-MD5'/>",
                    "challenge", "urn:ietf:params:xml:ns:xmpp-sasl", false);

                ife md5 = new ife();
                md5.L(1);

                // Per section 16.3.4.2 of RFC 3920, the digest-uri-value is built from the
                // service type "xmpp" and the host name of the server.
                md5.g("xmpp/" + v());
                md5.e(this.stanzaDoc.FY());
                string response = md5.Ed(s(), g(), authorizationIdentity);

                string openTag = "<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl'>";
                // Every RHH.d sequence is removed from the response before it goes into the
                // element.
                string encoded = response.Replace(RHH.d, "");
                string closeTag = "</response>";

                SendAndWaitAny(openTag + encoded + closeTag, digestNames, digestNamespaces, false);

                // A second challenge carries the server's final data; it is kept in digestRspAuth
                // and answered with an empty response before success or failure arrives.
                if (IsElement("challenge", "urn:ietf:params:xml:ns:xmpp-sasl"))
                {
                    md5.e(this.stanzaDoc.FY());
                    this.digestRspAuth = md5.v();
                    SendAndWaitAny("<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl'/>", iwT.saslResultNames, iwT.saslResultNamespaces, false);
                }
            }
            else if (saslMethod.Equals(iwT.SaslNtlm)){
                // For NTLM we proceed to perform the challenge/response negotiation.
                this.SendAndWait("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='NTLM'/>",
                    "challenge", "urn:ietf:params:xml:ns:xmpp-sasl", false);
                // NTLM goes on for as many challenge rounds as the server sends, and ends when the
                // reply is success or failure.
                while (IsElement("challenge", "urn:ietf:params:xml:ns:xmpp-sasl"))
                {
                    string next = this.stanzaDoc.FY();
                    // "=" stands for an empty challenge and is turned into "" before the next
                    // token is computed.
                    if (next.Equals("="))
                    {
                        next = "";
                    }

                    string response = v("NTLM", s(), g(), v(), next);
                    SendAndWaitAny("<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl'>" + response + "</response>",
                        iwT.ntlmNames, iwT.ntlmNamespaces, false);
                }
            }
            else if (saslMethod.Equals(iwT.SaslGssapi))
            {
                // For GSSAPI we proceed to perform the challenge/response negotiation.
                string gssapiServiceName = WH();
                // The service name comes from WH() when set; otherwise it is "XMPP/" plus the
                // server address from Bu().
                if (gssapiServiceName == null || gssapiServiceName.Length == 0)
                {
                    gssapiServiceName = "XMPP/" + Bu();
                }
                string response = v("Kerberos", s(), g(), gssapiServiceName, "");
                this.SendAndWait("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='GSSAPI'>" + response + "</auth>",
                    "challenge", "urn:ietf:params:xml:ns:xmpp-sasl", false);
                if (IsElement("challenge", "urn:ietf:params:xml:ns:xmpp-sasl"))
                {
                    // The first challenge gets the fixed reply "="; if a second challenge follows,
                    // base.q builds the response from its text and the user name.
                    SendAndWaitAny("<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl'>=</response>",
                        iwT.gssapiNames, iwT.gssapiNamespaces, false);
                    if (IsElement("challenge", "urn:ietf:params:xml:ns:xmpp-sasl"))
                    {
                        response = base.q(this.stanzaDoc.FY(), s());
                        SendAndWaitAny("<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl'>" + response + "</response>",
                            iwT.gssapiNames, iwT.gssapiNamespaces, false);
                    }
                }
            }
            else if (saslMethod.Equals(iwT.SaslFacebook))
            {
                this.SendAndWait("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='X-FACEBOOK-PLATFORM'/>",
                    "challenge", "urn:ietf:params:xml:ns:xmpp-sasl", false);
                // The access-token mechanism takes the server's challenge text as decoded by
                // RHz.J(1, …), appends "&access_token=" and "&api_key=" with values passed through
                // RHz.M(3, …), and sends the whole through RHz.M(1, …).
                RBx response = new RBx();
                response.q(RHz.J(1, this.stanzaDoc.FY()));
                response.As('&');
                response.w('&');
                response.f("access_token=");
                response.f(RHz.M(3, accessToken));
                response.w('&');
                response.f("api_key=");
                response.f(RHz.M(3, clientId));
                SendAndWaitAny("<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl'>" + RHz.M(1, response.f())
                    + "</response>", iwT.saslResultNames, iwT.saslResultNamespaces, false);
            }
            else if (saslMethod.Equals(iwT.SaslMessengerOAuth2))
            {
                // This mechanism sends the access token in the auth element itself, with no
                // challenge round.
                SendAndWaitAny("<auth xmlns=\"urn:ietf:params:xml:ns:xmpp-sasl\" mechanism=\"X-MESSENGER-OAUTH2\">" +
                    accessToken + "</auth>", iwT.saslResultNames, iwT.saslResultNamespaces, false);
            }
            else if (saslMethod.Equals(iwT.SaslExternal))
            {
                SendAndWaitAny("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='EXTERNAL'>" +
                    RHz.v(1, D()) + "</auth>", iwT.saslResultNames, iwT.saslResultNamespaces, false);
            }

            // Whichever branch ran, the result is decided by the last stanza in stanzaDoc: failure
            // becomes P, success reopens the stream, and anything else becomes epa. If saslMethod
            // matched no branch, the stanza checked is simply the last one received.
            if (IsElement("failure", "urn:ietf:params:xml:ns:xmpp-sasl"))
            {
                throw new RBi(P, "SASL authentication failed.");
            }
            else if (IsElement("success", "urn:ietf:params:xml:ns:xmpp-sasl"))
            {
                WA(2, "SASL authentication succeeded. Reopening XML streams.");
                // After SASL success the server starts a fresh stream, so all state is reset and
                // Ys waits for the new header and features, including bind and session.
                ResetConnectionState();
                Ys();
            }
            else
            {
                throw new RBi(epa, "Invalid server response during SASL authentication.");
            }
         }

        /// <summary>
        /// Helper function for handling the possible methods of authentication.
        /// </summary>
        private void Authenticate()
        {
            // The client's list drives the order: the first entry in authMethods that the server
            // also offered is used. Only that one method is tried, and the method returns after it
            // even if it throws. Example: authMethods {"SASL/PLAIN", "AuthIQ/Digest"} against
            // offers {"SASL/DIGEST-MD5", "AuthIQ/Digest"} runs a(true, false).
            for (int i = 0; i < authMethods.Length; i++)
            {
                for (int j = 0; j < offeredAuthMethods.T(); j++)
                {
                    if (authMethods[i].Equals((string) offeredAuthMethods.v(j)))
                    {
                        if (authMethods[i].Equals(SaslDigestMd5) ||
                            authMethods[i].Equals(SaslPlain) ||
                            authMethods[i].Equals(SaslNtlm) ||
                            authMethods[i].Equals(SaslGssapi) ||
                            authMethods[i].Equals(SaslFacebook) ||
                            authMethods[i].Equals(SaslMessengerOAuth2) ||
                            authMethods[i].Equals(SaslExternal))
                        {
                            AuthenticateSasl(authMethods[i]);
                        }
                        else if (authMethods[i].Equals(IqAuthDigest) ||
                            authMethods[i].Equals(IqAuthPlaintext))
                        {
                            a(authMethods[i].Equals(IqAuthDigest), authMethods[i].Equals(IqAuthPlaintext));
                        }
                        return;
                    }
                }
            }

            // With no overlap, IQ authentication is still tried when authMethods contains either
            // IQ method, which lets it work with servers that did not advertise it. With neither,
            // P is raised.
            bool digestIqAuth = false;
            bool plaintextIqAuth = false;
            for (int k = 0; k < authMethods.Length; k++)
            {
                if (authMethods[k].Equals(IqAuthDigest))
                {
                    digestIqAuth = true;
                }
                else if (authMethods[k].Equals(IqAuthPlaintext))
                {
                    plaintextIqAuth = true;
                }
            }

            if (!digestIqAuth && !plaintextIqAuth)
            {
                string msg = "Cannot authenticate using current AuthMethods.";
                throw new RBi(P, msg);
            }
            else
            {
                a(digestIqAuth, plaintextIqAuth);
            }
        }

        /// <summary>
        /// Helper function for handling the possible methods of stream compression.
        /// </summary>
        private void NegotiateCompression()
        {
        for (int i = 0; i < compressionMethods.T(); i++)
          {
            // Only zlib is requested. The reply is awaited with SendAndWaitResult, whose empty
            // expectation accepts any non-iq stanza, so the server's compress answer ends the
            // wait.
            if ("zlib".Equals((String)compressionMethods.v(i)))
            {
              SendAndWaitResult("<compress xmlns='http://jabber.org/protocol/compress'><method>zlib</method></compress>");
              // The compressor exists before the stream is reset and reopened, so the new header
              // and every later byte go through it.
              compressor = new RDN();
              ResetConnectionState();

              this.Ys();
            }
          }
        }

        /// <summary>
        /// Helper function for binding to use the requested resource.
        /// </summary>
        public void YO()
        {
            string beginIQ = "<iq type='set' id='" + NextIqId() + "'>";
            string bindTag = "";

            string resource = q();
            // With an empty resource the bind element has no resource child. The JID the server
            // assigns is applied by ParseIq when the result arrives.
            if (resource.Length > 0)
            {
                bindTag = "<bind xmlns='urn:ietf:params:xml:ns:xmpp-bind'><resource>" +
                    resource + "</resource></bind>";
            }
            else
            {
                bindTag = "<bind xmlns='urn:ietf:params:xml:ns:xmpp-bind'/>";
            }
            string endIQ = "</iq>";

            SendAndWaitResult(beginIQ + bindTag + endIQ);
        }

        /// <summary>
        /// Helper function for starting an IM XML stream session.
        /// </summary>
        public void Yv()
        {
            string requestXML = "<iq type='set' id ='" + NextIqId() +
                "'><session xmlns='urn:ietf:params:xml:ns:xmpp-session'/></iq>";
            // The session request is sent only when the features offered it; the wait ends on the
            // matching iq result.
            SendAndWaitResult(requestXML);
        }

        /// <summary>
        /// Helper function for initiating the request to retrieve the roster.
        /// </summary>
        public void Yp()
        {
            WA(2, "Retrieving roster (buddy list).");
            string retrieveXML = "<iq id='" + NextIqId() + "' type='get'><query xmlns='" +
                iwT.NsRoster + "'/></iq>";
            // The result reaches ParseRoster with type "result", which replaces the whole local
            // roster.
            SendAndWaitResult(retrieveXML);
        }

        /// <summary>
        /// Helper function for sending an actual IM.
        /// </summary>
        /// <param name="to"></param>
        /// <returns>The id of the sent message.</returns>
        public string oh(string to)
        {
            lock (base.r)
            {
                // When not connected, the message goes over a temporary login: connect, send, pump
                // base.p() once, then disconnect.
                bool doLogout = (!Ay());

                string fullTo = " to='" + L(to).Q + "'";
                string fullFrom = " from='" + h() + "'";
                // messageType indexes messageTypes, so it must be 0..4.
                string fullType = " type='" + iwT.messageTypes[this.messageType] + "'";
                String newMessageId = "XMPPMessage" + NextMessageId();

                string threadTag = "";
                string subjectTag = "";
                string bodyTag = "";
                string receiptTag = "";

                if (messageThread.Length > 0)
                {
                    threadTag = "<thread>" + messageThread + "</thread>";
                }

                if (messageSubject.Length > 0)
                {
                    subjectTag = "<subject>" + messageSubject + "</subject>";
                }

                // Only the text body is escaped by EscapeXml. With no text but some HTML, an empty
                // body element is written alongside the HTML part.
                if (messageText.Length > 0)
                {
                    bodyTag = "<body>" + EscapeXml(messageText) + "</body>";
                }
                else if (messageHtml.Length > 0)
                {
                    bodyTag = "<body/>";
                }

                if (deliveryReceipts)
                {
                    receiptTag = "<request xmlns='urn:xmpp:receipts'/>";
                }

                string messageXML = "<message" + fullTo + fullFrom + fullType +
                    " id='" + newMessageId + "'>" + threadTag + subjectTag + bodyTag + messageHtml +
                    messageOtherData.p() + receiptTag + "</message>";

                // Thread, subject, text, HTML and extra data are cleared once the stanza is built,
                // even before it is sent, so each value goes with one message only.
                this.messageThread = this.messageSubject = this.messageHtml = this.messageText = "";
                this.messageOtherData.c(0);

                if (doLogout)
                {
                    YD();
                }
                Send(messageXML);
                if (doLogout)
                {
                    base.p();
                    WP();
                }
                // The returned id is "XMPPMessage" plus the next message counter value and appears
                // on the stanza, so delivery receipts can be tied back to it.
                return newMessageId;
            }
        }

        public void oE(string stanza)
        {
            Send(stanza);
        }

        /// <summary>
        /// Helper function for sending a subscription response to a 'subscribe' request.
        /// </summary>
        /// <param name="to"></param>
        public void ou(string to)
        {
            // The target goes through L, which uses T() as the default domain. The request is
            // accepted and a subscription to the other side is requested in return.
            to = L(to).E;
            // Accept the subscription request.
            Send("<presence to='" + to + "' type='subscribed'/>");

            // Request a subscription to them as well.
            Send("<presence to='" + to + "'/>");
        }

        public void ov(string to)
        {
            // Deny the subscription request.
            Send("<presence to='" + L(to).E + "' type='unsubscribed'/>");
        }

        public void od(string to)
        {
            // Send subscribe request.
            Send("<presence to='" + L(to).E + "' type='subscribe'/>");
        }

        public void @or(string to)
        {
            Send("<presence to='" + L(to).E + "' type='unsubscribe'/>");
        }

        /// <summary>
        /// Helper function for updating a buddy's grouping and nickname information.
        /// </summary>
        /// <param name="buddy"></param>
        public void ow(iwx buddy)
        {
            RCU groups = new RCU();
            // The comma-separated group list becomes one group element per entry, each escaped
            // when escapeNameAndGroup is set.
            if (buddy.N.Length > 0)
            {
                RCk tk = new RCk(buddy.N, ",");
                while (tk.e())
                {
                    string group = tk.v();
                    if (escapeNameAndGroup)
                    {
                        group = EscapeXml(group);
                    }
                    groups.bO("<group>" + group + "</group>");
                }
            }

            string beginRosterItem = "<iq from='" + h() + "' type='set' id='" + NextIqId() +
                "'><query xmlns='" + iwT.NsRoster + "'><item jid='" + buddy.v.E + "'";
            string userName = "";
            // name and nickname attributes are written only when non-empty.
            if (buddy.esl.Length > 0)
            {
                userName = " name='" + (escapeNameAndGroup ? EscapeXml(buddy.esl) : buddy.esl) + "'";
            }

            string nickName = "";
            if (buddy.u.Length > 0)
            {
                nickName = " nickname='" + (escapeNameAndGroup ? EscapeXml(buddy.u) : buddy.u) + "'";
            }

            string groupNames = ">" + groups.p();
            string endRosterItem = "</item></query></iq>";

            string rosterUpdateXML = beginRosterItem + userName + nickName +
                groupNames + endRosterItem;

            // Waits for the iq result; the local roster itself changes only when the server's
            // roster push reaches ParseRoster with type "set".
            SendAndWaitResult(rosterUpdateXML);
        }

        private iwx FindBuddy(iwm target)
        {
            // Linear search using the buddy's Equals against a JID; oy replaces a null slot with
            // an empty buddy on the way.
            for (int i = 0; i < YW(); i++)
            {
                if (oy(i).Equals(target))
                {
                    return oy(i);
                }
            }
            return null;
        }

        public void s(string target, string name, string groups)
        {
            // groups -- a comma-delimited String of groups to which this target is to be
            // added.
            iwm targetJid = L(target);
            iwx buddy = FindBuddy(targetJid);
            // A buddy not yet in the roster gets a new object with the given name; for an existing
            // buddy the name argument is not used. The new object is not added to the local list
            // here.
            if (buddy == null)
            {
                buddy = new iwx(this);
                buddy.v = targetJid;
                buddy.esl = name;
            }

            // Merge the new groups into the list of existing groups.
            string[] curGroups = RHz.IJ(buddy.o(), ",");
            string[] newGroups = RHz.IJ(groups, ",");
            RCi finalGroups = new RCi();

            // Current groups come first, then new ones, duplicates dropped. Example:
            // "Friends,Work" merged with "Work,Family" gives "Friends,Work,Family".
            for (int i = 0; i < curGroups.Length; i++)
            {
                if (finalGroups.IndexOf(curGroups[i]) < 0)
                {
                    finalGroups.Add(curGroups[i]);
                }
            }

            for (int i = 0; i < newGroups.Length; i++)
            {
                if (finalGroups.IndexOf(newGroups[i]) < 0)
                {
                    finalGroups.Add(newGroups[i]);
                }
            }

            buddy.N = RHz.wP((string[])finalGroups.ToArray(typeof(string)), ",");

            // Send the update query.
            ow(buddy);
        }

        public void B(string target, string name, string group)
        {
            iwm targetJid = L(target);
            iwx buddy = FindBuddy(targetJid);
            if (buddy == null)
            {
                // A target not in the local roster is ignored without sending anything.
                return;
            }

            // group -- A comma-delimited String of the groups to be deleted. If the group
            // string is empty, the whole buddy is deleted.
            if (group == null || group.Length == 0)
            {
                // Send the buddy removal query.
                string removeXML = "<iq from ='" + h() + "' type='set' id='" + NextIqId() +
                    "'><query xmlns='jabber:iq:roster'><item jid='" + targetJid.E +
                    "' subscription='remove'/></query></iq>";
                SendAndWaitResult(removeXML);

                return;
            }
            // Remove the given groups from the list of existing groups.
            string[] curGroups = RHz.IJ(buddy.o(), ",");
            string[] oldGroups = RHz.IJ(group, ",");
            RCi finalGroups = new RCi();

            for (int i = 0; i < curGroups.Length; i++)
            {
                if (finalGroups.IndexOf(curGroups[i]) < 0)
                {
                    finalGroups.Add(curGroups[i]);
                }
            }

            // Listed groups are removed from the current ones. Example: "Friends,Work,Family"
            // minus "Work" gives "Friends,Family"; removing every group keeps the buddy with no
            // groups.
            for (int i = 0; i < oldGroups.Length; i++)
            {
                finalGroups.Remove(oldGroups[i]);
            }

            buddy.N = RHz.wP((string[])finalGroups.ToArray(typeof(string)), ",");

            // Send the update query.
            ow(buddy);
        }

        /// <summary>
        /// Helper function for updating the user's password.
        /// </summary>
        /// <param name="newPassword"></param>
        public void oi(string newPassword)
        {
            // Build an IQ-set stanza.
            string changePasswordXML = "<iq from='" + h() + "' type='set' id='" +
                NextIqId() + "'><query xmlns='jabber:iq:register'><username>" +
                jid.a + "</username><password>" + newPassword +
                "</password></query></iq>";

            // The username comes from the local JID; the new password is sent in the request and
            // the call waits for the iq result.
            SendAndWaitResult(changePasswordXML);
        }

        public void M(int newShow, string newStatus)
        {
            // newShow must be 0..4, the index SendPresence uses into showValues. The values are
            // stored even while disconnected and sent only when Ay() is true.
            this.show = newShow;
            this.status = newStatus;

            if (Ay())
            {
                SendPresence();
            }
        }

        public void oL(string target)
        {
            // Build a probe stanza.
            string probeXML = "<presence type='probe' to='" + L(target).Q + "'/>";
            Send(probeXML);
        }

        public override void dN(string target)
        {
            // A file is needed from either localFile or sendStream; when both are empty N is
            // raised before anything is sent.
            if ((localFile == null) || (localFile.Length <= 0))
            {
                if (sendStream == null){
                    throw new RBi(N, "LocalFile and SendStream cannot both empty.");
                }
            }
            string toAdd = " to='" + L(target).Q + "'";
            string fromAdd = " from='" + h() + "'";
            iwV fTS = new iwV(0);
            // Both ids come from NextIqId: U is the id of the offer iq and of later requests, and
            // FindTransfer matches replies on it; m is the session id, the si id attribute and the
            // sid of every IBB element.
            fTS.U = NextIqId();
            fTS.m = NextIqId();
            try
            {
                // fTS.J opens the source from localFile or the stream. On IOException fTS.D(det)
                // runs before the epd error is raised.
                fTS.J(localFile, sendStream, sendStreamName);
            }
            catch (IOException exc)
            {
                fTS.D(det);
                throw new RBi(epd, "Cannot send file: " + exc.Message);
            }

            bool[] incoming = new bool[] {true};
            string[] tempFilename = new string[] {fTS.T};
            // The owner may change the proposed name through tempFilename or refuse through
            // incoming[0]; with no owner both keep their values and the transfer goes ahead.
            s(fTS.I, fTS.m, target, tempFilename, fTS.l, fTS.n, incoming);

            fTS.T = tempFilename[0];
            if (!incoming[0] || fTS.T == null || fTS.T.Length <= 0)
            {
                // A refused transfer is closed without a close stanza, since no IBB session has
                // been opened. An empty name is also an error for the caller.
                CloseTransfer(fTS, null, false, false);

                if (fTS.T == null || fTS.T.Length <= 0)
                {
                    throw new RBi(epd, "Cannot send file: filename cannot be empty.");
                }
                return;
            }

            string description =
                "<file xmlns='http://jabber.org/protocol/si/profile/file-transfer'";
            // Only IBB is offered as the stream method. The peer's SI result then reaches
            // HandleStreamInitiation, which opens the IBB session.
            description = description + " name='" + EscapeXml(fTS.T) + "'";
            if (fTS.l != null && fTS.l.Length > 0)
            {
                description = description + " date='" + fTS.l + "'";
            }
            description = description + " size='" + fTS.n.ToString() + "'/>";
            
            string siXML =
                "<iq type='set' id='" + fTS.U + "'" + toAdd + fromAdd + ">" +
                "<si xmlns='http://jabber.org/protocol/si' id='" + fTS.m +
                "' profile='http://jabber.org/protocol/si/profile/file-transfer'>" +
                description +
                "<feature xmlns='http://jabber.org/protocol/feature-neg'>" +
                "<x xmlns='jabber:x:data' type='form'>" +
                "<field var='stream-method' type='list-single'>" +
                "<option><value>http://jabber.org/protocol/ibb</value></option>" +
                "</field>" +
                "</x>" +
                "</feature>" +
                "</si>" +
                "</iq>";
            try
            {
                Send(siXML);
                // The transfer is recorded only after the offer was sent; if Send fails it is
                // closed and the exception rethrown.
                lock (base.r)
                {
                    this.transfers.Add(fTS);
                }
            }
            catch (RBi exc)
            {
                CloseTransfer(fTS, null, false, false);
                throw exc;
            }
        }

        public void T(RCD targetStream, string fn)
        {
            this.sendStream = targetStream;
            this.sendStreamName = fn;
            // Setting a stream clears localFile, so the stream is the source; setting null leaves
            // localFile as it was.
            if (this.sendStream != null)
            {
                localFile = "";
            }
        }

        public override void dy(RCD sourceStream)
        {
            this.receiveStream = sourceStream;
        }

        public override void tQ()
        {
            // Pending transfers are dropped before the base operation runs.
            CancelTransfers();
            base.tQ();
        }

        private void CancelTransfers()
        {
            // Each transfer gets D(det) and the list is emptied; no close stanza is sent and no
            // end event is fired from here.
            for (int i = 0; i < transfers.T(); i++)
            {
                ((iwV)transfers.s(i)).D(det);
            }
            this.transfers.Clear();
        }

        private void ExpectResponse(string[] names, string[] namespaces)
        {
            // The expectation is recorded before Send so that BB, which matches against it, sees
            // the reply even if it arrives at once.
            expectedNames = names;
            this.expectedNamespaces = namespaces;
            waitingForResponse = true;
            base.e();
        }

        /// <summary>
        /// Checks the current IQ response and throws if it is an error.
        /// </summary>
        private void CheckIqError()
        {
            // Only an iq root is checked: a result returns, an error throws through
            // ThrowStanzaError, and any other type or root is ignored.
            this.stanzaDoc.Bj("/");
            if (IsTag("iq"))
            {
                string qType = this.stanzaDoc.fo("type");
                if (qType.Equals("result"))
                {
                    return;
                }
                else if (qType.Equals("error"))
                {
                    ThrowStanzaError();
                }
            }
        }

        private string NextIqId()
        {
            // The counter value goes through RHz.xK, RHz.h(8, …) and RHz.HB to form the id. It is
            // stored as lastIqId, so a wait matches the result of the newest request only.
            this.iqIdCounter = this.iqIdCounter + 1;
            return lastIqId = RHz.HB(RHz.h(8, RHz.xK(this.iqIdCounter)));
        }

        private string NextMessageId()
        {
            this.messageIdCounter = this.messageIdCounter + 1;
            // A separate counter, which the MessageId setting can read and set; it also overwrites
            // lastIqId.
            return lastIqId = RHz.HB(RHz.h(8, RHz.xK(this.messageIdCounter)));
        }

        private void SendAndWait(string data, string name, string ns, bool resetOnDisconnect)
        {
            SendAndWaitAny(data, new string[] {name}, new string[] {ns}, resetOnDisconnect);
        }

        private void SendAndWaitAny(string data, string[] names, string[] namespaces, bool resetOnDisconnect)
        {
            // The lock is held while the expectation is set, the data sent and base.p() pumped,
            // and the loop also ends when the connection drops.
            lock (base.r)
            {
                ExpectResponse(names, namespaces);
                Send(data);

                while (waitingForResponse && Ay())
                {
                    base.p();
                }
            }

            // After a disconnect during the wait, the last stanza explains it: a stream error goes
            // to HandleStreamError, an iq error is thrown by CheckIqError. Otherwise the state is
            // reset when resetOnDisconnect is set, or eoz is raised. The unregister call's arrays
            // skip all of this.
            if (!Ay() && names != streamErrorNames && namespaces != streamErrorNamespaces) {

              this.stanzaDoc.Bj("/");
              if (IsTag("stream:error")) {
                HandleStreamError(true);
              }
              else {
                CheckIqError();
              }
              if (resetOnDisconnect) {
                ResetConnectionState();
              }
              else {
                throw new RBi(eoz, "Server disconnected.");
              }
            }
            // t is cleared after every wait.
            t = 0;
        }

        private void SendAndWaitResult(string data)
        {
            // An empty expectation makes BB accept the iq result whose id is lastIqId, or any
            // stanza that is not an iq.
            SendAndWaitAny(data, iwT.noNames, iwT.noNames, false);
        }

        /// <summary>
        /// Sends the given data to the server, compressed when compression is active.
        /// </summary>
        private void Send(string data)
        {
            c();

            lock (base.r)
            {
                try{
                    // The text goes through outgoingParser first, and Nd() resets the parser even
                    // if Si throws. An exception then leaves Send before anything is written.
                    outgoingParser.Si(data);
                }
                finally{
                    outgoingParser.Nd();
                }

                if (Ay())
                {
                    // The log receives a redacted copy; the bytes sent are the unchanged text,
                    // compressed when a compressor is active.
                    WA(0, RedactSecrets(data));
                    dcu = "";
                    if (compressor != null)
                    {
                        hf(compressor.Y(base.u.c(data)));
                    }
                    else
                    {
                        hf(base.u.c(data));
                    }
                }
            }
        }

        private static string RedactSecrets(string data)
        {
            // Replaces the text that follows an opening password, digest, auth or response tag, up
            // to the next '<', with ***. Example: "<password>pw</password>" is logged as
            // "<password>***</password>". Self-closing tags with no following text are left as
            // they are.
            return Regex.Replace(data, "(<password>|<digest>|<auth [^>]*>|<response [^>]*>)[^<]+", "$1***");
        }

        public override void GW(byte[] bCustomInput, bool nStart)
        {
          try {
            // Incoming bytes are decompressed first when compression is active, then decoded and
            // fed to incomingParser. An RBi from parsing goes to kZ instead of propagating.
            if(this.compressor != null){
              bCustomInput = this.compressor.B(bCustomInput, 0, bCustomInput.Length);
            }

            incomingParser.Si(base.u.X(bCustomInput));
          }
          catch (RBi exc) {
            kZ(exc);
          }
        }

        private void SendPresence()
        {
            // show picks the element text from showValues and status is written as given, e.g.
            // show 3 gives "<show>xa</show>".
            Send("<presence><show>" + iwT.showValues[show] + "</show><status>" + status + "</status></presence>");
        }

        /// <summary>
        /// Gets the error description from a stream error and reports it.
        /// </summary>
        /// <param name="throwException"></param>
        private void HandleStreamError(bool throwException)
        {
            int exceptionCode = u;
            string exceptionMessage = "XMPP protocol error.";

            this.stanzaDoc.Bj("/");
            // The first child's name becomes the message and optional str:text is appended.
            // Example: a stream error holding a conflict child and text "Bye" gives "conflict:
            // Bye".
            if (this.stanzaDoc.bY().T() > 0)
            {
                // get the XMPP error.
                this.stanzaDoc.Bj("[1]");
                exceptionMessage = this.stanzaDoc.bT();
                this.stanzaDoc.Bj("..");
            }
            if (this.stanzaDoc.Bo("str:text"))
            {
                // the stream error may have a human-readable error message inside
                this.stanzaDoc.Bj("str:text");
                exceptionMessage = (exceptionMessage.Length > 0?exceptionMessage + ": ":"") +
                        this.stanzaDoc.FY();
                this.stanzaDoc.Bj("..");
            }

            // The error goes to kZ and GP(lan) is called; with throwException true c() is called
            // as well.
            kZ(new RBi(exceptionCode, exceptionMessage));
            this.GP(lan);
            if (throwException)
            {
                c();
            }
        }

        /// <summary>
        /// Throws the error contained in the current stanza.
        /// </summary>
        private void ThrowStanzaError()
        {
            HandleStanzaError(true);
        }

        /// <summary>
        /// Get error code and description from an XMPP error response.
        /// </summary>
        private void HandleStanzaError(bool throwException)
        {
            string exceptionMessage = "XMPP protocol error";
            RBi exc = null;
            try
            {
                // Reads the error child of the current stanza. A code attribute gives "XMPP
                // protocol error (404)"; with no code, type cancel and exactly one child, the text
                // from that child's J() is put in parentheses instead.
                this.stanzaDoc.Bj("error");
                string code = this.stanzaDoc.fo("code");
                string type = this.stanzaDoc.fo("type");

                if (code.Length > 0)
                {
                    exceptionMessage = exceptionMessage + " (" + code + ")";
                }
                // According to RFC 3920, if the error includes no code, there should be only one
                // error-condition element that defines the error.
                else if (type.Equals("cancel") && this.stanzaDoc.Fg() == 1)
                {
                    iNB errorCodeNode = (iNB)this.stanzaDoc.bY().s(0);
                    exceptionMessage = exceptionMessage + " (" +
                        errorCodeNode.J() + ")";
                }

                // Text comes from a text child when one exists, otherwise from the error element
                // itself; with no text the message ends with ".".
                if (this.stanzaDoc.Bo("text"))
                {
                    this.stanzaDoc.Bj("text");
                }
                string endMess = this.stanzaDoc.FY();
                if (endMess.Length > 0)
                {
                    exceptionMessage = exceptionMessage + ": " + endMess;
                }
                else{
                    exceptionMessage = exceptionMessage + ".";
                }

                exc = new RBi(u, exceptionMessage);
            }
            catch (RBi parseError)
            {
                // A parse failure while reading the error becomes a V error that keeps the parse
                // error as its cause.
                exceptionMessage = "XML data is invalid: " + RBi.U(parseError);
                exc = new RBi(parseError, V, exceptionMessage);
            }

            // Stanza errors are thrown to the caller during a request, or passed to GP when
            // reported without one.
            if (throwException)
            {
                throw exc;
            }
            else
            {
                this.GP(exc);
            }
        }

        /// <summary>
        /// Parses the stream features offered by the server.
        /// </summary>
        private void ParseFeatures()
        {
            if (streamVersion >= StreamVersion1)
            {
                // Features are walked by 1-based child index, and each branch returns to the
                // features element with "..".
                for (int i = 1; i <= this.stanzaDoc.bY().T(); i++)
                {
                    this.stanzaDoc.Bj("[" + i.ToString() + "]");
                    if (IsElement("mechanisms", "urn:ietf:params:xml:ns:xmpp-sasl"))
                    {
                        for (int j = 1; j <= this.stanzaDoc.bY().T() && !skipSaslMechanisms; j++)
                        {
                            this.stanzaDoc.Bj("mechanism[" + j.ToString() + "]");
                            // Mechanism names get the "SASL/" prefix so they compare with the
                            // allAuthMethods entries, e.g. PLAIN becomes "SASL/PLAIN".
                            offeredAuthMethods.Add("SASL/" + this.stanzaDoc.FY());
                            this.stanzaDoc.Bj("..");
                        }
                    }
                    else if (IsElement("auth", "jabber:iq:auth"))
                    {
                        // The legacy auth feature offers both IQ methods.
                        offeredAuthMethods.Add(iwT.IqAuthPlaintext);
                        offeredAuthMethods.Add(iwT.IqAuthDigest);
                    }
                    else if (IsElement("bind", "urn:ietf:params:xml:ns:xmpp-bind"))
                    {
                        bindOffered = true;
                    }
                    else if (IsElement("session", "urn:ietf:params:xml:ns:xmpp-session"))
                    {
                        sessionOffered = true;
                    }
                    else if (IsElement("starttls", "urn:ietf:params:xml:ns:xmpp-tls"))
                    {
                        // A server requiring TLS is refused with epb when sK() is false or sx() is
                        // 3. tlsOffered is set only when sK() is true, so YD's STARTTLS path
                        // raises epc otherwise.
                        if (this.stanzaDoc.Bo("required"))
                        {
                            if (!sK())
                            {
                                throw new RBi(epb, "TLS required but component is operating in plaintext mode.");
                            }
                            else if (sx() == 3)
                            {
                                throw new RBi(epb, "TLS required but SSL has been disabled.");
                            }
                        }

                        if (sK())
                        {
                            tlsOffered = true;
                        }
                    }
                    else if (IsElement("compression", "http://jabber.org/features/compress"))
                    {
                        for (int j = 1; j <= this.stanzaDoc.bY().T(); j++)
                        {
                            this.stanzaDoc.Bj("method[" + j.ToString() + "]");
                            compressionMethods.Add(this.stanzaDoc.FY());
                            this.stanzaDoc.Bj("..");
                        }
                    }
                    this.stanzaDoc.Bj("..");
                }
            }
            // Set for every stream version, so the wait in Ys ends on the features element even
            // when its contents are not parsed.
            featuresReceived = true;
        }

        private bool IsTag(string tag)
        {
            return IsElement(tag, "");
        }

        private bool IsElement(string tag, string ns)
        {
            // An empty namespace skips the namespace check; otherwise the namespace must match
            // exactly before the element name is compared.
            if (ns.Length > 0 && (!this.stanzaDoc.bz().Equals(ns)))
            {
                return false;
            }
            return this.stanzaDoc.bT().Equals(tag);
        }

        private bool HasNamespace(string ns)
        {
            return this.stanzaDoc.bz().Equals(ns);
        }

        /// <summary>
        /// Helper function for negotiating TLS.
        /// </summary>
        private void StartTls()
        {
            // The call waits for proceed, and sW() runs only after it has arrived.
            SendAndWait("<starttls xmlns='urn:ietf:params:xml:ns:xmpp-tls'/>", "proceed",
                "urn:ietf:params:xml:ns:xmpp-tls", false);

            WA(2, "Starting TLS negotiation.");

            sW();

            WA(2, "TLS negotiation succeeded. Reopening XML streams.");
            // After TLS the server opens a new stream with new features, so state is reset and Ys
            // waits again.
            ResetConnectionState();
            this.Ys();
        }

        internal override void Wl()
        {
            Hc = 3;
        }

        /// <summary>
        /// Parse out a presence update.
        /// </summary>
        private void ParsePresence()
        {
            string uid = this.stanzaDoc.fo("from");
            string type = this.stanzaDoc.fo("type");

            // Error presences are reported through GP and not thrown, because they arrive outside
            // any request.
            if (type.Equals("error"))
            {
                HandleStanzaError(false);
                return;
            }

            // Handle subscription request (send ack and subscription request to the jid).
            if (type.Equals("subscribe") && sendSubscriptionResponse)
            {
                bool[] subrok = new bool[1];

                q(uid, subrok);
                if (subrok[0])
                {
                    ou(uid);
                }
                else
                {
                    ov(uid);
                }
                return;
            }

            // A presence without a type starts at show 1 (available) and any typed one at 0.
            // Example: type='unavailable' with no children reports 0 and "Offline."; a show child
            // of "away" reports 2 and "Away.".
            int tshow = (type.Length <= 0) ? 1 : 0;
            string tmess = "";

            int nNodes = this.stanzaDoc.bY().T();
            for (int i = 1; i <= nNodes; i++)
            {
                this.stanzaDoc.Bj("[" + i.ToString() + "]");
                string fl = this.stanzaDoc.bT();

                if (fl.Equals("show"))
                {
                    string ftv = this.stanzaDoc.FY();

                    for (int j = 0; j < iwT.showValues.Length; j++)
                    {
                        if (ftv.Equals(iwT.showValues[j]))
                        {
                            tshow = j;
                            // The default description is used only if no status text has been seen
                            // yet, so a status that comes before show survives.
                            if (tmess.Length == 0)
                            {
                                tmess = iwT.showDescriptions[j];
                            }
                        }
                    }
                }
                else if (fl.Equals("status"))
                {
                    tmess = this.stanzaDoc.FY();
                }
                this.stanzaDoc.Bj("..");
            }

            if (tmess.Length == 0)
            {
                tmess = iwT.showDescriptions[tshow];
            }

            M(uid, tshow, tmess);
        }

        /// <summary>
        /// Parse out the message and fire the message event.
        /// </summary>
        private void ParseMessage()
        {
            string uid = this.stanzaDoc.fo("from");
            string uidTo = this.stanzaDoc.fo("to");
            string mid = this.stanzaDoc.fo("id");
            string typeName = this.stanzaDoc.fo("type");

            // An unknown or missing type maps to index 0, "normal".
            int type = 0;
            for (int index = 0; index < iwT.messageTypes.Length; index++)
            {
                if (typeName.Equals(iwT.messageTypes[index]))
                {
                    type = index;
                    break;
                }
            }

            string exceptionCode = "";
            if (type == iwT.messageTypes.Length - 1)
            {
                this.stanzaDoc.Bj("error");
                // 700 is used when the code attribute is missing or not a number.
                int ecode = 700;
                try
                {
                    ecode = int.Parse(this.stanzaDoc.fo("code"));
                }
                catch (FormatException)
                {
                }
                string emsg = this.stanzaDoc.bo();
                FG(ecode, emsg);
                exceptionCode = "," + ecode.ToString() + ",";
            }

            // Error messages raise the error event and are reported as messages only when their
            // code is listed under FireAsMessage. Example: with ",503," stored, code 503 is also
            // delivered as a message and code 50 is not.
            if (type != (iwT.messageTypes.Length - 1) || (exceptionCode.Length > 0 && (fireAsMessageCodes.IndexOf(exceptionCode, StringComparison.Ordinal) >= 0)))
            {
              // Now once we've received a message, extract the fields.
              string subject = "";
              String threadId = "";
              string body = "";
              string htmlTags = "";
              RCU otherXMLTags = new RCU();

              int chk = this.stanzaDoc.bY().T();
              for (int j = 1; j <= chk; j++){
                // Children are addressed from the message root by 1-based index, whatever element
                // was selected before.
                this.stanzaDoc.Bj("/message/[" + j.ToString() + "]");
                string chName = this.stanzaDoc.bT();

                if (chName.Equals("body")){
                  body = this.stanzaDoc.FY();
                }
                else if (chName.Equals("thread")){
                  threadId = this.stanzaDoc.FY();
                }
                else if (chName.Equals("html")){
                  htmlTags = this.stanzaDoc.bc();
                }
                else if (chName.Equals("subject")){
                  subject = this.stanzaDoc.FY();
                }
                // report delivery
                else if (deliveryReceipts && IsElement("received", "urn:xmpp:receipts")){
                  deliveryReceiptId = this.stanzaDoc.fo("id");
                }
                // send a receipt response
                else if (deliveryReceipts && IsElement("request", "urn:xmpp:receipts")){
                  Send("<message from='"+uidTo+"' to='"+uid+"' id='XMPPMessage"+NextMessageId()+"'><received xmlns='urn:xmpp:receipts' id='"+mid+"'/></message>");
                }
                else if (IsElement("delay", "urn:xmpp:delay"))
                {
                  messageDelayStamp = this.stanzaDoc.fo("stamp");
                }
                else{
                  // Unrecognised children are kept as raw XML and passed on in the event.
                  otherXMLTags.bO(this.stanzaDoc.bc());
                }
              }

              lock (base.r){
                // The raw stanza, receipt id and delay stamp can be read through settings only
                // while the owner handles the event, because they are cleared right after it under
                // the same lock.
                this.lastMessageXml = this.dcu;
                M(mid, uid, type, subject, threadId, body, htmlTags, otherXMLTags.p());
                this.lastMessageXml = "";
                this.deliveryReceiptId = "";
                this.messageDelayStamp = "";
              }
            }
        }

        private void ParseIq()
        {
            String fId = "";
            String fType = "";
            String fPeer = "";

            fId = this.stanzaDoc.fo("id");
            fType = this.stanzaDoc.fo("type");
            fPeer = this.stanzaDoc.fo("from");

            bool[] qtask = new bool[1];
            // The owner sees every iq first and can claim it by setting qtask[0]; with no owner it
            // stays false and normal processing follows.
            B(this.dcu, fId, fPeer, fType, qtask);

            if (!qtask[0]){
                if (fType.Equals("error"))
                {
                    // An error reply closes the transfer whose request id it answers, of any
                    // direction and with no close stanza, and is then thrown.
                    CloseTransfer(FindTransfer(fId, false, -1), fPeer, false, false, false);
                    ThrowStanzaError();
                }
                bool handled = false;

                try{
                    int nChildren = this.stanzaDoc.bY().T();
                    if (nChildren > 0){
                        // Only the first child decides how the iq is handled. Roster, register,
                        // bind and disco replies are processed without setting handled, so a set
                        // of these still receives the empty result below.
                        this.stanzaDoc.Bj("[1]");
                        if (IsElement("query", iwT.NsRoster)){
                          ParseRoster(fType);
                        }
                        // Parse out registration fields.
                        else if (IsElement("query", iwT.NsIqRegister)){
                            ParseRegistrationFields();
                        }
                        // Parse out and update the local JID.
                        else if (IsElement("bind", iwT.NsBind)){
                            this.stanzaDoc.Bj("jid");
                            // The server-assigned full JID from the bind result replaces the local
                            // one.
                            L(this.stanzaDoc.FY(), "", "");
                        }
                        else if (IsElement("query", iwT.NsDiscoInfo)){
                            this.AnswerDiscoInfo(fId, fType, fPeer);
                        }
                        else if (IsElement("ping", iwT.NsPing)){
                            handled = true;
                            Send("<iq from='" + h() + "' to='" + (fPeer.Length > 0?fPeer:v()) +
                                "' id='" + fId + "' type='" + "result" + "'/>");
                        }
                        else if (IsElement("si", iwT.NsSi)){
                            handled = true;
                            HandleStreamInitiation(fId, fType, fPeer);
                        }
                        else if (HasNamespace(iwT.NsIbb)){
                            handled = true;
                            HandleIbb(fId, fPeer);
                        }
                    }
                }
                catch (Exception){
                    // If processing throws, a set request with an id gets a bare error reply and
                    // the method ends without the result handling below.
                    if (fType.Equals("set") && fId.Length > 0){
                        Send("<iq from='" + h() + "' to='" + v() + "' id='" + fId + "' type='" + "error" + "'/>");
                    }
                    return;
                }

                if (fType.Equals("result")){
                    if (!handled){
                        // A result not yet handled may acknowledge an outgoing transfer's IBB open
                        // or data request, so the next block is sent.
                        iwV fTS = FindTransfer(fId, false, 0);
                        if (fTS != null){
                            SendNextBlock(fTS, fPeer);
                        }
                    }
                }
                else if (!handled && fType.Equals("set") && fId.Length > 0){
                    // Any other set with an id is acknowledged with an empty result.
                    Send("<iq from='" + h() + "' to='" + v() + "' id='" + fId + "' type='" + "result" + "'/>");
                }
            }
        }

        private void SendNextBlock(iwV fTS, string peerUId)
        {
            byte[] data = new byte[blockSize];
            try
            {
                // Reads up to blockSize bytes. Example: blockSize 4096 and a 10000-byte file give
                // blocks of 4096, 4096 and 1808, and the fourth read returns 0 and closes the
                // transfer with success.
                int cur = fTS.e(data);
                if (cur > 0){
                  bool[] rejected = new bool[1];
                  // Progress goes to the owner with RHH.kzw instead of the data; the owner can set
                  // rejected[0] to stop the transfer, which then ends as failed.
                  h(fTS.I, fTS.m, fTS.T, fTS.esj, fTS.K(), RHH.kzw, rejected);
                  if (rejected[0]){
                    CloseTransfer(fTS, peerUId, false, true);
                  }
                  else{
                    // Each block gets a fresh request id so that its result, matched on U by
                    // ParseIq, triggers the next block. seq is written first and then advanced.
                    fTS.U = NextIqId();
                    string nextXML = "<iq from='" + h() + "' to='" + (peerUId.Length>0?peerUId:v()) + "' id='" + fTS.U +
                        "' type='set'>" + "<data xmlns='" + iwT.NsIbb + "' sid='" + fTS.m + "' seq='" + fTS.P.ToString() + "'>" +
                        RHz.HB(RHz.D(data, 0, cur, false)) + "</data>" + "</iq>";
                    fTS.P++;
                    Send(nextXML);
                  }
                }
                else
                {
                    CloseTransfer(fTS, peerUId, true, true);
                }
            }
            catch (IOException exc)
            {
                // A read error ends the transfer as failed and is reported through FG.
                CloseTransfer(fTS, peerUId, false, true);
                FG(epd, "Read file error: " + RBi.U(exc));
            }
        }

        private void HandleIbb(string fId, string peer)
        {
            if (peer == null || peer.Length <= 0)
            {
                peer = v();
            }

            // Incoming transfers are looked up by session id with type 1. An unknown sid is
            // reported and answered with item-not-found, and no result is sent.
            iwV fTS = FindTransfer(this.stanzaDoc.fo("sid"), true, 1);
            if (fTS == null)
            {
                FG(i, "XMPP file transfer protocol error: Unknown file transfer session.");
                SendIqError(fId, peer, "item-not-found");
                return;
            }

            if (IsTag("open"))
            {
                try
                {
                    // open prepares the target from downloadDirectory, receiveStream and the
                    // overwrite setting. A failure is refused with not-acceptable, closed and
                    // reported with the exception's code and text.
                    fTS.L(downloadDirectory, this.receiveStream, this.overwrite);
                }
                catch (RBi exc)
                {
                    SendIqError(fId, peer, "not-acceptable");
                    CloseTransfer(fTS, peer, false, false);
                    FG(exc.U(), exc.T());
                    return;
                }
            }
            else if (IsTag("data"))
            {
                byte[] data = RHz.v(this.stanzaDoc.FY());
                bool[] rejected = new bool[1];

                // Progress reports the running size fTS.esj plus this block. The block itself is
                // passed only when fTS.s is null, otherwise RHH.kzw.
                h(fTS.I, fTS.m, fTS.T, fTS.esj + data.Length, fTS.T(fTS.esj + data.Length),
                    (fTS.s == null?data:RHH.kzw),
                    rejected);
                if (rejected[0])
                {
                    SendIqError(fId, peer, "not-acceptable");
                    CloseTransfer(fTS, peer, false, false);
                    return;
                }

                try
                {
                    fTS.h(data);
                }
                catch (IOException exc)
                {
                    SendIqError(fId, peer, "not-acceptable");
                    CloseTransfer(fTS, peer, false, false);
                    FG(epd, "Write file error: " + RBi.U(exc));
                    return;
                }
            }
            else if (IsTag("close"))
            {
                // close ends the transfer with success. No close is echoed back, since fTS.esk is
                // set only on the sending side.
                CloseTransfer(fTS, peer, true, true);
            }

            // open, data and close, and any other IBB element that reaches here, are acknowledged
            // with an empty result; the early returns above skip it.
            Send("<iq from='" + h() + "' to='" + peer + "' id='" + fId + "' type='result'/>");
        }

        private void CloseTransfer(iwV fTS, string peerUId, bool success, bool throwOnError)
        {
            // The short form always sends a close stanza when one is due.
            CloseTransfer(fTS, peerUId, success, throwOnError, true);
        }

        private void CloseTransfer(iwV fTS, string peerUId, bool success, bool throwOnError, bool sendClose)
        {
            if(fTS != null)
            {
                try
                {
                    // fTS.esk marks an IBB session this side opened. It is cleared first so the
                    // close goes out at most once; errors while sending it are swallowed so the
                    // cleanup below still runs.
                    if (fTS.esk)
                    {
                        fTS.esk = false;
                        fTS.U = NextIqId();
                        if (sendClose)
                        {
                            string closeXML = "<iq from='" + h() + "' to='" + (peerUId.Length > 0? peerUId:v()) + "' id='" + fTS.U +
                                "' type='set'>" + "<close xmlns='" + iwT.NsIbb + "' sid='" + fTS.m +
                                "'/>" + "</iq>";
                            Send(closeXML);
                        }
                    }
                }
                catch (RBi)
                {
                }

                try
                {
                    // fTS.v(det) releases the file or stream. An IOException turns the result into
                    // failure and, when throwOnError is set, an RBi after the finally block.
                    fTS.v(det);
                }
                catch (IOException exc)
                {
                    success = false;
                    if (throwOnError)
                    {
                        throw new RBi(exc);
                    }
                }
                finally
                {
                    // The end event reports success only if success is true and fTS.esj is not
                    // below fTS.n. Example: 8192 of 10000 declared bytes reports failure even on a
                    // normal close. The transfer is then removed from the list.
                    J(fTS.I, fTS.m, fTS.T, success && !(fTS.esj < fTS.n));
                    lock (base.r)
                    {
                        if (this.transfers.Contains(fTS))
                        {
                            this.transfers.kN(fTS);
                        }
                    }
                }
            }
        }

        private iwV FindTransfer(string fId, bool bySessionId, int tType)
        {
            for (int i = 0; i < transfers.T(); i++)
            {
                iwV fTS = (iwV)this.transfers.s(i);
                // Matches fTS.U for request ids or fTS.m for session ids. tType -1 accepts any
                // transfer; dN creates transfers with iwV(0), HandleStreamInitiation with iwV(1),
                // and callers search with the matching number.
                if (!bySessionId && fTS.U.Equals(fId))
                {
                    if (tType == -1 || fTS.I == tType)
                    {
                        return fTS;
                    }
                }

                if (bySessionId && fTS.m.Equals(fId))
                {
                    if (tType == -1 || fTS.I == tType)
                    {
                        return fTS;
                    }
                }
            }
            return null;
        }

        private void HandleStreamInitiation(string fId, string fType, string peerUId)
        {
            if (peerUId == null || peerUId.Length <= 0)
            {
                peerUId = v();
            }

            iwV fTS = null;
            string resp = "";
            // A set is a peer's offer: fTS.m takes the si element's id, and the offer is rejected
            // without a condition unless it describes a file.
            if (fType.Equals("set")){
                fTS = new iwV(1);
                fTS.m = this.stanzaDoc.fo("id");

                if (!this.stanzaDoc.Bc("/iq/si/file"))
                {
                    SendIqError(fId, peerUId, "");
                    return;
                }
                this.stanzaDoc.Bo("/iq/si/file/range");
                // The offered name is reduced to its last path part by LeafName, so a peer cannot
                // aim the file outside the download directory.
                fTS.T = LeafName(this.stanzaDoc.fo("name"));
                fTS.l = this.stanzaDoc.fo("date");
                fTS.U = fId;
                fTS.n = RHz.Hw(this.stanzaDoc.fo("size"));

                if (!this.stanzaDoc.Bc("/iq/si/feature/x/field"))
                {
                    FG(epd, "XMPP file transfer protocol error: Miss field element.");
                    SendIqError(fId, peerUId, "");
                    return;
                }

                // The offer is refused with service-unavailable unless the XML of its field
                // element mentions IBB, the only method supported.
                if (this.stanzaDoc.bc().IndexOf(iwT.NsIbb, StringComparison.Ordinal) < 0)
                {
                    FG(epd, "XMPP file transfer protocol error: Cannot found IBB protocol.");
                    SendIqError(fId, peerUId, "service-unavailable");
                    return;
                }

                string[] tempFilename = new string[] {fTS.T};
                bool[] incoming = new bool[] {true};
                // The owner can rename or refuse; with no owner incoming[0] stays true and the
                // offered name is kept. A refusal or empty name answers not-acceptable and closes
                // the transfer.
                s(fTS.I, fTS.m, peerUId, tempFilename,
                    fTS.l, fTS.n, incoming);
                fTS.T = tempFilename[0];
                if (!incoming[0] || fTS.T == null || fTS.T.Length <= 0)
                {
                    SendIqError(fId, peerUId, "not-acceptable");
                    CloseTransfer(fTS, peerUId, false, false);
                    if (fTS.T == null || fTS.T.Length <= 0)
                    {
                        throw new RBi(epd, "Cannot send file: filename cannot be empty.");
                    }
                    return;
                }

                // Acceptance selects IBB, and the transfer is recorded so that the peer's open and
                // data stanzas can be found by sid.
                resp = "<iq type='result' id='" + fId + "' to='" + peerUId +
                    "' from='" + h() + "'>" + "<si xmlns='" + iwT.NsSi + "'>" +
                    "<feature xmlns='http://jabber.org/protocol/feature-neg'>" +
                    "<x xmlns='jabber:x:data' type='submit'>" +
                    "<field var='stream-method'>" +
                    "<value>" + iwT.NsIbb + "</value>" +
                    "</field>" +
                    "</x>" +
                    "</feature>" +
                    "</si>" +
                    "</iq>";
                Send(resp);
                lock (base.r)
                {
                    transfers.Add(fTS);
                }
            }
            else if (fType.Equals("result"))
            {
                // A result means the peer accepted one of our offers. It is matched on the offer's
                // request id among outgoing transfers, and IBB must be the chosen method.
                fTS = FindTransfer(fId, false, 0);
                if (fTS == null)
                {
                    FG(i, "XMPP file transfer protocol error: Unknown file transfer session.");
                    SendIqError(fId, peerUId, "item-not-found");
                    return;
                }
                else if (!this.stanzaDoc.Bc("/iq/si/feature/x/field") ||
                    this.stanzaDoc.bc().IndexOf(iwT.NsIbb, StringComparison.Ordinal) < 0)
                {
                    SendIqError(fId, peerUId, "service-unavailable");
                    FG(epd, "Unsupported file transfer protocol.");
                    CloseTransfer(fTS, peerUId, false, true);
                    return;
                }

                // The open request gets a new id, whose result ParseIq turns into the first block.
                // esk is set so that CloseTransfer later sends the closing element.
                fTS.U = NextIqId();
                resp = "<iq type='set' id='" + fTS.U + "' to='" + peerUId + "' from='" +
                        h() + "'>" + "<open xmlns='" + iwT.NsIbb + "' sid='" + fTS.m +
                        "' block-size='" + blockSize.ToString() + "'/>" + "</iq>";
                    Send(resp);
                    fTS.esk = true;
                }
        }

        private static string LeafName(string name)
        {
            if (name == null)
            {
                return name;
            }
            // Keeps the text after the last '/', '\' or ':', and turns "." or ".." into "".
            // Example: "../x/a.txt" gives "a.txt", "C:\dir\b.bin" gives "b.bin", and "dir/.."
            // gives "", which the caller refuses.
            int sep = name.LastIndexOfAny(new char[] {'/', '\\', ':'});
            string leaf = sep >= 0 ? name.Substring(sep + 1) : name;
            return (leaf.Equals(".") || leaf.Equals("..")) ? "" : leaf;
        }

        private void SendIqError(string fId, string peerUId, string error)
        {
            string response = "<iq from='" + h() + "' to='" + peerUId + "' id='" + fId +
                "' type='error'>";
            // An empty condition gives an error iq with no error child; otherwise it is wrapped as
            // a cancel error, e.g. item-not-found in the stanzas namespace.
            if (error != null && error.Length > 0)
            {
                response = response + "<error type='cancel'><";
                response = response + error;
                response = response + " xmlns='urn:ietf:params:xml:ns:xmpp-stanzas'/></error>";
            }
            response = response + "</iq>";

            Send(response);
        }

        private void AnswerDiscoInfo(string fId, string fType, string uid)
        {
            // Only get requests are answered. The feature list names disco, the file-transfer
            // profile, IBB and Jingle, and receipts only while they are enabled.
            if (fType.Equals("get"))
            {
                string response = "<iq type='result' id='" + fId + "' to='" + (uid.Length > 0? uid : v()) + "' from='" +
                    h() + "'>" + "<query xmlns='" + iwT.NsDiscoInfo + "'>" +
                    "<feature var='" + iwT.NsDiscoInfo + "'/>" +
                    "<feature var='" + iwT.NsSi + "/profile/file-transfer'/>" +
                    "<feature var='" + iwT.NsIbb + "'/>" +
                    "<feature var='urn:xmpp:jingle:1'/>";
                if (deliveryReceipts)
                {
                    response = response + "<feature var='urn:xmpp:receipts'/>";
                }
                response = response + "</query>" +
                    "</iq>";
                
                Send(response);
            }
        }

        private void ParseRoster(string type)
        {
            int nBuddies = this.stanzaDoc.bY().T();
            // A result is the full roster and replaces the list; a set is a server push whose
            // items are merged one by one. Either way the roster event fires once at the end.
            if (type.Equals("result"))
            {
                this.roster.Clear();
            }

            for (int i = 0; i < nBuddies; i++)
            {
                iwx newB = ParseRosterItem(i);

                if (type.Equals("result"))
                {
                    this.roster.Add(newB);
                }
                else if (type.Equals("set"))
                {
                    UpdateRosterItem(newB);
                }
            }
            XA();
        }

        /// <summary>
        /// Reads a buddy from the roster response.
        /// </summary>
        /// <param name="itemIdx"></param>
        /// <returns></returns>
        private iwx ParseRosterItem(int itemIdx)
        {
            iwx result = new iwx(this);

            // The 0-based index becomes the 1-based child path, and the method returns to the
            // query with ".." so the caller's next index still resolves.
            this.stanzaDoc.Bj("[" + (++itemIdx).ToString() + "]");
            // Any child that is not an item, or any item child that is not a group, stops the
            // whole roster parse with a V error.
            if (!IsTag("item"))
            {
                string mess = "XML data is invalid: expected \"item\" tag but found \"" +
                    this.stanzaDoc.bT() + "\".";
                throw new RBi(V, mess);
            }

            result.v = L(this.stanzaDoc.fo("jid"));

            result.esl = this.stanzaDoc.fo("name");
            result.e = this.stanzaDoc.fo("ask");
            result.u = this.stanzaDoc.fo("nickname");

            string fp = this.stanzaDoc.fo("subscription");
            // The subscription text is looked up in ern; an unknown value leaves the buddy's h as
            // the new object has it.
            for (int i = 0; i < iwT.ern.Length; i++)
            {
                if (fp.Equals(iwT.ern[i]))
                {
                    result.h = i;
                }
            }

            string groupList = "";
            int nChildNodes = this.stanzaDoc.bY().T();
            for (int i = 1; i <= nChildNodes; i++)
            {
                this.stanzaDoc.Bj("[" + i.ToString() + "]");
                if (!IsTag("group"))
                {
                    string mess = "XML data is invalid: expected \"group\" tag but found \"" +
                        this.stanzaDoc.bT() + "\".";
                    throw new RBi(V, mess);
                }
                // Group texts are joined with commas in document order, e.g. two groups give
                // "Friends,Work".
                groupList = groupList + (i > 1? "," : "") + this.stanzaDoc.FY();
                this.stanzaDoc.Bj("..");
            }
            result.N = groupList;
            
            this.stanzaDoc.Bj("..");
            return result;
        }

        private void UpdateRosterItem(iwx newB)
        {
            int move = 0;
            for (; move < YW(); move++)
            {
                if (oy(move).Equals(newB))
                {
                    break;
                }
            }

            // A normal push updates the matching buddy, appending a placeholder first when it is
            // new, and fires the update event with its index.
            if (newB.h != 4)
            {
                if (move == YW())
                {
                    // Add the buddy to the roster.
                    roster.Add(new iwx(this));
                }

                // Update the buddy.
                SetBuddy(move, newB);

                // Fire the RosterUpdate event.
                BF(move);
            }
            else
            {
                // A remove push first stores the item and fires the event, so the handler still
                // sees it at that index, and then deletes it. A remove for an unknown buddy does
                // nothing.
                if (move != roster.T())
                {
                    // Update the buddy.
                    SetBuddy(move, newB);

                    // Fire the RosterUpdate event.
                    BF(move);

                    // Delete the buddy.
                    roster.ky(move);
                }
            }
        }

      private string ComputeDigest() {
        // The digest input is the current stream id followed by the password, passed through
        // RHz.h(7, …), then RHz.h(8, …), then RHz.HB; a new stream id gives a new digest.
        byte[] digest = RHz.Hf(this.streamId + this.password);
        digest = RHz.h(7, digest);
        digest = RHz.h(8, digest);
        return RHz.HB(digest);
      }

        public iwx oy(int index)
        {
            EnsureBuddy(index);
            return ((iwx) roster.v(index));
        }

        private void SetBuddy(int index, iwx buddy)
        {
            EnsureBuddy(index);
            roster.Y(buddy, index);
        }

        private void EnsureBuddy(int index)
        {
            // Indexes outside 0..count-1 raise error 202; a null slot is filled with an empty
            // buddy so callers never get null.
            if (index < 0 || index >= roster.T())
            {
                throw new RBi(202, "Invalid XMPPBuddyIndex.");
            }
            if (roster.v(index) == null)
            {
                roster.Y(new iwx(this), index);
            }
        }

    public void By(string data)
    {
      WA(1, data);
      // Called for the server's stream header. The id is kept for ComputeDigest, and an exact
      // "1.0" version means a features element will follow.
      this.streamId = this.incomingParser.fo("id");
      if (this.incomingParser.fo("version").Equals("1.0")) {
        this.streamVersion = StreamVersion1;
      }
      else {
        // An older server sends no features, so both IQ methods are assumed and featuresReceived
        // is set here to end the wait in Ys.
        offeredAuthMethods.Add(iwT.IqAuthPlaintext);
        offeredAuthMethods.Add(iwT.IqAuthDigest);
        featuresReceived = true;
      }
      serverStreamOpened = true;
    }

        public RCi YA()
        {
            return roster;
        }

        public int YW()
        {
            return roster.T();
        }

        public void oB(iwx fU)
        {
            // Adds or updates the buddy on the server from the given buddy's values.
            s(fU.I(), fU.X(), fU.o());
        }

        public void oF(int fN)
        {
            // Empty name and group arguments make B remove the whole item.
            B(oy(fN).I(), "", "");
        }

        public void Bo(string data)
        {
            WA(1, data);
            // When the server closes its stream, this side's closing tag follows.
            YC();
        }

        public void BB(string data)
        {
            // Keeps the raw stanza text in dcu for ParseIq and ParseMessage, then loads it into
            // stanzaDoc, which every helper reads from.
            this.dcu = data;
            WA(1, data);
            stanzaDoc.U(data, true);

            string name = this.stanzaDoc.bT();
            string rootName = this.stanzaDoc.Fp();

            string ns = this.stanzaDoc.bz();
            bool matched = false;
            if (waitingForResponse)
            {
                // With names set, a stanza matches only when its namespace and name both equal the
                // entries at the same index. With none set, an iq matches only as the result whose
                // id is lastIqId, and any other stanza matches, such as proceed or compressed.
                if ((expectedNames != null && expectedNames.Length != 0) || (this.expectedNamespaces != null && this.expectedNamespaces.Length != 0))
                {
                    for (int i = 0; i < this.expectedNamespaces.Length && !matched; i++)
                    {
                        if (ns.Equals(this.expectedNamespaces[i]))
                        {
                            matched = name.Equals(expectedNames[i]);
                        }
                    }
                }
                else
                {
                    this.stanzaDoc.Bj("/");
                    if (IsTag("iq"))
                    {
                        string id = this.stanzaDoc.fo("id");
                        string type = this.stanzaDoc.fo("type");
                        matched = id.Equals(lastIqId) && type.Equals("result");
                    }
                    else
                    {
                        matched = true;
                    }
                }
            }

            try {
              if (name.Equals("stream:features")){
                ParseFeatures();
              }
              else if (name.Equals("presence")){
                ParsePresence();
              }
              else if (name.Equals("message")){
                ParseMessage();
              }
              else if (name.Equals("iq")){
                ParseIq();
              }
              else if (name.Equals("stream:error") && !matched){
                HandleStreamError(false);
              }
              else if (rootName.Equals("stream:stream")){
                string mess = "XML data is invalid: encountered unknown root element tag \"" +
                    this.stanzaDoc.bT() + "\".";
                kZ(new RBi(V, mess));
              }
            }
            catch (RBi exc) {
              // Errors from the awaited stanza go to kZ, and errors from unsolicited ones to GP.
              if(matched){
                kZ(exc);
              } else {
                this.GP(exc);
              }
            }

            // The expectation is cleared only after the stanza has been processed, so a waiting
            // caller resumes with its data already parsed.
            if (waitingForResponse & matched)
            {
                this.expectedNames = this.expectedNamespaces = null;
                waitingForResponse = false;
            }
            RBR.s(base.r);
        }

        public void BF(int index)
        {
            if (owner != null)
            {
                owner.Ek(index);
            }
        }

        public override void yH(string phoneNumber, int eventType, string metaData1, string metaData2)
        {
            if (owner != null)
            {
                owner.Ox(phoneNumber, eventType, metaData1);
            }
        }

        public override void mj(int statusCode, string description)
        {
            // With status 0, when TLS was chosen at connect (state 1) the first report is
            // swallowed and moves to 2, the next is passed on and moves to 3, and later ones are
            // swallowed. Without TLS at connect the first report is passed on and moves to 3.
            if (statusCode == 0)
            {
                switch (sslState)
                {
                    case 0: sslState = 3; break;
                    case 2: sslState = 3; break;
                    case 1: sslState = 2; return;
                    case 3: return;
                }
            }
            if (owner != null)
            {
                owner.mr(statusCode, description);
            }
        }

        public override void mZ(int dispIdCode, string description)
        {
            // The compressor is released here so that a later connection starts uncompressed.
            if (compressor != null)
            {
              compressor.c();
              compressor = null;
            }
            if (owner != null)
            {
                owner.mO(dispIdCode, description);
            }
        }

        public override void ti()
        {
            if (owner != null)
            {
                owner.CO();
            }
        }

        public override void FG(int errorCode, string description)
        {
            if (owner != null)
            {
                owner.mE(errorCode, description);
            }
        }

        public void M(string msgId, string uid, int type, string subject,
            string threadId, string body, string htmlTags, string otherXMLTags)
        {
            if (owner != null)
            {
                // The sender JID is split into its parts before reaching the owner.
                iwm id = new iwm(uid);
                owner.u(msgId,
                        id.a, id.H, id.l, type, subject, threadId,
                        body, htmlTags, otherXMLTags);
            }
        }

        public override void WA(int verbLevel, string logMessage)
        {
            if (owner != null)
            {
                owner.mQ(verbLevel, logMessage);
            }
        }

        /// <summary>
        /// Without an owner cancel[0] stays false, so ParseIq goes on processing the iq.
        /// </summary>
        public void B(string fId, string fType, string peerUId, string peerResource, bool[] cancel)
        {
            if (owner != null)
            {
                owner.Wu(fId, fType, peerUId, peerResource, cancel);
            }
        }

        public void XA()
        {
            if (owner != null)
            {
                owner.CE();
            }
        }

        public void M(string uid, int tshow, string tmess)
        {
            if (owner != null)
            {
                iwm from = new iwm(uid);
                owner.Wx(from.a, from.H, from.l, tshow, tmess);
            }
        }

        /// <summary>
        /// Without an owner subrok[0] stays false and ParsePresence denies the subscription.
        /// </summary>
        public void q(string uid, bool[] subrok)
        {
            if (owner != null)
            {
                iwm from = new iwm(uid);
                owner.Oi(from.a, from.H, subrok);
            }
        }

        /// <summary>
        /// Without an owner incoming[0] keeps its initial true and tempFilename is unchanged, so
        /// the transfer goes ahead under the proposed name.
        /// </summary>
        public void s(int streamType, string fId, string uid, string[] tempFilename, string fileDate,
                        long fileSize, bool[] incoming)
        {
            if (owner != null)
            {
                iwm id = new iwm(uid);
                owner.S(streamType, fId, id.a, id.H, id.l, tempFilename,
                    fileDate, fileSize, incoming);
            }
        }

        /// <summary>
        /// Without an owner rejected[0] stays false and the transfer continues.
        /// </summary>
        public void h(int streamType, string fId, string tempFilename, long fileSize,
                        int packetSize, byte[] packet, bool[] rejected)
        {
            if (owner != null)
            {
                owner.Ci(streamType, fId, tempFilename, fileSize,
                    packetSize, packet, rejected);
            }
        }

        public void J(int streamType, string fId, string tempFilename,
                        bool success)
        {
            if (owner != null)
            {
                owner.yG(streamType, fId, tempFilename, success);
            }
        }

        /// <summary>
        /// Escape the given string.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private string EscapeXml(string text)
        {
            RCU result = new RCU();
            char curChar;
            // Escapes the five XML special characters and copies all else. Example: a<b & 'c'
            // becomes a&lt;b &amp; &apos;c&apos;.
            for (int i = 0; i < text.Length; i++)
            {
                curChar = text[i];
                switch(curChar)
                {
                    case '<':   result.bO("&lt;"); break;
                    case '>':   result.bO("&gt;"); break;
                    case '\'':  result.bO("&apos;"); break;
                    case '\"':  result.bO("&quot;"); break;
                    case '&':   result.bO("&amp;"); break;
                    default:    result.bO(curChar); break;
                }
            }
            return result.p();
        }

        private static void AppendText(RCU sb, string s)
        {
            // A null buffer makes this a no-op, which keeps HTML callbacks harmless outside yz.
            if (sb != null)
            {
                sb.bO(s);
            }
        }

        private static void AppendChar(RCU sb, char c)
        {
            if (sb != null)
            {
                sb.bO(c);
            }
        }
        
        public void EF(string chars)
        {
            bool wasSpace = false;

            // The whitespace state starts from the last character of messageText, so a body ending
            // in a space or newline does not get a second one.
            if (this.messageText.Length > 0)
            {
                char c = this.messageText[this.messageText.Length-1];
                if (c == ' ' || c == '\n')
                {
                    wasSpace = true;
                }
            }

            for (int n = 0; n < chars.Length; n++)
            {
                char out1 = chars[n];

                switch (out1)
                {
                    // Placeholders from Sb become real characters in the plain text and are
                    // escaped again in the HTML.
                    case EntityLt: AppendChar(this.plainText, '<'); wasSpace = false; AppendText(this.htmlText,"&lt;"); break;
                    case EntityGt: AppendChar(this.plainText, '>'); wasSpace = false; AppendText(this.htmlText,"&gt;"); break;
                    case EntityAmp: AppendChar(this.plainText, '&'); wasSpace = false; AppendText(this.htmlText,"&amp;"); break;
                    case EntityNbsp: AppendChar(this.plainText, ' '); wasSpace = true; AppendText(this.htmlText, "&nbsp;"); break;
                    case EntityQuot: AppendChar(this.plainText,'\"'); wasSpace = false; AppendText(this.htmlText, "&quot;"); break;
                    case ' ':
                    case '\t':
                    case '\n':
                    case '\r':
                    {
                        // whitespace is collapsed to a single space outside of PRE
                        AppendChar(this.htmlText, out1);
                        if (this.inPre)
                        {
                            AppendChar(this.plainText, out1);
                        }
                        else if (wasSpace)
                        {
                            continue;
                        }
                        else
                        {
                            AppendChar(this.plainText, ' ');
                        }
                        wasSpace = true;
                    }
                    break;
                    default:
                    {
                        AppendChar(this.plainText, out1);
                        wasSpace = false;
                        AppendChar(this.htmlText, out1);
                    }
                    break;
                }
            }
        }

        public void Sj(string chars, string encodedChars)
        {
        }

        public void EW(string charContent)
        {
        }

        public void EA(string cdata)
        {
            // CDATA goes only to the HTML, as raw text with no markers; the plain text gets a
            // separating space unless messageText already ends in a space or newline.
            if (this.messageText.Length > 0)
            {
                char c = this.messageText[this.messageText.Length-1];
                if (c != ' ' && c != '\n')
                {
                    AppendChar(this.plainText, ' ');
                }
            }
            AppendText(this.htmlText,cdata);
        }

        public void Sb(string entity, string[] result)
        {
            // Only lt, gt, amp, nbsp and quot are mapped; any other entity leaves result[0] as it
            // was.
            if (entity.Equals("lt"))
            {
                result[0] = iwT.EntityLt.ToString();
            }
            else if (entity.Equals("gt"))
            {
                result[0] = iwT.EntityGt.ToString();
            }
            else if (entity.Equals("amp"))
            {
                result[0] = iwT.EntityAmp.ToString();
            }
            else if (entity.Equals("nbsp"))
            {
                result[0] = iwT.EntityNbsp.ToString();
            }
            else if (entity.Equals("quot"))
            {
                result[0] = iwT.EntityQuot.ToString();
            }
        }

        public void yP(string uri, string local, string qual, bool closed)
        {
            // Rebuilds the start tag with its attributes from htmlParser.env and escapes
            // placeholder characters again. The quote character is picked from the attribute
            // value's content.
            AppendText(this.htmlText, "<" + qual);
            if (qual.Equals("PRE"))
            {
                this.inPre = true;
            }

            for (int i = 0; i < this.htmlParser.env.T() ; i++)
            {
                iNQ att = (iNQ)this.htmlParser.env.v(i);

                string aqual = att.h();
                string aval = att.D();

                AppendText(this.htmlText, " " + aqual);
                if (aval.Length > 0)
                {
                    char qCh = aval.IndexOf("\"", StringComparison.Ordinal) > 0 ? '\'' : '\"';
                    AppendText(this.htmlText, "=" + qCh.ToString());
                    char[] attValCs = aval.ToCharArray();
                    for (int j = 0; j < attValCs.Length; j++)
                    {
                        switch (attValCs[j]){
                            case EntityLt: AppendText(this.htmlText, "&lt;"); break;
                            case EntityGt: AppendText(this.htmlText, "&gt;"); break;
                            case EntityAmp: AppendText(this.htmlText, "&amp;"); break;
                            case EntityNbsp: AppendText(this.htmlText, "&nbsp;"); break;
                            case EntityQuot: AppendText(this.htmlText, "&quot;"); break;
                            default: AppendChar(this.htmlText, attValCs[j]); break;
                        }
                    }
                    AppendChar(this.htmlText, qCh);
                }
            }
            AppendText(this.htmlText, ">");

            // Plain text gets a blank line for P, one RHH.d for BR, list, heading, DIV and TR
            // tags, and two spaces of indent for cells and list items. Names are compared exactly,
            // in upper case as listed.
            if (qual.Equals("P"))
            {
                AppendText(this.plainText, "\r\n\r\n");
            }
            else if (qual.Equals("BR")
                    || qual.Equals("LI")
                    || qual.Equals("DT")
                    || qual.Equals("DD")
                    || qual.Equals("UL")
                    || qual.Equals("H1")
                    || qual.Equals("H2")
                    || qual.Equals("H3")
                    || qual.Equals("H4")
                    || qual.Equals("H5")
                    || qual.Equals("H6")
                    || qual.Equals("H7")
                    || qual.Equals("H8")
                    || qual.Equals("H9")
                    || qual.Equals("DIV")
                    || qual.Equals("OL")
                    || qual.Equals("TR")) {
                AppendText(this.plainText, RHH.d);
            }

            if(qual.Equals("TD")
            || qual.Equals("TH")
            || qual.Equals("LI")
            || qual.Equals("DT")
            || qual.Equals("DD")) {
                AppendText(this.plainText, "  ");
            }
        }

        public void yk(string uri, string local, string qual, bool openTag)
        {
            // Leaving PRE turns whitespace collapsing back on for the following text.
            if (qual.Equals("PRE"))
            {
                this.inPre = false;
            }

            AppendText(this.htmlText, "</" + qual + ">");
        }

        public void Ey(string text)
        {
            AppendText(this.htmlText, "<?" + text + ">");
        }

        public void Et(string chars)
        {
            AppendText(this.htmlText, "<!--" + chars + "-->");
        }

        public void SH(string name, string data)
        {
            AppendText(this.htmlText, "<![ " + name + " [" + data + "]]>");
        }

        public void EN(string text)
        {
            AppendText(this.htmlText, "<!" + text + ">");
        }

        /// <summary>
        /// Sets the default authentication methods.
        /// </summary>
        /// <param name="methodString"></param>
        public void yp(string methodString)
        {
            // Unknown names are dropped and an empty result is accepted here; WX reports the
            // result back.
            this.defaultAuthMethods = iwT.o(methodString);
        }

        /// <summary>
        /// Sets the authentication methods to use.
        /// </summary>
        /// <param name="identityString"></param>
        public void yB(string identityString)
        {
          this.authMethods = iwT.o(identityString);
          // At least one method has to be recognised, otherwise error 202 is raised and the list
          // is already replaced.
          if (this.authMethods.Length == 0)
          {
            string msg = "Invalid argument: authentication method list contained no recognizable methods.";
            throw new RBi(202, msg);
          }
        }

        /// <summary>
        /// Sets the server domain.
        /// </summary>
        /// <param name="identity"></param>
        public void T(string identity)
        {
            // null is stored as "". An explicit domain is flagged as not coming from the host, so
            // yq will not clear it later.
            this.serverDomain = identity != null?identity:"";
            serverDomainFromHost = false;
        }

        /// <summary>
        /// Returns the authorization identity.
        /// </summary>
        public string X()
        {
            return this.authorizationIdentity;
        }

        public void B(string s)
        {
            this.authorizationIdentity = s;
        }

        /// <summary>
        /// Returns the authentication identity: the user name, qualified with the realm
        /// or domain where one applies.
        /// </summary>
        /// <returns></returns>
        public string D()
        {
            // The realm wins if set; otherwise the domain is used when it differs from v(), and
            // otherwise serverDomain when it differs from WD(). Example: user "user1", domain
            // "corp" and server address "chat.host" with no server domain gives "user1@corp"; with
            // domain "chat.host" the third test picks "", so no suffix is added.
            string identity = jid.a;

            string realmPart = "";
            if (this.realm.Length > 0)
            {
                realmPart = this.realm;
            }
            else if (!this.domain.Equals(v()))
            {
                realmPart = this.domain;
            }
            else if (!serverDomain.Equals(WD()))
            {
                realmPart = serverDomain;
            }

            if (realmPart.Length > 0)
            {
                identity = identity + "@" + realmPart;
            }
            return identity;
        }

        /// <summary>
        /// Returns the user name.
        /// </summary>
        /// <returns></returns>
        public string s()
        {
            return this.jid.a;
        }

        /// <summary>
        /// Returns the user's domain.
        /// </summary>
        /// <returns></returns>
        public string T()
        {
            // An explicit domain is preferred; otherwise the JID's H part is used.
            return this.domain.Length > 0 ? this.domain : this.jid.H;
        }

        /// <summary>
        /// Returns the server domain, or the server address when no domain is set.
        /// </summary>
        /// <returns></returns>
        public string v()
        {
            // Without a server domain the network address from WD() stands in.
            return this.serverDomain.Length > 0 ? this.serverDomain : WD();
        }

        public void q(string s)
        {
            this.domain = s != null ? s : "";
        }

        public void h(string s)
        {
            this.realm = s != null ? s : "";
        }

        public string p()
        {
            return this.realm;
        }

        /// <summary>
        /// Returns the password.
        /// </summary>
        /// <returns></returns>
        public string g()
        {
            return this.password;
        }

        /// <summary>
        /// Returns the XMPP server's network address (either hostname or IP address).
        /// </summary>
        /// <returns></returns>
        public string WD()
        {
            return Bu();
        }

        public void v(string s)
        {
            this.password = s;
        }

        /// <summary>
        /// Sets the XMPP server address; for the Google Talk hosts the server domain is set as well.
        /// </summary>
        /// <param name="address"></param>
        public void yq(string address)
        {
            // Two fixed host names also set a fixed server domain and flag it as host-derived.
            // Moving to another host clears only such a derived domain, never one set through T.
            ku(address);
            if (address.Equals("talk.google.com") || address.Equals("talkx.l.google.com"))
            {
                this.T("gmail.com");
                this.serverDomainFromHost = true;
            }
            else
            {
                if (this.serverDomainFromHost)
                {
                    this.T("");
                    this.serverDomainFromHost = false;
                }
            }
        }

        /// <summary>
        /// Returns the XMPP server's network port number.
        /// </summary>
        /// <returns></returns>
        public int Ws()
        {
            return this.Be();
        }

        /// <summary>
        /// Sets the XMPP server network port number.
        /// </summary>
        /// <param name="remotePort"></param>
        public void yT(int remotePort)
        {
            hK(remotePort);
        }

        /// <summary>
        /// Returns the user's resource.
        /// </summary> 
        /// <returns></returns>
        public string q()
        {
            return this.jid.l;
        }

        /// <summary>
        /// Sets the user's resource.
        /// </summary>
        /// <param name="s"></param>
        public void w(string s)
        {
            // Refused while connected, because the resource is part of the bound JID.
            if (Ay()) {
                throw new RBi(F, "Cannot change Resource while connected.");
            }
            L(this.s(), T(), s);
        }

        /// <summary>
        /// Sets the user name.
        /// </summary>
        /// <param name="s"></param>
        public void p(string s)
        {
            if (Ay())
            {
                throw new RBi(F,
                    "Cannot change User while connected.");
            }
            L(s, p(), q());
        }

        public iwm L(string target)
        {
            // The default domain T() is filled in for a target given without one.
            return new iwm(target, T());
        }

        /// <summary>
        /// Returns the user's full JID.
        /// </summary>
        /// <returns></returns>
        public string h()
        {
            return this.jid.Q;
        }

        public void L(string m, string k, string t)
        {
            // The JID is cleared with I() before the three parts are set, so no part from the old
            // value is kept.
            this.jid.I();
            this.jid.L(m, k, t);
        }

        /// <summary>
        /// Returns the presence show value.
        /// </summary>
        /// <returns></returns>
        public int e()
        {
            return this.show;
        }

        /// <summary>
        /// Sets the presence show value with its default status text:
        ///      0   offline
        ///      1   available for chat
        ///      2   away
        ///      3   extended away
        ///      4   do not disturb
        /// </summary>
        /// <param name="newShow"></param>
        public void s(int newShow)
        {
            // Uses the default text for the show value, e.g. 4 gives "Do Not Disturb."; values
            // outside 0..4 throw on the array index.
            M(newShow, iwT.showDescriptions[newShow]);
        }

        /// <summary>
        /// Gets whether or not the user status is available
        /// </summary>
        /// <returns></returns>
        public bool M()
        {
            return this.available;
        }

        /// <summary>
        /// Sets the user status to available or unavailable.
        /// </summary>
        /// <param name="value"></param>
        public void z(bool value)
        {
            // Nothing is sent while disconnected or when presence is ignored. true sends a bare
            // presence, then M sends show and status; false sends unavailable only if the user was
            // available.
            if (Ay() && (!ignorePresence))
            {
                if (value)
                {
                    Send("<presence/>");
                    M(this.show, this.status);
                }
                else if (available)
                {
                    Send("<presence type='unavailable'/>");
                }
            }
            this.available = value;
        }

        public string z()
        {
            return this.status;
        }

        public void yo(string newStatus)
        {
            M(this.show, newStatus);
        }

        /// <summary>
        /// Returns the list of authentication methods currently configured for use.
        /// </summary>
        /// <returns></returns>
        public string WY()
        {
            // Reference equality: only the shared array set through "*" reports "*", while an
            // explicit full list comes back comma-separated.
            if (this.authMethods == iwT.allAuthMethods)
            {
                return "*";
            }
            return RHz.wP(this.authMethods, ",");
        }

        /// <summary>
        /// Returns the list of default authentication methods.
        /// </summary>
        /// <returns></returns>
        public string WX()
        {
            return RHz.wP(this.defaultAuthMethods, ",");
        }

        public string WT()
        {
            return messageOtherData.p();
        }

        public void yh(string value)
        {
            lock (base.r)
            {
                // Replaces the previous data; null becomes "", and oh sends it once and clears it.
                messageOtherData.c(0);
                messageOtherData.bO(value == null ? "" : value);
            }
        }

        public string Wv()
        {
            return messageThread;
        }

        public void yv(string value)
        {
            lock (base.r)
            {
                // Stored under base.r, the lock oh holds while it reads and clears the message
                // fields.
                messageThread = value;
            }
        }

        public string Wp()
        {
            return messageSubject;
        }

        public void yw(string value)
        {
            lock (base.r)
            {
                messageSubject = value;
            }
        }

        public int Wg()
        {
            return messageType;
        }

        public void yL(int value)
        {
            lock (base.r)
            {
                messageType = value;
            }
        }

        public string Wq()
        {
            return messageText;
        }

        public void ys(string value)
        {
            messageText = value;
        }

        public string Wh()
        {
            return messageHtml;
        }

        /// <summary>
        /// Sets the HTML message body; when HTML parsing is on, the plain text body is derived from it.
        /// </summary>
        public void yz(string value)
        {
            // With HTML parsing on, the value is parsed: messageHtml becomes the regenerated HTML
            // and messageText the derived plain text, replacing any text set before. With it off,
            // only messageHtml is set.
            if (parseHtml)
            {
                htmlText = new RCU();
                plainText = new RCU();
                htmlParser.Si(value);
                messageHtml = htmlText.p();
                messageText = plainText.p();
                return;
            }
            messageHtml = value;
        }

        public string We()
        {
            // Non-empty only while the message event is being handled.
            return lastMessageXml;
        }

        public string WM()
        {
            return messageDelayStamp;
        }

        public override string Wm()
        {
            return localFile;
        }

        public override void kx(string value)
        {
            localFile = value;
        }

        public string Wz()
        {
            return downloadDirectory;
        }

        public void oG(string value)
        {
            // Used as the target folder when an incoming IBB session opens.
            downloadDirectory = value;
        }
    }
}
