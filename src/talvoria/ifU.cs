  /*
   * Drives an SMTP client session built on the RHH base class: it holds the message fields and the
   * recipient list, builds the header block, and sends or queues mail through one action
   * dispatcher. Every public operation goes through ue, which records one action as current under
   * the lock on r, connects when needed, runs the SMTP dialogue through M and o, and disconnects
   * afterwards unless a session was already open. Queueing points queueStream at a file or memory
   * stream, so the same SendMail code writes commands and data there instead of to the server. The
   * e method later replays the .queued files onto a live connection. Protocol events go to the
   * owner when it implements iPN.
   */
  using System;
  using System.Globalization;
  using System.IO;

namespace talvoria
{
    /// <summary>
    /// Reset, called from the constructor and from tC, restores every field to its default. WN
    /// clears only the per-message fields and leaves connection settings, credentials and flags as
    /// they are.
    /// </summary>
    internal class ifU : iVf
    {
        /// <summary>
        /// Holds the action code of the operation in progress, or 0 when idle. ue sets it under the
        /// lock and resets it to 0 in an inner finally, so a failed action still frees the object.
        /// </summary>
        private int currentAction = 0;
        /// <summary>
        /// Sets the fold width for header lines when foldHeaders is true. It is also the wrap width
        /// for EXPN and VRFY arguments, and uJ turns negative values into 0.
        /// </summary>
        private int maxHeaderLength = 72;
        private bool useEhlo = true;
        /// <summary>
        /// These three flags decide, per recipient type, whether a failed RCPT TO aborts the send.
        /// By default To and Cc failures stop it, while Bcc failures are only passed to GP.
        /// </summary>
        private bool stopOnToErrors = true;
        private bool stopOnCcErrors = true;
        private bool stopOnBccErrors = false;
        private string sender = "";
        private string replyTo = "";
        private string subject = "";
        private string otherHeaders = "";
        private string messageText = "";
        private string hello = "";
        private string command = "";
        private string user = "";
        private string password = "";
        private string returnPath = "";
        /// <summary>
        /// When this is non-null, SendMail writes commands and data here instead of to the server,
        /// and ue skips Connect for the send actions.
        /// </summary>
        private RCD queueStream = null;
        private bool keepQueue = false;
        /// <summary>
        /// Is true only while w queues to memory. M then drops command lines entirely, so the
        /// captured bytes hold just the message content.
        /// </summary>
        private bool queueToMemory = false;
        /// <summary>
        /// Holds the encoded body. Null means YY must rebuild it from messageText; PN forces this
        /// by setting it to null.
        /// </summary>
        private byte[] messageBytes = RHH.kzw;
        private string returnReceiptTo = "";
        private string dispositionNotificationTo = "";
        private int priority = 0;
        private int importance = 0;
        private int sensitivity = 0;
        private iPN events = null;
        /// <summary>
        /// The value "*" for date and messageId means the value is generated. generatedDate and
        /// generatedMessageId keep the last values made by uv(true), so later header reads repeat
        /// them.
        /// </summary>
        private string date = "*";
        private string generatedDate = "";
        private string messageId = "*";
        private string generatedMessageId = "";
        private bool allowEmptyTo = false;
        /// <summary>
        /// To, Cc and Bcc entries share this one list. Each entry's g() gives its type, which uP,
        /// uD and uA set to 0, 1 and 2.
        /// </summary>
        private RCi recipients = new RCi();
        /// <summary>
        /// headerList and headersString cache the last result of uv, which p and g refresh before
        /// returning them.
        /// </summary>
        private RCi headerList = new RCi();
        private string headersString = "";
        private bool foldHeaders = true;
        private bool sendRset = true;
        private string authorizationIdentity = "";
        private string messageIdAlgorithm = "SHA1";

        /// <summary>
        /// These are error codes. f is for protocol failures (the reply loop throws the same 161 as
        /// a literal), A for connect and disconnect event errors, G for a missing sender, dxo for a
        /// missing To recipient and dxp when an action is already running.
        /// </summary>
        public const int f = 161;
        public const int A = 162;
        public const int G = 164;
        public const int dxo = 165;
        public const int dxp = 166;

        protected internal const int dxr = 0;
        protected internal const int I = 1;
        protected internal const int U = 2;
        protected internal const int b = 3;
        protected internal const int dxs = 4;
        protected internal const int L = 5;
        protected internal const int dxt = 6;
        protected internal const int k = 7;
        protected internal const int dxu = 8;
        protected internal const int dxv = 9;
        protected internal const int N = 10;

        /// <summary>
        /// These are the values of base.Q that choose the authentication step in Connect. dxw is
        /// LOGIN, P CRAM-MD5, dxx NTLM, dxy PLAIN, dxz GSSAPI and t XOAUTH2; any other value skips
        /// authentication.
        /// </summary>
        public const int dxw = 0;
        public const int P = 1;
        public const int dxx = 2;
        public const int dxy = 4;
        public const int dxz = 6;
        public const int t = 7;

        /// <summary>
        /// Reset applies dya as the port. When sx() returns 0, Connect takes the STARTTLS path for
        /// port dya or dyb.
        /// </summary>
        protected internal const int dya = 25;
        protected internal const int E = 465;
        protected internal const int dyb = 587; 

        /// <summary>
        /// Holds the last data buffer reported to El. The TransferText property reads it back as
        /// text.
        /// </summary>
        protected internal byte[] dza = RHH.kzw;

        /// <summary>
        /// events is set only when the owner implements iPN. Every event override below does
        /// nothing while it is null.
        /// </summary>
        public ifU(object owner, object context) : base(owner, context)
        {
            if (owner is iPN)
            {
                events = (iPN)owner;
            }
            Reset();
        }


        public override void tC()
        {
            Reset();
        }


        /// <summary>
        /// The field assignments repeat the initializers, so tC returns the object to its
        /// constructed state. Any RBi from ki or hK is ignored, so the rest of the reset still
        /// runs.
        /// </summary>
        private void Reset()
        {
            currentAction = 0;
            maxHeaderLength = 72;
            useEhlo = true;
            stopOnToErrors = true;
            stopOnCcErrors = true;
            stopOnBccErrors = false;
            sender = "";
            replyTo = "";
            subject = "";
            otherHeaders = "";
            messageText = "";
            hello = "";
            command = "";
            user = "";
            password = "";
            returnPath = "";
            queueStream = null;
            keepQueue = false;
            queueToMemory = false;
            messageBytes = RHH.kzw;
            returnReceiptTo = "";
            dispositionNotificationTo = "";
            priority = 0;
            importance = 0;
            sensitivity = 0;
            date = "*";
            generatedDate = "";
            messageId = "*";
            generatedMessageId = "";
            allowEmptyTo = false;
            recipients = new RCi();
            headerList = new RCi();
            headersString = "";
            foldHeaders = true;
            sendRset = true;
            authorizationIdentity = "";
            messageIdAlgorithm = "SHA1";
            hs(RHH.laf);
            try
            {
                this.ki(4096);
                hK(dya);
            }
            catch (RBi)
            {
            }
            WN();
            // ddb is set to dya even when hK threw above.
            ddb = dya;
        }


