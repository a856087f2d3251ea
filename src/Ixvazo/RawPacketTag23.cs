/*
 * Passes 23, 4 and false to SetSubpacketTypeAndFlag; indentLevel is 3.
 */
namespace Ixvazo
{
	internal sealed class RawPacketTag23 : TypedSubpacket
	{
		public RawPacketTag23()
			: base()
		{
			SetSubpacketTypeAndFlag(23, 4, false);
			indentLevel = 3;
		}
	}
}
