/*
 * Runs a TCP client connection that can pass through an HTTP CONNECT, Digest, NTLM/Negotiate,
 * SOCKS4, SOCKS4a or SOCKS5 firewall, can start TLS, and then hands received data to a listener. A
 * connect call (GO or kH) goes through L, which sets state to StattorleLixing and opens the
 * channel held in ded. The channel reports the finished socket connect through TB, which either
 * sends the first proxy request or completes at once. Proxy replies arrive in ta and are handed to
 * the matching handler until ComplettorleLixion calls BeginSecurity, and that path ends in Ti,
 * which sets state to StattorleLixed. State changes happen under a lock on ((RHH)this).r.
 * Callbacks raised on a thread other than cjn are passed to the dispatcher and wait in AQ until
 * handled, and QZ exposes most settings by string name.
 */
using System;
using System.Net.Sockets;
namespace talvoria
{
	/// <summary>
	/// Implements iGH, iPe and iPP, so an instance can itself be passed where an iPP log sink is
	/// expected.
	/// </summary>
	internal class iVw:iGH, iPe, iPP
	{
		/// <summary>
		/// Error and status codes; several are used as RBi codes below, for example ddl when
		/// SSLCert has no private key, ddm when it has no X509 certificate and Ou when the
		/// connection closes or cannot be made.
		/// </summary>
		public const int u = 100;
		public const int O = 101;
		public const int ddc = 102;
		public const int ddd = 104;
		public const int W = 106;
		public const int dde = 107;
		public const int ddf = 109;
		public const int ddg = 112;
		public const int ddh = 113;
		public const int ddi = 116;
		public const int V = 117;
		public const int ddj = 135;
		public const int k = 143;
		public const int ddk = 211;
		public const int G = 212;
		public const int ddl = 223;
		public const int r = 276;
		public const int ddm = 281;
		public const int ddn = 282;
		public const int ddo = 1000;
		public const int ddp = 1105;
		public const int ddq = 1117;
		public const int m = 1118;
		public const int x = 1120;
		public const int ddr = 13001;
		public const int dds = 13003;
		public const int Ou = 32000;
		
		/// <summary>
		/// Every firewall and proxy failure raised in this class uses OO as its error code.
		/// </summary>
		public const int OO = 118;
		
		public const int Oq = 0;
		public const int OH = 1;
		public const int OW = 2;
		public const int OD = 3;
		public const int Of = 4;
		public const int Ot = 5;
		public const int On = 8;
		public const int Oc = 10;
		public const int OV = 7;
		
		public const int Oa = 0;
		public const int Ok = 1;
		public const int Oe = 2;
		public const int OG = 3;
		
		public const int Os = 42;
		/// <summary>
		/// Address type byte written as the first byte of an EncodeAddress result: SocksIPv4 is
		/// followed by four octets, SocksDomainName by a length byte and the name.
		/// </summary>
		private const byte SocksIPv4 = (byte) (1);
		private const byte SocksDomainName = (byte) (3);
		
		/// <summary>
		/// proxyPhase values for the SOCKS5 exchange; proxyPhase is also set to PhaseBoundAddress
		/// while the bound address is read.
		/// </summary>
		private const int Socks5Idle = 0;
		private const int Socks5MethodSelect = 1;
		private const int Socks5Authenticating = 2;
		private const int Socks5Requesting = 3;
		
		/// <summary>
		/// proxyPhase values for the NTLM/Negotiate exchange; HandleNtlmReply also uses the literal
		/// phases 5 (skip headers until the blank line) and 6 (read a chunk length).
		/// </summary>
		private const int NtlmIdle = 0;
		private const int NtlmStatus = 1;
		private const int NtlmHeaders = 2;
		private const int NtlmBody = 3;
		private const int NtlmFinalStatus = 4;
		
		/// <summary>
		/// Values of state; PhaseBoundAddress, PhaseFinalStatus and PhaseComplete share this int
		/// range but are used for proxyPhase, not state.
		/// </summary>
		private const int StateDisconnected = 0;
		private const int StattorleLixing = 1;
		private const int StattorleLixed = 2;
		private const int StateDisconnecting = 3;
		private const int PhaseBoundAddress = 4;
		private const int PhaseFinalStatus = 5;
		private const int PhaseComplete = 6;
		
		/// <summary>
		/// proxyPhase values for the Digest exchange, walked through in HandleDigestReply.
		/// </summary>
		private const int DigestIdle = 0;
		private const int DigestStatus = 1;
		private const int DigestHeaders = 2;
		private const int DigestBody = 3;
		private const int DigestSendAuth = 4;
		private const int DigestFinalStatus = 5;
		private const int DigestDone = 6;
		private const int DigestChunkLength = 7;
		
		/// <summary>
		/// Stored in connectMode by L; only ModeWait makes the failure paths in TB and ta force
		/// state back to StateDisconnected so that L's wait loop can end.
		/// </summary>
		private const int ModeWait = 1;
		private const int ModeNoWait = 2;
		
		private const string HttpVersion = "HTTP/1.0";
		
		/// <summary>
		/// SOCKS4 reply code for a granted request, read from byte 1 of the reply; it is also the
		/// base subtracted before indexing ddw.
		/// </summary>
		private const int Socks4Granted = 90;
		
		private int state;
		
		/// <summary>
		/// Step within the current proxy handshake; its meaning depends on dei.w(), the firewall
		/// type.
		/// </summary>
		private int proxyPhase;
		private int connectMode;
		
		private bool singleLineMode;
		
		private int remotePort;
		
		protected internal int qm;
		
		protected internal bool deb;
		
		protected iDA ded;
		
		private ixH authenticator;
		
		protected internal bool y;
		
		protected internal bool deh;
		
		protected internal int qx;
		
		/// <summary>
		/// Channel line settings captured in TB before a proxy handshake changes them, and put back
		/// once a Digest or NTLM tunnel succeeds.
		/// </summary>
		private bool savedSingleLine;
		
		/// <summary>
		/// Body length and bytes counted so far of a Digest or NTLM proxy reply, so that the body
		/// can be skipped before the next request is sent.
		/// </summary>
		private int contentLength;
		private int bytesRead;
		private bool chunked;
		/// <summary>
		/// When true, the SOCKS5 request is a BIND that waits for an incoming connection instead of
		/// a CONNECT; it can only change while disconnected.
		/// </summary>
		private bool firewallListener;
		
		/// <summary>
		/// Queues callbacks raised on a thread other than cjn; created in the constructor before
		/// the channel.
		/// </summary>
		private iVO dispatcher;
		
		private bool syncStatusEvents;

		/// <summary>
		/// Target for received data once connected and no synchronous reply is pending; set through
		/// dy.
		/// </summary>
		private RCD downloadStream;
		
		/// <summary>
		/// True only during dN's file upload, so Ar reports uploadedBytes rather than the channel's
		/// count.
		/// </summary>
		private bool countingUpload;

		private bool extraFlag1;
		private bool extraFlag2;
		
		private int uploadedBytes;
		private int connectTimeout;
		
		internal int HH;
		internal int HW;
		
		/// <summary>
		/// True while NegotiateSecurity runs, which keeps L's wait loop pumping events even after
		/// state changes.
		/// </summary>
		private bool negotiating;
		
		/// <summary>
		/// Context taken from the channel after a handshake; it is disposed when a different
		/// context replaces it in Pt, and in kt.
		/// </summary>
		private object ownedContext;
		
		/// <summary>
		/// The last certificate received in the certificate callback t, returned by BL and given to
		/// the authenticator.
		/// </summary>
		private iTs serverCert;
		private iNR sslStore;
		
		private object sslContext;
		
		private bool allowWeakDHKeys;
		private bool logSslPackets;
		private bool checkCrl;
		
		/// <summary>
		/// Certificate set through Jy whose bytes are compared with the received server
		/// certificate.
		/// </summary>
		private iTs trustedServerCert;
		protected internal iTs dfq;
		protected internal iTs dfr;
		
		protected internal int Ht;
		
		private bool useDefaultCredentials;
		
		private bool reuseSslSession;
		/// <summary>
		/// Two SSLIncludeCertChain flags; base.T() decides which one sO, Jv and NegotiateSecurity
		/// use.
		/// </summary>
		private bool includeChainExternal;
		
		private bool acceptAnyServerCert;
		
		private iPP logListener;
		
		private string replyEncoding;
		
		private iwC eventListener;
		
		private bool useNtlmV2;
		private bool maskSensitive;
		
		public bool Ty;
		public int HV;
		
		/// <summary>
		/// Minimum number of bytes after which e() returns a reply even without a complete line; 0
		/// means wait for a line.
		/// </summary>
		private int replyMinLength;
		/// <summary>
		/// Size of the pieces handed to GW when positive; inChunkFlush stops hm from flushing again
		/// while FlushChunks is running.
		/// </summary>
		private int chunkSize;
		private bool inChunkFlush;
		
		private bool optionFlag;
		
		/// <summary>
		/// Creates an instance with no existing socket, so the remote host and port stay empty
		/// until set.
		/// </summary>
		public iVw(object aa, object ab)
			: this(aa, (Socket) null, ab)
		{
		}
		
		/// <summary>
		/// The caller's choice of whether the channel should deliver data; BeginSecurity applies it
		/// once the connection is established.
		/// </summary>
		private bool acceptData = true;
		private byte[] eol = RHH.kzw;
		private int maxLineLength = 2048;
		
		private string remoteHost = "";
		protected internal string dea = "";
		private string boundAddress = "";
		protected internal string dee = "";
		
		private bool noLMResponse = true;
		
		private string kerberosSpn = "";
		protected internal ime dei = new ime();
		/// <summary>
		/// Raw bytes sent right after the HTTP CONNECT headers; they can only be set while
		/// disconnected.
		/// </summary>
		private byte[] firewallData = RHH.kzw;
		private byte[] savedEol = RHH.kzw;
		private iVP digest = new iVP();
		private string proxyExceptions = "";
		
		/// <summary>
		/// readBuffer gathers a line for e() or for the proxy handlers; proxyBuffer holds the HTTP
		/// status line or the NTLM challenge.
		/// </summary>
		private RBV readBuffer = new RBV();
		private RBV proxyBuffer = new RBV();
		/// <summary>
		/// Set to null by TB for an HTTP tunnel so that HandleHttpTunnelReply treats the next
		/// complete line as the status line.
		/// </summary>
		private byte[] proxyStatusLine = RHH.kzw;
		
		protected internal bool det = true;
		
		private bool pauseOnSingleLine = true;
		
		/// <summary>
		/// Cipher strength value exposed through the SSLCipherStrength option.
		/// </summary>
		internal int Hq = 40;
		
		public string dez = "*";
		
		/// <summary>
		/// HD is the enabled protocol mask set by dC and passed to the handshake through SC; Hf is
		/// passed through L.
		/// </summary>
		public int HD = 4032;
		public int Hf = 1024;
		
		private string tls12SignatureAlgorithms = "sha512-ecdsa,sha512-rsa,sha512-dsa,sha384-ecdsa,sha384-rsa,sha384-dsa,sha256-ecdsa,sha256-rsa,sha256-dsa,sha224-ecdsa,sha224-rsa,sha224-dsa,sha1-ecdsa,sha1-rsa,sha1-dsa";
		private string tls12Groups = "ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1";
		
		private string alpn = "";
		private string sslResult = "";
		private string caCerts = "";
		private string serverCaCerts = "";
		
		private byte[] sslExtensions = RHH.kzw;
		
		private string tls13SignatureAlgorithms = "rsa_pss_sha256,rsa_pss_sha384,rsa_pss_sha512,rsa_pkcs1_sha256,rsa_pkcs1_sha384,rsa_pkcs1_sha512,ecdsa_secp256r1_sha256,ecdsa_secp384r1_sha384,ecdsa_secp521r1_sha512,ed25519,ed448";
		private string tls13Groups = "ecdhe_x25519,ecdhe_x448,ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1,ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192";
		private string tls13KeyShareGroups = "ecdhe_x25519,ecdhe_secp256r1,ecdhe_secp384r1,ffdhe_2048,ffdhe_3072";
		
		public string d = "*";
		
		/// <summary>
		/// A securityMode of 3 means no TLS, so sK reports false; Hc is the mode actually used,
		/// derived from securityMode by Wl when connecting.
		/// </summary>
		private int securityMode = 3;
		protected internal int Hc = 3;
		
		private bool sslClientMode = true;
		
		private bool includeChainInternal = true;
		
		private bool allowRenegotiation = true;
		private bool allowPlatformAes = true;
		
		private string sslHostName = "";
		protected internal string dga = "";

		protected internal bool dgd = true;
		
		protected internal string dgg = "";
		
		private RBV chunkBuffer = new RBV();
		
		private string errorEncoding = "UTF-8";

		/// <summary>
		/// Semicolon-separated list of CA bundle paths passed to the handshake object through R.
		/// </summary>
		private string caCertFilePaths = "/etc/ssl/ca-bundle.pem;/etc/pki/tls/certs/ca-bundle.crt;/etc/ssl/certs/ca-certificates.crt;/etc/pki/tls/cacert.pem";
		
		/// <exception cref="RBi"> If an unexpected exception occurs.
		/// </exception>
		public iVw(object listener, Socket socket, object context)
			: base(context)
		{
			// Registers the listener for events and logging, depending on which interfaces it
			// implements.
			kV(listener);
			
			securityMode = 3;
			
			// The dispatcher is created before the channel, because the channel's callbacks can
			// reach code that queues work on it.
			dispatcher = new iVO(this);
			
			ded = new iDj(this, socket, context);
			
			// When an already connected socket is wrapped, the remote host and port are read from
			// it instead of being left empty.
			if (socket != null)
			{
				remoteHost = RBR.sG(socket);
				remotePort = RBR.ss(socket);
			}
		}

		/// <summary>
		/// Puts every setting back to its default by calling WV.
		/// </summary>
		public virtual void tC()
		{
			WV();
		}
		
