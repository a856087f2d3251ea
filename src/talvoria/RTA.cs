/*
 * Loads an in-situ test request XML file into an RTl test case and then drives a transfer with it.
 * GT reads the file from directory b through GM. GM walks the document with one shared iNz parser
 * and keeps only instructions whose ParticipantID matches X, while f, R, Gh and Ge turn report,
 * upload, receive and verify elements into RTO, RTe, RTU and RTD objects. GJ copies the active
 * test case's settings onto an iHB and runs it, and Gn moves the processed file from b to O.
 * Parsing progress and errors accumulate as text in s.
 */
namespace talvoria
{
 using System;
 using System.IO;
 

    /// <summary>
    /// Summary description for InSituTestRunner.
    /// </summary>
    internal sealed class RTA : RTP
    {
        /// <summary>
        /// Test case stored by GT. It stays null until a file parses, and while it is null n and J
        /// return "" and GJ returns an error string.
        /// </summary>
        private RTl activeTestCase;

        /// <summary>
        /// Stores the participant ID that f, Gh, Ge and GM compare with ParticipantID attributes to
        /// choose the target system's role and instructions.
        /// </summary>
        public void h(string d)
        {
            X = d;
        }

        /// <summary>
        /// Directory setter that appends a backslash when one is missing, so a filename can be
        /// concatenated directly; for example "in" becomes "in\". The next five setters follow the
        /// same rule for b, u, I, O and hxx.
        /// </summary>
        public void e(string d)
        {
            if (!d.EndsWith("\\", StringComparison.Ordinal))
            {
                d = d + "\\";
            }
            // N is later handed to the iHA created in GJ through z.
            this.N = d;
        }

        public string h()
        {
            return this.N;
        }

        public void v(string d)
        {
            if (!d.EndsWith("\\", StringComparison.Ordinal))
            {
                d = d + "\\";
            }
            // b is the base directory for test files in GT and Gn, and for certificate paths in
            // GJ.
            b = d;
        }

        public string e()
        {
            return b;
        }

        public void D(string d)
        {
            if (!d.EndsWith("\\", StringComparison.Ordinal))
            {
                d = d + "\\";
            }
            // u is the payload directory: GM lists it, and GJ prefixes every payload filename with
            // it.
            u = d;
        }

        public string v()
        {
            return u;
        }

        public void a(string d)
        {
            if (!d.EndsWith("\\", StringComparison.Ordinal))
            {
                d = d + "\\";
            }
            I = d;
        }

        public string D()
        {
            return I;
        }

        public void M(string d)
        {
            if (!d.EndsWith("\\", StringComparison.Ordinal))
            {
                d = d + "\\";
            }
            // O is the directory Gn moves processed test files into.
            O = d;
        }

        public string a()
        {
            return O;
        }

        public void T(string d)
        {
            if (!d.EndsWith("\\", StringComparison.Ordinal))
            {
                d = d + "\\";
            }
            // hxx is passed to d.e in GJ.
            hxx = d;
        }

        public string M()
        {
            return hxx;
        }

        /// <summary>
        /// This setter and the four after it store their strings exactly as given, with no
        /// backslash added.
        /// </summary>
        public void n(string d)
        {
            j = d;
        }

        public void J(string d)
        {
            c = d;
        }

        public void U(string d)
        {
            hxy = d;
        }

        public void p(string d)
        {
            hxz = d;
        }

        public void q(string d)
        {
            E = d;
        }

        // parses the report instructions addressed to the target participant
        public RTO f(string d)
        {
            try
            {
                RTO ans = new RTO();

                // Positions the shared parser at d; getAttrValue below repositions it again on
                // each call.
                this.parser.Bj(d);

                // Null means the element is addressed to another participant. R passes that null
                // on, and Gh and Ge skip such uploads.
                if (!this.getAttrValue(d, "ParticipantID").Equals(X))
                {
                    return null;
                }

                string req = this.getAttrValue(d, "Requirement");
                string responseid = this.getAttrValue(d, "ResponseID");

                // Maps Requirement onto RTP codes. Any other value leaves A at 0, which matches
                // none of the codes.
                if (req.Equals("Always"))
                {
                    ans.A = RTP.E;
                }
                else if (req.Equals("Optional"))
                {
                    ans.A = RTP.h;
                }
                else if (req.Equals("WhenFailed"))
                {
                    ans.A = RTP.T;
                }

                ans.s = responseid;

                return ans;
            }
            catch (Exception)
            {
                // Any parsing exception also yields null, without a log entry.
                return null;
            }
        }

