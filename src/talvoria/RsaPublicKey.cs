/*
 * Modulus then PublicExponent, both iGm, written in that order inside cgg (0x30) and read in the
 * same order. GC returns the current offset when either field's k is false. SubjectPublicKeyInfo
 * builds one for OID 1.2.840.113549.1.1.1 and reads it from the stripped key bytes.
 */
namespace talvoria
{
    using aktb;
    using System;

    internal sealed class RsaPublicKey : iGs
    {
        internal iGm Modulus = new iGm();
        internal iGm PublicExponent = new iGm();

        public RsaPublicKey()
        {
            base.cgg = 0x30;
        }

        public override void kF(iGe writer)
        {
            iGe content = new iGe();
            this.Modulus.kF(content);
            this.PublicExponent.kF(content);
            content.Sd(base.cgg);
            writer.Sp(content.Jo());
        }

        protected internal override int GC(byte[] data, int offset)
        {
            offset = this.Modulus.Gl(data, offset);
            if (!this.Modulus.k)
            {
                return offset;
            }
            offset = this.PublicExponent.Gl(data, offset);
            if (!this.PublicExponent.k)
            {
                return offset;
            }
            offset = base.GW(data, offset);
            return offset;
        }
    }
}
