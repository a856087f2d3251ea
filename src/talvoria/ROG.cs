/*
 * Configures and runs PKCS #7 style signing, encryption, decryption and signature checking over
 * data that carries MIME-style headers. Settings are kept in fields until an operation runs, and
 * they can be set through the typed setters or through the name-based dispatcher QZ, which reads
 * and writes the same fields. Each public action goes through ek, which clears the last digest,
 * opens the working streams in gm, runs the matching worker and then finalizes in gd. Each worker
 * either hands off to a lazily created ROx when the base class reports Crypto API mode, or builds
 * an RPe writer or RPD reader from the fields and copies data between the streams. Results such as
 * output headers, the signer certificate and certificate lists are written back into fields for
 * later reads.
 */
using System;
using System.Globalization;
using System.IO;
using System.Collections;
namespace talvoria
{
    /// <summary>
    /// Holds the configuration, the working streams and the results of the operations. The base
    /// class RHH supplies T() and e(bool), which this class uses to choose between its own
    /// implementation and the Crypto API path.
    /// </summary>
    internal sealed class ROG : RHH
    {
        public const int A = 0;

        public const int Q = 1;

        public const int jph = 0;

        public const int j = 1;

        public const int t = 2;

        public const int x = 3;

        public const int C = 4;

        public const int u = 5;

        public const int jpi = 6;

        public const int jpp = 0;

        public const int S = 1;

        /// <summary>
        /// jpj through jpo take the values 0 to 9, the same values ek dispatches on, although ek
        /// compares against the literal numbers.
        /// </summary>
        internal const int jpj = 0;

        internal const int jpk = 1;

        internal const int y = 2;

        internal const int B = 3;

        internal const int jpl = 4;

        internal const int G = 5;

        internal const int jpm = 6;

        internal const int jpn = 7;

        internal const int H = 8;

        internal const int jpo = 9;

        /// <summary>
        /// Action code of the operation in progress. ek sets it before gm runs and sets it back to
        /// 0 after gd. gm and gd skip the Crypto API begin and end calls while it is 8.
        /// </summary>
        protected internal int jpq = 0;

        /// <summary>
        /// Key length in bits that f() derives from the encryption algorithm name; it is 0 when the
        /// name has no known length.
        /// </summary>
        protected internal int jpr = 0;

        /// <summary>
        /// Set to the opposite of jps when ApplyB64Encoding is written through QZ, and passed to
        /// the writer through Tj in every signing path.
        /// </summary>
        protected internal bool s;

        /// <summary>
        /// Passed as the sixth argument to RPe.o in every encoding path.
        /// </summary>
        protected internal bool jps = true;

        /// <summary>
        /// Hash algorithm code read by ea: values 1 to 6 select a digest name, and any other value
        /// makes ea return without hashing. FT and FK reset it to 0.
        /// </summary>
        protected internal int P = 0;

        /// <summary>
        /// Passed to the writer through TS when signing. QZ refuses to read or write it while
        /// Crypto API mode is active.
        /// </summary>
        protected internal bool W = true;

        /// <summary>
        /// When false, FL and FT pass an empty header string to the writer instead of jqw; FK
        /// always passes jqw.
        /// </summary>
        protected internal bool O = true;

        /// <summary>
        /// True when gm created the input stream itself. This tells gd and the error path in ek to
        /// close it.
        /// </summary>
        protected internal bool jpt = false;

        /// <summary>
        /// True when gm created the output stream itself. gd then captures its bytes into
        /// outputData and closes it.
        /// </summary>
        protected internal bool jpu = false;

        /// <summary>
        /// Forwarded to the writer through TY. PrepareInternalHeaders also uses it to decide
        /// whether file type detection runs and whether content headers are encapsulated.
        /// </summary>
        protected internal bool jpv = true;

        protected internal bool V = true;

        protected internal bool jpw;

        /// <summary>
        /// When true, the encoding paths write the writer's header block to the output stream ahead
        /// of the body instead of storing it in jql. The decoding paths then peel headers off the
        /// front of the input with gp.
        /// </summary>
        protected internal bool l = false;

        /// <summary>
        /// Forwarded to readers through JJ in the decrypt and verify paths.
        /// </summary>
        protected internal bool jpx = true;

        /// <summary>
        /// Forwarded to readers through Ju in Fz and gF; Fq resets it to true.
        /// </summary>
        protected internal bool m = true;

        protected internal bool jpy = false;

        /// <summary>
        /// Forwarded to the writer through TH.
        /// </summary>
        protected internal bool jpz = false;

        /// <summary>
        /// Forwarded to readers through JL.
        /// </summary>
        protected internal bool jqa = false;

        /// <summary>
        /// Forwarded to readers through JE, and to the detached verifier in q(byte[], byte[])
        /// through w.
        /// </summary>
        protected internal bool jqb = false;

        /// <summary>
        /// Forwarded to the writer through Tu.
        /// </summary>
        protected internal bool jqc = true;

        /// <summary>
        /// Checked by gm: when false, an existing output file stops the operation before any stream
        /// is opened.
        /// </summary>
        private bool overwrite = true;

        /// <summary>
        /// Read only by Fc, which passes it to the RPY extractor.
        /// </summary>
        private bool useAlgorithmOids = false;

        /// <summary>
        /// Forwarded through JT in gI and gF.
        /// </summary>
        private bool verifyCertChain = false;

        /// <summary>
        /// Forwarded through JA, and only in gI.
        /// </summary>
        private bool normalizeMic = false;

        private string oaepRsaHashAlgorithm = "sha256";

        private string oaepMgf1HashAlgorithm = "";

        private string oaepParams = "";

        /// <summary>
        /// Recomputed by PrepareInternalHeaders at the start of each internal encrypt, sign or
        /// sign-and-encrypt run. The signing paths then pass it to the writer through TT.
        /// </summary>
        private bool encapsulateContentHeaders = false;

        /// <summary>
        /// Forwarded to the writer through L when signing; QZ reads and writes it as an integer.
        /// </summary>
        private int signerInfoType;

        /// <summary>
        /// Forwarded to the writer through X when encrypting.
        /// </summary>
        private int recipientInfoType = 0;

        /// <summary>
        /// Caller-supplied input stream set by e(RCD). When it is non-null, gm uses it in
        /// preference to inputFile and inputData and does not mark it for closing.
        /// </summary>
        protected internal RCD E = null;

        /// <summary>
        /// Caller-supplied output stream set by v(RCD). When it is non-null, gm skips the overwrite
        /// check and gd leaves outputData unchanged.
        /// </summary>
        protected internal RCD jrd = null;

        /// <summary>
        /// Created in the constructor with a null first argument; only eG touches it afterwards.
        /// </summary>
        protected internal ixO jre;

        /// <summary>
        /// Certificate used as the signing identity, and passed to readers through Y in the decrypt
        /// paths. M rejects any certificate whose vi() is true.
        /// </summary>
        protected internal iTs jrf = null;

        /// <summary>
        /// Signer certificate reported by the last verification. GetKnownSignerCerts also adds it,
        /// so a value set with J or left over from an earlier verify feeds the next one until Fq
        /// clears it.
        /// </summary>
        protected internal iTs jrg = null;

        /// <summary>
        /// Set by n() and passed to the reader through L only in Fz.
        /// </summary>
        protected internal iTs jrh = null;

        protected internal iTs jri = null;

        /// <summary>
        /// Headers describing the input. gp parses them from the stream, bd and eS turn them into
        /// text for readers, and PrepareInternalHeaders clones them as the base of the internal
        /// header block.
        /// </summary>
        protected internal RCi jqk = new RCi();

        /// <summary>
        /// Headers produced by the last operation. GJ adds to this list, and bA, bw, bS and bT read
        /// it.
        /// </summary>
        protected internal RCi jql = new RCi();

        /// <summary>
        /// Content-Type override that PrepareInternalHeaders applies when it is non-empty.
        /// </summary>
        protected internal string jqm = "";

        /// <summary>
        /// Content-Transfer-Encoding override that PrepareInternalHeaders applies when it is
        /// non-empty. When set, it also turns on header encapsulation for signing.
        /// </summary>
        protected internal string jqn = "";

        /// <summary>
        /// Forwarded to readers through JP in Fz and gF.
        /// </summary>
        private bool processTransferEncoding = true;

        /// <summary>
        /// Recipient certificates. D appends one parsed from bytes, and gS requires at least one
        /// whose xx() is non-empty before an internal encrypt.
        /// </summary>
        protected internal RCi jqr = new RCi();

        /// <summary>
        /// Certificate list reported by the last verification, either from the reader's sd() or
        /// from the detached verifier.
        /// </summary>
        protected internal RCi jqs = new RCi();

