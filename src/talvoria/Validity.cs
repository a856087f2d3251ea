/*
 * NotBefore and NotAfter, both iGx, written in that order inside cgg (0x30) and read in the same
 * order. GC returns the current offset when either field's k is false and otherwise returns
 * base.GW's result.
 */
namespace talvoria
{
    using aktb;
    using System;

    internal sealed class Validity : iGs
    {
        internal iGx NotBefore = new iGx();
        internal iGx NotAfter = new iGx();

        public Validity()
        {
            base.cgg = 0x30;
        }

        public override void kF(iGe writer)
        {
            iGe content = new iGe();
            this.NotBefore.kF(content);
            this.NotAfter.kF(content);
            content.Sd(base.cgg);
            writer.Sp(content.Jo());
        }

        protected internal override int GC(byte[] data, int offset)
        {
            offset = this.NotBefore.Gl(data, offset);
            if (!this.NotBefore.k)
            {
                return offset;
            }
            offset = this.NotAfter.Gl(data, offset);
            if (!this.NotAfter.k)
            {
                return offset;
            }
            return base.GW(data, offset);
        }
    }
}
