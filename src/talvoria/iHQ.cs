/*
 * Receives one inbound AS2-style HTTP message and turns it into a stored payload plus a receipt.
 * cP drives the parse: wK reads or parses the request headers, and we() copies the AS2, message-id
 * and receipt-request fields out of them. The body is then resumed into a restart file, handed to
 * DecodeMessage for S/MIME content, or run through ProcessPlainMessage or the certificate-exchange
 * path, after which ValidateMessage enforces the security options and writes attachments. Every
 * step ORs a bit into processingErrors, errorProcessingFlags decides which bits still throw, and
 * g() builds the receipt into gjn from the bits not masked by errorReportingFlags, so g() must run
 * after cP (rx runs both in that order). Settings arrive through QZ and the certificate setters,
 * ru restores defaults, and an optional InSitu mode matches each message to an expectation file
 * and writes .sts and .uld status files.
 */
using System;
using System.IO;
using System.Text;
namespace talvoria {
    #pragma warning disable
    #pragma warning disable 252, 253, 108, 109

/// <summary>
/// Per-message results live in instance fields that cP and ru reset, so calls for two messages on
/// one instance overwrite each other's results. Most interface methods below either forward to
/// eventSink or ignore the callback.
/// </summary>
internal class iHQ : iGH, iwY, iPP, iBz, ROD, ROl {
/// <summary>
/// Shared by every instance because the unique name chosen by s() and the copy into that name must
/// happen together; holding this lock across both keeps two receivers from choosing the same
/// "-duplicate-N" name in one directory.
/// </summary>
private static object fileLock = new object();
/// <summary>
/// The certificate-type names here and below (CertificateType*, SignerCertType*, ServerCertType*)
/// describe the numbers that e(), D(iTs), Id(), uP() and ws() test. Those methods compare against
/// the literal values 0, 1 and 2, so the names only document what each number means.
/// </summary>
private const int CertificateTypeAlternate = 1;
private const int CertificateTypeThird = 2;
/// <summary>
/// Keywords that uN looks for in logOptions. giz ("all") switches every category on, while gja, a,
/// gjb, gjc and gjd gate status lines, error lines, the raw request copy, the payload copy and the
/// MDN copy respectively.
/// </summary>
protected internal static string giz = "all";
protected internal static string gja = "status";
protected internal static string a = "errors";
protected internal static string gjb = "request";
protected internal static string gjc = "payload";
protected internal static string gjd = "mdn";
private const int SignerCertTypeDefault = 0;
private const int SignerCertTypeAlternate = 1;
private const int CertificateTypeDefault = 0;
/// <summary>
/// Security demands checked by ValidateMessage once decoding is done. requireSign and
/// requireEncrypt are also passed to the decoder's constructor, and they force the decode path in
/// cP even when the Content-Type is plain.
/// </summary>
private bool requireSign;
private bool requireEncrypt;
private bool requireOaep;
private bool requirePss;
private bool useStatusCodeOnly;
/// <summary>
/// Message-ID of the outgoing receipt, stored without angle brackets; null means BuildMdnHeaders
/// generates one from the sender id.
/// </summary>
private string mdnMessageId;
private const int CompressionZlib = 1;
private const int ServerCertTypeDefault = 0;
private const int ServerCertTypeAlternate = 1;
private const int ServerCertTypeThird = 2;
/// <summary>
/// Error bits ORed into processingErrors. Each is a distinct power of two, so several can be set at
/// once: a failed decryption followed by an unexpected error gives 1 | 128 = 129. The same values
/// are used in errorProcessingFlags to stop a failure from throwing and in errorReportingFlags to
/// hide it from the receipt.
/// </summary>
private const int ErrorDecryption = 1;
private const int ErrorDecompression = 2;
private const int ErrorIntegrity = 4;
private const int ErrorAuthentication = 8;
private const int ErrorUnsupportedSignatureProtocol = 16;
private const int ErrorUnsupportedMicAlgorithm = 32;
private const int ErrorInsufficientSecurity = 64;
private const int ErrorUnexpected = 128;
private const int ErrorDuplicateFilename = 256;
private const int ErrorIllegalFilename = 512;
private const int ErrorEmptyFilename = 1024;
private const int ErrorWriteFailed = 2048;
protected internal RCD L;
protected internal RCD gir;
private const int ErrorNone = 0;
/// <summary>
/// Marks a message that has not been parsed yet. processingErrors starts with this value and cP
/// replaces it with 0 once headers are read, so a receipt built before any parse reports that no
/// data was processed.
/// </summary>
private const int ErrorNotProcessed = 32768;
private const int FilenameSourceDefault = 0;
private const int FilenameSourceHeader = 1;
private const int FilenameSourceOther = 2;
private const int StateIdle = 0;
private const int StateReading = 1;
private const int StateDecoding = 2;
private const int StateWriting = 3;
private const int StateDone = 4;
private const int StateUnknown = -1;
protected internal bool gis;
private bool asyncMdnClientAuth;
private int authScheme;
protected internal bool giv;
protected internal bool giw;
/// <summary>
/// MIC algorithm modes stored in xC and read by GetMicAlgorithm. Values 2, 3 and 5 to 8 force one
/// algorithm, 4 sends no MIC, 0 uses only the partner's requested algorithm, and 1 and 9 use the
/// request with sha1 or sha-256 as the fallback.
/// </summary>
public const int xe = 0;
public const int xA = 1;
public const int xM = 2;
public const int xw = 3;
public const int xJ = 4;
public const int xr = 5;
public const int xD = 6;
public const int xs = 7;
public const int xU = 8;
public const int xF = 9;
public int xC;
/// <summary>
/// Receipt signing modes for xp, read by GetReceiptSignatureProtocol: 0 asks for a pkcs7 signature
/// only when the request does, 1 always asks for one, 2 never does.
/// </summary>
public const int xK = 0;
public const int xO = 1;
public const int xH = 2;
public int xp;
/// <summary>
/// Sending modes for xZ. Each one selects the action prefix of the Disposition value in
/// BuildDisposition; a value outside 0 to 2 leaves the prefix empty.
/// </summary>
public const int xl = 0;
public const int xn = 1;
public const int xY = 2;
public int xZ;
/// <summary>
/// qq becomes 1 once the decoder reports compressed content and stays 0 otherwise. It drives the
/// Compression log line, the InSitu compression status file and the InSitu compression check.
/// </summary>
public const int qi = 0;
public const int qx = 1;
public int qq;
/// <summary>
/// Digest of the received content. It is filled by DecodeMessage, ProcessPlainMessage or
/// ReadCertExchangeData, or, for a known duplicate, from the stored record in CheckDuplicate. Iv
/// formats it for the Received-Content-MIC field.
/// </summary>
private byte[] receivedFileHash;
/// <summary>
/// Set when either the outer or the decoded Content-Type contains multipart/related. Together with
/// processMimeHeaders it makes cP split the payload into parts.
/// </summary>
private bool isMultipartRelated;
/// <summary>
/// True when the content is an ediint-cert-exchange document. Such messages skip payload copying,
/// the filename checks in AQ, ValidateMessage and duplicate recording.
/// </summary>
private bool isCertExchange;
protected internal iBC gjm;
protected internal iCC gjn;
/// <summary>
/// Bits set here stop the matching failure from throwing while still recording it in
/// processingErrors, so parsing carries on and the receipt reports the failure. For example, 16
/// lets an unsupported signature-protocol request through.
/// </summary>
private int errorProcessingFlags;
/// <summary>
/// Bits set here are removed from processingErrors before BuildMdnText and BuildDisposition read
/// them, so those failures do not appear in the receipt.
/// </summary>
private int errorReportingFlags;
private bool processChunkedEncoding;
private bool acceptAnySignerCert;
private iTs rolloverCertificate;
private iTs certificate;
private iTs secondaryCertificate;
private iTs signerCert;
private iTs alternateSignerCert;
private iTs alternateCertificate;
private iTs alternateRolloverCertificate;
private iTs sslCert;
private iTs sslServerCert;
private iTs alternateSslServerCert;
private int signerCertType;
private int certificateType;
private int sslServerCertType;
private bool acceptAnyServerCert;
private bool signWithSecondary;
private bool hashLogNames;
private bool detectDuplicates;
private bool warnOnMdnFailure;
private string dataDir;
private bool reservedFlag;
private bool useCryptoApi;
private ikk httpClient;
private iHj attachmentParser;
private RPD messageDecoder;
private bool normalizeMic;
private bool logHeadersToSeparateFile;
private RiN eventSink;
private const int InvalidFilenameActionNone = 0;
private const int InvalidFilenameActionWarn = 1;
private const int InvalidFilenameActionReject = 2;
/// <summary>
/// Action taken by AQ on a filename problem. 0 ignores it, 1 records a warning for the receipt, and
/// 2 records an error bit and throws unless errorProcessingFlags allows that bit.
/// </summary>
private int invalidFilenameMdnAction;
private const int RequestTypeNone = 0;
private const int RequestTypeCemRequest = 1;
private const int RequestTypeCemResponse = 2;
/// <summary>
/// 1 after a certificate-exchange request, 2 after a response, 0 otherwise; cP resets it at the
/// start of each parse.
/// </summary>
private int requestType;
private bool overwriteCemCerts;
/// <summary>
/// Passed unchanged to the decoder in DecodeMessage.
/// </summary>
private int filenameSource;
private bool usePss;
private bool acceptAnyHashAlgorithm;
private bool reservedOption;
protected RTl gkx;
protected RTA gky;
private bool decodeQuotedPrintable = true;
private string decodeTempDirectory = "";
private string encryptionAlgorithm = "";
private string encryptionPaddingScheme = "";
private string incomingDirectory = "";
private string extraLogText = "";
private string requiredAs2To = "";
private string restartDirectory = "";
private string user = "";
private string password = "";
protected internal bool E = true;
protected internal string giy = "";
/// <summary>
/// Starts as "all", so every log category is on until the LogOptions setting narrows it.
/// </summary>
private string logOptions = giz;
public string S = "1.2";
public string gjf = "";
public string gjg = "";
public string gjh = "";
public string gji = "";
public string gjj = "";
public string gjk = "";
public string gjl = "";
public string kc = "";
public string kk = "";
public string kV = "";
public string kM = "";
public string kX = "";
public string ko = "";
/// <summary>
/// Parallel lists: the header name at an index in mdnHeaderNames pairs with the value at the same
/// index in mdnHeaderValues, and BuildMdnReport relies on that pairing. ru replaces both with new
/// empty lists.
/// </summary>
private RCi mdnHeaderNames = new RCi();
private RCi mdnHeaderValues = new RCi();
private string mdnWarning = "";
private string mdnReportingUa = "";
private string mdnDisposition = "";
/// <summary>
/// Starts as the not-processed bit 32768, so BuildMdnText returns "No EDI data has been processed."
/// until a parse resets it.
/// </summary>
private int processingErrors = 32768;
private bool processMimeHeaders = true;
private bool quoteEncodedMessageId = true;
private string detectDuplicatesFolder = "";
private string encryptionType = "";
private string signatureType = "";
private string fileName = "";
private string payloadFileName = "";
private iBA inboxFileInfo = new iBA();
private iBm cemHandler = new iBm();
private string contentType = "";
/// <summary>
/// Written as the Subject header by BuildMdnHeaders; the SMTPSubject and ResponseSubject settings
/// both read and write it.
/// </summary>
private string smtpSubject = "Message Disposition Notification";
private string smtpServer = "";
private string smtpFrom = "";
private string debugInfo = "";
private string inSituMyId = "";
private string inSituRequestDir = "";
private string inSituLogDir = "";
private string inSituStatusDir = "";
private string inSituArchiveDir = "";
private string inSituPayloadDir = "";
protected internal RCi gkh = new RCi();
/// <summary>
/// Raw request bytes given to uR; cP resets this to RHH.kzw once the body has been processed.
/// </summary>
protected internal byte[] gki = RHH.kzw;
/// <summary>
/// Names of the AS2 identity headers. we() reads AS2-From into gjf, AS2-To into gjg and AS2-Version
/// into gjh only while Vc is non-empty. BuildMdnHeaders writes the receipt's AS2 headers and
/// Message-ID only under the same condition.
/// </summary>
protected internal string Vc = "AS2-From";
protected internal string Vk = "AS2-To";
protected internal string VV = "AS2-Version";
protected internal string VM = "EDIINT-Features";
/// <summary>
/// Paths of CA certificates that IsTrustedSigner uses when no signer certificate is set. The list
/// is filled by the SignerCACert setting.
/// </summary>
private RCi signerCaCerts = new RCi();
/// <summary>
/// gkm (CloseStreamAfterProcessing) makes DecodeMessage call the decoder's sY after a successful
/// decode. gkn (BufferRequest) is only read and written through QZ here.
/// </summary>
protected internal bool gkm = true;
protected internal bool gkn = true;
private ime proxySettings = new ime();
private string cemCertDir = "";
private string customData = "";
/// <summary>
/// Passed to the receipt signer in g(); set through the WrapDigestInfo setting.
/// </summary>
private bool wrapDigestInfo = true;
/// <summary>
/// Charset aliases written as "name:alias" and separated by ';'. DecodeMessage uses them to replace
/// the payload charset reported by the decoder.
/// </summary>
private string alternateCharsetNames = "";
private string requiredSignatureAlgorithms = "";
private bool usePrintWriter = true;
private string inSituStatusMessage = "";

        /// <summary>
        /// Creates the log helper, attachment parser and HTTP client up front, so the QZ settings
        /// that forward to them work before any message arrives. The owner is kept as eventSink
        /// only when it is an RiN; otherwise the event forwarders below do nothing.
        /// </summary>
        public iHQ(object owner, object runtime)
            : base (runtime) {
            this.gjm = new iBC(this);
            this.attachmentParser = new iHj(runtime);
            this.httpClient = talvoria.iHQ.CreateHttpClient(this, runtime);
            if (owner is RiN) {
                this.eventSink = (RiN) owner;
            }
        }

        /// <summary>
        /// Lets a host attach the event sink later; an argument that is not an RiN leaves any
        /// earlier sink in place.
        /// </summary>
        public virtual void GG(object owner) {
            if (owner is RiN) {
                this.eventSink = (RiN) owner;
            }
        }

        public virtual void GV(string value) {
            this.httpClient.dt(value);
        }

        public virtual string rG() {
            return this.httpClient.AA();
        }

        /// <summary>
        /// Returns the receipt Message-ID in angle brackets. When mdnMessageId is null,
        /// StringBuilder.Append of a null string appends nothing, so the result is "&lt;&gt;".
        /// </summary>
        public string I() {
            return new StringBuilder().Append('<').Append(this.mdnMessageId).Append('>').ToString();
        }

        /// <summary>
        /// Stores a receipt Message-ID. A value starting with '@' is treated as a domain template:
        /// a unique part from RHz.I() is put in front of it, so each receipt built from the same
        /// template gets its own id. If generating that part throws, mdnMessageId becomes null, and
        /// BuildMdnHeaders tries again on the next receipt.
        /// </summary>
        public void v(string id) {
            if (RHz.Lx(id)) {
                return;
            }
            // Angle brackets are checked at both ends, so a bracketed id can be stored bare and
            // I() can add exactly one pair back.
            if (id.StartsWith("<", StringComparison.Ordinal)) {
                id = RHz.IM(id, 1);
            }
            if (id.EndsWith(">", StringComparison.Ordinal)) {
                id = RHz.Nv(id, 0, id.Length - 1);
            }
            if (id.StartsWith("@", StringComparison.Ordinal)) {
                // Characters with a meaning in a Message-ID, plus whitespace and line breaks, are
                // replaced with '_'. '@' is in the list, so the leading '@' also becomes '_':
                // "@partner one.com" turns into "_partner_one_com", and the remainder after its
                // first character follows the unique part and a literal '@'.
                char[] invalidChars = new char[]{'"', '(', ')', '<', '>', '[', ']', ':', ';', '@', ',', '.', ' ', '\t', '\r', '\n'};
                for (int index = 0; index < invalidChars.Length; index++) {
                    id = id.Replace(invalidChars[index], '_');
                }
                try {
                    string uniquePart = RHz.I();
                    this.mdnMessageId = new StringBuilder().Append(uniquePart).Append("@").Append(RHz.IM(id, 1)).ToString();
                } catch (Exception) {
                    this.mdnMessageId = null;
                }
            } else {
                this.mdnMessageId = id;
            }
        }

        /// <summary>
        /// gjf, gjg and gjh are set by we() from the AS2-From, AS2-To and AS2-Version headers; the
        /// first two pass through iHB.qG first.
        /// </summary>
        public string w() {
            return this.gjf;
        }

        public string c() {
            return this.gjg;
        }

        public string J() {
            return this.gjh;
        }

        /// <summary>
        /// S is the AS2 version that BuildMdnHeaders writes into the receipt headers; it starts as
        /// "1.2" and ru restores that value.
        /// </summary>
        public string g() {
            return this.S;
        }

        public void e(string value) {
            this.S = value;
        }

        public int v() {
            return this.errorProcessingFlags;
        }

        public void w(int value) {
            this.errorProcessingFlags = value;
        }

        public int M() {
            return this.errorReportingFlags;
        }

        public void c(int value) {
            this.errorReportingFlags = value;
        }

        /// <summary>
        /// Returns the slot selected by certificateType: 0 gives the main certificate, 1 the
        /// alternate, 2 the alternate rollover. Any other number falls back to the main
        /// certificate.
        /// </summary>
        public iTs e() {
            if (this.certificateType == 0) {
                return this.certificate;
            } else if (this.certificateType == 1) {
                return this.alternateCertificate;
            } else if (this.certificateType == 2) {
                return this.alternateRolloverCertificate;
            }
            return this.certificate;
        }

        /// <summary>
        /// Stores into the slot chosen by certificateType, mirroring e(). A non-null value for
        /// which xl() is false is rejected with the private-key error before anything changes; null
        /// clears the slot.
        /// </summary>
        public void D(iTs value) {
            if (value != null && !value.xl()) {
                throw new RBi(ROY.x, "Certificate must have a private key.");
            }
            if (this.certificateType == 0) {
                this.certificate = value;
            } else if (this.certificateType == 1) {
                this.alternateCertificate = value;
            } else if (this.certificateType == 2) {
                this.alternateRolloverCertificate = value;
            } else {
                this.certificate = value;
            }
            // Only the main certificate is pushed to an existing decoder, whichever slot was just
            // set. A decoder created later in DecodeMessage also reads this.certificate.
            if (this.messageDecoder != null) {
                this.messageDecoder.Y(this.certificate);
            }
        }

