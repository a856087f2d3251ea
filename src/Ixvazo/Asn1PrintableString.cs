/*
 * PrintableString element (tag 19) that keeps its value as text: StringHelper turns the text into
 * bytes when writing, and turns the content back into text once decoding completes.
 */
namespace Ixvazo
{
    internal sealed class Asn1PrintableString : Asn1Sequence
    {
        internal string text = "";
        public Asn1PrintableString()
        {
            expectedTag = 19;
        }
        public Asn1PrintableString(string value)
        {
            expectedTag = 19;
            text = value;
        }
        public override void WriteTo(BerCodec codec)
        {
            codec.WriteTaggedBytes(StringHelper.GetBytes(text), expectedTag);
        }
        protected internal override void OnDecoded()
        {
            text = StringHelper.GetString(content);
        }
    }
}
