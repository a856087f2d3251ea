/*
 * Passes 3, 6 and false to SetSubpacketTypeAndFlag; indentLevel is 3.
 */
namespace Ixvazo
{
	internal sealed class RawPacketTag3 : TypedSubpacket
	{
		public RawPacketTag3()
			: base()
		{
			SetSubpacketTypeAndFlag(3, 6, false);
			indentLevel = 3;
		}
	}
}
