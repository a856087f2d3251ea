/*
 * Line-oriented client connection that sends commands and collects incoming bytes in N until the
 * end-of-line sequence from BK() yields a reply line, dcu. WS and NX wait for that line by pumping
 * base.p until GW or an already buffered line fills dcu. Outgoing data comes from the stream dcv
 * or a file path through Transfer and s. Incoming data is written by T to the stream l or to the
 * file J opened from dcw, and f closes them. Sent bytes are counted in dcz and reported through
 * overridable hooks such as El, which do nothing here.
 */
namespace talvoria
{
    using System;
    using System.IO;
    using System.Net.Sockets;

    internal class iVf : iVw
    {
        /// <summary>
        /// Receive buffer that GW appends to and n cuts complete lines from.
        /// </summary>
        protected internal RBV N = new RBV();
        /// <summary>
        /// Source file path; setting a non-empty path through I(string) clears the stream dcv.
        /// </summary>
        protected internal string y = "";
        protected internal const int G = 0x0;
        protected internal const int dct = 0x1;
        /// <summary>
        /// Last complete reply line; WS and NX set it to null before waiting for the next one.
        /// </summary>
        protected internal string dcu;
        /// <summary>
        /// Output file path; setting a non-empty path through kx clears the stream l.
        /// </summary>
        protected internal string dcw = "";
        protected internal RCD dcv;
        /// <summary>
        /// Chooses how J handles an open failure: 0 (G) throws, 1 (dct) passes the error to GP.
        /// </summary>
        protected internal int dcx;
        protected internal RCD l;
        /// <summary>
        /// Opened by J and closed by f; T writes to it only when no stream l is set.
        /// </summary>
        private RBQ outputFile;
        protected internal int Q;
        protected internal static byte[] dcs = RHz.Ho(" ");
        protected internal static byte[] q = RHz.Ho("-");
        protected internal iVN[] dda = new iVN[2] { new iVN(), new iVN() };
        /// <summary>
        /// Running byte count that Gy adds to and reports through El.
        /// </summary>
        internal long dcz;
        internal int ddb;

        internal iVf(object owner, object sync) : this(owner, null, sync)
        {
        }

        internal iVf(object owner, Socket socket, object sync) : base(owner, socket, sync)
        {
            // kO(60) and base.D(true) are applied on every construction, including through the
            // overload without a socket.
            this.kO(60);
            base.D(true);
        }

        internal static String h(String first, String second)
        {
            return RHz.I(first, second);
        }

        /// <summary>
        /// Hc takes sx() unless that is 0; then Hc is 2 when Be() equals ddb and 1 otherwise.
        /// </summary>
        internal override void Wl()
        {
            this.Hc = this.sx();
            if (this.Hc == 0)
            {
                this.Hc = (this.Be() == this.ddb) ? 0x2 : 0x1;
            }
        }

        public int X()
        {
            return this.Q;
        }

        public virtual void PV(int value)
        {
            this.Q = value;
        }

        public String I()
        {
            if (this.dcu == null)
            {
                return "";
            }
            return this.dcu;
        }

        public virtual String Wm()
        {
            return this.dcw;
        }

        /// <summary>
        /// A non-empty path, after RHz.L, replaces any output stream, so T no longer prefers l.
        /// </summary>
        public virtual void kx(String path)
        {
            this.dcw = RHz.L(path);
            if (this.dcw.Length != 0)
            {
                this.l = null;
            }
        }

        public RCD M()
        {
            return this.l;
        }

        public void a(RCD stream)
        {
            this.l = stream;
        }

        public String c()
        {
            return this.y;
        }

        /// <summary>
        /// A non-empty source path likewise drops the stream dcv, so h and s fall back to file
        /// paths.
        /// </summary>
        public void I(String path)
        {
            this.y = RHz.L(path);
            if (this.y.Length != 0)
            {
                this.dcv = null;
            }
        }

        public RCD R()
        {
            return this.dcv;
        }