        /// <summary>
        /// Option 6 also sets y on the iVw view of this object before the base handling runs.
        /// </summary>
        public override void PV(int option)
        {
            if (option == 6)
            {
                ((iVw)this).y = true;
            }
            base.PV(option);
        }


        /// <summary>
        /// Reads or writes a named setting. When T() is true, the current value is returned as a
        /// string. Otherwise the value from the property is stored (U() for flags, D() for the
        /// header length, w() or e() for strings) and "" is returned. Names not matched here go to
        /// base.QZ.
        /// </summary>
        protected internal override string QZ(RHB property)
        {
            if (property.w("StopOnBccErrors"))
            {
                if (property.T())
                {
                    return stopOnBccErrors.ToString() ?? "";
                }
                stopOnBccErrors = property.U();
            }
            else if (property.w("Hello"))
            {
                if (property.T())
                {
                    return YX() ?? "";
                }
                uG(property.w());
            }
            else if (property.w("AllowEmptyTo"))
            {
                if (property.T())
                {
                    return this.YD().ToString() ?? "";
                }
                uM(property.U());
            }
            else if (property.w("KeepQueue"))
            {
                if (property.T())
                {
                    return this.keepQueue.ToString() ?? "";
                }
                this.keepQueue = property.U();
            }
            else if (property.w("MaxHeaderLength"))
            {
                if (property.T())
                {
                    return this.Ys().ToString() ?? "";
                }
                uJ(property.D());
            }
            else if (property.w("StopOnCcErrors"))
            {
                if (property.T())
                {
                    return stopOnCcErrors.ToString() ?? "";
                }
                stopOnCcErrors = property.U();
            }
            else if (property.w("StopOnToErrors"))
            {
                if (property.T())
                {
                    return stopOnToErrors.ToString() ?? "";
                }
                stopOnToErrors = property.U();
            }
            else if (property.w("ReturnPath"))
            {
                if (property.T())
                {
                    return We();
                }
                uR(property.e());
            }
            else if (property.w("OtherHeaders"))
            {
                if (property.T())
                {
                    return WW();
                }
                uo(property.e());
            }
            else if (property.w("FoldHeaders"))
            {
                if (property.T())
                {
                    return foldHeaders.ToString() ?? "";
                }
                foldHeaders = property.U();
            }
            else if (property.w("AuthorizationIdentity"))
            {
                if (property.T())
                {
                    return authorizationIdentity ?? "";
                }
                authorizationIdentity = property.w();
            }
            else if (property.w("MessageIdAlgorithm"))
            {
                if (property.T())
                {
                    return messageIdAlgorithm;
                }
                messageIdAlgorithm = property.w();
            }
            else if (property.w("SendRSET"))
            {
                if (property.T())
                {
                    return sendRset.ToString() ?? "";
                }
                sendRset = property.U();
            }
            else if (property.w("MessageHeadersString") && property.T())
            {
                return this.g();
            }
            else if (property.w("TransferText") && property.T())
            {
                return RHz.HD(this.dza);
            }
            else
            {
                return base.QZ(property);
            }

            return "";
        }


        public void X()
        {
            ue(I);
        }


        public override void WP()
        {
            ue(U);
        }


        /// <summary>
        /// Replaces the whole recipient list with a single entry built from address, so earlier To,
        /// Cc and Bcc settings are lost, then runs the EXPN action.
        /// </summary>
        public void v(string address)
        {
            recipients.Clear();
            recipients.Add(new ixP("", address, "", 0));
            ue(L);
        }


        /// <summary>
        /// Sends every queued file in queueDir over one connection. A directory that fileSpec.w()
        /// reports as missing raises error 202 before anything is sent.
        /// </summary>
        public void e(string queueDir)
        {
            RBz fileSpec = new RBz(queueDir);
            queueDir = fileSpec.bg();
            if (!fileSpec.w())
            {
                string message = "Could not find QueueDir \"" + queueDir + "\".";

                throw new RBi(202, message);
            }

            // ifD keeps only names ending in .queued. With none found, the method returns before
            // connecting.
            string[] files = fileSpec.w(new ifD());
            if (files.Length == 0)
            {
                return;
            }

            // Connect is called directly rather than through ue, so currentAction is not set while
            // the queue is sent. The finally disconnects even when a file fails, and the files
            // after it are left unsent.
            try
            {
                Connect();
                for (int i = 0; i < files.Length; i++)
                {
                    SendQueuedFile(queueDir, files[i]);
                }
            }
            finally
            {
                Disconnect();
                c();
            }
        }


