/*
 * Receives a GISB-style HTTP post and builds the synchronous receipt that answers it. The raw
 * request is split into headers and body, and the multipart body is read into named fields. Those
 * fields fill the sender, receiver, version, receipt options and input data. The input data is
 * then unwrapped through OpenPGP signing and encryption layers, and the resulting payload is
 * written out. Tx runs the whole flow. It always builds a receipt afterwards, even on failure, and
 * the status text left in gwb sets the receipt's request-status and title. Logging goes through
 * gwg, filtered by a comma-separated log options string.
 */
using System;
using System.IO;

namespace talvoria {
    /// <summary>
    /// Keeps all per-transaction state in instance fields, so one instance handles one request at a
    /// time. TU restores the defaults between uses.
    /// </summary>
    internal sealed class iCA : iGH, iBz, RfN {
        /// <summary>
        /// Any log options string containing this value turns on every log category that B checks.
        /// </summary>
        private static string LogOptionAll = "all";
        private static string LogOptionStatus = "status";
        private static string LogOptionErrors = "errors";
        private static string LogOptionRequest = "request";
        private static string LogOptionPayload = "payload";
        private static string LogOptionReceipt = "receipt";
        /// <summary>
        /// Log writer for the log kinds used here (.log, .req, .dat, .err, .receipt). It is built
        /// with this instance in the constructor.
        /// </summary>
        protected internal iBC gwg;
        private RiH eventSink;
        private RfN pgpListener;
        public string F = "";
        public string r = "";
        public string gvx = "";
        public string j = "";
        public string gvy = "";
        public string t = "";
        public string gvz = "";
        public string gwa = "";
        public string gwb = "";
        /// <summary>
        /// Gains a line each time mh finishes parsing headers. ResetState leaves it alone, and only
        /// TU clears it.
        /// </summary>
        private string processLog = "";
        public string gwd = "";
        private RCi formFields = new RCi();
        private byte[] inputData = RHH.kzw;
        public byte[] J = RHH.kzw;
        public string gwe = "";
        /// <summary>
        /// Set by the request setters p and R so that the next mh or Tk splits and checks the
        /// headers again. mh clears it once parsing succeeds.
        /// </summary>
        private bool headersDirty = true;
        /// <summary>
        /// Tk runs TE only while this is true. No code shown here sets it to false.
        /// </summary>
        private bool parseRequest = true;
        public string Q = "";
        private byte[] extraData = RHH.kzw;
        private string inputDataInfo = "";
        private string inputDataHeaders = "";
        /// <summary>
        /// Raw value of the receipt-security-selection form field. CheckReceiptSecurity checks it
        /// after every part that TE reads.
        /// </summary>
        private string receiptSecuritySelection = "";
        private iCU payload = new iCU();
        private string contentType = "";
        protected internal string x = "";
        protected internal byte[] V = RHH.kzw;
        private izD pgp;
        /// <summary>
        /// Default pattern for the receipt's time-c value. It can be changed through the
        /// TimeCFormat property in QZ.
        /// </summary>
        private string timeFormat = "yyyyMMddHHmmss";
        private string timeQualifier = "";
        private bool contentTypeInPayload = false;
        private bool requireEncryption = false;
        private bool requireSignature = false;
        /// <summary>
        /// Set by the rm and AE callbacks while the PGP layers are unwrapped. ProcessPgp reads
        /// these to enforce RequireEncryption and RequireSignature.
        /// </summary>
        private bool wasEncrypted = false;
        private bool wasSigned = false;
        /// <summary>
        /// Default log categories: status lines and errors only.
        /// </summary>
        private string logOptions = "status,errors";

        /// <summary>
        /// The owner is stored as event sink and as PGP listener only if it implements those
        /// interfaces, so either may stay null. The callbacks below check for null before
        /// forwarding.
        /// </summary>
        public iCA(object owner, object context) : base(context) {
            if (owner is RiH) {
                this.eventSink = (RiH) owner;
            }
            if (owner is RfN) {
                pgpListener = (RfN) owner;
            }
            gwg = new iBC(this);
            pgp = new izD(this, context);
        }

        public string U() {
            return this.logOptions;
        }

        public void f(string value) {
            this.logOptions = value;
        }

        /// <summary>
        /// Plain substring matching, with no splitting on commas. With the default "status,errors",
        /// B("status") is true and B("request") is false. Any value containing "all" makes every
        /// check true.
        /// </summary>
        protected internal bool B(string option) {
            return this.logOptions.IndexOf(iCA.LogOptionAll, StringComparison.Ordinal) != -1 || this.logOptions.IndexOf(option, StringComparison.Ordinal) != -1;
        }

