/*
 * Produces zlib output over the RlH deflating base. QH writes the two header bytes and Qj writes
 * the Adler-32 of the uncompressed input, both straight to the base's i sink.
 */
using System.IO.Compression;

namespace talvoria
{
    internal sealed class RHj : RlH
    {
        private static byte[] zlibHeader = { (byte)0x78, (byte)0x9C }; // create the ZLIB block.
        private RUH adler = new RUH();

        public RHj(RCD baseOutputStream)
            : base(baseOutputStream)
        {
        }

        public RHj(RCD baseOutputStream, bool leaveOpen)
            : base(baseOutputStream)
        {
            this.q(leaveOpen);
        }

        public override void EN(byte[] buffer, int offset, int count)
        {
            // Adler is updated after the base call, over the caller's uncompressed bytes.
            base.EN(buffer, offset, count);
            this.adler.EP(buffer, offset, count);
        }

        protected internal override void QH()
        {
            this.i.Qi(zlibHeader, 0, 2);
        }

        protected internal override void Qj()
        {
            byte[] checksum = adler.Ai();
            this.i.Qi(checksum, 0, checksum.Length);
        }
    }
}