        /// <summary>
        /// Replays one queued file. The file is moved to the .sending name, its command lines are
        /// sent one by one with their replies checked, and the rest is streamed as raw message
        /// data. Afterwards it is renamed .sent, deleted, or renamed .failed.
        /// </summary>
        private void SendQueuedFile(string dir, string fileName)
        {
            tE();

            RBz file = null;
            RBQ input = null;
            if (!dir.EndsWith(RBz.k, StringComparison.Ordinal))
            {
                dir += RBz.k;
            }
            string text = dir + fileName;
            // baseName is the path up to its last dot. For example, dir/msg.queued gives dir/msg,
            // which then takes the .sending, .sent or .failed suffix.
            string baseName = RHz.Nv(text, 0, text.LastIndexOf(".", StringComparison.Ordinal));
            bool flag = false;

            try
            {
                file = new RBz(text);
                // The .sending name no longer ends in .queued, so ifD will not pick the file up
                // again while it is being sent.
                if (!file.n(new RBz(baseName + ".sending")))
                {

                    throw new RBi(RHH.O, "Could not create file \"" + baseName + ".sending\".");

                }

                file = new RBz(baseName + ".sending");
                input = new RBQ(file.bg(), "r");
                if (sendRset)
                {
                    o("RSET");
                }

                // Each stored command goes through o, so every reply is checked. The loop stops on
                // an empty line from D or just after sending DATA, and everything after that is
                // message data.
                string line = "";
                while ((line = input.D()).Length > 0)
                {
                    o(line);
                    if (line.Equals("DATA"))
                    {
                        break;
                    }
                }

                // The chunk size comes from FB(), and 65536 is used when it returns 0.
                byte[] array = new byte[FB() == 0 ? 65536 : FB()];
                int num;

                CE(0);
                // The remaining bytes go out unchanged through base.I between the CE and Cr
                // progress events. They include the terminating dot line written at queue time.
                while ((num = input.v(array, 0, array.Length)) > 0)
                {
                    base.I(array, 0, num, 2);
                }

                Cr(0);
                // The null call takes the server's reply to the finished data, in the same way
                // Connect uses it before its first hello.
                o(null);
                // flag marks success. Only then is the file renamed .sent or deleted; otherwise
                // the finally gives it the .failed name.
                flag = true;
            }
            catch (IOException)
            {
                // A read failure becomes RBi with code RHH.X, and the finally below still renames
                // the file .failed.
                throw new RBi(RHH.X, "Could not read file.");
            }
            finally
            {
                try
                {
                    if (input != null)
                    {
                        input.v();
                    }
                }
                catch (IOException)
                {
                }

                // If the .sending rename itself failed, file still points at the original .queued
                // path, and that file is given the .failed name.
                if (flag)
                {
                    if (keepQueue)
                    {
                        if (!file.n(new RBz(baseName + ".sent")))
                        {

                            throw new RBi(RHH.O, "Could not create file \"" + baseName + ".sent\".");

                        }
                    }
                    else if (!file.q())
                    {

                        throw new RBi(304, "Could not delete file \"" + baseName + ".sending\".");

                    }
                }
                else if (!file.n(new RBz(baseName + ".failed")))
                {

                    throw new RBi(RHH.O, "Could not create file \"" + baseName + ".failed\".");

                }
            }
        }


        /// <summary>
        /// Queues the current message instead of sending it. A content value starting with "*"
        /// selects memory queueing and returns the queued text; any other value is a path for a
        /// queue file.
        /// </summary>
        public string w(string content)
        {
            queueToMemory = content != null && content.StartsWith("*", StringComparison.Ordinal);
            if (queueToMemory)
            {
                byte[] array = null;
                RCQ byteArrayOutputStream = new RCQ();
                try
                {
                    // The stream swap happens under the same lock that ue uses, so a running
                    // action never sees a half-replaced queueStream.
                    lock (((RHH)this).r)
                    {
                        CloseQueueStream();
                        queueStream = byteArrayOutputStream;
                    }

                    // WF runs the send action. With queueStream set, ue skips Connect and SendMail
                    // skips RSET, while queueToMemory makes M drop the command lines.
                    WF();

                    array = byteArrayOutputStream.X();
                }
                finally
                {
                    CloseQueueStream();
                }

                // The captured bytes are decoded with the charset reported by u.I().
                return RHz.IN(array, ((RHH)this).u.I());
            }

            RBz file = null;
            file = RBz.c(content);
            string fs = file.bg();
            try
            {
                OpenQueueFile(fs);
                WF();
            }
            finally
            {
                CloseQueueStream();
            }

            // This loop looks for a free .queued name, trying at most 10001 candidates. For
            // example, out.tmp first tries out.queued, then out_0.queued, out_1.queued and so on
            // until n succeeds.
            string baseName = RHz.Nv(fs, 0, fs.LastIndexOf(".", StringComparison.Ordinal));
            int num = 0;

            while (!file.n(new RBz(baseName + ".queued")) && num < 10000)
            {
                string stem = RHz.Nv(fs, 0, fs.LastIndexOf(".", StringComparison.Ordinal));
                string separator = "_";
                int num2 = num;
                num = num2 + 1;
                baseName = stem + separator + num2;
            }

            return file.bg();
        }


        public void D()
        {
            ue(4);
        }


        public virtual void WF()
        {
            ue(b);
        }


        public void s()
        {
            ue(k);
        }


        public void T()
        {
            ue(9);
        }


        public void v()
        {
            ue(8);
        }


        public void c(string address)
        {
            recipients.Clear();
            recipients.Add(new ixP("", address, "", 0));
            ue(dxt);
        }


        /// <summary>
        /// dcv is a second body source: SendMail streams dcv only when base.s() reports no length
        /// for base.y. Clearing base.y here, when dcv is set, goes with that rule.
        /// </summary>
        public void D(RCD outputStream)
        {
            g(outputStream);
            if (dcv != null)
            {
                base.y = "";
            }
        }


        /// <summary>
        /// Writes one line and reports the last reply text, but does not run the reply loop of M,
        /// so no reply code is checked. Connect uses it to end a rejected XOAUTH2 exchange.
        /// </summary>
        private void SendRawLine(string line)
        {
            WA(0, line);
            e(line, RHH.d);
            WA(1, dcu);
        }


        /// <summary>
        /// Sends a line to the live connection and checks the reply through M. With null, nothing
        /// is reported through WA; the call still goes through e and the reply loop.
        /// </summary>
        internal void o(string line)
        {
            M(line, null);
        }


        /// <summary>
        /// When output is given (queue mode), the line plus CRLF is written to it and no reply is
        /// read; in memory mode the line is dropped. Otherwise the line goes to the server, and the
        /// loop reads replies until a final 2xx or 3xx reply. Any other reply throws.
        /// </summary>
        internal void M(string line, RCD output)
        {
            if (line != null)
            {
                WA(0, line);
            }

            if (output != null)
            {
                if (queueToMemory)
                {
                    return;
                }

                try
                {
                    output.PC(RHz.Hf(line + RHH.d));
                }
                catch (IOException ex)
                {

                    throw new RBi(304, ex.Message);

                }

                return;
            }

            // The first character of dcu is the reply class. For example, "250-SIZE 1000" has '-'
            // at index 3 and is a continuation line, so WS is called and the loop reads on. "250
            // OK" returns, and "550 denied" or an empty reply throws error 161.
            e(line, RHH.d);
            for (; ; )
            {
                WA(1, dcu);
                int num = dcu.Length;
                bool failed = num == 0;
                if (!failed)
                {
                    switch (dcu[0])
                    {
                        // A 1xx reply is treated as preliminary, and the loop goes on to the next
                        // reply.
                        case '1':
                            break;
                        case '2':
                            if (num > 3)
                            {
                                if (currentAction == L)
                                {
                                    // During the EXPN action, each 2xx line's text after the code
                                    // is passed to NM.
                                    NM(RHz.IM(dcu, 4));
                                }

                                if (dcu[3] == '-')
                                {
                                    break;
                                }
                            }
                            return;
                        // A 3xx reply returns at once, as after DATA or during an AUTH exchange.
                        // The caller then sends the next part.
                        case '3':
                            return;
                        default:
                            failed = true;
                            break;
                    }
                }

                if (failed)
                {

                    throw new RBi(161, "SMTP protocol error. " + dcu + ".");

                }

                WS();
            }
        }


