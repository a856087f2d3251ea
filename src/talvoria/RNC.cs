/*
 * Stores a subpacket with tag 33: a version byte followed by fingerprint bytes. RNl.B fills it
 * using the signature's version. It derives from RNA with value kind 4, so the inherited ToString
 * prints the Bytes line before the version and fingerprint lines.
 */
namespace talvoria
{
    internal sealed class RNC : RNA
    {
        private int version;

        private RBx fingerprint = new RBx();

        public RNC()
        {
            this.s(33, 4, false);
            this.version = 4;
            this.W = 3;
        }

        public int K()
        {
            return this.version;
        }

        public void a(int value)
        {
            this.version = value;
        }

        public byte[] B()
        {
            return this.fingerprint.X();
        }

        public int v()
        {
            return this.fingerprint.n();
        }

        public void T(byte[] data, int length)
        {
            this.fingerprint.K(data, length);
        }

        protected internal override void xA(RBx output)
        {
            // Only the low 8 bits are written, so a version of 260 goes out as 4.
            output.w((char)(this.version & 255));
            output.J(this.fingerprint.X(), this.fingerprint.n());
        }

        protected internal override void QA()
        {
            this.version = this.p(1);
            this.fingerprint.w();
            // The fingerprint takes the bytes left after the one version byte.
            this.D(this.fingerprint, -1);
        }

        public override string ToString()
        {
            base.ToString();
            this.jgs.f("\r\n\t\t\tVersion: ");
            this.jgs.o(this.version);
            this.jgs.f("\r\n\t\t\tIssuer Fingerprint: ");
            RwY.NX(this.B(), this.v(), this.jgs);
            return this.jgs.f();
        }
    }
}
