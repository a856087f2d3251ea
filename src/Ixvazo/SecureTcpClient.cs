/*
 * Wraps a TCP transport in a client that connects either directly or through an HTTP CONNECT,
 * Digest, NTLM/Negotiate, SOCKS4, SOCKS4a or SOCKS5 proxy, can negotiate TLS, and hands received
 * data out as lines, counted strings or fixed-size chunks. A connect call sets the target in
 * ChangtorleLixionState and starts the transport. The transport then calls back into
 * OnRemoteHostDisconnected, OnSocketData and OnSocketClosed, which drive the proxy handshake state
 * machines and end in ComplettorleLixion, where TLS is started or skipped and
 * ReportConnectionResult marks the client connected. Most state is guarded by base.SyncLock, and
 * callbacks raised on a thread other than ActiveThread are queued on the deferred operation and
 * later run on the active thread.
 */
namespace Ixvazo {
   /// <summary>
   /// connectionState uses the literals 0 disconnected, 1 connecting, 2 connected and 3
   /// disconnecting. The receive delimiter, line limit and line mode reach the transport at once
   /// only while connected; otherwise RestoreReceiveSettings applies them when the connection
   /// completes.
   /// </summary>
   internal class SecureTcpClient: ExpectSession, IScopeHolder, IBaseWriter2 {
   	/// <summary>
   	/// Error codes carried by PgpException. The RemotePort, RemoteHost, LocalPort and LocalHost
   	/// setters throw 100, 101, 106 and 107 when called while connecting or connected.
   	/// </summary>
   	public const int RemotePortLockedError = 100;
   	
   	public const int RemoteHostLockedError = 101;
   	
   	public const int ErrorCode102 = 102;
   	
   	public const int AlreadyConnectedError = 104;
   	
   	public const int LocalPortLockedError = 106;
   	
   	public const int LocalHostLockedError = 107;
   	
   	public const int ErrorCode109 = 109;
   	
   	public const int ErrorCode112 = 112;
   	
   	public const int ErrorCode113 = 113;
   	
   	public const int ErrorCode116 = 116;
   	
   	public const int ErrorCode117 = 117;
   	
   	public const int ErrorCode135 = 135;
   	
   	public const int ErrorCode143 = 143;
   	
   	public const int InvalidStateError = 211;
   	
   	public const int ConnectedStateError = 212;
   	
   	public const int CertificateKeyError = 223;
   	
   	public const int ErrorCode276 = 276;
   	
   	public const int CertificateX509Error = 281;
   	
   	public const int ErrorCode282 = 282;
   	
   	public const int ErrorCode1000 = 1000;
   	
   	public const int AlreadyConnectingError = 1105;
   	
   	public const int NotConnectedError = 1117;
   	
   	public const int ErrorCode1118 = 1118;
   	
   	public const int ErrorCode1120 = 1120;
   	
   	public const int ErrorCode13001 = 13001;
   	
   	public const int ErrorCode13003 = 13003;
   	
   	public const int ConnectionClosedError = 32000;
   	
   	/// <summary>
   	/// Every proxy handshake failure uses this code, from a bad HTTP status line to a SOCKS
   	/// rejection.
   	/// </summary>
   	public const int FirewallError = 118;
   	
   	/// <summary>
   	/// Proxy types as returned by FirewallSettings.GetFirewallType. The switches in
   	/// OnRemoteHostDisconnected and OnSocketData test the literal values: 0 means a direct
   	/// connection, and a nonzero type with no case there sends no proxy request.
   	/// </summary>
   	public const int FirewallNone = 0;
   	
   	public const int FirewallTunnel = 1;
   	
   	public const int FirewallSocks4 = 2;
   	
   	public const int FirewallSocks5 = 3;
   	
   	public const int FirewallNtlm = 4;
   	
   	public const int FirewallNegotiate = 5;
   	
   	public const int FirewallDigest = 8;
   	
   	public const int FirewallSocks4a = 10;
   	
   	public const int FirewallReserved = 7;
   	
   	/// <summary>
   	/// Values of connectionMode. ApplyTimeout copies the value into activtorleLixionMode, mapping
   	/// automatic (0) to implicit (1), and ComplettorleLixion switches on the result.
   	/// </summary>
   	public const int SslAutomatic = 0;
   	
   	public const int SslImplicit = 1;
   	
   	public const int SslExplicit = 2;
   	
   	public const int SslNone = 3;
   	
   	public const int ReservedCode = 42;
   	/// <summary>
   	/// SOCKS5 address-type bytes. They match the first byte that EncodeSocksAddress writes for a
   	/// dotted IPv4 address or a domain name.
   	/// </summary>
   	private const byte AddressTypeIPv4 = 1;
   	
   	private const byte AddressTypeDomain = 3;
   	
   	/// <summary>
   	/// Names for the connectionState values. The methods compare against the literals 0 to 3 rather
   	/// than these constants.
   	/// </summary>
   	private const int StateDisconnected = 0;
   	
   	private const int StattorleLixing = 1;
   	
   	private const int StattorleLixed = 2;
   	
   	private const int StateDisconnecting = 3;
   	
   	/// <summary>
   	/// Names for the sslState values. ComplettorleLixion moves 1 to 2 in explicit mode,
   	/// NegotiateSsl waits for 3, and resets write 0.
   	/// </summary>
   	private const int SslStateNone = 0;
   	
   	private const int SslStatePending = 1;
   	
   	private const int SslStateRequested = 2;
   	
   	private const int SslStateEstablished = 3;
   	
   	private const int SslStateClosing = 4;
   	
   	/// <summary>
   	/// These numbers match the proxyStage values in the SOCKS5 path: 1 waits for the method reply,
   	/// 2 for the credential reply, 3 for the command reply head and 4 for the address tail.
   	/// </summary>
   	private const int ProxyStageIdle = 0;
   	
   	private const int ProxyStageAuthMethod = 1;
   	
   	private const int ProxyStageAuth = 2;
   	
   	private const int ProxyStageRequest = 3;
   	
   	private const int ProxyStageAddress = 4;
   	
   	private const int ProxyStageReply = 5;
   	
   	private const int ProxyStageDone = 6;
   	
   	/// <summary>
   	/// These numbers match the proxyStage values in HandleDigestResponse: 1 status line, 2 headers,
   	/// 3 body, 4 send credentials, 5 final status, 6 done, 7 chunk-size line.
   	/// HandleNegotiateResponse gives some of them other meanings, with 6 as its chunk-size stage
   	/// and 5 as skipping the last headers.
   	/// </summary>
   	private const int AuthStageIdle = 0;
   	
   	private const int AuthStageStatus = 1;
   	
   	private const int AuthStageHeaders = 2;
   	
   	private const int AuthStageBody = 3;
   	
   	private const int AuthStageSendCredentials = 4;
   	
   	private const int AuthStageVerify = 5;
   	
   	private const int AuthStageDone = 6;
   	
   	private const int AuthStageChunkLength = 7;
   	
   	/// <summary>
   	/// Values of connectMode: 1 when the connect or disconnect call waits for the state to change,
   	/// 2 when it returns at once and events report the outcome.
   	/// </summary>
   	private const int ModeBlocking = 1;
   	
   	private const int ModeAsync = 2;
   	
   	private const string HttpVersion = "HTTP/1.0";
   	
   	/// <summary>
   	/// SOCKS4 reply code for a granted request. HandleSocks4Response compares the second reply byte
   	/// with the literal 90.
   	/// </summary>
   	private const int SocksRequestGranted = 90;
   	
   	/// <summary>
   	/// Indexed directly by the SOCKS5 reply code, so code 5 gives "Connection refused.". Codes
   	/// above 8 fall outside the array, and HandleSocks5Response reports them as "Unassigned".
   	/// </summary>
   	private static string[] Socks5ErrorMessages = new string[] { "", "General SOCKS server failure.", "Connection not allowed by ruleset.", "Network unreachable.", "Host unreachable.", "Connection refused.", "TTL expired.", "Command not supported.", "Address type not supported." };
   	
   	/// <summary>
   	/// Indexed by the SOCKS4 reply code minus 90, so 91 maps to index 1. Codes below 91 or above 93
   	/// fall outside the array and are reported as "&lt;not known&gt;".
   	/// </summary>
   	private static string[] Socks4ErrorMessages = new string[] { "", "Request rejected or failed.", "Request rejected because SOCKS server cannot connect to identd on the client.", "Request rejected because the client program and identd report different user-ids." };
   	/// <summary>
   	/// BuildAuthToken creates this on the first NTLM or Negotiate token and reuses it for later
   	/// challenges and wrapping. ResetState drops it, and the getters that read its log need it to
   	/// exist.
   	/// </summary>
   	private AuthSession authSession;
   	
   	/// <summary>
   	/// Set to 1 or 3 by ChangtorleLixionState, to 2 or 0 by ReportConnectionResult, and to 0 by
   	/// failure paths. Blocking waits loop until it differs from the value they started with.
   	/// </summary>
   	private int connectionState;
   	
   	/// <summary>
   	/// Step reached in the current proxy handshake. Its meaning depends on the firewall type, and
   	/// every connect resets it to 0.
   	/// </summary>
   	private int proxyStage;
   	
   	/// <summary>
   	/// Failure handlers set connectionState to 0 only when this is 1. That releases the blocking
   	/// loop in ChangtorleLixionState, which would otherwise keep waiting for a state change.
   	/// </summary>
   	private int connectMode;
   	
   	/// <summary>
   	/// The caller's choice of automatic processing for incoming data. It reaches
   	/// Transport.SetAutoProcess only while connected, and ComplettorleLixion applies it when a
   	/// connection completes.
   	/// </summary>
   	private bool sendEnabled = true;
   	
   	/// <summary>
   	/// Delimiter that splits incoming data into lines; empty means raw chunks.
   	/// RestoreReceiveSettings puts it back after a proxy handshake, because the handshakes install
   	/// their own delimiters.
   	/// </summary>
   	private byte[] rawSocketData = SecurityProvider.EmptyBytes;
   	
   	private int maxLineLength = 2048;
   	
   	private bool singleLineMode;
   	
   	private int remotePort;
   	
   	private string remoteHost = "";
   	
   	/// <summary>
   	/// Port reported by a SOCKS5 BIND reply. GetLocalPort prefers it over the transport's port
   	/// while connected and it is nonzero.
   	/// </summary>
   	protected internal int boundPort;
   	
   	/// <summary>
   	/// Holds the caller's local address, and also the address a SOCKS5 BIND reply reports.
   	/// SendSocks5Command empties it for a BIND so ReadSocks5Address can tell the first reply from
   	/// the second.
   	/// </summary>
   	protected internal string localHost = "";
   	
   	protected internal bool isSecure;
   	
   	/// <summary>
   	/// The socket layer, created in the constructor as a TcpSocketClient. Several members cast it
   	/// back to that type.
   	/// </summary>
   	protected IPropertyBag Transport;
   	
   	/// <summary>
   	/// Address text built from a SOCKS5 BIND reply. When it is null no address is collected, and
   	/// ReadSocks5Address completes the tunnel at once.
   	/// </summary>
   	private string socksAddress = "";
   	
   	protected internal string domain = "";
   	
   	private bool noLmResponse = true;
   	
   	protected internal bool useSystemSspi;
   	
   	protected internal bool extendedProtection;
   	
   	protected internal int defaultConnectionMode;
   	
   	private string kerberosSpn = "";
   	
   	/// <summary>
   	/// Proxy settings. SetProxySettings(null) can leave this null, so most uses check for null
   	/// first.
   	/// </summary>
   	protected internal FirewallSettings firewall = new FirewallSettings();
   	
   	/// <summary>
   	/// Extra bytes sent right after the proxy CONNECT request text. It can be set only while
   	/// disconnected or disconnecting.
   	/// </summary>
   	private byte[] firewallData = SecurityProvider.EmptyBytes;
   	
   	/// <summary>
   	/// Line mode and delimiter that were on the transport before a proxy handshake changed them.
   	/// They are restored when an NTLM, Negotiate or Digest tunnel is established.
   	/// </summary>
   	private bool savedSingleLineMode = false;
   	
   	private byte[] savedDelimiter = SecurityProvider.EmptyBytes;
   	
   	/// <summary>
   	/// Builds the Digest Proxy-Authorization value from the challenge that HandleDigestResponse
   	/// parses. It is reset before each Digest connect.
   	/// </summary>
   	private DigestAuthenticator digestAuth = new DigestAuthenticator();
   	
   	private string proxyExceptions = "";
   	
   	/// <summary>
   	/// Holds a partial line for proxy parsing during the handshake, and the bytes gathered for a
   	/// waiting Log call once connected. It is cleared on each connect.
   	/// </summary>
   	private ByteBuffer2 lineBuffer = new ByteBuffer2();
   	
   	/// <summary>
   	/// Holds the HTTP CONNECT status line as it arrives, or the NTLM/Negotiate challenge taken from
   	/// a Proxy-Authenticate header.
   	/// </summary>
   	private ByteBuffer2 responseBuffer = new ByteBuffer2();
   	
   	/// <summary>
   	/// Length of the body or chunk the proxy announced. bytesRead counts against it so the body of
   	/// a 401/407 reply is consumed before credentials are sent.
   	/// </summary>
   	private int contentLength;
   	
   	private int bytesRead;
   	
   	private bool chunked;
   	
   	/// <summary>
   	/// First line of an HTTP CONNECT reply without its trailing CR. Null means it has not fully
   	/// arrived yet.
   	/// </summary>
   	private byte[] statusLine = SecurityProvider.EmptyBytes;
   	
   	/// <summary>
   	/// When true, SOCKS5 sends BIND instead of CONNECT, and the reply addresses fill
   	/// localHost/boundPort and then remoteHost/remotePort.
   	/// </summary>
   	private bool firewallListener;
   	
   	/// <summary>
   	/// Queue of callbacks raised on a thread other than the active one. RestorePreviousThread,
   	/// WaitForTimeout and PumpPendingData run it on the active thread.
   	/// </summary>
   	private DeferredOperation deferred;
   	
   	/// <summary>
   	/// When true, FirtorleLixionStatus events raised off the active thread are queued rather than
   	/// raised directly.
   	/// </summary>
   	private bool synchronizeStatusEvent;
   	
   	/// <summary>
   	/// Stream that receives connected data while no Log call is waiting for text.
   	/// </summary>
   	private ByteStream2 messageSink;
   	
   	protected internal bool closeStreamAfterTransfer = true;
   	
   	/// <summary>
   	/// When true, switching single-line mode on also pauses automatic processing, so the caller
   	/// pulls lines itself.
   	/// </summary>
   	private bool pauseOnSingleLine = true;
   	
   	/// <summary>
   	/// True during ConnectFromFile, so GetPendingCount reports fileBytesSent. SendRaw clears it.
   	/// </summary>
   	private bool sendingFile;
   	
   	private bool closeAfterDone;
   	
   	private bool logSslPacketsFlag;
   	
   	private int fileBytesSent;
   	
   	/// <summary>
   	/// When above 0, this replaces TimeoutSeconds during a waiting connect and sets the TLS timeout
   	/// in ComplettorleLixion.
   	/// </summary>
   	private int connectionTimeout;
   	
   	internal int cipherStrength = 40;
   	
   	internal int sslSecurityFlags;
   	
   	internal int certChainFlags;
   	
   	/// <summary>
   	/// True while NegotiateSsl runs. It keeps the blocking loop in ChangtorleLixionState waiting
   	/// even after connectionState has changed.
   	/// </summary>
   	private bool negotiatingSsl;
   	
   	/// <summary>
   	/// The last TLS session object accepted from the filter. It is disposed when a different
   	/// session replaces it and when the client is disposed.
   	/// </summary>
   	private object disposableSession;
   	
   	public string SslAlgorithmList = "*";
   	
   	public int SslEnabledProtocols = 4032;
   	
   	public int DhKeySize = 1024;
   	
   	private CertificateManager2 peerCertificate;
   	
   	private CertificateCache certificateCache;
   	
   	/// <summary>
   	/// Session offered for resumption. NegotiateSsl discards it unless it is a CacheEntry.
   	/// </summary>
   	private object sslSession;
   	
   	private string tls12SignatureAlgorithms = "sha512-ecdsa,sha512-rsa,sha512-dsa,sha384-ecdsa,sha384-rsa,sha384-dsa,sha256-ecdsa,sha256-rsa,sha256-dsa,sha224-ecdsa,sha224-rsa,sha224-dsa,sha1-ecdsa,sha1-rsa,sha1-dsa";
   	
   	private string tls12SupportedGroups = "ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1";
   	
   	private string alpnExtension = "";
   	
   	private string negotiatedProtocol = "";
   	
   	private string caCerts = "";
   	
   	private string serverCaCerts = "";
   	
   	private bool allowWeakDhKeys;
   	
   	private bool logSslPackets;
   	
   	private bool checkCrl;
   	
   	private byte[] sslExtensions = SecurityProvider.EmptyBytes;
   	
   	private string tls13SignatureAlgorithms = "rsa_pss_sha256,rsa_pss_sha384,rsa_pss_sha512,rsa_pkcs1_sha256,rsa_pkcs1_sha384,rsa_pkcs1_sha512,ecdsa_secp256r1_sha256,ecdsa_secp384r1_sha384,ecdsa_secp521r1_sha512,ed25519,ed448";
   	
   	private string tls13SupportedGroups = "ecdhe_x25519,ecdhe_x448,ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1,ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192";
   	
   	private string tls13KeyShareGroups = "ecdhe_x25519,ecdhe_secp256r1,ecdhe_secp384r1,ffdhe_2048,ffdhe_3072";
   	
   	public string SslProviderName = "*";
   	
   	private CertificateManager2 trustedCertificate;
   	
   	protected internal CertificateManager2 caCertificate;
   	
   	protected internal CertificateManager2 serverCertificate;
   	
   	/// <summary>
   	/// TLS progress, as named by the SslState constants. A value of 3 ends NegotiateSsl's wait and,
   	/// in implicit mode, lets OnReadyToSend mark the client secure.
   	/// </summary>
   	protected internal int sslState;
   	
   	/// <summary>
   	/// TLS mode the caller chose, one of the Ssl values. SetConnectionMode changes it only while
   	/// not connecting or connected.
   	/// </summary>
   	private int connectionMode = 3;
   	
   	/// <summary>
   	/// The mode in use for the current connect. ApplyTimeout copies it from connectionMode at the
   	/// start of every connect.
   	/// </summary>
   	protected internal int activtorleLixionMode = 3;
   	
   	private bool sslClientMode = true;
   	
   	private bool useDefaultCredentials;
   	
   	private bool reuseSslSession;
   	
   	/// <summary>
   	/// Two copies of the include-chain setting. includeCertChainInternal applies when the base
   	/// IsReady() reports the internal provider, and includeCertChain applies otherwise.
   	/// </summary>
   	private bool includeCertChain;
   	
   	private bool includeCertChainInternal = true;
   	
   	private bool acceptAnyServerCert;
   	
   	private bool sslEnableRenegotiation = true;
   	
   	/// <summary>
   	/// Set by AttachSink when the sink implements IBaseWriter2. It receives forwarded messages and
   	/// certificate prompts.
   	/// </summary>
   	private IBaseWriter2 baseWriter;
   	
   	private bool allowPlatformAes = true;
   	
   	private string proxyPrincipal = "";
   	
   	/// <summary>
   	/// Result slot for Log. Null means a receive is waiting, and OnSocketData fills it.
   	/// </summary>
   	protected internal string receivedText = "";
   	
   	private string receiveEncoding = null;
   	
   	/// <summary>
   	/// Set by AttachSink when the sink implements IFolderWriter. It is the target of the
   	/// connection, data and disconnection events.
   	/// </summary>
   	private IFolderWriter eventSink;
   	
   	protected internal bool raiseProxyReadErrors = true;
   	
   	private bool useNtlmV2;
   	
   	private bool maskSensitive = false;
   	
   	public bool ReduceMemoryAllocation;
   	
   	/// <summary>
   	/// When ReduceMemoryAllocation is true, OnSocketData uses this as the count of valid bytes in
   	/// each buffer instead of the array length.
   	/// </summary>
   	public int ReceivedLength;
   	
   	protected internal string kerberosKdc = "";
   	
   	/// <summary>
   	/// Byte count that ends a Log receive early. 0 means wait for a complete line.
   	/// </summary>
   	private int receiveCount;
   	
   	/// <summary>
   	/// When above 0, received data is regrouped into events of exactly this many bytes through
   	/// chunkBuffer.
   	/// </summary>
   	private int receiveChunkSize;
   	
