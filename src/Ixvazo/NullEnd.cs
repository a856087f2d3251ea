/*
 * A sealed Asn1OctetString subtype that adds nothing.
 */
namespace Ixvazo
{
	internal sealed class NullEnd : Asn1OctetString
	{
	}
}
