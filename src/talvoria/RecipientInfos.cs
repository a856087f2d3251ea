/*
 * A list container over iGO with cgg 0x31 whose factory tW returns a new KeyTransRecipientInfo on
 * each call. kF writes the elements in list order and wraps them with cgg. Any element of another
 * type throws RBi 0xde before writer receives anything.
 */
namespace talvoria
{
    using aktb;
    using System;

    internal sealed class RecipientInfos : iGO
    {
        public RecipientInfos()
        {
            this.cgg = 0x31;
        }

        public override void kF(iGe writer)
        {
            iGe content = new iGe();
            for (int i = 0; i < this.W.T(); i++)
            {
                if (!(this.W.s(i) is KeyTransRecipientInfo))
                {
                    throw new RBi(0xde, "Type validation error in RDNSequence.");
                }
                ((KeyTransRecipientInfo) this.W.s(i)).kF(content);
            }
            content.Sd(this.cgg);
            writer.Sp(content.Jo());
        }

        protected internal override iGs tW()
        {
            return new KeyTransRecipientInfo();
        }
    }
}
