/*
 * Runs the client side of one AMQP 1.0 connection. It writes a protocol header, can run a SASL
 * ANONYMOUS or PLAIN exchange, and sends open. After that it begins sessions, attaches sender and
 * receiver links, and moves messages over them. Public methods store their arguments in shared
 * fields (sessionName, linkName, linkAddress) and call DoAction. For most actions DoAction writes
 * a frame and then loops on base.p() until a state field changes. That change comes from
 * ProcessFrame, which GW feeds with received bytes, and which passes work on to
 * ProcessSessionFrame and ProcessLinkFrame by session and link state. Every write goes through
 * SendFrame, which keeps any unsent tail in pendingSendBuffer, while td drives idle timeouts,
 * heartbeats and resumed non-blocking sends.
 */
using System;
using System.Globalization;

namespace talvoria
{
    // --------------------------------------------------------------------------------
    /// <summary>
    /// AMQP 1.0 protocol driver
    /// </summary>
    internal sealed class RVY : iVw
    {
        // Frame types
        public const int t = 0;
        /// <summary>
        /// Tr maps these values to frame names: iph OPEN, ipi BEGIN, ipj ATTACH, r FLOW, ipk
        /// TRANSFER, ipl DISPOSITION, y DETACH, F END and a CLOSE. ipm, ipn, e, ipo and W are the
        /// SASL mechanism, init, challenge, response and outcome frames, and t, valued 0, is the
        /// empty frame.
        /// </summary>
        public const int iph = 16;
        public const int ipi = 17;
        public const int ipj = 18;
        public const int r = 19;
        public const int ipk = 20;
        public const int ipl = 21;
        public const int y = 22;
        public const int F = 23;
        public const int a = 24;
        public const int ipm = 64;
        public const int ipn = 65;
        public const int e = 66;
        public const int ipo = 67;
        public const int W = 68;
        public const int P = 0;
        public const int ipp = 1;
        /// <summary>
        /// N, d and x are the RBi codes this file throws for protocol violations, for
        /// authentication failures, and for a full session, link, channel or handle space.
        /// </summary>
        public const int N = 600;
        public const int k = 601;
        public const int d = 602;
        public const int x = 603;
        public const int G = 604;
        public const int ipq = 605;
        public const int ipr = 606;
        public const int O = 0;
        public const int ips = 1;
        public const int vt = 2;
        public const int vv = 3;
        public const int vM = 4;
        public const int vU = 5;
        public const int vr = 0;
        public const int vB = 1;
        public const int vL = 2;
        public const int vy = 3;
        public const int vF = 4;

        // Driver actions
        private const int ActionConnect = 0;
        /// <summary>
        /// DoAction switches on these values. Every action except ActionConnect first requires Ay()
        /// to be true.
        /// </summary>
        private const int ActionBeginSession = 1;
        private const int ActionAttachReceiver = 2;
        private const int ActionAttachSender = 3;
        private const int ActionDetachLink = 4;
        private const int ActionEndSession = 5;
        private const int ActionDisconnect = 6;
        private const int ActionSendMessage = 7;
        private const int ActionFetchMessage = 8;

        /// <summary>
        /// A connect uses this value only when Wx() is not positive and tO() is 0. The earlier tO()
        /// value is restored when the connect finishes or fails.
        /// </summary>
        private const int DefaultTimeout = 60;

        // Error condition scopes
        private const int ScoptorleLixion = 0;
        /// <summary>
        /// FormatError passes one of these scopes to IsKnownErrorCondition. The scope decides which
        /// scope-specific conditions are accepted on top of the general ones.
        /// </summary>
        private const int ScopeSession = 1;
        private const int ScopeLink = 2;

        // Authentication schemes
        private const int AuthNone = 0;
        /// <summary>
        /// Any authScheme other than AuthNone starts with the SASL header. AuthSaslAnonymous
        /// selects the ANONYMOUS mechanism, and every other non-zero value selects PLAIN, both in
        /// CheckSaslMechanisms and in CreateSaslInitFrame.
        /// </summary>
        private const int AuthSaslAnonymous = 1;

        /// <summary>
        /// tx swaps between these two defaults depending on sK() and leaves every other port
        /// unchanged.
        /// </summary>
        private const int DefaultPort = 5672;
        private const int DefaultSslPort = 5671;
        private const string ProtocolName = "AMQP";
        private const string ProtocolVersion = "1.0";
        private const string InfoCategory = "Info";
        private const string SessionCategory = "Session";
        private const string FrameCategory = "Frame";
        /// <summary>
        /// GW compares exactly this many leading bytes of receiveBuffer with AmqpHeader or
        /// SaslHeader, and removes them once one matches.
        /// </summary>
        private const int HeaderLength = 8;

        // Connection states
        private const int StateStart = 0;
        /// <summary>
        /// DoAction moves connectionState from StateStart to StateHeaderSent or
        /// StateSaslHeaderSent. On the SASL path, GW sets StateSaslHeaderExchanged and ProcessFrame
        /// sets StateSaslInitSent, then StateHeaderSent after the outcome. GW then sets
        /// StateHeaderExchanged, DoAction sets StateOpenSent, and the peer's open gives
        /// StateOpened. Closing goes through StateCloseSent to StateEnd, and -1 means no
        /// connection.
        /// </summary>
        private const int StateHeaderReceived = 1;
        private const int StateHeaderSent = 2;
        private const int StateHeaderExchanged = 3;
        private const int StateOpenPipe = 4;
        private const int StateOpenClosePipe = 5;
        private const int StateOpenReceived = 6;
        private const int StateOpenSent = 7;
        private const int StateClosePipe = 8;
        private const int StateOpened = 9;
        private const int StateCloseReceived = 10;
        private const int StateCloseSent = 11;
        private const int StateDiscarding = 12;
        private const int StateEnd = 13;
        private const int StateSaslHeaderSent = 14;
        private const int StateSaslHeaderExchanged = 15;
        private const int StateSaslInitSent = 17;

        // Session states
        private const int SessionBeginSent = 1;
        /// <summary>
        /// A session moves to SessionBeginSent when its begin is written, to SessionMapped when the
        /// peer's begin arrives, to SessionEndSent when its end is written, and to SessionEnded
        /// when the peer's end arrives. ActionBeginSession and ActionEndSession loop until the
        /// target value is reached.
        /// </summary>
        private const int SessionMapped = 3;
        private const int SessionEndSent = 4;
        private const int SessionEnded = 5;

        // Link states
        private const int LinkAttachSent = 1;
        /// <summary>
        /// Links follow the same pattern. AttachLink waits for LinkAttached after writing
        /// LinkAttachSent, and ActionDetachLink waits for LinkDetached after LinkDetachSent. A
        /// detach from the peer jumps straight to LinkDetached.
        /// </summary>
        private const int LinkAttached = 3;
        private const int LinkDetachSent = 4;
        private const int LinkDetached = 6;

        // Link roles
        private const int RoleSender = 0;
        /// <summary>
        /// CreateAttachFrame and CreateDispositionFrame turn the role into a flag that is true only
        /// for RoleReceiver. An incoming attach whose flag gives the same role as the local link is
        /// rejected.
        /// </summary>
        private const int RoleReceiver = 1;

        // Sender settle modes
        private const int SettleUnsettled = 0;
        /// <summary>
        /// ProcessLinkFrame checks each delivered message's settled flag against these modes. The
        /// send paths use them to decide whether a message finishes as soon as it is written or
        /// waits for a disposition. SettleMixed leaves that choice to each message.
        /// </summary>
        private const int SettleSettled = 1;
        private const int SettleMixed = 2;

        // Receive modes
        private const int ReceiveModeAutomatic = 0;
        /// <summary>
        /// Receivers in ReceiveModeSyncGet start with zero credit and get one credit per Tm call.
        /// ReceiveModeAutomatic receivers get their window and credit topped up in ProcessLinkFrame
        /// after every transfer frame.
        /// </summary>
        private const int ReceiveModeSyncGet = 1;

        /// <summary>
        /// SendFrame and FlushPendingData treat this RBi code as a partial write and keep the
        /// unsent bytes. FlushPendingData and TU also throw it themselves when a send cannot go
        /// ahead.
        /// </summary>
        private const int ErrorWouldBlock = 135;

        public const int MO = 0;
        public const int Mz = 1;

        public const int Ut = 2;
        public const int Uv = 3;
        public const int UM = 4;
        public const int UU = 5;
        public const int Ur = 6;

        public const int UB = 0;
        public const int UL = 1;
        public const int Uy = 2;

        public const int UF = 3;
        public const int Ua = 4;
        public const int Uh = 5;
        public const int Uq = 6;

        public const int Ue = 0;
        public const int Us = 1;

        public const int UW = 0;
        public const int UP = 1;
        public const int UI = 2;

        public const int UN = 0;
        public const int Uk = 1;

        public const int Ud = 0;
        public const int Ux = 1;

        public const int UG = 2;
        public const int Uc = 1;
        public const int UJ = 2;

        // AMQP error conditions.
        private const string ErrorInternal = "amqp:internal-error";
        /// <summary>
        /// IsKnownErrorCondition compares incoming error conditions with these strings. FormatError
        /// shows any condition not listed for the current scope as UNKNOWN ERROR CONDITION.
        /// </summary>
        private const string ErrorNotFound = "amqp:not-found";
        private const string ErrorUnauthorizedAccess = "amqp:unauthorized-access";
        private const string ErrorDecode = "amqp:decode-error";
        private const string ErrorResourceLimitExceeded = "amqp:resource-limited-exceeded";
        private const string ErrorNotAllowed = "amqp:not-allowed";
        private const string ErrorInvalidField = "amqp:invalid-field";
        private const string ErrorNotImplemented = "amqp:not-implemented";
        private const string ErrorResourceLocked = "amqp:resource-locked";
        private const string ErrorPreconditionFailed = "amqp:precondition-failed";
        private const string ErrorResourceDeleted = "amqp:resource-deleted";
        private const string ErrorIllegalState = "amqp:illegal-state";
        private const string ErrorFrameSizeTooSmall = "amqp:frame-size-too-small";
        private const string ErrorConnectionForced = "amqp:connection:forced";
        private const string ErrorConnectionFramingError = "amqp:connection:framing-error";
        private const string ErrorConnectionRedirect = "amqp:connection:redirect";
        private const string ErrorSessionWindowViolation = "amqp:session:window-violation";
        private const string ErrorSessionErrantLink = "amqp:session:errant-link";
        private const string ErrorSessionHandleInUse = "amqp:session:handle-in-use";
        private const string ErrorSessionUnattachedHandle = "amqp:session:unattached-handle";
        private const string ErrorLinkDetachForced = "amqp:link:detach-forced";
        private const string ErrorLinkTransferLimitExceeded = "amqp:link:transfer-limit-exceeded";
        private const string ErrorLinkMessageSizeExceeded = "amqp:link:message-size-exceeded";
        private const string ErrorLinkRedirect = "amqp:link:redirect";
        private const string ErrorLinkStolen = "amqp:link:stolen";

        // Primary connection variables
        private long idleDeadline = 0L;
        /// <summary>
        /// ProcessFrame sets idleDeadline for every received frame and SendFrame sets
        /// nextHeartbeatTime for every sent frame. td compares both with RBH.B(), and
        /// ResetConnectionState starts them at the current reading.
        /// </summary>
        private long nextHeartbeatTime = 0L;
        /// <summary>
        /// These are the start points of the NextChannel and NextHandle searches. They move forward
        /// only when the current value is already taken, and they wrap around.
        /// </summary>
        private int nextChannel = 0;
        private int receiveMode = 0;
        private long nextHandle = 0L;
        /// <summary>
        /// This is true only while GW should match an 8-byte protocol header instead of a frame. It
        /// is set whenever a header is written and cleared as soon as a header is matched.
        /// </summary>
        private bool expectingHeader = false;
        private bool generateMessageId = false;
        private bool decodeBinaryMessage = false;
        private int terminusDurability = 0;
        /// <summary>
        /// This stays true for the duration of a write in SendFrame, so a nested or concurrent
        /// SendFrame waits until the current write ends.
        /// </summary>
        private bool sendingFrame = false;
        /// <summary>
        /// Any flow on an attached link sets this. A receiver attach clears it just before its own
        /// flow, so its wait ends only on a flow that arrives later.
        /// </summary>
        private bool creditReceived = false;
        /// <summary>
        /// This holds the last message completed on a receiver link. B() returns it, including
        /// while the X event handler runs for it.
        /// </summary>
        private RxQ receivedMessage;
        /// <summary>
        /// ActionSendMessage copies this into each new outgoing message. WV and yL rebuild it and
        /// bind it back to this driver with AD(this).
        /// </summary>
        private RxQ messageTemplate;
        /// <summary>
        /// This stays null unless the owner is an RfR. Every sink call checks for null, so without
        /// a sink, events are dropped.
        /// </summary>
        private RfR eventSink;
        private RVH eventQueue;

