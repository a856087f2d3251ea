/*
 * Passes 28, 1 and false to SetSubpacketTypeAndFlag; indentLevel is 3.
 */
namespace Ixvazo
{
	internal sealed class RawPacketTag28 : TypedSubpacket
	{
		public RawPacketTag28()
			: base()
		{
			SetSubpacketTypeAndFlag(28, 1, false);
			indentLevel = 3;
		}
	}
}
