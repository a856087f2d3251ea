/*
 * Passes 4, 5 and false to SetSubpacketTypeAndFlag; indentLevel is 3.
 */
namespace Ixvazo
{
	internal sealed class RawPacketTag4 : TypedSubpacket
	{
		public RawPacketTag4()
			: base()
		{
			SetSubpacketTypeAndFlag(4, 5, false);
			indentLevel = 3;
		}
	}
}