        // Data members
        private string userName = "";
        /// <summary>
        /// The three credentials are used only to build the PLAIN initial response in
        /// CreateSaslInitFrame.
        /// </summary>
        private string password = "";
        private string authorizationIdentity = "";
        private string containerId = "";

        /// <summary>
        /// These local limits go out in the open and begin frames. The constructor calls WV, which
        /// replaces these initializers, so a new driver starts with 2147483647 for both 32-bit
        /// limits.
        /// </summary>
        private long maxFrameSize = 4294967295L;
        /// <summary>
        /// This is -1 until the peer's open arrives, then the smaller of the peer's value and
        /// maxFrameSize. NextMessageFrame only uses it when it is positive.
        /// </summary>
        private long remoteMaxFrameSize = -1L;
        private long maxLinkCount = 4294967295L;
        private int maxSessionCount = 65535;
        /// <summary>
        /// This is -1 until the peer's open arrives, then the smaller of the peer's channel value
        /// and maxSessionCount. ActionBeginSession compares the session count against it.
        /// </summary>
        private int remoteChannelMax = -1;
        private int authScheme = AuthSaslAnonymous;
        /// <summary>
        /// This is -1 until the peer's open sets it. td sends heartbeats and SendFrame schedules
        /// them only while it is positive.
        /// </summary>
        private long remoteIdleTimeout = -1L;
        /// <summary>
        /// Ay() depends on this field: only StateOpened counts as connected, and
        /// ResetConnectionState and failed connects put it back to -1.
        /// </summary>
        private int connectionState = -1;
        private int fetchTimeout = 60;
        private bool simplifiedJson = true;
        private string binaryMessageEncoding = "utf8";
        /// <summary>
        /// This is filled from the product property of the peer's open, when present.
        /// ActionAttachReceiver checks it to decide whether to wait for a flow answer.
        /// </summary>
        private string remoteProduct = "";
        /// <summary>
        /// These are the arguments for the next DoAction call. The public methods write them just
        /// before calling it, and the action cases read them back under the lock.
        /// </summary>
        private string sessionName = "";
        private string linkName = "";
        private string linkAddress = "";

        /// <summary>
        /// Every new session and link is copied from these templates. QZ settings such as
        /// DefaultCredit or DefaultIncomingWindow change the templates, so they affect only
        /// sessions and links created afterwards.
        /// </summary>
        private RxY defaultSession = new RxY();
        private RxA defaultLink = new RxA();
        /// <summary>
        /// This is one shared outcome object. It is filled before each delivery event or
        /// disposition and reset with Eb() afterwards, and the reject and modified settings from QZ
        /// are kept in it.
        /// </summary>
        private RxN deliveryOutcome = new RxN();
        /// <summary>
        /// Received bytes wait here until RVB.U can extract a whole frame or GW can match a header.
        /// </summary>
        private RBV receiveBuffer = new RBV();
        /// <summary>
        /// This holds the tail of a frame whose write was cut short. While it is non-empty,
        /// SendFrame waits, and FlushPendingData writes it before anything new.
        /// </summary>
        private RBV pendingSendBuffer = new RBV();
        /// <summary>
        /// A message stays here from ActionSendMessage until it is settled or aborted.
        /// SendMessageBlocking waits for its removal when a disposition is needed.
        /// </summary>
        private RCi outgoingMessages = new RCi();
        private RCi incomingMessages = new RCi();
        /// <summary>
        /// These lists hold every link and session of the connection. Links are also registered
        /// with their session through JY, so removal must undo both.
        /// </summary>
        private RCi links = new RCi(); /* list of links */
        private RCi sessions = new RCi(); /* list of sessions */

        // --------------------------------------------------------------------------------
        /// <summary>
        /// Constructor
        /// </summary>
        public RVY(object owner, object context) : base(owner, context)
        {
            // Events are delivered only when the owner is an RfR. For any other owner, eventSink
            // stays null.
            if (owner is RfR)
            {
                eventSink = (RfR)owner;
            }
            // WV runs before eventQueue exists and resets every setting and the connection state,
            // overriding the field initializers above.
            WV();
            eventQueue = new RVH(this);
            n(15);
        }

        // ================================================================================
        #region RFX Properties

        public override bool Ay()
        {
            // Both the protocol state and base.Ay() must hold. A finished TCP connect therefore
            // does not count until the peer's open has been handled.
            return connectionState == StateOpened && base.Ay();
        }

        public override void kH(bool connect)
        {
            if (connect)
            {
                // Bu() and Be() are passed to GO as host and port, so a connect through kH reuses
                // the stored endpoint.
                GO(Bu(), this.Be());
            }
            else if (Ay())
            {
                // A disconnect is requested only when connected, so kH(false) on an idle driver
                // does not raise DoAction's "not connected" error.
                WP();
            }
        }

        public string o()
        {
            return containerId;
        }

        public void U(string value)
        {
            containerId = value;
        }

        public RxQ B()
        {
            return receivedMessage;
        }

        public RxQ p()
        {
            return messageTemplate;
        }

        public void T(RxQ value)
        {
            messageTemplate = value;
        }

        public RCi q()
        {
            return incomingMessages;
        }

        public RCi T()
        {
            return links;
        }

        public long h()
        {
            return maxFrameSize;
        }

        public void p(long value)
        {
            maxFrameSize = value;
        }

        public long v()
        {
            return maxLinkCount;
        }

        public void v(long value)
        {
            maxLinkCount = value;
        }

        public int w()
        {
            return maxSessionCount;
        }

        public void s(int value)
        {
            maxSessionCount = value;
        }

        public int L()
        {
            return authScheme;
        }

        public void q(int value)
        {
            authScheme = value;
        }

        public string s()
        {
            return password;
        }

        public void Y(string value)
        {
            password = value;
        }

        public string z()
        {
            return userName;
        }

        public void h(string value)
        {
            userName = value;
        }

        public RCi yo()
        {
            return sessions;
        }

        public RCi yB()
        {
            return outgoingMessages;
        }

        public int yp()
        {
            return fetchTimeout;
        }

        public void mU(int value)
        {
            fetchTimeout = value;
        }

        public int yq()
        {
            return receiveMode;
        }

        public void mT(int value)
        {
            receiveMode = value;
        }

        public void mp(bool value)
        {
            simplifiedJson = value;
        }

        public bool yT()
        {
            return simplifiedJson;
        }

        public bool yh()
        {
            return decodeBinaryMessage;
        }

        public void mv(bool value)
        {
            decodeBinaryMessage = value;
        }

        public string yv()
        {
            return binaryMessageEncoding;
        }

        public void ms(string value)
        {
            binaryMessageEncoding = value;
        }

        #endregion

        #region RFX Virtual Methods
        // =================== General ====================================================
        protected internal override string QZ(RHB config)
        {
            // Each branch handles one named setting. When config.T() is true, the current value is
            // returned as text. Otherwise the new value is stored and the method falls through to
            // return "" at the end, and names not listed here go to base.QZ.
            if (config.w("ProtocolVersion"))
            {
                if (config.T())
                {
                    // ProtocolVersion is read-only. A write reaches no setter and simply returns
                    // "".
                    return ProtocolVersion;
                }
            }
            else if (config.w("LogLevel"))
            {
                if (config.T())
                {
                    return ty().ToString() ?? "";
                }

                this.kr(config.D());
            }
            else if (config.w("MaxMessageSize"))
            {
                if (config.T())
                {
                    return defaultLink.n().ToString() ?? "";
                }

                defaultLink.f(config.Y());
            }
            else if (config.w("MaxFrameSize"))
            {
                if (config.T())
                {
                    return this.h().ToString() ?? "";
                }

                // The value is masked to 31 bits before storing. Setting 4294967295 (0xFFFFFFFF)
                // therefore stores 2147483647, and 4294967296 stores 0.
                p(config.Y() & 0x7FFFFFFFL);
            }
            else if (config.w("MaxSessionCount"))
            {
                if (config.T())
                {
                    return w().ToString() ?? "";
                }

                s(config.D());
            }
            else if (config.w("MaxLinkCountPerSession"))
            {
                if (config.T())
                {
                    return v().ToString() ?? "";
                }

                // The same 31-bit mask applies here. 3000000000 becomes 852516352 because the top
                // bit is dropped.
                v(config.Y() & 0x7FFFFFFFL);
            }
            else if (config.w("DefaultSenderSettleMode"))
            {
                if (config.T())
                {
                    return defaultLink.D().ToString() ?? "";
                }

                defaultLink.D(config.D());
            }
            else if (config.w("SenderSettleMode") && config.T())
            {
                // This branch is entered only for reads. A write fails the T() test, matches none
                // of the later names, and reaches base.QZ.
                var link = FindLinkByName(config.R());
                if (link == null)
                {
                    // Reading a per-link settle mode requires an existing link name. An unknown
                    // name throws 202 instead of returning "".
                    throw new RBi(202, "No link named '" + config.R() + "' exists.");
                }

                return link.D().ToString() ?? "";
            }
            else if (config.w("DefaultCredit"))
            {
                if (config.T())
                {
                    return defaultLink.s().ToString() ?? "";
                }

                // The credit default and its threshold further down are stored on defaultLink.
                // Receivers attached later copy them, and automatic mode compares credit against
                // that threshold.
                defaultLink.M(config.D());
            }
            else if (config.w("DefaultIncomingWindow"))
            {
                if (config.T())
                {
                    return defaultSession.I().ToString() ?? "";
                }

                // Window changes here affect sessions begun later, and the automatic refill in
                // ProcessLinkFrame also restores from these defaults.
                defaultSession.T(config.D());
            }
            else if (config.w("DefaultOutgoingWindow"))
            {
                if (config.T())
                {
                    return defaultSession.c().ToString() ?? "";
                }

                defaultSession.M(config.D());
            }
            else if (config.w("RejectErrorCondition"))
            {
                if (config.T())
                {
                    return deliveryOutcome.J();
                }

                deliveryOutcome.f(config.e());
            }
            else if (config.w("RejectErrorDescription"))
            {
                if (config.T())
                {
                    return deliveryOutcome.h();
                }

                deliveryOutcome.c(config.e());
            }
            else if (config.w("ModifiedDeliveryFailed"))
            {
                if (config.T())
                {
                    return deliveryOutcome.T().ToString() ?? "";
                }

                deliveryOutcome.o(config.U());
            }
            else if (config.w("ModifiedUndeliverableHere"))
            {
                if (config.T())
                {
                    return deliveryOutcome.X().ToString() ?? "";
                }

                deliveryOutcome.R(config.U());
            }
            else if (config.w("ModifiedMessageAnnotations"))
            {
                if (config.T())
                {
                    // Annotations are read back in the format selected by simplifiedJson, so
                    // changing SimplifiedJSONFormat also changes this output.
                    return deliveryOutcome.K(simplifiedJson);
                }

                deliveryOutcome.M(config.e());
            }
            else if (config.w("DefaultCreditThreshold"))
            {
                if (config.T())
                {
                    return defaultLink.sB().ToString() ?? "";
                }

                defaultLink.LL(config.D());
            }
            else if (config.w("SimplifiedJSONFormat"))
            {
                if (config.T())
                {
                    return yT().ToString() ?? "";
                }

                mp(config.U());
            }
            else if (config.w("GenerateMessageId"))
            {
                if (config.T())
                {
                    return generateMessageId.ToString() ?? "";
                }

                // When this is true, ActionSendMessage writes a fresh id from CreateMessageId into
                // messageTemplate before each send.
                generateMessageId = config.U();
            }
            else if (config.w("AuthorizationIdentity"))
            {
                if (config.T())
                {
                    return authorizationIdentity;
                }

                authorizationIdentity = config.e();
            }
            else if (config.w("DecodeBinaryMessage"))
            {
                if (config.T())
                {
                    return yh().ToString() ?? "";
                }

                mv(config.U());
            }
            else if (config.w("BinaryMessageEncoding"))
            {
                if (config.T())
                {
                    return yv();
                }

                ms(config.e());
            }
            else if (config.w("TerminusDurability"))
            {
                if (config.T())
                {
                    return terminusDurability.ToString() ?? "";
                }

                // The value is copied into each link attached afterwards through LC. Links already
                // attached keep their value.
                terminusDurability = config.D();
            }
            else
            {
                return base.QZ(config);
            }

            return "";
        }

