/*
 * Stores a subpacket with tag 20 holding a 4-byte flags field plus a name string and a value
 * string. Unlike the subpackets whose last field runs to the end, both strings here are sized by
 * explicit 2-byte lengths. xA and QA therefore share one fixed layout: flags, name length, value
 * length, name bytes, value bytes.
 */
namespace talvoria
{
    internal sealed class RNY : RNT
    {
        private int flags;

        private RBx name = new RBx();

        private RBx value = new RBx();

        public RNY()
        {
            this.a(20, false);
            this.flags = 0;
        }

        public int B()
        {
            this.D();
            return this.flags;
        }

        public void n(int newFlags)
        {
            if (this.flags != newFlags)
            {
                this.flags = newFlags;
                this.n();
            }
        }

        public string J()
        {
            this.D();
            return this.name.f();
        }

        /// <summary>
        /// The name changes, and n() is called, only when v(newName) returns false; R follows the
        /// same rule for the value.
        /// </summary>
        public void J(string newName)
        {
            if (!this.name.v(newName))
            {
                this.name.q(newName);
                this.n();
            }
        }

        public string h()
        {
            this.D();
            return this.value.f();
        }

        public void R(string newValue)
        {
            if (!this.value.v(newValue))
            {
                this.value.q(newValue);
                this.n();
            }
        }

        protected internal override void xA(RBx output)
        {
            // Both strings are encoded into side buffers first, so their encoded byte counts, not
            // character counts, can be written before the bytes.
            RBx nameBuffer = new RBx();
            RBx valueBuffer = new RBx();
            RNT.J(nameBuffer, this.name.f());
            RNT.J(valueBuffer, this.value.f());
            RNT.f(output, this.flags, 4);
            RNT.f(output, nameBuffer.n(), 2);
            // Both lengths come before both bodies: a 3-byte name and a 5-byte value give 4 + 2 +
            // 2 + 3 + 5 = 16 bytes.
            RNT.f(output, valueBuffer.n(), 2);
            output.J(nameBuffer.X(), nameBuffer.n());
            output.J(valueBuffer.X(), valueBuffer.n());
        }

        protected internal override void QA()
        {
            this.flags = this.p(4);
            int nameLength = this.p(2);
            int valueLength = this.p(2);
            this.name.w();
            this.T(this.name, nameLength);
            this.value.w();
            this.T(this.value, valueLength);
        }

        public override string ToString()
        {
            base.ToString();
            this.jgs.f("\r\n\t\t\tFlags: ");
            this.jgs.o(this.B());
            this.jgs.f("\r\n\t\t\tName: ");
            this.jgs.f(this.J());
            this.jgs.f("\r\n\t\t\tValue: ");
            this.jgs.f(this.h());
            return this.jgs.f();
        }
    }
}
