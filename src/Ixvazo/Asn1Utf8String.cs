/*
 * UTF8String element (tag 12) holding raw content bytes; no text conversion happens here.
 */
namespace Ixvazo
{
    internal sealed class Asn1Utf8String : Asn1Sequence
    {
        public Asn1Utf8String()
        {
            expectedTag = 12;
        }
        public Asn1Utf8String(byte[] value)
        {
            expectedTag = 12;
            content = value;
        }
        public override void WriteTo(BerCodec codec)
        {
            codec.WriteTaggedBytes(content, expectedTag);
        }
    }
}
