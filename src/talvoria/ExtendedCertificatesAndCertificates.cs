/*
 * A list container over iGO with cgg 0x31 whose factory tW returns a new
 * ExtendedCertificateOrCertificate on each call. kF writes the elements in list order and wraps
 * them with cgg; an element that is not an iGs throws RBi 0xde. SignedData sets cgg to 160 on its
 * instance.
 */
namespace talvoria
{
    using aktb;
    using System;

    internal sealed class ExtendedCertificatesAndCertificates : iGO
    {
        public ExtendedCertificatesAndCertificates()
        {
            this.cgg = 0x31;
        }

        public override void kF(iGe writer)
        {
            iGe content = new iGe();
            for (int i = 0; i < this.W.T(); i++)
            {
                if (!(this.W.s(i) is iGs))
                {
                    throw new RBi(0xde, "Type validation error in ExtendedCertificatesAndCertificates.");
                }
                ((ExtendedCertificateOrCertificate) this.W.s(i)).kF(content);
            }
            content.Sd(this.cgg);
            writer.Sp(content.Jo());
        }

        protected internal override iGs tW()
        {
            return new ExtendedCertificateOrCertificate();
        }
    }
}
