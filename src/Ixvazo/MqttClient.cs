using System;

namespace Ixvazo {
    /// <summary>
    /// MQTT communication client.
    /// </summary>
    internal sealed class MqttClient : SecureTcpClient {
        public const int ActionConnect = 0;
        public const int ActionConnAck = 1;
        public const int ActionPublish = 2;
        public const int ActionPubAck = 3;
        public const int ActionPubRec = 4;
        public const int ActionPubRel = 5;
        public const int ActionPubComp = 6;
        public const int ActionSubscribe = 7;
        public const int ActionSubAck = 8;
        public const int ActionUnsubscribe = 9;
        // Error codes.
        public const int ErrorProtocol = 500;
        public const int ErrorPacketIdExhausted = 501;
        public const int ErrorInvalidTopic = 502;
        public const int ErrorInvalidState = 503;
        public const int ErrorMalformedState = 504;
        public const int ErrorInvalidQoS = 505;

        // Client state.
        private const int StateDisconnected = 0;
        /// <summary>
        /// clientState moves from StateDisconnected to StattorleLixing when ExecuteAction sends
        /// CONNECT, and to StattorleLixed when ProcessPacket accepts a CONNACK with code 0. A
        /// refused CONNACK, a failed connect or a disconnect set it back to 0.
        /// </summary>
        private const int StattorleLixing = 1;
        private const int StattorleLixed = 2;
        // Send state.
        private const int CommandIdle = 0;
        /// <summary>
        /// commandState becomes CommandBlocked when the transport would block and part of a packet
        /// is kept in sendBuffer. OnRequestComplete turns Blocked into CommandPending, and
        /// WaitForTimeout then flushes the leftover and returns to CommandIdle.
        /// </summary>
        private const int CommandBlocked = 1;
        private const int CommandPending = 2;

        // Other default value.
        private const int DefaultInterval = 60;
        /// <summary>
        /// Seconds to wait between rtorlelix attempts.
        /// </summary>
        private const int RtorlelixDelay = 5;

        // Connect flags; the high bit also marks failing reason codes.
        private const int HighBit = 128;
        /// <summary>
        /// Bit values in the CONNECT flags byte: 128 marks a user name, 64 a password, 32 will
        /// retain, 24 covers the two will QoS bits, 4 the will and 2 clean start. The default
        /// connectFlags of 2 asks for a clean session with no credentials and no will.
        /// </summary>
        private const int FlagPassword = 64;
        private const int FlagWillRetain = 32;
        private const int FlagWillQoSMask = 24;
        private const int FlagWill = 4;
        private const int FlagCleanStart = 2;

        // Requests.
        private const int RequestConnect = 0;
        /// <summary>
        /// These request codes select the branch of ExecuteAction's switch.
        /// </summary>
        private const int RequestPublish = 1;
        private const int RequestSubscribe = 2;
        private const int RequestUnsubscribe = 3;
        private const int RequestDisconnect = 4;

        /// <summary>
        /// SwitchPort swaps between these two ports only when the current port is exactly one of
        /// them.
        /// </summary>
        private const int DefaultPort = 1883;
        private const int DefaultSecurePort = 8883;
        /// <summary>
        /// Protocol level byte written into CONNECT. protocolVersion holds one of these two, and
        /// GetProtocolVersionCode maps them to 0 and 1.
        /// </summary>
        private const int ProtocolLevel311 = 4;
        private const int ProtocolLevel5 = 5;
        // MQTT V5 property identifiers.
        private const int PropIdPayloadFormatIndicator = 1;
        /// <summary>
        /// Wire identifier bytes of MQTT 5 properties. WriteProperties maps the text names below to
        /// these, and ReadProperties maps them back.
        /// </summary>
        private const int PropIdMessageExpInterval = 2;
        private const int PropIdContentType = 3;
        private const int PropIdResponseTopic = 8;
        private const int PropIdCorrelationData = 9;
        private const int PropIdSubscriptionIdentifier = 11;
        private const int PropIdSessionExpInterval = 17;
        private const int PropIdAssignedClientIdentifier = 18;
        private const int PropIdServerKeepAlive = 19;
        private const int PropIdAuthenticationMethod = 21;
        private const int PropIdAuthenticationData = 22;
        private const int PropIdRequestProblemInformation = 23;
        private const int PropIdWillDelayInterval = 24;
        private const int PropIdRequestResponseInformation = 25;
        private const int PropIdResponseInformation = 26;
        private const int PropIdServerReference = 28;
        private const int PropIdReasonString = 31;
        private const int PropIdReceiveMaximum = 33;
        private const int PropIdTopicAliasMaximum = 34;
        private const int PropIdTopicAlias = 35;
        private const int PropIdMaximumQoS = 36;
        private const int PropIdRetainAvailable = 37;
        private const int PropIdUserProperty = 38;
        private const int PropIdMaximumPacketSize = 39;
        private const int PropIdWildcardSubscriptionAvailable = 40;
        private const int PropIdSubscriptionIdentifierAvailable = 41;
        private const int PropIdSharedSubscriptionAvailable = 42;
        /// <summary>
        /// Text names under which properties are kept in the name/value stacks and shown as JSON;
        /// WriteProperties matches them case-insensitively. ClientTopicAliasMax and
        /// ServerTopicAliasMax split the one TopicAliasMaximum identifier by direction: the first
        /// is sent in CONNECT, and a received CONNACK value is renamed to the second.
        /// </summary>
        public const string PropPayloadFormatIndicator = "PayloadFormatIndicator";
        public const string PropMessageExpInterval = "MessageExpInterval";
        public const string PropContentType = "ContentType";
        public const string PropResponseTopic = "ResponseTopic";
        public const string PropCorrelationData = "CorrelationData";
        public const string PropSubscriptionIdentifier = "SubscriptionIdentifier";
        public const string PropSessionExpInterval = "SessionExpInterval";
        public const string PropAssignedClientIdentifier = "AssignedClientIdentifier";
        public const string PropServerKeepAliveValue = "ServerKeepAlive";
        public const string PropAuthenticationMethod = "AuthenticationMethod";
        public const string PropAuthenticationData = "AuthenticationData";
        public const string PropRequestProblemInformation = "RequestProblemInformation";
        public const string PropWillDelayInterval = "WillDelayInterval";
        public const string PropRequestResponseInformation = "RequestResponseInformation";
        public const string PropResponseInfo = "ResponseInformation";
        public const string PropServerReferenceText = "ServerReference";
        public const string PropReasonStringText = "ReasonString";
        public const string PropReceiveMaximumValue = "ReceiveMaximum";
        public const string PropTopicAliasMaximum = "TopicAliasMaximum";
        public const string PropClientTopicAliasMaxName = "ClientTopicAliasMax";
        public const string PropServerTopicAliasMax = "ServerTopicAliasMax";
        public const string PropTopicAliasName = "TopicAlias";
        public const string PropMaximumQoSName = "MaximumQoS";
        public const string PropRetainAvailableName = "RetainAvailable";
        public const string PropUserPropertyName = "UserProperty";
        public const string PropMaximumPacketSizeName = "MaximumPacketSize";
        public const string PropWildcardSubAvailableName = "WildcardSubscriptionAvailable";
        public const string PropSubIdAvailableName = "SubscriptionIdentifierAvailable";
        public const string PropSharedSubAvailableName = "SharedSubscriptionAvailable";
        private int clientState;
        private int commandState;
        private bool retain;
        private bool duplicate;
        private bool sessionPresent;
        /// <summary>
        /// Millisecond timestamps of the last received and last sent packet, updated only while the
        /// keep alive interval is above 0. WaitForTimeout compares them with the interval to decide
        /// on a PINGREQ.
        /// </summary>
        private long lastReceiveTime;
        private long lastSendTime;
        /// <summary>
        /// Time the outstanding PINGREQ was sent. 0 means none is outstanding, and a PINGRESP
        /// resets it to 0.
        /// </summary>
        private long pingSentTime;
        /// <summary>
        /// autoRtorlelix is the user setting. rtorlelixAllowed is set only after a connect fully
        /// succeeds and is cleared by Connect, Disconnect and Rtorlelix, so a transport error
        /// triggers Rtorlelix only when both are true.
        /// </summary>
        private bool autoRtorlelix;
        private bool rtorlelixAllowed;
        private int keepAliveInterval;
        /// <summary>
        /// Takes every transport call in place of the base class while useWebSocket is true.
        /// </summary>
        private ProtocolForwarder forwarder;
        private bool useWebSocket;
        /// <summary>
        /// Reason code sent in a v5 DISCONNECT, and overwritten by the code carried in a v5
        /// DISCONNECT from the server.
        /// </summary>
        private int disconnectReasonCode;
        private int subscriptionIdentifier;
        private INetworkSender eventSink;
        /// <summary>
        /// Holds one event raised off the ActiveThread until WaitForTimeout runs it on that thread.
        /// </summary>
        private PendingOperation pendingOperation;
        /// <summary>
        /// Separator between topic filters in Subscribe and Unsubscribe; the default is a comma.
        /// </summary>
        private string topicDelimiter = Convert.ToString(',');
        /// <summary>
        /// When non-empty, Subscribe uses this text instead of its qos argument and then clears it,
        /// so it applies to one call.
        /// </summary>
        private string topicQosArray = String.Empty;
        /// <summary>
        /// receiveBuffer collects bytes until a whole packet can be parsed. sendBuffer holds the
        /// unsent tail of a packet whose send would block.
        /// </summary>
        private ByteBuffer2 receiveBuffer = new ByteBuffer2();
        private ByteBuffer2 sendBuffer = new ByteBuffer2();
        /// <summary>
        /// outgoingMessages holds sent QoS 1 and 2 PUBLISH packets until PUBACK or PUBCOMP.
        /// incomingMessages holds received QoS 2 packets until PUBREL. subUnsubPackets holds
        /// SUBSCRIBE and UNSUBSCRIBE packets until their ack. Ids held in outgoingMessages and
        /// subUnsubPackets count as in use for NextPacketId.
        /// </summary>
        private ObjectList outgoingMessages = new ObjectList();
        private ObjectList incomingMessages = new ObjectList();
        private ObjectList subUnsubPackets = new ObjectList();
        private ObjectList reservedPackets = new ObjectList();
        /// <summary>
        /// When non-empty, SaveSession writes to this path and RestoreSession reads from it.
        /// </summary>
        private string sessionStateFile = String.Empty;
        /// <summary>
        /// Seconds after which an unacknowledged 3.1.1 publish is resent by WaitForTimeout; 0 turns
        /// timer republish off.
        /// </summary>
        private int republishInterval = DefaultInterval;
        private string clientId = String.Empty;
        private string userName = String.Empty;
        private string password = String.Empty;
        private string willTopic = String.Empty;
        private string willMessage = String.Empty;
        /// <summary>
        /// Next candidate packet id, kept within 1 to 65535.
        /// </summary>
        private int nextPacketId = 1;
        private int connectFlags = FlagCleanStart;
        /// <summary>
        /// Id of the last QoS 1 or 2 publish, or -1 after a QoS 0 publish.
        /// </summary>
        private int outgoingPacketId = -1;
        /// <summary>
        /// Most recent received PUBLISH, read by the IncomingUserProp settings. It starts as an
        /// empty packet so those reads work before any message arrives.
        /// </summary>
        private PublishPacket lastIncomingMessage = new PublishPacket(false, 0, false, String.Empty, 0, SecurityProvider.EmptyBytes);
        /// <summary>
        /// Carries only user properties. CreatePublishPacket copies them into every v5 publish for
        /// as long as any are set.
        /// </summary>
        private PublishPacket outgoingUserMessage = new PublishPacket(false, 0, false, String.Empty, 0, SecurityProvider.EmptyBytes);
        private string host = String.Empty;
        private string serverUri = String.Empty;

        /// <summary>
        /// Set through SetProtocolVersionCode; it decides the v5 branches throughout packet
        /// building and parsing.
        /// </summary>
        private int protocolVersion = ProtocolLevel311;
        /// <summary>
        /// Each pair of stacks keeps property names and values at matching indexes. Connect and
        /// will properties go into CONNECT, and the connAck pair is filled from CONNACK. The
        /// disconnect pair is sent in and read from DISCONNECT, and the outgoing pair goes into
        /// each PUBLISH.
        /// </summary>
        private ValueStack connectPropNames = new ValueStack();
        private ValueStack connectPropValues = new ValueStack();
        private ValueStack willPropNames = new ValueStack();
        private ValueStack willPropValues = new ValueStack();
        private ValueStack connAckPropNames = new ValueStack();
        private ValueStack connAckPropValues = new ValueStack();
        private ValueStack disconnectPropNames = new ValueStack();
        private ValueStack disconnectPropValues = new ValueStack();
        private ValueStack outgoingPropNames = new ValueStack();
        private ValueStack outgoingPropValues = new ValueStack();
        /// <summary>
        /// Comma-separated per-topic subscription options for v5 SUBSCRIBE;
        /// CreateSubscriptionPacket shows how shorter lists are stretched.
        /// </summary>
        private string topicRapArray = String.Empty;
        private string topicNlArray = String.Empty;
        private string topicRhArray = String.Empty;

        /// <summary>
        /// Constructor of MQTT client.
        /// </summary>
        public MqttClient(object listener, object owner)
            : base(listener, owner) {
            // A listener that is not an INetworkSender leaves eventSink null, and every callback
            // below then does nothing.
            if (listener is INetworkSender) {
                eventSink = (INetworkSender)listener;
            } // if

            // Both helpers receive this client; Reset replaces the forwarder again.
            pendingOperation = new PendingOperation(this);
            forwarder = new ProtocolForwarder(this);

            // Sets the base transport's text encoding, not the client id; the local SetClientId
            // stores the client id.
            base.SetEncoding("UTF-8");
            // Starts on the plain port 1883; SwitchPort and Connect may change it.
            SetRemotePort(DefaultPort);
        }

        /// <summary>
        /// Opens or close the connection to the MQTT broker.
        /// </summary>
        /// <param name="value">Open connection.</param>
        public void SetConnectionOpen(bool value) {
            // Opening connects to the stored URI and port. Closing sends DISCONNECT only when the
            // MQTT session is up, so closing an idle client does nothing.
            if(value) {
                Connect(GetServerUri(), GetRemotePort());
            } else {
                if(IsConnected()) {
                    Disconnect();
                } // if
            } // if
        }
        
        /// <summary>
        /// Shows whether the client is connected to the MQTT broker.
        /// </summary>
        /// <returns>true if the client is connected; false otherwise.</returns>
        public override bool IsConnected() {
            // Needs both a CONNACK accepted by ProcessPacket and a live transport, so a dropped
            // socket reads as disconnected even before the state is reset.
            return clientState == StattorleLixed && IsTransportConnected();
        }

        /// <summary>
        /// Gets the server name or IP address of the MQTT broker as a string.
        /// </summary>
        /// <returns>MQTT broker address.</returns>
        public string Address() {
            return host;
        }
        
        /// <summary>
        /// Sets the server name or IP address of the MQTT broker to connect to.
        /// </summary>
        /// <param name="value">MQTT broker address.</param>
        public void SetAddress(string value) {
            host = value;
            // The address is also given to the base transport as the local host, and
            // SetTransportConnected copies it to the forwarder.
            SetLocalHost(value);
        }

        /// <summary>
        /// Sets the URL of the MQTT broker to connect to.
        /// </summary>
        /// <param name="value">MQTT broker URL.</param>
        public void SetServerUri(string value) {
            useWebSocket = (value.ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith("ws://", StringComparison.Ordinal) || value.ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith("wss://", StringComparison.Ordinal));
            serverUri = value;
        }
        
        /// <summary>
        /// Gets the server name or IP address (and optionally, the TCP/IP port) of the MQTT broker as a string.
        /// </summary>
        /// <returns>MQTT broker address.</returns>
        public string GetServerUri() {
            return serverUri;
        }
        
        /// <summary>
        /// Current client ID string, used to uniquely identify the source of incoming and outgoing TCP/IP traffic.
        /// </summary>
        /// <returns>MQTT client ID.</returns>
        public string GetClientId() {
            return clientId;
        }
        
        /// <summary>
        /// Sets the client identifier string.
        /// </summary>
        /// <param name="value">MQTT client ID.</param>
        public void SetClientId(string value) {
            clientId = value;
        }

        /// <summary>
        /// Gets the desired keep alive interval.
        /// </summary>
        /// <returns>Keep alive interval.</returns>
        public override int GetKeepAliveInterval() {
            return keepAliveInterval;
        }
        