   	/// <summary>
   	/// Set while DeliverBuffered runs. It stops SetReceiveChunkSize, when called from inside a data
   	/// event, from running DeliverBuffered again.
   	/// </summary>
   	private bool delivering;
   	
   	private ByteBuffer2 chunkBuffer = new ByteBuffer2();
   	
   	private string httpErrorEncoding = "UTF-8";
   	
   	private string caCertFilePaths = "/etc/ssl/ca-bundle.pem;/etc/pki/tls/certs/ca-bundle.crt;/etc/ssl/certs/ca-certificates.crt;/etc/pki/tls/cacert.pem";
   	
   	private bool followLinks;
   	
   	public SecureTcpClient(object sink, object owner) : this(sink, (System.Net.Sockets.Socket) null, owner) {}
   	/// <summary>
   	/// For an already accepted socket, the remote host and port are read from that socket, so
   	/// GetRemoteHost works without calling Connect.
   	/// </summary>
   	public SecureTcpClient(object sink, System.Net.Sockets.Socket socket, object owner) : base(owner) {
   		this.AttachSink(sink);
   		this.connectionMode = 3;
   		// The deferred queue exists before any transport callback can need it.
   		this.deferred = new DeferredOperation(this);
   		this.Transport = new TcpSocketClient(this, socket, owner);
   		if (socket != null) {
   			this.remoteHost = DictionaryHelper.GetRemoteAddress(socket);
   			this.remotePort = DictionaryHelper.GetRemotePort(socket);
   		}
   	}
   	
   	public virtual void Reset() {
   		this.ResetState();
   	}
   	
   	/// <summary>
   	/// Puts configuration and per-connection fields back to the values their initializers give,
   	/// replacing buffers, proxy settings and the Digest helper with new objects. Transport, the
   	/// deferred queue and the attached sinks are kept, so a reset client reconnects with the same
   	/// socket layer and event targets.
   	/// </summary>
   	protected internal virtual void ResetState() {
   		this.connectionState = 0;
   		this.proxyStage = 0;
   		this.connectMode = 0;
   		this.sendEnabled = true;
   		this.rawSocketData = SecurityProvider.EmptyBytes;
   		this.maxLineLength = 2048;
   		this.singleLineMode = false;
   		this.remotePort = 0;
   		this.remoteHost = "";
   		this.boundPort = 0;
   		this.localHost = "";
   		this.isSecure = false;
   		this.socksAddress = "";
   		this.domain = "";
   		this.authSession = null;
   		this.noLmResponse = true;
   		this.useSystemSspi = false;
   		this.extendedProtection = false;
   		this.defaultConnectionMode = 0;
   		this.kerberosSpn = "";
   		this.firewall = new FirewallSettings();
   		this.firewallData = SecurityProvider.EmptyBytes;
   		this.savedSingleLineMode = false;
   		this.savedDelimiter = SecurityProvider.EmptyBytes;
   		this.digestAuth = new DigestAuthenticator();
   		this.proxyExceptions = "";
   		this.lineBuffer = new ByteBuffer2();
   		this.responseBuffer = new ByteBuffer2();
   		this.contentLength = 0;
   		this.bytesRead = 0;
   		this.chunked = false;
   		this.statusLine = SecurityProvider.EmptyBytes;
   		this.firewallListener = false;
   		this.synchronizeStatusEvent = false;
   		this.messageSink = null;
   		this.closeStreamAfterTransfer = true;
   		this.pauseOnSingleLine = true;
   		this.sendingFile = false;
   		this.closeAfterDone = false;
   		this.logSslPacketsFlag = false;
   		this.fileBytesSent = 0;
   		this.connectionTimeout = 0;
   		// Zeroing Delay and DelayStart turns off the idle disconnect in WaitForTimeout.
   		this.Delay = 0;
   		this.DelayStart = (long) (0);
   		this.cipherStrength = 40;
   		this.sslSecurityFlags = 0;
   		this.certChainFlags = 0;
   		this.negotiatingSsl = false;
   		this.disposableSession = null;
   		this.SslAlgorithmList = "*";
   		this.SslEnabledProtocols = 4032;
   		this.DhKeySize = 1024;
   		this.peerCertificate = null;
   		this.certificateCache = null;
   		this.sslSession = null;
   		this.tls12SignatureAlgorithms = "sha512-ecdsa,sha512-rsa,sha512-dsa,sha384-ecdsa,sha384-rsa,sha384-dsa,sha256-ecdsa,sha256-rsa,sha256-dsa,sha224-ecdsa,sha224-rsa,sha224-dsa,sha1-ecdsa,sha1-rsa,sha1-dsa";
   		this.tls12SupportedGroups = "ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1";
   		this.alpnExtension = "";
   		this.negotiatedProtocol = "";
   		this.caCerts = "";
   		this.serverCaCerts = "";
   		this.allowWeakDhKeys = false;
   		this.logSslPackets = false;
   		this.tls13SignatureAlgorithms = "rsa_pss_sha256,rsa_pss_sha384,rsa_pss_sha512,rsa_pkcs1_sha256,rsa_pkcs1_sha384,rsa_pkcs1_sha512,ecdsa_secp256r1_sha256,ecdsa_secp384r1_sha384,ecdsa_secp521r1_sha512,ed25519,ed448";
   		this.tls13SupportedGroups = "ecdhe_x25519,ecdhe_x448,ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1,ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192";
   		this.tls13KeyShareGroups = "ecdhe_x25519,ecdhe_secp256r1,ecdhe_secp384r1,ffdhe_2048,ffdhe_3072";
   		this.SslProviderName = "*";
   		this.trustedCertificate = null;
   		this.caCertificate = null;
   		this.serverCertificate = null;
   		this.sslState = 0;
   		this.connectionMode = 3;
   		this.activtorleLixionMode = 3;
   		this.sslClientMode = true;
   		this.useDefaultCredentials = false;
   		this.reuseSslSession = false;
   		this.includeCertChain = false;
   		this.includeCertChainInternal = true;
   		this.acceptAnyServerCert = false;
   		this.sslEnableRenegotiation = true;
   		this.allowPlatformAes = true;
   		this.proxyPrincipal = "";
   		this.receivedText = "";
   		this.receiveEncoding = null;
   		this.raiseProxyReadErrors = true;
   		this.useNtlmV2 = false;
   		this.kerberosKdc = "";
   		this.receiveCount = 0;
   		this.receiveChunkSize = 0;
   		this.chunkBuffer = new ByteBuffer2();
   		this.httpErrorEncoding = "UTF-8";
   		this.caCertFilePaths = "/etc/ssl/ca-bundle.pem;/etc/pki/tls/certs/ca-bundle.crt;/etc/ssl/certs/ca-certificates.crt;/etc/pki/tls/cacert.pem";
   		this.followLinks = false;
   	}
   	
   	/// <summary>
   	/// Passes the same lock object to the transport when it is a SecurityProvider, so both sides
   	/// synchronise on one monitor.
   	/// </summary>
   	public override void SetSyncLock(object syncLock) {
   		base.SetSyncLock(syncLock);
   		if (this.Transport != null && this.Transport is SecurityProvider) {
   			((SecurityProvider) this.Transport).SetSyncLock(syncLock);
   		}
   	}
   	
   	/// <summary>
   	/// A sink that implements both interfaces fills both slots. One that implements neither is
   	/// ignored, and a slot that does not match keeps its earlier value.
   	/// </summary>
   	public virtual void AttachSink(object sink) {
   		if (sink is IFolderWriter) {
   			this.eventSink = (IFolderWriter) sink;
   		}
   		if (sink is IBaseWriter2) {
   			this.baseWriter = (IBaseWriter2) sink;
   		}
   	}
   	
   	public virtual void DetachSinks() {
   		this.eventSink = null;
   		this.baseWriter = null;
   	}
   	
   	/// <summary>
   	/// Disconnection runs only for an explicit dispose of a client not yet disposed, and its errors
   	/// are swallowed so disposal goes on. The transport and the last TLS session are disposed on
   	/// every call.
   	/// </summary>
   	public override void DisposeManaged(bool disposing) {
   		if (disposing && !base.IsDisposed) {
   			try {
   				this.ChangtorleLixionState(false, false);
   			} catch (System.Exception) {
   			}
   			this.deferred = null;
   		}
   		
   		if (this.Transport != null && (object) this.Transport is System.IDisposable) {
   			((System.IDisposable) this.Transport).Dispose();
   		}
   		if (disposableSession is System.IDisposable) {
   			((System.IDisposable) disposableSession).Dispose();
   		}
   		
   		base.DisposeManaged(disposing);
   	}
   	
   	public void SetFollowLinks(bool value) {
   		this.followLinks = value;
   	}
   	public bool GetState() {
   		return this.followLinks;
   	}
   	public void OnCommitResult(bool value) {
   		this.pauseOnSingleLine = value;
   	}
   	public bool GetRecordFile() {
   		return this.pauseOnSingleLine;
   	}
   	public void SetThreadCulture(string value) {
   		this.negotiatedProtocol = value;
   	}
   	public string AttachCurrentThread() {
   		return this.negotiatedProtocol;
   	}
   	public bool GetLocalPath() {
   		return this.logSslPackets;
   	}
   	public void SetCleanSession(bool value) {
   		this.logSslPackets = value;
   	}
   	/// <summary>
   	/// Needs authSession, which exists only after BuildAuthToken has run.
   	/// </summary>
   	public string GetDataStream() {
   		return this.authSession.GetLog();
   	}
   	public int StartTimeoutClock() {
   		return this.ReceivedLength;
   	}
   	
