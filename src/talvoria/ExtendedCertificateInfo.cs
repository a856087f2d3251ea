/*
 * Version, an iez Certificate and the iGi Attributes, written in that fixed order and wrapped with
 * cgg (0x30). Reading returns the current offset at the first field whose k is false and reaches
 * base.GW only after all three. Attributes has no presence check, so it is read whenever the first
 * two complete.
 */
namespace talvoria
{
    using aktb;
    using System;

    internal sealed class ExtendedCertificateInfo : iGs
    {
        internal iex Version = new iex();
        internal iez Certificate = new iez();
        internal iGi Attributes = new iGi();

        public ExtendedCertificateInfo()
        {
            base.cgg = 0x30;
        }

        public override void kF(iGe writer)
        {
            iGe content = new iGe();
            this.Version.kF(content);
            this.Certificate.kF(content);
            this.Attributes.kF(content);
            content.Sd(base.cgg);
            writer.Sp(content.Jo());
        }

        protected internal override int GC(byte[] data, int offset)
        {
            offset = this.Version.Gl(data, offset);
            if (!this.Version.k)
            {
                return offset;
            }
            offset = this.Certificate.Gl(data, offset);
            if (!this.Certificate.k)
            {
                return offset;
            }
            offset = this.Attributes.Gl(data, offset);
            if (!this.Attributes.k)
            {
                return offset;
            }
            offset = base.GW(data, offset);
            return offset;
        }
    }
}
