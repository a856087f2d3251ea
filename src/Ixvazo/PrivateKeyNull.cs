/*
 * A sealed Asn1OctetString subtype with no members.
 */
namespace Ixvazo
{
	internal sealed class PrivateKeyNull : Asn1OctetString
	{
	}
}