        public iTs s() {
            return this.rolloverCertificate;
        }

        /// <summary>
        /// Same private-key rule as D(iTs). DecodeMessage reads the value, and g() uses it as the
        /// rollover signing certificate unless an alternate rollover is set.
        /// </summary>
        public void R(iTs value) {
            if (value != null && !value.xl()) {
                throw new RBi(ROY.x, "RolloverCertificate must have a private key.");
            }
            this.rolloverCertificate = value;
        }

        public iTs h() {
            return this.secondaryCertificate;
        }

        public void o(iTs value) {
            if (value != null && !value.xl()) {
                throw new RBi(ROY.x, "SecondaryCertificate must have a private key.");
            }
            this.secondaryCertificate = value;
        }

        public iTs K() {
            return this.sslCert;
        }

        public void M(iTs value) {
            if (value != null && !value.xl()) {
                throw new RBi(ROY.x, "SSLCert must have a private key.");
            }
            this.sslCert = value;
        }

        public int o() {
            return this.qq;
        }

        public bool R() {
            return this.detectDuplicates;
        }

        public void J(bool value) {
            this.detectDuplicates = value;
        }

        public iBA IP() {
            return this.inboxFileInfo;
        }

        public void z(iBA value) {
            this.inboxFileInfo = value;
        }

        public string II() {
            return this.encryptionType;
        }

        public string Iw() {
            return this.encryptionAlgorithm;
        }

        public string Ic() {
            return this.encryptionPaddingScheme;
        }

        public string Ix() {
            return this.gjm.s();
        }

        public string Iu() {
            return this.gjm.n();
        }

        public void uv(string value) {
            this.gjm.R(value);
        }

        public string IJ() {
            return this.logOptions;
        }

        public void uu(string value) {
            this.logOptions = value;
        }

        /// <summary>
        /// True when logOptions contains "all" anywhere or contains the option as a substring,
        /// using an ordinal, case-sensitive search. The LogOptions setting lowercases its value, so
        /// the lowercase keywords match. For example, logOptions "status,mdn" gives true for "mdn"
        /// and false for "payload".
        /// </summary>
        protected internal bool uN(string option) {
            return this.logOptions.IndexOf(talvoria.iHQ.giz, StringComparison.Ordinal) != -1 || !(this.logOptions.IndexOf(option, StringComparison.Ordinal) == -1);
        }

        public string Ig() {
            return this.incomingDirectory;
        }

        public void ue(string value) {
            this.incomingDirectory = value;
        }

        public string Iy() {
            return this.cemCertDir;
        }

        public void ut(string value) {
            this.cemCertDir = value;
        }

        public int IA() {
            return this.xC;
        }

        public void uF(int value) {
            this.xC = value;
        }

        /// <summary>
        /// Formats the received digest for the Received-Content-MIC field: RHz.HB of the digest, a
        /// comma and space, the algorithm name, then RHH.d. An absent or empty digest gives "", and
        /// BuildMicHeader then leaves the field out.
        /// </summary>
        public string Iv() {
            if (this.receivedFileHash == null || this.receivedFileHash.Length == 0) {
                return "";
            }
            string result = new StringBuilder().Append(RHz.HB(this.receivedFileHash)).Append(", ").ToString();
            // The algorithm name comes from the length of RHz.K(receivedFileHash). 16, 20, 28, 32,
            // 48 and 64 are the digest sizes in bytes of MD5, SHA-1, SHA-224, SHA-256, SHA-384 and
            // SHA-512.
            int hashLength = RHz.K(this.receivedFileHash).Length;
            switch (hashLength) {
            case 16:
                result = new StringBuilder().Append(result).Append("md5").ToString();
                break;
            case 20:
                result = new StringBuilder().Append(result).Append("sha1").ToString();
                break;
            case 28:
                result = new StringBuilder().Append(result).Append("sha-224").ToString();
                break;
            case 32:
                result = new StringBuilder().Append(result).Append("sha-256").ToString();
                break;
            case 48:
                result = new StringBuilder().Append(result).Append("sha-384").ToString();
                break;
            case 64:
                result = new StringBuilder().Append(result).Append("sha-512").ToString();
                break;
            // Any other length falls back to the configured or requested MIC algorithm,
            // lowercased, when it is one of the six known names, and to sha1 otherwise.
            default:
                string algorithm = this.GetMicAlgorithm();
                if (RHz.It(algorithm, "sha1") || RHz.It(algorithm, "md5") || RHz.It(algorithm, "sha-256") || RHz.It(algorithm, "sha-384") || RHz.It(algorithm, "sha-512") || RHz.It(algorithm, "sha-224")) {
                    result = new StringBuilder().Append(result).Append(algorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture)).ToString();
                } else {
                    result = new StringBuilder().Append(result).Append("sha1").ToString();
                }
                break;
            }
            return new StringBuilder().Append(result).Append(RHH.d).ToString();
        }

        public iCC IF() {
            return this.gjn;
        }

        public void uQ(iCC value) {
            this.gjn = value;
        }

        public string IQ() {
            return this.mdnReportingUa;
        }

        public void ul(string value) {
            this.mdnReportingUa = value;
        }

        public int IM() {
            return this.xZ;
        }

        public void uw(int value) {
            this.xZ = value;
        }

        public string It() {
            return this.gjk;
        }

        public string Ie() {
            return this.mdnWarning;
        }

        public void uc(string value) {
            this.mdnWarning = value;
        }

        public string Is() {
            return this.gjj;
        }

        public string Ih() {
            return this.gjl;
        }

        public void uS(string value) {
            this.kX = value;
        }

        public string IN() {
            return this.kX;
        }

        public string Il() {
            return this.ko;
        }

        /// <summary>
        /// signerCertType 1 selects the alternate signer slot; every other value selects the
        /// default slot.
        /// </summary>
        public iTs Id() {
            if (this.signerCertType == 1) {
                return this.alternateSignerCert;
            }
            return this.signerCert;
        }

        /// <summary>
        /// The new certificate goes into the slot chosen by signerCertType. A live decoder then
        /// receives both non-null signer slots, default first, so either certificate can verify the
        /// next signature.
        /// </summary>
        public void uP(iTs value) {
            if (this.signerCertType == 1) {
                this.alternateSignerCert = value;
            } else {
                this.signerCert = value;
            }
            if (this.messageDecoder != null) {
                RCi signerCerts = new RCi();
                if (this.signerCert != null) {
                    signerCerts.Add((Object) this.signerCert);
                }
                if (this.alternateSignerCert != null) {
                    signerCerts.Add((Object) this.alternateSignerCert);
                }
                this.messageDecoder.JO(signerCerts);
            }
        }

        public bool Ib() {
            return this.acceptAnySignerCert;
        }

        public void uD(bool value) {
            this.acceptAnySignerCert = value;
        }

        public int IK() {
            return this.xp;
        }

        public void uA(int value) {
            this.xp = value;
        }

        public byte[] Io() {
            return this.gki;
        }

        /// <summary>
        /// Copies the given range out through RHz.D and loads it the same way as uR.
        /// </summary>
        public void o(byte[] data, int offset, int length) {
            this.uR(RHz.D(data, offset, length));
        }

        /// <summary>
        /// Loading new request bytes marks the message as not processed again and drops the
        /// previous input, so no earlier stream or result carries into the next parse.
        /// </summary>
        public void uR(byte[] data) {
            this.processingErrors = 32768;
            this.L = null;
            // null is replaced with RHH.kzw so gki itself is never null. L is built only when
            // there are bytes to read; otherwise wK falls back to wt().
            this.gki = data != null ? data : RHH.kzw;
            if (this.gki.Length != 0) {
                this.L = new RCj(data);
            }
        }

        public RCi IR() {
            return this.gkh;
        }

        /// <summary>
        /// Replacing the header list also refreshes every header-derived field through we().
        /// </summary>
        public void ub(RCi value) {
            this.gkh = value;
            this.we();
        }

        public string IZ() {
            return ifT.D(this.gkh);
        }

        /// <summary>
        /// The header text is parsed into gkh. processingErrors goes back to not-processed and the
        /// derived fields are refreshed, since new headers describe a new message.
        /// </summary>
        public void ui(string headers) {
            ifT.U(this.gkh, headers);
            this.processingErrors = 32768;
            this.we();
        }

        public string wP() {
            return this.kV;
        }

        public string wI() {
            return this.kk;
        }

        public int ww() {
            return this.processingErrors;
        }

        public string wc() {
            return this.signatureType;
        }

        public RCi wx() {
            return this.attachmentParser.EW();
        }

        public RCi wu() {
            return this.cemHandler.s();
        }

        public void uH(ime value) {
            this.proxySettings = value;
        }

        public ime wJ() {
            return this.proxySettings;
        }

        public void uo(ifi value) {
            this.httpClient.jX(value);
        }

        public ifi wg() {
            return this.httpClient.Ki();
        }

        public string wy() {
            return this.gjm.w();
        }

        public void uk(string value) {
            this.gjm.L(value);
        }

        public bool wA() {
            return this.usePss;
        }

        public void ux(bool value) {
            this.usePss = value;
        }

        /// <summary>
        /// Returns false here, which makes StartLog call gjm.c() rather than gjm.M(); a subclass
        /// can override it to choose the other branch.
        /// </summary>
        protected internal virtual bool rV() {
            return false;
        }

