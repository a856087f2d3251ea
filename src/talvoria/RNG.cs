/*
 * Models the one-pass signature packet: version, signature type, hash and public-key algorithm
 * ids, an 8-byte key id and a nested flag. Every getter calls D() first, so fields come from the
 * raw body through QA only when the packet was parsed and not yet decoded. Every setter checks for
 * a real change before calling n(), so the body is rebuilt by xA on the next encode. xA and QA
 * walk the fields in the same byte order and must change together.
 */
namespace talvoria
{
    using System;

    ///<summary>
    ///  One-pass signing packet. Tag 4.
    ///</summary>
    internal sealed class RNG : RNT
    {
        // Fields
        private int version;
        private int signatureType;
        private int publicKeyAlgorithm;
        private int hashAlgorithm;
        private bool nested;
        private RBx keyId = new RBx();

        // Methods
        public RNG()
        {
            // base. is required because RNG declares its own U(int), which sets the signature
            // type; a bare U(4) would change signatureType instead of the tag.
            base.U(4);
            this.version = 3;
            this.signatureType = 0;
            this.publicKeyAlgorithm = 1;
            this.hashAlgorithm = 2;
            this.nested = false;
        }

        public int o()
        {
            this.D();
            return this.version;
        }

        public int B()
        {
            this.D();
            return this.signatureType;
        }

        public void U(int i)
        {
            if (this.signatureType != i)
            {
                this.signatureType = i;
                this.n();
            }
        }

        public int p()
        {
            this.D();
            return this.publicKeyAlgorithm;
        }

        public void T(int i)
        {
            if (this.publicKeyAlgorithm != i)
            {
                this.publicKeyAlgorithm = i;
                this.n();
            }
        }

        public int q()
        {
            this.D();
            return this.hashAlgorithm;
        }

        public void p(int i)
        {
            if (this.hashAlgorithm != i)
            {
                this.hashAlgorithm = i;
                this.n();
            }
        }

        public byte[] T()
        {
            this.D();
            return this.keyId.X();
        }

        /// <summary>
        /// keyId.K runs, and the packet is marked modified, only when keyId.o(bs, i) is false.
        /// </summary>
        public void q(byte[] bs, int i)
        {
            if (!this.keyId.o(bs, i))
            {
                this.keyId.K(bs, i);
                this.n();
            }
        }

        public bool h()
        {
            this.D();
            return this.nested;
        }

        public void v(bool b)
        {
            if (this.nested != b)
            {
                this.nested = b;
                this.n();
            }
        }

        protected internal override void xA(RBx data)
        {
            // Written order is version, signature type, hash algorithm, public-key algorithm, key
            // id, nested flag; QA reads them back in that order.
            RNT.f(data, this.version, 1);
            RNT.f(data, this.signatureType, 1);
            RNT.f(data, this.hashAlgorithm, 1);
            RNT.f(data, this.publicKeyAlgorithm, 1);
            // A packet with no key id cannot be encoded and throws RBi 0x72; RNT.I then also
            // demands exactly 8 bytes.
            if (this.keyId.n() <= 0)
            {
                throw new RBi(0x72, RwY.It(0x72));
            }
            RNT.I(data, this.keyId.X(), this.keyId.n());
            // The flag is stored inverted: nested true writes 0 and false writes 1, and QA maps a
            // 0 back to true.
            RNT.f(data, this.nested ? 0 : 1, 1);
        }

        protected internal override void QA()
        {
            this.version = base.p(1);
            // Only version 3 is accepted; any other value throws RBi 0x6c before the later fields
            // are read.
            if (this.version != 3)
            {
                throw new RBi(0x6c, "Unsupport version of One-Pass Signature Packet.");
            }
            this.signatureType = base.p(1);
            this.hashAlgorithm = base.p(1);
            this.publicKeyAlgorithm = base.p(1);
            this.keyId.w();
            // RNT.q reads exactly 8 bytes from the cursor, matching the 8-byte rule xA enforces on
            // encode.
            this.q(this.keyId);
            this.nested = base.p(1) == 0;
        }

        public override string ToString()
        {
            // base.ToString() writes the header line into the shared jgs buffer through YW; its
            // return value is ignored and the fields below are appended to jgs.
            base.ToString();
            jgs.f("\r\n\tVersion: ");
            jgs.o(this.o());
            jgs.f("\r\n\tSignature Type: ");
            jgs.o(this.B());
            jgs.f(", ");
            jgs.f(RwY.Id(this.B()));
            jgs.f("\r\n\tHash Algorithm: ");
            jgs.f(RwY.wu(this.q()));
            jgs.f("\r\n\tPublic-key Algorithm: ");
            jgs.f(RwY.wJ(this.p()));
            jgs.f("\r\n\tKeyId: ");
            RwY.NX(this.T(), 8, jgs);
            jgs.f("\r\n\tNested: ");
            jgs.f(this.h() ? "True" : "False");
            return jgs.f();
        }
    }
}