        public string T() {
            return this.F;
        }

        public string p() {
            return this.r;
        }

        public string v() {
            return this.gvx;
        }

        public string s() {
            return this.gvy;
        }

        public iCU q() {
            return this.payload;
        }

        public string Y() {
            return this.gwg.s();
        }

        public string h() {
            return this.gwg.v();
        }

        public void o(string value) {
            this.gwg.R(value);
        }

        public String mU() {
            return this.t;
        }

        public byte[] mm() {
            return this.J;
        }

        public string mT() {
            return this.gwe;
        }

        public void I(string value) {
            this.gwe = value;
        }

        public string ml() {
            return this.gvz;
        }

        public void c(string value) {
            this.gvz = value;
        }

        public string mE() {
            return this.j;
        }

        public void X(string value) {
            this.j = value;
        }

        public string mb() {
            return this.pgp.z();
        }

        public void a(string value) {
            this.pgp.iw(value);
        }

        public void q(string value) {
            this.pgp.Y(value);
        }

        public bool mk() {
            return this.requireEncryption;
        }

        public void U(bool value) {
            this.requireEncryption = value;
        }

        public bool mj() {
            return this.requireSignature;
        }

        public void w(bool value) {
            this.requireSignature = value;
        }

        public byte[] mp() {
            if (this.V != null) {
                return this.V;
            }
            return RHH.kzw;
        }

        public byte[] mW() {
            return this.pgp.X();
        }

        public void e(byte[] value) {
            this.pgp.f(value);
        }

        public byte[] mv() {
            return this.pgp.f();
        }

        public void g(byte[] value) {
            this.pgp.X(value);
        }

        /// <summary>
        /// Stores the slice that RHz.D returns for the given buffer range as the new request. Going
        /// through p also marks the headers for re-parsing.
        /// </summary>
        public void U(byte[] buffer, int offset, int length) {
            this.p(RHz.D(buffer, offset, length));
        }

        /// <summary>
        /// Replacing the request marks the headers dirty, so mh splits the new bytes again.
        /// </summary>
        public void p(byte[] value) {
            this.headersDirty = true;
            this.V = value;
        }

        public String mr() {
            return this.x;
        }

        public void R(String value) {
            this.headersDirty = true;
            this.x = value;
        }

        public string ms() {
            return this.gwa;
        }

        public string mx() {
            return this.gwb;
        }

        public void v(string value) {
            this.gwb = value;
        }

        public string mq() {
            return this.gwd;
        }

        public void n(string value) {
            this.gwd = value;
        }

        public RCi mA() {
            return this.formFields;
        }

        public void z(RCi value) {
            this.formFields = value;
        }

        public string mN() {
            return this.gwg.w();
        }

        public void ft(string value) {
            this.gwg.L(value);
        }

        public int md() {
            return pgp.K();
        }

        public void ff(int value) {
            pgp.c(value);
        }

        /// <summary>
        /// Linear scan that returns the value of the first field whose name matches exactly, or ""
        /// when none does. TE stores field names in lower case, so lookups need lower-case names to
        /// match them.
        /// </summary>
        public string fB(string name) {
            for (int i = 0; i < this.formFields.T(); i++) {
                iCD field = (iCD) this.formFields.v(i);
                if (field.D().Equals(name)) {
                    return field.Y();
                }
            }
            return "";
        }

        public void Y(string name, string value) {
            this.pgp.s(name, value);
        }

        /// <summary>
        /// Resolves TransactionId by writing the current transaction id through the writer and
        /// returning true. Any other name returns false so the caller can handle it.
        /// </summary>
        public bool VF(RCU writer, String name) {
            if (RHz.It(name, "TransactionId")) {
                writer.bO(this.gwd);
            } else {
                return false;
            }
            return true;
        }

        /// <summary>
        /// With status logging the request goes into .log between BEGIN/END markers. With request
        /// logging the headers and body go into a separate .req log.
        /// </summary>
        private void LogRequest() {
            if (this.B(iCA.LogOptionStatus)) {
                this.gwg.I(".log", "\r\n---BEGIN REQUEST---\r\n");
                this.gwg.I(".log", this.x + d);
                this.gwg.U(".log", this.V);
                this.gwg.I(".log", "\r\n---END REQUEST---\r\n");
            }
            if (this.B(iCA.LogOptionRequest)) {
                this.gwg.I(".req", this.x + d);
                this.gwg.U(".req", this.V);
            }
        }

