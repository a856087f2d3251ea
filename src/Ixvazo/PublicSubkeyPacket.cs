namespace Ixvazo
{
	/// <summary>
	/// Public-Subkey Packet (Tag 14)
	/// </summary>
	internal sealed class PublicSubkeyPacket : PublicKeyPacket
	{
		/// <summary>
		/// Create an instance of PublicSubkeyPacket.
		/// </summary>
		public PublicSubkeyPacket()
		{
			// This is the same as a public key packet except for tag 14, so fingerprints and key
			// ids are computed the same way.
			this.SetTag(14);
		}
	}
}
