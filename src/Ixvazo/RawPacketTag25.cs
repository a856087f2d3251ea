/*
 * Passes 25, 5 and false to SetSubpacketTypeAndFlag; indentLevel is 3.
 */
namespace Ixvazo
{
	internal sealed class RawPacketTag25 : TypedSubpacket
	{
		public RawPacketTag25()
			: base()
		{
			SetSubpacketTypeAndFlag(25, 5, false);
			indentLevel = 3;
		}
	}
}
