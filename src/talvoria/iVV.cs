/*
 * Runs a listening server that accepts sockets, filters them against an allowed-clients list and
 * an accept event, and keeps each accepted connection in the Hashtable L under a string id. Pl
 * builds the connection through GA, copies the server's defaults onto it, stores it in L and
 * starts a task that opens it through Px. Connection events come back through T, g, h, II and K,
 * which update L and the reported-id set dcn and forward to the event sink taken from the owner.
 * Methods that take a connection id look it up through o, which reads L under the lock r and
 * throws for an unknown id. p shuts the server down by deactivating it, pumping events,
 * disconnecting each connection and pumping until L is empty.
 */
namespace talvoria
{
    using System;
    using System.Collections;
    using System.Net.Sockets;

    internal class iVV : ixx
    {
        /// <summary>
        /// Equals the error code o throws for an unknown connection id.
        /// </summary>
        public const int t = 0x7e;        // 126
        public const int dci = 0x69;      // 105
        public const int B = 0x6c;

        /// <summary>
        /// Set while p runs, so a nested or overlapping call returns at once; p clears it in its
        /// finally block.
        /// </summary>
        private bool shuttingDown;
        protected internal bool b;
        protected internal iPD u;
        private bool defaultFlag;
        private int defaultTimeout;
        private int connectionTimeout;
        private int idleTimeout;
        private iwB eventSink;

        /// <summary>
        /// Connection limit read by WC and guarded by r in K and mT; the default is 100000.
        /// </summary>
        protected internal int dcj = 0x186a0;             // 100000
        /// <summary>
        /// Handed to each connection that GA creates, through hJ.
        /// </summary>
        protected internal iNR dcl = new iNR();
        /// <summary>
        /// Accepted connections keyed by the id Pl builds from the socket hash. Entries leave
        /// through T for a nonzero code and through g.
        /// </summary>
        public Hashtable L = new Hashtable();

        private int preferredDHGroupBits = 0x400;         // 1024
        /// <summary>
        /// Ids reported through T with code 0. p waits until this count reaches the size of L
        /// before disconnecting anything.
        /// </summary>
        public RCi dcn = new RCi();
        private byte[] defaultEol = RHH.kzw;
        private int maxLineLength = 0x800;                // 2048
        private string allowedClients = "*";

        /// <summary>
        /// If the owner is an iwB, it receives the server's events. If the owner is an iPD, it is
        /// also stored in u, SSL client mode is turned off with JR(false) and Jm(3) is applied,
        /// with any RBi from Jm ignored.
        /// </summary>
        public iVV(object owner, object sync) : base(owner, sync)
        {
            if (owner is iwB)
            {
                this.eventSink = (iwB)owner;
            }
            this.U();
            if (owner is iPD)
            {
                this.u = (iPD)owner;
                this.JR(false);
                try
                {
                    this.Jm(3);
                }
                catch (RBi)
                {
                }
            }
        }

        public override void tC()
        {
            this.U();
        }

        /// <summary>
        /// Resets the limit, flags, timeouts, line settings, DH group size and collections;
        /// allowedClients and idleTimeout keep their values. ki and kb are applied only when
        /// RHC.g() returns 6 or more.
        /// </summary>
        private void U()
        {
            this.dcj = 0x186a0;
            this.shuttingDown = false;
            this.b = false;
            this.dcl = new iNR();
            this.preferredDHGroupBits = 0x400;
            this.L = new Hashtable();
            this.dcn = new RCi();
            this.defaultEol = RHH.kzw;
            this.defaultFlag = false;
            this.defaultTimeout = 0;
            this.connectionTimeout = 0;
            this.maxLineLength = 0x800;
            this.kO(0);
            if (RHC.g() >= 6)
            {
                this.ki(0x10000);
                this.kb(RHH.i);
            }
            base.h = false;
            this.dnx = true;
        }

