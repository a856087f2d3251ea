/*
 * Buffers incoming socket bytes in a circular array and cuts them into chunks for the owner eul:
 * CR/LF-terminated lines in line mode, delimiter-terminated pieces, or size-limited blocks. Bytes
 * enter through M, ES or D, which advance the write index euu and then run Dispatch. Dispatch
 * reads from the read index w, using the scan index H, and passes each chunk to Gx. Outgoing bytes
 * go through Y, either to an attached filter evr or to the subclass's Ar. Connection state is kept
 * in euv (1 connected, 2 peer closed), and most changes to it are made while holding the lock
 * object r.
 */
namespace talvoria
{
    internal abstract class iDQ : RHH, iPx
    {
        public const int N = 100;
        public const int euf = 101;
        public const int C = 102;
        public const int P = 104;
        /// <summary>
        /// Error code that e throws when a socket exists and is already connected.
        /// </summary>
        public const int O = 106;
        public const int i = 135;
        public const int eug = 5001;
        public const int l = 5002;
        private const int OneSecondMs = 1000;
        /// <summary>
        /// t, E and R have the same values as the codes thrown for a connect that is still pending,
        /// a send while unconnected, and a connection dropped during a waiting connect.
        /// </summary>
        public const int t = 1105;
        public const int E = 1117;
        public const int euh = 1119;
        public const int R = 1120;
        public const int y = 15;
        /// <summary>
        /// Same value as the 60000 ms window after which CurrentRate restarts its measurement.
        /// </summary>
        public const long eui = 60000L;
        protected const int G = 0;
        protected const int euj = 1;
        /// <summary>
        /// The values 0, 1 and 2 match the states stored in euv: p() treats 1 as connected, and D
        /// sets 2 when a read returns nothing.
        /// </summary>
        protected const int euk = 0;
        protected const int j = 1;
        protected const int x = 2;
        protected iVw eul;
        /// <summary>
        /// Active socket. n() reports "not connected" when it is null, and Dispatch stops its loop
        /// if this reference changes while chunks are being delivered.
        /// </summary>
        protected System.Net.Sockets.Socket eum;
        /// <summary>
        /// Socket given at construction or by mF, kept apart from eum.
        /// </summary>
        protected System.Net.Sockets.Socket eun;
        /// <summary>
        /// Send permission for Y. A send that is not forced is refused unless this is true, and
        /// every send clears it again.
        /// </summary>
        protected bool euo;
        protected int euq;
        /// <summary>
        /// Ring buffer for received bytes. Valid data runs from w up to, but not including, euu,
        /// with wrap-around.
        /// </summary>
        protected byte[] eus;
        /// <summary>
        /// Optional reusable output array. When it is set, the extractors return it and store the
        /// real length in eul.HV instead of allocating a new array.
        /// </summary>
        protected byte[] eut;
        /// <summary>
        /// Read index: the first byte not yet delivered.
        /// </summary>
        protected int w;
        /// <summary>
        /// Scan index: how far extraction has looked ahead of w. It becomes the new w when a chunk
        /// is delivered.
        /// </summary>
        protected int H;
        /// <summary>
        /// Write index: the next free slot for received bytes.
        /// </summary>
        protected int euu;
        protected int euv;
        /// <summary>
        /// Set once D has stored received data. GE uses it to decide which buffer the filter reads
        /// first.
        /// </summary>
        protected bool euw;
        protected bool eux;
        protected System.Threading.Thread euy;
        /// <summary>
        /// Error passed to Gk when the close notification is sent after a drain.
        /// </summary>
        protected RBi euz;
        protected bool eva;
        protected bool evb;
        protected bool L;
        private int connectMode;
        private bool firstOption;
        private bool secondOption;
        private bool lineMode;
        private int maxChunkSize;
        private bool thirdOption;
        protected long evh;
        protected long evi;
        private long maxBytesPerSecond;
        private long rateWindowStart;
        protected long evl;
        /// <summary>
        /// Re-entrancy guard. A handler that receives a chunk and triggers another dispatch is
        /// turned away instead of nesting.
        /// </summary>
        private bool dispatching;
        private bool closeOnDetach;
        private bool stopFilterOnDetach;
        protected bool evq;
        protected bool A;
        protected iPU evr;
        /// <summary>
        /// Scratch receive buffer used while a filter is attached.
        /// </summary>
        protected byte[] evs;
        private System.Collections.Hashtable filterState;
        /// <summary>
        /// Force flag that Ei uses for its sends, and the blocking mode that yj restores on eum.
        /// </summary>
        protected bool eup = true;
        /// <summary>
        /// Master switch for delivery. When it is false, Dispatch leaves the buffered data in
        /// place.
        /// </summary>
        protected bool eur = true;
        protected bool evc = true;
        private int chunkSize = 2048;
        /// <summary>
        /// Holds CR (13) or LF (10) after a line is cut, so that a following LF of a CR LF pair can
        /// be skipped, even if it arrives later.
        /// </summary>
        private int lastLineTerminator = -1;
        private byte[] delimiter = RHH.kzw;
        /// <summary>
        /// The 65537-byte ring can hold at most 65536 pending bytes, because e() always leaves one
        /// slot empty. This is what lets s() tell full from empty.
        /// </summary>
        public iDQ(iVw owner, System.Net.Sockets.Socket socket, object syncRoot) : base(syncRoot)
        {
            this.eul = owner;
            this.eun = socket;
            eus = new byte[65537];
        }