        /// <summary>
        /// Payloads up to 1,000,000 bytes are logged whole. Larger ones log only a 10000-byte head
        /// plus a note giving both lengths. In that large case the full data goes to .dat, and the
        /// END marker is written, only when status logging is on.
        /// </summary>
        private void LogPayload() {
            if (this.B(iCA.LogOptionStatus)) {
                this.gwg.I(".log", "\r\n---BEGIN EDI DATA---\r\n");
            }
            byte[] data = this.payload.L();
            if (data.Length <= 1000000) {
                if (this.B(iCA.LogOptionStatus)) {
                    this.gwg.U(".log", data);
                }
                if (this.B(iCA.LogOptionPayload)) {
                    this.gwg.U(".dat", data);
                }
            } else {
                // For a 2,500,000-byte payload this buffer holds 10000 bytes, and the note reports
                // both 10000 and 2500000.
                byte[] head = new byte[10000];
                RBH.Y(data, 0, head, 0, head.Length);
                if (this.B(iCA.LogOptionStatus)) {
                    this.gwg.U(".log", head);
                    this.gwg.I(".log", "\r\n\r\nEDI data truncated at " + head.Length.ToString() + " bytes. Full length was " + data.Length.ToString() + " bytes. Please see the .dat file for the full data.");
                    this.gwg.U(".dat", data);
                    this.gwg.I(".log", "\r\n---END EDI DATA---\r\n");
                }
            }
        }

        /// <summary>
        /// The same message can go to both .err and .log, depending on which categories are on.
        /// </summary>
        private void LogError(string message) {
            if (this.B(iCA.LogOptionErrors)) {
                this.gwg.I(".err", "\r\nERROR: " + message + d);
            }
            if (this.B(iCA.LogOptionStatus)) {
                this.gwg.I(".log", "\r\nERROR: " + message + d);
            }
        }

        /// <summary>
        /// Mirrors LogRequest for the built receipt: the headers in gwe and the body in J.
        /// </summary>
        private void LogResponse() {
            if (this.B(iCA.LogOptionStatus)) {
                this.gwg.I(".log", "\r\n---BEGIN RESPONSE---\r\n");
                this.gwg.I(".log", this.gwe + d);
                this.gwg.U(".log", this.J);
                this.gwg.I(".log", "\r\n---END RESPONSE---\r\n");
            }
            if (this.B(iCA.LogOptionReceipt)) {
                this.gwg.I(".receipt", this.gwe + d);
                this.gwg.U(".receipt", this.J);
            }
        }

        /// <summary>
        /// Has no body, so EnsureRequest's call to it leaves the request unchanged.
        /// </summary>
        public void mO() {

        }

        /// <summary>
        /// Parses the stored header block into a fresh collection on each call and looks up one
        /// header by name. The flag is not used.
        /// </summary>
        private string GetHeader(string name, bool flag) {
            RCi headers = new RCi();
            ifT.U(headers, this.x);
            return ROG.T(headers, name);
        }

        /// <summary>
        /// Stores the Content-Type header. A value equal to multipart/form-data, ignoring case,
        /// raises error 703.
        /// </summary>
        private void CheckContentType(bool flag) {
            this.contentType = GetHeader("Content-Type", flag);
            if (this.contentType.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("multipart/form-data")) {
                throw new RBi(703, "Post does not appear to be a valid GISB post.");
            }
        }

        /// <summary>
        /// Always throws error 721, because this class has no HTTP response channel.
        /// </summary>
        public void mY() {
            throw new RBi(721, "There is no HTTP environment in which to send a response.");
        }

        /// <summary>
        /// When headers are already present in x, it returns early and leaves V untouched.
        /// Otherwise iHH splits V into a header block and a body. Any parse exception becomes error
        /// 702.
        /// </summary>
        private void SplitHeaders() {
            if (!this.x.Equals("")) {
                return;
            }
            if (this.V == null) {
                throw new RBi(704, "No message to process.");
            }
            try {
                iHH parser = new iHH(this.V);
                x = parser.P;
                V = parser.L;
            } catch (Exception) {
                throw new RBi(702, "Request does not contain headers, or the headers could not be parsed.");
            }
        }

        /// <summary>
        /// EnsureRequest runs first, so parsing empty input fails with 704 before any header work.
        /// The split and check are skipped while the headers are not dirty.
        /// </summary>
        public void mh() {
            this.EnsureRequest();
            if (this.headersDirty) {
                this.SplitHeaders();
                this.CheckContentType(false);
                this.headersDirty = false;
            }
            this.processLog += "[GISBReceiver] Finished parsing headers.\r\n";
        }

        /// <summary>
        /// After mO, a null or empty request raises error 704.
        /// </summary>
        private void EnsureRequest() {
            if (this.V == null || this.V.Length == 0) {
                this.mO();
            }
            if (this.V == null || this.V.Length == 0) {
                throw new RBi(704, "No request specified.");
            }
        }

