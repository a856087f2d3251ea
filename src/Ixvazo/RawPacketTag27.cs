/*
 * Passes 27, 4 and false to SetSubpacketTypeAndFlag; indentLevel is 3.
 */
namespace Ixvazo
{
	internal sealed class RawPacketTag27 : TypedSubpacket
	{
		public RawPacketTag27()
			: base()
		{
			SetSubpacketTypeAndFlag(27, 4, false);
			indentLevel = 3;
		}
	}
}
