/*
 * Version, DigestAlgorithms, ContentInfo, optional Certificates under 160, optional Crls under
 * 0xa1 and SignerInfos, wrapped with cgg (0x30). Writing sets Version.s to 1 first, overwriting
 * any value read, and emits the optional parts only when their q() is true. Reading follows the
 * same order and returns the current offset when a field's k is false. Before each optional part
 * it tests the Gt value at offset once, guarded by a flag, and calls B(true) when it matches that
 * part's tag and B(false) otherwise.
 */
namespace talvoria
{
    using aktb;
    using System;

    internal sealed class SignedData : iGs
    {
        /// <summary>
        /// Guards CheckCertificates so the tag test runs once per instance, even across repeated GC
        /// calls; crlsChecked does the same for CheckCrls.
        /// </summary>
        private bool certificatesChecked;
        internal iex Version = new iex();
        internal DigestAlgorithmIdentifiers DigestAlgorithms;
        internal iel ContentInfo;
        internal ExtendedCertificatesAndCertificates Certificates;
        internal iGi Crls;
        private bool crlsChecked;
        internal SignerInfos SignerInfos;

        public SignedData()
        {
            this.DigestAlgorithms = new DigestAlgorithmIdentifiers();
            this.ContentInfo = new iel();
            this.Certificates = new ExtendedCertificatesAndCertificates();
            this.Crls = new iGi();
            this.SignerInfos = new SignerInfos();
            base.cgg = 0x30;
            this.Certificates.cgg = 160;
            this.Crls.B(false);
        }

        /// <summary>
        /// A default iel is built first and then replaced by one holding contentSink.
        /// </summary>
        public SignedData(iwD contentSink)
        {
            this.DigestAlgorithms = new DigestAlgorithmIdentifiers();
            this.ContentInfo = new iel();
            this.Certificates = new ExtendedCertificatesAndCertificates();
            this.Crls = new iGi();
            this.SignerInfos = new SignerInfos();
            this.ContentInfo = new iel(contentSink);
            base.cgg = 0x30;
            this.Certificates.cgg = 160;
            this.Crls.B(false);
        }

        public override void kF(iGe writer)
        {
            iGe content = new iGe();
            // Version is forced to 1 on every write, whatever GC read.
            this.Version.s = 1;
            this.Version.kF(content);
            this.DigestAlgorithms.kF(content);
            this.ContentInfo.kF(content);
            if (this.Certificates.q())
            {
                // L(160) and L(0xa1) are called again right before each optional part is written.
                this.Certificates.L(160);
                this.Certificates.kF(content);
            }
            if (this.Crls.q())
            {
                this.Crls.L(0xa1);
                this.Crls.kF(content);
            }
            this.SignerInfos.kF(content);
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
            offset = this.DigestAlgorithms.Gl(data, offset);
            if (!this.DigestAlgorithms.k)
            {
                return offset;
            }
            offset = this.ContentInfo.Gl(data, offset);
            if (!this.ContentInfo.k)
            {
                return offset;
            }
            if (!this.certificatesChecked)
            {
                // If data ends right after ContentInfo, GC returns before the check, so the flag
                // stays false and the test runs on a later call; the same happens before
                // CheckCrls.
                if (offset >= data.Length)
                {
                    return offset;
                }
                this.CheckCertificates(data, offset);
            }
            // Certificates is read only after CheckCertificates called B(true); an incomplete read
            // returns here like a required field.
            if (this.Certificates.q())
            {
                offset = this.Certificates.Gl(data, offset);
                if (!this.Certificates.k)
                {
                    return offset;
                }
            }
            if (!this.crlsChecked)
            {
                if (offset >= data.Length)
                {
                    return offset;
                }
                this.CheckCrls(data, offset);
            }
            if (this.Crls.q())
            {
                offset = this.Crls.Gl(data, offset);
                if (!this.Crls.k)
                {
                    return offset;
                }
            }
            offset = this.SignerInfos.Gl(data, offset);
            if (!this.SignerInfos.k)
            {
                return offset;
            }
            offset = base.GW(data, offset);
            return offset;
        }

        /// <summary>
        /// A Gt value of 160 at offset gives Certificates.B(true), and any other value gives
        /// B(false); either way certificatesChecked is set.
        /// </summary>
        private void CheckCertificates(byte[] data, int offset)
        {
            if (base.Gt(data, offset) == 160)
            {
                this.Certificates.B(true);
            }
            else
            {
                this.Certificates.B(false);
            }
            this.certificatesChecked = true;
        }

        /// <summary>
        /// Same test as CheckCertificates, using 0xa1 for Crls.
        /// </summary>
        private void CheckCrls(byte[] data, int offset)
        {
            if (base.Gt(data, offset) == 0xa1)
            {
                this.Crls.B(true);
            }
            else
            {
                this.Crls.B(false);
            }
            this.crlsChecked = true;
        }
    }
}