        /// <summary>
        /// Drops the owner and socket references before the base disposal runs.
        /// </summary>
        public override void kt(bool disposing)
        {
            this.eul = null;
            this.eun = null;
            base.kt(disposing);
        }

        /// <summary>
        /// Closes any current connection, which also sends the close notification if eum was set.
        /// It then clears eum and stores the new socket in eun.
        /// </summary>
        public void mF(object socket)
        {
            Gu(false, false);
            this.eum = null;
            this.eun = (System.Net.Sockets.Socket)socket;
        }

        public void h(object socket)
        {
            this.eum = (System.Net.Sockets.Socket)socket;
        }

        public object Nm()
        {
            return eum;
        }

        public bool n()
        {
            return eum == null;
        }

        public bool h()
        {
            lock (r)
            {
                return eur;
            }
        }

        /// <summary>
        /// Turning delivery back on runs a drain pass, so data buffered while it was off is
        /// delivered at once.
        /// </summary>
        public void Gy(bool enabled)
        {
            lock (r)
            {
                eur = enabled;
                if (enabled)
                {
                    yb();
                }
            }
        }

        public bool Nb()
        {
            return firstOption;
        }

        public void my(bool value)
        {
            firstOption = value;
        }

        public bool yA()
        {
            return secondOption;
        }

        public void mm(bool value)
        {
            secondOption = value;
        }

        public bool yt()
        {
            return lineMode;
        }

        /// <summary>
        /// Each of these delivery settings re-runs a drain pass under the lock when delivery is
        /// enabled, so the new rule applies to data already buffered.
        /// </summary>
        public void md(bool value)
        {
            lock (r)
            {
                lineMode = value;
                if (eur)
                {
                    yb();
                }
            }
        }

        public byte[] yS()
        {
            lock (r)
            {
                return delimiter;
            }
        }

        public void Gl(byte[] value)
        {
            lock (r)
            {
                delimiter = value;
                if (eur)
                {
                    yb();
                }
            }
        }

        public int yW()
        {
            lock (r)
            {
                return this.chunkSize;
            }
        }

        /// <summary>
        /// Sizes at or above the ring length grow the ring to size+1, because one slot stays empty.
        /// For example, size 70000 on the 65537-byte ring gives a 70001-byte array. The pending
        /// bytes move to index 0, w becomes 0, H keeps its distance from w, and euu becomes the
        /// pending count.
        /// </summary>
        public void mS(int size)
        {
            lock (r)
            {
                if (size >= eus.Length)
                {
                    int pending = p(euu, -this.w);
                    int scanned = p(this.H, -this.w);
                    byte[] grown = new byte[size + 1];
                    I(grown, pending);
                    eus = grown;
                    this.w = 0;
                    this.H = scanned;
                    euu = pending;
                }
                this.chunkSize = size;
                if (eur)
                {
                    yb();
                }
            }
        }

