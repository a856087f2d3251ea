namespace talvoria
{


    /// <summary>LITTLE Endian encoder/decoder.</summary>
    /// <remarks>LITTLE Endian encoder/decoder.  LOW BYTE precedent.</remarks>
    internal sealed class LittleEndianEncoder : imi
    {
        /// <summary>Encodes a signed or unsigned quantity into the byte array.</summary>
        public override void yj(long value, byte[] buffer, int offset, int length)
        {
            RHz.M(value, buffer, offset, length);
        }

        /// <summary>Decodes a signed or unsigned quantity from the byte array.</summary>
        public override long Et(byte[] buffer, int offset, int length)
        {
            return RHz.tD(buffer, offset, length);
        }
    }
}