        /// <summary>
        /// Builds an upload description by copying requirement and response ID from f, then mapping
        /// Format to RTP.n for Transport or RTP.y for Payload. Other formats leave c at 0.
        /// </summary>
        public RTe R(string d)
        {
            try
            {
                RTO m = f(d);

                if (m == null)
                {
                    return null;
                }

                RTe pd = new RTe();

                pd.A = m.A;
                pd.s = m.s;

                string type = this.getAttrValue(d, "Format");

                if (type.Equals("Transport"))
                {
                    pd.c = RTP.n;
                }
                else if (type.Equals("Payload"))
                {
                    pd.c = RTP.y;
                }

                try
                {
                    // MultipartIndex sits on the AppliesTo child. A missing or non-numeric value
                    // makes the conversion throw, and the empty catch leaves X at 0.
                    string appliestopath = d + "/AppliesTo";

                    pd.X = Convert.ToInt32(this.getAttrValue(appliestopath, "MultipartIndex"));
                }
                catch
                {
                }

                return pd;
            }
            catch (Exception e)
            {
                // Logs the failure to s and returns null, so callers treat it like an instruction
                // for another participant.
                this.s = this.s + "[InSitu.cs] ParseUploadInstructions - Error: " + e.Message + "\r\n";
                return null;
            }
        }

        /// <summary>
        /// Collects the upload instructions of a Send element. Report goes to B, Payload-format
        /// uploads are appended to M in document order, and each Transport-format upload overwrites
        /// W, so the last one wins.
        /// </summary>
        public RTU Gh(string d)
        {
            if (!this.getAttrValue(d, "ParticipantID").Equals(X))
            {
                return null;
            }

            RTU ans = new RTU();

            this.parser.Bj(d);

            // The child count is read once before the loop, because each Bj inside the loop moves
            // the shared parser away from d.
            int count = this.parser.bY().Count;
            for (int i = 1; i <= count; i++)
            {
                // Children are addressed by 1-based position; for example d
                // "/InSituTestRequest/Instructions/[2]" with i = 1 gives
                // "/InSituTestRequest/Instructions/[2]/[1]".
                string path = d + "/[" + i.ToString() + "]";

                this.parser.Bj(path);

                string t = this.parser.bT();

                if (t.Equals("Report"))
                {
                    RTO report = this.f(path);
                    ans.B = report;
                }
                else if (t.Equals("Upload"))
                {
                    RTe e = this.R(path);

                    // R returns null for other participants and for errors, so those uploads are
                    // dropped.
                    if (e != null)
                    {
                        if (e.c == RTP.y)
                        {
                            ans.M.Add(e);
                        }
                        else if (e.c == RTP.n)
                        {
                            ans.W = e;
                        }
                    }
                }
            }

            return ans;
        }