		// internal methods
		/// <exception cref="RBi"> If an unexpected exception occurs.
		/// </exception>
		protected internal virtual void WV()
		{
			// Resets each field to the same value as its field initializer; a default changed in
			// one place has to be changed in the other to keep tC and construction consistent.
			state = StateDisconnected;
			proxyPhase = Socks5Idle;
			connectMode = 0;
			
			acceptData = true;
			eol = RHH.kzw;
			maxLineLength = 2048;
			singleLineMode = false;
			remotePort = 0;
			remoteHost = "";
			qm = 0;
			dea = "";
			deb = false;
			boundAddress = "";
			dee = "";
			authenticator = null;
			noLMResponse = true;
			y = false;
			deh = false;
			qx = 0;
			kerberosSpn = "";
			dei = new ime();
			firewallData = RHH.kzw;
			savedSingleLine = false;
			savedEol = RHH.kzw;
			digest = new iVP();
			proxyExceptions = "";
			readBuffer = new RBV();
			proxyBuffer = new RBV();
			contentLength = 0;
			bytesRead = 0;
			chunked = false;
			proxyStatusLine = RHH.kzw;
			firewallListener = false;
			syncStatusEvents = false;
			downloadStream = null;
			det = true;
			pauseOnSingleLine = true;
			countingUpload = false;
			extraFlag1 = false;
			extraFlag2 = false;
			uploadedBytes = 0;
			connectTimeout = 0;
			// Clears base.T and cjm, the idle timeout and the last-activity time checked in kk, so
			// no stale idle check disconnects the next connection.
			base.T = 0;
			cjm = 0;
			Hq = 40;
			HH = 0;
			HW = 0;
			negotiating = false;
			ownedContext = null;
			dez = "*";
			HD = 4032;
			Hf = 1024;
			serverCert = null;
			sslStore = null;
			sslContext = null;
			tls12SignatureAlgorithms = "sha512-ecdsa,sha512-rsa,sha512-dsa,sha384-ecdsa,sha384-rsa,sha384-dsa,sha256-ecdsa,sha256-rsa,sha256-dsa,sha224-ecdsa,sha224-rsa,sha224-dsa,sha1-ecdsa,sha1-rsa,sha1-dsa";
			tls12Groups = "ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1";
			alpn = "";
			sslResult = "";
			caCerts = "";
			serverCaCerts = "";
			allowWeakDHKeys = false;
			logSslPackets = false;
			tls13SignatureAlgorithms = "rsa_pss_sha256,rsa_pss_sha384,rsa_pss_sha512,rsa_pkcs1_sha256,rsa_pkcs1_sha384,rsa_pkcs1_sha512,ecdsa_secp256r1_sha256,ecdsa_secp384r1_sha384,ecdsa_secp521r1_sha512,ed25519,ed448";
			tls13Groups = "ecdhe_x25519,ecdhe_x448,ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1,ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192";
			tls13KeyShareGroups = "ecdhe_x25519,ecdhe_secp256r1,ecdhe_secp384r1,ffdhe_2048,ffdhe_3072";
			d = "*";
			trustedServerCert = null;
			dfq = null;
			dfr = null;
			Ht = 0;
			securityMode = 3;
			Hc = 3;
			sslClientMode = true;
			useDefaultCredentials = false;
			reuseSslSession = false;
			includeChainExternal = false;
			includeChainInternal = true;
			acceptAnyServerCert = false;
			allowRenegotiation = true;
			allowPlatformAes = true;
			sslHostName = "";
			dga = "";
			replyEncoding = null;
			dgd = true;
			useNtlmV2 = false;
			dgg = "";

			replyMinLength = 0;
			chunkSize = 0;
			chunkBuffer = new RBV();
			errorEncoding = "UTF-8";
			caCertFilePaths = "/etc/ssl/ca-bundle.pem;/etc/pki/tls/certs/ca-bundle.crt;/etc/ssl/certs/ca-certificates.crt;/etc/pki/tls/cacert.pem";
			optionFlag = false;
		}
		
		public override void Pb(object context)
		{
			base.Pb(context);
			// The context is passed on to the channel only when the channel is also an RHH.
			if (ded != null && (object) ded is RHH)
			{
				((RHH) (object) ded).Pb(context);
			}
		}
		
		public virtual void kV(object listener)
		{
			// A listener may implement iwC, iPP or both; each role is set on its own, and a role
			// the listener lacks keeps its earlier value.
			if (listener is iwC)
			{
				eventListener = (iwC) listener;
			}
			if (listener is iPP)
			{
				logListener = (iPP) listener;
			}
		}
		
		public virtual void Wu()
		{
			eventListener = null;
			logListener = null;
		}
		
		public override void kt(bool disposing)
		{
			// The connection is closed quietly only on an explicit dispose of an object that is
			// not already marked I; errors from L are swallowed so that disposal goes on.
			if (disposing && !((RHH) this).I)
			{
				try
				{
					L(false, false);
				}
				catch (System.Exception)
				{
				}
				dispatcher = null;
			}
			// The channel and the owned context are disposed on both paths, including a finalizer
			// pass.
			if (ded != null && (object) ded is System.IDisposable)
			{
				((System.IDisposable) (object) ded).Dispose();
			}
			if (ownedContext is System.IDisposable)
			{
				((System.IDisposable) ownedContext).Dispose();
			}
			base.kt(disposing);
		}
		
		public void B(bool value)
		{
			optionFlag = value;
		}
		
		public bool L()
		{
			return optionFlag;
		}
		
		public void J(bool value)
		{
			pauseOnSingleLine = value;
		}
		
		public bool s()
		{
			return pauseOnSingleLine;
		}
		
		public void h(string value)
		{
			sslResult = value;
		}
		
		public string B()
		{
			return sslResult;
		}
		
		public bool T()
		{
			return logSslPackets;
		}
		
		public void T(bool value)
		{
			logSslPackets = value;
		}
		
		public string n()
		{
			// Needs an authenticator created earlier by v(), since there is no null check here;
			// SendNtlmConnect calls v before it calls n.
			return authenticator.v();
		}
		
		public int R()
		{
			return HV;
		}
		
		
		protected internal override string QZ(RHB option)
		{
			// For each known name, option.T() true means a read and returns the current value as
			// text; otherwise the value is stored and the method falls through to return "" at the
			// end.
			if (option.w("Domain"))
			{
				if (option.T())
				{
					return dee;
				}
				dee = option.e();
			}
			else if (option.w("ShareLocalPort"))
			{
				if (option.T())
				{
					return "" + ded.yV();
				}
				ded.Gt(option.U());
			}
			else if (option.w("LocalHost"))
			{
				if (option.T())
				{
					return this.AA();
				}
				dt(option.w());
			}
			else if (option.w("LocalPort"))
			{
				if (option.T())
				{
					return "" + AN();
				}
				dW(option.D());
			}
			else if (option.w("FirewallData"))
			{
				if (option.T())
				{
					return RHz.HB(BV());
				}
				hX(RHz.Hf(option.e()));
			}
			else if (option.w("FirewallListener"))
			{
				if (option.T())
				{
					return "" + sA();
				}
				Js(option.U());
			}
			else if (option.w("SingleLineMode"))
			{
				if (option.T())
				{
					return "" + sd();
				}
				Jq(option.U());
			}
			else if (option.w("TcpNoDelay"))
			{
				if (option.T())
				{
					return "" + Bz();
				}
				hW(option.U());
			}
			else if (option.w("InBufferSize"))
			{
				if (option.T())
				{
					return "" + Fs();
				}
				ki(option.D());
			}
			else if (option.w("OutBufferSize"))
			{
				if (option.T())
				{
					return "" + FB();
				}
				kb(option.D());
			}
			else if (option.w("MaxLineLength"))
			{
				if (option.T())
				{
					return "" + Bi();
				}
				hp(option.D());
			}
			else if (option.w("UseHTTPPolicyFileMethod"))
			{
				if (option.T())
				{
					return "" + BG();
				}
				ho(option.U());
			}
			else if (option.w("hf13FirtorleLixionStatusFromMainThread") || option.w("SynchroniztorleLixionStatusEvent"))
			{
				if (option.T())
				{
					return "" + syncStatusEvents;
				}
				syncStatusEvents = option.U();
			}
			else if (option.w("HF12FireFromMasterThread"))
			{
				if (option.T())
				{
					return "" + f();
				}
				M(option.U());
			}
			else if (option.w("UseIPv6"))
			{
				if (option.T())
				{
					return "" + sn();
				}
				// UseIPv6 takes a mode: the text "2" is passed to the integer setter JX, and any
				// other value is read as a boolean for Ji, so "true" calls Ji(true).
				string mode = option.w().Trim();
				if (mode.Equals("2"))
				{
					JX(option.D());
				}
				else
				{
					Ji(option.U());
				}
			}
			else if (option.w("MaxTransferRate"))
			{
				if (option.T())
				{
					return "" + FT();
				}
				hy(option.Y());
			}
			else if (option.w("RaiseProxyReadErrors"))
			{
				if (option.T())
				{
					return "" + dgd;
				}
				dgd = option.U();
			}
			else if (option.w("RecvBufferSize"))
			{
				// RecvBufferSize works only when the channel is an iDj, because of the cast.
				iDj channel = (iDj) ded;
				if (option.T())
				{
					return "" + channel.X();
				}
				channel.h(option.D());
			}
			else if (option.w("IgnoreResetErrors"))
			{
				if (option.T())
				{
					return "" + ded.NZ();
				}
				ded.mE(option.U());
			}
			else if (option.w("MustUseThreadPool"))
			{
				if (option.T())
				{
					return "" + ded.yl();
				}
				ded.mQ(option.U());
			}
			else if (option.w("Blocking"))
			{
				if (option.T())
				{
					return "" + ded.NH();
				}
				ded.mr(option.U());
			}
			else if (option.w("ForceDisconnectOnSSLExpiredContext"))
			{
				if (option.T())
				{
					return "" + M();
				}
				K(option.U());
			}
			else if (option.w("CertChainFlags"))
			{
				if (option.T())
				{
					return "" + HW;
				}
				HW = option.D();
			}
			else if (option.w("GracefullyShutDownSSL"))
			{
				if (option.T())
				{
					return "" + ded.yu();
				}
				ded.GW(option.U());
			}
			else if (option.w("SSLAlgorithmList"))
			{
				// SSLAlgorithmList and SSLEnabledCipherSuites both read and write dez, so the two
				// names are aliases.
				if (option.T())
				{
					return Bs();
				}
				hB(option.e());
			}
			else if (option.w("SSLSecurityFlags"))
			{
				if (option.T())
				{
					return "" + AW();
				}
				dF(option.D());
			}
			else if (option.w("TLS12SignatureAlgorithms"))
			{
				if (option.T())
				{
					return tls12SignatureAlgorithms;
				}
				// Signature algorithm lists go through ifz.ph or ifz.pS before they are stored,
				// and group lists through ifz.Kw with true for TLS 1.3 and false for TLS 1.2, so a
				// read returns the processed text.
				tls12SignatureAlgorithms = ifz.ph(option.w());
			}
			else if (option.w("ALPNExtension"))
			{
				if (option.T())
				{
					return alpn;
				}
				alpn = option.w();
			}
			else if (option.w("SSLExtensions"))
			{
				if (option.T())
				{
					return RHz.Hg(sslExtensions) ?? "";
				}
				sslExtensions = RHz.HC(option.w());
			}
			else if (option.w("AllowWeakDHKeys"))
			{
				if (option.T())
				{
					return "" + allowWeakDHKeys;
				}
				allowWeakDHKeys = option.U();
			}
			else if (option.w("SSLIncludeCertChain"))
			{
				if (option.T())
				{
					return "" + sO();
				}
				Jv(option.U());
			}
			else if (option.w("SSLEnabledCipherSuites"))
			{
				if (option.T())
				{
					return Bs();
				}
				hB(option.e());
			}
			else if (option.w("ReuseSSLSession"))
			{
				if (option.T())
				{
					return "" + sc();
				}
				Jp(option.U());
			}
			else if (option.w("SSLProvider"))
			{
				if (option.T())
				{
					return AC() ?? "";
				}
				PZ(option.w());
			}
			else if (option.w("SSLCipherStrength"))
			{
				if (option.T())
				{
					return "" + AF();
				}
				dl(option.D());
			}
			else if (option.w("SSLEnabledProtocols"))
			{
				if (option.T())
				{
					return "" + At();
				}
				dC(option.D());
			}
			else if (option.w("SSLClientMode"))
			{
				if (option.T())
				{
					return "" + Wj();
				}
				JR(option.U());
			}
			else if (option.w("UseDefaultCredentials"))
			{
				if (option.T())
				{
					return "" + WZ();
				}
				JW(option.U());
			}
			else if (option.w("AcceptAnyServerCert"))
			{
				if (option.T())
				{
					return "" + sz();
				}
				JZ(option.U());
			}
			else if (option.w("SSLEnableRenegotiation"))
			{
				if (option.T())
				{
					return "" + sQ();
				}
				JE(option.U());
			}
			else if (option.w("ExtendedProtection"))
			{
				if (option.T())
				{
					return "" + deh;
				}
				deh = option.U();
			}
			else if (option.w("FirewallAutoDetect"))
			{
				// Each Firewall* option creates dei first if it is null, because hi(null) can
				// clear it.
				if (dei == null)
				{
					dei = new ime();
				}
				if (option.T())
				{
					return "" + dei.o();
				}
				dei.e(option.U());
			}
			else if (option.w("FirewallType"))
			{
				if (dei == null)
				{
					dei = new ime();
				}
				if (option.T())
				{
					return "" + dei.w();
				}
				dei.n(option.D());
			}
			else if (option.w("FirewallHost"))
			{
				if (dei == null)
				{
					dei = new ime();
				}
				if (option.T())
				{
					return dei.J();
				}
				dei.s(option.w());
			}
			else if (option.w("FirewallPort"))
			{
				if (dei == null)
				{
					dei = new ime();
				}
				if (option.T())
				{
					return "" + dei.q();
				}
				dei.T(option.D());
			}
			else if (option.w("FirewallUser"))
			{
				if (dei == null)
				{
					dei = new ime();
				}
				if (option.T())
				{
					return dei.a();
				}
				dei.R(option.w());
			}
			else if (option.w("FirewallPassword"))
			{
				if (dei == null)
				{
					dei = new ime();
				}
				if (option.T())
				{
					return dei.K();
				}
				dei.B(option.w());
			}
			else if (option.w("FirewallAuthorization"))
			{
				if (dei == null)
				{
					dei = new ime();
				}
				if (option.T())
				{
					return dei.L();
				}
				dei.L(option.w());
			}
			else if (option.w("CloseStreamAfterTransfer"))
			{
				if (option.T())
				{
					return "" + det;
				}
				det = option.U();
			}
			else if (option.w("UseSystemSSPI"))
			{
				if (option.T())
				{
					return "" + y;
				}
				y = option.U();
			}
			else if (option.w("KerberosSPN"))
			{
				if (option.T())
				{
					return kerberosSpn;
				}
				kerberosSpn = option.w();
			}
			else if (option.w("TCPKeepAlive"))
			{
				if (option.T())
				{
					return "" + Wr();
				}
				Py(option.U());
			}
			else if (option.w("KeepAliveTime"))
			{
				if (option.T())
				{
					return "" + FL();
				}
				hG(option.D());
			}
			else if (option.w("KeepAliveInterval"))
			{
				if (option.T())
				{
					return "" + AE();
				}
				dr(option.D());
			}
			else if (option.w("LingerTime"))
			{
				if (option.T())
				{
					return "" + BH();
				}
				hE(option.D());
			}
			else if (option.w("Linger"))
			{
				if (option.T())
				{
					bool linger = BP();
					return "" + linger;
				}
				hR(option.U());
			}
			else if (option.w("NoLMResponseNTLMv1"))
			{
				if (option.T())
				{
					return "" + noLMResponse;
				}
				noLMResponse = option.U();
			}
			else if (option.w("UseNTLMV2"))
			{
				if (option.T())
				{
					bool ntlmV2 = su();
					return "" + ntlmV2;
				}
				Jl(option.U());
			}
			else if (option.w("KerberosKDC"))
			{
				if (option.T())
				{
					return dgg;
				}
				dgg = option.w();
			}
			else if (option.w("KerberosLog") || option.w("NegotiateLog"))
			{
				if (option.T())
				{
					// A read returns the authenticator's log, or "" before any NTLM or Negotiate
					// exchange has created it; a write is passed to the base class.
					return "" + ((authenticator == null)?"":authenticator.v());
				}
				return base.QZ(option);
			}
			else if (option.w("HTTPErrorEncoding"))
			{
				if (option.T())
				{
					return errorEncoding;
				}
				errorEncoding = option.w();
			}
			else if (option.w("ConnectionTimeout"))
			{
				if (option.T())
				{
					return "" + connectTimeout;
				}
				connectTimeout = option.D();
			}
			else if (option.w("CACertFilePaths"))
			{
				if (option.T())
				{
					return caCertFilePaths ?? "";
				}
				caCertFilePaths = option.e();
			}
			else if (option.w("TLS13SignatureAlgorithms"))
			{
				if (option.T())
				{
					return tls13SignatureAlgorithms;
				}
				tls13SignatureAlgorithms = ifz.pS(option.w());
			}
			else if (option.w("TLS13KeyShareGroups"))
			{
				if (option.T())
				{
					return tls13KeyShareGroups;
				}
				tls13KeyShareGroups = ifz.Kw(option.w(), true);
			}
			else if (option.w("TLS13SupportedGroups"))
			{
				if (option.T())
				{
					return tls13Groups;
				}
				tls13Groups = ifz.Kw(option.w(), true);
			}
			else if (option.w("TLS12SupportedGroups"))
			{
				if (option.T())
				{
					return tls12Groups;
				}
				tls12Groups = ifz.Kw(option.w(), false);
			}
			else if (option.w("LogSSLPackets"))
			{
				if (option.T())
				{
					return "" + logSslPackets;
				}
				logSslPackets = option.U();
			}
			else if (option.w("ProxyExceptionsList"))
			{
				if (option.T())
				{
					return sj();
				}
				Jd(option.e());
			}
			else if (option.w("MaskSensitive"))
			{
				if (option.T())
				{
					bool mask = Wi();
					return "" + mask;
				}
				JK(option.U());
			}
			else if (option.w("AllowPlatformAES"))
			{
				if (option.T())
				{
					return "" + allowPlatformAes;
				}
				allowPlatformAes = option.U();
			}
			else if (option.w("ReduceMemoryAllocation"))
			{
				if (option.T())
				{
					return "" + Ty;
				}
				Ty = option.U();
			}
			else if (option.w("CACerts") || option.w("SSLCACerts"))
			{
				if (option.T())
				{
					return caCerts;
				}
				caCerts = option.e();
			}
			else if (option.w("SSLServerCACerts"))
			{
				if (option.T())
				{
					return serverCaCerts;
				}
				serverCaCerts = option.e();
			}
			else if (option.w("CheckCRL") || option.w("SSLCheckCRL"))
			{
				if (option.T())
				{
					return "" + checkCrl;
				}
				checkCrl = option.U();
			}
			else
			{
				// RemoteHostIP can only be read; a write falls through to base.QZ.
				if (option.w("RemoteHostIP") && option.T())
				{
					return Bn();
				}
				if (option.T())
				{
					// Negotiated TLS details are read from the channel's hashtable, keyed by
					// option.f().
					if (option.w("SSLNegotiatedVersion") || option.w("SSLNegotiatedCipher") || option.w("SSLNegotiatedCipherSuite") || option.w("SSLNegotiatedKeySize") || option.w("SSLNegotiatedKeyExchange") || option.w("SSLNegotiatedKeyExchangeSize"))
					{
						System.Collections.Hashtable negotiated = null;
						if (ded != null)
						{
							negotiated = ((iDj) ded).B();
						}
						// No channel, no table or a missing key all return "" rather than failing.
						if (negotiated == null || !negotiated.ContainsKey(option.f()))
						{
							return "";
						}
						return (string) RBR.K(negotiated, option.f());
					}
				}
				return base.QZ(option);
			}
			// Every set branch ends here and returns an empty string.
			return "";
		}
		