        public virtual void g(RCD stream)
        {
            this.dcv = stream;
        }

        internal override void tE()
        {
            base.tE();
            this.Ht = 0x1;
        }

        /// <summary>
        /// Sends the bytes in mode 1, then blocks in WS for the reply line.
        /// </summary>
        internal void s(byte[] data)
        {
            this.Gr(data, 0x1);
            this.WS();
        }

        internal void e(String command, String terminator)
        {
            this.I(command, null, terminator);
        }

        /// <summary>
        /// A non-empty argument is joined with a single space: ("USER", "bob", "\r\n") sends "USER
        /// bob\r\n". A null command sends nothing but still waits for a reply in WS.
        /// </summary>
        internal void I(String command, String argument, String terminator)
        {
            if (command != null)
            {
                if ((argument != null) && (argument.Length > 0))
                {
                    command = command + " " + argument;
                }
                this.X(command + terminator);
            }
            this.WS();
        }

        internal void v(String text, int mode)
        {
            this.Gr(((RHH)this).u.c(text), mode);
        }

        internal void X(String text)
        {
            this.D(text, null);
        }

        /// <summary>
        /// Converts the text with the RHH member u and writes it in mode 1, to target when one is
        /// given and to the socket otherwise.
        /// </summary>
        internal void D(String text, RCD target)
        {
            this.o(((RHH)this).u.c(text), 0x1, target);
        }

        internal void D(byte[] data)
        {
            this.Gr(data, 0x1);
        }

        internal override void Gr(byte[] data, int mode)
        {
            this.s(data, 0, data.Length, mode, null);
        }

        internal void o(byte[] data, int mode, RCD target)
        {
            this.s(data, 0, data.Length, mode, target);
        }

        /// <summary>
        /// With a target stream, the bytes go there instead of the socket, an IOException becomes
        /// RBi 0x130, and Gy counts them unless mode is 1. Without a target, they go to the base
        /// send I.
        /// </summary>
        internal void s(byte[] data, int offset, int count, int mode, RCD target)
        {
            if (target != null)
            {
                try
                {
                    target.EN(data, offset, count);
                    if (mode != 0x1)
                    {
                        this.Gy(count, data);
                    }
                }
                catch (IOException e)
                {
                    throw new RBi(0x130, e.Message);
                }
            }
            else
            {
                this.I(data, offset, count, mode);
            }
        }

        /// <summary>
        /// Opens the connection: does nothing when already connected; otherwise it clears the
        /// receive buffer and connects (L(true, true)) under the lock.
        /// </summary>
        internal virtual void WG()
        {
            lock (this.r)
            {
                if (this.Ay())
                {
                    return;
                }
                this.dA(false);
                this.N.B();
                this.L(true, true);
            }
        }

        /// <summary>
        /// Sets dA(true) and pumps base.p under r until Ay() turns false, so it returns only after
        /// the connection has closed.
        /// </summary>
        internal void h()
        {
            lock (this.r)
            {
                this.dA(true);
                do
                {
                    base.p();
                }
                while (this.Ay());
            }
        }

        /// <summary>
        /// Cuts header text at its first blank line, keeping one CRLF. "A: 1" becomes "A:
        /// 1\r\n\r\n", the blank line is found at 4, and the first 6 characters, "A: 1\r\n", are
        /// returned. Text ending in a lone CR gets "\n\r\n", so the CR is not doubled. Null or
        /// empty text gives the empty string.
        /// </summary>
        protected internal static String T(String text)
        {
            if ((text == null) || (text.Length == 0))
            {
                return "";
            }
            String terminated = text.EndsWith("\r", StringComparison.Ordinal) ? (text + "\n\r\n") : (text + "\r\n\r\n");
            int headerEnd = terminated.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            return RHz.Nv(terminated, 0, headerEnd + 0x2);
        }

