/*
 * Runs the server side of one SSH connection: it finishes the handshake, answers the client's key
 * exchange, authenticates the user, opens channels and answers global requests, handing most
 * decisions and events to the owning Rej object with the connection id kgc as the key. Qr sets the
 * order: kH(true), the base handshake, AuthenticateClient under the lock on r, then tr. While MP
 * is not 4, xH sends every packet to HandleKeyExchange, whose handlers a, p and s move MP from 1
 * to 2 to 3 and build the reply from the values stored by xi, xS and xm. The owner returns its
 * decisions through one-element array out-parameters, and a banner it sets during a check is sent
 * to the client before the result.
 */
using System;

namespace talvoria
{
    /// <summary>
    /// One instance per accepted socket; Clone always throws, so a connection can't be copied
    /// through ICloneable.
    /// </summary>
    internal class ReA : ReO, ICloneable
    {
        /// <summary>
        /// Set only when the constructor's parent is a Rej; the callbacks near the end of the class
        /// forward to it with kgc as the connection key.
        /// </summary>
        private Rej owner;

        /// <summary>
        /// The connection id from the constructor: it prefixes every channel name as "kgc.N" and is
        /// the first argument of every owner callback.
        /// </summary>
        protected internal string kgc;
        public const int kgd = 0;
        public const int j = 1;
        public const int t = 2;
        /// <summary>
        /// Stored by X(int) and read by B; no other code in this class uses it.
        /// </summary>
        private int clientHandle;
        // Number of Authentication Attempts.
        private int maxAuthAttempts = 3;
        private string customText = "";
        /// <summary>
        /// Comma-separated method list; AuthenticateClient copies it into methods[0] for each
        /// request, the owner may replace that copy, and the copy serves both as the allow-list and
        /// as the list sent in a failure reply.
        /// </summary>
        private string authMethods = "";
        /// <summary>
        /// Cleared before each owner check; if the owner sets it through c(string) during the
        /// check, CheckAuthentication sends it as a banner and clears it again.
        /// </summary>
        private string userAuthBanner = "";
        /// <summary>
        /// Per-connection prompts filled by h; while it is empty, c() falls back to the owner's
        /// list.
        /// </summary>
        private RCi keyboardPrompts = new RCi();

        /// <summary>
        /// The base class takes the socket; the id is kept in kgc before J(false) is called.
        /// </summary>
        internal ReA(object parent, System.Net.Sockets.Socket socket, string connectionId)
            : base(parent, socket, connectionId)
        {
            if (parent is Rej)
            {
                owner = (Rej)parent;
            }

            kgc = connectionId;
            J(false);
        }

        public string L()
        {
            return kgc;
        }

        public string s()
        {
            return AA();
        }

        public int B()
        {
            return clientHandle;
        }

        public void X(int value)
        {
            clientHandle = value;
        }

        public string T()
        {
            return authMethods;
        }

        public void I(string value)
        {
            authMethods = value;
        }

        public override string WH()
        {
            return customText;
        }

        public void M(string value)
        {
            customText = value;
        }

        public string n()
        {
            return userAuthBanner;
        }

        public void c(string value)
        {
            userAuthBanner = value;
        }

        public int R()
        { // Number of Authentication Attempts.
            return maxAuthAttempts;
        }

        public void R(int value)
        { // Number of Authentication Attempts.
            maxAuthAttempts = value;
        }

        public override bool Wi()
        {
            return owner.Wi();
        }

        /// <summary>
        /// Rejects only negative values with RBi code 202; zero passes through to the base setter.
        /// </summary>
        public override void kO(int timeout)
        {
            if (timeout < 0)
            {
                throw new RBi(202, "Timeout must be a positive value.");
            }

            base.kO(timeout);
        }

        /// <summary>
        /// Any exception from the handshake, authentication or tr is logged through HW and not
        /// rethrown; L(false, false) then runs, and an RBi from it is swallowed while other
        /// exception types still propagate.
        /// </summary>
        protected internal override void Qr()
        {
            try
            {
                kH(true);
                base.Qr();

                // The whole authentication exchange holds the lock on r, so Ol's chunked sends,
                // which take the same lock, wait until it ends.
                lock (((RHH)this).r)
                {
                    AuthenticateClient();
                }

                tr();
            }
            catch (Exception ex)
            {
                string message = "SSH handshake failed: " + RBi.U(ex);
                HW(message);

                try
                {
                    L(false, false);
                }
                catch (RBi)
                {
                }
            }
        }

        /// <summary>
        /// The isV overloads and the byte[] overloads fill different fields: s stores the client's
        /// value through xm (kbt as a number, or kcu as raw bytes on the elliptic-curve path),
        /// while xi stores the server's own elliptic-curve public key through xS into kct, which s
        /// writes into the reply.
        /// </summary>
        public override void xS(isV value)
        {
            kbu = value;
        }

        public override void xm(isV value)
        {
            kbt = value;
        }

        public override void xS(byte[] value)
        {
            kct = value;
        }

        public override void xm(byte[] value)
        {
            kcu = value;
        }