		internal void X(bool value)
		{
			ded.mr(value);
		}
		
		internal bool e()
		{
			return ded.NH();
		}
		
		internal bool M()
		{
			return ded.yx();
		}
		
		internal void K(bool value)
		{
			ded.GA(value);
		}
		
		internal void a(int first, int second)
		{
			// Both values are stored only when the channel is an iDj; otherwise the call does
			// nothing.
			if (ded is iDj)
			{
				((iDj) ded).ewh = first;
				((iDj) ded).ewi = second;
			}
		}

		/// <summary> Returns the number of bytes sent or received. </summary>
		/// <param name="sent"> true if you want to return the bytes sent.
		/// </param>
		public long q(bool sent)
		{
			// Casts the channel to iDj, so this needs the default channel created in the
			// constructor.
			return ((iDj) ded).e(sent);
		}

		/// <summary> Returns the number of bytes sent or received. </summary>
		/// <param name="sent"> true if you want to return the bytes sent.
		/// </param>
		public long s(bool sent)
		{
			return ((iDj) ded).v(sent);
		}
		
		/// <summary> Specifies the connect/firewall timeout for the socket. </summary>
		public virtual void PH(int timeout)
		{
			connectTimeout = timeout;
		}
		
		/// <summary> Specifies the connect/firewall timeout for the socket. </summary>
		public virtual int Wx()
		{
			return connectTimeout;
		}
		
		public object c()
		{
			return sslContext;
		}
		
		public void v(object context)
		{
			sslContext = context;
		}
		
		public string K()
		{
			return tls12SignatureAlgorithms;
		}
		
		public void f(string value)
		{
			tls12SignatureAlgorithms = value;
		}
		
		public string Y()
		{
			return tls12Groups;
		}
		
		public void p(string value)
		{
			tls12Groups = value;
		}
		
		public string z()
		{
			return tls13SignatureAlgorithms;
		}
		
		public void o(string value)
		{
			tls13SignatureAlgorithms = value;
		}
		
		public string sL()
		{
			return tls13KeyShareGroups;
		}
		
		public void R(string value)
		{
			tls13KeyShareGroups = value;
		}
		
		public string ss()
		{
			return tls13Groups;
		}
		
		public void a(string value)
		{
			tls13Groups = value;
		}
		
		public string sB()
		{
			return serverCaCerts;
		}
		
		public void JB(string value)
		{
			serverCaCerts = value;
		}
		
		public string sF()
		{
			return alpn;
		}
		
		public void JJ(string value)
		{
			alpn = value;
		}
		
		public bool sT()
		{
			return allowWeakDHKeys;
		}
		
		public void Jh(bool value)
		{
			allowWeakDHKeys = value;
		}
		
		public int sV()
		{
			return Hf;
		}
		
		public void JT(int value)
		{
			Hf = value;
		}
		
		public void Jl(bool value)
		{
			useNtlmV2 = value;
		}
		
		public bool su()
		{
			return useNtlmV2;
		}
		
		public void Ji(bool value)
		{
			ded.mk(value);
		}
		
		public bool sn()
		{
			return ded.yC();
		}
		
		public int sR()
		{
			return ded.yF();
		}
		
		public void JX(int value)
		{
			ded.mP(value);
		}
		
		public void JN(string value)
		{
			errorEncoding = value;
		}
		
		public string se()
		{
			return errorEncoding;
		}
		
		public void JK(bool value)
		{
			maskSensitive = value;
		}
		
		public virtual bool Wi()
		{
			return maskSensitive;
		}
		
		internal override void tr()
		{
			base.tr();
			
			// Without a cjn thread, dispatcher.h is also run after the base work.
			if (cjn == null)
			{
				dispatcher.h();
			}
		}
		
		internal override void kk(int timeout)
		{
			try
			{
				base.kk(timeout);
				// Idle check: with cjm=10000, base.T=5, F=1000 and a current time of 15000,
				// 10000+5000-15000 = 0, so a connected instance is closed.
				if (base.T > 0 && cjm > 0 && Ay() && cjm + base.T * base.F - RBH.B() <= 0)
				{
					L(false, false);
				}
			}
			finally
			{
				// Only the cjn thread drains the channel with yb, under the lock, and then runs
				// the dispatcher, so queued callbacks run on that thread.
				if ((object) RBR.X() == (object) cjn)
				{
					lock (((RHH) this).r)
					{
						ded.yb();
					}
					dispatcher.h();
					((RHH) this).c();
				}
			}
		}
		
		protected internal void sM()
		{
			// Wait budget in the units of RBH.B(): tO()=3 with F=1000 gives 3000, that is at most
			// 150 rounds of 20.
			int remaining = tO() * base.F;
			// Keeps waiting while connected or while dei.p() reports firewall activity, releasing
			// the lock for 20 units each round.
			while (remaining > 0 && (Ay() || (dei != null && dei.p())))
			{
				lock (((RHH) this).r)
				{
					RBR.f(((RHH) this).r, 20);
				}
				remaining -= 20;
				if ((object) RBR.X() == (object) cjn)
				{
					lock (((RHH) this).r)
					{
						ded.yb();
					}
					dispatcher.h();
				}
			}
		}
		
		public bool Wb()
		{
			return det;
		}
		
		public void JC(bool value)
		{
			det = value;
		}
		
		public bool sd()
		{
			return singleLineMode;
		}
		
		public void Jq(bool value)
		{
			lock (((RHH) this).r)
			{
				singleLineMode = value;
				// Turning single-line mode on also stops data acceptance when pauseOnSingleLine is
				// set, so the caller resumes it with dA(true).
				if (value && pauseOnSingleLine)
				{
					dA(false);
				}
				// The channel is updated only while connected; otherwise RestoreLineSettings
				// applies the value once the connection is made.
				if (state == StattorleLixed)
				{
					ded.md(value);
				}
			}
		}
		
		public void Js(bool value)
		{
			lock (((RHH) this).r)
			{
				// The listener choice changes the SOCKS5 request, so it can only change while
				// disconnected or disconnecting; otherwise error 211.
				if (state == StateDisconnected || state == StateDisconnecting)
				{
					firewallListener = value;
				}
				else
				{
					throw new RBi(211, "Action impossible in control's present state.");
				}
			}
		}
		
		public bool sA()
		{
			return firewallListener;
		}
		
		public void Jd(string value)
		{
			proxyExceptions = value;
		}
		
		public string sj()
		{
			return proxyExceptions;
		}
		
		public virtual string WH()
		{
			return kerberosSpn;
		}

		public bool sO()
		{
			// base.T() chooses which of the two stored flags is reported.
			if (!base.T())
			{
				return includeChainExternal;
			}
			return includeChainInternal;
		}

		public void Jv(bool value)
		{
			if (base.T())
			{
				includeChainInternal = value;
			}
			else
			{
				includeChainExternal = value;
			}
		}
		
		public void Jf(iVw other)
		{
			includeChainExternal = other.includeChainExternal;
			includeChainInternal = other.includeChainInternal;
		}
		
		public bool sc()
		{
			return reuseSslSession;
		}
		
		public void Jp(bool value)
		{
			reuseSslSession = value;
		}
		
		public void Jm(int mode)
		{
			lock (((RHH) this).r)
			{
				// The security mode cannot change during connecting or once connected; error 212.
				if (state == StattorleLixing || state == StattorleLixed)
				{
					throw new RBi(212, "Action impossible while connected.");
				}
				// tx() is run only when the mode really changes.
				if (mode != securityMode)
				{
					securityMode = mode;
					tx();
				}
			}
		}
		
		public int sx()
		{
			return securityMode;
		}
		
		public bool sK()
		{
			// Any mode other than 3 counts as security enabled.
			return !(securityMode == 3);
		}
		
		public void Jo(bool value)
		{
			// Enabling uses qx as the mode and disabling sets 3; with qx=2, Jo(true) on an
			// unsecured instance calls Jm(2).
			if (sK() != value)
			{
				Jm(value?qx:3);
			}
		}
		
		internal virtual void Wl()
		{
			// A mode of 0 becomes 1 in Hc; other modes are copied, so securityMode 2 gives Hc 2.
			Hc = (securityMode == 0)?1:securityMode;
		}
		
		public bool Wj()
		{
			return sslClientMode;
		}
		
		public void JR(bool value)
		{
			sslClientMode = value;
		}
		
		public bool sQ()
		{
			return allowRenegotiation;
		}
		
		public void JE(bool value)
		{
			allowRenegotiation = value;
		}
		
		public void Ja(bool value)
		{
			allowPlatformAes = value;
		}
		
		public bool si()
		{
			return allowPlatformAes;
		}
		
		public bool WZ()
		{
			return useDefaultCredentials;
		}
		
		public void JW(bool value)
		{
			useDefaultCredentials = value;
		}
		
		public void sW()
		{
			sP();
		}
		
		internal void sG()
		{
			ded.yj();
			Ht = 0;
		}
		
		internal void sP()
		{
			// Timeout is base.C when a timer is running (base.t nonzero), otherwise 20.
			JG((base.t != 0)?base.C:20);
		}
		
		internal void JG(int timeout)
		{
			lock (((RHH) this).r)
			{
				// TLS can only start on a live connection.
				if (!Ay())
				{
					throw new RBi(211, "StartSSL can only be invoked while the control is connected.");
				}
				try
				{
					NegotiateSecurity(timeout);
				}
				catch (RBi error)
				{
					// A failed negotiation closes the connection quietly and then throws the
					// original error, not any error from the close.
					try
					{
						L(false, false);
					}
					catch (RBi)
					{
					}
					throw error;
				}
			}
		}

		public void Jy(iTs cert)
		{
			trustedServerCert = cert;
		}
		
		public iTs sH()
		{
			return trustedServerCert;
		}
		
		public iTs Al()
		{
			return dfr;
		}

		public void Pj(iTs cert)
		{
			// Checks run in this order: private key, then PKCS11, then, when RHH.laj is set, a
			// native certificate handle; a null certificate is accepted and clears dfr.
			if (cert != null)
			{
				if (!cert.xl())
				{
					throw new RBi(ddl, "SSLCert must have a private key.");
				}
				else if (cert.vi())
				{
					throw new RBi(702, "PKCS11 certificates are not yet supported for this operation.");
				}
				else if (RHH.laj && (cert.qO() == System.IntPtr.Zero))
				{
					throw new RBi(ddm, "SSLCert must have an X509 certificate.");
				}
			}
			dfr = cert;
		}

		public void Ju(string provider)
		{
			lock (((RHH) this).r)
			{
				d = RHz.L(provider);
			}
		}
		
		public string sY()
		{
			return d;
		}

		public void PZ(string provider)
		{
			lock (((RHH) this).r)
			{
				// "Internal" clears the static RHH.laj for all instances, "InternalThisInstance"
				// only calls e(true) on this object, and any other name sets RHH.laj and stores
				// the provider through Ju.
				if (RHz.It(provider, "Internal"))
				{
					RHH.laj = false;
				}
				else if (RHz.It(provider, "InternalThisInstance"))
				{
					this.e(true);
				}
				else
				{
					RHH.laj = true;
					Ju(provider);
				}
			}
		}
		
		public string AC()
		{
			// Reports "Internal" whenever base.T() is true, whatever provider text is stored in d.
			if (base.T())
			{
				return "Internal";
			}
			return sY();
		}
		
		public void JZ(bool value)
		{
			acceptAnyServerCert = value;
		}
		
		public bool sz()
		{
			return acceptAnyServerCert;
		}
		
		public virtual void kd(bool value)
		{
		}
		
		public virtual bool tu()
		{
			return false;
		}
		
		public iTs BL()
		{
			return serverCert;
		}
		
		public void dl(int strength)
		{
			Hq = strength;
		}
		
		public int AF()
		{
			return Hq;
		}
		
		public string Bs()
		{
			return dez;
		}
		
		public void hB(string value)
		{
			dez = value;
		}
		
		public void dC(int protocols)
		{
			// Sets bit 2 of Ak only when both bits of 12288 are present in protocols, and clears
			// it otherwise (-3 is every bit but 2); 12288 sets it and 4096 alone clears it.
			if ((protocols & 12288) == 12288)
			{
				Ak |= 2;
			}
			else
			{
				Ak &= -3;
			}
			HD = protocols;
		}
		
		public int At()
		{
			return HD;
		}
		
		public void dF(int flags)
		{
			HH = flags;
		}
		
		public int AW()
		{
			return HH;
		}
		
		public void hJ(iNR store)
		{
			sslStore = store;
		}
		
		/// <summary> Allows the user to attach their own socket to this component.
		/// </summary>
		public virtual void hh(Socket socket)
		{
			lock (((RHH) this).r)
			{
				// A custom socket can only be attached while fully disconnected.
				if (state != StateDisconnected)
				{
					throw new RBi(211, "Action impossible in control's present state.");
				}
				ded.mF(socket);
			}
		}
		
