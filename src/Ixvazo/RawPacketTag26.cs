/*
 * Passes 26, 1 and false to SetSubpacketTypeAndFlag; indentLevel is 3.
 */
namespace Ixvazo
{
	internal sealed class RawPacketTag26 : TypedSubpacket
	{
		public RawPacketTag26()
			: base()
		{
			SetSubpacketTypeAndFlag(26, 1, false);
			indentLevel = 3;
		}
	}
}