        public int ym()
        {
            lock (r)
            {
                return this.maxChunkSize;
            }
        }

        public void GC(int size)
        {
            lock (r)
            {
                this.maxChunkSize = size;
                if (eur)
                {
                    yb();
                }
            }
        }

        public bool yG()
        {
            return eva;
        }

        /// <summary>
        /// Changing eva also clears evb. The close after a drain in Dispatch needs both flags to be
        /// set.
        /// </summary>
        public void GF(bool value)
        {
            evb = false;
            eva = value;
        }

        public bool yV()
        {
            return L;
        }

        public void Gt(bool value)
        {
            L = value;
        }

        public int yH()
        {
            return euq;
        }

        public bool yl()
        {
            return thirdOption;
        }

        public void mQ(bool value)
        {
            thirdOption = value;
        }

        public long Nj()
        {
            return maxBytesPerSecond;
        }

        public void mO(long value)
        {
            maxBytesPerSecond = value;
        }

        public bool NZ()
        {
            return evc;
        }

        public void mE(bool value)
        {
            evc = value;
        }

        /// <summary>
        /// When a filter is attached, refreshes the saved state from it, so the caller sees current
        /// values.
        /// </summary>
        public System.Collections.Hashtable B()
        {
            if (evr != null)
            {
                filterState = evr.NN();
            }
            return filterState;
        }

        /// <summary>
        /// Sets the delimiter, chunk size and delivery flag without taking the lock and without
        /// running a dispatch pass.
        /// </summary>
        public void v(byte[] newDelimiter, int newChunkSize, bool enabled)
        {
            delimiter = newDelimiter;
            this.chunkSize = newChunkSize;
            eur = enabled;
        }

        /// <summary>
        /// Copies only as much as the contiguous free space reported by e(). For example, with
        /// euu=65530 and w=100, only 7 of 20 bytes are taken. The caller must offer the rest again.
        /// Delivery then runs a non-draining dispatch pass.
        /// </summary>
        public int M(byte[] data, int offset, int count)
        {
            int copied = System.Math.Min(count, this.e());
            System.Array.Copy((System.Array)data, offset, (System.Array)eus, euu, copied);
            eul.v(1, data, offset, copied);
            euu = p(euu, copied);
            f();
            return copied;
        }

        public void f()
        {
            Dispatch(false);
        }

        public void yb()
        {
            Dispatch(true);
        }

        /// <summary>
        /// Refuses a second connect while eum exists: code P if it is connected, 1105 if it is
        /// still pending. A nonzero eul.C makes the connect wait for completion.
        /// </summary>
        public void e(bool connect)
        {
            lock (r)
            {
                if (connect && eum != null)
                {
                    if (eum.Connected)
                    {
                        throw new RBi(iDQ.P, "Already connected. If you want to rtorlelix, close the current connection first.");
                    }
                    else
                    {
                        throw new RBi(1105, "Already connecting. If you want to rtorlelix, close the current connection first.");
                    }
                }
                Gu(connect, eul.C != 0);
            }
        }

