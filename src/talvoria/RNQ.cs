/*
 * Stores a subpacket with tag 5 holding two one-byte fields, level then amount, written and read
 * in that order. As in the other subpacket classes, getters call D() before returning, and setters
 * call n() only when the stored value changes.
 */
namespace talvoria
{
    internal sealed class RNQ : RNT
    {
        private int level;

        private int amount;

        public RNQ()
        {
            this.a(5, false);
            this.level = 0;
            this.amount = 0;
        }

        public int g()
        {
            this.D();
            return this.level;
        }

        public void s(int value)
        {
            if (this.level != value)
            {
                this.level = value;
                this.n();
            }
        }

        public int s()
        {
            this.D();
            return this.amount;
        }

        public void R(int value)
        {
            if (this.amount != value)
            {
                this.amount = value;
                this.n();
            }
        }

        protected internal override void xA(RBx output)
        {
            // QA reads these back with p(1) in the same order, so swapping the two writes would
            // swap the fields on reload.
            RNT.f(output, this.level, 1);
            RNT.f(output, this.amount, 1);
        }

        protected internal override void QA()
        {
            this.level = this.p(1);
            this.amount = this.p(1);
        }

        public override string ToString()
        {
            base.ToString();
            this.jgs.f("\r\n\t\t\tLevel: ");
            this.jgs.o(this.g());
            this.jgs.f("\r\n\t\t\tAmount: ");
            this.jgs.o(this.s());
            return this.jgs.f();
        }
    }
}