        /// <summary>
        /// Declared as object and created on first use by GetCryptoApiProcessor.
        /// </summary>
        private object cryptoApiProcessor = null;

        /// <summary>
        /// Kept only when the constructor's owner object is an ROl. Otherwise it stays null, FG
        /// then drops messages, and the RPD and RPY instances receive null.
        /// </summary>
        private ROl owner;

        private string inputFile = "";

        private byte[] inputData = RHH.kzw;

        private string outputFile = "";

        private byte[] outputData = RHH.kzw;

        /// <summary>
        /// Working input stream for the current operation. gm chooses it, and gg may replace it
        /// with a wrapper that has pushed the peeked bytes back.
        /// </summary>
        private RCD inputStream = null;

        private RCD outputStream = null;

        /// <summary>
        /// When true, gd also closes an input stream that the caller supplied.
        /// </summary>
        private bool closeInputStream = false;

        /// <summary>
        /// When true, gd also closes an output stream that the caller supplied.
        /// </summary>
        private bool closeOutputStream = false;

        /// <summary>
        /// Set only while gI runs, so that J can push an updated signer certificate list into the
        /// running verifier. gI's finally block clears it.
        /// </summary>
        private RPD activeVerifier = null;

        protected internal string i = "";

        protected internal string jqt = "";

        protected internal string N = "";

        /// <summary>
        /// Encryption algorithm identifier produced by f(). Fq sets the default through f("3DES"),
        /// and Fz replaces it with what the reader reports.
        /// </summary>
        protected internal string jqu = "";

        /// <summary>
        /// Signature hash algorithm identifier produced by Gp. Fq sets the default to "SHA256", and
        /// the detached verify replaces it with the result's algorithm.
        /// </summary>
        protected internal string jqv = "";

        /// <summary>
        /// Internal header block text. Fq sets a plain-text default, and PrepareInternalHeaders
        /// rebuilds it before each internal encode through action codes 2 to 4.
        /// </summary>
        protected internal string jqw = "";

        /// <summary>
        /// CSP name, reachable through QZ only in Crypto API mode.
        /// </summary>
        protected internal string jqx = "";

        /// <summary>
        /// Recipient certificate text forwarded to readers through JM.
        /// </summary>
        protected internal string d = "";

        /// <summary>
        /// Recipient certificate file name forwarded to readers through JY.
        /// </summary>
        protected internal string jqy = "";

        /// <summary>
        /// Capabilities text. QZ sets it, the signing writers receive it through TL, and each
        /// successful verification overwrites it.
        /// </summary>
        protected internal string jqz = "";

        /// <summary>
        /// Filled only by the detached verify in q(byte[], byte[]); QZ exposes it read-only.
        /// </summary>
        protected internal string jra = "";

        /// <summary>
        /// Filled only by Fz from the reader's ss(); QZ exposes it read-only.
        /// </summary>
        protected internal string jrb = "";

        /// <summary>
        /// Digest bytes. Fw clears them at the start of every ek run, and ea, the detached verify
        /// and g(...) set them.
        /// </summary>
        protected internal byte[] jrc = RHH.kzw;

        /// <summary>
        /// Extra certificates that callers can fill through L(). GetKnownSignerCerts puts their
        /// contents first in the list it builds.
        /// </summary>
        protected internal RCi jrj = new RCi();

        /// <summary>
        /// Lookup table from attribute object identifiers to short labels, filled in the
        /// constructor.
        /// </summary>
        protected internal Hashtable jrk = new Hashtable();

        /// <summary>
        /// Builds the instance on the base context, applies the defaults from Fq, and then fills
        /// the attribute label table.
        /// </summary>
        public ROG(object ownerObject, object context)
            : base(context)
        {
            // Any owner that is not an ROl is ignored, so owner stays null.
            if (ownerObject is ROl)
            {
                owner = (ROl)ownerObject;
            }
            jre = new ixO(null, context);
            Fq();
            // Maps object identifiers of common distinguished-name attributes to the short labels
            // shown, such as CN for 2.5.4.3.
            RBR.D(jrk, "1.2.840.113549.1.9.1", "E");
            RBR.D(jrk, "2.5.4.3", "CN");
            RBR.D(jrk, "2.5.4.6", "C");
            RBR.D(jrk, "2.5.4.7", "L");
            RBR.D(jrk, "2.5.4.8", "S");
            RBR.D(jrk, "2.5.4.9", "STREET");
            RBR.D(jrk, "2.5.4.10", "O");
            RBR.D(jrk, "2.5.4.11", "OU");
            RBR.D(jrk, "2.5.4.12", "T");
            RBR.D(jrk, "2.5.4.17", "PostalCode");
        }

        /// <summary>
        /// Public entry to QZ with the same behavior.
        /// </summary>
        public string h(RHB request)
        {
            return QZ(request);
        }