        public void Gu(bool connect, bool waitForConnect)
        {
            if (connect)
            {
                // Waiting gives connectMode 0, so the loop below blocks. v() and v(RBi) then
                // release the waiter and record any error.
                this.connectMode = (!waitForConnect) ? 1 : 0;
                euo = false;
                try
                {
                    rF();
                    if (connectMode == 0)
                    {
                        // Pumps eul.p() until euv reaches 1. If eum turns null meanwhile, the
                        // attempt was torn down, and the loop fails with code 1120.
                        while (!p())
                        {
                            if (eum == null)
                            {
                                throw new RBi(1120, "Connection dropped by remote host.");
                            }
                            eul.p();
                        }
                    }
                }
                catch (RBi ex)
                {
                    // The close notification is sent only if the peer had already closed and
                    // undelivered bytes remain.
                    bool notifyClosed = euv == 2 && this.s();
                    K();
                    if (notifyClosed)
                    {
                        this.Gk(euz);
                    }
                    throw ex;
                }
            }
            else
            {
                // Disconnecting when no socket exists does nothing and sends no notification.
                if (eum == null)
                {
                    return;
                }
                K();
                this.Gk(euz);
            }
        }

        public void GO(byte[] data)
        {
            Ei(data, 0, data.Length);
        }

        /// <summary>
        /// Fails with 1117 when not connected. Otherwise it sends with flags 1, forced according to
        /// eup.
        /// </summary>
        public void Ei(byte[] data, int offset, int count)
        {
            lock (r)
            {
                if (eum == null)
                {
                    throw new RBi(1117, "Action impossible while not connected.");
                }
            }
            Y(data, offset, count, 1, eup);
        }

        public void rt(byte[] data, int offset, int count, int flags)
        {
            Y(data, offset, count, flags, true);
        }

        /// <summary>
        /// A forced send ignores euo. A non-forced send without permission notifies eul through T
        /// and then throws 135.
        /// </summary>
        public void Y(byte[] data, int offset, int count, int flags, bool force)
        {
            lock (r)
            {
                if (!euo && !force)
                {
                    T();
                    throw new RBi(135, "Operation would block.");
                }
                euo = false;
            }
            // Reports the outgoing bytes to the owner (direction 0; received data uses 1) before
            // they are sent.
            eul.v(0, data, offset, count);
            if (evr != null)
            {
                // While a filter is attached, it takes over the send and Ar is skipped.
                evr.yZ(data, offset, count, flags);
                return;
            }
            Ar(data, offset, count, flags, force);
        }

        /// <summary>
        /// Copies count bytes starting at w, handling wrap-around. For example, on the 65537-byte
        /// ring with w=65530 and count 10, 7 bytes come from the end and the remaining 3 from index
        /// 0.
        /// </summary>
        protected void I(byte[] target, int count)
        {
            if (euu > this.w)
            {
                System.Array.Copy((System.Array)eus, this.w, (System.Array)target, 0, count);
                return;
            }
            if (this.w + count <= eus.Length)
            {
                System.Array.Copy((System.Array)eus, this.w, (System.Array)target, 0, count);
                return;
            }
            System.Array.Copy((System.Array)eus, this.w, (System.Array)target, 0, eus.Length - this.w);
            int rest = count - (eus.Length - this.w);
            System.Array.Copy((System.Array)eus, 0, (System.Array)target, eus.Length - this.w, rest);
        }

        /// <summary>
        /// Searches for pattern from H onward. Returns the bytes before the delimiter and sets
        /// found, or returns a size-limited block without found, or returns null if neither is
        /// possible yet. H keeps its position, so the next call resumes where this one stopped.
        /// </summary>
        protected byte[] g(byte[] pattern, ref bool found)
        {
            int candidate = this.H;
            int step = 0;
            int patternLength = pattern.Length;
            byte[] result = null;
            int limit = yW();
            // The size limit is chunkSize, reduced to maxChunkSize when that is positive.
            if (ym() > 0)
            {
                limit = System.Math.Min(ym(), limit);
            }
            // The first pass tests H itself (step 0), and later passes advance one byte. U returns
            // -1 once fewer than pattern.Length bytes remain, so a delimiter split across reads is
            // waited for.
            while ((candidate = U(this.H, step, patternLength)) != -1)
            {
                this.H = candidate;
                // Once limit bytes have been scanned without a match, exactly limit bytes are
                // returned and the delimiter is not consumed.
                if (limit > 0 && p(this.H, -this.w) == limit)
                {
                    if (eut != null)
                    {
                        result = eut;
                        eul.HV = limit;
                    }
                    else
                    {
                        result = new byte[limit];
                    }
                    I(result, limit);
                    break;
                }
                int pos = this.H;
                int matched = 0;
                // Compares pattern bytes one by one, wrapping pos through p.
                for (; matched < patternLength && eus[pos] == pattern[matched]; pos = p(pos, 1), matched++)
                {
                }
                if (matched == patternLength)
                {
                    // The length leaves out the delimiter, which is still consumed because H moves
                    // past it. For example, "ab\r\n" at w=0 with delimiter "\r\n" matches at H=2,
                    // so pos=4 and length=2.
                    int length = p(pos, -this.w) - patternLength;
                    if (eut != null)
                    {
                        result = eut;
                        eul.HV = length;
                    }
                    else
                    {
                        result = new byte[length];
                    }
                    I(result, length);
                    this.H = pos;
                    found = true;
                    break;
                }
                step = 1;
            }
            return result;
        }

