/*
 * Three optional tagged parts inside cgg (0x30): HashAlgorithm under 160, MaskGenAlgorithm under
 * 0xa1 and SourceAlgorithm under 0xa2. Writing leaves out the hash and mask parts while their hash
 * OID equals the preset 1.3.14.3.2.26, but writes the source part every time. Reading checks each
 * tag in turn; on a match it passes the tagged element's i to a new identifier through T, then
 * sets k directly without base.GW.
 */
namespace talvoria
{
    using aktb;
    using System;

    internal sealed class RsaesOaepParameters : iGk
    {
        internal AlgorithmIdentifier HashAlgorithm = new AlgorithmIdentifier();
        internal MaskGenAlgorithm MaskGenAlgorithm = new MaskGenAlgorithm();
        internal AlgorithmIdentifier SourceAlgorithm = new AlgorithmIdentifier();

        public RsaesOaepParameters()
        {
            base.cgg = 0x30;
            // This preset hash OID is the value kF compares against to decide whether the 160 part
            // is written.
            this.HashAlgorithm.Algorithm.L = "1.3.14.3.2.26";
        }

        public override void kF(iGe writer)
        {
            iGe content = new iGe();
            if (!this.HashAlgorithm.Algorithm.L.Equals("1.3.14.3.2.26"))
            {
                iGe hashContent = new iGe();
                this.HashAlgorithm.kF(hashContent);
                // The hash identifier is written into its own content and wrapped with 160 before
                // being added, so it sits inside the tag rather than beside it.
                hashContent.Sd(160);
                content.Sp(hashContent.Jo());
            }
            if (!this.MaskGenAlgorithm.HashAlgorithm.Algorithm.L.Equals("1.3.14.3.2.26"))
            {
                iGe maskGenContent = new iGe();
                this.MaskGenAlgorithm.kF(maskGenContent);
                maskGenContent.Sd(0xa1);
                content.Sp(maskGenContent.Jo());
            }
            iGe sourceContent = new iGe();
            this.SourceAlgorithm.kF(sourceContent);
            sourceContent.Sd(0xa2);
            content.Sp(sourceContent.Jo());
            content.Sd(base.cgg);
            writer.Sp(content.Jo());
        }

        protected internal override int GC(byte[] data, int offset)
        {
            // Each tag is tested at the offset left by the previous part, so parts must come in
            // 160, 0xa1, 0xa2 order; a part after a later tag is not read.
            if (base.Gt(data, offset) == 160)
            {
                iGs tagged = new iGs();
                tagged.L(160);
                offset = tagged.Gl(data, offset);
                // A fresh identifier replaces the field, so nothing from the preset or an earlier
                // read carries over; a new MaskGenAlgorithm below likewise starts with its own
                // presets before T.
                this.HashAlgorithm = new AlgorithmIdentifier();
                this.HashAlgorithm.T(tagged.i);
            }
            if (base.Gt(data, offset) == 0xa1)
            {
                iGs tagged2 = new iGs();
                tagged2.L(0xa1);
                offset = tagged2.Gl(data, offset);
                this.MaskGenAlgorithm = new MaskGenAlgorithm();
                this.MaskGenAlgorithm.T(tagged2.i);
            }
            if (base.Gt(data, offset) == 0xa2)
            {
                iGs tagged3 = new iGs();
                tagged3.L(0xa2);
                offset = tagged3.Gl(data, offset);
                this.SourceAlgorithm = new AlgorithmIdentifier();
                this.SourceAlgorithm.T(tagged3.i);
            }
            // k is set even if no tag matched, in which case offset is returned unchanged.
            this.k = true;
            return offset;
        }

        protected internal override void tt()
        {
        }
    }
}