        /// <summary>
        /// The data goes into an ixQ message, and the HMAC-MD5 of its X() bytes under the secret is
        /// written as lowercase hex with each byte padded to two digits (0x0a gives "0a"). "user
        /// hex" is then fed back into the message, and z() supplies the returned bytes. A YV from
        /// the crypto helpers becomes RBi.
        /// </summary>
        internal byte[] v(byte[] data, String user, String secret)
        {
            ixQ message = new ixQ(null, this.r);
            message.c(0x1);
            message.vW(false);
            message.L(data);
            message.R();
            try
            {
                System.Security.Cryptography.KeyedHashAlgorithm hmac = Yx.jg("hmacmd5");
                Yx.ii(hmac, RHz.Hf(secret));
                byte[] digest = hmac.ComputeHash(message.X());
                String hex = "";
                for (int i = 0; i < digest.Length; i++)
                {
                    String part = RHz.Hy(digest[i] & 0xFF).ToLower(System.Globalization.CultureInfo.InvariantCulture);
                    hex += ((part.Length == 0x1) ? ("0" + part) : part);
                }
                message.B(RHz.Hf(user + " " + hex));
                message.h();
            }
            catch (YV e)
            {
                throw new RBi(e.Message);
            }
            return message.z();
        }

        /// <summary>
        /// True when incoming data has a destination: the stream l or a non-empty path dcw.
        /// </summary>
        protected internal bool p()
        {
            if (this.l == null)
            {
                return (this.dcw.Length != 0);
            }
            return true;
        }

        /// <summary>
        /// For dcv, returns Length minus Position. An empty MemoryStream at position 0 reports tS()
        /// instead when that is positive, an IOException also falls back to tS(), and any other
        /// failure gives 0. Without a stream, the file at y must exist or RBi 0x12f is thrown. With
        /// no source at all the result is 0.
        /// </summary>
        protected internal long s()
        {
            if (this.dcv != null)
            {
                try
                {
                    try
                    {
                        Stream source = this.dcv.A;
                        if ((source.Length == 0L) && (source.Position == 0L) && source is MemoryStream && this.dcv.tS() > 0)
                        {
                            return this.dcv.tS();
                        }
                        return (source.Length - source.Position);
                    }
                    catch (IOException)
                    {
                    }
                    return this.dcv.tS();
                }
                catch (Exception)
                {
                    return 0L;
                }
            }
            else
            {
                if ((this.y != null) && (this.y.Length > 0))
                {
                    RBz file = new RBz(this.y);
                    if (!file.w())
                    {
                        throw new RBi(0x12f, "Specified file does not exist.");
                    }
                    return file.t;
                }
                return 0L;
            }
        }

        protected internal virtual void J(long offset)
        {
            try
            {
                // Offset 0 deletes any existing file before it is reopened; a positive offset is
                // also passed to w.
                if (offset == 0L)
                {
                    RBz existing = new RBz(this.dcw);
                    if (existing.w())
                    {
                        existing.q();
                    }
                }
                this.outputFile = new RBQ(this.dcw, "w");
                this.outputFile.e(offset);
                if (offset > 0L)
                {
                    this.outputFile.w(offset);
                }
            }
            catch (IOException)
            {
                RBi error = new RBi(0x130, "Cannot open/write file \"" + this.dcw + "\".");
                // A dcx value other than 0 or 1 swallows the failure without reporting it.
                switch (this.dcx)
                {
                    case 0x0:
                        throw error;
                    case 0x1:
                        this.GP(error);
                        break;
                }
            }
        }

        protected internal void a(byte[] data, byte[] terminator)
        {
            this.T(data, 0, data.Length, terminator);
        }