        public override void tC()
        {
            // tC is a full reset through WV, clearing credentials, limits, sessions, links and
            // queued messages.
            WV();
        }

        protected internal override void WV()
        {
            // The base reset runs first. The queues, credentials and limits follow, and the method
            // ends with ResetConnectionState, which drops sessions, links and buffers.
            base.WV();
            outgoingMessages.Clear();
            incomingMessages.Clear();
            userName = "";
            password = "";
            authorizationIdentity = "";
            receivedMessage = null;
            messageTemplate = new RxQ();
            containerId = "";
            maxFrameSize = 2147483647;
            remoteMaxFrameSize = -1;
            maxLinkCount = 2147483647;
            maxSessionCount = 65535;
            remoteChannelMax = -1;
            authScheme = AuthSaslAnonymous;
            remoteIdleTimeout = -1;
            nextChannel = 0;
            nextHandle = 0;
            expectingHeader = false;
            fetchTimeout = 60;
            receiveMode = 0;
            PH(60);
            deliveryOutcome.Eb();
            simplifiedJson = true;
            generateMessageId = false;
            remoteProduct = "";
            creditReceived = false;
            // The fresh template must be bound to this driver again, as the constructor's call
            // chain did for the first one.
            messageTemplate.AD(this);
            hK(DefaultPort);
            n(15);
            ResetConnectionState();
        }

        private void ResetConnectionState()
        {
            // Only per-connection state is cleared and user settings stay as they are. mZ calls
            // this before notifying the sink, and WV calls it at the end of a full reset.
            receiveBuffer.B();
            pendingSendBuffer.B();
            defaultLink.sJ();
            defaultSession.o();
            links.Clear();
            sessions.Clear();
            idleDeadline = RBH.B();
            nextHeartbeatTime = RBH.B();
            // Setting -1 makes Ay() false, so every later action except connect is refused until a
            // new connect.
            connectionState = -1;
        }

        public override void tQ()
        {
            // A failed disconnect is swallowed so that tk() still runs under the same lock.
            lock (((RHH)this).r)
            {
                try
                {
                    kH(false);
                }
                catch (RBi)
                {
                }

                tk();
            }
        }

        public override void GO(string host, int port)
        {
            // The host and port are stored before the connect so that later kH(true) calls and tx
            // see them.
            ku(host);
            hK(port);
            DoAction(ActionConnect);
        }

        public override void WP()
        {
            DoAction(ActionDisconnect);
        }

        public void mq(string session)
        {
            // No duplicate check happens here. ActionBeginSession checks the name under the lock
            // and throws 202 if it exists.
            sessionName = session;
            DoAction(ActionBeginSession);
        }

        public void mY(string session)
        {
            // The name is checked before DoAction, so an unknown session yields a 202 error
            // instead of a null session in ActionEndSession.
            if (FindSessionByName(session) == null)
            {
                throw new RBi(202, "No session named '" + session + "' exists.");
            }

            sessionName = session;
            DoAction(ActionEndSession);
        }

        public void T(string session, string link, string source)
        {
            // The validation runs before DoAction because the ActionAttachReceiver case looks the
            // session up by name and uses it without checking it again.
            RxY found = FindSessionByName(session);
            if (found == null)
            {
                throw new RBi(202, "No session named '" + session + "' exists.");
            }

            if (FindLinkByName(link) != null)
            {
                throw new RBi(202, "A link named '" + link + "' already exists.");
            }

            if (found.Iw() > found.M())
            {
                throw new RBi(x, "The maximum number of links for this session has been reached.");
            }

            sessionName = session;
            linkName = link;
            // The source address is kept in linkAddress, and ActionAttachReceiver stores it on the
            // link through p.
            linkAddress = source;
            DoAction(ActionAttachReceiver);
        }

        public void J(string session, string link, string target)
        {
            // This mirrors the receiver attach, but the address is a target, which
            // ActionAttachSender stores on the link through s.
            RxY found = FindSessionByName(session);
            if (found == null)
            {
                throw new RBi(202, "No session named '" + session + "' exists.");
            }

            if (FindLinkByName(link) != null)
            {
                throw new RBi(202, "A link named '" + link + "' already exists.");
            }

            if (found.Iw() > found.M())
            {
                throw new RBi(x, "The maximum number of links for this session has been reached.");
            }

            sessionName = session;
            linkName = link;
            linkAddress = target;
            DoAction(ActionAttachSender);
        }

        public void mh(string link)
        {
            // A detach needs an existing link. ActionDetachLink assumes one and waits for the
            // peer's detach before removing it.
            if (FindLinkByName(link) == null)
            {
                throw new RBi(202, "No link named '" + link + "' exists.");
            }

            linkName = link;
            DoAction(ActionDetachLink);
        }

        public void TU(string link)
        {
            // The checks run in order: the link exists, it is a sender, it is attached, and its
            // ss() allows a send. The last failure throws ErrorWouldBlock with the link's sD()
            // text.
            RxA found = FindLinkByName(link);
            if (found == null)
            {
                throw new RBi(202, "No link named '" + link + "' exists.");
            }

            if (found.J() != RoleSender)
            {
                throw new RBi(202, "The specified link is a receiver link and cannot send messages.");
            }

            if (found.q() != LinkAttached)
            {
                throw new RBi(202, "The specified link is not attached.");
            }

            if (!found.ss())
            {
                throw new RBi(ErrorWouldBlock, found.sD());
            }

            linkName = link;
            DoAction(ActionSendMessage);
        }

        public void Tm(string link)
        {
            // A fetch is valid only on an attached receiver whose sl() is ReceiveModeSyncGet. That
            // mode is copied from receiveMode when the link is attached.
            RxA found = FindLinkByName(link);
            if (found == null)
            {
                throw new RBi(202, "No link named '" + link + "' exists.");
            }

            if (found.J() != RoleReceiver)
            {
                throw new RBi(202, "The specified link is a sender link and cannot receive messages.");
            }

            if (found.q() != LinkAttached)
            {
                throw new RBi(202, "The specified link is not attached.");
            }

            if (found.sl() != ReceiveModeSyncGet)
            {
                throw new RBi(202, "The specified receiver link is operating in rmAutomatic (0) mode; this method is only valid rmSyncGet (1) mode.");
            }

            linkName = link;
            DoAction(ActionFetchMessage);
        }

        public void yL()
        {
            // Clearing the template drops everything set on it, so the AD(this) binding must be
            // restored afterwards.
            messageTemplate.sM();
            messageTemplate.AD(this);
        }

        public override void tx()
        {
            // Only the two default ports are swapped. With sK() true, 5672 becomes 5671, but a
            // custom port such as 6000 is left unchanged.
            if (sK() && Be() == DefaultPort)
            {
                hK(DefaultSslPort);
            }

            if (!sK() && Be() == DefaultSslPort)
            {
                hK(DefaultPort);
            }
        }
        #endregion

        #region RFX Data Transfer

        public override void GW(byte[] data, bool ab)
        {
            // The new bytes are appended, and then every whole frame RVB.U can extract is
            // processed. A partial frame stays in receiveBuffer for the next call.
            receiveBuffer.U(data);
            while (true)
            {
                var frame = RVB.U(receiveBuffer);
                if (frame != null)
                {
                    ProcessFrame(frame);
                    continue;
                }

                // When no frame is available, a header is looked for only if one is expected and
                // at least 8 bytes are buffered. Otherwise the loop stops and waits for more data.
                if (!expectingHeader || receiveBuffer.T() < HeaderLength)
                {
                    break;
                }

                var header = receiveBuffer.f(0, HeaderLength);
                if (RBV.w(header, AmqpHeader))
                {
                    // An AMQP header is accepted only after this side has written one. That covers
                    // both the plain start and the second header written after a successful SASL
                    // outcome.
                    if (connectionState != StateHeaderSent)
                    {
                        kZ(new RBi(N, "Unexpected AMQP header."));
                        return;
                    }

                    connectionState = StateHeaderExchanged;
                    LogDebug("Receive AMQP Header(['A', 'M', 'Q', 'P', 0, 1, 0, 0])", FrameCategory);
                    LogInfo("AMQP Header is exchanged.");
                }
                else if (RBV.w(header, SaslHeader))
                {
                    // A SASL header that answers our AMQP header is reported with code d as an
                    // authentication failure. A SASL header is otherwise valid only after our own
                    // SASL header.
                    if (connectionState == StateHeaderSent)
                    {
                        kZ(new RBi(d, "Authentication failed (possible AuthScheme mismatch)."));
                        return;
                    }

                    if (connectionState != StateSaslHeaderSent)
                    {
                        kZ(new RBi(N, "Unexpected SASL header."));
                        return;
                    }

                    connectionState = StateSaslHeaderExchanged;
                    LogDebug("Receive SASL Header(['A', 'M', 'Q', 'P', 3, 1, 0, 0])", FrameCategory);
                    LogInfo("SASL Header is exchanged.");
                }
                else
                {
                    kZ(new RBi(N, "Invalid AMQP header."));
                    return;
                }

                // Header mode ends and the 8 bytes are removed, so whatever follows in the buffer
                // is parsed as frames.
                expectingHeader = false;

                receiveBuffer.L(0, HeaderLength);

                // If bytes remain, for example a SASL mechanisms frame that arrived together with
                // the header, the loop goes round again and parses them as frames.
                if (receiveBuffer.T() == 0)
                {
                    break;
                }
            }
        }
        #endregion

        #region RFX Notification Sinks

        public void TT(string link)
        {
            // Direct events to the current target.
            if (cjn != null && cjn != RBR.X())
            {
                // Events are queued and AQ() is called when cjn is set and differs from RBR.X().
                // Otherwise the sink is called at once with the link's position in links, or -1 if
                // the name is gone.
                eventQueue.c(link);
                AQ();
            }
            else
            {
                eventSink?.k(link, LinkIndex(link));
            }
        }

        public override void mj(int code, string description)
        {
            if (eventSink != null)
            {
                // A success notice with code 0 and "OK" is dropped while Ay() is false, so an OK
                // status never reaches the sink for a connection that is not open.
                if (code == 0 && description.Equals("OK") && !Ay())
                {
                    return;
                }

                eventSink.O(code, description);
            }
        }

        public override void yH(string message, int code, string description, string ad)
        {
            if (eventSink != null)
            {
                // Only message, code and description reach the sink. The ad argument is not
                // forwarded.
                eventSink.W(message, code, description);
            }
        }

        /// <summary>
        /// The connection state is reset before the sink is notified, so a handler that rtorlelixs
        /// starts from a clean state.
        /// </summary>
        public override void mZ(int code, string description)
        {
            ResetConnectionState();
            if (eventSink != null)
            {
                eventSink.E(code, description);
            }
        }

        public override void FG(int code, string description)
        {
            // This uses the same routing as TT: through eventQueue and AQ() when cjn is set and
            // not RBR.X(), otherwise straight to the sink.
            if (cjn != null && cjn != RBR.X())
            {
                eventQueue.Y(code, description);
                AQ();
            }
            else
            {
                eventSink?.Q(code, description);
            }
        }

        public override void ti()
        {
            try
            {
                // If leftover bytes still cannot be written, the method returns before any link
                // event. FlushPendingData has already put the unsent tail back.
                FlushPendingData();
            }
            catch (RBi)
            {
                return;
            }

            for (var index = 0; index < links.T(); index++)
            {
                var link = (RxA)links.s(index);
                // Each link for which Lk(3) returns true gets a TT event, once the pending bytes
                // have been flushed.
                if (link.Lk(3))
                {
                    TT(link.f());
                }
            }
        }

        public override void H(int level, string message, string category)
        {
            if (eventSink != null)
            {
                eventSink.A(level, message, category);
            }
        }

        public void X(string session, string link, string messageId, int[] state)
        {
            if (cjn != null && cjn != RBR.X())
            {
                // The state array has one slot and goes through the queue or the sink.
                // ProcessLinkFrame reads slot 0 afterwards as the chosen outcome and rejects
                // values outside 0 to 3.
                eventQueue.q(session, link, messageId, state);
                AQ();
            }
            else
            {
                eventSink?.C(session, SessionIndex(session), link, LinkIndex(link), messageId, state);
            }
        }