        /// <summary>
        /// Name-based property access. Each branch matches request.w(name); when request.T() is
        /// true it returns the current value as text, otherwise it stores the value taken from the
        /// request (U() for flags, e() or w() for text, D() for integers) and returns "". Unmatched
        /// names fall through to base.QZ.
        /// </summary>
        protected internal override string QZ(RHB request)
        {
            if (request.w("GenerateSignatureTimestamp"))
            {
                // base.T() false means Crypto API mode, in which this flag can be neither read nor
                // written.
                if (!base.T())
                {
                    throw new RBi(ROY.D, "Generating timestamps is not configurable when using the Crypto API.");
                }
                if (!request.T())
                {
                    this.W = request.U();
                    return "";
                }
                return W.ToString() ?? "";
            }
            if (request.w("IncludeHeaders"))
            {
                if (!request.T())
                {
                    this.l = request.U();
                    return "";
                }
                return l.ToString() ?? "";
            }
            if (request.w("UseRandomFilling"))
            {
                if (!request.T())
                {
                    this.m = request.U();
                    return "";
                }
                return this.m.ToString() ?? "";
            }
            if (request.w("RecipientCert"))
            {
                if (!request.T())
                {
                    this.d = request.e();
                    return "";
                }
                return d;
            }
            if (request.w("RecipientCertFile"))
            {
                if (!request.T())
                {
                    this.jqy = request.e();
                    return "";
                }
                return jqy;
            }
            if (request.w("ApplyB64Encoding"))
            {
                if (!request.T())
                {
                    this.jps = request.U();
                    // Keeps s as the negation of jps. For example, writing false stores jps =
                    // false and s = true.
                    this.s = !jps;
                    return "";
                }
                return jps.ToString() ?? "";
            }
            if (request.w("ParseInternalHeaders"))
            {
                if (!request.T())
                {
                    this.jpx = request.U();
                    return "";
                }
                return jpx.ToString() ?? "";
            }
            if (request.w("IncludeInternalHeaders"))
            {
                if (!request.T())
                {
                    this.O = request.U();
                    return "";
                }
                return O.ToString() ?? "";
            }
            // Read-only. A write matches no branch here and ends up in base.QZ.
            if (request.w("InputMessageSigned") && request.T())
            {
                return bq().ToString() ?? "";
            }
            if (request.w("InputMessageEncrypted") && request.T())
            {
                return bE().ToString() ?? "";
            }
            if (request.w("useOAEP"))
            {
                if (!request.T())
                {
                    this.jpy = request.U();
                    return "";
                }
                return jpy.ToString() ?? "";
            }
            // These three OAEP branches store the value without returning, so after a write
            // control continues to the final base.QZ call and its result is returned.
            if (request.w("OAEPRSAHashAlgorithm"))
            {
                if (request.T())
                {
                    return FI() ?? "";
                }
                ev(request.e());
            }
            else if (request.w("OAEPMGF1HashAlgorithm"))
            {
                if (request.T())
                {
                    return Fg() ?? "";
                }
                this.ex(request.e());
            }
            else if (request.w("OAEPParams"))
            {
                if (request.T())
                {
                    return Fp() ?? "";
                }
                this.eD(request.e());
            }
            else
            {
                if (request.w("NormalizeMIC"))
                {
                    if (request.T())
                    {
                        return normalizeMic.ToString() ?? "";
                    }
                    normalizeMic = request.U();
                    return "";
                }
                if (request.w("UsePSS"))
                {
                    if (!request.T())
                    {
                        this.jpz = request.U();
                        return "";
                    }
                    return jpz.ToString() ?? "";
                }
                if (request.w("RequireOAEP"))
                {
                    if (!request.T())
                    {
                        this.jqa = request.U();
                        return "";
                    }
                    return jqa.ToString() ?? "";
                }
                if (request.w("RequirePSS"))
                {
                    if (!request.T())
                    {
                        this.jqb = request.U();
                        return "";
                    }
                    return jqb.ToString() ?? "";
                }
                if (request.w("WrapDigestInfo"))
                {
                    if (request.T())
                    {
                        return z().ToString() ?? "";
                    }
                    this.q(request.U());
                    return "";
                }
                if (request.w("CloseInputStreamAfterProcess"))
                {
                    if (request.T())
                    {
                        return this.closeInputStream.ToString() ?? "";
                    }
                    this.closeInputStream = request.U();
                    return "";
                }
                if (request.w("CloseOutputStreamAfterProcess"))
                {
                    if (request.T())
                    {
                        return this.closeOutputStream.ToString() ?? "";
                    }
                    this.closeOutputStream = request.U();
                    return "";
                }
                if (request.w("SMIMECapabilities"))
                {
                    if (request.T())
                    {
                        return this.jqz;
                    }
                    this.jqz = request.w();
                    return "";
                }
                // Read-only, like EncryptionPaddingScheme below; writes fall through to base.QZ.
                if (request.w("SignatureScheme") && request.T())
                {
                    return this.jra;
                }
                if (request.w("EncryptionPaddingScheme") && request.T())
                {
                    return this.jrb;
                }
                if (request.w("InputContentType"))
                {
                    if (request.T())
                    {
                        return this.jqm;
                    }
                    this.jqm = request.e();
                    return "";
                }
                if (request.w("InputContentTransferEncoding"))
                {
                    if (request.T())
                    {
                        return this.jqn;
                    }
                    this.jqn = request.e();
                    return "";
                }
                if (request.w("RecipientInfoType"))
                {
                    if (request.T())
                    {
                        return recipientInfoType.ToString() ?? "";
                    }
                    recipientInfoType = request.D();
                    return "";
                }
                if (request.w("SignerInfoType"))
                {
                    if (request.T())
                    {
                        return signerInfoType.ToString() ?? "";
                    }
                    signerInfoType = request.D();
                    return "";
                }
                if (request.w("UseAlgorithmOIDS"))
                {
                    if (request.T())
                    {
                        return this.useAlgorithmOids.ToString() ?? "";
                    }
                    this.useAlgorithmOids = request.U();
                    return "";
                }
                if (request.w("VerifyCertChain"))
                {
                    if (request.T())
                    {
                        return this.verifyCertChain.ToString() ?? "";
                    }
                    this.verifyCertChain = request.U();
                    return "";
                }
                // Write-only action that verifies a detached signature at once, through q(byte[],
                // byte[]).
                if (request.w("VerifyMessageSignature") && !request.T())
                {
                    // Expects exactly two comma-separated parts, the message and then the
                    // signature, each decoded by RHz.v. A value such as "a,b,c" fails the length
                    // check and throws.
                    string[] parts = RHz.NB(request.w(), ",", true);
                    if (parts.Length != 2)
                    {
                        throw new RBi(0, "Invalid input parameters.");
                    }
                    byte[] message = RHz.v(parts[0]);
                    byte[] signature = RHz.v(parts[1]);
                    q(message, signature);
                    return "";
                }
                // Answered on a write: the value is decoded as a signed message, and eb's joined
                // certificate strings are returned instead of "".
                if (request.w("SignerCertsThumbprint") && !request.T())
                {
                    byte[] data = RHz.v(request.w());
                    return eb(data);
                }
                if (request.w("ProcessTransferEncodingForResult"))
                {
                    if (request.T())
                    {
                        return processTransferEncoding.ToString() ?? "";
                    }
                    this.processTransferEncoding = request.U();
                    return "";
                }
                if (request.w("UseNewErrorCodes"))
                {
                    if (request.T())
                    {
                        // Reads and writes a static setting on ROY, so the change applies beyond
                        // this instance.
                        return ROY.X() + "";
                    }
                    ROY.U(request.U());
                    return "";
                }
                if (request.w("UseCryptoAPI"))
                {
                    if (!request.T())
                    {
                        // Writing true selects the Crypto API by passing false to base.e. Reading
                        // reports the negation of base.T().
                        this.e(!request.U());
                        return "";
                    }
                    return (!base.T() + "");
                }
                if (request.w("CSP"))
                {
                    // The CSP exists only in Crypto API mode, so both reading and writing throw
                    // when the internal implementation is active.
                    if (base.T())
                    {
                        throw new RBi(ROY.D, "Getting the CSP is not available when not using the Crypto API.");
                    }
                    if (!request.T())
                    {
                        this.ee(request.w());
                        return "";
                    }
                    return bL();
                }
                if (request.w("UseInternalSecurityAPI"))
                {
                    if (!request.T())
                    {
                        this.e(request.U());
                        return "";
                    }
                    return base.T().ToString() ?? "";
                }
                if (request.w("UseFIPSCompliantAPI"))
                {
                    if (!request.T())
                    {
                        // Writes are delegated to base.QZ; reads return the static RHH.lak.
                        return base.QZ(request);
                    }
                    return RHH.lak + "";
                }
            }

            return base.QZ(request);
        }

        public void e(RCD input)
        {
            this.E = input;
        }

        public void v(RCD output)
        {
            this.jrd = output;
        }

        public void D(byte[] certData)
        {
            iTs cert = new iTs(certData);
            this.jqr.Add(cert);
        }

        /// <summary>
        /// I, g, p, Y, w and q run ek with codes 2 to 7, which select FL, FT, FK, Fz, gI and gF
        /// respectively.
        /// </summary>
        public void I()
        {
            this.ek(2);
        }

        public void g()
        {
            this.ek(3);
        }

        public void p()
        {
            this.ek(4);
        }

        public void Y()
        {
            this.ek(5);
        }

        public void w()
        {
            this.ek(6);
        }

        public void q()
        {
            this.ek(7);
        }

        /// <summary>
        /// Code 1 only resets the settings through Fq, without opening any streams.
        /// </summary>
        public void R()
        {
            this.ek(1);
        }

        /// <summary>
        /// Stores the hash code that ea maps to a digest name; values outside 1 to 6 disable ea.
        /// </summary>
        public void a(int hashAlgorithm)
        {
            this.P = hashAlgorithm;
        }

        /// <summary>
        /// A null certificate is accepted and clears the signing identity. Only a non-null
        /// certificate with vi() true is rejected, with code 702.
        /// </summary>
        public void M(iTs cert)
        {
            if (cert != null && cert.vi())
            {
                throw new RBi(702, "The SecurityKey store type is not supported for this operation."
                );
            }
            this.jrf = cert;
        }

        public iTs v()
        {
            return this.jrf;
        }

        public void T(iTs cert)
        {
            this.jri = cert;
        }

        public iTs c()
        {
            return this.jri;
        }

        public void n(iTs cert)
        {
            this.jrh = cert;
        }

        /// <summary>
        /// Besides storing the signer certificate, it refreshes the known-signer list of a
        /// verification that gI is running at that moment.
        /// </summary>
        public void J(iTs cert)
        {
            this.jrg = cert;
            if (this.activeVerifier != null)
            {
                this.activeVerifier.JO(GetKnownSignerCerts());
            }
        }

        public iTs o()
        {
            return this.jrg;
        }

        public RCi L()
        {
            return this.jrj;
        }

        public void U(bool value)
        {
            this.s = value;
        }

        public bool T()
        {
            return this.s;
        }

        public void p(bool value)
        {
            this.jpv = value;
        }

        public bool K()
        {
            return this.jpv;
        }

        public void q(bool value)
        {
            this.jqc = value;
        }

        public bool z()
        {
            return this.jqc;
        }
        /// <summary>
        /// Normalizes the algorithm name, derives the key length from it, and then converts the
        /// name into the identifier stored in jqu.
        /// </summary>
        public void f(string algorithm)
        {
            // Uses a fixed culture so that the upper-casing does not depend on the machine's
            // locale.
            algorithm = algorithm.ToUpper(new System.Globalization.CultureInfo("en-US", false));
            this.jqu = RHz.L(algorithm);
            // Only the six names listed set a length. For example, a normalized "AESCBC192" gives
            // jpr = 192, and the Fq default "3DES" gives 0.
            if (jqu.Equals("RC2CBC40"))
            {
                this.jpr = 40;
            }
            else if (jqu.Equals("RC2CBC64"))
            {
                this.jpr = 64;
            }
            else if (jqu.Equals("RC2CBC128"))
            {
                this.jpr = 128;
            }
            else if (jqu.Equals("AESCBC128"))
            {
                this.jpr = 128;
            }
            else if (jqu.Equals("AESCBC192"))
            {
                this.jpr = 192;
            }
            else if (jqu.Equals("AESCBC256"))
            {
                this.jpr = 256;
            }
            else
            {
                this.jpr = 0;
            }
            // ROT.c turns the normalized name into the identifier that the later comparisons and
            // the writer use.
            this.jqu = ROT.c(jqu);
            // For these two identifiers, a missing length defaults to 128 bits; lengths already
            // set are kept.
            if (jqu.Equals("1.2.840.113549.3.2") || jqu.Equals("2.16.840.1.101.3.4.1.2"))
            {
                if (this.jpr == 0)
                {
                    this.jpr = 128;
                }
            }
        }