        /// <summary>
        /// Returns the text between name=" and the next double quote. For name="from", the result
        /// is "from". It returns "" when the attribute or its closing quote is missing.
        /// </summary>
        private string GetAttribute(string name, string text) {
            int start = text.IndexOf(name + "=\"", System.StringComparison.Ordinal);
            if (start == -1) {
                return "";
            }
            // Skips past the name, the equals sign and the opening quote: the 2 covers =".
            int valueStart = start + name.Length + 2;
            bool done = false;
            int end = 0;
            int searchFrom = valueStart;
            while (!done) {
                end = text.IndexOf("\"", searchFrom, StringComparison.Ordinal);
                if (end == -1) {
                    return "";
                }
                int escape = -1;
                if (escape != -1 && escape < end) {
                    searchFrom = end + 1;
                } else {
                    done = true;
                }
            }
            return RHz.Nv(text, valueStart, end);
        }

        /// <summary>
        /// Restores every per-transaction field and its log state to its initial value, and
        /// replaces the PGP helper. RequireEncryption, RequireSignature and ContentTypeInPayload
        /// keep their current values.
        /// </summary>
        public void TU() {
            this.F = "";
            this.r = "";
            this.gvx = "";
            this.j = "";
            this.gvy = "";
            this.t = "";
            this.gvz = "";
            this.gwa = "";
            this.gwb = "";
            this.processLog = "";
            this.gwd = "";
            this.formFields = new RCi();
            this.inputData = RHH.kzw;
            this.J = RHH.kzw;
            this.gwe = "";
            this.headersDirty = true;
            this.parseRequest = true;
            this.Q = "";
            this.gwg.M();
            this.gwg.R("");
            this.gwg.p("");
            this.extraData = RHH.kzw;
            this.inputDataInfo = "";
            this.inputDataHeaders = "";
            this.receiptSecuritySelection = "";
            this.payload = new iCU();
            this.contentType = "";
            this.x = "";
            this.V = RHH.kzw;
            // A new PGP helper is built with the same context that the base class holds, so
            // earlier PGP settings are dropped.
            pgp = null;
            this.timeFormat = "yyyyMMddHHmmss";
            timeQualifier = "";
            wasSigned = false;
            wasEncrypted = false;
            logOptions = "status,errors";
            pgp = new izD(this, ((RHH) this).r);
        }

        /// <summary>
        /// Clears the parsed fields before TE reads a new body. It sets the version to 1.4 and
        /// draws a fresh transaction id, so each parse gets a new id.
        /// </summary>
        private void ResetState() {
            this.J = null;
            this.gwe = "";
            this.gvy = "";
            this.F = "";
            this.r = "";
            this.gvy = "";
            this.inputData = null;
            this.gvz = "";
            this.formFields.Clear();
            this.gvx = "1.4";
            this.gwd = this.NewTransactionId();
            this.wasSigned = false;
            this.wasEncrypted = false;
        }

        /// <summary>
        /// An empty selection means no signed receipt was asked for. A selection without
        /// pgp-signature fails with 663 and EEDM113. Otherwise gvz asks Tr to sign the receipt.
        /// </summary>
        private void CheckReceiptSecurity() {
            if (this.receiptSecuritySelection.Equals("")) {
                return;
            }
            if (this.receiptSecuritySelection.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("pgp-signature", StringComparison.Ordinal) == -1) {
                this.gwb = "EEDM113: Invalid \"receipt-security-selection\"";
                string message = "Did not understand receipt-security-selection in request: " + this.receiptSecuritySelection;
                throw new RBi(663, message);
            }
            this.gvz = "pgp-signature";
        }

        /// <summary>
        /// Checks run in order, and only the first missing item is reported. Each one sets its EEDM
        /// status code in gwb before throwing 651, so the receipt can report it.
        /// </summary>
        private void ValidateFields() {
            if (this.F.Equals("")) {
                this.gwb = "EEDM100: Missing \"from\" Common Code Identifier code";
                throw new RBi(651, "From field not specified in message.");
            }
            if (this.r.Equals("")) {
                this.gwb = "EEDM101: Missing \"to\" Common Code Identifier";
                throw new RBi(651, "To field not specified in message.");
            }
            if (this.payload.J().Equals("")) {
                this.gwb = "EEDM102: Missing input format";
                throw new RBi(651, "Input format field not specified in message.");
            }
            if (this.inputData == null || this.inputData.Length == 0) {
                this.gwb = "EEDM103: Missing data file";
                throw new RBi(651, "Input data field not specified in message.");
            }
        }

