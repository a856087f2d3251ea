/*
 * Models a three-field structure, Version, CompressionAlgorithm and EncapsulatedContentInfo,
 * written and read in that fixed order and wrapped with cgg (0x30) on write. Reading stops at the
 * first field whose k is false and returns the offset that field reached. base.GW runs only after
 * all three are complete.
 */
namespace talvoria
{
    using aktb;
    using System;

    internal sealed class CompressedData : iGs
    {
        internal iex Version = new iex();
        internal CompressionAlgorithmIdentifier CompressionAlgorithm = new CompressionAlgorithmIdentifier();
        internal iel EncapsulatedContentInfo = new iel();

        public CompressedData()
        {
            base.cgg = 0x30;
        }

        /// <summary>
        /// Passes contentSink through to a new iel, replacing the instance made by the field
        /// initializer; the default constructor keeps that initializer's iel.
        /// </summary>
        public CompressedData(iwD contentSink)
        {
            base.cgg = 0x30;
            this.EncapsulatedContentInfo = new iel(contentSink);
        }

        public override void kF(iGe writer)
        {
            iGe content = new iGe();
            this.Version.kF(content);
            this.CompressionAlgorithm.kF(content);
            this.EncapsulatedContentInfo.kF(content);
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
            offset = this.CompressionAlgorithm.Gl(data, offset);
            if (!this.CompressionAlgorithm.k)
            {
                return offset;
            }
            offset = this.EncapsulatedContentInfo.Gl(data, offset);
            if (!this.EncapsulatedContentInfo.k)
            {
                return offset;
            }
            offset = base.GW(data, offset);
            return offset;
        }
    }
}
