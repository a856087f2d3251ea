/*
 * Version, a signer identifier, DigestAlgorithm, optional AuthenticatedAttributes under 160,
 * DigestEncryptionAlgorithm, EncryptedDigest and optional UnauthenticatedAttributes under 0xa1,
 * wrapped with cgg (0x30). Version.s selects the identifier: 1 uses IssuerAndSerialNumber and 3
 * uses SubjectKeyIdentifier. Reading throws RBi 0x1be for any other version, while writing just
 * omits the identifier. Each attribute set starts with B(false) and is decided once from the next
 * Gt value while reading, guarded by its flag.
 */
namespace talvoria
{
    using aktb;
    using System;

    internal sealed class SignerInfo : iGs
    {
        /// <summary>
        /// Keeps CheckAuthenticatedAttributes to one run per instance;
        /// unauthenticatedAttributesChecked does the same for CheckUnauthenticatedAttributes.
        /// </summary>
        private bool authenticatedAttributesChecked;
        private bool unauthenticatedAttributesChecked;
        internal iex Version = new iex();
        internal iei IssuerAndSerialNumber = new iei();
        internal ief SubjectKeyIdentifier = new ief();
        internal DigestAlgorithmIdentifier DigestAlgorithm = new DigestAlgorithmIdentifier();
        internal iOY AuthenticatedAttributes = new iOY();
        /// <summary>
        /// Declared as AlgorithmIdentifier but built as a DigestAlgorithmIdentifier.
        /// </summary>
        internal AlgorithmIdentifier DigestEncryptionAlgorithm = new DigestAlgorithmIdentifier();
        internal EncryptedDigest EncryptedDigest = new EncryptedDigest();
        internal iGi UnauthenticatedAttributes = new iGi();

        public SignerInfo()
        {
            base.cgg = 0x30;
            this.AuthenticatedAttributes.B(false);
            this.UnauthenticatedAttributes.B(false);
            // The tags 160 and 0xa1 set here are passed again through L just before each set is
            // written.
            this.AuthenticatedAttributes.cgg = 160;
            this.UnauthenticatedAttributes.cgg = 0xa1;
        }

        public override void kF(iGe writer)
        {
            iGe content = new iGe();
            this.Version.kF(content);
            if (this.Version.s == 1)
            {
                this.IssuerAndSerialNumber.kF(content);
            }
            else if (this.Version.s == 3)
            {
                // Before a version-3 identifier is written, its cgg is set to 0x80.
                this.SubjectKeyIdentifier.cgg = 0x80;
                this.SubjectKeyIdentifier.kF(content);
            }
            this.DigestAlgorithm.kF(content);
            if (this.AuthenticatedAttributes.q())
            {
                this.AuthenticatedAttributes.L(160);
                this.AuthenticatedAttributes.kF(content);
            }
            this.DigestEncryptionAlgorithm.kF(content);
            this.EncryptedDigest.kF(content);
            if (this.UnauthenticatedAttributes.q())
            {
                this.UnauthenticatedAttributes.L(0xa1);
                this.UnauthenticatedAttributes.kF(content);
            }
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
            // The identifier can only be picked after Version is complete, since Version.s decides
            // which one follows.
            if (this.Version.s == 1)
            {
                offset = this.IssuerAndSerialNumber.Gl(data, offset);
                if (!this.IssuerAndSerialNumber.k)
                {
                    return offset;
                }
            }
            else
            {
                if (this.Version.s != 3)
                {
                    throw new RBi(0x1be, "not supported version number");
                }
                offset = this.SubjectKeyIdentifier.Gl(data, offset);
                if (!this.SubjectKeyIdentifier.k)
                {
                    return offset;
                }
            }
            offset = this.DigestAlgorithm.Gl(data, offset);
            if (!this.DigestAlgorithm.k)
            {
                return offset;
            }
            if (!this.authenticatedAttributesChecked)
            {
                // With no byte after DigestAlgorithm, GC returns before the check, so
                // authenticatedAttributesChecked stays false and the test runs on a later call.
                if (offset >= data.Length)
                {
                    return offset;
                }
                this.CheckAuthenticatedAttributes(data, offset);
            }
            if (this.AuthenticatedAttributes.q())
            {
                offset = this.AuthenticatedAttributes.Gl(data, offset);
                if (!this.AuthenticatedAttributes.k)
                {
                    return offset;
                }
            }
            offset = this.DigestEncryptionAlgorithm.Gl(data, offset);
            if (!this.DigestEncryptionAlgorithm.k)
            {
                return offset;
            }
            offset = this.EncryptedDigest.Gl(data, offset);
            if (!this.EncryptedDigest.k)
            {
                return offset;
            }
            // The unauthenticated attributes are looked at only when bytes remain after
            // EncryptedDigest; with none left, reading goes straight to base.GW.
            if (offset < data.Length)
            {
                if (!this.unauthenticatedAttributesChecked)
                {
                    this.CheckUnauthenticatedAttributes(data, offset);
                }
                if (this.UnauthenticatedAttributes.q())
                {
                    offset = this.UnauthenticatedAttributes.Gl(data, offset);
                }
            }
            offset = base.GW(data, offset);
            return offset;
        }

        /// <summary>
        /// A Gt value of 160 at offset gives AuthenticatedAttributes.B(true), and any other value
        /// gives B(false).
        /// </summary>
        protected internal void CheckAuthenticatedAttributes(byte[] data, int offset)
        {
            if (base.Gt(data, offset) == 160)
            {
                this.AuthenticatedAttributes.B(true);
            }
            else
            {
                this.AuthenticatedAttributes.B(false);
            }
            this.authenticatedAttributesChecked = true;
        }

        /// <summary>
        /// Uses a mask: any value with both bits of 160 (0x80 and 0x20) set counts. For example,
        /// 0xa1 &amp; 160 = 160 gives B(true), while 0x30 &amp; 160 = 0x20 gives B(false).
        /// </summary>
        protected internal void CheckUnauthenticatedAttributes(byte[] data, int offset)
        {
            if ((base.Gt(data, offset) & 160) == 160)
            {
                this.UnauthenticatedAttributes.B(true);
            }
            else
            {
                this.UnauthenticatedAttributes.B(false);
            }
            this.unauthenticatedAttributesChecked = true;
        }
    }
}
