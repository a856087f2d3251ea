/*
 * Passes 32, 4 and false to SetSubpacketTypeAndFlag; indentLevel is 3.
 */
namespace Ixvazo
{
	internal sealed class RawPacketTag32 : TypedSubpacket
	{
		public RawPacketTag32()
			: base()
		{
			SetSubpacketTypeAndFlag(32, 4, false);
			indentLevel = 3;
		}
	}
}
