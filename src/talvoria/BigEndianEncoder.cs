namespace talvoria
{


    /// <summary>Big endian encoder/decoder.</summary>
    internal sealed class BigEndianEncoder : imi
    {
        /// <summary>Encodes a signed or unsigned quantity into the byte array.</summary>
        public override void yj(long value, byte[] buffer, int offset, int length)
        {
            RHz.X(value, buffer, offset, length);
        }

        /// <summary>Decodes a signed or unsigned quantity from the byte array.</summary>
        public override long Et(byte[] buffer, int offset, int length)
        {
            return RHz.Nz(buffer, offset, length);
        }
    }
}