        /// <summary>
        /// Sets the maximum time (in seconds) allowed to elapse between outgoing TCP/IP transmissions.
        /// </summary>
        /// <param name="value">Keep alive interval.</param>
        public override void SetKeepAliveInterval(int value) {
            // Keep alive is written into CONNECT, so it may only change while disconnected;
            // otherwise error 212 is thrown.
            if(clientState != StateDisconnected) {
                throw new PgpException(212, "Cannot change KeepAliveInterval when already connected.");
            } // if

            keepAliveInterval = value;
        }

        /// <summary>
        /// Gets the topic to publish the Will message to.
        /// </summary>
        /// <returns>Topic to publish the Will message to.</returns>
        public string GetWillTopic() {
            return willTopic;
        }
        
        /// <summary>
        /// Sets the topic to which the client will publish its Last Will and Testament (LWT) message to, if it should disappear.
        /// </summary>
        /// <param name="value">Topic to publish the Will message to.</param>
        public void SetWillTopic(string value) {
            if (clientState != StateDisconnected) {
                throw new PgpException(212, "You cannot change WillTopic when already connected.");
            } // if

            // An empty topic clears the will flag; CreattorleLixPacket also drops the will QoS and
            // retain bits then.
            if (value == null || value.Length == 0) {
                connectFlags = connectFlags & (~FlagWill);
                willTopic = String.Empty;
            } else {
                connectFlags = connectFlags | FlagWill;
                willTopic = value;
            } // if
        }

        /// <summary>
        /// Gets the password to authenticate with.
        /// </summary>
        /// <returns>Password.</returns>
        public string GetPassword() {
            return password;
        }
        
        /// <summary>
        /// Sets the password to authenticate with the MQTT broker.
        /// </summary>
        /// <param name="value">Password.</param>
        public void SetPassword(string value) {
            // A null or empty password clears the password flag, so CONNECT carries no password
            // field.
            if (value == null || value.Length == 0) {
                connectFlags = connectFlags & (~FlagPassword);
                password = String.Empty;
            } else {
                connectFlags = connectFlags | FlagPassword;
                password = value;
            } // if
        }

        /// <summary>
        /// Gets the user name to use for authentication.
        /// </summary>
        /// <returns>User name.</returns>
        public string UserName() {
            return userName;
        }
        
        /// <summary>
        /// Sets the user name to use for authentication to the MQTT broker.
        /// </summary>
        /// <param name="value">User name.</param>
        public void SetUserName(string value) {
            if (value == null || value.Length == 0) {
                connectFlags = connectFlags & (~HighBit); // user name flag
                userName = String.Empty;
            } else {
                connectFlags = connectFlags | HighBit; // user name flag
                userName = value;
            } // if
        }

        /// <summary>
        /// Gets the message to send with the LWT.
        /// </summary>
        /// <returns>WillMessage.</returns>
        public string GetWillMessage() {
            return willMessage;
        }
        
        /// <summary>
        /// Sets the message to publish to the Will topic.
        /// </summary>
        /// <param name="value">WillMessage.</param>
        public void SetWillMessage(string value) {
            if (clientState != StateDisconnected) {
                throw new PgpException(212, "You cannot change WillMessage when already connected.");
            } // if

            willMessage = value;
        }

        /// <summary>
        /// Gets the Clean Start flag value.
        /// </summary>
        /// <returns>Clean Start flag.</returns>
        public bool CleanSession() {
            return (connectFlags & FlagCleanStart) != 0;
        }
        
        /// <summary>
        /// Sets the Clean Start flag.
        /// </summary>
        /// <param name="value">Clean Start flag.</param>
        public void SetCleanSession(bool value) {
            if(value) {
                connectFlags = connectFlags | FlagCleanStart;
            } else {
                connectFlags = connectFlags & (~FlagCleanStart);
            } // if
        }
        /// <summary>
        /// Shows whether the will message should be retained.
        /// </summary>
        /// <returns>Will retain flag.</returns>
        public bool GetWillRetain() {
            return (connectFlags & FlagWillRetain) != 0;
        }
        
        /// <summary>
        /// Sets whether the will message should be retained.
        /// </summary>
        /// <param name="value">Will retain flag.</param>
        public void SetWillRetain(bool value) {
            if (clientState != StateDisconnected) {
                throw new PgpException(212, "You cannot change WillRetain when already connected.");
            } // if

            if (value) {
                connectFlags = connectFlags | FlagWillRetain;
            } else {
                connectFlags = connectFlags & (~FlagWillRetain);
            } // if
        }

        /// <summary>
        /// Gets the Quality of Service of the last will message.
        /// </summary>
        /// <returns>QoS.</returns>
        public int GetWillQoS() {
            // The will QoS sits in bits 3 and 4. Flags 18 give (18 & 24) >> 3 = 16 >> 3 = 2.
            return (connectFlags & FlagWillQoSMask) >> 3;
        }
        
        /// <summary>
        /// Sets the QoS to publish the will message with.
        /// </summary>
        /// <param name="value">QoS.</param>
        public void SetWillQoS(int value) {
            if (clientState != StateDisconnected) {
                throw new PgpException(212, "You cannot change WillQoS when already connected.");
            } // if

            // QoS outside 0 to 2 throws 505 before the flags change. The old bits are cleared
            // first; QoS 2 then sets 2 << 3 = 16, and QoS 0 leaves them clear.
            ValidateQoS(value);
            connectFlags = connectFlags & (~FlagWillQoSMask);
            if(value > 0) {
                connectFlags = connectFlags | value << 3;
            } // if
        }

        /// <summary>
        /// Gets the subscribe and unsubscribe packets awaiting acknowledgement.
        /// </summary>
        /// <returns>Subscription packet list.</returns>
        public ObjectList GetSubscriptionPackets() {
            // Returns the list itself, so a caller's changes affect ack matching and packet id
            // allocation.
            return subUnsubPackets;
        }

        /// <summary>
        /// Sent packets with QoS greater than 0.
        /// </summary>
        /// <returns>QoS 1 & 2 packet list.</returns>
        public ObjectList GetOutgoingMessages() {
            // Returns the live queue that acks are matched against; removing entries changes which
            // ids NextPacketId treats as free.
            return outgoingMessages;
        }
        
        /// <summary>
        /// Gets the incoming messages awaiting completion.
        /// </summary>
        /// <returns>Incoming message list.</returns>
        public ObjectList IncomingMessages() {
            return incomingMessages;
        }

        /// <summary>
        /// Whether the client is ready to send with no leftover data pending.
        /// </summary>
        /// <returns>true if is ready; false otherwise.</returns>
        public override bool IsSecurelyConnected() {
            // Ready means the active transport reports ready and no blocked bytes remain in
            // sendBuffer.
            return IsTransportReady() && (sendBuffer.GetLength() == 0);
        }
        
        /// <summary>
        /// Gets MQTT protocol version.
        /// </summary>
        /// <returns>0 if version equals to 3.1.1; 1 if version equals to 5.0.</returns>
        public int GetProtocolVersionCode() {
            // Any level other than 4 reports 1; SetProtocolVersionCode stores only levels 4 and 5.
            if(protocolVersion != ProtocolLevel311) {
                return 1;
            } else {
                return 0;
            } // if
        }
        
        /// <summary>
        /// Sets the MQTT protocol version of the client.
        /// </summary>
        /// <param name="value">0 for MQTT 3.1.1, 1 for MQTT 5.0.</param>
        public void SetProtocolVersionCode(int value) {
            // Only 0 and 1 are accepted. Other values throw 202 and leave the version as it was.
            if(value == 0) {
                protocolVersion = ProtocolLevel311;
            } else if(value == 1) {
                protocolVersion = ProtocolLevel5;
            } else {
                throw new PgpException(202, "Invalid MQTT version value. Valid version value is : MQTTv3 or MQTTv5");
            } // if
        }

        /// <summary>
        /// Shows whether the MQTT protocol version is 5.0.
        /// </summary>
        /// <returns>true if is 5.0; false otherwise.</returns>
        public bool IsProtocolV5() {
            return protocolVersion == ProtocolLevel5;
        }

        /// <summary>
        /// Reads or writes one named setting. A valueless property is a read and returns its text;
        /// one with a value is a write and returns an empty string. Names not matched here go to
        /// the WebSocket forwarder when useWebSocket is set, and to the base class otherwise.
        /// </summary>
        protected internal override string ApplyConfigProperty(ConfigProperty property) {
            // ProtocolVersion is read-only here; a write matches this branch and ends at the final
            // return without changing anything.
            if(property.IsNamed("ProtocolVersion")) {
                if(property.IsValueless()) {
                    // Returns the raw level byte (4 or 5), not the 0/1 code used by SetProtocolVersionCode.
                    return protocolVersion.ToString() ?? "";
                } // if
            } else if(property.IsNamed("WillQoS")) {
                if(property.IsValueless()) {
                    return GetWillQoS().ToString() ?? "";
                } else {
                    SetWillQoS(property.GetIntValue());
                } // if
            } else if(property.IsNamed("WillRetain")) {
                if(property.IsValueless()) {
                    return GetWillRetain().ToString() ?? "";
                } else {
                    SetWillRetain(property.GetBooleanValue());
                } // if
            } else if(property.IsNamed("Retain")) {
                if (property.IsValueless()) {
                    return retain.ToString() ?? "";
                } else {
                    retain = property.GetBooleanValue();
                } // if
            } else if(property.IsNamed("Duplicate")) {
                if (property.IsValueless()) {
                    return duplicate.ToString() ?? "";
                } else {
                    duplicate = property.GetBooleanValue();
                } // if
            } else if(property.IsNamed("SessionPresent")) {
                if(property.IsValueless()) { // only valid in getValue
                    // Outside a connection an empty string is returned instead of the flag from an
                    // earlier session.
                    if(IsConnected()) {
                        return sessionPresent.ToString() ?? "";
                    } else {
                        return "";
                    } // if
                } // if
            } else if(property.IsNamed("TopicDelimiter")) {
                if (property.IsValueless()) {
                    return topicDelimiter ?? "";
                } else {
                    // Stored raw and handed to SubscriptionPacket and the topic split in
                    // CreateSubscriptionPacket.
                    topicDelimiter = property.GetRawValue();
                } // if
            } else if(property.IsNamed("TopicQoSArray")) {
                if (property.IsValueless()) {
                    return topicQosArray ?? "";
                } else {
                    topicQosArray = property.GetRawValue();
                } // if
            } else if(property.IsNamed("LogLevel")) {
                if(property.IsValueless()) {
                    return GetLogLevel().ToString() ?? "";
                } else {
                    SetLogLevel(property.GetIntValue());
                } // if
            } else if(property.IsNamed("AutoRtorlelix")) {
                if(property.IsValueless()) {
                    return autoRtorlelix.ToString() ?? "";
                } else {
                    autoRtorlelix = property.GetBooleanValue();
                } // if
            } else if(property.IsNamed("SessionStateFile")) {
                if(property.IsValueless()) {
                    return sessionStateFile ?? "";
                } else {
                    sessionStateFile = property.GetRawValue();
                } // if
            } else if(property.IsNamed("RepublishInterval")) {
                if(property.IsValueless()) {
                    return republishInterval.ToString() ?? "";
                } else {
                    // Negative values are clamped to 0, which turns timer republish off; 30 stays
                    // 30.
                    republishInterval = property.GetIntValue();
                    if(republishInterval < 0) {
                        republishInterval = 0;
                    } // if
                } // if
            } else if(property.IsNamed("SendCustomPacket")) {
                if(!property.IsValueless()) {
                    // The value is hex text of a complete encoded packet. It is sent as is through
                    // SendPacket, so the v5 limit checks still apply to it.
                    MqttPacket ad = new MqttPacket(StringHelper.HexToBytes(property.GetRawValue()));
                    SendPacket(ad);
                } // if
            } else if(property.IsNamed("OutgoingPacketId") && property.IsValueless()) {
                return outgoingPacketId.ToString() ?? "";
            } else if(property.IsNamed("ConnectProperties")) {
                if(property.IsValueless()) {
                    return PropertiesToJson(connectPropNames, connectPropValues);
                } else {
                    // Replaces the whole connect property set with the JSON object's entries; an
                    // empty string clears it.
                    PropertiesFromJson(property.GetRawValue(), connectPropNames, connectPropValues);
                } // if
            } else if(property.IsNamed("ConnAckProperties") && property.IsValueless()) {
                // Read-only: these properties are filled from CONNACK.
                return PropertiesToJson(connAckPropNames, connAckPropValues);
            } else if(property.IsNamed("DisconnectProperties")) {
                if(property.IsValueless()) {
                    return PropertiesToJson(disconnectPropNames, disconnectPropValues);
                } else {
                    PropertiesFromJson(property.GetRawValue(), disconnectPropNames, disconnectPropValues);
                } // if
            } else if(property.IsNamed("DisconnectReasonCode")) {
                if(property.IsValueless()) {
                    return disconnectReasonCode.ToString() ?? "";
                } else {
                    disconnectReasonCode = property.GetIntValue();
                } // if
            } else if(property.IsNamed("WillProperties")) {
                if (property.IsValueless()) {
                    return PropertiesToJson(willPropNames, willPropValues);
                } else {
                    PropertiesFromJson(property.GetRawValue(), willPropNames, willPropValues);
                } // if
            } else if(property.IsNamed("SubscriptionIdentifier")) {
                if (property.IsValueless()) {
                    return subscriptionIdentifier.ToString() ?? "";
                } else {
                    subscriptionIdentifier = property.GetIntValue();
                } // if
            } else if(property.IsNamed("TopicNLArray")) {
                if (property.IsValueless()) {
                    return topicNlArray;
                } else {
                    topicNlArray = property.GetRawValue();
                } // if
            } else if(property.IsNamed("TopicRAPArray")) {
                if (property.IsValueless()) {
                    return topicRapArray;
                } else {
                    topicRapArray = property.GetRawValue();
                } // if
            } else if(property.IsNamed("TopicRHArray")) {
                if (property.IsValueless()) {
                    return topicRhArray;
                } else {
                    topicRhArray = property.GetRawValue();
                } // if
            } else if(property.IsNamed("OutgoingMessageProperties")) {
                if (property.IsValueless()) {
                    return PropertiesToJson(outgoingPropNames, outgoingPropValues);
                } else {
                    PropertiesFromJson(property.GetRawValue(), outgoingPropNames, outgoingPropValues);
                } // if
            } else if(property.IsNamed(PropClientTopicAliasMaxName)) {
                if(property.IsValueless()) {
                    // Looks the name up case-insensitively in the connect properties and reports 0
                    // when it was never set.
                    int ae = FindProperty(connectPropNames, PropClientTopicAliasMaxName);
                    if(ae < 0) return Convert.ToString(0);
                    return connectPropValues.ItemAsText(ae);
                } else {
                    // Stored as the text of the integer so WriteProperties can read it back with
                    // ItemAsInt.
                    SetProperty(connectPropNames, connectPropValues, PropClientTopicAliasMaxName, Convert.ToString(property.GetIntValue()) ?? "");
                } // if
            } else if(property.IsNamed(PropServerTopicAliasMax)) {
                if(property.IsValueless()) {
                    int ae = FindProperty(connAckPropNames, PropServerTopicAliasMax);
                    if(ae < 0) return Convert.ToString(0);
                    return connAckPropValues.ItemAsText(ae);
                } else {
                    // Writes into the CONNACK property set under the renamed server alias name.
                    SetProperty(connAckPropNames, connAckPropValues, PropServerTopicAliasMax, Convert.ToString(property.GetIntValue()) ?? "");
                } // if
            } else if(property.IsNamed(PropResponseTopic)) {
                if(property.IsValueless()) {
                    // ResponseTopic lives in the outgoing publish properties and reads as empty
                    // when unset.
                    int ag = FindProperty(outgoingPropNames, PropResponseTopic);
                    if(ag < 0) return "";
                    return outgoingPropValues.ItemAsText(ag);
                } else {
                    SetProperty(outgoingPropNames, outgoingPropValues, PropResponseTopic, property.GetRawValue());
                } // if
            } else if(property.IsNamed("SessionExpInterval")) {
                if(property.IsValueless()) {
                    // SessionExpInterval reads as an empty string, not 0, when unset.
                    int ah = FindProperty(connectPropNames, "SessionExpInterval");
                    if(ah < 0) return "";
                    return connectPropValues.ItemAsText(ah);
                } else {
                    SetProperty(connectPropNames, connectPropValues, "SessionExpInterval", Convert.ToString(property.GetIntValue()) ?? "");
                } // if
            } else if(property.IsNamed("TopicAlias")) {
                if(property.IsValueless()) {
                    // TopicAlias is kept in the outgoing publish properties; while it is set,
                    // PublishRaw accepts an empty topic.
                    int ai = FindProperty(outgoingPropNames, "TopicAlias");
                    if(ai < 0) return Convert.ToString(0);
                    return outgoingPropValues.ItemAsText(ai);
                } else {
                    SetProperty(outgoingPropNames, outgoingPropValues, "TopicAlias", Convert.ToString(property.GetIntValue()) ?? "");
                } // if
            } else if(property.IsNamed("OutgoingUserPropCount")) {
                // Works on copies of the outgoing user properties. A read returns the count; a
                // write passes the value to RemoveItem on both copies and stores them back into
                // outgoingUserMessage.
                ValueStack aj = new ValueStack();
                ValueStack ak = new ValueStack();
                outgoingUserMessage.CopyUserPropertiesTo(aj, ak);
                if(property.IsValueless()) {
                    return Convert.ToString(aj.Count()) ?? "";
                } else {
                    aj.RemoveItem(property.GetIntValue());
                    ak.RemoveItem(property.GetIntValue());
                    outgoingUserMessage.ReplaceUserProperties(aj, ak);
                } // if
            } else if (property.IsNamed("OutgoingUserPropName")) {
                // A read returns the name at the property's index. A write puts the new name there
                // through InsertString and stores both lists back, leaving the values as they
                // were.
                ValueStack al = new ValueStack();
                ValueStack am = new ValueStack();
                outgoingUserMessage.CopyUserPropertiesTo(al, am);
                if (property.IsValueless()) {
                    return al.ItemAsText(property.GetIndex());
                } else {
                    al.InsertString(property.GetIndex(), property.GetRawValue());
                    outgoingUserMessage.ReplaceUserProperties(al, am);
                } // if
            } else if (property.IsNamed("OutgoingUserPropValue"))
            {
                // Same as the name setting, but on the value list, leaving names as they were.
                ValueStack an = new ValueStack();
                ValueStack ao = new ValueStack();
                outgoingUserMessage.CopyUserPropertiesTo(an, ao);
                if (property.IsValueless()) {
                    return ao.ItemAsText(property.GetIndex());
                } else {
                    ao.InsertString(property.GetIndex(), property.GetRawValue());
                    outgoingUserMessage.ReplaceUserProperties(an, ao);
                } // if
            } else if(property.IsNamed("IncomingUserPropCount") && property.IsValueless()) {
                // Read-only views of the user properties of the last received PUBLISH, taken
                // through copies.
                ValueStack ap = new ValueStack();
                ValueStack aq = new ValueStack();
                lastIncomingMessage.CopyUserPropertiesTo(ap, aq);
                return ap.Count().ToString() ?? "";
            } else if(property.IsNamed("IncomingUserPropName") && property.IsValueless()) {
                ValueStack ar = new ValueStack();
                ValueStack @as = new ValueStack();
                lastIncomingMessage.CopyUserPropertiesTo(ar, @as);
                return ar.ItemAsText(property.GetIndex());
            } else if(property.IsNamed("IncomingUserPropValue") && property.IsValueless()) {
                ValueStack at = new ValueStack();
                ValueStack au = new ValueStack();
                lastIncomingMessage.CopyUserPropertiesTo(at, au);
                return au.ItemAsText(property.GetIndex());
            } else {
                if(useWebSocket) {
                    return forwarder.ApplyConfigProperty(property);
                } else {
                    return base.ApplyConfigProperty(property);
                } // if
            } // if

            return "";
        }

