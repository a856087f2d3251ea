/*
 * Element decoded without a tag check that takes over the tag it read once complete, so
 * re-encoding keeps that tag.
 */
namespace Ixvazo
{
    internal sealed class IndefiniteElement : Asn1Sequence
    {
        public IndefiniteElement()
        {
            checkTag = false;
        }
        protected internal override void OnDecoded()
        {
            this.AdoptTag();
        }
    }
}
