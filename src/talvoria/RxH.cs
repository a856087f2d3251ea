using System;
using System.Globalization;

namespace talvoria
{
    /// <summary>
    /// Holds the connection state, connect settings, property lists and message queues of a single
    /// MQTT session; one instance drives one server connection at a time.
    /// </summary>
    internal sealed class RxH : iVw
    {
        public const int t = 0;
        public const int ivg = 1;
        public const int A = 2;
        public const int ivh = 3;
        public const int u = 4;
        public const int F = 5;
        public const int ivi = 6;
        public const int E = 7;
        public const int O = 8;
        public const int ivj = 9;

        /// <summary>
        /// Error codes used when throwing RBi: ivk for protocol violations and exceeded limits, ivm
        /// for invalid topic names, ivn for an invalid QoS, and j for malformed session data in AY.
        /// NextPacketId throws the literal 501, which equals ivl.
        /// </summary>
        public const int ivk = 500;
        public const int ivl = 501;
        public const int ivm = 502;
        public const int S = 503;
        public const int j = 504;
        public const int ivn = 505;

        private const int QosLevel0 = 0;
        private const int QosLevel1 = 1;
        private const int QosLevel2 = 2;
        /// <summary>
        /// Selectors for the switch in PerformAction. Each public operation builds its packet first
        /// and then passes it in together with one of these values.
        /// </summary>
        private const int ActionConnect = 0;
        private const int ActionPublish = 1;
        private const int ActionSubscribe = 2;
        private const int ActionUnsubscribe = 3;
        private const int ActionDisconnect = 4;
        /// <summary>
        /// Values of sendState. Partial is set when a send would block after part of a packet went
        /// out. ti turns Partial into Retry once the transport reports it can send again, and kk
        /// then flushes the rest and returns to Idle.
        /// </summary>
        private const int SendStateIdle = 0;
        private const int SendStatePartial = 1;
        private const int SendStateRetry = 2;
        /// <summary>
        /// Connect timeout used by PerformAction only when Wx() is not positive and tO() is zero,
        /// so a connect attempt never waits with no limit.
        /// </summary>
        private const int DefaultTimeout = 60;
        private const int RtorlelixDelaySeconds = 5;
        /// <summary>
        /// Bits of the MQTT CONNECT flags byte kept in connectFlags. FlagWillQos is the two-bit
        /// field at bits 3 and 4 (mask 24), so will QoS 2 is stored as 2 &lt;&lt; 3 = 16.
        /// </summary>
        private const int FlagUserName = 128;
        private const int FlagPassword = 64;
        private const int FlagWillRetain = 32;
        private const int FlagWillQos = 24;
        private const int FlagWill = 4;
        private const int FlagCleanSession = 2;
        /// <summary>
        /// MQTT 3.1.1 CONNACK return codes that DescribeConnAckCode turns into text. MQTT 5 reason
        /// codes go through Az instead.
        /// </summary>
        private const int ConnAckAccepted = 0;
        private const int ConnAckBadProtocol = 1;
        private const int ConnAckIdRejected = 2;
        private const int ConnAckServerUnavailable = 3;
        private const int ConnAckBadCredentials = 4;
        private const int ConnAckNotAuthorized = 5;
        /// <summary>
        /// tx swaps between these two ports when sK() changes, but only when the port is still at
        /// the other default.
        /// </summary>
        private const int DefaultPort = 1883;
        private const int DefaultSecurePort = 8883;
        /// <summary>
        /// Protocol level byte written into CONNECT. DP and c map it to the public values 0 (3.1.1)
        /// and 1 (5.0), and DO tests for level 5.
        /// </summary>
        private const int ProtocolLevel311 = 4;
        private const int ProtocolLevel5 = 5;
        private const int PropPayloadFormatIndicator = 1;
        private const int PropMessageExpiryInterval = 2;
        private const int PropContentType = 3;
        private const int PropResponseTopic = 8;
        private const int PropCorrelationData = 9;
        private const int PropSubscriptionIdentifier = 11;
        private const int PropSessionExpiryInterval = 17;
        private const int PropAssignedClientId = 18;
        private const int PropServerKeepAlive = 19;
        private const int PropAuthenticationMethod = 21;
        private const int PropAuthenticationData = 22;
        private const int PropRequestProblemInfo = 23;
        private const int PropWillDelayInterval = 24;
        private const int PropRequestResponseInfo = 25;
        private const int PropResponseInformation = 26;
        private const int PropServerReference = 28;
        private const int PropReasonString = 31;
        private const int PropReceiveMaximum = 33;
        private const int PropTopicAliasMaximum = 34;
        private const int PropTopicAlias = 35;
        private const int PropMaximumQos = 36;
        private const int PropRetainAvailable = 37;
        private const int PropUserProperty = 38;
        private const int PropMaximumPacketSize = 39;
        private const int PropWildcardSubscriptionAvailable = 40;
        private const int PropSubscriptionIdentifierAvailable = 41;
        private const int PropSharedSubscriptionAvailable = 42;
        public const string iwu = "PayloadFormatIndicator";
        public const string b = "MessageExpInterval";
        public const string iwv = "ContentType";
        public const string iwy = "ResponseTopic";
        public const string ixa = "CorrelationData";
        public const string ixb = "SubscriptionIdentifier";
        public const string ixc = "SessionExpInterval";
        public const string k = "AssignedClientIdentifier";
        public const string ixd = "ServerKeepAlive";
        public const string ixg = "AuthenticationMethod";
        public const string ixh = "AuthenticationData";
        public const string ixn = "RequestProblemInformation";
        public const string ixo = "WillDelayInterval";
        public const string ixp = "RequestResponseInformation";
        public const string r = "ResponseInformation";
        public const string ixq = "ServerReference";
        public const string y = "ReasonString";
        public const string ixr = "ReceiveMaximum";
        public const string ixt = "TopicAliasMaximum";
        /// <summary>
        /// ClientTopicAliasMax and ServerTopicAliasMax exist only as names in the lists. v writes
        /// ClientTopicAliasMax with the TopicAliasMaximum identifier, and after a CONNACK the
        /// decoded TopicAliasMaximum entry is renamed to ServerTopicAliasMax.
        /// </summary>
        public const string ixu = "ClientTopicAliasMax";
        public const string ixv = "ServerTopicAliasMax";
        public const string ixy = "TopicAlias";
        public const string d = "MaximumQoS";
        public const string iya = "RetainAvailable";
        public const string iyb = "UserProperty";
        public const string Z = "MaximumPacketSize";
        public const string bM = "WildcardSubscriptionAvailable";
        public const string bb = "SubscriptionIdentifierAvailable";
        public const string bE = "SharedSubscriptionAvailable";
        /// <summary>
        /// Protocol name string written at the start of the CONNECT variable header.
        /// </summary>
        private const string ProtocolName = "MQTT";
        /// <summary>
        /// Category strings passed with log messages through H to the event sink.
        /// </summary>
        private const string LogCategoryInfo = "Info";
        private const string LogCategorySession = "Session";
        private const string LogCategoryRtorlelix = "Rtorlelix";
        private const string LogCategoryPacket = "Packet";

        /// <summary>
        /// 0 means disconnected, 1 means CONNECT has been sent and CONNACK is awaited, and 2 means
        /// an accepted CONNACK has arrived. Ay also requires the transport to be connected.
        /// </summary>
        private int connectionState;

        /// <summary>
        /// One of the SendState values. It is read by ti and kk and written by SendPacket and
        /// FlushPendingBytes.
        /// </summary>
        private int sendState;
        /// <summary>
        /// retain and duplicate are applied to the next publish only. B clears both after
        /// PerformAction returns normally.
        /// </summary>
        private bool retain;
        private bool duplicate;
        /// <summary>
        /// Taken from bit 0 of the CONNACK acknowledge flags. QZ reports it only while Ay() is
        /// true.
        /// </summary>
        private bool sessionPresent;
        /// <summary>
        /// lastReceiveTime and lastSendTime hold RBH.B() values. They are updated only while the
        /// keep-alive interval is positive, and kk compares them with AE() * 1000 to decide when to
        /// ping.
        /// </summary>
        private long lastReceiveTime;
        private long lastSendTime;
        /// <summary>
        /// Zero means no PINGREQ is outstanding. It is set when kk sends a PINGREQ and cleared when
        /// a PINGRESP (type 13) arrives, so at most one ping is in flight at a time.
        /// </summary>
        private long pingSentTime;
        /// <summary>
        /// autoRtorlelix is the user setting. canRtorlelix is runtime state: it is set after a
        /// successful connect and cleared by GO, WP and Rtorlelix. kk acts on a transport error
        /// only when both are true.
        /// </summary>
        private bool autoRtorlelix;
        private bool canRtorlelix;
        /// <summary>
        /// Written into CONNECT. dr refuses to change it unless connectionState is 0, so the value
        /// the server received and the value kk pings by stay the same.
        /// </summary>
        private int keepAliveInterval;
        /// <summary>
        /// Stands in for the base transport whenever useWebSocket is true. Every transport helper
        /// near the end of the class picks between the two.
        /// </summary>
        private RxB webSocket;
        private bool useWebSocket;
        /// <summary>
        /// Written into an MQTT 5 DISCONNECT, and overwritten with the code from a DISCONNECT the
        /// server sends.
        /// </summary>
        private int disconnectReasonCode;
        /// <summary>
        /// Attached to every MQTT 5 SUBSCRIBE or UNSUBSCRIBE built by CreateSubscriptionPacket.
        /// </summary>
        private int subscriptionIdentifier;
        /// <summary>
        /// Set only when the owner is an RfG. While it is null, every event method in this class
        /// does nothing.
        /// </summary>
        private RfG events;
        /// <summary>
        /// Receives events when cjn is set and RBR.X() returns something else. AQ then waits for
        /// it.
        /// </summary>
        private RxC dispatcher;
        /// <summary>
        /// GW appends raw bytes here. Bytes that Rfs.e does not yet turn into a packet stay for the
        /// next call.
        /// </summary>
        private RBV receiveBuffer = new RBV();
        /// <summary>
        /// Holds the unsent part of a packet after a send would have blocked. SendPacket and
        /// FlushPendingBytes must empty it before any new packet goes out, which keeps packets in
        /// order.
        /// </summary>
        private RBV pendingBytes = new RBV();
        /// <summary>
        /// outgoingMessages holds QoS 1 and QoS 2 publishes until PUBACK or PUBCOMP arrives.
        /// incomingMessages holds QoS 2 deliveries until PUBREL (QoS 1 entries are added and
        /// removed at once). subUnsubPackets holds SUBSCRIBE and UNSUBSCRIBE requests until SUBACK
        /// or UNSUBACK. extraPackets is only ever cleared, in tC.
        /// </summary>
        private RCi outgoingMessages = new RCi();
        private RCi incomingMessages = new RCi();
        private RCi subUnsubPackets = new RCi();
        private RCi extraPackets = new RCi();
        /// <summary>
        /// lastIncomingMessage is the most recently received PUBLISH and is the source for the
        /// IncomingUserProp settings. outgoingUserProperties stores the OutgoingUserProp settings
        /// that CreatePublishPacket copies onto each MQTT 5 publish.
        /// </summary>
        private Rxz lastIncomingMessage = new Rxz(false, 0, false, "", 0, RHH.kzw);
        private Rxz outgoingUserProperties = new Rxz(false, 0, false, "", 0, RHH.kzw);
        /// <summary>
        /// Next candidate packet id. NextPacketId keeps it between 1 and 65535 and wraps back to 1.
        /// </summary>
        private int nextPacketId = 1;
        /// <summary>
        /// Separator for the topic list given to Rfi, and for splitting topics when MQTT 5
        /// subscription options are built.
        /// </summary>
        private string topicDelimiter = ",";
        /// <summary>
        /// One-shot per-topic QoS list. T uses it instead of its qos argument when it is non-empty
        /// and clears it after PerformAction returns.
        /// </summary>
        private string topicQosArray = "";
        /// <summary>
        /// When non-empty, Df writes the session text to this file and AY reads it from here
        /// instead of using its argument.
        /// </summary>
        private string sessionStateFile = "";
        /// <summary>
        /// Multiplied by 1000 and compared with RBH.B() differences in kk. Zero turns republishing
        /// off, QZ turns negative values into 0, and it is never applied under MQTT 5.
        /// </summary>
        private int republishInterval = 60;
        /// <summary>
        /// Packet id of the last QoS 1 or QoS 2 publish, or -1 after a QoS 0 publish. QZ exposes it
        /// read-only.
        /// </summary>
        private int outgoingPacketId = -1;
        private string clientId = "";
        private string user = "";
        private string password = "";
        private string willTopic = "";
        private string willMessage = "";
        /// <summary>
        /// Starts with only FlagCleanSession set, so a clean session is the default.
        /// </summary>
        private int connectFlags = 2;
        private int protocolLevel = 4;
        /// <summary>
        /// Stored by B and forwarded through dt. SetTransportConnected also copies it to webSocket
        /// before each WebSocket connect.
        /// </summary>
        private string transportSetting = "";
        private string serverAddress = "";
        private RBP connectPropNames = new RBP();
        private RBP connectPropValues = new RBP();
        private RBP willPropNames = new RBP();
        private RBP willPropValues = new RBP();
        private RBP connAckPropNames = new RBP();
        private RBP connAckPropValues = new RBP();
        private RBP disconnectPropNames = new RBP();
        private RBP disconnectPropValues = new RBP();
        private RBP messagePropNames = new RBP();
        private RBP messagePropValues = new RBP();
        /// <summary>
        /// Per-topic MQTT 5 subscription option lists (retain as published, no local, retain
        /// handling). A list shorter than the topic list repeats its last entry.
        /// </summary>
        private string topicRapArray = "";
        private string topicNlArray = "";
        private string topicRhArray = "";

