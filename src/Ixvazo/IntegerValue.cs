/*
 * A sealed Asn1BigInteger subtype with an empty constructor and nothing else.
 */
namespace Ixvazo
{
	internal sealed class IntegerValue : Asn1BigInteger
	{
		public IntegerValue()
		{
		}
	}
}