        /// <summary>
        /// Returns the client to its constructed state: every setting, queue and property set is
        /// cleared, the forwarder is replaced, and ResetConnectionState drops per-connection state.
        /// Unlike a plain disconnect, this also empties the session queues.
        /// </summary>
        public override void Reset() {
            base.Reset();
            connectFlags = FlagCleanStart;
            keepAliveInterval = 0;
            protocolVersion = ProtocolLevel311;
            clientId = String.Empty;
            userName = String.Empty;
            password = String.Empty;
            willTopic = String.Empty;
            willMessage = String.Empty;
            nextPacketId = 1;
            retain = false;
            duplicate = false;

            topicDelimiter = Convert.ToString(',');
            topicQosArray = String.Empty;

            outgoingMessages.Clear();
            incomingMessages.Clear();
            subUnsubPackets.Clear();
            reservedPackets.Clear();

            autoRtorlelix = false;
            sessionStateFile = String.Empty;

            useWebSocket = false;
            // A new forwarder drops any settings earlier applied to the old one through
            // ApplyConfigProperty.
            forwarder = new ProtocolForwarder(this);

            republishInterval = DefaultInterval;

            host = String.Empty;
            serverUri = String.Empty;
            base.SetEncoding("UTF-8");

            outgoingPacketId = -1;
            SetRemotePort(DefaultPort);

            connectPropNames.Clear();
            connectPropValues.Clear();
            willPropNames.Clear();
            willPropValues.Clear();
            connAckPropNames.Clear();
            connAckPropValues.Clear();
            disconnectPropNames.Clear();
            disconnectPropValues.Clear();
            outgoingPropNames.Clear();
            outgoingPropValues.Clear();

            disconnectReasonCode = 0;
            subscriptionIdentifier = 0;
            topicRapArray = String.Empty;
            topicNlArray = String.Empty;
            topicRhArray = String.Empty;

            ResetConnectionState();
        }

        /// <summary>
        /// Clears only what belongs to one connection: the session flag, the state, the buffers,
        /// the timers and the command state. Queues and settings stay, so unacknowledged QoS
        /// messages survive a drop and can be resent after the next connect. Reset and
        /// OnDisconnectionComplete both call it.
        /// </summary>
        private void ResetConnectionState() {
            sessionPresent = false;

            clientState = StateDisconnected;
            receiveBuffer.Clear();

            lastReceiveTime = 0;
            lastSendTime = 0;
            pingSentTime = 0;
            rtorlelixAllowed = false;

            sendBuffer.Clear();
            commandState = CommandIdle;
        }

        /// <summary>
        /// A PgpException from closing is swallowed so it does not stop RaiseInterrupt; both steps
        /// run under SyncLock.
        /// </summary>
        public override void Interrupt() {
            lock (SyncLock) {
                try {
                    SetConnectionOpen(false);
                } catch(PgpException) {
                }

                RaiseInterrupt();
            } // lock
        }
        
        public override void Connect(string uri, int port) {
            // Blocks auto rtorlelix until this connect finishes; ExecuteAction sets it again on
            // success.
            rtorlelixAllowed = false;
            // The URI is stored first so SetServerUri reevaluates useWebSocket before a transport
            // is chosen.
            SetServerUri(uri);
            SetRemotePort(port);

            // CONNECT is built at this point, so the flags and properties set before this call are
            // the ones sent.
            ExecuteAction(RequestConnect, CreattorleLixPacket());
        }

        public override void Disconnect() {
            // Cleared first so the disconnect is not treated as a drop to rtorlelix from.
            rtorlelixAllowed = false;

            ExecuteAction(RequestDisconnect, CreateDisconnectPacket());
        }

        public void Subscribe(string topicFilter, int qos) {
            string ae;
            // The QoS text comes from TopicQoSArray when set, otherwise from qos; 8 is the
            // SUBSCRIBE packet type. If ExecuteAction throws, the array keeps its value.
            if (topicQosArray.Length > 0) {
                ae = topicQosArray;
            }  
            else { 
                ae = Convert.ToString(qos) ?? "";
            } // if
            string ac = ae;

            MqttPacket ad = CreateSubscriptionPacket(8, topicFilter, ac);
            ExecuteAction(RequestSubscribe, ad);

            topicQosArray = String.Empty;
        }

        public void Unsubscribe(string topicFilter) {
            // 10 is the UNSUBSCRIBE packet type, and no QoS list is passed.
            MqttPacket ab = CreateSubscriptionPacket(10, topicFilter, String.Empty);
            ExecuteAction(RequestUnsubscribe, ab);
        }

        public void Publish(string topic, int qos, string message) {
            // The text becomes bytes through StringHelper.ToByteArray before the raw publish.
            PublishRaw(topic, qos, StringHelper.ToByteArray(message));
        }

        public void PublishRaw(string topic, int qos, byte[] payload) {
            // Topic checks are skipped only when the topic is empty and a TopicAlias outgoing
            // property exists, so the alias can stand in for the name. A non-empty topic is always
            // checked.
            if(!StringHelper.IsEmpty(topic) || outgoingPropNames.IndexOf("TopicAlias") < 0) {
                ValidateTopicName(topic);
            } // if

            ValidateQoS(qos);

            MqttPacket ad = CreatePublishPacket(topic, qos, payload);
            ExecuteAction(RequestPublish, ad);

            // Duplicate and Retain apply to one publish and are cleared once ExecuteAction
            // returns, for every QoS.
            duplicate = false;
            retain = false;
        }

        /// <summary>
        /// Writes one line per queued message as STATE|HEX, where STATE is a MessageStates name and
        /// HEX the encoded packet. Outgoing entries come first. A line holding one space follows
        /// when incoming entries exist, and then incoming entries other than QoS 1. The text is
        /// written to SessionStateFile when one is set, and is returned.
        /// </summary>
        public string SaveSession() {
            TextBuffer aa = new TextBuffer();

            LogNotice("Saving session data...", CategorySession);

            lock (SyncLock) {
                LogVerbose("Outgoing messages count: " + (outgoingMessages.GetCount()), CategorySession);

                for(int ae = 0; ae < outgoingMessages.GetCount(); ae++) {
                    PublishPacket af = (PublishPacket)outgoingMessages.Get(ae);
                    // Example: a QoS 1 message awaiting PUBACK gives OUTGOING_WAIT_PUBACK|
                    // followed by its hex bytes and CRLF.
                    aa.Add("" + (MessageStates[af.GetStateCode()]) + '|' + StringHelper.ToHex(af.Encode()) + "\r\n");
                } // for

                if(incomingMessages.GetCount() > 0) {
                    // The one-space line only separates the groups; RestoreSession skips it
                    // because it trims to empty.
                    aa.Add(' ' + "\r\n");
                } // if

                LogVerbose("Incoming messages count: " + (incomingMessages.GetCount()), CategorySession);

                for(int ag = 0; ag < incomingMessages.GetCount(); ag++) {
                    PublishPacket ah = (PublishPacket)incomingMessages.Get(ag);
                    if(((MqttPacket)ah).GetQualityOfService() != 1) {
                        aa.Add("" + (MessageStates[ah.GetStateCode()]) + '|' + StringHelper.ToHex(ah.Encode()) + "\r\n");
                    } // if
                } // for
            } // lock

            // File IO errors surface as PgpException 305 naming the path.
            if(sessionStateFile.Length > 0) {
                // Write to file.
                LogNotice("Saving session data to file '" + sessionStateFile + "'...", CategorySession);

                FileOutputStream ai = null;

                try {
                    ai = new FileOutputStream(sessionStateFile);

                    ai.kG(aa.GetBytes());
                    ai.hA();
                } catch(System.IO.IOException aj) {
                    throw new PgpException(305, "Failed to save session data to file '" + sessionStateFile + "': " + PgpException.GetMessage(aj));
                } finally {
                    if(ai != null) {
                        try {
                            ai.ou();
                        } catch(Exception) {
                        } // catch
                    } // if
                } // try
            } // if

            LogNotice("Successfully saved session data.", CategorySession);

            return aa.GetText();
        }

        /// <summary>
        /// Rebuilds the message queues from SaveSession text, appending to whatever is already
        /// queued. When SessionStateFile is set, the file contents replace the sessionData
        /// argument.
        /// </summary>
        public void RestoreSession(string sessionData) {
            if(sessionStateFile.Length > 0) {
                // Read from file.
                LogNotice("Restoring session data from file '" + sessionStateFile + "'...", CategorySession);

                FileInputStream ac = null;

                try {
                    ac = new FileInputStream(sessionStateFile);

                    byte[] ad = new byte[ac.op()];
                    ac.Read(ad, 0, ad.Length);

                    sessionData = StringHelper.ToText(ad);
                } catch(System.IO.IOException ae) {
                    throw new PgpException(305, "Failed to restore session data from file '" + sessionStateFile + "': " + PgpException.GetMessage(ae));
                } finally {
                    if(ac != null) {
                        try {
                            ac.ou();
                        } catch(Exception) {
                        } // catch
                    } // if
                } // try
            } else {
                LogNotice("Restoring session data...", CategorySession);
            } // if

            PublishPacket ab = null;

            try {
                String[] af = StringHelper.Split(sessionData, "\r\n");

                // Lines that are empty after trimming, the separator line among them, are skipped.
                for(int ag = 0; ag < af.Length; ag++) {
                    if(af[ag].Trim().Length == 0) continue;

                    String[] al = StringHelper.Split(af[ag], "|");
                    // Each entry needs a state part and a data part split on '|'; fewer parts
                    // throw 504.
                    if(al.Length < 2) {
                        throw new PgpException(504, "The state data entry is malformed.");
                    } // if

                    String ah = al[0].Trim();
                    String am = al[1].Trim();

                    // The state text must match a MessageStates name exactly, and its index
                    // becomes the packet's state code.
                    int ai = FindMessageState(ah);
                    if(ai == -1) {
                        throw new PgpException(504, "The message state is invalid.");
                    } // if

                    ab = (PublishPacket)(MqttPacket.ReadPacket(new ByteBuffer2(StringHelper.HexToBytes(am))));
                    if(ab == null) {
                        throw new PgpException(504, "The message data is malformed.");
                    } // if

                    ab.SetStateCode(ai);

                    // Indexes 0 to 4 are the OUTGOING_ states and 5 to 9 the INCOMING_ ones, so
                    // the state name alone decides the queue.
                    if(ai >= 0 && ai <= 4) { // outgoing message
                        outgoingMessages.Add(ab);
                    } else { // incoming message
                        incomingMessages.Add(ab);
                    } // if
                } // for
            } catch(PgpException) {
                // Every PgpException in the loop, the specific ones above included, becomes the
                // same 504 malformed-data error. Entries read before the failure stay queued.
                throw new PgpException(504, "The message data is malformed.");
            } // try

            // Clean session is turned off so the next CONNECT asks the broker to keep the restored
            // session.
            SetCleanSession(false);
            LogNotice("Successfully restored session data.", CategorySession);
        }

        /// <summary>
        /// Automatically select port used for protocol or switch to standard port
        /// when connecting with a different protocol.
        /// </summary>
        public override void SwitchPort() {
            // With IsConnectionModeSet true, 1883 becomes 8883; otherwise 8883 becomes 1883. Any
            // other port is left alone.
            if(IsConnectionModeSet()) {
                if((GetRemotePort()) == DefaultPort) {
                    SetRemotePort(DefaultSecurePort);
                } // if
            } else {
                if((GetRemotePort()) == DefaultSecurePort) {
                    SetRemotePort(DefaultPort);
                } // if
            } // if
        }

        /// <summary>
        /// Bytes are appended and each complete packet is handled in order. A partial packet stays
        /// in receiveBuffer until later data completes it, because the loop stops when ReadPacket
        /// returns null.
        /// </summary>
        public override void OnDataReceived(byte[] data, bool lineComplete) {
            receiveBuffer.Append(data);

            MqttPacket ac = null;

            while((ac = MqttPacket.ReadPacket(receiveBuffer)) != null) {
                ProcessPacket(ac);
            } // while
        }

        public override void OnConnectionStateChanged(int code, string description) {
            if(eventSink != null) {
                // A success status is dropped while the MQTT session is not up yet; ExecuteAction
                // raises it itself after CONNACK.
                if(code == 0 && description.Equals("OK")) {
                    if(IsConnected() == false) {
                        return;
                    } // if
                } // if

                eventSink.OnStatusMessage(code, description);
            } // if
        }

        public override void OnConnectionMessage(string message, int code, string description, string extra) {
            if(eventSink != null) {
                eventSink.OnDataReceived(message, code, description);
            } // if
        }

        /// <summary>
        /// Per-connection state is cleared before the sink hears of the event, so its handler sees
        /// a disconnected client.
        /// </summary>
        public override void OnDisconnectionComplete(int code, string description) {
            ResetConnectionState();

            if(eventSink != null) {
                eventSink.OnErrorMessage(code, description);
            } // if
        }

        public override void WriteTokenCode(int code, string text) {
            if(eventSink != null) {
                eventSink.OnProgress(code, text);
            } // if
        }