        // Compute the shared secret K.
        private void ComputeSharedSecret()
        {
            if (ReQ.T(E))
            {
                byte[] secret = null;
                YY peerKey = new YY(kcs.vt, kcu);

                try
                {
                    secret = Yx.iu(kcs, peerKey);
                }
                catch (Exception ex)
                {
                    FG(1038, RBi.U(ex));
                }

                // The secret bytes are wrapped as an isV with sign 1, the same form kbs has on the
                // other two routes.
                kbs = new isV(1, secret);
                return;
            }

            try
            {
                kbs = new isV(1, isU.v(kbt, kbu, kbr, kbp, kbq));
            }
            catch (Exception ex)
            {
                throw new RBi(1038, "Diffie Hellman failed. " + ex.Message);
            }
        }

        /// <summary>
        /// Picks one of three ways to fill the shared secret kbs: the ComputeSharedSecret helper
        /// when RHH.lak is set, an inline copy of its elliptic-curve step when E names such a
        /// method, or kbt.R(kbr, kbp) for classic Diffie-Hellman.
        /// </summary>
        public override void QS()
        {
            if (RHH.lak)
            {
                ComputeSharedSecret();
            }
            else if (ReQ.T(E))
            {
                byte[] secret = null;
                YY peerKey = new YY(kcs.vt, kcu);

                try
                {
                    secret = Yx.iu(kcs, peerKey);
                }
                catch (Exception ex)
                {
                    FG(1038, RBi.U(ex));
                }

                kbs = new isV(1, secret);
            }
            else
            {
                kbs = kbt.R(kbr, kbp);
            }
        }

        public override void xG(string value)
        {
            kcb = value;
        }

        public override void xV(string value)
        {
            kca = value;
        }

        public override string Qd()
        {
            return kca;
        }

        public override void xu(byte[] value)
        {
            kcd = value;
        }

        public override void xx(byte[] value)
        {
            kcc = value;
        }

        /// <summary>
        /// The owner's text, sent as the second string of every keyboard-interactive prompt request
        /// in AuthenticateClient.
        /// </summary>
        public string M()
        {
            return owner.kP();
        }

        /// <summary>
        /// AuthenticateClient calls this anew for every round, so a prompt list changed by the
        /// owner during a check is picked up in the next round.
        /// </summary>
        public RCi c()
        {
            if (keyboardPrompts != null && keyboardPrompts.T() > 0)
            {
                return keyboardPrompts;
            }

            return owner.kd();
        }

        /// <summary>
        /// Returns a prompt string that encodes the keyboard-interactive prompts (e.g. "Username:,echo=true;Password:,echo=false")
        /// </summary>
        public string K()
        {
            if ((keyboardPrompts == null) && (keyboardPrompts.T() == 0))
            {
                return "";
            }

            RBx strBuf = new RBx();

            for (int i = 0; i < keyboardPrompts.T(); i++)
            {
                if (i > 0)
                {
                    strBuf.w(';');
                }

                RUm prom = (RUm)keyboardPrompts.s(i);
                string s = prom.q();

                for (int j = 0; j < s.Length; j++)
                {
                    char ch = s[j];
                    // These three characters act as separators in the encoded form, so each one
                    // inside a prompt gets a leading backslash.
                    if ((ch == '\\') || (ch == ',') || (ch == ';'))
                    {
                        strBuf.w('\\');
                    }

                    strBuf.w(ch);
                }

                // This comma is never escaped, which is how h knows where the prompt ends and the
                // flag begins.
                strBuf.f(",echo=" + ((prom.v()) ? "true" : "false"));
            }

            return strBuf.f();
        }

        /// <summary>
        /// Sets the keyboard-interactive prompts from a string that encodes the prompts and echo flags (e.g. "Username:,echo=true;Password:,echo=false")
        /// </summary>
        public void h(string encoded)
        {
            // Cleared first, so input that is empty or fails a check leaves the list empty or
            // partly filled, and an empty list makes c() fall back to the owner's prompts.
            keyboardPrompts.Clear();

            if (RHz.Lx(encoded))
            {
                return;
            }

            // Leading and trailing spaces are trimmed, so input made only of spaces also returns
            // with the list empty.
            encoded = encoded.Trim();

            if (encoded.Length == 0)
            {
                return;
            }

            RBx promptBuf = new RBx();
            RBx flagsBuf = new RBx();

            // Moment where we are in scanning the string:
            // 0 - reading prompt.
            // 1 - reading flags.
            int state = 0;

            for (int i = 0; i < encoded.Length; i++)
            {
                char ch = encoded[i];

                switch (state)
                {
                    case 0: // reading prompt.
                        // A backslash takes the next character literally; a lone backslash at the
                        // very end fails the length check and is kept as an ordinary character.
                        if ((ch == '\\') && (i < encoded.Length - 1))
                        {
                            i++;
                            promptBuf.w(encoded[i]);
                            break;
                        }

                        // Only an unescaped comma moves the scanner on to the flag name.
                        if (ch == ',')
                        {
                            state = 1;
                            break;
                        }

                        promptBuf.w(ch);
                        break;
                    case 1: // reading flags.
                        // State 1 collects the flag name up to '='; the name must then match
                        // "echo" through v.
                        if (ch != '=')
                        {
                            flagsBuf.w(ch);
                            break;
                        }

                        flagsBuf.s();
                        flagsBuf.ir();

                        if (!flagsBuf.v("echo"))
                        { // unknown flag.
                            // Any other flag name ends parsing here, so later entries are dropped
                            // as well.
                            return;
                        }

                        flagsBuf.w();
                        state = 2;
                        break;
                    case 2:
                        // State 2 collects the flag value up to ';', which ends the entry.
                        if (ch != ';')
                        {
                            flagsBuf.w(ch);
                            break;
                        }

                        flagsBuf.s();
                        flagsBuf.ir();

                        // Only "true" or "false" is accepted as the value; anything else stops
                        // parsing.
                        if (!(flagsBuf.v("true") || flagsBuf.v("false")))
                        {
                            return;
                        }

                        // Echo is true only when the value is "true"; both buffers are then reset
                        // for the next entry.
                        keyboardPrompts.Add(new RUm(promptBuf.f(), (flagsBuf.v("true"))));
                        promptBuf.w();
                        flagsBuf.w();
                        state = 0;
                        break;
                }
            }

            // The last entry has no ';' after it, so it is added here, and only if the scan ended
            // in state 2 with a valid value. Input ending in ",echo" ends in state 1, and that
            // entry is dropped.
            if (flagsBuf.v("true") || flagsBuf.v("false"))
            {
                if (state == 2)
                {
                    keyboardPrompts.Add(new RUm(promptBuf.f(), (flagsBuf.v("true"))));
                }
            }
        }