        /// <summary>
        /// Any exception from EHLO falls back to HELO, including a 4xx or 5xx reply that M turns
        /// into RBi.
        /// </summary>
        private void SayHello(string helloName)
        {
            if (useEhlo)
            {
                try
                {
                    o("EHLO " + helloName);
                }
                catch (Exception)
                {
                    o("HELO " + helloName);
                }
            }
            else
            {
                o("HELO " + helloName);
            }
        }


        private string ExtractAddress(string address)
        {
            int num = address.IndexOf('<') + 1;
            int num2 = address.IndexOf('>');
            if (num2 == -1)
            {
                num2 = address.Length;
            }

            if (num2 - num > 256)
            {
                num2 = num + 256;
            }

            return RHz.Nv(address, num, num2);
        }


        private RCi ParseHeaders(string headers)
        {
            RCi list = new RCi();
            ifT.U(list, headers);
            return list;
        }


        /// <summary>
        /// p and g rebuild the headers with generate set to false. Automatic Date and Message-Id
        /// headers then reuse the values from the last send, or are left out if none has been made.
        /// </summary>
        public RCi p()
        {
            uv(false);
            return headerList;
        }


        public string g()
        {
            uv(false);
            return headersString;
        }


        /// <summary>
        /// With foldHeaders off, the wrap width is int.MaxValue, so lines are never folded. Only
        /// the encode path passes name and value to u separately.
        /// </summary>
        private string FormatHeader(string name, string value, bool encode)
        {
            int wrapIndex = foldHeaders ? maxHeaderLength : int.MaxValue;
            if (encode)
            {
                return ((RHH)this).u.n(name, value, wrapIndex);
            }

            return ((RHH)this).u.T(name + value, wrapIndex);
        }


        /// <summary>
        /// The digest choice defaults to 7 and becomes 6 for "md5" or 15 for "sha256" in
        /// messageIdAlgorithm. iGY.Y derives the value from it, and iGY.X combines the result with
        /// sender inside angle brackets.
        /// </summary>
        private string CreateMessageId()
        {
            int alg = 7;
            if (RHz.It("md5", messageIdAlgorithm))
            {
                alg = 6;
            }
            else if (RHz.It("sha256", messageIdAlgorithm))
            {
                alg = 15;
            }

            return "<" + iGY.X(iGY.Y(this, alg), sender) + ">";
        }


        /// <summary>
        /// Builds headersString and headerList. The order is To, From, Content-Type, Subject,
        /// Reply-To, Date, Message-Id, Cc, receipt headers, Priority, Importance and Sensitivity,
        /// then otherHeaders. Bcc never appears, since Bcc recipients only get RCPT TO. With
        /// generate set to true, new Date and Message-Id values replace the stored ones.
        /// </summary>
        public void uv(bool generate)
        {
            // If otherHeaders starts with CRLF, the text after those two characters is used as the
            // whole header block, and no fields are generated.
            if (WW().StartsWith(RHH.d, StringComparison.Ordinal))
            {
                headersString = RHz.IM(WW(), 2);
                headerList = ParseHeaders(headersString);
                return;
            }

            RCU stringBuilder = new RCU();

            string to = Wg();
            if (to.Length > 0)
            {
                stringBuilder.bO(FormatHeader("To: ", to, true) + RHH.d);
            }

            if (sender.Length > 0)
            {
                stringBuilder.bO(FormatHeader("From: ", sender, true) + RHH.d);
            }


            // The charset header is added unless otherHeaders already has a Content-Type at a line
            // start. For example, "X-A: content-type: q" finds the match at 6 with no earlier
            // CRLF, and -1+2=1 is not 6, so the header is added. A match at 0 is skipped.
            if (((RHH)this).u.I().Length > 0)
            {
                int ignoreCase = WW().ToLower(CultureInfo.InvariantCulture).IndexOf("content-type:", StringComparison.Ordinal);
                if (ignoreCase == -1 || (ignoreCase > 0 && ((WW().LastIndexOf(RHH.d, ignoreCase, StringComparison.Ordinal) + 2) != ignoreCase)))
                {
                    stringBuilder.bO(FormatHeader("Content-Type: ", "text/plain; charset=" + ((RHH)this).u.I(), false) + RHH.d);
                }
            }

            if (subject.Length > 0)
            {
                stringBuilder.bO(FormatHeader("Subject: ", subject, true) + RHH.d);
            }

            if (replyTo.Length > 0)
            {
                stringBuilder.bO(FormatHeader("Reply-To: ", replyTo, true) + RHH.d);
            }

            // When date is "*", a generate pass makes a fresh date; otherwise the stored one is
            // reused, if any. Any other value is used as given.
            string dateString = "";
            if (date.Equals("*"))
            {
                if (generate)
                {
                    generatedDate = iGj.X();
                }

                if (generatedDate.Length > 0)
                {
                    dateString = generatedDate;
                }
            }
            else
            {
                dateString = date;
            }

            if (dateString.Length > 0)
            {
                stringBuilder.bO(FormatHeader("Date: ", dateString, false) + RHH.d);
            }

            string messageIdContent = "";
            if (messageId.Equals("*"))
            {
                if (generate)
                {
                    generatedMessageId = CreateMessageId();
                }

                if (generatedMessageId.Length > 0)
                {
                    messageIdContent = generatedMessageId;
                }
            }
            else
            {
                messageIdContent = messageId;
            }

            if (messageIdContent.Length > 0)
            {
                stringBuilder.bO(FormatHeader("Message-Id: ", messageIdContent, false) + RHH.d);
            }

            string cc = Wq();
            if (cc.Length > 0)
            {
                stringBuilder.bO(FormatHeader("Cc: ", cc, true) + RHH.d);
            }

            if (returnReceiptTo.Length > 0)
            {
                stringBuilder.bO("Return-Receipt-To: " + returnReceiptTo + RHH.d);
            }

            if (dispositionNotificationTo.Length > 0)
            {
                stringBuilder.bO("Disposition-Notification-To: " + dispositionNotificationTo + RHH.d);
            }

            // For priority, importance and sensitivity, the values 1 to 3 pick the header text. 0
            // and every other value add no header.
            switch (priority)
            {
                case 1:
                    stringBuilder.bO("Priority: Normal\r\n");
                    break;
                case 2:
                    stringBuilder.bO("Priority: Urgent\r\n");
                    break;
                case 3:
                    stringBuilder.bO("Priority: Non-Urgent\r\n");
                    break;
            }

            switch (importance)
            {
                case 1:
                    stringBuilder.bO("Importance: High\r\n");
                    break;
                case 2:
                    stringBuilder.bO("Importance: Normal\r\n");
                    break;
                case 3:
                    stringBuilder.bO("Importance: Low\r\n");
                    break;
            }

            switch (sensitivity)
            {
                case 1:
                    stringBuilder.bO("Sensitivity: Personal\r\n");
                    break;
                case 2:
                    stringBuilder.bO("Sensitivity: Private\r\n");
                    break;
                case 3:
                    stringBuilder.bO("Sensitivity: Company-Confidential\r\n");
                    break;
            }

            // The extra headers go last and unchanged, so they must carry their own CRLF endings.
            if (WW().Length > 0)
            {
                stringBuilder.bO(WW());
            }

            headersString = stringBuilder.p();
            headerList = ParseHeaders(headersString);
        }