        public override void kt(bool enabled)
        {
            if (enabled && !((RHH)this).I)
            {
                this.p();
            }
            base.kt(enabled);
        }

        public void c(object connectionId, string text)
        {
            this.o(connectionId).dN(text);
        }

        public void f(object connectionId, RCD stream)
        {
            this.o(connectionId).dy(stream);
        }

        public void X(object connectionId, byte[] data)
        {
            this.o(connectionId).hf(data);
        }

        public void w(object connectionId, RCD stream)
        {
            this.o(connectionId).hd(stream);
        }

        /// <summary>
        /// Appends RHH.d to the line and converts it to bytes with the RHH member u before sending,
        /// so callers pass the line without a terminator.
        /// </summary>
        public void n(object connectionId, string line)
        {
            this.o(connectionId).hf(((RHH)this).u.c(line + RHH.d));
        }

        public void I(object connectionId)
        {
            this.o(connectionId).kH(false);
        }

        public void w(string connectionId)
        {
            this.o(connectionId).tk();
        }

        public void T()
        {
            this.p();
        }

        public virtual void p()
        {
            lock (this.r)
            {
                // Returns while a shutdown is already in progress, so p never runs twice at once.
                if (this.shuttingDown)
                {
                    return;
                }
                this.shuttingDown = true;
                try
                {
                    // Deactivates the server first; kj(true) is the activating call that the
                    // certificate check guards. An RBi raised here is ignored so the drain still
                    // runs.
                    this.kj(false);
                }
                catch (RBi)
                {
                }
            }
            try
            {
                // Pumps iGH.p until dcn holds at least as many ids as L has connections.
                while (this.dcn.T() < RBR.o(this.L))
                {
                    ((iGH)this).p();
                }
                // Iterates a clone, so disconnect events that remove entries from L don't break
                // the enumeration. Each entry is re-read under r and skipped if it is already
                // gone.
                IEnumerator keys = RBR.K((IDictionary)this.L.Clone());
                while (keys.MoveNext())
                {
                    object key = keys.Current;
                    object connection = null;
                    lock (this.r)
                    {
                        connection = RBR.K(this.L, key);
                    }
                    if (connection != null && connection is iVw)
                    {
                        ((iVw)connection).L(false, false);
                    }
                }
                // Pumps until disconnect handling has removed every entry from L.
                while (RBR.o(this.L) > 0)
                {
                    ((iGH)this).p();
                }
                this.dcn.Clear();
            }
            finally
            {
                // Cleared even when the drain throws, so a later p can run.
                this.shuttingDown = false;
            }
        }

        public void c(object connectionId)
        {
            iVw connection = this.o(connectionId);
            connection.JG(connection.tO());
        }

        public void J(object connectionId)
        {
            this.o(connectionId).sG();
        }

        public override void kd(bool value)
        {
            this.b = value;
        }

        public override bool tu()
        {
            return this.b;
        }