        /// <summary>
        /// While a blocked send still has bytes left, the connected event is held back, and a
        /// blocked command is marked pending for WaitForTimeout to flush. The sink gets OnConnected
        /// only when sendBuffer is empty.
        /// </summary>
        public override void OnRequestComplete() {
            if(sendBuffer.GetLength() > 0) {
                if(commandState == CommandBlocked) {
                    commandState = CommandPending;
                } // if
                return;
            } // if

            if(eventSink != null) {
                eventSink.OnConnected();
            } // if
        }

        public override void ForwardTriple(int level, string message, string category) {
            if(eventSink != null) {
                eventSink.OnWarning(level, message, category);
            } // if
        }

        /// <summary>
        /// An event raised on a thread other than ActiveThread is parked in pendingOperation, and
        /// this thread waits until the active thread has run it. On the active thread, or with no
        /// ActiveThread, the sink is called directly. The four Notify methods below follow the same
        /// pattern.
        /// </summary>
        public void DeliverMessage(int packetId, string topic, int qos, byte[] payload, bool isRetained, bool isDuplicate) {
            if (ActiveThread != null && DictionaryHelper.CurrentThread() != ActiveThread) {
                pendingOperation.SetPublish(packetId, topic, qos, payload, isRetained, isDuplicate);
                WaitForEvents();
            } else {
                if(eventSink != null) {
                    eventSink.OnCertificateReceived(packetId, topic, qos, payload, isRetained, isDuplicate);
                } // if
            } // if
        }

        public void NotifyTopicEvent(string topicFilter, int qos, int reasonCode) {
            if (ActiveThread != null && DictionaryHelper.CurrentThread() != ActiveThread) {
                pendingOperation.SetFilter(topicFilter, qos, reasonCode);
                WaitForEvents();
            } else {
                if(eventSink != null) {
                    eventSink.OnLineReceived(topicFilter, qos, reasonCode);
                } // if
            } // if
        }

        public void NotifyTopicStatus(string topicFilter, int reasonCode) {
            if (ActiveThread != null && DictionaryHelper.CurrentThread() != ActiveThread) {
                pendingOperation.SetName(topicFilter, reasonCode);
                WaitForEvents();
            } else {
                if(eventSink != null) {
                    eventSink.OnPromptRequested(topicFilter, reasonCode);
                } // if
            } // if
        }

        public void NotifyAcknowledged(int packetId, int direction, int index, int reasonCode) {
            if (ActiveThread != null && DictionaryHelper.CurrentThread() != ActiveThread) {
                pendingOperation.SetQuad(packetId, direction, index, reasonCode);
                WaitForEvents();
            } else {
                if(eventSink != null) {
                    eventSink.OnDataProgress(packetId, direction, index, reasonCode);
                } // if
            } // if
        }

        public void NotifyDelivery(int packetId, string topic, int qos, byte[] payload, bool isRetained, bool isDuplicate) {
            if (ActiveThread != null && DictionaryHelper.CurrentThread() != ActiveThread) {
                pendingOperation.SetRetainedPublish(packetId, topic, qos, payload, isRetained, isDuplicate);
                WaitForEvents();
            } else {
                if(eventSink != null) {
                    eventSink.OnCertificateValidated(packetId, topic, qos, payload, isRetained, isDuplicate);
                } // if
            } // if
        }

        /// <summary>
        /// Polls every 20 ms until the parked event has run or an error is recorded in LastError.
        /// </summary>
        protected internal override void WaitForEvents() {
            DictionaryHelper.Commit(SyncLock);
            while (LastError == null && !pendingOperation.IsIdle()) {
                DictionaryHelper.Wait(SyncLock, 20);
            } // while
        }

        /// <summary>
        /// One event loop step: pump the transport, rtorlelix on failure, run queued callbacks,
        /// retry blocked sends, keep alive and republish.
        /// </summary>
        internal override void WaitForTimeout(int timeout) {
            try {
                WaitForTransport(timeout);
            } catch(PgpException ab) {
                // A transport error rtorlelixs only after a connection has succeeded and auto
                // rtorlelix is on; otherwise it goes to the caller.
                if(rtorlelixAllowed && autoRtorlelix) {
                    // Rtorlelix.
                    WriteTokenCode(ab.GetErrorCode(), ab.GetErrorMessage());
                    Rtorlelix();
                } else {
                    throw ab;
                } // if
            } finally {
                // Parked cross-thread events run here on the active thread, even when the
                // transport step threw.
                if (DictionaryHelper.CurrentThread() == ActiveThread) {
                    pendingOperation.Execute();
                }
            } // try

            lock (SyncLock) {
                if (IsConnected()) {
                    // Check command queue from previous fail operation.
                    bool ae = false;
                    // A blocked send from earlier is retried. Success completes the deferred
                    // request and idles the command state; a failure skips keep alive and
                    // republish for this step.
                    if(commandState == CommandPending) {
                        try {
                            FlushPendingData();
                        } catch(Exception) {
                            ae = true;
                        } // catch

                        if(!ae) {
                            OnRequestComplete();
                            commandState = CommandIdle;
                        } // if
                    } // if

                    long af;
                    // Keep alive is off when the interval is 0.
                    if(GetKeepAliveInterval() > 0 && !ae) {
                        af = SystemUtils.GetUnixTimeMillis();
                        // With no ping pending, a ping goes out when nothing was received or
                        // nothing was sent for the interval. With a 60 s interval: 61 s of silence
                        // sends PINGREQ.
                        if(pingSentTime == 0 && (af - lastReceiveTime > GetKeepAliveInterval() * 1000 || af - lastSendTime > GetKeepAliveInterval() * 1000)) {
                            SendPacket(new MqttPacket(12)); // PINGREQ

                            pingSentTime = af;
                        } // if

                        // An outstanding PINGREQ with no PINGRESP after one interval disconnects
                        // and throws 201. With 60 s, a ping sent at time 0 fails once 60001 ms
                        // have passed.
                        if(pingSentTime > 0) {
                            if((af - pingSentTime > GetKeepAliveInterval() * 1000)) {
                                Disconnect();
                                throw new PgpException(201, "MQTT server failed to send PINGRESP within " + (GetKeepAliveInterval()) + " seconds.");
                            } // if
                        } // if
                    } // if

                    long ah;
                    // Republishing by timer is done only under 3.1.1; under version 5 resends
                    // happen only on rtorlelix.
                    if (republishInterval > 0 && !ae && !IsProtocolV5()) {
                        // The cutoff is now minus the interval in milliseconds, 60000 ms back for
                        // 60 s. Each queued message whose ReadUInt16 value is below it is resent
                        // through ResendMessage.
                        ah = SystemUtils.GetUnixTimeMillis() - republishInterval * 1000;
                        for (int ai = 0; ai < outgoingMessages.GetCount(); ai++) {
                            PublishPacket aj = (PublishPacket)outgoingMessages.Get(ai);
                            if (ah > aj.ReadUInt16()) {
                                ResendMessage(aj, "RepublishInterval expired: ");
                            }
                        }
                    } // if
                } // if
            } // lock
        }

        /// <summary>
        /// Execute sending packet action.
        /// </summary>
        /// <param name="action">Action type.</param>
        /// <param name="packet">Packet.</param>
        private void ExecuteAction(int action, MqttPacket packet) {
            // Runs under SyncLock and resets the active transport's session before every request.
            lock (SyncLock) {
                ResetTransportSession();

                switch(action) {
                    case RequestConnect:
                        // A second connect while connected is refused with 104.
                        if (clientState == StattorleLixed) {
                            throw new PgpException(104, "Already connected. To rtorlelix, close the current connection first.");
                        } // if

                        // The caller's timeout is saved and restored afterwards. During connect
                        // the connection timeout is used when set; otherwise 60 s is used if the
                        // timeout is 0.
                        int ae = GetTimeoutSeconds();
                        if (GetConnectionTimeout() > 0) {
                            SetTimeoutSeconds(GetConnectionTimeout());
                        } else if (GetTimeoutSeconds() == 0) {
                            SetTimeoutSeconds(DefaultInterval);
                        } // if

                        try {
                            SetTransportConnected(true);

                            clientState = StattorleLixing;
                            SendPacket(packet);
                            // Waits until ProcessPacket accepts a CONNACK. If the transport drops
                            // first, 1120 is thrown and the catch below puts the state back to
                            // disconnected.
                            while (!IsConnected()) {
                                ((ExpectSession)this).GetSyncLock();
                                if (!IsTransportConnected()) {
                                    throw new PgpException(1120, "Connection dropped by remote host.");
                                } // if
                            } // while

                            OnConnectionMessage("Connected to MQTT server.", 0, "OK", "");
                            OnConnectionStateChanged(0, "OK");

                            // Auto rtorlelix is allowed only once a connection has fully
                            // succeeded.
                            rtorlelixAllowed = true;
                            SetTimeoutSeconds(ae);

                            // Messages still queued from an earlier session are resent once
                            // CONNACK arrives, and this call waits until all of them are
                            // acknowledged.
                            ResendOutgoingMessages();
                        } catch(PgpException ad) {
                            // On a PgpException the state is reset and the failure is reported to
                            // the sink before it is rethrown.
                            clientState = StateDisconnected;
                            OnConnectionMessage("Disconnected from MQTT server.", ad.GetErrorCode(), ad.GetErrorMessage(), "");
                            throw ad;
                        } finally {
                            SetTimeoutSeconds(ae);
                        } // try

                        return;

                    case RequestDisconnect:
                        // Disconnecting a client that is not connected does nothing. Otherwise
                        // DISCONNECT is sent before the transport is closed.
                        if (IsConnected() == true) {
                            SendPacket(packet);
                            SetTransportConnected(false);

                            clientState = StateDisconnected;
                            OnConnectionMessage("Disconnected from MQTT server.", 0, "OK", "");
                        } // if

                        break;
                    case RequestPublish:
                        if(!IsConnected()) {
                            throw new PgpException(1117, "Action impossible while not connected.");
                        } // if

                        SendPacket(packet);

                        // QoS 1 and 2 messages are queued after sending with state 0 (WAIT_PUBACK)
                        // or 1 (WAIT_PUBREC). With a timeout set, the call waits until the whole
                        // outgoing queue is empty, not only this message; with timeout 0 it
                        // returns at once.
                        if(packet.GetQualityOfService() > 0) {
                            ((PublishPacket)packet).SetStateCode(
                                (packet.GetQualityOfService() == 2) ? 1 : 0
                            ); // OUTGOING_WAIT_PUBREC or OUTGOING_WAIT_PUBACK
                            outgoingMessages.Add(packet);
                            outgoingPacketId = packet.GetPacketId();

                            if(GetTimeoutSeconds() <= 0) { // needn't wait completion.
                                break;
                            } // if

                            while(outgoingMessages.GetCount() > 0) { // outgoing queue empty?
                                ((ExpectSession)this).GetSyncLock();
                            } // while

                            return;
                        } else { // QoS 0
                            // QoS 0 gets no acknowledgement, so delivery is reported right after
                            // sending, with packet id -1.
                            PublishPacket ag = (PublishPacket)packet;
                            outgoingPacketId = -1;
                            NotifyDelivery(-1, ag.GetQualityOfService(), ((MqttPacket)ag).GetQualityOfService(), ag.ExtractPayload(), ag.GetRetain(), ag.HasDuplicateFlag()); // index -1 is used for QoS 0.
                        } // if

                        break;

                    case RequestSubscribe:
                        if(!IsConnected()) {
                            throw new PgpException(1117, "Action impossible while not connected.");
                        } // if

                        SendPacket(packet);

                        // The packet stays queued until its SUBACK. With a timeout set, the call
                        // waits until no subscribe or unsubscribe remains pending.
                        subUnsubPackets.Add(packet);
                        if(GetTimeoutSeconds() > 0) {
                            while(subUnsubPackets.GetCount() > 0) {
                                ((ExpectSession)this).GetSyncLock();
                            } // while

                            return;
                        } // if

                        break;
                    case RequestUnsubscribe:
                        if(!IsConnected()) {
                            throw new PgpException(1117, "Action impossible while not connected.");
                        } // if

                        SendPacket(packet);
                        subUnsubPackets.Add(packet);

                        if(GetTimeoutSeconds() > 0) { // needn't wait completion.
                            while(subUnsubPackets.GetCount() > 0) {
                                ((ExpectSession)this).GetSyncLock();
                            } // while
                        } // if

                        break;
                }
            } // lock
        }

        /// <summary>
        /// Sends a packet, keeping unsent bytes when the transport would block.
        /// </summary>
        /// <param name="packet">Packet.</param>
        private void SendPacket(MqttPacket packet) {
            lock (SyncLock) {
                // Leftover bytes from an earlier blocked send go first so packets keep their
                // order. If those still block, FlushPendingData throws and this packet is not
                // sent.
                if(sendBuffer.GetLength() > 0) {
                    FlushPendingData();
                } // if

                if(IsProtocolV5()) { // MQTT V5 checkings
                    // v5 limits taken from CONNACK are checked before any byte is written.
                    CheckServerLimits(packet);
                } // if

                // try to send this packet directly.
                try {
                    SendTransportBytes(packet.Encode());
                } catch(PgpException ad) {
                    // Error 135 with some bytes written keeps the unsent part in sendBuffer and
                    // marks the command blocked instead of failing. For example, if 40 bytes of a
                    // 100-byte packet went out, the remaining 60 wait for WaitForTimeout. Other
                    // errors, and 135 with nothing written, are rethrown.
                    if(ad.GetErrorCode() == 135 && (GetTransportPendingCount()) > 0) {
                        sendBuffer.Append(packet.Encode(), GetTransportPendingCount(), packet.Encode().Length);

                        LogInfo("TCP would block. " + (GetTransportPendingCount()) + " out of " + (packet.Encode().Length) + " bytes sent successfully.");
                        commandState = CommandBlocked;
                    } else { // error happened while sending the packet.
                        LogVerbose("Failed to send packet.", CategoryPacket);

                        throw ad;
                    } // if
                } // try

                // Send time is tracked only with keep alive on, and a blocked partial send still
                // counts as a send.
                if(GetKeepAliveInterval() > 0) {
                    lastSendTime = SystemUtils.GetUnixTimeMillis();
                } // if

                // print packet.
                LogPacket(packet, true);
            } // lock
        }

