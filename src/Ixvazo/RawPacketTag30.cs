/*
 * Passes 30, 4 and false to SetSubpacketTypeAndFlag; indentLevel is 3.
 */
namespace Ixvazo
{
	internal sealed class RawPacketTag30 : TypedSubpacket
	{
		public RawPacketTag30()
			: base()
		{
			SetSubpacketTypeAndFlag(30, 4, false);
			indentLevel = 3;
		}
	}
}