        /// <summary>
        /// Passes the two lists to ReO.Ym in reverse order, methodsIn first.
        /// </summary>
        protected internal override string Vb(string[] methodsOut, string[] methodsIn)
        {
            return ReO.Ym(methodsIn, methodsOut);
        }

        protected internal override void xi(iTz packet)
        {
            base.xi(packet);

            if (ReQ.T(E))
            {
                try
                {
                    System.Security.Cryptography.AsymmetricAlgorithm ecdh = Yx.jP("ecdh");

                    if (E.Equals("ecdh-sha2-nistp256"))
                    {
                        Yx.ic(ecdh, 0);
                        kbx = Yx.jU("SHA256");
                    }
                    else if (E.Equals("ecdh-sha2-nistp384"))
                    {
                        Yx.ic(ecdh, 1);
                        kbx = Yx.jU("SHA384");
                    }
                    else if (E.Equals("ecdh-sha2-nistp521"))
                    {
                        Yx.ic(ecdh, 2);
                        kbx = Yx.jU("SHA512");
                    }
                    else if (E.Equals("curve25519-sha256") || E.Equals("curve25519-sha256@libssh.org"))
                    {
                        Yx.ic(ecdh, 5);
                        kbx = Yx.jU("SHA256");
                    }

                    kcs = (YY)Yx.ir(ecdh, true);
                    // Starts from RHH.kzw, but both branches below replace it.
                    byte[] publicKey = RHH.kzw;

                    // Curve25519 keys are taken as raw bytes from kcs.H, while the NIST curves are
                    // encoded through kcs.g(false).
                    if (E.Equals("curve25519-sha256") || E.Equals("curve25519-sha256@libssh.org"))
                    {
                        publicKey = kcs.H;
                    }
                    else
                    {
                        publicKey = kcs.g(false);
                    }

                    xS(publicKey);
                }
                catch (Exception ex)
                {
                    // kH(false) is called before the error is rethrown as RBi 1038.
                    kH(false);
                    throw new RBi(1038, RBi.U(ex));
                }
            }
            else if (!ReQ.U(E))
            {
                @as();
            }
        }

        /// <summary>
        /// Handles a group-exchange size request and answers with the chosen prime and generator.
        /// The first table entry in ReQ.kic that is at least the preferred size MI picks the group.
        /// If no entry reaches it, a preferred size below Ma picks the first group and any other
        /// picks the last. The matching hex prime from ReQ.kid becomes kbp and the generator is 2.
        /// </summary>
        protected internal void a(iTz packet, bool oldRequest)
        {
            kbw = oldRequest;

            // The old form of the request carries only the preferred size, so the minimum comes
            // from Ma and the maximum is fixed at 8192; the new form is read as minimum, preferred
            // and maximum, in the same order as the log text "MN<MI<Mk".
            MN = (oldRequest) ? Ma : packet.a();
            MI = packet.a();
            Mk = (oldRequest) ? 8192 : packet.a();

            int groupIndex = -1;
            HW("Received Diffie-Hellman group exchange request (" + MN + "<" + MI + "<" + Mk + ").");

            for (int i = 0; i < ReQ.kic.Length; i++)
            {
                if (ReQ.kic[i] >= MI)
                {
                    groupIndex = i;
                    break;
                }
            }

            if (groupIndex < 0)
            {
                if (MI < Ma)
                {
                    groupIndex = 0;
                }
                else
                {
                    groupIndex = ReQ.kic.Length - 1;
                }
            }

            kbp = new isV(ReQ.kid[groupIndex], 16);
            kbq = new isV("2", 10);
            int primeBits = kbp.AW();

            // p must run before the reply is sent, so that the hash and the bE value match the
            // chosen prime; a 2048-bit prime gives Yx.je(256).
            p(kbp.AW());
            HW("Sending Diffie-Hellman group exchange init message. Server selected safe prime with order of " + primeBits + " bits.");
            iTz buf = ReO.bt(31);
            buf.SQ(kbp.Ah());
            buf.SQ(kbq.Ah());
            X(buf, true);
        }

