/*
 * Passes 24, 1 and false to SetSubpacketTypeAndFlag; indentLevel is 3.
 */
namespace Ixvazo
{
	internal sealed class RawPacketTag24 : TypedSubpacket
	{
		public RawPacketTag24()
			: base()
		{
			SetSubpacketTypeAndFlag(24, 1, false);
			indentLevel = 3;
		}
	}
}
