using System;

namespace Ixvazo
{
	/// <summary>
	/// User Attribute Packet (Tag 17)
	/// </summary>
	internal sealed class UserAttributePacket : Packet
	{
		/// <summary>
		/// Create an instance of UserAttributePacket
		/// </summary>
		public UserAttributePacket()
		{
			// Tag 17 user attribute packet; the body is kept raw and never parsed here.
			this.SetTag(17);
		}
	}
}
