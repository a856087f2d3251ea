namespace Ixvazo
{
	/// <summary>
	/// User ID Packet (Tag 13)
	/// </summary>
	internal sealed class UserIdPacket : TypedSubpacket
	{
		/// <summary>
		/// Create an instance of UserIdPacket
		/// </summary>
		public UserIdPacket()
		{
			// Tag 13 packet; the second argument is a subpacket type passed to the base class.
			this.SetSubpacketType(13, 1);
		}

		/// <summary>
		/// Returns the user id
		/// </summary>
		/// <returns>the user id</returns>
		public string GetUserId() {
			// The getter goes through IsNeedingDecode, which the base class defines.
			return this.IsNeedingDecode();
		}

		/// <summary>
		/// Set a new user id
		/// </summary>
		/// <param name="userId">the new user id</param>
		public void SetString(string userId) {
			base.SetString(userId);
		}
	}
}
