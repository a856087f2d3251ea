/*
 * A sealed subtype of Asn1OctetString with no members of its own.
 */
namespace Ixvazo
{
	internal sealed class NullSignature : Asn1OctetString
	{
	}
}
