namespace Ixvazo
{
	/// <summary>
	/// Trust Packet (Tag 12)
	/// </summary>
	internal sealed class TrustPacket : TypedSubpacket
	{
		/// <summary>
		/// Create an instance of TrustPacket
		/// </summary>
		public TrustPacket()
		{
			// Tag 12 trust packet, built on the typed subpacket base with type 4.
			this.SetSubpacketType(12, 4);
		}
	}
}
