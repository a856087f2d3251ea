/*
 * Passes 9, 6 and false to SetSubpacketTypeAndFlag; indentLevel is 3.
 */
namespace Ixvazo
{
	internal sealed class RawPacketTag9 : TypedSubpacket
	{
		public RawPacketTag9()
			: base()
		{
			SetSubpacketTypeAndFlag(9, 6, false);
			indentLevel = 3;
		}
	}
}
