using System;
using System.Collections;
using System.Globalization;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Threading;

namespace Ixvazo
{
	/// <summary>
	/// Base functionality for SSH client sessions.
	/// </summary>
	abstract class SshSessionBase : SecureTcpClient
	{
		/// <summary>
		/// Error codes carried by PgpException. Most are thrown in this class as literal numbers
		/// rather than through these names. Only ErrorKexWouldBlock, ErrorDhGroup and
		/// ErrorKeyLength are referenced by name here, so changing a value below does not change
		/// the literal uses.
		/// </summary>
		public const int ErrorSend = 1000;
		public const int ErrorNotConnected = 1001;
		public const int ErrorVersion = 1002;
		public const int ErrorNegotiation = 1003;
		public const int ErrorCode1004 = 1004;
		public const int ErrorCode1005 = 1005;
		public const int ErrorKeyset = 1006;
		public const int ErrorSignatureVerify = 1010;
		public const int ErrorExchangeHash = 1011;
		public const int ErrorKeyCalculation = 1012;
		public const int ErrorSign = 1013;
		public const int ErrorEncrypt = 1014;
		public const int ErrorPacketVerify = 1015;
		public const int ErrorCompression = 1016;
		public const int ErrorChannelOpen = 1020;
		public const int ErrorInvalidChannelId = 1021;
		public const int ErrorCode1022 = 1022;
		public const int ErrorInvalidChannelMessage = 1023;
		public const int ErrorCode1024 = 1024;
		public const int ErrorCode1025 = 1025;
		public const int ErrorCode1026 = 1026;
		public const int ErrorCode1027 = 1027;
		public const int ErrorDhGroup = 1034;
		public const int ErrorCode1098 = 1098;
		public const int ErrorWouldBlock = 1130;
		public const int ErrorCode1131 = 1131;
		public const int ErrorCode1132 = 1132;
		public const int ErrorKexWouldBlock = 1133;
		public const int ErrorCode1141 = 1141;
		public const int ErrorKeyLength = 1200;
		/// <summary>
		/// States of the incoming reader in OnDataReceived. Start resets the per-packet counters.
		/// EtmLength reads the 4 unencrypted length bytes of an encrypt-then-MAC packet. Header
		/// reads and decrypts the first block to learn the length. Body reads the rest of the
		/// packet. Mac collects and checks the tag, then dispatches the packet.
		/// </summary>
		public const int ReadStateStart = 0;
		public const int ReadStateHeader = 1;
		public const int ReadStateBody = 2;
		public const int ReadStateMac = 3;
		public const int ReadStateEtmLength = 4;
		/// <summary>
		/// Bits OR'd into a channel's pending count by the non-blocking write path. A channel is
		/// reported writable again through OnChannelOpened only when HasNoPending is true, which
		/// happens after HandleChannelEof or ResumeChannels clears the bit that blocked it.
		/// </summary>
		public const int ChannelFlagNone = 0;
		public const int ChannelFlagWindowFull = 1;
		public const int ChannelFlagKeyExchange = 2;
		public const int ChannelFlagWouldBlock = 4;
		/// <summary>
		/// Reason codes for ResumeChannels; each one selects which pending bit is cleared on every
		/// channel.
		/// </summary>
		public const int ResumeAfterSend = 1;
		public const int ResumeAfterKeyExchange = 2;
		/// <summary>
		/// LogIfEnabled drops messages whose level is above logLevel. LogPacket logs only when
		/// logLevel is above 1, and includes packet bytes only at level 3.
		/// </summary>
		public const int LogLevelNone = 0;
		public const int LogLevelInfo = 1;
		public const int LogLevelVerbose = 2;
		public const int LogLevelDebug = 3;
		public const int DefaultLogLevel = 1;
		public const string InfoLogLevel = "Info";
		private const int LengthFieldSize = 4;
		/// <summary>
		/// Bytes ahead of the payload in every packet: a 4-byte length field and a 1-byte
		/// padding-length field. OnDataReceived uses it as the payload start and as the smallest
		/// valid length.
		/// </summary>
		private const int PacketHeaderSize = 5;
		private const int KexCookieSize = 16;
		private const int AeadTagSize = 16;
		private const int BitsPerByte = 8;
		private const int MinPaddingLength = 4;
		/// <summary>
		/// IsKeyExchangeDone compares against KexStateComplete only, so every other value blocks
		/// ordinary sends and channel data handling.
		/// </summary>
		private const int KexStateStart = 0;
		private const int KexStateInitReceived = 1;
		private const int KexStateExchanging = 2;
		private const int KexStateNewKeys = 3;
		private const int KexStateComplete = 4;
		/// <summary>
		/// The same pattern list that versionPattern starts with; ExchangeVersions and
		/// SetLocalVersion check against versionPattern, not against this constant.
		/// </summary>
		protected internal const string SshVersionPattern = "*SSH-1.99-*,*SSH-2.0-*";
		private const int InflateBufferSize = 65536;
		private const int DefaultChannelLimit = 1024;
		protected internal const int MaxVersionLineLength = 1024;
		protected internal const int DefaultKeepAliveInterval = 0;
		protected internal const int DefaultKeepAliveCountMax = 5;

		/// <summary> Version string sent to the remote host. </summary>
		protected internal string LocalVersion;
		/// <summary> The channel id to try first when opening a channel. </summary>
		protected internal int nextChannelId;
		/// <summary> State of the key exchange. </summary>
		protected internal int kexState;
		/// <summary>
		/// When true, NEWKEYS handling calls OnKeysSet right after OnKeysExchanged.
		/// </summary>
		protected internal bool isClientMode;
		/// <summary>
		/// Recomputed by every ReadAlgorithmList. It is set only when the peer's
		/// first_kex_packet_follows flag is on and its first kex or host-key choice differs from
		/// the negotiated one.
		/// </summary>
		protected internal bool strictKexRequired;
		/// <summary> Number of bytes transferred since the last key exchange. </summary>
		private long bytesSinceKex;
		/// <summary> Flag which is raised if the user wishes for debug output. </summary>
		private bool debugLogging;
		/// <summary> Local authentication certificate. </summary>
		private CertificateManager2 clientCertificate;
		/// <summary>
		/// dhPublic holds the random exponent, not a public value: SetDhPublic raises dhGenerator
		/// to it modulo dhPrime and passes the result to SetClientDhValue. dhServerValue,
		/// dhClientValue and dhSharedSecret are hashed into the exchange hash and feed key
		/// derivation.
		/// </summary>
		protected internal BigIntegerValue dhPrime;
		protected internal BigIntegerValue dhGenerator;
		protected internal BigIntegerValue dhPublic;
		protected internal BigIntegerValue dhSharedSecret;
		protected internal BigIntegerValue dhServerValue;
		protected internal BigIntegerValue dhClientValue;
		protected internal BigIntegerValue dhServerKeyPart;
		/// <summary> The value of "modulus size" to send to the server for "diffie-hellman-group-exchange-*" key exchange. </summary>
		protected internal int kexAlgorithmStrength;
		/// <summary>
		/// When true, a group-exchange hash includes only kexAlgorithmStrength. Otherwise it
		/// includes kexWindowSize, kexAlgorithmStrength and kexMaxPacketSize in that order.
		/// </summary>
		protected internal bool useGroupSizes;
		/// <summary> The hashing algorithm to use during key exchange. </summary>
		protected internal System.Security.Cryptography.HashAlgorithm keyHashAlgorithm;
		/// <summary> Exchange hash computed during key exchange. </summary>
		protected internal byte[] exchangeHash;
		/// <summary> Session id: the first exchange hash. </summary>
		protected internal byte[] sessionId;
		/// <summary>
		/// Hashed, each length-prefixed, into the exchange hash between the version strings and the
		/// DH values. hostKeyBytes is also returned by GetHostKey.
		/// </summary>
		protected internal byte[] clientKexCookie;
		protected internal byte[] serverKexCookie;
		protected internal byte[] hostKeyBytes;
		/// <summary>
		/// Claimed under SyncLock by WritePacket so compression, encryption and the socket write
		/// run outside the lock for one packet at a time. It must be cleared on every exit path, or
		/// later writers and RaiseInterrupt loop on it.
		/// </summary>
		private bool isSendingPacket;
		/// <summary>
		/// True while WaitForMessage is pulling packets; RaiseInterrupt keeps looping until it
		/// drops.
		/// </summary>
		private bool waitingForMessage;
		/// <summary>
		/// Stops RaiseInterrupt from re-entering its wait loop while a close is already in
		/// progress.
		/// </summary>
		protected internal bool isClosing;
		/// <summary>
		/// Outputs of DeriveKeys for the client-to-server direction. clientKeyA is derived with
		/// letter A at the cipher's IV length and clientIvKey with letter C at its key length.
		/// clientKeyE is derived with letter E at the MAC key length, and only for non-AEAD
		/// ciphers.
		/// </summary>
		protected internal string clientEncryptionName;
		protected internal byte[] clientIvKey;
		protected internal byte[] clientKeyA;
		protected internal string clientMacName;
		protected internal byte[] clientKeyE;
		/// <summary>
		/// The nonce or counter state CreateCipher attaches to the in and out transforms. For CTR
		/// it is a copy of the IV that TransformCounter advances per block. For GCM it is the IV
		/// handed to the AEAD transform. For chacha20-poly1305 it is built from the sequence
		/// number. For CBC it is null.
		/// </summary>
		protected internal byte[] ivInCounter;
		protected internal byte[] ivOutCounter;
		/// <summary>
		/// The negotiated compression names. The server one is compared with the delayed zlib name
		/// on NEWKEYS and after USERAUTH_SUCCESS.
		/// </summary>
		public string clientCompressionName;
		protected internal string serverEncryptionName;
		protected internal byte[] serverIvKey;
		protected internal byte[] serverKeyB;
		protected internal string serverMacName;
		protected internal byte[] serverKeyF;
		protected internal CertificateKey ephemeralKey;
		public string serverCompressionName;
		/// <summary> Cipher used to encrypt outgoing data. </summary>
		private System.Security.Cryptography.ICryptoTransform outCipher;
		/// <summary>
		/// Padding granularity for outgoing packets, taken from the cipher by SetupEncryption.
		/// ResetForRekey sets it to 8 for the unencrypted phase.
		/// </summary>
		private int outBlockSize;
		/// <summary> Cipher used to decrypt incoming data. </summary>
		private System.Security.Cryptography.ICryptoTransform inCipher;
		private int inBlockSize;
		/// <summary> State of the incoming packet reader. </summary>
		private int readState;
		/// <summary> How many bytes (total) are involved in this packet. </summary>
		private int inPacketLength;
		/// <summary> How many bytes of the packet have been read. </summary>
		private int inRead;
		/// <summary> How many bytes of the packet have been decrypted. </summary>
		private int inDecrypted;
		/// <summary> MAC for outgoing packets. </summary>
		private System.Security.Cryptography.KeyedHashAlgorithm outMac;
		/// <summary> MAC for incoming packets. </summary>
		private System.Security.Cryptography.KeyedHashAlgorithm inMac;
		/// <summary> Encrypt-then-MAC for outgoing packets. </summary>
		private bool outEtm;
		/// <summary> Encrypt-then-MAC for incoming packets. </summary>
		private bool inEtm;
		/// <summary>
		/// Tag lengths in bytes; 0 means no MAC is sent or read.
		/// </summary>
		private int outMacLength;
		private int inMacLength;
		/// <summary> Index into the incoming MAC buffer where reading stopped last time. </summary>
		private int inMacIndex;
		/// <summary>
		/// Packet counters, incremented once per packet sent or verified. They feed each MAC and
		/// the chacha nonce, and only ResetForRekey and ResetFields set them back to 0.
		/// </summary>
		private int outSequence;
		private int inSequence;
		/// <summary>
		/// Non-null only while outgoing zlib is active; WritePacket then compresses the payload
		/// before padding.
		/// </summary>
		private RawEncoder deflater;
		/// <summary> True if deflate output has been initialized for this connection. </summary>
		private bool deflaterInitialized;
		/// <summary>
		/// Non-null only while incoming zlib is active; OnDataReceived inflates each payload
		/// through it.
		/// </summary>
		private Inflater inflater;
		/// <summary> True if inflate input has been initialized for this connection. </summary>
		private bool inflaterInitialized;
		/// <summary>
		/// When true, VerifySignatureWithKey treats the whole blob as the signature instead of
		/// parsing a name and a length-prefixed value.
		/// </summary>
		private bool expectRawSignature;
		/// <summary>
		/// Passed to CryptoHelper.GetMacKeyLength so the derived MAC key lengths follow that mode.
		/// </summary>
		private bool bugCompatibleHmac;
		/// <summary>
		/// Set by OnDataReceived when the renegotiation threshold is crossed. While true,
		/// WritePacket holds back ordinary packets, and DispatchMessage handles nothing except the
		/// peer's KEXINIT.
		/// </summary>
		protected internal bool keyReexchangeInProgress;
		/// <summary>
		/// Gates acceptance of incoming CHANNEL_OPEN in DispatchMessage and switching on delayed
		/// compression at NEWKEYS.
		/// </summary>
		protected internal bool compressionEnabled;
		/// <summary>
		/// When true, a message naming an unknown channel id makes GetChannelFromMessage return
		/// null and the caller skip it, instead of throwing 1023.
		/// </summary>
		private bool ignoreInvalidPackets;
		/// <summary>
		/// Seconds between keepalives; 0 or less disables CheckKeepAlive.
		/// </summary>
		private int keepAliveInterval;
		/// <summary> Time in milliseconds at which the next keepalive is due. </summary>
		protected internal long nextKeepAliveTime;
		/// <summary> Number of keepalives sent without any response. </summary>
		protected internal int keepAliveMissed;
		/// <summary> Indicates that a keepalive is being sent. </summary>
		private bool keepAlivePending;
		/// <summary>
		/// Seconds of inactivity after which a peer-opened channel is closed by the sweep in
		/// WaitForTimeout; 0 or less applies no timeout.
		/// </summary>
		private int channelIdleTimeout;
		/// <summary>
		/// Byte length of the locally computed DH secret, used only on the legacy FIPS path when
		/// SetupKeys fails.
		/// </summary>
		private int sharedSecretLength;
		private bool logFileData;
		/// <summary>
		/// True when the peer's KEXINIT kex list contains ext-info-c.
		/// </summary>
		protected internal bool extInfoClient;

		/// <summary>
		/// Hooks implemented by concrete sessions: the DH and raw-data setters receive key-exchange
		/// material, SetupKeys must produce the shared secret before the exchange hash is built,
		/// and the On* methods receive channel and key events dispatched from here.
		/// </summary>
		public abstract void SetClientDhValue(BigIntegerValue value);
		public abstract void SetServerDhValue(BigIntegerValue value);
		public abstract void SetClientDhBytes(byte[] value);
		public abstract void SetServerDhBytes(byte[] value);
		public abstract void SendVersion(string value);
		public abstract void SendKexInit(string value);
		public abstract string GetServerVersion();
		public abstract void SendData(byte[] value);
		public abstract void SendRaw(byte[] value);
		public abstract void SetupKeys();
		protected internal abstract void OnKeysSet();
		protected internal abstract void OnKeysExchanged();
		protected internal abstract string SelectAlgorithmName(string[] clientList, string[] serverList);
		protected internal abstract void OnChannelClosed(SshChannel channel);
		protected internal abstract void OnChannelData(SshChannel channel, ByteBuffer4 packet);
		protected internal abstract void OnChannelOpenRequest(string channelName, string channelType, byte[] data, bool[] accepted);
		protected internal abstract void OnChannelReady(SshChannel channel);
		protected internal abstract void OnGlobalRequest(SshChannel channel, string requestType, ByteBuffer4 packet, bool[] reply);
		protected internal abstract void OnChannelRequest(SshChannel channel, string requestType, ByteBuffer4 packet);
		protected internal abstract void WriteDebugText(string text);