        /// <summary>
        /// Parses the headers, then walks every multipart part. Each part is identified by the name
        /// attribute in its headers, lower-cased. All parts except input-data are also kept as form
        /// fields. Because the version check for receipt options runs part by part, a version field
        /// that comes later overrides the 1.6 upgrade.
        /// </summary>
        public void TE() {
            this.mh();
            this.ResetState();
            ixO parser = new ixO(null, new object());
            parser.xd(this.x);
            parser.xi(this.V);
            parser.R();
            for (int i = 0; i < parser.EW().T(); i++) {
                string headers = parser.xC(i).D();
                parser.xC(i).J();
                string name = this.GetAttribute("name", headers);
                name = name.ToLower(System.Globalization.CultureInfo.InvariantCulture);
                byte[] data = parser.xC(i).T();
                if (!name.Equals("input-data")) {
                    this.formFields.Add(new iCD(name, RHz.HB(data)));
                }
                if (name.Equals("from")) {
                    this.F = RHz.HB(data);
                }
                if (name.Equals("to")) {
                    this.r = RHz.HB(data);
                }
                if (name.Equals("input-format")) {
                    this.payload.J(RHz.HB(data));
                }
                if (name.Equals("input-data")) {
                    this.inputData = data;
                    this.inputDataInfo = parser.xC(i).J();
                    this.inputDataHeaders = parser.xC(i).v();
                    this.payload.v(parser.xC(i).AG());
                }
                if (name.Equals("version")) {
                    this.gvx = RHz.HB(data);
                }
                if (name.Equals("receipt-disposition-to")) {
                    // A receipt-disposition-to or receipt-report-type field implies at least
                    // version 1.6. So "" or "1.4" becomes "1.6", while an explicit "1.6" or higher
                    // is left alone.
                    if (this.gvx.Length == 0 || this.gvx.Equals("1.4")) {
                        this.gvx = "1.6";
                    }
                    this.t = RHz.HB(data);
                }
                if (name.Equals("receipt-report-type")) {
                    if (this.gvx.Length == 0 || this.gvx.Equals("1.4")) {
                        this.gvx = "1.6";
                    }
                    this.gwa = RHz.HB(data);
                }
                if (name.Equals("receipt-security-selection")) {
                    this.receiptSecuritySelection = RHz.HB(data);
                }
                // Runs after every part rather than once at the end. So a bad
                // receipt-security-selection stops the loop right away, before any later parts are
                // read.
                this.CheckReceiptSecurity();
                // Any receipt-delivery-option field fails with 771, because only synchronous
                // receipts are produced.
                if (name.Equals("receipt-delivery-option")) {
                    string message = "An asynchronous receipt was requested. This software only supports the sending of synchronous receipts";
                    throw new RBi(771, message);
                }
            }
            // Runs only after every part has been read, so fields may arrive in any order.
            this.ValidateFields();
        }

