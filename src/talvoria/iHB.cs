/*
 * Builds outgoing AS2 requests, posts them, and checks the MDN receipts that come back, either in
 * the HTTP reply or later from a separate MDN. BuildRequestStream does the building. It picks the
 * body source: a single payload, a multipart/related body with attachments, or a
 * certificate-exchange body. It writes the AS2 and receipt-request headers into Jc, then passes
 * the body through gml, which applies any signing, encryption or compression. PostStream sends the
 * request, parses the reply into r and hands it to VerifyReceipt, which checks the signature, the
 * Disposition, the MIC and the message id against state saved during the build (gmc, glf,
 * micAlgorithm, N, P, gll). wt persists an encoded request under an etag in glw so a later call
 * can resend it with a Content-Range. QZ maps named string settings onto all of this state. The
 * InSitu paths also write status and payload copies through e.
 */
using System;
using System.Globalization;
using System.IO;

namespace talvoria
{
	/// <summary>
	/// The per-message fields (gmc, glf, micAlgorithm, r, Jc, glz) are overwritten by each build
	/// and read again by the receipt check. A send and the verification of its synchronous receipt
	/// therefore have to run on the same instance, in that order.
	/// </summary>
	internal class iHB : ikk, iBz, ROD, ROl
	{
		public iHB(
		    Object runtimeControlOrBuilder,
		    Object logger) : base(runtimeControlOrBuilder, logger)
		{
			// listener stays null unless the first argument is an Riw, and every event forwarder
			// below tests for null, so events are dropped silently in that case.
			if (runtimeControlOrBuilder is Riw)
			    listener = (Riw)runtimeControlOrBuilder;
			else
			    listener = null;

			glu = new iBC(this);
			multipartBuilder = new ixO(null, logger);
			gml = new RPe(logger);

			// gmc gets a generated id at construction, so a first send has a Message-Id even if z
			// is never called.
			GenerateMessageId ();
			// reservedHeaders must be filled before wP runs, because wP uses it to keep custom
			// headers from duplicating the ones it writes itself.
			ri ();

			Ew ("1.1");
			Ef ("IPWorks EDI AS2Sender Component - www.nsoftware.com");
			kb(RHH.W);
			// This is the same pattern that tC restores and the LogFilename setting writes through
			// qu.
			glu.L("%Timestamp%-sent");
		}

		/// <summary>
		/// Exactly 16 names fill the 16-slot reservedHeaders array. Adding a name here without
		/// enlarging the array at its declaration throws IndexOutOfRangeException from the
		/// constructor. JF, JJ, JV and JT are listed by field so that renaming those header fields
		/// keeps them reserved.
		/// </summary>
		protected internal virtual void ri()
		{
			int i = 0;

			reservedHeaders[i++] = "Accept";
			reservedHeaders[i++] = "From";
			reservedHeaders[i++] = "Referer";
			reservedHeaders[i++] = "Pragma";
			reservedHeaders[i++] = "Date";
			reservedHeaders[i++] = JF;
			reservedHeaders[i++] = JJ;
			reservedHeaders[i++] = JV;
			reservedHeaders[i++] = JT;
			reservedHeaders[i++] = "Subject";
			reservedHeaders[i++] = "Message-Id";
			reservedHeaders[i++] = "Disposition-Notification-To";
			reservedHeaders[i++] = "Disposition-Notification-Options";
			reservedHeaders[i++] = "Receipt-Delivery-Option";
			reservedHeaders[i++] = "Host";
			reservedHeaders[i++] = "Content-Length";
		}

        /// <summary>
        /// Restores the build and receipt state to the field defaults and draws a new message id.
        /// Certificates held by gml are reset through gml.h rather than field by field.
        /// </summary>
        public override void tC()
        {
	        base.w ();

	        gnc = null;
	        glf = null;
	        glg = new iBA();
	        gli = "";
	        glj = "";
	        glk = "1.2";
	        P = "";
	        // Same default as the N field initializer. D picks "sha-256" from it because that name
	        // appears before "sha1".
	        N = "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha-256, sha1";
	        gll = "";
	        glx = 0;
	        r = null;
	        lastMessageId = "";
	        glt = "";
	        gmc = "";
	        gme = false;
	        Z= "";
	        etag = "";
	        encodeTempDir = "";
	        kW(null);
	        selfProfile = "";
	        partnerProfile = "";
	        headerNames = new RCi();
	        headerValues = new RCi();
	        multipartBuilder.EE ();
	        sendTransferEncoding = false;
	        includeHeaders = true;
	        messageHeaders = "";
	        GenerateMessageId ();
	        glu.L("%Timestamp%-sent");
	        gml.h ();
        }

        public string I()
        {
            return gli;
        }
        public void q(string value)
        {
            gli = value;
        }

        public string w()
        {
            return glj;
        }
        public void D(string value)
        {
            glj = value;
        }

        public string c()
        {
            return glk;
        }
        public void f(string value)
        {
            glk = value;
        }

        public int J()
        {
		    return glx;
        }
        /// <summary>
        /// Only 0 and 1 are accepted. BuildRequestStream treats J() == 1 as "compress", and
        /// ApplyProfiles sets 1 when the partner profile asks for it.
        /// </summary>
        public void n(int value)
        {
		    if (value != 0 && value != 1)
			    throw new RBi(511, "Unsupported compression format.");

		    glx = value;
        }

        public iBA g()
        {
		    return glg;
        }
        public void c(iBA value)
        {
		    glg = value;
        }

        /// <summary>
        /// An empty value returned here turns encryption off in BuildRequestStream even when
        /// recipient certificates are loaded, since encrypt needs both Iu().T() &gt; 0 and a
        /// non-empty v().
        /// </summary>
        public string v()
        {
		    return gml.w();
        }
        public void a(string value)
        {
		    gml.p(value);
        }

        public string M()
        {
            return glu.s();
        }
        public String e()
        {
            return glu.n();
        }
        public void e(string value)
        {
            glu.R(value); 
        }

        public string s()
        {
		    return logOptions;
        }
        public void s(string value)
        {
		    logOptions = value;
        }

        /// <summary>
        /// Matching is an ordinal substring search on logOptions. Its default is "all" (gln), which
        /// enables every token. For example, logOptions "status,errors" makes Y(glp) true and
        /// Y(glq) false. QZ lowercases the stored value, so the lowercase tokens in gln..glr match
        /// whatever case the caller used.
        /// </summary>
        protected internal bool Y(string value)
        {
		    return (logOptions.IndexOf(iHB.gln, StringComparison.Ordinal) != -1 || !(logOptions.IndexOf(value, StringComparison.Ordinal) == -1));
        }

        public string h()
        {
		    return glv;
        }
        /// <summary>
        /// glv is cleared first, so an empty argument turns the stored async-MDN data off. Any
        /// exception raised by the RBz calls surfaces as RBi 614. A non-empty glv makes
        /// BuildRequestStream save verification data when gll is also set, and makes wu and wJ load
        /// it back.
        /// </summary>
        public void B(string value)
        {
		    glv = "";
		    if (value.Equals(""))
		        return;

		    try
		    {
			    glv = new RBz(value).bb();
			    // The RBz.e_ character is appended only when it is missing, so repeated calls with
			    // the same directory do not stack it.
			    if(!glv.EndsWith(RBz.e_.ToString(), StringComparison.Ordinal)) 
			        glv += RBz.e_.ToString();
			    if (!(new RBz(glv)).w()) (new RBz(glv)).bS();
		    }
		    catch (Exception e)
		    {
			    throw new RBi(614, RBi.U(e));
		    }
        }

        public string K()
        {
		    return gll;
        }
        public void p(string value)
        {
		    gll = value;
        }

        public string o()
        {
		    return N;
        }
	    /// <summary>
	    /// Bare algorithm names are expanded into a full Disposition-Notification-Options value,
	    /// matched case-insensitively. For example, "SHA-384" becomes the string ending
	    /// "signed-receipt-micalg=optional, sha-384". Anything else, including "sha256" without the
	    /// dash, is stored as given.
	    /// </summary>
	    public void J(string value)
        {
		    if (value.ToLower(CultureInfo.InvariantCulture).Equals("sha1") || value.ToLower(CultureInfo.InvariantCulture).Equals("sha-1"))
			    value = "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha1";
		    else if (value.ToLower(CultureInfo.InvariantCulture).Equals("md5")) value = "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, md5";
		    else if (value.ToLower(CultureInfo.InvariantCulture).Equals("sha-256")) value = "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha-256";
		    else if (value.ToLower(CultureInfo.InvariantCulture).Equals("sha-384")) value = "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha-384";
		    else if (value.ToLower(CultureInfo.InvariantCulture).Equals("sha-512")) value = "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha-512";
		    else if (value.ToLower(CultureInfo.InvariantCulture).Equals("sha-224")) value = "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha-224";

		    N = value;
        }

	    public string R()
        {
		    return P;
        }
        public void I(string value)
        {
		    P = value;
        }

	    public virtual string IP()
        {
		    return gmc;
        }
        /// <summary>
        /// gme is true only when the caller supplies a complete id. Ids that are generated or
        /// renewed here leave it false.
        /// </summary>
        public void z(string value)
        {
            gme = false;
		    // An empty value keeps the current id's tail from its '@' and replaces the part before
		    // it through RenewMessageId.
		    if (value.Equals(""))
		    {
			    this.RenewMessageId ();
			    return;
		    }

		    // A value starting with '@' is treated as a host-part request. The text returned by
		    // RHz.IM(value, 1) has every character in badChar replaced by '_', is stored after
		    // "x@", and then gets a fresh local part from RenewMessageId. For example, dots,
		    // colons and spaces all become '_'.
		    if (value.StartsWith("@", StringComparison.Ordinal))
		    {
			    value = RHz.IM (value, 1);
			    char[] badChar = {'"', '(', ')', '<', '>', '[', ']', ':', ';', '@', ',', '.', ' ', '\t', '\r', '\n'};
			    for (int i = 0; i < badChar.Length; i++)
			    {
				    value = value.Replace (badChar[i], '_');
			    }

			    gmc = "x@" + value;
			    this.RenewMessageId ();
			    return;
		    }

		    gmc = value;
		    gme = true;
        }

	    /// <summary>
	    /// Each token split off by RCk sets micAlgorithm from its suffix and glf from the text
	    /// before it. The codes are 1 sha1/sha-1, 2 md5, 3 sha-224, 4 sha-256, 5 sha-384 and 6
	    /// sha-512, the same mapping II, ResolveMicAlgorithm and CheckDisposition use. If several
	    /// tokens are present, the last one wins. The suffix test is ordinal and case-sensitive, so
	    /// ", SHA1" is rejected with 524. An empty value clears glf, which makes a later MIC check
	    /// fail with 524.
	    /// </summary>
	    public void Oq(string value)
        {
		    if (value.Equals("")) 
		    {
			    glf = null;
		    }
		    else 
		    {
			    RCk st = new RCk(value, RHH.d);
			    while (st.e())
			    {
				    string hashInf = st.v();

				    if (hashInf.EndsWith(", sha1", StringComparison.Ordinal))
				    {
					    this.micAlgorithm = 1;
					    glf = RHz.Ho(RHz.Nv(hashInf, 0, hashInf.ToLower(CultureInfo.InvariantCulture).IndexOf(", sha1", StringComparison.Ordinal)));
				    }
				    else if (hashInf.EndsWith(", sha-1", StringComparison.Ordinal))
				    {
					    this.micAlgorithm = 1;
					    glf = RHz.Ho(RHz.Nv(hashInf, 0, hashInf.ToLower(CultureInfo.InvariantCulture).IndexOf(", sha-1", StringComparison.Ordinal)));
				    }
				    else if (hashInf.EndsWith(", md5", StringComparison.Ordinal))
				    {
					    this.micAlgorithm = 2;
					    glf = RHz.Ho(RHz.Nv(hashInf, 0, hashInf.ToLower(CultureInfo.InvariantCulture).IndexOf(", md5", StringComparison.Ordinal)));
				    }
				    else if (hashInf.EndsWith(", sha-256", StringComparison.Ordinal))
				    {
					    this.micAlgorithm = 4;
					    glf = RHz.Ho(RHz.Nv(hashInf, 0, hashInf.ToLower(CultureInfo.InvariantCulture).IndexOf(", sha-256", StringComparison.Ordinal)));
				    }
				    else if (hashInf.EndsWith(", sha-384", StringComparison.Ordinal))
				    {
					    this.micAlgorithm = 5;
					    glf = RHz.Ho(RHz.Nv(hashInf, 0, hashInf.ToLower(CultureInfo.InvariantCulture).IndexOf(", sha-384", StringComparison.Ordinal)));
				    }
				    else if (hashInf.EndsWith(", sha-512", StringComparison.Ordinal))
				    {
					    this.micAlgorithm = 6;
					    glf = RHz.Ho(RHz.Nv(hashInf, 0, hashInf.ToLower(CultureInfo.InvariantCulture).IndexOf(", sha-512", StringComparison.Ordinal)));
				    }
				    else if (hashInf.EndsWith(", sha-224", StringComparison.Ordinal))
				    {
					    this.micAlgorithm = 3;
					    glf = RHz.Ho(RHz.Nv(hashInf, 0, hashInf.ToLower(CultureInfo.InvariantCulture).IndexOf(", sha-224", StringComparison.Ordinal)));
				    }
				    else
				    {
					    string err = "Unrecognized or absent hashing algorithm name in MIC value " + hashInf;
					    throw new RBi(524, err);
				    }
			    }
		    }
        }
        /// <summary>
        /// Reverses Oq: RHz.HB(glf) followed by ", &lt;algorithm&gt;\r\n". When micAlgorithm is 0,
        /// no algorithm suffix is added. The result is empty while glf is null. wt stores this text
        /// in the .info file, and Oq reads it back on restart.
        /// </summary>
        public string II()
        {
		    string mic = "";
		    if (glf != null)
		    {
			    mic += RHz.HB(glf);
			    if (micAlgorithm == 2)
				    mic += ", md5\r\n";
			    else if (micAlgorithm == 1)
				    mic += ", sha1\r\n";
			    else if (micAlgorithm == 4)
				    mic += ", sha-256\r\n";
			    else if (micAlgorithm == 5)
				    mic += ", sha-384\r\n";
			    else if (micAlgorithm == 6)
				    mic += ", sha-512\r\n";
			    else if (micAlgorithm == 3)
				    mic += ", sha-224\r\n";
		    }
		    return mic;
        }

        /// <summary>
        /// Setting ReceiptSignerCertType to 1 routes this getter and setter to
        /// alternateReceiptSignerCert instead of glz. VerifyReceipt offers both to the signature
        /// check regardless of which one is selected.
        /// </summary>
        public iTs Iw()
        {
		    if (receiptSignerCertType == 1)
			    return alternateReceiptSignerCert;
		    return glz;
        }
        public void OD(iTs value)
        {
		    if (receiptSignerCertType == 1)
			    alternateReceiptSignerCert = value;
		    else
			    glz = value;
        }

        /// <summary>
        /// With SSLAcceptServerCertType 1 the certificate is kept in dfq; any other value passes it
        /// to the inherited Jy and sH.
        /// </summary>
        public void Of(iTs value)
        {
		    if (sslAcceptServerCertType == 1)
			    dfq = value;
		    else
			    Jy(value);
        }
        public iTs Ic()
        {
		    if (sslAcceptServerCertType == 1)
			    return dfq;
		    return sH();
        }

