/*
 * EncryptionAlgorithm followed by the iGf EncryptedData, read and written in that order and
 * wrapped with cgg (0x30). GC returns the current offset at the first field whose k is false. It
 * reaches base.GW only after both fields are complete.
 */
namespace talvoria
{
    using aktb;
    using System;

    internal class EncryptedPrivateKeyInfo : iGs
    {
        internal EncryptionAlgorithmIdentifier EncryptionAlgorithm = new EncryptionAlgorithmIdentifier();
        internal iGf EncryptedData = new iGf();

        public EncryptedPrivateKeyInfo()
        {
            base.cgg = 0x30;
        }

        public override void kF(iGe writer)
        {
            iGe content = new iGe();
            this.EncryptionAlgorithm.kF(content);
            this.EncryptedData.kF(content);
            content.Sd(base.cgg);
            writer.Sp(content.Jo());
        }

        protected internal override int GC(byte[] data, int offset)
        {
            offset = this.EncryptionAlgorithm.Gl(data, offset);
            if (!this.EncryptionAlgorithm.k)
            {
                return offset;
            }
            offset = this.EncryptedData.Gl(data, offset);
            if (!this.EncryptedData.k)
            {
                return offset;
            }
            offset = base.GW(data, offset);
            return offset;
        }
    }
}