        public string bI()
        {
            return this.jqu;
        }


        public void R(bool value)
        {
            this.V = value;
        }

        public bool bb()
        {
            return this.V;
        }
        /// <summary>
        /// Stores the text after RHz.L has transformed it. Fq and PrepareInternalHeaders overwrite
        /// the same field.
        /// </summary>
        public void Gh(string headers)
        {
            this.jqw = RHz.L(headers);
        }

        public string bF()
        {
            return this.jqw;
        }
        public void Ge(bool value)
        {
            this.jpw = value;
        }

        public bool bg()
        {
            return this.jpw;
        }

        public void Gv(bool value)
        {
            this.l = value;
        }

        public bool bp()
        {
            return this.l;
        }
        public void GD(bool value)
        {
            this.overwrite = value;
        }

        public bool bj()
        {
            return this.overwrite;
        }

        public RCi bm()
        {
            return this.jqk;
        }

        /// <summary>
        /// Text of the input headers in GT's format; the readers in Fz, gI and Fo receive this
        /// form.
        /// </summary>
        public string bd()
        {
            return GT(this.jqk) ?? "";
        }

        public void Ga(RCi headers)
        {
            this.jqk = headers;
        }

        /// <summary>
        /// Parses header text into the existing jqk list through ifT.U; gp calls this with the
        /// bytes it peeled off the input.
        /// </summary>
        public void GM(string headers)
        {
            ifT.U(this.jqk, headers);
        }

        public RCi bY()
        {
            return this.jql;
        }

        /// <summary>
        /// Joins headers one per line, each line ending with RHH.d. A header with a name gives
        /// "Name: value". A header with an empty name gives " value", with a leading space, unlike
        /// eS.
        /// </summary>
        public string GT(RCi headers)
        {
            string result = "";
            for (int index = 0; index < headers.T(); index++)
            {
                if (((iks)headers.v(index)).U().Length > 0)
                {
                    result = result + ((iks)headers.v(index)).U() + ":";
                }
                result = result + " " + ((iks)headers.v(index)).T() + RHH.d;
            }
            return result;
        }

        public void Gn(RCi headers)
        {
            this.jql = headers;
        }
        public void GJ(string headers)
        {
            ifT.U(this.jql, headers);
        }
        public string bS()
        {
            return this.GT(jql);
        }

