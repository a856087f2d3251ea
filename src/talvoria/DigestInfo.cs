/*
 * Pairs a DigestAlgorithmIdentifier with a Digest. Writing emits the algorithm, then the digest,
 * wrapped with cgg (0x30). Reading fills them in the same order and returns the current offset as
 * soon as either field's k is false. base.GW is reached only after both are complete.
 */
namespace talvoria
{
    using aktb;
    using System;

    internal sealed class DigestInfo : iGs
    {
        internal DigestAlgorithmIdentifier DigestAlgorithm;
        internal Digest Digest;

        public DigestInfo()
        {
            this.DigestAlgorithm = new DigestAlgorithmIdentifier();
            this.Digest = new Digest();
            base.cgg = 0x30;
        }

        public override void kF(iGe writer)
        {
            iGe content = new iGe();
            this.DigestAlgorithm.kF(content);
            this.Digest.kF(content);
            content.Sd(base.cgg);
            writer.Sp(content.Jo());
        }

        protected internal override int GC(byte[] data, int offset)
        {
            offset = this.DigestAlgorithm.Gl(data, offset);
            if (!this.DigestAlgorithm.k)
            {
                return offset;
            }
            offset = this.Digest.Gl(data, offset);
            if (!this.Digest.k)
            {
                return offset;
            }
            offset = base.GW(data, offset);
            return offset;
        }
    }
}
