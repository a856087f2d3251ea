/*
 * Adds nothing to the base: raw content bytes, expected tag 5, and the tag check left on.
 */
namespace Ixvazo
{
    internal class GenericElement : Asn1Sequence
    {
    }
}