        /// <summary>
        /// The stream l takes precedence over outputFile, and with neither set the bytes are
        /// dropped. A non-empty terminator is written after the data. A write failure closes both
        /// targets through f before RBi 0x130 is thrown.
        /// </summary>
        protected internal void T(byte[] data, int offset, int count, byte[] terminator)
        {
            if (this.l != null)
            {
                try
                {
                    this.l.EN(data, offset, count);
                    if (terminator.Length != 0)
                    {
                        this.l.PC(terminator);
                    }
                }
                catch (IOException)
                {
                    this.f();
                    throw new RBi(0x130, "Cannot write to local stream.");
                }
            }
            else if (this.outputFile != null)
            {
                try
                {
                    this.outputFile.e(data, offset, count);
                    if (terminator.Length != 0)
                    {
                        this.outputFile.D(terminator);
                    }
                }
                catch (IOException)
                {
                    this.f();
                    throw new RBi(0x130, "Cannot write file \"" + this.dcw + "\".");
                }
            }
        }

        /// <summary>
        /// The stream l is closed and cleared only when Wb() is true; otherwise it stays set and
        /// open. The output file is closed and cleared whenever it exists, and close errors are
        /// ignored.
        /// </summary>
        protected internal void f()
        {
            if ((this.l != null) && this.Wb())
            {
                try
                {
                    this.l.tG();
                }
                catch (IOException)
                {
                }
                finally
                {
                    this.l = null;
                }
            }
            if (this.outputFile != null)
            {
                try
                {
                    this.outputFile.v();
                }
                catch (IOException)
                {
                }
                finally
                {
                    this.outputFile = null;
                }
            }
        }

        protected internal void J(String path, int mode, int format, bool flag)
        {
            this.h(path, mode, format, flag, null);
        }

        /// <summary>
        /// Sends from the stream dcv when one is set, ignoring path; otherwise from the file at
        /// path.
        /// </summary>
        protected internal void h(String path, int mode, int format, bool flag, RCD target)
        {
            if (this.dcv == null)
            {
                this.p(path, mode, format, flag, target);
            }
            else
            {
                this.e(this.dcv, mode, format, flag, target);
            }
        }

        protected internal void M(String path, int mode, int format, bool flag)
        {
            this.p(path, mode, format, flag, null);
        }

        /// <summary>
        /// Opens path through RCH wrapped in RCw, adding an ifG layer when format is 1. An
        /// IOException becomes RBi 0x12f naming the file, and any exception from the final close is
        /// ignored.
        /// </summary>
        protected internal void p(String path, int mode, int format, bool flag, RCD target)
        {
            RCD source = null;
            try
            {
                source = (RCD)(Stream)new RCw((Stream)(RCD)new RCH(path));
                if (format == 0x1)
                {
                    source = new ifG(source);
                }
                this.e(source, mode, format, flag, target);
                return;
            }
            catch (IOException)
            {
                throw new RBi(0x12f, "Cannot open file \"" + path + "\".");
            }
            finally
            {
                try
                {
                    source.tG();
                }
                catch (Exception)
                {
                }
            }
        }

        protected internal void Y(RCD source, int mode, int format, bool flag)
        {
            this.e(source, mode, format, flag, null);
        }