        /// <summary>
        /// Runs one SMTP mail transaction on the connection or on queueStream. The steps are
        /// optional RSET, the FROM command, RCPT TO for each recipient, DATA, then the header
        /// block, a blank line, the body sources and the dot terminator.
        /// </summary>
        private void SendMail(string mailCommand)
        {
            if (sender.Length == 0)
            {
                throw new RBi(G, "Please specify a sender (From).");
            }

            bool flag = false;
            // At least one To recipient (type 0) is required unless allowEmptyTo is set. Cc or Bcc
            // alone raise dxo.
            for (int i = 0; i < recipients.T(); i++)
            {
                if (ut(i).g() == 0)
                {
                    flag = true;
                    break;
                }
            }

            if (!flag && !allowEmptyTo)
            {

                throw new RBi(dxo, "Please specify a recepient (To).");

            }

            // RSET is sent only on a live connection, so queued files do not store it.
            // SendQueuedFile sends its own RSET when they are replayed.
            if (queueStream == null && sendRset)
            {
                o("RSET");
            }

            // The envelope sender is returnPath when it is set, otherwise sender, reduced to the
            // bare address by ExtractAddress.
            M(mailCommand + " FROM:<" + ExtractAddress((returnPath.Length > 0) ? returnPath : sender) + ">", queueStream);
            for (int i = 0; i < recipients.T(); i++)
            {
                ixP recipient = ut(i);
                // Recipients whose h() is empty are skipped without sending RCPT TO.
                if (recipient.h().Length == 0)
                {
                    continue;
                }

                try
                {
                    string options = recipient.U().Length > 0 ? " " + recipient.U() : "";

                    M("RCPT TO:<" + recipient.h() + ">" + options, queueStream);
                }
                catch (RBi ex)
                {
                    // A rejected recipient is passed to GP and the loop goes on when the stop flag
                    // for its type is off. Otherwise the error ends the send before DATA.
                    if ((recipient.g() == 0 && !stopOnToErrors) || (recipient.g() == 1 && !stopOnCcErrors) || (recipient.g() == 2 && !stopOnBccErrors))
                    {
                        GP(ex);
                    }
                    else
                    {
                        throw ex;
                    }
                }
            }

            M("DATA", queueStream);
            // The header block is followed by an extra CRLF, which forms the blank line that
            // separates headers from the body.
            D(g() + RHH.d, queueStream);

            byte[] body = YY();
            long streamLength = base.s();

            long total = streamLength + body.Length;
            // dcv is streamed only when base.s() is 0 and dcv's stream is readable. The data
            // section is written when the total byte count is above 0 or dcv can be read.
            bool hasStream = streamLength == 0L && dcv != null && dcv.A != null && dcv.A.CanRead;

            if (total != 0L || hasStream)
            {
                // The total size is stored in dda[0] for progress reporting, and the count is
                // reset before the CE event.
                dda[0].n = total;
                dcz = 0L;
                CE(0);

                RBV buffer = new RBV().I(body);
                o(RBs.yU(buffer).h(), 2, queueStream);

                if (streamLength != 0L)
                {
                    h(base.y, 2, 1, false, queueStream);
                }

                if (hasStream)
                {
                    try
                    {
                        e(dcv, 2, 1, false, queueStream);
                    }
                    catch (Exception)
                    { }
                }

                Cr(0);
            }

            // The CRLF followed by the "." line ends the data. M then checks the server's reply,
            // or writes the dot to the queue stream.
            D(RHH.d, queueStream);
            M(".", queueStream);
        }


        /// <summary>
        /// uv(true) runs first, so each send gets a fresh automatic Date and Message-Id. Action
        /// codes other than 3, 7, 8 and 9 build the headers and send nothing.
        /// </summary>
        private void Send(int action)
        {
            uv(true);

            switch (action)
            {
                case 3:
                    SendMail("MAIL");
                    return;
                case 7:
                    SendMail("SAML");
                    return;
                case 8:
                    SendMail("SOML");
                    return;
                case 9:
                    SendMail("SEND");
                    return;
            }
        }


        private void Expand()
        {
            o(((RHH)this).u.n("EXPN ", Wg(), maxHeaderLength));
        }


        /// <summary>
        /// After VRFY, the recipient list is replaced by one entry built from dcu, the last reply
        /// line.
        /// </summary>
        private void Verify()
        {
            o(((RHH)this).u.n("VRFY ", Wg(), maxHeaderLength));
            recipients.Clear();
            recipients.Add(new ixP("", dcu, "", 0));
        }


        /// <summary>
        /// Clears only the per-message content and recipients. Credentials, hello name, flags and
        /// header length are kept, so the next message can be set up on the same settings.
        /// </summary>
        protected internal virtual void WN()
        {
            sender = "";
            replyTo = "";
            subject = "";
            otherHeaders = "";
            messageText = "";
            base.y = "";
            dispositionNotificationTo = "";
            returnReceiptTo = "";
            returnPath = "";
            generatedDate = "";
            generatedMessageId = "";
            date = "*";
            messageId = "*";
            sensitivity = 0;
            importance = 0;
            priority = 0;
            recipients.Clear();
        }