        /// <summary>
        /// In each branch, setting.T() selects reading, which returns the current value as text;
        /// otherwise the value carried by the setting is applied and the empty string is returned.
        /// Names that no branch matches go to base.QZ.
        /// </summary>
        protected internal override string QZ(RHB setting)
        {
            if (setting.w("MaxConnections"))
            {
                if (setting.T())
                {
                    return this.mT().ToString();
                }
                this.K(setting.D());
            }
            else if (setting.w("MaxLineLength") || setting.w("DefaultMaxLineLength"))
            {
                if (setting.T())
                {
                    return this.mm().ToString();
                }
                this.h(setting.D());
            }
            else if (setting.w("PreferredDHGroupBits"))
            {
                if (setting.T())
                {
                    return this.preferredDHGroupBits.ToString();
                }
                this.preferredDHGroupBits = setting.D();
            }
            else if (setting.w("SSLProvider"))
            {
                if (setting.T())
                {
                    return this.AC();
                }
                this.PZ(setting.w());
            }
            else if (setting.w("SSLCipherStrength"))
            {
                if (setting.T())
                {
                    return this.AF().ToString();
                }
                this.dl(setting.D());
            }
            else if (setting.w("SSLEnabledProtocols"))
            {
                if (setting.T())
                {
                    return this.At().ToString();
                }
                this.dC(setting.D());
            }
            else if (setting.w("SSLEnabledCipherSuites") || setting.w("DefaultSSLEnabledCipherSuites"))
            {
                // When setting.R() carries a connection id (RHz.Lx false), that connection is read
                // or changed and must be an iTC; otherwise the server default is used.
                if (!RHz.Lx(setting.R()))
                {
                    iTC connection = (iTC)this.o(setting.R());
                    if (setting.T())
                    {
                        return connection.I();
                    }
                    connection.a(setting.w());
                }
                else
                {
                    if (setting.T())
                    {
                        return this.Bs();
                    }
                    this.hB(setting.e());
                }
            }
            else if (setting.w("SSLSecurityFlags"))
            {
                if (setting.T())
                {
                    return this.AW().ToString();
                }
                this.dF(setting.D());
            }
            else if (setting.w("SSLClientMode"))
            {
                if (setting.T())
                {
                    return this.Wj().ToString();
                }
                this.JR(setting.U());
            }
            else if (setting.w("KeepAlive"))
            {
                if (setting.T())
                {
                    return this.Wr().ToString();
                }
                this.Py(setting.U());
            }
            else if (setting.w("Linger"))
            {
                if (setting.T())
                {
                    return this.BP().ToString();
                }
                this.hR(setting.U());
            }
            else if (setting.w("DefaultConnectionTimeout"))
            {
                if (setting.T())
                {
                    return this.h().ToString();
                }
                this.e(setting.D());
            }
            else if (setting.w("AllowedClients"))
            {
                if (setting.T())
                {
                    return this.q();
                }
                this.M(setting.w());
            }
            else if (setting.w("DefaultIdleTimeout"))
            {
                if (setting.T())
                {
                    return this.mU().ToString();
                }
                this.s(setting.D());
            }
            else if (setting.w("IdleTimeout"))
            {
                // IdleTimeout applies only to a single connection: without an id nothing is read
                // or set, and the empty string is returned.
                if (!RHz.Lx(setting.R()))
                {
                    iVw connection = this.o(setting.R());
                    if (setting.T())
                    {
                        return connection.U().ToString();
                    }
                    connection.n(setting.D());
                }
            }
            else
            {
                // Negotiated SSL values are per connection and read-only. A read without an id
                // returns the empty string, and a write falls through to base.QZ.
                if (setting.w("SSLNegotiatedVersion") || setting.w("SSLNegotiatedCipher") || setting.w("SSLNegotiatedCipherSuite") || setting.w("SSLNegotiatedKeySize") || setting.w("SSLNegotiatedKeyExchange") || setting.w("SSLNegotiatedKeyExchangeSize"))
                {
                    if (setting.T())
                    {
                        if (RHz.Lx(setting.R()))
                        {
                            return "";
                        }
                        return this.o(setting.R()).M(setting.f());
                    }
                }
                return base.QZ(setting);
            }
            return "";
        }

        public byte[] v()
        {
            return this.defaultEol;
        }

        public void g(byte[] value)
        {
            this.defaultEol = value;
        }

        public bool s()
        {
            return this.defaultFlag;
        }

        public void v(bool value)
        {
            this.defaultFlag = value;
        }

        public string q()
        {
            return this.allowedClients;
        }

        public void M(string value)
        {
            this.allowedClients = value;
        }

        public int Y()
        {
            return this.defaultTimeout;
        }

        /// <summary>
        /// A positive timeout turns ded on through mr(true); zero or a negative value turns it off.
        /// </summary>
        public virtual void PA(int value)
        {
            this.defaultTimeout = value;
            if (value > 0)
            {
                this.ded.mr(true);
            }
            else
            {
                this.ded.mr(false);
            }
        }