		/// <summary> Connects to the given remote host and port.</summary>
		/// <param name="host">Host name.</param>
		/// <param name="port">Port number to connect to.</param>
		public virtual void GO(string host, int port)
		{
			// Host and port are stored first, each rejected while a connection is in progress, and
			// then kH(true) starts the connection.
			ku(host);
			hK(port);
			
			kH(true);
		}
		
		/// <summary> Disconnects from the remote host.</summary>
		public virtual void WP()
		{
			kH(false);
		}
		
		public string BB()
		{
			lock (((RHH) this).r)
			{
				// A reply can only be read while connected; error 1117 otherwise.
				if (state != StattorleLixed)
				{
					throw new RBi(1117, "Action impossible while not connected.");
				}
				// Starts this call's own timer, and the finally block runs tr when cjo is set.
				tE();
				try
				{
					return BF();
				}
				finally
				{
					if (cjo)
					{
						tr();
					}
				}
			}
		}
		
		internal string BF()
		{
			return hT(0);
		}
		
		internal string hT(int minLength)
		{
			return e(minLength, (string) null);
		}
		
		internal string e(int minLength, string encoding)
		{
			if (state != StattorleLixed)
				throw new RBi(1117, "Action impossible while not connected.");
			// The minimum length and encoding are read by ta while this method waits, and are
			// reset to their defaults before the reply is returned.
			replyMinLength = minLength;
			replyEncoding = encoding;
			// dga == null is the signal for ta to collect the next reply; ta sets it and pulses
			// the lock.
			dga = null;
			readBuffer.B();
			// The buffer is emptied and then given base.u.o() before collection starts.
			readBuffer.B(base.u.o());
			dA(true);
			// Pumps events with p() until ta supplies the reply; if the connection drops, the
			// recorded error lan is thrown, or a new Ou error when none was recorded.
			while (dga == null)
			{
				if (!Ay())
				{
					throw (lan == null)?new RBi(Ou, "Connection closed."):lan;
				}
				p();
			}
			replyMinLength = 0;
			replyEncoding = null;
			return dga;
		}
		
		/// <summary> Sends the raw data to the server.
		/// </summary>
		public virtual void PF(byte[] data)
		{
			hf(data);
		}
		
		public void hl(string line)
		{
			// Appends RHH.d to the line and encodes it with base.u before sending.
			hf(base.u.c(line + RHH.d));
		}
		
		public virtual ime BT()
		{
			return dei;
		}
		
		public virtual void hi(ime firewall)
		{
			lock (((RHH) this).r)
			{
				// The firewall can only be replaced while disconnected or disconnecting; error 211
				// otherwise.
				if (state == StateDisconnected || state == StateDisconnecting)
				{
					if (firewall != null)
					{
						try
						{
							// A copy is stored so that later changes to the caller's object do not
							// reach this connection; if Clone throws, the object itself is kept.
							dei = (ime) firewall.Clone();
						}
						catch (System.Exception)
						{
							dei = firewall;
						}
						// The stored firewall starts with Y(false), the same call Ti and TX make
						// with the connected flag.
						dei.Y(false);
					}
					else
					{
						dei = null;
					}
				}
				else
				{
					throw new RBi(211, "Action impossible in control's present state.");
				}
			}
		}

		/// <summary> Returns the data sent to the firewall (if any). </summary>
		public byte[] BV()
		{
			return firewallData;
		}
		
		/// <summary> Sets the 'FirewallData'. If data is null, the firewall data is cleared.</summary>
		public void f(byte[] data, int offset, int length)
		{
			lock (((RHH) this).r)
			{
				if (state == StateDisconnected || state == StateDisconnecting)
				{
					// A null array clears the data; otherwise exactly length bytes from offset are
					// copied, so later changes to the caller's array are not seen.
					if (data == null)
					{
						firewallData = RHH.kzw;
					}
					else
					{
						firewallData = new byte[length];
						RBH.Y(data, offset, firewallData, 0, length);
					}
				}
				else
				{
					throw new RBi(211, "Action impossible in control's present state.");
				}
			}
		}
		
		public void hX(byte[] data)
		{
			f(data, 0, (data == null)?0:data.Length);
		}

		/// <summary> Simply sets the Local Host.  This can only be done while the component is disconnected. </summary>
		public virtual void dt(string host)
		{
			lock (((RHH) this).r)
			{
				if (state == StateDisconnected || state == StateDisconnecting)
				{
					dea = host;
					ded.mt(RHz.L(host));
				}
				else
				{
					string message = "Cannot change the LocalHost at this time. A connection is in progress.";
					throw new RBi(107, message);
				}
			}
		}
		
		public virtual string AA()
		{
			lock (((RHH) this).r)
			{
				// Reports dea only while connected and non-empty, and the channel's own local
				// address otherwise.
				return (state == StattorleLixed && dea.Length > 0)?dea:ded.NG();
			}
		}

		/// <summary> Sets the Local Port.  This can only be done while the component is disconnected. </summary>
		public virtual void dW(int port)
		{
			lock (((RHH) this).r)
			{
				if (state == StateDisconnected || state == StateDisconnecting)
				{
					ded.mW(port);
				}
				else
				{
					string message = "Cannot change the LocalPort at this time. A connection is in progress.";
					throw new RBi(106, message);
				}
			}
		}

		/// <summary> Returns the port on our end of the connection.</summary>
		public virtual int AN()
		{
			lock (((RHH) this).r)
			{
				// Same rule for the port: qm while connected and nonzero, else the channel's
				// value.
				return (state == StattorleLixed && qm != 0)?qm:ded.NV();
			}
		}
		
		/// <summary> Simply sets the Remote Host.  This can only be done while the component is disconnected. </summary>
		public virtual void ku(string host)
		{
			lock (((RHH) this).r)
			{
				if (state == StateDisconnected || state == StateDisconnecting)
				{
					// The host is stored after passing through RHz.L, so Bu returns that processed
					// text.
					remoteHost = RHz.L(host);
				}
				else
				{
					string message = "Cannot change the RemoteHost at this time. A connection is in progress.";
					throw new RBi(101, message);
				}
			}
		}

		/// <summary> Returns the Remote Host property as it was set, without validation.</summary>
		public string Bu()
		{
			return remoteHost;
		}

		public string Bn()
		{
			try
			{
				// Any failure while reading the address gives "" instead of an exception.
				if (ded != null)
				{
					return ded.Nu();
				}
			}
			catch (System.Exception)
			{
			}
			return "";
		}

		public string BR()
		{
			return sslHostName;
		}
		
		public void hN(string name)
		{
			// A null name is stored as "", so BR never returns null.
			if (name == null)
			{
				name = "";
			}
			sslHostName = name;
		}
		
		/// <summary>Simply sets the remote port.  This can only be done while the component is disconnected. 
		/// 
		/// </summary>
		public void hK(int port)
		{
			
			lock (((RHH) this).r)
			{
				if (state == StateDisconnected || state == StateDisconnecting)
				{
					remotePort = port;
					return ;
				}
				System.String message = "Cannot change the RemotePort at this time. A connection is in progress.";
				throw new RBi(100, message);
			}
		}
		
		public virtual int Be()
		{
			return remotePort;
		}
		
		internal override void tE()
		{
			base.tE();
			// Starting a timer also resets Ht, the TLS progress counter that BeginSecurity and Tn
			// read.
			Ht = 0;
		}
		
		public virtual void kH(bool connect)
		{
			lock (((RHH) this).r)
			{
				// Blocks when a general timeout is set, or when connecting with a connect timeout;
				// with C=0 and connectTimeout=10, a connect waits but a disconnect does not.
				bool wait = base.C > 0 || (connect && connectTimeout > 0);
				// This call owns the timer only if it waits and no timer is already running; only
				// then is the timer cleared afterwards.
				bool ownTimer = wait && base.t == 0;
				
				if (connect)
				{
					// A second connect attempt is refused while connecting (1105) or connected
					// (104).
					if (state == StattorleLixing)
						throw new RBi(1105, "Already connecting. If you want to rtorlelix, close the current connection first.");
					if (state == StattorleLixed)
						throw new RBi(104, "Already connected. If you want to rtorlelix, close the current connection first.");
					// Without its own timer the call only resets Ht, leaving any running timer
					// alone.
					if (ownTimer)
						tE();
					else
						Ht = 0;
				}
				try
				{
					L(connect, wait);
				}
				finally
				{
					if (ownTimer)
					{
						base.t = 0;
						if (cjo)
						{
							tr();
						}
					}
				}
			}
		}
		
		/// <summary> Internal version of Connect. See Connect for the public one.
		/// 
		/// This method sends the connection statuses and creates the
		/// control connection. This is called by Connect, which is public.
		/// </summary>
		internal virtual void L(bool connect, bool wait)
		{
			// The caller's timeout and timer are saved because a connect timeout temporarily
			// replaces base.C; with C=60 and connectTimeout=10 the connect waits 10, and C is 60
			// again afterwards.
			int savedTimeout = base.C;
			long savedTimer = base.t;
			bool restore = false;
			
			
			if (connect & wait)
			{
				if (connectTimeout > 0)
				{
					base.C = connectTimeout;
					restore = true;
				}
				if (base.C > 0) // Start the timeout
				{
					tE();
				}
			}
			else if ((!connect) & wait && base.C > 0)
			{
				((iGH) this).e(); // Turn off timeout if we're disconnecting.
			}
			
			try
			{
				if (connect)
				{
					// Hc is worked out before connecting, so BeginSecurity later uses the mode
					// that was in force at this moment.
					Wl();
					
					// Auto-detection runs only on a fresh connection; if ifi.c accepts the target,
					// the firewall type is set to 0, which Fn treats as no firewall.
					if (!Ay() && dei != null && dei.o())
					{
						if (!ifi.c(remoteHost, remotePort, null))
						{
							AutoDetectFirewall();
						}
						else
						{
							dei.n(0);
						}
					}
					
					// The proxy exception list decides whether this host and port skip the
					// firewall, and dei.K receives the opposite of that result.
					bool bypass = ifi.M(sj(), remoteHost, remotePort, null);
					
					// if not bypass.
					if (dei != null)
					{
						dei.K(!bypass);
					}
					// With a firewall the socket goes to the firewall host and port; the real
					// target is named later in the proxy request.
					if (Fn())
					{
						ded.mA(dei.J());
						ded.mN(dei.q());
					}
					else
					{
						ded.mA(remoteHost);
						ded.mN(remotePort);
					}
					
					// The TLS result, proxy phase, read buffer and recorded error are reset before
					// the channel is told to connect, so nothing from an earlier attempt remains.
					sslResult = "";
					
					state = StattorleLixing;
					proxyPhase = Socks5Idle;
					readBuffer.B();
					kZ(null);
					ded.Gy(true);
				}
				else
				{
					// Disconnecting an already disconnected instance only closes the channel and
					// raises no events.
					if (state == StateDisconnected)
					{
						ded.Gu(false, false);
						return ;
					}
					state = StateDisconnecting;
				}
				
				// Records whether this call blocks; TB and ta read it to decide whether a failure
				// resets state.
				connectMode = wait?ModeWait:ModeNoWait;
				
				// The wait loop below runs until state leaves the value set here (StattorleLixing
				// or StateDisconnecting), which the callbacks run by p() change through Ti, TX or
				// a failure path.
				int startState = state;
				try
				{
					ded.Gu(connect, wait);
				}
				catch (RBi error)
				{
					// If the channel rejects the request at once, state returns to disconnected so
					// the next attempt is not refused as already connecting.
					state = StateDisconnected;
					throw error;
				}
				
				if (connectMode == ModeWait)
				{
					// Keeps pumping while a TLS negotiation is running even after state has
					// changed, so L does not return mid-handshake.
					while (startState == state || negotiating)
					{
						try
						{
							p();
						}
						catch (RBi error)
						{
							// Connecting failed.
							bool wasConnected = (state == StattorleLixed);
							
							// On a failure while waiting, the connection is closed; the
							// disconnected event is raised only if the connection had been
							// established, so a failed connect raises none.
							state = StateDisconnected;
							ded.Gu(false, false);
							if (wasConnected)
								TX(error);
							
							throw error;
						}
					}
				}
			}
			finally
			{
				// The saved timeout always comes back when it was replaced, but the timer value is
				// restored only when cjl is set.
				if (restore)
				{
					base.C = savedTimeout;
					if (cjl)
					{
						base.t = savedTimer;
					}
				}
			}
		}
		
		private void AutoDetectFirewall()
		{
		}
		
		public bool Bd()
		{
			return extraFlag1;
		}
		
		public void hC(bool value)
		{
			extraFlag1 = value;
		}
		
		public bool BA()
		{
			return extraFlag2;
		}
		
		public void hq(bool value)
		{
			extraFlag2 = value;
		}
		
		public bool Bj()
		{
			return state == StateDisconnected;
		}
		
		public bool BO()
		{
			return state == StattorleLixing;
		}
		
		public virtual bool Ay()
		{
			return state == StattorleLixed;
		}
		
		public bool Bc()
		{
			return state == StateDisconnecting;
		}
		
		public virtual void dA(bool value)
		{
			lock (((RHH) this).r)
			{
				// The flag is always stored, but the channel is told only while connected;
				// BeginSecurity passes it on when the connection completes.
				acceptData = value;
				if (state == StattorleLixed)
				{
					ded.Gy(value);
				}
			}
		}
		
		public bool Bx()
		{
			return acceptData;
		}
		
		public void hs(byte[] value)
		{
			lock (((RHH) this).r)
			{
				// Stores the line terminator as returned by RHz.B; a live connection gets it at
				// once, otherwise RestoreLineSettings applies it later.
				eol = RHz.B(value);
				if (state == StattorleLixed)
				{
					ded.Gl(eol);
				}
			}
		}
		
		public void X(byte[] lineEnd, int maxLength, bool singleLine)
		{
			lock (((RHH) this).r)
			{
				// Data acceptance is paused while the three line settings change and then returned
				// to its previous value, so the channel sees the new settings together.
				bool accepting = Bx();
				dA(false);
				hs(lineEnd);
				hp(maxLength);
				Jq(singleLine);
				dA(accepting);
			}
		}
		
		public void c(byte[] data, int offset, int length)
		{
			hs(RHz.D(data, offset, length));
		}
		
		public byte[] BK()
		{
			return eol;
		}
		
		public virtual void dN(string path)
		{
			try
			{
				// Counting is turned on before the stream opens, so Ar reports file bytes from the
				// first block; the file stream is always closed afterwards.
				countingUpload = true;
				uploadedBytes = 0;
				GE((RCD) (System.IO.Stream) new RCw(new RCH(path)), true);
			}
			catch (System.IO.IOException error)
			{
				string message = "Could not open file: " + RBi.U(error);
				
				// A file that cannot be opened becomes error 303 with the IO message.
				throw new RBi(303, message);
			}
		}
		
		public void hd(RCD stream)
		{
			countingUpload = false;
			GE(stream, det);
		}
		
		public virtual void GE(RCD stream, bool close)
		{
			try
			{
				// A blocking send loop is refused when the channel is non-blocking and tO() is 0;
				// error 702.
				if (!ded.NH() && tO() == 0)
				{
					throw new RBi(702, "This operation cannot be performed in a non-blocking manner.");
				}
				// Starts a timer only when a timeout is set and none is running, so the whole
				// upload shares one deadline.
				bool ownTimer = base.C > 0 && base.t == 0;
				if (ownTimer)
				{
					tE();
				}
				
				try
				{
					// The read buffer matches the channel's output buffer size, or 65536 bytes
					// when that size is 0.
					byte[] buffer = new byte[FB() == 0?65536:FB()];
					int count = - 1;
					
					// Reads until the stream reports no more bytes, sending each block under the
					// lock with flags 1 through q's 65536-byte pieces.
					while ((count = stream.EF(buffer, 0, buffer.Length)) > 0)
					{
						lock (((RHH) this).r)
						{
							I(buffer, 0, count, 1);
							if (countingUpload)
							{
								uploadedBytes += count;
							}
						}
					}
				}
				finally
				{
					if (ownTimer)
					{
						base.t = 0;
						if (cjo)
						{
							tr();
						}
					}
				}
			}
			catch (System.IO.IOException error)
			{
				throw new RBi(RHH.X, "Cannot read from stream: " + RBi.U(error));
			}
			finally
			{
				try
				{
					// The stream is closed only when asked, even after a failure; errors while
					// closing are ignored.
					if (close && stream != null)
					{
						stream.tG();
					}
				}
				catch (System.IO.IOException)
				{
				}
			}
		}
		
