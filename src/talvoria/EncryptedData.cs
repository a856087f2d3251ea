/*
 * Version followed by EncryptedContentInfo, read and written in that order and wrapped with cgg
 * (0x30). GC returns the current offset as soon as either field's k is false and calls base.GW
 * only after both. The EncryptedContentInfo here is built without a sink, so its content is
 * collected in EncryptedContent.i.
 */
namespace talvoria
{
    using aktb;
    using System;

    internal sealed class EncryptedData : iGs
    {
        internal iex Version = new iex();
        internal EncryptedContentInfo EncryptedContentInfo = new EncryptedContentInfo();

        public EncryptedData()
        {
            base.cgg = 0x30;
        }

        public override void kF(iGe writer)
        {
            iGe content = new iGe();
            this.Version.kF(content);
            this.EncryptedContentInfo.kF(content);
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
            offset = this.EncryptedContentInfo.Gl(data, offset);
            if (!this.EncryptedContentInfo.k)
            {
                return offset;
            }
            offset = base.GW(data, offset);
            return offset;
        }
    }
}
