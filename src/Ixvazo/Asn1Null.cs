/*
 * NULL element (tag 5) that encodes empty content and, when decoding, accepts only a zero content
 * length.
 */
namespace Ixvazo
{
    internal sealed class Asn1Null : Asn1Sequence
    {
        public Asn1Null()
        {
            expectedTag = 5;
        }
        public override void WriteTo(BerCodec codec)
        {
            codec.WriteEmptyWithTag(expectedTag);
        }
        protected internal override int DecodeContent(byte[] data, int offset)
        {
            if (contentLength != 0)
            {
                throw new PgpException(446, "Error decoding: malformed NULL.");
            }
            // No content bytes are read, so the offset comes back unchanged.
            return offset;
        }
    }
}