        /// <summary>
        /// glm is an empty iCC returned until On or a completed post sets r.
        /// </summary>
        public iCC Ix()
        {
		    if (r != null)
			    return r;
		    return glm;
        }
        /// <summary>
        /// The MDN travels in the opposite direction to the request. Its AS2-From header (JJ)
        /// therefore fills glj, the value wP later sends as AS2-To, and its AS2-To header (JF)
        /// fills gli. qG removes any quoting the sender applied.
        /// </summary>
        public void On(iCC value)
        {
		    r = value;

		    try
		    {
			    RCi minhdrs = new RCi();
			    ifT.U(minhdrs, r.Y());
			    glj = qG(ROG.T(minhdrs, JJ));
			    gli = qG(ROG.T(minhdrs, JF));

			    // The InSitu lookup runs only when an InSitu-MyId has been set, and must come
			    // after glj and gli are filled because wg passes them to iHQ.Y.
			    if (Jd != null && Jd.Length > 0)
			    {
				    PrepareInSitu ();
                }
			
			    // gmc is replaced by the original message id from the MDN, which CheckDisposition
			    // later compares against Original-Message-ID. L is its hashed log name when
			    // HashLogNames is on.
			    gmc = r.T();
			    if (hashLogNames) //Hash MessageId
				    L = qB(gmc);
		    }
		    catch (Exception e)
		    {
			    // Any parse failure is logged according to LogOptions, with the raw MDN written to
			    // .mdn. It is then reported as RBi 611, and the original exception text survives
			    // only in the logs.
			    if (!glu.L() && !glu.Y())
				    glu.c();

			    string err = "Could not parse incoming message as an MDN: " + RBi.U(e);

			    if (Y(iHB.glo))
				    glu.I(".log", err);
			    if (Y(iHB.glp))
				    glu.I(".err", err);
			    if (Y(iHB.glq))
			    {
				    glu.U(".mdn", RHz.Hf(r.Y() + RHH.d));
				    glu.U(".mdn", r.X());
			    }

			    string exc = "Message was not a valid " +
			                 "Message Disposition Notification.";
			    throw new RBi(611, exc);
		    }

		    // Parsing can succeed yet yield no id. That case is logged the same way and also
		    // raises 611, so r is left set but unusable for verification.
		    if (gmc == null || gmc.Equals(""))
		    {
			    const string err = "Could not parse Message Id in MDN.";
			    if (!glu.L() && !glu.Y())
				    glu.c();
			    if (Y(iHB.glo))
				    glu.I(".log", err);
			    if (Y(iHB.glp))
				    glu.I(".err", err);
			    if (Y(iHB.glq))
			    {
				    glu.U(".mdn", RHz.Hf(r.Y() + RHH.d));
				    glu.U(".mdn", r.X());
			    }

			    string excep = "Was not able to find a MessageId.";
			    throw new RBi(611, excep);
		    }
        }

        public RCi Iu()
        {
		    return gml.p();
        }

        public string IJ()
        {
		    return glt;
        }
        /// <summary>
        /// Rim.e normalizes the name, and any RBi it throws becomes 601. A non-empty result is also
        /// fed to J, so setting the signature algorithm rewrites N to request a receipt MIC in the
        /// same hash. For example, "sha-256" gives the full sha-256 options string.
        /// </summary>
        public void Oc(string value)
        {
		    try
		    {
                glt = Rim.e(value);
		    }
		    catch (RBi)
		    {
			    throw new RBi(601, "Unsupported signature algorithm.");
		    }

		    if (glt.Length > 0)
			    J (glt);
        }

        public iTs Ig()
        {
		    return gml.B();
        }

        public iTs Iy()
        {
		    return gml.Y();
        }
        /// <summary>
        /// Null is allowed and clears the signer. A certificate whose xl() is false is rejected
        /// with ROY.x before gml sees it.
        /// </summary>
        public void Oa(iTs value)
        {
		    if (value != null)
		    {
			    if(!value.xl())
				    throw new RBi(ROY.x, "SigningCert must have a private key.");
		    }

		    gml.Y(value);
        }
        public void Oe(iTs value)
        {
		    if (value != null)
		    {
			    if(!value.xl())
				    throw new RBi(ROY.x, "RolloverSigningCert must have a private key.");
		    }

		    gml.c(value);
        }

        public bool IA()
        {
		    return acceptAnySignerCert;
        }
        public void Os(bool value)
        {
		    acceptAnySignerCert = value;
        }

        public bool Iv()
        {
		    return gml.hB();
        }
        public void OY(bool value)
        {
		    gml.TH(value);
        }

        public bool IF()
        {
		    return gml.q();
        }
        public void OB(bool value)
        {
		    gml.TE(value);
        }

        public string IQ()
        {
		    return Z;
        }
        public void Op(string value)
        {
		    Z = value;
        }

        public RCi IM()
        {
		    return attachments;
        }

        public RCi It()
        {
		    return cemInfo.s();
        }
        public void OJ(RCi value)
        {
		    attachments = value;
        }

        public string Ie()
        {
		    return etag;
        }
        public void OI(string value)
        {
		    etag = value;
        }

        public string Is()
        {
		    return glw;
        }
        public void Oz(string value)
        {
		    glw = value;
        }

        public string Ih()
        {
		    return glu.w();
        }
        public void qu(string value)
        {
		    glu.L(value);
        }

        public bool IN()
        {
		    return normalizeMic;
        }
        public void qO(bool value)
        {
		    normalizeMic = value;
        }

        public void qq(string value)
        {
		    rsaHashAlgorithm = value;
        }
        public string Il()
        {
		    return rsaHashAlgorithm;
        }

        public string Id()
        {
            return mgf1HashAlgorithm;
        }
	    public void qH(string value)
        {
            mgf1HashAlgorithm = value;
        }
        public void qW(string value)
        {
            oaepParams = value;
        }

        public string Ib()
        {
		    return oaepParams;
        }
        /// <summary>
        /// The profile is parsed once only to learn which side it describes. v() == "self" fills
        /// selfProfile, and anything else fills partnerProfile. ApplyProfiles then does nothing
        /// until both slots are non-empty.
        /// </summary>
        public void qD(string value)
        {
		    iHA _apos = new iHA(null, this);
		    _apos.@or(value);

		    if (_apos.v().Equals("self"))
			    selfProfile = value;
		    else
			    partnerProfile = value;

		    ApplyProfiles ();
        }

        /// <summary>
        /// Two independent RHz.I values joined by '@' form the local part and the tail.
        /// </summary>
        private void GenerateMessageId()
        {
	        string n = RHz.I ();
	        string h = RHz.I ();

	        gmc = n + "@" + h;
	        gme = false;
        }
        /// <summary>
        /// Keeps the tail that RHz.IM returns from the '@' index and prepends a fresh RHz.I value.
        /// Any exception, for example from a null gmc, falls back to a completely new id.
        /// </summary>
        private void RenewMessageId()
        {
	        try
	        {
		        string n = RHz.I ();
		        gmc = n + RHz.IM (gmc, gmc.IndexOf ('@'));
		        gme = false;
	        }
	        catch (Exception)
	        {
		        GenerateMessageId ();
	        }
        }

        /// <summary>
        /// These overrides forward each transport event to listener unchanged when one was supplied
        /// to the constructor.
        /// </summary>
        public override void mj(int errorCode, string description)
        {
		    if (listener != null)
			    listener.Cl(errorCode, description);
        }

        public override void mZ(int errorCode, string description)
        {
		    if (listener != null)
			    listener.CC(errorCode, description);
        }

        public override void FG(int statusCode, string description)
        {
		    if (listener != null)
			    listener.CF(statusCode, description);
        }

        public override void FV(string field, string value)
        {
		    if (listener != null)
			    listener.Ct(field, value);
        }

        public override void CE(int bytesTransferred)
        {
		    if (listener != null)
			    listener.O(bytesTransferred);
        }

        public override void Cr(int bytesTransferred)
        {
		    if (listener != null)
			    listener.r(bytesTransferred);
        }

        public override void CA(int direction, long bytesTransferred, int percentDone, byte[] textB)
        {
		    if (listener != null)
			    listener.A(direction, bytesTransferred, percentDone, textB);
        }

        public virtual void kt(string type, byte[] textB)
        {
		    if (listener != null)
			    listener.CW(type, textB);
        }

        /// <summary>
        /// The extra SSL line is written only when the inherited cjn equals the literal "RBR" and
        /// status logging is on. The text from "Negotiated SSL parameters" onward is framed by
        /// RHH.d and appended to .log.
        /// </summary>
        public override void t(string str)
        {
		    base.t (str);

		    if (cjn != null && "RBR".Equals(cjn) && Y(iHB.glo))
		    {
			    if (str.Contains("Negotiated SSL parameters"))
			    {
				    int index = str.IndexOf("Negotiated SSL parameters", StringComparison.Ordinal);
				    str = RHz.IM(str, index);
				    glu.I(".log", ("" + RHH.d) + str + RHH.d);
			    }
		    }
        }

        /// <summary>
        /// These members take no action here.
        /// </summary>
        public void AQ(string bc, string c, bool b, bool conflict, bool str)
        {
        }


        public void AA(string scheme, string host, string port, string file)
        {
        }


        public void AN(string startLine, string headers, string responseBody, byte[] responseBodyB)
        {
        }

	    /// <summary>
	    /// gnb is created by PostStream, so during a post every block handed to the base class is
	    /// also kept, plus BK() when floze is set. e later writes that copy into InSitu files.
	    /// </summary>
	    public override void GW(byte[] b, bool floze)
        {
		    if (gnb != null)
		    {
			    gnb.U(b);

			    if (floze)
				    gnb.U(BK());
		    }

            base.GW (b, floze);
        }

        /// <summary>
        /// gna exists only while an InSitu test (gnc) is active, so the copy here happens only
        /// then.
        /// </summary>
        public override void Gy(int direction, byte[] textB)
        {
		    if (gna != null)
			    gna.U(textB);

		    base.Gy (direction, textB);
        }

        /// <summary>
        /// Returns the position of the first custom header whose name satisfies RHz.It against
        /// value, or -1. That position indexes headerValues, which R keeps parallel to headerNames.
        /// </summary>
        public int qf(string value)
        {
		    for (int i = 0; i < headerNames.T(); i++)
		    {
			    if (RHz.It (value, (string)headerNames.v(i)))
				    return i;
		    }

		    return -1;
        }

	    private bool IsReservedHeader(string name)
	    {
		    for (int i = 0; i < reservedHeaders.Length; i++)
		    {
			    if (RHz.It (name, reservedHeaders[i]))
			        return true;
		    }

		    return false;
	    }

	    /// <summary>
	    /// Both profiles are parsed before any setting changes, and nothing happens unless both are
	    /// set. The order of the steps matters: P is filled from the partner's MDN request before
	    /// the block that reads P, and certificates are assigned before the encryption and signing
	    /// checks that need them. Each missing piece raises RBi 618 partway through, so settings
	    /// applied earlier in the method stay in place.
	    /// </summary>
	    private void ApplyProfiles()
	    {
		    iHA apos = new iHA(null, this);

		    iHA apos2 = new iHA(null, this);

		    if (selfProfile.Equals("") || partnerProfile.Equals(""))
		        return;

		    apos.@or(selfProfile);
		    apos2.@or(partnerProfile);

		    // The self profile's id becomes gli, our AS2-From. The partner profile's id becomes
		    // glj, sent as AS2-To.
		    if (apos.aP() != null)
		        q(apos.aP());

		    if (apos2.aP() != null)
		        D(apos2.aP());

		    if (apos.ad() != null)
		    {
                if (apos.tn() == null)
                {
                    string exc = "SSL cert specified, but SSL cert password omitted.";
                    throw new RBi(618, exc);
                }

                Pj(apos.ad());
		    }

		    iTs iTSObj;
		    // A "Sent" folder under the partner's path is set as the log location through
		    // e(string). Any failure here is ignored, so logging keeps its previous location.
		    if (apos2.R() != null)
		    {
			    try
			    {
				    RBz temp = new RBz(apos2.R(), "Sent");
				    if (!temp.w())
					    temp.bS();

				    if (temp.w() && temp.bp())
					    e(temp.bb());
			    }
			    catch (Exception)
			    {
			    }
		    }

		    // When the partner profile asks for an MDN, P is set to the self address from tq(), or
		    // to the literal fallback when that is empty.
		    if (apos2.aL())
		    {
			    if (apos.tq() != null && !apos.tq().Equals(""))
				    I(apos.tq());
			    else
				    I("request-mdn@none.org");
		    }

		    if (!P.Equals(""))
		    {
			    // If apos2.aC() is false, N is emptied. wP then sends no
			    // Disposition-Notification-Options, and VerifyReceipt finds no
			    // "signed-receipt-protocol", so it does not demand a signed receipt.
			    if (!apos2.aC())
				    N = "";

			    // If apos2.aq() is false, gll is filled from the self profile's tB(). A non-empty
			    // gll makes the receipt asynchronous, so PostStream does not demand an MDN in the
			    // HTTP reply.
			    if (!apos2.aq())
			    {
                    if (apos.tB() == null)
                    {
                        string exc = "Async MDN requested, but url for Async MDN not specified.";
                        throw new RBi(618, exc);
                    }
				    p(apos.tB());
			    }
		    }

		    // The partner's certificate replaces the whole recipient list, so only this
		    // certificate is used for encryption.
		    iTSObj = apos2.at();
		    if (iTSObj != null)
		    {
			    gml.p().Clear();
			    gml.p().Add(iTSObj);
		    }

		    if (apos2.ak())
		    {
			    if (iTSObj == null)
			    {
                    string exc = "Encryption preferred, but partner's encryption cert not specified.";
				    throw new RBi(618, exc);
			    }

			    // Encryption uses "3DES" when the partner profile asks for it. Otherwise the
			    // algorithm is blanked, which switches encryption off in BuildRequestStream.
			    a("3DES");
		    }
		    else
			    a("");

		    // The receipt signer is taken from the partner's aa() certificate, or else its at()
		    // certificate.
		    if (apos2.aC())
		    {
			    iTs apo;
			    apo = apos2.aa();
			    if (apo != null)
				    OD(apo);
			    else if (iTSObj != null)
				    OD(iTSObj);
			    else
			    {
				    string exc = "Requesting signed MDN, but partner's signing cert unknown.";
				    throw new RBi(618, exc);
			    }
		    }

		    // Signing goes through Oa, so a certificate without a private key fails there with
		    // ROY.x rather than with 618.
		    if (apos2.aS())
		    {
			    iTs apo;
			    apo = apos.aa();
			    iTs apo2 = apos.at();
			    if (apo != null)
				    Oa(apo);
			    else if (apo2 != null)
				    Oa(apo2);
			    else
			    {
				    string exc = "Preference to sign outgoing data, but neither signing nor encryption cert" + 
				                 "(is also used for signing if a separate signing cert is not configured) is specified.";
				    throw new RBi(618, exc);
			    }
		    }

		    if (apos2.ad() != null)
			    Of(apos2.ad());

		    if (apos2.ae())
			    n(1);

		    if (apos2.tR() != null)
			    jV(apos2.tR());

		    if (apos2.tL() != null)
			    B(apos2.tL());
	    }

