/*
 * Two classes cooperate to send a RosettaNet business message and to handle its MIME attachments.
 * Rss forwards message settings to a request object, adds RNIF version headers and any extra
 * headers, then either writes the message to a file or sends it through its base transport. For
 * RNIF 2.0 it then hands the reply and the certificates to a response object and parses that reply
 * at once when the response type is sync. Rsi models one attachment: its MIME header fields, and
 * plain, encrypted and transfer-encoded copies of its body in lazily created temporary stores. It
 * also computes digests using the attachment signature transforms, and converts between base64 and
 * binary transfer forms. Rsi.p(string) should run before the stores are first created, because
 * every store takes its temp path from the value p records.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Security.Cryptography;

namespace talvoria {
    /// <summary>
    /// Wraps a request and a response object and exposes most message fields as one-line
    /// pass-throughs to the request; only the version, response type, certificate and header
    /// settings are kept here.
    /// </summary>
    internal sealed class Rss : ikk {
        // constants for Response Type
        private const int Sync              = 0;      // sync
        private const int Async             = 1;      // async
        /// <summary>
        /// Exclusive upper bound for q(int): with Sync = 0 and Async = 1, only those two values
        /// pass its check.
        /// </summary>
        private const int ResponseTypeLimit = 2;

        /// <summary>
        /// Decides the x-RN-Response-Type header value and whether gb parses the reply immediately.
        /// </summary>
        private int responseType = Sync;

        private const int PublicScope                = 0;
        private const int PrivateScope               = 1;
        private const int PrivatePerReplicationScope = 2;

        /// <summary>
        /// Set only when the constructor's first argument is an RRV. Otherwise it stays null, and
        /// every event forwarder at the end of the class then does nothing.
        /// </summary>
        private RRV listener;

        /// <summary>
        /// Holds the outgoing message fields; nearly every getter and setter of this class forwards
        /// to it.
        /// </summary>
        private izB request;

        /// <summary>
        /// Receives the reply data and certificates in gb, and holds the reply checks set through
        /// QZ (content type, encryption, signature).
        /// </summary>
        private izB response;

        /// <summary>
        /// Used for signing when UseSignerCert is false, and passed to the response for RNIF 2.0
        /// replies; w() only accepts it when it carries a private key.
        /// </summary>
        private iTs certificate;
        /// <summary>
        /// Used for signing while useSignerCert is true (the default), even if it was never set and
        /// is still null.
        /// </summary>
        private iTs signerCertificate;

        // The certificate of the third party we are sending the message to
        private iTs recipientCertificate;

        /// <summary>
        /// A non-empty path diverts gb from the network to a file write; tC sets it back to null.
        /// </summary>
        private string postToFile;

        // 0 sends RNIF 1.0 headers, 1 sends RNIF 2.0 headers
        private int rnifVersion = 1;

        // additional HTTP headers
        private RCi headerNames = new RCi();
        /// <summary>
        /// Parallel to headerNames: the value at index i belongs to the name at index i, and n
        /// keeps both lists the same length.
        /// </summary>
        private RCi headerValues = new RCi();

        // use certificate provided by setSignerCert
        private bool useSignerCert = true;

        // default, will add HTTP protocol headers to output message dump
        private bool includeHeaders = true;


        /// <summary>
        /// Both helper objects are built from the second argument. The RBi that tC may throw is
        /// swallowed, so construction itself never fails on that reset.
        /// </summary>
        public Rss(Object aa, Object ab) : base(aa, ab) {
            request = new izB(ab);
            response = new izB(ab);
            try {
                tC();
            }
            catch (RBi) {
            }
            
            if (aa is RRV) {
                listener = (RRV)aa;
            }
        }

        /// <summary>
        /// This accessor and those below return request fields unchanged, except L, which passes
        /// its value through ROT.X, and the response type, RNIF version and certificate getters,
        /// which read this class's own fields.
        /// </summary>
        public RCi I() {
            return request.B();
        }

        public string g() {
            return request.J();
        }

        public int p() {
            return request.h();
        }

        public int Y() {
            return responseType;
        }

        public int w() {
            return rnifVersion;
        }

        public string q() {
            return request.v();
        }

        public iTs R() {
            return certificate;
        }

        public iTs v() {
            return request.f();
        }
        public iTs c() {
            return recipientCertificate;
        }
        
        public iTs o() {
            return signerCertificate;
        }

        public string L() {
            return ROT.X(request.R());
        }

        public string T() {
            return request.JJ();
        }

        public string K() {
            return request.Jh();
        }
        public string z() {
            return request.JT();
        }
        public string bI() {
            return request.Jl();
        }
        public string bb() {
            return request.Ji();
        }
        public string bF() {
            return request.JX();
        }

        public string bg() {
            return request.JN();
        }
        public string bp() {
            return request.Jf();
        }
        public string bj() {
            return request.Jp();
        }
        public string bm() {
            return request.Jm();
        }
        public string bd() {
            return request.JR();
        }
        public string bY() {
            return request.JE();
        }

        public bool bS() {
            return request.Ja();
        }
        public string bA() {
            return request.JW();
        }
        
        public string bw() {
            return request.hB();
        }

        public bool bq() {
            return request.JG();
        }
        public string bE() {
            return request.Jy();
        }
        public string bx() {
            return request.Ju();
        }
        public string bH() {
            return request.JZ();
        }
        public bool bR() {
            return request.hJ();
        }

        public string bu() {
            return request.hh();
        }
        public string bv() {
            return request.hT();
        }
        public string bN() {
            return request.hl();
        }
        public string bc() {
            return request.hi();
        }
        public bool bo() {
            return request.hX();
        }
        public string bL() {
            return request.hN();
        }
        public string bT() {
            return request.hK();
        }
        public string bK() {
            return request.hC();
        }
        public string bz() {
            return request.hq();
        }


        public string FI() {
            return request.hs();
        }
        public string Fg() {
            return request.hd();
        }
        public int Fp() {
            return request.hv();
        }
        public string FY() {
            return request.hf();
        }
        public string Fw() {
            return request.hp();
        }
        public string Fq() {
            return request.hm();
        }
        public string FR() {
            return request.ho();
        }
        public RCi Fv() {
            return request.hE();
        }
        public bool Fc() {
            return request.ha();
        }
        public string Fo() {
            return request.hW();
        }
        public string FL() {
            return request.hG();
        }
        public string FT() {
            return request.hy();
        }
        public string FK() {
            return request.hu();
        }

        /// <summary>
        /// Setters from here on mostly store straight into the request. The exceptions validate
        /// their input (q, T, w, z), convert it first (yo, yh) or keep it locally (s).
        /// </summary>
        public void o(RCi aa) {
            request.T(aa);
        }

        public void B(string aa) {
            request.n(aa);
        }
        public void p(int aa) {
            request.R(aa);
        }

        /// <summary>
        /// Accepts only 0 (sync) or 1 (async); for example 2 or -1 throws RBi 3004 and leaves the
        /// current value unchanged.
        /// </summary>
        public void q(int aa) {
            if (aa < Sync  ||  aa >= ResponseTypeLimit) {
                throw new RBi (3004, "Invalid response type value.");
            }
            responseType = aa;
        }
        
        /// <summary>
        /// Accepts only 0 (RNIF 1.0) or 1 (RNIF 2.0). The value is stored here and also pushed to
        /// the request so that both agree on the format.
        /// </summary>
        public void T(int aa) {
            if (aa < 0  ||  aa >= 2) {
                throw new RBi(3004, "Invalid RNIF version value.");
            }
            rnifVersion = aa;
            request.g(aa);
        }
        
        public void h(string aa) {
            request.z(aa);
        }

        public void v(string aa) {
            this.jV(aa);
        }


        /// <summary>
        /// Null is accepted and clears the certificate; a non-null certificate without a private
        /// key (xl false) throws before the field changes.
        /// </summary>
        public void w(iTs aa) {
            if (aa != null  &&  !aa.xl()) {
                throw new RBi(ROY.x, "Certificate must have a private key.");
            }
            certificate = aa;
        }
        
        public void L(iTs aa) {
            request.Qa(aa);
        }

        /// <summary>
        /// Unlike the two signing-certificate setters, this one performs no private-key check.
        /// </summary>
        public void s(iTs aa) {
            recipientCertificate = aa;
        }
        
        /// <summary>
        /// Same rule as w: null clears the certificate, and a certificate without a private key is
        /// rejected with ROY.x.
        /// </summary>
        public void z(iTs aa) {
            if (aa != null  &&  !aa.xl()) {
                throw new RBi (ROY.x, "SignerCert must have a private key.");
            }
            signerCertificate = aa;
        }

        /// <summary>
        /// The string is converted by Rim.e before the request stores it.
        /// </summary>
        public void yo(string aa) {
            request.Qs(Rim.e(aa));
        }

        public void yB(string aa) {
            request.QX(aa);
        }
        public void yp(string aa) {
            request.QD(aa);
        }
        public void yq(string aa) {
            request.QT(aa);
        }
        public void yT(string aa) {
            request.QJ(aa);
        }

        public string Fz() {
            return request.hZ().ToString();
        }        
        /// <summary>
        /// The string is encoded to bytes by RHz.Hf before the request stores it.
        /// </summary>
        public void yh(string aa) {
            request.Qn(RHz.Hf (aa));
        }

        public void yv(string aa) {
            request.Qz(aa);
        }

        public void yw(string aa) {
            request.aE(aa);
        }
        
        public void yL(string aa) {
            request.aQ(aa);
        }

        public void ys(string aa) {
            request.ab(aa);
        }
        
        public void yz(string aa) {
            request.aI(aa);
        }

        public void oG(string aa) {
            request.au(aa);
        }
        
        public void oy(string aa) {
            request.aW(aa);
        }
        public void oo(string aa) {
            request.ag(aa);
        }
        public void oB(bool aa) {
            request.@as(aa);
        }
        public void oF(string aa) {
            request.aX(aa);
        }
        public void op(string aa) {
            request.aT(aa);
        }
        public void oq(bool aa) {
            request.am(aa);
        }
        public void oT(string aa) {
            request.aD(aa);
        }
        public void oh(string aa) {
            request.aO(aa);
        }
        public void oE(string aa) {
            request.aP(aa);
        }
        public void ou(bool aa) {
            request.ak(aa);
        }
        public void ov(string aa) {
            request.aJ(aa);
        }
        public void od(string aa) {
            request.an(aa);
        }
        public void or(string aa) {
            request.aV(aa);
        }
        public void ow(string aa) {
            request.aR(aa);
        }
        public void oA(bool aa) {
            request.ay(aa);
        }
        public void oi(string aa) {
            request.aF(aa);
        }
        public void oL(string aa) {
            request.az(aa);
        }

        public void ok(string aa) {
            request.HE(aa);
        }
        public void ox(string aa) {
            request.HQ(aa);
        }
        public void oN(string aa) {
            request.Ha(aa);
        }
        public void os(string aa) {
            request.HH(aa);
        }
        public void oC(int aa) {
            request.Hl(aa);
        }
        public void oj(string aa) {
            request.Hb(aa);
        }
        public void om(string aa) {
            request.HI(aa);
        }
        public void oz(string aa) {
            request.Hu(aa);
        }
        
        public void BG(string aa) {
            request.HC(aa);
        }

        public void By(RCi aa) {
            request.Hg(aa);
        }

        public void Bo(bool aa) {
            request.Hs(aa);
        }
        public void BB(string aa) {
            request.HX(aa);
        }
        public void BF(string aa) {
            request.Hm(aa);
        }
        public void Bp(string aa) {
            request.HD(aa);
        }
        public void Bq(string aa) {
            request.HO(aa);
        }
        
        /// <summary>
        /// Dispatches named configuration settings: aa.w(name) picks the setting, and aa.T() true
        /// means a read that returns the value as a string. Otherwise it is a write whose value
        /// comes from aa.U(), aa.w(), aa.D() or aa.e(). Names not listed here go to the base class.
        /// </summary>
        protected internal override string QZ(RHB aa) {
            // Read-only. A write to MessageDigest matches no later branch and therefore reaches
            // base.QZ.
            if (aa.w("MessageDigest")  &&  aa.T()) {
                return RHz.HB(request.JB());
            }
            else if (aa.w("PrependMessageWithCRLF")) {
                // Both reading and writing this setting are handled inside the request.
                return request.QZ(aa);
            }
            else if (aa.w("HTTPStatusLine")  &&  aa.T()) {
                // Read-only in the same way; a write falls through to base.QZ.
                return dv();
            }
            else if (aa.w("ContentIdWithBrackets")) {
                if (aa.T()) {
                    return request.T().ToString() ?? "";
                }
                else {
                    // The bracket setting is applied to the response as well, so the reply is
                    // handled with the same Content-ID rule as the request.
                    request.a(aa.U());
                    response.a (aa.U());
                }
            }
            else if (aa.w("IncludePrologueAndDTD")) {
                if (aa.T()) {
                    return request.X().ToString() ?? "";
                }
                else {
                    request.I (aa.U());
                }
            }
            else if (aa.w("FreeFormTextAttribute")) {
                if (aa.T()) {
                    return request.TT() ?? "";    // must not return null
                }
                else {
                    request.HJ(aa.w());
                }
            }
            else if (aa.w("RequestHeaders")) {
                if (aa.T()) {
                    // A write with this name matches the branch but does nothing, and it ends at
                    // the empty return below.
                    return request.Th();
                }
            }
            else if (aa.w(S)){
                if (aa.T()) {
                    return RHz.HB(request.hZ());
                }            
            }
            else if (aa.w("AuthScheme")) {
                if (aa.T()) {
                    // Read and written through base members, so the authentication scheme lives in
                    // the transport rather than in the request.
                    return du().ToString() ?? "";
                }
                else {
                    this.jz(aa.D());
                }
            }
            else if (aa.w("Password")) {
                if (aa.T()) {
                    return WQ();
                }
                else {
                    Pd(aa.w());
                }
            }
            else if (aa.w("User")) {
                if (aa.T()) {
                    return WE();
                }
                else {
                    this.PP(aa.w());
                }
            }
            else if (aa.w("ApplyBase64Encoding")) {
                if (aa.T()) {
                    return request.a().ToString() ?? "";
                }
                else {
                    request.D (aa.U());
                }
            }
            else if (aa.w("GlobalProcessCode")) {
                if (aa.T()) {
                    return request.hR();
                }
                else {
                    request.HW(aa.w());
                }
            }
            else if (aa.w("FromPartnerClassificationCode")) {
                if (aa.T()) {
                    return request.Jo();
                }
                else {
                    request.aC(aa.w());
                }
            }
            else if (aa.w("ToPartnerClassificationCode")) {
                if (aa.T()) {
                    return request.JK();
                }
                else {
                    request.aa(aa.w());
                }
            }
            else if (aa.w("TimeToAcknowledgeAcceptance")) {
                if (aa.T()) {
                    return request.Js();
                }
                else {
                    request.HP(aa.w());
                }
            }
            else if (aa.w("TimeToAcknowledgeReceipt")) {
                if (aa.T()) {
                    return request.Jd();
                }
                else {
                    request.HT(aa.w());
                }
            }
            else if (aa.w("TimeToPerform")) {
                if (aa.T()) {
                    return request.Jv();
                }
                else {
                    request.Hk(aa.w());
                }
            }
            else if (aa.w("TransactionCode")) {
                if (aa.T()) {
                    return request.JC();
                }
                else {
                    request.aH(aa.w());
                }
            }
            else if (aa.w("TransactionId")) {
                if (aa.T()) {
                    return request.Jq();
                }
                else {
                    request.al(aa.w());
                }
            }
            else if (aa.w("AllowDifferentContentType")) {
                if (aa.T()) {
                    // This setting, RequireEncryption and RequireSignature are stored on the
                    // response, because they govern how the reply is checked, not how the request
                    // is built.
                    return response.Tl().ToString() ?? "";
                }
                else {
                    response.Hn(aa.U());
                }
            }
            else if (aa.w("UseSignerCert")) {
                if (aa.T()) {
                    // Decides which certificate gb gives to the request for signing.
                    return useSignerCert.ToString() ?? "";
                }
                else {
                    useSignerCert = aa.U();
                }
            }
            else if (aa.w("RequireEncryption")) {
                if (aa.T()) {
                    return response.q().ToString() ?? "";
                }
                else {
                    response.s(aa.U());
                }
            }
            else if (aa.w("RequireSignature")) {
                if (aa.T()) {
                    return response.s().ToString() ?? "";
                }
                else {
                    response.X(aa.U());
                }
            }
            else if (aa.w("PostToFile")) {
                if (aa.T()) {
                    return postToFile;
                }
                else {
                    postToFile = aa.e();
                }
            }
            else if (aa.w("IncludeHeaders")) {
                if (aa.T()) {
                    // Returns the literal strings "True" and "False" rather than the bool's own
                    // ToString.
                    if (!includeHeaders) 
                        return "False";
                    else 
                        return "True";
                }
                else {
                    includeHeaders = aa.U();
                }
            }
            else {
                return base.QZ(aa);
            }
            // Every write that matched a name, and every matched read-only name that was written,
            // ends here with an empty string.
            return "";
        }
        
        /// <summary>
        /// Adds a header, or replaces the value of an existing name. Example: n("x-RN-Version",
        /// "A") followed by n("x-RN-Version", "B") leaves one entry with value B. Because of this,
        /// the headers gb sets on each send do not pile up.
        /// </summary>
        public void n(string aa, string ab) {
            int ac = headerNames.IndexOf(aa);
            if (ac == -1) {
                headerNames.Add(aa);
                headerValues.Add(ab);
            }
            else {
                headerValues.Y(ab, ac);
            }
        }
        
        /// <summary>
        /// Produces one "Name: value" line per entry, in insertion order, each ended by RHH.d; with
        /// no entries it yields an empty block.
        /// </summary>
        private string BuildExtraHeaders() {
            RCU aa = new RCU();
            for (int ab = 0;  ab < headerNames.T();  ab++) {
                aa.bO(headerNames.v(ab)+": "+headerValues.v(ab)+RHH.d);
            }
            return aa.p();
        }
    
        /// <summary>
        /// Sends one message. The steps are: pick the signing certificate, set the version headers,
        /// let the request build itself, pass headers and body to the transport, reset the
        /// response, then deliver to a file or over the network.
        /// </summary>
        public void gb() {
            
            request.QI(useSignerCert ? signerCertificate : certificate);

            // RNIF 1.0 signals its version only through the content type. RNIF 2.0 uses explicit
            // x-RN headers, which n replaces rather than duplicates on later sends.
            if (rnifVersion == 0) {
                kW("application/x-rosettanet-agent; version=1.0");
            }
            else {
                n("x-RN-Version", "RosettaNet/V02.00");
                n("x-RN-Response-Type", (responseType == Sync) ? "sync" : "async");                
            }
            
            // Runs before the headers and body are read from the request, so those reads see what
            // this call prepares.
            request.Ts();
            
            // The extra headers come before the request's own headers in the block given to the
            // transport.
            this.kA(BuildExtraHeaders() + request.Th());
            
            
            this.jl(request.hZ());
            
            // The response is reset before delivery, so that no data from an earlier exchange
            // reaches the parsing below.
            response.Tp ();
            
            if (IsPostToFile()) {
                // no tcp/http, the message is written to a file
                Rim.s(jc("POST"), includeHeaders, null, Km(), postToFile);
            }
            else {
                // The network send; the reply data that dw() and dC() return are read after this
                // call.
                base.T(KP());
                // Only RNIF 2.0 (value 1) loads and parses the reply; for 1.0 the exchange ends
                // once the message is sent.
                if (rnifVersion == 1) {
                    // The reply is given as a string (dw) and as bytes (dC), the same values gF
                    // and gg expose.
                    response.QR (dw());
                    response.Qn (dC());
                    response.QI (certificate);
                    if (recipientCertificate != null)
                        response.Qg (recipientCertificate);
                    else
                        response.Qg (v());
                    try {
                        // Sync replies are parsed now by Td. Async ones only have the flag cleared
                        // and are not parsed here.
                        if (responseType == Sync) {
                            response.Hy (true);
                            response.Td();
                        } else {
                            response.Hy (false);
                        }
                    }
                    catch (RBi aa) {
                        // Any parse failure is rethrown as RBi with the original message prefixed.
                        throw new RBi (aa, "Unable to parse response: " + aa.T());
                    }                
                }
            }
        }

        public string gF() {
            return dw();
        }
        
        
        public byte[] gg() {
            return dC();
        }


        /// <summary>
        /// Resets only the request, the file target and the header flag; certificates, extra
        /// headers, RNIF version and response type keep their values.
        /// </summary>
        public override void tC() {
            request.Tp();
            postToFile = null;
            includeHeaders = true;
        }
        
        /// <summary>
        /// True when RHz.Lx reports the path as not set, so a null path sends over the network.
        /// </summary>
        private bool IsPostToFile() {
            return !RHz.Lx (postToFile);
        }

        /// <summary>
        /// Each event callback below is forwarded only when a listener exists; with none, events
        /// are dropped without error.
        /// </summary>
        public override void mj(int aa, string ab) {
            if (listener != null)
                listener.Ot (aa, ab);
        }
        public override void mZ(int aa, string ab) {
            if (listener != null)
                listener.OW (aa, ab);
        }
        public override void mH(string aa, bool[] ab) {
            if (listener != null)
                listener.Oy (aa, ab);
        }
        public override void FV(string aa, string ab, string ac, string ad, string ae, bool af) {
            // This callback is also dropped while lan is non-null, even when a listener exists.
            if (listener != null && lan == null)
                listener.CV (aa, ab, ac, ad, ae, af);
        }
        public override void CA(int aa, long ab, int ac, byte[] ad) {
            if (listener != null)
                listener.WO (aa, ab, ac, ad);
        }

        public override void t(string aa) {
            // The listener is cast to iPP; a listener that does not implement it makes this cast
            // throw InvalidCastException.
            if (listener != null)
                ((iPP)listener).t (aa);
        }

        public override void t(byte[] aa, string ab, string ac, string ad, bool[] ae) {
            if (listener != null)
                ((iPP)listener).t (aa, ab, ac, ad, ae);
        }
        
        public override void FG(int aa, string ab) {
            if (listener != null)
                listener.OA (aa, ab);
        }
    }

    /// <summary>
    /// One MIME attachment: header fields kept in RBx buffers, and body data in Rsm stores created
    /// under tempPath. Digest, encryption and transfer encoding work by moving data between those
    /// stores.
    /// </summary>
    internal sealed class Rsi : RBk {
        
        // transformation algorithms for MIME attachment content-signature
        public const String hlp = "http://docs.oasis-open.org/wss/oasis-wss-SwAProfile-1.1#Attachment-Content-Signature-Transform";
        public const String G = "http://docs.oasis-open.org/wss/oasis-wss-SwAProfile-1.1#Attachment-Complete-Signature-Transform";
    
        // transformation algorithm for MIME attachment enc
        public const String hlq = "http://docs.oasis-open.org/wss/oasis-wss-SwAProfile-1.1#Attachment-Ciphertext-Transform";
        
        // Content-Only transform
        public const int A = 0;
        
        // Complete Signature Transform
        public const int W = 1;
        
        /// <summary>
        /// Value of encryptionType for which decrypting only replaces the body.
        /// </summary>
        public const String S    = "http://docs.oasis-open.org/wss/oasis-wss-SwAProfile-1.1#Attachment-Content-Only";
        /// <summary>
        /// Value of encryptionType for which decrypting q also parses MIME headers out of the
        /// decrypted data and loads them into this object.
        /// </summary>
        public const String l    = "http://docs.oasis-open.org/wss/oasis-wss-SwAProfile-1.1#Attachment-Complete";
        
        /// <summary>
        /// RW treats O and hlr as XML; only those content types are canonicalized before digesting.
        /// </summary>
        public const String O = "text/xml";
        public const String hlr = "application/xml";
        public const String x = "application/octet-stream";
        public const String D = "application/gzip";
        
        private bool attachmentFlag;
        
    
        private RBx description         = new RBx();
        private RBx disposition         = new RBx();
        private RBx contentId           = new RBx();
        private RBx location            = new RBx();
        private RBx contentType         = new RBx();
        private RBx name                = new RBx();
        private RBx fileName            = new RBx();
        private RBx encoding            = new RBx();
        /// <summary>
        /// A value of 2 selects base64 transfer encoding in PrepareTransferContent, mW and
        /// BuildHeaders; -1 and every other value select binary.
        /// </summary>
        private int encodingType = -1;
        private RBx digestAlgorithm     = new RBx();
        private RBx signatureTransform  = new RBx();
        private RBx encryptionType      = new RBx();
        /// <summary>
        /// Directory or path handed to every Rsm store this object creates; p records it once.
        /// </summary>
        private RBx tempPath            = new RBx();

        /// <summary>
        /// Plain body, created on demand by mb; the digest and encryption code reads it.
        /// </summary>
        private Rsm content;
        /// <summary>
        /// Encrypted form of the body; PrepareTransferContent reads from it in preference to
        /// content when it holds data.
        /// </summary>
        private Rsm cipherContent;
        /// <summary>
        /// Body in its transfer encoding; pY and ms stream it out after the header block.
        /// </summary>
        private Rsm transferContent;
        /// <summary>
        /// Optional original file; when set and content.v() is true, LoadSourceFile reloads it into
        /// content before digesting or encrypting.
        /// </summary>
        private RCD  sourceFile;
        private bool deleteSourceFile = true; // default delete temp file
        private RCD  dataStream;
        private bool signed;
        private bool active = true;
        private bool extraFlag;
        /// <summary>
        /// Byte cursor for ms: positions below the header length index headerBytes, and later
        /// positions read from contentReader.
        /// </summary>
        private long readPosition;
        /// <summary>
        /// Makes p one-shot, so a second call cannot replace the content store or the temp path.
        /// </summary>
        private bool initialized;
        private RBx filePath = new RBx();
        /// <summary>
        /// Cached header block built by BuildHeaders. Only L(string) clears it, so other header
        /// setters called after the cache is built are not reflected in it.
        /// </summary>
        private RBx headerBytes = new RBx();
        private RBx reference = new RBx();
        private RCD contentReader;  // if readPosition < headerBytes.n, use headerBytes, otherwise read from here

        /// <summary>
        /// When true, BuildDisposition wraps the name and filename values in double quotes.
        /// </summary>
        bool quoteParameters = true;
        
        /// <summary>
        /// Defaults: Content-Only signature transform, content-only decryption mode and the sha256
        /// digest.
        /// </summary>
        public Rsi() {
            pe(A);
            encryptionType.q(S);
            
            digestAlgorithm.q("sha256");
        }

        public Rsi(String c) : this() {
            filePath.q(c);
        }
        
        public Rsi(String c, String o) : this(c) {
            L(o);
        }
        
        public Rsi(String c, String o, String r) : this(c, o) {
            reference.q(r);
        }
        
        /// <summary>
        /// Later calls are ignored even if they pass a different path. With a file path, content is
        /// opened on that file and then given the temp path; otherwise an empty temp store is
        /// created.
        /// </summary>
        public void p (string c) {
            if (initialized) 
                // already constructed
                return;
                
            initialized = true;
            tempPath.q(c);
            if (filePath.n() > 0) {
                content = new Rsm(filePath.ToString());
                content.v (tempPath.f());
            }
            else {
                content = new Rsm (tempPath.f(), "");
            }
        }

        public RCD U () {
            return dataStream;
        }
        
        public void R (RCD c) {
            dataStream = c;
        }
        
        public void T (bool value) {
            quoteParameters = value;
        }

        /// <summary>
        /// Copies the description into the caller's buffer; every one-argument RBx getter in this
        /// class follows this pattern.
        /// </summary>
        public void q (RBx c) {
            c.Aq(description);
        }
        
        public void v(string c) {
            description.q(c);
        }
        
        public void e(RBx c) {
            c.Aq(disposition);
        }

        public string T() {
            return disposition.f();
        }
        
        public void n(string c) {
            disposition.q(c);
        }

        public void M(RBx c) {
            c.Aq(location);
        }
        
        public string p() {
            return location.f();
        }
        
        public void Y(string c) {
            location.q(c);
        }

        public void f(RBx c) {
            c.Aq(contentId);
        }
        
        public string v() {
            return contentId.f();
        }
        
        public void a(string c) {
            contentId.q(c);
        }
        
        public void I(RBx c) {
            c.Aq(contentType);
        }

        public string s() {
            return contentType.f();
        }
        
        /// <summary>
        /// Clears the cached header block so the next BuildHeaders emits the new Content-Type.
        /// </summary>
        public void L(string c) {
            contentType.q(c);
            headerBytes.w();
        }

        public void U(string c) {
            filePath.q(c);
        }
        
        public string q() {
            return filePath.f();
        }

        /// <summary>
        /// Writes the source file when one is set, otherwise the content store, into c; an
        /// IOException from the store is rethrown as RBi.
        /// </summary>
        public void pW (RBV c) {
            if (sourceFile != null) {
                RsT.s (sourceFile, c);
            } else {
                try {
                    mb().a (c);
                } catch (System.IO.IOException aa) {
                    throw new RBi (aa);
                }
            }
        }

        /// <summary>
        /// Returns the full body as one array through pW, so the source file takes priority here
        /// too.
        /// </summary>
        public  byte[] Y() {
            RBV aa = new RBV ();
            pW (aa);
            return aa.h();
        }

        public void pp (byte[] aa) {
            B (aa, 0, aa.Length);
        }

        public void B (byte[] aa, int ab, int ac) {
            try {
                mb().L (aa, ab, ac);
            } catch (System.IO.IOException ad) {
                throw new RBi (ad);
            }
        }

        public void pR (string c) {
            reference.q(c);
        }

        public string h() {
            return reference.f();
        }

        /// <summary>
        /// Writes into the transfer store without preparing it from content, so the caller's bytes
        /// become the encoded body directly.
        /// </summary>
        public void J (byte[] aa, int ab, int ac) {
            GetTransferContent(false).g().EN (aa, ab, ac);
        }

        /// <summary>
        /// An empty or null query matches any attachment. Otherwise both IDs get angle brackets
        /// when they lack a leading "&lt;". For example "part1" and "&lt;part1&gt;" both become
        /// "&lt;part1&gt;" and match.
        /// </summary>
        public bool pT (string c) {
            if (RHz.Lx (c)) {
                return true;
            }

            string o = contentId.f();

            if (!o.StartsWith ("<", System.StringComparison.Ordinal)) {
                o = "<" + o + ">";
            }
            
            if (!c.StartsWith ("<", System.StringComparison.Ordinal)) {
                c = "<" + c + ">";
            }            
            
            return RHz.It (o, c);
        }

        /// <summary>
        /// Writes the MIME header lines in a fixed order (Description, Disposition, ID, Location,
        /// Type), skipping empty fields and ending each line with RHC.d. The Complete Signature
        /// digest hashes exactly these bytes.
        /// </summary>
        public void pq (RBx aa) {
            RBx ab = new RBx();
            q (ab);
            ab.q (ifT.U(ab.f()));
            if (ab.n() > 0) {
                aa.f ("Content-Description: ");
                aa.X (ab.X());
                aa.X(RHC.d);
            }
            
            RBx ac = new RBx();
            this.e(ac);
            if (ac.n() > 0) {
                aa.f("Content-Disposition: ");
                aa.X(ac.X());
                aa.X(RHC.d);
            }
            
            RBx ad = new RBx();
            f(ad);
            if (ad.n() > 0) {
                // Brackets are added only when the ID has neither a leading "<" nor a trailing
                // ">": "abc" becomes "<abc>", while "<abc" is written unchanged.
                if (!ad.Af ("<") && !ad.z (">")) {            
                    RBx ae = new RBx();
                    ae.f("<");
                    ae.f(ad.f());
                    ae.f(">");
                    ad.Aq(ae);
                }
                aa.f("Content-ID: ");
                aa.X(ad.X());
                aa.X(RHC.d);
            }
            
            RBx af = new RBx();
            M(af);
            if (af.n() > 0) {
                af.q (ifT.U(af.f()));
                aa.f("Content-Location: ");
                aa.X (af.X());
                aa.X(RHC.d);
            }
            
            RBx ag = new RBx();
            I(ag);
            if (ag.n() > 0) {
                aa.f("Content-Type: ");
                aa.X (ag.X());
                aa.X(RHC.d);
            }
        
        }

        public bool mU() {
            return attachmentFlag;
        }
        
        public void pH (bool c) {
            attachmentFlag = c;
        }

        public void pv(string c) {
            digestAlgorithm.q(c);
        }

        public void pb (string c) {
            signatureTransform.q(c);
        }
        
        public string mm() {
            return signatureTransform.f();
        }
       
       /// <summary>
       /// Maps the stored URI back to A or W; any unrecognized URI counts as A (Content-Only).
       /// </summary>
       public int mT() {
            if (signatureTransform.v (hlp)) 
                return A;
            else if (signatureTransform.v (G)) 
                return W;
            else
                return A;
       }
        
       /// <summary>
       /// The inverse of mT: any value other than W stores the Content-Signature URI.
       /// </summary>
       public void pe (int transform) {
            switch (transform) {
                case A:
                    signatureTransform.q (hlp);
                    break;
                case W:
                    signatureTransform.q (G);
                    break;
                default:
                    signatureTransform.q (hlp);
                    break;
            }
        }
       
        public void pk (string v) {
            encryptionType.q(v);
        }

        /// <summary>
        /// Returns a reader over the body to digest. For XML types the body is first copied into
        /// qp, canonicalized with exclusive C14N, and written back into content, so qp keeps the
        /// raw bytes and the returned reader yields the canonical form. For other types qp stays
        /// empty.
        /// </summary>
        public RCD p (bool v, RBV qp) {
            RCD r = null;
            Rsm aa = mb();
            // use the original attachment file instead of the processed one
            if (v && this.mA() != null && content.v()) {
                this.LoadSourceFile();
            }
            r = aa.n();
            aa.a();
            if (RW (contentType.f())) {
                RsT.s (r, qp);
                
                // XML Canonicalization
                string ab = RsT.Y (qp.q(), "", 
                                "http://www.w3.org/2001/10/xml-exc-c14n#", 
                                "");

                aa.e (RHz.Hf(ab));
                aa.a();
                r = aa.n();                                    
            } else {
                contentType.v("text/plain");
            }
            return r;
        }

        /// <summary>
        /// Computes the digest into c, returning false if the algorithm cannot be created or
        /// reading fails. When qp received raw XML, a second digest over those raw bytes goes into
        /// r if r is non-null.
        /// </summary>
        public bool a(RBx c, bool v, RBx r) {
            if (v) {
                // With v set, the header block is built before digesting, because this also runs
                // BuildDisposition, which can change the disposition that the Complete transform
                // hashes.
                BuildHeaders();
            }
            RBV aa = new RBV();
            RCD ab = p (v, aa);

            System.Security.Cryptography.HashAlgorithm o = null;
            System.Security.Cryptography.HashAlgorithm ac = null;

            try {
                o = Yx.jU(digestAlgorithm.f());

                // A second hash is created only when p copied raw XML into aa, which happens only
                // for XML content types.
                if (aa.T() > 0) {
                    ac = Yx.jU(digestAlgorithm.f());
                }

                // The Complete transform hashes the header lines plus RHH.lag ahead of the body;
                // the Content-Only transform hashes the body alone.
                if (signatureTransform.v (G)) {
                    RBx ad = new RBx();
                    pq (ad);
                    
                    byte[] ae = ad.X();
                    o.TransformBlock(ae, 0, ae.Length, null, 0);
                    o.TransformBlock(RHH.lag, 0, RHH.lag.Length, null, 0);
                    
                    if (ac != null){
                        ac.TransformBlock (ae, 0, ae.Length, null, 0);
                        ac.TransformBlock (RHH.lag, 0, RHH.lag.Length, null, 0);                        
                    }
                }
            }
            catch (YV) {
                return false;
            }

            try {
                // The body is hashed in 4096-byte chunks, and a zero-length final block then
                // completes the hash.
                byte[] af = new byte[4096];
                int ag;
                while ((ag = ab.kP (af)) > 0) {
                    o.TransformBlock(af, 0, ag, null, 0);
                }
                o.TransformFinalBlock(af, 0, 0);

                if (ac != null) {
                    byte[] ah = aa.h();
                    ac.TransformFinalBlock (ah, 0, ah.Length);
                }
            }
            catch (System.Exception) {
                return false;
            }

            c.h(Yx.jk(o));

            if (ac != null  &&  r != null) {
                r.h (Yx.jk(ac));
            }
            return true;
        }


        /// <summary>
        /// Copies fields from a parsed part. Among the extra headers, only names exactly equal
        /// (case-sensitive) to Content-Location or Content-Description are picked up; others are
        /// ignored.
        /// </summary>
        public void pS(ixl c) {
            contentId.q(c.n());
            contentType.q(c.J());
            disposition.q(c.g());
            
            int i = 0;
            for (; i < c.X().T(); i++) {
                String aa = ((iks)c.X().s(i)).U();
                if (aa.Equals("Content-Location")){
                    location.q(((iks)c.X().s(i)).T());
                }
                else if (aa.Equals("Content-Description")) {
                    description.q(((iks)c.X().s(i)).T());
                }
            }
            
            encoding.q(c.o());
            encodingType = c.f();
            name.q(c.p());
            fileName.q(c.AG());
        }

        public void pn (RBx c) {
            c.Aq(encoding);
        }

        public string ml() {
            return encoding.f();
        }

        public void pC(int c) {
            encodingType = c;
        }
        public int mE() {
            return encodingType;
        }

    
        /// <summary>
        /// Creates an empty temp store on first use, so callers never get null; it uses whatever
        /// tempPath holds at that moment.
        /// </summary>
        public Rsm mb () {
            if (content == null) {
                content = new Rsm (tempPath.f(), "");
            }
            return content;
        }

        /// <summary>
        /// Deletes the old store's data through L() unless the same object is passed again, so a
        /// store is not removed while it is still being installed.
        /// </summary>
        public void pG (Rsm c) {
            if (content != null && (object)content!=(object)c) {
                content.L ();
            }
            content = c;
        }

        /// <summary>
        /// Reads the whole source file into memory, then replaces the content store's data with it.
        /// </summary>
        private void LoadSourceFile() {
            RBV aa = new RBV();
            RsT.s (this.mA(), aa);
            content.e (aa.h());
        }
        private Rsm GetCipherContent() {
            if (this.cipherContent == null) {
                this.cipherContent = new Rsm (tempPath.f(), "");
            }
            return this.cipherContent;
        }
        
        /// <summary>
        /// Fills transferContent from the encrypted body when cipherContent.v() is false, and from
        /// the plain body otherwise. It base64-encodes when encodingType is 2 and copies raw bytes
        /// for any other value.
        /// </summary>
        private void PrepareTransferContent() {
            RCD c = null;
            Rsm aa = this.GetCipherContent();
            // the content file has not been decrypted and saved as plain
            // file, directly read from encrypted file
            if (!aa.v()) {
                aa.a();
                c = aa.n();
            } 
            
            if (c == null) {
                if (this.mA() != null && mb().v()) {
                    this.LoadSourceFile();
                }
                content.a();
                c = content.n();
            }
          
            // The writer is taken from transferContent and e() is called on it before any bytes
            // are copied in.
            RCD o = transferContent.g();
            transferContent.e();
            byte[] r;

            ixQ ab = new ixQ(null, new object());
            ab.q (c);
            ab.e (o);
            if (encodingType == 2) {
                // base64
                ab.c(1);
                ab.h();
            } else {
                r = new byte[4096];
                int ac;
                while ((ac = c.kP (r)) > 0) {
                    o.EN (r, 0, ac);
                }
            }
        }

        /// <summary>
        /// The reverse of PrepareTransferContent: decodes (base64 when encodingType is 2) or copies
        /// transferContent back into the content store.
        /// </summary>
        public void mW() {
            transferContent.a();
            RCD aa = transferContent.n();
            RCD ab = mb().g();
            content.e();
            byte[] ac;
            ixQ r = new ixQ (null, new object());
            r.q (aa);
            r.e (ab);
            if (encodingType == 2) {
                // base64
                r.c(1);
                r.R();
            } else {
                ac = new byte[4096];
                int aq;
                while ((aq = aa.kP (ac)) > 0) {
                    ab.EN (ac, 0, aq);
                }
            }
        }
        
        /// <summary>
        /// Runs only when name or filename is set, and then replaces any existing disposition. For
        /// example, name "a" and filename "b.txt" with quoting give: attachment; name="a";
        /// filename="b.txt".
        /// </summary>
        private void BuildDisposition() {
            if (name.n() > 0 || fileName.n() > 0) {
                disposition.q("attachment");
                
                if (name.n() > 0) {
                    if (quoteParameters) {
                        disposition.f("; name=\"" + name.f() + "\"");
                    } else {
                        disposition.f("; name=" + name.f());
                    }
                }
                if (fileName.n() > 0) {
                    if (quoteParameters) {
                        disposition.f("; filename=\"" + fileName.f() + "\"");
                    } else {
                        disposition.f("; filename=" + fileName.f());
                    }
                }
            }
        }
        
        /// <summary>
        /// Builds the block once: the MIME lines, then Content-Transfer-Encoding, then two RHC.d
        /// line ends, which leave the blank line that separates headers from body.
        /// </summary>
        private void BuildHeaders() {
            if (headerBytes.n() == 0) {
                BuildDisposition();
                pq(headerBytes);
                headerBytes.X(RHz.Hf("Content-Transfer-Encoding: "));
                if (encodingType == 2) {
                    headerBytes.X(RHz.Hf("base64"));
                } else {
                    headerBytes.X(RHz.Hf("binary"));
                }
                headerBytes.X(RHC.d);
                headerBytes.X(RHC.d);
            }
        }

        /// <summary>
        /// When v is true, the store is filled from content only if transferContent.v() reports
        /// true, so bytes already written through J are kept.
        /// </summary>
        private Rsm GetTransferContent(bool v) {
            if (transferContent == null) {
                transferContent = new Rsm (tempPath.f(), "");
            }
            
            if (v && transferContent.v()) {
                PrepareTransferContent();
            }
            return transferContent;
        }

        /// <summary>
        /// Streams the whole attachment, header block then encoded body, and finally calls L() on
        /// the transfer store.
        /// </summary>
        public void pY (RCD c) {
            byte[] aa = new byte[4096];
            BuildHeaders();
            c.PC (headerBytes.X());
            
            Rsm ab = GetTransferContent(true);
            ab.a();
            int ac;

            RCD r = ab.n();
            
            while ((ac = r.kP(aa)) > 0) {
                c.EN (aa, 0, ac);
            }
            ab.L();
        }

        /// <summary>
        /// Returns one byte per call: first the cached header bytes, then the transfer body, and -1
        /// when no body reader exists. For example, with 100 header bytes, calls 0 to 99 return
        /// header bytes and call 100 opens the body reader.
        /// </summary>
        public int ms() {
            BuildHeaders();
            if (readPosition >= 0 && readPosition < headerBytes.n()) {
                byte aa = headerBytes.X()[(int)readPosition];
                readPosition++;
                return (int)aa;
            }
            if (readPosition == headerBytes.n()) {
                Rsm ab = GetTransferContent(true);
                ab.a();
                contentReader = ab.n();
            }
            readPosition++;
            if (contentReader != null) {
                return contentReader.tm();
            }
            return -1;
        }

        /// <exception cref="RBi"></exception>
        public void q (RBf c, string cipher, RBx xx) {

            if (cipherContent != null) {
                cipherContent.L (); //delete the temp file
            }
            cipherContent = content;
            cipherContent.a();
            Rsm aa = new Rsm (tempPath.f(), "");
            try {
                RsT.U (cipherContent.n(), aa.g(), cipher, c);
            } catch (System.Exception af) {
                aa.L();
                throw new RBi (af);
            }
            
            // decrypt first and then parse decrypted mime message
            
            if (encryptionType.v (l)) {
                aa.a();
                try {
                    
                    ixU ab = new ixU (aa.n(), RHC.O);
                    
                    ab.L (false);
                    ab.J (RHC.O);
                    byte[] ac = ab.n();
                    
                    RBs ad = new RBs (false);
                    
                    if (ac == null || !RsT.K (this, ac, ad)) {
                        throw new RBi (1224,
                                        "Cannot parse the decrypted attachment heaaders.");
                    }
                    
                    try {
                        Rsm ae = transferContent;
                        transferContent = new Rsm (tempPath.f(), "");
                        Rsk.v (this, ab, xx);
   
                        content = transferContent;
                        transferContent = ae;
                    } catch (System.IO.IOException) {
                        throw new RBi (1224,
                                        "Cannot parse the decrypted attachment content.");
                    }
                } finally {
                    // The intermediate plaintext store is always removed in this mode, because its
                    // body has already been copied out.
                    aa.L();
                }
            } else {
                // Content-only mode keeps the decrypted store itself as the new body.
                content = aa;
            }
        }

        /// <summary>
        /// Encrypts the plain body, after reloading it from the source file when needed, into the
        /// cipher store that PrepareTransferContent prefers.
        /// </summary>
        public void J (RBf c, string v) {
            if (this.mA() != null && content.v()) {
                this.LoadSourceFile();
            }
            content.a();
        
            RsT.K (content.n(), GetCipherContent().g(), v, c);
        }

        public bool mx() {
            return signed;
        }

        public void px(bool v) {
            signed = v;
        }

        public bool mq() {
            return active;
        }

        public void pf(bool v) {
            active = v;
        }

        public void pj(bool v) {
            extraFlag = v;
        }

        public RCD mA() {
            return sourceFile;
        }

        public void pa (RCD c) {
            sourceFile = c;
        }

        public void pI(byte[] c) {
            mb().e(c);
        }

        public void pd (RBV c) {
            mb().a(c);
        }

        /// <summary>
        /// Does nothing when deleteSourceFile is false. Otherwise it deletes the source file,
        /// ignores an IOException, and drops the reference so a second call does nothing.
        /// </summary>
        public void mN() {
            if (!deleteSourceFile) 
                return;
            if (sourceFile != null) {
                try {
                    sourceFile.tG();
                    
                } catch (System.IO.IOException) {
                }
                sourceFile = null;
            }
        }
        
        public override string ToString() {
            return (contentId.f() + ":" + contentType.f());
        }

        /// <summary>
        /// Releases every store this object may have created, then the source file, subject to the
        /// deleteSourceFile flag.
        /// </summary>
        public void md() {
            if (content != null) {
                content.L();
            }
            if (cipherContent != null) {
                cipherContent.L();
            }
            if (transferContent != null) {
                transferContent.L();
            }
            this.mN();
        }

        public void pL(RBx c) {
            c.Aq (name);
        }

        public string mF() {
            return name.f();
        }

        public void pO (string c) {
            name.q (c);
        }

        public void pU (RBx c) {
            c.Aq (fileName);
        }

        public string mi() {
            return fileName.f();
        }

        public void pZ (string c) {
            fileName.q (c);
        }

        /// <summary>
        /// True when RHz.It reports the content type as equal to text/xml or application/xml; these
        /// are the types p canonicalizes.
        /// </summary>
        public static bool RW (string c) {
            if (RHz.It (c, O)) {
                return true;
            }
            else {
                return (RHz.It(c, hlr));
            }
        }

        public bool mG() {
            return deleteSourceFile;
        }

        public void Rp(bool c) {
            deleteSourceFile = c;
        }
    }
}
