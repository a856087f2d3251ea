/*
 * Base for packets and subpackets: it keeps the tag, the encoded body and a three-value state that
 * links raw bytes with typed fields. State 1 (modified) means fields changed and Y() must rebuild
 * the body through the subclass's xA; state 2 (parsed) means I() loaded raw bytes and D() must run
 * the subclass's QA with the cursor jgt reset to 0; state 0 means both sides agree. QA
 * implementations read through cursor readers that h bounds-checks first, while xA implementations
 * append through the static writers. The static X and a decode and encode packet length headers.
 */
namespace talvoria
{
    internal class RNT : RBk
    {
        protected internal const int Q = 0;
        protected internal const int A = 0xfe;
        protected internal const int jgp = 0xff;
        private const int StateClean = 0;
        private const int StateModified = 1;
        private const int StateParsed = 2;
        /// <summary>
        /// Read cursor into body; Yg resets it before QA runs and every reader advances it past
        /// what it consumed.
        /// </summary>
        protected internal int jgt;
        /// <summary>
        /// Shared text buffer: YW writes the header line into it, and subclass ToString methods
        /// append to it after calling base.ToString().
        /// </summary>
        protected internal RBx jgs = new RBx();
        private bool newFormat = true;
        private int tag;
        private RBx body = new RBx();
        /// <summary>
        /// Holds 0, 1 or 2 as named by the State constants above; the methods below assign the
        /// literals directly.
        /// </summary>
        private int state;
        private bool isSubpacket;
        private bool critical;

        public RNT()
        {
            this.tag = 0;
            this.body.w();
            this.state = 0;
            this.jgt = 0;
            this.isSubpacket = false;
            this.critical = false;
        }

        public void U(int type)
        {
            // Setting a tag counts as a change, so a new packet starts in state 1 and is encoded
            // from its fields on the first Y().
            this.tag = type;
            this.state = 1;
        }

        public void a(int type, bool isCritical)
        {
            // YW uses the subpacket marker and the critical flag to choose its label and its name
            // lookup.
            this.critical = isCritical;
            this.isSubpacket = true;
            this.U(type);
        }

        public byte[] Y()
        {
            // The body is rebuilt only in state 1; in states 0 and 2 the current bytes are
            // returned as they stand, so a parsed packet gives back its raw bytes until a setter
            // runs.
            if (this.YO())
            {
                this.body.w();
                this.xA(this.body);
                this.YY();
            }
            return this.body.X();
        }

        public int g()
        {
            // Calls Y() first so the size reflects any pending re-encode.
            this.Y();
            return this.body.n();
        }

        public void I(byte[] bs, int len)
        {
            // The bytes become the body and the state becomes parsed; fields are decoded later,
            // when a getter calls D().
            this.body.K(bs, len);
            this.YE();
        }

        public bool U() => this.newFormat;

        public void T(bool isNew)
        {
            this.newFormat = isNew;
        }

        public int K() => this.tag;

        public bool B() => this.isSubpacket;

        public bool s() => this.critical;

        public virtual bool QN() => false;

        public void c()
        {
            this.body.w();
            this.YY();
            this.Yg();
        }

        protected internal virtual void QA()
        {
        }

        protected internal virtual void xA(RBx data)
        {
        }

        protected internal void D()
        {
            // QA runs only in state 2, and the state is set to 0 only after it returns, so a QA
            // that throws leaves state 2 and the next getter tries again.
            if (this.YQ())
            {
                this.Yg();
                this.QA();
                this.YY();
            }
        }

        protected internal void n()
        {
            // Subclass setters call this only on a real change; body.w() runs before the state
            // becomes modified.
            this.body.w();
            this.state = 1;
        }

        protected internal void YE()
        {
            this.state = 2;
        }

        protected internal void YY()
        {
            this.state = 0;
        }

        protected internal bool YO() => (this.state == 1);

        protected internal bool YQ() => (this.state == 2);

        protected internal int Yt() => this.jgt;

        protected internal void Yg()
        {
            this.jgt = 0;
        }