	    /// <summary>
	    /// These four headers are reserved, so wP skips them. Values set for them through R are
	    /// applied here through the dedicated inherited setters instead.
	    /// </summary>
	    private void ApplyCustomRequestHeaders()
	    {
		    int num;

		    num = qf("Accept");
		    if (num != -1)
			    Ec((String)headerValues.v(num));

		    num = qf("From");
		    if (num != -1)
			    EK((String)headerValues.v(num));

		    num = qf("Referer");
		    if (num != -1)
			    Eh((String)headerValues.v(num));

		    num = qf("Pragma");
		    if (num != -1)
			    EU((String)headerValues.v(num));
	    }

        /// <summary>
        /// Builds the header block stored in Jc. The AS2 headers are written only when JF, the
        /// AS2-To header name, is non-empty. A custom "Date" overrides wx(). The receipt options
        /// and delivery URL follow only when P is set. Custom headers that are not reserved come
        /// last, in the order R added them.
        /// </summary>
        public string wP()
        {
		    string httphdrs = "";

		    if (!JF.Equals(""))
		    {
			    // qe quotes ids that contain a space, backslash or quote. For example, an id My Co
			    // is sent as "My Co".
			    httphdrs += ROG.g(JF, qe (glj));
			    httphdrs += ROG.g(JJ, qe (gli));
			    httphdrs += ROG.g(JV, glk);
			    httphdrs += ROG.g(JT, Ja);
			    int num = qf("Date");
			    if (num == -1)
				    httphdrs += ROG.g("Date", wx ());
			    else
				    httphdrs += ROG.g("Date", (string)headerValues.v(num));
			    httphdrs += ROG.g("Subject", Z);
			    httphdrs += ROG.g("Message-Id", "<" + gmc + ">");
		    }

		    httphdrs += ROG.g("Disposition-Notification-To", P);

		    if (!P.Equals(""))
		    {
			    httphdrs += ROG.g("Disposition-Notification-Options", N);
			    httphdrs += ROG.g("Receipt-delivery-option", gll);
		    }

		    for (int i = 0; i < headerNames.T(); i++)
		    {
			    if (!IsReservedHeader ((String)headerNames.v(i)))
				    httphdrs += ROG.g((String)headerNames.v(i), (string)headerValues.v(i));
		    }

		    return httphdrs;
        }

	    /// <summary>
	    /// An empty glt defaults to the first hash named in N, then everything is lowercased. With
	    /// the default N, "sha-256" appears before "sha1", so glt becomes "sha-256".
	    /// </summary>
	    private void ResolveSignatureAlgorithm()
	    {
		    if (glt.Equals(""))
			    glt = D (N, "sha-256");
		    glt = glt.ToLower (CultureInfo.InvariantCulture);
	    }

	    /// <summary>
	    /// Returns the algorithm whose name occurs earliest in the lowercased options; dashed and
	    /// undashed spellings count the same. For example, "micalg=optional, sha1, md5" yields
	    /// "sha1". When no name occurs, strBegin stays Int32.MaxValue, no branch matches, and
	    /// defaultVal is returned, as it is for null or empty options.
	    /// </summary>
	    public static string D(string options, string defaultVal)
	    {
		    if (options == null || options.Length <= 0) 
			    return defaultVal;
		    options = options.ToLower(CultureInfo.InvariantCulture);
		    int si = options.IndexOf ("sha1", StringComparison.Ordinal);
		    // "sha-1" is searched only when "sha1" is absent, and it uses the same si slot.
		    if (si < 0)
			    si = options.IndexOf ("sha-1", StringComparison.Ordinal);
		    int mi = options.IndexOf ("md5", StringComparison.Ordinal);
		    int shai = options.IndexOf ("sha-256", StringComparison.Ordinal);
		    if (shai == -1)
			    shai = options.IndexOf ("sha256", StringComparison.Ordinal);
		    int sha3i = options.IndexOf ("sha-384", StringComparison.Ordinal);
		    if (sha3i == -1)
			    sha3i = options.IndexOf ("sha384", StringComparison.Ordinal);

		    int sh5i = options.IndexOf ("sha-512", StringComparison.Ordinal);
		    if (sh5i == -1)
			    sh5i = options.IndexOf ("sha512", StringComparison.Ordinal);

		    int sh224i = options.IndexOf ("sha-224", StringComparison.Ordinal);
		    if (sh224i == -1)
			    sh224i = options.IndexOf ("sha224", StringComparison.Ordinal);

		    int strBegin = si; 
		    if (strBegin == -1)	strBegin = Int32.MaxValue;	
		    if (mi != -1) strBegin = Math.Min (strBegin, mi);

		    if (shai != -1) strBegin = Math.Min (strBegin, shai);
			
		    if (sha3i != -1) strBegin = Math.Min (strBegin, sha3i);
			
		    if (sh5i != -1) strBegin = Math.Min (strBegin, sh5i);

		    if (sh224i != -1) strBegin = Math.Min (strBegin, sh224i);

		    if (strBegin == -1) return defaultVal;
		    else if (strBegin == si)
		    {
			    return "sha1";
		    }
		    else if (strBegin == mi)
		    {
			    return "md5";
		    }
		    else if (strBegin == shai)
		    {
			    return "sha-256";
		    }

		    else if (strBegin == sha3i)
		    {
			    return "sha-384";
		    }
		    else if (strBegin == sh5i)
		    {
			    return "sha-512";
		    }
		    else if (strBegin == sh224i)
		    {
			    return "sha-224";
		    }
		    return defaultVal;
	    }

	    /// <summary>
	    /// micAlgorithm stays 0 unless a signing certificate is set or both P and N are non-empty.
	    /// A glt outside the six known names also leaves it 0. This code is passed to gml.o and
	    /// checked again in CheckDisposition.
	    /// </summary>
	    private void ResolveMicAlgorithm()
	    {
		    this.micAlgorithm = 0;		//if MessageIntegrityChecking is not turned on

		    if (Ig() != null || (!P.Equals("") && !N.Equals("")))
		    {
			    string d = glt.ToLower (CultureInfo.InvariantCulture);
			    if (d.Equals ("sha1"))
				    this.micAlgorithm = 1;
			    else if (d.Equals ("md5"))
				    this.micAlgorithm = 2;
			    else if (d.Equals ("sha-256"))
				    this.micAlgorithm = 4;
			    else if (d.Equals ("sha-384"))
				    this.micAlgorithm = 5;
			    else if (d.Equals ("sha-512"))
				    this.micAlgorithm = 6;
			    else if (d.Equals ("sha-224"))
				    this.micAlgorithm = 3;
		    }
	    }

	    internal static string wc()
	    {
		    var line = "";
		    line = line + "---" + "TIMESTAMP" + " " + iGj.f ("") + " [" + RBH.B () + "]---" + "\r\n";
		    return line;
	    }

	    /// <summary>
	    /// The "r" format gives the RFC 1123 date form in UTC with invariant culture, which is the
	    /// form the Date header needs.
	    /// </summary>
	    internal static string wx()
	    {
		    return DateTime.UtcNow.ToString ("r", DateTimeFormatInfo.InvariantInfo);
	    }

	    /// <summary>
	    /// Checks the Disposition parsed from r.D(). Failure forms are tested before success:
	    /// "failed/" gives 600–602, "processed/error" gives 611–615, "processed/failure" gives 602,
	    /// and a Disposition without "processed" at all gives 611. Only a disposition that passes
	    /// all of these gets the MIC, message id and warning checks.
	    /// </summary>
	    private void CheckDisposition(bool verifyMic, bool verifyMessageId)
	    {
		    RCi rfc822msghdrs = new RCi();
		    ifT.U(rfc822msghdrs, r.D());

		    string dispstr = ROG.T(rfc822msghdrs, "Disposition");
		    r.n(dispstr);
		    string dispos = dispstr.ToLower(CultureInfo.InvariantCulture);

		    int errstr = dispos.IndexOf("failed/", StringComparison.Ordinal);
		    if (errstr != -1)
		    {
			    // errstr + 7 skips the seven characters of "failed/", so errf starts with the
			    // failure text itself.
			    string errf = RHz.IM(dispstr, errstr + 7);

			    if (RHz.It(errf, "Failure: unsupported format"))
				    throw new RBi(600, "MDN Error: Unsupported signing protocol");
			    if (RHz.It(errf, "Failure: unsupported MIC-algorithms"))
				    throw new RBi(601, "MDN Error: Unsupported MIC algorithms");

			    throw new RBi(602, "MDN Error: " + errf);
		    }

		    int err = dispstr.ToLower(CultureInfo.InvariantCulture).IndexOf("processed/error", StringComparison.Ordinal);
		    if (err != -1)
		    {
			    // err + 10 skips the ten characters of "processed/", so errf begins at "error…",
			    // which is then compared with the known error phrases.
			    string errf = RHz.IM(dispstr, err + 10);

			    if (RHz.It(errf, "Error: decryption-failed"))
				    throw new RBi(611, "MDN Error: Decryption failed.");
			    if (RHz.It(errf, "Error: authentication-failed"))
				    throw new RBi(612, "MDN Error: Authentication failed.");
			    if (RHz.It(errf, "Error: integrity-check-failed"))
				    throw new RBi(613, "MDN Error: Could not verify content integrity.");
			    if (RHz.It(errf, "Error: unexpected-processing-error"))
				    throw new RBi(614, "MDN Error: Unexpected processing error.");

			    throw new RBi(615, "MDN Error: " + errf);
		    }

		    int errf2 = dispstr.ToLower(CultureInfo.InvariantCulture).IndexOf("processed/failure", StringComparison.Ordinal);
		    if (errf2 != -1)
		    {
			    string error = RHz.IM(dispstr, errf2 + 10);
			    throw new RBi(602, "MDN Error: " + error);
		    }

		    if (dispstr.ToLower(CultureInfo.InvariantCulture).IndexOf("processed", StringComparison.Ordinal) == -1)
		    {
			    throw new RBi(611, "Unable to parse MDN. Disposition: " + dispstr);
		    }

		    if (verifyMic)
		    {
			    string mic = ROG.T(rfc822msghdrs, "Received-Content-MIC");
			    if (mic.Equals(""))
				    throw new RBi(521, "A Message Integrity Check was " +
				                       "requested, but not provided in the MDN.");
			    // The MIC field is split at its first comma. For example, "abc=, sha-256" gives
			    // receivedmic "abc=" and algorithm "sha-256".
			    int delimiter = mic.IndexOf(',');
			    if (delimiter == -1)
				    throw new RBi(523, "Unable to parse Message Integrity Check.");
			    string algorithm = RHz.IM(mic, delimiter + 1).Trim();
			    algorithm = algorithm.ToLower(CultureInfo.InvariantCulture);
			    string receivedmic = RHz.Nv(mic, 0, delimiter).Trim();
			    string ourmic = "<not calculated for this algorithm>";

			    // An eight-character "sha2_" name is rewritten to the dashed form. For example,
			    // "sha2_256" becomes "sha-256".
			    if (algorithm.Length == 8 && algorithm.StartsWith("sha2_", StringComparison.Ordinal))
			    {
				    algorithm = algorithm.Replace("sha2_", "sha-");
			    }

			    if (RHz.It(algorithm, "sha1") || RHz.It(algorithm, "sha-1"))
			    {
				    // Each branch requires that this instance computed a MIC (glf) with the same
				    // algorithm code. Otherwise the receipt's algorithm does not match what was
				    // requested, and 524 is raised before any comparison.
				    if (this.glf == null || this.micAlgorithm != 1)
					    throw new RBi(524, "Unexpected SHA1 hashing algorithm used. (Check MDNOptions.)");
				    ourmic = RHz.HB(glf);
			    }
			    else if (RHz.It(algorithm, "md5"))
			    {
				    if (this.glf == null || this.micAlgorithm != 2)
					    throw new RBi(524, "Unexpected MD5 hashing algorithm used. (Check MDNOptions.)");
				    ourmic = RHz.HB(glf);
			    }
				else if (RHz.It(algorithm, "sha-256") || RHz.It(algorithm, "sha256"))
			    {
				    if (this.glf == null || this.micAlgorithm != 4)
					    throw new RBi(524, "Unexpected SHA-256 hashing algorithm used. (Check MDNOptions.)");
				    ourmic = RHz.HB(glf);
			    }
			    else if (RHz.It(algorithm, "sha-384") || RHz.It(algorithm, "sha384"))
			    {
				    if (this.glf == null || this.micAlgorithm != 5)
					    throw new RBi(524, "Unexpected SHA-384 hashing algorithm used. (Check MDNOptions.)");
				    ourmic = RHz.HB(glf);
			    }
			    else if (RHz.It(algorithm, "sha-512") || RHz.It(algorithm, "sha512"))
			    {
				    if (this.glf == null || this.micAlgorithm != 6)
					    throw new RBi(524, "Unexpected SHA-512 hashing algorithm used. (Check MDNOptions.)");
				    ourmic = RHz.HB(glf);
			    }
			    else if (RHz.It(algorithm, "sha-224") || RHz.It(algorithm, "sha224"))
			    {
				    if (this.glf == null || this.micAlgorithm != 3)
					    throw new RBi(524, "Unexpected SHA-224 hashing algorithm used. (Check MDNOptions.)");
				    ourmic = RHz.HB(glf);
			    }

			    else
				    throw new RBi(524, "Unsupported " + algorithm + " hashing algorithm used.");

			    // The comparison is an exact, case-sensitive string match of the RHz.HB encoding
			    // against the trimmed value from the receipt.
			    if (!ourmic.Equals(receivedmic))
				    throw new RBi(522, "The Message Integrity Check returned by" +
				                       " the server is incorrect. Expected: " + ourmic +
				                       "; Received : " + receivedmic);
		    }

		    if (verifyMessageId)
		    {
			    // One leading '<' and one trailing '>' are removed before the compare. For
			    // example, "<abc@host>" must equal a gmc of "abc@host".
			    string id = ROG.T(rfc822msghdrs, "Original-Message-ID");
			    if (id.StartsWith("<", StringComparison.Ordinal))
				    id = RHz.IM(id, 1);
			    if (id.EndsWith(">", StringComparison.Ordinal))
				    id = RHz.Nv(id, 0, id.Length - 1);

			    if (!id.Equals(gmc))
				    throw new RBi(522, "The Message ID returned by the " +
				                       "server does not match. Expected: " + gmc +
				                       "; Received: " + id);
		    }

		    // Unless AllowMDNWarnings is set, any "processed/warning" other than
		    // duplicate-document raises 621 or 622, even though the receiver processed the
		    // message.
		    if (!allowMdnWarnings)
		    {
			    int warn = dispstr.ToLower(CultureInfo.InvariantCulture).IndexOf("processed/warning", StringComparison.Ordinal);
			    if (warn != -1)
			    {
				    string warz = RHz.IM(dispstr, warn + 10);
				    if (!RHz.It(warz, "Warning: duplicate-document"))
				    {
					    if (RHz.It(warz, "Warning: authentication-failed, processing continued"))
						    throw new RBi(621, "MDN Warning: Authentication " +
						                       "failed, processing continued by receiver.");

					    throw new RBi(622, "MDN Warning: " + warz);
				    }
			    }
		    }
	    }

