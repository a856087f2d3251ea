/*
 * OBJECT IDENTIFIER element (tag 6) that turns decoded content into dotted text and writes that
 * text back through the codec. ReadArcs rebuilds the base-128 subidentifiers and splits the first
 * one into two arcs. FormatArcs then joins the arcs with dots.
 */
using System.Text;
namespace Ixvazo
{
    internal class Asn1ObjectId : Asn1Sequence
    {
        internal string objectId;
        internal string b { get { return objectId; } set { objectId = value; } }
        internal string Value { get { return objectId; } set { objectId = value; } }
        public Asn1ObjectId()
        {
            expectedTag = 6;
        }
        public override void WriteTo(BerCodec codec)
        {
            codec.WriteObjectIdText(objectId, expectedTag);
        }
        protected internal override void OnDecoded()
        {
            objectId = FormatArcs(this.ReadArcs());
        }
        private int[] ReadArcs()
        {
            int arc;
            int count = 1;
            // Slot 0 is kept for the first arc, which is split out of the first subidentifier at
            // the end, so at most 254 subidentifiers fit.
            int[] buffer = new int[255];
            if (contentLength == 0)
            {
                throw new PgpException(446, "Error decoding.");
            }
            int position = 0;
            int remaining = contentLength;
            int[] arcs;
            while (remaining > 0)
            {
                arc = 0;
                int current;
                // Each byte adds seven bits, and a set high bit means another byte follows; bytes
                // 86 48 give 6 * 128 + 72 = 840.
                do
                {
                    if (remaining <= 0 || position >= content.Length)
                    {
                        throw new PgpException(446, "Error decoding.");
                    }
                    current = content[position++] & 255;
                    // Checked before the shift by seven: any set bit among the top seven would be
                    // pushed past 32 bits.
                    if ((arc & 4261412864L) != 0L)
                    {
                        throw new PgpException(446, "Error decoding: subidentifier too loong.");
                    }
                    arc = (arc << 7) + (current & ~128);
                    remaining--;
                }
                while ((current & 128) != 0);
                if (count == 255)
                {
                    throw new PgpException(446, "Error decoding: MaxObjID value (" + 255.ToString() + ") has been reached.");
                }
                buffer[count++] = arc;
            }
            arcs = new int[count];
            SystemUtils.CopyElements(buffer, 0, arcs, 0, count);
            arc = arcs[1];
            // A first subidentifier below 80 gives the arcs value/40 and value%40; otherwise they
            // are 2 and value-80. Content 2A 86 48 becomes 1.2.840.
            arcs[0] = arc < 80 ? arc / 40 : 2;
            arcs[1] = arc < 80 ? arc % 40 : arc - 80;
            return arcs;
        }
        private static string FormatArcs(int[] arcs)
        {
            StringBuilder builder = new StringBuilder();
            for (int length = arcs.Length, i = 0; i < length; i++)
            {
                // Masking prints each arc as unsigned, so an arc with bit 31 set does not appear
                // negative.
                builder.Append(4294967295L & arcs[i]);
                if (i < length - 1)
                {
                    builder.Append('.');
                }
            }
            return builder.ToString();
        }
    }
}
