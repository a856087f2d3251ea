/*
 * BIT STRING element (tag 3) holding raw content bytes, which WriteTo hands to the codec's
 * bit-string writer.
 */
namespace Ixvazo
{
    internal sealed class Asn1BitString : Asn1Sequence
    {
        public Asn1BitString()
        {
            expectedTag = 3;
        }
        public Asn1BitString(byte[] value)
        {
            expectedTag = 3;
            content = value;
        }
        public override void WriteTo(BerCodec codec)
        {
            codec.WriteBitStringBytes(content, expectedTag);
        }
    }
}
