/*
 * Implements the client side of an AMQP 1.0 connection on top of SecureTcpClient. Public calls
 * first check their arguments and store them in the current* fields. They then run a numbered case
 * of ExecuteOperation, which sends a frame under SyncLock and calls GetSyncLock in a loop until
 * the receive path moves a state value forward. Incoming bytes enter through OnDataReceived, which
 * matches the eight-byte protocol headers or decodes frames and passes them down HandleFrame,
 * HandleSessionFrame and HandleLinkFrame, each chosen by connection, session or link state.
 * Outgoing messages are cut into transfer frames by NextTransferFrame and sent blocking or
 * non-blocking depending on the timeout, and any bytes a socket would not take wait in
 * outputBuffer until the next send. Listener callbacks raised off the active thread are staged in
 * deferredCalls and waited for.
 */
using System;

namespace Ixvazo
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Globalization;

  // AMQP_Connection
  internal sealed class AmqpConnection : SecureTcpClient
  {
    /// <summary>
    /// Performative codes. The code compares Frame.BodySize() against these to decide a frame's
    /// type, and GetFrameTypeName turns them into log text.
    /// </summary>
    public const int FrameEmpty = 0;
    public const int FrameOpen = 16;
    public const int FrameBegin = 17;
    public const int FrameAttach = 18;
    public const int FrameFlow = 19;
    public const int FrameTransfer = 20;
    public const int FrameDisposition = 21;
    public const int FrameDetach = 22;
    public const int FrameEnd = 23;
    public const int FrameClose = 24;
    public const int FrameSaslMechanisms = 64;
    public const int FrameSaslInit = 65;
    public const int FrameSaslChallenge = 66;
    public const int FrameSaslResponse = 67;
    public const int FrameSaslOutcome = 68;
    /// <summary>
    /// Error codes. The literals 600, 602 and 603 thrown further down have the same values as
    /// ErrorProtocol, ErrorAuthFailed and ErrorLimitReached.
    /// </summary>
    public const int ErrorNone = 0;
    public const int ErrorWarning = 1;
    public const int ErrorProtocol = 600;
    public const int ErrorUnsupported = 601;
    public const int ErrorAuthFailed = 602;
    public const int ErrorLimitReached = 603;
    public const int ErrorUnknownSession = 604;
    public const int ErrorIdleTimeout = 605;
    public const int ErrorInvalidState = 606;
    /// <summary>
    /// Public connection states. The internal state machine in connectionState uses the
    /// AMQP_CONNECTION_* values below instead.
    /// </summary>
    public const int StateIdle = 0;
    public const int StateHeaderSent = 1;
    public const int StateHeaderReceived = 2;
    public const int StateOpenSent = 3;
    public const int StateOpenReceived = 4;
    public const int StateOpened = 5;
    /// <summary>
    /// Link roles. Links opened as outgoing get SetCloseState(0) and incoming ones get
    /// SetCloseState(1), matching these two values.
    /// </summary>
    public const int LinkRoleSender = 0;
    public const int LinkRoleReceiver = 1;
    public const int LinkStateDetached = 2;
    public const int LinkStateAttaching = 3;
    public const int LinkStateAttached = 4;
    private const int AMQP_REJECT_NONE = 0;
    private const int AMQP_REJECT_INVALID_ADDR = 1;
    private const int AMQP_REJECT_NOT_FOUND = 2;
    private const int AMQP_REJECT_NOT_ALLOWED = 3;
    private const int AMQP_REJECT_IN_USE = 4;
    private const int AMQP_REJECT_UNAUTHORISED = 5;
    private const int AMQP_REJECT_PRECONDITION_FAILED = 6;
    private const int AMQP_REJECT_DECODE_ERROR = 7;
    private const int AMQP_REJECT_TOO_LARGE = 8;
    /// <summary>
    /// Seconds. Used as the initial fetchTimeout and connection timeout, and as the fallback
    /// handshake timeout in ExecuteOperation when no other timeout is set.
    /// </summary>
    private const int DEFAULT_CONNECTION_TIMEOUT = 60;
    /// <summary>
    /// Delay values in seconds. SetDelay(DEFAULT_DELAY) runs in the constructor and in ResetState.
    /// GetDelay then drives the idle deadline in HandleFrame and the idle-timeout value written
    /// into the open frame.
    /// </summary>
    private const int MIN_DELAY = 5;
    private const int DEFAULT_DELAY = 15;
    private const int MAX_DELAY = 60;
    /// <summary>
    /// Values for terminusDurability. A non-zero value is copied into each new link and written by
    /// BuildAttachFrame onto the source or the target terminus.
    /// </summary>
    private const int DURABILITY_NONE = 0;
    private const int DURABILITY_CONFIGURATION = 1;
    private const int DURABILITY_UNSETTLED_STATE = 2;
    /// <summary>
    /// LogInfo logs at AMQP_LOG_ALL (1), so info messages show at every log level of 1 or more.
    /// </summary>
    private const int AMQP_LOG_NONE = 0;
    private const int AMQP_LOG_ALL = 1;
    private const int DEFAULT_PORT = 5672;   // The AMQP TCP port to connect to.
    /// <summary>
    /// SwitchPort swaps between this port and DEFAULT_PORT depending on whether the connection mode
    /// is set.
    /// </summary>
    private const int SECURE_PORT = 5671;
    private const string amqpHeaderSection 
      = "AMQP";
    private const string PROTOCOL_VERSION = "1.0";
    private const string INFO = "Info";
    private const string SESSION = "Session";
    private const string FRAME = "Frame";
    /// <summary>
    /// Length of both protocol headers. OnDataReceived waits for this many buffered bytes before
    /// comparing.
    /// </summary>
    private const int AMQP_HEADER_SIZE = 8;
    /// <summary>
    /// These two values match the fifth byte of amqpHeader and saslHeader respectively, the only
    /// byte in which the two header arrays differ.
    /// </summary>
    private const int AMQP_PROTOCOL_ID = 0;
    private const int AMQP_SASL_HEADER = 3;    // SASL AMQP Layer-Negotiation
    /// <summary>
    /// connectionState moves through these values. It starts at -1, becomes DISCONNECTED (0) once
    /// the socket is up, then AWAITING_HDR_RCV (2) or AWAITING_SASL_HDR_RCV (14) after a header is
    /// sent. The SASL path then goes to SASL_HDR_EXCH (15), SASL_INIT_SENT (17) and back to
    /// AWAITING_HDR_RCV (2). After that come HDR_EXCH (3), OPEN_SENT (7) and OPENED (9). On
    /// shutdown the state becomes CLOSE_SENT (11) and then CLOSED (13).
    /// </summary>
    private const int AMQP_CONNECTION_DISCONNECTED = 0;    // Disconnected
    private const int AMQP_CONNECTION_AWAITING_HDR_SND = 1;
    private const int AMQP_CONNECTION_AWAITING_HDR_RCV = 2;// Awaiting Receive of Initial Connection Header
    private const int AMQP_CONNECTION_HDR_EXCH = 3;        // Initial Header Exchanged
    private const int AMQP_CONNECTION_AWAITING_OPEN_RCV = 4;
    private const int AMQP_CONNECTION_OPEN_RCVD = 5;
    private const int AMQP_CONNECTION_AWAITING_OPEN_SND = 6;
    private const int AMQP_CONNECTION_OPEN_SENT = 7;       // 'open' frame sent, awaiting the peer's 'open' frame
    private const int AMQP_CONNECTION_AWAITING_CLOSE_RCV = 8;
    private const int AMQP_CONNECTION_OPENED = 9;          // Connection Opened
    private const int AMQP_CONNECTION_AWAITING_CLOSE_SND = 10;
    private const int AMQP_CONNECTION_CLOSE_SENT = 11;     // 'close' frame sent, awaiting the peer's 'close' frame
    private const int AMQP_CONNECTION_ERROR = 12;
    private const int AMQP_CONNECTION_CLOSED = 13;
    private const int AMQP_CONNECTION_AWAITING_SASL_HDR_RCV = 14; // Awaiting Receive of Initial SASL Connection Header
    private const int AMQP_CONNECTION_SASL_HDR_EXCH = 15;  // Initial SASL Header Exchanged
    /// <summary>
    /// NextTransferFrame compares a message's body type against this value before writing the first
    /// chunk.
    /// </summary>
    private const int MESSAGE_VALUE_BINARY = 16;
    private const int AMQP_CONNECTION_SASL_INIT_SENT = 17;
    /// <summary>
    /// SASL outcome codes. HandleFrame treats 0 as success, and GetSaslOutcomeText has text for
    /// codes 1 to 4.
    /// </summary>
    public const int OutcomeCodeOk = 0;
    public const int OutcomeCodeAuth = 1;
    public const int OutcomeCodeSystem = 2;
    public const int OutcomeCodeTransient = 3;
    public const int OutcomeCodeExtra1 = 4;
    public const int OutcomeCodeExtra2 = 5;
    public const int OutcomeCodeExtra3 = 6;
    public const int RoleDetachCode0 = 0;
    public const int RoleDetachCode1 = 1;
    public const int RoleDetachCode2 = 2;
    public const int RoleDetachCode3 = 3;
    public const int RoleDetachCode4 = 4;
    public const int RoleDetachCode5 = 5;
    public const int RoleDetachCode6 = 6;
    public const int SessionModeA = 0;
    public const int SessionModeB = 1;
    public const int DeliveryStateA = 0;
    public const int DeliveryStateB = 1;
    public const int DeliveryStateC = 2;
    public const int FlowModeA = 0;
    public const int FlowModeB = 1;
    /// <summary>
    /// Sender settle mode values as links use them. The transfer checks call 0 'unsettled' and 1
    /// 'settled', and with 2 the settled flag is chosen per message or per transfer.
    /// </summary>
    public const int SenderModeA = 0;
    public const int SenderModeB = 1;
    public const int SenderModeC = 2;
    public const int ReceiverModeB = 1;
    public const int ReceiverModeC = 2;
    private const int GENERIC_UNKNOWN = 0;
    private const int UNKNOWN = 1;
    private const int STRING = 2;
    private const int INT = 3;
    private const int MM_LITERAL_NONE = 0;
    private const int MM_LITERAL_VALUES = 1;
    private const int MM_LITERAL_BINARY = 2;
    private const int MM_LITERAL_BINLIT = 3;
    private const int mmLITERAL_ALWAYS = 4;
    /// <summary>
    /// AMQP error-condition symbols. IsKnownErrorCondition checks against the same strings, most of
    /// them written as literals there. PauseBriefly puts AMQP_MODIFIED_REJECT_RES on its
    /// idle-timeout close frame.
    /// </summary>
    private const string AMQP_MODIFIED_DEL_FAILED = "amqp:internal-error";
    private const string AMQP_MODIFIED_UNDEL_HERE = "amqp:not-found";
    private const string AMQP_MODIFIED_REJECT_SEC = "amqp:unauthorized-access";
    private const string AMQP_MODIFIED_REJECT_VAL = "amqp:decode-error";
    private const string AMQP_MODIFIED_REJECT_RES = "amqp:resource-limited-exceeded";
    private const string AMQP_MODIFIED_REJECT_S = "amqp:not-allowed";
    private const string AMQP_MODIFIED_REJECT_B = "amqp:invalid-field";
    private const string AMQP_MODIFIED_RESERVED = "amqp:not-implemented";
    private const string AMQP_ERROR_RESOURCE_LOCK = "amqp:resource-locked";
    private const string AMQP_ERROR_PRECONDITION = "amqp:precondition-failed";
    private const string AMQP_ERROR_RESOURCE_DEL = "amqp:resource-deleted";
    private const string AMQP_ERROR_ILLEGAL_STA = "amqp:illegal-state";
    private const string AMQP_ERROR_SIZE_SMALL = "amqp:frame-size-too-small" ;
    private const string AMQP_CONNECTION_FORCED = "amqp:connection:forced" ;
    private const string AMQP_CONNECTION_FRAMING = "amqp:connection:framing-error";
    private const string AMQP_CONNECTION_REDIRECT = "amqp:connection:redirect" ;
    private const string AMQP_SESSION_WINDOW_VIOL = "amqp:session:window-violation";
    private const string AMQP_SESSION_ERRANT_LINK = "amqp:session:errant-link";
    private const string AMQP_SESSION_HANDLE_USE = "amqp:session:handle-in-use";
    private const string AMQP_SESSION_UNATTACH_HANDLE = "amqp:session:unattached-handle";
    private const string AMQP_LINK_DETACH_FORCED = "amqp:link:detach-forced";
    private const string AMQP_LINK_TRANSFER_LIM = "amqp:link:transfer-limit-exceeded";
    private const string AMQP_LINK_MESSAGE_SIZE = "amqp:link:message-size-exceeded";
    private const string AMQP_LINK_REDIRECT = "amqp:link:redirect";
    private const string AMQP_LINK_STOLEN = "amqp:link:stolen";

    /// <summary>
    /// Millisecond timestamp after which PauseBriefly closes the connection. HandleFrame pushes it
    /// forward each time a frame arrives.
    /// </summary>
    private long idleDeadline;
    /// <summary>
    /// Millisecond timestamp when the next empty heartbeat frame is due. SendFrame moves it after
    /// each frame when the peer announced an idle timeout.
    /// </summary>
    private long nextHeartbeat;
    /// <summary>
    /// Cursor that NextChannel and NextLinkHandle use to find free local channel numbers and link
    /// handles. ResetState sets it back to 0.
    /// </summary>
    private int nextChannel;
    /// <summary>
    /// Copied into each new incoming link's session state. A value of 1 gives a link that starts
    /// with zero credit and receives only through FetchMessage.
    /// </summary>
    private int defaultReceiveMode;
    private long nextLinkHandle;
    /// <summary>
    /// Set when a protocol header is the next thing expected from the peer. OnDataReceived only
    /// compares header bytes while it is true.
    /// </summary>
    private bool expectingHeader;
    private bool generateMessageIds;
    private bool decodeBinaryMessage;
    private int terminusDurability;
    /// <summary>
    /// Set while SendFrame is writing, so a second SendFrame waits instead of interleaving bytes on
    /// the socket.
    /// </summary>
    private bool sending;
    /// <summary>
    /// Cleared before an incoming link's first flow frame is sent and set by HandleLinkFrame when
    /// any link flow frame arrives. Opening a link can wait on it.
    /// </summary>
    private bool flowReceived;
    /// <summary>
    /// The last complete incoming message. It is set just before FireMessageIn so the listener can
    /// read it during the callback.
    /// </summary>
    private AmqpMessage incomingMessage;
    /// <summary>
    /// Template for SendMessage. Each send copies it into a new AmqpMessage, so the template itself
    /// can be edited and sent again.
    /// </summary>
    private AmqpMessage outgoingMessage;
    private IPacketSender listener;
    /// <summary>
    /// Queue of listener callbacks raised on a thread other than ActiveThread. WaitForEvents blocks
    /// until it is idle.
    /// </summary>
    private DeferredCall deferredCalls;
    private string user = "";
    private string password = "";
    private string authorizationIdentity = "";
    private string containerId = "";
    /// <summary>
    /// ResetState, which the constructor calls, replaces this with 2147483647. This value is what
    /// BuildOpenFrame advertises.
    /// </summary>
    private long maxFrameSize = 4294967295L;
    /// <summary>
    /// Smaller of the local and peer maximum frame size, set when the peer's open frame arrives. It
    /// stays -1 before that, and NextTransferFrame ignores it while it is not positive.
    /// </summary>
    private long negotiatedMaxFrameSize = -1L;
    private long maxLinksPerSession = 4294967295L;
    private int maxSessionCount = 65535;
    /// <summary>
    /// Smaller of the peer's channel limit and maxSessionCount, set from the peer's open frame. It
    /// stays -1 until then.
    /// </summary>
    private int negotiatedMaxSessions = -1;
    /// <summary>
    /// 0 sends the plain protocol header with no SASL, 1 uses the ANONYMOUS mechanism, and any
    /// other value uses PLAIN with user, password and authorizationIdentity.
    /// </summary>
    private int authScheme = 1;
    /// <summary>
    /// Peer idle timeout in milliseconds taken from its open frame. While it is positive,
    /// heartbeats are sent at half this interval.
    /// </summary>
    private long remoteIdleTimeout = -1L;
    /// <summary>
    /// Current value from the AMQP_CONNECTION_* states. -1 means no connection attempt is in
    /// progress.
    /// </summary>
    private int connectionState = -1;
    /// <summary>
    /// Seconds that FetchMessage waits for a message. 0 removes the deadline.
    /// </summary>
    private int fetchTimeout = 60;
    private bool simplifiedJsonFormat = true;
    private string binaryMessageEncoding = "utf8";
    private string peerProduct = "";
    private string currentSessionName = "";
    private string currentLinkName = "";
    private string currentAddress = "";
    /// <summary>
    /// Template copied into each new session. DefaultIncomingWindow and DefaultOutgoingWindow edit
    /// it, and HandleLinkFrame reads it to refill a session's incoming window.
    /// </summary>
    private ChannelState defaultSession = new ChannelState();
    /// <summary>
    /// Template copied into each new link. It holds the default credit, credit threshold, settle
    /// mode and maximum message size set through ApplyConfigProperty.
    /// </summary>
    private LinkSendState defaultLink = new LinkSendState();
    /// <summary>
    /// Shared disposition outcome. It is filled before listener callbacks so the listener can read
    /// or change it, and the receive path writes it into disposition frames.
    /// </summary>
    private DeliveryOutcome messageOutcome = new DeliveryOutcome();
    /// <summary>
    /// Received bytes not yet used as a header or a whole frame.
    /// </summary>
    private ByteBuffer2 inputBuffer = new ByteBuffer2();
    /// <summary>
    /// Tail of a frame the socket would not fully take. SendFrame and FlushPendingOutput send it
    /// before any new frame.
    /// </summary>
    private ByteBuffer2 outputBuffer = new ByteBuffer2();
    /// <summary>
    /// Outgoing messages still in flight. A blocking send of an unsettled message waits until the
    /// disposition handler removes its message from here.
    /// </summary>
    private ObjectList outgoingMessages = new ObjectList();
    /// <summary>
    /// Incoming deliveries whose transfer frames are not complete yet, looked up by
    /// FindIncomingDelivery.
    /// </summary>
    private ObjectList incomingDeliveries = new ObjectList();
    private ObjectList links = new ObjectList();
    private ObjectList sessions = new ObjectList();
    /// <summary>
    /// The eight-byte SASL layer header and the plain protocol header. They are sent as raw bytes
    /// rather than frames, and they are compared whole against the first eight bytes the peer
    /// sends.
    /// </summary>
    private static byte[] saslHeader = new byte[] { 65, 77, 81, 80, 3, 1, 0, 0 };
    private static byte[] amqpHeader = new byte[] { 65, 77, 81, 80, 0, 1, 0, 0 };

    /// <summary>
    /// Initializes a new instance of the AmqpConnection class.
    /// </summary>
    /// <param name="owner"></param>
    /// <param name="context"></param>
    public AmqpConnection(object owner, object context) : base(owner, context)
    {
      // Events reach the host only when the owner implements IPacketSender. Otherwise listener
      // stays null and each Notify* call is skipped.
      if (owner is IPacketSender) {
        listener = (IPacketSender) owner;
      }
      // ResetState also sets the port and the delay, so those defaults exist before any
      // configuration is applied.
      ResetState();
      deferredCalls = new DeferredCall(this);
      this.SetDelay(DEFAULT_DELAY);
    }

    /// <summary>
    /// Check if the connection was established.
    /// </summary>
    /// <returns></returns>
    public override bool IsConnected()
    {
      // True only after the peer's open frame has moved the state to OPENED and the socket is
      // still up. ExecuteOperation(0) loops on this to wait for the handshake.
      return (connectionState == AmqpConnection.AMQP_CONNECTION_OPENED && base.IsConnected());
    }

    /// <summary>
    /// Establish connections.
    /// </summary>
    /// <param name="connect">Whether to connect or disconnect</param>
    public override void ConnectInternal(bool connect)
    {
      // A connect request opens the connection with the stored host and port. A disconnect request
      // is ignored unless a connection is open.
      if (connect) {
        Connect(GetRemoteHost(), GetRemotePort());
        return;
      } else if (this.IsConnected()) {
        Disconnect();
      }
    }

    /// <summary>
    /// Gets container Id.
    /// </summary>
    /// <returns></returns>
    public string GetConfiguration()
    {
      // Returns the container id. It stays empty until set or until BuildOpenFrame generates one
      // from the time and hash code.
      return containerId;
    }

    /// <summary>
    /// Sets container Id.
    /// </summary>
    /// <param name="value">Container Id</param>
    public void SetEncoding(string value)
    {
      // Sets the container id. Setting it before connecting makes BuildOpenFrame send this value
      // instead of a generated one.
      containerId = value;
    }

    // Method Section Begin.
    // Getter/Setter for public properties.
    /// <summary>
    /// Gets incoming message.
    /// </summary>
    /// <returns></returns>
    public AmqpMessage UpdateDelayClock()
    {
      // Returns incomingMessage, the last complete message delivered to the listener. It is null
      // after ResetState until a message arrives.
      return incomingMessage;
    }

    /// <summary>
    /// Gets outgoing message.
    /// </summary>
    /// <returns></returns>
    public AmqpMessage GetRecordFile()
    {
      // Returns the template that SendMessage copies. Changes made to it after a send do not
      // affect messages already queued.
      return outgoingMessage;
    }

    /// <summary>
    /// Sets the outgoing message.
    /// </summary>
    /// <param name="message">The AMQP message</param>
    public void SetOutgoingMessage(AmqpMessage message)
    {
      // SetOutgoingMessage does not bind the session. ResetOutgoingMessage and ResetState call
      // SetSession(this) on the message they prepare.
      outgoingMessage = message;
    }

    /// <summary>
    /// Gets the list of incoming deliveries that are not yet complete.
    /// </summary>
    /// <returns></returns>
    public ObjectList GetDataStream()
    {
      // Returns the live list of partially received deliveries, not a copy.
      return incomingDeliveries;
    }

    /// <summary>
    /// Gets the links list.
    /// </summary>
    /// <returns></returns>
    public ObjectList IsPlatformSecurityEnabled()
    {
      // Returns the links list itself, so changes made to it by the caller affect link lookup by
      // name and handle.
      return links;
    }

    /// <summary>
    /// Gets the maximum frame size.
    /// </summary>
    /// <returns></returns>
    public long GetMaxFrameSize()
    {
      // Returns the local limit advertised in the open frame. The peer may negotiate a smaller
      // value, which is stored separately in negotiatedMaxFrameSize.
      return maxFrameSize;
    }

    /// <summary>
    /// Sets the maximum frame size.
    /// </summary>
    /// <param name="value">The value</param>
    public void SetMaxFrameSize(long value)
    {
      maxFrameSize = value;
    }

    /// <summary>
    /// Gets the maximum number of links per session.
    /// </summary>
    /// <returns></returns>
    public long IsWindowsPlatform()
    {
      // Returns maxLinksPerSession, which BuildBeginFrame sends as the handle-max of each new
      // session.
      return maxLinksPerSession;
    }

    /// <summary>
    /// Sets the maximum number of links per session.
    /// </summary>
    /// <param name="value">The value</param>
    public void SetMaxLinkCountPerSession(long value)
    {
      maxLinksPerSession = value;
    }

    /// <summary>
    /// Gets the maximum number of sessions.
    /// </summary>
    /// <returns></returns>
    public int GetCharsetModeValue()
    {
      // Returns maxSessionCount, which is sent as the channel-max in the open frame and caps
      // negotiatedMaxSessions.
      return maxSessionCount;
    }

    /// <summary>
    /// Sets the maximum number of sessions.
    /// </summary>
    /// <param name="value">The value</param>
    public void SetMaxSessionCount(int value)
    {
      maxSessionCount = value;
    }

    /// <summary>
    /// Gets the authentication scheme.
    /// </summary>
    /// <returns></returns>
    public int CleanSession()
    {
      // Returns authScheme, whose values choose between the plain header, ANONYMOUS and PLAIN (see
      // the field).
      return authScheme;
    }

    /// <summary>
    /// Sets the authentication scheme.
    /// </summary>
    /// <param name="value">The value</param>
    public void SetAuthScheme(int value)
    {
      authScheme = value;
    }

    /// <summary>
    /// Gets the password.
    /// </summary>
    /// <returns></returns>
    public string IsLegacyPlatformSecurity()
    {
      // Returns the password, which BuildSaslInitFrame passes to PlainAuthHeaderBuilder when the
      // scheme is neither 0 nor 1.
      return password;
    }

    /// <summary>
    /// Sets the password.
    /// </summary>
    /// <param name="value">The password</param>
    public void SetRecordFile(string value)
    {
      password = value;
    }

    /// <summary>
    /// Gets the user name.
    /// </summary>
    /// <returns></returns>
    public string IsReady()
    {
      // Returns the user name used in the PLAIN SASL response.
      return user;
    }

    /// <summary>
    /// Sets the user name.
    /// </summary>
    /// <param name="value">The user name</param>
    public void ParseLong(string value)
    {
      user = value;
    }

    /// <summary>
    /// Gets the sessions list.
    /// </summary>
    /// <returns></returns>
    public ObjectList GetSessions()
    {
      return sessions;
    }

    /// <summary>
    /// Gets outgoing pending messages list.
    /// </summary>
    /// <returns></returns>
    public ObjectList GetPendingOutgoingMessages()
    {
      return outgoingMessages;
    }

    /// <summary>
    /// Gets the fetch timeout.
    /// </summary>
    /// <returns></returns>
    public int GetFetchTimeout()
    {
      // Returns the number of seconds case 8 of ExecuteOperation waits before it drains the link
      // and throws a timeout.
      return fetchTimeout;
    }

    /// <summary>
    /// Sets the fetch timeout.
    /// </summary>
    /// <param name="value">The value</param>
    public void SetFetchTimeout(int value)
    {
      fetchTimeout = value;
    }

    /// <summary>
    /// Gets the default receive mode of new links.
    /// </summary>
    /// <returns></returns>
    public int GetDefaultReceiveMode()
    {
      // Returns the value copied into each new incoming link's session state. FetchMessage
      // requires 1 on the link.
      return defaultReceiveMode;
    }

    /// <summary>
    /// Sets the default receive mode of new links.
    /// </summary>
    /// <param name="value">The value</param>
    public void SetDefaultReceiveMode(int value)
    {
      defaultReceiveMode = value;
    }

    /// <summary>
    /// Sets the SIMPLIFIED_JSON field.
    /// </summary>
    /// <param name="value">The value</param>
    public void SetRequirePss(bool value)
    {
      // Sets simplifiedJsonFormat, which is passed to messageOutcome.GetModifiedAnnotations when
      // ModifiedMessageAnnotations is read.
      simplifiedJsonFormat = value;
    }

    /// <summary>
    /// Gets the SIMPLIFIED_JSON field.
    /// </summary>
    /// <returns></returns>
    public bool IsSimplifiedJsonFormat()
    {
      return simplifiedJsonFormat;
    }

    /// <summary>
    /// Gets the DECODE_BIN_MSG field.
    /// </summary>
    /// <returns></returns>
    public bool IsDecodeBinaryMessage()
    {
      return decodeBinaryMessage;
    }

    /// <summary>
    /// Sets the DECODE_BIN_MSG field.
    /// </summary>
    /// <param name="value">The value</param>
    public void SetDecodeBinaryMessage(bool value)
    {
      decodeBinaryMessage = value;
    }

    /// <summary>
    /// Gets the BIN_MSG_ENCODING field.
    /// </summary>
    /// <returns></returns>
    public string GetBinaryMessageEncoding()
    {
      return binaryMessageEncoding;
    }

    /// <summary>
    /// Sets the BIN_MSG_ENCODING field.
    /// </summary>
    /// <param name="value">The value</param>
    public void SetBinaryMessageEncoding(string value)
    {
      binaryMessageEncoding = value;
    }

    /// <summary>
    /// Processes the provided attribute.
    /// </summary>
    /// <param name="property">The attribute</param>
    /// <returns></returns>
    protected internal override string ApplyConfigProperty(ConfigProperty property) {
      // A property given with no value is a read and returns the current setting as a string. A
      // property given with a value sets the setting and the method returns "". Names not handled
      // here go to the base class.
      if (property.IsNamed("ProtocolVersion")) 
      {
        if (property.IsValueless()) 
        {
          return "1.0";
        }
      } 
      else if (property.IsNamed("LogLevel")) 
      {
        if (property.IsValueless()) 
        {
          return (GetLogLevel()).ToString() ?? "";
        }
        this.SetLogLevel(property.GetIntValue());
      }
      else if (property.IsNamed("MaxMessageSize")) 
      {
        if (property.IsValueless()) 
        {
          return defaultLink.GetMaxMessageSize().ToString() ?? "";
        }
        defaultLink.SetMaxMessageSize(property.GetLongValue());
      } 
      else if (property.IsNamed("MaxFrameSize")) 
      {
        if (property.IsValueless()) 
        {
          return (GetMaxFrameSize()).ToString() ?? "";
        }
        // The value is masked to 31 bits before the cast. For example, 4294967295 becomes
        // 2147483647, so the cast to int cannot turn it negative.
        this.SetMaxFrameSize((int)(property.GetLongValue() & 2147483647L));
      } 
      else if (property.IsNamed("MaxSessionCount")) 
      {
        if (property.IsValueless()) 
        {
          return (this.GetCharsetModeValue()).ToString() ?? "";
        }
        SetMaxSessionCount(property.GetIntValue());
      }
      else if (property.IsNamed("MaxLinkCountPerSession")) 
      {
        if (property.IsValueless()) 
        {
          return (this.IsWindowsPlatform()).ToString() ?? "";
        }
        // Uses the same 31-bit mask as MaxFrameSize. For example, 4294967296 & 2147483647 gives 0.
        SetMaxLinkCountPerSession((long)((int) (property.GetLongValue() & 2147483647L)));
      } 
      else if (property.IsNamed("DefaultSenderSettleMode")) 
      {
        if (property.IsValueless()) 
        {
          return defaultLink.GetDeliveryMode().ToString() ?? "";
        }
        defaultLink.SetDeliveryMode(property.GetIntValue());
      } 
      else 
      {
        // SenderSettleMode is read-only and per link: the index text names the link. If a value is
        // supplied, none of the later names match, so the property reaches the base class.
        if (property.IsNamed("SenderSettleMode") && property.IsValueless()) 
        {
          LinkSendState link = FindLinkByName(property.GetIndexText());
          if (link == null) 
          {
            throw new PgpException(202, "No link named '" + property.GetIndexText() + "' exists.");
          }
          return link.GetDeliveryMode().ToString() ?? "";
        }
        if (property.IsNamed("DefaultCredit")) 
        {
          if (property.IsValueless()) 
          {
            return defaultLink.GetRemainingCredit().ToString() ?? "";
          }
          // Sets the credit that new links copy from defaultLink, and the value named in the
          // credit-refill log message.
          defaultLink.SetRemainingCredit(property.GetIntValue());
        }
        else if (property.IsNamed("DefaultIncomingWindow")) 
        {
          if (property.IsValueless()) 
          {
            // The default incoming window. New sessions copy it, and HandleLinkFrame restores a
            // session's window to it when the window runs out.
            return defaultSession.Available().ToString() ?? "";
          }
          defaultSession.Available((long) property.GetIntValue());
        }
        else if (property.IsNamed("DefaultOutgoingWindow")) 
        {
          if (property.IsValueless()) 
          {
            return defaultSession.Remaining().ToString() ?? "";
          }
          defaultSession.Remaining((long) property.GetIntValue());
        }
        else if (property.IsNamed("RejectErrorCondition")) 
        {
          if (property.IsValueless()) 
          {
            return messageOutcome.HasDescription();
          }
          messageOutcome.SetRejectErrorCondition(property.GetRawValue());
        }
        else if (property.IsNamed("RejectErrorDescription")) 
        {
          if (property.IsValueless()) 
          {
            return messageOutcome.RejectDescription();
          }
          messageOutcome.SetRejectErrorDescription(property.GetRawValue());
        }
        else if (property.IsNamed("ModifiedDeliveryFailed")) 
        {
          if (property.IsValueless()) 
          {
            return messageOutcome.IsDeliveryFailed().ToString() ?? "";
          }
          messageOutcome.SetModifiedDeliveryFailed(property.GetBooleanValue());
        }
        else if (property.IsNamed("ModifiedUndeliverableHere")) 
        {
          if (property.IsValueless()) 
          {
            return messageOutcome.Reset().ToString() ?? "";
          }
          messageOutcome.SetModifiedUndeliverableHere(property.GetBooleanValue());
        }
        else if (property.IsNamed("ModifiedMessageAnnotations")) 
        {
          if (property.IsValueless()) 
          {
            return messageOutcome.GetModifiedAnnotations(simplifiedJsonFormat);
          }
          messageOutcome.SetModifiedAnnotations(property.GetRawValue());
        }
        else if (property.IsNamed("DefaultCreditThreshold")) 
        {
          // The credit threshold. In automatic receive mode, once a link's credit is at or below
          // this value HandleLinkFrame grants fresh credit.
          if (property.IsValueless()) 
          {
            return defaultLink.GetBufferSize().ToString() ?? "";
          }
          defaultLink.SetBufferSize(property.GetIntValue());
        }
        else if (property.IsNamed("SimplifiedJSONFormat")) 
        {
          if (property.IsValueless()) 
          {
            return IsSimplifiedJsonFormat().ToString() ?? "";
          }
          SetRequirePss(property.GetBooleanValue());
        }
        else if (property.IsNamed("GenerateMessageId")) 
        {
          if (property.IsValueless()) 
          {
            return generateMessageIds.ToString() ?? "";
          }
          // When true, each SendMessage writes a new unique id into the template through
          // SetReplyTo before copying it.
          generateMessageIds = property.GetBooleanValue();
        }
        else if (property.IsNamed("AuthorizationIdentity")) 
        {
          if (property.IsValueless()) 
          {
            return authorizationIdentity;
          }
          authorizationIdentity = property.GetRawValue();
        }
        else if (property.IsNamed("DecodeBinaryMessage")) 
        {
          if (property.IsValueless()) 
          {
            return IsDecodeBinaryMessage().ToString() ?? "";
          }
          SetDecodeBinaryMessage(property.GetBooleanValue());
        }
        else if (property.IsNamed("BinaryMessageEncoding")) 
        {
          if (property.IsValueless()) 
          {
            return GetBinaryMessageEncoding();
          }
          SetBinaryMessageEncoding(property.GetRawValue());
        }
        else if (property.IsNamed("TerminusDurability")) 
        {
          if (property.IsValueless()) 
          {
            return terminusDurability.ToString() ?? "";
          }
          // Copied into each new link and written by BuildAttachFrame onto the terminus that
          // carries an address.
          terminusDurability = property.GetIntValue();
        }
        else 
        {
          return base.ApplyConfigProperty(property);
        }
      }
      // Each branch that sets a value ends here, so writes return an empty string.
      return "";
    }

    /// <summary>
    /// Reset the connection.
    /// </summary>
    public override void Reset() {
      // Same as ResetState. The connection's settings go back to their defaults along with its
      // per-connection state.
      ResetState();
    }

    /// <summary>
    /// Reset the connection.
    /// </summary>
    protected internal override void ResetState() {
      // The base class resets first, so SetConnectionTimeout, SetRemotePort and SetDelay below are
      // applied on top of the base defaults.
      base.ResetState();
      outgoingMessages.Clear();
      incomingDeliveries.Clear();
      user = "";
      password = "";
      authorizationIdentity = "";
      incomingMessage = null;
      // A new template replaces the old one. It is bound to this connection at the end of the
      // method, after the other fields are reset.
      outgoingMessage = new AmqpMessage();
      containerId = "";
      // These limits override the field initializers, and they are the values advertised in the
      // open and begin frames.
      maxFrameSize = 2147483647;
      negotiatedMaxFrameSize = -1;
      maxLinksPerSession = 2147483647;
      maxSessionCount = 65535;
      negotiatedMaxSessions = -1;
      authScheme = 1;
      remoteIdleTimeout = -1;
      nextChannel = 0;
      nextLinkHandle = 0;
      expectingHeader = false;
      fetchTimeout = AmqpConnection.DEFAULT_CONNECTION_TIMEOUT;
      defaultReceiveMode = 0;
      SetConnectionTimeout(AmqpConnection.DEFAULT_CONNECTION_TIMEOUT);
      // messageOutcome.IncomingWindow() is called here and again after each use of messageOutcome
      // in the disposition paths.
      messageOutcome.IncomingWindow();
      simplifiedJsonFormat = true;
      generateMessageIds = false;
      peerProduct = "";
      flowReceived = false;
      outgoingMessage.SetSession(this);
      this.SetRemotePort(AmqpConnection.DEFAULT_PORT);
      this.SetDelay(AmqpConnection.DEFAULT_DELAY);
      // Last step: buffers, templates, sessions, links and timers are cleared and connectionState
      // goes back to -1.
      ClearConnectionState();
    }

    /// <summary>
    /// Clears what belongs to one connection and keeps settings such as the user name and limits.
    /// OnDisconnectionComplete calls it as well, so the same connection can be opened again.
    /// </summary>
    private void ClearConnectionState() {
      inputBuffer.Clear();
      outputBuffer.Clear();
      defaultLink.Reset();
      defaultSession.Reset();
      links.Clear();
      sessions.Clear();
      // Both timers start at the current time. The idle check in PauseBriefly only runs while
      // IsConnected is true, and HandleFrame moves the deadline forward on each frame.
      idleDeadline = SystemUtils.GetUnixTimeMillis();
      nextHeartbeat = SystemUtils.GetUnixTimeMillis();
      connectionState = -1;
    }

    public override void Interrupt() {
      // Exceptions from the disconnect are swallowed, so RaiseInterrupt still runs even when
      // closing fails.
      lock (SyncLock) {
        try {
          this.ConnectInternal(false);
        } catch (PgpException) {
        }
        this.RaiseInterrupt();
      }
    }

    /// <summary>
    /// Opens the connection.
    /// </summary>
    /// <param name="host">The server address</param>
    /// <param name="port">The server port</param>
    public override void Connect(string host, int port)
    {
      SetRemoteHost(host);
      this.SetRemotePort(port);
      // Case 0 of ExecuteOperation is the only case allowed while not connected. It throws if a
      // connection is already open.
      this.ExecuteOperation(0);
    }

    /// <summary>
    /// Closes connection.
    /// </summary>
    public override void Disconnect()
    {
      // Sends close and waits for the peer's close. It throws 1117 when there is no open
      // connection.
      this.ExecuteOperation(6);
    }

    /// <summary>
    /// Opens a session.
    /// </summary>
    /// <param name="sessionName">The session name</param>
    public void OpenSession(string sessionName)
    {
      // Duplicate names and the session limit are checked inside ExecuteOperation, under SyncLock.
      currentSessionName = sessionName;
      this.ExecuteOperation(1);
    }
    
    /// <summary>
    /// Closes the specified session.
    /// </summary>
    /// <param name="sessionName">Session name</param>
    public void CloseSession(string sessionName)
    {
      // Name lookup is exact and case-sensitive because FindSessionByName uses Equals.
      if (this.FindSessionByName(sessionName) == null) 
      {
        throw new PgpException(202, "No session named '" + sessionName + "' exists.");
      }
      currentSessionName = sessionName;
      this.ExecuteOperation(5);
    }
    
    /// <summary>
    /// Opens a incoming link, and stores the returned link Id into the link object.
    /// </summary>
    /// <param name="sessionName">Session name</param>
    /// <param name="linkName">Link name</param>
    /// <param name="address">Source node</param>
    public void OpenIncomingLink(string sessionName, string linkName, string address)
    {
      ChannelState session = FindSessionByName(sessionName);
      if (session == null) 
      {
        throw new PgpException(202, "No session named '" + sessionName + "' exists.");
      } 
      else if (FindLinkByName(linkName) != null) 
      {
        throw new PgpException(202, "A link named '" + linkName + "' already exists.");
      } 
      else if (session.EndpointCount() > session.Capacity()) 
      {
        throw new PgpException(603, "The maximum number of links for this session has been reached.");
      }
      currentSessionName = sessionName;
      currentLinkName = linkName;
      currentAddress = address;
      // Case 2 builds the receiver link, attaches it, grants credit with a flow frame and, for one
      // peer product, waits for the peer's flow.
      this.ExecuteOperation(2);
    }

    /// <summary>
    /// Opens a outgoing link, and stores the returned link Id into the link object.
    /// </summary>
    /// <param name="sessionName">Session name</param>
    /// <param name="linkName">Link name</param>
    /// <param name="address">Target node</param>
    public void OpenOutgoingLink(string sessionName, string linkName, string address)
    {
      ChannelState session = FindSessionByName(sessionName);
      if (session == null) 
      {
        throw new PgpException(202, "No session named '" + sessionName + "' exists.");
      } 
      else if (FindLinkByName(linkName) != null) 
      {
        throw new PgpException(202, "A link named '" + linkName + "' already exists.");
      } 
      else if (session.EndpointCount() > session.Capacity()) 
      {
        throw new PgpException(603, "The maximum number of links for this session has been reached.");
      }
      currentSessionName = sessionName;
      currentLinkName = linkName;
      currentAddress = address;
      // Case 3 builds the sender link and waits for the attach reply. Credit arrives later in the
      // peer's flow frames.
      this.ExecuteOperation(3);
    }

    /// <summary>
    /// Closes the specified link.
    /// </summary>
    /// <param name="linkName">Link name</param>
    public void CloseLink(string linkName)
    {
      if (FindLinkByName(linkName) == null) 
      {
        throw new PgpException(202, "No link named '" + linkName + "' exists.");
      }
      currentLinkName = linkName;
      // Case 4 sends detach and waits until the link reaches state 6, then removes it.
      this.ExecuteOperation(4);
    }

    /// <summary>
    /// Sends the outgoing message via the specified link.
    /// </summary>
    /// <param name="linkName">Link name</param>
    public void SendMessage(string linkName) 
    {
      LinkSendState link = this.FindLinkByName(linkName);
      if (link == null) 
      {
        throw new PgpException(202, "No link named '" + linkName + "' exists.");
      } 
      else if (link.GetCloseState() != 0) 
      {
        throw new PgpException(202, "The specified link is a receiver link and cannot send messages.");
      } 
      else if (link.GetLastErrorCode() != 3) 
      {
        throw new PgpException(202, "The specified link is not attached.");
      } 
      else if (!link.IsReadyToSend()) 
      {
        throw new PgpException(135, link.BuildWouldBlockMessage());
      }
      currentLinkName = linkName;
      this.ExecuteOperation(7);
    }

    /// <summary>
    /// Waits to receive a message.
    /// </summary>
    /// <param name="linkName">Link name</param>
    public void FetchMessage(string linkName)
    {
      LinkSendState link = this.FindLinkByName(linkName);
      if (link == null) 
      {
        throw new PgpException(202, "No link named '" + linkName + "' exists.");
      } 
      else if (link.GetCloseState() != 1) 
      {
        throw new PgpException(202, "The specified link is a sender link and cannot receive messages.");
      } 
      else if (link.GetLastErrorCode() != 3) 
      {
        throw new PgpException(202, "The specified link is not attached.");
      } 
      else if (link.GetSessionState() != 1) 
      {
        throw new PgpException(202, "The specified receiver link is operating in rmAutomatic (0) mode; this method is only valid rmSyncGet (1) mode.");
      }
      currentLinkName = linkName;
      this.ExecuteOperation(8);
    }

    /// <summary>
    /// Allocates the outgoing message.
    /// </summary>
    public void ResetOutgoingMessage()
    {
      // Reset clears the template. It is then bound to this connection again, as ResetState does.
      outgoingMessage.Reset();
      outgoingMessage.SetSession(this);
    }

    public override void SwitchPort() {
      // Only the two default ports are swapped. For example, with the mode set, 5672 becomes 5671,
      // and without it, 5671 becomes 5672. Any other port is left unchanged.
      if (this.IsConnectionModeSet() && this.GetRemotePort() == AmqpConnection.DEFAULT_PORT) {
        this.SetRemotePort(AmqpConnection.SECURE_PORT);
      }
      
      if (!this.IsConnectionModeSet() && this.GetRemotePort() == AmqpConnection.SECURE_PORT) {
        this.SetRemotePort(AmqpConnection.DEFAULT_PORT);
      }
    }

    public override void OnDataReceived(byte[] data, bool last) {
      // Bytes accumulate across calls. The loop takes whole frames first and looks for a header
      // only when no frame can be decoded.
      inputBuffer.Append(data);
      while (true) {
        Frame frame = Frame.TryDecode(inputBuffer);
        if (frame != null) {
          this.HandleFrame(frame);
        } else {
          // With fewer than eight bytes buffered, for example five, the loop stops and waits for
          // more data.
          if (expectingHeader && inputBuffer.GetLength() >= 8) {
            byte[] header = inputBuffer.Slice(0, 8);
            if (ByteBuffer2.AreEqual(header, amqpHeader)) {
              // The plain header is valid only right after this side sent its own plain header,
              // either directly or after SASL succeeded.
              if (connectionState != AmqpConnection.AMQP_CONNECTION_AWAITING_HDR_RCV) {
                // Errors on this path are recorded with SetLastException rather than thrown. The
                // bytes stay in inputBuffer and the loops waiting in ExecuteOperation can see the
                // failure.
                this.SetLastException(new PgpException(600, "Unexpected AMQP header."));
                return;
              }
              connectionState = AmqpConnection.AMQP_CONNECTION_HDR_EXCH;
              this.LogDebug("Receive AMQP Header(['A', 'M', 'Q', 'P', 0, 1, 0, 0])", FRAME);
              this.LogInfo("AMQP Header is exchanged.");
            } else if (ByteBuffer2.AreEqual(header, saslHeader)) {
              // A SASL header in answer to a plain header means the peer wants SASL while
              // authScheme is 0, so it is reported as an authentication failure (602).
              if (connectionState == AmqpConnection.AMQP_CONNECTION_AWAITING_HDR_RCV) {
                this.SetLastException(new PgpException(602, "Authentication failed (possible AuthScheme mismatch)."));
                return;
              }
              if (connectionState != AmqpConnection.AMQP_CONNECTION_AWAITING_SASL_HDR_RCV) {
                this.SetLastException(new PgpException(600, "Unexpected SASL header."));
                return;
              }
              connectionState = AmqpConnection.AMQP_CONNECTION_SASL_HDR_EXCH;
              this.LogDebug("Receive SASL Header(['A', 'M', 'Q', 'P', 3, 1, 0, 0])", FRAME);
              this.LogInfo("SASL Header is exchanged.");
            } else {
              this.SetLastException(new PgpException(600, "Invalid AMQP header."));
              return;
            }
            // The header is consumed and the loop goes on, so frames that arrived in the same
            // chunk are decoded right away.
            expectingHeader = false;
            inputBuffer.Remove(0, 8);
            if (inputBuffer.GetLength() == 0) {
              break;
            }
          } else {
            break;
          }
        }
      }
    }

    /// <summary>
    /// Notifies the listener about the specified link.
    /// </summary>
    /// <param name="linkName">Link name</param>
    public void FireLinkNotification(string linkName) {
      // Pattern shared by the Fire* methods: on a thread other than ActiveThread the call is
      // queued and waited for, and otherwise the listener is called directly. The listener
      // receives the link name and its current index in links, or -1.
      if (ActiveThread != null && DictionaryHelper.CurrentThread() != ActiveThread) {
        deferredCalls.StageDispose(linkName);
        WaitForEvents();
      } else if (listener != null) {
        listener.NotifyLog(linkName, this.IndexOfLink(linkName));
      }
    }

    protected internal override void WaitForEvents() {
      // Waits in 20 ms slices until all staged callbacks have run or an error has been recorded.
      DictionaryHelper.Commit(this.SyncLock);
      while (((SecurityProvider) this).LastError == null && !deferredCalls.IsIdle()) {
        DictionaryHelper.Wait(this.SyncLock, 20);
      }
    }

    public override void OnConnectionStateChanged(int code, string description) {
      if (listener != null) {
        // An "OK" state change while not connected is dropped, so the host does not see a success
        // event for a handshake that has not finished.
        if (code == 0 && description.Equals("OK") && !this.IsConnected()) {
          return;
        }
        listener.NotifyMessage(code, description);
      }
    }

    public override void OnConnectionMessage(string message, int code, string description, string extra) {
      if (listener != null) {
        listener.NotifyStatus(message, code, description);
      }
    }

    public override void OnDisconnectionComplete(int code, string description) {
      // State is cleared before the listener is told, so a handler that reconnects starts with
      // empty sessions and buffers.
      this.ClearConnectionState();
      if (listener != null) {
        listener.NotifyProgress(code, description);
      }
    }

    /// <summary>
    /// Used for non-fatal problems such as a malformed disposition or ignored content fields. It
    /// goes through deferredCalls when called off the active thread.
    /// </summary>
    public override void WriteTokenCode(int code, string message) {
      if (ActiveThread != null && DictionaryHelper.CurrentThread() != ActiveThread) {
        deferredCalls.StageFlow(code, message);
        this.WaitForEvents();
      } else if (listener != null) {
        listener.NotifyWarning(code, message);
      }
    }

    public override void OnRequestComplete() {
      try {
        // Leftover bytes are flushed first. If the socket still would block, the method stops
        // without notifying links.
        FlushPendingOutput();
      } catch (PgpException) {
        return;
      }
      for (int index = 0; index < links.GetCount(); index++) {
        LinkSendState link = (LinkSendState)links.Get(index);
        // Links whose flow state changes with code 3 are announced to the listener.
        if (link.UpdateFlowState(3)) {
          this.FireLinkNotification(link.GetLinkName());
        }
      }
    }

    public override void ForwardTriple(int level, string message, string category) {
      if (listener != null) {
        listener.NotifyError(level, message, category);
      }
    }

    /// <summary>
    /// Notifies the listener about an incoming message.
    /// </summary>
    /// <param name="sessionName">Session name</param>
    /// <param name="linkName">Link name</param>
    /// <param name="deliveryTag">Link delivery tag</param>
    /// <param name="state">Message state chosen by the listener</param>
    public void FireMessageIn(string sessionName, string linkName, string deliveryTag, int[] state) {
      // The listener writes the disposition it wants into state[0]. HandleLinkFrame reads it after
      // the call, so the array must be filled before the callback returns.
      if (ActiveThread != null && DictionaryHelper.CurrentThread() != ActiveThread) {
        deferredCalls.StageAttach(sessionName, linkName, deliveryTag, state);
        this.WaitForEvents();
      } else if (listener != null) {
        listener.NotifyDataChanged(sessionName, this.IndexOfSession(sessionName), linkName, this.IndexOfLink(linkName), deliveryTag, state);
      }
    }

    /// <summary>
    /// Notifies the listener about a sent message.
    /// </summary>
    /// <param name="sessionName">Session name</param>
    /// <param name="linkName">Link name</param>
    /// <param name="deliveryTag">Link Delivery Tag</param>
    public void FireMessageOut(string sessionName, string linkName, string deliveryTag) {
      if (ActiveThread != null && DictionaryHelper.CurrentThread() != ActiveThread) {
        deferredCalls.StageDetach(sessionName, linkName, deliveryTag);
        this.WaitForEvents();
      } else if (listener != null) {
        listener.NotifyRecord(sessionName, this.IndexOfSession(sessionName), linkName, this.IndexOfLink(linkName), deliveryTag);
      }
    }

    /// <summary>
    /// Notifies the listener about a message disposition.
    /// </summary>
    /// <param name="sessionName">Session name</param>
    /// <param name="linkName">Link name</param>
    /// <param name="deliveryTag">Link Delivery Tag</param>
    /// <param name="direction">Disposition direction</param>
    /// <param name="state">Disposition state</param>
    public void FireDisposition(string sessionName, string linkName, string deliveryTag, int direction, int state) {
      // direction is 1 for a disposition received for a sent message and 0 for one this side sends
      // for a received message.
      if (ActiveThread != null && DictionaryHelper.CurrentThread() != ActiveThread) {
        deferredCalls.StageTransfer(sessionName, linkName, deliveryTag, direction, state);
        this.WaitForEvents();
      } else if (listener != null) {
        listener.NotifyRecordDetail(sessionName, this.IndexOfSession(sessionName), linkName, this.IndexOfLink(linkName), deliveryTag, direction, state);
      }
    }

    public override void PauseBriefly() {
      ((ExpectSession) this).GetSyncLock();
      // Each call retries the current message of every link without blocking, then checks the idle
      // deadline, then checks the heartbeat.
      lock (SyncLock) {
        if (this.IsConnected()) {
          for (int index = 0; index < links.GetCount(); index++) {
            AmqpMessage message = ((LinkSendState)links.Get(index)).GetCurrentMessage();
            if (message != null) {
              this.SendNonBlocking(message);
            }
          }

          // For example, with a delay of 15 seconds and the last frame at time T, idleDeadline is
          // T+16000 ms. Past that, a close frame is sent and 201 is thrown.
          if (((ExpectSession) this).GetDelay() > 0 && SystemUtils.GetUnixTimeMillis() > idleDeadline) {
            Frame closeFrame = BuildCloseFrame();
            ((Close) closeFrame.Body()).SetError(new ErrorCondition(AMQP_MODIFIED_REJECT_RES, "Idle timeout; the AMQP peer has not been heard from in over " + ((ExpectSession) this).GetDelay().ToString() + " seconds."));
            this.SendFrame(closeFrame);
            throw new PgpException(201, "Idle timeout; the AMQP peer has not been heard from in over " + ((ExpectSession) this).GetDelay().ToString() + " seconds.");
          }
          
          // Only sent when the peer announced an idle timeout. SendFrame then moves nextHeartbeat
          // forward by half of that timeout.
          if (remoteIdleTimeout > 0 && SystemUtils.GetUnixTimeMillis() >= nextHeartbeat) {
            this.SendFrame(BuildEmptyFrame());
          }
        }
      }
    }

    /// <summary>
    /// Handles connection operations.
    /// </summary>
    /// <param name="operation">The operation</param>
    private void ExecuteOperation(int operation)
    {
      // Every operation except connect (0) needs an open connection. Connect checks the opposite
      // inside its case.
      if (operation != 0 && !IsConnected()) {
        throw new PgpException(1117, "Action impossible while not connected.");
      }
      lock (SyncLock) {
        switch (operation) {
        case 0: // connect
          if (this.IsConnected()) {
            throw new PgpException(104, "Already connected. To rtorlelix, close the current connection first.");
          } else {
            // The connection timeout, if set, replaces the general timeout for the handshake, and
            // the finally block restores the saved value. If neither is set, 60 seconds is used.
            int savedTimeout = this.GetTimeoutSeconds();
            if (this.GetConnectionTimeout() > 0) {
              SetTimeoutSeconds(this.GetConnectionTimeout());
            } else if (this.GetTimeoutSeconds() == 0) {
              SetTimeoutSeconds(AmqpConnection.DEFAULT_CONNECTION_TIMEOUT);
            }
            
            try {
              base.ConnectInternal(true);
              // State 0 is in place before any header is sent, so bytes arriving early hit the
              // default case of HandleFrame instead of a stale state.
              connectionState = AmqpConnection.AMQP_CONNECTION_DISCONNECTED;
              expectingHeader = true;
              if (authScheme == 0) {
                LogDebug("Sending AMQP header: ['A', 'M', 'Q', 'P', 0, 1, 0, 0].", FRAME);
                this.SendBytesChecked(amqpHeader);
                this.LogInfo("AMQP header sent.");
                connectionState = AmqpConnection.AMQP_CONNECTION_AWAITING_HDR_RCV;
              } else {
                LogDebug("Sending SASL header: ['A', 'M', 'Q', 'P', 3, 1, 0, 0].", FRAME);
                this.SendBytesChecked(saslHeader);
                this.LogInfo("SASL header sent.");
                connectionState = AmqpConnection.AMQP_CONNECTION_AWAITING_SASL_HDR_RCV;
              }
              // In the SASL path, HandleFrame sends the plain header after a successful outcome
              // and sets AWAITING_HDR_RCV again. This loop therefore covers the whole SASL
              // exchange and the second header exchange.
              while (connectionState != AmqpConnection.AMQP_CONNECTION_HDR_EXCH) {
                ((ExpectSession) this).GetSyncLock();
                if (!base.IsConnected())
                  throw new PgpException(1120, "Connection dropped by remote host.");
              }

              // The state must be OPEN_SENT before the peer's open is processed, because
              // HandleFrame only accepts open frames in that state.
              SendFrame(BuildOpenFrame());
              connectionState = AmqpConnection.AMQP_CONNECTION_OPEN_SENT;
              while (!IsConnected()) {
                ((ExpectSession) this).GetSyncLock();
                if (!base.IsConnected()) {
                  throw new PgpException(1120, "Connection dropped by remote host.");
                }
              }
              this.OnConnectionMessage("Connected to AMQP peer.", 0, "OK", "");
              this.OnConnectionStateChanged(0, "OK");
            } catch (PgpException ex) {
              // Any handshake failure leaves connectionState at -1 and tells the listener before
              // the exception is rethrown.
              connectionState = -1;
              this.OnConnectionMessage("Disconnected from AMQP server.", ex.GetErrorCode(), ex.GetErrorMessage(), "");
              throw ex;
            } finally {
              SetTimeoutSeconds(savedTimeout);
            }
          }
          break;
        case 1: // open session
          if (this.FindSessionByName(currentSessionName) != null) {
            throw new PgpException(202, "A session named '" + currentSessionName + "' already exists."); 
          } else if (sessions.GetCount() > negotiatedMaxSessions) {
            throw new PgpException(603, "The maximum number of sessions has been reached.");
          }
          
          ChannelState newSession = new ChannelState();
          newSession.CopyFrom(this.defaultSession);
          newSession.Label(currentSessionName);
          // NextChannel gives the first local channel not used by any session. The begin frame is
          // sent on that channel.
          newSession.Mode(this.NextChannel());
          SendFrame(BuildBeginFrame(newSession));
          // Priority 1 marks begin as sent. HandleSessionFrame sets 3 when the peer's begin
          // answers on this channel.
          newSession.Priority(1);
          sessions.Add(newSession);
          while (newSession.Priority() != 3) {
            ((ExpectSession) this).GetSyncLock();
          }
          break;
        case 2: // open incoming link
          ChannelState incomingSession = this.FindSessionByName(currentSessionName);
          LinkSendState incomingLink = new LinkSendState();
          incomingLink.CopyFrom(this.defaultLink);
          // The owning session's local channel is stored on the link, and SetLastSentId gets a
          // handle that is unique across all links.
          incomingLink.SetLinkHandle(incomingSession.Mode());
          incomingLink.SetLinkName(this.currentLinkName);
          incomingLink.SetLastSentId(this.NextLinkHandle());
          // Role 1 makes BuildAttachFrame send role true and marks the link for receiving.
          incomingLink.SetCloseState(1);
          incomingLink.SetSourceAddress(this.currentAddress);
          incomingLink.SetTransferFlags(this.terminusDurability);
          // In mode 1 the link starts with no credit, so the peer sends nothing until FetchMessage
          // grants one credit.
          if (this.defaultReceiveMode == 1)
            incomingLink.SetRemainingCredit(0L);
          incomingLink.SetSessionState(this.defaultReceiveMode);
          incomingLink.SetOwnerLink(incomingSession);
          links.Add(incomingLink);
          incomingSession.AddEndpoint(incomingLink);
          // AttachLink waits for the attach reply. On failure it removes the link from the session
          // and the list before rethrowing.
          this.AttachLink(incomingLink, true);
          this.flowReceived = false;
          // The flow frame grants the link's starting credit and announces the session windows.
          SendFrame(BuildFlowFrame(incomingSession, incomingLink));
          // Only when the peer's open properties named the product compared here
          // (case-insensitive) does the call wait, using PauseBriefly, until a link flow frame
          // comes back.
          if (!StringHelper.EqualsIgnoreCase(peerProduct, "RabbitMQ")) break;
          while (!this.flowReceived) {
            this.PauseBriefly();
          }
          break;
        case 3: // open outgoing link
          ChannelState outgoingSession = this.FindSessionByName(currentSessionName);
          LinkSendState outgoingLink = new LinkSendState();
          outgoingLink.CopyFrom(this.defaultLink);
          outgoingLink.SetLinkHandle(outgoingSession.Mode());
          outgoingLink.SetLinkName(currentLinkName);
          outgoingLink.SetLastSentId(this.NextLinkHandle());
          outgoingLink.SetCloseState(0);
          outgoingLink.SetTargetAddress(this.currentAddress);
          outgoingLink.SetTransferFlags(this.terminusDurability);
          outgoingLink.SetOwnerLink(outgoingSession);
          links.Add(outgoingLink);
          outgoingSession.AddEndpoint(outgoingLink);
          this.AttachLink(outgoingLink, true);
          break;
        case 7: // send message
          LinkSendState sendLink = this.FindLinkByName(this.currentLinkName);
          // The id is written into the template before the copy, so the template keeps the last id
          // generated.
          if (this.generateMessageIds) {
            this.outgoingMessage.SetReplyTo(this.GenerateMessageId());
          }
          AmqpMessage message = new AmqpMessage();
          message.CopyFrom(this.outgoingMessage);
          // The copy is tied to the link's session and link state. AddChild registers it with the
          // session, so a later disposition can find it by delivery id.
          message.SetLink(sendLink.GetOwnerLink());
          message.SetSendState(sendLink);
          message.GetLink().AddChild(message);
          message.SetEditState(1);
          this.outgoingMessages.Add(message);
          // A positive timeout selects SendBlocking, which waits for credit, window and, for
          // unsettled messages, the disposition. A zero timeout selects SendNonBlocking, which
          // sends at most one frame and leaves the rest to PauseBriefly.
          if (this.GetTimeoutSeconds() > 0) {
            this.SendBlocking(message);
          } else {
            this.SendNonBlocking(message);
          }
          break;
        case 4: // close link
          LinkSendState closingLink = this.FindLinkByName(this.currentLinkName);
          SendFrame(BuildDetachFrame(closingLink));
          // State 4 means detach was sent. HandleLinkFrame sets 6 when the peer's detach arrives.
          closingLink.SetLastErrorCode(4);
          while (closingLink.GetLastErrorCode() != 6) {
            ((ExpectSession) this).GetSyncLock();
          }
          this.RemoveLink(closingLink);
          break;
        case 5: // close session
          ChannelState closingSession = this.FindSessionByName(currentSessionName);
          SendFrame(BuildEndFrame(closingSession.Mode()));
          // Priority 4 means end was sent. HandleSessionFrame sets 5 on the peer's end, and the
          // session and its links are then removed.
          closingSession.Priority(4);
          while (closingSession.Priority() != 5) {
            ((ExpectSession) this).GetSyncLock();
          }
          this.RemoveSession(closingSession);
          break;
        case 6: // disconnect
          this.SendFrame(this.BuildCloseFrame());
          // The state must be CLOSE_SENT before the reply arrives, because HandleFrame in that
          // state handles only close frames.
          this.connectionState = AmqpConnection.AMQP_CONNECTION_CLOSE_SENT;
          while (this.connectionState != AmqpConnection.AMQP_CONNECTION_CLOSED) {
            ((ExpectSession) this).GetSyncLock();
          }
          break;
        case 8: // fetch message
          LinkSendState fetchLink = this.FindLinkByName(currentLinkName);
          // One credit with drain off asks the peer for exactly one message.
          fetchLink.SetRemainingCredit(1);
          fetchLink.SetDrained(false);
          SendFrame(BuildFlowFrame(fetchLink.GetOwnerLink(), fetchLink));
          // For example, fetchTimeout 60 gives a deadline 60000 ms from now, and 0 gives
          // long.MaxValue, so the wait never times out.
          long deadline = this.fetchTimeout == 0 ? long.MaxValue : SystemUtils.GetUnixTimeMillis() + fetchTimeout * 1000;
          while (SystemUtils.GetUnixTimeMillis() < deadline && fetchLink.GetRemainingCredit() > 0) {
            this.PauseBriefly();
          }

          // Credit at zero means the single credit was used or withdrawn within the deadline, so
          // the fetch ends without an error.
          if (fetchLink.GetRemainingCredit() <= 0) {
            break;
          }
          // On timeout a drain flow is sent. The peer's flow with drain set brings credit to 0,
          // and only then is the timeout thrown, so no stray credit is left on the link.
          fetchLink.SetDrained(true);
          SendFrame(BuildFlowFrame(fetchLink.GetOwnerLink(), fetchLink));
          while (fetchLink.GetRemainingCredit() > 0) {
            this.PauseBriefly();
          }

          throw new PgpException(201, "Fetch message timeout; did not receive a message from the AMQP peer.");
        }
      }
    }

    private void SendFrame(Frame frame) {
      lock (SyncLock) {
        // we need to ensure that the output buffer is 
        // flushed prior to sending the frame on the wire
        while (sending || outputBuffer.GetLength() > 0) {
          DictionaryHelper.Wait(SyncLock, 20);
        }
        // now prepare the outgoing buffer for the new message
        sending = true;
        FlushPendingOutput();
        try {
          this.SendBytesChecked(frame.Encode());
        } catch (PgpException e) {
          // Code 135 means the socket would block. Every link first gets flow-state code 2.
          if (e.GetErrorCode() == 135) {
            for (int index = 0; index < links.GetCount(); index++) {
              ((LinkSendState)links.Get(index)).UpdateFlowState(2);
            }
          }
          // If part of the frame was written, the unsent tail starting at GetPendingCount is kept
          // in outputBuffer and the method returns as though the frame was sent. If nothing was
          // written, or the error was different, the exception is rethrown.
          if (e.GetErrorCode() == 135 && base.GetPendingCount() > 0) {
            // only some bytes were sent
            byte[] bytes = frame.Encode();
            outputBuffer.Append(bytes, this.GetPendingCount(), bytes.Length);
            this.LogInfo("TCP would block. " + this.GetPendingCount().ToString() + " out of " + bytes.Length.ToString() + " bytes sent successfully.");
          } else {
            this.LogDebug("Failed to send frame.", "Frame");
            throw e;
          }
        } finally {
          sending = false;
        }
        // If we are using a heart beat, update the time next beat is due
        if (remoteIdleTimeout>0) {
          // For example, a peer idle timeout of 30000 ms schedules the next empty frame 15000 ms
          // after this send.
          nextHeartbeat = SystemUtils.GetUnixTimeMillis() + remoteIdleTimeout/2;
        }
        LogFrame(frame, true);
      }
    }

    private void FlushPendingOutput() {
      if (this.outputBuffer.GetLength() == 0) {
        return;
      } else if (this.GetTimeoutSeconds() == 0 && !base.IsSecurelyConnected()) {
        throw new PgpException(135, "Operation would block.");
      }
      byte[] pending = this.outputBuffer.ToByteArray();
      // The buffer is emptied before the send. On a partial send only the part not yet written
      // goes back in, and the exception is rethrown in every failure case.
      this.outputBuffer.Clear();
      try {
        this.SendBytesChecked(pending);
        this.LogInfo("Successfully sent all " + pending.Length.ToString() + " leftover bytes.");
      } catch (PgpException e) {
        if (e.GetErrorCode() == 135) {
          this.outputBuffer.Append(pending, this.GetPendingCount(), pending.Length);
          this.LogInfo("Successfully sent " + this.GetPendingCount().ToString() + " leftover bytes; " + this.outputBuffer.GetLength().ToString() + " bytes still remain.");
        }
        throw e;
      }
    }

    private void HandleFrame(Frame frame) {
      //Timeout-based closure (Abruptly Firewall, NAT etc.)
      if (((ExpectSession) this).GetDelay() > 0) {
        // For example, with a delay of 15 seconds the deadline becomes now + 16000 ms, one second
        // of slack over the delay.
        idleDeadline = SystemUtils.GetUnixTimeMillis() + (((ExpectSession) this).GetDelay() + 1) * 1000;
      }
      LogFrame(frame, false);

      // Errors in frame handling are caught at the end of this block and stored with
      // SetLastException, so the receive path is not unwound by them.
      lock (SyncLock) {
        try {
          switch (connectionState) {
            case AMQP_CONNECTION_SASL_HDR_EXCH:
              // The first frame after the SASL header must be the mechanisms list. It is checked
              // for the configured mechanism before the init frame is sent.
              AmqpConnection.ExpectFrameType(frame, FrameSaslMechanisms);
              String[] mechs = ((SaslMechanisms)frame.Body()).HasInfo();
              this.CheckSaslMechanisms(mechs);
              this.SendFrame(this.BuildSaslInitFrame());
              connectionState = AMQP_CONNECTION_SASL_INIT_SENT;
              break;
            case AMQP_CONNECTION_SASL_INIT_SENT:
              AmqpConnection.ExpectFrameType(frame, FrameSaslOutcome);
              SaslOutcome saslOutcome = ((SaslOutcome) frame.Body());
              int rcode = saslOutcome.Code();
              if (rcode != 0) {
                throw new PgpException(602, this.GetSaslOutcomeText(rcode));
              }
              // After SASL succeeds the plain header is sent and expected again, and
              // ExecuteOperation keeps waiting for HDR_EXCH.
              this.expectingHeader = true;
              this.SendBytesChecked(amqpHeader);
              connectionState = AmqpConnection.AMQP_CONNECTION_AWAITING_HDR_RCV;
              break;
            case AMQP_CONNECTION_OPEN_SENT:
              AmqpConnection.ExpectFrameType(frame, FrameOpen);
              Open2 open = ((Open2) frame.Body());
              // The smaller of the peer's and the local values is used. For example, a peer
              // channel limit of 100 against 65535 locally gives 100.
              this.negotiatedMaxSessions = open.Info() > this.maxSessionCount ? this.maxSessionCount : open.Info();
              this.negotiatedMaxFrameSize = open.MaxFrameSize() > this.maxFrameSize ? this.maxFrameSize : open.MaxFrameSize();
              // The peer value read here drives the heartbeat in PauseBriefly and SendFrame.
              // Values of zero or less turn the heartbeat off.
              this.remoteIdleTimeout = open.ReceiverSettleMode();
              // Get a reference to the peer product name
              System.Collections.Hashtable openProps = open.Description();
              // The peer's product name, when present, decides later whether opening an incoming
              // link waits for a flow frame.
              if (openProps != null && DictionaryHelper.Get(openProps, "product") != null) {
                this.peerProduct = (String) DictionaryHelper.Get(openProps, "product");
              }
              this.connectionState = AmqpConnection.AMQP_CONNECTION_OPENED;
              break;
            case AMQP_CONNECTION_OPENED:
              long ptype = frame.BodySize();
              // Session-level frames are routed to a session. A begin reply is matched by its
              // remote-channel field against the local channel, because the peer's channel is not
              // known yet. Other frames are matched by their channel against the peer channel
              // stored from begin.
              if (ptype == AmqpConnection.FrameBegin || ptype == AmqpConnection.FrameEnd || ptype == AmqpConnection.FrameAttach || ptype == AmqpConnection.FrameDetach || ptype == AmqpConnection.FrameFlow || ptype == AmqpConnection.FrameTransfer || ptype == AmqpConnection.FrameDisposition) {
                ChannelState session = null;
                if (ptype == AmqpConnection.FrameBegin) {
                  Begin2 begin = (Begin2) frame.Body();
                  int chan = begin.RemoteChannel();
                  session = this.FindSessionByLocalChannel(chan);
                  if (session == null) {
                    throw new PgpException(600, "No session with local channel Id '" + chan.ToString() + "' exists.");
                  }
                } else {
                  session = FindSessionByRemoteChannel(frame.Channel());
                  if (session == null) {
                    throw new PgpException(600, "No session with remote channel Id '" + frame.Channel().ToString() + "' exists.");
                  }
                }
                HandleSessionFrame(session, frame);
              } else if (frame.BodySize() == AmqpConnection.FrameClose) {
                // A close from the peer is answered with close, the socket is dropped and all
                // sessions and links are discarded. If the peer's close carries an error, it is
                // turned into a 600 exception.
                this.SendFrame(this.BuildCloseFrame());
                base.ConnectInternal(false);
                this.sessions.Clear();
                this.links.Clear();
                ErrorCondition err = ((Close) frame.Body()).Error();
                if (err == null) {
                  this.OnConnectionMessage("Disconnected from AMQP peer.", 0, "OK", "");
                  this.OnDisconnectionComplete(0, "OK");
                } else {
                  throw new PgpException(600, this.FormatErrorCondition(err, 0));
                }
                connectionState = AmqpConnection.AMQP_CONNECTION_CLOSED;
              } else if (frame.BodySize() == AmqpConnection.FrameEmpty) {
                // An empty frame from the peer is answered with an empty frame.
                SendFrame(BuildEmptyFrame());
              }
              break;
            case AMQP_CONNECTION_CLOSE_SENT:
              // After this side sent close, only the peer's close is handled. Other frames are
              // ignored until it arrives.
              if (frame.BodySize() == AmqpConnection.FrameClose) {
                base.ConnectInternal(false);
                this.sessions.Clear();
                this.links.Clear();
                ErrorCondition err = ((Close) frame.Body()).Error();
                if (err == null) {
                  this.OnConnectionMessage("Disconnected from AMQP peer.", 0, "OK", "");
                  this.OnDisconnectionComplete(0, "OK");
                } else {
                  throw new PgpException(600, this.FormatErrorCondition(err, 0));
                }
                connectionState = AmqpConnection.AMQP_CONNECTION_CLOSED;
              }
              break;
            case AMQP_CONNECTION_ERROR:
            case AMQP_CONNECTION_CLOSED:
              break;
            default:
              // Frames in any other state, for example while a header is still expected, are a
              // protocol error.
              throw new PgpException(600, "AMQP protocol error.");
          }
        } catch (PgpException e) {
          SetLastException(e);
        }
      }
    }

    private void HandleSessionFrame(ChannelState session, Frame frame) {
      switch (session.Priority()) {
      // Priority 1 means begin was sent. The reply supplies the peer channel, its next ids and
      // windows, and a handle limit that can only lower Capacity.
      case 1:
        AmqpConnection.ExpectFrameType(frame, AmqpConnection.FrameBegin);
        session.SlotIndex(frame.Channel());
        Begin2 begin = (Begin2) frame.Body();
        session.Consumed(begin.Info());
        session.Countdown(begin.IncomingWindow2());
        session.MarkOffset(begin.OutgoingWindow());
        session.Capacity(begin.HasDescription() > session.Capacity() ? session.Capacity() : begin.HasDescription());
        session.Priority(3);
        break;
      case 3:
        long ms = frame.BodySize();
        if (ms == AmqpConnection.FrameAttach || ms == AmqpConnection.FrameDetach) {
          long handle = 0;
          LinkSendState link = null;
          if (ms == AmqpConnection.FrameAttach) {
            Attach attach = (Attach) frame.Body();
            // An attach is matched by link name, because the peer's handle is only learned from
            // the attach itself. A detach is matched by the peer handle among the session's links.
            link = this.FindLinkByName(attach.Name());
            if (link == null) {
              throw new PgpException(600, "No link with name '" + attach.Name() + "' exists.");
            }
          }
          
          if (ms == AmqpConnection.FrameDetach) {
            handle = ((Detach) frame.Body()).HasInfo();
            link = session.FindEndpoint(handle);
            if (link == null) {
              throw new PgpException(600, "No link with handle '" + handle.ToString() + "' exists.");
            }
          }
          HandleLinkFrame(session, link, frame);
        } else if (ms == AmqpConnection.FrameFlow) {
          this.LogInfo("Flow frame received; updating state for session '" + session.Label() + "'.");
          Flow flow = (Flow) frame.Body();
          if (flow.HasNextOutgoingId()) {
            session.Consumed(flow.NextOutgoingId());
          }
          
          if (flow.HasOutgoingWindow()) {
            session.MarkOffset(flow.OutgoingWindow());
          }
          
          if (flow.HasNextIncomingId()) {
            // For example, next-incoming-id 10 plus incoming-window 100 minus Elapsed 25 gives an
            // outgoing allowance of 85.
            session.Countdown(flow.NextIncomingId() + flow.IncomingWindow() - session.Elapsed());
          } else {
            throw new PgpException(600, "Malformed flow frame received; the 'next-incoming-id' field is missing.");
          }
          
          // Every link in the session can see its flow state change when session windows move, so
          // each link is checked with code 1.
          for (int j = 0; j < session.EndpointCount(); j++) {
            LinkSendState link = session.GetEndpoint(j);
            if (link.UpdateFlowState(1)) {
              this.FireLinkNotification(link.GetLinkName());
            }
          }

          // A flow frame that names a handle also carries link credit, so it is passed on to that
          // link.
          if (flow.Handle() >= 0) {
            LinkSendState link = session.FindEndpoint(flow.Handle());
            if (link == null) {
              throw new PgpException(600, "No link with handle '" + flow.Handle().ToString() + "' exists.");
            }
            HandleLinkFrame(session, link, frame);
          }
        } else if (ms == AmqpConnection.FrameDisposition) {
          Disposition disposition = (Disposition) frame.Body();
          long min = disposition.FirstDeliveryId(), max = disposition.HasLastDeliveryId() ? disposition.LastDeliveryId() : min;
          // A disposition may cover a range of ids, first to last inclusive. With no last id, only
          // the first is handled. The link of the first delivery found settles the whole range.
          for (long delID = min; delID <= max; delID++) {
            AmqpMessage delivery = session.FindChild(delID);
            if (delivery == null) {
              this.WriteTokenCode(600, "Malformed disposition frame received.");
              return;
            }
            this.HandleLinkFrame(session, delivery.GetSendState(), frame);
            break;
          }
        } else if (ms == AmqpConnection.FrameTransfer) {
          Transfer transfer = (Transfer) frame.Body();
          // The value read from the transfer is the handle used to find the receiving link in this
          // session.
          LinkSendState link = session.FindEndpoint(transfer.NextIncomingId());
          if (link == null) {
            throw new PgpException(600, "No link with handle '" + transfer.NextIncomingId().ToString() + "' exists.");
          }
          this.HandleLinkFrame(session, link, frame);
        } else if (ms == AmqpConnection.FrameEnd) {
          // A peer end is answered with end and the session is removed before any error is thrown,
          // so the session is gone even when the end carried an error.
          this.SendFrame(BuildEndFrame(session.Mode()));
          ErrorCondition err = ((End2) frame.Body()).Error();
          session.Priority(5);
          this.RemoveSession(session);
          if (err != null) {
            throw new PgpException(600, this.FormatErrorCondition(err, 1));
          }
        }
        break;
      case 4:
        // Priority 4 means end was sent. The peer's end moves it to 5 unless it carries an error,
        // which is thrown.
        if (frame.BodySize() == AmqpConnection.FrameEnd) {
          ErrorCondition err = ((End2) frame.Body()).Error();
          if (err != null) {
            throw new PgpException(600, this.FormatErrorCondition(err, 1));
          } else {
            session.Priority(5);
          }
        }
        break;
      default:
        break;
      }
    }

    private void HandleLinkFrame(ChannelState session, LinkSendState link, Frame frame) {
      // Link states used here: 1 after attach was sent, 3 once attached, 4 after detach was sent
      // and 6 after the peer's detach.
      int set = link.GetLastErrorCode();
      switch (set) {
      case 1:
        AmqpConnection.ExpectFrameType(frame, AmqpConnection.FrameAttach);
        Attach attach = (Attach) frame.Body();
        // The names are compared because attach frames are looked up by name. A reply with another
        // name is malformed.
        if (!link.GetLinkName().Equals(attach.Name())) {
          throw new PgpException(600, "Malformed attach frame; the local and remote link names do not match.");
        }
        
        link.SetLastSettledId(attach.Handle());
        // Roles must be opposite. For example, a local receiver (1) getting an attach with role
        // true (1) is rejected.
        if ((attach.Role() ? 1 : 0) == link.GetCloseState()) {
          throw new PgpException(600, "Malformed attach frame; the local and remote link roles are the same.");
        }
        
        if (attach.HasMaxMessageSize()) {
          // The smaller of the two maximum message sizes is kept. NextTransferFrame cuts messages
          // into chunks no larger than this.
          link.SetMaxMessageSize(attach.MaxMessageSize() > link.GetMaxMessageSize() ? link.GetMaxMessageSize() : attach.MaxMessageSize());
        }
        
        // A receiver takes the sender's settle mode, the receiver settle mode and the initial
        // delivery count from the peer.
        if (link.GetCloseState() == 1) {
          if (attach.IncomingWindow()) {
            link.SetDeliveryMode(attach.Info());
          }

          if (attach.HasTarget()) {
            link.SetSettleMode(attach.ReceiverSettleMode());
          }

          if (attach.HasInitialDeliveryCount()) {
            link.SetDeliveryCount((int)attach.Description());
          }
        } else if (!attach.HasUnsettledMap()) {
          throw new PgpException(600, "Remote queue does not exist");
        }

        link.SetLastErrorCode(3);
        break;
      case 3:
        long ptype = frame.BodySize();
        if (ptype == AmqpConnection.FrameFlow) {
          this.LogInfo("Flow frame received; updating state for link '" + link.GetLinkName() + "'.");
          Flow flow = (Flow) frame.Body();
          flowReceived = true;
          if (link.GetCloseState() == 0) {
            if (!flow.HasLinkCredit()) {
              throw new PgpException(600, "Malformed flow frame; the credit field must be present.");
            }
            // Sender credit is the peer's delivery-count plus link-credit minus the local delivery
            // count. For example, 5 + 10 - 8 leaves 7 transfers allowed.
            link.SetRemainingCredit(flow.DeliveryCount() + flow.LinkCredit() - link.GetDeliveryCount());
            link.SetDrained(flow.Drain());
          } else {
            if (flow.HasDeliveryCount()) {
              link.SetDeliveryCount(flow.DeliveryCount());
            }
              
            if (flow.HasLinkCredit()) {
              link.SetRemainingCredit(flow.LinkCredit());
            }

            if (flow.HasAvailable()) {
              link.SetFirstDeliveryId(flow.Available());
            }

            // A drain request ends all remaining credit. Case 8 of ExecuteOperation waits for this
            // after a fetch times out.
            if (flow.Drain()) {
              link.SetRemainingCredit(0);
            }
          }

          if (link.UpdateFlowState(0)) {
            this.FireLinkNotification(link.GetLinkName());
          }
        } else if (ptype == AmqpConnection.FrameDisposition) {
          Disposition disposition = (Disposition) frame.Body();
          // Only sender links act on dispositions. On a receiver link the frame is ignored.
          if (link.GetCloseState() != 0) {
            break;
          }

          DeliveryOutcome outcome = disposition.HasError();
          long min = disposition.FirstDeliveryId(), max = disposition.HasLastDeliveryId() ? disposition.LastDeliveryId() : min;
          for (long delID = min; delID <= max; delID++) {
            AmqpMessage dlv = session.FindChild(delID);
            if (dlv == null) {
              this.WriteTokenCode(600, "Malformed disposition frame received.");
              return;
            }
            // A settled disposition sets delivery state 2. The delivery is then removed from the
            // session and from outgoingMessages, which releases a SendBlocking call waiting for
            // it.
            if (disposition.Settled()) {
              dlv.SetDeliveryState(2);
            }
            
            session.RemoveChild(delID);
            // The received outcome is copied into messageOutcome while FireDisposition runs, so
            // the listener can inspect it.
            this.messageOutcome.CopyFrom(outcome);
            this.FireDisposition(session.Label(), link.GetLinkName(), dlv.GetTo(), 1, outcome.StateKind());
            this.messageOutcome.IncomingWindow();
            outgoingMessages.Remove(dlv);
            FireMessageOut(session.Label(), link.GetLinkName(), dlv.GetTo());
          }
        } else if (ptype == AmqpConnection.FrameTransfer) {
          Transfer transfer = (Transfer) frame.Body();
          // Each transfer frame counts against the session's incoming window.
          session.Consume();
            
          // Association between delivery id and links could be
          // different. Hence we must always get or create a listing.
          if (!transfer.More()) {
            link.AdvanceDelivery();
          }
          // A transfer without a delivery id continues an earlier one, so -1 matches the first
          // partial delivery on this link handle.
          AmqpMessage dlv = this.FindIncomingDelivery(transfer.NextIncomingId(), transfer.HasDeliveryId() ? transfer.IncomingWindow() : -1);
          if (dlv == null) {
            dlv = new AmqpMessage();
            dlv.SetEditState(2);
            dlv.SetSession(this);
            dlv.SetLink(session);
            dlv.SetSendState(link);
            dlv.SetDeliveryNumber(transfer.IncomingWindow());
            this.incomingDeliveries.Add(dlv);
          }

          // Every frame of a delivery is kept on the message. Its sections are decoded once the
          // final frame arrives.
          dlv.AddAnnotation(frame);

          if (transfer.Settled()) {
            dlv.SetSettled(true);
          }

          if (!transfer.More()) {
            // The settled flag must agree with the link's sender settle mode: mode 0 rejects a
            // settled message and mode 1 rejects an unsettled one.
            if (dlv.IsSettled() && link.GetDeliveryMode() == 0) {
              throw new PgpException(600, "Sender's settle mode is 'unsettled', but a settled message was received.");
            } else if (!dlv.IsSettled() && link.GetDeliveryMode() == 1) {
              throw new PgpException(600, "Sender's settle mode is 'settled', but an unsettled message was received.");
            }
            
            // In mode 2 the transfer's own receiver settle mode decides. Otherwise the link's mode
            // decides, and only 0 is handled.
            int type = link.GetDeliveryMode() == 2 ? transfer.ReceiverSettleMode2() : link.GetSettleMode();

            if (type == 0) {
              dlv.DecodeSections();
              dlv.SetEditable(dlv.IsSettled());
              incomingMessage = dlv;
              this.incomingDeliveries.Remove(dlv);
              int[] set2 = new int[1];
              this.messageOutcome.IncomingWindow();
              this.messageOutcome.SetInEventHandler(true);
              this.FireMessageIn(session.Label(), link.GetLinkName(), dlv.GetTo(), set2);

              // A disposition is sent only for unsettled messages on links not in settled mode.
              // The listener's state[0], 0 if it was left unchanged, must be in 0..3 and is sent
              // settled.
              if (!dlv.IsSettled() && link.GetDeliveryMode() != 1) {
                #region
                int state = set2[0];
                if (state < 0 || state > 3) {
                  throw new PgpException(202, "Invalid message state '" + state.ToString() + "'.");
                }

                this.messageOutcome.SetStateCode(state);
                this.SendFrame(BuildDispositionFrame(1, dlv.GetDeliveryNumber(), true, session.Mode(), messageOutcome));
                this.FireDisposition(session.Label(), link.GetLinkName(), dlv.GetTo(), 0, messageOutcome.StateKind());
                this.messageOutcome.IncomingWindow();
                #endregion
              }
            } else {
              throw new PgpException("QoS2 Message is not supported.");
            }
          }
              
          // Automatic receive mode (0) refills windows by itself. Sync-get links receive credit
          // only from FetchMessage.
          if (link.GetSessionState() == 0) {
            if (session.Available() <= 0) {
              this.LogInfo("Incoming window has dropped below threshold; sending a flow frame to update it to " + defaultSession.Available().ToString() + ".");
              session.Available(defaultSession.Available());
              session.Remaining(defaultSession.Remaining());
              SendFrame(BuildFlowFrame(session, null));
            }

            // For example, with a threshold of 10, credit dropping to 10 or below resets the
            // link's credit to its batch size and sends a flow frame.
            if (link.GetRemainingCredit() <= link.GetBufferSize()) {
              this.LogInfo("Link credit has dropped below threshold; sending a flow frame to update it to " + defaultLink.GetRemainingCredit().ToString() + ".");
              link.SetRemainingCredit(link.GetBatchSize());
              SendFrame(BuildFlowFrame(session, link));
            }
          }
        } else if (ptype == AmqpConnection.FrameDetach) {
          // A peer detach is answered with detach and the link is removed before any error is
          // thrown.
          SendFrame(BuildDetachFrame(link));
          link.SetLastErrorCode(6);
          RemoveLink(link);
          ErrorCondition err = ((Detach)frame.Body()).HasError();
          if (err != null) {
            throw new PgpException(600, this.FormatErrorCondition(err, 2));
          }
        }
        break;
      case 4:
        if (frame.BodySize() == AmqpConnection.FrameDetach) {
          ErrorCondition err = ((Detach) frame.Body()).HasError();
          if (err != null) {
            throw new PgpException(600, this.FormatErrorCondition(err, 2));
          } else {
            link.SetLastErrorCode(6);
          }
        }
        break;
      default:
        break;
      }
    }

    private Frame NextTransferFrame(AmqpMessage delivery) {
      // See if there are partial frames to send
      for (int j = delivery.GetAnnotationCount() - 1; j >= 0; j--) {
        Frame frame = delivery.GetAnnotationAt(j);
        // Priority 0 marks a frame built but not yet sent. Senders set 1 after a successful send,
        // so a frame that hit would-block is returned again here.
        if (frame.Priority() == 0) {
          return frame;
        }
      }

      // See if there is any more data bytes left to send
      if (delivery.GetRemainingLength() <= 0) {
        return null;
      }

      ChannelState sess = delivery.GetLink();
      LinkSendState link = delivery.GetSendState();
      int max = (int) link.GetMaxMessageSize();

      // For example, a maximum message size of 1000000 with a negotiated frame size of 65536 gives
      // 65472-byte chunks, leaving 64 bytes for the frame header and performative.
      if (negotiatedMaxFrameSize > 0 && max > negotiatedMaxFrameSize) {
        max = ((int) negotiatedMaxFrameSize) - 64;
      }

      // The chunk is the smaller of the remaining bytes and the limit. A 100-byte remainder with a
      // 65472 limit gives a 100-byte chunk.
      byte[] data = delivery.GetRemainingLength() > max ? new byte[max] : new byte[(int) delivery.GetRemainingLength()];

      // The check runs only on the first chunk, when nothing has been read yet, so the warning is
      // given at most once per message.
      if (delivery.GetEncodedOffset() == 0 && delivery.GetBodyType() != AmqpConnection.MESSAGE_VALUE_BINARY) {
        if (!StringHelper.IsEmpty(delivery.GetCorrelationIdString()) || !StringHelper.IsEmpty(delivery.GetContentType())) {
          this.WriteTokenCode(202, "Warning: ContentType and ContentEncoding are ignored when message's ValueType is mvtBinary (16).");
        }
      }

      delivery.ReadEncoded(data, max);
      Frame sendable = this.BuildTransferFrame(link, data);
      Transfer fty = (Transfer) sendable.Body();
      fty.SetDeliveryId(delivery.GetDeliveryNumber());
      // more stays set while bytes remain after this chunk, so the peer joins the frames into one
      // delivery.
      fty.SetMore(delivery.GetRemainingLength() > 0);
      if (link.GetDeliveryMode() == 2) {
        fty.SetSettled(delivery.IsEditable());
      }
      // The frame is stored on the message, so a frame that could not be sent can be found again
      // on the next call.
      delivery.AddAnnotation(sendable);
      sendable.SetAnnotations(delivery);
      sendable.SetLink(link);
      sendable.SetSession(sess);
      return sendable;
    }

    private void SendBlocking(AmqpMessage message) {
      LogInfo("Starting blocking send for message with delivery Id '" + message.GetDeliveryNumber().ToString() + "'.");
      ChannelState session = message.GetLink();
      LinkSendState link = message.GetSendState();
      try {
        // The link's current message is set for the whole send. PauseBriefly retries it without
        // blocking while it is set.
        link.SetCurrentMessage(message);
        for (; ; ) {
          Frame frame = this.NextTransferFrame(message);
          if (frame == null) {
            break;
          } else if (!link.IsReadyToSend()) {
            if (session.Countdown() <= 0) {
              this.LogInfo("Outgoing window for session '" + session.Label() + "' has been consumed, waiting...");
            }

            if (link.GetRemainingCredit() <= 0) {
              this.LogInfo("All credit for link '" + link.GetLinkName() + "' has been consumed, waiting...");
            }
            
            // Waits for credit and window unless the link is already partway through sending.
            if (!link.IsSending()) {
              while (!link.IsReadyToSend()) {
                ((ExpectSession) this).GetSyncLock();
              }
            }
          }

          this.SendFrame(frame);
          // Marked as sent, so NextTransferFrame cuts a new chunk instead of returning this frame.
          frame.SetPriority(1);
          session.Tick();
        }

        link.RecordSend();
        message.SetDeliveryState(1);
        // Pre-settled messages, in mode 1 or in mode 2 when the message is editable, finish at
        // once. Others wait until a disposition removes them from outgoingMessages.
        if (message.GetSendState().GetDeliveryMode() == 1 || (message.GetSendState().GetDeliveryMode() == 2 && message.IsEditable())) {
          message.GetLink().RemoveChild(message.GetDeliveryNumber());
          this.outgoingMessages.Remove(message);
          FireMessageOut(session.Label(), link.GetLinkName(), message.GetTo());
        } else {
          while (outgoingMessages.IndexOf(message) >= 0) {
            ((ExpectSession) this).GetSyncLock();
          }
        }

        link.SetCurrentMessage(null);
        LogInfo("Successfully sent message with delivery Id '" + message.GetDeliveryNumber().ToString() + "'.");
      } catch (PgpException e) {
        // On failure the delivery is aborted and removed, then the exception is rethrown.
        AbortDelivery(message);
        throw e;
      }
    }
    
    private void SendNonBlocking(AmqpMessage message)
    {
      LogInfo("Starting non-blocking send for message with delivery Id '" + message.GetDeliveryNumber().ToString() + "'.");
      ChannelState session = message.GetLink();
      LinkSendState link = message.GetSendState();
      // With no credit or window and no send in progress, nothing is sent. PauseBriefly calls this
      // again later.
      if (!link.IsReadyToSend() && !link.IsSending()) {
        LogInfo(link.BuildWouldBlockMessage());
        return;
      }
      Frame frame = this.NextTransferFrame(message);
      link.SetCurrentMessage(message);
      link.UpdateFlowState(4);

      try {
        SendFrame(frame);
        frame.SetPriority(1);
      } catch (PgpException e) {
        // Would-block (135) is not an error here. The frame stays unsent with priority 0 and is
        // sent again on the next call.
        if (e.GetErrorCode() != 135) {
          AbortDelivery(message);
          throw e;
        }
        else {
          return;
        }
      }

      // Once no bytes remain, the delivery is complete: its send is recorded, the link is
      // released, and pre-settled messages are removed and reported.
      if (message.GetRemainingLength() <= 0) {
        link.RecordSend();
        message.SetDeliveryState(1);
        link.SetCurrentMessage(null);
        if (link.UpdateFlowState(5)) {
          this.FireLinkNotification(link.GetLinkName());
        }

        if (link.GetDeliveryMode() == 1 || (link.GetDeliveryMode() == 2 && message.IsEditable())) {
          session.RemoveChild(message.GetDeliveryNumber());
          this.outgoingMessages.Remove(message);
          FireMessageOut(session.Label(), link.GetLinkName(), message.GetTo());
        }
      }

      session.Tick();
      LogInfo("Successfully sent message with delivery Id '" + message.GetDeliveryNumber().ToString() + "'.");
    }

    /// <summary>
    /// Aborts the delivery and removes the message from the outbound queue.
    /// </summary>
    /// <param name="message"></param>
    private void AbortDelivery(AmqpMessage message)
    {
      // An abort frame is sent only when the encoded message is larger than the maximum message
      // size, the case where it would be split across several transfer frames.
      if (message.GetEncodedBytes().Length > message.GetSendState().GetMaxMessageSize()) {
        Frame frame = this.NextTransferFrame(message);
        if (frame != null) {
          ((Transfer) frame.Body()).SetAborted(true);
          this.SendFrame(frame);
        }
      }
      this.outgoingMessages.Remove(message);
      message.GetSendState().SetCurrentMessage(null);
      message.GetLink().RemoveChild(message.GetDeliveryNumber());
    }

    private void LogFrame(Frame frame, bool outgoing) {
      // Frame dumps are built only at log level 3 or higher, since encoding and the hex dump cost
      // work on every frame.
      if (GetLogLevel() < 3) {
        return;
      }

      TextBuffer text = new TextBuffer();
      long frameType = frame.BodySize();
      text.Format("[AMQP] %s packet type (%d) %s.\r\n",
        new object[] { outgoing ? "Outgoing" : "Incoming", (int) frameType, GetFrameTypeName(frameType)});
      text.AppendHexDump(frame.Encode());
      ForwardTriple(3, text.GetText(), AmqpConnection.FRAME);
    }

    private void LogInfo(string message) 
    {
      this.LogAtLevel(AmqpConnection.AMQP_LOG_ALL, message, AmqpConnection.INFO);
    }

    private void LogVerbose(string message, string category) 
    {
      this.LogAtLevel(2, message, category);
    }

    private void LogDebug(string message, string category)
    {
      this.LogAtLevel(3, message, category);
    }
    
    private void LogAtLevel(int level, string message, string category) {
      // Messages above the current log level are dropped. Every message that passes goes to the
      // listener through ForwardTriple.
      if (level > GetLogLevel()) {
        return;
      }
      ForwardTriple(level, message, category);
    }

    public static string GetFrameTypeName(long frameType) {
      if (frameType == AmqpConnection.FrameEmpty) {
        return "EMPTY";
      } else if (frameType == AmqpConnection.FrameOpen) {
        return "OPEN";
      } else if (frameType == AmqpConnection.FrameBegin) {
        return "BEGIN";
      } else if (frameType == AmqpConnection.FrameAttach) {
        return "ATTACH";
      } else if (frameType == AmqpConnection.FrameTransfer) {
        return "TRANSFER";
      } else if (frameType == AmqpConnection.FrameFlow) {
        return "FLOW";
      } else if (frameType == AmqpConnection.FrameDisposition) {
        return "DISPOSITION";
      } else if (frameType == AmqpConnection.FrameDetach) {
        return "DETACH";
      } else if (frameType == AmqpConnection.FrameClose) {
        return "CLOSE";
      } else if (frameType == AmqpConnection.FrameEnd) {
        return "END";
      } else if (frameType == AmqpConnection.FrameSaslMechanisms) {
        return "SASL_MECHANISM";
      } else if (frameType == AmqpConnection.FrameSaslChallenge) {
        return "SASL_CHALLENGE";
      } else if (frameType == AmqpConnection.FrameSaslInit) {
        return "SASL_INIT";
      } else if (frameType == AmqpConnection.FrameSaslResponse) {
        return "SASL_RESPONSE";
      } else if (frameType == AmqpConnection.FrameSaslOutcome) {
        return "SASL_OUTCOME";
      } else {
        // Unrecognised codes keep their number, for example "UNKNOWN FRAME (99)".
        return "UNKNOWN FRAME (" + frameType.ToString() + ")";
      }
    }

    public static void ExpectFrameType(Frame frame, int expected) {
      // Throws a 600 protocol error naming both types when the received frame is not the expected
      // one.
      if (frame.BodySize() != expected) {
        String exist = AmqpConnection.GetFrameTypeName(expected);
        String rcved = AmqpConnection.GetFrameTypeName(frame.BodySize());
        String message = "Expected a " + exist + " frame, but received a " + rcved + " frame instead.";
        throw new PgpException(600, message);
      }
    }

    /// <summary>
    /// Checks that the peer supports the SASL mechanism in use.
    /// </summary>
    /// <param name="mechanisms">The SASL mechanisms offered by the peer</param>
    private void CheckSaslMechanisms(string[] mechanisms)
    {
      if (mechanisms == null) {
        throw new PgpException(600, "AMQP peer doesn't support any SASL mechanisms.");
      }
      // authScheme 1 uses ANONYMOUS and every other value here uses PLAIN. Scheme 0 never reaches
      // this method because it skips SASL.
      string auth = authScheme == 1 ? "ANONYMOUS" : "PLAIN";
      bool matched = false;
      for (int j = 0; j < mechanisms.Length; j++) {
        // Offered names are upper-cased with the invariant culture before comparing, so "plain"
        // from the peer matches PLAIN.
        if (mechanisms[j].ToUpper(CultureInfo.InvariantCulture).Equals(auth)) {
          matched = true;
          break;
        }
      }

      if (!matched) {
        throw new PgpException(600, "AMQP peer doesn't support the '" + auth + "' SASL mechanism.");
      }
    }

    private string GenerateContainerId() {
      // The current time in milliseconds followed by this object's hash code, joined as text.
      return (SystemUtils.GetUnixTimeMillis().ToString() + GetHashCode().ToString());
    }

    private string GenerateMessageId() {
      return StringHelper.NewUniqueId();
    }

    /// <summary>
    /// Generates SASL frame.
    /// </summary>
    /// <returns></returns>
    private Frame BuildSaslInitFrame()
    {
      SaslInit saslInit = new SaslInit();
      saslInit.SetMechanism(authScheme == 1 ? "ANONYMOUS" : "PLAIN");
      saslInit.SetHostName(this.GetRemoteHost());
      if (authScheme == 1) {
        saslInit.SetInitialResponse(StringHelper.ToByteArray("ANONYMOUS"));
      } else {
        string authHeader = new PlainAuthHeaderBuilder().BuildHeader(user, password, authorizationIdentity);
        saslInit.SetInitialResponse(StringHelper.ToByteArray(authHeader));
      }
      Frame t = new Frame();
      // Frame type 1 is set only on the SASL frame. The other builders leave the frame type at its
      // default.
      t.SetFrameType(1);
      t.SetBody(saslInit);
      return t;
    }

    /// <summary>
    /// Generates AMQP frame.
    /// </summary>
    /// <returns></returns>
    private Frame BuildOpenFrame()
    {
      Open2 open = new Open2();
      if (containerId.Equals("")) {
        containerId = this.GenerateContainerId();
      }
      open.SetContainerId(containerId);
      open.SetHostname(this.GetRemoteHost());
      open.SetMaxFrameSize(this.maxFrameSize);
      open.SetChannelMax(this.maxSessionCount);
      // The delay in seconds becomes milliseconds. For example, 15 is sent as 15000.
      open.SetIdleTimeout((long) (((ExpectSession) this).GetDelay() * 1000));
      Frame fh = new Frame();
      fh.SetBody(open);
      return fh;
    }

    /// <summary>
    /// Generates closing frame.
    /// </summary>
    /// <returns></returns>
    private Frame BuildCloseFrame()
    {
      Close close = new Close();
      Frame fh = new Frame();
      fh.SetBody(close);
      return fh;
    }

    /// <summary>
    /// Generates begin frame.
    /// </summary>
    /// <param name="session"></param>
    /// <returns></returns>
    private Frame BuildBeginFrame(ChannelState session)
    {
      Begin2 begin = new Begin2();
      // The begin frame goes out on the session's local channel and carries its starting outgoing
      // id and both windows.
      begin.SetNextOutgoingId(session.Elapsed());
      begin.SetIncomingWindow(session.Available());
      begin.SetOutgoingWindow(session.Remaining());
      begin.SetHandleMax(maxLinksPerSession);
      Frame fh = new Frame();
      fh.SetBody(begin);
      fh.SetChannel(session.Mode());
      return fh;
    }

    /// <summary>
    /// Generates session closing frame.
    /// </summary>
    /// <param name="channel"></param>
    /// <returns></returns>
    private Frame BuildEndFrame(int channel)
    {
      End2 end = new End2();
      Frame fh = new Frame();
      fh.SetBody(end);
      fh.SetChannel(channel);
      return fh;
    }

    /// <summary>
    /// Generates attach frame.
    /// </summary>
    /// <param name="link"></param>
    /// <returns></returns>
    private Frame BuildAttachFrame(LinkSendState link)
    {
      Attach attach = new Attach();
      attach.SetName(link.GetLinkName());
      attach.SetHandle(link.GetLastSentId());
      // Role true is sent for receiver links (role value 1).
      attach.SetRole(link.GetCloseState() == 1);
      attach.SetSenderSettleMode(link.GetDeliveryMode());
      attach.SetReceiverSettleMode(link.GetSettleMode());
      SessionEnd source = new SessionEnd();
      source.SetName(link.GetSourceAddress());
      SessionEndAck target = new SessionEndAck();
      target.SetName(link.GetTargetAddress());
      // A non-zero durability goes onto the source when the link has a source address, otherwise
      // onto the target.
      if (link.GetTransferFlags() != 0) {
        if (!StringHelper.IsEmpty(link.GetSourceAddress())) {
          source.SetHandle(link.GetTransferFlags());
        } else {
          target.SetHandle(link.GetTransferFlags());
        }
      }
      attach.SetSource(source);
      attach.SetTarget(target);
      attach.SetMaxMessageSize(link.GetMaxMessageSize());
      attach.SetInitialDeliveryCount(link.GetUnsettledCount());
      Frame fh = new Frame();
      fh.SetBody(attach);
      fh.SetChannel(link.GetOwnerLink().Mode());
      return fh;
    }

    /// <summary>
    /// Generates detach frame.
    /// </summary>
    /// <param name="link"></param>
    /// <returns></returns>
    private Frame BuildDetachFrame(LinkSendState link)
    {
      Detach detach = new Detach();
      // Closed is set, so the peer is asked to close the link rather than only detach it.
      detach.SetClosed(true);
      detach.SetHandle(link.GetLastSentId());
      Frame fh = new Frame();
      fh.SetBody(detach);
      fh.SetChannel(link.GetOwnerLink().Mode());
      return fh;
    }

    /// <summary>
    /// Generates transfer frame.
    /// </summary>
    /// <param name="link"></param>
    /// <param name="payload"></param>
    /// <returns></returns>
    private Frame BuildTransferFrame(LinkSendState link, byte[] payload)
    {
      Frame fh = new Frame();
      Transfer transfer = new Transfer();
      transfer.SetHandle(link.GetLastSentId());
      // The delivery tag is the link's delivery count as four big-endian bytes. For example, count
      // 7 gives 00 00 00 07.
      transfer.SetDeliveryTag(StringHelper.ToBigEndian(link.GetDeliveryCount(), 4));
      transfer.SetSettled(link.GetDeliveryMode() == 1);
      transfer.SetReceiverSettleMode(link.GetSettleMode());
      fh.SetBody(transfer);
      fh.SetPayload(payload);
      fh.SetChannel(link.GetOwnerLink().Mode());
      return fh;
    }

    /// <summary>
    /// Generates flow frame.
    /// </summary>
    /// <param name="session"></param>
    /// <param name="link"></param>
    /// <returns></returns>
    private Frame BuildFlowFrame(ChannelState session, LinkSendState link)
    {
      Frame fh = new Frame();
      Flow flow = new Flow();
      flow.SetNextIncomingId(session.Consumed());
      flow.SetIncomingWindow(session.Available());
      flow.SetNextOutgoingId(session.Elapsed());
      flow.SetOutgoingWindow(session.Remaining());
      // Without a link, only session fields are sent. HandleLinkFrame uses that form to refill a
      // session window.
      if (link != null) {
        flow.SetHandle(link.GetLastSentId());
        flow.SetDeliveryCount(link.GetDeliveryCount());
        flow.SetLinkCredit(link.GetRemainingCredit());
        flow.SetDrain(link.IsDrained());
      }
      fh.SetBody(flow);
      fh.SetChannel(session.Mode());
      return fh;
    }

    /// <summary>
    /// Generates disposition frame.
    /// </summary>
    /// <param name="role"></param>
    /// <param name="deliveryId"></param>
    /// <param name="settled"></param>
    /// <param name="channel"></param>
    /// <param name="outcome"></param>
    /// <returns></returns>
    private Frame BuildDispositionFrame(int role, long deliveryId, bool settled, int channel, DeliveryOutcome outcome)
    {
      Frame fh = new Frame();
      Disposition disposition = new Disposition();
      // A role argument of 1 becomes true, the same encoding BuildAttachFrame uses for receiver
      // links.
      disposition.SetRole(role == 1);
      disposition.SetAvailable(deliveryId);
      disposition.SetSettled(settled);
      disposition.SetState(outcome);
      fh.SetBody(disposition);
      fh.SetChannel(channel);
      return fh;
    }

    /// <summary>
    /// Generates heartbeat frame.
    /// </summary>
    /// <returns></returns>
    private Frame BuildEmptyFrame()
    {
      // A default frame has body type FrameEmpty. It serves as a heartbeat and as the reply to the
      // peer's empty frames.
      return new Frame();
    }

    /// <summary>
    /// Gets the session with the specified name.
    /// </summary>
    /// <param name="sessionName">Session name</param>
    /// <returns></returns>
    private ChannelState FindSessionByName(string sessionName)
    {
      // Linear scan with case-sensitive Equals that returns the first match, or null.
      for (int j = 0; j < sessions.GetCount(); j++) {
        ChannelState session = (ChannelState)sessions.Get(j);
        if (session.Label().Equals(sessionName)) {
          return session;
        }
      }
      return null;
    }

    private ChannelState FindSessionByRemoteChannel(int channel)
    {
      for (int j = 0; j < sessions.GetCount(); j++) {
        ChannelState session = (ChannelState)sessions.Get(j);
        // SlotIndex holds the peer's channel, stored when the peer's begin arrives.
        if (session.SlotIndex() == channel) {
          return session;
        }
      }
      return null;
    }

    private ChannelState FindSessionByLocalChannel(int channel)
    {
      for (int j = 0; j < sessions.GetCount(); j++) {
        ChannelState session = (ChannelState)sessions.Get(j);
        if (session.Mode() == channel) {
          return session;
        }
      }
      return null;
    }

    /// <summary>
    /// Gets the link with the specified name.
    /// </summary>
    /// <param name="linkName">Link name</param>
    /// <returns></returns>
    private LinkSendState FindLinkByName(string linkName)
    {
      for (int j = 0; j < links.GetCount(); j++) {
        LinkSendState link = (LinkSendState)links.Get(j);
        if (link.GetLinkName().Equals(linkName)) {
          return link;
        }
      }
      return null;
    }

    private LinkSendState FindLinkByHandle(long handle)
    {
      for (int j = 0; j < links.GetCount(); j++) {
        LinkSendState link = (LinkSendState)links.Get(j);
        // GetLastSentId holds the handle this side assigned to the link.
        if (link.GetLastSentId() == handle) {
          return link;
        }
      }
      return null;
    }

    /// <summary>
    /// Gets the incoming delivery with the specified link handle and delivery Id.
    /// </summary>
    /// <param name="handle"></param>
    /// <param name="deliveryId"></param>
    /// <returns></returns>
    private AmqpMessage FindIncomingDelivery(long handle, long deliveryId)
    {
      for (int index = 0; index < incomingDeliveries.GetCount(); index++) {
        AmqpMessage message = (AmqpMessage)incomingDeliveries.Get(index);
        if (message.GetSendState().GetLastSentId() == handle) {
          // A negative delivery id matches the first partial delivery on the handle, which is how
          // continuation transfers without a delivery id are joined.
          if (deliveryId < 0) {
            return message;
          }
          // match must occur across all deliveries of a multiframe message
          if (((Transfer) message.GetAnnotationAt(0).Body()).IncomingWindow() == deliveryId) {
            return message;
          }
        }
      }
      return null;
    }

    private string GetSaslOutcomeText(int code)
    {
      switch (code) {
      case 1:
        return "Connection authentication failed due to an unspecified problem with the supplied credentials.";
      case 2:
        return "Connection authentication failed due to a system error.";
      case 3:
        return "Connection authentication failed due to a system error that is unlikely to be corrected without intervention.";
      case 4:
        return "Connection authentication failed due to a transient system error.";
      default:
        return "Unknown SASL code.";
      }
    }

    /// <summary>
    /// Parse the error string.
    /// </summary>
    /// <param name="condition"></param>
    /// <param name="scope"></param>
    /// <returns></returns>
    private string FormatErrorCondition(ErrorCondition condition, int scope)
    {
      // Conditions outside the known lists for the given scope are labelled, for example "UNKNOWN
      // ERROR CONDITION 'x:y'".
      string conditionName = condition.Condition();
      if (!this.IsKnownErrorCondition(scope, conditionName)) {
        conditionName = "UNKNOWN ERROR CONDITION '" + conditionName + "'";
      }
      
      // The output has one line per part: "Condition: amqp:not-found", then an optional
      // description line, then one tab-indented "key : value" line for each info entry.
      string formatted = "Condition: " + conditionName;
      if (condition.HasDescription()) {
        formatted = formatted + "\r\nDescription: " + condition.Description();
      }

      if (condition.HasInfo()) {
        formatted = formatted + "\r\nInfo:";
        Hashtable properties = condition.Info();
        System.Collections.IEnumerator ienum = DictionaryHelper.GetKeys(properties);
        while (ienum.MoveNext()) {
          formatted = formatted + "\r\n\t" + ienum.Current?.ToString() + " : " + DictionaryHelper.Get(properties, ienum.Current)?.ToString();
        }
      }
      return formatted;
    }

    /// <summary>
    /// Scope 0 adds the connection conditions, 1 adds the session conditions and 2 adds the link
    /// conditions to the shared list.
    /// </summary>
    private bool IsKnownErrorCondition(int scope, string condition)
    {
      if ("amqp:internal-error".Equals(condition) || 
          "amqp:not-found".Equals(condition) || 
          "amqp:unauthorized-access".Equals(condition) ||
          "amqp:decode-error".Equals(condition) ||
          "amqp:resource-limited-exceeded".Equals(condition) ||
          "amqp:not-allowed".Equals(condition) ||
          "amqp:invalid-field".Equals(condition) ||
          "amqp:not-implemented".Equals(condition) || 
          "amqp:resource-locked".Equals(condition) ||
          "amqp:precondition-failed".Equals(condition) ||
          "amqp:resource-deleted".Equals(condition) ||
          "amqp:illegal-state".Equals(condition) ||
          "amqp:frame-size-too-small".Equals(condition)) {
        return true;
      } else if (scope == 0) {
        if ("amqp:connection:forced".Equals(condition) || 
            "amqp:connection:framing-error".Equals(condition) || 
            "amqp:connection:redirect".Equals(condition)) {
          return true;
        }
      } else if (scope == 1) {
        if ("amqp:session:window-violation".Equals(condition) || 
            "amqp:session:errant-link".Equals(condition) ||
            "amqp:session:handle-in-use".Equals(condition) || 
            "amqp:session:unattached-handle".Equals(condition)) {
          return true;
        }
      } else if (scope == 2) {
        if (AmqpConnection.AMQP_LINK_DETACH_FORCED.Equals(condition) || 
            AmqpConnection.AMQP_LINK_TRANSFER_LIM.Equals(condition) ||
            AmqpConnection.AMQP_LINK_MESSAGE_SIZE.Equals(condition) || 
            AmqpConnection.AMQP_LINK_REDIRECT.Equals(condition) ||
            AmqpConnection.AMQP_LINK_STOLEN.Equals(condition)) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// To generate a unique channel number.
    /// </summary>
    /// <returns></returns>
    private int NextChannel()
    {
      // Tries channels in turn from the cursor, wrapping modulo 65535. For example, 65534 is
      // followed by 0. It throws 603 after a full cycle without a free channel.
      int start = nextChannel;
      do {
        if (FindSessionByLocalChannel(nextChannel) == null) {
          return nextChannel;
        }
        nextChannel = (nextChannel + 1) % 65535;
      } while (nextChannel != start);
      throw new PgpException(603, "The maximum number of channels has been reached.");
    }

    /// <summary>
    /// To generate a unique link handle.
    /// </summary>
    /// <returns></returns>
    private long NextLinkHandle()
    {
      // Same search as NextChannel, over link handles and wrapping modulo 0xFFFFFFFF.
      long start = nextLinkHandle;
      do {
        if (FindLinkByHandle(nextLinkHandle) == null) {
          return nextLinkHandle;
        }
        nextLinkHandle = (nextLinkHandle + 1) % 0xFFFFFFFF;
      } while (nextLinkHandle != start);
      throw new PgpException(603, "The maximum number of link handles has been reached.");
    }

    private int IndexOfLink(string linkName)
    {
      for (int j = 0; j < links.GetCount(); j++) {
        if (((LinkSendState)links.Get(j)).GetLinkName().Equals(linkName))
        {
          return j;
        }
      }
      // -1 when no link has the name. The listener receives this value as the index.
      return -1;
    }

    private int IndexOfSession(string sessionName)
    {
      for (int j = 0; j < sessions.GetCount(); j++) {
        if (((ChannelState)sessions.Get(j)).Label().Equals(sessionName))
        {
          return j;
        }
      }
      return -1;
    }

    /// <summary>
    /// Sends the attach frame for the link and waits until it is attached.
    /// </summary>
    /// <param name="link"></param>
    /// <param name="removeOnFailure"></param>
    /// <returns></returns>
    private bool AttachLink(LinkSendState link, bool removeOnFailure)
    {
      try {
        this.SendFrame(this.BuildAttachFrame(link));
        // State 1 marks attach as sent. HandleLinkFrame moves it to 3 when the peer's attach is
        // accepted.
        link.SetLastErrorCode(1);
        while (link.GetLastErrorCode() != 3) {
          ((ExpectSession) this).GetSyncLock();
        }
        return true;
      } catch (System.Exception ex) {
        // Both callers pass true, so a failed attach leaves no trace in the session or in links.
        // Any exception is wrapped in a PgpException.
        if (removeOnFailure) {
          if (link.GetOwnerLink() != null) {
            link.GetOwnerLink().RemoveEndpoint(link);
            link.SetOwnerLink(null);
          }
          links.Remove(link);
        }
        throw new PgpException(ex);
      }
    }

    /// <summary>
    /// Removes the session and its links.
    /// </summary>
    /// <param name="session"></param>
    private void RemoveSession(ChannelState session)
    {
      // The session's links are taken out of links and lose their owner, so later lookups cannot
      // find them.
      sessions.Remove(session);
      for (int j = 0; j < session.EndpointCount(); j++) {
        session.GetEndpoint(j).SetOwnerLink(null);
        links.Remove(session.GetEndpoint(j));
      }
    }

    private void RemoveLink(LinkSendState link)
    {
      links.Remove(link);
      // The link is removed from both the global list and its session, and its owner is cleared.
      link.GetOwnerLink().RemoveEndpoint(link);
      link.SetOwnerLink(null);
    }
  }
}