        internal override void Wl()
        {
            Hc = 3;
        }


        /// <summary>
        /// Opens the session if not already connected. It reads the first server reply, sends the
        /// hello, and upgrades to STARTTLS when required. It then authenticates according to
        /// base.Q, and on any RBi it disconnects before rethrowing.
        /// </summary>
        private void Connect()
        {
            if (Ay())
            {
                return;
            }

            // An empty hello falls back to the name from RBR.c().
            string helloName = hello;
            if (hello.Length == 0)
            {
                helloName = RBR.c();
            }

            WA(2, "Connecting to mail server.");
            WG();


            bool flag = false;
            try
            {
                switch (sx())
                {
                    case 0:
                        // When sx() is 0 and the port is dya or dyb, control jumps to the STARTTLS
                        // branch; other ports call sP() first.
                        if (Be() == dya || Be() == dyb)
                        {
                            goto case 2;
                        }
                        else
                        {
                            sP();
                            break;
                        }
                    // In the STARTTLS branch, the first reply is read and hello and STARTTLS are
                    // sent before sP(). flag then stops the code below from reading the first
                    // reply a second time. The hello is repeated after sP().
                    case 2:
                        o(null);
                        flag = true;
                        SayHello(helloName);
                        o("STARTTLS");
                        sP();
                        break;
                    case 1:
                        sP();
                        break;
                    case 3:
                        break;
                }

                if (!flag)
                {
                    o(null);
                }
                SayHello(helloName);

                ixQ loginEncoder = new ixQ(null, ((RHH)this).r);
                loginEncoder.c(1);
                loginEncoder.vW(false);

                switch (base.Q)
                {
                    case dxw:
                        // LOGIN is attempted only when both user and password are non-empty. Each
                        // one is passed through loginEncoder and sent as its own line after the
                        // server's 334 reply.
                        if (user.Length > 0 && password.Length > 0)
                        {
                            o("AUTH LOGIN");
                            loginEncoder.B(RHz.Hf(user));
                            loginEncoder.ve(2);
                            o(RHz.HD(loginEncoder.z()));

                            loginEncoder.B(RHz.Hf(password));
                            loginEncoder.ve(2);
                            o(RHz.HD(loginEncoder.z()));
                        }
                        break;
                    case P:
                        {
                            o("AUTH CRAM-MD5");

                            // The challenge is the text after the first space of the 334 reply,
                            // for example the part after "334 ". v computes the response from it
                            // using user and password.
                            string challenge = RHz.IM(dcu, dcu.IndexOf(" ", StringComparison.Ordinal) + 1);
                            string response = RHz.HD(v(RHz.Hf(challenge), user, password));
                            o(response);
                            break;
                        }
                    case dxx:
                        // NTLM takes two rounds. The second response is built from the server's
                        // reply text starting at its first space.
                        o("AUTH NTLM " + v("NTLM", user, password, Bu(), ""));
                        o(v("NTLM", user, password, Bu(), RHz.IM(dcu, dcu.IndexOf(" ", StringComparison.Ordinal))));
                        break;
                    case dxz:
                        {
                            // Without a service principal from WH(), "SMTP/" plus the host from
                            // Bu() is used.
                            string servicePrincipal = WH();
                            if (servicePrincipal == null || servicePrincipal.Length == 0)
                            {
                                servicePrincipal = "SMTP/" + Bu();
                            }
                            o("AUTH GSSAPI " + v("Kerberos", user, password, servicePrincipal, ""));
                            o(q(RHz.IM(dcu, dcu.IndexOf(" ", StringComparison.Ordinal) + 1), user));

                            break;
                        }
                    case t:
                        {

                            ifO xoauth = new ifO();
                            xoauth.L(1);
                            o("AUTH XOAUTH2 " + xoauth.Ed(user, password, authorizationIdentity));
                            // A 334 reply to AUTH XOAUTH2 is treated as a rejection. Its text is
                            // decoded for the error message, an empty line is sent with
                            // SendRawLine to close the exchange, and error f is thrown.
                            if (dcu.StartsWith("334 ", StringComparison.Ordinal))
                            {
                                string errorText = RHz.IM(dcu, 4);
                                errorText = errorText.Trim();
                                errorText = RHz.HD(RHz.v(errorText));

                                SendRawLine(RHH.d);

                                throw new RBi(f, "SMTP protocol error.  Invalid SASL XOAUTH2 credentials. " + errorText + ".");

                            }
                            break;
                        }
                    case dxy:
                        {
                            ifP plain = new ifP();
                            plain.L(1);
                            o("AUTH PLAIN " + plain.Ed(user, password, authorizationIdentity));
                            break;
                        }
                    default:
                        break;
                }
            }
            catch (RBi ex)
            {
                Disconnect();

                throw ex;
            }
        }


        /// <summary>
        /// Does nothing when not connected. The QUIT reply and the kH close each have their errors
        /// ignored, so a failing QUIT still leads to kH.
        /// </summary>
        private void Disconnect()
        {
            if (Ay())
            {
                try
                {
                    WA(2, "Forcing disconnection from SMTP server.");
                    o("QUIT");
                }
                catch (Exception)
                { }

                try
                {
                    kH(false);
                }
                catch (Exception)
                { }
            }
        }


        internal override void tE()
        {
            base.tE();
        }


        public virtual bool WY()
        {
            return currentAction == 0;
        }


