/*
 * Groups a position, a packet list and a text buffer into one record.
 */
using Ixvazo;

namespace KeyManagement
{
	internal sealed class PacketGroup : RecordBase
	{
		public int Position;
		public ObjectList Packets = new ObjectList();
		public TextBuffer Text = new TextBuffer();

		public PacketGroup()
		{
			Position = 0;
		}
	}
}