        /// <summary>
        /// Reads the whole file in 4096-byte blocks, then splits it at the first RHH.lag. The
        /// separator must come after at least one byte, because a file that starts with it fails
        /// the same way as one that lacks it. The headers and body go to On, which parses and
        /// validates them.
        /// </summary>
        private void LoadMdnFile(string path)
        {
            RCD filetoverify = null;
		    RBV msgContent = new RBV();

		    try
		    {
			    filetoverify = new RCH(path);
			    byte[] buf = new byte[4096];
			    int nread = filetoverify.kP(buf);
			    while (nread > 0)
			    {
				    msgContent.X(buf, 0, nread);
				    nread = filetoverify.kP(buf);
			    }
		    }
		    catch (RBi e)
		    {
			    throw e;
		    }
		    catch (Exception e)
		    {
			    throw new RBi(RHH.X,"Failed to process MDN file ("
					    + RBi.U (e) + ").");
		    }
		    finally
		    {
			    if (filetoverify != null)
			    {
				    try
				    {
					    filetoverify.tG();
					    filetoverify = null;
				    }
				    catch (Exception)
				    {
				    }
			    }
		    }

		    int bodystart = msgContent.z(RHH.lag);

		    if (bodystart > 0)
		    {
			    string headers = RHz.HD (msgContent.f (0, bodystart));
			    byte[] abody = msgContent.fo (bodystart + RHH.lag.Length);
			    On (new iCC(headers, abody, false));
			    return;
		    }

		    throw new RBi(RHH.X,"Cannot find headers separator(CRLFCRLF) of MDN file.");
        }

	    private void VerifyReceipt(bool verify)
	    {
		    VerifyReceipt (verify, false);
	    }

	    /// <summary>
	    /// Errors are collected in verifyException rather than thrown at once, so the InSitu status
	    /// files below are written before the failure propagates. verifyingReceipt is set for that
	    /// period so e writes the MDN itself instead of the request copy.
	    /// </summary>
	    private void VerifyReceipt(bool verify, bool resting)
	    {
		    RBi verifyException = null;
		    verifyingReceipt = verify;

		    if (Y(iHB.glq))
		    {
			    glu.I(".log", iHB.wc());
			    glu.U(".mdn", RHz.Hf(r.Y() + RHH.d));
			    glu.U(".mdn", r.X());
		    }

		    // Verification is required when it is explicitly asked for, or when a synchronous
		    // receipt was requested (P set, gll empty). A signature is required only if N also
		    // mentions signed-receipt-protocol. The MIC is compared only when the receipt is
		    // signed (r.p()), N mentions signed-receipt-micalg, and the call is not a resting one
		    // from wJ.
		    bool needToVerify = verify || (!P.Equals("") && gll.Equals(""));
		    bool verifySignatures = needToVerify && (N.ToLower (CultureInfo.InvariantCulture).IndexOf ("signed-receipt-protocol", StringComparison.Ordinal) != -1);
		    bool verifyMic = !resting && r.p() && verifySignatures && (N.ToLower(CultureInfo.InvariantCulture).IndexOf("signed-receipt-micalg", StringComparison.Ordinal) != -1);

		    if (r.p())
		    {
			    string contenttype = r.g ();
			    if (!RHz.It (contenttype, "application/pkcs7-signature") && !RHz.It (contenttype, "application/x-pkcs7-signature"))
				    throw new RBi(502, "The receipt is signed with an unsupported signature format: " + r.g());
			    try
			    {
				    RPD sv = new RPD(this, ((RHH)this).r, new RCQ(), true);
				    sv.kE (tP ());
				    sv.JA (normalizeMic);
				    sv.J (acceptAnyHashAlgorithm);
				    sv.T(requiredSignatureAlgorithms);
				    RCi ci = new RCi();
				    // Configured receipt signers take priority. Without them, the first recipient
				    // certificate stands in as the expected signer.
				    if (glz != null || alternateReceiptSignerCert != null)
				    {
					    if (glz != null)
						    ci.Add(glz);
					    if (alternateReceiptSignerCert != null)
						    ci.Add(alternateReceiptSignerCert);
				    }
				    else if (gml.p().T() > 0)
					    ci.Add(gml.p().s(0));

				    sv.JO (ci);
				    sv.L (r.Y(), new RCj(r.X()));
				    // With no expected signer configured, a signature that verifies only against
				    // the certificate in the receipt is accepted only when AcceptAnySignerCert is
				    // on. Otherwise it is 532.
				    if (glz == null && alternateReceiptSignerCert == null && sv.sw() == null)
				    {
					    if (!acceptAnySignerCert)
					    {
                            string exc = "Signature could be verified using the " +
                                 "certificate included in the response, but authenticity " +
                                 "could not be established.";
						    verifyException = new RBi(532, exc);
					    }
				    }

				    // The certificate reported by the verifier replaces glz, so it becomes the
				    // configured signer for the next receipt this instance checks.
				    glz = sv.sw();
			    }
			    catch (RBi e)
			    {
                    string exc = "The receipt signature could not be verified: " + e.T();
				    verifyException = new RBi(e, 532, exc);
			    }
		    }
		    else if (verifySignatures)
		    {
                string exc = "The receipt was unsigned, and a signed receipt was expected.";
			    verifyException = new RBi(531, exc);
		    }

		    if (verifyException == null)
		    {
			    // The disposition is checked only if r.D() has content and a receipt was requested
			    // or verification was asked for. An empty r.D() fails with 533 only when
			    // verification was needed.
			    if (r.D().Length > 0)
			    {
				    if (!P.Equals ("") || verify)
				    {
					    try
					    {
						    CheckDisposition (verifyMic, true);
					    }
					    catch (RBi e)
					    {
						    verifyException = e;
					    }
				    }
			    }
			    else if (needToVerify)
			    {
                    string exc = "An MDN was expected in the HTTP reply, but was not returned.";
				    verifyException = new RBi(533, exc);
			    }
		    }

		    Ju = "" + Ju + "[AS2Sender] " + "Doing InSitu? " + (gnc == null) + RHH.d;

		    string msg = (verifyException == null) ? "" : verifyException.T();

		    // The non-short-circuit & evaluates both sides. The InSitu status files get the error
		    // text, or an empty string on success.
		    if (gnc != null & needToVerify)
		    {
			    e(msg, gnc.n.t, true);
			    e(msg, gnc.n.C, true);
			    if (gnc.n.B != null)
				    e(msg, gnc.n.B, false);
		    }

		    if (gnc != null)
		    {
			    if (verify || gll.Equals("") || N.Equals(""))
			    {
				    e(msg, gnc.U, false);
				    Ju = "" + Ju + "[AS2Sender, InSitu] Results of moving file: " + gnd.Gn (gnc);
			    }
		    }

		    verifyingReceipt = false;

		    if (verifyException != null)
			throw verifyException;
	    }

        /// <summary>
        /// Adds the header if its name is new; otherwise it replaces the value in place, keeping
        /// the header's original position in the order wP writes.
        /// </summary>
        public void R(string name,string value)
        {
		    int pos = headerNames.IndexOf (name);
		    if (pos == -1)
		    {
			    headerNames.Add (name);
			    headerValues.Add (value);
		    }
		    else
		    {
			    headerValues.Y (value, pos);
		    }
        }

        /// <summary>
        /// Entry point for verifying an MDN that arrived separately and was loaded into r by On or
        /// the MDNFile setting. It restores the MIC, options and custom data saved at send time,
        /// then runs the full check.
        /// </summary>
        public void wu()
        {
		    if (r == null)
			    throw new RBi(533, "No MDN was specified.");

		    // The saved data is looked up under L, the message id from the MDN, hashed when
		    // HashLogNames is on. That is the same name BuildRequestStream used when it stored the
		    // data through gml.I.
		    if (!glv.Equals(""))
		    {
			    try
			    {
				    L = r.T();
				    if (this.hashLogNames)
					    L = qB(L);

				    RBz temp = new RBz(glv, L);
				    if (temp.w())
				    {
					    iNz minh = new iNz(null, this);

					    minh.fn(true);
					    minh.fk(temp.bb());

					    if (minh.Bc("/AsyncMDNVerificationData/CustomData"))
						    customData = minh.FY();
					    minh.Bj("/AsyncMDNVerificationData/OriginalContentMIC");

					    string mic = minh.FY();
					    if (mic != null)
						    Oq(mic);

					    minh.Bj("/AsyncMDNVerificationData/OriginalMDNOptions");
					    string o = minh.FY();
					    if (o != null)
						    J(o);
				    }
				    else
				    {
					    string err = "The AysncMDNInfoDir was set, but the file corresponding to the incoming message could not be found. Please set the OriginalContentMIC and OriginalMDNOptions and try again.";
					    throw new RBi(615, err);
				    }
			    }
			    catch (Exception e)
			    {
				    throw new RBi(614, RBi.U(e));
			    }
		    }

		    Ju += "[AS2Sender] VerifyReceipt called.\r\n";
		    Ju = Ju + "[AS2Sender] AS2From: "
				    + gli + RHH.d;
		    Ju = Ju + "[AS2Sender] AS2To: "
				    + glj + RHH.d;

		    if (gnc != null)
		    {
			    Ju += "[AS2Sender, InSitu] There is a current InSitu test. \r\n";
		    }
		    else
		    {
			    Ju += "[AS2Sender] There is not a current InSitu test.\r\n";
		    }

		    if (!glu.L() && !glu.Y())
			    glu.c();

		    if (Y(iHB.glo))
		    {
			    glu.I(".log", "MDN verification requested.\r\n");
			    glu.I(".log", "Original message Id: " + r.T() + RHH.d);
			    if (II() != null && !II().Equals(""))
				    glu.I(".log", "Original message MIC: " + II() + RHH.d);

			    glu.I(".log", "MDN Options: " + N + RHH.d);
		    }

		    // Only RBi failures are rethrown. Any other exception type is logged to .err and .log
		    // and then suppressed.
		    try
		    {
			    VerifyReceipt(true);
			    if (Y(iHB.glo))
				    glu.I(".log", "The receipt was successfully verified.");
		    }
		    catch (Exception e)
		    {
			    if (Y(iHB.glp))
				    glu.I(".err", "FAILURE: " + RBi.U(e));
			    if (Y(iHB.glo))
				    glu.I(".log", "FAILURE: " + RBi.U(e));
			    if (e is RBi)
				    throw (RBi)e;
		    }
	    }

	    /// <summary>
	    /// Sends a certificate-exchange request. Each detail must pass jt() before anything is
	    /// built. cemMode 1 makes BuildRequestStream take its body from BuildCemStream, and the
	    /// finally block restores 0 so the next ordinary send uses the payload again.
	    /// </summary>
	    public void qV(string value)
	    {
		    cemMode = 1;

		    try
		    {
                cemInfo.f(value);

                RCi tmp = cemInfo.s();
                for (int i = 0; i < tmp.T(); i++)
                {
                    if (!((iBT)tmp.s(i)).jt())
                        throw new RBi(0, "Missing certificate information for the CEMDetail object at index " + i.ToString() + ".");
                }

                RCD resp = wQ();

                PostStream(resp);
		    }
		    finally
		    {
			    cemMode = 0;
		    }
	    }

	    /// <summary>
	    /// Sends a certificate-exchange response (cemMode 2). It rejects an empty request id with
	    /// 619 and requires jx() of every detail.
	    /// </summary>
	    public void qa(string value)
	    {
            if (RHz.Lx(value))
                throw new RBi(619, "Invalid request id.");

		    cemMode = 2;

		    try
		    {
                cemInfo.f(value);

                RCi tmp = cemInfo.s();
                for (int i = 0; i < tmp.T(); i++)
                {
                    if (!((iBT)tmp.s(i)).jx())
                        throw new RBi(0, "Missing certificate information for the CEMDetail object at index " + i.ToString() + ".");
                }

                RCD resp = wQ();

                PostStream(resp);
		    }
		    finally
		    {
			    cemMode = 0;
		    }
	    }

	    /// <summary>
	    /// Mirrors wu step for step, so a change to one belongs in the other. It differs by passing
	    /// resting = true, which skips the MIC comparison, and by returning the receipt's MIC
	    /// value, the trimmed text before its first comma.
	    /// </summary>
	    internal string wJ()
	    {
		    if (r == null)
			    throw new RBi(533, "No MDN was specified.");

		    if (!glv.Equals(""))
		    {
			    try
			    {
				    L = r.T();
				    if (this.hashLogNames)
					    L = qB(L);

				    RBz temp = new RBz(glv, L);
				    if (temp.w())
				    {
					    iNz minh = new iNz(null, this);

					    minh.fn(true);
					    minh.fk(temp.bb());

					    if (minh.Bc("/AsyncMDNVerificationData/CustomData"))
						    customData = minh.FY();
					    minh.Bj("/AsyncMDNVerificationData/OriginalContentMIC");

					    string mic = minh.FY();
					    if (mic != null)
						    Oq(mic);

					    minh.Bj("/AsyncMDNVerificationData/OriginalMDNOptions");
					    string o = minh.FY();
					    if (o != null)
						    J(o);
				    }
				    else
				    {
					    string err = "The AysncMDNInfoDir was set, but the file corresponding to the incoming message could not be found. Please set the OriginalContentMIC and OriginalMDNOptions and try again.";
					    throw new RBi(615, err);
				    }
			    }
			    catch (Exception e)
			    {
				    throw new RBi(614, RBi.U(e));
			    }
		    }

		    Ju += "[AS2Sender] VerifyReceipt called.\r\n";
		    Ju = Ju + "[AS2Sender] AS2From: "
				    + gli + RHH.d;
		    Ju = Ju + "[AS2Sender] AS2To: "
				    + glj + RHH.d;

		    if (gnc != null)
		    {
			    Ju += "[AS2Sender, InSitu] There is a current InSitu test. \r\n";
		    }
		    else
		    {
			    Ju += "[AS2Sender] There is not a current InSitu test.\r\n";
		    }

		    if (!glu.L() && !glu.Y())
			    glu.c();

		    if (Y(iHB.glo))
		    {
			    glu.I(".log", "MDN verification requested.\r\n");
			    glu.I(".log", "Original message Id: " + r.T() + RHH.d);
			    if (II() != null && !II().Equals(""))
				    glu.I(".log", "Original message MIC: " + II() + RHH.d);

			    glu.I(".log", "MDN Options: " + N + RHH.d);
		    }

		    try
		    {
			    VerifyReceipt(true, true);
			    if (Y(iHB.glo))
				    glu.I(".log", "The receipt was successfully verified.");
		    }
		    catch (Exception e)
		    {
			    if (Y(iHB.glp))
				    glu.I(".err", "FAILURE: " + RBi.U(e));
			    if (Y(iHB.glo))
				    glu.I(".log", "FAILURE: " + RBi.U(e));
			    if (e is RBi)
				    throw (RBi)e;
		    }

            ifT.U(cxg, r.D());
            string receivedMic = ROG.T(cxg, "Received-Content-MIC");

		    if (receivedMic.Equals(""))
			    throw new RBi(521, "A Message Integrity Check was requested, but not provided in the MDN.");
		    int delimiter = receivedMic.IndexOf(',');
		    if (delimiter == -1)
			    throw new RBi(523, "Unable to parse Message Integrity Check.");
		    return RHz.Nv(receivedMic, 0, delimiter).Trim();
	    }

	    protected internal virtual RTl wg()
	    {
		    return K (glj, gli);
	    }

	    internal RTl K(string path, string filename)
	    {
		    return iHQ.Y (path, filename, false, this.gnd, ref Ju);
	    }