   	/// <summary>
   	/// Reads or writes one named setting. A property without a value is a read and returns the
   	/// current value as text, with booleans as "True"/"False". A property with a value is written,
   	/// and the method then returns an empty string at its end.
   	/// </summary>
   	protected internal override string ApplyConfigProperty(ConfigProperty property) {
   		if (property.IsNamed("Domain")) {
   			if (property.IsValueless()) {
   				return this.domain;
   			} else {
   				this.domain = property.GetRawValue();
   			}
   		} else if (property.IsNamed("ShareLocalPort")) {
   			if (property.IsValueless()) {
   				return this.Transport.GetPaused().ToString() ?? "";
   			} else {
   				this.Transport.SetPaused(property.GetBooleanValue());
   			}
   		} else if (property.IsNamed("LocalHost")) {
   			if (property.IsValueless()) {
   				return this.GetLocalHost();
   			} else {
   				this.SetLocalHost(property.GetRawValue());
   			}
   		} else if (property.IsNamed("LocalPort")) {
   			if (property.IsValueless()) {
   				return this.GetLocalPort().ToString() ?? "";
   			} else {
   				this.SetLocalPort(property.GetIntValue());
   			}
   		} else if (property.IsNamed("FirewallData")) {
   			if (property.IsValueless()) {
   				return StringHelper.GetString(this.GetFirewallData());
   			} else {
   				this.SetFirewallData(StringHelper.GetBytes(property.GetRawValue()));
   			}
   		} else if (property.IsNamed("FirewallListener")) {
   			if (property.IsValueless()) {
   				return this.GetFirewallListener().ToString() ?? "";
   			} else {
   				this.SetFirewallListener(property.GetBooleanValue());
   			}
   		} else if (property.IsNamed("SingleLineMode")) {
   			if (property.IsValueless()) {
   				return this.GetSingleLineMode().ToString() ?? "";
   			} else {
   				this.SetSingleLineMode(property.GetBooleanValue());
   			}
   		} else if (property.IsNamed("TcpNoDelay")) {
   			if (property.IsValueless()) {
   				return GetTcpNoDelay().ToString() ?? "";
   			} else {
   				this.SetTcpNoDelay(property.GetBooleanValue());
   			}
   		} else if (property.IsNamed("InBufferSize")) {
   			if (property.IsValueless()) {
   				return this.GetInBufferSize().ToString() ?? "";
   			} else {
   				SetTimeoutValue(property.GetIntValue());
   			}
   		} else if (property.IsNamed("OutBufferSize")) {
   			if (property.IsValueless()) {
   				return this.GetOutBufferSize().ToString() ?? "";
   			} else {
   				this.SetRetryValue(property.GetIntValue());
   			}
   		} else if (property.IsNamed("MaxLineLength")) {
   			if (property.IsValueless()) {
   				return GetMaxLineLength().ToString() ?? "";
   			} else {
   				this.SetMaxLineLength(property.GetIntValue());
   			}
   		} else if (property.IsNamed("UseHTTPPolicyFileMethod")) {
   			if (property.IsValueless()) {
   				return GetUseHttpPolicyFileMethod().ToString() ?? "";
   			} else {
   				this.SetUseHttpPolicyFileMethod(property.GetBooleanValue());
   			}
   		} else if (property.IsNamed("hf13FirtorleLixionStatusFromMainThread") || property.IsNamed("SynchroniztorleLixionStatusEvent")) {
   			if (property.IsValueless()) {
   				return this.synchronizeStatusEvent.ToString() ?? "";
   			} else {
   				this.synchronizeStatusEvent = property.GetBooleanValue();
   			}
   		} else if (property.IsNamed("HF12FireFromMasterThread")) {
   			if (property.IsValueless()) {
   				return this.IsPlatformSecurityEnabled().ToString() ?? "";
   			} else {
   				this.SetUseMasterThread(property.GetBooleanValue());
   			}
   		} else if (property.IsNamed("UseIPv6")) {
   			if (property.IsValueless()) {
   				return this.GetUseIPv6().ToString() ?? "";
   			} else {
   				// The value 2 is taken as an IP version and passed to the transport. Any other
   				// value is read as a boolean.
   				string version = property.GetRawValue().Trim();
   				if (version.Equals(2.ToString() ?? "")) {
   					this.SetLocalPortShared(property.GetIntValue());
   				} else {
   					this.SetUseIPv6(property.GetBooleanValue());
   				}
   			}
   		} else if (property.IsNamed("MaxTransferRate")) {
   			if (property.IsValueless()) {
   				return GetMaxTransferRate().ToString() ?? "";
   			} else {
   				this.SetMaxTransferRate(property.GetLongValue());
   			}
   		} else if (property.IsNamed("RaiseProxyReadErrors")) {
   			if (property.IsValueless()) {
   				return this.raiseProxyReadErrors.ToString() ?? "";
   			} else {
   				this.raiseProxyReadErrors = property.GetBooleanValue();
   			}
   		} else if (property.IsNamed("RecvBufferSize")) {
   			// This cast assumes the transport is the TcpSocketClient the constructor created.
   			TcpSocketClient socketClient = (TcpSocketClient) this.Transport;
   			if (property.IsValueless()) {
   				return socketClient.IsPlatformSecurityEnabled().ToString() ?? "";
   			} else {
   				socketClient.SetReceiveBufferSize(property.GetIntValue());
   			}
   		} else if (property.IsNamed("IgnoreResetErrors")) {
   			if (property.IsValueless()) {
   				return this.Transport.GetKeepAlive2().ToString() ?? "";
   			} else {
   				this.Transport.SetKeepAlive(property.GetBooleanValue());
   			}
   		} else if (property.IsNamed("MustUseThreadPool")) {
   			if (property.IsValueless()) {
   				return this.Transport.GetSending().ToString() ?? "";
   			} else {
   				this.Transport.SetSending(property.GetBooleanValue());
   			}
   		} else if (property.IsNamed("Blocking")) {
   			if (property.IsValueless()) {
   				return this.Transport.GetBlocking().ToString() ?? "";
   			} else {
   				this.Transport.SetBlocking(property.GetBooleanValue());
   			}
   		} else if (property.IsNamed("ForceDisconnectOnSSLExpiredContext")) {
   			if (property.IsValueless()) {
   				return this.Address().ToString() ?? "";
   			} else {
   				this.SetRequirePss(property.GetBooleanValue());
   			}
   		} else if (property.IsNamed("CertChainFlags")) {
   			if (property.IsValueless()) {
   				return this.certChainFlags.ToString() ?? "";
   			} else {
   				this.certChainFlags = property.GetIntValue();
   			}
   		} else if (property.IsNamed("GracefullyShutDownSSL")) {
   			if (property.IsValueless()) {
   				return this.Transport.GetDiscarding().ToString() ?? "";
   			} else {
   				this.Transport.SetDiscarding(property.GetBooleanValue());
   			}
   		} else if (property.IsNamed("SSLAlgorithmList")) {
   			if (property.IsValueless()) {
   				return this.GetSslAlgorithmList();
   			} else {
   				this.SetSslAlgorithmList(property.GetRawValue());
   			}
   		} else if (property.IsNamed("SSLSecurityFlags")) {
   			if (property.IsValueless()) {
   				return this.GetSslSecurityFlags().ToString() ?? "";
   			} else {
   				this.SetSslSecurityFlags(property.GetIntValue());
   			}
   		} else if (property.IsNamed("TLS12SignatureAlgorithms")) {
   			if (property.IsValueless()) {
   				return this.tls12SignatureAlgorithms;
   			} else {
   				// The TLS lists are stored in the form the TlsConnection validators return, not as
   				// the raw text.
   				this.tls12SignatureAlgorithms = TlsConnection.ValidateTls12SignatureAlgorithms(property.GetRawValue());
   			}
   		} else if (property.IsNamed("ALPNExtension")) {
   			if (property.IsValueless()) {
   				return this.alpnExtension;
   			} else {
   				this.alpnExtension = property.GetRawValue();
   			}
   		} else if (property.IsNamed("SSLExtensions")) {
   			// Extensions are held as bytes, parsed from hex on write and turned back into hex on
   			// read.
   			if (property.IsValueless()) {
   				return StringHelper.ToHex(this.sslExtensions) ?? "";
   			} else {
   				this.sslExtensions = StringHelper.HexToBytes(property.GetRawValue());
   			}
   		} else if (property.IsNamed("AllowWeakDHKeys")) {
   			if (property.IsValueless()) {
   				return this.allowWeakDhKeys.ToString() ?? "";
   			} else {
   				this.allowWeakDhKeys = property.GetBooleanValue();
   			}
   		} else if (property.IsNamed("SSLIncludeCertChain")) {
   			if (property.IsValueless()) {
   				return this.GetSslIncludeCertChain().ToString() ?? "";
   			} else {
   				this.SetSslIncludeCertChain(property.GetBooleanValue());
   			}
   		} else if (property.IsNamed("SSLEnabledCipherSuites")) {
   			// Alias of SSLAlgorithmList: both names read and write the same list.
   			if (property.IsValueless()) {
   				return this.GetSslAlgorithmList();
   			} else {
   				this.SetSslAlgorithmList(property.GetRawValue());
   			}
   		} else if (property.IsNamed("ReuseSSLSession")) {
   			if (property.IsValueless()) {
   				return this.GetReuseSslSession().ToString() ?? "";
   			} else {
   				this.SetReuseSslSession(property.GetBooleanValue());
   			}
   		} else if (property.IsNamed("SSLProvider")) {
   			if (property.IsValueless()) {
   				return this.GetSslProvider() ?? "";
   			} else {
   				this.SetSslProvider(property.GetRawValue());
   			}
   		} else if (property.IsNamed("SSLCipherStrength")) {
   			if (property.IsValueless()) {
   				return this.GetSslCipherStrength().ToString() ?? "";
   			} else {
   				this.SetSslCipherStrength(property.GetIntValue());
   			}
   		} else if (property.IsNamed("SSLEnabledProtocols")) {
   			if (property.IsValueless()) {
   				return this.GetSslEnabledProtocols().ToString() ?? "";
   			} else {
   				this.SetSslEnabledProtocols(property.GetIntValue());
   			}
   		} else if (property.IsNamed("SSLClientMode")) {
   			if (property.IsValueless()) {
   				return this.GetSslClientMode().ToString() ?? "";
   			} else {
   				this.SetSslClientMode(property.GetBooleanValue());
   			}
   		} else if (property.IsNamed("UseDefaultCredentials")) {
   			if (property.IsValueless()) {
   				return this.GetUseDefaultCredentials().ToString() ?? "";
   			} else {
   				this.SetUseDefaultCredentials(property.GetBooleanValue());
   			}
   		} else if (property.IsNamed("AcceptAnyServerCert")) {
   			if (property.IsValueless()) {
   				return this.GetAcceptAnyServerCert().ToString() ?? "";
   			} else {
   				this.SetAcceptAnyServerCert(property.GetBooleanValue());
   			}
   		} else if (property.IsNamed("SSLEnableRenegotiation")) {
   			if (property.IsValueless()) {
   				return this.GetSslEnableRenegotiation().ToString() ?? "";
   			} else {
   				this.SetSslEnableRenegotiation(property.GetBooleanValue());
   			}
   		} else if (property.IsNamed("ExtendedProtection")) {
   			if (property.IsValueless()) {
   				return this.extendedProtection.ToString() ?? "";
   			} else {
   				this.extendedProtection = property.GetBooleanValue();
   			}
   		} else if (property.IsNamed("FirewallAutoDetect")) {
   			// FirewallSettings is created on demand because SetProxySettings(null) leaves firewall
   			// null.
   			if (this.firewall == null) {
   				this.firewall = new FirewallSettings();
   			}
   			
   			if (property.IsValueless()) {
   				return this.firewall.IsAutoDetect().ToString() ?? "";
   			} else {
   				this.firewall.SetAutoDetect(property.GetBooleanValue());
   			}
   		} else if (property.IsNamed("FirewallType")) {
   			if (this.firewall == null) {
   				this.firewall = new FirewallSettings();
   			}
   			
   			if (property.IsValueless()) {
   				return this.firewall.GetFirewallType().ToString() ?? "";
   			} else {
   				this.firewall.SetFirewallType(property.GetIntValue());
   			}
   		} else if (property.IsNamed("FirewallHost")) {
   			if (this.firewall == null) {
   				this.firewall = new FirewallSettings();
   			}
   			
   			if (property.IsValueless()) {
   				return this.firewall.GetHost();
   			} else {
   				this.firewall.SetHost(property.GetRawValue());
   			}
   		} else if (property.IsNamed("FirewallPort")) {
   			if (this.firewall == null) {
   				this.firewall = new FirewallSettings();
   			}
   			
   			if (property.IsValueless()) {
   				return this.firewall.GetPort().ToString() ?? "";
   			} else {
   				this.firewall.SetPort(property.GetIntValue());
   			}
   		} else if (property.IsNamed("FirewallUser")) {
   			if (this.firewall == null) {
   				this.firewall = new FirewallSettings();
   			}
   			
   			if (property.IsValueless()) {
   				return this.firewall.GetUser();
   			} else {
   				this.firewall.SetUser(property.GetRawValue());
   			}
   		} else if (property.IsNamed("FirewallPassword")) {
   			if (this.firewall == null) {
   				this.firewall = new FirewallSettings();
   			}
   			
   			if (property.IsValueless()) {
   				return this.firewall.GetPassword();
   			} else {
   				this.firewall.SetPassword(property.GetRawValue());
   			}
   		} else if (property.IsNamed("FirewallAuthorization")) {
   			if (this.firewall == null) {
   				this.firewall = new FirewallSettings();
   			}
   			
   			if (property.IsValueless()) {
   				return this.firewall.GetAuthorization();
   			} else {
   				this.firewall.SetAuthorization(property.GetRawValue());
   			}
   		} else if (property.IsNamed("CloseStreamAfterTransfer")) {
   			if (property.IsValueless()) {
   				return this.closeStreamAfterTransfer.ToString() ?? "";
   			} else {
   				this.closeStreamAfterTransfer = property.GetBooleanValue();
   			}
   		} else if (property.IsNamed("UseSystemSSPI")) {
   			if (property.IsValueless()) {
   				return this.useSystemSspi.ToString() ?? "";
   			} else {
   				this.useSystemSspi = property.GetBooleanValue();
   			}
   		} else if (property.IsNamed("KerberosSPN")) {
   			if (property.IsValueless()) {
   				return this.kerberosSpn;
   			} else {
   				this.kerberosSpn = property.GetRawValue();
   			}
   		} else if (property.IsNamed("TCPKeepAlive")) {
   			if (property.IsValueless()) {
   				return this.IsTcpKeepAlive().ToString() ?? "";
   			} else {
   				this.SetTcpKeepAlive(property.GetBooleanValue());
   			}
   		} else if (property.IsNamed("KeepAliveTime")) {
   			if (property.IsValueless()) {
   				return this.GetKeepAliveTime().ToString() ?? "";
   			} else {
   				this.SetKeepAliveTime(property.GetIntValue());
   			}
   		} else if (property.IsNamed("KeepAliveInterval")) {
   			if (property.IsValueless()) {
   				return this.GetKeepAliveInterval().ToString() ?? "";
   			} else {
   				this.SetKeepAliveInterval(property.GetIntValue());
   			}
   		} else if (property.IsNamed("LingerTime")) {
   			if (property.IsValueless()) {
   				return this.GetLingerTime().ToString() ?? "";
   			} else {
   				this.SetLingerTime(property.GetIntValue());
   			}
   		} else if (property.IsNamed("Linger")) {
   			if (property.IsValueless()) {
   				bool linger = this.GetLinger();
   				return linger.ToString() ?? "";
   			} else {
   				this.SetLinger(property.GetBooleanValue());
   			}
   		} else if (property.IsNamed("NoLMResponseNTLMv1")) {
   			if (property.IsValueless()) {
   				return this.noLmResponse.ToString() ?? "";
   			} else {
   				this.noLmResponse = property.GetBooleanValue();
   			}
   		} else if (property.IsNamed("UseNTLMV2")) {
   			if (property.IsValueless()) {
   				bool ntlmV2 = this.GetUseNtlmV2();
   				return ntlmV2.ToString() ?? "";
   			} else {
   				this.SetUseNtlmV2(property.GetBooleanValue());
   			}
   		} else if (property.IsNamed("KerberosKDC")) {
   			if (property.IsValueless()) {
   				return this.kerberosKdc;
   			} else {
   				this.kerberosKdc = property.GetRawValue();
   			}
   		} else if ((property.IsNamed("KerberosLog") || property.IsNamed("NegotiateLog")) && property.IsValueless()) {
   			if (this.authSession != null) {
   				return this.authSession.GetLog();
   			}
   		} else if (property.IsNamed("HTTPErrorEncoding")) {
   			if (property.IsValueless()) {
   				return this.httpErrorEncoding;
   			} else {
   				this.httpErrorEncoding = property.GetRawValue();
   			}
   		} else if (property.IsNamed("ConnectionTimeout")) {
   			if (property.IsValueless()) {
   				return this.connectionTimeout.ToString() ?? "";
   			} else {
   				this.connectionTimeout = property.GetIntValue();
   			}
   		} else if (property.IsNamed("CACertFilePaths")) {
   			if (property.IsValueless()) {
   				return this.caCertFilePaths ?? "";
   			} else {
   				this.caCertFilePaths = property.GetRawValue();
   			}
   		} else if (property.IsNamed("TLS13SignatureAlgorithms")) {
   			if (property.IsValueless()) {
   				return this.tls13SignatureAlgorithms;
   			} else {
   				this.tls13SignatureAlgorithms = TlsConnection.ValidateTls13SignatureAlgorithms(property.GetRawValue());
   			}
   		} else if (property.IsNamed("TLS13KeyShareGroups")) {
   			if (property.IsValueless()) {
   				return this.tls13KeyShareGroups;
   			} else {
   				this.tls13KeyShareGroups = TlsConnection.ValidateSupportedGroups(property.GetRawValue(), true);
   			}
   		} else if (property.IsNamed("TLS13SupportedGroups")) {
   			if (property.IsValueless()) {
   				return this.tls13SupportedGroups;
   			} else {
   				this.tls13SupportedGroups = TlsConnection.ValidateSupportedGroups(property.GetRawValue(), true);
   			}
   		} else if (property.IsNamed("TLS12SupportedGroups")) {
   			if (property.IsValueless()) {
   				return this.tls12SupportedGroups;
   			} else {
   				this.tls12SupportedGroups = TlsConnection.ValidateSupportedGroups(property.GetRawValue(), false);
   			}
   		} else if (property.IsNamed("LogSSLPackets")) {
   			if (property.IsValueless()) {
   				return this.logSslPackets.ToString() ?? "";
   			} else {
   				this.logSslPackets = property.GetBooleanValue();
   			}
   		} else if (property.IsNamed("ProxyExceptionsList")) {
   			if (property.IsValueless()) {
   				return this.GetProxyExceptionsList();
   			} else {
   				this.SetProxyExceptionsList(property.GetRawValue());
   			}
   		} else if (property.IsNamed("MaskSensitive")) {
   			if (property.IsValueless()) {
   				bool mask = this.IsTransportEncrypted();
   				return mask.ToString() ?? "";
   			} else {
   				this.SetMaskSensitive(property.GetBooleanValue());
   			}
   		} else if (property.IsNamed("AllowPlatformAES")) {
   			if (property.IsValueless()) {
   				return this.allowPlatformAes.ToString() ?? "";
   			} else {
   				this.allowPlatformAes = property.GetBooleanValue();
   			}
   		} else if (property.IsNamed("ReduceMemoryAllocation")) {
   			if (property.IsValueless()) {
   				return this.ReduceMemoryAllocation.ToString() ?? "";
   			} else {
   				this.ReduceMemoryAllocation = property.GetBooleanValue();
   			}
   		} else if (property.IsNamed("CACerts") || property.IsNamed("SSLCACerts")) {
   			if (property.IsValueless()) {
   				return this.caCerts;
   			} else {
   				this.caCerts = property.GetRawValue();
   			}
   		} else if (property.IsNamed("SSLServerCACerts")) {
   			if (property.IsValueless()) {
   				return this.serverCaCerts;
   			} else {
   				this.serverCaCerts = property.GetRawValue();
   			}
   		} else if (property.IsNamed("CheckCRL") || property.IsNamed("SSLCheckCRL")) {
   			if (property.IsValueless()) {
   				return this.checkCrl.ToString() ?? "";
   			} else {
   				this.checkCrl = property.GetBooleanValue();
   			}
   		} else {
   			// The address comes from the transport. GetRemoteHostIp maps any error there to an
   			// empty string.
   			if (property.IsNamed("RemoteHostIP") && property.IsValueless()) {
   				return this.GetRemoteHostIp();
   			}
   			
   			if (property.IsValueless()) {
   				// Negotiated TLS details are looked up by property name in the hashtable the
   				// transport saved from its filter. A missing table or key gives an empty string.
   				if (property.IsNamed("SSLNegotiatedVersion") || property.IsNamed("SSLNegotiatedCipher") || property.IsNamed("SSLNegotiatedCipherSuite") || property.IsNamed("SSLNegotiatedKeySize") || property.IsNamed("SSLNegotiatedKeyExchange") || property.IsNamed("SSLNegotiatedKeyExchangeSize")) {
   					System.Collections.Hashtable negotiated = null;
   					if (this.Transport != null) {
   						negotiated = ((TcpSocketClient) this.Transport).GetSavedFilterState();
   					}
   					
   					if (negotiated == null || !negotiated.ContainsKey((object) property.GetName())) {
   						return "";
   					}
   					
   					return (string) DictionaryHelper.Get((System.Collections.IDictionary) negotiated, (object) property.GetName());
   				}
   			}
   			
   			// Any other name, and any write to a name handled only for reading, goes to the base
   			// class.
   			return base.ApplyConfigProperty(property);
   		}
   		
   		// Reached after every write handled above and after a KerberosLog read with no auth
   		// session.
   		return "";
   	}
   	internal void CloseListener(bool blocking) {
   		this.Transport.SetBlocking(blocking);
   	}
   	internal bool CleanSession() {
   		return this.Transport.GetBlocking();
   	}
   	internal bool Address() {
   		return this.Transport.GetFlushRequested();
   	}
   	internal void SetRequirePss(bool value) {
   		this.Transport.SetFlushRequested(value);
   	}
   	/// <summary>
   	/// Only a TcpSocketClient transport takes the poll settings; other transports are left
   	/// unchanged.
   	/// </summary>
   	internal void SetPollTiming(int interval, int yields) {
   		if ((object) this.Transport is TcpSocketClient) {
   			((TcpSocketClient) this.Transport).PollInterval = interval;
   			((TcpSocketClient) this.Transport).YieldCount = yields;
   		}
   	}
   	public long SetFlagBit(bool value) {
   		return ((TcpSocketClient) this.Transport).Connect(value);
   	}
   	public long BoolToBit(bool value) {
   		return ((TcpSocketClient) this.Transport).SetFlagBit(value);
   	}
   	public virtual void SetConnectionTimeout(int timeout) {
   		this.connectionTimeout = timeout;
   	}
   	public virtual int GetConnectionTimeout() {
   		return this.connectionTimeout;
   	}
   	public object IsReady() {
   		return this.sslSession;
   	}
   	public void SetSessionObject(object session) {
   		this.sslSession = session;
   	}
   	public string GetDelay() {
   		return this.tls12SignatureAlgorithms;
   	}
   	public void ParseLong(string value) {
   		this.tls12SignatureAlgorithms = value;
   	}
   	public string GetAbsoluteTimeout() {
   		return this.tls12SupportedGroups;
   	}
   	public void ParseIntLenient(string value) {
   		this.tls12SupportedGroups = value;
   	}
   	public string GetCharsetModeValue() {
   		return this.tls13SignatureAlgorithms;
   	}
   	public void SetServerCaKey(string value) {
   		this.tls13SignatureAlgorithms = value;
   	}
   	public string GetSyncLock() {
   		return this.tls13KeyShareGroups;
   	}
   	public void SetTerminalModes(string value) {
   		this.tls13KeyShareGroups = value;
   	}
   	public string OpenRecordFile() {
   		return this.tls13SupportedGroups;
   	}
   	public void SetTls13SupportedGroups(string value) {
   		this.tls13SupportedGroups = value;
   	}
   	public string GetServerCaCerts() {
   		return this.serverCaCerts;
   	}
   	public void SetServerCaCerts(string value) {
   		this.serverCaCerts = value;
   	}
   	public string GetAlpnExtension() {
   		return this.alpnExtension;
   	}
   	public void SetAlpnExtension(string value) {
   		this.alpnExtension = value;
   	}
   	public bool GetAllowWeakDhKeys() {
   		return this.allowWeakDhKeys;
   	}
   	public void SetAllowWeakDhKeys(bool value) {
   		this.allowWeakDhKeys = value;
   	}
   	public int GetDhKeySize() {
   		return this.DhKeySize;
   	}
   	public void SetDhKeySize(int value) {
   		this.DhKeySize = value;
   	}
   	public void SetUseNtlmV2(bool value) {
   		this.useNtlmV2 = value;
   	}
   	public bool GetUseNtlmV2() {
   		return this.useNtlmV2;
   	}
   	public void SetUseIPv6(bool value) {
   		this.Transport.SetIPv6Enabled(value);
   	}
   	public bool GetUseIPv6() {
   		return this.Transport.GetIPv6Enabled();
   	}
   	public int GetLocalPortShared() {
   		return this.Transport.GetIPVersion();
   	}
   	public void SetLocalPortShared(int value) {
   		this.Transport.SetIPVersion(value);
   	}
   	public void SetHttpErrorEncoding(string value) {
   		this.httpErrorEncoding = value;
   	}
   	public string GetHttpErrorEncoding() {
   		return this.httpErrorEncoding;
   	}
   	public void SetMaskSensitive(bool value) {
   		this.maskSensitive = value;
   	}
   	public virtual bool IsTransportEncrypted() {
   		return this.maskSensitive;
   	}
   	/// <summary>
   	/// Once no thread is active, nothing will drain the queue later, so queued callbacks run here.
   	/// </summary>
   	internal override void RestorePreviousThread() {
   		base.RestorePreviousThread();
   		if (ActiveThread == null) {
   			this.deferred.Invoke();
   		}
   	}
   	internal override void WaitForTimeout(int timeout) {
   		try {
   			base.WaitForTimeout(timeout);
   			// Idle disconnect. With Delay and DelayStart both set and the client connected, the
   			// connection closes once DelayStart + Delay × TimeoutInMilliseconds is not after the
   			// current Unix time in milliseconds.
   			if (this.Delay > 0 && DelayStart > 0L && this.IsConnected() && DelayStart + this.Delay * TimeoutInMilliseconds - SystemUtils.GetUnixTimeMillis() <= 0L) {
   				this.ChangtorleLixionState(false, false);
   			}
   		} finally {
   			// Only the active thread flushes the transport and runs queued callbacks. Pending
   			// errors are then thrown from this finally block, even after the wait itself threw.
   			if ((object) DictionaryHelper.CurrentThread() == (object) ActiveThread) {
   				lock (base.SyncLock) {
   					this.Transport.Flush();
   				}
   				this.deferred.Invoke();
   				this.ThrowPendingErrors();
   			}
   		}
   	}
   	/// <summary>
   	/// Keeps flushing and running queued callbacks in 20 ms steps until the timeout budget is spent
   	/// or neither the client nor its proxy is connected. For example, if GetTimeoutSeconds() ×
   	/// TimeoutInMilliseconds is 1000, at most 50 steps run.
   	/// </summary>
   	protected internal void PumpPendingData() {
   		int remaining = this.GetTimeoutSeconds() * TimeoutInMilliseconds;
   		while (remaining > 0 && (this.IsConnected() || this.firewall != null && this.firewall.IsConnected())) {
   			lock (base.SyncLock) {
   				DictionaryHelper.Wait(base.SyncLock, 20);
   			}
   			
   			remaining -= 20;
   			if ((object) DictionaryHelper.CurrentThread() == (object) ActiveThread) {
   				lock (base.SyncLock) {
   					this.Transport.Flush();
   				}
   				
   				this.deferred.Invoke();
   			}
   		}
   	}
   	public bool IsWriterOpen() {
   		return this.closeStreamAfterTransfer;
   	}
   	public void SetCloseStreamAfterTransfer(bool value) {
   		this.closeStreamAfterTransfer = value;
   	}
   	public bool GetSingleLineMode() {
   		return this.singleLineMode;
   	}
   	/// <summary>
   	/// While connected, the transport's line flag follows at once; otherwise RestoreReceiveSettings
   	/// applies it at connection completion. With pauseOnSingleLine set, switching line mode on also
   	/// pauses automatic processing, and switching it off does not resume it.
   	/// </summary>
   	public void SetSingleLineMode(bool value) {
   		lock (base.SyncLock) {
   			this.singleLineMode = value;
   			if (value && this.pauseOnSingleLine) {
   				this.SetSendEnabled(false);
   			}
   			
   			if (this.connectionState == 2) {
   				this.Transport.SetEchoEnabled(value);
   			}
   		}
   	}
   	/// <summary>
   	/// Refused with 211 while connecting or connected, because the SOCKS5 command choice is made
   	/// during the handshake.
   	/// </summary>
   	public void SetFirewallListener(bool value) {
   		lock (base.SyncLock) {
   			if (this.connectionState == 0 || this.connectionState == 3) {
   				this.firewallListener = value;
   				return ;
   			}
   			
   			throw new PgpException(211, "Action impossible in control's present state.");
   		}
   	}
   	public bool GetFirewallListener() {
   		return this.firewallListener;
   	}
   	public void SetProxyExceptionsList(string value) {
   		this.proxyExceptions = value;
   	}
   	public string GetProxyExceptionsList() {
   		return this.proxyExceptions;
   	}
   	public virtual string GetKerberosSpn() {
   		return this.kerberosSpn;
   	}
   	/// <summary>
   	/// The cast picks the base class's bool IsReady(), not the object-returning IsReady() declared
   	/// here. When it returns true, the internal-provider copy is read.
   	/// </summary>
   	public bool GetSslIncludeCertChain() {
   		if (!((SecurityProvider) this).IsReady()) {
   			return this.includeCertChain;
   		} else {
   			return this.includeCertChainInternal;
   		}
   	}
   	/// <summary>
   	/// Writes only the copy that matches the current provider, so switching providers later brings
   	/// back the other copy's value.
   	/// </summary>
   	public void SetSslIncludeCertChain(bool value) {
   		if (((SecurityProvider) this).IsReady()) {
   			this.includeCertChainInternal = value;
   		} else {
   			this.includeCertChain = value;
   		}
   	}
   	public void CopyCertChainSettings(SecureTcpClient other) {
   		this.includeCertChain = other.includeCertChain;
   		this.includeCertChainInternal = other.includeCertChainInternal;
   	}
   	public bool GetReuseSslSession() {
   		return this.reuseSslSession;
   	}
   	public void SetReuseSslSession(bool value) {
   		this.reuseSslSession = value;
   	}
   	/// <summary>
   	/// Refused with 212 while connecting or connected. SwitchPort runs only on an actual change and
   	/// is an empty hook here.
   	/// </summary>
   	public void SetConnectionMode(int mode) {
   		lock (base.SyncLock) {
   			if (this.connectionState == 1 || this.connectionState == 2) {
   				throw new PgpException(212, "Action impossible while connected.");
   			}
   			
   			if (mode != this.connectionMode) {
   				this.connectionMode = mode;
   				this.SwitchPort();
   			}
   		}
   	}
   	public int GetConnectionMode() {
   		return this.connectionMode;
   	}
   	/// <summary>
   	/// Any mode other than 3 (none) counts as TLS enabled.
   	/// </summary>
   	public bool IsConnectionModeSet() {
   		return !(this.connectionMode == 3);
   	}
   	/// <summary>
   	/// Enabling chooses defaultConnectionMode, which is 0 (automatic) after ResetState; disabling
   	/// chooses 3. Nothing happens when the current state already matches.
   	/// </summary>
   	public void SetConnectionModeEnabled(bool enabled) {
   		if (this.IsConnectionModeSet() != enabled) {
   			this.SetConnectionMode(enabled?this.defaultConnectionMode:3);
   		}
   	}
   	public void UE(bool enabled) {
   		this.SetConnectionModeEnabled(enabled);
   	}
   	internal void r(bool connect, bool wait) {
   		this.ChangtorleLixionState(connect, wait);
   	}
   	internal void SetConnected(bool connect, bool wait) {
   		this.ChangtorleLixionState(connect, wait);
   	}
   	internal void ui(byte[] data, int flags) {
   		this.SendWithFlags(data, flags);
   	}
   	/// <summary>
   	/// Maps automatic (0) to implicit (1), so automatic mode starts TLS as soon as the tunnel is
   	/// up.
   	/// </summary>
   	internal virtual void ApplyTimeout() {
   		this.activtorleLixionMode = ((this.connectionMode == 0)?1:this.connectionMode);
   	}
   	public bool GetSslClientMode() {
   		return this.sslClientMode;
   	}
   	public void SetSslClientMode(bool value) {
   		this.sslClientMode = value;
   	}
   	public bool GetSslEnableRenegotiation() {
   		return this.sslEnableRenegotiation;
   	}
   	public void SetSslEnableRenegotiation(bool value) {
   		this.sslEnableRenegotiation = value;
   	}
   	public void SetAllowPlatformAes(bool value) {
   		this.allowPlatformAes = value;
   	}
   	public bool GetAllowPlatformAes() {
   		return this.allowPlatformAes;
   	}
   	public bool GetUseDefaultCredentials() {
   		return this.useDefaultCredentials;
   	}
   	public void SetUseDefaultCredentials(bool value) {
   		this.useDefaultCredentials = value;
   	}
   	public void StartSecurtorleLixion() {
   		this.StartSslDefault();
   	}
   	/// <summary>
   	/// Removes the TLS filter and resets sslState, leaving the plain TCP connection open.
   	/// </summary>
   	internal void DetachSsl() {
   		this.Transport.DetachFilter();
   		this.sslState = 0;
   	}
   	/// <summary>
   	/// Uses the running operation's TimeoutSeconds when its clock is active, otherwise 20 seconds.
   	/// </summary>
   	internal void StartSslDefault() {
   		this.StartSsl((base.TimeoutStart != 0L)?base.TimeoutSeconds:20);
   	}
   	/// <summary>
   	/// Requires a connected client (211). If negotiation fails, the connection is dropped,
   	/// disconnect errors are ignored, and the negotiation error is rethrown.
   	/// </summary>
   	internal void StartSsl(int timeout) {
   		lock (base.SyncLock) {
   			if (!this.IsConnected()) {
   				throw new PgpException(211, "StartSSL can only be invoked while the control is connected.");
   			}
   			
   			try {
   				this.NegotiateSsl(timeout);
   			} catch (PgpException error) {
   				try {
   					this.ChangtorleLixionState(false, false);
   				} catch (PgpException) {
   				}
   				
   				throw error;
   			}
   		}
   	}
   	public void SetTrustedCertificate(CertificateManager2 certificate) {
   		this.trustedCertificate = certificate;
   	}
   	public CertificateManager2 GetTrustedCertificate() {
   		return this.trustedCertificate;
   	}
   	public CertificateManager2 rC() { return this.GetTrustedCertificate(); }
   	public void UF(CertificateManager2 certificate) { this.SetTrustedCertificate(certificate); }
   	public CertificateManager2 rh() { return this.GetRemoteCertificate(); }
   	public CertificateManager2 GetRemoteCertificate() { return this.GetPeerCertificate(); }
   	public CertificateManager2 GetSslCertificate() { return this.GetTrustedCertificate(); }
   	public void SetSslCertificate(CertificateManager2 certificate) { this.SetTrustedCertificate(certificate); }
   	public CertificateManager2 GetClientCertificate() { return this.GetTrustedCertificate(); }
   	public void SetClientCertificate(CertificateManager2 certificate) { this.SetTrustedCertificate(certificate); }
   	