		public virtual void dy(RCD stream)
		{
			downloadStream = stream;
		}
		
		protected internal virtual void BQ()
		{
			try
			{
				L(false, false);
			}
			catch (RBi)
			{
			}
		}
		
		public void hv(byte[] data)
		{
			// Null or empty data is ignored; anything else goes straight to the channel's Gr.
			if (data != null && data.Length != 0)
			{
				ded.Gr(data);
			}
		}
		
		/// <summary> Sends data directly to the server.
		/// 
		/// This method blocks as needed to totally send the data before exiting.
		/// </summary>
		public void hf(byte[] data)
		{
			// Null or empty data is ignored without checking whether the instance is connected.
			if (data == null || data.Length == 0)
			{
				return ;
			}
			Ek(data, 0, data.Length);
		}
		
		/// <summary> Sends the given range of bytes directly to the server.
		/// 
		/// This method blocks as needed to totally send the data before exiting.
		/// </summary>
		public virtual void Ek(byte[] data, int offset, int length)
		{
			// Clears the upload counter so that Ar reports the channel's count after a direct
			// send.
			countingUpload = false;
			if (data == null || length == 0)
			{
				return ;
			}
			lock (((RHH) this).r)
			{
				// Sending needs an established connection; proxy handshake bytes go through Pm
				// instead, because state is still StattorleLixing while they are sent.
				if (state == StattorleLixed)
				{
					// Owns the timer only if none is running, as in kH.
					bool ownTimer = base.C > 0 && base.t == 0;
					
					if (ownTimer)
					{
						tE();
					}
					
					try
					{
						ded.Ei(data, offset, length);
					}
					finally
					{
						if (ownTimer)
						{
							base.t = 0;
							if (cjo)
							{
								tr();
							}
						}
					}
				}
				else
				{
					throw new RBi(1117, "Action impossible while not connected.");
				}
			}
		}
		
		internal void o(byte[] data, int flags, int blockSize)
		{
			q(data, 0, data.Length, flags, blockSize);
		}
		
		internal void q(byte[] data, int offset, int length, int flags, int blockSize)
		{
			lock (((RHH) this).r)
			{
				while (length > 0)
				{
					// State is checked before every piece, so a drop partway through a send raises
					// 1117 instead of writing to a closed channel.
					if (state != StattorleLixed)
					{
						throw new RBi(1117, "Action impossible while not connected.");
					}
					
					// Splits the range into pieces of at most blockSize; 150000 bytes with
					// blockSize 65536 are sent as 65536, 65536 and 18928.
					int count = (length > blockSize)?blockSize:length;
					ded.rt(data, offset, count, flags);
					
					offset += count;
					length -= count;
				}
			}
		}
		
		internal virtual void Gr(byte[] data, int flags)
		{
			q(data, 0, data.Length, flags, 65536);
		}
		
		internal void I(byte[] data, int offset, int length, int flags)
		{
			q(data, offset, length, flags, 65536);
		}
		
		public virtual int Ar()
		{
			lock (((RHH) this).r)
			{
				// Reports 0 while not connected, uploadedBytes during dN, 0 when tO() is nonzero,
				// and otherwise the channel's yH() value.
				if (state != StattorleLixed)
					return 0;
				
				if (countingUpload)
					return uploadedBytes;
				if (tO() != 0)
					return 0;
				return ded.yH();
			}
		}
		
		public virtual bool AO()
		{
			return deb;
		}
		
		public void hp(int length)
		{
			lock (((RHH) this).r)
			{
				maxLineLength = length;
				ded.mS(length);
			}
		}
		
		public int Bi()
		{
			return maxLineLength;
		}
		
		public void hm(int size)
		{
			lock (((RHH) this).r)
			{
				// A new chunk size also flushes what is already buffered, unless this call comes
				// from inside FlushChunks through a listener.
				chunkSize = size;
				if (!inChunkFlush)
				{
					FlushChunks(RHH.kzw, 0, 0, false);
				}
			}
		}
		
		public int BW()
		{
			return chunkSize;
		}
		
		public bool BG()
		{
			return ded.yA();
		}
		
		public void ho(bool value)
		{
			lock (((RHH) this).r)
			{
				ded.mm(value);
			}
		}
		
		public void hR(bool value)
		{
			lock (((RHH) this).r)
			{
				ded.mG(value);
			}
		}
		
		public bool BP()
		{
			return ded.yN();
		}
		
		public void hE(int value)
		{
			lock (((RHH) this).r)
			{
				ded.mV(value);
			}
		}
		
		public int BH()
		{
			return ded.yy();
		}
		
		public void ha(bool value)
		{
			lock (((RHH) this).r)
			{
				ded.mu(value);
			}
		}
		
		public bool BY()
		{
			return ded.yr();
		}
		
		public void hW(bool value)
		{
			lock (((RHH) this).r)
			{
				ded.mx(value);
			}
		}
		
		public bool Bz()
		{
			return ded.yO();
		}
		
		public virtual void Py(bool value)
		{
			lock (((RHH) this).r)
			{
				ded.mi(value);
			}
		}
		
		public virtual bool Wr()
		{
			return ded.yE();
		}
		
		public void hG(int value)
		{
			lock (((RHH) this).r)
			{
				ded.mb(value);
			}
		}
		
		public int FL()
		{
			return ded.yQ();
		}
		
		public virtual void dr(int value)
		{
			lock (((RHH) this).r)
			{
				ded.mH(value);
			}
		}
		
		public virtual int AE()
		{
			return ded.yk();
		}
		
		public virtual void ki(int value)
		{
			lock (((RHH) this).r)
			{
				ded.mj(value);
			}
		}
		
		public int Fs()
		{
			return ded.yP();
		}
		
		public virtual void kb(int value)
		{
			lock (((RHH) this).r)
			{
				ded.mZ(value);
			}
		}
		
		public int FB()
		{
			return ded.yd();
		}
		
		internal void hy(long rate)
		{
			lock (((RHH) this).r)
			{
				ded.mO(rate);
			}
		}
		
		internal long FT()
		{
			return ded.Nj();
		}
		
		public override void kO(int timeout)
		{
			base.kO(timeout);
			// Any positive timeout also switches the channel to blocking mode, and 0 switches it
			// back.
			ded.mr(timeout > 0);
		}
		
		public bool Fn()
		{
			// A firewall counts as in use only when it exists, its type is nonzero and M() is
			// true; TB, ta and L all decide through these same three tests.
			return dei != null && dei.w() != 0 && dei.M();
		}
		
		private string UserAgentHeader()
		{
			string agent = dei.D();
			// Returns a complete header line ending in RHH.d, or "" when RHz.Lx rejects the agent
			// text.
			if (!RHz.Lx(agent))
			{
				return "User-Agent: " + agent + RHH.d;
			}
			return "";
		}
		
		
		private void SendHttpConnect()
		{
			// Request line for the tunnel, built from the real target, not the firewall address.
			string request = "CONNECT " + remoteHost + ":" + remotePort + " HTTP/1.0\r\n";
			string authorization = dei.L();
			// The FirewallAuthorization value is inserted after "Basic " exactly as stored,
			// without further encoding.
			if (authorization.Length > 0)
			{
				request = request + "Proxy-Authorization: Basic " + authorization + RHH.d;
			}
			request += UserAgentHeader();
			Pm(RHz.Hf(request));
			// Extra firewall data goes after the headers, and RHH.laf is sent last.
			if (firewallData.Length != 0)
			{
				Pm(firewallData);
			}
			Pm(RHH.laf);
		}
		
		private void HandleHttpTunnelReply(byte[] data, bool lineComplete)
		{
			int length = data.Length;
			
			// Until the first complete line arrives, pieces are collected in proxyBuffer; that
			// line, without a trailing byte 13, becomes the status line.
			if (proxyStatusLine == null)
			{
				if (lineComplete)
				{
					proxyBuffer.X(data, 0, data.Length);
					int total = proxyBuffer.T();
					// Dropping the trailing 13 also shortens length, so PS below gets the data
					// without it.
					if (proxyBuffer.fB(total - 1) == 13)
					{
						total--;
						length--;
					}
					proxyStatusLine = proxyBuffer.f(0, total);
				}
				else
				{
					proxyBuffer.X(data);
				}
			}
			else if (lineComplete)
			{
				// Lines after the status line are skipped until an empty line, or one starting
				// with 13, ends the reply headers.
				if (data.Length == 0 || data[0] == 13)
				{
					try
					{
						// The status digit is taken from index 9, just after "HTTP/1.x ". A '2'
						// (50) completes the tunnel and any other status fails it. A status line
						// shorter than 10 bytes raises an exception, which the catch below turns
						// into the same firewall error.
						if (proxyStatusLine[9] == 50)
						{
							ComplettorleLixion();
						}
						else
						{
							throw new RBi(OO, "Firewall error. " + RHz.IN(proxyStatusLine, errorEncoding) + ".");
						}
					}
					catch (Exception)
					{
						throw new RBi(OO, "Firewall error. " + RHz.IN(proxyStatusLine, errorEncoding) + ".");
					}
				}
			}
			
			// PS gets the data unchanged, or without its final byte when a trailing 13 was
			// removed.
			if (length == data.Length)
			{
				PS(data);
				return ;
			}
			PS(RHz.D(data, 0, length));
		}
		
		private string AuthScheme()
		{
			// Firewall type 4 uses NTLM and every other type reaching here uses Negotiate.
			if (dei.w() != 4)
			{
				return "Negotiate";
			}
			else
			{
				return "NTLM";
			}
		}
		
		private object ChannelBindings()
		{
			// Channel binding data exists only when the channel has a TLS layer from yZ();
			// otherwise null is passed.
			if (ded.yZ() != null)
			{
				return ded.yZ().NA();
			}
			return null;
		}
		
		internal string v(string scheme, string user, string password, string host, string challenge)
		{
			// The authenticator is created on first use with the UseSystemSSPI (y) and
			// ExtendedProtection (deh) settings, and then keeps its state for later legs.
			if (authenticator == null)
			{
				authenticator = new ixH(false, y, deh);
				authenticator.e(su());
				authenticator.g(BL());
			}
			
			try
			{
				authenticator.I(noLMResponse);
				// The challenge text is decoded into bytes; SendNtlmConnect passes "" for the
				// first leg.
				byte[] token = RHz.K(RHz.Ho(challenge));
				
				byte[] response = authenticator.D(scheme, user, dee, password, host, token, ChannelBindings());
				// A null response gives ""; RHH.d breaks are removed so the token fits on one
				// header line.
				return ((response == null)?"":RHz.HD(RHz.xe(response)).Replace(RHH.d, ""));
			}
			catch (Exception error)
			{
				// Any failure in the exchange becomes an RBi with code 0 and the original message.
				throw new RBi(0, RBi.U(error));
			}
		}
		
		internal string I(string challenge, int flags, bool[] done)
		{
			// Without an authenticator there is no exchange to continue, so "" is returned.
			if (authenticator == null)
			{
				return "";
			}
			try
			{
				byte[] token = RHz.K(RHz.Ho(challenge));
				
				// done is an out parameter: the authenticator writes done[0] to say whether the
				// exchange is finished.
				return RHz.HD(RHz.xe(authenticator.D(token, flags, done)));
			}
			catch (Exception error)
			{
				throw new RBi(0, RBi.U(error));
			}
		}
		
		internal string U(byte[] data, int flags, bool wrap)
		{
			if (authenticator == null)
			{
				return "";
			}
			try
			{
				return RHz.HD(RHz.xe(authenticator.q(data, flags, wrap))).Replace(RHH.d, "");
			}
			catch (Exception error)
			{
				throw new RBi(0, RBi.U(error));
			}
		}
		
		internal string q(string challenge, string user)
		{
			if (authenticator == null)
			{
				return "";
			}
			// Continues the exchange with the challenge, then wraps a message built from the user
			// name.
			bool[] done = new bool[] {false};
			
			I(challenge, 0, done);
			byte[] userBytes = RHz.Hf(user);
			// The message is a 4-byte header whose first byte is 1, followed by the user bytes;
			// the user "abc" gives 7 bytes: 1,0,0,0,'a','b','c'.
			byte[] message = new byte[4 + userBytes.Length];
			message[0] = 1;
			RBH.Y(userBytes, 0, message, 4, userBytes.Length);
			return U(message, 0, true);
		}

		protected internal virtual void Pm(byte[] data)
		{
			// Writes straight to the channel without Ek's connected check, which handshake bytes
			// need because state is still StattorleLixing.
			ded.GO(data);
		}
		
		/// <exception cref="RBi"> If an unexpected exception occurs.
		/// </exception>
		private void SendNtlmConnect()
		{
			// First NTLM or Negotiate leg, made with an empty challenge and the firewall
			// credentials.
			string token = v(AuthScheme(), dei.a(), dei.K(), Bu(), "");
			
			// Passes the authenticator's log text through H at level 2.
			H(2, n(), "Info");
			
			// Keep-Alive is requested so that the challenge reply and the next CONNECT share the
			// same socket.
			string request = "CONNECT " + remoteHost + ":" + remotePort + " HTTP/1.0\r\nProxy-Authorization: " + AuthScheme() + " " + token + "\r\nProxy-Connection: Keep-Alive\r\n" + UserAgentHeader() + RHH.d;
			
			Pm(RHz.Hf(request));
			
			if (firewallData.Length != 0)
			{
				Pm(firewallData);
			}
			// Phase 1 is NtlmStatus, so the next line received is read as the proxy's status line.
			proxyPhase = 1;
		}
		
		private void SendDigestProbe()
		{
			// An unauthenticated CONNECT whose only job is to get a Digest challenge back from the
			// proxy.
			string request = "CONNECT " + remoteHost + ":" + remotePort + " HTTP/1.0\r\nHost: " + remoteHost + ":" + remotePort + "\r\nContent-Length: 0\r\nProxy-Connection: Keep-Alive\r\nPragma: no-cache\r\n" + UserAgentHeader() + RHH.d;
			
			Pm(RHz.Hf(request));
			
			if (firewallData.Length != 0)
			{
				Pm(firewallData);
			}
			proxyPhase = 1;
		}
		
		private void SendDigestAuth()
		{
			// Credentials and request details go into digest before its header value is built.
			digest.o(dei.a(), dei.K());
			
			digest.Y("CONNECT", dei.U(), RHH.kzw);
			
			string authorization = digest.a();
			
			string request = "CONNECT " + Bu() + ":" + Be() + " HTTP/1.0\r\nContent-Length: 0\r\nProxy-Connection: Keep-Alive\r\nPragma: no-cache\r\nProxy-Authorization: " + authorization + RHH.d + UserAgentHeader() + RHH.d;
			
			Pm(RHz.Hf(request));
			
			// After the authenticated request, the next line received is the final status.
			proxyPhase = DigestFinalStatus;
		}
		