	    /// <summary>
	    /// Configures gnd from the InSitu directory fields and asks it, through wg, for a test
	    /// matching the current AS2 ids. A matching test that names a certificate file replaces glz
	    /// with that file from the request directory.
	    /// </summary>
	    private void PrepareInSitu()
	    {
		    gnd = new RTA();
		    gnd.e (this.Jw);
		    gnd.v (this.JG);
		    gnd.D (this.Jq);
		    gnd.a (this.Je);
		    gnd.M (this.JK);
		    gnd.T (this.Jh);
		    gnd.h (this.Jd);

		    gnc = wg();

		    if (gnc != null)
		    {
			    Ju += "[AS2Sender, InSitu] Found an InSitu test request.\r\n";
			    if (gnc.k != null && gnc.k != "")
			    {
				    glz = new iTs (Path.Combine (this.JG, gnc.k));
			    }
		    }
	    }

	    public virtual void wA()
	    {
	    }

	    public static string J(string str, string find, string replace)
	    {
		    return str.Replace(find, replace);
	    }
	    /// <summary>
	    /// Unfolds header continuation lines: "\r\n " becomes " " and "\r\n\t" becomes "\t", so a
	    /// folded header from gml.hx() fits on one line in Jc.
	    /// </summary>
	    public static string qk(string unstr)
	    {
            return iHB.J(iHB.J(unstr, "\r\n ", " "), "\r\n\t", "\t");
	    }
	    /// <summary>
	    /// Values without a space, backslash or quote are returned unchanged. Otherwise backslashes
	    /// are doubled first, then quotes are escaped, and the result is wrapped in quotes. For
	    /// example, a "b" becomes "a \"b\"".
	    /// </summary>
	    public static string qe(string val)
	    {
		    if (val == null || val.Length == 0)
			    return val;
		    int s = val.IndexOf(" ", StringComparison.Ordinal), b = val.IndexOf("\\", StringComparison.Ordinal), q = val.IndexOf("\"", StringComparison.Ordinal);

		    if (s == -1 && b == -1 && q == -1)
			    return val;

            string ret = iHB.J(val, "\\", "\\\\");
		    ret = iHB.J(ret, "\"", "\\\"");
		    return "\"" + ret + "\"";
	    }
	    /// <summary>
	    /// Only values whose first character is '"' are touched. Escaped quotes are restored before
	    /// escaped backslashes, the reverse of the order qe applies them.
	    /// </summary>
	    public static string qG(string val)
	    {
		    if (val == null || val.Length == 0)
			    return val;
		    if (val[0] != '"')
			    return val;
		    string ret = val.Trim();
		    if (val[val.Length - 1] == '"')
			    ret = RHz.Nv(ret, 1, ret.Length - 1);
		    else
			    ret = RHz.Nv(ret, 1, ret.Length);
		    ret = iHB.J(ret, "\\\"", "\"");
		    ret = iHB.J(ret, "\\\\", "\\");
		    return ret;
	    }
	    protected internal virtual string wv()
	    {
		    return gli;
	    }
	    protected internal virtual string wF()
	    {
		    return glj;
	    }
        
	    /// <summary>
	    /// Dispatches named settings. In branches that test setting.T(), the current value is
	    /// returned when it holds and the new value is stored otherwise. Branches without that test
	    /// either only store (the InSitu directories, Data-Dir) or only return (DebugInfo,
	    /// InSitu-Originator). MessageHeaders, CEMRequestId and MDNDisposition match only when
	    /// setting.T() holds, and otherwise fall through to base.QZ.
	    /// </summary>
	    protected internal override string QZ(RHB setting)
	    {
		    if (setting.w("AS2Version"))
		    {
			    if (setting.T())
				    return c();

			    this.f(setting.e());
		    }
		    else if (setting.w("AuthScheme"))
		    {
			    if (setting.T())
				    return du().ToString();

			    jz(setting.D());
		    }
		    else if (setting.w("BinarySignature"))
		    {
			    if (setting.T())
				    return binarySignature.ToString();

			    binarySignature = setting.U();
		    }
		    else if (setting.w("Data-Dir"))
		    {
			    Jw = setting.e();
		    }
		    else if (setting.w("DebugInfo"))
		    {
			    return Ju;
		    }
		    else if (setting.w("AcceptAnySignerCert"))
		    {
			    if (setting.T())
				    return IA().ToString();

			    Os(setting.U());
		    }
		    else if (setting.w("FollowRedirects"))
		    {
			    if (setting.T())
				    return dP().ToString();

			    Ep(setting.D());
		    }
		    else if (setting.w("From"))
		    {
			    if (setting.T())
				    return dd();

			    EK(setting.w());
		    }
		    else if (setting.w("GetSSLUrl"))
		    {
			    if (setting.T())
				    return "";

			    this.kC(setting.w());
		    }
		    else if (setting.w("InSitu-Archive-Dir"))
		    {
			    JK = setting.e();
		    }

		    else if (setting.w("InSitu-File"))
		    {
			    // A new gnd is built from the directory settings as they stand at this moment, so
			    // the InSitu directory settings must be made before InSitu-File.
			    gnd = new RTA();
			    gnd.h(Jd);
			    gnd.e(Jw);
			    gnd.v(JG);
			    gnd.D(Jq);
			    gnd.a(Je);
			    gnd.M(JK);
			    gnd.T(Jh);

			    gnd.GT(setting.e());

			    Ju = "" + Ju + "[AS2Sender, InSitu] -- InSitu log info from parsing test: \r\n" + gnd.s;
		    }

		    else if (setting.w("InSitu-Log-Dir"))
		    {
			    Jh = setting.e();
		    }

		    else if (setting.w("InSitu-MyId"))
		    {
			    Jd = setting.e();
		    }

		    else if (setting.w("InSitu-Originator"))
		    {
			    return gnd.J();
		    }

		    else if (setting.w("InSitu-Payload-Dir"))
		    {
			    Jq = setting.e();
		    }

		    else if (setting.w("InSitu-Recipient"))
		    {
			    return gnd.n();
		    }

		    else if (setting.w("InSitu-Request-Dir"))
		    {
			    JG = setting.e();
		    }

		    else if (setting.w("InSitu-Start"))
		    {
			    Ju += "[AS2Sender, InSitu] Starting InSitu test.";
			    if (gnd == null)
				    throw new RBi(0, "InSituInfo is null.");
			    return gnd.GJ(this);
		    }

		    else if (setting.w("InSitu-Status-Dir"))
		    {
			    Je = setting.e();
		    }
		    else if (setting.w("LogOptions"))
		    {
			    if (setting.T())
				    return this.s();

			    this.s(setting.e().ToLower(CultureInfo.InvariantCulture));
		    }
		    else if (setting.w("Password"))
		    {
			    if (setting.T())
				    return WQ();

			    Pd(setting.w());
		    }
		    else if (setting.w("PostToFile"))
		    {
			    if (setting.T())
				    return "";

			    // The value may carry options after a ';'. For example, "out.bin;cemreq" posts to
			    // out.bin with cemMode 1. A ';' in position 0 is not treated as a separator.
			    // cemMode is restored to 0 even when the post fails.
			    string d = setting.e();
			    string options = "";

			    int i = d.IndexOf(";", StringComparison.Ordinal);
			    if (i > 0)
			    {
				    options = RHz.IM(d, i + 1);
				    d = RHz.Nv(d, 0, i);
			    }

			    if (RHz.It(options, "cemreq"))
				    cemMode = 1;
			    else if (RHz.It(options, "cemres"))
				    cemMode = 2;

			    try
			    {
				    PostToFile(d);
			    }
			    finally
			    {
				    cemMode = 0;
			    }
		    }
		    else if (setting.w("IncludeHeaders"))
		    {
			    if (setting.T())
				    return (!includeHeaders) ? "False" : "True";

			    includeHeaders = setting.U();
		    }

		    else if (setting.w("MDNFile"))
		    {
			    if (setting.T())
				    return "";

			    LoadMdnFile(setting.e());
		    }

		    else if (setting.w("MessageHeaders") && setting.T())
		    {
			    return messageHeaders;
		    }
		    else if (setting.w("Subject"))
		    {
			    if (setting.T())
				    return IQ();

			    Op(setting.w());
		    }
		    else if (setting.w("User"))
		    {
			    if (setting.T())
				    return WE();

			    this.PP (setting.w());
		    }
		    else if (setting.w("UserAgent"))
		    {
			    if (setting.T())
				    return dX();

			    Ef (setting.w());
		    }

		    else if (setting.w("EncodedMessageId"))
		    {
			    if (setting.T())
				    return L;

			    L = setting.w();
		    }

		    else if (setting.w("HashLogNames"))
		    {
			    if (setting.T())
				    return hashLogNames.ToString();

			    hashLogNames = setting.U();
		    }
		    else if (setting.w("QuoteEncodedMessageId"))
		    {
			    if (setting.T())
				    return quoteEncodedMessageId.ToString();

			    quoteEncodedMessageId = setting.U();
		    }
		    else if (setting.w("EncodeToTempDir"))
		    {
			    if (setting.T())
				    return encodeTempDir;

			    encodeTempDir = setting.w();
		    }
		    else if (setting.w("LogFilename"))
		    {
			    if (setting.T())
				    return Ih();
			    this.qu(setting.w());
		    } 
		    else if (setting.w("SendContentTransferEncoding"))
		    {
			    if (setting.T())
				    return sendTransferEncoding.ToString();

			    sendTransferEncoding = setting.U();
		    }
		    else if (setting.w("CompressFirst"))
		    {
			    if (setting.T())
				    return gml.ho().ToString();
			    gml.Ti(setting.U());
		    } 
		    else if (setting.w("UsePSS"))
		    {
			    if (setting.T())
				    return gml.hB().ToString();
			    gml.TH(setting.U());
		    } 
		    else if (setting.w("LogDebug"))
		    {
			    if (setting.T())
				    return glu.Ot().ToString();

			    glu.X(setting.U());
		    }
		    else if (setting.w("LogHeadersToSeparateFile"))
		    {
			    if (setting.T())
				    return logHeadersSeparately.ToString();
			    logHeadersSeparately = setting.U();
		    }

		    else if (setting.w("CEMRequestId") && setting.T())
		    {
			    return cemInfo.T();
		    }
		    else if (setting.w("CEMNormalizeIssuer"))
		    {
			    if (setting.T())
				    return cemInfo.q().ToString();

			    cemInfo.o(setting.U());
		    }

		    else if (setting.w("SSLAcceptServerCertType"))
		    {
			    if (setting.T())
				    return sslAcceptServerCertType.ToString();

			    sslAcceptServerCertType = setting.D();
		    }

		    else if (setting.w("ReceiptSignerCertType"))
		    {
			    if (setting.T())
				    return receiptSignerCertType.ToString();

			    receiptSignerCertType = setting.D();
		    }

		    else if (setting.w("CustomData"))
		    {
			    if (setting.T())
				    return customData;

			    customData = setting.w();
		    }

		    else if (setting.w("MDNDisposition") && setting.T())
		    {
			    return r == null ? "" : r.q();
		    }
		    else if (setting.w("AllowMDNWarnings"))
		    {
			    if (setting.T())
				    return allowMdnWarnings.ToString();
			    allowMdnWarnings = setting.U();
		    }
		    else if (setting.w("WrapDigestInfo"))
		    {
			    if (setting.T())
				    return gml.hr().ToString();
			    gml.Tu(setting.U());
		    } 
		    else if (setting.w("UseOAEP"))
		    {
			    if (setting.T())
				    return gml.q().ToString();
			    gml.TE(setting.U());
		    }
		    else if (setting.w("NormalizeMIC"))
		    {
			    if (setting.T())
				    return normalizeMic.ToString();
			    normalizeMic = setting.U();
		    } 
		    else if (setting.w("RSAHashAlgorithm") || setting.w("OAEPRSAHashAlgorithm"))
		    {
			    if (setting.T())
				    return Il() ?? "";

			    qq(setting.e());
		    }
		    else if ((setting.w("MGF1HashAlgorithm")) || (setting.w("OAEPMGF1HashAlgorithm")))
		    {
			    if (setting.T())
				    return Id() ?? "";

			    qH(setting.e());
		    }
		    else if (setting.w("OAEPParams"))
		    {
			    if (setting.T())
				    return Ib() ?? "";
			    qW(setting.e());
		    }
		    else if (setting.w("ApplyB64Encoding"))
		    {
			    if (setting.T())
				    return C.ToString();

			    C = setting.U();
		    }
		    else if (setting.w("AcceptAnyHashAlgorithm"))
		    {
			    if (setting.T())
				    return acceptAnyHashAlgorithm.ToString();

			    acceptAnyHashAlgorithm = setting.U();
		    }
		    else if (setting.w("RequiredSignatureAlgorithms"))
		    {
			    if (setting.T())
				    return requiredSignatureAlgorithms;

			    requiredSignatureAlgorithms = setting.e();
		    }
		    else if (setting.w("UseQuotesInHeaders"))
		    {
			    if (setting.T())
				    return useQuotesInHeaders.ToString();
			    useQuotesInHeaders = setting.U();
		    }

		    else if (setting.w("UseNewSMIMEErrorCodes"))
		    {
			    if (setting.T())
				    return "" + ROY.X();

			    ROY.U(setting.U());
			    return "";
		    }
		    else if (setting.w("LazyCreateLogFile"))
		    {
			    if (setting.T())
				    return glu.h().ToString();

			    glu.a(setting.U());
			    return "";
		    }
		    else
		    {
			    return base.QZ(setting);
		    }

		    return "";
	    }

	    /// <summary>
	    /// Drains istream so the total encoded length is known before sending. The data goes to a
	    /// file in encodeTempDir when one is set, otherwise into memory. encodedLength receives the
	    /// byte count. The input stream is always closed, so callers must continue with the
	    /// returned stream. tempEncodeFile is left set so PostStream and PostToFile can call its
	    /// q() in their finally blocks.
	    /// </summary>
	    private RCD BufferStream(RCD istream)
	    {
		    tempEncodeFile = null;
		    RCD ostream = null;
		    int inread = 0;
		    encodedLength = 0;

		    try
		    {
			    if (encodeTempDir != null && encodeTempDir.Length > 0)
			    {
				    tempEncodeFile = RBz.c(encodeTempDir);
				    ostream = new RCB(tempEncodeFile, false);

				    byte[] indata = new byte[4096];

				    while ((inread = istream.EF(indata, 0, indata.Length)) > 0)
				    {
					    ostream.EN(indata, 0, inread);
					    encodedLength += inread;
				    }

				    ostream.AV();
				    ostream.tG();

				    return new RCH(tempEncodeFile);
			    }

			    RBV output = new RBV();

			    byte[] buf = new byte[65536];

			    while ((inread = istream.EF(buf, 0, buf.Length)) > 0)
			    {
				    output.X(buf, 0, inread);
				    encodedLength += inread;
			    }

			    return new RCj(output.X(), 0, output.T());
		    }
		    catch (IOException e)
		    {
			    throw new RBi(751, RBi.U(e));
		    }
		    finally
		    {
			    if (ostream != null)
			    {
				    try
				    {
					    ostream.tG();
					    ostream = null;
				    }
				    catch (IOException)
				    {
				    }
			    }

			    if (istream != null)
			    {
				    try
				    {
					    istream.tG();
					    istream = null;
				    }
				    catch (IOException)
				    {
				    }
			    }
		    }
	    }