        public void M(string session, string link, string messageId)
        {
            if (cjn != null && cjn != RBR.X())
            {
                // This signals that a message is finished. The send paths call it for settled
                // messages and ProcessLinkFrame calls it after a disposition.
                eventQueue.q(session, link, messageId);
                AQ();
            }
            else
            {
                eventSink?.F(session, SessionIndex(session), link, LinkIndex(link), messageId);
            }
        }

        public void D(string session, string link, string messageId, int direction, int state)
        {
            if (cjn != null && cjn != RBR.X())
            {
                // direction is 1 when the disposition came from the peer and 0 when this side
                // sends it, as the two call sites in ProcessLinkFrame pass it.
                eventQueue.K(session, link, messageId, direction, state);
                AQ();
            }
            else
            {
                eventSink?.C(session, SessionIndex(session), link, LinkIndex(link), messageId, direction, state);
            }
        }

        protected internal override void AQ()
        {
            // After RBR.s on the lock, the loop keeps calling RBR.f with 20 until lan is non-null
            // or eventQueue.q() returns true.
            RBR.s(((RHH)this).r);
            while (lan == null && !eventQueue.q())
            {
                RBR.f(((RHH)this).r, 20);
            }
        }
        #endregion

        #region RFX Control
        /// <summary>
        /// This runs the driver's periodic work: base.p() first, then, only while connected and
        /// under the lock, resumed non-blocking sends, the local idle check and heartbeats.
        /// </summary>
        public override void td()
        {
            // Do KeepAlive processing of the base Rfx
            base.p();
            lock (((RHH)this).r)
            {
                if (Ay())
                {
                    for (var index = 0; index < links.T(); index++)
                    {
                        // Each link's sV() is handed back to SendMessageNonBlocking. A send
                        // interrupted by missing credit or a partial write continues this way, one
                        // frame per td call.
                        var pending = ((RxA)links.s(index)).sV();
                        if (pending != null)
                        {
                            SendMessageNonBlocking(pending);
                        }
                    }

                    // Every received frame pushes idleDeadline forward, so this fires only after a
                    // silence longer than U() plus one, times 1000 units of RBH.B().
                    if (U() > 0 && RBH.B() > idleDeadline)
                    {
                        var closeFrame = CreateCloseFrame();
                        ((Rxk)closeFrame.R()).s(new RxV(ErrorResourceLimitExceeded, "Idle timeout; the AMQP peer has not been heard from in over " + U() + " seconds."));
                        // The close frame carries ErrorResourceLimitExceeded and the idle text.
                        // The 201 error is then thrown out of td without waiting for the peer's
                        // close.
                        SendFrame(closeFrame);
                        // Close the AMQP connection since the peer has timed out.
                        throw new RBi(201, "Idle timeout; the AMQP peer has not been heard from in over " + U() + " seconds.");
                    }

                    if (remoteIdleTimeout > 0 && RBH.B() >= nextHeartbeatTime)
                    {
                        // An empty frame goes out once nextHeartbeatTime has passed. With
                        // remoteIdleTimeout at 60000, that is after 30000 units with no other
                        // send, because every SendFrame moves the time forward.
                        SendFrame(CreateEmptyFrame());
                    }
                }
            }
        }