		private void HandleDigestReply(byte[] data, bool lineComplete)
		{
			readBuffer.X(data);
			
			// In line mode a partial line only accumulates in readBuffer; the phases below run
			// once the line is complete.
			if ((!lineComplete) && ded.yt())
			{
				return ;
			}
			
			string line = "";
			int first = 0;
			int second = 0;
			string code = "";
			string reason = "";
			
			switch (proxyPhase)
			{
				
				case DigestStatus: 
					// Status code is the text between the first and second spaces: "HTTP/1.0 407
					// Proxy Authentication Required" gives code "407" and reason "Proxy
					// Authentication Required".
					line = readBuffer.q();
					first = line.IndexOf(" ", System.StringComparison.Ordinal);
					second = line.IndexOf(" ", first + 1, System.StringComparison.Ordinal);
					code = RHz.Nv(line, first + 1, second);
					reason = RHz.IM(line, second + 1);
					int status = Int32.Parse(code.Trim());
					switch (status)
					{
						case 401:
							break;
						
						case 407:
							break;
						
						default: 
							if (code[0] != '2')
							{
								L(false, false);
								FG(OO, line);
								string message = "Firewall error while attempting digest authentication. Expected 401 or 407 but got: " + status + " " + reason;
								
								throw new RBi(OO, message);
							}
							
							break;
						
					}
					// A 2xx status means the proxy accepted without a challenge, so the saved line
					// settings are put back and the connection completes now.
					readBuffer.B();
					if (code[0] == '2')
					{
						proxyPhase = DigestDone;
						ded.md(savedSingleLine);
						ded.Gl(savedEol);
						ComplettorleLixion();
					}
					else
					{
						proxyPhase = DigestHeaders;
					}
					
					break;
				
				case DigestHeaders: 
					line = readBuffer.q();
					// The empty line ends the headers: a chunked body goes to chunk-length
					// reading, any other body switches the channel to raw data, and a zero-length
					// body sends the authenticated request at once.
					if (line.Length == 0)
					{
						if (chunked)
						{
							proxyPhase = DigestChunkLength;
							break;
						}
						proxyPhase = DigestBody;
						ded.md(false);
						ded.Gl(RHH.kzw);
						if (contentLength == 0)
						{
							SendDigestAuth();
						}
					}
					string name = ifT.R(line);
					string value = ifT.X(line);
					
					if (RHz.It(name, "Content-Length"))
					{
						contentLength = Int32.Parse(value.Trim());
						bytesRead = 0;
						chunked = false;
					}
					else if (RHz.It(name, "Proxy-Authenticate"))
					{
						// Only a Proxy-Authenticate header starting with "digest", compared in
						// lower case, is given to digest; other schemes are skipped.
						if (!value.ToLower(System.Globalization.CultureInfo.InvariantCulture).Trim().StartsWith("digest", System.StringComparison.Ordinal))
						{
							break;
						}
						digest.q(value);
					}
					else if (RHz.It(name, "Transfer-Encoding"))
					{
						if (value.Length > 0 && RHz.It(value, "Chunked"))
						{
							chunked = true;
						}
					}
					break;
				
				
				case DigestChunkLength: 
					try
					{
						// Chunk sizes are hexadecimal: "1A" gives 26 bytes; a size of 0 ends the
						// body and leaves the next line to send the request.
						contentLength = Int32.Parse(readBuffer.q().Trim(), System.Globalization.NumberStyles.HexNumber);
						bytesRead = 0;
						
						if (contentLength == 0)
						{
							ded.md(false);
							ded.Gl(RHH.kzw);
							proxyPhase = DigestSendAuth;
						}
						else
						{
							proxyPhase = DigestBody;
						}
					}
					catch (Exception error)
					{
						throw new RBi(OO, "Failed to parse trunked length: " + RBi.U(error));
					}
					break;
				
				
				case DigestBody: 
					// Counts the body bytes and discards them; with Content-Length 120, packets
					// are counted until 120 is reached and then the authenticated request is sent.
					bytesRead += data.Length;
					
					if ((!chunked) && (bytesRead < contentLength)) 
					{
						// we haven't finished reading the body yet
						break;
					}
					if (chunked)
					{
						if (bytesRead < contentLength)
						{
							// Two bytes are added for the CRLF that ends each chunk.
							bytesRead += 2; // \r\n encoding 
							break;
						}
						else
						{
							proxyPhase = DigestChunkLength;
							break;
						}
					}
					proxyPhase = DigestSendAuth;
					SendDigestAuth();
					break;
				
				
				// Reached by the next data after a zero-length chunk, and sends the authenticated
				// request.
				case DigestSendAuth: 
					SendDigestAuth();
					break;
				
				
				case DigestFinalStatus: 
					line = readBuffer.q();
					first = line.IndexOf(" ", System.StringComparison.Ordinal);
					second = line.IndexOf(" ", first + 1, System.StringComparison.Ordinal);
					code = RHz.Nv(line, first + 1, second);
					reason = RHz.IM(line, second + 1);
					// Any status not starting with '2' closes the connection, reports the text
					// through FG and throws OO.
					if (code[0] != '2')
					{
						L(false, false);
						FG(OO, proxyBuffer.q());
						string message = "Firewall error after digest authentication. Expected a status code beginning with 2 but got: " + code + " " + reason;
						
						throw new RBi(OO, message);
					}
					readBuffer.B();
					proxyPhase = DigestDone;
					ded.md(savedSingleLine);
					ded.Gl(savedEol);
					ComplettorleLixion();
					break;
				
				
				default: 
					break;
				
			}
			// The buffer is cleared after each pass, so every phase starts from the next line.
			readBuffer.B();
		}
		
		private void ContinueNtlmBody()
		{
			// Body bytes are counted and thrown away; only the challenge already held in
			// proxyBuffer is needed.
			bytesRead += readBuffer.T();
			readBuffer.B();
			
			if (bytesRead >= contentLength)
			{
				// Once the body is fully read, the channel goes back to line mode with RHH.laf as
				// terminator.
				ded.Gl(RHH.laf);
				ded.md(true);
				
				// A nonzero chunk means more chunks follow, so phase 6 reads the next length.
				if (chunked && contentLength > 0)
				{
					// not finished with the chunked body yet
					proxyPhase = 6;
					return ;
				}
				
				// Finished with authentication message. Send a new one:
				string response = v(AuthScheme(), dei.a(), dei.K(), Bu(), proxyBuffer.q());
				
				// Second leg: the response is computed from the challenge in proxyBuffer and sent
				// on the same kept-alive socket.
				string request = "CONNECT " + Bu() + ":" + Be() + " HTTP/1.0\r\nProxy-Authorization: " + AuthScheme() + " " + response + "\r\nProxy-Connection: Keep-Alive\r\n" + UserAgentHeader() + RHH.d;
				
				Pm(RHz.Hf(request));
				
				chunked = false;
				bytesRead = contentLength = 0;
				proxyPhase = NtlmFinalStatus;
			}
		}
		
		/// <exception cref="RBi"> If an unexpected exception occurs.
		/// </exception>
		private void HandleNtlmReply(byte[] data, bool lineComplete)
		{
			readBuffer.X(data);
			
			// As in the Digest handler, a partial line in line mode only accumulates.
			if ((!lineComplete) && ded.yt())
			{
				return ;
			}
			
			string line = "";
			int first = 0;
			int second = 0;
			string code = "";
			string reason = "";
			
			switch (proxyPhase)
			{
				
				case NtlmStatus: 
					// 401 and 407 lead to header parsing for the challenge, a 2xx moves to phase 5
					// to skip headers, and anything else closes the connection and throws OO.
					line = readBuffer.q();
					first = line.IndexOf(" ", System.StringComparison.Ordinal);
					second = line.IndexOf(" ", first + 1, System.StringComparison.Ordinal);
					code = RHz.Nv(line, first + 1, second);
					reason = RHz.IM(line, second + 1);
					int status = Int32.Parse(code.Trim());
					switch (status)
					{
						
						case 401:
							break;
						
						case 407:
							break;
						
						default: 
							if (code[0] != '2')
							{
								L(false, false);
								FG(OO, line);
								string message = "Firewall error while attempting NTLM authentication. Expected 401 or 407 but got: " + status + " " + reason;
								
								throw new RBi(OO, message);
							}
							break;
						
					}
					
					
					readBuffer.B();
					if (code[0] == '2')
					{
						proxyPhase = 5;
					}
					else
					{
						proxyPhase = NtlmHeaders;
					}
					
					break;
				
				case NtlmHeaders: 
					line = readBuffer.q();
					
					string name = ifT.R(line);
					string value = ifT.X(line);
					
					if (RHz.It(name, "Content-Length"))
					{
						contentLength = Int32.Parse(value.Trim()); //  get length for counting
						bytesRead = 0;
					}
					else if (RHz.It(name, "Proxy-Authenticate"))
					{
						string scheme = AuthScheme();
						
						// The challenge follows the scheme name and one space: "Negotiate abc"
						// gives "abc". A value no longer than the scheme and a space is ignored.
						if (value.Length > (scheme.Length + 1))
						{
							proxyBuffer.c(RHz.IM(value, scheme.Length + 1));
						}
					}
					
					else if (RHz.It(name, "Transfer-Encoding"))
					{
						if (value.Length > 0 && RHz.It(value, "Chunked"))
						{
							chunked = true;
						}
					}
					
					// check if we are the end
					if (lineComplete && data.Length == 0)
					{
						if (chunked)
						{
							proxyPhase = 6;
						}
						else
						{
							proxyPhase = NtlmBody;
						}
						// A plain body switches the channel to raw reads so that ContinueNtlmBody
						// can count its bytes.
						if (proxyPhase == NtlmBody)
						{
							ded.Gl(RHH.kzw);
							ded.md(false);
						}
					}
					readBuffer.B();
					if (proxyPhase == NtlmBody && contentLength == 0)
					{
						ContinueNtlmBody(); // an empty body is finished right away
					}
					
					break;
				
				
				case NtlmBody: 
					ContinueNtlmBody();
					break;
				
				
				case NtlmFinalStatus: 
					line = readBuffer.q();
					first = line.IndexOf(" ", System.StringComparison.Ordinal);
					second = line.IndexOf(" ", first + 1, System.StringComparison.Ordinal);
					code = RHz.Nv(line, first + 1, second);
					reason = RHz.IM(line, second + 1);
					if (code[0] != '2')
					{
						L(false, false);
						FG(OO, proxyBuffer.q());
						string message = "Firewall error after NTLM authentication. Expected a status code beginning with 2 but got: " + code + " " + reason;
						
						throw new RBi(OO, message);
					}
					readBuffer.B();
					proxyPhase = 5;
					break;
				
				
				// Phase 5 discards header lines until the blank line, then puts back the saved
				// line settings and completes.
				case 5: 
					readBuffer.B();
					
					if (lineComplete && data.Length == 0)
					{
						ded.md(savedSingleLine);
						ded.Gl(savedEol);
						ComplettorleLixion();
					}
					
					break;
				
				
				case 6: 
					// The chunk length is read in hexadecimal and the chunk body is then counted
					// in raw mode as NtlmBody.
					if (readBuffer.T() > 0)
					{
						// read the chunk length, the chunk itself is discarded
						contentLength = Int32.Parse(readBuffer.q().Trim(), System.Globalization.NumberStyles.HexNumber);
						bytesRead = 0;
						proxyPhase = NtlmBody;
						ded.Gl(RHH.kzw);
						ded.md(false);
					}
					
					readBuffer.B();
					
					break;
				
				default: 
					break;
				
			}
		}
		
		private void SendSocks4Connect()
		{
			// SOCKS4 carries only IPv4 addresses, so a host name is resolved through RBR.g; a
			// failed lookup becomes an OO error.
			byte[] address = EncodeAddress(remoteHost);
			if (address[0] != SocksIPv4)
			{
				try
				{
					remoteHost = RBR.g(remoteHost, sn());
					address = EncodeAddress(remoteHost);
				}
				catch (Exception)
				{
					throw new RBi(OO, "Firewall error. Only resolved ip addresses are accepted.");
				}
			}
			byte[] user = RHz.Hf(dei.a());
			
			// Layout: version 4, command 1, port in two bytes high first, four address bytes, the
			// user name, and a closing 0, hence user length + 9.
			byte[] request = new byte[user.Length + 9];
			
			request[0] = 4;
			request[1] = 1;
			// Port 8080 becomes the bytes 0x1F and 0x90.
			request[2] = (byte) (remotePort >> 8);
			request[3] = (byte) (remotePort & 0xFF);
			
			// Copies the four octets, skipping the address type byte at index 0.
			RBH.Y(address, 1, request, 4, 4);
			RBH.Y(user, 0, request, 8, user.Length);
			
			request[request.Length - 1] = 0;
			
			Pm(request);
		}
		
		private void HandleSocks4Reply(byte[] data, bool lineComplete)
		{
			// Only byte 1 of the reply is checked; 90 means the request was granted.
			if (data[1] == Socks4Granted)
			{
				ComplettorleLixion();
			}
			else
			{
				string message;
				try
				{
					// Codes above 90 select a ddw message, so 91 gives ddw[1]; a code outside the
					// table raises an exception and gives "<not known>".
					message = data[1] + ": " + ddw[data[1] - Socks4Granted];
				}
				catch (Exception)
				{
					message = data[1] + ": <not known>";
				}
				throw new RBi(OO, "Firewall error. " + message + ".");
			}
		}
		
		private void SendSocks4aConnect()
		{
			byte[] user = RHz.Hf(dei.a());
			byte[] host = RHz.Hf(remoteHost);
			int hostLength = host.Length;
			// SOCKS4a size: 8 fixed bytes, user, 0, host, 0; an empty user and an 11-byte host
			// give 21 bytes.
			byte[] request = new byte[8 + user.Length + 1 + hostLength + 1];
			
			request[0] = 4;
			request[1] = 1;
			request[2] = (byte) (remotePort >> 8);
			request[3] = (byte) (remotePort & 0xFF);
			request[4] = request[5] = request[6] = 0;
			request[7] = 1;
			
			RBH.Y(user, 0, request, 8, user.Length);
			request[8 + user.Length] = 0;
			RBH.Y(host, 0, request, 9 + user.Length, hostLength);
			request[request.Length - 1] = 0;
			
			Pm(request);
		}
		
		private void SendSocks5Greeting()
		{
			// Version 5 offering two methods, 0 (no authentication) and 2 (user name and
			// password); HandleSocks5Reply reads the proxy's choice from byte 1.
			byte[] greeting = new byte[4];
			
			greeting[0] = 5;
			greeting[1] = 2;
			greeting[2] = 0;
			greeting[3] = 2;
			
			Pm(greeting);
		}
		
		private void SendSocks5Credentials()
		{
			byte[] user = RHz.Hf(dei.a());
			byte[] password = RHz.Hf(dei.K());
			
			// Subnegotiation version 1, then user and password, each preceded by its length in one
			// byte.
			byte[] request = new byte[3 + user.Length + password.Length];
			
			request[0] = 1;
			request[1] = (byte) user.Length;
			RBH.Y(user, 0, request, 2, user.Length);
			request[2 + user.Length] = (byte) password.Length;
			RBH.Y(password, 0, request, 3 + user.Length, password.Length);
			
			Pm(request);
		}
		
		private byte[] EncodeAddress(string host)
		{
			RCk parts = new RCk(host, ".");
			// Starts in IPv4 form and switches to the domain form if the host is not four dotted
			// numbers.
			byte[] address = new byte[5];
			address[0] = SocksIPv4;
			int index = 1;
			
			while (parts.e())
			{
				try
				{
					// More than four parts, or a part that is not a number (index forced to 6),
					// means the host is treated as a name.
					if (index > 4)
					{
						index = 6;
						break;
					}
					address[index++] = (byte) Int32.Parse(parts.v().Trim());
				}
				catch (System.FormatException)
				{
					index = 6;
				}
			}
			
			// A host that yields no parts leaves index at 1 and also takes the domain form;
			// "proxy.lan" gives 3, 9 and then the nine name bytes.
			if (index == 1 || index == 6)
			{
				byte length = (byte) host.Length;
				address = new byte[length + 2];
				address[0] = SocksDomainName;
				address[1] = length;
				
				RBH.Y(RHz.Hf(host), 0, address, 2, length);
			}
			return address;
		}
		
