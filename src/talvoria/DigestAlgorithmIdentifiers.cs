/*
 * A list container over iGO with cgg 0x31 whose element factory tW returns a new
 * DigestAlgorithmIdentifier on each call. kF writes the elements in list order and wraps them with
 * cgg.
 */
namespace talvoria
{
    using aktb;
    using System;

    internal sealed class DigestAlgorithmIdentifiers : iGO
    {
        public DigestAlgorithmIdentifiers()
        {
            this.cgg = 0x31;
        }

        public override void kF(iGe writer)
        {
            iGe content = new iGe();
            for (int i = 0; i < this.W.T(); i++)
            {
                // Any element of another type makes kF throw RBi code 0xde before writer receives
                // anything; earlier elements exist only in the local content.
                if (!(this.W.s(i) is DigestAlgorithmIdentifier))
                {
                    throw new RBi(0xde, "Type validation error in DigestAlgorithmIdentifiers.");
                }
                ((DigestAlgorithmIdentifier) this.W.s(i)).kF(content);
            }
            content.Sd(this.cgg);
            writer.Sp(content.Jo());
        }

        protected internal override iGs tW()
        {
            return new DigestAlgorithmIdentifier();
        }
    }
}
