/*
 * INTEGER element (tag 2) that keeps its content bytes raw, unlike Asn1Integer, and writes them
 * back unchanged.
 */
namespace Ixvazo
{
    internal class Asn1BigInteger : Asn1Sequence
    {
        /// <summary>
        /// Hides the base flag getter of the same name and wraps the content bytes instead.
        /// </summary>
        public new BigIntegerValue IsIncludeHeader()
        {
            return new BigIntegerValue(1, content);
        }
        public Asn1BigInteger()
        {
            expectedTag = 2;
        }
        public override void WriteTo(BerCodec codec)
        {
            codec.WriteIntegerBytesWithTag(content, expectedTag);
        }
    }
}