		private void StartSocks5Request()
		{
			// A null boundAddress tells ReadSocks5Address to complete without parsing; only a
			// listener stores a prefix in ReadSocks5AddressHeader.
			boundAddress = null;
			// The first reply read is five bytes: version, status, reserved, address type and the
			// first address byte.
			ded.mS(5);
			
			// In listener mode the local and remote endpoints are cleared, because the two BIND
			// replies fill them in.
			if (firewallListener)
			{
				dea = "";
				qm = 0;
				remoteHost = "";
				remotePort = 0;
				
				SendSocks5Bind();
			}
			else
			{
				SendSocks5Connect();
			}
		}
		
		private void SendSocks5Connect()
		{
			byte[] address = EncodeAddress(remoteHost);
			int length = address.Length;
			byte[] request = new byte[length + 5];
			
			// Request: version 5, command 1 (CONNECT), reserved 0, encoded address, then the port
			// high byte first.
			request[0] = 5;
			request[1] = 1;
			request[2] = 0;
			
			RBH.Y(address, 0, request, 3, length);
			request[3 + length] = (byte) (remotePort >> 8);
			request[4 + length] = (byte) (remotePort & 0xFF);
			
			Pm(request);
		}
		
		private void SendSocks5Bind()
		{
			// BIND sends an empty address and port 0, which leaves the address choice to the
			// proxy.
			byte[] address = EncodeAddress("");
			int length = address.Length;
			byte[] request = new byte[length + 5];
			
			request[0] = 5;
			request[1] = 2;
			request[2] = 0;
			
			RBH.Y(address, 0, request, 3, length);
			request[3 + length] = 0;
			request[4 + length] = 0;
			
			Pm(request);
		}
		
		private void ReadSocks5AddressHeader(byte addressType, byte first)
		{
			int remaining;
			string prefix;
			switch (addressType)
			{
				
				// IPv4: the first octet is already in hand, so 3 octets and 2 port bytes remain, 5
				// bytes.
				case SocksIPv4: 
					prefix = (first & 0xFF) + ".";
					remaining = 5;
					break;
				
				case SocksDomainName: 
					prefix = "";
					// Domain: first is the name length, so name plus 2 port bytes remain; length
					// 11 gives 13.
					remaining = (byte) (first + 2);
					break;
				
				case 4: 
					prefix = (RHz.xM(first)) + ":";
					// Type 4 (IPv6): one byte is in hand, so 15 address bytes and 2 port bytes
					// remain, 17 in all.
					remaining = 17;
					break;
				
				
				default: 
					throw new RBi(OO, "Firewall error. " + RHz.xv(proxyStatusLine) + ".");
				
			}
			
			// Only a listener keeps the prefix; otherwise the address is read only to empty the
			// reply.
			if (firewallListener)
			{
				boundAddress = prefix;
			}
			proxyPhase = PhaseBoundAddress;
			// Sets the next read size so that the rest of the reply arrives as one piece.
			ded.mS(remaining);
		}
		
		private void ReadSocks5Address(byte[] data)
		{
			// A plain CONNECT completes here once the rest of the reply is read.
			if (boundAddress == null)
			{
				ComplettorleLixion();
				return ;
			}
			int port;
			try
			{
				int index;
				if (boundAddress.EndsWith(".", System.StringComparison.Ordinal))
				{
					index = 3;
					boundAddress = boundAddress + (data[0] & 0xFF) + "." + (data[1] & 0xFF) + "." + (data[2] & 0xFF);
				}
				else if (boundAddress.Length == 0)
				{
					// For a domain reply the last two bytes are the port and the rest is the name.
					index = data.Length - 2;
					boundAddress = RHz.NL(data, 0, index);
				}
				else
				{
					index = 0;
					// IPv6 adds 15 hex bytes separated by ':' after the prefix byte, and the port
					// follows at index 15.
					for (; index < 15; index++)
					{
						boundAddress += RHz.xM(data[index]);
						if (index < 14)
							boundAddress += ":";
					}
				}
				// A short or malformed reply raises an exception here, which becomes an OO error.
				port = ((data[index] & 0xFF) << 8 | (data[index + 1] & 0xFF));
			}
			catch (Exception)
			{
				throw new RBi(OO, "Firewall error. " + RHz.xv(proxyStatusLine) + ".");
			}
			
			// BIND gets two replies: the first gives the listening endpoint (dea, qm) and goes
			// back to Socks5Requesting; the second gives the connecting peer and completes.
			if (dea.Length == 0)
			{
				dea = boundAddress;
				qm = port;
				proxyPhase = Socks5Requesting;
			}
			else
			{
				remoteHost = boundAddress;
				remotePort = port;
				ComplettorleLixion();
			}
			boundAddress = null;
		}
		
		private void HandleSocks5Reply(byte[] data, bool lineComplete)
		{
			switch (proxyPhase)
			{
				
				case Socks5MethodSelect: 
					// Byte 1 is the method the proxy chose: 2 needs credentials, 0 needs none, 255
					// rejects every offered method.
					if (data[1] == 2)
					{
						proxyPhase = Socks5Authenticating;
						SendSocks5Credentials();
					}
					else if (data[1] == 0)
					{
						proxyPhase = Socks5Requesting;
						StartSocks5Request();
					}
					else if (data[1] == 255)
					{
						// For 255 the phase is reset to Socks5Idle before the error; any other
						// method is rejected the same way.
						proxyPhase = Socks5Idle;
						throw new RBi(OO, "Firewall error. Authentication method not accepted by server.");
					}
					else
					{
						throw new RBi(OO, "Firewall error. Authentication method not accepted by server.");
					}
					break;
				
				
				case Socks5Authenticating: 
					if (data[1] == 0)
					{
						proxyPhase = Socks5Requesting;
						StartSocks5Request();
					}
					else
					{
						throw new RBi(OO, "Firewall error. User " + dei.a() + " not accepted.");
					}
					break;
				
				
				case Socks5Requesting: 
					if (data[1] == 0)
					{
						// A successful reply passes bytes 3 and 4 (address type and first address
						// byte) on to work out how much remains to read.
						ReadSocks5AddressHeader(data[3], data[4]);
					}
					else
					{
						string message;
						try
						{
							// Status codes 1 to 8 have a ddv message; any other code raises an
							// exception and gives "Unassigned".
							message = data[1] + ": " + ddv[data[1]];
						}
						catch (Exception)
						{
							message = data[1] + ": Unassigned";
						}
						throw new RBi(OO, "Firewall error." + message + ".");
					}
					break;
				
				
				case PhaseBoundAddress: 
					ReadSocks5Address(data);
					break;
				
				}
		}
		
		private void RestoreLineSettings()
		{
			// Puts back the user's terminator, maximum line length and single-line mode, which the
			// proxy handshakes may have changed.
			ded.Gl(eol);
			ded.mS(maxLineLength);
			ded.md(singleLineMode);
		}

		protected internal virtual void PW(object value)
		{
		}
		
		internal void TB(RBi error)
		{
			// A failed socket connect raises a status event, records the error and reports the
			// failed connection through Ti.
			if (error != null)
			{
				tL("Remote host disconnected.", error);
				kZ(error);
				Ti(error);
				return;
			}
			
			g();
			base.R();
			
			try
			{
				// Without an active firewall the connection completes straight away.
				if (dei == null || dei.w() == 0 || !dei.M())
				{
					ComplettorleLixion();
				}
				else
				{
					// The channel's line settings are saved before the handshake changes them;
					// Digest, NTLM and the HTTP tunnel put them back on success.
					savedSingleLine = ded.yt();
					savedEol = ded.yS();
					
					ded.md(false);
					
					// Types: 1 HTTP tunnel, 8 Digest, 4 and 5 NTLM/Negotiate, 2 SOCKS4, 10
					// SOCKS4a, 3 SOCKS5; each sets the channel's read framing before its first
					// request.
					switch (dei.w())
					{
						
						case 1: 
							// The HTTP tunnel reads its reply with RHH.lae as line terminator.
							ded.Gl(RHH.lae);
							proxyBuffer.B();
							proxyStatusLine = null;
							SendHttpConnect();
							break;
						
						case 8: 
							ded.md(true);
							proxyBuffer.B();
							proxyStatusLine = null;
							digest.K();
							SendDigestProbe();
							break;
						
						case 4: 
						case 5: 
							ded.md(true);
							proxyBuffer.B();
							proxyStatusLine = null;
							SendNtlmConnect();
							break;
						
						case 2: 
							ded.Gl(RHH.kzw);
							// SOCKS4 replies are read as a fixed 8 bytes with no terminator.
							ded.mS(8);
							SendSocks4Connect();
							break;
						
						case 10: 
							ded.Gl(RHH.kzw);
							ded.mS(8);
							SendSocks4aConnect();
							break;
						
						case 3: 
							proxyPhase = Socks5MethodSelect;
							ded.Gl(RHH.kzw);
							// The SOCKS5 method reply is read as a fixed 2 bytes.
							ded.mS(2);
							SendSocks5Greeting();
							break;
						
						}
				}
			}
			catch (RBi failure)
			{
				kZ(failure);
				// In ModeWait the state is reset so that L's wait loop sees a change and rethrows;
				// the channel is then closed and errors while closing are ignored.
				if (connectMode == ModeWait)
				{
					state = StateDisconnected;
				}
				try
				{
					ded.Gu(false, false);
				}
				catch (RBi)
				{
				}
			}
		}
		
		internal void ta(byte[] data, bool lineComplete)
		{
			// Once an error has been recorded, later data is dropped.
			if (lan != null)
				return;
			if (state == StattorleLixed)
			{
				// dga is "" outside a pending e() call, so data normally goes to the download
				// stream; e() sets it to null to ask for the next reply.
				if (dga == null)
				{
					// With ReduceMemoryAllocation (Ty) only the first HV bytes of the array are
					// valid, so HV is used as the length.
					readBuffer.f(data, 0, Ty?HV:data.Length);
					// A reply is ready when a line completes or, with a minimum length of 10, once
					// 10 bytes are buffered.
					if (lineComplete || (replyMinLength > 0 && readBuffer.T() >= replyMinLength))
					{
						if (replyEncoding == null)
						{
							dga = readBuffer.K();
						}
						else
						{
							dga = RHz.IN(readBuffer.h(), replyEncoding);
						}
						readBuffer.B();
						// Acceptance is paused and the lock pulsed, so e() wakes with its reply
						// and no further data arrives unread.
						dA(false);
						RBR.s(((RHH) this).r);
					}
				}
				else
				{
					try
					{
						// Errors writing to the download stream are recorded and do not stop
						// delivery to the listener.
						if (downloadStream != null)
						{
							downloadStream.EN(data, 0, Ty?HV:data.Length);
						}
					}
					catch (System.Exception error)
					{
						kZ(error);
					}
				}
				
				// With a chunk size set, the data is regrouped by FlushChunks; otherwise it is
				// passed to GW as it arrived.
				if (chunkSize > 0)
				{
					FlushChunks(data, 0, Ty?HV:data.Length, lineComplete);
				}
				else
				{
					GW(data, lineComplete);
				}
				return;
			}
			
			try
			{
				// Data can arrive before Ti marks the connection as established; it is held,
				// waking every 100 on the lock, and sent through ta again once connected.
				if (dei == null || dei.w() == 0 || !dei.M())
				{
					object marker = ded.Nm();
					// The wait stops if ded.Nm() returns a different object or a disconnect
					// starts, and the data is then dropped.
					while ((marker == ded.Nm()) && state != StateDisconnecting)
					{
						RBR.f(((RHH) this).r, 100);
						if (state == StattorleLixed)
						{
							ta(data, lineComplete);
							break;
						}
					}
				}
				else
				{
					// Every proxy type but the HTTP tunnel shows the raw reply to PS here; the
					// tunnel handler calls PS itself after removing a trailing 13.
					if (dei.w() != 1)
					{
						PS(data);
					}
					
					switch (dei.w())
					{
						
						case 1: 
							// HTTP tunnel
							HandleHttpTunnelReply(data, lineComplete);
							break;
						
						case 8: 
							// Digest
							HandleDigestReply(data, lineComplete);
							break;
						
						case 4: 
						case 5: 
							// NTLM/Negotiate
							HandleNtlmReply(data, lineComplete);
							break;
						
						case 2: 
						case 10: 
							// Socks4
							HandleSocks4Reply(data, lineComplete);
							break;
						
						case 3: 
							// Socks5
							HandleSocks5Reply(data, lineComplete);
							break;
						}
				}
			}
			catch (RBi failure)
			{
				kZ(failure);
				if (connectMode == ModeWait)
				{
					state = StateDisconnected;
				}
				try
				{
					ded.Gu(false, false);
				}
				catch (RBi)
				{
				}
			}
		}

		protected internal virtual void PS(byte[] data)
		{
		}
		
		internal void TJ(RBi error)
		{
			// Called when the channel closes; any error is recorded before the events.
			if (error != null)
			{
				kZ(error);
			}

			v();
			
			Ht = 0;
			
			// A close during connecting is a failed connection reported through Ti; a close after
			// connecting raises the disconnected event through TX; no event is raised when already
			// disconnected.
			if (state == StattorleLixing)
			{
				Ti((lan == null)?new RBi(Ou, "Could not establish connection."):lan);
			}
			else if (state != StateDisconnected)
			{
				TX(lan);
			}
			if (dei != null)
			{
				// The firewall object is told the connection is no longer live.
				dei.Y(false);
			}
		}
		
		internal void Th(RBi error)
		{
			// Errors are forwarded only while connected.
			if (state == StattorleLixed)
			{
				GP(error);
			}
		}
		
		internal void Tn()
		{
			// Ready-to-send is normally tied to being connected, but with securityMode 1 it waits
			// until the TLS handshake has finished (Ht == 3).
			bool ready = state == StattorleLixed;
			if (securityMode == 1)
			{
				ready = (Ht == 3);
			}
			
			if (ready)
			{
				SetReadyToSend();
			}
		}
		
		internal void TR()
		{
			deb = false;
		}
		
