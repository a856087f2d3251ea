/*
 * OCTET STRING element (tag 4) holding raw content bytes; the IA5String element derives from it
 * and changes only the tag.
 */
namespace Ixvazo
{
    internal class Asn1OctetString : Asn1Sequence
    {
        public Asn1OctetString()
        {
            expectedTag = 4;
        }
        public Asn1OctetString(byte[] value)
        {
            expectedTag = 4;
            content = value;
        }
        public override void WriteTo(BerCodec codec)
        {
            codec.WriteTaggedBytes(content, expectedTag);
        }
    }
}
