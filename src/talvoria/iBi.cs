/*
 * Holds the settings and the per-message state of an ebMS 3.0 messaging component, and reads,
 * checks, answers and builds messages on top of the Rsk reader/builder in gps. Inbound, JS resets
 * gps, feeds it the input stream and runs ParseMessaging, which sends each UserMessage and
 * SignalMessage child into the shared fields. JU then checks for duplicates, runs gps.KE, enforces
 * the signature and encryption requirements and calls JE, which writes payloads, records
 * message-id marker files and builds a receipt through f and BuildReceipt. Outbound, the
 * five-argument f builds a Messaging header with user message, receipt, pull request and error
 * signals and hands it to a new Rsk configured from these settings. AU tracks progress (1 read, 2
 * parsed, 3 receipt built) so steps are not repeated, AddError collects ebMS errors in goz, and tF
 * restores the defaults.
 */
using System;
using System.Text;
using System.Globalization;
namespace talvoria {
	internal abstract class iBi : ikk, iBz, RRN {
		private const int PropertyTypeCustom = 0;
		private const int PropertyTypeMime = 1;
		private const int KeyReferenceIssuerSerial = 0;
		private const int KeyReferenceSki = 1;
		private const int KeyReferenceDirect = 2;
		public const int gnm = 0;
		public const int gnn = 1;
		public const int gno = 2;
		/// <summary>
		/// b, gnp and P are the only profile values qD accepts; gnp and b also apply preset
		/// security defaults, and BuildUserMessage changes its output when the profile is gnp.
		/// </summary>
		public const int b = 2;
		public const int gnp = 1;
		public const int gnq = 0;
		public const int gnr = 0;
		public const int k = 1;
		public const int gns = 2;
		public const int h = 3;
		public const int N = 4;
		public const int gnt = 5;
		public const int P = 0;
		public const int gnu = 1;
		public const int gnv = 0;
		public const int gnw = 1;
		public const int t = 2;
		/// <summary>
		/// gny is the ebMS core namespace that WriteError uses for Error elements; BuildReceipt
		/// writes NonRepudiationInformation with the gnz prefix in the namespace held by goa.
		/// </summary>
		public const string gnx = "eb3";
		public const string gny = "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/";
		public const string gnz = "ebbp";
		public const string goa = "http://docs.oasis-open.org/ebxml-bp/ebbp-signals-2.0";
		public const int gob = 0;
		public const int E = 1;
		public const int goc = 2;
		public const int god = 4;
		public const int Af = 8;
		/// <summary>
		/// When this is 1, BuildUserMessage gzips outgoing parts, subject to compressXmlPayloads
		/// and each part's MIME type; profiles gnp and b set it to 1.
		/// </summary>
		private int compressionMode;
		/// <summary>
		/// When true, JU looks for message-id marker files in the log directory and JE creates
		/// them; duplicateDetected holds the result of the last JU check and is never thrown as an
		/// error.
		/// </summary>
		private bool detectDuplicates;
		private bool duplicateDetected;
		/// <summary>
		/// Mode value read in JS and JE: 2 suppresses receipt creation in JE and makes read
		/// failures in JS non-fatal; 1 keeps a read failure silent only when the captured message
		/// text is empty or matches "200 OK".
		/// </summary>
		protected internal int AG;
		/// <summary>
		/// Current profile, one of P, gnp or b, set by qD and reset to P by tF.
		/// </summary>
		protected internal int AX;
		/// <summary>
		/// True when goo was set explicitly through qf; BuildUserMessage then keeps that id instead
		/// of generating one, and SetMessageId does not move log files.
		/// </summary>
		protected internal bool gor;
		/// <summary>
		/// When both this and gpi are set, JS (on a read failure) and JU (always, in its finally
		/// block) close the input stream and clear both fields.
		/// </summary>
		protected internal bool gpc;
		private iTs certStore;
		private iTs receiverCert;
		private iTs signerCert;
		/// <summary>
		/// Set by ParseUserMessage and cleared by rb; JE writes payloads and builds a receipt only
		/// while it is true.
		/// </summary>
		private bool userMessageFound;
		/// <summary>
		/// Log helper shared with gps, which receives the same instance in the constructor and in
		/// every request built by f.
		/// </summary>
		protected internal iBC gph;
		/// <summary>
		/// Input stream for the next read: qY sets it from bytes and JS passes it to gps.
		/// </summary>
		protected internal RCD gpi;
		protected internal bool gpl; // UseStatusCodeOnly
		protected internal bool gpm; // WarnOnReceiptFailure
		private bool requireEncryption;
		private bool requireSignature;
		private int allowedSigningTokenFormat;
		/// <summary>
		/// Bit set filled while parsing: 1 for PullRequest, 2 for UserMessage, 4 for Receipt, 8 for
		/// Error. rb does not clear it, so bits collect across parses until tF resets it; JU
		/// enforces RequireSignature and RequireEncryption only when bit 2 is set.
		/// </summary>
		private int messageType;
		private bool allowWarnings;
		/// <summary>
		/// Processing stage: JS sets 1 after reading, JU sets 2 before JE, f sets 3 after building
		/// a receipt. JU returns early at 2 or more and f returns early at 3 or more.
		/// </summary>
		protected internal int AU;
		/// <summary>
		/// Reader for the incoming message and its attachments; JS resets and refills it for each
		/// read.
		/// </summary>
		protected internal Rsk gps;
		/// <summary>
		/// Holds a 1201 failure from ParseMessaging during JS, so the read can still finish; JU
		/// runs ParseMessaging again after gps.KE and clears this field when it succeeds.
		/// </summary>
		protected internal RBi l;
		private int signingTokenFormat;
		private int encryptionTokenFormat;
		private bool verifySignerCertChain;
		private int ttl;
		private bool signTtl;
		private bool enableSendingSoap;
		private bool writeLogFilesToEvent;
		private bool enableTokenReferenceTokenType;
		private string componentName = "";
		private string asyncReceiptInfoDir = "";
		private string dataOutputDir = "";
		private bool compressXmlPayloads = true;
		private string encryptionAlgorithm = "AES128GCM";
		private string keyEncryptionAlgorithm = "http://www.w3.org/2009/xmlenc11#rsa-oaep";
		private string rsaHashAlgorithm = "SHA256";
		private string referenceHashAlgorithm = "SHA256";
		private string mgf1HashAlgorithm = "SHA256";
		private string oaepParams = "";
		private string idRight = "nsoftware";
		private string soapPrefix = "soapenv";
		private string ebPrefix = "eb3";
		/// <summary>
		/// goo is the current UserMessage MessageId, gop the id exactly as parsed, and goq the
		/// parsed Timestamp.
		/// </summary>
		protected internal string goo = "";
		protected internal string gop = "";
		protected internal string goq = "";
		/// <summary>
		/// RefToMessageId of the parsed UserMessage; qt sets it for outgoing use.
		/// </summary>
		protected internal string d = "";
		protected internal string x = ""; // PullMessageId.
		/// <summary>
		/// Timestamp of the PullRequest signal, parsed or generated, paired with the id in x.
		/// </summary>
		protected internal string gos = "";
		protected internal string got = ""; // PullRefToMessageId.
		protected internal string gou = ""; // PullConversationId.
		protected internal string O = ""; // PullAgreementRef.
		protected internal string gov = ""; // PullService.
		protected internal string vt = ""; // PullServiceType.
		protected internal string vv = ""; // PullAction.
		/// <summary>
		/// vM and vU are the receipt signal's MessageId and Timestamp; vr and vB are the same pair
		/// for the error signal. rb clears all four before each parse.
		/// </summary>
		protected internal string vM = "";
		protected internal string vU = "";
		protected internal string vr = "";
		protected internal string vB = "";
		protected internal string vL = ""; // OriginalSOAPMessage.
		/// <summary>
		/// MessageId of the original outgoing message, taken from the text given to OI or from the
		/// copy stored in asyncReceiptInfoDir; qI requires a receipt's RefToMessageId to equal it.
		/// </summary>
		protected internal string vy = "";
		/// <summary>
		/// gow holds the From party and gox the To party: their PartyIds, types and Role.
		/// </summary>
		protected internal iBw gow = new iBw(true);
		protected internal iBw gox = new iBw(false);
		/// <summary>
		/// vF is the AgreementRef value; vq and ve are the Service and its type, vs the Action and
		/// vW the ConversationId of the current UserMessage.
		/// </summary>
		protected internal string vF = "";
		protected internal string va = ""; // AgreementRefType.
		protected internal string vh = ""; // AgreementRefPMode.
		protected internal string vq = "";
		protected internal string ve = "";
		protected internal string vs = "";
		protected internal string vW = "";
		/// <summary>
		/// MPC value (vP): written as the mpc attribute on outgoing UserMessage and PullRequest,
		/// and compared with the mpc of a received UserMessage.
		/// </summary>
		protected internal string vP = "";
		/// <summary>
		/// u holds message properties (iBP), goy payload parts (iBf) and goz ebMS errors (iBN);
		/// parsing fills all three and outbound building reads them.
		/// </summary>
		protected internal RCi u = new RCi();
		protected internal RCi goy = new RCi();
		protected internal RCi goz = new RCi();
		/// <summary>
		/// gpa is the receipt this side produces (or that qn supplies); gpb is the last receipt
		/// parsed by ry.
		/// </summary>
		protected internal iBO gpa = new iBO();
		protected internal iBO gpb = new iBO();
		private string signatureAlgorithm = "SHA256";
		/// <summary>
		/// When it holds any certificates, f passes them to the request and BuildUserMessage flags
		/// each attachment through px.
		/// </summary>
		private RCi recipientCerts = new RCi();
		private bool closeStreamAfterProcessing = true;
		private string logOptions = "all";
		private int logLevel = 1;
		private byte[] inputData = RHH.kzw;
		protected internal RCi gpk = new RCi();
		protected internal bool V = true; // BufferRequest
		protected internal string vk = ""; // TempPath
		private string allowedSigningTokenType = "";
		private string allowedEncryptionTokenType = "";
		private bool useNonce = true;
		private string filenameProperty = "";
		private bool attachXmlFiles = true;
		private bool buildInclusiveNamespaces = true;
		private bool transformReceipt = true;
		private bool normalizeIssuerSubject = true;
		private bool forceSigningCert = true;
		private bool quoteFilename = true;
		/// <summary>
		/// WSSE header payload node strings; JU copies them from gps after KE, and f passes them to
		/// each new request.
		/// </summary>
		private RCi wsseHeaderPayloadNodes = new RCi();
		private int contentTransferEncoding = 4;
		/// <summary>
		/// Filled by the SignerCACert setting, where a leading "+" appends and any other value
		/// replaces the list; JU passes it to gps.
		/// </summary>
		private RCi signerCaCerts = new RCi();
		/// <summary>
		/// "name=value" entries, currently only from DebugSymmetricKey, that JS forwards one by one
		/// to gps.M before reading.
		/// </summary>
		private RCi stackSettings = new RCi();
		/// <summary>
		/// Wires gph into gps before anything else so that reading and logging share one log
		/// helper, then sets the default prefixes.
		/// </summary>
		public iBi(string name, object parent, object key) : base(parent, key) {
			componentName = name;
			gph = new iBC(this);
			gps = new Rsk(this, key);
			gps.jI(gph);
			Ew("1.1");
			Ef("IPWorks EDI " + name + " Component - www.vendor.example");
			AX = 0;
			ebPrefix = "eb3";
			soapPrefix = "soapenv";
			enableSendingSoap = false;
		}
		public bool B() {
			return enableTokenReferenceTokenType;
		}
		public void q(bool value) {
			enableTokenReferenceTokenType = value;
		}
		public int J() {
			return contentTransferEncoding;
		}
		public void D(int value) {
			contentTransferEncoding = value;
		}
		public iBw BC() {
			return gow;
		}
		public void qO(iBw value) {
			gow = value;
		}
		public iBw BI() {
			return gox;
		}
		public void qq(iBw value) {
			gox = value;
		}
		public string a() {
			return got;
		}
		public void f(string value) {
			got = value;
		}
		public string q() {
			return gou;
		}
		public void n(string value) {
			gou = value;
		}
		public string n() {
			return O;
		}
		public void c(string value) {
			O = value;
		}
		public string K() {
			return gov;
		}
		public void a(string value) {
			gov = value;
		}
		public string v() {
			return vt;
		}
		public void e(string value) {
			vt = value;
		}
		public string o() {
			return vv;
		}
		public void s(string value) {
			vv = value;
		}
		/// <summary>
		/// Resizes the node list; B and the two-argument a check the index against this size,
		/// returning "" for an out-of-range read and ignoring an out-of-range write.
		/// </summary>
		public int M() {
			return wsseHeaderPayloadNodes.T();
		}
		public void Y(int value) {
			wsseHeaderPayloadNodes.U(value);
		}
		public string B(int index) {
			if (index >= 0 && index < wsseHeaderPayloadNodes.T()) {
				return (string)wsseHeaderPayloadNodes.s(index);
			}
			return "";
		}
		public void a(int index, string value) {
			if (index >= 0 && index < wsseHeaderPayloadNodes.T()) {
				wsseHeaderPayloadNodes.Y(value, index);
			}
		}
		public void p(bool value) {
			this.quoteFilename = value;
		}
		public bool I() {
			return this.quoteFilename;
		}
		public bool f() {
			return normalizeIssuerSubject;
		}
		public void J(bool value) {
			normalizeIssuerSubject = value;
		}
		public bool U() {
			return transformReceipt;
		}
		public void I(bool value) {
			transformReceipt = value;
		}
		public bool Y() {
			return buildInclusiveNamespaces;
		}
		public void z(bool value) {
			buildInclusiveNamespaces = value;
		}
		public int BG() {
			return signingTokenFormat;
		}
		public void Oq(int value) {
			signingTokenFormat = value;
		}
		public int BB() {
			return this.encryptionTokenFormat;
		}
		public void OD(int value) {
			this.encryptionTokenFormat = value;
		}
		public string BJ() {
			return logOptions;
		}
		/// <summary>
		/// Also forwards the value to gps, which is null only during construction.
		/// </summary>
		public void Of(string value) {
			logOptions = value;
			if (gps != null) {
				gps.jQ(value);
			}
		}
		public string Ba() {
			return gph.w();
		}
		public void On(string value) {
			gph.L(value);
		}
		public string Jt() {
			return signatureAlgorithm;
		}
		/// <summary>
		/// Lowercases with the invariant culture and maps known aliases to a canonical name, for
		/// example "SHA-1" becomes "sha-1" and then "SHA1", and "sha-256" becomes "SHA256". Null or
		/// "" clears the algorithm; any unmatched value throws 601 and leaves the current value
		/// unchanged.
		/// </summary>
		public void qs(string value) {
			if (value == null) {
				value = "";
			}
			value = value.ToLower(System.Globalization.CultureInfo.InvariantCulture);
			if (value.Equals("")) {
				signatureAlgorithm = "";
				return;
			}
			if (value.Equals("sha1") || value.Equals("sha-1") || value.Equals("1.3.14.3.2.26")) {
				signatureAlgorithm = "SHA1";
				return;
			}
			if (value.Equals("md5") || value.Equals("1.2.840.113549.2.5")) {
				signatureAlgorithm = "MD5";
				return;
			}
			if (value.Equals("sha-256") || value.Equals("sha256") || value.Equals("1.3.14.3.2.26")) {
				signatureAlgorithm = "SHA256";
				return;
			}
			if (value.Equals("sha-384") || value.Equals("sha384") || value.Equals("1.3.14.3.2.26")) {
				signatureAlgorithm = "SHA384";
				return;
			}
			if (value.Equals("sha-512") || value.Equals("sha512") || value.Equals("1.3.14.3.2.26")) {
				signatureAlgorithm = "SHA512";
				return;
			}
			if (value.Equals("sha-224") || value.Equals("sha224") || value.Equals("1.3.14.3.2.26")) {
				signatureAlgorithm = "SHA224";
				return;
			}
			throw new RBi(601, "Unsupported signature algorithm.");
		}
		public string BH() {
			return vL;
		}
		/// <summary>
		/// Parses the stored text and copies the UserMessage MessageId into vy through Oz; when
		/// that path is missing, vy keeps its earlier value.
		/// </summary>
		public void OI(string value) {
			vL = value;
			iNz xWriter = new iNz(null, this.R());
			xWriter.fn(true);
			xWriter.Si(this.vL);
			if (xWriter.Bo("/Envelope/Header/Messaging/UserMessage/MessageInfo/MessageId")) {
				xWriter.Bj("/Envelope/Header/Messaging/UserMessage/MessageInfo/MessageId");
				this.Oz (xWriter.FY());
			}
		}
		public string Bo() {
			return vy;
		}
		public void Oz(string value) {
			vy = value;
		}
		public int BM() {
			return this.AG;
		}
		public void qu(int value) {
			this.AG = value;
		}
		public iTs Bf() {
			return receiverCert;
		}
		public void qH(iTs value) {
			receiverCert = value;
		}
		public string BW() {
			return asyncReceiptInfoDir;
		}
		public void Oc(string value) {
			asyncReceiptInfoDir = value;
		}
		public RCi JG() {
			return u;
		}
		public iBO JB() {
			return gpb;
		}
		public iBO JJ() {
			return gpa;
		}
		public void qn(iBO value) {
			gpa = value;
		}
		public RCi Bd() {
			return goy;
		}
		public RCi BU() {
			return goz;
		}
		public string BY() {
			return goo;
		}
		/// <summary>
		/// Marks the id as set by the caller, so BuildUserMessage reuses it instead of generating a
		/// new one.
		/// </summary>
		public void qf(string value) {
			goo = value;
			gor = true;
		}
		public string BZ() {
			return d;
		}
		public int JH() {
			return messageType;
		}
		public bool Jo() {
			return attachXmlFiles;
		}
		public void qp(bool value) {
			attachXmlFiles = value;
		}
		public string Jn() {
			return vF;
		}
		public void qk(string value) {
			vF = value;
		}
		public string JK() {
			return va;
		}
		public void qG(string value) {
			va = value;
		}
		public string Jl() {
			return vh;
		}
		public void qe(string value) {
			vh = value;
		}
		public string Ja() {
			return vq;
		}
		public void qc(string value) {
			vq = value;
		}
		public string JW() {
			return ve;
		}
		public void qV(string value) {
			ve = value;
		}
		public string Jq() {
			return vs;
		}
		public void qa(string value) {
			vs = value;
		}
		public string BP() {
			return vW;
		}
		public void qW(string value) {
			vW = value;
		}
		public bool BE() {
			return duplicateDetected;
		}
		/// <summary>
		/// Accepts only P, gnp or b and throws 1219 for anything else. gnp turns on compression
		/// (mode 1), XML attachments, AES128GCM, duplicate detection and SHA256 for signing, RSA,
		/// reference and MGF1 hashing; b applies the same except duplicate detection, and also
		/// requires encryption and signature and sets both token formats to gnn. P only stores the
		/// value, so settings from an earlier preset stay in place.
		/// </summary>
		public void qD(int value) {
			if (value != b && value != gnp && value != P) {
				throw new RBi(1219, "Invalid profile value: " + value.ToString());
			}
			this.AX = value;
			if (value == gnp) {
				this.Oe(1);
				this.qp(true);
				this.Os("AES128GCM");
				this.detectDuplicates = true;
				this.qs("SHA256");
				this.OY("SHA256");
				this.qm("SHA256");
				this.OB("SHA256");
			}
			if (value == b) {
				this.Oe(1);
				this.qp(true);
				this.Os("AES128GCM");
				this.Hl(true);
				this.HJ(true);
				this.qs("SHA256");
				this.OY("SHA256");
				this.qm("SHA256");
				this.OB("SHA256");
				this.OD(gnn);
				this.Oq(gnn);
			}
		}
		public void Oa(string value) {
			vP = value;
		}
		public string Bq() {
			return vP;
		}
		public int Bn() {
			return this.compressionMode;
		}
		public void Oe(int value) {
			this.compressionMode = value;
		}
		public string Bl() {
			return encryptionAlgorithm;
		}
		public void Os(string value) {
			encryptionAlgorithm = value;
		}
		public void OY(string value) {
			rsaHashAlgorithm = value;
		}
		public string BK() {
			return rsaHashAlgorithm;
		}
		public string Bt() {
			return mgf1HashAlgorithm;
		}
		public void OB(string value) {
			mgf1HashAlgorithm = value;
		}
		public void Op(string value) {
			oaepParams = value;
		}
		public string Br() {
			return oaepParams;
		}
		public void qt(string value) {
			d = value;
		}
		public RCi Bv() {
			return recipientCerts;
		}
		public iTs Bx() {
			return certStore;
		}
		public void OJ(iTs value) {
			certStore = value;
		}
		public int BS() {
			return AX;
		}
		public iTs Jr() {
			return signerCert;
		}
		public void qr(iTs value) {
			signerCert = value;
		}
		public byte[] Jv() {
			return inputData;
		}
		/// <summary>
		/// Passes the slice produced by RHz.D for data, offset and length on to qY.
		/// </summary>
		public void D(byte[] data, int offset, int length) {
			qY (RHz.D(data, offset, length));
		}
		/// <summary>
		/// Null is treated as empty. Empty input leaves gpi null, so the next read gets no stream;
		/// otherwise the bytes are wrapped in an RCj stream.
		/// </summary>
		public void qY(byte[] value) {
			gpi = null;
			value = value == null ? RHH.kzw : value;
			if (value.Length != 0) {
				gpi = new RCj(value);
			}
		}
		public string Jx() {
			// The string form of gpk is produced and parsed by ifT.
			return ifT.D (gpk);
		}
		public void qB(string value) {
			ifT.U(gpk, value);
		}
		public bool JM () {
			return allowWarnings;
		}
		public void ql(bool value) {
			allowWarnings = value;
		}
		public bool JC() {
			return forceSigningCert;
		}
		public void qJ(bool value) {
			forceSigningCert = value;
		}
		public string JI() {
			return referenceHashAlgorithm;
		}
		public void qm(string value) {
			referenceHashAlgorithm = value;
		}
		public string Jf() {
			return keyEncryptionAlgorithm;
		}
		/// <summary>
		/// Maps the short names "RSA-v1.5", "RSA-OAEP" and "RSA-OAEP-XMLENC11" to their XML
		/// Encryption algorithm URIs, for example "RSA-OAEP" becomes the rsa-oaep-mgf1p URI; any
		/// other value, URIs included, is stored as given.
		/// </summary>
		public void qx (string value) {
			if (RHz.It(value, "RSA-v1.5")) {
				value = "http://www.w3.org/2001/04/xmlenc#rsa-1_5";
			} else if (RHz.It(value, "RSA-OAEP")) {
				value = "http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p";
			} else if (RHz.It (value, "RSA-OAEP-XMLENC11")) {
				value = "http://www.w3.org/2009/xmlenc11#rsa-oaep";
			}
			keyEncryptionAlgorithm = value;
		}
		public override void tC () {
			this.tF ();
		}
		/// <summary>
		/// Restores the per-message state and most settings to their construction defaults, resets
		/// gps through KX, and sets AU and messageType back to 0 so a new message can be read and
		/// parsed. Certificates, idRight, TTL, signTTL, the buffering and status flags, logOptions
		/// and the WSSE node list are not touched here.
		/// </summary>
		protected internal override void tF () {
			base.tF ();
			this.AU = 0;
			this.gpi = null;
			this.inputData = RHH.kzw;
			goo = "";
			gop = "";
			gor = false;
			goq = "";
			d = "";
			gow.s ();
			gox.s ();
			vF = "";
			va = "";
			vh = "";
			vq = "";
			ve = "";
			vs = "";
			vW = "";
			u.Clear ();
			goy.Clear ();
			x = "";
			gos = "";
			got = "";
			gou = "";
			O = "";
			gov = "";
			vt = "";
			vv = "";
			vM = "";
			vU = "";
			vr = "";
			vB = "";
			vk = "";
			this.AX = P;
			goz.Clear ();
			gpa.p ();
			gpb.p ();
			gps.KX ();
			this.AG = 0;
			this.compressionMode = 0;
			encryptionAlgorithm = "AES128GCM";
			keyEncryptionAlgorithm = "http://www.w3.org/2009/xmlenc11#rsa-oaep";
			rsaHashAlgorithm = "SHA256";
			referenceHashAlgorithm = "SHA256";
			mgf1HashAlgorithm = "SHA256";
			vL = "";
			vy = "";
			vP = "";
			asyncReceiptInfoDir = "";
			dataOutputDir = "";
			compressXmlPayloads = true;
			this.detectDuplicates = false;
			duplicateDetected = false;
			closeStreamAfterProcessing = true;
			logLevel = 1;
			requireEncryption = false;
			requireSignature = false;
			allowedSigningTokenType = "";
			allowedSigningTokenFormat = 0;
			allowedEncryptionTokenType = "";
			useNonce = true;
			filenameProperty = "";
			messageType = 0;
			attachXmlFiles = true;
			allowWarnings = false;
			ebPrefix = "eb3";
			soapPrefix = "soapenv";
			signingTokenFormat = 0;
			this.encryptionTokenFormat = 0;
			buildInclusiveNamespaces = true;
			transformReceipt = true;
			normalizeIssuerSubject = true;
			forceSigningCert = true;
			stackSettings.Clear ();
		}
		public void I(string refToMessageId, string soapMessage) {
			this.f(refToMessageId, soapMessage, "");
		}
		/// <summary>
		/// Builds the receipt at most once per message: with AU at 3 or above it only logs. After a
		/// successful build AU becomes 3.
		/// </summary>
		public void f(string refToMessageId, string soapMessage, string securityPath) {
			if (this.AU >= 3) {
				this.T(2, "The receipt is already created and will not be re-created.");
				return;
			}
			this.T(1, "Creating receipt.");
			this.BuildReceipt(refToMessageId, soapMessage, securityPath);
			this.AU = 3;
			this.T(1, "Finished creating receipt.");
		}
		/// <summary>
		/// Checks a received receipt against the original outgoing message; a receipt with empty
		/// content is skipped. Failures record error 1214 through AddError and throw 1214. On
		/// success the stored copy of the original is deleted from asyncReceiptInfoDir.
		/// </summary>
		protected internal void qI(iBO receipt) {
			if (!RHz.Lx(receipt.o())) {
				if (RHz.Lx(receipt.B())) {
					this.AddError(1214);
					throw new RBi(1214, "RefToMessageId of the receipt is empty.");
				}
				iNz receiptXml, originalXml;
				// When the original id or text is missing, the original is loaded from
				// asyncReceiptInfoDir as "<RefToMessageId>.msg", the file Hf saved when sending,
				// and vy is taken from its UserMessage.
				if (RHz.Lx(vy) || RHz.Lx(vL)) {
					if (!RHz.Lx(asyncReceiptInfoDir)) {
						string refId = receipt.B();
						if (!RHz.Lx(refId)) {
							vL = this.ReadOriginalMessage(refId);
							if (RHz.Lx(vL)) {
								this.T(0, "Original message was not found in the AsyncReceiptInfoDir: " + this.BW());
								this.AddError(1214);
								throw new RBi(1214, "Original message was not found in the AsyncReceiptInfoDir.");
							}
							iNz xSoap = new iNz(null, new object());
							xSoap.fn(true);
							xSoap.Si(vL);
							string sPath = "/Envelope/Header/Messaging/UserMessage";
							if (xSoap.Bo(sPath)) {
								iNB userMsg = xSoap.BI(sPath);
								vy = RsT.M(userMsg, "MessageId", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/");
							}
						}
					}
					if (RHz.Lx(vy) || RHz.Lx(vL)) {
						this.AddError(1214);
						throw new RBi(1214, "OriginalSOAPMessage is empty.");
					}
				}
				if (!vy.Equals(receipt.B())) {
					this.AddError(1214);
					throw new RBi(1214, "The message Id in the receipt does not match the original message Id.");
				}
				receiptXml = new iNz(this, this.r);
				receiptXml.fn(true);
				receiptXml.Si(receipt.o());
				originalXml = new iNz(this, this.r);
				originalXml.fn(true);
				originalXml.Si(vL);
				// Signed form: each Reference in the original SignedInfo needs a
				// MessagePartNRInformation whose Reference has the same URI and the same
				// DigestValue. For example, if the original signs "#body" and "cid:p1" and the
				// receipt lists only "#body", the loop ends with found false for "cid:p1" and
				// throws.
				if (receiptXml.Bo("/Receipt/NonRepudiationInformation")) {
					iNB nrInfo = receiptXml.BI("/Receipt/NonRepudiationInformation");
					iNB signedInfo = originalXml.BI("/Envelope/Header/Security/Signature/SignedInfo");
					// A receipt with NonRepudiationInformation cannot be checked against an
					// original that has no Signature.
					if (signedInfo == null) {
						this.AddError(1214);
						throw new RBi(1214, "The original message was not signed, but the receipt is signed.");
					}
					for (int i = 0; i < signedInfo.tR(); i++) {
						iNB reference = signedInfo.ra(i);
						if (reference.D("Reference")) {
							string uri = this.q(reference, "URI", true);
							bool found = false;
							for (int j = 0; j < nrInfo.tR(); j++) {
								iNB partInfo = nrInfo.ra(j);
								if (partInfo.D("MessagePartNRInformation")) {
									iNB receiptRef = this.s(partInfo, "Reference", true);
									string receiptUri = this.q(receiptRef, "URI", true);
									if (uri.Equals(receiptUri)) {
										found = true;
										if (!this.w(reference, "DigestValue", true).Equals(this.w(receiptRef, "DigestValue", true))) {
											this.AddError(1214);
											throw new RBi(1214, "Receipt digest does not match (part " + uri + ").");
										}
									}
								}
							}
							if (!found) {
								this.AddError(1214);
								throw new RBi(1214, "Receipt digest does not match (part " + uri + ").");
							}
						}
					}
				} else {
					// Unsigned form: the receipt's UserMessage must match the original's, tried in
					// order as raw text, raw text with RHH.d line breaks turned into "\n",
					// exclusive canonical form, and canonical form built with the extra false
					// flags compared directly or through RsT.B.
					iNB userMsg = this.s(originalXml.BI("/Envelope/Header/Messaging"), "UserMessage", true);
					string receiptPart = RsT.Y(receipt.o(), "/Receipt/UserMessage", "http://www.w3.org/2001/10/xml-exc-c14n#", "");
					string originalPart = originalXml.g(userMsg.emh, userMsg.emi);
					if (!receiptPart.Equals(originalPart) && !receiptPart.Equals(originalPart.Replace(RHH.d, "\n"))) {
						string canonicalOriginal = RsT.Y(vL, "/Envelope/Header/Messaging/UserMessage", "http://www.w3.org/2001/10/xml-exc-c14n#", "");
						if (!receiptPart.Equals(canonicalOriginal)) {
							receiptPart = RsT.Y(receipt.o(), "/Receipt/UserMessage", "http://www.w3.org/2001/10/xml-exc-c14n#", "", false, false);
							canonicalOriginal = RsT.Y(vL, "/Envelope/Header/Messaging/UserMessage", "http://www.w3.org/2001/10/xml-exc-c14n#", "", false, false);
							if (!receiptPart.Equals(canonicalOriginal) && !RsT.B(canonicalOriginal, receiptPart)) {
								this.AddError(1214);
								throw new RBi(1214, "The UserMessage in the receipt does not match the original message.");
							}
						}
					}
				}
				this.DeleteOriginalMessage(vy);
			}
		}
		/// <summary>
		/// Reads or writes one named setting: setting.w matches the name, setting.T() is true for a
		/// read, which returns the current value, and a write applies the value and falls through
		/// to return "". Names not listed go to the base class. PullMessageId and MessageType can
		/// only be read, and DebugSymmetricKey can only be written.
		/// </summary>
		protected internal override string QZ(RHB setting) {
			if (setting.w("BufferRequest")) {
				if (setting.T()) {
					return V.ToString();
				}
				V = setting.U();
			} else if (setting.w("UseStatusCodeOnly")) {
				if (setting.T()) {
					return gpl.ToString();
				}
				gpl = setting.U();
			} else if (setting.w("WarnOnReceiptFailure")) {
				if (setting.T()) {
					return gpm.ToString();
				}
				gpm = setting.U();
			} else if (setting.w("TempPath")) {
				if (setting.T()) {
					return vk ?? "";
				}
				vk = setting.e();
			} else if (setting.w("LogOptions")) {
				if (setting.T()) {
					return this.BJ();
				}
				// LogOptions is lowercased with the invariant culture before Of stores it and
				// forwards it to gps.
				this.Of(setting.e().ToLower(System.Globalization.CultureInfo.InvariantCulture));
			} else if (setting.w("PullMessageId")) {
				if (setting.T()) {
					return this.av();
				}
			} else if (setting.w("CompressXmlPayloads")) {
				if (setting.T()) {
					return this.ax().ToString();
				}
				this.Hr(setting.U());
			} else if (setting.w("DetectDuplicates")) {
				if (setting.T()) {
					return this.detectDuplicates.ToString();
				}
				this.detectDuplicates = setting.U();
			} else if (setting.w("CloseStreamAfterProcessing")) {
				if (setting.T()) {
					return closeStreamAfterProcessing.ToString();
				}
				closeStreamAfterProcessing = setting.U();
			} else if (setting.w("IdRight")) {
				if (setting.T()) {
					return idRight ?? "";
				}
				idRight = setting.e();
			} else if (setting.w("LogLevel")) {
				if (setting.T()) {
					return logLevel.ToString();
				}
				this.Hp(setting.D());
			} else if (setting.w("RequireEncryption")) {
				if (setting.T()) {
					return requireEncryption.ToString();
				}
				this.Hl(setting.U());
			} else if (setting.w("RequireSignature")) {
				if (setting.T()) {
					return requireSignature.ToString();
				}
				this.HJ(setting.U());
			} else if (setting.w("UseNonce")) {
				if (setting.T()) {
					return useNonce.ToString();
				}
				this.Hz(setting.U());
			} else if (setting.w("FilenameProperty")) {
				if (setting.T()) {
					return filenameProperty ?? "";
				}
				filenameProperty = setting.w();
			} else if (setting.w("MessageType")) {
				if (setting.T()) {
					return messageType.ToString();
				}
			} else if (setting.w("AttachXMLFiles")) {
				if (setting.T()) {
					return this.Jo().ToString();
				}
				this.qp(setting.U());
			} else if (setting.w("AllowWarnings")) {
				if (setting.T()) {
					return this.JM().ToString();
				}
				this.ql(setting.U());
			} else if (setting.w("FromIdCount")) {
				if (setting.T()) {
					return this.BC().v().ToString();
				}
				this.BC().D(setting.D());
			} else if (setting.w("FromId")) {
				// Indexed settings take their index from setting.s() and pass it to the party
				// collection, which handles its own range.
				int index = setting.s();
				if (setting.T()) {
					return this.BC().a(index) ?? "";
				}
				this.BC().s(index, setting.e());
			} else if (setting.w("FromIdType")) {
				int index = setting.s();
				if (setting.T()) {
					return this.BC().M(index) ?? "";
				}
				this.BC().B(index, setting.e());
			} else if (setting.w("ToIdCount")) {
				if (setting.T()) {
					return this.BI().v().ToString();
				}
				this.BI().D(setting.D());
			} else if (setting.w("ToId")) {
				int index = setting.s();
				if (setting.T()) {
					return this.BI().a(index) ?? "";
				}
				this.BI().s(index, setting.e());
			} else if (setting.w("ToIdType")) {
				int index = setting.s();
				if (setting.T()) {
					return this.BI().M(index) ?? "";
				}
				this.BI().B(index, setting.e());
			} else if (setting.w("agreementRefPMode")) {
				if (setting.T()) {
					return this.Jl() ?? "";
				}
				this.qe(setting.e());
			} else if (setting.w("agreementRefType")) {
				if (setting.T()) {
					return this.JK() ?? "";
				}
				this.qG(setting.e());
			} else if (setting.w("RSAHashAlgorithm") || setting.w("OAEPRSAHashAlgorithm")) {
				if (setting.T()) {
					return this.BK() ?? "";
				}
				this.OY(setting.e());
			} else if (setting.w("MGF1HashAlgorithm") || setting.w("OAEPMGF1HashAlgorithm")) {
				if (setting.T()) {
					return this.Bt() ?? "";
				}
				this.OB(setting.e());
			} else if (setting.w("OAEPParams")) {
				if (setting.T()) {
					return this.Br() ?? "";
				}
				this.Op(setting.e());
			} else if (setting.w("SigningSecurityTokenFormat")) {
				if (setting.T()) {
					return this.BG().ToString();
				}
				this.Oq(setting.D());
			} else if (setting.w("EncryptionSecurityTokenFormat")) {
				if (setting.T()) {
					return this.BB().ToString();
				}
				this.OD(setting.D());
			} else if (setting.w("BuildInclusiveNamespaces")) {
				if (setting.T()) {
					return this.Y().ToString();
				}
				this.z(setting.U());
			} else if (setting.w("TransformReceipt")) {
				if (setting.T()) {
					return this.U().ToString();
				}
				this.I(setting.U());
			} else if (setting.w("EBPrefix")) {
				if (setting.T()) {
					return this.an() ?? "";
				}
				this.Ha(setting.e());
			} else if (setting.w("SOAPPrefix")) {
				if (setting.T()) {
					return this.al() ?? "";
				}
				this.Hk(setting.e());
			} else if (setting.w("normalizeIssuerSubject")) {
				if (setting.T()) {
					return this.f().ToString();
				}
				this.J(setting.U());
			} else if (setting.w("EDIDataPartId")) {
				int index = setting.s();
				// Reads or sets the href of the payload part at that index; when goy.s yields
				// null, nothing is read or written and "" is returned.
				iBf part = (iBf)goy.s(index);
				if (part != null) {
					if (setting.T()) {
						return part.q();
					}
					part.q(setting.w());
				}
			} else if (setting.w("ForceSigningCert")) {
				if (setting.T()) {
					return this.JC().ToString();
				}
				this.qJ(setting.U());
			} else if (setting.w("ReferenceHashAlgorithm")) {
				if (setting.T()) {
					return this.JI() ?? "";
				}
				this.qm(setting.e());
			} else if (setting.w("KeyEncryptionAlgorithm")) {
				if (setting.T()) {
					return this.Jf() ?? "";
				}
				this.qx(setting.e());
			} else if (setting.w("QuoteFilename")) {
				if (setting.T()) {
					return this.I().ToString();
				}
				this.p(setting.U());
			} else if (setting.w("WsseHeaderPayloadNodesCount")) {
				if (setting.T()) {
					return this.M().ToString();
				}
				this.Y(setting.D());
			} else if (setting.w("WsseHeaderPayloadNode")) {
				int index = setting.s();
				if (setting.T()) {
					return this.B(index) ?? "";
				}
				this.a(index, setting.e());
			} else if (setting.w("PullRefToMessageId")) {
				if (setting.T()) {
					return this.a() ?? "";
				}
				this.f(setting.e());
			} else if (setting.w("PullConversationId")) {
				if (setting.T()) {
					return this.q() ?? "";
				}
				this.n(setting.e());
			} else if (setting.w("PullAgreementRef")) {
				if (setting.T()) {
					return this.n() ?? "";
				}
				this.c(setting.e());
			} else if (setting.w("PullService")) {
				if (setting.T()) {
					return this.K() ?? "";
				}
				this.a(setting.e());
			} else if (setting.w("PullServiceType")) {
				if (setting.T()) {
					return this.v() ?? "";
				}
				this.e(setting.e());
			} else if (setting.w("PullAction")) {
				if (setting.T()) {
					return this.o() ?? "";
				}
				this.s(setting.e());
			} else if (setting.w("ContentTransferEncoding")) {
				if (setting.T()) {
					return this.J().ToString();
				}
				this.D(setting.D());
			} else if (setting.w("SignerCACert")) {
				if (setting.T()) {
					return "";
				}
				string cert = setting.w();
				// A value starting with "+" appends the rest to the CA list, for example "+certB"
				// after "certA" keeps both; a value without "+" replaces the list with that single
				// entry.
				if (cert.StartsWith("+", System.StringComparison.Ordinal)) {
					signerCaCerts.Add(RHz.IM(cert, 1));
				} else {
					signerCaCerts.Clear();
					signerCaCerts.Add(cert);
				}
			} else if (setting.w("VerifySignerCertChain")) {
				if (setting.T()) {
					return verifySignerCertChain.ToString();
				}
				verifySignerCertChain = setting.U();
			} else if (setting.w("TTL")) {
				if (setting.T()) {
					return ttl.ToString();
				}
				ttl = setting.D();
			} else if (setting.w("signTTL")) {
				if (setting.T()) {
					return signTtl.ToString();
				}
				signTtl = setting.U();
			} else if (setting.w("DebugSymmetricKey")) {
				// Written as "DebugSymmetricKey=<value>" into stackSettings, which JS forwards to
				// gps before the next read.
				stackSettings.Add("DebugSymmetricKey=" + setting.e());
			} else if (setting.w("EnableSendingSoap")) {
				if (setting.T()) {
					return enableSendingSoap.ToString();
				}
				enableSendingSoap = setting.U();
			} else if (setting.w("EnableTokenReferenceTokenType")) {
				if (setting.T()) {
					return enableTokenReferenceTokenType.ToString();
				}
				enableTokenReferenceTokenType = setting.U();
			} else if (setting.w("FireEDILogInEvent") || setting.w("WriteLogFilesToEvent")) {
				if (setting.T()) {
					return writeLogFilesToEvent.ToString();
				}
				writeLogFilesToEvent = setting.U();
			} else {
				return base.QZ(setting);
			}
			return "";
		}
		/// <summary>
		/// Logs and throws 1220; when this happens inside JE during JU, the catch there records it
		/// through AddError as EBMS:0303 DecompressionFailure.
		/// </summary>
		private void ThrowBadGzip() {
			string msg = "Bad GZIP format.";
			this.T(0, msg);
			throw new RBi(1220, msg);
		}
		/// <summary>
		/// Runs after a successful parse: writes each payload part, creates duplicate-detection
		/// marker files, builds a receipt when one is due, and logs every collected error.
		/// </summary>
		protected internal virtual void JE() {
			// The loop runs only when a UserMessage was parsed; otherwise no payload is written.
			for (int i = 0; userMessageFound && i < goy.T(); i++) {
				iBf part = (iBf)goy.s(i);
				bool processed = part.Jc();
				bool closeStream = false;
				RCD output = part.e();
				try {
					bool toMemory;
					string href;
					// Output goes to the part's own stream if it has one, else to a file in
					// dataOutputDir (the directory is created and the name set on the part), else
					// to a memory buffer stored on the part afterwards.
					if (output == null && !RHz.Lx(this.ar())) {
						RBz outDir = new RBz(dataOutputDir);
						outDir.bS();
						string fileName = iHQ.s(dataOutputDir, part.K(), "edi.data");
						part.M(fileName);
						output = new RCB(fileName);
						closeStream = true;
					}
					toMemory = false;
					if (output == null) {
						output = new RCQ();
						closeStream = true;
						toMemory = true;
					}
					href = part.q();
					// An empty or "#..." href means the payload sits in the SOAP body and is
					// copied from gps.Kf(); a "cid:" href has the prefix removed and names an
					// attachment, for example "cid:part1@host" looks up "part1@host".
					if (RHz.Lx(href) || href.StartsWith("#", System.StringComparison.Ordinal)) {
						byte[] data = gps.Kf();
						output.PC(data);
					} else {
						string contentId = href;
						if (href.StartsWith("cid:", System.StringComparison.Ordinal)) {
							contentId = RHz.IM(href, 4);
						}
						Rsi attachment = gps.jz(contentId);
						if (attachment == null) {
							throw new RBi(1204, "Cannot find part href: " + href);
						}
						Rsm content = attachment.mb();
						content.a();
						RCD input = content.n();
						// The only compression type handled is "application/gzip", and it also
						// needs part.a() to be non-empty; any other non-empty type throws 1220.
						if (!RHz.Lx(part.c())) {
							if (RHz.It(part.c(), "application/gzip")) {
								if (RHz.Lx(part.a())) {
									throw new RBi(1245, "MIME type of the payload is required.");
								}
								try {
									RlC gzip = new RlC(input);
									gzip.B("");
									input = gzip;
								} catch (Exception) {
									this.ThrowBadGzip();
								}
							} else {
								throw new RBi(1220, "Unsupported compression type: " + part.c());
							}
						}
						// Copies in 4096-byte blocks until kP returns zero or less; read errors
						// 101 and 102 from the gzip stream are reported as bad gzip data, and all
						// others are rethrown.
						byte[] buf = new byte[4096];
						while (true) {
							int bytesRead = 0;
							try {
								bytesRead = input.kP(buf);
							} catch (RBi readEx) {
								if (readEx.U() == 102 || readEx.U() == 101) {
									this.ThrowBadGzip();
								} else {
									throw readEx;
								}
							}
							if (bytesRead <= 0) {
								break;
							}
							output.EN(buf, 0, bytesRead);
						}
					}
					if (toMemory) {
						part.h(((RCQ)output).X());
					}
					// Restores the Jc() flag that was read before the part was written.
					part.GM(processed);
				} catch (System.IO.IOException ioEx) {
					this.T(0, "Error writing to stream: " + RBi.U(ioEx));
					throw new RBi(774, "Error writing to stream: " + RBi.U(ioEx));
				} finally {
					// Closes only the streams this method opened, never one the part supplied; a
					// close failure is logged and not thrown.
					if (closeStream && output != null) {
						try {
							output.tG();
						} catch (System.IO.IOException closeEx) {
							this.T(0, "Error closing stream: " + RBi.U(closeEx));
						}
					}
				}
			}
			// Creates a marker file for each non-empty message id; a failure is only logged, so
			// processing goes on.
			if (this.detectDuplicates) {
				if (!RHz.Lx(goo) && this.CheckMessageIdFile(true, "messageId", gps.Kl()) != 0) {
					this.T(0, "Creation of message id file failed for: " + goo);
				}
				if (!RHz.Lx(x) && this.CheckMessageIdFile(true, "pullMessageId", gps.Kl()) != 0) {
					this.T(0, "Creation of message id file failed for: " + x);
				}
				if (!RHz.Lx(vM) && this.CheckMessageIdFile(true, "receiptMessageId", gps.Kl()) != 0) {
					this.T(0, "Creation of message id file failed for: " + vM);
				}
			}
			// A receipt is built unless mode AG is 2, and only when gpa is null or gpa.q() is
			// true; the security header path comes from gps.tB and the signed content from
			// gps.Kl().
			if (userMessageFound && this.AG != 2) {
				if (gpa == null || gpa.q()) {
					string soapMessage = gps.Kl();
					RBx securityPath = new RBx();
					gps.tB(securityPath);
					this.f(goo, soapMessage, securityPath.f());
				}
			}
			for (int i = 0; i < goz.T(); i++) {
				this.T(0, goz.s(i).ToString());
			}
		}
		/// <summary>
		/// Clears the signal ids, errors, receipts and the UserMessage flag before a new Messaging
		/// header is parsed.
		/// </summary>
		protected internal virtual void rb() {
			vM = "";
			vU = "";
			vr = "";
			vB = "";
			goz.Clear();
			gpa.p();
			gpb.p();
			userMessageFound = false;
		}
		/// <summary>
		/// Each error is reported with FG and logged, then the texts of those that count are joined
		/// with RHH.d and thrown as 1213. An error counts when refToMessageId is empty, matches its
		/// refToMessageInError, or is the only error, and a warning (p() is 0) is skipped when
		/// allowWarnings is set. Example: with allowWarnings true and one warning plus one failure
		/// for the same id, only the failure text is thrown.
		/// </summary>
		protected internal void qz(string refToMessageId) {
			if (goz != null && goz.T() > 0) {
				string errors = "";
				for (int i = 0; i < goz.T(); i++) {
					iBN err = (iBN)goz.s(i);
					string text = err.ToString();
					this.FG(1213, text);
					this.T(0, "Receive error: " + text);
					if (RHz.Lx(refToMessageId) || refToMessageId.Equals(err.a()) || goz.T() == 1) {
						if (!allowWarnings || err.p() != 0) {
							if (!RHz.Lx(errors)) {
								errors += RHH.d;
							}
							errors += text;
						}
					}
				}
				if (!RHz.Lx(errors)) {
					throw new RBi(1213, errors);
				}
			}
		}
		/// <summary>
		/// Builds an outgoing ebMS header into a new Rsk: the Messaging element with a fresh wsu:Id
		/// and mustUnderstand, then an optional UserMessage, receipt signal, pull-request signal
		/// and error signal, in that order. The request copies this object's crypto, logging and
		/// token settings. The finished header text and its Id are set on the request, which is
		/// returned.
		/// </summary>
		protected internal Rsk f(string userRefToMessageId, string receiptRefToMessageId, string receiptXml, bool addPullRequest, bool addUserMessage) {
			iwG xWriter = new iwG(this, this.r);
			xWriter.R("");
			xWriter.v("");
			xWriter.D("" + ebPrefix + ":Messaging", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/");
			string id = RsT.D();
			xWriter.T("wsu:Id", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd", id);
			// An empty SOAP prefix is reset to "soapenv" before it builds the mustUnderstand
			// attribute name.
			if (RHz.Lx(this.soapPrefix)) {
				this.Hk("soapenv");
			}
			// The mustUnderstand attribute is always written in the SOAP 1.2 envelope namespace,
			// and the request gets version value 2 to match.
			int o_ver = 2;
			string verStr = "http://www.w3.org/2003/05/soap-envelope";
			xWriter.T(this.soapPrefix + ":mustUnderstand", verStr, "true");
			Rsk xRequest = new Rsk(this, this.r);
			xRequest.xx(ebPrefix);
			xRequest.xL("ebms");
			xRequest.jI(this.gph);
			xRequest.jQ(this.BJ());
			xRequest.xC(this.aM());
			xRequest.tv(this.vk);
			xRequest.tI(this.soapPrefix);
			xRequest.to(o_ver);
			xRequest.tz(this.Bx());
			xRequest.tw(this.Jt());
			xRequest.z(this.Bf());
			xRequest.jM(this.Jr());
			xRequest.jt(this.Bl());
			xRequest.jG(this.Jf());
			xRequest.jx(this.BK());
			xRequest.tf(this.JI());
			xRequest.ju(this.Bt());
			xRequest.jC(this.Br());
			xRequest.w(this.BB());
			xRequest.f(this.BG());
			xRequest.o(this.Y());
			xRequest.I(this.f());
			xRequest.jv(this.JC());
			if (this.recipientCerts != null && this.recipientCerts.T() > 0) {
				xRequest.jj(this.recipientCerts);
			}
			xRequest.xe(!RHz.Lx(this.aE()));
			xRequest.xu(this.aE());
			xRequest.xD(this.af());
			xRequest.xy(this.aP());
			xRequest.xB(this.aS());
			xRequest.n(this.M());
			for (int i = 0; i < this.M(); i++) {
				xRequest.s(i, this.B(i));
			}
			xRequest.R(this.J());
			xRequest.jR(ttl);
			xRequest.jn(signTtl);
			xRequest.D(enableSendingSoap);
			xRequest.M(enableTokenReferenceTokenType);
			if (addUserMessage) {
				try {
					this.BuildUserMessage(xWriter, xRequest, userRefToMessageId);
				} catch (Exception e) {
					string msg = "Could not build user message: " + RBi.U(e);
					this.T(0, msg);
					throw new RBi(1206, msg);
				}
			}
			// A receipt signal gets a fresh MessageId and Timestamp, kept in vM and vU, and refers
			// to receiptRefToMessageId.
			if (!RHz.Lx(receiptXml)) {
				vM = NewMessageId();
				vU = NewTimestamp();
				this.WriteSignalMessage(xWriter, receiptXml, vM, vU, receiptRefToMessageId, false);
			}
			// The PullRequest is written by a second writer into a memory stream and then embedded
			// as the content of its own signal; only non-empty pull fields become elements, and
			// Service carries type only when vt is set.
			if (addPullRequest) {
				iwG xWriter2 = new iwG(null, new object());
				xWriter2.v("");
				xWriter2.R("");
				RCQ strm = new RCQ();
				xWriter2.w(strm);
				xWriter2.D("" + ebPrefix + ":PullRequest", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/");
				if (!RHz.Lx(vP)) {
					xWriter2.T("mpc", "", vP);
				}
				if (!RHz.Lx(got)) {
					xWriter2.D("" + ebPrefix + ":RefToMessageId", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/");
					xWriter2.s(got);
					xWriter2.xN();
				}
				if (!RHz.Lx(gou)) {
					xWriter2.D("" + ebPrefix + ":ConversationId", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/");
					xWriter2.s(gou);
					xWriter2.xN();
				}
				if (!RHz.Lx(O)) {
					xWriter2.D("" + ebPrefix + ":AgreementRef", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/");
					xWriter2.s(O);
					xWriter2.xN();
				}
				if (!RHz.Lx(gov)) {
					xWriter2.D("" + ebPrefix + ":Service", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/");
					if (!RHz.Lx(vt)) {
						xWriter2.T("type", "", vt);
					}
					xWriter2.s(gov);
					xWriter2.xN();
				}
				if (!RHz.Lx(vv)) {
					xWriter2.D("" + ebPrefix + ":Action", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/");
					xWriter2.s(vv);
					xWriter2.xN();
				}
				xWriter2.xN();
				xWriter2.xA();
				xWriter2.xP();
				x = NewMessageId();
				gos = NewTimestamp();
				this.WriteSignalMessage(xWriter, RHz.HB(strm.X()), x, gos, "", false);
			}
			// aq drops errors whose U() is false before the error signal is written.
			aq();
			// The error signal refers to a message only when every error shares one non-empty
			// refToMessageInError: refs "A","A" give "A", and "A","B" or "A","" give "".
			if (goz.T() > 0) {
				vr = NewMessageId();
				vB = NewTimestamp();
				string originalRefMsgId = ((iBN)goz.s(0)).a();
				for (int i = 1; i < goz.T(); i++) {
					string temp = ((iBN)goz.s(i)).a();
					if (RHz.Lx(temp) || !temp.Equals(originalRefMsgId)) {
						originalRefMsgId = "";
						break;
					}
				}
				this.WriteSignalMessage(xWriter, "", vr, vB, originalRefMsgId, true);
			}
			xWriter.xP();
			string p_envEl = RHz.HN(xWriter.f());
			xRequest.tM(p_envEl);
			xRequest.tK(id);
			return xRequest;
		}
		/// <summary>
		/// Reads the incoming message: resets gps, reapplies logging, temp path and queued stack
		/// settings, hands over the input stream and calls KI. On a read failure the input stream
		/// is closed if gpc is set, and the failure is thrown as 1201 unless mode AG allows it. A
		/// 1201 from ParseMessaging is kept in l for JU to retry; 1246 and 1247 (a repeated From or
		/// To) are rethrown as 1201.
		/// </summary>
		protected internal void JS () {
			gps.KX ();
			gps.tv (this.vk);
			gps.xL ("ebms");
			gps.jQ (this.BJ());
			gps.xC (this.aM());
			if (stackSettings.T() > 0) {
				for (int i = 0; i < stackSettings.T(); i++) {
					string temp = stackSettings.v(i).ToString();
					gps.M(temp);
				}
			}
			gps.jo(this.Jx());
			gps.jH(this.gpi);
			this.T(2, "Csoapsa: Starting to read message.");
			try {
				gps.KI();
			} catch (Exception e) {
				if (this.gpc == true && this.gpi != null) {
					try {
						this.gpi.tG();
					} catch (Exception) { }
					this.gpi = null;
					this.gpc = false;
				}
				bool goodSoap = true;
				if (this.AG == 2) {
					goodSoap = false;
				} else if (this.AG == 1) {
					goodSoap = gps.Kl().Length > 0 && ! RHz.It (gps.Kl(), "200 OK");
				}
				if (goodSoap) {
					this.T (0, "Invalid eb message (Unexpected data). " + RBi.U (e));
					this.AddError(1201);
					throw new RBi(1201, "Invalid eb message (Unexpected data). " + RBi.U (e));
				}
			}
			try {
				this.ParseMessaging ();
				this.AU = 1;
			}
			catch (RBi e) {
				if (e.U() == 1201) {
					this.AU = 1;
					this.l = e;
				} else if (e.U() == 1246 || e.U() == 1247) {
					throw new RBi(1201, e.T());
				} else {
					throw e;
				}
			}
		}
		/// <summary>
		/// Takes the SOAP prefix and the Messaging header text from gps; when that text is empty
		/// nothing is parsed and the previous state remains.
		/// </summary>
		private void ParseMessaging() {
			this.Hk(gps.KR());
			string bin = gps.Ko();
			if (bin.Length > 0) {
				this.rb();
				iNz xSoap = new iNz(this, this.r);
				xSoap.fn(true);
				// make sure the xml has the root, because we are just passing a fragment (<Envelope><Header><Messaging>...</Messaging></Header></Envelope>)
				xSoap.Si("<Header>" + bin + "</Header>");
				// When the wrapped fragment has no Messaging element, the whole message from
				// gps.Kl() is parsed and /Envelope/Header/Messaging is used instead; if that is
				// missing too, 1201 is thrown.
				if (!xSoap.Bo("/Header/Messaging")) {
					xSoap.Nd ();
					xSoap.Si(gps.Kl());
					if (xSoap.Bo("/Envelope/Header/Messaging")) {
						xSoap.Bj("/Envelope/Header/Messaging");
					} else {
						throw new RBi(1201, "There is no ebXML Messaging element.");
					}
				} else {
					xSoap.Bj("/Header/Messaging");
				}
				// Outgoing replies reuse the prefix of the received Messaging element, falling
				// back to "eb3" when it has none.
				this.ebPrefix = xSoap.Fp();
				if (RHz.Lx(this.ebPrefix)) {
					this.ebPrefix = "eb3";
				}
				RCi elems = xSoap.bY();
				// Signals are numbered from 1 in document order, because ry uses this number as an
				// XPath position.
				int signalCount = 0;
				for (int i = 0; i < elems.T(); i++) {
					iNB child = (iNB)elems.s(i);
					if (child.D("UserMessage")) {
						this.ParseUserMessage(xSoap, child);
					} else if (child.D("SignalMessage")) {
						signalCount++;
						this.ParseSignalMessage(xSoap, child, signalCount);
					}
				}
			}
		}
		/// <summary>
		/// Completes processing of a read message, at most once per message (AU below 2). Duplicate
		/// detection needs a log directory and throws 1218 without one; a duplicate only sets
		/// duplicateDetected and logs. After gps.KE handles security, the WSSE nodes are copied and
		/// a deferred header parse is retried. Any RBi here is recorded through AddError and
		/// rethrown.
		/// </summary>
		protected internal void JU() {
			if (this.AU >= 2) {
				this.T(2, "The request is already parsed and will not be re-parsed.");
				return;
			}
			this.duplicateDetected = false;
			if (this.detectDuplicates) {
				if (RHz.Lx(this.aK())) {
					string msg = "LogDirectory must be set if DetectDuplicates is enabled.";
					this.T(0, msg);
					this.AddError(1218);
					throw new RBi(1218, msg);
				}
				if (!RHz.Lx(goo)) {
					if (CheckMessageIdFile(false, "messageId", gps.Kl()) == 1) {
						this.duplicateDetected = true;
						string msg = "Duplicate message detected with Id: " + goo;
						this.T(0, msg);
					}
				}
				if (!RHz.Lx(x)) {
					if (CheckMessageIdFile(false, "pullMessageId", gps.Kl()) == 1) {
						this.duplicateDetected = true;
						string msg = "Duplicate message detected with Id: " + x;
						this.T(0, msg);
					}
				}
				if (!RHz.Lx(vM)) {
					if (CheckMessageIdFile(false, "receiptMessageId", gps.Kl()) == 1) {
						this.duplicateDetected = true;
						string msg = "Duplicate message detected with Id: " + vM;
						this.T(0, msg);
					}
				}
			}
			this.T(1, "Parsing eb message.");
			gps.tv(this.vk);
			gps.z(this.Bf());
			gps.jM(this.Jr());
			gps.v(this.signerCaCerts);
			gps.B(this.verifySignerCertChain);
			gps.e("/Envelope/Header/Messaging");
			try {
				gps.KE();
				this.Y(gps.D());
				for (int i = 0; i < M(); i++) {
					this.a(i, gps.K(i));
				}
				if (this.l != null) {
					this.ParseMessaging();
					this.l = null;
				}
			} catch (RBi e) {
				AddError(e.U());
				throw e;
			} finally {
				// The input stream is closed whether KE succeeds or not, and when no signer
				// certificate was configured the one found by gps is adopted.
				if (this.gpc == true && this.gpi != null) {
					try {
						this.gpi.tG();
					} catch (Exception) { }
					this.gpi = null;
					this.gpc = false;
				}
				if (this.Jr() == null) {
					this.qr(gps.p());
				}
			}
			// RequireSignature and RequireEncryption apply only when a UserMessage was parsed (bit
			// 2); pure signal messages pass unchecked.
			if ((this.JH () & 2) == 2) {
				if (this.requireSignature && !gps.IK ()) {
					string msg = "RequireSignature is set to 'True', but the message is not signed.";
					this.T(0, msg);
					this.AddError(1239);
					throw new RBi(1239, msg);
				}
				if (this.requireEncryption && !gps.II ()) {
					string msg = "RequireEncryption is set to 'True', but the message is not encrypted.";
					this.T(0, msg);
					this.AddError(1240);
					throw new RBi(1240, msg);
				}
			}
			// AU is set to 2 before JE, so a failure inside JE still leaves the message marked as
			// parsed and a second JU call returns early.
			this.AU = 2;
			try {
				this.JE();
			} catch (RBi e) {
				AddError(e.U());
				throw e;
			}
			this.T(1, "Finished parsing eb message.");
		}
		/// <summary>
		/// Prepares the log helper; when gph.L() is false it also calls c and X(true), otherwise
		/// X(true) is applied only when log files go to the event, and in both of those cases gps
		/// receives the current log options and level.
		/// </summary>
		protected internal void JY() {
			this.gph.M();
			if (!this.gph.L ()) {
				this.gph.c();
				this.gph.X(true);
				this.gps.jQ(this.BJ());
				this.gps.xC(this.aM());
			} else {
				this.gph.M();
				if (this.writeLogFilesToEvent) {
					this.gph.X(true);
					this.gps.jQ(this.BJ());
					this.gps.xC(this.aM());
				}
			}
		}
		/// <summary>
		/// Fills the UserMessage fields after clearing the old ones, and sets bit 2 of messageType.
		/// MessageInfo, PartyInfo and CollaborationInfo may each occur once and must all be
		/// present; a breach records 1201 and throws.
		/// </summary>
		private void ParseUserMessage(iNz xml, iNB element) {
			if (element == null) {
				return;
			}
			this.ClearUserMessage();
			this.userMessageFound = true;
			this.T(2, "Found UserMessage element.");
			this.messageType |= 2;
			// An MPC different from the one expected is logged and adopted, not rejected.
			if (!RHz.Lx(this.vP)) {
				string uMpc = this.q(element, "mpc", true);
				if (! RHz.It (this.vP, uMpc)) {
					string msg = "The MPC in the response does not match the MPC in the request: expected: " + this.vP + ", but was: " + uMpc;
					this.T(0, msg);
					this.Oa(uMpc);
				}
			}
			iNB PartyInfo = null;
			iNB MessageInfo = null;
			iNB CollaborationInfo = null;
			for (int i = 0; i < element.tR(); i++) {
				iNB child = element.ra(i);
				if (child.D ("MessageInfo")) {
					this.T(2, "Found MessageInfo element.");
					if (MessageInfo != null) {
						string msg = "Invalid eb message (MessageInfo element can only occur once).";
						this.T(0, msg);
						this.AddError(1201);
						throw new RBi(1201, msg);
					}
					MessageInfo = child;
					string messageId = this.w (child, "MessageId", true);
					// gor is cleared first so SetMessageId treats the parsed id as not set by the
					// caller and may move log files that use %messageid%.
					this.gor = false;
					this.SetMessageId(messageId);
					this.gop = messageId;
					this.goq = this.w (child, "Timestamp", true);
					this.d = this.w (child, "RefToMessageId", false);
					this.T(2, "\tMessageId: " + this.goo + ", Timestamp: " + this.goq);
					if (! RHz.Lx (this.d)) {
						this.T(2, "\tRefToMessageId: " + this.d);
					}
				} else if (child.D ("PartyInfo")) {
					this.T(2, "Found PartyInfo element.");
					if (PartyInfo != null) {
						string msg = "Invalid eb message (PartyInfo element can only occur once).";
						this.T(0, msg);
						this.AddError(1201);
						throw new RBi(1201, msg);
					}
					PartyInfo = child;
					iNB AS4From = null;
					iNB AS4To = null;
					// PartyInfo may contain only From and To, exactly one of each; a second From
					// throws 1246 and a second To throws 1247, which JS turns back into 1201.
					for (int j = 0; j < PartyInfo.tR(); j++) {
						iNB pchild = PartyInfo.ra(j);
						if (pchild.D("From")) {
							if (AS4From != null) {
								string msg = "Invalid eb message (From element can only occur once).";
								this.T(0, msg);
								this.AddError(1201);
								throw new RBi(1246, msg);
							}
							AS4From = pchild;
							this.T(2, "Found From element in PartyInfo.");
							this.gow.v(this.w(AS4From, "Role", true));
							for (int x = 0; x < AS4From.tR(); x++) {
								iNB pp = AS4From.ra(x);
								if (pp.D("PartyId")) {
									this.gow.L(pp.aa(), this.q(pp, "type", false));
								}
							}
							this.T(2, "\tPartyId: " + this.gow.U() + ", Role: " + this.gow.p() + ", @type: " + this.gow.T());
						} else if (pchild.D("To")) {
							if (AS4To != null) {
								string msg = "Invalid eb message (To element can only occur once).";
								this.T(0, msg);
								this.AddError(1201);
								throw new RBi(1247, msg);
							}
							AS4To = pchild;
							this.T(2, "Found To element in PartyInfo.");
							this.gox.v(this.w(AS4To, "Role", true));
							for (int x = 0; x < AS4To.tR(); x++) {
								iNB pp = AS4To.ra(x);
								if (pp.D("PartyId")) {
									this.gox.L(pp.aa(), this.q(pp, "type", false));
								}
							}
							this.T(2, "\tPartyId: " + this.gox.U() + ", Role: " + this.gox.p() + ", @type: " + this.gox.T());
						} else {
							string msg = "Invalid eb message (unexpected element: " + pchild.J () + ").";
							this.T(0, msg);
							this.AddError(1201);
							throw new RBi(1201, msg);
						}
					}
					if (AS4From == null) {
						string msg = "Invalid eb message (Cannot find From element).";
						this.T(0, msg);
						this.AddError(1201);
						throw new RBi(1201, msg);
					}
					if (AS4To == null) {
						string msg = "Invalid eb message (Cannot find To element).";
						this.T(0, msg);
						this.AddError(1201);
						throw new RBi(1201, msg);
					}
					this.CheckFromPattern();
				} else if (child.D ("CollaborationInfo")) {
					this.T(2, "Found CollaborationInfo element.");
					if (CollaborationInfo != null) {
						string msg = "Invalid eb message (CollaborationInfo element can only occur once).";
						this.T(0, msg);
						this.AddError(1201);
						throw new RBi(1201, msg);
					}
					CollaborationInfo = child;
					iNB AgreementRef = this.s (CollaborationInfo, "AgreementRef", false);
					if (AgreementRef != null) {
						this.T(2, "Found AgreementRef element.");
						this.vF = AgreementRef.aa();
						this.va = this.q (AgreementRef, "type", false);
						this.vh = this.q (AgreementRef, "pmode", false);
						this.T(2, "\tAgreementRef: " + this.vF + ", @type: " + this.va + ", @pmode: " + this.vh);
					}
					// Service, Action and ConversationId are required (s and w throw 1201 when
					// missing); AgreementRef is optional.
					iNB Service = this.s (CollaborationInfo, "Service", true);
					this.T(2, "Found Service element.");
					this.vq = Service.aa();
					this.ve = this.q (Service, "type", false);
					this.T(2, "\tService: " + this.vq + ", @type: " + this.ve);
					this.vs = this.w (CollaborationInfo, "Action", true);
					this.T(2, "Found Action element.");
					this.T(2, "\tAction: " + this.vs);
					this.vW = this.w (CollaborationInfo, "ConversationId", true);
					this.T(2, "Found ConversationId element.");
					this.T(2, "\tConversationId: " + this.vW);
				} else if (child.D ("MessageProperties")) {
					this.T(2, "Found MessageProperties element.");
					for (int j = 0; j < child.tR(); j++) {
						iNB pchild = child.ra(j);
						if (pchild.D ("Property")) {
							this.T(2, "Found Property element.");
							iBP p = new iBP(this.q (pchild, "name", true), pchild.aa(), this.q (pchild, "type", false));
							this.u.Add (p);
							this.T(2, "\tName: " + p.D () + ", Value: " + p.o () + ", @type: " + p.B ());
						}
					}
				} else if (child.D ("PayloadInfo")) {
					this.T(2, "Found PayloadInfo element.");
					for (int j = 0; j < child.tR(); j++) {
						iNB pchild = child.ra(j);
						if (pchild.D ("PartInfo")) {
							this.T(2, "Found PartInfo element.");
							iBf p = new iBf();
							string href = this.q (pchild, "href", false);
							p.q (href);
							this.goy.Add(p);
							bool mimeTypeSet = false;
							bool fileNameSet = false;
							iNB pprops = this.s (pchild, "PartProperties", false);
							if (pprops != null) {
								this.T(2, "Found PartProperties element.");
								for (int x = 0; x < pprops.tR(); x++) {
									iNB pp = pprops.ra(x);
									if (pp.D ("Property")) {
										this.T(2, "Found Property element.");
										string name = this.q (pp, "name", true);
										string value = pp.aa();
										this.T(2, "\tName: " + name + ", Value: " + value);
										// Property names are matched through Rim.T: MimeType and
										// CompressionType are stored on the part, a name equal to
										// filenameProperty supplies the file name, and any other
										// name becomes a custom part property.
										if (Rim.T(name, "MimeType")) {
											p.e(value);
											p.v(value);
											mimeTypeSet = true;
										} else if (Rim.T(name, "CompressionType")) {
											p.D(value);
										} else if (Rim.T(name, filenameProperty)) {
											p.a(value);
											p.T(value);
											fileNameSet = true;
										} else {
											iBP prop = new iBP(name, value);
											p.Gb(prop);
										}
									}
								}
							}
							// MimeType & FileName
							Rsi aPayload = null;
							// When the properties give no MIME type or file name, they are taken
							// from the payload itself: the SOAP body for an empty or "#" href, or
							// the attachment named after "cid:". Other hrefs get no fallback.
							if (RHz.Lx(href) || href.StartsWith("#", System.StringComparison.Ordinal)) {
								aPayload = gps.IW();
							} else if (p.q().StartsWith("cid:", System.StringComparison.Ordinal)) {
								aPayload = gps.jz(p.q().Substring(4));
							}
							if (aPayload != null) {
								if (!mimeTypeSet) {
									RBx temp = new RBx();
									aPayload.I(temp);
									if (temp.n() > 0) {
										p.e(temp.f());
									}
								}
								if (!fileNameSet) {
									RBx temp = new RBx();
									aPayload.pL(temp);
									RBx hold = new RBx();
									aPayload.pU(hold);
									// The file name comes from pL when that yields anything,
									// otherwise from pU.
									if (temp.n() <= 0) {
										temp = hold;
									}
									if (temp.n() > 0) {
										p.U(temp.f());
										p.T(hold.f());
										p.M (hold.f());
									}
								}
							}
							p.GM(false);
						}
					}
				} else {
					this.T(2, "Unknown element " + child.J());
				}
			}
			if (PartyInfo == null) {
				string msg = "Invalid eb message (Cannot find PartyInfo element).";
				this.T(0, msg);
				this.AddError(1201);
				throw new RBi(1201, msg);
			}
			if (MessageInfo == null) {
				string msg = "Invalid eb message (Cannot find MessageInfo element).";
				this.T(0, msg);
				this.AddError(1201);
				throw new RBi(1201, msg);
			}
			if (CollaborationInfo == null) {
				string msg = "Invalid eb message (Cannot find CollaborationInfo element).";
				this.T(0, msg);
				this.AddError(1201);
				throw new RBi(1201, msg);
			}
		}
		/// <summary>
		/// Copies the PullRequest's mpc and child values into the pull fields; unknown children are
		/// ignored, and fields whose element is absent keep their earlier values.
		/// </summary>
		private void ParsePullRequest(iNz xml, iNB element) {
			this.vP = RsT.K(element, "mpc");
			for (int i = 0; i < element.tR(); i++) {
				iNB child = element.ra(i);
				if (child.D ("RefToMessageId")) {
					this.got = child.aa();
				} else if (child.D ("ConversationId")) {
					this.gou = child.aa();
				} else if (child.D ("AgreementRef")) {
					this.O = child.aa();
				} else if (child.D ("Service")) {
					this.gov = child.aa();
					this.vt = RsT.K(child, "type");
				} else if (child.D ("Action")) {
					this.vv = child.aa();
				}
			}
		}
		/// <summary>
		/// Stores the received receipt in a new gpb. With TransformReceipt on, the receipt is
		/// re-extracted from the full message in exclusive canonical form using the 1-based signal
		/// and receipt positions, for example SignalMessage[1]/Receipt[1]; otherwise the raw text
		/// between the element's emh and emi offsets is used.
		/// </summary>
		protected internal virtual iBO ry(iNz xml, iNB element, int signalIndex, int receiptIndex) {
			this.gpb = new iBO();
			if (this.U()) {
				this.gpb.I(RsT.Y(gps.Kl(), "/Envelope/Header/Messaging/SignalMessage[" + signalIndex.ToString() + "]/Receipt[" + receiptIndex.ToString() + "]", "http://www.w3.org/2001/10/xml-exc-c14n#", ""));
			} else {
				this.gpb.I(xml.g(element.emh, element.emi));
			}
			return this.gpb;
		}
		/// <summary>
		/// errorCode and severity are required attributes, so a missing one throws 1201; severity
		/// text is turned into 0 or 1 by Hn.
		/// </summary>
		private iBN ParseError(iNB element) {
			iBN err = new iBN();
			err.h(q(element, "origin", false));
			err.c(q(element, "category", false));
			err.K(q(element, "errorCode", true));
			err.T(Hn(q(element, "severity", true)));
			err.U(q(element, "refToMessageInError", false));
			err.f(w(element, "Description", false));
			err.a(w(element, "ErrorDetail", false));
			err.B(q(element, "shortDescription", false));
			return err;
		}
		/// <summary>
		/// Turns an internal error code into an ebMS error (code, short description, category)
		/// added to goz, with refToMessageInError set to the current MessageId; code 1242 uses the
		/// pull message id instead. Example: 1239 gives EBMS:0103 PolicyNoncompliance in
		/// Processing, and any unlisted code gives EBMS:0004 Other in Content.
		/// </summary>
		private void AddError(int code) {
			string strExc = "";
			string sUrn = "";
			string shortErr = "";
			string refMsgId = "";
			string hCat = "Communication";
			int sever = 1;
			if (code == 1225 || code == 1201 || code == 1226 || code == 1231 || code == 1232) {
				sUrn = "EBMS:0009";
				shortErr = "InvalidHeader";
				hCat = "Unpackaging";
				refMsgId = this.BY();
			} else if (code == 1242) {
				sUrn = "EBMS:0101";
				shortErr = "FailedAuthentication";
				hCat = "Processing";
				refMsgId = this.av();
			} else if (code == 1230 || code == 1227 || code == 1229) {
				sUrn = "EBMS:0101";
				shortErr = "FailedAuthentication";
				hCat = "Processing";
				refMsgId = this.BY();
			} else if (code == 1238 || code == 1236) {
				sUrn = "EBMS:0102";
				shortErr = "FailedDecryption";
				hCat = "Processing";
				refMsgId = this.BY();
			} else if (code == 1220) {
				sUrn = "EBMS:0303";
				shortErr = "DecompressionFailure";
				hCat = "Communication";
				refMsgId = this.BY();
			} else if (code == 1239 || code == 1240) {
				sUrn = "EBMS:0103";
				shortErr = "PolicyNoncompliance";
				hCat = "Processing";
				refMsgId = this.BY();
			} else if (code == 1214 || code == 1240) {
				sUrn = "EBMS:0302";
				shortErr = "InvalidReceipt";
				hCat = "Communication";
				refMsgId = this.BY();
			} else if (code == 1204) {
				sUrn = "EBMS:0011";
				shortErr = "ExternalPayloadError";
				hCat = "Content";
				refMsgId = this.BY();
			} else {
				sUrn = "EBMS:0004";
				shortErr = "Other";
				hCat = "Content";
				refMsgId = this.BY();
			}
			iBN err = new iBN(sUrn, sever, strExc, shortErr);
			err.U(refMsgId);
			err.c(hCat);
			this.goz.Add(err);
		}
		/// <summary>
		/// Writes one Error element; optional attributes and child elements appear only when
		/// non-empty, and the error's w flag is cleared once it is written.
		/// </summary>
		private void WriteError(iwG writer, iBN error) {
			writer.D("" + this.ebPrefix + ":Error", gny);
			writer.T("errorCode", "", error.J());
			writer.T("severity", "", Hc(error.p()));
			if (!RHz.Lx(error.w())) {
				writer.T("origin", "", error.w());
			}
			if (!RHz.Lx(error.L())) {
				writer.T("category", "", error.L());
			}
			if (!RHz.Lx(error.a())) {
				writer.T("refToMessageInError", "", error.a());
			}
			if (!RHz.Lx(error.o())) {
				writer.T("shortDescription", "", error.o());
			}
			if (!RHz.Lx(error.K())) {
				writer.B("" + ebPrefix + ":Description", gny, error.K());
			}
			if (!RHz.Lx(error.q())) {
				writer.B("" + ebPrefix + ":ErrorDetail", gny, error.q());
			}
			error.w(false);
			writer.xN();
		}
		/// <summary>
		/// Writes nothing when there is neither content nor any collected error; otherwise writes
		/// MessageInfo and then either every error in goz or the given XML content.
		/// </summary>
		private void WriteSignalMessage(iwG writer, string content, string messageId, string timestamp, string refToMessageId, bool writeErrors) {
			if (RHz.Lx(content) && goz.T() == 0) {
				return;
			}
			writer.D("" + ebPrefix + ":SignalMessage", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/");
			writer.D("" + ebPrefix + ":MessageInfo", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/");
			writer.B("" + ebPrefix + ":Timestamp", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/", timestamp);
			writer.B("" + ebPrefix + ":MessageId", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/", messageId);
			if (!RHz.Lx(refToMessageId)) {
				writer.B("" + ebPrefix + ":RefToMessageId", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/", refToMessageId);
			}
			writer.xN();
			if (writeErrors) {
				for (int i = 0; i < goz.T(); i++) {
					this.WriteError(writer, (iBN)goz.s(i));
				}
			} else {
				writer.q(content);
			}
			writer.xN();
		}
		/// <summary>
		/// Writes the UserMessage element and builds the matching attachments on the request. With
		/// no payload parts it returns before writing anything. Missing From or To ids or roles,
		/// Service or Action throw 1210, which f wraps as 1206.
		/// </summary>
		private void BuildUserMessage(iwG writer, Rsk request, string refToMessageId) {
			this.T(1, "Started building user message.");
			iBf Part;
			bool addFileName;
			if (this.goy == null || this.goy.T() <= 0) {
				return;
			}
			if (this.gow == null || this.gow.v () == 0 || RHz.Lx (this.gow.p ())) {
				throw new RBi(1210, "Id and Role of AS4From are required.");
			}
			if (this.gox == null || this.gox.v () == 0 || RHz.Lx (this.gox.p ())) {
				throw new RBi(1210, "Id and Role of AS4To are required.");
			}
			if (RHz.Lx(this.vq)) {
				throw new RBi(1210, "Service is required.");
			}
			if (RHz.Lx(this.vs)) {
				throw new RBi(1210, "ServiceAction is required.");
			}
			writer.D("" + ebPrefix + ":UserMessage", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/");
			if (!RHz.Lx(this.vP)) {
				writer.T("mpc", "", this.vP);
			}
			// A new id is generated unless the caller set a non-empty id through qf.
			if (RHz.Lx(this.goo) || !this.gor) {
				string id = this.NewMessageId();
				this.SetMessageId(id);
			}
			this.T(2, "Building UserMessage at id: " + this.goo);
			this.T(2, "Building MessageInfo element.");
			writer.D("" + this.ebPrefix + ":MessageInfo", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/");
			string time = this.NewTimestamp();
			writer.B("" + ebPrefix + ":Timestamp", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/", time);
			writer.B("" + ebPrefix + ":MessageId", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/", this.goo);
			// Profile gnp never writes RefToMessageId; other profiles write it only when one is
			// given.
			if (this.AX != gnp && ! RHz.Lx (refToMessageId)) {
				writer.B("" + this.ebPrefix + ":RefToMessageId", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/", refToMessageId);
			}
			this.T(2, "Building UserMessage with RefToMessageId: " + refToMessageId);
			writer.xN();
			this.T(2, "Building PartyInfo element.");
			writer.D("" + this.ebPrefix + ":PartyInfo", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/");
			writer.D("" + this.ebPrefix + ":From", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/");
			for (int i = 0; i < gow.v(); i++) {
				writer.D("" + this.ebPrefix + ":PartyId", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/");
				if (!RHz.Lx(this.gow.M(i))) {
					writer.T("type", "", this.gow.M(i));
				}
				writer.s(this.gow.a(i));
				writer.xN();
			}
			writer.B("" + this.ebPrefix + ":Role", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/", this.gow.p());
			writer.xN();
			writer.D("" + this.ebPrefix + ":To", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/");
			for (int i = 0; i < gox.v(); i++) {
				writer.D("" + this.ebPrefix + ":PartyId", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/");
				if (!RHz.Lx(this.gox.M(i))) {
					writer.T("type", "", gox.M(i));
				}
				writer.s(this.gox.a(i));
				writer.xN();
			}
			writer.B("" + this.ebPrefix + ":Role", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/", this.gox.p());
			writer.xN();
			writer.xN();
			this.CheckFromPattern();
			this.T(2, "Building CollaborationInfo element.");
			writer.D("" + this.ebPrefix + ":CollaborationInfo", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/");
			if (!RHz.Lx(this.vF)) {
				writer.D("" + this.ebPrefix + ":AgreementRef", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/");
				if (! RHz.Lx (this.va)) {
					writer.T("type", "", this.va);
				}
				if (!RHz.Lx(this.vh)) {
					writer.T("pmode", "", this.vh);
				}
				writer.s(this.vF);
				writer.xN();
			}
			writer.D("" + this.ebPrefix + ":Service", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/");
			if (!RHz.Lx(this.ve)) {
				writer.T("type", "", this.ve);
			}
			writer.s(this.vq);
			writer.xN();
			writer.B("" + ebPrefix + ":Action", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/", this.vs);
			// Profile gnp writes an empty ConversationId; otherwise a missing ConversationId falls
			// back to the MessageId.
			if (this.AX == gnp) {
				writer.B("" + ebPrefix + ":ConversationId", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/", "");
			} else {
				writer.B("" + ebPrefix + ":ConversationId", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/", RHz.Lx(this.vW) ? this.goo : this.vW);
			}
			writer.xN();
			if (this.u != null && this.u.T() > 0) {
				this.T(2, "Building MessageProperties element.");
				writer.D("" + ebPrefix + ":MessageProperties", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/");
				for (int i = 0; i < this.u.T(); i++) {
					iBP prop = (iBP)this.u.s(i);
					writer.D("" + this.ebPrefix + ":Property", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/");
					writer.T("name", "", prop.D());
					if (!RHz.Lx(prop.B())) {
						writer.T("type", "", prop.B());
					}
					writer.s(prop.o());
					writer.xN();
				}
				writer.xN();
			}
			this.T(2, "Building PayloadInfo element.");
			writer.D("" + this.ebPrefix + ":PayloadInfo", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/");
			iBf defaultAS4DataPayload = null;
			// Without file names (attachXmlFiles off and a profile other than gnp), the first part
			// that has no href and whose MIME type passes Rsi.RW goes into the SOAP body with an
			// empty href; every other part without an href gets a fresh content id.
			addFileName = this.attachXmlFiles || this.AX == gnp;
			for (int i = 0; i < goy.T(); i++) {
				Part = (iBf)goy.s(i);
				if (Part.Jc()) {
					if (RHz.Lx(Part.q())) {
						if (!addFileName && defaultAS4DataPayload == null && Rsi.RW(Part.T())) {
							Part.q("");
							defaultAS4DataPayload = Part;
						} else {
							Part.q(this.NewContentId());
						}
					}
					writer.D("" + this.ebPrefix + ":PartInfo", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/");
					if (!RHz.Lx(Part.q())) {
						writer.T("href", "", "cid:" + Part.q());
					}
					writer.D("" + this.ebPrefix + ":PartProperties", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/");
					RCi properties = new RCi();
					// Compression is added as a part property and marked on the part when mode is
					// 1 and either the MIME type fails Rsi.RW or compressXmlPayloads is on.
					if (this.Bn() == 1) {
						if (!Rsi.RW(Part.T()) || this.compressXmlPayloads) {
							properties.Add(new iBP("CompressionType", "application/gzip"));
							Part.GT(true);
							Part.D("application/gzip");
						}
					}
					if (!RHz.Lx(Part.T())) {
						properties.Add(new iBP("MimeType", Part.T()));
					}
					if (Part.L() > 0) {
						properties.p(Part.Ja());
					}
					for (int j = 0; j < properties.T(); j++) {
						iBP prop = (iBP)properties.s(j);
						writer.D("" + ebPrefix + ":Property", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/");
						writer.T("name", "", prop.D());
						writer.s(prop.o());
						writer.xN();
					}
					if (!RHz.Lx(this.filenameProperty)) {
						writer.D("" + this.ebPrefix + ":Property", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/");
						writer.T("name", "", this.filenameProperty);
						writer.s(Part.K());
						writer.xN();
					}
					writer.xN();
					writer.xN();
				}
			}
			writer.xN();
			writer.xN();
			this.T(2, "UserMessage XML is ready. Starting to build SOAP message");
			// Second pass, in the same order: builds each attachment from a file path, the part's
			// stream or its bytes. A byte conversion failure throws 1224, and a missing file to
			// compress throws 1221.
			for (int i = 0; i < goy.T(); i++) {
				Part = (iBf)goy.s(i);
				if (Part.Jc()) {
					Rsi attachment = null;
					RCD partStream = null;
					bool closeStream = false;
					// Create a new attachment
					if (!RHz.Lx(Part.B())) {
						if (Part.JP()) {
							attachment = new Rsi();
							attachment.p(this.vk);
							attachment.pC(this.J());
							closeStream = true;
							try {
								partStream = new RCH(Part.B());
							} catch (System.IO.FileNotFoundException) {
								this.T(0, "Error opening file to compress.");
								throw new RBi(1221, "Input file not found: " + Part.B());
							}
						} else {
							attachment = new Rsi(Part.B());
							attachment.p(this.vk);
							attachment.pC(this.J());
							string fname = Part.q();
							if (RHz.Lx(fname)) {
								fname = RsT.D();
							}
							attachment.a(fname);
						}
					} else {
						attachment = new Rsi();
						attachment.p(vk);
						attachment.pC(J());
						partStream = Part.h();
						if (partStream != null) {
							attachment.pa(partStream);
						} else {
							try {
								attachment.pI(Part.J());
							} catch (RBi) {
								throw new RBi(1224, "Error setting content for data at index " + i.ToString() + " .");
							}
						}
					}
					// Set ContentId
					attachment.Rp(this.closeStreamAfterProcessing);
					attachment.a(Part.q());
					// Encode Attachment
					attachment.L(Part.T());
					attachment.px((this.recipientCerts.T() > 0));
					// The body payload is serialized into the request body through tL and is not
					// added as an attachment; its stream is then closed if this method opened it
					// or closeStreamAfterProcessing is set.
					if (Part == defaultAS4DataPayload) {
						RBV entitystr = new RBV();
						attachment.pW(entitystr);
						request.tL(entitystr.h());
						if (closeStream == true || this.closeStreamAfterProcessing) {
							if (partStream != null) {
								try {
									partStream.tG();
								} catch (System.IO.IOException) {
									this.T(0, "Error closing file stream.");
								}
							}
						}
					} else {
						attachment.T(this.I());
						attachment.pO(Part.K());
						attachment.pZ(Part.K());
						// Compressed parts are gzipped in 4096-byte blocks into an Rsm buffer;
						// closing the gzip stream when the input ends finishes it before
						// gstrm.a(), and the attachment then takes the buffer and the part's
						// compression type.
						if (Part.JP()) {
							Rsm gstrm = new Rsm(this.vk, "");
							if (partStream == null) {
								partStream = new RCj(Part.J());
							}
							Rlz strm = new Rlz(gstrm.g());
							try {
								byte[] buf = new byte[4096];
								while (true) {
									int bytesRead = partStream.kP(buf);
									if (bytesRead <= 0) {
										strm.tG();
										break;
									}
									strm.EN(buf, 0, bytesRead);
								}
							} catch (System.IO.IOException) {
								this.T(0, "Error compressing file.");
								throw new RBi(1222, "Error compressing file.");
							} finally {
								if (closeStream == true) {
									if (partStream != null) {
										try {
											partStream.tG();
										} catch (System.IO.IOException) {
											this.T(0, "Error closing file stream.");
										}
									}
								}
							}
							gstrm.a();
							if (this.closeStreamAfterProcessing) {
								attachment.mN();
							} else {
								attachment.pa(null);
							}
							attachment.pG(gstrm);
							attachment.L(Part.c());
						}
						// Append attachment
						request.KK().Add(attachment);
					}
				}
			}
			this.T(1, "Finished building user message.");
		}
		/// <summary>
		/// Builds the receipt into a new gpa that refers to refToMessageId. With a signed original,
		/// each ds:Reference is copied into NonRepudiationInformation; otherwise the original
		/// UserMessage is copied whole. An original with neither throws 1205.
		/// </summary>
		private void BuildReceipt(string refToMessageId, string soapMessage, string securityPath) {
			this.gpa = new iBO();
			this.gpa.g(refToMessageId);
			iwG xWriter = new iwG(this, this.r);
			xWriter.R("");
			xWriter.v("");
			xWriter.D("" + ebPrefix + ":Receipt", gny);
			iNz xSoap = new iNz(this, this.r);
			xSoap.fn(true);
			xSoap.Si(soapMessage);
			// Without an explicit security path, the first Security header of the envelope is used
			// if present.
			if (RHz.Lx(securityPath) && xSoap.Bo("/Envelope/Header/Security")) {
				securityPath = "/Envelope/Header/Security";
			}
			string sigPath = securityPath + "/Signature/SignedInfo/Reference";
			if (!RHz.Lx(securityPath) && xSoap.Bo(sigPath)) {
				iNB refs = xSoap.BI(sigPath);
				xWriter.D("" + gnz + ":NonRepudiationInformation", "http://docs.oasis-open.org/ebxml-bp/ebbp-signals-2.0");
				iNB refsTopVar = refs.tg();
				int partNum = 0;
				for (int i = 0; i < refsTopVar.tR(); i++) {
					refs = refsTopVar.ra(i);
					if (refs.D ("Reference")) {
						partNum++;
						xWriter.D("" + gnz + ":MessagePartNRInformation", "http://docs.oasis-open.org/ebxml-bp/ebbp-signals-2.0");
						if (this.U()) {
							// partNum counts only Reference children, from 1, so it matches the
							// XPath position used for canonical extraction.
							xWriter.q(RsT.Y(soapMessage, sigPath + "[" + partNum.ToString() + "]", "http://www.w3.org/2001/10/xml-exc-c14n#", "", true, false));
						} else {
							xWriter.q(xSoap.g(refs.emh, refs.emi));
						}
						xWriter.xN();
					}
				}
				xWriter.xN();
			} else {
				iNB userMsg = xSoap.BI("/Envelope/Header/Messaging/UserMessage");
				if (userMsg == null) {
					this.T(0, "Unknown orginal message.");
					throw new RBi(1205, "Unknown original message.");
				}
				if (this.U()) {
					xWriter.q(RsT.Y(soapMessage, userMsg.te(), "http://www.w3.org/2001/10/xml-exc-c14n#", ""));
				} else {
					xWriter.q(xSoap.g(userMsg.emh, userMsg.emi));
				}
			}
			xWriter.xP();
			this.gpa.I(RHz.HN(xWriter.f()));
		}
		/// <summary>
		/// Returns 1 when the marker file already exists, 0 when it was created, and 2 for every
		/// other outcome, including a lookup with create false and a pattern for which VF yields no
		/// name. The content argument only decides whether anything is written; the bytes written
		/// come from the file's own path idFile.p().
		/// </summary>
		private int CheckMessageIdFile(bool create, string pattern, string content) {
			string dir;
			RCU path;
			string fileName;
			RBz idFile;
			RCB fout;
			try {
				dir = this.aK().Trim();
				if (dir.EndsWith("\\", System.StringComparison.Ordinal) || dir.EndsWith("/", System.StringComparison.Ordinal)) {
					// A trailing slash or backslash is removed before RBz.k and the name from VF
					// are appended to the directory.
					dir = RHz.Nv(dir, 0, (dir.Length - 1));
				}
				path = new RCU();
				path.bO(dir + RBz.k);
				if (this.VF(path, pattern)) {
					fileName = path.p();
					idFile = new RBz(fileName);
					if (idFile.w()) {
						return 1;
					}
					if (create && idFile.bI()) {
						fout = null;
						try {
							if (content != null && content.Length > 0) {
								fout = new RCB(idFile);
								fout.PC(RHz.Hr(idFile.p()));
								fout.AV();
								fout.tG();
								fout = null;
							}
						} catch (Exception) {
							if (fout != null) {
								fout.tG();
							}
							// When writing fails the partly created file is deleted, so a later
							// check does not report a duplicate.
							idFile.q();
							return 2;
						}
						return 0;
					}
				}
			} catch (Exception ex2) {
				this.T(2, RBi.U(ex2));
			}
			return 2;
		}
		/// <summary>
		/// Ids have the form "&lt;random&gt;@&lt;idRight&gt;", where the random part comes from
		/// RsT.D().
		/// </summary>
		private string NewContentId() {
			return RsT.D() + "@" + this.ao();
		}
		private string NewMessageId() {
			return RsT.D() + "@" + this.ao();
		}
		private string NewTimestamp() {
			return RsT.f();
		}
		/// <summary>
		/// Does nothing when the id is unchanged. Otherwise it stores the id and moves log files
		/// only when the log file or directory name contains "%messageid%" in any case and the id
		/// was not set explicitly.
		/// </summary>
		private void SetMessageId(string id) {
			if (id.Equals(this.goo) || this.gph == null) {
				return;
			}
			else {
				this.goo = id;
				if (!this.gph.v().ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("%messageid%") && !this.Ba().ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("%messageid%")) {
					return;
				}
				if (this.gor) {
					return;
				}
				this.MoveLogFiles();
			}
		}
		/// <summary>
		/// Rebuilds the log paths through gph and, if the target directory changed, moves each file
		/// from the old directory into the new one, replacing any file already there. The new name
		/// is the new path plus the old name from its first '.'. The old directory is removed when
		/// the log directory changed.
		/// </summary>
		private void MoveLogFiles() {
			string curDir = this.aK();
			string tpath2 = this.at();
			this.gph.M();
			this.gph.c();
			if (!tpath2.Equals(this.at())) {
				RBz newdir = new RBz(this.at());
				string tdir = newdir.p();
				RBz tempdir = new RBz(curDir);
				RBz[] files_temp = tempdir.bw();
				for (int i = 0; i < files_temp.Length; i++) {
					string fname = files_temp[i].p();
					string relname = RHz.IM(fname, fname.IndexOf('.'));
					RBz newf = new RBz(this.aK(), tdir + relname);
					if (!newf.p().Equals(fname)) {
						if (newf.w()) {
							newf.q();
						}
						RBR.J(files_temp[i], newf);
					}
				}
				if (!this.aK().Equals(curDir)) {
					tempdir.q();
				}
			}
		}
		/// <summary>
		/// Only a log file or directory name containing "%as4from%", in any case, requires moving
		/// the log files.
		/// </summary>
		private void CheckFromPattern() {
			if (!this.gph.v().ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("%as4from%") && !this.Ba().ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("%as4from%")) {
				return;
			}
			this.MoveLogFiles();
		}
		/// <summary>
		/// Sorts the signal's children: Error adds to goz (bit 8), PullRequest fills the pull
		/// fields (bit 1), Receipt is stored through ry (bit 4). The signal's MessageId and
		/// Timestamp go to the error fields if any Error appeared, else to the pull fields, else to
		/// the receipt fields.
		/// </summary>
		private void ParseSignalMessage(iNz xml, iNB element, int signalIndex) {
			if (element == null) {
				return;
			}
			this.T(2, "Found SignalMessage element.");
			string messageId = "";
			string timestamp = "";
			string refToMessageId = "";
			bool error = false;
			bool pull = false;
			int receiptCount = 0;
			iBO rec = null;
			for (int i = 0; i < element.tR(); i++) {
				iNB child = element.ra(i);
				if (child.D ("MessageInfo")) {
					this.T(2, "Found MessageInfo element.");
					messageId = this.w (child, "MessageId", true);
					timestamp = this.w (child, "Timestamp", true);
					refToMessageId = this.w (child, "RefToMessageId", false);
					this.T(2, "\tMessageId: " + messageId + ", Timestamp: " + timestamp);
					if (!RHz.Lx(refToMessageId)) {
						this.T(2, "\tRefToMessageId: " + refToMessageId);
					}
				} else if (child.D ("Error")) {
					this.messageType |= 8;
					error = true;
					this.T(2, "Found Error element.");
					iBN err = this.ParseError(child);
					// An error refers by default to the signal's RefToMessageId, read from a
					// MessageInfo earlier in the signal, and its own refToMessageInError attribute
					// overrides that when present.
					err.U(refToMessageId);
					string realRef = this.q (child, "refToMessageInError", false);
					if (!RHz.Lx(realRef)) {
						err.U(realRef);
					}
					this.goz.Add(err);
					err.w(false);
					this.T(2, "\t@errorCode: " + err.J() + ", @severity: " + Hc(err.p()) + ", Description: " + err.K());
				} else if (child.D ("PullRequest")) {
					this.messageType |= 1;
					pull = true;
					this.ParsePullRequest(xml, child);
				} else if (child.D ("Receipt")) {
					receiptCount++;
					this.messageType |= 4;
					rec = this.ry(xml, child, signalIndex, receiptCount);
				} else {
					this.T(2, "Unknown element " + child.J());
				}
			}
			if (error) {
				this.vr = messageId;
				this.vB = timestamp;
			} else if (pull) {
				this.x = messageId;
				this.gos = timestamp;
			} else {
				this.vM = messageId;
				this.vU = timestamp;
				rec.g(refToMessageId);
			}
		}
		private void ClearUserMessage() {
			this.goo = "";
			this.gop = "";
			this.goq = "";
			this.d = "";
			this.gow.s();
			this.gox.s();
			this.vF = "";
			this.va = "";
			this.vh = "";
			this.vq = "";
			this.ve = "";
			this.vs = "";
			this.vW = "";
			this.u.Clear();
			this.goy.Clear();
			this.gpk.Clear();
		}
		/// <summary>
		/// Creates the directory when needed and writes content under fileName; a name that
		/// resolves outside the directory, or a write failure, throws 1215. An empty
		/// asyncReceiptInfoDir makes this a no-op.
		/// </summary>
		private void SaveAsyncReceiptInfo(string fileName, string content) {
			if (RHz.Lx(asyncReceiptInfoDir)) {
				return;
			}
			RBz RBz0 = new RBz(asyncReceiptInfoDir);
			if (!RBz0.bp()) {
				RBz0.bS();
			}
			if (!this.IsInAsyncReceiptInfoDir(fileName)) {
				T(0, "Error saving data to AsyncReceiptInfoDir.");
				throw new RBi(1215, "Error saving data to AsyncReceiptInfoDir.");
			}
			RBz RBz1 = new RBz(RBz0.bb(), fileName);
			RCB fout = null;
			try {
				fout = new RCB(RBz1, false);
				fout.PC(RHz.Hr(content));
				fout.AV();
				fout.tG();
				return;
			} catch (System.IO.FileNotFoundException) {
				T(0, "Error saving data to AsyncReceiptInfoDir (File not found).");
				throw new RBi(1215, "Error saving data to AsyncReceiptInfoDir (File not found).");
			} catch (System.IO.IOException) {
				T(0, "Error saving data to AsyncReceiptInfoDir.");
				throw new RBi(1215, "Error saving data to AsyncReceiptInfoDir.");
			} finally {
				if (fout != null) {
					try {
						fout.tG();
					} catch (System.IO.IOException) {
					}
				}
			}
		}
		/// <summary>
		/// Returns "" when the directory is unset or missing, the name resolves outside it, or the
		/// file does not exist; otherwise reads it in 4096-byte blocks. I/O failures throw 1216.
		/// </summary>
		private string ReadAsyncReceiptInfo(string fileName) {
			if (RHz.Lx(asyncReceiptInfoDir)) {
				return "";
			}
			RBz RBz0 = new RBz(asyncReceiptInfoDir);
			if (!RBz0.bp()) {
				return "";
			}
			if (!this.IsInAsyncReceiptInfoDir(fileName)) {
				return "";
			}
			RBz RBz1 = new RBz(RBz0.bb(), fileName);
			if (!RBz1.bj()) {
				return "";
			}
			RCH fin = null;
			try {
				fin = new RCH(RBz1);
				byte[] cbuf = new byte[4096];
				RBx buffer = new RBx();
				while (fin.tS() > 0) {
					int count = fin.kP(cbuf);
					if (count <= 0) {
						break;
					}
					buffer.J(cbuf, count);
				}
				return buffer.f();
			} catch (System.IO.FileNotFoundException) {
				T(0, "Error reading data from AsyncReceiptInfoDir (File not found).");
				throw new RBi(1216, "Error reading data from AsyncReceiptInfoDir (File not found).");
			} catch (System.IO.IOException) {
				T(0, "Error reading data from AsyncReceiptInfoDir.");
				throw new RBi(1216, "Error reading data from AsyncReceiptInfoDir.");
			} finally {
				if (fin != null) {
					try {
						fin.tG();
					} catch (System.IO.IOException) {
					}
				}
			}
		}
		private string ReadOriginalMessage(string messageId) {
			return this.ReadAsyncReceiptInfo(messageId + ".msg");
		}
		/// <summary>
		/// Every missing precondition makes this a silent no-op, so a receipt check never fails
		/// because the stored copy is already gone.
		/// </summary>
		private void DeleteOriginalMessage(string messageId) {
			if (RHz.Lx(asyncReceiptInfoDir)) {
				return;
			}
			RBz RBz0 = new RBz(asyncReceiptInfoDir);
			if (!RBz0.bp()) {
				return;
			}
			if (!this.IsInAsyncReceiptInfoDir(messageId + ".msg")) {
				return;
			}
			RBz RBz1 = new RBz(RBz0.bb(), messageId + ".msg");
			if (!RBz1.bj()) {
				return;
			}
			RBz1.q();
		}
		/// <summary>
		/// Resolves both paths to full form and requires the file to lie under the directory. The
		/// trailing separator stops a sibling such as "/data/rx2/a.msg" from passing for
		/// "/data/rx", and "../x.msg" under "/data/rx/" resolves to "/data/x.msg" and fails.
		/// </summary>
		private bool IsInAsyncReceiptInfoDir(string fileName) {
			try {
				string baseDir = System.IO.Path.GetFullPath(asyncReceiptInfoDir);
				if (!baseDir.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString(), System.StringComparison.Ordinal)) {
					baseDir += System.IO.Path.DirectorySeparatorChar;
				}
				string fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(baseDir, fileName));
				return fullPath.StartsWith(baseDir, System.StringComparison.Ordinal);
			} catch (Exception) {
				return false;
			}
		}
		protected internal void aq() {
			// Walks backward so that removing an entry does not shift the entries still to be
			// checked.
			for (int i = goz.T() - 1; i >= 0; i--) {
				if (!((iBN)goz.s(i)).U ()) {
					goz.Remove ((object)i);
				}
			}
		}
		/// <summary>
		/// Stores an outgoing message as "&lt;MessageId&gt;.msg" in asyncReceiptInfoDir so qI can
		/// check the receipt later; nothing is stored when the directory is unset or the message
		/// has no UserMessage.
		/// </summary>
		protected internal void Hf(string soapMessage) {
			if (!RHz.Lx(this.BW())) {
				iNz xSoap = new iNz(null, new object());
				xSoap.fn(true);
				xSoap.Si (soapMessage);
				string sPath = "/Envelope/Header/Messaging/UserMessage";
				if (xSoap.Bo(sPath)) {
					string tid = RsT.M(xSoap.BI (sPath), "MessageId", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/");
					this.SaveAsyncReceiptInfo(tid+".msg", soapMessage);
				}
			}
		}
		/// <summary>
		/// Logs only levels up to the configured LogLevel (0 error, 1 info, 2 debug); with LogLevel
		/// 1, debug messages are dropped. Messages go to the ".log" file when gps enables "log",
		/// and always to the kt event.
		/// </summary>
		protected internal void T(int level, string message) {
			if (level <= this.aM()) {
				if (this.gph != null && gps.xt("log")) {
					this.gph.I(".log", "[" + Ht(level) + "]" + message + RHH.d);
				}
				this.kt(Ht(level), "[" + this.componentName + "]" + message);
			}
		}

		/// <summary>
		/// w returns an element's text and s the element itself; when required, a missing element
		/// throws 1201, otherwise w returns "" and s returns null.
		/// </summary>
		protected internal string w(iNB element, string name, bool required) {
			iNB xNode = this.s(element, name, required);
			if (xNode == null) {
				return "";
			}
			return xNode.aa();
		}
		protected internal iNB s(iNB element, string name, bool required) {
			iNB xNode = element.rw (name);
			if (xNode == null && required) {
				throw new RBi(1201, "The " + name + " element is REQUIRED.");
			}
			return xNode;
		}
		/// <summary>
		/// Returns the value of the first attribute whose name matches; a missing required
		/// attribute throws 1201, and a missing optional one returns "".
		/// </summary>
		protected internal string q(iNB element, string name, bool required) {
			iNQ xAttribute = null;
			for (int i = 0; i < element.j.T(); i++) {
				if (((iNQ)element.j.v(i)).g(name)) {
					xAttribute = (iNQ)element.j.v(i);
					break;
				}
			}
			if (xAttribute == null && required) {
				throw new RBi(1201, "The " + name + " attribute is REQUIRED.");
			}
			if (xAttribute == null) {
				return "";
			}
			return xAttribute.D ();
		}

		public static string Ht(int level) {
			switch (level) {
				case 2:
					return "DEBUG";
				case 1:
					return "INFO";
				case 0:
					return "ERROR";
				default:
					return "";
			}
		}
		/// <summary>
		/// "failure" maps to 1; "warning" and any unknown text map to 0.
		/// </summary>
		public static int Hn(string severity) {
			if (Rim.T(severity, "warning")) {
				return 0;
			} else if (Rim.T(severity, "failure")) {
				return 1;
			}
			return 0;
		}
		public static string Hc(int severity) {
			switch (severity) {
				case 0:
					return "WARNING";
				case 1:
					return "FAILURE";
				default:
					return "";
			}
		}

		/// <summary>
		/// Reads one line, without its terminator, one character at a time: LF ends it, CR ends it
		/// and consumes the next character, and end of stream returns what was collected.
		/// </summary>
		protected internal static string HV(RCD stream) {
			StringBuilder lbuf = new StringBuilder();
			for (int c = stream.tm (); c >= 0; c = stream.tm ()) {
				if (c == 13) {
					stream.tm ();
					break;
				}
				if (c == 10) {
					break;
				}
				lbuf.Append((char)c);
			}
			return lbuf.ToString();
		}
		public virtual void kt (string _ParamType, string _ParamValue) {}
		/// <summary>
		/// Byte log data reaches the event only when log files are written to the event, converted
		/// to text by RHz.Hg.
		/// </summary>
		public void kt (string _ParamType, byte[] _ParamValue) {
			if (this.writeLogFilesToEvent) {
				this.kt (_ParamType, RHz.Hg (_ParamValue));
			}
		}
		/// <summary>
		/// AP and Ad refresh the receiver and signer certificates on gps from the current settings.
		/// </summary>
		public virtual void AP (string _ParamAddress, string _ParamValue, string _ParamType, string _ParamRoot) {
			gps.z (this.Bf());
		}
		public virtual void Ad (string _ParamAddress, string _ParamValue, string _ParamType, byte[] _ParamBytes) {
			gps.jM (this.Jr());
		}
		public virtual void AS (string _ParamName, string[] _ParamValue, string _ParamType, bool[] _ParamIsUsed) {
		}
		public void Ha(string value) { this.ebPrefix = value; }
		public string an() { return this.ebPrefix; }
		public void Hk(string value) { this.soapPrefix = value; }
		public string al() { return this.soapPrefix; }
		public void He(string value) { this.gph.R(value); }
		public string aK() { return this.gph.n(); }
		public string at() { return this.gph.s(); }
		/// <summary>
		/// Appends a name part for a marker or log file and returns whether it did. "AS4From" uses
		/// the first From party id with ":" turned into "_", or a random value; "MessageId" uses
		/// goo, generating one if empty; "receiptMessageId" uses vM. Ids lose one leading '&lt;'
		/// and one trailing '&gt;' and are wrapped in braces, so "&lt;abc@host&gt;" becomes "{"
		/// plus iHA.o("abc@host") plus "}".
		/// </summary>
		public virtual bool VF (RCU path, string pattern) {
			// If another eb component wants to define another pattern,
			// this method should be overwritten.
			if (RHz.It(pattern, "AS4From")) {
				if (gow.v() > 0) {
					string fileAddOn = gow.a(0);
					fileAddOn = fileAddOn.Replace(":", "_");
					path.bO(fileAddOn);
				} else {
					path.bO(RsT.D());
				}
				return true;
			}
			string gName = null;
			if (RHz.It(pattern, "MessageId")) {
				if (RHz.Lx(goo)) {
					// Make a new messageId
					goo = NewMessageId();
				}
				gName = goo;
			}
			if (RHz.It(pattern, "receiptMessageId")) {
				gName = vM;
			}
			if (! RHz.Lx (gName)) {
				int b_ind = 0;
				if (gName.Length > 0 && gName[0] == '<') {
					b_ind++;
				}
				int e_ind = gName.Length;
				if (gName[e_ind-1] == '>') {
					e_ind--;
				}
				gName = RHz.Nv(gName, b_ind, e_ind);
				path.bO("{" + iHA.o(gName) + "}");
				return true;
			}
			return false;
		}
		public string ar() {
			return dataOutputDir;
		}
		public void HG(string value) {
			dataOutputDir = value;
		}
		public string av() {
			return x;
		}
		public void Hs(string value) {
			x = value;
		}
		public bool ax() {
			return compressXmlPayloads;
		}
		public void Hr(bool value) {
			compressXmlPayloads = value;
		}
		public bool aH() {
			return closeStreamAfterProcessing;
		}
		public void HY(bool value) {
			closeStreamAfterProcessing = value;
		}
		public string ao() {
			return idRight;
		}
		public void HB(string value) {
			idRight = value;
		}
		public int aM() {
			return logLevel;
		}
		/// <summary>
		/// Accepts only 0, 1 or 2 and throws 1223 otherwise, then forwards the level to gps.
		/// </summary>
		public void Hp(int value) {
			if (value < 0 || value > 2) {
				throw new RBi(1223, "Only 0, 1 or 2 is valid for log level.");
			}
			logLevel = value;
			if (gps != null) {
				gps.xC(value);
			}
		}
		public bool aC() {
			return requireEncryption;
		}
		public void Hl(bool value) {
			requireEncryption = value;
		}
		public bool aI() {
			return requireSignature;
		}
		public void HJ(bool value) {
			requireSignature = value;
		}
		public void Hm(string value) {
			allowedSigningTokenType = value;
		}
		public string af() {
			return allowedSigningTokenType;
		}
		public void Hx(int value) {
			allowedSigningTokenFormat = value;
		}
		public int aP() {
			return allowedSigningTokenFormat;
		}
		public void HI(string value) {
			allowedEncryptionTokenType = value;
		}
		public string aE() {
			return allowedEncryptionTokenType;
		}
		public bool aS() {
			return useNonce;
		}
		public void Hz(bool value) {
			useNonce = value;
		}
	}
}