        /// <summary>
        /// Peels protection layers off the input data in a loop, using the PGP helper's current
        /// content type and data. A multipart/signed layer is verified and a multipart/encrypted
        /// layer is decrypted, and either one continues the loop. Once any multipart layer has been
        /// seen, the first other type ends the loop. The first error stops the loop, and it is
        /// thrown only after the output has been copied back.
        /// </summary>
        private void ProcessPgp() {
            RBi error = null;
            this.pgp.KK();
            this.pgp.n(this.inputDataHeaders);
            this.pgp.w(this.inputData);
            bool sawMultipart = false;
            while (true) {
                string partType = this.pgp.n().ToLower(System.Globalization.CultureInfo.InvariantCulture);
                if (partType.IndexOf("multipart/signed", StringComparison.Ordinal) != -1) {
                    sawMultipart = true;
                    // Verification counts as failed when KX returns false or throws, and both lead
                    // to 732 with EEDM604.
                    bool verified = true;
                    try {
                        verified = pgp.KX();
                    } catch (RBi) {
                        verified = false;
                    }
                    if (verified) {
                        continue;
                    }
                    this.gwb = "EEDM604: The signature could not be verified.";
                    error = new RBi(732, "The signature could not be validated.");
                    break;
                }
                if (partType.IndexOf("multipart/encrypted", StringComparison.Ordinal) != -1) {
                    sawMultipart = true;
                    try {
                        pgp.Kd();
                        continue;
                    } catch (RBi ex) {
                        this.gwb = "EEDM699: Decryption Error";
                        error = ex;
                        break;
                    }
                }
                // Plain content below at least one multipart layer ends the unwrapping.
                if (sawMultipart) {
                    break;
                }
                try {
                    string text = RHz.HD(pgp.v());
                    // Without a multipart layer, bare armored PGP text is decrypted once and then
                    // the loop ends. Text with a blank line that mentions multipart/signed or
                    // multipart/encrypted is split there into headers and body, and the loop runs
                    // again on those.
                    if (text.StartsWith("-----BEGIN PGP MESSAGE-----\r\n", System.StringComparison.Ordinal) && text.EndsWith("\r\n-----END PGP MESSAGE-----\r\n", System.StringComparison.Ordinal)) {
                        this.pgp.Kd();
                    } else if (text.Contains("\r\n\r\n")) {
                        if (text.ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("multipart/signed") || text.ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("multipart/encrypted")) {
                            int split = text.IndexOf("\r\n\r\n", System.StringComparison.Ordinal);
                            this.pgp.n(RHz.Nv(text, 0, split));
                            // The body starts 4 characters after the split, which skips the
                            // \r\n\r\n separator.
                            this.pgp.w(RHz.Ho(RHz.IM(text, 0 + split + 4)));
                            continue;
                        }
                    }
                } catch (RBi ex) {
                    this.gwb = "EEDM699: Decryption Error";
                    error = ex;
                }
                break;
            }
            // The presence checks apply only when no error has occurred and the provider type is
            // 1. If both checks fail, the signature error replaces the encryption error.
            if (error == null && this.pgp.q() == 1) {
                if (this.mk() && !wasEncrypted) {
                    this.gwb = "EEDM602: File Not Encrypted.";
                    error = new RBi(666, "The transmission was not encrypted.");
                }
                if (this.mj() && !wasSigned) {
                    this.gwb = "EEDM604: The transmission was not signed.";
                    error = new RBi(667, "The transmission was not signed.");
                }
            }
            this.inputData = this.pgp.v();
            // An input format of error means the sender sent an error report. Its text goes to gvy
            // instead of the payload. When the data was neither encrypted nor signed, the part
            // headers are put in front of that text, separated by a blank line.
            if (this.payload.J().ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("error")) {
                this.gvy = RHz.HB(this.inputData);
                if (!wasEncrypted && !wasSigned) {
                    this.gvy = inputDataHeaders + (inputDataHeaders.EndsWith(d, StringComparison.Ordinal) ? d : "\r\n\r\n") + gvy;
                }
            } else {
                payload.T(inputData);
            }
            if (error == null) {
                // "ok" is the request-status written into the receipt after a successful unwrap.
                this.gwb = "ok";
            } else {
                throw error;
            }
        }

        /// <summary>
        /// Runs the receive pipeline in order: check the request, parse the headers, parse the form
        /// body, log, unwrap PGP, log the payload, then write it. Any RBi error is logged and then
        /// thrown again after the try block.
        /// </summary>
        public void Tk() {

            if (!gwg.L()) {
                gwg.c();
            } else {
                gwg.M();
            }
            RBi error = null;
            try {
                this.EnsureRequest();
                if (headersDirty) {
                    mh();
                }
                if (parseRequest) {
                    this.TE();
                }
                this.LogRequest();
                if (B(LogOptionStatus)) {
                    gwg.I(".log", "\r\n---BEGIN PROCESS OPENPGP---\r\n");
                }
                this.ProcessPgp();
                if (B(LogOptionStatus)) {
                    gwg.I(".log", "\r\n---END PROCESS OPENPGP---\r\n\r\n");
                }
                this.LogPayload();
                // Writes the payload through its own writer or, if there is none but K() is
                // non-empty, through an RCB built from K(). The writer is closed, with close
                // errors ignored, and the payload bytes are dropped in every case.
                if (payload.a() != null || payload.K().Length > 0) {
                    RCD writer = payload.a();
                    try {
                        if (writer == null) {
                            writer = new RCB(payload.K());
                        }
                        writer.PC(payload.L());
                    } catch (IOException ex) {
                        // IO failures while writing become error 751, carrying the original
                        // message.
                        throw new RBi(751, RBi.U(ex));
                    } finally {
                        if (writer != null) {
                            try {
                                writer.tG();
                            } catch (IOException) {
                            }
                        }
                        payload.T(null);
                    }
                }
            } catch (RBi ex) {
                this.LogError(RBi.U(ex));
                error = ex;
            }
            if (error != null) {
                throw error;
            }
        }

        /// <summary>
        /// Builds a 15-character numeric id. The first digit is between 1 and 8, so the id never
        /// starts with 0, and the 14 digits after it are each between 0 and 8.
        /// </summary>
        private string NewTransactionId() {
            string id = "";
            System.Random random = new System.Random();
            id = id + ((random.Next(0, 8) + 1).ToString());
            for (int i = 1; i < 15; i++) {
                string digit = random.Next(0, 9).ToString();
                id = id + digit;
            }
            return id;
        }