        /// <summary>
        /// Returns position+offset (wrapped), or -1 if fewer than needed bytes lie between that
        /// point and euu. With needed 0 it never returns -1.
        /// </summary>
        protected int U(int position, int offset, int needed)
        {
            int next = p(position, offset);
            if (p(euu, -next) < needed)
            {
                return -1;
            }
            return next;
        }

        /// <summary>
        /// Handles only one wrap, so |delta| must be smaller than eus.Length. For example, with
        /// length 65537, 65530+10 gives 3 and 2-5 gives 65534.
        /// </summary>
        protected int p(int position, int delta)
        {
            int result = position + delta;
            if (result < 0)
            {
                result += eus.Length;
            }
            else if (result >= eus.Length)
            {
                result -= eus.Length;
            }
            return result;
        }

        /// <summary>
        /// Line mode. Finds the first CR or LF from H and returns the line without its terminator.
        /// It returns null if no terminator is buffered yet.
        /// </summary>
        protected byte[] U()
        {
            int next = this.H;
            int step = 0;
            byte[] line = null;
            while ((next = U(this.H, step, 1)) != -1)
            {
                this.H = next;
                int ch = eus[this.H];
                if (ch == 10 || ch == 13)
                {
                    this.H = p(this.H, 1);
                    // For example, "hi\n" at w=0: LF is at 2, H becomes 3, and length is 3-0-1=2.
                    int length = p(this.H, -this.w) - 1;
                    if (eut != null)
                    {
                        line = eut;
                        eul.HV = length;
                    }
                    else
                    {
                        line = new byte[length];
                    }
                    I(line, length);
                    this.lastLineTerminator = ch;
                    break;
                }
                step = 1;
            }
            return line;
        }

        /// <summary>
        /// Fallback extractor. Returns a full block once the size limit is buffered. With no
        /// delimiter, it returns everything pending. Otherwise it returns null and waits for more
        /// data.
        /// </summary>
        protected byte[] g()
        {
            byte[] chunk;
            int limit = yW();
            if (ym() > 0)
            {
                limit = System.Math.Min(ym(), limit);
            }
            if (p(euu, -this.w) >= limit)
            {
                if (eut != null)
                {
                    chunk = eut;
                    eul.HV = limit;
                }
                else
                {
                    chunk = new byte[limit];
                }
                I(chunk, limit);
                // Only limit bytes are taken. Any bytes beyond stay for the next pass.
                this.H = p(this.w, limit);
                return chunk;
            }
            if (delimiter.Length == 0)
            {
                int length = p(euu, -this.w);
                if (eut != null)
                {
                    chunk = eut;
                    eul.HV = length;
                }
                else
                {
                    chunk = new byte[length];
                }
                I(chunk, length);
                this.H = euu;
                return chunk;
            }
            return null;
        }