        /// <summary>
        /// True when the output headers mention any of three signature markers. The check is a
        /// case-insensitive substring search over the whole header text, values included.
        /// </summary>
        public bool bA()
        {
            string text = this.GT(this.jql).ToLower(new System.Globalization.CultureInfo("en-US", false));
            if (text.IndexOf("application/pkcs7-signature") != -1)
            {
                return true;
            }
            if (text.IndexOf("application/x-pkcs7-signature") != -1)
            {
                return true;
            }
            if (text.IndexOf("signed-data") != -1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the output header text contains "enveloped-data" in any case.
        /// </summary>
        public bool bw()
        {
            string text = this.GT(this.jql).ToLower(new System.Globalization.CultureInfo("en-US", false)).ToLower(new System.Globalization.CultureInfo("en-US", false));
            if (text.IndexOf("enveloped-data") != -1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Applies the same three signature markers as bA, but to the input headers; QZ exposes it
        /// as InputMessageSigned.
        /// </summary>
        public bool bq()
        {
            string text = this.GT(this.jqk).ToLower(new System.Globalization.CultureInfo("en-US", false));
            if (text.IndexOf("application/pkcs7-signature") != -1)
            {
                return true;
            }
            if (text.IndexOf("application/x-pkcs7-signature") != -1)
            {
                return true;
            }
            if (text.IndexOf("signed-data") != -1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the input header text names a pkcs7-mime type or "enveloped-data"; QZ exposes
        /// it as InputMessageEncrypted.
        /// </summary>
        public bool bE()
        {
            string text = this.GT(this.jqk).ToLower(new System.Globalization.CultureInfo("en-US", false));
            if (text.IndexOf("application/pkcs7-mime") != -1)
            {
                return true;
            }
            if (text.IndexOf("application/x-pkcs7-mime") != -1)
            {
                return true;
            }
            if (text.ToLower(new System.Globalization.CultureInfo("en-US", false)).IndexOf("enveloped-data") != -1)
            {
                return true;
            }
            return false;
        }

        public void GU(RCi certs)
        {
            this.jqr = certs;
        }

        public RCi bx()
        {
            return this.jqr;
        }

        public RCi bH()
        {
            return this.jqs;
        }
        public string bR()
        {
            return this.jqv;
        }
        /// <summary>
        /// Upper-cases the name with a fixed culture, passes it through RHz.L and maps it to an
        /// identifier with ROT.c, as f() does but without deriving a key length.
        /// </summary>
        public void Gp(string algorithm)
        {
            algorithm = algorithm.ToUpper(new System.Globalization.CultureInfo("en-US", false));
            this.jqv = ROT.c(RHz.L(algorithm));
        }
        public string bu()
        {
            return this.i;
        }
        public void Gq(string value)
        {
            this.i = value;
        }
        public string bv()
        {
            return this.jqt;
        }
        public void Gf(string value)
        {
            this.jqt = value;
        }
        public string bN()
        {
            return this.N;
        }
        public void GR(string value)
        {
            this.N = value;
        }
        /// <summary>
        /// Returns the digest converted by RHz.w, or null when that conversion throws for any
        /// reason.
        /// </summary>
        public byte[] bc()
        {
            try
            {
                return RHz.w(this.jrc, false);
            }
            catch (System.Exception)
            {
            }
            return null;
        }
        public bool bo()
        {
            return this.jps;
        }
        public void eh(bool value)
        {
            this.jps = value;
        }
        /// <summary>
        /// Passes the flag straight to the ixO created in the constructor.
        /// </summary>
        public void eG(bool value)
        {
            this.jre.K(value);
        }
        protected internal string bL()
        {
            return this.jqx;
        }
        protected internal void ee(string csp)
        {
            this.jqx = csp;
        }

        /// <summary>
        /// Like GT but with no space before an unnamed value. For example, headers (Content-Type,
        /// text/plain) and ("", x) give "Content-Type: text/plain" followed by "x", each line
        /// ending with RHH.d.
        /// </summary>
        public string eS(RCi headers)
        {
            string result = "";
            for (int index = 0; index < headers.T(); index++)
            {
                iks header = (iks)headers.v(index);
                if (header.U().Length > 0)
                {
                    result = result + header.U() + ": ";
                }
                result = result + header.T() + RHH.d;
            }
            return result;
        }

        public string bT()
        {
            return eS(this.jql);
        }
        public bool bK()
        {
            return this.jpz;
        }
        public void el(bool value)
        {
            this.jpz = value;
        }
        public bool bz()
        {
            return this.jpy;
        }
        public void eO(bool value)
        {
            this.jpy = value;
        }
        public void ev(string algorithm)
        {
            this.oaepRsaHashAlgorithm = algorithm;
        }
        public string FI()
        {
            return this.oaepRsaHashAlgorithm;
        }
        public string Fg()
        {
            return this.oaepMgf1HashAlgorithm;
        }
        public void ex(string algorithm)
        {
            this.oaepMgf1HashAlgorithm = algorithm;
        }
        public void eD(string parameters)
        {
            this.oaepParams = parameters;
        }
        public string Fp()
        {
            return this.oaepParams;
        }

        /// <summary>
        /// Creates the ROx on first use and reuses it afterwards, so Crypto API begin and end calls
        /// go to the same object.
        /// </summary>
        private ROx GetCryptoApiProcessor()
        {
            if (this.cryptoApiProcessor == null)
            {
                this.cryptoApiProcessor = new ROx(this);
            }
            return (ROx)this.cryptoApiProcessor;
        }

        /// <summary>
        /// Hashes data with the algorithm selected by P and stores the digest in jrc. When P has no
        /// mapping, the method returns and jrc stays as it was.
        /// </summary>
        protected internal void ea(byte[] data)
        {
            string hashName = "";
            // Codes map as 1 sha1, 2 md5, 3 sha-224, 4 sha-256, 5 sha-384 and 6 sha-512.
            if (this.P == 2)
            {
                hashName = "md5";
            }
            else if (this.P == 1)
            {
                hashName = "sha1";
            }
            else if (this.P == 4)
            {
                hashName = "sha-256";
            }
            else if (this.P == 5)
            {
                hashName = "sha-384";
            }
            else if (this.P == 6)
            {
                hashName = "sha-512";
            }
            else if (this.P == 3)
            {
                hashName = "sha-224";
            }
            else
            {
                return;
            }
            try
            {
                this.jrc = iwP.c(hashName, data);
            }
            catch (YV ex)
            {
                // Hashing failures of type YV surface as RBi, so callers see the same exception
                // type as the other paths.
                throw new RBi(ex);
            }
        }
        internal void Fw()
        {
            this.jrc = RHH.kzw;
        }
        /// <summary>
        /// Restores the defaults used between operations. Fields it does not touch, such as jrf,
        /// jri, jrh, the OAEP settings and the PSS and require flags, keep their values across a
        /// reset.
        /// </summary>
        public void Fq()
        {
            this.jpq = 0;
            this.V = true;
            this.jpv = true;
            this.inputData = RHH.kzw;
            this.outputData = RHH.kzw;
            this.jqk.Clear();
            this.jql.Clear();
            this.jqr.Clear();
            // Selects the internal implementation through the base class, leaving Crypto API mode.
            this.e(true);
            this.f("3DES");
            Gp("SHA256");
            this.jqw = "Content-Type: text/plain\r\n";
            this.inputFile = "";
            this.outputFile = "";
            this.closeInputStream = false;
            this.closeOutputStream = false;
            this.m = true;
            this.jqm = "";
            this.jqn = "";
            this.jrg = null;
            this.overwrite = true;
            this.l = false;
        }

        /// <summary>
        /// Central dispatcher: every public action runs through here so that stream setup, cleanup
        /// and the jpq bookkeeping happen the same way for each code.
        /// </summary>
        internal void ek(int action)
        {
            // Clears the last digest so a previous result cannot be read after this run.
            this.Fw();
            this.jpq = action;
            // Reset codes 0 and 1 need no streams. Every other code opens them here, outside the
            // try block, so a failure inside gm skips the cleanup in the catch below.
            if (action != 0 && action != 1)
            {
                this.gm();
            }
            try
            {
                switch (action)
                {
                    case 0:
                    case 1:
                        // A reset returns straight away and skips gd; Fq itself puts jpq back to
                        // 0.
                        this.Fq();
                        return;
                    case 2:
                        this.FL();
                        break;
                    case 3:
                        this.FT();
                        break;
                    case 4:
                        this.FK();
                        break;
                    case 5:
                        this.Fz();
                        break;
                    case 6:
                        this.gI();
                        break;
                    case 7:
                        this.gF();
                        break;
                    case 8:
                        this.Fc();
                        break;
                    case 9:
                        this.Fo();
                        break;
                }
            }
            catch (RBi error)
            {
                if (IsCryptoApiMode())
                {
                    this.GetCryptoApiProcessor().B();
                }
                else
                {
                    try
                    {
                        if (this.jpt)
                        {
                            this.inputStream.tG();
                            this.inputStream = null;
                        }
                        if (this.jpu)
                        {
                            this.outputStream.tG();
                            this.outputStream = null;
                        }
                    }
                    catch (System.Exception) { }
                }
                throw error;
            }
            // gd runs only after success; on success jpq returns to 0.
            this.gd();
            this.jpq = 0;
        }

        public void FR()
        {
            this.ek(8);
        }

        public void Fv()
        {
            this.ek(9);
        }
        /// <summary>
        /// Runs as action 8. It hands the RPY extractor the input header text from eS and the input
        /// stream. gd captures no outputData for this code, and gm and gd skip the Crypto API
        /// calls.
        /// </summary>
        public void Fc()
        {
            RPY extractor = new RPY(this.owner);
            extractor.T(this.useAlgorithmOids);
            extractor.B(this.eS(this.jqk), this.inputStream);
        }
        /// <summary>
        /// Runs as action 9. After headers are peeled off when needed, an RPD reader with Jx and c
        /// switched on processes the input into the output stream, and no result fields are read
        /// back.
        /// </summary>
        public void Fo()
        {
            if (this.l || gg())
            {
                gp();
            }
            RPD reader = new RPD(this.owner, this.r, this.outputStream);
            reader.Jx(true);
            reader.c(true);
            reader.L(bd(), this.inputStream);
        }
        /// <summary>
        /// Encrypts the input for the recipients in jqr. In Crypto API mode the processor receives
        /// the streams and both header lists and does all the work.
        /// </summary>
        public void FL()
        {
            if (IsCryptoApiMode())
            {
                this.GetCryptoApiProcessor().f(this.inputStream, this.outputStream, this.jqk, this.jql);
                return;
            }
            // Rebuilds jqw from a copy of jqk before the writer reads it; an empty jqk yields the
            // plain-text defaults.
            this.PrepareInternalHeaders(2);
            // Fails before any output is written if no recipient certificate has a non-empty xx().
            gS();
            RPe writer = new RPe(this.r);
            writer.p(this.jqu);
            writer.T(this.jqr);
            writer.TE(this.jpy);
            writer.Tc(this.FI());
            writer.Tb(this.Fg());
            writer.TN(this.Fp());
            writer.X(this.recipientInfoType);
            // By the argument order that I() uses, this requests encryption without signing. The
            // header block is jqw only when O is true.
            RCD encoded = writer.o(this.inputStream, true, false, false, this.O ? this.jqw : "",
                this.jps, 0);
            try
            {
                // The writer's header text is read once o() has returned. With l set it goes to
                // the output ahead of the body; otherwise it is added to jql for the caller.
                if (this.l)
                {
                    this.outputStream.PC(RHz.Hf(writer.hx()));
                }
                else
                {
                    this.GJ(writer.hx());
                }
                int read = 0;
                // Copies the encoded result in 64 KiB chunks until kP returns 0 or less.
                byte[] buffer = new byte[65536];
                while ((read = encoded.kP(buffer)) > 0)
                {
                    this.outputStream.EN(buffer, 0, read);
                }
            }
            catch (System.IO.IOException ex)
            {
                throw new RBi(ROY.y, "Unable to encrypt stream (" + RBi.U(ex, true) + ")."
                );
            }
        }

        /// <summary>
        /// Signs the input with the identity in jrf, following the same output pattern as FL.
        /// </summary>
        public void FT()
        {
            if (IsCryptoApiMode())
            {
                this.GetCryptoApiProcessor().g(this.inputStream, this.outputStream, this.jqk, this.jql);
                return;
            }
            this.PrepareInternalHeaders(3);
            // Fails unless jrf is set and its xl() is true.
            this.gY();
            // P is zeroed here, which makes ea return without hashing until a() sets it again.
            this.P = 0;
            RPe writer = new RPe(this.r);
            writer.Tj(this.s);
            writer.Y(this.jrf);
            writer.L(this.signerInfoType);
            writer.c(this.jri);
            writer.TY(this.jpv);
            writer.TS(this.W);
            writer.TG(this.jqv);
            writer.TW(this.V);
            writer.Tm(this.jpw);
            writer.Tu(this.jqc);
            writer.TH(this.jpz);
            writer.TT(this.encapsulateContentHeaders);
            writer.TL(this.jqz);
            // Sign-only: the encrypt flag is false and the sign flag is true.
            RCD encoded = writer.o(this.inputStream, false, false, true, this.O ? this.jqw : "",
                this.jps, 0);
            try
            {
                if (this.l)
                {
                    this.outputStream.PC(RHz.Hf(writer.hx()));
                }
                else
                {
                    this.GJ(writer.hx());
                }
                int read = 0;
                byte[] buffer = new byte[65536];
                while ((read = encoded.kP(buffer)) > 0)
                {
                    this.outputStream.EN(buffer, 0, read);
                }
            }
            catch (System.IO.IOException ex)
            {
                throw new RBi(ROY.y, "Unable to encrypt stream (" + RBi.U(ex, true) + ")."
                );
            }
        }

        /// <summary>
        /// Signs and encrypts in one pass. It needs recipients, as checked by gS, but it does not
        /// call gY on the signing identity.
        /// </summary>
        public void FK()
        {
            if (IsCryptoApiMode())
            {
                this.GetCryptoApiProcessor().K(this.inputStream, this.outputStream,
                    this.jqk, this.jql);
                return;
            }
            this.PrepareInternalHeaders(4);
            gS();
            this.P = 0;
            RPe writer = new RPe(this.r);
            writer.Tj(this.s);
            writer.Y(this.jrf);
            writer.c(this.jri);
            writer.TY(this.jpv);
            writer.p(this.jqu);
            writer.TS(this.W);
            writer.TG(this.jqv);
            writer.TW(this.V);
            writer.Tm(this.jpw);
            writer.T(this.jqr);
            writer.TE(this.jpy);
            writer.Tc(this.FI());
            writer.Tb(this.Fg());
            writer.TN(this.Fp());
            writer.Tu(this.jqc);
            writer.TH(this.jpz);
            writer.TT(this.encapsulateContentHeaders);
            writer.X(this.recipientInfoType);
            writer.L(this.signerInfoType);
            writer.TL(this.jqz);
            // Both flags are set here, and unlike FL and FT, jqw is passed even when O is false.
            RCD encoded = writer.o(this.inputStream, true, false, true, this.jqw,
                this.jps, 0);
            try
            {
                if (this.l)
                {
                    this.outputStream.PC(RHz.Hf(writer.hx()));
                }
                else
                {
                    this.GJ(writer.hx());
                }
                int read = 0;
                byte[] buffer = new byte[65536];
                while ((read = encoded.kP(buffer)) > 0)
                {
                    this.outputStream.EN(buffer, 0, read);
                }
            }
            catch (System.IO.IOException ex)
            {
                throw new RBi(ROY.y, "Unable to encrypt stream (" + RBi.U(ex, true) + ")."
                );
            }
        }

        /// <summary>
        /// Decrypts the input. The result headers, the algorithm identifier and the padding scheme
        /// reported by the reader are stored back into jql, jqu and jrb.
        /// </summary>
        public void Fz()
        {
            // When l is true, gg is not called, so no peeking happens and gp reads headers
            // straight from the input. Otherwise gg decides, and the peek stream replaces the
            // input either way.
            if (this.l || gg())
            {
                this.gp();
            }
            if (IsCryptoApiMode())
            {
                this.GetCryptoApiProcessor().U(this.inputStream, this.outputStream,
                    this.jqk, this.jql);
                return;
            }
            RPD reader = new RPD(this.owner, this.r, this.outputStream);
            reader.Ju(this.m);
            reader.w(true);
            reader.JL(this.jqa);
            reader.JE(this.jqb);
            reader.Y(this.jrf);
            reader.L(this.jrh);
            reader.JM(this.d);
            reader.JY(this.jqy);
            reader.JP(this.processTransferEncoding);
            reader.JJ(this.jpx);
            // The reader receives the input header text from bd(), after any headers have been
            // peeled off.
            reader.L(bd(), this.inputStream);
            this.GJ(reader.se());
            // f() re-derives jqu and jpr from the algorithm name that the reader reports.
            this.f(reader.z());
            this.jrb = reader.ss();
            // A failure flag from the reader becomes an exception only after its output has
            // already been written to the stream.
            if (reader.sK())
            {
                throw new RBi(ROY.C, "Unable to decrypt message.");
            }
        }

        /// <summary>
        /// Verifies a signed input. The reader is stored in activeVerifier for the duration, so
        /// that J can update its known signers while it runs.
        /// </summary>
        public void gI()
        {
            if (this.l || gg())
            {
                gp();
            }
            if (IsCryptoApiMode())
            {
                GetCryptoApiProcessor().M(this.inputStream, this.outputStream,
                    this.jqk, this.jql);
                return;
            }
            try
            {
                this.activeVerifier = new RPD(this.owner, this.r, this.outputStream);
                this.activeVerifier.Jx(true);
                this.activeVerifier.JL(this.jqa);
                this.activeVerifier.JE(this.jqb);
                this.activeVerifier.JO(GetKnownSignerCerts());
                this.activeVerifier.JJ(this.jpx);
                this.activeVerifier.JT(this.verifyCertChain);
                this.activeVerifier.JA(this.normalizeMic);
                this.activeVerifier.L(bd(), this.inputStream);
                this.GJ(this.activeVerifier.se());
                // On success, the signer certificate, the certificate list and the capabilities
                // reported by the verifier replace the stored values.
                this.jrg = this.activeVerifier.sw();
                this.jqs = this.activeVerifier.sd();
                this.jqz = this.activeVerifier.sf();
            }
            catch (System.Exception ex)
            {
                // Every failure is rethrown as ROV. An RBi code equal to ROY.B is kept; all other
                // codes, and all other exception types, become ROY.k.
                if (ex is RBi)
                {
                    int code = ((RBi)ex).U();
                    if (code != ROY.B)
                    {
                        code = ROY.k;
                    }
                    throw new ROV(ex, code, "Unable to verify signature: " + RBi.U(ex)
                    );
                }
                throw new ROV(ex, ROY.k, "Unable to verify signature: " +
                  RBi.U(ex));
            }
            finally
            {
                activeVerifier = null;
            }
        }

        /// <summary>
        /// Verifies a detached signature over message bytes without opening any streams, so no ek
        /// bookkeeping applies. It also uses the require-PSS flag but not the require-OAEP flag.
        /// </summary>
        public void q(byte[] message, byte[] signature)
        {
            try
            {
                RPH verifier = new RPH(null, null, GetKnownSignerCerts(), "");
                verifier.w(this.jqb);
                RPB result = verifier.D(message, signature);
                // A fresh list replaces jqs rather than adding to the previous one.
                jqs = new RCi();
                jqs.p(verifier.J());
                jrg = result.T;
                // Gp re-normalizes the algorithm name reported by the verifier before storing it
                // in jqv.
                Gp(result.D);
                jrc = result.K;
                jqz = result.N;
                jra = result.t;
            }
            catch (System.Exception ex)
            {
                if (ex is RBi)
                {
                    int code = ((RBi)ex).U();
                    if (code != ROY.B)
                    {
                        code = ROY.k;
                    }
                    throw new ROV(ex, code, "Unable to verify signature: " + RBi.U(ex)
                    );
                }
                throw new ROV(ex, ROY.k, "Unable to verify signature: " +
                  RBi.U(ex));
            }
        }
        /// <summary>
        /// Parses a signed message and returns each signer's certificate as given by qw(), joined
        /// with RHH.d. Signer entries that have neither source of certificate are skipped, and none
        /// at all yields an empty string.
        /// </summary>
        public string eb(byte[] data)
        {
            iel parser = new iel();
            parser.T(data);
            iUP content = (iUP)(parser.r).M;
            RCU builder = new RCU();
            for (int index = 0; index < content.u.c(); index++)
            {
                iUm signerInfo = (iUm)(content.u.J(index));
                iTs cert = null;
                // A certificate attached to the signer entry directly is preferred; the nested eta
                // path is used only when v is null.
                if (signerInfo.v != null)
                {
                    cert = new iTs(signerInfo.v.v());
                }
                else if (signerInfo.eta != null)
                {
                    cert = new iTs(signerInfo.eta.E.esz.v());
                }
                if (cert != null)
                {
                    if (builder.U > 0)
                    {
                        builder.bO(RHH.d);
                    }
                    builder.bO(cert.qw());
                }
            }
            return builder.p();
        }

        /// <summary>
        /// Builds a new list each call: the contents of jrj first, then jrg when it is set. With
        /// neither, the list is empty.
        /// </summary>
        private RCi GetKnownSignerCerts()
        {
            RCi result = new RCi();
            if (this.jrj != null && this.jrj.T() > 0)
            {
                result.p(this.jrj);
            }
            if (this.jrg != null)
            {
                result.Add(this.jrg);
            }
            return result;
        }

        /// <summary>
        /// Decrypts and verifies in one pass; it requires a signing identity through gY before the
        /// reader runs.
        /// </summary>
        public void gF()
        {
            if (this.l || gg())
            {
                gp();
            }
            if (IsCryptoApiMode())
            {
                GetCryptoApiProcessor().I(this.inputStream, this.outputStream,
                    this.jqk, this.jql);
                return;
            }
            gY();
            RPD reader = new RPD(this.owner, this.r, this.outputStream);
            reader.Ju(this.m);
            reader.w(true);
            reader.Jx(true);
            reader.JP(this.processTransferEncoding);
            reader.JL(this.jqa);
            reader.JE(this.jqb);
            reader.Y(this.jrf);
            reader.JM(this.d);
            reader.JY(this.jqy);
            reader.JO(GetKnownSignerCerts());
            reader.JT(this.verifyCertChain);
            // This path formats the input headers with eS, whereas Fz and gI use bd; the two
            // differ only for unnamed headers.
            reader.L(eS(this.jqk), this.inputStream);
            this.GJ(reader.se());
            this.jrg = reader.sw();
            this.jqs = reader.sd();
            // The signer certificate and the certificate list are stored before the decrypt
            // failure check, so they are kept even when this throws.
            if (reader.sK())
            {
                throw new RBi(ROY.C, "Unable to decrypt message.");
            }
        }

        /// <summary>
        /// Peeks at up to 8192 bytes to decide whether the input begins with a header block, then
        /// pushes the bytes back so that later readers see the whole stream.
        /// </summary>
        public bool gg()
        {
            try
            {
                bool hasHeaders = false;
                RPw peekStream = new RPw(this.inputStream);
                byte[] buffer = new byte[8192];
                int bytesRead = peekStream.kP(buffer);
                if (bytesRead > 0)
                {
                    RBV data = new RBV(buffer, 0, bytesRead);
                    // Looks for the RHH.lag marker, and only then asks RPD.Y whether the bytes
                    // before it look like headers. No marker within the first read means no
                    // headers.
                    int headerEnd = data.z(RHH.lag);
                    if (headerEnd >= 0)
                    {
                        if (RPD.Y(data.f(0, headerEnd), true))
                        {
                            hasHeaders = true;
                        }
                    }
                    // Unreads the peeked bytes. Without this, the next reader would start 8192
                    // bytes into the data.
                    peekStream.L(data.h());
                }
                // The wrapper becomes the input even when no headers were found, so gd closes the
                // wrapper.
                this.inputStream = peekStream;
                return hasHeaders;
            }
            catch (System.IO.IOException ex)
            {
                throw new RBi(0, "Error reading data:" + RBi.U(ex));
            }
        }

        /// <summary>
        /// Reads bytes one at a time until a blank line and parses them into jqk. The blank line's
        /// bytes stay in the collected text, and the stream is left at the first body byte.
        /// </summary>
        public void gp()
        {
            try
            {
                RBV headerBytes = new RBV();
                int ch = 0;
                while ((ch = this.inputStream.tm()) > -1)
                {
                    headerBytes.w(ch);
                    // Stops after LF LF, or after LF CR LF. For "A: b\r\n\r\nbody" the loop ends
                    // at the second LF, leaving "body" unread. An LF CR followed by anything else
                    // keeps reading.
                    if (ch == 10)
                    {
                        ch = this.inputStream.tm();
                        headerBytes.w(ch);
                        if (ch == 13)
                        {
                            ch = this.inputStream.tm();
                            headerBytes.w(ch);
                            if (ch != 10)
                            {
                                continue;
                            }
                            break;
                        }
                        else if (ch == 10)
                        {
                            break;
                        }
                    }
                }
                this.GM(headerBytes.q());
            }
            catch (System.IO.IOException ex)
            {
                throw new RBi(0, "Error reading data:" + RBi.U(ex));
            }
        }
        /// <summary>
        /// True when the base class's T() is false; this drives every Crypto API branch.
        /// </summary>
        private bool IsCryptoApiMode()
        {
            if (!base.T())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Prepares an operation: it starts the Crypto API processor when needed, enforces the
        /// overwrite rule, and picks the input and output streams, recording which ones it created.
        /// </summary>
        protected internal void gm()
        {
            if (IsCryptoApiMode() && jpq != 8)
            {
                GetCryptoApiProcessor().D();
            }
            // The overwrite check applies only when no caller stream was given and an output file
            // name is set.
            if (this.jrd == null)
            {
                if (this.outputFile.Length > 0 && (!this.overwrite &&
                  new RBz(this.outputFile).w()))
                {
                    throw new RBi(10289, "OutputFile already exists and Overwrite is False.");
                }
            }
            this.jpt = this.jpu = false;
            this.inputStream = this.E;
            // Priority is the caller's stream, then inputFile, then inputData wrapped in memory,
            // with RHz.Lx choosing between the file and the memory copy.
            if (this.inputStream == null)
            {
                if (!RHz.Lx(inputFile))
                {
                    try
                    {
                        this.inputStream = new RCw(
                          new RCH(this.inputFile));
                    }
                    catch (FileNotFoundException ex)
                    {
                        throw new RBi(ex);
                    }
                }
                else
                {
                    this.inputStream = new RCj(this.inputData);
                }
                // Streams created here are marked so that gd and ek's error path close them.
                this.jpt = true;
            }
            this.outputStream = this.jrd;
            if (this.outputStream == null)
            {
                if (!RHz.Lx(outputFile))
                {
                    try
                    {
                        this.outputStream = new RCP(
                          new RCB(this.outputFile));
                    }
                    catch (FileNotFoundException ex)
                    {
                        throw new RBi(ex);
                    }
                }
                else
                {
                    // With no caller stream and no file, output goes to an in-memory RCQ, whose
                    // bytes gd copies into outputData.
                    this.outputStream = new RCQ();
                }
                this.jpu = true;
            }
        }
        /// <summary>
        /// Finishes an operation: it ends the Crypto API processor, closes the streams it owns or
        /// was told to close, and captures in-memory output.
        /// </summary>
        protected internal void gd()
        {
            if (IsCryptoApiMode() && jpq != 8)
            {
                GetCryptoApiProcessor().B();
            }
            try
            {
                if (this.jpt || this.closeInputStream)
                {
                    this.inputStream.tG();
                    this.inputStream = null;
                }
                // Output bytes are captured only from streams that gm created, and not for action
                // 8. Caller streams and Fc therefore leave outputData unchanged.
                if (this.jpu && jpq != 8)
                {
                    if (this.outputStream != null)
                    {
                        System.IO.Stream stream = outputStream.A;
                        if (stream is System.IO.MemoryStream)
                        {
                            outputData = ((System.IO.MemoryStream)stream).ToArray();
                        }
                    }
                    // An RCQ's own X() result replaces any bytes taken from a wrapped MemoryStream
                    // above.
                    if (this.outputStream is RCQ)
                    {
                        this.outputData = ((RCQ)this.outputStream).X();
                    }
                }
                if (this.jpu || this.closeOutputStream)
                {
                    this.outputStream.tG();
                    this.outputStream = null;
                }
            }
            catch (IOException ex)
            {
                throw new RBi(0, "Error writing data (" + RBi.U(ex, true) + ")."
                );
            }
        }

        /// <summary>
        /// The signing identity must be present and its xl() must be true; otherwise the operation
        /// stops with ROY.o.
        /// </summary>
        protected internal void gY()
        {
            if (this.jrf == null || !this.jrf.xl())
            {
                throw new RBi(ROY.o, "No digital id was specified.");
            }
        }
        /// <summary>
        /// Standalone encode that manages its own streams through gm and gd, without going through
        /// ek. jpq is not changed, PrepareInternalHeaders does not run, and the writer's headers
        /// always go to jql.
        /// </summary>
        public void I(bool option, bool sign, bool encrypt, int mode)
        {
            gm();
            try
            {
                RPe writer = new RPe(this.r);
                writer.Tj(this.s);
                writer.Y(this.jrf);
                writer.c(this.jri);
                writer.TY(this.jpv);
                writer.p(this.jqu);
                writer.TG(this.jqv);
                writer.T(this.jqr);
                writer.TE(this.jpy);
                writer.Tc(this.FI());
                writer.Tb(this.Fg());
                writer.TN(this.Fp());
                writer.Tu(this.jqc);
                writer.TH(this.jpz);
                RCD encoded = writer.o(this.inputStream, encrypt, option, sign, this.jqw,
                    this.jps, mode);
                try
                {
                    int read = 0;
                    byte[] buffer = new byte[65536];
                    while ((read = encoded.kP(buffer)) > 0)
                    {
                        this.outputStream.EN(buffer, 0, read);
                    }
                    // Closes the encoded stream and the output before storing the headers; gd in
                    // the finally block then does its own cleanup.
                    encoded.tG();
                    this.outputStream.tG();
                    this.GJ(writer.hx());
                }
                catch (System.IO.IOException ex)
                {
                    throw new RBi(ROY.y, "Unable to encrypt stream(" +
                      RBi.U(ex, true) + ").");
                }
            }
            finally
            {
                this.gd();
            }
        }

        /// <summary>
        /// Encodes a byte array in memory through the writer's TQ, using the signing and encryption
        /// settings but without touching any stream fields.
        /// </summary>
        public byte[] eM(byte[] data)
        {
            RPe writer = new RPe(this.r);
            writer.Tj(this.s);
            writer.Y(this.jrf);
            writer.c(this.jri);
            writer.TY(this.jpv);
            writer.p(this.jqu);
            writer.TG(this.jqv);
            writer.T(this.jqr);
            writer.Tu(this.jqc);
            writer.TH(this.jpz);
            return writer.TQ(data);
        }

        /// <summary>
        /// Shortcut for g(...) with both extra reader options off.
        /// </summary>
        public void v(bool decrypt, bool verify)
        {
            this.g(decrypt, verify, false, false);
        }

        /// <summary>
        /// Standalone decode and verify that opens and closes its own streams. The two extra flags
        /// are passed straight to the RPD constructor, and the digest from the reader is kept in
        /// jrc.
        /// </summary>
        public void g(bool decrypt, bool verify, bool firstOption, bool secondOption)
        {
            this.gm();
            try
            {
                RPD reader = new RPD(this.owner, this.r, this.outputStream, false, firstOption, secondOption);
                reader.w(decrypt);
                reader.Jx(verify);
                reader.JL(this.jqa);
                reader.JE(this.jqb);
                reader.Y(this.jrf);
                reader.JO(this.GetKnownSignerCerts());
                reader.L(this.eS(this.jqk), this.inputStream);
                this.GJ(reader.se());
                this.jrg = reader.sw();
                this.jqs = reader.sd();
                this.jrc = RHz.K(reader.w());
            }
            finally
            {
                this.gd();
            }
        }

        /// <summary>
        /// Counts the recipient certificates whose xx() is non-empty; a count of zero throws ROY.H,
        /// so an empty jqr always fails.
        /// </summary>
        protected internal void gS()
        {
            int count = 0;
            for (int index = 0; index < this.jqr.T(); index++)
            {
                if (((iTs)this.jqr.v(index)).xx().Length != 0)
                {
                    count++;
                }
            }
            if (count == 0)
            {
                throw new RBi(ROY.H, "An encryption certificate was not specified.");
            }
        }
        /// <summary>
        /// Splits header text into name and value pairs. A line with no colon, or one starting with
        /// a space or tab, is appended to the previous header's value after RHH.d. For example, "A:
        /// 1" followed by " 2" gives one header A whose value is "1", RHH.d and " 2".
        /// </summary>
        private RCi ParseHeaders(string text)
        {
            RCi headers = new RCi();
            string[] lines = RHz.IJ(RHz.f(text), RHH.d);
            for (int index = 0; index < lines.Length; index++)
            {
                int colon = lines[index].IndexOf(":");
                if (colon == -1 || lines[index][0] == ' ' || lines[index][0] == '\t')
                {
                    iks last = (iks)headers.c();
                    last.R(last.T() + RHH.d + lines[index]);
                    continue;
                }
                string name = lines[index].Substring(0, (colon)-(0));
                string value = lines[index].Substring(colon + 1);
                headers.Add(new iks(name, value.Trim()));
            }
            return headers;
        }
        /// <summary>
        /// Forwards messages to the owner when one was accepted; otherwise they are dropped.
        /// </summary>
        public override void FG(int code, string message)
        {
            if (owner != null)
            {
                this.owner.FG(code, message);
            }
        }

        /// <summary>
        /// Formats one header line through RBs.U, limited by maxLength. When the name or the value
        /// is empty, it returns "" so that no empty header is emitted.
        /// </summary>
        public static string v(string name, string value, int maxLength)
        {
            if (!value.Equals("") && !name.Equals(""))
            {
                return RBs.U(name + ": ", value, maxLength, "") + RHH.d;
            }
            return "";
        }

        /// <summary>
        /// Same as v(...) with no length limit.
        /// </summary>
        public static string g(string name, string value)
        {
            return v(name, value, int.MaxValue);
        }

        /// <summary>
        /// Looks up the named header with ifT and returns the value after the RBs.B conversion.
        /// </summary>
        public static string T(RCi headers, string name)
        {
            return RBs.B(ifT.U(ifT.v(headers, name)));
        }
        public void en(string path)
        {
            this.inputFile = path;
        }

        public string gA()
        {
            return this.inputFile;
        }
        public void ei(byte[] data)
        {
            this.inputData = data;
        }

        public byte[] gw()
        {
            return this.inputData;
        }
        public void ey(string path)
        {
            this.outputFile = path;
        }

        public string gq()
        {
            return this.outputFile;
        }
        public void eJ(byte[] data)
        {
            this.outputData = data;
        }

        public byte[] gE()
        {
            return this.outputData;
        }
        /// <summary>
        /// Builds the internal header block in jqw from a copy of jqk, so the input headers
        /// themselves stay unchanged. It also decides whether the signing paths encapsulate content
        /// headers.
        /// </summary>
        private void PrepareInternalHeaders(int action)
        {
            this.encapsulateContentHeaders = false;
            RCi headers = (RCi)jqk.Clone();
            switch (action)
            {
                // Encrypt-only fills in plain-text defaults only when there are no headers at all;
                // existing headers pass through unchanged.
                case 2:
                    if (headers.T() == 0)
                    {
                        headers.Add(new iks("Content-Type", "text/plain; charset=\"iso-8859-1\""));
                        headers.Add(new iks("Content-Transfer-Encoding", "8bit"));
                    }
                    break;
                case 3:
                case 4:
                    string[] fileTypes = null;
                    // File type detection runs only when jpv is true, no caller stream is set and
                    // an input file is named; ixl.se returns a type and an encoding.
                    if (jpv && E == null && !RHz.Lx(inputFile))
                    {
                        fileTypes = ixl.se(inputFile);
                    }
                    if (jpv)
                    {
                        // Encapsulation is enabled when a file type was detected, when a transfer
                        // encoding override exists, or when the headers already carry a transfer
                        // encoding.
                        if (fileTypes != null || ((!RHz.Lx(jqn)) || this.FindHeader(headers, "Content-Transfer-Encoding") >= 0))
                        {
                            encapsulateContentHeaders = true;
                        }
                    }
                    // With no headers, the defaults are text/plain and 7bit, or the detected pair.
                    // For example, for a file detected as an image, both values come from
                    // fileTypes.
                    if (headers.T() == 0)
                    {
                        headers.Add(new iks("Content-Type", fileTypes == null ? "text/plain; charset=\"iso-8859-1\"" :
                          fileTypes[0]));
                        headers.Add(new iks("Content-Transfer-Encoding", fileTypes == null ? "7bit" : fileTypes[
                          1]));
                    }
                    else
                    {
                        // Existing headers without a transfer encoding get 8bit rather than 7bit.
                        // A Content-Type is added only when a file type was detected.
                        if (this.FindHeader(headers, "Content-Transfer-Encoding") < 0)
                        {
                            headers.Add(new iks("Content-Transfer-Encoding", fileTypes == null ? "8bit" : fileTypes[1]
                              ));
                        }
                        if (fileTypes != null && this.FindHeader(headers, "Content-Type") < 0)
                        {
                            headers.Add(new iks("Content-Type", fileTypes[0]));
                        }
                    }
                    // The override is applied last, so jqm wins over both the defaults and the
                    // detected type, replacing the first matching header in place.
                    if (!RHz.Lx(jqm))
                    {
                        int typeIndex = this.FindHeader(headers, "Content-Type");
                        if (typeIndex < 0)
                        {
                            headers.Add(new iks("Content-Type", jqm));
                        }
                        else
                        {
                            ((iks)headers.s(typeIndex)).R(jqm);
                        }
                    }
                    // Likewise jqn replaces or adds the transfer encoding after all the defaults.
                    if (!RHz.Lx(jqn))
                    {
                        int encodingIndex = this.FindHeader(headers, "Content-Transfer-Encoding");
                        if (encodingIndex < 0)
                        {
                            headers.Add(new iks("Content-Transfer-Encoding", jqn));
                        }
                        else
                        {
                            ((iks)headers.s(encodingIndex)).R(jqn);
                        }
                    }
                    break;
            }
            // eS formatting is used, so unnamed entries carry no leading space.
            this.jqw = this.eS(headers);
        }
        /// <summary>
        /// Returns the index of the first header whose name matches, ignoring case under a fixed
        /// culture, or -1 when none does. Null entries are skipped.
        /// </summary>
        private int FindHeader(RCi headers, string name)
        {
            for (int index = 0; index < headers.T(); index++)
            {
                iks header = (iks)headers.v(index);
                if (header != null)
                {
                    if (
                     RHz.Ie(header.U().ToLower(new System.Globalization.CultureInfo("en-US", false)),
                     name.ToLower(new System.Globalization.CultureInfo("en-US", false))) ==
                     0)
                    {
                        return index;
                    }
                }
            }
            return -1;
        }
    }
}