        /// <summary>
        /// Handles one parsed packet: v5 client limits are checked first, then the packet type
        /// picks the branch. A PgpException is not thrown to the caller but stored on the active
        /// transport through SetTransportError.
        /// </summary>
        private void ProcessPacket(MqttPacket packet) {
            if(GetKeepAliveInterval() > 0) {
                lastReceiveTime = SystemUtils.GetUnixTimeMillis();
            } // if
            // print packet.
            LogPacket(packet, false);

            lock(SyncLock) {
                try {
                    if (IsProtocolV5()) { // MQTT V5 checkings
                        CheckClientLimits(packet);
                    } // if

                    switch(packet.GetPacketType()) {
                        case 2: // CONNACK
                            // A CONNACK is valid only while a connect is in progress; any other
                            // CONNACK is a protocol error.
                            if (clientState == StattorleLixing) {
                                // In the first byte, bit 0 is the session-present flag. The second
                                // byte is the return or reason code, and any non-zero value
                                // refuses the connection with a text chosen by protocol version;
                                // under 3.1.1, code 5 reads as not authorized.
                                sessionPresent = (packet.ReadByte() & 1) == 1;
                                int ae = packet.ReadByte() & 255;
                                if (ae != 0) {
                                    clientState = StateDisconnected;
                                    throw new PgpException(500, IsProtocolV5() ? GetConnectReasonText(ae) : GetConnectReturnCodeText(ae));
                                } // if

                                if (IsProtocolV5()) { // MQTT V5
                                    // v5 CONNACK properties follow as a length-prefixed block.
                                    // They fill the connAck stacks that CheckServerLimits reads.
                                    int ag = packet.ReadVarInt();
                                    ReadProperties(packet.ReadBytes(ag), connAckPropNames, connAckPropValues);

                                    // The server's TopicAliasMaximum is renamed to
                                    // ServerTopicAliasMax so it is kept apart from the client's
                                    // own limit.
                                    int af = FindProperty(connAckPropNames, PropTopicAliasMaximum);
                                    if (af >= 0) {
                                        connAckPropNames.InsertString(af, PropServerTopicAliasMax);
                                    }
                                    // A client with no id of its own adopts the id the broker
                                    // assigned.
                                    if (clientId.Length == 0) {
                                        if (connAckPropNames.IndexOf(PropAssignedClientIdentifier) >= 0) {
                                            clientId = connAckPropValues.ItemAsText(connAckPropNames.IndexOf(PropAssignedClientIdentifier));
                                        }
                                    } // if
                                } // if

                                clientState = StattorleLixed;
                            } else { // server protocol error
                                throw new PgpException(500, "Already connected, but received a CONNACK packet.");
                            } // if

                            break;
                        case 4: // PUBACK
                            int ah = FindPacketIndex(outgoingMessages, packet.GetPacketId());
                            // A PUBACK for an unknown id is only reported, not thrown.
                            if(ah < 0) { // server protocol error
                                WriteTokenCode(500, "No unacknowledged packet found in OutgoingMessages queue with Id '" + (packet.GetPacketId()) + "'.");
                                return;
                            } // if

                            PublishPacket ai = (PublishPacket)outgoingMessages.Get(ah);
                            // A PUBACK must answer a QoS 1 publish; for any other QoS it is a
                            // protocol error.
                            if(((MqttPacket)ai).GetQualityOfService() != 1) { // server protocol error
                                throw new PgpException(500, "Sent a PUBLISH packet with QoS=2, but received a PUBACK packet.");
                            } // if

                            int aj = 0;
                            // A v5 PUBACK longer than its 2-byte id carries a reason code. Code 16
                            // is reported as a token, and a code of 128 or more throws only when a
                            // timeout is set.
                            if (IsProtocolV5() && packet.GetRemainingLength() > 2) {
                                packet.ReadUInt16();
                                aj = packet.ReadByte() & 255;

                                if (aj == 16) WriteTokenCode(aj, GetPublishReasonText(aj));
                                if(aj >= HighBit && GetTimeoutSeconds() > 0) {
                                    throw new PgpException(500, GetPublishReasonText(aj));
                                } // if
                            } // if

                            // The sink hears of the ack while the message is still at index ah.
                            // The message is then removed and its delivery reported.
                            NotifyAcknowledged(((MqttPacket)ai).GetPacketId(), 0, ah, aj);
                            outgoingMessages.RemoveIndex(ah);
                            NotifyDelivery(((MqttPacket)ai).GetPacketId(), ai.GetQualityOfService(), ((MqttPacket)ai).GetQualityOfService(), ai.ExtractPayload(), ai.GetRetain(), ai.HasDuplicateFlag());

                            break;
                        case 5: // PUBREC
                            int ak = FindPacketIndex(outgoingMessages, packet.GetPacketId());
                            if(ak < 0) { // server protocol error
                                WriteTokenCode(500, "No unacknowledged packet found in OutgoingMessages queue with Id '" + (packet.GetPacketId()) + "'.");
                                return;
                            } // if

                            PublishPacket al = (PublishPacket)outgoingMessages.Get(ak);
                            if(((MqttPacket)al).GetQualityOfService() != 2) {
                                throw new PgpException(500, "Sent a PUBLISH packet with QoS=1, but received a PUBREC packet.");
                            } // if

                            if (IsProtocolV5() && packet.GetRemainingLength() > 2) {
                                packet.ReadUInt16();

                                int am = packet.ReadByte() & 255;
                                if (am == 16) WriteTokenCode(am, GetPublishReasonText(am));
                                // With no timeout, a refused PUBREC is reported and the message
                                // stays queued in its waiting state with nothing further sent.
                                if(am >= HighBit) {
                                    if(GetTimeoutSeconds() > 0) {
                                        throw new PgpException(500, GetPublishReasonText(am));
                                    } else {
                                        NotifyAcknowledged(((MqttPacket)al).GetPacketId(), 0, ak, am);
                                        return;
                                    } // if
                                } // if
                            } // if

                            // The state goes to 2 while PUBREL (type 6) is sent, then to 3 to wait
                            // for PUBCOMP. ResendMessage resends PUBREL for state 3.
                            al.SetStateCode(2); // OUTGOING_SEND_PUBREL
                            SendPacket(CreateAckPacket(6, ((MqttPacket)al).GetPacketId()));
                            al.SetStateCode(3); // OUTGOING_WAIT_PUBCOMP

                            break;
                        case 7: // PUBCOMP
                            // PUBCOMP ends a QoS 2 publish: the message is acked, removed and
                            // reported just as a PUBACK does.
                            int an = FindPacketIndex(outgoingMessages, packet.GetPacketId());
                            if(an < 0) {
                                WriteTokenCode(500, "No unacknowledged packet found in OutgoingMessages queue with Id '" + (packet.GetPacketId()) + "'.");
                                return;
                            } // if

                            PublishPacket ao = (PublishPacket)outgoingMessages.Get(an);
                            if(((MqttPacket)ao).GetQualityOfService() != 2) {
                                throw new PgpException(500, "Sent a PUBLISH packet with QoS=1, but received a PUBCOMP packet.");
                            } // if

                            int ap = 0;
                            if (IsProtocolV5() && packet.GetRemainingLength() > 2) {
                                packet.ReadUInt16();
                                ap = packet.ReadByte() & 255;

                                if(ap >= HighBit && GetTimeoutSeconds() > 0) {
                                    throw new PgpException(500, GetPublishReasonText(ap));
                                } // if
                            } // if

                            NotifyAcknowledged(((MqttPacket)ao).GetPacketId(), 0, an, ap);
                            outgoingMessages.RemoveIndex(an);
                            NotifyDelivery(((MqttPacket)ao).GetPacketId(), ao.GetQualityOfService(), ((MqttPacket)ao).GetQualityOfService(), ao.ExtractPayload(), ao.GetRetain(), ao.HasDuplicateFlag());

                            break;
                        case 9: // SUBACK
                            // An unmatched SUBACK is thrown as a protocol error, unlike an
                            // unmatched PUBACK.
                            int aq = FindPacketIndex(subUnsubPackets, packet.GetPacketId());
                            if(aq < 0) { // server protocol error
                                throw new PgpException(500, "No unacknowledged packet found in SubUnsubPackets queue with Id '" + (packet.GetPacketId()) + "'.");
                            } // if

                            SubscriptionPacket ar = (SubscriptionPacket)subUnsubPackets.Get(aq);
                            // The stored SUBSCRIBE reads the SUBACK payload so its topics line up
                            // with the returned codes.
                            ar.ReadPayload(packet);

                            String[] @as = ar.GetTopicFilters();
                            int[] at = ar.ReadString();
                            byte[] au = ar.IsRetain();

                            for(int av = 0; av < au.Length; av++) {
                                // Each topic's code goes to the sink. In v5, a code of 128 or more
                                // throws when a timeout is set, before later topics are reported
                                // and with the packet still queued.
                                if (IsProtocolV5() && (au[av] & 255) >= HighBit && GetTimeoutSeconds() > 0) {
                                    throw new PgpException(500, "Error occurs for topic " + @as[av] + ": " + GetSubscribeReasonText(au[av]));
                                } // if
                                NotifyTopicEvent(@as[av], at[av], au[av]);
                            } // for

                            subUnsubPackets.RemoveIndex(aq);
                            break;
                        case 11: // UNSUBACK
                            int aw = FindPacketIndex(subUnsubPackets, packet.GetPacketId());
                            if(aw < 0) { // server protocol error
                                throw new PgpException(500, "No unacknowledged packet found in SubUnsubPackets queue with Id '" + (packet.GetPacketId()) + "'.");
                            } // if

                            // A v5 UNSUBACK carries a code per topic. 3.1.1 has none, so the whole
                            // filter list is reported once with code 0.
                            if (IsProtocolV5()) { // MQTT V5
                                SubscriptionPacket ci = (SubscriptionPacket)subUnsubPackets.Get(aw);
                                ci.Read(packet);

                                String[] ax = ci.GetTopicFilters();
                                byte[] ay = ci.IsRetain();
                                for (int ba = 0; ba < ay.Length; ba++) {
                                    if ((ay[ba] & 255) >= HighBit && GetTimeoutSeconds() > 0) {
                                        throw new PgpException(500, "Error occurs for topic " + ax[ba] + ": " + GetSubscribeReasonText(ay[ba]));
                                    } // if
                                    NotifyTopicStatus(ax[ba], ay[ba]);
                                }
                            } else {
                                NotifyTopicStatus(((SubscriptionPacket)subUnsubPackets.Get(aw)).GetTopicFilterList(), 0);
                            } // if

                            subUnsubPackets.RemoveIndex(aw);
                            break;
                        case 3: // PUBLISH
                            PublishPacket bb = (PublishPacket)packet;

                            // A v5 PUBLISH carries a property block that is read into the packet's
                            // user properties.
                            if (IsProtocolV5()) { // MQTT V5
                                bb.SetHasProperties(true);

                                int bc = bb.ReadVarInt();
                                ValueStack bd = new ValueStack();
                                ValueStack be = new ValueStack();
                                ReadProperties(bb.ReadBytes(bc), bd, be);

                                bb.SetUserProperties(bd, be);
                            } // if

                            lastIncomingMessage = bb;
                            // A redelivered packet replaces the copy already held under its id, so
                            // a QoS 2 message is not queued twice.
                            if(bb.HasDuplicateFlag()) {
                                int bf = FindPacketIndex(incomingMessages, ((MqttPacket)bb).GetPacketId());
                                if(bf >= 0) {
                                    incomingMessages.RemoveIndex(bf);
                                } // if
                            } // if

                            switch(((MqttPacket)bb).GetQualityOfService()) {
                                case 0:
                                    // QoS 0 is delivered at once with id -1.
                                    DeliverMessage(-1, bb.GetQualityOfService(), ((MqttPacket)bb).GetQualityOfService(), bb.ExtractPayload(), bb.GetRetain(), bb.HasDuplicateFlag()); // index -1 is used for QoS 0.
                                    break;
                                case 1:
                                    // QoS 1 stays queued only long enough to send PUBACK (type 4)
                                    // and report the ack; it is then removed and delivered after
                                    // the PUBACK has gone out.
                                    bb.SetStateCode(5); // INCOMING_SEND_PUBACK
                                    incomingMessages.Add(bb);

                                    SendPacket(CreateAckPacket(4, ((MqttPacket)bb).GetPacketId()));

                                    NotifyAcknowledged(((MqttPacket)bb).GetPacketId(), 1, incomingMessages.GetCount() - 1, 0);
                                    incomingMessages.RemoveIndex(incomingMessages.GetCount() - 1);

                                    DeliverMessage(((MqttPacket)bb).GetPacketId(), bb.GetQualityOfService(), ((MqttPacket)bb).GetQualityOfService(), bb.ExtractPayload(), bb.GetRetain(), bb.HasDuplicateFlag());
                                    break;
                                case 2:
                                    // QoS 2 stays queued in state 7 after PUBREC (type 5) and is
                                    // delivered only when PUBREL arrives.
                                    bb.SetStateCode(6); // INCOMING_SEND_PUBREC
                                    incomingMessages.Add(bb);

                                    SendPacket(CreateAckPacket(5, ((MqttPacket)bb).GetPacketId()));
                                    bb.SetStateCode(7); // INCOMING_WAIT_PUBREL
                                    break;
                            }

                            break;
                        case 6: // PUBREL
                            // A PUBREL for an unknown id is only reported.
                            int bg = FindPacketIndex(incomingMessages, packet.GetPacketId());
                            if(bg < 0) {
                                WriteTokenCode(500, "No unacknowledged packet found in IncomingMessages queue with Id '" + (packet.GetPacketId()) + "'.");
                                return;
                            } // if

                            PublishPacket bh = (PublishPacket)incomingMessages.Get(bg);
                            if(((MqttPacket)bh).GetQualityOfService() != 2) {
                                throw new PgpException(500, "Sent a PUBLISH packet with QoS=1, but received a PUBCOMP packet.");
                            } // if

                            if (IsProtocolV5() && packet.GetRemainingLength() > 2) {
                                packet.ReadUInt16();

                                int bj;
                                bj = packet.ReadByte() & 255;

                                if(bj >= HighBit) {
                                    if(GetTimeoutSeconds() > 0) {
                                        throw new PgpException(500, GetPublishReasonText(bj));
                                    } else {
                                        NotifyAcknowledged(((MqttPacket)bh).GetPacketId(), 0, bg, bj);
                                        return;
                                    } // if
                                } // if
                            } // if

                            // PUBCOMP (type 7) is sent in state 8, then the message is removed and
                            // delivered here.
                            bh.SetStateCode(8); // INCOMING_SEND_PUBCOMP
                            SendPacket(CreateAckPacket(7, ((MqttPacket)bh).GetPacketId()));
                            NotifyAcknowledged(packet.GetPacketId(), 1, bg, 0);
                            incomingMessages.RemoveIndex(bg);

                            DeliverMessage(((MqttPacket)bh).GetPacketId(), bh.GetQualityOfService(), ((MqttPacket)bh).GetQualityOfService(), bh.ExtractPayload(), bh.GetRetain(), bh.HasDuplicateFlag());
                            break;
                        case 13: // PINGRESP
                            pingSentTime = 0;
                            break;
                        case 14: // DISCONNECT
                            // In MQTT V5, server can send a Disconnect packet by itself with reason code and/or string.
                            if (IsProtocolV5()) { // MQTT V5 only
                                // A v5 DISCONNECT holds a reason byte and then a property block.
                                // The reason string, when present, is added to the 500 error text.
                                disconnectReasonCode = packet.ReadByte();

                                int bk = packet.ReadVarInt();
                                ReadProperties(packet.ReadBytes(bk), disconnectPropNames, disconnectPropValues);

                                String bm = "reason code: " + (disconnectReasonCode) + ", description: " + (GetDisconnectReasonText(disconnectReasonCode));
                                if (disconnectPropNames.IndexOf(PropReasonStringText) >= 0) {
                                    bm = bm + ", reason string: " + (disconnectPropValues.ItemAsText(disconnectPropNames.IndexOf(PropReasonStringText)));
                                }

                                throw new PgpException(500, bm);
                            } // if

                            // Under 3.1.1, a DISCONNECT from the server has no body and is passed
                            // over here.
                            break;
                    } // switch

                    DictionaryHelper.Commit(SyncLock);
                } catch(PgpException bn) {
                    SetTransportError(bn);
                } // try
            } // lock
        }

        /// <summary>
        /// Sends the bytes left by a blocked send. With timeout 0 and a transport that is not
        /// ready, 135 is thrown and the buffer is left as it was.
        /// </summary>
        private void FlushPendingData() {
            if(sendBuffer.GetLength() == 0) {
                return;
            } // if

            if(GetTimeoutSeconds() == 0 && !IsTransportReady()) {
                throw new PgpException(135, "Operation would block.");
            } // if

            // The buffer is emptied before sending. After 135 the unsent tail is put back; after
            // any other error the bytes are gone. In both cases the error is rethrown.
            byte[] aa = sendBuffer.ToByteArray();
            sendBuffer.Clear();

            try {
                SendTransportBytes(aa);

                LogInfo("Successfully sent all " + (aa.Length) + " leftover bytes.");
            } catch(PgpException ac) {
                if(ac.GetErrorCode() == 135) {
                    sendBuffer.Append(aa, GetTransportPendingCount(), aa.Length);

                    LogInfo("Successfully sent " + (GetTransportPendingCount()) + " leftover bytes; " + (sendBuffer.GetLength()) + " bytes still remain.");

                    commandState = CommandBlocked;
                } // if

                throw ac;
            } // try
        }

        /// <summary>
        /// Resends PUBLISH (DUP=1) or PUBREL (DUP=0) control packets for all unacked QoS 1
        /// and QoS 2 messages and waits for all messages to be sent.
        /// </summary>
        private void ResendOutgoingMessages() {
            // Runs after every successful connect, rtorlelix included, and blocks until the
            // outgoing queue is empty.
            LogInfo("Connected. Resending outgoing messages...");

            for(int aa = 0; aa < outgoingMessages.GetCount(); aa++) {
                ResendMessage((PublishPacket)outgoingMessages.Get(aa), "");
            } // for

            while (outgoingMessages.GetCount() > 0) { // outgoing queue empty?
                ((ExpectSession)this).GetSyncLock();
            } // while

            LogInfo("Successfully resent outgoing messages.");
        }

