/*
 * Four optional tagged parts inside cgg (0x30): HashAlgorithm under 160, MaskGenAlgorithm under
 * 0xa1, SaltLength under 0xa2 and TrailerField under 0xa3. Both constructors preset hash OID
 * 1.3.14.3.2.26, salt 20 and trailer 1, and the second then overrides the hash OIDs and the salt.
 * Writing omits the hash and mask parts while their OID equals that preset but writes salt and
 * trailer every time. Reading calls T on the existing objects and sets k without base.GW.
 */
namespace talvoria
{
    using aktb;
    using System;

    internal sealed class RsassaPssParameters : iGs
    {
        internal DigestAlgorithmIdentifier HashAlgorithm;
        internal MaskGenAlgorithm MaskGenAlgorithm;
        internal iGT SaltLength;
        internal iGT TrailerField;

        public RsassaPssParameters()
        {
            this.HashAlgorithm = new DigestAlgorithmIdentifier();
            this.MaskGenAlgorithm = new MaskGenAlgorithm();
            this.SaltLength = new iGT();
            this.TrailerField = new iGT();
            this.HashAlgorithm.Algorithm.L = "1.3.14.3.2.26";
            this.HashAlgorithm.Parameters.B(false);
            this.SaltLength.s = 20;
            this.TrailerField.s = 1;
            base.cgg = 0x30;
        }

        /// <summary>
        /// hashAlgorithmOid replaces the preset hash OID, and maskGenHashOid sets the hash OID
        /// inside MaskGenAlgorithm, which is also its Parameters.
        /// </summary>
        public RsassaPssParameters(string hashAlgorithmOid, string maskGenHashOid, int saltLength)
        {
            this.HashAlgorithm = new DigestAlgorithmIdentifier();
            this.MaskGenAlgorithm = new MaskGenAlgorithm();
            this.SaltLength = new iGT();
            this.TrailerField = new iGT();
            this.HashAlgorithm.Algorithm.L = "1.3.14.3.2.26";
            this.HashAlgorithm.Parameters.B(false);
            this.SaltLength.s = 20;
            this.TrailerField.s = 1;
            base.cgg = 0x30;
            this.HashAlgorithm.Algorithm.L = hashAlgorithmOid;
            this.MaskGenAlgorithm.HashAlgorithm.Algorithm.L = maskGenHashOid;
            // A negative saltLength is replaced by Yx.z(iOD.I(hashAlgorithmOid)) divided by 8 with
            // integer division; for example, a value of 256 gives 32 and 160 gives 20.
            if (saltLength < 0)
            {
                saltLength = Yx.z(iOD.I(hashAlgorithmOid)) / 8;
            }
            this.SaltLength.s = saltLength;
        }

        protected internal override int GC(byte[] data, int offset)
        {
            // Tags are tested in 160, 0xa1, 0xa2, 0xa3 order at the running offset. A part out of
            // that order is not read, and absent parts keep their constructor values, such as salt
            // 20 and trailer 1.
            if (base.Gt(data, offset) == 160)
            {
                iGs tagged = new iGs();
                tagged.L(160);
                offset = tagged.Gl(data, offset);
                // T is called on the existing objects rather than new ones, so MaskGenAlgorithm
                // keeps its Parameters link to its own HashAlgorithm.
                this.HashAlgorithm.T(tagged.i);
            }
            if (base.Gt(data, offset) == 0xa1)
            {
                iGs tagged2 = new iGs();
                tagged2.L(0xa1);
                offset = tagged2.Gl(data, offset);
                this.MaskGenAlgorithm.T(tagged2.i);
            }
            if (base.Gt(data, offset) == 0xa2)
            {
                iGs tagged3 = new iGs();
                tagged3.L(0xa2);
                offset = tagged3.Gl(data, offset);
                this.SaltLength.T(tagged3.i);
            }
            if (base.Gt(data, offset) == 0xa3)
            {
                iGs tagged4 = new iGs();
                tagged4.L(0xa3);
                offset = tagged4.Gl(data, offset);
                this.TrailerField.T(tagged4.i);
            }
            this.k = true;
            return offset;
        }

        public override void kF(iGe writer)
        {
            iGe content = new iGe();
            iGe unused = new iGe();
            // A hash OID equal to the preset is left out, as is the mask part under the same test
            // on its inner hash OID.
            if ((this.HashAlgorithm != null) && !this.HashAlgorithm.Algorithm.L.Equals("1.3.14.3.2.26"))
            {
                iGe hashContent = new iGe();
                this.HashAlgorithm.kF(hashContent);
                hashContent.Sd(160);
                content.Sp(hashContent.Jo());
            }
            if (((this.MaskGenAlgorithm != null) && (this.MaskGenAlgorithm.HashAlgorithm != null)) && !this.MaskGenAlgorithm.HashAlgorithm.Algorithm.L.Equals("1.3.14.3.2.26"))
            {
                iGe maskGenContent = new iGe();
                this.MaskGenAlgorithm.kF(maskGenContent);
                maskGenContent.Sd(0xa1);
                content.Sp(maskGenContent.Jo());
            }
            // Salt and trailer are each wrapped in their own tag and written every time, even when
            // they still hold 20 and 1.
            iGe saltContent = new iGe();
            this.SaltLength.kF(saltContent);
            saltContent.Sd(0xa2);
            content.Sp(saltContent.Jo());
            iGe trailerContent = new iGe();
            this.TrailerField.kF(trailerContent);
            trailerContent.Sd(0xa3);
            content.Sp(trailerContent.Jo());
            content.Sd(base.cgg);
            writer.Sp(content.Jo());
        }
    }
}
