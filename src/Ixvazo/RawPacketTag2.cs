/*
 * Passes 2, 2 and false to SetSubpacketTypeAndFlag; indentLevel is 3.
 */
namespace Ixvazo
{
	internal sealed class RawPacketTag2 : TypedSubpacket
	{
		public RawPacketTag2()
			: base()
		{
			SetSubpacketTypeAndFlag(2, 2, false);
			indentLevel = 3;
		}
	}
}