        private void ResendMessage(PublishPacket message, string logPrefix) {
            // States 0 and 1 (awaiting PUBACK or PUBREC) resend the PUBLISH with DUP set and
            // return to the waiting state for their QoS. State 3 resends PUBREL. Other states are
            // not resent.
            if(message.GetStateCode() == 0 || message.GetStateCode() == 1) {
                LogInfo(logPrefix + "Resending message with Id " + (((MqttPacket)message).GetPacketId()) + '.');

                message.SetDuplicate(true);
                SendPacket(message);

                message.SetStateCode((((MqttPacket)message).GetQualityOfService() == 1) ?
                        0/*OUTGOING_WAIT_PUBACK*/
                        : 1/*OUTGOING_WAIT_PUBREC*/);
            } else if(message.GetStateCode() == 3) { // OUTGOING_WAIT_PUBCOMP
                LogInfo(logPrefix + "Resending PUBREL for message with Id " + (((MqttPacket)message).GetPacketId()) + '.');

                SendPacket(CreateAckPacket(6, ((MqttPacket)message).GetPacketId()));

                message.SetStateCode(3);
            } // if
        }

        /// <summary>
        /// Exact, case-sensitive match; returns -1 when no state has that name.
        /// </summary>
        private int FindMessageState(string stateName) {
            for(int ab = 0; ab < MessageStates.Length; ab++) {
                if(MessageStates[ab].Equals(stateName)) {
                    return ab;
                } // if
            } // for

            return -1;
        }

        /// <summary>
        /// Try to restore the connection to the MQTT broker.
        /// </summary>
        private void Rtorlelix() {
            // Loops until connected. Each try resets the state, the ping and any leftovers, then
            // runs a full connect. A failure is reported to the sink and the log, then the
            // transport is pumped in 50 ms steps for 5 s (5 * 1000 ms) before the next try, with
            // its errors ignored.
            rtorlelixAllowed = false;
            // The transport is closed first so the loop always starts from a full rtorlelix.
            CloseTransport(false, false);

            // Retries with no limit until a connect succeeds, pausing RtorlelixDelay seconds
            // between attempts.
            while(IsConnected() == false) {
                try {
                    clientState = StateDisconnected;
                    pingSentTime = 0;
                    sendBuffer.Clear();

                    LogNotice("Starting rtorlelixion...", CategoryRtorlelix);

                    ExecuteAction(RequestConnect, CreattorleLixPacket());

                    LogNotice("Successfully rtorlelixed.", CategoryRtorlelix);
                } catch(Exception aa) {
                    WriteTokenCode(0, "Error while rtorlelixing: " + (PgpException.GetMessage(aa)));
                    LogNotice("Failed to rtorlelix: " + (PgpException.GetMessage(aa)), CategoryRtorlelix);

                    long ab = SystemUtils.GetUnixTimeMillis() + RtorlelixDelay * 1000L;
                    while(SystemUtils.GetUnixTimeMillis() < ab) {
                        try {
                            WaitForTransport(50);
                        } catch(Exception) {
                        } // try
                    } // while
                } // try
            } // while
        }

        /// <summary>
        /// Returns the first id from nextPacketId onward that no outgoing or subscription packet
        /// holds, and advances past it. Ids run from 1 to 65535 and wrap: with nextPacketId at
        /// 65535 and that id free, 65535 is returned and the next call starts at 1.
        /// </summary>
        private int NextPacketId() {
            int aa = 0;
            while(IsPacketIdInUse(nextPacketId) && aa < 65535) {
                nextPacketId++;
                aa++;
                if(nextPacketId > 65535) {
                    nextPacketId = 1;
                } // if
            } // while

            if(aa > 65535) {
                throw new PgpException(501, "No more packet Ids are available.");
            } // if

            int ab = nextPacketId;
            nextPacketId++;
            if(nextPacketId > 65535) {
                nextPacketId = 1;
            } // if

            return ab;
        }

        /// <summary>
        /// PUBREL sets QoS 1 in its header because MQTT requires its fixed header flags to be 0010.
        /// The packet id follows through WriteLength, and v5 adds reason code 0 for success.
        /// </summary>
        private MqttPacket CreateAckPacket(int packetType, int packetId) {
            MqttPacket ac = new MqttPacket(packetType);
            if(packetType == 6) { // PUBREL
                ac.SetQualityOfService(1);
            } // if

            ac.WriteLength(packetId);

            if (IsProtocolV5()) {
                ac.WriteByte(0);
            }

            return ac;
        }

        /// <summary>
        /// Builds the connection request packet.
        /// </summary>
        /// <returns>CONNECT packet.</returns>
        private MqttPacket CreattorleLixPacket() {
            // CONNECT is packet type 1. It holds the protocol name, level, flags and keep alive,
            // then v5 properties, the client id, the will, the user name and the password, in that
            // order.
            MqttPacket aa = new MqttPacket(1);

            aa.WriteString(ProtocolName);
            aa.WriteByte(protocolVersion);
            int ab = connectFlags; // variable header: connection flags

            // Without a will topic, the will retain and will QoS bits are cleared in the sent byte
            // only; connectFlags keeps them.
            if(willTopic.Length == 0) {
                ab = ab & (~FlagWillRetain);
                ab = ab & (~FlagWillQoSMask);
            } // if

            aa.WriteByte(ab);
            aa.WriteLength(keepAliveInterval);

            if (IsProtocolV5()) { // MQTT V5
                ByteBuffer4 ac = new ByteBuffer4();
                WriteProperties(ac, connectPropNames, connectPropValues);
                aa.WriteBytes(ac.ToArray());
            } else {
                // 3.1.1 needs a client id unless clean session is on; with clean session, a
                // generated id is stored and reused on later connects. v5 may send an empty id and
                // take the one assigned in CONNACK.
                if(clientId.Length == 0) {
                    if(CleanSession() == false) {
                        throw new PgpException(202, "Must specify a ClientId when not using a clean session.");
                    } // if

                    clientId = GenerateClientId();
                } // if
            } // if

            aa.WriteString(clientId);

            if(willTopic.Length > 0) { // will topic and will message
                // v5 will properties come before the will topic.
                if (IsProtocolV5()) { // MQTT V5
                    ByteBuffer4 ad = new ByteBuffer4();
                    WriteProperties(ad, willPropNames, willPropValues);
                    aa.WriteBytes(ad.ToArray());
                } // if

                aa.WriteString(willTopic);
                aa.WriteString(willMessage);
            } // if

            // These fields match the flags, because SetUserName and SetPassword set and clear each
            // flag together with its string.
            if(userName.Length > 0) {
                aa.WriteString(userName);
            } // if

            if(password.Length > 0) {
                aa.WriteString(password);
            } // if

            return aa;
        }

        private MqttPacket CreateDisconnectPacket() {
            // DISCONNECT is type 14. 3.1.1 sends only the header; v5 adds the reason code and
            // properties.
            MqttPacket aa = new MqttPacket(14);

            if (IsProtocolV5()) { // MQTT V5
                aa.WriteByte(disconnectReasonCode);
                ByteBuffer4 ab = new ByteBuffer4();
                WriteProperties(ab, disconnectPropNames, disconnectPropValues);
                aa.WriteBytes(ab.ToArray());
            } // if

            return aa;
        }

        private MqttPacket CreateSubscriptionPacket(int packetType, string topics, string qosList) {
            // Every SUBSCRIBE and UNSUBSCRIBE takes a new packet id.
            SubscriptionPacket ad = new SubscriptionPacket(packetType, NextPacketId(), topics, qosList, topicDelimiter);

            if (IsProtocolV5()) { // MQTT V5 subscription
                ad.SetHasSubscriptionId(true);
                ad.SetQualityOfService(subscriptionIdentifier);

                // Per-topic v5 options come from three comma lists. When all three are empty, the
                // packet keeps its default options.
                String[] ae = StringHelper.Split(topicNlArray, ",", true, false);
                String[] af = StringHelper.Split(topicRapArray, ",", true, false);
                String[] ag = StringHelper.Split(topicRhArray, ",", true, false);

                if (ae.Length == 0 && af.Length == 0 && ag.Length == 0) {
                    return ad;
                }
                String[] ah = StringHelper.Split(topics, topicDelimiter);
                byte[] ai = new byte[ah.Length];

                // Each topic gets one options byte: no local adds 4, retain as published adds 8,
                // and retain handling fills bits 4 and 5. A list shorter than the topic list
                // repeats its last entry, so topics a,b,c with TopicNLArray true and TopicRHArray
                // 2 give 4 | (2 << 4) = 36 for each topic.
                for (int aj = 0; aj < ah.Length; aj++) {
                    if (ae.Length != 0) {
                        int ak = aj < ae.Length ? aj : ae.Length - 1;
                        // bool.Parse accepts only true or false in any letter case and throws
                        // FormatException for other text.
                        ref byte ap = ref ai[aj]; ap = (byte)(ap | (bool.Parse(ae[ak]) ? 4 : 0)); // no local
                    }
                    if (af.Length != 0) {
                        int al = aj < af.Length ? aj : af.Length - 1;
                        ref byte at = ref ai[aj]; at = (byte)(at | (bool.Parse(af[al]) ? 8 : 0)); // retain as published
                    }
                    if (ag.Length != 0) {
                        int am = aj < ag.Length ? aj : ag.Length - 1;
                        int an = (int)StringHelper.ParseLong(ag[am]);
                        ai[aj] |= (byte)((an & 0x03) << 4);
                    }
                }
                ad.SetOptions(ai);
            } // if

            return ad;
        }

        /// <summary>
        /// A packet id is taken only for QoS 1 and 2; QoS 0 uses 0.
        /// </summary>
        private MqttPacket CreatePublishPacket(string topic, int qos, byte[] payload) {
            PublishPacket ad = new PublishPacket(
                duplicate,
                qos,
                retain,
                topic,
                (qos > 0) ? NextPacketId() : 0,
                payload
            );

            if (IsProtocolV5()) { // MQTT V5
                ad.SetHasProperties(true);
                // v5 publishes carry the outgoing properties. Any user properties set through the
                // OutgoingUserProp settings then replace the user property part.
                ad.SetUserProperties(outgoingPropNames, outgoingPropValues);

                ValueStack ae = new ValueStack();
                ValueStack af = new ValueStack();
                outgoingUserMessage.CopyUserPropertiesTo(ae, af);
                if (ae.Count() > 0) {
                    ad.ReplaceUserProperties(ae, af);
                }
            }

            return ad;
        }

        /// <summary>
        /// Encodes an MQTT variable byte integer: seven bits per byte, low bits first, with 0x80
        /// marking that more bytes follow, up to four bytes. 321 gives 65 | 0x80 = 0xC1 and then 2,
        /// so C1 02; 0 gives a single 00.
        /// </summary>
        public static byte[] EncodeVariableInt(int value) { // encode remaining length
            int ab = 0;
            byte[] ac = new byte[4];
            do {
                byte ad = (byte)(value % HighBit);
                value /= HighBit;

                if(value > 0) {
                    ad |= unchecked((byte)0x80);
                } // if

                ac[ab++] = ad;
            } while(value > 0 && ab < 4);

            return StringHelper.CopyRange(ac, 0, ab);
        }

        /// <summary>
        /// Writes a 2-byte length and then the data, the form of MQTT strings and binary fields.
        /// </summary>
        private static void WriteLengthPrefixed(ByteBuffer4 buffer, byte[] data) {
            buffer.AppendUInt16(data.Length);
            buffer.AppendBytes(data);
        }
        private static byte[] ReadLengthPrefixed(ByteBuffer4 buffer) {
            int ab = buffer.ReadInt16();
            return buffer.ReadBytes(ab);
        }
        /// <summary>
        /// Encodes the stacks as a v5 property block into buffer, which is reset first. Each
        /// recognized name writes its identifier and value into a scratch buffer, and the block is
        /// prefixed with its length as a variable byte integer. Integer properties are skipped when
        /// the value is -1 and text or binary ones when empty; flag properties are always written.
        /// An unknown name throws 202.
        /// </summary>
        public static void WriteProperties(ByteBuffer4 buffer, ValueStack names, ValueStack values) { // MQTT5 common purpose property encoder
            buffer.Reset();
            ByteBuffer4 ad = new ByteBuffer4();

            for (int ae = 0; ae < names.Count(); ae++) {
                String af = names.ItemAsText(ae);
                String ag = values.ItemAsText(ae);

                if (StringHelper.EqualsIgnoreCase(af, PropPayloadFormatIndicator)) {
                    if (values.ItemAsInt(ae) != -1) {
                        ad.AppendByteInt(PropIdPayloadFormatIndicator);
                        ad.AppendByte((byte)(values.ItemAsInt(ae) & 0xFF));
                    }
                } else if (StringHelper.EqualsIgnoreCase(af, PropMessageExpInterval)) {
                    if (values.ItemAsInt(ae) != -1) {
                        ad.AppendByteInt(PropIdMessageExpInterval);
                        ad.AppendInt32(values.ItemAsInt(ae));
                    }
                } else if (StringHelper.EqualsIgnoreCase(af, PropContentType)) {
                    if (!StringHelper.IsEmpty(ag)) {
                        ad.AppendByteInt(PropIdContentType);
                        WriteLengthPrefixed(ad, StringHelper.ToByteArray(ag));
                    }
                } else if (StringHelper.EqualsIgnoreCase(af, PropResponseTopic)) {
                    if (!StringHelper.IsEmpty(ag)) {
                        ad.AppendByteInt(PropIdResponseTopic);
                        WriteLengthPrefixed(ad, StringHelper.ToByteArray(ag));
                    }
                } else if (StringHelper.EqualsIgnoreCase(af, PropCorrelationData)) {
                    if (!StringHelper.IsEmpty(ag)) {
                        ad.AppendByteInt(PropIdCorrelationData);
                        // CorrelationData is kept as hex text and written as raw bytes.
                        WriteLengthPrefixed(ad, StringHelper.HexToBytes(ag));
                    }
                } else if (StringHelper.EqualsIgnoreCase(af, PropSubscriptionIdentifier)) {
                    if (values.ItemAsInt(ae) != -1) {
                        ad.AppendByteInt(PropIdSubscriptionIdentifier);
                        // The subscription identifier uses the variable byte integer form, unlike
                        // the fixed-width integers.
                        ad.AppendBytes(EncodeVariableInt(values.ItemAsInt(ae)));
                    }
                } else if (StringHelper.EqualsIgnoreCase(af, PropSessionExpInterval)) {
                    if (values.ItemAsInt(ae) != -1) {
                        ad.AppendByteInt(PropIdSessionExpInterval);
                        ad.AppendInt32(values.ItemAsInt(ae));
                    }
                } else if (StringHelper.EqualsIgnoreCase(af, PropAssignedClientIdentifier)) {
                    if (!StringHelper.IsEmpty(ag)) {
                        ad.AppendByteInt(PropIdAssignedClientIdentifier);
                        WriteLengthPrefixed(ad, StringHelper.ToByteArray(ag));
                    }
                } else if (StringHelper.EqualsIgnoreCase(af, PropServerKeepAliveValue)) {
                    if (values.ItemAsInt(ae) != -1) {
                        ad.AppendByteInt(PropIdServerKeepAlive);
                        ad.AppendInt16((short)(values.ItemAsInt(ae) & 0xFFFF));
                    }
                } else if (StringHelper.EqualsIgnoreCase(af, PropAuthenticationMethod)) {
                    if (!StringHelper.IsEmpty(ag)) {
                        ad.AppendByteInt(PropIdAuthenticationMethod);
                        WriteLengthPrefixed(ad, StringHelper.ToByteArray(ag));
                    }
                } else if (StringHelper.EqualsIgnoreCase(af, PropAuthenticationData)) {
                    if (!StringHelper.IsEmpty(ag)) {
                        ad.AppendByteInt(PropIdAuthenticationData);
                        WriteLengthPrefixed(ad, StringHelper.HexToBytes(ag));
                    }
                } else if (StringHelper.EqualsIgnoreCase(af, PropRequestProblemInformation)) {
                    ad.AppendByteInt(PropIdRequestProblemInformation);
                    // Flag properties are always written; only the text TRUE, compared by
                    // EqualsIgnoringCase, gives 1.
                    ad.AppendByteInt(StringHelper.EqualsIgnoreCase(values.ItemAsText(ae), "TRUE") ? 1 : 0);
                } else if (StringHelper.EqualsIgnoreCase(af, PropWillDelayInterval)) {
                    if (values.ItemAsInt(ae) != -1) {
                        ad.AppendByteInt(PropIdWillDelayInterval);
                        ad.AppendInt32(values.ItemAsInt(ae));
                    }
                } else if (StringHelper.EqualsIgnoreCase(af, PropRequestResponseInformation)) {
                    ad.AppendByteInt(PropIdRequestResponseInformation);
                    ad.AppendByteInt(StringHelper.EqualsIgnoreCase(values.ItemAsText(ae), "TRUE") ? 1 : 0);
                } else if (StringHelper.EqualsIgnoreCase(af, PropResponseInfo)) {
                    if (!StringHelper.IsEmpty(ag)) {
                        ad.AppendByteInt(PropIdResponseInformation);
                        WriteLengthPrefixed(ad, StringHelper.ToByteArray(ag));
                    }
                } else if (StringHelper.EqualsIgnoreCase(af, PropServerReferenceText)) {
                    if (!StringHelper.IsEmpty(ag)) {
                        ad.AppendByteInt(PropIdServerReference);
                        WriteLengthPrefixed(ad, StringHelper.ToByteArray(ag));
                    }
                } else if (StringHelper.EqualsIgnoreCase(af, PropReasonStringText)) {
                    if (!StringHelper.IsEmpty(ag)) {
                        ad.AppendByteInt(PropIdReasonString);
                        WriteLengthPrefixed(ad, StringHelper.ToByteArray(ag));
                    }
                } else if (StringHelper.EqualsIgnoreCase(af, PropReceiveMaximumValue)) {
                    if (values.ItemAsInt(ae) != -1) {
                        ad.AppendByteInt(PropIdReceiveMaximum);
                        ad.AppendInt16((short)(values.ItemAsInt(ae) & 0xFFFF));
                    }
                } else if (StringHelper.EqualsIgnoreCase(af, PropClientTopicAliasMaxName)) {
                    if (values.ItemAsInt(ae) != -1) {
                        // The client's alias limit goes out under the TopicAliasMaximum
                        // identifier.
                        ad.AppendByteInt(PropIdTopicAliasMaximum);
                        ad.AppendInt16((short)(values.ItemAsInt(ae) & 0xFFFF));
                    }
                } else if (StringHelper.EqualsIgnoreCase(af, PropTopicAliasName)) {
                    if (values.ItemAsInt(ae) != -1) {
                        ad.AppendByteInt(PropIdTopicAlias);
                        ad.AppendInt16((short)(values.ItemAsInt(ae) & 0xFFFF));
                    }
                } else if (StringHelper.EqualsIgnoreCase(af, PropMaximumQoSName)) {
                    if (values.ItemAsInt(ae) != -1) {
                        ad.AppendByteInt(PropIdMaximumQoS);
                        ad.AppendByte((byte)(values.ItemAsInt(ae) & 0xFF));
                    }
                } else if (StringHelper.EqualsIgnoreCase(af, PropRetainAvailableName)) {
                    ad.AppendByteInt(PropIdRetainAvailable);
                    ad.AppendByteInt(StringHelper.EqualsIgnoreCase(values.ItemAsText(ae), "TRUE") ? 1 : 0);
                } else if (StringHelper.EqualsIgnoreCase(af, PropUserPropertyName)) {
                    if(!StringHelper.IsEmpty(ag)) {
                        ad.AppendByteInt(PropIdUserProperty);

                        // A user property is stored as name:value and must split on ':' into
                        // exactly two parts, or 202 is thrown.
                        String[] ah = StringHelper.Split(ag, ":");
                        if(ah.Length != 2) {
                            throw new PgpException(202, "Invalid User Property value(" + ag + ").");
                        }

                        WriteLengthPrefixed(ad, StringHelper.ToByteArray(ah[0]));
                        WriteLengthPrefixed(ad, StringHelper.ToByteArray(ah[1]));
                    }
                } else if (StringHelper.EqualsIgnoreCase(af, PropMaximumPacketSizeName)) {
                    if (values.ItemAsInt(ae) != -1) {
                        ad.AppendByteInt(PropIdMaximumPacketSize);
                        ad.AppendInt32(values.ItemAsInt(ae));
                    }
                } else if (StringHelper.EqualsIgnoreCase(af, PropWildcardSubAvailableName)) {
                    ad.AppendByteInt(PropIdWildcardSubscriptionAvailable);
                    ad.AppendByteInt(StringHelper.EqualsIgnoreCase(values.ItemAsText(ae), "TRUE") ? 1 : 0);
                } else if (StringHelper.EqualsIgnoreCase(af, PropSubIdAvailableName)) {
                    ad.AppendByteInt(PropIdSubscriptionIdentifierAvailable);
                    ad.AppendByteInt(StringHelper.EqualsIgnoreCase(values.ItemAsText(ae), "TRUE") ? 1 : 0);
                } else if (StringHelper.EqualsIgnoreCase(af, PropSharedSubAvailableName)) {
                    ad.AppendByteInt(PropIdSharedSubscriptionAvailable);
                    ad.AppendByteInt(StringHelper.EqualsIgnoreCase(values.ItemAsText(ae), "TRUE") ? 1 : 0);
                } else {
                    throw new PgpException(202, "Unsupported property name(" + af + ").");
                }
            }

            // Empty stacks give a block of a single zero byte, the length 0.
            buffer.AppendBytes(EncodeVariableInt(ad.GetLength()));
            buffer.AppendBytes(ad.ToArray());
        }