        private void SetDefaultServerId() {
            j = "Default Server";
        }

        /// <summary>
        /// Builds the receipt lines, each formatted as key=value* followed by CRLF. With gwb "ok",
        /// for example, it includes "request-status=ok*". An empty server id is replaced with
        /// "Default Server" first. The time qualifier line is left out when the qualifier is empty.
        /// </summary>
        private string BuildReceiptBody() {
            if (j.Equals("")) {
                SetDefaultServerId();
            }
            string body = "";
            body += "time-c=" + iBC.U(this.timeFormat) + "*\r\n";
            if (this.timeQualifier != null && this.timeQualifier.Length > 0) {
                body += "time-c-qualifier=" + timeQualifier + "*\r\n";
            }
            body += "request-status=" + this.gwb + "*\r\n";
            body += "server-id=" + mE() + "*\r\n";
            body += "trans-id=" + mq() + "*\r\n";
            return body;
        }

        /// <summary>
        /// Simple receipt: the receipt lines wrapped in bare html tags, stored as the response body
        /// without changing the response headers.
        /// </summary>
        public void Tv() {
            String html = "<html>\r\n";
            html = html + this.BuildReceiptBody();
            html = html + "</html>\r\n";
            J = RHz.Hf(html);
        }

        /// <summary>
        /// Builds a multipart/report with report-type gisb-acknowledgement-receipt. It holds an
        /// HTML part and a plain-text part with the same receipt lines. The HTML title comes from
        /// the first character of gwb: "EEDM604..." gives Error, a W gives Warning, and "ok" gives
        /// Success.
        /// </summary>
        public void Tr() {
            ixO message = new ixO(null, this);
            ixl htmlPart = new ixl();
            htmlPart.M("text/html");
            string html = "<HTML><HEAD><TITLE>Acknowledgement Receipt ";
            switch (gwb[0]) {
                case 'E':
                    html = html + "Error";
                    break;
                case 'W':
                    html = html + "Warning";
                    break;
                default:
                    html = html + "Success";
                    break;
            }
            html = html + "</TITLE></HEAD> <BODY><P>\r\n\r\n";
            html = html + this.BuildReceiptBody();
            html = html + "\r\n</P> </BODY></HTML>\r\n";
            htmlPart.sF(RHz.Hf(html));
            message.EW().Clear();
            message.EW().T(htmlPart);
            ixl textPart = new ixl();
            textPart.M("text/plain");
            textPart.sF(RHz.Hf(this.BuildReceiptBody()));
            message.EW().T(textPart);
            message.xA("multipart/report");
            message.xN("report-type=gisb-acknowledgement-receipt");
            message.EB();
            // When the request asked for a pgp-signature receipt, the built message is loaded into
            // the reset PGP helper and signed. The helper's output becomes the response body and
            // headers.
            if (this.gvz.Equals("pgp-signature")) {
                this.pgp.KK();
                this.pgp.w(message.EG());
                this.pgp.n(message.EK());
                try {
                    if (B(LogOptionStatus)) {
                        gwg.I(".log", "\r\n---BEGIN PROCESS OPENPGP---\r\n");
                    }
                    this.pgp.ib(true);
                } finally {
                    if (B(iCA.LogOptionStatus)) {
                        gwg.I(".log", "\r\n---END PROCESS OPENPGP---\r\n");
                    }
                }
                this.J = pgp.v();
                this.gwe = pgp.n();
            } else {
                this.J = message.EG();
                this.gwe = message.EK();
            }
        }

        /// <summary>
        /// Version 1.4, a missing receipt-disposition-to, or a report type other than
        /// gisb-acknowledgement-receipt all lead to the simple receipt. Only a request with all
        /// three set gets the multipart report.
        /// </summary>
        public void Ts() {
            if (this.gvx.Equals("1.4")) {
                this.Tv();
            } else if (this.t.Equals("")) {
                this.Tv();
            } else if (!this.gwa.Equals("gisb-acknowledgement-receipt")) {
                this.Tv();
            } else {
                this.Tr();
            }
            // When ContentTypeInPayload is set, the Content-Type header line and two RHH.laf
            // separators are put in front of the body. The header itself then becomes text/plain.
            if (this.contentTypeInPayload) {
                RCi headers = new RCi();
                ifT.U(headers, this.gwe);
                iks header = ifT.p(headers, "content-type");
                if (header != null) {
                    RBV buffer = new RBV(header.U() + ": " + header.T());
                    buffer.U(RHH.laf).U(RHH.laf);
                    buffer.U(this.J);
                    this.J = buffer.h();
                    header.R("text/plain");
                    this.gwe = ifT.D(headers);
                }
            }
        }