        /// <summary>
        /// Resolves a name token to text written into output, for example when CheckDuplicate
        /// builds the path of its record. It returns true for AS2From, MessageId and CustomData,
        /// and false for any other name so the caller knows nothing was written.
        /// </summary>
        public virtual bool VF(RCU output, string name) {
            if (RHz.It(name, "AS2From")) {
                output.bO(this.gjf);
            } else if (RHz.It(name, "MessageId")) {
                string messageId = this.gjj;
                // An empty Message-Id is recorded as the literal "NULL". Otherwise a leading '<'
                // and a trailing '>' are excluded by moving the start and end indexes:
                // "<abc@host>" gives start 1 and end 9, the span of abc@host.
                if (messageId == null || messageId.Length == 0) {
                    this.gji = "NULL";
                } else {
                    int start = 0;
                    if (messageId.Length > 0 && messageId[0] == '<') {
                        start++;
                    }
                    int end = messageId.Length;
                    if (messageId[end - 1] == '>') {
                        end--;
                    }
                    messageId = RHz.Nv(messageId, start, end);
                    // hashLogNames chooses iHB.qB over iHA.o to turn the id into gji. Either way
                    // the result is also what the EncodedMessageId setting reads back.
                    if (this.hashLogNames) {
                        this.gji = iHB.qB(messageId);
                    } else {
                        this.gji = iHA.o(messageId);
                    }
                }
                // With quoteEncodedMessageId on, the value is written inside braces, as in
                // "{value}".
                if (this.quoteEncodedMessageId) {
                    output.bO(new StringBuilder().Append('{').Append(this.gji).Append('}').ToString());
                } else {
                    output.bO(this.gji);
                }
            } else if (RHz.It(name, "CustomData")) {
                output.bO(this.customData);
            } else {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs only while gjm.L() is false, so a second call for the same message does nothing.
        /// With status logging on, it first adds iHB.wc() under ".log".
        /// </summary>
        private void StartLog() {
            if (!this.gjm.L()) {
                if (!this.rV()) {
                    this.gjm.c();
                } else {
                    this.gjm.M();
                }
                if (this.uN(talvoria.iHQ.gja)) {
                    this.gjm.I(".log", iHB.wc());
                }
            }
        }

        /// <summary>
        /// Adds the signature, encryption, compression, filename and attachment-count lines
        /// gathered during parsing, then any warning text collected in extraLogText. cP calls it
        /// from its finally block, so it runs on success and on failure.
        /// </summary>
        private void LogSummary() {
            if (this.uN(talvoria.iHQ.gja)) {
                if (this.signatureType != null && this.signatureType.Length > 0) {
                    this.gjm.I(".log", new StringBuilder().Append("\r\nSignature: ").Append(this.signatureType).Append(RHH.d).ToString());
                }
                if (this.encryptionType != null && this.encryptionType.Length > 0) {
                    this.gjm.I(".log", new StringBuilder().Append("\r\nEncryption: ").Append(this.encryptionType).Append(RHH.d).ToString());
                }
                if (this.qq == 1) {
                    this.gjm.I(".log", "\r\nCompression: Zlib\r\n");
                }
                if (this.fileName != null && this.fileName.Length > 0) {
                    this.gjm.I(".log", new StringBuilder().Append("\r\nFilename: ").Append(this.fileName).Append(RHH.d).ToString());
                }
                if (this.attachmentParser.EW().T() > 0) {
                    this.gjm.I(".log", new StringBuilder().Append("\r\n\tWith ").Append(this.attachmentParser.EW().T().ToString()).Append(" attachments.\r\n").ToString());
                }
                this.gjm.I(".log", this.extraLogText);
            }
        }

        /// <summary>
        /// The same error line goes under ".err" when the errors option is on and under ".log" when
        /// the status option is on; with "all", both get it.
        /// </summary>
        private void LogError(string message) {
            if (this.uN(talvoria.iHQ.a)) {
                this.gjm.I(".err", new StringBuilder().Append("\r\nERROR: ").Append(message).Append(RHH.d).ToString());
            }
            if (this.uN(talvoria.iHQ.gja)) {
                this.gjm.I(".log", new StringBuilder().Append("\r\nERROR: ").Append(message).Append(RHH.d).ToString());
            }
        }

        private void LogMdn() {
            this.wM();
        }

        /// <summary>
        /// With the mdn option on, passes gjn.Y(), RHH.laf and gjn.X() to gjm under ".mdn", so g()
        /// must have built gjn first.
        /// </summary>
        public void wM() {
            if (this.uN(talvoria.iHQ.gjd)) {
                this.gjm.I(".mdn", this.gjn.Y());
                this.gjm.U(".mdn", RHH.laf);
                this.gjm.U(".mdn", this.gjn.X());
            }
        }

        /// <summary>
        /// Unlike uR, this keeps processingErrors and gki as they are and replaces only the input.
        /// </summary>
        public void uM(RCD stream) {
            this.L = stream;
        }

        /// <summary>
        /// There is no HTTP context here, so wK fails with 704 whenever no input was supplied
        /// through uR, uM or a request file. A subclass with a context can override this to supply
        /// L.
        /// </summary>
        public virtual void wt() {
            throw new RBi(704, "There is not a current HTTP Context.");
        }

        private string GetHeader(string name) {
            return ROG.T(this.gkh, name);
        }

        private bool HasHeader(string name) {
            return ifT.T(this.gkh, name);
        }

        /// <summary>
        /// Copies out of gkh the fields that the receipt and the checks need. The AS2 identity
        /// fields are refreshed only while Vc is non-empty, so clearing Vc keeps their previous
        /// values.
        /// </summary>
        protected internal void we() {
            if (!this.Vc.Equals("")) {
                this.gjf = iHB.qG(this.GetHeader(this.Vc));
                this.gjg = iHB.qG(this.GetHeader(this.Vk));
                this.gjh = this.GetHeader(this.VV);
            }
            this.gjj = this.GetHeader("Message-Id");
            this.gjk = this.GetHeader("Disposition-Notification-To");
            this.gjl = this.GetHeader("Receipt-delivery-option");
            this.kc = this.GetHeader("Subject");
            this.contentType = this.GetHeader("Content-Type");
            // The receipt options header is searched case-insensitively for the two parameters,
            // and each value runs to the next ';' or CR. For example,
            // "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional,
            // sha-256" gives kk "optional, pkcs7-signature" and kV "optional, sha-256".
            string options = this.GetHeader("Disposition-Notification-Options");
            this.kk = talvoria.iHQ.ExtractParameter(options, 0, "signed-receipt-protocol=", ";\r");
            this.kV = talvoria.iHQ.ExtractParameter(options, 0, "signed-receipt-micalg=", ";\r");
            this.kM = this.GetHeader("EDIINT-Features");
        }

        /// <summary>
        /// Reads or writes one named setting. Each branch that tests setting.T() returns the
        /// current value as text when it holds, and otherwise stores the value taken from setting,
        /// returning "". Names joined to setting.T() with &amp;&amp; are read-only here: a write to
        /// them skips the branch and ends in base.QZ, as do all names not listed.
        /// </summary>
        protected internal override string QZ(RHB setting) {
            if (setting.w("AcceptAnySignerCert")) {
                if (setting.T()) {
                    return this.Ib().ToString() ?? "";
                }
                this.uD(setting.U());
            } else if (setting.w("AcceptAnySSLServerCert") || setting.w("AcceptAnyServerCert")) {
                if (setting.T()) {
                    return this.acceptAnyServerCert.ToString() ?? "";
                }
                this.acceptAnyServerCert = setting.U();
            } else if (setting.w("AssumeEncrypted")) {
                if (setting.T()) {
                    return this.giv.ToString() ?? "";
                }
                this.giv = setting.U();
            } else if (setting.w("AssumeSigned")) {
                if (setting.T()) {
                    return this.giw.ToString() ?? "";
                }
                this.giw = setting.U();
            } else if (setting.w("AsyncMDNClientAuth")) {
                if (setting.T()) {
                    return this.asyncMdnClientAuth.ToString() ?? "";
                }
                this.asyncMdnClientAuth = setting.U();
            } else if (setting.w("User")) {
                if (setting.T()) {
                    return this.user;
                }
                this.user = setting.e();
            } else if (setting.w("Password")) {
                if (setting.T()) {
                    return this.password;
                }
                this.password = setting.e();
            } else if (setting.w("AuthScheme")) {
                if (setting.T()) {
                    return this.authScheme.ToString() ?? "";
                }
                this.authScheme = setting.D();
            } else if (setting.w("MaxParts")) {
                if (setting.T()) {
                    return this.attachmentParser.s().ToString() ?? "";
                }
                this.attachmentParser.L(setting.D());
            } else if (setting.w("AS2Version") || setting.w("AS2VersionOutgoing")) {
                if (setting.T()) {
                    return this.g();
                }
                this.e(setting.e());
            } else if (setting.w("AS2VersionIncoming") && setting.T()) {
                return this.J();
            } else if (setting.w("data-dir")) {
                this.dataDir = setting.e();
            } else if (setting.w("debuginfo")) {
                return this.debugInfo;
            } else if (setting.w("DecodeQuotedPrintable")) {
                if (setting.T()) {
                    return this.decodeQuotedPrintable.ToString() ?? "";
                }
                this.decodeQuotedPrintable = setting.U();
            } else if (setting.w("EncryptionAlgorithm") && setting.T()) {
                return ROT.X(this.Iw());
            } else if (setting.w("EncryptionPaddingScheme") && setting.T()) {
                return this.Ic();
            } else if (setting.w("EncryptionType") && setting.T()) {
                return this.II();
            } else if (setting.w("ErrorProcessingFlags")) {
                if (setting.T()) {
                    return this.v().ToString() ?? "";
                }
                this.w(setting.D());
            } else if (setting.w("ErrorReportingFlags")) {
                if (setting.T()) {
                    return this.M().ToString() ?? "";
                }
                this.c(setting.D());
            } else if (setting.w("FileName") && setting.T()) {
                return this.fileName;
            } else if (setting.w("InSitu-Archive-Dir")) {
                this.inSituArchiveDir = setting.e();
            } else if (setting.w("InSitu-Log-Dir")) {
                this.inSituLogDir = setting.e();
            } else if (setting.w("InSitu-MyId")) {
                this.inSituMyId = setting.e();
            } else if (setting.w("InSitu-Payload-Dir")) {
                this.inSituPayloadDir = setting.e();
            } else if (setting.w("InSitu-Request-Dir")) {
                this.inSituRequestDir = setting.e();
                this.gky = new RTA();
            } else if (setting.w("InSitu-Status-Dir")) {
                this.inSituStatusDir = setting.e();
            } else if (setting.w("LogOptions")) {
                if (setting.T()) {
                    return this.IJ();
                }
                // Lowercased on write so that uN's case-sensitive search matches the lowercase
                // option keywords.
                this.uu(setting.e().ToLower(System.Globalization.CultureInfo.InvariantCulture));
            } else if (setting.w("MDNMessageId")) {
                if (setting.T()) {
                    return this.I();
                }
                this.v(setting.w());
            } else if (setting.w("MDNMICAlgorithm")) {
                if (setting.T()) {
                    return this.IA().ToString() ?? "";
                }
                this.uF(setting.D());
            } else if (setting.w("MDNReportingUA")) {
                if (setting.T()) {
                    return this.IQ();
                }
                this.ul(setting.w());
            } else if (setting.w("MDNSendingMode")) {
                if (setting.T()) {
                    return this.IM().ToString() ?? "";
                }
                this.uw(setting.D());
            } else if (setting.w("MDNWarning")) {
                if (setting.T()) {
                    return this.Ie();
                }
                this.uc(setting.w());
            } else if (setting.w("ProcessingError")) {
                if (setting.T()) {
                    return (this.processingErrors != 0).ToString() ?? "";
                }
                if (setting.U()) {
                    this.processingErrors |= 128;
                } else {
                    this.processingErrors = 0;
                }
            } else if (setting.w("ProcessMIMEHeaders")) {
                if (setting.T()) {
                    return this.processMimeHeaders.ToString() ?? "";
                }
                this.processMimeHeaders = setting.U();
            } else if (setting.w("RequireAS2To")) {
                if (setting.T()) {
                    return this.requiredAs2To;
                }
                this.requiredAs2To = setting.e();
            } else if (setting.w("ReceiptSigningProtocol")) {
                if (setting.T()) {
                    return this.IK().ToString() ?? "";
                }
                this.uA(setting.D());
            } else if (setting.w("RequestFile")) {
                if (setting.T()) {
                    return this.giy ?? "";
                }
                this.giy = setting.e();
            } else if (setting.w("RequestedMICAlgorithms") && setting.T()) {
                return this.wP();
            } else if (setting.w("RequestedSignatureProtocol") && setting.T()) {
                return this.wI();
            } else if (setting.w("RequireEncrypt")) {
                if (setting.T()) {
                    return this.requireEncrypt.ToString() ?? "";
                }
                this.requireEncrypt = setting.U();
            } else if (setting.w("RequireSign")) {
                if (setting.T()) {
                    return this.requireSign.ToString() ?? "";
                }
                this.requireSign = setting.U();
            } else if (setting.w("RequireOAEP")) {
                if (setting.T()) {
                    return this.requireOaep.ToString() ?? "";
                }
                this.requireOaep = setting.U();
            } else if (setting.w("RequirePSS")) {
                if (setting.T()) {
                    return this.requirePss.ToString() ?? "";
                }
                this.requirePss = setting.U();
            } else if (setting.w("SenderSignatureAlgorithm")) {
                if (setting.T()) {
                    return this.IN();
                }
                this.uS(setting.e());
            } else if (setting.w("SenderSignatureScheme") && setting.T()) {
                return this.Il();
            } else if (setting.w("SignatureType") && setting.T()) {
                return this.wc();
            } else if (setting.w("SignWithSecondary")) {
                if (setting.T()) {
                    return this.signWithSecondary.ToString() ?? "";
                }
                this.signWithSecondary = setting.U();
            } else if (setting.w("SMTPFrom")) {
                if (setting.T()) {
                    return this.smtpFrom;
                }
                this.smtpFrom = setting.e();
            } else if (setting.w("SMTPServer")) {
                if (setting.T()) {
                    return this.smtpServer;
                }
                this.smtpServer = setting.e();
            } else if (setting.w("SMTPSubject") || setting.w("ResponseSubject")) {
                if (setting.T()) {
                    return this.smtpSubject;
                }
                this.smtpSubject = setting.e();
            } else if (setting.w("UseCryptoAPI")) {
                if (setting.T()) {
                    return this.useCryptoApi.ToString() ?? "";
                }
                this.useCryptoApi = setting.U();
            } else if (setting.w("UseStatusCodeOnly")) {
                if (setting.T()) {
                    return this.useStatusCodeOnly.ToString() ?? "";
                }
                this.useStatusCodeOnly = setting.U();
            } else if (setting.w("DecodeTempDirectory")) {
                if (setting.T()) {
                    return this.decodeTempDirectory;
                }
                this.decodeTempDirectory = setting.e();
            } else if (setting.w("CloseStreamAfterProcessing")) {
                if (setting.T()) {
                    return this.gkm.ToString() ?? "";
                }
                this.gkm = setting.U();
            } else if (setting.w("BufferRequest")) {
                if (setting.T()) {
                    return this.gkn.ToString() ?? "";
                }
                this.gkn = setting.U();
            } else if (setting.w("EncodedMessageId")) {
                if (setting.T()) {
                    return this.gji ?? "";
                }
                this.gji = setting.e();
            } else if (setting.w("HashLogNames")) {
                if (setting.T()) {
                    return this.hashLogNames.ToString() ?? "";
                }
                this.hashLogNames = setting.U();
            } else if (setting.w("QuoteEncodedMessageId")) {
                if (setting.T()) {
                    return this.quoteEncodedMessageId.ToString() ?? "";
                }
                this.quoteEncodedMessageId = setting.U();
            } else if (setting.w("DetectDuplicates")) {
                if (setting.T()) {
                    return this.detectDuplicates.ToString() ?? "";
                }
                this.detectDuplicates = setting.U();
            } else if (setting.w("DetectDuplicatesFolder")) {
                if (setting.T()) {
                    return this.detectDuplicatesFolder;
                }
                this.detectDuplicatesFolder = setting.w();
            } else if (setting.w("WarnOnMDNFailure")) {
                if (setting.T()) {
                    return this.warnOnMdnFailure.ToString() ?? "";
                }
                this.warnOnMdnFailure = setting.U();
            } else if (setting.w("NormalizeMIC")) {
                if (setting.T()) {
                    return this.normalizeMic.ToString() ?? "";
                }
                this.normalizeMic = setting.U();
            } else if (setting.w("LogDebug")) {
                if (setting.T()) {
                    return this.gjm.Ot().ToString() ?? "";
                }
                this.gjm.X(setting.U());
            } else if (setting.w("LogHeadersToSeparateFile")) {
                if (setting.T()) {
                    return this.logHeadersToSeparateFile.ToString() ?? "";
                }
                this.logHeadersToSeparateFile = setting.U();
            } else if (setting.w("LogFilename")) {
                if (setting.T()) {
                    return this.wy();
                }
                this.uk(setting.w());
            } else if (setting.w("ETag") && setting.T()) {
                string etag = this.GetETag();
                if (etag != null) {
                    return etag;
                }
                return "";
            } else if (setting.w("CEMCertDir")) {
                if (setting.T()) {
                    return this.Iy();
                }
                this.ut(setting.e());
            } else if (setting.w("InvalidFilenameMDNAction")) {
                if (setting.T()) {
                    return this.invalidFilenameMdnAction.ToString() ?? "";
                }
                this.invalidFilenameMdnAction = setting.D();
            } else if (setting.w("SignerCertType")) {
                if (setting.T()) {
                    return this.signerCertType.ToString() ?? "";
                }
                this.signerCertType = setting.D();
            } else if (setting.w("CertificateType")) {
                if (setting.T()) {
                    return this.certificateType.ToString() ?? "";
                }
                this.certificateType = setting.D();
            } else if (setting.w("SSLAcceptServerCertType")) {
                if (setting.T()) {
                    return this.sslServerCertType.ToString() ?? "";
                }
                this.sslServerCertType = setting.D();
            } else if (setting.w("RequestType") && setting.T()) {
                return this.requestType.ToString() ?? "";
            } else if (setting.w("CEMRequestId") && setting.T()) {
                return this.cemHandler.T();
            } else if (setting.w("CustomData")) {
                if (setting.T()) {
                    return this.customData;
                }
                this.customData = setting.w();
            } else if (setting.w("OverwriteCEMCerts")) {
                if (setting.T()) {
                    return this.overwriteCemCerts.ToString() ?? "";
                }
                this.overwriteCemCerts = setting.U();
            } else if (setting.w("MDNDisposition")) {
                if (setting.T()) {
                    return this.mdnDisposition;
                }
                this.mdnDisposition = setting.e();
            } else if (setting.w("FilenameSource")) {
                if (setting.T()) {
                    return this.filenameSource.ToString() ?? "";
                }
                // Connection and TLS settings are passed straight to the HTTP client that posts
                // asynchronous receipts.
                this.filenameSource = setting.D();
            } else if (setting.w("ProxyAuthorization") || setting.w("ProxyAuthScheme") || setting.w("ProxyPassword") || setting.w("ProxyPort") || setting.w("ProxyServer") || setting.w("ProxySSL") || setting.w("ProxyUser") || setting.w("FirewallData") || setting.w("InBufferSize") || setting.w("OutBufferSize") || setting.w("SSLEnabledProtocols") || setting.w("UseIPv6") || setting.w("FollowRedirects") || setting.w("UserAgent") || setting.w("UsePlatformHTTPClient") || setting.w("HttpVersion") || setting.w("ReuseSSLSession") || setting.w("SSLCipherStrength") || setting.w("SSLIncludeCertChain") || setting.w("SSLSecurityFlags") || setting.w("SSLEnabledCipherSuites") || setting.w("TLS12SignatureAlgorithms") || setting.w("TLS12SupportedGroups") || setting.w("TLS13SupportedGroups") || setting.w("TLS13KeyShareGroups") || setting.w("TLS13SignatureAlgorithms")) {
                this.httpClient.QZ(setting);
            } else if (setting.w("AsyncMDNTimeout")) {
                if (setting.T()) {
                    return this.httpClient.tO().ToString() ?? "";
                }
                this.httpClient.kO(setting.D());
            } else if (setting.w("From")) {
                if (setting.T()) {
                    return this.httpClient.dd();
                }
                this.httpClient.EK(setting.w());
            } else if (setting.w("WrapDigestInfo")) {
                if (setting.T()) {
                    return this.wrapDigestInfo.ToString() ?? "";
                }
                this.wrapDigestInfo = setting.U();
            } else if (setting.w("UsePSS")) {
                if (setting.T()) {
                    return this.usePss.ToString() ?? "";
                }
                this.usePss = setting.U();
            } else if (setting.w("AlternateCharsetNames")) {
                if (setting.T()) {
                    return this.alternateCharsetNames ?? "";
                }
                this.alternateCharsetNames = setting.e();
            } else if (setting.w("UsePrintWriter")) {
                if (setting.T()) {
                    return this.usePrintWriter.ToString() ?? "";
                }
                this.usePrintWriter = setting.U();
            } else if (setting.w("AcceptAnyHashAlgorithm")) {
                if (setting.T()) {
                    return this.acceptAnyHashAlgorithm.ToString() ?? "";
                }
                this.acceptAnyHashAlgorithm = setting.U();
            } else if (setting.w("RequiredSignatureAlgorithms")) {
                if (setting.T()) {
                    return this.requiredSignatureAlgorithms ?? "";
                }
                this.requiredSignatureAlgorithms = setting.e();
            } else if (setting.w("ProcessChunkedEncoding")) {
                if (setting.T()) {
                    return this.processChunkedEncoding.ToString() ?? "";
                }
                this.processChunkedEncoding = setting.U();
            } else if (setting.w("ReceivedFileHash")) {
                if (setting.T()) {
                    return RHz.HD(this.receivedFileHash);
                }
                this.receivedFileHash = RHz.Ho(setting.w());
            } else if (setting.w("SignerCACert")) {
                if (setting.T()) {
                    return "";
                }
                string caCert = setting.w();
                // A leading "+" appends the path after it to the CA list; any other value replaces
                // the list with that single path. For example, "ca1.cer" followed by "+ca2.cer"
                // leaves two entries.
                if (caCert.StartsWith("+", StringComparison.Ordinal)) {
                    this.signerCaCerts.Add((Object) RHz.IM(caCert, 1));
                } else {
                    this.signerCaCerts.Clear();
                    this.signerCaCerts.Add((Object) caCert);
                }
            } else if (setting.w("LazyCreateLogFile")) {
                if (setting.T()) {
                    return this.gjm.h().ToString() ?? "";
                }
                this.gjm.a(setting.U());
                return "";
            } else {
                return base.QZ(setting);
            }
            return "";
        }

        /// <summary>
        /// sslServerCertType 1 uses the alternate slot and anything else the default. The
        /// server-certificate check in t(byte[], ...) tests both slots whatever the type.
        /// </summary>
        public void uz(iTs value) {
            if (this.sslServerCertType == 1) {
                this.alternateSslServerCert = value;
                return;
            }
            this.sslServerCert = value;
        }

        public iTs ws() {
            if (this.sslServerCertType == 1) {
                return this.alternateSslServerCert;
            }
            return this.sslServerCert;
        }

        public string wh() {
            return this.restartDirectory;
        }

        public void Nv(string value) {
            this.restartDirectory = value;
        }

        /// <summary>
        /// Loads a profile from path and applies it through ApplyProfile.
        /// </summary>
        public void Ne(string path) {
            iHA profile = new iHA(null, this);
            profile.or(path);
            this.ApplyProfile(profile);
        }

        /// <summary>
        /// The handlers with empty bodies here and below accept these interface callbacks and
        /// ignore them.
        /// </summary>
        public void AV(int code, string text) {
        }

        public void FF(string name, int code, string text) {
        }

        public void Au(int code, string text) {
        }

        public void Cr(int code) {
        }

        /// <summary>
        /// Forwards log messages to the event sink when there is one.
        /// </summary>
        public override void FG(int level, string message) {
            if (this.eventSink != null) {
                this.eventSink.u(level, message);
            }
        }

        public void D(string requestId, string partner) {
            if (this.eventSink != null) {
                this.eventSink.G(requestId, partner);
            }
        }

        public void Y(string requestId, string partner) {
            if (this.eventSink != null) {
                this.eventSink.V(requestId, partner);
            }
        }

        /// <summary>
        /// Filename check hook. The host first sees the name through X and may change the duplicate
        /// flag in the one-element array, which is copied back. Duplicate then takes priority over
        /// illegal, and illegal over missing, so at most one warning or error is recorded per call.
        /// </summary>
        public void AQ(string name, string path, bool missingName, bool illegalName, bool duplicateName) {
            bool[] duplicateFlag = new bool[]{duplicateName};
            this.X(name, path, duplicateFlag);
            duplicateName = duplicateFlag[0];
            // Certificate-exchange messages and action 0 skip the check entirely.
            if (!this.isCertExchange && this.invalidFilenameMdnAction != 0) {
                if (this.invalidFilenameMdnAction == 1) {
                    if (duplicateName) {
                        this.uc("Duplicate-filename-encountered, unique filename generated");
                        if (this.uN(talvoria.iHQ.gja)) {
                            this.gjm.I(".log", "Duplicate document detected, unique filename generated.\r\n");
                        }
                    } else if (illegalName) {
                        this.uc("Illegal filename, unique filename generated");
                        if (this.uN(talvoria.iHQ.gja)) {
                            this.gjm.I(".log", "Illegal filename, unique filename generated.\r\n");
                        }
                    } else if (missingName) {
                        this.uc("Filename for payload not provided, unique filename generated");
                        if (this.uN(talvoria.iHQ.gja)) {
                            this.gjm.I(".log", "Filename for payload not provided, unique filename generated.\r\n");
                        }
                    }
                } else if (this.invalidFilenameMdnAction == 2) {
                    if (duplicateName) {
                        this.processingErrors |= 256;
                        if ((this.errorProcessingFlags & 256) == 0) {
                            string message = "Duplicate filename.";
                            throw new RPx(776, message);
                        }
                    } else if (illegalName) {
                        this.processingErrors |= 512;
                        if ((this.errorProcessingFlags & 512) == 0) {
                            string message = "Do not accept illegal filename.";
                            throw new RPx(777, message);
                        }
                    } else if (missingName) {
                        this.processingErrors |= 1024;
                        if ((this.errorProcessingFlags & 1024) == 0) {
                            string message = "Do not accept empty filename.";
                            throw new RPx(778, message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The flag travels in a one-element array so the handler can change it; without a sink,
        /// the caller's value is kept.
        /// </summary>
        public void X(string name, string path, bool[] duplicate) {
            if (this.eventSink != null) {
                this.eventSink.y(name, path, duplicate);
            }
        }

        public void AA(string first, string second, string third, string fourth) {
            if (this.eventSink != null) {
                this.eventSink.F(first, second, third, fourth);
            }
        }

        /// <summary>
        /// After the sink handles the event, the decoder's signer list is rebuilt from both signer
        /// slots, since the handler may have changed them.
        /// </summary>
        public void AN(string first, string second, string third, byte[] data) {
            if (this.eventSink != null) {
                this.eventSink.t(first, second, third, data);
                this.UpdateSignerCerts();
            }
        }

        public void Ax(string name, string value) {
        }

        public void FH(int code, string name, string value) {
        }

        public void Ai(string name, bool[] flags) {
        }

        public void Ct(string first, string second, string third, string fourth, string fifth, bool flag) {
        }

        public void CE(int code) {
        }

        public void Fj(string name, int code, string value) {
        }

        public void CA(int code, long position, int length, byte[] data) {
        }

        /// <summary>
        /// Passes the text on to the sink through its iPP interface.
        /// </summary>
        public void t(string text) {
            if (this.eventSink != null) {
                ((iPP) this.eventSink).t(text);
            }
        }

        /// <summary>
        /// Server-certificate check for the HTTP client. The presented certificate is accepted when
        /// RHz.II matches it against xx() of either pinned server certificate. The sink then sees
        /// the current decision in accept[0] and may change it.
        /// </summary>
        public void t(byte[] certData, string subject, string issuer, string status, bool[] accept) {
            if (this.sslServerCert != null && RHz.II(certData, this.sslServerCert.xx())) {
                accept[0] = true;
            }
            if (!accept[0] && this.alternateSslServerCert != null && RHz.II(certData, this.alternateSslServerCert.xx())) {
                accept[0] = true;
            }
            if (this.eventSink != null) {
                ((iPP) this.eventSink).t(certData, subject, issuer, status, accept);
            }
        }

        public virtual void kt(string name, byte[] data) {
            if (this.eventSink != null) {
                this.eventSink.x(name, data);
            }
        }

        /// <summary>
        /// Sends a receipt asynchronously. All three arguments are required, and a missing one
        /// raises 772 before anything is sent. URLs starting with http in any letter case are
        /// posted with the HTTP client, URLs starting with lowercase "mailto:" are mailed, and
        /// anything else raises 702.
        /// </summary>
        public void e(string url, byte[] receipt, string headers) {
            if (url == null) {
                string message = "Could not send Async MDN: you must specify the URL.";
                throw new RBi(772, message);
            }
            if (receipt == null || receipt.Length == 0) {
                string message = "Could not send Async MDN: you must specify the receipt to be sent.";
                throw new RBi(772, message);
            }
            if (headers == null || headers.Length == 0) {
                string message = "Could not send Async MDN: you must specify the receipt headers to be sent.";
                throw new RBi(772, message);
            }
            if (url.ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith("http", StringComparison.Ordinal)) {
                try {
                    // The client is recreated from the runtime when it is null.
                    if (this.httpClient == null) {
                        this.httpClient = talvoria.iHQ.CreateHttpClient(this, ((RHH) this).r);
                    }
                    this.httpClient.M(new StringBuilder().Append("RecordToFile=").Append(this.M("RecordToFile")).ToString());
                    // Credentials and authScheme are given to the client only when a non-empty
                    // user is set; otherwise the post carries none.
                    if (this.user != null && !RHz.It(this.user, "")) {
                        this.httpClient.jz(this.authScheme);
                        this.httpClient.PP(this.user);
                        this.httpClient.Pd(this.password);
                    }
                    this.httpClient.JZ(this.acceptAnyServerCert);
                    this.httpClient.Jy(this.sslServerCert);
                    this.httpClient.Pj(this.sslCert);
                    this.httpClient.hi(this.proxySettings);
                    // A Date header with the current time is appended to the caller's headers; if
                    // producing it fails, the headers are sent without it.
                    try {
                        headers = new StringBuilder().Append(headers).Append("Date: ").Append(iHB.wx()).Append(RHH.d).ToString();
                    } catch (Exception) {
                    }
                    this.httpClient.kA(headers);
                    this.httpClient.jl(receipt);
                } catch (Exception ex) {
                    string message = new StringBuilder().Append("Could not configure asynchronous post: ").Append(RBi.U(ex)).ToString();
                    throw new RBi(762, message);
                }
                try {
                    // URLs containing '%' go through RHz.c(3, url) before the post.
                    if (url.Contains("%")) {
                        url = RHz.c(3, url);
                    }
                    this.httpClient.T(url);
                } catch (Exception ex) {
                    string message = new StringBuilder().Append("Unable to post asynchronous receipt: ").Append(RBi.U(ex)).ToString();
                    throw new RBi(762, message);
                }
            } else if (url.StartsWith("mailto:", StringComparison.Ordinal)) {
                if (this.smtpServer.Equals("")) {
                    string message = "Could not mail asynchronous receipt: you must specify a mail server.";
                    throw new RBi(761, message);
                }
                if (this.smtpFrom.Equals("")) {
                    string message = "Could not mail asynchronous receipt: you must specify smtpFrom.";
                    throw new RBi(761, message);
                }
                try {
                    // "mailto:" is seven characters long, so the address is taken from index 7;
                    // "mailto:as2@host" gives "as2@host".
                    string address = RHz.IM(url, 7);
                    ifU mailer = new ifU(null, this);
                    mailer.ku(this.smtpServer);
                    mailer.uS(this.smtpFrom);
                    mailer.uo(headers);
                    mailer.ux(receipt);
                    mailer.uP(address);
                    mailer.WF();
                } catch (RBi ex) {
                    string message = new StringBuilder().Append("Could not mail asynchronous receipt: ").Append(ex.T()).ToString();
                    throw new RBi(761, message);
                }
            } else {
                // The error text quotes the stored Receipt-delivery-option value, not the url
                // argument.
                String message = new StringBuilder().Append("Unrecognized value for ReceiptDeliveryOption: ").Append(this.gjl).ToString();
                throw new RBi(702, message);
            }
        }

        public virtual void wN() {
            throw new RBi(721, "There is no HTTP environment in which to send a response.");
        }

        /// <summary>
        /// Case-insensitive search for name, starting at index start. The value runs from just
        /// after the name to the earliest terminator character found after it, or to the end of
        /// text; "" is returned when the name is absent. For example, protocol=" with terminator "
        /// in multipart/signed; protocol="application/pkcs7-signature"; micalg=sha1 gives
        /// application/pkcs7-signature.
        /// </summary>
        private static string ExtractParameter(string text, int start, string name, string terminators) {
            int index = text.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf(name.ToLower(System.Globalization.CultureInfo.InvariantCulture), start, StringComparison.Ordinal);
            if (index == -1) {
                return "";
            }
            int valueStart = index + name.Length;
            int valueEnd = text.Length;
            // Each terminator character is searched for separately and the smallest hit wins, so
            // ";\r" stops at whichever of ';' or CR comes first.
            for (int i = 0; i < terminators.Length; i++) {
                int position = text.IndexOf(terminators[i], valueStart);
                if (position != -1 && valueEnd > position) {
                    valueEnd = position;
                }
            }
            return RHz.Nv(text, valueStart, valueEnd);
        }

        private bool HasCertificate() {
            return this.certificate != null;
        }

        /// <summary>
        /// There is no HTTP environment here, so this always throws 721; as a result, wR fails
        /// whenever the request carries an ETag.
        /// </summary>
        private void SendRestartStatus(long length) {
            throw new RBi(721, "There is no HTTP environment in which to send a response.");
        }

        /// <summary>
        /// Returns the receiver to its default configuration and clears the per-message results
        /// listed below. The attachment parser and HTTP client are discarded and rebuilt from the
        /// runtime r, so settings forwarded to them are lost. Fields not listed, such as
        /// rolloverCertificate, cemCertDir, customData and the certificate-type selectors, keep
        /// their values.
        /// </summary>
        public virtual void ru() {
            this.requireSign = false;
            this.requireEncrypt = false;
            this.requirePss = false;
            this.requireOaep = false;
            this.useStatusCodeOnly = false;
            this.decodeQuotedPrintable = true;
            this.decodeTempDirectory = "";
            this.encryptionAlgorithm = "";
            this.encryptionPaddingScheme = "";
            this.incomingDirectory = "";
            this.extraLogText = "";
            this.mdnMessageId = null;
            this.requiredAs2To = "";
            this.restartDirectory = "";
            this.L = null;
            this.gir = null;
            this.gis = false;
            this.asyncMdnClientAuth = false;
            this.user = "";
            this.password = "";
            this.authScheme = 0;
            this.E = true;
            this.giv = false;
            this.giw = false;
            this.giy = "";
            this.logOptions = talvoria.iHQ.giz;
            this.xC = 0;
            this.xp = 0;
            this.xZ = 0;
            this.qq = 0;
            this.receivedFileHash = null;
            this.isMultipartRelated = false;
            this.S = "1.2";
            this.gjf = "";
            this.gjg = "";
            this.gjh = "";
            this.gji = "";
            this.gjj = "";
            this.gjk = "";
            this.gjl = "";
            this.kc = "";
            this.kk = "";
            this.kV = "";
            this.kX = "";
            this.ko = "";
            this.gjm.M();
            this.gjm.R("");
            this.gjm.p("");
            this.gjn = null;
            this.mdnHeaderNames = new RCi();
            this.mdnHeaderValues = new RCi();
            this.mdnWarning = "";
            this.mdnReportingUa = "";
            this.errorProcessingFlags = 0;
            this.errorReportingFlags = 0;
            this.processingErrors = 32768;
            this.acceptAnySignerCert = false;
            this.certificate = null;
            this.alternateCertificate = null;
            this.alternateRolloverCertificate = null;
            this.secondaryCertificate = null;
            this.signerCert = null;
            this.alternateSignerCert = null;
            this.sslCert = null;
            this.sslServerCert = null;
            this.alternateSslServerCert = null;
            this.acceptAnyServerCert = false;
            this.signWithSecondary = false;
            this.processMimeHeaders = true;
            this.hashLogNames = false;
            this.detectDuplicates = false;
            this.warnOnMdnFailure = false;
            this.encryptionType = "";
            this.signatureType = "";
            this.fileName = "";
            this.payloadFileName = "";
            this.inboxFileInfo = new iBA();
            this.dataDir = null;
            this.contentType = "";
            this.smtpSubject = "Message Disposition Notification";
            this.smtpServer = "";
            this.smtpFrom = "";
            this.debugInfo = "";
            this.inSituMyId = "";
            this.inSituRequestDir = "";
            this.inSituLogDir = "";
            this.inSituStatusDir = "";
            this.inSituArchiveDir = "";
            this.inSituPayloadDir = "";
            this.gkh = new RCi();
            this.gki = RHH.kzw;
            this.reservedFlag = false;
            this.useCryptoApi = false;
            this.Vc = "AS2-From";
            this.Vk = "AS2-To";
            this.VV = "AS2-Version";
            this.VM = "EDIINT-Features";
            this.gkm = true;
            this.gkn = true;
            this.proxySettings = new ime();
            this.httpClient = null;
            this.attachmentParser = null;
            this.messageDecoder = null;
            this.normalizeMic = false;
            this.reservedOption = false;
            this.attachmentParser = new iHj(((RHH) this).r);
            this.httpClient = talvoria.iHQ.CreateHttpClient(this, ((RHH) this).r);
            this.signerCaCerts.Clear();
        }

        /// <summary>
        /// Returns quietly only when a receipt was requested through Disposition-Notification-To
        /// and no Receipt-delivery-option was given. Every other case raises 721, because there is
        /// no HTTP environment to respond in.
        /// </summary>
        public void wd() {
            if (this.gjk != null && this.gjk.Length > 0 && this.gjl.Equals("")) {
                return;
            }
            throw new RBi(721, "There is no HTTP environment in which to send a response.");
        }

        /// <summary>
        /// Gives the decoder every non-null signer certificate, default slot first; messageDecoder
        /// must already exist.
        /// </summary>
        private void UpdateSignerCerts() {
            RCi signerCerts = new RCi();
            if (this.signerCert != null) {
                signerCerts.Add((Object) this.signerCert);
            }
            if (this.alternateSignerCert != null) {
                signerCerts.Add((Object) this.alternateSignerCert);
            }
            this.messageDecoder.JO(signerCerts);
        }

        /// <summary>
        /// Decodes an S/MIME request body into output, which may be null. The decoder is configured
        /// from the current settings and run over the header text and input. Its results are copied
        /// into the payload, encryption, compression and signature fields even after a failure, so
        /// the receipt and the InSitu reports can describe the message. A failure is mapped to a
        /// processingErrors bit and held in error, which is thrown only once those fields are
        /// filled.
        /// </summary>
        private void DecodeMessage(RCD output) {
            // requireEncrypt and requireSign are given to the decoder's constructor, so it can
            // refuse unsigned or unencrypted content while decoding.
            this.messageDecoder = new RPD((ROl) this, ((RHH) this).r, output, true, this.requireEncrypt, this.requireSign);
            this.messageDecoder.kE(this.tP());
            string micAlgorithm = this.GetMicAlgorithm();
            bool hasMic = !micAlgorithm.Equals("");
            this.messageDecoder.Jd(true);
            // The decoder receives the numeric id of the chosen MIC algorithm, or 0 when
            // GetMicAlgorithm returns "" (for example with xC 4).
            this.messageDecoder.M(hasMic ? this.GetMicAlgorithmId(micAlgorithm) : 0);
            this.messageDecoder.Y(this.certificate);
            this.messageDecoder.L(this.rolloverCertificate);
            this.UpdateSignerCerts();
            this.messageDecoder.s(this.decodeQuotedPrintable);
            // Decoded files go to decodeTempDirectory when one is set, so cP can later copy them
            // into incomingDirectory under a unique name; otherwise they go straight to
            // incomingDirectory.
            this.messageDecoder.n(this.decodeTempDirectory.Length > 0 ? this.decodeTempDirectory : this.incomingDirectory);
            this.messageDecoder.JA(this.normalizeMic);
            this.messageDecoder.Jk(this.filenameSource);
            // Payload logging is handed to the decoder only when the payload option is on;
            // otherwise it gets null.
            this.messageDecoder.v((ROO) (this.uN(talvoria.iHQ.gjc) ? this.gjm : null));
            this.messageDecoder.J(this.acceptAnyHashAlgorithm);
            this.messageDecoder.T(this.requiredSignatureAlgorithms);
            this.messageDecoder.Jn(this.processChunkedEncoding);
            RBi error = null;
            try {
                this.messageDecoder.L(this.IZ(), this.L);
                if (this.gkm) {
                    this.messageDecoder.sY();
                }
                // A certificate-exchange document is recognised by the decoded Content-Type and is
                // not treated as a payload.
                this.isCertExchange = this.messageDecoder.se().IndexOf("application/ediint-cert-exchange+xml", StringComparison.Ordinal) >= 0;
                if (!this.isCertExchange) {
                    this.payloadFileName = this.fileName = this.messageDecoder.o();
                    this.inboxFileInfo.T(this.messageDecoder.p());
                    this.inboxFileInfo.J(this.messageDecoder.K());
                    this.inboxFileInfo.v(this.messageDecoder.Y());
                    this.inboxFileInfo.L(this.payloadFileName);
                    this.inboxFileInfo.Y(this.fileName);
                    // When the decoded charset has an alias in alternateCharsetNames, the alias
                    // replaces it. With alternateCharsetNames "iso-8859-1:windows-1252" and a
                    // reported charset "ISO-8859-1", the result is "windows-1252"; the first
                    // matching "charset:" entry wins.
                    if (!RHz.Lx(this.alternateCharsetNames) && !RHz.Lx(this.inboxFileInfo.AS())) {
                        string charsetNames = this.alternateCharsetNames.ToLower(System.Globalization.CultureInfo.InvariantCulture);
                        string charset = this.inboxFileInfo.AS().ToLower(System.Globalization.CultureInfo.InvariantCulture);
                        if (charsetNames.Contains(charset)) {
                            string[] entries = RHz.NB(charsetNames, ";", true);
                            for (int i = 0; i < entries.Length; i++) {
                                if (entries[i].StartsWith(new StringBuilder().Append(charset).Append(":").ToString(), StringComparison.Ordinal)) {
                                    this.inboxFileInfo.w(entries[i].Substring(charset.Length + 1));
                                    break;
                                }
                            }
                        }
                    }
                }
            } catch (RBi ex) {
                // When L is the RGR wrapper installed by StartRequestLog, the rest of the body is
                // read and discarded so that the wrapper receives the whole request. Read errors
                // here are ignored.
                if (this.L is RGR) {
                    try {
                        byte[] buffer = new byte[RHH.W];
                        do {
                        } while (this.L.kP(buffer) > 0);
                    } catch (Exception) {
                    }
                }
                // The decoder is finished and q() is called on any payload file name it reported,
                // before the error is classified. Failures during this cleanup are ignored, so the
                // original error is the one reported.
                try {
                    this.messageDecoder.sY();
                } catch (Exception) {
                }
                if (this.decodeTempDirectory.Length > 0 || this.incomingDirectory.Length > 0) {
                    if (this.messageDecoder.o().Length > 0) {
                        new RBz(this.messageDecoder.o()).q();
                    }
                }
                string errorText = ex.T();
                int code = ex.U();
                // Decryption errors (ROm) set bit 1. Code 447 means missing data and respects
                // errorProcessingFlags, while any other decryption error always becomes error 712.
                if (ex is ROm) {
                    if (code == 447) {
                        this.processingErrors |= 1;
                        if ((this.errorProcessingFlags & 1) == 0) {
                            error = new RBi((Exception) ex, 712, "Unable to decrypt data: Missing data (check content-length).");
                        }
                    } else {
                        this.processingErrors |= 1;
                        error = new RBi((Exception) ex, 712, errorText);
                    }
                } else if (ex is ROk) {
                    this.processingErrors |= 2;
                    error = new RBi((Exception) ex, 712, errorText);
                } else if (ex is ROV) {
                    if (code == ROY.B) {
                        this.processingErrors |= 8;
                        if ((this.errorProcessingFlags & 8) == 0) {
                            string message = new StringBuilder().Append("Unable to authenticate signature: ").Append(errorText).ToString();
                            error = new RBi((Exception) ex, 731, message);
                        }
                    } else if (code == 447) {
                        this.processingErrors |= 4;
                        if ((this.errorProcessingFlags & 4) == 0) {
                            error = new RBi((Exception) ex, 732, "Unable to verify content integrity: Missing data (check content-length).");
                        }
                    } else if (code == 304) {
                        this.processingErrors |= 2048;
                        if ((this.errorProcessingFlags & 2048) == 0) {
                            string message = new StringBuilder().Append("Unable to write incoming file: ").Append(errorText).ToString();
                            error = new RBi((Exception) ex, 304, message);
                        }
                    } else {
                        this.processingErrors |= 4;
                        if ((this.errorProcessingFlags & 4) == 0) {
                            string message = new StringBuilder().Append("Unable to verify content integrity: ").Append(errorText).ToString();
                            error = new RBi((Exception) ex, 732, message);
                        }
                    }
                } else if (ex is RPx) {
                    error = ex;
                } else {
                    this.processingErrors |= 128;
                    error = new RBi((Exception) ex);
                }
            }
            // These results are read even after a failure, so a partly decoded message still
            // reports how it was encrypted, compressed and signed.
            if (this.messageDecoder.J().Length > 0) {
                this.encryptionAlgorithm = this.messageDecoder.z();
                this.encryptionPaddingScheme = this.messageDecoder.ss();
                this.encryptionType = "application/pkcs7-mime";
            }
            if (this.messageDecoder.I().Length > 0) {
                this.qq = 1;
            }
            string signedContentType = this.messageDecoder.sQ();
            if (signedContentType.Length > 0) {
                this.kX = this.messageDecoder.st();
                this.ko = this.messageDecoder.sm();
                int signedIndex = signedContentType.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("multipart/signed", StringComparison.Ordinal);
                // signatureType becomes the protocol parameter of the multipart/signed
                // Content-Type, for example application/pkcs7-signature.
                if (signedIndex > 0) {
                    this.signatureType = talvoria.iHQ.ExtractParameter(signedContentType, signedIndex, "protocol=\"", "\"");
                    // With no signer certificate configured, acceptAnySignerCert adopts the
                    // certificate found in the message. Otherwise that certificate is adopted only
                    // when IsTrustedSigner accepts it against signerCaCerts. Failing both sets bit
                    // 128 and error 731, unless an earlier error is already held.
                    if (this.signerCert == null && this.alternateSignerCert == null && this.acceptAnySignerCert) {
                        this.signerCert = this.messageDecoder.sw();
                    } else if (this.signerCert == null && this.alternateSignerCert == null && !this.acceptAnySignerCert) {
                        if (this.IsTrustedSigner(this.messageDecoder.sw())) {
                            this.signerCert = this.messageDecoder.sw();
                        } else {
                            this.processingErrors |= 128;
                            if (error == null) {
                                string message = "Unable to authenticate signature: a signature was found in the request and SignerCert was not specified.";
                                error = new RBi(731, message);
                            }
                        }
                    }
                }
            }
            if (error != null) {
                throw error;
            }
            // Reached only when there is no error; the digest and the decoded headers feed the
            // receipt MIC, attachment handling and the AsyncMDN warning.
            this.receivedFileHash = this.messageDecoder.f();
            RCi headers = new RCi();
            ifT.U(headers, this.messageDecoder.se());
            string partContentType = ROG.T(headers, "Content-Type");
            // A multipart/related payload marks the message for attachment splitting in cP.
            if (partContentType.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("multipart/related", StringComparison.Ordinal) != -1) {
                this.isMultipartRelated = true;
            }
            if (partContentType.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("disposition-notification", StringComparison.Ordinal) != -1) {
                this.extraLogText = new StringBuilder().Append(this.extraLogText).Append("WARNING!!! This looks like an AsyncMDN, please ensure your partner is posting to the correct URL.").ToString();
            }
            // Certificate-exchange content is parsed from the decoded bytes and headers.
            if (this.isCertExchange) {
                this.ProcessCertExchange(this.messageDecoder.p(), this.messageDecoder.se());
            }
        }

        /// <summary>
        /// True when any path in signerCaCerts loads as a certificate for which iTi.Ic holds
        /// against cert. Entries that fail to load or compare are skipped, and a null cert or an
        /// empty list gives false.
        /// </summary>
        private bool IsTrustedSigner(iTs cert) {
            if (this.signerCaCerts == null || cert == null) {
                return false;
            }
            for (int i = 0; i < this.signerCaCerts.T(); i++) {
                string path = (string) this.signerCaCerts.s(i);
                iTs caCert = new iTs(7, path, "", "*");
                try {
                    if (iTi.Ic(cert.xb(), caCert.xb())) {
                        return true;
                    }
                } catch (Exception) {
                }
            }
            return false;
        }

        /// <summary>
        /// Maps a MIC algorithm name, ignoring case, to the decoder's numeric id; unknown names
        /// give 0.
        /// </summary>
        private int GetMicAlgorithmId(string algorithm) {
            if (algorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("sha1")) {
                return 1;
            }
            if (algorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("md5")) {
                return 2;
            }
            if (algorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("sha-256")) {
                return 4;
            }
            if (algorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("sha-384")) {
                return 5;
            }
            if (algorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("sha-512")) {
                return 6;
            }
            if (algorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("sha-224")) {
                return 3;
            }
            return 0;
        }

        /// <summary>
        /// Makes sure an input and parsed headers exist before parsing. When gkh is empty, the
        /// header block is read straight from L one byte at a time, so the body is left unread in L
        /// for the decoder.
        /// </summary>
        protected internal void wK() {
            if (this.L == null) {
                this.wt();
            }
            if (this.L == null) {
                throw new RBi(704, "No request present.");
            }
            if (this.gkh.T() == 0) {
                RBV headers = new RBV();
                try {
                    // lastWasLineEnd records that the previous two bytes were CR LF; another CR LF
                    // right after them is an empty line, which ends the header block. For example,
                    // "A: b\r\nC: d\r\n\r\n" stops after the final LF.
                    bool lastWasLineEnd = false;
                    while (true) {
                        int ch = this.L.tm();
                        // Reaching the end of input, or collecting more than 5000 header bytes,
                        // raises 702; this bounds how much is read while looking for the empty
                        // line.
                        if (ch == -1 || headers.T() > 5000) {
                            throw new RBi(702, "Invalid headers: no message headers.");
                        }
                        headers.w(ch);
                        // After a CR one more byte is read. That byte is kept in the header text
                        // even when it is not LF, and lastWasLineEnd is then cleared.
                        if (ch == 13) {
                            ch = this.L.tm();
                            headers.w(ch);
                            if (ch == 10) {
                                if (lastWasLineEnd) {
                                    break;
                                }
                                lastWasLineEnd = true;
                                continue;
                            }
                        }
                        lastWasLineEnd = false;
                    }
                } catch (IOException ex) {
                    string message = "Cannot read request stream: " + RBi.U((Exception) ex);
                    throw new RBi(703, message);
                }
                // ui parses the collected text, resets processingErrors and refreshes the derived
                // fields.
                this.ui(headers.K());
            }
            // When RHz.Lx reports no usable Message-Id value, the derived fields are refreshed
            // from gkh once more.
            if (RHz.Lx(this.gjj)) {
                this.we();
            }
        }

        /// <summary>
        /// Removes the first "-duplicate-N" marker so the target name in the incoming directory
        /// starts from the sender's own name; "order-duplicate-12.edi" becomes "order.edi".
        /// </summary>
        private string RemoveDuplicateSuffix(string name) {
            int index = name.IndexOf("-duplicate-", StringComparison.Ordinal);
            if (index >= 0) {
                int digitsStart = index + "-duplicate-".Length;
                int count = 0;
                while (digitsStart + count < name.Length && char.IsDigit(name[digitsStart + count])) {
                    count++;
                }
                return RHz.Nv(name, 0, index) + RHz.IM(name, digitsStart + count);
            }
            return name;
        }

        /// <summary>
        /// Builds a target path in directory for name, adding "-duplicate-N" through
        /// GetUniqueFileName when needed; defaultName is used when name is empty or reduces to
        /// nothing. The extension starts at the first '.', so "c:\tmp\order.v1.edi" gives base
        /// order and extension ".v1.edi", and the next candidate is "order-duplicate-1.v1.edi". If
        /// the search throws, the plain base plus extension is returned.
        /// </summary>
        public static string s(string directory, string name, string defaultName) {
            string basePath = "";
            string extension = "";
            if (RHz.Lx(name)) {
                name = defaultName;
            }
            name = talvoria.iHQ.GetLeafName(name);
            if (RHz.Lx(name)) {
                name = defaultName;
            }
            int dot = name.IndexOf(".", StringComparison.Ordinal);
            if (dot > -1) {
                basePath = Path.Combine(directory, RHz.Nv(name, 0, dot));
                extension = RHz.IM(name, dot);
            } else {
                basePath = Path.Combine(directory, name);
                extension = "";
            }
            string result = basePath + extension;
            try {
                result = talvoria.iHQ.GetUniqueFileName(basePath, extension);
            } catch (Exception) {
            }
            return result;
        }

        /// <summary>
        /// Keeps only the part after the last '/', '\' or ':', so only the leaf name is joined to
        /// the directory; "." and ".." become "".
        /// </summary>
        private static string GetLeafName(string name) {
            int index = name.LastIndexOfAny(new char[]{'/', '\\', ':'});
            if (index >= 0) {
                name = name.Substring(index + 1);
            }
            if (name == "." || name == "..") {
                return "";
            }
            return name;
        }

        /// <summary>
        /// Tries base plus extension first, then base-duplicate-1 plus extension, -2 and so on. It
        /// moves to the next candidate while file.w() holds for the current one, and returns the
        /// first candidate for which it does not.
        /// </summary>
        private static string GetUniqueFileName(string basePath, string extension) {
            string path = basePath + extension;
            RBz file = new RBz(path);
            for (int counter = 1; file.w() && counter <= 2147483647; counter++) {
                path = new StringBuilder().Append(basePath).Append("-duplicate-").Append(counter.ToString()).Append(extension).ToString();
                file = new RBz(path);
            }
            return path;
        }

        /// <summary>
        /// Runs after a successful parse, in this order: the required AS2-To (773 with no error
        /// bit), then the signature, encryption, PSS and OAEP requirements, each setting bit 64
        /// before throwing 773. Only after these are attachments copied into incomingDirectory.
        /// </summary>
        private void ValidateMessage() {
            // requiredAs2To comes from the RequireAS2To setting or a "self" profile, and the
            // comparison is exact and case-sensitive.
            if (!this.requiredAs2To.Equals("") && !this.gjg.Equals(this.requiredAs2To)) {
                string message = new StringBuilder().Append("Post to unkown trading partner ").Append(this.gjg).Append(". Post was from ").Append(this.gjf).Append(".").ToString();
                throw new RBi(773, message);
            }
            if (this.requireSign && this.wc().Equals("")) {
                this.processingErrors |= 64;
                string message = "A signature was expected and not provided.";
                throw new RBi(773, message);
            }
            if (this.requireEncrypt && this.II().Equals("")) {
                this.processingErrors |= 64;
                string message = "Encryption was expected, and an unencrypted message was received.";
                throw new RBi(773, message);
            }
            // Compares the signature scheme reported by the decoder with "RSASSA-PSS"; an unsigned
            // message has an empty scheme and is described as "unsigned".
            if (this.requirePss && !"RSASSA-PSS".Equals(this.ko)) {
                this.processingErrors |= 64;
                string message = new StringBuilder().Append("RSASSA-PSS signature scheme was expected, and an ").Append(RHz.Lx(this.ko) ? "unsigned" : new StringBuilder().Append(this.ko).Append(" scheme").ToString()).Append(" message was received.").ToString();
                throw new RBi(773, message);
            }
            if (this.requireOaep && !"RSAES-OAEP".Equals(this.encryptionPaddingScheme)) {
                this.processingErrors |= 64;
                string message = new StringBuilder().Append("RSAES-OAEP encryption padding scheme was expected, and an ").Append(RHz.Lx(this.encryptionPaddingScheme) ? "unencrypted" : new StringBuilder().Append(this.encryptionPaddingScheme).Append(" scheme").ToString()).Append(" message was received.").ToString();
                throw new RBi(773, message);
            }
            // Attachments are copied only when incomingDirectory is set. Each copy picks a unique
            // name under fileLock, "_attachment.dat" when the attachment has none. A failed copy
            // is skipped and not counted, so any shortfall raises 774 afterwards.
            if (!this.incomingDirectory.Equals("")) {
                int written = 0;
                this.inboxFileInfo.K();
                try {
                    RCi attachments = this.attachmentParser.EW();
                    for (int i = 0; i < attachments.T(); i++) {
                        ixl attachment = (ixl) attachments.v(i);
                        string tempPath = attachment.s();
                        string attachmentName = attachment.AG();
                        try {
                            lock(fileLock) {
                                string targetPath = talvoria.iHQ.s(this.incomingDirectory, attachmentName, "_attachment.dat");
                                RBz source = new RBz(tempPath);
                                RBz target = new RBz(targetPath);
                                attachment.dd(target.p());
                                RBR.J(source, target);
                            }
                            written++;
                        } catch (Exception) {
                        }
                    }
                } catch (Exception ex) {
                    string message = "Unable to write the incoming data to the directory specified in partner profile:" + RBi.U(ex);
                    throw new RBi(ex, 774, message);
                }
                if (written != this.attachmentParser.EW().T()) {
                    string message = "Unable to write incoming data.";
                    throw new RBi(774, message);
                }
                new RBz(this.fileName).q();
            }
        }

        /// <summary>
        /// Applies a partner profile. A profile named "self" supplies this receiver's certificate
        /// and required AS2-To. Any other profile supplies the partner's signer and SSL server
        /// certificates, the log directory, the security requirements and the incoming directory.
        /// </summary>
        private void ApplyProfile(iHA profile) {
            if (profile.v().Equals("self")) {
                if (profile.at() != null) {
                    this.D(profile.at());
                }
                if (profile.aP() != null) {
                    this.requiredAs2To = profile.aP();
                    return;
                }
            } else {
                // In InSitu mode, partner certificates are not loaded and any server certificate
                // is accepted instead.
                if (!RHz.Lx(this.inSituRequestDir)) {
                    this.acceptAnyServerCert = true;
                } else {
                    // The dedicated signer or SSL certificate is used when present; otherwise the
                    // one from at() fills both roles.
                    if (profile.aa() != null) {
                        this.uP(profile.aa());
                    } else if (profile.at() != null) {
                        this.uP(profile.at());
                    }
                    if (profile.ad() != null) {
                        this.uz(profile.ad());
                    } else if (profile.at() != null) {
                        this.uz(profile.at());
                    }
                }
                // Logs go to a "Received" folder under the profile's log path. bS() is called when
                // w() is false, and the folder is used only when w() and bp() hold afterwards; an
                // IOException becomes error 701.
                if (profile.R() != null) {
                    try {
                        RBz logDir = new RBz(profile.R(), "Received");
                        if (!logDir.w()) {
                            logDir.bS();
                        }
                        if (logDir.w() && logDir.bp()) {
                            this.uv(logDir.bb());
                        }
                    } catch (IOException) {
                        string message = new StringBuilder().Append("Uanble to access the log directory ").Append(profile.R()).Append(RBz.k).Append("Received.").ToString();
                        throw new RBi(701, message);
                    }
                }
                // Profile flags can only switch requireEncrypt and requireSign on; a profile never
                // turns them off.
                if (profile.av()) {
                    this.requireEncrypt = true;
                }
                if (profile.ay()) {
                    this.requireSign = true;
                }
                if (profile.n() != null) {
                    this.incomingDirectory = profile.n();
                }
            }
        }

        /// <summary>
        /// Handles a restart query: reads headers and starts logging. When the request has an ETag,
        /// it looks up the length stored for it in restartDirectory and passes that length to
        /// SendRestartStatus, which throws 721 in this class.
        /// </summary>
        public void wR() {
            this.wK();
            this.StartLog();
            string etag = this.GetETag();
            if (etag.Length > 0) {
                // The ETag is reduced to letters, digits, '_' and '-' to form the restart file
                // name; "abc.123@host" becomes "abc123host".
                RBz restartFile = new RBz(Path.Combine(this.restartDirectory, talvoria.iHQ.SanitizeFileName(etag, false)));
                long length = 0L;
                if (restartFile.w()) {
                    length = restartFile.t;
                }
                this.SendRestartStatus(length);
            }
        }

        /// <summary>
        /// Takes the Etag header value with iHB.qG applied, then drops one leading '&lt;' and one
        /// trailing '&gt;' when present.
        /// </summary>
        private string GetETag() {
            string etag = iHB.qG(this.GetHeader("Etag"));
            if (etag.StartsWith("<", StringComparison.Ordinal)) {
                etag = RHz.IM(etag, 1);
            }
            if (etag.EndsWith(">", StringComparison.Ordinal)) {
                etag = RHz.Nv(etag, 0, etag.Length - 1);
            }
            return etag;
        }

        /// <summary>
        /// Parses one incoming message end to end. Per-message results are reset first, so a reused
        /// instance does not report the previous message's security settings or ids.
        /// </summary>
        public void cP() {
            this.signWithSecondary = false;
            this.encryptionType = "";
            this.signatureType = "";
            this.qq = 0;
            this.mdnMessageId = null;
            this.requestType = 0;
            // With useCryptoApi on, the sender signature algorithm keeps its previous value
            // instead of being cleared.
            if (!this.useCryptoApi) {
                this.kX = "";
            }
            this.ko = "";
            bool ownsStream = false;
            // A RequestFile path replaces any supplied input with a stream over that file;
            // ownsStream records that this method opened the stream and must close it.
            if (!RHz.Lx(this.giy)) {
                try {
                    this.L = new RCH(this.giy);
                    ownsStream = true;
                } catch (IOException ex) {
                    throw new RBi(751, RBi.U((Exception) ex));
                }
            }
            this.wK();
            // Set after wK, because uR and the header parsing in wK leave processingErrors at the
            // not-processed value.
            this.processingErrors = 0;
            this.StartLog();
            bool logRequest = true;
            string headers = this.IZ();
            // Restart path, used only for live input. When restartDirectory is set and the request
            // has an ETag, the body is added to the restart file and then read back from it, so a
            // transfer split over several posts is decoded as one file.
            if (RHz.Lx(this.giy) && this.restartDirectory.Length > 0 && this.HasHeader("etag")) {
                string etag = this.GetETag();
                string contentRange = this.GetHeader("Content-Range");
                long offset = 0L;
                // Content-Range is expected as "bytes first-last/total", and the first number
                // becomes the write offset; "bytes 1000-1999/5000" writes this post's body from
                // offset 1000.
                if (contentRange.Length > 0) {
                    int rangeStart = contentRange.IndexOf("bytes", StringComparison.Ordinal) + "bytes".Length;
                    int dashIndex = contentRange.LastIndexOf("-", StringComparison.Ordinal);
                    int slashIndex = contentRange.IndexOf("/", StringComparison.Ordinal);
                    offset = RHz.Hw(RHz.Nv(contentRange, rangeStart, dashIndex).Trim());
                    RHz.Hw(RHz.Nv(contentRange, dashIndex + 1, slashIndex).Trim());
                    RHz.Hw(RHz.IM(contentRange, slashIndex + 1).Trim());
                }
                RBz restartFile = new RBz(Path.Combine(this.restartDirectory, talvoria.iHQ.SanitizeFileName(etag, false)));
                RBQ output = null;
                try {
                    RBz directory = new RBz(this.restartDirectory);
                    if (!directory.w()) {
                        directory.bS();
                    }
                    if (this.uN(talvoria.iHQ.gjb)) {
                        this.StartRequestLog(ownsStream);
                    }
                    int count;
                    // The request log is started here, before the body is copied, and logRequest
                    // is cleared so cP does not start the same log again later.
                    logRequest = false;
                    try {
                        output = new RBQ(restartFile, "rw");
                        if (contentRange.Length > 0 && offset > 0L) {
                            output.e(offset);
                        }
                    } catch (IOException ex) {
                        string message = "Unable to open restart log file " + restartFile.p() + ": " + RBi.U((Exception) ex);
                        throw new RBi(775, message);
                    }
                    count = 0;
                    byte[] buffer = new byte[65536];
                    // The body is copied in 64 KB blocks until the input returns no more bytes.
                    while ((count = this.L.EF(buffer, 0, buffer.Length)) > 0) {
                        output.e(buffer, 0, count);
                    }
                } catch (IOException ex) {
                    string message = "Unable to write log file " + restartFile.p() + ": " + RBi.U((Exception) ex);
                    throw new RBi(701, message);
                } finally {
                    // The input is closed when this method opened it or when it is the logging
                    // wrapper; a failure to close raises 304.
                    if (ownsStream || this.L is RGR) {
                        try {
                            this.L.tG();
                        } catch (Exception) {
                            throw new RBi(304, "Logging file failed to close.");
                        }
                    }
                    if (output != null) {
                        try {
                            output.v();
                        } catch (Exception) {
                        }
                    }
                }
                // From here on the request is read from the restart file, which cP now owns and
                // whose path giy holds.
                this.giy = restartFile.bg();
                try {
                    this.L = new RCH(this.giy);
                    ownsStream = true;
                } catch (IOException ex) {
                    throw new RBi(751, RBi.U((Exception) ex));
                }
            } else if (this.detectDuplicates && this.CheckDuplicate(false) == 1) {
                this.uc("duplicate-document");
                if (this.uN(talvoria.iHQ.gja)) {
                    this.gjm.I(".log", "Duplicate document detected.\r\n");
                }
                return;
            }
            RBi error = null;
            try {
                // InSitu mode: the directory settings go to gky, and cF picks the newest matching
                // expectation file. When one is found, the raw request is copied to an upload file
                // as it is read.
                if (this.gky != null) {
                    this.gky.v(this.inSituRequestDir);
                    this.gky.D(this.inSituPayloadDir);
                    this.gky.a(this.inSituStatusDir);
                    this.gky.M(this.inSituArchiveDir);
                    this.gky.T(this.inSituLogDir);
                    this.gky.h(this.inSituMyId);
                    this.gkx = this.cF();
                    if (this.gkx != null) {
                        this.StartInSituUpload(ownsStream);
                        // An expectation that names a certificate file sets signerCert from
                        // inSituRequestDir, replacing any configured signer certificate.
                        if (this.gkx.Q != null && this.gkx.Q != "") {
                            this.signerCert = new iTs(Path.Combine(this.inSituRequestDir, this.gkx.Q));
                        }
                    }
                }
                // A requested receipt signature protocol other than pkcs7-signature sets bit 16
                // and raises 733 unless errorProcessingFlags has 16.
                if (!RHz.Lx(this.kk) && this.kk.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("pkcs7-signature", StringComparison.Ordinal) == -1) {
                    this.processingErrors |= 16;
                    if ((this.errorProcessingFlags & 16) == 0) {
                        string message = new StringBuilder().Append("Unsupported signature protocol ").Append(this.kk).Append(" requested.").ToString();
                        throw new RBi(733, message);
                    }
                }
                // The requested MIC list must name at least one supported digest, with or without
                // the hyphen. "optional, sha-256" passes, while "optional, sha3-256" sets bit 32
                // and raises 734 unless errorProcessingFlags has 32.
                if (!RHz.Lx(this.kV) && this.kV.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("sha1", StringComparison.Ordinal) == -1 && this.kV.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("sha-1", StringComparison.Ordinal) == -1 && this.kV.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("md5", StringComparison.Ordinal) == -1 && this.kV.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("sha-256", StringComparison.Ordinal) == -1 && this.kV.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("sha256", StringComparison.Ordinal) == -1 && this.kV.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("sha-384", StringComparison.Ordinal) == -1 && this.kV.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("sha384", StringComparison.Ordinal) == -1 && this.kV.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("sha-512", StringComparison.Ordinal) == -1 && this.kV.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("sha512", StringComparison.Ordinal) == -1 && this.kV.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("sha-224", StringComparison.Ordinal) == -1 && this.kV.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("sha224", StringComparison.Ordinal) == -1) {
                    this.processingErrors |= 32;
                    if ((this.errorProcessingFlags & 32) == 0) {
                        string message = "Unsupported MIC algorithm(s) requested.";
                        throw new RBi(734, message);
                    }
                }
                string requestContentType = this.contentType.ToLower(System.Globalization.CultureInfo.InvariantCulture);
                // Request logging wraps L, so it must be set up before any code below reads the
                // body.
                if (logRequest && this.uN(talvoria.iHQ.gjb)) {
                    this.StartRequestLog(ownsStream);
                }
                // multipart/encrypted is rejected outright with 711.
                if (requestContentType.StartsWith("multipart/encrypted", StringComparison.Ordinal)) {
                    string message = "The AS2 message was encrypted with an unknown protocol.";
                    throw new RBi(711, message);
                }
                // S/MIME content types go to the decoder. requireEncrypt or requireSign also force
                // this path, so the decoder's own checks run on a plain body.
                if (requestContentType.StartsWith("multipart/signed", StringComparison.Ordinal) || requestContentType.StartsWith("application/pkcs7-mime", StringComparison.Ordinal) || this.requireEncrypt || this.requireSign) {
                    this.DecodeMessage(this.inboxFileInfo.a());
                    headers = this.messageDecoder.se();
                } else {
                    if (requestContentType.IndexOf("multipart/related", StringComparison.Ordinal) != -1) {
                        this.isMultipartRelated = true;
                    }
                    // Without S/MIME, a multipart/related certificate-exchange message is read
                    // into memory and handled by ProcessCertExchange; any other body is stored as
                    // the payload by ProcessPlainMessage.
                    this.isCertExchange = requestContentType.IndexOf("application/ediint-cert-exchange+xml", StringComparison.Ordinal) >= 0;
                    if (this.isMultipartRelated && this.isCertExchange) {
                        byte[] data = this.ReadCertExchangeData(this.L);
                        this.ProcessCertExchange(data, this.IZ());
                    } else {
                        if (requestContentType.IndexOf("disposition-notification", StringComparison.Ordinal) != -1) {
                            this.extraLogText = new StringBuilder().Append(this.extraLogText).Append("WARNING!!! This looks like an AsyncMDN, please ensure your partner is posting to the correct URL.").ToString();
                        }
                        this.ProcessPlainMessage();
                    }
                }
                // The raw request bytes are dropped once the body has been consumed.
                this.gki = RHH.kzw;
                if (!this.isCertExchange) {
                    this.attachmentParser.EE();
                    RCi parts;
                    // MIME splitting happens only when processMimeHeaders is on, the message is
                    // multipart/related and the payload went to a file rather than a caller's
                    // stream. The first part becomes the payload and is removed from the list,
                    // leaving the others as attachments for ValidateMessage and the InSitu report.
                    if (this.processMimeHeaders && this.isMultipartRelated && this.inboxFileInfo.a() == null) {
                        this.attachmentParser.xd(headers);
                        // When the payload was written to a file, that file is copied to
                        // "<name>.mime" and parsed from there; otherwise the in-memory data is
                        // parsed.
                        if (this.payloadFileName.Length > 0) {
                            RBz source = new RBz(this.fileName);
                            RBz mimeFile = new RBz(this.fileName + ".mime");
                            RBR.J(source, mimeFile);
                            this.fileName = mimeFile.bg();
                            this.attachmentParser.xi(RHz.Ho(this.fileName));
                            this.attachmentParser.T();
                        } else {
                            this.attachmentParser.xi(this.inboxFileInfo.L());
                            this.attachmentParser.R();
                        }
                        parts = this.attachmentParser.EW();
                        if (parts.T() > 0) {
                            iBe part = (iBe) parts.v(0);
                            parts.ky(0);
                            this.inboxFileInfo.J(part.J());
                            this.payloadFileName = Path.Combine(this.incomingDirectory, part.AG());
                            this.inboxFileInfo.M(this.payloadFileName);
                            this.inboxFileInfo.L(this.payloadFileName);
                            // The first part goes to the caller's stream when there is one.
                            // Otherwise it is copied to a unique name in incomingDirectory under
                            // fileLock ("edi.data" if unnamed), or, with no incoming directory,
                            // kept in memory in inboxFileInfo.
                            if (this.inboxFileInfo.a() != null) {
                                part.sn(this.inboxFileInfo.a());
                            } else {
                                if (this.incomingDirectory.Length > 0) {
                                    try {
                                        string partPath = part.s();
                                        string partName = part.AG();
                                        try {
                                            lock(fileLock) {
                                                string targetPath = talvoria.iHQ.s(this.incomingDirectory, partName, "edi.data");
                                                RBz partFile = new RBz(partPath);
                                                RBz target = new RBz(targetPath);
                                                this.inboxFileInfo.M(targetPath);
                                                RBR.J(partFile, target);
                                            }
                                        } catch (Exception) {
                                        }
                                    } catch (Exception ex) {
                                        string message = "Unable to write the incoming data to the directory specified in partner profile:" + RBi.U(ex);
                                        throw new RBi(ex, 774, message);
                                    }
                                } else {
                                    this.inboxFileInfo.T(part.T());
                                    this.inboxFileInfo.w(part.AS());
                                }
                            }
                        }
                    } else {
                        // A payload decoded into a separate temp directory is copied into
                        // incomingDirectory, under a unique name built from its own name minus any
                        // "-duplicate-N" marker.
                        if (this.decodeTempDirectory.Length > 0 && !this.decodeTempDirectory.Equals(this.incomingDirectory)) {
                            lock(fileLock) {
                                RBz tempFile = new RBz(this.fileName);
                                if (!RHz.Lx(this.fileName)) {
                                    string baseName = this.RemoveDuplicateSuffix(tempFile.p());
                                    RBz target = new RBz(talvoria.iHQ.s(this.incomingDirectory, baseName, "edi.data"));
                                    this.inboxFileInfo.M(target.bg());
                                    RBR.J(tempFile, target);
                                }
                            }
                        }
                        // The reported filename is the filename parameter of Content-Disposition
                        // in the decoded or request headers.
                        this.fileName = this.GetFileNameFromDisposition(RBs.B(RHz.I(headers, "content-disposition")));
                        this.payloadFileName = this.fileName;
                    }
                }
            } catch (RBi ex) {
                this.LogError(RBi.U((Exception) ex));
                error = ex;
            } finally {
                // Runs on success and on failure. It writes the InSitu report when an expectation
                // was found and otherwise a trace line, closes the input if this method owns it,
                // and logs the summary.
                if (this.gkx != null) {
                    this.WriteInSituReport(error);
                } else {
                    this.debugInfo = new StringBuilder().Append(this.debugInfo).Append("[AS2Receiver] Finished with ParseRequest. ").ToString();
                }
                if (ownsStream || this.L is RGR) {
                    try {
                        this.L.tG();
                    } catch (Exception) {
                        if (error != null) {
                            throw new RBi(304, "Logging file failed to close.");
                        }
                    }
                }
                this.LogSummary();
            }
            // Errors are rethrown only after the InSitu report, closing and logging have run.
            if (error != null) {
                throw error;
            }
            if (!this.isCertExchange) {
                // ValidateMessage is skipped in InSitu mode (inSituMyId set). Duplicate detection
                // records this message's digest so that a later resend is recognised.
                if (this.inSituMyId.Equals("")) {
                    this.ValidateMessage();
                }
                if (this.detectDuplicates) {
                    this.CheckDuplicate(true);
                }
            }
        }

        /// <summary>
        /// Looks up or records the duplicate entry for the current Message-ID. The entry path is
        /// the folder from Iu() or DetectDuplicatesFolder, then RBz.k, then the MessageId text from
        /// VF. Returns 1 when file.w() holds for the entry, after loading its stored digest into
        /// receivedFileHash, and 0 after recording a new entry. Returns 2 on a read or write
        /// failure, when record is false and there is no entry, or on any other exception.
        /// </summary>
        private int CheckDuplicate(bool record) {
            try {
                string folder = this.Iu().Trim();
                if (!RHz.Lx(this.detectDuplicatesFolder)) {
                    folder = this.detectDuplicatesFolder;
                }
                // One trailing '/' or '\' is dropped, because RBz.k is appended next.
                if (folder.EndsWith(@"\", StringComparison.Ordinal) || folder.EndsWith("/", StringComparison.Ordinal)) {
                    folder = RHz.Nv(folder, 0, folder.Length - 1);
                }
                RCU path = new RCU();
                path.bO(new StringBuilder().Append(folder).Append(RBz.k).ToString());
                if (this.VF(path, "MessageId")) {
                    RBz file = new RBz(path.p());
                    if (file.w()) {
                        RCD input = null;
                        try {
                            input = new RCH(file);
                            byte[] buffer = new byte[256];
                            RBV hash = new RBV();
                            int count = input.EF(buffer, 0, buffer.Length);
                            while (count > 0) {
                                hash.X(buffer, 0, count);
                                count = input.EF(buffer, 0, buffer.Length);
                            }
                            this.receivedFileHash = hash.h();
                            input.tG();
                            input = null;
                        } catch (Exception) {
                            if (input != null) {
                                input.tG();
                            }
                            // When the entry cannot be read, q() is called on it and 2 is
                            // returned, so the message is not treated as a duplicate.
                            file.q();
                            return 2;
                        }
                        return 1;
                    } else if (record && file.bI()) {
                        RCD output = null;
                        try {
                            // The entry is written only when a digest is known; without one, the
                            // method still returns 0.
                            if (this.receivedFileHash != null && this.receivedFileHash.Length != 0) {
                                output = new RCB(file);
                                output.PC(this.receivedFileHash);
                                output.AV();
                                output.tG();
                                output = null;
                            }
                        } catch (Exception) {
                            if (output != null) {
                                output.tG();
                            }
                            file.q();
                            return 2;
                        }
                        return 0;
                    }
                }
            } catch (Exception) {
            }
            return 2;
        }

        /// <summary>
        /// Starts copying the raw request to the ".req" log by wrapping L in RGR. The header text
        /// is padded with RHH.d until it ends with "\r\n\r\n". It then goes either to a separate
        /// ".headers" entry or to the wrapper, to be written ahead of the body.
        /// </summary>
        private void StartRequestLog(bool ownsStream) {
            string headers = this.IZ();
            for (; !headers.EndsWith("\r\n\r\n", StringComparison.Ordinal); headers += RHH.d) {
            }
            if (this.logHeadersToSeparateFile) {
                this.gjm.I(".headers", headers);
            }
            this.L = new RGR(this.L, this.gjm, ".req", this.logHeadersToSeparateFile ? null : headers, ownsStream);
        }

        /// <summary>
        /// Text up to the first ';' (the disposition type) is dropped before the parameters are
        /// parsed, so "attachment; filename=\"a.edi\"" leaves only the parameter part; iki then
        /// returns the filename parameter.
        /// </summary>
        private string GetFileNameFromDisposition(string disposition) {
            int index = disposition.IndexOf(";", StringComparison.Ordinal);
            if (index > 0) {
                disposition = RHz.IM(disposition, index + 1);
            }
            return iki.v(iki.f(disposition), "filename");
        }

        /// <summary>
        /// Stores an unencrypted, unsigned body. The body is read from L in 4 KB blocks into a RiV
        /// digest calculator, which passes the bytes on to RPV to write the payload. The digest
        /// becomes receivedFileHash for the receipt, and the decoder's results fill the payload
        /// fields.
        /// </summary>
        private void ProcessPlainMessage() {
            try {
                RCD payloadLog = null;
                if (this.uN(talvoria.iHQ.gjc)) {
                    payloadLog = new RPQ(null, this.gjm, ".dat");
                }
                RPV decoder = new RPV(this.decodeTempDirectory.Length > 0 ? this.decodeTempDirectory : this.incomingDirectory, this.IZ(), false, payloadLog, this.inboxFileInfo.a(), (ROl) this);
                RiV mic = null;
                string algorithm = this.GetMicAlgorithm();
                // With no MIC algorithm chosen (for example xC 4), the digest is still computed
                // with sha1; BuildMicHeader later leaves the MIC out because GetMicAlgorithm
                // returns "".
                if (RHz.Lx(algorithm)) {
                    algorithm = "sha1";
                }
                try {
                    mic = new RiV(algorithm, (RCD) decoder);
                    int count = 0;
                    byte[] buffer = new byte[4096];
                    while ((count = this.L.kP(buffer)) > 0) {
                        mic.EN(buffer, 0, count);
                    }
                    mic.tG();
                } catch (Exception ex) {
                    string message = "Cannot calculate MIC: " + RBi.U(ex);
                    throw new RBi(ex, 751, message);
                }
                this.receivedFileHash = RHz.w(mic.B(), false);
                this.fileName = decoder.g();
                this.payloadFileName = this.fileName;
                this.inboxFileInfo.T(decoder.J());
                this.inboxFileInfo.J(decoder.R());
                this.inboxFileInfo.v(decoder.M());
                this.inboxFileInfo.L(this.payloadFileName);
                this.inboxFileInfo.Y(this.fileName);
            } catch (Exception ex) {
                // Code 304 is a write failure (bit 2048); any other failure sets bit 128 only when
                // no bit was recorded before.
                if (ex is RBi && ((RBi) ex).U() == 304) {
                    this.processingErrors |= 2048;
                } else if (this.processingErrors == 0) {
                    this.processingErrors |= 128;
                }
                throw new RBi(ex, RBi.U(ex));
            }
        }

        /// <summary>
        /// Reads a certificate-exchange body from input through RPV without a target directory,
        /// computing a SHA1 digest on the way for the receipt. Returns the decoded bytes for
        /// ProcessCertExchange.
        /// </summary>
        private byte[] ReadCertExchangeData(RCD input) {
            RCD payloadLog = null;
            if (this.uN(talvoria.iHQ.gjc)) {
                payloadLog = new RPQ(null, this.gjm, ".dat");
            }
            RPV decoder = new RPV("", this.IZ(), false, payloadLog, (RCD) null, (ROl) this);
            RiV mic = null;
            try {
                mic = new RiV("SHA1", (RCD) decoder);
                int count = 0;
                byte[] buffer = new byte[4096];
                while ((count = input.kP(buffer)) > 0) {
                    mic.EN(buffer, 0, count);
                }
                mic.tG();
            } catch (Exception ex) {
                string message = "Cannot calculate MIC: " + RBi.U(ex);
                throw new RBi(ex, 751, message);
            }
            this.receivedFileHash = RHz.w(mic.B(), false);
            return decoder.J();
        }

        /// <summary>
        /// Handles a certificate-exchange message. The first part whose content type is the
        /// cert-exchange XML goes to cemHandler.I, whose result of 1 or 2 marks a request or a
        /// response. Each certs-only pkcs7-mime part is then handed to cemHandler with its file
        /// path, and finally the matching event, D or Y, is raised with the request id and the
        /// sender.
        /// </summary>
        private void ProcessCertExchange(byte[] data, string headers) {
            this.attachmentParser.EE();
            this.attachmentParser.xd(headers);
            this.attachmentParser.xi(data);
            this.attachmentParser.R();
            RCi parts = this.attachmentParser.EW();
            int result = 0;
            for (int i = 0; i < parts.T(); i++) {
                iBe part = (iBe) parts.s(i);
                if (part.J().IndexOf("application/ediint-cert-exchange+xml", StringComparison.Ordinal) >= 0) {
                    result = this.cemHandler.I(RHz.HD(part.T()));
                    break;
                }
            }
            for (int i = 0; i < parts.T(); i++) {
                iBe part = (iBe) parts.s(i);
                if (part.J().IndexOf("application/pkcs7-mime", StringComparison.Ordinal) >= 0 && part.o().IndexOf("certs-only", StringComparison.Ordinal) >= 0) {
                    string certPath = "";
                    if (this.cemCertDir.Length > 0) {
                        // File name: the request id, '_' and the part's n() value, sanitized up to
                        // the first '.', plus ".cer"; "REQ 7_cert.1" becomes "REQ7_cert.cer".
                        string certFileName = talvoria.iHQ.SanitizeFileName(new StringBuilder().Append(this.cemHandler.T()).Append("_").Append(part.n()).ToString(), true) + ".cer";
                        certPath = Path.Combine(this.cemCertDir, certFileName);
                        try {
                            RBz certFile = new RBz(certPath);
                            try {
                                certPath = certFile.bg();
                            } catch (Exception) {
                            }
                            // An existing file is kept unless OverwriteCEMCerts is on, and a file
                            // that cannot be created is reported through FG. In both cases
                            // certPath becomes "" and the certificate is still handed over without
                            // a file.
                            if (certFile.w()) {
                                if (!this.overwriteCemCerts) {
                                    this.FG(RHH.O, "Failed to create local certificate file \"" + certPath + "\": It already exists.");
                                    certPath = "";
                                }
                            } else if (!certFile.bI()) {
                                this.FG(RHH.O, "Failed to create local certificate file \"" + certPath + "\".");
                                certPath = "";
                            }
                        } catch (IOException ex) {
                            this.FG(RHH.O, new StringBuilder().Append("Failed to create local certificate file \"").Append(certPath).Append("\": ").Append(RBi.U(ex)).ToString());
                            certPath = "";
                        }
                    }
                    try {
                        this.cemHandler.s(part.n(), part.T(), certPath);
                    } catch (RBi ex) {
                        // When cemHandler rejects the certificate, q() is called on its file path,
                        // if any, before the error is rethrown.
                        if (certPath.Length > 0) {
                            try {
                                new RBz(certPath).q();
                            } catch (Exception) {
                            }
                        }
                        throw ex;
                    }
                }
            }
            // requestType and the event follow the XML part's result; a result of 0 raises no
            // event.
            if (result == 1) {
                this.requestType = 1;
                this.D(this.cemHandler.T(), this.gjf);
            } else if (result == 2) {
                this.requestType = 2;
                this.Y(this.cemHandler.T(), this.gjf);
            }
        }

        /// <summary>
        /// When name appears in mdnHeaderNames, writes it with its paired value and marks it used,
        /// so BuildMdnReport does not write it a second time; returns true in that case.
        /// </summary>
        private bool AppendMdnHeader(string name, RCU output, bool[] used) {
            int index = this.mdnHeaderNames.IndexOf((Object) name);
            if (index != -1) {
                output.bO(new StringBuilder().Append(name).Append(": ").Append((string) this.mdnHeaderValues.v(index)).Append(RHH.d).ToString());
                used[index] = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps letters, digits, '_' and '-' and drops everything else; with stopAtDot, stops at
        /// the first '.'.
        /// </summary>
        private static string SanitizeFileName(string name, bool stopAtDot) {
            string result = "";
            for (int i = 0; i < name.Length; i++) {
                char ch = name[i];
                if (ch == '.' && stopAtDot) {
                    break;
                }
                if (ch == '_' || ch == '-' || char.IsLetterOrDigit(ch)) {
                    result += ch.ToString();
                }
            }
            return result;
        }

        /// <summary>
        /// Chooses the MIC algorithm for the receipt. xC values 2, 3 and 5 to 8 force an algorithm
        /// and 4 forces none, ignoring the request. Otherwise the algorithm that iHB.D picks from
        /// the requested micalg list wins; with no request, 1 falls back to sha1, 9 to sha-256 and
        /// 0 to "". For example, xC 9 with no micalg parameter gives "sha-256".
        /// </summary>
        private string GetMicAlgorithm() {
            string requested = null;
            if (!this.kV.Equals("")) {
                requested = iHB.D(this.kV, (string) null);
            }
            if (this.xC == 3) {
                return "md5";
            }
            if (this.xC == 2) {
                return "sha1";
            }
            if (this.xC == 5) {
                return "sha-256";
            }
            if (this.xC == 6) {
                return "sha-384";
            }
            if (this.xC == 7) {
                return "sha-512";
            }
            if (this.xC == 8) {
                return "sha-224";
            }
            if (this.xC == 4) {
                return "";
            }
            if (requested != null) {
                return requested;
            }
            if (this.xC == 1) {
                return "sha1";
            } else if (this.xC == 9) {
                return "sha-256";
            }
            return "";
        }

        /// <summary>
        /// xp 1 forces a pkcs7-signature receipt and 2 an unsigned one; 0 follows the request when
        /// it mentions pkcs7-signature in any letter case.
        /// </summary>
        private string GetReceiptSignatureProtocol() {
            int requested = 0;
            if (this.kk.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("pkcs7-signature", StringComparison.Ordinal) != -1) {
                requested = 1;
            }
            if (this.xp == 1) {
                return "pkcs7-signature";
            } else if (this.xp == 2) {
                return "";
            } else if (requested == 1) {
                return "pkcs7-signature";
            }
            return "";
        }

        /// <summary>
        /// Builds the human-readable part of the receipt from the processingErrors bits not masked
        /// by errorReportingFlags. For example, processingErrors 129 with errorReportingFlags 128
        /// leaves 1, which gives only the decryption sentence.
        /// </summary>
        private string BuildMdnText() {
            long errors = this.processingErrors & ~this.errorReportingFlags;
            string text = "";
            if (errors == 0L) {
                text = new StringBuilder().Append("The incoming message from ").Append(this.cg()).Append(" to ").Append(this.cy()).Append(" with Id ").Append(this.gjj).Append(" was received successfully. This is not a guarantee that the message has been processed by the receiving translator.\r\n").ToString();
                if (!this.mdnWarning.Equals("")) {
                    text = new StringBuilder().Append(text).Append("\r\nA warning has occurred: ").Append(this.mdnWarning).ToString();
                }
                return text;
            } else if (errors == 32768L) {
                return "No EDI data has been processed.";
            }
            // Each remaining bit adds one line, in a fixed order. Bits 64, 256, 512, 1024 and the
            // not-processed bit add no line, so the text can name no specific error.
            text = new StringBuilder().Append("The incoming message from ").Append(this.gjf).Append(" to ").Append(this.gjg).Append(" with Id ").Append(this.gjj).Append(" was NOT processed successfully. The following error(s) have occurred:\r\n").ToString();
            if ((errors & 16) != 0L) {
                text = new StringBuilder().Append(text).Append("\r\nAn unsupported signature protocol was requested.").ToString();
            }
            if ((errors & 32) != 0L) {
                text = new StringBuilder().Append(text).Append("\r\nUnsupported MIC algorithms were requested.").ToString();
            }
            if ((errors & 1) != 0L) {
                text = new StringBuilder().Append(text).Append("\r\nThe message could not be decrypted.").ToString();
            }
            if ((errors & 8) != 0L) {
                text = new StringBuilder().Append(text).Append("\r\nThe sender could not be authenticated.").ToString();
            }
            if ((errors & 4) != 0L) {
                text = new StringBuilder().Append(text).Append("\r\nThe message integrity check failed.").ToString();
            }
            if ((errors & 2) != 0L) {
                text = new StringBuilder().Append(text).Append("\r\nThe message could not be decompressed.").ToString();
            }
            if ((errors & 2048) != 0L) {
                text = new StringBuilder().Append(text).Append("\r\nUnable to write incoming file.").ToString();
            }
            if ((errors & 128) != 0L) {
                text = new StringBuilder().Append(text).Append("\r\nUnexpected processing error.").ToString();
            }
            text = new StringBuilder().Append(text).Append(RHH.d).ToString();
            return text;
        }

        /// <summary>
        /// Builds the Disposition value: the action prefix from xZ, then "processed", a warning, or
        /// the first failure found in a fixed priority order. For example, errors 4 | 64 give
        /// integrity-check-failed, because 4 is tested before 64.
        /// </summary>
        private string BuildDisposition() {
            string prefix = "";
            if (this.xZ == 0) {
                prefix = new StringBuilder().Append(prefix).Append("automatic-action/MDN-sent-automatically; ").ToString();
            } else if (this.xZ == 1) {
                prefix = new StringBuilder().Append(prefix).Append("manual-action/MDN-sent-automatically; ").ToString();
            } else if (this.xZ == 2) {
                prefix = new StringBuilder().Append(prefix).Append("manual-action/MDN-sent-manually; ").ToString();
            }
            long errors = this.processingErrors & ~this.errorReportingFlags;
            // No errors gives "processed", or "processed/Warning: ..." when mdnWarning is set.
            if (errors == 0L && RHz.Lx(this.mdnWarning)) {
                return new StringBuilder().Append(prefix).Append("processed").ToString();
            } else if (errors == 0L) {
                return new StringBuilder().Append(prefix).Append("processed/Warning: ").Append(this.mdnWarning).ToString();
            } else if ((errors & 16) != 0L) {
                return new StringBuilder().Append(prefix).Append("failed/Failure: unsupported format").ToString();
            } else if ((errors & 32) != 0L) {
                return new StringBuilder().Append(prefix).Append("failed/Failure: unsupported MIC-algorithms").ToString();
            } else if ((errors & 1) != 0L) {
                return new StringBuilder().Append(prefix).Append("processed/Error: decryption-failed").ToString();
            } else if ((errors & 8) != 0L) {
                return new StringBuilder().Append(prefix).Append("processed/Error: authentication-failed").ToString();
            } else if ((errors & 4) != 0L) {
                return new StringBuilder().Append(prefix).Append("processed/Error: integrity-check-failed").ToString();
            } else if ((errors & 2) != 0L) {
                return new StringBuilder().Append(prefix).Append("processed/Error: decompression-failed").ToString();
            } else if ((errors & 64) != 0L) {
                return new StringBuilder().Append(prefix).Append("processed/Error: insufficient-message-security").ToString();
            } else if ((errors & 128) != 0L) {
                return new StringBuilder().Append(prefix).Append("processed/Error: unexpected-processing-error").ToString();
            } else if ((errors & 256) != 0L) {
                return new StringBuilder().Append(prefix).Append("failed/Failure: Duplicate-filename-encountered, payload rejected").ToString();
            } else if ((errors & 512) != 0L) {
                return new StringBuilder().Append(prefix).Append("failed/Failure: Illegal filename, payload rejected").ToString();
            } else if ((errors & 1024) != 0L) {
                return new StringBuilder().Append(prefix).Append("failed/Failure: Filename for payload not provided, payload rejected").ToString();
            } else if ((errors & 2048) != 0L) {
                return new StringBuilder().Append(prefix).Append("failed/Failure: Unable to write incoming file").ToString();
            }
            // The not-processed bit 32768 on its own matches none of the branches above and ends
            // here.
            return new StringBuilder().Append(prefix).Append("processed/Error: unexpected-processing-error").ToString();
        }

        /// <summary>
        /// The MIC field is written only when a MIC algorithm is chosen and a digest exists; its
        /// text already ends with the RHH.d that Iv adds.
        /// </summary>
        private string BuildMicHeader() {
            if (this.GetMicAlgorithm().Equals("")) {
                return "";
            }
            string mic = this.Iv();
            if (!RHz.Lx(mic)) {
                return new StringBuilder().Append("Received-Content-MIC: ").Append(mic).ToString();
            }
            return "";
        }

        /// <summary>
        /// cg and cy supply the sender and receiver names used in the success text and in the
        /// recipient fields; subclasses can override them.
        /// </summary>
        protected internal virtual string cg() {
            return this.gjf;
        }

        protected internal virtual string cy() {
            return this.gjg;
        }

        /// <summary>
        /// Builds the disposition-notification part. Fields with a configured override in
        /// mdnHeaderNames are written from it. Otherwise Reporting-UA comes from mdnReportingUa
        /// when set, both recipient fields from cy() as "rfc822;" addresses, Original-Message-ID
        /// from the request, Disposition from mdnDisposition or BuildDisposition, and the MIC from
        /// BuildMicHeader. Configured headers not used for these fields follow at the end in list
        /// order.
        /// </summary>
        private string BuildMdnReport() {
            string value;
            RCU report = new RCU();
            bool[] used = new bool[this.mdnHeaderNames.T()];
            for (int i = 0; i < used.Length; i++) {
                used[i] = false;
            }
            if (!this.AppendMdnHeader("Reporting-UA", report, used) && this.mdnReportingUa != null && !this.mdnReportingUa.Equals("")) {
                value = this.mdnReportingUa;
                report.bO(new StringBuilder().Append("Reporting-UA: ").Append(value).Append(RHH.d).ToString());
            }
            this.AppendMdnHeader("Reporting-UA", report, used);
            this.AppendMdnHeader("MDN-Gateway", report, used);
            if (!this.AppendMdnHeader("Original-Recipient", report, used)) {
                value = this.cy();
                report.bO(new StringBuilder().Append("Original-Recipient: rfc822;").Append(iHB.qe(value)).Append(RHH.d).ToString());
            }
            if (!this.AppendMdnHeader("Final-Recipient", report, used)) {
                value = this.cy();
                report.bO(new StringBuilder().Append("Final-Recipient: rfc822;").Append(iHB.qe(value)).Append(RHH.d).ToString());
            }
            if (!this.AppendMdnHeader("Original-Message-ID", report, used)) {
                value = this.gjj;
                report.bO(new StringBuilder().Append("Original-Message-ID: ").Append(value).Append(RHH.d).ToString());
            }
            if (!this.AppendMdnHeader("Disposition", report, used)) {
                value = RHz.Lx(this.mdnDisposition) ? this.BuildDisposition() : this.mdnDisposition;
                report.bO(new StringBuilder().Append("Disposition: ").Append(value).Append(RHH.d).ToString());
            }
            if (!this.AppendMdnHeader("Received-Content-MIC", report, used)) {
                report.bO(this.BuildMicHeader());
            }
            for (int i = 0; i < used.Length; i++) {
                if (!used[i]) {
                    report.bO(new StringBuilder().Append(this.mdnHeaderNames.v(i)).Append(": ").Append(this.mdnHeaderValues.v(i)).Append(RHH.d).ToString());
                }
            }
            return report.p();
        }

        /// <summary>
        /// Builds the AS2 transport headers of the receipt with the roles swapped: the receipt's
        /// AS2-From is the request's AS2-To, and the reverse. With no receipt id set, "@" plus the
        /// sender id is used as a template, so v() generates a unique id; an existing id is passed
        /// through v() again to normalise it. Nothing is written while Vc is empty.
        /// </summary>
        private string BuildMdnHeaders() {
            string headers = "";
            if (this.Vc != null && this.Vc.Length > 0) {
                headers = new StringBuilder().Append(headers).Append(this.Vc).Append(": ").Append(iHB.qe(this.gjg)).Append(RHH.d).ToString();
                headers = new StringBuilder().Append(headers).Append(this.Vk).Append(": ").Append(iHB.qe(this.gjf)).Append(RHH.d).ToString();
                headers = new StringBuilder().Append(headers).Append(this.VV).Append(": ").Append(this.S).Append(RHH.d).ToString();
                headers = new StringBuilder().Append(headers).Append(this.VM).Append(": ").Append(talvoria.iHQ.ediintFeatures).Append(RHH.d).ToString();
                headers = new StringBuilder().Append(headers).Append("Subject: ").Append(this.smtpSubject).Append(RHH.d).ToString();
                headers += "Content-Description: MIME Message\r\n";
                if (this.mdnMessageId == null) {
                    this.v(new StringBuilder().Append("@").Append(this.gjf).ToString());
                } else {
                    this.v(this.mdnMessageId);
                }
                headers = new StringBuilder().Append(headers).Append("Message-ID: ").Append(this.I()).Append(RHH.d).ToString();
            }
            return headers;
        }

        /// <summary>
        /// Builds the receipt into gjn. A report starting with '@' replaces the generated report
        /// (without the '@'), and any other non-empty report is appended to it. An empty text is
        /// replaced by BuildMdnText, and the caller's headers are added after the generated ones.
        /// </summary>
        public virtual void g(string headers, string report, string text) {
            if (report != null && report.StartsWith("@", StringComparison.Ordinal)) {
                report = RHz.IM(report, 1);
            } else {
                string fullReport = this.BuildMdnReport();
                if (report != null && report.Length > 0) {
                    fullReport += report;
                }
                report = fullReport;
            }
            if (text == null || text.Length == 0) {
                text = this.BuildMdnText();
            }
            if (headers == null) {
                headers = "";
            }
            // The receipt body is a multipart/report with a text/plain part and a
            // message/disposition-notification part; EY() supplies the boundary that is written
            // into the Content-Type.
            ixO mime = new ixO(null, ((RHH) this).r);
            mime.K(true);
            mime.EW().T((Object) new ixl("Content-Type: text/plain", RHz.Hf(text)));
            mime.EW().T((Object) new ixl("Content-Type: message/disposition-notification", RHz.Hf(report)));
            mime.xP("MDNBoundary");
            mime.EB();
            string contentTypeHeader = new StringBuilder().Append("Content-Type: multipart/report; report-type=disposition-notification; boundary=\"").Append(mime.EY()).Append("\"\r\n").ToString();
            string protocol = this.GetReceiptSignatureProtocol();
            byte[] body = RHH.kzw;
            // Signing needs both a requested or forced pkcs7-signature and at least one of the
            // main and alternate certificates.
            if (RHz.It(protocol, "pkcs7-signature") && (this.certificate != null || this.alternateCertificate != null)) {
                ROG signer = new ROG(null, ((RHH) this).r);
                if (this.useCryptoApi) {
                    signer.M("UseCryptoAPI=true");
                }
                signer.el(this.usePss);
                // The alternate certificate and the alternate rollover are preferred over the main
                // pair when set; SignWithSecondary signs with the secondary certificate alone.
                if (!this.signWithSecondary) {
                    if (this.alternateCertificate == null) {
                        signer.M(this.certificate);
                    } else {
                        signer.M(this.alternateCertificate);
                    }
                    if (this.alternateRolloverCertificate == null) {
                        signer.T(this.rolloverCertificate);
                    } else {
                        signer.T(this.alternateRolloverCertificate);
                    }
                } else {
                    signer.M(this.secondaryCertificate);
                }
                // The signer receives the MIME body, its Content-Type and the uppercased MIC
                // algorithm, and returns the signed body and its new Content-Type.
                signer.ei(mime.EG());
                signer.GM(contentTypeHeader);
                signer.Gp(this.GetMicAlgorithm().ToUpper(System.Globalization.CultureInfo.InvariantCulture));
                signer.q(this.wrapDigestInfo);
                signer.g();
                contentTypeHeader = signer.bS();
                body = signer.gE();
            } else {
                body = mime.EG();
            }
            // The generated AS2 headers come first, then the Content-Type, then the caller's
            // headers.
            headers = this.BuildMdnHeaders() + contentTypeHeader + headers;
            string mic = "";
            if (this.receivedFileHash != null && this.receivedFileHash.Length != 0) {
                mic = RHz.HB(this.receivedFileHash);
            }
            // Besides the headers and body, the receipt keeps the report, the text and a rendering
            // of the digest, for callers and for wM.
            this.gjn = new iCC(iHB.qk(headers), body, report, text, mic);
            // This check runs after gjn is stored, so the unsigned receipt is kept when 741 is
            // raised.
            if (RHz.It(this.GetReceiptSignatureProtocol(), "pkcs7-signature") && this.certificate == null && this.alternateCertificate == null) {
                string message = "The control has been configured to create a signed receipt, but a cert was not specified, or was not found.";
                throw new RBi(741, message);
            }
        }

        /// <summary>
        /// Parses the request, then builds the receipt. Errors from each step are passed to kZ; for
        /// the receipt step, errors that are not RBi are first wrapped with code 801.
        /// </summary>
        public virtual void rx() {
            try {
                this.cP();
            } catch (RBi ex) {
                this.kZ(ex);
            }
            try {
                this.g("", "", "");
            } catch (Exception ex) {
                if (ex is RBi) {
                    this.kZ(ex);
                } else {
                    this.kZ(new RBi(801, RBi.U(ex)));
                }
            }
            ((RHH) this).c();
        }

        /// <summary>
        /// HTTP client for asynchronous receipts, set to HTTP/1.1 with a fixed User-Agent.
        /// </summary>
        private static ikk CreateHttpClient(iHQ receiver, object runtime) {
            ikk client = new ikk(receiver, runtime);
            client.Ew("1.1");
            client.Ef("IPWorks EDI AS2Receiver Component - www.edi-vendor.example");
            return client;
        }

        /// <summary>
        /// Finds the InSitu expectation for the current sender and receiver; it is virtual so a
        /// subclass can look it up another way.
        /// </summary>
        protected internal virtual RTl cF() {
            return this.g(this.gjf, this.gjg);
        }

        internal RTl g(string from, string to) {
            return talvoria.iHQ.Y(from, to, true, this.gky, ref this.debugInfo);
        }

        /// <summary>
        /// Scans the *.xml files in inSitu.e() for the newest one whose sender and receiver occur
        /// as substrings of from and to; a file for "A" matches from "PARTNER-A". incoming selects
        /// which of the file's t and W values plays the sender. Unreadable files are noted in log
        /// and skipped. The chosen file is copied into inSitu.a(), overwriting, and deleted from
        /// the scanned folder, so each expectation is used once; null means no match.
        /// </summary>
        internal static RTl Y(string from, string to, bool incoming, RTA inSitu, ref string log) {
            log = new StringBuilder().Append(log).Append("[AS2Receiver, InSitu] Looking for InSitu File from ").Append(from).Append(".\r\n").ToString();
            System.IO.DirectoryInfo directory = new DirectoryInfo(inSitu.e());
            System.IO.FileInfo[] files = directory.GetFiles("*.xml");
            long latestTicks = 0L;
            int latestIndex = -1;
            RTl result = null;
            int i;
            System.IO.FileInfo file;
            for (i = 0; i < files.Length; i++) {
                file = files[i];
                try {
                    log = new StringBuilder().Append(log).Append("[AS2Receiver, InSitu] Examining file in directory : ").Append(file.FullName).Append(RHH.d).ToString();
                    RTl entry = inSitu.GM(file.FullName);
                    string sender = incoming ? entry.t : entry.W;
                    string receiver = incoming ? entry.W : entry.t;
                    log = new StringBuilder().Append(log).Append("[AS2Receiver, InSitu] Looking for ").Append(from).Append("; this file from ").Append(sender).Append(" to ").Append(receiver).Append(".\r\n").ToString();
                    if (from.IndexOf(sender, StringComparison.Ordinal) > -1 && to.IndexOf(receiver, StringComparison.Ordinal) > -1) {
                        log = new StringBuilder().Append(log).Append("[AS2Receiver, InSitu] Timestamp is ").Append(file.LastWriteTime.ToString("r", System.Globalization.DateTimeFormatInfo.InvariantInfo)).Append(".\r\n").ToString();
                        long ticks = file.LastWriteTime.Ticks;
                        // When two files have the same LastWriteTime, the earlier one in the
                        // listing is kept.
                        if (ticks > latestTicks) {
                            latestTicks = ticks;
                            latestIndex = i;
                            result = entry;
                        }
                    }
                } catch (Exception ex) {
                    log = new StringBuilder().Append(log).Append("[AS2Receiver, InSitu] An InSitu error has occured. ").Append(ex.Message).Append("\r\n\r\nDebug info: \r\n").Append(inSitu.s).ToString();
                }
            }
            if (latestIndex == -1) {
                return null;
            }
            System.IO.FileInfo selected = files[latestIndex];
            log = new StringBuilder().Append(log).Append("[AS2Receiver, InSitu] Returning the file ").Append(selected.FullName).Append(".\r\n").ToString();
            System.IO.File.Copy(selected.FullName, inSitu.a() + selected.Name, true);
            System.IO.File.Delete(selected.FullName);
            return result;
        }

        private void WriteTextFile(string path, string text) {
            this.WriteBytesFile(path, RHz.Hf(text));
        }

        /// <summary>
        /// FileMode.Create truncates an existing file at path.
        /// </summary>
        private void WriteBytesFile(string path, byte[] data) {
            System.IO.FileStream stream = new System.IO.FileStream(path, System.IO.FileMode.Create);
            stream.Write(data, 0, data.Length);
            stream.Close();
        }

        /// <summary>
        /// null items are never reported; with skipOptional, items whose A is RTP.T are skipped as
        /// well.
        /// </summary>
        private bool ShouldReport(RTO item, bool skipOptional) {
            if (item == null) {
                return false;
            }
            if (skipOptional && item.A == RTP.T) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the header text and the first two bytes of RHH.laf to "&lt;id&gt;.uld" in
        /// gky.D(), then wraps L in RGG so the body is added to the same file as it is read.
        /// </summary>
        private void StartInSituUpload(bool ownsStream) {
            string directory = this.gky.D();
            RTD expectation = this.gkx.x;
            System.IO.FileStream stream = new System.IO.FileStream(directory + expectation.C.s + ".uld", System.IO.FileMode.Create);
            byte[] headerBytes = RHz.Hf(this.IZ());
            stream.Write(headerBytes, 0, headerBytes.Length);
            stream.Write(RHH.laf, 0, 2);
            this.L = new RGG(this.L, stream, ownsStream);
        }

        /// <summary>
        /// Writes the per-item results of the receive step into the InSitu status directory,
        /// keeping the error text in inSituStatusMessage when there is one. Whether each item is
        /// written follows ShouldReport, with optional items skipped when the parse succeeded.
        /// </summary>
        private void WriteInSituReport(RBi error) {
            string message = "";
            if (error != null) {
                message = error.T();
                this.inSituStatusMessage = message;
            }
            this.debugInfo += "[AS2Receiver, InSitu] After-parse report. Message: " + message + RHH.d;
            RTD expectation = this.gkx.x;
            if (expectation == null) {
                return;
            }
            string directory = this.gky.D();
            // Status item t is written as an empty marker file.
            if (this.ShouldReport(expectation.t, true)) {
                string statusFile = directory + expectation.t.s + ".sts";
                this.WriteTextFile(statusFile, "");
            }
            bool succeeded = error == null;
            // The payload is written to ".wip" and then moved to ".uld", so the upload name
            // appears only once the file is complete; a payload already stored on disk is moved
            // from incomingDirectory instead.
            if (this.ShouldReport((RTO) ((RTe) expectation.r[0]), succeeded)) {
                string uploadFile = directory + ((RTe) expectation.r[0]).s + ".uld";
                string workFile = directory + ((RTe) expectation.r[0]).s + ".wip";
                if (this.inboxFileInfo != null) {
                    byte[] data = this.inboxFileInfo.L();
                    if (data != null && data.Length != 0) {
                        this.WriteBytesFile(workFile, this.inboxFileInfo.L());
                        System.IO.File.Move(workFile, uploadFile);
                    } else if (this.inboxFileInfo.K().Length > 0) {
                        System.IO.File.Move(Path.Combine(this.incomingDirectory, this.inboxFileInfo.K()), uploadFile);
                    }
                }
            }
            // Attachment files are moved only when their count equals the number of expected parts
            // after the payload.
            if (expectation.r.Count > 1 && this.attachmentParser.EW().T() == expectation.r.Count - 1) {
                for (int i = 1; i < expectation.r.Count; i++) {
                    RTe part = (RTe) expectation.r[i];
                    if (this.ShouldReport(part, succeeded)) {
                        string target = directory + part.s + ".uld";
                        System.IO.File.Move(((iBe) this.attachmentParser.EW().v(i - 1)).s(), target);
                    }
                }
            }
            // Encryption, signature and compression results are written only when that feature was
            // present, with a _P or _N suffix. The signature passes only when neither bit 4 nor
            // bit 8 is set (12 = 4 | 8).
            if (this.ShouldReport(expectation.f, succeeded) && !this.encryptionType.Equals("")) {
                bool passed = (this.processingErrors & 1) == 0;
                string statusFile = directory + expectation.f.s + (passed ? "_P" : "_N") + ".sts";
                this.WriteTextFile(statusFile, passed ? "" : message);
            }
            if (this.ShouldReport(expectation.B, succeeded) && !this.signatureType.Equals("")) {
                bool passed = (this.processingErrors & 12) == 0;
                string statusFile = directory + expectation.B.s + (passed ? "_P" : "_N") + ".sts";
                this.WriteTextFile(statusFile, passed ? "" : message);
            }
            if (this.ShouldReport(expectation.o, succeeded) && this.qq != 0) {
                bool passed = (this.processingErrors & 2) == 0;
                string statusFile = directory + expectation.o.s + (passed ? "_P" : "_N") + ".sts";
                this.WriteTextFile(statusFile, passed ? "" : message);
            }
            // Filename checks compare each expected name with the received one, payload first and
            // then attachments, after trimming quotes and spaces.
            for (int i = 0; i < expectation.i.Count; i++) {
                RTO item = (RTO) expectation.i[i];
                if (this.ShouldReport(item, succeeded)) {
                    string expected = (string) this.gkx.T[i];
                    string received;
                    if (i == 0) {
                        received = this.payloadFileName.ToString().Trim(new char[]{'"', ' '});
                    } else {
                        received = ((iBe) this.attachmentParser.EW().v(i - 1)).AG().Trim(new char[]{'"', ' '});
                    }
                    bool matches = expected.Equals(received);
                    string statusFile = directory + item.s + (matches ? "_P" : "_N") + ".sts";
                    this.WriteTextFile(statusFile, matches ? "" : "Expected " + expected + "; received " + received);
                }
            }
        }

        /// <summary>
        /// Compares what was received with the expectation, appending one line per mismatch to
        /// inSituStatusMessage; returns false when anything differs.
        /// </summary>
        private bool MatchesInSituExpectations() {
            bool matches = true;
            if (this.gkx.Y != !this.encryptionType.Equals("")) {
                matches = false;
                this.inSituStatusMessage = this.inSituStatusMessage + "\r\nEncryption mismatch. Expected: " + this.gkx.Y.ToString() + "; Received: " + (!this.encryptionType.Equals("")).ToString();
            }
            if (this.gkx.j != !this.signatureType.Equals("")) {
                matches = false;
                this.inSituStatusMessage = this.inSituStatusMessage + "\r\nSignature mismatch. Expected: " + this.gkx.j.ToString() + "; Received: " + (!this.signatureType.Equals("")).ToString();
            }
            if (this.gkx.D != this.qq.Equals(1)) {
                matches = false;
                this.inSituStatusMessage = this.inSituStatusMessage + "\r\nCompression mismatch. Expected: " + this.gkx.D.ToString() + "; Received: " + this.qq.Equals(1).ToString();
            }
            if (this.gkx.o != !this.gjk.Equals("")) {
                matches = false;
                this.inSituStatusMessage = this.inSituStatusMessage + "\r\nMDN request mismatch. Expected: " + this.gkx.o.ToString() + "; Received: " + (!this.gjk.Equals("")).ToString();
            }
            if (this.gkx.I != !this.kk.Equals("")) {
                matches = false;
                this.inSituStatusMessage = this.inSituStatusMessage + "\r\nMDN signature request mismatch. Expected: " + this.gkx.I.ToString() + "; Received: " + (!this.kk.Equals("")).ToString();
            }
            // For AS2 expectations, hxt means a synchronous receipt (no Receipt-delivery-option).
            // For an asynchronous receipt, hxu means the return URL must contain https.
            if (this.gkx.y == "AS2") {
                if (this.gkx.hxt != this.gjl.Equals("")) {
                    matches = false;
                    this.inSituStatusMessage = this.inSituStatusMessage + "\r\nMDN sync request mismatch. Expected: " + this.gkx.hxt.ToString() + "; Received: " + this.gjl.Equals("").ToString();
                }
                if (!this.gkx.hxt && this.gkx.hxu != !(this.gjl.ToLower().IndexOf("https", StringComparison.Ordinal) == -1)) {
                    matches = false;
                    this.inSituStatusMessage = this.inSituStatusMessage + "\r\nMDN async SSL request mismatch. Expected: " + this.gkx.hxu.ToString() + "; Received: " + this.gjl;
                }
            }
            if (this.gkx.x != null && this.gkx.x.i.Count > 0) {
                for (int i = 0; i < this.gkx.T.Count; i++) {
                    string expected = (string) this.gkx.T[i];
                    string received;
                    if (i == 0) {
                        received = this.payloadFileName.ToString().Trim(new char[]{'"', ' '});
                    } else {
                        received = ((iBe) this.attachmentParser.EW().v(i - 1)).AG().Trim(new char[]{'"', ' '});
                    }
                    if (!expected.Equals(received)) {
                        matches = false;
                        this.inSituStatusMessage = this.inSituStatusMessage + "\r\nExpected " + expected + "; received " + received;
                    }
                }
            }
            return matches;
        }

        /// <summary>
        /// Writes the InSitu results of the receipt step once g() has built gjn. The receive step
        /// passes only when processingErrors is 0 and MatchesInSituExpectations agrees, and the
        /// overall status combines that result with the receipt error.
        /// </summary>
        protected void et(RBi error) {
            bool succeeded = error == null;
            string message = succeeded ? "" : error.T();
            bool received = this.processingErrors == 0;
            if (received) {
                received = this.MatchesInSituExpectations();
            }
            string directory = this.gky.D();
            RTU mdnExpectation = this.gkx.hxv;
            RTO overall = this.gkx.U;
            if (mdnExpectation != null) {
                if (mdnExpectation.B != null) {
                    // Items whose A is RTP.T are written only when there was an error.
                    if (mdnExpectation.B.A != RTP.T || error != null) {
                        string mdnStatusFile = new StringBuilder().Append(directory).Append(mdnExpectation.B.s).Append(succeeded ? "_P" : "_N").Append(".sts").ToString();
                        this.WriteTextFile(mdnStatusFile, succeeded ? "" : message);
                    }
                }
                if (mdnExpectation.W != null) {
                    if (mdnExpectation.W.A != RTP.T || error != null) {
                        // The MDN copy holds gjn.Y(), RHH.d and gjn.X(); the extra items get only
                        // gjn.X().
                        System.IO.FileStream stream = new System.IO.FileStream(new StringBuilder().Append(directory).Append(mdnExpectation.W.s).Append(".uld").ToString(), System.IO.FileMode.Create);
                        byte[] data = RHz.Hf(new StringBuilder().Append(this.gjn.Y()).Append(RHH.d).ToString());
                        stream.Write(data, 0, data.Length);
                        data = this.gjn.X();
                        stream.Write(data, 0, data.Length);
                        stream.Close();
                    }
                }
                if (mdnExpectation.M != null) {
                    for (int i = 0; i < mdnExpectation.M.Count; i++) {
                        RTe item = (RTe) mdnExpectation.M[i];
                        if (item.A != RTP.T || error != null) {
                            string path = directory + item.s + ".uld";
                            this.WriteBytesFile(path, this.gjn.X());
                        }
                    }
                }
            }
            if (overall != null) {
                bool passed = succeeded & received;
                string report = "";
                if (!passed) {
                    if (!received) {
                        report = report + "Receive failed: " + this.inSituStatusMessage + RHH.d;
                    }
                    if (!succeeded) {
                        string errorText = message != null ? message : "";
                        report = report + "Send MDN failed: " + errorText + RHH.d;
                    }
                }
                string overallStatusFile = new StringBuilder().Append(directory).Append(overall.s).Append(passed ? "_P" : "_N").Append(".sts").ToString();
                this.WriteTextFile(overallStatusFile, passed ? "" : report);
            }
        }

        /// <summary>
        /// Advertised in the receipt's EDIINT-Features header.
        /// </summary>
        private static string ediintFeatures = "CEM, multiple-attachments";
    }
}