        /// <summary>
        /// Uses SHA256 when E equals ReQ.H and SHA1 otherwise, then passes bE a value built from
        /// Yx.je(bits / 8). A YV exception becomes RBi 1006 with "Cannot set diffie-hellman
        /// group:"; other exceptions pass through unchanged.
        /// </summary>
        protected internal void p(int bits)
        {
            try
            {
                if (E.Equals(ReQ.H))
                {
                    kbx = Yx.jU("SHA256");
                }
                else
                {
                    kbx = Yx.jU("SHA1");
                }

                bE(new isV(Yx.je(bits / 8)));
            }
            catch (YV ex)
            {
                string message = "Cannot set diffie-hellman group: " + RBi.U(ex);
                throw new RBi(1006, message);
            }
        }

        /// <summary>
        /// Builds and sends the key-exchange reply for both classic and group exchange. The
        /// client's value is stored (raw bytes on the elliptic-curve path, a number otherwise), aP
        /// runs, and the reply carries the host key, the server's public value and what e adds from
        /// aT() and kbc. Failures inside the try become RBi 1000; the steps before it are not
        /// wrapped.
        /// </summary>
        protected internal void s(iTz packet)
        {
            byte[] hostKey = bG(kbc);
            // Code 31 is the reply for plain exchanges; group exchange switches it to 33 below.
            byte replyCode = 31;

            br(hostKey);

            if (ReQ.T(E))
            {
                xm(packet.Jh());
            }
            else
            {
                xm(new isV(1, packet.Jh()));
            }

            aP();

            try
            {
                if (ReQ.U(E))
                {
                    replyCode = 33;
                }

                iTz reply = ReO.bt(replyCode);
                reply.SQ(hostKey);

                if (ReQ.T(E))
                {
                    reply.SQ(kct);
                }
                else
                {
                    // Classic Diffie-Hellman sends the number from aC(), while elliptic-curve
                    // methods send the raw key bytes stored in kct by xi.
                    reply.SQ(aC().Ah());
                }

                e(reply, aT(), kbc);
                HW("Sending Diffie-Hellman key exchange reply.");
                X(reply, true);
                HW("Diffie-Hellman key exchange complete.");
                an();

                // When kbd is false the server sends its new-keys message straight after the reply
                // through Qm.
                if (kbd == false)
                {
                    Qm();
                }
            }
            catch (Exception ex)
            {
                string message = "Diffie-Hellman key exchange failed: " + RBi.U(ex);
                throw new RBi(1000, message);
            }
        }

        protected internal override void QG()
        {
            HW("Received new key packet from client. Setting client keys.");
            I(kch, kcj, kci, kck, kcl, kcn);
        }

        /// <summary>
        /// Sends code 21 first and then installs the outgoing keys, so everything after it, such as
        /// the signature-algorithm list, is sent under the new keys. That list goes out only when
        /// kdx and Af are both true, as packet code 7 with one entry, "server-sig-algs", whose
        /// value is kdw.
        /// </summary>
        protected internal override void Qm()
        {
            HW("Sending new key packet to client. Setting server keys.");
            X(ReO.bt(21), true);
            a(kco, kcq, kcp, base.V, kcr, kcv);

            if (kdx && this.Af)
            {
                if (ty() >= 2)
                {
                    YI(2, "Sending enabled public key signature algorithms.");
                }

                iTz packet = ReO.bt(7);
                packet.SF(1);
                packet.Sw("server-sig-algs");
                packet.Sw(kdw);
                X(packet, true);
            }
        }

        /// <summary>
        /// Opens a channel from the server side. Starting at Me, ids already in H are skipped,
        /// stepping modulo aE(); coming back to Me throws RBi 1020. For example, with Me 5, aE() 8
        /// and ids 5, 6 and 7 in use, the search tries 6, 7 and then 0, and picks 0.
        /// </summary>
        public override ReU xb(string channelType)
        {
            int channelId = Me;

            while (RBR.K(base.H, (channelId.ToString() ?? "")) != null)
            {
                channelId = (channelId + 1) % aE();

                if (channelId == Me)
                {
                    throw new RBi(1020, "No channels available.");
                }
            }

            Me = channelId;
            string idText = (Me.ToString() ?? "");
            string channelName = kgc + "." + idText;

            HW("Attempting to open \"" + channelType + "\" channel [" + channelName + "].");
            // The channel is named "kgc.id", and that id text is also its key in H.
            ReU channel = Qy(this, channelType, channelName);
            channel.D(Me, Qn(), QJ());
            RBR.D(base.H, idText, channel);

            return channel;
        }