        /// <summary>
        /// After the transfer, even one that throws, the source is closed when dcv is null or Wb()
        /// is true.
        /// </summary>
        protected internal void e(RCD source, int mode, int format, bool flag, RCD target)
        {
            try
            {
                this.Transfer(source, mode, target);
            }
            finally
            {
                if ((this.dcv == null) || this.Wb())
                {
                    try
                    {
                        source.tG();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Uses chunks of FB() bytes, or 65536 when that is 0. Reading stops only at -1, and each
        /// chunk goes to s with its real length, so a final read of 100 bytes sends exactly 100.
        /// </summary>
        private void Transfer(RCD source, int mode, RCD target)
        {
            byte[] chunk = new byte[this.FB() == 0 ? 0x10000 : this.FB()];
            while (true)
            {
                int read;
                try
                {
                    read = source.EF(chunk, 0, chunk.Length);
                }
                catch (IOException e)
                {
                    throw new RBi(RHH.X, e.Message);
                }
                if (read == -1)
                {
                    break;
                }
                this.s(chunk, 0, read, mode, target);
            }
        }

        internal bool K()
        {
            return this.n(true);
        }

        /// <summary>
        /// Searches N for the EOL bytes from BK(); with an empty EOL no line is ever found. With
        /// consume, N = "OK\r\nX" and EOL "\r\n" give index 2: dcu becomes "OK" and 4 bytes are
        /// removed, leaving "X".
        /// </summary>
        internal bool n(bool consume)
        {
            int index = -1;
            int eolLength = 0;
            byte[] eol = this.BK();
            if (eol.Length != 0)
            {
                index = this.N.z(eol);
                eolLength = eol.Length;
            }
            if ((index != -1) & consume)
            {
                byte[] data = this.N.X();
                this.dcu = this.EA(data, 0, index);
                this.N.L(0, index + eolLength);
            }
            return (index != -1);
        }

        /// <summary>
        /// Clears dcu and returns at once if N already holds a full line. Otherwise it sets
        /// dA(true), runs kk(0) and pumps base.p until dcu is filled. If the connection drops
        /// first, it throws the stored error lan or, without one, RBi Ou "Connection closed.".
        /// </summary>
        internal virtual void WS()
        {
            ((RHH)this).c();
            this.dcu = null;
            if ((this.N.T() > 0) && this.K())
            {
                return;
            }
            this.dA(true);
            this.kk(0);
            while (this.dcu == null)
            {
                if (!this.Ay())
                {
                    throw (this.lan == null) ? new RBi(Ou, "Connection closed.") : this.lan;
                }
                base.p();
            }
        }

        /// <summary>
        /// Makes the same buffered check as WS, but under r and with a single base.p pump, so dcu
        /// may still be null when it returns.
        /// </summary>
        internal virtual void NX()
        {
            lock (this.r)
            {
                ((RHH)this).c();
                this.dcu = null;
                if ((this.N.T() > 0) && this.K())
                {
                    return;
                }
                this.dA(true);
                base.p();
                this.dA(false);
            }
        }

        protected internal virtual String EA(byte[] data, int offset, int count)
        {
            return RHz.NL(data, offset, count);
        }

        /// <summary>
        /// With an empty buffer, line-mode data is already one line and becomes dcu directly.
        /// Otherwise it is appended to N, with the EOL bytes added in line mode so n can cut it. dA
        /// is reset to false only once a complete line has been taken.
        /// </summary>
        public override void GW(byte[] data, bool lineMode)
        {
            if ((this.N.T() == 0) & lineMode)
            {
                this.dcu = this.EA(data, 0, data.Length);
            }
            else
            {
                this.N.X(data);
                if (lineMode)
                {
                    this.N.q(RHz.HB(this.BK()));
                }
                if (!this.K())
                {
                    return;
                }
            }
            this.dA(false);
        }

        /// <summary>
        /// Counts sent bytes into dcz and reports the running total as direction 0, but only while
        /// no error is stored in lan.
        /// </summary>
        public override void Gy(int count, byte[] data)
        {
            if (this.lan == null)
            {
                this.dcz += count;
                this.El(0, this.dcz, data);
            }
        }

        /// <summary>
        /// Percentage of done over total: 30 of 120 gives 25, and done above total gives -1.
        /// </summary>
        internal static int M(long done, long total)
        {
            if (done > total)
            {
                return -1;
            }
            return ((int)((done * 100L) / total));
        }

        /// <summary>
        /// This and the following hooks are empty here; subclasses override them to react to
        /// errors, state changes and progress.
        /// </summary>
        public override void FG(int code, String description)
        {
        }

        public virtual void WA(int code, String description)
        {
        }

        public virtual void CE(int direction)
        {
        }

        /// <summary>
        /// Copies count bytes from offset with RHz.D before passing them to El.
        /// </summary>
        public virtual void f(int direction, long total, byte[] data, int offset, int count)
        {
            this.El(direction, total, RHz.D(data, offset, count));
        }

        public virtual void El(int direction, long total, byte[] data)
        {
        }

        public virtual void Cr(int direction)
        {
        }
    }
}