        /// <summary>
        /// Sets UTF-8 through RHH.D and port 1883 on the base class, so a new instance targets
        /// plain MQTT until the address or port is changed.
        /// </summary>
        public RxH(object owner, object context) : base(owner, context)
        {
            if (owner is RfG)
            {
                events = (RfG)(owner);
            }

            dispatcher = new RxC(this);
            webSocket = new RxB(this);
            ((RHH)this).D("UTF-8");
            hK(DefaultPort);
        }

        /// <summary>
        /// Both conditions are needed: the transport can be up while CONNACK is still awaited
        /// (state 1), and state 2 can outlive a transport that has dropped.
        /// </summary>
        public override bool Ay()
        {
            return connectionState == 2 && IsTransportConnected();
        }

        /// <summary>
        /// true connects to the stored address and port. false sends DISCONNECT only when
        /// connected, so it does nothing otherwise.
        /// </summary>
        public void Y(bool connect)
        {
            if (connect)
            {
                GO(f(), Be());
            }
            else
            {
                if (Ay())
                {
                    WP();
                }
            }
        }
        public string D()
        {
            return transportSetting;
        }

        /// <summary>
        /// Stores the value locally as well as passing it to dt, because a WebSocket connection
        /// gets it later from D() rather than from the base class.
        /// </summary>
        public void B(string value)
        {
            transportSetting = value;
            dt(value);
        }
        public void s(string address)
        {
            useWebSocket = address.ToLower(CultureInfo.InvariantCulture).StartsWith("ws://", StringComparison.Ordinal) || address.ToLower(CultureInfo.InvariantCulture).StartsWith("wss://", StringComparison.Ordinal);
            serverAddress = address;
        }

        public string f()
        {
            return serverAddress;
        }

        public string v()
        {
            return clientId;
        }

        public void J(string value)
        {
            clientId = value;
        }

        public override int AE()
        {
            return keepAliveInterval;
        }

        /// <summary>
        /// Throws 212 unless connectionState is 0. A value of 0 turns off the ping and timeout
        /// logic in kk.
        /// </summary>
        public override void dr(int value)
        {
            if (connectionState != 0)
            {
                throw new RBi(212, "Cannot change KeepAliveInterval when already connected.");
            }

            keepAliveInterval = value;
        }

        public string R()
        {
            return willTopic;
        }

        /// <summary>
        /// An empty or null topic clears the Will flag and the will topic; any other value sets the
        /// flag. CreattorleLixPacket relies on willTopic being empty exactly when no will is sent.
        /// </summary>
        public void R(string value)
        {
            if (connectionState != 0)
            {
                throw new RBi(212, "You cannot change WillTopic when already connected.");
            }

            if (value == null || value.Length == 0)
            {
                connectFlags = connectFlags & ~(FlagWill);
                willTopic = "";
            }
            else
            {
                connectFlags |= FlagWill;
                willTopic = value;
            }
        }

        /// <summary>
        /// The user name and password setters have no connection check. A change only reaches the
        /// server with the next CONNECT, which CreattorleLixPacket builds from these fields.
        /// </summary>
        public string K()
        {
            return password;
        }

        /// <summary>
        /// An empty or null value clears FlagPassword and stores "", which CreattorleLixPacket
        /// relies on when it decides whether to write a password.
        /// </summary>
        public void X(string value)
        {
            if (value == null || value.Length == 0)
            {
                connectFlags = connectFlags & ~(FlagPassword);
                password = "";
            }
            else
            {
                connectFlags |= FlagPassword;
                password = value;
            }
        }

        public string a()
        {
            return user;
        }

        /// <summary>
        /// Same rule as the password setter, using FlagUserName.
        /// </summary>
        public void D(string value)
        {
            if (value == null || value.Length == 0)
            {
                connectFlags = connectFlags & ~(FlagUserName);
                user = "";
            }
            else
            {
                connectFlags |= FlagUserName;
                user = value;
            }
        }

        public string w()
        {
            return willMessage;
        }

        /// <summary>
        /// Throws 212 once connected. The text is written only when willTopic is non-empty.
        /// </summary>
        public void U(string value)
        {
            if (connectionState != 0)
            {
                throw new RBi(212, "You cannot change WillMessage when already connected.");
            }

            willMessage = value;
        }

        /// <summary>
        /// Reads FlagCleanSession. CreattorleLixPacket under 3.1.1 requires a ClientId when this is
        /// false, and AY turns it off after a restore.
        /// </summary>
        public bool s()
        {
            return (connectFlags & FlagCleanSession) != 0;
        }

        public void n(bool value)
        {
            if (value)
            {
                connectFlags |= FlagCleanSession;
            }
            else
            {
                connectFlags = connectFlags & ~(FlagCleanSession);
            }
        }

        /// <summary>
        /// Reads FlagWillRetain. CreattorleLixPacket drops the bit when no will topic is set.
        /// </summary>
        public bool q()
        {
            return (connectFlags & FlagWillRetain) != 0;
        }

        public void p(bool value)
        {
            if (connectionState != 0)
            {
                throw new RBi(212, "You cannot change WillRetain when already connected.");
            }

            if (value)
            {
                connectFlags |= FlagWillRetain;
            }
            else
            {
                connectFlags = connectFlags & ~(FlagWillRetain);
            }
        }

        /// <summary>
        /// Extracts the two-bit will QoS field: flags 0x12 give (0x12 &amp; 24) &gt;&gt; 3 = 16
        /// &gt;&gt; 3 = 2.
        /// </summary>
        public int z()
        {
            return (connectFlags & FlagWillQos) >> 3;
        }

        /// <summary>
        /// Checks 0 to 2 first, then clears the field and writes the new value shifted by 3. For
        /// example, 1 sets bit value 8, and 0 leaves the field cleared.
        /// </summary>
        public void T(int value)
        {
            if (connectionState != 0)
            {
                throw new RBi(212, "You cannot change WillQoS when already connected.");
            }
            ValidateQos(value);

            connectFlags = connectFlags & ~(FlagWillQos);
            if (value > 0)
            {
                connectFlags |= (value << 3);
            }
        }

        /// <summary>
        /// DN, DD and DC return the live queue objects, so changes a caller makes are seen by
        /// HandlePacket, NextPacketId and Df.
        /// </summary>
        public RCi DN()
        {
            return subUnsubPackets;
        }

        public RCi DD()
        {
            return outgoingMessages;
        }

        public RCi DC()
        {
            return incomingMessages;
        }

        /// <summary>
        /// Ready only when the transport can send and no leftover bytes are waiting. Otherwise a
        /// new packet would first have to flush the tail of an earlier one.
        /// </summary>
        public override bool AO()
        {
            return IsTransportReadyToSend() && pendingBytes.T() == 0;
        }

        /// <summary>
        /// Maps level 4 to 0 and any other level, which can only be 5, to 1.
        /// </summary>
        public int DP()
        {
            return protocolLevel == ProtocolLevel311 ? 0 : 1;
        }
        /// <summary>
        /// Accepts only 0 and 1. Any other value throws 202 and leaves the current level unchanged.
        /// </summary>
        public void c(int version)
        {
            if (version == 0)
            {
                protocolLevel = ProtocolLevel311;
            }
            else if (version == 1)
            {
                protocolLevel = ProtocolLevel5;
            }
            else
            {
                throw new RBi(202, "Invalid MQTT version value. Valid version value is : MQTTv3 or MQTTv5");
            }
        }

        /// <summary>
        /// Every MQTT 5 branch in this class (properties, reason codes, limit checks, subscription
        /// options) tests this value.
        /// </summary>
        public bool DO()
        {
            return protocolLevel == ProtocolLevel5;
        }

        /// <summary>
        /// Named settings: each branch returns the current value as a string when config.T() is
        /// true, and otherwise stores the value read from config and falls to the final return "".
        /// </summary>
        protected internal override string QZ(RHB config)
        {
            if (config.w("ProtocolVersion"))
            {
                if (config.T())
                {
                    return protocolLevel.ToString() ?? "";
                }
            }
            else if (config.w("WillQoS"))
            {
                if (config.T())
                {
                    return z().ToString() ?? "";
                }

                T(config.D());
            }
            else if (config.w("WillRetain"))
            {
                if (config.T())
                {
                    return q().ToString() ?? "";
                }

                p(config.U());
            }
            else if (config.w("Retain"))
            {
                if (config.T())
                {
                    return retain.ToString() ?? "";
                }

                retain = config.U();
            }
            else if (config.w("Duplicate"))
            {
                if (config.T())
                {
                    return duplicate.ToString() ?? "";
                }

                duplicate = config.U();
            }
            else if (config.w("SessionPresent"))
            {
                // Outside a connection nothing is returned here, so the method ends with "".
                if (config.T() && Ay())
                {
                    return sessionPresent.ToString() ?? "";
                }
            }
            else if (config.w("TopicDelimiter"))
            {
                if (config.T())
                {
                    return topicDelimiter ?? "";
                }

                topicDelimiter = config.e();
            }
            else if (config.w("TopicQoSArray"))
            {
                if (config.T())
                {
                    return topicQosArray ?? "";
                }

                topicQosArray = config.e();
            }
            else if (config.w("LogLevel"))
            {
                if (config.T())
                {
                    return this.ty().ToString() ?? "";
                }

                this.kr(config.D());
            }
            else if (config.w("AutoRtorlelix"))
            {
                if (config.T())
                {
                    return autoRtorlelix.ToString() ?? "";
                }

                autoRtorlelix = config.U();
            }
            else if (config.w("SessionStateFile"))
            {
                if (config.T())
                {
                    return sessionStateFile ?? "";
                }

                sessionStateFile = config.e();
            }
            else if (config.w("RepublishInterval"))
            {
                if (config.T())
                {
                    return republishInterval.ToString() ?? "";
                }

                // Negative input is clamped, so -5 becomes 0 and turns republishing off.
                republishInterval = config.D();
                if (republishInterval < 0)
                {
                    republishInterval = 0;
                }
            }
            else if (config.w("SendCustomPacket"))
            {
                // Builds a packet from RHz.HC(config.w()) and sends it through SendPacket, so
                // leftover bytes are flushed first and MQTT 5 limit checks still apply. Nothing
                // happens when config.T() is true.
                if (!config.T())
                {
                    Rfs packet = new Rfs(RHz.HC(config.w()));
                    SendPacket(packet);
                }
            }
            else if (config.w("OutgoingPacketId") && config.T())
            {
                return outgoingPacketId.ToString() ?? "";
            }
            else if (config.w("ConnectProperties"))
            {
                if (config.T())
                {
                    return FormatProperties(connectPropNames, connectPropValues);
                }

                // ParseProperties clears both lists before adding to them, so each set replaces
                // the whole property set rather than merging with it.
                ParseProperties(config.e(), connectPropNames, connectPropValues);
            }
            else if (config.w("ConnAckProperties") && config.T())
            {
                return FormatProperties(connAckPropNames, connAckPropValues);
            }
            else if (config.w("DisconnectProperties"))
            {
                if (config.T())
                {
                    return FormatProperties(disconnectPropNames, disconnectPropValues);
                }

                ParseProperties(config.e(), disconnectPropNames, disconnectPropValues);
            }
            else if (config.w("DisconnectReasonCode"))
            {
                if (config.T())
                {
                    return disconnectReasonCode.ToString() ?? "";
                }

                disconnectReasonCode = config.D();
            }
            else if (config.w("WillProperties"))
            {
                if (config.T())
                {
                    return FormatProperties(willPropNames, willPropValues);
                }

                ParseProperties(config.e(), willPropNames, willPropValues);
            }
            else if (config.w("SubscriptionIdentifier"))
            {
                if (config.T())
                {
                    return subscriptionIdentifier.ToString() ?? "";
                }

                subscriptionIdentifier = config.D();
            }
            else if (config.w("TopicNLArray"))
            {
                if (config.T())
                {
                    return topicNlArray;
                }

                topicNlArray = config.e();
            }
            else if (config.w("TopicRAPArray"))
            {
                if (config.T())
                {
                    return topicRapArray;
                }

                topicRapArray = config.e();
            }
            else if (config.w("TopicRHArray"))
            {
                if (config.T())
                {
                    return topicRhArray;
                }

                topicRhArray = config.e();
            }
            else if (config.w("OutgoingMessageProperties"))
            {
                if (config.T())
                {
                    return FormatProperties(messagePropNames, messagePropValues);
                }

                ParseProperties(config.e(), messagePropNames, messagePropValues);
            }
            else if (config.w("ClientTopicAliasMax"))
            {
                if (config.T())
                {
                    // Kept in the CONNECT property list, so it is sent with the next connect. When
                    // no entry exists the value reported is "0".
                    int index = IndexOfProperty(connectPropNames, "ClientTopicAliasMax");
                    if (index < 0)
                    {
                        return "0";
                    }

                    return connectPropValues.L(index);
                }

                SetProperty(connectPropNames, connectPropValues, "ClientTopicAliasMax", config.D().ToString() ?? "");
            }
            else if (config.w("ServerTopicAliasMax"))
            {
                if (config.T())
                {
                    // Comes from the CONNACK list, where HandlePacket stores the server's
                    // TopicAliasMaximum under this name. Setting it only changes the local copy.
                    int index = IndexOfProperty(connAckPropNames, "ServerTopicAliasMax");
                    if (index < 0)
                    {
                        return "0";
                    }

                    return connAckPropValues.L(index);
                }

                SetProperty(connAckPropNames, connAckPropValues, "ServerTopicAliasMax", config.D().ToString() ?? "");
            }
            else if (config.w("ResponseTopic"))
            {
                if (config.T())
                {
                    // Stored among the outgoing message properties and applied to every MQTT 5
                    // publish until it is changed. When no entry exists "" is returned.
                    int index = IndexOfProperty(messagePropNames, "ResponseTopic");
                    if (index < 0)
                    {
                        return "";
                    }

                    return messagePropValues.L(index);
                }

                SetProperty(messagePropNames, messagePropValues, "ResponseTopic", config.e());
            }
            else if (config.w("SessionExpInterval"))
            {
                if (config.T())
                {
                    // A connect property, like ClientTopicAliasMax, but reports "" rather than "0"
                    // when no entry exists.
                    int index = IndexOfProperty(connectPropNames, "SessionExpInterval");
                    if (index < 0)
                    {
                        return "";
                    }

                    return connectPropValues.L(index);
                }

                SetProperty(connectPropNames, connectPropValues, "SessionExpInterval", config.D().ToString() ?? "");
            }
            else if (config.w("TopicAlias"))
            {
                if (config.T())
                {
                    // Stored among the outgoing message properties. Its presence is also what lets
                    // B skip topic validation.
                    int index = IndexOfProperty(messagePropNames, "TopicAlias");
                    if (index < 0)
                    {
                        return "0";
                    }

                    return messagePropValues.L(index);
                }

                SetProperty(messagePropNames, messagePropValues, "TopicAlias", config.D().ToString() ?? "");
            }
            else if (config.w("OutgoingUserPropCount"))
            {
                // Each OutgoingUserProp branch reads the stored lists into fresh RBP objects with
                // o. On a set it changes them and writes both back with p. The count branch passes
                // the same number to B on both lists so names and values stay the same length.
                RBP names = new RBP();
                RBP values = new RBP();
                outgoingUserProperties.o(names, values);
                if (config.T())
                {
                    return names.s().ToString() ?? "";
                }

                names.B(config.D());
                values.B(config.D());
                outgoingUserProperties.p(names, values);
            }
            else if (config.w("OutgoingUserPropName"))
            {
                RBP names = new RBP();
                RBP values = new RBP();
                outgoingUserProperties.o(names, values);
                if (config.T())
                {
                    return names.L(config.s());
                }

                // config.s() selects the entry. Only the names list changes, and both lists are
                // written back together.
                names.L(config.s(), config.e());
                outgoingUserProperties.p(names, values);
            }
            else if (config.w("OutgoingUserPropValue"))
            {
                RBP names = new RBP();
                RBP values = new RBP();
                outgoingUserProperties.o(names, values);
                if (config.T())
                {
                    return values.L(config.s());
                }

                values.L(config.s(), config.e());
                outgoingUserProperties.p(names, values);
            }
            else if (config.w("IncomingUserPropCount") && config.T())
            {
                // The incoming branches read from lastIncomingMessage, so they describe only the
                // most recently received PUBLISH.
                RBP names = new RBP();
                RBP values = new RBP();
                lastIncomingMessage.o(names, values);
                return names.s().ToString() ?? "";
            }
            else if (config.w("IncomingUserPropName") && config.T())
            {
                RBP names = new RBP();
                RBP values = new RBP();
                lastIncomingMessage.o(names, values);
                return names.L(config.s());
            }
            else if (config.w("IncomingUserPropValue") && config.T())
            {
                RBP names = new RBP();
                RBP values = new RBP();
                lastIncomingMessage.o(names, values);
                return values.L(config.s());
            }
            else
            {
                // Any other name goes to the active transport, so transport settings reach
                // whichever object carries the connection.
                if (useWebSocket)
                {
                    return webSocket.QZ(config);
                }

                return base.QZ(config);
            }

            return "";
        }

