/*
 * A three-field structure of ContentType, ContentEncryptionAlgorithm and EncryptedContent, read
 * and written in that order and wrapped with cgg (0x30). Reading returns at the first field whose
 * k is false. The constructor used decides whether EncryptedContent has a sink and which value it
 * is given through L.
 */
namespace talvoria
{
    using aktb;
    using System;

    internal sealed class EncryptedContentInfo : iGs
    {
        internal iew ContentType = new iew();
        internal iek ContentEncryptionAlgorithm = new iek();
        internal EncryptedContent EncryptedContent;

        public EncryptedContentInfo()
        {
            base.cgg = 0x30;
            this.EncryptedContent = new EncryptedContent();
            // The two constructors differ here: 0x80 is passed to L without a sink and 160 (0xA0)
            // with one.
            this.EncryptedContent.L(0x80);
        }

        public EncryptedContentInfo(iwD contentSink)
        {
            base.cgg = 0x30;
            // With a sink, EncryptedContent passes the content bytes to contentSink.Ex instead of
            // building them up in its i.
            this.EncryptedContent = new EncryptedContent(contentSink);
            this.EncryptedContent.L(160);
        }

        public override void kF(iGe writer)
        {
            iGe content = new iGe();
            this.ContentType.kF(content);
            this.ContentEncryptionAlgorithm.kF(content);
            this.EncryptedContent.kF(content);
            content.Sd(base.cgg);
            writer.Sp(content.Jo());
        }

        protected internal override int GC(byte[] data, int offset)
        {
            offset = this.ContentType.Gl(data, offset);
            if (!this.ContentType.k)
            {
                return offset;
            }
            offset = this.ContentEncryptionAlgorithm.Gl(data, offset);
            if (!this.ContentEncryptionAlgorithm.k)
            {
                return offset;
            }
            offset = this.EncryptedContent.Gl(data, offset);
            if (!this.EncryptedContent.k)
            {
                return offset;
            }
            offset = base.GW(data, offset);
            return offset;
        }
    }
}