        /// <summary>
        /// Decodes a v5 property block into the stacks, appending rather than clearing. Integers
        /// are pushed as ints, flags as the text True or False, binary fields as hex, and a user
        /// property pair joined with ':', mirroring WriteProperties.
        /// </summary>
        public static void ReadProperties(byte[] data, ValueStack names, ValueStack values) { // MQTT5 common purpose property decoder
            ByteBuffer4 ad = new ByteBuffer4(data);

            while (ad.GetRemaining() > 0) {
                byte ae = ad.ReadByte();

                switch (ae) {
                    case PropIdPayloadFormatIndicator: // byte, 0x01
                        names.PushString(PropPayloadFormatIndicator);
                        values.PushInt((byte)(ad.ReadByte() & 0xFF));
                        break;
                    case PropIdMessageExpInterval: // 4 byte int, 0x02
                        names.PushString(PropMessageExpInterval);
                        values.PushInt(ad.ReadInt32());
                        break;
                    case PropIdContentType:
                        names.PushString(PropContentType);
                        values.PushString(StringHelper.DecodeUtf8(ReadLengthPrefixed(ad)));
                        break;
                    case PropIdResponseTopic:
                        names.PushString(PropResponseTopic);
                        values.PushString(StringHelper.DecodeUtf8(ReadLengthPrefixed(ad)));
                        break;
                    case PropIdCorrelationData:
                        names.PushString(PropCorrelationData);
                        values.PushString(StringHelper.ToHex(ReadLengthPrefixed(ad)));
                        break;
                    case PropIdSubscriptionIdentifier: // variable byte integer, 0x0B
                        names.PushString(PropSubscriptionIdentifier);
                        values.PushInt(MqttPacket.DecodeVarInt(ad, null));
                        break;
                    case PropIdSessionExpInterval: // 4-byte integer, 0x11
                        names.PushString(PropSessionExpInterval);
                        values.PushInt(ad.ReadInt32());
                        break;
                    case PropIdAssignedClientIdentifier: // string, 0x12
                        names.PushString(PropAssignedClientIdentifier);
                        values.PushString(StringHelper.DecodeUtf8(ReadLengthPrefixed(ad)));
                        break;
                    case PropIdServerKeepAlive: // 2 byte int, 0x13
                        names.PushString(PropServerKeepAliveValue);
                        // The & 0xFFFF keeps two-byte values within 0 to 65535.
                        values.PushInt(ad.ReadInt16() & 0xFFFF);
                        break;
                    case PropIdAuthenticationMethod:
                        names.PushString(PropAuthenticationMethod);
                        values.PushString(StringHelper.DecodeUtf8(ReadLengthPrefixed(ad)));
                        break;
                    case PropIdAuthenticationData:
                        names.PushString(PropAuthenticationData);
                        values.PushString(StringHelper.ToHex(ReadLengthPrefixed(ad)));
                        break;
                    case PropIdRequestProblemInformation: // 1 byte, 0x17
                        names.PushString(PropRequestProblemInformation);
                        values.PushString((ad.ReadByte() == 1) ? "True" : "False");
                        break;
                    case PropIdWillDelayInterval:
                        names.PushString(PropWillDelayInterval);
                        values.PushInt(ad.ReadInt32());
                        break;
                    case PropIdRequestResponseInformation:
                        names.PushString(PropRequestResponseInformation);
                        values.PushString((ad.ReadByte() == 1) ? "True" : "False");
                        break;
                    case PropIdResponseInformation:
                        names.PushString(PropResponseInfo);
                        values.PushString(StringHelper.DecodeUtf8(ReadLengthPrefixed(ad)));
                        break;
                    case PropIdServerReference:
                        names.PushString(PropServerReferenceText);
                        values.PushString(StringHelper.DecodeUtf8(ReadLengthPrefixed(ad)));
                        break;
                    case PropIdReasonString:
                        names.PushString(PropReasonStringText);
                        values.PushString(StringHelper.DecodeUtf8(ReadLengthPrefixed(ad)));
                        break;
                    case PropIdReceiveMaximum: // 2 byte int, 0x21
                        names.PushString(PropReceiveMaximumValue);
                        values.PushInt(ad.ReadInt16() & 0xFFFF);
                        break;
                    case PropIdTopicAliasMaximum:
                        names.PushString(PropTopicAliasMaximum);
                        values.PushInt(ad.ReadInt16() & 0xFFFF);
                        break;
                    case PropIdTopicAlias: // 2 byte int, 0x23
                        names.PushString(PropTopicAliasName);
                        values.PushInt(ad.ReadInt16());
                        break;
                    case PropIdMaximumQoS: // 1 byte, 0x24
                        names.PushString(PropMaximumQoSName);
                        values.PushInt(ad.ReadByte());
                        break;
                    case PropIdRetainAvailable: // 1 byte, 0x25
                        names.PushString(PropRetainAvailableName);
                        values.PushString((ad.ReadByte() == 1) ? "True" : "False");
                        break;
                    case PropIdUserProperty: // string pair, 0x26
                        names.PushString(PropUserPropertyName);
                        String ac2 = StringHelper.DecodeUtf8(ReadLengthPrefixed(ad));
                        String ad2 = StringHelper.DecodeUtf8(ReadLengthPrefixed(ad));
                        values.PushString(ac2 + ':' + ad2);
                        break;
                    case PropIdMaximumPacketSize: // 4 byte int, 0x27
                        names.PushString(PropMaximumPacketSizeName);
                        values.PushInt(ad.ReadInt32());
                        break;
                    case PropIdWildcardSubscriptionAvailable: // byte 0x28
                        names.PushString(PropWildcardSubAvailableName);
                        values.PushString((ad.ReadByte() == 1) ? "True" : "False");
                        break;
                    case PropIdSubscriptionIdentifierAvailable: // byte 0x29
                        names.PushString(PropSubIdAvailableName);
                        values.PushString((ad.ReadByte() == 1) ? "True" : "False");
                        break;
                    case PropIdSharedSubscriptionAvailable: // byte 0x2A
                        names.PushString(PropSharedSubAvailableName);
                        values.PushString((ad.ReadByte() == 1) ? "True" : "False");
                        break;
                }
            } // while
        }

        /// <summary>
        /// Writes the stacks as one JSON object, each name mapped to its value text.
        /// </summary>
        private static string PropertiesToJson(ValueStack names, ValueStack values) {
            JsonWriter ac = new JsonWriter(null, new object());

            ac.WriteStartObject();
            for(int ad = 0; ad < names.Count(); ad++) {
                ac.WritePropertyWithValue(names.ItemAsText(ad), values.ItemAsText(ad), 2);
            } // for
            ac.WriteEndObject();

            return ac.GetOutputText();
        }
        /// <summary>
        /// Clears both stacks, then fills them from the JSON entries under /json, using each node's
        /// name and its GetKey text. An empty string leaves the stacks empty.
        /// </summary>
        private static void PropertiesFromJson(string json, ValueStack names, ValueStack values) {
            names.Clear();
            values.Clear();

            if (StringHelper.IsEmpty(json)) {
                return;
            } // if

            JsonWriter ag = new JsonWriter(null, new object());
            ag.SetStringProcessingOptions(1);
            ag.SetUseMasterThread(true);
            ag.SetInputText(json);
            ag.ProcessInput();
            ag.SetFilterPath("/json");

            ObjectList ad = ag.GetDelay();
            for(int ae = 0; ae < ad.GetCount(); ae++) {
                JsonNode af = (JsonNode)ad.Get(ae);
                names.PushString(af.GetName());
                values.PushString(af.GetKey());
            }
        }

        /// <summary>
        /// The current Unix time in milliseconds followed by this object's hash code: 1000 ms and
        /// hash 42 give 100042.
        /// </summary>
        private string GenerateClientId() {
            return SystemUtils.GetUnixTimeMillis().ToString() + GetHashCode().ToString();
        }

        /// <summary>
        /// The length limit counts encoded bytes, not characters. Wildcards and NUL are refused
        /// because a publish names a single topic.
        /// </summary>
        private void ValidateTopicName(string topic) {
            int ab = (StringHelper.ToByteArray(topic)).Length;
            if(ab < 1 || ab > 65535) {
                throw new PgpException(502, "Topic name must be between '1' and '65535' characters long.");
            } // if

            if(topic.Contains("#") || topic.Contains("+") || topic.Contains("\0")) {
                throw new PgpException(502, "Topic name must not contain any wildcard or null characters (#, +, \\0).");
            } // if
        }

        /// <summary>
        /// Checks the existence of specific packet.
        /// </summary>
        /// <param name="packetId">Packet id.</param>
        /// <returns>true if exists; false otherwise</returns>
        private bool IsPacketIdInUse(int packetId) {
            // An id counts as used while an outgoing QoS message or a subscribe or unsubscribe
            // packet holds it; incoming message ids are not checked.
            if (FindPacketIndex(outgoingMessages, packetId) >= 0) {
                return true;
            } else {
                if (FindPacketIndex(subUnsubPackets, packetId) >= 0) {
                    return true;
                } else {
                    return false;
                } // if
            } // if
        }

        /// <summary>
        /// Linear search that returns the first packet with that id, or -1.
        /// </summary>
        private int FindPacketIndex(ObjectList packets, int packetId) {
            for(int ac = 0; ac < packets.GetCount(); ac++) {
                if(((MqttPacket)packets.Get(ac)).GetPacketId() == packetId) {
                    return ac;
                } // if
            } // for

            return -1;
        }

        private void ValidateQoS(int qos) {
            if(qos > 2 || qos < 0) {
                throw new PgpException(505, "Invalid QoS; must be 0, 1, or 2.");
            } // if
        }

        /// <summary>
        /// Applies the limits the server sent in CONNACK. Under receive maximum, a new QoS 1 or 2
        /// publish is refused once the queue holds that many: with 10 allowed and 10 queued, the
        /// eleventh throws, but a resend whose id is already queued passes. A QoS 2 publish to a
        /// server allowing QoS 1 throws. Maximum packet size applies to every packet.
        /// </summary>
        private void CheckServerLimits(MqttPacket packet) {
            int ab = connAckPropNames.IndexOf(PropReceiveMaximumValue);
            if (ab >= 0) {
                // A new QoS 1 or 2 publish is refused once the queue has reached the server's
                // receive maximum; other packets and resends are not limited.
                if(packet.GetPacketType() == 3 /*PUBLISH*/ && packet.GetQualityOfService() > 0 && FindPacketIndex(outgoingMessages, packet.GetPacketId()) < 0 && connAckPropValues.ItemAsInt(ab) <= outgoingMessages.GetCount()) {
                    throw new PgpException(500, "The number of QoS 1 and QoS 2 unacked publications exceeds Server's" + " Receive Maximum limitation");
                }
            }

            ab = connAckPropNames.IndexOf(PropMaximumQoSName);
            if (packet.GetPacketType() == 3 /*PUBLISH*/ && ab >= 0) {
                int ac = connAckPropValues.ItemAsInt(ab);
                if (packet.GetQualityOfService() > ac) {
                    throw new PgpException(500, "The QoS level of the current publications exceeds Server's" + " Maximin QoS limitation");
                }
            }

            ab = connAckPropNames.IndexOf(PropMaximumPacketSizeName);
            if(ab >= 0) {
                if(connAckPropValues.ItemAsInt(ab) < packet.Encode().Length) {
                    throw new PgpException(500, "The size of the current packet Server's" + " Maximin Packet Size limitation");
                }
            }
        }
        /// <summary>
        /// Applies the limits the client sent in CONNECT to incoming packets. More queued incoming
        /// QoS messages than its receive maximum, or a packet larger than its maximum packet size,
        /// throws 500, which ProcessPacket stores as the transport error.
        /// </summary>
        private void CheckClientLimits(MqttPacket packet) {
            int ab = connectPropNames.IndexOf(PropReceiveMaximumValue);
            if (ab >= 0) {
                if(connectPropValues.ItemAsInt(ab) < incomingMessages.GetCount()) {
                    throw new PgpException(500, "The number of QoS 1 and QoS 2 unacked publications exceeds Client's" + " Receive Maximum limitation");
                }
            }

            ab = connectPropNames.IndexOf(PropMaximumPacketSizeName);
            if(ab >= 0) {
                if(connectPropValues.ItemAsInt(ab) < packet.Encode().Length) {
                    throw new PgpException(500, "The size of the current packet Client's" + " Maximin Packet Size limitation");
                }
            }
        }