	    /// <summary>
	    /// Wraps the payload and the attachments into one multipart/related body. Part ids run
	    /// "&lt;mime-part-0&gt;", "&lt;mime-part-1&gt;", and so on in list order. this.i receives
	    /// the matching content type with boundary, start and type, which BuildRequestStream then
	    /// uses in place of glg.J(). The input stream is closed, and multipartBuilder.M() is called
	    /// in every case.
	    /// </summary>
	    private RCD BuildMultipartStream(RCD istream)
	    {
		    if (istream == null)
		    {
                string exc = "EDI Data not specified.";
			    throw new RBi(613, exc);
		    }

		    byte[] bout = null;

		    try
		    {
			    ixl firstPart = new ixl(istream);
			    if (useQuotesInHeaders)
			    {
				    firstPart.B("attachment; name=\"" + glg.p() + "\"; filename=\"" + glg.p() + "\"");
			    }
			    else
			    {
				    firstPart.B("attachment; name=" + glg.p() + "; filename=" + glg.p());
			    }
			    if (glg.J() != null && !glg.J().Equals(""))
				    firstPart.M(glg.J());
			    else
				    firstPart.M("application/octet-stream");

			    // The builder's part list is reused across sends, so it is cleared before the
			    // payload part is added first.
			    RCi parts = multipartBuilder.EW();

			    parts.Clear();
			    parts.T(firstPart);

			    for (int i = 0; i < attachments.T(); i++)
			    {
				    iBe at = (iBe)attachments.v(i);
				    ixl onepart = new ixl();

				    // An attachment with a stream from at.X() becomes a stream part with an
				    // attachment disposition. Otherwise its AG() value is passed to sB.
				    if (at.X() != null)
				    {
					    onepart.su(at.X());
					    onepart.dd(at.AG());
					    onepart.B("attachment");
				    }
				    else
				    {
					    onepart.sB(at.AG());
				    }

				    if (!RHz.Lx(at.p()))
				    {
					    onepart.kG(at.p());

					    if (RHz.Lx(onepart.AG()))
						    onepart.dd(at.p());
				    }

				    string ct = at.J();
				    if (ct != null && ct.Length > 0)
					    onepart.M(at.J());

				    parts.T(onepart);
			    }

			    for (int i = 0; i < parts.T(); i++)
			    {
				    ixl part = (ixl)parts.v(i);

				    part.c("");
				    part.e("<mime-part-" + i.ToString() + ">");
				    // ApplyB64Encoding (C) chooses K(2) for every part instead of K(4).
				    if (C)
					    part.K(2);
				    else
					    part.K(4);
			    }

			    multipartBuilder.EB();
			    if (useQuotesInHeaders)
			    {
				    this.i = "multipart/related; "
						     + " boundary=\"" + multipartBuilder.EY() + "\"; "
						     + " start=\"" + firstPart.n() + "\"; "
						     + " type=\"" + firstPart.J() + "\"";
			    }
			    else
			    {
				    this.i = "multipart/related; "
						     + " boundary=" + multipartBuilder.EY() + "; "
						     + " start=" + firstPart.n() + "; "
						     + " type=" + firstPart.J();
			    }

			    bout = multipartBuilder.EG();
		    }
		    finally
		    {
			    try
			    {
				    istream.tG();
			    }
			    catch (IOException)
			    {
			    }
			    multipartBuilder.M();
		    }

		    int len = 0;
		    // A leading CR LF (bytes 13, 10) in the built body is skipped by starting the returned
		    // stream at offset 2.
		    if (bout[0] == 13 && bout[1] == 10)
			    len = 2;

		    return new RCj(bout, len, bout.Length - len);
	    }

	    /// <summary>
	    /// Builds the certificate-exchange body. The first part is always the XML document; for a
	    /// request (cemMode 1) it comes from cemInfo.Y(), for a response from cemInfo.h(). Requests
	    /// then get one certs-only part per detail, while responses have only the XML part. The
	    /// boundary is returned through boundary[0] because the caller needs it for the outer
	    /// Content-Type.
	    /// </summary>
	    private RCD BuildCemStream(string[] boundary)
	    {
		    bool docem = cemMode == 1;
		    RCi cd = cemInfo.s();

		    cemInfo.X(gli);
		    string cefils = docem ? cemInfo.Y() : cemInfo.h();
		    ixO minfo = new ixO(null, new object());
		    RCi parts = minfo.EW();

		    minfo.Pv(false);

		    ixl fp = new ixl();

		    fp.sF(RHz.Hr(cefils));
		    fp.M("application/ediint-cert-exchange+xml");
		    fp.e("<" + iBm.mm() + ".xml>");
		    fp.Y("");
		    parts.Add(fp);

		    for (int j = 0; docem && j < cd.T(); j++)
		    {
			    iBT ct = (iBT)cd.s(j);

			    ixl p = new ixl();
			    p.sF(ct.L());
			    p.M("application/pkcs7-mime; smime-type=certs-only");
			    p.e("<" + ct.e() + ">");
			    p.Y("");
			    parts.Add(p);
		    }

		    minfo.EB();

		    boundary[0] = minfo.EY();
		    return new RCj(minfo.EG());
	    }

	    /// <summary>
	    /// Supplies values for named fields and returns false for names it does not handle. For
	    /// MessageId, one surrounding '&lt;' and '&gt;' are removed before encoding. For example,
	    /// "&lt;abc@host&gt;" is encoded from "abc@host". An empty id yields "NULL". With
	    /// QuoteEncodedMessageId on, the output is wrapped in braces.
	    /// </summary>
	    public virtual bool VF(RCU output, string field)
	    {
		    if (RHz.It(field, "AS2To"))
		    {
			    output.bO(glj);
		    }
		    else if (RHz.It(field, "MessageId"))
		    {
			    string m = gmc;
			    if (m == null || m.Length == 0)
			    {
				    L = "NULL";
			    }
			    else
			    {
				    int st = 0;
				    if (m.Length > 0 && m[0] == '<')
					    st++;
				    int ed = m.Length;
				    if (m[ed - 1] == '>')
					    ed--;
				    m = RHz.Nv(m, st, ed);

				    if (hashLogNames)
					    L = qB(m);
				    else
					    L = iHA.o(m);
			    }

			    if (quoteEncodedMessageId)
				    output.bO('{' + L + '}');
			    else
				    output.bO(L);
		    }
		    else if (RHz.It(field, "CustomData"))
		    {
			    output.bO(customData);
		    }
		    else
		    {
			    return false;
		    }

		    return true;
	    }

	    /// <summary>
	    /// Hashes the value with the object Yx.jU returns for "sha1" and encodes it through RHz.
	    /// The same id therefore always maps to the same log and file name. Any failure is wrapped
	    /// in RBi.
	    /// </summary>
	    public static string qB(string value)
	    {
		    try
		    {
                byte[] buff = Yx.jU("sha1").ComputeHash (RHz.Ho (value));
			    value = RHz.HD (RHz.h (8, buff));
		    }
		    catch (Exception e)
		    {
			    throw new RBi(e);
		    }

		    return value;
	    }

        public RCD wQ()
        {
		    return BuildRequestStream(true);
        }

	    /// <summary>
	    /// Assembles one outgoing request: it chooses the body source, resolves algorithms, writes
	    /// headers into Jc, and then encodes the body through gml. signable is false only from wt,
	    /// which logs the request itself after adding its restart headers.
	    /// </summary>
	    private RCD BuildRequestStream(bool signable)
	    {
            // glf is cleared so a MIC left from an earlier send cannot be reported or checked
            // against this one.
            this.glf = null;
	        kW(null);
		    this.Ju += "[ --- CAS2Sender --- ]\r\n";
		    Ju = Ju + " AS2From = " + gli + RHH.d;
		    Ju = Ju + " AS2To = " + glj + RHH.d;
		    Ju = Ju + " URL: " + KP() + RHH.d;

		    if (!glu.L())
			    glu.c();
		    else
			    glu.M();

		    // Each id is required only while its header name is non-empty. Blanking JJ or JF
		    // disables the check along with the header.
		    if (!JJ.Equals("") && gli.Equals(""))
		    {
                string exc = "You must set AS2From before posting.";
			    throw new RBi(651, exc);
		    }

		    if (!JF.Equals("") && glj.Equals(""))
		    {
                string exc = "You must set AS2To before posting.";
			    throw new RBi(651, exc);
		    }

		    // Each InSitu upload entry is written before sending, with an empty status message.
		    if (gnc != null)
		    {
			    if (gnc.V.M != null)
			    {
				    for (int i = 0; i < gnc.V.M.Count; i++)
				    {
					    RTe x = (RTe)gnc.V.M[i];
					    e("", x, false);
				    }
			    }
		    }

		    RCD inputDataStream = null;
		    string[] boundary = {""};

		    // The payload source is tried in order: the stream from glg.w(), then the file named
		    // by glg.K(), then the bytes from glg.L(). If none is set, inputDataStream stays null,
		    // and with attachments present BuildMultipartStream then raises 613.
		    if (cemMode == 0)
		    {
			    inputDataStream = glg.w();

			    if (inputDataStream == null)
			{
					if (glg.K() != null && glg.K().Length > 0)
					{
						try
						{
							inputDataStream = new RCH(glg.K());
						}
						catch (IOException e)
						{
                            string exc = "Could not open EDI data file: " + RBi.U(e);
							throw new RBi(e, 303, exc);
						}
					}
					else if (glg.L() != null)
					{
						inputDataStream = new RCj(glg.L());
					}
				}

			    if (attachments.T() > 0)
				    inputDataStream = BuildMultipartStream(inputDataStream);
		    }
		    else
		    {
			    inputDataStream = BuildCemStream(boundary);
		    }

		    // The signature algorithm must be resolved before the MIC code, because
		    // ResolveMicAlgorithm reads glt.
		    ResolveSignatureAlgorithm ();
		    this.ResolveMicAlgorithm ();

		    jl(null);
		    EX(0L);
		    // Sending twice without a new id would reuse gmc. The id is renewed instead, so
		    // consecutive posts always carry different Message-Ids.
		    if (this.lastMessageId.Equals(gmc))
			    RenewMessageId ();
		    this.lastMessageId = gmc;


		    ApplyCustomRequestHeaders ();
		    Jc = wP();
		    bool encrypt = (Iu().T() > 0 && !v().Equals(""));
		    bool sign = (Ig() != null);
		    bool compress = (J() == 1);

		    Ju = Ju + "[AS2Sender] Sign: " + sign + " Encrypt: " + encrypt + " Compress: " + compress + RHH.d;

		    if (Y(iHB.glo))
		    {
			    if (!KP().Equals(""))
				    glu.I(".log", "OUTGOING TRANSMISSION TO " + KP() + RHH.d);
			    glu.I(".log", "Originator: " + wv() + RHH.d);
			    glu.I(".log", "Recipient: " + wF() + RHH.d);

			    glu.I(".log", "Signature: " + (sign ? ("on (" + IJ() + ")") : "off") + RHH.d);
			    glu.I(".log", "Encryption: " + (encrypt ? ("on (" + v() + ")") : "off") + RHH.d);
			    glu.I(".log", "Compression: " + (compress ? "on" : "off") + RHH.d);
			    glu.I(".log", "Filename: " + glg.p() + RHH.d);
			    glu.I(".log", "MDN Requested: ");

			    if (!P.Equals("") && gll.Equals(""))
				    glu.I(".log", "Synchronous\r\n");
			    else if (!P.Equals(""))
				    glu.I(".log", "Asynchronous: " + gll + RHH.d);
			    else
				    glu.I(".log", "None\r\n");

			    if (!P.Equals(""))
			    {
				    glu.I(".log", "MDN Signature: " + (N.ToLower (CultureInfo.InvariantCulture).IndexOf("signed-receipt-protocol", StringComparison.Ordinal) != -1 ? "on" : "off"));
			    }
		    }

		    // gml receives the log object only when payload logging is on, and the same option
		    // wraps the input in RGR so it is copied to ".dat".
		    gml.To(Y(iHB.d) ? glu : null);

		    gml.Tc(Il());
		    gml.Tb(Id());
		    gml.TN(Ib());

		    if (Y(iHB.d))
		    {
			    inputDataStream = new RGR(inputDataStream, glu, ".dat");
		    }

		    if (!sign && !encrypt && !compress)
		    {
			    // With ApplyB64Encoding and no security, the body is wrapped in a one-part MIME
			    // entity. The part headers produced by mp.EK() are appended to Jc. The MIC is
			    // taken from t11 with the code fixed at 1, whatever ResolveMicAlgorithm chose.
			    if (C)
			    {
				    RPN t11 = new RPN(inputDataStream, "", 1);

				    RCQ outputDataStream = new RCQ();
				    ixO mp = new ixO(null, ((RHH)this).r);
				    ixl ppp = new ixl();

				    ppp.K(2);
				    if (this.i.Equals(""))
					ppp.M(glg.J());
				    else
					ppp.M(this.i);

				    ppp.su(t11);
				    mp.EW().T(ppp);
				    mp.xy(outputDataStream);
				    Jc += mp.EK();

				    micAlgorithm = 1;

				    glf = RHz.w(t11.a(), false);

				    inputDataStream = qx(outputDataStream);
			    }
			    else
			    {
				    inputDataStream = gml.o(inputDataStream, false, false, false, "", false, micAlgorithm);

				    if (cemMode == 0)
				    {
					    if (!glg.p().Equals(""))
					    {
						    if (useQuotesInHeaders)
							    Jc += ROG.g("Content-Disposition", "Attachment; filename=\"" + glg.p() + "\"");
						    else
							    Jc += ROG.g("Content-Disposition", "Attachment; filename=" + glg.p());
					    }

					    if (this.i.Equals(""))
						    Jc += ROG.g("Content-Type", glg.J());
					    else
						    Jc += ROG.g("Content-Type", this.i);
				    }
				    else
				    {
					    // Certificate-exchange bodies always use multipart/related with the
					    // boundary that BuildCemStream returned, quoted or not according to
					    // UseQuotesInHeaders.
					    if (useQuotesInHeaders)
						    Jc += ROG.g("Content-Type", "multipart/related; type=\"application/ediint-cert-exchange+xml\"; boundary=\"" + boundary[0] + "\"");
					    else
						    Jc += ROG.g("Content-Type", "multipart/related; type=application/ediint-cert-exchange+xml; boundary=" + boundary[0]);
				    }
			    }
		    }
		    else
		    {
			    // dataInfo describes the inner content that gml.o wraps. The outer headers gml
			    // produces come back from gml.hx(), are unfolded with qk, and are appended to Jc.
			    string dataInfo = "";

			    if (cemMode == 0)
			    {
				    if (this.i.Equals(""))
				    {
					    if (useQuotesInHeaders)
						    dataInfo = ROG.g("Content-Type", glg.J()) + 
						               (sendTransferEncoding ? ROG.g("Content-Transfer-Encoding", "binary") : "") + 
						               ROG.g("Content-Disposition", "Attachment; filename=\"" + glg.p() + "\"");
					    else
						    dataInfo = ROG.g("Content-Type", glg.J()) + 
						               (sendTransferEncoding ? ROG.g("Content-Transfer-Encoding", "binary") : "") + 
						               ROG.g("Content-Disposition", "Attachment; filename=" + glg.p());
				    }
				    else
				    {
					    dataInfo = ROG.g("Content-Type", this.i) + RHH.d;
				    }
			    }
			    else
			    {
				    if (useQuotesInHeaders)
					    dataInfo = dataInfo + ROG.g("Content-Type", "multipart/related; type=\"application/ediint-cert-exchange+xml\"; boundary=\"" + boundary[0] + "\"");
				    else
					    dataInfo = dataInfo + ROG.g("Content-Type", "multipart/related; type=application/ediint-cert-exchange+xml; boundary=" + boundary[0]);
			    }

			    if (binarySignature)
				    gml.Tj(true);
			    gml.TG(glt);

			    inputDataStream = gml.o(inputDataStream, encrypt, compress, sign, dataInfo, C, micAlgorithm);

			    string _MHH = gml.hx();

			    if (!useQuotesInHeaders)
			    {
                    _MHH = _MHH.Replace("\"", "");
			    }

			    Jc += iHB.qk(_MHH);
		    }

		    // With both glv and gll set, the data needed to check the later asynchronous MDN is
		    // handed to gml under the id's log name. wu and wJ look it up by the same name.
		    if (!h().Equals("") && !K().Equals(""))
		    {
			    L = gmc;
			    if (hashLogNames)
				    L = qB(L);

			    gml.I(h(),o(),L,customData);
		    }

		    if (signable && Y(iHB.y))
		    {
			    string reqheaders;
			    // RHH.d is appended to a copy of Jc until the copy ends in a blank line, so the
			    // logged request has a complete header block.
			    for (reqheaders = Jc; !reqheaders.EndsWith("\r\n\r\n", StringComparison.Ordinal); reqheaders += RHH.d)
			    {
			    }

			    if (logHeadersSeparately)
				    glu.I(".headers", reqheaders);

			    inputDataStream = new RGR(inputDataStream, glu, ".req", this.logHeadersSeparately ? null : reqheaders, true);
		    }

		    return inputDataStream;
	    }