        /// <summary>
        /// Same first pass as Gh, filling t, r and C of an RTD. A second pass over the same
        /// children then reads Verify elements.
        /// </summary>
        public RTD Ge(string d)
        {
            if (!this.getAttrValue(d, "ParticipantID").Equals(X))
            {
                return null;
            }

            RTD ans = new RTD();

            this.parser.Bj(d);

            int count = this.parser.bY().Count;
            for (int i = 1; i <= count; i++)
            {
                string path = d + "/[" + i.ToString() + "]";

                this.parser.Bj(path);

                string val = this.parser.bT();

                if (val.Equals("Report"))
                {
                    RTO report = this.f(path);
                    ans.t = report;
                }
                else if (val.Equals("Upload"))
                {
                    RTe e = this.R(path);

                    if (e == null)
                    {
                        continue;
                    }

                    if (e.c == RTP.y)
                    {
                        ans.r.Add(e);
                    }
                    else if (e.c == RTP.n)
                    {
                        ans.C = e;
                    }
                }
            }

            //Parse verification instructions
            try
            {
                // Second pass: Encryption, Signature and Compression verifications overwrite f, B
                // and o, while Content-Disposition entries accumulate in i. Errors here are only
                // logged, so the first-pass results are still returned.
                this.parser.Bj(d);

                int verifyCount = this.parser.bY().Count;
                for (int i = 1; i <= verifyCount; i++)
                {
                    string path = d + "/[" + i.ToString() + "]";
                    this.parser.Bj(path);

                    if (this.parser.bT().Equals("Verify"))
                    {
                        string aspect = this.getAttrValue(path, "VerificationAspect");

                        if (aspect.Equals("Encryption"))
                        {
                            ans.f = this.f(path);
                        }
                        else if (aspect.Equals("Signature"))
                        {
                            ans.B = this.f(path);
                        }
                        else if (aspect.Equals("Compression"))
                        {
                            ans.o = this.f(path);
                        }
                        else if (aspect.Equals("Content-Disposition"))
                        {
                            RTO r = this.f(path);
                            ans.i.Add(r);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                this.s = this.s + "[InSitu.cs] ParseReceiveInstructions - Error: " + e.Message + "\r\n";
            }

            return ans;
        }

        /// <summary>
        /// Returns the name of the element at path d, or "" after logging on failure.
        /// </summary>
        private string getElementValue(string d)
        {
            try
            {
                this.parser.Bj(d);
                return this.parser.bT();
            }
            catch (Exception e)
            {
                this.s = this.s + "[InSitu.cs] GetElementValue(" + d + ") - Error: " + e.Message + "\r\n";

                return "";
            }
        }

        /// <summary>
        /// Leaves the parser positioned at d as a side effect. A bad path and an absent attribute
        /// both come back as "", and only the bad path adds a log line.
        /// </summary>
        private string getAttrValue(string d, string g)
        {
            try
            {
                this.parser.Bj(d);
                return this.findAttrValue(g);
            }
            catch (Exception e)
            {
                this.s = this.s + "[InSitu.cs] GetAttrValue(" + d + ", " + g + ") - Error: " + e.Message + "\r\n";

                return "";
            }
        }

        /// <summary>
        /// Scans the attributes of the parser's current element and returns the value of the first
        /// one whose name matches exactly; returns "" when none matches.
        /// </summary>
        private string findAttrValue(string d)
        {
            foreach (iNQ a in this.parser.bd())
            {
                if (a.h().Equals(d))
                {
                    return a.D();
                }
            }

            return "";
        }

        /// <summary>
        /// "TRUE" and "1" give true; "yes", "0" and "" give false.
        /// </summary>
        private bool parseBool(string d)
        {
            d = d.ToLower();

            return d.Equals("true") || d.Equals("1");
        }

        /// <summary>
        /// Parses file d into a new RTl and throws on an unsupported protocol, an unsupported
        /// algorithm, or a target that is neither originator nor recipient.
        /// </summary>
        public RTl GM(string d)
        {
            this.s = this.s + "[InSitu.cs] Parse XML requested. Filename: " + d + "\r\n";

            RTl ans = new RTl();

            ans.U = null;

            // The parser is prepared with NS and fn(true) before fk loads file d; every path
            // lookup below reads from that loaded document.
            this.parser.NS();
            this.parser.fn(true);
            this.parser.fk(d);

            this.parser.Bj(RTA.DESCRIPTION_PATH + "/TargetParticipant");
            this.parser.FY();

            ans.y = this.getAttrValue(RTA.DESCRIPTION_PATH + "/Reason", "Protocol");

            // Only AS2 and AS1 are accepted; the throw aborts the parse, and GT rewraps it with
            // the log.
            if (!ans.y.Equals("AS2") && !ans.y.Equals("AS1"))
            {
                throw new Exception("Wrong protocol.");
            }

            // For Multipart-Related, each PayloadPart child adds its filename to T and its content
            // type to J at the same index. Other child elements are skipped.
            if (this.getAttrValue(RTA.TRANSMISSION_PATH + "/Payload", "Type").Equals("Multipart-Related"))
            {
                this.parser.Bj(RTA.TRANSMISSION_PATH + "/Payload");

                int partCount = this.parser.bY().Count;
                for (int i = 1; i <= partCount; i++)
                {
                    this.parser.Bj(RTA.TRANSMISSION_PATH + "/Payload/[" + i.ToString() + "]");

                    if (this.parser.bT().Equals("PayloadPart"))
                    {
                        string filename = this.getAttrValue(RTA.TRANSMISSION_PATH + "/Payload/[" + i.ToString() + "]", "Filename");
                        ans.T.Add(filename);

                        // Type "EDI-X12" becomes "application/edi-x12", and "Binary" becomes
                        // "application/binary", which is then replaced by
                        // "application/octet-stream".
                        string type = "application/" + this.getAttrValue(RTA.TRANSMISSION_PATH + "/Payload/[" + i.ToString() + "]", "Type").ToLower();

                        if (type.Equals("application/binary"))
                        {
                            type = "application/octet-stream";
                        }

                        ans.J.Add(type);
                    }
                }
            }
            else
            {
                ans.T.Add(this.getAttrValue(RTA.TRANSMISSION_PATH + "/Payload", "Filename"));

                string type = "application/" + this.getAttrValue(RTA.TRANSMISSION_PATH + "/Payload", "Type").ToLower();

                if (type.Equals("application/binary"))
                {
                    type = "application/octet-stream";
                }

                ans.J.Add(type);
            }

            // list files in the payload directory
            DirectoryInfo dir = new DirectoryInfo(v());
            FileInfo[] fi = dir.GetFiles();
            foreach (FileInfo f in fi)
            {
                Console.WriteLine(f.Name);
            }

            ans.C = this.getAttrValue(RTA.TRANSMISSION_PATH + "/Originator", "ParticipantID");

            ans.F = this.getAttrValue(RTA.TRANSMISSION_PATH + "/Recipient", "ParticipantID");

            ans.e = false;
            ans.hxw = false;

            // hxw marks the target as originator and e marks it as recipient; both are true when
            // both IDs equal X.
            if (ans.C.Equals(X))
            {
                ans.hxw = true;
            }

            if (ans.F.Equals(X))
            {
                ans.e = true;
            }

            this.s = this.s + "[InSitu.cs] Sender: " + ans.C + "; Receiver: " + ans.F + "\r\n";

            if (!ans.hxw && !ans.e)
            {
                throw new Exception("Target system is not the originator or recipient.");
            }

            // The TLS flag comes from the HTTP transport settings, while the SMTP To address is
            // read whatever transport is used.
            ans.H = this.parseBool(this.getAttrValue(RTA.TRANSMISSION_PATH + "/Settings/Transport/HTTP", "TLS"));
            ans.N = this.getAttrValue(RTA.TRANSMISSION_PATH + "/Settings/Transport/SMTP", "To");

            ans.D = this.parseBool(this.getAttrValue(RTA.TRANSMISSION_PATH + "/Settings/PayloadSecurity", "Compression"));
            ans.j = this.parseBool(this.getAttrValue(RTA.TRANSMISSION_PATH + "/Settings/PayloadSecurity", "Signed"));
            ans.Y = this.parseBool(this.getAttrValue(RTA.TRANSMISSION_PATH + "/Settings/PayloadSecurity", "Encrypted"));
            ans.A = this.getAttrValue(RTA.TRANSMISSION_PATH + "/Settings/Transport/HTTP", "URL");

            this.s = this.s + "[InSitu.cs] Security: SSL: " + ans.H + " Compression: " + ans.D + "Sign: " + ans.j + " Encrypt: " + ans.Y + "\r\n";

            // Encryption is accepted only with 3DES. The certificate filename stored in E is
            // combined with b in GJ.
            if (ans.Y)
            {
                ans.r = this.getAttrValue(RTA.TRANSMISSION_PATH + "/Settings/PayloadSecurity/Encryption/SymmetricAlgorithm", "Name");

                if (!ans.r.Equals("3DES"))
                {
                    throw new Exception("Unsupported symmetric algorithm.");
                }

                ans.E = this.getAttrValue(RTA.TRANSMISSION_PATH + "/Settings/PayloadSecurity/Encryption/EncryptionCertificate", "Filename");
            }

            // Signing is accepted only with SHA-1, and Q holds the signing certificate filename.
            if (ans.j)
            {
                ans.O = this.getAttrValue(RTA.TRANSMISSION_PATH + "/Settings/PayloadSecurity/Signature/HashAlgorithm", "Name");

                if (!ans.O.Equals("SHA-1"))
                {
                    throw new Exception("Unsupported hashing algorithm.");
                }

                ans.Q = this.getAttrValue(RTA.TRANSMISSION_PATH + "/Settings/PayloadSecurity/Signature/SigningCertificate", "Filename");
            }

            try
            {
                // The MDN signing certificate k is read only when the MDN is signed.
                ans.I = this.parseBool(this.getAttrValue(RTA.TRANSMISSION_PATH + "/Settings/MDN", "Signed"));

                if (ans.I)
                {
                    ans.k = this.getAttrValue(RTA.TRANSMISSION_PATH + "/Settings/MDN/SigningCertificate", "Filename");
                }

                ans.hxt = this.parseBool(this.getAttrValue(RTA.TRANSMISSION_PATH + "/Settings/MDN", "Sync"));
                ans.o = true; // MDN was requested
            }
            catch (Exception)
            {
                ans.o = false;	// MDN was not requested
            }

            // For an asynchronous MDN, hxu is true when Receipt-Delivery-Option contains "https"
            // in any letter case and false otherwise. An empty option is logged and also gives
            // false.
            if (ans.o && !ans.hxt)
            {
                try
                {
                    string val = this.getAttrValue(RTA.TRANSMISSION_PATH + "/Settings/MDN", "Receipt-Delivery-Option");

                    if (val.Equals(""))
                    {
                        this.s = this.s + "[InSitu.cs] Error: No Receipt-Delivery-Option for async MDN.\r\n";
                        ans.hxu = false;
                    }
                    else
                    {
                        this.s = this.s + "[InSitu.cs] ReceiptDeliveryOption in test case: " + val + "\r\n";
                        ans.hxu = !(val.ToUpper().IndexOf("HTTPS", StringComparison.Ordinal) == -1);
                    }
                }
                catch (Exception)
                {
                }
            }

            // AS2 reads the AS2-From and AS2-To headers and AS1 reads AS-From and AS-To, both into
            // t and W.
            if (ans.y == "AS2")
            {
                ans.t = this.getAttrValue(RTA.TRANSMISSION_PATH + "/Settings/Headers", "AS2-From");
                ans.W = this.getAttrValue(RTA.TRANSMISSION_PATH + "/Settings/Headers", "AS2-To");
            }
            else if (ans.y == "AS1")
            {
                ans.t = this.getAttrValue(RTA.TRANSMISSION_PATH + "/Settings/Headers", "AS-From");
                ans.W = this.getAttrValue(RTA.TRANSMISSION_PATH + "/Settings/Headers", "AS-To");
            }

            this.s = this.s + "[InSitu.cs] AS2From: " + ans.t + "; AS2To: " + ans.W + "\r\n";

            this.parser.Bj(RTA.INSTRUCTIONS_PATH);

            {
                // Only instruction children addressed to X are used. As originator, Send Payload
                // fills V and Receive MDN fills n; as recipient, Send MDN fills hxv and Receive
                // Payload fills x. EvaluateTest fills U.
                int count = this.parser.bY().Count;
                for (int i = 1; i <= count; i++)
                {
                    string g = RTA.INSTRUCTIONS_PATH + "/[" + i.ToString() + "]";

                    if (this.getAttrValue(g, "ParticipantID").Equals(X))
                    {
                        // Repositions at g before reading the element name, since getAttrValue has
                        // just moved the parser.
                        this.parser.Bj(g);

                        // parse all send instructions
                        if (this.parser.bT().Equals("Send"))
                        {
                            // for transmission as originator: parse PAYLOAD upload instructions
                            if (ans.hxw && this.getAttrValue(g, "DataType").Equals("Payload"))
                            {
                                ans.V = this.Gh(g);
                            }

                            // for transmission as recipient: parse MDN upload instructions
                            if (ans.e && this.getAttrValue(g, "DataType").Equals("MDN"))
                            {
                                ans.hxv = this.Gh(g);
                            }
                        }

                        // parse all receive instructions
                        if (this.parser.bT().Equals("Receive"))
                        {
                            // for transmission as originator: parse MDN reception instructions
                            if (ans.hxw && this.getAttrValue(g, "DataType").Equals("MDN"))
                            {
                                ans.n = this.Ge(g);
                            }

                            // for transmission as recipient: parse PAYLOAD reception instructions
                            if (ans.e && this.getAttrValue(g, "DataType").Equals("Payload"))
                            {
                                ans.x = this.Ge(g);
                            }
                        }

                        //parse test instructions
                        if (this.parser.bT().Equals("EvaluateTest"))
                        {
                            ans.U = this.f(g);
                        }

                    }
                }
            }

            this.s = this.s + "[InSitu.cs] XML was successfully parsed.\r\n";

            return ans;
        }

        /// <summary>
        /// Exposes the active test case, which is null until GT succeeds.
        /// </summary>
        public RTl W
        {
            get
            {
                return activeTestCase;
            }
        }

        /// <summary>
        /// Parses b + d. On any exception it throws a new one carrying the whole log and leaves the
        /// previous active test case in place. On success it stores the bare filename d in l for
        /// Gn.
        /// </summary>
        public void GT(string d)
        {
            try
            {
                this.activeTestCase = this.GM(this.b + d);
            }
            catch
            {
                // Each "\r\n" in the log becomes "\t\r\n" inside the message.
                throw new Exception("Could not parse test! DebugInfo: " + this.s.Replace("\r\n", "\t\r\n"));
            }

            this.activeTestCase.l = d;
        }

        /// <summary>
        /// Returns the To header value (AS2-To or AS-To) of the active test case; J below returns
        /// the From value.
        /// </summary>
        public string n()
        {
            if (this.activeTestCase != null)
            {
                return this.activeTestCase.W;
            }
            else
            {
                return "";
            }
        }

        public string J()
        {
            if (this.activeTestCase != null)
            {
                return this.activeTestCase.t;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Moves the test file from b to O. The copy runs first, and the source is deleted only
        /// after the copy succeeds. Returns "" on success. A copy failure returns its message and
        /// leaves the source in place, and a delete failure returns the message after " | ", as in
        /// " | Access denied".
        /// </summary>
        public string Gn(RTl d)
        {
            string l = d.l;
            string exceptionMessages = "";

            try
            {
                // File.Copy without the overwrite flag throws when the destination file already
                // exists.
                System.IO.File.Copy(b + l, this.O + l);
            }
            catch (Exception e)
            {
                return exceptionMessages + e.Message;
            }

            try
            {
                System.IO.File.Delete(b + l);
            }
            catch (Exception e)
            {
                exceptionMessages = exceptionMessages + " | " + e.Message;
            }

            return exceptionMessages;
        }

        /// <summary>
        /// Copies the active test case onto d, then runs it with wM. Setup errors return " ERROR: "
        /// followed by the message and the log, run errors return a message that includes
        /// d.M("debuginfo"), and only success returns exactly "OK".
        /// </summary>
        public string GJ(iHB d)
        {
            try
            {
                // The iHA gets this object, then z(N) and oE("self"), before aP is checked for
                // loaded personal information.
                iHA sc = new iHA(null, this);

                sc.z(this.N);
                sc.oE("self");

                if (this.activeTestCase == null)
                {
                    throw new Exception("No test case!");
                }

                // T[0] and J[0] form the main payload. An empty T makes the index throw, which
                // ends in the setup error string.
                iBA payload = d.g();
                payload.M(this.u + (string)this.activeTestCase.T[0]);
                payload.J((string)this.activeTestCase.J[0]);

                // Each further filename becomes an iBe attachment built from u plus the name.
                if (this.activeTestCase.T.Count > 1)
                {
                    for (int i = 1; i < this.activeTestCase.T.Count; i++)
                    {
                        iBe atch = new iBe(this.u + (string)this.activeTestCase.T[i]);
                        d.IM().Add(atch);
                    }
                }

                d.gli = this.activeTestCase.t;
                d.glj = this.activeTestCase.W;

                d.e(this.hxx);

                this.s = this.s + "[InSitu.cs] Performing test. AS2From: " + d.gli + "; AS2To = " + d.glj + "\r\n";

                if (sc.aP() == null)
                {
                    throw new Exception("Could not load personal information.");
                }

                d.jV(this.activeTestCase.A);


                if (this.activeTestCase.H)
                {
                    d.JZ(true);
                }

                if (this.activeTestCase.D)
                {
                    d.n(1);
                }

                if (this.activeTestCase.j)
                {
                    d.Oa(sc.at());
                }

                // With encryption off, d.a receives ""; with it on, the certificate list of d.gml
                // is replaced by a single iTs loaded from b combined with E.
                if (!this.activeTestCase.Y)
                {
                    d.a("");
                }
                else
                {
                    d.gml.p().Clear();
                    d.gml.p().Add(new iTs(Path.Combine(b, this.activeTestCase.E)));
                }

                // When an MDN is requested, d.I receives the From value and a signed MDN loads its
                // certificate from b combined with k. An asynchronous MDN takes its return URL
                // from sc.ow("AsyncMDNSSLUrl") when hxu is set, and from sc.tB() otherwise.
                if (this.activeTestCase.o)
                {
                    d.I(d.gli);

                    if (!this.activeTestCase.I)
                    {
                        d.J("");
                    }
                    else
                    {
                        d.OD(new iTs(Path.Combine(b, this.activeTestCase.k)));
                    }

                    if (!this.activeTestCase.hxt)
                    {
                        if (this.activeTestCase.hxu)
                        {
                            string asyncMdnUrl = sc.ow("AsyncMDNSSLUrl");

                            d.p(asyncMdnUrl);
                        }
                        else
                        {
                            d.p(sc.tB());
                        }
                    }
                }

                this.s = this.s + "[InSitu.cs] Set all InSitu configuration.";

                // Both the test case and this runner are handed to d before wM runs.
                d.qI(this.activeTestCase);
                d.qz(this);
            }
            catch (Exception e)
            {
                return " ERROR: " + e.Message + "; \r\nDebug Info: " + this.s;
            }

            try
            {
                d.wM();

                this.s = this.s + "[InSitu.cs] InSitu test was successful.";

                return "OK";
            }
            catch (Exception e)
            {
                return "[InSitu.cs] ERROR in InSitu: " + d.M("debuginfo") + " - " + e.Message;
            }
        }

        // settings
        public string X = "";
        /// <summary>
        /// N, b, u, I, O and hxx hold directories. Their setters add a trailing backslash, so code
        /// such as b + d in GT concatenates a filename directly.
        /// </summary>
        public string N = "";
        public string b = "";
        public string u = "";
        public string I = "";
        public string O = "";
        public string hxx = "";

        // active test case (none)
        public string j = "";
        public string c = "";

        // manual instructions
        public string hxy = "";
        public string hxz = "";

        public string E = "";

        // parser
        private iNz parser = new iNz(null, new object());
        /// <summary>
        /// Log text shared by all methods. Most entries end with CRLF, and GT and GJ embed the
        /// whole text in their error results.
        /// </summary>
        public string s = "";

        // Constants
        private static string DESCRIPTION_PATH = "/InSituTestRequest/Description";
        /// <summary>
        /// Absolute element paths into the request document; children are addressed by appending
        /// "/[i]" with a 1-based i.
        /// </summary>
        private static string TRANSMISSION_PATH = "/InSituTestRequest/Transmission";
        private static string INSTRUCTIONS_PATH = "/InSituTestRequest/Instructions";
    }
}