        public int h()
        {
            return this.connectionTimeout;
        }

        public void e(int value)
        {
            this.connectionTimeout = value;
        }

        public virtual int mU()
        {
            return this.idleTimeout;
        }

        public virtual void s(int value)
        {
            this.idleTimeout = value;
        }

        public int mm()
        {
            return this.maxLineLength;
        }

        public void h(int value)
        {
            this.maxLineLength = value;
        }

        /// <summary>
        /// Reports whether another connection fits under dcj; for example, 99999 entries with the
        /// default 100000 gives true.
        /// </summary>
        protected internal override bool WC()
        {
            return this.L.Count < this.dcj;
        }

        /// <summary>
        /// Activating with sK() true needs a certificate from Al(); without one RBi 0x11a is thrown
        /// before base.kj runs. Otherwise iVw.te receives the RHH T() value and the cipher-suite
        /// default.
        /// </summary>
        public override void kj(bool listening)
        {
            if (listening && this.sK())
            {
                if (this.Al() == null)
                {
                    String message = "A valid certificate is required before the server can be activated.";
                    throw new RBi(0x11a, message);
                }
                iVw.te(((RHH)this).T(), this.Bs());
            }
            base.kj(listening);
        }

        protected internal override bool Pl(Socket socket)
        {
            AcceptState state = new AcceptState();
            state.Owner = this;
            bool[] accept = new bool[1] { this.L.Count < this.dcj };
            // IP checks the remote address against allowedClients. The accept event then receives
            // the address, the port and the one-element array, which the handler may change.
            accept[0] = this.IP(RBR.sG(socket));
            this.Ey(RBR.sG(socket), RBR.ss(socket), accept);
            if (accept[0])
            {
                // The socket's hash code as text becomes both the connection id and the key into
                // L.
                String connectionId = socket.GetHashCode().ToString() ?? "";
                // Copies the server's current defaults onto the new connection before it is stored
                // and opened.
                state.Connection = this.GA(socket, connectionId);
                state.Connection.J(false);
                state.Connection.kO(this.Y());
                state.Connection.PH(this.h());
                state.Connection.hs(this.v());
                state.Connection.Jq(this.s());
                state.Connection.hp(this.mm());
                state.Connection.hR(this.BP());
                state.Connection.hW(this.Bz());
                state.Connection.dr(this.AE());
                state.Connection.hG(this.FL());
                state.Connection.Py(this.Wr());
                state.Connection.kb(this.FB());
                state.Connection.ki(this.Fs());
                state.Connection.JC(this.Wb());
                state.Connection.hy(this.FT());
                state.Connection.Pu(((RHH)this).e());
                state.Connection.D(this.Ad());
                state.Connection.e(((iGH)this).c());
                state.Connection.B(((iGH)this).X());
                state.Connection.X(this.e());
                ((RHH)state.Connection).v(this.Ak);
                state.Connection.Ju(this.sY());
                state.Connection.dl(this.AF());
                state.Connection.hB(this.Bs());
                state.Connection.dC(this.At());
                state.Connection.p(base.Y());
                state.Connection.a(this.ss());
                state.Connection.R(this.sL());
                state.Connection.o(this.z());
                state.Connection.dF(this.AW());
                state.Connection.Jp(this.sc());
                state.Connection.Jm(this.sx());
                state.Connection.Ju(this.sY());
                state.Connection.JR(false);
                state.Connection.Pj(this.Al());
                state.Connection.JB(this.sB());
                state.Connection.kd(this.tu());
                state.Connection.Jf(this);
                state.Connection.JE(this.sQ());
                // The preferred DH group size is 1024 bits unless PreferredDHGroupBits was set.
                state.Connection.Hf = this.preferredDHGroupBits;
                state.Connection.n(this.mU());
                state.Connection.Ja(this.si());
                state.Connection.T(base.T());
                state.Connection.Jh(this.sT());
                // Stored in L before the task starts, because T and g ignore ids not yet in L and
                // would drop events raised while the connection opens.
                RBR.D(this.L, connectionId, state.Connection);
                // Opening runs on a pool task through AcceptState.Run and Px, so Pl returns
                // without waiting for it.
                System.Threading.Tasks.Task.Run(new Action(state.Run));
            }
            return accept[0];
        }