	    /// <summary>
	    /// Writes the encoded request to a file instead of posting it. With IncludeHeaders, the
	    /// body is buffered first so Content-Length is known, and the request head from jc("POST")
	    /// precedes the body. Without it, only the body is written and the headers are kept in
	    /// messageHeaders.
	    /// </summary>
	    private void PostToFile(string pth)
	    {
		    RCD inputDataStream = this.wQ();

		    RCB fos = null;

		    try
		    {
			    fos = new RCB(new RBz(pth));

			    if (includeHeaders)
			    {
				    inputDataStream = BufferStream(inputDataStream);

				    this.kA("Content-Length: " + encodedLength + RHH.d + Jc);
				    fos.PC(jc("POST"));
				    byte[] buf = new byte[4096];
				    int nread = 0;

				    while ((nread = inputDataStream.EF(buf, 0, buf.Length)) > 0)
					    fos.EN(buf, 0, nread);
			    }
			    else
			    {
				    byte[] buf = new byte[4096];
				    int nread = 0;
				    long inread = 0;

				    while ((nread = inputDataStream.EF(buf, 0, buf.Length)) > 0)
				    {
					    fos.EN(buf, 0, nread);
					    inread += nread;
				    }

				    this.kA("Content-Length: " + inread + RHH.d + Jc);
				    messageHeaders = o("POST");
			    }
		    }
		    catch (Exception e)
		    {
			    throw new RBi(614, RBi.U(e));
		    }
		    finally
		    {
			    try
			    {
				    /*
				    * We might not know the message digest until after
				    * we are done doing the encoding. In this case, we
				    * need to get it now.
				    */
				    if (glf == null)
				    {
					    glf = gml.J();
				    }

				    inputDataStream.tG();
				    if (tempEncodeFile != null)
				    {
					    try
					    {
						    tempEncodeFile.q();
						    tempEncodeFile = null;
					    }
					    catch (Exception)
					    {
					    }
				    }
			    }
			    catch (IOException)
			    {
			    }

			    try
			    {
				    if (fos != null)
				    {
					    fos.tG();
				    }
			    }
			    catch (IOException)
			    {
			    }
		    }
        }
        

	    /// <summary>
	    /// With a restart directory set, the etag is cleared so wt builds and persists a fresh
	    /// request before sending. Otherwise the request is posted directly.
	    /// </summary>
	    public void wM()
	    {
		    if (glw.Length > 0)
		    {
			    etag = "";
			    wt();
		    }
		    else
		    {
			    RCD resp = this.wQ();
			    PostStream(resp);
		    }
	    }

	    /// <summary>
	    /// Renders each byte as two lowercase hex digits. For example, {0x0A, 0xFF} gives "0aff".
	    /// </summary>
	    private string ToHex(byte[] bytes)
	    {
		    System.Text.StringBuilder sb = new System.Text.StringBuilder(bytes.Length * 2);
		    foreach (byte b in bytes)
			    sb.AppendFormat("{0:x2}", b);
		    return sb.ToString();
	    }

	    /// <summary>
	    /// Has two modes. With etag empty, the request is built once and its body, headers, URL and
	    /// verification data are saved under glw as &lt;etag&gt;.body, .headers, .url and .info.
	    /// With etag set, the saved state is reloaded. Both modes then post the saved body with an
	    /// Etag header and a Content-Range. The etag is returned so a caller can resume with it.
	    /// </summary>
	    public string wt()
	    {
		    string headers = "";

		    if (etag.Length == 0)
		    {
			    RBz restartDir = new RBz (glw);
			    if (!restartDir.w())
				    restartDir.bS ();

			    RBz urlfile = RBz.c(glw);
			    RBz headersfile = RBz.c(glw);
			    RBz bodyfile = RBz.c(glw);
			    RBz infofile = RBz.c(glw);

			    RCD inputDataStream = BuildRequestStream (false);

			    RCB bodyOut = null;
			    RCB headersOut = null;
			    RCB urlOutputStream = null;
			    RCB infoOut = null;

			    try
			    {
				    bodyOut = new RCB(bodyfile);
				    byte[] buf = new byte[4096];
				    int nread = 0;

				    while ((nread = inputDataStream.EF(buf, 0, buf.Length)) > 0)
				    {
					    bodyOut.EN(buf, 0, nread);
				    }

				    headersOut = new RCB(headersfile);
				    headers = Jc;
				    headersOut.PC(RHz.Ho(headers));

				    urlOutputStream = new RCB(urlfile);
				    urlOutputStream.PC(RHz.Ho(KP()));

				    // The MIC may only be known after the body has been fully read, so it is
				    // fetched here before II() writes it into the .info data.
				    if (glf == null)
				    {
					    glf = gml.J();
				    }

				    RCU temp = new RCU();

				    temp.bO("<RestartMDNVerificationData>\n");
				    temp.bO("<MessageId>" + gmc + "</MessageId>\n");
				    temp.bO("<MDNTo>" + P + "</MDNTo>\n");
				    temp.bO("<OriginalContentMIC>" + II () + "</OriginalContentMIC>\n");
				    temp.bO("<OriginalMDNOptions>" + o() + "</OriginalMDNOptions>\n");
				    if (!RHz.Lx(customData))
					    temp.bO("<CustomData>" + customData + "</CustomData>\n");
				    temp.bO("</RestartMDNVerificationData>\n");

				    infoOut = new RCB(infofile);
				    infoOut.PC(RHz.Hf(temp.p()));
			    }
			    catch (Exception e)
			    {
				    headersfile.q();
				    bodyfile.q();
				    urlfile.q();
				    infofile.q();
				    throw new RBi(614, RBi.U(e));
			    }
			    finally
			    {
				    // When gml has no MIC, glf falls back to bytes that iwP.B makes from a fresh
				    // RHz.I value, so the etag below still has a hex part.
				    if (glf == null)
				    {
					    glf = gml.J();
					    if (glf == null)
					    {
						    string mi = RHz.I ();
						    glf = iwP.B (RHz.Hf (mi));
					    }
				    }

				    try
				    {
					    if (inputDataStream != null)
					    {
						    inputDataStream.tG();
					    }
				    }
				    catch (IOException)
				    {
				    }

				    try
				    {
					    if (urlOutputStream != null)
					    {
						    urlOutputStream.tG();
					    }
				    }
				    catch (IOException)
				    {
				    }

				    try
				    {
					    if (bodyOut != null)
					    {
						    bodyOut.tG();
					    }
				    }
				    catch (IOException)
				    {
				    }

				    try
				    {
					    if (headersOut != null)
					    {
						    headersOut.tG();
					    }
				    }
				    catch (IOException)
				    {
				    }

				    try
				    {
					    if (infoOut != null)
					    {
						    infoOut.tG();
					    }
				    }
				    catch (IOException)
				    {
				    }

				    // The etag combines the encoded partner id with the MIC in hex, so the same
				    // payload to the same partner maps to the same file names. Existing files with
				    // those names are deleted before the temporary files are moved into place.
				    etag = RHz.xL (RHz.Ho (glj)) + "_" + ToHex (glf);

				    if (Y(iHB.glr))
				    {
					    glu.U(".etag", RHz.Ho (etag));
				    }

				    string path = Path.Combine (glw, etag);

				    RBz fouturlfile = new RBz (path + ".url");
				    if (fouturlfile.w())
				        fouturlfile.q ();
				    RBR.J (urlfile, fouturlfile);

				    RBz finheadersfile = new RBz (path + ".headers");
				    if (finheadersfile.w())
				        finheadersfile.q ();
				    RBR.J (headersfile, finheadersfile);

				    RBz finbodyfile = new RBz (path + ".body");

				    if (finbodyfile.w())
				        finbodyfile.q ();
				    RBR.J (bodyfile, finbodyfile);

				    RBz finheadingfile = new RBz (path + ".info");
				    if (finheadingfile.w())
				        finheadingfile.q ();
				    RBR.J (infofile, finheadingfile);
			    }
		    }
		    else
		    {
			    // Restores the MIC, options, MDN address and message id saved by the first run.
			    // Read errors are ignored and leave the current values in place. The message id
			    // goes through z, so a stored id starting with '@' would be renewed.
			    RBz infofilewanted = new RBz(Path.Combine(glw, etag + ".info"));

			    try
			    {
				    if (infofilewanted.w())
				    {
					    iNz minh = new iNz(null, this);

					    minh.fn(true);
					    minh.fk(infofilewanted.bb());

					    if (minh.Bc("/RestartMDNVerificationData/CustomData"))
						    customData = minh.FY();

					    minh.Bj("/RestartMDNVerificationData/OriginalContentMIC");

					    string mic = minh.FY();
					    if (mic != null)
						    Oq(mic);

					    minh.Bj("/RestartMDNVerificationData/OriginalMDNOptions");
					    string o = minh.FY();
					    if (o != null)
						    J(o);
			
					    minh.Bj("/RestartMDNVerificationData/MDNTo");
					    string md = minh.FY();
					    if (md != null)
						    I(md);
			
					    minh.Bj("/RestartMDNVerificationData/MessageId");
					    string messageId = minh.FY();
					    if (messageId != null)
						    z(messageId);
				    }
			    }
			    catch (Exception)
			    {
			    }

			    if (!glu.L())
				    glu.c();
			    else
				    glu.M();

			    RCH headersFile = null;
			    RCH urlInputStream = null;

			    try
			    {
				    headersFile = new RCH(Path.Combine(glw, etag + ".headers"));

				    RBV hstr = new RBV();
				    byte[] buf = new byte[4096];
				    int nread = 0;

				    while ((nread = headersFile.kP(buf)) > 0)
				    {
					    hstr.X(buf, 0, nread);
				    }

				    headers = hstr.q();

				    // The saved URL is used only when no URL is currently set.
				    if (KP().Length == 0)
				    {
					    urlInputStream = new RCH(Path.Combine(glw, etag + ".url"));

					    hstr.B();

					    while ((nread = urlInputStream.kP(buf)) > 0)
					    {
						    hstr.X(buf, 0, nread);
					    }

					    jV(hstr.q());
				    }
			    }
			    catch (Exception e)
			    {
				    throw new RBi(303, RBi.U(e));
			    }
			    finally
			    {
				    try
				    {
					    if (headersFile != null)
					    {
						    headersFile.tG();
					    }
				    }
				    catch (IOException)
				    {
				    }

				    try
				    {
					    if (urlInputStream != null)
					    {
						    urlInputStream.tG();
					    }
				    }
				    catch (IOException)
				    {
				    }
			    }
		    }

		    headers = ROG.g ("Etag", "\"" + etag + "\"") + headers;
		    this.kA(headers);

		    // The U(KP()) call runs with jD(false), and the earlier Kg() value is restored even if
		    // the call throws.
		    bool lli = Kg();
		    this.jD(false);

		    try
		    {
			    U(KP());
		    }
		    finally
		    {
			    this.jD(lli);
		    }

		    RCi minhdrs = new RCi();
		    ifT.U(minhdrs, dw());

		    // The Content-Length of that reply becomes the start offset. For example, with a
		    // 1000-byte body and a reply length of 400, the header is "bytes 400-999/1000" and 400
		    // is passed to bodyFile.dP. Offsets at or beyond the file size become fsize - 1,
		    // negative ones become 0, and an empty file gives "bytes 0-0/0".
		    long size = 0;
		    string tempsize = ROG.T(minhdrs, "Content-Length");
		    if (tempsize != null && !tempsize.Equals(""))
		    {
			    size = RHz.Hw(tempsize);
		    }
		    if (size < 0)
		    {
			    size = 0;
		    }

		    RCD bodyFile = null;

		    try
		    {
			    RBz bodyfile = new RBz(Path.Combine(glw, etag + ".body"));
			    long fsize = bodyfile.t;
			    long newTop = fsize - 1;

			    if (size >= fsize)
			    {
				    size = newTop;
			    }
			    if (fsize == 0)
			    {
				    size = 0;
				    newTop = 0;
			    }

			    bodyFile = new RCH(bodyfile);

			    headers = ROG.g ("Content-Range", "bytes " + size + "-" + newTop + "/" + fsize) + headers;

			    if (size > 0)
			    {
				    bodyFile.dP(size);
			    }

			    Jc = headers;

			    if (Y(iHB.y))
			    {
				    if (logHeadersSeparately)
					    glu.I(".headers", Jc);

				    bodyFile = new RGR(bodyFile, glu, ".req", logHeadersSeparately ? null : Jc, true);
			    }

			    PostStream(bodyFile);
		    }
		    catch (RBi temp2)
		    {
			    throw temp2;
		    }
		    catch (Exception e)
		    {
			    throw new RBi(303, RBi.U(e));
		    }
		    finally
		    {
			    try
			    {
				    bodyFile.tG();
			    }
			    catch (Exception)
			    {
			    }
		    }

		    return etag;
	    }

