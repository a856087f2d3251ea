namespace talvoria
{
    internal class RNA : RNT
    {
        protected internal const int E = 0;

        protected internal const int jhs = 1;

        protected internal const int O = 2;

        protected internal const int Q = 3;

        protected internal const int t = 4;

        protected internal const int g = 5;

        protected internal const int m = 6;

        /// <summary>
        /// Kind checked by CheckValueType: 1 string, 2 time, 3 key id, 4 bytes, 5 bool, 6 seconds.
        /// The 0 set by the constructor matches no accessor, and ToString prints it as unknown.
        /// </summary>
        private int valueType;

        /// <summary>
        /// Number of tabs ToString writes before the value line; RNC and RNz raise it to 3.
        /// </summary>
        protected internal int W;

        /// <summary>
        /// Reused by J() on every call instead of allocating a new buffer each time.
        /// </summary>
        private RBx textBuffer = new RBx();

        public RNA()
        {
            this.valueType = 0;
            this.W = 1;
        }

        /// <summary>
        /// Same as s, but passes only the tag to U, with no critical flag.
        /// </summary>
        public void q(int tag, int type)
        {
            this.U(tag);
            this.valueType = type;
        }

        public void s(int tag, int type, bool critical)
        {
            this.a(tag, critical);
            this.valueType = type;
        }

        public string J()
        {
            this.CheckValueType(1);
            this.textBuffer.w();
            // Builds the text from all g() stored bytes, starting at offset 0.
            RwY.e(this.textBuffer, this.Y(), 0, base.g());
            return this.textBuffer.f();
        }

        public void Y(string value)
        {
            RBx buffer = new RBx();
            this.CheckValueType(1);
            RwY.o(buffer, value);
            this.I(buffer.X(), buffer.n());
            this.YY();
        }

        public long p()
        {
            this.CheckValueType(2);
            this.Yg();
            // When Ym() reports false, nothing is read and the getter returns RwY.U(), the same
            // source RNl uses for a new creation time.
            if (!this.Ym())
            {
                return RwY.U();
            }

            return this.YU();
        }

        public void B(long time)
        {
            RBx buffer = new RBx();
            this.CheckValueType(2);
            RNT.g(buffer, time);
            this.I(buffer.X(), buffer.n());
            this.YY();
        }

        public uint e()
        {
            this.CheckValueType(6);
            this.Yg();
            // Reads the 4-byte field written by s(uint); the int is cast back, so -1 from p(4)
            // comes out as 4294967295.
            return (uint)this.p(4);
        }

        public void s(uint seconds)
        {
            RBx buffer = new RBx();
            this.CheckValueType(6);
            // A value above int.MaxValue becomes a negative int here, and e() casts it back.
            RNT.f(buffer, (int)seconds, 4);
            this.I(buffer.X(), buffer.n());
            this.YY();
        }

        public byte[] n()
        {
            this.CheckValueType(3);
            return this.Y();
        }

        public void D(byte[] keyId, int length)
        {
            this.CheckValueType(3);
            this.I(keyId, length);
            this.YY();
        }

        public byte[] c()
        {
            this.CheckValueType(4);
            return this.Y();
        }

        public int h()
        {
            this.CheckValueType(4);
            return base.g();
        }

        public void f(byte[] data, int length)
        {
            this.CheckValueType(4);
            this.I(data, length);
            this.YY();
        }

        public bool X()
        {
            this.CheckValueType(5);
            // An empty value reads as false; otherwise any nonzero first byte counts as true.
            return base.g() >= 1 && (this.Y()[0] > 0);
        }

        public void J(bool value)
        {
            RBx buffer = new RBx();
            // True is stored as the single byte 1 and false as 0, whatever kind check follows.
            buffer.Y((byte)(value != false ? 1 : 0));
            this.CheckValueType(5);
            this.I(buffer.X(), 1);
            this.YY();
        }

        private void CheckValueType(int expected)
        {
            if (expected != this.valueType)
            {
                throw new RBi(111, "The value type is not match.");
            }
        }

        public override string ToString()
        {
            // Called only for what it writes into jgs; its return value is dropped, and jgs.f() at
            // the end returns the combined text.
            base.ToString();
            this.jgs.f("\r\n");
            int indent = this.W;
            // The post-decrement writes exactly W tabs, and a W of 0 or less writes none.
            while (indent-- > 0)
            {
                this.jgs.w('\t');
            }

            // Each case calls only the getter that matches its own kind, so the kind check inside
            // those getters cannot throw here.
            switch (this.valueType)
            {
                case 1:
                    this.jgs.f("String: ");
                    this.jgs.f(this.J());
                    break;
                case 2:
                    this.jgs.f("Time: ");
                    RwY.NL(this.p(), "dd-MMM-yyyy HH:mm:ss", this.jgs);
                    break;
                case 6:
                    this.jgs.f("Time(seconds): ");
                    this.jgs.U(this.e());
                    break;
                case 3:
                    this.jgs.f("KeyId: ");
                    // Always prints 8 bytes, whatever length the stored key id has.
                    RwY.NX(this.n(), 8, this.jgs);
                    break;
                case 4:
                    this.jgs.f("Bytes: ");
                    RwY.NX(this.c(), this.h(), this.jgs);
                    break;
                case 5:
                    this.jgs.f("Bool: ");
                    this.jgs.f(this.X() ? "True" : "False");
                    break;
                default:
                    this.jgs.f("Unknown value type!!!");
                    break;
            }

            return this.jgs.f();
        }
    }
}
