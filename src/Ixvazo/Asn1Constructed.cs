/*
 * Base for constructed elements whose content is a run of child elements. DecodeContent decodes
 * the children one after another, each made by the subclass's CreateChild. When the data runs out
 * it stops partway, and the next call resumes with the same last child. AdvanceBytes adds up the
 * bytes each child used and decides when this element is complete.
 */
namespace Ixvazo
{
    internal abstract class Asn1Constructed : Asn1Sequence
    {
        /// <summary>
        /// Header plus content bytes of all children decoded so far; in definite mode it is
        /// compared with contentLength.
        /// </summary>
        private int consumed;
        public abstract override void WriteTo(BerCodec codec);
        protected internal abstract Asn1Sequence CreateChild();
        internal ObjectList children = new ObjectList();
        internal ObjectList y { get { return children; } }
        internal ObjectList Items { get { return children; } }
        public Asn1Constructed()
        {
            // Default tag 49 is 0x31, the constructed SET tag in ASN.1.
            expectedTag = 49;
        }
        public void AddChild(Asn1Sequence child)
        {
            children.Add(child);
        }

        public void H(Asn1Sequence child)
        {
            AddChild(child);
        }

        public int ChildCount()
        {
            return children.GetCount();
        }
        public Asn1Sequence GetChild(int index)
        {
            return (Asn1Sequence)children.Get(index);
        }
        protected internal override int DecodeContent(byte[] data, int offset)
        {
            while (!this.complete)
            {
                Asn1Sequence child;
                int count = children.GetCount();
                // A last child left incomplete by an earlier call is resumed rather than replaced
                // by a new one.
                if (count > 0 && !GetChild(count - 1).complete)
                {
                    child = GetChild(count - 1);
                }
                else
                {
                    child = this.CreateChild();
                    children.Add(child);
                }
                // Children decode without the tag check, and each takes over the tag it actually
                // read once it completes.
                child.SetCheckTag(false);
                offset = child.DecodeFrom(data, offset);
                // The child is still incomplete, so stop here; the check above resumes it on the
                // next call.
                if (!child.complete)
                {
                    return offset;
                }
                child.AdoptTag();
                offset = this.AdvanceBytes(child.headerLength + child.contentLength, data, offset);
            }
            return offset;
        }
        protected internal int AdvanceBytes(int length, byte[] data, int offset)
        {
            consumed += length;
            if (indefinite)
            {
                // In indefinite mode the element ends at a 00 00 pair directly after a child, and
                // both bytes are consumed.
                if (data.Length > offset + 1 && ReadByte(data, offset) == 0 && ReadByte(data, offset + 1) == 0)
                {
                    this.complete = true;
                    offset += 2;
                }
            }
            else
            {
                // Example: contentLength 10 with children of 4 and 6 bytes completes after the
                // second child.
                if (consumed >= contentLength)
                {
                    this.complete = true;
                }
            }
            return offset;
        }
    }
}
