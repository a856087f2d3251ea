/*
 * A list container over iGO with cgg 0x31 whose factory tW returns a new SignerInfo on each call.
 * kF writes the elements in list order and wraps them with cgg. An element of any other type
 * throws RBi 0xde.
 */
namespace talvoria
{
    using aktb;
    using System;

    internal sealed class SignerInfos : iGO
    {
        public SignerInfos()
        {
            this.cgg = 0x31;
        }

        public override void kF(iGe writer)
        {
            iGe content = new iGe();
            for (int i = 0; i < this.W.T(); i++)
            {
                if (!(this.W.s(i) is SignerInfo))
                {
                    throw new RBi(0xde, "Type validation error in SignerInfos.");
                }
                ((SignerInfo) this.W.s(i)).kF(content);
            }
            content.Sd(this.cgg);
            writer.Sp(content.Jo());
        }

        protected internal override iGs tW()
        {
            return new SignerInfo();
        }
    }
}