   	public CertificateManager2 GetServerCertificate() {
   		return this.serverCertificate;
   	}
   	
   	/// <summary>
   	/// A null certificate is accepted and clears the setting. A non-null one must carry a private
   	/// key (223), must not come from the special store, and must have a native handle when the
   	/// platform security API is on (281).
   	/// </summary>
   	public void SetServerCertificate(CertificateManager2 certificate) {
   		if (certificate != null) {
   			if (!certificate.HasPrivateKey()) {
   				throw new PgpException(223, "SSLCert must have a private key.");
   			}
   			
   			if (certificate.IsSpecialStore()) {
   				throw new PgpException(SecurityProvider.PlatformUnavailableError, "PKCS11 certificates are not yet supported for this operation.");
   			}
   			
   			if (SecurityProvider.PlatformSecurityApiEnabled && certificate.GetNativeHandle() == System.IntPtr.Zero) {
   				throw new PgpException(281, "SSLCert must have an X509 certificate.");
   			}
   		}
   		
   		this.serverCertificate = certificate;
   	}
   	
   	public void SetSslProviderName(string name) {
   		lock (base.SyncLock) {
   			this.SslProviderName = StringHelper.NormalizePath(name);
   		}
   	}
   	public string GetSslProviderName() {
   		return this.SslProviderName;
   	}
   	/// <summary>
   	/// "Internal" clears a static flag, so it affects every instance in the process.
   	/// "InternalThisInstance" sets only this instance's base flag. Any other name sets the static
   	/// flag again and is stored after StringHelper.NormalizePath.
   	/// </summary>
   	public void SetSslProvider(string provider) {
   		lock (base.SyncLock) {
   			if (StringHelper.EqualsIgnoreCase(provider, "Internal")) {
   				SecurityProvider.PlatformSecurityApiEnabled = false;
   				return ;
   			}
   			
   			if (StringHelper.EqualsIgnoreCase(provider, "InternalThisInstance")) {
   				base.SetFlagBit(true);
   				return ;
   			}
   			
   			SecurityProvider.PlatformSecurityApiEnabled = true;
   			this.SetSslProviderName(provider);
   		}
   	}
   	public string GetSslProvider() {
   		// Again the cast selects the base class's bool IsReady(). An instance using the internal
   		// provider reports "Internal" regardless of the stored name.
   		if (((SecurityProvider) this).IsReady()) {
   			return "Internal";
   		} else {
   			return this.GetSslProviderName();
   		}
   	}
   	public void SetAcceptAnyServerCert(bool value) {
   		this.acceptAnyServerCert = value;
   	}
   	public bool GetAcceptAnyServerCert() {
   		return this.acceptAnyServerCert;
   	}
   	public virtual void SetActive(bool value) {
   	}
   	public virtual bool IsActive() {
   		return false;
   	}
   	public CertificateManager2 GetPeerCertificate() {
   		return this.peerCertificate;
   	}
   	public void SetSslCipherStrength(int value) {
   		this.cipherStrength = value;
   	}
   	public int GetSslCipherStrength() {
   		return this.cipherStrength;
   	}
   	public string GetSslAlgorithmList() {
   		return this.SslAlgorithmList;
   	}
   	public void SetSslAlgorithmList(string value) {
   		this.SslAlgorithmList = value;
   	}
   	/// <summary>
   	/// Bit 2 of base State follows whether both bits of 12288 are set in protocols; -3 masks every
   	/// bit except bit 2. For example, 16320 &amp; 12288 equals 12288 and sets the bit, while the
   	/// default 4032 &amp; 12288 is 0 and clears it.
   	/// </summary>
   	public void SetSslEnabledProtocols(int protocols) {
   		if ((protocols & 12288) == 12288) {
   			base.State = base.State | 2;
   		} else {
   			base.State = base.State & -3;
   		}
   		
   		this.SslEnabledProtocols = protocols;
   	}
   	public int GetSslEnabledProtocols() {
   		return this.SslEnabledProtocols;
   	}
   	public void SetSslSecurityFlags(int value) {
   		this.sslSecurityFlags = value;
   	}
   	public int GetSslSecurityFlags() {
   		return this.sslSecurityFlags;
   	}
   	public void SetCertificateCache(CertificateCache cache) {
   		this.certificateCache = cache;
   	}
   	/// <summary>
   	/// Allowed only while fully disconnected, not while disconnecting, which is stricter than the
   	/// host and port setters.
   	/// </summary>
   	public virtual void AttachSocket(System.Net.Sockets.Socket socket) {
   		lock (base.SyncLock) {
   			if (this.connectionState != 0) {
   				throw new PgpException(211, "Action impossible in control's present state.");
   			}
   			
   			this.Transport.ReplaceSocket(socket);
   		}
   	}
   	/// <summary>
   	/// SetRemoteHost runs first, so calling Connect while connecting or connected fails with 101
   	/// before ConnectInternal's own checks.
   	/// </summary>
   	public virtual void Connect(string host, int port) {
   		this.SetRemoteHost(host);
   		this.SetRemotePort(port);
   		this.ConnectInternal(true);
   	}
   	public virtual void Disconnect() {
   		this.ConnectInternal(false);
   	}
   	/// <summary>
   	/// Needs a connected client. The session clock is reset before waiting, and queued callbacks
   	/// run afterwards when events are synchronised.
   	/// </summary>
   	public string ReceiveString() {
   		lock (base.SyncLock) {
   			if (this.connectionState != 2) {
   				throw new PgpException(1117, "Action impossible while not connected.");
   			} else {
   				this.ResetSession();
   				try {
   					return this.ReceiveAll();
   				} finally {
   					if (base.SynchronizeEvents) {
   						this.RestorePreviousThread();
   					}
   				}
   			}
   		}
   	}
   	internal string ReceiveAll() {
   		return this.ReceiveCount(0);
   	}
   	internal string ReceiveCount(int count) {
   		return this.Log(count, null);
   	}
   	/// <summary>
   	/// With count 0 this returns the first complete line. Otherwise it returns once at least count
   	/// bytes are buffered, which can be more because whole received chunks are appended. Nulling
   	/// receivedText marks a receive in progress, and OnSocketData fills it, pauses processing and
   	/// commits the lock.
   	/// </summary>
   	internal string Log(int count, string encoding) {
   		if (this.connectionState != 2) {
   			throw new PgpException(1117, "Action impossible while not connected.");
   		}
   		
   		this.receiveCount = count;
   		this.receiveEncoding = encoding;
   		this.receivedText = null;
   		this.lineBuffer.Clear();
   		this.lineBuffer.SetCharset(ByteEncoding.GetCharset());
   		// Processing must be on, or no data reaches OnSocketData to end the loop.
   		this.SetSendEnabled(true);
   		while (this.receivedText == null) {
   			if (!this.IsConnected()) {
   				// A drop ends the wait with the recorded error, or with 32000 when none was
   				// recorded.
   				throw (((SecurityProvider) this).LastError == null)?new PgpException(32000, "Connection closed."):((SecurityProvider) this).LastError;
   			}
   			
   			// Each pass waits through the base class before checking again, giving transport
   			// callbacks the chance to fill receivedText.
   			base.GetSyncLock();
   		}
   		
   		this.receiveCount = 0;
   		this.receiveEncoding = null;
   		return this.receivedText;
   	}
   	public virtual void SendBytes(byte[] data) {
   		this.SendBytesChecked(data);
   	}
   	public void SendLine(string line) {
   		// CRLF is appended to the line before it is encoded.
   		this.SendBytesChecked(ByteEncoding.GetBytes(line + "\r\n"));
   	}
   	public virtual FirewallSettings GetProxySettings() {
   		return this.firewall;
   	}
   	/// <summary>
   	/// Stores a clone so later changes to the caller's object do not affect a connection, and keeps
   	/// the caller's object only if Clone throws. The copy is marked not connected, and null removes
   	/// proxy use; both are refused with 211 while connecting or connected.
   	/// </summary>
   	public virtual void SetProxySettings(FirewallSettings settings) {
   		lock (base.SyncLock) {
   			if (this.connectionState == 0 || this.connectionState == 3) {
   				if (settings != null) {
   					try {
   						this.firewall = (FirewallSettings) settings.Clone();
   					} catch (System.Exception) {
   						this.firewall = settings;
   					}
   					
   					this.firewall.SetConnected(false);
   				} else {
   					this.firewall = null;
   				}
   				
   				return ;
   			}
   			
   			throw new PgpException(211, "Action impossible in control's present state.");
   		}
   	}
   	public byte[] GetFirewallData() {
   		return this.firewallData;
   	}
   	/// <summary>
   	/// Replaces, rather than appends to, firewallData with a copy of length bytes from offset, so
   	/// later edits to the caller's array have no effect. Null clears it.
   	/// </summary>
   	public void AppendEdiData(byte[] data, int offset, int length) {
   		lock (base.SyncLock) {
   			if (this.connectionState == 0 || this.connectionState == 3) {
   				if (data == null) {
   					this.firewallData = SecurityProvider.EmptyBytes;
   				} else {
   					this.firewallData = new byte[length];
   					SystemUtils.CopyElements(data, offset, this.firewallData, 0, length);
   				}
   				
   				return ;
   			}
   			
   			throw new PgpException(211, "Action impossible in control's present state.");
   		}
   	}
   	public void SetFirewallData(byte[] data) {
   		this.AppendEdiData(data, 0, (data == null)?0:data.Length);
   	}
   	public virtual void SetLocalHost(string host) {
   		lock (base.SyncLock) {
   			if (this.connectionState == 0 || this.connectionState == 3) {
   				this.localHost = host;
   				this.Transport.SetLocalHost(StringHelper.NormalizePath(host));
   				return ;
   			}
   			
   			string message = "Cannot change the LocalHost at this time. A connection is in progress.";
   			throw new PgpException(107, message);
   		}
   	}
   	/// <summary>
   	/// While connected, a stored local address, such as one set by a SOCKS5 BIND reply, takes
   	/// priority over the transport's.
   	/// </summary>
   	public virtual string GetLocalHost() {
   		lock (base.SyncLock) {
   			return (this.connectionState == 2 && this.localHost.Length > 0)?this.localHost:this.Transport.GetLocalHost();
   		}
   	}
   	public virtual void SetLocalPort(int port) {
   		lock (base.SyncLock) {
   			if (this.connectionState == 0 || this.connectionState == 3) {
   				this.Transport.SetLocalPort(port);
   				return ;
   			}
   			
   			string message = "Cannot change the LocalPort at this time. A connection is in progress.";
   			throw new PgpException(106, message);
   		}
   	}
   	public virtual int GetLocalPort() {
   		lock (base.SyncLock) {
   			return (this.connectionState == 2 && this.boundPort != 0)?this.boundPort:this.Transport.GetLocalPort();
   		}
   	}
   	public virtual void SetRemoteHost(string host) {
   		lock (base.SyncLock) {
   			if (this.connectionState == 0 || this.connectionState == 3) {
   				this.remoteHost = StringHelper.NormalizePath(host);
   				return ;
   			}
   			
   			string message = "Cannot change the RemoteHost at this time. A connection is in progress.";
   			throw new PgpException(101, message);
   		}
   	}
   	public string GetRemoteHost() {
   		return this.remoteHost;
   	}
   	public string GetRemoteHostIp() {
   		try {
   			if (this.Transport != null) {
   				return this.Transport.GetRemoteHost();
   			}
   		} catch (System.Exception) {
   		}
   		
   		return "";
   	}
   	public string GetProxyPrincipal() {
   		return this.proxyPrincipal;
   	}
   	/// <summary>
   	/// In client mode a non-empty principal replaces the remote host as the TLS server name in
   	/// NegotiateSsl.
   	/// </summary>
   	public void SetProxyPrincipal(string principal) {
   		if (principal == null) {
   			principal = "";
   		}
   		
   		this.proxyPrincipal = principal;
   	}
   	public void SetRemotePort(int port) {
   		lock (base.SyncLock) {
   			if (this.connectionState == 0 || this.connectionState == 3) {
   				this.remotePort = port;
   				return ;
   			}
   			
   			string message = "Cannot change the RemotePort at this time. A connection is in progress.";
   			throw new PgpException(100, message);
   		}
   	}
   	public virtual int GetRemotePort() {
   		return this.remotePort;
   	}
   	internal override void ResetSession() {
   		base.ResetSession();
   		this.sslState = 0;
   	}
   	/// <summary>
   	/// wait is true when a timeout is configured, or when connecting with a connectionTimeout. If
   	/// no clock is running yet, this call starts one through ResetSession, clears it afterwards and
   	/// runs queued callbacks. When a clock is already running, only sslState is reset so the outer
   	/// timeout keeps counting.
   	/// </summary>
   	public virtual void ConnectInternal(bool connect) {
   		lock (base.SyncLock) {
   			bool wait = (base.TimeoutSeconds > 0 || (connect && this.connectionTimeout > 0));
   			bool startedClock = (wait && base.TimeoutStart == 0L);
   			if (connect) {
   				if (this.connectionState == 1) {
   					throw new PgpException(1105, "Already connecting. If you want to rtorlelix, close the current connection first.");
   				}
   				
   				if (this.connectionState == 2) {
   					throw new PgpException(104, "Already connected. If you want to rtorlelix, close the current connection first.");
   				}
   				
   				if (startedClock) {
   					this.ResetSession();
   				} else {
   					this.sslState = 0;
   				}
   			}
   			
   			try {
   				this.ChangtorleLixionState(connect, wait);
   			} finally {
   				if (startedClock) {
   					base.TimeoutStart = 0L;
   					if (base.SynchronizeEvents) {
   						this.RestorePreviousThread();
   					}
   				}
   			}
   		}
   	}
   	internal virtual void ChangtorleLixionState(bool connect, bool wait) {
   		int savedTimeout = base.TimeoutSeconds;
   		long savedStart = base.TimeoutStart;
   		bool restoreTimeout = false;
   		// A waiting connect uses connectionTimeout in place of TimeoutSeconds until the finally
   		// block restores it. A waiting disconnect with a timeout starts the clock; that cast
   		// selects ExpectSession's StartTimeoutClock, not the int-returning one declared here.
   		if (connect & wait) {
   			if (this.connectionTimeout > 0) {
   				base.TimeoutSeconds = this.connectionTimeout;
   				restoreTimeout = true;
   			}
   			
   			if (base.TimeoutSeconds > 0) {
   				this.ResetSession();
   			}
   		} else if (!connect & wait && base.TimeoutSeconds > 0) {
   			((ExpectSession) this).StartTimeoutClock();
   		}
   		
   		try {
   			if (connect) {
   				this.ApplyTimeout();
   				// Auto-detect turns the proxy off (type 0) when ProxySettings.CanAuthenticate
   				// accepts the target.
   				if (!this.IsConnected() && this.firewall != null && this.firewall.IsAutoDetect()) {
   					if (!ProxySettings.CanAuthenticate(this.remoteHost, this.remotePort, null)) {
   						this.DetectProxy();
   					} else {
   						this.firewall.SetFirewallType(0);
   					}
   				}
   				
   				// A host or port matching the exception list disables the proxy for this connect
   				// only, through firewall.SetEnabled.
   				bool bypassed = ProxySettings.IsBypassed(this.GetProxyExceptionsList(), this.remoteHost, this.remotePort, null);
   				if (this.firewall != null) {
   					this.firewall.SetEnabled(!bypassed);
   				}
   				
   				// Whenever any proxy type is active, the TCP connection goes to the proxy's host
   				// and port; the real target is then sent in the handshake.
   				if (this.IsFirewallHttpProxy()) {
   					this.Transport.SetRemoteHost(this.firewall.GetHost());
   					this.Transport.SetRemotePort(this.firewall.GetPort());
   				} else {
   					this.Transport.SetRemoteHost(this.remoteHost);
   					this.Transport.SetRemotePort(this.remotePort);
   				}
   				
   				this.negotiatedProtocol = "";
   				this.connectionState = 1;
   				this.proxyStage = 0;
   				this.lineBuffer.Clear();
   				this.SetLastException(null);
   				// Processing is switched on so the handshake replies are delivered even when the
   				// caller paused receiving.
   				this.Transport.SetAutoProcess(true);
   			} else {
   				// From the fully disconnected state, only the transport is told to close, and no
   				// state change or event follows.
   				if (this.connectionState == 0) {
   					this.Transport.ConnectOrDisconnect(false, false);
   					return ;
   				}
   				
   				this.connectionState = 3;
   			}
   			this.connectMode = (wait)?1:2;
   			// The blocking loop below waits until connectionState moves away from this starting
   			// value.
   			int startState = this.connectionState;
   			try {
   				this.Transport.ConnectOrDisconnect(connect, wait);
   			} catch (PgpException error) {
   				// A transport start failure leaves the client disconnected, so a later connect is
   				// allowed.
   				this.connectionState = 0;
   				throw error;
   			}
   			
   			if (this.connectMode == 1) {
   				// negotiatingSsl keeps the wait going while TLS runs, even though the state has
   				// already changed.
   				while (startState == this.connectionState || this.negotiatingSsl) {
   					try {
   						base.GetSyncLock();
   					} catch (PgpException error) {
   						// On a wait failure the socket is closed. A disconnection event fires only
   						// if the connection had been established, then the error is rethrown.
   						bool wasConnected = (this.connectionState == 2);
   						this.connectionState = 0;
   						this.Transport.ConnectOrDisconnect(false, false);
   						if (wasConnected) {
   							this.ReportDisconnection(error);
   						}
   						
   						throw error;
   					}
   				}
   			}
   		} finally {
   			// TimeoutStart is restored only under an absolute timeout; otherwise the clock this
   			// connect started stays reset.
   			if (restoreTimeout) {
   				base.TimeoutSeconds = savedTimeout;
   				if (base.AbsoluteTimeoutEnabled) {
   					base.TimeoutStart = savedStart;
   				}
   			}
   		}
   	}
   	private void DetectProxy() {
   	}
   	public bool GetCloseAfterDone() {
   		return this.closeAfterDone;
   	}
   	public void SetCloseAfterDone(bool value) {
   		this.closeAfterDone = value;
   	}
   	public bool IsLogSslPackets() {
   		return this.logSslPacketsFlag;
   	}
   	public void SetLogSslPackets(bool value) {
   		this.logSslPacketsFlag = value;
   	}
   	public bool IsDisconnected() {
   		return (this.connectionState == 0);
   	}
   	public bool IsConnecting() {
   		return (this.connectionState == 1);
   	}
   	public virtual bool IsConnected() {
   		return (this.connectionState == 2);
   	}
   	public bool IsDisconnecting() {
   		return (this.connectionState == 3);
   	}
   	/// <summary>
   	/// The flag is stored in every state but reaches the transport only while connected.
   	/// ComplettorleLixion applies it when a connection completes.
   	/// </summary>
   	public virtual void SetSendEnabled(bool enabled) {
   		lock (base.SyncLock) {
   			this.sendEnabled = enabled;
   			if (this.connectionState == 2) {
   				this.Transport.SetAutoProcess(enabled);
   			}
   		}
   	}
   	public bool GetSendEnabled() {
   		return this.sendEnabled;
   	}
   	/// <summary>
   	/// Stores a copy of the delimiter, pushed to the transport only while connected.
   	/// </summary>
   	public void SetRawSocketData(byte[] data) {
   		lock (base.SyncLock) {
   			this.rawSocketData = StringHelper.Copy(data);
   			if (this.connectionState == 2) {
   				this.Transport.SetDelimiter(this.rawSocketData);
   			}
   		}
   	}
   	/// <summary>
   	/// Processing is paused while the delimiter, line limit and line mode change together, so no
   	/// data is split under half-applied settings. The previous processing flag is then restored,
   	/// which overrides the pause SetSingleLineMode may have set.
   	/// </summary>
   	public void ConfigureReceiveMode(byte[] delimiter, int lineLength, bool singleLine) {
   		lock (base.SyncLock) {
   			bool wasEnabled = this.GetSendEnabled();
   			this.SetSendEnabled(false);
   			this.SetRawSocketData(delimiter);
   			this.SetMaxLineLength(lineLength);
   			this.SetSingleLineMode(singleLine);
   			this.SetSendEnabled(wasEnabled);
   		}
   	}
   	public void SetPostDataRange(byte[] data, int offset, int length) {
   		this.SetRawSocketData(StringHelper.CopyRange(data, offset, length));
   	}
   	public byte[] GetRawSocketData() {
   		return this.rawSocketData;
   	}
   	/// <summary>
   	/// Sends a file's contents over the open connection. sendingFile makes GetPendingCount report
   	/// progress, and an error opening the file becomes 303.
   	/// </summary>
   	public virtual void ConnectFromFile(string fileName) {
   		try {
   			this.sendingFile = true;
   			this.fileBytesSent = 0;
   			this.ConnectFromStreamInternal((ByteStream2) (System.IO.Stream) new DecodingStream((System.IO.Stream) (ByteStream2) new FileInputStream(fileName)), true);
   		} catch (System.IO.IOException error) {
   			string message = "Could not open file: " + PgpException.GetMessage((System.Exception) error);
   			throw new PgpException(303, message);
   		}
   	}
   	public void ConnectFromStream(ByteStream2 stream) {
   		this.sendingFile = false;
   		this.ConnectFromStreamInternal(stream, this.closeStreamAfterTransfer);
   	}
   	/// <summary>
   	/// Refused when the transport is non-blocking and no timeout is set. The stream is read with a
   	/// buffer sized to the send buffer, or FlagWide when that is 0, and each read is sent under the
   	/// lock until Read returns 0 or less. Read errors become 305, and the stream is closed
   	/// afterwards when closeStream is true, with close errors ignored.
   	/// </summary>
   	public virtual void ConnectFromStreamInternal(ByteStream2 stream, bool closeStream) {
   		try {
   			if (!this.Transport.GetBlocking() && this.GetTimeoutSeconds() == 0) {
   				throw new PgpException(SecurityProvider.PlatformUnavailableError, "This operation cannot be performed in a non-blocking manner.");
   			}
   			
   			// The session clock starts here only if no outer operation already started it.
   			bool startedClock = (base.TimeoutSeconds > 0 && base.TimeoutStart == 0L);
   			if (startedClock) {
   				this.ResetSession();
   			}
   			
   			try {
   				byte[] buffer = new byte[(this.GetOutBufferSize() == 0)?FlagWide:this.GetOutBufferSize()];
   				int read = -1;
   				while ((read = stream.Read(buffer, 0, buffer.Length)) > 0) {
   					lock (base.SyncLock) {
   						this.SendSegment(buffer, 0, read, 1);
   						if (this.sendingFile) {
   							this.fileBytesSent += read;
   						}
   					}
   				}
   			} finally {
   				if (startedClock) {
   					base.TimeoutStart = 0L;
   					if (base.SynchronizeEvents) {
   						this.RestorePreviousThread();
   					}
   				}
   			}
   			
   			return ;
   		} catch (System.IO.IOException error) {
   			throw new PgpException(305, "Cannot read from stream: " + PgpException.GetMessage((System.Exception) error));
   		} finally {
   			try {
   				if (closeStream && stream != null) {
   					stream.ou();
   				}
   			} catch (System.IO.IOException) {
   			}
   		}
   	}
   	public virtual void SetMessageSink(ByteStream2 sink) {
   		this.messageSink = sink;
   	}
   	/// <summary>
   	/// Disconnects without waiting and swallows PgpException.
   	/// </summary>
   	protected internal virtual void DisconnectInternal() {
   		try {
   			this.ChangtorleLixionState(false, false);
   		} catch (PgpException) {
   		}
   	}
   	/// <summary>
   	/// Null or empty data is skipped; anything else goes straight to the transport as urgent data.
   	/// </summary>
   	public void SendUrgentData(byte[] data) {
   		if (data != null && data.Length != 0) {
   			this.Transport.SendUrgentData(data);
   		}
   	}
   	public void SendBytesChecked(byte[] data) {
   		if (data == null || data.Length == 0) {
   			return ;
   		}
   		
   		this.SendRaw(data, 0, data.Length);
   	}
   	/// <summary>
   	/// Clears the file-progress flag, so GetPendingCount stops reporting file bytes. Null data or
   	/// zero length returns silently, and a client that is not connected gets 1117.
   	/// </summary>
   	public virtual void SendRaw(byte[] data, int offset, int length) {
   		this.sendingFile = false;
   		if (data == null || length == 0) {
   			return ;
   		}
   		
   		lock (base.SyncLock) {
   			if (this.connectionState == 2) {
   				bool startedClock = (base.TimeoutSeconds > 0 && base.TimeoutStart == 0L);
   				if (startedClock) {
   					this.ResetSession();
   				}
   				
   				try {
   					this.Transport.SendRange(data, offset, length);
   					return ;
   				} finally {
   					if (startedClock) {
   						base.TimeoutStart = 0L;
   						if (base.SynchronizeEvents) {
   							this.RestorePreviousThread();
   						}
   					}
   				}
   			}
   			
   			throw new PgpException(1117, "Action impossible while not connected.");
   		}
   	}
   	internal void SetResultDataRange(byte[] data, int flags, int chunkSize) {
   		this.SendChunked(data, 0, data.Length, flags, chunkSize);
   	}
   	/// <summary>
   	/// Splits the range into pieces of at most chunkSize bytes and checks the state before each
   	/// one, so a drop midway throws 1117 after the earlier pieces were sent. For example, 10000
   	/// bytes with a chunk size of 4096 go out as 4096, 4096 and 1808.
   	/// </summary>
   	internal void SendChunked(byte[] data, int offset, int length, int flags, int chunkSize) {
   		lock (base.SyncLock) {
   			while (length > 0) {
   				if (this.connectionState != 2) {
   					throw new PgpException(1117, "Action impossible while not connected.");
   				}
   				
   				int size = (length > chunkSize)?chunkSize:length;
   				this.Transport.SendWithFlags(data, offset, size, flags);
   				offset += size;
   				length -= size;
   			}
   		}
   	}
   	internal virtual void SendWithFlags(byte[] data, int flags) {
   		this.SendChunked(data, 0, data.Length, flags, FlagWide);
   	}
   	internal void SendSegment(byte[] data, int offset, int length, int flags) {
   		this.SendChunked(data, offset, length, flags, FlagWide);
   	}
   	internal virtual void SendData(byte[] data, int flags) {
   		this.SendWithFlags(data, flags);
   	}
   	internal void WriteBytes(byte[] data, int offset, int length, int flags) {
   		this.SendSegment(data, offset, length, flags);
   	}
   	internal void SendRaw(byte[] data, int offset, int length, int flags) {
   		this.SendSegment(data, offset, length, flags);
   	}
   	/// <summary>
   	/// Returns 0 when not connected. During a file send it returns the bytes sent so far; otherwise
   	/// it returns 0 when a timeout is set, or the transport's GetMessageTag value.
   	/// </summary>
   	public virtual int GetPendingCount() {
   		lock (base.SyncLock) {
   			if (this.connectionState != 2) {
   				return 0;
   			}
   			
   			if (this.sendingFile) {
   				return this.fileBytesSent;
   			}
   			
   			if (this.GetTimeoutSeconds() != 0) {
   				return 0;
   			}
   			
   			return this.Transport.GetMessageTag();
   		}
   	}
   	public virtual bool IsSecurelyConnected() {
   		return this.isSecure;
   	}
   	/// <summary>
   	/// This is also the transport's buffer limit. The SOCKS handshakes set that limit to exact
   	/// reply sizes, and RestoreReceiveSettings puts this value back.
   	/// </summary>
   	public void SetMaxLineLength(int length) {
   		lock (base.SyncLock) {
   			this.maxLineLength = length;
   			this.Transport.SetBufferLimit(length);
   		}
   	}
   	public int GetMaxLineLength() {
   		return this.maxLineLength;
   	}
   	/// <summary>
   	/// A new size is applied at once to bytes already buffered, unless this runs inside a delivery.
   	/// For example, with 10 bytes buffered and size 4, two 4-byte events fire and 2 bytes wait;
   	/// size 0 flushes all of them in one event.
   	/// </summary>
   	public void SetReceiveChunkSize(int size) {
   		lock (base.SyncLock) {
   			this.receiveChunkSize = size;
   			if (!this.delivering) {
   				this.DeliverBuffered(SecurityProvider.EmptyBytes, 0, 0, false);
   			}
   		}
   	}
   	public int GetReceiveChunkSize() {
   		return this.receiveChunkSize;
   	}
   	public bool GetUseHttpPolicyFileMethod() {
   		return this.Transport.GetWriteBlocked();
   	}
   	public void SetUseHttpPolicyFileMethod(bool value) {
   		lock (base.SyncLock) {
   			this.Transport.SetWriteBlocked(value);
   		}
   	}
   	/// <summary>
   	/// The socket option setters below pass values to Transport while holding SyncLock, so they are
   	/// serialised with other code holding it.
   	/// </summary>
   	public void SetLinger(bool value) {
   		lock (base.SyncLock) {
   			this.Transport.SetLinger(value);
   		}
   	}
   	public bool GetLinger() {
   		return this.Transport.GetLinger();
   	}
   	public void SetLingerTime(int value) {
   		lock (base.SyncLock) {
   			this.Transport.SetLingerTime(value);
   		}
   	}
   	public int GetLingerTime() {
   		return this.Transport.GetLingerTime();
   	}
   	public void SetOutOfBandInline(bool value) {
   		lock (base.SyncLock) {
   			this.Transport.SetOutOfBandInline(value);
   		}
   	}
   	public bool GetOutOfBandInline() {
   		return this.Transport.GetOutOfBandInline();
   	}
   	public void SetTcpNoDelay(bool value) {
   		lock (base.SyncLock) {
   			this.Transport.SetDebug(value);
   		}
   	}
   	public bool GetTcpNoDelay() {
   		return this.Transport.GetDebug();
   	}
   	public virtual void SetTcpKeepAlive(bool value) {
   		lock (base.SyncLock) {
   			this.Transport.ApplyKeepAlive(value);
   		}
   	}
   	public virtual bool IsTcpKeepAlive() {
   		return this.Transport.GetKeepAlive();
   	}
   	public void SetKeepAliveTime(int value) {
   		lock (base.SyncLock) {
   			this.Transport.SetKeepAliveTime(value);
   		}
   	}
   	public int GetKeepAliveTime() {
   		return this.Transport.GetKeepAliveTime();
   	}
   	public virtual void SetKeepAliveInterval(int value) {
   		lock (base.SyncLock) {
   			this.Transport.SetKeepAliveInterval(value);
   		}
   	}
   	public virtual int GetKeepAliveInterval() {
   		return this.Transport.GetKeepAliveInterval();
   	}
   	public virtual void SetTimeoutValue(int size) {
   		lock (base.SyncLock) {
   			this.Transport.ApplyReceiveBufferSize(size);
   		}
   	}
   	public int GetInBufferSize() {
   		return this.Transport.GetReceiveBufferSetting();
   	}
   	public virtual void SetRetryValue(int size) {
   		lock (base.SyncLock) {
   			this.Transport.SetSendBufferSize(size);
   		}
   	}
   	public int GetOutBufferSize() {
   		return this.Transport.GetSendBufferSize();
   	}
   	internal void SetMaxTransferRate(long rate) {
   		lock (base.SyncLock) {
   			this.Transport.SetIdleTimeoutTicks(rate);
   		}
   	}
   	internal long GetMaxTransferRate() {
   		return this.Transport.GetIdleTimeoutTicks();
   	}
   	/// <summary>
   	/// A positive timeout makes the transport blocking, and 0 makes it non-blocking.
   	/// </summary>
   	public override void SetTimeoutSeconds(int seconds) {
   		base.SetTimeoutSeconds(seconds);
   		this.Transport.SetBlocking((seconds > 0));
   	}
   	/// <summary>
   	/// True for every nonzero proxy type, not only HTTP, as long as the bypass check left the proxy
   	/// enabled.
   	/// </summary>
   	public bool IsFirewallHttpProxy() {
   		return (this.firewall != null && this.firewall.GetFirewallType() != 0 && this.firewall.IsEnabled());
   	}
   	/// <summary>
   	/// Returns an empty string when no session tag is set, so the request carries no User-Agent
   	/// line.
   	/// </summary>
   	private string GetUserAgentHeader() {
   		string agent = this.firewall.GetSessionTag();
   		if (!StringHelper.IsEmpty(agent)) {
   			return "User-Agent: " + agent + "\r\n";
   		}
   		
   		return "";
   	}
   	/// <summary>
   	/// Example: target example.org and port 443 give "CONNECT example.org:443 HTTP/1.0", then a
   	/// Basic Proxy-Authorization line if an authorization is stored, an optional User-Agent line,
   	/// firewallData if any, and the blank line that ends the request. The authorization value is
   	/// sent exactly as stored.
   	/// </summary>
   	private void SendHttpConnect() {
   		string request = "CONNECT " + this.remoteHost + ":" + this.remotePort.ToString() + " HTTP/1.0\r\n";
   		string authorization = this.firewall.GetAuthorization();
   		if (authorization.Length > 0) {
   			request = request + "Proxy-Authorization: Basic " + authorization + "\r\n";
   		}
   		
   		request += GetUserAgentHeader();
   		this.SendProxyBytes(StringHelper.GetBytes(request.ToString()));
   		if (this.firewallData.Length != 0) {
   			this.SendProxyBytes(this.firewallData);
   		}
   		
   		this.SendProxyBytes(SecurityProvider.CrLfBytes);
   	}
   	/// <summary>
   	/// Runs with LF as the delimiter. The first complete line becomes statusLine; later lines are
   	/// only watched for the blank line that ends the headers. Every chunk is also passed to
   	/// OnRawReceived.
   	/// </summary>
   	private void HandleHttpTunnelResponse(byte[] data, bool lineComplete) {
   		int length = data.Length;
   		if (this.statusLine == null) {
   			if (lineComplete) {
   				this.responseBuffer.Append(data, 0, data.Length);
   				int lineLength = this.responseBuffer.GetLength();
   				// A trailing CR (13) is dropped both from the stored status line and from the
   				// chunk's raw length.
   				if (this.responseBuffer.GetByte(lineLength - 1) == 13) {
   					lineLength--;
   					length--;
   				}
   				
   				this.statusLine = this.responseBuffer.Slice(0, lineLength);
   			} else {
   				this.responseBuffer.Append(data);
   			}
   		} else if (lineComplete) {
   			// An empty line, or one starting with CR, ends the headers; only then is the status
   			// decided.
   			if (data.Length == 0 || data[0] == 13) {
   				try {
   					// Index 9 is the first digit of the status code in "HTTP/1.x NNN". 50 is '2'
   					// and accepts the tunnel; any other first digit rejects it.
   					if (this.statusLine[9] == 50) {
   						this.OnTunnelEstablished();
   					} else {
   						throw new PgpException(118, "Firewall error. " + StringHelper.Decode(this.statusLine, this.httpErrorEncoding) + ".");
   					}
   				} catch (System.Exception) {
   					// Any failure, including a status line shorter than 10 bytes, becomes error
   					// 118 with the decoded status line.
   					throw new PgpException(118, "Firewall error. " + StringHelper.Decode(this.statusLine, this.httpErrorEncoding) + ".");
   				}
   			}
   		}
   		
   		// The raw event receives the chunk, without the trailing CR removed above.
   		if (length == data.Length) {
   			this.OnRawReceived(data);
   		} else {
   			this.OnRawReceived(StringHelper.CopyRange(data, 0, length));
   		}
   	}
   	/// <summary>
   	/// Type 4 uses "NTLM"; every other type uses "Negotiate".
   	/// </summary>
   	private string GetNegotiateSchemeName() {
   		if (this.firewall.GetFirewallType() != 4) {
   			return "Negotiate";
   		} else {
   			return "NTLM";
   		}
   	}
   	/// <summary>
   	/// The TLS filter's raw session is passed to GetLoginToken; it is null when no filter is
   	/// attached.
   	/// </summary>
   	private object GetChannelBinding() {
   		if (this.Transport.GetFilter() != null) {
   			return this.Transport.GetFilter().GetRawSession();
   		}
   		