	    /// <summary>
	    /// Sends the request, parses the reply into r, and runs the receipt check. Failures from
	    /// any step, or an inherited lan error, are logged and written as InSitu failure files
	    /// before being rethrown. The input stream and any temporary encode file are released in
	    /// every case.
	    /// </summary>
	    private void PostStream(RCD istream)
	    {
		    bool sentUsingInSitu = false;

		    if (gnc != null)
		    {
			    gna = new RBV();
		    }

		    gnb = new RBV();

		    RBi posterror = null;

		    try
		    {
			    // When Ka() is false, the body is buffered first through BufferStream, and that
			    // returned stream replaces istream so the finally block closes it.
			    if (Ka())
			    {
				    g(istream);
			    }
			    else
			    {
				    istream = BufferStream(istream);
				    g(istream);
			    }

			    this.kA(Jc);
			    this.T(KP());

			    // In restart mode wt has already fetched the MIC, so it is fetched here only for
			    // ordinary and certificate-exchange sends.
			    if (glw.Length == 0 || cemMode == 1 || cemMode == 2)
			    {
				    if (glf == null)
				    {
					    glf = gml.J();
				    }
			    }

			    if (Y(iHB.glo))
				    glu.I(".log", "\r\nTransmission was successful.\r\n");

			    if (gnc != null)
			    {
				    sentUsingInSitu = true;
				    e("", gnc.V.B, false);

				    if (gnc.V.W != null)
					    e("", gnc.V.W, false);
			    }

			    // r must come from this reply before VerifyReceipt runs, since every check there
			    // reads r.
			    r = new iCC(this.dw(), this.dC(), false);

			    VerifyReceipt(false);

			    if (Y(iHB.glo))
			    {
				    if (!P.Equals("") && gll.Equals(""))
				    {
					    if (N.ToLower(CultureInfo.InvariantCulture).IndexOf("signed-receipt-protocol", StringComparison.Ordinal) != -1)
						    glu.I(".log", "The MDN was signed and was successfully verified.");
					    else 
						    glu.I(".log", "The MDN was successfully verified.");
				    }
				    else if (!gll.Equals(""))
					    glu.I(".log", "Verification of receipt is pending an asynchronous MDN.");
			    }

		    }
		    catch (IOException e)
		    {
			    posterror = new RBi(e);
		    }
		    catch (Exception e)
		    {
			    posterror = new RBi(e);
		    }
		    finally
		    {
			    g(null);
			    try
			    {
				    if (istream != null)
				    {
					    istream.tG();
					    istream = null;
				    }
			    }
			    catch (IOException)
			    {
			    }
			    try
			    {
				    if (tempEncodeFile != null)
				    {
					    try
					    {
						    tempEncodeFile.q();
						    tempEncodeFile = null;
					    }
					    catch (Exception)
					    {
					    }
				    }
			    }
			    catch (Exception)
			    {
			    }

			    if (lan != null)
			    {
				    posterror = lan;
			    }

			    if (posterror != null)
			    {
				    string err = posterror.T();
				    Ju = "" + Ju + "[AS2Sender] ERROR: " + err + RHH.d;
				    if (Y(iHB.glo))
					    glu.I(".log", "\r\n\r\nFAILURE: " + err);
				    if (Y(iHB.glp))
					    glu.I(".err", "FAILURE: " + err);

				    // The InSitu failure files are written only if the request never reached the
				    // point where the sent files were recorded.
				    if (gnc != null && !sentUsingInSitu)
				    {
					    if (gnc.V.M != null)
					    {
						    for (int i = 0; i < gnc.V.M.Count; i++)
						    {
							    RTe x = (RTe)gnc.V.M[i];
							    e(err, x, false);
						    }
					    }

					    if (gnc.V.W != null)
						    e(err, gnc.V.W, false);

					    e(err, gnc.U, false);

					    Ju = "" + Ju + "[AS2Sender, InSitu] Results of moving file: " + gnd.Gn (gnc);
				    }
			    }

			    if (posterror != null)
				    throw posterror;
		    }
	    }

	    public RCD qx(RCQ ostream)
	    {
		    try
		    {
			    ostream.AV ();
			    return new RCj(ostream.X());
		    }
		    catch (IOException e)
		    {
			    throw new RBi(e, 751, "Error reading stream.");
		    }
	    }

	    /// <summary>
	    /// Inflates data according to an encoding name. It returns false, leaving output untouched,
	    /// for empty data, an empty name, or a name containing neither "gzip" nor "deflate". A name
	    /// containing "gzip" takes the gzip path even if it also says "deflate". For deflate alone,
	    /// inflation starts at byte 0.
	    /// </summary>
	    public static bool p(byte[] handlecompression, string _value, RCQ output)
	    {
		    if (handlecompression == null || handlecompression.Length == 0 || RHz.Lx (_value))
			    return false;
		    _value = _value.ToLower (CultureInfo.InvariantCulture);

		    if (!_value.Contains ("gzip") && !_value.Contains ("deflate"))
			    return false;
		    int i = 0;

		    if (_value.Contains("gzip"))
		    {
			    byte[] data = handlecompression;

			    // reading gzip header
			    if (data[i++] != 31 || (data[i++] != 139 || data[i++] != 8))
				    throw new RBi(102, "The GZIP header is invalid.");

			    int flags = data[i++];

			    if ((flags & 208) != 0)
				    throw new RBi(102, "The GZIP header is invalid.");

			    i += 4;		// Skip modification time
			    i++;		// Skip extra flags
			    i++;		// Skip OS
					
			    if ((flags & 4) != 0)
			    {
				    // skip extra headers
				    byte i2 = data[i++];
				    if (i2 == -1)
					    throw new RBi(102, "The GZIP header is invalid.");
				    byte n2 = (byte) (i2 & 255);

				    byte n1 = data[i++];
				    if (n1 == -1)
					    throw new RBi(102, "The GZIP header is invalid.");
				    int n = (byte) (n1 & 255);
				    // The extra-field length is little-endian. For example, bytes 6 and 0 give
				    // total 6, so six bytes are skipped.
				    int total = n2 + (n << 8);
				    for (int k = 0; k < total; k++)
					    i++;
			    }
			    if ((flags & 8) != 0)
			    {
				    // skip file name
				    while ((i < data.Length) && (data[i++] != 0))
				    {
				    }
			    }
			    if ((flags & 16) != 0)
			    {
				    // skip comment
				    while ((i < data.Length) && (data[i++] != 0))
				    {
				    }
			    }
			    if ((flags & 2) != 0)
			    {
				    // skip header CRC
				    i += 2;
			    }
		    }
		    // now inflater reads from handlecompression + i

		    RAf inf = new RAf();
		    byte[] outdata = new byte[65536];

		    inf.U(handlecompression, i, handlecompression.Length - i);

		    int nread = 0;

		    // Blocks of up to 64 KB are written until inf.h() returns 0, so output receives the
		    // whole inflated content.
		    do
		    {
			    nread = inf.T(outdata, 0, outdata.Length);
			    output.EN(outdata, 0, nread);
		    }
		    while (inf.h() > 0);

		    return true;
	    }

	    public void qI(RTl value)
	    {
		    gnc = value;
	    }

	    public void qz(RTA value)
	    {
		    gnd = value;
	    }

	    /// <summary>
	    /// Writes one InSitu file named from gnd.D() and file.s. The suffix is "_send" when both
	    /// AS2 ids are equal and non-empty. Upload entries get ".uld"; status lines get ".sts";
	    /// other entries get "_P.sts" on success and "_N.sts" when msg holds an error. An existing
	    /// file of that name is replaced.
	    /// </summary>
	    protected void e(string msg, RTO file, bool line)
	    {
		    string name = gnd.D();

		    // Entries of kind RTP.T are written only when there is an error message.
		    if (file.A == RTP.T && msg.Equals(""))
			return;

		    name += file.s;

		    if (gli.Equals(glj) && !gli.Equals(""))
		    {
			    name += "_send";
		    }

		    if (file is RTe)
		    {
			    name += ".uld";
		    }
		    else if (line)
		    {
			    name += ".sts";
		    }
		    else
		    {
			    name += msg.Equals("") ? "_P.sts" : "_N.sts";
		    }

		    byte[] data;

		    // For an upload entry of kind RTP.n, the captured reply (gna) is written. With several
		    // payloads, the payload file with index X - 1 is read from the payload directory.
		    // Otherwise the single payload's bytes or file are used. A missing multi-payload file
		    // writes nothing.
		    if (file is RTe && !line)
		    {
			    if (((RTe) file).c == RTP.n)
			    {
				    data = gna.h();
			    }
			    else if (gnc.T.Count > 1)
			    {
				    try
				    {
					    int curpay = ((RTe) file).X - 1;
					    string fn = (string) gnc.T[curpay];

					    FileStream s = new FileStream(Path.Combine(this.Jq, fn), FileMode.Open, FileAccess.Read);
					    data = new byte[s.Length];
					    s.Read(data, 0, (int) s.Length);
					    s.Close();
				    }
				    catch (Exception)
				    {
					    data = null;
				    }
			    }
			    else if (glg.L() != null && glg.L().Length != 0)
			    {
				    data = glg.L();
			    }
			    else if (glg.K() != null)
			    {
				    FileStream s = new FileStream(glg.K(), FileMode.Open, FileAccess.Read);
				    data = new byte[s.Length];
				    s.Read(data, 0, (int) s.Length);
				    s.Close();
			    }
			    else
				    data = null;
		    }
		    else if (file is RTe && line && !verifyingReceipt)
		    {
			    if (((RTe) file).c == RTP.n)
			    {
				    data = gnb.h();
			    }
			    else
			    {
				    data = RHz.Hf(r.D());
			    }
		    }
		    else if (file is RTe && line && verifyingReceipt)
		    {
			    RBV o = new RBV();

			    if (((RTe) file).c == RTP.n)
			    {
				    o.U(RHz.Hf(r.Y() + RHH.d));
			    }

			    o.U(r.X());

			    data = o.h();
		    }
		    else
		    {
			    data = RHz.Hf(msg);
		    }

		    if (data != null)
		    {
			    FileStream o = new FileStream(name, FileMode.Create, FileAccess.Write, FileShare.None);
			    o.Write(data, 0, data.Length);
			    o.Close();
		    }
	    }
        
		/// <summary>
		/// These are LogOptions tokens, matched as substrings by Y. "all" turns every one on, and
		/// it is the default value of logOptions.
		/// </summary>
		protected internal static string gln = "all";
		protected internal static string glo = "status";
		protected internal static string glp = "errors";
		protected internal static string y = "request";
		protected internal static string d = "payload";
		protected internal static string glq = "mdn";
		protected internal static string glr = "etag";

		public iBA glg = new iBA();
		private iBm cemInfo = new iBm();
		private string selfProfile = "";
		private string partnerProfile = "";

		protected internal bool A = true;
		public const int gkz = 0;
		public const int G = 1;

		public const int gla = 0;
		public const int S = 1;
		public const int l = 2;

		public string gli = "";

		public string glj = "";

		/// <summary>
		/// glk holds the AS2-Version header value that wP sends. The setter accepts any string, and
		/// tC resets it to "1.2".
		/// </summary>
		public string glk = "1.2";
		public const string gle = "1.2";
		/// <summary>
		/// P is the Disposition-Notification-To value. When it is empty, no receipt is requested
		/// and no receipt options are sent.
		/// </summary>
		public string P = "";
		public string N = "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha-256, sha1";
		/// <summary>
		/// gll is the Receipt-delivery-option URL. When it is non-empty, the receipt is
		/// asynchronous and PostStream does not demand one in the HTTP reply.
		/// </summary>
		public string gll = "";

		/// <summary>
		/// An override for the body's Content-Type. BuildMultipartStream sets it to the
		/// multipart/related type, and BuildRequestStream uses it in place of glg.J() whenever it
		/// is non-empty.
		/// </summary>
		public string i = "";

		/// <summary>
		/// The MIC bytes of the last built message, interpreted through micAlgorithm. They are
		/// cleared at the start of each build and filled from gml.J() after encoding when not set
		/// earlier.
		/// </summary>
		protected internal byte[] glf;

		protected internal iCC glm = new iCC();
		private string logOptions = iHB.gln;

		public string glt = "";

		public string glv = "";

		public string glw = "";
		private RCi attachments = new RCi();
		private string lastMessageId = "";

		/// <summary>
		/// The encoded or hashed form of the current message id, used for log names and for the
		/// stored async and restart data.
		/// </summary>
		public string L = "";

		public string gmc = "";
		private bool logHeadersSeparately;
		private bool quoteEncodedMessageId = true;
		private RCi headerNames = new RCi();
		private RCi headerValues = new RCi();
		public string Z = "";

		/// <summary>
		/// A running debug text returned by the DebugInfo setting. It grows with each build and
		/// verification and is never trimmed here.
		/// </summary>
		protected internal string Ju = "";
		/// <summary>
		/// Header names used by wP and On. An empty JF suppresses the whole AS2 header block, and
		/// an empty JJ or JF also disables the matching id check in BuildRequestStream.
		/// </summary>
		protected internal string JJ = "AS2-From";
		protected internal string JF = "AS2-To";
		protected internal string JV = "AS2-Version";
		protected internal string JT = "EDIINT-Features";
		protected internal string Ja = "CEM, multiple-attachments, AS2-Reliability";
		/// <summary>
		/// The size must match the number of names ri writes.
		/// </summary>
		private string[] reservedHeaders = new string[16];
		protected internal string Jc = "";
		private string etag = "";
		private string encodeTempDir = "";
		private bool sendTransferEncoding = true;
		private bool includeHeaders = true;
		private string messageHeaders = "";

		private string customData = "";

		private bool useQuotesInHeaders = true;

		private string requiredSignatureAlgorithms = "";

		private string rsaHashAlgorithm = "sha256";
		private string mgf1HashAlgorithm = "";
		private string oaepParams = "";
		protected internal iCC r;
		private bool acceptAnySignerCert;
		/// <summary>
		/// The InSitu settings: MyId (Jd), Data-Dir (Jw), Request-Dir (JG), Log-Dir (Jh),
		/// Status-Dir (Je), Archive-Dir (JK) and Payload-Dir (Jq). PrepareInSitu and the
		/// InSitu-File setting copy all of them into gnd.
		/// </summary>
		protected internal string Jd = "";
		protected internal string Jw = "";
		protected internal string JG = "";
		protected internal string Jh = "";
		protected internal string Je = "";
		protected internal string JK = "";
		protected internal string Jq = "";
		private bool normalizeMic;

		/// <summary>
		/// Codes: 0 none, 1 sha1, 2 md5, 3 sha-224, 4 sha-256, 5 sha-384, 6 sha-512.
		/// </summary>
		private int micAlgorithm;

		protected internal iBC glu;

		public int glx;

		public iTs glz;

		private iTs alternateReceiptSignerCert;
		private int receiptSignerCertType;

		private bool hashLogNames;
		protected internal bool gme;
		private bool binarySignature;
		/// <summary>
		/// The ApplyB64Encoding setting. It selects base64 part encoding in multipart bodies and
		/// the base64 wrapper for unsecured sends.
		/// </summary>
		protected internal bool C;
		private int sslAcceptServerCertType;
		private ixO multipartBuilder;
		protected internal RPe gml;
		private RBz tempEncodeFile;
		private Riw listener;
		private long encodedLength;
		/// <summary>
		/// 0 means a normal payload, 1 a certificate-exchange request, and 2 a certificate-exchange
		/// response. qV, qa and PostToFile restore 0 in finally blocks.
		/// </summary>
		private int cemMode;
		private bool allowMdnWarnings;
		private bool acceptAnyHashAlgorithm;
		/// <summary>
		/// Copies of the reply (gna, InSitu only) and of the request (gnb), filled by Gy and GW
		/// during PostStream and read by e.
		/// </summary>
		protected internal RBV gna;
		protected internal RBV gnb;
		/// <summary>
		/// gnc is the active InSitu test, and gnd holds its directory settings. Null gnc means
		/// ordinary sending, and every InSitu write is skipped.
		/// </summary>
		protected RTl gnc;
		protected RTA gnd;
		private bool verifyingReceipt;

	}
}
