/*
 * Reads and writes a fixed series of fields. An optional Version under ExplicitTag(160) holding an
 * iex comes first, then SerialNumber, Signature, Issuer, Validity, Subject and
 * SubjectPublicKeyInfo. Optional IssuerUniqueId (0xa1), SubjectUniqueId (0xa2) and Extensions
 * (0xa3) follow. Each optional trailing part starts with B(false), and GC decides it once from the
 * next Gt value, guarded by its Checked flag. Required fields make GC return the current offset
 * when their k is false.
 */
namespace talvoria
{
    using aktb;
    using System;

    internal sealed class TbsCertificate : iGs
    {
        internal ExplicitTag Version;
        internal ies SerialNumber;
        internal AlgorithmIdentifier Signature;
        internal iOz Issuer;
        internal Validity Validity;
        internal iOz Subject;
        internal SubjectPublicKeyInfo SubjectPublicKeyInfo;
        internal iGi IssuerUniqueId;
        /// <summary>
        /// Each Checked flag keeps its test to one run per instance; it is set only after a byte at
        /// offset was available.
        /// </summary>
        private bool issuerUniqueIdChecked;
        internal iGi SubjectUniqueId;
        private bool subjectUniqueIdChecked;
        internal iGi Extensions;
        private bool extensionsChecked;

        public TbsCertificate()
        {
            base.cgg = 0x30;
            this.Version = new ExplicitTag(160);
            this.SerialNumber = new ies();
            this.Signature = new AlgorithmIdentifier();
            this.Issuer = new iOz();
            this.Validity = new Validity();
            this.Subject = new iOz();
            this.SubjectPublicKeyInfo = new SubjectPublicKeyInfo();
            this.IssuerUniqueId = new iGi();
            this.SubjectUniqueId = new iGi();
            this.Extensions = new iGi();
            this.IssuerUniqueId.L(0xa1);
            this.SubjectUniqueId.L(0xa2);
            this.Extensions.L(0xa3);
            this.IssuerUniqueId.B(false);
            this.SubjectUniqueId.B(false);
            this.Extensions.B(false);
            // Inner is preset to an iex, so ExplicitTag.Gl fills that instead of creating a plain
            // iGs.
            this.Version.Inner = new iex();
        }

        public override void kF(iGe writer)
        {
            iGe content = new iGe();
            // Version is written only when its t is set.
            if (this.Version.t)
            {
                this.Version.kF(content);
            }
            this.SerialNumber.kF(content);
            this.Signature.kF(content);
            this.Issuer.kF(content);
            this.Validity.kF(content);
            this.Subject.kF(content);
            this.SubjectPublicKeyInfo.kF(content);
            content.Sd(base.cgg);
            if (this.IssuerUniqueId.q())
            {
                this.IssuerUniqueId.L(0xa1);
                this.IssuerUniqueId.kF(content);
            }
            if (this.SubjectUniqueId.q())
            {
                this.SubjectUniqueId.L(0xa2);
                this.SubjectUniqueId.kF(content);
            }
            if (this.Extensions.q())
            {
                this.Extensions.L(0xa3);
                this.Extensions.kF(content);
            }
            writer.Sp(content.Jo());
        }

        protected internal override int GC(byte[] data, int offset)
        {
            // With no byte at offset, GC returns at once, before Version is tested.
            if (offset >= data.Length)
            {
                return offset;
            }
            // Version is read only when the Gt value at offset is 160; otherwise, unless Version's
            // k is already set, B(false) is called on it.
            if (base.Gt(data, offset) == 160)
            {
                offset = this.Version.Gl(data, offset);
            }
            else if (!this.Version.k)
            {
                this.Version.B(false);
            }
            offset = this.SerialNumber.Gl(data, offset);
            if (!this.SerialNumber.k)
            {
                return offset;
            }
            offset = this.Signature.Gl(data, offset);
            if (!this.Signature.k)
            {
                return offset;
            }
            offset = this.Issuer.Gl(data, offset);
            if (!this.Issuer.k)
            {
                return offset;
            }
            offset = this.Validity.Gl(data, offset);
            if (!this.Validity.k)
            {
                return offset;
            }
            offset = this.Subject.Gl(data, offset);
            if (!this.Subject.k)
            {
                return offset;
            }
            offset = this.SubjectPublicKeyInfo.Gl(data, offset);
            if (!this.SubjectPublicKeyInfo.k)
            {
                return offset;
            }
            if (!this.issuerUniqueIdChecked)
            {
                // With no byte left after SubjectPublicKeyInfo, GC returns before the check so it
                // runs on a later call; the two checks below follow the same rule.
                if (offset >= data.Length)
                {
                    return offset;
                }
                this.CheckIssuerUniqueId(data, offset);
            }
            if (this.IssuerUniqueId.q())
            {
                offset = this.IssuerUniqueId.Gl(data, offset);
            }
            if (!this.subjectUniqueIdChecked)
            {
                if (offset >= data.Length)
                {
                    return offset;
                }
                this.CheckSubjectUniqueId(data, offset);
            }
            if (this.SubjectUniqueId.q())
            {
                offset = this.SubjectUniqueId.Gl(data, offset);
            }
            // Example: if the bytes after SubjectPublicKeyInfo start with 0xa3, the IssuerUniqueId
            // and SubjectUniqueId tests both miss and only Extensions is read.
            if (!this.extensionsChecked)
            {
                if (offset >= data.Length)
                {
                    return offset;
                }
                this.CheckExtensions(data, offset);
            }
            if (this.Extensions.q())
            {
                offset = this.Extensions.Gl(data, offset);
            }
            offset = base.GW(data, offset);
            return offset;
        }

        /// <summary>
        /// Only a Gt value of 0xa1 calls B(true); no B(false) branch is needed because the
        /// constructor already called B(false).
        /// </summary>
        private void CheckIssuerUniqueId(byte[] data, int offset)
        {
            if (base.Gt(data, offset) == 0xa1)
            {
                this.IssuerUniqueId.B(true);
            }
            this.issuerUniqueIdChecked = true;
        }

        /// <summary>
        /// Same test as CheckIssuerUniqueId, using 0xa2 for SubjectUniqueId.
        /// </summary>
        private void CheckSubjectUniqueId(byte[] data, int offset)
        {
            if (base.Gt(data, offset) == 0xa2)
            {
                this.SubjectUniqueId.B(true);
            }
            this.subjectUniqueIdChecked = true;
        }

        /// <summary>
        /// Same test as CheckIssuerUniqueId, using 0xa3 for Extensions.
        /// </summary>
        private void CheckExtensions(byte[] data, int offset)
        {
            if (base.Gt(data, offset) == 0xa3)
            {
                this.Extensions.B(true);
            }
            this.extensionsChecked = true;
        }
    }
}