		private bool NegotiateSecurity(int timeout)
		{
			lock (((RHH) this).r)
			{
				// base.T() is read once and decides both the cipher list check and which
				// certificate chain flag is used.
				bool internalSsl = base.T();
				
				try
				{
					negotiating = true;
					iPU security = new ifz(sslClientMode, AW());
					
					((ifz) security).B(allowPlatformAes);
					((ifz) security).K(tls12SignatureAlgorithms);
					((ifz) security).p(tls12Groups);
					
					((ifz) security).h(tls13SignatureAlgorithms);
					
					((ifz) security).c(tls13Groups);
					
					((ifz) security).n(tls13KeyShareGroups);
						
					((ifz) security).D(alpn);
					((ifz) security).f(sslExtensions);
					((ifz) security).T(allowWeakDHKeys);
					
					((ifz) security).L(Hf);
					((ifz) security).R(caCertFilePaths);
					((ifz) security).Y(logSslPackets);
					((ifz) security).w(caCerts);
					((ifz) security).J(checkCrl);
					((ifz) security).SF(serverCaCerts);
					
					// A stored context that is not an iNi is dropped, so a new session is created.
					if (sslContext != null && !(sslContext is iNi))
					{
						sslContext = null;
					}
					t("Using internal security API.");
					// Validates the cipher list before any handshake starts, checking names only
					// when base.T() is true.
					te(internalSsl, dez);
					
					security.SO(this);
					security.dH(dfr);
					security.dj(tu());
					security.dZ(sslContext);
					security.Sl(sslStore);
					security.SC(HD);
					// In client mode the server name is sslHostName, or the remote host when
					// RHz.Lx rejects sslHostName; in server mode the local host is used.
					security.St(sslClientMode?(RHz.Lx(sslHostName)?Bu():sslHostName):AA());
					security.SA(reuseSslSession);
					security.SN(internalSsl?includeChainInternal:includeChainExternal);
					security.SW(dez);
					security.Sy(allowRenegotiation);
					security.SF(serverCaCerts);
					
					// Handing the handshake object to the channel starts negotiation; results come
					// back through Pt or c, which set Ht to 3.
					ded.GE(security);
					
					
					// With timeout 0 the method returns at once and the handshake result arrives
					// through the callbacks.
					if (timeout > 0)
					{
						// The deadline is in thousandths of the timeout; timeout 20 gives 20000
						// units after now.
						long deadline = RBH.B() + timeout * 1000;
						int startState = state;
						
						// Waits until the handshake finishes or state changes, for example to
						// disconnected after a failure.
						while (Ht != 3 && state == startState)
						{
							kk((int) (deadline - RBH.B()));
						}
						
						// A disconnect during the handshake throws the handshake's own error ehr
						// when there is one, otherwise a generic Ou error.
						if (state == StateDisconnected)
						{
							ifz handshake = (ifz) security;
							if (handshake.ehr != null)
							{
								throw handshake.ehr;
							}
							throw new RBi(Ou, "Remote host disconnected during SSL negotiation.");
						}
						sslResult = ((ifz) security).f();
					}
					return true;
				}
				finally
				{
					negotiating = false;
				}
			}
		}
		
		public static void te(bool check, string suites)
		{
			// "*" means all suites are allowed, so nothing is checked.
			if (RHz.It(suites.Trim(), "*"))
			{
				return ;
			}
			
			// Names are separated by ';'; with check set, each one must be known to ifQ.e, and
			// "A;X" fails on X with error 202.
			string[] names = RHz.NB(suites, ";", true);
            
            for (int index = 0; index < names.Length; index++)
			{
				bool valid = true;
				if (check)
				{
					valid = ifQ.e(names[index], RHH.lak) > 0;
				}
				
				if (!valid)
				{
					throw new RBi(202, "Invalid SSLEnabledCipherSuites Value: " + names[index] + ".");
				}
			}
		}
		
		/// <exception cref="RBi"> If an unexpected exception occurs.
		/// </exception>
		private void ComplettorleLixion()
		{
			// Reports firewall completion only when a firewall is in use, then the remote
			// connection, and then starts TLS if one is configured.
			g();
			if (Fn())
			{
				tL("Firewall connection complete.", null);
			}
			tL("Remote host connection complete.", null);
			BeginSecurity();
		}
		
		/// <exception cref="RBi"> If an unexpected exception occurs.
		/// </exception>
		private void BeginSecurity()
		{
			try
			{
				// Data is paused so nothing is delivered before TLS settings and line settings are
				// in place.
				ded.Gy(false);

				bool ready = true;
				// TLS timeout: base.C when a timer runs, else 20, with the connect timeout from
				// Wx() used instead when positive.
				int timeout = (base.t != 0)?base.C:20;

				if (Wx() > 0)
				{
					timeout = Wx();
				}

				// Hc 1 negotiates at once and Hc 3 skips TLS; Hc 2 negotiates only on a later
				// pass.
				switch (Hc)
				{
					
					case 1: 
						ready = NegotiateSecurity(timeout);
						break;
					
					case 2: 
						// With Hc 2 and Ht 1, Ht moves to 2, the channel switches to RHH.laf
						// terminated lines and resumes, and completion is left to a later call;
						// with Ht 2 it negotiates.
						if (Ht == 1)
						{
							Ht = 2;
							ded.Gl(RHH.laf);
							ded.Gy(true);
							return ;
						}
						if (Ht == 2)
						{
							ready = NegotiateSecurity(timeout);
						}
						break;
					
					case 3: 
						break;
					
					}
				
				// Ready means line settings are restored, the connected event is raised and
				// acceptance takes the caller's setting.
				if (ready)
				{
					RestoreLineSettings();
					Ti(null);
					ded.Gy(acceptData);
					
					RBR.s(((RHH) this).r);
				}
			}
			catch (System.Exception error)
			{
				// Any failure is recorded, reported as a failed connection with the error from
				// base.M(), and the channel is closed quietly.
				kZ(error);
				Ti(base.M());
				try
				{
					ded.Gu(false, false);
				}
				catch (RBi)
				{
				}
			}
		}
		
		protected internal virtual void AQ()
		{
			// Pulses the lock and then waits in steps of 20 until the dispatcher reports, through
			// e(), that its callback ran or an error is recorded, so the calling thread stays
			// blocked until then.
			RBR.s(((RHH) this).r);
			while (lan == null && !dispatcher.e())
			{
				RBR.f(((RHH) this).r, 20);
			}
		}

		/// <exception cref="RBi"> If an unexpected exception occurs.
		/// </exception>
		private void FlushChunks(byte[] data, int offset, int length, bool lineComplete)
		{
			// Marks the flush as running so that hm, called from a listener during GW, does not
			// start another flush.
			inChunkFlush = true;
			try
			{
				if (data != null && length > 0)
				{
					chunkBuffer.X(data, offset, offset + length);
				}
				// Hands out pieces of exactly chunkSize: with chunkSize 4 and 10 buffered bytes,
				// two pieces go out and 2 bytes stay for later.
				while (chunkBuffer.T() >= chunkSize && chunkBuffer.T() > 0)
				{
					if (chunkSize > 0)
					{
						byte[] chunk = chunkBuffer.f(0, chunkSize);
						chunkBuffer = chunkBuffer.L(0, chunkSize);
						if (Ty)
						{
							HV = chunk.Length;
						}
						
						GW(chunk, false);
					}
					else
					{
						// With chunkSize 0 everything buffered is handed over at once, keeping the
						// caller's lineComplete flag.
						data = chunkBuffer.h();
						chunkBuffer.B();
						if (Ty)
						{
							HV = data.Length;
						}
						
						GW(data, lineComplete);
					}
				}
			}
			finally
			{
				inChunkFlush = false;
			}
		}
		
		/// <summary>Brings the client back to initial state, closing a connection </summary>
		public override void tQ()
		{
			
			lock (((RHH) this).r)
			{
				try
				{
					// The reset disconnects quietly first and then runs tk.
					L(false, false);
				}
				catch (RBi)
				{
				}
				tk();
			}
		}
		
		/* All new logging functions pass through here first. */
		internal void Tl(string message)
		{
			t(message);
		}
		
		/// <exception cref="RBi">  If an unexpected exception occurs.
		/// </exception>
		public virtual void tx()
		{
		}
		
		public virtual void t(string message)
		{
			// Off the cjn thread the message is queued for it and this thread waits in AQ; on that
			// thread it goes to the log listener directly.
			if (cjn != null && (object) RBR.X() != (object) cjn)
			{
				dispatcher.L(message);
				AQ();
				return ;
			}
			
			if (logListener != null)
			{
				logListener.t(message);
			}
        }
		
		internal void g(byte[] certData, string subject, string issuer, string status, bool[] accept)
		{
			t(certData, subject, issuer, status, accept);
		}
		
		/// <exception cref="RBi"> If an unexpected exception occurs.
		/// </exception>
		public virtual void t(byte[] certData, string subject, string issuer, string status, bool[] accept)
		{
			if (cjn != null && (object) RBR.X() != (object) cjn)
			{
				dispatcher.f(certData, subject, issuer, status, accept);
				AQ();
				return ;
			}
			
			iTs trusted = sH();
			iTs received = new iTs(certData);
			
			// acceptAnyServerCert accepts every certificate; otherwise a trusted certificate
			// matching ifj.B by RHz.Iw accepts everything, and any other trusted certificate must
			// match the received bytes.
			if (acceptAnyServerCert)
			{
				accept[0] = true;
			}
			else if (trusted != null)
			{
				byte[] trustedData = trusted.xq();
				// accept[0] is in and out: a true set earlier is kept and the trusted certificate
				// check is skipped.
				if (!accept[0] && trustedData.Length != 0)
				{
					if (RHz.Iw(trustedData, ifj.B))
					{
						accept[0] = true;
					}
					else
					{
						accept[0] = RHz.II(trustedData, received.xq());
					}
				}
			}

			// If still not accepted, the same test runs against dfq.
			if (!accept[0] && dfq != null)
			{
				byte[] caData = dfq.xq();
				if (caData.Length != 0)
				{
					if (RHz.Iw(caData, ifj.B))
					{
						accept[0] = true;
					}
					else
					{
						accept[0] = RHz.II(caData, received.xq());
					}
				}
			}
			
			// The received certificate is stored whatever the decision, and the log listener can
			// still change accept[0] afterwards.
			serverCert = received;
			
			if (logListener != null)
			{
				logListener.t(certData, subject, issuer, status, accept);
			}
        }
		
		/// <exception cref="RBi"> If an unexpected exception occurs.
		/// </exception>
		public virtual void Pt(RBi error)
		{
			if (cjn != null && (object) RBR.X() != (object) cjn)
			{
				dispatcher.v(error);
				AQ();
				return ;
			}
			// On success the handshake's context is kept; a context different from the current one
			// replaces ownedContext, and the old owned context is disposed.
			if (error == null)
			{
				tL("SSL handshake complete.", lan);
				if (ded.yZ() != null)
				{
					object context = ded.yZ().NW();
					if (context != null && !context.Equals(sslContext))
					{
						if (ownedContext is System.IDisposable)
						{
							((System.IDisposable) ownedContext).Dispose();
						}
						ownedContext = context;
					}
					sslContext = context;
				}
			}
			else
			{
				// A failed handshake is recorded and the connection closed quietly.
				kZ(error);
				tL("SSL connection broken.", lan);
				try
				{
					L(false, false);
				}
				catch (RBi)
				{
				}
			}
			
			// The connection event is raised when connected or on failure; Ht is set to 3 in every
			// case so that NegotiateSecurity's wait loop can end.
			if (state == StattorleLixed || error != null)
			{
				Ti(error);
			}
			
			Ht = 3;
		}
		
		internal void Td()
		{
			Ht = 0;
		}
		
		internal void D(RBi error, object first, object second)
		{
			// Marshals to the cjn thread like the other callbacks and then runs c with flag false;
			// L below runs c directly with flag true.
			if (cjn != null && (object) RBR.X() != (object) cjn)
			{
				dispatcher.L(error, first, second);
				AQ();
				return ;
			}
			
			if (error != null)
			{
				kZ(error);
				tL("SSL connection broken.", lan);
			}
			else
			{
				tL("SSL handshake complete.", lan);
			}
			c(error, first, second, false);
        }
		
		internal void L(RBi error, object first, object second)
		{
			if (error != null)
			{
				kZ(error);
				tL("SSL connection broken.", lan);
			}
			else
			{
				tL("SSL handshake complete.", lan);
			}
			c(error, first, second, true);
        }
		
		internal void c(RBi error, object first, object second, bool flag)
		{
			// Without a recorded error the channel is switched on with GN(true) and rl(); with
			// one, the connection is closed quietly.
			if (lan == null)
			{
				ded.GN(true);
				ded.rl();
			}
			else
			{
				try
				{
					L(false, false);
				}
				catch (RBi)
				{
				}
			}

			if (lan == null)
			{
				ded.GN(true);
				ded.rl();
			}
			else
			{
				try
				{
					L(false, false);
				}
				catch (RBi)
				{
				}
			}
			
			if (state == StattorleLixed || error != null)
			{
				Ti(error);
			}
			
			// Marks TLS as finished for Tn and NegotiateSecurity.
			Ht = 3;
		}
		
		/// <exception cref="RBi"> If an unexpected exception occurs.
		/// </exception>
		private void SetReadyToSend()
		{
			// Sets the flag read by AO and raises the listener's ready-to-send event.
			deb = true;
			ti();
		}
		
		public void tL(string description, RBi error)
		{
			// Status events are passed to the cjn thread only when
			// SynchronizeConnectionStatusEvent is set; otherwise they fire on the current thread.
			if ((syncStatusEvents && cjn != null && (object) RBR.X() != (object) cjn))
			{
				dispatcher.s(description, error);
				AQ();
				return ;
			}
			// Success is reported with code 0 and "OK", a failure with the error's code and text.
			if (error == null)
			{
				yH(description, 0, "OK", "");
				return ;
			}
			yH(description, error.U(), error.T(), "");
		}
		
		public void Ti(RBi error)
		{
			if (cjn != null && (object) RBR.X() != (object) cjn)
			{
				dispatcher.a(error);
				AQ();
				return ;
			}
			
			// The error decides the new state: null means connected, anything else disconnected,
			// and the firewall object is told which.
			state = (error == null)?StattorleLixed:StateDisconnected;
			
			if (dei != null)
			{
				dei.Y(state == StattorleLixed);
			}
			
			if (error != null)
			{
				mj(error.U(), error.T());
			}
			else
			{
				mj(0, "OK");
				// With a firewall in use, ready-to-send is raised as soon as the connection is
				// reported.
				if (Fn())
				{
					SetReadyToSend();
				}
			}
		}
		
		public void TX(RBi error)
		{
			if (cjn != null && (object) RBR.X() != (object) cjn)
			{
				dispatcher.e(error);
				AQ();
				return ;
			}
			
			// Clears TLS progress and marks the instance disconnected before any event, so
			// listeners see the final state.
			Ht = 0;
			
			state = StateDisconnected;

			if (dei != null)
			{
				dei.Y(false);
			}

			// A status event comes before the disconnected event, which carries code 0 and "OK"
			// when there is no error.
			tL("Remote host disconnected.", error);
			
			if (error != null)
			{
				mZ(error.U(), error.T());
			}
			else
			{
				mZ(0, "OK");
			}
		}
		
		public virtual void mj(int code, string description)
		{
			// These forwarders do nothing when no iwC listener is registered.
			if (eventListener != null)
			{
                eventListener.NC(code, description);
			}
		}
		
		public virtual void yH(string description, int code, string text, string extra)
		{
			if (eventListener != null)
			{
				eventListener.tE(description, code, text);
			}
		}
		
		public virtual void GW(byte[] data, bool lineComplete)
		{
			if (eventListener != null)
			{
				eventListener.NF(data, lineComplete);
			}
		}
		
		public virtual void Gy(int code, byte[] data)
		{
		}
		
		public override void FG(int code, string description)
		{
			if (eventListener != null)
			{
				eventListener.NW(code, description);
			}
		}
		
		public virtual void ti()
		{
			if (eventListener != null)
			{
				eventListener.k();
			}
		}
		
		public virtual void mZ(int code, string description)
		{
			if (eventListener != null)
			{
				eventListener.Nt(code, description);
			}
		}
		
		/// <summary>
		/// Empty hook for log entries; SendNtlmConnect sends the authenticator log through it.
		/// </summary>
		public virtual void H(int level, string message, string type)
		{
		}
		
		/// <summary> SOCKS5 request replies.</summary>
		private static string[] ddv = new string[]{"", "General SOCKS server failure.", "Connection not allowed by ruleset.", "Network unreachable.", "Host unreachable.", "Connection refused.", "TTL expired.", "Command not supported.", "Address type not supported."};
		/// <summary> SOCKS4 replies.</summary>
		private static string[] ddw = new string[]{"", "Request rejected or failed.", "Request rejected because SOCKS server cannot connect to identd on the client.", "Request rejected because the client program and identd report different user-ids."};
	}
}