        /// <summary>
        /// A receipt is always built, even when processing failed, so the sender still gets a
        /// status. The first error wins. A non-RBi failure while building the receipt is wrapped as
        /// 801.
        /// </summary>
        public void Tx() {
            RBi error = null;
            try {
                Tk();
            } catch (RBi ex) {
                error = ex;
            } finally {
                try {
                    Ts();
                } catch (Exception ex) {
                    if (error == null) {
                        if (ex is RBi receiptError) {
                            error = receiptError;
                        } else {
                            error = new RBi(801, RBi.U(ex));
                        }
                    }
                }
            }
            if (error != null) {
                throw error;
            }
        }

        /// <summary>
        /// When property.T() is true, each case returns the current value as text. Otherwise it
        /// stores the new value and returns "". Names not listed here go to the base class.
        /// </summary>
        protected internal override string QZ(RHB property) {
            if (property.w("TimeCFormat")) {
                if (property.T()) {
                    return this.timeFormat;
                }
                this.timeFormat = property.w();
            } else if (property.w("TimeCQualifier")) {
                if (property.T()) {
                    return timeQualifier;
                }
                timeQualifier = property.w();
            } else if (property.w("LogFilename")) {
                if (property.T()) {
                    return this.mN();
                }
                this.ft(property.w());
            } else if (property.w("ContentTypeInPayload")) {
                if (property.T()) {
                    return contentTypeInPayload.ToString();
                }
                contentTypeInPayload = property.U();
            } else if (property.w("VerifyHeaders")) {
                if (property.T()) {
                    return pgp.T().ToString();
                }
                pgp.@if(property.U());
            } else if (property.w("PGPProvider")) {
                if (property.T()) {
                    return this.mb();
                }
                this.a(property.e());
            } else if (property.w("PGPProviderType")) {
                if (property.T()) {
                    return this.pgp.q().ToString();
                }
                this.pgp.ii(property.D());
            } else if (property.w("ValidatePGPParams")) {
                if (property.T()) {
                    return this.pgp.w().ToString();
                }
                this.pgp.ic(property.U());
            } else if (property.w("LogLevel")) {
                if (property.T()) {
                    return this.md().ToString();
                }
                this.ff(property.D());
            } else if (property.w("RequireEncryption")) {
                if (property.T()) {
                    return this.mk().ToString();
                }
                this.U(property.U());
            } else if (property.w("LogOptions")) {
                if (property.T()) {
                    return this.U().ToString();
                }
                // Log options are lower-cased when stored, so the case-sensitive substring checks
                // in B still match.
                this.f(property.e().ToLower(System.Globalization.CultureInfo.InvariantCulture));
            } else if (property.w("RequireSignature")) {
                if (property.T()) {
                    return this.mj().ToString();
                }
                this.w(property.U());
            } else {
                return base.QZ(property);
            }
            return "";
        }

        #region RfN Members

        /// <summary>
        /// Forwards PGP log messages to the owner. With status logging on, it also appends them to
        /// .log.
        /// </summary>
        public void WH(string message) {
            if (pgpListener != null) {
                pgpListener.WH(message);
            }
            if (B(iCA.LogOptionStatus)) {
                gwg.I(".log", message + RHH.lah);
            }
        }

        public void AO(string first, string second, string[] values) {
            if (pgpListener != null) {
                pgpListener.AO(first, second, values);
            }
        }

        /// <summary>
        /// Records that a decryption happened, so ProcessPgp can enforce RequireEncryption.
        /// </summary>
        public void rm(string first, string second) {
            if (pgpListener != null) {
                pgpListener.rm(first, second);
            }
            wasEncrypted = true;
        }

        /// <summary>
        /// Records that a signature was processed, so ProcessPgp can enforce RequireSignature.
        /// </summary>
        public void AE(string first, string second, string third) {
            if (pgpListener != null) {
                pgpListener.AE(first, second, third);
            }
            wasSigned = true;
        }

        public void rG(string text, int value) {
            if (pgpListener != null) {
                pgpListener.rG(text, value);
            }
        }

        public void Wy(long total, int first, int second, bool[] flags) {
            if (pgpListener != null) {
                pgpListener.Wy(total, first, second, flags);
            }
        }

        #endregion

        #region iBz Members

        /// <summary>
        /// Passes the code and description to the owner's event sink, if one was given in the
        /// constructor.
        /// </summary>
        public void FG(int code, string description) {
            if (this.eventSink != null) {
                this.eventSink.WE(code, description);
            }
        }

        public void kt(string name, byte[] data) {
            if (this.eventSink != null) {
                this.eventSink.WQ(name, data);
            }
        }

        #endregion
    }
}
