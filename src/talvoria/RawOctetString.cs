/*
 * An element with cgg 4 whose GC sets k and skips cgi bytes from offset without storing them.
 * Example: offset 10 and cgi 6 returns 16.
 */
namespace talvoria
{
    using aktb;
    using System;

    internal sealed class RawOctetString : iGs
    {
        public RawOctetString()
        {
            base.cgg = 4;
        }

        protected internal override int GC(byte[] data, int offset)
        {
            base.k = true;
            return (offset + base.cgi);
        }
    }
}
