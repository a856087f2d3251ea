/*
 * Version and Iv, read and written in that order inside cgg (0x30), plus a two-way mapping between
 * a key size in bits and the Version value. GC returns the current offset at the first field whose
 * k is false.
 */
namespace talvoria
{
    using aktb;
    using System;

    internal sealed class Rc2CbcParameters : iGs
    {
        /// <summary>
        /// Error code for an unmapped key size; both methods pass 0xdf, which equals 223, as a
        /// literal.
        /// </summary>
        public const int UnsupportedKeySizeError = 223;
        internal iGT Version;
        internal iGf Iv;

        public Rc2CbcParameters()
        {
            base.cgg = 0x30;
            this.Version = new iGT();
            this.Iv = new iGf();
        }

        /// <summary>
        /// Maps 40 to 160, 64 (0x40) to 120 and 128 (0x80) to 58 (0x3a) in Version.s; any other
        /// size throws RBi 0xdf and leaves Version.s unchanged.
        /// </summary>
        public void SetKeyBits(int keyBits)
        {
            switch (keyBits)
            {
                case 40:
                    this.Version.s = 160;
                    return;

                case 0x40:
                    this.Version.s = 120;
                    return;

                case 0x80:
                    this.Version.s = 0x3a;
                    return;
            }
            throw new RBi(0xdf, "Unsupported key size for RC2.");
        }

        /// <summary>
        /// Reverses SetKeyBits: 120 gives 64, 58 gives 128 and 160 gives 40, and any other
        /// Version.s throws RBi 0xdf.
        /// </summary>
        public int GetKeyBits()
        {
            int version = this.Version.s;
            switch (version)
            {
                case 120:
                    return 0x40;

                case 0x3a:
                    return 0x80;
            }
            if (version != 160)
            {
                throw new RBi(0xdf, "Unsupported key size for RC2.");
            }
            return 40;
        }

        public override void kF(iGe writer)
        {
            iGe content = new iGe();
            this.Version.kF(content);
            this.Iv.kF(content);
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
            offset = this.Iv.Gl(data, offset);
            if (!this.Iv.k)
            {
                return offset;
            }
            offset = base.GW(data, offset);
            return offset;
        }
    }
}