        /// <summary>
        /// Opens the accepted connection with L(true, false) while holding the connection's own
        /// lock from R().
        /// </summary>
        protected internal virtual void Px(object connection)
        {
            iTC client = (iTC)connection;
            lock (client.R())
            {
                client.L(true, false);
            }
        }

        /// <summary>
        /// Creates an iTC that shares the server's lock r and the given id; overriding it lets a
        /// subclass supply another iVw.
        /// </summary>
        protected internal virtual iVw GA(Socket socket, String connectionId)
        {
            iTC connection = new iTC(this, socket, this.r, connectionId);
            connection.hJ(this.dcl);
            return connection;
        }

        public void K(int value)
        {
            lock (this.r)
            {
                this.dcj = value;
            }
        }

        public int mT()
        {
            lock (this.r)
            {
                return this.dcj;
            }
        }

        public Hashtable ml()
        {
            return this.L;
        }

        /// <summary>
        /// Throws RBi 0x7e "Invalid connectionID." for an id not in L, so every per-connection
        /// method fails on an unknown id before touching anything.
        /// </summary>
        protected internal iVw o(object connectionId)
        {
            object connection = null;
            lock (this.r)
            {
                connection = RBR.K(this.L, connectionId);
            }
            if (connection == null)
            {
                throw new RBi(0x7e, "Invalid connectionID.");
            }
            return (iVw)connection;
        }