        /// <summary>
        /// Returns the contiguous free space from euu, not the total free space. For example, with
        /// w=0, euu=10 and length 65537, it returns 65526: the slot before w is kept empty. With
        /// euu=5 and w=20, it returns 14.
        /// </summary>
        protected int e()
        {
            int free;
            if (euu >= this.w)
            {
                free = eus.Length - euu;
                if (this.w == 0)
                {
                    free--;
                }
            }
            else
            {
                free = this.w - euu - 1;
            }
            return free;
        }

        /// <summary>
        /// The buffer is empty exactly when the read and write indexes meet.
        /// </summary>
        protected bool s()
        {
            return !(this.w == euu);
        }

        protected bool p()
        {
            lock (r)
            {
                return euv == 1;
            }
        }

        /// <summary>
        /// Detaches any filter and saves its state. The filter is stopped only in state 1. The
        /// subclass then closes the socket through rt.
        /// </summary>
        protected void K()
        {
            lock (r)
            {
                if (evr != null)
                {
                    if (euv != 0 && euv != 2)
                    {
                        evr.Ny();
                    }
                    filterState = evr.NN();
                    evr = null;
                    evs = null;
                    A = (evq = false);
                }
                rt();
            }
        }

        /// <summary>
        /// Completion path for a connect. In waiting mode it calls RBR.s(r) for the blocked caller.
        /// It then reports success through GQ(null) and calls rC if a socket is present.
        /// </summary>
        protected void v()
        {
            if (connectMode == 0)
            {
                RBR.s(r);
            }
            eul.kQ(0);
            this.GQ(null);
            if (eum != null)
            {
                rC();
            }
        }

        /// <summary>
        /// Failure path for a connect. Only the first error is stored in eul.lan, and only in
        /// waiting mode.
        /// </summary>
        protected void v(RBi error)
        {
            if (connectMode == 0 && eul.lan == null)
            {
                eul.lan = error;
            }
            this.GQ(error);
            RBR.s(r);
        }

        /// <summary>
        /// Throttle. While the measured rate is above maxBytesPerSecond it pumps eul.p(). When no
        /// limit is set, it returns at once, because CurrentRate gives -1.
        /// </summary>
        protected void I()
        {
            long rate = CurrentRate();
            if (rate < 0L)
            {
                return;
            }
            while (rate > maxBytesPerSecond)
            {
                eul.p();
                rate = CurrentRate();
            }
        }