        /// <summary>
        /// Runs one action. A value of 0 only calls tk(). Any other value first checks under the
        /// lock that no action is running, else it throws dxp. Afterwards the finally disconnects
        /// one-shot actions, rethrows an error stored in lan, and resets currentAction.
        /// </summary>
        protected internal void ue(int action)
        {
            if (action == 0)
            {
                tk();
                return;
            }

            lock (((RHH)this).r)
            {
                if (currentAction != 0)
                {
                    throw new RBi(dxp, "Busy performing current action.");

                }

                tE();
                currentAction = action;
            }

            // If a session was open already, or this action is the connect itself, the finally
            // leaves the connection open. Otherwise, for example a VRFY on a closed session, it
            // connects, runs, then disconnects.
            bool performingConnect = Ay() || action == I;
            try
            {
                switch (action)
                {
                    case b:
                    case k:
                    case 8:
                    case 9:
                        // A send action connects only when not queueing. Once queueStream is set,
                        // the whole transaction is written to the stream.
                        if (queueStream == null)
                        {
                            Connect();
                        }

                        Send(action);
                        return;
                    case I:
                        Connect();
                        return;
                    case U:
                        Disconnect();
                        return;
                    case dxs:
                        WN();
                        return;
                    case L:
                        Connect();
                        Expand();
                        return;
                    case dxt:
                        Connect();
                        Verify();
                        return;
                    case N:
                        Connect();
                        if (command.Length > 0)
                        {
                            o(command);
                        }
                        return;
                    default:
                        return;
                }
            }
            finally
            {
                // lan is read before Disconnect, which could report further errors. A stored error
                // with code 201 also calls kH(false) before it is rethrown, and then c() is not
                // reached.
                RBi error = lan;
                if (!performingConnect)
                {
                    Disconnect();
                }
                lock (((RHH)this).r)
                {
                    try
                    {
                        if (error != null)
                        {
                            if (error.U() == 201)
                            {
                                kH(false);
                            }
                            throw error;
                        }
                    }
                    finally
                    {
                        currentAction = 0;
                    }
                }
                c();
            }
        }


        public virtual int Wt()
        {
            return currentAction;
        }


        public ixP ut(int index)
        {
            uF(index);
            return (ixP)recipients.v(index);
        }


        /// <summary>
        /// An index outside 0 to count-1 raises error 202. A null slot is filled with a new ixP, so
        /// ut never returns null.
        /// </summary>
        internal void uF(int index)
        {
            if (index < 0 || index >= recipients.T())
            {
                throw new RBi(202, "Invalid MessageRecipientIndex");
            }
            if (recipients.v(index) == null)
            {
                recipients.Y(new ixP(), index);
            }
        }


        public RCi WX()
        {
            return recipients;
        }


        public void uQ(string value)
        {
            user = (value != null) ? value : "";
        }


        public string WD()
        {
            return user;
        }


        public void ul(string value)
        {
            password = (value != null) ? value : "";
        }


        public string Ws()
        {
            return password;
        }


        public string WT()
        {
            return Bu();
        }


        public void uw(string value)
        {
            try
            {
                ku(value);
            }
            catch (RBi e)
            {

                throw e;
            }
        }


        public int Wv()
        {
            return Be();
        }


        public void uc(int value)
        {
            hK(value);
        }


        public string Wp()
        {
            return sender;
        }


        public void uS(string value)
        {
            sender = (string)((value != null) ? value : "");
        }


        /// <summary>
        /// Passes the To list to iNO.c with type 0. uD and uA do the same with 1 for Cc and 2 for
        /// Bcc, and Wg, Wq and Wh read back one type each.
        /// </summary>
        public void uP(string value)
        {
            iNO.c(recipients, (string)((value != null) ? value : ""), 0);
        }


        public string Wg()
        {
            return iNO.a(recipients, 0);
        }


        public void uD(string value)
        {
            iNO.c(recipients, (string)((value != null) ? value : ""), 1);
        }


        public string Wq()
        {
            return iNO.a(recipients, 1);
        }


        public void uA(string value)
        {
            iNO.c(recipients, (string)((value != null) ? value : ""), 2);
        }


        public string Wh()
        {
            return iNO.a(recipients, 2);
        }


        public string We()
        {
            return returnPath;
        }


        public void uR(string value)
        {
            returnPath = RHz.L(value);
        }


        public string WM()
        {
            return replyTo;
        }


        public void ub(string value)
        {
            replyTo = (string)((value != null) ? value : "");
        }


        /// <summary>
        /// While date is "*", this returns the last generated date once one exists, and "*" before
        /// that.
        /// </summary>
        public string Wz()
        {
            if (date.Equals("*") && generatedDate.Length > 0)
            {
                return generatedDate;
            }
            else
            {
                return date;
            }
        }
        public void ui(string value)
        {
            date = value;
        }


        public string YA()
        {
            return subject;
        }


        public void uH(string value)
        {
            subject = (string)((value != null) ? value : "");
        }


        public virtual string WW()
        {
            return otherHeaders;
        }


        public void uo(string value)
        {
            uk(value);
        }


        protected internal string YW()
        {
            return otherHeaders;
        }


        protected internal void uk(string value)
        {
            otherHeaders = iVf.T(value);
        }


        /// <summary>
        /// The body is encoded lazily with u.c after PN sets messageBytes to null. An RBi during
        /// encoding leaves RHH.kzw as the body.
        /// </summary>
        public byte[] YY()
        {
            if (messageBytes == null)
            {
                try
                {
                    messageBytes = ((RHH)this).u.c(messageText);
                }
                catch (RBi)
                {

                    messageBytes = RHH.kzw;
                }
            }

            return messageBytes;
        }


        public void ux(byte[] value)
        {
            messageBytes = value;
        }


        /// <summary>
        /// Bytes are decoded with the charset from u.I(), falling back to RHz.HD when that throws.
        /// Without bytes, the plain messageText is returned.
        /// </summary>
        public virtual string Wy()
        {
            string text;

            if (messageBytes != null)
            {
                try
                {
                    text = RHz.IN(messageBytes, ((RHH)this).u.I());
                }
                catch (RBi)
                {
                    text = RHz.HD(messageBytes);
                }
            }
            else
            {
                return messageText;
            }
            return text;
        }


        public virtual void PN(string value)
        {
            messageText = (string)((value != null) ? value : "");
            messageBytes = null;
        }


        public string YX()
        {
            return hello;
        }


        public void uG(string value)
        {
            hello = (string)((value != null) ? value : "");
        }


        public bool YD()
        {
            return allowEmptyTo;
        }


        public void uM(bool value)
        {
            allowEmptyTo = value;
        }


        public int Ys()
        {
            return maxHeaderLength;
        }


        public void uJ(int value)
        {
            maxHeaderLength = (value > 0) ? value : 0;
        }


        /// <summary>
        /// Storing the command also runs it at once through action N. An empty command still
        /// connects but sends nothing.
        /// </summary>
        public void uy(string value)
        {
            command = (value != null) ? value : "";
            ue(N);
        }


        public bool YC()
        {
            return useEhlo;
        }


        public void uz(bool value)
        {
            useEhlo = value;
        }