        protected internal bool Ym() => (this.jgt < this.body.n());

        protected internal int p(int len)
        {
            // Only 1 to 4 byte integers are read; any other width throws RBi 0x69, the same code h
            // uses.
            if ((len < 1) || (len > 4))
            {
                throw new RBi(0x69, RwY.It(0x69));
            }
            this.h(len);
            // A single byte is masked to 0..255; wider values come from RwY.No.
            int value = (len == 1) ? (this.body.X()[this.jgt] & 0xff) : RwY.No(this.body.X(), this.jgt, len);
            this.jgt += len;
            return value;
        }

        protected internal static void f(RBx resBuf, int val1, int len)
        {
            // Width 1 writes val1 & 0xff, so 300 becomes 44; widths 2 to 4 go through RwY.NB;
            // other widths throw RBi 0x6a.
            if ((len < 1) || (len > 4))
            {
                throw new RBi(0x6a, RwY.It(0x6a));
            }
            if (len == 1)
            {
                resBuf.Y((byte) (val1 & 0xff));
            }
            else
            {
                RwY.NB(resBuf, val1, len);
            }
        }

        protected internal long YU()
        {
            this.h(4);
            // Stored as 4-byte seconds and returned as milliseconds, so 3600 becomes 3600000.
            long seconds = RwY.No(this.body.X(), this.jgt, 4);
            this.jgt += 4;
            return (seconds * 1000L);
        }

        protected internal static void g(RBx resBuf, long timeVal)
        {
            // Integer division truncates, so 1999 ms writes 1.
            f(resBuf, (int) (timeVal / 1000L), 4);
        }

        protected internal void v(RBx dst)
        {
            // One length byte, then that many bytes; h runs before each read, so a short body
            // throws RBi 0x69 instead of reading past the end.
            this.h(1);
            int length = this.p(1);
            this.h(length);
            dst.J(this.body.AM(this.jgt), length);
            this.jgt += length;
        }

        protected internal static void s(RBx resBuf, byte[] val)
        {
            // A null or empty value throws RBi 0x6a; otherwise a 1-byte length prefix is written,
            // then the bytes.
            if ((val == null) || (val.Length == 0))
            {
                throw new RBi(0x6a, RwY.It(0x6a));
            }
            int length = val.Length;
            f(resBuf, length, 1);
            resBuf.J(val, length);
        }

        protected internal void s(RBx dst)
        {
            this.X(dst, true);
        }

        protected internal void X(RBx dst, bool ignoreFirstZero)
        {
            this.h(2);
            // The 2-byte prefix is a bit count rounded up to bytes: 1023 or 1024 bits give 128
            // bytes, and 1025 gives 129.
            int length = (this.p(2) + 7) / 8;
            this.h(length);
            RBx btemp = new RBx();
            btemp.K(this.body.AM(this.jgt), length);
            // With ignoreFirstZero, btemp.GX(1) repeats while btemp's first byte is 0; this trims
            // only the copy, and the cursor still advances by the full length.
            while (ignoreFirstZero && ((btemp.n() > 0) && (btemp.X()[0] == 0)))
            {
                btemp.GX(1);
            }
            dst.J(btemp.X(), btemp.n());
            this.jgt += length;
        }

        protected internal static void B(RBx resBuf, byte[] data, int dataLen)
        {
            if (data == null)
            {
                throw new RBi(0x6a, RwY.It(0x6a));
            }
            int bitCount = dataLen * 8;
            int byteIndex = 0;
            int bitIndex = -1;
            // bitCount starts at dataLen * 8 and drops by one for each position, scanning index 7
            // down to 0 in each byte, where RwY.IP is false, stopping at the first true. For
            // example, dataLen 2 with IP false across byte 0 and first true at index 5 of byte 1
            // gives 16 - 8 - 2 = 6; if IP is never true the count is 0.
            while ((bitIndex < 0) && (byteIndex < dataLen))
            {
                bitIndex = 7;
                while (bitIndex >= 0)
                {
                    if (RwY.IP(data[byteIndex], bitIndex))
                    {
                        break;
                    }
                    --bitIndex;
                    --bitCount;
                }
                ++byteIndex;
            }
            // Only the 2-byte count is written here, not the data.
            f(resBuf, bitCount, 2);
        }