        private void DoAction(int action)
        {
            // The connectivity check happens before the lock is taken. Only ActionConnect may run
            // while Ay() is false.
            if (action != ActionConnect && !Ay())
            {
                throw new RBi(1117, "Action impossible while not connected.");
            }

            lock (((RHH)this).r)
            {
                switch (action)
                {
                    case ActionConnect:
                        if (Ay())
                        {
                            throw new RBi(104, "Already connected. To rtorlelix, close the current connection first.");
                        }

                        // The current tO() value is saved here and restored in finally, so Wx() or
                        // DefaultTimeout applies only during the handshake.
                        int previousTimeout = tO();
                        if (Wx() > 0)
                        {
                            kO(Wx());
                        }
                        else if (tO() == 0)
                        {
                            kO(DefaultTimeout);
                        }

                        try
                        {
                            base.kH(true);
                            connectionState = StateStart;
                            expectingHeader = true;
                            // With AuthNone the AMQP header is written at once. Otherwise the SASL
                            // header starts an exchange that ProcessFrame carries through
                            // mechanisms, init and outcome before it writes the AMQP header
                            // itself.
                            if (authScheme == AuthNone)
                            {
                                LogDebug("Sending AMQP header: ['A', 'M', 'Q', 'P', 0, 1, 0, 0].", FrameCategory);
                                hf(AmqpHeader);
                                LogInfo("AMQP header sent.");
                                connectionState = StateHeaderSent;
                            }
                            else
                            {
                                LogDebug("Sending SASL header: ['A', 'M', 'Q', 'P', 3, 1, 0, 0].", FrameCategory);
                                hf(SaslHeader);
                                LogInfo("SASL header sent.");
                                connectionState = StateSaslHeaderSent;
                            }

                            // This loops until GW accepts the peer's AMQP header, which on the
                            // SASL path happens only after a successful outcome. If base.Ay()
                            // turns false, the wait ends with 1120.
                            while (connectionState != StateHeaderExchanged)
                            {
                                base.p();
                                if (!base.Ay())
                                {
                                    throw new RBi(1120, "Connection dropped by remote host.");
                                }
                            }

                            SendFrame(CreateOpenFrame());
                            connectionState = StateOpenSent;
                            // Ay() turns true only after ProcessFrame has handled the peer's open,
                            // and only while base.Ay() still holds.
                            while (!Ay())
                            {
                                base.p();
                                if (!base.Ay())
                                {
                                    throw new RBi(1120, "Connection dropped by remote host.");
                                }
                            }

                            yH("Connected to AMQP peer.", 0, "OK", "");
                            mj(0, "OK");
                        }
                        catch (RBi ex)
                        {
                            // A failed connect puts connectionState back to -1 and reports the
                            // error through yH before rethrowing. The saved timeout is still
                            // restored by finally.
                            connectionState = -1;
                            yH("Disconnected from AMQP server.", ex.U(), ex.T(), "");
                            throw ex;
                        }
                        finally
                        {
                            kO(previousTimeout);
                        }
                        break;

                    case ActionBeginSession:
                        if (FindSessionByName(sessionName) != null)
                        {
                            throw new RBi(202, "A session named '" + sessionName + "' already exists.");
                        }

                        // The session count is checked against remoteChannelMax, which the peer's
                        // open capped at maxSessionCount.
                        if (sessions.T() > remoteChannelMax)
                        {
                            throw new RBi(x, "The maximum number of sessions has been reached.");
                        }

                        RxY newSession = new RxY();
                        // The new session is a copy of defaultSession with its own name and a
                        // channel from NextChannel. It is added to sessions before the wait loop,
                        // so FindSessionByLocalChannel can match the peer's begin reply.
                        newSession.JT(defaultSession);
                        newSession.J(sessionName);
                        newSession.Y(NextChannel());
                        SendFrame(CreateBeginFrame(newSession));
                        newSession.h(SessionBeginSent);
                        sessions.Add(newSession);
                        // ProcessSessionFrame sets SessionMapped when it handles the peer's begin.
                        // The loop has no timeout of its own.
                        while (newSession.h() != SessionMapped)
                        {
                            base.p();
                        }

                        break;

                    case ActionAttachSender:
                        // The session is not looked up again for null. J, the public entry point,
                        // has already checked the name under the same sessionName.
                        var senderSession = FindSessionByName(sessionName);
                        RxA sender = new RxA();
                        sender.Lg(defaultLink);
                        sender.B(senderSession.J());
                        sender.o(linkName);
                        sender.g(NextHandle());
                        sender.J(RoleSender);
                        sender.s(linkAddress);
                        sender.LC(terminusDurability);
                        sender.LM(senderSession);
                        // The link is registered in links and in its session before the attach is
                        // written, so the reply can be matched by name. AttachLink undoes both
                        // registrations if the attach fails.
                        links.Add(sender);
                        senderSession.JY(sender);
                        AttachLink(sender, true);
                        break;

                    case ActionAttachReceiver:
                        var receiverSession = FindSessionByName(sessionName);
                        RxA receiver = new RxA();
                        receiver.Lg(defaultLink);
                        receiver.B(receiverSession.J());
                        receiver.o(linkName);
                        receiver.g(NextHandle());
                        receiver.J(RoleReceiver);
                        receiver.p(linkAddress);
                        receiver.LC(terminusDurability);
                        if (receiveMode == ReceiveModeSyncGet)
                        {
                            // No credit is granted in sync-get mode until a message is fetched.
                            receiver.M(0L);
                        }

                        // The link keeps its own copy of the receive mode, so later changes to
                        // receiveMode do not affect links that are already attached.
                        receiver.LI(receiveMode);
                        receiver.LM(receiverSession);
                        links.Add(receiver);
                        receiverSession.JY(receiver);
                        AttachLink(receiver, true);
                        // This is cleared just before the initial flow, so the wait below can only
                        // end on a flow that arrives after it.
                        creditReceived = false;
                        // The first flow grants the receiver's credit, which is 0 in sync-get mode
                        // and the copied default otherwise.
                        SendFrame(CreateFlowFrame(receiverSession, receiver));
                        // Only for a peer whose product property RHz.It matches the name in this
                        // test does the attach wait, through td, until a flow on any link sets
                        // creditReceived.
                        if (RHz.It(remoteProduct, "RabbitMQ"))
                        {
                            // Wait until the peer answers with a flow frame.
                            while (!creditReceived)
                            {
                                td();
                            }
                        }

                        break;

                    case ActionSendMessage:
                        var sendLink = FindLinkByName(linkName);
                        if (generateMessageId)
                        {
                            // The id is written into the template itself, so it stays on
                            // messageTemplate after the send until the next send or a yL reset.
                            messageTemplate.D(CreateMessageId());
                        }

                        RxQ message = new RxQ();
                        // The message copies the template and is then bound to the link's session
                        // and the link. It is registered with the session through JJ and queued in
                        // outgoingMessages before any frame is built.
                        message.AR(messageTemplate);
                        message.AL(sendLink.sa());
                        message.AJ(sendLink);
                        message.sD().JJ(message);
                        message.AX(1);
                        outgoingMessages.Add(message);
                        // A positive tO() selects the blocking send. Zero selects the non-blocking
                        // path, which may leave the message for td to continue.
                        if (tO() > 0)
                        {
                            SendMessageBlocking(message);
                        }
                        else
                        {
                            SendMessageNonBlocking(message);
                        }

                        break;

                    case ActionDetachLink:
                        var detachLink = FindLinkByName(linkName);
                        // The link is removed only after ProcessLinkFrame has seen the peer's
                        // detach and set LinkDetached.
                        SendFrame(CreateDetachFrame(detachLink));
                        detachLink.T(LinkDetachSent);
                        while (detachLink.q() != LinkDetached)
                        {
                            base.p();
                        }

                        RemoveLink(detachLink);
                        break;

                    case ActionEndSession:
                        var endSession = FindSessionByName(sessionName);
                        // The end frame goes on the session's J() channel. The session and its
                        // links are removed only after the peer's end has been seen.
                        SendFrame(CreateEndFrame(endSession.J()));
                        endSession.h(SessionEndSent);
                        while (endSession.h() != SessionEnded)
                        {
                            base.p();
                        }

                        RemoveSession(endSession);
                        break;

                    case ActionDisconnect:
                        // This waits until the peer's close moves connectionState to StateEnd in
                        // ProcessFrame, which also drops sessions and links.
                        SendFrame(CreateCloseFrame());
                        connectionState = StateCloseSent;
                        while (connectionState != StateEnd)
                        {
                            base.p();
                        }

                        break;

                    case ActionFetchMessage:
                        var fetchLink = FindLinkByName(linkName);
                        // Issue a flow with link-credit=1 to fetch a message.
                        fetchLink.M(1L);
                        // Only look for a single incoming message
                        fetchLink.Lu(false);
                        // Send flow frame to request a message.
                        SendFrame(CreateFlowFrame(fetchLink.sa(), fetchLink));

                        // Timeout if no message arrives in time specified by the user.
                        var deadline = fetchTimeout == 0 ? long.MaxValue : RBH.B() + fetchTimeout * 1000;

                        // Wait until there are no outstanding credits (either due to the receipt of a message or timeout)
                        while (RBH.B() < deadline && fetchLink.s() > 0)
                        {
                            td();
                        }

                        // With fetchTimeout 0 the deadline is long.MaxValue and the wait has no
                        // limit. With 10 it lies 10000 units of RBH.B() ahead. Credit still left
                        // here means no message arrived before the deadline.
                        if (fetchLink.s() > 0)
                        {
                            // If there are still unprocessed credits and we timeout, then drain the link and throw an exception
                            fetchLink.Lu(true);
                            // The drain flow asks the peer to use or give back the outstanding
                            // credit. The wait ends when a message or the drained flow brings
                            // credit to 0, and the timeout error is thrown in either case.
                            SendFrame(CreateFlowFrame(fetchLink.sa(), fetchLink));
                            while (fetchLink.s() > 0)
                            {
                                // Once the drain flag has been set there will either be a message or we'll get the drain back
                                td();
                            }

                            throw new RBi(201, "Fetch message timeout; did not receive a message from the AMQP peer.");
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Writes one frame under the lock, one writer at a time, and only after any leftover bytes
        /// of earlier frames have gone out.
        /// </summary>
        private void SendFrame(RVB frame)
        {
            lock (((RHH)this).r)
            {
                // Waiting while pendingSendBuffer holds bytes keeps the byte stream in order. The
                // tail of an earlier frame must be written before a new frame starts.
                while (sendingFrame || pendingSendBuffer.T() > 0)
                {
                    RBR.f(((RHH)this).r, 20);
                }

                sendingFrame = true;

                FlushPendingData();
                try
                {
                    hf(frame.z());
                }
                catch (RBi ex)
                {
                    if (ex.U() == ErrorWouldBlock)
                    {
                        // On a would-block error, Lk(2) is called on every link before the method
                        // decides whether to keep or rethrow.
                        for (var index = 0; index < links.T(); index++)
                        {
                            ((RxA)links.s(index)).Lk(2);
                        }
                    }

                    // If part of the frame went out (Ar() bytes, as the log line reports), the
                    // rest is kept and the call returns normally. A 1000-byte frame with 600 bytes
                    // written leaves 400 bytes pending. If nothing was written, or for any other
                    // error, the exception is rethrown.
                    if (ex.U() == ErrorWouldBlock && base.Ar() > 0)
                    {
                        var data = frame.z();
                        pendingSendBuffer.X(data, Ar(), data.Length - Ar());
                        LogInfo("TCP would block. " + Ar() + " out of " + data.Length + " bytes sent successfully.");
                    }
                    else
                    {
                        LogDebug("Failed to send frame.", FrameCategory);
                        throw ex;
                    }
                }
                finally
                {
                    sendingFrame = false;
                }

                // Every frame sent, heartbeats included, moves the next heartbeat to half of the
                // peer's idle timeout ahead.
                if (remoteIdleTimeout > 0L)
                {
                    nextHeartbeatTime = RBH.B() + (remoteIdleTimeout / 2L);
                }

                // The frame is logged as outgoing only once the write has succeeded or its tail
                // has been kept.
                LogFrame(frame, true);
            }
        }

        private void FlushPendingData()
        {
            // Send any data left by TryWrite(), if any.
            if (pendingSendBuffer.T() == 0)
            {
                return;
            }

            // When tO() is 0 and base.AO() is false, the write is refused with ErrorWouldBlock and
            // the buffer is left untouched.
            if (tO() == 0 && !base.AO())
            {
                throw new RBi(ErrorWouldBlock, "Operation would block.");
            }

            // The buffer is emptied before the write. On a would-block the unsent tail from Ar()
            // onward is put back, and every failure is rethrown, which is why ti stops early.
            var data = pendingSendBuffer.h();
            pendingSendBuffer.B();
            try
            {
                // Data is already framed. Just send it.
                hf(data);
                LogInfo("Successfully sent all " + data.Length + " leftover bytes.");
            }
            catch (RBi ex)
            {
                if (ex.U() == ErrorWouldBlock)
                {
                    pendingSendBuffer.X(data, Ar(), data.Length - Ar());
                    LogInfo("Successfully sent " + Ar() + " leftover bytes; " + pendingSendBuffer.T() + " bytes still remain.");
                }

                throw ex;
            }
        }

        /// <summary>
        /// Handles one parsed frame. It refreshes idleDeadline and logs the frame, then dispatches
        /// on connectionState under the lock. Any RBi from here or from the session and link
        /// handlers is caught and passed to kZ rather than thrown back to GW.
        /// </summary>
        private void ProcessFrame(RVB frame)
        {
            // Reset the idle timeout timer.
            if (U() > 0)
            {
                // The deadline is set from U() plus one second's worth: with U() at 30 it lies
                // 31000 units of RBH.B() after this frame.
                idleDeadline = RBH.B() + (U() + 1) * 1000;
            }

            LogFrame(frame, false);
            lock (((RHH)this).r)
            {
                try
                {
                    switch (connectionState)
                    {
                        case StateSaslHeaderExchanged:
                            I(frame, ipm);
                            // I() throws unless this is the SASL mechanisms frame, and
                            // CheckSaslMechanisms requires the configured mechanism in the offered
                            // list before sasl-init is written.
                            var mechanisms = ((Rxw)frame.R()).o();
                            CheckSaslMechanisms(mechanisms);
                            SendFrame(CreateSaslInitFrame());
                            connectionState = StateSaslInitSent;
                            break;
                        case StateSaslInitSent:
                            I(frame, W);
                            var outcome = ((RxU)frame.R()).J();
                            // Any outcome code other than 0 fails authentication with code d and
                            // the text from SaslOutcomeDescription.
                            if (outcome != 0)
                            {
                                throw new RBi(d, SaslOutcomeDescription(outcome));
                            }
                            // prepare for authenticated session.
                            expectingHeader = true;
                            // After a successful outcome, the AMQP header is written directly with
                            // hf, bypassing SendFrame. The state goes back to StateHeaderSent so
                            // that GW accepts the peer's AMQP header.
                            hf(AmqpHeader);
                            connectionState = StateHeaderSent;
                            break;
                        case StateOpenSent:
                            I(frame, iph);
                            var open = (RVC)frame.R();
                            // Both limits take the smaller side. For example, a peer offering
                            // 65535 channels against a maxSessionCount of 100 gives
                            // remoteChannelMax 100.
                            remoteChannelMax = open.c() > maxSessionCount ? maxSessionCount : open.c();
                            remoteMaxFrameSize = open.a() > maxFrameSize ? maxFrameSize : open.a();
                            remoteIdleTimeout = open.B();

                            var properties = open.q();
                            // The product is read only when the properties map exists and has the
                            // key. remoteProduct otherwise keeps its empty value from WV.
                            if (properties != null && RBR.K(properties, "product") != null)
                            {
                                remoteProduct = (string)RBR.K(properties, "product");
                            }

                            connectionState = StateOpened;
                            break;
                        case StateOpened:
                            var frameType = frame.e();
                            // The listed session-level types are routed to a session. A BEGIN is
                            // matched through the channel in its body by
                            // FindSessionByLocalChannel, because ProcessSessionFrame records
                            // frame.B() on the session only while handling that begin. Every other
                            // type is matched on frame.B() by FindSessionByRemoteChannel.
                            if (frameType == ipi || frameType == F || frameType == ipj || frameType == y || frameType == r || frameType == ipl || frameType == ipk)
                            {
                                RxY session = null;
                                if (frameType == ipi)
                                {
                                    var localChannel = ((RVz)frame.R()).I();
                                    session = FindSessionByLocalChannel(localChannel);
                                    if (session == null)
                                    {
                                        throw new RBi(N,
                                            "No session with local channel Id '" + localChannel + "' exists.");
                                    }
                                }
                                else
                                {
                                    session = FindSessionByRemoteChannel(frame.B());
                                    if (session == null)
                                    {
                                        throw new RBi(N,
                                            "No session with remote channel Id '" + frame.B() + "' exists.");
                                    }
                                }

                                ProcessSessionFrame(session, frame);
                            }
                            else if (frame.e() == a)
                            {
                                // A close from the peer is answered with a close before the
                                // connection is dropped and all sessions and links are forgotten.
                                // A close that carries an error is raised as an RBi with
                                // FormatError text at connection scope.
                                SendFrame(CreateCloseFrame());
                                base.kH(false);
                                sessions.Clear();
                                links.Clear();
                                var error = ((Rxk)frame.R()).c();
                                if (error == null)
                                {
                                    yH("Disconnected from AMQP peer.", 0, "OK", "");
                                    mZ(0, "OK");
                                }
                                else
                                {
                                    throw new RBi(N, FormatError(error, ScoptorleLixion));
                                }
                                connectionState = StateEnd;
                            }
                            else if (frame.e() == t)
                            {
                                // Answer an empty frame with an empty frame.
                                SendFrame(CreateEmptyFrame());
                            }
                            break;
                        case StateCloseSent:
                            // While our close is pending, only the peer's close matters. It ends
                            // the connection the same way as above but sends no further close.
                            if (frame.e() == a)
                            {
                                base.kH(false);
                                sessions.Clear();
                                links.Clear();
                                var error = ((Rxk)frame.R()).c();
                                if (error == null)
                                {
                                    yH("Disconnected from AMQP peer.", 0, "OK", "");
                                    mZ(0, "OK");
                                }
                                else
                                {
                                    throw new RBi(N, FormatError(error, ScoptorleLixion));
                                }
                                connectionState = StateEnd;
                            }
                            // Ignore all other stray frames while closing.
                            break;
                        case StateDiscarding:
                        // Once the connection is discarding or has ended, every frame is dropped
                        // without a reply.
                        case StateEnd:
                            break;
                        default:
                            // We are supposed to be in AMQP mode by now. So, any other packet type is an invalid.
                            throw new RBi(N, "AMQP protocol error.");
                    }
                }
                catch (RBi ex)
                {
                    kZ(ex);
                }
            }
        }

        /// <summary>
        /// Dispatches a frame on the session's state. In SessionMapped, link-level frames are
        /// handed to ProcessLinkFrame once their link has been found.
        /// </summary>
        private void ProcessSessionFrame(RxY session, RVB frame)
        {
            switch (session.h())
            {
                case SessionBeginSent:
                    I(frame, ipi);
                    // The peer's channel is taken from the frame header and the other values from
                    // the begin body. session.n receives the smaller of begin.w() and session.M(),
                    // so 64 against 256 gives 64.
                    session.c(frame.B());
                    var begin = (RVz)frame.R();
                    session.L(begin.g());
                    session.v(begin.p());
                    session.w(begin.Y());
                    session.n(begin.w() > session.M() ? session.M() : begin.w());
                    session.h(SessionMapped);
                    break;

                case SessionMapped:
                    var frameType = frame.e();
                    if (frameType == ipj || frameType == y)
                    {
                        RxA link = null;
                        if (frameType == ipj)
                        {
                            var attach = (Rxs)frame.R();
                            // An ATTACH reply is matched by link name across all links, and a
                            // DETACH by handle through the session's JG. An unknown name or handle
                            // throws N.
                            link = FindLinkByName(attach.T());
                            if (link == null)
                            {
                                throw new RBi(N,
                                    "No link with name '" + attach.T() + "' exists.");
                            }
                        }

                        if (frameType == y)
                        {
                            var handle = ((RxT)frame.R()).q();
                            link = session.JG(handle);
                            if (link == null)
                            {
                                throw new RBi(N,
                                    "No link with handle '" + handle + "' exists.");
                            }
                        }

                        ProcessLinkFrame(session, link, frame);
                    }
                    else if (frameType == r)
                    {
                        LogInfo("Flow frame received; updating state for session '" + session.w() + "'.");
                        var flow = (Rxi)frame.R();
                        // Only the fields this flow actually carries are copied into the session.
                        if (flow.q())
                        {
                            session.L(flow.e());
                        }

                        if (flow.z())
                        {
                            session.w(flow.T());
                        }

                        if (flow.R())
                        {
                            // session.v() is recomputed as flow.K() + flow.s() - session.v(): with
                            // K 10, s 100 and v 30 it becomes 80. A flow whose R() is false is
                            // rejected with N.
                            session.v(flow.K() + flow.s() - session.v());
                        }
                        else
                        {
                            throw new RBi(N,
                                "Malformed flow frame received; the 'next-incoming-id' field is missing.");
                        }

                        // Every link of the session gets Lk(1), and a TT event is raised for each
                        // link where it returns true.
                        for (var index = 0; index < session.Iw(); index++)
                        {
                            var sessionLink = session.JO(index);
                            if (sessionLink.Lk(1))
                            {
                                TT(sessionLink.f());
                            }
                        }

                        // A flow with a handle of 0 or more also carries link state. It is passed
                        // to that link after the session update.
                        if (flow.B() >= 0)
                        {
                            // link-specific flow frame
                            var flowLink = session.JG(flow.B());
                            if (flowLink == null)
                            {
                                throw new RBi(N,
                                    "No link with handle '" + flow.B() + "' exists.");
                            }

                            ProcessLinkFrame(session, flowLink, frame);
                        }
                    }
                    else if (frameType == ipl)
                    {
                        var disposition = (RxG)frame.R();
                        var first = disposition.s();
                        // Only the first delivery id of the range is looked up here, to find the
                        // link. ProcessLinkFrame then walks the whole range itself. If the id is
                        // unknown, FG reports it and the frame is dropped.
                        var last = disposition.w() ? disposition.q() : first;
                        for (var deliveryId = first; deliveryId <= last; deliveryId++)
                        {
                            var message = session.JM(deliveryId);
                            if (message == null)
                            {
                                FG(N, "Malformed disposition frame received.");
                                return;
                            }

                            ProcessLinkFrame(session, message.sl(), frame);
                            break;
                        }
                    }
                    else if (frameType == ipk)
                    {
                        // A transfer is routed by its handle within this session. An unknown
                        // handle throws N before any message state changes.
                        var transferHandle = ((RxR)frame.R()).s();
                        var transferLink = session.JG(transferHandle);
                        if (transferLink == null)
                        {
                            throw new RBi(N,
                                "No link with handle '" + transferHandle + "' exists.");
                        }

                        ProcessLinkFrame(session, transferLink, frame);
                    }
                    else if (frameType == F)
                    {
                        // Send response and remove the current session.
                        SendFrame(CreateEndFrame(session.J()));
                        // The end reply is written first. The error carried by the peer's end is
                        // thrown only after the session and its links have been removed.
                        var error = ((Rxm)frame.R()).q();
                        session.h(SessionEnded);
                        RemoveSession(session);
                        if (error != null)
                        {
                            throw new RBi(N, FormatError(error, ScopeSession));
                        }
                    }
                    // Ignore all other frame types "amqp:open", "amqp:begin" and "amqp:close".
                    break;

                case SessionEndSent:
                    // While our end is pending, every frame other than the peer's end is ignored.
                    // An error in that end is thrown without marking the session as ended.
                    if (frame.e() == F)
                    {
                        var error = ((Rxm)frame.R()).q();
                        if (error != null)
                        {
                            throw new RBi(N, FormatError(error, ScopeSession));
                        }

                        session.h(SessionEnded);
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Dispatches a frame on the link's state: a pending attach expects the reply, an attached
        /// link handles flow, disposition, transfer and detach, and a pending detach waits for the
        /// peer's detach.
        /// </summary>
        private void ProcessLinkFrame(RxY session, RxA link, RVB frame)
        {
            switch (link.q())
            {
                case LinkAttachSent:
                    // This is a return attach - It is the remote handle.
                    I(frame, ipj);
                    var attach = (Rxs)frame.R();
                    // The reply must carry the same link name as ours, because ProcessSessionFrame
                    // found the link by that name.
                    if (!link.f().Equals(attach.T()))
                    {
                        throw new RBi(N,
                            "Malformed attach frame; the local and remote link names do not match.");
                    }

                    link.R(attach.h());

                    // The peer's role flag is true for receivers. A reply claiming the same role
                    // as the local link is rejected.
                    if ((attach.n() ? RoleReceiver : RoleSender) == link.J())
                    {
                        throw new RBi(N,
                            "Malformed attach frame; the local and remote link roles are the same.");
                    }

                    if (attach.TK())
                    {
                        // When the reply carries TK(), link.f receives the smaller of attach.M()
                        // and link.n(). For example, 65536 against 1048576 gives 65536.
                        link.f(attach.M() > link.n() ? link.n() : attach.M());
                    }

                    if (link.J() == RoleReceiver)
                    {
                        // Receivers take the sender's settle mode and the other optional values
                        // from the reply only when the matching presence test is true.
                        if (attach.Th())
                        {
                            link.D(attach.g());
                        }

                        if (attach.Tn())
                        {
                            link.w(attach.K());
                        }

                        if (attach.Tg())
                        {
                            link.I((int)attach.a());
                        }
                    }
                    else
                    {
                        // For a sender, a reply whose Ty() is false is refused with "Remote queue
                        // does not exist", and the link never reaches LinkAttached.
                        if (!attach.Ty())
                        {
                            throw new RBi(N, "Remote queue does not exist");
                        }
                    }

                    link.T(LinkAttached);
                    break;

                case LinkAttached:
                {
                    var frameType = frame.e();
                    if (frameType == r)
                    {
                        LogInfo("Flow frame received; updating state for link '" + link.f() + "'.");
                        var flow = (Rxi)frame.R();
                        // Any flow on an attached link, whether sender or receiver, ends a pending
                        // receiver attach wait in DoAction.
                        creditReceived = true;
                        if (link.J() == RoleSender)
                        {
                            // frames are flowing from a receiver,
                            // so the credit field must be set.
                            if (!flow.ss())
                            {
                                throw new RBi(N,
                                    "Malformed flow frame; the credit field must be present.");
                            }

                            // Sender credit is recomputed as flow.a() + flow.J() - link.e(). With
                            // 5, 10 and 8 the link ends up with 7.
                            link.M(flow.a() + flow.J() - link.e());
                            link.Lu(flow.I());
                        }
                        else
                        {
                            // for receivers, so just copy the value
                            if (flow.sK())
                            {
                                // Receivers copy the values that are present. A drain flag in the
                                // flow clears their credit completely, which ends the drain wait
                                // in ActionFetchMessage.
                                link.I(flow.a());
                            }

                            if (flow.ss())
                            {
                                link.M(flow.J());
                            }

                            if (flow.se())
                            {
                                link.L(flow.D());
                            }

                            // A drained link has no credit left.
                            if (flow.I())
                            {
                                link.M(0L);
                            }
                        }

                        // A TT event follows a flow only when Lk(0) returns true.
                        if (link.Lk(0))
                        {
                            TT(link.f());
                        }
                    }
                    else if (frameType == ipl)
                    {
                        var disposition = (RxG)frame.R();
                        // Dispositions matter only for sender links. A receiver link ignores them.
                        if (link.J() != RoleSender)
                        {
                            break;
                        }

                        var outcome = disposition.J();
                        var first = disposition.s();
                        var last = disposition.w() ? disposition.q() : first;
                        for (var deliveryId = first; deliveryId <= last; deliveryId++)
                        {
                            var message = session.JM(deliveryId);
                            if (message == null)
                            {
                                FG(N, "Malformed disposition frame received.");
                                return;
                            }

                            // For each delivery id: a settled flag marks the message with Aq(2),
                            // and the session forgets the id through Jd. The outcome goes out
                            // through D with direction 1 and deliveryOutcome is reset. Removing
                            // the message from outgoingMessages releases any waiting
                            // SendMessageBlocking before M signals that it is done.
                            if (disposition.L())
                            {
                                message.Aq(2);
                            }

                            session.Jd(deliveryId);
                            deliveryOutcome.nu(outcome);
                            D(session.w(), link.f(), message.B(), 1, outcome.B());
                            deliveryOutcome.Eb();
                            outgoingMessages.Remove(message);
                            M(session.w(), link.f(), message.B());
                        }
                    }
                    else if (frameType == ipk)
                    {
                        var transfer = (RxR)frame.R();

                        // bump the incoming message counter.
                        session.IP();

                        // Frames where transfer.D() is true only add to the message. link.su(),
                        // the settle checks and the delivery below wait for a frame where D() is
                        // false.
                        if (!transfer.D())
                        {
                            link.su();
                        }

                        // Frames are joined into a message by handle and, when present, delivery
                        // id. Without an id, the first incoming message on that handle is
                        // continued, and a new RxQ is created for the first frame.
                        var message = FindIncomingMessage(transfer.s(), transfer.I() ? transfer.h() : -1L);
                        if (message == null)
                        {
                            message = new RxQ();
                            message.AX(2);
                            message.AD(this);
                            message.AL(session);
                            message.AJ(link);
                            message.AY(transfer.h());
                            incomingMessages.Add(message);
                        }

                        message.As(frame);

                        if (transfer.f())
                        {
                            message.Aw(true);
                        }

                        if (!transfer.D())
                        {
                            // The message's settled flag must agree with the link's fixed settle
                            // mode. SettleMixed accepts either value.
                            if (message.sy() && link.D() == SettleUnsettled)
                            {
                                throw new RBi(N,
                                    "Sender's settle mode is 'unsettled', but a settled message was received.");
                            }

                            if (!message.sy() && link.D() == SettleSettled)
                            {
                                throw new RBi(N,
                                    "Sender's settle mode is 'settled', but an unsettled message was received.");
                            }

                            // Mixed mode tests the transfer's own J() value and other modes test
                            // the link's I(). Only 0 is delivered, and any other value ends in the
                            // QoS2 error.
                            if ((link.D() == SettleMixed ? transfer.J() : link.I()) == 0)
                            {
                                // first receive
                                message.sR();
                                // Delivery takes the message out of incomingMessages and exposes
                                // it through receivedMessage. X is then called with a one-slot
                                // state array that the handler may set.
                                message.Af(message.sy());
                                receivedMessage = message;
                                incomingMessages.Remove(message);
                                var state = new int[1];
                                deliveryOutcome.Eb();
                                deliveryOutcome.X(true);
                                X(session.w(), link.f(), message.B(), state);
                                if (!message.sy() && link.D() != SettleSettled)
                                {
                                    // An unsettled message gets a settled disposition carrying the
                                    // chosen state. States outside 0 to 3 are rejected with 202
                                    // before anything is written.
                                    if (state[0] < 0 || state[0] > 3)
                                    {
                                        throw new RBi(202, "Invalid message state '" + state[0] + "'.");
                                    }

                                    deliveryOutcome.p(state[0]);
                                    // Role 1 equals RoleReceiver, so the disposition carries the
                                    // receiver flag. The D event that follows uses direction 0.
                                    SendFrame(CreateDispositionFrame(1, message.sB(), true, session.J(),
                                        deliveryOutcome));
                                    D(session.w(), link.f(), message.B(), 0,
                                        deliveryOutcome.B());
                                    deliveryOutcome.Eb();
                                }
                            }
                            else
                            {
                                throw new RBi("QoS2 Message is not supported.");
                            }
                        }

                        if (link.sl() == ReceiveModeAutomatic)
                        {
                            // In automatic mode the session window is restored from defaultSession
                            // once it is 0 or below, and each restore sends its own flow.
                            if (session.I() <= 0)
                            {
                                LogInfo("Incoming window has dropped below threshold; sending a flow frame to update it to " + defaultSession.I() +
                                   ".");
                                session.T(defaultSession.I());
                                session.M(defaultSession.c());
                                SendFrame(CreateFlowFrame(session, null));
                            }

                            // Credit is restored to sT() once s() falls to the threshold sB().
                            // With a threshold of 10, the flow goes out as soon as credit reaches
                            // 10.
                            if (link.s() <= link.sB())
                            {
                                LogInfo("Link credit has dropped below threshold; sending a flow frame to update it to " + defaultLink.s() +
                                   ".");
                                link.M(link.sT());
                                SendFrame(CreateFlowFrame(session, link));
                            }
                        }
                    }
                    else if (frameType == y)
                    {
                        // A detach from the peer is answered, the link is marked and removed, and
                        // only then is any error in that detach thrown.
                        SendFrame(CreateDetachFrame(link));
                        link.T(LinkDetached);
                        RemoveLink(link);
                        var error = ((RxT)frame.R()).f();
                        if (error != null)
                        {
                            throw new RBi(N, FormatError(error, ScopeLink));
                        }
                    }

                    break;
                }

                case LinkDetachSent:
                    // While our detach is pending, other frames are ignored. An error in the
                    // peer's detach is thrown before the link is marked detached.
                    if (frame.e() == y)
                    {
                        var error = ((RxT)frame.R()).f();
                        if (error != null)
                        {
                            throw new RBi(N, FormatError(error, ScopeLink));
                        }

                        link.T(LinkDetached);
                    }

                    break;
                default:
                    break;
            }
        }

        private RVB NextMessageFrame(RxQ message)
        {
            // Return a frame of the message that has not been sent yet, if any.
            for (var index = message.sJ() - 1; index >= 0; index--)
            {
                var pending = message.Ah(index);
                if (pending.Y() == 0)
                {
                    return pending;
                }
            }

            // An sC() of 0 or less means nothing is left to frame, and the null result ends the
            // send loops.
            if (message.sC() <= 0)
            {
                return null;
            }

            var session = message.sD();
            var link = message.sl();
            var size = (int)link.n();
            // The payload size starts from link.n(). If that exceeds the peer's frame size, 64 is
            // taken off the peer's value: 1048576 against 65536 gives 65472.
            if (remoteMaxFrameSize > 0 && size > remoteMaxFrameSize)
            {
                size = (int)remoteMaxFrameSize - 64;
            }

            // The payload array holds the smaller of sC() and size. With 100000 left and a size of
            // 65472, it holds 65472 bytes.
            var payload = message.sC() > size ? new byte[size] : new byte[message.sC()];
            // FG raises a 202 warning when a content type or content encoding is set on a message
            // that fails this sI() and sp() test.
            if (message.sI() == 0 && message.sp() != 16)
            {
                if (!RHz.Lx(message.h()) || !RHz.Lx(message.p()))
                {
                    FG(202,
                        "Warning: ContentType and ContentEncoding are ignored when message's ValueType is mvtBinary (16).");
                }
            }

            // message.h fills the payload. The transfer's Y flag is then set from whether sC() is
            // still positive after that call.
            message.h(payload, size);
            var frame = CreateTransferFrame(link, payload);
            var transfer = (RxR)frame.R();
            transfer.J(message.sB());
            transfer.Y((message.sC() > 0));
            // In SettleMixed each transfer takes the message's own ss() as its settled flag,
            // overriding the link-wide value from CreateTransferFrame.
            if (link.D() == SettleMixed)
            {
                transfer.B(message.ss());
            }

            // The frame is stored on the message and tied back to message, link and session. The
            // send paths mark it with J(1) after writing, and the scan at the top returns any
            // frame whose Y() is still 0.
            message.As(frame);
            frame.n(message);
            frame.T(link);
            frame.M(session);
            return frame;
        }

        /// <summary>
        /// Sends every frame of one message, waiting for permission to send when needed. For
        /// messages that need a disposition, it then waits until one removes the message from
        /// outgoingMessages. Any RBi aborts the message before being rethrown.
        /// </summary>
        private void SendMessageBlocking(RxQ message)
        {
            LogInfo("Starting blocking send for message with delivery Id '" + message.sB() + "'.");
            var session = message.sD();
            var link = message.sl();
            try
            {
                // The message is registered on the link with LV for the duration of the send and
                // cleared with LV(null) only after success.
                link.LV(message);
                RVB frame;
                while ((frame = NextMessageFrame(message)) != null)
                {
                    // Wait for credit if the link cannot send right now.
                    if (!link.ss())
                    {
                        // The two log lines only report which limit is blocking. When link.sO() is
                        // true, the frame is written without waiting for ss().
                        if (session.e() <= 0)
                        {
                            LogInfo("Outgoing window for session '" + session.w() + "' has been consumed, waiting...");
                        }

                        if (link.s() <= 0)
                        {
                            LogInfo("All credit for link '" + link.f() + "' has been consumed, waiting...");
                        }

                        if (!link.sO())
                        {
                            while (!link.ss())
                            {
                                base.p();
                            }
                        }
                    }

                    SendFrame(frame);
                    // J(1) marks the frame as written so NextMessageFrame moves on. session.R()
                    // follows each written frame.
                    frame.J(1);
                    session.R();
                }

                link.sy();
                message.Aq(1);

                // Settled messages are done; otherwise wait for the disposition from the peer.
                if (message.sl().D() == SettleSettled
                    || (message.sl().D() == SettleMixed && message.ss()))
                {
                    message.sD().Jd(message.sB());
                    outgoingMessages.Remove(message);
                    M(session.w(), link.f(), message.B());
                }
                else
                {
                    while (outgoingMessages.IndexOf(message) >= 0)
                    {
                        base.p();
                    }
                }

                link.LV(null);
                LogInfo("Successfully sent message with delivery Id '" + message.sB() + "'.");
            }
            catch (RBi ex)
            {
                // AbortMessage drops the message from outgoingMessages, the link and the session
                // before the original error is rethrown.
                AbortMessage(message);
                throw ex;
            }
        }

        /// <summary>
        /// Writes at most one frame per call. td calls this again for each link's sV() until the
        /// message is complete.
        /// </summary>
        private void SendMessageNonBlocking(RxQ message)
        {
            LogInfo("Starting non-blocking send for message with delivery Id '" + message.sB() + "'.");
            var session = message.sD();
            var link = message.sl();
            // Nothing is written when both ss() and sO() are false. The link's sD() text is logged
            // instead and the message stays queued.
            if (!link.ss() && !link.sO())
            {
                LogInfo(link.sD());
                return;
            }

            // grab the frame
            var frame = NextMessageFrame(message);

            // have to set it BEFORE the write to avoid a race with the completion thread
            link.LV(message);
            // Lk(4) is called on the link before the write, while the message is already
            // registered through LV.
            link.Lk(4);
            try
            {
                SendFrame(frame);
                frame.J(1);
            }
            catch (RBi ex)
            {
                // A would-block leaves the message on the link and in outgoingMessages so td can
                // resume it. Any other error aborts the message and is rethrown.
                if (ex.U() != ErrorWouldBlock)
                {
                    AbortMessage(message);
                    throw ex;
                }

                return;
            }

            // Once sC() is 0 or below, the message is fully written: the link is cleared with
            // LV(null) and Lk(5) may raise a TT event. Settled messages finish here, while
            // unsettled ones wait for a disposition.
            if (message.sC() <= 0)
            {
                link.sy();
                message.Aq(1);
                link.LV(null);
                if (link.Lk(5))
                {
                    TT(link.f());
                }

                if (link.D() == SettleSettled
                    || (link.D() == SettleMixed
                        && message.ss()))
                {
                    session.Jd(message.sB());
                    outgoingMessages.Remove(message);
                    M(session.w(), link.f(), message.B());
                }
            }

            // session.R() runs after every written frame on this path too, matching the blocking
            // send.
            session.R();
            LogInfo("Successfully sent message with delivery Id '" + message.sB() + "'.");
        }

        private void AbortMessage(RxQ message)
        {
            // When sQ() is longer than link.n(), one more frame is built and sent with its RxR
            // n(true) flag before the message is dropped from outgoingMessages, the link and the
            // session.
            if (message.sQ().Length > message.sl().n())
            {
                var frame = NextMessageFrame(message);
                ((RxR)frame.R()).n(true);
                SendFrame(frame);
            }

            outgoingMessages.Remove(message);
            message.sl().LV(null);
            message.sD().Jd(message.sB());
        }

        private void LogFrame(RVB frame, bool outgoing)
        {
            // Frame dumps are produced only at level 3 or above. They contain a header line with
            // the direction, the numeric type and the Tr name, followed by GJ of the frame bytes.
            if (ty() < 3)
            {
                return;
            }

            RBx builder = new RBx();
            var frameType = frame.e();
            builder.s("[AMQP] %s packet type (%d) %s.\r\n",
                outgoing ? "Outgoing" : "Incoming", (int)frameType,
                Tr(frameType));
            builder.GJ(frame.z());
            H(3, builder.f(), FrameCategory);
        }

        private void LogInfo(string message)
        {
            Log(1, message, InfoCategory);
        }

        private void LogDebug(string message, string category)
        {
            Log(3, message, category);
        }

        private void Log(int level, string message, string category)
        {
            // A message reaches H only when its level is not above ty(). LogInfo uses level 1 and
            // LogDebug level 3.
            if (level > ty())
            {
                return;
            }

            H(level, message, category);
        }

        /// <summary>
        /// Unlisted values give a generic name, so 99 yields "UNKNOWN FRAME (99)".
        /// </summary>
        public static string Tr(long frameType)
        {
            if (frameType == t)
            {
                return "EMPTY";
            }

            else if (frameType == iph)
            {
                return "OPEN";
            }

            else if (frameType == ipi)
            {
                return "BEGIN";
            }

            else if (frameType == ipj)
            {
                return "ATTACH";
            }

            else if (frameType == ipk)
            {
                return "TRANSFER";
            }

            else if (frameType == r)
            {
                return "FLOW";
            }

            else if (frameType == ipl)
            {
                return "DISPOSITION";
            }

            else if (frameType == y)
            {
                return "DETACH";
            }

            else if (frameType == a)
            {
                return "CLOSE";
            }

            else if (frameType == F)
            {
                return "END";
            }

            else if (frameType == ipm)
            {
                return "SASL_MECHANISM";
            }

            else if (frameType == e)
            {
                return "SASL_CHALLENGE";
            }

            else if (frameType == ipn)
            {
                return "SASL_INIT";
            }

            else if (frameType == ipo)
            {
                return "SASL_RESPONSE";
            }

            else if (frameType == W)
            {
                return "SASL_OUTCOME";
            }

            return "UNKNOWN FRAME (" + frameType + ")";
        }

        public static void I(RVB frame, int expectedType)
        {
            // A frame of the wrong type throws N naming both types, for example "Expected a OPEN
            // frame, but received a CLOSE frame instead."
            if (frame.e() != expectedType)
            {
                var message = "Expected a " + Tr(expectedType) + " frame, but received a " + Tr(frame.e()) + " frame instead.";
                throw new RBi(N, message);
            }
        }

        private void CheckSaslMechanisms(string[] mechanisms)
        {
            // The peer must offer the mechanism we use.
            if (mechanisms == null)
            {
                throw new RBi(N, "AMQP peer doesn't support any SASL mechanisms.");
            }

            // The wanted name follows authScheme the same way CreateSaslInitFrame does, so the
            // check and the init frame always agree.
            var wanted = authScheme == AuthSaslAnonymous ? "ANONYMOUS" : "PLAIN";

            var found = false;
            for (var index = 0; index < mechanisms.Length; index++)
            {
                // Offered names are upper-cased with the invariant culture, so an offer of "plain"
                // matches "PLAIN".
                if (mechanisms[index].ToUpper(CultureInfo.InvariantCulture).Equals(wanted))
                {
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                throw new RBi(N,
                    "AMQP peer doesn't support the '" + wanted + "' SASL mechanism.");
            }
        }

        private string GenerateContainerId()
        {
            // The result is RBH.B() followed by GetHashCode() as text. CreateOpenFrame calls this
            // only while containerId is empty and keeps the result for later connects.
            return RBH.B() + GetHashCode().ToString();
        }

        private string CreateMessageId()
        {
            return RHz.I();
        }

        private RVB CreateSaslInitFrame()
        {
            RxP init = new RxP();
            init.v(authScheme == AuthSaslAnonymous ? "ANONYMOUS" : "PLAIN");
            init.w(Bu());

            // ANONYMOUS sends the text "ANONYMOUS" through RHz.Hr as its initial response. PLAIN
            // sends the ifP().Ed result built from userName, password and authorizationIdentity.
            if (authScheme == AuthSaslAnonymous)
            {
                init.e(RHz.Hr("ANONYMOUS"));
            }
            else
            {
                var response = new ifP().Ed(userName, password, authorizationIdentity);
                init.e(RHz.Hr(response));
            }

            RVB frame = new RVB();
            frame.h(1);
            frame.e(init);
            return frame;
        }

        private RVB CreateOpenFrame()
        {
            RVC open = new RVC();

            // An empty containerId is replaced once and kept in the field, so reconnects reuse the
            // same id until WV clears it.
            if (containerId.Equals(""))
            {
                containerId = GenerateContainerId();
            }

            open.v(containerId);
            open.M(Bu());
            open.U(maxFrameSize);
            open.B(maxSessionCount);
            // The open advertises U() multiplied by 1000, so a U() of 30 is sent as 30000.
            open.L(U() * 1000);

            RVB frame = new RVB();
            frame.e(open);

            return frame;
        }

        private RVB CreateCloseFrame()
        {
            // No error is set here. td adds one through s() when closing for an idle timeout, and
            // the other close paths send it empty.
            Rxk close = new Rxk();

            RVB frame = new RVB();
            frame.e(close);

            return frame;
        }

        private RVB CreateBeginFrame(RxY session)
        {
            RVz begin = new RVz();
            begin.B(session.v());
            begin.p(session.I());
            begin.K(session.c());

            // Every begin advertises the same maxLinkCount, and the frame goes out on the
            // session's J() channel.
            begin.h(maxLinkCount);

            RVB frame = new RVB();
            frame.e(begin);
            frame.v(session.J());
            return frame;
        }

        private RVB CreateEndFrame(int channel)
        {
            Rxm end = new Rxm();

            RVB frame = new RVB();
            frame.e(end);
            frame.v(channel);

            return frame;
        }

        private RVB CreateAttachFrame(RxA link)
        {
            Rxs attach = new Rxs();
            attach.M(link.f());
            attach.D(link.T());
            // Both the role flag and the settle mode are copied from the link, so the peer sees
            // the mode that defaultLink or DefaultSenderSettleMode set.
            attach.L(link.J() == RoleReceiver);
            attach.e(link.D());
            attach.B(link.I());

            Rxx source = new Rxx();
            source.w(link.R());

            Rxf target = new Rxf();
            target.c(link.X());
            // A non-zero sW() goes on the source when RHz.Lx(link.R()) is false and on the target
            // otherwise.
            if (link.sW() != 0)
            {
                if (!RHz.Lx(link.R()))
                {
                    source.c(link.sW());
                }
                else
                {
                    target.f((long)link.sW());
                }
            }

            attach.v(source);
            attach.R(target);
            attach.o(link.n());
            attach.I(link.z());

            RVB frame = new RVB();
            frame.e(attach);
            frame.v(link.sa().J());
            return frame;
        }

        private RVB CreateDetachFrame(RxA link)
        {
            RxT detach = new RxT();
            // Every detach this file writes, whether started here or answering the peer, is built
            // the same way with J(true) and the link's handle.
            detach.J(true);
            detach.T(link.T());

            RVB frame = new RVB();
            frame.e(detach);
            frame.v(link.sa().J());
            return frame;
        }

        private RVB CreateTransferFrame(RxA link, byte[] payload)
        {
            RVB frame = new RVB();

            RxR transfer = new RxR();
            transfer.h(link.T());
            transfer.o(RHz.IR(link.e(), 4));
            // The settled flag is true only in SettleSettled mode. NextMessageFrame overrides it
            // per message in SettleMixed.
            transfer.B(link.D() == SettleSettled);
            transfer.T(link.I());
            frame.e(transfer);
            frame.a(payload);

            frame.v(link.sa().J());
            return frame;
        }

        private RVB CreateFlowFrame(RxY session, RxA link)
        {
            RVB frame = new RVB();
            Rxi flow = new Rxi();
            flow.L(session.g());
            flow.h(session.I());
            flow.q(session.v());
            flow.a(session.c());

            // With a null link, the flow carries only the four session values, as used for the
            // window refill. With a link, four link values are added, including its current
            // credit.
            if (link != null)
            {
                flow.w(link.T());
                flow.T(link.e());
                flow.B(link.s());
                flow.g(link.sK());
            }

            frame.e(flow);
            frame.v(session.J());
            return frame;
        }

        private RVB CreateDispositionFrame(int role, long deliveryId, bool settled, int channel, RxN outcome)
        {
            RVB frame = new RVB();
            RxG disposition = new RxG();
            // The role argument becomes a flag that is true only for RoleReceiver. The one call
            // here passes 1 with settled set to true.
            disposition.Y(role == RoleReceiver);
            disposition.B(deliveryId);
            disposition.J(settled);
            disposition.R(outcome);

            frame.e(disposition);
            frame.v(channel);
            return frame;
        }

        private RVB CreateEmptyFrame()
        {
            return new RVB();
        }

        private RxY FindSessionByName(string name)
        {
            // These lookups are linear scans that return the first match or null. Names are
            // compared with Equals, so matching is case-sensitive.
            for (var index = 0; index < sessions.T(); index++)
            {
                var session = (RxY)sessions.s(index);
                if (session.w().Equals(name))
                {
                    return session;
                }
            }

            return null;
        }

        private RxY FindSessionByRemoteChannel(int channel)
        {
            for (var index = 0; index < sessions.T(); index++)
            {
                var session = (RxY)sessions.s(index);
                if (session.K() == channel)
                {
                    return session;
                }
            }

            return null;
        }

        private RxY FindSessionByLocalChannel(int channel)
        {
            for (var index = 0; index < sessions.T(); index++)
            {
                var session = (RxY)sessions.s(index);
                if (session.J() == channel)
                {
                    return session;
                }
            }

            return null;
        }

        private RxA FindLinkByName(string name)
        {
            // The callers rely on null for an unknown name, either to throw 202 or to confirm a
            // new name is free.
            for (var index = 0; index < links.T(); index++)
            {
                var link = (RxA)links.s(index);
                if (link.f().Equals(name))
                {
                    return link;
                }
            }

            return null;
        }

        private RxA FindLinkByHandle(long handle)
        {
            for (var index = 0; index < links.T(); index++)
            {
                var link = (RxA)links.s(index);
                if (link.T() == handle)
                {
                    return link;
                }
            }

            return null;
        }

        private RxQ FindIncomingMessage(long handle, long deliveryId)
        {
            // A negative deliveryId continues the first incoming message on the handle. Otherwise
            // the id must equal the one in the message's first frame, so for handle 2 and id 7
            // only a message whose first transfer carried 7 matches.
            for (var index = 0; index < incomingMessages.T(); index++)
            {
                var message = (RxQ)incomingMessages.s(index);
                if (message.sl().T() == handle)
                {
                    if (deliveryId < 0)
                    {
                        return message;
                    }

                    if (((RxR)message.Ah(0).R()).h() == deliveryId)
                    {
                        return message;
                    }
                }
            }

            return null;
        }

        private string SaslOutcomeDescription(int code)
        {
            // Codes 1 to 4 have their own texts. The only caller passes non-zero codes, and any
            // code above 4 gives "Unknown SASL code."
            switch (code)
            {
                case 1:
                    return "Connection authentication failed due to an unspecified problem with the supplied credentials.";
                case 2:
                    return "Connection authentication failed due to a system error.";
                case 3:
                    return
                        "Connection authentication failed due to a system error that is unlikely to be corrected without intervention.";
                case 4:
                    return "Connection authentication failed due to a transient system error.";
                default:
                    return "Unknown SASL code.";
            }
        }

        private string FormatError(RxV error, int scope)
        {
            // The text starts with the condition and adds description and info lines when present.
            // An unknown condition becomes "UNKNOWN ERROR CONDITION 'x'".
            var condition = error.q();
            if (!IsKnownErrorCondition(scope, condition))
            {
                condition = "UNKNOWN ERROR CONDITION '" + condition + "'";
            }

            var text = "Condition: " + condition;
            if (error.n())
            {
                text = text + "\r\nDescription: " + error.D();
            }

            if (error.c())
            {
                text += "\r\nInfo:";
                var info = error.f();
                // Each info entry is appended on its own tab-indented line as key and value.
                for (var keys = RBR.K(info); keys.MoveNext();)
                {
                    text = text + "\r\n\t" + keys.Current + " : " + RBR.K(info, keys.Current);
                }
            }

            return text;
        }

        private bool IsKnownErrorCondition(int scope, string condition)
        {
            // The thirteen general conditions count at every scope. Connection, session and link
            // scope then add three, four and five conditions of their own.
            if (ErrorInternal.Equals(condition)
                || ErrorNotFound.Equals(condition)
                || ErrorUnauthorizedAccess.Equals(condition)
                || ErrorDecode.Equals(condition)
                || ErrorResourceLimitExceeded.Equals(condition)
                || ErrorNotAllowed.Equals(condition)
                || ErrorInvalidField.Equals(condition)
                || ErrorNotImplemented.Equals(condition)
                || ErrorResourceLocked.Equals(condition)
                || ErrorPreconditionFailed.Equals(condition)
                || ErrorResourceDeleted.Equals(condition)
                || ErrorIllegalState.Equals(condition)
                || ErrorFrameSizeTooSmall.Equals(condition))
            {
                return true;
            }

            if (scope == ScoptorleLixion)
            {
                if (ErrorConnectionForced.Equals(condition) || ErrorConnectionFramingError.Equals(condition) || ErrorConnectionRedirect.Equals(condition))
                {
                    return true;
                }
            }
            else if (scope == ScopeSession)
            {
                if (ErrorSessionWindowViolation.Equals(condition) || ErrorSessionErrantLink.Equals(condition) || ErrorSessionHandleInUse.Equals(condition) || ErrorSessionUnattachedHandle.Equals(condition))
                {
                    return true;
                }
            }
            else if (scope == ScopeLink)
            {
                if (ErrorLinkDetachForced.Equals(condition) || ErrorLinkTransferLimitExceeded.Equals(condition) || ErrorLinkMessageSizeExceeded.Equals(condition) || ErrorLinkRedirect.Equals(condition) || ErrorLinkStolen.Equals(condition))
                {
                    return true;
                }
            }

            return false;
        }

        private int NextChannel()
        {
            // The search starts at nextChannel and skips numbers already used by a session. With
            // channels 0 and 1 taken and nextChannel at 0, it returns 2.
            var start = nextChannel;
            while (true)
            {
                if (FindSessionByLocalChannel(nextChannel) == null)
                {
                    return nextChannel;
                }

                // The modulus 0xFFFF wraps 65534 to (65534 + 1) % 65535 = 0. Coming back to the
                // start number means every channel is taken, which throws x.
                nextChannel = (nextChannel + 1) % 0x0000FFFF;
                if (nextChannel == start)
                {
                    throw new RBi(x, "The maximum number of channels has been reached.");
                }
            }
        }

        private long NextHandle()
        {
            // Handles are chosen like channels: the search starts at nextHandle and skips any
            // handle a link already has.
            var start = nextHandle;
            while (true)
            {
                if (FindLinkByHandle(nextHandle) == null)
                {
                    return nextHandle;
                }

                // The modulus wraps 4294967294 to 0, and a full lap back to the start throws x.
                nextHandle = (nextHandle + 1) % 0x00000000FFFFFFFF;
                if (nextHandle == start)
                {
                    throw new RBi(x, "The maximum number of link handles has been reached.");
                }
            }
        }

        private int LinkIndex(string name)
        {
            // The position in links goes to the sink with the name. If the link is no longer
            // listed, -1 is passed.
            for (var index = 0; index < links.T(); index++)
            {
                var link = (RxA)links.s(index);
                if (link.f().Equals(name))
                {
                    return index;
                }
            }

            return -1;
        }

        private int SessionIndex(string name)
        {
            for (var index = 0; index < sessions.T(); index++)
            {
                var session = (RxY)sessions.s(index);
                if (session.w().Equals(name))
                {
                    return index;
                }
            }

            return -1;
        }

        private bool AttachLink(RxA link, bool removeOnFailure)
        {
            // The attach is written, the link is marked LinkAttachSent, and the method waits for
            // ProcessLinkFrame to set LinkAttached.
            try
            {
                SendFrame(CreateAttachFrame(link));
                link.T(LinkAttachSent);
                while (link.q() != LinkAttached)
                {
                    base.p();
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception, not only RBi, undoes both registrations when removeOnFailure is
                // true, and it is rethrown wrapped in an RBi.
                if (removeOnFailure)
                {
                    if (link.sa() != null)
                    {
                        link.sa().Jx(link);
                        link.LM(null);
                    }

                    links.Remove(link);
                }

                throw new RBi(ex);
            }
        }

        private void RemoveSession(RxY session)
        {
            // The session has been closed here. Clean up links related to this session.
            sessions.Remove(session);
            // The session's links are detached from it and dropped from links without any detach
            // frames, since the session they belong to has ended.
            for (var index = 0; index < session.Iw(); index++)
            {
                session.JO(index).LM(null);
                links.Remove(session.JO(index));
            }
        }

        private void RemoveLink(RxA link)
        {
            // This undoes both registrations made at attach: the link leaves links, its session
            // drops it through Jx, and LM(null) clears its session.
            links.Remove(link);
            link.sa().Jx(link);
            link.LM(null);
        }

        /// <summary>
        /// hf writes these 8-byte headers and GW compares received data with them. They differ only
        /// in the fifth byte.
        /// </summary>
        private static byte[] SaslHeader = new byte[] { 65, 77, 81, 80, 3, 1, 0, 0 };
        private static byte[] AmqpHeader = new byte[] { 65, 77, 81, 80, 0, 1, 0, 0 };
        #endregion
    }
}
