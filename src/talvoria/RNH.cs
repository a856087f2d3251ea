/*
 * Stores a subpacket with tag 29: a one-byte code followed by a reason string. RNl reads it
 * through sM and sd and writes it through z and uv. As in the sibling subpackets, getters call D()
 * first and setters call n() only on change.
 */
namespace talvoria
{
    internal sealed class RNH : RNT
    {
        private int code;

        private RBx reason = new RBx();

        public RNH()
        {
            this.a(29, false);
            this.code = 0;
        }

        public int a()
        {
            this.D();
            return this.code;
        }

        public void a(int value)
        {
            if (this.code != value)
            {
                this.code = value;
                this.n();
            }
        }

        public string e()
        {
            this.D();
            return this.reason.f();
        }

        /// <summary>
        /// The reason is replaced, and n() called, only when v(value) returns false.
        /// </summary>
        public void I(string value)
        {
            if (!this.reason.v(value))
            {
                this.reason.q(value);
                this.n();
            }
        }

        protected internal override void xA(RBx output)
        {
            RNT.f(output, this.code, 1);
            RNT.J(output, this.reason.f());
        }

        protected internal override void QA()
        {
            this.code = this.p(1);
            this.reason.w();
            // xA writes no length before the string, so -1 is passed here in place of a count.
            this.T(this.reason, -1);
        }

        public override string ToString()
        {
            base.ToString();
            this.jgs.f("\r\n\t\t\tCode: ");
            this.jgs.o(this.a());
            this.jgs.f("\r\n\t\t\tReason: ");
            this.jgs.f(this.e());
            return this.jgs.f();
        }
    }
}
