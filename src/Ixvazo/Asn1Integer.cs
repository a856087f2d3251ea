/*
 * INTEGER element (tag 2) that decodes its content into a signed 32-bit int and writes that int
 * back through the codec.
 */
namespace Ixvazo
{
    internal class Asn1Integer : Asn1Sequence
    {
        private const int MaxContentLength = 4;
        internal int number;
        // Callers read and write the number under these names too.
        internal int x { get { return number; } set { number = value; } }
        internal int Value { get { return number; } set { number = value; } }
        internal int Iterations { get { return number; } set { number = value; } }
        public Asn1Integer()
        {
            expectedTag = 2;
        }
        public override void WriteTo(BerCodec codec)
        {
            codec.WriteIntegerValue(number, expectedTag);
        }
        protected internal override void OnDecoded()
        {
            // More than four content bytes cannot fit an int, so they are rejected.
            if (contentLength > 4)
            {
                throw new PgpException(446, "Error decoding.");
            }
            // Sign extension: a set high bit in the first byte starts from -1. Content FF 7F gives
            // -1, then -1, then -129; content 01 00 gives 256.
            number = (content[0] & 128) != 0 ? (-1) : 0;
            for (int i = 0; i < contentLength; i++)
            {
                number = number << 8 | content[i] & 255;
            }
        }
    }
}