        // Parses out and handles a "MSG_CHANNEL_OPEN" message.
        protected internal override void xb(iTz packet)
        {
            int channelId = Me;

            bool noneAvailable = false;
            while (RBR.K(base.H, (channelId.ToString() ?? "")) != null)
            {
                channelId = (channelId + 1) % aE();

                if (channelId == Me)
                {
                    noneAvailable = true;
                    break;
                }
            }

            Me = channelId;
            string idText = (Me.ToString() ?? "");
            string channelName = kgc + "." + idText;

            string channelType = packet.JJ();

            // Local Values
            int senderChannel = packet.a();
            // The window size is read with the same a() as the other integers and then widened to
            // long.
            long windowSize = packet.a();
            int maxPacketSize = packet.a();

            // Whatever follows the fixed fields, from the read position J() to B(), is passed to
            // the owner as type-specific data.
            byte[] extraData = packet.c(packet.J(), (packet.B() - packet.J()));

            // out parameters
            bool[] accepted = new bool[1];

            // With no free id the owner is never asked, so accepted stays false and the reply
            // gives reason 4.
            if (noneAvailable == false)
            {
                OC(channelName, channelType, extraData, accepted);
            }

            if (accepted[0] == false)
            {
                // The failure reply (code 92) echoes the client's channel number; reason 4 means
                // no free id and reason 2 means the owner refused, each with its own text.
                packet = ReO.bt(92);
                packet.SF(senderChannel);

                if (noneAvailable == true)
                {
                    packet.SF(4);
                    packet.Sw("No channels available.");
                }
                else
                {
                    packet.SF(2);
                    packet.Sw("Connection denied by software.");
                }

                packet.Sw(""); // Language.
            }
            else
            {
                ReU channel = Qy(this, channelType, channelName);
                // The local side gets 1048576 here where the outgoing overload passes Qn(); the
                // client's window and maximum packet size are stored with Y.
                channel.D(Me, 1048576, QJ());
                channel.Y(senderChannel, windowSize, maxPacketSize);

                RBR.D(base.H, idText, channel);

                // The confirmation (code 91) carries the four channel values in the order mE, mU,
                // mm, mT, and the owner is told of the new channel through xj.
                packet = ReO.bt(91);
                packet.SF(channel.mE());
                packet.SF(channel.mU());
                packet.SF(channel.mm());
                packet.SF(channel.mT());

                xj(channel);
            }

            bW(packet);
        }

        /// <summary>
        /// The owner decides through QQ. On acceptance the name is echoed back with code 6;
        /// otherwise L is called with code 7 and a message naming the service.
        /// </summary>
        private void HandleServiceRequest(iTz packet)
        {
            string serviceName = packet.JJ();
            bool[] accepted = new bool[1];

            owner.QQ(kgc, serviceName, accepted);

            if (accepted[0])
            {
                iTz reply = ReO.bt(6);
                reply.Sw(serviceName);
                bW(reply);
            }
            else
            {
                L(7, "Service \"" + serviceName + "\" is not available.");
            }
        }