		/// <summary> Checks a version string against a comma separated list of wildcard patterns. </summary>
		public static bool MatchesVersionPattern(string version, string patternList)
		{
			// The list is split on commas and tested in order; the first wildcard match wins. For
			// example "SSH-2.0-Peer" matches the "*SSH-2.0-*" entry. An empty list never matches.
			string[] patterns = StringHelper.Tokenize(patternList, ",", true);
			for (int i = 0; i < patterns.Length; i++)
			{
				if (WildcardMatcher.Matches(version, patterns[i]))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Chains to the socket constructor with a null socket, so the base connects later instead
		/// of wrapping an existing socket.
		/// </summary>
		public SshSessionBase(object sink, object owner) : this(sink, (System.Net.Sockets.Socket) null, owner)
		{
		}

		/// <summary> Packets received which have not been handled yet. </summary>
		private ObjectList receivedPackets = new ObjectList();
		/// <summary> A flag indicating if we should fail when an unexpected SSH version is received. </summary>
		protected internal bool failOnBadVersion = true;
		/// <summary> Algorithm chosen for key exchange. </summary>
		protected internal string KeyExchangeName = "";
		/// <summary> Algorithm chosen for the server host key. </summary>
		protected internal string ServerHostKeyName = "";
		/// <summary> The open channels, by channel id. </summary>
		protected internal System.Collections.Hashtable channels = new System.Collections.Hashtable();
		/// <summary>
		/// Default local window for new channels and the target that SendWindowAdjust refills to.
		/// CheckPacketLength also uses it to bound incoming packet length.
		/// </summary>
		private int maxWindowSize = 1048576;
		/// <summary>
		/// Upper bound passed to ComputeReadCount when splitting channel data into CHANNEL_DATA
		/// packets, and the packet size new channels are created with.
		/// </summary>
		private int maxPacketSize = 32768;
		/// <summary> Number of bytes after which the keys are renegotiated. </summary>
		private long renegotiationThreshold = 1073741824L;
		/// <summary>
		/// When true, the peer's winadj channel request sets renegotiationThreshold to 0. That
		/// turns off byte-count renegotiation, because OnDataReceived requires a positive
		/// threshold.
		/// </summary>
		private bool puttyCompatible = true;
		private bool openSshCompatible = true;
		/// <summary>
		/// The local preference lists, offered in this order in KEXINIT. FindCommonAlgorithm picks
		/// the first entry the peer also lists.
		/// </summary>
		private string[] kexAlgorithms = KeyExchangeAlgorithms.DefaultKexAlgorithms;
		private string[] hostKeyAlgorithms = KeyExchangeAlgorithms.DefaultHostKeyAlgorithms;
		private string[] encryptionAlgorithms = KeyExchangeAlgorithms.DefaultEncryptionAlgorithms;
		private string[] macAlgorithms = KeyExchangeAlgorithms.DefaultMacAlgorithms;
		private string[] compressionAlgorithms = KeyExchangeAlgorithms.DefaultCompressionAlgorithms;
		/// <summary>
		/// The two values hashed before and after kexAlgorithmStrength for group exchange when
		/// useGroupSizes is false. They must match what was actually sent to the peer, or the
		/// exchange hash differs.
		/// </summary>
		protected internal int kexWindowSize = 1024;
		protected internal int kexMaxPacketSize = 8192;
		/// <summary>
		/// Strings hashed first into the exchange hash, after StripVersionPrefix. localVersion is
		/// separate from LocalVersion, which is the string actually sent.
		/// </summary>
		protected internal string localVersion = "";
		protected internal string localKexHeader = "";
		/// <summary>
		/// ECDH public values, hashed in place of the DH values when the negotiated kex is ECDH.
		/// </summary>
		protected internal byte[] serverEcdhPublic = SecurityProvider.EmptyBytes2;
		protected internal byte[] clientEcdhPublic = SecurityProvider.EmptyBytes2;
		/// <summary>
		/// Holds the packet being read. OnDataReceived grows it to the packet length, or for
		/// encrypt-then-MAC replaces it with an array of exactly that length.
		/// </summary>
		private byte[] inBuffer = new byte[65536];
		/// <summary>
		/// Receives the tag bytes, possibly across several OnDataReceived calls; SetupDecryption
		/// sizes it to inMacLength.
		/// </summary>
		private byte[] inMacBuffer = SecurityProvider.EmptyBytes2;
		private byte[] deflateBuffer = SecurityProvider.EmptyBytes2;
		private byte[] inflateBuffer = SecurityProvider.EmptyBytes2;
		/// <summary>
		/// When true, CloseChannelNow sends EOF before CLOSE.
		/// </summary>
		private bool sendEofBeforeClose = true;
		/// <summary>
		/// Unanswered keepalives tolerated before CheckKeepAlive drops the connection; 0 or less
		/// never drops it.
		/// </summary>
		private int keepAliveCountMax = 5;
		private int maxChannelCount = 1024;
		/// <summary>
		/// When false, DescribePacket logs CHANNEL_DATA packets without their bytes.
		/// </summary>
		private bool logChannelData = true;
		private int logLevel = 1;
		/// <summary> Data held back while sending would block. </summary>
		private ByteBuffer2 pendingSend = new ByteBuffer2();
		/// <summary> Data received before delayed compression was turned on. </summary>
		private ByteBuffer2 pendingReceive = new ByteBuffer2();
		/// <summary> Compatible versions of the SSH protocol. </summary>
		private string versionPattern = "*SSH-1.99-*,*SSH-2.0-*";
		/// <summary>
		/// The value of the peer's server-sig-algs extension from EXT_INFO; ResetForRekey clears
		/// it.
		/// </summary>
		protected internal string remoteSigAlgorithms = "";
		/// <summary> List of supported host key algorithms. </summary>
		protected internal string publicKeyAlgorithms = "ssh-rsa,rsa-sha2-256,rsa-sha2-512,ssh-dss,ecdsa-sha2-nistp256,ecdsa-sha2-nistp384,ecdsa-sha2-nistp521,ssh-ed25519";
		/// <summary>
		/// ext-info-c is added to the KEXINIT kex list only when this is true and
		/// base.GetRecordFile() is true.
		/// </summary>
		protected internal bool advertiseExtInfo = true;
		/// <summary>
		/// Stored by SetSniffCompatible and left for derived sessions.
		/// </summary>
		protected internal bool sniffCompatible = true;
		/// <summary> Additional identities. </summary>
		private ObjectList additionalCertificates = new ObjectList();

		/// <summary>
		/// ResetFields runs before InitializeProtocol, so an override of the hook sees default
		/// settings. Being a virtual call from a constructor, the override runs before the derived
		/// constructor body.
		/// </summary>
		public SshSessionBase(object sink, System.Net.Sockets.Socket socket, object owner) : base(sink, socket, owner)
		{
			ResetFields();
			InitializeProtocol();
		}

		/// <summary> Resets all instance variables to their initial values. </summary>
		private void ResetFields()
		{
			// Restores defaults and reconfigures the base socket. Fields not listed here, such as
			// logChannelData, logFileData, pendingSend, pendingReceive, versionPattern,
			// additionalCertificates, remoteSigAlgorithms and extInfoClient, keep their values
			// across Reset.
			receivedPackets = new ObjectList();
			failOnBadVersion = true;
			LocalVersion = null;
			KeyExchangeName = "";
			ServerHostKeyName = "";
			channels = new System.Collections.Hashtable();
			this.nextChannelId = 0;
			this.maxWindowSize = 1048576;
			this.maxPacketSize = 32768;
			this.kexState = 0;
			isClientMode = false;
			strictKexRequired = false;
			renegotiationThreshold = 1073741824L;
			bytesSinceKex = 0;
			debugLogging = false;
			puttyCompatible = true;
			openSshCompatible = true;
			kexAlgorithms = KeyExchangeAlgorithms.DefaultKexAlgorithms;
			hostKeyAlgorithms = KeyExchangeAlgorithms.DefaultHostKeyAlgorithms;
			encryptionAlgorithms = KeyExchangeAlgorithms.DefaultEncryptionAlgorithms;
			macAlgorithms = KeyExchangeAlgorithms.DefaultMacAlgorithms;
			compressionAlgorithms = KeyExchangeAlgorithms.DefaultCompressionAlgorithms;
			publicKeyAlgorithms = "ssh-rsa,rsa-sha2-256,rsa-sha2-512,ssh-dss,ecdsa-sha2-nistp256,ecdsa-sha2-nistp384,ecdsa-sha2-nistp521,ssh-ed25519";
			clientCertificate = null;
			dhPrime = null;
			dhGenerator = null;
			dhPublic = null;
			dhSharedSecret = null;
			dhServerValue = null;
			dhClientValue = null;
			dhServerKeyPart = null;
			this.kexAlgorithmStrength = 0;
			this.kexWindowSize = 1024;
			this.kexMaxPacketSize = 8192;
			useGroupSizes = false;
			keyHashAlgorithm = null;
			exchangeHash = null;
			sessionId = null;
			localVersion = "";
			localKexHeader = "";
			clientKexCookie = null;
			serverKexCookie = null;
			hostKeyBytes = null;
			isSendingPacket = false;
			waitingForMessage = false;
			isClosing = false;
			clientEncryptionName = null;
			clientIvKey = null;
			clientKeyA = null;
			clientMacName = null;
			clientKeyE = null;
			ivInCounter = null;
			ivOutCounter = null;
			clientCompressionName = null;
			serverEncryptionName = null;
			serverIvKey = null;
			serverKeyB = null;
			serverEcdhPublic = SecurityProvider.EmptyBytes2;
			clientEcdhPublic = SecurityProvider.EmptyBytes2;
			serverMacName = null;
			serverKeyF = null;
			serverCompressionName = null;
			outCipher = null;
			this.outBlockSize = 0;
			inCipher = null;
			this.inBlockSize = 0;
			inBuffer = new byte[65536];
			this.readState = 0;
			this.inPacketLength = 0;
			this.inRead = 0;
			this.inDecrypted = 0;
			outMac = null;
			inMac = null;
			outEtm = false;
			inEtm = false;
			this.outMacLength = 0;
			this.inMacLength = 0;
			inMacBuffer = SecurityProvider.EmptyBytes2;
			this.inMacIndex = 0;
			this.outSequence = 0;
			this.inSequence = 0;
			deflater = null;
			deflateBuffer = SecurityProvider.EmptyBytes2;
			deflaterInitialized = false;
			inflater = null;
			inflateBuffer = SecurityProvider.EmptyBytes2;
			inflaterInitialized = false;
			expectRawSignature = false;
			bugCompatibleHmac = false;
			keyReexchangeInProgress = false;
			sendEofBeforeClose = true;
			ignoreInvalidPackets = false;
			// Sending stays disabled until StartKeyExchange or EnableCompression turns it on. TCP
			// delay is switched off and the timeout is 60 seconds.
			SetSynchronizeEvents(false);
			SetMaxLineLength(65536);
			this.SetSendEnabled(false);
			this.SetTcpNoDelay(true);
			SetTimeoutSeconds(60);
			nextKeepAliveTime = 0;
			this.keepAliveInterval = 0;
			this.keepAliveCountMax = 5;
			this.keepAliveMissed = 0;
			keepAlivePending = false;
			this.maxChannelCount = 1024;
			this.channelIdleTimeout = 0;
			this.logLevel = 1;
			compressionEnabled = false;
		}

		/// <summary> Returns the keepalive interval in seconds. Non-positive value means keepalive is off. </summary>
		public int GetSshKeepAliveInterval()
		{
			return this.keepAliveInterval;
		}

		/// <summary> Returns the number of unanswered keepalives after which the connection is closed. </summary>
		public int GetKeepAliveCountMax()
		{
			return this.keepAliveCountMax;
		}

		public string GetHost()
		{
			return GetRemoteHost();
		}

		public int GetPort()
		{
			return GetRemotePort();
		}

		/// <summary> Gets the current level of logging. </summary>
		public override int GetLogLevel()
		{
			return this.logLevel;
		}

		/// <summary> Returns whether channel data is included in packet logs. </summary>
		public bool GetLogChannelData()
		{
			return logChannelData;
		}

		public bool GetLogFileData()
		{
			return logFileData;
		}

		/// <summary> Returns a comma separated list of the enabled compression algorithms. </summary>
		public string GetCompressionAlgorithms()
		{
			return StringHelper.Join(",", compressionAlgorithms);
		}

		public string GetEncryptionAlgorithms()
		{
			return StringHelper.Join(",", encryptionAlgorithms);
		}

		/// <summary> Returns a comma separated list of the enabled key exchange algorithms. </summary>
		public string GetKeyExchangeAlgorithms()
		{
			return StringHelper.Join(",", kexAlgorithms);
		}

		public string GetMacAlgorithms()
		{
			return StringHelper.Join(",", macAlgorithms);
		}

		public string GetPublicKeyNames()
		{
			return StringHelper.Join(",", hostKeyAlgorithms);
		}

		/// <summary>
		/// These return the stored arrays themselves, so a caller that writes into one changes the
		/// live preference list.
		/// </summary>
		public string[] GetCompressionList()
		{
			return compressionAlgorithms;
		}

		public string[] GetEncryptionAlgorithmList()
		{
			return encryptionAlgorithms;
		}

		public string[] GetKexList()
		{
			return kexAlgorithms;
		}

		public string[] GetMacAlgorithmList()
		{
			return macAlgorithms;
		}

		public string[] GetPublicKeyList()
		{
			return hostKeyAlgorithms;
		}

		public CertificateManager2 GetSshClientCertificate()
		{
			return clientCertificate;
		}

		public string GetLocalVersion()
		{
			return LocalVersion;
		}

		/// <summary>
		/// Returns the live table keyed by channel id strings, not a copy.
		/// </summary>
		public System.Collections.Hashtable GetChannels()
		{
			return channels;
		}

		public int GetDefaultPacketSize()
		{
			return this.maxPacketSize;
		}

		public int GetDefaultWindowSize()
		{
			return this.maxWindowSize;
		}

		public bool IsOpenSshCompatible()
		{
			return openSshCompatible;
		}

		public bool IsWritingPacket()
		{
			return isSendingPacket;
		}

		/// <summary> Gets the limit of simultaneously opened channels. Default is 1024. </summary>
		public int GetMaxChannelCount()
		{
			return this.maxChannelCount;
		}

		/// <summary> Returns the idle timeout of channels in seconds. Non-positive value means no idle close. </summary>
		public int GetChannelIdleTimeout()
		{
			return this.channelIdleTimeout;
		}

		/// <summary>
		/// Affects channels opened afterwards and the chunk size of later writes.
		/// </summary>
		public void SetMaxPacketSize(int packetSize)
		{
			this.maxPacketSize = packetSize;
		}

		public void SetKeepAliveInterval(int interval)
		{
			this.keepAliveInterval = interval;
		}

		public void SetKeepAliveCountMax(int maxCount)
		{
			this.keepAliveCountMax = maxCount;
		}

		public void SetHost(string host)
		{
			SetRemoteHost(host);
		}

		public void SetPort(int port)
		{
			this.SetRemotePort(port);
		}

		public override void SetLogLevel(int level)
		{
			this.logLevel = level;
		}

		public void SetLogChannelData(bool enabled)
		{
			logChannelData = enabled;
		}

		public void SetLogFileData(bool enabled)
		{
			logFileData = enabled;
		}

		public void SetCompressionAlgorithms(string algorithms)
		{
			// The text setters split on commas and pass through the matching list setter, which
			// filters the names with KeyExchangeAlgorithms before storing them.
			SetCompressionList(StringHelper.Tokenize(algorithms, ",", true));
		}

		public void ParseEncryptionAlgorithms(string algorithms)
		{
			this.SetEncryptionList(StringHelper.Tokenize(algorithms, ",", true));
		}

		public void SetKeyExchangeAlgorithms(string algorithms)
		{
			SetKexList(StringHelper.Tokenize(algorithms, ",", true));
		}

		public void SetMacAlgorithms(string algorithms)
		{
			SetMacList(StringHelper.Tokenize(algorithms, ",", true));
		}

		public void SetPublicKeyAlgorithms(string algorithms)
		{
			this.SetPublicKeyList(StringHelper.Tokenize(algorithms, ",", true));
		}

		public void SetMaxChannelCount(int maxChannels)
		{
			this.maxChannelCount = maxChannels;
		}

		public void SetChannelIdleTimeout(int timeout)
		{
			this.channelIdleTimeout = timeout;
		}

		public void SetCompressionList(string[] algorithms)
		{
			// Each list goes through its KeyExchangeAlgorithms filter, so the stored list can
			// differ from what was passed in.
			compressionAlgorithms = KeyExchangeAlgorithms.FilterCompressionAlgorithms(algorithms);
		}

		public void SetEncryptionList(string[] algorithms)
		{
			encryptionAlgorithms = KeyExchangeAlgorithms.FilterCiphers(algorithms);
		}

		public void SetKexList(string[] algorithms)
		{
			kexAlgorithms = KeyExchangeAlgorithms.FilterKexAlgorithms(algorithms);
		}

		public void SetMacList(string[] algorithms)
		{
			macAlgorithms = KeyExchangeAlgorithms.FilterMacAlgorithms(algorithms);
		}

		public void SetPublicKeyList(string[] algorithms)
		{
			hostKeyAlgorithms = KeyExchangeAlgorithms.FilterPublicKeyAlgorithms(algorithms);
		}

		public void SetPublicKeyAlgorithmsText(string algorithms)
		{
			// Stored unfiltered; in this class the text is used only when logging the local
			// algorithm lists.
			publicKeyAlgorithms = algorithms;
		}

		public void SetSniffCompatible(bool compatible)
		{
			sniffCompatible = compatible;
		}

		public void SetClientCertificate(CertificateManager2 certificate)
		{
			// Null is accepted and clears the certificate. A non-null certificate without a
			// private key is rejected with 223 so that SignData always has a key to sign with.
			if (certificate != null && !certificate.HasPrivateKey())
			{
				throw new PgpException(223, "SSHCert must have a private key.");
			}
			clientCertificate = certificate;
		}

		public void SetAdditionalCertificates(ObjectList certificates)
		{
			// Stores the result of Clone rather than the caller's list; a null argument throws
			// NullReferenceException on the Clone call.
			additionalCertificates = (ObjectList)certificates.Clone();
		}

		/// <summary> Sets the version string sent to the remote host. </summary>
		public void SetLocalVersion(string version)
		{
			// The value must match versionPattern, so a pattern set through SSHVersionPattern has
			// to be applied before an unusual local version. A mismatch throws 1002 and keeps the
			// previous value.
			if (!MatchesVersionPattern(version, versionPattern))
			{
				string ab = "Unrecognized remote SSH version string format: " + version;
				throw new PgpException(1002, ab);
			}
			LocalVersion = version;
		}

		public bool IsKeyReexchanging()
		{
			return keyReexchangeInProgress;
		}

		public override void Reset()
		{
			// Base state first, then every SSH default from ResetFields.
			base.Reset();
			ResetFields();
		}

		internal override void WaitForTimeout(int timeout)
		{
			// The keepalive check and the idle sweep run only once keys are in place and the
			// socket is connected, so neither sends during a key exchange.
			base.WaitForTimeout(timeout);

			if (IsKeyExchangeDone() && IsConnected())
			{
				object lockObject;
				bool lockTaken;
				// CheckKeepAlive runs under SyncLock so it cannot interleave with a writer
				// claiming isSendingPacket.
				if (GetSshKeepAliveInterval() > 0)
				{
					lockObject = SyncLock;
					lockTaken = false;
					try
					{
						System.Threading.Monitor.Enter(lockObject, ref lockTaken);
						CheckKeepAlive();
					}
					finally
					{
						if (lockTaken)
						{
							System.Threading.Monitor.Exit(lockObject);
						}
					}
				}
				
				lockObject = SyncLock;
				lockTaken = false;
				try
				{
					System.Threading.Monitor.Enter(lockObject, ref lockTaken);
					// Close the idle channels
					System.Collections.IEnumerator enumerator = DictionaryHelper.GetKeys((System.Collections.IDictionary) channels);
					ObjectList expired = new ObjectList();
					long now = SystemUtils.GetUnixTimeMillis();
					while (enumerator.MoveNext())
					{
						SshChannel channel = (SshChannel) DictionaryHelper.Get((System.Collections.IDictionary) channels, enumerator.Current);
						// GetLocalWindow is used here as the idle deadline in milliseconds, the
						// value SendChannelDataPacket, DispatchMessage and the CHANNEL_OPEN path
						// store as now plus GetExtendedDataMode() times TimeoutInMilliseconds.
						// Only channels with a positive mode and a passed deadline are collected.
						if (channel != null && channel.GetExtendedDataMode() > 0 && channel.GetLocalWindow() > 0 && now > channel.GetLocalWindow())
						{
							expired.Add(channel);
						}
					}
					// Channels are closed only after enumeration ends, and each failure goes to
					// ReportError, so one bad channel does not stop the others from closing.
					for (int i = 0; i < expired.GetCount(); i++)
					{
						try
						{
							CloseChannelNow((SshChannel)expired.Get(i));
						}
						catch (PgpException err)
						{
							ReportError(err);
						}
					}
				}
				finally
				{
					if (lockTaken)
					{
						System.Threading.Monitor.Exit(lockObject);
					}
				}
			}
		}

		public void SendKeepAliveRequest(bool wantReply)
		{
			// A global request (message 80) with the keepalive name; the peer's reply or any other
			// packet resets the missed counter in DispatchMessage.
			ByteBuffer4 ab = NewPacket(80);
			ab.AppendString("keepalive@openssh.com");
			ab.AppendBool(wantReply);
			SendPacket(ab);
		}

		private void CheckKeepAlive()
		{
			// Runs only when the due time has passed and no keepalive is in flight. The next due
			// time is set before sending, so a failed or slow send does not trigger an immediate
			// retry on the next tick.
			if (!keepAlivePending && SystemUtils.GetUnixTimeMillis() > nextKeepAliveTime)
			{
				nextKeepAliveTime = SystemUtils.GetUnixTimeMillis() + GetSshKeepAliveInterval() * 1000;
				keepAlivePending = true;
				
				this.keepAliveMissed++;
				try
				{
					// keepAliveMissed counts due ticks since the last received packet. With a
					// maximum of 5, ticks one to five each send a request, and the sixth tick (6 >
					// 5) reports 1039 and disconnects. Any exception is reported through
					// WriteTokenCode rather than thrown to the timer caller.
					if (this.GetKeepAliveCountMax() > 0 && this.keepAliveMissed > this.GetKeepAliveCountMax())
					{
						WriteTokenCode(1039, "SSH keep alive limit reached.");
						SetConnected(false, false);
					}
					else
					{
						SendKeepAliveRequest(true);
					}
					
					return;
				}
				catch (System.Exception e)
				{
					WriteTokenCode(PgpException.GetExceptionCode(e), PgpException.GetMessage(e));
					return;
				}
				finally
				{
					// Cleared on every path, including the early returns above.
					keepAlivePending = false;
				}
			}
		}
		
		/// <summary> Gets or sets the configuration settings known to the SSH session. </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			// A valueless property reads the setting and returns it as text; a property with a
			// value writes it and the method returns "". Names not matched here go to the base
			// class, as do names that match only with the wrong arity, such as SSHKeyRenegotiate
			// or SSHHostIP given a value.
			if (property.IsNamed("X"))
			{
				if (property.IsValueless())
					return GetDhPublicHex();
				else
					SetDhPublicHex(property.GetRawValue());
			}
			else if (property.IsNamed("SendLocalKeysAfterRemoteKeys"))
			{
				if (property.IsValueless())
					return IsClientMode().ToString() ?? "";
				else
					this.SetClientMode(property.GetBooleanValue());
			}
			else if (property.IsNamed("FailOnBadSSHVersion"))
			{
				if (property.IsValueless())
					return failOnBadVersion.ToString() ?? "";
				else
					failOnBadVersion = property.GetBooleanValue();
			}
			else if (property.IsNamed("SSHVersion"))
			{
				if (property.IsValueless())
					return GetLocalVersion();
				else
					this.SetLocalVersion(property.GetRawValue());
			}
			else if (property.IsNamed("KeyRenegotiationThreshold"))
			{
				if (property.IsValueless())
					return GetKeyRenegotiationThreshold().ToString() ?? "";
				else
					SetKeyRenegotiationThreshold(property.GetLongValue());
			}
			else if (property.IsNamed("MaxWindowSize"))
			{
				if (property.IsValueless())
					return this.maxWindowSize.ToString() ?? "";
				else
					this.maxWindowSize = property.GetIntValue();
			}
			else if (property.IsNamed("MaxPacketSize"))
			{
				if (property.IsValueless())
					return this.maxPacketSize.ToString() ?? "";
				else
					this.maxPacketSize = property.GetIntValue();
			}
			else if (property.IsNamed("SSHKeyRenegotiate") && property.IsValueless())
			{
				// Runs a full key exchange synchronously; StartKeyExchange throws 1001 if the
				// session is not connected.
				StartKeyExchange();
			}
			else if (property.IsNamed("SSHEncryptionAlgorithms"))
			{
				if (property.IsValueless())
					return this.GetEncryptionAlgorithms();
				else
					ParseEncryptionAlgorithms(property.GetRawValue());
			}
			else if (property.IsNamed("SSHMacAlgorithms"))
			{
				if (property.IsValueless())
					return GetMacAlgorithms();
				else
					this.SetMacAlgorithms(property.GetRawValue());
			}
			else if (property.IsNamed("SSHCompressionAlgorithms"))
			{
				if (property.IsValueless())
					return this.GetCompressionAlgorithms();
				else
					this.SetCompressionAlgorithms(property.GetRawValue());
			}
			else if (property.IsNamed("SSHKeyExchangeAlgorithms"))
			{
				if (property.IsValueless())
					return this.GetKeyExchangeAlgorithms();
				else
					this.SetKeyExchangeAlgorithms(property.GetRawValue());
			}
			else if (property.IsNamed("SSHPublicKeyAlgorithms"))
			{
				if (property.IsValueless())
					return GetPublicKeyNames();
				else
					this.SetPublicKeyAlgorithms(property.GetRawValue());
			}
			else if (property.IsNamed("PuttyCompatible"))
			{
				if (property.IsValueless())
					return puttyCompatible.ToString() ?? "";
				else
					puttyCompatible = property.GetBooleanValue();
			}
			else if (property.IsNamed("OpenSSHCompatible"))
			{
				if (property.IsValueless())
					return openSshCompatible.ToString() ?? "";
				else
					openSshCompatible = property.GetBooleanValue();
			}
			else if (property.IsNamed("LogSSHPackets"))
			{
				// true raises logLevel to 3; false caps it at 1. For example, level 3 becomes 1
				// and level 0 stays 0.
				if (property.IsValueless())
					return (this.logLevel > 1).ToString() ?? "";
				else
					if (property.GetBooleanValue())
					this.logLevel = 3;
				else
					this.logLevel = (this.logLevel < 1 ? this.logLevel : 1);
			}
			else if (property.IsNamed("LogSSHPacketsBytes"))
			{
				// true raises logLevel to 3; false caps it at 2, so level 3 becomes 2 and packet
				// headers are still logged without bytes.
				if (property.IsValueless())
					return (this.logLevel > 2).ToString() ?? "";
				else
					if (property.GetBooleanValue())
					this.logLevel = 3;
				else
					this.logLevel = (this.logLevel < 2 ? this.logLevel : 2);
			}
			else if (property.IsNamed("LogSFTPPackets"))
			{
				if (property.IsValueless())
					return (this.logLevel > 1).ToString() ?? "";
				else
					if (property.GetBooleanValue())
					this.logLevel = 3;
				else
					this.logLevel = (this.logLevel < 1 ? this.logLevel : 1);
			}
			else if (property.IsNamed("LogSFTPFileData"))
			{
				if (property.IsValueless())
					return logFileData.ToString() ?? "";
				else
					logFileData = property.GetBooleanValue();
			}
			else if (property.IsNamed("LogDebug"))
			{
				if (property.IsValueless())
					return debugLogging.ToString() ?? "";
				else
					debugLogging = property.GetBooleanValue();
			}
			else if (property.IsNamed("ExpectRawSignature"))
			{
				if (property.IsValueless())
					return expectRawSignature.ToString() ?? "";
				else
					expectRawSignature = property.GetBooleanValue();
			}
			else if (property.IsNamed("UseBugCompatibleHMAC"))
			{
				if (property.IsValueless())
					return bugCompatibleHmac.ToString() ?? "";

				// Read and write share this one flow: a valueless property returns before the
				// assignment.
				bugCompatibleHmac = property.GetBooleanValue();
			}
			else
			{
				// Read only property
				if (property.IsNamed("SSHHostIP") && property.IsValueless())
					return GetRemoteHostIp();

				if (property.IsNamed("SendEOFBeforeCloseChannel"))
				{
					if (property.IsValueless())
						return sendEofBeforeClose.ToString() ?? "";
					else
						sendEofBeforeClose = property.GetBooleanValue();
				}
				else if (property.IsNamed("IgnoreInvalidPackets"))
				{
					if (property.IsValueless())
						return ignoreInvalidPackets.ToString() ?? "";
					else
						ignoreInvalidPackets = property.GetBooleanValue();
				}
				else if (property.IsNamed("SSHKeepAliveInterval"))
				{
					if (property.IsValueless())
						return this.keepAliveInterval.ToString() ?? "";
					else
						this.keepAliveInterval = property.GetIntValue();
				}
				else if (property.IsNamed("SSHKeepAliveCountMax"))
				{
					if (property.IsValueless())
						return this.keepAliveCountMax.ToString() ?? "";
					else
						this.keepAliveCountMax = property.GetIntValue();
				}
				else if (property.IsNamed("MaxChannelCount"))
				{
					if (property.IsValueless())
						return this.maxChannelCount.ToString() ?? "";
					else
						this.maxChannelCount = property.GetIntValue();
				}
				else if (property.IsNamed("DefaultChannelIdleTimeout"))
				{
					if (property.IsValueless())
						return this.channelIdleTimeout.ToString() ?? "";
					else
						this.channelIdleTimeout = property.GetIntValue();
				}
				else if (property.IsNamed("LogLevel"))
				{
					if (property.IsValueless())
						return this.logLevel.ToString() ?? "";
					else
						this.logLevel = property.GetIntValue();
				}
				else if (property.IsNamed("AcceptData") && !StringHelper.IsEmpty(property.GetIndexText()))
				{
					// Needs an index naming a channel; an unknown id throws 1021 from
					// GetChannelById.
					if (property.IsValueless())
						return GetChannelById(property.GetIndexText()).IsFlowEnabled().ToString() ?? "";
					else
						GetChannelById(property.GetIndexText()).SetFlowEnabled(property.GetBooleanValue());
				}
				else if (property.IsNamed("SSHVersionPattern"))
				{
					if (property.IsValueless())
						return versionPattern;
					else
						versionPattern = property.GetRawValue();
				}
				else if (property.IsNamed("UseFIPSCompliantAPI"))
				{
					if (property.IsValueless())
						return SecurityProvider.FipsMode.ToString() ?? "";
					else
					{
						// The base applies the mode first. When FIPS mode ends up on, the kex,
						// host key, cipher and MAC lists are refiltered; the compression list is
						// left as is.
						base.ApplyConfigProperty(property);
						if (SecurityProvider.FipsMode)
						{
							kexAlgorithms = KeyExchangeAlgorithms.FilterFipsKexAlgorithms(kexAlgorithms);
							hostKeyAlgorithms = KeyExchangeAlgorithms.FilterPublicKeyAlgorithms(hostKeyAlgorithms);
							encryptionAlgorithms = KeyExchangeAlgorithms.FilterCiphers(encryptionAlgorithms);
							macAlgorithms = KeyExchangeAlgorithms.FilterMacAlgorithms(macAlgorithms);
						}
					}
				}
				else
					return base.ApplyConfigProperty(property);
			}
			// Every write path ends here with an empty result.
			return "";
		}
		
		/// <summary> Sends data to a specific channel. </summary>
		public void SendChannelData(string channelId, byte[] data)
		{
			// A positive timeout selects the blocking writer, which waits for window space. A zero
			// timeout uses the non-blocking writer, which throws 135 when it cannot go on.
			SshChannel ac = GetChannelById(channelId);
			
			if (GetTimeoutSeconds() > 0)
			{
				WriteChannelDataBlocking(ac, data);
				return;
			}
			
			WriteChannelDataNonBlocking(ac, data);
		}
		
		/// <summary> Closes the channel with the given id. </summary>
		public void CloseChannel(string channelId)
		{
			// Unknown ids throw 1021 before anything is sent.
			CloseChannelNow(GetChannelById(channelId));
		}

		public bool VerifyHostSignature(byte[] keyBlob, byte[] signature, byte[] data)
		{
			// The empty algorithm name skips the check of the name inside the signature blob and
			// leaves the RSA hash at SHA1.
			return this.VerifySignature(keyBlob, "", signature, data);
		}

		public byte[] ReadFieldBytes(byte[] payload, string fields)
		{
			// These thin wrappers expose CryptoHelper's field and hex helpers on the session
			// object.
			return CryptoHelper.ReadFieldBytes(payload, fields);
		}
		
		public string DecodeText(byte[] payload, string fields)
		{
			return CryptoHelper.ReadFieldText(payload, fields);
		}
		
		public byte[] AppendField(byte[] payload, string fieldType, string value)
		{
			return CryptoHelper.AppendField(payload, fieldType, value);
		}
		
		public string EncodeBytesToString(byte[] packet)
		{
			return CryptoHelper.PacketToHex(packet);
		}
		
		public byte[] DecodeStringToBytes(string text)
		{
			return CryptoHelper.HexToPacket(text);
		}
		
		/// <summary> Sends a message of the given type, addressed to a channel when a channel id is given. </summary>
		public void SendMessage(string channelId, int messageType, byte[] payload)
		{
			// An empty channelId sends the payload right after the message type. Otherwise the
			// peer's channel number for that channel is inserted first, and an unknown id throws
			// 1021.
			ByteBuffer4 ad = NewPacket((byte) messageType);
			
			if (!channelId.Equals(""))
			{
				SshChannel ae = GetChannelById(channelId);
				ad.AppendInt32(ae.GetRemoteChannelId());
			}
			
			ad.AppendBytes(payload);
			
			SendPacket(ad);
		}
		
		/// <summary> Sends as much data as the remote window allows and keeps the rest in the channel. </summary>
		public void QueueChannelData(string channelId, byte[] data)
		{
			// If the remote window is closed or data is already waiting, the new bytes are
			// appended behind it so output order is kept; FlushChannelData sends them when a
			// window adjust arrives.
			SshChannel ac = GetChannelById(channelId);

			if (ac.GetRemoteWindow() <= 0L || ac.GetData().Length != 0)
			{
				ac.AppendData(data, 0, data.Length);
				return;
			}

			// ComputeReadCount decides how much fits in the window and maxPacketSize. Only that
			// much goes in one packet, and the remainder replaces the channel's stored data. For
			// example, if it returns 1000 for 3000 bytes, 2000 bytes are kept.
			int start = ac.ComputeReadCount(data.Length, this.maxPacketSize);
			SendChannelDataPacket(ac, data, 0, start);

			// the rest of the data is kept for the next send
			if (start < data.Length)
			{
				ac.SetData(data, start, data.Length - start);
			}
		}
		
		/// <summary> Creates an SSH packet of the given message type. </summary>
		public static ByteBuffer4 NewPacket(byte messageType)
		{
			// Outgoing packets reserve a 5-byte header area before the type byte. WritePacket
			// fills that area and copies from offset 5, and DescribePacket reads the type of an
			// outgoing packet at offset 5.
			return CryptoHelper.CreatePacket(messageType);
		}

		/// <summary>
		/// Called once from the constructor after defaults are set; derived sessions override it.
		/// </summary>
		protected internal virtual void InitializeProtocol()
		{
		}
		
		/// <summary> Encrypts, MACs and sends a packet to the remote host. </summary>
		protected internal void SendPacket(ByteBuffer4 packet)
		{
			// Ordinary packets wait for a finished key exchange; only kex messages should use
			// SendPacketDuringKex with true.
			SendPacketDuringKex(packet, false);
		}
		
		/// <summary> Sends a packet. </summary>
		/// <param name="packet">ByteBuffer4 object which contains our packet payload.
		/// </param>
		/// <param name="allowDuringKex">If true, the packet is sent even while the key exchange is not complete.
		/// </param>
		protected internal void SendPacketDuringKex(ByteBuffer4 packet, bool allowDuringKex)
		{
			// Blocking write: a packet that cannot be sent at once waits rather than being queued.
			WritePacket(packet, allowDuringKex, false);
		}
		
		/// <summary> Returns true when the key exchange is complete. </summary>
		protected internal virtual bool IsKeyExchangeDone()
		{
			// Only state 4 counts; a re-exchange in progress is tracked separately by
			// keyReexchangeInProgress.
			return this.kexState == KexStateComplete;
		}
		
		/// <summary> Compresses, encrypts and MACs a packet, and sends it to the remote host.
		/// </summary>
		/// <param name="packet">ByteBuffer4 object which contains our packet payload.
		/// </param>
		/// <param name="allowDuringKex">If true, the packet is sent even while the key exchange is not complete.
		/// </param>
		/// <param name="nonBlocking">If true, the call does not block: it throws when it would have to wait.
		/// </param>
		protected internal void WritePacket(ByteBuffer4 packet, bool allowDuringKex, bool nonBlocking)
		{
			// Order matters: claim the writer flag, flush earlier queued bytes, compress, frame
			// and pad, MAC and encrypt, send, then advance outSequence. The sequence number must
			// match the number of packets the peer has received or its MAC and nonce checks fail.
			byte[] ba;
			int iLen, iPad;
			int iPadTosend;
			
			lock (SyncLock)
			{
				// Waits for any other writer. Unless allowDuringKex is set, it also waits for keys
				// to be in place and no re-exchange to be running; in non-blocking mode it throws
				// 1133 instead of waiting.
				while (isSendingPacket)
					((ExpectSession)this).GetSyncLock();

				if (!allowDuringKex)
				{
					while (!IsKeyExchangeDone() || keyReexchangeInProgress)
					{
						if (nonBlocking)
						{
							throw new PgpException(ErrorKexWouldBlock, "would block, reason: key reExchange");
						}
						((ExpectSession)this).GetSyncLock();
					}
				}
				
				// From here until the final lock block this call owns the send path even though
				// SyncLock is released.
				isSendingPacket = true;
			}
			
			try
			{
				// Bytes left from an earlier would-block send must go out before this packet or
				// the stream would be misordered. The flag is released before rethrowing so later
				// writers are not stuck.
				FlushPendingSend(nonBlocking);
			}
			catch (PgpException e)
			{
				isSendingPacket = false;
				throw e;
			}
			
			// Logged before compression and encryption, so the log shows the plain payload.
			LogPacket(packet, true);
			ba = null;
			iLen = packet.GetLength();
			iPad = 0;
			iPadTosend = 0;
			
			try
			{
				// The zlib header is written once per stream. Each chunk of at most 65530 payload
				// bytes is then compressed and flushed, and the output buffer grows in 65536-byte
				// steps when it fills.
				if (deflater != null)
				{
					int n = 0;
					if (!deflaterInitialized)
					{
						SystemUtils.CopyElements(ZlibHeader, 0, deflateBuffer, 0, ZlibHeader.Length);
						n += ZlibHeader.Length;
						deflaterInitialized = true;
					}
					byte[] _buffer = packet.GetData();
					// Compression starts at offset 5, the type byte, so the reserved header area
					// is never compressed.
					int i = 5;
					int buflen = 0;
					while (i < iLen)
					{
						deflater.Reset();
						buflen = iLen - i < 65530 ? iLen - i : 65530;
						deflater.SetInput(_buffer, i, buflen);
						
						do
						{
							if (deflateBuffer.Length == n)
							{
								byte[] foo = new byte[n + 65536];
								SystemUtils.CopyElements(deflateBuffer, 0, foo, 0, n);
								deflateBuffer = foo;
							}
							deflater.FinishEncoding();
							n += deflater.Encode(deflateBuffer, n, deflateBuffer.Length - n);
						}
						while(!deflater.IsIdle());
						
						n += deflater.FlushOutput(deflateBuffer, n, deflateBuffer.Length - n);
						i += buflen;
					}
					// From here on iLen counts the header area plus the compressed bytes, so
					// padding is computed on the compressed size.
					iLen = 5 + n;
				}
				
				if (IsOutAead())
				{
					// AEAD layout: length, padding byte, payload, padding, then a 16-byte tag,
					// with the length field excluding the tag. For example, iLen 25 (20 payload
					// bytes) with block size 16 rounds 29 up to 32, giving iPad 52, padding 11 and
					// a length field of 32. The transform then processes the whole buffer in
					// place.
					iPad = 4 + StringHelper.RoundUpToMultiple(System.Math.Max(iLen + 4, 16), this.outBlockSize) + 16;
					iPadTosend = iPad - iLen - 16;
					
					ba = new byte[iPad];
					StringHelper.PutBytes((long) (iPad - 4 - 16), ba, 0, 4);
					ba[4] = (byte) iPadTosend;
					
					if (deflater != null)
					{
						SystemUtils.CopyElements(deflateBuffer, 0, ba, 5, iLen - 5);
					}
					else
					{
						packet.CopyTo(5, iLen - 5, ba, 5);
					}
					
					// fill padding
					CryptoUtilities.FillRandomRange(ba, iPad - iPadTosend - 16, iPadTosend);
					((AeadTransform) outCipher).ProcessPacket(ivOutCounter, ba, 0, ba.Length, ba, 0);
				}
				else
				{
					// For encrypt-then-MAC the length field stays unencrypted, so only the part
					// after it is block-aligned. With block size 16 and iLen 25, 25 rounds to 32
					// and iPad is 36, leaving 11 bytes of padding.
					if (outEtm)
						iPad = StringHelper.RoundUpToMultiple(System.Math.Max(iLen - 4 + 4, 12), this.outBlockSize) + 4;
					else
						iPad = StringHelper.RoundUpToMultiple(System.Math.Max(iLen + 4, 16), this.outBlockSize);
					// The rounding above always leaves at least 4 padding bytes. For example,
					// block size 8 and iLen 25: 29 rounds to 32, so padding is 7 and the length
					// field is 28.
					iPadTosend = iPad - iLen;

					ba = new byte[iPad + this.outMacLength];
					// The length field excludes itself and the MAC; the padding-length byte
					// follows it.
					StringHelper.PutBytes((long) (iPad - 4), ba, 0, 4);
					ba[4] = (byte) iPadTosend;
					if (deflater != null)
					{
						SystemUtils.CopyElements(deflateBuffer, 0, ba, 5, iLen - 5);
					}
					else
					{
						packet.CopyTo(5, iLen - 5, ba, 5);
					}

					// fill padding
					CryptoUtilities.FillRandomRange(ba, iPad - iPadTosend, iPadTosend);
					// Encrypt-then-MAC: everything after the length is encrypted first, so the MAC
					// below covers ciphertext.
					if (outCipher != null && outEtm)
					{
						TransformCounter(outCipher, ivOutCounter, ba, 4, iPad - 4, ba, 4);
					}
					// The MAC covers the 32-bit sequence number followed by the packet and is
					// written after it, cut to outMacLength bytes, for example 12 for a -96
					// variant.
					if (outMac != null)
					{
						outMac.Initialize();
						byte[] buf = StringHelper.ToBigEndian32(this.outSequence);
						outMac.TransformBlock(buf, 0, buf.Length, buf, 0);
						outMac.TransformBlock(ba, 0, iPad, ba, 0);
						outMac.TransformFinalBlock(new byte[0], 0, 0);
						SystemUtils.CopyElements(CryptoUtilities.GetHashValue(outMac), 0, ba, iPad, this.outMacLength);
					}
					// Without encrypt-then-MAC the MAC was taken over plaintext above, and the
					// whole packet except the MAC is encrypted last.
					if (outCipher != null && !outEtm)
					{
						TransformCounter(outCipher, ivOutCounter, ba, 0, iPad, ba, 0);
					}
				}
			}
			catch (System.Exception ex)
			{
				// Any framing or crypto failure drops the connection and frees the writer flag
				// before reporting 1014, because the stream can no longer stay in step with the
				// peer.
				string message = "Error encrypting packet: " + PgpException.GetMessage(ex);
				try
				{
					SetConnected(false, false);
				}
				finally
				{
					lock (SyncLock)
					{
						isSendingPacket = false;
						DictionaryHelper.Commit(SyncLock);
					}
				}
				throw new PgpException(ex, 1014, message);
			}
			
			lock (SyncLock)
			{
				PgpException blockError = null;
				try
				{
					// Non-blocking sends go through SendQueued, which keeps the unsent tail in
					// pendingSend when the socket would block.
					if (nonBlocking)
					{
						SendQueued(ba, iPad + this.outMacLength);
					}
					else
					{
						this.SendSegment(ba, 0, iPad + this.outMacLength, 1);
					}
				}
				catch (System.Exception e)
				{
					// A would-block (135) still counts as sent, because the rest is queued, so
					// outSequence advances before the error is rethrown. Any other failure
					// disconnects and throws 1000 without advancing it.
					if (e is PgpException && ((PgpException) e).GetErrorCode() == 135)
					{
						blockError = (PgpException) e;
					}
					else
					{
						try
						{
							SetConnected(false, false);
						}
						finally
						{
							isSendingPacket = false;
						}
						string msg = "Error sending packet: " + PgpException.GetMessage(e);
						throw new PgpException(e, 1000, msg);
					}
				}
				
				// The count of bytes since the last exchange adds the padded size without the MAC,
				// and only after keys are in place. The threshold itself is checked in
				// OnDataReceived.
				this.outSequence++;
				
				isSendingPacket = false;
				if (this.kexState == KexStateComplete)
				{
					bytesSinceKex += iPad;
				}
				
				if (blockError != null)
				{
					throw blockError;
				}

				DictionaryHelper.Commit(SyncLock);
			}
		}
		
		/// <summary> Closes the connection, waiting for a packet being sent or awaited. </summary>
		internal override void RaiseInterrupt()
		{
			// The closing flag makes concurrent callers skip the wait loop; the first caller waits
			// for an in-flight send or message wait before the base interrupts the connection.
			if (!IsConnected())
				return;
			lock (SyncLock)
			{
				if (!isClosing)
				{
					isClosing = true;
					while (isSendingPacket || waitingForMessage)
						((ExpectSession)this).GetSyncLock();
				}
				base.RaiseInterrupt();
				isClosing = false;
				DictionaryHelper.Commit(SyncLock);
			}
		}
		
		/// <summary>
		/// Receives the next queued packet in the SSH protocol stream.
		/// </summary>
		protected internal ByteBuffer4 ReceivePacket()
		{
			// Blocks until a packet is queued, and throws 1001 if the connection drops while
			// waiting.
			lock (SyncLock)
			{
				while (receivedPackets.GetCount() == 0)
				{
					((ExpectSession)this).GetSyncLock();
					if (!IsConnected())
					{
						string msg = "Encountered error while waiting for packet: remote end disconnected.";
						throw new PgpException(1001, msg);
					}
				}

				// The packet is fetched before the finally removes it, so the caller gets the head
				// of the queue and it leaves the queue exactly once.
				try
				{
					return (ByteBuffer4)receivedPackets.Get(0);
				}
				finally
				{
					receivedPackets.RemoveIndex(0);
				}
			}
		}
		
		/// <summary> Sends a disconnect message to the remote host. </summary>
		protected internal void Log(int code, string description)
		{
			// Sends DISCONNECT (message 1) with the code, the description and an empty language
			// tag. SendPacket waits for a finished key exchange first.
			LogInfo("Disconnecting: [" + code.ToString() + "] " + description);
			ByteBuffer4 packet = NewPacket(1);
			packet.AppendInt32(code);
			packet.AppendString(description);
			packet.AppendString("");
			SendPacket(packet);
		}
		
		/// <summary> Sends a disconnect message and closes the connection. </summary>
		protected internal void Disconnect(int code, string description)
		{
			// The message is sent before the socket is marked disconnected, so it can still go
			// out.
			Log(code, description);
			SetConnected(false, false);
		}
		
		/// <summary> Verifies the signature of the supplied data with the given public key blob. </summary>
		protected internal bool VerifySignature(byte[] keyBlob, string algorithm, byte[] signature, byte[] data)
		{
			// Wraps the raw key blob in a CertificateManager2 built with type 10 so the common
			// verifier can extract key parameters.
			return VerifySignatureWithKey(new CertificateManager2(10, keyBlob, "", ""), algorithm, signature, data);
		}

		protected internal bool VerifySignatureWithKey(CertificateManager2 certificate, string algorithm, byte[] signature, byte[] data)
		{
			// The blob is a name string followed by a length-prefixed signature. A non-empty
			// expected algorithm must equal the name exactly, otherwise 1010 is thrown.
			ByteBuffer4 msg = new ByteBuffer4(signature);
			byte[] sig = null;

			if (expectRawSignature)
			{
				sig = signature;
			}
			else
			{
				// Check that the algorithm in the signature blob is the one expected
				string temp = msg.ReadString();
				if (algorithm.Length > 0 && !algorithm.Equals(temp))
				{
					string msg1 = "Cannot verify signature: found public key algorithm \"" + temp + "\" while parsing signature blob; expected \"" + algorithm + "\".";
					throw new PgpException(1010, msg1);
				}
				
				sig = msg.ReadLengthPrefixed();
			}
			
			object key = GetKeyParameters(certificate, true);
			
			// The hash defaults to SHA1. The rsa-sha2 names select SHA256 or SHA512, and for curve
			// keys the curve id overrides this below.
			string alg = "SHA1";
			
			if (algorithm.Equals("rsa-sha2-256"))
			{
				alg = "SHA256";
			}
			else if (algorithm.Equals("rsa-sha2-512"))
			{
				alg = "SHA512";
			}
			
			// Curve ids 0, 1 and CurveP521 select SHA256, SHA384 and SHA512. Edwards keys pass a
			// null hash, so VerifyData signs over the raw message.
			if (key is CertificateKey)
			{
				CertificateKey aKey = (CertificateKey) key;
								
				if (aKey.curveId == 0)
				{
					alg = "SHA256";
				}
				else if (aKey.curveId == 1)
				{
					alg = "SHA384";
				}
				else if (aKey.curveId == CertificateKey.CurveP521)
				{
					alg = "SHA512";
				}
				
				if (aKey.IsEdwardsCurve())
				{
					alg = null;
				}
				else
				{
					// An ECDSA signature arrives as two length-prefixed integers, r then s. Each
					// is PadLeft'ed to the key size and concatenated, because that is the
					// fixed-width layout VerifyData receives.
					ByteBuffer4 tmpMsg = new ByteBuffer4(sig);
					ByteBuffer2 tmpBytes = new ByteBuffer2();
					tmpBytes.Append(CertificateKey.PadLeft(tmpMsg.ReadLengthPrefixed(), aKey.GetKeySize()));
					tmpBytes.Append(CertificateKey.PadLeft(tmpMsg.ReadLengthPrefixed(), aKey.GetKeySize()));
					sig = tmpBytes.ToByteArray();
				}
			}

			return CryptoUtilities.VerifyData(key, sig, data, alg);
		}

		private static byte[] ToUnsignedBytes(BigIntegerValue value)
		{
			// Strips one leading zero sign byte from the two's-complement form, for example {0x00,
			// 0x80, 0x01} becomes {0x80, 0x01}. Null stays null.
			if (value == null)
				return null;

			byte[] val = value.ToByteArray();
			if (val[0] == 0)
				val = StringHelper.CopyRange(val, 1, val.Length - 1);

			return val;
		}

		private static void AppendMpint(ByteBuffer4 buffer, byte[] value)
		{
			// Prefixes a zero byte when the top bit is set so the value reads as positive, for
			// example {0x80} becomes {0x00, 0x80}. An empty array throws at value[0].
			if (value[0] > 127)
			{
				byte[] tmp = new byte[value.Length + 1];
				SystemUtils.CopyElements(value, 0, tmp, 1, value.Length);
				tmp[0] = (byte)0;
				value = tmp;
			}

			buffer.AppendPrefixed(value);
		}

		/// <summary>
		/// Returns the parameters of the key in a certificate.
		/// </summary>
		/// <param name="certificate">The certificate</param>
		/// <param name="publicOnly">true to get only the public parameters</param>
		/// <returns>null if no key, RSAParameters for an RSA key, the result of
		/// CertificateEncoding for an ECDSA or EdDSA key, or DSAParameters for a DSA key</returns>
		public static object GetKeyParameters(CertificateManager2 certificate, bool publicOnly)
		{
			// Key algorithm id 1 builds RSAParameters, 3 and 4 are delegated to
			// CertificateEncoding, and any other id is treated as DSA. With publicOnly no private
			// key is fetched. Null comes back when neither half exists.
			if (certificate.GetKeyAlgorithmId() == 1)
			{
				IValueProvider priv = null;
				if (!publicOnly)
				{
					priv = (IValueProvider)certificate.GetPrivateKey();
				}

				IItemProvider pub = (IItemProvider)certificate.GetPublicKey();

				if (priv == null && pub == null)
				{
					return null;
				}

				// The private fields are applied after the public ones, so when both exist the
				// private key's modulus is the one kept.
				System.Security.Cryptography.RSAParameters pk = new System.Security.Cryptography.RSAParameters();
				if (pub != null)
				{
					pk.Modulus = ToUnsignedBytes(pub.Modulus());
					pk.Exponent = ToUnsignedBytes(pub.PublicExponent());
				}
				if (priv != null)
				{
					pk.Modulus = ToUnsignedBytes(priv.Modulus());
					pk.D = ToUnsignedBytes(priv.PublicExponent());
					if (priv is IFullProvider)
					{
						IFullProvider priv_rsa = (IFullProvider)priv;
						pk.Exponent = ToUnsignedBytes(priv_rsa.PrivateExponent());
						pk.P = ToUnsignedBytes(priv_rsa.Prime1());
						pk.Q = ToUnsignedBytes(priv_rsa.Prime2());
						pk.DP = ToUnsignedBytes(priv_rsa.Exponent1());
						pk.DQ = ToUnsignedBytes(priv_rsa.Exponent2());
						pk.InverseQ = ToUnsignedBytes(priv_rsa.Coefficient());
					}
				}

				return pk;
			}

			// CertificateEncoding builds a single object from whichever halves are present.
			if (certificate.GetKeyAlgorithmId() == 3)
			{
				IExtendedProvider priv = null;
				if (!publicOnly)
				{
					priv = (IExtendedProvider)certificate.GetPrivateKey();
				}

				IExtendedSource pub = (IExtendedSource)certificate.GetPublicKey();

				if (priv == null && pub == null)
				{
					return null;
				}

				return CertificateEncoding.BuildEcParameters(priv, pub);
			}

			if (certificate.GetKeyAlgorithmId() == 4)
			{
				EdPrivateKey priv = null;
				if (!publicOnly)
				{
					priv = (EdPrivateKey)certificate.GetPrivateKey();
				}

				EdPublicKey pub = (EdPublicKey)certificate.GetPublicKey();

				if (priv == null && pub == null)
				{
					return null;
				}

				return CertificateEncoding.BuildEdParameters(priv, pub);
			}

			// DSA domain parameters come from the public key when present, otherwise from the
			// private key.
			IRecordProvider priv_dsa = null;
			if(!publicOnly)
			{
				priv_dsa = (IRecordProvider)certificate.GetPrivateKey();
			}

			IContainer pub_dsa = (IContainer)certificate.GetPublicKey();

			if (priv_dsa == null && pub_dsa == null)
			{
				return null;
			}

			System.Security.Cryptography.DSAParameters pk2 = new System.Security.Cryptography.DSAParameters();
			IGroupFactory dp = null;
			if (pub_dsa != null)
			{
				pk2.Y = ToUnsignedBytes(pub_dsa.PublicValue());
				dp = pub_dsa.Parameters();
			}
			if (priv_dsa != null)
			{
				pk2.X = ToUnsignedBytes(priv_dsa.PrivateValue());
				if (pub_dsa == null)
				{
					dp = priv_dsa.Parameters();
				}
			}
			if (dp != null)
			{
				pk2.P = ToUnsignedBytes(dp.Prime());
				pk2.G = ToUnsignedBytes(dp.Generator());
				pk2.Q = ToUnsignedBytes(dp.Subprime());
			}

			return pk2;
		}

		/// <summary> Signs the specified data with the local private key.
		/// 
		/// </summary>
		/// <param name="output">ByteBuffer4 object to write the signature to.
		/// </param>
		/// <param name="data">Data to be signed.
		/// </param>
		/// <param name="algorithm">The signature algorithm name.
		/// </param>
		protected internal void SignData(ByteBuffer4 output, byte[] data, string algorithm)
		{
			// Builds a signature blob with the client certificate's private key: a 32-bit total
			// length, the algorithm name, then the length-prefixed signature. Crypto failures
			// become 1013.
			try
			{
				byte[] ret = null;
				object key = null;
				string alg = "SHA1";
				
				key = GetKeyParameters(clientCertificate, false);

				if (key is CertificateKey)
				{
					CertificateKey aKey = (CertificateKey) key;
					
					if (aKey.curveId == 0)
					{
						alg = "SHA256";
					}
					else if (aKey.curveId == 1)
					{
						alg = "SHA384";
					}
					else if (aKey.curveId == CertificateKey.CurveP521)
					{
						alg = "SHA512";
					}
					else if (aKey.IsEdwardsCurve())
					{
						alg = null;
					}
				}

				// Certificate algorithm names map to their plain signature names. The rsa-sha2
				// names force SHA256 or SHA512; ssh-rsa and its certificate name keep the default
				// hash.
				if (algorithm.Equals("ssh-rsa-cert-v01@openssh.com"))
				{
					algorithm = "ssh-rsa";
				}
				else if (algorithm.Equals("rsa-sha2-256-cert-v01@openssh.com") ||
						algorithm.Equals("rsa-sha2-256"))
				{
					alg = "SHA256";
					algorithm = "rsa-sha2-256";
				}
				else if (algorithm.Equals("rsa-sha2-512-cert-v01@openssh.com") ||
						algorithm.Equals("rsa-sha2-512"))
				{
					alg = "SHA512";
					algorithm = "rsa-sha2-512";
				}

				ret = CryptoUtilities.SignData(key, data, alg);
				
				// ECDSA output is split into equal halves r and s. Each half goes through
				// AddLeadingZero and is length-prefixed, giving two separate integers.
				if (key is CertificateKey && !((CertificateKey)key).IsEdwardsCurve())
				{
					ByteBuffer4 tmpMsg = new ByteBuffer4();
					int strLen = ret.Length / 2;
					tmpMsg.AppendPrefixed(CryptoUtilities.AddLeadingZero(StringHelper.CopyRange(ret, 0, strLen)));
					tmpMsg.AppendPrefixed(CryptoUtilities.AddLeadingZero(StringHelper.CopyRange(ret, strLen, strLen)));
					ret = tmpMsg.ToArray();
				}
				
				string c = "";
				
				// RSA keeps the caller's name, or ssh-rsa when empty; curve keys are named from
				// their curve id; other keys use the caller's name, or ssh-dss when empty.
				if (key is System.Security.Cryptography.RSAParameters)
				{
					if(!StringHelper.IsEmpty(algorithm))
					{
						c = algorithm;
					}
					else
					{
						c = "ssh-rsa";
					}
				}
				else if (key is CertificateKey)
				{
					CertificateKey aKey = (CertificateKey) key;
					
					if (aKey.curveId == 0)
					{
						c = "ecdsa-sha2-nistp256";
					}
					else if (aKey.curveId == 1)
					{
						c = "ecdsa-sha2-nistp384";
					}
					else if (aKey.curveId == CertificateKey.CurveP521)
					{
						c = "ecdsa-sha2-nistp521";
					}
					else if (aKey.curveId == 3)
					{
						c = "ssh-ed25519";
					}
					else if (aKey.curveId == 4)
					{
						c = "ssh-ed448";
					}
				}
				else if (!StringHelper.IsEmpty(algorithm))
				{
					c = algorithm;
				}
				else
				{
					c = "ssh-dss";
				}

				// The leading length counts two 4-byte prefixes plus the name and signature. For
				// example, "rsa-sha2-256" with a 256-byte signature gives 12 + 256 + 8 = 276.
				output.AppendInt32(c.Length + ret.Length + 8);
				output.AppendString(c);
				output.AppendPrefixed(ret);
			}
			catch (CryptoException2 ose)
			{
				string msg = "Cannot sign data: " + PgpException.GetMessage(ose);
				throw new PgpException(1013, msg);
			}
		}
		
		/// <summary> Sends a channel data packet with a part of an array.
		/// 
		/// </summary>
		/// <param name="channel">The channel to write to.
		/// </param>
		/// <param name="data">Source array.
		/// </param>
		/// <param name="offset">The first byte to read from the source array.
		/// </param>
		/// <param name="count">The number of bytes to write.
		/// </param>
		protected internal virtual void SendChannelDataPacket(SshChannel channel, byte[] data, int offset, int count)
		{
			// CHANNEL_DATA (94) carries the peer's channel number and the length-prefixed slice.
			ByteBuffer4 msg = NewPacket(94);
			msg.AppendInt32(channel.GetRemoteChannelId());
			msg.AppendLengthPrefixed(data, offset, count);

			SendPacket(msg);
			
			// The remote window is charged only after the packet is written.
			channel.ConsumeRemoteWindow(count);

			// Sending data counts as activity and pushes the idle deadline forward.
			if (channel.GetExtendedDataMode() > 0)
			{
				channel.SetLocalWindow(SystemUtils.GetUnixTimeMillis() + channel.GetExtendedDataMode() * TimeoutInMilliseconds);
			}
		}


		/// <summary>
		/// Writes data to a channel, waiting for the remote window to open.
		/// Packets are segmented on the basis of the packet size.
		/// </summary>
		/// <param name="channel">The channel to write to.
		/// </param>
		/// <param name="data">Source array.
		/// </param>
		/// <param name="offset">The first byte to read from the source array.
		/// </param>
		/// <param name="count">The number of bytes to write.
		/// </param>
		protected internal virtual void WriteChannelData(SshChannel channel, byte[] data, int offset, int count)
		{
			// pos counts bytes of the slice already sent.
			int pos = 0;
			int length = 0;
			while (pos < count)
			{
				// While the peer's window is closed the loop keeps calling GetSyncLock and
				// rechecking. A dropped connection or a sent CLOSE throws 1001 instead of waiting
				// forever.
				while (channel.GetRemoteWindow() == 0L)
				{
					((ExpectSession)this).GetSyncLock();
					if (!IsConnected() || channel.IsCloseSent())
					{
						string message = "Cannot send channel data: remote end disconnected before adjusting window.";
						throw new PgpException(1001, message);
					}
				}
				lock (SyncLock)
				{
					// Each chunk is sized and sent under SyncLock, so the window reading and the
					// send that uses it cannot interleave with another writer.
					length = channel.ComputeReadCount(count - pos, this.maxPacketSize);
					SendChannelDataPacket(channel, data, offset + pos, length);
					pos += length;
				}
			}
		}
		
		/// <summary> Writes data to a channel. This method blocks until all of
		/// the data has been written.
		/// </summary>
		protected internal void WriteChannelDataBlocking(SshChannel channel, byte[] data)
		{
			// Sends the whole array in window- and packet-sized chunks.
			WriteChannelData(channel, data, 0, data.Length);
		}

		/// <summary> Writes data to a channel without blocking. </summary>
		protected internal void WriteChannelDataNonBlocking(SshChannel channel, byte[] data)
		{
			// Throws 135 as soon as it cannot continue; the caller retries after OnChannelOpened
			// fires.
			WriteChannelDataRange(channel, data, 0, data.Length);
		}

		/// <summary> Writes data to a channel without blocking; throws when the
		/// channel is blocked, the remote window is 0 or the keys are being exchanged.
		/// 
		/// </summary>
		/// <param name="channel">The channel to write to.
		/// </param>
		/// <param name="data">Source array.
		/// </param>
		/// <param name="offset">The first byte to read from the source array.
		/// </param>
		/// <param name="count">The number of bytes to write.
		/// </param>
		protected internal void WriteChannelDataRange(SshChannel channel, byte[] data, int offset, int count)
		{
			// BufferLimit is reused as the count of bytes this call has sent so far; it starts at
			// 0 and is read when the call throws.
			channel.SetBufferLimit(0);
			// Any pending bit from an earlier blocked write stops a new write at once, so data
			// from two calls cannot interleave.
			if (!channel.HasNoPending())
			{
				throw new PgpException(135, "The channel is blocked. Please try to send later.");
			}

			// Each stop sets the matching pending bit so that HandleChannelEof or ResumeChannels
			// can clear it and report the channel writable.
			while(channel.GetBufferLimit() < count)
			{
				if (!IsKeyExchangeDone())
				{
					channel.SetPendingCount(channel.GetPendingCount() | ChannelFlagKeyExchange);
					throw new PgpException(135, "The channel key-reexchange is started. Please try to send later.");
				}
				if (channel.GetRemoteWindow() == 0L)
				{
					channel.SetPendingCount(channel.GetPendingCount() | ChannelFlagWindowFull);
					throw new PgpException(135, "The channel's remote window is 0. Please try to send later.");
				}
				// Offsets continue from BufferLimit, so each packet takes the next unsent slice.
				int length = channel.ComputeReadCount(count - channel.GetBufferLimit(), this.maxPacketSize);
				ByteBuffer4 msg = NewPacket(94);
				msg.AppendInt32(channel.GetRemoteChannelId());
				msg.AppendLengthPrefixed(data, offset + channel.GetBufferLimit(), length);
				try
				{
					WritePacket(msg, false, true);
				}
				catch (PgpException e)
				{
					// A 135 from the send means the packet was accepted with its tail queued in
					// pendingSend, so the window and progress are updated before rethrowing. A
					// 1130 means earlier queued bytes could not be flushed and this packet was not
					// sent, so nothing is counted.
					if (e.GetErrorCode() == 135)
					{
						// The data has been queued
						channel.ConsumeRemoteWindow(length);
						channel.SetBufferLimit(channel.GetBufferLimit() + length);
						channel.SetPendingCount(channel.GetPendingCount() | ChannelFlagWouldBlock);
					}
					else if (e.GetErrorCode() == SshSessionBase.ErrorKexWouldBlock)
					{
						channel.SetPendingCount(channel.GetPendingCount() | ChannelFlagKeyExchange);
						throw new PgpException(135, "Operation would block");
					}
					else if (e.GetErrorCode() == 1130)
					{
						channel.SetPendingCount(channel.GetPendingCount() | ChannelFlagWouldBlock);
						throw new PgpException(135, "Operation would block.");
					}

					throw e;
				}
				
				// Reached only on a full send: charge the window and advance progress.
				channel.ConsumeRemoteWindow(length);
				channel.SetBufferLimit(channel.GetBufferLimit() + length);
			}
		}
		
		/// <summary> Sends a complete packet; when sending would block, the rest is queued
		/// and every channel is marked as blocked.
		/// </summary>
		protected internal void SendQueued(byte[] data, int length)
		{
			try
			{
				// On a would-block, every channel is marked blocked, since the shared socket is
				// full for all of them. The unsent tail, starting at the base's GetPendingCount()
				// offset, is kept in pendingSend; the error is rethrown either way.
				SendRaw(data, 0, length);
			}
			catch (PgpException e)
			{
				if (e.GetErrorCode() == 135)
				{
					System.Collections.IEnumerator enumerator = DictionaryHelper.GetKeys((System.Collections.IDictionary)channels);
					while (enumerator.MoveNext())
					{
						SshChannel bChannel = (SshChannel) DictionaryHelper.Get((System.Collections.IDictionary) channels, enumerator.Current);
						bChannel.SetPendingCount(bChannel.GetPendingCount() | ChannelFlagWouldBlock);
					}
					
					// Keep the part which has not been sent
					pendingSend.WriteRange(data, this.GetPendingCount(), length - this.GetPendingCount());
				}
				
				throw e;
			}
		}
		
		/// <summary> Reads packets from the SSH protocol stream until a packet of one of
		/// the given types appears; other packets are dispatched.
		/// </summary>
		/// <param name="messageTypes">The packet types which end the wait; empty for any packet.
		/// </param>
		protected internal ByteBuffer4 WaitForMessage(byte[] messageTypes)
		{
			// Set before taking the lock so RaiseInterrupt sees a waiter immediately.
			waitingForMessage = true;
			ByteBuffer4 ab = null;
			lock (SyncLock)
			{
				try
				{
					while (waitingForMessage)
					{
						ab = ReceivePacket();
						if (ab != null)
						{
							// The wait ends when the packet's type equals any listed type; the
							// loop stops at the first match.
							for (int i = 0; i < messageTypes.Length && waitingForMessage; i++)
							{
								waitingForMessage = !(GetMessageType(ab) == messageTypes[i]);
							}
							// An empty type list ends the wait with the first packet of any type.
							if (messageTypes.Length == 0)
								waitingForMessage = false;
							
							// Non-matching packets are dispatched. Their DispatchMessage result is
							// ignored, so a packet that nothing handles is discarded here.
							if (waitingForMessage)
							{
								DispatchMessage(ab);
							}
						}
					}
				}
				finally
				{
					waitingForMessage = false;
					DictionaryHelper.Commit(SyncLock);
				}
			}
			return ab;
		}
		
		/// <summary> Waits for a packet of the given type. </summary>
		protected internal ByteBuffer4 WaitForMessageType(byte messageType)
		{
			return this.WaitForMessage(new byte[]{messageType});
		}
		
		/// <summary> Sends a message and waits for a reply of the given type. </summary>
		protected internal ByteBuffer4 WaitForMessageAfterSend(ByteBuffer4 packet, byte replyType)
		{
			// Convenience form for a single reply type.
			return SendAndWait(packet, new byte[]{replyType});
		}
		
		/// <summary> Sends a message and waits for a reply of one of the given types. </summary>
		protected internal ByteBuffer4 SendAndWait(ByteBuffer4 packet, byte[] replyTypes)
		{
			// SyncLock is held across the send and the wait.
			lock (SyncLock)
			{
				SendPacket(packet);
				return this.WaitForMessage(replyTypes);
			}
		}
		
		/// <summary> Resets the protocol state, exchanges versions and starts the key exchange. </summary>
		protected internal virtual void ResetForRekey()
		{
			// Used to start a connection from scratch. Everything negotiated is discarded and the
			// preference lists are refiltered, using the FIPS kex filter in FIPS mode.
			compressionEnabled = false;
			if (SecurityProvider.FipsMode)
				kexAlgorithms = KeyExchangeAlgorithms.FilterFipsKexAlgorithms(kexAlgorithms);
			else
				kexAlgorithms = KeyExchangeAlgorithms.FilterKexAlgorithms(kexAlgorithms);
			hostKeyAlgorithms = KeyExchangeAlgorithms.FilterPublicKeyAlgorithms(hostKeyAlgorithms);
			encryptionAlgorithms = KeyExchangeAlgorithms.FilterCiphers(encryptionAlgorithms);
			macAlgorithms = KeyExchangeAlgorithms.FilterMacAlgorithms(macAlgorithms);
			compressionAlgorithms = KeyExchangeAlgorithms.FilterCompressionAlgorithms(compressionAlgorithms);
			// Sequence numbers restart at 0, which the peer also expects on a fresh connection.
			this.outSequence = 0;
			this.inSequence = 0;
			
			outCipher = null;
			inCipher = null;
			outMac = null;
			inMac = null;
			
			inEtm = false;
			outEtm = false;
			this.outMacLength = 0;
			this.inMacLength = 0;
			this.inMacIndex = 0;
			
			deflateBuffer = SecurityProvider.EmptyBytes2;
			inflateBuffer = SecurityProvider.EmptyBytes2;
			inMacBuffer = SecurityProvider.EmptyBytes2;
			
			deflater = null;
			inflater = null;
			
			deflaterInitialized = false;
			inflaterInitialized = false;
			
			this.readState = ReadStateStart;
			this.inPacketLength = this.inRead = this.inDecrypted = 0;
			this.outBlockSize = 8;
			this.inBlockSize = 8;
			
			dhPrime = null;
			dhGenerator = null;
			dhPublic = null;
			dhServerValue = null;
			dhClientValue = null;
			dhSharedSecret = null;
			keyHashAlgorithm = null;
			exchangeHash = null;
			sessionId = null;
			
			localVersion = "";
			localKexHeader = "";
			
			clientKexCookie = null;
			serverKexCookie = null;
			hostKeyBytes = null;

			// All channels and queued packets are dropped; channel ids restart at 0.
			this.nextChannelId = 0;
			channels.Clear();
			receivedPackets.Clear();
			
			remoteSigAlgorithms = "";

			extInfoClient = false;

			// After the reset: base session reset, version lines exchanged, then a blocking key
			// exchange.
			ResetSession();
			
			ExchangeVersions();
			
			StartKeyExchange();
		}
		
		/// <summary> Exchanges version string information with the remote host. </summary>
		protected internal void ExchangeVersions()
		{
			// The hook receives the version before it is sent as a line.
			SendVersion(LocalVersion);
			LogInfo("Sending local version: \"" + LocalVersion + "\".");
			this.SendLine(LocalVersion);
			
			// The peer's identification is read line by line in single-line mode while
			// OnDataReceived ignores the bytes.
			SetRawSocketData(SecurityProvider.CrLfBytes);
			
			// get the ident string: the first line that starts with 'SSH-'.
			SetSingleLineMode(true);
			string remoteStr = null;
			string line = "";
			// Lines before the one starting with "SSH-" are kept, joined by CRLF, and stop at
			// 65536 characters. For "banner" then "SSH-2.0-Peer", line becomes
			// "banner\r\nSSH-2.0-Peer" and remoteStr is "SSH-2.0-Peer".
			while (true)
			{
				remoteStr = this.ReceiveCount(SshSessionBase.MaxVersionLineLength);
				line += remoteStr;
				if (remoteStr.StartsWith("SSH-", System.StringComparison.Ordinal) || line.Length >= 65536)
					break;
				line += "\r\n";
			}
			// Only the identification line is checked. With failOnBadVersion false, a mismatch is
			// reported and the session continues.
			if (!MatchesVersionPattern(remoteStr, versionPattern))
			{
				string errMSG = "Unrecognized remote SSH version string format: " + remoteStr;
				PgpException pe = new PgpException(1002, errMSG);
				if (failOnBadVersion)
				{
					throw pe;
				}
				else
				{
					ReportError(pe);
				}
			}
			LogInfo("Read remote version string: \"" + remoteStr + "\".");
			// The hook receives all the text read, including any banner lines.
			SendKexInit(line);

			SetSingleLineMode(false);

			SetRawSocketData(SecurityProvider.EmptyBytes2);
		}


		/// <summary> Sends the local algorithm list to the remote system, as specified
		/// in the SSH2 key exchange protocol.
		/// </summary>
		protected internal void SendAlgorithmList()
		{
			// SSH_MSG_KEXINIT
			LogInfo("Preparing algorithm negotiation.");

			// Add RFC 8308 support.
			string __enableServerSigAlgs = StringHelper.Join(kexAlgorithms, ",") + ((base.GetRecordFile() && advertiseExtInfo) ? ",ext-info-c" : "");

			// KEXINIT (20): the cookie, the kex list (with ext-info-c when enabled), the host key
			// list, then the cipher, MAC and compression lists each sent once per direction from
			// the same local list.
			ByteBuffer4 acS = NewPacket(20); // SSH_MSG_KEXINIT
			// The 16 cookie bytes are written as zeros.
			acS.AppendZeros(16); // cookie
			acS.AppendString(__enableServerSigAlgs);
			acS.AppendString(StringHelper.Join(hostKeyAlgorithms, ","));
			// client->server
			acS.AppendString(StringHelper.Join(encryptionAlgorithms, ","));
			// server->client
			acS.AppendString(StringHelper.Join(encryptionAlgorithms, ","));
			// client->server
			acS.AppendString(StringHelper.Join(macAlgorithms, ","));
			// server->client
			acS.AppendString(StringHelper.Join(macAlgorithms, ","));
			// client->server
			acS.AppendString(StringHelper.Join(compressionAlgorithms, ","));
			// server->client
			acS.AppendString(StringHelper.Join(compressionAlgorithms, ","));
			// languages
			acS.AppendString("");
			acS.AppendString("");
			// first_kex_packet_follows is always false here, so no guessed packet follows.
			acS.AppendBool(false); // first_kex_packet_follows
			// An empty length-prefixed field fills the reserved word. SendData then receives the
			// payload without the 5-byte header area, before the packet is sent.
			acS.AppendPrefixed(SecurityProvider.EmptyBytes2);
			// reserved for future extension
			SendData(acS.CopyFrom(5));

			// State 0 marks that our KEXINIT is out and the peer's is awaited.
			this.kexState = KexStateStart;

			LogInfo("Sending local enabled algorithm list.");
			LogAlgorithms(true, StringHelper.Tokenize(__enableServerSigAlgs, ",", true), hostKeyAlgorithms, encryptionAlgorithms, macAlgorithms, compressionAlgorithms);
			// Sent with allowDuringKex true, since ordinary sends are held until this exchange
			// completes.
			SendPacketDuringKex(acS, true);
		}

		public void SetHostKeyBytes(byte[] hostKey)
		{
			hostKeyBytes = hostKey;
		}

		public BigIntegerValue GetDhServerValue()
		{
			return dhServerValue;
		}

		public BigIntegerValue GetDhClientValue()
		{
			return dhClientValue;
		}

		public BigIntegerValue GetDhSharedSecret()
		{
			return dhSharedSecret;
		}

		public void SetDhPublicHex(string hexValue)
		{
			this.SetDhPublic(new BigIntegerValue(hexValue, 16));
		}

		public string GetDhPublicHex()
		{
			// Returns "" until an exponent has been chosen.
			if(dhPublic == null)
			{
				return "";
			}
			return dhPublic.ToString(16);
		}
		
		/// <summary>
		/// Sets the Diffie-Hellman group and hash for the negotiated key exchange
		/// algorithm, and generates a new random exponent.
		/// </summary>
		public void PrepareDhGroup()
		{
			// Maps KeyExchangeName to a fixed prime, generator 2, a bit size and the exchange-hash
			// algorithm, then draws a fresh random exponent. Only the finite-field names below set
			// the group; any other name leaves bits at 0 and reuses whatever group is stored.
			int bits = 0;
			try
			{
				// The fixed-group branches differ only in prime, bit size and hash algorithm.
				if (KeyExchangeName.Equals(KeyExchangeAlgorithms.DhGroup1Sha1Name))
				{
					dhPrime = new BigIntegerValue("FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE65381FFFFFFFFFFFFFFFF", 16);
					dhGenerator = new BigIntegerValue("2", 10);
					bits = 1024;
					keyHashAlgorithm = CryptoUtilities.CreateHashAlgorithm("SHA1");
				}
				else if (KeyExchangeName.Equals(KeyExchangeAlgorithms.DhGroup14Sha1Name))
				{
					dhPrime = new BigIntegerValue("FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3BE39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA051015728E5A8AACAA68FFFFFFFFFFFFFFFF", 16);
					dhGenerator = new BigIntegerValue("2", 10);
					bits = 2048;
					keyHashAlgorithm = CryptoUtilities.CreateHashAlgorithm("SHA1");
				}
				else if (KeyExchangeName.Equals(KeyExchangeAlgorithms.DhGroup14Sha256Name))
				{
					dhPrime = new BigIntegerValue("FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3BE39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA051015728E5A8AACAA68FFFFFFFFFFFFFFFF", 16);
					dhGenerator = new BigIntegerValue("2", 10);
					bits = 2048;
					keyHashAlgorithm = CryptoUtilities.CreateHashAlgorithm("SHA256");
				}
				else if (KeyExchangeName.Equals(KeyExchangeAlgorithms.DhGroup16Sha512Name))
				{
					dhPrime = new BigIntegerValue("FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3BE39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA051015728E5A8AAAC42DAD33170D04507A33A85521ABDF1CBA64ECFB850458DBEF0A8AEA71575D060C7DB3970F85A6E1E4C7ABF5AE8CDB0933D71E8C94E04A25619DCEE3D2261AD2EE6BF12FFA06D98A0864D87602733EC86A64521F2B18177B200CBBE117577A615D6C770988C0BAD946E208E24FA074E5AB3143DB5BFCE0FD108E4B82D120A92108011A723C12A787E6D788719A10BDBA5B2699C327186AF4E23C1A946834B6150BDA2583E9CA2AD44CE8DBBBC2DB04DE8EF92E8EFC141FBECAA6287C59474E6BC05D99B2964FA090C3A2233BA186515BE7ED1F612970CEE2D7AFB81BDD762170481CD0069127D5B05AA993B4EA988D8FDDC186FFB7DC90A6C08F4DF435C934063199FFFFFFFFFFFFFFFF", 16);
					dhGenerator = new BigIntegerValue("2", 10);
					bits = 4096;
					keyHashAlgorithm = CryptoUtilities.CreateHashAlgorithm("SHA512");
				}
				else if (KeyExchangeName.Equals(KeyExchangeAlgorithms.DhGroup18Sha512Name))
				{
					dhPrime = new BigIntegerValue("FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3BE39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA051015728E5A8AAAC42DAD33170D04507A33A85521ABDF1CBA64ECFB850458DBEF0A8AEA71575D060C7DB3970F85A6E1E4C7ABF5AE8CDB0933D71E8C94E04A25619DCEE3D2261AD2EE6BF12FFA06D98A0864D87602733EC86A64521F2B18177B200CBBE117577A615D6C770988C0BAD946E208E24FA074E5AB3143DB5BFCE0FD108E4B82D120A92108011A723C12A787E6D788719A10BDBA5B2699C327186AF4E23C1A946834B6150BDA2583E9CA2AD44CE8DBBBC2DB04DE8EF92E8EFC141FBECAA6287C59474E6BC05D99B2964FA090C3A2233BA186515BE7ED1F612970CEE2D7AFB81BDD762170481CD0069127D5B05AA993B4EA988D8FDDC186FFB7DC90A6C08F4DF435C93402849236C3FAB4D27C7026C1D4DCB2602646DEC9751E763DBA37BDF8FF9406AD9E530EE5DB382F413001AEB06A53ED9027D831179727B0865A8918DA3EDBEBCF9B14ED44CE6CBACED4BB1BDB7F1447E6CC254B332051512BD7AF426FB8F401378CD2BF5983CA01C64B92ECF032EA15D1721D03F482D7CE6E74FEF6D55E702F46980C82B5A84031900B1C9E59E7C97FBEC7E8F323A97A7E36CC88BE0F1D45B7FF585AC54BD407B22B4154AACC8F6D7EBF48E1D814CC5ED20F8037E0A79715EEF29BE32806A1D58BB7C5DA76F550AA3D8A1FBFF0EB19CCB1A313D55CDA56C9EC2EF29632387FE8D76E3C0468043E8F663F4860EE12BF2D5B0B7474D6E694F91E6DBE115974A3926F12FEE5E438777CB6A932DF8CD8BEC4D073B931BA3BC832B68D9DD300741FA7BF8AFC47ED2576F6936BA424663AAB639C5AE4F5683423B4742BF1C978238F16CBE39D652DE3FDB8BEFC848AD922222E04A4037C0713EB57A81A23F0C73473FC646CEA306B4BCBC8862F8385DDFA9D4B7FA2C087E879683303ED5BDD3A062B3CF5B3A278A66D2A13F83F44F82DDF310EE074AB6A364597E899A0255DC164F31CC50846851DF9AB48195DED7EA1B1D510BD7EE74D73FAF36BC31ECFA268359046F4EB879F924009438B481C6CD7889A002ED5EE382BC9190DA6FC026E479558E4475677E9AA9E3050E2765694DFC81F56E880B96E7160C980DD98EDD3DFFFFFFFFFFFFFFFFF", 16);
					dhGenerator = new BigIntegerValue("2", 10);
					bits = 8192;
					keyHashAlgorithm = CryptoUtilities.CreateHashAlgorithm("SHA512");
				}
				else if (KeyExchangeName.Equals(KeyExchangeAlgorithms.DhGexSha1Name) || KeyExchangeName.Equals(KeyExchangeAlgorithms.DhGexSha256Name))
				{
					// Group exchange takes the first entry of GroupSizes at least
					// kexAlgorithmStrength.
					int index = -1;
					for (int i = 0; i < KeyExchangeAlgorithms.GroupSizes.Length; i++)
					{
						if (KeyExchangeAlgorithms.GroupSizes[i] >= this.kexAlgorithmStrength)
						{
							index = i;
							break;
						}
					}
					// When no entry is large enough, a request under 1024 falls back to index 0
					// and any larger request to the last entry.
					if (index < 0)
					{
						if (this.kexAlgorithmStrength < 1024)
						{
							index = 0;
						}
						else
						{
							index = KeyExchangeAlgorithms.GroupSizes.Length - 1;
						}
					}
					dhPrime = new BigIntegerValue(KeyExchangeAlgorithms.GroupPrimes[index], 16);
					dhGenerator = new BigIntegerValue("2", 10);
					bits = dhPrime.BitLength();
					try
					{
						if (KeyExchangeName.Equals(KeyExchangeAlgorithms.DhGexSha256Name))
						{
							keyHashAlgorithm = CryptoUtilities.CreateHashAlgorithm("SHA256");
						}
						else
						{
							keyHashAlgorithm = CryptoUtilities.CreateHashAlgorithm("SHA1");
						}
					}
					catch (CryptoException2 ose)
					{
						string message = "Cannot set diffie-hellman group: " + PgpException.GetMessage(ose);
						throw new PgpException(SshSessionBase.ErrorDhGroup, message);
					}
				}
			}
			catch (CryptoException2 ose)
			{
				string message = "Cannot generate X: " + PgpException.GetMessage(ose);
				throw new PgpException(1006, message);
			}
			// The exponent has bits/8 random bytes and is positive (sign 1); for a 2048-bit group
			// that is 256 bytes. SetDhPublic then computes the client value from it.
			this.SetDhPublic(new BigIntegerValue(1, CryptoUtilities.GenerateRandomBytes(bits / 8)));
		}
		
		public void SetDhPublic(BigIntegerValue value)
		{
			dhPublic = value;
			// Needs dhGenerator and dhPrime set first; a null generator throws
			// NullReferenceException.
			SetClientDhValue(dhGenerator.ModPow(dhPublic, dhPrime));
		}

		protected internal virtual void ReadAlgorithmList(ByteBuffer4 packet)
		{
			// Parses the peer's KEXINIT and fixes every algorithm for this exchange; any category
			// with no common name throws 1003.
			LogInfo("Reading remote enabled algorithm list.");
			// The whole received payload goes to the SendRaw hook before any field is read.
			SendRaw(packet.ToArray());
			packet.ReadBytes(16); // skip cookie
			
			string[] serverKEXs = StringHelper.Split(packet.ReadString(), ",");
			string[] serverHostKeys = StringHelper.Split(packet.ReadString(), ",");
			string[] serverCryptosC2S = StringHelper.Split(packet.ReadString(), ",");
			string[] serverCryptosS2C = StringHelper.Split(packet.ReadString(), ",");
			string[] serverMACsC2S = StringHelper.Split(packet.ReadString(), ",");
			string[] serverMACsS2C = StringHelper.Split(packet.ReadString(), ",");
			string[] serverCompressionC2S = StringHelper.Split(packet.ReadString(), ",");
			string[] serverCompressionS2C = StringHelper.Split(packet.ReadString(), ",");

			LogAlgorithms(false, serverKEXs, serverHostKeys, serverCryptosC2S, serverMACsC2S, serverCompressionC2S);

			// Looked up in the peer's kex list as received.
			this.extInfoClient = StringHelper.Contains(serverKEXs, "ext-info-c");
			
			KeyExchangeName = NegotiateAlgorithm(kexAlgorithms, serverKEXs, "key exchange");
			ServerHostKeyName = NegotiateAlgorithm(hostKeyAlgorithms, serverHostKeys, "server host key");
			clientEncryptionName = NegotiateAlgorithm(encryptionAlgorithms, serverCryptosC2S, "client encryption");
			serverEncryptionName = NegotiateAlgorithm(encryptionAlgorithms, serverCryptosS2C, "server encryption");
			// An AEAD cipher carries its own tag, so no MAC is negotiated for that direction and
			// "none" is recorded.
			if (IsAeadAlgorithm(clientEncryptionName))
			{
				clientMacName = "none";
			}
			else
			{
				clientMacName = NegotiateAlgorithm(macAlgorithms, serverMACsC2S, "client MAC");
			}
			if (IsAeadAlgorithm(serverEncryptionName))
			{
				serverMacName = "none";
			}
			else
			{
				serverMacName = NegotiateAlgorithm(macAlgorithms, serverMACsS2C, "server MAC");
			}
			clientCompressionName = NegotiateAlgorithm(compressionAlgorithms, serverCompressionC2S, "client compression");
			serverCompressionName = NegotiateAlgorithm(compressionAlgorithms, serverCompressionS2C, "server compression");

			// Read languages.
			packet.ReadString();
			packet.ReadString();

			// first_kex_packet_follows
			strictKexRequired = false;
			// The flag is read after the two language lists. For example, if the peer lists "a,b",
			// sets the flag, and negotiation picks "b", the mismatch sets strictKexRequired.
			if (packet.ReadBool() && (!StringHelper.EqualsIgnoreCase(KeyExchangeName, serverKEXs[0])
				|| !StringHelper.EqualsIgnoreCase(ServerHostKeyName, serverHostKeys[0])))
				strictKexRequired = true;

			LogInfo("Algorithm negotiation complete.");
		}
		
		public void SetClientMode(bool clientMode)
		{
			isClientMode = clientMode;
		}
		
		public bool IsClientMode()
		{
			return isClientMode;
		}
		
		/// <summary> Sets the data size threshold for triggering a key renegotiation. </summary>
		public void SetKeyRenegotiationThreshold(long threshold)
		{
			renegotiationThreshold = threshold;
		}
		
		/// <summary> Returns the data size threshold, in bytes, for triggering a key renegotiation. </summary>
		public long GetKeyRenegotiationThreshold()
		{
			return renegotiationThreshold;
		}
		
		/// <summary> Starts a key exchange with the server and waits until it is complete. </summary>
		protected internal void StartKeyExchange()
		{
			// Throws 1001 before sending if not connected.
			if (!IsConnected())
			{
				string message = "Action impossible while not connected.";
				throw new PgpException(1001, message);
			}
			lock (SyncLock)
			{
				LogInfo("Beginning key exchange.");
				// KEXINIT is sent and sending is enabled under SyncLock. The loop then calls
				// GetSyncLock until kexState reaches 4, and throws 1001 if the connection drops
				// meanwhile.
				SendAlgorithmList();
				this.SetSendEnabled(true);

				while (this.kexState != KexStateComplete)
				{
					if (!IsConnected())
					{
						string message = "Other end disconnected during key negotiation.";
						throw new PgpException(1001, message);
					}
					((ExpectSession)this).GetSyncLock();
				}
			}
		}

		// Strip leading garbage before "SSH-".
		private string StripVersionPrefix(string version)
		{
			// The "SSH-" search ignores case. Text before it is cut only when found past position
			// 0, so "xxSSH-2.0-A" becomes "SSH-2.0-A", and a string without it is returned
			// unchanged.
			int off = version.ToUpper(System.Globalization.CultureInfo.InvariantCulture).IndexOf("SSH-", System.StringComparison.Ordinal);
			if (off > 0)
			{
				return StringHelper.Substring(version, off);
			}
			return version;
		}

		/// <summary> Computes the exchange hash using the information gathered about the connection. </summary>
		protected internal void BuildExchangeHashLegacy()
		{
			// FIPS-mode exchange hash. For non-ECDH kex a SetupKeys failure is tolerated: the hash
			// is then produced by DiffieHellman.DeriveSecret from the DH inputs instead of from a
			// plain shared secret.
			bool isECDH = KeyExchangeAlgorithms.IsEcdh(KeyExchangeName);
			bool pubKeyValidateOK = true;
			ByteBuffer4 msg;

			if (isECDH)
			{
				this.SetupKeys();
			}
			else
			{
				// Any exception from SetupKeys only switches to the fallback; ECDH failures
				// propagate.
				try
				{
					SetupKeys();
				}
				catch
				{
					pubKeyValidateOK = false;
				}

				if (!pubKeyValidateOK)
				{
					BigIntegerValue k;
					// The fallback computes the secret locally just to learn its byte length. When
					// base.GetRecordFile() is true, a length of 7 mod 8 throws 1200. Otherwise the
					// exponent is regenerated until the length is not 7 mod 8.
					if (base.GetRecordFile())
					{
						k = this.dhClientValue.ModPow(dhPublic, this.dhPrime);
						this.sharedSecretLength = k.ToByteArray().Length;
						if (this.sharedSecretLength % 8 == 7)
						{
							throw new PgpException(SshSessionBase.ErrorKeyLength, "key length mod 8 equals 7");
						}
					}
					else
					{
						k = this.dhServerValue.ModPow(dhPublic, this.dhPrime);
						this.sharedSecretLength = k.ToByteArray().Length;

						while (this.sharedSecretLength % 8 == 7)
						{
							PrepareDhGroup();
							k = this.dhServerValue.ModPow(dhPublic, this.dhPrime);
							this.sharedSecretLength = k.ToByteArray().Length;
						}
					}
				}
			}

			msg = new ByteBuffer4();

			msg.AppendString(StripVersionPrefix(localVersion));
			msg.AppendString(StripVersionPrefix(localKexHeader));
			msg.AppendPrefixed(clientKexCookie);
			msg.AppendPrefixed(serverKexCookie);
			msg.AppendPrefixed(hostKeyBytes);

			// Field order defines the hash and must match the peer. Group exchange adds the sizes,
			// prime, generator, server value and client value before the secret.
			if (KeyExchangeAlgorithms.IsGroupExchange(KeyExchangeName))
			{
				if (!useGroupSizes)
					msg.AppendInt32(this.kexWindowSize);
				msg.AppendInt32(this.kexAlgorithmStrength);
				if (!useGroupSizes)
					msg.AppendInt32(this.kexMaxPacketSize);

				msg.AppendPrefixed(dhPrime.ToByteArray());
				msg.AppendPrefixed(dhGenerator.ToByteArray());
				msg.AppendPrefixed(dhServerValue.ToByteArray());
				msg.AppendPrefixed(dhClientValue.ToByteArray());
				if (pubKeyValidateOK)
				{
					msg.AppendPrefixed(dhSharedSecret.ToByteArray());
				}
				else
				{
					// Without a secret value, the length word goes in its place, plus a zero byte
					// when the length is 1 mod 8; DeriveSecret completes the hash from these
					// bytes.
					msg.AppendInt32(this.sharedSecretLength);
					if (this.sharedSecretLength % 8 == 1)
					{
						msg.AppendByteInt(0);
					}
				}
			}
			else if (isECDH)
			{
				msg.AppendPrefixed(clientEcdhPublic);
				msg.AppendPrefixed(serverEcdhPublic);
				msg.AppendPrefixed(dhSharedSecret.ToByteArray());
			}
			else
			{
				msg.AppendPrefixed(dhServerValue.ToByteArray());
				msg.AppendPrefixed(dhClientValue.ToByteArray());
				if(pubKeyValidateOK)
				{
					msg.AppendPrefixed(dhSharedSecret.ToByteArray());
				}
				else
				{
					msg.AppendInt32(this.sharedSecretLength);
					if (this.sharedSecretLength % 8 == 1)
					{
						msg.AppendByteInt(0);
					}
				}
			}

			try
			{
				// Plain hashing when a secret exists. Otherwise DeriveSecret, with the argument
				// order of the client and server values chosen by base.GetRecordFile().
				if (isECDH || pubKeyValidateOK)
				{
					exchangeHash = keyHashAlgorithm.ComputeHash(msg.ToArray());
				}
				else if (base.GetRecordFile())
				{
					exchangeHash = DiffieHellman.DeriveSecret(dhClientValue, dhServerValue, dhPublic, dhPrime, dhGenerator, AuthenticatedCore.KdfHash, GetHashName(keyHashAlgorithm), msg.ToArray(), null);
				}
				else
				{
					exchangeHash = DiffieHellman.DeriveSecret(dhServerValue, dhClientValue, dhPublic, dhPrime, dhGenerator, AuthenticatedCore.KdfHash, GetHashName(keyHashAlgorithm), msg.ToArray(), null);
				}
			}
			catch (CryptoException2 ose)
			{
				string message = "Failed to generate exchange hash: " + PgpException.GetMessage(ose);
				throw new PgpException(1011, message);
			}

			// The first exchange hash becomes the session id; later exchanges on the same
			// connection keep it.
			if (sessionId == null)
			{
				sessionId = exchangeHash;
			}
		}
		
		private string GetHashName(System.Security.Cryptography.HashAlgorithm hashAlgorithm)
		{
			// Both platform and library hash classes are recognised; anything else gives
			// "UNKNOWN".
			if (hashAlgorithm is System.Security.Cryptography.SHA1 || hashAlgorithm is Sha1Hasher)
			{
				return "SHA1";
			}
			if (hashAlgorithm is System.Security.Cryptography.SHA256 || hashAlgorithm is Sha256Base)
			{
				return "SHA256";
			}
			if (hashAlgorithm is System.Security.Cryptography.SHA384 || hashAlgorithm is Sha384Hasher)
			{
				return "SHA384";
			}
			if (hashAlgorithm is System.Security.Cryptography.SHA512 || hashAlgorithm is Sha512Base)
			{
				return "SHA512";
			}
			return "UNKNOWN";
		}
		
		/// <summary>
		/// Computes the exchange hash based on the key exchange result.
		/// </summary>
		protected internal void BuildExchangeHash()
		{
			// FIPS mode takes the legacy path. Otherwise SetupKeys must supply dhSharedSecret and
			// the DH or ECDH values before hashing.
			if (SecurityProvider.FipsMode)
			{
				BuildExchangeHashLegacy();
				return;
			}

			SetupKeys();

			// Hash input in fixed order: the two stripped version strings, the cookies, the host
			// key, then the kex-specific values and the secret. Reordering any field changes the
			// hash and breaks the exchange.
			ByteBuffer4 msg = new ByteBuffer4();
			msg.AppendString(StripVersionPrefix(localVersion));
			msg.AppendString(StripVersionPrefix(localKexHeader));
			msg.AppendPrefixed(clientKexCookie);
			msg.AppendPrefixed(serverKexCookie);
			msg.AppendPrefixed(hostKeyBytes);
			// With useGroupSizes only kexAlgorithmStrength is included; otherwise all three size
			// words.
			if (KeyExchangeAlgorithms.IsGroupExchange(KeyExchangeName))
			{
				if (!useGroupSizes)
					msg.AppendInt32(this.kexWindowSize);
				msg.AppendInt32(this.kexAlgorithmStrength);
				if (!useGroupSizes)
					msg.AppendInt32(this.kexMaxPacketSize);
				msg.AppendPrefixed(dhPrime.ToByteArray());
				msg.AppendPrefixed(dhGenerator.ToByteArray());
				msg.AppendPrefixed(dhServerValue.ToByteArray());
				msg.AppendPrefixed(dhClientValue.ToByteArray());
				msg.AppendPrefixed(dhSharedSecret.ToByteArray());
			}
			else if (KeyExchangeAlgorithms.IsEcdh(KeyExchangeName))
			{
				msg.AppendPrefixed(clientEcdhPublic);
				msg.AppendPrefixed(serverEcdhPublic);
				msg.AppendPrefixed(dhSharedSecret.ToByteArray());
			}
			else
			{
				msg.AppendPrefixed(dhServerValue.ToByteArray());
				msg.AppendPrefixed(dhClientValue.ToByteArray());
				msg.AppendPrefixed(dhSharedSecret.ToByteArray());
			}

			try
			{
				exchangeHash = keyHashAlgorithm.ComputeHash(msg.ToArray());
			}
			catch (CryptoException2 ose)
			{
				string message = "Failed to generate exchange hash: " + PgpException.GetMessage(ose);
				throw new PgpException(1011, message);
			}

			// Set only once, so the first hash stays the session id.
			if (sessionId == null)
			{
				sessionId = exchangeHash;
			}
		}

		public byte[] GetExchangeHash()
		{
			// Built on first use; BuildExchangeHash also calls SetupKeys.
			if (exchangeHash == null)
			{
				BuildExchangeHash();
			}
			return exchangeHash;
		}

		public byte[] GetSessionId()
		{
			if (sessionId == null)
			{
				BuildExchangeHash();
			}
			return sessionId;
		}

		public byte[] GetHostKey()
		{
			return hostKeyBytes;
		}
		
		/// <summary> Generates the keys for sending and receiving encrypted data
		/// based on the negotiated parameters.
		/// </summary>
		protected internal void DeriveKeys()
		{
			// Letters A to F select IV, key and MAC material per direction. Each length comes from
			// the negotiated cipher or MAC name.
			clientKeyA = DeriveKey('A', CryptoHelper.GetCipherIvLength(clientEncryptionName));
			clientIvKey = DeriveKey('C', CryptoHelper.GetCipherKeyLength(clientEncryptionName));
			// AEAD ciphers have no separate MAC
			if (!IsAeadAlgorithm(clientEncryptionName))
			{
				// AEAD directions skip the MAC key, so clientKeyE and serverKeyF are not assigned
				// for them.
				clientKeyE = DeriveKey('E', CryptoHelper.GetMacKeyLength(clientMacName, bugCompatibleHmac));
			}

			serverKeyB = DeriveKey('B', CryptoHelper.GetCipherIvLength(serverEncryptionName));
			serverIvKey = DeriveKey('D', CryptoHelper.GetCipherKeyLength(serverEncryptionName));

			if (!IsAeadAlgorithm(serverEncryptionName))
			{
				serverKeyF = DeriveKey('F', CryptoHelper.GetMacKeyLength(serverMacName, bugCompatibleHmac));
			}
		}

		private byte[] DeriveKeyLegacy(char letter, int length)
		{
			// FIPS-mode derivation. Without a stored secret, every hash step goes through
			// DiffieHellman.DeriveSecret, with the length word as prefix and the letter block as
			// message.
			bool hasSharedSecret = dhSharedSecret != null;
			byte[] temp = null;
			ByteBuffer4 tmp = new ByteBuffer4();

			try
			{
				byte[] result = new byte[length];
				byte[] key = GetExchangeHash();
				ByteBuffer4 key_msg = new ByteBuffer4();

				if (hasSharedSecret)
				{
					temp = dhSharedSecret.ToByteArray();
					key_msg.AppendPrefixed(temp);
				}
				else
				{
					// The same length word and zero-byte rule used when the exchange hash was
					// built.
					tmp.AppendInt32(this.sharedSecretLength);
					if (this.sharedSecretLength % 8 == 1)
					{
						tmp.AppendByteInt(0);
					}
				}

				key_msg.AppendBytes(key);
				key_msg.AppendByte((byte)letter);
				key_msg.AppendBytes(sessionId);
				byte[] hkey = null;
				if (hasSharedSecret)
				{
					hkey = keyHashAlgorithm.ComputeHash(key_msg.ToArray());
				}
				else if (base.GetRecordFile())
				{
					hkey = DiffieHellman.DeriveSecret(dhClientValue, dhServerValue, dhPublic, dhPrime, dhGenerator, AuthenticatedCore.KdfHash, GetHashName(keyHashAlgorithm), tmp.ToArray(), key_msg.ToArray());
				}
				else
				{
					hkey = DiffieHellman.DeriveSecret(dhServerValue, dhClientValue, dhPublic, dhPrime, dhGenerator, AuthenticatedCore.KdfHash, GetHashName(keyHashAlgorithm), tmp.ToArray(), key_msg.ToArray());
				}

				int num_generated = System.Math.Min(hkey.Length, length);
				SystemUtils.CopyElements(hkey, 0, result, 0, num_generated);

				// Expand the key until there is enough material
				while (num_generated < result.Length)
				{
					// Extension blocks hash the secret (when present), the exchange hash and all
					// key bytes so far, without the letter or session id.
					key_msg = new ByteBuffer4();

					if (hasSharedSecret)
					{
						key_msg.AppendPrefixed(temp);
					}

					key_msg.AppendBytes(key);
					key_msg.AppendSegment(result, 0, num_generated);
					if (hasSharedSecret)
					{
						hkey = keyHashAlgorithm.ComputeHash(key_msg.ToArray());
					}
					else if (base.GetRecordFile())
					{
						hkey = DiffieHellman.DeriveSecret(dhClientValue, dhServerValue, dhPublic, dhPrime, dhGenerator, AuthenticatedCore.KdfHash, GetHashName(keyHashAlgorithm), tmp.ToArray(), key_msg.ToArray());
					}
					else
					{
						hkey = DiffieHellman.DeriveSecret(dhServerValue, dhClientValue, dhPublic, dhPrime, dhGenerator, AuthenticatedCore.KdfHash, GetHashName(keyHashAlgorithm), tmp.ToArray(), key_msg.ToArray());
					}
					SystemUtils.CopyElements(hkey, 0, result, num_generated, System.Math.Min(length - num_generated, hkey.Length));
					num_generated += hkey.Length;
				}
				return result;
			}
			catch (CryptoException2 ose)
			{
				string message = "Failed to calculate key '" + letter + "': " + PgpException.GetMessage(ose);
				throw new PgpException(1012, message);
			}
		}


		/// <summary>
		/// Derives a key of the given length from the shared secret, the exchange hash and the session id.
		/// </summary>
		public byte[] DeriveKey(char letter, int length)
		{
			// Only FIPS mode with a non-ECDH kex takes the legacy route.
			if (SecurityProvider.FipsMode && !KeyExchangeAlgorithms.IsEcdh(KeyExchangeName))
			{
				return DeriveKeyLegacy(letter, length);
			}

			try
			{
				// The first block hashes the length-prefixed secret, the exchange hash, the letter
				// and the session id. Each later block hashes the secret, the exchange hash and
				// all bytes so far.
				byte[] result = new byte[length];
				byte[] key = GetExchangeHash();
				byte[] K = dhSharedSecret.ToByteArray();

				ByteBuffer4 tmp = new ByteBuffer4();
				tmp.AppendPrefixed(K);
				tmp.AppendBytes(key);
				tmp.AppendByte((byte)letter);
				tmp.AppendBytes(sessionId);

				byte[] key2 = keyHashAlgorithm.ComputeHash(tmp.ToArray());
				int Klen = System.Math.Min(key2.Length, length);
				SystemUtils.CopyElements(key2, 0, result, 0, Klen);

				// Expand the key until there is enough material.
				while (Klen < result.Length)
				{
					// With SHA1 (20 bytes) and a 32-byte key, the first block supplies 20 bytes.
					// The second supplies 12 of its 20, Klen becomes 40 and the loop ends.
					tmp = new ByteBuffer4();
					tmp.AppendPrefixed(K);
					tmp.AppendBytes(key);
					tmp.AppendSegment(result, 0, Klen);
					key2 = keyHashAlgorithm.ComputeHash(tmp.ToArray());
					SystemUtils.CopyElements(key2, 0, result, Klen, System.Math.Min(length - Klen, key2.Length));
					Klen += key2.Length;
				}
				return result;
			}
			catch (CryptoException2 ose)
			{
				string message = "Failed to calculate key '" + letter + "': " + PgpException.GetMessage(ose);
				throw new PgpException(1012, message);
			}
		}
		
		/// <summary>
		/// Sets up the cipher, MAC and compression for data sent to the remote host.
		/// </summary>
		/// <param name="cipherName">Type of encryption, such as 3des-cbc.</param>
		/// <param name="iv">The IV.</param>
		/// <param name="key">The key.</param>
		/// <param name="macAlgorithm">Type of MAC, such as hmac-sha1.</param>
		/// <param name="macKey">The MAC key.</param>
		/// <param name="compression">Type of compression, such as zlib.</param>
		protected internal void SetupEncryption(string cipherName, byte[] iv, byte[] key, string macAlgorithm, byte[] macKey, string compression)
		{
			try
			{
				// The counter is cleared so a non-counter cipher does not keep one from a previous
				// exchange.
				ivOutCounter = null;
				outCipher = this.CreateCipher(cipherName, 1, key, iv);
				this.outBlockSize = CryptoUtilities.GetOutputBlockSize(outCipher);
				// For these two cipher names the first 1536 keystream bytes are run through and
				// discarded before use; any error from that is ignored.
				if (cipherName.Equals("arcfour128") || cipherName.Equals("arcfour256"))
				{
					try
					{
						outCipher.TransformBlock(new byte[1536], 0, 1536, new byte[1536], 0);
					}
					catch (System.Exception)
					{
					}
				}
				if (macAlgorithm.Equals("none"))
				{
					outMac = null;
					this.outMacLength = 0;
				}
				else
				{
					// The first two dash-separated parts are joined: "hmac-sha1" gives "hmacsha1".
					// "hmac-sha2-512" gives "hmacsha2" and then "hmacsha512"; a missing third part
					// or "256" gives "hmacsha256".
					string[] macGroup = StringHelper.Split(macAlgorithm, "-");
					string macName = StringHelper.JoinRange("", macGroup, 0, 2);
					if (macName.Equals("hmacsha2"))
					{
						if (macGroup.Length < 3 || macGroup[2].Equals("256"))
						{
							macName = "hmacsha256";
						}
						else
						{
							macName = "hmacsha" + macGroup[2];
						}
					}

					// Encrypt-then-MAC is chosen when the last dash-separated part of the name is
					// the etm suffix.
					outEtm = macGroup[macGroup.Length - 1].Equals("etm@openssh.com");

					outMac = null;

					// The default provider tries its kind-specific constructor first and falls
					// back to the generic one if that throws.
					if (CryptoProvider.GetProvider() is DefaultCryptoProvider)
					{
						try
						{
							outMac = CryptoUtilities.CreateKeyedHashAlgorithmOfKind(macName, true);
						}
						catch (System.Exception)
						{
						}
					}

					if (outMac == null)
						outMac = CryptoUtilities.CreateKeyedHashAlgorithm(macName);
					CryptoUtilities.SetHmacKey(outMac, macKey);

					this.outMacLength = CryptoUtilities.GetHashSize(outMac);

					// Tag length starts in bits. A name containing "-96" forces 96 bits, and the
					// division makes bytes, so hmac-sha1-96 sends 12 bytes and hmac-sha2-256 sends
					// 32.
					if (macAlgorithm.IndexOf("-96", System.StringComparison.Ordinal) > -1)
					{
						this.outMacLength = 96;
					}

					this.outMacLength /= 8; // To make bytes
				}

				// Only "zlib" compresses at once. Any other name, including the delayed zlib name,
				// leaves compression off until EnableCompression.
				if (compression.Equals("zlib"))
				{
					deflater = new RawEncoder();
					deflateBuffer = new byte[65536];
				}
				else
				{
					deflater = null;
					deflateBuffer = null;
				}
				deflaterInitialized = false;
			}
			catch (CryptoException2 ose)
			{
				string message = "Error calculating encryption keyset: " + PgpException.GetMessage(ose);
				throw new PgpException(1006, message);
			}
		}

		/// <summary>
		/// Creates the cipher transform for one direction.
		/// </summary>
		/// <param name="cipherName">The SSH encryption algorithm name.</param>
		/// <param name="direction">0 for incoming data, otherwise outgoing data.</param>
		/// <param name="key">The key.</param>
		/// <param name="initVector">The IV.</param>
		protected internal System.Security.Cryptography.ICryptoTransform CreateCipher(string cipherName, int direction, byte[] key, byte[] initVector)
		{
			System.Security.Cryptography.SymmetricAlgorithm algorithm = null;
			bool counterMode = false;
			byte[] iv = initVector;

			// AES-GCM: the IV copy becomes the direction's nonce and the AEAD transform does the
			// rest.
			if (cipherName.EndsWith("-gcm@openssh.com", System.StringComparison.Ordinal) && cipherName.StartsWith("aes", System.StringComparison.Ordinal))
			{
				if (direction == 0)
				{
					ivInCounter = (byte[]) initVector.Clone();
				}
				else
				{
					ivOutCounter = (byte[]) initVector.Clone();
				}
				return new AeadTransform(key, iv, 128, direction != 0, false);
			}

			// chacha20-poly1305 is refused in FIPS mode. Its nonce is the current sequence number
			// as an unsigned 64-bit big-endian value, so inSequence -1 maps to 4294967295.
			if (cipherName.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("chacha20-poly1305@openssh.com"))
			{
				if (SecurityProvider.FipsMode)
				{
					string msg = "Could not create symmetric algorithm: " + cipherName + ". Not supported in FIPS mode.";
					throw new PgpException(SecurityProvider.PlatformUnavailableError, msg);
				}

				if (direction == 0)
				{
					// Direction 0 is incoming.
					ivInCounter = StringHelper.ToBigEndian64(this.inSequence & 4294967295L);
				}
				else
				{
					ivOutCounter = StringHelper.ToBigEndian64(this.outSequence & 4294967295L);
				}
				return new AeadTransform(key, iv, 128, direction != 0, true);
			}

			// CTR strips the suffix and runs the block cipher in ECB. TransformCounter encrypts
			// counter blocks and XORs them with the data, so no IV is passed to the algorithm.
			if (cipherName.EndsWith("-ctr", System.StringComparison.Ordinal))
			{
				cipherName = StringHelper.Substring(cipherName, 0, cipherName.Length - 4);

				if (CryptoProvider.GetProvider() is DefaultCryptoProvider)
				{
					try
					{
						algorithm = CryptoUtilities.CreateSymmetricAlgorithmOfBits(cipherName, 2);
					}
					catch (System.Exception)
					{
					}
				}

				if (algorithm == null)
					algorithm = CryptoUtilities.CreateSymmetricAlgorithm(cipherName);
				// ECB with no padding lets TransformCounter encrypt any whole number of counter
				// blocks.
				CryptoUtilities.SetCipherMode(algorithm, System.Security.Cryptography.CipherMode.ECB);
				iv = null; // the counter is applied by TransformCounter
				counterMode = true;
			}
			else
			{
				if (CryptoProvider.GetProvider() is DefaultCryptoProvider)
				{
					try
					{
						algorithm = CryptoUtilities.CreateSymmetricAlgorithmOfBits(cipherName, 2);
					}
					catch (System.Exception)
					{
					}
				}

				if (algorithm == null)
					algorithm = CryptoUtilities.CreateSymmetricAlgorithm(cipherName);
				CryptoUtilities.SetCipherMode(algorithm, System.Security.Cryptography.CipherMode.CBC);
			}

			// No padding in any mode: packets are padded to block size by WritePacket and
			// decrypted in whole blocks by AppendInput.
			CryptoUtilities.SetPaddingMode(algorithm, System.Security.Cryptography.PaddingMode.None);

			// Incoming CTR also takes an encryptor, since the keystream comes from encrypting
			// counters. CBC takes a decryptor.
			if (direction == 0)
			{
				if (counterMode)
				{
					ivInCounter = (byte[]) initVector.Clone();
					return algorithm.CreateEncryptor(key, iv);
				}
				ivInCounter = null;
				return algorithm.CreateDecryptor(key, iv);
			}

			if (counterMode)
			{
				ivOutCounter = (byte[]) initVector.Clone();
			}
			else
			{
				ivOutCounter = null;
			}
			return algorithm.CreateEncryptor(key, iv);
		}
		
		/// <summary>
		/// Sets up the cipher, MAC and compression for data received from the remote host.
		/// </summary>
		/// <param name="cipherName">Type of encryption, such as 3des-cbc.</param>
		/// <param name="iv">The IV.</param>
		/// <param name="key">The key.</param>
		/// <param name="macAlgorithm">Type of MAC, such as hmac-sha1.</param>
		/// <param name="macKey">The MAC key.</param>
		/// <param name="compression">Type of compression, such as zlib.</param>
		protected internal void SetupDecryption(string cipherName, byte[] iv, byte[] key, string macAlgorithm, byte[] macKey, string compression)
		{
			try
			{
				// Mirrors SetupEncryption for the incoming direction; the same naming rules decide
				// the MAC and encrypt-then-MAC.
				ivInCounter = null;
				inCipher = this.CreateCipher(cipherName, 0, key, iv);
				this.inBlockSize = CryptoUtilities.GetOutputBlockSize(inCipher);

				if (cipherName.Equals("arcfour128") || cipherName.Equals("arcfour256"))
				{
					try
					{
						inCipher.TransformBlock(new byte[1536], 0, 1536, new byte[1536], 0);
					}
					catch (System.Exception)
					{
					}
				}
				if (macAlgorithm.Equals("none"))
				{
					inMac = null;
					this.inMacLength = 0;
				}
				else
				{
					string[] macGroup = StringHelper.Split(macAlgorithm, "-"); // Split name
					string macName = StringHelper.JoinRange("", macGroup, 0, 2);
					if (macName.Equals("hmacsha2"))
					{
						if (macGroup.Length < 3 || macGroup[2].Equals("256"))
						{
							macName = "hmacsha256";
						}
						else
						{
							macName = "hmacsha" + macGroup[2];
						}
					}
					
					inEtm = macGroup[macGroup.Length - 1].Equals("etm@openssh.com");
					
					inMac = null;

					if (CryptoProvider.GetProvider() is DefaultCryptoProvider)
					{
						try
						{
							inMac = CryptoUtilities.CreateKeyedHashAlgorithmOfKind(macName, true);
						}
						catch (System.Exception)
						{
						}
					}

					if (inMac == null)
						inMac = CryptoUtilities.CreateKeyedHashAlgorithm(macName);
					CryptoUtilities.SetHmacKey(inMac, macKey);

					this.inMacLength = CryptoUtilities.GetHashSize(inMac);

					if (macAlgorithm.IndexOf("-96", System.StringComparison.Ordinal) > -1)
					{
						this.inMacLength = 96;
					}

					this.inMacLength /= 8; // To make bytes
				}
				
				// Sized to the tag length so OnDataReceived can collect a tag split across reads.
				inMacBuffer = new byte[this.inMacLength];
				
				// As outgoing: only "zlib" inflates at once; the delayed name waits for
				// EnableCompression.
				if (compression.Equals("zlib"))
				{
					inflater = new Inflater();
					inflateBuffer = new byte[65536];
				}
				else
				{
					inflater = null;
					inflateBuffer = null;
				}
				inflaterInitialized = false;
			}
			catch (CryptoException2 ose)
			{
				string message = "Error calculating decryption keyset: " + PgpException.GetMessage(ose);
				throw new PgpException(1006, message);
			}
		}
		
		/// <summary>
		/// Transforms data; in CTR mode the counter is encrypted and XORed with the data.
		/// </summary>
		/// <param name="transform">The cipher transform.</param>
		/// <param name="counter">The counter, or null when not in CTR mode.</param>
		/// <param name="input">Source array.</param>
		/// <param name="inputOffset">Source offset.</param>
		/// <param name="count">Length.</param>
		/// <param name="output">Destination array.</param>
		/// <param name="outputOffset">Destination offset.</param>
		protected internal int TransformCounter(System.Security.Cryptography.ICryptoTransform transform, byte[] counter, byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
		{
			if (counter != null)
			{
				// One counter block is used per started block. With 16-byte counters and count 20,
				// two counters c and c+1 are encrypted, the first 20 keystream bytes are XORed,
				// and the counter ends at c+2. Callers pass whole blocks, so no keystream is
				// skipped.
				int blks = (count + counter.Length - 1) / counter.Length;
				byte[] buf = new byte[blks * counter.Length];
				for (int ii = 0; ii < blks; ii++)
				{
					SystemUtils.CopyElements(counter, 0, buf, counter.Length * ii, counter.Length);
					IncrementCounter(counter);
				}
				transform.TransformBlock(buf, 0, buf.Length, buf, 0);
				for (int ii = 0; ii < count; ii++)
				{
					output[outputOffset + ii] = (byte)(buf[ii] ^ input[inputOffset + ii]);
				}
				return count;
			}
			// Non-counter ciphers transform directly.
			return transform.TransformBlock(input, inputOffset, count, output, outputOffset);
		}

		public static void IncrementCounter(byte[] counter)
		{
			// Big-endian increment with carry: {0x00, 0xFF} becomes {0x01, 0x00}, and all 0xFF
			// wraps to zeros.
			for (int i = counter.Length - 1; i >= 0; i--)
			{
				if ((counter[i] & 0xff) == 0xff)
				{
					counter[i] = 0;
				}
				else
				{
					counter[i] = (byte)(counter[i] + 1);
					return;
				}
			}
		}

		protected internal int GetHostKeyType()
		{
			// 0 when there is no usable private key; otherwise the certificate's key algorithm id.
			if (clientCertificate == null || !clientCertificate.HasPrivateKey())
			{
				return 0;
			}
			return clientCertificate.GetKeyAlgorithmId();
		}
		
		protected internal byte[] GetPublicKeyBlob(CertificateManager2 certificate)
		{
			// Builds the public key blob for the certificate: the algorithm name, then the key's
			// fields.
			ByteBuffer4 msg = new ByteBuffer4();
			object key = GetKeyParameters(certificate, true);

			// RSA: exponent then modulus, each rebuilt as a positive BigIntegerValue (sign 1)
			// before ToByteArray.
			if (key is System.Security.Cryptography.RSAParameters)
			{
				System.Security.Cryptography.RSAParameters pk = (System.Security.Cryptography.RSAParameters)key;
				msg.AppendString("ssh-rsa");
				msg.AppendPrefixed((new BigIntegerValue(1, pk.Exponent)).ToByteArray());
				msg.AppendPrefixed((new BigIntegerValue(1, pk.Modulus)).ToByteArray());
			}
			else if (key is CertificateKey)
			{
				if (((CertificateKey)key).IsEdwardsCurve())
				{
					CertificateKey pk = (CertificateKey)key;
					msg.AppendString(pk.curveId == 3 ? "ssh-ed25519" : "ssh-ed448");
					msg.AppendPrefixed(pk.rawPublicKey);
				}
				else
				{
					CertificateKey pk = (CertificateKey)key;
					string _n = EcKey.CurveNameFromId(pk.curveId);
					msg.AppendString("ecdsa-sha2-" + _n);
					msg.AppendString(_n);
					msg.AppendPrefixed(pk.EncodePoint(false));
				}
			}
			else
			{
				// Any other key is treated as DSA: p, q, g and y.
				System.Security.Cryptography.DSAParameters pk = (System.Security.Cryptography.DSAParameters)key;
				msg.AppendString("");
				msg.AppendPrefixed((new BigIntegerValue(1, pk.P)).ToByteArray());
				msg.AppendPrefixed((new BigIntegerValue(1, pk.Q)).ToByteArray());
				msg.AppendPrefixed((new BigIntegerValue(1, pk.G)).ToByteArray());
				msg.AppendPrefixed((new BigIntegerValue(1, pk.Y)).ToByteArray());
			}
			return msg.ToArray();
		}

		protected internal byte[] SelectHostKey(string algorithm)
		{
			// Index 0 tries clientCertificate and later indices try additionalCertificates in
			// order. The first certificate whose key type fits the algorithm ends the loop; x509
			// names accept only certificates that are not self-signed.
			int i = 0;
			CertificateManager2 _cert = null;
			for (; i < additionalCertificates.GetCount() + 1; i++)
			{
				_cert = i == 0 ? clientCertificate : (CertificateManager2)additionalCertificates.Get(i - 1);

				// Check whether the certificate fits the chosen key algorithm
				if (_cert.GetKeyAlgorithmId() == 1)
				{
					if (algorithm.Equals("ssh-rsa") || algorithm.Equals("rsa-sha2-256") || algorithm.Equals("rsa-sha2-512"))
					{
						break;
					}
					else if (!_cert.IsSelfSigned() && algorithm.Equals("x509v3-sign-rsa"))
					{
						break;
					}
				}
				else if (_cert.GetKeyAlgorithmId() == 3)
				{
					if (algorithm.Equals("ecdsa-sha2-nistp256") || algorithm.Equals("ecdsa-sha2-nistp384") || algorithm.Equals("ecdsa-sha2-nistp521"))
					{
						break;
					}
				}
				else if (_cert.GetKeyAlgorithmId() == 4)
				{
					if (algorithm.Equals("ssh-ed25519") || algorithm.Equals("ssh-ed448"))
					{
						break;
					}
				}
				else if (algorithm.Equals("ssh-dss") || (!_cert.IsSelfSigned() && algorithm.Equals("x509v3-sign-dss")))
				{
					break;
				}

				// The certificate does not fit the key algorithm
				_cert = null;
			}
			// A fitting certificate becomes the client certificate used by later signing.
			if (_cert != null)
			{
				this.clientCertificate = _cert;
			}

			// Plain key names and curve keys return the public key blob; other names, such as x509
			// or certificate forms, return the raw certificate bytes.
			if (StringHelper.EqualsIgnoreCase("ssh-rsa", algorithm) ||
				StringHelper.EqualsIgnoreCase("rsa-sha2-256", algorithm) ||
				StringHelper.EqualsIgnoreCase("rsa-sha2-512", algorithm) ||
				StringHelper.EqualsIgnoreCase("rsa-sha2-256-cert-v01@openssh.com", algorithm) ||
				StringHelper.EqualsIgnoreCase("rsa-sha2-512-cert-v01@openssh.com", algorithm) ||
				StringHelper.EqualsIgnoreCase("ssh-dss", algorithm) ||
				GetHostKeyType() == 3 ||
				GetHostKeyType() == 4)
			{
				return GetPublicKeyBlob(clientCertificate);
			}
			else
			{
				return GetSshClientCertificate().GetRawCertBytes();
			}
		}
		
		/// <summary> 
		/// Opens a "direct-tcpip" channel to the given host and port.
		/// </summary>
		public SshChannel OpenDirectChannel(string host, int port, string originHost, int originPort)
		{
			// The channel is registered first, then opened; SendChannelOpen blocks until the peer
			// answers.
			SshChannel sc = CreateDirectChannel();
			OpenChannelWithArgs(sc, host, port, originHost, originPort);
			return sc;
		}

		public void OpenChannelWithArgs(SshChannel channel, string host, int port, string originHost, int originPort)
		{
			// Argument order matches what SendChannelOpen writes: host, port, origin host, origin
			// port.
			object[] objs = new object[] { host, port, originHost, originPort };
			SendChannelOpen(channel, objs);
		}

		/// <summary> 
		/// Opens a channel of the given type.
		/// </summary>                                                          
		protected internal SshChannel OpenChannelDefault(string channelType)
		{
			// No type-specific arguments.
			return this.OpenChannelRequest (channelType, null);
		}

		protected internal SshChannel OpenChannelRequest(string channelType, object[] arguments)
		{
			SshChannel channel = OpenChannel(channelType);
			SendChannelOpen(channel, arguments);
			return channel;
		}

		public void SendChannelOpen(SshChannel channel, object[] arguments)
		{
			// Throws 1001 before sending when not connected.
			if (!IsConnected())
			{
				string msg = "Action impossible while not connected.";
				throw new PgpException(1001, msg);
			}

			string type = channel.GetChannelType();
			
			// CHANNEL_OPEN (90): type, then this channel's id, window and packet size values as
			// the channel reports them.
			ByteBuffer4 message = NewPacket(90);
			message.AppendString(type);
			message.AppendInt32(channel.GetMaxPacketSize());
			message.AppendInt32(channel.GetWindowAvailable());
			message.AppendInt32(channel.GetInitialWindow());

			// Only the TCP forwarding types carry extra fields; arguments must hold string, int,
			// string, int, or the casts throw.
			if (StringHelper.EqualsIgnoreCase(type, "direct-tcpip") || StringHelper.EqualsIgnoreCase(type, "forwarded-tcpip"))
			{
				message.AppendString((string) arguments[0]);
				message.AppendInt32((int) arguments[1]);
				message.AppendString((string) arguments[2]);
				message.AppendInt32((int) arguments[3]);
			}
			
			// Blocks for confirmation (91) or failure (92); other packets received meanwhile are
			// dispatched.
			ByteBuffer4 reply = SendAndWait(message, new byte[] {91, 92});

			int mtype = GetMessageType(reply);
			
			switch (mtype)
			{
				// The peer's sender id, window and packet size are stored. OnChannelReady then
				// OnChannelOpened fire.
				case 91: 
					channel = GetChannelFromMessage(reply, false);
					if (channel == null)
						break;

					channel.SetRemoteLimits(reply.ReadInt32(), reply.ReadValue(4), reply.ReadInt32());

					LogInfo("Successfully opened \"" + channel.GetChannelType() + "\" channel [" + channel.GetChannelName() + "].");
					OnChannelReady(channel);
					OnChannelOpened(channel);
					return ;
				
				// A refused channel is removed from the table before 1020 is thrown. An unknown id
				// with ignoreInvalidPackets set returns with no error.
				case 92: 
					channel = GetChannelFromMessage(reply, false);
					if (channel == null)
						break;
					channels.Remove((object)channel.GetChannelName());
					
					throw new PgpException(1020, "Could not open channel.");
			}
		}

		/// <summary> 
		/// Creates a channel for local port forwarding.
		/// </summary>
		public SshChannel CreateDirectChannel()
		{
			// Registers the channel only; nothing is sent.
			return OpenChannel("direct-tcpip");
		}
		
		/// <summary> Creates an SSH channel instance with a free channel id.
		/// 
		/// </summary>
		/// <param name="channelType">The type of this channel as specified by the SSH specification.
		/// </param>
		public virtual SshChannel OpenChannel(string channelType)
		{
			// Searches from nextChannelId for a free id, wrapping modulo GetMaxChannelCount. With
			// a maximum of 4, start 2 and ids 2 and 3 taken, id 0 is chosen. A full lap throws
			// 1020.
			int id = this.nextChannelId;
			while (DictionaryHelper.Get((System.Collections.IDictionary)channels, (object)(id.ToString() ?? "")) != null)
			{
				id = (id + 1) % GetMaxChannelCount();
				if (id == this.nextChannelId)
					throw new PgpException(1020, "No channels available.");
			}
			// nextChannelId is left on the id just taken. CloseCurrentChannel and the CHANNEL_OPEN
			// path in DispatchMessage rely on that to find the newest channel.
			this.nextChannelId = id;
			
			LogInfo("Attempting to open \"" + channelType + "\" channel [" + id.ToString() + "].");
			
			// Ids are stored as decimal strings; every lookup uses the same form.
			SshChannel channel = CreateChannelInstance(this, channelType, id.ToString() ?? "");
			channel.SetWindowLimits(id, this.maxWindowSize, this.maxPacketSize);
			DictionaryHelper.SetValue((System.Collections.IDictionary)channels, (object)(id.ToString() ?? ""), (object)channel);

			return channel;
		}
		
		/// <summary> Handles a channel open request from the remote host. </summary>
		protected internal virtual void HandleChannelOpen(ByteBuffer4 packet)
		{
			// Same id allocation as OpenChannel, done before the request is even read.
			int id = this.nextChannelId;
			while (DictionaryHelper.Get((System.Collections.IDictionary)channels, (object)(id.ToString() ?? "")) != null)
			{
				id = (id + 1) % GetMaxChannelCount();
				if (id == this.nextChannelId)
					throw new PgpException(1020, "No channels available.");
			}
			this.nextChannelId = id;
			
			// The peer's type, sender id, initial window and maximum packet size, then any
			// type-specific bytes, which go to the hook untouched.
			string channelType = packet.ReadString();
			int foreign_id = packet.ReadInt32();
			long rwsize = packet.ReadInt32();
			int foreign_packetsize = packet.ReadInt32();
			byte[] extraData = packet.ExtractBytes(packet.GetPosition(), packet.GetLength() - packet.GetPosition());
			
			bool[] result = new bool[1];
			// The hook accepts by setting result[0] to true.
			OnChannelOpenRequest(id.ToString() ?? "", channelType, extraData, result);

			// A refusal sends OPEN_FAILURE (92) with reason 2 and registers nothing. The id search
			// still moved nextChannelId, so the lookup in DispatchMessage then fails with 1021,
			// which it reports and skips.
			if (!result[0])
			{
				packet = NewPacket(92);
				packet.AppendInt32(foreign_id);
				packet.AppendInt32(2);
				packet.AppendString("Connection denied by software.");
				packet.AppendString("");
			}
			else
			{
				// Accepted channels use a 1048576-byte local window and get the peer's limits
				// before OPEN_CONFIRMATION (91) is built.
				SshChannel channel = CreateChannelInstance(this, channelType, id.ToString() ?? "");
				channel.SetWindowLimits(this.nextChannelId, 1048576, SecurityProvider.FlagSmallest);
				
				channel.SetRemoteLimits(foreign_id, rwsize, foreign_packetsize);
				
				DictionaryHelper.SetValue((System.Collections.IDictionary)channels, (object)(id.ToString() ?? ""), (object)channel);
				
				packet = NewPacket(91);
				packet.AppendInt32(channel.GetRemoteChannelId());
				packet.AppendInt32(channel.GetMaxPacketSize());
				packet.AppendInt32(channel.GetWindowAvailable());
				packet.AppendInt32(channel.GetInitialWindow());
				OnChannelReady(channel);
			}
			
			SendPacket(packet);
		}
		
		/// <summary>
		/// Create an SSH channel instance.
		/// </summary>
		protected internal virtual SshChannel CreateChannelInstance(SshSessionBase session, string channelType, string channelName)
		{
			// A null name becomes ""; derived sessions override this to return their own channel
			// types.
			return new SshChannel(session, channelType, channelName ?? "");
		}

		protected internal SshChannel GetChannelById(string channelId)
		{
			// Unknown ids throw 1021.
			if (!channels.ContainsKey((object)channelId))
			{
				string message = "Invalid channel id.";
				throw new PgpException(1021, message);
			}
			return (SshChannel) DictionaryHelper.Get((System.Collections.IDictionary)channels, (object)channelId);
		}

		protected internal SshChannel GetChannelFromMessage(ByteBuffer4 packet, bool consumeWindow)
		{
			// Reads the recipient channel number from the current position, which advances past
			// it.
			string id_s = packet.ReadInt32().ToString() ?? "";
			SshChannel channel;
			
			if (!channels.ContainsKey((object)id_s))
			{
				if (ignoreInvalidPackets)
				{
					return null;
				}
				
				string message2 = "Received channel message with an invalid channel id.";
				throw new PgpException(1023, message2);
			}
			
			channel = (SshChannel) DictionaryHelper.Get((System.Collections.IDictionary)channels, (object)id_s);

			// The whole packet length is charged against the local window. When it runs out and
			// flow is enabled outside a key exchange, a window adjust is sent at once; otherwise
			// NEWKEYS handling sends it later.
			if (consumeWindow)
			{
				int length = packet.GetLength();
				channel.ConsumeWindow(length);

				if (channel.GetWindowAvailable() <= 0 && !keyReexchangeInProgress && IsKeyExchangeDone() && channel.IsFlowEnabled())
				{
					SendWindowAdjust(channel);
				}
			}
			return channel;
		}

		protected internal void SendWindowAdjust(SshChannel channel)
		{
			// Refills to maxWindowSize. With 1048576 and -200 available, 1048776 bytes are
			// granted.
			int wsize = this.maxWindowSize - channel.GetWindowAvailable();
			ByteBuffer4 msg = NewPacket(93);
			msg.AppendInt32(channel.GetRemoteChannelId());
			msg.AppendInt32(wsize);
			SendPacket(msg);
			channel.RestoreWindow(wsize);
		}

		public void CloseCurrentChannel()
		{
			// Closes the channel nextChannelId points at, normally the last one opened.
			CloseChannelNow(GetChannelById(this.nextChannelId.ToString() ?? ""));
		}

		public void CloseChannelNow(SshChannel channel)
		{
			// Only sends EOF and CLOSE; the channel stays in the table.
			if (sendEofBeforeClose)
			{
				channel.SendEof();
			}
			
			channel.SendClose();
		}
		
		/// <summary> 
		/// Requests a service from the remote host and waits until it is accepted.
		/// </summary>
		protected internal void RequestService(string serviceName)
		{
			// SERVICE_REQUEST (5) is sent and the call blocks until SERVICE_ACCEPT (6).
			LogInfo("Requesting service: \"" + serviceName + "\".");

			ByteBuffer4 request = NewPacket(5);
			request.AppendString(serviceName);
			
			WaitForMessageAfterSend(request, 6);
			
			LogInfo("Service request \"" + serviceName + "\" accepted.");
		}

		private string NegotiateAlgorithm(string[] clientList, string[] serverList, string description)
		{
			// A null result throws 1003, naming what the peer offered.
			string result = this.SelectAlgorithmName(clientList, serverList);
			if (result == null)
			{
				string message = "Could not negotiate " + description + " algorithm. Remote host supports the following algorithms: \"" + StringHelper.Join(serverList, ",") + "\".";
				throw new PgpException(1003, message);
			}

			LogInfo("Selected " + description + " algorithm: \"" + result + "\".");
			return result;
		}

		protected internal static string FindCommonAlgorithm(string[] clientList, string[] serverList)
		{
			// Client order wins and names compare case-insensitively: client "b,a" against server
			// "a,b" gives "b". The client's spelling is returned; null means no overlap.
			for (int i = 0; i < clientList.Length; i++)
			{
				for (int j = 0; j < serverList.Length; j++)
				{
					if (StringHelper.EqualsIgnoreCase(clientList[i], serverList[j]))
					{
						return clientList[i];
					}
				}
			}
			return null;
		}

		public static int GetMessageType(ByteBuffer4 packet)
		{
			// Incoming payloads begin with the type byte; OnDataReceived skips it with ReadByte,
			// but this reads absolute offset 0.
			return packet.GetByteAt(0);
		}
		
		/// <summary> Handles a window adjustment from the remote host. </summary>
		protected internal virtual void HandleChannelEof(SshChannel channel, int code)
		{
			// Called for WINDOW_ADJUST: the granted bytes are added, then any stored data is sent.
			channel.RestoreRemoteWindow(code);
			FlushChannelData(channel);

			// In non-blocking mode the window bit is cleared and the channel is reported writable
			// once nothing else is pending.
			if (channel.GetRemoteWindow() > 0L && GetTimeoutSeconds() == 0)
			{
				channel.SetPendingCount(channel.GetPendingCount() & ~ChannelFlagWindowFull);
				if (channel.HasNoPending())
				{
					OnChannelOpened(channel);
				}
			}
		}
		
		private void FlushChannelData(SshChannel channel)
		{
			// Sends stored data in window- and packet-sized pieces, keeping the rest. It stops
			// when ComputeReadCount returns 0, meaning the window is used up.
			int _len = channel.GetData().Length;
			
			while (_len > 0)
			{
				int amt = channel.ComputeReadCount(_len, this.maxPacketSize);
				if (amt > 0)
				{
					SendChannelDataPacket(channel, channel.GetData(), 0, amt);
					if (_len > amt)
					{
						channel.SetData(channel.GetData(), amt, _len - amt);
						_len = channel.GetData().Length;
					}
					else
					{
						channel.SetData(PlatformInfo.EmptyBytes, 0, 0);
						_len = 0;
					}
				}
				else
				{
					return ;
				}
			}
		}
		
		/// <summary> Sends the data held back while sending would block. </summary>
		private void FlushPendingSend(bool nonBlocking)
		{
			// Non-blocking: the buffer is emptied before sending because SendQueued queues its own
			// unsent tail again. A would-block becomes 1130.
			if (pendingSend.GetLength() > 0)
			{
				if (nonBlocking)
				{
					try
					{
						byte[] pending = pendingSend.ToByteArray();
						pendingSend.Clear();

						SendQueued(pending, pending.Length);
					}
					catch (PgpException e)
					{
						if (e.GetErrorCode() == 135)
						{
							throw new PgpException(1130, "operation would block");
						}
						throw e;
					}
				}
				else
				{
					// Blocking: the buffer is cleared only after the send returns.
					SendWithFlags(pendingSend.ToByteArray(), 1);

					pendingSend.Clear();
				}
			}
		}
		
		internal void ResumeChannels(int reason)
		{
			System.Collections.IEnumerator enumerator;
			// Queued bytes go first; if they still cannot go, the channels stay blocked.
			try
			{
				FlushPendingSend(true);
			}
			catch (PgpException e)
			{
				if (e.GetErrorCode() == 135)
				{
					return ;
				}
				throw e;
			}

			// Each channel loses the bit for this reason and is reported writable if nothing else
			// is pending.
			enumerator = DictionaryHelper.GetKeys((System.Collections.IDictionary)channels);

			while (enumerator.MoveNext())
			{
				SshChannel channel = (SshChannel) DictionaryHelper.Get((System.Collections.IDictionary)channels, enumerator.Current);
				if (reason == ResumeAfterSend)
					channel.SetPendingCount(channel.GetPendingCount() & ~ChannelFlagWouldBlock);
				else if (reason == ResumeAfterKeyExchange)
					channel.SetPendingCount(channel.GetPendingCount() & ~ChannelFlagKeyExchange);

				if (channel.HasNoPending())
				{
					OnChannelOpened(channel);
				}
			}
		}
		
		/// <summary> Default message handler. Returns false when the message was not handled.
		/// </summary>
		protected internal virtual bool DispatchMessage(ByteBuffer4 receivedPacket)
		{
			// Returns false when a packet is not handled, so the caller can queue it for
			// ReceivePacket or WaitForMessage.
			SshChannel channel = null;

			// Update the keepalive timer
			nextKeepAliveTime = SystemUtils.GetUnixTimeMillis() + GetSshKeepAliveInterval() * 1000;

			this.keepAliveMissed = 0;
			
			// Any received packet resets the keepalive timer and miss count. During a re-exchange
			// only the peer's KEXINIT passes: it resets kexState to 0, so case 20 accepts it.
			// Anything else is left for the queue.
			if (keyReexchangeInProgress && GetMessageType(receivedPacket) == 20)
			{
				this.kexState = KexStateStart;
				keyReexchangeInProgress = false;
			}
			else if (keyReexchangeInProgress)
			{
				return false;
			}

			int msgType = GetMessageType(receivedPacket);
			
			switch (msgType)
			{
				case 94: // SSH_MSG_CHANNEL_DATA
				{
					// Data before keys are in place is left queued and replayed by
					// ProcessQueuedPackets after NEWKEYS.
					if (this.kexState != KexStateComplete)
					{
						return false;
					}
					
					channel = GetChannelFromMessage(receivedPacket, true);
					if (channel == null)
					{
						break;
					}
					// Update channel idle timer
					if (channel.GetExtendedDataMode() > 0)
					{
						channel.SetLocalWindow(SystemUtils.GetUnixTimeMillis() + channel.GetExtendedDataMode() * TimeoutInMilliseconds);
					}
					
					// Delivery order: a framed channel gets the raw data bytes, an active channel
					// parses the packet itself, and otherwise OnChannelData receives it.
					if (channel.GetFrameSize() > 0)
					{
						channel.ProcessInput(receivedPacket.ReadLengthPrefixed());
					}
					else if (channel.IsActive)
					{
						channel.ProcessPacket(receivedPacket);
					}
					else
					{
						OnChannelData(channel, receivedPacket);
					}
					break;
				}
				case 93: // SSH_MSG_CHANNEL_WINDOW_ADJUST
				{
					channel = GetChannelFromMessage(receivedPacket, false);
					if (channel == null)
					{
						break;
					}
					// This is the window adjust; the granted byte count goes to HandleChannelEof.
					HandleChannelEof(channel, receivedPacket.ReadInt32());
					break;
				}
				case 98: // SSH_MSG_CHANNEL_REQUEST
				{
					channel = GetChannelFromMessage(receivedPacket, true);
					if (channel == null)
					{
						break;
					}
					string type = receivedPacket.ReadString();
					bool reply = receivedPacket.ReadBool();
					bool[] reply_type = new bool[1];
					// The keepalive request is accepted without the hook. The winadj request turns
					// off byte-count renegotiation and is answered as failure. Other requests are
					// decided by OnGlobalRequest through reply_type[0].
					bool keepalive = StringHelper.EqualsIgnoreCase(type, "keepalive@openssh.com");
					if (puttyCompatible && StringHelper.EqualsIgnoreCase(type, "winadj@putty.projects.tartarus.org")) {
						renegotiationThreshold = 0;
					} else if (keepalive) {
						reply_type[0] = true;
					} else {
						OnGlobalRequest(channel, type, receivedPacket, reply_type);
					}
					
					// With want-reply set, the answer is CHANNEL_SUCCESS (99) or CHANNEL_FAILURE
					// (100) sent on the channel.
					if (reply)
					{
						ByteBuffer4 msg = null;
						if (reply_type[0])
						{
							msg = NewPacket(99);
						}
						else
						{
							msg = NewPacket(100);
						}
						msg.AppendInt32(channel.GetRemoteChannelId());
						channel.WritePacket(msg);
					}
					// OnChannelRequest runs only for accepted, non-keepalive requests, after the
					// reply is sent.
					if (reply_type[0] && !keepalive)
					{
						OnChannelRequest(channel, type, receivedPacket);
					}
					break;
				}
				case 95: // SSH_MSG_CHANNEL_EXTENDED_DATA
				{
					channel = GetChannelFromMessage(receivedPacket, true);
					if (channel == null)
					{
						break;
					}
					OnChannelExtendedData(channel, receivedPacket);
					break;
				}
				case 96: // SSH_MSG_CHANNEL_EOF
				{
					channel = GetChannelFromMessage(receivedPacket, false);
					if (channel == null)
					{
						break;
					}
					LogInfo("Reached end of data channel [" + channel.GetChannelName() + "].");
					OnChannelEof(channel);
					break;
				}
				case 20: // SSH_MSG_KEXINIT
				{
					// A KEXINIT after completion means the peer started a re-exchange, so ours is
					// sent first. A KEXINIT in any state other than 0 or 4 throws 13003.
					if (this.kexState == KexStateComplete)
					{
						LogInfo("Server requested renegotiation of SSH session keys. Beginning key exchange.");
						SendAlgorithmList();
					}
					else if (this.kexState != KexStateStart)
					{
						string message = "Received unexpected message SSH_MSG_KEXINIT during kex exchange.";
						throw new PgpException(13003, message);
					}
					
					ReadAlgorithmList(receivedPacket);
					
					this.kexState = KexStateInitReceived;
					break;
				}
				case 21: // SSH_MSG_NEWKEYS
				{
					// NEWKEYS is valid only in state 3; otherwise 13003.
					if (this.kexState != KexStateNewKeys)
					{
						string message = "Received unexpected message SSH_MSG_NEWKEYS.";
						throw new PgpException(13003, message);
					}
					
					OnKeysExchanged();
					if (isClientMode)
					{
						OnKeysSet();
					}
					
					LogInfo("Key exchange complete.");
					
					// Turn on delayed compression if it was negotiated.
					if (compressionEnabled && serverCompressionName.Equals("zlib@openssh.com"))
					{
						// Delayed compression starts here only when it is enabled and the server
						// direction negotiated the delayed name.
						EnableCompression();
					}
					
					// Completing the exchange resets the byte count and lifts the key-exchange
					// block on channels.
					this.kexState = KexStateComplete;
					
					bytesSinceKex = 0;

					ResumeChannels(ResumeAfterKeyExchange);
					
					// Windows that ran out while adjustments were held during the exchange are
					// refilled now.
					System.Collections.IEnumerator enumerator = DictionaryHelper.GetEnumerator(channels.Values);
					while (enumerator.MoveNext())
					{
						SshChannel blockedChannel = (SshChannel) (enumerator.Current);
						// Adjust the window of a channel which filled up during the key exchange
						if (blockedChannel.GetWindowAvailable() <= 0)
						{
							SendWindowAdjust(blockedChannel);
						}
					}
					
					// Packets held back during the exchange are replayed last, after the new keys
					// and windows are in place.
					ProcessQueuedPackets();
					break;
				}
				case 97: // SSH_MSG_CHANNEL_CLOSE
				{
					channel = GetChannelFromMessage(receivedPacket, false);
					if (channel == null)
					{
						break;
					}
					CloseChannelNow(channel);

					channels.Remove((object)(channel.GetMaxPacketSize().ToString() ?? ""));
					
					LogInfo("SSH channel [" + channel.GetChannelName() + "] closed.");
					OnChannelClosed(channel);
					break;
				}
				case 1: // SSH_MSG_DISCONNECT
				{
					// Reason code, description and language tag are read. The connection is then
					// marked down without sending anything back.
					int reason = receivedPacket.ReadInt32();
					string msg = receivedPacket.ReadString();
					receivedPacket.ReadString();
					LogInfo("Disconnected: [" + reason.ToString() + "] " + msg);
					SetConnected(false, false);
					break;
				}
				case 90: // SSH_MSG_CHANNEL_OPEN
				{
					// Incoming channel opens are accepted only when compressionEnabled is true;
					// otherwise the packet is queued.
					if (!compressionEnabled)
						return false;
					HandleChannelOpen(receivedPacket);
					try
					{
						// The new channel is found through nextChannelId, which HandleChannelOpen
						// left on its id, and gets the idle deadline when a timeout is configured.
						channel = GetChannelById(this.nextChannelId.ToString() ?? "");
						if (GetChannelIdleTimeout() > 0)
						{
							channel.SetExtendedDataMode(GetChannelIdleTimeout());
							channel.SetLocalWindow(SystemUtils.GetUnixTimeMillis() + channel.GetExtendedDataMode() * TimeoutInMilliseconds);
						}
					}
					catch (PgpException e)
					{
						ReportError(e);
					}

					if (channel == null)
					{
						break;
					}
					
					OnChannelOpened(channel);
					break;
				}
				case 80: // SSH_MSG_GLOBAL_REQUEST
				{
					int position = receivedPacket.GetPosition();
					string requestName = receivedPacket.ReadString();
					bool wantReply = receivedPacket.ReadBool();
					// A keepalive global request is answered with REQUEST_FAILURE (82) when a
					// reply is wanted.
					if (StringHelper.EqualsIgnoreCase(requestName, "keepalive@openssh.com"))
					{
						if (wantReply)
						{
							ByteBuffer4 packet = NewPacket(82);
							SendPacket(packet);
						}
						break;
					}
					// Other global requests are rewound to just after the type so a later handler
					// reads them from the start.
					receivedPacket.SetPosition(position);
					return false;
				}
				case 7: // SSH_MSG_EXT_INFO
				{
					// Extension pairs are read in order; only server-sig-algs is kept.
					int count = receivedPacket.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						string extname = receivedPacket.ReadString();
						string extval = receivedPacket.ReadString();
						if (extname.Equals("server-sig-algs"))
						{
							remoteSigAlgorithms = extval;
							
							if (this.logLevel >= 2)
							{
								string[] algvalslist = StringHelper.Tokenize(remoteSigAlgorithms, ",", true);
								LogAtLevel(2, "Reading remote enabled public key signature algorithms: \r\n        " +
									StringHelper.Join(algvalslist, ",\r\n        "));
							}
						}
					}
					break;
				}
				// IGNORE is consumed with no action.
				case 2: // SSH_MSG_IGNORE
					break;
				default:
					return false;
			}
			
			return true;
		}
		
		/// <summary> Dispatches the packets queued during the key exchange. </summary>
		private void ProcessQueuedPackets()
		{
			// Replays queued packets in order. It stops at the first unhandled packet unless its
			// type is 82; the finally removes that packet too, and any later packets stay queued.
			lock (SyncLock)
			{
				while (receivedPackets.GetCount() > 0)
				{
					try
					{
						ByteBuffer4 myPacket = (ByteBuffer4)receivedPackets.Get(0);
						if (!DispatchMessage(myPacket) && GetMessageType(myPacket) != 82)
						{
							return;
						}
					}
					finally
					{
						receivedPackets.RemoveIndex(0);
					}
				}
			}
		}
		
		protected internal void EnableCompression()
		{
			// Both directions switch to zlib with fresh streams and headers.
			inflater = new Inflater();
			inflateBuffer = new byte[65536];
			inflaterInitialized = false;

			deflater = new RawEncoder();
			deflateBuffer = new byte[65536];
			deflaterInitialized = false;

			// Bytes received after USERAUTH_SUCCESS were held because they are compressed; they
			// are fed back through the reader now that inflation is on.
			if (pendingReceive.GetLength() > 0)
			{
				// process the data received before compression was turned on
				OnDataReceived(pendingReceive.ToByteArray(), false);
				pendingReceive.Clear();
			}
			
			this.SetSendEnabled(true);
		}
		
		/// <summary> Appends received bytes to the input buffer and decrypts what can be decrypted. </summary>
		private void AppendInput(byte[] data, int offset, int length)
		{
			try
			{
				// inBuffer overflow or a bad range surfaces as 1015.
				SystemUtils.CopyElements(data, offset, inBuffer, this.inRead, length);
			}
			catch (System.Exception e)
			{
				string message2 = "Packet processing failed: " + PgpException.GetMessage(e);
				throw new PgpException(e, 1015, message2);
			}

			this.inRead += length;

			// AEAD transforms report how many bytes they processed.
			if (IsInAead())
			{
				this.inDecrypted += ((AeadTransform)inCipher).ProcessPacket(ivInCounter, inBuffer, inDecrypted, inRead - inDecrypted, inBuffer, inDecrypted);
			}
			else if (inCipher != null)
			{
				// Block ciphers decrypt only whole blocks. With block size 16 and 37 new bytes, 32
				// are decrypted now and 5 wait for more input.
				int buflen = (inRead - inDecrypted) / inBlockSize * inBlockSize;
				if (buflen > 0)
				{
					try
					{
						inDecrypted += TransformCounter(inCipher, ivInCounter, inBuffer, inDecrypted, buflen, inBuffer, inDecrypted);
					}
					catch (System.Exception e)
					{
						string message2 = "Packet decryption failed: " + PgpException.GetMessage(e);
						throw new PgpException(1015, message2);
					}
				}
			}
		}
		
		/// <summary>
		/// Converts incoming bytes (arriving from a socket) into packets.
		/// </summary>
		public override void OnDataReceived(byte[] data, bool lineComplete)
		{
			try
			{
				// Debug output dumps the received bytes and reader state before processing.
				if (debugLogging)
				{
					LogDebugText("Received " + data.Length.ToString() + " bytes:\r\n" + ToHexDump(data));
					LogDebugText("Parameters:\r\n" +
						"  SingleLineMode:  " + this.GetSingleLineMode().ToString() + "\r\n" +
						"  ProcessState:    " + readState + "\r\n" +
						"  InRead:          " + this.inRead + "\r\n" +
						"  InDecrypted:     " + inDecrypted + "\r\n" +
						"  InPacketLength:  " + inPacketLength + "\r\n" +
						"  BlockSize:       " + inBlockSize + "\r\n" +
						"  InMacLength:     " + inMacLength + "\r\n" +
						"  InMacIndex:      " + inMacIndex + "\r\n");
				}
				
				// During the version exchange bytes are read as lines elsewhere, so the packet
				// reader ignores them.
				if (this.GetSingleLineMode())
				{
					return ;
				}
				
				// One call may carry partial or several packets; the states below consume them
				// piece by piece and resume on the next call.
				int len = data.Length;
				int offset = 0;
				while (len > 0)
				{
					int partial = 0;
					
					switch (this.readState)
					{
						case ReadStateStart: 
							// A break in this switch only leaves the switch; the state checks
							// below continue with the same bytes in the same pass.
							this.inPacketLength = this.inRead = this.inDecrypted = this.inMacIndex = 0;
							
							// Encrypt-then-MAC starts the MAC with the sequence number here, then
							// feeds it the length and the ciphertext as they arrive.
							if (inEtm)
							{
								// For ETM set up the MAC
								inMac.Initialize();
								byte[] buf = StringHelper.ToBigEndian32(this.inSequence);
								inMac.TransformBlock(buf, 0, buf.Length, buf, 0);
								
								// For ETM read the plain packet length first
								this.readState = ReadStateEtmLength;
								goto case ReadStateEtmLength;
							}
							
							this.readState = ReadStateHeader;
							break;
						
						case ReadStateEtmLength: 
							// Reads up to the 4 length bytes. The MAC call also copies them into
							// inBuffer, and they count as decrypted because they travel in the
							// clear.
							partial = System.Math.Min(4 - this.inRead, len);
							inMac.TransformBlock(data, offset, partial, inBuffer, inRead);
							inRead += partial;
							inDecrypted += partial;
							len -= partial;
							offset += partial;
							
							if (inRead < 4)
							{
								continue;
							}
							
							// Total bytes are the length field plus its own 4. A new array of
							// exactly that size keeps the 4 bytes already read.
							inPacketLength = StringHelper.ReadInt32BigEndian(inBuffer, 0) + 4;
							if (debugLogging)
							{
								LogDebugText("ETM Header Read(" + inRead.ToString() + ") bytes, Packet Length: " + inPacketLength.ToString());
							}
							CheckPacketLength(inPacketLength);
							
							// Allocated after CheckPacketLength, so the size is bounded.
							byte[] foo = new byte[inPacketLength];
							SystemUtils.CopyElements(inBuffer, 0, foo, 0, 4);
							inBuffer = foo;
							
							this.readState = ReadStateBody;
							break;
					}

					// The first block is read and decrypted to expose the length: 4 bytes for
					// AEAD, else one cipher block.
					if (this.readState == ReadStateHeader)
					{
						// Read and decrypt the first block
						int headerLength = IsInAead() ? 4 : this.inBlockSize;
						partial = System.Math.Min(len, headerLength - this.inRead);

						AppendInput(data, offset, partial);
						offset += partial;
						len -= partial;

						if (this.inRead < headerLength)
						{
							continue;
						}

						// AEAD transforms report the packet size; otherwise the size is the
						// decrypted length field plus 4.
						if (IsInAead())
						{
							this.inPacketLength = ((AeadTransform)inCipher).GetPacketSize();
						}
						else
						{
							this.inPacketLength = StringHelper.ReadInt32BigEndian(inBuffer, 0) + 4;
						}

						if (debugLogging)
						{
							LogDebugText("Header Read(" + inRead.ToString() + ") bytes, Decrypted(" +
								inDecrypted.ToString() + ") bytes:\r\n" + ToHexDumpRange(inBuffer, 0, inRead) +
								"\r\n" + "Packet Length: " + inPacketLength.ToString());
						}

						// Checked before the buffer is grown, so a corrupt length cannot force a
						// huge allocation.
						CheckPacketLength(this.inPacketLength);

						// Enlarge the buffer if necessary
						if (this.inPacketLength > inBuffer.Length)
						{
							byte[] bar = new byte[this.inPacketLength];
							SystemUtils.CopyElements(inBuffer, 0, bar, 0, inRead);
							inBuffer = bar;
						}

						// inBuffer already holds the header bytes read so far.
						this.readState = ReadStateBody;
					}

					if (this.readState == ReadStateBody)
					{
						// Read the packet body
						partial = System.Math.Min(len, this.inPacketLength - this.inRead);

						// Encrypt-then-MAC hashes the ciphertext before AppendInput decrypts it.
						if (inEtm)
						{
							inMac.TransformBlock(data, offset, partial, data, offset);
						}

						AppendInput(data, offset, partial);

						offset += partial;
						len -= partial;

						if (debugLogging)
						{
							LogDebugText("Body Read(" + inRead.ToString() + ") bytes, Decrypted(" +
								inDecrypted.ToString() + ") bytes:\r\n" + ToHexDumpRange(inBuffer, 0, inRead));
						}

						if (this.inRead < this.inPacketLength)
						{
							continue;
						}

						this.readState = ReadStateMac;
					}

					// The tag may span reads; inMacIndex records how much has arrived.
					if (this.readState == ReadStateMac)
					{
						if (this.inMacLength > 0)
						{
							// Only tag bytes are taken, so any bytes after them in data start the
							// next packet.
							partial = System.Math.Min(len, this.inMacLength - this.inMacIndex);
							SystemUtils.CopyElements(data, offset, inMacBuffer, this.inMacIndex, partial);
							this.inMacIndex += partial;
							offset += partial;
							len -= partial;
						}

						if (this.inMacIndex >= this.inMacLength)
						{
							if (inMac != null)
							{
								byte[] tmpmac;

								// Without encrypt-then-MAC the MAC covers the sequence number and
								// the decrypted packet. Encrypt-then-MAC input was fed earlier, so
								// only finalisation remains.
								if (!inEtm)
								{
									inMac.Initialize();

									byte[] packet_num = StringHelper.ToBigEndian32(this.inSequence);
									inMac.TransformBlock(packet_num, 0, packet_num.Length, packet_num, 0);
									inMac.TransformBlock(inBuffer, 0, inPacketLength, inBuffer, 0);
								}
								inMac.TransformFinalBlock(SecurityProvider.EmptyBytes2, 0, 0);
								tmpmac = CryptoUtilities.GetHashValue(inMac);

								// Only the first inMacLength bytes are compared, which handles
								// truncated tags. A mismatch throws 1015 with the sequence number.
								for (int ii = 0; ii < inMacLength; ii++)
								{
									if (tmpmac[ii] != inMacBuffer[ii])
									{
										string message2 = "SSH packet verification failed: HMAC mismatch (sequence number " + this.inSequence.ToString() +
																 ").";
										throw new PgpException(1015, message2);
									}
								}
							}

							// Counted only after verification, matching the peer's sequence.
							this.inSequence++;

							// Find the payload
							byte[] total =
								StringHelper.CopyRange(inBuffer, PacketHeaderSize, inPacketLength - PacketHeaderSize - (inBuffer[4] & 255) -
									(IsInAead() ? AeadTagSize : 0));

							// Decompress if needed
							int pos = 0;
							// Payload is the bytes after the 5-byte header minus padding, and
							// minus the 16-byte tag for AEAD, where inPacketLength includes the
							// tag. For example, length 32 with padding 7 gives 20 payload bytes.
							if (inflater != null)
							{
								// Check the zlib header
								if (!inflaterInitialized)
								{
									string zerr = null;

									// The two stream header bytes are checked once per stream:
									// deflate method, a window size field within range, no preset
									// dictionary, and (first*256 + second) a multiple of 31. A
									// failure throws 1016.
									int header1 = total[pos++] & 255;
									int header2 = total[pos++] & 255;

									if ((header1 & 15) != 8)
									{
										zerr = "Unsupported compression algorithm, or stream is not in zlib format.";
									}
									else if (header1 > 127)
									{
										zerr = "Unsupported LZ77 window size.";
									}
									else if ((header2 & 32) == 32)
									{
										zerr = "Dictionaries are not supported.";
									}
									else if (((header1 << 8) + header2) % 31 != 0)
									{
										zerr = "FCHECK value is incorrect.";
									}

									if (zerr != null)
									{
										throw new PgpException(1016, zerr);
									}

									inflaterInitialized = true;
								}

								// Inflation runs until no output is pending, growing the buffer by
								// 65536 each time it fills.
								inflater.AddInput(total, pos, total.Length - pos);
								int current = 0;
								do
								{
									if (inflateBuffer.Length == current)
									{
										byte[] foo2 = new byte[current + InflateBufferSize];
										SystemUtils.CopyElements(inflateBuffer, 0, foo2, 0, current);
										inflateBuffer = foo2;
									}
									current += inflater.Inflate(inflateBuffer, current, inflateBuffer.Length - current);
								}
								while (inflater.AvailableOutput() > 0);

								total = StringHelper.CopyRange(inflateBuffer, 0, current);
							}

							// The reader is reset before dispatch, so a handler can call back into
							// this method safely.
							this.readState = ReadStateStart;

							ByteBuffer4 packetTmp = new ByteBuffer4(total);
							packetTmp.ReadByte();
							LogPacket(packetTmp, false);

							// ReadByte skips the type so handlers start at the first field;
							// unhandled packets are queued for waiting callers.
							if (!DispatchMessage(packetTmp))
							{
								receivedPackets.AddItem(packetTmp);
							}
							DictionaryHelper.Commit(SyncLock);
							// After USERAUTH_SUCCESS with delayed zlib, later bytes are
							// compressed. The rest of this buffer is held in pendingReceive and
							// sending paused until EnableCompression runs at the next NEWKEYS.
							if (receivedPackets.GetCount() > 0 && serverCompressionName.Equals("zlib@openssh.com") &&
								GetMessageType(packetTmp) == 52)
							{
								if (len > 0)
								{
									pendingReceive.Append(data, offset, data.Length);
								}
								this.SetSendEnabled(false);
								return ;
							}

							// Count received bytes for key renegotiation
							if (this.kexState == KexStateComplete)
							{
								// Once the count reaches a positive threshold, and no re-exchange
								// or send is running, our KEXINIT goes out. The state stays 4 so
								// the peer's KEXINIT is taken through the re-exchange branch of
								// DispatchMessage.
								bytesSinceKex += this.inPacketLength;
								if (bytesSinceKex >= renegotiationThreshold && renegotiationThreshold > 0 && !keyReexchangeInProgress && !isSendingPacket)
								{
									LogInfo("Key renegotiation threshold exceeded. Beginning key renegotiation.");
									SendAlgorithmList();

									keyReexchangeInProgress = true;
									this.kexState = KexStateComplete;
								}
							}
						}
					}
				}
			}
			catch (System.Exception e)
			{
				// Failures are recorded on the session instead of being thrown back to the socket
				// reader.
				SetLastException(e is PgpException ? (PgpException) e : new PgpException(e));
			}
		}
		
		/// <summary> Checks that a packet length read from the stream fits the header read so far and the window limits. </summary>
		private void CheckPacketLength(int length)
		{
			// Valid lengths lie between the bytes already read (at least 5) and the larger window
			// or packet size, at least 1048576, plus 65536. With defaults the limit is 1114112.
			long limit = (long) System.Math.Max(System.Math.Max(this.maxWindowSize, this.maxPacketSize), 1048576) + InflateBufferSize;
			if (length < System.Math.Max(PacketHeaderSize, this.inRead) || length > limit)
			{
				throw new PgpException(1015, "Invalid SSH packet length: " + length.ToString() + ".");
			}
		}

		private bool IsOutAead()
		{
			// Type tests stand in for separate AEAD flags, so they follow whichever transform is
			// installed.
			return outCipher is AeadTransform;
		}
		
		private bool IsInAead()
		{
			return inCipher is AeadTransform;
		}

		/// <summary> Is this algorithm an authenticated encryption with additional data (AEAD) algorithm?
		/// </summary>
		/// <param name="algorithm">The SSH encryption algorithm name
		/// </param>
		/// <returns> True if the algorithm is AEAD
		/// </returns>
		private bool IsAeadAlgorithm(string algorithm)
		{
			// Exact names only, used to skip MAC negotiation and MAC keys.
			return algorithm.Equals("aes128-gcm@openssh.com") || algorithm.Equals("aes256-gcm@openssh.com") || algorithm.Equals("chacha20-poly1305@openssh.com");
		}
		
		/// <summary> Returns a copy of a password authentication request with the password masked. </summary>
		private byte[] MaskPassword(byte[] packet, int offset)
		{
			// Works on a copy so the packet itself is never altered. It skips the header offset,
			// the type, user and service fields, and returns the original unless the method is
			// "password".
			byte[] tmp = new byte[packet.Length];
			SystemUtils.CopyElements(packet, 0, tmp, 0, tmp.Length);

			ByteBuffer4 buf = new ByteBuffer4(tmp);
			buf.ReadBytes(offset);
			buf.ReadByte();

			buf.ReadString();
			buf.ReadString();
			if (buf.GetRemaining() == 0)
			{
				return packet;
			}

			if (!buf.ReadString().Equals("password"))
			{
				return packet;
			}

			buf.ReadBool();
			// The password's length prefix is read and that many bytes after it are replaced with
			// '*', so "pw12" logs as "****".
			for (int i = buf.ReadInt32(), j = 0; j < i; j++)
			{
				tmp[buf.GetPosition() + j] = (byte)42;
			}

			return tmp;
		}
		
		private void LogPacket(ByteBuffer4 packet, bool outgoing)
		{
			// Logged only above level 1, with packet bytes only at level 3.
			if (this.logLevel > 1)
			{
				ForwardTriple(this.logLevel, DescribePacket(packet, outgoing, this.logLevel == 3), InfoLogLevel);
			}
		}
		
		private void LogAlgorithms(bool isLocal, string[] kexList, string[] hostKeyList, string[] encryptionList, string[] macList, string[] compressionList)
		{
			// Logged at level 2 and above. Remote lists show only the client-to-server cipher, MAC
			// and compression lists; local ones also show the signature algorithm text.
			if (this.logLevel >= 2)
			{
				string msg = (isLocal ? "Local" : "Remote") + " Algorithms: ";

				msg += "\r\n" + "    Key exchange algorithms: " + "\r\n        " + StringHelper.Join(kexList, ",\r\n        ");
				msg += "\r\n" + "    Server host key algorithms: " + "\r\n        " + StringHelper.Join(hostKeyList, ",\r\n        ");
				msg += "\r\n" + "    Encryption algorithms: " + "\r\n        " + StringHelper.Join(encryptionList, ",\r\n        ");
				msg += "\r\n" + "    MAC algorithms: " + "\r\n        " + StringHelper.Join(macList, ",\r\n        ");
				msg += "\r\n" + "    Compression algorithms: " + "\r\n        " + StringHelper.Join(compressionList, ",\r\n        ");
				if (isLocal)
				{
					string[] clientSigAlgs = StringHelper.Split(publicKeyAlgorithms, ",");

					msg += "\r\n" + "    Public key signature algorithms: " + "\r\n        " + StringHelper.Join(clientSigAlgs, ",\r\n        ");
				}
				LogAtLevel(2, msg);
			}
		}

		/// <param name="packet">The packet
		/// </param>
		/// <param name="outgoing">True if this packet is outgoing, false if it is incoming
		/// </param>
		/// <param name="includeData">True to include the packet bytes
		/// </param>
		private string DescribePacket(ByteBuffer4 packet, bool outgoing, bool includeData)
		{
			TextBuffer ff = new TextBuffer();
			// Outgoing packets have the 5-byte header area before the type; incoming payloads
			// start with it.
			int zs = outgoing ? 5 : 0;
			byte[] bytes = packet.GetData();
			// USERAUTH_REQUEST is masked only when IsTransportEncrypted is true.
			if (IsTransportEncrypted() && bytes[zs] == 50)
			{
				bytes = MaskPassword(bytes, zs);
			}
			string desc;
			switch (bytes[zs])
			{
				case 1: 
					desc = "SSH_MSG_DISCONNECT";
					break;
				
				case 2: 
					desc = "SSH_MSG_IGNORE";
					break;
				
				case 3: 
					desc = "SSH_MSG_UNIMPLEMENTED";
					break;
				
				case 4: 
					desc = "SSH_MSG_DEBUG";
					break;
				
				case 5: 
					desc = "SSH_MSG_SERVICE_REQUEST";
					break;
				
				case 6: 
					desc = "SSH_MSG_SERVICE_ACCEPT";
					break;
				
				case 7: 
					desc = "SSH_MSG_EXT_INFO";
					break;

				case 20: 
					desc = "SSH_MSG_KEXINIT";
					break;
				
				case 21: 
					desc = "SSH_MSG_NEWKEYS";
					break;
				
				case 30: 
					desc = "SSH_MSG_KEXDH_INIT";
					break;
				
				case 31: 
					desc = "SSH_MSG_KEXDH_REPLY";
					break;
				
				case 32: 
					desc = "SSH_MSG_KEX_DH_GEX_INIT";
					break;
				
				case 33: 
					desc = "SSH_MSG_KEX_DH_GEX_REPLY";
					break;
				
				case 34: 
					desc = "SSH_MSG_KEX_DH_GEX_REQUEST";
					break;
				
				case 50: 
					desc = "SSH_MSG_USERAUTH_REQUEST";
					break;
				
				case 51: 
					desc = "SSH_MSG_USERAUTH_FAILURE";
					break;
				
				case 52: 
					desc = "SSH_MSG_USERAUTH_SUCCESS";
					break;
				
				case 53: 
					desc = "SSH_MSG_USERAUTH_BANNER";
					break;
				
				case 60: 
					desc = "SSH_MSG_USERAUTH_PK_OK (or SSH_MSG_USERAUTH_INFO_REQUEST)";
					break;
				
				case 61: 
					desc = "SSH_MSG_USERAUTH_INFO_RESPONSE";
					break;
				
				case 63: 
					desc = "SSH_MSG_USERAUTH_GSSAPI_EXCHANGE_COMPLETE";
					break;
				
				case 64: 
					desc = "SSH_MSG_USERAUTH_GSSAPI_ERROR";
					break;
				
				case 65: 
					desc = "SSH_MSG_USERAUTH_GSSAPI_ERRTOK";
					break;
				
				case 66: 
					desc = "SSH_MSG_USERAUTH_GSSAPI_MIC";
					break;

				case 80: 
					desc = "SSH_MSG_GLOBAL_REQUEST";
					break;
				
				case 81: 
					desc = "SSH_MSG_REQUEST_SUCCESS";
					break;
				
				case 82: 
					desc = "SSH_MSG_REQUEST_FAILURE";
					break;
				
				case 90: 
					desc = "SSH_MSG_CHANNEL_OPEN";
					break;
				
				case 91: 
					desc = "SSH_MSG_CHANNEL_OPEN_CONFIRMATION";
					break;
				
				case 92: 
					desc = "SSH_MSG_CHANNEL_OPEN_FAILURE";
					break;
				
				case 93: 
					desc = "SSH_MSG_CHANNEL_WINDOW_ADJUST";
					break;
				
				case 94: 
					desc = "SSH_MSG_CHANNEL_DATA";
					break;
				
				case 95: 
					desc = "SSH_MSG_CHANNEL_EXTENDED_DATA";
					break;
				
				case 96: 
					desc = "SSH_MSG_CHANNEL_EOF";
					break;
				
				case 97: 
					desc = "SSH_MSG_CHANNEL_CLOSE";
					break;
				
				case 98: 
					desc = "SSH_MSG_CHANNEL_REQUEST";
					break;
				
				case 99: 
					desc = "SSH_MSG_CHANNEL_SUCCESS";
					break;
				
				case 100: 
					desc = "SSH_MSG_CHANNEL_FAILURE";
					break;
				
				default: 
					desc = "Unknown";
					break;
			}
			// Channel data bytes are left out when logChannelData is off, even at level 3.
			if (bytes[zs] == 94 && !logChannelData)
			{
				// skip the bytes of channel data
				includeData = false;
			}
			// Pads the type number to three columns so descriptions line up, for example "5  " and
			// "94 ".
			string blanks = bytes[zs] >= 100 ? "" : bytes[zs] >= 10 ? " " : "  ";

			ff.AppendFormat("[SSH] %s packet type (%d)%s%s.", new object[] { outgoing ? "Outgoing" : "Incoming", bytes[zs], blanks, desc});
			if (includeData)
			{
				ff.Add("\r\n");
				ff.AppendRange(bytes, zs, bytes.Length - zs);
			}
			return ff.GetText();
		}
		
		private void LogDebugText(string text)
		{
			if (debugLogging)
			{
				// Every debug entry ends in CRLF and is tagged before reaching the hook.
				if (!text.EndsWith("\r\n", System.StringComparison.Ordinal))
					text += "\r\n";

				WriteDebugText("[Debug] " + text);
			}
		}
		
		private string ToHexDump(byte[] data)
		{
			return (ToHexDumpRange(data, 0, data.Length));
		}
		
		private string ToHexDumpRange(byte[] data, int index, int count)
		{
			TextBuffer2 buffer = new TextBuffer2();
			
			int start = index;
			int end = System.Math.Min(data.Length, index + count);
			while (start < end)
			{
				// Sixteen bytes per output line, each as hex followed by a space.
				for (int offset = 0; offset < 16 && start < data.Length; offset++, start++)
				{
					buffer.AppendText(StringHelper.FormatHex(data[start], 1, true));
					buffer.AppendText(" ");
				}
				buffer.AppendText("\r\n");
			}
			return buffer.ToText();
		}
		
		public void LogInfo(string message)
		{
			// Level 1 goes through LogAtLevel, which also copies the text to the debug hook.
			LogAtLevel(1, message);
		}
		
		public void LogAtLevel(int level, string message)
		{
			// The level filter applies only to the forwarded log; WriteDebugText always receives
			// the message.
			this.LogIfEnabled(level, message, InfoLogLevel);
			WriteDebugText(message);
		}
		
		public void LogInfoLine(string message)
		{
			this.LogIfEnabled(1, message, InfoLogLevel);
		}
		
		public void LogVerbose(string message, string category)
		{
			this.LogIfEnabled(3, message, category);
		}
		
		public void LogDetail(string message, string category)
		{
			this.LogIfEnabled(2, message, category);
		}
		
		public void LogIfEnabled(int level, string message, string category)
		{
			// Messages more detailed than the current level are dropped.
			if (level > this.logLevel)
				return ;
			ForwardTriple(level, message, category);
		}
		
		protected internal static bool IsX509Algorithm(string algorithm)
		{
			if (StringHelper.IsEmpty(algorithm))
			{
				return false;
			}
			// Matches the two x509 signature names case-insensitively; empty or null gives false.
			return StringHelper.EqualsIgnoreCase(algorithm, "x509v3-sign-rsa") || StringHelper.EqualsIgnoreCase(algorithm, "x509v3-sign-dss");
		}

		public override void OnDisconnectionComplete(int code, string description)
		{
			base.OnDisconnectionComplete(code, description);

			// A finished disconnect resets the miss count and kex state so the next connection
			// starts a fresh exchange.
			this.keepAliveMissed = 0;

			this.kexState = KexStateStart;
		}

		public override void OnConnectionStateChanged(int code, string description)
		{
			base.OnConnectionStateChanged(code, description);
			this.keepAliveMissed = 0;
		}

		public override void OnRequestComplete()
		{
			// Clears the would-block bit on every channel once the base reports its pending send
			// complete.
			this.ResumeChannels(ResumeAfterSend);
		}

		/// <summary>
		/// These hooks do nothing by default; derived sessions override them to react to EOF,
		/// extended data and writability.
		/// </summary>
		protected internal virtual void OnChannelEof(SshChannel channel)
		{
		}

		protected internal virtual void OnChannelExtendedData(SshChannel channel, ByteBuffer4 buf)
		{
		}

		protected internal virtual void OnChannelOpened(SshChannel channel)
		{
		}

		/// <summary>
		/// Written once at the start of each outgoing zlib stream, before the first compressed
		/// bytes.
		/// </summary>
		private static byte[] ZlibHeader = new byte[]{120, 156};
	}
}
