/*
 * Passes 10, 4 and false to SetSubpacketTypeAndFlag; indentLevel is 3.
 */
namespace Ixvazo
{
	internal sealed class RawPacketTag10 : TypedSubpacket
	{
		public RawPacketTag10()
			: base()
		{
			SetSubpacketTypeAndFlag(10, 4, false);
			indentLevel = 3;
		}
	}
}
