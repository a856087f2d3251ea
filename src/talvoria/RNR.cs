namespace talvoria
{
    ///<summary>
    ///  Literal data packet. Tag 11.
    ///</summary>
    internal sealed class RNR : RNm
    {
        // Fields
        private int format;
        private long modificationTime;
        private RBx fileName = new RBx();
        private RBx data = new RBx();

        // Methods
        public RNR()
        {
            this.U(11);
            this.format = 98;
            this.modificationTime = RwY.U();
        }

        public int s()
        {
            this.D();
            return this.format;
        }

        public void o(int value)
        {
            if (this.format != value)
            {
                this.format = value;
                this.n();
            }
        }

        public string R()
        {
            this.D();
            return this.fileName.f();
        }

        public void I(string name)
        {
            // When RwY.IM(name) is true the name is stored and the packet marked modified even if
            // fileName.v(name) would report a match.
            if (RwY.IM(name) || !this.fileName.v(name))
            {
                this.fileName.q(name);
                this.n();
            }
        }

        public long T()
        {
            this.D();
            return this.modificationTime;
        }

        public void M(long time)
        {
            if (this.modificationTime != time)
            {
                this.modificationTime = time;
                this.n();
            }
        }

        public byte[] f()
        {
            this.D();
            return this.data.X();
        }

        public int w()
        {
            this.D();
            return this.data.n();
        }

        public void f(byte[] bs, int len)
        {
            // Unlike the other setters there is no comparison: every call marks the packet
            // modified.
            this.data.K(bs, len);
            this.n();
        }

        public override int QC()
        {
            return 2;
        }

        public int J(byte[] header)
        {
            // The result is header[1] plus 4; for example header[1] = 10 gives 14.
            return (header[1] & 0xff) + 4;
        }

        protected internal override void xA(RBx resBuf)
        {
            RNT.f(resBuf, this.format, 1);
            // With no file name a single 0 length byte is written and no name bytes follow.
            if (this.fileName.n() <= 0)
            {
                RNT.f(resBuf, 0, 1);
            }
            else
            {
                // The length byte comes from RHz.Hr applied to the name, not from the string's
                // character count.
                RNT.f(resBuf, RHz.Hr(this.fileName.f()).Length, 1);
                RNT.J(resBuf, this.fileName.f());
            }
            // Written in whole seconds, so 1500 ms is stored as 1 and decodes as 1000 ms.
            RNT.g(resBuf, this.modificationTime);
            resBuf.J(this.data.X(), this.data.n());
        }

        protected internal override void QA()
        {
            this.format = this.p(1);
            this.fileName.w();
            // The length byte just read tells T how many name bytes to take through RwY.e.
            this.T(this.fileName, this.p(1));
            this.modificationTime = this.YU();
            this.data.w();
            // A length of -1 takes everything after the time field as payload.
            this.D(this.data, -1);
        }

        protected internal override void QF()
        {
            jhb = 0;
            this.N = 0;
            int readLength = 0;
            // 131072 equals 1 << 17, the chunk size RNT.a announces with marker byte 241 for
            // new-format lengths of at least 0x20000.
            readLength = a(jha, 131072);
            // A return of 0 or below leaves N at 0.
            if (readLength > 0)
            {
                this.N = readLength;
            }
        }

        protected internal override void Qt()
        {
            // The chunk becomes the raw body and the packet state becomes parsed; N then goes back
            // to 0.
            this.I(jha, this.N);
            this.N = 0;
        }

        public override string ToString()
        {
            // Starts the text in jgs with the header line; everything below is appended to it.
            base.ToString();
            jgs.f("\r\n\tFormat: ");
            jgs.f(RwY.wc(this.s()));
            jgs.f("\r\n\tFilename: ");
            jgs.f(this.R());
            jgs.f("\r\n\tModification Date: ");
            RwY.NL(this.T(), "dd-MMM-yyyy HH:mm:ss", jgs);
            jgs.f("\r\n\tData: ");
            // The payload is shown as a placeholder when base.s() or this.U() holds; only under
            // base.s() is this.K() appended as len.
            if (base.s() || this.U())
            {
                jgs.f("[Dynamic Data]");
                if (base.s())
                {
                    jgs.f(", len = ");
                    jgs.o(this.K());
                }
            }
            else if ((this.s() == 116) || (this.s() == 117))
            {
                RwY.e(jgs, this.f(), 0, this.w());
            }
            else
            {
                RwY.NX(this.f(), this.w(), jgs);
            }
            return jgs.f();
        }
    }
}