        public bool R(String address)
        {
            if (address.Contains(":"))
            {
                return false;
            }
            for (int i = 0; i < address.Length; i++)
            {
                if (((address[i] >= 'a') && (address[i] <= 'z')) || ((address[i] >= 'A') && (address[i] <= 'Z')) || (address[i] == '-'))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A null, "*" or blank list admits every address. Otherwise each comma-separated entry is
        /// trimmed and matched with RBU.s. Entries that R takes for host names are also resolved
        /// through RBR.w, and each result is compared with the address for an exact string match.
        /// </summary>
        public bool IP(String address)
        {
            if ((this.allowedClients == null) || this.allowedClients.Equals("*") || this.allowedClients.Trim().Equals(""))
            {
                return true;
            }
            String[] entries = RHz.IJ(this.allowedClients, ",");
            foreach (String entry in entries)
            {
                String pattern = entry.Trim();
                if (RBU.s(address, pattern))
                {
                    return true;
                }
                if (this.R(pattern))
                {
                    String[] resolved = RBR.w(pattern);
                    foreach (String candidate in resolved)
                    {
                        if (candidate.ToString().Equals(address))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// With no sink, accept[0] keeps the value Pl set.
        /// </summary>
        protected internal virtual void Ey(String address, int port, bool[] accept)
        {
            if (this.eventSink != null)
            {
                this.eventSink.tA(address, port, accept);
            }
        }

        /// <summary>
        /// Code 0 records the id in dcn for p's wait. Any code is raised to the sink, and a nonzero
        /// code then removes the entry from L, so a failed connection leaves nothing behind. Ids
        /// not in L are ignored.
        /// </summary>
        public void T(object connectionId, int code, String description)
        {
            if (this.L.ContainsKey(connectionId))
            {
                if (code == 0)
                {
                    this.dcn.Add(connectionId);
                }
                this.Er((String)connectionId, code, description);
                if (code != 0 && this.L.ContainsKey(connectionId))
                {
                    this.L.Remove(connectionId);
                }
            }
        }

        protected internal virtual void Er(String connectionId, int code, String description)
        {
            if (this.eventSink != null)
            {
                this.eventSink.tW(connectionId, code, description);
            }
        }

        public void h(object connectionId, byte[] data, bool endOfLine)
        {
            this.n((String)connectionId, data, endOfLine);
        }

        protected internal virtual void n(String connectionId, byte[] data, bool endOfLine)
        {
            if (this.eventSink != null)
            {
                this.eventSink.tN(connectionId, data, endOfLine);
            }
        }

        /// <summary>
        /// Raises the sink event, then removes the id from dcn and L under r. Ids not in L are
        /// ignored, so a repeated report does nothing.
        /// </summary>
        public void g(object connectionId, int code, String description)
        {
            if (this.L.ContainsKey(connectionId))
            {
                this.EO((String)connectionId, code, description);
                lock (this.r)
                {
                    if (this.dcn.Contains(connectionId))
                    {
                        this.dcn.kN(connectionId);
                    }
                    this.L.Remove(connectionId);
                }
            }
        }

        protected internal virtual void EO(String connectionId, int code, String description)
        {
            if (this.eventSink != null)
            {
                this.eventSink.ty(connectionId, code, description);
            }
        }

        public void II(object connectionId)
        {
            this.Pi((String)connectionId);
        }

        public virtual void Pi(String connectionId)
        {
            if (this.eventSink != null)
            {
                this.eventSink.tk(connectionId);
            }
        }

        public void K(object connectionId, int code, String description)
        {
            this.EE((String)connectionId, code, description);
        }

        /// <summary>
        /// Prefixes the description with the id: id "123" and "timeout" reach the sink as "123:
        /// timeout".
        /// </summary>
        protected internal virtual void EE(String connectionId, int code, String description)
        {
            if (this.eventSink != null)
            {
                this.eventSink.tr(connectionId, code, connectionId + ": " + description);
            }
        }

        /// <summary>
        /// Server-level errors use the id "0", so they arrive as "0: " followed by the description.
        /// </summary>
        public override void FG(int code, String description)
        {
            this.EE("0", code, description);
        }

        /// <summary>
        /// This and the next two forwarders reach the iPD owner u only when one was given;
        /// otherwise the call does nothing.
        /// </summary>
        public virtual void Y(object connectionId, String text)
        {
            if (this.u != null)
            {
                this.u.Wy((String)connectionId, text);
            }
        }

        public virtual void M(object connectionId, byte[] data, String arg1, String arg2, String arg3, bool[] result)
        {
            if (this.u != null)
            {
                this.u.i((String)connectionId, data, arg1, arg2, arg3, result);
            }
        }

        public virtual void c(object connectionId, String arg1, String arg2, int[] codes, String[] values1, String[] values2, String[] values3)
        {
            if (this.u != null)
            {
                this.u.P((String)connectionId, arg1, arg2, codes, values1, values2, values3);
            }
        }

        /// <summary>
        /// Forwards the tick to a snapshot of the connections, skipping those whose idle timeout
        /// U() is 0 or less.
        /// </summary>
        internal override void kk(int elapsed)
        {
            base.kk(elapsed);
            Hashtable snapshot = (Hashtable)this.L.Clone();
            IEnumerator keys = RBR.K(snapshot);
            while (keys.MoveNext())
            {
                object key = keys.Current;
                iVw connection = (iVw)RBR.K(snapshot, key);
                if (connection != null && connection.U() > 0)
                {
                    connection.kk(elapsed);
                }
            }
        }

        /// <summary>
        /// Carries the server and the new connection into the task Pl starts; Run hands the
        /// connection to Px.
        /// </summary>
        private sealed class AcceptState
        {
            public iVV Owner;
            public iVw Connection;

            internal void Run()
            {
                this.Owner.Px(this.Connection);
            }
        }
    }
}
