/*
 * Version, a recipient identifier, KeyEncryptionAlgorithm and EncryptedKey, wrapped with cgg
 * (0x30). Version.s chooses the identifier on both read and write: 0 uses IssuerAndSerialNumber
 * and 2 uses SubjectKeyIdentifier. Any other value writes and reads no identifier and goes
 * straight to KeyEncryptionAlgorithm. Reading returns the current offset at the first field whose
 * k is false.
 */
namespace talvoria
{
    using aktb;
    using System;

    internal sealed class KeyTransRecipientInfo : iGs
    {
        internal iex Version = new iex();
        internal iei IssuerAndSerialNumber = new iei();
        internal ief SubjectKeyIdentifier = new ief();
        internal iem KeyEncryptionAlgorithm = new iem();
        internal EncryptedKey EncryptedKey = new EncryptedKey();

        public KeyTransRecipientInfo()
        {
            base.cgg = 0x30;
        }

        public override void kF(iGe writer)
        {
            iGe content = new iGe();
            this.Version.kF(content);
            // The same Version.s tests pick the identifier in GC, so a change to one side must be
            // made on the other or the following fields line up with the wrong bytes.
            if (this.Version.s == 0)
            {
                this.IssuerAndSerialNumber.kF(content);
            }
            else if (this.Version.s == 2)
            {
                this.SubjectKeyIdentifier.kF(content);
            }
            this.KeyEncryptionAlgorithm.kF(content);
            this.EncryptedKey.kF(content);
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
            // The identifier can only be chosen after Version.s is known, which is why Version is
            // read and its k checked first.
            if (this.Version.s == 0)
            {
                offset = this.IssuerAndSerialNumber.Gl(data, offset);
                if (!this.IssuerAndSerialNumber.k)
                {
                    return offset;
                }
            }
            else if (this.Version.s == 2)
            {
                offset = this.SubjectKeyIdentifier.Gl(data, offset);
                if (!this.SubjectKeyIdentifier.k)
                {
                    return offset;
                }
            }
            offset = this.KeyEncryptionAlgorithm.Gl(data, offset);
            if (!this.KeyEncryptionAlgorithm.k)
            {
                return offset;
            }
            offset = this.EncryptedKey.Gl(data, offset);
            if (!this.EncryptedKey.k)
            {
                return offset;
            }
            offset = base.GW(data, offset);
            return offset;
        }
    }
}