        /// <summary>
        /// Handles the result of a read of received bytes. A positive count is stored or handed on.
        /// Zero or less marks the peer as closed if a connection existed. Either way a drain pass
        /// follows.
        /// </summary>
        protected void D(int received)
        {
            try
            {
                if (received > 0)
                {
                    evi += (long)received;
                    if (evr != null)
                    {
                        // The first read after attaching a filter, when nothing had been received
                        // yet, hands the filter bytes from the ring at w. Later reads hand it the
                        // bytes in evs.
                        if (evq)
                        {
                            evr.EG(eus, this.w, received);
                            evq = false;
                        }
                        else
                        {
                            evr.EG(evs, 0, received);
                        }
                        // The filter consumed the data, so nothing is added to the ring.
                        received = 0;
                    }
                    // A filter was detached (A set). Bytes read into evs are moved into the ring,
                    // and the filter references are cleared.
                    if (A)
                    {
                        if (evs != null)
                        {
                            System.Array.Copy((System.Array)evs, 0, (System.Array)eus, euu, received);
                        }
                        else
                        {
                            received = 0;
                        }
                        A = false;
                        filterState = null;
                        evr = null;
                        evs = null;
                    }
                    if (evr == null)
                    {
                        eul.v(1, eus, euu, received);
                    }
                    euu = p(euu, received);
                    euw = true;
                }
                else if (euv != 0)
                {
                    euv = 2;
                }
                yb();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Delivers every chunk that can be cut. drain=true passes also complete a close after the
        /// peer closed and call rl while connected. drain=false passes do only the cutting.
        /// </summary>
        private void Dispatch(bool drain)
        {
            // Draining is skipped before any connection state exists.
            if (drain && euv == 0)
            {
                return;
            }
            // When eul.cjn names a thread, only that thread dispatches. A nested call or another
            // thread calls RBR.s(r) and returns.
            if (dispatching || (eul.cjn != null && System.Threading.Thread.CurrentThread != eul.cjn))
            {
                RBR.s(r);
                return;
            }
            dispatching = true;
            try
            {
                object socket = eum;
                while (socket == eum)
                {
                    if (this.lastLineTerminator != -1)
                    {
                        if (!this.s())
                        {
                            break;
                        }
                        // Skips the LF of a CR LF pair. U with needed 0 just advances one byte,
                        // with wrap-around.
                        if (this.lastLineTerminator == 13 && eus[this.H] == 10)
                        {
                            this.w = (this.H = U(this.H, 1, 0));
                        }
                        this.lastLineTerminator = -1;
                    }
                    if (!eur)
                    {
                        break;
                    }
                    byte[] chunk;
                    if (this.s())
                    {
                        // Line mode is tried first, then the delimiter, then size or whole-buffer
                        // chunks. After each delivery the loop restarts, because a handler may
                        // have changed settings.
                        if (yt())
                        {
                            if ((chunk = U()) != null)
                            {
                                this.w = this.H;
                                // Advances w past the delivered bytes and reports the length. When
                                // the shared eut array was used, that is eul.HV.
                                eul.kQ((chunk == eut) ? eul.HV : chunk.Length);
                                this.Gx(chunk, true);
                                continue;
                            }
                        }
                        if (delimiter.Length != 0)
                        {
                            bool found = false;
                            chunk = g(delimiter, ref found);
                            if (chunk != null)
                            {
                                this.w = this.H;
                                eul.kQ((chunk == eut) ? eul.HV : chunk.Length);
                                this.Gx(chunk, found);
                                continue;
                            }
                        }
                        if ((chunk = g()) != null)
                        {
                            this.w = this.H;
                            eul.kQ((chunk == eut) ? eul.HV : chunk.Length);
                            this.Gx(chunk, false);
                            continue;
                        }
                    }
                    // If the peer closed during a drain, a remaining fragment that can never be
                    // completed is discarded.
                    if (!drain || euv != 2)
                    {
                        break;
                    }
                    this.w = (this.H = euu);
                    break;
                }
            }
            finally
            {
                dispatching = false;
                // Closes the connection once the buffer is empty, when both eva and evb are set.
                if (eva && evb && !this.s())
                {
                    evb = false;
                    Gu(false, false);
                }
            }
            // After the peer closed and all data is delivered, tears down the connection and sends
            // the close notification once.
            if (drain && euv == 2 && !this.s())
            {
                K();
                this.Gk(euz);
                euz = null;
            }
            if (drain && euv == 1)
            {
                rl();
            }
        }

        /// <summary>
        /// Returns bytes per second counted in evh since rateWindowStart, treating the time
        /// difference as milliseconds. For example, 5000 bytes over 2500 ms gives 2000. It returns
        /// -1 when no limit is set. The window restarts when more than 60000 ms have passed since
        /// evl.
        /// </summary>
        private long CurrentRate()
        {
            long now, rate;
            lock (r)
            {
                now = RBH.B();
                if (now - evl > 60000L)
                {
                    rateWindowStart = (rate = now);
                    evl = rate;
                    evh = 0L;
                }
                if (maxBytesPerSecond <= 0L)
                {
                    rate = -1L;
                }
                else if (now - rateWindowStart <= 0L)
                {
                    rate = 0L;
                }
                else
                {
                    if (evh < 0L)
                    {
                        evh = 0L;
                    }
                    rate = (long)((double)evh / (((double)now - rateWindowStart) / 1000.0));
                }
            }
            return rate;
        }

        /// <summary>
        /// Socket operations that subclasses must override. These base versions throw
        /// NotSupportedException.
        /// </summary>
        protected virtual bool c()
        {
            throw new System.NotSupportedException();
        }

        protected virtual void rF()
        {
            throw new System.NotSupportedException();
        }

        protected virtual void rt()
        {
            throw new System.NotSupportedException();
        }

        public virtual void rl()
        {
            throw new System.NotSupportedException();
        }

        public virtual void Ar(byte[] data, int offset, int count, int flags, bool force)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Overridable event hooks. By default each one forwards to the owner eul; Gk skips this if
        /// eul was already cleared.
        /// </summary>
        public virtual void GQ(RBi error)
        {
            eul.TB(error);
        }

        public virtual void Gk(RBi error)
        {
            if (eul != null)
            {
                eul.TJ(error);
            }
        }

        public virtual void Gx(byte[] data, bool complete)
        {
            eul.ta(data, complete);
        }

        public virtual void GP(RBi error)
        {
            eul.Th(error);
        }

        public virtual void rC()
        {
            eul.Tn();
        }

        public virtual void T()
        {
            eul.TR();
        }

        public virtual void Gi(int code, byte[] data)
        {
            eul.Gy(code, data);
        }

        /// <summary>
        /// Same as M, but runs a draining pass, so it can also finish close handling and call rl.
        /// </summary>
        public int ES(byte[] data, int offset, int count)
        {
            int copied = System.Math.Min(count, this.e());
            System.Array.Copy((System.Array)data, offset, (System.Array)eus, euu, copied);
            eul.v(1, data, offset, copied);
            euu = p(euu, copied);
            yb();
            return copied;
        }

        /// <summary>
        /// Sends through Ar with force set, and remembers code for dx to report back later.
        /// </summary>
        public void AN(byte[] data, int offset, int count, int flags, int code)
        {
            Ar(data, offset, count, flags, true);
            euq = code;
        }

        public void dx(byte[] data)
        {
            this.Gi(euq, data);
        }

        public void di(RBi error)
        {
        }

        public void NF()
        {
        }

        /// <summary>
        /// Called when the filter detaches. Marks the detach for D, saves the filter state, and
        /// calls RBR.s(r). If closeOnDetach is set, the connection is marked as closed by the peer.
        /// </summary>
        public void db(bool close)
        {
            lock (r)
            {
                A = true;
                evq = false;
                if (evr != null)
                {
                    filterState = evr.NN();
                    evr = null;
                }
                RBR.s(r);
            }
            if (close && closeOnDetach)
            {
                euv = 2;
            }
        }

        public void Nt()
        {
            eul.p();
        }

        public iPU yZ()
        {
            return evr;
        }

        public void GA(bool value)
        {
            closeOnDetach = value;
        }

        public bool yx()
        {
            return closeOnDetach;
        }

        public void GW(bool value)
        {
            stopFilterOnDetach = value;
        }

        public bool yu()
        {
            return stopFilterOnDetach;
        }

        /// <summary>
        /// Attaches a filter. The socket is switched to blocking, and a 20480-byte scratch buffer
        /// is allocated. If data had already been received, the dispatch guard is reset and rl is
        /// called.
        /// </summary>
        public void GE(iPU filter)
        {
            eum.Blocking = true;
            evs = new byte[20480];
            evq = !euw;
            A = false;
            evr = filter;
            evr.Sr(this);
            if (euw)
            {
                dispatching = false;
                rl();
            }
        }

        /// <summary>
        /// Detaches the filter: either it is asked to stop, or it is dropped at once, depending on
        /// stopFilterOnDetach. The code then pumps eul.p() until evr is null, and finally restores
        /// the blocking mode from eup.
        /// </summary>
        public void yj()
        {
            lock (r)
            {
                if (evr != null)
                {
                    if (stopFilterOnDetach)
                    {
                        evr.Ny();
                    }
                    else
                    {
                        filterState = evr.NN();
                        evr = null;
                        A = true;
                        evq = false;
                    }
                }
                while (evr != null)
                {
                    eul.p();
                }
            }
            if (eum != null)
            {
                eum.Blocking = eup;
            }
        }

        public bool yi()
        {
            return euw;
        }

        public void GN(bool value)
        {
            euw = value;
        }
    }
}
