/*
 * Implements the shared core of one SSH-2 connection. It covers the version exchange, KEXINIT
 * negotiation, the Diffie-Hellman exchange hash and key derivation, and per-direction cipher, MAC
 * and zlib setup. It also frames outgoing and incoming packets and keeps the channel table H.
 * Outgoing packets go bW → X → g, which waits until key exchange is finished, then compresses,
 * pads, MACs, encrypts and writes. Incoming bytes enter GW, a state machine that reassembles,
 * decrypts, verifies, decompresses and hands each packet to xH; packets xH declines wait in
 * packetQueue for al and bN. Shared state is guarded by the monitor on ((RHH) this).r, and
 * subclasses supply key exchange, algorithm choice and channel event hooks.
 */
namespace talvoria;

/// <summary>
/// Abstract base for a single SSH connection. It owns framing, crypto state, keep-alive and channel
/// bookkeeping, and leaves message handling for key exchange and channel events to the abstract
/// members below.
/// </summary>
internal abstract class ReO : iVw {
	/// <summary>
	/// Numeric codes exposed by the class. Within this file vt and vU are thrown when a
	/// non-blocking send would block, on pending output and on key re-exchange respectively. W is
	/// thrown for a bad zlib stream header and vB for a rejected shared-secret length.
	/// </summary>
	public const int
	t = 1000,
	kam = 1001,
	kan = 1002,
	kao = 1003,
	r = 1004,
	kap = 1005,
	kaq = 1006,
	y = 1010,
	F = 1011,
	kar = 1012,
	kas = 1013,
	q = 1014,
	kat = 1015,
	W = 1016,
	P = 1020,
	kau = 1021,
	N = 1022,
	k = 1023,
	d = 1024,
	G = 1025,
	kav = 1026,
	kaw = 1027,
	O = 1034,
	kax = 1098,
	vt = 1130,
	vv = 1131,
	vM = 1132,
	vU = 1133,
	vr = 1141,
	vB = 1200;
	public const int vL = 0, vy = 1, vF = 2, va = 3, vh = 4;
	public const int vq = 0, ve = 1, vs = 2, vW = 4;
	public const int vP = 1, vI = 2;
	public const int vN = 0, vk = 1, vd = 2, vx = 3;
	public const int vG = 1;
	public const string kay = "Info";
	/// <summary>
	/// Same comma-separated pattern list as the default of versionPattern; Y splits such a list on
	/// commas and tests each entry.
	/// </summary>
	protected internal const string i = "*SSH-1.99-*,*SSH-2.0-*";
	/// <summary>
	/// Used as the initial receive buffer size, the step by which compression buffers grow, the cap
	/// on text read during the version exchange, and the slack added to the packet length limit in
	/// CheckPacketLength.
	/// </summary>
	private const int BufferSize = 65536;
	protected internal const int Ma = 1024, Mh = 0, Mq = 5;
	/// <summary>
	/// Returns true as soon as RBU.s accepts the version against one comma-separated entry; if the
	/// split yields no entries the loop never runs and the result is false. ij uses it for the
	/// local version and ab for the line received from the peer.
	/// </summary>
	public static bool Y(string version, string patterns) {
	string[] list = RHz.NB(patterns, ",", true);
	for (int index = 0; index < list.Length; index++) {
		if (RBU.s(version, list[index])) {
		return true;
		}
	}
	return false;
	}
	/// <summary>
	/// Local version string: ab sends it and ij validates it before storing. Reset sets it to null,
	/// so it has to be assigned again before ab runs.
	/// </summary>
	protected internal string kbb;
	/// <summary>
	/// Last channel id handed out. Both xb overloads start probing for a free id here, and ay
	/// closes the channel with this id.
	/// </summary>
	protected internal int Me;
	/// <summary>
	/// Key-exchange progress. aI sets 0, an incoming KEXINIT sets 1, NEWKEYS is accepted only at 3
	/// and moves it to 4. QE reports 4 as established, which is what g waits for and what lets
	/// channel data through in xH; only at 4 are bytes added to bytesSinceKeyExchange.
	/// </summary>
	protected internal int MP;
	/// <summary>
	/// kbd (the SendLocalKeysAfterRemoteKeys setting) makes the NEWKEYS handler call Qm after QG.
	/// kbe is set by xi when the peer announced a guessed first key exchange packet that does not
	/// match the negotiated algorithms.
	/// </summary>
	protected internal bool kbd;
	protected internal bool kbe;
	/// <summary>
	/// Bytes sent by g plus bytes received by GW while MP is 4. It is cleared at NEWKEYS, and only
	/// GW compares it with renegotiationThreshold.
	/// </summary>
	private long bytesSinceKeyExchange;
	private bool logDebug;
	/// <summary>
	/// Decoded packets that xH returned false for. al and bN take them from the head, and
	/// ProcessQueuedPackets replays them after NEWKEYS.
	/// </summary>
	private RCi packetQueue = new RCi();
	/// <summary>
	/// FailOnBadSSHVersion: when true, a peer version line that fails Y aborts ab; when false the
	/// error is only passed to GP and the exchange goes on.
	/// </summary>
	protected internal bool A = true;
	protected internal string E = "", kbc = "";
	/// <summary>
	/// Open channels keyed by the decimal string of the local channel id. Lookups for incoming
	/// packets (YV) and for callers (bu) both go through this table, so a channel missing here
	/// cannot receive or send.
	/// </summary>
	protected internal System.Collections.Hashtable H = new System.Collections.Hashtable();
	private int maxWindowSize = 1048576;
	private int maxPacketSize = 32768;
	/// <summary>
	/// Renegotiation threshold of 1073741824 bytes (2^30). A value of 0 switches threshold-driven
	/// renegotiation off because GW requires it to be positive.
	/// </summary>
	private long renegotiationThreshold = 1073741824L;
	private bool puttyCompatible = true;
	private bool openSshCompatible = true;
	/// <summary>
	/// Algorithm lists in local preference order. aI sends them in this order, and Qr passes each
	/// through its ReQ filter before every new session, so values set between sessions are
	/// re-filtered.
	/// </summary>
	private string[] keyExchangeAlgorithms = ReQ.khx;
	private string[] hostKeyAlgorithms = ReQ.kib;
	private string[] encryptionAlgorithms = ReQ.khy;
	private string[] macAlgorithms = ReQ.kia;
	private string[] compressionAlgorithms = ReQ.khz;
	/// <summary>
	/// Key used by e(iTz, byte[], string) to sign. ib accepts only a key that passes xl(), and bG
	/// may replace it with an entry of extraCertificates that fits the negotiated host key
	/// algorithm.
	/// </summary>
	private iTs certificate;
	protected internal isV kbp, kbq, kbr, kbs, kbt, kbu, kbv;
	protected internal int MI;
	protected internal int MN = 1024, Mk = 8192;
	protected internal string kca = "", kcb = "";
	protected internal bool kbw;
	protected internal System.Security.Cryptography.HashAlgorithm kbx;
	protected internal byte[]
	kby,
	kbz,
	kcc,
	kcd,
	kce;
	/// <summary>
	/// Values hashed only when ReQ.T(E) holds: aO and aP add kcu before kct and then the shared
	/// secret.
	/// </summary>
	protected internal byte[]
	kct = RHH.kzw,
	kcu = RHH.kzw;
	/// <summary>
	/// sending acts as the send lock. g sets it inside the monitor and clears it after the write,
	/// so compression and encryption run outside the monitor while other senders spin in their
	/// while (sending) loop. waitingForPacket is held by bN and waited on by tk.
	/// </summary>
	private bool sending;
	private bool waitingForPacket;
	/// <summary>
	/// Set by tk while it drains in-flight sends; a nested tk sees it and skips the waiting.
	/// </summary>
	protected internal bool kcg;
	protected internal string kch;
	protected internal byte[] kci, kcj;
	protected internal string kck;
	protected internal byte[] kcl, kcm;
	protected internal byte[] Q;
	public string kcn;
	protected internal string kco;
	protected internal byte[] kcp, kcq;
	protected internal string V;
	protected internal byte[] kcr;
	protected internal YY kcs;
	public string kcv;
	/// <summary>
	/// Outgoing and incoming transforms. A Ree instance means an AEAD cipher (GCM or
	/// ChaCha20-Poly1305) that handles its own 16-byte tag. Otherwise the transform is CBC, or ECB
	/// driven as CTR by M with the counter kept in Q (outgoing) and kcm (incoming).
	/// </summary>
	private System.Security.Cryptography.ICryptoTransform encryptor;
	private int encryptBlockSize;
	private System.Security.Cryptography.ICryptoTransform decryptor;
	private int decryptBlockSize;
	/// <summary>
	/// Holds the packet being reassembled, starting at its length field. GW replaces it with a
	/// larger or exactly sized array when a packet does not fit.
	/// </summary>
	private byte[] inBuffer = new byte[65536];
	/// <summary>
	/// GW state: 0 starts a packet, 4 reads the clear length field under encrypt-then-MAC, 1 reads
	/// and decrypts the first block, 2 reads the rest of the packet, 3 collects the MAC.
	/// </summary>
	private int processState;
	/// <summary>
	/// inRead counts bytes copied into inBuffer and inDecrypted how many of them are plaintext; for
	/// block ciphers the difference is less than one block.
	/// </summary>
	private int inPacketLength, inRead, inDecrypted;
	private System.Security.Cryptography.KeyedHashAlgorithm outMac, inMac;
	private bool outEncryptThenMac, inEncryptThenMac;
	private int outMacLength, inMacLength;
	private byte[] inMacBuffer = RHH.kzw;
	private int inMacIndex, outSequence, inSequence;
	private RQs compressor;
	private byte[] compressBuffer = RHH.kzw;
	/// <summary>
	/// Whether the two ZlibHeader bytes have been emitted for the current outgoing compression
	/// stream; a and az clear it whenever they create a compressor.
	/// </summary>
	private bool compressHeaderWritten;
	private RAf decompressor;
	private byte[] decompressBuffer = RHH.kzw;
	/// <summary>
	/// ExpectRawSignature makes signature verification take the signature bytes as they are, with
	/// no algorithm-name wrapper. UseBugCompatibleHMAC is passed to RUN.M when MAC key lengths are
	/// chosen in an.
	/// </summary>
	private bool decompressHeaderRead, expectRawSignature, bugCompatibleHmac;
	/// <summary>
	/// Set when GW starts a threshold-driven re-exchange. While it is set, g holds back ordinary
	/// sends and xH declines everything except the peer's KEXINIT.
	/// </summary>
	protected internal bool kdl = false;
	protected internal bool kdm;
	private bool
	sendEofBeforeClose = true,
	ignoreInvalidPackets = false,
	keepAliveInProgress = false;
	/// <summary>
	/// Keep-alive interval (multiplied by 1000 when the next due time is scheduled) and the limit
	/// on unanswered keep-alives. An interval of 0 disables keep-alives in kk, and a limit of 0
	/// removes the limit.
	/// </summary>
	private int keepAliveInterval, keepAliveCountMax = 5;
	/// <summary>
	/// Keep-alives sent since the last incoming packet; xH resets it on every packet, and mZ and mj
	/// reset it too.
	/// </summary>
	protected internal int UL;
	/// <summary>
	/// Time after which the next keep-alive is due, compared with RBH.B(). xH pushes it forward on
	/// every incoming packet, so keep-alives only go out on a quiet connection.
	/// </summary>
	protected internal long kdp;
	private int maxChannelCount = 1024, defaultChannelIdleTimeout;
	/// <summary>
	/// Byte length of the shared secret, recorded by aO when QS cannot supply the secret itself;
	/// the exchange hash and DeriveFipsKey then hash this length instead.
	/// </summary>
	private int sharedSecretLength; protected internal bool kdx;
	private bool logChannelData = true;
	private bool logSftpFileData = false;
	private int logLevel = 1;
	/// <summary>
	/// pendingOutput holds bytes a non-blocking write could not hand over; FlushPendingOutput sends
	/// them before the next packet so the peer sees packets in sequence. pendingInput holds
	/// compressed bytes that arrived before delayed compression was switched on.
	/// </summary>
	private RBV pendingOutput = new RBV();
	private RBV pendingInput = new RBV();
	private string versionPattern = "*SSH-1.99-*,*SSH-2.0-*";
	protected internal string kdv = "";
	/// <summary>
	/// Public key signature algorithms listed only in the local algorithm log; Reset restores this
	/// same list.
	/// </summary>
	protected internal string kdw = "ssh-rsa,rsa-sha2-256,rsa-sha2-512,ssh-dss,ecdsa-sha2-nistp256,ecdsa-sha2-nistp384,ecdsa-sha2-nistp521,ssh-ed25519";
	protected internal bool kdy = true;
	protected internal bool Af = true;
	private RCi extraCertificates = new RCi();
	public abstract void xS(isV value);
	public abstract void xm(isV value);
	public abstract void xS(byte[] data);
	public abstract void xm(byte[] data);
	public abstract void xG(string version);
	public abstract void xV(string text);
	public abstract string Qd();
	public abstract void xu(byte[] payload);
	public abstract void xx(byte[] payload);
	public abstract void QS();
	protected internal abstract void Qm();
	protected internal abstract void QG();
	protected internal abstract string Vb(string[] local, string[] remote);
	protected internal abstract void xO(ReU channel);
	protected internal abstract void Vk(ReU channel, iTz packet);
	protected internal abstract void OC(string channelId, string channelType, byte[] data, bool[] accept);
	protected internal abstract void xj(ReU channel);
	protected internal abstract void rZ(ReU channel, string requestType, iTz packet, bool[] success);
	protected internal abstract void Qk(ReU channel, string requestType, iTz packet);
	protected internal abstract void xZ(string message);
	/// <summary>
	/// Builds the connection with no socket; both constructors end in Reset and QP.
	/// </summary>
	public ReO(object owner, object settings) : this(owner, (System.Net.Sockets.Socket) null, settings) {
	}
	/// <summary>
	/// Reset runs before QP, so an override of QP sees and can change the defaults instead of
	/// having them overwritten.
	/// </summary>
	public ReO(object owner, System.Net.Sockets.Socket socket, object settings) : base(owner, socket, settings) {
	Reset();
	this.QP();
	}
	/// <summary>
	/// Restores connection state to its defaults; it is used by the constructor and tC. Fields not
	/// assigned here, such as logChannelData, logSftpFileData, versionPattern, extraCertificates,
	/// kdy and Af, keep their values across a reset. The calls near the end pass defaults to
	/// base-class settings.
	/// </summary>
	private void Reset() {
	packetQueue = new RCi();
	A = true;
	kbb = null;
	E = "";
	kbc = "";
	this.H= new System.Collections.Hashtable();
	Me = 0;
	maxWindowSize = 1048576;
	maxPacketSize = 32768;
	MP = 0;
	kbd = false;
	kbe = false;
	renegotiationThreshold = 1073741824L;
	bytesSinceKeyExchange = 0L;
	logDebug = false;
	puttyCompatible = true;
	openSshCompatible = true;
	keyExchangeAlgorithms = ReQ.khx;
	hostKeyAlgorithms = ReQ.kib;
	encryptionAlgorithms = ReQ.khy;
	macAlgorithms = ReQ.kia;
	compressionAlgorithms = ReQ.khz;
	kdw = "ssh-rsa,rsa-sha2-256,rsa-sha2-512,ssh-dss,ecdsa-sha2-nistp256,ecdsa-sha2-nistp384,ecdsa-sha2-nistp521,ssh-ed25519";
	certificate = null;
	kbp = null;
	kbq = null;
	kbr = null;
	kbs = null;
	kbt = null;
	kbu = null;
	kbv = null;
	MI = 0;
	MN = 1024;
	Mk = 8192;
	kbw = false;
	kbx = null;
	kby = null;
	kbz = null;
	kca = "";
	kcb = "";
	kcc = null;
	kcd = null;
	kce = null;
	sending = false;
	waitingForPacket = false;
	kcg = false;
	kch = null;
	kci = null;
	kcj = null;
	kck = null;
	kcl = null;
	kcm = null;
	this.Q= null;
	kcn = null;
	kco = null;
	kcp = null;
	kcq = null;
	kct = RHH.kzw;
	kcu = RHH.kzw;
	V = null;
	kcr = null;
	kcv = null;
	encryptor = null;
	encryptBlockSize = 0;
	decryptor = null;
	decryptBlockSize = 0;
	inBuffer = new byte[BufferSize];
	processState = 0;
	inPacketLength = 0;
	inRead = 0;
	inDecrypted = 0;
	outMac = null;
	inMac = null;
	outEncryptThenMac = false;
	inEncryptThenMac = false;
	outMacLength = 0;
	inMacLength = 0;
	inMacBuffer = RHH.kzw;
	inMacIndex = 0;
	outSequence = 0;
	inSequence = 0;
	compressor = null;
	compressBuffer = RHH.kzw;
	compressHeaderWritten = false;
	decompressor = null;
	decompressBuffer = RHH.kzw;
	decompressHeaderRead = false;
	expectRawSignature = false;
	bugCompatibleHmac = false;
	kdl = false;
	sendEofBeforeClose = true;
	ignoreInvalidPackets = false;
	D(false);
	hp(BufferSize);
	dA(false);
	hW(true);
	kO(60);
	kdp = 0L;
	keepAliveInterval = 0;
	keepAliveCountMax = 5;
	UL = 0;
	keepAliveInProgress = false;
	maxChannelCount = 1024;
	defaultChannelIdleTimeout = 0;
	logLevel = 1;
	kdm = false;
	}
	public int I() {
	return keepAliveInterval;
	}
	public int g() {
	return keepAliveCountMax;
	}
	public string s() {
	return Bu();
	}
	public int X() {
	return Be();
	}
	public override int ty() {
	return logLevel;
	}
	public bool D() {
	return logChannelData;
	}
	public bool T() {
	return logSftpFileData;
	}
	/// <summary>
	/// The string getters join the current lists with commas, the inverse of the string setters
	/// below, which split on commas.
	/// </summary>
	public string J() {
	return RHz.Iu(",", compressionAlgorithms);
	}
	public string n() {
	return RHz.Iu(",", encryptionAlgorithms);
	}
	public string R() {
	return RHz.Iu(",", keyExchangeAlgorithms);
	}
	public string z() {
	return RHz.Iu(",", macAlgorithms);
	}
	public string Qa() {
	return RHz.Iu(",", hostKeyAlgorithms);
	}
	/// <summary>
	/// The array getters return the stored arrays themselves, so writing into one changes what the
	/// next KEXINIT offers.
	/// </summary>
	public string[] QH() {
	return compressionAlgorithms;
	}
	public string[] Qb() {
	return encryptionAlgorithms;
	}
	public string[] QI() {
	return keyExchangeAlgorithms;
	}
	public string[] Qg() {
	return macAlgorithms;
	}
	public string[] Qs() {
	return hostKeyAlgorithms;
	}
	public iTs QX() {
	return certificate;
	}
	public string QD() {
	return kbb;
	}
	public System.Collections.Hashtable QT() {
	return H;
	}
	public int QJ() {
	return maxPacketSize;
	}
	public int Qn() {
	return maxWindowSize;
	}
	public bool QR() {
	return openSshCompatible;
	}
	public bool Qz() {
	return sending;
	}
	public int aE() {
	return maxChannelCount;
	}
	public int aQ() {
	return defaultChannelIdleTimeout;
	}
	public void iC(int value) {
	maxPacketSize = value;
	}
	public void iF(int value) {
	keepAliveInterval = value;
	}
	public void it(int value) {
	keepAliveCountMax = value;
	}
	public void iW(string value) {
	ku(value);
	}
	public void iA(int value) {
	hK(value);
	}
	public override void kr(int value) {
	logLevel = value;
	}
	public void iN(bool value) {
	logChannelData = value;
	}
	public void iy(bool value) {
	logSftpFileData = value;
	}
	/// <summary>
	/// Each string setter splits on commas and forwards to its array setter, so both paths go
	/// through the same ReQ filter.
	/// </summary>
	public void ir(string value) {
	iS(RHz.NB(value, ",", true));
	}
	public void iO(string value) {
	im(RHz.NB(value, ",", true));
	}
	public void iE(string value) {
	iG(RHz.NB(value, ",", true));
	}
	public void iQ(string value) {
	iV(RHz.NB(value, ",", true));
	}
	public void ik(string value) {
	iu(RHz.NB(value, ",", true));
	}
	public void iP(int value) {
	maxChannelCount = value;
	}
	public void id(int value) {
	defaultChannelIdleTimeout = value;
	}
	public void iS(string[] value) {
	compressionAlgorithms = ReQ.mT(value);
	}
	public void im(string[] value) {
	encryptionAlgorithms = ReQ.mp(value);
	}
	public void iG(string[] value) {
	keyExchangeAlgorithms = ReQ.mv(value);
	}
	public void iV(string[] value) {
	macAlgorithms = ReQ.mq(value);
	}
	public void iu(string[] value) {
	hostKeyAlgorithms = ReQ.mY(value);
	}
	public void ix(string value) {
	kdw = value;
	}
	public void ii(bool value) {
	Af = value;
	}
	/// <summary>
	/// A null value is accepted and clears the key; a non-null key failing xl() is rejected with
	/// code 223 before anything is stored.
	/// </summary>
	public void ib(iTs value) {
	if (value != null && !value.xl()) {
		throw new RBi(223, "SSHCert must have a private key.");
	}
	certificate = value;
	}
	public void iH(RCi certificates) {
	extraCertificates = (RCi) certificates.Clone();
	}
	/// <summary>
	/// Validates against the configurable versionPattern (default: the two SSH-2 forms) and throws
	/// 1002 without changing kbb on mismatch.
	/// </summary>
	public void ij(string version) {
	if (!Y(version, versionPattern)) {
		string message = "Unrecognized remote SSH version string format: " + version;
		throw new RBi(1002, message);
	}
	kbb = version;
	}
	public bool aa() {
	return kdl;
	}
	/// <summary>
	/// After the base teardown the whole Reset runs, so negotiated keys, sequence numbers and
	/// channels do not carry over into the next connection.
	/// </summary>
	public override void tC() {
	base.tC();
	Reset();
	}
	/// <summary>
	/// Periodic housekeeping that runs only once key exchange is done (QE) and Ay() holds. It first
	/// sends a keep-alive if one is due, then looks for idle channels. Channels are collected first
	/// and closed afterwards, outside the enumeration over H, and a failure closing one is passed
	/// to GP so the rest still close.
	/// </summary>
	internal override void kk(int value) {
	base.kk(value);
	if (QE() && Ay()) {
		if (I()>0) {
		lock (((RHH) this).r) {
			SendKeepAliveIfDue();
		}
		}
		lock (((RHH) this).r) {
		System.Collections.IEnumerator keys = RBR.K((System.Collections.IDictionary) H);
		RCi expired = new RCi();
		long now = RBH.B();
		while (keys .MoveNext()) {
			ReU channel = (ReU) RBR.K((System.Collections.IDictionary) H, keys.Current);
			// A channel qualifies when T() is positive and its U() deadline is set and past. That
			// deadline is moved forward to now plus T() * base.F whenever data is sent (f) or
			// received (xH case 94), so only channels without traffic expire.
			if (channel != null && channel .T() > 0 && channel .U() > 0L && now > channel .U()) {
			expired .Add(channel);
			}
		}
		for (int index = 0; index<expired .T(); index ++) {
			try {
			bi((ReU) expired .s(index));
			} catch (RBi error) {
			GP(error);
			}
		}
		}
	}
	}
	/// <summary>
	/// Sends a global request (type 80) with the keepalive name. Any packet that comes back resets
	/// UL in xH, so the reply itself is what shows the peer is alive.
	/// </summary>
	public void iZ(bool wantReply) {
	iTz request = bt(80);
	request .Sw("keepalive@openssh.com");
	request .Sy(wantReply);
	bW(request);
	}
	/// <summary>
	/// keepAliveInProgress blocks re-entry while a send is in progress. kdp is set before sending
	/// so a failing send does not retry on the next tick.
	/// </summary>
	private void SendKeepAliveIfDue() {
	if (! keepAliveInProgress && RBH.B()>kdp) {
		kdp = RBH.B() + I()*1000;
		keepAliveInProgress = true;
		UL ++;
		try {
		// UL is raised before this test. With the limit at 5, the first five due keep-alives go
		// out, and on the sixth with no incoming packet in between, UL is 6 and the connection is
		// dropped with 1039.
		if (g() > 0 && UL > g()) {
			FG(1039, "SSH keep alive limit reached.");
			L(false, false);
		} else {
			iZ(true);
		}
		} catch (System.Exception error) {
		// Any failure, including from iZ, is reported through FG with its code and message instead
		// of being thrown out of the timer path.
		FG(RBi.T(error), RBi.U(error));
		} finally {
		keepAliveInProgress = false;
		}
	}
	}
	/// <summary>
	/// Dispatches one named setting. In each branch, when setting.T() is true the current value is
	/// returned as text; otherwise the new value is applied and the method falls through to return
	/// "". Names not listed here go to the base class.
	/// </summary>
	protected internal override string QZ(RHB setting) {
	if (setting.w("X")) {
		if (setting.T()) {
		return ag();
		} else {
		bO(setting.w());
		}
	} else if (setting.w("SendLocalKeysAfterRemoteKeys")) {
		if (setting .T()) {
		return aX() .ToString() ?? "";
		} else {
		bQ(setting.U());
		}
	} else if (setting .w("FailOnBadSSHVersion")) {
		if (setting.T()) {
		return A .ToString() ?? "";
		} else {
		A = setting .U();
		}
	} else if (setting .w("SSHVersion")) {
		if (setting .T()) {
		return QD();
		} else {
		ij(setting .w());
		}
	} else if (setting .w("KeyRenegotiationThreshold")) {
		if (setting .T()) {
		return am() .ToString() ?? "";
		} else {
		bk(setting .Y());
		}
	} else if (setting .w("MaxWindowSize")) {
		if (setting .T()) {
		return maxWindowSize .ToString() ?? "";
		} else {
		maxWindowSize = setting .D();
		}
	} else if (setting .w("MaxPacketSize")) {
		if (setting .T()) {
		return maxPacketSize.ToString() ?? "";
		} else {
		maxPacketSize = setting .D();
		}
	} else if (setting .w("SSHKeyRenegotiate") && setting .T()) {
		aD();
	} else if (setting .w("SSHEncryptionAlgorithms")) {
		if (setting.T()) {
		return n();
		} else {
		iO(setting.w());
		}
	} else if (setting .w("SSHMacAlgorithms")) {
		if (setting .T()) {
		return z();
		} else {
		iQ(setting .w());
		}
	} else if (setting .w("SSHCompressionAlgorithms")) {
		if (setting .T()) {
		return J();
		} else {
		ir(setting .w());
		}
	} else if (setting .w("SSHKeyExchangeAlgorithms")) {
		if (setting .T()) {
		return R();
		} else {
		iE(setting .w());
		}
	} else if (setting .w("SSHPublicKeyAlgorithms")) {
		if (setting .T()) {
		return Qa();
		} else {
		ik(setting .w());
		}
	} else if (setting .w("PuttyCompatible")) {
		if (setting .T()) {
		return puttyCompatible .ToString() ?? "";
		} else {
		puttyCompatible = setting .U();
		}
	} else if (setting .w("OpenSSHCompatible")) {
		if (setting .T()) {
		return openSshCompatible .ToString() ?? "";
		} else {
		openSshCompatible = setting .U();
		}
	} else if (setting .w("LogSSHPackets")) {
		if (setting .T()) {
		// Reading reports whether logLevel is above 1. Writing true sets level 3; writing false
		// caps the level at 1, so 3 becomes 1 and 0 stays 0.
		return (logLevel > 1) .ToString() ?? "";
		} else {
		if (setting .U()) {
			logLevel = 3;
		} else {
			logLevel = (logLevel < 1) ? logLevel : 1;
		}
		}
	} else if (setting .w("LogSSHPacketsBytes")) {
		// Same pattern with a cap of 2: false turns level 3 into 2 and leaves 1 unchanged. True
		// again selects 3.
		if (setting .T()) {
		return (logLevel > 2) .ToString() ?? "";
		} else {
		if (setting .U()) {
			logLevel = 3;
		} else {
			logLevel = (logLevel < 2) ? logLevel : 2;
		}
		}
	} else if (setting .w("LogSFTPPackets")) {
		if (setting .T()) {
		return (logLevel > 1) .ToString() ?? "";
		} else {
		if (setting .U()) {
			logLevel = 3;
		} else {
			logLevel = (logLevel < 1) ? logLevel : 1;
		}
		}
	} else if (setting .w("LogSFTPFileData")) {
		if (setting .T()) {
		return logSftpFileData .ToString() ?? "";
		} else {
		logSftpFileData = setting .U();
		}
	} else if (setting .w("LogDebug")) {
		if (setting .T()) {
		return logDebug .ToString() ?? "";
		} else {
		logDebug = setting .U();
		}
	} else if (setting .w("ExpectRawSignature")) {
		if (setting .T()) {
		return expectRawSignature .ToString() ?? "";
		} else {
		expectRawSignature = setting .U();
		}
	} else if (setting .w("UseBugCompatibleHMAC")) {
		if (setting .T()) {
		return bugCompatibleHmac .ToString() ?? "";
		} else {
		bugCompatibleHmac = setting .U();
		}
	} else if (setting .w("SSHHostIP") && setting .T()) {
		return Bn();
	} else if (setting .w("SendEOFBeforeCloseChannel")) {
		if (setting .T()) {
		return sendEofBeforeClose .ToString() ?? "";
		} else {
		sendEofBeforeClose = setting .U();
		}
	} else if (setting .w("IgnoreInvalidPackets")) {
		if (setting .T()) {
		return ignoreInvalidPackets .ToString() ?? "";
		} else {
		ignoreInvalidPackets = setting .U();
		}
	} else if (setting .w("SSHKeepAliveInterval")) {
		if (setting .T()) {
		return keepAliveInterval .ToString() ?? "";
		} else {
		keepAliveInterval = setting .D();
		}
	} else if (setting .w("SSHKeepAliveCountMax")) {
		if (setting .T()) {
		return keepAliveCountMax .ToString() ?? "";
		} else {
		keepAliveCountMax = setting .D();
		}
	} else if (setting .w("MaxChannelCount")) {
		if (setting .T()) {
		return maxChannelCount .ToString() ?? "";
		} else {
		maxChannelCount = setting .D();
		}
	} else if (setting .w("DefaultChannelIdleTimeout")) {
		if (setting .T()) {
		return defaultChannelIdleTimeout .ToString() ?? "";
		} else {
		defaultChannelIdleTimeout = setting .D();
		}
	} else if (setting .w("LogLevel")) {
		if (setting .T()) {
		return logLevel .ToString() ?? "";
		} else {
		logLevel = setting .D();
		}
	} else if (setting .w("AcceptData") && !RHz.Lx(setting .R())) {
		if (setting .T()) {
		return bu(setting .R()) .mW() .ToString() ?? "";
		} else {
		bu(setting .R()) .q(setting .U());
		}
	} else if (setting .w("SSHVersionPattern")) {
		if (setting .T()) {
		return versionPattern;
		} else {
		versionPattern = setting .e();
		}
	} else if (setting .w("UseFIPSCompliantAPI")) {
		if (setting .T()) {
		return RHH.lak .ToString() ?? "";
		} else {
		base.QZ(setting);
		if (RHH.lak) {
			keyExchangeAlgorithms = ReQ.ms(keyExchangeAlgorithms);
			hostKeyAlgorithms = ReQ.mY(hostKeyAlgorithms);
			encryptionAlgorithms = ReQ.mp(encryptionAlgorithms);
			macAlgorithms = ReQ.mq(macAlgorithms);
		}
		}
	} else {
		return base.QZ(setting);
	}
	return "";
	}
	/// <summary>
	/// Chooses the blocking path (f → Ol, which waits for window) when tO() is positive and the
	/// non-blocking path (o → w, which throws code 135 instead of waiting) otherwise.
	/// </summary>
	public void a(string channelId, byte[] data) {
	ReU channel = bu(channelId);
	if (tO() > 0) {
		f(channel, data);
	} else {
		o(channel, data);
	}
	}
	public void bl(string channelId) {
	bi(bu(channelId));
	}
	public bool Y(byte[] publicKey, byte[] signature, byte[] data) {
	return s(publicKey, "", signature, data);
	}
	public byte[] I(byte[] data, string format) {
	return ReH.h(data, format);
	}
	public string T(byte[] data, string format) {
	return ReH.e(data, format);
	}
	public byte[] h(byte[] data, string format, string option) {
	return ReH.L(data, format, option);
	}
	public string bC(byte[] data) {
	return ReH.U(data);
	}
	public byte[] bF(string text) {
	return ReH.T(text);
	}
	/// <summary>
	/// Sends a raw message of the given type. For a non-empty channelId the channel's mE() value
	/// goes in front of the payload; an unknown id makes bu throw 1021 before anything is sent.
	/// </summary>
	public void U(string channelId, int messageType, byte[] payload) {
	iTz packet = bt((byte) messageType);
	if (!channelId.Equals("")) {
		ReU channel = bu(channelId);
		packet .SF(channel.mE());
	}
	packet .Sa(payload);
	bW(packet);
	}
	/// <summary>
	/// When the remote window is not positive, or earlier data is still buffered in v(), the whole
	/// block is appended to the buffer so bytes stay in order. Otherwise the part I() allows is
	/// sent now and the rest buffered; FlushChannelBuffer sends the buffer on the next window
	/// adjust.
	/// </summary>
	public void D(string channelId, byte[] data) {
	ReU channel = bu(channelId);
	if (channel .mb()<=0L || channel.v() .Length != 0) {
		channel .I(data, 0, data.Length);
	} else {
		int sent = channel .I(data.Length, maxPacketSize);
		f(channel, data, 0, sent);
		if (sent<data.Length) {
		channel .o(data, sent, data.Length-sent);
		}
	}
	}
	/// <summary>
	/// g reads the payload from offset 5 of packets built here, and DescribePacket skips five bytes
	/// for outgoing packets, leaving room for the length and padding-length fields g writes.
	/// </summary>
	public static iTz bt(byte messageType) {
	return ReH.p(messageType);
	}
	/// <summary>
	/// Hook run once at the end of construction, after Reset; empty here.
	/// </summary>
	protected internal virtual void QP() {
	}
	protected internal void bW(iTz packet) {
	X(packet, false);
	}
	/// <summary>
	/// ignoreKeyExchange lets key exchange messages themselves bypass the wait in g. Without it, aI
	/// would wait for an exchange that cannot start until its own KEXINIT is sent.
	/// </summary>
	protected internal void X(iTz packet, bool ignoreKeyExchange) {
	g(packet, ignoreKeyExchange, false);
	}
	/// <summary>
	/// Established means MP has reached 4, set only by the NEWKEYS handler in xH.
	/// </summary>
	protected internal virtual bool QE() {
	return MP == 4;
	}
	/// <summary>
	/// Sends one packet. Under the monitor it waits for any other sender and, unless
	/// ignoreKeyExchange, for an established exchange with no threshold re-exchange pending;
	/// nonBlocking turns that wait into code vU. It then flushes leftover output and optionally
	/// compresses the payload. Next it pads and frames the packet in one of three layouts (AEAD,
	/// encrypt-then-MAC, MAC-then-encrypt) and writes it. The sequence number and byte count
	/// advance last, back under the monitor.
	/// </summary>
	protected internal void g(iTz packet, bool ignoreKeyExchange, bool nonBlocking) {
	byte[] output;
	int length, totalLength, paddingLength;
	lock (((RHH) this).r) {
		while (sending) {
		p();
		}
		if (! ignoreKeyExchange) {
		while (! QE() || kdl) {
			if (nonBlocking) {
			throw new RBi(vU, "would block, reason: key reExchange");
			}
			p();
		}
		}
		// From here until the write finishes this thread alone owns the encryptor, MAC and
		// sequence number; every exit path below clears sending again.
		sending = true;
	}
	try {
		// Bytes left from an earlier blocked write go first; a packet written before them would
		// break the peer's sequence and cipher stream.
		FlushPendingOutput(nonBlocking);
	} catch (RBi error) {
		sending = false;
		throw error;
	}
	LogPacket(packet, true);
	output = null;
	// length counts the five header bytes plus the payload; the layouts below depend on that,
	// since total = 4 + 1 + (length - 5) + padding.
	length = packet.B();
	totalLength = 0;
	paddingLength = 0;
	try {
		if (compressor != null) {
		int compressed = 0;
		// The two header bytes go out once per outgoing compression stream, not per packet,
		// because the compressor state carries across packets.
		if (! compressHeaderWritten) {
			RBH.Y(ZlibHeader, 0, compressBuffer, 0, ZlibHeader.Length);
			compressed += ZlibHeader.Length;
			compressHeaderWritten = true;
		}
		byte[] source = packet.q();
		// Compresses the payload in pieces of at most 65530 bytes after the five header bytes; a
		// 100000-byte payload goes in as 65530 and then 34470. compressBuffer grows by BufferSize
		// whenever it is completely full, so output of any size fits.
		int offset = 5;
		int chunk = 0;
		while (offset<length) {
			compressor .kP();
			chunk = length-offset<65530 ? length-offset : 65530;
			compressor .I(source, offset, chunk);
			do {
			if (compressBuffer.Length == compressed) {
				byte[] larger = new byte[compressed+BufferSize];
				RBH.Y(compressBuffer, 0, larger, 0, compressed);
				compressBuffer = larger;
			}
			compressor .h();
			compressed += compressor .Qm(compressBuffer, compressed, compressBuffer.Length-compressed);
			} while (!compressor .q());
			compressed += compressor .M(compressBuffer, compressed, compressBuffer.Length-compressed);
			offset += chunk;
		}
		// From here the compressed bytes stand in for the payload, and the padding is computed
		// from this new length.
		length = 5 + compressed;
		}
		if (IsAeadEncryptor()) {
		// The final 16 bytes hold the AEAD tag. The length field written next excludes both itself
		// and the tag, and the padding is whatever remains after header, payload and tag.
		totalLength = 4 + RHz.Ix(System.Math.Max(length+4, 16), encryptBlockSize) + 16;
		paddingLength = totalLength-length-16;
		output = new byte[totalLength];
		RHz.X(totalLength-4-16, output, 0, 4);
		output[4] = (byte) paddingLength;
		if (compressor != null) {
			RBH.Y(compressBuffer, 0, output, 5, length-5);
		} else {
			packet.J(5, length-5, output, 5);
		}
		Yx.B(output, totalLength-paddingLength-16, paddingLength);
		((Ree) encryptor) .c(Q, output, 0, output.Length, output, 0);
		} else {
		// Under encrypt-then-MAC the 4-byte length field is not encrypted, so only the part after
		// it is sized with the cipher block; otherwise the whole packet including the length field
		// is, with at least 16 bytes going in.
		if (outEncryptThenMac) {
			totalLength = RHz.Ix(System.Math.Max(length-4+4, 12), encryptBlockSize) + 4;
		} else {
			totalLength = RHz.Ix(System.Math.Max(length+4, 16), encryptBlockSize);
		}
		paddingLength = totalLength-length;
		// The MAC, when present, is placed right after the padded packet; outMacLength is 0 when
		// there is none.
		output = new byte[totalLength+outMacLength];
		RHz.X(totalLength-4, output, 0, 4);
		output[4] = (byte) paddingLength;
		if (compressor != null) {
			RBH.Y(compressBuffer, 0, output, 5, length-5);
		} else {
			packet.J(5, length-5, output, 5);
		}
		Yx.B(output, totalLength-paddingLength, paddingLength);
		// Encrypt-then-MAC: everything after the length field is encrypted first, so the MAC below
		// covers ciphertext.
		if (encryptor != null && outEncryptThenMac) {
			this.M(encryptor, Q, output, 4, totalLength-4, output, 4);
		}
		// The MAC input is the 4-byte sequence number followed by the packet as it stands, and
		// only the first outMacLength bytes of the result are kept (12 for a "-96" MAC).
		if (outMac != null) {
			outMac .Initialize();
			byte[] sequence = RHz.HZ(outSequence);
			outMac .TransformBlock(sequence, 0, sequence .Length, sequence, 0);
			outMac .TransformBlock(output, 0, totalLength, output, 0);
			outMac .TransformFinalBlock(new byte[0], 0, 0);
			RBH.Y(Yx.jk(outMac), 0, output, totalLength, outMacLength);
		}
		// MAC-then-encrypt: the MAC was taken over plaintext and the whole packet, length field
		// included, is encrypted now; the MAC bytes after totalLength stay in clear.
		if (encryptor != null && !outEncryptThenMac) {
			this.M(encryptor, Q, output, 0, totalLength, output, 0);
		}
		}
	} catch (System.Exception error) {
		string message = "Error encrypting packet: " + RBi.U(error);
		try {
		L(false, false);
		} finally {
		lock (((RHH) this).r) {
			sending = false;
			RBR.s(((RHH) this).r);
		}
		}
		throw new RBi(error, 1014, message);
	}
	lock (((RHH) this).r) {
		RBi blocked = null;
		try {
		if (nonBlocking) {
			s(output, totalLength+outMacLength);
		} else {
			I(output, 0, totalLength+outMacLength, 1);
		}
		} catch (System.Exception error) {
		// Code 135 means the write could not finish now. s has already moved the unwritten tail
		// into pendingOutput, so the packet still counts as sent: the sequence number advances
		// before the error is rethrown.
		if (error is RBi && ((RBi) error) .U() == 135) {
			blocked = (RBi) error;
		} else {
			try {
			L(false, false);
			} finally {
			sending = false;
			}
			string message = "Error sending packet: " + RBi.U(error);
			throw new RBi(error, 1000, message);
		}
		}
		outSequence ++;
		sending = false;
		// Only traffic after an established exchange counts toward renegotiationThreshold; the
		// counter itself is only checked in GW.
		if (MP == 4) {
		bytesSinceKeyExchange += totalLength;
		}
		if (blocked != null) {
		throw blocked;
		}
		RBR.s(((RHH) this).r);
	}
	}
	/// <summary>
	/// Before the base teardown runs, waits until no packet is being sent and no bN call is
	/// waiting. The kcg flag lets a call made while the first one is waiting skip the wait.
	/// </summary>
	internal override void tk() {
	if (! Ay()) {
		return;
	}
	lock (((RHH) this).r) {
		if (! kcg) {
		kcg = true;
		while (sending || waitingForPacket) {
			p();
		}
		}
		base.tk();
		kcg = false;
		RBR.s(((RHH) this).r);
	}
	}
	/// <summary>
	/// Keeps calling p() while the queue is empty and gives up with 1001 once Ay() reports the
	/// connection gone. The head packet is removed in a finally block right after it is read.
	/// </summary>
	protected internal iTz al() {
	lock (((RHH) this).r) {
		while (packetQueue .T() == 0) {
		p();
		if (! Ay()) {
			string message = "Encountered error while waiting for packet: remote end disconnected.";
			throw new RBi(1001, message);
		}
		}
		try {
		return (iTz) packetQueue .v(0);
		} finally {
		packetQueue .ky(0);
		}
	}
	}
	/// <summary>
	/// Builds SSH_MSG_DISCONNECT with the reason code, description and an empty trailing string,
	/// and sends it through the normal path, so it waits for an established exchange like any other
	/// packet.
	/// </summary>
	protected internal void g(int reasonCode, string description) {
	HW("Disconnecting: [" + reasonCode.ToString() + "] " + description);
	iTz packet = bt(1);
	packet .SF(reasonCode);
	packet .Sw(description);
	packet .Sw("");
	bW(packet);
	}
	/// <summary>
	/// Sends the disconnect first and then drops the connection.
	/// </summary>
	protected internal void L(int reasonCode, string description) {
	g(reasonCode, description);
	L(false, false);
	}
	/// <summary>
	/// Wraps a raw public key blob in an iTs of kind 10 and verifies against it; an empty algorithm
	/// disables the algorithm-name check in e.
	/// </summary>
	protected internal bool s(byte[] publicKey, string algorithm, byte[] signature, byte[] data) {
	return e(new iTs(10, publicKey, "", ""), algorithm, signature, data);
	}
	/// <summary>
	/// Verifies a signature over data with the public part of key. Unless expectRawSignature is
	/// set, the blob holds an algorithm name and the signature bytes; a name differing from a
	/// non-empty algorithm throws 1010. The hash is SHA1 unless the algorithm or the curve selects
	/// another, and Yx.B performs the check.
	/// </summary>
	protected internal bool e(iTs key, string algorithm, byte[] signature, byte[] data) {
	iTz reader = new iTz(signature);
	byte[] rawSignature = null;
	if (expectRawSignature) {
		rawSignature = signature;
	} else {
		string found = reader.JJ();
		if (algorithm.Length>0 && !algorithm.Equals(found)) {
		string message = "Cannot verify signature: found public key algorithm \"" + found + "\" while parsing signature blob; expected \"" + algorithm + "\".";
		throw new RBi(1010, message);
		}
		rawSignature = reader.Jh();
	}
	object parameters = h(key, true);
	string hashName = "SHA1";
	if (algorithm.Equals("rsa-sha2-256")) {
		hashName = "SHA256";
	} else if (algorithm.Equals("rsa-sha2-512")) {
		hashName = "SHA512";
	}
	// For curve keys, vt 0, 1 and 2 pick SHA256, SHA384 and SHA512 and override the RSA-based
	// choice above.
	if (parameters is talvoria.YY) {
		YY curve = (YY) parameters;
		if (curve.vt == 0) {
		hashName = "SHA256";
		} else if (curve.vt == 1) {
		hashName = "SHA384";
		} else if (curve.vt == 2) {
		hashName = "SHA512";
		}
		// When curve.T() holds (the same test bm uses to encode ssh-ed25519/ssh-ed448 keys),
		// hashName is null and the signature is used unchanged. Otherwise the blob is the two
		// ECDSA integers (r, then s); each goes through YY.I with curve.D() and the two results
		// are concatenated into the form the checker takes.
		if (curve.T()) {
		hashName = null;
		} else {
		iTz parts = new iTz(rawSignature);
		RBV buffer = new RBV();
		buffer .U(talvoria.YY.I(parts.Jh(), curve.D()));
		buffer .U(talvoria.YY.I(parts.Jh(), curve.D()));
		rawSignature = buffer.h();
		}
	}
	return Yx.B(parameters, rawSignature, data, hashName);
	}
	/// <summary>
	/// Removes at most one leading zero byte from Ah(), so a value whose bytes start 00 C9 becomes
	/// C9. The .NET RSAParameters and DSAParameters fields take unsigned big-endian bytes. A null
	/// value gives null.
	/// </summary>
	private static byte[] ToUnsignedBytes(isV value) {
	if (value == null) {
		return null;
	}
	byte[] bytes = value.Ah();
	if (bytes[0] == 0) {
		bytes = RHz.D(bytes, 1, bytes.Length-1);
	}
	return bytes;
	}
	/// <summary>
	/// Converts a key into .NET parameters by qv(): 1 gives RSAParameters, 3 and 4 go to iTi.h and
	/// iTi.K (the curve types), and anything else gives DSAParameters. publicOnly skips the private
	/// half. The result is null when neither half is present.
	/// </summary>
	public static object h(iTs key, bool publicOnly) {
	if (key.qv() == 1) {
		iiG privateKey = null;
		if (! publicOnly) {
		privateKey = (iiG) key.qs();
		}
		iiR publicKey = (iiR) key.qU();
		if (privateKey == null && publicKey == null) {
		return null;
		}
		System.Security.Cryptography.RSAParameters rsa = new System.Security.Cryptography.RSAParameters();
		if (publicKey != null) {
		rsa .Modulus = ToUnsignedBytes(publicKey.Fr());
		rsa .Exponent = ToUnsignedBytes(publicKey.FO());
		}
		if (privateKey != null) {
		// When both halves exist, the private modulus overwrites the public one. The public
		// exponent and CRT values are filled from the private key only when it is an iiT.
		rsa .Modulus = ToUnsignedBytes(privateKey.Fr());
		rsa .D = ToUnsignedBytes(privateKey.FE());
		if (privateKey is iiT) {
			iiT fullKey = (iiT) privateKey;
			rsa .Exponent = ToUnsignedBytes(fullKey.FQ());
			rsa .P = ToUnsignedBytes(fullKey.Fk());
			rsa .Q = ToUnsignedBytes(fullKey.FP());
			rsa .DP = ToUnsignedBytes(fullKey.Fd());
			rsa .DQ = ToUnsignedBytes(fullKey.FS());
			rsa .InverseQ = ToUnsignedBytes(fullKey.Fm());
		}
		}
		return rsa;
	} else if (key.qv() == 3) {
		iiA ecPrivate = null;
		if (! publicOnly) {
		ecPrivate = (iiA) key.qs();
		}
		iil ecPublic = (iil) key.qU();
		if (ecPrivate == null && ecPublic == null) {
		return null;
		}
		return iTi.h(ecPrivate, ecPublic);
	} else if (key.qv() == 4) {
		iTY edPrivate = null;
		if (! publicOnly) {
		edPrivate = (iTY) key.qs();
		}
		iTj edPublic = (iTj) key.qU();
		if (edPrivate == null && edPublic == null) {
		return null;
		}
		return iTi.K(edPrivate, edPublic);
	} else {
		iiw dsaPrivate = null;
		if (! publicOnly) {
		dsaPrivate = (iiw) key.qs();
		}
		iiP dsaPublic = (iiP) key.qU();
		if (dsaPrivate == null && dsaPublic == null) {
		return null;
		}
		System.Security.Cryptography.DSAParameters dsa = new System.Security.Cryptography.DSAParameters();
		iif domain = null;
		// DSA domain parameters come from the public key when present and fall back to the private
		// key's.
		if (dsaPublic != null) {
		dsa .Y = ToUnsignedBytes(dsaPublic.Fb());
		domain = dsaPublic.Fx();
		}
		if (dsaPrivate != null) {
		dsa .X = ToUnsignedBytes(dsaPrivate.Fi());
		if (dsaPublic == null) {
			domain = dsaPrivate.Fx();
		}
		}
		if (domain != null) {
		dsa .P = ToUnsignedBytes(domain.FG());
		dsa .G = ToUnsignedBytes(domain.Fu());
		dsa .Q = ToUnsignedBytes(domain.FV());
		}
		return dsa;
	}
	}
	/// <summary>
	/// Signs data with certificate and appends the result to packet: first a length covering both
	/// fields plus 8 bytes for their two length prefixes, then the key type name, then the
	/// signature bytes. Certificate algorithm names are reduced to the plain RSA names, and the
	/// rsa-sha2 variants also pick the matching hash. Curve keys pick their hash from vt as in
	/// verification. A YV failure becomes 1013.
	/// </summary>
	protected internal void e(iTz packet, byte[] data, string algorithm) {
	try {
		byte[] signature = null;
		object parameters = null;
		string hashName = "SHA1";
		parameters = h(certificate, false);
		if (parameters is talvoria.YY) {
		YY curve = (YY) parameters;
		if (curve.vt == 0) {
			hashName = "SHA256";
		} else if (curve.vt == 1) {
			hashName = "SHA384";
		} else if (curve.vt == 2) {
			hashName = "SHA512";
		} else if (curve.T()) {
			hashName = null;
		}
		}
		if (algorithm.Equals("ssh-rsa-cert-v01@openssh.com")) {
		algorithm = "ssh-rsa";
		} else if (algorithm.Equals("rsa-sha2-256-cert-v01@openssh.com") || algorithm.Equals("rsa-sha2-256")) {
		hashName = "SHA256";
		algorithm = "rsa-sha2-256";
		} else if (algorithm.Equals("rsa-sha2-512-cert-v01@openssh.com") || algorithm.Equals("rsa-sha2-512")) {
		hashName = "SHA512";
		algorithm = "rsa-sha2-512";
		}
		signature = Yx.o(parameters, data, hashName);
		// ECDSA results come back as r and s back to back; a 64-byte result is split into two
		// 32-byte halves, each encoded as an SSH integer, as the SSH signature format requires.
		if (parameters is talvoria.YY && ! ((YY) parameters) .T()) {
		iTz writer = new iTz();
		int half = signature.Length/2;
		writer .SQ(Yx.jm(RHz.D(signature, 0, half)));
		writer .SQ(Yx.jm(RHz.D(signature, half, half)));
		signature = writer.K();
		}
		// RSA and DSA use the algorithm name when the RHz.Lx check on it fails and fall back to
		// "ssh-rsa" or "ssh-dss" otherwise. Curve keys always name their curve type from vt.
		string keyType = "";
		if (parameters is System.Security.Cryptography.RSAParameters) {
		if (! RHz.Lx(algorithm)) {
			keyType = algorithm;
		} else {
			keyType = "ssh-rsa";
		}
		} else if (parameters is talvoria.YY) {
		YY curve = (YY) parameters;
		if (curve.vt == 0) {
			keyType = "ecdsa-sha2-nistp256";
		} else if (curve.vt == 1) {
			keyType = "ecdsa-sha2-nistp384";
		} else if (curve.vt == 2) {
			keyType = "ecdsa-sha2-nistp521";
		} else if (curve.vt == 3) {
			keyType = "ssh-ed25519";
		} else if (curve.vt == 4) {
			keyType = "ssh-ed448";
		}
		} else if (! RHz.Lx(algorithm)) {
		keyType = algorithm;
		} else {
		keyType = "ssh-dss";
		}
		packet .SF(keyType.Length+signature.Length+8);
		packet .Sw(keyType);
		packet .SQ(signature);
	} catch (YV error) {
		string message = "Cannot sign data: " + RBi.U(error);
		throw new RBi(1013, message);
	}
	}
	/// <summary>
	/// Sends one CHANNEL_DATA packet (type 94) and records the amount against the channel through
	/// v(count). The idle deadline is then moved forward when the channel has an idle timeout.
	/// </summary>
	protected internal virtual void f(ReU channel, byte[] data, int offset, int count) {
	iTz packet = bt(94);
	packet .SF(channel.mE());
	packet .R(data, offset, count);
	bW(packet);
	channel .v(count);
	if (channel .T() > 0) {
		channel .Y(RBH.B() + channel.T()*base.F);
	}
	}
	/// <summary>
	/// Blocking send: before each chunk it calls p() until the channel's mb() is no longer zero. It
	/// fails with 1001 if the connection drops or mx() reports the channel gone. Each chunk is
	/// sized by channel.I from what is left and maxPacketSize, and is sent under the monitor.
	/// </summary>
	protected internal virtual void Ol(ReU channel, byte[] data, int offset, int count) {
	int sent = 0, chunk = 0;
	while (sent<count) {
		while (channel .mb() == 0L) {
		p();
		if (! Ay() || channel .mx()) {
			string message = "Cannot send channel data: remote end disconnected before adjusting window.";
			throw new RBi(1001, message);
		}
		}
		lock (((RHH) this).r) {
		chunk = channel .I(count-sent, maxPacketSize);
		f(channel, data, offset+sent, chunk);
		sent += chunk;
		}
	}
	}
	/// <summary>
	/// Blocking counterpart of o; both send the whole array.
	/// </summary>
	protected internal void f(ReU channel, byte[] data) {
	Ol(channel, data, 0, data .Length);
	}
	protected internal void o(ReU channel, byte[] data) {
	w(channel, data, 0, data.Length);
	}
	/// <summary>
	/// Non-blocking send that restarts its progress counter (ml) at 0 and sends chunks until count
	/// bytes have gone. When it cannot go on it sets a flag in mr() and throws 135: 1 for a zero
	/// remote window, 2 for key exchange in progress, 4 for a socket write that would block. VH
	/// clears bit 1, Hl(2) clears bit 2 and Hl(1) clears bit 4, and each then calls il for channels
	/// whose mv() holds.
	/// </summary>
	protected internal void w(ReU channel, byte[] data, int offset, int count) {
	channel .e(0);
	if (! channel.mv()) {
		throw new RBi(135, "The channel is blocked. Please try to send later.");
	}
	while (channel.ml()<count) {
		if (! QE()) {
		channel .M(channel.mr() | 2);
		throw new RBi(135, "The channel key-reexchange is started. Please try to send later.");
		}
		if (channel .mb() == 0L) {
		channel .M(channel.mr() | 1);
		throw new RBi(135, "The channel's remote window is 0. Please try to send later.");
		}
		int chunk = channel.I(count-channel .ml(), maxPacketSize);
		iTz packet = bt(94);
		packet .SF(channel.mE());
		packet .R(data, offset+channel.ml(), chunk);
		try {
		g(packet, false, true);
		} catch (RBi error) {
		// On 135 the packet's bytes were already queued in pendingOutput, so progress and window
		// are updated before the error is rethrown. The vU and vt codes from g are turned into 135
		// so callers see one would-block code.
		if (error .U() == 135) {
			channel .v(chunk);
			channel .e(channel.ml() + chunk);
			channel .M(channel.mr() | 4);
		} else {
			if (error .U() == vU) {
			channel .M(channel.mr() | 2);
			throw new RBi(135, "Operation would block");
			}
			if (error .U() == vt) {
			channel .M(channel.mr() | 4);
			throw new RBi(135, "Operation would block.");
			}
		}
		throw error;
		}
		channel .v(chunk);
		channel .e(channel.ml() + chunk);
	}
	}
	/// <summary>
	/// Non-blocking write of length bytes. On 135 every channel gets bit 4 and the bytes from Ar()
	/// onward go to pendingOutput, where FlushPendingOutput finds them before the next packet; the
	/// error is rethrown either way.
	/// </summary>
	protected internal void s(byte[] data, int length) {
	try {
		Ek(data, 0, length);
	} catch (RBi error) {
		if (error .U() == 135) {
		System.Collections.IEnumerator keys = RBR.K((System.Collections.IDictionary) H);
		while (keys .MoveNext()) {
			ReU channel = (ReU) RBR.K((System.Collections.IDictionary) H, keys.Current);
			channel .M(channel.mr() | 4);
		}
		pendingOutput .c(data, Ar(), length-Ar());
		}
		throw error;
	}
	}
	/// <summary>
	/// Returns the next packet whose type is in messageTypes; every other packet goes to xH, and
	/// its result is not checked here. An empty list accepts the first packet. waitingForPacket is
	/// cleared in a finally block so tk never waits on an abandoned call.
	/// </summary>
	protected internal iTz bN(byte[] messageTypes) {
	waitingForPacket = true;
	iTz packet = null;
	lock (((RHH) this).r) {
		try {
		while (waitingForPacket) {
			packet = al();
			if (packet != null) {
			// The loop stops at the first matching type because waitingForPacket turns false and
			// ends the for condition.
			for (int index = 0; index<messageTypes.Length && waitingForPacket; index ++) {
				waitingForPacket =! (bH(packet) == messageTypes[index]);
			}
			if (messageTypes.Length == 0) {
				waitingForPacket = false;
			}
			if (waitingForPacket) {
				xH(packet);
			}
			}
		}
		} finally {
		waitingForPacket = false;
		RBR.s(((RHH) this).r);
		}
	}
	return packet;
	}
	protected internal iTz by(byte messageType) {
	return bN(new byte[] {messageType});
	}
	protected internal iTz c(iTz packet, byte messageType) {
	return p(packet, new byte[] {messageType});
	}
	/// <summary>
	/// Holds the monitor across sending the request and waiting for its reply.
	/// </summary>
	protected internal iTz p(iTz packet, byte[] messageTypes) {
	lock (((RHH) this).r) {
		bW(packet);
		return bN(messageTypes);
	}
	}
	/// <summary>
	/// Starts a new session. Algorithm lists are re-filtered (the key exchange list through ReQ.ms
	/// under RHH.lak, otherwise ReQ.mv). Crypto state goes back to plaintext with block size 8, and
	/// the exchange values, channel table and queue are cleared. Then come tE, the version exchange
	/// (ab) and a full key exchange (aD), in that order.
	/// </summary>
	protected internal virtual void Qr() {
	kdm = false;
	if (RHH.lak) {
		keyExchangeAlgorithms = ReQ.ms(keyExchangeAlgorithms);
	} else {
		keyExchangeAlgorithms = ReQ.mv(keyExchangeAlgorithms);
	}
	hostKeyAlgorithms = ReQ.mY(hostKeyAlgorithms);
	encryptionAlgorithms = ReQ.mp(encryptionAlgorithms);
	macAlgorithms = ReQ.mq(macAlgorithms);
	compressionAlgorithms = ReQ.mT(compressionAlgorithms);
	outSequence = 0;
	inSequence = 0;
	encryptor = null;
	decryptor = null;
	outMac = null;
	inMac = null;
	inEncryptThenMac = false;
	outEncryptThenMac = false;
	outMacLength = 0;
	inMacLength = 0;
	inMacIndex = 0;
	compressBuffer = RHH.kzw;
	decompressBuffer = RHH.kzw;
	inMacBuffer = RHH.kzw;
	compressor = null;
	decompressor = null;
	compressHeaderWritten = false;
	decompressHeaderRead = false;
	processState = 0;
	inPacketLength = 0;
	inRead = 0;
	inDecrypted = 0;
	// Block size 8 is used for framing until NEWKEYS installs real ciphers.
	encryptBlockSize = 8;
	decryptBlockSize = 8;
	kbp = null;
	kbq = null;
	kbr = null;
	kbt = null;
	kbu = null;
	kbs = null;
	kbx = null;
	kby = null;
	kbz = null;
	kca = "";
	kcb = "";
	kcc = null;
	kcd = null;
	kce = null;
	Me = 0;
	H .Clear();
	packetQueue .Clear();
	kdv = "";
	kdx = false;
	tE();
	ab();
	aD();
	}
	/// <summary>
	/// Sends the local version and reads lines of at most 1024 characters until one starts with
	/// "SSH-" or 65536 characters have been read. Earlier lines are kept in received, joined with
	/// RHH.d, and passed to xV together with the version line. The Jq and hs calls bracket this
	/// exchange.
	/// </summary>
	protected internal void ab() {
	xG(kbb);
	HW("Sending local version: \"" + kbb + "\".");
	hl(kbb);
	hs(RHH.laf);
	Jq(true);
	string line = null;
	string received = "";
	while (true) {
		line = hT(1024);
		received += line;
		if (line .StartsWith("SSH-", System.StringComparison.Ordinal) || received.Length >= BufferSize) {
		break;
		}
		received += RHH.d;
	}
	// Only the last line read is checked. With FailOnBadSSHVersion off, a mismatch is reported via
	// GP and processing continues.
	if (! Y(line, versionPattern)) {
		string message = "Unrecognized remote SSH version string format: " + line;
		RBi error = new RBi(1002, message);
		if (A) {
		throw error;
		}
		GP(error);
	}
	HW("Read remote version string: \"" + line + "\".");
	xV(received);
	Jq(false);
	hs(RHH.kzw);
	}
	/// <summary>
	/// Builds and sends the local KEXINIT. The 16 bytes after the type are the random cookie, which
	/// xi skips on the peer's packet. The same cipher, MAC and compression lists go in for both
	/// directions, followed by two empty language lists, a false first-packet-follows flag and an
	/// empty reserved field. The payload from offset 5 goes to xu before sending so the subclass
	/// can keep it for the exchange hash.
	/// </summary>
	protected internal void aI() {
	HW("Preparing algorithm negotiation.");
	// "ext-info-c" is added to the offered key exchange names only when base.s() and kdy both
	// hold; it is not part of keyExchangeAlgorithms.
	string keyExchangeList = RHz.wP(keyExchangeAlgorithms, ",") + (base.s() && kdy ? ",ext-info-c" : "");
	iTz packet = bt(20);
	packet .Sh(16);
	packet .Sw(keyExchangeList);
	packet .Sw(RHz.wP(hostKeyAlgorithms, ","));
	packet .Sw(RHz.wP(encryptionAlgorithms, ","));
	packet .Sw(RHz.wP(encryptionAlgorithms, ","));
	packet .Sw(RHz.wP(macAlgorithms, ","));
	packet .Sw(RHz.wP(macAlgorithms, ","));
	packet .Sw(RHz.wP(compressionAlgorithms, ","));
	packet .Sw(RHz.wP(compressionAlgorithms, ","));
	packet .Sw("");
	packet .Sw("");
	packet .Sy(false);
	packet .SQ(RHH.kzw);
	xu(packet.c(5));
	// Resetting MP here is what makes g hold back ordinary traffic until the new exchange reaches
	// 4.
	MP = 0;
	HW("Sending local enabled algorithm list.");
	LogAlgorithms(true, RHz.NB(keyExchangeList, ",", true), hostKeyAlgorithms, encryptionAlgorithms, macAlgorithms, compressionAlgorithms);
	X(packet, true);
	}
	public void br(byte[] value) {
	kce = value;
	}
	public isV au() {
	return kbt;
	}
	public isV aC() {
	return kbu;
	}
	public isV aW() {
	return kbs;
	}
	/// <summary>
	/// Takes the private exponent as hexadecimal text and installs it through bE.
	/// </summary>
	public void bO(string value) {
	bE(new isV(value, 16));
	}
	/// <summary>
	/// Returns the private exponent in hexadecimal, or "" before one exists.
	/// </summary>
	public string ag() {
	if (kbr == null) {
		return "";
	}
	return kbr.BJ(16);
	}
	/// <summary>
	/// Picks the Diffie-Hellman group, generator 2 and hash for the negotiated exchange in E. After
	/// the chosen group it draws a random private exponent of bits/8 bytes, 256 bytes for a
	/// 2048-bit group. YV failures while choosing become 1006.
	/// </summary>
	public void @as() {
	int bits = 0;
	try {
		if (E .Equals(ReQ.D)) {
		kbp = new isV("FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE65381FFFFFFFFFFFFFFFF", 16);
		kbq = new isV("2", 10);
		bits = 1024;
		kbx = Yx.jU("SHA1");
		} else if (E .Equals(ReQ.l)) {
		kbp = new isV("FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3BE39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA051015728E5A8AACAA68FFFFFFFFFFFFFFFF", 16);
		kbq = new isV("2", 10);
		bits = 2048;
		kbx = Yx.jU("SHA1");
		} else if (E .Equals(ReQ.khs)) {
		kbp = new isV("FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3BE39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA051015728E5A8AACAA68FFFFFFFFFFFFFFFF", 16);
		kbq = new isV("2", 10);
		bits = 2048;
		kbx = Yx.jU("SHA256");
		} else if (E .Equals(ReQ.kht)) {
		kbp = new isV("FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3BE39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA051015728E5A8AAAC42DAD33170D04507A33A85521ABDF1CBA64ECFB850458DBEF0A8AEA71575D060C7DB3970F85A6E1E4C7ABF5AE8CDB0933D71E8C94E04A25619DCEE3D2261AD2EE6BF12FFA06D98A0864D87602733EC86A64521F2B18177B200CBBE117577A615D6C770988C0BAD946E208E24FA074E5AB3143DB5BFCE0FD108E4B82D120A92108011A723C12A787E6D788719A10BDBA5B2699C327186AF4E23C1A946834B6150BDA2583E9CA2AD44CE8DBBBC2DB04DE8EF92E8EFC141FBECAA6287C59474E6BC05D99B2964FA090C3A2233BA186515BE7ED1F612970CEE2D7AFB81BDD762170481CD0069127D5B05AA993B4EA988D8FDDC186FFB7DC90A6C08F4DF435C934063199FFFFFFFFFFFFFFFF", 16);
		kbq = new isV("2", 10);
		bits = 4096;
		kbx = Yx.jU("SHA512");
		} else if (E .Equals(ReQ.j)) {
		kbp = new isV("FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3BE39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA051015728E5A8AAAC42DAD33170D04507A33A85521ABDF1CBA64ECFB850458DBEF0A8AEA71575D060C7DB3970F85A6E1E4C7ABF5AE8CDB0933D71E8C94E04A25619DCEE3D2261AD2EE6BF12FFA06D98A0864D87602733EC86A64521F2B18177B200CBBE117577A615D6C770988C0BAD946E208E24FA074E5AB3143DB5BFCE0FD108E4B82D120A92108011A723C12A787E6D788719A10BDBA5B2699C327186AF4E23C1A946834B6150BDA2583E9CA2AD44CE8DBBBC2DB04DE8EF92E8EFC141FBECAA6287C59474E6BC05D99B2964FA090C3A2233BA186515BE7ED1F612970CEE2D7AFB81BDD762170481CD0069127D5B05AA993B4EA988D8FDDC186FFB7DC90A6C08F4DF435C93402849236C3FAB4D27C7026C1D4DCB2602646DEC9751E763DBA37BDF8FF9406AD9E530EE5DB382F413001AEB06A53ED9027D831179727B0865A8918DA3EDBEBCF9B14ED44CE6CBACED4BB1BDB7F1447E6CC254B332051512BD7AF426FB8F401378CD2BF5983CA01C64B92ECF032EA15D1721D03F482D7CE6E74FEF6D55E702F46980C82B5A84031900B1C9E59E7C97FBEC7E8F323A97A7E36CC88BE0F1D45B7FF585AC54BD407B22B4154AACC8F6D7EBF48E1D814CC5ED20F8037E0A79715EEF29BE32806A1D58BB7C5DA76F550AA3D8A1FBFF0EB19CCB1A313D55CDA56C9EC2EF29632387FE8D76E3C0468043E8F663F4860EE12BF2D5B0B7474D6E694F91E6DBE115974A3926F12FEE5E438777CB6A932DF8CD8BEC4D073B931BA3BC832B68D9DD300741FA7BF8AFC47ED2576F6936BA424663AAB639C5AE4F5683423B4742BF1C978238F16CBE39D652DE3FDB8BEFC848AD922222E04A4037C0713EB57A81A23F0C73473FC646CEA306B4BCBC8862F8385DDFA9D4B7FA2C087E879683303ED5BDD3A062B3CF5B3A278A66D2A13F83F44F82DDF310EE074AB6A364597E899A0255DC164F31CC50846851DF9AB48195DED7EA1B1D510BD7EE74D73FAF36BC31ECFA268359046F4EB879F924009438B481C6CD7889A002ED5EE382BC9190DA6FC026E479558E4475677E9AA9E3050E2765694DFC81F56E880B96E7160C980DD98EDD3DFFFFFFFFFFFFFFFFF", 16);
		kbq = new isV("2", 10);
		bits = 8192;
		kbx = Yx.jU("SHA512");
		} else if (E .Equals(ReQ.khu) || E .Equals(ReQ.H)) {
		// For group exchange, the first entry of ReQ.kic at least as large as the requested size
		// MI is chosen. If none is that large, the smallest group is used when MI is below 1024
		// and the largest otherwise. ReQ.kid holds the matching primes and the bit count comes
		// from the chosen prime.
		int groupIndex = -1;
		for (int index = 0; index<ReQ.kic.Length; index ++) {
			if (ReQ.kic[index] >= MI) {
			groupIndex = index;
			break;
			}
		}
		if (groupIndex<0) {
			if (MI<1024) {
			groupIndex = 0;
			} else {
			groupIndex = ReQ.kic.Length-1;
			}
		}
		kbp = new isV(ReQ.kid[groupIndex], 16);
		kbq = new isV("2", 10);
		bits = kbp.AW();
		try {
			if (E .Equals(ReQ.H)) {
			kbx = Yx.jU("SHA256");
			} else {
			kbx = Yx.jU("SHA1");
			}
		} catch (YV hashError) {
			string message = "Cannot set diffie-hellman group: " + RBi.U(hashError);
			throw new RBi(1034, message);
		}
		}
	} catch (YV error) {
		string message = "Cannot generate X: " + RBi.U(error);
		throw new RBi(1006, message);
	}
	// bE also passes the derived public value to the subclass, so every group path ends in xS.
	bE(new isV(1, Yx.je(bits/8)));
	}
	/// <summary>
	/// Stores the exponent and hands kbq.R(kbr, kbp) to the subclass through xS; kbp and kbq must
	/// be set first.
	/// </summary>
	public void bE(isV value) {
	kbr = value;
	xS(kbq.R(kbr, kbp));
	}
	/// <summary>
	/// Parses the peer KEXINIT: the raw payload goes to xx for the exchange hash, then the cookie
	/// is skipped and the eight name lists are read in wire order. Each algorithm is chosen by
	/// Negotiate, which throws 1003 when nothing matches.
	/// </summary>
	protected internal virtual void xi(iTz packet) {
	HW("Reading remote enabled algorithm list.");
	xx(packet.K());
	packet .SV(16);
	string[] keyExchange = RHz.IJ(packet.JJ(), ",");
	string[] hostKeys = RHz.IJ(packet.JJ(), ",");
	string[] encryptionClient = RHz.IJ(packet.JJ(), ",");
	string[] encryptionServer = RHz.IJ(packet.JJ(), ",");
	string[] macClient = RHz.IJ(packet.JJ(), ",");
	string[] macServer = RHz.IJ(packet.JJ(), ",");
	string[] compressionClient = RHz.IJ(packet.JJ(), ",");
	string[] compressionServer = RHz.IJ(packet.JJ(), ",");
	LogAlgorithms(false, keyExchange, hostKeys, encryptionClient, macClient, compressionClient);
	// Records whether the peer offered "ext-info-c".
	kdx = RHz.Iy(keyExchange, "ext-info-c");
	E = Negotiate(keyExchangeAlgorithms, keyExchange, "key exchange");
	kbc = Negotiate(hostKeyAlgorithms, hostKeys, "server host key");
	kch = Negotiate(encryptionAlgorithms, encryptionClient, "client encryption");
	kco = Negotiate(encryptionAlgorithms, encryptionServer, "server encryption");
	// AEAD ciphers carry their own authentication, so no separate MAC is negotiated and the MAC
	// name is set to "none".
	if (IsAeadCipher(kch)) {
		kck = "none";
	} else {
		kck = Negotiate(macAlgorithms, macClient, "client MAC");
	}
	if (IsAeadCipher(kco)) {
		V = "none";
	} else {
		V = Negotiate(macAlgorithms, macServer, "server MAC");
	}
	kcn = Negotiate(compressionAlgorithms, compressionClient, "client compression");
	kcv = Negotiate(compressionAlgorithms, compressionServer, "server compression");
	// The two language lists are read and discarded.
	packet .JJ();
	packet .JJ();
	kbe = false;
	// When the peer says a guessed packet follows, kbe records whether that guess, the peer's
	// first key exchange or host key name, differs from what was negotiated.
	if (packet .f()) {
		if (!RHz.It(E, keyExchange[0]) || !RHz.It(kbc, hostKeys[0])) {
		kbe = true;
		}
	}
	HW("Algorithm negotiation complete.");
	}
	public void bQ(bool value) {
	kbd = value;
	}
	public bool aX() {
	return kbd;
	}
	public void bk(long value) {
	renegotiationThreshold = value;
	}
	public long am() {
	return renegotiationThreshold;
	}
	/// <summary>
	/// Starts a key exchange and blocks until MP reaches 4, calling p() between checks and throwing
	/// 1001 if the connection drops meanwhile. It is used for the first exchange in Qr and for
	/// on-demand rekeying.
	/// </summary>
	protected internal void aD() {
	if (! Ay()) {
		throw new RBi(1001, "Action impossible while not connected.");
	}
	lock (((RHH) this).r) {
		HW("Beginning key exchange.");
		aI();
		dA(true);
		while (MP != 4) {
		if (! Ay()) {
			string message = "Other end disconnected during key negotiation.";
			throw new RBi(1001, message);
		}
		p();
		}
	}
	}
	/// <summary>
	/// Removes anything before the first "SSH-", matched case-insensitively, so "xx SSH-2.0-a"
	/// becomes "SSH-2.0-a". A string starting with it, or without it, is returned unchanged.
	/// </summary>
	private string TrimVersion(string version) {
	int start = version .ToUpper(System.Globalization.CultureInfo.InvariantCulture) .IndexOf("SSH-", System.StringComparison.Ordinal);
	if (start>0) {
		return RHz.IM(version, start);
	}
	return version;
	}
	/// <summary>
	/// Computes the exchange hash on the FIPS path. QS is asked for the shared secret; for
	/// non-curve exchanges a failure there is not fatal. In that case only the secret's length is
	/// known here, and hashing is done by isU.u with the numbers needed to rebuild it. The first
	/// hash computed becomes the session id kbz and is kept across later exchanges.
	/// </summary>
	protected internal void aO() {
	bool curveExchange = ReQ.T(E);
	bool secretAvailable = true;
	if (curveExchange) {
		QS();
	} else {
		try {
		QS();
		} catch {
		secretAvailable = false;
		}
		if (!secretAvailable) {
		isV secret;
		// When base.s() holds, a secret whose byte length leaves 7 mod 8 is rejected with vB.
		// Otherwise a new private exponent is generated with @as until the length no longer does.
		// A 127-byte secret is refused or regenerated; a 128-byte one passes.
		if (base.s()) {
			secret = kbu.R(kbr, kbp);
			sharedSecretLength = secret.Ah() .Length;
			if (sharedSecretLength % 8 == 7) {
			throw new RBi(vB, "key length mod 8 equals 7");
			}
		} else {
			secret = kbt.R(kbr, kbp);
			sharedSecretLength = secret.Ah() .Length;
			while (sharedSecretLength % 8 == 7) {
			@as();
			secret = kbt.R(kbr, kbp);
			sharedSecretLength = secret.Ah() .Length;
			}
		}
		}
	}
	// Hash input order: the two version strings (each trimmed by TrimVersion), kcc, kcd and kce,
	// then the exchange-specific values.
	iTz hashData = new iTz();
	hashData .Sw(TrimVersion(kca));
	hashData .Sw(TrimVersion(kcb));
	hashData .SQ(kcc);
	hashData .SQ(kcd);
	hashData .SQ(kce);
	// For group exchange, MI always goes in; the min and max (MN, Mk) go in only when kbw is
	// false. The prime and generator follow, then both public values.
	if (ReQ.U(E)) {
		if (! kbw) {
		hashData .SF(MN);
		}
		hashData .SF(MI);
		if (! kbw) {
		hashData .SF(Mk);
		}
		hashData .SQ(kbp.Ah());
		hashData .SQ(kbq.Ah());
		hashData .SQ(kbt.Ah());
		hashData .SQ(kbu.Ah());
		if (secretAvailable) {
		hashData .SQ(kbs.Ah());
		} else {
		// Without the secret only its length is hashed, followed by a zero byte when the length
		// leaves 1 mod 8; isU.u combines this with the secret it computes.
		hashData .SF(sharedSecretLength);
		if (sharedSecretLength%8 == 1) {
			hashData .Sd(0);
		}
		}
	} else if (curveExchange) {
		hashData .SQ(kcu);
		hashData .SQ(kct);
		hashData .SQ(kbs.Ah());
	} else {
		hashData .SQ(kbt.Ah());
		hashData .SQ(kbu.Ah());
		if (secretAvailable) {
		hashData .SQ(kbs.Ah());
		} else {
		hashData .SF(sharedSecretLength);
		if (sharedSecretLength%8 == 1) {
			hashData .Sd(0);
		}
		}
	}
	try {
		if (curveExchange || secretAvailable) {
		kby = kbx.ComputeHash(hashData.K());
		} else if (base.s()) {
		kby = isU.u(kbu, kbt, kbr, kbp, kbq, isf.G, HashName(kbx), hashData.K(), null);
		} else {
		kby = isU.u(kbt, kbu, kbr, kbp, kbq, isf.G, HashName(kbx), hashData.K(), null);
		}
	} catch (YV error) {
		string message = "Failed to generate exchange hash: " + RBi.U(error);
		throw new RBi(1011, message);
	}
	// kbz is only set here, from the first exchange hash, and Qr does not clear it, so it stays
	// the same across rekeys.
	if (kbz == null) {
		kbz = kby;
	}
	}
	/// <summary>
	/// Maps the hash object to the name isU.u takes, accepting both .NET types and the CH, CC, Cz
	/// and zT types; anything else yields "UNKNOWN".
	/// </summary>
	private string HashName(System.Security.Cryptography.HashAlgorithm hash) {
	if (hash is System.Security.Cryptography.SHA1 || hash is CH) {
		return "SHA1";
	} else if (hash is System.Security.Cryptography.SHA256 || hash is CC) {
		return "SHA256";
	} else if (hash is System.Security.Cryptography.SHA384 || hash is Cz) {
		return "SHA384";
	} else if (hash is System.Security.Cryptography.SHA512 || hash is zT) {
		return "SHA512";
	}
	return "UNKNOWN";
	}
	/// <summary>
	/// Non-FIPS exchange hash with the same input layout as aO, always hashing the shared secret
	/// itself; under RHH.lak it hands over to aO.
	/// </summary>
	protected internal void aP() {
	if (RHH.lak) {
		aO();
		return;
	}
	QS();
	iTz hashData = new iTz();
	hashData .Sw(TrimVersion(kca));
	hashData .Sw(TrimVersion(kcb));
	hashData .SQ(kcc);
	hashData .SQ(kcd);
	hashData .SQ(kce);
	if (ReQ.U(E)) {
		if (! kbw) {
		hashData .SF(MN);
		}
		hashData .SF(MI);
		if (! kbw) {
		hashData .SF(Mk);
		}
		hashData .SQ(kbp.Ah());
		hashData .SQ(kbq.Ah());
		hashData .SQ(kbt.Ah());
		hashData .SQ(kbu.Ah());
		hashData .SQ(kbs.Ah());
	} else if (ReQ.T(E)) {
		hashData .SQ(kcu);
		hashData .SQ(kct);
		hashData .SQ(kbs.Ah());
	} else {
		hashData .SQ(kbt.Ah());
		hashData .SQ(kbu.Ah());
		hashData .SQ(kbs.Ah());
	}
	try {
		kby = kbx.ComputeHash(hashData.K());
	} catch (YV error) {
		string message = "Failed to generate exchange hash: " + RBi.U(error);
		throw new RBi(1011, message);
	}
	if (kbz == null) {
		kbz = kby;
	}
	}
	/// <summary>
	/// Both getters compute the exchange hash on first use; ak returns the session id, which
	/// differs from aT after a rekey.
	/// </summary>
	public byte[] aT() {
	if (kby == null) {
		aP();
	}
	return kby;
	}
	public byte[] ak() {
	if (kbz == null) {
		aP();
	}
	return kbz;
	}
	public byte[] aJ() {
	return kce;
	}
	/// <summary>
	/// Derives the six key values with letters A–F: A, C and E follow kch, and B, D and F follow
	/// kco. The lengths come from RUN for the chosen ciphers and MACs. MAC keys (E, F) are skipped
	/// for AEAD ciphers, leaving kcl or kcr as they were.
	/// </summary>
	protected internal void an() {
	kcj = Yu('A', RUN.f(kch));
	kci = Yu('C', RUN.B(kch));
	if (! IsAeadCipher(kch)) {
		kcl = Yu('E', RUN.M(kck, bugCompatibleHmac));
	}
	kcq = Yu('B', RUN.f(kco));
	kcp = Yu('D', RUN.B(kco));
	if (! IsAeadCipher(kco)) {
		kcr = Yu('F', RUN.M(V, bugCompatibleHmac));
	}
	}
	/// <summary>
	/// Same expansion as Yu. When kbs is missing, the secret never enters hashData; it is supplied
	/// through secretData (its length plus the same odd-length zero byte) to isU.u. With kbs
	/// present it behaves exactly like Yu.
	/// </summary>
	private byte[] DeriveFipsKey(char letter, int length) {
	bool haveSecret = kbs != null;
	byte[] secret = null;
	iTz secretData = new iTz();
	try {
		byte[] key = new byte[length];
		byte[] exchangeHash = aT();
		iTz hashData = new iTz();
		if (haveSecret) {
		secret = kbs.Ah();
		hashData .SQ(secret);
		} else {
		secretData .SF(sharedSecretLength);
		if (sharedSecretLength % 8 == 1) {
			secretData .Sd(0);
		}
		}
		hashData .Sa(exchangeHash);
		hashData .Sp((byte) letter);
		hashData .Sa(kbz);
		byte[] digest = null;
		if (haveSecret) {
		digest = kbx.ComputeHash(hashData.K());
		} else if (base.s()) {
		digest = isU.u(kbu, kbt, kbr, kbp, kbq, isf.G, HashName(kbx), secretData.K(), hashData.K());
		} else {
		digest = isU.u(kbt, kbu, kbr, kbp, kbq, isf.G, HashName(kbx), secretData.K(), hashData.K());
		}
		int filled = System.Math.Min(digest.Length, length);
		RBH.Y(digest, 0, key, 0, filled);
		while (filled<key.Length) {
		hashData = new iTz();
		if (haveSecret) {
			hashData .SQ(secret);
		}
		hashData .Sa(exchangeHash);
		hashData .c(key, 0, filled);
		if (haveSecret) {
			digest = kbx.ComputeHash(hashData.K());
		} else if (base.s()) {
			digest = isU.u(kbu, kbt, kbr, kbp, kbq, isf.G, HashName(kbx), secretData.K(), hashData.K());
		} else {
			digest = isU.u(kbt, kbu, kbr, kbp, kbq, isf.G, HashName(kbx), secretData.K(), hashData.K());
		}
		RBH.Y(digest, 0, key, filled, System.Math.Min(length-filled, digest.Length));
		filled += digest.Length;
		}
		return key;
	} catch (YV error) {
		string message = "Failed to calculate key '" + letter.ToString() + "': " + RBi.U(error);
		throw new RBi(1012, message);
	}
	}
	/// <summary>
	/// Derives key material: first hash(secret, exchange hash, letter, session id), then each
	/// further block is hash(secret, exchange hash, all key bytes so far). With SHA1 and a 32-byte
	/// key, the first digest fills 20 bytes. The second adds 12 of its 20 bytes, after which filled
	/// is 40 and the loop ends. The FIPS path applies except when ReQ.T(E) holds.
	/// </summary>
	public byte[] Yu(char letter, int length) {
	if (RHH.lak && ! ReQ.T(E)) {
		return DeriveFipsKey(letter, length);
	}
	try {
		byte[] key = new byte[length];
		byte[] exchangeHash = aT();
		byte[] secret = kbs.Ah();
		iTz hashData = new iTz();
		hashData .SQ(secret);
		hashData .Sa(exchangeHash);
		hashData .Sp((byte) letter);
		hashData .Sa(kbz);
		byte[] digest = kbx.ComputeHash(hashData.K());
		int filled = System.Math.Min(digest.Length, length);
		RBH.Y(digest, 0, key, 0, filled);
		while (filled<key.Length) {
		hashData = new iTz();
		hashData .SQ(secret);
		hashData .Sa(exchangeHash);
		hashData .c(key, 0, filled);
		digest = kbx.ComputeHash(hashData.K());
		RBH.Y(digest, 0, key, filled, System.Math.Min(length-filled, digest.Length));
		filled += digest.Length;
		}
		return key;
	} catch (YV error) {
		string message = "Failed to calculate key '" + letter.ToString() + "': " + RBi.U(error);
		throw new RBi(1012, message);
	}
	}
	protected internal void a(string cipher, byte[] iv, byte[] key, string mac, byte[] macKey, string compression) {
	try {
		Q = null;
		encryptor = I(cipher, 1, key, iv);
		encryptBlockSize = Yx.B(encryptor);
		// For arcfour128 and arcfour256 the first 1536 keystream bytes are discarded, as SSH
		// requires for those ciphers.
		if (cipher.Equals("arcfour128") || cipher.Equals("arcfour256")) {
		try {
			encryptor .TransformBlock(new byte[1536], 0, 1536, new byte[1536], 0);
		} catch (System.Exception) {
		}
		}
		if (mac.Equals("none")) {
		outMac = null;
		outMacLength = 0;
		} else {
		// The name comes from RHz.g over the first two dash-separated parts. A result of
		// "hmacsha2" is completed with the third part, so "hmac-sha2-512" gives "hmacsha512" and a
		// missing or "256" part gives "hmacsha256".
		string[] parts = RHz.IJ(mac, "-");
		string macName = RHz.g("", parts, 0, 2);
		if (macName.Equals("hmacsha2")) {
			if (parts .Length<3 || parts[2] .Equals("256")) {
			macName = "hmacsha256";
			} else {
			macName = "hmacsha" + parts[2];
			}
		}
		outEncryptThenMac= parts[parts .Length-1] .Equals("etm@openssh.com");
		outMac = null;
		// When Yf.I() is a YN, Yx.iw is tried first; if it throws or yields null, Yx.jg builds the
		// MAC.
		if (Yf.I() is talvoria.YN) {
			try {
			outMac = Yx.iw(macName, true);
			} catch (System.Exception) {
			}
		}
		if (outMac == null) {
			outMac = Yx.jg(macName);
		}
		Yx.ii(outMac, macKey);
		outMacLength = Yx.D(outMac);
		// The MAC length is in bits until the division by 8; any name containing "-96" forces 96
		// bits, giving 12 bytes.
		if (mac .IndexOf("-96", System.StringComparison.Ordinal)>-1) {
			outMacLength = 96;
		}
		outMacLength /= 8;
		}
		if (compression.Equals("zlib")) {
		compressor = new RQs();
		compressBuffer = new byte[BufferSize];
		} else {
		compressor = null;
		compressBuffer = null;
		}
		compressHeaderWritten = false;
	} catch (YV error) {
		string message = "Error calculating encryption keyset: " + RBi.U(error);
		throw new RBi(1006, message);
	}
	}
	/// <summary>
	/// Creates a transform; direction 0 is for incoming data and stores its counter or nonce in
	/// kcm, any other direction uses Q. AES-GCM and ChaCha20-Poly1305 are built as Ree, ChaCha20
	/// being refused under RHH.lak with 702. "-ctr" ciphers run the block cipher in ECB with the
	/// counter applied by M. Every other cipher runs in CBC, and all run without padding.
	/// </summary>
	protected internal System.Security.Cryptography.ICryptoTransform I(string cipher, int direction, byte[] key, byte[] iv) {
	System.Security.Cryptography.SymmetricAlgorithm algorithm = null;
	bool counterMode = false;
	byte[] initVector = iv;
	if (cipher .EndsWith("-gcm@openssh.com", System.StringComparison.Ordinal) && cipher .StartsWith("aes", System.StringComparison.Ordinal)) {
		if (direction == 0) {
		kcm = (byte[]) iv.Clone();
		} else {
		Q= (byte[]) iv.Clone();
		}
		return new Ree(key, initVector, 128, direction != 0, false);
	} else if (cipher.ToLower(System.Globalization.CultureInfo.InvariantCulture) .Equals("chacha20-poly1305@openssh.com")) {
		if (RHH.lak) {
		throw new RBi(702, "Could not create symmetric algorithm: " + cipher + ". Not supported in FIPS mode.");
		}
		// ChaCha20 takes its counter from the current sequence number masked to 32 bits.
		if (direction == 0) {
		kcm = RHz.Le(inSequence & 4294967295L);
		} else {
		Q= RHz.Le(outSequence & 4294967295L);
		}
		return new Ree(key, initVector, 128, direction != 0, true);
	} else if (cipher .EndsWith("-ctr", System.StringComparison.Ordinal)) {
		cipher = RHz.Nv(cipher, 0, cipher .Length-4);
		if (Yf.I() is talvoria.YN) {
		try {
			algorithm = Yx.@if(cipher, 2);
		} catch (System.Exception) {
		}
		}
		if (algorithm == null) {
		algorithm = Yx.jY(cipher);
		}
		Yx .X(algorithm, System.Security.Cryptography.CipherMode.ECB);
		// CTR uses no IV in the transform itself; the IV is kept as the starting counter.
		initVector = null;
		counterMode = true;
	} else {
		if (Yf.I() is talvoria.YN) {
		try {
			algorithm = Yx.@if(cipher, 2);
		} catch (System.Exception) {
		}
		}
		if (algorithm == null) {
		algorithm = Yx.jY(cipher);
		}
		Yx .X(algorithm, System.Security.Cryptography.CipherMode.CBC);
	}
	Yx .w(algorithm, System.Security.Cryptography.PaddingMode.None);
	// CTR decryption also uses an encryptor, because M XORs the encrypted counter with the data in
	// both directions.
	if (direction == 0) {
		if (counterMode) {
		kcm = (byte[]) iv.Clone();
		return algorithm .CreateEncryptor(key, initVector);
		}
		kcm = null;
		return algorithm .CreateDecryptor(key, initVector);
	}
	if (counterMode) {
		Q= (byte[]) iv.Clone();
	} else {
		Q= null;
	}
	return algorithm .CreateEncryptor(key, initVector);
	}
	/// <summary>
	/// Incoming counterpart of a. inMacBuffer is sized for the incoming MAC, zero bytes when there
	/// is none, and a "zlib" name creates the decompressor at once.
	/// </summary>
	protected internal void I(string cipher, byte[] iv, byte[] key, string mac, byte[] macKey, string compression) {
	try {
		kcm = null;
		decryptor = I(cipher, 0, key, iv);
		decryptBlockSize = Yx.B(decryptor);
		if (cipher.Equals("arcfour128") || cipher.Equals("arcfour256")) {
		try {
			decryptor .TransformBlock(new byte[1536], 0, 1536, new byte[1536], 0);
		} catch (System.Exception) {
		}
		}
		if (mac.Equals("none")) {
		inMac = null;
		inMacLength = 0;
		} else {
		string[] parts = RHz.IJ(mac, "-");
		string macName = RHz.g("", parts, 0, 2);
		if (macName.Equals("hmacsha2")) {
			if (parts .Length<3 || parts[2] .Equals("256")) {
			macName = "hmacsha256";
			} else {
			macName = "hmacsha" + parts[2];
			}
		}
		inEncryptThenMac= parts[parts .Length-1] .Equals("etm@openssh.com");
		inMac = null;
		if (Yf.I() is talvoria.YN) {
			try {
			inMac = Yx.iw(macName, true);
			} catch (System.Exception) {
			}
		}
		if (inMac == null) {
			inMac = Yx.jg(macName);
		}
		Yx.ii(inMac, macKey);
		inMacLength = Yx.D(inMac);
		if (mac .IndexOf("-96", System.StringComparison.Ordinal)>-1) {
			inMacLength = 96;
		}
		inMacLength /= 8;
		}
		inMacBuffer = new byte[inMacLength];
		if (compression.Equals("zlib")) {
		decompressor = new RAf();
		decompressBuffer = new byte[BufferSize];
		} else {
		decompressor = null;
		decompressBuffer = null;
		}
		decompressHeaderRead = false;
	} catch (YV error) {
		string message = "Error calculating decryption keyset: " + RBi.U(error);
		throw new RBi(1006, message);
	}
	}
	/// <summary>
	/// With a counter, produces CTR output: ceil(count / block) counter blocks are encrypted and
	/// XORed with the input. For count 40 and a 16-byte counter that is 3 blocks, 48 keystream
	/// bytes, only 40 of them used. The counter advances by 3 and the spare 8 keystream bytes are
	/// dropped, which is why AppendAndDecrypt only passes whole multiples of decryptBlockSize.
	/// Without a counter the transform runs directly.
	/// </summary>
	protected internal int M(System.Security.Cryptography.ICryptoTransform transform, byte[] counter, byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
	if (counter != null) {
		int blocks = (count+counter.Length-1)/counter.Length;
		byte[] keyStream = new byte[blocks*counter.Length];
		for (int block = 0; block<blocks; block ++) {
		RBH.Y(counter, 0, keyStream, counter.Length*block, counter.Length);
		bS(counter);
		}
		transform .TransformBlock(keyStream, 0, keyStream.Length, keyStream, 0);
		for (int index = 0; index<count; index ++) {
		output[outputOffset+index] = (byte) (keyStream[index] ^ input[inputOffset+index]);
		}
		return count;
	}
	return transform .TransformBlock(input, inputOffset, count, output, outputOffset);
	}
	/// <summary>
	/// Big-endian increment with carry: a counter ending 00 FF FF becomes 01 00 00, and all FF
	/// bytes wrap to all zero.
	/// </summary>
	public static void bS(byte[] counter) {
	for (int index = counter.Length-1; index>=0; index --) {
		if ((counter[index] & 255) == 255) {
		counter[index] = 0;
		} else {
		counter[index] = (byte) (counter[index]+1);
		return;
		}
	}
	}
	/// <summary>
	/// Key type of certificate when it holds a private key; 0 when it is missing or public-only.
	/// </summary>
	protected internal int aV() {
	if (certificate == null || ! certificate.xl()) {
		return 0;
	}
	return certificate.qv();
	}
	/// <summary>
	/// Encodes the public half of a key as an SSH key blob: RSA writes "ssh-rsa", exponent and
	/// modulus. Edwards keys write their type and H. ECDSA writes "ecdsa-sha2-" plus the curve
	/// name, the curve name again and the point from g(false).
	/// </summary>
	protected internal byte[] bm(iTs key) {
	iTz blob = new iTz();
	object parameters = h(key, true);
	if (parameters is System.Security.Cryptography.RSAParameters) {
		System.Security.Cryptography.RSAParameters rsa = (System.Security.Cryptography.RSAParameters) parameters;
		blob .Sw("ssh-rsa");
		blob .SQ(new isV(1, rsa.Exponent).Ah());
		blob .SQ(new isV(1, rsa.Modulus).Ah());
	} else if (parameters is talvoria.YY) {
		if (((YY) parameters) .T()) {
		YY edwards = (YY) parameters;
		blob .Sw(edwards.vt == 3 ? "ssh-ed25519" : "ssh-ed448");
		blob .SQ(edwards.H);
		} else {
		YY curve = (YY) parameters;
		string curveName = iTl.X(curve.vt);
		blob .Sw("ecdsa-sha2-" + curveName);
		blob .Sw(curveName);
		blob .SQ(curve.g(false));
		}
	} else {
		System.Security.Cryptography.DSAParameters dsa = (System.Security.Cryptography.DSAParameters) parameters;
		blob .Sw("");
		blob .SQ(new isV(1, dsa.P).Ah());
		blob .SQ(new isV(1, dsa.Q).Ah());
		blob .SQ(new isV(1, dsa.G).Ah());
		blob .SQ(new isV(1, dsa.Y).Ah());
	}
	return blob.K();
	}
	/// <summary>
	/// Picks the signing key for algorithm. Index 0 is certificate itself and later indices come
	/// from extraCertificates; the first key whose type fits the algorithm is kept. When nothing
	/// fits, candidate ends as null and certificate stays as it was.
	/// </summary>
	protected internal byte[] bG(string algorithm) {
	int index = 0;
	iTs candidate = null;
	for (; index<extraCertificates .T() + 1; index ++) {
		candidate = index == 0 ? certificate : (iTs) extraCertificates .s(index-1);
		if (candidate .qv() == 1) {
		if (algorithm.Equals("ssh-rsa") || algorithm.Equals("rsa-sha2-256") || algorithm.Equals("rsa-sha2-512")) {
			break;
		}
		if (! candidate.qp() && algorithm.Equals("x509v3-sign-rsa")) {
			break;
		}
		} else if (candidate .qv() == 3) {
		if (algorithm.Equals("ecdsa-sha2-nistp256") || algorithm.Equals("ecdsa-sha2-nistp384")) {
			break;
		}
		if (algorithm.Equals("ecdsa-sha2-nistp521")) {
			break;
		}
		} else if (candidate .qv() == 4) {
		if (algorithm.Equals("ssh-ed25519")) {
			break;
		}
		if (algorithm.Equals("ssh-ed448")) {
			break;
		}
		} else {
		if (algorithm.Equals("ssh-dss") || (!candidate.qp() && algorithm.Equals("x509v3-sign-dss"))) {
			break;
		}
		}
		candidate = null;
	}
	if (candidate != null) {
		certificate = candidate;
	}
	// Plain RSA and DSA names and any curve key return the bare key blob; other algorithms return
	// the certificate's own encoding from xb().
	if (RHz.It("ssh-rsa", algorithm) || RHz.It("rsa-sha2-256", algorithm) || RHz.It("rsa-sha2-512", algorithm) || RHz.It("rsa-sha2-256-cert-v01@openssh.com", algorithm) || RHz.It("rsa-sha2-512-cert-v01@openssh.com", algorithm) || RHz.It("ssh-dss", algorithm) || aV() == 3 || aV() == 4) {
		return bm(certificate);
	}
	return QX() .xb();
	}
	/// <summary>
	/// Allocates a direct-tcpip channel and opens it at once, so the returned channel is already
	/// confirmed or an exception was thrown.
	/// </summary>
	public ReU p(string host, int port, string originHost, int originPort) {
	ReU channel = aR();
	T(channel, host, port, originHost, originPort);
	return channel;
	}
	public void T(ReU channel, string host, int port, string originHost, int originPort) {
	object[] arguments = {host, port, originHost, originPort};
	YN(channel, arguments);
	}
	protected internal ReU bV(string channelType) {
	return YY(channelType, null);
	}
	protected internal ReU YY(string channelType, object[] arguments) {
	ReU channel = xb(channelType);
	YN(channel, arguments);
	return channel;
	}
	/// <summary>
	/// Sends CHANNEL_OPEN with the type, local id, window and maximum packet size, and blocks for
	/// OPEN_CONFIRMATION (91) or OPEN_FAILURE (92). The two tcpip types also carry host, port,
	/// originator host and port from arguments, which must hold a string, int, string and int in
	/// that order.
	/// </summary>
	public void YN(ReU channel, object[] arguments) {
	if (! Ay()) {
		throw new RBi(1001, "Action impossible while not connected.");
	}
	string channelType = channel.Y();
	iTz request = bt(90);
	request .Sw(channelType);
	request .SF(channel.mU());
	request .SF(channel.mm());
	request .SF(channel.mT());
	if (RHz.It(channelType, "direct-tcpip") || RHz.It(channelType, "forwarded-tcpip")) {
		request .Sw((string) arguments[0]);
		request .SF((int) arguments[1]);
		request .Sw((string) arguments[2]);
		request .SF((int) arguments[3]);
	}
	iTz reply = p(request, new byte[] {91, 92});
	switch (bH(reply)) {
	case 91:
		// YV returns null only when ignoreInvalidPackets skips a reply for an unknown id; the
		// method then returns without opening or removing anything.
		channel = YV(reply, false);
		if (channel == null) {
		break;
		}
		channel .Y(reply.a(), reply.SR(4), reply.a());
		HW("Successfully opened \"" + channel.Y() + "\" channel [" + channel.h() + "].");
		xj(channel);
		il(channel);
		return;
	case 92:
		// On refusal the local entry is removed from H so its id can be reused, and 1020 is
		// thrown.
		channel = YV(reply, false);
		if (channel == null) {
		break;
		}
		H .Remove(channel.h());
		throw new RBi(1020, "Could not open channel.");
	}
	return;
	}
	public ReU aR() {
	return xb("direct-tcpip");
	}
	/// <summary>
	/// Searches for a free id from Me upward, wrapping modulo aE(); if every id up to the limit is
	/// taken, 1020 is thrown. With Me = 3, ids 3 and 4 taken and a limit of 1024, id 5 is chosen.
	/// The channel is entered in H before the open request goes out.
	/// </summary>
	public virtual ReU xb(string channelType) {
	int id = Me;
	while (RBR.K((System.Collections.IDictionary) H, id.ToString() ?? "") != null) {
		id = (id+1) % aE();
		if (id == Me) {
		throw new RBi(1020, "No channels available.");
		}
	}
	Me = id;
	HW("Attempting to open \"" + channelType + "\" channel [" + id.ToString() + "].");
	ReU channel = Qy(this, channelType, id.ToString() ?? "");
	channel .D(Me, maxWindowSize, maxPacketSize);
	RBR.D((System.Collections.IDictionary) H, id.ToString() ?? "", channel);
	return channel;
	}
	/// <summary>
	/// Handles a peer CHANNEL_OPEN: an id is reserved as in xb(string), and the open data goes to
	/// OC, whose accept[0] decides. A refusal answers OPEN_FAILURE with reason 2 and a fixed text.
	/// Acceptance creates the channel with a 1048576-byte window and RHH.i packet size, records the
	/// peer's id, window and packet size, and answers OPEN_CONFIRMATION. Me moves to the reserved
	/// id either way.
	/// </summary>
	protected internal virtual void xb(iTz packet) {
	int id = Me;
	while (RBR.K((System.Collections.IDictionary) H, id.ToString() ?? "") != null) {
		id = (id+1) % aE();
		if (id == Me) {
		throw new RBi(1020, "No channels available.");
		}
	}
	Me = id;
	string channelType = packet.JJ();
	int remoteId = packet.a();
	long windowSize = packet.a();
	int packetSize = packet.a();
	byte[] extra = packet .c(packet.J(), packet.B()-packet.J());
	bool[] accept = new bool[1];
	OC(id.ToString() ?? "", channelType, extra, accept);
	if (! accept[0]) {
		packet = bt(92);
		packet .SF(remoteId);
		packet .SF(2);
		packet .Sw("Connection denied by software.");
		packet .Sw("");
	} else {
		ReU channel = Qy(this, channelType, id.ToString() ?? "");
		channel .D(Me, 1048576, RHH.i);
		channel .Y(remoteId, windowSize, packetSize);
		RBR.D((System.Collections.IDictionary) H, id.ToString() ?? "", channel);
		packet = bt(91);
		packet .SF(channel.mE());
		packet .SF(channel.mU());
		packet .SF(channel.mm());
		packet .SF(channel.mT());
		xj(channel);
	}
	bW(packet);
	}
	/// <summary>
	/// Factory for channel objects; subclasses override it to create their own channel types.
	/// </summary>
	protected internal virtual ReU Qy(ReO owner, string channelType, string channelId) {
	return new ReU(owner, channelType, channelId ?? "");
	}
	/// <summary>
	/// Throws 1021 for an id not in H instead of returning null.
	/// </summary>
	protected internal ReU bu(string channelId) {
	if (! H .ContainsKey(channelId)) {
		throw new RBi(1021, "Invalid channel id.");
	}
	return (ReU) RBR.K((System.Collections.IDictionary) H, channelId);
	}
	/// <summary>
	/// Finds the channel named by the id after the message type. For an unknown id it returns null
	/// when ignoreInvalidPackets is set and throws 1023 otherwise. With consumesWindow the whole
	/// packet length is charged to the channel.
	/// </summary>
	protected internal ReU YV(iTz packet, bool consumesWindow) {
	string channelId = packet.a() .ToString() ?? "";
	ReU channel;
	if (! H .ContainsKey(channelId)) {
		if (ignoreInvalidPackets) {
		return null;
		}
		string message = "Received channel message with an invalid channel id.";
		throw new RBi(1023, message);
	}
	channel = (ReU) RBR.K((System.Collections.IDictionary) H, channelId);
	if (consumesWindow) {
		int length = packet.B();
		channel .T(length);
		// The window is refilled only once it is exhausted, and only when no rekey is pending, the
		// exchange is established and mW() (the AcceptData setting) allows it. A channel with
		// AcceptData off therefore stops the peer when its window runs out; the NEWKEYS handler
		// refills windows skipped during key exchange.
		if (channel.mm() <= 0 && ! kdl && QE() && channel.mW()) {
		bx(channel);
		}
	}
	return channel;
	}
	/// <summary>
	/// Sends WINDOW_ADJUST for the amount that brings the window back to maxWindowSize. A window of
	/// -200 with the default 1048576 maximum gives 1048776.
	/// </summary>
	protected internal void bx(ReU channel) {
	int amount = maxWindowSize - channel.mm();
	iTz packet = bt(93);
	packet .SF(channel.mE());
	packet .SF(amount);
	bW(packet);
	channel .p(amount);
	}
	public void ay() {
	bi(bu(Me .ToString() ?? ""));
	}
	/// <summary>
	/// With SendEOFBeforeCloseChannel on, EOF precedes the close.
	/// </summary>
	public void bi(ReU channel) {
	if (sendEofBeforeClose) {
		channel .mN();
	}
	channel .mq();
	}
	/// <summary>
	/// Sends SERVICE_REQUEST (5) and blocks until SERVICE_ACCEPT (6); other packets meanwhile go
	/// through xH.
	/// </summary>
	protected internal void bb(string service) {
	HW("Requesting service: \"" + service + "\".");
	iTz packet = bt(5);
	packet .Sw(service);
	c(packet, (byte) 6);
	HW("Service request \"" + service + "\" accepted.");
	}
	/// <summary>
	/// Thin wrapper over the subclass choice Vb that throws 1003, listing what the peer offered,
	/// when Vb returns null, and logs the choice otherwise.
	/// </summary>
	private string Negotiate(string[] local, string[] remote, string kind) {
	string selected = Vb(local, remote);
	if (selected == null) {
		string message = "Could not negotiate " + kind + " algorithm. Remote host supports the following algorithms: \"" + RHz.wP(remote, ",") + "\".";
		throw new RBi(1003, message);
	}
	HW("Selected " + kind + " algorithm: \"" + selected + "\".");
	return selected;
	}
	/// <summary>
	/// Returns the first preferred name that appears anywhere in offered, so local order wins:
	/// preferred [a, b] against offered [b, a] gives a. The result is null when nothing is shared.
	/// </summary>
	protected internal static string Ym(string[] preferred, string[] offered) {
	for (int outer = 0; outer<preferred.Length; outer ++) {
		for (int inner = 0; inner<offered.Length; inner ++) {
		if (RHz.It(preferred[outer], offered[inner])) {
			return preferred[outer];
		}
		}
	}
	return null;
	}
	/// <summary>
	/// The message type is the byte at position 0 of a received packet.
	/// </summary>
	public static int bH(iTz packet) {
	return packet.p(0);
	}
	/// <summary>
	/// Handles WINDOW_ADJUST: the window grows, buffered data is sent first, and if window remains
	/// and tO() is 0, bit 1 is cleared and il notifies the channel when mv() allows.
	/// </summary>
	protected internal virtual void VH(ReU channel, int amount) {
	channel .g(amount);
	FlushChannelBuffer(channel);
	if (channel.mb()>0L && tO() == 0) {
		channel .M(channel.mr() & -2);
		if (channel.mv()) {
		il(channel);
		}
	}
	}
	/// <summary>
	/// Sends the buffered v() bytes in chunks sized by I; any rest is kept as the new buffer, and
	/// an empty buffer is stored when all was sent. A chunk of 0 means no window is left, and the
	/// rest waits for the next adjust.
	/// </summary>
	private void FlushChannelBuffer(ReU channel) {
	int pending = channel.v() .Length;
	while (pending>0) {
		int chunk = channel.I(pending, maxPacketSize);
		if (chunk>0) {
		f(channel, channel.v(), 0, chunk);
		if (pending>chunk) {
			channel .o(channel.v(), chunk, pending-chunk);
			pending = channel.v() .Length;
		} else {
			channel .o(RHC.V, 0, 0);
			pending = 0;
		}
		} else {
		return;
		}
	}
	}
	/// <summary>
	/// The non-blocking branch takes the bytes out of pendingOutput before writing; if the write
	/// blocks, s puts the unwritten tail back and the error becomes vt. The blocking branch writes
	/// everything with Gr and only then clears the buffer.
	/// </summary>
	private void FlushPendingOutput(bool nonBlocking) {
	if (pendingOutput .T()>0) {
		if (nonBlocking) {
		try {
			byte[] data = pendingOutput.h();
			pendingOutput .B();
			s(data, data.Length);
		} catch (RBi error) {
			if (error .U() == 135) {
			throw new RBi(vt, "operation would block");
			}
			throw error;
		}
		} else {
		Gr(pendingOutput.h(), 1);
		pendingOutput .B();
		}
	}
	}
	/// <summary>
	/// Called when sending may continue: reason 1 after a blocked socket (ti), reason 2 after
	/// NEWKEYS. If leftover output still cannot be written it returns quietly; otherwise the
	/// matching flag bit (4 or 2) is cleared on every channel and il is called for channels whose
	/// mv() holds.
	/// </summary>
	internal void Hl(int reason) {
	try {
		FlushPendingOutput(true);
	} catch (RBi error) {
		if (error .U() == 135) {
		return ;
		}
		throw error;
	}
	System.Collections.IEnumerator keys = RBR.K((System.Collections.IDictionary) H);
	while (keys .MoveNext()) {
		ReU channel = (ReU) RBR.K((System.Collections.IDictionary) H, keys.Current);
		if (reason == 1) {
		channel .M(channel.mr() & -5);
		} else if (reason == 2) {
		channel .M(channel.mr() & -3);
		}
		if (channel.mv()) {
		il(channel);
		}
	}
	}
	/// <summary>
	/// Handles one incoming packet and returns false for packets it leaves to the caller, which are
	/// queued by GW or consumed by bN. Every packet resets the keep-alive schedule. While kdl is
	/// set only KEXINIT is handled, resetting MP to 0; anything else is declined and waits in the
	/// queue until the exchange ends.
	/// </summary>
	protected internal virtual bool xH(iTz packet) {
	ReU channel = null;
	kdp = RBH.B() + I()*1000;
	UL = 0;
	if (kdl && bH(packet) == 20) {
		MP = 0;
		kdl = false;
	} else if (kdl) {
		return false;
	}
	string requestType;
	bool wantReply;
	bool[] success;
	bool isKeepAlive;
	System.Collections.IEnumerator channels;
	int reasonCode;
	string description;
	int position;
	bool replyWanted;
	int extensionCount;
	int messageType = bH(packet);
	switch (messageType) {
	case 94:
		// Channel data before the exchange is established is declined and replayed from the queue
		// after NEWKEYS.
		if (MP != 4) {
		return false;
		}
		channel = YV(packet, true);
		if (channel == null) {
		break;
		}
		if (channel .T() > 0) {
		channel .Y(RBH.B() + channel.T()*base.F);
		}
		// p() > 0 routes raw data into the channel via D, and kep hands the whole packet to the
		// channel's xP; only otherwise does the subclass get Vk.
		if (channel.p() >0) {
		channel .D(packet.Jh());
		break;
		}
		if (channel.kep) {
		channel .xP(packet);
		break;
		}
		Vk(channel, packet);
		break;
	case 93:
		channel = YV(packet, false);
		if (channel == null) {
		break;
		}
		VH(channel, packet.a());
		break;
	case 98:
		channel = YV(packet, true);
		if (channel == null) {
		break;
		}
		requestType = packet.JJ();
		wantReply = packet.f();
		success = new bool[1];
		isKeepAlive = RHz.It(requestType, "keepalive@openssh.com");
		if (puttyCompatible && RHz.It(requestType, "winadj@putty.projects.tartarus.org")) {
		renegotiationThreshold = 0L;
		} else if (isKeepAlive) {
		success[0] = true;
		} else {
		rZ(channel, requestType, packet, success);
		}
		if (wantReply) {
		iTz reply = null;
		if (success[0]) {
			reply = bt(99);
		} else {
			reply = bt(100);
		}
		reply .SF(channel.mE());
		channel .WX(reply);
		}
		// Only successful requests other than keepalive reach the subclass through Qk, after the
		// reply has been sent.
		if (!success[0] || isKeepAlive) {
		break;
		}
		Qk(channel, requestType, packet);
		break;
	case 95:
		channel = YV(packet, true);
		if (channel == null) {
		break;
		}
		Vi(channel, packet);
		break;
	case 96:
		channel = YV(packet, false);
		if (channel == null) {
		break;
		}
		HW("Reached end of data channel [" + channel.h() + "].");
		xr(channel);
		break;
	case 20:
		// A KEXINIT while established is a peer-started rekey, so the local KEXINIT is sent first.
		// Any state other than 0 or 4 means a KEXINIT in the middle of an exchange, which is
		// refused with 13003.
		if (MP == 4) {
		HW("Server requested renegotiation of SSH session keys. Beginning key exchange.");
		aI();
		} else if (MP != 0) {
		string message = "Received unexpected message SSH_MSG_KEXINIT during kex exchange.";
		throw new RBi(13003, message);
		}
		xi(packet);
		MP = 1;
		break;
	case 21:
		// NEWKEYS is accepted only at state 3; the subclass must have advanced MP there during the
		// exchange.
		if (MP != 3) {
		string message = "Received unexpected message SSH_MSG_NEWKEYS.";
		throw new RBi(13003, message);
		}
		QG();
		if (kbd) {
		Qm();
		}
		HW("Key exchange complete.");
		// Delayed compression begins here only if kdm is already set; otherwise it starts in GW
		// when USERAUTH_SUCCESS arrives.
		if (kdm && kcv.Equals("zlib@openssh.com")) {
		az();
		}
		// Marking the exchange done comes before Hl(2), the window refills and the queue replay,
		// because all three send packets and g would otherwise keep waiting.
		MP = 4;
		bytesSinceKeyExchange = 0L;
		Hl(2);
		channels = RBR.Y(H.Values);
		while (channels.MoveNext()) {
		ReU open = (ReU) channels.Current;
		if (open .mm() <= 0) {
			bx(open);
		}
		}
		ProcessQueuedPackets();
		break;
	case 97:
		channel = YV(packet, false);
		if (channel == null) {
		break;
		}
		bi(channel);
		// The channel is removed by its local id, the same key xb used when entering it.
		H .Remove(channel.mU() .ToString() ?? "");
		HW("SSH channel [" + channel.h() + "] closed.");
		xO(channel);
		break;
	case 1:
		reasonCode = packet.a();
		description = packet.JJ();
		packet.JJ();
		HW("Disconnected: [" + reasonCode.ToString() + "] " + description);
		L(false, false);
		break;
	case 90:
		// Peer channel opens are declined, and left in the queue, until kdm is set.
		if (! kdm) {
		return false;
		}
		xb(packet);
		try {
		// Me now holds the id reserved in xb(packet); if the open was refused there is no channel
		// under it, bu throws, the error goes to GP, and channel stays null.
		channel = bu(Me .ToString() ?? "");
		if (aQ() > 0) {
			channel .X(aQ());
			channel .Y(RBH.B() + channel.T()*base.F);
		}
		} catch (RBi error) {
		this.GP(error);
		}
		if (channel == null) {
		break;
		}
		il(channel);
		break;
	case 80:
		position = packet.J();
		string globalRequest = packet.JJ();
		replyWanted = packet.f();
		// A keepalive global request is answered with REQUEST_FAILURE (82) when a reply is wanted,
		// which shows the connection is alive. Other global requests are rewound to just after the
		// type and declined so the caller can read them from the start.
		if (RHz.It(globalRequest, "keepalive@openssh.com")) {
		if (! replyWanted) {
			break;
		}
		iTz failure = bt(82);
		bW(failure);
		break;
		}
		packet .R(position);
		return false;
	case 7:
		// EXT_INFO: only "server-sig-algs" is kept, in kdv; other extensions are read and dropped.
		extensionCount = packet.a();
		for (int index = 0; index<extensionCount; index ++) {
		string name = packet.JJ();
		string value = packet.JJ();
		if (name.Equals("server-sig-algs")) {
			kdv = value;
			if (logLevel >= 2) {
			string[] algorithms = RHz.NB(kdv, ",", true);
			YI(2, "Reading remote enabled public key signature algorithms: \r\n        " + RHz.wP(algorithms, ",\r\n        "));
			}
		}
		}
		break;
	default:
		return false;
	case 2:
		return true;
	}
	return true;
	}
	/// <summary>
	/// Replays queued packets after NEWKEYS, in order. It stops at the first one xH still declines,
	/// unless its type is 82. The finally block removes the head even on that early return, so the
	/// declined packet is dropped from the queue as well.
	/// </summary>
	private void ProcessQueuedPackets() {
	lock (((RHH) this).r) {
		while (packetQueue .T() > 0) {
		try {
			iTz packet = (iTz) packetQueue .v(0);
			if (!xH(packet) && bH(packet) != 82) {
			return ;
			}
		} finally {
			packetQueue .ky(0);
		}
		}
	}
	}
	/// <summary>
	/// Switches on delayed zlib in both directions with fresh streams, so each stream's header is
	/// written or read once. Input held back in pendingInput is then fed through GW before
	/// dA(true).
	/// </summary>
	protected internal void az() {
	decompressor = new RAf();
	decompressBuffer = new byte[BufferSize];
	decompressHeaderRead = false;
	compressor = new RQs();
	compressBuffer = new byte[BufferSize];
	compressHeaderWritten = false;
	if (pendingInput .T() > 0) {
		GW(pendingInput.h(), false);
		pendingInput .B();
	}
	dA(true);
	}
	/// <summary>
	/// Appends received bytes to inBuffer, throwing 1015 if they do not fit, and decrypts as far as
	/// possible. AEAD decrypts everything available. A block cipher decrypts only whole blocks, so
	/// with 16-byte blocks and 20 undecrypted bytes, 16 are decrypted and 4 wait.
	/// </summary>
	private void AppendAndDecrypt(byte[] data, int offset, int count) {
	try {
		RBH.Y(data, offset, inBuffer, inRead, count);
	} catch (System.Exception error) {
		string message = "Packet processing failed: " + RBi.U(error);
		throw new RBi(error, 1015, message);
	}
	inRead += count;
	if (IsAeadDecryptor()) {
		inDecrypted += ((Ree) decryptor) .c(kcm, inBuffer, inDecrypted, inRead-inDecrypted, inBuffer, inDecrypted);
	} else {
		if (decryptor != null) {
		int blockBytes = (inRead-inDecrypted)/decryptBlockSize * decryptBlockSize;
		if (blockBytes>0) {
			try {
			inDecrypted += this.M(decryptor, kcm, inBuffer, inDecrypted, blockBytes, inBuffer, inDecrypted);
			} catch (System.Exception error) {
			string message = "Packet decryption failed: " + RBi.U(error);
			throw new RBi(1015, message);
			}
		}
		}
	}
	}
	/// <summary>
	/// Receive state machine; data can end anywhere inside a packet, and state persists between
	/// calls. A packet's header is read, then its body, then its MAC, which is checked. The payload
	/// is then cut out, decompressed and dispatched, and the loop continues with any further bytes
	/// in data. Any exception is passed to kZ instead of being thrown to the caller.
	/// </summary>
	public override void GW(byte[] data, bool flag) {
	try {
		if (logDebug) {
		DebugLog("Received " + data.Length.ToString() + " bytes:\r\n" + HexDump(data));
		DebugLog("Parameters:\r\n  SingleLineMode:  " + sd() .ToString() + "\r\n  ProcessState:    " + processState.ToString() + "\r\n  InRead:          " + inRead.ToString() + "\r\n  InDecrypted:     " + inDecrypted.ToString() + "\r\n  InPacketLength:  " + inPacketLength.ToString() + "\r\n  BlockSize:       " + decryptBlockSize.ToString() + "\r\n  InMacLength:     " + inMacLength.ToString() + "\r\n  InMacIndex:      " + inMacIndex.ToString() + RHH.d);
		}
		// While sd() holds (line mode during the version exchange) no binary packet parsing
		// happens here.
		if (sd()) {
		return ;
		}
		int remaining = data.Length;
		int offset = 0;
		while (remaining>0) {
		int count = 0;
		// Encrypt-then-MAC starts the MAC with the sequence number before any bytes arrive,
		// because the MAC must also cover the clear length field read next.
		if (processState == 0) {
			inPacketLength = inRead = inDecrypted = inMacIndex = 0;
			if (inEncryptThenMac) {
			inMac .Initialize();
			byte[] sequence = RHz.HZ(inSequence);
			inMac .TransformBlock(sequence, 0, sequence .Length, sequence, 0);
			processState = 4;
			} else {
			processState = 1;
			}
		}
		// The 4-byte length is fed through the MAC into inBuffer and counted as already plaintext.
		// inBuffer is then replaced by an array of exactly the packet length, length field
		// included, for example 4 + 60 = 64 bytes.
		if (processState == 4) {
			int headerCount = System.Math.Min(4 - inRead, remaining);
			inMac .TransformBlock(data, offset, headerCount, inBuffer, inRead);
			inRead += headerCount;
			inDecrypted += headerCount;
			remaining -= headerCount;
			offset += headerCount;
			if (inRead<4) {
			continue ;
			}
			inPacketLength = RHz.IK(inBuffer, 0) + 4;
			if (logDebug) {
			DebugLog("ETM Header Read(" + inRead.ToString() + ") bytes, Packet Length: " + inPacketLength.ToString());
			}
			CheckPacketLength(inPacketLength);
			byte[] packetBuffer = new byte[inPacketLength];
			RBH.Y(inBuffer, 0, packetBuffer, 0, 4);
			inBuffer = packetBuffer;
			processState = 2;
		} else if (processState == 1) {
			int headerSize = IsAeadDecryptor() ? 4 : decryptBlockSize;
			count = System.Math.Min(remaining, headerSize-inRead);
			AppendAndDecrypt(data, offset, count);
			offset += count;
			remaining -= count;
			if (inRead<headerSize) {
			continue ;
			}
			if (IsAeadDecryptor()) {
			inPacketLength = ((Ree) decryptor) .a();
			} else {
			inPacketLength = RHz.IK(inBuffer, 0) + 4;
			}
			if (logDebug) {
			DebugLog("Header Read(" + inRead.ToString() + ") bytes, Decrypted(" + inDecrypted.ToString() + ") bytes:\r\n" + HexDump(inBuffer, 0, inRead) + "\r\nPacket Length: " + inPacketLength.ToString());
			}
			CheckPacketLength(inPacketLength);
			if (inPacketLength>inBuffer.Length) {
			byte[] larger = new byte[inPacketLength];
			RBH.Y(inBuffer, 0, larger, 0, inRead);
			inBuffer = larger;
			}
			processState = 2;
		}
		if (processState == 2) {
			count = System.Math.Min(remaining, inPacketLength-inRead);
			// Under encrypt-then-MAC the ciphertext is added to the MAC before AppendAndDecrypt
			// decrypts the copy in inBuffer.
			if (inEncryptThenMac) {
			inMac .TransformBlock(data, offset, count, data, offset);
			}
			AppendAndDecrypt(data, offset, count);
			offset += count;
			remaining -= count;
			if (logDebug) {
			DebugLog("Body Read(" + inRead.ToString() + ") bytes, Decrypted(" + inDecrypted.ToString() + ") bytes:\r\n" + HexDump(inBuffer, 0, inRead));
			}
			if (inRead<inPacketLength) {
			continue ;
			}
			processState = 3;
		}
		// The MAC follows the packet and is never encrypted; it may span several calls, with
		// inMacIndex tracking progress.
		if (inMacLength>0) {
			count = System.Math.Min(remaining, inMacLength-inMacIndex);
			RBH.Y(data, offset, inMacBuffer, inMacIndex, count);
			inMacIndex += count;
			offset += count;
			remaining -= count;
		}
		if (inMacIndex >= inMacLength) {
			if (inMac != null) {
			// MAC-then-encrypt verification covers the sequence number and the decrypted packet,
			// including its length field. The first inMacLength bytes of the result must match
			// exactly, or 1015 is thrown.
			if (! inEncryptThenMac) {
				inMac .Initialize();
				byte[] sequence = RHz.HZ(inSequence);
				inMac .TransformBlock(sequence, 0, sequence .Length, sequence, 0);
				inMac .TransformBlock(inBuffer, 0, inPacketLength, inBuffer, 0);
			}
			inMac .TransformFinalBlock(RHH.kzw, 0, 0);
			byte[] computed = Yx.jk(inMac);
			for (int index = 0; index<inMacLength; index ++) {
				if (computed[index] != inMacBuffer[index]) {
				string message = "SSH packet verification failed: HMAC mismatch (sequence number " + inSequence.ToString() + ").";
				throw new RBi(1015, message);
				}
			}
			}
			inSequence ++;
			// The payload lies after the 5-byte header and before the padding and, for AEAD, the
			// 16-byte tag. A 32-byte packet with padding 10 gives 32 - 5 - 10 = 17 payload bytes.
			byte[] payload = RHz.D(inBuffer, 5, inPacketLength-5-(inBuffer[4] & 255) - (IsAeadDecryptor() ? 16 : 0));
			int position = 0;
			if (decompressor != null) {
			// The first payload of a decompression stream starts with a two-byte zlib header. It
			// must name deflate (method 8), a window size field of at most 7, no preset
			// dictionary, and a check value making (first * 256 + second) a multiple of 31;
			// otherwise W is thrown.
			if (! decompressHeaderRead) {
				string problem = null;
				int method = payload[position ++] & 255;
				int flags = payload[position ++] & 255;
				if ((method & 15) != 8) {
				problem = "Unsupported compression algorithm, or stream is not in zlib format.";
				} else if (method > 127) {
				problem = "Unsupported LZ77 window size.";
				} else if ((flags & 32) == 32) {
				problem = "Dictionaries are not supported.";
				} else if ((((method << 8) + flags) % 31) != 0) {
				problem = "FCHECK value is incorrect.";
				}
				if (problem != null) {
				throw new RBi(W, problem);
				}
				decompressHeaderRead = true;
			}
			decompressor .U(payload, position, payload.Length-position);
			int produced = 0;
			do {
				if (decompressBuffer.Length == produced) {
				byte[] larger = new byte[produced+BufferSize];
				RBH.Y(decompressBuffer, 0, larger, 0, produced);
				decompressBuffer = larger;
				}
				// Output is pulled until h() reports nothing pending, and decompressBuffer grows
				// by BufferSize whenever it is full.
				produced += decompressor .T(decompressBuffer, produced, decompressBuffer.Length-produced);
			} while (decompressor .h()>0);
			payload = RHz.D(decompressBuffer, 0, produced);
			}
			processState = 0;
			iTz received = new iTz(payload);
			received .p();
			LogPacket(received, false);
			if (! xH(received)) {
			packetQueue .T(received);
			}
			RBR.s(((RHH) this).r);
			// Under delayed compression, a USERAUTH_SUCCESS (52) left for the caller means later
			// bytes are compressed. Unprocessed input is saved in pendingInput and reading paused
			// until az starts decompression and replays it.
			if (packetQueue .T()>0 && kcv.Equals("zlib@openssh.com") && bH(received) == 52) {
			if (remaining>0) {
				pendingInput .X(data, offset, data.Length);
			}
			dA(false);
			return ;
			}
			// Crossing the threshold starts a rekey from this side. aI resets MP to 0, and setting
			// it back to 4 keeps xH handling traffic normally until the peer's KEXINIT arrives;
			// kdl meanwhile holds back new sends.
			if (MP == 4) {
			bytesSinceKeyExchange += inPacketLength;
			if (bytesSinceKeyExchange >= renegotiationThreshold && renegotiationThreshold>0L && ! kdl && ! sending) {
				HW("Key renegotiation threshold exceeded. Beginning key renegotiation.");
				aI();
				kdl = true;
				MP = 4;
			}
			}
		}
		}
	} catch (System.Exception error) {
		kZ((error is RBi) ? (RBi) error : new RBi(error));
	}
	}
	/// <summary>
	/// Accepts lengths from 5 up to max(maxWindowSize, maxPacketSize) + 65536. With the defaults
	/// that is 1048576 + 65536 = 1114112; anything outside throws 1015 before a buffer is
	/// allocated.
	/// </summary>
	private void CheckPacketLength(int length) {
	long limit = (long) System.Math.Max(maxWindowSize, maxPacketSize) + BufferSize;
	if (length < 5 || length > limit) {
		string message = "Invalid SSH packet length: " + length.ToString() + ".";
		throw new RBi(1015, message);
	}
	}
	/// <summary>
	/// True only for Ree transforms, the AEAD ciphers, whose framing puts a 16-byte tag after the
	/// packet.
	/// </summary>
	private bool IsAeadEncryptor() {
	return encryptor is Ree;
	}
	private bool IsAeadDecryptor() {
	return decryptor is Ree;
	}
	/// <summary>
	/// Names whose negotiation skips the separate MAC; they must stay in line with the Ree branches
	/// in I.
	/// </summary>
	private bool IsAeadCipher(string cipher) {
	return cipher.Equals("aes128-gcm@openssh.com") || cipher.Equals("aes256-gcm@openssh.com") || cipher.Equals("chacha20-poly1305@openssh.com");
	}
	/// <summary>
	/// For a logged USERAUTH_REQUEST using "password", returns a copy with each password byte
	/// replaced by '*'. The user name and service are skipped, and the reply boolean before the
	/// password is passed over. Any other request, or one with nothing after the service, is
	/// returned unchanged; the real packet is never modified.
	/// </summary>
	private byte[] MaskPassword(byte[] payload, int offset) {
	byte[] copy = new byte[payload.Length];
	RBH.Y(payload, 0, copy, 0, copy.Length);
	iTz reader = new iTz(copy);
	reader .SV(offset);
	reader .p();
	reader .JJ();
	reader .JJ();
	if (reader .X() == 0) {
		return payload;
	}
	if (! reader.JJ() .Equals("password")) {
		return payload;
	}
	reader .f();
	for (int length = reader.a(), index = 0; index<length; index ++) {
		copy[reader.J()+index] = 42;
	}
	return copy;
	}
	/// <summary>
	/// Logs above level 1; at level 3 the packet bytes are included too.
	/// </summary>
	private void LogPacket(iTz packet, bool outgoing) {
	if (logLevel > 1) {
		base.H(logLevel, DescribePacket(packet, outgoing, logLevel == 3), kay);
	}
	}
	/// <summary>
	/// Logged at level 2 and above; the local list also shows kdw.
	/// </summary>
	private void LogAlgorithms(bool local, string[] keyExchange, string[] hostKeys, string[] encryption, string[] macs, string[] compression) {
	if (logLevel >= 2) {
		string text = local ? "Local Algorithms: " : "Remote Algorithms: ";
		text += "\r\n    Key exchange algorithms: \r\n        " + RHz.wP(keyExchange, ",\r\n        ");
		text += "\r\n    Server host key algorithms: \r\n        " + RHz.wP(hostKeys, ",\r\n        ");
		text += "\r\n    Encryption algorithms: \r\n        " + RHz.wP(encryption, ",\r\n        ");
		text += "\r\n    MAC algorithms: \r\n        " + RHz.wP(macs, ",\r\n        ");
		text += "\r\n    Compression algorithms: \r\n        " + RHz.wP(compression, ",\r\n        ");
		if (local) {
		string[] signatureAlgorithms = RHz.IJ(kdw, ",");
		text += "\r\n    Public key signature algorithms: \r\n        " + RHz.wP(signatureAlgorithms, ",\r\n        ");
		}
		YI(2, text);
	}
	}
	/// <summary>
	/// Outgoing buffers start their payload at offset 5 and received ones at 0. Passwords are
	/// masked when Wi() holds, and channel data bytes are left out unless logChannelData is set.
	/// </summary>
	private string DescribePacket(iTz packet, bool outgoing, bool includeBytes) {
	RBx builder = new RBx();
	int start = outgoing ? 5 : 0;
	byte[] bytes = packet.q();
	if (Wi() && bytes[start] == 50) {
		bytes = MaskPassword(bytes, start);
	}
	string name = "Unknown";
	switch (bytes[start]) {
	case 1:
		name = "SSH_MSG_DISCONNECT";
		break;
	case 2:
		name = "SSH_MSG_IGNORE";
		break;
	case 3:
		name = "SSH_MSG_UNIMPLEMENTED";
		break;
	case 4:
		name = "SSH_MSG_DEBUG";
		break;
	case 5:
		name = "SSH_MSG_SERVICE_REQUEST";
		break;
	case 6:
		name = "SSH_MSG_SERVICE_ACCEPT";
		break;
	case 7:
		name = "SSH_MSG_EXT_INFO";
		break;
	case 20:
		name = "SSH_MSG_KEXINIT";
		break;
	case 21:
		name = "SSH_MSG_NEWKEYS";
		break;
	case 30:
		name = "SSH_MSG_KEXDH_INIT";
		break;
	case 31:
		name = "SSH_MSG_KEXDH_REPLY";
		break;
	case 32:
		name = "SSH_MSG_KEX_DH_GEX_INIT";
		break;
	case 33:
		name = "SSH_MSG_KEX_DH_GEX_REPLY";
		break;
	case 34:
		name = "SSH_MSG_KEX_DH_GEX_REQUEST";
		break;
	case 50:
		name = "SSH_MSG_USERAUTH_REQUEST";
		break;
	case 51:
		name = "SSH_MSG_USERAUTH_FAILURE";
		break;
	case 52:
		name = "SSH_MSG_USERAUTH_SUCCESS";
		break;
	case 53:
		name = "SSH_MSG_USERAUTH_BANNER";
		break;
	case 60:
		name = "SSH_MSG_USERAUTH_PK_OK (or SSH_MSG_USERAUTH_INFO_REQUEST)";
		break;
	case 61:
		name = "SSH_MSG_USERAUTH_INFO_RESPONSE";
		break;
	case 63:
		name = "SSH_MSG_USERAUTH_GSSAPI_EXCHANGE_COMPLETE";
		break;
	case 64:
		name = "SSH_MSG_USERAUTH_GSSAPI_ERROR";
		break;
	case 65:
		name = "SSH_MSG_USERAUTH_GSSAPI_ERRTOK";
		break;
	case 66:
		name = "SSH_MSG_USERAUTH_GSSAPI_MIC";
		break;
	case 80:
		name = "SSH_MSG_GLOBAL_REQUEST";
		break;
	case 81:
		name = "SSH_MSG_REQUEST_SUCCESS";
		break;
	case 82:
		name = "SSH_MSG_REQUEST_FAILURE";
		break;
	case 90:
		name = "SSH_MSG_CHANNEL_OPEN";
		break;
	case 91:
		name = "SSH_MSG_CHANNEL_OPEN_CONFIRMATION";
		break;
	case 92:
		name = "SSH_MSG_CHANNEL_OPEN_FAILURE";
		break;
	case 93:
		name = "SSH_MSG_CHANNEL_WINDOW_ADJUST";
		break;
	case 94:
		name = "SSH_MSG_CHANNEL_DATA";
		break;
	case 95:
		name = "SSH_MSG_CHANNEL_EXTENDED_DATA";
		break;
	case 96:
		name = "SSH_MSG_CHANNEL_EOF";
		break;
	case 97:
		name = "SSH_MSG_CHANNEL_CLOSE";
		break;
	case 98:
		name = "SSH_MSG_CHANNEL_REQUEST";
		break;
	case 99:
		name = "SSH_MSG_CHANNEL_SUCCESS";
		break;
	case 100:
		name = "SSH_MSG_CHANNEL_FAILURE";
		break;
	}
	if (bytes[start] == 94 && ! logChannelData) {
		includeBytes = false;
	}
	// Pads the type number to three columns: 5 gets two spaces, 94 one and 100 none.
	string spacing = bytes[start] >= 100 ? "" : bytes[start] >= 10 ? " " : "  ";
	builder .T("[SSH] %s packet type (%d)%s%s.", new object[] {outgoing ? "Outgoing" : "Incoming", bytes[start], spacing, name});
	if (includeBytes) {
		builder .f(RHH.d);
		builder .h(bytes, start, bytes.Length-start);
	}
	return builder.f();
	}
	/// <summary>
	/// Adds a line ending if missing and forwards to xZ only when LogDebug is on.
	/// </summary>
	private void DebugLog(string message) {
	if (logDebug) {
		if (! message .EndsWith(RHH.d, System.StringComparison.Ordinal)) {
		message += RHH.d;
		}
		xZ("[Debug] " + message);
	}
	}
	private string HexDump(byte[] data) {
	return HexDump(data, 0, data.Length);
	}
	/// <summary>
	/// Formats 16 bytes per line, each as RHz.NR output followed by a space.
	/// </summary>
	private string HexDump(byte[] data, int offset, int count) {
	RCU builder = new RCU();
	int position = offset;
	int end = System.Math.Min(data.Length, offset+count);
	while (position<end) {
		for (int column = 0; column<16 && position<data.Length; column ++, position ++) {
		builder .bO(RHz.NR(data[position], 1, true));
		builder .bO(" ");
		}
		builder .bO(RHH.d);
	}
	return builder .p();
	}
	/// <summary>
	/// Sends to the level-filtered log and to the xZ hook at level 1.
	/// </summary>
	public void HW(string message) {
	YI(1, message);
	}
	/// <summary>
	/// xZ receives every message regardless of logLevel; only the n call below is filtered.
	/// </summary>
	public void YI(int level, string message) {
	n(level, message, kay);
	xZ(message);
	}
	public void HA(string message) {
	n(1, message, kay);
	}
	public void YT(string message, string category) {
	n(3, message, category);
	}
	public void YD(string message, string category) {
	n(2, message, category);
	}
	/// <summary>
	/// Messages with a level above logLevel are dropped, so level 0 suppresses even level-1
	/// messages.
	/// </summary>
	public void n(int level, string message, string category) {
	if (level>logLevel) {
		return ;
	}
	base.H(level, message, category);
	}
	/// <summary>
	/// True only for the two x509v3 signature names; a name failing the RHz.Lx check returns false
	/// first.
	/// </summary>
	protected internal static bool HN(string algorithm) {
	if (RHz.Lx(algorithm)) {
		return false;
	}
	return RHz.It(algorithm, "x509v3-sign-rsa") || RHz.It(algorithm, "x509v3-sign-dss");
	}
	/// <summary>
	/// After the base handling, the keep-alive count and key-exchange state go back to 0, so the
	/// next session starts unestablished.
	/// </summary>
	public override void mZ(int code, string description) {
	base.mZ(code, description);
	UL = 0;
	MP = 0;
	}
	public override void mj(int code, string description) {
	base.mj(code, description);
	UL = 0;
	}
	/// <summary>
	/// Called when the socket can take more data; clears the would-block bit (4) on channels and
	/// resumes them through Hl(1).
	/// </summary>
	public override void ti() {
	Hl(1);
	}
	/// <summary>
	/// Hooks for channel EOF, extended data and becoming writable; empty here, so those events are
	/// ignored unless a subclass overrides them.
	/// </summary>
	protected internal virtual void xr(ReU channel) {
	}
	protected internal virtual void Vi(ReU channel, iTz packet) {
	}
	protected internal virtual void il(ReU channel) {
	}
	/// <summary>
	/// The two bytes g writes once at the start of each outgoing compression stream, before the
	/// first compressed output.
	/// </summary>
	private static byte[] ZlibHeader = new byte[] {120, 156};
}
