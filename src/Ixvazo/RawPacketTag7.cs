/*
 * Passes 7, 5 and false to SetSubpacketTypeAndFlag; indentLevel is 3.
 */
namespace Ixvazo
{
	internal sealed class RawPacketTag7 : TypedSubpacket
	{
		public RawPacketTag7()
			: base()
		{
			SetSubpacketTypeAndFlag(7, 5, false);
			indentLevel = 3;
		}
	}
}
