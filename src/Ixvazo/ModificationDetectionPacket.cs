namespace Ixvazo
{
	/// <summary>
	/// Modification Detection Code Packet (Tag 19)
	/// </summary>
	internal sealed class ModificationDetectionPacket : TypedSubpacket
	{
		/// <summary>
		/// Create an instance of ModificationDetectionPacket
		/// </summary>
		public ModificationDetectionPacket()
		{
			// Tag 19 modification detection packet, using subpacket type 4 like the trust packet.
			this.SetSubpacketType(19, 4);
		}
	}
}