        /// <summary>
        /// Closes any previous queue stream before opening the file, under the lock ue uses. An
        /// IOException becomes RBi 303.
        /// </summary>
        private void OpenQueueFile(string path)
        {
            lock (((RHH)this).r)
            {
                try
                {
                    CloseQueueStream();
                    queueStream = new RCB(path);
                }
                catch (IOException e)
                {
                    throw new RBi(303, e.Message);
                }
            }
        }


        /// <summary>
        /// queueStream is set to null in the finally whether tG succeeds or throws, and an
        /// IOException is ignored.
        /// </summary>
        private void CloseQueueStream()
        {
            lock (((RHH)this).r)
            {
                if (queueStream != null)
                {
                    try
                    {
                        queueStream.tG();
                        return;
                    }
                    catch (IOException)
                    {
                        return;
                    }
                    finally
                    {
                        queueStream = null;
                    }
                }
            }
            return;
        }


        public void Ne(int value)
        {
            priority = value;
        }


        public int YT()
        {
            return priority;
        }


        public void Nw(int value)
        {
            sensitivity = value;
        }


        public int Yu()
        {
            return sensitivity;
        }


        public string Yb()
        {
            return returnReceiptTo;
        }


        public void Nc(string value)
        {
            returnReceiptTo = RHz.L(value);
        }


        public int YO()
        {
            return importance;
        }


        public void ND(int value)
        {
            importance = value;
        }


        public string Yv()
        {
            if (messageId.Equals("*") && generatedMessageId.Length > 0)
            {
                return generatedMessageId;
            }

            return messageId;
        }


        /// <summary>
        /// Strips every leading '&lt;' and trailing '&gt;' before rebuilding the value. For
        /// example, "&lt;&lt;id&gt;&gt;" becomes "id", which iGY.X combines with the current
        /// sender, so sender should be set first. Empty, null and "*" are stored unchanged, and "*"
        /// means automatic.
        /// </summary>
        public void NR(string value)
        {
            if (value != null && value.Length > 0 && !value.Equals("*"))
            {
                int num = 0;
                int num2 = value.Length;
                while (num < value.Length && value[num] == '<')
                {
                    num++;
                }

                while (num2 > num && value[num2 - 1] == '>')
                {
                    num2--;
                }

                value = RHz.Nv(value, num, num2);
                value = "<" + iGY.X(value, sender) + ">";
            }
            messageId = value;
        }


        public string Yp()
        {
            return dispositionNotificationTo;
        }


        public void No(string value)
        {
            dispositionNotificationTo = RHz.L(value);
        }


        /// <summary>
        /// Only text, code and description go to the owner; data is not passed on.
        /// </summary>
        public override void yH(string text, int code, string description, string data)
        {
            if (events != null)
            {
                events.rd(text, code, description);
            }
        }


        /// <summary>
        /// Code 0 reports "Connected." through WA; any other code goes to GP as error A.
        /// </summary>
        public override void mj(int code, string description)
        {
            if (code == 0)
            {
                WA(2, "Connected.");
                return;
            }

            GP(new RBi(A, "Error communicating with server."));
        }


        public override void mZ(int code, string description)
        {
            if (code == 0)
            {
                WA(2, "Disconnected.");
                return;
            }

            GP(new RBi(A, "Error communicating with server."));
        }


        public override void CE(int direction)
        {
            if (events != null)
            {
                events.rV(direction);
            }
        }


        /// <summary>
        /// The buffer is kept in dza for the TransferText property, and dda[direction] turns the
        /// byte count into the value passed on.
        /// </summary>
        public override void El(int direction, long bytesTransferred, byte[] text)
        {
            dza = text;
            if (events != null)
            {
                events.rS(direction, bytesTransferred, dda[direction].T(bytesTransferred));
            }
        }


        public override void Cr(int direction)
        {
            if (events != null)
            {
                events.rm(direction);
            }
        }


        public override void FG(int code, string description)
        {
            if (events != null)
            {
                events.dC(code, description);
            }
        }


        public override void WA(int direction, string message)
        {
            if (events != null)
            {
                events.dF(direction, message);
            }
        }


        public virtual void NM(string line)
        {
            if (events != null)
            {
                events.rG(line);
            }
        }


        protected internal static byte[] dxq = RHz.Ho("220");
        protected internal static byte[] l = RHz.Ho("250");
        protected internal static byte[] K = RHz.Ho("");

    }


    /// <summary>
    /// Accepts only names that end in ".queued", compared with case sensitivity, and ignores the
    /// directory.
    /// </summary>
    internal sealed class ifD : RBC
    {
        public bool Gk(RBz dir, string name)
        {
            return name.EndsWith(".queued", System.StringComparison.Ordinal); 
        }
    }


    /// <summary>
    /// Holds a name, an extra string and a value stored in an RBV set to UTF-8. Text and byte
    /// setters both write into that one buffer.
    /// </summary>
    internal sealed class ifA : RBk
    {
        private string name = null;
        private string extra = null;
        private RBV value = new RBV();

        public string T()
        {
            return name;
        }


        public string J()
        {
            return value.q();
        }


        /// <summary>
        /// The second argument of value.f is an end position, so offset 2 and length 3 read
        /// positions 2 up to 5.
        /// </summary>
        public byte[] U(int offset, int length)
        {
            return value.f(offset, offset + length);
        }


        public int M()
        {
            return value.T();
        }


        public string Y()
        {
            return extra;
        }


        public void f(string newName)
        {
            name = newName;
        }


        public void X(string text)
        {
            value.c(text);
        }


        public void c(byte[] data)
        {
            value.I(data);
        }


        public void o(string newExtra)
        {
            extra = newExtra;
        }


        public ifA() : this("", "", "")
        {

        }


        public ifA(string newName, string text) : this(newName, text, "")
        {

        }


        public ifA(string newName, string text, string newExtra)
        {
            name = newName;
            value.B("UTF-8");
            value.c(text);
            extra = newExtra;
        }


        /// <summary>
        /// This constructor leaves extra as null, unlike the string constructors, which set it to
        /// "" by default.
        /// </summary>
        public ifA(string newName, byte[] data, int count)
        {
            name = newName;
            value.B("UTF-8");
            value.M(data, count);
        }


        /// <summary>
        /// MemberwiseClone alone would share the RBV. The copy gets a new buffer filled with a copy
        /// of the current bytes, so changing one instance does not affect the other.
        /// </summary>
        public override object Clone()
        {
            ifA copy = (ifA)MemberwiseClone();
            copy.value = new RBV();
            copy.value.B("UTF-8");
            copy.value.I(value.f(0, value.T()));
            return copy;
        }
    }
}