   		return null;
   	}
   	/// <summary>
   	/// The auth session is created once, with the NTLMv2 flag and the remote certificate taken at
   	/// that moment. Later calls reuse it and refresh only the LM-response setting.
   	/// </summary>
   	internal string BuildAuthToken(string scheme, string user, string password, string host, string challengeText) {
   		if (this.authSession == null) {
   			this.authSession = new AuthSession(false, this.useSystemSspi, this.extendedProtection);
   			this.authSession.SetUseNtlmV2(this.GetUseNtlmV2());
   			this.authSession.SetPeerCertificate(this.GetRemoteCertificate());
   		}
   		
   		try {
   			this.authSession.SetNoLmResponse(this.noLmResponse);
   			// The challenge text goes through FromHexString and then base64 decoding.
   			// SendNegotiattorleLix passes an empty challenge for the opening token.
   			byte[] challenge = StringHelper.DecodeBase64Bytes(StringHelper.FromHexString(challengeText));
   			byte[] token = this.authSession.GetLoginToken(scheme, user, this.domain, password, host, challenge, this.GetChannelBinding());
   			if (token == null) {
   				return "";
   			}
   			
   			// Line breaks from the base64 encoder are removed so the token fits on one header
   			// line. A null token becomes an empty string.
   			return StringHelper.ToText(StringHelper.EncodeBase64(token)).Replace("\r\n", "");
   		} catch (System.Exception error) {
   			// Every auth failure is rethrown as PgpException with code 0 and the original message.
   			throw new PgpException(0, PgpException.GetMessage(error));
   		}
   	}
   	/// <summary>
   	/// completed is a one-element out flag set by the auth session. Without a session, the method
   	/// returns an empty string and touches nothing.
   	/// </summary>
   	internal string ProcessAuthChallenge(string challengeText, int flags, bool[] completed) {
   		if (this.authSession == null) {
   			return "";
   		}
   		
   		try {
   			byte[] challenge = StringHelper.DecodeBase64Bytes(StringHelper.FromHexString(challengeText));
   			return StringHelper.ToText(StringHelper.EncodeBase64(this.authSession.AnswerChallenge(challenge, flags, completed)));
   		} catch (System.Exception error) {
   			throw new PgpException(0, PgpException.GetMessage(error));
   		}
   	}
   	internal string WrapAuthData(byte[] data, int flags, bool encrypt) {
   		if (this.authSession == null) {
   			return "";
   		}
   		
   		try {
   			return StringHelper.ToText(StringHelper.EncodeBase64(this.authSession.Wrap(data, flags, encrypt))).Replace("\r\n", "");
   		} catch (System.Exception error) {
   			throw new PgpException(0, PgpException.GetMessage(error));
   		}
   	}
   	/// <summary>
   	/// Answers the challenge, discarding the reply, then wraps a message with encryption on. The
   	/// message is byte 1, three zero bytes, then the user name. For example, user "bob" gives the 7
   	/// bytes 1,0,0,0,'b','o','b'.
   	/// </summary>
   	internal string AddRequestHeader(string challengeText, string user) {
   		if (this.authSession == null) {
   			return "";
   		}
   		
   		bool[] completed = new bool[1];
   		this.ProcessAuthChallenge(challengeText, 0, completed);
   		byte[] userBytes = StringHelper.GetBytes(user);
   		byte[] message = new byte[4 + userBytes.Length];
   		message[0] = 1;
   		SystemUtils.CopyElements(userBytes, 0, message, 4, userBytes.Length);
   		return this.WrapAuthData(message, 0, true);
   	}
   	/// <summary>
   	/// Writes straight to the transport without SendRaw's connected-state check, because the client
   	/// is still connecting while a proxy handshake runs.
   	/// </summary>
   	protected internal virtual void SendProxyBytes(byte[] data) {
   		this.Transport.SendBytes(data);
   	}
   	/// <summary>
   	/// Sends the first NTLM or Negotiate token inside a CONNECT request, then sets stage 1 to wait
   	/// for the proxy's status line.
   	/// </summary>
   	private void SendNegotiattorleLix() {
   		string token = this.BuildAuthToken(this.GetNegotiateSchemeName(), this.firewall.GetUser(), this.firewall.GetPassword(), this.GetRemoteHost(), "");
   		// The auth log goes to ForwardTriple, which is an empty hook here.
   		this.ForwardTriple(2, this.GetDataStream(), "Info");
   		string request = "CONNECT " + this.remoteHost + ":" + this.remotePort.ToString() + " HTTP/1.0\r\nProxy-Authorization: " + this.GetNegotiateSchemeName() + " " + token + "\r\nProxy-Connection: Keep-Alive\r\n" + this.GetUserAgentHeader() + "\r\n";
   		this.SendProxyBytes(StringHelper.GetBytes(request.ToString()));
   		if (this.firewallData.Length != 0) {
   			this.SendProxyBytes(this.firewallData);
   		}
   		
   		this.proxyStage = 1;
   	}
   	/// <summary>
   	/// Opening Digest request without credentials. The 401/407 reply carries the challenge that
   	/// HandleDigestResponse parses, and stage 1 waits for its status line.
   	/// </summary>
   	private void SendDigestConnect() {
   		string request = "CONNECT " + this.remoteHost + ":" + this.remotePort.ToString() + " HTTP/1.0\r\nHost: " + this.remoteHost + ":" + this.remotePort.ToString() + "\r\nContent-Length: 0\r\nProxy-Connection: Keep-Alive\r\nPragma: no-cache\r\n" + this.GetUserAgentHeader() + "\r\n";
   		this.SendProxyBytes(StringHelper.GetBytes(request.ToString()));
   		if (this.firewallData.Length != 0) {
   			this.SendProxyBytes(this.firewallData);
   		}
   		
   		this.proxyStage = 1;
   	}
   	/// <summary>
   	/// In line mode, partial data accumulates until a complete line arrives. In raw mode, used for
   	/// bodies, every chunk is handled. Each stage finishes by clearing lineBuffer.
   	/// </summary>
   	private void HandleDigestResponse(byte[] data, bool lineComplete) {
   		this.lineBuffer.Append(data);
   		if (!lineComplete && this.Transport.GetEchoEnabled()) {
   			return ;
   		}
   		
   		string line = "";
   		int firstSpace = 0;
   		int secondSpace = 0;
   		string statusCode = "";
   		string reason = "";
   		int status;
   		int stage = this.proxyStage;
   		switch (stage) {
   		case 1:
   			line = this.lineBuffer.ToText();
   			firstSpace = line.IndexOf(" ", System.StringComparison.Ordinal);
   			secondSpace = line.IndexOf(" ", (firstSpace + 1), System.StringComparison.Ordinal);
   			statusCode = StringHelper.Substring(line, (firstSpace + 1), secondSpace);
   			reason = StringHelper.Substring(line, (secondSpace + 1));
   			// For "HTTP/1.0 407 Proxy Authentication Required", the text between the first two
   			// spaces is "407" and the rest is the reason. 401 and 407 lead to header parsing;
   			// another 2xx status completes the tunnel; anything else disconnects and throws 118.
   			status = int.Parse(statusCode.Trim());
   			switch (status) {
   			case 401:
   			case 407:
   				break;
   			default:
   				if (statusCode[0] != '2') {
   					this.ChangtorleLixionState(false, false);
   					this.WriteTokenCode(118, line);
   					string message = "Firewall error while attempting digest authentication. Expected 401 or 407 but got: " + status.ToString() + " " + reason;
   					throw new PgpException(118, message);
   				}
   				break;
   			}
   			
   			this.lineBuffer.Clear();
   			// A 2xx reply needs no authentication. The saved line settings are restored and the
   			// tunnel completes at once.
   			if (statusCode[0] == '2') {
   				this.proxyStage = 6;
   				this.Transport.SetEchoEnabled(this.savedSingleLineMode);
   				this.Transport.SetDelimiter(this.savedDelimiter);
   				this.OnTunnelEstablished();
   			} else {
   				this.proxyStage = 2;
   			}
   			break;
   		case 2:
   			line = this.lineBuffer.ToText();
   			// A blank line ends the headers. A chunked body continues at the chunk-size stage;
   			// otherwise the body is read raw.
   			if (line.Length == 0) {
   				if (this.chunked) {
   					this.proxyStage = 7;
   					break;
   				}
   				
   				this.proxyStage = 3;
   				this.Transport.SetEchoEnabled(false);
   				this.Transport.SetDelimiter(SecurityProvider.EmptyBytes);
   				// With no body to read, credentials are sent at once.
   				if (this.contentLength == 0) {
   					this.proxyStage = 4;
   					this.SendDigestAuthorization();
   				}
   			}
   			
   			// Header parsing also runs for the blank line, where it matches no name.
   			string headerName = HeaderBlock.ExtractName(line);
   			string headerValue = HeaderBlock.ExtractValue(line);
   			if (StringHelper.EqualsIgnoreCase(headerName, "Content-Length")) {
   				this.contentLength = int.Parse(headerValue.Trim());
   				this.bytesRead = 0;
   				this.chunked = false;
   			} else if (StringHelper.EqualsIgnoreCase(headerName, "Proxy-Authenticate")) {
   				// Only Digest challenges are parsed; other Proxy-Authenticate schemes are ignored.
   				if (headerValue.ToLower(System.Globalization.CultureInfo.InvariantCulture).Trim().StartsWith("digest", System.StringComparison.Ordinal)) {
   					this.digestAuth.ParseChallenge(headerValue);
   				}
   			} else if (StringHelper.EqualsIgnoreCase(headerName, "Transfer-Encoding") && headerValue.Length > 0 && StringHelper.EqualsIgnoreCase(headerValue, "Chunked")) {
   				this.chunked = true;
   			}
   			break;
   		case 7:
   			try {
   				// The chunk size is hex, so "1a" gives 26. A size of 0 switches to raw mode and
   				// moves to stage 4, which sends credentials on the next delivery; a bad size
   				// throws 118.
   				this.contentLength = int.Parse(this.lineBuffer.ToText().Trim(), System.Globalization.NumberStyles.HexNumber);
   				this.bytesRead = 0;
   				if (this.contentLength == 0) {
   					this.Transport.SetEchoEnabled(false);
   					this.Transport.SetDelimiter(SecurityProvider.EmptyBytes);
   					this.proxyStage = 4;
   				} else {
   					this.proxyStage = 3;
   				}
   			} catch (System.Exception error) {
   				throw new PgpException(118, "Failed to parse trunked length: " + PgpException.GetMessage(error));
   			}
   			
   			break;
   		case 3:
   			// A fixed-length body triggers the credentials once bytesRead reaches contentLength. A
   			// chunked body adds 2 more while it is short of the chunk length, and returns to the
   			// chunk-size stage once it reaches it.
   			this.bytesRead = this.bytesRead + data.Length;
   			if (this.chunked || this.bytesRead >= this.contentLength) {
   				if (this.chunked) {
   					if (this.bytesRead < this.contentLength) {
   						this.bytesRead += 2;
   					} else {
   						this.proxyStage = 7;
   					}
   				} else {
   					this.proxyStage = 4;
   					this.SendDigestAuthorization();
   				}
   			}
   			
   			break;
   		// Stage 4 sends the credentials when any further data arrives.
   		case 4:
   			this.SendDigestAuthorization();
   			break;
   		// Status line of the authenticated CONNECT. Only a status starting with 2 completes the
   		// tunnel; any other disconnects and throws 118.
   		case 5:
   			line = this.lineBuffer.ToText();
   			firstSpace = line.IndexOf(" ", System.StringComparison.Ordinal);
   			secondSpace = line.IndexOf(" ", (firstSpace + 1), System.StringComparison.Ordinal);
   			statusCode = StringHelper.Substring(line, (firstSpace + 1), secondSpace);
   			reason = StringHelper.Substring(line, (secondSpace + 1));
   			if (statusCode[0] != '2') {
   				this.ChangtorleLixionState(false, false);
   				this.WriteTokenCode(118, this.responseBuffer.ToText());
   				string failure = "Firewall error after digest authentication. Expected a status code beginning with 2 but got: " + statusCode + " " + reason;
   				throw new PgpException(118, failure);
   			}
   			
   			this.lineBuffer.Clear();
   			this.proxyStage = 6;
   			this.Transport.SetEchoEnabled(this.savedSingleLineMode);
   			this.Transport.SetDelimiter(this.savedDelimiter);
   			this.OnTunnelEstablished();
   			break;
   		}
   		
   		this.lineBuffer.Clear();
   	}
   	/// <summary>
   	/// Builds the Proxy-Authorization value from the parsed challenge and the proxy credentials,
   	/// sends the second CONNECT, and sets stage 5 to wait for its status.
   	/// </summary>
   	private void SendDigestAuthorization() {
   		this.digestAuth.SetCredentials(this.firewall.GetUser(), this.firewall.GetPassword());
   		this.digestAuth.SetRequestInfo("CONNECT", this.firewall.GetBypassList(), SecurityProvider.EmptyBytes);
   		string authorization = this.digestAuth.BuildAuthorizationHeader();
   		string request = "CONNECT " + this.GetRemoteHost() + ":" + this.GetRemotePort().ToString() + " HTTP/1.0\r\nContent-Length: 0\r\nProxy-Connection: Keep-Alive\r\nPragma: no-cache\r\nProxy-Authorization: " + authorization + "\r\n" + this.GetUserAgentHeader() + "\r\n";
   		this.SendProxyBytes(StringHelper.GetBytes(request));
   		this.proxyStage = 5;
   	}
   	/// <summary>
   	/// Stages: 1 status line, 2 headers, 3 body bytes, 6 chunk-size line, 4 status after the
   	/// authenticated CONNECT, 5 skip headers until the blank line. Line-mode partial data is held
   	/// until the line completes.
   	/// </summary>
   	private void HandleNegotiateResponse(byte[] data, bool lineComplete) {
   		this.lineBuffer.Append(data);
   		if (!lineComplete && this.Transport.GetEchoEnabled()) {
   			return ;
   		}
   		
   		string line = "";
   		int firstSpace = 0;
   		int secondSpace = 0;
   		string statusCode = "";
   		string reason = "";
   		int status;
   		int stage = this.proxyStage;
   		string headerName, headerValue;
   		switch (stage) {
   		default:
   			return ;
   		case 1:
   			line = this.lineBuffer.ToText();
   			firstSpace = line.IndexOf(" ", System.StringComparison.Ordinal);
   			secondSpace = line.IndexOf(" ", (firstSpace + 1), System.StringComparison.Ordinal);
   			statusCode = StringHelper.Substring(line, (firstSpace + 1), secondSpace);
   			reason = StringHelper.Substring(line, (secondSpace + 1));
   			status = int.Parse(statusCode.Trim());
   			switch (status) {
   			case 401:
   			case 407:
   				break;
   			default:
   				if (statusCode[0] != '2') {
   					this.ChangtorleLixionState(false, false);
   					this.WriteTokenCode(118, line);
   					string message = "Firewall error while attempting NTLM authentication. Expected 401 or 407 but got: " + status.ToString() + " " + reason;
   					throw new PgpException(118, message);
   				}
   				break;
   			}
   			
   			this.lineBuffer.Clear();
   			// A 2xx at this point needs no authentication, so the client skips straight to
   			// consuming the remaining headers.
   			this.proxyStage = ((statusCode[0] == '2')?5:2);
   			break;
   		case 2:
   			line = this.lineBuffer.ToText();
   			headerName = HeaderBlock.ExtractName(line);
   			headerValue = HeaderBlock.ExtractValue(line);
   			if (StringHelper.EqualsIgnoreCase(headerName, "Content-Length")) {
   				this.contentLength = int.Parse(headerValue.Trim());
   				this.bytesRead = 0;
   			} else if (StringHelper.EqualsIgnoreCase(headerName, "Proxy-Authenticate")) {
   				string scheme = this.GetNegotiateSchemeName();
   				// The challenge is the text after the scheme name and a space. For example, "NTLM
   				// TlRM…" is taken from index 5. The scheme name itself is not compared, and a
   				// value no longer than the name plus one character is ignored.
   				if (headerValue.Length > scheme.Length + 1) {
   					this.responseBuffer.SetContent(StringHelper.Substring(headerValue, (scheme.Length + 1)));
   				}
   			} else if (StringHelper.EqualsIgnoreCase(headerName, "Transfer-Encoding") && headerValue.Length > 0 && StringHelper.EqualsIgnoreCase(headerValue, "Chunked")) {
   				this.chunked = true;
   			}
   			
   			// A blank line ends the headers. The client reads a chunk-size line (stage 6), or the
   			// body in raw mode (stage 3).
   			if (lineComplete && data.Length == 0) {
   				this.proxyStage = ((this.chunked)?6:3);
   				if (this.proxyStage == 3) {
   					this.Transport.SetDelimiter(SecurityProvider.EmptyBytes);
   					this.Transport.SetEchoEnabled(false);
   				}
   			}
   			
   			this.lineBuffer.Clear();
   			// With no body, the next token is sent at once.
   			if (this.proxyStage == 3 && this.contentLength == 0) {
   				this.ContinueNegotiateAuthorization();
   			}
   			
   			break;
   		case 3:
   			this.ContinueNegotiateAuthorization();
   			break;
   		case 6:
   			// A non-empty line gives the hex chunk length and switches to raw body reading; blank
   			// lines are skipped. A final "0" leads to stage 3 with length 0, and the next delivery
   			// sends the token.
   			if (this.lineBuffer.GetLength() > 0) {
   				this.contentLength = int.Parse(this.lineBuffer.ToText().Trim(), System.Globalization.NumberStyles.HexNumber);
   				this.bytesRead = 0;
   				this.proxyStage = 3;
   				this.Transport.SetDelimiter(SecurityProvider.EmptyBytes);
   				this.Transport.SetEchoEnabled(false);
   			}
   			
   			this.lineBuffer.Clear();
   			break;
   		case 4:
   			line = this.lineBuffer.ToText();
   			firstSpace = line.IndexOf(" ", System.StringComparison.Ordinal);
   			secondSpace = line.IndexOf(" ", (firstSpace + 1), System.StringComparison.Ordinal);
   			statusCode = StringHelper.Substring(line, (firstSpace + 1), secondSpace);
   			reason = StringHelper.Substring(line, (secondSpace + 1));
   			// Only a status starting with 2 is accepted; anything else disconnects and throws 118.
   			if (statusCode[0] != '2') {
   				this.ChangtorleLixionState(false, false);
   				this.WriteTokenCode(118, this.responseBuffer.ToText());
   				string failure = "Firewall error after NTLM authentication. Expected a status code beginning with 2 but got: " + statusCode + " " + reason;
   				throw new PgpException(118, failure);
   			}
   			
   			this.lineBuffer.Clear();
   			this.proxyStage = 5;
   			break;
   		case 5:
   			this.lineBuffer.Clear();
   			// The blank line after the final headers restores the caller's line settings and
   			// completes the tunnel.
   			if (lineComplete && data.Length == 0) {
   				this.Transport.SetEchoEnabled(this.savedSingleLineMode);
   				this.Transport.SetDelimiter(this.savedDelimiter);
   				this.OnTunnelEstablished();
   			}
   			break;
   		}
   	}
   	/// <summary>
   	/// Counts the body bytes collected in lineBuffer. Once the announced length is reached, line
   	/// mode with CRLF comes back on. A chunked reply with a nonzero chunk then reads the next size
   	/// line; otherwise the challenge in responseBuffer produces the next token, which is sent in a
   	/// new CONNECT, and the client waits at stage 4.
   	/// </summary>
   	private void ContinueNegotiateAuthorization() {
   		this.bytesRead += this.lineBuffer.GetLength();
   		this.lineBuffer.Clear();
   		if (this.bytesRead >= this.contentLength) {
   			this.Transport.SetDelimiter(SecurityProvider.CrLfBytes);
   			this.Transport.SetEchoEnabled(true);
   			if (this.chunked && this.contentLength > 0) {
   				this.proxyStage = 6;
   			} else {
   				string token = this.BuildAuthToken(this.GetNegotiateSchemeName(), this.firewall.GetUser(), this.firewall.GetPassword(), this.GetRemoteHost(), this.responseBuffer.ToText());
   				string request = "CONNECT " + this.GetRemoteHost() + ":" + this.GetRemotePort().ToString() + " HTTP/1.0\r\nProxy-Authorization: " + this.GetNegotiateSchemeName() + " " + token + "\r\nProxy-Connection: Keep-Alive\r\n" + this.GetUserAgentHeader() + "\r\n";
   				this.SendProxyBytes(StringHelper.GetBytes(request));
   				this.chunked = false;
   				this.bytesRead = this.contentLength = 0;
   				this.proxyStage = 4;
   			}
   		}
   	}
   	/// <summary>
   	/// SOCKS4 carries only an IPv4 address. A name is first resolved, and a resolution failure
   	/// throws 118.
   	/// </summary>
   	private void SendSocks4Request() {
   		byte[] address = this.EncodeSocksAddress(this.remoteHost);
   		if (address[0] != 1) {
   			try {
   				this.remoteHost = DictionaryHelper.ResolveAddress(this.remoteHost, this.GetUseIPv6());
   				address = this.EncodeSocksAddress(this.remoteHost);
   			} catch (System.Exception) {
   				throw new PgpException(118, "Firewall error. Only resolved ip addresses are accepted.");
   			}
   		}
   		
   		byte[] user = StringHelper.GetBytes(this.firewall.GetUser());
   		// Layout: version 4, command 1 (connect), port high and low bytes, four address bytes, the
   		// user id, and a terminating zero. For example, user "bob" gives 12 bytes.
   		byte[] request = new byte[user.Length + 9];
   		request[0] = 4;
   		request[1] = 1;
   		request[2] = (byte) (this.remotePort >> 8);
   		request[3] = (byte) (this.remotePort & 255);
   		SystemUtils.CopyElements(address, 1, request, 4, 4);
   		SystemUtils.CopyElements(user, 0, request, 8, user.Length);
   		request[request.Length - 1] = 0;
   		this.SendProxyBytes(request);
   	}
   	/// <summary>
   	/// The reply has a fixed length, so the transport's buffer limit of 8 delivers it whole. Only
   	/// the second byte is checked.
   	/// </summary>
   	private void HandleSocks4Response(byte[] data, bool lineComplete) {
   		if (data[1] == 90) {
   			this.OnTunnelEstablished();
   		} else {
   			string reason;
   			try {
   				reason = ((int) data[1]).ToString() + ": " + Socks4ErrorMessages[data[1] - 90];
   			} catch (System.Exception) {
   				reason = ((int) data[1]).ToString() + ": <not known>";
   			}
   			
   			throw new PgpException(118, "Firewall error. " + reason + ".");
   		}
   	}
   	private void SendSocks4aRequest() {
   		byte[] user = StringHelper.GetBytes(this.firewall.GetUser());
   		byte[] host = StringHelper.GetBytes(this.remoteHost);
   		int hostLength = host.Length;
   		byte[] request = new byte[8 + user.Length + 1 + hostLength + 1];
   		request[0] = 4;
   		request[1] = 1;
   		request[2] = (byte) (this.remotePort >> 8);
   		request[3] = (byte) (this.remotePort & 255);
   		request[4] = request[5] = request[6] = 0;
   		request[7] = 1;
   		SystemUtils.CopyElements(user, 0, request, 8, user.Length);
   		request[8 + user.Length] = 0;
   		SystemUtils.CopyElements(host, 0, request, 9 + user.Length, hostLength);
   		request[request.Length - 1] = 0;
   		this.SendProxyBytes(request);
   	}
   	/// <summary>
   	/// Offers two methods: 0 (no authentication) and 2 (user name and password).
   	/// HandleSocks5Response follows whichever one the proxy picks.
   	/// </summary>
   	private void SendSocks5Greeting() {
   		byte[] greeting = new byte[4];
   		greeting[0] = 5;
   		greeting[1] = 2;
   		greeting[2] = 0;
   		greeting[3] = 2;
   		this.SendProxyBytes(greeting);
   	}
   	/// <summary>
   	/// Username/password sub-negotiation: version 1, then length-prefixed user and password. Each
   	/// length goes into one byte.
   	/// </summary>
   	private void SendSocks5Credentials() {
   		byte[] user = StringHelper.GetBytes(this.firewall.GetUser());
   		byte[] password = StringHelper.GetBytes(this.firewall.GetPassword());
   		byte[] request = new byte[3 + user.Length + password.Length];
   		request[0] = 1;
   		request[1] = (byte) user.Length;
   		SystemUtils.CopyElements(user, 0, request, 2, user.Length);
   		request[2 + user.Length] = (byte) password.Length;
   		SystemUtils.CopyElements(password, 0, request, 3 + user.Length, password.Length);
   		this.SendProxyBytes(request);
   	}
   	private byte[] EncodeSocksAddress(string host) {
   		PathQuery parts = new PathQuery(host, ".");
   		byte[] address = new byte[5];
   		address[0] = 1;
   		int index = 1;
   		while (parts.HasMoreTokens()) {
   			try {
   				if (index > 4) {
   					index = 6;
   					break;
   				}
   				
   				address[index++] = (byte) int.Parse(parts.NextToken().Trim());
   			} catch (System.FormatException) {
   				index = 6;
   			}
   		}
   		
   		if (index == 1 || index == 6) {
   			byte hostLength = (byte) host.Length;
   			address = new byte[hostLength + 2];
   			address[0] = 3;
   			address[1] = hostLength;
   			SystemUtils.CopyElements(StringHelper.GetBytes(host), 0, address, 2, hostLength);
   		}
   		
   		return address;
   	}
   	/// <summary>
   	/// socksAddress starts as null, so a CONNECT reply completes the tunnel directly. A BIND first
   	/// clears the local and remote endpoints so the two replies can fill them.
   	/// </summary>
   	private void SendSocks5Command() {
   		this.socksAddress = null;
   		// A limit of 5 makes the next callback carry the version, reply, reserved and address-type
   		// bytes plus the first address byte, which decides how much is left to read.
   		this.Transport.SetBufferLimit(5);
   		if (this.firewallListener) {
   			this.localHost = "";
   			this.boundPort = 0;
   			this.remoteHost = "";
   			this.remotePort = 0;
   			this.SendSocks5Bind();
   		} else {
   			this.SendSocks5Connect();
   		}
   	}
   	/// <summary>
   	/// Layout: version 5, command 1 (connect), reserved 0, the encoded address, then the port high
   	/// and low bytes. An IPv4 target gives 10 bytes.
   	/// </summary>
   	private void SendSocks5Connect() {
   		byte[] address = this.EncodeSocksAddress(this.remoteHost);
   		int length = address.Length;
   		byte[] request = new byte[length + 5];
   		request[0] = 5;
   		request[1] = 1;
   		request[2] = 0;
   		SystemUtils.CopyElements(address, 0, request, 3, length);
   		request[3 + length] = (byte) (this.remotePort >> 8);
   		request[4 + length] = (byte) (this.remotePort & 255);
   		this.SendProxyBytes(request);
   	}
   	/// <summary>
   	/// A BIND with an empty address and port 0.
   	/// </summary>
   	private void SendSocks5Bind() {
   		byte[] address = this.EncodeSocksAddress("");
   		int length = address.Length;
   		byte[] request = new byte[length + 5];
   		request[0] = 5;
   		request[1] = 2;
   		request[2] = 0;
   		SystemUtils.CopyElements(address, 0, request, 3, length);
   		request[3 + length] = 0;
   		request[4 + length] = 0;
   		this.SendProxyBytes(request);
   	}
   	/// <summary>
   	/// Works out how many bytes remain after the first address byte. IPv4 needs 3 more plus 2 port
   	/// bytes, so 5. A domain needs its length byte's value plus 2. IPv6 needs 15 plus 2, so 17. Any
   	/// other type throws 118.
   	/// </summary>
   	private void ReadSocks5AddressHeader(byte addressType, byte firstByte) {
   		int remaining;
   		string prefix;
   		switch (addressType) {
   		case 1:
   			prefix = ((int) firstByte & 255) + ".";
   			remaining = 5;
   			break;
   		case 3:
   			prefix = "";
   			remaining = (byte) (firstByte + 2);
   			break;
   		case 4:
   			prefix = StringHelper.ByteToHex(firstByte) + ":";
   			remaining = 17;
   			break;
   		default:
   			throw new PgpException(118, "Firewall error. " + StringHelper.ToAsciiString(this.statusLine) + ".");
   		}
   		
   		if (this.firewallListener) {
   			this.socksAddress = prefix;
   		}
   		
   		this.proxyStage = 4;
   		this.Transport.SetBufferLimit(remaining);
   	}
   	/// <summary>
   	/// Without a BIND, the tunnel completes here. For a BIND, the address text is finished and the
   	/// port read from the last two bytes. The first reply fills localHost and boundPort and waits
   	/// for the second at stage 3; the second fills remoteHost and remotePort and completes the
   	/// tunnel.
   	/// </summary>
   	private void ReadSocks5Address(byte[] data) {
   		if (this.socksAddress == null) {
   			this.OnTunnelEstablished();
   			return ;
   		}
   		
   		int port;
   		try {
   			int portIndex;
   			if (this.socksAddress.EndsWith(".", System.StringComparison.Ordinal)) {
   				portIndex = 3;
   				this.socksAddress = this.socksAddress + ((int) data[0] & 255) + "." + ((int) data[1] & 255) + "." + ((int) data[2] & 255);
   			} else if (this.socksAddress.Length == 0) {
   				portIndex = data.Length - 2;
   				this.socksAddress = StringHelper.ToText(data, 0, portIndex);
   			} else {
   				portIndex = 0;
   				// For IPv6, each of the 15 remaining address bytes is added as hex with colons
   				// between them, and the port starts at index 15.
   				for (; portIndex < 15; portIndex++) {
   					this.socksAddress += StringHelper.ByteToHex(data[portIndex]);
   					if (portIndex < 14) {
   						this.socksAddress += ":";
   					}
   				}
   			}
   			
   			port = ((int) data[portIndex] & 255) << 8 | (int) data[portIndex + 1] & 255;
   		} catch (System.Exception) {
   			throw new PgpException(118, "Firewall error. " + StringHelper.ToAsciiString(this.statusLine) + ".");
   		}
   		
   		if (this.localHost.Length == 0) {
   			this.localHost = this.socksAddress;
   			this.boundPort = port;
   			this.proxyStage = 3;
   		} else {
   			this.remoteHost = this.socksAddress;
   			this.remotePort = port;
   			this.OnTunnelEstablished();
   		}
   		
   		this.socksAddress = null;
   	}
   	/// <summary>
   	/// Stage 1 reads the chosen method: 2 sends credentials, 0 sends the command, and anything else
   	/// throws 118. Stage 2 accepts only status 0. Stage 3 checks the reply code before reading the
   	/// address head, and stage 4 reads the address tail.
   	/// </summary>
   	private void HandleSocks5Response(byte[] data, bool lineComplete) {
   		int stage = this.proxyStage;
   		switch (stage) {
   		default:
   			return ;
   		case 1:
   			if (data[1] == 2) {
   				this.proxyStage = 2;
   				this.SendSocks5Credentials();
   				return ;
   			}
   			
   			if (data[1] == 0) {
   				this.proxyStage = 3;
   				this.SendSocks5Command();
   				return ;
   			}
   			
   			if (data[1] == 255) {
   				this.proxyStage = 0;
   				throw new PgpException(118, "Firewall error. Authentication method not accepted by server.");
   			}
   			
   			throw new PgpException(118, "Firewall error. Authentication method not accepted by server.");
   		case 2:
   			if (data[1] == 0) {
   				this.proxyStage = 3;
   				this.SendSocks5Command();
   			} else {
   				throw new PgpException(118, "Firewall error. User " + this.firewall.GetUser() + " not accepted.");
   			}
   			
   			break;
   		case 3:
   			if (data[1] == 0) {
   				this.ReadSocks5AddressHeader(data[3], data[4]);
   			} else {
   				string reason;
   				try {
   					reason = ((int) data[1]).ToString() + ": " + Socks5ErrorMessages[(int) data[1]];
   				} catch (System.Exception) {
   					reason = ((int) data[1]).ToString() + ": Unassigned";
   				}
   				
   				throw new PgpException(118, "Firewall error." + reason + ".");
   			}
   			
   			break;
   		case 4:
   			this.ReadSocks5Address(data);
   			break;
   		}
   	}
   	/// <summary>
   	/// Applies the caller's delimiter, line limit and line mode, which the proxy handshake had
   	/// replaced.
   	/// </summary>
   	private void RestoreReceiveSettings() {
   		this.Transport.SetDelimiter(this.rawSocketData);
   		this.Transport.SetBufferLimit(this.maxLineLength);
   		this.Transport.SetEchoEnabled(this.singleLineMode);
   	}
   	protected internal virtual void OnListening(object listener) {
   	}
   	/// <summary>
   	/// With a non-null error, this reports a failed connect. With null it runs right after the TCP
   	/// connection opens: a direct connection completes at once, and a proxied one saves the line
   	/// settings and sends the first request for its proxy type.
   	/// </summary>
   	internal void OnRemoteHostDisconnected(PgpException error) {
   		if (error != null) {
   			this.FirtorleLixionStatus("Remote host disconnected.", error);
   			this.SetLastException(error);
   			this.ReportConnectionResult(error);
   			return ;
   		}
   		
   		this.UpdateDelayClock();
   		base.OpenRecordFile();
   		try {
   			if (this.firewall == null || this.firewall.GetFirewallType() == 0 || !this.firewall.IsEnabled()) {
   				this.OnTunnelEstablished();
   			} else {
   				// Saved before any proxy type changes them, so the tunnel's end can restore them.
   				this.savedSingleLineMode = this.Transport.GetEchoEnabled();
   				this.savedDelimiter = this.Transport.GetDelimiter();
   				this.Transport.SetEchoEnabled(false);
   				switch (this.firewall.GetFirewallType()) {
   				case 1:
   					this.Transport.SetDelimiter(SecurityProvider.LineFeedBytes);
   					this.responseBuffer.Clear();
   					this.statusLine = null;
   					this.SendHttpConnect();
   					break;
   				case 8:
   					this.Transport.SetEchoEnabled(true);
   					this.responseBuffer.Clear();
   					this.statusLine = null;
   					this.digestAuth.ResetAll();
   					this.SendDigestConnect();
   					break;
   				case 4:
   				case 5:
   					this.Transport.SetEchoEnabled(true);
   					this.responseBuffer.Clear();
   					this.statusLine = null;
   					this.SendNegotiattorleLix();
   					break;
   				case 2:
   					this.Transport.SetDelimiter(SecurityProvider.EmptyBytes);
   					// SOCKS4 replies have a fixed length of 8 bytes, so they are read raw with
   					// that limit.
   					this.Transport.SetBufferLimit(8);
   					this.SendSocks4Request();
   					break;
   				case 10:
   					this.Transport.SetDelimiter(SecurityProvider.EmptyBytes);
   					this.Transport.SetBufferLimit(8);
   					this.SendSocks4aRequest();
   					break;
   				case 3:
   					this.proxyStage = 1;
   					this.Transport.SetDelimiter(SecurityProvider.EmptyBytes);
   					// The SOCKS5 method reply has 2 bytes.
   					this.Transport.SetBufferLimit(2);
   					this.SendSocks5Greeting();
   					break;
   				}
   			}
   		} catch (PgpException failure) {
   			// A failure is recorded. In blocking mode, setting state 0 releases the waiting
   			// connect, and the socket is closed with its errors ignored.
   			this.SetLastException(failure);
   			if (this.connectMode == 1) {
   				this.connectionState = 0;
   			}
   			
   			try {
   				this.Transport.ConnectOrDisconnect(false, false);
   			} catch (PgpException) {
   			}
   		}
   	}
   	/// <summary>
   	/// Once connected, this fills a waiting Log receive or feeds messageSink, then raises the data
   	/// event, possibly through chunk regrouping. Before that, data goes to the handshake handler
   	/// for the proxy type.
   	/// </summary>
   	internal void OnSocketData(byte[] data, bool lineComplete) {
   		// After an error has been recorded, all further data is dropped.
   		if (((SecurityProvider) this).LastError != null) {
   			return ;
   		}
   		
   		if (this.connectionState == 2) {
   			if (this.receivedText == null) {
   				// With ReduceMemoryAllocation, only the first ReceivedLength bytes of the buffer
   				// are valid.
   				this.lineBuffer.WriteRange(data, 0, this.ReduceMemoryAllocation?this.ReceivedLength:data.Length);
   				// The receive ends on a complete line, or once the buffer holds at least
   				// receiveCount bytes. Processing is then paused and the lock committed to wake
   				// Log.
   				if (lineComplete || (this.receiveCount > 0 && this.lineBuffer.GetLength() >= this.receiveCount)) {
   					if (this.receiveEncoding == null) {
   						this.receivedText = this.lineBuffer.ToText();
   					} else {
   						this.receivedText = StringHelper.Decode(this.lineBuffer.ToByteArray(), this.receiveEncoding);
   					}
   					
   					this.lineBuffer.Clear();
   					this.SetSendEnabled(false);
   					DictionaryHelper.Commit(base.SyncLock);
   				}
   			} else {
   				try {
   					if (this.messageSink != null) {
   						this.messageSink.bJ(data, 0, this.ReduceMemoryAllocation?this.ReceivedLength:data.Length);
   					}
   				} catch (System.Exception error) {
   					this.SetLastException(error);
   				}
   			}
   			
   			if (this.receiveChunkSize > 0) {
   				this.DeliverBuffered(data, 0, this.ReduceMemoryAllocation?this.ReceivedLength:data.Length, lineComplete);
   			} else {
   				this.OnDataReceived(data, lineComplete);
   			}
   			
   			return ;
   		}
   		
   		try {
   			// Without a proxy, data can come before ReportConnectionResult marks the client
   			// connected. The loop waits in 100 ms steps and resends the data once connected, and
   			// gives up if the socket is replaced or a disconnect starts.
   			if (this.firewall == null || this.firewall.GetFirewallType() == 0 || !this.firewall.IsEnabled()) {
   				object socket = this.Transport.GetSocket();
   				while (socket == this.Transport.GetSocket() && this.connectionState != 3) {
   					DictionaryHelper.Wait(base.SyncLock, 100);
   					if (this.connectionState == 2) {
   						this.OnSocketData(data, lineComplete);
   						break;
   					}
   				}
   			} else {
   				// HTTP tunnel replies are passed to the raw event inside HandleHttpTunnelResponse,
   				// minus a trailing CR; the other types pass them here first.
   				if (this.firewall.GetFirewallType() != 1) {
   					this.OnRawReceived(data);
   				}
   				
   				switch (this.firewall.GetFirewallType()) {
   				case 1:
   					this.HandleHttpTunnelResponse(data, lineComplete);
   					break;
   				case 8:
   					this.HandleDigestResponse(data, lineComplete);
   					break;
   				case 4:
   				case 5:
   					this.HandleNegotiateResponse(data, lineComplete);
   					break;
   				case 2:
   				case 10:
   					this.HandleSocks4Response(data, lineComplete);
   					break;
   				case 3:
   					this.HandleSocks5Response(data, lineComplete);
   					break;
   				}
   			}
   		} catch (PgpException failure) {
   			this.SetLastException(failure);
   			if (this.connectMode == 1) {
   				this.connectionState = 0;
   			}
   			
   			try {
   				this.Transport.ConnectOrDisconnect(false, false);
   			} catch (PgpException) {
   			}
   		}
   	}
   	protected internal virtual void OnRawReceived(byte[] data) {
   	}
   	/// <summary>
   	/// A close while connecting reports a connect failure, using the recorded error or 32000. A
   	/// close after connecting reports a disconnection. A close while already disconnected raises
   	/// neither.
   	/// </summary>
   	internal void OnSocketClosed(PgpException error) {
   		if (error != null) {
   			this.SetLastException(error);
   		}
   		
   		this.CloseRecordFile();
   		this.sslState = 0;
   		if (this.connectionState == 1) {
   			this.ReportConnectionResult((((SecurityProvider) this).LastError == null)?new PgpException(32000, "Could not establish connection."):((SecurityProvider) this).LastError);
   		} else if (this.connectionState != 0) {
   			this.ReportDisconnection(((SecurityProvider) this).LastError);
   		}
   		
   		if (this.firewall != null) {
   			this.firewall.SetConnected(false);
   		}
   	}
   	/// <summary>
   	/// Socket errors are reported only while connected; during a connect they end up in the connect
   	/// result.
   	/// </summary>
   	internal void OnSocketError(PgpException error) {
   		if (this.connectionState == 2) {
   			this.ReportError(error);
   		}
   	}
   	/// <summary>
   	/// Implicit mode waits until TLS is established (sslState 3) before marking the client secure.
   	/// </summary>
   	internal void OnReadyToSend() {
   		bool ready = (this.connectionState == 2);
   		if (this.connectionMode == 1) {
   			ready = (this.sslState == 3);
   		}
   		
   		if (ready) {
   			this.MarkSecure();
   		}
   	}
   	internal void ClearSecureFlag() {
   		this.isSecure = false;
   	}
   	/// <summary>
   	/// Builds a TlsConnection from the stored TLS settings and attaches it to the transport as a
   	/// filter. With a positive timeout, it waits until the handshake sets sslState to 3 or the
   	/// connection state changes, then throws the TLS error or 32000 if the client was disconnected.
   	/// With timeout 0 it returns right after attaching, and it always returns true.
   	/// </summary>
   	private bool NegotiateSsl(int timeout) {
   		lock (base.SyncLock) {
   			bool internalProvider = ((SecurityProvider) this).IsReady();
   			try {
   				this.negotiatingSsl = true;
   				IConnectionState connection = null;
   				connection = new TlsConnection(this.sslClientMode, this.GetSslSecurityFlags());
   				((TlsConnection) connection).SetUseExtendedMasterSecret(this.allowPlatformAes);
   				((TlsConnection) connection).SetDefaultCipherSuites(this.tls12SignatureAlgorithms);
   				((TlsConnection) connection).SetSupportedGroups(this.tls12SupportedGroups);
   				((TlsConnection) connection).SetTls13SignatureAlgorithms(this.tls13SignatureAlgorithms);
   				((TlsConnection) connection).SetTls13NamedGroups(this.tls13SupportedGroups);
   				((TlsConnection) connection).SetKeyShareGroups(this.tls13KeyShareGroups);
   				((TlsConnection) connection).SetApplicationProtocols(this.alpnExtension);
   				((TlsConnection) connection).SetCustomExtensions(this.sslExtensions);
   				((TlsConnection) connection).SetAllowWeakKeys(this.allowWeakDhKeys);
   				((TlsConnection) connection).SetDhKeySize(this.DhKeySize);
   				((TlsConnection) connection).SetCertificateStore(this.caCertFilePaths);
   				((TlsConnection) connection).SetLogPackets(this.logSslPackets);
   				((TlsConnection) connection).SetLocalCertificateSubject(this.caCerts);
   				((TlsConnection) connection).SetCheckCrl(this.checkCrl);
   				((TlsConnection) connection).SetCrlPath(this.serverCaCerts);
   				// Only a cached session object is offered for resumption.
   				if (this.sslSession != null && !(this.sslSession is CacheEntry)) {
   					this.sslSession = null;
   				}
   				
   				this.ForwardMessage("Using internal security API.");
   				// The cipher list is checked before the filter is attached, so a bad name fails
   				// without touching the transport.
   				SecureTcpClient.ValidateCipherSuites(internalProvider, this.SslAlgorithmList);
   				connection.SetCallbacks(this);
   				connection.SetLocalCertificate(this.serverCertificate);
   				connection.SetRequireClientCertificate(this.IsActive());
   				connection.SetSession(this.sslSession);
   				connection.SetSessionStore(this.certificateCache);
   				connection.SetProtocolFlags(this.SslEnabledProtocols);
   				// The server name is the proxy principal or the remote host in client mode, and
   				// the local host in server mode.
   				connection.SetServerName(this.sslClientMode?((StringHelper.IsEmpty(this.proxyPrincipal))?this.GetRemoteHost():this.proxyPrincipal):this.GetLocalHost());
   				connection.SetAllowSessionResumption(this.reuseSslSession);
   				connection.SetKeepReadingCertificates(internalProvider?this.includeCertChainInternal:this.includeCertChain);
   				connection.SetPeerHostPattern(this.SslAlgorithmList);
   				connection.SetAllowRenegotiation(this.sslEnableRenegotiation);
   				connection.SetCrlPath(this.serverCaCerts);
   				this.Transport.AttachFilter(connection);
   				if (timeout > 0) {
   					// For example, a timeout of 20 gives a deadline 20000 ms ahead, and each wait
   					// is given the time left.
   					long deadline = SystemUtils.GetUnixTimeMillis() + timeout * 1000;
   					int startState = this.connectionState;
   					while (this.sslState != 3 && this.connectionState == startState) {
   						this.WaitForTimeout((int) (deadline - SystemUtils.GetUnixTimeMillis()));
   					}
   					
   					if (this.connectionState == 0) {
   						TlsConnection tls = (TlsConnection) connection;
   						if (tls.LastError != null) {
   							throw tls.LastError;
   						}
   						
   						throw new PgpException(32000, "Remote host disconnected during SSL negotiation.");
   					}
   					
   					this.negotiatedProtocol = ((TlsConnection) connection).GetNegotiatedProtocol();
   				}
   				
   				return true;
   			} finally {
   				this.negotiatingSsl = false;
   			}
   		}
   	}
   	/// <summary>
   	/// "*" (trimmed, case-insensitive) accepts every suite. Otherwise the list is split on ";", and
   	/// only with the internal provider must each name map to a suite id above 0; an unknown name
   	/// throws 202.
   	/// </summary>
   	public static void ValidateCipherSuites(bool internalProvider, string suiteList) {
   		if (StringHelper.EqualsIgnoreCase(suiteList.Trim(), "*")) {
   			return ;
   		}
   		
   		string[] suites = StringHelper.Tokenize(suiteList, ";", true);
   		for (int index = 0; index < suites.Length; index++) {
   			bool valid = true;
   			if (internalProvider) {
   				valid = CipherSuite.FindSuiteId(suites[index], SecurityProvider.FipsCompliantEnabled) > 0;
   			}
   			
   			if (!valid) {
   				throw new PgpException(202, "Invalid SSLEnabledCipherSuites Value: " + suites[index] + ".");
   			}
   		}
   	}
   	/// <summary>
   	/// Raises a firewall status event first when a proxy was used, then the remote host event, then
   	/// completes the connection.
   	/// </summary>
   	private void OnTunnelEstablished() {
   		this.UpdateDelayClock();
   		if (this.IsFirewallHttpProxy()) {
   			this.FirtorleLixionStatus("Firewall connection complete.", null);
   		}
   		
   		this.FirtorleLixionStatus("Remote host connection complete.", null);
   		this.ComplettorleLixion();
   	}
   	/// <summary>
   	/// Processing is paused while TLS is decided. Mode 1 negotiates now. Mode 2 negotiates only
   	/// once sslState is 2; at state 1 it switches to CRLF lines, turns processing back on and
   	/// returns without reporting. Mode 3 and any other value skip TLS.
   	/// </summary>
   	private void ComplettorleLixion() {
   		try {
   			this.Transport.SetAutoProcess(false);
   			bool completed = true;
   			// TLS gets the running clock's TimeoutSeconds, or 20 seconds without one, and a
   			// positive connectionTimeout overrides both.
   			int timeout = (base.TimeoutStart != 0L)?base.TimeoutSeconds:20;
   			if (this.GetConnectionTimeout() > 0) {
   				timeout = this.GetConnectionTimeout();
   			}
   			
   			switch (this.activtorleLixionMode) {
   			case 1:
   				completed = this.NegotiateSsl(timeout);
   				break;
   			case 2:
   				switch (this.sslState) {
   				case 1:
   					this.sslState = 2;
   					this.Transport.SetDelimiter(SecurityProvider.CrLfBytes);
   					this.Transport.SetAutoProcess(true);
   					return ;
   				case 2:
   					completed = this.NegotiateSsl(timeout);
   					break;
   				}
   				break;
   			case 3:
   				break;
   			}
   			
   			// On completion the caller's receive settings are restored, success is reported,
   			// processing follows sendEnabled, and the commit wakes a blocking connect.
   			if (completed) {
   				this.RestoreReceiveSettings();
   				this.ReportConnectionResult(null);
   				this.Transport.SetAutoProcess(this.sendEnabled);
   				DictionaryHelper.Commit(base.SyncLock);
   			}
   		} catch (System.Exception error) {
   			// Any failure is reported as the connect result and the socket is closed, with close
   			// errors ignored.
   			this.SetLastException(error);
   			this.ReportConnectionResult(this.GetLastError());
   			try {
   				this.Transport.ConnectOrDisconnect(false, false);
   			} catch (PgpException) {
   			}
   		}
   	}
   	/// <summary>
   	/// Commits the lock so the active thread can run the queued callback, then waits in 20 ms steps
   	/// until the queue is idle or an error has been recorded.
   	/// </summary>
   	protected internal virtual void WaitForEvents() {
   		DictionaryHelper.Commit(base.SyncLock);
   		while (((SecurityProvider) this).LastError == null && !this.deferred.IsIdle()) {
   			DictionaryHelper.Wait(base.SyncLock, 20);
   		}
   	}
   	/// <summary>
   	/// Appends the new bytes, then emits full chunks of receiveChunkSize with lineComplete false. A
   	/// size of 0 emits everything buffered in one event carrying the caller's lineComplete. With
   	/// ReduceMemoryAllocation, ReceivedLength is set to each emitted length.
   	/// </summary>
   	private void DeliverBuffered(byte[] data, int offset, int length, bool lineComplete) {
   		this.delivering = true;
   		try {
   			if (data != null && length > 0) {
   				this.chunkBuffer.Append(data, offset, offset + length);
   			}
   			
   			while (this.chunkBuffer.GetLength() >= this.receiveChunkSize && this.chunkBuffer.GetLength() > 0) {
   				if (this.receiveChunkSize > 0) {
   					byte[] chunk = this.chunkBuffer.Slice(0, this.receiveChunkSize);
   					this.chunkBuffer = this.chunkBuffer.Remove(0, this.receiveChunkSize);
   					if (this.ReduceMemoryAllocation) {
   						this.ReceivedLength = chunk.Length;
   					}
   					
   					this.OnDataReceived(chunk, false);
   				} else {
   					data = this.chunkBuffer.ToByteArray();
   					this.chunkBuffer.Clear();
   					if (this.ReduceMemoryAllocation) {
   						this.ReceivedLength = data.Length;
   					}
   					
   					this.OnDataReceived(data, lineComplete);
   				}
   			}
   		} finally {
   			this.delivering = false;
   		}
   	}
   	/// <summary>
   	/// Disconnects without waiting, ignoring errors, then raises the interrupt.
   	/// </summary>
   	public override void Interrupt() {
   		lock (base.SyncLock) {
   			try {
   				this.ChangtorleLixionState(false, false);
   			} catch (PgpException) {
   			}
   			
   			this.RaiseInterrupt();
   		}
   	}
   	internal void LogSecurityMessage(string message) {
   		this.ForwardMessage(message);
   	}
   	public virtual void SwitchPort() {
   	}
   	/// <summary>
   	/// Off the active thread, the message is queued and this thread waits until it has run. On the
   	/// active thread it goes straight to baseWriter, if any.
   	/// </summary>
   	public virtual void ForwardMessage(string message) {
   		if (base.ActiveThread != null && (object) DictionaryHelper.CurrentThread() != (object) base.ActiveThread) {
   			this.deferred.QueueMe(message);
   			this.WaitForEvents();
   		} else if (this.baseWriter != null) {
   			this.baseWriter.ForwardMessage(message);
   		}
   	}
   	internal void ForwardCertificate(byte[] certificate, string subject, string issuer, string status, bool[] accept) {
   		this.ForwardBlob(certificate, subject, issuer, status, accept);
   	}
   	/// <summary>
   	/// Certificate check. acceptAnyServerCert accepts outright. Otherwise, if accept[0] is still
   	/// false, a trusted key, then a CA key, accepts when it equals the wildcard label or the
   	/// received key; empty keys are skipped. The received certificate becomes the peer certificate,
   	/// and baseWriter can still change accept[0].
   	/// </summary>
   	public virtual void ForwardBlob(byte[] certificate, string subject, string issuer, string status, bool[] accept) {
   		if (base.ActiveThread != null && (object) DictionaryHelper.CurrentThread() != (object) base.ActiveThread) {
   			this.deferred.QueueFile(certificate, subject, issuer, status, accept);
   			this.WaitForEvents();
   		} else {
   			CertificateManager2 trusted = this.GetTrustedCertificate();
   			CertificateManager2 received = new CertificateManager2(certificate);
   			if (this.acceptAnyServerCert) {
   				accept[0] = true;
   			} else if (trusted != null) {
   				byte[] trustedKey = trusted.GetKeyBytes();
   				if (!accept[0] && trustedKey.Length != 0) {
   					if (StringHelper.BytesEqual(trustedKey, TlsUtilities.WildcardLabel)) {
   						accept[0] = true;
   					} else {
   						accept[0] = StringHelper.BytesEqual(trustedKey, received.GetKeyBytes());
   					}
   				}
   			}
   			
   			if (!accept[0] && this.caCertificate != null) {
   				byte[] caKey = this.caCertificate.GetKeyBytes();
   				if (caKey.Length != 0) {
   					if (StringHelper.BytesEqual(caKey, TlsUtilities.WildcardLabel)) {
   						accept[0] = true;
   					} else {
   						accept[0] = StringHelper.BytesEqual(caKey, received.GetKeyBytes());
   					}
   				}
   			}
   			
   			this.peerCertificate = received;
   			if (this.baseWriter != null) {
   				this.baseWriter.ForwardBlob(certificate, subject, issuer, status, accept);
   			}
   		}
   	}
   	/// <summary>
   	/// On success the filter's session is kept for resumption, and the previous disposable session
   	/// is disposed when a different one arrives. On failure the error is recorded and the client
   	/// disconnects. sslState 3 then ends any NegotiateSsl wait.
   	/// </summary>
   	public virtual void OnSslHandshakeDone(PgpException error) {
   		if (base.ActiveThread != null && (object) DictionaryHelper.CurrentThread() != (object) base.ActiveThread) {
   			this.deferred.QueueKo(error);
   			this.WaitForEvents();
   		} else {
   			if (error == null) {
   				this.FirtorleLixionStatus("SSL handshake complete.", ((SecurityProvider) this).LastError);
   				if (this.Transport.GetFilter() != null) {
   					object session = this.Transport.GetFilter().GetSession();
   					if (session != null && !session.Equals(this.sslSession)) {
   						if (disposableSession is System.IDisposable) {
   							((System.IDisposable) disposableSession).Dispose();
   						}
   						
   						this.disposableSession = session;
   					}
   					
   					this.sslSession = session;
   				}
   			} else {
   				this.SetLastException(error);
   				this.FirtorleLixionStatus("SSL connection broken.", ((SecurityProvider) this).LastError);
   				try {
   					this.ChangtorleLixionState(false, false);
   				} catch (PgpException) {
   				}
   			}
   			
   			if (this.connectionState == 2 || error != null) {
   				this.ReportConnectionResult(error);
   			}
   			
   			this.sslState = 3;
   		}
   	}
   	internal void ResetSslState() {
   		this.sslState = 0;
   	}
   	/// <summary>
   	/// Off the active thread, the result is queued and this thread waits. On it, a status event is
   	/// raised and FinishSsl runs.
   	/// </summary>
   	internal void OnSslComplete(PgpException error, object session, object context) {
   		if (base.ActiveThread != null && (object) DictionaryHelper.CurrentThread() != (object) base.ActiveThread) {
   			this.deferred.QueueJ(error, session, context);
   			this.WaitForEvents();
   		} else {
   			if (error != null) {
   				this.SetLastException(error);
   				this.FirtorleLixionStatus("SSL connection broken.", ((SecurityProvider) this).LastError);
   			} else {
   				this.FirtorleLixionStatus("SSL handshake complete.", ((SecurityProvider) this).LastError);
   			}
   			
   			this.FinishSsl(error, session, context, false);
   		}
   	}
   	/// <summary>
   	/// Same as OnSslComplete but always runs on the calling thread.
   	/// </summary>
   	internal void OnSslCompleteDirect(PgpException error, object session, object context) {
   		if (error != null) {
   			this.SetLastException(error);
   			this.FirtorleLixionStatus("SSL connection broken.", ((SecurityProvider) this).LastError);
   		} else {
   			this.FirtorleLixionStatus("SSL handshake complete.", ((SecurityProvider) this).LastError);
   		}
   		
   		this.FinishSsl(error, session, context, true);
   	}
   	/// <summary>
   	/// With no recorded error, the transport is told data is available and processes it. Otherwise
   	/// the client disconnects. The result is reported when connected or failed, and sslState
   	/// becomes 3.
   	/// </summary>
   	internal void FinishSsl(PgpException error, object session, object context, bool direct) {
   		if (((SecurityProvider) this).LastError == null) {
   			this.Transport.SetDataAvailable(true);
   			this.Transport.OnReadable();
   		} else {
   			try {
   				this.ChangtorleLixionState(false, false);
   			} catch (PgpException) {
   			}
   		}
   		
   		if (((SecurityProvider) this).LastError == null) {
   			this.Transport.SetDataAvailable(true);
   			this.Transport.OnReadable();
   		} else {
   			try {
   				this.ChangtorleLixionState(false, false);
   			} catch (PgpException) {
   			}
   		}
   		
   		if (this.connectionState == 2 || error != null) {
   			this.ReportConnectionResult(error);
   		}
   		
   		this.sslState = 3;
   	}
   	/// <summary>
   	/// The secure flag is set before OnRequestComplete raises its event, so handlers already see
   	/// it.
   	/// </summary>
   	private void MarkSecure() {
   		this.isSecure = true;
   		this.OnRequestComplete();
   	}
   	/// <summary>
   	/// This event is moved to the active thread only when SynchroniztorleLixionStatusEvent is set.
   	/// Otherwise it runs on the calling thread.
   	/// </summary>
   	public void FirtorleLixionStatus(string message, PgpException error) {
   		if (this.synchronizeStatusEvent && base.ActiveThread != null && (object) DictionaryHelper.CurrentThread() != (object) base.ActiveThread) {
   			this.deferred.QueueZ(message, error);
   			this.WaitForEvents();
   		} else if (error == null) {
   			this.OnConnectionMessage(message, 0, "OK", "");
   		} else {
   			this.OnConnectionMessage(message, error.GetErrorCode(), error.GetErrorMessage(), "");
   		}
   	}
   	/// <summary>
   	/// Off the active thread the result is queued. On it, connectionState becomes 2 on success or 0
   	/// on failure, the proxy's connected flag follows, and the state event fires; a proxied success
   	/// also marks the client secure.
   	/// </summary>
   	public void ReportConnectionResult(PgpException error) {
   		if (base.ActiveThread != null && (object) DictionaryHelper.CurrentThread() != (object) base.ActiveThread) {
   			this.deferred.QueueMk(error);
   			this.WaitForEvents();
   		} else {
   			this.connectionState = (error == null)?2:0;
   			if (this.firewall != null) {
   				this.firewall.SetConnected(this.connectionState == 2);
   			}
   			
   			if (error != null) {
   				this.OnConnectionStateChanged(error.GetErrorCode(), error.GetErrorMessage());
   			} else {
   				this.OnConnectionStateChanged(0, "OK");
   				if (this.IsFirewallHttpProxy()) {
   					this.MarkSecure();
   				}
   			}
   		}
   	}
   	/// <summary>
   	/// State and the proxy flag are cleared before the events fire, so handlers see a disconnected
   	/// client.
   	/// </summary>
   	public void ReportDisconnection(PgpException error) {
   		if (base.ActiveThread != null && (object) DictionaryHelper.CurrentThread() != (object) base.ActiveThread) {
   			this.deferred.QueueMp(error);
   			this.WaitForEvents();
   		} else {
   			this.sslState = 0;
   			this.connectionState = 0;
   			if (this.firewall != null) {
   				this.firewall.SetConnected(false);
   			}
   			
   			this.FirtorleLixionStatus("Remote host disconnected.", error);
   			if (error != null) {
   				this.OnDisconnectionComplete(error.GetErrorCode(), error.GetErrorMessage());
   			} else {
   				this.OnDisconnectionComplete(0, "OK");
   			}
   		}
   	}
   	/// <summary>
   	/// Each event below forwards to eventSink when one is attached and does nothing otherwise.
   	/// </summary>
   	public virtual void OnConnectionStateChanged(int code, string description) {
   		if (this.eventSink != null) {
   			this.eventSink.NotifyMessage(code, description);
   		}
   	}
   	public virtual void OnConnectionMessage(string message, int code, string description, string extra) {
   		if (this.eventSink != null) {
   			this.eventSink.NotifyFailure(message, code, description);
   		}
   	}
   	public virtual void OnDataReceived(byte[] data, bool lineComplete) {
   		if (this.eventSink != null) {
   			this.eventSink.NotifyDataReceived(data, lineComplete);
   		}
   	}
   	public virtual void OnBytesWritten(int count, byte[] data) {
   	}
   	public override void WriteTokenCode(int code, string text) {
   		if (this.eventSink != null) {
   			this.eventSink.NotifyEvent(code, text);
   		}
   	}
   	public virtual void OnRequestComplete() {
   		if (this.eventSink != null) {
   			this.eventSink.NotifyClosed();
   		}
   	}
   	public virtual void OnDisconnectionComplete(int code, string description) {
   		if (this.eventSink != null) {
   			this.eventSink.NotifyCode(code, description);
   		}
   	}
   	public virtual void ForwardTriple(int level, string message, string category) {
   	}
   }
}
