namespace Ixvazo
{
	/// <summary>
	/// Marker Packet (Tag 10)
	/// </summary>
	internal sealed class MarkerPacket : Packet
	{
		/// <summary>
		/// Create an instance of MarkerPacket.
		/// </summary>
		public MarkerPacket()
		{
			// Marker packets carry no fields, so setting the tag is all the construction needed.
			this.SetTag(10);
		}
	}
}
