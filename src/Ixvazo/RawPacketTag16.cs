/*
 * Passes 16, 3 and false to SetSubpacketTypeAndFlag; indentLevel is 3.
 */
namespace Ixvazo
{
	internal sealed class RawPacketTag16 : TypedSubpacket
	{
		public RawPacketTag16()
			: base()
		{
			SetSubpacketTypeAndFlag(16, 3, false);
			indentLevel = 3;
		}
	}
}