        protected internal static void o(RBx resBuf, byte[] data, int dataLen)
        {
            if (data == null)
            {
                throw new RBi(0x6a, RwY.It(0x6a));
            }
            int bitCount = dataLen * 8;
            int byteIndex = 0;
            int bitIndex = -1;
            while ((bitIndex < 0) && (byteIndex < dataLen))
            {
                bitIndex = 7;
                while (bitIndex >= 0)
                {
                    if (RwY.IP(data[byteIndex], bitIndex))
                    {
                        break;
                    }
                    --bitIndex;
                    --bitCount;
                }
                ++byteIndex;
            }
            f(resBuf, bitCount, 2);
            // byteIndex ends one past the byte where the scan stopped, so it is stepped back and
            // the data is written starting from that byte.
            --byteIndex;
            resBuf.X(RHz.D(data, byteIndex, dataLen - byteIndex));
        }

        protected internal void D(RBx dst, int dataLen)
        {
            // A negative dataLen takes everything from jgt to body.n().
            if (dataLen < 0)
            {
                dataLen = this.body.n() - this.jgt;
            }
            this.h(dataLen);
            dst.J(this.body.AM(this.jgt), dataLen);
            this.jgt += dataLen;
        }

        protected internal void T(RBx dst, int dataLen)
        {
            if (dataLen < 0)
            {
                dataLen = this.body.n() - this.jgt;
            }
            this.h(dataLen);
            // Works like D, but the bytes go through RwY.e; RNR reads its file name this way.
            RwY.e(dst, this.body.X(), this.jgt, dataLen);
            this.jgt += dataLen;
        }

        protected internal static void J(RBx resBuf, string val)
        {
            RwY.o(resBuf, val);
        }

        protected internal void q(RBx dst)
        {
            // Reads exactly 8 bytes, matching the 8-byte check in I.
            this.D(dst, 8);
        }

        protected internal static void I(RBx resBuf, byte[] val, int valLen)
        {
            // Anything other than exactly 8 bytes throws RBi 0x6a.
            if ((val == null) || (valLen != 8))
            {
                throw new RBi(0x6a, RwY.It(0x6a));
            }
            resBuf.J(val, valLen);
        }

        protected internal void Y(RPs resBuf)
        {
            // h guarantees only 2 bytes here; the cursor then moves by whatever count resBuf.h
            // returns.
            this.h(2);
            this.jgt += resBuf.h(this.body.X(), this.jgt);
        }

        protected internal static void n(RBx resBuf, RPs val)
        {
            if (val == null)
            {
                throw new RBi(0x6a, RwY.It(0x6a));
            }
            val.L(resBuf);
        }

        protected internal void h(int bytNum)
        {
            // Every instance reader calls this before touching body, so short input surfaces as
            // RBi 0x69 with the cursor unchanged.
            if ((this.jgt + bytNum) > this.body.n())
            {
                throw new RBi(0x69, RwY.It(0x69));
            }
        }

        public static void c(RBx resBuf, RCi container, bool verbose)
        {
            // A null container writes nothing; each packet is followed by CRLF, using ToString
            // when verbose and YW otherwise.
            for (int intIndex = 0; (container != null) && (intIndex < container.T()); intIndex++)
            {
                RNT packet = (RNT) container.s(intIndex);
                resBuf.f(verbose ? packet.ToString() : packet.YW());
                resBuf.f("\r\n");
            }
        }

        public static bool mU(byte val)
        {
            int value = val & 0xff;
            // True for 224 to 254, the new-format partial body length range; 255 is excluded
            // because it introduces a 4-byte length.
            return ((value > 223) && (value < 0xff));
        }