        /// <summary>
        /// Resets everything to construction defaults, including queues and property lists, and
        /// then clears runtime state through ResetState. webSocket is replaced, so settings made on
        /// the old object are lost.
        /// </summary>
        public override void tC()
        {
            base.tC();
            connectFlags = FlagCleanSession;
            keepAliveInterval = 0;
            protocolLevel = ProtocolLevel311;
            clientId = "";
            user = "";
            password = "";
            willTopic = "";
            willMessage = "";
            nextPacketId = 1;
            retain = false;
            duplicate = false;
            topicDelimiter = ",";
            topicQosArray = "";
            outgoingMessages.Clear();
            incomingMessages.Clear();
            subUnsubPackets.Clear();
            extraPackets.Clear();
            autoRtorlelix = false;
            sessionStateFile = "";
            useWebSocket = false;
            webSocket = new RxB(this);
            republishInterval = 60;
            transportSetting = "";
            serverAddress = "";
            ((RHH)this).D("UTF-8");
            outgoingPacketId = -1;
            hK(DefaultPort);
            connectPropNames.e();
            connectPropValues.e();
            willPropNames.e();
            willPropValues.e();
            connAckPropNames.e();
            connAckPropValues.e();
            disconnectPropNames.e();
            disconnectPropValues.e();
            messagePropNames.e();
            messagePropValues.e();
            disconnectReasonCode = 0;
            subscriptionIdentifier = 0;
            topicRapArray = "";
            topicNlArray = "";
            topicRhArray = "";
            ResetState();
        }
        /// <summary>
        /// Clears per-connection runtime state only; the configuration and message queues are kept,
        /// so a rtorlelix can resend unfinished messages.
        /// </summary>
        private void ResetState()
        {
            sessionPresent = false;
            connectionState = 0;
            receiveBuffer.B();
            lastReceiveTime = 0;
            lastSendTime = 0;
            pingSentTime = 0;
            canRtorlelix = false;
            pendingBytes.B();
            sendState = SendStateIdle;
        }
        /// <summary>
        /// Holds the lock while it disconnects, so no packet handling runs in between. An RBi from
        /// the disconnect is ignored so that tk() still runs.
        /// </summary>
        public override void tQ()
        {
            lock (((RHH)this).r)
            {
                try
                {
                    Y(false);
                }
                catch (RBi)
                {
                }

                tk();
            }
        }
        public override void GO(string address, int port)
        {
            // canRtorlelix is cleared here and set again only after a successful CONNACK, so a
            // failed first connect never triggers auto-rtorlelix.
            canRtorlelix = false;
            s(address);
            hK(port);
            PerformAction(ActionConnect, CreattorleLixPacket());
        }
        /// <summary>
        /// Clears canRtorlelix before disconnecting, so an error that follows a deliberate
        /// disconnect is not turned into a rtorlelix by kk.
        /// </summary>
        public override void WP()
        {
            canRtorlelix = false;
            PerformAction(ActionDisconnect, CreateDisconnectPacket());
        }
        /// <summary>
        /// The one-shot QoS list is cleared only after PerformAction returns. If it throws, the
        /// list stays set for the next call.
        /// </summary>
        public void T(string topics, int qos)
        {
            string qosList = topicQosArray.Length > 0 ? topicQosArray : qos.ToString() ?? "";
            Rfs packet = CreateSubscriptionPacket(8, topics, qosList);
            PerformAction(ActionSubscribe, packet);
            topicQosArray = "";
        }
        /// <summary>
        /// Type 10 (UNSUBSCRIBE) carries no QoS list, so an empty string is passed.
        /// </summary>
        public void z(string topics)
        {
            Rfs packet = CreateSubscriptionPacket(10, topics, "");
            PerformAction(ActionUnsubscribe, packet);
        }
        /// <summary>
        /// Converts the text with RHz.Hr and publishes the resulting bytes through the byte[]
        /// overload.
        /// </summary>
        public void D(string topic, int qos, string message)
        {
            B(topic, qos, RHz.Hr(message));
        }
        public void B(string topic, int qos, byte[] payload)
        {
            // Topic checks are skipped only when RHz.Lx(topic) holds and
            // messagePropNames.J("TopicAlias") is not negative.
            if (!RHz.Lx(topic) || messagePropNames.J("TopicAlias") < 0)
            {
                ValidateTopicName(topic);
            }

            // The QoS is checked before CreatePublishPacket runs, so an invalid value never takes
            // a packet id from NextPacketId.
            ValidateQos(qos);
            Rfs packet = CreatePublishPacket(topic, qos, payload);
            PerformAction(ActionPublish, packet);
            // retain and duplicate are reset only after a normal return. After an exception they
            // still apply to the next publish.
            duplicate = false;
            retain = false;
        }
        /// <summary>
        /// Writes each queued message as one line, "STATE_NAME|encoded", ending with RHH.d. When
        /// incoming entries exist, a " \r\n" line separates the two groups. Only the text building
        /// is under the lock; file output happens after it is released.
        /// </summary>
        public string Df()
        {
            RBx builder = new RBx();
            LogSession("Saving session data...", LogCategorySession);
            lock (((RHH)this).r)
            {
                LogVerbose("Outgoing messages count: " + outgoingMessages.T().ToString(), LogCategorySession);
                for (int index = 0; index < outgoingMessages.T(); index++)
                {
                    Rxz message = (Rxz)(outgoingMessages.s(index));
                    builder.f(MessageStateNames[message.X()] + "|" + RHz.Hg(message.EH()) + RHH.d);
                }
                if (incomingMessages.T() > 0)
                {
                    builder.f(" \r\n");
                }
                LogVerbose("Incoming messages count: " + incomingMessages.T().ToString(), LogCategorySession);
                for (int index = 0; index < incomingMessages.T(); index++)
                {
                    Rxz message = (Rxz)(incomingMessages.s(index));
                    // Incoming entries whose K() equals 1 are left out of the saved text.
                    if (message.K() != 1)
                    {
                        builder.f(MessageStateNames[message.X()] + "|" + RHz.Hg(message.EH()) + RHH.d);
                    }
                }
            }
            // The text is both written to the file and returned. An IOException becomes an RBi
            // with code RHH.X, and errors on close are ignored.
            if (sessionStateFile.Length > 0)
            {
                LogSession("Saving session data to file '" + sessionStateFile + "'...", LogCategorySession);
                RCB writer = null;
                try
                {
                    writer = new RCB(sessionStateFile);
                    writer.PC(builder.X());
                    writer.AV();
                }
                catch (System.IO.IOException ex)
                {
                    throw new RBi(RHH.X, "Failed to save session data to file '" + sessionStateFile + "': " + RBi.U(ex));
                }
                finally
                {
                    if (writer != null)
                    {
                        try
                        {
                            writer.tG();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            LogSession("Successfully saved session data.", LogCategorySession);
            return builder.f();
        }
        /// <summary>
        /// When sessionStateFile is set, the file contents replace the data argument completely.
        /// Each non-blank line is split on "|", its state name is looked up, and the decoded packet
        /// goes to the outgoing queue (states 0 to 4) or the incoming queue (states 5 to 9).
        /// </summary>
        public void AY(string data)
        {
            if (sessionStateFile.Length > 0)
            {
                LogSession("Restoring session data from file '" + sessionStateFile + "'...", LogCategorySession);
                RCH reader = null;
                try
                {
                    reader = new RCH(sessionStateFile);
                    byte[] bytes = new byte[reader.tS()];
                    reader.EF(bytes, 0, bytes.Length);
                    data = RHz.HD(bytes);
                }
                catch (System.IO.IOException ex)
                {
                    throw new RBi(RHH.X, "Failed to restore session data from file '" + sessionStateFile + "': " + RBi.U(ex));
                }
                finally
                {
                    if (reader != null)
                    {
                        try
                        {
                            reader.tG();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            else
            {
                LogSession("Restoring session data...", LogCategorySession);
            }
            Rxz message = null;
            try
            {
                string[] lines = RHz.IJ(data, RHH.d);
                for (int index = 0; index < lines.Length; index++)
                {
                    if (lines[index].Trim().Length != 0)
                    {
                        string[] parts = RHz.IJ(lines[index], "|");
                        // A line with fewer than two parts, an unknown state name or a packet that
                        // cannot be decoded throws j. The catch below rewrites every RBi as the
                        // same generic message, and entries added before the failing line stay
                        // queued.
                        if (parts.Length < 2)
                        {
                            throw new RBi(j, "The state data entry is malformed.");
                        }
                        string stateName = parts[0].Trim();
                        string encoded = parts[1].Trim();
                        int state = FindMessageState(stateName);
                        if (state == -1)
                        {
                            throw new RBi(j, "The message state is invalid.");
                        }
                        message = (Rxz)(Rfs.e(new RBV(RHz.HC(encoded))));
                        if (message == null)
                        {
                            throw new RBi(j, "The message data is malformed.");
                        }
                        // The saved state overrides whatever state the decoded packet carried, so
                        // ResendMessage later resends by the saved step.
                        message.X(state);
                        if (state >= 0 && state <= 4)
                        {
                            outgoingMessages.Add(message);
                        }
                        else
                        {
                            incomingMessages.Add(message);
                        }
                    }
                }
            }
            catch (RBi)
            {
                throw new RBi(j, "The message data is malformed.");
            }
            // Clean session is turned off so the next CONNECT asks the server to keep the session
            // the restored queues belong to.
            n(false);
            LogSession("Successfully restored session data.", LogCategorySession);
        }
        /// <summary>
        /// Swaps only the default ports: sK() true with 1883 gives 8883, sK() false with 8883 gives
        /// 1883, and any other port, such as 1884, is left as it is.
        /// </summary>
        public override void tx()
        {
            if (sK() && Be() == DefaultPort)
            {
                hK(DefaultSecurePort);
            }

            if (!sK() && Be() == DefaultSecurePort)
            {
                hK(DefaultPort);
            }
        }
        /// <summary>
        /// Appends the new bytes and handles every complete packet now in receiveBuffer. A packet
        /// that is only partly received waits for later data.
        /// </summary>
        public override void GW(byte[] data, bool isFinal)
        {
            receiveBuffer.U(data);
            Rfs packet = null;
            while ((packet = Rfs.e(receiveBuffer)) != null)
            {
                HandlePacket(packet);
            }
        }
        /// <summary>
        /// An OK notification is dropped while Ay() is false. PerformAction calls this only after
        /// the CONNACK has made Ay() true, so the real connect event still goes through.
        /// </summary>
        public override void mj(int code, string description)
        {
            if (events != null)
            {
                if (code == 0 && description.Equals("OK") && !Ay())
                {
                    return;
                }

                events.yj(code, description);
            }
        }
        /// <summary>
        /// Only the message, code and description are forwarded; extra is not used.
        /// </summary>
        public override void yH(string message, int code, string description, string extra)
        {
            if (events != null)
            {
                events.WV(message, code, description);
            }
        }
        /// <summary>
        /// Clears runtime state before notifying, while the message queues survive for a later
        /// resend.
        /// </summary>
        public override void mZ(int code, string description)
        {
            ResetState();
            if (events != null)
            {
                events.yZ(code, description);
            }
        }
        public override void FG(int code, string description)
        {
            if (events != null)
            {
                events.rl(code, description);
            }
        }
        /// <summary>
        /// With leftover bytes present, this only moves Partial to Retry so that kk flushes under
        /// the lock. With nothing pending, it passes the notice on to events.b(). kk calls it after
        /// a successful flush so the owner still gets the notice.
        /// </summary>
        public override void ti()
        {
            if (pendingBytes.T() > 0)
            {
                if (sendState == SendStatePartial)
                {
                    sendState = SendStateRetry;
                }
            }
            else
            {
                if (events != null)
                {
                    events.b();
                }
            }
        }
        public override void H(int level, string message, string category)
        {
            if (events != null)
            {
                events.Wu(level, message, category);
            }
        }
        /// <summary>
        /// Event routing that L, o, h, f and q share: when cjn is set and RBR.X() returns something
        /// else, the event goes to dispatcher and AQ waits. Otherwise it goes directly to events,
        /// or nowhere if events is null.
        /// </summary>
        public void L(int packetId, string topic, int qos, byte[] payload, bool isRetained, bool isDuplicate)
        {
            if (cjn != null && RBR.X() != cjn)
            {
                dispatcher.L(packetId, topic, qos, payload, isRetained, isDuplicate);
                AQ();
            }
            else if (events != null)
            {
                events.CE(packetId, topic, qos, payload, isRetained, isDuplicate);
            }
        }
        /// <summary>
        /// Called once per topic after SUBACK, with the QoS the request asked for and the server's
        /// reason code.
        /// </summary>
        public void o(string topic, int qos, int reasonCode)
        {
            if (cjn != null && RBR.X() != cjn)
            {
                dispatcher.g(topic, qos, reasonCode);
                AQ();
            }
            else if (events != null)
            {
                events.Wx(topic, qos, reasonCode);
            }
        }
        /// <summary>
        /// Called per topic after an MQTT 5 UNSUBACK, or once with request.e() and code 0 under
        /// 3.1.1.
        /// </summary>
        public void h(string topic, int reasonCode)
        {
            if (cjn != null && RBR.X() != cjn)
            {
                dispatcher.h(topic, reasonCode);
                AQ();
            }
            else if (events != null)
            {
                events.rC(topic, reasonCode);
            }
        }
        /// <summary>
        /// direction is 0 for outgoing messages and 1 for incoming ones. index is the queue
        /// position before the entry is removed.
        /// </summary>
        public void f(int packetId, int direction, int index, int reasonCode)
        {
            if (cjn != null && RBR.X() != cjn)
            {
                dispatcher.Y(packetId, direction, index, reasonCode);
                AQ();
            }
            else if (events != null)
            {
                events.WC(packetId, direction, index, reasonCode);
            }
        }
        /// <summary>
        /// Reports a finished outgoing publish: right away with id -1 for QoS 0, or after PUBACK or
        /// PUBCOMP for QoS 1 and 2.
        /// </summary>
        public void q(int packetId, string topic, int qos, byte[] payload, bool isRetained, bool isDuplicate)
        {
            if (cjn != null && RBR.X() != cjn)
            {
                dispatcher.J(packetId, topic, qos, payload, isRetained, isDuplicate);
                AQ();
            }
            else if (events != null)
            {
                events.CQ(packetId, topic, qos, payload, isRetained, isDuplicate);
            }
        }
        /// <summary>
        /// Called with the lock held. It calls RBR.s on the lock object and then calls RBR.f with
        /// 20 repeatedly until lan is set or dispatcher.a() is true.
        /// </summary>
        protected internal override void AQ()
        {
            RBR.s(((RHH)this).r);
            while (lan == null && !dispatcher.a())
            {
                RBR.f(((RHH)this).r, 20);
            }
        }

        /// <summary>
        /// A transport error is turned into a rtorlelix only after a successful connect and with
        /// AutoRtorlelix on; otherwise it propagates to the caller.
        /// </summary>
        internal override void kk(int timeout)
        {
            // Transport processing runs first. GW and HandlePacket may run inside it and change
            // state that the keep-alive section below reads.
            try
            {
                ProcessTransport(timeout);
            }
            catch (RBi ex)
            {
                if (canRtorlelix && autoRtorlelix)
                {
                    FG(ex.U(), ex.T());
                    Rtorlelix();
                }
                else
                {
                    throw ex;
                }
            }
            finally
            {
                // When RBR.X() returns cjn, dispatcher.Y() runs after every pass, including passes
                // that throw.
                if (RBR.X() == cjn)
                {
                    dispatcher.Y();
                }
            }
            lock (((RHH)this).r)
            {
                // Retrying, pinging and republishing happen only while connected and under the
                // same lock that SendPacket uses.
                if (Ay())
                {
                    bool sendFailed = false;
                    // A flush failure is caught and only marks sendFailed, so this pass skips
                    // pinging and republishing. Whatever is still unsent stays in pendingBytes for
                    // the next Retry.
                    if (sendState == SendStateRetry)
                    {
                        try
                        {
                            FlushPendingBytes();
                        }
                        catch (Exception)
                        {
                            sendFailed = true;
                        }
                        if (!sendFailed)
                        {
                            ti();
                            sendState = SendStateIdle;
                        }
                    }
                    if (AE() > 0 && !sendFailed)
                    {
                        long now = RBH.B();
                        // A PINGREQ (type 12) is sent, with no ping outstanding, when nothing has
                        // been received or nothing has been sent for the keep-alive interval. For
                        // example, with keep-alive 30 the limit is 30000 ms.
                        if (pingSentTime == 0 && (now - lastReceiveTime > AE() * 1000 || now - lastSendTime > AE() * 1000))
                        {
                            SendPacket(new Rfs(12));
                            pingSentTime = now;
                        }

                        // When no PINGRESP has cleared pingSentTime within AE() * 1000, the client
                        // disconnects and throws 201. This throw happens after the try and catch
                        // above, so it is never turned into a rtorlelix.
                        if (pingSentTime > 0 && now - pingSentTime > AE() * 1000)
                        {
                            WP();
                            throw new RBi(201, "MQTT server failed to send PINGRESP within " + AE().ToString() + " seconds.");
                        }
                    }
                    // Applies only under 3.1.1. With interval 60 and RBH.B() at 1,000,000 the
                    // threshold is 940,000, so a queued message whose I() is 930,000 is resent and
                    // one at 950,000 is not. ResendMessage acts only on states 0, 1 and 3.
                    if (republishInterval > 0 && !sendFailed && !DO())
                    {
                        long threshold = RBH.B() - republishInterval * 1000;
                        for (int index = 0; index < outgoingMessages.T(); index++)
                        {
                            Rxz message = (Rxz)(outgoingMessages.s(index));
                            if (threshold > message.I())
                            {
                                ResendMessage(message, "RepublishInterval expired: ");
                            }
                        }
                    }
                }
            }
        }
        private void PerformAction(int action, Rfs packet)
        {
            // The whole operation, including any wait for acknowledgements, runs under the lock.
            // PrepareTransport runs before every action.
            lock (((RHH)this).r)
            {
                PrepareTransport();
                switch (action)
                {
                    case ActionConnect:
                        // A second connect while in state 2 throws 104. State 1 is not checked
                        // here.
                        if (connectionState == 2)
                        {
                            throw new RBi(104, "Already connected. To rtorlelix, close the current connection first.");
                        }
                        // The caller's timeout is saved, Wx() overrides it when positive, and 60
                        // is used when it is 0. The finally block restores the saved value whether
                        // or not the connect succeeds.
                        int previousTimeout = tO();
                        if (this.Wx() > 0)
                        {
                            kO(this.Wx());
                        }
                        else if (tO() == 0)
                        {
                            kO(DefaultTimeout);
                        }
                        try
                        {
                            // Opens the transport, moves to state 1 and sends CONNECT, then pumps
                            // p() until HandlePacket has accepted the CONNACK and set state 2. If
                            // the transport drops first, 1120 is thrown.
                            SetTransportConnected(true);
                            connectionState = 1;
                            SendPacket(packet);
                            while (!Ay())
                            {
                                p();
                                if (!IsTransportConnected())
                                {
                                    throw new RBi(1120, "Connection dropped by remote host.");
                                }
                            }
                            yH("Connected to MQTT server.", 0, "OK", "");
                            mj(0, "OK");
                            // canRtorlelix becomes true only at this point. The outgoing queue,
                            // which may hold restored or unfinished messages, is then resent, and
                            // the wait lasts until that queue is empty.
                            canRtorlelix = true;
                            kO(previousTimeout);
                            ResendOutgoingMessages();
                        }
                        catch (RBi ex)
                        {
                            // Any RBi during connect returns to state 0, raises the disconnected
                            // event and is rethrown.
                            connectionState = 0;
                            yH("Disconnected from MQTT server.", ex.U(), ex.T(), "");
                            throw ex;
                        }
                        finally
                        {
                            kO(previousTimeout);
                        }
                        break;
                    case ActionDisconnect:
                        // A disconnect while not connected does nothing. Otherwise DISCONNECT is
                        // sent before the transport is closed.
                        if (Ay())
                        {
                            SendPacket(packet);
                            SetTransportConnected(false);
                            connectionState = 0;
                            yH("Disconnected from MQTT server.", 0, "OK", "");
                        }

                        break;
                    case ActionPublish:
                        if (!Ay())
                        {
                            throw new RBi(1117, "Action impossible while not connected.");
                        }

                        SendPacket(packet);
                        // A QoS 1 or 2 publish is queued only after it has been sent, with state 1
                        // (OUTGOING_WAIT_PUBREC) for QoS 2 or 0 (OUTGOING_WAIT_PUBACK) for QoS 1.
                        // When tO() is positive the call waits until the entire outgoing queue is
                        // empty, not only this message.
                        if (packet.K() > 0)
                        {
                            ((Rxz)(packet)).X(packet.K() == 2 ? 1 : 0);
                            outgoingMessages.Add(packet);
                            outgoingPacketId = packet.w();
                            if (tO() > 0)
                            {
                                while (outgoingMessages.T() > 0)
                                {
                                    p();
                                }

                                return;
                            }
                        }
                        else
                        {
                            // QoS 0 needs no acknowledgement, so completion is reported at once
                            // with packet id -1.
                            Rxz message = (Rxz)(packet);
                            outgoingPacketId = -1;
                            q(-1, message.f(), message.K(), message.w(), message.o(), message.c());
                        }

                        break;
                    case ActionSubscribe:
                        if (!Ay())
                        {
                            throw new RBi(1117, "Action impossible while not connected.");
                        }

                        // Queued only after sending. When tO() is positive the wait lasts until
                        // every pending subscribe and unsubscribe is acknowledged.
                        SendPacket(packet);
                        subUnsubPackets.Add(packet);
                        if (tO() > 0)
                        {
                            while (subUnsubPackets.T() > 0)
                            {
                                p();
                            }

                            return;
                        }

                        break;
                    case ActionUnsubscribe:
                        if (!Ay())
                        {
                            throw new RBi(1117, "Action impossible while not connected.");
                        }

                        SendPacket(packet);
                        subUnsubPackets.Add(packet);
                        if (tO() > 0)
                        {
                            while (subUnsubPackets.T() > 0)
                            {
                                p();
                            }
                        }

                        break;
                }
            }
        }
        /// <summary>
        /// Leftover bytes are flushed before anything else. If that flush would block,
        /// FlushPendingBytes throws and this packet is not sent, so it cannot overtake the earlier
        /// tail.
        /// </summary>
        private void SendPacket(Rfs packet)
        {
            lock (((RHH)this).r)
            {
                if (pendingBytes.T() > 0)
                {
                    FlushPendingBytes();
                }
                // Under MQTT 5 every outgoing packet, acknowledgements and pings included, is
                // checked against the limits the server sent in CONNACK.
                if (DO())
                {
                    CheckServerLimits(packet);
                }
                try
                {
                    SendBytes(packet.EH());
                }
                catch (RBi ex)
                {
                    // Code 135 with some bytes already written is kept as a partial send: the
                    // packet bytes and the count sent go into pendingBytes and sendState becomes
                    // Partial. Code 135 with nothing written, and every other error, is rethrown.
                    if (ex.U() == 135 && GetBytesSent() > 0)
                    {
                        pendingBytes.X(packet.EH(), GetBytesSent(), packet.EH().Length);
                        LogInfo("TCP would block. " + GetBytesSent().ToString() + " out of " + packet.EH().Length.ToString() + " bytes sent successfully.");
                        sendState = SendStatePartial;
                    }
                    else
                    {
                        LogVerbose("Failed to send packet.", LogCategoryPacket);
                        throw ex;
                    }
                }
                // Updated even after a partial send, which counts as activity for the keep-alive
                // test in kk.
                if (AE() > 0)
                {
                    lastSendTime = RBH.B();
                }

                LogPacket(packet, true);
            }
        }
        private void HandlePacket(Rfs packet)
        {
            // The receive time is recorded before the lock is taken, so any received packet, even
            // one that fails later, counts as activity for the keep-alive test.
            if (AE() > 0)
            {
                lastReceiveTime = RBH.B();
            }

            LogPacket(packet, false);
            lock (((RHH)this).r)
            {
                try
                {
                    // Under MQTT 5 the client's own CONNECT limits are checked first, so a packet
                    // over those limits is never processed.
                    if (DO())
                    {
                        CheckClientLimits(packet);
                    }

                    int packetType = packet.D();
                    switch (packetType)
                    {
                        // CONNACK (type 2) is accepted only in state 1. Bit 0 of the first q()
                        // value is the session-present flag and the low byte of the next is the
                        // return code. Any nonzero code returns to state 0 and throws with the 5.0
                        // or 3.1.1 description.
                        case 2:
                            if (connectionState == 1)
                            {
                                sessionPresent = ((packet.q() & 1) == 1);
                                int returnCode = packet.q() & 0xFF;
                                if (returnCode != 0)
                                {
                                    connectionState = 0;
                                    throw new RBi(ivk, DO() ? Az(returnCode) : DescribeConnAckCode(returnCode));
                                }

                                // The CONNACK properties are appended to the stored lists. The
                                // server's alias maximum is renamed to ServerTopicAliasMax, and an
                                // assigned client id is adopted only when none was configured.
                                if (DO())
                                {
                                    int propertiesLength = packet.DC();
                                    I(packet.q(propertiesLength), connAckPropNames, connAckPropValues);
                                    int aliasIndex = IndexOfProperty(connAckPropNames, "TopicAliasMaximum");
                                    if (aliasIndex >= 0)
                                    {
                                        connAckPropNames.L(aliasIndex, "ServerTopicAliasMax");
                                    }

                                    if (clientId.Length == 0 && connAckPropNames.J(k) >= 0)
                                    {
                                        clientId = connAckPropValues.L(connAckPropNames.J(k));
                                    }
                                }

                                connectionState = 2;
                            }
                            else
                            {
                                throw new RBi(ivk, "Already connected, but received a CONNACK packet.");
                            }
                            break;
                        // PUBACK (type 4) matches a QoS 1 entry by packet id. An unknown id is
                        // only reported through FG and the method returns, without the RBR.s call
                        // at the end.
                        case 4:
                            {
                                int index = IndexOfPacket(outgoingMessages, packet.w());
                                if (index < 0)
                                {
                                    FG(ivk, "No unacknowledged packet found in OutgoingMessages queue with Id '" + packet.w().ToString() + "'.");
                                    return;
                                }
                                Rxz message = (Rxz)(outgoingMessages.s(index));
                                if (message.K() != 1)
                                {
                                    throw new RBi(ivk, "Sent a PUBLISH packet with QoS=2, but received a PUBACK packet.");
                                }
                                int reasonCode = 0;
                                // Under MQTT 5 a reason code is read only when packet.a() exceeds
                                // 2. Code 16 is reported through FG and still counts as success.
                                // Codes of 0x80 and above throw only when tO() is positive;
                                // otherwise the message completes with that code.
                                if (DO())
                                {
                                    if (packet.a() > 2)
                                    {
                                        packet.DN();
                                        reasonCode = packet.q() & 0xFF;
                                        if (reasonCode == 16)
                                        {
                                            FG(reasonCode, YA(reasonCode));
                                        }

                                        if (reasonCode >= 0x80 && tO() > 0)
                                        {
                                            throw new RBi(ivk, YA(reasonCode));
                                        }
                                    }
                                }
                                f(((Rfs)message).w(), 0, index, reasonCode);
                                outgoingMessages.ky(index);
                                q(((Rfs)message).w(), message.f(), message.K(), message.w(), message.o(), message.c());
                            }
                            break;
                        // PUBREC (type 5) is valid only for a QoS 2 entry. Under MQTT 5 a failure
                        // code either throws (tO() positive) or is reported through f, and the
                        // entry then stays queued.
                        case 5:
                            {
                                int index = IndexOfPacket(outgoingMessages, packet.w());
                                if (index < 0)
                                {
                                    FG(ivk, "No unacknowledged packet found in OutgoingMessages queue with Id '" + packet.w().ToString() + "'.");
                                    return;
                                }
                                Rxz message = (Rxz)(outgoingMessages.s(index));
                                if (message.K() != 2)
                                {
                                    throw new RBi(ivk, "Sent a PUBLISH packet with QoS=1, but received a PUBREC packet.");
                                }
                                if (DO())
                                {
                                    if (packet.a() > 2)
                                    {
                                        packet.DN();
                                        int reasonCode = packet.q() & 0xFF;
                                        if (reasonCode == 16)
                                        {
                                            FG(reasonCode, YA(reasonCode));
                                        }

                                        if (reasonCode >= 0x80)
                                        {
                                            if (tO() > 0)
                                            {
                                                throw new RBi(ivk, YA(reasonCode));
                                            }
                                            f(((Rfs)message).w(), 0, index, reasonCode);
                                            return;
                                        }
                                    }
                                }
                                // The state moves to 2 (OUTGOING_SEND_PUBREL), PUBREL (type 6) is
                                // sent, and the state moves to 3 (OUTGOING_WAIT_PUBCOMP), which is
                                // the state ResendMessage resends PUBREL for.
                                message.X(2);
                                SendPacket(CreateAckPacket(6, ((Rfs)message).w()));
                                message.X(3);
                            }
                            break;
                        // PUBCOMP (type 7) ends the QoS 2 exchange. The entry is reported, removed
                        // and announced as complete, the same way a PUBACK is handled.
                        case 7:
                            {
                                int index = IndexOfPacket(outgoingMessages, packet.w());
                                if (index < 0)
                                {
                                    FG(ivk, "No unacknowledged packet found in OutgoingMessages queue with Id '" + packet.w().ToString() + "'.");
                                    return;
                                }
                                Rxz message = (Rxz)(outgoingMessages.s(index));
                                if (message.K() != 2)
                                {
                                    throw new RBi(ivk, "Sent a PUBLISH packet with QoS=1, but received a PUBCOMP packet.");
                                }
                                int reasonCode = 0;
                                if (DO())
                                {
                                    if (packet.a() > 2)
                                    {
                                        packet.DN();
                                        reasonCode = packet.q() & 0xFF;
                                        if (reasonCode >= 0x80 && tO() > 0)
                                        {
                                            throw new RBi(ivk, YA(reasonCode));
                                        }
                                    }
                                }
                                f(((Rfs)message).w(), 0, index, reasonCode);
                                outgoingMessages.ky(index);
                                q(((Rfs)message).w(), message.f(), message.K(), message.w(), message.o(), message.c());
                                break;
                            }
                        // SUBACK (type 9) must match a queued request, otherwise it throws.
                        // request.h(packet) supplies per-topic reason codes, and o is called for
                        // each topic before the request is removed.
                        case 9:
                            {
                                int index = IndexOfPacket(subUnsubPackets, packet.w());
                                if (index < 0)
                                {
                                    throw new RBi(ivk, "No unacknowledged packet found in SubUnsubPackets queue with Id '" + packet.w().ToString() + "'.");
                                }
                                Rfi request = (Rfi)(subUnsubPackets.s(index));
                                request.h(packet);
                                string[] topics = request.w();
                                int[] qosLevels = request.I();
                                byte[] reasonCodes = request.p();
                                for (int topicIndex = 0; topicIndex < reasonCodes.Length; topicIndex++)
                                {
                                    if (DO())
                                    {
                                        if ((reasonCodes[topicIndex] & 0xFF) >= 0x80 && tO() > 0)
                                        {
                                            throw new RBi(ivk, "Error occurs for topic " + topics[topicIndex] + ": " + DescribeSubAckCode(reasonCodes[topicIndex]));
                                        }
                                    }

                                    o(topics[topicIndex], qosLevels[topicIndex], reasonCodes[topicIndex]);
                                }
                                subUnsubPackets.ky(index);
                                break;
                            }
                        // UNSUBACK (type 11): MQTT 5 reports each topic with its own reason code,
                        // while 3.1.1 makes one call with request.e() and code 0.
                        case 11:
                            {
                                int index = IndexOfPacket(subUnsubPackets, packet.w());
                                if (index < 0)
                                {
                                    throw new RBi(ivk, "No unacknowledged packet found in SubUnsubPackets queue with Id '" + packet.w().ToString() + "'.");
                                }
                                if (DO())
                                {
                                    Rfi request = (Rfi)(subUnsubPackets.s(index));
                                    request.p(packet);
                                    string[] topics = request.w();
                                    byte[] reasonCodes = request.p();
                                    for (int topicIndex = 0; topicIndex < reasonCodes.Length; topicIndex++)
                                    {
                                        if ((reasonCodes[topicIndex] & 0xFF) >= 0x80 && tO() > 0)
                                        {
                                            throw new RBi(ivk, "Error occurs for topic " + topics[topicIndex] + ": " + DescribeSubAckCode(reasonCodes[topicIndex]));
                                        }

                                        h(topics[topicIndex], reasonCodes[topicIndex]);
                                    }
                                }
                                else
                                {
                                    h(((Rfi)(subUnsubPackets.s(index))).e(), 0);
                                }
                                subUnsubPackets.ky(index);
                                break;
                            }
                        // Incoming PUBLISH (type 3). Under MQTT 5 its properties are decoded onto
                        // the message before it becomes lastIncomingMessage.
                        case 3:
                            {
                                Rxz message = (Rxz)(packet);
                                if (DO())
                                {
                                    message.K(true);
                                    int propertiesLength = message.DC();
                                    RBP names = new RBP();
                                    RBP values = new RBP();
                                    I(message.q(propertiesLength), names, values);
                                    message.B(names, values);
                                }
                                lastIncomingMessage = message;
                                // When message.c() is true, an earlier incoming entry with the
                                // same packet id is removed first, so the id appears at most once
                                // in the queue.
                                if (message.c())
                                {
                                    int existing = IndexOfPacket(incomingMessages, ((Rfs)message).w());
                                    if (existing >= 0)
                                    {
                                        incomingMessages.ky(existing);
                                    }
                                }
                                switch (message.K())
                                {
                                    // QoS 0 is delivered at once with id -1. QoS 1 is briefly
                                    // queued in state 5 (INCOMING_SEND_PUBACK), PUBACK is sent,
                                    // then it is reported, removed and delivered. QoS 2 is queued
                                    // and answered with PUBREC in state 7 (INCOMING_WAIT_PUBREL),
                                    // and is delivered only when PUBREL arrives.
                                    case 0:
                                        L(-1, message.f(), message.K(), message.w(), message.o(), message.c());
                                        break;
                                    case 1:
                                        message.X(5);
                                        incomingMessages.Add(message);
                                        SendPacket(CreateAckPacket(4, ((Rfs)message).w()));
                                        f(((Rfs)message).w(), 1, incomingMessages.T() - 1, 0);
                                        incomingMessages.ky(incomingMessages.T() - 1);
                                        L(((Rfs)message).w(), message.f(), message.K(), message.w(), message.o(), message.c());
                                        break;
                                    case 2:
                                        message.X(6);
                                        incomingMessages.Add(message);
                                        SendPacket(CreateAckPacket(5, ((Rfs)message).w()));
                                        message.X(7);
                                        break;
                                }
                            }
                            break;
                        // PUBREL (type 6) finishes an incoming QoS 2 exchange: state 8
                        // (INCOMING_SEND_PUBCOMP), PUBCOMP (type 7) is sent, then the message is
                        // reported with direction 1, removed and delivered. Under MQTT 5 a failure
                        // code throws or is reported and leaves the entry queued.
                        case 6:
                            {
                                int index = IndexOfPacket(incomingMessages, packet.w());
                                if (index < 0)
                                {
                                    FG(ivk, "No unacknowledged packet found in IncomingMessages queue with Id '" + packet.w().ToString() + "'.");
                                    return;
                                }
                                Rxz message = (Rxz)(incomingMessages.s(index));
                                if (message.K() != 2)
                                {
                                    throw new RBi(ivk, "Sent a PUBLISH packet with QoS=1, but received a PUBCOMP packet.");
                                }
                                if (DO())
                                {
                                    if (packet.a() > 2)
                                    {
                                        packet.DN();
                                        int reasonCode = packet.q() & 0xFF;
                                        if (reasonCode >= 0x80)
                                        {
                                            if (tO() > 0)
                                            {
                                                throw new RBi(ivk, YA(reasonCode));
                                            }
                                            f(((Rfs)message).w(), 0, index, reasonCode);
                                            return;
                                        }
                                    }
                                }
                                message.X(8);
                                SendPacket(CreateAckPacket(7, ((Rfs)message).w()));
                                f(packet.w(), 1, index, 0);
                                incomingMessages.ky(index);
                                L(((Rfs)message).w(), message.f(), message.K(), message.w(), message.o(), message.c());
                            }
                            break;
                        // PINGRESP (type 13) clears the outstanding ping, so kk may send the next
                        // one.
                        case 13:
                            pingSentTime = 0;
                            break;
                        // A server DISCONNECT (type 14) under MQTT 5 stores the reason code and
                        // properties and then throws, which the catch below passes to HandleError.
                        // For example, code 139 gives "reason code: 139, description: (0x8B)The
                        // Server is shutting down." Under 3.1.1 the packet is ignored.
                        case 14:
                            if (DO())
                            {
                                disconnectReasonCode = packet.q();
                                int propertiesLength = packet.DC();
                                I(packet.q(propertiesLength), disconnectPropNames, disconnectPropValues);

                                string description = "reason code: " + disconnectReasonCode.ToString() + ", description: " + YQ(disconnectReasonCode);
                                if (disconnectPropNames.J(y) >= 0)
                                {
                                    description = description + ", reason string: " + disconnectPropValues.L(disconnectPropNames.J(y));
                                }

                                throw new RBi(ivk, description);
                            }

                            break;
                    }

                    RBR.s(((RHH)this).r);
                }
                catch (RBi ex)
                {
                    // Protocol errors are passed to the transport's error handler instead of
                    // propagating to whoever delivered the bytes through GW.
                    HandleError(ex);
                }
            }
        }

        private void FlushPendingBytes()
        {
            if (pendingBytes.T() == 0)
            {
                return;
            }

            // With a zero tO() and a transport that cannot send yet, this throws 135 before
            // touching the buffer, so the leftover bytes stay intact.
            if (tO() == 0 && !IsTransportReadyToSend())
            {
                throw new RBi(135, "Operation would block.");
            }

            // The buffer is emptied before the send. On another partial send only the unsent part
            // is stored: of 100 leftover bytes with 30 sent, 100 - 30 = 70 bytes remain. Every
            // failure is rethrown.
            byte[] bytes = pendingBytes.h();
            pendingBytes.B();
            try
            {
                SendBytes(bytes);
                LogInfo("Successfully sent all " + bytes.Length.ToString() + " leftover bytes.");
            }
            catch (RBi ex)
            {
                if (ex.U() == 135 && GetBytesSent() > 0)
                {
                    pendingBytes.X(bytes, GetBytesSent(), bytes.Length - GetBytesSent());
                    LogInfo("Successfully sent " + GetBytesSent().ToString() + " leftover bytes; " + pendingBytes.T().ToString() + " bytes still remain.");
                    sendState = SendStatePartial;
                }

                throw ex;
            }
        }
        /// <summary>
        /// Resends every queued outgoing message and then pumps p() until the queue is empty,
        /// whatever tO() is.
        /// </summary>
        private void ResendOutgoingMessages()
        {
            LogInfo("Connected. Resending outgoing messages...");
            for (int index = 0; index < outgoingMessages.T(); index++)
            {
                ResendMessage((Rxz)(outgoingMessages.s(index)), "");
            }

            while (outgoingMessages.T() > 0)
            {
                p();
            }

            LogInfo("Successfully resent outgoing messages.");
        }
        private void ResendMessage(Rxz message, string prefix)
        {
            // States 0 and 1 mean no acknowledgement has arrived, so the PUBLISH is sent again
            // after Y(true), and the state is reset from K(): QoS 1 gives 0 and anything else
            // gives 1. State 3 resends only PUBREL. All other states are skipped.
            if (message.X() == 0 || message.X() == 1)
            {
                LogInfo(prefix + "Resending message with Id " + ((Rfs)message).w().ToString() + ".");
                message.Y(true);
                SendPacket(message);
                message.X(message.K() == 1 ? 0 : 1);
            }
            else if (message.X() == 3)
            {
                LogInfo(prefix + "Resending PUBREL for message with Id " + ((Rfs)message).w().ToString() + ".");
                SendPacket(CreateAckPacket(6, ((Rfs)message).w()));
                message.X(3);
            }
        }
        /// <summary>
        /// Exact, case-sensitive match against MessageStateNames. The result is the state number,
        /// or -1 for an unknown name.
        /// </summary>
        private int FindMessageState(string name)
        {
            for (int index = 0; index < MessageStateNames.Length; index++)
            {
                if (MessageStateNames[index].Equals(name))
                {
                    return index;
                }
            }

            return -1;
        }
        /// <summary>
        /// Closes the transport and keeps calling PerformAction until connected, with no limit on
        /// attempts. Each attempt first clears connection state, the outstanding ping and any
        /// leftover bytes from the previous connection.
        /// </summary>
        private void Rtorlelix()
        {
            canRtorlelix = false;
            CloseTransport(false, false);
            while (!Ay())
            {
                try
                {
                    connectionState = 0;
                    pingSentTime = 0;
                    pendingBytes.B();
                    LogSession("Starting rtorlelixion...", LogCategoryRtorlelix);
                    PerformAction(ActionConnect, CreattorleLixPacket());
                    LogSession("Successfully rtorlelixed.", LogCategoryRtorlelix);
                }
                catch (Exception ex)
                {
                    FG(0, "Error while rtorlelixing: " + RBi.U(ex));
                    LogSession("Failed to rtorlelix: " + RBi.U(ex), LogCategoryRtorlelix);
                    long retryTime = RBH.B() + 5000;
                    while (RBH.B() < retryTime)
                    {
                        try
                        {
                            ProcessTransport(50);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Skips ids still used by outgoing publishes or pending subscribe and unsubscribe
        /// requests, wrapping from 65535 to 1. For example, with 65535 in use and 1 free, 1 is
        /// returned and nextPacketId becomes 2. Id 0 is never handed out.
        /// </summary>
        private int NextPacketId()
        {
            int attempts = 0;
            while (IsPacketIdInUse(nextPacketId) && attempts < 65535)
            {
                nextPacketId++;
                attempts++;
                if (nextPacketId > 65535)
                {
                    nextPacketId = 1;
                }
            }

            if (attempts > 65535)
            {
                throw new RBi(501, "No more packet Ids are available.");
            }

            int packetId = nextPacketId;
            nextPacketId++;
            if (nextPacketId > 65535)
            {
                nextPacketId = 1;
            }

            return packetId;
        }

        /// <summary>
        /// Builds PUBACK, PUBREC, PUBREL or PUBCOMP with the given packet id. Only PUBREL (type 6)
        /// gets D(1), and under MQTT 5 p(0) is added after the id.
        /// </summary>
        private Rfs CreateAckPacket(int packetType, int packetId)
        {
            Rfs packet = new Rfs(packetType);
            if (packetType == 6)
            {
                packet.D(1);
            }

            packet.g(packetId);
            if (DO())
            {
                packet.p(0);
            }

            return packet;
        }
        /// <summary>
        /// Writes CONNECT fields in protocol order: name, level, flags, keep-alive, MQTT 5
        /// properties, client id, then the will block, user name and password. The last three
        /// appear only when set, which matches the flag bits set by their setters.
        /// </summary>
        private Rfs CreattorleLixPacket()
        {
            Rfs packet = new Rfs(1);
            packet.v(ProtocolName);
            packet.p(protocolLevel);
            int flags = connectFlags;
            // With no will topic, the will retain and will QoS bits are dropped from the copy that
            // is sent. For example, flags 0x32 become 0x32 & ~0x20 & ~0x18 = 0x02.
            if (willTopic.Length == 0)
            {
                flags = flags & ~(FlagWillRetain);
                flags = flags & ~(FlagWillQos);
            }

            packet.p(flags);
            packet.g(keepAliveInterval);
            if (DO())
            {
                iTz properties = new iTz();
                v(properties, connectPropNames, connectPropValues);
                packet.T(properties.K());
            }
            else
            {
                // Under 3.1.1 an empty ClientId is allowed only with a clean session, and a
                // generated id is then stored so later connects reuse it. Under MQTT 5 the id may
                // stay empty, and HandlePacket adopts the server-assigned one.
                if (clientId.Length == 0)
                {
                    if (!s())
                    {
                        throw new RBi(202, "Must specify a ClientId when not using a clean session.");
                    }

                    clientId = GenerateClientId();
                }
            }

            packet.v(clientId);
            if (willTopic.Length > 0)
            {
                if (DO())
                {
                    iTz willProperties = new iTz();
                    v(willProperties, willPropNames, willPropValues);
                    packet.T(willProperties.K());
                }

                packet.v(willTopic);
                packet.v(willMessage);
            }

            if (user.Length > 0)
            {
                packet.v(user);
            }

            if (password.Length > 0)
            {
                packet.v(password);
            }

            return packet;
        }
        /// <summary>
        /// A 3.1.1 DISCONNECT has no body. Under MQTT 5 the stored reason code and DISCONNECT
        /// properties are added.
        /// </summary>
        private Rfs CreateDisconnectPacket()
        {
            Rfs packet = new Rfs(14);
            if (DO())
            {
                packet.p(disconnectReasonCode);
                iTz properties = new iTz();
                v(properties, disconnectPropNames, disconnectPropValues);
                packet.T(properties.K());
            }

            return packet;
        }

        /// <summary>
        /// Takes a fresh packet id for SUBSCRIBE (8) or UNSUBSCRIBE (10). Under MQTT 5 the
        /// subscription identifier is always attached, and option bytes are built only when at
        /// least one of the three option lists is non-empty.
        /// </summary>
        private Rfs CreateSubscriptionPacket(int packetType, string topics, string qosList)
        {
            Rfi packet = new Rfi(packetType, NextPacketId(), topics, qosList, topicDelimiter);
            if (DO())
            {
                packet.M(true);
                packet.c(subscriptionIdentifier);
                string[] noLocal = RHz.w(topicNlArray, ",", true, false);
                string[] retainAsPublished = RHz.w(topicRapArray, ",", true, false);
                string[] retainHandling = RHz.w(topicRhArray, ",", true, false);
                if (noLocal.Length == 0 && retainAsPublished.Length == 0 && retainHandling.Length == 0)
                {
                    return packet;
                }

                string[] topicList = RHz.IJ(topics, topicDelimiter);
                byte[] options = new byte[topicList.Length];
                // One option byte per topic: no local sets 4, retain as published sets 8, and
                // retain handling fills bits 4 and 5. For three topics with noLocal [true] and
                // retainHandling [1, 2], all three get 4, and the third topic reuses the last
                // handling entry, so the bytes are 0x14, 0x24 and 0x24.
                for (int index = 0; index < topicList.Length; index++)
                {
                    if (noLocal.Length != 0)
                    {
                        int position = index < noLocal.Length ? index : noLocal.Length - 1;
                        // bool.Parse accepts only "true" or "false" (ignoring case and surrounding
                        // white space) and throws FormatException for anything else.
                        options[index] |= (byte)((bool.Parse(noLocal[position]) ? 4 : 0));
                    }

                    if (retainAsPublished.Length != 0)
                    {
                        int position = index < retainAsPublished.Length ? index : retainAsPublished.Length - 1;
                        options[index] |= (byte)((bool.Parse(retainAsPublished[position]) ? 8 : 0));
                    }

                    if (retainHandling.Length != 0)
                    {
                        int position = index < retainHandling.Length ? index : retainHandling.Length - 1;
                        int handling = (int)RHz.Hw(retainHandling[position]);
                        options[index] |= (byte)(((handling & 3) << 4));
                    }
                }

                packet.R(options);
            }

            return packet;
        }
        /// <summary>
        /// A packet id is taken only for QoS 1 and 2; QoS 0 uses 0. The current retain and
        /// duplicate values are copied in, and under MQTT 5 the message properties and any user
        /// properties are attached.
        /// </summary>
        private Rfs CreatePublishPacket(string topic, int qos, byte[] payload)
        {
            Rxz message = new Rxz(duplicate, qos, retain, topic, qos > 0 ? NextPacketId() : 0, payload);
            if (DO())
            {
                message.K(true);
                message.B(messagePropNames, messagePropValues);
                RBP names = new RBP();
                RBP values = new RBP();
                outgoingUserProperties.o(names, values);
                if (names.s() > 0)
                {
                    message.p(names, values);
                }
            }

            return message;
        }
        /// <summary>
        /// Encodes a variable byte integer, seven bits per byte with 0x80 marking that another byte
        /// follows, in at most four bytes. For example, 321 gives 321 % 128 = 65 with 0x80 added,
        /// which is 0xC1, and then 321 / 128 = 2, so the result is C1 02.
        /// </summary>
        public static byte[] AR(int value)
        {
            int count = 0;
            byte[] bytes = new byte[4];
            do
            {
                byte digit = (byte)(value % 0x80);
                value = value / 0x80;
                if (value > 0)
                {
                    digit |= 0x80;
                }

                bytes[count++] = digit;
            }
            while (value > 0 && count < 4);
            return RHz.D(bytes, 0, count);
        }
        /// <summary>
        /// Writes a length through ST followed by the bytes. ReadBinary reads the same layout back
        /// using o() and SV.
        /// </summary>
        private static void WriteBinary(iTz writer, byte[] data)
        {
            writer.ST(data.Length);
            writer.Sa(data);
        }
        private static byte[] ReadBinary(iTz reader)
        {
            int length = reader.o();
            return reader.SV(length);
        }

        /// <summary>
        /// Encodes a property list as a variable-byte length followed by the property bytes.
        /// Numeric entries whose value is -1 are left out, string entries for which RHz.Lx(value)
        /// holds are left out, and yes/no entries are always written, as 1 only when RHz.It matches
        /// "TRUE". Any name not listed, including TopicAliasMaximum, throws 202.
        /// </summary>
        public static void v(iTz output, RBP names, RBP values)
        {
            // The body goes into a separate iTz first, because the length prefix can only be
            // written once the total size is known.
            output.h();
            iTz properties = new iTz();
            for (int index = 0; index < names.s(); index++)
            {
                string name = names.L(index);
                string value = values.L(index);
                if (RHz.It(name, iwu))
                {
                    if (values.D(index) != -1)
                    {
                        properties.Sd(PropPayloadFormatIndicator);
                        properties.Sp((byte)((values.D(index) & 0xFF)));
                    }
                }
                else if (RHz.It(name, b))
                {
                    if (values.D(index) != -1)
                    {
                        properties.Sd(PropMessageExpiryInterval);
                        properties.SF(values.D(index));
                    }
                }
                else if (RHz.It(name, iwv))
                {
                    if (!RHz.Lx(value))
                    {
                        properties.Sd(PropContentType);
                        WriteBinary(properties, RHz.Hr(value));
                    }
                }
                else if (RHz.It(name, iwy))
                {
                    if (!RHz.Lx(value))
                    {
                        properties.Sd(PropResponseTopic);
                        WriteBinary(properties, RHz.Hr(value));
                    }
                }
                else if (RHz.It(name, ixa))
                {
                    if (!RHz.Lx(value))
                    {
                        properties.Sd(PropCorrelationData);
                        WriteBinary(properties, RHz.HC(value));
                    }
                }
                else if (RHz.It(name, ixb))
                {
                    if (values.D(index) != -1)
                    {
                        properties.Sd(PropSubscriptionIdentifier);
                        properties.Sa(AR(values.D(index)));
                    }
                }
                else if (RHz.It(name, ixc))
                {
                    if (values.D(index) != -1)
                    {
                        properties.Sd(PropSessionExpiryInterval);
                        properties.SF(values.D(index));
                    }
                }
                else if (RHz.It(name, k))
                {
                    if (!RHz.Lx(value))
                    {
                        properties.Sd(PropAssignedClientId);
                        WriteBinary(properties, RHz.Hr(value));
                    }
                }
                else if (RHz.It(name, ixd))
                {
                    if (values.D(index) != -1)
                    {
                        properties.Sd(PropServerKeepAlive);
                        properties.SJ((short)(values.D(index) & 0xFFFF));
                    }
                }
                else if (RHz.It(name, ixg))
                {
                    if (!RHz.Lx(value))
                    {
                        properties.Sd(PropAuthenticationMethod);
                        WriteBinary(properties, RHz.Hr(value));
                    }
                }
                else if (RHz.It(name, ixh))
                {
                    if (!RHz.Lx(value))
                    {
                        properties.Sd(PropAuthenticationData);
                        WriteBinary(properties, RHz.HC(value));
                    }
                }
                else if (RHz.It(name, ixn))
                {
                    properties.Sd(PropRequestProblemInfo);
                    properties.Sd(RHz.It(values.L(index), "TRUE") ? 1 : 0);
                }
                else if (RHz.It(name, ixo))
                {
                    if (values.D(index) != -1)
                    {
                        properties.Sd(PropWillDelayInterval);
                        properties.SF(values.D(index));
                    }
                }
                else if (RHz.It(name, ixp))
                {
                    properties.Sd(PropRequestResponseInfo);
                    properties.Sd(RHz.It(values.L(index), "TRUE") ? 1 : 0);
                }
                else if (RHz.It(name, r))
                {
                    if (!RHz.Lx(value))
                    {
                        properties.Sd(PropResponseInformation);
                        WriteBinary(properties, RHz.Hr(value));
                    }
                }
                else if (RHz.It(name, ixq))
                {
                    if (!RHz.Lx(value))
                    {
                        properties.Sd(PropServerReference);
                        WriteBinary(properties, RHz.Hr(value));
                    }
                }
                else if (RHz.It(name, y))
                {
                    if (!RHz.Lx(value))
                    {
                        properties.Sd(PropReasonString);
                        WriteBinary(properties, RHz.Hr(value));
                    }
                }
                else if (RHz.It(name, ixr))
                {
                    if (values.D(index) != -1)
                    {
                        properties.Sd(PropReceiveMaximum);
                        properties.SJ((short)(values.D(index) & 0xFFFF));
                    }
                }
                else if (RHz.It(name, ixu))
                {
                    if (values.D(index) != -1)
                    {
                        properties.Sd(PropTopicAliasMaximum);
                        properties.SJ((short)(values.D(index) & 0xFFFF));
                    }
                }
                else if (RHz.It(name, ixy))
                {
                    if (values.D(index) != -1)
                    {
                        properties.Sd(PropTopicAlias);
                        properties.SJ((short)(values.D(index) & 0xFFFF));
                    }
                }
                else if (RHz.It(name, d))
                {
                    if (values.D(index) != -1)
                    {
                        properties.Sd(PropMaximumQos);
                        properties.Sp((byte)((values.D(index) & 0xFF)));
                    }
                }
                else if (RHz.It(name, iya))
                {
                    properties.Sd(PropRetainAvailable);
                    properties.Sd(RHz.It(values.L(index), "TRUE") ? 1 : 0);
                }
                else if (RHz.It(name, iyb))
                {
                    // A UserProperty value is written as two strings, the key and then the value.
                    // When RHz.IJ does not give exactly two parts on ":", the call throws 202.
                    if (!RHz.Lx(value))
                    {
                        properties.Sd(PropUserProperty);
                        string[] pair = RHz.IJ(value, ":");
                        if (pair.Length != 2)
                        {
                            throw new RBi(202, "Invalid User Property value(" + value + ").");
                        }
                        WriteBinary(properties, RHz.Hr(pair[0]));
                        WriteBinary(properties, RHz.Hr(pair[1]));
                    }
                }
                else if (RHz.It(name, Z))
                {
                    if (values.D(index) != -1)
                    {
                        properties.Sd(PropMaximumPacketSize);
                        properties.SF(values.D(index));
                    }
                }
                else if (RHz.It(name, bM))
                {
                    properties.Sd(PropWildcardSubscriptionAvailable);
                    properties.Sd(RHz.It(values.L(index), "TRUE") ? 1 : 0);
                }
                else if (RHz.It(name, bb))
                {
                    properties.Sd(PropSubscriptionIdentifierAvailable);
                    properties.Sd(RHz.It(values.L(index), "TRUE") ? 1 : 0);
                }
                else if (RHz.It(name, bE))
                {
                    properties.Sd(PropSharedSubscriptionAvailable);
                    properties.Sd(RHz.It(values.L(index), "TRUE") ? 1 : 0);
                }
                else
                {
                    throw new RBi(202, "Unsupported property name(" + name + ").");
                }
            }

            output.Sa(AR(properties.B()));
            output.Sa(properties.K());
        }

        /// <summary>
        /// Decodes properties until reader.X() reaches zero and appends each one to the lists
        /// without clearing them. Yes/no bytes become "True" or "False", and a user property is
        /// joined back into "key:value", the same text form v accepts.
        /// </summary>
        public static void I(byte[] data, RBP names, RBP values)
        {
            iTz reader = new iTz(data);
            while (reader.X() > 0)
            {
                byte propertyId = reader.p();
                switch (propertyId)
                {
                    // Identifiers without a case here consume only their id byte, so the next byte
                    // is read as the next identifier.
                    case PropPayloadFormatIndicator:
                        names.p(iwu);
                        values.q(reader.p());
                        break;
                    case PropMessageExpiryInterval:
                        names.p(b);
                        values.q(reader.a());
                        break;
                    case PropContentType:
                        names.p(iwv);
                        values.p(RHz.HN(ReadBinary(reader)));
                        break;
                    case PropResponseTopic:
                        names.p(iwy);
                        values.p(RHz.HN(ReadBinary(reader)));
                        break;
                    case PropCorrelationData:
                        names.p(ixa);
                        values.p(RHz.Hg(ReadBinary(reader)));
                        break;
                    case PropSubscriptionIdentifier:
                        names.p(ixb);
                        values.q(Rfs.v(reader, null));
                        break;
                    case PropSessionExpiryInterval:
                        names.p(ixc);
                        values.q(reader.a());
                        break;
                    case PropAssignedClientId:
                        names.p(k);
                        values.p(RHz.HN(ReadBinary(reader)));
                        break;
                    case PropServerKeepAlive:
                        names.p(ixd);
                        values.q(reader.o());
                        break;
                    case PropAuthenticationMethod:
                        names.p(ixg);
                        values.p(RHz.HN(ReadBinary(reader)));
                        break;
                    case PropAuthenticationData:
                        names.p(ixh);
                        values.p(RHz.Hg(ReadBinary(reader)));
                        break;
                    case PropRequestProblemInfo:
                        names.p(ixn);
                        values.p(reader.p() == 1 ? "True" : "False");
                        break;
                    case PropWillDelayInterval:
                        names.p(ixo);
                        values.q(reader.a());
                        break;
                    case PropRequestResponseInfo:
                        names.p(ixp);
                        values.p(reader.p() == 1 ? "True" : "False");
                        break;
                    case PropResponseInformation:
                        names.p(r);
                        values.p(RHz.HN(ReadBinary(reader)));
                        break;
                    case PropServerReference:
                        names.p(ixq);
                        values.p(RHz.HN(ReadBinary(reader)));
                        break;
                    case PropReasonString:
                        names.p(y);
                        values.p(RHz.HN(ReadBinary(reader)));
                        break;
                    case PropReceiveMaximum:
                        names.p(ixr);
                        values.q(reader.o());
                        break;
                    case PropTopicAliasMaximum:
                        names.p(ixt);
                        values.q(reader.o());
                        break;
                    case PropTopicAlias:
                        names.p(ixy);
                        values.q(reader.o());
                        break;
                    case PropMaximumQos:
                        names.p(d);
                        values.q(reader.p());
                        break;
                    case PropRetainAvailable:
                        names.p(iya);
                        values.p(reader.p() == 1 ? "True" : "False");
                        break;
                    case PropUserProperty:
                        names.p(iyb);
                        string key = RHz.HN(ReadBinary(reader));
                        string text = RHz.HN(ReadBinary(reader));
                        values.p(key + ":" + text);
                        break;
                    case PropMaximumPacketSize:
                        names.p(Z);
                        values.q(reader.a());
                        break;
                    case PropWildcardSubscriptionAvailable:
                        names.p(bM);
                        values.p(reader.p() == 1 ? "True" : "False");
                        break;
                    case PropSubscriptionIdentifierAvailable:
                        names.p(bb);
                        values.p(reader.p() == 1 ? "True" : "False");
                        break;
                    case PropSharedSubscriptionAvailable:
                        names.p(bE);
                        values.p(reader.p() == 1 ? "True" : "False");
                        break;
                }
            }
        }
        /// <summary>
        /// Builds one JSON object with one member per name and value pair through iVe. Repeated
        /// names such as several UserProperty entries each produce a member.
        /// </summary>
        private static string FormatProperties(RBP names, RBP values)
        {
            iVe json = new iVe(null, new object());
            json.Me();
            for (int index = 0; index < names.s(); index++)
            {
                json.J(names.L(index), values.L(index), 2);
            }

            json.MN();
            return json.J();
        }
        /// <summary>
        /// Clears both lists first, so empty text leaves no properties at all. Otherwise each
        /// element found under "/json" adds its e() as a name and its GG() as the matching value.
        /// </summary>
        private static void ParseProperties(string text, RBP names, RBP values)
        {
            names.e();
            values.e();
            if (RHz.Lx(text))
            {
                return;
            }

            iVe json = new iVe(null, new object());
            json.D(1);
            json.c(true);
            json.K(text);
            json.MD();
            json.X("/json");
            RCi elements = json.e();
            for (int index = 0; index < elements.T(); index++)
            {
                iVl element = (iVl)(elements.s(index));
                names.p(element.e());
                values.p(element.GG());
            }
        }

        /// <summary>
        /// Joins the RBH.B() value with this object's hash code. CreattorleLixPacket stores the
        /// result in clientId.
        /// </summary>
        private string GenerateClientId()
        {
            return RBH.B().ToString() + GetHashCode().ToString();
        }
        /// <summary>
        /// Length is measured on the array RHz.Hr returns and must lie between 1 and 65535. The
        /// wildcards '#' and '+' and the NUL character are rejected with ivm.
        /// </summary>
        private void ValidateTopicName(string topic)
        {
            int length = RHz.Hr(topic).Length;
            if (length < 1 || length > 65535)
            {
                throw new RBi(ivm, "Topic name must be between '1' and '65535' characters long.");
            }

            if (topic.Contains("#") || topic.Contains("+") || topic.Contains("\0"))
            {
                throw new RBi(ivm, "Topic name must not contain any wildcard or null characters (#, +, \\0).");
            }
        }
        /// <summary>
        /// incomingMessages is not consulted, because incoming packet ids are chosen by the server.
        /// </summary>
        private bool IsPacketIdInUse(int packetId)
        {
            return IndexOfPacket(outgoingMessages, packetId) >= 0 || IndexOfPacket(subUnsubPackets, packetId) >= 0;
        }
        private int IndexOfPacket(RCi packets, int packetId)
        {
            for (int index = 0; index < packets.T(); index++)
            {
                if (((Rfs)(packets.s(index))).w() == packetId)
                {
                    return index;
                }
            }

            return -1;
        }
        /// <summary>
        /// Accepts only 0, 1 or 2, and throws ivn for anything else.
        /// </summary>
        private void ValidateQos(int qos)
        {
            if (qos > 2 || qos < 0)
            {
                throw new RBi(ivn, "Invalid QoS; must be 0, 1, or 2.");
            }
        }
        /// <summary>
        /// Limits from CONNACK: Receive Maximum is compared with the outgoing queue, which does not
        /// yet include the packet being sent. Maximum QoS is checked only for PUBLISH (type 3), and
        /// Maximum Packet Size is compared with the full encoded length.
        /// </summary>
        private void CheckServerLimits(Rfs packet)
        {
            int index = connAckPropNames.J(ixr);
            if (index >= 0 && connAckPropValues.D(index) < outgoingMessages.T())
            {
                throw new RBi(ivk, "The number of QoS 1 and QoS 2 unacked publications exceeds Server's Receive Maximum limitation");
            }

            index = connAckPropNames.J(d);
            if (packet.D() == 3 && index > 0)
            {
                int maximumQos = connAckPropValues.D(index);
                if (packet.K() > maximumQos)
                {
                    throw new RBi(ivk, "The QoS level of the current publications exceeds Server's Maximin QoS limitation");
                }
            }

            index = connAckPropNames.J(Z);
            if (index > 0 && connAckPropValues.D(index) < packet.EH().Length)
            {
                throw new RBi(ivk, "The size of the current packet Server's Maximin Packet Size limitation");
            }
        }
        /// <summary>
        /// The client's own CONNECT limits, compared with the number of queued incoming messages
        /// and the size of each received packet.
        /// </summary>
        private void CheckClientLimits(Rfs packet)
        {
            int index = connectPropNames.J(ixr);
            if (index >= 0 && connectPropValues.D(index) < incomingMessages.T())
            {
                throw new RBi(ivk, "The number of QoS 1 and QoS 2 unacked publications exceeds Client's Receive Maximum limitation");
            }

            index = connectPropNames.J(Z);
            if (index >= 0 && connectPropValues.D(index) < packet.EH().Length)
            {
                throw new RBi(ivk, "The size of the current packet Client's Maximin Packet Size limitation");
            }
        }

        /// <summary>
        /// Text for 3.1.1 CONNACK return codes 1 to 5. Any other code gives a generic message.
        /// </summary>
        private string DescribeConnAckCode(int code)
        {
            if (code == ConnAckIdRejected)
            {
                return "The Client identifier is correct UTF-8 but not allowed by the Server";
            }

            if (code == ConnAckBadProtocol)
            {
                return "The Server does not support the level of the MQTT protocol requested by the Client";
            }

            if (code == ConnAckServerUnavailable)
            {
                return "The Network Connection has been made but the MQTT service is unavailable";
            }

            if (code == ConnAckBadCredentials)
            {
                return "The data in the user name or password is malformed";
            }

            if (code == ConnAckNotAuthorized)
            {
                return "The Client is not authorized to connect";
            }

            return "Unknown connection return code";
        }
        /// <summary>
        /// Text for MQTT 5 CONNACK reason codes. HandlePacket uses it instead of
        /// DescribeConnAckCode when DO() is true.
        /// </summary>
        public static string Az(int code)
        {
            if (code == 128)
            {
                return "(0x80)The Server does not wish to reveal the reason for the failure, or none of the other Reason Codes apply.";
            }

            if (code == 129)
            {
                return "(0x81)Data within the CONNECT packet could not be correctly parsed.";
            }

            if (code == 130)
            {
                return "(0x82)Data in the CONNECT packet does not conform to this specification.";
            }

            if (code == 131)
            {
                return "(0x83)The CONNECT is valid but is not accepted by this Server.";
            }

            if (code == 132)
            {
                return "(0x84)The Server does not support the version of the MQTT protocol requested by the Client.";
            }

            if (code == 133)
            {
                return "(0x85)The Client Identifier is a valid string but is not allowed by the Server.";
            }

            if (code == 134)
            {
                return "(0x86)The Server does not accept the User Name or Password specified by the Client.";
            }

            if (code == 135)
            {
                return "(0x87)The Client is not authorized to connect.";
            }

            if (code == 136)
            {
                return "(0x88)The MQTT Server is not available.";
            }

            if (code == 137)
            {
                return "(0x89)The Server is busy. Try again later.";
            }

            if (code == 138)
            {
                return "(0x8A)This Client has been banned by administrative action. Contact the server administrator.";
            }

            if (code == 140)
            {
                return "(0x8C)The authentication method is not supported or does not match the authentication method currently in use.";
            }

            if (code == 144)
            {
                return "(0x90)The Will Topic Name is not malformed, but is not accepted by this Server.";
            }

            if (code == 149)
            {
                return "(0x95)The CONNECT packet exceeded the maximum permissible size.";
            }

            if (code == 151)
            {
                return "(0x97)An implementation or administrative imposed limit has been exceeded.";
            }

            if (code == 153)
            {
                return "(0x99)The Will Payload does not match the specified Payload Format Indicator.";
            }

            if (code == 154)
            {
                return "(0x9A)The Server does not support retained messages, and Will Retain was set to 1.";
            }

            if (code == 155)
            {
                return "(0x9B)The Server does not support the QoS set in Will QoS.";
            }

            if (code == 156)
            {
                return "(0x9C)The Client should temporarily use another server.";
            }

            if (code == 157)
            {
                return "(0x9D)The Client should permanently use another server.";
            }

            if (code == 159)
            {
                return "(0x9F)The connection rate limit has been exceeded.";
            }

            return "(" + code.ToString() + ")Unknown reason code.";
        }
        /// <summary>
        /// Text for MQTT 5 DISCONNECT reason codes, used to build the error thrown when the server
        /// disconnects.
        /// </summary>
        public static string YQ(int code)
        {
            if (code == 128)
            {
                return "(0x80)The Connection is closed but the sender either does not wish to reveal the reason, or none of the other Reason Codes apply.";
            }

            if (code == 129)
            {
                return "(0x81)The received packet does not conform to this specification.";
            }

            if (code == 130)
            {
                return "(0x82)An unexpected or out of order packet was received.";
            }

            if (code == 131)
            {
                return "(0x83)The packet received is valid but cannot be processed by this implementation.";
            }

            if (code == 135)
            {
                return "(0x87)The request is not authorized.";
            }

            if (code == 137)
            {
                return "(0x89)The Server is busy and cannot continue processing requests from this Client.";
            }

            if (code == 139)
            {
                return "(0x8B)The Server is shutting down.";
            }

            if (code == 141)
            {
                return "(0x8D)The Connection is closed because no packet has been received for 1.5 times the Keepalive time.";
            }

            if (code == 142)
            {
                return "(0x8E)Another Connection using the same ClientID has connected causing this Connection to be closed.";
            }

            if (code == 143)
            {
                return "(0x8F)The Topic Filter is correctly formed, but is not accepted by this Sever.";
            }

            if (code == 144)
            {
                return "(0x90)The Topic Name is correctly formed, but is not accepted by Server.";
            }

            if (code == 147)
            {
                return "(0x93)The Server has received more than Receive Maximum publication for which it has not sent PUBACK or PUBCOMP.";
            }

            if (code == 148)
            {
                return "(0x94)The Server has received a PUBLISH packet containing a Topic Alias which is greater than the Maximum Topic Alias it sent in the CONNECT or CONNACK packet.";
            }

            if (code == 149)
            {
                return "(0x95)The packet size is greater than Maximum Packet Size for Server.";
            }

            if (code == 150)
            {
                return "(0x96)The received data rate is too high.";
            }

            if (code == 151)
            {
                return "(0x97)An implementation or administrative imposed limit has been exceeded.";
            }

            if (code == 152)
            {
                return "(0x98)The Connection is closed due to an administrative action.";
            }

            if (code == 153)
            {
                return "(0x99)The payload format does not match the one specified by the Payload Format Indicator.";
            }

            if (code == 154)
            {
                return "(0x9A)The Server has does not support retained messages.";
            }

            if (code == 155)
            {
                return "(0x9B)The Server has does not support retained messages.";
            }

            if (code == 156)
            {
                return "(0x9C)The Client should temporarily change its Server.";
            }

            if (code == 157)
            {
                return "(0x9D)The Server is moved and the Client should permanently change its server location.";
            }

            if (code == 158)
            {
                return "(0x9E)The Server does not support Shared Subscriptions.";
            }

            if (code == 159)
            {
                return "(0x9F)This connection is closed because the connection rate is too high.";
            }

            if (code == 160)
            {
                return "(0xA0)The maximum connection time authorized for this connection has been exceeded.";
            }

            if (code == 161)
            {
                return "(0xA1)The Server does not support Subscription Identifiers; the subscription is not accepted.";
            }

            if (code == 162)
            {
                return "(0xA2)The Server does not support Wildcard Subscriptions; the subscription is not accepted.";
            }
            return "(" + code.ToString() + ")Unknown disconnect reason code.";
        }

        /// <summary>
        /// Text for the reason codes carried by PUBACK, PUBREC, PUBREL and PUBCOMP. Code 16 is
        /// informational and is never treated as failure.
        /// </summary>
        public static string YA(int code)
        {
            if (code == 16)
            {
                return "(0x10)No matching subscribers.";
            }

            if (code == 128)
            {
                return "(0x80)Unspecified error.";
            }

            if (code == 131)
            {
                return "(0x83)Implementation specific error.";
            }

            if (code == 135)
            {
                return "(0x87)Not authorized.";
            }

            if (code == 144)
            {
                return "(0x90)Topic Name invalid.";
            }

            if (code == 145)
            {
                return "(0x91)Packet Identifier in use.";
            }

            if (code == 146)
            {
                return "(0x92)Packet Identifier not found.";
            }

            if (code == 151)
            {
                return "(0x97)Quota exceeded.";
            }

            if (code == 153)
            {
                return "(0x99)Payload format invalid.";
            }

            return "(" + code.ToString() + ")Unknown reason code.";
        }
        /// <summary>
        /// Text for SUBACK and UNSUBACK reason codes, used when a per-topic code of 0x80 or above
        /// is turned into an error.
        /// </summary>
        private string DescribeSubAckCode(int code)
        {
            if (code == 0)
            {
                return "(0x00)Granted QoS 0.";
            }

            if (code == 1)
            {
                return "(0x01)Granted QoS 1.";
            }

            if (code == 2)
            {
                return "(0x02)Granted QoS 2.";
            }

            if (code == 17)
            {
                return "(0x11)(0x11)No subscription existed.";
            }

            if (code == 128)
            {
                return "(0x80)Unspecified error.";
            }

            if (code == 131)
            {
                return "(0x83)Implementation specific error.";
            }

            if (code == 135)
            {
                return "(0x87)Not authorized.";
            }

            if (code == 143)
            {
                return "(0x8F)Topic Filter invalid.";
            }

            if (code == 145)
            {
                return "(0x91)Packet Identifier in use.";
            }

            if (code == 151)
            {
                return "(0x97)Quota exceeded.";
            }

            if (code == 158)
            {
                return "(0x9E)Shared Subscriptions not supported.";
            }

            if (code == 161)
            {
                return "(0xA1)Subscription Identifiers not supported.";
            }

            if (code == 162)
            {
                return "(0xA2)Wildcard Subscriptions not supported.";
            }

            return "(" + code.ToString() + ")Unknown reason code.";
        }
        /// <summary>
        /// Compares names with RHz.It and returns the first match, or -1.
        /// </summary>
        private int IndexOfProperty(RBP names, string name)
        {
            for (int index = 0; index < names.s(); index++)
            {
                if (RHz.It(names.L(index), name))
                {
                    return index;
                }
            }

            return -1;
        }

        /// <summary>
        /// Replaces the value of the first entry with this name, or appends a new pair, so at most
        /// one entry per name is created this way.
        /// </summary>
        private void SetProperty(RBP names, RBP values, string name, string value)
        {
            int index = IndexOfProperty(names, name);
            if (index < 0)
            {
                names.p(name);
                values.p(value);
            }
            else
            {
                values.L(index, value);
            }
        }
        /// <summary>
        /// This and the helpers below send each transport operation to webSocket when useWebSocket
        /// is true, and to the base class otherwise. The choice is made on every call from the flag
        /// that s() last set.
        /// </summary>
        private void ProcessTransport(int timeout)
        {
            if (useWebSocket)
            {
                webSocket.kk(timeout);
            }
            else
            {
                base.kk(timeout);
            }
        }
        private bool IsTransportConnected()
        {
            if (useWebSocket)
            {
                return webSocket.Ay();
            }
            else
            {
                return base.Ay();
            }
        }
        private bool IsTransportReadyToSend()
        {
            if (useWebSocket)
            {
                return webSocket.AO();
            }
            else
            {
                return base.AO();
            }
        }
        private void CloseTransport(bool closeFlag, bool notifyFlag)
        {
            if (useWebSocket)
            {
                webSocket.L(closeFlag, notifyFlag);
            }
            else
            {
                base.L(closeFlag, notifyFlag);
            }
        }
        private int GetBytesSent()
        {
            if (useWebSocket)
            {
                return webSocket.Ar();
            }
            else
            {
                return base.Ar();
            }
        }
        /// <summary>
        /// Before a WebSocket connect, this object's settings (D(), AN(), f(), Be() when positive,
        /// BT(), sH(), Al(), tO(), sz()) are copied to webSocket, because that object does not
        /// share the base class fields. The base transport gets only the address before kH.
        /// </summary>
        private void SetTransportConnected(bool connect)
        {
            if (useWebSocket)
            {
                if (connect)
                {
                    webSocket.dt(D());
                    webSocket.dW(AN());
                    webSocket.jV(f());
                    if (Be() > 0)
                    {
                        webSocket.jp(Be());
                    }

                    webSocket.hi(BT());
                    webSocket.Jy(sH());
                    webSocket.Pj(Al());
                    webSocket.kO(tO());
                    webSocket.JZ(sz());
                    webSocket.kH(true);
                }
                else
                {
                    webSocket.p();
                }
            }
            else
            {
                if (connect)
                {
                    ku(f());
                }

                kH(connect);
            }
        }
        private void SendBytes(byte[] data)
        {
            if (useWebSocket)
            {
                webSocket.hf(data);
            }
            else
            {
                hf(data);
            }
        }
        private void HandleError(Exception error)
        {
            if (useWebSocket)
            {
                webSocket.kZ(error);
            }
            else
            {
                base.kZ(error);
            }
        }
        private void PrepareTransport()
        {
            if (useWebSocket)
            {
                webSocket.tE();
            }
            else
            {
                base.tE();
            }
        }
        /// <summary>
        /// Runs only when ty() is at least 3. The packet type is the high four bits of the first
        /// byte, so a leading 0x30 gives type 3, and the name comes from Rfs.h.
        /// </summary>
        private void LogPacket(Rfs packet, bool outgoing)
        {
            if (ty() < 3)
            {
                return;
            }

            RBx builder = new RBx();
            byte[] bytes = packet.EH();
            int packetType = (bytes[0] >> 4) & 0x0F;
            builder.s("[MQTT] %s packet type (%d) %s.\r\n", outgoing ? "Outgoing" : "Incoming", packetType, Rfs.h(packetType));
            builder.GJ(bytes);
            H(3, builder.f(), LogCategoryPacket);
        }
        /// <summary>
        /// LogInfo, LogSession and LogVerbose use levels 1, 2 and 3. Log drops any message whose
        /// level is above ty().
        /// </summary>
        private void LogInfo(string message)
        {
            Log(1, message, LogCategoryInfo);
        }
        private void LogSession(string message, string category)
        {
            Log(2, message, category);
        }
        private void LogVerbose(string message, string category)
        {
            Log(3, message, category);
        }
        private void Log(int level, string message, string category)
        {
            if (level > ty())
            {
                return;
            }

            H(level, message, category);
        }
        /// <summary>
        /// Index i is the message state stored through X(). Df and AY convert between states and
        /// these names. Indexes 0 to 4 belong to the outgoing queue and 5 to 9 to the incoming
        /// queue, the same split AY uses when restoring.
        /// </summary>
        private static string[] MessageStateNames = new string[] { "OUTGOING_WAIT_PUBACK", "OUTGOING_WAIT_PUBREC", "OUTGOING_SEND_PUBREL", "OUTGOING_WAIT_PUBCOMP", "OUTGOING_SEND_FINISH", "INCOMING_SEND_PUBACK", "INCOMING_SEND_PUBREC", "INCOMING_WAIT_PUBREL", "INCOMING_SEND_PUBCOMP", "INCOMING_RECV_FINISH" };
    }
}
