/*
 * IA5String element: octet-string handling with expected tag 22.
 */
namespace Ixvazo
{
    internal sealed class Asn1Ia5String : Asn1OctetString
    {
        public Asn1Ia5String()
        {
            expectedTag = 22;
        }
    }
}