        public static int X(byte[] rawData, bool newFormat, bool nextSize)
        {
            // rawData means different things per format: in the new format rawData[0] is the first
            // length octet, while the old-format branch takes the length type from the low bits of
            // rawData[0] and the length bytes from index 1. With nextSize the method returns how
            // many length bytes follow instead of the length.
            int first = rawData[0] & 0xff;
            if (newFormat)
            {
                if (RNT.mU(rawData[0]))
                {
                    if (nextSize)
                    {
                        return 0;
                    }
                    // Partial length is 1 << (first & 0x1f): 0xE1 gives 2 and 0xF1 gives 131072.
                    return (1 << (first & 0x1f));
                }
                if ((first >= 0xc0) && (first <= 0xdf))
                {
                    if (nextSize)
                    {
                        return 1;
                    }
                    // Two-octet form: 0xC5 then 0x10 gives (5 << 8) + 16 + 192 = 1488.
                    return (((first - 192) << 8) + (rawData[1] & 0xff)) + 0xc0;
                }
                if (first == 0xff)
                {
                    if (nextSize)
                    {
                        return 4;
                    }
                    return RwY.No(rawData, 1, 4);
                }
                if (nextSize)
                {
                    return 0;
                }
                return first;
            }
            // Old format: type 0 means 1 length byte, 1 means 2, 2 means 4, and 3 returns -1 for
            // an indeterminate length.
            int lengthSize = ((rawData[0] & 0xff) & 3);
            if (lengthSize >= 3)
            {
                return -1;
            }
            if (lengthSize == 2)
            {
                lengthSize += 2;
            }
            else
            {
                lengthSize++;
            }
            if (nextSize)
            {
                return lengthSize;
            }
            return RwY.No(rawData, 1, lengthSize);
        }

        public static void a(RBx resBuf, int val, bool newFormat)
        {
            if (newFormat && (val >= 0x20000))
            {
                // Any new-format length of at least 0x20000 is written as the single byte 241, a
                // partial length of 1 << 17.
                resBuf.Y((byte) 241);
            }
            else if (val > 0x20bf)
            {
                resBuf.Y((byte) 0xff);
                RwY.NB(resBuf, val, 4);
            }
            else if (val >= 0xc0)
            {
                // Example: 1488 gives offset 1296 and bytes 0xC5, 0x10, the inverse of the
                // two-octet case in X.
                int offset = val - 192;
                resBuf.Y((byte) ((offset >> 8) + 0xc0));
                resBuf.Y((byte) (offset & 0xff));
            }
            else
            {
                // Below 192 the length is written as a single byte.
                resBuf.Y((byte) (val & 0xff));
            }
        }

        protected internal static void q(string title, RCi container, RBx resBuf)
        {
            // A null or empty container writes nothing; otherwise a title line is written, then
            // each packet's ToString indented by two tabs.
            if ((container != null) && (container.T() > 0))
            {
                resBuf.f("\r\n\t");
                resBuf.f(title);
                resBuf.f(": ");
                for (int intIndex = 0; intIndex < container.T(); intIndex++)
                {
                    RNT packet = (RNT) container.s(intIndex);
                    resBuf.f("\r\n\t\t");
                    resBuf.f(packet.ToString());
                }
            }
        }

        public string YW()
        {
            RBx raw = new RBx();
            // Y() may re-encode before the copy; the reported len is the body size without any
            // header.
            raw.K(this.Y(), this.g());
            jgs.w();
            jgs.q(this.isSubpacket ? "subpacket type:\t" : "packet tag:\t");
            jgs.o(this.tag);
            jgs.f(",\t");
            if (this.isSubpacket)
            {
                jgs.f("critical:\t");
                jgs.f(this.critical ? "True" : "False");
                jgs.f(",\t");
            }
            // Subpackets take their name from RwY.IK and packets from RwY.Ib.
            jgs.f(this.isSubpacket ? RwY.IK(this.tag) : RwY.Ib(this.tag));
            jgs.f(",\tlen: ");
            jgs.o(raw.n());
            return jgs.f();
        }

        public override string ToString() => 
            this.YW();
    }
}
