/*
 * Write-only encoder: kF emits AlgorithmOid and KeyBits through a fixed series of iGe calls (JG
 * twice, Sh, Jy, jj with 3, Jy) and hands the result to writer. kF does not use cgg, which the
 * constructor sets to 0x30.
 */
namespace talvoria
{
    using aktb;

    internal sealed class SimplePublicKeyInfo : iGs
    {
        internal string AlgorithmOid;
        internal byte[] KeyBits;

        public SimplePublicKeyInfo()
        {
            base.cgg = 0x30;
        }

        public override void kF(iGe writer)
        {
            iGe content = new iGe();
            content.JG();
            content.JG();
            content.Sh(this.AlgorithmOid);
            content.Jy();
            content.jj(this.KeyBits, 3);
            content.Jy();
            writer.Sp(content.Jo());
        }
    }
}
