/*
 * Passes 6, 1 and false to SetSubpacketTypeAndFlag; indentLevel is 3.
 */
namespace Ixvazo
{
	internal sealed class RawPacketTag6 : TypedSubpacket
	{
		public RawPacketTag6()
			: base()
		{
			SetSubpacketTypeAndFlag(6, 1, false);
			indentLevel = 3;
		}
	}
}