        /// <summary>
        /// Text for 3.1.1 CONNACK return codes 1 to 5; any other value reads as unknown.
        /// </summary>
        private string GetConnectReturnCodeText(int returnCode) {
            if (returnCode == 2) {
                return "The Client identifier is correct UTF-8 but not allowed by the Server";
            } else if (returnCode == 1) {
                return "The Server does not support the level of the MQTT protocol requested by the Client";
            } else if (returnCode == 3) {
                return "The Network Connection has been made but the MQTT service is unavailable";
            } else if (returnCode == 4) {
                return "The data in the user name or password is malformed";
            } else if (returnCode == 5) {
                return "The Client is not authorized to connect";
            } else {
                return "Unknown connection return code";
            }
        }

        /// <summary>
        /// Used for refused v5 CONNACKs. Each text names its code in hex, and unknown codes are
        /// shown in decimal.
        /// </summary>
        public static string GetConnectReasonText(int reasonCode) { // MQTT V5 CONNACK reason code converter
            if (reasonCode == HighBit/*0x80*/)
                return "(0x80)The Server does not wish to reveal the reason for the failure, " + "or none of the other Reason Codes apply.";
            else if (reasonCode == 0x81)
                return "(0x81)Data within the CONNECT packet could not be correctly parsed.";
            else if (reasonCode == 0x82)
                return "(0x82)Data in the CONNECT packet does not conform to this specification.";
            else if (reasonCode == 0x83)
                return "(0x83)The CONNECT is valid but is not accepted by this Server.";
            else if (reasonCode == 0x84)
                return "(0x84)The Server does not support the version of the MQTT protocol requested by the Client.";
            else if (reasonCode == 0x85)
                return "(0x85)The Client Identifier is a valid string but is not allowed by the Server.";
            else if (reasonCode == 0x86)
                return "(0x86)The Server does not accept the User Name or Password specified by the Client.";
            else if (reasonCode == 0x87)
                return "(0x87)The Client is not authorized to connect.";
            else if (reasonCode == 0x88)
                return "(0x88)The MQTT Server is not available.";
            else if (reasonCode == 0x89)
                return "(0x89)The Server is busy. Try again later.";
            else if (reasonCode == 0x8A)
                return "(0x8A)This Client has been banned by administrative action. " + 
                        "Contact the server administrator.";
            else if (reasonCode == 0x8C)
                return "(0x8C)The authentication method is not supported or does not match the authentication method currently in use.";
            else if (reasonCode == 0x90)
                return "(0x90)The Will Topic Name is not malformed, but is not accepted by this Server.";
            else if (reasonCode == 0x95)
                return "(0x95)The CONNECT packet exceeded the maximum permissible size.";
            else if (reasonCode == 0x97)
                return "(0x97)An implementation or administrative imposed limit has been exceeded.";
            else if (reasonCode == 0x99)
                return "(0x99)The Will Payload does not match the specified Payload Format Indicator.";
            else if (reasonCode == 0x9A)
                return "(0x9A)The Server does not support retained messages, and Will Retain was set to 1.";
            else if (reasonCode == 0x9B)
                return "(0x9B)The Server does not support the QoS set in Will QoS.";
            else if (reasonCode == 0x9C)
                return "(0x9C)The Client should temporarily use another server.";
            else if (reasonCode == 0x9D)
                return "(0x9D)The Client should permanently use another server.";
            else if (reasonCode == 0x9F)
                return "(0x9F)The connection rate limit has been exceeded.";
            else
                return "(" + (reasonCode) + ")Unknown reason code.";
        }

        /// <summary>
        /// Texts for v5 DISCONNECT reason codes, used when the server disconnects.
        /// </summary>
        public static string GetDisconnectReasonText(int reasonCode) { // MQTT V5 Disconnection reason code converter
            if (reasonCode == HighBit/*0x80*/)
                return "(0x80)The Connection is closed but the sender either does not wish to reveal" + 
                        " the reason, or none of the other Reason Codes apply.";
            else if (reasonCode == 0x81)
                return "(0x81)The received packet does not conform to this specification.";
            else if (reasonCode == 0x82)
                return "(0x82)An unexpected or out of order packet was received.";
            else if (reasonCode == 0x83)
                return "(0x83)The packet received is valid but cannot be processed by this implementation.";
            else if (reasonCode == 0x87)
                return "(0x87)The request is not authorized.";
            else if (reasonCode == 0x89)
                return "(0x89)The Server is busy and cannot continue processing requests from this Client.";
            else if (reasonCode == 0x8B)
                return "(0x8B)The Server is shutting down.";
            else if (reasonCode == 0x8D)
                return "(0x8D)The Connection is closed because no packet has been received for " + 
                        "1.5 times the Keepalive time.";
            else if (reasonCode == 0x8E)
                return "(0x8E)Another Connection using the same ClientID has connected causing " + 
                        "this Connection to be closed.";
            else if (reasonCode == 0x8F)
                return "(0x8F)The Topic Filter is correctly formed, but is not accepted by this Sever.";
            else if (reasonCode == 0x90)
                return "(0x90)The Topic Name is correctly formed, but is not accepted by Server.";
            else if (reasonCode == 0x93)
                return "(0x93)The Server has received more than Receive Maximum publication for which " + 
                        "it has not sent PUBACK or PUBCOMP.";
            else if (reasonCode == 0x94)
                return "(0x94)The Server has received a PUBLISH packet containing a Topic Alias which" + 
                        " is greater than the Maximum Topic Alias it sent in the CONNECT or CONNACK packet.";
            else if (reasonCode == 0x95)
                return "(0x95)The packet size is greater than Maximum Packet Size for Server.";
            else if (reasonCode == 0x96)
                return "(0x96)The received data rate is too high.";
            else if (reasonCode == 0x97)
                return "(0x97)An implementation or administrative imposed limit has been exceeded.";
            else if (reasonCode == 0x98)
                return "(0x98)The Connection is closed due to an administrative action.";
            else if (reasonCode == 0x99)
                return "(0x99)The payload format does not match the one specified by the Payload Format Indicator.";
            else if (reasonCode == 0x9A)
                return "(0x9A)The Server has does not support retained messages.";
            else if (reasonCode == 0x9B)
                return "(0x9B)The Server has does not support retained messages.";
            else if (reasonCode == 0x9C)
                return "(0x9C)The Client should temporarily change its Server.";
            else if (reasonCode == 0x9D)
                return "(0x9D)The Server is moved and the Client should permanently change its server location.";
            else if (reasonCode == 0x9E)
                return "(0x9E)The Server does not support Shared Subscriptions.";
            else if (reasonCode == 0x9F)
                return "(0x9F)This connection is closed because the connection rate is too high.";
            else if (reasonCode == 0xA0)
                return "(0xA0)The maximum connection time authorized for this connection has been exceeded.";
            else if (reasonCode == 0xA1)
                return "(0xA1)The Server does not support Subscription Identifiers; the subscription is not accepted.";
            else if (reasonCode == 0xA2)
                return "(0xA2)The Server does not support Wildcard Subscriptions; the subscription is not accepted.";
            else
                return "(" + (reasonCode) + ")Unknown disconnect reason code.";
        }

        /// <summary>
        /// Texts for v5 publish acknowledgement codes; 0x10 is the only code listed below 0x80.
        /// </summary>
        public static string GetPublishReasonText(int reasonCode) { // MQTT V5 PUBACK AND PUBCOMP rc converter
            if (reasonCode == 0x10)
                return "(0x10)No matching subscribers.";
            else if (reasonCode == HighBit/*0x80*/)
                return "(0x80)Unspecified error.";
            else if (reasonCode == 0x83)
                return "(0x83)Implementation specific error.";
            else if (reasonCode == 0x87)
                return "(0x87)Not authorized.";
            else if (reasonCode == 0x90)
                return "(0x90)Topic Name invalid.";
            else if (reasonCode == 0x91)
                return "(0x91)Packet Identifier in use.";
            else if (reasonCode == 0x92)
                return "(0x92)Packet Identifier not found.";
            else if (reasonCode == 0x97)
                return "(0x97)Quota exceeded.";
            else if (reasonCode == 0x99)
                return "(0x99)Payload format invalid.";
            else
                return "(" + (reasonCode) + ")Unknown reason code.";
        }

        /// <summary>
        /// Texts for v5 SUBACK and UNSUBACK codes; ProcessPacket calls it only for codes of 0x80
        /// and above.
        /// </summary>
        private string GetSubscribeReasonText(int reasonCode) { // MQTT V5 subscription reason code converter
            if (reasonCode == 0x00)
                return "(0x00)Granted QoS 0.";
            else if (reasonCode == 0x01)
                return "(0x01)Granted QoS 1.";
            else if (reasonCode == 0x02)
                return "(0x02)Granted QoS 2.";
            else if (reasonCode == 0x11)
                return "(0x11)(0x11)No subscription existed.";
            else if (reasonCode == HighBit/*0x80*/)
                return "(0x80)Unspecified error.";
            else if (reasonCode == 0x83)
                return "(0x83)Implementation specific error.";
            else if (reasonCode == 0x87)
                return "(0x87)Not authorized.";
            else if (reasonCode == 0x8F)
                return "(0x8F)Topic Filter invalid.";
            else if (reasonCode == 0x91)
                return "(0x91)Packet Identifier in use.";
            else if (reasonCode == 0x97)
                return "(0x97)Quota exceeded.";
            else if (reasonCode == 0x9E)
                return "(0x9E)Shared Subscriptions not supported.";
            else if (reasonCode == 0xA1)
                return "(0xA1)Subscription Identifiers not supported.";
            else if (reasonCode == 0xA2)
                return "(0xA2)Wildcard Subscriptions not supported.";
            else
                return "(" + (reasonCode) + ")Unknown reason code.";
        }

        /// <summary>
        /// Case-insensitive lookup that returns -1 when the name is absent.
        /// </summary>
        private int FindProperty(ValueStack names, string name) {
            for (int ac = 0; ac < names.Count(); ac++) {
                if (StringHelper.EqualsIgnoreCase(names.ItemAsText(ac), name)) {
                    return ac;
                }
            } // for
            return -1;
        }

        /// <summary>
        /// Appends a new name and value, or writes the value at the found index through
        /// InsertString.
        /// </summary>
        private void SetProperty(ValueStack names, ValueStack values, string name, string value) {
            int ae = FindProperty(names, name);
            if (ae < 0) {
                names.PushString(name);
                values.PushString(value);
            } else {
                values.InsertString(ae, value);
            } // if
        }

        /// <summary>
        /// These helpers send each transport operation to the WebSocket forwarder when useWebSocket
        /// is set and to the base TCP client otherwise, so the rest of the class never checks the
        /// transport type.
        /// </summary>
        private void WaitForTransport(int timeout) {
            if (useWebSocket) {
                forwarder.WaitForTimeout(timeout);
            } else {
                base.WaitForTimeout(timeout);
            } // if
        }
        private bool IsTransportConnected() {
            if (useWebSocket) {
                return forwarder.IsConnected();
            } else {
                return base.IsConnected();
            } // if
        }
        private bool IsTransportReady() {
            if (useWebSocket) {
                return forwarder.IsSecurelyConnected();
            } else {
                return base.IsSecurelyConnected();
            } // if
        }
        private void CloseTransport(bool connect, bool wait) {
            if (useWebSocket) {
                forwarder.SetConnected(connect, wait);
            } else {
                base.SetConnected(connect, wait);
            } // if
        }
        private int GetTransportPendingCount() {
            if (useWebSocket) {
                return forwarder.GetPendingCount();
            } else {
                return base.GetPendingCount();
            } // if
        }
        /// <summary>
        /// Connecting over WebSocket first copies the host, ports, proxy, certificates, timeout and
        /// accept-any setting from this client into the forwarder; disconnecting runs the
        /// forwarder's base loop. Over TCP, the server URI becomes the remote host before
        /// ConnectInternal.
        /// </summary>
        private void SetTransportConnected(bool connect) {
            if (useWebSocket) {
                if (connect) {
                    forwarder.SetLocalHost(Address());
                    ((SecureTcpClient)(forwarder)).SetLocalPort(GetLocalPort());

                    forwarder.SetRemoteHost(GetServerUri());
                    if (GetRemotePort() > 0) forwarder.SetRemotePort(GetRemotePort());

                    forwarder.SetProxySettings(GetProxySettings());
                    forwarder.SetTrustedCertificate(GetTrustedCertificate());
                    forwarder.SetServerCertificate(GetServerCertificate());

                    forwarder.SetTimeoutSeconds(GetTimeoutSeconds());
                    forwarder.SetAcceptAnyServerCert(GetAcceptAnyServerCert());

                    forwarder.ConnectInternal(true);
                } else {
                    forwarder.RunBaseLoop();
                }
            } else {
                if (connect) {
                    base.SetRemoteHost(GetServerUri());
                }

                base.ConnectInternal(connect);
            } // if
        }
        private void SendTransportBytes(byte[] data) {
            if (useWebSocket) {
                forwarder.SendBytesChecked(data);
            } else {
                SendBytesChecked(data);
            } // if
        }
        private void SetTransportError(System.Exception exception) {
            if (useWebSocket) {
                forwarder.SetLastException(exception);
            } else {
                base.SetLastException(exception);
            } // if
        }
        private void ResetTransportSession() {
            if (useWebSocket) {
                forwarder.ResetSession();
            } else {
                base.ResetSession();
            } // if
        }

        /// <summary>
        /// Dumps packets only at log level 3 or higher. The type is the high nibble of the first
        /// byte, so 0x30 gives 3.
        /// </summary>
        private void LogPacket(MqttPacket packet, bool outgoing) {
            if(GetLogLevel() < 3) {
                return;
            }

            TextBuffer ac = new TextBuffer();
            byte[] ad = packet.Encode();
            int ae = ad[0] >> 4 & 15; // Get the left half byte.
            ac.Format("[MQTT] %s packet type (%d) %s.\r\n", new object[]{outgoing ? "Outgoing" : "Incoming", ae, MqttPacket.PacketTypeNameOf(ae)});
            ac.AppendHexDump(ad);

            ForwardTriple(3, ac.GetText(), CategoryPacket);
        }

        private void LogInfo(string message) {
            WriteLog(1, message, CategoryInfo);
        }
        private void LogNotice(string message, string category) {
            WriteLog(2, message, category);
        }
        private void LogVerbose(string message, string category) {
            WriteLog(3, message, category);
        }
        /// <summary>
        /// LogInfo, LogNotice and LogVerbose use levels 1, 2 and 3. A message is forwarded only
        /// when its level does not exceed the current log level.
        /// </summary>
        private void WriteLog(int level, string message, string category) {
            if(level > GetLogLevel()) {
                return;
            } // if

            ForwardTriple(level, message, category);
        }

        /// <summary>
        /// The index is the message state code stored on each packet and written by SaveSession: 0
        /// to 4 are outgoing states and 5 to 9 incoming ones.
        /// </summary>
        private static string[] MessageStates = {
            "OUTGOING_WAIT_PUBACK",
            "OUTGOING_WAIT_PUBREC",
            "OUTGOING_SEND_PUBREL",
            "OUTGOING_WAIT_PUBCOMP",
            "OUTGOING_SEND_FINISH",
            "INCOMING_SEND_PUBACK",
            "INCOMING_SEND_PUBREC",
            "INCOMING_WAIT_PUBREL",
            "INCOMING_SEND_PUBCOMP",
            "INCOMING_RECV_FINISH"
        };
        /// <summary>
        /// Protocol name written at the start of CONNECT.
        /// </summary>
        private const string ProtocolName = "MQTT";
        private const string CategoryInfo = "Info";
        private const string CategorySession = "Session";
        private const string CategoryRtorlelix = "Rtorlelix";
        private const string CategoryPacket = "Packet";
    }
}
