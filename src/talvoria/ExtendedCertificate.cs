/*
 * Info, SignatureAlgorithm and the iGP Signature, read and written in that order and wrapped with
 * cgg (0x30). GC returns the current offset at the first field whose k is false and calls base.GW
 * after all three. ExtendedCertificateOrCertificate sets cgg to 160 on the instances it creates
 * while reading.
 */
namespace talvoria
{
    using aktb;
    using System;

    internal sealed class ExtendedCertificate : iGs
    {
        internal ExtendedCertificateInfo Info = new ExtendedCertificateInfo();
        internal SignatureAlgorithmIdentifier SignatureAlgorithm;
        internal iGP Signature = new iGP();

        public ExtendedCertificate()
        {
            this.SignatureAlgorithm = new SignatureAlgorithmIdentifier();
            base.cgg = 0x30;
        }

        public override void kF(iGe writer)
        {
            iGe content = new iGe();
            this.Info.kF(content);
            this.SignatureAlgorithm.kF(content);
            this.Signature.kF(content);
            content.Sd(base.cgg);
            writer.Sp(content.Jo());
        }

        protected internal override int GC(byte[] data, int offset)
        {
            offset = this.Info.Gl(data, offset);
            if (!this.Info.k)
            {
                return offset;
            }
            offset = this.SignatureAlgorithm.Gl(data, offset);
            if (!this.SignatureAlgorithm.k)
            {
                return offset;
            }
            offset = this.Signature.Gl(data, offset);
            if (!this.Signature.k)
            {
                return offset;
            }
            offset = base.GW(data, offset);
            return offset;
        }
    }
}