        /// <summary>
        /// Loops over authentication requests (code 50) until one succeeds or the attempt limit is
        /// reached. The user name is read as UTF-8 when owner.Qi() is true. methods[0] is reset to
        /// T() for each request, and the owner may change it during a check. A "none" request that
        /// fails gets its failure reply at once and the next request is read without counting an
        /// attempt; every other failure is counted. With maxAuthAttempts 3, the third counted
        /// failure ends the loop and throws RBi 1300.
        /// </summary>
        private void AuthenticateClient()
        {
            int attempts = 0;

            while (true)
            {
                iTz packet = by(50);
                string userName = null;

                if (owner.Qi())
                {
                    userName = packet.Sn("UTF-8");
                }
                else
                {
                    userName = packet.JJ();
                }

                string serviceName = packet.JJ();
                // The method name is lowercased with the invariant culture, so the comparisons
                // below do not depend on the machine's locale.
                string method = packet.JJ().ToLower(System.Globalization.CultureInfo.InvariantCulture);

                string[] methods = { T() };
                bool[] succeeded = { false };
                bool[] partial = { false };

                if (RHz.It(method, "none"))
                {
                    CheckAuthentication(userName, serviceName, method, "", succeeded, partial, methods, "");

                    if (!succeeded[0])
                    {
                        SendAuthFailure(methods, false);
                        packet = by(50);

                        if (owner.Qi())
                        {
                            userName = packet.Sn("UTF-8");
                        }
                        else
                        {
                            userName = packet.JJ();
                        }

                        serviceName = packet.JJ();
                        method = packet.JJ();
                    }
                }

                if (!RHz.It(method, "none"))
                {
                    // Only methods in the list the host returned in methods[0] are tried; anything
                    // else is refused by the one failure sent after this block, with that same list.
                    string[] allowedMethods = RHz.IJ((methods[0]), ",");
                    bool hasSignature = false;

                    if (!RHz.Iy(allowedMethods, method))
                    {
                    }
                    else if (RHz.It(method, "password"))
                    {
                        // For password requests this boolean, which comes before the password, is
                        // read only to move past it and has no further use.
                        hasSignature = packet.f();
                        string password = null;

                        if (owner.Qi())
                        {
                            password = packet.Sn("UTF-8");
                        }
                        else
                        {
                            password = packet.JJ();
                        }

                        CheckAuthentication(userName, serviceName, method, password, succeeded, partial, methods, "");
                    }
                    else if (RHz.It(method, "publickey"))
                    {
                        bool algorithmEnabled = true;
                        hasSignature = packet.f();

                        string algorithm = packet.JJ();

                        // When kdw is empty, any signature algorithm is accepted here; otherwise
                        // an algorithm not listed is logged and the owner is never asked, so the
                        // request fails.
                        if (kdw.Length > 0)
                        {
                            object[] enabledAlgorithms = RHz.NB(kdw, ",", true);

                            if (!RHz.Iy(enabledAlgorithms, algorithm))
                            {
                                HW("Cannot perform public key authentication: Client used a public key signature algorithm that is not enabled (client: " + algorithm + " server: " + kdw + ")");
                                algorithmEnabled = false;
                            }
                        }

                        byte[] keyBlob = packet.Jh();
                        string keyText = null;

                        // Certificate algorithms, as judged by ReO.HN, wrap the key blob with a
                        // "CERTIFICATE" label; all others use "SSH2 PUBLIC KEY", and the owner
                        // receives the resulting text.
                        if (ReO.HN(algorithm))
                        {
                            keyText = RHz.HB(RHz.ND(keyBlob, "CERTIFICATE", 4));
                        }
                        else
                        {
                            keyText = RHz.HB(RHz.ND(keyBlob, "SSH2 PUBLIC KEY", 4));
                        }

                        if (algorithmEnabled)
                        {
                            CheckAuthentication(userName, serviceName, method, keyText, succeeded, partial, methods, algorithm);
                        }

                        if ((succeeded[0] == true) || (partial[0] == true))
                        {
                            // A request without a signature only asks whether the key would be
                            // accepted. The server answers with code 60 and waits for a new
                            // code-50 request through c(query, 50), then reads that request's
                            // fields.
                            if (hasSignature == false)
                            {
                                // First, check to see if the user will authorize
                                // this public key. 
                                iTz query = ReO.bt(60);
                                query.Sw(algorithm);
                                query.SQ(keyBlob);

                                string queriedUser = userName;
                                string queriedService = serviceName;
                                string queriedAlgorithm = algorithm;
                                byte[] queriedKey = keyBlob;

                                packet = c(query, 50);

                                if (owner.Qi())
                                {
                                    userName = packet.Sn("UTF-8");
                                }
                                else
                                {
                                    userName = packet.JJ();
                                }

                                serviceName = packet.JJ();
                                method = packet.JJ().ToLower(System.Globalization.CultureInfo.InvariantCulture);
                                hasSignature = packet.f();

                                algorithm = packet.JJ();
                                keyBlob = packet.Jh();

                                // The signed request must be for the same user, service and key that were accepted above.
                                if (!string.Equals(userName, queriedUser, StringComparison.Ordinal)
                                    || !string.Equals(serviceName, queriedService, StringComparison.Ordinal)
                                    || !string.Equals(method, "publickey", StringComparison.Ordinal)
                                    || !string.Equals(algorithm, queriedAlgorithm, StringComparison.Ordinal)
                                    || !SameBytes(keyBlob, queriedKey))
                                {
                                    hasSignature = false;
                                }
                            }

                            // The signed data is ak() written with SQ followed by the raw bytes of
                            // the current request up to the read position, which is everything
                            // before the signature. The check result replaces whichever of
                            // succeeded or partial the owner had set.
                            if (hasSignature)
                            {
                                iTs publicKey = null;

                                if (ReO.HN(algorithm))
                                {
                                    publicKey = new iTs(keyBlob);
                                }
                                else
                                {
                                    publicKey = new iTs(10, keyBlob, "", "*");
                                }

                                iTz signedData = new iTz();
                                signedData.SQ(ak());
                                signedData.Sa(packet.c(0, packet.J()));
                                byte[] signedBytes = signedData.K();

                                byte[] signature = packet.Jh();

                                if (succeeded[0] == true)
                                {
                                    succeeded[0] = (e(publicKey, algorithm, signature, signedBytes));
                                }
                                else if (partial[0] == true)
                                {
                                    partial[0] = (e(publicKey, algorithm, signature, signedBytes));
                                }
                            }
                            else
                            {
                                // Without a valid signed request the owner's acceptance is
                                // withdrawn, so a key is never accepted on the query alone.
                                if (succeeded[0])
                                {
                                    succeeded[0] = false;
                                }
                                else if (partial[0])
                                {
                                    partial[0] = false;
                                }
                            }
                        }
                    }
                    else if (RHz.It(method, "keyboard-interactive"))
                    {
                        // promptIndex counts prompts already sent and responseIndex counts answers
                        // checked, across all rounds.
                        int promptIndex = 0;
                        int responseIndex = 0;

                        do
                        {
                            iTz request = ReO.bt(60);
                            request.n("", "UTF-8");
                            request.n(M(), "UTF-8");
                            request.Sw("");

                            RCi prompts = c();
                            // Only the prompts not yet sent are counted and written, so a later
                            // round carries only prompts the owner added during the checks.
                            request.SF(prompts.T() - promptIndex);

                            for (; promptIndex < prompts.T(); promptIndex++)
                            {
                                RUm prompt = (RUm)prompts.s(promptIndex);
                                request.n(prompt.q(), "UTF-8");
                                request.Sy(prompt.v());
                            }

                            packet = c(request, 61);
                            int responseCount = packet.a();
                            int k = 0;

                            while (k < responseCount)
                            {
                                string response = packet.Sn("UTF-8");
                                // Each answer is checked under its own method name with a 1-based
                                // number that runs across rounds: two prompts give
                                // "keyboard-interactive-1" and then "keyboard-interactive-2". The
                                // first answer that fails stops the loop.
                                CheckAuthentication(userName, serviceName, "keyboard-interactive-" + (responseIndex + 1), response, succeeded, partial, methods, "");

                                if (succeeded[0] == false)
                                {
                                    break;
                                }

                                k++;
                                responseIndex++;
                            }

                            if (succeeded[0] == false)
                            {
                                break;
                            }

                            // Once every prompt has been answered, a final check under the plain
                            // method name with an empty credential decides the result.
                            if (promptIndex >= c().T())
                            {
                                CheckAuthentication(userName, serviceName, "keyboard-interactive", "", succeeded, partial, methods, "");
                            }
                        } while (promptIndex < c().T());
                    }
                }

                if (succeeded[0] == true)
                {
                    bW(ReO.bt(52));

                    if (kcn.Equals("zlib@openssh.com"))
                    {
                        az();
                    }

                    kdm = true;
                    return;
                }

                SendAuthFailure(methods, partial[0]);
                kdm = false;

                // Attempts are counted only when a limit is set.
                if (maxAuthAttempts > 0)
                {
                    if (++attempts >= maxAuthAttempts)
                    {
                        break;
                    }
                }
            }

            L(11, "The maximum number of authentication attempts has been reached.");

            throw new RBi(1300, "Could not authenticate client.");
        }

        /// <summary>
        /// Reports true only while the base condition holds and kdl is false.
        /// </summary>
        protected internal override bool QE()
        {
            return (base.QE() == true) && (kdl == false);
        }

        /// <summary>
        /// Compares bytes in order; null on either side, even both, counts as different.
        /// </summary>
        private static bool SameBytes(byte[] a, byte[] b)
        {
            if (a == null || b == null || a.Length != b.Length)
            {
                return false;
            }

            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sends the failure packet (code 51) with methods[0] as the list of methods that can
        /// continue, plus the partial-success flag.
        /// </summary>
        private void SendAuthFailure(string[] methods, bool partialSuccess)
        {
            iTz packet = ReO.bt(51);
            packet.Sw(methods[0]);
            packet.Sy(partialSuccess);
            bW(packet);
        }

        /// <summary>
        /// The banner field is cleared before the check, so only text the owner sets during this
        /// call is sent. A banner without a final newline gets one and is sent with code 53 and
        /// language "us-en" before the caller sends its result. Z is virtual, and by default it
        /// forwards to owner.u.
        /// </summary>
        private void CheckAuthentication(string user, string service, string method, string credential, bool[] accept, bool[] partial, string[] methods, string algorithm)
        {
            userAuthBanner = "";
            Z(user, service, method, credential, accept, partial, methods, algorithm);

            if (userAuthBanner.Length > 0)
            {
                if (!userAuthBanner.EndsWith("\n", StringComparison.Ordinal))
                {
                    userAuthBanner += "\n";
                }

                iTz banner = ReO.bt(53);
                banner.SQ(RHz.Hr(userAuthBanner));
                banner.Sw("us-en");
                userAuthBanner = "";
                bW(banner);
            }
        }

        /// <summary>
        /// After the base class handles the count, the channel's data is taken through s() and
        /// passed to f while holding the channel's lock.
        /// </summary>
        protected internal override void VH(ReU channel, int count)
        {
            base.VH(channel, count);

            lock (channel)
            {
                byte[] data = channel.s();
                f(channel, data);
            }
        }

        // Parse and act on specific SSH messages.
        // Messages handled here are unique to the server.
        protected internal override bool xH(iTz packet)
        {
            if (MP != 4)
            {
                return HandleKeyExchange(packet);
            }

            int messageCode = ReO.bH(packet);

            switch (messageCode)
            {
                case 5: // an SSH_MSG_SERVICE_REQUEST Message.
                    HandleServiceRequest(packet);
                    break;
                case 80: // an SSH_MSG_GLOBAL_REQUEST Message.
                    NX(packet);
                    break;
                default:
                    return base.xH(packet);
            }

            return true;
        }

        // Parse and act on specific SSH messages.
        // Messages handled here are unique to the server.
        private bool HandleKeyExchange(iTz packet)
        {
            if ((MP == 1) && (kbe == true))
            {
                if (ReO.bH(packet) != 2)
                {
                    kbe = false;
                    HW("Drop the first key exchanging packet.");
                    return true;
                }
            }

            if (ReQ.U(E))
            {
                int messageCode = ReO.bH(packet);
                switch (messageCode)
                {
                    case 30: // an SSH_MSG_KEX_DH_GEX_REQUEST_OLD Message.
                        if (MP != 1)
                        {
                            string message = "Received unexpected message SSH_MSG_KEX_DH_GEX_REQUEST_OLD from client.";
                            throw new RBi(13003, message);
                        }
                        a(packet, true);
                        MP = 2;
                        break;
                    case 34: // an SSH_MSG_KEX_DH_GEX_REQUEST Message.
                        if (MP != 1)
                        {
                            string message = "Received unexpected message SSH_MSG_KEX_DH_GEX_REQUEST from client.";
                            throw new RBi(13003, message);
                        }
                        a(packet, false);
                        MP = 2;
                        break;
                    case 32: // an SSH_MSG_KEX_DH_GEX_INIT Message.
                        if (MP != 2)
                        {
                            string message = "Received unexpected message SSH_MSG_KEX_DH_GEX_INIT from client.";
                            throw new RBi(13003, message);
                        }
                        s(packet);
                        MP = 3; // Diffie-Hellman Exchange is complete.
                        break;
                    default:
                        return base.xH(packet);
                }
            }
            else if (ReO.bH(packet) == 30)
            { // an SSH_MSG_KEXDH_INIT Message.
                if (MP != 1)
                {
                    string message = "Received unexpected message SSH_MSG_KEXDH_INIT from client.";
                    throw new RBi(13003, message);
                }
                HW("Received Diffie-Hellman key exchange initialization request from client.");
                s(packet);
                MP = 3; // Diffie-Hellman Exchange is complete.
            }
            else
            {
                return base.xH(packet);
            }

            return true;
        }

        /// <summary>
        /// For "tcpip-forward" the port is passed in a one-element array, and the success reply
        /// (code 81) carries port[0] after the callee has had a chance to change it. A refused
        /// forward or an unknown request name gets code 82 when a reply is wanted.
        /// "cancel-tcpip-forward" answers code 81 whatever L does.
        /// </summary>
        protected internal void NX(iTz packet)
        {
            string requestName = packet.JJ();
            bool wantReply = packet.f();

            if (requestName.Equals("tcpip-forward"))
            {
                string address = packet.JJ();
                int[] port = { packet.a() };
                bool[] accepted = new bool[1];
                X(address, port, accepted);

                if (accepted[0] == true)
                {
                    if (wantReply == true)
                    {
                        iTz reply = ReO.bt(81);
                        reply.SF(port[0]);
                        bW(reply);
                    }

                    return;
                }
            }
            else if (requestName.Equals("cancel-tcpip-forward"))
            {
                string address = packet.JJ();
                int port = packet.a();
                L(address, port);

                if (wantReply == true)
                {
                    bW(ReO.bt(81));
                }

                return;
            }

            if (wantReply == true)
            {
                bW(ReO.bt(82));
            }
        }

        /// <summary>
        /// Sends data in chunks. While mb() is non-zero and q() is false, each pass holds the lock
        /// on r, gets the chunk size from channel.I for the remaining length and QJ(), and sends
        /// that many bytes; if it allowed at most 4096 per call, 10000 bytes would go out as 4096,
        /// 4096 and 1808. Otherwise the rest is handed to channel.I under the channel's lock and
        /// the loop stops.
        /// </summary>
        protected internal override void Ol(ReU channel, byte[] data, int offset, int length)
        {
            int sent = 0;
            int chunk = 0;

            while (sent < length)
            {
                if ((channel.mb() == 0) || channel.q())
                {
                    lock (channel)
                    {
                        channel.I(data, (offset + sent), (length - sent));
                    }

                    break;
                }

                lock (((RHH)this).r)
                {
                    chunk = channel.I((length - sent), QJ());
                    f(channel, data, (offset + sent), chunk);
                    sent += chunk;
                }
            }
        }

        public override void mj(int code, string text)
        {
            owner.T(kgc, code, text);
        }

        /// <summary>
        /// kdm is cleared before the owner hears about it, and this callback alone checks that
        /// owner is set.
        /// </summary>
        public override void mZ(int code, string text)
        {
            kdm = false;

            if (owner != null)
            {
                owner.g(kgc, code, text);
            }
        }

        /// <summary>
        /// Virtual so that a subclass can decide authentication itself; the base version passes
        /// everything, including the out-parameters, to owner.u.
        /// </summary>
        protected internal virtual void Z(string user, string service, string method, string credential, bool[] accept, bool[] partial, string[] methods, string algorithm)
        {
            owner.u(kgc, user, service, method, credential, accept, partial, methods, algorithm);
        }

        protected internal override void xj(ReU channel)
        {
            owner.T(kgc, channel);
        }

        protected internal override void xO(ReU channel)
        {
            owner.Vx(kgc, channel);
        }

        protected internal override void Vk(ReU channel, iTz packet)
        {
            owner.QE(kgc, channel.h(), packet.Jh());
        }

        protected internal override void rZ(ReU channel, string requestType, iTz packet, bool[] accepted)
        {
            owner.Aj(kgc, channel.h(), requestType, packet.K(), accepted);
        }

        protected internal override void Qk(ReU channel, string requestType, iTz packet)
        {
            owner.rH(kgc, channel.h(), requestType, packet.K());
        }

        protected internal override void xZ(string text)
        {
            owner.Vu(kgc, text);
        }

        public override void H(int code, string text, string detail)
        {
            owner.rj(kgc, code, text, detail);
        }

        protected internal override void xr(ReU channel)
        {
            owner.VV(kgc, channel.h());
        }

        protected internal override void OC(string channelName, string channelType, byte[] data, bool[] accepted)
        {
            owner.AH(kgc, channelName, channelType, data, accepted);
        }

        /// <summary>
        /// Builds the same "kgc.N" name that the open paths use, with mU() as N.
        /// </summary>
        protected internal override void il(ReU channel)
        {
            owner.M(kgc, kgc + "." + channel.mU().ToString());
        }

        /// <summary>
        /// Called by NX; the owner may change port[0], which NX then sends back to the client.
        /// </summary>
        public virtual void X(string address, int[] port, bool[] accepted)
        {
            owner.p(kgc, address, port, accepted);
        }

        public virtual void L(string address, int port)
        {
            owner.B(kgc, address, port);
        }

        /// <summary>
        /// Copying a live connection isn't possible, so this throws RBi 702 on every call.
        /// </summary>
        public object Clone()
        {
            throw new RBi(702, "Clone is not supported by SSHConnection.");
        }
    }
}
